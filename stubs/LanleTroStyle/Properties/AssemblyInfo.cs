// Stand-in for the maker's window and dialog library: the default style of LanleTroWindow is in
// Themes/Generic.xaml of this assembly.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
