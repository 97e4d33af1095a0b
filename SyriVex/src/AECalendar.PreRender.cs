/*
 * Loads calendar data into the scheduler just before rendering. Web part properties are overridden
 * by query values, and placeholder tokens and bracketed group names in the mailbox list are
 * expanded into single mailboxes. Public folder and mailbox entries are split into names, colours
 * and friendly names. With a user, password and mail domain set, public folders are read through
 * GetPublicFolderCalItems and mailboxes through EWS. Full items are read, with a cache, when body,
 * attendees or organizer are shown; otherwise free/busy availability is used, which also covers
 * mailboxes whose item read failed. Appointments are added to the provider's TelerikAppList, and
 * an export request ends the response with CSV.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Telerik.Web.UI;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.Exchange.WebServices.Data;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;

namespace SyriVex
{
    public partial class AECalendar : System.Web.UI.WebControls.WebParts.WebPart
    {
       protected override void OnPreRender(EventArgs e)
        {
            // This is the same flag set in CreateChildControls; a disabled part skips all loading.
            if (isDisabled) return;

            if (trace == true)
            {
                DebugLog = DebugLog + "<hr><b>PreRender:</b> ViewType=" + theScheduler.SelectedView + ", Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

                DateTime selDate = theScheduler.SelectedDate;
                DebugLog = DebugLog +  "<li>Selected Date=" + selDate.ToString();
                // myField is logged here because it later acts as a category filter, a public
                // folder list, a date or a mailbox list.
                DebugLog = DebugLog + "<li>myField (PreRender)=" + myField;
            }
            
            // theDomain holds the server address, to which "/EWS/Exchange.asmx" is appended below.
            // The "mailbox" and "pf" query values replace the stored mailbox and public folder
            // lists.
            string theUser = _Username;
            innerPassword = _InnerPassword;
            string theDomain = _Domain;
            mailDomain = _MailDomain;
            mailboxes = _Users;

            if (System.Web.HttpContext.Current.Request.QueryString["mailbox"] != null)
            {
                mailboxes = System.Web.HttpContext.Current.Request.QueryString["mailbox"];
            }

                publicFolders = _PublicFolders;
            if (System.Web.HttpContext.Current.Request.QueryString["pf"] != null)
            {
                publicFolders = System.Web.HttpContext.Current.Request.QueryString["pf"];
            }

            string thePassword = _Password;

            // Work-day limits are decimal hours, so "workdaystart=8.5" means 8:30. float.Parse
            // uses the current culture's decimal separator.
            float theWorkDayStart = _WorkDayStart;
            if (System.Web.HttpContext.Current.Request.QueryString["workdaystart"] != null)
            {
                theWorkDayStart = float.Parse(System.Web.HttpContext.Current.Request.QueryString["workdaystart"]);
            }
            float  theWorkDayEnd = _WorkDayEnd;
            if (HttpContext.Current.Request.QueryString["workdayend"] != null)
            {
                theWorkDayEnd = float.Parse(System.Web.HttpContext.Current.Request.QueryString["workdayend"]);
            }

            DayOfWeek firstDayOfTheWeek = _FirstDayOfWeek;
            if (System.Web.HttpContext.Current.Request.QueryString["firstdayofweek"] != null)
            {
                // The value is a DayOfWeek number, 0 being Sunday and 6 Saturday.
                firstDayOfTheWeek = (DayOfWeek)int.Parse(System.Web.HttpContext.Current.Request.QueryString["firstdayofweek"]);
            }

            DayOfWeek lastDayOfTheWeek = _LastDayOfWeek;
            if (System.Web.HttpContext.Current.Request.QueryString["lastdayofweek"] != null)
            {
                lastDayOfTheWeek = (DayOfWeek)int.Parse(System.Web.HttpContext.Current.Request.QueryString["lastdayofweek"]);
            }
            
            int calHeight = _CalendarHeight;
            // An empty "ih" value keeps the property value. A height of 0 later means no fixed
            // height.
            if (System.Web.HttpContext.Current.Request.QueryString["ih"] != null && System.Web.HttpContext.Current.Request.QueryString["ih"] != "")
            {
                calHeight = int.Parse(System.Web.HttpContext.Current.Request.QueryString["ih"]);
            }

            int calEntryHeight = _CalendarEntryHeight;
            if (System.Web.HttpContext.Current.Request.QueryString["rowheight"] != null)
            {
                // This sets the month-view row height; 0 selects rowHeightDefault further down.
                calEntryHeight = int.Parse(System.Web.HttpContext.Current.Request.QueryString["rowheight"]);
            }

            // cacheDuration is in minutes. At 0 the mailbox cache is not used and existing entries
            // for a mailbox are removed when it is read.
            cacheDuration = _CacheDuration;

            bool isURLFilter = false;
            if (isTile == true)
            {
                // In tile mode the query may supply the user and password, show the free/busy
                // legend and set the cache time. A query password is used as given, because the
                // encrypt and decrypt step below runs only outside tile mode.
                if (System.Web.HttpContext.Current.Request.QueryString["user"] != null)
                {
                    theUser = System.Web.HttpContext.Current.Request.QueryString["user"];
                }
                if (System.Web.HttpContext.Current.Request.QueryString["pwd"] != null)
                {
                    innerPassword = System.Web.HttpContext.Current.Request.QueryString["pwd"];
                    thePassword = innerPassword;
                }
                // A server or mail domain named in the query gets only credentials named in the
                // query too, never the stored ones.
                bool queryCredentials = System.Web.HttpContext.Current.Request.QueryString["user"] != null && System.Web.HttpContext.Current.Request.QueryString["pwd"] != null;
                if (System.Web.HttpContext.Current.Request.QueryString["url"] != null && queryCredentials)
                {
                    theDomain = System.Web.HttpContext.Current.Request.QueryString["url"];
                }
                if (System.Web.HttpContext.Current.Request.QueryString["domain"] != null && queryCredentials)
                {
                    mailDomain = System.Web.HttpContext.Current.Request.QueryString["domain"];
                }
                if (System.Web.HttpContext.Current.Request.QueryString["showfreebusy"] == "1")
                {
                    showFreeBusyLegend = true;
                }
                if (System.Web.HttpContext.Current.Request.QueryString["cache"] != null)
                {
                    cacheDuration = int.Parse(System.Web.HttpContext.Current.Request.QueryString["cache"]);
                }
            }
            // The hidden field gets the scheduler's selected date before any date filter is
            // applied. A CalendarDate query value overwrites it at the end.
            tboxCurDate.Value = theScheduler.SelectedDate.ToShortDateString();

            bool isFilterDate = false;
            DateTime filterDate = DateTime.Now;
            string theCatFilter = _CategoryFilter;
            //detect filter via mydata field
            if (!String.IsNullOrEmpty(myField))
            {
                // myField is used by the first rule that fits. It replaces a "{filter}" category
                // filter, else a "{filter}" public folder list, else it is read as a date, else it
                // replaces the mailbox list. The title option may also contain "{filter}", which
                // is replaced by myField.
                if (theCatFilter == "{filter}")
                {
                    theCatFilter = myField;
                }
                else if (publicFolders == "{filter}")
                {
                    publicFolders = myField;
                }
                else if (DateTime.TryParse(myField, out filterDate) == true)
                {
                    if (trace == true)
                    {
                        DebugLog = DebugLog + "<li>FilterDate=" + myField;
                    }
                    isFilterDate = true;
                }
                else
                {
                    mailboxes = myField;
                }

                if (!String.IsNullOrEmpty(wpTitle))
                {
                    this.Title = wpTitle.Replace("{filter}", myField);
                }

            }
            // Placeholders left unused become empty, so they are never sent as a filter or folder
            // name.
            if (theCatFilter == "{filter}") theCatFilter = "";
            if (publicFolders == "{filter}") publicFolders = "";

            if (mailboxes.Contains("{uid}"))
            {
                // "{uid}" is replaced with the current login name without its domain, so
                // "DOMAIN\name" becomes "name".
                string uidName = System.Web.HttpContext.Current.User.Identity.Name;
                if (uidName.Contains("\\"))
                    uidName = uidName.Split('\\')[1];

                if (trace == true)
                {
                    DebugLog = DebugLog + "<li>Current User=" + uidName;
                }
                
                mailboxes = mailboxes.Replace("{uid}", uidName);
            }

            if (mailboxes.Contains("{usermail}"))
            {
                // "{usermail}" becomes the part of the current SharePoint user's email before '@'.
                // An address without '@' after its first character is used whole.
                string userMailName = Microsoft.SharePoint.SPContext.Current.Web.CurrentUser.Email;
                if (trace == true)
                {
                    DebugLog = DebugLog + "<li>Usermail1=" + userMailName;
                }

                int pos = userMailName.IndexOf("@");
                if (pos > 0)
                {
                    userMailName = userMailName.Substring(0, pos);
                }

                if (trace == true)
                {
                    DebugLog = DebugLog + "<li>Usermail2=" + userMailName;
                }

                mailboxes = mailboxes.Replace("{usermail}", userMailName);
            }

            if (mailboxes.Contains("{accountname}"))
            {
                // "{accountname}" comes from the query and loses any domain prefix. When the value
                // is absent, String.Replace with null simply removes the token.
                string accountName = System.Web.HttpContext.Current.Request.QueryString["accountname"];
                if (!string.IsNullOrEmpty(accountName))
                {
                    if (accountName.Contains("\\"))
                    {
                        accountName = accountName.Split('\\')[1];

                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>Accountname=" + accountName;
                        }
                    }
                }
                mailboxes = mailboxes.Replace("{accountname}", accountName);
            }

            if (mailboxes.Contains("{siteowner}"))
            {
                // "{siteowner}" becomes the part of the site collection owner's email before '@'.
                SPSite theSite = Microsoft.SharePoint.SPContext.Current.Site;
                if (trace == true)
                {
                    DebugLog = DebugLog + "<li>Site Owner=" + theSite.Owner;
                }
                SPUser theOwner = theSite.Owner;
                if (trace == true)
                {
                    DebugLog = DebugLog + "|Site Owner Name=" + theOwner.Name;
                }
                string ownerMailAddress = theOwner.Email;
                if (trace == true)
                {
                    DebugLog = DebugLog + "|Site Owner Email=" + ownerMailAddress;
                }
                
                int pos = ownerMailAddress.IndexOf("@");
                if (pos > 0)
                {
                    ownerMailAddress = ownerMailAddress.Substring(0, pos);
                }

                mailboxes = mailboxes.Replace("{siteowner}", ownerMailAddress);
            }

            
            // A trailing ";trace" (6 characters) is cut from the list and turns tracing on, both
            // here and in the provider.
            if (mailboxes.EndsWith(";trace"))
            {
                trace = true;
                ((ExchangeSchedulerProvider)this.theScheduler.Provider).trace = trace;
                mailboxes = mailboxes.Substring(0, mailboxes.Length - 6);
                if (trace == true)
                {
                    DebugLog = DebugLog + "<li>Trace Mode: " + mailboxes + "<br>";
                }
            }
            
            // A list starting with '[' names a group: "[name]" is a SharePoint group and "[@name]"
            // a directory group, optionally ending in "/claims" or "/siteusers". All ']'
            // characters are removed. The resolved members replace the list as "local part|Display
            // Name" entries joined by ';'.
            if (mailboxes.StartsWith("["))
            {
                string groupName = mailboxes;
                groupName = groupName.Substring(1);
                groupName = groupName.Replace("]", "");

                try
                {
                    SPWeb web = Microsoft.SharePoint.SPContext.Current.Web;

                    // The list is cleared before resolving, so a failing lookup leaves it empty or
                    // partly filled and the error is added to ErrorMessages.
                    mailboxes = "";
                    if (groupName.StartsWith("@"))
                    {
                        bool isClaimsGroup = false;
                        bool isSiteUserGroup = false;
                        // "/claims" is checked first, so both suffixes apply only in the order
                        // "/siteusers/claims". "@Sales/siteusers/claims" becomes "@Sales" and then
                        // "Sales", while "@Sales/claims/siteusers" keeps "/claims" in the name.
                        if (groupName.EndsWith("/claims"))
                        {
                            isClaimsGroup = true;
                            groupName = groupName.Replace("/claims", "");
                        }
                        if (groupName.EndsWith("/siteusers"))
                        {
                            isSiteUserGroup = true;
                            groupName = groupName.Replace("/siteusers", "");
                        }


                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>resolving " + groupName;
                        }

                        groupName = groupName.Substring(1);
                        ArrayList sAMAccountNameArrayList = new ArrayList();

                        // On version 15 and later, or with "/claims", a name not starting with
                        // "c:" is looked up among the domain-group entries. With "/siteusers"
                        // these are the root web's site users; otherwise they are the web's users.
                        // The match is by display name, ignoring case, and the first match's login
                        // name replaces the name. A lookup error is only traced, and the plain
                        // name is used.
                        if (SPVersion >= 15 || isClaimsGroup)
                        {
                            if (!groupName.StartsWith("c:"))
                            {
                                if (trace == true)
                                {
                                    DebugLog = DebugLog + "<li>searching for domain group " + groupName;
                                }
                                //search users for claims name
                                try
                                {
                                    String filter = groupName.ToLower();
                                    SPUserCollection spUsers = null;
                                    if (isSiteUserGroup)
                                    {
                                        spUsers = Microsoft.SharePoint.SPContext.Current.Site.RootWeb.SiteUsers;
                                    }
                                    else
                                    {
                                        spUsers = Microsoft.SharePoint.SPContext.Current.Web.AllUsers;
                                    }
                                    foreach (SPUser user in spUsers)
                                    {
                                        if (user.IsDomainGroup)
                                        {
                                            if (trace == true)
                                            {
                                                DebugLog = DebugLog + "<li>Domain Group=" + user.LoginName + " | " + user.Name;
                                            }

                                            if (user.Name.ToLower() == filter)
                                            {
                                                groupName = user.LoginName;

                                                if (trace == true)
                                                {
                                                    DebugLog = DebugLog + "<li>Domain Group SID found..";
                                                }

                                                break;
                                            }
                                        }

                                    }
                                }
                                catch (Exception exc)
                                {
                                    if (trace == true)
                                    {
                                        DebugLog = DebugLog + "<li>SPUser Error:" + exc.Message;
                                    }
                                }
                            }                            
                        }
                        // get users from domain group
                        bool isSharePointGroup = false;

                        // Up to 3999 principals are read from the group. A null result means no
                        // members, and the list stays empty.
                        SPPrincipalInfo[] list = SPUtility.GetPrincipalsInGroup(web, groupName, 3999, out isSharePointGroup);
                        if (list == null)
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>..group is empty";
                            }
                        }
                        else
                        {
                            try
                            {
                                foreach (SPPrincipalInfo user in list)
                                {
                                    if (trace == true)
                                    {
                                        DebugLog = DebugLog + "<li>" + user.LoginName + "|" + user.Email + "|" + user.DisplayName;
                                    }

                                    // Only members whose email has '@' after its first character
                                    // are kept. They are stored as "Display Name|local part" so
                                    // that the sort orders them by display name, then each is
                                    // rewritten as "local part|Display Name": "A Person|aperson"
                                    // becomes "aperson|A Person".
                                    if (user.Email != null && user.Email != "")
                                    {
                                        int pos = user.Email.IndexOf("@");
                                        if (pos > 0)
                                        {
                                            sAMAccountNameArrayList.Add(user.DisplayName + "|" + user.Email.Remove(pos));
                                        }
                                    }
                                }

                                if (trace == true)
                                {
                                    DebugLog = DebugLog + "<br>sorting members..";
                                }

                                if (sAMAccountNameArrayList.Count > 0)
                                {
                                    sAMAccountNameArrayList.Sort();
                                }

                                for (int i = 0; i < sAMAccountNameArrayList.Count; i++)
                                {
                                    string m = sAMAccountNameArrayList[i].ToString();
                                    int pos = m.IndexOf("|");
                                    if (mailboxes != "") mailboxes = mailboxes + ";";
                                    mailboxes = mailboxes + m.Substring(pos + 1) + "|" + m.Substring(0, pos);
                                    if (trace == true)
                                    {
                                        DebugLog = DebugLog + "<li>AD Member=" + m.Substring(pos + 1) + "|" + m.Substring(0, pos);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                if (trace == true)
                                {
                                    DebugLog = DebugLog + "<li>AD Group Error:" + exc.Message + "<br>" + exc.StackTrace;
                                }
                            }
                        }
                    }
                    else
                    {
                        // get users from Sharepoint user groups
                        SPGroup spGroup = web.Groups[groupName];
                        // SharePoint group members are added in group order without sorting, as
                        // "local part|Name". For an unknown group name the Groups indexer throws,
                        // which ends in the "Group Error" message.
                        foreach (SPUser user in spGroup.Users)
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>" + user.Name + "|" + user.LoginName + "|" + user.Email;
                            }

                            if (user.Email != null && user.Email != "" )
                            {
                                int pos = user.Email.IndexOf("@");
                                if (pos > 0)
                                {
                                    if (mailboxes != "") mailboxes = mailboxes + ";";
                                    mailboxes = mailboxes + user.Email.Remove(pos) + "|" + user.Name;
                                }
                                
                            }
                        }
                    }

                    if (trace == true)
                    {
                        DebugLog = DebugLog + "<li>Resolved group=" + mailboxes;
                    }
                    
                }
                catch (Exception exc)
                {
                    ErrorMessages = ErrorMessages + "<br>Group Error: " + exc.Message;
                }


            }
            
            // Each public folder entry may carry a colour after ':' and a friendly name after '|'.
            // The entry is split by partDelimiterChars. With a ':', element 1 is the colour and a
            // friendly name is element 2; without it, the friendly name is element 1. Element 0 is
            // the folder path, in which '¦' stands for a literal ':'. Any colour sets
            // hasUserColors.
            folders = publicFolders.Split(';');

            // Both arrays are sized to the folder count and filled with "", so entries without a
            // suffix get empty strings, not null.
            folderColors = new string[folders.Length];
            foldersFriendlyNames = new string[folders.Length];
            
            
            bool hasCategory = false;
            for (int i = 0; i < folders.Length; i++)
            {
                folderColors[i] = "";
                foldersFriendlyNames[i] = "";
                hasCategory = false;
                string[] subitems = folders[i].Split(partDelimiterChars);
                if (folders[i].Contains(":") == true)
                {
                    hasCategory = true;
                    if (hasUserColors == false)
                    {
                        hasUserColors = true;
                    }
                    folderColors[i] = subitems[1];
                }
                if (folders[i].Contains("|") == true)
                {
                    foldersFriendlyNames[i] = hasCategory ? subitems[2] : subitems[1];
                }
                folders[i] = subitems[0].Replace("¦", ":");
            }
            
            // Mailbox entries use the same colour and friendly-name layout. Index i stays aligned
            // across users, userColors, mailboxesFriendlyNames, userAccounts and attendees, and
            // the availability results below are matched by that index.
            users = mailboxes.Split(delimiterChars);

            if (trace == true)
            {
                DebugLog = DebugLog + "<li>Nbr. Mailboxes=" + users.Length + "|" + mailboxes;
            }

            string[] userAccounts = new string[users.Length];
            userColors = new string[users.Length];
            mailboxesFriendlyNames = new string[users.Length];

            List<AttendeeInfo> attendees = new List<AttendeeInfo>();
            for (int i = 0; i < users.Length; i++)
            {
                userColors[i] = "";
                mailboxesFriendlyNames[i] = "";
                hasCategory = false;
                string[] subitems = users[i].Split(partDelimiterChars);
                if (users[i].Contains(":") == true)
                {
                    hasCategory = true;
                    if (hasUserColors == false)
                    {
                        hasUserColors = true;
                    }
                    userColors[i] = subitems[1];
                }
                if (users[i].Contains("|") == true)
                {
                    mailboxesFriendlyNames[i] = hasCategory ? subitems[2] : subitems[1];
                }
                users[i] = subitems[0];
                // A bare account name gets "@" and mailDomain appended, so every attendee has a
                // full SMTP address.
                if (users[i].Contains("@"))
                {
                    userAccounts[i] = users[i];
                }
                else
                {
                    userAccounts[i] = users[i] + "@" + mailDomain;
                }

                // Each mailbox becomes a required attendee. The same list serves both the
                // per-mailbox calendar read and the availability request.
                attendees.Add(new AttendeeInfo
                {
                    SmtpAddress = userAccounts[i],
                    AttendeeType = MeetingAttendeeType.Required
                });

                if (trace == true)
                {
                    DebugLog = DebugLog + "<li>Mailbox " + userAccounts[i];
                }
            }
            
            // Tile mode forces the Metro skin, and a "skin" query value overrides both. That value
            // must match a CalendarSkinEn name exactly, or Enum.Parse throws.
            calendarSkin = _CalendarSkin;
            if (isTile == true)
            {
                calendarSkin = CalendarSkinEn.Metro;
            }
            if (HttpContext.Current.Request.QueryString["skin"] != null)
            {
                string calSkin = HttpContext.Current.Request.QueryString["skin"];
                calendarSkin = (CalendarSkinEn) Enum.Parse(typeof(CalendarSkinEn), calSkin);
            }
            if (trace == true)
            {
                DebugLog = DebugLog + "<li>Skin=" + calendarSkin;
            }

            theScheduler.Skin = calendarSkin.ToString();

            int visibleAppointmentsPerDayFinal = _VisibleAppointmentsPerDay;
            if (HttpContext.Current.Request.QueryString["appointmentsperday"] != null)
            {
                visibleAppointmentsPerDayFinal = int.Parse(HttpContext.Current.Request.QueryString["appointmentsperday"]);
            }
            // This limits how many appointments each month-view day shows; the
            // "appointmentsperday" query value overrides the property.
            theScheduler.MonthView.VisibleAppointmentsPerDay = visibleAppointmentsPerDayFinal;

            // Hours and minutes come from the whole and fractional parts of the absolute value:
            // 8.5 gives 8:30, 17.75 gives 17:45 and -9 gives 9:00. The same times bound both the
            // working day and the displayed day, and the timeline starts there.
            TimeSpan timeWorkDayStart = new TimeSpan(Math.Abs((int) theWorkDayStart), (int) ((Math.Abs(theWorkDayStart) % 1) * 60), 0);
            TimeSpan timeWorkDayEnd = new TimeSpan(Math.Abs((int) theWorkDayEnd), (int) ((Math.Abs(theWorkDayEnd) % 1) * 60), 0);

            theScheduler.WorkDayStartTime = timeWorkDayStart;
            theScheduler.WorkDayEndTime = timeWorkDayEnd;

            theScheduler.DayStartTime = timeWorkDayStart;
            theScheduler.DayEndTime = timeWorkDayEnd;
            theScheduler.TimelineView.StartTime = timeWorkDayStart;

            // The scheduler is read-only on every render. View tabs are hidden when
            // SuppressWeekView is set.
            theScheduler.ReadOnly = true;
            theScheduler.FirstDayOfWeek = firstDayOfTheWeek;
            theScheduler.LastDayOfWeek = lastDayOfTheWeek;
            theScheduler.ShowViewTabs = !SuppressWeekView;

            if (allDayOnTop == true)
            {
                theScheduler.ShowAllDayRow = true;
            }

            // Row height depends on the view. Month view uses rowheight, or rowHeightDefault when
            // that is 0. Week and day views use their option values, and any other view, such as
            // the timeline, uses rowHeightDefault.
            if (theScheduler.SelectedView == SchedulerViewType.MonthView)
            {
                theScheduler.RowHeight = (calEntryHeight == 0 ? rowHeightDefault : calEntryHeight);
            }
            else if (theScheduler.SelectedView == SchedulerViewType.WeekView)
            {
                theScheduler.RowHeight = weekviewRowHeight;
            }
            else if (theScheduler.SelectedView == SchedulerViewType.DayView)
            {
                theScheduler.RowHeight = dayviewRowHeight;
            }
            else
            {
                theScheduler.RowHeight = rowHeightDefault;
            }

            // A fixed height makes the scheduler scroll inside it; 0 lets it grow with its
            // content.
            if (calHeight != 0)
            {
                theScheduler.Height = new Unit(calHeight, UnitType.Pixel);
                theScheduler.OverflowBehavior = OverflowBehavior.Scroll;
            }
            else
            {
                theScheduler.OverflowBehavior = OverflowBehavior.Auto;
            }

            // A positive width is in pixels and a negative one in percent, so -100 gives 100% and
            // also adds a CSS rule that widens .rsTopWrap to match. 0 leaves the width unset.
            if (_CalendarWidth > 0)
            {
                theScheduler.Width = new Unit(_CalendarWidth, UnitType.Pixel);
            }
            else if (_CalendarWidth < 0)
            {
                theScheduler.Width = new Unit(-_CalendarWidth, UnitType.Percentage);
                cssStyle = ".rsTopWrap {width:100% !important} " + cssStyle;
            }
            
            // Loading runs only when user, password and mail domain are all set. Otherwise
            // ErrorMessages is replaced by a configuration prompt.
            if (!String.IsNullOrEmpty(theUser) && !String.IsNullOrEmpty(thePassword) && !String.IsNullOrEmpty(mailDomain))
            {
                string pass = "ENCRYPTION_PASSPHRASE_PLACEHOLDER";

                // Outside tile mode, a Password property other than "***" is treated as newly
                // entered. It is encrypted into InnerPassword and used directly for this request,
                // and the visible property is set to "***" and saved. Later requests decrypt
                // InnerPassword; if decryption throws, the stored value is used as it is.
                if (isTile == false)
                {
                    if (isURLFilter == false && Password != "***")
                    {
                        InnerPassword = Encrypt(_Password, pass);
                        innerPassword = _Password;
                        _Password = "***";
                        if (wpManager)
                        {
                            SetPersonalizationDirty();
                        }
                    }
                    else
                    {
                        try
                        {
                            innerPassword = Decrypt(_InnerPassword, pass);
                        }
                        catch (Exception exc)
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>Password:" + exc.Message;
                            }
                            innerPassword = _InnerPassword;
                        }
                    }
                }
                
                // AEtrace=88 logs only whether a password is present, never its value.
                if (aeTrace == "88")
                {
                    DebugLog = DebugLog + "<li>Pass=" + (String.IsNullOrEmpty(innerPassword) ? "(empty)" : "(set)");
                }

                try
                {
                    int d = DateTime.Now.Day;
                    int m = DateTime.Now.Month;
                    int y = DateTime.Now.Year;

                    // The date to show comes from the CalendarDate query value first, then from a
                    // date given in myField, then from the scheduler's selected date. Only a
                    // CalendarDate value sets forceDirection, which later moves the selected date
                    // to that exact day. DateTime.Parse uses the current culture, and a bad value
                    // ends in the outer catch, which skips all loading.
                    string qsDate = this.Page.Request.QueryString["CalendarDate"];
                    bool forceDirection = false;
                    if ((!String.IsNullOrEmpty(qsDate)) || isFilterDate == true)
                    {
                        if (isFilterDate == false)
                        {
                            filterDate = DateTime.Parse(qsDate);
                            forceDirection = true;
                            isFilterDate = true;
                        }
                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>Parsed CalendarDate=" + filterDate.Day + "/" + filterDate.Month + "/" + filterDate.Year + "<br>";
                        }

                        d = filterDate.Day;
                        m = filterDate.Month;
                        y = filterDate.Year;
                    }
                    else
                    {
                        DateTime selDate = theScheduler.SelectedDate;
                        d = selDate.Day;
                        m = selDate.Month;
                        y = selDate.Year;
                    }

                    // Data is fetched for a window from 5 days before the first of the month to 37
                    // days after it, 42 days in all, for both public folders and mailboxes.
                    DateTime visibleDate = new DateTime(y, m, 1);
                    if (trace == true)
                    {
                        DebugLog = DebugLog + "<li>Date=" + d + "." + m + "." + y + ";" + visibleDate.ToString();
                    }


                    //get the UTC time zone offset of the current time zone
                    System.TimeZone curTimeZone = System.TimeZone.CurrentTimeZone;
                    TimeSpan currentOffset = curTimeZone.GetUtcOffset(DateTime.Now);
                    // The offset is only written to the trace.
                    int utcOffset = (int)(currentOffset.TotalMinutes);
                    if (trace == true)
                    {
                        DebugLog = DebugLog + "<li>UTC offset of Current Time Zone=" + utcOffset;
                    }

                    // Public folders are read before mailboxes, for the same window, and without
                    // the mailbox cache.
                    if (!string.IsNullOrEmpty(publicFolders))
                    {
                    
                        try
                        {
                            // The Exchange version comes from the ExchVers property unless app
                            // setting AEEC_ExchangeVersion holds an integer, which is cast
                            // straight to ExchangeVersion.
                            ExchangeVersion useExchVersion = (ExchangeVersion)_ExchVers;
                            string overrideExchVersion = System.Configuration.ConfigurationSettings.AppSettings["AEEC_ExchangeVersion"];
                            if (!string.IsNullOrEmpty(overrideExchVersion))
                            {
                                useExchVersion = (ExchangeVersion)int.Parse(overrideExchVersion);
                            }
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>Exchange Version=" + useExchVersion;
                            }

                            // Each folder is read for the same window with the local time zone,
                            // its colour and the configured URL, and '/' in its path becomes '\'.
                            // A returned message is added to ErrorMessages, while an exception
                            // ends the loop and is only traced.
                            for (int i = 0; i < folders.Length; i++)
                            {
                                if (trace == true) DebugLog = DebugLog + "<li><br><b>" + folders[i] + "</b>";

                                string errorMessage = GetPublicFolderCalItems(
                                    useExchVersion,
                                    theUser,
                                    innerPassword,
                                    theDomain + "/EWS/Exchange.asmx",
                                    folders[i].Replace("/", "\\"),
                                    System.TimeZoneInfo.Local,
                                    
                                    visibleDate.AddDays(-5),
                                    visibleDate.AddDays(37),
                                    folderColors[i],
                                    _SuppressLocation,
                                    trace);
                                
                                if (!String.IsNullOrEmpty(errorMessage))
                                {
                                    ErrorMessages = ErrorMessages + "<br>" + folders[i] + ": GetCalItems Error=" + errorMessage;
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>Public Folder Error:" + exc.Message;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(mailboxes))
                    {
                        // currentMethod names the step in progress and is included in error
                        // messages, so a failure report shows where it happened.
                        string currentMethod = "EWS Logon";

                        //****************
                        // EWS
                        //****************
                        ExchangeVersion useExchVersion = (ExchangeVersion)_ExchVers;
                        string overrideExchVersion = System.Configuration.ConfigurationSettings.AppSettings["AEEC_ExchangeVersion"];
                        if (!string.IsNullOrEmpty(overrideExchVersion))
                        {
                            useExchVersion = (ExchangeVersion)int.Parse(overrideExchVersion);
                        }
                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>MB: Exchange Version=" + useExchVersion;
                        }

                        // Time zone precedence, from lowest to highest, is: app setting
                        // AEEC_TimeZoneID, the TimeZoneID property, the "tz" query value, and the
                        // "ip" option when it matches.
                        string overrideTZ = System.Configuration.ConfigurationSettings.AppSettings["AEEC_TimeZoneID"];
                        if (!string.IsNullOrEmpty(_TimeZoneID))
                        {
                            overrideTZ = _TimeZoneID;
                        }
                        if (this.Page.Request.QueryString["tz"] != null)
                        {
                            overrideTZ = this.Page.Request.QueryString["tz"];
                        }

                        // The "ip" option has the form "text:zone id" and is split at the first
                        // ':'. When the client's Remote_Host contains the text, that zone id is
                        // used.
                        if (!string.IsNullOrEmpty(timezoneIP))
                        {
                            int pos = timezoneIP.IndexOf(":");
                            if (pos > 0)
                            {
                                string ip = timezoneIP.Substring(0, pos);
                                string tz = timezoneIP.Substring(pos + 1);

                                string remoteHost = System.Web.HttpContext.Current.Request.ServerVariables["Remote_Host"].ToString();

                                if (trace == true)
                                {
                                    DebugLog = DebugLog + "<br>IP=" + remoteHost + "|" + ip + "|" + tz;
                                }
                                if (remoteHost.Contains(ip))
                                {
                                    overrideTZ = tz;
                                }
                            }
                        }

                        // Without a zone id the service uses the server's local time zone. An
                        // unknown id makes FindSystemTimeZoneById throw, which ends in the outer
                        // catch.
                        if (string.IsNullOrEmpty(overrideTZ))
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>MB: Local Time Zone";
                            }

                            myService = new ExchangeService(useExchVersion);
                        }
                        else
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>MB: Time Zone ID=" + overrideTZ;
                            }
                            myService = new ExchangeService(useExchVersion, System.TimeZoneInfo.FindSystemTimeZoneById(overrideTZ));
                        }

                        string senderAccount = theUser;
                        string senderDomain = "";
                        // A "DOMAIN\account" user is split into account and domain for the network
                        // credential. A user without '\' is sent with an empty domain.
                        if (theUser.Contains("\\"))
                        {
                            senderAccount = theUser.Split('\\')[1];
                            senderDomain = theUser.Split('\\')[0];

                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>MB: Login:" + senderDomain + "|" + senderAccount;
                            }
                        }
                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>MB: Network Credential userName=" + senderAccount + ", domain=" + senderDomain;
                        }
                        // The credential uses innerPassword (decrypted or taken from the query),
                        // not the masked property.
                        myService.Credentials = new System.Net.NetworkCredential(senderAccount, innerPassword, senderDomain);

                        // The service URL is the configured address plus "/EWS/Exchange.asmx". A
                        // "/1", "/2" or "/3" segment just before "/EWS" is removed and selects the
                        // ServicePointManager settings assigned with it. Those settings are
                        // static, so they hold for all later connections in the application
                        // domain.
                        ExchWebServiceURL = theDomain + "/EWS/Exchange.asmx";

                        if (ExchWebServiceURL.Contains("/1/EWS"))
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>MB: Detected parameter: /1";
                            }
                            ExchWebServiceURL = ExchWebServiceURL.Replace("/1/EWS", "/EWS");
                            ServicePointManager.ServerCertificateValidationCallback = IgnoreCertificateErrors;
                        }
                        else if (ExchWebServiceURL.Contains("/2/EWS"))
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>MB: Detected parameter: /2";
                            }
                            ExchWebServiceURL = ExchWebServiceURL.Replace("/2/EWS", "/EWS");
                            ServicePointManager.ServerCertificateValidationCallback = TrustAllCertificates;
                        }
                        else if (ExchWebServiceURL.Contains("/3/EWS"))
                        {
                            if (trace == true)
                            {
                                DebugLog = DebugLog + "<li>MB: Detected parameter: /3";
                            }
                            ExchWebServiceURL = ExchWebServiceURL.Replace("/3/EWS", "/EWS");
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            ServicePointManager.ServerCertificateValidationCallback = AcceptAnyCertificate;
                        }

                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>MB: Configured Web Service URL:" + ExchWebServiceURL.Replace("/EWS/Exchange.asmx", "");
                        }

                        DateTime minDate = visibleDate.AddDays(-5);
                        DateTime maxDate = visibleDate.AddDays(37);
                        // EvalSuccess records, per attendee, whether the item read succeeded, and
                        // typesFailed becomes true on the first failure. Together they decide
                        // which mailboxes the availability step fills.
                        bool[] EvalSuccess = new bool[attendees.Count];
                        bool typesFailed = false;

                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>MB: End of Initialization, Suppress Body=" + SuppressProps[(int)ToolTipIx.Body] + ", Suppress Attendees=" + SuppressProps[(int)ToolTipIx.Attendees] + ", Suppress Organizer=" + SuppressProps[(int)ToolTipIx.Organizer];
                        }

                        //****************
                        // Full Single Access
                        //****************
                        try
                        {
                            // Item reads are needed only when the tooltip shows body, attendees or
                            // organizer, which free/busy data lacks. With all three suppressed,
                            // only the availability request runs.
                            if (SuppressProps[(int)ToolTipIx.Body] == false || SuppressProps[(int)ToolTipIx.Attendees] == false || SuppressProps[(int)ToolTipIx.Organizer] == false)
                            {
                                if (trace == true)
                                {
                                    DebugLog = DebugLog + "<li>MB: Start Mailboxes full single access.<br>";
                                }
                                
                                string mailboxCacheKey = "";
                                // The category filter is a ';' list. An appointment passes if any
                                // of its categories equals any filter entry exactly.
                                string[] catFilter = theCatFilter.Split(';');

                                for (int i = 0; i < attendees.Count; i++)
                                {
                                    if (trace == true)
                                    {
                                        DebugLog = DebugLog + "<hr><strong>Mailbox: " + attendees[i].SmtpAddress + "</strong>";
                                    }

                                    // The cache key combines title, address and the window's short
                                    // dates, so it changes with the month. Because the application
                                    // cache is shared, parts with the same title share entries.
                                    mailboxCacheKey = "AECalendarAppts" + this.Title + attendees[i].SmtpAddress + minDate.ToShortDateString() + maxDate.ToShortDateString();
                                    EvalSuccess[i] = true;

                                    List<Item> theItems = new List<Item>();
                                    // The service is queried when nothing is cached, when caching
                                    // is off, or when a delete, update or click happened this
                                    // request. Otherwise the cached list is prepared directly.
                                    if (System.Web.HttpContext.Current.Cache[mailboxCacheKey] == null || cacheDuration == 0 || DidDelete == true || DidUpdate == true || DidAppointmentClick == true)
                                    {
                                        // fetch from service
                                        try
                                        {
                                            //******************
                                            // EWS
                                            //******************
                                            currentMethod = "MB: Get User Calendar MB";
                                            
                                            // Autodiscover runs only while no URL has been found
                                            // and the configured address does not start with
                                            // "http". After it succeeds ServiceUrlFound stays
                                            // true, and later mailboxes reuse myService.Url. With
                                            // an "http" address, the configured URL is assigned on
                                            // every pass, because ServiceUrlFound stays false.
                                            if (ServiceUrlFound == false && !theDomain.StartsWith("http")
                                                )
                                            {
                                                if (trace == true) DebugLog = DebugLog + "<li>MB: Autodiscover: " + attendees[i].SmtpAddress; 
                                                ServiceUrlFound = GetAutoDiscoverURL(myService, attendees[i].SmtpAddress);
                                            }
                                            else if (ServiceUrlFound == false)
                                            {
                                                myService.Url = new Uri(ExchWebServiceURL);
                                            }
                                            if (trace == true)
                                            {
                                                DebugLog = DebugLog + "<li>MB: Using Web Service URL: " + myService.Url;
                                            }


                                            // Each attendee's calendar is bound through the
                                            // logged-in account. If that account cannot open it,
                                            // the call throws, which marks the mailbox for the
                                            // availability fallback.
                                            var userCal = CalendarFolder.Bind(myService, new FolderId(WellKnownFolderName.Calendar, new Mailbox(attendees[i].SmtpAddress)));
                                            // CalendarView returns single occurrences of recurring
                                            // series within minDate to maxDate.
                                            var findResults = userCal.FindAppointments(new Microsoft.Exchange.WebServices.Data.CalendarView(minDate, maxDate));

                                            if (trace == true)
                                            {
                                                DebugLog = DebugLog + "<li>MB: Found " + findResults.Count() + " Appointments<br>";
                                            }

                                            // Appointments are checked one by one. x counts those
                                            // kept, and properties are loaded only when it is
                                            // above zero.
                                            if (findResults.Count() > 0)
                                            {
                                                currentMethod = "MB: Add Appointments to Items List";
                                                int x = 0;
                                                foreach (Microsoft.Exchange.WebServices.Data.Appointment appointment in findResults)
                                                {
                                                    string subject = appointment.Subject;
                                                    // " (private)" is appended only to the text given to
                                                    // FilterMatch, so a filter can match or exclude
                                                    // private items by that suffix. The appointment
                                                    // itself is not changed.
                                                    if (appointment.Sensitivity == Sensitivity.Private)
                                                    {
                                                        subject = subject + " (private)";
                                                    }
                                                    // catMatch starts true, so with no category filter
                                                    // every appointment goes on to the subject filter.
                                                    bool catMatch = true;
                                                    if (!String.IsNullOrEmpty(theCatFilter))
                                                    {
                                                        string itemCats = appointment.Categories.ToString();
                                                        if (trace == true)
                                                        {
                                                            DebugLog = DebugLog + "<br>Category=" + itemCats + ":";
                                                        }
                                                        string[] itemCatsArr = itemCats.Split(',');
                                                        for (int a = 0; a < catFilter.Length; a++)
                                                        {
                                                            for (int b = 0; b < itemCatsArr.Length; b++)
                                                            {
                                                                // catMatch holds the result of the last comparison,
                                                                // and both loops stop at the first match. An
                                                                // appointment whose categories match no entry is
                                                                // skipped.
                                                                catMatch = (itemCatsArr[b] == catFilter[a]);
                                                                if (trace == true)
                                                                {
                                                                    DebugLog = DebugLog + itemCatsArr[b] + "|" + catFilter[a] + "|" + catMatch + ";";
                                                                }
                                                                if (catMatch == true) break;
                                                            }
                                                            if (catMatch == true) break;
                                                        }
                                                    }

                                                    // An appointment is kept only if both the category
                                                    // filter and the subject filter pass.
                                                    if (catMatch == true && FilterMatch(subject) == true)
                                                    {
                                                        if (trace == true)
                                                        {
                                                            DebugLog = DebugLog + "..adding";
                                                        }
                                                        theItems.Add(appointment);
                                                        x++;
                                                    }
                                                }
                                            
                                                if (x > 0)
                                                {
                                                    // FindAppointments returns only some properties, so
                                                    // the kept items are loaded again with this set.
                                                    // Body, attendees and organizer are added only when
                                                    // shown, and the start time zone only when tracing.
                                                    PropertySet properties = new PropertySet(
                                                    AppointmentSchema.Start,
                                                    AppointmentSchema.End,
                                                    ItemSchema.Subject,
                                                    AppointmentSchema.Location,
                                                    AppointmentSchema.LegacyFreeBusyStatus,
                                                    AppointmentSchema.IsAllDayEvent,
                                                    AppointmentSchema.IsRecurring,
                                                    ItemSchema.Sensitivity
                                                    );
                                                    if (SuppressProps[(int)ToolTipIx.Body] == false)
                                                    {
                                                        properties.Add(ItemSchema.Body);
                                                    }
                                                    if (SuppressProps[(int)ToolTipIx.Attendees] == false)
                                                    {
                                                        properties.Add(AppointmentSchema.RequiredAttendees);
                                                        properties.Add(AppointmentSchema.OptionalAttendees);
                                                    }
                                                    if (SuppressProps[(int)ToolTipIx.Organizer] == false)
                                                    {
                                                        properties.Add(AppointmentSchema.Organizer);
                                                    }
                                                    if (trace == true)
                                                    {
                                                        properties.Add(AppointmentSchema.StartTimeZone);
                                                    }


                                                    currentMethod = "MB: Load Properties For Appointments Items";

                                                    myService.LoadPropertiesForItems(theItems, properties);

                                                    // PrepareAppointments gets the same arguments after
                                                    // a fresh read as after a cache hit, so both paths
                                                    // treat the list alike.
                                                    PrepareAppointments("MB", theItems, userColors[i], mailboxCacheKey, attendees[i].SmtpAddress);
                                                }
                                            }
                                            
                                            // The filtered list is cached even when empty, with
                                            // absolute expiry after cacheDuration minutes and no
                                            // sliding expiry. With caching off, any old entry is
                                            // removed. The continue below skips the cache read.
                                            if (cacheDuration > 0)
                                            {
                                                currentMethod = "MB: Add Items to Cache " + mailboxCacheKey;
                                                if (trace == true)
                                                {
                                                    DebugLog = DebugLog + "<li>Adding MB appointments to Cache " + mailboxCacheKey + ";count=" + theItems.Count + "<br>";
                                                }
                                                System.Web.HttpContext.Current.Cache.Insert(
                                                    mailboxCacheKey,
                                                    theItems,
                                                    null,
                                                    DateTime.Now.AddMinutes(cacheDuration),
                                                    TimeSpan.Zero);

                                            }
                                            else
                                            {
                                                if (System.Web.HttpContext.Current.Cache[mailboxCacheKey] != null)
                                                {
                                                    currentMethod = "MB: Remove Cache " + mailboxCacheKey;
                                                    if (trace == true)
                                                    {
                                                        DebugLog = DebugLog + "<li>" + currentMethod + "<br>";
                                                    }
                                                    System.Web.HttpContext.Current.Cache.Remove(mailboxCacheKey);
                                                }
                                            }

                                            continue;
                                        }
                                        catch (Exception exc)
                                        {
                                            // A failed read does not stop the loop. The mailbox is
                                            // marked failed so that the availability step covers
                                            // it.
                                            EvalSuccess[i] = false;

                                            if (typesFailed == false)
                                            {
                                                typesFailed = true;
                                            }

                                            if (trace == true)
                                            {
                                                DebugLog = DebugLog + "<li>MB: Calendar is empty or not enough permission for reading: " + users[i] + "|" + currentMethod + "|" + exc.Message + "<br>" + exc.StackTrace;
                                            }
                                            // This continue is needed as well; falling through
                                            // would read the cache for this mailbox.
                                            continue;
                                        }

                                    }
                                        // fetch from cache
                                    theItems = (List<Item>)System.Web.HttpContext.Current.Cache[mailboxCacheKey];
                                    if (trace == true)
                                    {
                                        DebugLog = DebugLog + "<li>fetched MB Appointments from Cache " + mailboxCacheKey + ";count=" + theItems.Count;
                                    }
                                    PrepareAppointments("MB", theItems, userColors[i], mailboxCacheKey, attendees[i].SmtpAddress);
                                }
                                
                                // After the item reads, a two-day sample appointment starting
                                // today is added to the provider's list when Licensed is below 4
                                // or tracing is on.
                                if (Licensed < 4 || trace )
                                {
                                    Telerik.Web.UI.Appointment theApptX = new Telerik.Web.UI.Appointment();

                                    theApptX.Start = DateTime.Today;
                                    theApptX.End = DateTime.Today.AddDays(2);
                                    theApptX.ID = Guid.NewGuid();
                                    theApptX.Subject = "Test Fabrikam Exchange Calendar Web Part";
                                    theApptX.Attributes.Add("Subject", theApptX.Subject);
                                    theApptX.ToolTip = "All Day 1";
                                    theApptX.Attributes.Add("Location", "Meeting Room 203");
                                    theApptX.Attributes.Add("Free Busy Status", "Out of Office");
                                    theApptX.Attributes.Add("Attendees", "Jim Smith");
                                    theApptX.Attributes.Add("Organizer", "John Miller");
                                    theApptX.BorderColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Purple);
                                    theApptX.RecurrenceState = RecurrenceState.NotRecurring;
                                    ((ExchangeSchedulerProvider)this.theScheduler.Provider).TelerikAppList.Add(theApptX);
                                }

                                // In timeline view with tracing on, two sample resources and a
                                // one-hour sample appointment are added.
                                if (trace && theScheduler.SelectedView == SchedulerViewType.TimelineView)
                                {
                                    theScheduler.ResourceTypes.Add(new Telerik.Web.UI.ResourceType("User"));
                                    theScheduler.Resources.Add(new Telerik.Web.UI.Resource("User", "1", "Fred"));
                                    theScheduler.Resources.Add(new Telerik.Web.UI.Resource("User", "2", "Bob"));
                                    Telerik.Web.UI.Appointment theApptY = new Telerik.Web.UI.Appointment();

                                    theApptY.Start = DateTime.Today.AddHours(10);
                                    theApptY.End = DateTime.Today.AddHours(11);
                                    theApptY.ID = Guid.NewGuid();
                                    theApptY.Subject = "Test Fabrikam Exchange Calendar Web Part";
                                    theApptY.Attributes.Add("Subject", theApptY.Subject);
                                    theApptY.ToolTip = "Resource";
                                    theApptY.Attributes.Add("Location", "Meeting Room 203");
                                    theApptY.Attributes.Add("Free Busy Status", "Out of Office");
                                    theApptY.Attributes.Add("Attendees", "Jim Smith");
                                    theApptY.Attributes.Add("Organizer", "John Miller");
                                    theApptY.BorderColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Orange);
                                    theApptY.RecurrenceState = RecurrenceState.NotRecurring;
                                    ((ExchangeSchedulerProvider)this.theScheduler.Provider).TelerikAppList.Add(theApptY);
                                }
                            }
                            
                            
                            // Availability
                            if ((SuppressProps[(int)ToolTipIx.Body] == true && SuppressProps[(int)ToolTipIx.Attendees] == true && SuppressProps[(int)ToolTipIx.Organizer] == true) || typesFailed == true)
                            {
                                currentMethod = "<br>Bulk: Initialize Get Bulk Availability ";
                                AvailabilityOptions myOptions = new AvailabilityOptions();
                                myOptions.MeetingDuration = 30;
                                // Detailed free/busy lets each event carry Details with subject,
                                // location and private flag when the mailbox allows it. Otherwise
                                // Details is null.
                                myOptions.RequestedFreeBusyView = FreeBusyViewType.Detailed;

                                if (trace == true)
                                {
                                    DebugLog = DebugLog + "<li>Bulk: GetUserAvailability: " + visibleDate + "<br>";
                                }

                                // Autodiscover here uses the first attendee's address, under the
                                // same rules as the item read.
                                if (ServiceUrlFound == false && !theDomain.StartsWith("http")
                                    )
                                {
                                    if (trace == true) DebugLog = DebugLog + "<li>Bulk: Autodiscover: " + attendees[0].SmtpAddress;
                                    ServiceUrlFound = GetAutoDiscoverURL(myService, attendees[0].SmtpAddress);
                                }
                                
                                else if (ServiceUrlFound == false)
                                {
                                    myService.Url = new Uri(ExchWebServiceURL);
                                }
                                
                                if (trace == true)
                                {
                                    DebugLog = DebugLog + "<li>Bulk: Using Web Service URL: " + myService.Url;
                                }
                                currentMethod = "Bulk: Get User Availability";
                                // A single request covers all mailboxes for the whole window. It
                                // is sent even when only some mailboxes failed their item read.
                                GetUserAvailabilityResults myResults = myService.GetUserAvailability(attendees, new TimeWindow(minDate, maxDate), AvailabilityData.FreeBusy, myOptions);
                                currentMethod = "Bulk: For each Attendee Availability";
                                // Results come back in the order of the attendees list, so j
                                // indexes attendees, users, userColors and mailboxesFriendlyNames
                                // alike.
                                for (int j = 0; j < myResults.AttendeesAvailability.Count; j++)
                                {

                                    // Mailboxes already read with full items are skipped, so their
                                    // appointments are not added twice.
                                    bool alreadyLoaded = (SuppressProps[(int)ToolTipIx.Body] == false || SuppressProps[(int)ToolTipIx.Attendees] == false || SuppressProps[(int)ToolTipIx.Organizer] == false) && EvalSuccess[j];
                                    if (alreadyLoaded == false)
                                    {
                                        try
                                        {
                                            AttendeeAvailability attAvailability = myResults.AttendeesAvailability[j];

                                            if (trace == true)
                                            {
                                                DebugLog = DebugLog + "<li><br><strong>Availability for " + attendees[j].SmtpAddress + ", " + attAvailability.Result + ", " + attAvailability.CalendarEvents.Count + " Calendar Entries</strong><br>";
                                            }

                                            currentMethod = "Bulk: Success?";
                                            // Only a successful result yields events; a failed
                                            // result goes to the empty-calendar message.
                                            if (attAvailability.Result == ServiceResult.Success)
                                            {
                                                if (attAvailability.CalendarEvents.Count > 0)
                                                {
                                                    currentMethod = "Bulk: Calendar Events  Count > 0";
                                                    foreach (CalendarEvent calendarEntry in attAvailability.CalendarEvents)
                                                    {
                                                        currentMethod = "Bulk: For each Calendar Event of " + attendees[j].SmtpAddress;
                                                        if (trace == true)
                                                        {
                                                            DebugLog = DebugLog + "<hr>";
                                                        }

                                                        // The subject filter applies only when Details
                                                        // exist, so an event without details is always kept.
                                                        // Private subjects get " (private)" appended before
                                                        // matching, as in the item read.
                                                        bool filteredOut = false;
                                                        if (!string.IsNullOrEmpty(_SubjectFilter))
                                                        {
                                                            try
                                                            {
                                                                if (calendarEntry.Details != null)
                                                                {
                                                                    string checkFilter = calendarEntry.Details.Subject;
                                                                    if (calendarEntry.Details.IsPrivate)
                                                                    {
                                                                        checkFilter = checkFilter + " (private)";
                                                                    }

                                                                    filteredOut = !FilterMatch(checkFilter);
                                                                }
                                                            }
                                                            catch (Exception exc)
                                                            {
                                                                if (trace == true)
                                                                {
                                                                    DebugLog = DebugLog + "<li>Can't get subject: (" + exc.Message + ")<br>";
                                                                }
                                                            }
                                                        }

                                                        if (filteredOut == false)
                                                        {
                                                            DateTime calEntryStartTime = calendarEntry.StartTime;

                                                            DateTime calEntryEndTime = calendarEntry.EndTime;
                                                            
                                                            if (trace == true)
                                                            {
                                                                currentMethod = currentMethod + ", Free/busy status";
                                                                DebugLog = DebugLog + "<li>Free/busy status: " + calendarEntry.FreeBusyStatus;
                                                                currentMethod = currentMethod + ", Start time";
                                                                DebugLog = DebugLog + "<li>Start time: " + calendarEntry.StartTime;
                                                                currentMethod = currentMethod + ", End time";
                                                                DebugLog = DebugLog + "<li>End time: " + calendarEntry.EndTime;

                                                                if (calendarEntry.Details != null)
                                                                {
                                                                    currentMethod = currentMethod + ", Subject";
                                                                    DebugLog = DebugLog + "<li>Subject: " + (calendarEntry.Details.IsPrivate ? "Private" : calendarEntry.Details.Subject);
                                                                    currentMethod = currentMethod + ", Location";
                                                                    DebugLog = DebugLog + "<li>Location: " + (calendarEntry.Details.IsPrivate ? "Private" : calendarEntry.Details.Location) + "<br>";
                                                                }
                                                            }

                                                            currentMethod = currentMethod + ", Get Start, End";
                                                            string selMessage = String.Format("{0} from {1} to {2}", calendarEntry.FreeBusyStatus, calendarEntry.StartTime, calendarEntry.EndTime);

                                                            // Each free/busy event becomes a new appointment
                                                            // with a fresh ID and the TelerikApptBorderWidth
                                                            // border, with editing and deleting disabled.
                                                            Telerik.Web.UI.Appointment theAppt = new Telerik.Web.UI.Appointment();
                                                            theAppt.ID = Guid.NewGuid();
                                                            theAppt.BorderWidth = TelerikApptBorderWidth;
                                                            theAppt.AllowEdit = false;
                                                            theAppt.AllowDelete = false;

                                                            theAppt.Start = calendarEntry.StartTime;
                                                            theAppt.End = calendarEntry.EndTime;
                                                            // Events whose start and end fall in the same hour
                                                            // value, 23, 1 or 2, are shifted by +1, -1 or -2
                                                            // hours. An entry from 23:00 to 23:00 the next day
                                                            // becomes midnight to midnight, and 02:00 to 02:30
                                                            // becomes 00:00 to 00:30.
                                                            if (calEntryStartTime.Hour == 23 && calEntryEndTime.Hour == 23)
                                                            {
                                                                theAppt.Start = theAppt.Start.AddHours(1);
                                                                theAppt.End = theAppt.End.AddHours(1);
                                                            }
                                                            else if (calEntryStartTime.Hour == 1 && calEntryEndTime.Hour == 1)
                                                            {
                                                                theAppt.Start = theAppt.Start.AddHours(-1);
                                                                theAppt.End = theAppt.End.AddHours(-1);
                                                            }
                                                            else if (calEntryStartTime.Hour == 2 && calEntryEndTime.Hour == 2)
                                                            {
                                                                theAppt.Start = theAppt.Start.AddHours(-2);
                                                                theAppt.End = theAppt.End.AddHours(-2);
                                                            }

                                                            currentMethod = "Bulk: Get Subject, Location";
                                                        string itemSubject = "";
                                                        string itemSubjectBinding = "";
                                                        string itemLocation = "";

                                                        if (calendarEntry.Details != null)
                                                            {
                                                                
                                                                // Private events show "(private)" instead of their
                                                                // subject. For other events, a recurring flag adds
                                                                // "[[recurring]]" to the displayed text and sets an
                                                                // IsRecurring attribute of "y" or "n". Without
                                                                // Details the event also shows "(private)".
                                                                if (calendarEntry.Details.IsPrivate == true)
                                                                {
                                                                    itemSubject = "(private)";
                                                                    itemSubjectBinding = "(private)";
                                                                }
                                                                else
                                                                {
                                                                    itemSubject = calendarEntry.Details.Subject;
                                                                    itemSubjectBinding = itemSubject;

                                                                    if (calendarEntry.Details.IsRecurring)
                                                                    {
                                                                        if (trace == true)
                                                                        {
                                                                            DebugLog = DebugLog + "<li>Bulk: Is Recurring";
                                                                        }
                                                                        itemSubjectBinding = "[[recurring]]" + itemSubjectBinding;

                                                                        theAppt.Attributes.Add("IsRecurring", "y");
                                                                    }
                                                                    else
                                                                    {
                                                                        theAppt.Attributes.Add("IsRecurring", "n");
                                                                    }
                                                                    itemLocation = calendarEntry.Details.Location;
                                                                    theAppt.Attributes.Add("Location", itemLocation);
                                                                }

                                                                selMessage = selMessage + " (" + calendarEntry.Details.Subject + ") " + itemLocation;
                                                            }
                                                            else
                                                            {
                                                                selMessage += " (Detail not available)";
                                                                itemSubject = "(private)";
                                                                itemSubjectBinding = "(private)";
                                                            }

                                                            currentMethod = "Bulk: Set Background Color";

                                                            theAppt.BorderColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.DarkGray);

                                                            currentMethod = "Bulk: Add Subject";

                                                            // The Subject attribute keeps the plain subject,
                                                            // separate from the displayed text built below.
                                                            theAppt.Attributes.Add("Subject", itemSubject);
                                                            
                                                            // Events that start and end exactly at midnight show
                                                            // no times in their text.
                                                            bool restrictAllDayTimes = theAppt.Start.Hour == 0 && theAppt.Start.Minute == 0 && theAppt.End.Hour == 0 && theAppt.End.Minute == 0;

                                                            // '¦' separates parts of the displayed text: a
                                                            // leading one when line breaks are on, and one
                                                            // before the location. Once the location is
                                                            // appended, itemLocation is cleared, so the tooltip
                                                            // and the location colour loop below see a location
                                                            // only when _SuppressLocation is set.
                                                            if (useLineBreaks)
                                                            {
                                                                itemSubjectBinding = "¦" + itemSubjectBinding;
                                                            }

                                                            if (_SuppressLocation == false && !String.IsNullOrEmpty(itemLocation))
                                                            {
                                                                itemSubjectBinding = itemSubjectBinding + "¦" + itemLocation;
                                                                itemLocation = "";
                                                            }

                                                            if (theScheduler.SelectedView != SchedulerViewType.TimelineView)
                                                            {
                                                                // The text is start time, end time and subject, each
                                                                // time in the culture's short pattern. An event from
                                                                // 9:00 to 10:00 named "Review" reads "9:00 AM 10:00
                                                                // AM Review" in en-US. The timeline view shows no
                                                                // text.
                                                                theAppt.Subject = (restrictAllDayTimes || _SuppressStartTime ? "" : string.Format("{0:t} ", theAppt.Start)) +
                                                                    (restrictAllDayTimes || _SuppressEndTime ? "" : string.Format("{0:t} ", theAppt.End)) +
                                                                         itemSubjectBinding;
                                                            }
                                                            else
                                                            {
                                                                theAppt.Subject = "";
                                                                if (trace == true)
                                                                {
                                                                    DebugLog = DebugLog + "<li>Bulk: Timeline View: Suppress Subject";
                                                                }
                                                            }


                                                            // Left colour coding puts the mailbox colour on the
                                                            // border. Otherwise, with busy colours configured,
                                                            // the status picks a default border colour, which is
                                                            // then replaced by its busyColors entry; a short
                                                            // list or a bad colour keeps the default. With
                                                            // neither option, the border stays dark gray.
                                                            if (colorCodingLeft)
                                                            {
                                                                if (userColors[j] != "")
                                                                {
                                                                    theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml(userColors[j]);
                                                                }
                                                            }
                                                            else if (showBusyInfo == true)
                                                            {
                                                                currentMethod = "Bulk: Show Busy Info";
                                                                switch (calendarEntry.FreeBusyStatus)
                                                                {
                                                                    case LegacyFreeBusyStatus.OOF:
                                                                        theAppt.Attributes.Add("Free Busy Status", "Out of Office");
                                                                        theAppt.BorderColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Purple);
                                                                        try
                                                                        {
                                                                            theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[3]);
                                                                        }
                                                                        catch (Exception exc)
                                                                        {
                                                                            if (trace == true)
                                                                            {
                                                                                DebugLog = DebugLog + "<li>" + this.Context + ": Reading custom \"Out Of Office\" color failed: " + exc.Message;
                                                                            }
                                                                        }
                                                                        break;
                                                                    case LegacyFreeBusyStatus.Busy:
                                                                        theAppt.Attributes.Add("Free Busy Status", "Busy");
                                                                        theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml("#0040D0");
                                                                        try
                                                                        {
                                                                            theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[2]);
                                                                        }
                                                                        catch (Exception exc)
                                                                        {
                                                                            if (trace == true)
                                                                            {
                                                                                DebugLog = DebugLog + "<li>" + this.Context + ": Reading custom \"Busy\" color failed: " + exc.Message;
                                                                            }
                                                                        }
                                                                        break;
                                                                    case LegacyFreeBusyStatus.Tentative:
                                                                        theAppt.Attributes.Add("Free Busy Status", "Tentative");
                                                                        theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml("#50D0D0");
                                                                        try
                                                                        {
                                                                            theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[1]);
                                                                        }
                                                                        catch (Exception exc)
                                                                        {
                                                                            if (trace == true)
                                                                            {
                                                                                DebugLog = DebugLog + "<li>" + this.Context + ": Reading custom \"Tentative\" color failed: " + exc.Message;
                                                                            }
                                                                        }
                                                                        break;
                                                                    case LegacyFreeBusyStatus.Free:
                                                                        theAppt.Attributes.Add("Free Busy Status", "Free");
                                                                        theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml("#555555");
                                                                        try
                                                                        {
                                                                            theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[0]);
                                                                        }
                                                                        catch (Exception exc)
                                                                        {
                                                                            if (trace == true)
                                                                            {
                                                                                DebugLog = DebugLog + "<li>" + this.Context + ": Reading custom \"Free\" color failed: " + exc.Message;
                                                                            }
                                                                        }
                                                                        break;
                                                                    default:
                                                                        theAppt.Attributes.Add("Free Busy Status", "Working elsewhere");
                                                                        theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml("#555555");
                                                                        try
                                                                        {
                                                                            theAppt.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[4]);
                                                                        }
                                                                        catch (Exception exc)
                                                                        {
                                                                            if (trace == true)
                                                                            {
                                                                                DebugLog = DebugLog + "<li>" + this.Context + ": Reading custom \"Working elsewhere\" color failed: " + exc.Message;
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                            }

                                                            currentMethod = "Bulk: Add Tool Tip";

                                                            // The tooltip holds the subject only when popups are
                                                            // off. The location follows after a blank line when
                                                            // subject and location are both present.
                                                            theAppt.ToolTip = "";
                                                            if (tooltipPopup == false)
                                                            {
                                                                theAppt.ToolTip = itemSubject;
                                                            }
                                                            theAppt.ToolTip = theAppt.ToolTip + (String.IsNullOrEmpty(itemLocation) || String.IsNullOrEmpty(itemSubject) ? "" : "\n\n") + itemLocation;

                                                            // The mailbox colour becomes the background unless
                                                            // it is already used for the border. Subject and
                                                            // location colour entries then override it in list
                                                            // order, so the last matching entry wins. An invalid
                                                            // colour there throws and ends this mailbox's
                                                            // remaining events with an error message.
                                                            if (userColors[j] != "" && colorCodingLeft == false)
                                                            {
                                                                try
                                                                {
                                                                    theAppt.BackColor = System.Drawing.ColorTranslator.FromHtml(userColors[j]);
                                                                }
                                                                catch (Exception exc)
                                                                {
                                                                    if (trace == true)
                                                                    {
                                                                        DebugLog = DebugLog + "<li>Bulk: Reading custom \"user\" color failed: " + exc.Message;
                                                                    }
                                                                }
                                                            }
                                                            if (hasSubjColors || hasLocaColors)
                                                            {
                                                                if (!string.IsNullOrEmpty(subjColors) && !string.IsNullOrEmpty(itemSubject))
                                                                {
                                                                    for (int scx = 0; scx < subjectColors.Length; scx++)
                                                                    {
                                                                        if (itemSubject.Contains(subjectColors[scx]) == true)
                                                                        {
                                                                            theAppt.BackColor = System.Drawing.ColorTranslator.FromHtml(subjectColorValues[scx]);
                                                                        }
                                                                    }
                                                                }
                                                                if (!string.IsNullOrEmpty(_LocationColors) && !string.IsNullOrEmpty(itemLocation))
                                                                {
                                                                    for (int scx = 0; scx < locationColors.Length; scx++)
                                                                    {
                                                                        if (itemLocation.Contains(locationColors[scx]) == true)
                                                                        {
                                                                            theAppt.BackColor = System.Drawing.ColorTranslator.FromHtml(locationColorValues[scx]);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            if (trace == true)
                                                            {
                                                                DebugLog = DebugLog + "<li>Bulk: Add Telerik Appointment to Appointments List, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
                                                            }
                                                            currentMethod = "Bulk: Add Telerik Appointment to List";

                                                            // This add is guarded on its own, so one failing
                                                            // appointment does not drop the rest of the mailbox.
                                                            try
                                                            {
                                                                ((ExchangeSchedulerProvider)this.theScheduler.Provider).TelerikAppList.Add(theAppt);
                                                            }
                                                            catch (Exception exc)
                                                            {
                                                                if (trace == true)
                                                                {
                                                                    DebugLog = DebugLog + "<li>Bulk: Add appointment to Telerik List failed: " + exc.Message;
                                                                }
                                                            }
                                                            if (trace == true)
                                                            {
                                                                DebugLog = DebugLog + "<li>" + selMessage + "<br>";
                                                            }

                                                            if (_ExportEnabled)
                                                            {
                                                                // Export items reuse DisplayFormUrl to carry the
                                                                // mailbox address, which the CSV turns into the
                                                                // calendar name.
                                                                SPCalendarItem calExportItem = new SPCalendarItem();
                                                                calExportItem.StartDate = theAppt.Start;
                                                                calExportItem.EndDate = theAppt.End;
                                                                calExportItem.Title = itemSubject;
                                                                calExportItem.Location = itemLocation;
                                                                calExportItem.DisplayFormUrl = attendees[j].SmtpAddress;
                                                                calExportItems.Add(calExportItem);
                                                            }
                                                        }
                                                        else if (trace == true)
                                                        {
                                                            DebugLog = DebugLog + "<br>..Subject not available or no match.";
                                                        }
                                                    }
                                                
                                                }
                                                // For each mailbox with a successful availability
                                                // result, one sample appointment is added when
                                                // Licensed is below 4.
                                                if (Licensed < 4)
                                                {
                                                    Telerik.Web.UI.Appointment theApptZ = new Telerik.Web.UI.Appointment();
                                                    theApptZ.Start = DateTime.Today;
                                                    theApptZ.End = DateTime.Today.AddDays(2);
                                                    theApptZ.ID = Guid.NewGuid();
                                                    theApptZ.Subject = "Test Fabrikam Exchange Calendar Web Part";
                                                    theApptZ.Attributes.Add("Subject", theApptZ.Subject);
                                                    theApptZ.ToolTip = "All Day 1";
                                                    theApptZ.Attributes.Add("Location", "Meeting Room 203");
                                                    theApptZ.Attributes.Add("Free Busy Status", "Out of Office");
                                                    theApptZ.Attributes.Add("Attendees", "Jim Smith");
                                                    theApptZ.Attributes.Add("Organizer", "John Miller");
                                                    theApptZ.BorderColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Purple);
                                                    theApptZ.RecurrenceState = RecurrenceState.NotRecurring;

                                                    ((ExchangeSchedulerProvider)this.theScheduler.Provider).TelerikAppList.Add(theApptZ);

                                                }
                                            }
                                            else
                                            {
                                                // A mailbox whose availability request failed is
                                                // reported only when empty calendars are set to
                                                // show, using its friendly name if it has one.
                                                if (showEmptyCalendars == true)
                                                {
                                                    ErrorMessages = ErrorMessages + (mailboxesFriendlyNames[j] == "" ? users[j] : mailboxesFriendlyNames[j]) + ": No free/busy information available for this calendar.";
                                                }
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            // An error for one mailbox is recorded, and the next
                                            // mailbox is still processed.
                                            ErrorMessages = ErrorMessages + "<br>Error for user:" + users[j] + ", " + currentMethod + " (" + exc.Message + ")<br>";
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // An error outside the per-mailbox handling ends all mailbox loading;
                            // currentMethod shows which step failed.
                            ErrorMessages = ErrorMessages + "<br>Error " + currentMethod + ": " + exc.Message + "<br>";
                        }
                        
                    }

                    // On first load a date filter switches to the day view. A CalendarDate value
                    // selects that exact day and updates the hidden field, while a date from
                    // myField selects the first of its month.
                    if (isFilterDate && !this.Page.IsPostBack)
                    {
                        theScheduler.SelectedView = SchedulerViewType.DayView;
                        if (forceDirection == true)
                        {
                            this.theScheduler.SelectedDate = filterDate;
                            tboxCurDate.Value = filterDate.ToShortDateString();
                        }
                        else
                        {
                            theScheduler.SelectedDate = visibleDate;
                        }
                    }

                    ((Control)theScheduler).DataBind();
                }
                catch (Exception exc)
                {
                    ErrorMessages = ErrorMessages + "Error: " + exc.Message + "<br>";
                }
            }
            else
            {
                // This is an assignment, not an append, so earlier messages are replaced.
                ErrorMessages = "Please configure the Exchange Calendar web part<br>";
            }

            // When ExportClicked is set, every collected item is written as a CSV download. In
            // this method items are collected only on the free/busy path.
            if (ExportClicked)
            {
                try
                {
                    string csvRows = "";
                    foreach (SPCalendarItem calExportItem in calExportItems) {

                        // Each row holds calendar name, start, end, title, location,
                        // WorkSpaceLink, Direction and Description. The separator is deleted from
                        // text values instead of the values being quoted. By position,
                        // WorkSpaceLink and Direction fill the Organizer and Attendees columns.
                        string csvRow = "";
                        string calendarName = calExportItem.DisplayFormUrl;
                        // The calendar name is the mailbox address up to '@'.
                        int pos = calendarName.IndexOf("@");
                        if (pos > 0)
                        {
                            calendarName = calendarName.Substring(0, pos);
                        }
                        csvRow = csvRow + calendarName + _CSVSeparator;
                        csvRow = csvRow + calExportItem.StartDate + _CSVSeparator;
                        csvRow = csvRow + calExportItem.EndDate + _CSVSeparator;
                        csvRow = csvRow + calExportItem.Title.Replace(_CSVSeparator, "") + _CSVSeparator;
                        // A null location leaves an empty field, so the columns stay aligned.
                        if (calExportItem.Location != null)
                        {
                            csvRow = csvRow + calExportItem.Location.Replace(_CSVSeparator, "") +  _CSVSeparator;
                        }
                        else
                        {
                            csvRow = csvRow + _CSVSeparator;
                        }

                        if (calExportItem.WorkSpaceLink != null)
                        {
                            string strWorkSpaceLink = calExportItem.WorkSpaceLink.Replace(_CSVSeparator, "");
                            // "%20" in the workspace link is turned back into spaces.
                            strWorkSpaceLink = strWorkSpaceLink.Replace("%20", " ");
                            csvRow = csvRow + strWorkSpaceLink + _CSVSeparator;
                        }
                        else
                        {
                            csvRow = csvRow + _CSVSeparator;
                        }
                        if (calExportItem.Direction != null)
                        {
                            string strDirection = calExportItem.Direction.Replace(_CSVSeparator, "");
                            // Line breaks in Direction become ", " and the value is quoted. In
                            // Description they become spaces, and if it has both '<' and '>',
                            // anything between them is removed as tags.
                            strDirection = strDirection.Replace(Environment.NewLine, ", ");
                            strDirection = Regex.Replace(strDirection, @"\r\n?|\n", ", ");
                            csvRow = csvRow + "\"" + strDirection + "\"" + _CSVSeparator;
                        }
                        else
                        {
                            csvRow = csvRow + _CSVSeparator;
                        }
                        if (calExportItem.Description != null)
                        {
                            string strDescr = calExportItem.Description.Replace(_CSVSeparator, "");
                            strDescr = strDescr.Replace(Environment.NewLine, " ");
                            strDescr = Regex.Replace(strDescr, @"\r\n?|\n", " ");
                            if (strDescr.Contains("<") && strDescr.Contains(">"))
                            {
                                strDescr = Regex.Replace(strDescr, "<[^>]*>", string.Empty);
                            }
                            csvRow = csvRow + strDescr;
                        }
                       


                        if (trace == true)
                        {
                            DebugLog = DebugLog + "<li>exporting:" + csvRow;
                        }
                        csvRows = csvRows + csvRow + "\r\n";
                    }

                    // Headers and buffered output are cleared so that the response holds only the
                    // CSV file, named Export.csv.
                    this.Context.Response.ClearContent();
                    this.Context.Response.ClearHeaders();
                    this.Context.Response.ContentType = "text/csv";
                    this.Context.Response.AddHeader("content-disposition", "attachment;" + "filename=Export.csv");
                    // Encoding.Unicode writes UTF-16 little-endian. The header line ends with
                    // "\n", while data rows end with "\r\n".
                    this.Context.Response.ContentEncoding = System.Text.Encoding.Unicode;


                    this.Context.Response.Write("Calendar" + _CSVSeparator);
                    this.Context.Response.Write("Start Date" + _CSVSeparator);
                    this.Context.Response.Write("End Date" + _CSVSeparator);
                    this.Context.Response.Write("Title" + _CSVSeparator);
                    this.Context.Response.Write("Location" + _CSVSeparator);
                    this.Context.Response.Write("Organizer" + _CSVSeparator);
                    this.Context.Response.Write("Attendees" + _CSVSeparator);
                    this.Context.Response.Write("Body");
                    this.Context.Response.Write("\n");
                    this.Context.Response.Write(csvRows);
                    
                    // Response.End stops the request by throwing ThreadAbortException. The catch
                    // below sees it and the runtime raises it again, so the page itself is not
                    // rendered.
                    this.Context.Response.End();
                }
                catch (Exception exco)
                {
                    if (trace == true)
                    {
                        DebugLog = DebugLog + "<li>Export Error: " + exco.Message;
                    }
                }
            }

            base.OnPreRender(e);
        }
    
    }

}
