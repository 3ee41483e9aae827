/*
 * Finds, starts and stops MediaMonkey processes. Process discovery joins Process.GetProcesses with
 * WMI Win32_Process rows by process ID to learn each executable path, then keeps those whose file
 * name matches a fixed list; IsRunning, Launch and Kill all build on it. Launch and Kill poll that
 * check up to 50 times at 100 ms, about five seconds. Discovery also writes a found executable
 * path into the settings when the saved path names no existing file.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    public class MediaMonkey
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only when Process.Start was actually called, not when MediaMonkey was already
        /// running.
        /// </summary>
        public DateTime AttemptedLaunch { get; private set; }

        public bool IsRunning
        {
            get
            {
                // Every read runs the full process and WMI query.
                return FindRunningMediaMonkeyProcesses().Any();
            }
        }

        public string Path
        {
            get
            {
                // The saved setting is kept if it names an existing file; otherwise candidates are
                // tried in order: MediaMonkey.exe and then the non-skinned exe under
                // ProgramFilesX86, then the same two under ProgramFiles.
                var s = MMRS.Instance.Settings.MediaMonkeyPath;
                Func<string, bool> exists = p => !string.IsNullOrEmpty(p) && File.Exists(p);
                var sp = new string[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                };
                var exes = new string[] { @"MediaMonkey.exe", @"MediaMonkey (non-skinned).exe" };
                foreach (var ss in sp)
                {
                    foreach (var exe in exes)
                    {
                        // The check is on the previous value, so when no candidate exists the last
                        // one, ProgramFiles\MediaMonkey\MediaMonkey (non-skinned).exe, is still
                        // returned; Launch checks File.Exists itself.
                        if (!exists(s))
                        {
                            s = System.IO.Path.Combine(ss, "MediaMonkey", exe);
                        }
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Pairs a process with its WMI executable path and command line; CommandLine stays null
        /// for entries from the fallback lookup.
        /// </summary>
        private class MMProcess
        {
            public Process Process { get; set; }
            public string Path { get; set; }
            public string CommandLine { get; set; }
        }

        public bool Launch()
        {
            // An instance that is already running counts as success and nothing new is started.
            if (IsRunning)
            {
                logger.Warn("MM already running.");
                return true;
            }

            var mmPath = Path;
            logger.Debug($"Attempting to start mmPath='{mmPath}', exists='{File.Exists(mmPath)}', parameters='{MMRS.Instance.Settings.MediaMonkeyParameters}'.");
            if (!string.IsNullOrEmpty(mmPath) && File.Exists(mmPath))
            {
                logger.Debug("Starting ...");
                Process.Start(mmPath, MMRS.Instance.Settings.MediaMonkeyParameters);
                AttemptedLaunch = DateTime.Now;
                // Waits up to 50 × 100 ms for the new process to appear, then lets the controller
                // refresh its MediaMonkey status.
                for (var x = 0; x < 50; ++x)
                {
                    Thread.Sleep(100);
                    if (IsRunning)
                    {
                        MMRS.Instance.Controller.CheckMediaMonkeyStatus();
                        return true;
                    }
                }
            }

            // Reached when no usable path was found or no process appeared within the wait.
            logger.Warn("Couldn't start MM!");

            return false;
        }

        IEnumerable<MMProcess> FindRunningMediaMonkeyProcesses()
        {
            var procs = new List<MMProcess>();
            var startupStrings = new string[]
            {
                "mediamonkey", "mediamonkey (non-skinned)", "mediam~1", "mediam~2", "mediam~3", "mediam~4", "mediam~5"
            };

            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var all = searcher.Get())
                {
                    // Inner join on process ID: the WMI ProcessId is an unsigned value cast to
                    // int, and processes present on only one side are dropped.
                    foreach (var each in Process.GetProcesses()
                        .Join(all.Cast<ManagementObject>(),
                            p => p.Id,
                            mo => (int)((uint)mo["ProcessId"]),
                            (p, mo) => new MMProcess
                            {
                                Process = p,
                                Path = (string)mo["ExecutablePath"],
                                CommandLine = (string)mo["CommandLine"],
                            }
                        ))
                    {
                        // WMI may report no executable path for some processes; those are skipped.
                        if (each == null || each.Path == null) continue;

                        try
                        {
                            // Compares the lower-cased file name without extension, so
                            // MediaMonkey.EXE matches; the mediam~N entries cover short 8.3 file
                            // names.
                            if (startupStrings.Any(p => System.IO.Path.GetFileNameWithoutExtension(each.Path).ToLower() == p))
                            {
                                if (!File.Exists(MMRS.Instance.Settings.MediaMonkeyPath))
                                    MMRS.Instance.Settings.MediaMonkeyPath = each.Path;
                                procs.Add(each);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Error checking process.");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // If the fallback also throws, the list keeps whatever the first pass added before
                // its failure.
                logger.Error(ex, "Error getting processes.");
                // fall back to GetProcessesByName to ensure that we at least have something
                try
                {
                    procs = startupStrings
                        .SelectMany(Process.GetProcessesByName)
                        .Select(p => new MMProcess
                        {
                            Process = p,
                            Path = p.MainModule.FileName,
                        })
                        .ToList();
                }
                catch (Exception ex2)
                {
                    logger.Error(ex2, "Error getting processes by fallback method.");
                }
            }
            return procs;
        }

        public bool Kill()
        {
            // Kill exceptions are not caught here; success means no matching process is found
            // within about five seconds.
            foreach (var each in FindRunningMediaMonkeyProcesses())
                each.Process.Kill();
            for (var x = 0; x < 50; ++x)
            {
                Thread.Sleep(100);
                if (!IsRunning)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
