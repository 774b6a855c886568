/*
 * Checks, after a program gains focus, whether its text is connected, and reports the programs
 * where it is not. Each context change restarts a one-shot five-second timer, unless that program
 * was already checked. When the timer fires, an unconnected program is announced through
 * PluginAgentCompleted. In either case the program is then recorded, so it is not checked again.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Shared;

namespace QuadeRex
{
    public class PluginAgent
    {
        #region Properties
        private System.Timers.Timer timer = new System.Timers.Timer();

        private readonly ILog log;

        #region Events
        public event EventHandler<Programs> PluginAgentCompleted;
        #endregion
        #region DataBinding
        private IText text;

        #endregion
        private readonly List<Programs> checkedPrograms = new List<Programs>();
        #endregion
        public PluginAgent(ILog log)
        {
            this.log = log;
            log.LogCritical(GetType(), "Called");
            timer.Interval = 5000.0; //5sek
            timer.Elapsed += new ElapsedEventHandler(TimedOutMethod); //Setting eventhandler

            // One-shot timer: Elapsed fires once per Start, on a thread-pool thread, since no
            // SynchronizingObject is set.
            timer.AutoReset = false;
        }

        #region Events
        /// <summary>
        /// Cancels a pending check without recording the program.
        /// </summary>
        public void Suspend(object sender, EventArgs e)
        {
            timer.Stop();
        }

        public void Start()
        {
            log.LogCritical(GetType(), "Modul started");
        }

        public void Close()
        {
            timer.Stop();
            log.LogCritical(GetType(), "Modul stopped");
        }

        public void CheckForPlugin(object s, IText newText)
        {
            log.LogDebug(GetType(), "Called");
            // Switching away within five seconds cancels the pending check. Going from program A
            // to program B restarts the timer for B while A stays unrecorded, so returning to A
            // starts a new check.
            timer.Stop(); //Might be running from last time
            text = newText;
            if (!checkedPrograms.Contains(text.SourceProgram()))
            {
                timer.Start();
            }
        }

        public void IgnoreProgram(Programs program)
        {
            checkedPrograms.Add(program);
        }

        private void TimedOutMethod(object sender, EventArgs e)
        {
            log.LogDebug(GetType(), "Called");
            if (!text.Connected())
            {
                PluginAgentCompleted?.Invoke(this, text.SourceProgram());
            }

            IgnoreProgram(text.SourceProgram());
        }
        #endregion
    }
}
