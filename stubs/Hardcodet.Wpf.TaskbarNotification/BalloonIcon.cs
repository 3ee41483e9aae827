// Stands in for the tray-icon package (Hardcodet.Wpf.TaskbarNotification), which NuGet doesn't serve here.
namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The icon of a balloon tip. The order matches System.Windows.Forms.ToolTipIcon, so a cast
    /// converts it.
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
