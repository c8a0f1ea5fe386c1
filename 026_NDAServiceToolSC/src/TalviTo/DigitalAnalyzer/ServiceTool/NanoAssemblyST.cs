/*
 * Reads the company, product, title, trademark and description attributes from one assembly, once,
 * in the constructor. It then builds three backslash-separated configuration paths from them. The
 * product path is the base. The service-tool path appends the title and the analyzer path appends
 * the trademark, so the two share one parent. Nothing writes the fields after construction, so
 * every getter returns the values fixed there.
 */
using System.Reflection;
using TalviTo.Utilities;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoAssemblyST
    {
        private string m_ConfigPathDA;
        private string m_ConfigPathST;
        private string m_ConfigPathProd;
        private string m_Trademark;
        private string m_Title;            
        private string m_Description;
        private string m_Product;
        private string m_Company;   

        public NanoAssemblyST()
        {
             // GetEntryAssembly can return null; the executing assembly is then used, so asm is
             // never null here.
             Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); // the tool exe carries the attributes                                               
            m_Company = NanoAssembly.GetCompany(asm);
            m_Product = NanoAssembly.GetProduct(asm);
            m_Title = NanoAssembly.GetTitle(asm);
            m_Trademark = NanoAssembly.GetTrademark(asm);
            m_Description = NanoAssembly.GetDescription(asm);

            // With company C, product P, title T and trademark D this yields Software\C\P, then
            // Software\C\P\T and Software\C\P\D.
            m_ConfigPathProd = string.Format("Software\\{0}\\{1}", m_Company, m_Product);
            m_ConfigPathST = string.Format("{0}\\{1}", m_ConfigPathProd, m_Title);
            m_ConfigPathDA = string.Format("{0}\\{1}", m_ConfigPathProd, m_Trademark);

        }

        public string ConfigPathDA
        {
            get { return m_ConfigPathDA; }
        }

        public string DigitalAnalyzerName
        {
            get { return m_Trademark; }
        }
        public string Title
        {
            get { return m_Title; }
        }
        public string Description
        {
            get { return m_Description; }
        }
        public string Company
        {
            get { return m_Company; }
        }
        public string Product
        {
            get { return m_Product; }
        }
        public string ConfigPathST
        {
            get { return m_ConfigPathST; }
        }
        public string ConfigPathProd
        {
            get { return m_ConfigPathProd; }
        }
    }
}
