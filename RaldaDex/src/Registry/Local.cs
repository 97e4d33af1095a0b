using System;
using Microsoft.SharePoint.Administration;
using RaldaDex.License;

namespace RaldaDex.Registry
{
    /// <summary>
    /// Reads the install date that Initialize stored in the farm property bag.
    /// </summary>
    public static class Local
    {
        /// <summary>
        /// DateTime.MinValue when the product was never initialized.
        /// </summary>
        public static DateTime GetInstallationDate(string assemblyFullName)
        {
            object value = SPFarm.Local.Properties[Key.BuildPropertyName(assemblyFullName, Key.KeyField.InstallDate)];
            return value == null ? DateTime.MinValue : Convert.ToDateTime(value);
        }
    }
}
