using System;

namespace TalviTo.Utilities {
	public class nCounterVersionInfo {
		private string m_Title;
		private string m_Name;
		private string m_Version;
		private string m_ProductName;
		private string m_CompanyName;
		private string m_CopyRight;

		/// <summary>
		/// A default instance reads back empty strings, not null, from every property.
		/// </summary>
		public nCounterVersionInfo() {
			m_Title = "";
			m_Name = "";
			m_Version = "";
			m_ProductName = "";
			m_CompanyName = "";
			m_CopyRight = "";
		}

		/// <summary>
		/// Arguments are stored as given, null included; Title comes third, after name and version,
		/// unlike the field order.
		/// </summary>
		public nCounterVersionInfo( string strAssemblyName, string strAssemblyVersion, string strTitle, string strProductName, string strCompanyName, string strCopyright  ) {
			m_Name = strAssemblyName;
			m_Version = strAssemblyVersion;
			m_Title = strTitle;
			m_ProductName = strProductName;
			m_CompanyName = strCompanyName;
			m_CopyRight = strCopyright;
		}

		public string Title { get { return m_Title; } set { m_Title = value; } }
		public string Name { get { return m_Name; } set { m_Name = value; } }
		public string Version { get { return m_Version; } set { m_Version = value; } }
		public string ProductName { get { return m_ProductName; } set { m_ProductName = value; } }
		public string CompanyName { get { return m_CompanyName; } set { m_CompanyName = value; } }
		public string CopyRight { get { return m_CopyRight; } set { m_CopyRight = value; } }
	}
}
