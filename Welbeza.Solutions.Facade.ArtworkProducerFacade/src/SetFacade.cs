/*
 * Wraps the artwork producer web service's set operations and computes the order number for a set
 * about to be added to a set collection. The constructor prepares one header and proxy that every
 * service-backed method reuses. Create and update stamp the local time into the set XML before
 * forwarding it, and create can also add a relation element. Delete and the two queries forward
 * their arguments, and each of these methods logs a begin and an end entry. GetNewSetOrder instead
 * builds a search request, runs it through SearchConfiguration, and returns the highest existing
 * SETORDER plus one.
 */
using System;
using System.Text;
using Welbeza;
using Welbeza.WebServices.ALArtworkProducerWS;
using Welbeza.Solutions.Facade.CommonFacade;
using System.Xml.XPath;
using System.IO;
using System.Security;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class SetFacade : BaseFacade 
    {
        /// <summary>
        /// Carries the caller's identity on every proxy call; it is built once in the constructor
        /// and reused by every service method.
        /// </summary>
        private ALServiceHeader RequestHeader;
        private ALArtworkProducerWS ALArtProducerWSObj;
        /// <summary>
        /// Shared by all calls on this instance; DeleteSets uses it only when it rejects its input
        /// locally.
        /// </summary>
        private ALErrorCommon objError;

        private string m_WidgetName;
        public string WidgetName
        {
            get { return m_WidgetName; }
            set { m_WidgetName = value; }
        }

        /// <summary>
        ///Initialize class members
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        public SetFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            RequestHeader = new ALServiceHeader();
            // Convert.ToUInt64 returns 0 for a null string and throws for text that is not an
            // unsigned number, so construction fails on a bad session or user ID.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            // The service URL is resolved by name once, when the facade is constructed.
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");
            objError = new ALErrorCommon();
        }

        /// <summary>
        /// Creates a new set entity
        /// </summary>
        /// <param name="ObjectID"></param>
        /// <param name="RelationshipName"></param>
        /// <param name="SetXML"></param>
        /// <returns></returns>
        public string CreateSet(string ObjectID, string RelationshipName, ref string SetXML)
        {
            StringBuilder strCreatedOnXML = new StringBuilder();
            string strResult = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "Begin CreateSet");
                // Builds a CREATEDON element from the local clock without zero padding, so a
                // minute of 5 is written as 5, not 05.
                strCreatedOnXML.Append("<CREATEDON><DAY>");
                strCreatedOnXML.Append(DateTime.Now.Day);
                strCreatedOnXML.Append("</DAY><MONTH>");
                strCreatedOnXML.Append(DateTime.Now.Month);
                strCreatedOnXML.Append("</MONTH><YEAR>");
                strCreatedOnXML.Append(DateTime.Now.Year);
                strCreatedOnXML.Append("</YEAR><HOUR>");
                strCreatedOnXML.Append(DateTime.Now.Hour);
                strCreatedOnXML.Append("</HOUR><MINUTE>");
                strCreatedOnXML.Append(DateTime.Now.Minute);
                strCreatedOnXML.Append("</MINUTE><SECOND>");
                strCreatedOnXML.Append(DateTime.Now.Second);
                strCreatedOnXML.Append("</SECOND></CREATEDON>");

                // The stamp goes just before the first closing SET tag; if the tag is missing,
                // IndexOf returns -1, Insert throws ArgumentOutOfRangeException, and the service
                // is never called.
                SetXML = SetXML.Insert(SetXML.IndexOf("</SET>"), strCreatedOnXML.ToString());

                // Both values must be non-empty for a relation to be added; with only one of them,
                // the set is sent without a relation element.
                if (!string.IsNullOrEmpty(ObjectID) && !string.IsNullOrEmpty(RelationshipName))
                {
                    StringBuilder strRelationxml = new StringBuilder();
                    // The relationship name becomes the element name and the object ID its text,
                    // so the values OWNER and 7 give an OWNER element with TYPE='RELATION' and
                    // text 7; both are inserted as given.
                    strRelationxml.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", RelationshipName, ObjectID);
                    // IndexOf runs again on the already stamped string, so the relation element
                    // lands after CREATEDON and still before the closing tag.
                    SetXML = SetXML.Insert(SetXML.IndexOf("</SET>"), strRelationxml.ToString());
                }

                // The ref argument lets the service's returned XML replace the caller's string.
                strResult = ALArtProducerWSObj.CreateSet(ref SetXML);
                return strResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "End CreateSet");
            }
        }

        /// <summary>
        /// Modifies the set entity
        /// </summary>
        /// <param name="SetXML"></param>
        /// <returns></returns>
        public string UpdateSet(ref string SetXML)
        {
            StringBuilder strModifiedOnXML = new StringBuilder();
            string strResult = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "Begin UpdateSet");
                // Same stamping as in CreateSet, but the values are wrapped in a MODIFIEDON
                // element, and no relation is added on update.
                strModifiedOnXML.Append("<MODIFIEDON><DAY>");
                strModifiedOnXML.Append(DateTime.Now.Day);
                strModifiedOnXML.Append("</DAY><MONTH>");
                strModifiedOnXML.Append(DateTime.Now.Month);
                strModifiedOnXML.Append("</MONTH><YEAR>");
                strModifiedOnXML.Append(DateTime.Now.Year);
                strModifiedOnXML.Append("</YEAR><HOUR>");
                strModifiedOnXML.Append(DateTime.Now.Hour);
                strModifiedOnXML.Append("</HOUR><MINUTE>");
                strModifiedOnXML.Append(DateTime.Now.Minute);
                strModifiedOnXML.Append("</MINUTE><SECOND>");
                strModifiedOnXML.Append(DateTime.Now.Second);
                strModifiedOnXML.Append("</SECOND></MODIFIEDON>");

                SetXML = SetXML.Insert(SetXML.IndexOf("</SET>"), strModifiedOnXML.ToString());

                strResult = ALArtProducerWSObj.UpdateSet(ref SetXML);
                return strResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "End UpdateSet");
            }
        }

        /// <summary>
        /// Deletes one or more sets
        /// </summary>
        /// <param name="SetIDList"></param>
        /// <returns></returns>
        public string DeleteSets(string SetIDList)
        {
            string strResult = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "Begin DeleteSets");
                // A null or empty list is answered with error XML and no service call; a non-empty
                // list is passed on without further checks.
                if (!string.IsNullOrEmpty(SetIDList))
                {
                    strResult = ALArtProducerWSObj.DeleteSets(SetIDList);
                    return strResult;
                }
                else
                {
                    objError.AppendError("APFACADE_SET_DELETESETS_INVALIDINPUT", this.GetType().ToString(), "DeleteSets", null, null);
                    strResult = objError.ErrorCollectionXML;
                    return strResult;
                }               
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "End DeleteSets");
            }
        }

        /// <summary>
        /// Returns one or more sets
        /// </summary>
        /// <param name="SourceFieldName"></param>
        /// <param name="SourceFieldValue"></param>
        /// <param name="RelationshipName"></param>
        /// <param name="FilterXML"></param>
        /// <param name="FieldCollectionXML"></param>
        /// <param name="SetXML"></param>
        /// <returns></returns>
        public string GetSets(string SourceFieldName, string SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string SetXML)
        {
            string strResult = null;
            SetXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "Begin GetSets");
                // SourceFieldValue is converted before the call: null becomes 0, and non-numeric
                // text throws before the service is reached.
                strResult = ALArtProducerWSObj.GetSets(SourceFieldName, Convert.ToUInt64(SourceFieldValue), RelationshipName, FilterXML, FieldCollectionXML, out SetXML);
                return strResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "End GetSets");
            }
        }

        /// <summary>
        /// Returns one or more sets
        /// </summary>
        /// <param name="FilterXML"></param>
        /// <param name="FieldCollectionXML"></param>
        /// <param name="SetXML"></param>
        /// <returns></returns>
        public string GetSets(string FilterXML, string FieldCollectionXML, out string SetXML)
        {
            string strResult = null;
            SetXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "Begin GetSets");
                // This overload forwards the filter and field lists unchanged, with no source
                // field or relationship.
                strResult = ALArtProducerWSObj.GetSets(FilterXML, FieldCollectionXML, out SetXML);
                return strResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetFacade.cs", SessionID, "End GetSets");
            }
        }

        /// <summary>
        /// Returns the order of set to be added
        /// </summary>
        /// <param name="SetCollID"></param>
        /// <param name="iNewSetOrder"></param>
        public string GetNewSetOrder(string SetCollID, out int iNewSetOrder)
        {
            // Set first so that the out value is 0 whenever the method returns early with an
            // error.
            iNewSetOrder = 0;
            // Escaping turns characters such as <, & and ' into entities, so they stay text inside
            // EXPRESSIONVALUE instead of becoming markup.
            SetCollID = SecurityElement.Escape(SetCollID);
            StringBuilder strSearchXml = new StringBuilder();
            StringBuilder strSessionInfo = null;
            string strSearchOutputXml = null;
            strSessionInfo = new StringBuilder(16);
            // The session values from the base class are placed inside the SEARCH element after
            // TARGETENTITY; they are formatted in as they are.
            strSessionInfo.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>", CurrentLanguage, TenantName, UserID, SessionID);
            // The search asks for SET entities reached through SETCOLLECTION_SET whose
            // SETCOLLECTIONID equals the escaped ID, selects only SETORDER, and runs with
            // authorization turned off.
            strSearchXml.AppendFormat(" <SEARCH>\r\n                                            <TARGETOBJECT>SET</TARGETOBJECT>\r\n                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE> \r\n                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                                            <TARGETENTITY>\r\n                                                <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n                                                <FILTERLIST>\r\n                                                    <FILTER>\r\n                                                        <EXPRESSION>SETCOLLECTIONID</EXPRESSION>\r\n                                                         <OPERATOR>EQUALTO</OPERATOR>\r\n                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n                                                        <FILTERID>1</FILTERID>\r\n                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                                        <RELATIONSHIPNAME>SETCOLLECTION_SET</RELATIONSHIPNAME>\r\n                                                    </FILTER>\r\n                                                </FILTERLIST>\r\n                                                <SELECTLIST>\r\n                                                    <EXPRESSION>\r\n                                                        <FIELDNAME>SETORDER</FIELDNAME>\r\n                                                        <ALIAS>SETORDER</ALIAS>\r\n                                                    </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                             </TARGETENTITY>{1}\r\n                                          </SEARCH>", SetCollID, strSessionInfo.ToString());
            SearchConfiguration objSearchconfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // A non-null return from the search is an error; it is returned as is, and the out
            // value stays 0.
            string strError = objSearchconfig.GetHierarchialData(strSearchXml.ToString(), ref strSearchOutputXml);
            if (strError != null)
                return strError;
            // The method has no try block, so a failure to parse the search output here reaches
            // the caller as an exception.
            XPathDocument oXpathDoc = new XPathDocument(new StringReader(strSearchOutputXml));
            // The path is evaluated from the document root, so it matches SET children of a
            // top-level SETCOLLECTION element.
            XPathExpression oExpression = XPathExpression.Compile("SETCOLLECTION/SET");
            // Sorting as numbers puts the highest order first: for orders 2, 9 and 10 the first
            // node is 10, where a text sort would pick 9.
            oExpression.AddSort("SETORDER/text()", XmlSortOrder.Descending, XmlCaseOrder.None, "", XmlDataType.Number);
            // SelectSingleNode returns the first node in sort order, which is the set with the
            // highest SETORDER; null means the collection has no sets.
            XPathNavigator oXpathNav = oXpathDoc.CreateNavigator().SelectSingleNode(oExpression);
            if (oXpathNav != null)
            {
                int iHighSetOrder;
                // A SETORDER that is empty or not an integer counts as 0, so such a set yields a
                // new order of 1.
                if (!int.TryParse(oXpathNav.SelectSingleNode("SETORDER").InnerXml, out iHighSetOrder))
                    iHighSetOrder = 0;
                // The pre-increment adds one before assignment: a highest order of 10 gives 11.
                iNewSetOrder = ++iHighSetOrder;
            }
            else
            {
                // An empty collection starts numbering at 1.
                iNewSetOrder = 1;
            }
            // Null signals success; the computed value is returned only through iNewSetOrder.
            return null;
        }
    }
}
