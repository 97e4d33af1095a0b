// Plain stand-in for SharePoint's farm administration objects (SharePoint is a host program and
// is not rebuilt). The farm's build version, servers and outbound mail come from the appSettings
// of the application that runs it: SharePoint.BuildVersion, SharePoint.Servers
// ("NAME:Role;..."), SharePoint.OutboundMailServer and SharePoint.OutboundMailSender.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;

namespace Microsoft.SharePoint.Administration
{
    public enum SPServerRole { Invalid, WebFrontEnd, Application, SingleServer }

    public class SPServer
    {
        public SPServer(string address, SPServerRole role)
        {
            Address = address;
            Role = role;
        }

        public string Address { get; private set; }
        public SPServerRole Role { get; private set; }
    }

    public class SPServerCollection : List<SPServer>
    {
    }

    public class SPFarm
    {
        private static readonly SPFarm local = new SPFarm();
        private readonly Hashtable properties = Hashtable.Synchronized(new Hashtable());

        /// <summary>The one farm of this process; its Properties live as long as the process.</summary>
        public static SPFarm Local
        {
            get { return local; }
        }

        public Hashtable Properties
        {
            get { return properties; }
        }

        public Version BuildVersion
        {
            get { return new Version(ConfigurationManager.AppSettings["SharePoint.BuildVersion"] ?? "0.0.0.0"); }
        }

        public SPServerCollection Servers
        {
            get
            {
                SPServerCollection servers = new SPServerCollection();
                foreach (string entry in (ConfigurationManager.AppSettings["SharePoint.Servers"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split(':');
                    servers.Add(new SPServer(parts[0].Trim(), parts.Length > 1 ? (SPServerRole)Enum.Parse(typeof(SPServerRole), parts[1].Trim()) : SPServerRole.Invalid));
                }
                return servers;
            }
        }

        /// <summary>Where SharePoint would save the farm's properties; they are kept in memory.</summary>
        public void Update()
        {
        }
    }

    public class SPOutboundMailServiceInstance
    {
        public SPServer Server { get; internal set; }
    }

    public class SPWebApplication
    {
        public SPOutboundMailServiceInstance OutboundMailServiceInstance
        {
            get
            {
                return new SPOutboundMailServiceInstance { Server = new SPServer(ConfigurationManager.AppSettings["SharePoint.OutboundMailServer"], SPServerRole.Application) };
            }
        }

        public string OutboundMailSenderAddress
        {
            get { return ConfigurationManager.AppSettings["SharePoint.OutboundMailSender"]; }
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        public static SPAdministrationWebApplication Local
        {
            get { return new SPAdministrationWebApplication(); }
        }
    }
}
