// Small working replacement for the Exchange server: a store read once per process from the XML
// file named by the application's appSetting "Exchange.Store" (relative to the application's
// folder). It holds the EWS URLs served, autodiscover mail domains, accounts, mailboxes with their
// calendars, and the public-folder tree. Updates and deletes stay in memory; the file is never
// written. Times in the file are UTC.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal class StoreAppointment
    {
        public string Id, Subject, Location, Organizer, Body, Categories;
        public BodyType BodyType;
        public DateTime StartUtc, EndUtc;
        public LegacyFreeBusyStatus Status;
        public Sensitivity Sensitivity;
        public bool AllDay, Recurring;
        public List<string> Required, Optional;
        public StoreFolder Folder;
    }

    internal class StoreFolder
    {
        public string Id, Name, FolderClass;
        public List<StoreFolder> Children = new List<StoreFolder>();
        public List<StoreAppointment> Appointments = new List<StoreAppointment>();
    }

    internal class StoreMailbox
    {
        public string Address, Name;
        public StoreFolder Calendar;
    }

    internal class Store
    {
        private static Store current;
        private static readonly object loadLock = new object();

        public List<string> ServiceUrls = new List<string>();
        public Dictionary<string, string> Autodiscover = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<string[]> Accounts = new List<string[]>();
        public List<StoreMailbox> Mailboxes = new List<StoreMailbox>();
        public StoreFolder PublicRoot = new StoreFolder { Id = "PF:", Name = "", FolderClass = "IPF.Note" };

        public static Store Current
        {
            get
            {
                lock (loadLock)
                {
                    if (current == null)
                    {
                        string path = ConfigurationManager.AppSettings["Exchange.Store"];
                        if (string.IsNullOrEmpty(path)) throw new ServiceRequestException("The request failed. Unable to connect to the remote server.");
                        current = Load(XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)).Root);
                    }
                    return current;
                }
            }
        }

        private static string Attr(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? null : a.Value;
        }

        private static List<string> Names(string list)
        {
            return (list ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }

        private static Store Load(XElement root)
        {
            Store store = new Store();
            foreach (XElement e in root.Elements("service")) store.ServiceUrls.Add(Attr(e, "url"));
            foreach (XElement e in root.Elements("autodiscover")) store.Autodiscover[Attr(e, "domain")] = Attr(e, "url");
            foreach (XElement e in root.Elements("account")) store.Accounts.Add(new[] { Attr(e, "domain") ?? "", Attr(e, "login"), Attr(e, "password") });
            foreach (XElement e in root.Elements("mailbox"))
            {
                StoreMailbox mailbox = new StoreMailbox { Address = Attr(e, "address"), Name = Attr(e, "name") };
                mailbox.Calendar = new StoreFolder { Id = "MB:" + mailbox.Address, Name = "Calendar", FolderClass = "IPF.Appointment" };
                LoadAppointments(e, mailbox.Calendar);
                store.Mailboxes.Add(mailbox);
            }
            LoadFolders(root, store.PublicRoot);
            return store;
        }

        private static void LoadFolders(XElement parent, StoreFolder folder)
        {
            foreach (XElement e in parent.Elements("folder"))
            {
                StoreFolder child = new StoreFolder { Name = Attr(e, "name"), FolderClass = Attr(e, "class") ?? "IPF.Note" };
                child.Id = folder.Id + "/" + child.Name;
                LoadAppointments(e, child);
                LoadFolders(e, child);
                folder.Children.Add(child);
            }
        }

        private static void LoadAppointments(XElement parent, StoreFolder folder)
        {
            foreach (XElement e in parent.Elements("appointment"))
            {
                XElement body = e.Element("body");
                folder.Appointments.Add(new StoreAppointment
                {
                    Id = Attr(e, "id") ?? Guid.NewGuid().ToString("N"),
                    Subject = Attr(e, "subject") ?? "",
                    Location = Attr(e, "location") ?? "",
                    Organizer = Attr(e, "organizer") ?? "",
                    Categories = Attr(e, "categories") ?? "",
                    Body = body == null ? "" : body.Value,
                    BodyType = body != null && Attr(body, "type") == "HTML" ? BodyType.HTML : BodyType.Text,
                    StartUtc = DateTime.Parse(Attr(e, "start"), null, System.Globalization.DateTimeStyles.AdjustToUniversal),
                    EndUtc = DateTime.Parse(Attr(e, "end"), null, System.Globalization.DateTimeStyles.AdjustToUniversal),
                    Status = (LegacyFreeBusyStatus)Enum.Parse(typeof(LegacyFreeBusyStatus), Attr(e, "status") ?? "Busy"),
                    Sensitivity = (Sensitivity)Enum.Parse(typeof(Sensitivity), Attr(e, "sensitivity") ?? "Normal"),
                    AllDay = Attr(e, "allday") == "true",
                    Recurring = Attr(e, "recurring") == "true",
                    Required = Names(Attr(e, "required")),
                    Optional = Names(Attr(e, "optional")),
                    Folder = folder
                });
            }
        }

        public IEnumerable<StoreFolder> AllFolders()
        {
            Stack<StoreFolder> stack = new Stack<StoreFolder>(Mailboxes.Select(m => m.Calendar));
            stack.Push(PublicRoot);
            while (stack.Count > 0)
            {
                StoreFolder folder = stack.Pop();
                yield return folder;
                foreach (StoreFolder child in folder.Children) stack.Push(child);
            }
        }

        public StoreMailbox FindMailbox(string address)
        {
            return Mailboxes.FirstOrDefault(m => string.Equals(m.Address, address, StringComparison.OrdinalIgnoreCase));
        }
    }
}
