// Small working replacement for Telerik.Web.UI's RadTextBox and the scheduler's advanced form
// container.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>A TextBox with the wrapper and label CSS classes of its label.</summary>
    public class RadTextBox : TextBox
    {
        public string WrapperCssClass { get; set; }
        public string LabelCssClass { get; set; }
    }

    /// <summary>The naming container of the scheduler's advanced form ("Form").</summary>
    public class SchedulerAppointmentContainer : WebControl, INamingContainer
    {
        public SchedulerAppointmentContainer(Appointment appointment, SchedulerFormMode mode) : base(HtmlTextWriterTag.Div)
        {
            Appointment = appointment;
            Mode = mode;
        }

        public Appointment Appointment { get; private set; }
        public SchedulerFormMode Mode { get; private set; }
    }
}
