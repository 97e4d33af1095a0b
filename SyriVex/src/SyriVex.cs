/*
 * Holds the calendar web part's option enums and its certificate checks, plus an editor part that
 * shows a fixed credit block. The three certificate callbacks apply one rule: accept a server
 * certificate only when the TLS handshake reported no policy errors. They have the signature a
 * RemoteCertificateValidationCallback needs. The enums list the choices for calendar view,
 * scheduler skin, Exchange server version and tooltip fields.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using System.Web.Services;
using Telerik.Web.UI;

using Microsoft.Exchange.WebServices.Data;

using System.Web.Security;
using System.Web.Configuration;

namespace SyriVex
{
    public partial class AECalendar : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Returns true only for SslPolicyErrors.None; a name mismatch, a broken chain or a missing
        /// certificate each yields false and rejects the connection.
        /// </summary>
        private static bool IgnoreCertificateErrors(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        private static bool TrustAllCertificates(object obj, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        private static bool AcceptAnyCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        public enum Views { Month, Week, Day }
        public enum CalendarSkinEn { Black, Default, Forest, Hay, Metro, Office2007, Office2010Black, Office2010Blue, Office2010Silver, Outlook, Simple, Sitefinity, Sunset, Telerik, Transparent, Vista, Web20, WebBlue, Windows7 }
        public enum ExchangeVersionEn { Exchange2007SP1, Exchange2010, Exchange2010SP1, Exchange2010SP2, Exchange2013 }

        /// <summary>
        /// Count sits last, so its value, 3, equals the number of tooltip fields before it.
        /// </summary>
        public enum ToolTipIx { Organizer, Attendees, Body, Count }
    }

    public class MyEditor : EditorPart
    {
        /// <summary>
        /// Writes a fixed HTML credit line, a gray version label and a link that opens in a new
        /// window; no web part setting affects the output.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("AE Exchange Calendar Enterprise Web Part<br>&copy; 2023 <a href='http://www.examplevendor.example/sharepoint' title='Example Vendor Sharepoint Homepage'>EXAMPLE VENDOR</a>");
            writer.Write("<br><span style='color:gray'>Version 2.0.69</span>");
            writer.Write("&nbsp;&nbsp;<a href='http://www.examplevendor.example/apps/page.asp?Q=5778' target=_blank>(Details..)</a>");
        }

        public override void SyncChanges()
        {
        }

        /// <summary>
        /// Nothing is copied either way between this editor and the web part, and returning true
        /// reports the apply as successful.
        /// </summary>
        public override bool ApplyChanges()
        {
            return true;
        }
    }
}
