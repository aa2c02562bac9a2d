using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("The Calamari Tentaclie that is the executable shim for the Calamari module")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Software Pty. Ltd.")]
[assembly: AssemblyProduct("Calamari")]
[assembly: AssemblyCopyright("Copyright © Example Software Pty. Ltd. 2014")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("c6b54754-3c34-4772-b4a7-ce6fce6339ff")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("3.13.10" + ".0")]
[assembly: AssemblyFileVersion("3.13.10" + ".0")]
[assembly: AssemblyInformationalVersion("3.13.10"
#if DEBUG
 + "." + "master"
#endif
)]
