/*
 * Finds the metadata processor that handles a file by matching the file against a tenant's list of
 * file formats. The format list is fetched through a search web service request on a cache miss
 * and stored as an XPathDocument, so later calls read the cached copy. A BinHex wrapper then
 * inspects the file. BinHex files are matched on Mac creator and type, and other files on their
 * extension, with both comparisons ignoring case. A found, non-empty processor name is written to
 * the ref parameter, and the return value only carries a failure code when the format list cannot
 * be read.
 */
using System;
using System.Xml.XPath;
using System.Text;
using System.Security.Cryptography;
using System.Messaging;

namespace Welbeza
{
    //******************************************************************
    // This class finds the XMP metadata processor for a file.
    //******************************************************************
    public class XMPHelper
    {
        #region "Private Attributes"
        private ulong UserID;
        private ulong SessionID;
        private string TenantName;
        private string Language;
        /// <summary>
        /// The search proxy is created by SetUpSearchObj only on a cache miss, so it stays null
        /// while the format list is cached.
        /// </summary>
        private Welbeza.WebServices.ALSearchWS.Search SearchObj;
        #endregion
        #region "Constructor"
        /// <summary>
        /// The parameter order is session, user, language, tenant, which differs from
        /// SendNotification's session, user, tenant, language.
        /// </summary>
        public XMPHelper(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            this.SessionID =  SessionID;
            this.UserID = UserID;
            this.Language = Language;
            this.TenantName = TenantName;
        }
        #endregion

        #region "Main Method"
        /// <summary>
        /// This method returns XMP Processor for the file
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="XMPProcessor"></param>
        /// <returns></returns>
        public string GetXMPProcessor(string FilePath, ref string XMPProcessor)
        {
            XPathNavigator xpathNavigator = null;
            string strCacheKey = null;
            XPathDocument fileFormatXMLDoc = null;
            BINHEXTRACTLib.BinHeXtractWrapperClass objBinHeXtract = null;
            bool isBinHex = false;
            string type = null;
            string creator = null;
            string fileExtn = null;
            string creatorSeg = null;
            string typeSeg = null;
            StringBuilder fileFormatXPath = null;
            string strSearchXML = null;
            StringBuilder strFileFormat = null;
            string error = null;
            fileFormatXPath = new StringBuilder(30);
            // The key is per tenant, so tenant "T1" uses "T1_FILEFORMATCOLLECTIONXMLDOC" and
            // tenants never share a format list.
            strCacheKey = TenantName + "_FILEFORMATCOLLECTIONXMLDOC";
            #region "Get the File Format Collection from Cache"
            if (CacheManager.IsCached(strCacheKey))
            {
                fileFormatXMLDoc = (XPathDocument)CacheManager.GetCacheItem(strCacheKey);
            }
            else
            {
                SetUpSearchObj();
                strFileFormat = new StringBuilder(256);
                // The query has no filter and asks for each FILEFORMAT entity's ID, Mac creator,
                // Mac type, extension and metadata processor; the session values are inserted as
                // XML attributes.
                strFileFormat.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>FILEFORMAT</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}' SessionID='{3}'/>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>FILEFORMATID</FIELDNAME>
                                                        <ALIAS>FILEFORMATID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>MACCREATOR</FIELDNAME>
                                                        <ALIAS>MACCREATOR</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>MACTYPE</FIELDNAME>
                                                        <ALIAS>MACTYPE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>FILEEXTENSION</FIELDNAME>
                                                        <ALIAS>FILEEXTENSION</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>METADATAPROCESSOR</FIELDNAME>
                                                        <ALIAS>METADATAPROCESSOR</ALIAS>
                                                    </EXPRESSION>
                                                 </SELECTLIST>
                                            </TARGETENTITY>
                				         </SEARCH>", Language, UserID, TenantName, SessionID);

                strSearchXML = null;
                // GetHierarchialData fills strSearchXML and returns a non-null error string on
                // failure; nothing is cached then, so the next call repeats the search.
                error = SearchObj.GetHierarchialData(strFileFormat.ToString(), ref strSearchXML);
                if (error != null)
                {
                    return "XMPHELPER_FILEFORMATREADFAILED";
                }
                // Only a successful result is parsed and cached; the XPath expressions below
                // expect a FILEFORMATCOLLECTION root with FILEFORMAT children.
                fileFormatXMLDoc = new XPathDocument(new System.IO.StringReader(strSearchXML));
                CacheManager.AddCacheItem(strCacheKey, fileFormatXMLDoc);
            }
            #endregion//Get File Format Coll. from Cache
            #region "Get Type & Creator"
            // GetMacTypeAndCreator must run before IsBinHex, Type and Creator are read, because it
            // is the call that reads the file at FilePath.
            objBinHeXtract = new BINHEXTRACTLib.BinHeXtractWrapperClass();
            objBinHeXtract.GetMacTypeAndCreator(FilePath);
            isBinHex = Convert.ToBoolean(objBinHeXtract.IsBinHex);
            if (isBinHex)
            {
                type = objBinHeXtract.Type.Trim();
                creator = objBinHeXtract.Creator.Trim();
            }
            else if (FilePath.Contains("."))
            {
                //we're interested in extension hence the below code
                fileExtn = FilePath.Remove(0, FilePath.LastIndexOf('.') + 1);
            }
            else
            {
                // The file is neither BinHex nor has a dot in its path, so there is no key to
                // match on and XMPProcessor is left unchanged.
                return null;
            }
            #endregion//Get Type& Creator
            // Both segments end in "=" so that a quoted lowercased value can be appended;
            // creatorSeg is also used for the type comparison.
            creatorSeg = "translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";
            typeSeg = "FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";
            if (!isBinHex)
            {
                // For "C:\img\Photo.JPG" the extension is "JPG", which gives
                // FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), ...)='jpg']];
                // translate lowercases only ASCII A-Z in the stored values.
                fileFormatXPath.AppendFormat("{0}'{1}']]", typeSeg, fileExtn.ToLower());
                if ((xpathNavigator = fileFormatXMLDoc.CreateNavigator().SelectSingleNode(fileFormatXPath.ToString())) != null)
                {
                    // Only the first matching format is used, and XMPProcessor keeps its incoming
                    // value if that format has no METADATAPROCESSOR or an empty one.
                    xpathNavigator = xpathNavigator.SelectSingleNode("METADATAPROCESSOR");
                    if (xpathNavigator != null && !string.IsNullOrEmpty(xpathNavigator.Value))
                    {
                        XMPProcessor = xpathNavigator.Value;
                    }
                }
                else
                {
                    // No format lists this extension, so the ref value is left untouched.
                    return null;
                }
            }
            else
            {
                // Empties the builder so the creator/type expression starts from nothing.
                fileFormatXPath.Remove(0, fileFormatXPath.Length);
                // Creator and type must both match; creator "8BIM" and type "TIFF" become
                // MACCREATOR[...='8bim'] and MACTYPE[...='tiff'].
                fileFormatXPath.AppendFormat("FILEFORMATCOLLECTION/FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", 
                    creatorSeg, creator.ToLower(), type.ToLower());
                if ((xpathNavigator = fileFormatXMLDoc.CreateNavigator().SelectSingleNode(fileFormatXPath.ToString())) != null)
                {
                    xpathNavigator = xpathNavigator.SelectSingleNode("METADATAPROCESSOR");
                    if (xpathNavigator != null && !string.IsNullOrEmpty(xpathNavigator.Value))
                    {
                        XMPProcessor = xpathNavigator.Value;
                    }
                }
                else
                {
                    return null;
                }
            }
            // A successful match and no match both return null, so callers learn of a found
            // processor only through the ref parameter.
            return null;
        }
        #endregion
        /// <summary>
        /// Builds a new search proxy and points it at the URL looked up for the search service
        /// name, just before an uncached format query.
        /// </summary>
        private void SetUpSearchObj()
        {
            SearchObj = new Welbeza.WebServices.ALSearchWS.Search();
            SearchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
        }
    }
}
