// Stands in for the tray-icon package (Hardcodet.Wpf.TaskbarNotification), which NuGet doesn't serve here.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// A tray icon declared in XAML. The element itself draws nothing; a Windows Forms NotifyIcon
    /// does the work. It is shown while Visibility is Visible.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty LeftClickCommandProperty =
            DependencyProperty.Register(nameof(LeftClickCommand), typeof(ICommand), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon _icon;
        private readonly DispatcherTimer _toolTipTimer;
        private System.Windows.Controls.ToolTip _toolTip;

        /// <summary>
        /// Run on a left click. A routed command starts from this element, so a CommandBinding
        /// on the window holding it handles it even when the window has no focus.
        /// </summary>
        public ICommand LeftClickCommand
        {
            get => (ICommand)GetValue(LeftClickCommandProperty);
            set => SetValue(LeftClickCommandProperty, value);
        }

        public TaskbarIcon()
        {
            _icon = new Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Visible = true };
            _icon.MouseClick += OnMouseClick;
            _icon.MouseMove += OnMouseMove;
            _toolTipTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            _toolTipTimer.Tick += (s, e) =>
            {
                _toolTipTimer.Stop();
                if (_toolTip != null) _toolTip.IsOpen = false;
            };
        }

        public void ShowBalloonTip(string title, string text, BalloonIcon icon)
        {
            _icon.ShowBalloonTip(5000, title, text, (Forms.ToolTipIcon)icon);
        }

        public void Dispose()
        {
            _toolTipTimer.Stop();
            _icon.Visible = false;
            _icon.Dispose();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
                _icon.Visible = (Visibility)e.NewValue == Visibility.Visible;
            else if (e.Property == ToolTipProperty)
            {
                // A text tooltip becomes the icon's own text (Windows allows 63 characters); any
                // other tooltip is shown as a WPF tooltip while the mouse moves over the icon.
                var text = e.NewValue as string ?? "";
                _icon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
                _toolTip = null;
            }
        }

        private void OnMouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                var command = LeftClickCommand;
                if (command is RoutedCommand routed)
                {
                    if (routed.CanExecute(null, this)) routed.Execute(null, this);
                }
                else if (command != null && command.CanExecute(null))
                    command.Execute(null);
            }
            else if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                // Without the foreground the menu would not close on a click elsewhere.
                if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                    SetForegroundWindow(source.Handle);
            }
        }

        private void OnMouseMove(object sender, Forms.MouseEventArgs e)
        {
            if (ToolTip == null || ToolTip is string)
                return;

            if (_toolTip == null)
                _toolTip = ToolTip as System.Windows.Controls.ToolTip ?? new System.Windows.Controls.ToolTip { Content = ToolTip };
            _toolTip.Placement = PlacementMode.Mouse;
            _toolTip.IsOpen = true;
            // Closed a few seconds after the mouse last moved over the icon.
            _toolTipTimer.Stop();
            _toolTipTimer.Start();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
