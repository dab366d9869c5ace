using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("RISZEDAgent_CYVETO")]
[assembly: AssemblyDescription("RISZED, Karel Vzorek")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("CYVETO")]
[assembly: AssemblyProduct("RISZEDAgent_CYVETO")]
[assembly: AssemblyCopyright("Copyright ©  2009")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("6867a49f-10a2-4ade-8c8f-d697faaccb7d")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("9.0.0.2028")]
[assembly: AssemblyFileVersion("9.0.0.2028")]
