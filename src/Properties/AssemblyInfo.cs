using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("AirParrot 2")]
[assembly: AssemblyProduct("AirParrot 2")]
[assembly: ComVisible(false)]
[assembly: Guid("6f1c2d3e-8a4b-4c7d-9e1f-2a3b4c5d6e7f")]
[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
[assembly: InternalsVisibleTo("AirParrot2.Tests")]
