/*
 * Exercises the review services as the Flash client uses them. Service and RemoteService add,
 * edit, read and delete comments on a discussion, return comment backgrounds, build the discussion
 * XML with reviewer colours, print an annotated PDF and cut an image into tiles. Three users and
 * one workflow process are built lazily and shared. The process has a Start activity and two
 * Review activities whose contributors are Anna and Ben, so Carl reviews nothing. Each test makes
 * its own discussion through Discussion, and results are checked both from the service answers and
 * by reading rows back through EngineData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using iTextSharp.text.pdf;
using QuavoVik;
using Welbeza.Solutions;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Review
{
    /// <summary>
    /// 006's review services as the AMF gateway calls them: one RemoteService per Flash session, over the message board,
    /// the file services of the ALServices host and the process manager. A discussion is a topic with the document under
    /// review, titled "&lt;name&gt;_&lt;process id&gt;", whose process has two reviewing activities (anna's and ben's).
    /// </summary>
    [Collection("ALServices")]
    public class QuavoVikTests
    {
        private const string Tenant = EngineData.Tenant;
        private const string Session = "6006";
        /// <summary>
        /// Lazy creates the users once, on first use. The array order fixes which id is Anna, Ben
        /// and Carl. m_Process reads Anna and Ben, so its first use also forces the users to be
        /// created.
        /// </summary>
        private static readonly Lazy<string[]> m_Users = new Lazy<string[]>(() => new string[] { User("anna"), User("ben"), User("carl") });
        private static readonly Lazy<string> m_Process = new Lazy<string>(() => Process());

        private static string Anna { get { return m_Users.Value[0]; } }
        private static string Ben { get { return m_Users.Value[1]; } }
        private static string Carl { get { return m_Users.Value[2]; } }

        private static string User(string Name)
        {
            // Six GUID characters are appended to the login so that repeated runs against the same
            // store don't clash on LOGINNAME. The created row's USERID is answered.
            return EngineData.Text(EngineData.Create("<USER><LOGINNAME>" + Name + Guid.NewGuid().ToString("N").Substring(0, 6) + "</LOGINNAME><FIRSTNAME>" + Name +
                "</FIRSTNAME><LASTNAME>Reviewer</LASTNAME></USER>"), "USERID");
        }

        private static string Process()
        {
            // The template's placeholders are the activity name, the STARTACTIVITY flag and extra
            // relation XML. Only the Start activity is a start, and no activity is an end. Each
            // Review activity gets one contributor.
            string strActivity = "<ACTIVITY><ACTIVITYNAME>{0}</ACTIVITYNAME><STARTACTIVITY>{1}</STARTACTIVITY><ENDACTIVITY>FALSE</ENDACTIVITY><STATUS>Active</STATUS>{2}</ACTIVITY>";
            return EngineData.Text(EngineData.Create("<WORKFLOWPROCESS><PROCESSNAME>Review</PROCESSNAME><PROCESS_ACTIVITY TYPE='RELATION'>" +
                string.Format(strActivity, "Start", "TRUE", "") +
                string.Format(strActivity, "Review", "FALSE", "<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + Anna + "</ACTIVITY_CONTRIBUTOR>") +
                string.Format(strActivity, "Review", "FALSE", "<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + Ben + "</ACTIVITY_CONTRIBUTOR>") +
                "</PROCESS_ACTIVITY></WORKFLOWPROCESS>"), "WORKFLOWPROCESSID");
        }

        /// <summary>
        /// A new discussion of a one-page PDF, which is also its file for approval; Service reads the description as the
        /// page's width X height.
        /// </summary>
        private static ulong Discussion(string Description = "Poster")
        {
            // The PDF goes to the temp folder under a GUID name. The using block closes the stream
            // after Document.Close, so the file is complete before its PATH is stored in the
            // topic.
            string strPdf = Path.Combine(Path.GetTempPath(), "review" + Guid.NewGuid().ToString("N") + ".pdf");
            iTextSharp.text.Document objDocument = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            using (FileStream objStream = new FileStream(strPdf, FileMode.Create))
            {
                PdfWriter.GetInstance(objDocument, objStream);
                objDocument.Open();
                objDocument.Add(new iTextSharp.text.Paragraph("The poster under review"));
                objDocument.Close();
            }
            // The FIELDNAME placeholder lets one template point both the TOPICATTACHMENTS binder
            // and the review's FILEFORAPPROVAL at the same PDF path.
            string strFile = "<FIELDNAME>{0}</FIELDNAME><PATH>" + strPdf + "</PATH><NAME>poster.pdf</NAME><DISPLAYNAME>poster.pdf</DISPLAYNAME>";
            // The title ends with "_" plus the shared process id, which ties the topic to the
            // review process. The topic's TOPICID is answered as a ulong.
            return ulong.Parse(EngineData.Text(EngineData.Create("<TOPIC><TOPICTITLE>poster.pdf_" + m_Process.Value + "</TOPICTITLE><TOPICDESCRIPTION>" + Description + "</TOPICDESCRIPTION>" +
                "<TOPICOWNER TYPE='RELATION'>" + Anna + "</TOPICOWNER><FILESYSTEM><BINDER><FIELDNAME>TOPICATTACHMENTS</FIELDNAME><NAME>MESSAGEBOARD_TOPIC_ATTACHMENTS</NAME><FILE>" +
                string.Format(strFile, "TOPICATTACHMENTS") + "</FILE></BINDER></FILESYSTEM><TOPIC_REVIEWDETAILS TYPE='RELATION'><PROCESSREVIEWDETAILS><FILESYSTEM><FILE>" +
                string.Format(strFile, "FILEFORAPPROVAL") + "</FILE></FILESYSTEM></PROCESSREVIEWDETAILS></TOPIC_REVIEWDETAILS></TOPIC>"), "TOPICID"));
        }

        private static string Base64(string Text)
        {
            // Builds the Base64 payloads of the print test, including the download file name
            // passed to CreatePrintDocument.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Text));
        }

        /// <summary>
        /// A Width x 30 PNG, a comment's background.
        /// </summary>
        private static byte[] Background(int Width)
        {
            // The PNG bytes are later compared byte for byte with what the services store and
            // serve, so the exact array matters, not just the image.
            using (Bitmap objBitmap = new Bitmap(Width, 30))
            using (MemoryStream objStream = new MemoryStream())
            {
                objBitmap.Save(objStream, ImageFormat.Png);
                return objStream.ToArray();
            }
        }

        [Fact]
        public void ACommentIsStoredWithItsCommentsXmlReadBackAndItsBackgroundGiven()
        {
            ulong ulDiscussion = Discussion();
            Comment objComment = new Comment();
            byte[] objBackground = Background(40);
            objComment.DiscussionID = ulDiscussion;
            objComment.AddedAt = "00:00:12";
            objComment.Background = Convert.ToBase64String(objBackground);

            // The last argument is a temporary id that AddComment echoes back in slot 0. Slot 1
            // holds the new post's id.
            List<string> listAdded = new Service().AddComment(objComment, Session, "English", Tenant, Ben, 7);
            string strPostID = listAdded[1];
            RemoteService objService = new RemoteService();
            // The background is found by the SCHEMAID of the post's Background.png file. The
            // answer holds the post id, an HTTP URL under the tenant's download path and the
            // last-but-one argument passed through.
            List<string> listBackground = objService.GetCommentBackground(EngineData.Text(EngineData.Find("POST", "POSTID", strPostID), "//FILE[NAME='Background.png']/SCHEMAID"),
                strPostID, Session, "English", Tenant, Ben, "viewer", ulong.Parse(strPostID));

            Assert.Equal("7", listAdded[0]);
            Assert.Equal(new List<string> { strPostID, ALSolutionCommon.GetHTTPDownloadFilePath(Tenant) + strPostID + "_Background.png", "viewer" }, listBackground);
            // The file is also written into the tenant's download folder as "<post
            // id>_Background.png".
            Assert.Equal(objBackground, File.ReadAllBytes(ALSolutionCommon.GetDownloadFilePath(Tenant) + strPostID + "_Background.png"));
            // GetComment's text carries AddedAt as an attribute, as it was set before saving.
            Assert.Contains("AddedAt=\"00:00:12\"", objService.GetComment(ulDiscussion, ulong.Parse(strPostID)));
        }

        /// <summary>
        /// Ben's comment with one annotation of Text and the background PNG through one Service: a new one when ID is 0,
        /// else an edit of the post ID. Answers what AddComment answers after the temp id (the post's id or an error).
        /// </summary>
        private static string SaveComment(Service Review, ulong Discussion, ulong ID, string Text, byte[] Background)
        {
            // CommentID 0 makes a new post, and any other value edits that post. The temporary id
            // 1 is ignored by the caller, which keeps only slot 1.
            Comment objComment = new Comment { DiscussionID = Discussion, CommentID = ID, Background = Convert.ToBase64String(Background) };
            objComment.AnnotationList.Add(new Annotation { text = Text });
            return Review.AddComment(objComment, Session, "English", Tenant, Ben, 1)[1];
        }

        [Fact]
        public void EditedCommentsReadBackWithTheirNewTextAndBackgroundAndADeletedOneIsNotEdited()
        {
            ulong ulDiscussion = Discussion("595X842");
            Service objReview = new Service();
            byte[][] arrBackgrounds = { Background(50), Background(60) };
            // Both comments start with the same 40-wide background. The edits then give them 50-
            // and 60-wide ones, so changed bytes show the backgrounds were replaced.
            string[] arrPosts = { SaveComment(objReview, ulDiscussion, 0, "Logo too small", Background(40)), SaveComment(objReview, ulDiscussion, 0, "Wrong photo", Background(40)) };

            // An edit answers the same post id rather than a new one.
            Assert.Equal(arrPosts[0], SaveComment(objReview, ulDiscussion, ulong.Parse(arrPosts[0]), "Logo far too small", arrBackgrounds[0]));
            Assert.Equal(arrPosts[1], SaveComment(objReview, ulDiscussion, ulong.Parse(arrPosts[1]), "Photo of May", arrBackgrounds[1]));

            Assert.Equal("Logo far too small", objReview.GetComment(ulDiscussion, ulong.Parse(arrPosts[0])).AnnotationList[0].text);
            // The discussion is read as Anna in another session. SortedSet makes the check
            // independent of comment order.
            Assert.Equal(new SortedSet<string> { "Logo far too small", "Photo of May" }, new SortedSet<string>(
                objReview.GetDiscussion(ulDiscussion, "6406", "English", Tenant, Anna, new List<string>()).CommentList.ConvertAll(objComment => objComment.AnnotationList[0].text)));
            for (int i = 0; i < arrPosts.Length; i++)
            {
                XmlDocument objPost = EngineData.Find("POST", "POSTID", arrPosts[i]);
                // Exactly one comments.xml must remain on each post, so an edit replaces the file
                // instead of adding one.
                Assert.Single(objPost.SelectNodes("//FILE[NAME='comments.xml']"));
                List<string> listBackground = objReview.GetCommentBackground(EngineData.Text(objPost, "//FILE[NAME='Background.png']/SCHEMAID"), arrPosts[i], "6406", "English", Tenant, Anna,
                    "viewer", ulong.Parse(arrPosts[i]));
                // The background is fetched over HTTP from the URL in slot 1 and must match the
                // bytes of that comment's edit.
                Assert.Equal(arrBackgrounds[i], new WebClient().DownloadData(listBackground[1]));
            }

            // A null answer means the delete worked. Editing the deleted post afterwards answers
            // text containing MESSAGEBOARDENGINE_POST_POSTUPDATIONFAILED, and the post row stays
            // gone.
            Assert.Null(objReview.DeleteComment(arrPosts[0], Session, "English", Tenant, Ben));
            Assert.Contains("MESSAGEBOARDENGINE_POST_POSTUPDATIONFAILED", SaveComment(objReview, ulDiscussion, ulong.Parse(arrPosts[0]), "Logo fine now", Background(40)));
            Assert.Null(EngineData.Find("POST", "POSTID", arrPosts[0]).SelectSingleNode("POSTCOLLECTION/POST"));
        }

        [Fact]
        public void AMalformedCommentAndAMissingBackgroundAnswerTheirOwnErrorTexts()
        {
            ulong ulDiscussion = Discussion();
            RemoteService objService = new RemoteService();
            // RemoteService takes the comment as an XML string. A null post id creates a post, and
            // the answer is its id.
            string strPostID = objService.AddComment(ulDiscussion, null, "<comment text='no background'/>", Session, "English", Tenant, Ben);

            // Unclosed XML gives an answer starting "An unexpected error occurred: " instead of a
            // post id.
            string strError = objService.AddComment(ulDiscussion, null, "<comment text='unclosed'", Session, "English", Tenant, Ben);
            // Asking with SCHEMAID "0" for a post that has no background puts "The file could not
            // be fetched." in the URL slot.
            List<string> listBackground = objService.GetCommentBackground("0", strPostID, Session, "English", Tenant, Ben, "viewer", ulong.Parse(strPostID));

            Assert.StartsWith("An unexpected error occurred: ", strError);
            Assert.Equal(new List<string> { strPostID, "The file could not be fetched.", "viewer" }, listBackground);
        }

        [Fact]
        public void TheDiscussionListsItsReviewersWithTheirColoursAndAllComments()
        {
            ulong ulDiscussion = Discussion();
            List<string> listReviewers = new List<string>();
            XmlDocument objDiscussion = new XmlDocument();
            foreach (string strUser in new string[] { Anna, Ben, Carl })
            {
                // TryParse checks that each answer is a numeric post id and not an error text.
                Assert.True(ulong.TryParse(new RemoteService().AddComment(ulDiscussion, null, "<comment text='by " + strUser + "'/>", Session, "English", Tenant, strUser), out ulong ulPost));
            }

            // GetDiscussion fills listReviewers and answers XML holding REVIEWERS, NONREVIEWERS
            // and POSTLIST.
            objDiscussion.LoadXml(new RemoteService().GetDiscussion(ulDiscussion, Session, "English", "", Tenant, Anna, listReviewers));

            Dictionary<string, string> dictColours = new Dictionary<string, string>();
            foreach (XmlElement objReviewer in objDiscussion.SelectNodes("DISCUSSION/REVIEWERS/REVIEWER"))
            {
                dictColours[objReviewer.GetAttribute("id")] = objReviewer.GetAttribute("color");
            }
            Assert.Equal(new SortedSet<string> { Anna, Ben }, new SortedSet<string>(listReviewers));
            Assert.Equal(new SortedSet<string> { Anna, Ben }, new SortedSet<string>(dictColours.Keys));
            // The two reviewers get two different colours from this set, in either order.
            Assert.Equal(new SortedSet<string> { "0xFF0000", "0x0000FF" }, new SortedSet<string>(dictColours.Values));
            Assert.Equal(3, objDiscussion.SelectNodes("DISCUSSION/POSTLIST/comment").Count);
            // Carl is a contributor of no Review activity, so he is listed as a non-reviewer with
            // his own colour.
            Assert.Equal("0xFFFF00", ((XmlElement)objDiscussion.SelectSingleNode("DISCUSSION/NONREVIEWERS/NONREVIEWER[@id='" + Carl + "']")).GetAttribute("color"));
            // The colours are kept with the discussion, after its description
            string strDescription = EngineData.Text(EngineData.Find("TOPIC", "TOPICID", ulDiscussion.ToString()), "//TOPICDESCRIPTION");
            // The stored description becomes the original text, then "$AL$", then " id:colour" for
            // each reviewer.
            Assert.StartsWith("Poster$AL$", strDescription);
            Assert.Contains(" " + Anna + ":" + dictColours[Anna], strDescription);
            Assert.Contains(" " + Ben + ":" + dictColours[Ben], strDescription);
        }

        [Fact]
        public void ADescriptionWithAnAmpersandIsKeptWithTheColours()
        {
            // The value goes into raw XML, so "&amp;" is stored as a plain "&".
            ulong ulDiscussion = Discussion("Poster &amp; flyer");

            new RemoteService().GetDiscussion(ulDiscussion, Session, "English", "", Tenant, Anna, new List<string>());

            // After the colours are appended, the description still begins with the plain
            // ampersand.
            Assert.StartsWith("Poster & flyer$AL$", EngineData.Text(EngineData.Find("TOPIC", "TOPICID", ulDiscussion.ToString()), "//TOPICDESCRIPTION"));
        }

        /// <summary>
        /// The text of each comment of the discussion as a new session of User reads it (GetDiscussion).
        /// </summary>
        private static List<string> CommentTexts(ulong Discussion, string SessionID, string User)
        {
            XmlDocument objDiscussion = new XmlDocument();
            List<string> listTexts = new List<string>();
            // Each call uses a new RemoteService and the caller's session id, so each read is a
            // separate session.
            objDiscussion.LoadXml(new RemoteService().GetDiscussion(Discussion, SessionID, "English", "", Tenant, User, new List<string>()));
            foreach (XmlElement objComment in objDiscussion.SelectNodes("DISCUSSION/POSTLIST/comment"))
            {
                listTexts.Add(objComment.GetAttribute("text"));
            }
            return listTexts;
        }

        [Fact]
        public void ACommentIsThereForEverySessionAndAnUpdatedCommentReadsBackWithItsNewText()
        {
            ulong ulDiscussion = Discussion();
            string strPostID = new RemoteService().AddComment(ulDiscussion, null, "<comment text='Logo too small'/>", Session, "English", Tenant, Ben);

            Assert.Equal(new List<string> { "Logo too small" }, CommentTexts(ulDiscussion, "6106", Anna));
            Assert.Equal(new List<string> { "Logo too small" }, CommentTexts(ulDiscussion, "6206", Carl));

            // Passing the existing post id updates that post and answers the same id.
            Assert.Equal(strPostID, new RemoteService().AddComment(ulDiscussion, strPostID, "<comment text='Logo far too small'/>", Session, "English", Tenant, Ben));
            Assert.Equal(new List<string> { "Logo far too small" }, CommentTexts(ulDiscussion, "6306", Anna));
        }

        [Fact]
        public void ThePrintIsAPdfWithTheAnnotationsAndCommentsStampedIn()
        {
            // The doubled braces are literal JSON braces for string.Format. The placeholders are
            // annoId, orderIndex, authorName and content.
            string strComment = "{{\"annoId\":\"{0}\",\"orderIndex\":{1},\"authorName\":\"{2}\",\"content\":\"{3}\",\"lastModified\":\"Tue Dec 12 10:00:00 GMT+0100 2023\",\"color\":255}}";
            // Two annotations, a1 and a2, are on page 1. The comments are tied to them by annoId,
            // and a1 carries two comments ordered by orderIndex.
            string strAnnotations = "<print><annotations>" +
                "<anchor data='" + Base64("{\"guid\":\"a1\",\"PageNo\":1,\"x\":100,\"y\":100,\"width\":20,\"height\":20,\"color\":16711680}") + "'/>" +
                "<area data='" + Base64("{\"guid\":\"a2\",\"PageNo\":1,\"x\":200,\"y\":300,\"width\":120,\"height\":60,\"color\":255}") + "'/></annotations><comments>" +
                "<comment data='" + Base64(string.Format(strComment, "a1", 0, "anna", "Logo too small")) + "'/>" +
                "<comment data='" + Base64(string.Format(strComment, "a1", 1, "ben", "Agreed")) + "'/>" +
                "<comment data='" + Base64(string.Format(strComment, "a2", 0, "ben", "Wrong photo")) + "'/></comments></print>";
            // A new session, whose download folder nothing has made yet
            ulong ulSession = 0;
            // GenerateUniqueID fills a fresh session id through the ref argument.
            ALCommon.GenerateUniqueID(ref ulSession);

            string strUrl = new RemoteService().CreatePrintDocument(strAnnotations, Discussion(), ulSession.ToString(), "English", Tenant, "", Anna, false, Base64("poster.pdf"));

            // Everything after "Param=" (6 characters) is URL-decoded, decrypted with DecryptURL
            // and parsed as a query string, which yields HTTPPath and DownloadFileName.
            string strQuery = new ALCommon().DecryptURL(HttpUtility.UrlDecode(strUrl.Substring(strUrl.IndexOf("Param=") + 6)));
            string strHttpPath = HttpUtility.ParseQueryString(strQuery)["HTTPPath"];
            byte[] objPdf = new WebClient().DownloadData(strHttpPath);
            List<string> listContents = new List<string>();
            // Each entry of page 1's Annots array is resolved with GetPdfObject and its Contents
            // read as Unicode. An annotation without Contents would make ToUnicodeString throw, so
            // the check below needs exactly the three comment annotations, in payload order.
            foreach (PdfObject objAnnotation in new PdfReader(objPdf).GetPageN(1).GetAsArray(PdfName.Annots).ArrayList)
            {
                listContents.Add(((PdfDictionary)PdfReader.GetPdfObject(objAnnotation)).GetAsString(PdfName.Contents).ToUnicodeString());
            }
            Assert.StartsWith("/" + Tenant + "/Common/ASPX/FileDownload.aspx?", strUrl);
            Assert.Equal("poster.pdf", HttpUtility.ParseQueryString(strQuery)["DownloadFileName"]);
            Assert.Equal("%PDF", Encoding.ASCII.GetString(objPdf, 0, 4));
            Assert.Equal(new List<string> { "Logo too small", "Agreed", "Wrong photo" }, listContents);
        }

        [Fact]
        public void AJpegWithoutADpiUnitIsCutIntoTilesOfAtMost500Pixels()
        {
            string strName = "tiles" + Guid.NewGuid().ToString("N") + ".jpg";
            using (Bitmap objBitmap = new Bitmap(700, 600))
            using (MemoryStream objStream = new MemoryStream())
            {
                objBitmap.Save(objStream, ImageFormat.Jpeg);
                byte[] arrJpeg = objStream.ToArray();
                arrJpeg[13] = 0;        // the JFIF density unit: none, libjpeg's default
                File.WriteAllBytes(ALSolutionCommon.GetDownloadFilePath(Tenant) + strName, arrJpeg);
            }

            // Slot 0 answers width, height, tile width and tile height. Slot 1 answers rows of
            // tiles, each tile a ByteArray.
            FluorineFx.AMF3.ArrayCollection objTiles = new RemoteService().GetImageTiles(strName, Tenant);

            ArrayList objRows = (ArrayList)objTiles[1];
            // 700 wide with 500-pixel tiles gives two columns, 500 and 200. 600 high gives two
            // rows, 500 and 100.
            Assert.Equal(new object[] { 700, 600, 500, 500 }, ((ArrayList)objTiles[0]).ToArray());
            Assert.Equal(new int[] { 2, 2 }, new int[] { objRows.Count, ((ArrayList)objRows[1]).Count });
            // The last tile, at row 1 column 1, is therefore 200 x 100 and is still a JPEG.
            using (Image objLast = Image.FromStream(new MemoryStream(((FluorineFx.AMF3.ByteArray)((ArrayList)objRows[1])[1]).ToArray())))
            {
                Assert.Equal(new Size(200, 100), objLast.Size);
                Assert.Equal(ImageFormat.Jpeg, objLast.RawFormat);
            }
        }

        [Fact]
        public void ADeletedCommentIsGone()
        {
            ulong ulDiscussion = Discussion();
            RemoteService objService = new RemoteService();
            string strPostID = objService.AddComment(ulDiscussion, null, "<comment text='to go'/>", Session, "English", Tenant, Anna);

            Assert.Null(objService.DeleteComment(strPostID, Session, "English", Tenant, Anna));

            // After the delete, GetComment answers null and the POST row is gone from the store.
            Assert.Null(objService.GetComment(ulDiscussion, ulong.Parse(strPostID)));
            Assert.Null(EngineData.Find("POST", "POSTID", strPostID).SelectSingleNode("POSTCOLLECTION/POST"));
        }
    }
}
