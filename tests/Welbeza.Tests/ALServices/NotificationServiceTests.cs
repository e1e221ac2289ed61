/*
 * Tests notifications sent through ALNotificationWS. Stamp impersonates Admin, builds a
 * notification with a unique subject, lets the caller's delegate add to it, and stamps it. It then
 * finds the .eml file with that subject in the mail pickup directory. Attachment pulls the base64
 * body of the MIME part whose header it is given and decodes it. The tests check the mail's
 * headers, the calendar invitation, a stored file attached under its display name, and a
 * read-receipt header that appears only when EmailChannel's second argument is true.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.ALServices
{
    /// <summary>
    /// ALNotificationWS through the host, as 004's SendNotification calls it.
    /// </summary>
    [Collection("ALServices")]
    public class NotificationServiceTests
    {
        /// <summary>
        /// Stamps the notification that Build adds to (subject, message and a mail to someone@example.com on Channel) as
        /// Admin and answers the mail that lands in the pickup folder.
        /// </summary>
        private static string Stamp(EmailChannel Channel, Action<NotificationHelper> Build)
        {
            ulong ulSessionID, ulUserID;
            // The unique subject lets the scan below pick this mail out among the other mails in
            // the pickup folder.
            string strSubject = "Job " + Guid.NewGuid().ToString("N");
            string strNotificationXML = null;
            NotificationHelper objHelper = null;

            InfrastructureServiceTests.ImpersonateAdmin(out ulSessionID, out ulUserID);
            objHelper = new NotificationHelper(ulUserID, ulSessionID, "English", InfrastructureServiceTests.Tenant);
            objHelper.Init("1", ulUserID.ToString());
            // The recipient is added to the channel before the channel is handed to the helper.
            Channel.AddRecipient("TO", "someone@example.com");
            objHelper.AddChannel(Channel);
            objHelper.AddSubject("<SUBJECT>" + strSubject + "</SUBJECT>");
            objHelper.AddMessage("<MESSAGE>The job is done.</MESSAGE>");
            // The caller's additions come after the subject and message and before the XML is
            // built, so they land in the same notification.
            Build(objHelper);
            Assert.Null(objHelper.GetNotificationXML(ref strNotificationXML));

            Assert.Null(new SendNotification(ulSessionID.ToString(), ulUserID.ToString(), InfrastructureServiceTests.Tenant, "English").StampNotification(strNotificationXML));

            string strMail = null;
            // Every .eml file is read, and if more than one has the subject, the last one found
            // wins.
            foreach (string strFile in Directory.GetFiles(ALCommon.GetWelbezaSetting("MailPickupDirectory"), "*.eml"))
            {
                if (File.ReadAllText(strFile).Contains("Subject: " + strSubject))
                {
                    strMail = File.ReadAllText(strFile);
                }
            }
            // Fails the test if no mail with this subject was written.
            Assert.NotNull(strMail);
            return strMail;
        }

        /// <summary>
        /// The decoded text of the mail's attachment whose headers have Header.
        /// </summary>
        private static string Attachment(string Mail, string Header)
        {
            // Matches the given header's line, then any further non-empty header lines, a blank
            // line, and captures the base64 body. For example "content-type:
            // text/calendar;...\r\nContent-Transfer-Encoding: base64\r\n\r\nQkVH..." captures
            // "QkVH..." up to the first character outside the base64 set and line breaks, such as
            // a boundary's "-". The match is case-sensitive, and FromBase64String skips the line
            // breaks left in the capture.
            Match objPart = Regex.Match(Mail, Regex.Escape(Header) + @"[^\n]*\n(?:[^\r\n]+\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)");
            Assert.True(objPart.Success, Header + " is not in " + Mail);
            return Encoding.UTF8.GetString(Convert.FromBase64String(objPart.Groups[1].Value));
        }

        [Fact]
        public void AStampedNotificationLandsAsAMailInThePickupFolder()
        {
            // With false as the second EmailChannel argument, no read receipt is expected, and the
            // empty delegate adds nothing.
            string strMail = Stamp(new EmailChannel(PriorityType.NORMAL, false), objHelper => { });

            Assert.Contains("To: someone@example.com", strMail);
            // The test sets no sender, so this address comes from the service side.
            Assert.Contains("From: admin@localhost", strMail);
            Assert.DoesNotContain("Disposition-Notification-To", strMail);
        }

        [Fact]
        public void TheMailCarriesTheInvitationTheStoredFileUnderItsDisplayNameAndTheReadReceiptRequest()
        {
            string strBrief = Path.Combine(Path.GetTempPath(), "brief" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(strBrief, "Brief: the poster for May");
            // The process stores the temp brief as its PROCESSFILE, and AddAttachment later reads
            // it back by that field name.
            string strProcessID = EngineData.Text(EngineData.Create("<WORKFLOWPROCESS><PROCESSNAME>Poster</PROCESSNAME><FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><PATH>" +
                strBrief + "</PATH><NAME>brief.txt</NAME><DISPLAYNAME>brief.txt</DISPLAYNAME></FILE></FILESYSTEM></WORKFLOWPROCESS>"), "WORKFLOWPROCESSID");

            string strMail = Stamp(new EmailChannel(PriorityType.NORMAL, false), objHelper =>
            {
                objHelper.AddICalendarContent("SUMMARY", "Poster review");
                objHelper.AddICalendarContent("LOCATION", "Room 2");
                // The DateTime is written into the invitation as year, month, day, then "T", then
                // hours, minutes and seconds, as the invitation check below expects.
                objHelper.AddICalendarContent("DTSTART", new DateTime(2024, 5, 6, 9, 5, 7));
                // The display name is set before AddAttachment, so the attachment is named
                // PosterBrief.txt instead of the stored brief.txt.
                objHelper.str_FileDisplayName = "PosterBrief.txt";
                Assert.Null(objHelper.AddAttachment("Entity", "WorkflowProcess", strProcessID, "WorkflowProcessID", "ProcessFile"));
            });
            // A second mail uses true as the second EmailChannel argument to compare the
            // read-receipt header with the first.
            string strReceiptMail = Stamp(new EmailChannel(PriorityType.NORMAL, true), objHelper => { });

            // The header is given in lower case because the regex match is case-sensitive.
            string strInvitation = Attachment(strMail, "content-type: text/calendar");
            Assert.Contains("BEGIN:VEVENT\r\n", strInvitation);
            Assert.Contains("\r\nSUMMARY:Poster review\r\nLOCATION:Room 2\r\nDTSTART:20240506T090507\r\nEND:VEVENT\r\n", strInvitation);
            // The attachment decodes to the brief's exact text, which shows it is the stored file.
            Assert.Equal("Brief: the poster for May", Attachment(strMail, "name=PosterBrief.txt"));
            Assert.DoesNotContain("Disposition-Notification-To", strMail);
            Assert.Contains("Disposition-Notification-To: admin@localhost", strReceiptMail);
        }
    }
}
