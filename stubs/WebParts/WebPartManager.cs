// Stand-ins for what Mono's System.Web lacks of ASP.NET's web part framework: the page's
// WebPartManager (found through GetCurrentWebPartManager) and ConnectionConsumerAttribute.
using System;
using System.Web.UI;

namespace System.Web.UI.WebControls.WebParts
{
    /// <summary>Placed on a page, it is that page's web part manager.</summary>
    public class WebPartManager : Control
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
        }

        /// <summary>The manager placed on the page, or null.</summary>
        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            if (page == null) throw new ArgumentNullException("page");
            return page.Items[typeof(WebPartManager)] as WebPartManager;
        }
    }

    /// <summary>Marks a web part's consumer connection point.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ConnectionConsumerAttribute : Attribute
    {
        public ConnectionConsumerAttribute(string displayName)
        {
        }
    }
}
