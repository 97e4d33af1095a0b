using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Microsoft.SharePoint.Administration;

namespace RaldaDex.License
{
    /// <summary>
    /// Records one product's licence state in the farm property bag: checksum, install date,
    /// licence key and edition. Failures are logged and gathered in ReturnErrorMessage instead of
    /// thrown, and nothing is persisted until SaveToFarm is called.
    /// </summary>
    public class Initialize
    {
        protected SPFarm thisFarm;
        protected string productCode;
        private StringBuilder returnerrorMessage = new StringBuilder();

        public Initialize(string assemblyFullName, SPFarm currentFarm, string licenseKeyString)
        {
            // Establish the current SP Farm level object.
            SetFarm(currentFarm);
            // Used only when no install date is stored yet; a reinstall keeps the first date.
            var dateInstalled = DateTime.UtcNow;
            try
            {
                // Check to see if there is already a currectCheckSum from a previous install/uninstall/reinstall based on the assemblyFullName.
                if (!GetFarm().Properties.ContainsKey(assemblyFullName))
                {
                    // The checksum sits under the bare assembly name with no suffix, which is the
                    // key IsInstalled, IsInitialInstall and ValidatePassPhrase read. Both branches
                    // overwrite, so each run resets it.
                    GetFarm().Properties.Add(assemblyFullName, Protection.GetPassPhrase());
                }
                else
                {
                    GetFarm().Properties[assemblyFullName] = Protection.GetPassPhrase();
                }
                Log.DiagnosticsLogService.WriteInfo("SharePoint License: The new CheckSum key for " + assemblyFullName, Protection.GetPassPhrase());

                // Look for the date based on the license key.
                string dateKey = Key.BuildPropertyName(assemblyFullName, Key.KeyField.InstallDate);
                // A stored value that cannot be converted throws, and the catch below then skips
                // the key, licence and edition steps.
                if (GetFarm().Properties.ContainsKey(dateKey))
                {
                    // If and re-install, it will contain the first installation date.
                    dateInstalled = Convert.ToDateTime(GetFarm().Properties[dateKey]);
                }
                CharFunctionHolder.SetInstallDate(GetFarm(), assemblyFullName, dateInstalled);

                // Now validate also. 
                Key.Set(GetFarm(), assemblyFullName, licenseKeyString);
                // The key is set before the validator is built, and the edition below is taken
                // from the validator's result.
                RaldaDex.License.Validator licenseInformation = new Validator(assemblyFullName);
                ReturnErrorMessage.Append(licenseInformation.ReturnErrorMessage);

                // Create the edition type from the license.
                Validator.LicenseEditions thisEdition = (Validator.LicenseEditions)Enum.Parse(typeof(Validator.LicenseEditions), licenseInformation.LicensedEdition);
                // Enum.Parse on the line above is case-sensitive and throws on an empty or unknown
                // edition name, so the edition is stored only when it matches a LicenseEditions
                // member.
                Key.SetLicenseEdition(GetFarm(), assemblyFullName, thisEdition);
            }
            catch (Exception ex)
            {
                Log.DiagnosticsLogService.WriteException("SharePoint License: Unhandled Exception", ex, GetType().BaseType);
                returnerrorMessage.Append(ex.Message);
            }
        }

        /// <summary>
        ///  An error message to return if required by the Init constructor.
        /// </summary>
        public StringBuilder ReturnErrorMessage
        {
            get
            {
                // StringBuilder.Replace changes the field in place, so each read strips stored
                // line breaks and then appends exactly one: "Bad key" becomes "Bad key" plus a
                // newline, and reading again gives the same. An empty message is swapped for a new
                // builder. The field itself is returned, so appending to the result changes the
                // stored message.
                var justTheString = System.Convert.ToString(returnerrorMessage.Replace(Environment.NewLine, string.Empty));
                if (!string.IsNullOrEmpty(justTheString))
                {
                    return returnerrorMessage.AppendLine();
                }
                return returnerrorMessage = new StringBuilder();
            }
        }

        internal SPFarm GetFarm()
        {
            return thisFarm;
        }

        internal void SetFarm(SPFarm value)
        {
            thisFarm = value;
        }


        internal string GetProductCode()
        {
            return productCode;
        }

        internal void SetProductCode(string value)
        {
            productCode = value;
        }

        /// <summary>
        /// Save changes to farm level.
        /// </summary>
        public void SaveToFarm()
        {
            // Without this call the constructor's property changes are not persisted to the farm.
            GetFarm().Update();
        }
    }
    public class Interface
    {

        /// <summary>
        /// Will only make sense from a full install in the calling assembly. 
        /// Checks if a license is installed the 1st time. 
        /// </summary>      
        public static bool IsInitialInstall(string callingAssembly)
        {
            // True only when no install date is stored and the checksum is not the current one. A
            // missing checksum reads as an empty string and counts as not matching. Any exception
            // also yields true.
            try
            {
                var thisFarm = SPFarm.Local;
                // If we have a CheckSum, we are installed.
                string dateKey = Key.BuildPropertyName(callingAssembly, Key.KeyField.InstallDate);
                string checkSum = Convert.ToString(thisFarm.Properties[callingAssembly]);
                string installedCheckSum = Protection.GetPassPhrase();
                if (thisFarm.Properties.ContainsKey(dateKey) == false && checkSum != installedCheckSum)
                {
                    // A new install!
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.DiagnosticsLogService.WriteException("SharePoint License: Exception while checking the CheckSum", ex, typeof(Interface).BaseType);
                return true;
            }
        }

        /// <summary>
        /// Will only make sense from a full install in the calling assembly. 
        /// Checks to see if the license is already installed based on the product guid installed into the SharePoint license manager.       
        /// </summary>
        public static bool IsInstalled(string callingAssembly)
        {
            try
            {
                var thisFarm = SPFarm.Local;
                string checkSum = Convert.ToString(thisFarm.Properties[callingAssembly]);
                string installedCheckSum = Protection.GetPassPhrase();
                // A read failure yields false here, the opposite default to IsInitialInstall.
                if (checkSum == installedCheckSum)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {

                Log.DiagnosticsLogService.WriteException("SharePoint License: Exception while checking the CheckSum", ex, typeof(Interface).BaseType);
                return false;
            }
        }

        /// <summary>
        /// A generic error if there is a problem with the cache or if the IsInstalled, or IsInitialInstall fails.
        /// You could supply a string as an argument. Usually, it is formated as such: Product Name - Error Text.
        /// Otherwise it gets cleaned up in the logs.
        /// </summary>
        public static string ReturnLicenseCacheError {
            get { return RaldaDex.Resources.Localize.GetResourceString("ReturnLicenseCacheError"); }
        }

        /// <summary>
        /// Removes all license properties for a given assemblyFullName from the os. All properties from a given product are removed.
        /// </summary>
        public static void RemoveAllLicenseProperties(SPFarm thisFarm, String assemblyFullName)
        {
            var findPropertiesToClear = assemblyFullName;
            List<string> listOfPropertiesToClear = new List<string>();
            // Keys are collected first because removing from the Hashtable while enumerating it
            // throws.
            foreach (DictionaryEntry entry in thisFarm.Properties)
            {
                String oneProperty = Convert.ToString(entry.Key);
                if (oneProperty.StartsWith(findPropertiesToClear))
                {
                        // Install date, install checksum and licence key survive, so a later
                        // reinstall keeps its first date. Edition entries and the bare checksum
                        // key are removed, since the bare key does not end in any of these names.
                        if (!oneProperty.EndsWith(Key.KeyField.InstallDate.ToString()) && !oneProperty.EndsWith(Key.KeyField.InstallCheckSum.ToString()) && !oneProperty.EndsWith(Key.KeyField.LicenseKey.ToString()))
                        {
                            listOfPropertiesToClear.Add(entry.Key.ToString());
                        }
                }
            }
            if (listOfPropertiesToClear.Count > 0)
            {
                for (int i = 0; i < listOfPropertiesToClear.Count; i++)
                {
                    Log.DiagnosticsLogService.WriteInfo("SharePoint License: Clearing Key from the virtual property bag: ", listOfPropertiesToClear[i], typeof(Interface).BaseType);
                    thisFarm.Properties.Remove(listOfPropertiesToClear[i]);
                    Log.DiagnosticsLogService.WriteInfo("SharePoint License: Finished Clearing Keys from the virtual property bag: ", listOfPropertiesToClear[i]);
                }

                // Update runs only when something was removed.
                thisFarm.Update();
            }
        }
    }
    public class Key
    {
        /// <summary>
        /// Available keys for virtual property bag keys.
        /// </summary>
        internal enum KeyField
        {
            /// <summary>
            /// Member names become part of stored property names; renaming one leaves existing
            /// entries unreachable.
            /// </summary>
            LicenseKey,
            InstallDate,
            InstallCheckSum,
            LicenseEdition,
            LicenseEditionCheckSum
        }
        /// <summary>
        /// Used to get the current license in the os. 
        /// If there is a problem you'll get an empty string back. 
        /// </summary>
        /// <param name="assemblyFullName"></param>
        /// <returns></returns>
        public static string Get(string assemblyFullName)
        {
            var licenseKey = string.Empty;
            try
            {
                string keyName = Key.BuildPropertyName(assemblyFullName, Key.KeyField.LicenseKey);

                var thisFarm = SPFarm.Local;
                if (thisFarm.Properties.Contains(keyName))
                {
                    licenseKey = System.Convert.ToString(thisFarm.Properties[keyName]);
                }
            }
            catch (Exception ex)
            {

                Log.DiagnosticsLogService.WriteException("SharePoint License: Farm cache to get the license key failed.", ex, typeof(Key));
            }
            // Empty both when the key is missing and when reading fails.
            return licenseKey;
        }

        /// <summary>
        /// Writes the license key into the virtual property bag - removes the previous one.
        /// </summary>
        /// <param name="currentFarm"></param>
        /// <param name="assemblyFullName"></param>
        /// <param name="licenseKey"></param>
        public static void Set(SPFarm currentFarm, string assemblyFullName, string licenseKey)
        {

            // Important: Make sure that the product supplies the friendly assembly name as they are referencing the dll.
            string keyName = Key.BuildPropertyName(assemblyFullName, Key.KeyField.LicenseKey);
            if (!currentFarm.Properties.ContainsKey(keyName))
            {
                currentFarm.Properties.Add(keyName, licenseKey);
                Log.DiagnosticsLogService.WriteInfo("SharePoint License: Added license key into virtual property bag: " + keyName, "[hidden]");
            }
            else
            {
                currentFarm.Properties[keyName] = licenseKey;
                Log.DiagnosticsLogService.WriteInfo("SharePoint License: Replaced license key into virtual property bag: " + keyName, "[hidden]");
            }

        }

        /// <summary>
        /// Use to get the current license edition in the web farm. If the stored edition is empty you'll get an 'Unknown' back,
        /// if there is a problem you'll get an empty string back.
        /// </summary>
        /// <param name="assemblyFullName"></param>
        /// <returns></returns>
        internal static string GetLicenseEdition(string assemblyFullName)
        {
            var licenseEdition = string.Empty;
            var keyName = BuildPropertyName(assemblyFullName, Key.KeyField.LicenseEdition);
            try
            {
                var thisFarm = SPFarm.Local;
                if (thisFarm.Properties.Contains(keyName))
                {
                    licenseEdition = System.Convert.ToString(thisFarm.Properties[keyName]);
                    if (string.IsNullOrEmpty(licenseEdition))
                    {
                        licenseEdition = Validator.LicenseEditions.Unknown.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.DiagnosticsLogService.WriteException("SharePoint License: Farm cache failed to get the license edition.", ex, typeof(Key));
            }
            return licenseEdition;
        }

        /// <summary>
        /// Writes the license edition into the virtual property bag - removes the previous one.
        /// </summary>
        /// <param name="currentFarm"></param>
        /// <param name="assemblyFullName"></param>
        /// <param name="edition"></param>
        public static void SetLicenseEdition(SPFarm currentFarm, string assemblyFullName, Validator.LicenseEditions edition)
        {
            string licenceEditionKeyName = Key.BuildPropertyName(assemblyFullName, Key.KeyField.LicenseEdition);
            if (!currentFarm.Properties.ContainsKey(licenceEditionKeyName))
            {
                currentFarm.Properties.Add(licenceEditionKeyName, edition.ToString());
                Log.DiagnosticsLogService.WriteInfo("SharePoint License: Added license edition into farm settings: " + licenceEditionKeyName, edition.ToString());
            }
            else
            {
                currentFarm.Properties[licenceEditionKeyName] = edition.ToString();
                Log.DiagnosticsLogService.WriteInfo("SharePoint License: Replaced license edition into farm settings: " + licenceEditionKeyName, edition.ToString());
            }
        }

        /// <summary>
        /// String builder for a given product and the supplied key.
        /// </summary>
        /// <returns></returns>
        internal static string BuildPropertyName(string assemblyFullName, KeyField keyName)
        {
            string keyValue = string.Empty;
            keyValue = assemblyFullName + "-" + keyName.ToString();
            return keyValue;
        }

    }
    public static class Protection
    {
        /// <summary>
        /// For validation and installation - what shows up in the virtual property bag.
        /// </summary>
        internal static string GetPassPhrase()
        {
            // The same constant is written as the checksum and compared against it. Changing it
            // makes every stored checksum stale, so IsInstalled is false and ValidatePassPhrase
            // throws until Initialize runs again and the farm is saved.
            return "23bb69b9-08a6-4db1-a707-d1064377d4ec";
        }

        /// <summary>
        /// Checks the CheckSum stored for the calling product assembly against the license manager CheckSum.
        /// If they don't match, it will throw an exception.
        /// </summary>
        /// <param name="callingAssembly">Send down a string for the calling product assembly FullName. If they don't match the license will not pass.</param>
        /// <returns>If the license can't be validated it will thrown an exception.</returns>
        public static void ValidatePassPhrase(String callingAssembly)
        {
            // Calls from inside this assembly return without checking the property bag.
            if (Assembly.GetCallingAssembly() == Assembly.GetExecutingAssembly())
            {
                return;
            }
            var thisFarm = SPFarm.Local;

            // If we have a CheckSum, match first the produc key and second the CheckSum.
            if (thisFarm.Properties[callingAssembly] != null)
            {
                string checkSum = Convert.ToString(thisFarm.Properties[callingAssembly]);
                if (checkSum == GetPassPhrase())
                {
                    return;
                }
            }
            // Reached when the checksum is missing or differs from the current one.
            string errorMessage = string.Format("SharePoint License: The current Torvatec Core - license manager CheckSum [{0}] does not match the calling assemblies CheckSum [{1}] for assembly [{2}].", GetPassPhrase(), Assembly.GetCallingAssembly().FullName, callingAssembly);
            throw new System.NotSupportedException(errorMessage);
        }
    }
}
