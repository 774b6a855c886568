/*
 * Creates the Nuance work, output and input folders. It then runs a System.Timers.Timer that
 * deletes old files from the output and input folders. Each tick stops the timer, cleans up and
 * restarts it, so cleanups never overlap. Stop and the tick share a lock and the _stopped flag, so
 * the timer does not restart after Stop. If the config is null or the folders cannot be created,
 * no timer is made and Stop does nothing.
 */
using Shared;
using System;
using System.IO;
using System.Timers;

namespace ReaderWin.Nuance
{
    internal class NuanceDirectoryCleaner
    {
        #region Members

        private Timer _timer;
        private readonly object _timerLock = new object();
        private bool _stopped;
        private readonly NuanceVoiceConfig _config;
        private readonly ILog _log;

        #endregion Members

        #region Constructors

        public NuanceDirectoryCleaner(ILog log, NuanceVoiceConfig voiceConfig)
        {
            _log = log;
            _config = voiceConfig;
            SetUpTimer();
        }

        #endregion Constructors

        private void SetUpTimer()
        {
            if (_config == null)
            {
                return;
            }

            if (!EnsureWorkFolder())
            {
                return;
            }

            _timer = new Timer();
            // CleanUpInterval is in minutes. For example, 5 gives 300000 ms between the end of one
            // cleanup and the start of the next.
            _timer.Interval = 60000 * _config.CleanUpInterval;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread. Stopping first means a slow cleanup cannot let
            // another tick start in parallel.
            _timer.Stop();
            CleanUp();
            lock (_timerLock)
            {
                // This is checked under the lock, so a Stop that happens during CleanUp is not
                // undone by the restart.
                if (!_stopped) _timer.Start();
            }
        }

        private bool EnsureWorkFolder()
        {
            try
            {
                if (!Directory.Exists(_config.WorkFolder))
                {
                    Directory.CreateDirectory(_config.WorkFolder);
                }
                if (!Directory.Exists(_config.OutputFolder))
                {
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

        private void CleanUpFolder(string directory)
        {
            if (Directory.Exists(directory))
            {
                var di = new DirectoryInfo(directory);
                var files = di.GetFiles();
                foreach (var file in files)
                {
                    try
                    {
                        // A file is deleted only if its last write is older than PurgeTimeMinutes.
                        // For example, with 30, any file last written more than 30 minutes ago
                        // goes. An error on one file is logged, and the loop goes on to the next.
                        if (file.LastWriteTime < DateTime.Now.AddMinutes(-_config.PurgeTimeMinutes))
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.LogException(GetType(), "Error cleaning up file " + file.Name, ex);
                    }
                }
            }
        }

        private void CleanUp()
        {
            // This function should not throw exceptions
            try
            {
                // Only the output and input folders are purged. The work folder is created but
                // never cleaned here.
                CleanUpFolder(_config.OutputFolder);
                CleanUpFolder(_config.InputFolder);
            }
            catch (Exception ex)
            {
                _log.LogException(GetType(), "Error cleaning up nuance workfolder", ex);
            }
        }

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
