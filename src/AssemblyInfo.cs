using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Wildüêó ÈáéÁå™-È´òÂ∫¶‰∏ÄÊ¨°Ê±ÇËß£Âô® ÂÜÖÊ†∏Â£≥")]
[assembly: AssemblyDescription("È´òÂ∫¶‰∏ÄÊ¨°Ê±ÇËß£Âô®ÂÜÖÊ†∏")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("dorroVik__TorlaDex")]
[assembly: AssemblyProduct("WildBoar")]
[assembly: AssemblyCopyright("Copyright ¬© dorroVik__TorlaDex 2025")]
[assembly: AssemblyTrademark("dorroVik__TorlaDex")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("25e5ebf5-2919-43e0-9882-a84f4b99a886")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.17")]
