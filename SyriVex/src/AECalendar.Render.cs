/*
 * Renders the calendar web part's HTML and prepares its Exchange autodiscover and appointment
 * tooltip settings. RenderContents draws the Telerik scheduler into a string, patches that markup
 * and its CSS, then writes a colour legend, a free/busy legend, the collected scripts and
 * messages, the optional header, footer, custom script and style, and any trace output, in a fixed
 * order. The client scripts are not written where they are built: they are appended to
 * ErrorMessages and written together after the legends. GetSSLRedirectUrl probes the plain-HTTP
 * autodiscover host for an HTTPS redirect. SetToolTipElements fills the label, template and
 * suppression arrays that ApplyToolTipTemplate reads for each property.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net;
using System.IO;
using System.Web;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Security;
using System.Net.Mail;
using Telerik.Web.UI;

namespace SyriVex
{
	public partial class AECalendar : System.Web.UI.WebControls.WebParts.WebPart
	{
		/// <summary>
		/// Writes the whole visible output. EnsureChildControls must run before theScheduler,
		/// lbexport or tboxCurDate are used, because they are created as child controls.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			// A disabled part writes nothing at all, not even the header or footer.
			if (isDisabled) return;
			EnsureChildControls();

			// The tick value is the time elapsed since midnight, used to time the render steps in
			// the trace.
			if (trace) DebugLog += "<li>RenderContents: ViewType=" + theScheduler.SelectedView + ", Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
			// With aeTrace set to "99", only the debug log is shown and the calendar itself is
			// skipped.
			if (aeTrace == "99")
			{
				writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + DebugLog + "</ul>");
				return;
			}

			if (!string.IsNullOrEmpty(wpHeader)) writer.Write(wpHeader);

			// The scheduler is rendered into a private buffer rather than straight to the page, so
			// that its markup can be changed by string replacement before it is written.
			StringWriter sw = new StringWriter();
			HtmlTextWriter shtw = new HtmlTextWriter(sw);
			theScheduler.RenderControl(shtw); // necessary for filling .InnerWriter...
			string ss = shtw.InnerWriter.ToString();
			string recurringIconUrl = "";
			// The recurring icon comes from the SharePoint 15 layouts folder, from the older
			// layouts folder when useImageFolder is set, or otherwise from the web resource
			// embedded in the assembly. The same URL is reused in the popup script below, so both
			// must stay in step.
			if (SPVersion >= 15) recurringIconUrl = "/_layouts/15/images/SyriVex/recurring.gif";
			else if (useImageFolder) recurringIconUrl = "/_layouts/images/SyriVex/recurring.gif";
			else recurringIconUrl = Page.ClientScript.GetWebResourceUrl(GetType(), "SyriVex.Icons.recurring.gif");
			// Expands the [[recurring]] token into the icon and puts the header div on z-index 7
			// so it stays above the appointments.
			ss = ss.Replace("[[recurring]]", "<img src='" + recurringIconUrl + "'>").Replace("<div class=\"rsHeader\">", "<div class=\"rsHeader\" style=\"z-index:7;\">");

			// issue with Chinese character equivalent to "|" 
			ss = ss.Replace("&#166;", "<br>");
			writer.Write(ss);

			if (this.theScheduler.SelectedView == SchedulerViewType.MultiDayView)
			{
				// Patch AllDay Events (Appointments too tall if column is empty, and this is the case at the first display which is by default MultiDayView)
				writer.Write("<style type=\"text/css\"> .rsAllDayTable {border-collapse:separate !important;} </style>");
			}

			// This style block is closed only at the end of the last header rule below, so any
			// rule added in between stays inside it.
			writer.Write("<style type=\"text/css\"> .rsOtherMonth {background-color:#f3f3f3 !important} ");
			writer.Write(".rsDateBox {background-color:#d0d0d0 !important} ");
			writer.Write(".rsHorizontalHeaderTable {width:100% !important} "); // E25
			writer.Write(".rsContentTable {width:100% !important} "); // E26
			// Week and day views get different offsets for the appointment content box than month
			// and multi-day views.
			writer.Write(".rsAptContent {position:absolute !important;" + (this.theScheduler.SelectedView == SchedulerViewType.WeekView || this.theScheduler.SelectedView == SchedulerViewType.DayView ? 
				"right:-1px !important;left:-1px !important;top:0px !important;bottom:7px !important;" : // E21 E24 E24b
				"left: -1px !important; right: -1px !important;top:-4px !important;bottom:1px !important;") + "} "); // E3 E31 E32
			writer.Write(".rsContentTable {width:100% !important} "); // E26
			if (this.rsAptFix && this.theScheduler.SelectedView == SchedulerViewType.MonthView)
			{
				writer.Write(".rsApt {min-width:100% !important} "); // E23
			}
			writer.Write(".rsAptOut {border-left-width:" + freeBusyWidth + "px !important} "); // E22
			// Telerik design change with version 2015.1.407
			if (calendarSkin == CalendarSkinEn.Metro)
			{
				writer.Write(".rsHeader H2 {color:white !important} ");
			}
			writer.Write(".rsHeader H2 {text-transform:none !important;line-height:30px !important} </style>");

			// The legend is built only when some colour mapping exists. User and folder colours
			// take precedence: subject and location colours are listed only when there are no user
			// colours.
			if (this.hasUserColors || this.hasSubjColors || this.hasLocaColors)
			{
				writer.Write("<br>" + legendHeader + "<table class=AEEXlegend cellpadding=0 cellspacing=2><tr>");

				if (this.hasUserColors)
				{
					for (int x = 0; x < this.users.Length; x++)
						if (!string.IsNullOrEmpty(this.users[x]))
						{
							writer.Write("<td style='border:1px solid gray; background-color:" + this.userColors[x] + "'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + (mailboxesFriendlyNames[x] == "" ? users[x] : mailboxesFriendlyNames[x]) + "&nbsp;&nbsp;</td>");
							// Starts a new row after every nbrLegendColumns entries, counted by
							// array index, so skipped empty users still count. With 3 columns the
							// breaks come after x = 2, 5, 8, and with 1 column after every entry.
							if ((x > 0 && (x + 1) % nbrLegendColumns == 0) || nbrLegendColumns == 1) writer.Write("</tr><tr>");
						}

					// The folder loop restarts x at 0, so its row breaks are counted apart from
					// the user entries.
					if (!string.IsNullOrEmpty(publicFolders))
						for (int x = 0; x < this.folders.Length; x++)
						{
							string g = folders[x];
							// Keeps only the last path segment and then turns "~" into "/", for
							// example "Public/Team/Rooms~A" gives "Rooms/A". A "/" at position 0
							// is left in place.
							if (g.LastIndexOf("/") > 0) g = g.Substring(g.LastIndexOf("/") + 1);
							g = g.Replace("~", "/");
							writer.Write("<td style='border:1px solid gray; background-color:" + this.folderColors[x] + "'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + (foldersFriendlyNames[x] == "" ? g : foldersFriendlyNames[x]) + "&nbsp;&nbsp;</td>");
							if ((x > 0 && (x + 1) % nbrLegendColumns == 0) || nbrLegendColumns == 1) writer.Write("</tr><tr>");
						}
				}
				else if (this.hasSubjColors || this.hasLocaColors)
				{
					if (this.hasSubjColors)
					{
						for (int x = 0; x < this.subjectColors.Length; x++)
						{
							// A value starting with "$" names a CSS class rather than a colour,
							// for example "$busy" yields class=busy.
							if (this.subjectColorValues[x].StartsWith("$"))
							{
								writer.Write("<td class=" + this.subjectColorValues[x].Substring(1) + " style='border:1px solid gray'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + this.subjectColors[x] + "&nbsp;&nbsp;</td>");
							}
							else
							{
								writer.Write("<td style='border:1px solid gray; background-color:" + this.subjectColorValues[x] + "'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + this.subjectColors[x] + "&nbsp;&nbsp;</td>");
							}
							if ((x > 0 && (x + 1) % nbrLegendColumns == 0) || nbrLegendColumns == 1) writer.Write("</tr><tr>");
						}
					}

					if (this.hasLocaColors)
					{
						for (int x = 0; x < this.locationColors.Length; x++)
						{
							if (this.locationColorValues[x].StartsWith("$"))
							{
								writer.Write("<td class=" + this.locationColorValues[x].Substring(1) + " style='border:1px solid gray'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + this.locationColorLabels[x] + "&nbsp;&nbsp;</td>");
							}
							else
							{
								writer.Write("<td style='border:1px solid gray; background-color:" + this.locationColorValues[x] + "'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + this.locationColorLabels[x] + "&nbsp;&nbsp;</td>");
							}
							if ((x > 0 && (x + 1) % nbrLegendColumns == 0) || nbrLegendColumns == 1) writer.Write("</tr><tr>");
						}
					}
				}

				// When there is a legend, the export link goes into its last cell. Without a
				// legend it is rendered on its own further down.
				if (ExportEnabled)
				{
					writer.Write("<td align=right>");
					lbexport.RenderControl(writer);
					writer.Write("</td>");
				}

				writer.Write("</tr></table><br>");
			}

			if (showBusyInfo && showFreeBusyLegend)
			{
				int b = 5; // margin-top
				// The 5px gap is dropped when the colour legend above already ends with a <br>.
				if (this.hasUserColors || this.hasSubjColors || this.hasLocaColors) b = 0;
				// freeBusyNames must hold at least five ";"-separated names, matched by index to
				// the five busyColors entries.
				string[] fbl = this.freeBusyNames.Split(';');
				writer.Write("<table class=AEEXfreebusy style='margin-top:" + b + "px' cellpadding=0 cellspacing=2><tr>");
				for (int x = 0; x < 5; x++)
				{
					writer.Write("<td width=14 style='background-color:" + busyColors[x] + "'>&nbsp;</td><td>&nbsp;" + fbl[x] + "&nbsp;&nbsp;</td>");
				}
				writer.Write("</tr></table>");
			}

			if (tooltipPopup)
			{
				// Client-side date text for the popup, day/month/year by default. A second date is
				// added only when the end falls on a different day of the month.
				string s = "var appDate = dat.getDate() + '/' + (dat.getMonth() + 1) + '/' + dat.getFullYear();" + "\n" + 
					"if (dat.getDate() != end.getDate()) appDate += ' - ' + end.getDate() + '/' + (end.getMonth() + 1) + '/' + end.getFullYear();";
				// LCID 1033 is US English, which gets month/day/year instead.
				if (CultureInfo.CurrentUICulture.LCID == 1033) // English
				{
					s = "var appDate = (dat.getMonth() + 1) + '/' + dat.getDate() + '/' + dat.getFullYear();" + "\n" + 
						"if (dat.getDate() != end.getDate()) appDate += ' - ' + (end.getMonth() + 1) + '/' + end.getDate() + '/' + end.getFullYear();";
				}

				string popupFunc = "<script type='text/javascript'>";
				// Defines the scheduler's client click handler, which shows the appointment's
				// date, subject and tooltip text in a SharePoint modal dialog.
				popupFunc += "function OnClientAppointmentClick(sender, eventArgs) {\r\n" + 
					"                            var apt = eventArgs.get_appointment();\r\n" +
					"                            var dat = apt.get_start();\r\n" + 
					"                            var end = apt.get_end();";
				popupFunc += s;
				popupFunc += "   var htmlElement = document.createElement('p');\r\n" + 
					"                            var div = document.createElement('div');\r\n" + 
				"                            var suj = apt.get_subject();\r\n" + 
				"                            var pos = suj.indexOf('¦');\r\n" + 
				"                            if (pos > 0) suj = suj.substring(0, pos);\r\n" + 
				// The appointment's text is shown as text: only the recurring icon and the body's
				// web links stay markup.
				"                            var esc = function (t) { return t.replace(/</g, '&lt;').replace(/&lt;a [^>]*?href=\"(https?:[^\"]*)\"[^>]*>/gi, '<a href=\"$1\">').replace(/&lt;\\/a>/gi, '</a>'); };\r\n" + 
				"                            suj = esc(suj).replace(\"&lt;img src='" + recurringIconUrl + "'>\", \"<img src='" + recurringIconUrl + "'>\");\r\n" + 
				"                            div.innerHTML = appDate + '<hr><h3>' + suj + '</h3>' + esc(apt.get_toolTip()).replace(/\\n/g, '<br />');\r\n" + 
					"                            div.style.padding = '10px';\r\n" + 
					"                            div.className = 'AEPopup';\r\n" + 
				"                            htmlElement.appendChild(div);\r\n" + 
					"                            var options = SP.UI.$create_DialogOptions();\r\n" + 
					"                            options.title = '[Details]';\r\n" + 
					"                            options.html = htmlElement;\r\n" + 
					"                            SP.UI.ModalDialog.showModalDialog(options);\r\n" + 
					"                          }";
				popupFunc += "</script>";

				// "[Details]" is a placeholder in the dialog options, swapped for the configured
				// dialog title.
				popupFunc = popupFunc.Replace("[Details]", tooltipDialogTitle);

				// Appended to ErrorMessages so it is written after the legends, together with the
				// other scripts.
				ErrorMessages += popupFunc;
			} // end of tooltipPopup

			if (pageReload > 0)
			{
				ErrorMessages += "<script type=\"text/javascript\">\n";
				ErrorMessages += "function AEEXpageReload() {\n";
				ErrorMessages += "  u = location.href;";
				ErrorMessages += "  location.href = u;";
				ErrorMessages += "}\n";
				// pageReload is in minutes and is converted to milliseconds, so 5 gives a reload
				// after 300000 ms.
				ErrorMessages += "setTimeout(\"AEEXpageReload();\"," + (pageReload * 60 * 1000) + ");\n";
				ErrorMessages += "</script>\n";
			}

			// include scripts for modal dialog on SP2013
			if (SPVersion >= 15)
			{
				ErrorMessages += "<script type=\"text/javascript\">\n";
				// Loads sp.ui.dialog.js on demand so that SP.UI.ModalDialog exists when the popup
				// handler runs.
				ErrorMessages += "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n";
				ErrorMessages += "</script>\n";
			}

			// license on all elements, except export
			if (LicenseState != "")
			{
				// The notice takes a boxed layout in tile mode and an inline layout otherwise.
				if (isTile) ErrorMessages += "<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.torvatec.example/apps/page.asp?Q=5778' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2023 <a href='http://www.torvatec.example' target=_blank>TORVATEC ENGINEERING AG</a></div>";
				else ErrorMessages += LicenseState + "<br><b><a href='http://www.torvatec.example/apps/page.asp?Q=5778'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2023 <a href='http://www.torvatec.example'>TORVATEC ENGINEERING AG</a>)";
			}

			// Writes the collected messages, scripts and notice in one piece.
			writer.Write(ErrorMessages);

			// This is the export link position when no legend was drawn, so the link is never
			// rendered twice.
			if (this.ExportEnabled && !(this.hasUserColors || this.hasSubjColors || this.hasLocaColors)) lbexport.RenderControl(writer);

			// The current-date box is rendered in every view, after the messages.
			this.tboxCurDate.RenderControl(writer);

			if (!string.IsNullOrEmpty(wpFooter)) writer.Write(wpFooter);

			if (!string.IsNullOrEmpty(javaScript)) writer.Write("<script type='text/javascript'>" + javaScript + "</script>");
			if (!string.IsNullOrEmpty(cssStyle)) writer.Write("<style>" + cssStyle + "</style>");

			if (isSPFx)
			{
				// The ifr query value is JavaScript-encoded before it is placed into the script.
				// On load the script sets the height of the parent page's iframe "AEIF_" + ifr to
				// this part's scrollHeight.
				string ifr = HttpContext.Current.Request.QueryString["ifr"];
				string ispfx = "<script type=\"text/javascript\">\n";
				ispfx += "window.onload=function() {window.parent.document.getElementById('AEIF_" + HttpUtility.JavaScriptStringEncode(ifr) + "').height=document.getElementById('" +
				this.ClientID + "').scrollHeight};\n";
				ispfx += "</script>\n";
				writer.Write(ispfx);
			}

			if (this.trace) writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + DebugLog + "</ul>");
			// The cast assumes the scheduler's provider is an ExchangeSchedulerProvider, and
			// throws InvalidCastException for any other provider.
			if (this.trace) writer.Write("<br><li>ExchangeSchedulerProvider:<br>" +
					((ExchangeSchedulerProvider)theScheduler.Provider).DebugLog);
		}

		/// <summary>
		/// Returns the HTTPS autodiscover URL that the plain-HTTP host redirects to, or null when
		/// there is no redirect, the redirect is not acceptable, or the request fails.
		/// </summary>
		protected string GetSSLRedirectUrl()
		{
			string strSslRedirectUrl = null;

			string strNonSslAutodUrl = "http://autodiscover." + mailDomain + AutodiscoverPath;
			if (trace) DebugLog += "<li>Trying GET redirect URL on non-SSL URL '" + strNonSslAutodUrl + "'";

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strNonSslAutodUrl);
				request.Method = "GET";
				// Use AuthenticationLevel.None for anonymous access.
				request.AuthenticationLevel = AuthenticationLevel.None;
				request.ImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Anonymous;
				// MUST be false to prevent security exceptions in redirect handling.
				request.AllowAutoRedirect = false;
				// MUST be false to disable sending NTLM and Kerberos authentication handshake packets.
				request.PreAuthenticate = false;

				// Because AllowAutoRedirect is false, a 301 or 302 comes back as a response here
				// instead of being followed.
				HttpWebResponse myHttpWebResponse = (HttpWebResponse)request.GetResponse();
				if (myHttpWebResponse.StatusCode == HttpStatusCode.MovedPermanently || myHttpWebResponse.StatusCode == HttpStatusCode.Found)
				{
					// We are being redirected to a different URI.

					// Get the Location header URL that contains the redirect URL.
					string strLocationHdrUrl = myHttpWebResponse.Headers["Location"];

					// We only handle Exchange Autodiscover service HTTPS redirect case.
					bool bIsSslRedirect = false;
					if (!String.IsNullOrEmpty(strLocationHdrUrl))
					{
						UriBuilder locationHdr = new UriBuilder(strLocationHdrUrl);
						// The redirect is accepted only if its scheme is https and its path equals
						// AutodiscoverPath, both compared without regard to case.
						bIsSslRedirect = ((String.Compare(locationHdr.Scheme, "https", true) == 0) &&
											(String.Compare(locationHdr.Path, AutodiscoverPath, true) == 0));
					}

					// Some sanity check: we don't want to autodiscover using a non-https redirect
					// URL and we also don't want to end up in endless redirection loop.
					if (bIsSslRedirect)
					{
						if (trace) DebugLog += "<li>'" + strNonSslAutodUrl + "' returns valid redirect url '" + strLocationHdrUrl + "'";
						strSslRedirectUrl = strLocationHdrUrl;
					}
					else
					{
						if (trace) DebugLog += "<li>'" + strNonSslAutodUrl + "' returns invalid redirect url '" + strLocationHdrUrl + "'";
					}
				}
				else
				{
					if (trace) DebugLog += "<li>'" + strNonSslAutodUrl + "' is not configured for redirection";
				}
			}
			catch (WebException exn)
			{
				// Only WebException is caught; this also covers non-success statuses, which
				// GetResponse raises as exceptions, and the method then returns null.
				if (trace) DebugLog += "<li>Get SSL Redirect Url Error: " + exn.ToString();
			}

			return strSslRedirectUrl;
		}

		/// <summary>
		/// Builds the tooltip text for one property. ix indexes the parallel arrays filled by
		/// SetToolTipElements.
		/// </summary>
		protected string ApplyToolTipTemplate(
			string PropertyText, ToolTipIx ix, string FinalString)
		{
			if (trace) DebugLog += "<br>Apply Tooltip Template:";

			// A suppressed property adds nothing, not even FinalString.
			if (!SuppressProps[(int)ix])
			{
				string cont = ToolTipContTempls[(int)ix].Replace(
					ToolTipPlaceHolders[(int)ix], PropertyText);
				string lbl = ToolTipLabels[(int)ix];
				if (trace) DebugLog += "Content=" + cont + ", Label=" + lbl;
				// FinalString is appended only if the label or the content is non-empty. For
				// example, label "\nWhere:\n", content "Room 1" and FinalString "" give
				// "\nWhere:\nRoom 1".
				return lbl + cont + (lbl == "" && cont == "" ? "" : FinalString);
			}
			else
				return "";
		}

		/// <summary>
		/// Parses ToolTipElements entries of the form label:content and enables each property whose
		/// placeholder appears in the content.
		/// </summary>
		protected void SetToolTipElements()
		{
			// ToolTipElements entries, Format: label:content
			// take the definition whose content contains the placeholder
			int pos = -1;
			string s = "";
			foreach (string toolTipElement in ToolTipElements)
			{
				// Splits at the first colon, so any later colons stay in the content.
				pos = toolTipElement.IndexOf(":");
				// Entries with no colon, or with the colon as the last character, are ignored.
				if ((pos > -1) && (toolTipElement.Length > pos + 1)) // separator found and not in last position
				{
					s = toolTipElement.Substring(pos + 1);
					for (int j = 0; j < (int)ToolTipIx.Count; j++)
					{
						// The placeholder match ignores case. Content that holds two placeholders
						// sets both properties to the same template, and a later entry overwrites
						// an earlier one for the same property.
						if (s.IndexOf(ToolTipPlaceHolders[j],
							StringComparison.CurrentCultureIgnoreCase) > -1)
						{
							SuppressProps[j] = false;
							// The stored label keeps its trailing colon and is framed by line
							// breaks, for example "Where:Room {x}" gives the label "\nWhere:\n".
							if (pos > -1) ToolTipLabels[j] = "\n" +
								toolTipElement.Substring(0, pos + 1) + "\n";
							ToolTipContTempls[j] = s;
						}
					}
				} // end if (pos > -1)
			} // end foreach
		}
	}
}
