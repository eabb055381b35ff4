// Stand-in for the IDE platform's interactive WPF shell: XAML names the older tree grid in this assembly too; it is
// forwarded to the one in JetBrains.Platform.Shell.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(JetBrains.UI.Controls.TreeGrid.TreeGridView))]
