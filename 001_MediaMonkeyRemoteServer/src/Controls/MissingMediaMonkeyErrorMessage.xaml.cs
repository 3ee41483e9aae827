/*
 * Lets the user recover when MediaMonkey can't be reached: hide the message, retry the
 * controller's search, restart MediaMonkey, or re-register its COM server. Restart and
 * registration both use the controller's MediaMonkey object when a controller exists. Registration
 * first settles the executable path in the shared settings, then runs MediaMonkey with
 * registration arguments. The path is stored in the settings so later lookups can use it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Helpers;
using Microsoft.Win32;
using NLog;

namespace MediaMonkey_Remote_Server.Controls
{
	/// <summary>
	/// Interaction logic for MissingMediaMonkeyErrorMessage.
	/// </summary>
	public partial class MissingMediaMonkeyErrorMessage
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public MissingMediaMonkeyErrorMessage()
		{
			InitializeComponent();
		}

		#region Event handlers

		private void CloseClicked(object sender, RoutedEventArgs e)
		{
			// Collapsed hides the control and frees its layout space, but it stays in the tree, so
			// setting Visibility again can bring it back.
			this.Visibility = Visibility.Collapsed;
		}

		private async void RetryClicked(object sender, RoutedEventArgs e)
		{
			await MMRS.Instance.Controller.LookForMediaMonkey();
		}

		private void RestartMmClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				logger.Debug("Getting MM instance.");
				// Falls back to a new MediaMonkey object when no controller exists yet, so a
				// restart still works before the controller is created.
				MediaMonkey_Remote_Library.MediaMonkey.MediaMonkey mm = MMRS.Instance.Controller == null ? new MediaMonkey_Remote_Library.MediaMonkey.MediaMonkey() : MMRS.Instance.Controller.MediaMonkey;
				logger.Debug("Killing.");
				// If Kill or Launch throws, the catch asks the user to restart MediaMonkey
				// manually.
				mm.Kill();
				logger.Debug("Launching.");
				mm.Launch();
			}
			catch (Exception exception)
			{
				logger.Error(exception, "Failed to restart MM.");
				MessageBox.Show("Could not restart MediaMonkey. Please do it manually.", "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void RegisterComClicked(object sender, RoutedEventArgs e)
		{
			logger.Debug("Attempting COM registration.");
			// If MM location isn't settled, try looking for it.
			if (!File.Exists(MMRS.Instance.Settings.MediaMonkeyPath))
			{
				// For example, if that folder is C:\Program Files (x86), this checks C:\Program
				// Files (x86)\MediaMonkey\MediaMonkey (non-skinned).exe.
				string x86Pg = Path.Combine(LocationHelper.ProgramFilesx86, "MediaMonkey", "MediaMonkey (non-skinned).exe");
				logger.Debug("Looking for MM at: " + x86Pg);
				if (File.Exists(x86Pg))
				{
					MMRS.Instance.Settings.MediaMonkeyPath = x86Pg;
				}
			}

			// If MM is still not found, ask the user where it is.
			if (!File.Exists(MMRS.Instance.Settings.MediaMonkeyPath))
			{
				logger.Debug("Couldn't find it, asking user.");
				if (MessageBox.Show("To attempt a COM registration, I need to know where MediaMonkey is installed. Could you please locate it for me?", "Need MediaMonkey location", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					// The result is only logged; the File.Exists check below decides whether to
					// continue.
					bool result = BrowseForMediaMonkey();
					logger.Debug("User answered: " + result);
				}
				else
				{
					logger.Debug("User couldn't help.");
					MessageBox.Show("Sorry, then I can't register the COM component.", "Failure", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
			}
			
			// If it's still not found.
			if (!File.Exists(MMRS.Instance.Settings.MediaMonkeyPath))
			{
				logger.Debug("Still couldn't find it.");
				MessageBox.Show("Couldn't find your MediaMonkey installation.", "Failure", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Looks like we found it, ask the server to register COM server.
			logger.Debug("Found MM, attempting COM registration.");
			try
			{
				MediaMonkey_Remote_Library.MediaMonkey.MediaMonkey mm = MMRS.Instance.Controller == null ? new MediaMonkey_Remote_Library.MediaMonkey.MediaMonkey() : MMRS.Instance.Controller.MediaMonkey;
				// MediaMonkey is stopped before the registration run and relaunched only after the
				// user closes the success message.
				mm.Kill();
				// Process.Start can return null, hence the ?.; Dispose only releases the process
				// handle and doesn't end the process.
				Process.Start(MMRS.Instance.Settings.MediaMonkeyPath, "/elevate /regcomserver")?.Dispose();
				// This blocks the UI thread for one second and doesn't wait for the process to
				// exit, which is why success is reported as probable.
				Thread.Sleep(1000);
				logger.Debug("COM registration successful.");
				MessageBox.Show("COM registration probably successful. I did what I could, now go see if it worked.", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				mm.Launch();
			}
			catch (Exception exception)
			{
				logger.Error(exception, "Failed COM registration.");
				MessageBox.Show("COM registration failed.\n\nError message: " + exception.Message, "Failure", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion

		#region Helper methods

		private bool BrowseForMediaMonkey()
		{
			OpenFileDialog dlg = new OpenFileDialog
			{
				Filter =
					"MediaMonkey.exe|MediaMonkey.exe|MediaMonkey (non-skinned).exe|MediaMonkey (non-skinned).exe",
				InitialDirectory = LocationHelper.ProgramFilesx86
			};

			// ShowDialog returns a nullable bool. Both cancel and null return false and leave the
			// stored path unchanged.
			if (dlg.ShowDialog() != true)
			{
				return false;
			}

			MMRS.Instance.Settings.MediaMonkeyPath = dlg.FileName;
			return true;
		}

		#endregion
	}
}
