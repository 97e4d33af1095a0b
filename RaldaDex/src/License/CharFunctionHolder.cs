using System;
using Microsoft.SharePoint.Administration;

namespace RaldaDex.License
{
    public static class CharFunctionHolder
    {
        /// <summary>
        /// Writes the install date into the farm property bag, replacing a previous one.
        /// </summary>
        public static void SetInstallDate(SPFarm currentFarm, string assemblyFullName, DateTime installDate)
        {
            currentFarm.Properties[Key.BuildPropertyName(assemblyFullName, Key.KeyField.InstallDate)] = installDate;
        }
    }
}
