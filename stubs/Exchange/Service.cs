// Small working replacement for the EWS managed API's ExchangeService, doing the server's work on
// the store in Store.cs. A call without Url, with a URL the store does not serve, or with
// credentials that match no account fails, as the real client does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion) : this(requestedServerVersion, TimeZoneInfo.Local)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            // The requested version is ignored here; the EWS client sends it with each request.
            TimeZone = timeZone;
        }

        public NetworkCredential Credentials { get; set; }
        public Uri Url { get; set; }
        public TimeZoneInfo TimeZone { get; private set; }

        private Store Authenticate()
        {
            Store store = Store.Current;
            NetworkCredential c = Credentials;
            if (c == null || !store.Accounts.Any(a => string.Equals(a[1], c.UserName, StringComparison.OrdinalIgnoreCase) && a[2] == c.Password &&
                (string.IsNullOrEmpty(c.Domain) || string.Equals(a[0], c.Domain, StringComparison.OrdinalIgnoreCase))))
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            return store;
        }

        /// <summary>The store, once the URL and the credentials are accepted.</summary>
        internal Store Connect()
        {
            if (Url == null) throw new ServiceRequestException("The Url property on the ExchangeService object must be set.");
            Store store = Store.Current;
            if (!store.ServiceUrls.Any(u => string.Equals(u.TrimEnd('/'), Url.ToString().TrimEnd('/'), StringComparison.OrdinalIgnoreCase)))
                throw new ServiceRequestException("The request failed. Unable to connect to the remote server.");
            return Authenticate();
        }

        internal DateTime FromUtc(DateTime utc)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZone);
        }

        /// <summary>A time of kind Utc is UTC; any other is taken in the given zone.</summary>
        internal static DateTime ToUtc(DateTime time, TimeZoneInfo zone)
        {
            return time.Kind == DateTimeKind.Utc ? time : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), zone);
        }

        internal StoreFolder Resolve(FolderId id)
        {
            Store store = Connect();
            if (id.FolderName == WellKnownFolderName.PublicFoldersRoot) return store.PublicRoot;
            if (id.FolderName == WellKnownFolderName.Calendar)
            {
                StoreMailbox mailbox = id.Mailbox == null ? null : store.FindMailbox(id.Mailbox.Address);
                if (mailbox == null) throw new ServiceRequestException("The SMTP address has no mailbox associated with it.");
                return mailbox.Calendar;
            }
            StoreFolder folder = store.AllFolders().FirstOrDefault(f => f.Id == id.UniqueId);
            if (folder == null) throw new ServiceRequestException("The specified folder could not be found in the store.");
            return folder;
        }

        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            // The callback is never called, as no redirect happens here; the EWS client calls it
            // before following an autodiscover redirect.
            Store store = Authenticate();
            string url;
            int at = emailAddress.IndexOf('@');
            if (at < 0 || !store.Autodiscover.TryGetValue(emailAddress.Substring(at + 1), out url))
                throw new ServiceRequestException("The Autodiscover service couldn't be located.");
            Url = new Uri(url);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            StoreFolder parent = Resolve(parentFolderId);
            FindFoldersResults results = new FindFoldersResults();
            lock (parent)
            {
                results.AddRange(parent.Children.Skip(view.Offset).Take(view.PageSize).Select(f => new Folder(this, f)));
                results.MoreAvailable = view.Offset + results.Count < parent.Children.Count;
            }
            results.NextPageOffset = results.MoreAvailable ? view.Offset + results.Count : (int?)null;
            return results;
        }

        /// <summary>The store holds every property, so loading only checks the connection.</summary>
        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
            Connect();
        }

        public GetUserAvailabilityResults GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData, AvailabilityOptions options)
        {
            Store store = Connect();
            DateTime start = ToUtc(timeWindow.StartTime, TimeZone), end = ToUtc(timeWindow.EndTime, TimeZone);
            List<AttendeeAvailability> results = new List<AttendeeAvailability>();
            foreach (AttendeeInfo attendee in attendees)
            {
                StoreMailbox mailbox = store.FindMailbox(attendee.SmtpAddress);
                if (mailbox == null)
                {
                    results.Add(new AttendeeAvailability { Result = ServiceResult.Error, CalendarEvents = new List<CalendarEvent>() });
                    continue;
                }
                lock (mailbox.Calendar)
                {
                    results.Add(new AttendeeAvailability
                    {
                        Result = ServiceResult.Success,
                        CalendarEvents = mailbox.Calendar.Appointments.Where(a => a.StartUtc < end && a.EndUtc > start).OrderBy(a => a.StartUtc).Select(a => new CalendarEvent
                        {
                            StartTime = FromUtc(a.StartUtc),
                            EndTime = FromUtc(a.EndUtc),
                            FreeBusyStatus = a.Status,
                            Details = new CalendarEventDetails
                            {
                                IsPrivate = a.Sensitivity == Sensitivity.Private,
                                Subject = a.Sensitivity == Sensitivity.Private ? "" : a.Subject,
                                Location = a.Sensitivity == Sensitivity.Private ? "" : a.Location,
                                IsRecurring = a.Recurring
                            }
                        }).ToList()
                    });
                }
            }
            return new GetUserAvailabilityResults { AttendeesAvailability = results };
        }
    }
}
