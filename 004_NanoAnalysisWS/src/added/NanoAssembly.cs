using System;
using System.Reflection;

namespace TalviTo.Utilities
{
    // Reads the assembly attributes (company, product, title) that name the program in the registry and logs.
    public static class NanoAssembly
    {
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
    }
}
