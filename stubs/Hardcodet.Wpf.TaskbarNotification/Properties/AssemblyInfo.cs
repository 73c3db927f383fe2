// A stand-in for the tray-icon library that is not served here: it maps the library's XAML
// namespace to the TaskbarIcon of this assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]
