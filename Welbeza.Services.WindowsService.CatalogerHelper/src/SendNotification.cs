using System;
using System.Security;

namespace Welbeza.Services.WindowsService.CatalogerHelper
{
    /// <summary>
    /// The mail about a finished catalog job, stamped through the notification web service (021 Notification) as the
    /// tenant's Admin.
    /// </summary>
    public class SendNotification
    {
        // The notification type of the cataloguer's job mails
        private const string CatalogJobNotificationTypeID = "CATALOGJOB";

        public string SenderName;
        public string SenderEmail;
        public string TenantName;

        /// <summary>
        /// Sends Subject and Message to EmailTo; the message tells the job's name and whether it was cancelled. Null
        /// on success, the error otherwise.
        /// </summary>
        public string StampNotification(string SenderID, string Subject, string Message, string EmailTo, string JobName, bool IsJobCancelled)
        {
            NotificationHelper objHelper = new NotificationHelper();
            EmailChannel objChannel = new EmailChannel(PriorityType.NORMAL, false);
            string strNotificationXML = null;
            string strResult = objHelper.Init(CatalogJobNotificationTypeID, SenderID);

            strResult = strResult ?? objHelper.AddSubject("<SUBJECT>" + SecurityElement.Escape(Subject) + "</SUBJECT>");
            strResult = strResult ?? objHelper.AddMessage(string.Format("<MESSAGE JOBHASERROR='{0}' JobName='{1}' SenderName='{2}' SenderEmailID='{3}'>{4}<JOBSTATUS>{5}</JOBSTATUS></MESSAGE>",
                IsJobCancelled.ToString().ToLower(), SecurityElement.Escape(JobName), SecurityElement.Escape(SenderName), SecurityElement.Escape(SenderEmail),
                SecurityElement.Escape(Message), IsJobCancelled ? "Cancelled" : "Completed"));
            objChannel.AddRecipient("TO", EmailTo);
            strResult = strResult ?? objHelper.AddChannel(objChannel);
            strResult = strResult ?? objHelper.GetNotificationXML(ref strNotificationXML);
            return strResult ?? new Notification(TenantName).StampNotification(strNotificationXML);
        }
    }
}
