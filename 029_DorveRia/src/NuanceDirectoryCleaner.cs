/*
 * Deletes old files from the Nuance work folder's input and output subfolders on a repeating
 * timer. The constructor creates the work, input and output folders and starts the timer only if
 * the config is present and those folders could be made. Each tick stops the timer, runs one
 * cleanup pass, and restarts it unless Stop has been called. `_timerLock` makes setting the stop
 * flag and the restart exclusive, so a tick that finishes after Stop does not start the timer
 * again.
 */
using Shared;
using System;
using System.IO;
using System.Timers;

namespace DorveRia
{
    public class NuanceDirectoryCleaner
    {
        private readonly ILog _log;
        private Timer _timer;
        private readonly object _timerLock = new object();
        /// <summary>
        /// Set once by Stop and never cleared, so a stopped cleaner stays stopped.
        /// </summary>
        private bool _stopped;
        private readonly NuanceVoiceConfig _config;

        public NuanceDirectoryCleaner(ILog log, NuanceVoiceConfig voiceConfig)
        {
            _log = log;
            _config = voiceConfig;
            SetUpTimer();
        }

        private void SetUpTimer()
        {
            // With no config there is no timer, so no cleanup ever runs for this instance.
            if (_config == null) return;

            if (!EnsureWorkFolder()) return;

            _timer = new Timer();
            // CleanUpInterval is in minutes and is turned into milliseconds here; the default of 2
            // gives 1000 * 60 * 2 = 120000.
            _timer.Interval = 1000 * 60 * _config.CleanUpInterval;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps a slow cleanup pass from overlapping the next tick.
            _timer.Stop();
            CleanUp();
            lock (_timerLock)
            {
                if (!_stopped) _timer.Start();
            }
        }

        private bool EnsureWorkFolder()
        {
            try
            {
                // An empty WorkFolder also gives empty Input and Output paths, and CreateDirectory
                // throws on those; the catch below turns that into false, so no timer is set up.
                if (!Directory.Exists(_config.WorkFolder))
                {
                    Directory.CreateDirectory(_config.WorkFolder);
                }
                if (!Directory.Exists(_config.OutputFolder)) {
                    Directory.CreateDirectory(_config.OutputFolder);
                }
                if (!Directory.Exists(_config.InputFolder))
                {
                    Directory.CreateDirectory(_config.InputFolder);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Could not create working directories for Nuance", ex);
                return false;
            }
        }

        private void CleanFolder(string directory)
        {
            if (Directory.Exists(directory))
            {
                var folder = new DirectoryInfo(directory);
                foreach (var file in folder.GetFiles())
                {
                    try
                    {
                        // With PurgeTimeMinutes = 30, a file last written 45 minutes ago is
                        // deleted and one written 10 minutes ago is kept.
                        if (file.LastWriteTime < DateTime.Now.AddMinutes(-_config.PurgeTimeMinutes))
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The catch is per file, so one file that cannot be deleted does not stop
                        // the rest of the folder from being cleaned.
                        _log.LogException(GetType(), $"Error cleaning up file {file.Name}", ex);
                    }
                }
            }
        }

        private void CleanUp()
        {
            try
            {
                CleanFolder(_config.OutputFolder);
                CleanFolder(_config.InputFolder);
                
            }
            catch (Exception ex)
            {
                // This outer catch covers failures outside the per-file loop, such as GetFiles
                // throwing; the input folder is then skipped if the output folder failed.
                _log.LogException(GetType(), "Error cleaning up nuance workfolder", ex);
            }
        }

        /// <summary>
        /// Works when no timer was ever created; the flag alone still keeps a running tick from
        /// restarting it.
        /// </summary>
        public void Stop()
        {
            lock (_timerLock)
            {
                _stopped = true;
                _timer?.Stop();
            }
        }
    }
}
