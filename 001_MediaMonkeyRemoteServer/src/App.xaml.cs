using System.Windows;
using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Helpers;

namespace MediaMonkey_Remote_Server
{
    /// <summary>
    /// The start: logging is set up before the main window (and its class logger) exists.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LogHelper.Init();
            base.OnStartup(e);
            var window = new MainWindow();
            // The bounds and state the window saved last time.
            var settings = MMRS.Instance.Settings;
            if (!settings.WindowBounds.IsEmpty)
            {
                window.Left = settings.WindowBounds.Left;
                window.Top = settings.WindowBounds.Top;
                window.Width = settings.WindowBounds.Width;
                window.Height = settings.WindowBounds.Height;
            }
            window.WindowState = (WindowState)settings.WindowState;
            window.Show();
        }
    }
}
