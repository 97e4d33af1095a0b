<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%@ Import Namespace="RaldaDex.FarmAdmin" %>
<%@ Import Namespace="RaldaDex.General" %>
<%@ Import Namespace="RaldaDex.Images" %>
<%@ Import Namespace="RaldaDex.License" %>
<!DOCTYPE html>
<%-- The settings page of an example SharePoint product, as it would call the RaldaDex library. --%>
<script runat="server">
    const string Product = "Torvatec.SharePoint.Example, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
    protected Validator Licence;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Interface.IsInitialInstall(Product) || !Interface.IsInstalled(Product))
        {
            // An evaluation licence: no key.
            new Initialize(Product, SPFarm.Local, "").SaveToFarm();
        }
        Licence = new Validator(Product);
    }
</script>
<html>
<head><title>Example product settings</title></head>
<body>
  <form id="form1" runat="server">
    <img src="<%= ImageSource.GetTorvatecBanner(this) %>" alt="banner" />
    <h1>Licence</h1>
    <p><img src="<%= ImageSource.GetDialogInfo16X16(this) %>" alt="info" />
      Edition: <span id="edition"><%= Licence.LicensedEdition %></span> (code <%= Licence.LicensedEditionCode %>),
      active: <span id="active"><%= Licence.LicenseActive %></span>,
      installed <%= Licence.InstallDateCurrentCulture %>, expires <span id="expires"><%= Licence.LicenseExpirationDateCurrentCulture %></span></p>
    <% foreach (string tag in Licence.StatusTag("http://www.torvatec.example/apps/example")) { %><p class="status"><%= tag %></p><% } %>
    <p>Licence key: <%= Server.HtmlEncode(Licence.LicenseKeyDialogText) %></p>
    <h1>Farm</h1>
    <p>SharePoint <span id="version"><%= SPVersion.ProductVersionLong %></span> (build <%= SPVersion.SPBuild %>),
      products: <%= string.Join(", ", SPVersion.GetSharePointProduct()) %>,
      Foundation compatible: <span id="compatible"><%= SPVersion.CheckCompatibility(SPVersion.ProductVersionLong, SPVersion.BaseEdition.Foundation) %></span></p>
    <p>Front-end servers (<%= Servers.NumberFrontEndServers %>): <span id="servers"><%= string.Join(", ", Servers.FrontEndServers) %></span></p>
    <p>Mail: <img src="<%= ImageSource.GetMailIcon16X16(this) %>" alt="mail" /> <span id="mail"><%= Servers.EmailServer %>, <%= Servers.EmailOutboundAddress %></span></p>
    <h1>About</h1>
    <p id="company"><%= CompanyInfo.AssemblyMetaTitle %> <%= CompanyInfo.ApplicationVersion %>, <%= CompanyInfo.AssemblyMetaCopyright %><br />
      <%= CompanyInfo.CompanyName %>, <%= CompanyInfo.CompanyAddress %>, <%= CompanyInfo.CompanyCity %>,
      <a href="<%= CompanyInfo.WebSite %>"><%= CompanyInfo.WebSite %></a>, <%= CompanyInfo.CompanySupportEmail %></p>
  </form>
</body>
</html>
