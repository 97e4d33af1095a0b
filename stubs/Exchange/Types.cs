// Small working replacement for the EWS managed API (not served by any registry): enums, ids,
// views, property sets and schemas that the project names.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }
    public enum WellKnownFolderName { Calendar, PublicFoldersRoot }
    /// <summary>
    /// Lacks Personal and Confidential, which EWS has, so those names fail to parse from the store
    /// and Private has another number.
    /// </summary>
    public enum Sensitivity { Normal, Private }
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }
    public enum BodyType { HTML, Text }
    public enum OffsetBasePoint { Beginning }
    public enum MeetingAttendeeType { Required }
    public enum FreeBusyViewType { Detailed }
    public enum AvailabilityData { FreeBusy }
    public enum ServiceResult { Success, Error }
    public enum ConflictResolutionMode { NeverOverwrite }
    public enum SendInvitationsOrCancellationsMode { SendToNone }
    public enum DeleteMode { MoveToDeletedItems }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    /// <summary>Any failure the service reports.</summary>
    public class ServiceRequestException : Exception
    {
        /// <summary>
        /// Every failure here has this type; EWS throws ServiceResponseException for errors the
        /// server returns, such as an item not found.
        /// </summary>
        public ServiceRequestException(string message) : base(message) { }
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress) { Address = smtpAddress; }
        public string Address { get; private set; }
    }

    public class FolderId
    {
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        internal FolderId(string uniqueId) { UniqueId = uniqueId; }

        internal WellKnownFolderName? FolderName { get; private set; }
        internal Mailbox Mailbox { get; private set; }
        public string UniqueId { get; private set; }

        public override string ToString()
        {
            return UniqueId ?? FolderName + (Mailbox == null ? "" : " (" + Mailbox.Address + ")");
        }
    }

    public class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; private set; }
    }

    public class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string name) { Name = name; }
        internal string Name { get; private set; }
    }

    public class PropertySet
    {
        private readonly List<PropertyDefinitionBase> properties = new List<PropertyDefinitionBase>();

        public PropertySet(params PropertyDefinitionBase[] properties)
        {
            this.properties.AddRange(properties);
        }

        public static PropertySet FirstClassProperties
        {
            // A new, modifiable set on each call, unlike EWS, whose shared FirstClassProperties is
            // read-only and throws on Add.
            get { return new PropertySet(); }
        }

        public void Add(PropertyDefinitionBase property)
        {
            properties.Add(property);
        }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinitionBase Id = new PropertyDefinitionBase("Id");
        public static readonly PropertyDefinitionBase Subject = new PropertyDefinitionBase("Subject");
        public static readonly PropertyDefinitionBase Body = new PropertyDefinitionBase("Body");
        public static readonly PropertyDefinitionBase Sensitivity = new PropertyDefinitionBase("Sensitivity");
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinitionBase Start = new PropertyDefinitionBase("Start");
        public static readonly PropertyDefinitionBase End = new PropertyDefinitionBase("End");
        public static readonly PropertyDefinitionBase StartTimeZone = new PropertyDefinitionBase("StartTimeZone");
        public static readonly PropertyDefinitionBase EndTimeZone = new PropertyDefinitionBase("EndTimeZone");
        public static readonly PropertyDefinitionBase TimeZone = new PropertyDefinitionBase("TimeZone");
        public static readonly PropertyDefinitionBase Location = new PropertyDefinitionBase("Location");
        public static readonly PropertyDefinitionBase LegacyFreeBusyStatus = new PropertyDefinitionBase("LegacyFreeBusyStatus");
        public static readonly PropertyDefinitionBase IsAllDayEvent = new PropertyDefinitionBase("IsAllDayEvent");
        public static readonly PropertyDefinitionBase IsRecurring = new PropertyDefinitionBase("IsRecurring");
        public static readonly PropertyDefinitionBase RequiredAttendees = new PropertyDefinitionBase("RequiredAttendees");
        public static readonly PropertyDefinitionBase OptionalAttendees = new PropertyDefinitionBase("OptionalAttendees");
        public static readonly PropertyDefinitionBase Organizer = new PropertyDefinitionBase("Organizer");
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinitionBase DisplayName = new PropertyDefinitionBase("DisplayName");
        public static readonly PropertyDefinitionBase Id = new PropertyDefinitionBase("Id");
    }

    public class FolderView
    {
        public FolderView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; private set; }
        public int Offset { get; set; }
        public OffsetBasePoint OffsetBasePoint { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
    }

    public class TimeWindow
    {
        public TimeWindow(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
    }

    public class AttendeeInfo
    {
        public string SmtpAddress { get; set; }
        public MeetingAttendeeType AttendeeType { get; set; }
    }

    public class AvailabilityOptions
    {
        public int MeetingDuration { get; set; }
        public FreeBusyViewType RequestedFreeBusyView { get; set; }
    }

    public class CalendarEventDetails
    {
        public string Subject { get; internal set; }
        public string Location { get; internal set; }
        public bool IsPrivate { get; internal set; }
        public bool IsRecurring { get; internal set; }
    }

    public class CalendarEvent
    {
        public DateTime StartTime { get; internal set; }
        public DateTime EndTime { get; internal set; }
        public LegacyFreeBusyStatus FreeBusyStatus { get; internal set; }
        public CalendarEventDetails Details { get; internal set; }
    }

    public class AttendeeAvailability
    {
        public ServiceResult Result { get; internal set; }
        public List<CalendarEvent> CalendarEvents { get; internal set; }
    }

    public class GetUserAvailabilityResults
    {
        public List<AttendeeAvailability> AttendeesAvailability { get; internal set; }
    }

    public class FindFoldersResults : List<Folder>
    {
        public int? NextPageOffset { get; internal set; }
        public bool MoreAvailable { get; internal set; }
    }

    public class FindItemsResults<T> : List<T>
    {
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>Named by the project's using directives only.</summary>
    public enum AutodiscoverErrorCode { }
}
