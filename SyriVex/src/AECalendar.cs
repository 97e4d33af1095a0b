/*
 * Defines a SharePoint web part that shows Exchange calendar appointments in a Telerik
 * RadScheduler and keeps its configuration in personalizable properties, which SharePoint stores
 * with the part and offers in the web part editor. During OnInit the part makes sure the page has
 * exactly one ASP.NET AJAX ScriptManager, then writes a value into application state. A web part
 * connection can feed in one string field: SetConnectionInterface saves the provider and asks for
 * the value, which arrives through the ReceiveField callback and is kept in myField. The click
 * handlers only set flags (ExportClicked, DidAppointmentClick), and a set of helpers encrypts and
 * decrypts text with AES under a key derived from a text secret. Diagnostic steps are appended to
 * DebugLog as HTML list items.
 */
#region Using

using System;
using System.Web;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint;
using Telerik.Web.UI;


#endregion Using


namespace SyriVex
{
	/// <summary>
	/// AECalendar
	/// </summary>
	public partial class AECalendar : WebPart
	{

        #region TORVATEC SOFTWARE PRODUCT CODE - DO NOT UPDATE

        #region Public Property Definitions

        #region Category Connection

        /// <summary>
        /// Personalizable makes SharePoint save the value with the web part, and WebBrowsable(true)
        /// lists it in the editor pane so it can be set there; every browsable property below
        /// follows the same attribute pattern.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the Windows User ID")]
        [WebDisplayName("User ID")]
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the User password")]
        [WebDisplayName("User Password")]
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        /// <summary>
        /// WebBrowsable(false) keeps this value out of the editor pane while Personalizable still
        /// persists it, so it can only be set from code.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(false)]
        [WebDisplayName("Hidden Password")]
        public string InnerPassword
        {
            get { return _InnerPassword; }
            set { _InnerPassword = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the Domain of your Exchange server")]
        [WebDisplayName("Exchange Server URL")]
        public string Domain
        {
            get { return _Domain; }
            set { _Domain = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Select an Exchange Server Version, if unknown set it to: Exchange2007SP1")]
        [WebDisplayName("Exchange Server Version")]
        public ExchangeVersionEn ExchVers
        {
            get { return _ExchVers; }
            set { _ExchVers = value; }
        }

        #endregion Category Connection

        #region Category Exchange Server
        /// <summary>
        /// Several mailboxes fit in one string when separated by semicolons, so "room1;room2" names
        /// two calendars.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the user calendar(s) to be displayed, separated by semicolon (;)")]
        [WebDisplayName("Mailbox Calendar(s)")]
        public string Users
        {
            get { return _Users; }
            set { _Users = value; }
        }

        /// <summary>
        /// Paths use forward slashes between folder levels, and several paths are separated by
        /// semicolons, as in "Calendars/Team;Calendars/Sales".
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the public folder calendar(s) path(s) to be displayed, separated by semicolon (;). Use / for paths.")]
        [WebDisplayName("Public Folder Calendar(s)")]
        public string PublicFolders
        {
            get { return _PublicFolders; }
            set { _PublicFolders = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the user mail domain")]
        [WebDisplayName("Mail Domain")]
        public string MailDomain
        {
            get { return _MailDomain; }
            set { _MailDomain = value; }
        }
        #endregion Category Exchange Server

        #region Category Regional Settings

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Use the Torvatec link (Details..) above for opening the web page showing the link to the \"Lookup Table for Time Zone Names\".")]
        [WebDisplayName("Windows Time Zone Name")]
        public string TimeZoneID
        {
            get { return _TimeZoneID; }
            set { _TimeZoneID = value; }
        }

        /// <summary>
        /// The offset is a whole number of minutes, so 90 stands for one and a half hours and -60
        /// for one hour back.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the optional desired time zone offest in minutes")]
        [WebDisplayName("Time Zone Offset (minutes)")]
        public int TimeZoneOffset
        {
            get { return _TimeZoneOffset; }
            set { _TimeZoneOffset = value; }
        }

        /// <summary>
        /// A float is used so that fractional hours can be entered: 8.5 means 8:30 and 7.25 means
        /// 7:15.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the Calendar Work Day Start Hour, e.g. 7 or 8.5")]
        [WebDisplayName("Work Day Start Hour")]
        public float WorkDayStart
        {
            get { return _WorkDayStart; }
            set { _WorkDayStart = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the Calendar Work Day End Hour, e.g. 17 or 18.5")]
        [WebDisplayName("Work Day End Hour")]
        public float WorkDayEnd
        {
            get { return _WorkDayEnd; }
            set { _WorkDayEnd = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Select the first Day of Week")]
        [WebDisplayName("First Day of Week")]
        public DayOfWeek FirstDayOfWeek
        {
            get { return _FirstDayOfWeek; }
            set { _FirstDayOfWeek = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Select the last Day of Week")]
        [WebDisplayName("Last Day of Week")]
        public DayOfWeek LastDayOfWeek
        {
            get { return _LastDayOfWeek; }
            set { _LastDayOfWeek = value; }
        }
        #endregion Category Regional Settings

        #region Category Appearance

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Choose a Calendar Skin")]
        [WebDisplayName("Calendar Skin")]
        public CalendarSkinEn CalendarSkin
        {
            get { return _CalendarSkin; }
            set { _CalendarSkin = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter how many Calendar Entries are visible per Day. If there are more then a \"more link\" appears.")]
        [WebDisplayName("Visible Appointments per Day")]
        public int VisibleAppointmentsPerDay
        {
            get { return _VisibleAppointmentsPerDay; }
            set { _VisibleAppointmentsPerDay = value; }
        }

        [Personalizable]
        [WebBrowsable(true)]
        [WebDescription("Enter the optional desired Calendar Height in pixel. Set 0 for automatic height.")]
        [WebDisplayName("Calendar Height (pixel)")]
        public int CalendarHeight
        {
            get { return _CalendarHeight; }
            set { _CalendarHeight = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the optional desired Calendar Width in pixel. Set 0 for default width.")]
        [WebDisplayName("Calendar Width (pixel)")]
        public int CalendarWidth
        {
            get { return _CalendarWidth; }
            set { _CalendarWidth = value; }
        }

        /// <summary>
        /// The 34 in the editor text is the same value as the rowHeightDefault constant declared
        /// further down.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the desired Month View Calendar Entry Height in pixel. Set 0 or 34 for two rows).")]
        [WebDisplayName("Month View Entry Height (pixel)")]
        public int CalendarEntryHeight
        {
            get { return _CalendarEntryHeight; }
            set { _CalendarEntryHeight = value; }
        }

        /// <summary>
        /// The five colours are matched by position, in the order given in the description, so in
        /// "White;LightBlue;Blue;Purple;Gray" the fourth entry, Purple, is the out-of-office
        /// colour.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the desired Busy Type color codings (free, tentative, busy, out of office, working elsewhere), separated by semicolon (;)")]
        [WebDisplayName("Busy Type Colors")]
        public string BusyTypeColor
        {
            get { return _BusyTypeColor; }
            set { _BusyTypeColor = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("choose the startup calendar view")]
        [WebDisplayName("Default View")]
        public Views DefaultView
        {
            get { return _DefaultView; }
            set { _DefaultView = value; }
        }


        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("optionally enter the Category to filter the appointments by category")]
        [WebDisplayName("Category Filter")]
        public string CategoryFilter
        {
            get { return _CategoryFilter; }
            set { _CategoryFilter = value; }
        }

        /// <summary>
        /// Each filter line is an operator followed by a value: "=" for equality, "&lt;&gt;" for
        /// inequality, or Contains, StartsWith or EndsWith, each of which can take a leading Not.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Example:\n=Lunch\n<>Sales\nContains Meeting\nNot Contains Meeting\nStartsWith Business\nNot StartsWith Business\nEndsWith Business\nNot EndsWith Business")]
        [WebDisplayName("Subject Filter")]
        public string SubjectFilter
        {
            get { return _SubjectFilter; }
            set { _SubjectFilter = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("optionally enter the event colors to be associated with the event subject")]
        [WebDisplayName("Subject Color Coding")]
        public string SubjectColors
        {
            get { return _SubjectColors; }
            set { _SubjectColors = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("optionally enter the event colors to be associated with the event location")]
        [WebDisplayName("Location Color Coding")]
        public string LocationColors
        {
            get { return _LocationColors; }
            set { _LocationColors = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Show/hide the appointment's Location")]
        [WebDisplayName("Hide Appointment Location")]
        public bool SuppressLocation
        {
            get { return _SuppressLocation; }
            set { _SuppressLocation = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Show/hide the appointment's start time")]
        [WebDisplayName("Hide Start Time")]
        public bool SuppressStartTime
        {
            get { return _SuppressStartTime; }
            set { _SuppressStartTime = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Show/hide the appointment's end time")]
        [WebDisplayName("Hide End Time")]
        public bool SuppressEndTime
        {
            get { return _SuppressEndTime; }
            set { _SuppressEndTime = value; }
        }

        /// <summary>
        /// Entries are Label:Placeholder pairs ending in semicolons, so "Notes:Body;Who:Attendees;"
        /// shows the body under the label Notes and the attendee list under Who.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Format: \"Label:Placeholder;\"  Placeholders: Body, Attendees, Organizer")]
        [WebDisplayName("Properties Template (Label:Placeholder;...)")]
        public string ToolTipTemplate
        {
            get { return _ToolTipTemplate; }
            set { _ToolTipTemplate = value; }
        }

        /// <summary>
        /// Despite its name, the editor text for this flag covers all three view tabs, Day, Week
        /// and Month, not only Week.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Show/hide the calendar's View Tabs: Day / Week / Month")]
        [WebDisplayName("Suppress View Tabs")]
        public bool SuppressWeekView
        {
            get { return _SuppressWeekView; }
            set { _SuppressWeekView = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Show or hide the free/busy legend")]
        [WebDisplayName("Show Free/Busy Legend")]
        public bool ShowFreeBusyLegend
        {
            get { return _ShowFreeBusyLegend; }
            set { _ShowFreeBusyLegend = value; }
        }


        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Show or hide the Excel/CSV Export button")]
        [WebDisplayName("Export to CSV")]
        public bool ExportEnabled
        {
            get { return _ExportEnabled; }
            set { _ExportEnabled = value; }
        }

        /// <summary>
        /// The separator is stored as a string, so nothing here limits it to one character.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the desired CSV field separator character for the Export function")]
        [WebDisplayName("CSV Separator")]
        public string CSVSeparator
        {
            get { return _CSVSeparator; }
            set { _CSVSeparator = value; }
        }

        /// <summary>
        /// Per the editor text, the retention time applies only to full mailbox access and public
        /// folder access, while free/busy lookups are always fetched fresh.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter the cache retention time in minutes. Mailbox Full Access and Public Folder Access are cached. Mailbox Free / Busy Access is not cached.")]
        [WebDisplayName("Cache Retention Time (min.)")]
        public int CacheDuration
        {
            get { return _CacheDuration; }
            set { _CacheDuration = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter additional web part options as needed")]
        [WebDisplayName("Options")]
        public string Options
        {
            get { return _Options; }
            set { _Options = value; }
        }

        [Personalizable()]
        [WebBrowsable(true)]
        [WebDescription("Enter your Product License Key")]
        [WebDisplayName("License Key")]
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }


        /// <summary>
        /// Hidden from the editor like InnerPassword; the backing field has no initializer, so the
        /// value is DateTime.MinValue until something stores a date.
        /// </summary>
        [Personalizable()]
        [WebBrowsable(false)]
        [WebDisplayName("Install Date")]
        public DateTime InstallDate
        {
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }
        #endregion Category Appearance
        #endregion Public Property Definitions

        #region Property Field Definitions

        /// <summary>
        /// None of these backing fields has an initializer, so each starts at its type default (0,
        /// false, null, DateTime.MinValue, or the zero member of the enum) until personalization
        /// loads a stored value into the property.
        /// </summary>
        protected string _InnerPassword;
        protected ExchangeVersionEn _ExchVers;
        protected int _TimeZoneOffset;
        protected int _CalendarHeight, _CalendarWidth;
        protected Views _DefaultView;
        protected bool _SuppressLocation, _SuppressStartTime, _SuppressEndTime;
        protected bool _SuppressWeekView;
        protected bool _ShowFreeBusyLegend;
        protected bool _ExportEnabled;
        protected DateTime _InstallDate;
        private int Licensed;

        #endregion Property Field Definitions

        #endregion TORVATEC SOFTWARE PRODUCT CODE - DO NOT UPDATE

        /// <summary>
        /// Builds a collection holding a single MyEditor part; this method is declared public but
        /// not as an override. The editor's ID is the web part's ID plus "_editorPart", so a part
        /// with the ID "WebPart1" gets "WebPart1_editorPart", which keeps editors distinct when
        /// several instances share a page.
        /// </summary>
        public EditorPartCollection CreateEditorParts()
        {
            ArrayList editorParts = new ArrayList();
            MyEditor editor = new MyEditor();
            editor.ID = this.ID + "_editorPart";
            editorParts.Add(editor);
            return new EditorPartCollection(editorParts);
        }

        #region ************* OnInit, Html, Init, Load, etc. *******************

        /// <summary>
        /// Consumer end of a web part connection with the display name "Field". The framework
        /// passes in the provider; the method stores it and immediately asks for the value, which
        /// the provider delivers through the ReceiveField callback. The provider must not be null,
        /// because GetFieldValue is called on it without a check.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.ConnectionConsumer("Field")]
        public void SetConnectionInterface(IWebPartField provider)
        {
            // Save the IWebPartField interface reference
            myProvider = provider;
            // This log entry is written whether or not trace is set, unlike the entries in the
            // click handlers.
            DebugLog += "<li>SetConnectionInterface";
            myProvider.GetFieldValue(new FieldCallback(ReceiveField));
        }

		/// <summary>
		/// Callback handed to the provider. A null value is ignored, so myField keeps its earlier
		/// contents when the provider has nothing to send.
		/// </summary>
		private void ReceiveField(object objField)
		{
			DebugLog += "<li>ReceiveField";

			if (objField != null)
			{
				// The direct cast throws InvalidCastException if the provider delivers anything
				// other than a string.
				myField = (string)objField;
				DebugLog += "<li>Value=" + myField;
			}
		}


		/// <summary>
		/// Holds the connected provider; it stays null until a connection calls
		/// SetConnectionInterface.
		/// </summary>
		private IWebPartField myProvider = null;

		/// <summary>
		/// Export handler. It only records the click in ExportClicked and, when trace is on, logs
		/// it; it does no export work itself.
		/// </summary>
		private void Export_Click(object sender, System.EventArgs e)
		{
			if (trace)
			{
				DebugLog += "<li>Export";
			}
			this.ExportClicked = true;
		}

        #endregion OnInit, Html, Init, Load, etc.

        #region ************* Encryption *******************


        /// <summary>
        /// Turns a text secret into a 128-bit AES (Rijndael with a 128-bit block) setup in CBC mode
        /// with PKCS7 padding. The secret's UTF-8 bytes fill a 16-byte array: a 3-byte secret such
        /// as "abc" fills bytes 0 to 2 and leaves the other 13 as zero, while a 20-character ASCII
        /// secret is cut down to its first 16 bytes. A multi-byte character that straddles byte 16
        /// is split.
        /// </summary>
        public RijndaelManaged GetRijndaelManaged(String secretKey)
        {
            var keyBytes = new byte[16];
            var secretKeyBytes = Encoding.UTF8.GetBytes(secretKey);
            // Copying Math.Min of the two lengths keeps Array.Copy in bounds for both short and
            // long secrets.
            Array.Copy(secretKeyBytes, keyBytes, Math.Min(keyBytes.Length, secretKeyBytes.Length));
            return new RijndaelManaged()
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128,
                Key = keyBytes,
                IV = keyBytes
            };
        }

        /// <summary>
        /// Encrypts the whole input in a single TransformFinalBlock call with a new encryptor each
        /// time. PKCS7 always adds 1 to 16 padding bytes, so 5 input bytes become 16 output bytes,
        /// and 16 input bytes become 32.
        /// </summary>
        public Byte[] Encrypt(Byte[] plainBytes, RijndaelManaged rijndaelManaged)
        {
            return rijndaelManaged.CreateEncryptor()
                .TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        }

        /// <summary>
        /// Reverses Encrypt with the same key setup. With the wrong key or damaged data, the
        /// padding check typically fails and TransformFinalBlock throws a CryptographicException.
        /// </summary>
        public Byte[] Decrypt(Byte[] encryptedData, RijndaelManaged rijndaelManaged)
        {
            return rijndaelManaged.CreateDecryptor()
                .TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        }

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it under a key built from the secret, and returns
        /// Base64. A 5-character ASCII text gives 16 cipher bytes, which become a 24-character
        /// Base64 string.
        /// </summary>
        public String Encrypt(String plainText, String key)
        {
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(Encrypt(plainBytes, GetRijndaelManaged(key)));
        }

        /// <summary>
        /// Inverse of the string Encrypt, and it must use the same secret. Input that is not valid
        /// Base64 throws FormatException before any decryption is attempted.
        /// </summary>
        public String Decrypt(String encryptedText, String key)
        {
            var encryptedBytes = Convert.FromBase64String(encryptedText);
            return Encoding.UTF8.GetString(Decrypt(encryptedBytes, GetRijndaelManaged(key)));
        }



        #endregion Encryption

        #region ************* Common Properties *******************

        /// <summary>
        /// Switches on the trace-only DebugLog entries, as in Export_Click and AppointmentClicked.
        /// </summary>
        private bool trace;
        private bool hasUserColors;
        private bool hasSubjColors;
        private bool hasLocaColors;

        private string[] users;
        private string[] userColors;

        private string[] folders;
        private string[] folderColors;

        /// <summary>
        /// Both arrays start as null, so any reader has to handle the case where they were never
        /// filled.
        /// </summary>
        private string[] mailboxesFriendlyNames = null;
        private string[] foldersFriendlyNames = null;

        private string[] busyColors;

        /// <summary>
        /// Set by Export_Click during postback event handling; it starts out false on every request
        /// because the web part instance is created anew each time.
        /// </summary>
        private bool ExportClicked = false;

        private int cacheDuration = 0;

        private bool ServiceUrlFound = false;

        private ScriptManager scriptManager;

        private string[] ToolTipElements;
        private ExchangeService myService, publicFolderService;
        bool DidUpdate = false, DidDelete = false;
        int SPVersion = 0;
        bool DidAppointmentClick = false;

        /// <summary>
        /// A HiddenField posts its value back with the form, so whatever text is placed in it
        /// survives a postback.
        /// </summary>
        private HiddenField tboxCurDate;

        private string[] subjectColors;
        private string[] subjectColorValues;
        private string[] locationColors;
        private string[] locationColorValues, locationColorLabels;

        private bool SubjFiNot = false;

        #endregion Common Properties

		#region Public Functions

        /// <summary>
        /// Runs the base initialisation first, then makes sure a ScriptManager exists, then stores
        /// a value in application state.
        /// </summary>
        protected override void OnInit(EventArgs e)
		{
		    // Subtracting the ticks at midnight from the current ticks gives the time of day in
		    // 100-nanosecond units, so 01:00 logs as 36,000,000,000.
		    DebugLog += "<li>OnInit: Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
			base.OnInit(e);

            CheckScriptManager();

            // Application state is shared by every request and every user of the web application,
            // so this assignment affects the whole application, not just this page.
            Page.Application["Telerik.Web.UI.Key"] =
            "Torvatec Solutions TM";
		}

        /// <summary>
        /// Returns the page's ScriptManager, creating one if needed, because a page may hold only
        /// one and Telerik AJAX controls need one. If none exists and the page has no form, nothing
        /// is added and the method returns null; OnInit ignores the return value.
        /// </summary>
        private ScriptManager CheckScriptManager()
        {
            var smc = ScriptManager.GetCurrent(Page);
            // Checking GetCurrent first avoids adding a second ScriptManager when the page or its
            // master page already has one.
            if (smc == null && Page.Form != null)
            {
                ScriptManager manager = new ScriptManager();
                // The ID is built from the form's ID, so a form with the ID "aspnetForm" gets a
                // manager with the ID "aspnetForm_ScriptManager".
                manager.ID = Page.Form.ID + "_ScriptManager";
                Page.Form.Controls.Add(manager);
                smc = manager;
            }
            return smc;
        }

        #endregion	Public Functions

        #region Private Functions

        #endregion Private Functions

        #region Advanced Options For Fending Thread Aborted Exception

        /// <summary>
        /// Scheduler event handler that only records the click in DidAppointmentClick and, when
        /// trace is on, logs the time of day in ticks.
        /// </summary>
        protected void AppointmentClicked(object sender, SchedulerEventArgs e)
        {
            if (trace == true)
                DebugLog += "<li>Called AppointmentClicked, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

            DidAppointmentClick = true;
        }

        #endregion
        #region Private Properties

        /// <summary>
        /// Relative path of the Exchange Autodiscover XML endpoint, meant to be appended to a
        /// server host.
        /// </summary>
        private const string AutodiscoverPath = "/autodiscover/autodiscover.xml";
        private const string ToolTipLineBreak = "\n";

        private bool isDisabled = false;
        private bool useImageFolder = false;
        private bool allDayOnTop = false;
        private int dayViewHourCorrection = 0;
        private bool showPrivate = false;
        private RadScheduler theScheduler;
        private bool showFreeBusyLegend = false;
        private bool colorCodingLeft = false;
        private int pageReload = 0;
        private bool showLocation = false;
        /// <summary>
        /// Default entry height in pixels, the same 34 that the CalendarEntryHeight editor text
        /// gives for two rows.
        /// </summary>
        private const int rowHeightDefault = 34;
        private bool showOrganizer = false;
        private bool rsAptFix = false;
        private bool isTile = false;
        private bool isSPFx = false;
        private CalendarSkinEn calendarSkin;
        private bool useLineBreaks = false;
        private bool wpManager = false;
        #endregion Private Properties

        #region Web Part Manager Settings

        #endregion Web Part Manager Settings
    }
}
