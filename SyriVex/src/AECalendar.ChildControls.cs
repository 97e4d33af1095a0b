/*
 * Builds the web part's controls and per-request settings before rendering. It returns at once
 * when the part is disabled. Otherwise it reads a pipe-separated option string into fields, makes
 * sure the page has a ScriptManager, and derives Licensed and LicenseState from a license key
 * looked up in several places. It then creates a RadScheduler backed by an
 * ExchangeSchedulerProvider, picks its first view, parses the subject filter and the subject and
 * location colour maps, and adds the export button and a hidden date field. OnPreRender later
 * reads all of these fields, including trace, DebugLog and theScheduler, and fills the provider
 * with appointments.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;
using System.Configuration;
using System.Xml.Serialization;
using System.Globalization;
using Microsoft.Exchange.WebServices.Data;


namespace SyriVex
{   
   public partial class AECalendar : WebPart
    {
       
    //
    // on Create Child Controls
    //
    protected override void CreateChildControls()
    {
        // The part counts as disabled when the query has AEdisabled=1 or the title ends with
        // "/disabled". OnPreRender checks the same flag, so a disabled part builds no controls and
        // fetches nothing.
        isDisabled = (Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled"));

        if (isDisabled == true)
        {
            return;
        }
        // DebugLog collects HTML list items. The number logged is the time since midnight in
        // 100-nanosecond ticks, so entries can be compared to see how long each step took.
        DebugLog += "<li><br><strong>CreateChildControls</strong>, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
        base.CreateChildControls();
        
        // Any "wp" key in the query, even with an empty value, switches to tile mode. In tile mode
        // the query can supply the license key, credentials, server and cache settings, and the
        // Metro skin is forced.
        isTile = (HttpContext.Current.Request.QueryString["wp"] != null );

        isSPFx = !String.IsNullOrEmpty(Page.Request.QueryString["ifr"]);

        // collecting parameters (from web part)
        // ============================================
        string WeekViewDateformat = "";
        // -1 means "no offset given", so tzo is applied to the scheduler only when an option sets
        // another value.
        int tzo = -1;
        string tzid = "";
        string timefmt = "";
        string dayhdrdatefmt = "";
       
        showFreeBusyLegend = _ShowFreeBusyLegend;
        string cssFile = "";

        // The "options" query value replaces the stored option string as a whole; the two are not
        // merged.
        string opt = _Options;
        if (HttpContext.Current.Request.QueryString["options"] != null)
        {
            opt = Page.Request.QueryString["options"];
        }
        // Each entry is "key=value". The key is compared in lower case, the value keeps its case,
        // and flags become true only for the exact value "1". For example
        // "tooltip=1|weekviewrowheight=25" sets tooltipPopup to true and weekviewRowHeight to 25.
        // A numeric option with a non-numeric value makes Int32.Parse throw, and nothing in this
        // method catches it.
        foreach (string iopt in opt.Split('|') )
        {
            string opt1 = iopt;
            string opt2 = "";
            // The split happens at the first '=', so any later '=' stays in the value. An entry
            // with no '=', or starting with '=', is taken whole as the key with an empty value.
            int pos = opt1.IndexOf("=");
            if (pos > 0)
            {
                opt2 = opt1.Substring(pos + 1);
                opt1 = opt1.Substring(0, pos);
            }

            switch (opt1.ToLower())
            {
                case "javascript":
                    javaScript = opt2;
                    break; 
                case "tooltip":
                    tooltipPopup = ("1" == opt2);
                    break;
                case "icons":
                    useImageFolder = ("1" == opt2);
                    break;
                case "alldayontop":
                    allDayOnTop = ("1" == opt2);
                    break;
                case "weekviewdateformat":
                    WeekViewDateformat = opt2;
                    break;
                case "timezoneoffset":
                    tzo = Int32.Parse(opt2);
                    break;
                case "timezoneid":
                    tzid = opt2;
                    break;
                case "timezonecorrection":
                    // The correction is stored relative to the server's current hour:
                    // "timezonecorrection=-2" read at 14:xx gives 12.
                    dayViewHourCorrection = Int32.Parse(opt2) + DateTime.Now.Hour;
                    break;
                case "weekviewrowheight":
                    weekviewRowHeight = Int32.Parse(opt2);
                    break;
                case "dayviewrowheight":
                    dayviewRowHeight = Int32.Parse(opt2);
                    break;
                case "private":
                    showPrivate = ("1" == opt2);
                    break;
                case "freebusylegend":
                    showFreeBusyLegend = ("1" == opt2);
                    break;
                case "freebusycaption":
                    freeBusyNames = opt2;
                    break;
                case "timeformat":
                    timefmt = opt2;
                    break;
                case "freebusywidth":
                    freeBusyWidth = Int32.Parse(opt2);
                    break;
                case "colorcoding":
                    // Only the exact value "left" turns on left colour coding; any other value
                    // turns it off.
                    colorCodingLeft = ("left" == opt2);
                    break;
                case "dayheaderdateformat":
                    dayhdrdatefmt = opt2;
                    break;

                case "legendcolumns":
                    nbrLegendColumns = Int32.Parse(opt2);
                    break;

                case "legendheader":
                    legendHeader = opt2;
                    break;
                 case "pagerefresh":
                    pageReload = Int32.Parse(opt2);
                    break;
                case "emptycalendars":
                    showEmptyCalendars = ("1" == opt2);
                    break;

                case "showlocation":
                    showLocation = ("1" == opt2);
                    break;
               case "showsubject":
                    showSubject = ("1" == opt2);
                    break;
                case "showorganizer":
                    showOrganizer = ("1" == opt2);
                    break;
                case "tooltiptitle":
                    tooltipDialogTitle = opt2;
                    break;
                case "cssfile":
                    cssFile = opt2;
                    break;
                case "fixwidth":
                    rsAptFix = ("1" == opt2);
                    break;
                case "title":
                    wpTitle = opt2;
                    break;
                case "header":
                    wpHeader = opt2;
                    break;
                case "footer":
                    wpFooter = opt2;
                    break;
                case "ip":
                    timezoneIP = opt2;
                    break;
                case "css":
                    cssStyle = opt2;
                    break;
                case "linebreaks":
                    useLineBreaks = ("1" == opt2);
                    break;
                case "showsubjects":
                    showSubjects = opt2;
                    break;
                case "trace":
                    trace = ("1" == opt2);
                    break;
                default:
                    break;
            }

            // Every entry is logged, unknown keys included, whether or not trace is on.
            DebugLog += "<li>Option " + opt1 + "=" + opt2;
        }


        // Any non-empty AEtrace value turns tracing on. The raw value stays in aeTrace because
        // OnPreRender checks it for "88".
        aeTrace = HttpContext.Current.Request.QueryString["AEtrace"];
        if (!String.IsNullOrEmpty(aeTrace)) {
            trace = true;
        }
        // Info: Name the wp so we find it on return
        this.CssClass = "AEEX";

        // Determine whether this version is SharePoint 2010, 2013 or 2016        
        SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
        // SPVersion is the farm's major build number and is compared with 15 and 16 below. SPBuild
        // is used only by the license checks.
        int SPBuild = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Build;
        if (trace) {
            DebugLog += "<li>SP Version=" + SPVersion + "|Build=" + SPBuild;
            DebugLog += "<li>Postback=" + this.Page.IsPostBack;
        }
        // Telerik Scheule requires a script manager. If not already in place on the page - we add one.
        scriptManager = ScriptManager.GetCurrent(this.Page);
        // ScriptManager.GetCurrent finds an existing manager, so a second one is never added. A
        // new one goes in at index 0 of the form so that it comes before the controls that use it.
        if (scriptManager == null)
        {
            scriptManager = new ScriptManager();
            this.Page.Form.Controls.AddAt(0, scriptManager);
        }

        try
        {
            System.Web.UI.WebControls.WebParts.WebPartManager wpm = System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(Page);

            // wpManager gates the SetPersonalizationDirty calls here and in OnPreRender. If
            // looking up the manager throws, the message goes to ErrorMessages and wpManager keeps
            // its previous value.
            wpManager = (wpm != null);
          }
        catch (Exception e)
        {
            ErrorMessages += "Web Part Manager:"+e.Message;
        }
        
        //Initializing InstalltDate value
        if (this.InstallDate == System.DateTime.MinValue)
        {
            // On the first render with no InstallDate, the current time is stamped. When a
            // WebPartManager exists, personalization is marked dirty so the stamp is saved. The
            // evaluation period below counts from _InstallDate.
            this.InstallDate = System.DateTime.Now;
            if (wpManager)
            {
                this.SetPersonalizationDirty();
            }
        }
    
        // The key comes from the first non-empty source in this order: the LicenseKey property,
        // app setting "AEEX", app setting "AEWB", a License.txt file, and in tile mode the "lk"
        // query value.
        string LicenseKey = _LicenseKey;
        if (String.IsNullOrEmpty(LicenseKey)) { LicenseKey = System.Configuration.ConfigurationSettings.AppSettings["AEEX"]; }
        if (String.IsNullOrEmpty(LicenseKey)) { LicenseKey = System.Configuration.ConfigurationSettings.AppSettings["AEWB"]; }

        if (String.IsNullOrEmpty(LicenseKey)) 
        {                                    
            try
            {                
                // The layouts path is mapped and its "\14" segment is switched to the running
                // version's folder. The last segment is then replaced with
                // Features\SyriVex\License.txt, so on version 15 a mapped "A\14\B\LAYOUTS" becomes
                // "A\15\B\Features\SyriVex\License.txt".
                string fn = HttpContext.Current.Server.MapPath("~\\_layouts");
                if (SPVersion == 15) {
                    fn = fn.Replace("\\14", "\\15");
                } else if (SPVersion == 16) {
                    fn = fn.Replace("\\14", "\\16");
                }
                if (trace) {
                    DebugLog += "<li>Feature Folder="+fn;
                }

                int cutpos = fn.LastIndexOf("\\");
                string fn2 = fn.Substring(0,cutpos)+"\\Features\\SyriVex\\License.txt";
                if (trace) {
                    DebugLog += "<li>LicFile=" + fn2;
                }
                
                // The whole file content, including any trailing line break, becomes the key. Any
                // error here, such as a missing file, is swallowed and leaves the key empty.
                StreamReader reader = new StreamReader(fn2);        
                LicenseKey = reader.ReadToEnd();
                if (trace) {
                    // Only a mask is logged, never the key itself.
                    DebugLog += "<li>LicKey=[" + (String.IsNullOrEmpty(LicenseKey) ? "" : "***") +"]";
                }
                reader.Close();
            }
            catch { }
                                                     
        }
    
        if ( isTile == true)
        {
            if (string.IsNullOrEmpty(LicenseKey)) { LicenseKey = HttpContext.Current.Request.QueryString["lk"]; }
        }

        // With no key at all, a non-tile part gets a 30-day evaluation counted from _InstallDate.
        // Twelve days after install it sets Licensed to 4 and shows "18 days left"; on day 30 it
        // shows 0 days left. After more than 30 days only the expiry message is set. In tile mode
        // with no key, Licensed and LicenseState are left as they are.
        if (String.IsNullOrEmpty(LicenseKey))
        {
            if (!isTile)
            {            
                if ((DateTime.Now - _InstallDate).Days > 30)
                {
                    LicenseState = "30 day Evaluation period has expired!";
                }
                else
                {
                    Licensed = 4;
                    LicenseState = "30 day Evaluation period: " + (30 - (DateTime.Now - _InstallDate).Days).ToString() + " days left";
                }
            }
        }
        else
        {
            try
            {
                // LicenseState starts as "Invalid License Key" and is cleared only when every
                // check passes. The key is dash-separated: a prefix ("AEEX" with "2" or "3" as the
                // second field, or "AEWB"), then a user count, a day limit, a type number and a
                // checksum. Too few fields, or non-numeric ones, throw and end in "License Key
                // Error".
                LicenseState = "Invalid License Key";
                string[] LKD = LicenseKey.Split('-');
                if (((LKD[0] == "AEEX") && ((LKD[1] == "2") || (LKD[1] == "3"))) || LKD[0] == "AEWB")
                {
                    int nbrUsers = Int32.Parse(LKD[2]);
                    int daysPast = Int32.Parse(LKD[3]);
                    int fun = Int32.Parse(LKD[4]);

                    // Unless the type number is 11, version 16 farms need a day limit at or above
                    // the thresholds written here. Otherwise a version-specific message is set and
                    // Licensed is not assigned.
                    if (SPVersion == 16 && SPBuild > 10000 && daysPast < 28130 && fun != 11)
                    {
                        LicenseState = "No valid SP 2019 License Key";
                    } else if (SPVersion == 16 && daysPast < 27254 && fun != 11)
                    {
                        LicenseState = "No valid SP 2016 License Key";
                    } else {
                    
                        // nbr is built from the third and fourth prefix characters as letter
                        // positions (character code minus 64): "AEEX" gives 5 * 1000 + 24 = 5024.
                        // With 10 users, day limit 30000 and type 1, cs1 is (10 + 30000 + 1 +
                        // 5024) % 999 = 70, and this must equal the last field. For "AEWB" only
                        // users plus day limit modulo 99 count.
                        int nbr = (int)(LKD[0][2] - 64) * 1000 + (int)(LKD[0][3] - 64);

                        int cs1 = (nbrUsers + daysPast + fun + nbr) % 999;
                        if (LKD[0] == "AEWB")
                        {
                            cs1 = (nbrUsers + daysPast) % 99;
                        }               
                        
                        if (cs1 == Int32.Parse(LKD[5]))
                        {

                            // days counts whole days from a fixed reference date to now. The key
                            // stays valid while that count does not exceed the day limit, and type
                            // 11 keys then report the remaining days as an evaluation copy.
                            DateTime dt = new DateTime(1951, 10, 17);
                            int days = (DateTime.Now - dt).Days;

                            if (days <= daysPast)
                            {
                                LicenseState = "";
                                Licensed = 4;
                                if (fun == 11)
                                {
                                    LicenseState = "Evaluation copy:"+(daysPast-days)+" days left";
                                }
                            }
                            else
                            {
                                LicenseState = "Trial License has expired!";
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any parse or index error in the key ends here, leaving Licensed unchanged.
                LicenseState = "License Key Error";
            }
        }
       
        
        // 
        // // Info: Create an instance of the RadScheduler
        // 
        try 
        {
            
           theScheduler = new Telerik.Web.UI.RadScheduler();
           theScheduler.Localization.AdvancedDescription = "Body";
           // View state is off for the scheduler, so its settings are rebuilt from options and
           // query values on every request.
           theScheduler.EnableViewState = false;

          if (trace) {
            this.DebugLog += "<li>Current Locale=" + CultureInfo.CurrentUICulture.LCID + "|" + CultureInfo.CurrentUICulture.Name;
          }
          theScheduler.Culture = CultureInfo.CurrentUICulture;

          theScheduler.AllowInsert=false;
          theScheduler.StartEditingInAdvancedForm = true;

          theScheduler.EnableRecurrenceSupport = false;
          theScheduler.TimelineView.GroupBy = "Calendar";
       
        // The timeline shows 30 slots of 30 minutes, 15 hours in all, with a time label every
        // second slot, so once an hour.
        theScheduler.TimelineView.SlotDuration = new TimeSpan(0, 30, 0);
        theScheduler.TimelineView.NumberOfSlots = 30;
        theScheduler.TimelineView.TimeLabelSpan = 2;
       
        theScheduler.TimelineView.ShowResourceHeaders = true;
        theScheduler.TimelineView.GroupingDirection = Telerik.Web.UI.GroupingDirection.Vertical;
        theScheduler.MinutesPerRow = 30;
        theScheduler.EnableDatePicker = true;
        theScheduler.AdvancedForm.EnableResourceEditing = false;
        theScheduler.AdvancedForm.Enabled = true;

        theScheduler.AdvancedForm.Modal = true;

       theScheduler.AdvancedForm.EnableCustomAttributeEditing = true;

       theScheduler.StartInsertingInAdvancedForm = true;

        theScheduler.EnableDescriptionField = true;

         theScheduler.TimelineView.UserSelectable =  false;
         theScheduler.TimelineView.EnableExactTimeRendering = true;
         theScheduler.TimelineView.ColumnHeaderDateFormat = "H:mm";
  
        theScheduler.ShowHeader = true;
        theScheduler.ShowAllDayRow = false;
        theScheduler.ShowFullTime = false;
        theScheduler.Reminders.Enabled = false;

        if (!string.IsNullOrEmpty(timefmt))
        {
            theScheduler.HoursPanelTimeFormat = timefmt;
        }
        

          // OnPreRender casts Provider back to ExchangeSchedulerProvider and adds appointments to
          // its TelerikAppList, so the provider must stay of this type.
          theScheduler.Provider = new ExchangeSchedulerProvider(); 
          
        if (trace)
            DebugLog += "<li>Telerik Scheduler with ExchangeSchedulerProvider, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);  

        if (!string.IsNullOrEmpty(WeekViewDateformat))
           {
               theScheduler.WeekView.HeaderDateFormat = WeekViewDateformat;
           }

        theScheduler.MonthView.AdaptiveRowHeight = true;
        theScheduler.MonthView.HeaderDateFormat = "MMMM yyyy";

        // The same format is used for ordinary day headers and for the first-day header of the
        // month view.
        if (!string.IsNullOrEmpty(dayhdrdatefmt))
        {
            theScheduler.MonthView.DayHeaderDateFormat=dayhdrdatefmt;
            theScheduler.MonthView.FirstDayHeaderDateFormat = dayhdrdatefmt;
        
        }

        theScheduler.EnableExactTimeRendering = true;

            // With tooltip popups on, clicks go to the client-side function
            // OnClientAppointmentClick, which must exist on the page. Otherwise the server-side
            // click, form and edit handlers are attached and clicks post back.
            if (tooltipPopup == true)
            {
                theScheduler.OnClientAppointmentClick = "OnClientAppointmentClick";
            }
            else
            {
                theScheduler.AppointmentClick += new Telerik.Web.UI.AppointmentClickEventHandler(AppointmentClicked);
                theScheduler.FormCreated += new Telerik.Web.UI.SchedulerFormCreatedEventHandler(WPFormCreated);
                theScheduler.AppointmentUpdate += new Telerik.Web.UI.AppointmentUpdateEventHandler(UpdateAppointmentHandler);
                theScheduler.AppointmentCancelingEdit += new Telerik.Web.UI.AppointmentCancelingEditEventHandler(CancelingEditAppointmentHandler);
                theScheduler.AppointmentInsert += new Telerik.Web.UI.AppointmentInsertEventHandler(InsertAppointmentHandler);
                theScheduler.AppointmentDelete += new Telerik.Web.UI.AppointmentDeleteEventHandler(DeleteAppointmentHandler);
            }
        

        theScheduler.NavigationCommand += new Telerik.Web.UI.SchedulerNavigationCommandEventHandler(NavigationCommandHandler);
        if (trace)
            this.DebugLog += "<li>Telerik selected date=" + theScheduler.SelectedDate.ToString();

        // tzo is in minutes, so "timezoneoffset=120" gives a two-hour offset. A time zone ID, when
        // given, is set after it.
        if (tzo != -1)
        {
            theScheduler.TimeZoneOffset = TimeSpan.FromMinutes(tzo);
        }

        if (!String.IsNullOrEmpty(tzid))
        {
            theScheduler.TimeZoneID = tzid;
        }
        if (trace)
        DebugLog += "<hr>";

        string tt = _ToolTipTemplate;
        if (Page.Request.QueryString["template"] != null)
        {
            tt = Page.Request.QueryString["template"];
        }
        // The tooltip template is a semicolon list, and a "template" query value replaces it as a
        // whole. SetToolTipElements is called after the split because it works on ToolTipElements.
        ToolTipElements = tt.Split(';');
            SetToolTipElements(); 

      // Busy colours are used only when a colour list is configured. The list is split into
      // busyColors at the end of this method.
      showBusyInfo = !String.IsNullOrEmpty(_BusyTypeColor);

        // CalendarPeriod takes precedence over the "view" query value and the DefaultView
        // property, and it is matched case-insensitively. Unknown values fall back to month. The
        // 17-pixel timeline row height is later replaced by OnPreRender, which sets RowHeight for
        // every view.
        if (Page.Request.QueryString["CalendarPeriod"] != null)
        {
            switch (Page.Request.QueryString["CalendarPeriod"].ToLower())
            {
                case "day":
                    theScheduler.SelectedView = SchedulerViewType.DayView;
                    break;
                case "week":
                    theScheduler.SelectedView = SchedulerViewType.WeekView;
                    break;
                case "month":
                    theScheduler.SelectedView = SchedulerViewType.MonthView;
                    break;
                case "timeline":
                    theScheduler.SelectedView = SchedulerViewType.TimelineView;
                    theScheduler.RowHeight = Unit.Pixel(17);
                    break;
                default:
                    theScheduler.SelectedView = SchedulerViewType.MonthView;
                    break;                    
            }
        }
        else
        {
              Views selectedView = _DefaultView;
              if (HttpContext.Current.Request.QueryString["view"] != null)
              {
                   string viewName = HttpContext.Current.Request.QueryString["view"];
                   // The "view" value is normalised to the Views enum's casing, so "WEEK" becomes
                   // "Week". An unknown name makes Enum.Parse throw, and an empty value fails on
                   // viewName[0]; neither is caught here. The timeline view cannot be chosen this
                   // way.
                   viewName= Char.ToUpper(viewName[0]) + viewName.Substring(1).ToLower();
                   selectedView = (Views)Enum.Parse(typeof(Views), viewName);
              }
               switch (selectedView) {
                   case Views.Month:
                       theScheduler.SelectedView = SchedulerViewType.MonthView;
                       break;
                   case Views.Week:
                       theScheduler.SelectedView = SchedulerViewType.WeekView;
                       break;
                   case Views.Day:
                       theScheduler.SelectedView = SchedulerViewType.DayView;
                       break;
                   default:
                       theScheduler.SelectedView = SchedulerViewType.MonthView;
                       break;
               }

        }

        if (trace)
            this.DebugLog += "<li>Scheduler View="+theScheduler.SelectedView.ToString()+", Ticks="+(DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

        // color coding stuff
        //=====================

        if (!String.IsNullOrEmpty(_SubjectFilter))
        {
            // The subject filter may start with "not " to negate it. That can be followed by an
            // operator keyword ("contains ", "startswith ", "endswith ", case-insensitive) or by
            // "=" or "<>"; without one, the operator is "contains" applied to the remaining text.
            // For example "not startswith Re:" gives SubjFiNot true, operator "startswith" and
            // value "Re:". FilterMatch in OnPreRender applies these fields.
            string sfi = _SubjectFilter;
            SubjFiOperator = "contains";
            SubjFiValue = _SubjectFilter;
            if (sfi.ToLower().StartsWith("not "))
            {
                  SubjFiNot = true;
                  sfi = sfi.Substring(4);
                  SubjFiValue = sfi;
            }
            if (sfi.ToLower().StartsWith("contains "))
              {
                  SubjFiOperator = "contains";
                  SubjFiValue = sfi.Substring(9);
              }
              else if (sfi.ToLower().StartsWith("startswith "))
              {
                  SubjFiOperator = "startswith";
                  SubjFiValue = sfi.Substring(11);
              }
              else if (sfi.ToLower().StartsWith("endswith "))
              {
                  SubjFiOperator = "endswith";
                  SubjFiValue = sfi.Substring(9);
              }
              else if (sfi.StartsWith("="))
              {
                  SubjFiOperator = "=";
                  SubjFiValue = sfi.Substring(1);
              }
              else if (sfi.StartsWith("<>"))
              {
                  SubjFiOperator = "<>";
                  SubjFiValue = sfi.Substring(2);
              }
              if (trace)
                  DebugLog += "<li><br>Subject Filtering enanbled: Filter Operator=" + SubjFiOperator + ", Filter Value=" + SubjFiValue;
          }

        // Subject colours are "text=colour" entries separated by ';'. Both arrays are split from
        // the same string, so their indexes stay aligned. "Holiday=#FF0000" leaves "Holiday" in
        // subjectColors and "#FF0000" in subjectColorValues, while an entry without '=' keeps its
        // whole text in both. Any mapped entry sets hasSubjColors and clears hasUserColors.
        subjColors = _SubjectColors;
        if (Page.Request.QueryString["subjectcolors"] != null)
        {
            subjColors = Page.Request.QueryString["subjectcolors"];
        }
        subjectColors = subjColors.Split(';'); 
        subjectColorValues = subjColors.Split(';');
        for (int i = 0; i < subjectColors.Length; i++)
        {
            if (subjectColors[i].Contains('='))
            {
                int pos = subjectColors[i].IndexOf("=");
                subjectColorValues[i] = subjectColors[i].Substring(pos + 1);
                subjectColors[i] = subjectColors[i].Substring(0, pos);

                hasUserColors = false;
                hasSubjColors = true;
            }
        }

        try
        {
            // Location colours are "location|label=colour" entries kept in three aligned arrays.
            // "Room 1|Main=#00FF00" yields "Room 1", "Main" and "#00FF00"; without '|' the label
            // equals the location. Errors here, including an unset property, only add to
            // ErrorMessages.
            locationColors = _LocationColors.Split(';');

            locationColorValues = _LocationColors.Split(';');
            locationColorLabels = _LocationColors.Split(';');

            for (int i = 0; i < locationColors.Length; i++)
            {
                if (locationColors[i].Contains('='))
                {
                    int pos = locationColors[i].IndexOf("=");
                    locationColorValues[i] = locationColors[i].Substring(pos + 1);
                    locationColors[i] = locationColors[i].Substring(0, pos);

                    hasUserColors = false;
                    hasLocaColors = true;

                    if (locationColors[i].Contains('|'))
                    {
                        pos = locationColors[i].IndexOf("|");
                        locationColorLabels[i] = locationColors[i].Substring(pos + 1);
                        locationColors[i] = locationColors[i].Substring(0, pos);
                    }
                    else
                    {
                        locationColorLabels[i] = locationColors[i];
                    }
                }
            }
        }
        catch (Exception e)
        {   
            ErrorMessages += "<br>Location Color Error: "+e.Message;
        }

        // The scheduler joins the control tree only if every setup step above succeeded. A failure
        // is logged only when tracing.
        this.Controls.Add(theScheduler);
   
        }
        catch (Exception e)
        {            
            if (trace)
                DebugLog += "<li>Telerik Setup: " + e.Message;
        }

        // The export button posts back to Export_Click. OnPreRender then writes the collected
        // items as CSV when ExportClicked is set.
        if (ExportEnabled)
        {               
            lbexport.ID = "ExportButton";
            lbexport.Text = "Export..&nbsp;&nbsp;";
            lbexport.Click += new EventHandler(Export_Click);

            this.Controls.Add(lbexport);

        }

        // Info: Set some editable state fields to false, the indicate while handling button evens (Save, Cancel, Delete) what job to do after event is fullfilled
        DidDelete = false;
        // These flags are reset on every request before postback events run. They are therefore
        // true in OnPreRender only if a handler set them during this request, and then OnPreRender
        // skips the mailbox cache.
        DidUpdate = false;
        DidAppointmentClick = false;

        // tboxCurDate keeps its value in view state. OnPreRender writes the selected date into it.
        tboxCurDate = new HiddenField();
        tboxCurDate.EnableViewState = true;
        this.Controls.Add(tboxCurDate);

        if (showBusyInfo)
        {
            // OnPreRender indexes busyColors as 0 Free, 1 Tentative, 2 Busy, 3 Out of Office and 4
            // any other status.
            busyColors = _BusyTypeColor.Split(';');
        }
               
        if (!String.IsNullOrEmpty(cssFile))
        {
            // The CSS file is always taken from the version 15 layouts images folder, whatever
            // SPVersion is.
            Microsoft.SharePoint.WebControls.CssRegistration.Register("/_layouts/15/images/SyriVex/"+cssFile);
        }
         
    }

    }
}
