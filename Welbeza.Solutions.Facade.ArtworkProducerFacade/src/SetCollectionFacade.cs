/*
 * Sends set collection records to the artwork producer service through one proxy built in the
 * constructor from the session values. Before a create or update it inserts a CREATEDON or
 * MODIFIEDON element taken from the local clock just before the closing SETCOLLECTION tag, and
 * create may also add one relation element that links the new set to another object. Get and
 * delete first check that an ID was given and, if not, return error XML built through objError
 * without calling the service. Every method logs its begin and end and returns the service's error
 * XML unchanged.
 */
using System;
using System.Linq;
using System.Text;
using Welbeza.WebServices.ALArtworkProducerWS;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class SetCollectionFacade : BaseFacade
    {
        #region PrivateMembers

        /// <summary>
        /// Header with session, user, tenant and language, sent with every service call through the
        /// proxy below.
        /// </summary>
        ALServiceHeader RequestHeader;
        ALArtworkProducerWS ALArtProducerWSObj;
        ALErrorCommon objError;

        private string m_WidgetName;

        #endregion

        #region Properties

        public string WidgetName
        {
            set { m_WidgetName = value; }
            get { return m_WidgetName; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Here the conversion errors are not caught, so a non-numeric SessionID or UserID throws
        /// straight to the caller.
        /// </summary>
        public SetCollectionFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            RequestHeader = new ALServiceHeader();
            RequestHeader.SessionID = System.Convert.ToUInt64(SessionID);
            RequestHeader.UserID = System.Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new ALErrorCommon();
        }

        #endregion

        #region PublicMethods

        #region CreateSetCollection

        /// <summary>
        /// Create SetCollection
        /// </summary>
        /// <param name="ObjectID"></param>
        /// <param name="RelationshipName"></param>
        /// <param name="SetCollectionXML"></param>
        /// <returns></returns>
        public string CreateSetCollection(string ObjectID, string RelationshipName, ref string SetCollectionXML)
        {
            StringBuilder CreatedTime = new StringBuilder();
            string strErrorXml = null;
            StringBuilder strRelationXML;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "Begin CreateSetCollection");

                // Local time, unpadded: 3 March at 14:05:09 gives DAY 3, MONTH 3, HOUR 14, MINUTE
                // 5, SECOND 9.
                CreatedTime.Append("<CREATEDON><DAY>");
                CreatedTime.Append(System.DateTime.Now.Day);
                CreatedTime.Append("</DAY><MONTH>");
                CreatedTime.Append(System.DateTime.Now.Month);
                CreatedTime.Append("</MONTH><YEAR>");
                CreatedTime.Append(System.DateTime.Now.Year);
                CreatedTime.Append("</YEAR><HOUR>");
                CreatedTime.Append(System.DateTime.Now.Hour);
                CreatedTime.Append("</HOUR><MINUTE>");
                CreatedTime.Append(System.DateTime.Now.Minute);
                CreatedTime.Append("</MINUTE><SECOND>");
                CreatedTime.Append(System.DateTime.Now.Second);
                CreatedTime.Append("</SECOND></CREATEDON>");

                // The timestamp goes just before the closing SETCOLLECTION tag; a null
                // SetCollectionXML throws NullReferenceException and a missing tag makes Insert
                // throw ArgumentOutOfRangeException.
                SetCollectionXML = SetCollectionXML.Insert(SetCollectionXML.IndexOf("</SETCOLLECTION>"), CreatedTime.ToString());

                // The relation is added only when both values are non-empty; otherwise the set is
                // created unlinked. With RelationshipName "REL" and ObjectID "15" this inserts
                // <REL TYPE='RELATION'>15</REL> after the CREATEDON element.
                if (!string.IsNullOrEmpty(ObjectID) && !string.IsNullOrEmpty(RelationshipName))
                {
                    strRelationXML = new StringBuilder();
                    strRelationXML.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", RelationshipName, ObjectID);
                    SetCollectionXML = SetCollectionXML.Insert(SetCollectionXML.IndexOf("</SETCOLLECTION>"), strRelationXML.ToString());
                }

                // Through ref the service can return the stored record, so the caller's XML may
                // change after this call.
                strErrorXml = ALArtProducerWSObj.CreateSetCollection(ref SetCollectionXML);

                return strErrorXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "End CreateSetCollection");
            }

        }

        #endregion

        #region UpdateSetCollection

        /// <summary>
        /// Update SetCollection
        /// </summary>
        /// <param name="SetCollectionXML"></param>
        /// <returns></returns>
        public string UpdateSetCollection(ref string SetCollectionXML)
        {
            StringBuilder ModifiedTime = new StringBuilder();
            string strErrorXml = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "Begin UpdateSetCollection");

                ModifiedTime.Append("<MODIFIEDON><DAY>");
                ModifiedTime.Append(System.DateTime.Now.Day);
                ModifiedTime.Append("</DAY><MONTH>");
                ModifiedTime.Append(System.DateTime.Now.Month);
                ModifiedTime.Append("</MONTH><YEAR>");
                ModifiedTime.Append(System.DateTime.Now.Year);
                ModifiedTime.Append("</YEAR><HOUR>");
                ModifiedTime.Append(System.DateTime.Now.Hour);
                ModifiedTime.Append("</HOUR><MINUTE>");
                ModifiedTime.Append(System.DateTime.Now.Minute);
                ModifiedTime.Append("</MINUTE><SECOND>");
                ModifiedTime.Append(System.DateTime.Now.Second);
                ModifiedTime.Append("</SECOND></MODIFIEDON>");

                // Same insertion point and failure cases as in CreateSetCollection; no relation is
                // changed on update.
                SetCollectionXML = SetCollectionXML.Insert(SetCollectionXML.IndexOf("</SETCOLLECTION>"), ModifiedTime.ToString());
                strErrorXml = ALArtProducerWSObj.UpdateSetCollection(ref SetCollectionXML);

                return strErrorXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "End UpdateSetCollection");
            }

        }

        #endregion

        #region GetSetCollection

        /// <summary>
        /// To get the setcollection
        /// </summary>
        /// <param name="SetCollectionID"></param>
        /// <param name="FieldCollectionXML"></param>
        /// <param name="SetCollectionXML"></param>
        /// <returns></returns>
        public string GetSetCollection(string SetCollectionID, string FieldCollectionXML, out string SetCollectionXML)
        {
            string strErrorXml = null;
            SetCollectionXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "Begin GetSetCollection");

                // A null or empty ID returns error XML without calling the service, while
                // non-numeric text throws FormatException from Convert.ToUInt64.
                if (!string.IsNullOrEmpty(SetCollectionID))
                {
                    strErrorXml = ALArtProducerWSObj.GetSetCollection(System.Convert.ToUInt64(SetCollectionID),
                        FieldCollectionXML, out SetCollectionXML);

                    return strErrorXml;
                }
                else
                {
                    // Records the error code with this class's type name and the method name, then
                    // the collected errors are read back as XML.
                    objError.AppendError("APFACADE_SETCOLLECTION_GETSETCOLLECTION_INVALIDID", this.GetType().ToString(),
                              "GetSetCollection");
                    strErrorXml = objError.ErrorCollectionXML;
                    return strErrorXml;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "End GetSetCollection");
            }

        }

        #endregion

        #region GetSetCollections

        /// <summary>
        /// To get the setcollections
        /// </summary>
        /// <param name="SourceFieldName"></param>
        /// <param name="SourceFieldValue"></param>
        /// <param name="RelationshipName"></param>
        /// <param name="FilterXML"></param>
        /// <param name="FieldCollectionXML"></param>
        /// <param name="SetCollectionXML"></param>
        /// <returns></returns>
        public string GetSetCollections(string SourceFieldName, string SourceFieldValue, string RelationshipName,
                            string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            string strErrorXml = null;
            SetCollectionXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "Begin GetSetCollections");

                // Convert.ToUInt64 turns a null SourceFieldValue into 0, and non-numeric text
                // throws FormatException.
                strErrorXml = ALArtProducerWSObj.GetSetCollections(SourceFieldName, System.Convert.ToUInt64(SourceFieldValue),
                    RelationshipName, FilterXML, FieldCollectionXML, out SetCollectionXML);

                return strErrorXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "End GetSetCollections");
            }

        }

        /// <summary>
        /// Overload without a source object: only the filter and field list choose which set
        /// collections come back.
        /// </summary>
        public string GetSetCollections(string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            string strErrorXml = null;
            SetCollectionXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "Begin GetSetCollections");

                strErrorXml = ALArtProducerWSObj.GetSetCollections(FilterXML, FieldCollectionXML, out SetCollectionXML);

                return strErrorXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "End GetSetCollections");
            }

        }

        #endregion
        
        #region DeleteSetCollections

        /// <summary>
        /// To Delete Set Collections
        /// </summary>
        /// <param name="SetCollectionIDList"></param>
        /// <param name="SourceFieldName"></param>
        /// <param name="SourceFieldValue"></param>
        /// <param name="RelationshipName"></param>
        /// <returns></returns>
        public string DeleteSetCollections(string SetCollectionIDList, string SourceFieldName, string SourceFieldValue, string RelationshipName)
        {
            string strErrorXml = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "Begin DeleteSetCollections");

                if (!string.IsNullOrEmpty(SetCollectionIDList))
                {
                    // ulong.Parse throws ArgumentNullException on a null SourceFieldValue, where
                    // GetSetCollections' Convert.ToUInt64 would yield 0; non-numeric text throws
                    // FormatException here too.
                    strErrorXml = ALArtProducerWSObj.DeleteSetCollections(SetCollectionIDList, SourceFieldName, ulong.Parse(SourceFieldValue), RelationshipName);
                    return strErrorXml;
                }
                else
                {
                    // An empty ID list returns error XML with this code before any service call,
                    // so nothing is deleted.
                    objError.AppendError("APFACADE_SETCOLLECTION_DELETESETCOLLECTIONS_INVALIDID", this.GetType().ToString(),
                              "DeleteSetCollections");
                    strErrorXml = objError.ErrorCollectionXML;
                    return strErrorXml;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "SetCollectionFacade.cs", this.SessionID, "End DeleteSetCollections");
            }

        }

        #endregion

        #endregion


    }
}
