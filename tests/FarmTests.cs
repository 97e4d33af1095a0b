using System;
using Microsoft.Win32;
using RaldaDex.FarmAdmin;
using RaldaDex.General;
using Xunit;

namespace Tests
{
    public class FarmTests
    {
        [Fact]
        public void VersionAndEditionComeFromTheFarmAndTheRegistration()
        {
            const string path = @"SOFTWARE\Microsoft\Office\15.0\Registration";
            // Writes to HKLM, so the tests need rights to create keys there; the finally block
            // removes the key again.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                // One known and one unknown product id; both must appear in the product text.
                key.SetValue("{90150000-110D-0000-1000-0000000FF1CE}", "2020370897-1502710818-4104741494-4050413180");
                key.SetValue("{90150000-0000-0000-0000-000000000000}", "not-a-known-product");
            }
            try
            {
                Assert.Equal(2013, SPVersion.ProductVersionLong);
                Assert.Equal("15.0.4569.1000", SPVersion.SPBuild);
                Assert.Contains("SharePointServer2013Standard", SPVersion.GetSharePointProduct());
                Assert.Contains("not-a-known-product", SPVersion.GetSharePointProduct());
                // With only a Standard registration for 2013, Standard passes while Foundation and
                // Enterprise fail, and 2010 fails because the farm is 2013.
                Assert.True(SPVersion.CheckCompatibility(2013, SPVersion.BaseEdition.Foundation) == false);
                Assert.True(SPVersion.CheckCompatibility(2013, SPVersion.BaseEdition.Standard));
                Assert.False(SPVersion.CheckCompatibility(2013, SPVersion.BaseEdition.Enterprise));
                Assert.False(SPVersion.CheckCompatibility(2010, SPVersion.BaseEdition.Standard));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(path);
            }
        }

        [Fact]
        public void FrontEndServersAndMailComeFromTheFarm()
        {
            Assert.Equal(2, Servers.NumberFrontEndServers);
            // The test farm's front-end servers in this order.
            Assert.Equal(new[] { "SP-APP1", "SP-ONE" }, Servers.FrontEndServers);
            Assert.Equal("mail.contoso.example", Servers.EmailServer);
            Assert.Equal("sharepoint@contoso.example", Servers.EmailOutboundAddress);
        }

        [Fact]
        public void CompanyInfoDescribesTheLibrary()
        {
            Assert.Equal("v2.1.4", CompanyInfo.ApplicationVersion);
            Assert.Equal("RaldaDex", CompanyInfo.AssemblyIdentifierFull);
            Assert.Equal("RaldaDex Core", CompanyInfo.AssemblyMetaTitle);
            Assert.Equal("TORVATEC ENGINEERING AG", CompanyInfo.CompanyName);
            Assert.Equal("http://www.torvatec.example", CompanyInfo.WebSite);
            Assert.Equal("support@torvatec.example", CompanyInfo.CompanySupportEmail);
        }
    }
}
