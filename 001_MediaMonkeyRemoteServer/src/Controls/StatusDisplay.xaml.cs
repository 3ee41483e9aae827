using System;
using System.Windows;

namespace MediaMonkey_Remote_Server.Controls
{
    /// <summary>
    /// One status tile: a title, the text of a status index (0 good, 1 and 2 trouble) and a help
    /// button.
    /// </summary>
    public partial class StatusDisplay
    {
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
            nameof(Status), typeof(int), typeof(StatusDisplay),
            new PropertyMetadata(0, (d, e) => ((StatusDisplay)d).ShowStatus()));

        private static readonly string[] StatusTexts = { "OK", "Warning", "Error" };

        private string _title;

        public event Action<StatusDisplay> HelpRequested;

        /// <summary>
        /// MainWindow.Help_Requested tells the tiles apart by this text.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                TitleText.Text = value;
            }
        }

        public int Status
        {
            get => (int)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public StatusDisplay()
        {
            InitializeComponent();
            ShowStatus();
        }

        private void ShowStatus()
        {
            StatusText.Text = Status >= 0 && Status < StatusTexts.Length ? StatusTexts[Status] : "";
        }

        private void HelpClicked(object sender, RoutedEventArgs e)
        {
            HelpRequested?.Invoke(this);
        }
    }
}
