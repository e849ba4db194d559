using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Project")]
[assembly: AssemblyDescription("Scientific calculator for Windows Phone 8")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyProduct("Project")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: Guid("cea87e5f-9d49-4644-90af-44da7e61676e")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: NeutralResourcesLanguageAttribute("en-US")]
