using System.Windows.Markup;

// Saved workflows name the activities' assembly as EvnoLiaActivities; the activities build into TalviTo.dll.
// Each XAML namespace a saved workflow uses maps to its CLR namespace here, so those workflows load
// (ActivityXamlServices, the designer) and new saves keep the same names that 022 and ScriptDocumentor read.
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities;assembly=EvnoLiaActivities", "EvnoLiaActivities")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.Base;assembly=EvnoLiaActivities", "EvnoLiaActivities.Base")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.Cavro;assembly=EvnoLiaActivities", "EvnoLiaActivities.Cavro")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.Fluidic;assembly=EvnoLiaActivities", "EvnoLiaActivities.Fluidic")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.General;assembly=EvnoLiaActivities", "EvnoLiaActivities.General")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.Imaging;assembly=EvnoLiaActivities", "EvnoLiaActivities.Imaging")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.Motor;assembly=EvnoLiaActivities", "EvnoLiaActivities.Motor")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.SystemActivities;assembly=EvnoLiaActivities", "EvnoLiaActivities.SystemActivities")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.Thermal;assembly=EvnoLiaActivities", "EvnoLiaActivities.Thermal")]
[assembly: XmlnsDefinition("clr-namespace:EvnoLiaActivities.Valco;assembly=EvnoLiaActivities", "EvnoLiaActivities.Valco")]
