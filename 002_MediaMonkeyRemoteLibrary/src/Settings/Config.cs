using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using MediaMonkey_Remote_Library.Communication.Client;
using Newtonsoft.Json;
using NLog;

namespace MediaMonkey_Remote_Library.Settings
{
    /// <summary>
    /// The settings, kept as JSON in the data folder and saved whenever a value changes. No member
    /// may name a WPF type: the library also runs where there is no WPF.
    /// </summary>
    public class Config
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private bool _loaded;
        private int _port = 12511;
        private string _serverName = Environment.MachineName;
        private string _mediaMonkeyPath;
        private string _mediaMonkeyParameters = "";
        private bool _sendArt = true;
        private bool _compressArt = true;
        private bool _sendFolderData = true;
        private string _uniqueId;
        private Rectangle _windowBounds;
        private int _windowState;
        private bool _hasExperiencedAccessViolationException;
        private MediaMonkeyNotRunningAction _mediaMonkeyNotRunningAction = MediaMonkeyNotRunningAction.ShowOptions;
        private string _updateUrl = "http://updates.example/mmremote.xml";

        private static string FilePath => Paths.DataFile("settings.json");

        public int Port { get => _port; set => Set(ref _port, value); }
        public string ServerName { get => _serverName; set => Set(ref _serverName, value); }
        public string MediaMonkeyPath { get => _mediaMonkeyPath; set => Set(ref _mediaMonkeyPath, value); }
        public string MediaMonkeyParameters { get => _mediaMonkeyParameters; set => Set(ref _mediaMonkeyParameters, value); }
        public bool SendArt { get => _sendArt; set => Set(ref _sendArt, value); }
        public bool CompressArt { get => _compressArt; set => Set(ref _compressArt, value); }
        public bool SendFolderData { get => _sendFolderData; set => Set(ref _sendFolderData, value); }
        public string UniqueId { get => _uniqueId; set => Set(ref _uniqueId, value); }
        public Rectangle WindowBounds { get => _windowBounds; set => Set(ref _windowBounds, value); }

        /// <summary>
        /// The main window's WindowState as a number.
        /// </summary>
        public int WindowState { get => _windowState; set => Set(ref _windowState, value); }

        public bool HasExperiencedAccessViolationException { get => _hasExperiencedAccessViolationException; set => Set(ref _hasExperiencedAccessViolationException, value); }
        public MediaMonkeyNotRunningAction MediaMonkeyNotRunningAction { get => _mediaMonkeyNotRunningAction; set => Set(ref _mediaMonkeyNotRunningAction, value); }

        /// <summary>
        /// The update file: XML with the offered version and the installer's address.
        /// </summary>
        public string UpdateUrl { get => _updateUrl; set => Set(ref _updateUrl, value); }

        /// <summary>
        /// The permissions of the clients.
        /// </summary>
        public Permissions Permissions { get; set; } = new Permissions();

        /// <summary>
        /// Reads the settings file; a missing or unreadable one gives the defaults. The unique ID
        /// is made once and kept.
        /// </summary>
        public static Config Load()
        {
            var config = new Config();
            try
            {
                if (File.Exists(FilePath))
                {
                    JsonConvert.PopulateObject(File.ReadAllText(FilePath), config);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Couldn't read the settings; using the defaults.");
            }
            config._loaded = true;
            if (string.IsNullOrEmpty(config.UniqueId))
            {
                config.UniqueId = Guid.NewGuid().ToString();
            }
            return config;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            if (!_loaded) return;
            try
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception e)
            {
                logger.Error(e, "Couldn't save the setting " + name + ".");
            }
        }
    }
}
