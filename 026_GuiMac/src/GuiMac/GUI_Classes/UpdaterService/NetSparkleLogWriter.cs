/*
 * Routes NetSparkle library log output into the application's debug log, adding a "[NetSparkle]"
 * prefix to each message.
 */
using System;
using GuiMac.GUI_Classes;
using NetSparkleUpdater;
using Shared;

namespace GuiMac.GUI_Classes.UpdaterService
{
    public class NetSparkleLogWriter : LogWriter
    {
        private ILog _log;

        public NetSparkleLogWriter()
        {
            _log = AppDelegate.Log;
        }

        public override void PrintMessage(string message, params object[] arguments)
        {
            // A null params array is replaced by an empty one so string.Format always gets a valid
            // argument array.
            object[] safeArgs = arguments ?? Array.Empty<object>();
            _log.LogDebug(GetType(), "[NetSparkle] " + string.Format(message, safeArgs));
        }
    }
}
