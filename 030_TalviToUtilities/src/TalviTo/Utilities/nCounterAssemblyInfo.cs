using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace TalviTo.Utilities {
	public class nCounterAssemblyInfo {
		private string m_Error;

		public nCounterAssemblyInfo() {
			m_Error = "";
		}

		public string Error { get { return m_Error; } }

		public nCounterVersionInfo GetAssemblyInfo( Assembly theAssembly ) {
			if (theAssembly == null) {
				m_Error = string.Format("Invalid assembly");
				return null;
			}
			
			try {
				AssemblyName assemblyName = theAssembly.GetName();
				AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)Attribute
													.GetCustomAttribute( theAssembly, typeof(AssemblyTitleAttribute) );
				AssemblyCompanyAttribute assemblyCompany = (AssemblyCompanyAttribute)Attribute
													.GetCustomAttribute( theAssembly, typeof(AssemblyCompanyAttribute) );
				AssemblyProductAttribute assemblyProduct = (AssemblyProductAttribute)Attribute
													.GetCustomAttribute( theAssembly, typeof(AssemblyProductAttribute) );
				AssemblyCopyrightAttribute assemblyCopyright = (AssemblyCopyrightAttribute)Attribute
													.GetCustomAttribute( theAssembly, typeof(AssemblyCopyrightAttribute) );
				
				nCounterVersionInfo versionInfo = new nCounterVersionInfo( assemblyName.Name,
																		   assemblyName.Version.ToString(),
																		   assemblyTitle.Title,
																		   assemblyProduct.Product,
																		   assemblyCompany.Company,
																		   assemblyCopyright.Copyright );
				return versionInfo;
			}
			catch (Exception e) {
				m_Error = string.Format("{0}", e.Message);
				return null;
			}
		}

		public SortedList GetAssemblyReferencesInfo( Assembly theAssembly ) {
			if (theAssembly == null) {
				m_Error = string.Format("Invalid assembly");
				return null;
			}

			AssemblyTitleAttribute assemblyTitle = null;
			AssemblyCompanyAttribute assemblyCompany = null;
			AssemblyProductAttribute assemblyProduct = null;
			AssemblyCopyrightAttribute assemblyCopyright = null;
			string key, fullName, name, ver, refName, refVer;
			SortedList versionsInfo = new SortedList();

			try {
				AssemblyName assemblyName = theAssembly.GetName();

				// clr version
				versionsInfo.Add( "CLR", new nCounterVersionInfo( "CLR", theAssembly.ImageRuntimeVersion, "", "", "", "" ) );

				if (!versionsInfo.ContainsKey( assemblyName.Name )) {
					name = assemblyName.Name;
					ver  = assemblyName.Version.ToString();
					assemblyTitle = (AssemblyTitleAttribute)Attribute
											.GetCustomAttribute( theAssembly, typeof(AssemblyTitleAttribute) );
					assemblyCompany = (AssemblyCompanyAttribute)Attribute
												.GetCustomAttribute( theAssembly, typeof(AssemblyCompanyAttribute) );
					assemblyProduct = (AssemblyProductAttribute)Attribute
												.GetCustomAttribute( theAssembly, typeof(AssemblyProductAttribute) );
					assemblyCopyright = (AssemblyCopyrightAttribute)Attribute
												.GetCustomAttribute( theAssembly, typeof(AssemblyCopyrightAttribute) );
					versionsInfo.Add( assemblyName.Name, new nCounterVersionInfo( name, 
																				  ver,
																				  assemblyTitle.Title,
																				  assemblyProduct.Product,
																				  assemblyCompany.Company,
																				  assemblyCopyright.Copyright ) );
				}

				AssemblyName[] referencedAssemblies = theAssembly.GetReferencedAssemblies();
				foreach (AssemblyName reference in referencedAssemblies) {
					name = reference.Name;
					ver  = reference.Version.ToString();
					if (name.IndexOf( "System", 0 ) == -1) {
						key = string.Format("{0}::{1}", assemblyName.Name, name);
						if (!versionsInfo.ContainsKey( key )) {
							versionsInfo.Add( key, new nCounterVersionInfo( key, ver, "", "", "", "" ) );

							Assembly refAssembly;
							try { refAssembly = Assembly.Load(reference.ToString()); }
							catch (FileNotFoundException) { continue; } // a framework assembly this runtime lacks (Mono has no WPF): listed without its references
							AssemblyName[] referencedByRefAssemblies = refAssembly.GetReferencedAssemblies();
							foreach (AssemblyName reference2 in referencedByRefAssemblies) {
								refName = reference2.Name;
								refVer  = reference2.Version.ToString();
								if (refName.IndexOf( "System", 0 ) == -1) {
									fullName = string.Format("{0}::{1}", key, refName);
									if (!versionsInfo.ContainsKey( fullName )) {
										versionsInfo.Add( fullName, new nCounterVersionInfo( fullName, refVer, "", "", "", "" ) );
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e) {
				m_Error = string.Format("{0}", e.Message);
				return null;
			}

			return versionsInfo;
		}

		public bool SaveVersionInfo( Assembly theAssembly, string strFileName ) {
			if (theAssembly == null) {
				m_Error = string.Format("Invalid assembly");
				return false;
			}
			
			if (String.IsNullOrEmpty( strFileName )) {
				m_Error = string.Format("Invalid file name");
				return false;
			}

			if (File.Exists( strFileName )) {
				m_Error = string.Format("File {0} already exists", strFileName);
				return false;
			}
			
			try {
				SortedList versionsInfo = this.GetAssemblyReferencesInfo( theAssembly );

				if (versionsInfo == null) {
					m_Error = string.Format("No references information found");
					return false;
				}
				
				// save version info
				using (StreamWriter sw = new StreamWriter( strFileName )) {
					string name, ver;
					sw.WriteLine(string.Format("Assembly,Version"));
					foreach (nCounterVersionInfo versionInfo in versionsInfo.Values) {
						name = versionInfo.Name;
						ver  = versionInfo.Version;
						sw.WriteLine(string.Format("{0},{1}", name, ver) );
					}
				}
			}
			catch (Exception e) {
				m_Error = string.Format("{0}", e.Message);
				return false;
			}
			
			return true;
		}

	}
}
