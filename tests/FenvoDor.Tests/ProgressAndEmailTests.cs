/*
 * Drives the progress control and the result e-mail only through Msg.Process messages, then checks
 * the control's failure count, the static ProgressUpdate.Errors document and the mail text. The
 * mail test opens a loopback listener and answers one SMTP exchange on a separate thread, sends
 * the notification, joins that thread and inspects the decoded body. Each test starts with an
 * initialize message, since the static error document would otherwise still hold errors from an
 * earlier test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using FenvoDor;
using ProgressUpdateControl;
using Xunit;

namespace FenvoDor.Tests
{
    public class ProgressAndEmailTests
    {
        [Fact]
        public void FailuresAreCountedAndRecordedUntilTheNextRun()
        {
            var progress = new ProgressUpdate2();
            Msg.Process(new Msg {InitializeProgressControl = true});
            Msg.Process(new Msg {TotalUsers = 3});
            Msg.Process(new Msg("Failed to create buddylist for a@example.com", false) {UserFailed = true});
            Msg.Process(new Msg("Bad csv encountered - users.csv", false) {UserFailed = true});
            // A finished user is not a failure, so the count stays at two, one for each UserFailed
            // message.
            Msg.Process(new Msg {UserFinished = "c@example.com"});

            Assert.Equal(2, progress.FailedUsers);
            Assert.Equal(new[] {"Failed to create buddylist for a@example.com", "Bad csv encountered - users.csv"},
                ProgressUpdate.Errors.GetElementsByTagName("Error").Cast<XmlElement>().Select(e => e.GetAttribute("Message")));

            // A new initialize message clears both the failure count and the recorded errors.
            Msg.Process(new Msg {InitializeProgressControl = true});
            Assert.Equal(0, progress.FailedUsers);
            Assert.Equal(0, ProgressUpdate.Errors.GetElementsByTagName("Error").Count);
        }

        [Fact]
        public void ResultMailFillsTheTemplateFromProgressAndErrors()
        {
            new ProgressUpdate2();
            Msg.Process(new Msg {InitializeProgressControl = true});
            Msg.Process(new Msg {TotalUsers = 3, CurrentUser = "Ann ann"});
            Msg.Process(new Msg("Failed to create buddylist for ann@example.com", false) {UserFailed = true});
            // The test expects the mail at this loopback port; if another process holds it, Start
            // throws.
            var listener = new TcpListener(IPAddress.Loopback, 25025);
            listener.Start();
            try
            {
                // A thread, not a task: the control made above puts a WinForms context on this
                // thread, which would never run an await's continuation.
                string message = null;
                var receiver = new Thread(() => message = ReceiveOneMessage(listener));
                receiver.Start();

                // The asserts below expect every ## placeholder in the mail template to be
                // replaced.
                Assert.True(Email.SendEmailNotification(ProgressUpdate.Errors));

                // Join makes the receiver's write to message visible before the asserts read it.
                receiver.Join();
                Assert.DoesNotContain("##", message);
                Assert.Contains("Exchange version: Exchange2013_SP1", message);
                Assert.Contains("EWS mailbox: svc@example.com", message);
                Assert.Contains("Users processed: 2", message);
                Assert.Contains("Users failed: 1", message);
                Assert.Contains("Errors: 1", message);
                Assert.Contains("Message=Failed to create buddylist for ann@example.com", message);
                Assert.Contains("User=Ann ann", message);
            }
            finally
            {
                // Stopping in finally frees the port even when an assert fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// Speaks just enough SMTP to take one message; gives its body, decoded.
        /// </summary>
        private static string ReceiveOneMessage(TcpListener listener)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream))
            using (var writer = new StreamWriter(stream) {AutoFlush = true, NewLine = "\r\n"})
            {
                writer.WriteLine("220 localhost");
                var data = new StringBuilder();
                string line;
                // Every command before DATA, such as the greeting and the sender and recipient
                // addresses, gets 250 without any check.
                while (!(line = reader.ReadLine()).StartsWith("DATA"))
                {
                    writer.WriteLine("250 OK");
                }
                writer.WriteLine("354 Start mail input");
                // A lone dot ends the data; each line is kept with its CRLF so the blank line
                // after the headers can still be found.
                while ((line = reader.ReadLine()) != ".")
                {
                    data.Append(line).Append("\r\n");
                }
                writer.WriteLine("250 OK");
                // The UTF-8 body comes base64-encoded after the headers.
                var message = data.ToString();
                // Everything after the first blank line is the base64 body; its line breaks are
                // dropped so it decodes as one string.
                var body = message.Substring(message.IndexOf("\r\n\r\n") + 4).Replace("\r\n", "");
                return Encoding.UTF8.GetString(Convert.FromBase64String(body));
            }
        }
    }
}
