/*
 * Handles the Telerik scheduler events of the AECalendar web part and carries edits and deletions
 * through to Exchange Web Services. When the advanced edit form opens, rows for location,
 * organizer and attendees are added beneath the subject box. On update, the Exchange item is bound
 * by the scheduler appointment's ID, changed times are converted from the service time zone to
 * UTC, and subject and location are copied. The scheduler copy's display subject and tooltip are
 * rebuilt, the cached entry named by its "cacheKey" attribute is removed, and the item is saved.
 * Each handler records its current step in a local string so a caught exception can be logged with
 * that step.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Collections.Specialized;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web.Configuration;       // WebConfigurationManager
using System.IO;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace SyriVex
{
     public partial class AECalendar : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Runs whenever the scheduler builds a form, but only changes the advanced edit form. The
        /// location box gets the ID "Location", which UpdateAppointmentHandler relies on by
        /// searching the posted form for a key ending in "$Form$Location", so renaming that ID
        /// breaks location saving.
        /// </summary>
        protected void WPFormCreated(object sender, Telerik.Web.UI.SchedulerFormCreatedEventArgs e)
        {
            // Names the step in progress so the catch block can report which part failed; it is
            // reassigned before each section.
            string p = "Start";
            try
            {
                if (trace)
                    DebugLog += "<li>Called WPFormCreated, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
                // Inline edit and other form modes pass through untouched.
                if (e.Container.Mode == Telerik.Web.UI.SchedulerFormMode.AdvancedEdit)
                {
                    p = "AdvancedEdit";
                    Telerik.Web.UI.SchedulerAppointmentContainer container = e.Container;
                    Telerik.Web.UI.Appointment appt = container.Appointment;

                    p = "Subject";
                    Telerik.Web.UI.RadTextBox Subject = container.FindControl("Subject") as Telerik.Web.UI.RadTextBox;
                    // The displayed Subject can carry time prefixes built by
                    // UpdateAppointmentHandler and CancelingEditAppointmentHandler, so the plain
                    // text is taken from the "Subject" attribute. If FindControl returns null, the
                    // next line throws, and the catch logs the step "Subject".
                    appt.Subject = appt.Attributes["Subject"];
                    Subject.Text = appt.Subject;
                    p = "Description";
                    RadTextBox Description = container.FindControl("Description") as Telerik.Web.UI.RadTextBox;
                    // The description box is read-only and does not post back, and
                    // UpdateAppointmentHandler never writes the body to Exchange, so body edits
                    // have no path to the server.
                    Description.ReadOnly = true;
                    Description.AutoPostBack = false;

                    p = "theMainTable";

                    // Get a HTML placeholder and fill Location, Organizer, Attendees
                    System.Web.UI.HtmlControls.HtmlTable theMainTable = new HtmlTable();
                    // The table is always built, but it is attached to the page only when the test
                    // below finds at least one row to show.
                    theMainTable.Attributes.Add("class", "riTable");

                    theMainTable.Attributes.Add("style", "padding-left: 3px; padding-bottom: 6px;");
                    // The table is attached unless location, organizer and attendees are all
                    // suppressed. For example, with location and organizer suppressed but
                    // attendees shown: !true || !(true && false) gives false || true, so the table
                    // is attached.
                    if (!_SuppressLocation || !(SuppressProps[(int)ToolTipIx.Organizer] && SuppressProps[(int)ToolTipIx.Attendees]))
                    {
                        // The table goes into the same parent as the subject box, so it renders in
                        // the form directly alongside the subject field.
                        Subject.Parent.Controls.Add(theMainTable);
                        theMainTable.Width = "100%";
                    }

                    // Fill the placeholder:

                    //---- Location --------------------------------------
                    if (!_SuppressLocation)
                    {
                        p = "Location";
                        // The location box is the only one of the three added boxes left editable,
                        // and its value is read back from the posted form on save.
                        RadTextBox Location = new RadTextBox();
                        Location.ID = "Location";
                        Location.Text = appt.Attributes["Location"];
                        if (trace) DebugLog += "<li>Location.Text=" + Location.Text;
                        // Length, CSS classes, width and wrapping are copied from the subject box
                        // so the added field looks like the built-in one.
                        Location.MaxLength = Subject.MaxLength;

                        Location.CssClass = Subject.CssClass;
                        Location.Width = Subject.Width;

                        Location.Wrap = Subject.Wrap;
                        Location.WrapperCssClass = Subject.WrapperCssClass;

                        // add row
                        System.Web.UI.HtmlControls.HtmlTableRow htmlRow = new HtmlTableRow();          // row
                        // Each row holds two cells: a fixed 63-pixel label cell and a value cell
                        // at 100% width that takes the remaining space.
                        theMainTable.Rows.Add(htmlRow);

                        //Label Location:
                        System.Web.UI.HtmlControls.HtmlTableCell htmlCellLabelLocation = new System.Web.UI.HtmlControls.HtmlTableCell();
                        htmlCellLabelLocation.Attributes.Add("class", "riCell");
                        htmlRow.Cells.Add(htmlCellLabelLocation);
                        System.Web.UI.WebControls.Label labLocation = new System.Web.UI.WebControls.Label();
                        labLocation.Attributes.Add("class", Subject.LabelCssClass);
                        labLocation.Attributes.Add("style", "line-height: 23px; padding-right: 6px; padding-left: 6px;");
                        labLocation.Text = "Location";
                        labLocation.CssClass = Subject.LabelCssClass;
                        labLocation.Width = Unit.Pixel(63);
                        htmlCellLabelLocation.Controls.Add(labLocation);

                        //ValueLocation
                        System.Web.UI.HtmlControls.HtmlTableCell htmlCellValueLocation = new System.Web.UI.HtmlControls.HtmlTableCell();
                        htmlCellValueLocation.Attributes.Add("class", "riCell");
                        htmlCellValueLocation.Width = "100%";
                        htmlRow.Cells.Add(htmlCellValueLocation);
                        htmlCellValueLocation.Controls.Add(Location);
                    }
                    //---- Organizer --------------------------------------
                    if (!SuppressProps[(int)ToolTipIx.Organizer])
                    {
                        p = "Organizer";
                        // Organizer is shown read-only; UpdateAppointmentHandler writes no
                        // organizer value back to Exchange.
                        RadTextBox Organizer = new RadTextBox();
                        Organizer.ID = "Organizer";
                        Organizer.Text = appt.Attributes["Organizer"];
                        if (trace) DebugLog += "<li>Organizer.Text=" + Organizer.Text;
                        Organizer.MaxLength = Subject.MaxLength;

                        Organizer.CssClass = Subject.CssClass;
                        Organizer.Width = Subject.Width;

                        Organizer.Wrap = Subject.Wrap;
                        Organizer.WrapperCssClass = Subject.WrapperCssClass;

                        // Read-only keeps the text visible while the edit form blocks changes to
                        // it.
                        Organizer.ReadOnly = true;

                        // add row
                        System.Web.UI.HtmlControls.HtmlTableRow htmlRow = new HtmlTableRow();          // row
                        theMainTable.Rows.Add(htmlRow);

                        //Label Organizer:
                        System.Web.UI.HtmlControls.HtmlTableCell htmlCellLabelLocation = new System.Web.UI.HtmlControls.HtmlTableCell();
                        htmlCellLabelLocation.Attributes.Add("class", "riCell");
                        htmlRow.Cells.Add(htmlCellLabelLocation);
                        System.Web.UI.WebControls.Label labLocation = new System.Web.UI.WebControls.Label();
                        labLocation.Attributes.Add("class", Subject.LabelCssClass);
                        labLocation.Attributes.Add("style", "line-height: 23px; padding-right: 6px; padding-left: 6px;");
                        labLocation.Text = "Organizer";
                        labLocation.CssClass = Subject.LabelCssClass;
                        labLocation.Width = Unit.Pixel(63);
                        htmlCellLabelLocation.Controls.Add(labLocation);

                        //ValueLocation
                        System.Web.UI.HtmlControls.HtmlTableCell htmlCellValueLocation = new System.Web.UI.HtmlControls.HtmlTableCell();
                        htmlCellValueLocation.Attributes.Add("class", "riCell");
                        htmlCellValueLocation.Width = "100%";
                        htmlRow.Cells.Add(htmlCellValueLocation);
                        htmlCellValueLocation.Controls.Add(Organizer);
                    }

                    //---- Attendees --------------------------------------
                    if (!SuppressProps[(int)ToolTipIx.Attendees])
                    {
                        p = "Attendees";
                        // Attendees is shown read-only in the same way as Organizer; only its
                        // display is built here.
                        RadTextBox Attendees = new RadTextBox();
                        Attendees.ID = "Attendees";
                        Attendees.Text = appt.Attributes["Attendees"];
                        if (trace) DebugLog += "<li>Attendees.Text=" + Attendees.Text;
                        Attendees.MaxLength = Subject.MaxLength;

                        Attendees.CssClass = Subject.CssClass;
                        Attendees.Width = Subject.Width;

                        Attendees.Wrap = Subject.Wrap;
                        Attendees.WrapperCssClass = Subject.WrapperCssClass;

                        Attendees.ReadOnly = true;

                        // add row
                        System.Web.UI.HtmlControls.HtmlTableRow htmlRow = new HtmlTableRow();          // row
                        theMainTable.Rows.Add(htmlRow);

                        //Label Attendees:
                        System.Web.UI.HtmlControls.HtmlTableCell htmlCellLabelLocation = new System.Web.UI.HtmlControls.HtmlTableCell();
                        htmlCellLabelLocation.Attributes.Add("class", "riCell");
                        htmlRow.Cells.Add(htmlCellLabelLocation);

                        System.Web.UI.WebControls.Label labLocation = new System.Web.UI.WebControls.Label();
                        labLocation.Attributes.Add("class", Subject.LabelCssClass);
                        labLocation.Attributes.Add("style", "line-height: 23px; padding-right: 6px; padding-left: 6px;");
                        labLocation.Text = "Attendees";
                        labLocation.CssClass = Subject.LabelCssClass;
                        labLocation.Width = Unit.Pixel(63);
                        htmlCellLabelLocation.Controls.Add(labLocation);

                        //ValueLocation
                        System.Web.UI.HtmlControls.HtmlTableCell htmlCellValueLocation = new System.Web.UI.HtmlControls.HtmlTableCell();
                        htmlCellValueLocation.Attributes.Add("class", "riCell");
                        htmlCellValueLocation.Width = "100%";
                        htmlRow.Cells.Add(htmlCellValueLocation);
                        htmlCellValueLocation.Controls.Add(Attendees);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged when tracing is on; the form still renders without
                // the rows that were not finished.
                if (trace) DebugLog += "<li>WPFormCreated: " + p + "<br>Error=" + ex.Message + "<br>";
            }
        }




        // When user is editing an appointment and saving ---> in this Update the cache gets not removed

        protected void UpdateAppointmentHandler(object sender, Telerik.Web.UI.AppointmentUpdateEventArgs e)
        {
            string p = "Initialization";
            try
            {
                if (trace)
                    DebugLog += "<li><br>Called UpdateAppointmentHandler, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

                // get current local appointment:
                Telerik.Web.UI.Appointment SchedulerAppt = theScheduler.Appointments.FindByID(e.Appointment.ID);

                // The two property sets differ only in AppointmentSchema.EndTimeZone, which is
                // left out for Exchange2007SP1.
                PropertySet prop;
                if (_ExchVers == ExchangeVersionEn.Exchange2007SP1 )
                {
                    if (trace) DebugLog += "<li>UpdateAppointmentHandler: Properties for Exchange2007SP1";
                    prop = new PropertySet(ItemSchema.Id,
                                                       AppointmentSchema.Start,
                                                       AppointmentSchema.StartTimeZone,
                                                       AppointmentSchema.End,
                                                       ItemSchema.Subject,
                                                       ItemSchema.Body,
                                                       AppointmentSchema.Location,
                                                       AppointmentSchema.TimeZone);
                }
                else
                {
                    if (trace) DebugLog += "<li>UpdateAppointmentHandler: Properties for Exchange2010";
                    prop = new PropertySet(ItemSchema.Id,
                                                       AppointmentSchema.Start,
                                                       AppointmentSchema.StartTimeZone,
                                                       AppointmentSchema.End,
                                                       AppointmentSchema.EndTimeZone,
                                                       ItemSchema.Subject,
                                                       ItemSchema.Body,
                                                       AppointmentSchema.Location,
                                                       AppointmentSchema.TimeZone);
                }

                p = "Microsoft.Exchange.WebServices.Data.Appointment.Bind";
                // Bind to an existing appointment
                Microsoft.Exchange.WebServices.Data.Appointment ExchAppointment = Microsoft.Exchange.WebServices.Data.Appointment.Bind(this.myService, new ItemId(e.ModifiedAppointment.ID.ToString()), prop);

                if (trace) DebugLog += "<li>UpdateAppointmentHandler: TimeZone of myService = " + myService.TimeZone.Id +
                   "<br>ExchAppointment.TimeZone = " + ExchAppointment.TimeZone;

                p = "Prepare Start and End";
                // Both time zones are set to the service time zone on every update, even when
                // neither Start nor End changed.
                ExchAppointment.StartTimeZone = myService.TimeZone;
                if (_ExchVers != ExchangeVersionEn.Exchange2007SP1 )
                     ExchAppointment.EndTimeZone = ExchAppointment.StartTimeZone;               // EndTimezone is available only for Exchange 2010

                p = "Set Start";
                //////////////////////////// Start --------------------------------------------
                if (e.Appointment.Start != e.ModifiedAppointment.Start)
                {
                    if (trace) DebugLog += "<li>UpdateAppointmentHandler:  Start changed: " + e.ModifiedAppointment.Start;
                    ExchAppointment.Start = e.ModifiedAppointment.Start;
                    // Local Time assumbed:
                    // Convert Datekind.Local from Scheduler Control to Timezone Unspecified:
                    ExchAppointment.Start = DateTime.SpecifyKind(ExchAppointment.Start, DateTimeKind.Unspecified);
                    if (trace) DebugLog += "<li>Start.Kind(1): " + ExchAppointment.Start.Kind.ToString();
                    // Adjust Start and End Times from Local Timezone to GMT Timezone:
                    ExchAppointment.Start = System.TimeZoneInfo.ConvertTime(ExchAppointment.Start, myService.TimeZone, System.TimeZoneInfo.Utc);
                    // Convert Datekind.Unspecified to Timezone GMT:
                    ExchAppointment.Start = DateTime.SpecifyKind(ExchAppointment.Start, DateTimeKind.Utc);
                    if (trace) DebugLog += "<li>Start.Kind(utc): " + ExchAppointment.Start.Kind.ToString();
                    if (trace) DebugLog += "<li>Start GMT: " + ExchAppointment.Start;
                    // Update Scheduler Appointment:
                    SchedulerAppt.Start = e.ModifiedAppointment.Start;
                }

                p = "Set End";
                //////////////////////////// End --------------------------------------------
                if (e.Appointment.End != e.ModifiedAppointment.End)
                {
                    if (trace) DebugLog += "<li>UpdateAppointmentHandler:  End changed: " + e.ModifiedAppointment.End;
                    // End follows the same three steps as Start: clear the kind, convert from the
                    // service zone to UTC, then mark it Utc.
                    ExchAppointment.End = e.ModifiedAppointment.End;
                    // Convert Datekind.Local from Scheduler Control to Timezone Unspecified:
                    ExchAppointment.End = DateTime.SpecifyKind(ExchAppointment.End, DateTimeKind.Unspecified);
                    if (trace) DebugLog += "<li>End.Kind(1): " + ExchAppointment.End.Kind.ToString();
                    // Adjust Start and End Times from Local Timezone to GMT Timezone:
                    ExchAppointment.End = System.TimeZoneInfo.ConvertTime(ExchAppointment.End, myService.TimeZone, System.TimeZoneInfo.Utc);
                    // Convert Datekind.Unspecified to Timezone GMT:
                    ExchAppointment.End = DateTime.SpecifyKind(ExchAppointment.End, DateTimeKind.Utc);
                    if (trace) DebugLog += "<li>End.Kind(utc): " + ExchAppointment.End.Kind.ToString();
                    if (trace) DebugLog += "<li>End GMT: " + ExchAppointment.End;
                    SchedulerAppt.End = e.ModifiedAppointment.End;
                }

                p = "Set IsAllDayEvent";
                //Show everyhting in Timeline with IsAllDay= true;
                ExchAppointment.IsAllDayEvent = (e.ModifiedAppointment.Start.Hour == 0 && e.ModifiedAppointment.Start.Minute == 0 &&
                                                 e.ModifiedAppointment.End.Hour == 0 && e.ModifiedAppointment.End.Minute == 0);

                p = "Set Subject";
                // Text has changed: refresh Display and the Serverside Title - this is handled in BeginEdit, BeginInsert and CancelEdit
                // ==> modify Exchange
                //////////////////////////// Subject -------------------------------------------
                string newSubj = e.ModifiedAppointment.Subject == e.Appointment.Subject ? SchedulerAppt.Attributes["Subject"] : e.ModifiedAppointment.Subject;
                // Assigning only when different avoids marking the property as changed for the
                // Exchange update.
                if (ExchAppointment.Subject != newSubj)
                    ExchAppointment.Subject = newSubj;
                if (trace) DebugLog += "<li>UpdateAppointmentHandler:  new Subject: " + newSubj;

                // Refresh Subject in local scheduler:
                bool simpleDate = (e.ModifiedAppointment.Start.Hour == 0 && e.ModifiedAppointment.Start.Minute == 0 &&
                                                e.ModifiedAppointment.End.Hour == 0 && e.ModifiedAppointment.End.Minute == 0);
                // Outside timeline view the display subject is the start and end times in the
                // current culture's short time format, followed by the subject. Example: 09:00 to
                // 10:00 with "Review" gives "9:00 AM 10:00 AM Review" under en-US. Either time is
                // left out when it is suppressed or when the appointment spans midnight to
                // midnight.
                if (theScheduler.SelectedView != SchedulerViewType.TimelineView )
                    SchedulerAppt.Subject =
                                                         ((simpleDate || _SuppressStartTime) ? "" : string.Format("{0:t} ", e.ModifiedAppointment.Start)) +
                                                         ((simpleDate || _SuppressEndTime) ? "" : string.Format("{0:t} ", e.ModifiedAppointment.End)) +
                                                         newSubj;
                else
                {
                    SchedulerAppt.Subject = "";      // in Timeline View we have nonscrollable headers, so don't put it there.
                    if (trace) DebugLog += "<li>Update: Timeline View: Suppress Subject";
                }

                // Stays empty when location is suppressed, so the tooltip then adds no location
                // section.
                string Location = "";
                if (!_SuppressLocation)
                {
                    //////////////////////////// Location ---------------------------------------------
                    p = "Set Location";

                    // get location from HttpContext.Current.Request.Form: Note: previous dialog location can get ignored, but location is available as attribute 
                    System.Collections.Specialized.NameValueCollection participants = HttpContext.Current.Request.Form;
                    // Taking AllKeys as an array lets the index l be used with GetValues(l) to
                    // read the value at the same position.
                    String[] keys = participants.AllKeys;     // allow enumeration of the returned items
                    for (int l = 0; l < keys.Length; ++l)
                    {
                        // The key must also contain this web part's ID, so that with several
                        // calendars on one page each one reads only its own location field. If no
                        // key matches, Location stays empty, and a stored non-empty location then
                        // compares as changed and is replaced with empty.
                        if (keys[l].EndsWith("$Form$Location") && keys[l].IndexOf(this.ID) > -1)
                        {
                            Location = participants.GetValues(l)[0];
                            break;
                        }
                    }

                    if (trace) DebugLog += "<li>Old Location=" + e.Appointment.Attributes["Location"] + ", New Location=" + Location;
                    // The comparison uses the original appointment's attribute; when the values
                    // match, neither Exchange nor the scheduler copy is touched.
                    if (e.Appointment.Attributes["Location"] != Location)
                    {
                        if (trace) DebugLog += "<li>UpdateAppointmentHandler: Location changed: " + Location;
                        ExchAppointment.Location = Location;
                        SchedulerAppt.Attributes["Location"] = Location;
                    }
                }

                p = "Set Tooltip";
                // Update ToolTip shown on Scheduler:
                if (trace) DebugLog += "<li>" + p;
                // The tooltip starts with the subject. Further sections are added only when the
                // description, attendees or organizer are present, so without them the location is
                // not shown in the tooltip.
                SchedulerAppt.ToolTip = newSubj;
                if (SchedulerAppt.Description != "" ||
                      !string.IsNullOrEmpty(SchedulerAppt.Attributes["Attendees"]) ||     // keep in sync with ToolTipIx.Organizer, ToolTipIx.Attendees
                      !string.IsNullOrEmpty(SchedulerAppt.Attributes["Organizer"]))
                {
                    // Each part is passed through ApplyToolTipTemplate with its ToolTipIx slot and
                    // an empty third argument, and its result is used as that tooltip section.
                    string aOrganizer = ApplyToolTipTemplate(SchedulerAppt.Attributes["Organizer"], ToolTipIx.Organizer, "");
                    string aAttendees = ApplyToolTipTemplate(SchedulerAppt.Attributes["Attendees"], ToolTipIx.Attendees, "");
                    string aBody = ApplyToolTipTemplate(SchedulerAppt.Description, ToolTipIx.Body, "");

                    // Each section is added after a blank line, and only when both the section and
                    // the tooltip so far are non-empty. Example: "Review", location "Room 1" and
                    // organizer text "Team" give "Review\n\nRoom 1\n\nTeam".
                    SchedulerAppt.ToolTip += ((string.IsNullOrEmpty(Location) || string.IsNullOrEmpty(SchedulerAppt.ToolTip)) ? "" : "\n\n") + Location;
                    SchedulerAppt.ToolTip += ((aOrganizer == "" || string.IsNullOrEmpty(SchedulerAppt.ToolTip)) ? "" : "\n\n") + aOrganizer;
                    SchedulerAppt.ToolTip += ((aAttendees == "" || string.IsNullOrEmpty(SchedulerAppt.ToolTip)) ? "" : "\n\n") + aAttendees;
                    SchedulerAppt.ToolTip += ((aBody == "" || string.IsNullOrEmpty(SchedulerAppt.ToolTip)) ? "" : "\n\n") + aBody;
                    if (trace) DebugLog += "<li>Tool Tip properties injected";
                }

                // Note: Client side cannot remove individual cached values. Presumably therefore
                // they have not managed to implement a User clientside cache that suits our purposes.
                // We need to remove the cache so that the updated Appts is read.
                p = "Remove Cache ";         // Do not read from Cache, because update would not be read.
                if (trace) DebugLog += "<li>" + p + SchedulerAppt.Attributes["cacheKey"];
                // The cache entry is removed before the Exchange call, so it is gone even if the
                // update below throws.
                HttpContext.Current.Cache.Remove(SchedulerAppt.Attributes["cacheKey"]);

                p = "Do Update Appointment in Exchange";
                if (trace) DebugLog += "<li>Update in Exchange";
                // With NeverOverwrite, EWS refuses the save if the item changed on the server
                // after Bind. SendToNone means no meeting update is sent to attendees. DidUpdate
                // is set only after the save succeeds.
                ExchAppointment.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.NeverOverwrite, Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToNone);
                DidUpdate = true;
            }
            catch (Exception ex)
            {
                // The scheduler copy may already show the new values, so the user is told that the
                // edit was not saved.
                if (trace) DebugLog += "<li>UpdateAppointmentHandler: " + p + "<br>Error=" + ex.Message + "<br>";
                // ErrorMessages gathers messages across handlers, and each message carries the
                // step name in p, such as "Set Location".
                ErrorMessages = ErrorMessages + "<br>Error " + p + ": " + ex.Message + "<br>";
            }
        }

        /// <summary>
        /// Rebuilds the displayed subject from the original appointment values so edits typed into
        /// the form do not stay on screen. Unlike the update path, a "[[recurring]]" marker is
        /// placed before the subject when the "IsRecurring" attribute equals "y". Nothing is sent
        /// to Exchange.
        /// </summary>
        protected void CancelingEditAppointmentHandler(object sender, Telerik.Web.UI.AppointmentCancelingEditEventArgs e)
        {
            if (trace) DebugLog += "<li><br>Called CancelingEditAppointmentHandler";
            string p = "Set Subject";
            try
            {
                if (trace) DebugLog += ":  Subject old: " + e.Appointment.Subject;
                // get appointment from windows:
                Telerik.Web.UI.Appointment SchedulerAppt = theScheduler.Appointments.FindByID(e.Appointment.ID);
                // Overwrites possible changes in the PropertiesGrid:
                bool simpleDate = (e.Appointment.Start.Hour == 0 && e.Appointment.Start.Minute == 0 &&
                                                e.Appointment.End.Hour == 0 && e.Appointment.End.Minute == 0);
                // Example: a recurring appointment from 09:00 to 10:00 named "Sync" shows "9:00 AM
                // 10:00 AM [[recurring]]Sync" under en-US, with no space before the subject.
                if (theScheduler.SelectedView != SchedulerViewType.TimelineView)
                    SchedulerAppt.Subject =                ((simpleDate || _SuppressStartTime) ? "" : string.Format("{0:t} ", e.Appointment.Start)) +
                                                                          ((simpleDate || _SuppressEndTime) ? "" : string.Format("{0:t} ", e.Appointment.End)) +
                                                                          (e.Appointment.Attributes["IsRecurring"] == "y" ? "[[recurring]]" : "") +
                                                                          e.Appointment.Subject;           // Don't remove [[recurring]] if new recurring pattern - set by callback
                else
                {
                    SchedulerAppt.Subject = "";      // in Timeline View we have nonscrollable headers, so don't put it there.
                    if (trace) DebugLog += "<li>Canceling: Timeline View: Suppress Subject";
                }


                if (trace) DebugLog += ":  Subject new: " + e.Appointment.Subject;
            }
            catch (Exception ex)
            {
                // p stays "Set Subject" throughout this handler, so every logged error here
                // carries that step name.
                if (trace) DebugLog += "<li>Canceling Edit Appointment Handler: " + p + "<br>Error=" + ex.Message + "<br>";
            }

        }


        /// <summary>
        /// Only traced; no Exchange item is created on insert.
        /// </summary>
        protected void InsertAppointmentHandler(object sender, Telerik.Web.UI.AppointmentInsertEventArgs e)
        {
            if (trace) DebugLog += "<li><br>Called InsertAppointmentHandler";
        }

        /// <summary>
        /// Deletes the Exchange item and hides the scheduler copy. If Bind fails, the cache entry
        /// is kept, nothing is deleted, and the step name is reported.
        /// </summary>
        protected void DeleteAppointmentHandler(object sender, Telerik.Web.UI.AppointmentDeleteEventArgs e)
        {
            if (trace) DebugLog += "<li><br>Called DeleteAppointmentHandler";
            string p = "DeleteAppointmentHandler";
            try
            {
                if (trace) DebugLog += ": Subject old: " + e.Appointment.Subject;
                // Get local appointment:
                Telerik.Web.UI.Appointment SchedulerAppt = theScheduler.Appointments.FindByID(e.Appointment.ID);

                p = "Microsoft.Exchange.WebServices.Data.Appointment.Bind";
                // Bind to an existing appointment
                Microsoft.Exchange.WebServices.Data.Appointment ExchAppointment = Microsoft.Exchange.WebServices.Data.Appointment.Bind(this.myService, new ItemId(e.Appointment.ID.ToString()));

                p = "Remove Cache ";         // Do not read from Cache, because update would not be read.
                if (trace) DebugLog += "<li>" + p + SchedulerAppt.Attributes["cacheKey"];
                // As in the update handler, the cache entry is dropped before the Exchange call,
                // so it is removed even when Delete throws.
                HttpContext.Current.Cache.Remove(SchedulerAppt.Attributes["cacheKey"]);

                p = "Delete on Exchange Server";
                if (trace) DebugLog += "<li>" + p;
                // MoveToDeletedItems keeps the item recoverable in the Deleted Items folder rather
                // than removing it permanently.
                ExchAppointment.Delete(DeleteMode.MoveToDeletedItems);         // Send to deleted items folder
                DidDelete = true;

                // Hide local appointment:
                SchedulerAppt.Visible = false;
                if (trace) DebugLog += "<li>Appointment deleted.";
            }
            catch (Exception ex)
            {
                if (trace) DebugLog += "<li>Delete Appointment Handler: " + p + "<br>Error=" + ex.Message + "<br>";
                ErrorMessages = ErrorMessages + "<br>Error " + p + ": " + ex.Message + "<br>";
            }
        }

        /// <summary>
        /// Acts only when the command's name is "SwitchToDayView" and the correction is non-zero;
        /// other commands are only traced.
        /// </summary>
        protected void NavigationCommandHandler(object sender, Telerik.Web.UI.SchedulerNavigationCommandEventArgs e)
        {
            if (trace) DebugLog += "<hr><b>Navigation Command Handler:</b> Command=" + e.Command.ToString() + ", Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

            // The single Day view does not work correctly in Scheduler Preview release from Telerik
            // So Correct Day here by adjusting time by the difference of the old date from the new date.
            DateTime now = theScheduler.SelectedDate;
            if (trace) DebugLog += "<li>Selected Date=" + now;
            if (dayViewHourCorrection != 0 && e.Command.ToString() == "SwitchToDayView")
            {
                // The selected date is moved by the configured number of hours. Example: a
                // correction of 12 turns a selected 00:00 into 12:00 on the same day.
                theScheduler.SelectedDate = now.AddHours(dayViewHourCorrection);
                if (trace) DebugLog += "<li>Selected Date corrected=" + theScheduler.SelectedDate;
            }
           }



        /// <summary>
        /// Find folder id of non-root public folder
        /// </summary>
        /// <param name="myService"></param>
        /// <param name="baseFolderId"></param>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public FolderId FindPublicFolder(ExchangeService myService, FolderId baseFolderId, string folderName)
        {
            // Pages of 10 folders are read, starting at offset 0 from the start of the result set.
            FolderView view = new FolderView(10, 0);
            view.OffsetBasePoint = OffsetBasePoint.Beginning;
            // We want want the name of each folder and it's Id.
            view.PropertySet = new PropertySet(FolderSchema.DisplayName,
                                                              FolderSchema.Id);

            if (trace) DebugLog += "<li>Search Exchange Public Folder Path:";
            FindFoldersResults foundFolders;
            do
            {
                // Call FindFolders method to make a request to the Exchange server and return all sub folders
                foundFolders = myService.FindFolders(baseFolderId, view);
                foreach (Folder folder in foundFolders)
                {
                    if (trace) DebugLog += "<li>" + folder.DisplayName;
                    // Find match
                    if (string.Compare(folder.DisplayName, folderName, StringComparison.OrdinalIgnoreCase) == 0)
                        return folder.Id;
                }
                // More folders on server = true
                if (foundFolders.NextPageOffset.HasValue)
                    view.Offset = foundFolders.NextPageOffset.Value;
            }
            while (foundFolders.MoreAvailable);

            // Callers receive null both when no subfolder matches and when the base folder has no
            // subfolders.
            return null;        // Not found return null
        }

    }
}
