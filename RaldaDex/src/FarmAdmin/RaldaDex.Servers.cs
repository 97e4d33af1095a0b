using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using RaldaDex.Log;
using System.Collections.Generic;

namespace RaldaDex.FarmAdmin
{
	public class Servers
	{
		public static int NumberFrontEndServers
		{
			get
			{
				int FrontEndServerCount = 0;
				SPFarm LocalFarm = SPFarm.Local;
				SPServerCollection Servers = LocalFarm.Servers;
				foreach (SPServer FarmServer in Servers)
				{
					// Only servers with the Application or SingleServer role are counted; this
					// filter must stay in step with FrontEndServers.
					if (FarmServer.Role == SPServerRole.Application || FarmServer.Role == SPServerRole.SingleServer)
						FrontEndServerCount++;
				}
				return FrontEndServerCount;
			}
		}
		
		public static List<string> FrontEndServers
		{
			get
			{
				List<string> FrontEndServerNames = new List<string>();
				SPFarm LocalFarm = SPFarm.Local;
				SPServerCollection Servers = LocalFarm.Servers;
				foreach (SPServer FarmServer in Servers)
				{
					// Same role filter as NumberFrontEndServers, so the list length equals that
					// count.
					if (FarmServer.Role == SPServerRole.Application || FarmServer.Role == SPServerRole.SingleServer)
						FrontEndServerNames.Add(FarmServer.Address);
				}
				return FrontEndServerNames;
			}
		}

		public static string EmailServer
		{
			get
			{
				// Reads the outbound mail server from the central administration web application,
				// not from a content web application.
				return ((SPWebApplication)SPAdministrationWebApplication.Local).OutboundMailServiceInstance.Server.Address;
			}
		}

		public static string EmailOutboundAddress
		{
			get
			{
				// The sender address also comes from the central administration web application.
				return ((SPWebApplication)SPAdministrationWebApplication.Local).OutboundMailSenderAddress;
			}
		}
	}
}
