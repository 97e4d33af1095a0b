/*
 * Feeds a Telerik RadScheduler from an in-memory appointment list and logs each scheduler callback
 * as an HTML list item in a shared text field. The scheduler reads TelerikAppList through
 * GetAppointments exactly as it stands. Delete and Update only append a log entry, Insert does
 * nothing, and the two resource queries return null.
 */
using System;
using System.Collections.Generic;

using Telerik.Web.UI;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint;
using System.Security.Cryptography.X509Certificates;

namespace SyriVex
{
    public class ExchangeSchedulerProvider : SchedulerProviderBase
    {
        public bool trace = false;

        /// <summary>
        /// Grows by one "&lt;li&gt;" item per logged callback, with no closing tags, so it reads as
        /// list items once wrapped in a list element.
        /// </summary>
        public string DebugLog = "";
        public List<Telerik.Web.UI.Appointment> TelerikAppList = new List<Telerik.Web.UI.Appointment>();

        public override void Delete(RadScheduler owner, Telerik.Web.UI.Appointment appointmentToDelete)
        {
            // The difference is the time since local midnight in 100-nanosecond ticks; at 00:00:01
            // it is 10,000,000.
            DebugLog += "<li>ExchangeSchedulerProvider.Delete, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

        }

        public override IEnumerable<Telerik.Web.UI.Appointment> GetAppointments(RadScheduler owner)
        {
            DebugLog += "<li>ExchangeSchedulerProvider.GetAppointments, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

            // Returns the list object itself, so the scheduler shows whatever was added to it
            // before this call.
            return TelerikAppList;
        }

        public override IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner)
        {
            DebugLog += "<li>ExchangeSchedulerProvider called GetResourceTypes()";
            return null;
        }

        public override IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType)
        {
            DebugLog += "<li>ExchangeSchedulerProvider called GetResourcesByType()";
            return null;
        }

        public override void Insert(RadScheduler owner, Telerik.Web.UI.Appointment appointmentToInsert)
        {
        }

        public override void Update(RadScheduler owner, Telerik.Web.UI.Appointment appointmentToUpdate)
        {
            DebugLog += "<li>called ExchangeSchedulerProvider.Update (Appointment), Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
        }

    }
}
