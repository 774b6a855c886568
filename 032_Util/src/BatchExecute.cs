/*
 * Runs an external program without a window, captures its standard output and error, and maps the
 * result to an ErrorTypes value. An exit code of 0 gives Ok, any other exit code gives Error, and
 * Exception is returned when starting or waiting throws. The process being waited for is kept in a
 * shared static field under a lock so that CancelCurrent, called from another thread, can kill it.
 * Only the latest started process is tracked, so when runs overlap only that one can be cancelled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Shared;

namespace Util
{
    public static class BatchExecute
    {
        private static readonly object _lock = new object();
        private static Process _current;

        // Runs a program and waits for it; its output goes to logFileName (in workingDirectory, else the temp folder) when one is given.
        public static async Task<ErrorTypes> ProcessBatch(string executable, string arguments, ILog log, string logFileName, string workingDirectory = "")
        {
            var startInfo = new ProcessStartInfo(executable, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory ?? string.Empty
            };

            Process process = null;
            try
            {
                log?.LogDebug(typeof(BatchExecute), "Running " + executable + " " + arguments);
                process = Process.Start(startInfo);
                lock (_lock)
                {
                    _current = process;
                }

                // Both streams are read before waiting. A program that fills a redirected pipe
                // nobody reads would block and never exit.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync();

                if (!string.IsNullOrEmpty(logFileName))
                {
                    string folder = string.IsNullOrEmpty(workingDirectory) ? Path.GetTempPath() : workingDirectory;
                    // The log file holds the command line, the output, the error text and the exit
                    // code, and it is overwritten on each run.
                    File.WriteAllText(Path.Combine(folder, logFileName), executable + " " + arguments + Environment.NewLine + await output + await error + "exit code " + process.ExitCode + Environment.NewLine);
                }

                log?.LogDebug(typeof(BatchExecute), executable + " exited with " + process.ExitCode);
                return process.ExitCode == 0 ? ErrorTypes.Ok : ErrorTypes.Error;
            }
            catch (Exception ex)
            {
                log?.LogException(typeof(BatchExecute), "Could not run " + executable, ex);
                return ErrorTypes.Exception;
            }
            finally
            {
                lock (_lock)
                {
                    // Cleared only if the field still refers to this run, so a later run's process
                    // stays cancellable.
                    if (_current == process)
                    {
                        _current = null;
                    }
                }
                process?.Dispose();
            }
        }

        // Stops the program ProcessBatch is waiting for, if any; ProcessBatch then returns an error.
        public static void CancelCurrent()
        {
            lock (_lock)
            {
                if (_current != null && !_current.HasExited)
                {
                    // Kill(true) stops the whole process tree, not only the program itself.
                    _current.Kill(true);
                }
            }
        }
    }
}
