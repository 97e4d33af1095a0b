// For Mono's System.Web: its WebPart.Direction throws when a part renders; its
// Control.FindControl never searches a part's Controls, so no postback would reach the web part's
// children (export button, scheduler, hidden date field); and the abort of the export's
// Response.End does not leave the catch around it in OnPreRender, so the page would render after
// the CSV.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SyriVex
{
    public partial class AECalendar
    {
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }

        protected override object SaveViewState()
        {
            if (ExportClicked) Context.Response.End();
            return base.SaveViewState();
        }

        protected override Control FindControl(string id, int pathOffset)
        {
            EnsureChildControls();
            string rest = id.Substring(pathOffset);
            int separator = rest.IndexOf(IdSeparator);
            string childId = UniqueID + IdSeparator + (separator < 0 ? rest : rest.Substring(0, separator));
            foreach (Control child in Controls)
            {
                if (child.UniqueID == childId)
                    return separator < 0 ? child : child.FindControl(rest.Substring(separator + 1));
            }
            return null;
        }
    }
}
