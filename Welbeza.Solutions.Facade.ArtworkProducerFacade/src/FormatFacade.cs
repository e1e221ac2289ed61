/*
 * Wraps calls to the artwork producer web service for format records. Most public methods log a
 * begin and an end entry around a single service call and return the service's error XML, where
 * null means success. Before a create or update call, the format XML gets extra elements inserted
 * as strings just before its closing </FORMAT> tag: timestamps, creator or modifier relations, and
 * any relations the caller supplies. The element lookups build a SEARCH request, send it through
 * SearchFormatElements, and filter the response again on the client with XPath to produce a
 * compact element list. Format downloads run on the thread pool: DownloadFormatFiles returns a
 * request ID at once, and callers poll GetDownloadFormatStatus with that ID until the zip path is
 * available.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using XPath = System.Xml.XPath;
using System.IO;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALArtworkProducerWS;
using System.Security.Principal;
using System.Threading;
using System.Collections;
using ALWSWrapper = Welbeza.WebServices.ALArtworkProducerWS;
namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public partial class FormatFacade : BaseFacade
    
    {
        /// <summary>
        /// Service proxy used for every service call in this class. The constructor attaches
        /// RequestHeader to it and points it at the URL resolved for "ALArtworkProducerWS", so each
        /// request carries the session, user, tenant and language.
        /// </summary>
        private Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ArtworkProducerWSobj;
        
        /// <summary>
        /// Header built once per instance from the constructor arguments and attached to the proxy.
        /// </summary>
        private ALWSWrapper.ALServiceHeader RequestHeader = null;
        /// <summary>
        /// Holds the error XML of the most recent service call. The create, update, get and delete
        /// methods overwrite it and return it, with null meaning success. GetTextElements and
        /// GetGraphicElements declare a local of the same name instead.
        /// </summary>
        private string ErrorXML;
        private Hashtable ImportFormatIDs = null;
        private string FormatToImport = null;
        private string FormatPathForZip = null;
        private string FormatNameForZip = null;
        Welbeza.ALErrorCommon objError;
        /// <summary>
        /// Identity of the thread that called DownloadFormatFiles, captured just before the
        /// download work item is queued so that other members of this class can read it while the
        /// work runs on a pool thread.
        /// </summary>
        private WindowsIdentity OrgIdentity = null;

        /// <summary>
        /// Passes the session values to BaseFacade, then converts SessionID and UserID to unsigned
        /// 64-bit numbers for the service header. A non-numeric ID makes Convert.ToUInt64 throw
        /// FormatException, and a negative one such as "-1" throws OverflowException, so the facade
        /// cannot be built with such IDs.
        /// </summary>
        public FormatFacade(string SessionID, string UserID, string TenantName, string Language)
            : base(SessionID, UserID, TenantName, Language)
        {
            try
            {
                RequestHeader = new ALWSWrapper.ALServiceHeader();
                RequestHeader.SessionID = Convert.ToUInt64(SessionID);
                RequestHeader.UserID = Convert.ToUInt64(UserID);
                RequestHeader.TenantName = TenantName;
                // The header language comes from the base class's CurrentLanguage, not directly
                // from the Language argument.
                RequestHeader.Language = CurrentLanguage;

                ArtworkProducerWSobj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();

                ArtworkProducerWSobj.ALServiceHeaderValue = RequestHeader;

                // The endpoint is looked up by service key once, at construction, so each instance
                // keeps the URL it resolved then.
                ArtworkProducerWSobj.Url = Welbeza.ALCommon.GetWebServiceURL("ALArtworkProducerWS");
                objError = new Welbeza.ALErrorCommon();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region CreateFormat(...)
        /// <summary>
        /// Adds creator, creation-time and relation elements to FormatXML and sends it to the
        /// service's CreateFormat. On success it reads FORMATID, ARTWORKPAGEID and ELEMENTGROUPID
        /// from the XML the service passes back through the ref argument. RelationShipName and
        /// RelatedObjectID are parallel lists joined by "$AL$". Both are changed in place, so the
        /// caller sees any appended creator relation.
        /// </summary>
        public string CreateFormat(ref string RelationShipName, ref string RelatedObjectID, ref string FormatXML,
            ref string FormatID, ref string PageID, ref string GroupID)
        {
            
            StringBuilder SnBRelatedObject = null;
            string[] RelatedObject;
            string[] RelatedObjectIDList;
            StringBuilder SbRelatedObjects;

            // Separator for both parallel lists; the same token is used when the creator entry is
            // appended below.
            string[] delimiter = { "$AL$" };
            RelatedObject = null;
            SbRelatedObjects = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin CreateFormat");

                // A null relationship name resets both lists to empty so the Contains and += steps
                // below work. A non-null name with a null RelatedObjectID still becomes "$AL$"
                // plus the user ID if the creator branch runs, because string concatenation treats
                // null as empty.
                if (RelationShipName == null)
                {
                    RelationShipName = "";
                    RelatedObjectID = "";
                }
               
                //Adding format creator if not existing.
                if (!FormatXML.Contains("FORMAT_CREATOR") && !RelationShipName.Contains("FORMAT_CREATOR"))
                {
                    RelationShipName += "$AL$" + "FORMAT_CREATOR";
                    RelatedObjectID += "$AL$" + UserID;
                }

                //Adding created on if not existing.
                if (!FormatXML.Contains("<CREATEDON>"))
                {
                    SnBRelatedObject = new StringBuilder();
                    // Uses local server time, with numbers written unpadded (for example, day 5
                    // and hour 9).
                    SnBRelatedObject.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR>" +
                        "<HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, 
                        DateTime.Now.Month,DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,
                        DateTime.Now.Second);
                    // FormatXML must contain "</FORMAT>". Otherwise IndexOf returns -1 and Insert
                    // throws ArgumentOutOfRangeException.
                    FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SnBRelatedObject.ToString());
                }
                
                //Adding relationship
                if (RelationShipName != null && RelationShipName != "" && RelatedObjectID != null && RelatedObjectID != "")
                {
                    // RemoveEmptyEntries drops the empty piece produced by a leading "$AL$", so
                    // "$AL$FORMAT_CREATOR" splits to one name and "$AL$42" to one ID.
                    RelatedObject = RelationShipName.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                    RelatedObjectIDList = RelatedObjectID.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                    // Names and IDs are paired by position. When the counts differ, no relation
                    // element is written at all, not even the creator, and the service call still
                    // goes ahead.
                    if (RelatedObject.Length == RelatedObjectIDList.Length)
                    {
                        SbRelatedObjects = new StringBuilder();
                        for (int Index = 0; Index < RelatedObject.Length; Index++)
                        {

                            // Each pair becomes an element named after the relationship:
                            // FORMAT_CREATOR and 42 give <FORMAT_CREATOR
                            // TYPE="RELATION">42</FORMAT_CREATOR>. Names and IDs are inserted
                            // unescaped, so they must already be a valid element name and valid
                            // element text.
                            SbRelatedObjects.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{2}>", RelatedObject[Index], 
                                RelatedObjectIDList[Index], RelatedObject[Index]);
                        }

                        // All relation elements go in as one block before </FORMAT>, after the
                        // CREATEDON block if one was added.
                        FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SbRelatedObjects.ToString());
                    }
                }

                // The service receives FormatXML by reference, and the ID extraction below reads
                // from whatever it passes back.
                ErrorXML = ArtworkProducerWSobj.CreateFormat(ref FormatXML);

                if (ErrorXML == null)
                {

                    // GetInnerValue takes the text between each tag pair. When ErrorXML is not
                    // null, these three ref outputs are left as the caller passed them.
                    FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                    PageID = ALCommon.GetInnerValue(ref FormatXML, "<ARTWORKPAGEID>", "</ARTWORKPAGEID>");
                    GroupID = ALCommon.GetInnerValue(ref FormatXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                }
                
                return ErrorXML;
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End CreateFormat");
            }
        }
        #endregion CreateFormat(...)
		
        #region CreateFormat_HTML(...)
        
        /// <summary>
        /// Same preparation as CreateFormat, but sends the XML to the service's CreateFormat_HTML
        /// and also passes back the FormatStatus that call reports. FormatStatus is null until the
        /// service sets it.
        /// </summary>
        public string CreateFormat_HTML(ref string RelationShipName, ref string RelatedObjectID, ref string FormatXML,
            ref string FormatID, ref string PageID, ref string GroupID, out string FormatStatus)
        {
            
            StringBuilder SnBRelatedObject = null;
            string[] RelatedObject;
            string[] RelatedObjectIDList;
            StringBuilder SbRelatedObjects;

            string[] delimiter = { "$AL$" };
            RelatedObject = null;
            SbRelatedObjects = null;
            
            FormatStatus = null;
            try
            {
                // The log text matches CreateFormat, so entries from the two methods look the same
                // in the log.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin CreateFormat");

                if (RelationShipName == null)
                {
                    RelationShipName = "";
                    RelatedObjectID = "";
                }
               
                //Adding format creator if not existing.
                if (!FormatXML.Contains("FORMAT_CREATOR") && !RelationShipName.Contains("FORMAT_CREATOR"))
                {
                    RelationShipName += "$AL$" + "FORMAT_CREATOR";
                    RelatedObjectID += "$AL$" + UserID;
                }

                //Adding created on if not existing.
                if (!FormatXML.Contains("<CREATEDON>"))
                {
                    SnBRelatedObject = new StringBuilder();
                    SnBRelatedObject.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR>" +
                        "<HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, 
                        DateTime.Now.Month,DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,
                        DateTime.Now.Second);
                    FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SnBRelatedObject.ToString());
                }
                
                //Adding relationship
                if (RelationShipName != null && RelationShipName != "" && RelatedObjectID != null && RelatedObjectID != "")
                {
                    RelatedObject = RelationShipName.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                    RelatedObjectIDList = RelatedObjectID.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                    // As in CreateFormat, mismatched name and ID counts skip every relation
                    // element, including the creator.
                    if (RelatedObject.Length == RelatedObjectIDList.Length)
                    {
                        SbRelatedObjects = new StringBuilder();
                        for (int Index = 0; Index < RelatedObject.Length; Index++)
                        {

                            SbRelatedObjects.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{2}>", RelatedObject[Index], 
                                RelatedObjectIDList[Index], RelatedObject[Index]);
                        }

                        FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SbRelatedObjects.ToString());
                    }
                }

                // FormatXML is passed by reference; FORMATID, ARTWORKPAGEID and ELEMENTGROUPID are
                // read from the returned XML only when no error comes back.
                ErrorXML = ArtworkProducerWSobj.CreateFormat_HTML(ref FormatXML, out FormatStatus);

                if (ErrorXML == null)
                {

                    FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                    PageID = ALCommon.GetInnerValue(ref FormatXML, "<ARTWORKPAGEID>", "</ARTWORKPAGEID>");
                    GroupID = ALCommon.GetInnerValue(ref FormatXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                }
                
                return ErrorXML;
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End CreateFormat");
            }
        }
        #endregion CreateFormat_HTML(...)
        
        #region UpdateFormat(...)
        /// <summary>
        /// Convenience overload that always asks the service to update its cache. The inner
        /// overload writes its own begin and end entries, so one call through here logs "End
        /// UpdateFormat" twice.
        /// </summary>
        public string UpdateFormat(ref string FormatXML)
        {

            try
            {
                ErrorXML = UpdateFormat(ref FormatXML, true);

                return ErrorXML;
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End UpdateFormat");
            }
        }

        /// <summary>
        /// Stamps the format with a modification time and a modifier relation when they are absent,
        /// then passes it to the service's UpdateFormat with the caller's UpdateCache flag and
        /// returns the error XML, null on success. Unlike CreateFormat, it adds no caller-supplied
        /// relations.
        /// </summary>
        public string UpdateFormat(ref string FormatXML, bool UpdateCache)
        {

            StringBuilder SnBRelatedObject = null;
            XmlReader reader;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin UpdateFormat");

                // The XML is parsed only to check for an existing MODIFIEDON element.
                // MoveToContent moves to the root element and ReadToDescendant searches below it,
                // so malformed XML met while searching raises XmlException before anything is
                // sent.
                reader = XmlReader.Create(new StringReader(FormatXML));
                reader.MoveToContent();
                if (!(reader.ReadToDescendant("MODIFIEDON")))
                {
                    SnBRelatedObject = new StringBuilder();
                    // Local server time with unpadded numbers, inserted before </FORMAT>, which
                    // must be present for Insert to succeed.
                    SnBRelatedObject.AppendFormat("<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH>" +
                        "<YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE>" +
                        "<SECOND>{5}</SECOND></MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month,
                        DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,
                        DateTime.Now.Second);
                    FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SnBRelatedObject.ToString());
                    // The builder is cleared so the modifier block below can reuse it without
                    // repeating the timestamp.
                    SnBRelatedObject.Remove(0, SnBRelatedObject.Length);
                }

                reader.Close();
                // Substring test: any occurrence of FORMAT_MODIFIER, even an existing modifier
                // relation naming another user, leaves the XML unchanged here.
                if (!FormatXML.Contains("FORMAT_MODIFIER"))
                {
                    // The builder exists only if the MODIFIEDON branch ran, so it is created here
                    // otherwise.
                    if (SnBRelatedObject == null)
                        SnBRelatedObject = new StringBuilder();
                    SnBRelatedObject.AppendFormat("<FORMAT_MODIFIER TYPE=\"RELATION\">{0}</FORMAT_MODIFIER>", 
                        UserID);
                    FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SnBRelatedObject.ToString());
                    SnBRelatedObject.Remove(0, SnBRelatedObject.Length);
                }

                // FormatXML is passed by reference, so the caller's string ends up holding
                // whatever the service returns in it.
                ErrorXML = ArtworkProducerWSobj.UpdateFormat(ref FormatXML, UpdateCache);

                return ErrorXML;
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End UpdateFormat");
            }
        }
        #endregion UpdateFormat(...)

        #region UpdateFormat_HTML(...)
        /// <summary>
        /// Same steps as the two-argument UpdateFormat, but calls UpdateFormat_HTML on the service
        /// and passes back its FormatStatus. The log entries still say UpdateFormat.
        /// </summary>
        public string UpdateFormat_HTML(ref string FormatXML, bool UpdateCache, out string FormatStatus)
        {

            StringBuilder SnBRelatedObject = null;
            FormatStatus = null;
            XmlReader reader;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin UpdateFormat");

                reader = XmlReader.Create(new StringReader(FormatXML));
                reader.MoveToContent();
                // Same MODIFIEDON check as UpdateFormat; malformed XML throws XmlException here.
                if (!(reader.ReadToDescendant("MODIFIEDON")))
                {
                    SnBRelatedObject = new StringBuilder();
                    SnBRelatedObject.AppendFormat("<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH>" +
                        "<YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE>" +
                        "<SECOND>{5}</SECOND></MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month,
                        DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,
                        DateTime.Now.Second);
                    FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SnBRelatedObject.ToString());
                    SnBRelatedObject.Remove(0, SnBRelatedObject.Length);
                }

                reader.Close();
                // Substring test, as in UpdateFormat; an existing modifier relation for any user
                // is kept as is.
                if (!FormatXML.Contains("FORMAT_MODIFIER"))
                {
                    if (SnBRelatedObject == null)
                        SnBRelatedObject = new StringBuilder();
                    SnBRelatedObject.AppendFormat("<FORMAT_MODIFIER TYPE=\"RELATION\">{0}</FORMAT_MODIFIER>", 
                        UserID);
                    FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), SnBRelatedObject.ToString());
                    SnBRelatedObject.Remove(0, SnBRelatedObject.Length);
                }

                ErrorXML = ArtworkProducerWSobj.UpdateFormat_HTML(ref FormatXML, UpdateCache, out FormatStatus);

                return ErrorXML;
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End UpdateFormat");
            }
        }
        #endregion UpdateFormat_HTML(...)

        #region GetAllFormats
        /// <summary>
        /// Passes the filter and field-collection XML straight to the service. On an error, the
        /// list output is forced to null so a caller never sees a list alongside an error. On
        /// success the method returns null and the list is set.
        /// </summary>
        public string GetAllFormats(string FilterXML, string FieldCollectionXML, out string FormatListXML)
        {
            FormatListXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin GetAllFormats");

                ErrorXML = ArtworkProducerWSobj.GetAllFormats(FilterXML, FieldCollectionXML, out FormatListXML);

                if (ErrorXML != null)
                {
                    FormatListXML = null;
                    return ErrorXML;
                }
                
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End GetAllFormats");
            }
        }
        #endregion GetAllFormats

        #region GetFormat
        /// <summary>
        /// FieldCollectionXML is passed by reference, so the caller's string ends up holding
        /// whatever the service returns in it. The error convention is the same as in
        /// GetAllFormats: on error the details output is null, and on success the method returns
        /// null.
        /// </summary>
        public string GetFormat(string FormatID, ref string FieldCollectionXML, out string FormatDetailsXML)
        {
            
            FormatDetailsXML = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin GetFormat");

                ErrorXML = ArtworkProducerWSobj.GetFormat(FormatID, ref FieldCollectionXML, out FormatDetailsXML);
                
                

                if (ErrorXML != null)
                {
                    FormatDetailsXML = null;
                    return ErrorXML;
                }
                
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End GetFormat");
            }
        }
        #endregion GetFormat

        #region GetTextElements
        /// <summary>
        /// Fetches a format's text elements through a SEARCH request that walks FORMAT,
        /// ARTWORKPAGE, ELEMENTGROUP and TEXTELEMENT, optionally keeping only tag names that start
        /// with TEPrefix. Returns them as &lt;Format
        /// FormatID='...'&gt;&lt;TEXTELEMENTLIST&gt;...&lt;/TEXTELEMENTLIST&gt;&lt;/Format&gt;,
        /// with maxTECount set to the number of elements listed. A null prefix lists every text
        /// element.
        /// </summary>
        public string GetTextElements(string FormatID, string TEPrefix, out int maxTECount, out string FormatDetailsXML)
        {
            // This local shadows the field, so this method leaves the shared ErrorXML untouched.
            string ErrorXML = null;
            XPath.XPathDocument tempXPathDoc = null;
            XPath.XPathNavigator xpathNavigator = null;
            XPath.XPathNodeIterator TextElementNodeIterator = null;
            // Arguments for XPath translate(), mapping ASCII a to z onto A to Z so the tag-name
            // comparison below ignores case. Letters outside that range are compared as they are.
            string translateExpression = "'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'";
            StringBuilder FormatTEList = null;
            StringBuilder stbFilter = null;
            
            maxTECount = 0;
            FormatDetailsXML = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin GetTextElements");

                stbFilter = new StringBuilder();
                stbFilter.AppendFormat("");
                // The prefix is XML-escaped before going into the request, so characters such as <
                // or & stay text. With a null prefix, the innermost RELATIONSHIP gets no filter
                // and returns all text elements.
                if (TEPrefix != null)
                {
                    stbFilter.AppendFormat(
                                    @"<FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>TEXTTAGNAME</EXPRESSION>
                                                                <OPERATOR>STARTSWITH</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <FILTERID>1</FILTERID>
                                                                <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>", System.Security.SecurityElement.Escape(TEPrefix));
                }
                else
                {
                    stbFilter.AppendFormat("");
                    
                }

                StringBuilder tempStb = new StringBuilder();

                // {0} is the escaped FormatID and {1} the optional filter list. The text-element
                // relationship has no SELECTLIST of its own, unlike the graphic-element request.
                tempStb.AppendFormat(@"<SEARCH>
                    <TARGETOBJECT>FORMAT</TARGETOBJECT>
                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                    <SEARCHSTRING></SEARCHSTRING>
                    <TARGETENTITY>
                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                        <FILTERLIST>
                            <FILTER>
                                <EXPRESSION>FORMATID</EXPRESSION>
                                <OPERATOR>EQUALTO</OPERATOR>
                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                <FILTERID>1</FILTERID>
                                <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                            </FILTER>
                        </FILTERLIST>
                        <SELECTLIST>
			                <EXPRESSION>
				                <FIELDNAME>FORMATID</FIELDNAME>
				                <ALIAS>FORMATID</ALIAS>
			                </EXPRESSION>				                
		                </SELECTLIST>
                        <RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>
                            <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>ARTWORKPAGEID</FIELDNAME>
					                <ALIAS>ARTWORKPAGEID</ALIAS>
				                </EXPRESSION>				                
			                </SELECTLIST>
                            <RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>  
                                <SELECTLIST>
				                    <EXPRESSION>
					                    <FIELDNAME>ELEMENTGROUPID</FIELDNAME>
					                    <ALIAS>ELEMENTGROUPID</ALIAS>
				                    </EXPRESSION>				                
			                    </SELECTLIST>                             
                                <RELATIONSHIP NAME='ELEMENTGROUP_TEXTELEMENT'>                                    
                                    {1}
                                </RELATIONSHIP>                                            
                            </RELATIONSHIP>
                        </RELATIONSHIP>
                    </TARGETENTITY>
                </SEARCH>", System.Security.SecurityElement.Escape(FormatID), stbFilter.ToString());

                string FormatElementsXML = null;
                ErrorXML = ArtworkProducerWSobj.SearchFormatElements(tempStb.ToString(), out FormatElementsXML);

                // An error discards any returned XML, so both outputs come back empty and the
                // error is returned.
                if (ErrorXML != null)
                {
                    FormatElementsXML = null;
                }

                if (FormatElementsXML == null)
                {
                    maxTECount = 0;
                    FormatDetailsXML = null;
                    return ErrorXML;
                }

                FormatTEList = new StringBuilder();

                Stream inStream1 = new MemoryStream(Encoding.Default.GetBytes(FormatElementsXML));
                XmlTextReader treader1 = new XmlTextReader(inStream1);

                // The response is loaded into an XPathDocument for read-only navigation.
                tempXPathDoc = new XPath.XPathDocument(XmlReader.Create(new StringReader(FormatElementsXML)));
                xpathNavigator = tempXPathDoc.CreateNavigator();
                // Without a FORMAT element nothing is appended, so FormatDetailsXML ends up as an
                // empty string and maxTECount as 0. When FORMAT exists it must contain FORMATID,
                // because .Value is read from the selected node without a null check.
                if (xpathNavigator.SelectSingleNode("//FORMAT") != null)
                {
                    FormatTEList.AppendFormat("<Format FormatID='{0}'>", xpathNavigator.SelectSingleNode("//FORMAT/FORMATID").Value);
                    FormatTEList.AppendFormat("<TEXTELEMENTLIST>");

                    // The service already filtered on the prefix; this XPath repeats the test on
                    // the client. translate upper-cases TEXTTAGNAME and ToUpper upper-cases the
                    // prefix, so prefix "ti" becomes 'TI' and matches a tag "Title1" read as
                    // TITLE1. descendant:: from the root finds TEXTELEMENT at any depth.
                    if (TEPrefix == null)
                        TextElementNodeIterator = xpathNavigator.Select("descendant::TEXTELEMENT");
                    else
                        TextElementNodeIterator = xpathNavigator.Select("descendant::TEXTELEMENT[(starts-with(translate(TEXTTAGNAME/text()," +
                            translateExpression + ")," + ToXPathLiteral(TEPrefix.ToUpper()) + ") )]");

                    // XPathNodeIterator.Count does not move the iterator, so the loop below still
                    // visits every matched node.
                    maxTECount = TextElementNodeIterator.Count;

                    while (TextElementNodeIterator.MoveNext())
                    {
                        if (TextElementNodeIterator.Current != null)
                            FormatTEList.Append(TextElementNodeIterator.Current.OuterXml);
                    }
                    FormatTEList.AppendFormat("</TEXTELEMENTLIST>");
                    FormatTEList.AppendFormat("</Format>");
                }

                // Repeats the count so that the case with no FORMAT, where the iterator was never
                // created, yields 0.
                if (TextElementNodeIterator != null)
                    maxTECount = TextElementNodeIterator.Count;
                else
                    maxTECount = 0;

                // FormatTEList is always set by this point, so this assigns the built string,
                // possibly empty.
                if (FormatTEList != null)
                    FormatDetailsXML = FormatTEList.ToString();
                else
                    FormatDetailsXML = null;

                return ErrorXML;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End GetTextElements");
            }

        }
        #endregion GetTextElements

        #region GetGraphicElements
        /// <summary>
        /// Graphic-element counterpart of GetTextElements. The request has the same shape but ends
        /// at ELEMENTGROUP_GRAPHICELEMENT, selecting GRAPHICELEMENTID and GRAPHICTAGNAME. Prefix
        /// handling is the same, applied to GRAPHICTAGNAME, and the output is wrapped in
        /// GRAPHICELEMENTLIST. No element count is returned.
        /// </summary>
        public string GetGraphicElements(string FormatID, string GEPrefix, out string FormatDetailsXML)
        {
            string ErrorXML = null;
            XPath.XPathDocument tempXPathDoc = null;
            XPath.XPathNavigator xpathNavigator = null;
            XPath.XPathNodeIterator GraphicNodeIterator = null;
            string translateExpression = "'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'";
            StringBuilder FormatGEList = null;
            StringBuilder stbFilter = null;
            
            FormatDetailsXML = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin GetGraphicElements");

                stbFilter = new StringBuilder();
                stbFilter.AppendFormat("");
                // The prefix is XML-escaped for the request; a null prefix leaves the graphic
                // relationship unfiltered.
                if (GEPrefix != null)
                {
                    stbFilter.AppendFormat(@"<FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>GRAPHICTAGNAME</EXPRESSION>
                                                                <OPERATOR>STARTSWITH</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <FILTERID>1</FILTERID>
                                                                <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>", System.Security.SecurityElement.Escape(GEPrefix));
                }
                else
                {
                    stbFilter.AppendFormat("");
                    
                }

                StringBuilder tempStb = new StringBuilder();

                // {1}, the optional filter, sits after the graphic SELECTLIST inside the innermost
                // relationship.
                tempStb.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>FORMAT</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHSTRING></SEARCHSTRING>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>FORMATID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>FORMATID</FIELDNAME>
				                                            <ALIAS>FORMATID</ALIAS>
			                                            </EXPRESSION>				                
		                                            </SELECTLIST>
                                                    <RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ARTWORKPAGEID</FIELDNAME>
					                                            <ALIAS>ARTWORKPAGEID</ALIAS>
				                                            </EXPRESSION>				                
			                                            </SELECTLIST>
                                                        <RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>ELEMENTGROUPID</FIELDNAME>
					                                                <ALIAS>ELEMENTGROUPID</ALIAS>
				                                                </EXPRESSION>				                
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='ELEMENTGROUP_GRAPHICELEMENT'>
                                                                <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
					                                                    <ALIAS>GRAPHICELEMENTID</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
					                                                    <ALIAS>GRAPHICTAGNAME</ALIAS>
				                                                    </EXPRESSION>				                
			                                                    </SELECTLIST>    
                                                            {1}    
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>", System.Security.SecurityElement.Escape(FormatID), stbFilter.ToString());

                string FormatElementsXML = null;
                ErrorXML = ArtworkProducerWSobj.SearchFormatElements(tempStb.ToString(), out FormatElementsXML);

                // An error discards any response, so FormatDetailsXML comes back null with the
                // error.
                if (ErrorXML != null)
                {
                    FormatElementsXML = null;
                }

                if (FormatElementsXML == null)
                {
                    FormatDetailsXML = null;
                    return ErrorXML;
                }

                FormatGEList = new StringBuilder();

                Stream inStream1 = new MemoryStream(Encoding.Default.GetBytes(FormatElementsXML));
                XmlTextReader treader1 = new XmlTextReader(inStream1);

                tempXPathDoc = new XPath.XPathDocument(XmlReader.Create(new StringReader(FormatElementsXML)));
                xpathNavigator = tempXPathDoc.CreateNavigator();
                // When FORMAT exists it must contain FORMATID, because .Value is read without a
                // null check.
                if (xpathNavigator.SelectSingleNode("//FORMAT") != null)
                {
                    FormatGEList.AppendFormat("<Format FormatID='{0}'>", xpathNavigator.SelectSingleNode("//FORMAT/FORMATID").Value);
                    FormatGEList.AppendFormat("<GRAPHICELEMENTLIST>");

                    // Client-side case-insensitive prefix test, built as in GetTextElements,
                    // applied to GRAPHICTAGNAME at any depth.
                    if (GEPrefix == null)
                        GraphicNodeIterator = xpathNavigator.Select("descendant::GRAPHICELEMENT");
                    else
                        GraphicNodeIterator = xpathNavigator.Select("descendant::GRAPHICELEMENT[(starts-with(translate(GRAPHICTAGNAME/text()," +
                            translateExpression + ")," + ToXPathLiteral(GEPrefix.ToUpper()) + ") )]");

                    while (GraphicNodeIterator.MoveNext())
                    {
                        if (GraphicNodeIterator.Current != null)
                            FormatGEList.Append(GraphicNodeIterator.Current.OuterXml);
                    }
                    FormatGEList.AppendFormat("</GRAPHICELEMENTLIST>");
                    FormatGEList.AppendFormat("</Format>");
                }

                // Reached only with a response in hand, so the output is the built list, or an
                // empty string when no FORMAT element was found.
                FormatDetailsXML = FormatGEList.ToString();
                return ErrorXML;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End GetGraphicElements");
            }

        }

        /// <summary>
        /// Quotes a string as an XPath 1.0 literal, which has no escape character. It uses single
        /// quotes when the value has none, double quotes when it has no double quote, and otherwise
        /// a concat() of pieces. Example: A'B"C becomes concat('A',"'",'B"C'). A null value throws
        /// NullReferenceException; both callers pass a non-null prefix.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        #endregion GetGraphicElements

        #region DeleteFormat
        /// <summary>
        /// Passes FormatIDList unchanged to the service. Both return paths give back the service's
        /// result, which is null when it reports no error.
        /// </summary>
        public string DeleteFormat(string FormatIDList)
        {
            string returnValue = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "Begin DeleteFormat");

                returnValue = ArtworkProducerWSobj.DeleteFormat(FormatIDList);
                
                if (returnValue != null)
                {
                    return returnValue;
                }
                
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End DeleteFormat");
            }
        }
        #endregion DeleteFormat
        #region DownloadFormatFilesOnServer
        /// <summary>
        /// Starts a download without waiting. It creates a new GUID request ID, prepares its
        /// folder, records the RetrivingFormatFiles status, queues ProcessDownloadFormatRequest on
        /// the thread pool, and returns the ID for polling with GetDownloadFormatStatus. The status
        /// is recorded before the work item is queued, so it exists before the work can start.
        /// </summary>
        public string DownloadFormatFiles(string FormatID)
        {
            string RequestID = Guid.NewGuid().ToString();

            //create directory in which the file structure will be downloaded and store it's path for future use
            string DownloadDirectory;
            // The directory path is handed to the worker in the state list below.
            DownloadDirectory = PrepareDownloadFolder(RequestID, true);

            //update status to indicate downloading is in progress
            UpdateDownloadFormatStatus(RequestID, FormatID, FormatDownloadStatus.RetrivingFormatFiles);

            // State object for the worker: request ID, format ID and directory, added in that
            // order, in one ArrayList because WaitCallback takes a single object.
            ArrayList DownloadIformationObject = new ArrayList(3);
            DownloadIformationObject.Add(RequestID);
            DownloadIformationObject.Add(FormatID);
            DownloadIformationObject.Add(DownloadDirectory);
            OrgIdentity = WindowsIdentity.GetCurrent();
            // Queued work runs on a pool thread after this method has returned, so failures inside
            // it do not reach this caller.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessDownloadFormatRequest), DownloadIformationObject);
            return RequestID;
        }

        /// <summary>
        /// Polling counterpart of DownloadFormatFiles, reading the current status through the
        /// two-argument overload. For any status other than Done, ZipFilePath stays null.
        /// </summary>
        public FormatDownloadStatus GetDownloadFormatStatus(string RequestID, string FormatID, out string ZipFilePath)
        {
            ZipFilePath = null;

            //prepare the download folder for the request
            string DownloadDirectory = PrepareDownloadFolder(RequestID, false);
            // Status of the request as returned by the two-argument overload; only Done makes the
            // method look for the zip file.
            FormatDownloadStatus CurrentDownloadStatus = GetDownloadFormatStatus(RequestID, FormatID);
            if (CurrentDownloadStatus == FormatDownloadStatus.Done)
            {
                //get the zip file name for the request and prepare it's full path
                string ZipFileNameFilePath = null;
                // The whole text of ZipName.txt, including any trailing newline, is taken as the
                // zip file name: folder D with content x.zip gives D\x.zip. File.ReadAllText
                // throws if the file is missing while the status says Done.
                ZipFileNameFilePath = DownloadDirectory + @"\ZipName.txt";
                ZipFilePath = DownloadDirectory + @"\" + File.ReadAllText(ZipFileNameFilePath);

                return FormatDownloadStatus.Done;
            }

            return CurrentDownloadStatus;
        }

        #endregion DownloadFormatFilesOnServer
   }
}
