namespace RaldaDex.Resources
{
    /// <summary>
    /// Column names of the licence edition table in Validator, and the server count used when a
    /// code has no row.
    /// </summary>
    public static class Constants
    {
        public const string LicenseEditionCodeHeader = "LicenseEditionCode";
        public const string LicensedEdition = "LicensedEdition";
        public const string LicensedFrontEndServers = "LicensedFrontEndServers";
        public const string NoLicensedServerCount = "0";
    }
}
