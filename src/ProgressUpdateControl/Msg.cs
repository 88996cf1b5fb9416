namespace ProgressUpdateControl
{
    /// <summary>
    /// One progress report from a worker. Only the members that are set are applied; statusOk
    /// given with a status says whether it is a working status (true) or an error or stop (false).
    /// </summary>
    public class Msg
    {
        private readonly bool _statusOk = true;

        public Msg()
        {
        }

        public Msg(string status, bool statusOk)
        {
            Status = status;
            _statusOk = statusOk;
        }

        public string Status { get; set; }
        public string CurrentUser { get; set; }
        public string UserFinished { get; set; }
        public bool UserFailed { get; set; }
        public int TotalUsers { get; set; }
        public int TotalContacts { get; set; }
        public string CurrentContact { get; set; }
        public string ContactFinished { get; set; }
        public bool InitializeProgressControl { get; set; }

        /// <summary>
        /// Applies a report on the UI thread: errors are recorded in ProgressUpdate.Errors even
        /// when no progress control exists.
        /// </summary>
        public static void Process(Msg m)
        {
            var progress = ProgressUpdate.Instance;
            if (m.InitializeProgressControl)
            {
                ProgressUpdate.Errors.DocumentElement.RemoveAll();
            }
            if (m.UserFailed)
            {
                var error = ProgressUpdate.Errors.CreateElement("Error");
                error.SetAttribute("Message", m.Status);
                error.SetAttribute("User", progress == null ? "" : progress.CurrentUser);
                error.SetAttribute("Time", System.DateTime.Now.ToString());
                ProgressUpdate.Errors.DocumentElement.AppendChild(error);
            }
            if (progress != null)
            {
                progress.Apply(m, m._statusOk);
            }
        }
    }
}
