using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using RaldaDex.Log;
using System;
using System.Collections;
using System.Collections.Generic;

namespace RaldaDex.FarmAdmin
{
	public class SPVersion
	{
		#region "SharePoint Version"
		
		/// <summary>
		/// Lookup for all known sharepoint products
		/// </summary>
		internal static Hashtable EditionMap;
		private static readonly object EditionMapLock = new object();

		/// <summary>
		/// Built once on first use under a lock, so concurrent first callers neither add twice nor
		/// read a half-filled map. Keys must match the registry values exactly, as case-sensitive
		/// strings.
		/// </summary>
		internal static Hashtable GetEditionMap()
		{
			lock (EditionMapLock)
			{
				if (EditionMap == null)
				{
					EditionMap = new Hashtable();

					// 2010
					EditionMap.Add("2020331662-1525477971-327481334-1385222634", Editions.SharePointFoundation2010);
					EditionMap.Add("2020331662-1525478012-327481334-1385222634", Editions.SearchServerExpress2010);
					EditionMap.Add("2020331662-1525478025-327481334-1385222634", Editions.SharePointServer2010StandardTrial);
					EditionMap.Add("2020331662-1525477842-327481334-1385222634", Editions.SharePointServer2010Standard);
					EditionMap.Add("2020331662-1525477855-327481334-1385222634", Editions.SharePointServer2010EnterpriseTrial);
					EditionMap.Add("2020331662-1525477896-327481334-1385222634", Editions.SharePointServer2010Enterprise);
					EditionMap.Add("2020331662-1525477717-327481334-1385222634", Editions.SearchServer2010Trial);
					EditionMap.Add("2020331662-1525477726-327481334-1385222634", Editions.SearchServer2010);
					EditionMap.Add("2020331662-1525477771-327481334-1385222634", Editions.ProjectServer2010Trial);
					EditionMap.Add("2020331662-1525477588-327481334-1385222634", Editions.ProjectServer2010);
					EditionMap.Add("2020331662-1525477601-327481334-1385222634", Editions.OfficeWebCompanions2010);

					// 2013
					EditionMap.Add("2020370897-1502711049-4104741494-4050413180", Editions.SharePointFoundation2013);
					EditionMap.Add("2020370897-1502710818-4104741494-4050413180", Editions.SharePointServer2013Standard);
					EditionMap.Add("2020370897-1502710807-4104741494-4050413180", Editions.SharePointServer2013StandardTrial);
					EditionMap.Add("2020370897-1502710860-4104741494-4050413180", Editions.SharePointServer2013Enterprise);
					EditionMap.Add("2020370897-1502710703-4104741494-4050413180", Editions.SharePointServer2013EnterpriseTrial);
					EditionMap.Add("2020370897-1502710716-4104741494-4050413180", Editions.ProjectServer2013);
					EditionMap.Add("2020370897-1502710757-4104741494-4050413180", Editions.ProjectServer2013Trial);
					EditionMap.Add("2020370897-1502710578-4104741494-4050413180", Editions.MicrosoftOfficeWebAppsServer2013);
				}
			}
			return EditionMap;
		}

		/// <summary>
		/// a list of the installed products of SharePoint 
		/// </summary>
		public static List<string> GetSharePointProduct()
		{
			List<string> ProductList = new List<string>();
			string RegPath = string.Empty;

			// Each read of ProductVersionLong queries the farm again. Only 2010 and 2013 have a
			// registry path; every other result returns an empty list.
			if (ProductVersionLong == 2010)
			{
				RegPath = @"SOFTWARE\Microsoft\Office\14.0\Registration";
			}
			else if (ProductVersionLong == 2013)
			{
				RegPath = @"SOFTWARE\Microsoft\Office\15.0\Registration";
			}
			else if (ProductVersionLong == 0)
			{
				DiagnosticsLogService.WriteWarning("{0}: could not identify version, current version: {1}", ProductVersionLong.ToString());
				return ProductList;
			}
			else
			{
				DiagnosticsLogService.WriteWarning("{0}: no code defined for this version of sharepoint, current version: {1}", ProductVersionLong.ToString());
				return ProductList;
			}

			try
			{
				// Opened read-only. If the key is missing or unreadable, the outer catch logs it
				// and the list stays empty.
				using (RegistryKey SPRegPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegPath, false))
				{
					foreach (string keyname in SPRegPath.GetValueNames())
					{
						try
						{
							// A value that is not a string becomes null. The Hashtable indexer
							// then throws on the null key, and the inner catch logs that one value
							// and moves on to the next.
							string value = SPRegPath.GetValue(keyname) as string;
							if (GetEditionMap()[value] != null)
							{
								// Stores the enum name, so CheckCompatibility matches on names.
								// Renaming an Editions member breaks detection.
								ProductList.Add(GetEditionMap()[value].ToString());
								DiagnosticsLogService.WriteInfo("{0}: version identified", GetEditionMap()[value].ToString());
							}
							else
							{
								// Unknown values are still returned raw, so callers see every
								// registered product, known or not.
								ProductList.Add(value);
								DiagnosticsLogService.WriteWarning("{0}: version need to be assessed", value);
							}
						}
						catch (Exception ex)
						{
							DiagnosticsLogService.WriteException("{0}: Error when identifying any new version of sharepoint", ex, typeof(SPVersion));
						}
					}
				}
			}
			catch (Exception ex)
			{
				DiagnosticsLogService.WriteException("{0}: Error when identifying any new version of sharepoint", ex, typeof(SPVersion));
			}

			return ProductList;
		}

		public static int ProductVersionLong
		{
			get
			{
				int SharePointVersion = 0;
				SPFarm LocalFarm = SPFarm.Local;
				string BuildVersion = Convert.ToString(LocalFarm.BuildVersion);

				// Only the first two characters of the build count. For example, "15.0.4569.1000"
				// gives "15", which maps to 2013. A build string shorter than two characters would
				// throw here.
				switch (BuildVersion.Substring(0, 2))
				{
					case "11":
						SharePointVersion = 2003;
						break;
					case "12":
						SharePointVersion = 2007;
						break;
					case "14":
						SharePointVersion = 2010;
						break;
					case "15":
						SharePointVersion = 2013;
						break;
					default:
						// Zero means the version is unknown; GetSharePointProduct checks for this
						// value.
						SharePointVersion = 0;
						break;
				}
				return SharePointVersion;
			}
		}

		/// <summary>
		/// Returns the built version as a string
		/// </summary>
		public static string SPBuild
		{
			get
			{
				return Convert.ToString(SPFarm.Local.BuildVersion);
			}
		}

		/// <summary>
		/// Base editions of sharepoint which makes it easier when only a mininum requirement needed
		/// </summary>
		public enum BaseEdition
		{
			/// <summary>
			/// Values rise with capability, from Foundation to Enterprise.
			/// </summary>
			Foundation = 0,
			Standard = 1,
			Enterprise = 2
		}

		/// <summary>
		///  Editions of all sharepoint builds
		/// </summary>
		public enum Editions
		{
			/// <summary>
			/// Members are compared by their ToString names, not by numeric value, so reordering
			/// them is harmless but renaming them is not.
			/// </summary>
			SharePointFoundation2010,
			SearchServerExpress2010,
			SharePointServer2010StandardTrial,
			SharePointServer2010Standard,
			SharePointServer2010EnterpriseTrial,
			SharePointServer2010Enterprise,
			SearchServer2010Trial,
			SearchServer2010,
			ProjectServer2010Trial,
			ProjectServer2010,
			OfficeWebCompanions2010,

			SharePointFoundation2013,
			SharePointServer2013Standard,
			SharePointServer2013StandardTrial,
			SharePointServer2013Enterprise,
			SharePointServer2013EnterpriseTrial,
			ProjectServer2013,
			ProjectServer2013Trial,
			MicrosoftOfficeWebAppsServer2013
		}

		/// <summary>
		/// Check that the version and _baseedition_ are compatible with your deployment
		/// </summary>
		/// <param name="compatibleVersion">The required product version</param>
		/// <param name="minimumRequiredEdition">The minimum required base edition</param>
		/// <returns>returns true when the version matches and an installed edition meets the minimum BaseEdition</returns>
		public static bool CheckCompatibility(
			int compatibleVersion,
			BaseEdition minimumRequiredEdition)
		{
			bool IsCompatible = false;
			// The requested version must equal the detected one exactly; there is no "at least"
			// check for versions.
			if (compatibleVersion == ProductVersionLong)
			{
				DiagnosticsLogService.WriteInfo("{0}: version compatiblity met" + ProductVersionLong, "2010, 2013 or 2016");
			}
			else
			{
				return false;
			}
			
			// Compatible SP versions
			List<string> CurrentInstalled = GetSharePointProduct();
			
			//2010 compatibility
			if (ProductVersionLong == 2010)
			{
				switch (minimumRequiredEdition)
				{
					case BaseEdition.Foundation:
						if (CurrentInstalled.Contains(Editions.SharePointFoundation2010.ToString()))
						{
							DiagnosticsLogService.WriteInfo("Edition Compatibility met", BaseEdition.Foundation.ToString() + ProductVersionLong);
							IsCompatible = true;
						}
						break;
					// Standard is also met by Enterprise editions, and trial editions count as
					// full editions.
					case BaseEdition.Standard:
						if (CurrentInstalled.Contains(Editions.SharePointServer2010Standard.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2010StandardTrial.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2010Enterprise.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2010EnterpriseTrial.ToString()))
						{
							DiagnosticsLogService.WriteInfo("Edition Compatibility met", BaseEdition.Standard.ToString() + ProductVersionLong);
							IsCompatible = true;
						}
						break;
					// Enterprise accepts only the Enterprise edition or its trial.
					case BaseEdition.Enterprise:
						if (CurrentInstalled.Contains(Editions.SharePointServer2010Enterprise.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2010EnterpriseTrial.ToString()))
						{
							DiagnosticsLogService.WriteInfo("Edition Compatibility met", BaseEdition.Enterprise.ToString() + ProductVersionLong);
							IsCompatible = true;
						}
						break;
				}
			}
			//2013 compatibility
			if (ProductVersionLong == 2013)
			{
				switch (minimumRequiredEdition)
				{
					// Foundation is met only by the Foundation product itself; a Server edition
					// alone does not satisfy it.
					case BaseEdition.Foundation:
						if (CurrentInstalled.Contains(Editions.SharePointFoundation2013.ToString()))
						{
							DiagnosticsLogService.WriteInfo("Edition Compatibility met", BaseEdition.Foundation.ToString() + ProductVersionLong);
							IsCompatible = true;
						}
						break;
					// Same rule as for 2010: Standard is also met by Enterprise and by the trials.
					case BaseEdition.Standard:
						if (CurrentInstalled.Contains(Editions.SharePointServer2013Standard.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2013StandardTrial.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2013Enterprise.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2013EnterpriseTrial.ToString()))
						{
							DiagnosticsLogService.WriteInfo("Edition Compatibility met", BaseEdition.Standard.ToString() + ProductVersionLong);
							IsCompatible = true;
						}
						break;
					case BaseEdition.Enterprise:
						if (CurrentInstalled.Contains(Editions.SharePointServer2013Enterprise.ToString()) ||
							CurrentInstalled.Contains(Editions.SharePointServer2013EnterpriseTrial.ToString()))
						{
							DiagnosticsLogService.WriteInfo("Edition Compatibility met", BaseEdition.Enterprise.ToString() + ProductVersionLong);
							IsCompatible = true;
						}
						break;
				}
			}
			
			// Stays false for any version other than 2010 or 2013, and whenever no matching
			// edition is installed.
			return IsCompatible;
		}
		#endregion
	}
}
