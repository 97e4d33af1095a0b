/*
 * Works out the license state of one assembly during construction. Run takes a product code from
 * the assembly name, reads the install date and stored key through the registry and key helpers,
 * and turns the key into an integer edition code. It then maps that code through a fixed table to
 * an edition name and an allowed front-end server count. The key parser also fills the expiration
 * period, setup type, license version and limitation fields as side effects, so read them only
 * after construction. Every step catches its own exceptions and appends the message to a shared
 * error buffer, exposed through ReturnErrorMessage, instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RaldaDex.License
{
    /// <summary>
    /// Validates the license assembly key for specific assembly
    /// </summary>
    public class Validator
    {
        protected string assemblyName;
        protected string assemblyFullName;
        /// <summary>
        /// Set by Run from the assembly name. A key's first dash-separated part must equal it, or
        /// equal the master code for version 1 keys.
        /// </summary>
        protected string productCode;
        /// <summary>
        /// The two-argument constructor keeps only the first character of the version passed in.
        /// </summary>
        protected string productVersion;

        //***********************************
        //* Protected fields : key fields
        //*******  VERSION 1 *********
        //* 1. Install date (UTC) -> days counted from 17 Oct 1951
        //* 2. Expiration period -> leave at 0 unless otherwise specified!!!
        //* 3. license_edition_type -> 0..3 Basic/Enterprise, evaluation or licensed; -1=unknown
        //***********************************
        //*******  VERSION 3 *********
        //* 4. license_edition_type
        //* 5. Setup_type and license_version -> 1st digit Setup Type => 0: Full; 1: Incremental [Upgrade], following digits license version
        //* 6. license_limitation
        //***********************************

        //* Product code accepted for every product (version 1 keys)
        private const string MasterProductCode = "XXXX";

        //* Alternative key format marker accepted like version 1 keys
        private const string AlternateKeyFormat = "KEY_FORMAT_ALT";

        //* The global date value. Read during install time
        protected DateTime installDate;

        protected DateTime modifiedDate;

        //* Remaining days of the license
        protected int expirationPeriod;

        //* License key full
        protected string licenseKey;

        //* Number of servers allowed by the license
        protected int licensedFrontEndServers;

        //* Servers in the current farm
        protected int farmFrontEndServers;

        //* Edition readable
        protected string licensedEdition;

        //* Edition
        protected int licensedEditionCode;

        //* Check teh whether the license it is active
        protected bool licenseActive;

        /// <summary>
        /// Is it an incremental or full setup?
        /// </summary>
        protected SetupType setupEdition;

        /// <summary>
        /// license Version
        /// </summary>
        protected int licensedVersion;

        /// <summary>
        /// When product assignes a value which depends on restriction type
        /// </summary>
        protected int limitation;

        //* Track the validation errors
        private StringBuilder errorMessage = new StringBuilder();

        #region Constructors

        /// <summary>
        /// Constructor initializing the internals
        /// </summary>
        public Validator(string assemblyFullName)
        {
            // Run reads the assembly name, so it has to be assigned first. All license fields are
            // filled during this call.
            this.AssemblyFullName = assemblyFullName;
            this.Run();
        }

        public Validator(string assemblyFullName, string productVersion)
        {
            this.AssemblyFullName = assemblyFullName;
            // Only the first character is kept, so "2.0.1" gives "2". An empty string throws
            // IndexOutOfRangeException and null throws NullReferenceException. Neither is caught,
            // because this line runs before Run's try blocks.
            this.ProductVersion = productVersion[0].ToString();
            this.Run();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Big assembly version to validate
        /// </summary>
        public string ProductVersion
        {
            get { return this.productVersion; }
            set { this.productVersion = value; }
        }

        /// <summary>
        /// Product code
        /// </summary>
        public string ProductCode
        {
            get { return this.productCode; }
            set { this.productCode = value; }
        }
        /// <summary>
        /// The assembly name
        /// </summary>
        public string AssemblyName
        {
            get { return this.assemblyName; }
            set { this.assemblyName = value; }
        }
        /// <summary>
        /// The assembly full name
        /// </summary>
        public string AssemblyFullName
        {
            get { return this.assemblyFullName; }
            set { this.assemblyFullName = value; }
        }
        /// <summary>
        /// The install date for the assembly UTC no culture
        /// </summary>
        public DateTime InstallDate
        {
            get { return this.installDate; }
        }

        public string InstallDateCurrentCulture
        {
            // Formats with the short date pattern "d" of the current UI culture.
            get { return this.InstallDate.ToString("d", CultureInfo.CurrentUICulture.DateTimeFormat); }
        }

        /// <summary>
        /// MaxValue for no expiration
        /// </summary>
        public DateTime LicenseExpirationDate
        {
            get
            {
                var date = DateTime.MaxValue;
                // An expiration period of 3650 days or more counts as no expiration and keeps
                // DateTime.MaxValue. Smaller values, including negative ones left by an expired
                // key, are added to the install date. With no key the period is 30, so an install
                // on day D expires on D plus 30.
                if (this.expirationPeriod < 3650)
                {
                    date = this.InstallDate.AddDays(this.expirationPeriod);
                }
                return date;
            }
        }
        /// <summary>
        /// MaxValue for no expiration localized
        /// </summary>
        public string LicenseExpirationDateCurrentCulture
        {
            get { return this.LicenseExpirationDate.ToString("d", CultureInfo.CurrentUICulture.DateTimeFormat); }
        }

        /// <summary>
        /// Prepares the licensing status Tags
        /// </summary>
        /// <param name="productUrl">link can be from each product</param>
        /// <returns>Licensing tags</returns>
        public List<string> StatusTag(string productUrl)
        {
            string evalTag = String.Empty;
            var statTag = new List<string>();

            // Returns two entries chosen by edition code: a short status at index 0 and a longer
            // HTML text with the product link at index 1. Codes that match no branch, such as 4 to
            // 9 or 14 to 19, return an empty list. A formatting exception keeps whatever was
            // already inserted and is logged to the error buffer with a br separator.
            try
            {
                // -1 means there is no usable key and no known edition once the evaluation period
                // is over.
                if (this.LicensedEditionCode == -1)
                {
                    statTag.Insert(0,
                                   String.Format(Properties.Resources.LicenceInvalidAssemblySkipForClaimTemplate,
                                                 RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Invalid")));
                    statTag.Insert(1,
                                   String.Format(
                                       Properties.Resources.LicenseExpiredContactClaimTemplate,
                                       productUrl,
                                       RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Invalid"),
                                       Properties.Resources.CompanyWebShort));
                }
                else if ((this.LicensedEditionCode == 0) ||
                         (this.LicensedEditionCode == 2))
                {
                    // Days left in the fixed 30-day evaluation, counted from the install date to
                    // today's date. An install 10 days ago gives 20, and after the period the
                    // value goes negative.
                    int evalPeriod = this.InstallDate.AddDays(30).Subtract(DateTime.Today).Days;
                    evalTag = String.Format(Properties.Resources.LicenseDaysLeftTemplate,
                                            evalPeriod,
                                            RaldaDex.Resources.Localize.GetResourceString("LicenseValidationStatus_Evaluation"));
                    statTag.Insert(0,
                                   String.Format(Properties.Resources.LicenseTimeLeftTemplate,
                                                 RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Evaluation"),
                                                 evalTag));
                    statTag.Insert(1,
                                   String.Format(
                                       Properties.Resources.LicenseExpiresBuyClaimTemplate,
                                       productUrl,
                                       RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Evaluation"),
                                       evalTag,
                                       Properties.Resources.CompanyWebShort));
                }
                else if ((this.LicensedEditionCode == 1) ||
                         (this.LicensedEditionCode == 3))
                {
                    // Codes 1 and 3 are the licensed Basic and Enterprise editions, so no day
                    // count is shown.
                    statTag.Insert(0,
                                   String.Format(Properties.Resources.LicenceValidAssemblyClaimTemplate,
                                                 RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Evaluation"),
                                                 RaldaDex.Resources.Localize.GetResourceString("LicenseValidationStatus_Licensed")));
                    statTag.Insert(1,
                                   String.Format(
                                       Properties.Resources.LicenseExpiredContactClaimTemplate,
                                       productUrl,
                                       RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Evaluation"),
                                       RaldaDex.Resources.Localize.GetResourceString("LicenseValidationStatus_Licensed"),
                                       Properties.Resources.CompanyWebShort));
                }
                else if (this.LicensedEditionCode == 11)
                {
                    // Code 11 shows no status text. Both entries are still inserted as empty
                    // strings, so callers can index 0 and 1.
                    statTag.Insert(0,
                                   string.Empty);
                    statTag.Insert(1,
                                   string.Empty);
                }
                else if (this.LicensedEditionCode == 10 ||
                    this.LicensedEditionCode == 12 ||
                    this.LicensedEditionCode == 13)
                {
                    statTag.Insert(0,
                                   string.Empty);
                    statTag.Insert(1,
                                   string.Empty);
                }
                else if (this.LicensedEditionCode >= 20)
                {
                    // Server-based codes (20 and up) show nothing while the farm stays within the
                    // licensed server count.
                    if (this.FarmFrontEndServers <= this.LicensedFrontEndServers)
                    {
                        statTag.Insert(0,
                                       string.Empty);
                        statTag.Insert(1,
                                       string.Empty);
                    } 
                    else
                    {
                        // The counts are concatenated into the template before String.Format runs,
                        // so only placeholder {2} remains. With 5 farm servers and 3 licensed this
                        // reads "Farm Servers 5/3 Limit Reached for - " followed by the third
                        // resource string.
                        statTag.Insert(0,
                                       String.Format(String.Concat("Farm Servers ",
                                                                   FarmFrontEndServers,
                                                                   "/",
                                                                   LicensedFrontEndServers,
                                                                   " Limit Reached for - {2}"),
                                                     RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_ServerIsServerLimit_Is"),
                                                     RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Exceeded"),
                                                     RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_AdditionalLicense_Template")));
                        // Here {0} is the product URL and {1} to {3} are the three localized
                        // strings, placed inside HTML links.
                        statTag.Insert(1,
                                       String.Format(
                                           String.Concat("Licensed Server limit reached ",
                                                         FarmFrontEndServers,
                                                         "/",
                                                         LicensedFrontEndServers,
                                                         " for - <a href='{0}'>{1} {2}.</a><br> Please buy more seats <a href='{0}'>{1} {3}</a>.  <img src='/_layouts/RaldaDex/Images/Web/External.gif' />"),
                                           productUrl,
                                           RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_ServerIsServerLimit_Is"),
                                           RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_Exceeded"),
                                           RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_AdditionalLicense_Template"),
                                           Properties.Resources.CompanyWebShort));
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses the base type's name as the method label, so StatusTag never throws to its
                // caller.
                this.errorMessage.AppendFormat("method: {0}; exception message : {1}<br>",
                                               this.GetType().BaseType.FullName,
                                               ex.Message);
            }
            return statTag;
        }

        /// <summary>
        /// The complete license Key from encrypted registry entry
        /// </summary>
        public string LicenseKey
        {
            get { return this.licenseKey; }
        }

        /// <summary>
        /// The complete license key for the dialog
        /// </summary>
        public string LicenseKeyDialogText
        {
            get
            {
                string licenseDialog = string.Empty;
                if (!String.IsNullOrEmpty(this.LicenseKey))
                {
                    licenseDialog = this.LicenseKey;
                }
                else
                {
                    licenseDialog = RaldaDex.Resources.Localize.GetResourceString("LicenseValidation_LicenseKey_No_IsNot_Valid");
                }
                return licenseDialog;
            }
        }

        /// <summary>
        /// The maximum server the license is valid for current fromt end servers
        /// </summary>
        public int LicensedFrontEndServers
        {
            get { return this.licensedFrontEndServers; }
        }
        /// <summary>
        /// The number of front end servers
        /// </summary>
        public int FarmFrontEndServers
        {
            get { return this.farmFrontEndServers; }
        }

        /// <summary>
        /// Edition readable
        /// </summary>
        public string LicensedEdition
        {
            get { return this.licensedEdition; }
        }

        /// <summary>
        /// Edition Code for Upgrading to Web to Premium
        /// </summary>
        public int LicensedEditionCode
        {
            get { return this.licensedEditionCode; }
        }

        /// <summary>
        /// Is the license itself active
        /// </summary>
        public bool LicenseActive
        {
            get { return this.licenseActive; }
        }

        /// <summary>
        /// Is it a full install or upgrade? Check the license digit attributed to the Upgraded code freshly installed license is a Full Install (default setup)
        /// </summary>
        public SetupType SetupEdition
        {
            get { return this.setupEdition; }
        }

        /// <summary>
        /// What is the license version
        /// </summary>
        public int LicensedVersion
        {
            get { return this.licensedVersion; }
        }

        /// <summary>
        /// see LA comments
        /// </summary>
        public int Limitation
        {
            get { return this.limitation; }
        }

        public StringBuilder ReturnErrorMessage
        {
            get
            {
                // StringBuilder.Replace changes the buffer itself, so every read strips all
                // newlines from the stored messages before testing for content.
                var errString = Convert.ToString(this.errorMessage.Replace(Environment.NewLine, string.Empty));
                if (!String.IsNullOrEmpty(errString))
                {
                    // Returns the live buffer with one newline appended. Repeated reads therefore
                    // keep a single trailing newline: "abc" plus a newline is stripped to "abc"
                    // and then gets the newline back.
                    return errorMessage.AppendLine();
                }
                else
                {
                    // An empty buffer is swapped for a fresh instance, and that new instance is
                    // returned.
                    return errorMessage = new StringBuilder();
                }
            }
        }
        #endregion

        #region Protected virtual methods

        /// <summary>
        /// the Main runner
        /// </summary>
        protected void Run()
        {
            try
            {
                this.AssemblyFullName = assemblyFullName;
                this.ProductVersion = productVersion;
                // ******************************
                // * 0:1  Identify the product categories [license session prefix]
                // ******************************
                var idfr = assemblyFullName.Split(',')[0].Split('.');
                this.ProductCode = idfr[2];
            }
            catch (Exception ex)
            {
                // A name with fewer than three dot segments, or a null name, lands here. With an
                // empty product code only the master code can match a key later, and Run still
                // continues to the second stage.
                this.licenseActive = false;
                this.ProductCode = String.Empty;
                this.errorMessage.Append(ex.Message);
            }
            // The second stage runs in an order each step depends on. The install date and product
            // code must exist before key parsing, because the keyless evaluation uses the date.
            // The edition code must exist before its table lookups, and the server check runs
            // last. An exception stops the remaining steps and leaves their fields at defaults.
            try
            {
                // ******************************
                // * 1. Check for Installation date
                // ******************************
                this.installDate = RaldaDex.Registry.Local.GetInstallationDate(assemblyFullName);

                // ******************************
                // * 2. Take the License Key
                // ******************************
                this.licenseKey = RaldaDex.License.Key.Get(this.AssemblyFullName);

                // ******************************
                // * 4. Identify the edition of the License
                // ******************************
                this.licensedEditionCode = Decrypt(this.LicenseKey);

                // ******************************
                // * 5. Check a clear description of the license edition
                // ******************************
                this.licensedEdition = Decrypt(this.licensedEditionCode, "LicensedEdition");

                // ******************************
                // * 6. Check for Licensing errors
                // ******************************
                this.licenseActive = Decrypt();
            }
            catch (Exception ex)
            {
                // Any failure here marks the license inactive, even if edition fields were already
                // filled.
                this.licenseActive = false;
                this.errorMessage.Append(ex.Message);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Is the license valid and of certain edition?
        /// </summary>
        public bool IsEdition(RaldaDex.License.Validator.LicenseEditions edition)
        {
            // Compares edition names as text. Codes 1, 20 and 29 all count as Basic, and any code
            // missing from the table counts as Unknown.
            if (this.LicensedEdition == edition.ToString())
            {
                return true;
            }
            else return false;
        }

        #endregion
        #region Licensing type

        /// <summary>
        /// Expression for differentiagint Eval from Basic or Enterprise
        /// </summary>
        public enum LicenseEditions
        {
            /// <summary>
            /// These integer values are not edition codes; the table stores and compares only the
            /// member names.
            /// </summary>
            Unknown = 0,
            Basic = 1,
            Enterprise = 2
        }

        /// <summary>
        /// Check which product is in use by dividing assemblies
        /// </summary>
        public enum LicensingProducts
        {
            WebPart,
            Extension,
            Solution,
        }

        /// <summary>
        /// Full/upgrade setup edition
        /// </summary>
        public enum SetupType
        {
            /// <summary>
            /// Full is the default value, so setupEdition stays Full unless a version 3 key sets
            /// Upgrade.
            /// </summary>
            Full,
            Upgrade
        }
        #endregion
        #region Licensing decryption methods

        /// <summary>
        /// Convert license edition from int to enum
        /// </summary>
        private string Decrypt(int edition, string licensedEdition)
        {
            // Looks up the edition code in a fixed table and returns the column named by the
            // second argument: either the edition name or the allowed server count as text. For
            // code 21, the edition column gives "Basic" and the server column gives "3".
            var returnString = string.Empty;

            var rows = new DataTable();

            try
            {
                rows.Columns.Add(RaldaDex.Resources.Constants.LicenseEditionCodeHeader, typeof(int));
                rows.Columns.Add(RaldaDex.Resources.Constants.LicensedEdition, typeof(string));
                // The server count column holds strings, so counts come back as text and the
                // caller converts them.
                rows.Columns.Add(RaldaDex.Resources.Constants.LicensedFrontEndServers, typeof(string));

                // Rows written with default(int) store a server count of 0, as here and for codes
                // 1 and 3.
                rows.Rows.Add(-1, LicenseEditions.Unknown, default(int));
                // Evaluation codes 0 and 2 allow 9999 servers. Codes 20 to 39 pair an edition with
                // a server tier: Basic in the twenties and Enterprise in the thirties.
                rows.Rows.Add(0, LicenseEditions.Basic, 9999);
                rows.Rows.Add(1, LicenseEditions.Basic, default(int));
                rows.Rows.Add(2, LicenseEditions.Enterprise, 9999);
                rows.Rows.Add(3, LicenseEditions.Enterprise, default(int));

                rows.Rows.Add(20, LicenseEditions.Basic, 1);
                rows.Rows.Add(21, LicenseEditions.Basic, 3);
                rows.Rows.Add(22, LicenseEditions.Basic, 10);
                rows.Rows.Add(29, LicenseEditions.Basic, 9999);

                rows.Rows.Add(30, LicenseEditions.Enterprise, 1);
                rows.Rows.Add(31, LicenseEditions.Enterprise, 3);
                rows.Rows.Add(32, LicenseEditions.Enterprise, 10);
                rows.Rows.Add(39, LicenseEditions.Enterprise, 9999);

                // Matching compares the text forms of the codes. If the column name passed in is
                // not one of the three headers, the indexer throws and the catch leaves an empty
                // string as the result.
                if ((from e in rows.Rows.Cast<DataRow>() where Convert.ToString(e[RaldaDex.Resources.Constants.LicenseEditionCodeHeader]) == edition.ToString() select e).Count() > 0)
                {
                    returnString = (from e in rows.Rows.Cast<DataRow>() where Convert.ToString(e[RaldaDex.Resources.Constants.LicenseEditionCodeHeader]) == edition.ToString() select Convert.ToString(e[licensedEdition])).First();
                }
                else
                {
                    // When no row has this code, the edition column falls back to Unknown and the
                    // server column to a fixed constant.
                    if (licensedEdition == RaldaDex.Resources.Constants.LicensedEdition)
                    {
                        returnString = LicenseEditions.Unknown.ToString();
                    }
                    if (licensedEdition == RaldaDex.Resources.Constants.LicensedFrontEndServers)
                    {
                        returnString = RaldaDex.Resources.Constants.NoLicensedServerCount;
                    }
                }
            }
            catch (Exception ex)
            {
                // ******************************
                // * 2. General errors
                // ******************************
                RaldaDex.Log.DiagnosticsLogService.WriteException("General error encountered", ex, this.GetType().BaseType);
                this.errorMessage.AppendFormat("method: {0}; exception message : {1}",
                   this.GetType().BaseType.FullName,
                   ex.Message);
            }
            finally
            {
                // The table is rebuilt on every call and disposed here whether or not the lookup
                // succeeded.
                rows.Dispose();
            }
            return returnString;
        }

        /// <summary>
        /// Decrypts the license
        /// </summary>
        private int Decrypt(string enumData)
        {
            // Produces the edition code. With a key, the parser decides. Without one, a 30-day
            // evaluation from the install date applies, and the stored edition name picks the
            // Basic or Enterprise code.
            var enumEval = 0;
            // The default period is 30 days. DecryptKey overwrites it only when a checksum
            // matches.
            this.expirationPeriod = 30;

            if (!String.IsNullOrEmpty(enumData))
            {
                enumEval = DecryptKey(enumData);
            }
            else
            {
                // * no key: evaluation period counted from the install date
                var daysLeft = (this.InstallDate.AddDays(this.expirationPeriod) - DateTime.UtcNow).Days;
                // daysLeft uses TimeSpan.Days, which truncates toward zero, so the final partial
                // day still counts as 0 and stays in evaluation.
                var edition = RaldaDex.License.Key.GetLicenseEdition(this.assemblyFullName);

                // Within the period, Enterprise gives 2 and anything else gives 0. After it, Basic
                // gives 1, Enterprise 3 and an unrecognised name -1. For a Basic install 40 days
                // ago, daysLeft is -10, so the code is 1.
                if (daysLeft >= 0)
                {
                    if (edition == LicenseEditions.Basic.ToString())
                    {
                        enumEval = 0;
                    }
                    else if (edition == LicenseEditions.Enterprise.ToString())
                    {
                        enumEval = 2;
                    }
                    else
                    {
                        enumEval = 0;
                    }
                }
                else if (edition == LicenseEditions.Basic.ToString())
                {
                    enumEval = 1;
                }
                else if (edition == LicenseEditions.Enterprise.ToString())
                {
                    enumEval = 3;
                }
                else
                {
                    enumEval = -1;
                }
            }
            return enumEval;
        }

        /// <summary>
        /// Decodes the edition from the license key parts
        /// </summary>
        private int DecryptKey(string key)
        {
            // Starts at -1. This stays the result for an unknown format, a wrong prefix, a bad
            // checksum or too few parts.
            var edition = -1;

            try
            {
                // Keys are dash-separated: prefix, format, date, period and edition. Format 1 then
                // adds a checksum (six parts); format 3 adds setup, limitation and a checksum
                // (eight parts).
                var parts = key.Split('-');

                // A key without a dash throws here on parts[1], and the catch turns that into -1.
                if (parts[1] == "1" || parts[1] == AlternateKeyFormat)
                {
                    // Version 1 keys accept either the product's own code or the master code.
                    if (parts[0] == this.ProductCode || parts[0] == MasterProductCode)
                    {
                        var datePart = int.Parse(parts[2]);
                        var period = int.Parse(parts[3]);
                        var editionPart = int.Parse(parts[4]);
                        // Takes the third and fourth characters of the prefix, minus 64 each. For
                        // "ABCD", 'C' gives 3 and 'D' gives 4, so prefixPart is 3004. A prefix
                        // shorter than four characters throws.
                        var prefixPart = (parts[0][2] - 64) * 1000 + (parts[0][3] - 64);
                        // With prefix "ABCD", date 100, period 200 and edition 1, the sum 3305 mod
                        // 999 is 308, which must equal the sixth part.
                        var checksum = (datePart + period + editionPart + prefixPart) % 999;
                        if (parts[0] == MasterProductCode)
                        {
                            // The master code uses only date and period modulo 99: 100 plus 200
                            // gives 300, and 300 mod 99 is 3.
                            checksum = (datePart + period) % 99;
                        }

                        if (checksum == int.Parse(parts[5]))
                        {
                            var foundationDate = new DateTime(1951, 10, 17);
                            // Today is counted in whole days from the fixed base date, minus one.
                            // The period part is compared on this same scale.
                            var days = (DateTime.UtcNow - foundationDate).Days - 1;

                            // Until the period is reached the key's own edition applies;
                            // afterwards the code becomes 1.
                            if (days <= period)
                            {
                                edition = editionPart;
                            }
                            else
                            {
                                edition = 1;
                            }
                            // Stored as days remaining, which is negative once passed.
                            // LicenseExpirationDate adds this value to the install date.
                            this.expirationPeriod = period - days;
                        }
                    }
                }

                // Version 3 keys must carry the exact product code; the master code is not
                // accepted here.
                if (parts[1] == "3" && parts[0] == this.ProductCode)
                {
                    var datePart = int.Parse(parts[2]);
                    var period = int.Parse(parts[3]);
                    var editionPart = int.Parse(parts[4]);
                    var setupPart = int.Parse(parts[5]);
                    var limitationPart = int.Parse(parts[6]);
                    var prefixPart = (parts[0][2] - 64) * 1000 + (parts[0][3] - 64);
                    // Uses the same scheme as version 1, with the setup and limitation parts added
                    // to the sum before taking mod 999. The eighth part holds the checksum.
                    var checksum = (datePart + period + editionPart + prefixPart + setupPart + limitationPart) % 999;

                    if (checksum == int.Parse(parts[7]))
                    {
                        var foundationDate = new DateTime(1951, 10, 17);
                        var days = (DateTime.UtcNow - foundationDate).Days - 1;

                        if (days <= period)
                        {
                            edition = editionPart;
                            // Setup type, version and limitation are stored only when the edition
                            // is not -1; otherwise they keep their defaults.
                            if (edition != -1)
                            {
                                var setup = Convert.ToString(setupPart);
                                // The first digit of the setup part picks the setup type and the
                                // remaining digits give the version, so 12 means Upgrade and
                                // version 2. Any other leading digit leaves setupEdition
                                // unchanged.
                                switch (setup[0].ToString())
                                {
                                    case "0":
                                        this.setupEdition = SetupType.Full;
                                        break;
                                    case "1":
                                        this.setupEdition = SetupType.Upgrade;
                                        break;
                                }
                                // A one-digit setup part leaves an empty string, and
                                // Convert.ToInt16 throws. The catch records the error after
                                // edition is already set and before expirationPeriod is updated.
                                this.licensedVersion = Convert.ToInt16(setup.Substring(1));
                                this.limitation = limitationPart;
                            }
                        }
                        else
                        {
                            edition = 1;
                        }
                        this.expirationPeriod = period - days;
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse and index errors are recorded, not rethrown, and whatever edition was set
                // so far is returned.
                this.errorMessage.AppendFormat("method: {0}; exception message : {1}",
                   this.GetType().BaseType.FullName,
                   ex.Message);
            }
            return edition;
        }

        /// <summary>
        /// Decides whether the license is active: true when the farm's front-end server count does
        /// not exceed the count the edition code allows. With code 21 (3 servers), a farm of 2
        /// passes and a farm of 4 fails.
        /// </summary>
        private bool Decrypt()
        {
            var returnLicense = false;
            try
            {
                this.farmFrontEndServers = RaldaDex.FarmAdmin.Servers.NumberFrontEndServers;
                // The table returns the count as text, and Convert.ToInt32 turns it into a number.
                // A value it cannot convert throws and is caught below as inactive.
                this.licensedFrontEndServers = Convert.ToInt32(this.Decrypt(this.licensedEditionCode, RaldaDex.Resources.Constants.LicensedFrontEndServers));

                if (this.FarmFrontEndServers <= this.LicensedFrontEndServers)
                {
                    returnLicense = true;
                }
                else returnLicense = false;
            }
            catch (Exception ex)
            {
                returnLicense = false;
                this.errorMessage.Append(ex.Message);
            }
            return returnLicense;
        }
        #endregion

    }
}
