/*
 * Turns Exchange calendar items into Telerik scheduler appointments and decides, per subject,
 * whether a configured subject filter lets it through. PrepareAppointments walks a list of fetched
 * items and builds one appointment from each: times shifted by the time-zone offset, attributes
 * for tooltips, a composed display subject, a border colour from free/busy status or mailbox
 * colour, and a background colour from subject or location rules. Each appointment is pushed into
 * the scheduler provider's list and, when export is on, mirrored into calExportItems. Both methods
 * read their settings from the instance fields declared here rather than from parameters, so those
 * fields must hold their parsed values before either method runs. Trace output is appended to
 * DebugLog as HTML list items throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using Microsoft.Exchange.WebServices.Data;
using System.Web;
using System.Drawing;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace SyriVex
{
    public partial class AECalendar : WebPart
    {
        #region Properties

        /// <summary>
        /// Fields with a leading underscore hold raw configuration strings and numbers, while the
        /// unprefixed fields further down hold working state used while rendering.
        /// </summary>
        protected string _Username = "";
        protected string _Password = "";
        protected string _Domain = "";
        protected string _Users = "";
        protected string _PublicFolders = "";
        protected string _MailDomain = "";
        protected string _TimeZoneID = "";
        /// <summary>
        /// Work-day bounds are hours of the day stored as floats, so 8.0 and 17.0 mean 08:00 and
        /// 17:00.
        /// </summary>
        protected float _WorkDayStart = 8.0f;
        protected float _WorkDayEnd = 17.0f;
        protected DayOfWeek _FirstDayOfWeek = DayOfWeek.Monday;
        protected DayOfWeek _LastDayOfWeek = DayOfWeek.Friday;
        protected CalendarSkinEn _CalendarSkin = CalendarSkinEn.Default;
        protected int _VisibleAppointmentsPerDay = 5;
        protected int _CalendarEntryHeight = 34;
        /// <summary>
        /// Five colours separated by semicolons, in the same order as freeBusyNames;
        /// PrepareAppointments reads busyColors[0] for Free through busyColors[4] for NoData
        /// ("working elsewhere"), so the position of each entry decides which status it colours.
        /// </summary>
        protected string _BusyTypeColor = "#555555;#BAF2F1;#0088FF;#ED8EEE;tomato";
        protected string _CategoryFilter = "";
        protected string _SubjectFilter = "";
        protected string _SubjectColors = "";
        protected string _LocationColors = "";
        /// <summary>
        /// Default tooltip template given as semicolon-separated name:label pairs, one for each of
        /// the three tooltip parts in ToolTipPlaceHolders.
        /// </summary>
        protected string _ToolTipTemplate = "Organizer:Organizer;Attendees:Attendees;Body:Body";
        protected string _CSVSeparator = ",";
        protected int _CacheDuration = 60;
        protected string _Options = "";
        protected string _LicenseKey = "";
        int weekviewRowHeight = 34;
        int dayviewRowHeight = 34;

        /// <summary>
        /// DebugLog accumulates HTML fragments (mostly list items) for the whole request, so every
        /// traced step in this file only ever appends to it.
        /// </summary>
        String ErrorMessages = "";
        String DebugLog = "";
        String LicenseState = ""; 

        /// <summary>
        /// calExportItems gathers one SPCalendarItem per prepared appointment when export is
        /// enabled, across every call to PrepareAppointments.
        /// </summary>
        LinkButton lbexport = new LinkButton();
        SPCalendarItemCollection calExportItems = new SPCalendarItemCollection();

        bool showBusyInfo = true;
        string ExchWebServiceURL = "";
        /// <summary>
        /// Indexed by ToolTipIx values; a true entry means that property is neither fetched nor
        /// shown, and all three start as true, so attendees, organizer and body are skipped until a
        /// setting clears them.
        /// </summary>
        bool[] SuppressProps = new bool[] { true, true, true };
        /// <summary>
        /// These three arrays run in parallel, one slot for each tooltip part, in the order
        /// Organizer, Attendees, Body.
        /// </summary>
        string[] ToolTipPlaceHolders = new string[] { "Organizer", "Attendees", "Body" };
        string[] ToolTipLabels = new string[] { "", "", "" };
        string[] ToolTipContTempls = new string[] { "", "", "" };
        /// <summary>
        /// Border width applied to every Telerik appointment that PrepareAppointments creates.
        /// </summary>
        int TelerikApptBorderWidth = 1;
        string mailboxes = "";
        /// <summary>
        /// Outer separators split lists of entries, and partDelimiterChars splits each entry into
        /// its parts, as in "name:value".
        /// </summary>
        char[] delimiterChars = { ';', ',' };
        char[] partDelimiterChars = { ':', '|' };
        string aeTrace = "";
        string cssStyle = "";
        string javaScript = "";
        bool tooltipPopup = true;

        /// <summary>
        /// Operator and comma-separated values that FilterMatch applies to subjects.
        /// </summary>
        string SubjFiOperator = "";
        string SubjFiValue = "";

        /// <summary>
        /// Display names of the free/busy states; their order matches the colour order in
        /// _BusyTypeColor.
        /// </summary>
        string freeBusyNames = "free;tentative;busy;out of office;working elsewhere";
        int freeBusyWidth = 7;
        int nbrLegendColumns = 8;
        string legendHeader = "";
        bool showEmptyCalendars = true;
        bool showSubject = true;
        string tooltipDialogTitle = "Details";
        string innerPassword = "";
        string wpTitle = "";
        string wpHeader = "";
        string wpFooter = "";
        string timezoneIP = "";
        string publicFolders = "";
        string mailDomain = "";
        string subjColors = "";
        /// <summary>
        /// When non-empty, only mailboxes whose local part occurs somewhere in this string keep
        /// their subject text on the calendar.
        /// </summary>
        string showSubjects = "";
        string myField = "";
        #endregion

        #region AppointmentPreparation
        /// <summary>
        /// Converts each Exchange item into a Telerik appointment and registers it with the
        /// scheduler provider. Context tags the source; "PF" exempts items from the private-subject
        /// mask. MailboxOrFolderColor, when non-empty, overrides the subject and location colours
        /// and drives the border in left colour-coding mode. cacheKey is stored on each
        /// appointment, and MailFolderName decides subject visibility and is copied into export
        /// items. A failure outside the guarded steps stops the loop, so later items in the list
        /// are dropped.
        /// </summary>
        protected void PrepareAppointments(String Context, List<Item> items, String MailboxOrFolderColor, String cacheKey, String MailFolderName)
        {
            if (trace)
                DebugLog = DebugLog + "<li>" + Context + ": Prepare Appointments";

            // step records the current stage so that the outer catch can report where processing
            // stopped; each risky read updates it first.
            string step = "PrepareAppointments Start";

            try
            {
                // The loop casts every item to an Exchange Appointment; an item of another type
                // throws here, and the outer catch then ends the whole batch.
                foreach (Microsoft.Exchange.WebServices.Data.Appointment item in items)
                {
                    if (trace)
                        DebugLog += "<hr>";

                    // _TimeZoneOffset is in minutes, so an offset of 60 turns a 09:00 start into
                    // 10:00; every later time decision uses these shifted values.
                    DateTime itemStart = item.Start.AddMinutes(_TimeZoneOffset);
                    DateTime itemEnd = item.End.AddMinutes(_TimeZoneOffset);

                    bool privateAppt = false;
                    // Reading Sensitivity can throw when the property was not loaded; the item is
                    // then treated as not private.
                    try
                    {
                        step = Context + ": Sensitivity";
                        privateAppt = (item.Sensitivity == Sensitivity.Private);
                    }
                    catch (Exception e)
                    {
                        if (trace)
                        {
                            DebugLog += "<li>" + Context + ": Sensitivity not supported|Message=" + e.Message;
                        }
                    }

                    step = Context + ": Legacy Free Busy Status";
                    // NoData is the fallback status, so an item whose status cannot be read is
                    // later coloured and labelled as "Working elsewhere".
                    LegacyFreeBusyStatus status = LegacyFreeBusyStatus.NoData;

                    try
                    {
                        status = item.LegacyFreeBusyStatus;
                    }
                    catch (Exception e)
                    {
                        if (trace)
                            DebugLog = DebugLog + "<li>MB: No Legacy Free Busy Status (catched): Message=" + e.Message;
                    }

                    // free_busy_type only collects a summary line for the trace log and affects no
                    // output.
                    String free_busy_type = String.Format("{0} from {1} to {2}", status, itemStart, itemEnd);

                    Telerik.Web.UI.Appointment appointment = new Telerik.Web.UI.Appointment();

                    appointment.BorderWidth = TelerikApptBorderWidth;
                    // The Exchange unique id becomes the Telerik id, and the cacheKey attribute
                    // ties the appointment back to the cache entry it came from.
                    appointment.ID = item.Id.UniqueId;
                    appointment.Attributes.Add("cacheKey", cacheKey);

                    step = Context + ": Get Start, End";
                    appointment.Start = itemStart;
                    appointment.End = itemEnd;
                    step = Context + ": Get Location";
                    appointment.Attributes.Add("Location", item.Location);

                    String att = "";
                    String direction = "";

                    // Attendees are gathered only when not suppressed; required names come first,
                    // then optional ones, each followed by a newline.
                    if (!SuppressProps[(int)ToolTipIx.Attendees])
                    {
                        if (trace)
                            DebugLog = DebugLog + "<li>" + Context + ": Attendees:";

                        step = Context + ": Get Required Attendees";
                        try
                        {
                            foreach (Attendee rattendee in item.RequiredAttendees)
                            {
                                if (trace)
                                    DebugLog = DebugLog + "<li>" + Context + ": Required Attendee=" + rattendee.Name;
                                att = att + rattendee.Name + "\n";
                            }
                        }
                        catch (Exception e)
                        {
                            if (trace)
                                DebugLog = DebugLog + "<li>" + Context + ": No Required Attendees (catched): Message=" + e.Message;
                        }
                        step = Context + ": Get Optional Attendees";
                        try
                        {
                            foreach (Attendee oattendee in item.OptionalAttendees)
                            {
                                if (trace)
                                    DebugLog = DebugLog + "<li>" + Context + ": Optional Attendee=" + oattendee.Name;
                                att = att + oattendee.Name + "\n";
                            }
                        }
                        catch (Exception e)
                        {
                            if (trace)
                                DebugLog = DebugLog + "<li>" + Context + ": No Optional Attendees (catched): Message=" + e.Message;
                        }

                        try
                        {
                            // Drops the trailing newline; Math.Max keeps an empty string empty,
                            // while "Ann\nBob\n" becomes "Ann\nBob" and the attribute value "Ann,
                            // Bob".
                            att = att.Substring(0, Math.Max(0, att.Length - "\n".Length));
                            appointment.Attributes.Add("Attendees", att.Replace("\n", ", "));
                            if (att != "")
                            {
                                // direction keeps the plain newline-separated names for the export
                                // item, before the tooltip template is applied to att.
                                direction = att;
                                att = ApplyToolTipTemplate(att, ToolTipIx.Attendees, "");
                            }
                        }
                        catch (Exception e)
                        {
                            if (trace)
                                DebugLog = DebugLog + "<li>" + Context + ": Add Attendees error:" + e.Message;
                        }
                    }

                    String org = "";
                    String orgName = "";

                    // The Organizer attribute is always added empty first, so the indexer
                    // assignment below replaces it instead of adding a second key, and suppressed
                    // or missing organizers still leave the key present.
                    appointment.Attributes.Add("Organizer", "");

                    if (!SuppressProps[(int)ToolTipIx.Organizer])
                    {
                        step = Context + ": Get Organizer";
                        try
                        {
                            if (trace)
                                DebugLog = DebugLog + "<li>" + Context + ": Organizer: " + item.Organizer.Name;
                            // A null Organizer throws when its Name is read; the catch leaves org
                            // and orgName empty.
                            org = item.Organizer.Name;
                            appointment.Attributes["Organizer"] = org;
                            if (!String.IsNullOrEmpty(org))
                            {
                                orgName = org;
                                org = ApplyToolTipTemplate(org, ToolTipIx.Organizer, "");
                            }
                        }
                        catch (Exception e)
                        {
                            if (trace)
                                DebugLog = DebugLog + "<li>" + Context + ": No Organizer (catched): Message=" + e.Message;
                        }
                    }

                    step = Context + ": Get Subject";
                    string subj = item.Subject;

                    // Outside public folders, private items show " (private)" unless showPrivate
                    // is set, and the stored Subject attribute is masked as well.
                    if (Context != "PF")
                    {
                        if (!showPrivate && privateAppt)
                            subj = " (private)";
                    }

                    appointment.Attributes.Add("Subject", subj);
                    string displaySubject = subj;

                    if (Context != "PF" && !showPrivate && privateAppt)
                        displaySubject = " (private)";

                    // Clearing displaySubject hides only the calendar text; the Subject attribute
                    // keeps subj.
                    if (!showSubject)
                        displaySubject = "";

                    if (!String.IsNullOrEmpty(showSubjects))
                    {
                        int ix = MailFolderName.IndexOf("@");
                        String mailboxName = ix >= 0 ? MailFolderName.Substring(0, ix) : MailFolderName;
                        if (!showSubjects.Contains(mailboxName))
                            displaySubject = "";
                        if (trace) DebugLog += "<li>showSubjects:" + mailboxName + "=" + displaySubject;
                    }

                    step = Context + ": Get Location";
                    string loca = item.Location;

                    // Every property read in this trace block sets step first, because reading
                    // Start, End or IsAllDayEvent can throw and end the batch.
                    if (trace)
                    {
                        DebugLog += "<li>" + Context + ": Subject=" + subj + "; Location=" + loca;

                        step = Context + ": Get Start";
                        DebugLog = DebugLog + "<li>Start Date=" + item.Start;
                        step = Context + ": Get Start.Kind";
                        DebugLog = DebugLog + ", Kind=" + item.Start.Kind.ToString();
                        step = Context + ": Get End Date";
                        DebugLog = DebugLog + "; End Date=" + item.End;
                        step = Context + ": Get End.Kind";
                        DebugLog = DebugLog + ", Kind=" + item.End.Kind.ToString();
                        step = Context + ": Get IsAllDayEvent";
                        DebugLog = DebugLog + "; Is All Day Event: " + item.IsAllDayEvent;
                    }

                    step = Context + ": Adjust Time";
                    // When start and end fall in the same listed hour, both are moved to midnight:
                    // 23:00–23:30 becomes 00:00–00:30 the next day, 01:15–01:45 becomes
                    // 00:15–00:45, and 02:00–02:30 becomes 00:00–00:30. Each shift leaves hour 0,
                    // so the checks never chain.
                    if ((appointment.Start.Hour == 23) && (appointment.End.Hour == 23))
                    {
                        appointment.Start = appointment.Start.AddHours(1);
                        appointment.End = appointment.End.AddHours(1);
                    }

                    if ((appointment.Start.Hour == 1) && (appointment.End.Hour == 1))
                    {
                        appointment.Start = appointment.Start.AddHours(-1);
                        appointment.End = appointment.End.AddHours(-1);
                    }

                    if ((appointment.Start.Hour == 2) && (appointment.End.Hour == 2))
                    {
                        appointment.Start = appointment.Start.AddHours(-2);
                        appointment.End = appointment.End.AddHours(-2);
                    }

                    step = Context + ": Collect Free/Busy info";
                    // The duration in minutes is taken after the hour adjustment, for the trace
                    // summary only.
                    free_busy_type += ";" + (appointment.End - appointment.Start).TotalMinutes;

                    step = Context + ": Get IsRecurring";
                    try
                    {
                        // Recurring items get a "[[recurring]]" marker in front of the display
                        // text and an IsRecurring attribute of "y" or "n"; if the property throws,
                        // no attribute is added.
                        if (item.IsRecurring)
                        {
                            displaySubject = "[[recurring]]" + displaySubject;
                            appointment.Attributes.Add("IsRecurring", "y");
                        }
                        else
                            appointment.Attributes.Add("IsRecurring", "n");
                        if (trace)
                            DebugLog = DebugLog + "<li>" + Context + ": Recurring=" + item.IsRecurring;
                    }
                    catch
                    {
                        if (trace)
                            DebugLog = DebugLog + "<li>" + Context + ": Recurring=False (caught)";
                    }

                    // All-day is worked out from the adjusted times rather than from
                    // IsAllDayEvent: both start and end must sit exactly at midnight. For example,
                    // 23:00 to 23:00 the next day shifts to 00:00–00:00 and counts as all-day.
                    bool allDayEvent = (appointment.Start.Hour == 0 && appointment.Start.Minute == 0 &&
                        appointment.End.Hour == 0 && appointment.End.Minute == 0);

                    // "¦" separates the display parts; with line breaks on, the text starts with
                    // one and the location follows another. Without them, the location goes in
                    // parentheses, but the organizer is always joined with "¦".
                    if (useLineBreaks)
                        displaySubject = "¦" + displaySubject;

                    if (showLocation && !String.IsNullOrEmpty(loca))
                    {
                        if (useLineBreaks)
                            displaySubject = displaySubject + "¦" + loca;
                        else
                            displaySubject = displaySubject + " (" + loca + ")";
                    }
                    if (showOrganizer && !String.IsNullOrEmpty(orgName))
                        displaySubject = displaySubject + "¦" + orgName;

                    // Outside the timeline view, the subject is prefixed with the short-time start
                    // and end unless the item is all-day or suppressed by setting. The times come
                    // from itemStart and itemEnd, before the hour adjustment, so 09:00–10:00
                    // "Team" gives "09:00 10:00 Team" in a 24-hour culture.
                    if (theScheduler.SelectedView != SchedulerViewType.TimelineView)
                        appointment.Subject = (allDayEvent || _SuppressStartTime ? "" : String.Format("{0:t} ", itemStart)) +
                                              (allDayEvent || _SuppressEndTime ? "" : String.Format("{0:t} ", itemEnd)) + displaySubject;
                    else
                    {
                        appointment.Subject = "";
                        if (trace)
                            DebugLog += "<li>Prepare: Timeline View: Suppress Subject";
                    }
                    free_busy_type = free_busy_type + " (" + item.Subject + ") " + loca;

                    step = Context + ": Get Body";

                    bool IsBody = false;
                    String b = "";
                    String bClean = "";
                    // The body is read only when not suppressed; IsBody records whether any usable
                    // text survives the cleanup below.
                    if (!SuppressProps[(int)ToolTipIx.Body])
                    {
                        try
                        {
                            b = item.Body.Text;

                            if (trace)
                                DebugLog = DebugLog + "<li>" + Context + ": Body IsNullOrEmpty=" + String.IsNullOrEmpty(b);

                            // BODY: set body in Tooltips
                            if (!String.IsNullOrEmpty(b))
                            {
                                IsBody = true;

                                if (trace)
                                    DebugLog = DebugLog + "<li>" + Context + ": Body=" + b;

                                if (item.Body.BodyType == BodyType.HTML)
                                {
                                    // Description keeps the original HTML; only the tooltip copy
                                    // in b is stripped to text.
                                    appointment.Description = b;

                                    // Links are protected from tag stripping: "<a " becomes "[[[",
                                    // the next ">" becomes "|||" and the following "</a>" becomes
                                    // "]]]". '<p><a href="x">Go</a></p>' turns into
                                    // '<p>[[[href="x"|||Go]]]</p>'. The search restarts from the
                                    // beginning each time, since processed anchors no longer
                                    // match.
                                    bool hasA = false;
                                    int ixS = b.IndexOf("<a ");
                                    while (ixS >= 0)
                                    {
                                        int ixE = b.IndexOf(">", ixS + 1);
                                        if (ixE > 0)
                                        {
                                            b = b.Remove(ixS, 3);
                                            b = b.Insert(ixS, "[[[");
                                            b = b.Remove(ixE, 1);
                                            b = b.Insert(ixE, "|||");
                                            ixE = b.IndexOf("</a>", ixE + 1);
                                            if (ixE > 0)
                                            {
                                                b = b.Remove(ixE, 4);
                                                b = b.Insert(ixE, "]]]");
                                            }
                                            hasA = true;
                                            ixS = b.IndexOf("<a ");
                                        }
                                        else
                                            ixS = -1;
                                    }
                                    // Removes every remaining tag non-greedily, including tags
                                    // spanning CRLF, then decodes HTML entities and trims.
                                    b = SPEncode.HtmlDecode(Regex.Replace(b, "<(.|\r\n)*?>", string.Empty)).Trim();

                                    // Restores the protected anchors, so '[[[href="x"|||Go]]]' is
                                    // back to '<a href="x">Go</a>' and the tooltip keeps working
                                    // links.
                                    if (hasA)
                                    {
                                        b = b.Replace("[[[", "<a ");
                                        b = b.Replace("|||", ">");
                                        b = b.Replace("]]]", "</a>");
                                    }

                                    // Collapses runs of CRLF into one line break.
                                    b = Regex.Replace(b, @"(\r\n)+", "\r\n").Trim();
                                    // Drops everything before the first word character, so "\r\n -
                                    // Hello" becomes "Hello"; a body with no word character at all
                                    // is treated as empty and its Description cleared.
                                    Match m = Regex.Match(b, @"\w");
                                    if (m.Success)
                                        b = b.Substring(m.Index);
                                    else
                                    {
                                        b = "";
                                        IsBody = false;
                                        appointment.Description = "";
                                    }
                                }
                                else
                                    appointment.Description = b;

                                if (IsBody)
                                {
                                    // bClean keeps the cleaned text without the tooltip template,
                                    // for the export item.
                                    bClean = b;
                                    b = ApplyToolTipTemplate(b, ToolTipIx.Body, "");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (trace)
                                DebugLog = DebugLog + "<li><font color=red>" + Context + ": BODY Error: " + e.Message + "</font>";
                        }
                    }

                    // also use body text in tooltip as popup text
                    appointment.ToolTip = "";

                    // When popups are off, the native tooltip starts with the (possibly masked)
                    // subject.
                    if (!tooltipPopup)
                        appointment.ToolTip = subj;

                    // use tooltip
                    if (!privateAppt)
                    {
                        // Parts are joined with "\n" only when both the running tooltip and the
                        // new part are non-empty. An empty tooltip with location "Room 1" and
                        // organizer "Ann" gives "Room 1\nAnn". An unsuppressed location alone is
                        // enough to enter this block.
                        if (IsBody || !String.IsNullOrEmpty(att) || !String.IsNullOrEmpty(org) || !_SuppressLocation)
                        {
                            appointment.ToolTip = appointment.ToolTip + (String.IsNullOrEmpty(loca) || String.IsNullOrEmpty(appointment.ToolTip) ? "" : "\n") + loca;
                            appointment.ToolTip = appointment.ToolTip + (org == "" || String.IsNullOrEmpty(appointment.ToolTip) ? "" : "\n") + org;
                            appointment.ToolTip = appointment.ToolTip + (att == "" || String.IsNullOrEmpty(appointment.ToolTip) ? "" : "\n") + att;
                            appointment.ToolTip = appointment.ToolTip + (b == "" || String.IsNullOrEmpty(appointment.ToolTip) ? "" : "\n") + b;

                            if (trace) DebugLog = DebugLog + "<li>" + Context + ": Tool Tip properties injected";
                        }
                    }

                    step = Context + ": Free Busy Status";

                    // DarkGray is the default border. In left colour-coding mode the mailbox
                    // colour replaces it; otherwise the free/busy status picks a built-in colour,
                    // which a valid entry in busyColors then overrides. A missing or unparsable
                    // entry leaves the built-in colour.
                    appointment.BorderColor = Color.FromKnownColor(KnownColor.DarkGray);
                    if (colorCodingLeft)
                    {
                        if (MailboxOrFolderColor != "")
                            appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml(MailboxOrFolderColor);
                    }
                    else
                        if (showBusyInfo)
                        {
                            switch (status)
                            {
                                case LegacyFreeBusyStatus.NoData:
                                    if (trace)
                                        DebugLog = DebugLog + "<li>" + Context + ": Free Busy Status=NoData or working elsewhere";
                                    appointment.Attributes.Add("Free Busy Status", "Working elsewhere");
                                    appointment.BorderColor = Color.FromKnownColor(KnownColor.Purple);
                                    try
                                    {
                                        appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[4]);
                                    }
                                    catch (Exception e)
                                    {
                                        if (trace)
                                            DebugLog = DebugLog + "<li>" + Context + ": Reading custom 'Working elsewhere' color failed: " + e.Message;
                                    }
                                    break;

                                case LegacyFreeBusyStatus.OOF:
                                    if (trace)
                                        DebugLog = DebugLog + "<li>" + Context + ": Free Busy Status=Out of Office";
                                    appointment.Attributes.Add("Free Busy Status", "Out of Office");
                                    appointment.BorderColor = Color.FromKnownColor(KnownColor.Purple);
                                    try
                                    {
                                        appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[3]);
                                    }
                                    catch (Exception e)
                                    {
                                        if (trace)
                                            DebugLog = DebugLog + "<li>" + Context + ": Reading custom 'Out Of Office' color failed: " + e.Message;
                                    }
                                    break;

                                case LegacyFreeBusyStatus.Busy:
                                    if (trace)
                                        DebugLog = DebugLog + "<li>" + Context + ": Free Busy Status=Busy";
                                    appointment.Attributes.Add("Free Busy Status", "Busy");
                                    appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml("#0040D0");
                                    try
                                    {
                                        appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[2]);
                                    }
                                    catch (Exception e)
                                    {
                                        if (trace)
                                            DebugLog = DebugLog + "<li>" + Context + ": Reading custom \"Busy\" color failed: " + e.Message;
                                    }
                                    break;

                                case LegacyFreeBusyStatus.Tentative:
                                    if (trace)
                                        DebugLog = DebugLog + "<li>" + Context + ": Free Busy Status=Tentative";
                                    appointment.Attributes.Add("Free Busy Status", "Tentative");
                                    appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml("#50D0D0");
                                    try
                                    {
                                        appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[1]);
                                    }
                                    catch (Exception e)
                                    {
                                        if (trace)
                                            DebugLog = DebugLog + "<li>" + Context + ": Reading custom \"Tentative\" color failed: " + e.Message;
                                    }
                                    break;

                                case LegacyFreeBusyStatus.Free:
                                    if (trace)
                                        DebugLog = DebugLog + "<li>" + Context + ": Free Busy Status=Free";
                                    // Free all-day items get neither a status attribute nor a
                                    // status colour, so their border stays DarkGray.
                                    if (!item.IsAllDayEvent)
                                    {
                                        appointment.Attributes.Add("Free Busy Status", "Free");
                                        appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml("#555555");
                                        try
                                        {
                                            appointment.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[0]);
                                        }
                                        catch (Exception e)
                                        {
                                            if (trace)
                                                DebugLog = DebugLog + "<li>" + Context + ": Reading custom \"Free\" color failed: " + e.Message;
                                        }
                                    }
                                    break;
                            }
                        }

                    String newColor = "";

                    // A mailbox or folder colour wins outright. Otherwise subject rules run first
                    // and location rules second, and every later match overwrites: with rules for
                    // "Meeting" and "Review", a subject of "Meeting Review" takes the "Review"
                    // colour, and any location match replaces both.
                    if (MailboxOrFolderColor != "")
                        newColor = MailboxOrFolderColor;
                    else
                        if (hasSubjColors || hasLocaColors)
                        {
                            if (!String.IsNullOrEmpty(subjColors) && !String.IsNullOrEmpty(subj))
                            {
                                for (int i = 0; i < subjectColors.Length; i++)
                                {
                                    if (subj.Contains(subjectColors[i]))
                                        newColor = subjectColorValues[i];
                                }
                            }
                            if (!String.IsNullOrEmpty(_LocationColors) && !String.IsNullOrEmpty(loca))
                            {
                                for (int i = 0; i < locationColors.Length; i++)
                                {
                                    if (loca.Contains(locationColors[i]))
                                        newColor = locationColorValues[i];
                                }
                            }
                        }

                    step = Context + ": Add Calendar Item to Collection";
                    // Background colour is applied only outside left colour-coding mode. A value
                    // starting with "$" names a CSS class, so "$urgent" appends class "urgent";
                    // anything else is parsed as an HTML colour.
                    if (newColor != "" && !colorCodingLeft)
                    {
                        try
                        {
                            if (newColor.StartsWith("$"))
                                appointment.CssClass = appointment.CssClass + " " + newColor.Substring(1);
                            else
                                appointment.BackColor = System.Drawing.ColorTranslator.FromHtml(newColor);
                        }
                        catch (Exception e)
                        {
                            if (trace)
                                DebugLog = DebugLog + "<li>" + Context + ": Reading custom \"user\" color failed: " + e.Message;
                        }
                    }

                    // Logs ticks elapsed since midnight so the trace shows timing between items.
                    if (trace)
                        DebugLog = DebugLog + "<li>" + Context + ": Add Telerik Appointment to Appointments List, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

                    // If the provider is not an ExchangeSchedulerProvider, the appointment is
                    // dropped from the calendar with only a trace entry, yet the export item below
                    // is still created.
                    try
                    {
                        ((ExchangeSchedulerProvider)theScheduler.Provider).TelerikAppList.Add(appointment);
                    }
                    catch (Exception e)
                    {
                        if (trace)
                            DebugLog = DebugLog + "<li>" + Context + ": Add appointment to Telerik List failed: " + e.Message;

                    }

                    if (trace)
                        DebugLog = DebugLog + "<li>" + Context + ": Free Busy Info=" + free_busy_type + "<br>";

                    // Export Calendar
                    if (_ExportEnabled)
                    {
                        // Export items reuse SPCalendarItem fields as carriers: WorkSpaceLink
                        // holds the organizer name, Direction the attendee list and DisplayFormUrl
                        // the mailbox or folder name. Times are the adjusted ones and the title is
                        // the masked subject.
                        SPCalendarItem sc = new SPCalendarItem();

                        sc.StartDate = appointment.Start;
                        sc.EndDate = appointment.End;
                        sc.Title = subj;
                        sc.Location = loca;
                        sc.Description = bClean;
                        sc.WorkSpaceLink = orgName;
                        sc.Direction = direction;
                        sc.DisplayFormUrl = MailFolderName;

                        calExportItems.Add(sc);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached on any unguarded failure; the batch stops at that item and step names
                // the stage where it failed.
                if (trace)
                    DebugLog = DebugLog + "<li>" + Context + " PrepareAppointments: " + step + "<br>Error=" + e.Message + "<br>";
            }
        }

        #endregion

        #region Filtering
        /// <summary>
        /// Returns true when no subject filter is configured. Otherwise each comma-separated value
        /// in SubjFiValue is tested with SubjFiOperator, case-insensitively, and the loop stops at
        /// the first hit, so values combine as OR; SubjFiNot then inverts the result. With
        /// "contains" and "lunch,break", "Lunch with team" matches at the first value. An empty
        /// SubjFiValue splits into one empty value, which "contains" always matches.
        /// </summary>
        protected bool FilterMatch(string Subj)
        {
            if (!String.IsNullOrEmpty(_SubjectFilter))
            {
                if (trace) DebugLog = DebugLog + "<li>Subject Filter:" + SubjFiValue;

                String[] fl = SubjFiValue.Split(',');

                bool m = true;
                for (int i = 0; i < fl.Length; i++)
                {
                    // A null or empty subject is replaced by a single space, so the string calls
                    // cannot fail and "=" can never match an empty subject.
                    if (String.IsNullOrEmpty(Subj))
                        Subj = " ";

                    switch (SubjFiOperator)
                    {
                        case "=":
                            m = String.Compare(Subj, fl[i], true) == 0;
                            break;
                        case "<>":
                            m = String.Compare(Subj, fl[i], true) != 0;
                            break;
                        case "contains":
                            m = Subj.ToLower().Contains(fl[i].ToLower());
                            break;
                        case "startswith":
                            m = Subj.ToLower().StartsWith(fl[i].ToLower());
                            break;
                        case "endswith":
                            m = Subj.ToLower().EndsWith(fl[i].ToLower());
                            break;
                        default:
                            // Any unrecognised operator behaves like "contains".
                            m = Subj.ToLower().Contains(fl[i].ToLower());
                            break;
                    }


                    if (trace)
                        DebugLog = DebugLog + "<br>Subject matches: " + fl[i] + " " + (SubjFiNot ? !m : m) + ", Subject=" + Subj;

                    if (m)
                        break;
                }

                // m holds the last value tested, which is true whenever any value matched and
                // false only after all have failed.
                if (SubjFiNot)
                    return !m;
                else
                    return m;
            }
            return true;
        }
        #endregion

    }
}
