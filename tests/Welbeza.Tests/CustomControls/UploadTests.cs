/*
 * Posts multipart forms to the example upload page and checks what lands on disk, what the page
 * answers, what the progress page reports and how the page's tenant scripts are served.
 * PreparePost downloads the page, scrapes its hidden fields and the upload button's ID and event
 * target, builds the multipart body and returns an unbuffered request for it. Each test then
 * writes that body, gets the response and reads the saved files from TargetFolder, deleting them
 * afterwards. GUID-based file names keep runs and tests from clashing in the shared folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace Welbeza.Tests.CustomControls
{
    /// <summary>
    /// ALUpload and ProgressModule through the example page the host serves (ALServices/UploadExample.aspx), posted
    /// as the page's upload button posts it: to ?UploadID=&lt;n&gt;, with the page's hidden fields.
    /// </summary>
    [Collection("ALServices")]
    public class UploadTests
    {
        /// <summary>
        /// The tests read saved files straight from this path, so they only see them when the host
        /// writes to the same file system.
        /// </summary>
        private const string TargetFolder = "/var/lib/welbeza/Uploads";
        /// <summary>
        /// Resolving against the service URL replaces its last path segment (unless it ends in a
        /// slash), so the page is looked for beside the service.
        /// </summary>
        private static readonly Uri PageUrl = new Uri(new Uri(ALCommon.GetWebServiceURL("ALInfrastructureWS")), "UploadExample.aspx");

        [Fact]
        public void BothPostedFilesAreSavedInTheControlsFolder()
        {
            string strName = Guid.NewGuid().ToString("N");
            int iUploadID;
            byte[] arrBody;
            HttpWebRequest objRequest = PreparePost(new string[] { strName + "-1.txt", strName + "-2.txt" },
                                                    new string[] { "first file\r\n", "second file" }, out iUploadID, out arrBody);
            // With write buffering off and ContentLength set, exactly arrBody.Length bytes must be
            // written here before GetResponse is called.
            using (Stream objStream = objRequest.GetRequestStream())
            {
                objStream.Write(arrBody, 0, arrBody.Length);
            }
            // The response is only disposed: getting it waits until the server has handled the
            // post, and the checks are made on disk.
            using (WebResponse objResponse = objRequest.GetResponse())
            {
            }

            // The trailing CRLF inside the first file must survive, so the server may strip only
            // the CRLF that precedes the next boundary.
            Assert.Equal("first file\r\n", File.ReadAllText(Path.Combine(TargetFolder, strName + "-1.txt")));
            Assert.Equal("second file", File.ReadAllText(Path.Combine(TargetFolder, strName + "-2.txt")));
            File.Delete(Path.Combine(TargetFolder, strName + "-1.txt"));
            File.Delete(Path.Combine(TargetFolder, strName + "-2.txt"));
        }

        [Fact]
        public void AnEmptyFileIsNotSavedAndShownAsAWarning()
        {
            string strName = Guid.NewGuid().ToString("N") + ".txt";
            int iUploadID;
            byte[] arrBody;
            // An empty content gives a part with zero bytes between its blank header line and the
            // CRLF before the next boundary.
            HttpWebRequest objRequest = PreparePost(new string[] { strName }, new string[] { "" }, out iUploadID, out arrBody);
            using (Stream objStream = objRequest.GetRequestStream())
            {
                objStream.Write(arrBody, 0, arrBody.Length);
            }
            using (StreamReader objResponse = new StreamReader(objRequest.GetResponse().GetResponseStream()))
            {
                // The exact markup, class and closing td included, is matched, so a change to the
                // page's warning markup fails this test.
                Assert.Contains("class=\"TextWarning\">0 byte files cannot be uploaded</td>", objResponse.ReadToEnd());
            }
            Assert.False(File.Exists(Path.Combine(TargetFolder, strName)));
        }

        [Fact]
        public void AFileOfATypeItsInputDoesNotAllowIsNotSaved()
        {
            string strName = Guid.NewGuid().ToString("N");
            int iUploadID;
            byte[] arrBody;
            // The page's second input takes text files only
            HttpWebRequest objRequest = PreparePost(new string[] { strName + "-1.txt", strName + "-2.csv" },
                                                    new string[] { "first file", "a,b" }, out iUploadID, out arrBody);
            using (Stream objStream = objRequest.GetRequestStream())
            {
                objStream.Write(arrBody, 0, arrBody.Length);
            }
            using (WebResponse objResponse = objRequest.GetResponse())
            {
            }

            // The csv of the second input is refused while the txt of the first is still saved, so
            // the refusal is per input, not for the whole post.
            Assert.False(File.Exists(Path.Combine(TargetFolder, strName + "-2.csv")));
            Assert.Equal("first file", File.ReadAllText(Path.Combine(TargetFolder, strName + "-1.txt")));
            File.Delete(Path.Combine(TargetFolder, strName + "-1.txt"));
        }

        [Fact]
        public void TheProgressPageReportsAnUploadWhileItRuns()
        {
            string strName = Guid.NewGuid().ToString("N") + ".bin";
            int iUploadID;
            byte[] arrBody;
            HttpWebRequest objRequest = PreparePost(new string[] { strName },
                                                    new string[] { new string('x', 2000000) }, out iUploadID, out arrBody);
            // The progress page is asked for the same ID the post carries in ?UploadID=.
            Uri objProgressUrl = new Uri(PageUrl, "ALProgressBar.aspx?ProgressID=" + iUploadID);
            List<int> lstPercents = new List<int>();

            // The body goes out slowly, in 30 blocks a tenth of a second apart, while the test reads the progress page.
            Task objUpload = Task.Run(() =>
            {
                using (Stream objStream = objRequest.GetRequestStream())
                {
                    // The last write takes the remainder through Math.Min; for 2,000,000 bytes
                    // alone that would be 28 blocks of 70,000 and one of 40,000.
                    for (int i = 0; i < arrBody.Length; i += 70000)
                    {
                        objStream.Write(arrBody, i, Math.Min(70000, arrBody.Length - i));
                        // The pause gives the polling loop time to see partial percentages;
                        // without it the upload could finish between two polls.
                        Thread.Sleep(100);
                    }
                }
                // GetResponse returns once the server has read the whole body; Close frees the
                // connection.
                objRequest.GetResponse().Close();
            });
            Stopwatch objWatch = Stopwatch.StartNew();
            using (WebClient objClient = new WebClient())
            {
                // The 30 s bound stops the loop if the upload stalls.
                while (!objUpload.IsCompleted && objWatch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    // Polls whose page has no Percent element, such as one made before the upload
                    // is registered, are skipped.
                    Match objPercent = Regex.Match(objClient.DownloadString(objProgressUrl), "id=\"Percent\">(\\d+)<");
                    if (objPercent.Success)
                    {
                        lstPercents.Add(int.Parse(objPercent.Groups[1].Value));
                    }
                    Thread.Sleep(100);
                }
                // Wait rethrows a failure of the upload task wrapped in an AggregateException.
                Assert.True(objUpload.Wait(TimeSpan.FromSeconds(30)));
                // The finished byte count equals arrBody.Length, so progress counts the whole
                // request body, fields and part headers included, not only the file's content.
                Assert.Contains("100</span>% (" + arrBody.Length + " of " + arrBody.Length + " bytes), finished", objClient.DownloadString(objProgressUrl));
            }
            // At least one poll must fall strictly between 0 and 100, which shows reporting during
            // the run and not only at its start or end.
            Assert.Contains(lstPercents, iPercent => iPercent > 0 && iPercent < 100);
            File.Delete(Path.Combine(TargetFolder, strName));
        }

        [Fact]
        public void ThePagesTenantScriptsAreServedAndAnUnknownPathAnswers404()
        {
            List<string> lstScripts = new List<string>();
            using (WebClient objClient = new WebClient())
            {
                // The capture stops at a quote or '?', so any query string on a script's src is
                // left out of the path.
                foreach (Match objScript in Regex.Matches(objClient.DownloadString(PageUrl), "src=\"(/SampleTenant/[^\"?]+)"))
                {
                    string strPath = objScript.Groups[1].Value;
                    lstScripts.Add(strPath);
                    // Each served script must match the file under the installation directory;
                    // TrimStart drops the leading slash before the join.
                    Assert.Equal(File.ReadAllText(ALCommon.GetInstallationDir() + strPath.TrimStart('/')), objClient.DownloadString(new Uri(PageUrl, strPath)));
                }
                // DownloadString throws a WebException for a 404, and its Response carries the
                // status.
                WebException objMissing = Assert.Throws<WebException>(() => objClient.DownloadString(new Uri(PageUrl, "/SampleTenant/Common/JS/Missing.js")));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)objMissing.Response).StatusCode);
            }
            // The list compares in order, so the page must reference exactly these two scripts, in
            // this order.
            Assert.Equal(new List<string> { "/SampleTenant/Common/JS/SpecialCharHandling.js", "/SampleTenant/Common/JS/Localization.js" }, lstScripts);
        }

        // The postback of the example page's upload button with the files: the page's hidden fields, the button as the
        // event target, and File1, File2... as the file inputs; the ID the page gave the upload comes back in UploadID.
        private static HttpWebRequest PreparePost(string[] arrFileNames, string[] arrContents, out int UploadID, out byte[] Body)
        {
            // The page is fetched anew for each post, so each post carries current hidden fields
            // and a fresh upload ID.
            string strPage;
            using (WebClient objClient = new WebClient())
            {
                strPage = objClient.DownloadString(PageUrl);
            }
            // The onclick text is HTML-encoded, &#39; being an apostrophe: group 1 is the numeric
            // upload ID, group 2 the event target up to the next ampersand.
            Match objButton = Regex.Match(strPage, "DoUpload_Upload1\\(&#39;(\\d+)&#39;,&#39;([^&]+)&#39;\\)");
            Dictionary<string, string> dictFields = new Dictionary<string, string>();
            // The pattern needs the attributes in the order type, name, id, value; a hidden field
            // written otherwise is not posted.
            foreach (Match objField in Regex.Matches(strPage, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                // Values are decoded because the page writes them HTML-encoded in attributes; a
                // repeated name keeps its last value.
                dictFields[objField.Groups[1].Value] = HttpUtility.HtmlDecode(objField.Groups[2].Value);
            }
            // Set after the scraped fields, so it overrides any __EVENTTARGET the page already
            // had.
            dictFields["__EVENTTARGET"] = objButton.Groups[2].Value;

            string strBoundary = "----" + Guid.NewGuid().ToString("N");
            StringBuilder sbBody = new StringBuilder();
            foreach (KeyValuePair<string, string> kvField in dictFields)
            {
                sbBody.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", strBoundary, kvField.Key, kvField.Value);
            }
            for (int i = 0; i < arrFileNames.Length; i++)
            {
                // File inputs are numbered from 0 in the order of arrFileNames.
                sbBody.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"Upload1$FileID_{1}\"; filename=\"{2}\"\r\n" +
                                    "Content-Type: application/octet-stream\r\n\r\n{3}\r\n", strBoundary, i, arrFileNames[i], arrContents[i]);
            }
            // The closing delimiter is the boundary followed by two dashes.
            sbBody.AppendFormat("--{0}--\r\n", strBoundary);

            UploadID = int.Parse(objButton.Groups[1].Value);
            // ContentLength below is set from these UTF-8 bytes, not from the string's length.
            Body = Encoding.UTF8.GetBytes(sbBody.ToString());
            HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(new Uri(PageUrl, "UploadExample.aspx?UploadID=" + UploadID));
            objRequest.Method = "POST";
            objRequest.ContentType = "multipart/form-data; boundary=" + strBoundary;
            objRequest.ContentLength = Body.Length;
            // Unbuffered, the body reaches the server as it is written, which is what lets the
            // progress test see a partial upload.
            objRequest.AllowWriteStreamBuffering = false;
            // The body is sent at once instead of waiting for the server's 100 Continue.
            objRequest.ServicePoint.Expect100Continue = false;
            return objRequest;
        }
    }
}
