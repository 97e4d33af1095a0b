// Small working replacement for the EWS managed API's folders and items, bound to the store in
// Store.cs through an ExchangeService.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder
    {
        internal Folder(ExchangeService service, StoreFolder stored)
        {
            Service = service;
            Stored = stored;
            Id = new FolderId(stored.Id);
            DisplayName = stored.Name;
            FolderClass = stored.FolderClass;
        }

        internal ExchangeService Service { get; private set; }
        internal StoreFolder Stored { get; private set; }
        public FolderId Id { get; private set; }
        public string DisplayName { get; private set; }
        public string FolderClass { get; private set; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return Bind(service, new FolderId(name, null));
        }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return new Folder(service, service.Resolve(id));
        }
    }

    public class CalendarFolder : Folder
    {
        private CalendarFolder(ExchangeService service, StoreFolder stored) : base(service, stored)
        {
        }

        public static new CalendarFolder Bind(ExchangeService service, FolderId id)
        {
            return new CalendarFolder(service, service.Resolve(id));
        }

        /// <summary>
        /// The property set is ignored and the whole folder is returned; in the EWS managed API,
        /// binding with a property set loads only the properties that set names.
        /// </summary>
        public static CalendarFolder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return Bind(service, id);
        }

        /// <summary>The appointments that overlap the view, with times in the service's zone.</summary>
        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            Service.Connect();
            DateTime start = ExchangeService.ToUtc(view.StartDate, Service.TimeZone), end = ExchangeService.ToUtc(view.EndDate, Service.TimeZone);
            FindItemsResults<Appointment> results = new FindItemsResults<Appointment>();
            lock (Stored)
            {
                results.AddRange(Stored.Appointments.Where(a => a.StartUtc < end && a.EndUtc > start).OrderBy(a => a.StartUtc).Select(a => new Appointment(Service, a)));
            }
            return results;
        }
    }

    public class MessageBody
    {
        public string Text { get; set; }
        public BodyType BodyType { get; set; }
    }

    /// <summary>Its text joins the entries with ",".</summary>
    public class StringList : List<string>
    {
        public override string ToString()
        {
            return string.Join(",", this);
        }
    }

    public class Attendee
    {
        public string Name { get; set; }
    }

    public class AttendeeCollection : List<Attendee>
    {
    }

    public class EmailAddress
    {
        public string Name { get; set; }
    }

    public class Item
    {
        internal ExchangeService Service { get; set; }
        internal StoreAppointment Stored { get; set; }
        public ItemId Id { get; internal set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public StringList Categories { get; set; }
    }

    public class Appointment : Item
    {
        internal Appointment(ExchangeService service, StoreAppointment stored)
        {
            Service = service;
            Stored = stored;
            Id = new ItemId(stored.Id);
            Subject = stored.Subject;
            Body = new MessageBody { Text = stored.Body, BodyType = stored.BodyType };
            Sensitivity = stored.Sensitivity;
            Categories = new StringList();
            Categories.AddRange(stored.Categories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            Start = service.FromUtc(stored.StartUtc);
            End = service.FromUtc(stored.EndUtc);
            Location = stored.Location;
            LegacyFreeBusyStatus = stored.Status;
            IsAllDayEvent = stored.AllDay;
            IsRecurring = stored.Recurring;
            RequiredAttendees = new AttendeeCollection();
            RequiredAttendees.AddRange(stored.Required.Select(n => new Attendee { Name = n }));
            OptionalAttendees = new AttendeeCollection();
            OptionalAttendees.AddRange(stored.Optional.Select(n => new Attendee { Name = n }));
            Organizer = new EmailAddress { Name = stored.Organizer };
            TimeZone = service.TimeZone.Id;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; }
        public bool IsAllDayEvent { get; set; }
        public bool IsRecurring { get; private set; }
        public AttendeeCollection RequiredAttendees { get; private set; }
        public AttendeeCollection OptionalAttendees { get; private set; }
        public EmailAddress Organizer { get; private set; }
        public TimeZoneInfo StartTimeZone { get; set; }
        public TimeZoneInfo EndTimeZone { get; set; }
        public string TimeZone { get; private set; }

        public static Appointment Bind(ExchangeService service, ItemId id)
        {
            Store store = service.Connect();
            foreach (StoreFolder folder in store.AllFolders())
            {
                lock (folder)
                {
                    StoreAppointment found = folder.Appointments.FirstOrDefault(a => a.Id == id.UniqueId);
                    if (found != null) return new Appointment(service, found);
                }
            }
            throw new ServiceRequestException("The specified object was not found in the store.");
        }

        /// <summary>
        /// The property set is ignored here as well, so every property is filled, unlike EWS, which
        /// loads only the properties the set names.
        /// </summary>
        public static Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return Bind(service, id);
        }

        /// <summary>Writes subject, location, start, end and the all-day flag to the store; the server
        /// refuses an end before the start.</summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            // Both modes are ignored in this stub, so no invitations or cancellations are sent; in
            // EWS, SendInvitationsOrCancellationsMode decides whether attendees are notified.
            Service.Connect();
            TimeZoneInfo startZone = StartTimeZone ?? Service.TimeZone;
            DateTime startUtc = ExchangeService.ToUtc(Start, startZone), endUtc = ExchangeService.ToUtc(End, EndTimeZone ?? startZone);
            if (endUtc < startUtc) throw new ServiceRequestException("EndDate is earlier than StartDate");
            lock (Stored.Folder)
            {
                if (!Stored.Folder.Appointments.Contains(Stored)) throw new ServiceRequestException("The specified object was not found in the store.");
                Stored.Subject = Subject;
                Stored.Location = Location;
                Stored.StartUtc = startUtc;
                Stored.EndUtc = endUtc;
                Stored.AllDay = IsAllDayEvent;
            }
        }

        /// <summary>Takes the appointment out of its calendar.</summary>
        public void Delete(DeleteMode deleteMode)
        {
            // The delete mode is ignored and the item is always removed outright; in EWS,
            // MoveToDeletedItems moves it to the Deleted Items folder instead.
            Service.Connect();
            lock (Stored.Folder)
            {
                if (!Stored.Folder.Appointments.Remove(Stored)) throw new ServiceRequestException("The specified object was not found in the store.");
            }
        }
    }
}
