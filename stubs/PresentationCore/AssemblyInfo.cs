// Stand-in for WPF's PresentationCore: the version the add-ins were compiled against.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]
