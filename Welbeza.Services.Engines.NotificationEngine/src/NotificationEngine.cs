using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.NotificationEngine
{
    /// <summary>
    /// Stamps notifications: the &lt;NOTIFICATION&gt; that 003's NotificationHelper builds is stored as a NOTIFICATION
    /// (STATUS NEW, SENT once its mails are out) and each e-mail channel's mail is sent with System.Net.Mail. The mails
    /// are written as files into the folder of the Welbeza.xml setting MailPickupDirectory, which stands in for the
    /// mail server; the sender is the SENDERID user's e-mail address, else the setting MailFrom.
    /// </summary>
    public class NotificationEngine : ALBaseEngine
    {
        public const string NewNotificationStatus = "NEW";
        public const string SentNotificationStatus = "SENT";

        public NotificationEngine(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Stores the notification and sends its mails: subject and message are the texts and attributes of SUBJECT and
        /// MESSAGE (one line per text or attribute of a structured MESSAGE); recipients are e-mail addresses (EMAILID),
        /// users or groups (RECIPIENTID, ISGROUPRECIPIENT) as TO, CC or BCC; FILECOLLECTION/FILE paths are attached, and
        /// the stored files of NOTIFICATION_MESSAGE/FILECOLLECTION (an object's OBJECTID and FIELDNAME) under FILEDISPLAYNAME;
        /// NOTIFICATION_CALENDAR_ATTACHMENT is attached as an invitation (text/calendar); READRECIEPT TRUE asks for a read receipt.
        /// </summary>
        public string StampNotification(string NotificationXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objNotificationDoc = new XmlDocument();
            XmlDocument objRecordDoc = new XmlDocument();
            SmtpClient objClient = new SmtpClient();
            MailMessage objMail = null;
            string strNotificationID = null;
            string strErrorXML = null;

            try
            {
                objNotificationDoc.LoadXml(NotificationXML);
                objRecordDoc.LoadXml("<NOTIFICATION><NOTIFICATIONTYPEID/><DESCRIMINANT/><SENDERID/><STATUS/><CREATEDON/><NOTIFICATIONXML/></NOTIFICATION>");
                foreach (string strField in new string[] { "NOTIFICATIONTYPEID", "DESCRIMINANT", "SENDERID" })
                {
                    objRecordDoc.DocumentElement.SelectSingleNode(strField).InnerText = Text(objNotificationDoc, "NOTIFICATION/" + strField, "");
                }
                objRecordDoc.DocumentElement.SelectSingleNode("STATUS").InnerText = NewNotificationStatus;
                objRecordDoc.DocumentElement.SelectSingleNode("CREATEDON").InnerXml = ALCommon.CurrentDateTimeToXml();
                objRecordDoc.DocumentElement.SelectSingleNode("NOTIFICATIONXML").InnerXml = objNotificationDoc.DocumentElement.OuterXml;
                strErrorXML = Store("CREATEDATA", objRecordDoc.DocumentElement.OuterXml, ref strNotificationID);
                if (strErrorXML != null)
                {
                    objError.AppendError("NOTIFICATIONENGINE_NOTIFICATION_NOTIFICATIONCREATIONFAILED", GetType().ToString(), "StampNotification", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }

                objClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                objClient.PickupDirectoryLocation = Directory.CreateDirectory(ALCommon.GetWelbezaSetting("MailPickupDirectory")).FullName;
                foreach (XmlElement objChannel in objNotificationDoc.SelectNodes("NOTIFICATION/CHANNELCOLLECTION/CHANNEL[@CHANNELTYPE='EMAIL']"))
                {
                    strErrorXML = PrepareMail(objNotificationDoc, objChannel, ref objMail);
                    if (strErrorXML != null)
                    {
                        objError.AppendError("NOTIFICATIONENGINE_NOTIFICATION_MAILPREPARATIONFAILED", GetType().ToString(), "StampNotification", null, strErrorXML);
                        return objError.ErrorCollectionXML;
                    }
                    using (objMail)
                    {
                        objClient.Send(objMail);
                    }
                }

                strErrorXML = Store("UPDATEDATA", "<NOTIFICATION><NOTIFICATIONID>" + strNotificationID + "</NOTIFICATIONID><STATUS>" + SentNotificationStatus + "</STATUS></NOTIFICATION>", ref strNotificationID);
                if (strErrorXML != null)
                {
                    objError.AppendError("NOTIFICATIONENGINE_NOTIFICATION_NOTIFICATIONUPDATEFAILED", GetType().ToString(), "StampNotification", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                ALCommon.WriteLog(TenantName, "NotificationEngine", "NotificationEngine", SessionID.ToString(), "Notification " + strNotificationID + " sent.");
                return null;
            }
            catch (Exception ex)
            {
                objError.AppendError("NOTIFICATIONENGINE_NOTIFICATION_STAMPNOTIFICATIONFAILED", GetType().ToString(), "StampNotification", ex, null);
                ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
                return objError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// The mail of one e-mail channel.
        /// </summary>
        private string PrepareMail(XmlDocument NotificationDoc, XmlElement Channel, ref MailMessage Mail)
        {
            List<string> listAddresses = new List<string>();
            string strErrorXML = null;
            UInt64 ulSenderID = 0;

            if (UInt64.TryParse(Text(NotificationDoc, "NOTIFICATION/SENDERID", ""), out ulSenderID))
            {
                strErrorXML = ReadEmails(ulSenderID.ToString(), false, listAddresses);
            }
            Mail = new MailMessage();
            Mail.From = new MailAddress(listAddresses.Count > 0 ? listAddresses[0] : ALCommon.GetWelbezaSetting("MailFrom"));
            Mail.Subject = Text(NotificationDoc, "NOTIFICATION/NOTIFICATION_MESSAGE/SUBJECT", " ");
            Mail.Body = Text(NotificationDoc, "NOTIFICATION/NOTIFICATION_MESSAGE/MESSAGE", Environment.NewLine);
            Mail.Priority = Text(Channel, "PRIORITY", "") == "HIGH" ? MailPriority.High : Text(Channel, "PRIORITY", "") == "LOW" ? MailPriority.Low : MailPriority.Normal;
            foreach (XmlElement objRecipient in Channel.SelectNodes("RECIPIENTCOLLECTION/RECIPIENT"))
            {
                MailAddressCollection objAddresses = Text(objRecipient, "RECIPIENTTYPE", "").ToUpper() == "CC" ? Mail.CC :
                    Text(objRecipient, "RECIPIENTTYPE", "").ToUpper() == "BCC" ? Mail.Bcc : Mail.To;
                listAddresses.Clear();
                if (objRecipient.SelectSingleNode("RECIPIENTID") != null)
                {
                    strErrorXML = strErrorXML ?? ReadEmails(Text(objRecipient, "RECIPIENTID", ""), Text(objRecipient, "ISGROUPRECIPIENT", "") == "TRUE", listAddresses);
                }
                else
                {
                    listAddresses.Add(Text(objRecipient, "EMAILID", ""));
                }
                foreach (string strAddress in listAddresses)
                {
                    if (strAddress != "")
                    {
                        objAddresses.Add(strAddress);
                    }
                }
            }
            foreach (XmlElement objFile in NotificationDoc.SelectNodes("NOTIFICATION/FILECOLLECTION/FILE"))
            {
                Attachment objAttachment = new Attachment(objFile.InnerText.Trim());
                if (objFile.GetAttribute("FileDisplayName") != "")
                {
                    objAttachment.Name = objFile.GetAttribute("FileDisplayName");
                }
                Mail.Attachments.Add(objAttachment);
            }
            foreach (XmlElement objFile in NotificationDoc.SelectNodes("NOTIFICATION/NOTIFICATION_MESSAGE/FILECOLLECTION/FILE"))
            {
                strErrorXML = strErrorXML ?? AttachStoredFile(objFile, Mail);
            }
            if (NotificationDoc.SelectSingleNode("NOTIFICATION/NOTIFICATION_MESSAGE/NOTIFICATION_CALENDAR_ATTACHMENT") != null)
            {
                Mail.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(Invitation(NotificationDoc.SelectSingleNode("NOTIFICATION/NOTIFICATION_MESSAGE/NOTIFICATION_CALENDAR_ATTACHMENT")))),
                    new ContentType("text/calendar; method=REQUEST; charset=utf-8") { Name = "Invitation.ics" }));
            }
            if (Text(Channel, "READRECIEPT", "") == "TRUE")
            {
                Mail.Headers.Add("Disposition-Notification-To", Mail.From.Address);
            }
            return strErrorXML;
        }

        /// <summary>
        /// Attaches the file stored with the object (OBJECTID) in its field FIELDNAME, as the object manager hands it out
        /// (PATH\FILEID), under FILEDISPLAYNAME, else the file's stored NAME.
        /// </summary>
        private string AttachStoredFile(XmlElement StoredFile, MailMessage Mail)
        {
            XmlDocument objFileDoc = new XmlDocument();
            string strFileXML = "<FILESYSTEM ObjectID='" + Text(StoredFile, "OBJECTID", "") + "'><FILE><FIELDNAME>" + Text(StoredFile, "FIELDNAME", "") + "</FIELDNAME></FILE></FILESYSTEM>";
            string strErrorXML = new OMInterface(UserID, Language, TenantName).GetFiles(ref strFileXML);

            if (strErrorXML == null)
            {
                objFileDoc.LoadXml(strFileXML);
                Attachment objAttachment = new Attachment(Text(objFileDoc, "FILESYSTEM/FILE/PATH", "") + "\\" + Text(objFileDoc, "FILESYSTEM/FILE/FILEID", ""));
                objAttachment.Name = Text(StoredFile, "FILEDISPLAYNAME", "") != "" ? Text(StoredFile, "FILEDISPLAYNAME", "") : Text(objFileDoc, "FILESYSTEM/FILE/NAME", "");
                Mail.Attachments.Add(objAttachment);
            }
            return strErrorXML;
        }

        /// <summary>
        /// The invitation (iCalendar) of NOTIFICATION_CALENDAR_ATTACHMENT: one VEVENT with a property per child, named as
        /// NotificationHelper.AddICalendarContent gives it (DTSTART, DTEND, SUMMARY, LOCATION ...; dates yyyyMMddTHHmmss).
        /// </summary>
        private static string Invitation(XmlNode Calendar)
        {
            StringBuilder sbCalendar = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Welbeza//NotificationEngine//EN\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\n");
            sbCalendar.AppendFormat("UID:{0}\r\nDTSTAMP:{1}\r\n", Guid.NewGuid(), DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"));
            foreach (XmlElement objField in Calendar.SelectNodes("*"))
            {
                sbCalendar.AppendFormat("{0}:{1}\r\n", objField.Name, objField.InnerText.Trim().Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n"));
            }
            return sbCalendar.Append("END:VEVENT\r\nEND:VCALENDAR\r\n").ToString();
        }

        /// <summary>
        /// Adds the e-mail addresses of the user, or of the group's users, to Addresses.
        /// </summary>
        private string ReadEmails(string RecipientID, bool IsGroup, List<string> Addresses)
        {
            SearchHelper objSearch = new SearchHelper(UserID, Language, TenantName);
            XmlDocument objResultDoc = new XmlDocument();
            string strResultXML = null;
            string strErrorXML = null;

            objSearch.Init("USER", "ENTITY");
            objSearch.AuthorizationRequired = false;
            objSearch.AddFilter(IsGroup ? "GROUPID" : "USERID", "EQUALTO", RecipientID, false, IsGroup ? "USER.GROUP_USER" : "USER");
            objSearch.AddFields("EMAILID", "USER");
            strErrorXML = objSearch.DoSearch(ref strResultXML);
            if (strErrorXML == null)
            {
                objResultDoc.LoadXml(strResultXML);
                foreach (XmlNode objEmail in objResultDoc.SelectNodes("USERCOLLECTION/USER/EMAILID"))
                {
                    Addresses.Add(objEmail.InnerText.Trim());
                }
            }
            return strErrorXML;
        }

        /// <summary>
        /// Creates or updates the NOTIFICATION; NotificationID is its id.
        /// </summary>
        private string Store(string MethodName, string NotificationXML, ref string NotificationID)
        {
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", MethodName);
            XmlDocument objResultDoc = new XmlDocument();
            string strQueueXML = null;
            string strErrorXML = null;

            objOperation.AddParameter("INPUTXML", NotificationXML);
            objQueue.AddOperation(objOperation);
            strQueueXML = objQueue.Xml;
            strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
            if (strErrorXML == null)
            {
                objResultDoc.LoadXml(strQueueXML);
                NotificationID = objResultDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/NOTIFICATION/NOTIFICATIONID").InnerText;
            }
            return strErrorXML;
        }

        /// <summary>
        /// The texts under the node, and the values of its and its elements' attributes as "Name: value" (014 puts the
        /// job's data there), trimmed and joined with Separator in document order ("" when there is no node).
        /// </summary>
        private static string Text(XmlNode Parent, string Path, string Separator)
        {
            XmlNode objNode = Parent.SelectSingleNode(Path);
            List<string> listTexts = new List<string>();
            if (objNode != null)
            {
                foreach (XmlNode objText in objNode.SelectNodes("descendant-or-self::*/@* | descendant::text()"))
                {
                    if (objText.Value.Trim() != "")
                    {
                        listTexts.Add((objText.NodeType == XmlNodeType.Attribute ? objText.Name + ": " : "") + objText.Value.Trim());
                    }
                }
            }
            return string.Join(Separator, listTexts.ToArray());
        }
    }
}
