<%@ Page Language="C#" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<%@ Register Assembly="SyriVex" Namespace="SyriVex" TagPrefix="ae" %>
<!DOCTYPE html>
<%-- The page SharePoint would show: the calendar web part with its stored properties. --%>
<script runat="server">
    // Stands in for a connected provider web part: its field value is the query's "filter".
    class QueryField : IWebPartField
    {
        public string Value;
        public void GetFieldValue(FieldCallback callback) { callback(Value); }
        public System.ComponentModel.PropertyDescriptor Schema { get { return null; } }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["filter"] != null)
            Calendar1.SetConnectionInterface(new QueryField { Value = Request.QueryString["filter"] });
        // In edit mode the tool pane shows the web part's editor parts.
        if (Request.QueryString["edit"] == "1")
            foreach (EditorPart part in Calendar1.CreateEditorParts())
            {
                System.IO.StringWriter html = new System.IO.StringWriter();
                part.RenderControl(new HtmlTextWriter(html));
                ToolPane.Controls.Add(new LiteralControl(html.ToString()));
            }
    }

    // Stands in for SharePoint's tool pane: "?set.Name=value" stores a property of the web part
    // before it loads, as a save in the tool pane would; like the tool pane, it sets only the
    // properties marked WebBrowsable(true).
    protected void Page_Init(object sender, EventArgs e)
    {
        // The install date the part stored on its first load here (Mono's page compiler takes no
        // DateTime attribute, so this stored property is set here).
        Calendar1.InstallDate = new DateTime(2026, 12, 13);
        foreach (string key in Request.QueryString.AllKeys)
        {
            if (key == null || !key.StartsWith("set.")) continue;
            System.ComponentModel.PropertyDescriptor property = System.ComponentModel.TypeDescriptor.GetProperties(Calendar1)[key.Substring(4)];
            if (!property.Attributes.Contains(WebBrowsableAttribute.Yes)) continue;
            property.SetValue(Calendar1, property.Converter.ConvertFromInvariantString(Request.QueryString[key]));
        }
    }
</script>
<html>
<head runat="server">
  <title>Exchange Calendar</title>
  <script type="text/javascript" src="/_layouts/15/sp.ui.dialog.js"></script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager" runat="server" />
    <h2 class="ms-webpart-titleText"><%= Server.HtmlEncode(Calendar1.Title) %></h2>
    <ae:AECalendar ID="Calendar1" runat="server" Title="Exchange Calendar"
      Username="CONTOSO\svc-calendar" Password="***" InnerPassword="Q6Rb+vIT/W3trBSfmOR1Qw=="
      Domain="https://mail.contoso.example" MailDomain="contoso.example"
      Users="jdoe;asmith;bwhite" PublicFolders="" ExportEnabled="true" CacheDuration="0" />
    <asp:PlaceHolder ID="ToolPane" runat="server" />
  </form>
</body>
</html>
