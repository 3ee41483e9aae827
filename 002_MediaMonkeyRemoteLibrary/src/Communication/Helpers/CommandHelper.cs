/*
 * Classifies commands for request handling: whether the player must be running, which of a
 * client's four permissions a command needs, and a readable name. The permission choice rests on
 * the numeric ranges of Commands. Commands that break those ranges are matched by explicit cases
 * first.
 */
using System.Text.RegularExpressions;
using MediaMonkey_Remote_Library.Communication.Client;
using MediaMonkey_Remote_Library.Communication.Network;

namespace MediaMonkey_Remote_Library.Communication.Helpers
{
    public static class CommandHelper
    {
        /// <summary>
        /// False for the commands that work without the player.
        /// </summary>
        public static bool NeedsMediaMonkey(Commands cmd)
        {
            // Example: GetVersion returns false from the list. ComputerLock (94) reaches default
            // and returns false as computer control. GetStatus (30) returns true.
            switch (cmd)
            {
                case Commands.GetVersion:
                case Commands.GetServerInfo:
                case Commands.GetMacAddress:
                case Commands.GetConnectionString:
                case Commands.GetPermissions:
                case Commands.UpdateClientInfo:
                case Commands.AnswerServerCommand:
                case Commands.StartMediaMonkey:
                case Commands.KillMediaMonkey:
                case Commands.LaunchUpdate:
                case Commands.SetSleepTimer:
                case Commands.SystemVolume:
                    return false;
                default:
                    return !IsComputerControl(cmd);
            }
        }

        /// <summary>
        /// Whether the client holds the permission that the command needs.
        /// </summary>
        public static bool CanExecute(RemoteClient client, NetworkRequest req)
        {
            var permissions = client.Permissions;
            // These cases must come before the range tests, which would give them another
            // permission. SavePlaylist (24) would get Control. SetRating (64) and AddToPlaylist
            // (63) would get Read. StartMediaMonkey to SetSleepTimer (80 to 83) would get Read.
            switch (req.Command)
            {
                case Commands.SetRating:
                case Commands.SavePlaylist:
                case Commands.AddToPlaylist:
                    return permissions.Library;
                case Commands.StartMediaMonkey:
                case Commands.KillMediaMonkey:
                case Commands.LaunchUpdate:
                    return permissions.Computer;
                case Commands.SetSleepTimer:
                    return permissions.Control;
            }

            if (IsComputerControl(req.Command))
            {
                return permissions.Computer;
            }
            // Everything below 30 is playback or now-playing control, e.g. MMVolume (13) or MoveTo
            // (20).
            if (req.Command < Commands.GetStatus)
            {
                return permissions.Control;
            }
            if (req.Command >= Commands.PlayLibraryNode && req.Command <= Commands.AddParentStartPlayingThis)
            {
                return permissions.Control;
            }
            // Whatever is left, such as GetStatus (30) or GetLibraryContents (61), only reads.
            return permissions.Read;
        }

        /// <summary>
        /// The words of the command's name, e.g. "Computer Shut Down".
        /// </summary>
        public static string GetFriendlyName(Commands cmd)
        {
            // Inserts a space before each capital that follows a lowercase letter. A capital after
            // a capital stays joined, so ToggleAutoDJ gives "Toggle Auto DJ" and MMVolume stays
            // "MMVolume".
            return Regex.Replace(cmd.ToString(), "(?<=[a-z])([A-Z])", " $1");
        }

        private static bool IsComputerControl(Commands cmd)
        {
            return cmd >= Commands.ComputerHibernate && cmd <= Commands.ComputerRestart;
        }
    }
}
