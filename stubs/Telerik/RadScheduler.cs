// Small working replacement for Telerik.Web.UI's RadScheduler (not served by any registry). It
// takes its appointments from its provider on DataBind, renders the ones that overlap the
// selected period (day, week, month or timeline), and posts back navigation, clicks and the
// edit, save, cancel and delete commands of its advanced form. No skins or client framework:
// a client click calls the page's OnClientAppointmentClick function with the appointment's data.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadScheduler : WebControl, INamingContainer, IPostBackEventHandler
    {
        private const string DateInputFormat = "yyyy-MM-dd HH:mm";
        private string pendingCommand;
        private string pendingId;
        private SchedulerAppointmentContainer form;

        public RadScheduler()
        {
            Localization = new SchedulerLocalization();
            TimelineView = new TimelineViewSettings();
            WeekView = new WeekViewSettings();
            MonthView = new MonthViewSettings();
            AdvancedForm = new AdvancedFormSettings();
            Reminders = new SchedulerReminderSettings();
            Appointments = new AppointmentCollection();
            Resources = new List<Resource>();
            ResourceTypes = new List<ResourceType>();
            Culture = CultureInfo.CurrentUICulture;
            SelectedDate = DateTime.Today;
            SelectedView = SchedulerViewType.DayView;
            FirstDayOfWeek = DayOfWeek.Sunday;
            LastDayOfWeek = DayOfWeek.Saturday;
            Skin = "Default";
            ShowViewTabs = true;
        }

        public string Skin { get; set; }
        public CultureInfo Culture { get; set; }
        /// <summary>
        /// Apart from ReadOnly, the settings from here to DayEndTime are stored and never read.
        /// Telerik uses them when it renders, so setting MinutesPerRow, TimeZoneOffset or
        /// WorkDayStartTime changes nothing here.
        /// </summary>
        public bool AllowInsert { get; set; }
        public bool ReadOnly { get; set; }
        public bool StartEditingInAdvancedForm { get; set; }
        public bool StartInsertingInAdvancedForm { get; set; }
        public bool EnableRecurrenceSupport { get; set; }
        public int MinutesPerRow { get; set; }
        public bool EnableDatePicker { get; set; }
        public bool EnableDescriptionField { get; set; }
        /// <summary>
        /// This starts false, so the title and the navigation and view links render only when it is
        /// set. Telerik shows the header by default.
        /// </summary>
        public bool ShowHeader { get; set; }
        public bool ShowViewTabs { get; set; }
        public bool ShowAllDayRow { get; set; }
        public bool ShowFullTime { get; set; }
        public bool EnableExactTimeRendering { get; set; }
        public string HoursPanelTimeFormat { get; set; }
        public string OnClientAppointmentClick { get; set; }
        public TimeSpan TimeZoneOffset { get; set; }
        public string TimeZoneID { get; set; }
        public TimeSpan WorkDayStartTime { get; set; }
        public TimeSpan WorkDayEndTime { get; set; }
        public TimeSpan DayStartTime { get; set; }
        public TimeSpan DayEndTime { get; set; }
        public DayOfWeek FirstDayOfWeek { get; set; }
        public DayOfWeek LastDayOfWeek { get; set; }
        public Unit RowHeight { get; set; }
        public OverflowBehavior OverflowBehavior { get; set; }
        public SchedulerLocalization Localization { get; private set; }
        public TimelineViewSettings TimelineView { get; private set; }
        public WeekViewSettings WeekView { get; private set; }
        public MonthViewSettings MonthView { get; private set; }
        public AdvancedFormSettings AdvancedForm { get; private set; }
        public SchedulerReminderSettings Reminders { get; private set; }
        public SchedulerProviderBase Provider { get; set; }
        public AppointmentCollection Appointments { get; private set; }
        public List<Resource> Resources { get; private set; }
        public List<ResourceType> ResourceTypes { get; private set; }

        /// <summary>Kept in control state, so it survives a postback with view state off.</summary>
        public DateTime SelectedDate { get; set; }
        public SchedulerViewType SelectedView { get; set; }

        public event AppointmentClickEventHandler AppointmentClick;
        public event SchedulerFormCreatedEventHandler FormCreated;
        public event AppointmentUpdateEventHandler AppointmentUpdate;
        public event AppointmentCancelingEditEventHandler AppointmentCancelingEdit;
        /// <summary>
        /// Never raised: nothing rendered here inserts an appointment, and AllowInsert is not read.
        /// Telerik raises it when an appointment is inserted.
        /// </summary>
        public event AppointmentInsertEventHandler AppointmentInsert;
        public event AppointmentDeleteEventHandler AppointmentDelete;
        public event SchedulerNavigationCommandEventHandler NavigationCommand;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresControlState(this);
        }

        protected override object SaveControlState()
        {
            return new Pair(SelectedDate.Ticks, (int)SelectedView);
        }

        protected override void LoadControlState(object savedState)
        {
            Pair state = savedState as Pair;
            if (state == null) return;
            SelectedDate = new DateTime((long)state.First);
            SelectedView = (SchedulerViewType)(int)state.Second;
        }

        /// <summary>
        /// Navigation and clicks act at once; edit, save, cancel and delete need the appointments,
        /// so they wait for DataBind.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            Page.ClientScript.ValidateEvent(UniqueID, eventArgument);
            int pos = eventArgument.IndexOf(':');
            string name = pos < 0 ? eventArgument : eventArgument.Substring(0, pos);
            string value = pos < 0 ? "" : eventArgument.Substring(pos + 1);
            switch (name)
            {
                case "Nav":
                    Navigate((SchedulerNavigationCommand)Enum.Parse(typeof(SchedulerNavigationCommand), value));
                    break;
                case "Click":
                    if (AppointmentClick != null)
                        AppointmentClick(this, new SchedulerEventArgs(Appointments.FindByID(value) ?? new Appointment { ID = value }));
                    break;
                default:
                    pendingCommand = name;
                    pendingId = value;
                    break;
            }
        }

        private void Navigate(SchedulerNavigationCommand command)
        {
            int step = command == SchedulerNavigationCommand.NavigateToNextPeriod ? 1 : command == SchedulerNavigationCommand.NavigateToPreviousPeriod ? -1 : 0;
            switch (command)
            {
                case SchedulerNavigationCommand.SwitchToDayView: SelectedView = SchedulerViewType.DayView; break;
                case SchedulerNavigationCommand.SwitchToWeekView: SelectedView = SchedulerViewType.WeekView; break;
                case SchedulerNavigationCommand.SwitchToMonthView: SelectedView = SchedulerViewType.MonthView; break;
                case SchedulerNavigationCommand.SwitchToTimelineView: SelectedView = SchedulerViewType.TimelineView; break;
                case SchedulerNavigationCommand.NavigateToSelectedDate: SelectedDate = DateTime.Today; break;
            }
            if (step != 0)
            {
                switch (SelectedView)
                {
                    case SchedulerViewType.WeekView: SelectedDate = SelectedDate.AddDays(7 * step); break;
                    case SchedulerViewType.MonthView: SelectedDate = SelectedDate.AddMonths(step); break;
                    case SchedulerViewType.TimelineView: SelectedDate = SelectedDate.AddTicks(TimelineView.SlotDuration.Ticks * TimelineView.NumberOfSlots * step); break;
                    default: SelectedDate = SelectedDate.AddDays(step); break;
                }
            }
            // Raised after SelectedDate and SelectedView have already changed, and the args have
            // no Cancel. Telerik raises it before navigating and lets the handler cancel.
            if (NavigationCommand != null) NavigationCommand(this, new SchedulerNavigationCommandEventArgs(command));
        }

        /// <summary>Takes the provider's appointments, then carries out a pending form command.</summary>
        public override void DataBind()
        {
            base.DataBind();
            Appointments.Clear();
            IEnumerable<Appointment> list = Provider == null ? null : Provider.GetAppointments(this);
            if (list != null) Appointments.AddRange(list);
            Appointment appointment = pendingCommand == null ? null : Appointments.FindByID(pendingId);
            if (appointment == null) return;
            switch (pendingCommand)
            {
                case "Edit":
                    CreateForm(appointment);
                    break;
                case "Save":
                    // Only subject, start and end are read back from the form, and the Description
                    // box's text is dropped. Telerik's advanced form saves the description too.
                    Appointment modified = appointment.Clone();
                    modified.Subject = Posted("Subject");
                    modified.Start = DateTime.ParseExact(Posted("StartInput"), DateInputFormat, CultureInfo.InvariantCulture);
                    modified.End = DateTime.ParseExact(Posted("EndInput"), DateInputFormat, CultureInfo.InvariantCulture);
                    // The args have no Cancel, so a handler cannot stop the Provider.Update that
                    // follows. Telerik's update args can cancel the update.
                    if (AppointmentUpdate != null) AppointmentUpdate(this, new AppointmentUpdateEventArgs(AsShown(appointment), modified));
                    Provider.Update(this, modified);
                    break;
                case "Cancel":
                    if (AppointmentCancelingEdit != null) AppointmentCancelingEdit(this, new AppointmentCancelingEditEventArgs(AsShown(appointment)));
                    break;
                case "Delete":
                    if (AppointmentDelete != null) AppointmentDelete(this, new AppointmentDeleteEventArgs(appointment));
                    Provider.Delete(this, appointment);
                    break;
            }
            pendingCommand = null;
        }

        private string Posted(string field)
        {
            return Page.Request.Form[UniqueID + IdSeparator + "Form" + IdSeparator + field] ?? "";
        }

        /// <summary>The appointment with the subject its form showed.</summary>
        private Appointment AsShown(Appointment appointment)
        {
            Appointment shown = appointment.Clone();
            shown.Subject = Posted("ShownSubject");
            return shown;
        }

        private void CreateForm(Appointment appointment)
        {
            form = new SchedulerAppointmentContainer(appointment, SchedulerFormMode.AdvancedEdit);
            form.ID = "Form";
            form.CssClass = "rsAdvancedEdit";
            Panel subjectRow = new Panel();
            subjectRow.Controls.Add(new Label { Text = "Subject", CssClass = "rsAdvFormLabel" });
            subjectRow.Controls.Add(new RadTextBox { ID = "Subject", Text = appointment.Subject, Width = Unit.Percentage(100), LabelCssClass = "riLabel", WrapperCssClass = "riWrapper" });
            form.Controls.Add(subjectRow);
            Panel descriptionRow = new Panel();
            descriptionRow.Controls.Add(new Label { Text = Localization.AdvancedDescription ?? "Description", CssClass = "rsAdvFormLabel" });
            descriptionRow.Controls.Add(new RadTextBox { ID = "Description", Text = appointment.Description, TextMode = TextBoxMode.MultiLine });
            form.Controls.Add(descriptionRow);
            Panel timeRow = new Panel();
            timeRow.Controls.Add(new Label { Text = "Start" });
            timeRow.Controls.Add(new TextBox { ID = "StartInput", Text = appointment.Start.ToString(DateInputFormat, CultureInfo.InvariantCulture) });
            timeRow.Controls.Add(new Label { Text = "End" });
            timeRow.Controls.Add(new TextBox { ID = "EndInput", Text = appointment.End.ToString(DateInputFormat, CultureInfo.InvariantCulture) });
            form.Controls.Add(timeRow);
            form.Controls.Add(new HiddenField { ID = "ShownSubject" });
            Controls.Add(form);
            if (FormCreated != null) FormCreated(this, new SchedulerFormCreatedEventArgs(form));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, "");
        }

        private string PostBack(string argument)
        {
            Page.ClientScript.RegisterForEventValidation(UniqueID, argument);
            return Page.ClientScript.GetPostBackEventReference(this, argument);
        }

        private string Format(DateTime date, string format, string fallback)
        {
            return date.ToString(string.IsNullOrEmpty(format) ? fallback : format, Culture);
        }

        /// <summary>The first day and the number of days of the selected week.</summary>
        private DateTime WeekStart(DateTime date, out int days)
        {
            days = (7 + (int)LastDayOfWeek - (int)FirstDayOfWeek) % 7 + 1;
            return date.Date.AddDays(-((7 + (int)date.DayOfWeek - (int)FirstDayOfWeek) % 7));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Skin only names a CSS class. No skin stylesheet is added, unlike Telerik, which
            // links the skin's embedded styles.
            writer.Write("<div id=\"" + ClientID + "\" class=\"RadScheduler RadScheduler_" + HttpUtility.HtmlAttributeEncode(Skin) + "\" style=\"" +
                (Width.IsEmpty ? "" : "width:" + Width + ";") + (Height.IsEmpty ? "" : "height:" + Height + ";overflow:" + (OverflowBehavior == OverflowBehavior.Scroll ? "auto" : "visible") + ";") + "\">");
            DateTime start, end;
            int days;
            string title;
            switch (SelectedView)
            {
                case SchedulerViewType.WeekView:
                    start = WeekStart(SelectedDate, out days);
                    end = start.AddDays(days);
                    title = Format(start, WeekView.HeaderDateFormat, "d") + " - " + Format(end.AddDays(-1), WeekView.HeaderDateFormat, "d");
                    break;
                case SchedulerViewType.MonthView:
                    DateTime first = new DateTime(SelectedDate.Year, SelectedDate.Month, 1);
                    start = WeekStart(first, out days);
                    end = WeekStart(first.AddMonths(1).AddDays(-1), out days).AddDays(7);
                    title = Format(first, MonthView.HeaderDateFormat, "MMMM yyyy");
                    break;
                case SchedulerViewType.TimelineView:
                    start = SelectedDate.Date + TimelineView.StartTime;
                    end = start.AddTicks(TimelineView.SlotDuration.Ticks * TimelineView.NumberOfSlots);
                    days = 1;
                    title = start.ToString("g", Culture) + " - " + end.ToString("g", Culture);
                    break;
                default:
                    start = SelectedDate.Date;
                    end = start.AddDays(1);
                    days = 1;
                    title = start.ToString("D", Culture);
                    break;
            }
            if (ShowHeader) RenderHeader(writer, title);
            List<Appointment> visible = Appointments.Where(a => a.Visible && a.Start < end && a.End > start)
                .OrderBy(a => a.Start).ThenBy(a => a.End).ToList();
            string clientScript = string.IsNullOrEmpty(OnClientAppointmentClick) ? null : OnClientAppointmentClick;
            if (clientScript != null)
            {
                // The page's function gets null as sender and an args object with only
                // get_appointment, whose appointment offers just get_start, get_end, get_subject
                // and get_toolTip. Telerik passes its client scheduler object and fuller client
                // objects.
                writer.Write("<script type=\"text/javascript\">function RadScheduler_appointmentClick(el, fn) {" +
                    " var d = function (s) { var p = s.split(/[- :]/); return new Date(p[0], p[1] - 1, p[2], p[3], p[4]); };" +
                    " var apt = { get_start: function () { return d(el.getAttribute('data-start')); }, get_end: function () { return d(el.getAttribute('data-end')); }," +
                    " get_subject: function () { return el.getAttribute('data-subject'); }, get_toolTip: function () { return el.getAttribute('title') || ''; } };" +
                    " window[fn](null, { get_appointment: function () { return apt; } }); }</script>");
            }
            writer.Write("<div class=\"rs" + SelectedView + "\"><table class=\"rsContentTable\" style=\"width:100%\">");
            if (SelectedView == SchedulerViewType.MonthView)
            {
                for (DateTime week = start; week < end; week = week.AddDays(7))
                {
                    writer.Write("<tr>");
                    for (int d = 0; d < days; d++)
                    {
                        DateTime day = week.AddDays(d);
                        writer.Write("<td class=\"" + (day.Month == SelectedDate.Month ? "rsMonthDay" : "rsOtherMonth") + "\" style=\"vertical-align:top\"><div class=\"rsDateBox\">" +
                            HttpUtility.HtmlEncode(day.ToString(day.Day == 1 ? MonthView.FirstDayHeaderDateFormat : MonthView.DayHeaderDateFormat, Culture)) + "</div>");
                        List<Appointment> ofDay = visible.Where(a => a.Start < day.AddDays(1) && a.End > day).ToList();
                        foreach (Appointment a in ofDay.Take(MonthView.VisibleAppointmentsPerDay)) RenderAppointment(writer, a, clientScript);
                        if (ofDay.Count > MonthView.VisibleAppointmentsPerDay)
                            writer.Write("<div class=\"rsShowMore\">" + (ofDay.Count - MonthView.VisibleAppointmentsPerDay) + " more...</div>");
                        writer.Write("</td>");
                    }
                    writer.Write("</tr>");
                }
            }
            else if (SelectedView == SchedulerViewType.TimelineView)
            {
                writer.Write("<tr><td>");
                foreach (Appointment a in visible) RenderAppointment(writer, a, clientScript);
                writer.Write("</td></tr>");
            }
            else
            {
                writer.Write("<tr>");
                for (int d = 0; d < days; d++)
                    writer.Write("<th class=\"rsHorizontalHeader\">" + HttpUtility.HtmlEncode(start.AddDays(d).ToString("ddd d", Culture)) + "</th>");
                writer.Write("</tr><tr>");
                for (int d = 0; d < days; d++)
                {
                    DateTime day = start.AddDays(d);
                    writer.Write("<td style=\"vertical-align:top\">");
                    foreach (Appointment a in visible.Where(x => x.Start < day.AddDays(1) && x.End > day)) RenderAppointment(writer, a, clientScript);
                    writer.Write("</td>");
                }
                writer.Write("</tr>");
            }
            writer.Write("</table></div>");
            if (form != null) RenderForm(writer);
            writer.Write("</div>");
        }

        private void RenderHeader(HtmlTextWriter writer, string title)
        {
            writer.Write("<div class=\"rsHeader\"><h2>" + HttpUtility.HtmlEncode(title) + "</h2>");
            RenderNavigation(writer, SchedulerNavigationCommand.NavigateToPreviousPeriod, "rsPrevDay", "&lt;");
            RenderNavigation(writer, SchedulerNavigationCommand.NavigateToNextPeriod, "rsNextDay", "&gt;");
            RenderNavigation(writer, SchedulerNavigationCommand.NavigateToSelectedDate, "rsToday", "Today");
            if (ShowViewTabs)
            {
                writer.Write("<div class=\"rsHeaderViews\">");
                RenderNavigation(writer, SchedulerNavigationCommand.SwitchToDayView, "rsHeaderDay", "Day");
                RenderNavigation(writer, SchedulerNavigationCommand.SwitchToWeekView, "rsHeaderWeek", "Week");
                RenderNavigation(writer, SchedulerNavigationCommand.SwitchToMonthView, "rsHeaderMonth", "Month");
                RenderNavigation(writer, SchedulerNavigationCommand.SwitchToTimelineView, "rsHeaderTimeline", "Timeline");
                writer.Write("</div>");
            }
            writer.Write("</div>");
        }

        private void RenderNavigation(HtmlTextWriter writer, SchedulerNavigationCommand command, string cssClass, string text)
        {
            writer.Write("<a class=\"" + cssClass + "\" href=\"javascript:" + HttpUtility.HtmlAttributeEncode(PostBack("Nav:" + command)) + "\">" + text + "</a> ");
        }

        private static string Html(Color color)
        {
            return color.IsEmpty ? "" : ColorTranslator.ToHtml(color);
        }

        private void RenderAppointment(HtmlTextWriter writer, Appointment a, string clientScript)
        {
            string id = Convert.ToString(a.ID);
            string style = "position:relative;overflow:hidden;margin:2px 0;height:" + (RowHeight.IsEmpty ? Unit.Pixel(34) : RowHeight) + ";" +
                (a.BorderColor.IsEmpty ? "" : "border-style:solid;border-color:" + Html(a.BorderColor) + ";") +
                (a.BorderWidth.IsEmpty ? "" : "border-width:" + a.BorderWidth + ";") +
                (a.BackColor.IsEmpty ? "" : "background-color:" + Html(a.BackColor) + ";");
            string onclick = clientScript != null ? "RadScheduler_appointmentClick(this, '" + HttpUtility.JavaScriptStringEncode(clientScript) + "')" : PostBack("Click:" + id);
            writer.Write("<div class=\"rsApt " + HttpUtility.HtmlAttributeEncode(a.CssClass) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(a.ToolTip) + "\" style=\"" + style +
                "\" data-id=\"" + HttpUtility.HtmlAttributeEncode(id) + "\" data-start=\"" + a.Start.ToString(DateInputFormat, CultureInfo.InvariantCulture) +
                "\" data-end=\"" + a.End.ToString(DateInputFormat, CultureInfo.InvariantCulture) + "\" data-subject=\"" + HttpUtility.HtmlAttributeEncode(a.Subject) +
                "\" onclick=\"" + HttpUtility.HtmlAttributeEncode(onclick) + "\"><div class=\"rsAptContent\">" + HttpUtility.HtmlEncode(a.Subject) + "</div>");
            if (a.AllowEdit != false)
            {
                string edit = PostBack("Edit:" + id);
                if (!ReadOnly) writer.Write("<a class=\"rsAptEdit\" href=\"javascript:" + HttpUtility.HtmlAttributeEncode(edit) + "\">Edit</a> ");
            }
            if (a.AllowDelete != false)
            {
                string delete = PostBack("Delete:" + id);
                if (!ReadOnly) writer.Write("<a class=\"rsAptDelete\" href=\"javascript:" + HttpUtility.HtmlAttributeEncode(delete) + "\">Delete</a>");
            }
            writer.Write("</div>");
        }

        private void RenderForm(HtmlTextWriter writer)
        {
            string id = Convert.ToString(form.Appointment.ID);
            ((HiddenField)form.FindControl("ShownSubject")).Value = form.Appointment.Subject;
            form.RenderControl(writer);
            writer.Write("<input type=\"button\" class=\"rsAdvEditSave\" value=\"Save\" onclick=\"" + HttpUtility.HtmlAttributeEncode(PostBack("Save:" + id)) + "\" /> ");
            writer.Write("<input type=\"button\" class=\"rsAdvEditCancel\" value=\"Cancel\" onclick=\"" + HttpUtility.HtmlAttributeEncode(PostBack("Cancel:" + id)) + "\" />");
        }
    }
}
