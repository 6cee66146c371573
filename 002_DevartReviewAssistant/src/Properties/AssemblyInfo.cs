/*
 * The tests (tests/ViewModelTests.cs) call the view models' internal rules directly.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ReviewAssistant.Tests")]

// View.ImageButton's default style is in Themes/Generic.xaml of this assembly.
[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]
