using System;
using System.IO;
using Xunit;

namespace Welbeza.Tests.ALServices
{
    /// <summary>
    /// ALNotificationWS through the host, as 004's SendNotification calls it.
    /// </summary>
    [Collection("ALServices")]
    public class NotificationServiceTests
    {
        [Fact]
        public void AStampedNotificationLandsAsAMailInThePickupFolder()
        {
            ulong ulSessionID, ulUserID;
            string strSubject = "Job " + Guid.NewGuid().ToString("N");
            string strNotificationXML = null;
            NotificationHelper objHelper = null;
            EmailChannel objChannel = new EmailChannel(PriorityType.NORMAL, false);

            InfrastructureServiceTests.ImpersonateAdmin(out ulSessionID, out ulUserID);
            objHelper = new NotificationHelper(ulUserID, ulSessionID, "English", InfrastructureServiceTests.Tenant);
            objHelper.Init("1", ulUserID.ToString());
            objChannel.AddRecipient("TO", "someone@example.com");
            objHelper.AddChannel(objChannel);
            objHelper.AddSubject("<SUBJECT>" + strSubject + "</SUBJECT>");
            objHelper.AddMessage("<MESSAGE>The job is done.</MESSAGE>");
            Assert.Null(objHelper.GetNotificationXML(ref strNotificationXML));

            Assert.Null(new SendNotification(ulSessionID.ToString(), ulUserID.ToString(), InfrastructureServiceTests.Tenant, "English").StampNotification(strNotificationXML));

            string strMail = null;
            foreach (string strFile in Directory.GetFiles(ALCommon.GetWelbezaSetting("MailPickupDirectory"), "*.eml"))
            {
                if (File.ReadAllText(strFile).Contains("Subject: " + strSubject))
                {
                    strMail = File.ReadAllText(strFile);
                }
            }
            Assert.NotNull(strMail);
            Assert.Contains("To: someone@example.com", strMail);
            Assert.Contains("From: admin@localhost", strMail);
        }
    }
}
