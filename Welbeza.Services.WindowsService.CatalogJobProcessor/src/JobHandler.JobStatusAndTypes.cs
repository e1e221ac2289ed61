/*
 * Works out the overall status of a catalog job and declares the data holders that rendition
 * generation fills in. GetCatalogerJobStatus sends one search request to the ALSearchWS web
 * service for the job's processed and total asset counts and for the processing status of each
 * related asset. It adds the asset currently being handled to the processed count. It then returns
 * "Done", "Error" or "In-Progress", or the caller's own status when the job has no detail rows.
 * The counts it reads are stored in handler fields, so other members can see them after a call.
 * The nested classes carry the file attributes of the original, preview and thumbnail renditions.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using XPath = System.Xml.XPath;
#region 8-Sep-2008(JIRA - AL-595 - Catalogjob service should be able to handle thumbnail generation for .dfont assets)
#endregion
#region 9-Sep-2008(JIRA #CI-414 Catalogjob service should be able to generate text-thumbnail for non-image file types.)
#endregion
using System.Threading;
#region 27-Feb-2009(JIRA #CI-13 Catalogjob service should be able to generate thumbnail/preview for video (QT/AVI/MG2/FLV rotation) assets accurately)
using System.Drawing.Drawing2D;
#endregion
using Welbeza.Services.WindowsService;
using Welbeza;
using Welbeza.WebServices.ALSearchWS;
namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    /// <summary>
    /// This class contains functions useful for processing catalog job for 
    /// generating/regenerating rendition.
    /// </summary>
    partial class JobHandler
    {
        /// <summary>
        /// Because it is static, one object is shared by every JobHandler instance, so locking on
        /// it serializes work across all handlers rather than within one.
        /// </summary>
        private static object Lock = new object();

        #region 24-Apr-09
        /// <summary>
        /// Derives the job's overall status from the stored counts plus the asset just finished.
        /// For example, stored 4 processed of 5 with CurrentAssetProcessingStatus "Done" gives 5 of
        /// 5, and the detail rows then decide the result. Any failed or empty search, missing count
        /// or exception yields "In-Progress". As a side effect it overwrites the
        /// NoOfProcessedAssets and iTotalAssets fields.
        /// </summary>
        private string GetCatalogerJobStatus(string JobID, string CurrentAssetProcessingStatus)
        {
            string PublishJobStatus = null;
            Search oSearch = null;
            string sSearchXml, sOutputXml = null, sLockedResult = null;
            XPath.XPathDocument oxpd = null;
            XPath.XPathNavigator oXN, oStatusProcessedAssetsXN, oStatusTotalAssetsXN = null;
            XPath.XPathNodeIterator xpiJobIterator = null;
            string sAssetStatus = null;
            XPath.XPathNavigator oCurrentLayoutAssetLogXN = null;
            try
            {
                oSearch = new Search();
                oSearch.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                oSearch.Timeout = GetWebServiceTimeout();

                //By Default the Service should assume that the Asset processing is in progress
                PublishJobStatus = "In-Progress";
                #region 12-Dec-08(RII-CW74 R6.1 Install_Configure_QA_Tool - Assets are getting published to media metadata server but not catalogued).
                // Asks for at most one CATALOGJOB matching the job ID, with its two counters and
                // the PROCESSINGSTATUS of each row reached through the
                // CATALOGJOB_PROCESSINGDETAILS relationship. Placeholders {0} to {4} are filled by
                // the next statement.
                sSearchXml = @"<SEARCH>
                                                <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                                <TARGETOBJECT>CATALOGJOB</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <MAXRESULTSIZE>1</MAXRESULTSIZE>
                                                <TARGETENTITY>
                                                  <FILTERLIST>
                                                    <FILTER>
                                                      <EXPRESSION>CATALOGJOBID</EXPRESSION>
                                                      <OPERATOR>EQUALTO</OPERATOR>
                                                      <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                    </FILTER>            
                                                  </FILTERLIST>
                                                  <SELECTLIST>
                                                    <EXPRESSION>
                                                      <FIELDNAME>CATALOGJOBID</FIELDNAME>
                                                      <ALIAS>CATALOGJOBID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>NOOFPROCESSEDASSETS</FIELDNAME>
                                                      <ALIAS>NOOFPROCESSEDASSETS</ALIAS>
                                                    </EXPRESSION> 
                                                    <EXPRESSION>
                                                      <FIELDNAME>TOTALASSETS</FIELDNAME>
                                                      <ALIAS>TOTALASSETS</ALIAS>
                                                    </EXPRESSION>                                                     
                                                  </SELECTLIST>           
                                                  <RELATIONSHIP NAME='CATALOGJOB_PROCESSINGDETAILS'>
                                                    <SELECTLIST>
                                                      <EXPRESSION>
                                                        <FIELDNAME>PROCESSINGSTATUS</FIELDNAME>
                                                        <ALIAS>PROCESSINGSTATUS</ALIAS>
                                                      </EXPRESSION>
                                                    </SELECTLIST>
                                                  </RELATIONSHIP>
                                                </TARGETENTITY>
                                              </SEARCH>";
                // Argument order must match the placeholders: session, user, tenant and language
                // fill the SESSIONINFO attributes, and JobID fills the filter value.
                sSearchXml = string.Format(sSearchXml, SessionID, UserID, TenantName, Language, JobID);
                #endregion
                // A non-empty return value is treated as a failed or locked result, so parsing is
                // skipped and the default "In-Progress" is returned. On success the response XML
                // comes back through the ref parameter.
                sLockedResult = oSearch.GetHierarchialData(sSearchXml, ref sOutputXml);

                if (string.IsNullOrEmpty(sLockedResult))
                {
                    oxpd = new XPath.XPathDocument(new StringReader(sOutputXml));

                    oXN = oxpd.CreateNavigator();

                    oStatusProcessedAssetsXN = oXN.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB/NOOFPROCESSEDASSETS");
                    oStatusTotalAssetsXN = oXN.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB/TOTALASSETS");

                    // Both counters must be present and non-empty. Otherwise the job cannot be
                    // judged complete and the status stays "In-Progress".
                    if ((oStatusTotalAssetsXN != null && !String.IsNullOrEmpty(oStatusTotalAssetsXN.Value)) && (oStatusProcessedAssetsXN != null && !String.IsNullOrEmpty(oStatusProcessedAssetsXN.Value)))
                    {
                        #region 20-Apr-09
                        // If TryParse fails, the field is set to 0, so an unparsable processed
                        // count becomes 0 (or 1 after the increment below). The return values are
                        // not checked.
                        Int32.TryParse(oStatusProcessedAssetsXN.Value, out NoOfProcessedAssets);
                        Int32.TryParse(oStatusTotalAssetsXN.Value, out iTotalAssets);
                        //AL-2956-CatalogJob Service is not updating the JobStatus correctly.
                        //for current asset - processing status would surely in Done or Error or Upload Failed.
                        if (string.Compare(CurrentAssetProcessingStatus, "In-Progress", true) != 0)
                        {
                            // The stored count does not yet include the asset being finished now.
                            // Any status other than "In-Progress" (compared case-insensitively)
                            // adds one: stored 4 becomes 5.
                            NoOfProcessedAssets++;
                        }
                        #endregion
                        // The raw TOTALASSETS text is compared with the decimal text of the
                        // incremented count. For example, total "5" against processed 5 gives "5"
                        // and "5", which are equal, so the job is treated as complete and the
                        // detail rows are examined.
                        if (oStatusTotalAssetsXN.Value != NoOfProcessedAssets.ToString())
                        {
                            PublishJobStatus = "In-Progress";
                        }
                        else
                        {
                            xpiJobIterator = oXN.Select("CATALOGJOBCOLLECTION/CATALOGJOB/CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS");

                            // With every asset counted but no detail rows returned, the caller's
                            // status for the current asset becomes the job status.
                            if (xpiJobIterator.Count == 0)
                            {
                                return CurrentAssetProcessingStatus;
                            }

                            // Rows are scanned in document order. "Done" keeps scanning, while
                            // "In-Progress" or "Error" stops at the first such row. For example,
                            // Done, Error, Done gives "Error", and Done, Done gives "Done". A row
                            // with any other status, or with no PROCESSINGSTATUS, leaves the
                            // status as it was, so rows holding only such values return
                            // "In-Progress".
                            foreach (XPath.XPathNavigator oJobProcessingRecord in xpiJobIterator)
                            {
                                oCurrentLayoutAssetLogXN = oJobProcessingRecord.SelectSingleNode("PROCESSINGSTATUS");
                                if (oCurrentLayoutAssetLogXN != null)
                                {
                                    sAssetStatus = oCurrentLayoutAssetLogXN.Value;

                                    if (string.Compare(sAssetStatus, "Done", true) == 0)
                                    {
                                        PublishJobStatus = "Done";
                                    }
                                    else if (string.Compare(sAssetStatus, "In-Progress", true) == 0)
                                    {
                                        PublishJobStatus = "In-Progress";
                                        break;
                                    }
                                    else if (string.Compare(sAssetStatus, "Error", true) == 0)
                                    {
                                        PublishJobStatus = "Error";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every exception, including a malformed response, is reported as "In-Progress",
                // so a failure never marks the job finished.
                PublishJobStatus = "In-Progress";
            }

            return PublishJobStatus;
        }
        #endregion
        #region "Variable Declration"

        #region 25-Mar-09
        /// <summary>
        /// Thumbnail rendition attributes. AssetPtr and AlertPtr start as the string "0", and
        /// IsFileCopiedToTempLocation starts as true. All other fields start at their type defaults
        /// until processing sets them.
        /// </summary>
        internal class ThumbnailAttributes
        {
            public string ThumbnailFileName;
            public string ThumbnailFilePath;
            public string ThumbnailFileExtension;
            public string ThumbnailFileFormat;
            public string ThumbnailGenerator;
            public long ThumbnailSize;
            public int ThumbnailHeight;
            public int ThumbnailWidth;
            public int ThumbnailDepth;
            public int ThumbnailDPI;
            public string IntermidiateThumFilePath;
            public bool IsFileCopiedToTempLocation = true;
            public int ThumbnailQuality;
            public string TempThumbFilePath;
            public string ThumbMacType;
            public string ThumbMacCreator;
            public bool ManagedGenerator;
            public string AssetPtr = "0";
            public string AlertPtr = "0";
            public ThumbnailAttributes()
            {
            }
        }
        /// <summary>
        /// Preview counterpart of ThumbnailAttributes, with the same defaults: the pointers start
        /// at "0" and the copied-to-temp flag starts as true.
        /// </summary>
        internal class PreviewAttributes
        {
            public string PreviewFileName;
            public string PreviewFilePath;
            public string PreviewFileExtension;
            public string PreviewFileFormat;
            public string PreviewGenerator;
            public long PreviewSize;
            public int PreviewHeight;
            public int PreviewWidth;
            public int PreviewDepth;
            public int PreviewDPI;
            public string IntermidiatePrvFilePath;
            public bool IsFileCopiedToTempLocation = true;
            public string TempPrvFilePath;
            public string PrvMacType;
            public string PrvMacCreator;
            public bool ManagedGenerator;
            public string AssetPtr = "0";
            public string AlertPtr = "0";
            public PreviewAttributes()
            {
            }
        }

        /// <summary>
        /// Attributes of the original file, with the same defaults as the rendition holders, plus a
        /// MetadataProcessor entry.
        /// </summary>
        internal class OriginalAttributes
        {
            public string OriginalFileName;
            public string OriginalFilePath;
            public string OriginalFileExtension;
            public string OriginalFileFormat;
            public long OriginalSize;
            public int OriginalHeight;
            public int OriginalWidth;
            public int OriginalDepth;
            public int OriginalDPI;
            public string IntermidiateOrgFilePath;
            public bool IsFileCopiedToTempLocation = true;
            public string TempOrgFilePath;
            public string OrgMacType;
            public string OrgMacCreator;
            public string OriginalGenerator;
            public bool ManagedGenerator;
            public string AssetPtr = "0";
            public string AlertPtr = "0";
            public string MetadataProcessor;
            public OriginalAttributes()
            {
            }
        }
        /// <summary>
        /// Per-job working state passed through rendition generation. The constructor creates the
        /// three attribute holders and the error builder, so these are non-null at construction.
        /// IsSuccess starts as true, so errors must clear it.
        /// </summary>
        internal class ThreadContext
        {
            public XmlNode ClonedDigitalAssetNode;
            public bool UseOriginalAsPreview;
            public bool PreviewExists;
            public bool ThumbnailExists;
            public bool IsBinHex;

            #region 27-May-09(AL-722: Asset attributes are getting populated irrespective of storage type.)
            public bool IsThumbBinHex;
            public bool IsPrvBinHex;
            #endregion
            public bool GenThumbFromPreview;
            public string ThbFromOrgGenerator;
            public XmlNode FormatDetails;
            public PreviewAttributes PreviewAttrObj;
            public ThumbnailAttributes ThumbnailAttrObj;
            public OriginalAttributes OriginalAttrObj;
            public ulong DigitalAssetID;
            public string ContentRevisionID;
            public bool IsSuccess = true;
            public StringBuilder ErrorMessage;
            public ulong SectionID;
            public bool OnMediaServer;
            public XmlNode JobNode;
            //AL-3380-We should be able to run the services with higher number of threads and different number of threads.
            public string TempFolderPath;
            #region 03-09-2012( R5 Transcoding to Mp4 Format for Flash Enabled Devices)
            public string ParentDigitalAssetName;
            #endregion
            #region 25-Sep-09(AL-1282: CatalogJob service should update the log with current directory/corresponding directory information for debugging purpose.)
            public string str_SectionPath;
            #endregion
            public string MediaProcessor;
            public int ObjectIDLD;
            public int ObjectIDLH;
            public ThreadContext()
            {
                PreviewAttrObj = new PreviewAttributes();
                ThumbnailAttrObj = new ThumbnailAttributes();
                OriginalAttrObj = new OriginalAttributes();
                ErrorMessage = new StringBuilder();
            }
        }

        /// <summary>
        /// Pairs a section ID with its OnMediaServer flag. Both values are set only through the
        /// constructor.
        /// </summary>
        internal class SectionDetails
        {
            public ulong SectionID;
            public bool OnMediaServer;
            public SectionDetails(ulong SectionID, bool OnMediaServer)
            {
                this.SectionID = SectionID;
                this.OnMediaServer = OnMediaServer;
            }
        }
        #endregion
        /// <summary>
        /// Private enum with two values, ERROR and EXCEPTION.
        /// </summary>
        private enum ErrorType { ERROR, EXCEPTION };
        #endregion
        #region 26-Aug-08(RII-CW74 R6 Cataloger-Categorizer-ML-Thumbnail(full screen preview) generation is not proper-#defect 2166-should show all thumbnail images in grid view)
        /// <summary>
        /// The three rendition kinds this handler deals with: the original file, its preview and
        /// its thumbnail.
        /// </summary>
        internal enum RenditionType { ORIGINAL, PREVIEW, THUMBNAIL };
        #endregion
    }
}
