/*
 * Turns artwork format definitions into Excel templates, reads filled templates back into
 * ARTWORKCOLLECTION XML, validates and annotates that XML for an editing grid, and builds
 * taxonomy-driven DAM search and form XML. It also passes calls through to the artwork producer,
 * DAM and search web services. Each constructor builds service headers from the session identity,
 * while SearchObj is recreated by every method that searches. Template, import, grid and
 * validation code share one set of column names: ARTWORKNAME, ARTWORKDESCRIPTION, WIDTH, HEIGHT,
 * ALTE_<id> and ALGE_<id>, plus Format_<id> sheet names. PrepareTaxonomyInputXML writes the
 * per-object file that GetOptions, GetDAMSearchXML and PrepareFormConfiguration read, so it must
 * run before them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Services;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using Microsoft.Office.Interop.Excel;
using Welbeza;
using Welbeza.CustomControls;
using Welbeza.WebServices.ALArtworkProducerWS;
using Welbeza.WebServices.ALSearchWS;
using Welbeza.WebServices.ALDAMWS;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.DAMFacade;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// Holds one artwork producer proxy and one DAM proxy, each configured once per instance with
    /// the caller's session, user, tenant and language, so an instance belongs to a single session.
    /// Other state is local to each call. The exceptions are SearchObj and the CacheManager
    /// entries, which are keyed by tenant or by session.
    /// </summary>
    public class ArtworkProducerFacade : BaseFacade
    {
        /// <summary>
        /// Delimiter separating the values of a multi-valued field
        /// </summary>
        private const string cStr_MultiselectDelimiter = "$AL$";

        // web service proxy object
        Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;
        /// <summary>
        /// Artwork producer service proxy. Its header and URL are set in the constructor, so
        /// ObjectReordering, CreateSectionOnPath and GetOptions all send the identity captured at
        /// construction time.
        /// </summary>
        ALArtworkProducerWS ALArtProducerWSObj;
        /// <summary>
        /// Search service proxy. No constructor sets it. Each method that searches assigns a new
        /// instance and sets its URL before calling, so the field only holds the instance created
        /// most recently.
        /// </summary>
        Search SearchObj;

        ALErrorCommon objError;
        /// <summary>
        /// DAM service header. It receives session, user, tenant and language but no SolutionName,
        /// even in the constructors that are given one.
        /// </summary>
        Welbeza.WebServices.ALDAMWS.ALServiceHeader RequestHeaderDAMWS;
        /// <summary>
        /// DAM service proxy that processFile uses for rendering. It is configured once in the
        /// constructor and reused for every call on this instance.
        /// </summary>
        Welbeza.WebServices.ALDAMWS.ALDAMWS objDAMWS;

        #region "Constructor"

        /// <summary>
        /// ArtworkProducer constructor
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID">User ID</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <param name="CurrentLanguage">Current Language</param>
        public ArtworkProducerFacade(string SessionID, string UserID, string TenantName,
            string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            //setting the header object to pass to credentials to webservice
            RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
            // Convert.ToUInt64 throws FormatException for non-numeric text and OverflowException
            // for negative numbers, so the session and user IDs must be unsigned decimal strings
            // or construction fails.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            // The proxy is created after its header is filled, so the header is attached in one
            // step. The endpoint URL is looked up by service name through
            // ALCommon.GetWebServiceURL.
            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new ALErrorCommon();

            //prepare DAM header object
            objDAMWS = new Welbeza.WebServices.ALDAMWS.ALDAMWS();
            // The DAM header repeats the same identity values because each generated proxy
            // declares its own header type, so the two proxies cannot share one header object.
            RequestHeaderDAMWS = new Welbeza.WebServices.ALDAMWS.ALServiceHeader();
            RequestHeaderDAMWS.SessionID = Convert.ToUInt64(SessionID);
            RequestHeaderDAMWS.UserID = Convert.ToUInt64(UserID);
            RequestHeaderDAMWS.TenantName = TenantName;
            RequestHeaderDAMWS.Language = CurrentLanguage;

            objDAMWS.ALServiceHeaderValue = RequestHeaderDAMWS;
            // Both proxies resolve their URLs here, at construction. A configuration change
            // therefore only affects instances created afterwards.
            objDAMWS.Url = ALCommon.GetWebServiceURL("ALDAMWS");
        }

        /// <summary>
        /// Artwork producer constructor
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID">User ID</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <param name="CurrentLanguage">Current Language</param>
        public ArtworkProducerFacade(string SessionID, string UserID, string TenantName,
            string CurrentLanguage, string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
            //setting the header object to pass to credentials to webservice
            RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
            // Same identity conversion as the four-argument constructor, with the same
            // numeric-string rules for SessionID and UserID.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            // Only the artwork producer header carries SolutionName. The DAM header below is built
            // without it.
            RequestHeader.SolutionName = SolutionName;

            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new ALErrorCommon();

            //prepare DAM header object
            objDAMWS = new Welbeza.WebServices.ALDAMWS.ALDAMWS();
            RequestHeaderDAMWS = new Welbeza.WebServices.ALDAMWS.ALServiceHeader();
            RequestHeaderDAMWS.SessionID = Convert.ToUInt64(SessionID);
            RequestHeaderDAMWS.UserID = Convert.ToUInt64(UserID);
            RequestHeaderDAMWS.TenantName = TenantName;
            RequestHeaderDAMWS.Language = CurrentLanguage;

            objDAMWS.ALServiceHeaderValue = RequestHeaderDAMWS;
            objDAMWS.Url = ALCommon.GetWebServiceURL("ALDAMWS");
        }

        /// <summary>
        /// Artwork producer constructor
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID">User ID</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <param name="CurrentLanguage">Current Language</param>
        /// <param name="SolutionName">Solution Name</param>
        /// <param name="ThemeName">Theme Name</param>
        public ArtworkProducerFacade(string SessionID, string UserID, string TenantName,
            string CurrentLanguage, string SolutionName, string ThemeName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, ThemeName)
        {
            //setting the header object to pass to credentials to webservice
            RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
            // Builds the same two proxies as the other constructors. ThemeName is passed only to
            // the base class; GenerateHTMLValueForTE and GenerateHTMLValueForGE later read it to
            // build image paths.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            RequestHeader.SolutionName = SolutionName;

            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new ALErrorCommon();

            //prepare DAM header object
            objDAMWS = new Welbeza.WebServices.ALDAMWS.ALDAMWS();
            RequestHeaderDAMWS = new Welbeza.WebServices.ALDAMWS.ALServiceHeader();
            RequestHeaderDAMWS.SessionID = Convert.ToUInt64(SessionID);
            RequestHeaderDAMWS.UserID = Convert.ToUInt64(UserID);
            RequestHeaderDAMWS.TenantName = TenantName;
            RequestHeaderDAMWS.Language = CurrentLanguage;

            objDAMWS.ALServiceHeaderValue = RequestHeaderDAMWS;
            objDAMWS.Url = ALCommon.GetWebServiceURL("ALDAMWS");
        }
        #endregion

        #region "Public Methods"

        #region Move Objects To New Location

        /// <summary>
        /// ObjectReordering method used to move objects to specified position
        /// </summary>
        /// <param name="InputXML"></param>
        /// <returns></returns>
        public string ObjectReordering(ref string InputXML)
        {
            string strReturn = null;

            try
            {
                // Begin and End log entries surround every service call. The End entry is written
                // in finally, so it is logged whether the call returns or throws.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerFacade.cs", SessionID, "Begin ObjectReordering");

                // InputXML is passed by reference, so after the call the caller's string holds
                // whatever the service wrote back.
                strReturn = ALArtProducerWSObj.ObjectReordering(ref InputXML);
                return strReturn;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerFacade.cs", SessionID, "End ObjectReordering");
            }
        }

        /// <summary>
        /// CreateSectionOnPath method to create the section on specified path
        /// </summary>
        /// <param name="SectionPath"></param>
        /// <param name="SectionID"></param>
        /// <returns></returns>
        public string CreateSectionOnPath(string SectionPath, out ulong SectionID)
        {
            string strReturn = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerFacade.cs", SessionID, "Begin CreateSectionOnPath");

                // The service returns a status string and sets SectionID through the out
                // parameter. Both are handed back unchanged.
                strReturn = ALArtProducerWSObj.CreateSectionOnPath(SectionPath, out SectionID);
                return strReturn;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerFacade.cs", SessionID, "End CreateSectionOnPath");
            }
        }
        #endregion

        #region Artwork producer methods

        #region Images Section
        #region Resize Image

        /// <summary>
        /// GetAspectRatio method used to resize image with aspect
        /// </summary>
        /// <param name="ActualHeight"></param>
        /// <param name="ActualWidth"></param>
        /// <param name="MaxHeight"></param>
        /// <param name="MaxWidth"></param>
        /// <param name="DestHeight"></param>
        /// <param name="DestWidth"></param>
        public static void GetAspectRatio(int ActualHeight, int ActualWidth,
            int MaxHeight, int MaxWidth, out int DestHeight, out int DestWidth)
        {
            // Scales an image so its longer side equals the larger of the two maximum bounds and
            // the other side keeps the aspect ratio. Example: actual 400 high by 200 wide with max
            // 100 by 80 gives a target of 100, a factor of 25 percent, and a result of 100 high by
            // 50 wide. Only the larger bound is used, so the shorter side is never checked against
            // the smaller bound.
            double ScaleFactor;
            double ScaleFactorThumb;
            double MaxImageThumbSize;

            // Both outputs stay 0 when either actual dimension is zero or negative, which also
            // avoids dividing by zero below.
            DestHeight = 0;
            DestWidth = 0;
            if (ActualHeight > 0 && ActualWidth > 0)
            {
                // Equal bounds take the height bound, which is the same number, so the target is
                // always the larger of MaxHeight and MaxWidth.
                if (MaxHeight > MaxWidth)
                    MaxImageThumbSize = MaxHeight;
                else if (MaxHeight < MaxWidth)
                    MaxImageThumbSize = MaxWidth;
                else
                    MaxImageThumbSize = MaxHeight;

                // A square image is treated like a tall one: the height gets the target and the
                // width is derived.
                if (ActualHeight > ActualWidth)
                {
                    ScaleFactor = ActualHeight;
                    DestHeight = Convert.ToInt32(MaxImageThumbSize);
                }
                else if (ActualHeight < ActualWidth)
                {
                    ScaleFactor = ActualWidth;
                    DestWidth = Convert.ToInt32(MaxImageThumbSize);
                }
                else
                {
                    ScaleFactor = ActualHeight;
                    DestHeight = Convert.ToInt32(MaxImageThumbSize);
                }

                // This is a percentage. MaxImageThumbSize / ScaleFactor * 100, divided by 100
                // again below, so 100/400 gives 25 and 200 * 25 / 100 gives 50.
                ScaleFactorThumb = MaxImageThumbSize / ScaleFactor * 100.0d;
                // Exactly one side was set above, so whichever is still 0 is the one to derive.
                if (DestHeight > 0)
                {
                    // Convert.ToInt32 rounds halves to even. Example: 4 high by 3 wide with a
                    // bound of 2 gives a factor of 50 and a width of 1.5, which becomes 2. A width
                    // of 2.5 would also become 2.
                    DestWidth = Convert.ToInt32(ActualWidth * ScaleFactorThumb / 100.0d);
                }
                else
                {
                    // A wide image derives its height the same way. Example: 200 high by 400 wide
                    // with a bound of 100 gives a factor of 25 and a height of 50.
                    DestHeight = Convert.ToInt32(ActualHeight * ScaleFactorThumb / 100.0d);
                }
            }
        }
        #endregion

        #region Display Artwork Status
        /// <summary>
        /// Convenience overload for artwork statuses. The string returned by the other overload is
        /// dropped, so the result arrives only through DisplayStatus.
        /// </summary>
        public void GetDisplayStatus(string ActualStatus, out string DisplayStatus)
        {
            GetDisplayStatus("Artwork", ActualStatus, out DisplayStatus);
        }

        /// <summary>
        /// Returns the same value it puts in DisplayStatus, so callers may use either.
        /// </summary>
        public string GetDisplayStatus(string EntityType, string ActualStatus, out string DisplayStatus)
        {
            string Key;
            string strLangXPath = "'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'";
            DisplayStatus = null;

            // Example: tenant T1, entity Artwork, solution AP and status Draft give the key
            // T1_Artwork_AP_Draft. The key uses the entity type as passed, while the XPath below
            // upper-cases it.
            Key = TenantName + "_" + EntityType + "_" + base.SolutionName + "_" + ActualStatus;
            // The display status is cached per tenant, entity type, solution and actual status. The cache
            // entry depends on the status file, so editing the file refreshes it.
            if (!CacheManager.IsCached(Key))
            {
                StringBuilder strStatusConfigPath = new StringBuilder(16);
                // The status file lives in the tenant configuration folder. XPathDocument throws
                // if the file cannot be read, so a missing file surfaces as an exception, not as
                // the raw-status fallback.
                strStatusConfigPath.Append(ALCommon.GetTenantConfigurationPath(TenantName) + "ArtworkProducer_StatusConfiguration.xml");

                XPathDocument XPathDocObj = new XPathDocument(strStatusConfigPath.ToString());
                if (XPathDocObj != null)
                {
                    XPathNavigator XPathNavRelatedObj = XPathDocObj.CreateNavigator();
                    if (XPathNavRelatedObj != null)
                    {
                        // translate upper-cases the NAME attribute so that the solution name
                        // matches case-insensitively against SolutionName.ToUpper().
                        XPathNavigator xpNav = XPathNavRelatedObj.SelectSingleNode("STATUS_CONFIGURATION/" + EntityType.ToUpper() +
                            "/SOLUTION[translate(@NAME," + strLangXPath + ")='" + base.SolutionName.ToUpper() +
                            "']/STATUS[ACTUALSTATUS/text()='" + ActualStatus + "']");

                        // EntityType becomes the element name, so Artwork reads
                        // STATUS_CONFIGURATION/ARTWORK. ActualStatus must equal the ACTUALSTATUS
                        // text exactly, including case.
                        if (xpNav != null)
                        {
                            // The matched STATUS must have a DISPLAYSTATUS child. Its InnerXml is
                            // what gets cached, so any markup inside it is returned with its tags.
                            DisplayStatus = xpNav.SelectSingleNode("DISPLAYSTATUS").InnerXml;
                            CacheManager.AddCacheItem(Key, DisplayStatus, strStatusConfigPath.ToString());
                        }
                        else
                        {
                            // An unmatched status falls back to the raw value and is not cached,
                            // so the file is read again on the next call.
                            DisplayStatus = ActualStatus;
                        }
                    }
                }
            }
            else
            {
                // A cache hit returns the cached object's ToString without reading the file.
                DisplayStatus = CacheManager.GetCacheItem(Key).ToString();
            }
            return DisplayStatus;
        }
        #endregion

        #region Artwork Generation
        /// <summary>
        /// GetArtworkJobPath method to return path of the specified job
        /// </summary>
        /// <param name="JobID"></param>
        /// <returns></returns>
        public string GetArtworkJobPath(string JobID)
        {
            string SharedDriveRootPath;
            string strJobPath = null;

            // SHAREDDRIVEROOT overrides the installation directory as the root. The job folder is
            // created on demand, so callers always receive an existing directory.
            SharedDriveRootPath = ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
            if (!string.IsNullOrEmpty(SharedDriveRootPath))
            {
                strJobPath = SharedDriveRootPath;
            }
            else
            {
                strJobPath = ALCommon.GetInstallationDir();
            }
            // Example: root D:\Share, tenant T1 and job 42 give
            // D:\Share\MediaProcessor\BatchArtworkJob\T1\42.
            strJobPath = strJobPath + "\\MediaProcessor\\BatchArtworkJob\\" + TenantName + "\\" + JobID;
            // Directory.CreateDirectory also creates any missing parent folders, so a fresh root
            // works on first use.
            if (!Directory.Exists(strJobPath))
                Directory.CreateDirectory(strJobPath);
            return strJobPath;
        }

        #region Generate Artwork Collection XML From Excel

        /// <summary>
        /// GenerateArtworkCollectionXMLFromExcel method used to create the 
        /// Excel path and load all the files in the dataTable
        /// </summary>
        /// <param name="ExcelFilePath"></param>
        /// <returns></returns>
        public string GenerateArtworkCollectionXMLFromExcel(string ExcelFilePath)
        {
            string strConnection = null;
            OleDbConnection oObjConnection = null;
            DataSet ds = null;
            OleDbDataAdapter da = null;
            System.Data.DataTable dtSchema = null;
            string strTableName = null;
            System.Data.DataTable dtTemp = null;
            string strSelectQry = null;
            string strFormatID = null;
            StringBuilder sbXMLData = null;
            string strArtworkXML = null;

            try
            {
                sbXMLData = new StringBuilder(255);
                //Load the Relevant Spread sheet in data table
                strConnection = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + ExcelFilePath
                    + ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1'";
                da = new OleDbDataAdapter();
                // HDR=Yes makes the first row of each selected range supply the column names.
                // IMEX=1 makes the provider read mixed-type columns as text, so numbers and codes
                // arrive as strings.
                oObjConnection = new OleDbConnection(strConnection);
                oObjConnection.Open();

                // The schema lists every table the provider exposes in the workbook. Lookup_
                // sheets and any other entries are dropped by the Format_ prefix test below.
                dtSchema = oObjConnection.GetSchema("Tables");
                // The single root is written by hand so that rows from every Format_ sheet end up
                // under one ARTWORKCOLLECTION element.
                sbXMLData.Append("<ARTWORKCOLLECTION>");
                foreach (DataRow row in dtSchema.Rows)
                {
                    strTableName = row["TABLE_NAME"].ToString();
                    if (strTableName.StartsWith("Format_", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The DataSet name becomes the root element of the GetXml output, which is
                        // why that root is stripped afterwards. A fresh DataSet per sheet keeps
                        // earlier rows from being serialized again.
                        ds = new DataSet("ARTWORKCOLLECTION");
                        dtTemp = new System.Data.DataTable();
                        // Naming the table ARTWORK makes each spreadsheet row an ARTWORK element
                        // with one child per column, named after the row 4 field names such as
                        // ALTE_12.
                        dtTemp.TableName = "ARTWORK";
                        // The sheet name is expected as "Format_<id>" and OLE DB reports it with a
                        // trailing "$", so the ID is the text after the last underscore with "$"
                        // removed.
                        strFormatID = strTableName.Substring(strTableName.LastIndexOf('_') + 1);
                        strFormatID = strFormatID.Replace("$", "");
                        // Reads from A4 so that row 4, the hidden row of field names written by
                        // GenerateLookupAndFormatSheetForFormat, becomes the column header
                        // (HDR=Yes). Data rows start at row 5. Rows with an empty ARTWORKNAME are
                        // dropped. The sheet's format ID is injected as a constant FORMATID column
                        // so that rows from several sheets can be told apart later.
                        strSelectQry = "Select * ,'" + strFormatID.Replace("'", "''") + "' as FORMATID from [" + strTableName + "a4:iv2000] where ARTWORKNAME <> ''";
                        da.SelectCommand = new OleDbCommand(strSelectQry, oObjConnection);
                        // The range A4:IV2000 limits the read to columns A through IV and rows up
                        // to 2000, so data rows 5 to 2000 are read. A blank ARTWORKNAME is null to
                        // the provider, which also fails the <> '' test.
                        da.Fill(dtTemp);
                        ds.Tables.Add(dtTemp);
                        // GetXml leaves out columns whose value is null, so a blank cell produces
                        // no element at all. ValidateArtworkCollectionXML adds the missing
                        // elements later.
                        strArtworkXML = ds.GetXml();
                        // Each sheet is serialized on its own DataSet, so only the inner ARTWORK
                        // rows are kept. They are appended under the single outer
                        // ARTWORKCOLLECTION root.
                        sbXMLData.Append(ALCommon.GetInnerValue(ref strArtworkXML, "<ARTWORKCOLLECTION>", "</ARTWORKCOLLECTION>"));
                    }
                }
                sbXMLData.Append("</ARTWORKCOLLECTION>");
                // Example result:
                // <ARTWORKCOLLECTION><ARTWORK><ARTWORKNAME>Box</ARTWORKNAME>...<FORMATID>7</FORMATID></ARTWORK>...</ARTWORKCOLLECTION>,
                // with ARTWORK elements from every Format_ sheet in schema order.
                return sbXMLData.ToString();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                // Cleanup runs after success and after failure. The adapter is disposed and the
                // connection that this method opened is closed.
                da.Dispose();
                oObjConnection.Close();
            }
        }
        #endregion Generate Artwork Collection XML From Excel

        #region Generate Grid XML From Artwork Collection XML

        /// <summary>
        /// GenerateGridXMLFromArtworkCollectionXML method used to transform XML structure to grid structure
        /// </summary>
        /// <param name="ArtworkCollectionXML"></param>
        /// <returns></returns>
        public string GenerateGridXMLFromArtworkCollectionXML(string ArtworkCollectionXML)
        {
            XslCompiledTransform objXSLTransform = null;
            string strXSLTPath = null;
            TextWriter objTW = null;
            XmlTextWriter objXmlTW = null;
            StringBuilder sbGridXML = null;
            XPathDocument XPathDocObjInput = null;
            XPathNavigator XPathNavObjInput = null;

            try
            {
                sbGridXML = new StringBuilder(255);

                // The stylesheet is resolved per tenant and solution, so each solution can shape
                // its grid differently from the same collection XML.
                strXSLTPath = ALSolutionCommon.GetXSLTPath(TenantName, SolutionName) + "ArtworkCollectionXMLToGridXML.xslt";
                objXSLTransform = new System.Xml.Xsl.XslCompiledTransform();
                objTW = new StringWriter(sbGridXML);
                // The XML writer writes into sbGridXML through the StringWriter, so the builder
                // holds the transformed output once Transform returns.
                objXmlTW = new XmlTextWriter(objTW);

                // The stylesheet is loaded and compiled on every call; nothing is kept between
                // calls.
                objXSLTransform.Load(strXSLTPath);
                // The input string is parsed into a read-only XPathDocument, which is all the
                // transform needs to read.
                XPathDocObjInput = new XPathDocument(new StringReader(ArtworkCollectionXML));
                XPathNavObjInput = XPathDocObjInput.CreateNavigator();
                objXSLTransform.Transform(XPathNavObjInput, objXmlTW);
                return sbGridXML.ToString();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }
        #endregion Generate Grid XML From Artwork Collection XML

        #region Generate Format Template Excel
        /// <summary>
        /// Function for generating format template excel on the basis of the format selected
        /// </summary>
        /// <param name="FormatIDCollection">Collection of selected format IDs</param>
        /// <param name="ExcelFilePath"></param>
        /// <returns></returns>
        public string GenerateFormatTemplateExcel(StringCollection FormatIDCollection, out string ExcelFilePath)
        {
            StringBuilder strbldrSelectedFomatIDs = null;
            StringBuilder sbReqXML = null;
            string strResponse = null;
            string strOutputXML;
            int iLoopVariable;
            XPathDocument xpDocApplicationConfigFormatLkp;
            XPathNavigator xpNavApplicationConfigFormatLkp;
            XPathNodeIterator xpResultNodeIteratorFormat;
            ApplicationClass ExcelApplicationObject = null;
            WorkbookClass ExcelWorkbookObj = null;
            string strConfigFilePath = null;
            string strFileName = null;

            try
            {
                // ExcelFilePath is cleared first, so every early return or exception leaves the
                // caller with null. A path is only set when the workbook is about to be saved.
                ExcelFilePath = null;
                strbldrSelectedFomatIDs = new StringBuilder(50);
                sbReqXML = new StringBuilder(150);

                // Starts a separate Excel application through COM. The finally block closes the
                // workbook without saving and quits the application, on success and on failure.
                ExcelApplicationObject = new ApplicationClass();
                // GetInstallationDir is joined to the tenant name without a separator, so the
                // template is read from <install dir><tenant>\ALOffice2007Template.xls.
                strConfigFilePath = ALCommon.GetInstallationDir() + TenantName + "\\ALOffice2007Template.xls";
                // The new workbook is created from the tenant's .xls template file, so any sheets
                // it already contains are kept beside the generated ones.
                ExcelWorkbookObj = ExcelApplicationObject.Workbooks.Add(strConfigFilePath) as WorkbookClass;

                // Joins the IDs with commas for the IN filter. Example: 3, 7 and 9 give "3,7,9",
                // placed into "(3,7,9)" below.
                for (iLoopVariable = 0; iLoopVariable < FormatIDCollection.Count; iLoopVariable++)
                {
                    // An empty collection leaves the builder empty, and the filter below becomes
                    // an empty IN list.
                    if (iLoopVariable == 0)
                    {
                        strbldrSelectedFomatIDs.Append(FormatIDCollection[iLoopVariable]);

                    }
                    else
                    {
                        strbldrSelectedFomatIDs.Append("," + FormatIDCollection[iLoopVariable]);
                    }
                }
                // The request fetches each selected format with its FORMATINFO sizes, its pages
                // sorted by ARTWORKPAGEORDER, groups sorted by ELEMENTGROUPORDER, non-hidden text
                // elements with their options, and only the graphic elements that allow external
                // file upload. Elements are sorted by ELEMENTDISPLAYORDER. Placeholders 0 to 4 are
                // the ID list, language, tenant, user and session.
                sbReqXML.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>FORMAT</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>FORMATID</FIELDNAME>
				                                                <ALIAS>FORMATID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>FORMATTYPE</FIELDNAME>
				                                                <ALIAS>FORMATTYPE</ALIAS>
			                                                </EXPRESSION>
                                                            <EXPRESSION>
				                                                <FIELDNAME>FORMATNAME</FIELDNAME>
				                                                <ALIAS>FORMATNAME</ALIAS>
			                                                </EXPRESSION>
                                                            <EXPRESSION>
				                                                <FIELDNAME>FORMATDESCRIPTION</FIELDNAME>
				                                                <ALIAS>FORMATDESCRIPTION</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>FORMATID</EXPRESSION>
				                                                <OPERATOR>IN</OPERATOR>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
			                                                </FILTER>
		                                                </FILTERLIST>
		                                                <RELATIONSHIP NAME='FORMAT_FORMATINFO'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>FORMATINFOID</FIELDNAME>
					                                                <ALIAS>FORMATINFOID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>ALLOWRESIZING</FIELDNAME>
					                                                <ALIAS>ALLOWRESIZING</ALIAS>
				                                                </EXPRESSION>   
                                                                <EXPRESSION>
					                                                <FIELDNAME>MINFORMATHEIGHT</FIELDNAME>
					                                                <ALIAS>MINFORMATHEIGHT</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>MAXFORMATHEIGHT</FIELDNAME>
					                                                <ALIAS>MAXFORMATHEIGHT</ALIAS>
				                                                </EXPRESSION>   
                                                                <EXPRESSION>
					                                                <FIELDNAME>MINFORMATWIDTH</FIELDNAME>
					                                                <ALIAS>MINFORMATWIDTH</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>MAXFORMATWIDTH</FIELDNAME>
					                                                <ALIAS>MAXFORMATWIDTH</ALIAS>
				                                                </EXPRESSION> 
                                                                <EXPRESSION>
					                                                <FIELDNAME>FORMATDIMENSIONUNIT</FIELDNAME>
					                                                <ALIAS>FORMATDIMENSIONUNIT</ALIAS>
				                                                </EXPRESSION> 
			                                                </SELECTLIST>
                                                        </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>ARTWORKPAGEID</FIELDNAME>
					                                                <ALIAS>ARTWORKPAGEID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>ARTWORKPAGEORDER</FIELDNAME>
					                                                <ALIAS>ARTWORKPAGEORDER</ALIAS>
				                                                </EXPRESSION>                                                            
			                                                </SELECTLIST>
                                                            <SORTLIST>
		                                                        <SORTEXPRESSION>
			                                                        <SORTORDER>ASC</SORTORDER>				                                                    
			                                                        <COLUMNNAME>ARTWORKPAGEORDER</COLUMNNAME>
		                                                        </SORTEXPRESSION>
	                                                        </SORTLIST>
			                                                <RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>
				                                                <SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>ELEMENTGROUPID</FIELDNAME>
						                                                <ALIAS>ELEMENTGROUPID</ALIAS>
					                                                </EXPRESSION>
                                                                    <EXPRESSION>
						                                                <FIELDNAME>ELEMENTGROUPORDER</FIELDNAME>
						                                                <ALIAS>ELEMENTGROUPORDER</ALIAS>
					                                                </EXPRESSION>
				                                                </SELECTLIST>
                                                                <SORTLIST>
			                                                        <SORTEXPRESSION>
				                                                        <SORTORDER>ASC</SORTORDER>				                                                    
				                                                        <COLUMNNAME>ELEMENTGROUPORDER</COLUMNNAME>
			                                                        </SORTEXPRESSION>
		                                                        </SORTLIST>
				                                                <RELATIONSHIP NAME='ELEMENTGROUP_TEXTELEMENT'>
                                                                     <FILTERLIST>
			                                                            <FILTER>
				                                                            <EXPRESSION>ISHIDDEN</EXPRESSION>
				                                                            <OPERATOR>EQUALTO</OPERATOR>
				                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
			                                                            </FILTER>
		                                                            </FILTERLIST>
                                                                    <SELECTLIST>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>TEXTELEMENTID</FIELDNAME>
						                                                    <ALIAS>TEXTELEMENTID</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>TEXTTAGNAME</FIELDNAME>
						                                                    <ALIAS>TEXTTAGNAME</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>TEXTELEMENTNAME</FIELDNAME>
						                                                    <ALIAS>TEXTELEMENTNAME</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>EDITABLE</FIELDNAME>
						                                                    <ALIAS>EDITABLE</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>TEXTELEMENTTYPE</FIELDNAME>
						                                                    <ALIAS>TEXTELEMENTTYPE</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>ISMANDATORY</FIELDNAME>
						                                                    <ALIAS>ISMANDATORY</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>MAXCHARSALLOWED</FIELDNAME>
						                                                    <ALIAS>MAXCHARSALLOWED</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>ISHIDDEN</FIELDNAME>
						                                                    <ALIAS>ISHIDDEN</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>BELONGSTOSET</FIELDNAME>
						                                                    <ALIAS>BELONGSTOSET</ALIAS>
					                                                    </EXPRESSION>
					                                                    <EXPRESSION>
						                                                    <FIELDNAME>DATATYPE</FIELDNAME>
						                                                    <ALIAS>DATATYPE</ALIAS>
					                                                    </EXPRESSION>
                                                                        <EXPRESSION>
						                                                    <FIELDNAME>ELEMENTDISPLAYORDER</FIELDNAME>
						                                                    <ALIAS>ELEMENTDISPLAYORDER</ALIAS>
					                                                    </EXPRESSION>
                                                                        <EXPRESSION>
						                                                    <FIELDNAME>FIELDNODE</FIELDNAME>
						                                                    <ALIAS>FIELDNODE</ALIAS>
					                                                    </EXPRESSION>
				                                                    </SELECTLIST>
                                                                    <SORTLIST>
			                                                            <SORTEXPRESSION>
				                                                            <SORTORDER>ASC</SORTORDER>				                                                    
				                                                            <COLUMNNAME>ELEMENTDISPLAYORDER</COLUMNNAME>
			                                                            </SORTEXPRESSION>
		                                                            </SORTLIST>
                                                                <RELATIONSHIP NAME='TEXTELEMENT_OPTION'/>
                                                                </RELATIONSHIP>
				                                                <RELATIONSHIP NAME='ELEMENTGROUP_GRAPHICELEMENT'>
                                                                    <FILTERLIST>
			                                                            <FILTER>
				                                                            <EXPRESSION>ALLOWEXTERNALFILEUPLOAD</EXPRESSION>
				                                                            <OPERATOR>EQUALTO</OPERATOR>
				                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
			                                                            </FILTER>
		                                                            </FILTERLIST>
                                                                    <SELECTLIST>
                                                                        <EXPRESSION>
						                                                    <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
						                                                    <ALIAS>GRAPHICELEMENTID</ALIAS>
					                                                    </EXPRESSION>
                                                                        <EXPRESSION>
						                                                    <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
						                                                    <ALIAS>GRAPHICTAGNAME</ALIAS>
					                                                    </EXPRESSION>
                                                                        <EXPRESSION>
						                                                    <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>
						                                                    <ALIAS>GRAPHICELEMENTNAME</ALIAS>
					                                                    </EXPRESSION>
                                                                        <EXPRESSION>
						                                                    <FIELDNAME>ELEMENTDISPLAYORDER</FIELDNAME>
						                                                    <ALIAS>ELEMENTDISPLAYORDER</ALIAS>
					                                                    </EXPRESSION>
                                                                    </SELECTLIST> 
                                                                    <SORTLIST>
			                                                            <SORTEXPRESSION>
				                                                            <SORTORDER>ASC</SORTORDER>				                                                    
				                                                            <COLUMNNAME>ELEMENTDISPLAYORDER</COLUMNNAME>
			                                                            </SORTEXPRESSION>
		                                                            </SORTLIST>
                                                                </RELATIONSHIP>
			                                                </RELATIONSHIP>
		                                                </RELATIONSHIP>
	                                                </TARGETENTITY>
	                                                <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                                </SEARCH>", strbldrSelectedFomatIDs, CurrentLanguage, TenantName, UserID, SessionID);
                //Perform the search with filter
                SearchObj = new Search();
                // A new search proxy is created for this lookup; the artwork producer proxy is not
                // involved.
                SearchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                strOutputXML = null;
                // GetHierarchialData returns an error message as its result and the hierarchical
                // data through strOutputXML, which is reset to null just before the call.
                strResponse = SearchObj.GetHierarchialData(sbReqXML.ToString(), ref strOutputXML);
                // A non-empty response from the search service is an error message. It is returned
                // before anything is saved, so ExcelFilePath stays null.
                if (!string.IsNullOrEmpty(strResponse))
                {
                    return strResponse;
                }
                //Search for metadata node for format component
                //Apply filter to selection selected string collection containts format IDs
                xpDocApplicationConfigFormatLkp = new XPathDocument(new StringReader(strOutputXML));
                xpNavApplicationConfigFormatLkp = xpDocApplicationConfigFormatLkp.CreateNavigator();
                // Each FORMAT node becomes one Format_ sheet, plus one hidden Lookup_ sheet when
                // it has text options.
                xpResultNodeIteratorFormat = xpNavApplicationConfigFormatLkp.Select("FORMATCOLLECTION/FORMAT");
                GenerateLookupAndFormatSheetForFormat(ExcelWorkbookObj, xpResultNodeIteratorFormat);
                //Save the file if format collection count is 1 then filename will be FormatName_Template.xls
                //else it will be FormatTemplate.xls
                if (FormatIDCollection.Count == 1)
                {
                    // With a single ID, the first FORMAT's name becomes the file name. That node
                    // must exist or this line throws.
                    strFileName = xpNavApplicationConfigFormatLkp.SelectSingleNode("FORMATCOLLECTION/FORMAT/FORMATNAME").Value;
                    // ReplaceSpecialCharacters adjusts the name in place before it becomes part of
                    // the file name.
                    FormatFacade.ReplaceSpecialCharacters(ref strFileName);
                    // Example: format name Poster gives Poster_Template.xls in the session
                    // download folder returned by GetDownloadFilePath.
                    ExcelFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + strFileName + "_Template.xls";
                }
                else
                {
                    ExcelFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + "FormatTemplate.xls";
                }
                // An existing file is deleted first because SaveAs would otherwise prompt or fail
                // on an existing target.
                if (File.Exists(ExcelFilePath))
                {
                    File.Delete(ExcelFilePath);
                }
                // Saved as Excel 97-2003 (.xls), which matches the "Excel 8.0" setting used by the
                // OLE DB readers above.
                ExcelWorkbookObj.SaveAs(ExcelFilePath, XlFileFormat.xlExcel8, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                //Release and close the excel workbook, kill the excel application instance
                ExcelWorkbookObj.Close(false, Type.Missing, Type.Missing);
                // Quit ends the Excel application started above, after its workbook has been
                // closed.
                ExcelApplicationObject.Quit();
            }
            // Reached only after a successful save. Null means success, and ExcelFilePath then
            // holds the saved file.
            return null;
        }
        #endregion Generate Format Template Excel

        #region Validate Format Excel
        /// <summary>
        /// Returns true only when the workbook has at least one Format_ sheet and every such
        /// sheet's ID is in FormatIDCollection. A requested ID without a sheet does not cause
        /// failure.
        /// </summary>
        public bool ValidateFormatExcel(StringCollection FormatIDCollection, string ExcelFilePath)
        {
            string strConnection = null;
            OleDbConnection oObjConnection = null;
            OleDbDataAdapter da = null;
            System.Data.DataTable dtSchema = null;
            string strTableName = null;
            string strFormatID = null;

            try
            {
                //Load the Relevant Spread sheet in data table
                strConnection = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + ExcelFilePath
                    + ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1'";
                da = new OleDbDataAdapter();
                oObjConnection = new OleDbConnection(strConnection);
                // Uses the same provider settings as the importer, so both methods see the
                // workbook's sheets the same way.
                oObjConnection.Open();

                dtSchema = oObjConnection.GetSchema("Tables");
                foreach (DataRow row in dtSchema.Rows)
                {
                    strTableName = row["TABLE_NAME"].ToString();
                    if (strTableName.StartsWith("Format_", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Example: sheet Format_15$ gives the ID 15. StringCollection.Contains
                        // then compares it case-sensitively with the requested IDs.
                        strFormatID = strTableName.Substring(strTableName.LastIndexOf('_') + 1);
                        strFormatID = strFormatID.Replace("$", "");
                        // Any Format_ sheet whose ID was not requested makes the whole workbook
                        // fail validation.
                        if (!FormatIDCollection.Contains(strFormatID))
                        {
                            return false;
                        }
                    }
                }
                // strFormatID holds a value only if at least one Format_ sheet was found. A
                // workbook with no format sheets therefore returns false.
                if (!string.IsNullOrEmpty(strFormatID))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                da.Dispose();
                oObjConnection.Close();
            }
        }
        #endregion Validate Format Excel

        #region Generate Grid Configuration XML

        /// <summary>
        /// GenerateGridConfigurationXML method used to generate the 
        /// Grid Config XML
        /// </summary>
        /// <param name="FormatDetailsXML"></param>
        /// <returns></returns>
        public string GenerateGridConfigurationXML(string FormatDetailsXML)
        {
            XPathDocument XpDoc = null;

            XPathNavigator navFormat;
            XPathExpression exFormatSection;
            XPathExpression exFormatGroup;
            XPathExpression exFormatField;
            XPathNodeIterator nodeIteratorFormatSection;
            XPathNodeIterator nodeIteratorFormatGroup;
            XPathNodeIterator nodeIteratorFormatField;

            StringBuilder strbldrGridConfigXML = null;
            StringBuilder strbldrGridConfigHeader = null;
            StringBuilder strbldrGridConfigData = null;
            string strActualFieldname = null;
            // Column order numbers: name is 1, description 2, then width 3 and height 4 when
            // resizing is allowed, then one number per element column. Every AppendFormat that
            // uses the counter increments it.
            int iOrder = 1;

            //Variables for AllowResize validations
            string strRange = null;
            string strMinValue = null;
            string strMaxValue = null;

            //Variables for artwork page to check if the artwork element is hidden or not.
            bool blnCanArtworkbeDisplayed = false;
            bool blnCanArtworkbeEditable = false;

            XPathNodeIterator nodeIteratorValidator;

            // Returns null for empty input. Otherwise only the first FORMAT in the collection is
            // turned into columns.
            if (!string.IsNullOrEmpty(FormatDetailsXML))
            {
                strbldrGridConfigXML = new StringBuilder(100);
                strbldrGridConfigHeader = new StringBuilder(100);
                strbldrGridConfigData = new StringBuilder(100);

                XpDoc = new XPathDocument(new StringReader(FormatDetailsXML));
                navFormat = XpDoc.CreateNavigator();
                // When there is no FORMAT, the result still contains the name and description
                // columns only.
                navFormat = navFormat.SelectSingleNode("FORMATCOLLECTION/FORMAT");

                // The header and data builders are filled side by side and joined at the end. Each
                // header column therefore has a matching datafield with the same name.
                strbldrGridConfigXML.Append(@"<gridconfiguration width='82%' height='283' columnresizing='true'>");
                strbldrGridConfigHeader.Append("<header checkbox='true' radiobutton='false'>");
                // All columns live on one level of type ARTWORK, matching the ARTWORK rows of the
                // collection XML.
                strbldrGridConfigData.Append("<levels><level depth='0' type='ARTWORK' levelcss='AGSubHeader2' headercss='AGSubHeader2' header='false' expand='false'>");

                //Name text box code
                strbldrGridConfigHeader.AppendFormat("<headercolumn cellcss='AGHeader' textcss='AGHeadText' order='{0}'  displaytextid='Artwork Name' name='ARTWORKNAME' width='200' freeze='true' editable='true' showeditable='true' mandatory='true'/>", iOrder++);
                strbldrGridConfigData.Append("<datafield name='ARTWORKNAME' footer='false' footercss=''>");
                strbldrGridConfigData.Append("<header cellcss='AGCell'>");
                strbldrGridConfigData.Append("<levelheadercolumn value=''/>");
                strbldrGridConfigData.Append("</header>");
                strbldrGridConfigData.Append("<data cellcss='AGCell'>");
                strbldrGridConfigData.Append("<leveldatacolumn value='$ARTWORKNAME' textcss='AGText'/>");
                strbldrGridConfigData.Append("</data>");
                strbldrGridConfigData.Append("</datafield>");

                //Description text box xml
                strbldrGridConfigHeader.AppendFormat("<headercolumn cellcss='AGHeader' textcss='AGHeadText' order='{0}'  displaytextid='Description' name='ARTWORKDESCRIPTION' width='200' editable='true' showeditable='true' type='multiline' />", iOrder++);
                strbldrGridConfigData.Append("<datafield name='ARTWORKDESCRIPTION' footer='false' footercss=''>");
                strbldrGridConfigData.Append("<header cellcss='AGCell'>");
                strbldrGridConfigData.Append("<levelheadercolumn value=''/>");
                strbldrGridConfigData.Append("</header>");
                strbldrGridConfigData.Append("<data cellcss='AGCell'>");
                strbldrGridConfigData.Append("<leveldatacolumn value='$ARTWORKDESCRIPTION' textcss='AGText'/>");
                strbldrGridConfigData.Append("</data>");
                strbldrGridConfigData.Append("</datafield>");

                if (navFormat != null)
                {
                    // Width and height columns only appear when ALLOWRESIZING is "1". They carry
                    // the formatted min and max as range validation.
                    if (navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/ALLOWRESIZING") != null &&
                        string.Compare(navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/ALLOWRESIZING").Value, "1", true) == 0)
                    {
                        //Width text box code
                        strRange = GetRangeStringForHeightWidth("WIDTH", navFormat, out strMinValue, out strMaxValue);
                        strbldrGridConfigHeader.AppendFormat("<headercolumn cellcss='AGHeader' textcss='AGHeadText' order='{0}'  displaytextid='Width {1}' name='WIDTH' width='130' freeze='false' editable='true' showeditable='true' mandatory='true' type='float' rangeValidation='true' minValue='{2}' maxValue='{3}'/>", iOrder++, strRange, strMinValue, strMaxValue);
                        strbldrGridConfigData.Append("<datafield name='WIDTH' footer='false' footercss=''>");
                        strbldrGridConfigData.Append("<header cellcss='AGCell'>");
                        strbldrGridConfigData.Append("<levelheadercolumn value=''/>");
                        strbldrGridConfigData.Append("</header>");
                        strbldrGridConfigData.Append("<data cellcss='AGCell'>");
                        strbldrGridConfigData.Append("<leveldatacolumn value='$WIDTH' textcss='AGText'/>");
                        strbldrGridConfigData.Append("</data>");
                        strbldrGridConfigData.Append("</datafield>");

                        //Height text box code
                        strRange = GetRangeStringForHeightWidth("HEIGHT", navFormat, out strMinValue, out strMaxValue);
                        strbldrGridConfigHeader.AppendFormat("<headercolumn cellcss='AGHeader' textcss='AGHeadText' order='{0}'  displaytextid='Height {1}' name='HEIGHT' width='130' freeze='false' editable='true' showeditable='true' mandatory='true' type='float' rangeValidation='true' minValue='{2}' maxValue='{3}'/>", iOrder++, strRange, strMinValue, strMaxValue);
                        strbldrGridConfigData.Append("<datafield name='HEIGHT' footer='false' footercss=''>");
                        strbldrGridConfigData.Append("<header cellcss='AGCell'>");
                        strbldrGridConfigData.Append("<levelheadercolumn value=''/>");
                        strbldrGridConfigData.Append("</header>");
                        strbldrGridConfigData.Append("<data cellcss='AGCell'>");
                        strbldrGridConfigData.Append("<leveldatacolumn value='$HEIGHT' textcss='AGText'/>");
                        strbldrGridConfigData.Append("</data>");
                        strbldrGridConfigData.Append("</datafield>");
                    }
                    //Section Loop
                    exFormatSection = XPathExpression.Compile("FORMAT_ARTWORKPAGE/ARTWORKPAGE");
                    // Pages, groups and elements are walked in document order, which the search
                    // request sorts. Column order therefore follows page, group and display order.
                    nodeIteratorFormatSection = navFormat.Select(exFormatSection);

                    while (nodeIteratorFormatSection.MoveNext())
                    {
                        //Group Loop
                        exFormatGroup = XPathExpression.Compile("ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP");
                        nodeIteratorFormatGroup = nodeIteratorFormatSection.Current.Select(exFormatGroup);

                        while (nodeIteratorFormatGroup.MoveNext())
                        {
                            //Field Loop - text element Loop
                            exFormatField = XPathExpression.Compile("ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT");
                            nodeIteratorFormatField = nodeIteratorFormatGroup.Current.Select(exFormatField);

                            while (nodeIteratorFormatField.MoveNext())
                            {
                                blnCanArtworkbeDisplayed = false;
                                blnCanArtworkbeEditable = false;

                                // Hidden text elements never get a grid column.
                                if (nodeIteratorFormatField.Current.SelectSingleNode("ISHIDDEN").Value == "0")
                                {
                                    //reading can be editable or not attribute of template config
                                    if (nodeIteratorFormatField.Current.SelectSingleNode("EDITABLE").Value == "1")
                                    {
                                        blnCanArtworkbeEditable = true;
                                    }

                                    // The option iterator is only counted here. When validators
                                    // are read below, the variable is reused for a validator
                                    // iterator.
                                    nodeIteratorValidator = nodeIteratorFormatField.Current.Select("TEXTELEMENT_OPTION/TEXTELEMENTOPTION");

                                    // A text element gets a column if it is editable or has
                                    // options. A read-only element without options is left out,
                                    // matching the template generation.
                                    if (blnCanArtworkbeEditable || nodeIteratorValidator.Count > 0)
                                    {
                                        // The column name is "ALTE_" plus the element ID, the same
                                        // name used in the Excel row 4 and in the artwork XML.
                                        strActualFieldname = "ALTE_" + nodeIteratorFormatField.Current.SelectSingleNode("TEXTELEMENTID").InnerXml;
                                        // The element name is cleaned with
                                        // TrimAndReplaceSpecialChars before it goes into
                                        // displaytextid. The start tag is left open so that
                                        // validation and type attributes can follow.
                                        strbldrGridConfigHeader.AppendFormat("<headercolumn cellcss='AGHeader' textcss='AGHeadText' order='{0}'  displaytextid='{2}' name='{1}' width='200' freeze='false' ", iOrder++, strActualFieldname, ALCommon.TrimAndReplaceSpecialChars(nodeIteratorFormatField.Current.SelectSingleNode("TEXTELEMENTNAME").Value));

                                        //setting for standard validation like length and range
                                        if (blnCanArtworkbeEditable == true && nodeIteratorValidator.Count == 0)
                                        {
                                            // Validators come from the FIELDNODE carried in the
                                            // format details. Each range or length validator adds
                                            // its attributes, and other types add nothing.
                                            nodeIteratorValidator = nodeIteratorFormatField.Current.Select("FIELDNODE/Field/Validators/Validator");

                                            while (nodeIteratorValidator.MoveNext())
                                            {

                                                if (string.Compare(nodeIteratorValidator.Current.GetAttribute("Type", ""), "range", true) == 0)
                                                {
                                                    // Example: a range validator with 1 and 99 adds
                                                    // rangeValidation='true' minValue='1' maxValue='99'
                                                    // to the open tag.
                                                    strbldrGridConfigHeader.AppendFormat(" rangeValidation='true' minValue='{0}' maxValue='{1}' ", nodeIteratorValidator.Current.GetAttribute("MinValue", ""), nodeIteratorValidator.Current.GetAttribute("MaxValue", ""));
                                                }
                                                else if (string.Compare(nodeIteratorValidator.Current.GetAttribute("Type", ""), "length", true) == 0)
                                                {
                                                    // A length validator adds lengthValidation and
                                                    // maxLength, for example maxLength='40'.
                                                    strbldrGridConfigHeader.AppendFormat(" lengthValidation='true' maxLength='{0}' ", nodeIteratorValidator.Current.GetAttribute("MaxLength", ""));
                                                }
                                            }
                                            // Only this branch marks the column editable. Elements
                                            // with options get the static text attributes in the
                                            // else branch instead.
                                            strbldrGridConfigHeader.Append(" editable='true' showeditable='true'");

                                            //setting datatype
                                            if (string.Compare(nodeIteratorFormatField.Current.SelectSingleNode("DATATYPE").InnerXml, "integer", true) == 0)
                                            {
                                                // Datatype takes precedence over multiline, so an
                                                // integer element that is also multiline still gets
                                                // type number.
                                                strbldrGridConfigHeader.Append(" type='number' />");
                                            }
                                            else if (string.Compare(nodeIteratorFormatField.Current.SelectSingleNode("DATATYPE").InnerXml, "float", true) == 0)
                                            {
                                                strbldrGridConfigHeader.Append(" type='float' />");
                                            }
                                            else if (string.Compare(nodeIteratorFormatField.Current.SelectSingleNode("TEXTELEMENTTYPE").InnerXml, "1", true) == 0)
                                            {
                                                strbldrGridConfigHeader.Append(" type='multiline' />");
                                            }
                                            else
                                            {
                                                strbldrGridConfigHeader.Append(" />");
                                            }
                                        }
                                        else
                                        {
                                            //setting default textbox for elements having option configured
                                            strbldrGridConfigHeader.Append(" tooltiptype='static' type='text' allowhtml='true' />");
                                        }

                                        // Each element column gets a datafield with the same ALTE_
                                        // name as its header column.
                                        strbldrGridConfigData.AppendFormat("<datafield name='{0}' footer='false' footercss=''>", strActualFieldname);
                                        strbldrGridConfigData.Append("<header cellcss='AGCell'>");
                                        strbldrGridConfigData.Append("<levelheadercolumn value=''/>");
                                        strbldrGridConfigData.Append("</header>");
                                        strbldrGridConfigData.Append("<data cellcss='AGCell'>");
                                        strbldrGridConfigData.AppendFormat("<leveldatacolumn value='${0}' textcss='AGText'/>", strActualFieldname);
                                        strbldrGridConfigData.Append("</data>");
                                        strbldrGridConfigData.Append("</datafield>");
                                    }
                                }
                            }

                            //Field Loop - graphic element Loop
                            exFormatField = XPathExpression.Compile("ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT");
                            nodeIteratorFormatField = nodeIteratorFormatGroup.Current.Select(exFormatField);
                            while (nodeIteratorFormatField.MoveNext())
                            {
                                blnCanArtworkbeDisplayed = false;
                                blnCanArtworkbeEditable = false;

                                // Graphic elements need either selection, set membership or
                                // external upload to get a column. Hidden ones are skipped.
                                if (nodeIteratorFormatField.Current.SelectSingleNode("ISHIDDEN").Value == "0")
                                {
                                    //reading can be editable or not attribute of template config
                                    if (nodeIteratorFormatField.Current.SelectSingleNode("ALLOWASSETSELECTION").Value == "1" ||
                                        nodeIteratorFormatField.Current.SelectSingleNode("BELONGSTOSET").Value == "1")
                                    {
                                        // ISHIDDEN, ALLOWASSETSELECTION, BELONGSTOSET and
                                        // ALLOWEXTERNALFILEUPLOAD are read here without null
                                        // checks, so every graphic element definition must carry
                                        // them.
                                        blnCanArtworkbeEditable = true;
                                    }

                                    if (nodeIteratorFormatField.Current.SelectSingleNode("ALLOWEXTERNALFILEUPLOAD").Value == "1")
                                    {
                                        blnCanArtworkbeDisplayed = true;
                                    }

                                    if (blnCanArtworkbeEditable == true || blnCanArtworkbeDisplayed == true)
                                    {
                                        // Graphic columns use ALGE_ plus the element ID and are
                                        // always static text with HTML allowed, never an editable
                                        // input.
                                        strActualFieldname = "ALGE_" + nodeIteratorFormatField.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                                        strbldrGridConfigHeader.AppendFormat("<headercolumn cellcss='AGHeader' textcss='AGHeadText' order='{0}'  displaytextid='{2}' name='{1}' width='200' freeze='false' tooltiptype='static' type='text' allowhtml='true' />", iOrder++, strActualFieldname, ALCommon.TrimAndReplaceSpecialChars(nodeIteratorFormatField.Current.SelectSingleNode("GRAPHICELEMENTNAME").Value));

                                        strbldrGridConfigData.AppendFormat("<datafield name='{0}' footer='false' footercss=''>", strActualFieldname);
                                        strbldrGridConfigData.Append("<header cellcss='AGCell'>");
                                        strbldrGridConfigData.Append("<levelheadercolumn value=''/>");
                                        strbldrGridConfigData.Append("</header>");
                                        strbldrGridConfigData.Append("<data cellcss='AGCell'>");
                                        strbldrGridConfigData.AppendFormat("<leveldatacolumn value='${0}' textcss='AGText'/>", strActualFieldname);
                                        strbldrGridConfigData.Append("</data>");
                                        strbldrGridConfigData.Append("</datafield>");
                                    }
                                }
                            }
                        }
                    }
                }
                // Closing tags are added in reverse order of opening, with the header block placed
                // before the data levels inside gridconfiguration.
                strbldrGridConfigData.Append("</level></levels>");
                strbldrGridConfigHeader.Append("</header>");
                strbldrGridConfigXML.Append(strbldrGridConfigHeader);
                strbldrGridConfigXML.Append(strbldrGridConfigData);
                strbldrGridConfigXML.Append("</gridconfiguration>");
                return strbldrGridConfigXML.ToString();
            }
            else
                return null;
        }
        #endregion Generate Grid Configuration XML

        #region Upload Graphic Element
        /// <summary>
        /// UpdateImagesInArtworkCollectionXML method used to update the 
        /// Artwork collection XML
        /// </summary>
        /// <param name="FormatID"></param>
        /// <param name="ArtworkCollectionXMLPath"></param>
        /// <param name="UploadedImagesPath"></param>
        /// <param name="FileUploadXMLPath"></param>
        /// <param name="GEConfig_Popup"></param>
        /// <param name="UpdatedRowIDList"></param>
        public void UpdateImagesInArtworkCollectionXML(string FormatID, string ArtworkCollectionXMLPath,
            string UploadedImagesPath, string FileUploadXMLPath, ALPopupControl GEConfig_Popup, out string UpdatedRowIDList)
        {
            XmlDocument XMLDocElement = null;
            XmlNode XMLNodeRoot;
            XmlNodeList XMLNodeLstArtworks;
            XmlNodeList XMLNodeLstGE;
            string strFilename = null;
            StringBuilder sbRowIDs = null;
            bool blnArtworkInvalid = false;
            StringBuilder sbGEPopupNavigateURL = null;
            string strGEPopupBaseNavigateURL = null;
            string strRowId = null;
            string strtagID = null;
            ALSolutionCommon objSolutionCommon = null;

            XPathDocument XpDocFileUploadXMLPath;
            XPathNavigator xpNavFile;
            XPathNavigator xpNavSelectFile = null;
            string strUploadedFrom;

            // Stays null when the file has no ARTWORKCOLLECTION root. Otherwise it becomes a comma
            // list of RowIDs, which may be empty.
            UpdatedRowIDList = null;

            XMLDocElement = new XmlDocument();
            // The collection is read from the file and later saved back to it, so the caller's
            // file is updated in place.
            XMLDocElement.Load(ArtworkCollectionXMLPath);
            // Without the ARTWORKCOLLECTION root nothing is changed and the file is not saved
            // again.
            XMLNodeRoot = XMLDocElement.SelectSingleNode("ARTWORKCOLLECTION");
            if (XMLNodeRoot != null)
            {
                sbRowIDs = new StringBuilder(10);
                sbGEPopupNavigateURL = new StringBuilder(50);

                //Save the GE popup navigate URL
                strGEPopupBaseNavigateURL = GEConfig_Popup.NavigateURL;

                objSolutionCommon = new ALSolutionCommon();
                //loading file system view where we get filepath for the uploaded images
                XpDocFileUploadXMLPath = new XPathDocument(FileUploadXMLPath);
                xpNavFile = XpDocFileUploadXMLPath.CreateNavigator();
                // When there is no BINDER node, xpNavFile is null and no display name can match.
                xpNavFile = xpNavFile.SelectSingleNode("UploadComponent/ValueList/FILESYSTEM/BINDER");

                // Only artworks of the given format are processed. RowID on each artwork
                // identifies it in the grid.
                XMLNodeLstArtworks = XMLNodeRoot.SelectNodes("ARTWORK [FORMATID/text()='" + FormatID + "']");
                // Artworks are processed in document order, and each artwork tracks on its own
                // whether its RowID has been recorded.
                for (int iLoopVariable = 0; iLoopVariable < XMLNodeLstArtworks.Count; iLoopVariable++)
                {
                    //consider artwork is not invalid initially
                    blnArtworkInvalid = false;

                    // RowID is read as text and only copied into the result list and URLs; it is
                    // never parsed.
                    strRowId = ((XmlElement)XMLNodeLstArtworks[iLoopVariable]).GetAttribute("RowID");

                    //looping through each GE
                    XMLNodeLstGE = XMLNodeLstArtworks[iLoopVariable].SelectNodes("*[starts-with(name(), 'ALGE_') and translate(@ValueType,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'UPLOAD']");
                    foreach (XmlNode XMLNodeGE in XMLNodeLstGE)
                    {

                        strUploadedFrom = ((XmlElement)XMLNodeGE).GetAttribute("UploadedFrom");

                        // A missing UploadedFrom counts as BINDER. Those values are checked
                        // against the files listed in the upload component. Widget uploads are
                        // accepted as valid without lookup.
                        if (string.IsNullOrEmpty(strUploadedFrom) || string.Compare(strUploadedFrom, "BINDER", true) == 0)
                        {

                            // Example: element ALGE_7 gives tag ID 7.
                            strtagID = XMLNodeGE.Name.Replace("ALGE_", "");

                            //get the display value of GE
                            strFilename = XMLNodeGE.SelectSingleNode("DISPLAYVALUE").InnerText;

                            //saving Graphics popup base navigate URL
                            sbGEPopupNavigateURL.Remove(0, sbGEPopupNavigateURL.Length);
                            // Example: base Page.aspx?a=1, tag 7 and row 3 give
                            // Page.aspx?a=1&TagID=7&RowID=3 before encoding.
                            sbGEPopupNavigateURL.AppendFormat("{0}&TagID={1}&RowID={2}", strGEPopupBaseNavigateURL, strtagID, strRowId);
                            // The popup is reconfigured for this element before
                            // GenerateHTMLValueForGE reads its ShowPopupWindowJavascript at the
                            // end of this element's iteration.
                            GEConfig_Popup.NavigateURL = objSolutionCommon.EncodeURLForResponseRedirects(sbGEPopupNavigateURL.ToString());
                            GEConfig_Popup.PopupHeight = 500;
                            GEConfig_Popup.PopupWidth = 700;

                            //checking in file upload component for selected file name which is present
                            //in the object collection
                            if (xpNavFile != null)
                            {
                                // The file is matched by display name. On a match, ACTUALVALUE is
                                // replaced with the stored NAME of that file.
                                xpNavSelectFile = xpNavFile.SelectSingleNode("FILE [DISPLAYNAME/text()=" + ALXmlUtil.GetXpathValueString(strFilename) + "]");
                            }
                            // A name with no matching file is flagged only when InvalidData is
                            // present and FALSE. An element without the attribute, or one already
                            // TRUE, is left as it is.
                            if (!string.IsNullOrEmpty(strFilename) && xpNavSelectFile == null)
                            {
                                //setting the invalid data flag for the Graphic element
                                if (((XmlElement)XMLNodeGE).HasAttribute("InvalidData") && string.Compare(((XmlElement)XMLNodeGE).GetAttribute("InvalidData"), "FALSE", true) == 0)
                                {
                                    //atleast one GE is invalid hence artwork is invalid
                                    if (!blnArtworkInvalid)
                                    {
                                        // In this method blnArtworkInvalid only means that this
                                        // artwork's RowID is already in the list, so each row is
                                        // added once even if several elements change.
                                        sbRowIDs.AppendFormat("{0},", ((XmlElement)XMLNodeLstArtworks[iLoopVariable]).GetAttribute("RowID"));
                                        blnArtworkInvalid = true;
                                    }
                                    //Mark the GE as invalid
                                    ((XmlElement)XMLNodeGE).SetAttribute("InvalidData", "TRUE");
                                    ((XmlElement)XMLNodeGE).SetAttribute("ReasonForInvalidData", "FILENOTFOUND");
                                }
                            }
                            else
                            {
                                //if the invalid data is true then set value as false
                                if (((XmlElement)XMLNodeGE).HasAttribute("InvalidData") && string.Compare(((XmlElement)XMLNodeGE).GetAttribute("InvalidData"), "FALSE", true) != 0)
                                {
                                    //atleast one GE is changed hence artwork is updated
                                    if (!blnArtworkInvalid)
                                    {
                                        // A change back to valid is recorded too, so the list
                                        // holds rows whose flags changed in either direction, not
                                        // only rows that became invalid.
                                        sbRowIDs.AppendFormat("{0},", ((XmlElement)XMLNodeLstArtworks[iLoopVariable]).GetAttribute("RowID"));
                                        blnArtworkInvalid = true;
                                    }
                                    //Mark the GE as valid
                                    ((XmlElement)XMLNodeGE).SetAttribute("InvalidData", "FALSE");
                                    if (((XmlElement)XMLNodeGE).HasAttribute("ReasonForInvalidData", ""))
                                    {
                                        ((XmlElement)XMLNodeGE).RemoveAttribute("ReasonForInvalidData");
                                    }
                                }
                                // Only a found file updates ACTUALVALUE. An empty display name
                                // leaves ACTUALVALUE as it was.
                                if (xpNavSelectFile != null)
                                {
                                    strFilename = xpNavSelectFile.SelectSingleNode("NAME").Value;
                                    // ACTUALVALUE takes the stored NAME, while DISPLAYVALUE keeps
                                    // the name the user chose.
                                    XMLNodeGE.SelectSingleNode("ACTUALVALUE").InnerText = strFilename;
                                }
                            }
                            ((XmlElement)XMLNodeGE).SetAttribute("UploadedFrom", "BINDER");
                        }
                        else
                        {
                            ((XmlElement)XMLNodeGE).SetAttribute("UploadedFrom", "WIDGET");
                            ((XmlElement)XMLNodeGE).SetAttribute("InvalidData", "FALSE");
                            if (((XmlElement)XMLNodeGE).HasAttribute("ReasonForInvalidData", ""))
                            {
                                ((XmlElement)XMLNodeGE).RemoveAttribute("ReasonForInvalidData");
                            }
                        }

                        //Generate the HTMLValue
                        GenerateHTMLValueForGE(XMLNodeGE, XMLDocElement, "javascript:" + GEConfig_Popup.ShowPopupWindowJavascript);
                    }
                    // IsEmpty is recomputed because ACTUALVALUE may have changed above.
                    if (IsArtworkEmpty(XMLNodeLstArtworks[iLoopVariable]))
                    {
                        ((XmlElement)XMLNodeLstArtworks[iLoopVariable]).SetAttribute("IsEmpty", "YES");
                    }
                    else
                    {
                        ((XmlElement)XMLNodeLstArtworks[iLoopVariable]).SetAttribute("IsEmpty", "NO");
                    }
                }
                // The collection is written back to the same file before the ID list is returned.
                XMLDocElement.Save(ArtworkCollectionXMLPath);
                if (sbRowIDs.Length > 0)
                {
                    // Drops the trailing comma, so "3,5," becomes "3,5". If nothing changed, the
                    // result is an empty string, not null.
                    sbRowIDs.Remove(sbRowIDs.Length - 1, 1);
                }
                UpdatedRowIDList = sbRowIDs.ToString();
            }
        }
        #endregion Upload Graphic Element

        #region Other Artwork Methods
        /// <summary>
        /// To check whether artwork contains NO data in any of the tag value
        /// </summary>
        /// <param name="ArtworkNode"></param>
        /// <returns></returns>
        public bool IsArtworkEmpty(XmlNode ArtworkNode)
        {
            XmlNode TempNode = null;
            XmlNodeList TENodeList = null;
            XmlNodeList GENodeList = null;

            // An artwork counts as empty only when name, description, height, width and every
            // element's ACTUALVALUE are all empty. Missing nodes count as empty.
            TempNode = ArtworkNode.SelectSingleNode("ARTWORKNAME");
            if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
            {
                return false;
            }
            TempNode = ArtworkNode.SelectSingleNode("ARTWORKDESCRIPTION");
            if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
            {
                return false;
            }
            //Aded for width and height resize
            TempNode = ArtworkNode.SelectSingleNode("HEIGHT");
            if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
            {
                return false;
            }
            //Aded for width and height resize
            TempNode = ArtworkNode.SelectSingleNode("WIDTH");
            if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
            {
                return false;
            }

            //Check for Text elements
            TENodeList = ArtworkNode.SelectNodes("*[starts-with(name(), 'ALTE_')]");
            foreach (XmlNode TENode in TENodeList)
            {
                TempNode = TENode.SelectSingleNode("ACTUALVALUE");
                if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
                {
                    return false;
                }
            }
            //Check for Graphic elements
            GENodeList = ArtworkNode.SelectNodes("*[starts-with(name(), 'ALGE_')]");
            foreach (XmlNode GENode in GENodeList)
            {
                TempNode = GENode.SelectSingleNode("ACTUALVALUE");
                if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
                {
                    return false;
                }
            }
            // Reached only when every check found nothing, so an artwork with no children at all
            // is empty.
            return true;
        }
        #endregion Other Artwork Methods

        #region Validate Artwork Collection XML
        /// <summary>
        /// ValidateArtworkCollectionXML method used to validate the Artwork collection XML 
        /// </summary>
        /// <param name="FormatID"></param>
        /// <param name="FormatDetailsXML"></param>
        /// <param name="NewArtworkCollectionXML"></param>
        /// <param name="LastArtworkRowID"></param>
        /// <param name="UploadedImagesPath"></param>
        /// <param name="FileUploadXMLPath"></param>
        /// <param name="TEConfig_Popup"></param>
        /// <param name="GEConfig_Popup"></param>
        public void ValidateArtworkCollectionXML(string FormatID, string FormatDetailsXML, ref string NewArtworkCollectionXML, int LastArtworkRowID,
            string UploadedImagesPath, string FileUploadXMLPath, ALPopupControl TEConfig_Popup, ALPopupControl GEConfig_Popup)
        {
            StringBuilder sbTempGrid = null;
            XPathDocument XpDoc = null;
            XPathDocument XpDocFileUploadXMLPath = null;

            XPathNavigator navFormat;
            XPathNavigator xpNavFile = null;
            XPathNavigator navTE;
            XPathNavigator navGEs;
            // Resizing is off unless FORMATINFO says otherwise, so by default WIDTH and HEIGHT are
            // neither created nor checked.
            string strWidthSupported = "0";

            XPathNodeIterator nodeIteratorTE;
            XPathNodeIterator nodeIteratorGE;
            string strActualFieldname = null;
            XmlDocument XMLDocObjArtworkCollection = null;
            XmlNodeList XMLNodeLstArtwork;
            XmlNodeList modifiedAlteNodes = null;
            XmlNodeList modifiedAlgeNodes = null;
            XmlElement XMLElementAltElement = null;
            XmlElement XMLElementAlgElement = null;
            XmlElement XMLElementsArtworkName = null;
            XmlElement XMLElementsHeight = null;
            XmlElement XMLElementsWidth = null;
            StringBuilder sbDefaultValue = null;
            string strTEPopupBaseNavigateURL = null;
            string strGEPopupBaseNavigateURL = null;
            ALSolutionCommon objSolutionCommon;

            // FormatDetailsXML must be well-formed XML. It is parsed before anything else, and bad
            // input throws before the collection is touched.
            XpDoc = new XPathDocument(new StringReader(FormatDetailsXML));
            navFormat = XpDoc.CreateNavigator();
            navFormat = navFormat.SelectSingleNode("FORMATCOLLECTION/FORMAT");

            // Without a FORMAT node the method returns without changing NewArtworkCollectionXML.
            if (navFormat != null)
            {
                objSolutionCommon = new ALSolutionCommon();

                if (navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/ALLOWRESIZING") != null)
                {
                    // The raw ALLOWRESIZING text is kept and compared with 1, ignoring case,
                    // below.
                    strWidthSupported = navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/ALLOWRESIZING").Value;
                }

                //Save the GE popup navigate URL
                strGEPopupBaseNavigateURL = GEConfig_Popup.NavigateURL;
                //Save the TE popup navigate URL
                strTEPopupBaseNavigateURL = TEConfig_Popup.NavigateURL;

                sbDefaultValue = new StringBuilder(50);
                sbTempGrid = new StringBuilder(100);
                // Without an upload file xpNavFile stays null, so ValidateFileUpload flags every
                // named binder upload as FILENOTFOUND.
                if (File.Exists(FileUploadXMLPath))
                {
                    XpDocFileUploadXMLPath = new XPathDocument(FileUploadXMLPath);
                    xpNavFile = XpDocFileUploadXMLPath.CreateNavigator();
                    //loop will load file system in which we get filepath for the uploaded images
                    xpNavFile = xpNavFile.SelectSingleNode("UploadComponent/ValueList/FILESYSTEM/BINDER");
                }

                XMLDocObjArtworkCollection = new XmlDocument();
                // The caller's XML string is parsed, edited as a DOM and serialized back at the
                // end.
                XMLDocObjArtworkCollection.LoadXml(NewArtworkCollectionXML);
                // Artworks of other formats are not selected. They pass through unchanged but
                // remain in the returned XML.
                XMLNodeLstArtwork = XMLDocObjArtworkCollection.SelectNodes("ARTWORKCOLLECTION/ARTWORK [FORMATID/text()='" + FormatID + "']");

                for (int iLoopVariable = 0; iLoopVariable < XMLNodeLstArtwork.Count; iLoopVariable++)
                {
                    // A non-negative LastArtworkRowID renumbers the imported rows after it.
                    // Example: 5 gives RowIDs 6, 7, 8 and so on. A negative value keeps the RowIDs
                    // already in the XML.
                    if (LastArtworkRowID >= 0)
                    {
                        // The counter is incremented before use, so the first renumbered row is
                        // one past LastArtworkRowID.
                        LastArtworkRowID++;
                        ((XmlElement)XMLNodeLstArtwork[iLoopVariable]).SetAttribute("RowID", LastArtworkRowID.ToString());
                    }

                    // Check if the ArtworkName node node exists.
                    if (XMLNodeLstArtwork[iLoopVariable].SelectSingleNode("ARTWORKNAME") == null)
                    {
                        // An empty ARTWORKNAME element is added. IsValidArtworkCollectionXML still
                        // rejects it as empty, so a nameless row stays invalid.
                        XMLElementsArtworkName = XMLDocObjArtworkCollection.CreateElement("ARTWORKNAME");
                        // Append the newly created node to the collocationnode.
                        XMLNodeLstArtwork[iLoopVariable].AppendChild(XMLElementsArtworkName);
                    }
                    // Check if the ArtworkDescription node node exists.
                    if (XMLNodeLstArtwork[iLoopVariable].SelectSingleNode("ARTWORKDESCRIPTION") == null)
                    {
                        // The description element is added empty and carries no validation
                        // attributes.
                        XMLElementsHeight = XMLDocObjArtworkCollection.CreateElement("ARTWORKDESCRIPTION");
                        // Append the newly created node to the collocationnode.
                        XMLNodeLstArtwork[iLoopVariable].AppendChild(XMLElementsHeight);

                    }
                    //Create node for Width if width can be applicable
                    if (string.Compare(strWidthSupported, "1", true) == 0)
                    {
                        XMLElementsWidth = (XmlElement)XMLNodeLstArtwork[iLoopVariable].SelectSingleNode("WIDTH");
                        if (XMLElementsWidth == null)
                        {
                            // A newly created WIDTH is empty and has no InvalidData flag.
                            // IsValidArtworkCollectionXML then rejects the artwork because an
                            // empty WIDTH element is present.
                            XMLElementsWidth = XMLDocObjArtworkCollection.CreateElement("WIDTH");
                            // Append the newly created node to the collocationnode.
                            XMLNodeLstArtwork[iLoopVariable].AppendChild(XMLElementsWidth);
                        }
                        else if (IsValidDataType("FLOAT", XMLElementsWidth.InnerXml))
                        {
                            // An empty existing WIDTH passes the datatype test, then fails the
                            // range test whenever both bounds are set, giving RANGE. Example with
                            // bounds 10 and 50: 60 gives RANGE, while 10 and 50 pass.
                            if (IsValidRange(XMLElementsWidth.InnerXml,
                                navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MINFORMATWIDTH").Value,
                                navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MAXFORMATWIDTH").Value))
                            {
                                XMLElementsWidth.SetAttribute("InvalidData", "FALSE");
                                if (XMLElementsWidth.HasAttribute("ReasonForInvalidData", ""))
                                {
                                    XMLElementsWidth.RemoveAttribute("ReasonForInvalidData");
                                }
                            }
                            else
                            {
                                XMLElementsWidth.SetAttribute("InvalidData", "TRUE");
                                XMLElementsWidth.SetAttribute("ReasonForInvalidData", "RANGE");
                            }
                        }
                        else
                        {
                            // A non-numeric value is cleared and flagged DATATYPE. Parsing follows
                            // the server culture, so whether 12,5 or 12.5 counts as numeric
                            // depends on it.
                            XMLElementsWidth.InnerXml = "";
                            XMLElementsWidth.SetAttribute("InvalidData", "TRUE");
                            XMLElementsWidth.SetAttribute("ReasonForInvalidData", "DATATYPE");
                        }

                        //Create node for Height if width can be applicable
                        XMLElementsHeight = (XmlElement)XMLNodeLstArtwork[iLoopVariable].SelectSingleNode("HEIGHT");
                        if (XMLElementsHeight == null)
                        {
                            // HEIGHT follows the same rules as WIDTH, using the MINFORMATHEIGHT
                            // and MAXFORMATHEIGHT bounds, which must exist when resizing is on.
                            XMLElementsHeight = XMLDocObjArtworkCollection.CreateElement("HEIGHT");
                            // Append the newly created node to the collocationnode.
                            XMLNodeLstArtwork[iLoopVariable].AppendChild(XMLElementsHeight);
                        }
                        else if (IsValidDataType("FLOAT", XMLElementsHeight.InnerXml))
                        {
                            if (IsValidRange(XMLElementsHeight.InnerXml,
                                navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MINFORMATHEIGHT").Value,
                                navFormat.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MAXFORMATHEIGHT").Value))
                            {
                                XMLElementsHeight.SetAttribute("InvalidData", "FALSE");
                                if (XMLElementsHeight.HasAttribute("ReasonForInvalidData", ""))
                                {
                                    XMLElementsHeight.RemoveAttribute("ReasonForInvalidData");
                                }
                            }
                            else
                            {
                                XMLElementsHeight.SetAttribute("InvalidData", "TRUE");
                                XMLElementsHeight.SetAttribute("ReasonForInvalidData", "RANGE");
                            }
                        }
                        else
                        {
                            XMLElementsHeight.InnerXml = "";
                            XMLElementsHeight.SetAttribute("InvalidData", "TRUE");
                            XMLElementsHeight.SetAttribute("ReasonForInvalidData", "DATATYPE");
                        }
                    }
                    //Check for Text elements
                    modifiedAlteNodes = XMLNodeLstArtwork[iLoopVariable].SelectNodes("*[starts-with(name(), 'ALTE_')]");
                    // The loop runs over a snapshot node list, so removing a child inside the loop
                    // does not skip the following elements.
                    for (int altindx = 0; altindx < modifiedAlteNodes.Count; ++altindx)
                    {
                        // Example: ALTE_12 looks up the TEXTELEMENT with TEXTELEMENTID 12 and
                        // ISHIDDEN 0 anywhere in the format's pages and groups.
                        navTE = navFormat.SelectSingleNode("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT [TEXTELEMENTID/text()='" + modifiedAlteNodes[altindx].Name.Replace("ALTE_", "") + "' and ISHIDDEN/text()='0']");

                        // Element columns that are not in the format or are hidden are removed
                        // from the artwork.
                        if (navTE == null)
                        {
                            XMLNodeLstArtwork[iLoopVariable].RemoveChild(modifiedAlteNodes[altindx]);
                        }
                        else
                        {
                            // A node without TagType comes straight from Excel as plain text. That
                            // text is wrapped into ACTUALVALUE and DISPLAYVALUE before validation.
                            if (!((XmlElement)modifiedAlteNodes[altindx]).HasAttribute("TagType"))
                            {
                                ((XmlElement)modifiedAlteNodes[altindx]).SetAttribute("TagType", "TEXT");
                                // The plain text is read before InnerXml is replaced, so a cell
                                // value such as Red becomes both ACTUALVALUE Red and DISPLAYVALUE
                                // Red.
                                if (modifiedAlteNodes[altindx].SelectSingleNode("ACTUALVALUE") == null || modifiedAlteNodes[altindx].SelectSingleNode("DISPLAYVALUE") == null)
                                {
                                    sbTempGrid.Remove(0, sbTempGrid.Length);
                                    // The cell text goes through
                                    // ALSpecialCharHandling.TrimAndReplaceSpecialChars before
                                    // InnerXml parses the string as markup.
                                    sbTempGrid.AppendFormat("<ACTUALVALUE>{0}</ACTUALVALUE><DISPLAYVALUE>{0}</DISPLAYVALUE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(modifiedAlteNodes[altindx].InnerText));
                                    modifiedAlteNodes[altindx].InnerXml = sbTempGrid.ToString();
                                }
                            }
                            // ValidateTextElement may remove this element from the artwork. The
                            // snapshot list keeps the loop index valid.
                            ValidateTextElement(XMLDocObjArtworkCollection, XMLNodeLstArtwork[iLoopVariable], modifiedAlteNodes[altindx], navTE, strTEPopupBaseNavigateURL, TEConfig_Popup);
                        }
                    }

                    // Generate the HTMLValue for text elements having data but doesnt have a option configurations.
                    nodeIteratorTE = navFormat.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT [ISHIDDEN/text() = '0']");
                    // This pass creates an element for every visible text element the artwork does
                    // not yet have, fills it from the default option or leaves it empty, and then
                    // validates it.
                    while (nodeIteratorTE.MoveNext())
                    {
                        // Example: TEXTELEMENTID 12 gives the element name ALTE_12, the same name
                        // used by the template and the grid.
                        strActualFieldname = "ALTE_" + nodeIteratorTE.Current.SelectSingleNode("TEXTELEMENTID").Value;
                        XMLElementAltElement = (XmlElement)XMLNodeLstArtwork[iLoopVariable].SelectSingleNode(strActualFieldname);
                        if (XMLElementAltElement == null)
                        {
                            XMLElementAltElement = XMLDocObjArtworkCollection.CreateElement(strActualFieldname);
                            XMLElementAltElement.SetAttribute("TagType", "TEXT");
                            // Only an option with ISDEFAULTOPTION 1 supplies initial values.
                            // OPTIONVALUE goes to ACTUALVALUE and OPTIONDISPLAYTEXT to
                            // DISPLAYVALUE, each copied as inner XML.
                            navTE = nodeIteratorTE.Current.SelectSingleNode("TEXTELEMENT_OPTION/TEXTELEMENTOPTION [ISDEFAULTOPTION/text()='1']");
                            if (navTE != null)
                            {
                                sbDefaultValue.Remove(0, sbDefaultValue.Length);
                                sbDefaultValue.Append("<ACTUALVALUE>");
                                if (navTE.SelectSingleNode("OPTIONVALUE") != null)
                                {
                                    sbDefaultValue.Append(navTE.SelectSingleNode("OPTIONVALUE").InnerXml);
                                }
                                sbDefaultValue.Append("</ACTUALVALUE>");
                                sbDefaultValue.Append("<DISPLAYVALUE>");
                                if (navTE.SelectSingleNode("OPTIONDISPLAYTEXT") != null)
                                {
                                    sbDefaultValue.Append(navTE.SelectSingleNode("OPTIONDISPLAYTEXT").InnerXml);
                                }
                                sbDefaultValue.Append("</DISPLAYVALUE>");
                            }
                            else
                            {
                                sbDefaultValue.Remove(0, sbDefaultValue.Length);
                                sbDefaultValue.Append("<ACTUALVALUE></ACTUALVALUE><DISPLAYVALUE></DISPLAYVALUE>");
                            }
                            XMLElementAltElement.InnerXml = sbDefaultValue.ToString();
                            XMLNodeLstArtwork[iLoopVariable].AppendChild(XMLElementAltElement);
                            //To validate and generate HTML value
                            ValidateTextElement(XMLDocObjArtworkCollection, XMLNodeLstArtwork[iLoopVariable], XMLElementAltElement, nodeIteratorTE.Current, strTEPopupBaseNavigateURL, TEConfig_Popup);
                        }
                    }

                    //Check for Graphic elements
                    modifiedAlgeNodes = XMLNodeLstArtwork[iLoopVariable].SelectNodes("*[starts-with(name(), 'ALGE_')]");
                    for (int algindx = 0; algindx < modifiedAlgeNodes.Count; ++algindx)
                    {
                        // Same lookup as for text elements, matched by GRAPHICELEMENTID and
                        // ISHIDDEN 0.
                        navGEs = navFormat.SelectSingleNode("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT [GRAPHICELEMENTID/text()='" + modifiedAlgeNodes[algindx].Name.Replace("ALGE_", "") + "' and ISHIDDEN/text()='0']");

                        if (navGEs == null)
                        {
                            XMLNodeLstArtwork[iLoopVariable].RemoveChild(modifiedAlgeNodes[algindx]);
                        }
                        else
                        {
                            if (!((XmlElement)modifiedAlgeNodes[algindx]).HasAttribute("TagType"))
                            {
                                ((XmlElement)modifiedAlgeNodes[algindx]).SetAttribute("TagType", "GRAPHIC");
                                if (modifiedAlgeNodes[algindx].SelectSingleNode("ACTUALVALUE") == null || modifiedAlgeNodes[algindx].SelectSingleNode("DISPLAYVALUE") == null)
                                {
                                    sbTempGrid.Remove(0, sbTempGrid.Length);
                                    sbTempGrid.AppendFormat("<ACTUALVALUE>{0}</ACTUALVALUE><DISPLAYVALUE>{0}</DISPLAYVALUE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(modifiedAlgeNodes[algindx].InnerText));
                                    modifiedAlgeNodes[algindx].InnerXml = sbTempGrid.ToString();
                                }
                            }
                            // The upload file navigator is shared by every graphic element.
                            // ValidateGraphicElement uses the element's flags to decide whether it
                            // is consulted.
                            ValidateGraphicElement(XMLDocObjArtworkCollection, XMLNodeLstArtwork[iLoopVariable], modifiedAlgeNodes[algindx], navGEs, UploadedImagesPath, xpNavFile, strGEPopupBaseNavigateURL, GEConfig_Popup);
                        }
                    }
                    // Added to generate the HTMLValue for graphic elements having data but doesnt have a option configurations.
                    nodeIteratorGE = navFormat.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT [ISHIDDEN/text() = '0']");
                    while (nodeIteratorGE.MoveNext())
                    {
                        strActualFieldname = "ALGE_" + nodeIteratorGE.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                        XMLElementAlgElement = (XmlElement)XMLNodeLstArtwork[iLoopVariable].SelectSingleNode(strActualFieldname);

                        if (XMLElementAlgElement == null)
                        {
                            XMLElementAlgElement = XMLDocObjArtworkCollection.CreateElement(strActualFieldname);
                            XMLElementAlgElement.SetAttribute("TagType", "GRAPHIC");
                            // Each created element gets empty values. ValidateGraphicElement then
                            // sets it to ValueType DEFAULT with DISPLAYVALUE [Default], or removes
                            // it when the element allows neither selection nor upload.
                            XMLElementAlgElement.InnerXml = "<ACTUALVALUE/><DISPLAYVALUE/>";
                            XMLNodeLstArtwork[iLoopVariable].AppendChild(XMLElementAlgElement);
                            //To validate and generate HTML value

                            ValidateGraphicElement(XMLDocObjArtworkCollection, XMLNodeLstArtwork[iLoopVariable], XMLElementAlgElement, nodeIteratorGE.Current, UploadedImagesPath, xpNavFile, strGEPopupBaseNavigateURL, GEConfig_Popup);
                        }
                    }

                    // IsEmpty is set after all additions and removals, so it reflects the
                    // artwork's final children.
                    if (IsArtworkEmpty(XMLNodeLstArtwork[iLoopVariable]))
                    {
                        ((XmlElement)XMLNodeLstArtwork[iLoopVariable]).SetAttribute("IsEmpty", "YES");
                    }
                    else
                    {
                        ((XmlElement)XMLNodeLstArtwork[iLoopVariable]).SetAttribute("IsEmpty", "NO");
                    }
                }
                // The validated document replaces the caller's string through the ref parameter.
                NewArtworkCollectionXML = XMLDocObjArtworkCollection.InnerXml;
            }
        }

        /// <summary>
        /// Decides whether a collection may be accepted. It only reads the values and flags set by
        /// the validation methods and does not run them again.
        /// </summary>
        public bool IsValidArtworkCollectionXML(InputType Type, string ArtworkCollectionXML)
        {
            XPathDocument XpDoc;
            XPathNavigator navRoot;
            XPathNavigator dn;
            XPathNodeIterator artworkNodeIterator;

            // ArtworkCollectionXML is a file path or raw XML depending on Type.
            if (Type == InputType.XMLPath)
            {
                // InputType.XMLPath reads the string as a file path. Any other value parses it as
                // XML text.
                XpDoc = new XPathDocument(ArtworkCollectionXML);
            }
            else
            {
                XpDoc = new XPathDocument(new StringReader(ArtworkCollectionXML));
            }
            navRoot = XpDoc.CreateNavigator();
            navRoot = navRoot.SelectSingleNode("ARTWORKCOLLECTION");
            if (navRoot != null)
            {
                // Every ARTWORK is checked, whatever its FORMATID.
                artworkNodeIterator = navRoot.Select("ARTWORK");
                while (artworkNodeIterator.MoveNext())
                {
                    dn = artworkNodeIterator.Current.SelectSingleNode("ARTWORKNAME");
                    // Fails on the first artwork with no name, an empty WIDTH or HEIGHT element,
                    // or any child flagged InvalidData TRUE in any case. A missing WIDTH or HEIGHT
                    // element is accepted. A collection without the root also returns true.
                    if (dn == null
                        || (dn != null && string.IsNullOrEmpty(dn.Value)))
                    {
                        return false;
                    }
                    dn = artworkNodeIterator.Current.SelectSingleNode("WIDTH");
                    if (dn != null && string.IsNullOrEmpty(dn.Value))
                    {
                        return false;
                    }
                    dn = artworkNodeIterator.Current.SelectSingleNode("HEIGHT");
                    if (dn != null && string.IsNullOrEmpty(dn.Value))
                    {
                        return false;
                    }
                    // Matches a direct child with InvalidData TRUE, such as ALTE_12 or WIDTH.
                    // Flags deeper inside elements are not examined.
                    dn = artworkNodeIterator.Current.SelectSingleNode("*[translate(@InvalidData, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'TRUE']");
                    if (dn != null)
                    { return false; }
                }
            }

            return true;
        }
        #endregion Validate Artwork Collection XML
        #endregion Artwork Generation
        #endregion Ends here
        #region Get Options
        /// <summary>
        /// Both IDs may be given. BookID takes precedence whenever it is not empty.
        /// </summary>
        public string GetOptions(string BookID, string ArtworkID, string TagName, string TagConfiguration,
            out string OptionsXML)
        {
            string strReturn = null;
            string strTaxonomyInputXMLPath = null;
            bool blnIsArtworkContainer = false;
            string strTaxonomyInputXML = null;

            OptionsXML = null;
            if (!string.IsNullOrEmpty(TagConfiguration))
            {
                // A BookID selects the book's taxonomy file. Otherwise the artwork's file is used,
                // and the flag tells the service which container it is.
                if (string.IsNullOrEmpty(BookID))
                {
                    strTaxonomyInputXMLPath = GetTaxonomyInputXMLPath(ArtworkID);
                    blnIsArtworkContainer = false;
                }
                else
                {
                    strTaxonomyInputXMLPath = GetTaxonomyInputXMLPath(BookID);
                    blnIsArtworkContainer = true;
                }
                // Without the taxonomy input file nothing is called and null is returned, with
                // OptionsXML null.
                if (File.Exists(strTaxonomyInputXMLPath))
                {
                    // The whole taxonomy file is sent as text to the service, together with the
                    // tag name and configuration.
                    strTaxonomyInputXML = File.ReadAllText(strTaxonomyInputXMLPath);
                    // GetOption returns the service's status, and the options come back through
                    // OptionsXML.
                    strReturn = ALArtProducerWSObj.GetOption(TagName, TagConfiguration, strTaxonomyInputXML, blnIsArtworkContainer, out OptionsXML);
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Runs a caller-built search request unchanged. The return value is the search service's
        /// status text, and OptionsXML receives the hierarchical result.
        /// </summary>
        public string GetOptions(string SearchInputXML, out string OptionsXML)
        {
            string strReturn = null;

            SearchObj = new Search();
            SearchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
            OptionsXML = null;
            strReturn = SearchObj.GetHierarchialData(SearchInputXML, ref OptionsXML);

            return strReturn;
        }
        #endregion

        #region Build DAM Search XML
        /// <summary>
        /// Extends a caller-built DAM search request in place. It adds filters and a taxonomy
        /// relationship and numbers the new filters from NoOfFilters onward.
        /// </summary>
        public void GetDAMSearchXML(string BookID, string ArtworkID, string TagName,
            string TagConfiguration, string FilterCombination, ref int NoOfFilters, ref string DAMSearchXML)
        {
            string strFilterConfigXMLPath = null;
            bool blnIsArtworkContainer = false;
            string strTaxonomyInputXMLPath = null;

            StringBuilder sbTempSearchXML = null;
            StringBuilder sbFilterCombination = null;

            XPathDocument XpDocTagConfig;
            XPathNavigator XpNavTagConfig = null;
            XPathNodeIterator nodeIterator;

            XPathDocument XpDocFilterConfig;
            XPathNavigator XpNavFilterConfig;
            XPathNavigator XpNavHierarchyFilter;

            XPathDocument XpDocTaxonomyInput;
            XPathNavigator XpNavTaxonomyInput;

            XPathNavigator XpNavFilter;
            string strFilterName;
            string strFilterExpression;
            string strTempStr;

            if (string.IsNullOrEmpty(BookID))
            {
                strTaxonomyInputXMLPath = GetTaxonomyInputXMLPath(ArtworkID);
                blnIsArtworkContainer = false;
            }
            else
            {
                strTaxonomyInputXMLPath = GetTaxonomyInputXMLPath(BookID);
                blnIsArtworkContainer = true;
            }
            // If the taxonomy file is missing, DAMSearchXML and NoOfFilters are left unchanged.
            if (File.Exists(strTaxonomyInputXMLPath))
            {

                sbTempSearchXML = new StringBuilder(40);
                sbFilterCombination = new StringBuilder(40);

                // Continues the caller's existing filter combination. Filters added here take
                // numbers from NoOfFilters onward, and the counter is passed back through ref.
                sbFilterCombination.Append(ALCommon.GetInnerValue(ref FilterCombination, "<FILTERCOMBINATION>", "</FILTERCOMBINATION>"));

                // TaxonomyFilterConfiguration is read from the solution configuration. Its
                // TAGOPTIONS element must exist whenever hidden specific filters are configured,
                // since their names are looked up there.
                strFilterConfigXMLPath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, "TaxonomyFilterConfiguration");
                XpDocFilterConfig = new XPathDocument(strFilterConfigXMLPath);
                XpNavFilterConfig = XpDocFilterConfig.CreateNavigator();
                XpNavFilterConfig = XpNavFilterConfig.SelectSingleNode("FILTERCONFIGURATION/TAGOPTIONS");
                // Without TagConfiguration only the MARKEDASDELETED filter is added.
                if (!string.IsNullOrEmpty(TagConfiguration))
                {
                    XpDocTagConfig = new XPathDocument(new StringReader(TagConfiguration));
                    XpNavTagConfig = XpDocTagConfig.CreateNavigator();
                    XpNavTagConfig = XpNavTagConfig.SelectSingleNode("TAGCONFIGURATION");
                }
                XpDocTaxonomyInput = new XPathDocument(strTaxonomyInputXMLPath);
                XpNavTaxonomyInput = XpDocTaxonomyInput.CreateNavigator();
                // A book taxonomy file has a BOOKCOLLECTION root and an artwork file an
                // ARTWORKCOLLECTION root, matching what PrepareTaxonomyInputXML writes.
                if (blnIsArtworkContainer)
                {
                    XpNavTaxonomyInput = XpNavTaxonomyInput.SelectSingleNode("BOOKCOLLECTION");
                }
                else
                {
                    XpNavTaxonomyInput = XpNavTaxonomyInput.SelectSingleNode("ARTWORKCOLLECTION");
                }

                SearchObj = new Search();
                SearchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");

                // The MARKEDASDELETED = 0 filter is always added first and takes the current
                // counter value as its FILTERID.
                sbTempSearchXML.AppendFormat(@"<FILTER>
                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                            <FILTERID>{0}</FILTERID>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>", NoOfFilters);
                // The first filter overall (counter 1) is written as "(1)". Later ones are joined
                // as " AND (n)". Example: starting at 3 with "(1) AND (2)" gives "(1) AND (2) AND
                // (3) AND (4)".
                if (NoOfFilters > 1)
                {
                    sbFilterCombination.AppendFormat(" AND ({0})", NoOfFilters++);
                }
                else
                {
                    sbFilterCombination.AppendFormat("({0})", NoOfFilters++);
                }


                if (XpNavTagConfig != null)
                {
                    nodeIterator = XpNavTagConfig.Select("DEFAULTFILTERS/FILTER");
                    // Default filters are always applied and are numbered in document order.
                    while (nodeIterator.MoveNext())
                    {
                        // A default filter's inner XML is copied whole and only a FILTERID is
                        // appended, so each default FILTER must carry its own expression, operator
                        // and value.
                        sbTempSearchXML.AppendFormat("<FILTER>{0}<FILTERID>{1}</FILTERID></FILTER>", nodeIterator.Current.InnerXml, NoOfFilters);

                        if (NoOfFilters > 1)
                        {
                            sbFilterCombination.AppendFormat(" AND ({0})", NoOfFilters++);
                        }
                        else
                        {
                            sbFilterCombination.AppendFormat("({0})", NoOfFilters++);
                        }
                    }
                }
                if (XpNavTagConfig != null)
                {
                    // Only hidden specific filters are applied silently here. Visible ones become
                    // form fields in PrepareFormConfiguration.
                    nodeIterator = XpNavTagConfig.Select("SPECIFICFILTERS/FILTER [translate(@DisplayMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'HIDDEN']");
                    while (nodeIterator.MoveNext())
                    {
                        XpNavHierarchyFilter = null;

                        // Get the name attribute of the FILTER element in the solution configuration XMl.
                        strFilterName = nodeIterator.Current.GetAttribute("Name", "");

                        if (!string.IsNullOrEmpty(strFilterName))
                        {
                            // Build the Xpath query to get the corresponding taxonomy filter node in the taxonomy 
                            // filter configuration XML.
                            XpNavHierarchyFilter = XpNavFilterConfig.SelectSingleNode("FILTER [@Name='" + strFilterName + "']");
                        }
                        if (XpNavHierarchyFilter != null)
                        {
                            // Filter on whether the dynamic expression value is present in the selected taxonomy filter 
                            // node or not. This expression specifies from where to calculate the filter expression value 
                            // at run time.
                            strFilterExpression = XpNavHierarchyFilter.GetAttribute("ExpressionValue", "");
                            // ExpressionValue is an XPath evaluated against the taxonomy input.
                            // The filter is added only when it yields a non-empty value, so
                            // unmatched filters add nothing and use no filter number.
                            if (!string.IsNullOrEmpty(strFilterExpression))
                            {
                                // If present, get the calculated value from the taxonomy input xML.
                                XpNavFilter = XpNavTaxonomyInput.SelectSingleNode(strFilterExpression);
                                if (XpNavFilter != null && !string.IsNullOrEmpty(XpNavFilter.InnerXml))
                                {
                                    // Example: a TAGOPTIONS filter COLOR with ExpressionValue
                                    // ARTWORK/COLOR and taxonomy value Red gives its inner XML
                                    // plus EXPRESSIONVALUE Red and the next FILTERID.
                                    sbTempSearchXML.AppendFormat("<FILTER>{0}<EXPRESSIONVALUE>{1}</EXPRESSIONVALUE><FILTERID>{2}</FILTERID></FILTER>", XpNavHierarchyFilter.InnerXml, XpNavFilter.InnerXml, NoOfFilters);

                                    if (NoOfFilters > 1)
                                    {
                                        sbFilterCombination.AppendFormat(" AND ({0})", NoOfFilters++);
                                    }
                                    else
                                    {
                                        sbFilterCombination.AppendFormat("({0})", NoOfFilters++);
                                    }
                                }
                            }
                        }
                    }
                }
                // The combination string is wrapped once, after all filters, and is inserted
                // together with them.
                sbTempSearchXML.AppendFormat("<FILTERCOMBINATION>{0}</FILTERCOMBINATION>", sbFilterCombination);

                // The new filters go before the closing FILTERLIST, and the tag taxonomy
                // relationship goes before the closing TARGETENTITY. The caller's search XML must
                // contain both closing tags.
                DAMSearchXML = ALCommon.InsertBefore(ref DAMSearchXML, "</FILTERLIST>", ref sbTempSearchXML);

                strTempStr = "<RELATIONSHIP NAME='DIGITALASSET_TAGTAXONOMY'></RELATIONSHIP>";
                DAMSearchXML = ALCommon.InsertBefore(ref DAMSearchXML, "</TARGETENTITY>", ref strTempStr);
            }
        }
        #endregion Build DAM Search XML

        #region Taxonomy Section

        /// <summary>
        /// Builds a DIGITALASSET search form from the tag configuration and the object's taxonomy
        /// file. The form comes back through FormConfigurationXML.
        /// </summary>
        public string PrepareFormConfiguration(string BookID, string ArtworkID, string TagConfiguration, out string FormConfigurationXML)
        {
            string strSolutionConfigXMLPath = null;
            string strName = null;
            string strDisplayMode;
            bool blnIsArtworkContainer = false;
            FormConfigurationXML = null;

            XPathDocument XpDocTagConfig;
            XPathNavigator XpNavTagConfig;
            XPathNodeIterator nodeIterator;
            XPathNodeIterator nodeIteratorTagConfig;

            XPathDocument XpDocFilterConfig;
            XPathNavigator XpNavFilterConfig;
            XPathNavigator XpNavFilter;

            XPathDocument XpDocTaxonomyInput;
            XPathNavigator XpNavTaxonomyInput;

            //FormConfigXML building variables
            StringBuilder sbRelatedFacetXML = null;
            StringBuilder sbFormConfigXML = null;
            string strRelationshipNameList = "";
            // Field order starts at 1, and AddField raises it for each field it writes.
            int iOrder = 1;
            bool blnVisibleMemberExists = false;

            string strTaxonomyInputXMLPath = null;

            sbFormConfigXML = new StringBuilder(30);
            sbRelatedFacetXML = new StringBuilder(30);

            // The form, section and column wrappers are fixed. Fields are appended inside the
            // column, and related facets go after the section.
            sbFormConfigXML.Append(@"<Form Name='TagOption_Search' DisplayText='Search' TARGETOBJECTNAME='DIGITALASSET' TARGETOBJECTPRIMARYKEY='DIGITALASSETID' TARGETOBJECTTYPE='ENTITY' DisplayFormHeading='True' DisplayFormBorder='True' FormImageAlignment='Disable' DisplayAdditionalFieldList='False' DisplayMode='Edit'>");
            sbFormConfigXML.Append(@"<Section Heading='Search' SectionImageAlignment='Disable' DisplaySectionBorder='False' Order='1' ColumnLayout='1' SectionVisibleMode='Both' DisplaySectionHeadingOnDetailPage='False' DisplaySectionHeadingOnEditPage='False'>");
            sbFormConfigXML.Append(@"<Column Order='1'>");

            sbRelatedFacetXML.Append("<RELATEDFACETS>");

            if (string.IsNullOrEmpty(BookID))
            {
                strTaxonomyInputXMLPath = GetTaxonomyInputXMLPath(ArtworkID);
                blnIsArtworkContainer = false;
            }
            else
            {
                strTaxonomyInputXMLPath = GetTaxonomyInputXMLPath(BookID);
                blnIsArtworkContainer = true;
            }
            // Unlike GetOptions, this does not check File.Exists, so a missing taxonomy file
            // throws here.
            XpDocTaxonomyInput = new XPathDocument(strTaxonomyInputXMLPath);
            XpNavTaxonomyInput = XpDocTaxonomyInput.CreateNavigator();
            if (blnIsArtworkContainer)
            {
                XpNavTaxonomyInput = XpNavTaxonomyInput.SelectSingleNode("BOOKCOLLECTION");
            }
            else
            {
                XpNavTaxonomyInput = XpNavTaxonomyInput.SelectSingleNode("ARTWORKCOLLECTION");
            }

            // TagConfiguration must be non-empty XML with a TAGCONFIGURATION root.
            XpDocTagConfig = new XPathDocument(new StringReader(TagConfiguration));
            XpNavTagConfig = XpDocTagConfig.CreateNavigator();
            XpNavTagConfig = XpNavTagConfig.SelectSingleNode("TAGCONFIGURATION");
            strSolutionConfigXMLPath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, "TaxonomyFilterConfiguration");
            XpDocFilterConfig = new XPathDocument(strSolutionConfigXMLPath);
            XpNavFilterConfig = XpDocFilterConfig.CreateNavigator();
            XpNavFilterConfig = XpNavFilterConfig.SelectSingleNode("FILTERCONFIGURATION");
            // Only non-hidden specific filters become form fields. When ExpressionValue is empty,
            // the field definition is taken from the shared TAGOPTIONS entry with the same name.
            nodeIterator = XpNavTagConfig.Select("SPECIFICFILTERS/FILTER [translate(@DisplayMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') != 'HIDDEN']");
            while (nodeIterator.MoveNext())
            {
                strDisplayMode = nodeIterator.Current.GetAttribute("DisplayMode", "");
                strName = nodeIterator.Current.GetAttribute("Name", "");
                if (string.IsNullOrEmpty(nodeIterator.Current.GetAttribute("ExpressionValue", "")))
                {
                    // The shared definition is looked up by its exact Name attribute. AddField
                    // reads from the navigator without a null check, so every such name must exist
                    // in TAGOPTIONS.
                    XpNavFilter = XpNavFilterConfig.SelectSingleNode("TAGOPTIONS/FILTER [@Name='" + strName + "']");
                    strDisplayMode = nodeIterator.Current.GetAttribute("DisplayMode", "");
                }
                else
                {
                    XpNavFilter = nodeIterator.Current;
                }

                // iOrder, the facet builder, the form builder and the relationship list are shared
                // by reference across all AddField calls. Fields are therefore numbered, and
                // facets written once, across both loops.
                AddField(XpNavFilter, strDisplayMode, ref iOrder, ref sbRelatedFacetXML, ref sbFormConfigXML, ref strRelationshipNameList, XpNavTaxonomyInput);
                // Read-only fields alone do not make the form usable. If there is no editable
                // field, FormConfigurationXML stays null.
                if (string.Compare(strDisplayMode, "READONLY", true) != 0)
                {
                    blnVisibleMemberExists = true;
                }
            }

            // Additional filters carry their own definition and are passed to AddField as they
            // are.
            nodeIteratorTagConfig = XpNavTagConfig.Select("ADDITIONALFILTERS/FILTER");
            while (nodeIteratorTagConfig.MoveNext())
            {
                XpNavFilter = nodeIteratorTagConfig.Current;
                strDisplayMode = XpNavFilter.GetAttribute("DisplayMode", "");

                AddField(XpNavFilter, strDisplayMode, ref iOrder, ref sbRelatedFacetXML, ref sbFormConfigXML, ref strRelationshipNameList, XpNavTaxonomyInput);
                // Any additional filter makes the form visible regardless of its display mode.
                blnVisibleMemberExists = true;
            }
            sbRelatedFacetXML.Append("</RELATEDFACETS>");
            // Example shape: <Form ...><Section ...><Column Order='1'><Field
            // .../>...</Column></Section><RELATEDFACETS><FACET .../></RELATEDFACETS></Form>.
            sbFormConfigXML.AppendFormat("</Column></Section>{0}</Form>", sbRelatedFacetXML);
            if (blnVisibleMemberExists)
            {
                FormConfigurationXML = sbFormConfigXML.ToString();
            }
            else
            {
                FormConfigurationXML = null;
            }
            // Always returns null. The result is only in FormConfigurationXML.
            return null;
        }

        /// <summary>
        /// Runs the configured taxonomy search for one artwork or book and stores the result as
        /// that object's taxonomy input file, which GetOptions, GetDAMSearchXML and
        /// PrepareFormConfiguration read.
        /// </summary>
        public void PrepareTaxonomyInputXML(string ObjectID, string TaxonomyFor)
        {
            string strSolutionConfigXMLPath = null;
            XPathDocument XpDoc;
            XPathNavigator XpNavRoot;
            XPathNavigator XpNav;
            StringBuilder sbTempXML = null;
            string strSearchInputXML = null;
            string strSearchOutputXML = null;
            string strResponse;

            strSolutionConfigXMLPath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, "TaxonomyFilterConfiguration");
            // Without the configuration file nothing is searched or written, and any file from an
            // earlier call stays as it was.
            if (File.Exists(strSolutionConfigXMLPath))
            {
                XpDoc = new XPathDocument(strSolutionConfigXMLPath);
                XpNavRoot = XpDoc.CreateNavigator();
                XpNavRoot = XpNavRoot.SelectSingleNode("FILTERCONFIGURATION");
                // Only ARTWORK, in any case, selects the artwork template. Every other value uses
                // the book template.
                if (string.Compare(TaxonomyFor, "ARTWORK", true) == 0)
                {
                    XpNav = XpNavRoot.SelectSingleNode("ARTWORK/TAXONOMYSEARCH/SEARCH");
                    if (XpNav != null)
                    {
                        // The configured search template has a $ARTWORKID$ or $BOOKID$
                        // placeholder, which is replaced by the object ID.
                        strSearchInputXML = XpNav.OuterXml.Replace("$ARTWORKID$", ObjectID);
                    }
                }
                else
                {
                    XpNav = XpNavRoot.SelectSingleNode("BOOK/TAXONOMYSEARCH/SEARCH");
                    if (XpNav != null)
                    {
                        strSearchInputXML = XpNav.OuterXml.Replace("$BOOKID$", ObjectID);
                    }
                }
                if (!string.IsNullOrEmpty(strSearchInputXML))
                {
                    //Get Security info
                    sbTempXML = new StringBuilder();
                    // Session info is built from this facade's identity values, the same ones the
                    // web service headers carry.
                    sbTempXML.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>", CurrentLanguage, TenantName, UserID, SessionID);
                    // Session info is injected before the closing SEARCH tag so that the search
                    // service runs under the current user.
                    strSearchInputXML = ALCommon.InsertBefore(ref strSearchInputXML, "</SEARCH>", ref sbTempXML);
                    //Execute Search
                    SearchObj = new Search();
                    SearchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                    // The returned value is the search service's error text; the data comes back
                    // through strSearchOutputXML.
                    strResponse = SearchObj.GetHierarchialData(strSearchInputXML, ref strSearchOutputXML);
                    // A null response means success. The output is then stored as this object's
                    // taxonomy input file.
                    if (strResponse == null)
                    {
                        PrepareTaxonomyInputXML(ObjectID, TaxonomyFor, strSearchOutputXML);
                    }
                }
            }
        }

        /// <summary>
        /// Stores a given taxonomy XML for the object. The other overload also calls it with fresh
        /// search output.
        /// </summary>
        public void PrepareTaxonomyInputXML(string ObjectID, string TaxonomyFor, string TaxonomyInputXML)
        {
            string strFilePath = null;

            // Empty input writes nothing, so an earlier file for this object is kept.
            if (!string.IsNullOrEmpty(TaxonomyInputXML))
            {
                if (string.Compare(TaxonomyFor, "ARTWORK", true) == 0)
                {
                    // The output is wrapped in a collection root when it lacks one, because the
                    // readers select BOOKCOLLECTION or ARTWORKCOLLECTION.
                    if (!TaxonomyInputXML.StartsWith("<ARTWORKCOLLECTION>"))
                    {
                        TaxonomyInputXML = "<ARTWORKCOLLECTION>" + TaxonomyInputXML + "</ARTWORKCOLLECTION>";
                    }
                }
                else
                {
                    // A TaxonomyFor other than ARTWORK or BOOK is stored without a wrapping root.
                    if (string.Compare(TaxonomyFor, "BOOK", true) == 0)
                    {
                        if (!TaxonomyInputXML.StartsWith("<BOOKCOLLECTION>"))
                        {
                            TaxonomyInputXML = "<BOOKCOLLECTION>" + TaxonomyInputXML + "</BOOKCOLLECTION>";
                        }
                    }
                }
                // The path is computed before writing. GetTaxonomyInputXMLPath throws for IDs that
                // would leave the session temp folder, in which case nothing is written.
                strFilePath = GetTaxonomyInputXMLPath(ObjectID);
                //Restructure Taxonomy Input xml for multivalued field
                RestructureTaxonomyInputXML(ref TaxonomyInputXML);
                // WriteAllText replaces any existing file for the same object.
                File.WriteAllText(strFilePath, TaxonomyInputXML);
            }
        }

        /// <summary>
        /// Same flow as PrepareTaxonomyInputXML, but it uses the FORMSEARCH template and returns
        /// the output to the caller instead of storing it.
        /// </summary>
        public string GetFormRelatedSearchOutputXML(string ObjectID, string SearchFor, out string SearchOutputXML)
        {
            string strSolutionConfigXMLPath = null;
            XPathDocument XpDoc;
            XPathNavigator XpNavRoot;
            XPathNavigator XpNav;
            StringBuilder sbTempXML = null;
            string strSearchInputXML = null;
            string strResponse = null;

            SearchOutputXML = null;
            strSolutionConfigXMLPath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, "TaxonomyFilterConfiguration");
            // A missing configuration file or template leaves SearchOutputXML null and returns
            // null.
            if (File.Exists(strSolutionConfigXMLPath))
            {
                XpDoc = new XPathDocument(strSolutionConfigXMLPath);
                XpNavRoot = XpDoc.CreateNavigator();
                XpNavRoot = XpNavRoot.SelectSingleNode("FILTERCONFIGURATION");
                if (string.Compare(SearchFor, "ARTWORK", true) == 0)
                {
                    XpNav = XpNavRoot.SelectSingleNode("ARTWORK/FORMSEARCH/SEARCH");
                    if (XpNav != null)
                    {
                        strSearchInputXML = XpNav.OuterXml.Replace("$ARTWORKID$", ObjectID);
                    }
                }
                else
                {
                    XpNav = XpNavRoot.SelectSingleNode("BOOK/FORMSEARCH/SEARCH");
                    if (XpNav != null)
                    {
                        strSearchInputXML = XpNav.OuterXml.Replace("$BOOKID$", ObjectID);
                    }
                }
                if (!string.IsNullOrEmpty(strSearchInputXML))
                {
                    //Get Security info
                    sbTempXML = new StringBuilder();
                    sbTempXML.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>", CurrentLanguage, TenantName, UserID, SessionID);
                    strSearchInputXML = ALCommon.InsertBefore(ref strSearchInputXML, "</SEARCH>", ref sbTempXML);
                    //Execute Search
                    SearchObj = new Search();
                    SearchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                    // The search service's response text is returned unchanged, and the data
                    // arrives in SearchOutputXML.
                    strResponse = SearchObj.GetHierarchialData(strSearchInputXML, ref SearchOutputXML);
                }
            }
            return strResponse;
        }

        /// <summary>
        /// Uses no instance state; it only parses the given tag configuration.
        /// </summary>
        public static bool IsTaxonomySearchPresent(string TagConfiguration)
        {
            XPathDocument XpDocTagConfig;
            XPathNavigator XpNavTagConfig;
            XPathNodeIterator nodeIterator;
            string strDisplayMode;
            bool blnReturnValue = false;

            // An empty configuration returns false.
            if (!string.IsNullOrEmpty(TagConfiguration))
            {
                XpDocTagConfig = new XPathDocument(new StringReader(TagConfiguration));
                XpNavTagConfig = XpDocTagConfig.CreateNavigator();
                XpNavTagConfig = XpNavTagConfig.SelectSingleNode("TAGCONFIGURATION");
                nodeIterator = XpNavTagConfig.Select("SPECIFICFILTERS/FILTER [translate(@DisplayMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') != 'HIDDEN']");
                while (nodeIterator.MoveNext())
                {
                    strDisplayMode = nodeIterator.Current.GetAttribute("DisplayMode", "");
                    // Returns true when at least one visible specific filter is not read-only, or
                    // any additional filter exists. This mirrors the rule in
                    // PrepareFormConfiguration.
                    if (string.Compare(strDisplayMode, "READONLY", true) != 0)
                    {
                        blnReturnValue = true;
                    }
                }
                nodeIterator = XpNavTagConfig.Select("ADDITIONALFILTERS/FILTER");
                // Any additional filter at all sets the result to true.
                if (nodeIterator.Count > 0)
                {
                    blnReturnValue = true;
                }
            }

            return blnReturnValue;
        }

        /// <summary>
        /// Compares two versions of an entity's details, using the field combinations in
        /// AUTOGENERATE_CONFIGURATION, and reports whether any combination changed.
        /// </summary>
        public bool IsTaxonomyChanged(string PrevEntityDetails, string CurrentEntityDetails, XPathNavigator xpAutoGenConfigNav)
        {
            bool blnTaxonomyChanged = false, blnResult = false;
            string strFieldValue;
            string strObjectName;
            string strSolutionConfigXMLPath;

            XPathDocument xpPrevDoc, xpCurrentDoc;
            XPathNavigator xpPrevNav = null, xpCurrentNav = null, xpPrevFieldNav, xpPrevRange = null, xpCurrentRange, xpCurrentFieldNav;
            XPathDocument xpSolutionConfig;
            XPathNavigator xpsolconfignav;
            XPathNodeIterator xpnodeiterator, xpiteratorRange, xpNodeIterator;

            // If either detail string is empty, the result is false.
            if (!string.IsNullOrEmpty(PrevEntityDetails) &&
                !string.IsNullOrEmpty(CurrentEntityDetails))
            {
                // Without a supplied configuration navigator, the solution configuration file is
                // read on each call.
                if (xpAutoGenConfigNav == null)
                {
                    // The configuration file is named after the solution. For example, solution AP
                    // reads AP_Configuration.
                    strSolutionConfigXMLPath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, SolutionName + "_Configuration");
                    xpSolutionConfig = new XPathDocument(strSolutionConfigXMLPath);
                    xpsolconfignav = xpSolutionConfig.CreateNavigator();
                    xpAutoGenConfigNav = xpsolconfignav.SelectSingleNode("CONFIGURATION/AUTOGENERATE_CONFIGURATION");
                }

                xpPrevDoc = new XPathDocument(new StringReader(PrevEntityDetails));
                xpPrevNav = xpPrevDoc.CreateNavigator();
                xpCurrentDoc = new XPathDocument(new StringReader(CurrentEntityDetails));
                xpCurrentNav = xpCurrentDoc.CreateNavigator();

                if (xpAutoGenConfigNav != null)
                {
                    // Each OBJECT names an element to compare. Objects without a Name attribute
                    // are skipped.
                    xpnodeiterator = xpAutoGenConfigNav.Select("OBJECT");
                    while (xpnodeiterator.MoveNext())
                    {
                        strObjectName = xpnodeiterator.Current.GetAttribute("Name", "");
                        if (!string.IsNullOrEmpty(strObjectName))
                        {
                            // The //name search takes the first element with that name anywhere in
                            // each document.
                            xpPrevRange = xpPrevNav.SelectSingleNode("//" + strObjectName);
                            xpCurrentRange = xpCurrentNav.SelectSingleNode("//" + strObjectName);
                            // An object that is missing from the current details is skipped
                            // entirely.
                            if (xpCurrentRange != null)
                            {
                                xpiteratorRange = xpnodeiterator.Current.Select("FIELDCOMBINATION");
                                // A field combination counts as changed only if every listed field
                                // differs from the previous details. One equal field, or a field
                                // missing from the current details, makes the combination
                                // unchanged. If the object is absent from the previous details,
                                // the combination counts as changed.
                                while (xpiteratorRange.MoveNext())
                                {
                                    // Example: a combination of FIELD A and FIELD B with previous
                                    // A=1 and B=2. Current A=1, B=3 is unchanged because A is
                                    // equal. Current A=5, B=3 is changed because both fields
                                    // differ.
                                    blnTaxonomyChanged = true;
                                    xpNodeIterator = xpiteratorRange.Current.Select("FIELD");
                                    while (xpNodeIterator.MoveNext())
                                    {
                                        if (xpPrevRange != null)
                                        {
                                            strFieldValue = xpNodeIterator.Current.InnerXml;
                                            if (!string.IsNullOrEmpty(strFieldValue))
                                            {
                                                xpPrevFieldNav = xpPrevRange.SelectSingleNode(strFieldValue);
                                                xpCurrentFieldNav = xpCurrentRange.SelectSingleNode(strFieldValue);
                                                if (xpCurrentFieldNav != null)
                                                {
                                                    if (xpPrevFieldNav != null && xpPrevFieldNav.InnerXml == xpCurrentFieldNav.InnerXml)
                                                    {
                                                        blnTaxonomyChanged = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    blnTaxonomyChanged = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // An empty FIELD entry makes its combination count
                                                // as unchanged.
                                                blnTaxonomyChanged = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (blnTaxonomyChanged)
                                    {
                                        // The first changed combination in any object ends the
                                        // search with true.
                                        blnResult = true;
                                        break;
                                    }
                                }
                                if (blnResult)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return blnResult;
        }
        #endregion

        #region AP Creation
        /// <summary>
        /// Builds an image action list from the child elements of xpNav_ImageActionList, copies the
        /// input to the media server when needed, and asks the DAM service to render it. InputPath
        /// is updated through ref after each successful step.
        /// </summary>
        public string processFile(ref string InputPath, XPathNavigator xpNav_ImageActionList, string TargetFormat, string str_FilePresentOn)
        {
            System.Text.StringBuilder sbActionXML = null;
            int iSEQUENCENumber = 1;
            Welbeza.FileTransferInfrastructure objFileTransInfra = null;
            string strTargetFileInAssetStore = null;
            string strMediaServerResponse = null;

            try
            {
                // Create the action XML.
                sbActionXML = new StringBuilder(100);
                sbActionXML.Append("<ACTIONLIST>");
                // Each supported child element becomes one action, numbered from 1 in document
                // order. Unknown elements are skipped without using a number.
                foreach (XPathNavigator xpNav_ImageAction in xpNav_ImageActionList.Select("*"))
                {
                    // Element names are upper-cased before matching, so flipAction and FLIPACTION
                    // are treated alike.
                    switch (xpNav_ImageAction.LocalName.ToUpper())
                    {
                        case "FLIPACTION":
                            // Direction 0 gives argument 0. Any other value, including a missing
                            // attribute, gives 1.
                            if (xpNav_ImageAction.GetAttribute("Direction", "") == "0")
                            {
                                sbActionXML.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='flip' ARGUMENT='0'/>", iSEQUENCENumber);
                            }
                            else
                            {
                                sbActionXML.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='flip' ARGUMENT='1'/>", iSEQUENCENumber);
                            }
                            iSEQUENCENumber++;
                            break;
                        case "ROTATEACTION":
                            // The Angle attribute is copied as is, so an element without it writes
                            // an empty argument.
                            sbActionXML.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='rotate' ARGUMENT='{1}'/>", iSEQUENCENumber, xpNav_ImageAction.GetAttribute("Angle", ""));
                            iSEQUENCENumber++;
                            break;
                        case "CROPACTION":
                            // The crop argument is written as WIDTHxHEIGHT+X+Y. Example: width
                            // 100, height 50 at 10,20 gives "100x50+10+20".
                            sbActionXML.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='crop' ARGUMENT='{1}x{2}+{3}+{4}'/>", iSEQUENCENumber, xpNav_ImageAction.GetAttribute("width", ""), xpNav_ImageAction.GetAttribute("height", ""), xpNav_ImageAction.GetAttribute("x", ""), xpNav_ImageAction.GetAttribute("y", ""));
                            iSEQUENCENumber++;
                            break;
                        case "RESIZEACTION":
                            // Example: width 200 and height 100 give ARGUMENT 200x100.
                            sbActionXML.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='resize' ARGUMENT='{1}x{2}'/>", iSEQUENCENumber, xpNav_ImageAction.GetAttribute("width", ""), xpNav_ImageAction.GetAttribute("height", ""));
                            iSEQUENCENumber++;
                            break;
                    }
                }
                sbActionXML.Append("</ACTIONLIST>");
                // When the media server is active and the file is not already on it, the file is
                // first copied there and InputPath then points at the stored copy. A copy error is
                // returned without rendering.
                if (ALCommon.IsMediaServerActivated(TenantName) && string.Compare(str_FilePresentOn, "MEDIASERVER", true) != 0)
                {
                    // The transfer helper receives the same session identity as this facade.
                    objFileTransInfra = new Welbeza.FileTransferInfrastructure(SessionID, UserID, TenantName, CurrentLanguage);
                    strMediaServerResponse = objFileTransInfra.SaveFileToMediaServer(InputPath, ref strTargetFileInAssetStore, str_FilePresentOn, SessionID, UserID, TenantName, CurrentLanguage);
                    if (string.IsNullOrEmpty(strMediaServerResponse))
                    {
                        InputPath = strTargetFileInAssetStore;
                    }
                    else
                    {
                        return strMediaServerResponse;
                    }
                }
                // This attribute fragment is passed to the renderer with the same fixed value on
                // every call.
                string attribute = "<USE_FALTTEN_ATTRIBUTE>FALSE</USE_FALTTEN_ATTRIBUTE>";

                // Call method for rendering image.
                strMediaServerResponse = objDAMWS.DynmaicRenderingWithProcessingRules(InputPath, 0, 0, 0, TargetFormat, sbActionXML.ToString(), false, attribute, out strTargetFileInAssetStore);
                // On success, InputPath is replaced by the rendered file's location. On failure it
                // keeps the source path and the message is returned.
                if (string.IsNullOrEmpty(strMediaServerResponse))
                {
                    InputPath = strTargetFileInAssetStore;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            // Null or empty means success; any other text is the service's message.
            return strMediaServerResponse;
        }

        /// <summary>
        /// Picks the edit popup size for a tag from ArtworkProducer_Configuration, falling back to
        /// 600 high by 800 wide. Results come back through the ref strings.
        /// </summary>
        public void GetEditPopupHeightWidth(string TagType, XPathNavigator xpNav_TagDB, ref string Height, ref string Width)
        {
            XPathDocument XpDoc;
            XPathNavigator XpNavRoot;
            string strFilePath;
            string strKey = null;
            string strIsTaxonomySearchPresent;
            string strTextElementType;
            string strDataType;
            string strOptionExists;
            string strIsMultipleAllowed;
            string strAllowImageEditing;
            XPathNodeIterator nodeIterator;
            XPathNavigator xpNav;

            strKey = TenantName + "_ArtworkConfiguration";
            // The parsed configuration navigator is cached per tenant, with a dependency on its
            // file.
            if (CacheManager.IsCached(strKey))
            {
                XpNavRoot = (XPathNavigator)CacheManager.GetCacheItem(strKey);
            }
            else
            {
                // The path is resolved for this tenant's ArtworkProducer configuration.
                strFilePath = string.Format("{0}", ALSolutionCommon.GetConfigurationXMLPath(TenantName, "ArtworkProducer", null, "ArtworkProducer_Configuration"));
                XpDoc = new XPathDocument(strFilePath);
                XpNavRoot = XpDoc.CreateNavigator();
                // The navigator itself is cached, so later calls reuse the parsed document until
                // the file changes.
                CacheManager.AddCacheItem(strKey, XpNavRoot, strFilePath);
            }
            // A missing or empty ISTAXONOMYSEARCHPRESENT counts as 0.
            xpNav = xpNav_TagDB.SelectSingleNode("ISTAXONOMYSEARCHPRESENT");
            if (xpNav != null && !string.IsNullOrEmpty(xpNav.Value))
            {
                strIsTaxonomySearchPresent = xpNav.Value;
            }
            else
            {
                strIsTaxonomySearchPresent = "0";
            }
            // TagType is matched case-insensitively, and unknown types take the fallback size.
            switch (TagType.ToUpper())
            {
                case "TEXT":
                    xpNav = xpNav_TagDB.SelectSingleNode("ISMULTIPLEALLOWED");
                    if (xpNav != null && !string.IsNullOrEmpty(xpNav.Value))
                    {
                        strIsMultipleAllowed = xpNav.Value;
                    }
                    else
                    {
                        strIsMultipleAllowed = "0";
                    }
                    xpNav = xpNav_TagDB.SelectSingleNode("TEXTELEMENTTYPE");
                    if (xpNav != null && !string.IsNullOrEmpty(xpNav.Value))
                    {
                        strTextElementType = xpNav.Value;
                    }
                    else
                    {
                        strTextElementType = "0";
                    }
                    xpNav = xpNav_TagDB.SelectSingleNode("DATATYPE");
                    if (xpNav != null && !string.IsNullOrEmpty(xpNav.Value))
                    {
                        strDataType = xpNav.Value;
                    }
                    else
                    {
                        strDataType = "STRING";
                    }

                    // A non-empty TAGCONFIGURATIONXML counts as options being present even when
                    // there are no option rows.
                    xpNav = xpNav_TagDB.SelectSingleNode("TAGCONFIGURATIONXML");
                    if (xpNav != null && !string.IsNullOrEmpty(xpNav.InnerXml))
                    {
                        strOptionExists = "1";
                    }
                    else
                    {
                        nodeIterator = xpNav_TagDB.Select("TEXTELEMENT_OPTION/TEXTELEMENTOPTION/TEXTELEMENTOPTIONID");
                        if (nodeIterator.Count > 0)
                        {
                            strOptionExists = "1";
                        }
                        else
                        {
                            strOptionExists = "0";
                        }
                    }
                    // Popup size is looked up by the tag's taxonomy, multi-value, multiline,
                    // option and datatype flags. Missing flags default to "0" and datatype to
                    // "STRING". Any lookup miss falls back to 600 by 800.
                    xpNav = XpNavRoot.SelectSingleNode("CONFIGURATION/EDITTAGPOPUP_CONFIGURATION/Tag[@Type='TEXT']/Configuration [@IsTaxonomySearchPresent='" + strIsTaxonomySearchPresent + "' and @IsMultipleAllowed='" + strIsMultipleAllowed + "']/Configuration[@isMultiLine='" + strTextElementType + "' and @OptionsPresent='" + strOptionExists + "']/Configuration [@DataType='" + strDataType + "']");
                    // Example: a taxonomy tag that is single-valued, single-line, has options and
                    // has datatype STRING looks for the Configuration chain 1, 0, 0, 1, STRING.
                    // All four levels must match.
                    if (xpNav != null)
                    {
                        // An attribute missing from the matched node gives an empty string, not
                        // the fallback size.
                        Height = xpNav.GetAttribute("PopupHeight", "");
                        Width = xpNav.GetAttribute("PopupWidth", "");
                    }
                    else
                    {
                        Height = "600";
                        Width = "800";
                    }
                    break;
                case "GRAPHIC":
                    xpNav = xpNav_TagDB.SelectSingleNode("ALLOWIMAGEEDITING");
                    if (xpNav != null && !string.IsNullOrEmpty(xpNav.Value))
                    {
                        strAllowImageEditing = xpNav.Value;
                    }
                    else
                    {
                        strAllowImageEditing = "0";
                    }

                    xpNav = XpNavRoot.SelectSingleNode("CONFIGURATION/EDITTAGPOPUP_CONFIGURATION/Tag[@Type='GRAPHIC']/Configuration [@IsTaxonomySearchPresent='" + strIsTaxonomySearchPresent + "' and @ImageEditingAllowed='" + strAllowImageEditing + "']");
                    // Graphic tags are matched only on the taxonomy flag and ALLOWIMAGEEDITING,
                    // which defaults to 0.
                    if (xpNav != null)
                    {
                        Height = xpNav.GetAttribute("PopupHeight", "");
                        Width = xpNav.GetAttribute("PopupWidth", "");
                    }
                    else
                    {
                        Height = "600";
                        Width = "800";
                    }
                    break;
                case "SET":
                    // SET tags use the first configured size whatever the tag's flags are.
                    xpNav = XpNavRoot.SelectSingleNode("CONFIGURATION/EDITTAGPOPUP_CONFIGURATION/Tag[@Type='SET']/Configuration");
                    if (xpNav != null)
                    {
                        Height = xpNav.GetAttribute("PopupHeight", "");
                        Width = xpNav.GetAttribute("PopupWidth", "");
                    }
                    else
                    {
                        Height = "600";
                        Width = "800";
                    }
                    break;
                default:
                    Height = "600";
                    Width = "800";
                    break;
            }
        }

        public void SetSelectedTaskpaneSectionName(string SelectedTaskpaneSectionName)
        {
            string strKey;

            // The key is per session, so each session keeps its own selection.
            strKey = SessionID + "_SelectedTaskpaneSectionName";
            // Any previous value is removed first so that the new value and expiry replace it.
            if (CacheManager.IsCached(strKey))
            {
                CacheManager.RemoveCacheItem(strKey);
            }
            CacheManager.AddCacheItem(strKey, SelectedTaskpaneSectionName, 12 * 60);
        }

        public string GetSelectedTaskpaneSectionName()
        {
            string strKey;

            strKey = SessionID + "_SelectedTaskpaneSectionName";
            // Reads the value that SetSelectedTaskpaneSectionName stored for this session, cast to
            // string.
            return (string)CacheManager.GetCacheItem(strKey);
        }

        public string GetBackPageUrlBasedOnSelectedTaskpane()
        {
            string strKey;
            string strSelection;
            string strUrl = null;

            strKey = SessionID + "_SelectedTaskpaneSectionName";
            strSelection = (string)CacheManager.GetCacheItem(strKey);
            if (!string.IsNullOrEmpty(strSelection))
            {
                // Every known or unknown selection maps to the book list except "HOME". A missing
                // selection also falls back to the book list.
                switch (strSelection.ToUpper())
                {
                    case "HOME":
                        strUrl = "AP_HomePage_ArtworkList.aspx";
                        break;
                    case "BOOK TYPE DEFINITION":
                    case "BOOK GENERATION":
                        strUrl = "AP_Manage_BookList.aspx";
                        break;
                    default:
                        strUrl = "AP_Manage_BookList.aspx";
                        break;
                }
            }
            if (string.IsNullOrEmpty(strUrl))
            {
                strUrl = "AP_Manage_BookList.aspx";
            }

            return strUrl;
        }

        #region Private Methods
        /// <summary>
        /// Builds the taxonomy input XML path for the given object inside the session temp folder
        /// </summary>
        /// <param name="ObjectID"></param>
        /// <returns></returns>
        private string GetTaxonomyInputXMLPath(string ObjectID)
        {
            string strTempPath = ALSolutionCommon.GetTempPath(SessionID);
            // Rejects an ObjectID that would resolve outside the session temp folder. For example
            // "..\\x" resolves to the parent folder and throws.
            string strBaseFullPath = Path.GetFullPath(strTempPath + "\\");
            // Example: temp folder C:\Temp\S1 and ObjectID 42 give
            // C:\Temp\S1\42_TaxonomyInput.xml.
            string strFilePath = strTempPath + "\\" + ObjectID + "_TaxonomyInput.xml";

            // The base ends with a separator, so a sibling such as C:\Temp\S10 cannot pass the
            // prefix test for C:\Temp\S1. The comparison ignores case.
            if (!Path.GetFullPath(strFilePath).StartsWith(strBaseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid object ID.", "ObjectID");
            }
            return strFilePath;
        }

        /// <summary>
        /// AddField method to the ActualUiType to the field specified
        /// </summary>
        /// <param name="xpFilterNav"></param>
        /// <param name="DisplayMode"></param>
        /// <param name="Order"></param>
        /// <param name="sbRelatedFacetXML"></param>
        /// <param name="sbFormConfigXML"></param>
        /// <param name="RelationshipNameList"></param>
        /// <param name="xpTaxonomyInputNav"></param>
        private void AddField(XPathNavigator xpFilterNav, string DisplayMode, ref int Order,
            ref StringBuilder sbRelatedFacetXML, ref StringBuilder sbFormConfigXML,
            ref string RelationshipNameList, XPathNavigator xpTaxonomyInputNav)
        {
            string strRelationshipName = null;
            string strObjectName = null;
            string strPrimaryKey = null;
            string strFieldName = null;
            string strExpressionValue = null;
            string strActualUIType = null;
            string strActualExpressionValue = null;
            String[] FieldValues = null;
            // String.Split needs the delimiter in an array, and the multi-character $AL$ is then
            // treated as one separator.
            string[] Delimiter1 = { cStr_MultiselectDelimiter };
            string strRelationshipValues = null;
            string strExpressionUIType = null;
            string strFieldSelectionType = null;
            XPathNavigator xpDisplayValueNav = null;
            // An empty DisplayMode falls back to the filter's own attribute. Hidden fields produce
            // nothing.
            if (string.IsNullOrEmpty(DisplayMode))
                DisplayMode = xpFilterNav.GetAttribute("DisplayMode", "");
            if (string.Compare(DisplayMode, "HIDDEN", true) != 0)
            {
                if (xpFilterNav.SelectSingleNode("RELATIONSHIPNAME") != null)
                {
                    // RELATIONSHIPNAME is optional. Without it no FACET is written and the field's
                    // RELATIONSHIPNAME attribute is empty.
                    strRelationshipName = xpFilterNav.SelectSingleNode("RELATIONSHIPNAME").InnerXml;
                }
                strExpressionUIType = xpFilterNav.GetAttribute("UIType", "");
                strObjectName = xpFilterNav.GetAttribute("ObjectName", "");
                strPrimaryKey = xpFilterNav.GetAttribute("PrimaryKey", "");
                strFieldName = xpFilterNav.GetAttribute("Name", "");
                if (!string.IsNullOrEmpty(strRelationshipName))
                {

                    // Build a list of all relationship nodes comma seperated.
                    if (RelationshipNameList.IndexOf(strRelationshipName) < 0)
                    {
                        // Names are joined with semicolons and checked with IndexOf, so each
                        // relationship produces one FACET for the whole form.
                        RelationshipNameList = RelationshipNameList + strRelationshipName + ";";
                        // The FACET names the filter's object and primary key and ties them to
                        // DIGITALASSET through the named relationship.
                        sbRelatedFacetXML.AppendFormat("<FACET TYPENAME='{0}' OBJECTTYPE='FACET' PRIMARYKEY='{1}' RELATIONSHIPNAME='{2}' RELATEDOBJECTTYPE='ENTITY' RELATEDOBJECTNAME='DIGITALASSET' RELATIONSHIPTYPE='COMPOSITION'/>", strObjectName, strPrimaryKey, strRelationshipName);
                    }
                }
                // ActualExpressionValue takes precedence over ExpressionValue as the XPath for the
                // current value.
                strActualExpressionValue = xpFilterNav.GetAttribute("ActualExpressionValue", "");
                if (!string.IsNullOrEmpty(strActualExpressionValue))
                {
                    if (xpTaxonomyInputNav != null)
                    {
                        // The path is evaluated from the taxonomy root, which is BOOKCOLLECTION or
                        // ARTWORKCOLLECTION.
                        xpDisplayValueNav = xpTaxonomyInputNav.SelectSingleNode(strActualExpressionValue);
                    }
                }
                else
                {
                    strExpressionValue = xpFilterNav.GetAttribute("ExpressionValue", "");
                    if (!string.IsNullOrEmpty(strExpressionValue))
                    {
                        if (xpTaxonomyInputNav != null)
                        {
                            xpDisplayValueNav = xpTaxonomyInputNav.SelectSingleNode(strExpressionValue);
                        }
                    }
                }

                // FieldSelectionType feeds GetActualUIType, so the same filter can appear as a
                // different control.
                strFieldSelectionType = xpFilterNav.GetAttribute("FieldSelectionType", "");

                GetActualUIType(strExpressionUIType, strFieldSelectionType, out strActualUIType);

                // The Field start tag is left open, and the switch below adds type-specific
                // attributes and the closing bracket. The filter must have an EXPRESSION child.
                // Order++ raises the caller's counter by reference.
                sbFormConfigXML.AppendFormat(@"<Field Order='{0}' Name='{1}' UIType='{2}' FIELDNAME='{3}' DataType='{4}' OBJECTTYPENAME='{5}' OBJECTTYPE='FACET' RELATIONSHIPTYPE='COMPOSITION' RELATIONSHIPNAME='{6}' IsMandatory='{7}' Label='{8}' ActualUIType='{9}' Conjunction='{10}' ISPRIMARYKEY='FALSE'", Order++, strFieldName, strExpressionUIType, xpFilterNav.SelectSingleNode("EXPRESSION").InnerXml, xpFilterNav.GetAttribute("DataType", ""), strObjectName, strRelationshipName, xpFilterNav.GetAttribute("Mandatory", ""), xpFilterNav.GetAttribute("Label", ""), strActualUIType, xpFilterNav.GetAttribute("Conjunction", ""));

                if (string.Compare(DisplayMode, "READONLY", true) == 0)
                {
                    // Read-only fields are written as disabled edit fields rather than being left
                    // out.
                    sbFormConfigXML.Append(" Disable='Yes' DisplayType='Edit' ");
                }

                switch (strExpressionUIType.ToUpper())
                {
                    case "CHECKBOX":
                    case "RADIOBUTTON":
                    case "DROPDOWNLIST":
                    case "MULTISELECT":
                        // Choice controls show the object's stored values when there are any.
                        // Otherwise they use the named hierarchy given by NamedHierarchyID.
                        if (xpDisplayValueNav != null && !string.IsNullOrEmpty(xpDisplayValueNav.InnerXml))
                        {
                            strRelationshipValues = xpDisplayValueNav.InnerXml;
                            // Stored values are separated by the multiselect delimiter, so
                            // "A$AL$B" becomes two static items. Without stored values, the named
                            // hierarchy provides the choices.
                            FieldValues = strRelationshipValues.Split(Delimiter1, StringSplitOptions.RemoveEmptyEntries);
                            if (FieldValues.Length > 0)
                            {
                                if (strExpressionUIType.ToUpper() == "MULTISELECT")
                                {
                                    sbFormConfigXML.Append(" UseStaticValuesForTree='YES'");
                                }
                                // The start tag is closed by exactly one of these branches before
                                // the closing Field tag is appended.
                                sbFormConfigXML.Append(">");
                                for (int i = 0; i < FieldValues.Length; i++)
                                {
                                    // Each value is written as both DisplayValue and Value.
                                    sbFormConfigXML.AppendFormat("<Item><DisplayValue>{0}</DisplayValue><Value>{0}</Value></Item>", FieldValues[i]);
                                }
                            }
                            else
                            {
                                sbFormConfigXML.AppendFormat(" ISNAMEDHIERARCHY='TRUE' NAMEDHIERARCHYID='{0}' UseNamedHierarchy='Yes'>", xpFilterNav.GetAttribute("NamedHierarchyID", ""));
                            }
                        }
                        else
                        {
                            sbFormConfigXML.AppendFormat(" ISNAMEDHIERARCHY='TRUE' NAMEDHIERARCHYID='{0}' UseNamedHierarchy='Yes'>", xpFilterNav.GetAttribute("NamedHierarchyID", ""));
                        }
                        break;
                    case "CURRENCY":
                        // Currency fields always take their values from the named hierarchy.
                        sbFormConfigXML.AppendFormat(" ISNAMEDHIERARCHY='TRUE' NAMEDHIERARCHYID='{0}' UseNamedHierarchy='Yes'>", xpFilterNav.GetAttribute("NamedHierarchyID", ""));
                        break;
                    case "CALENDAR":
                        // Calendar fields get a clear button and no hierarchy.
                        sbFormConfigXML.Append(" ClearButton='Yes' ISNAMEDHIERARCHY='False' UseNamedHierarchy='No'>");
                        break;
                    default:
                        sbFormConfigXML.Append(" ISNAMEDHIERARCHY='False' UseNamedHierarchy='No'>");
                        break;
                }
                // Every branch above closed the start tag, so the end tag is added
                // unconditionally.
                sbFormConfigXML.Append("</Field>");
            }
        }

        /// <summary>
        /// To cinfigure validate file upload while validating artwork data.
        /// </summary>
        /// <param name="GENode"></param>
        /// <param name="UploadedImagesPath"></param>
        /// <param name="xpFileUploadedXMLNav"></param>
        private void ValidateFileUpload(XmlNode GENode, string UploadedImagesPath, XPathNavigator xpFileUploadedXMLNav)
        {
            string strFilename = null;
            XPathNavigator xpNavSelectFile = null;
            string strValueType = null;

            strValueType = ((XmlElement)GENode).GetAttribute("UploadedFrom");
            // A missing UploadedFrom is handled as BINDER.
            if (string.IsNullOrEmpty(strValueType) || string.Compare(strValueType, "BINDER", true) == 0)
            {
                // DISPLAYVALUE must exist. Its text is the name shown to the user and the name
                // matched against the uploaded list.
                strFilename = GENode.SelectSingleNode("DISPLAYVALUE").InnerText;

                if (xpFileUploadedXMLNav != null)
                {
                    // GetXpathValueString builds the XPath literal for the name, which is then
                    // compared with DISPLAYNAME exactly.
                    xpNavSelectFile = xpFileUploadedXMLNav.SelectSingleNode("FILE [DISPLAYNAME/text()=" + ALXmlUtil.GetXpathValueString(strFilename) + "]");
                }
                // A file name gives an UPLOAD value checked against the uploaded file list. No
                // name resets the element to the "[Default]" placeholder and marks it valid.
                if (!string.IsNullOrEmpty(strFilename))
                {
                    ((XmlElement)GENode).SetAttribute("ValueType", "UPLOAD");
                    ((XmlElement)GENode).SetAttribute("UploadedFrom", "BINDER");
                    if (xpNavSelectFile != null)
                    {

                        //Mark the GE as valid
                        ((XmlElement)GENode).SetAttribute("InvalidData", "FALSE");
                        if (((XmlElement)GENode).HasAttribute("ReasonForInvalidData", ""))
                        {
                            ((XmlElement)GENode).RemoveAttribute("ReasonForInvalidData");
                        }
                        // Example: display name logo.png with stored NAME stored_logo.png sets
                        // ACTUALVALUE to stored_logo.png.
                        strFilename = xpNavSelectFile.SelectSingleNode("NAME").Value;
                        GENode.SelectSingleNode("ACTUALVALUE").InnerText = strFilename;
                    }
                    else
                    {
                        //Mark the GE as invalid
                        ((XmlElement)GENode).SetAttribute("InvalidData", "TRUE");
                        ((XmlElement)GENode).SetAttribute("ReasonForInvalidData", "FILENOTFOUND");
                    }
                }
                else
                {
                    ((XmlElement)GENode).SetAttribute("ValueType", "DEFAULT");
                    // Clearing ACTUALVALUE makes the element count as empty for IsArtworkEmpty.
                    GENode.SelectSingleNode("ACTUALVALUE").InnerXml = "";
                    GENode.SelectSingleNode("DISPLAYVALUE").InnerXml = "[Default]";
                    if (GENode.SelectSingleNode("HTMLVALUE") != null)
                    {
                        GENode.SelectSingleNode("HTMLVALUE").InnerXml = "";
                    }

                    //Mark the GE as valid
                    ((XmlElement)GENode).SetAttribute("InvalidData", "FALSE");
                    if (((XmlElement)GENode).HasAttribute("ReasonForInvalidData", ""))
                    {
                        ((XmlElement)GENode).RemoveAttribute("ReasonForInvalidData");
                    }
                }
            }
            else
            {
                ((XmlElement)GENode).SetAttribute("ValueType", "UPLOAD");
                ((XmlElement)GENode).SetAttribute("UploadedFrom", "WIDGET");
                ((XmlElement)GENode).SetAttribute("InvalidData", "FALSE");
                if (((XmlElement)GENode).HasAttribute("ReasonForInvalidData", ""))
                {
                    ((XmlElement)GENode).RemoveAttribute("ReasonForInvalidData");
                }
            }
        }

        /// <summary>
        /// ValidateTextElement method used to validate Text element of Atwork using options element from template
        /// </summary>
        /// <param name="ArtworkCollDocObj"></param>
        /// <param name="ArtworkNode"></param>
        /// <param name="TENode"></param>
        /// <param name="xpElementNav"></param>
        /// <param name="TENavigateUrl"></param>
        /// <param name="TEConfig_Popup"></param>
        private void ValidateTextElement(XmlDocument ArtworkCollDocObj, XmlNode ArtworkNode, XmlNode TENode,
           XPathNavigator xpElementNav, string TENavigateUrl, ALPopupControl TEConfig_Popup)
        {
            bool blnIsEditableFlagY = false;
            XPathNavigator xpNavOptionsFromTemplate = null;
            string strActualValue = null;
            string strTEId = null;
            StringBuilder sbTEPopupNavigateURL = null;
            string strRowId = null;
            int OptionCount = 0;
            bool blnIsMultiline = false;
            ALSolutionCommon objSolutionCommon = null;

            // TEXTELEMENTID and TEXTELEMENTTYPE are required on the element definition, because
            // they are read without null checks.
            strTEId = xpElementNav.SelectSingleNode("TEXTELEMENTID").InnerXml;
            strRowId = ((XmlElement)ArtworkNode).GetAttribute("RowID");
            objSolutionCommon = new ALSolutionCommon();
            sbTEPopupNavigateURL = new StringBuilder(50);
            // Example: base Edit.aspx?a=1, row 3 and element 12 give
            // Edit.aspx?a=1&RowID=3&TagID=12. RowID comes before TagID here.
            sbTEPopupNavigateURL.AppendFormat("{0}&RowID={1}&TagID={2}", TENavigateUrl, strRowId, strTEId);
            TEConfig_Popup.NavigateURL = objSolutionCommon.EncodeURLForResponseRedirects(sbTEPopupNavigateURL.ToString());
            TEConfig_Popup.PopupHeight = 500;
            TEConfig_Popup.PopupWidth = 700;

            // Decision table: options with editable runs the typed checks on free text; options
            // without editable must match an option; no options with editable is free text;
            // neither removes the element.
            OptionCount = 0;
            blnIsEditableFlagY = false;
            //if editable flag is Y then make textbox editable irrespective of mandatory
            //and range checking.
            if (xpElementNav.SelectSingleNode("EDITABLE") != null &&
                xpElementNav.SelectSingleNode("EDITABLE").Value == "1")
            {
                blnIsEditableFlagY = true;
            }
            if (xpElementNav.SelectSingleNode("TEXTELEMENTTYPE").Value == "1")
            {
                blnIsMultiline = true;
            }
            else
            {
                blnIsMultiline = false;
            }
            //reading the options value
            xpNavOptionsFromTemplate = xpElementNav.SelectSingleNode("TEXTELEMENT_OPTION");
            // Options are counted on the element definition, not on the artwork's value.
            OptionCount = xpElementNav.Select("TEXTELEMENT_OPTION/TEXTELEMENTOPTION").Count;
            //set the actual value	
            strActualValue = TENode.SelectSingleNode("ACTUALVALUE").InnerText;

            //Validation of option.
            if (OptionCount > 0)
            {
                if (blnIsEditableFlagY)
                {
                    // With options and the editable flag, the value is checked by datatype, range
                    // and length but not against the option list.
                    DoValidations(xpElementNav, TENode);
                    ((XmlElement)TENode).SetAttribute("DisplayType", "READONLY");
                    // Editable values are shown as entered, not replaced by an option's display
                    // text.
                    TENode.SelectSingleNode("DISPLAYVALUE").InnerXml = TENode.SelectSingleNode("ACTUALVALUE").InnerXml;
                    // Editable elements with options still use the read-only HTML cell and popup
                    // link, not an inline text box.
                    GenerateHTMLValueForTE(TENode, ArtworkCollDocObj, "javascript:" + TEConfig_Popup.ShowPopupWindowJavascript, blnIsMultiline);
                    return;
                }
            }
            if (OptionCount > 0 && !blnIsEditableFlagY)
            {
                // IsValidOption moves xpNavOptionsFromTemplate onto the matched option, which is
                // read here for the display text.
                if (IsValidOption(strActualValue, ref xpNavOptionsFromTemplate))
                {
                    // DISPLAYVALUE takes the option's OPTIONDISPLAYTEXT, so a stored value is
                    // shown as its label.
                    TENode.SelectSingleNode("DISPLAYVALUE").InnerXml = xpNavOptionsFromTemplate.SelectSingleNode("OPTIONDISPLAYTEXT").InnerXml;
                    //Mark the TE as valid
                    ((XmlElement)TENode).SetAttribute("InvalidData", "FALSE");
                    if (((XmlElement)TENode).HasAttribute("ReasonForInvalidData", ""))
                    {
                        ((XmlElement)TENode).RemoveAttribute("ReasonForInvalidData");
                    }
                    // Typed checks still run after a valid option and can set InvalidData back to
                    // TRUE. A datatype failure clears the value.
                    DoValidations(xpElementNav, TENode);
                }
                else
                {
                    //Mark the TE as invalid
                    ((XmlElement)TENode).SetAttribute("InvalidData", "TRUE");
                    ((XmlElement)TENode).SetAttribute("ReasonForInvalidData", "OPTION");
                }
                ((XmlElement)TENode).SetAttribute("DisplayType", "READONLY");
                // Read-only elements with options always get the HTML cell, whether valid or not;
                // the tick image shows which.
                GenerateHTMLValueForTE(TENode, ArtworkCollDocObj, "javascript:" + TEConfig_Popup.ShowPopupWindowJavascript, blnIsMultiline);
                return;
            }
            else if (OptionCount == 0)
            {
                if (blnIsEditableFlagY)
                {
                    // Free-text elements are checked by datatype, range and length only.
                    DoValidations(xpElementNav, TENode);
                    ((XmlElement)TENode).SetAttribute("DisplayType", "EDITABLE");
                    TENode.SelectSingleNode("DISPLAYVALUE").InnerXml = TENode.SelectSingleNode("ACTUALVALUE").InnerXml;
                    // The null URL is never used, because GenerateHTMLValueForTE only builds
                    // markup for read-only elements and removes HTMLVALUE from editable ones.
                    GenerateHTMLValueForTE(TENode, ArtworkCollDocObj, null, blnIsMultiline);
                    return;
                }
            }
            if (OptionCount == 0 && !blnIsEditableFlagY)
            {
                // The element is removed from its artwork.
                ArtworkNode.RemoveChild(TENode);
            }
        }

        /// <summary>
        /// ValidateGraphicElement method to validate the graphic element of the artwork using options element from format template
        /// </summary>
        /// <param name="ArtworkCollDocObj"></param>
        /// <param name="ArtworkNode"></param>
        /// <param name="GENode"></param>
        /// <param name="xpElementNav"></param>
        /// <param name="UploadedImagesPath"></param>
        /// <param name="xpFileUploadedXMLNav"></param>
        /// <param name="GENavigateUrl"></param>
        /// <param name="GEConfig_Popup"></param>
        private void ValidateGraphicElement(XmlDocument ArtworkCollDocObj, XmlNode ArtworkNode, XmlNode GENode,
            XPathNavigator xpElementNav, string UploadedImagesPath, XPathNavigator xpFileUploadedXMLNav,
            string GENavigateUrl, ALPopupControl GEConfig_Popup)
        {
            string strGEId;
            StringBuilder sbGEPopupNavigateURL;
            string strRowId;
            bool blnIssetAllowed = false;
            bool blnIsUplaodAllowed = false;
            ALSolutionCommon objSolutionCommon = null;

            // GRAPHICELEMENTID is required on the element definition.
            strGEId = xpElementNav.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
            strRowId = ((XmlElement)ArtworkNode).GetAttribute("RowID");
            objSolutionCommon = new ALSolutionCommon();
            sbGEPopupNavigateURL = new StringBuilder(50);
            // The popup URL carries RowID and then TagID, the same order as for text elements.
            sbGEPopupNavigateURL.AppendFormat("{0}&RowID={1}&TagID={2}", GENavigateUrl, strRowId, strGEId);
            GEConfig_Popup.NavigateURL = objSolutionCommon.EncodeURLForResponseRedirects(sbGEPopupNavigateURL.ToString());
            GEConfig_Popup.PopupHeight = 500;
            GEConfig_Popup.PopupWidth = 700;

            blnIssetAllowed = false;
            blnIsUplaodAllowed = false;
            //if editable flag is Y then make textbox editable irrespective of mandatory
            //and range checking.
            if ((xpElementNav.SelectSingleNode("ALLOWASSETSELECTION") != null
                && (xpElementNav.SelectSingleNode("ALLOWASSETSELECTION").Value == "1"))
                || (xpElementNav.SelectSingleNode("BELONGSTOSET") != null
                && (xpElementNav.SelectSingleNode("BELONGSTOSET").Value == "1")))
            {
                // Asset selection and set membership both count as selectable. Here a missing node
                // counts as not set.
                blnIssetAllowed = true;
            }
            if ((xpElementNav.SelectSingleNode("ALLOWEXTERNALFILEUPLOAD") != null)
                && (xpElementNav.SelectSingleNode("ALLOWEXTERNALFILEUPLOAD").Value == "1"))
            {
                blnIsUplaodAllowed = true;
            }

            // Selection-only elements are reset to "[Default]" unless they already hold a selected
            // non-upload value.
            if (blnIssetAllowed && !blnIsUplaodAllowed)
            {
                if (!((XmlElement)GENode).HasAttribute("ValueType"))
                {
                    ((XmlElement)GENode).SetAttribute("ValueType", "DEFAULT");
                    GENode.SelectSingleNode("ACTUALVALUE").InnerXml = "";
                    GENode.SelectSingleNode("DISPLAYVALUE").InnerXml = "[Default]";
                    if (GENode.SelectSingleNode("HTMLVALUE") != null)
                    {
                        GENode.SelectSingleNode("HTMLVALUE").InnerXml = "";
                    }

                    //Mark the GE as valid
                    ((XmlElement)GENode).SetAttribute("InvalidData", "FALSE");
                    if (((XmlElement)GENode).HasAttribute("ReasonForInvalidData", ""))
                    {
                        ((XmlElement)GENode).RemoveAttribute("ReasonForInvalidData");
                    }
                }
                else if (string.Compare(((XmlElement)GENode).GetAttribute("ValueType"), "UPLOAD", true) == 0)
                {
                    ((XmlElement)GENode).SetAttribute("ValueType", "DEFAULT");
                    GENode.SelectSingleNode("ACTUALVALUE").InnerXml = "";
                    GENode.SelectSingleNode("DISPLAYVALUE").InnerXml = "[Default]";
                    if (GENode.SelectSingleNode("HTMLVALUE") != null)
                    {
                        GENode.SelectSingleNode("HTMLVALUE").InnerXml = "";
                    }

                    //Mark the GE as valid
                    ((XmlElement)GENode).SetAttribute("InvalidData", "FALSE");
                    if (((XmlElement)GENode).HasAttribute("ReasonForInvalidData", ""))
                    {
                        ((XmlElement)GENode).RemoveAttribute("ReasonForInvalidData");
                    }
                }
                // Selection-only elements always get the HTML cell and are never checked against
                // uploaded files.
                GenerateHTMLValueForGE(GENode, ArtworkCollDocObj, "javascript:" + GEConfig_Popup.ShowPopupWindowJavascript);
                return;
            }
            else if (blnIsUplaodAllowed && !blnIssetAllowed)
            {
                // For upload-only elements, an UPLOAD value is checked against the uploaded files
                // and any other value type is reset to [Default]. An untyped element, such as one
                // fresh from Excel, is typed by ValidateFileUpload from its display name.
                if (((XmlElement)GENode).HasAttribute("ValueType"))
                {
                    if (string.Compare(((XmlElement)GENode).GetAttribute("ValueType"), "UPLOAD", true) == 0)
                    {
                        ValidateFileUpload(GENode, UploadedImagesPath, xpFileUploadedXMLNav);
                    }
                    else
                    {
                        ((XmlElement)GENode).SetAttribute("ValueType", "DEFAULT");
                        GENode.SelectSingleNode("ACTUALVALUE").InnerXml = "";
                        GENode.SelectSingleNode("DISPLAYVALUE").InnerXml = "[Default]";
                        if (GENode.SelectSingleNode("HTMLVALUE") != null)
                        {
                            GENode.SelectSingleNode("HTMLVALUE").InnerXml = "";
                        }

                        //Mark the GE as valid
                        ((XmlElement)GENode).SetAttribute("InvalidData", "FALSE");
                        if (((XmlElement)GENode).HasAttribute("ReasonForInvalidData", ""))
                        {
                            ((XmlElement)GENode).RemoveAttribute("ReasonForInvalidData");
                        }
                    }
                }
                else
                {
                    ValidateFileUpload(GENode, UploadedImagesPath, xpFileUploadedXMLNav);
                }
                GenerateHTMLValueForGE(GENode, ArtworkCollDocObj, "javascript:" + GEConfig_Popup.ShowPopupWindowJavascript);
                return;

            }
            else if (blnIssetAllowed && blnIsUplaodAllowed)
            {
                // Validate File Upload when maintainance pages are bypassed.
                if (((XmlElement)GENode).HasAttribute("ValueType"))
                {
                    // When both are allowed, UPLOAD values are checked and DEFAULT values are
                    // normalized. Any other value type, such as a selected asset, is kept
                    // unchanged.
                    if (string.Compare(((XmlElement)GENode).GetAttribute("ValueType"), "UPLOAD", true) == 0)
                    {
                        ValidateFileUpload(GENode, UploadedImagesPath, xpFileUploadedXMLNav);
                    }
                    else if (string.Compare(((XmlElement)GENode).GetAttribute("ValueType"), "DEFAULT", true) == 0)
                    {
                        ((XmlElement)GENode).SetAttribute("ValueType", "DEFAULT");
                        GENode.SelectSingleNode("ACTUALVALUE").InnerXml = "";
                        GENode.SelectSingleNode("DISPLAYVALUE").InnerXml = "[Default]";
                        if (GENode.SelectSingleNode("HTMLVALUE") != null)
                        {
                            GENode.SelectSingleNode("HTMLVALUE").InnerXml = "";
                        }

                        //Mark the GE as valid
                        ((XmlElement)GENode).SetAttribute("InvalidData", "FALSE");
                        if (((XmlElement)GENode).HasAttribute("ReasonForInvalidData", ""))
                        {
                            ((XmlElement)GENode).RemoveAttribute("ReasonForInvalidData");
                        }
                    }
                }
                else
                {
                    // An untyped element is treated as an upload, so a file name from Excel is
                    // checked and an empty one becomes [Default].
                    ValidateFileUpload(GENode, UploadedImagesPath, xpFileUploadedXMLNav);
                }
                GenerateHTMLValueForGE(GENode, ArtworkCollDocObj, "javascript:" + GEConfig_Popup.ShowPopupWindowJavascript);
                return;
            }
            else if (!blnIssetAllowed && !blnIsUplaodAllowed)
            {
                // An element that allows neither selection nor upload is removed from its artwork.
                ArtworkNode.RemoveChild(GENode);
            }
        }

        /// <summary>
        /// DoValidations method used to do specific data type validation in the given node
        /// </summary>
        /// <param name="xpElementNav"></param>
        /// <param name="TENode"></param>
        private void DoValidations(XPathNavigator xpElementNav, XmlNode TENode)
        {
            string strDataType;
            string strAtualValue;
            XPathNavigator MinMaxValueNode;
            XPathNavigator MaxLengthNode;

            // Checks run in the order datatype, range, length, and the first failure returns. A
            // later pass rewrites InvalidData to FALSE, so only a failure leaves TRUE set.
            strDataType = xpElementNav.SelectSingleNode("DATATYPE").Value;
            strAtualValue = TENode.SelectSingleNode("ACTUALVALUE").InnerText;
            // Only the first RANGE and the first LENGTH validator are used, matched by Type in any
            // case.
            MinMaxValueNode = xpElementNav.SelectSingleNode("FIELDNODE/Field/Validators/Validator [translate(@Type, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'RANGE']");
            MaxLengthNode = xpElementNav.SelectSingleNode("FIELDNODE/Field/Validators/Validator [translate(@Type, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'LENGTH']");

            //setting the attribute for the datatype check
            if (IsValidDataType(strDataType, strAtualValue))
            {
                ((XmlElement)TENode).SetAttribute("InvalidData", "FALSE");
                if (((XmlElement)TENode).HasAttribute("ReasonForInvalidData", ""))
                {
                    ((XmlElement)TENode).RemoveAttribute("ReasonForInvalidData");
                }
            }
            else
            {
                // A value of the wrong type is cleared, as are its display value.
                TENode.SelectSingleNode("ACTUALVALUE").InnerText = "";
                TENode.SelectSingleNode("DISPLAYVALUE").InnerText = "";
                //Mark the TE as invalid
                ((XmlElement)TENode).SetAttribute("InvalidData", "TRUE");
                ((XmlElement)TENode).SetAttribute("ReasonForInvalidData", "DATATYPE");
                return;
            }


            //setting the attribute for the range check
            if (MinMaxValueNode != null)
            {
                // Example: bounds 1 and 10 with value 11 give RANGE. An empty value also gives
                // RANGE because both bounds are set.
                if (IsValidRange(strAtualValue, MinMaxValueNode.GetAttribute("MinValue", ""),
                    MinMaxValueNode.GetAttribute("MaxValue", "")))
                {
                    //Mark the TE as valid
                    ((XmlElement)TENode).SetAttribute("InvalidData", "FALSE");
                    if (((XmlElement)TENode).HasAttribute("ReasonForInvalidData", ""))
                    {
                        ((XmlElement)TENode).RemoveAttribute("ReasonForInvalidData");
                    }
                }
                else
                {
                    //Mark the TE as invalid
                    ((XmlElement)TENode).SetAttribute("InvalidData", "TRUE");
                    ((XmlElement)TENode).SetAttribute("ReasonForInvalidData", "RANGE");
                    return;
                }
            }
            else
            {
                //Mark the TE as valid
                ((XmlElement)TENode).SetAttribute("InvalidData", "FALSE");
                if (((XmlElement)TENode).HasAttribute("ReasonForInvalidData", ""))
                {
                    ((XmlElement)TENode).RemoveAttribute("ReasonForInvalidData");
                }
            }

            //setting the attribute for the length check
            if (MaxLengthNode != null)
            {
                // Example: MaxLength 5 with value abcdef gives LENGTH. Length counts the
                // characters of the current value.
                if (IsValidLength(strAtualValue, MaxLengthNode.GetAttribute("MaxLength", "")))
                {
                    //Mark the TE as valid
                    ((XmlElement)TENode).SetAttribute("InvalidData", "FALSE");
                    if (((XmlElement)TENode).HasAttribute("ReasonForInvalidData", ""))
                    {
                        ((XmlElement)TENode).RemoveAttribute("ReasonForInvalidData");
                    }
                }
                else
                {
                    //Mark the TE as invalid
                    ((XmlElement)TENode).SetAttribute("InvalidData", "TRUE");
                    ((XmlElement)TENode).SetAttribute("ReasonForInvalidData", "LENGTH");
                    return;
                }
            }
            else
            {
                //Mark the TE as valid
                ((XmlElement)TENode).SetAttribute("InvalidData", "FALSE");
                if (((XmlElement)TENode).HasAttribute("ReasonForInvalidData", ""))
                {
                    ((XmlElement)TENode).RemoveAttribute("ReasonForInvalidData");
                }
            }

        }

        /// <summary>
        /// To validate data of any specific datatype
        /// </summary>
        /// <param name="DataType"></param>
        /// <param name="InputString"></param>
        /// <returns></returns>
        private bool IsValidDataType(string DataType, string InputString)
        {
            try
            {
                // Empty input and datatypes other than INTEGER and FLOAT always count as valid.
                // Conversion uses the current culture.
                if (!string.IsNullOrEmpty(InputString))
                {
                    // DataType is upper-cased, so Integer and INTEGER match. A null DataType with
                    // non-empty input throws inside the try and the method returns false.
                    switch (DataType.ToUpper())
                    {
                        case "INTEGER":
                            // Example: 12 passes INTEGER. 12.5 fails it by format, and 3000000000
                            // fails it by overflow.
                            Convert.ToInt32(InputString);
                            break;
                        case "FLOAT":
                            // Example: 12.5 passes FLOAT when the server culture uses a period as
                            // its decimal separator.
                            Convert.ToDouble(InputString);
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                //Exception is expected here when actual string cannot be converted 
                //to the specified type, just ignore it
            }
            return false;
        }

        /// <summary>
        /// To validate range of data of a specific datatype
        /// </summary>
        /// <param name="InputString"></param>
        /// <param name="MinValue"></param>
        /// <param name="MaxValue"></param>
        /// <returns></returns>
        private bool IsValidRange(string InputString, string MinValue, string MaxValue)
        {
            double iCompareWith = 0, i2CompareWith = 0;
            double iCompareValue = 0;
            // Range is checked only when both bounds are set. Then empty input fails, and
            // non-numeric input or bounds throw.
            if (!string.IsNullOrEmpty(MinValue) && !string.IsNullOrEmpty(MaxValue))
            {
                if (string.IsNullOrEmpty(InputString))
                {
                    return false;
                }
                // Bounds are inclusive. With min 10 and max 50, both 10 and 50 pass and 50.5
                // fails.
                iCompareWith = Convert.ToDouble(MaxValue);
                i2CompareWith = Convert.ToDouble(MinValue);
                iCompareValue = Convert.ToDouble(InputString);
                if (iCompareValue > iCompareWith)
                {
                    return false;
                }
                if (Convert.ToDouble(InputString) < i2CompareWith)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// To validate length of the actual value
        /// </summary>
        /// <param name="InputString"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        private bool IsValidLength(string InputString, string MaxLength)
        {
            int iCompareWith = 0;
            if (!string.IsNullOrEmpty(MaxLength))
            {
                // MaxLength must parse as an integer, otherwise this throws.
                iCompareWith = int.Parse(MaxLength);
                // Example: MaxLength 3 accepts abc and rejects abcd. An empty MaxLength accepts
                // any length.
                if (InputString.Length > iCompareWith)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// To validate predefind options
        /// </summary>
        /// <param name="OptionValue"></param>
        /// <param name="xpTEOptions"></param>
        /// <returns></returns>
        private bool IsValidOption(string OptionValue, ref XPathNavigator xpTEOptions)
        {
            // Windows line breaks are normalized to "\n" before the exact comparison with
            // OPTIONVALUE.
            OptionValue = OptionValue.Replace("\r\n", "\n");
            // The caller's navigator is replaced by the matched TEXTELEMENTOPTION, or by null when
            // nothing matches.
            xpTEOptions = xpTEOptions.SelectSingleNode("TEXTELEMENTOPTION [OPTIONVALUE/text()=" + ALXmlUtil.GetXpathValueString(OptionValue) + "]");
            if (xpTEOptions != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds or removes a text element's HTMLVALUE from its DisplayType, DISPLAYVALUE and
        /// InvalidData. ValidateTextElement calls it last, once the flags are final.
        /// </summary>
        private void GenerateHTMLValueForTE(XmlNode TENode, XmlDocument ArtworkCollDocObj, string NavigateUrl, bool IsMultiline)
        {
            StringBuilder sbHTMLValue = null;
            string strDisplayType = null;
            string strDisplayValue = null;
            bool blnIsInvalidData = false;
            XmlElement XMLElementHTMLValue = null;

            strDisplayType = ((XmlElement)TENode).GetAttribute("DisplayType");
            // InvalidData holds "TRUE" or "FALSE", which bool.Parse accepts regardless of case.
            if (!string.IsNullOrEmpty(((XmlElement)TENode).GetAttribute("InvalidData")))
            {
                blnIsInvalidData = bool.Parse(((XmlElement)TENode).GetAttribute("InvalidData"));
            }

            // Only read-only elements get the HTML cell with the select link and status tick.
            // Editable ones lose any old HTMLVALUE so the grid shows a text box.
            if (string.Compare(strDisplayType, "Readonly", true) == 0)
            {
                sbHTMLValue = new StringBuilder(50);
                sbHTMLValue.Append("<table cellpadding='0' cellspacing='0' border='0' width='100%' height='100%'>");
                sbHTMLValue.Append("<tr style='width: 100%;'>");
                sbHTMLValue.Append("<td class='Text' style='vertical-align: middle; width: 75%;'>");
                strDisplayValue = TENode.SelectSingleNode("DISPLAYVALUE").InnerText;
                // The display text is shortened by GetElipseString before its special characters
                // are handled.
                sbHTMLValue.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(GetElipseString(strDisplayValue)));
                sbHTMLValue.Append("</td>");
                sbHTMLValue.Append("<td style='vertical-align: middle; width: 5px;'>&nbsp;</td>");
                sbHTMLValue.Append("<td align='center' style='vertical-align: middle; width: 12%;'>");
                // NavigateUrl goes into the href. Tenant and theme name form the image path, for
                // example /T1/App_Themes/Blue/images/Icon_select.gif.
                sbHTMLValue.AppendFormat("<a href=\"{0}\"><img border='0' src='/{1}/App_Themes/{2}/images/Icon_select.gif' alt=''/></a>", NavigateUrl, TenantName, ThemeName);
                sbHTMLValue.Append("</td>");
                sbHTMLValue.Append("<td align='center' style='vertical-align: middle; width: 13%;'>");
                // A grey tick marks invalid data and a normal tick marks valid data. An element
                // without InvalidData counts as valid.
                if (blnIsInvalidData)
                {
                    sbHTMLValue.AppendFormat("<img border='0' src='/{0}/App_Themes/{1}/images/tick_grey.gif' alt=''/>", TenantName, ThemeName);
                }
                else
                {
                    sbHTMLValue.AppendFormat("<img border='0' src='/{0}/App_Themes/{1}/images/tick.gif' alt=''/>", TenantName, ThemeName);
                }
                sbHTMLValue.Append("</td>");
                sbHTMLValue.Append("</tr>");
                sbHTMLValue.Append("</table>");

                XMLElementHTMLValue = (XmlElement)TENode.SelectSingleNode("HTMLVALUE");
                if (XMLElementHTMLValue == null)
                {
                    XMLElementHTMLValue = ArtworkCollDocObj.CreateElement("HTMLVALUE");
                    // HTMLVALUE is created once and reused on later passes.
                    TENode.AppendChild(XMLElementHTMLValue);
                }

                // The markup is encoded before being stored as element content.
                ALSpecialCharHandling.EncodeSpecialCharacters(ref sbHTMLValue);
                XMLElementHTMLValue.InnerXml = sbHTMLValue.ToString();
            }
            else
            {
                XMLElementHTMLValue = (XmlElement)TENode.SelectSingleNode("HTMLVALUE");
                if (XMLElementHTMLValue != null)
                {
                    // Removing HTMLVALUE leaves only ACTUALVALUE and DISPLAYVALUE for editable
                    // cells.
                    TENode.RemoveChild(XMLElementHTMLValue);
                }
            }
        }

        /// <summary>
        /// Same markup as the text element version, but built for every graphic element regardless
        /// of DisplayType.
        /// </summary>
        private void GenerateHTMLValueForGE(XmlNode GENode, XmlDocument ArtworkCollDocObj, string NavigateUrl)
        {
            StringBuilder sbHTMLValue = null;
            string strDisplayValue = null;
            bool blnIsInvalidData = false;
            XmlElement XMLElementHTMLValue = null;

            if (!string.IsNullOrEmpty(((XmlElement)GENode).GetAttribute("InvalidData")))
            {
                blnIsInvalidData = bool.Parse(((XmlElement)GENode).GetAttribute("InvalidData"));
            }

            sbHTMLValue = new StringBuilder(50);
            sbHTMLValue.Append("<table cellpadding='0' cellspacing='0' border='0' width='100%' height='100%' >");
            sbHTMLValue.Append("<tr style='width: 100%;'>");
            sbHTMLValue.Append("<td class='Text' style='vertical-align: middle; width: 75%;'>");
            // DISPLAYVALUE may be [Default], which is then shown as the cell text.
            strDisplayValue = GENode.SelectSingleNode("DISPLAYVALUE").InnerText;
            sbHTMLValue.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(GetElipseString(strDisplayValue)));
            sbHTMLValue.Append("</td>");
            sbHTMLValue.Append("<td style='vertical-align: middle; width: 5px;'>&nbsp;</td>");

            sbHTMLValue.Append("<td align='center' style='vertical-align: middle; width: 12%;'>");
            sbHTMLValue.AppendFormat("<a href=\"{0}\"><img border='0' src='/{1}/App_Themes/{2}/images/Icon_select.gif' alt=''/></a>", NavigateUrl, TenantName, ThemeName);
            sbHTMLValue.Append("</td>");
            sbHTMLValue.Append("<td align='center' style='vertical-align: middle; width: 13%;'>");
            if (blnIsInvalidData)
            {
                sbHTMLValue.AppendFormat("<img border='0' src='/{0}/App_Themes/{1}/images/tick_grey.gif' alt=''/>", TenantName, ThemeName);
            }
            else
            {
                sbHTMLValue.AppendFormat("<img border='0' src='/{0}/App_Themes/{1}/images/tick.gif' alt=''/>", TenantName, ThemeName);
            }
            sbHTMLValue.Append("</td>");
            sbHTMLValue.Append("</tr>");
            sbHTMLValue.Append("</table>");

            XMLElementHTMLValue = (XmlElement)GENode.SelectSingleNode("HTMLVALUE");
            if (XMLElementHTMLValue == null)
            {
                XMLElementHTMLValue = ArtworkCollDocObj.CreateElement("HTMLVALUE");
                GENode.AppendChild(XMLElementHTMLValue);
            }

            ALSpecialCharHandling.EncodeSpecialCharacters(ref sbHTMLValue);
            XMLElementHTMLValue.InnerXml = sbHTMLValue.ToString();
        }

        /// <summary>
        /// GenerateLookupAndFormatSheetForFormat method used to generate
        ///LookUp and Format Sheets for format
        /// </summary>
        /// <param name="ExcelWorkbookObj"></param>
        /// <param name="FormatNodes"></param>
        private void GenerateLookupAndFormatSheetForFormat(WorkbookClass ExcelWorkbookObj,
            XPathNodeIterator FormatNodes)
        {
            XPathNodeIterator nodeIteratorTE;
            XPathNodeIterator nodeIteratorElement;
            XPathNodeIterator nodeIteratorOption;
            XPathNavigator xpNavOption;
            string strLastColumnABC;
            string strDataType;
            // Lookup columns and rows restart for each format. The format sheet column is moved
            // past the fixed columns below.
            int iLkpCol = 1, iLkpRow = 2, iFormatCol = 1;
            Range rngLkp = null, rngStart = null, rngEnd = null;
            string strLkpName = null;
            StringBuilder sbLkpConditions = null;
            string strMinMaxRange = null;
            string optionColumn;
            string formatName;
            string formatDesc;
            Worksheet wSheetLkp = null;
            Worksheet wSheetFormat = null;
            Range rng;
            string formatValidationListName;
            string fieldName;
            string parentName;
            string strFieldEnd = null;
            string fieldEnd;
            string strValidationErrorMessage;
            string strMaxLength;
            string strMinValue;
            string strMaxValue;
            string strUnit;
            StringBuilder sbFormatRange = null;
            bool blnIsOptionConfigured;
            bool blnIsDataValdiationPresent;
            // Data validation covers rows 5 to 1004, so 1000 artwork rows per format sheet.
            int iFormatRowEnd = 1004;
            // Both builders are created once. sbFormatRange is cleared before each use;
            // sbLkpConditions is not.
            sbLkpConditions = new StringBuilder(100);
            sbFormatRange = new StringBuilder(40);
            while (FormatNodes.MoveNext())
            {
                // FORMATNAME and FORMATDESCRIPTION must exist on each FORMAT; they fill the merged
                // cells B2:C2.
                formatName = FormatNodes.Current.SelectSingleNode("FORMATNAME").Value;
                formatDesc = FormatNodes.Current.SelectSingleNode("FORMATDESCRIPTION").Value;
                // Only text elements that have at least one option need a lookup list. When none
                // exist, the Lookup sheet is not created for this format.
                nodeIteratorTE = FormatNodes.Current.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT[TEXTELEMENT_OPTION/TEXTELEMENTOPTION]");
                //Check the Options are there or not in the template
                //If options are there then and then go for "Lookup" sheet else ignore LookUp sheet generation
                if (nodeIteratorTE.Count > 0)
                {
                    // Example: FORMATID 7 gives the sheet name Lookup_7.
                    formatValidationListName = "Lookup_" + FormatNodes.Current.SelectSingleNode("FORMATID").Value;
                    // The lookup sheet is hidden but must stay in the workbook, because the list
                    // validations on the format sheet refer to its named ranges.
                    wSheetLkp = ExcelWorkbookObj.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing) as Worksheet;
                    // Sheets.Add with no position inserts the new sheet before the active sheet,
                    // so sheets are placed in front of those already there.
                    wSheetLkp.Columns.ColumnWidth = 30;
                    wSheetLkp.Columns.WrapText = true;
                    wSheetLkp.Name = formatValidationListName;
                    wSheetLkp.Visible = XlSheetVisibility.xlSheetHidden;
                    iLkpCol = 1;
                    iLkpRow = 2;
                    //Loop visiting each TE element in the format
                    while (nodeIteratorTE.MoveNext())
                    {
                        // Each text element gets its own column. Row 1 holds the field name and
                        // the options start at row 2.
                        iLkpRow = 2;
                        fieldName = "ALTE_" + nodeIteratorTE.Current.SelectSingleNode("TEXTELEMENTID").Value;
                        rngLkp = wSheetLkp.Cells[1, iLkpCol] as Range;
                        // Example: element 12 writes ALTE_12 in row 1 of its lookup column.
                        rngLkp.Value2 = fieldName;
                        rngStart = wSheetLkp.Cells[iLkpRow, iLkpCol] as Range;
                        // The default option is written first so that it heads the dropdown list.
                        // The non-default options follow in document order.
                        xpNavOption = nodeIteratorTE.Current.SelectSingleNode("TEXTELEMENT_OPTION/TEXTELEMENTOPTION[ISDEFAULTOPTION=1]");
                        if (xpNavOption != null)
                        {
                            rngLkp = wSheetLkp.Cells[iLkpRow, iLkpCol] as Range;
                            rngLkp.Value2 = xpNavOption.SelectSingleNode("OPTIONVALUE").Value;
                            iLkpRow++;
                        }
                        // ISDEFAULTOPTION=0 compares numerically, so 0 and 00 both match. Options
                        // with other flag values are not listed.
                        nodeIteratorOption = nodeIteratorTE.Current.Select("TEXTELEMENT_OPTION/TEXTELEMENTOPTION[ISDEFAULTOPTION=0]");
                        while (nodeIteratorOption.MoveNext())
                        {
                            rngLkp = wSheetLkp.Cells[iLkpRow, iLkpCol] as Range;
                            rngLkp.Value2 = nodeIteratorOption.Current.SelectSingleNode("OPTIONVALUE").Value;
                            iLkpRow++;
                        }
                        // rngLkp is the last cell written. If an element's option rows all had the
                        // default flag missing or set to a value other than 0 or 1, this would
                        // still be the header cell.
                        rngEnd = rngLkp;
                        // A workbook-level name equal to the field name (for example "ALTE_12")
                        // lets the format sheet use list validation "=ALTE_12".
                        ExcelWorkbookObj.Names.Add(fieldName, wSheetLkp.get_Range(rngStart, rngEnd), true, 3, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        // The " $;name;$ " markers let the later Contains check match a whole
                        // field name, so "ALTE_1" does not match inside "ALTE_12". The builder is
                        // not reset between formats, so it lists every lookup name added so far in
                        // the workbook.
                        sbLkpConditions.AppendFormat(" $;{0};$ ", fieldName);

                        iLkpCol++;
                    }
                    // strLkpName keeps its last value when a later format has no options, so it
                    // still lists the earlier names.
                    strLkpName = sbLkpConditions.ToString();
                }

                iFormatCol = 1;
                // The sheet must be named "Format_<id>" because the import and ValidateFormatExcel
                // derive the format ID from this name.
                formatValidationListName = "Format_" + FormatNodes.Current.SelectSingleNode("FORMATID").Value;
                // Like the lookup sheet, the format sheet is inserted before the active sheet.
                wSheetFormat = ExcelWorkbookObj.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing) as Worksheet;
                wSheetFormat.Name = formatValidationListName;
                wSheetFormat.Columns.WrapText = true;
                wSheetFormat.Cells.VerticalAlignment = XlVAlign.xlVAlignTop;
                // A1:C1 is merged for the notice, and B2:C2 below for the format name and
                // description.
                rng = wSheetFormat.get_Range(wSheetFormat.Cells[1, 1], wSheetFormat.Cells[1, 3]);
                rng.Merge(true);

                rng.Value2 = "IMPORTANT: 1)Please do not delete or modify the columns in this excel sheet.\n" +
                                    "                           2) Add your artwork information  below each column heading.";
                rng.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Red);
                rng.Font.Bold = true;
                rng.Cells.RowHeight = 30;

                rng = wSheetFormat.Cells[2, 1] as Range;
                rng.Value2 = "Format Name: \n\nDescription: ";
                rng.Font.Bold = true;

                rng = wSheetFormat.get_Range(wSheetFormat.Cells[2, 2], wSheetFormat.Cells[2, 3]);
                rng.Merge(true);
                rng.Value2 = string.Concat(formatName, "\n\n", formatDesc);

                rng = wSheetFormat.get_Range(wSheetFormat.Cells[2, 1], wSheetFormat.Cells[2, 3]);
                rng.EntireColumn.AutoFit();

                rng = wSheetFormat.get_Range(wSheetFormat.Cells[4, 1], wSheetFormat.Cells[4, 2]);
                // Row 4 holds the machine field names that the importer uses as column headers. It
                // is hidden so that users only see the display names in row 3.
                rng.EntireRow.Hidden = true;

                rng = wSheetFormat.Cells[3, 1] as Range;
                rng.EntireRow.Font.Bold = true;
                // Row 3 holds the headings users see, row 4 the hidden machine names the importer
                // reads, and data starts at row 5.
                rng.Value2 = "Artwork Name";
                rng.ColumnWidth = 20;

                rng = wSheetFormat.Cells[4, 1] as Range;
                rng.Value2 = "ARTWORKNAME";

                rng = wSheetFormat.Cells[3, 2] as Range;
                rng.Value2 = "Description";
                rng.ColumnWidth = 30;

                rng = wSheetFormat.Cells[4, 2] as Range;
                rng.Value2 = "ARTWORKDESCRIPTION";

                // ALLOWRESIZING must exist on every FORMAT, because it is read without a null
                // check.
                strMinMaxRange = FormatNodes.Current.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/ALLOWRESIZING").Value;
                // When resizing is allowed, WIDTH and HEIGHT take columns C and D, and element
                // columns start at E. Otherwise they start at C.
                if (strMinMaxRange == "1")
                {
                    strUnit = GetShortUnitName(FormatNodes.Current.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/FORMATDIMENSIONUNIT").Value);
                    strMinValue = FormatNodes.Current.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MINFORMATWIDTH").Value;
                    strMaxValue = FormatNodes.Current.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MAXFORMATWIDTH").Value;
                    sbFormatRange.Remove(0, sbFormatRange.Length);

                    // Example: 10, 50 and Inches give Width, a line break, then (10 In. - 50 In.).
                    // An unknown unit leaves the unit text empty.
                    sbFormatRange.AppendFormat("Width\n({0} {1}. - {2} {1}.)", strMinValue, strUnit, strMaxValue);

                    rng = wSheetFormat.Cells[3, 3] as Range;
                    // For that example the text has 23 characters, so the column width becomes 16.
                    rng.ColumnWidth = sbFormatRange.Length - 7;
                    rng.Value2 = sbFormatRange.ToString();

                    rng = wSheetFormat.Cells[4, 3] as Range;
                    rng.Value2 = "WIDTH";

                    rngStart = wSheetFormat.Cells[5, 3] as Range;
                    rngEnd = wSheetFormat.Cells[iFormatRowEnd, 3] as Range;
                    rng = wSheetFormat.get_Range(rngStart, rngEnd);
                    // Column 3 gives C, so the formula refers to C5.
                    strLastColumnABC = GetStandardExcelColumnName(rngStart.Column);
                    // This builds a relative reference such as "C5". When applied to C5:C1004,
                    // Excel shifts it for each row.
                    strLastColumnABC = strLastColumnABC + rngStart.Row;

                    // $NESTEDCONDITION$ is a slot that later conditions fill in from the inside.
                    // For min 10 and max 50 in column C the result is =IF(ISNUMBER(C5),AND(C5 >=
                    // 10,C5 <= 50),0).
                    formatValidationListName = "=IF(ISNUMBER($COL$),$NESTEDCONDITION$,0)";
                    fieldEnd = "AND($COL$ >= " + strMinValue + ",$COL$ <= " + strMaxValue + ")";
                    formatValidationListName = formatValidationListName.Replace("$NESTEDCONDITION$", fieldEnd);
                    formatValidationListName = formatValidationListName.Replace("$COL$", strLastColumnABC);
                    // A failed Validation.Add is ignored, so an odd bound value leaves the column
                    // without validation instead of aborting the workbook.
                    try
                    {
                        rng.Validation.Add(XlDVType.xlValidateCustom, XlDVAlertStyle.xlValidAlertStop, Type.Missing, formatValidationListName, Type.Missing);
                    }
                    catch (Exception)
                    {
                    }
                    // The error text lists the same conditions that the formula checks.
                    strMinMaxRange = "Verify whether following condition(s) are statisfied\n" +
                                                   ":- Value is Numeric." + "\n" +
                                                   ":- Value is between " + strMinValue + " and " +
                                                   strMaxValue + ".\n";
                    rng.Validation.ErrorMessage = strMinMaxRange;
                    rng.Validation.ErrorTitle = "Validation Failed";

                    strMinValue = FormatNodes.Current.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MINFORMATHEIGHT").Value;
                    strMaxValue = FormatNodes.Current.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MAXFORMATHEIGHT").Value;
                    sbFormatRange.Remove(0, sbFormatRange.Length);
                    sbFormatRange.AppendFormat("Height\n({0} {1}. - {2} {1}.)", strMinValue, strUnit, strMaxValue);

                    rng = wSheetFormat.Cells[3, 4] as Range;
                    // Height subtracts 8 because Height is one letter longer than Width, which
                    // gives the same width of 16 for the same bounds.
                    rng.ColumnWidth = sbFormatRange.Length - 8;
                    rng.Value2 = sbFormatRange.ToString();

                    rng = wSheetFormat.Cells[4, 4] as Range;
                    rng.Value2 = "HEIGHT";

                    rngStart = wSheetFormat.Cells[5, 4] as Range;
                    rngEnd = wSheetFormat.Cells[iFormatRowEnd, 4] as Range;
                    rng = wSheetFormat.get_Range(rngStart, rngEnd);
                    strLastColumnABC = GetStandardExcelColumnName(rngStart.Column);
                    strLastColumnABC = strLastColumnABC + rngStart.Row;

                    formatValidationListName = "=IF(ISNUMBER($COL$),$NESTEDCONDITION$,0)";
                    fieldEnd = "AND($COL$ >= " + strMinValue + ",$COL$ <= " + strMaxValue + ")";
                    formatValidationListName = formatValidationListName.Replace("$NESTEDCONDITION$", fieldEnd);
                    formatValidationListName = formatValidationListName.Replace("$COL$", strLastColumnABC);
                    try
                    {
                        rng.Validation.Add(XlDVType.xlValidateCustom, XlDVAlertStyle.xlValidAlertStop, Type.Missing, formatValidationListName, Type.Missing);
                    }
                    catch (Exception)
                    {
                    }
                    strMinMaxRange = "Verify whether following condition(s) are statisfied\n" +
                    ":- Value is Numeric." + "\n" +
                    ":- Value is between " + strMinValue + " and " +
                    strMaxValue + ".\n";

                    rng.Validation.ErrorMessage = strMinMaxRange;
                    rng.Validation.ErrorTitle = "Validation Failed";

                    // Element columns start at E when WIDTH and HEIGHT are present.
                    iFormatCol = 5;
                }
                else
                {
                    iFormatCol = 3;
                }
                // The * after the relationship names returns TEXTELEMENT and GRAPHICELEMENT nodes
                // together.
                nodeIteratorTE = FormatNodes.Current.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/*[name()='ELEMENTGROUP_TEXTELEMENT' or name()='ELEMENTGROUP_GRAPHICELEMENT']/*");
                //Loop visiting TE and GE's
                while (nodeIteratorTE.MoveNext())
                {
                    //Check whether test element is having options or not
                    strFieldEnd = nodeIteratorTE.Current.Name;
                    // The iterator returns text and graphic elements together in document order,
                    // so column order follows the template structure.
                    if (strFieldEnd.ToUpper() == "TEXTELEMENT")
                    {
                        // Skip the text element node which has neither option element nor editable flag.
                        if (nodeIteratorTE.Current.SelectSingleNode("TEXTELEMENT_OPTION/TEXTELEMENTOPTION") == null
                            && nodeIteratorTE.Current.SelectSingleNode("EDITABLE[text()='1']") == null)
                        {
                            // A skipped text element takes no column, so columns stay contiguous.
                            continue;
                        }
                        blnIsDataValdiationPresent = false;

                        // TEXTELEMENTNAME becomes the row 3 heading and ALTE_<id> the hidden row 4
                        // name.
                        fieldName = nodeIteratorTE.Current.SelectSingleNode("TEXTELEMENTNAME").Value;
                        optionColumn = "ALTE_" + nodeIteratorTE.Current.SelectSingleNode("TEXTELEMENTID").Value;

                        //setting column width to 30 and header to the Text Element Name
                        rng = wSheetFormat.Cells[3, iFormatCol] as Range;
                        rng.ColumnWidth = 30;
                        rng.Value2 = fieldName;

                        //setting the TEXT element id as the column header name
                        rng = wSheetFormat.Cells[4, iFormatCol] as Range;
                        rng.Value2 = optionColumn;

                        rngStart = wSheetFormat.Cells[5, iFormatCol] as Range;
                        rngEnd = wSheetFormat.Cells[iFormatRowEnd, iFormatCol] as Range;
                        rng = wSheetFormat.get_Range(rngStart, rngEnd);
                        // Example: column 5 gives E, so formulas refer to E5 and Excel shifts them
                        // down the range.
                        strLastColumnABC = GetStandardExcelColumnName(rngStart.Column);
                        strLastColumnABC = strLastColumnABC + rngStart.Row;

                        strValidationErrorMessage = "Verify whether following condition(s) are statisfied\n";
                        //fetching the options from the format
                        if (!string.IsNullOrEmpty(strLkpName) && strLkpName.Contains(" $;" + optionColumn + ";$ "))
                        {
                            // Text elements with options get a list validation from the workbook
                            // name made on the lookup sheet, and typed rules are not added for
                            // them.
                            blnIsDataValdiationPresent = true;
                            // Editable elements that have options keep the dropdown but turn off
                            // the error alert, so free text can still be typed.
                            blnIsOptionConfigured = nodeIteratorTE.Current.SelectSingleNode("EDITABLE").Value == "1";
                            // Example: element 12 uses the list source =ALTE_12.
                            rng.Validation.Add(XlDVType.xlValidateList, XlDVAlertStyle.xlValidAlertStop, XlFormatConditionOperator.xlEqual, "=" + optionColumn, Type.Missing);
                            strValidationErrorMessage = strValidationErrorMessage + ":- Value should be selected from lookup and should not be modified.";
                            if (blnIsOptionConfigured == true)
                            {
                                // With the error alert off, Excel still offers the list but
                                // accepts other typed text.
                                rng.Validation.ShowError = false;
                            }
                        }
                        else
                        {
                            // Without options, the formula starts from a datatype wrapper whose
                            // $NESTEDCONDITION$ slot the validators fill in.
                            formatValidationListName = string.Empty;
                            strDataType = nodeIteratorTE.Current.SelectSingleNode("DATATYPE").Value;
                            if (strDataType.ToUpper() == "INTEGER")
                            {
                                blnIsDataValdiationPresent = true;
                                // Integers must be numeric and equal to their own ROUNDUP. Example
                                // for column E with max length 10:
                                // =IF(ISNUMBER(E5),IF(E5=ROUNDUP(E5,0),IF(LEN(E5)<= 10,1,0),0),0).
                                formatValidationListName = "=IF(ISNUMBER($COL$),IF($COL$=ROUNDUP($COL$,0),$NESTEDCONDITION$,0),0)";
                                strValidationErrorMessage = strValidationErrorMessage + ":- Numeric data without floating point." + "\n";
                            }
                            else if (strDataType.ToUpper() == "FLOAT")
                            {
                                blnIsDataValdiationPresent = true;
                                formatValidationListName = "=IF(ISNUMBER($COL$),$NESTEDCONDITION$,0)";
                                strValidationErrorMessage = strValidationErrorMessage + ":- Value is Numeric." + "\n";
                            }
                            else
                            {
                                // IF(1,...) keeps the same nesting shape for string data, so
                                // length or range rules can still be inserted.
                                formatValidationListName = "=IF(1,$NESTEDCONDITION$,0)";
                            }

                            nodeIteratorElement = nodeIteratorTE.Current.Select("FIELDNODE/Field/Validators/Validator");
                            while (nodeIteratorElement.MoveNext())
                            {
                                parentName = nodeIteratorElement.Current.GetAttribute("Type", "");
                                switch (parentName.ToUpper())
                                {
                                    case "LENGTH":
                                        blnIsDataValdiationPresent = true;
                                        strMaxLength = nodeIteratorElement.Current.GetAttribute("MaxLength", "");
                                        // Example: MaxLength 40 turns $NESTEDCONDITION$ into
                                        // IF(LEN($COL$)<= 40,$NESTEDCONDITION$,0).
                                        fieldEnd = "IF(LEN($COL$)<= " + strMaxLength + ",$NESTEDCONDITION$,0)";
                                        // Each validator replaces the slot with its own test plus
                                        // a new slot. Validators therefore nest in the order they
                                        // appear.
                                        formatValidationListName = formatValidationListName.Replace("$NESTEDCONDITION$", fieldEnd);


                                        strValidationErrorMessage = strValidationErrorMessage + ":- Length should not exceed beyond " + strMaxLength + " characters.\n";
                                        break;
                                    case "RANGE":
                                        {
                                            blnIsDataValdiationPresent = true;
                                            strMinValue = nodeIteratorElement.Current.GetAttribute("MinValue", "");
                                            strMaxValue = nodeIteratorElement.Current.GetAttribute("MaxValue", "");
                                            // A range test has no slot of its own, so a validator
                                            // after it finds no $NESTEDCONDITION$ and adds nothing
                                            // to the formula, though its message is still added.
                                            fieldEnd = "AND($COL$ >= " + strMinValue + ",$COL$ <= " + strMaxValue + ")";
                                            formatValidationListName = formatValidationListName.Replace("$NESTEDCONDITION$", fieldEnd);
                                            strValidationErrorMessage = strValidationErrorMessage + ":- Value is between " + strMinValue + " and " + strMaxValue + ".\n";
                                            break;
                                        }
                                }
                            }
                            if (blnIsDataValdiationPresent)
                            {
                                // The innermost slot becomes 1, which is the pass value once every
                                // enclosing test holds.
                                formatValidationListName = formatValidationListName.Replace("$NESTEDCONDITION$", "1");
                                formatValidationListName = formatValidationListName.Replace("$COL$", strLastColumnABC);
                                try
                                {
                                    // The nested IFs return 0 at the first failed test and 1 when
                                    // all tests hold; Excel accepts the cell on the true result.
                                    rng.Validation.Add(XlDVType.xlValidateCustom, XlDVAlertStyle.xlValidAlertStop, Type.Missing, formatValidationListName, Type.Missing);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        if (blnIsDataValdiationPresent)
                        {
                            // Messages are only set when some rule exists, so a plain text column
                            // without validators gets neither validation nor message.
                            rng.Validation.ErrorMessage = strValidationErrorMessage;
                            rng.Validation.ErrorTitle = "Validation Failed";
                        }
                    }// To handle Text Element.
                    else
                    {
                        fieldName = nodeIteratorTE.Current.SelectSingleNode("GRAPHICELEMENTNAME").Value;
                        // Graphic element columns write ALGE_<id> in row 4, the name that
                        // ValidateArtworkCollectionXML looks up.
                        optionColumn = "ALGE_" + nodeIteratorTE.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                        //setting column width to 20 and header to the Graphic Element Name
                        rng = wSheetFormat.Cells[3, iFormatCol] as Range;
                        rng.ColumnWidth = 20;
                        rng.Value2 = fieldName;


                        //setting the GRAPHIC element id as the column header name
                        rng = wSheetFormat.Cells[4, iFormatCol] as Range;
                        rng.Value2 = optionColumn;
                    }
                    // Graphic elements always get a header-only column without validation, so the
                    // graphic columns still show up in the import.
                    iFormatCol++;
                }
            }
        }

        /// <summary>
        /// GetStandardExcelColumnName method used to get column name of the Excel for the given column numbe
        /// </summary>
        /// <param name="columnNumberOneBased"></param>
        /// <returns></returns>
        private static string GetStandardExcelColumnName(int columnNumberOneBased)
        {
            // Converts a 1-based column number to Excel letters in base 26 with no zero digit.
            // Examples: 1 gives "A", 26 gives "Z", 28 gives "AB" because (28-1)/26 = 1 gives "A"
            // and (28-1)%26+1 = 2 gives "B".
            int baseValue = Convert.ToInt32('A') - 1;
            string columnName = "";

            // Prefix letters only exist past column 26. The recursive call takes the quotient of
            // the zero-based number.
            if (columnNumberOneBased > 26)
                columnName = GetStandardExcelColumnName((columnNumberOneBased - 1) / 26);

            // Example: 703 gives 702 / 26 = 27, which recurses to AA. Then 702 % 26 + 1 = 1 adds
            // A, giving AAA.
            return columnName + Convert.ToChar(baseValue + ((columnNumberOneBased - 1) % 26) + 1);
        }

        /// <summary>
        /// GetElipseString method used to get partial string from the given string by using ...
        /// </summary>
        /// <param name="InputString"></param>
        /// <returns></returns>
        private string GetElipseString(string InputString)
        {
            // Null or empty input returns an empty string.
            string strReturnString = string.Empty;

            if (!string.IsNullOrEmpty(InputString))
            {
                // Display text is cut to the first line, then to 20 characters plus "...".
                // Example: "Line one\nLine two and more" becomes "Line one..."; a 25-character
                // single line becomes its first 20 characters plus "...".
                if (InputString.Length > 20)
                {
                    if (InputString.IndexOf('\n') != -1)
                    {
                        InputString = InputString.Substring(0, InputString.IndexOf('\n'));
                    }
                    if (InputString.Length > 20)
                    {
                        strReturnString = InputString.Substring(0, 20) + "...";
                    }
                    else
                    {
                        strReturnString = InputString + "...";
                    }
                }
                else
                {
                    strReturnString = InputString;
                }
            }
            return strReturnString;
        }

        private string GetRangeStringForHeightWidth(string RangeFor, XPathNavigator xp_FormatInfoNav,
            out string MinValue, out string MaxValue)
        {
            StringBuilder strbldrRange = null;
            string strFormatSetting = null;
            string strFormatLocale = null;
            Welbeza.CustomControls.HelperClasses.Formats objFormates = null;
            System.Globalization.CultureInfo ObjCultureInfo = null;

            strbldrRange = new StringBuilder(40);
            // GetFormatDetails returns the tenant's format settings and fills strFormatLocale
            // through ref.
            strFormatSetting = ALCommon.GetFormatDetails(TenantName, ref strFormatLocale);
            objFormates = new Welbeza.CustomControls.HelperClasses.Formats(strFormatSetting);
            // Bounds are formatted with the tenant's locale, so decimal separators match the
            // grid's float input.
            ObjCultureInfo = new System.Globalization.CultureInfo(strFormatLocale);
            // Only height, in any case, selects the height bounds. Any other value reads the width
            // bounds.
            if (string.Compare(RangeFor, "height", true) == 0)
            {
                MinValue = objFormates.FormatFloatField(xp_FormatInfoNav.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MINFORMATHEIGHT").Value, ObjCultureInfo);
                MaxValue = objFormates.FormatFloatField(xp_FormatInfoNav.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MAXFORMATHEIGHT").Value, ObjCultureInfo);
                // The "<br/>" is written already escaped because the result is placed inside an
                // XML attribute. Example: 10 to 50 inches gives "&lt;br/&gt;(10 In. - 50 In.)".
                strbldrRange.AppendFormat("&lt;br/&gt;({0} {2}. - {1} {2}.)", MinValue, MaxValue, GetShortUnitName(xp_FormatInfoNav.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/FORMATDIMENSIONUNIT").InnerXml));
            }
            else
            {
                MinValue = objFormates.FormatFloatField(xp_FormatInfoNav.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MINFORMATWIDTH").Value, ObjCultureInfo);
                MaxValue = objFormates.FormatFloatField(xp_FormatInfoNav.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/MAXFORMATWIDTH").Value, ObjCultureInfo);
                strbldrRange.AppendFormat("&lt;br/&gt;({0} {2}. - {1} {2}.)", MinValue, MaxValue, GetShortUnitName(xp_FormatInfoNav.SelectSingleNode("FORMAT_FORMATINFO/FORMATINFO/FORMATDIMENSIONUNIT").InnerXml));
            }
            return strbldrRange.ToString();
        }

        private string GetShortUnitName(string Unit)
        {
            // Unknown or empty units give null, which formats as an empty unit text.
            if (string.IsNullOrEmpty(Unit))
            {
                return null;
            }
            // Example: Inches, inches and INCHES all give In; MM gives mm.
            switch (Unit.ToUpper())
            {
                case "INCHES":
                    return "In";

                case "MM":
                    return "mm";
                case "CM":
                    return "cm";

                case "POINTS":
                    return "Pts";
            }
            return null;
        }

        private void GetActualUIType(string UIType, string FieldSelectionType, out string ActualUIType)
        {
            // Multiple selection turns single-choice controls into checkboxes. Single selection
            // turns multi-choice controls into a dropdown. Without a selection type, the
            // configured UI type is kept.
            if (!string.IsNullOrEmpty(FieldSelectionType))
            {
                // Only Multiple, in any case, counts as multiple selection; any other non-empty
                // value counts as single. Example: RADIOBUTTON with Multiple becomes CHECKBOX, and
                // MULTISELECT with Single becomes DROPDOWNLIST.
                if (string.Compare(FieldSelectionType, "Multiple", true) == 0)
                {
                    switch (UIType.ToUpper())
                    {
                        case "DROPDOWNLIST":
                        case "RADIOBUTTON":
                            ActualUIType = "CHECKBOX";
                            break;
                        default:
                            ActualUIType = UIType;
                            break;
                    }
                }
                else
                {
                    switch (UIType.ToUpper())
                    {
                        case "CHECKBOX":
                        case "MULTISELECT":
                            ActualUIType = "DROPDOWNLIST";
                            break;
                        default:
                            ActualUIType = UIType;
                            break;
                    }
                }
            }
            else
            {
                ActualUIType = UIType;
            }
        }

        /// <summary>
        /// Maps a datatype name to a search operator. Numeric and boolean types give EQUALTO, text
        /// types give LIKE, and anything else gives an empty string. The match is case-sensitive.
        /// </summary>
        private string getoperator(string DataType)
        {
            string strOperator = "";
            switch (DataType)
            {
                case "INTEGER":
                case "BOOLEAN":
                case "DESCIMAL":
                case "DECIMAL":
                case "FLOAT":
                    strOperator = "EQUALTO";
                    break;
                case "TEXT":
                case "TEXTAREA":
                case "EDITBOX":
                case "STRING":
                    strOperator = "LIKE";
                    break;
            }
            return strOperator;
        }

        private void RestructureTaxonomyInputXML(ref string TaxonomyInputXML)
        {
            string strSolutionConfigXMLPath = null;
            XPathDocument XpDoc;
            XPathNavigator XpNavRoot;
            XPathNavigator xpMultiValueFieldConfig;
            XPathNodeIterator ObjectIterator;
            XPathNodeIterator FieldIterator;
            string strObjectName;
            string strFieldName;
            string strFieldValue;
            Welbeza.ALCommon objCommon;
            XmlDocument XMLObjDocObj = null;
            XmlNode xmlFieldNode;

            objCommon = new Welbeza.ALCommon();

            // The solution configuration file must exist, because XPathDocument throws otherwise.
            // This runs before the taxonomy file is written.
            strSolutionConfigXMLPath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, SolutionName + "_Configuration");
            XpDoc = new XPathDocument(strSolutionConfigXMLPath);
            XpNavRoot = XpDoc.CreateNavigator();

            xpMultiValueFieldConfig = XpNavRoot.SelectSingleNode("CONFIGURATION/MULTIVALUEDFIELD_CONFIGURATION");

            // Runs only when the solution configuration lists multi-valued fields. Otherwise the
            // XML is returned untouched.
            if (xpMultiValueFieldConfig != null && !string.IsNullOrEmpty(TaxonomyInputXML))
            {
                XMLObjDocObj = new XmlDocument();
                XMLObjDocObj.LoadXml(TaxonomyInputXML);

                ObjectIterator = xpMultiValueFieldConfig.Select("OBJECT");
                while (ObjectIterator.MoveNext())
                {
                    strObjectName = ObjectIterator.Current.GetAttribute("Name", "");
                    if (!string.IsNullOrEmpty(strObjectName))
                    {
                        XmlNode objNode = null;
                        // //name takes the first element of that name anywhere, so only one object
                        // instance per configured name is restructured.
                        objNode = XMLObjDocObj.SelectSingleNode("//" + strObjectName);

                        if (objNode != null)
                        {
                            FieldIterator = ObjectIterator.Current.Select("FIELD");
                            while (FieldIterator.MoveNext())
                            {
                                strFieldName = FieldIterator.Current.InnerXml;
                                if (!string.IsNullOrEmpty(strFieldName))
                                {
                                    // The FIELD text is used as an XPath relative to the object
                                    // element.
                                    xmlFieldNode = objNode.SelectSingleNode(strFieldName);
                                    if (xmlFieldNode != null)
                                    {
                                        strFieldValue = xmlFieldNode.InnerText;

                                        string[] splittedValues = null;

                                        // Break the given string on the '$AL$' delimiter seperator
                                        objCommon.ConvertSeparatorToDelimiterSeparator(strFieldValue, cStr_MultiselectDelimiter, ref strFieldValue, ref splittedValues, true, TenantName);

                                        if (splittedValues != null)
                                        {
                                            // Numbering follows each value's position in the
                                            // split, so "A$AL$$AL$B" gives FIELD_1 and FIELD_3
                                            // with no FIELD_2.
                                            for (int iArrCount = 0; iArrCount < splittedValues.Length; iArrCount++)
                                            {
                                                if (!string.IsNullOrEmpty(splittedValues[iArrCount]))
                                                {
                                                    XmlNode xmlNodeTemp = null;
                                                    // Example: COLOR holding Red$AL$Blue gives COLOR_1
                                                    // Red and COLOR_2 Blue, appended to the object after
                                                    // the original COLOR element, which stays.
                                                    xmlNodeTemp = XMLObjDocObj.CreateElement(strFieldName + "_" + Convert.ToString(iArrCount + 1));
                                                    xmlNodeTemp.InnerXml = ALSpecialCharHandling.TrimAndReplaceSpecialChars(splittedValues[iArrCount]);
                                                    objNode.AppendChild(xmlNodeTemp);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A value that was not split is still copied to
                                            // FIELD_1, so filter XPaths can always address the _1
                                            // form.
                                            XmlNode xmlNodeTemp = null;
                                            xmlNodeTemp = XMLObjDocObj.CreateElement(strFieldName + "_1");
                                            xmlNodeTemp.InnerXml = ALSpecialCharHandling.TrimAndReplaceSpecialChars(strFieldValue);
                                            objNode.AppendChild(xmlNodeTemp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The restructured document replaces the caller's string. Without the
                // configuration section, the string is returned as it was.
                TaxonomyInputXML = XMLObjDocObj.InnerXml;
            }
        }
        #endregion Private Methods
        #endregion AP Creation
        #endregion

        #region Enums
        /// <summary>
        /// Tells IsValidArtworkCollectionXML whether its string argument is a file path or XML
        /// text.
        /// </summary>
        public enum InputType
        {
            /// <summary>
            /// The string is a file path to load.
            /// </summary>
            XMLPath,
            /// <summary>
            /// The string is the XML itself.
            /// </summary>
            InnerXML
        }
        #endregion Enums

        #endregion "Public Methods"
    }
}
