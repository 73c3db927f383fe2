// A stand-in for the tray-icon library that is not served here: the icon kinds of a balloon tip.
namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The icon shown in a balloon tip.
    /// </summary>
    public enum BalloonIcon
    {
        /// <summary>An information icon.</summary>
        Info,

        /// <summary>An error icon.</summary>
        Error
    }
}
