// Plain stand-in for SharePoint (a host program, not rebuilt): its site objects (users, groups,
// principals, web, site, context), SPUtility, SPEncode, the calendar export items,
// CssRegistration and the WebPartPages namespace. Users, groups, directory groups and the site
// owner come from the appSettings of the application that runs it:
//   SharePoint.Users        "DOMAIN\login|Display Name|mail;..."
//   SharePoint.Groups       "Group=DOMAIN\login,DOMAIN\login;..." (SharePoint groups)
//   SharePoint.DomainGroups "DOMAIN\group=DOMAIN\login,...;..." (directory groups; a user whose
//                           login is one of them is a domain group)
//   SharePoint.SiteOwner    "DOMAIN\login"
// The current user is the request's user (see SignInModule.cs).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPUser
    {
        public string LoginName { get; internal set; }
        public string Name { get; internal set; }
        public string Email { get; internal set; }
        public bool IsDomainGroup { get; internal set; }
    }

    public class SPUserCollection : List<SPUser>
    {
    }

    public class SPGroup
    {
        public string Name { get; internal set; }
        public SPUserCollection Users { get; internal set; }
    }

    public class SPGroupCollection
    {
        private readonly List<SPGroup> groups;

        internal SPGroupCollection(List<SPGroup> groups)
        {
            this.groups = groups;
        }

        /// <summary>Throws for a group the site does not have.</summary>
        public SPGroup this[string name]
        {
            get
            {
                SPGroup group = groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                // This throws InvalidOperationException, whereas SharePoint throws SPException, so
                // code that catches SPException for a missing group will not catch this.
                if (group == null) throw new InvalidOperationException("Group cannot be found.");
                return group;
            }
        }
    }

    public class SPPrincipalInfo
    {
        public string LoginName { get; internal set; }
        public string Email { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public class SPWeb
    {
        public SPUser CurrentUser
        {
            get
            {
                string login = HttpContext.Current == null || HttpContext.Current.User == null ? null : HttpContext.Current.User.Identity.Name;
                return SPDirectory.FindUser(login);
            }
        }

        /// <summary>
        /// AllUsers and SiteUsers give the same list here. In SharePoint they are separate
        /// collections and can differ.
        /// </summary>
        public SPUserCollection AllUsers
        {
            get { return SPDirectory.Users(); }
        }

        public SPUserCollection SiteUsers
        {
            get { return SPDirectory.Users(); }
        }

        public SPGroupCollection Groups
        {
            get
            {
                return new SPGroupCollection(SPDirectory.Entries("SharePoint.Groups").Select(g => new SPGroup { Name = g.Key, Users = SPDirectory.Members(g.Value) }).ToList());
            }
        }
    }

    public class SPSite
    {
        public SPUser Owner
        {
            get { return SPDirectory.FindUser(ConfigurationManager.AppSettings["SharePoint.SiteOwner"]); }
        }

        public SPWeb RootWeb
        {
            get { return new SPWeb(); }
        }
    }

    public class SPContext
    {
        private SPContext()
        {
            Web = new SPWeb();
            Site = new SPSite();
        }

        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : new SPContext(); }
        }

        public SPWeb Web { get; private set; }
        public SPSite Site { get; private set; }
    }

    /// <summary>The users and groups of the settings.</summary>
    internal static class SPDirectory
    {
        internal static IEnumerable<KeyValuePair<string, string>> Entries(string setting)
        {
            foreach (string entry in (ConfigurationManager.AppSettings[setting] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = entry.IndexOf('=');
                yield return new KeyValuePair<string, string>(entry.Substring(0, pos).Trim(), entry.Substring(pos + 1));
            }
        }

        internal static SPUserCollection Users()
        {
            HashSet<string> domainGroups = new HashSet<string>(Entries("SharePoint.DomainGroups").Select(g => g.Key), StringComparer.OrdinalIgnoreCase);
            SPUserCollection users = new SPUserCollection();
            foreach (string entry in (ConfigurationManager.AppSettings["SharePoint.Users"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = entry.Split('|');
                users.Add(new SPUser { LoginName = f[0].Trim(), Name = f.Length > 1 ? f[1] : f[0], Email = f.Length > 2 ? f[2] : "", IsDomainGroup = domainGroups.Contains(f[0].Trim()) });
            }
            return users;
        }

        internal static SPUser FindUser(string login)
        {
            return Users().FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
        }

        internal static SPUserCollection Members(string logins)
        {
            SPUserCollection members = new SPUserCollection();
            members.AddRange(logins.Split(',').Select(l => FindUser(l.Trim())).Where(u => u != null));
            return members;
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>The members of a directory group, or null for a group the directory lacks.</summary>
        public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
        {
            reachedMaxCount = false;
            foreach (KeyValuePair<string, string> group in SPDirectory.Entries("SharePoint.DomainGroups"))
            {
                if (!string.Equals(group.Key, input, StringComparison.OrdinalIgnoreCase)) continue;
                SPUserCollection members = SPDirectory.Members(group.Value);
                reachedMaxCount = members.Count > maxCount;
                return members.Take(maxCount).Select(u => new SPPrincipalInfo { LoginName = u.LoginName, Email = u.Email, DisplayName = u.Name }).ToArray();
            }
            return null;
        }
    }

    public static class SPEncode
    {
        public static string HtmlDecode(string text)
        {
            return HttpUtility.HtmlDecode(text);
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class SPCalendarItem
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Title { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public string WorkSpaceLink { get; set; }
        public string Direction { get; set; }
        public string DisplayFormUrl { get; set; }
    }

    public class SPCalendarItemCollection : List<SPCalendarItem>
    {
    }

    public class CssRegistration
    {
        /// <summary>Adds the stylesheet link to the head of the current page.</summary>
        public static void Register(string url)
        {
            System.Web.UI.Page page = HttpContext.Current.Handler as System.Web.UI.Page;
            if (page != null && page.Header != null)
            {
                System.Web.UI.HtmlControls.HtmlLink link = new System.Web.UI.HtmlControls.HtmlLink { Href = url };
                link.Attributes["rel"] = "stylesheet";
                link.Attributes["type"] = "text/css";
                page.Header.Controls.Add(link);
            }
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>Named by the project's using directives only.</summary>
    public class WebPartPage
    {
    }
}
