using System.Xml;

namespace ProgressUpdateControl
{
    /// <summary>
    /// The program's one progress control and the failures recorded during the current run, which
    /// the result mail reports.
    /// </summary>
    public static class ProgressUpdate
    {
        public static ProgressUpdate2 Instance;

        public static readonly XmlDocument Errors = NewErrors();

        private static XmlDocument NewErrors()
        {
            var errors = new XmlDocument();
            errors.AppendChild(errors.CreateElement("Errors"));
            return errors;
        }
    }
}
