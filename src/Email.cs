using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.Exchange.WebServices.Data;
using log4net;
using ProgressUpdateControl;

namespace FenvoDor
{
    static class Email
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

 
        internal static bool SendEmailNotification(XmlDocument errors)
        {
            try
            {
                string server = ConfigurationManager.AppSettings["SMTP Host"];
                int port = int.Parse(ConfigurationManager.AppSettings["SmtpPort"]);
                SmtpClient smtp = new SmtpClient(server, port);
                
                string sendAddress = ConfigurationManager.AppSettings["SenderAddress"];
                string recpAddress = ConfigurationManager.AppSettings["RecpAddress"];

                MailMessage message = new MailMessage(sendAddress, recpAddress)
                {
                    Subject = "Results of Instant Contact Manager " + DateTime.Now.ToShortDateString(),
                    SubjectEncoding = Encoding.UTF8,
                };
                string mailMessage;
                using (StreamReader sr = new StreamReader(ConfigurationManager.AppSettings["EmailMessageFormatFile"]))
                {
                    mailMessage = sr.ReadToEnd();
                }
                message.Body = FormatEmailMessage(mailMessage, errors);
                message.BodyEncoding = Encoding.UTF8;

                // Credentials for authentication if required
                if (ConfigurationManager.AppSettings["SMPTUseSSL"].ToUpperInvariant() == "TRUE")
                {
                    string username = ConfigurationManager.AppSettings["SMTPUsername"];
                    string password = Encoding.UTF8.GetString(Convert.FromBase64String(ConfigurationManager.AppSettings["SMTPPassword"]));
                    NetworkCredential nw = new NetworkCredential(username, password);
                    smtp.Credentials = nw;
                    smtp.EnableSsl = true;
                }

                try
                {   
                    smtp.Send(message);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error("Exception in " + e.TargetSite.Name, e);
                    return false;
                }
 
            } // try
            catch (Exception e)
            {
                Log.Error("Exception sending test email", e);
            }
            return false;
        }

        private static string FormatEmailMessage(string msgFormat, XmlDocument errors)
        {
            string formattedMsg = msgFormat;

            ProgressUpdate2 progress = ProgressUpdate.Instance;

            formattedMsg = formattedMsg.Replace("##EXVER##", ((ExchangeVersion) int.Parse(ConfigurationManager.AppSettings["ExchangeVersion"])).ToString());
            formattedMsg = formattedMsg.Replace("##USERNAME##", ConfigurationManager.AppSettings["EwsMailbox"]);

            formattedMsg = formattedMsg.Replace("##START##", progress.StartTime.ToString());
            formattedMsg = formattedMsg.Replace("##END##", DateTime.Now.ToString());
            formattedMsg = formattedMsg.Replace("##NUMERRORS##", errors.GetElementsByTagName("Error").Count.ToString());

            formattedMsg = formattedMsg.Replace("##GOODUSERS##", (progress.TotalUsers - progress.FailedUsers).ToString());
            formattedMsg = formattedMsg.Replace("##BADUSERS##", progress.FailedUsers.ToString());

            if (formattedMsg.Contains("##ERRORXML##"))
            {
                formattedMsg = formattedMsg.Replace("##ERRORXML##", PrettyPrint(errors.GetElementsByTagName("Error")));
            }
            
            return formattedMsg;
        }

        private static string PrettyPrint(System.Collections.IEnumerable getElementsByTagName)
        {
            StringBuilder sb = new StringBuilder();

            foreach (XmlNode n in getElementsByTagName)
            {
                sb.Append(n.Name + Environment.NewLine);
                System.Diagnostics.Debug.Assert(n.Attributes != null, "n.Attributes != null");
                foreach (XmlAttribute x in n.Attributes)
                {
                    sb.Append("    " + x.Name + "=" + x.Value + Environment.NewLine);
                }
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
