using System.Reflection;

// The tool's names: NanoAssemblyST builds the configuration key Software\<Company>\<Product>\<Title> from them, whose
// <Product>\<Title> is the path nCounter\ServiceTool in NDAServiceToolConfig.xml's root; MainForm shows the description.
[assembly: AssemblyCompany("TalviTo")]
[assembly: AssemblyProduct("nCounter")]
[assembly: AssemblyTitle("ServiceTool")]
[assembly: AssemblyTrademark("DigitalAnalyzer")]
[assembly: AssemblyCopyright("Copyright © TalviTo")]
[assembly: AssemblyDescription("nCounter Digital Analyzer Service Tool")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
