/*
 * Reports facts about the assembly that contains this class and about the company behind it, all
 * through static read-only properties with no shared state. Assembly values are read by reflection
 * on every access and never cached. They come from the assembly returned by
 * Assembly.GetExecutingAssembly, which is the one this code is compiled into, not whichever
 * program started the process. Attribute-backed properties fall back to an empty string, and
 * ApplicationVersion combines the AssemblyVersion and FileVersion results into one display string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace RaldaDex.General
{
    /// <summary>
    /// Every member is static, so callers use the type name directly and no instance ever carries
    /// data.
    /// </summary>
    public class CompanyInfo
    {
        /// <summary>
        /// Nombre simple del ensamblado en ejecución
        /// </summary>
        public static string AssemblyIdentifierFull
        {
            get
            {
                // Returns only the simple name, which is the part before the first comma of the
                // display name that AssemblyFullName returns.
                Assembly assemblyName = Assembly.GetExecutingAssembly();
                return assemblyName.GetName().Name;
            }
        }
        public static string AssemblyFullName
        {
            get
            {
                // FullName is the display name, which carries the simple name, version, culture
                // and public key token separated by commas.
                Assembly assemblyName = Assembly.GetExecutingAssembly();
                return assemblyName.FullName;
            }
        }
        public static List<string> AssemblyDependencyFullName
        {
            get
            {
                // A new list is built on each call, so a caller may modify it without affecting
                // later reads. It holds the assemblies referenced in this assembly's metadata, not
                // the assemblies actually loaded at run time.
                List<string> dependenceAssemblies = new List<string>();
                Assembly actual = Assembly.GetExecutingAssembly();
                foreach (AssemblyName referencedAssemblyName in actual.GetReferencedAssemblies())
                {
                    dependenceAssemblies.Add(referencedAssemblyName.FullName);
                }
                return dependenceAssemblies;
            }
        }

        /// <summary>
        /// Nombre completo de ensamblado (Titulo)
        /// </summary>
        public static string AssemblyMetaTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttr = (AssemblyTitleAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(titleAttr.Title))
                    {
                        return titleAttr.Title;
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Descripcion de la meta de la asamblea (Descripcion)
        /// </summary>
        public static string AssemblyMetaDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute descriptionAttr = (AssemblyDescriptionAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(descriptionAttr.Description))
                    {
                        return descriptionAttr.Description;
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Obtener compañia del ensamblado (Compañia)
        /// </summary>
        public static string AssemblyMetaCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCompanyAttribute companyAttr = (AssemblyCompanyAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(companyAttr.Company))
                    {
                        return companyAttr.Company;
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Obtener el tipo de producto (Proyecto)
        /// </summary>
        public static string AssemblyMetaType
        {
            get
            {
                // Reads AssemblyProductAttribute.Product, whatever the property name suggests.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyProductAttribute productAttr = (AssemblyProductAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(productAttr.Product))
                    {
                        return productAttr.Product;
                    }
                }
                return string.Empty;
            }

        }
        /// <summary>
        /// Copyright del ensamblado (Derechos reservados)
        /// </summary>
        public static string AssemblyMetaCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any AssemblyCopyrightAttributes, return an empty string, otherwise, the 
                // copyright text.
                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute copyrightAttr = (AssemblyCopyrightAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(copyrightAttr.Copyright))
                    {
                        return copyrightAttr.Copyright;
                    }
                }
                return string.Empty;
            }

        }
        /// <summary>
        /// Obtener la identificacion de la meta del ensamblado
        /// </summary>
        public static string AssemblyMetaIdentifier
        {
            get
            {
                // Reads AssemblyTrademarkAttribute.Trademark, not an identifier attribute.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTrademarkAttribute trademarkAttr = (AssemblyTrademarkAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(trademarkAttr.Trademark))
                    {
                        return trademarkAttr.Trademark;
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Obtener la version de la asamblea (Version)
        /// </summary>
        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
        public static string FileVersion
        {
            get
            {
                // The file version is a free-form string kept separately from the assembly
                // version, so the two can differ.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyFileVersionAttribute fileAttr = (AssemblyFileVersionAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(fileAttr.Version))
                    {
                        return fileAttr.Version;
                    }
                }
                return string.Empty;
            }
        }
        public static string ApplicationVersion
        {
            get
            {
                char[] splitter = { '.' };
                string[] a = AssemblyVersion.Split(splitter);
                string[] f = FileVersion.Split(splitter);
                return string.Format("v{0}.{1}.{2}", a[0].ToString(), f[0].ToString(), f[1].ToString());
            }
        }
        public static string WebSite
        {
            // This property and the contact properties after it contain no logic of their own.
            // Each returns the Properties.Resources member of the matching name, so their values
            // are changed in the resources rather than in this class.
            get { return Properties.Resources.CompanyWeb; }
        }
        public static string CompanyEmail
        {
            get { return Properties.Resources.CompanyEmail; }
        }
        public static string CompanySupportEmail
        {
            get { return Properties.Resources.CompanySupportEmail; }
        }
        public static string CompanyName
        {
            get { return Properties.Resources.CompanyName; }
        }
        public static string CompanyAddress
        {
            get { return Properties.Resources.CompanyAddress; }
        }
        public static string CompanyCity
        {
            get { return Properties.Resources.CompanyCity; }
        }
        public static string CompanyPhone
        {
            get { return Properties.Resources.CompanyPhone; }
        }   
        public static string CompanyFax
        {
            get { return Properties.Resources.CompanyFax; }
        }   
    }
}
