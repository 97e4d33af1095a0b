// Plain stand-in for SharePoint's sign-in (not a SharePoint type): an HTTP module that sets each
// request's user to the DOMAIN\name login in the appSetting "SharePoint.Login".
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
                string login = ConfigurationManager.AppSettings["SharePoint.Login"];
                if (!string.IsNullOrEmpty(login))
                    ((HttpApplication)sender).Context.User = new GenericPrincipal(new GenericIdentity(login, "SharePoint"), new string[0]);
            };
        }

        public void Dispose()
        {
        }
    }
}
