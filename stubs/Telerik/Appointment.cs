// Small working replacement for Telerik.Web.UI (not served by any registry): the appointment, its
// attributes, the scheduler's settings objects, resources, provider base, event args and enums.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum SchedulerViewType { DayView, WeekView, MonthView, TimelineView, MultiDayView }
    /// <summary>
    /// Holds only AdvancedEdit. Telerik's SchedulerFormMode has more modes, such as Insert, Edit
    /// and AdvancedInsert.
    /// </summary>
    public enum SchedulerFormMode { AdvancedEdit }
    /// <summary>
    /// Holds only NotRecurring. Telerik's RecurrenceState also has Master, Occurrence and
    /// Exception.
    /// </summary>
    public enum RecurrenceState { NotRecurring }
    public enum OverflowBehavior { Auto, Scroll }
    public enum GroupingDirection { Vertical }

    /// <summary>The commands the scheduler's navigation links post back.</summary>
    public enum SchedulerNavigationCommand
    {
        NavigateToPreviousPeriod, NavigateToNextPeriod, NavigateToSelectedDate,
        SwitchToDayView, SwitchToWeekView, SwitchToMonthView, SwitchToTimelineView
    }

    public class AppointmentAttributeCollection
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void Add(string key, string value)
        {
            values[key] = value;
        }

        /// <summary>Null for a key that was never added.</summary>
        public string this[string key]
        {
            get { string v; return values.TryGetValue(key, out v) ? v : null; }
            set { values[key] = value; }
        }

        internal void CopyTo(AppointmentAttributeCollection other)
        {
            foreach (KeyValuePair<string, string> kv in values) other.values[kv.Key] = kv.Value;
        }
    }

    public class Appointment
    {
        public Appointment()
        {
            Attributes = new AppointmentAttributeCollection();
            Visible = true;
            Subject = "";
            Description = "";
            ToolTip = "";
            CssClass = "";
        }

        public object ID { get; set; }
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public AppointmentAttributeCollection Attributes { get; private set; }
        public Color BorderColor { get; set; }
        public Unit BorderWidth { get; set; }
        public Color BackColor { get; set; }
        public string CssClass { get; set; }
        public bool? AllowEdit { get; set; }
        public bool? AllowDelete { get; set; }
        public bool Visible { get; set; }
        public RecurrenceState RecurrenceState { get; set; }

        internal Appointment Clone()
        {
            Appointment copy = (Appointment)MemberwiseClone();
            copy.Attributes = new AppointmentAttributeCollection();
            Attributes.CopyTo(copy.Attributes);
            return copy;
        }
    }

    public class AppointmentCollection : List<Appointment>
    {
        /// <summary>The appointment whose ID has the same text, or null.</summary>
        public Appointment FindByID(object id)
        {
            return Find(a => a.ID != null && id != null && a.ID.ToString() == id.ToString());
        }
    }

    public class ResourceType
    {
        /// <summary>
        /// The name is dropped. Telerik's ResourceType keeps it in Name.
        /// </summary>
        public ResourceType(string name) { }
    }

    public class Resource
    {
        /// <summary>
        /// Type, key and text are dropped and none of them can be read back. Telerik's Resource
        /// keeps them as Type, Key and Text.
        /// </summary>
        public Resource(string type, object key, string text) { }
    }

    public abstract class SchedulerProviderBase
    {
        public abstract IEnumerable<Appointment> GetAppointments(RadScheduler owner);
        public abstract void Insert(RadScheduler owner, Appointment appointmentToInsert);
        public abstract void Update(RadScheduler owner, Appointment appointmentToUpdate);
        public abstract void Delete(RadScheduler owner, Appointment appointmentToDelete);
        public abstract IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner);
        public abstract IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType);
    }

    public class SchedulerLocalization { public string AdvancedDescription { get; set; } }

    public class SchedulerReminderSettings { public bool Enabled { get; set; } }

    public class AdvancedFormSettings
    {
        public bool EnableResourceEditing { get; set; }
        public bool Enabled { get; set; }
        public bool Modal { get; set; }
        public bool EnableCustomAttributeEditing { get; set; }
    }

    public class TimelineViewSettings
    {
        public TimelineViewSettings()
        {
            SlotDuration = TimeSpan.FromDays(1);
            NumberOfSlots = 7;
        }

        public string GroupBy { get; set; }
        public TimeSpan SlotDuration { get; set; }
        public int NumberOfSlots { get; set; }
        public int TimeLabelSpan { get; set; }
        public bool ShowResourceHeaders { get; set; }
        public GroupingDirection GroupingDirection { get; set; }
        public bool UserSelectable { get; set; }
        public bool EnableExactTimeRendering { get; set; }
        public string ColumnHeaderDateFormat { get; set; }
        public TimeSpan StartTime { get; set; }
    }

    public class WeekViewSettings { public string HeaderDateFormat { get; set; } }

    public class MonthViewSettings
    {
        public MonthViewSettings()
        {
            VisibleAppointmentsPerDay = 2;
            HeaderDateFormat = "MMMM yyyy";
            DayHeaderDateFormat = "dd";
            FirstDayHeaderDateFormat = "dd MMM";
        }

        public bool AdaptiveRowHeight { get; set; }
        public string HeaderDateFormat { get; set; }
        public string DayHeaderDateFormat { get; set; }
        public string FirstDayHeaderDateFormat { get; set; }
        public int VisibleAppointmentsPerDay { get; set; }
    }

    public class SchedulerEventArgs : EventArgs
    {
        public SchedulerEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; private set; }
    }

    public class AppointmentUpdateEventArgs : SchedulerEventArgs
    {
        public AppointmentUpdateEventArgs(Appointment appointment, Appointment modified) : base(appointment) { ModifiedAppointment = modified; }
        public Appointment ModifiedAppointment { get; private set; }
    }

    public class AppointmentCancelingEditEventArgs : SchedulerEventArgs
    {
        public AppointmentCancelingEditEventArgs(Appointment appointment) : base(appointment) { }
    }

    public class AppointmentInsertEventArgs : SchedulerEventArgs
    {
        public AppointmentInsertEventArgs(Appointment appointment) : base(appointment) { }
    }

    public class AppointmentDeleteEventArgs : SchedulerEventArgs
    {
        public AppointmentDeleteEventArgs(Appointment appointment) : base(appointment) { }
    }

    public class SchedulerNavigationCommandEventArgs : EventArgs
    {
        public SchedulerNavigationCommandEventArgs(SchedulerNavigationCommand command) { Command = command; }
        public SchedulerNavigationCommand Command { get; private set; }
    }

    public class SchedulerFormCreatedEventArgs : EventArgs
    {
        public SchedulerFormCreatedEventArgs(SchedulerAppointmentContainer container) { Container = container; }
        public SchedulerAppointmentContainer Container { get; private set; }
    }

    public delegate void AppointmentClickEventHandler(object sender, SchedulerEventArgs e);
    public delegate void AppointmentUpdateEventHandler(object sender, AppointmentUpdateEventArgs e);
    public delegate void AppointmentCancelingEditEventHandler(object sender, AppointmentCancelingEditEventArgs e);
    public delegate void AppointmentInsertEventHandler(object sender, AppointmentInsertEventArgs e);
    public delegate void AppointmentDeleteEventHandler(object sender, AppointmentDeleteEventArgs e);
    public delegate void SchedulerNavigationCommandEventHandler(object sender, SchedulerNavigationCommandEventArgs e);
    public delegate void SchedulerFormCreatedEventHandler(object sender, SchedulerFormCreatedEventArgs e);
}
