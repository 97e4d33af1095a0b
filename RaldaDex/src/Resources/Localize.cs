using System.Globalization;

namespace RaldaDex.Resources
{
    /// <summary>
    /// Looks up the library's strings by name for the current UI culture.
    /// </summary>
    public static class Localize
    {
        public static string GetResourceString(string name)
        {
            return Properties.Resources.ResourceManager.GetString(name, CultureInfo.CurrentUICulture);
        }
    }
}
