<%@ Page Language="C#" %>
<%@ Register Assembly="SyriVex" Namespace="SyriVex" TagPrefix="ae" %>
<!DOCTYPE html>
<%-- The page SharePoint would show: the calendar web part with its stored properties. --%>
<html>
<head runat="server">
  <title>Exchange Calendar</title>
  <script type="text/javascript" src="/_layouts/15/sp.ui.dialog.js"></script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager" runat="server" />
    <ae:AECalendar ID="Calendar1" runat="server" Title="Exchange Calendar"
      Username="CONTOSO\svc-calendar" Password="***" InnerPassword="Q6Rb+vIT/W3trBSfmOR1Qw=="
      Domain="https://mail.contoso.example" MailDomain="contoso.example"
      Users="jdoe;asmith;bwhite" PublicFolders="" ExportEnabled="true" CacheDuration="0" />
  </form>
</body>
</html>
