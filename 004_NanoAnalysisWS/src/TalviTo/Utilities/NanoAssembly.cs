using System;
using System.Reflection;

namespace TalviTo.Utilities
{
    // Reads the assembly attributes (company, product, title) that name the program in the registry and logs.
    public static class NanoAssembly
    {
        /// <summary>
        /// Each getter returns an empty string, never null, when the assembly lacks the attribute,
        /// so callers can format the result directly.
        /// </summary>
        public static string GetCompany(Assembly assy)
        {
            AssemblyCompanyAttribute a = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assy, typeof(AssemblyCompanyAttribute));
            return a == null ? string.Empty : a.Company;
        }

        public static string GetProduct(Assembly assy)
        {
            AssemblyProductAttribute a = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assy, typeof(AssemblyProductAttribute));
            return a == null ? string.Empty : a.Product;
        }

        public static string GetTitle(Assembly assy)
        {
            AssemblyTitleAttribute a = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assy, typeof(AssemblyTitleAttribute));
            return a == null ? string.Empty : a.Title;
        }

        public static string GetTrademark(Assembly assy)
        {
            AssemblyTrademarkAttribute a = (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(assy, typeof(AssemblyTrademarkAttribute));
            return a == null ? string.Empty : a.Trademark;
        }

        public static string GetDescription(Assembly assy)
        {
            AssemblyDescriptionAttribute a = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assy, typeof(AssemblyDescriptionAttribute));
            return a == null ? string.Empty : a.Description;
        }

        public static string GetFileVersion(Assembly assy)
        {
            AssemblyFileVersionAttribute a = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(assy, typeof(AssemblyFileVersionAttribute));
            return a == null ? assy.GetName().Version.ToString() : a.Version;
        }
    }
}
