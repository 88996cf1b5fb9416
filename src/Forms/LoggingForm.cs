/*
 * A base form that, when the MaintainErrors setting parses as true, adds an in-memory log4net
 * appender and starts a thread that drains it every half second. Each drained event is formatted
 * as text and appended to a console text box, which is supplied through SetLoggingConsole. Writes
 * from the watcher thread reach the box through BeginInvoke. On close, the form clears the
 * watching flag and joins the thread.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Config;

namespace FenvoDor.Forms
{
    public class LoggingForm : Form
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TextBox _mTxtDebugConsole;

        protected MemoryAppender Logger = null;
        protected Thread LogWatcher = null;
        protected bool LogWatching = true;

        public LoggingForm()
        {
            if (!DesignMode)
            {
                // Loads log4net settings from the application configuration before anything is
                // logged.
                XmlConfigurator.Configure();

                // Starts false so that a missing or unparsable setting leaves watching off;
                // Boolean.Parse throws on null or text other than true/false, and the catch logs
                // that.
                LogWatching = false;
                try
                {
                    LogWatching = System.Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["MaintainErrors"]);
                }
                catch (Exception e)
                {
                    Log.Error("Exception in " + e.TargetSite.Name, e);
                }

                if (LogWatching)
                {
                    Logger = new MemoryAppender();
                    // Attaches the memory appender, so events from every logger are collected for
                    // the watcher to drain.
                    BasicConfigurator.Configure(Logger);
                    LogWatcher = new Thread(RunLogWatcher);
                    LogWatcher.Start();

                    Log.Info("Log4Net setup");
                    // The closing handler is hooked only when a watcher thread exists to stop.
                    FormClosing += LoggingFormFormClosing;
                }
            }
        }

        private void LoggingFormFormClosing(object sender, FormClosingEventArgs e)
        {
            LogWatching = false;
            // Join blocks the UI thread until the loop sees the cleared flag, which can take up to
            // one 500 ms sleep.
            if (LogWatcher != null)
                LogWatcher.Join();
        }

        private void RunLogWatcher()
        {
            while (LogWatching)
            {
                // Taking and clearing the events in one call keeps any logged meanwhile.
                var events = Logger.PopAllEvents();

                if (events != null && events.Length != 0)
                {
                    foreach (var e in events)
                    {
                        var msg = e.LoggerName + ": " + e.RenderedMessage;
                        // Example line: "Logger: text-- boom -- See log.txt for stack trace",
                        // followed by two newlines.
                        if (e.ExceptionObject != null)
                            msg += "-- " + e.ExceptionObject.Message +
                                          " -- See log.txt for stack trace";
                        msg += Environment.NewLine + Environment.NewLine;
                        try
                        {
                            // With no console set, drained events are discarded, because
                            // PopAllEvents has already removed them.
                            if (_mTxtDebugConsole != null)
                            {
                                if (_mTxtDebugConsole.InvokeRequired)
                                {
                                    var d = new SetTextCallback(SetText);
                                    // BeginInvoke does not wait for the UI thread, which may be
                                    // waiting in Join for this thread on close.
                                    BeginInvoke(d, new object[] { msg });
                                }
                                else
                                {
                                    SetText(msg);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception in RunLogWatcher()", ex);
                        }
                    }
                }
                // The poll interval also bounds how long closing waits in Join.
                Thread.Sleep(500);
            }
        }

        private void SetText(string str)
        {
            _mTxtDebugConsole.AppendText(str);
        }

        public void ClearConsole()
        {
            // Requires SetLoggingConsole to have been called first, since the box is used without
            // a null check.
            _mTxtDebugConsole.Text = "";
        }

        public void SetLoggingConsole(TextBox t)
        {
            _mTxtDebugConsole = t;
        }

        /// <summary>
        /// Sets a fixed client size and loads the form icon from resources.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(LoggingForm));
            SuspendLayout();
            ClientSize = new System.Drawing.Size(284, 262);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "LoggingForm";
            ResumeLayout(false);
        }
    }
}
