// Plain stand-in for SharePoint's sign-in (not a SharePoint type): an HTTP module that sets each
// request's user to the DOMAIN\name login in the appSetting "SharePoint.Login", or, as a forms
// sign-in would, to the login in the request's "SharePoint.Login" cookie.
using System;
using System.Configuration;
using System.Security.Principal;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += delegate(object sender, EventArgs e)
            {
                HttpCookie cookie = ((HttpApplication)sender).Request.Cookies["SharePoint.Login"];
                string login = cookie != null ? cookie.Value : ConfigurationManager.AppSettings["SharePoint.Login"];
                if (!string.IsNullOrEmpty(login))
                    ((HttpApplication)sender).Context.User = new GenericPrincipal(new GenericIdentity(login, "SharePoint"), new string[0]);
            };
        }

        public void Dispose()
        {
        }
    }
}
