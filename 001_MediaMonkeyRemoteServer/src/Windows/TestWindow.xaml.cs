/*
 * Sends any command to the controller through a separate RequestTranslator and shows the reply.
 * Each request is built as JSON holding the selected command number, the communication version and
 * a fixed 100 under "av". That JSON is deserialized, the JSON in Parameters is laid over it, and
 * the window sets itself as the request's source. Replies arrive either through Send as UTF-8
 * bytes or through the translator's CommandOverride event, and both append to Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Communication.Network;
using MediaMonkey_Remote_Library.Communication.Server;
using MediaMonkey_Remote_Library.Communication.Translators;
using MediaMonkey_Remote_Server_2.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MediaMonkey_Remote_Server.Windows
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window, INotifyPropertyChanged, ISource
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly MMRS _mmrs;
        private readonly RequestTranslator _translator;
        private string _parameters;
        private string _result;
        private Commands _selectedCommand;
        private List<Commands> _commands;

        public string Parameters
        {
            get { return _parameters; }
            set
            {
                if (value == _parameters) return;
                _parameters = value;
                OnPropertyChanged();
            }
        }

        public string Result
        {
            get { return _result; }
            set
            {
                if (value == _result) return;
                _result = value;
                OnPropertyChanged();
            }
        }

        public Commands SelectedCommand
        {
            get { return _selectedCommand; }
            set
            {
                if (value == _selectedCommand) return;
                _selectedCommand = value;
                OnPropertyChanged();
            }
        }

        public List<Commands> Commands
        {
            get { return _commands; }
            set
            {
                if (Equals(value, _commands)) return;
                _commands = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Commands gets every value of the enum, which Enum.GetValues returns sorted by underlying
        /// value. The first value becomes the selection.
        /// </summary>
        public TestWindow()
        {
            _mmrs = MMRS.Instance;
            _translator = new RequestTranslator(_mmrs.Controller);
            _translator.CommandOverride += Translator_CommandOverride;
            InitializeComponent();

            Commands = GetValues<Commands>().ToList();
            SelectedCommand = Commands.First();
        }

        /// <summary>
        /// T must be an enum type; otherwise Enum.GetValues throws.
        /// </summary>
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// Appends the response's string form to Result and marks its request finished.
        /// </summary>
        private void Translator_CommandOverride(JsonNetworkResponse resp)
        {
            Result += resp;
            resp.Request.Finished = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Result is cleared first, so an exception's message replaces any earlier output. A
        /// Parameters string that is not valid JSON, or that cannot be populated into the request,
        /// ends up there as well.
        /// </summary>
        private void SendCommandClicked(object sender, RoutedEventArgs e)
        {
            var def = new JObject();
            def.Add("c", (int)SelectedCommand);
            def.Add("cv", MMRS.CommunicationVersion);
            def.Add("av", 100);
            Result = "";
            try
            {
                var req = NetworkRequest.Deserialize(def.ToString());
                // An empty Parameters sends the command without extra fields.
                if (!string.IsNullOrEmpty(Parameters))
                    JsonConvert.PopulateObject(Parameters, req);

                logger.Debug("Sending test command: " + req);
                req.Source = this;
                _translator.Translate(req);
            }
            catch (Exception ex)
            {
                Result = ex.Message;
            }
        }

        /// <summary>
        /// Appends the decoded text, so several sends for one command are concatenated in order.
        /// </summary>
        public void Send(byte[] bytes)
        {
            Result += Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// This local source reports an empty address.
        /// </summary>
        public string GetIp()
        {
            return "";
        }
    }
}
