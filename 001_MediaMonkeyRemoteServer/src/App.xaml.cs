using System.Windows;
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
            new MainWindow().Show();
        }
    }
}
