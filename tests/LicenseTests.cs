using System;
using Microsoft.SharePoint.Administration;
using RaldaDex.License;
using Xunit;

namespace Tests
{
    public class LicenseTests
    {
        private static string NewProduct()
        {
            // Six random hex characters give each test its own farm properties, since the farm is
            // shared. The third dot-separated part is the product code.
            return "Torvatec.SharePoint.ABCD" + Guid.NewGuid().ToString("N").Substring(0, 6) + ", Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
        }

        private static Validator Install(string product, string key)
        {
            // An empty key installs the 30-day evaluation.
            Initialize init = new Initialize(product, SPFarm.Local, key);
            init.SaveToFarm();
            return new Validator(product);
        }

        [Fact]
        public void EvaluationLicenceInstallsAndValidates()
        {
            Validator v = Install(NewProduct(), "");

            Assert.Equal("Basic", v.LicensedEdition);
            Assert.Equal(0, v.LicensedEditionCode);
            Assert.True(v.LicenseActive);
            Assert.Equal(DateTime.UtcNow.Date, v.InstallDate.Date);
            Assert.Equal(v.InstallDate.AddDays(30), v.LicenseExpirationDate);
            // StatusTag gives the status line first and the purchase text second.
            Assert.Contains("30 days left in the evaluation period", v.StatusTag("http://product.example")[0]);
            Assert.Contains("Buy a licence at www.torvatec.example", v.StatusTag("http://product.example")[1]);
            Assert.Equal("No valid licence key", v.LicenseKeyDialogText);
        }

        [Fact]
        public void KeyWithWrongChecksumIsInvalid()
        {
            string product = NewProduct();
            // The product code followed by a version 1 key whose checksum does not add up.
            Validator v = Install(product, product.Split(',')[0].Split('.')[2] + "-1-27000-30000-1-5");

            // A key whose checksum fails gives code -1 and Unknown, whatever edition it names.
            Assert.Equal(-1, v.LicensedEditionCode);
            Assert.Equal("Unknown", v.LicensedEdition);
            Assert.Equal("Licence invalid", v.StatusTag("http://product.example")[0]);
            Assert.Contains("invalid - www.torvatec.example", v.StatusTag("http://product.example")[1]);
        }

        [Theory]
        [InlineData(null, -1, "Unknown")]
        [InlineData("Basic", 1, "Basic")]
        [InlineData("Enterprise", 3, "Enterprise")]
        public void EvaluationPastThirtyDaysEnds(string storedEdition, int code, string edition)
        {
            string product = NewProduct();
            Install(product, "");
            // 31 days back is one day past the 30-day evaluation; a null stored edition reads as
            // Unknown with code -1.
            SPFarm.Local.Properties[product + "-InstallDate"] = DateTime.UtcNow.AddDays(-31);
            SPFarm.Local.Properties[product + "-LicenseEdition"] = storedEdition;

            // A new Validator reads the changed farm properties again.
            Validator v = new Validator(product);

            Assert.Equal(code, v.LicensedEditionCode);
            Assert.Equal(edition, v.LicensedEdition);
            // The licensed editions allow no front-end server of their own; the farm has two.
            Assert.Equal(2, v.FarmFrontEndServers);
            Assert.False(v.LicenseActive);
        }

        [Fact]
        public void ReinstallKeepsTheFirstInstallDate()
        {
            string product = NewProduct();
            Install(product, "");
            DateTime first = DateTime.UtcNow.AddDays(-10);
            SPFarm.Local.Properties[product + "-InstallDate"] = first;

            // Installing again must keep the earlier date: 10 days ago leaves 20 of the 30 days.
            Validator v = Install(product, "");

            Assert.Equal(first, v.InstallDate);
            Assert.Contains("20 days left", v.StatusTag("http://product.example")[0]);
        }

        [Fact]
        public void InstallStateFollowsInitialize()
        {
            string product = NewProduct();
            Assert.True(Interface.IsInitialInstall(product));
            Assert.False(Interface.IsInstalled(product));

            Install(product, "");

            Assert.False(Interface.IsInitialInstall(product));
            Assert.True(Interface.IsInstalled(product));
        }

        [Fact]
        public void RemoveAllLicensePropertiesKeepsDateChecksumAndKey()
        {
            string product = NewProduct();
            Install(product, "");
            // A checksum that does not match must still survive the removal.
            SPFarm.Local.Properties[product + "-InstallCheckSum"] = "x";

            Interface.RemoveAllLicenseProperties(SPFarm.Local, product);

            Assert.True(SPFarm.Local.Properties.ContainsKey(product + "-InstallDate"));
            Assert.True(SPFarm.Local.Properties.ContainsKey(product + "-InstallCheckSum"));
            Assert.True(SPFarm.Local.Properties.ContainsKey(product + "-LicenseKey"));
            Assert.False(SPFarm.Local.Properties.ContainsKey(product + "-LicenseEdition"));
            // The property named just after the product is removed with the edition.
            Assert.False(SPFarm.Local.Properties.ContainsKey(product));
        }

        [Fact]
        public void PassPhraseOfAnUninstalledCallerFails()
        {
            string product = NewProduct();
            Assert.Throws<NotSupportedException>(() => Protection.ValidatePassPhrase(product));

            Install(product, "");
            // Once installed, the check passes without throwing.
            Protection.ValidatePassPhrase(product);
        }
    }
}
