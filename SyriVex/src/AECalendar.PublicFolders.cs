/*
 * Reads calendar appointments from an Exchange public folder through EWS and hands them to the web
 * part's shared rendering step, which is PrepareAppointments. GetPublicFolderCalItems builds an
 * ExchangeService and walks the backslash-separated folder path from the public folders root. It
 * checks that the target folder is a calendar, then fetches the appointments in the requested
 * window. The resolved folder id and the appointment list are both kept in the ASP.NET cache for
 * cacheDuration minutes. The autodiscover helpers set a service URL by autodiscover, with an SSL
 * redirect fallback, and OnLoad reapplies the client-side date on postback.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using System.Net;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Configuration;
using Microsoft.SharePoint;
using System.Web.Configuration;
using Appointment = Microsoft.Exchange.WebServices.Data.Appointment;
using CalendarView = Microsoft.Exchange.WebServices.Data.CalendarView;

namespace SyriVex
{
    public partial class AECalendar : System.Web.UI.WebControls.WebParts.WebPart
    {
        //--------------------------------------------------
        // Get Public Folder Calendar Items
        //--------------------------------------------------
        public string GetPublicFolderCalItems(ExchangeVersion ExchVersion, string ExchLoginName, string ExchLoginPW, string ExchWebServiceURL, string ExchPubFPath, TimeZoneInfo DestTimeZone, DateTime TimeSlotStart, DateTime TimeSlotEnd, string folderColor, bool suppressLocation, bool trace)
        {
            // Errors is the method's whole result: an empty string means success, and any other
            // value is HTML-ready error text for the caller to show.
            string Errors = "";
            // Stage names the step in progress so the catch block can report where an exception
            // was thrown. Each later assignment narrows this down.
            string Stage = "";

            try
            {
                //----------------
                // Set up EWS Service for Logon
                //----------------
                Stage = "EWS Logon";

                // A non-empty _TimeZoneID overrides the app setting. If both are empty, the
                // service is built without a zone and keeps the EWS default. An unknown ID makes
                // FindSystemTimeZoneById throw, which is reported under the "EWS Logon" stage.
                string TimeZoneID = ConfigurationSettings.AppSettings["AEEC_TimeZoneID"];
                if (!string.IsNullOrEmpty(_TimeZoneID))
                {
                    TimeZoneID = _TimeZoneID;
                }
                if (string.IsNullOrEmpty(TimeZoneID))
                {
                    if (trace)
                    {
                        DebugLog += "<li>Local Time Zone";
                    }
                    publicFolderService = new ExchangeService(ExchVersion);
                }
                else
                {
                    if (trace)
                    {
                        DebugLog += "<li>Time Zone ID=" + TimeZoneID;
                    }
                    publicFolderService = new ExchangeService(ExchVersion, TimeZoneInfo.FindSystemTimeZoneById(TimeZoneID));
                }

                string ExchEWSLoginName = ExchLoginName;
                string ExchEWSDomain = "";
                if (ExchLoginName.Contains(@"\"))
                {
                    ExchEWSLoginName = ExchLoginName.Split('\\')[1];
                    ExchEWSDomain = ExchLoginName.Split('\\')[0];
                    if (trace)
                    {
                        DebugLog += "<li>Login:" + ExchEWSDomain + "|" + ExchEWSLoginName;
                    }
                }
                publicFolderService.Credentials = new NetworkCredential(ExchEWSLoginName, ExchLoginPW, ExchEWSDomain);

                //
                // update ExchWebServiceURL if required
                //
                if (trace)
                {
                    DebugLog += "<li>Web Service URL:" + ExchWebServiceURL;
                }
                if (ExchWebServiceURL.Contains(@"/1/EWS"))
                {
                    if (trace)
                    {
                        DebugLog += "<li>Detected parameter: /1";
                    }
                    ExchWebServiceURL = ExchWebServiceURL.Replace(@"/1/EWS", @"/EWS");
                    ServicePointManager.ServerCertificateValidationCallback = IgnoreCertificateErrors;
                }
                else if (ExchWebServiceURL.Contains(@"/2/EWS"))
                {
                    if (trace)
                    {
                        DebugLog += "<li>Detected parameter: /2";
                    }
                    ExchWebServiceURL = ExchWebServiceURL.Replace(@"/2/EWS", @"/EWS");
                    ServicePointManager.ServerCertificateValidationCallback = TrustAllCertificates;
                }
                else if (ExchWebServiceURL.Contains(@"/3/EWS"))
                {
                    if (trace)
                    {
                        DebugLog += "<li>Detected parameter: /3";
                    }
                    ExchWebServiceURL = ExchWebServiceURL.Replace(@"/3/EWS", @"/EWS");
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = AcceptAnyCertificate;
                }
                publicFolderService.Url = new Uri(ExchWebServiceURL);

                //
                // does cache exist for the ExchPubFPath
                //
                Stage = "Folder Cache";
                // The folder cache key depends only on the path. Every instance that points at the
                // same path shares one cached FolderId.
                string folderCacheKey = "AECalendar" + ExchPubFPath;
                FolderId myPublicFolderId = (FolderId)System.Web.HttpContext.Current.Cache[folderCacheKey];
                // A cacheDuration of zero forces the lookup on every call, even when an entry
                // exists. The else branch below then removes that stale entry.
                if (myPublicFolderId == null || cacheDuration == 0)
                {
                    //
                    // Folder Stuffs
                    //
                    Stage = "Public Folder Bind 1:" + ExchWebServiceURL;
                    var publicfolder = Folder.Bind(publicFolderService, WellKnownFolderName.PublicFoldersRoot);

                    Stage = "Public Folder Bind 2";
                    string fullpath = ExchPubFPath;
                    // Each backslash-separated segment is one level below the public folders root.
                    // A "~" in a segment stands for a literal "/", so "Events\Team~North" looks up
                    // "Events" and then "Team/North".
                    string[] fpaths = fullpath.Split('\\');

                    myPublicFolderId = publicfolder.Id;
                    string DName;
                    Stage = "Find Folder";
                    foreach (string FolderName in fpaths)
                    {
                        DName = FolderName;
                        DName = DName.Replace("~", "/");

                        // Each lookup searches under the id found at the previous level. The walk
                        // starts from the root folder id set just above.
                        myPublicFolderId = FindPublicFolder(publicFolderService, myPublicFolderId, DName);

                        // A null id ends the walk at once with an error naming the full path and
                        // the missing segment. Nothing is cached in that case, so the next call
                        // tries again.
                        if (myPublicFolderId == null)
                        {
                            Errors = String.Format("ERROR: Can't find public folder {0} ({1})", fullpath, DName);
                            return Errors;
                        }

                    }

                    Stage = "Folder Bind";
                    var PFolder = Folder.Bind(publicFolderService, myPublicFolderId);
                    // The folder class must exactly match "IPF.Appointment", using an ordinal,
                    // case-sensitive comparison. Any other folder type is rejected before
                    // appointments are requested.
                    if (string.Compare(PFolder.FolderClass, "IPF.Appointment", StringComparison.Ordinal) != 0)
                    {
                        Errors = string.Format("ERROR: Public folder {0} is not a Calendar", fullpath);
                        return Errors;
                    }

                    //
                    // add folderId to cache
                    //
                    if (cacheDuration > 0)
                    {
                        Stage = "Add PFID to cache " + folderCacheKey;
                        if (trace)
                        {
                            DebugLog += "<li>Adding PFID " + myPublicFolderId + " to Cache " + folderCacheKey;
                        }
                        // The entry uses absolute expiry, cacheDuration minutes from now, and no
                        // sliding window, because TimeSpan.Zero is passed.
                        System.Web.HttpContext.Current.Cache.Insert(folderCacheKey,
                                                                    myPublicFolderId,
                                                                    null,
                                                                    DateTime.Now.AddMinutes(cacheDuration),
                                                                    TimeSpan.Zero);
                    }
                    else
                    {
                        if (System.Web.HttpContext.Current.Cache[folderCacheKey] != null)
                        {
                            Stage = "PFID: Remove Cache " + folderCacheKey;
                            if (trace)
                            {
                                DebugLog += "<li>" + Stage + "<br>";
                            }
                            System.Web.HttpContext.Current.Cache.Remove(folderCacheKey);
                        }
                    }

                }
                else                                                                  // there's a cache, fetch folderid from it
                {
                    if (trace)
                    {
                        DebugLog += "<li>Fetching PFID " + myPublicFolderId + " from Cache: " + folderCacheKey;
                    }
                }

                //
                // does cache exist for the folder's appointments in range
                //
                Stage = "Appointment Cache";
                // Only the date parts of the window go into the key. Two calls whose start and end
                // fall on the same days share one entry, even if their times differ. The date
                // strings follow the current culture's short date format.
                string appointmentsCacheKey = "AECalendarAppts" + ExchPubFPath + TimeSlotStart.ToShortDateString() + TimeSlotEnd.ToShortDateString();
                List<Item> itemsList = new List<Item>();
                // The cached list is bypassed when it is missing, when caching is off, or after a
                // delete, update or appointment click. The list is then rebuilt from the server.
                if (System.Web.HttpContext.Current.Cache[appointmentsCacheKey] == null ||
                    cacheDuration == 0 ||
                    DidDelete ||
                    DidUpdate ||
                    DidAppointmentClick)
                {
                    //
                    // Get Calendar Folder Stuffs
                    //
                    Stage = "CalendarFolder Bind";


                    CalendarFolder CalendarPublicFolder = CalendarFolder.Bind(publicFolderService, myPublicFolderId, PropertySet.FirstClassProperties);

                    Stage = "Find Appointments";
                    // A CalendarView returns one item per occurrence in the window, with recurring
                    // meetings expanded. Here it is used with its default property set, so the
                    // fuller properties are loaded in a separate step below.
                    FindItemsResults<Appointment> findResults = CalendarPublicFolder.FindAppointments(
                        new CalendarView(TimeSlotStart, TimeSlotEnd));

                    if (trace)
                    {
                        DebugLog += "<li>Found " + findResults.Count() + " Appointments<br>";
                    }

                    if (findResults.Count() > 0)
                    {
                        //
                        // Add Appointment items to Items List
                        //
                        Stage = "Add Appointments to Items List";
                        int PItemCount = 0;
                        // Only appointments whose subject passes FilterMatch are kept. PItemCount
                        // tracks how many passed, so with no matches the property load below is
                        // skipped and an empty list is cached.
                        foreach (Appointment ap in findResults)
                        {
                            if (FilterMatch(ap.Subject))
                            {
                                itemsList.Add(ap);

                                PItemCount += 1;
                            }
                        }

                        if (PItemCount > 0)
                        {
                            //
                            // decide what fields to populate data
                            //
                            PropertySet props = new PropertySet(AppointmentSchema.Start,
                                                                AppointmentSchema.End,
                                                                ItemSchema.Subject,
                                                                AppointmentSchema.Location,
                                                                AppointmentSchema.LegacyFreeBusyStatus,
                                                                AppointmentSchema.IsAllDayEvent,
                                                                AppointmentSchema.IsRecurring
                                                                );

                            if (!SuppressProps[(int)ToolTipIx.Body])
                            {
                                props.Add(ItemSchema.Body);
                            }

                            if (!SuppressProps[(int)ToolTipIx.Attendees])
                            {
                                props.Add(AppointmentSchema.RequiredAttendees);
                                props.Add(AppointmentSchema.OptionalAttendees);
                            }

                            if (!SuppressProps[(int)ToolTipIx.Organizer])
                            {
                                props.Add(AppointmentSchema.Organizer);
                            }

                            Stage = "PF: Load Properties For Appointments Items";
                            // Fills the requested properties for all kept items in one batched
                            // call instead of binding each item separately. The items in itemsList
                            // are updated in place.
                            publicFolderService.LoadPropertiesForItems(itemsList, props);
                            Stage = "PF: Cache";
                        }
                    }


                    //
                    // add appointments to cache
                    //
                    if (cacheDuration > 0)
                    {
                        Stage = "PF: Add Appointments to Cache " + appointmentsCacheKey;
                        if (trace)
                        {
                            DebugLog += "<li>Adding PF appointments to Cache " + appointmentsCacheKey + ";count=" + itemsList.Count + "<br>";
                        }
                        // The list is cached even when it is empty, so a window with no matching
                        // appointments is not queried again until the entry expires.
                        System.Web.HttpContext.Current.Cache.Insert(appointmentsCacheKey,
                                                                    itemsList,
                                                                    null,
                                                                    DateTime.Now.AddMinutes(cacheDuration),
                                                                    TimeSpan.Zero);
                    }
                    else
                    {
                        if (System.Web.HttpContext.Current.Cache[appointmentsCacheKey] != null)
                        {
                            Stage = "PF: Remove Cache " + appointmentsCacheKey;
                            if (trace)
                            {
                                DebugLog += "<li>" + Stage + "<br>";
                            }
                            System.Web.HttpContext.Current.Cache.Remove(appointmentsCacheKey);
                        }
                    }

                }
                else                                                                  // there's a cache, fetch appointments from it
                {
                    // The cached object is reused as is. Items read from here carry the properties
                    // that were loaded when the entry was created.
                    itemsList = (List<Item>)System.Web.HttpContext.Current.Cache[appointmentsCacheKey];
                    if (trace)
                    {
                        DebugLog += "<li>Fetched PF Appointments from Cache " + appointmentsCacheKey + ";count=" + itemsList.Count + "<br>";
                    }
                }

                //
                // Loop Items
                //
                Stage = "PF: Loop Calendar Items";
                // Both the fresh path and the cached path reach this call. The "PF" tag, color,
                // cache key and path are passed so the shared rendering code can tell
                // public-folder items apart from other sources.
                PrepareAppointments("PF", itemsList, folderColor, appointmentsCacheKey, ExchPubFPath);

            }
            catch (Exception Ex)
            {
                // Any exception from the service setup, the folder binds or the item loads ends up
                // here. The result is an HTML fragment that pairs the last Stage with the
                // exception message.
                Errors = "<br>GetCalItems Error: " + Stage +
                         "<br>Error=" + Ex.Message +
                         "<br>";
                return Errors;
            }

            return "";
        }

        #region Autodiscover
        /// <summary>
        /// Used as the autodiscover redirection check. A redirect is followed only when its target
        /// URL uses the https scheme. Any other scheme makes this return false and refuses it.
        /// </summary>
        private bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            if (trace)
            {
                DebugLog += "<li>Redirection Url=" + redirectionUrl;
            }
            return new Uri(redirectionUrl).Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Returns true when the service URL came from autodiscover or from the SSL redirect
        /// lookup. It returns false when it fell back to the stored ExchWebServiceURL member, which
        /// in that case is assigned to the service anyway.
        /// </summary>
        protected bool GetAutoDiscoverURL(ExchangeService ExchService, string SmtpAddress)
        {
            bool res = true;
            string uri = "";
            try
            {
                // On success the managed API sets ExchService.Url itself. Any exception, including
                // a refused redirect, is caught and sends control to the fallback below.
                ExchService.AutodiscoverUrl(SmtpAddress, RedirectionUrlValidationCallback);
            }
            catch (Exception Ex)
            {
                res = false;
                if (trace)
                {
                    DebugLog += "<li>Error Autodiscover Url first method: " + Ex.Message;
                }
            }
            if (!res)
            {
                if (trace)
                {
                    DebugLog += "<li>First Autodiscover Url failed, try SSL redirection ..";
                }

                // An empty or null result from GetSSLRedirectUrl counts as a failure. A non-empty
                // result replaces the ExchWebServiceURL member, so later users of that member see
                // the redirected URL.
                uri = GetSSLRedirectUrl();
                if (string.IsNullOrEmpty(uri))
                {
                    ExchService.Url = new Uri(ExchWebServiceURL);
                    if (trace)
                    {
                        DebugLog += "<li>Second Autodiscover Url failed, use static Web Service URL";
                    }
                }
                else
                {
                    ExchWebServiceURL = uri;
                    ExchService.Url = new Uri(ExchWebServiceURL);
                    res = true;
                }

            }
            else
            {
                if (trace)
                {
                    DebugLog += "<li>Web Service URL: Autodiscover URL found: " + ExchService.Url;
                }
            }
            return res;
        }
        #endregion Autodiscover

        protected override void OnLoad(EventArgs e)
        {
            // The web part switches itself off when the query string has AEdisabled=1 or when its
            // title ends with "/disabled". It then returns before any logging or date handling.
            isDisabled = this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled");

            if (isDisabled)
            {
                return;
            }

            // Without a configured user name there is nothing to connect with, so the load step
            // stops here.
            if (string.IsNullOrEmpty(_Username))
            {
                return;
            }

            // The tick count is the time since local midnight, in 100-nanosecond units, so
            // separate log entries can be compared.
            DebugLog += "<hr><b>OnLoad:</b> Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

            if (this.Page.IsPostBack)
            {
                DateTime CurDate = theScheduler.SelectedDate;
                DateTime TDate;
                // On postback, the date stored in the tboxCurDate field replaces the scheduler's
                // selected date, so the view stays on the date the client last showed.
                // DateTime.Parse uses the current culture and throws on text it cannot parse.
                if (!string.IsNullOrEmpty(tboxCurDate.Value))
                {
                    TDate = DateTime.Parse(tboxCurDate.Value);
                    DebugLog += "<li>tbox Date=" + TDate.ToShortDateString();
                    theScheduler.SelectedDate = TDate;
                }
                DebugLog += "<li>Selected Date=" + theScheduler.SelectedDate.ToString();
            }

        }
    }
}
