/*
 * Wraps an artwork web-service proxy for one user session and returns the service's error XML from
 * each call, null on success. Each instance builds a request header from the session, user,
 * tenant, language and optional solution values and attaches it to one proxy whose URL is looked
 * up at run time. Most public methods send their request through that proxy and store the result
 * in a shared ErrorXML field. The create and update paths first add timestamps and creator or
 * modifier relations to the artwork XML string, inserting them before the closing ARTWORK tag.
 * setupFormatImage runs one hierarchical search and copies the preview or ORIGINALFILE HTML and
 * the additional files into the session download folder. It then hands them to
 * PrepareHTMLToRender, which calls GetTagValuesForArtwork and rewrites the tagged elements: edit
 * mode registers hidden fields on the supplied Page, and preview mode saves a file and returns its
 * URL.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing.Drawing2D;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Web.UI;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.DAMFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Solutions.Facade.NotificationFacade;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// Each instance binds one session's identity to a single artwork service proxy and to a
    /// companion ArtworkProducerFacade. Most methods report service-level failures as a returned
    /// error string rather than as an exception, so callers must test the return value for null.
    /// </summary>
    public class ArtworkFacade : BaseFacade
    {
        #region Private Variables

        /// <summary>
        /// Proxy shared by every call on this instance. Its header and URL are set once in the
        /// constructor. The long-running generation methods raise its Timeout, and because the
        /// proxy is a field, the raised value stays in place for later calls on the same instance.
        /// </summary>
        private Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ArtworkProducerWSobj;
        /// <summary>
        /// Session header attached to the proxy. It carries the session ID, user ID, tenant and
        /// language to the artwork service, plus the solution name when the five-argument
        /// constructor is used.
        /// </summary>
        private Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;
        /// <summary>
        /// Holds the last error XML returned by a service call. Methods overwrite it on each call,
        /// so it reflects only the most recent operation of this instance that assigned it.
        /// </summary>
        private string ErrorXML;
        /// <summary>
        /// Companion facade built with the same session values. PrepareHTMLToRender calls it to
        /// fill in the edit and popup paths for every tagged element.
        /// </summary>
        private ArtworkProducerFacade ObjAPFacade;
        #endregion

        #region Constructor
        /// <summary>
        /// SessionID and UserID must be decimal strings that fit in an unsigned 64-bit value.
        /// Otherwise Convert.ToUInt64 throws and no instance is created. The header is filled and
        /// attached before the proxy URL is set, so the proxy is fully configured when the
        /// constructor returns.
        /// </summary>
        public ArtworkFacade(string SessionID, string UserID, string TenantName, string Language)
            : base(SessionID, UserID, TenantName, Language)
        {
            try
            {

                // The header is built from the constructor arguments. With this constructor its
                // SolutionName is left unset.
                RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
                RequestHeader.SessionID = Convert.ToUInt64(SessionID);
                RequestHeader.UserID = Convert.ToUInt64(UserID);
                RequestHeader.TenantName = TenantName;
                // The header uses CurrentLanguage as set by the base constructor rather than the
                // Language argument, and the companion facade is built with that same value, so
                // both send the same language.
                RequestHeader.Language = this.CurrentLanguage;

                ArtworkProducerWSobj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
                ArtworkProducerWSobj.ALServiceHeaderValue = RequestHeader;
                // The endpoint is read by the key ALArtworkProducerWS when the instance is
                // created, replacing any default URL of the proxy.
                ArtworkProducerWSobj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");
                // Created with the same session values, so the edit-popup lookups in
                // PrepareHTMLToRender run under the same tenant and language as the artwork calls.
                this.ObjAPFacade = new ArtworkProducerFacade(SessionID, UserID, TenantName, this.CurrentLanguage);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Performs the same setup as the four-argument constructor and also passes the solution
        /// name to the base class, the service header and the companion facade, so every request
        /// from this instance carries that solution.
        /// </summary>
        public ArtworkFacade(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
            : base(SessionID, UserID, TenantName, Language, SolutionName)
        {
            try
            {
                RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
                RequestHeader.SessionID = Convert.ToUInt64(SessionID);
                RequestHeader.UserID = Convert.ToUInt64(UserID);
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = this.CurrentLanguage;
                // The only header field that differs from the other constructor. The companion
                // facade receives the same solution name below.
                RequestHeader.SolutionName = SolutionName;

                ArtworkProducerWSobj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
                ArtworkProducerWSobj.ALServiceHeaderValue = RequestHeader;
                ArtworkProducerWSobj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");
                this.ObjAPFacade = new ArtworkProducerFacade(SessionID, UserID, TenantName, this.CurrentLanguage, SolutionName);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Method to create an Artwork
        /// </summary>
        /// <param name="ArtworkXML"> Artwork XML containing Artwork details</param>
        /// <param name="ArtworkID">Output parameter containing the Artwork ID</param>
        /// <returns>returns An XMl string containing error code and error description if exception is raised, else null</returns>
        public string CreateArtwork(ref string RelationShipName, ref string RelatedObjectID, ref string ArtworkXML, ref string ArtworkID, ref string JobID)
        {
            // Prepares the artwork XML before the service call. RelationShipName, RelatedObjectID
            // and ArtworkXML are ref parameters, so the caller gets them back holding the appended
            // relations and inserted elements. ArtworkID is assigned only when the service reports
            // no error; otherwise it keeps the caller's value.
            StringBuilder sbXMLRel = null;
            // Separator for the two parallel lists: the n-th relationship name pairs with the n-th
            // related ID. For example, names "REL_A$AL$REL_B" with IDs "15$AL$27" give REL_A→15
            // and REL_B→27.
            string[] strXMLDelimiter = { "$AL$" };
            StringBuilder sbRelationShip = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin CreateArtwork");

                // A null name list resets both lists to empty, discarding any IDs passed in, so
                // the substring checks and appends below work on non-null strings. A non-null name
                // list is used as given.
                if ((RelationShipName == null))
                {
                    RelationShipName = "";
                    RelatedObjectID = "";
                }

                // The creator relation is added only when the text ARTWORK_CREATOR occurs neither
                // in the XML nor in the name list. This is a plain substring test, so that text
                // appearing in any element name or value also suppresses it.
                if (ArtworkXML.Contains("ARTWORK_CREATOR") == false)
                {
                    if (RelationShipName.Contains("ARTWORK_CREATOR") == false)
                    {
                        // Appending with a leading separator is harmless when the list starts
                        // empty: "" becomes "$AL$ARTWORK_CREATOR", and the split below drops the
                        // empty first piece. The current UserID is appended to the ID list in the
                        // same position.
                        RelationShipName = RelationShipName + "$AL$" + "ARTWORK_CREATOR";
                        RelatedObjectID = RelatedObjectID + "$AL$" + this.UserID;
                    }
                }

                // The modifier relation follows the same rule, also pointing at the current user.
                // With both lists empty on entry, the names end as
                // "$AL$ARTWORK_CREATOR$AL$ARTWORK_MODIFIER" and the IDs hold the UserID twice,
                // each preceded by the separator.
                if (ArtworkXML.Contains("ARTWORK_MODIFIER") == false)
                {
                    if (RelationShipName.Contains("ARTWORK_MODIFIER") == false)
                    {
                        RelationShipName = RelationShipName + "$AL$" + "ARTWORK_MODIFIER";
                        RelatedObjectID = RelatedObjectID + "$AL$" + this.UserID;
                    }

                }

                if (ArtworkXML.Contains("<CREATEDON>") == false)
                {
                    sbXMLRel = new StringBuilder();
                    // Stamps the local creation time from DateTime.Now as unpadded numbers. For
                    // example, seven minutes past the hour gives <MINUTE>7</MINUTE> and March
                    // gives <MONTH>3</MONTH>.
                    sbXMLRel.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>",
                                                   System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    // Every insertion goes immediately before the first </ARTWORK>, so later
                    // inserts land after earlier ones, and the end of the element reads CREATEDON,
                    // MODIFIEDON, CREATEDFROM, then the relations. If </ARTWORK> is absent,
                    // IndexOf returns -1 and Insert throws ArgumentOutOfRangeException, so the XML
                    // must contain that closing tag.
                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbXMLRel.ToString());

                }

                if (ArtworkXML.Contains("<MODIFIEDON>") == false)
                {
                    sbXMLRel = new StringBuilder();
                    sbXMLRel.AppendFormat("<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></MODIFIEDON>",
                                                  System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    // Uses the same clock-based format as CREATEDON, so a newly created artwork
                    // starts with equal creation and modification stamps unless the caller
                    // supplied either one.
                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbXMLRel.ToString());
                }

                // An empty CREATEDFROM element is added whenever the XML lacks one, under the same
                // closing-tag precondition.
                if (ArtworkXML.Contains("<CREATEDFROM>") == false)
                {
                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), "<CREATEDFROM></CREATEDFROM>");
                }



                // Relation elements are written only when both lists are non-empty after the
                // defaults above.
                if (RelationShipName != null && RelationShipName != "" && RelatedObjectID != null && RelatedObjectID != "")
                {
                    // RemoveEmptyEntries drops the empty piece before a leading separator and any
                    // empty piece between doubled separators. An empty ID in the middle of the
                    // list can therefore leave the two arrays with different lengths.
                    string[] str_RelNameColl = RelationShipName.Split(strXMLDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    string[] str_RelObjIDColl = RelatedObjectID.Split(strXMLDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    // When the counts differ, no relation element is written at all and the
                    // service call still goes ahead. Names and IDs are paired purely by position.
                    if (str_RelNameColl.Length == str_RelObjIDColl.Length)
                    {
                        sbRelationShip = new StringBuilder();
                        for (int i = 0; i < str_RelNameColl.Length; i++)
                        {
                            // Each name becomes an element name, so names must be valid XML names.
                            // With name ARTWORK_CREATOR and ID 42 the output is <ARTWORK_CREATOR
                            // TYPE="RELATION">42</ARTWORK_CREATOR>. IDs are inserted as given,
                            // without escaping.
                            sbRelationShip.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{2}>", str_RelNameColl[i], str_RelObjIDColl[i], str_RelNameColl[i]);
                        }
                        ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbRelationShip.ToString());
                    }
                }

              
                // ArtworkXML is passed by reference, so the XML returned by the service replaces
                // the local copy and is what reaches the caller.
                ErrorXML = ArtworkProducerWSobj.CreateArtwork(ref ArtworkXML);
                if ((ErrorXML == null))
                {
                    // GetInnerValue takes the text between the first <ARTWORKID> and </ARTWORKID>
                    // in the XML the service returned.
                    ArtworkID = ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");
                }
                return ErrorXML;

            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End CreateArtwork");
            }
        }

        /// <summary>
        /// Passes the artwork ID and HTML to the service unchanged and returns whatever string it
        /// gives back, with begin and end log entries around the call.
        /// </summary>
        public string SaveArtwork(string ArtworkID, string ArtworkHTML)
        {
            string saveCreationXML = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin SaveArtwork");
                saveCreationXML = ArtworkProducerWSobj.SaveArtwork(ArtworkID, ArtworkHTML);
                return saveCreationXML;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End SaveArtwork");
            }
        }



        /// <summary>
        /// Applies the same preparation as CreateArtwork: default creator and modifier relations,
        /// CREATEDON, MODIFIEDON, CREATEDFROM and relation elements. It differs only in calling the
        /// service's CreateBlankArtwork, so a change to the preparation in one method needs the
        /// same change in the other to keep the two XML shapes alike.
        /// </summary>
        public string  CreateBlankArtwork(ref string RelationShipName, ref string RelatedObjectID, ref string ArtworkXML, ref string ArtworkID, ref string JobID)
        {
            StringBuilder sbXMLRel = null;
            string[] strXMLDelimiter = { "$AL$" };
            StringBuilder sbRelationShip = null;
            try
            {

                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin CreateBlankArtwork");

                // As in CreateArtwork, a null name list resets both lists, so the substring checks
                // below never see null.
                if ((RelationShipName == null))
                {
                    RelationShipName = "";
                    RelatedObjectID = "";
                }

                if (ArtworkXML.Contains("ARTWORK_CREATOR") == false)
                {
                    if (RelationShipName.Contains("ARTWORK_CREATOR") == false)
                    {
                        RelationShipName = RelationShipName + "$AL$" + "ARTWORK_CREATOR";
                        RelatedObjectID = RelatedObjectID + "$AL$" + this.UserID;
                    }
                }

                if (ArtworkXML.Contains("ARTWORK_MODIFIER") == false)
                {
                    if (RelationShipName.Contains("ARTWORK_MODIFIER") == false)
                    {
                        RelationShipName = RelationShipName + "$AL$" + "ARTWORK_MODIFIER";
                        RelatedObjectID = RelatedObjectID + "$AL$" + this.UserID;
                    }

                }

                // The timestamps and CREATEDFROM are inserted before the first </ARTWORK>, which
                // must be present, or Insert throws.
                if (ArtworkXML.Contains("<CREATEDON>") == false)
                {
                    sbXMLRel = new StringBuilder();
                    sbXMLRel.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>",
                                                   System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbXMLRel.ToString());

                }

                if (ArtworkXML.Contains("<MODIFIEDON>") == false)
                {
                    sbXMLRel = new StringBuilder();
                    sbXMLRel.AppendFormat("<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></MODIFIEDON>",
                                                  System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbXMLRel.ToString());
                }

                if (ArtworkXML.Contains("<CREATEDFROM>") == false)
                {
                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), "<CREATEDFROM></CREATEDFROM>");
                }



                // Names and IDs are paired by position after splitting on $AL$. A count mismatch
                // skips every relation element.
                if (RelationShipName != null && RelationShipName != "" && RelatedObjectID != null && RelatedObjectID != "")
                {
                    string[] str_RelNameColl = RelationShipName.Split(strXMLDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    string[] str_RelObjIDColl = RelatedObjectID.Split(strXMLDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    if (str_RelNameColl.Length == str_RelObjIDColl.Length)
                    {
                        sbRelationShip = new StringBuilder();
                        for (int i = 0; i < str_RelNameColl.Length; i++)
                        {
                            sbRelationShip.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{2}>", str_RelNameColl[i], str_RelObjIDColl[i], str_RelNameColl[i]);
                        }
                        ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbRelationShip.ToString());
                    }
                }


                // Same ref contract as CreateArtwork: the XML returned by the service replaces
                // ArtworkXML and supplies ArtworkID when no error is reported.
                ErrorXML = ArtworkProducerWSobj.CreateBlankArtwork(ref ArtworkXML);
                if ((ErrorXML == null))
                {
                    ArtworkID = ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");
                }
                return ErrorXML;

            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End CreateBlankArtwork");
            }
        }

        /// <summary>
        /// Copies an artwork under a new name through the service and returns its status string
        /// unchanged.
        /// </summary>
        public string CopyArtwork(string ArtworkID, string NewArtworkName)
        {
            string copyArtworkStatus = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin CopyArtwork");
                copyArtworkStatus = ArtworkProducerWSobj.CopyArtwork(ArtworkID, NewArtworkName);
                return copyArtworkStatus;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End CopyArtwork");
            }
        }

        /// <summary>
        /// Overload that also names a target format and reports the new artwork's ID.
        /// </summary>
        public string CopyArtwork(string ArtworkID, string NewArtworkName, string NewFormatId, out ulong NewArtworkID)
        {
            string copyArtworkStatus = null;
            // The out value starts at 0 and is then overwritten by the service call's own out
            // value.
            NewArtworkID = 0;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin CopyArtwork");
                copyArtworkStatus = ArtworkProducerWSobj.CopyArtwork(ArtworkID, NewArtworkName, NewFormatId, out NewArtworkID);
                return copyArtworkStatus;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End CopyArtwork");
            }
        }

        /// <summary>
        /// Convenience overload that delegates with VerifyCache set to true, so this path always
        /// asks the service to verify its cache. Both this method and the overload write an end log
        /// entry, so one call produces two End UpdateArtwork lines.
        /// </summary>
        public string UpdateArtwork(ref string ArtworkXML)
        {
            try
            {
                // The delegated call also stores its result in ErrorXML, so the field and the
                // return value match.
                ErrorXML = UpdateArtwork(ref ArtworkXML, true);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End UpdateArtwork");
            }


        }

        /// <summary>
        /// Adds only modification metadata before the update: a MODIFIEDON stamp and an
        /// ARTWORK_MODIFIER relation for the current user, each skipped when already present.
        /// Unlike the create paths, it never adds CREATEDON, CREATEDFROM or a creator relation.
        /// </summary>
        public string UpdateArtwork(ref string ArtworkXML, bool VerifyCache)
        {
            StringBuilder sbXMLRel = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin UpdateArtwork");

                sbXMLRel = new StringBuilder();
                // Both insertions below need a </ARTWORK> closing tag in the XML, as in
                // CreateArtwork.
                if (ArtworkXML.Contains("<MODIFIEDON>") == false)
                {
                    sbXMLRel.AppendFormat("<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></MODIFIEDON>"
                        , System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbXMLRel.ToString());
                    // The builder is emptied after use, so the modifier relation below is not
                    // appended to the timestamp text.
                    sbXMLRel.Remove(0, sbXMLRel.Length);
                }

                // This is a substring test: the text ARTWORK_MODIFIER anywhere in the XML,
                // including inside another value, counts as present.
                if (ArtworkXML.Contains("ARTWORK_MODIFIER") == false)
                {
                    // With UserID 42 this inserts <ARTWORK_MODIFIER
                    // TYPE="RELATION">42</ARTWORK_MODIFIER>, the same shape the create paths build
                    // from their name and ID lists.
                    sbXMLRel.AppendFormat("<ARTWORK_MODIFIER TYPE=\"RELATION\">{0}</ARTWORK_MODIFIER>", this.UserID);

                    ArtworkXML = ArtworkXML.Insert(ArtworkXML.IndexOf("</ARTWORK>"), sbXMLRel.ToString());
                    sbXMLRel.Remove(0, sbXMLRel.Length);
                }

                // The service may return a changed XML through the ref argument, and that version
                // reaches the caller.
                ErrorXML = ArtworkProducerWSobj.UpdateArtwork(ref ArtworkXML, VerifyCache);
                return ErrorXML;

            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End UpdateArtwork");
            }
        }

        /// <summary>
        /// Sends element values for one artwork straight to the service without adding timestamps.
        /// The value XML is ref, so changes the service makes flow back to the caller.
        /// </summary>
        public string UpdateArtwork(string ArtworkID, ref string TextAndGraphicElementValueXML)
        {
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin UpdateArtwork");
                ErrorXML = ArtworkProducerWSobj.UpdateArtwork(ArtworkID, ref TextAndGraphicElementValueXML);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End UpdateArtwork");
            }
        }

        /// <summary>
        /// Method to delete Artwork
        /// </summary>
        /// <param name="ArtworkIDList">List of the IDs of the Artworks to delete</param>
        /// <returns>returns An XMl string containing error code and error description if exception is raised, else null</returns>
        public string DeleteArtworks(string ArtworkIDList)
        {
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin DeleteArtworks");
                // The ID list is forwarded as given; its format is defined by the service.
                ErrorXML = ArtworkProducerWSobj.DeleteArtworks(ArtworkIDList);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End DeleteArtworks");
            }
        }


        /// <summary>
        /// This method returns all the Artworks that matches the filter
        /// </summary>
        /// <param name="FilterXML">Filter XML containing condition</param>
        /// <param name="ArtworkListXML">Output List of Artwork returned</param>
        public string GetAllArtwork(string FilterXML, string FieldCollectionXML, out string ArtworkListXML)
        {
            ArtworkListXML = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin GetAllArtwork");

                ErrorXML = ArtworkProducerWSobj.GetAllArtworks(FilterXML, FieldCollectionXML, out ArtworkListXML);

                // On a service error the partial list is discarded, so the caller receives either
                // an error string with a null list, or null with the list.
                if (ErrorXML != null)
                {
                    ArtworkListXML = null;
                    return ErrorXML;
                }

                return null;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End GetAllArtwork");
            }
        }


        /// <summary>
        /// Returns an Artwork details collection
        /// </summary>
        /// <param name="InputXML">Input XML identifying the Artworks</param>
        /// <param name="ResultSize">identifies the type of output required</param>
        /// <param name="ArtworkList">output list of artworks</param>
        public string GetArtworks(string InputXML, int ResultSize, out string ArtworkList)
        {
            // Plain pass-through with no logging or exception wrapping. ResultSize is forwarded as
            // an int whose meaning the service defines.
            ErrorXML = ArtworkProducerWSobj.GetArtworks(InputXML, ResultSize, out ArtworkList);
            return ErrorXML;
        }


        /// <summary>
        /// Narrows a caller-supplied search to one artwork by adding an ARTWORKID equal-to filter
        /// and running it through the service's GetAllArtworks. It returns error XML, or null with
        /// the details in the out parameter. SearchXML must be non-null and contain either a
        /// &lt;FILTERLIST&gt; with its closing tag or, when it has no list, a &lt;/SEARCH&gt; tag;
        /// otherwise Insert receives -1 and throws.
        /// </summary>
        public string GetArtworkDetails(string ArtworkID, string SearchXML, string FieldCollectionXML, out string ArtworkDetails)
        {
            StringBuilder sbXML = null;
            ArtworkDetails = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin GetArtworkDetails");

                sbXML = new StringBuilder();
                // The filter is wrapped in its own FILTERLIST only when the search has none, so an
                // existing list gains one more FILTER instead of a second list.
                if (!SearchXML.Contains("<FILTERLIST>"))
                {
                    sbXML.Append("<FILTERLIST>");
                }

                // This filter uses FIELDNAME and FIELDVALUE children, unlike the EXPRESSION form
                // in the search template of setupFormatImage.
                sbXML.Append("<FILTER>");
                sbXML.Append("<FIELDNAME>ARTWORKID</FIELDNAME>");
                sbXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                // ArtworkID is concatenated into the XML as given, so it must not contain markup
                // characters.
                sbXML.Append("<FIELDVALUE>" + ArtworkID + "</FIELDVALUE>");
                sbXML.Append("<NAVIGATIONPATH>ARTWORK</NAVIGATIONPATH>");
                sbXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbXML.Append("</FILTER>");

                if (!SearchXML.Contains("</FILTERLIST>"))
                {
                    sbXML.Append("</FILTERLIST>");
                }

                // For "<SEARCH><FILTERLIST><FILTER>A</FILTER></FILTERLIST></SEARCH>", the list
                // ends up holding A followed by the ARTWORKID filter. For "<SEARCH></SEARCH>", the
                // result is
                // <SEARCH><FILTERLIST><FILTER>…ARTWORKID…</FILTER></FILTERLIST></SEARCH>. Only the
                // first closing tag is used as the insertion point.
                if (SearchXML.Contains("<FILTERLIST>"))
                    SearchXML = SearchXML.Insert(SearchXML.IndexOf("</FILTERLIST>"), sbXML.ToString());
                else
                    SearchXML = SearchXML.Insert(SearchXML.IndexOf("</SEARCH>"), sbXML.ToString());


                // The enlarged search goes to the same service method as GetAllArtwork, in the
                // filter position, with the same field collection handling.
                ErrorXML = ArtworkProducerWSobj.GetAllArtworks(SearchXML, FieldCollectionXML, out ArtworkDetails);

                // The same rule as GetAllArtwork applies: an error clears the details, so error
                // and details are never both returned.
                if (ErrorXML != null)
                {
                    ArtworkDetails = null;
                    return ErrorXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End GetArtworkDetails");
            }
        }

        /// <summary>
        /// Runs a generic search through a separate search proxy created on every call, with its
        /// URL read from the ALSearchWS key. No service header is assigned to this proxy here. The
        /// output XML comes back through the ref argument and the proxy's return string is passed
        /// on unchanged.
        /// </summary>
        public string DoSearch(string SearchInputXML, ref string SearchOutputXML)
        {
            Welbeza.WebServices.ALSearchWS.Search ALSearchWSObj = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin DoSearch");
                ALSearchWSObj = new Welbeza.WebServices.ALSearchWS.Search();
                ALSearchWSObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                return ALSearchWSObj.DoSearch(SearchInputXML, ref SearchOutputXML);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End DoSearch");
            }
        }

        /// <summary>
        /// Forwards the search to the artwork service and applies the same either-error-or-result
        /// rule as GetAllArtwork.
        /// </summary>
        public string GetArtworkDetails_NSearch(string SearchInputXML, out string SearchOutputXML)
        {
            SearchOutputXML = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin GetArtworkDetails_NSearch");

                ErrorXML = ArtworkProducerWSobj.GetArtworkDetails_NSearch(SearchInputXML, out SearchOutputXML);

                if (ErrorXML != null)
                {
                    SearchOutputXML = null;
                    return ErrorXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End GetArtworkDetails_NSearch");
            }
        }

        /// <summary>
        /// Builds and stamps an email notification in a fixed order: Init with the notification
        /// type, attach the email channel with its recipients, add the subject, the message and an
        /// optional link, render the notification XML, then pass it to
        /// NotificationFacadeClass.StampNotification. Each helper step returns a non-null message
        /// on failure, which is returned at once, so later steps never run after a failed one.
        /// </summary>
        public string SendEmail(string NotificationType, string RecipientList, string Subject, string Message, string Link, string LinkLabel)
        {


            Welbeza.NotificationHelper objNF = null;
            string returnMessage = null;
            Welbeza.EmailChannel objEmailChannel = null;
            string[] separator = { "," };
            string[] arrRecipientList;
            string arrRecipient;


            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "Begin SendEmail");

                // ulong.Parse requires numeric UserID and SessionID strings. Anything else throws
                // FormatException out of this method after the end log entry is written.
                objNF = new Welbeza.NotificationHelper(ulong.Parse(this.UserID), ulong.Parse(this.SessionID), this.CurrentLanguage, this.TenantName);

                // Init fixes the notification type before any channel or content is added. A
                // non-null message ends the method and is returned as given.
                returnMessage = objNF.Init(NotificationType, null);
                if (returnMessage != null)
                    return returnMessage;


                // The channel collects its recipients first and is attached to the helper by
                // AddChannel below.
                objEmailChannel = new Welbeza.EmailChannel(0, false);


                // Recipients are separated by commas; empty entries are dropped and each remaining
                // one is trimmed. For "alpha, beta,," this yields alpha and beta. An entry made
                // only of spaces survives the split and is added as an empty string after
                // trimming.
                arrRecipientList = RecipientList.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                for (int ctr = 0; ctr < arrRecipientList.Length; ctr++)
                {
                    arrRecipient = arrRecipientList[ctr];
                    arrRecipient = arrRecipient.Trim();
                    // Every recipient is added as a TO recipient; this method has no copy or
                    // blind-copy list.
                    objEmailChannel.AddRecipient("TO", arrRecipient);
                }

                returnMessage = objNF.AddChannel(objEmailChannel);
                if (returnMessage != null)
                    return returnMessage;

                // Subject and message are wrapped in SUBJECT and MESSAGE tags verbatim, so any
                // markup in them becomes part of the notification XML.
                string strSubject = "<SUBJECT>" + Subject + "</SUBJECT>";


                returnMessage = objNF.AddSubject(strSubject);
                if (returnMessage != null)
                    return returnMessage;

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("<MESSAGE>{0}</MESSAGE>", Message);

                returnMessage = objNF.AddMessage(sb.ToString());
                if (returnMessage != null)
                    return returnMessage;

                // The link is optional. A null Link skips AddLink entirely, and LinkLabel is only
                // used when a link is present.
                if (Link != null)
                {
                    // Ampersands are percent-encoded before the link enters the notification, so
                    // "a=1&b=2" is stored as "a=1%26b=2". Other characters are left unchanged.
                    Link = Link.Replace("&", "%26");
                    returnMessage = objNF.AddLink(LinkLabel, Link);
                    if (returnMessage != null)
                        return returnMessage;
                }

                string strNotificationXML = null;
                // The notification XML comes back through the ref argument and is stamped only
                // when this step reports no message.
                returnMessage = objNF.GetNotificationXML(ref strNotificationXML);

                if (returnMessage == null)
                {

                    // A notification facade built from this instance's session values does the
                    // stamping, and its message, if any, becomes the return value.
                    NotificationFacadeClass objNFFac = new NotificationFacadeClass(this.SessionID,
                                                                                this.UserID,
                                                                                this.TenantName,
                                                                                this.CurrentLanguage);

                    returnMessage = objNFFac.StampNotification(strNotificationXML);
                    if (returnMessage != null)
                        return returnMessage;
                }


                return null;

            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkFacade.cs", this.SessionID, "End SendEmail");
            }
        }

        /// <summary>
        /// Forwards the artwork and solution to the service and returns its error XML. No logging
        /// or exception handling is added here.
        /// </summary>
        public string OpenIllustratorSession(string ArtworkID, string SolutionName)
        {
            ErrorXML = ArtworkProducerWSobj.OpenIllustratorSession(ArtworkID, SolutionName);
            return ErrorXML;
        }


        /// <summary>
        /// This method is called to generate the complete HTML Artwork to use
        /// </summary>
        /// <param name="ArtworkID">Artwork ID for which the initial files are to be copied</param>
        /// <param name="ArtworkName">The name in which the Artwork would have to be stored</param>
        /// <param name="FilePath">Output parameter, returning the path where all the artwork files are stored </param>
        /// <returns>returns An XMl string containing error code and error description if exception is raised, else null</returns>
        public string CreateArtwork_HTML(string ArtworkID, string ArtworkName, string FormatID, string SolutionName, string JobType, out string FilePath)
        {
            // The service builds the HTML artwork and reports, through FilePath, where its files
            // were written.
            ErrorXML = ArtworkProducerWSobj.CreateArtwork_HTML(ArtworkID, ArtworkName, FormatID, SolutionName, JobType, out FilePath);
            return ErrorXML;
        }

        /// <summary>
        /// Method to Get Tag Values For an Artwork
        /// </summary>
        /// <param name="ArtworkID"> ID of the Artwork</param>
        /// <param name="TagValuesXML">Output parameter containing the Tag Values Collection</param>
        /// <returns>returns An XMl string containing error code and error description if exception is raised, else null</returns>
        public string GetTagValuesForArtwork(string ArtworkID, out string TagValuesXML)
        {
            // Fetches the tag values and then copies each graphic tag's file locally: each TAG
            // under ARTWORK/GRAPHICTAGS holds a source path, which is copied into the session
            // download folder and replaced with the local destination path. PrepareHTMLToRender
            // turns those local paths into download URLs. A service error returns at once, leaving
            // TagValuesXML as the service set it.
            ErrorXML = ArtworkProducerWSobj.GetTagValuesForArtwork(ArtworkID, out TagValuesXML);
            if (ErrorXML != null)
                return ErrorXML;

            XmlDocument doc = new XmlDocument();
            // With XmlResolver cleared, the parser does not fetch external resources such as a
            // referenced DTD while loading the service's XML.
            doc.XmlResolver = null;
            doc.LoadXml(TagValuesXML);

            // Only graphic tags are rewritten; text tags pass through unchanged.
            XmlNodeList lstTagValues = doc.SelectNodes("ARTWORK/GRAPHICTAGS/TAG");

            string strSrcPath;
            // Resolved once, because every tag is copied into the same folder.
            string strDownloadFilePath = ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID);

            foreach (XmlElement eleVal in lstTagValues)
            {
                strSrcPath = eleVal.InnerText;
                // The file name is appended to the folder string directly, with no separator added
                // here. For a source D:\assets\logo.png the destination is the download path
                // followed by logo.png, so two tags with the same file name share one destination.
                string destFile = strDownloadFilePath + Path.GetFileName(strSrcPath);

                StringBuilder sb = new StringBuilder();
                // The request is a FILE element with SOURCEPATH and DESTINATIONPATH children, the
                // same shape setupFormatImage builds for its transfers.
                sb.AppendFormat("<FILE><SOURCEPATH>{0}</SOURCEPATH><DESTINATIONPATH>{1}</DESTINATIONPATH></FILE>", strSrcPath, destFile);

                FileTransfer objTransfer = new FileTransfer(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                string strXML = sb.ToString();
                // Each tag gets its own FileTransfer. The ref XML carries the request in and the
                // transfer's answer out.
                ErrorXML = objTransfer.GetFile(ref strXML);

                // A successful copy puts the local path into the tag. A failed copy empties the
                // tag and clears the error, so one unreachable file does not fail the whole call,
                // and the method returns null once the service call itself succeeded.
                if (ErrorXML == null)
                    eleVal.InnerXml = destFile;
                else
                {
                    eleVal.InnerXml = "";
                    ErrorXML = null;
                }
            }

            // The rewritten document replaces the out value, so callers receive local paths
            // instead of the service's source paths.
            TagValuesXML = doc.OuterXml;


            return ErrorXML;
        }

        /// <summary>
        /// This method is called to create and setup the format image to be rendered from designer
        /// </summary>
        /// <param name="ArtworkID">Artwork ID for which the initial files are to be copied</param>
        /// <param name="FormatID">The ID which the Artwork would have to be stored</param>
        /// <param name="PageObj">Page object which needs to be passed when the mode is EditMode</param>
        /// <returns>returns the prepared artwork HTML, in preview mode the URL of the saved HTML file, null if the artwork details could not be read, or the error XML if the preview or template file could not be fetched</returns>
        public string setupFormatImage(string ArtworkID, string FormatID, string Mode, Page PageObj)
        {
            // Convenience overload that discards the artwork's formatted HTML text and returns the
            // same result as the full overload.
            string ArtworkHTMLModified = null;
            return setupFormatImage(ArtworkID, FormatID, Mode, PageObj, out ArtworkHTMLModified);
        }

        /// <summary>
        /// This method is called to create and setup the format image to be rendered from designer
        /// </summary>
        /// <param name="ArtworkID">Artwork ID for which the initial files are to be copied</param>
        /// <param name="FormatID">The ID which the Artwork would have to be stored</param>
        /// <param name="PageObj">Page object which needs to be passed when the mode is EditMode</param>
        /// <returns>returns the prepared artwork HTML, in preview mode the URL of the saved HTML file, null if the artwork details could not be read, or the error XML if the preview or template file could not be fetched</returns>
        public string setupFormatImage(string ArtworkID, string FormatID, string Mode, Page PageObj, out string ArtworkHTMLTextFormat)
        {
            // One hierarchical search fetches the artwork, its preview asset, the chosen format
            // with its files, its text and graphic elements, and their set membership. The preview
            // asset image, or else the format's ORIGINALFILE HTML, is then copied into the session
            // download folder, and ADDITIONALFILES go to an images subfolder; PrepareHTMLToRender
            // rewrites the tags last. ArtworkHTMLTextFormat is filled from the search result
            // before any file is fetched, so it is set even when a later step returns an error.
            string strPreviewAssetID = null;
            string destJobPath = null;
            string savedPath = null;
            string strFileXML = null;
            string ArtworkName = null;
            string GdXML = null;
            XPathNavigator xpNav_DARend = null;
            StringBuilder sbSearchInputXml = new StringBuilder();
            string EncodeArtworkName = null;
            FileFacade ObjFileFacade = null;
            FileTransfer objTransfer = null;
            ArtworkHTMLTextFormat = null;

            StringBuilder sbSessionInfoXML = new StringBuilder();
            // The session details travel as attributes of a SESSIONINFO element placed after
            // TARGETENTITY. The values are inserted by string formatting without escaping.
            sbSessionInfoXML.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>", this.CurrentLanguage, this.TenantName, this.UserID, this.SessionID);


            // {0} is the artwork ID, used both for the top-level filter and for the graphic
            // element value filter tied to ARTWORK_GRAPHICELEMENTVALUEINFO. {1} is the format ID
            // and {2} the session element. The preview asset branch keeps only assets with
            // MARKEDASDELETED equal to 0, and the ADDITIONALFILES field carries
            // FileRequired='Yes'. The template has no braces other than these placeholders, which
            // AppendFormat requires.
            sbSearchInputXml.AppendFormat(@"<SEARCH>
	                                    <TARGETOBJECT>ARTWORK</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                    <TARGETENTITY>
		                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>ARTWORKID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>		                                                        
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>ARTWORKNAME</FIELDNAME>
                                                    <ALIAS>ARTWORKNAME</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ARTWORKHTMLFORMATEDTEXT</FIELDNAME>
                                                    <ALIAS>ARTWORKHTMLFORMATEDTEXT</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='ARTWORK_PREVIEWASSET'>
                                                <SELECTLIST>
				                                    <EXPRESSION>
					                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                    <ALIAS>DIGITALASSETID</ALIAS>
				                                    </EXPRESSION>
			                                    </SELECTLIST> 
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>		                                                        
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>                                            
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                    <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
				                                            <ALIAS>ASSETRENDITIONID</ALIAS>
			                                            </EXPRESSION>
                                                        <EXPRESSION>
				                                            <FIELDNAME>RENDITIONTYPE</FIELDNAME>
				                                            <ALIAS>RENDITIONTYPE</ALIAS>
			                                            </EXPRESSION>
                                                        <EXPRESSION>
				                                            <FIELDNAME>ACTUALFILE</FIELDNAME>
				                                            <ALIAS>ACTUALFILE</ALIAS>
			                                            </EXPRESSION>
                                                        <EXPRESSION>
				                                            <FIELDNAME>HEIGHT</FIELDNAME>
				                                            <ALIAS>HEIGHT</ALIAS>
			                                            </EXPRESSION>
                                                        <EXPRESSION>
				                                            <FIELDNAME>WIDTH</FIELDNAME>
				                                            <ALIAS>WIDTH</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='FORMAT_ARTWORK'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME FileRequired='Yes'>ADDITIONALFILES</FIELDNAME>
                                                        <ALIAS>ADDITIONALFILES</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>LARGEPREVIEW</FIELDNAME>
                                                        <ALIAS>LARGEPREVIEW</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ORIGINALFILE</FIELDNAME>
                                                        <ALIAS>ORIGINALFILE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>TAGDETAILS</FIELDNAME>
                                                        <ALIAS>TAGDETAILS</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>FORMATID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>		                                                        
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='FORMAT_TEXTELEMENT'>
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
                                                            <FIELDNAME>BELONGSTOSET</FIELDNAME>
                                                            <ALIAS>BELONGSTOSET</ALIAS>
                                                        </EXPRESSION>
                                                         <EXPRESSION>
                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                            <ALIAS>DESCRIPTION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ISHIDDEN</FIELDNAME>
                                                            <ALIAS>ISHIDDEN</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>DATATYPE</FIELDNAME>
                                                            <ALIAS>DATATYPE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ISMULTIPLEALLOWED</FIELDNAME>
                                                            <ALIAS>ISMULTIPLEALLOWED</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ISTAXONOMYSEARCHPRESENT</FIELDNAME>
                                                            <ALIAS>ISTAXONOMYSEARCHPRESENT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>TEXTELEMENTTYPE</FIELDNAME>
                                                            <ALIAS>TEXTELEMENTTYPE</ALIAS>
                                                        </EXPRESSION>                                                        
                                                        <EXPRESSION>
                                                            <FIELDNAME>TAGCONFIGURATIONXML</FIELDNAME>
                                                            <ALIAS>TAGCONFIGURATIONXML</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SETELEMENT_TEXTELEMENT'>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SETELEMENTID</FIELDNAME>
				                                                <ALIAS>SETELEMENTID</ALIAS>
			                                                </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SET_SETELEMENT'>
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>SETID</FIELDNAME>
				                                                    <ALIAS>SETID</ALIAS>
			                                                    </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='SETCOLLECTION_SET'>
		                                                        <SELECTLIST>
			                                                        <EXPRESSION>
				                                                        <FIELDNAME>SETCOLLECTIONID</FIELDNAME>
				                                                        <ALIAS>SETCOLLECTIONID</ALIAS>
			                                                        </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>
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
                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                            <ALIAS>DESCRIPTION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>BELONGSTOSET</FIELDNAME>
                                                            <ALIAS>BELONGSTOSET</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ISHIDDEN</FIELDNAME>
                                                            <ALIAS>ISHIDDEN</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ALLOWEXTERNALFILEUPLOAD</FIELDNAME>
                                                            <ALIAS>ALLOWEXTERNALFILEUPLOAD</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ALLOWASSETSELECTION</FIELDNAME>
                                                            <ALIAS>ALLOWASSETSELECTION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ORIGINALFILE</FIELDNAME>
                                                            <ALIAS>ORIGINALFILE</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ALLOWIMAGEEDITING</FIELDNAME>
                                                            <ALIAS>ALLOWIMAGEEDITING</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ISTAXONOMYSEARCHPRESENT</FIELDNAME>
                                                            <ALIAS>ISTAXONOMYSEARCHPRESENT</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>SHOWURL</FIELDNAME>
                                                                <ALIAS>SHOWURL</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>URL</FIELDNAME>
                                                                <ALIAS>URL</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>URLTARGET</FIELDNAME>
                                                                <ALIAS>URLTARGET</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>URLPROTOCOL</FIELDNAME>
                                                                <ALIAS>URLPROTOCOL</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>ARTWORKID</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>		                                                        
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>ARTWORK_GRAPHICELEMENTVALUEINFO</RELATIONSHIPNAME>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='SETELEMENT_GRAPHICELEMENT'>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SETELEMENTID</FIELDNAME>
				                                                <ALIAS>SETELEMENTID</ALIAS>
			                                                </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SET_SETELEMENT'>
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>SETID</FIELDNAME>
				                                                    <ALIAS>SETID</ALIAS>
			                                                    </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='SETCOLLECTION_SET'>
		                                                        <SELECTLIST>
			                                                        <EXPRESSION>
				                                                        <FIELDNAME>SETCOLLECTIONID</FIELDNAME>
				                                                        <ALIAS>SETCOLLECTIONID</ALIAS>
			                                                        </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </TARGETENTITY>{2}
                                    </SEARCH>", ArtworkID, FormatID, sbSessionInfoXML.ToString());

            SearchConfiguration objSearchConfig = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);


            // The result comes back in GdXML. Its element paths, such as
            // ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT, follow the relationship nesting of
            // the template, and the XPath queries below and in PrepareHTMLToRender rely on that
            // nesting.
            string GDstatus = objSearchConfig.GetHierarchialData(sbSearchInputXml.ToString(), ref GdXML);

            // When the search reports an error the method returns null and drops the error text,
            // as the summary describes.
            if (GDstatus == null)
            {
                // Both values are cut out by string search for the first matching tag pair, not by
                // XML parsing.
                ArtworkName = ALCommon.GetInnerValue(ref GdXML, "<ARTWORKNAME>", "</ARTWORKNAME>");
                ArtworkHTMLTextFormat = ALCommon.GetInnerValue(ref GdXML, "<ARTWORKHTMLFORMATEDTEXT>", "</ARTWORKHTMLFORMATEDTEXT>");
                //encoded Artwork name for display in JS
                EncodeArtworkName = ALSpecialCharHandling.EncodeSpecialCharactersForJS(ArtworkName);


                // The encoded name is exposed as hdn_ArtworkName only outside preview mode and
                // only when a Page is supplied. Mode is upper-cased, so any casing of PREVIEWMODE
                // counts, but a null Mode throws.
                if (Mode.ToUpper() != "PREVIEWMODE")
                {
                    if ((PageObj != null))
                    {
                        PageObj.ClientScript.RegisterHiddenField("hdn_ArtworkName", EncodeArtworkName);
                    }
                }
                // GdXML is loaded once into a read-only XPath document, shared by the file lookups
                // here and by PrepareHTMLToRender.
                XPathDocument objXPX = new XPathDocument(new StringReader(GdXML));
                XPathNavigator xpNav = objXPX.CreateNavigator();

                // One FileFacade resolves stored file entries and one FileTransfer copies them;
                // both are reused for every file below.
                ObjFileFacade = new FileFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                objTransfer = new FileTransfer(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                // Preview asset branch: it is taken only when the artwork has a preview asset.
                XPathNavigator PreviewAssetNav = xpNav.SelectSingleNode(@"ARTWORKCOLLECTION/ARTWORK/ARTWORK_PREVIEWASSET");
                if (PreviewAssetNav != null)
                {
                    // The rendition file is found under
                    // DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/FILESYSTEM/FILE.
                    // Without it the asset ID stays unset, and the format's ORIGINALFILE is used
                    // instead.
                    xpNav_DARend = PreviewAssetNav.SelectSingleNode(@"DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/FILESYSTEM/FILE");
                    if (xpNav_DARend != null)
                    {
                        // Recording the asset ID makes the format branch below skip fetching
                        // ORIGINALFILE.
                        strPreviewAssetID = PreviewAssetNav.SelectSingleNode("DIGITALASSET/DIGITALASSETID").InnerXml;

                        // The rendition's FILE content is wrapped as a FILESYSTEM request marked
                        // FileRequired='YES'. FileFacade.GetFile then rewrites it through ref into
                        // an answer that holds PATH elements.
                        strFileXML = "<FILESYSTEM>" + "<FILE FileRequired='YES'>" + xpNav_DARend.InnerXml + "</FILE></FILESYSTEM>";

                        GDstatus = ObjFileFacade.GetFile(ref strFileXML);
                        // Any file error is returned to the caller as the method result, in place
                        // of HTML or a URL.
                        if (GDstatus != null)
                            return GDstatus;



                        // GetFilePath is set to the download folder before the transfer, and the
                        // explicit DESTINATIONPATH added below names the target file.
                        objTransfer.GetFilePath = ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID);

                        // Renaming PATH to SOURCEPATH turns the FileFacade answer into a
                        // FileTransfer request. Both the opening and closing tags are replaced so
                        // the element stays balanced.
                        strFileXML = strFileXML.Replace("<PATH>", "<SOURCEPATH>");
                        strFileXML = strFileXML.Replace("</PATH>", "</SOURCEPATH>");
                        // The copy gets a new GUID name with a .jpg extension directly in the
                        // download folder, inserted before the first </FILE>. The transfer reports
                        // the actual location in NEWPATH, and that is the path later steps read.
                        strFileXML = strFileXML.Insert(strFileXML.IndexOf("</FILE>"), "<DESTINATIONPATH>" + ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID) + "\\" + System.Guid.NewGuid().ToString() + ".jpg</DESTINATIONPATH>");
                        GDstatus = objTransfer.GetFile(ref strFileXML);
                        if (GDstatus != null)
                            return GDstatus;

                        // savedPath now holds the preview copy's location, and the ORIGINALFILE
                        // branch below is skipped because the asset ID is set.
                        savedPath = ALCommon.GetInnerValue(ref strFileXML, "<NEWPATH>", "</NEWPATH>");
                    }
                }

                // Format branch: ORIGINALFILE is fetched only when no preview asset ID was
                // recorded above.
                XPathNavigator FormatNav = xpNav.SelectSingleNode(@"ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK");
                if (FormatNav != null)
                {
                    // The FILE whose FIELDNAME text is ORIGINALFILE is selected before it is known
                    // to be needed. It is dereferenced only when no preview asset ID was found,
                    // and it must exist in that case.
                    XPathNavigator xpNav_ArtworkOriginalNav = FormatNav.SelectSingleNode("FORMAT/FILESYSTEM/FILE [FIELDNAME/text()='ORIGINALFILE']");
                    if (string.IsNullOrEmpty(strPreviewAssetID))
                    {
                        strFileXML = null;
                        strFileXML = "<FILESYSTEM>" + "<FILE FileRequired='YES'>" + xpNav_ArtworkOriginalNav.InnerXml + "</FILE></FILESYSTEM>";
                        GDstatus = ObjFileFacade.GetFile(ref strFileXML);
                        if (GDstatus != null)
                            return GDstatus;
                        objTransfer.GetFilePath = ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID);

                        strFileXML = strFileXML.Replace("<PATH>", "<SOURCEPATH>");
                        strFileXML = strFileXML.Replace("</PATH>", "</SOURCEPATH>");

                        // The HTML copy goes into a per-artwork folder, created on demand, under a
                        // new GUID .html name on each call. destJobPath ends with a separator and
                        // is passed on to PrepareHTMLToRender, which copies element images into
                        // its images subfolder.
                        destJobPath = ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID) + @"\" + ArtworkID + @"\";

                        if (!Directory.Exists(destJobPath))
                        {
                            Directory.CreateDirectory(destJobPath);
                        }

                        // Inserted before the first </FILE>, after the renamed SOURCEPATH,
                        // completing the transfer request.
                        strFileXML = strFileXML.Insert(strFileXML.IndexOf("</FILE>"), "<DESTINATIONPATH>" + destJobPath + System.Guid.NewGuid().ToString() + ".html</DESTINATIONPATH>");
                        GDstatus = objTransfer.GetFile(ref strFileXML);
                        if (GDstatus != null)
                            return GDstatus;
                        // savedPath now points at the local HTML copy that PrepareHTMLToRender
                        // will read and parse.
                        savedPath = ALCommon.GetInnerValue(ref strFileXML, "<NEWPATH>", "</NEWPATH>");
                    }

                }

                string AddFilesPath = null;
                StringBuilder sbAddFilesSrcInnerXML = null;
                // ADDITIONALFILES is a BINDER holding several FILE entries. All of them are
                // gathered into one FILESYSTEM request, so a single transfer copies them together.
                XPathNavigator AddFilesSrcNavGlobal = xpNav.SelectSingleNode(@"ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FILESYSTEM/BINDER[FIELDNAME='ADDITIONALFILES']");
                if (AddFilesSrcNavGlobal != null)
                {
                    strFileXML = AddFilesSrcNavGlobal.OuterXml;
                    sbAddFilesSrcInnerXML = new StringBuilder(500);
                    sbAddFilesSrcInnerXML.Append("<FILESYSTEM>");
                    // OuterXml keeps each FILE element whole, including its FIELDNAME and PATH
                    // children.
                    foreach (XPathNavigator AddFilesSrcNav in AddFilesSrcNavGlobal.Select("FILE"))
                    {
                        sbAddFilesSrcInnerXML.Append(AddFilesSrcNav.OuterXml);
                    }
                    sbAddFilesSrcInnerXML.Append("</FILESYSTEM>");
                    strFileXML = sbAddFilesSrcInnerXML.ToString();
                    // Uses the same PATH-to-SOURCEPATH rename as above. No DESTINATIONPATH is
                    // inserted for these files; the only target given is GetFilePath, set to the
                    // images folder below.
                    strFileXML = strFileXML.Replace("<PATH>", "<SOURCEPATH>");
                    strFileXML = strFileXML.Replace("</PATH>", "</SOURCEPATH>");

                    // The images folder is <download path>\<ArtworkID>\images, which matches the
                    // /ArtworkID/images/ URL segment that PrepareHTMLToRender builds for element
                    // images.
                    AddFilesPath = string.Format(@"{0}\{1}\{2}", ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID), ArtworkID, @"images");

                    //copy files at initial generation
                    if (!System.IO.Directory.Exists(AddFilesPath))
                    {
                        System.IO.Directory.CreateDirectory(AddFilesPath);
                    }

                    objTransfer.GetFilePath = AddFilesPath;
                    GDstatus = objTransfer.GetFile(ref strFileXML);
                }

                // savedPath is the NEWPATH from whichever branch ran. destJobPath is set only by
                // the ORIGINALFILE branch and is null otherwise.
                string HTMLPath = PrepareHTMLToRender(savedPath, xpNav, ArtworkID, ArtworkName, FormatID, destJobPath, Mode, PageObj);

                // In preview mode PrepareHTMLToRender returns the path of a saved HTML file. That
                // file is read back and written again as UTF-8, and its download URL is returned.
                // Otherwise the value is the prepared HTML text itself, despite the variable name.
                if (Mode.ToUpper() == "PREVIEWMODE")
                {
                    string strTempHTML = System.IO.File.ReadAllText(HTMLPath);
                    System.IO.File.WriteAllText(HTMLPath, strTempHTML, System.Text.Encoding.UTF8); //save temp HTML in UTF8 Encoding
                    // The URL joins the HTTP download path, ArtworkID, a backslash and the file
                    // name, matching the <download path>\<ArtworkID> folder that
                    // PrepareHTMLToRender saves into.
                    string AWResPath = ALSolutionCommon.GetHTTPDownloadFilePath(this.TenantName, this.SessionID) + ArtworkID + "\\" + System.IO.Path.GetFileName(HTMLPath);
                    return AWResPath;
                }
                else
                {
                    return HTMLPath;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads an optional taxonomy input file and sends its contents, or null when the file does
        /// not exist, to the service with the option request. OptionsPopulated stays false unless
        /// the service sets it.
        /// </summary>
        public string AutoPopulateOptions(string ArtworkID, string TextElementFilterXML, string OptionMode, out bool OptionsPopulated)
        {
            string taxInputFP = null, taxInputFileContents = null;
            OptionsPopulated = false;

            // The path is <temp path>\<ArtworkID>_TaxonomyInput.xml, the same file the two methods
            // below read.
            taxInputFP = ALSolutionCommon.GetTempPath(this.SessionID) + "\\" + ArtworkID + "_TaxonomyInput.xml";
            if (File.Exists(taxInputFP))
                taxInputFileContents = File.ReadAllText(taxInputFP);


            ErrorXML = ArtworkProducerWSobj.AutoPopulateOptions(ArtworkID, TextElementFilterXML, taxInputFileContents, false, OptionMode, out OptionsPopulated);
            return ErrorXML;
        }

        /// <summary>
        /// Reads the same optional taxonomy file as AutoPopulateOptions, then makes a long-running
        /// service call that populates options, generates the artwork and reports whether a job was
        /// stamped.
        /// </summary>
        public string PopulateOptionsAndGenerateArtwork(string ArtworkID, string OptionMode, out bool IsJobStamped)
        {
            string taxInputFP = null, taxInputFileContents = null;
            IsJobStamped = false;

            taxInputFP = ALSolutionCommon.GetTempPath(this.SessionID) + "\\" + ArtworkID + "_TaxonomyInput.xml";
            if (File.Exists(taxInputFP))
                taxInputFileContents = File.ReadAllText(taxInputFP);

            // The raised Timeout stays on the shared proxy, so later calls from this instance keep
            // it.
            ArtworkProducerWSobj.Timeout = 3600000;
            ErrorXML = ArtworkProducerWSobj.PopulateOptionsAndGenerateArtwork(ArtworkID, taxInputFileContents, false, OptionMode, out IsJobStamped);
            return ErrorXML;
        }


        /// <summary>
        /// Sends the optional taxonomy file contents with the artwork ID. UpdatedList is ref, so
        /// the service can both read it and replace it.
        /// </summary>
        public string UpdateArtworkForDAMChanges(string ArtworkID,  ref string UpdatedList)
        {
            string taxInputFP = ALSolutionCommon.GetTempPath(this.SessionID) + "\\" + ArtworkID + "_TaxonomyInput.xml";
            string taxInputFileContents = null;

            if (File.Exists(taxInputFP))
                taxInputFileContents = File.ReadAllText(taxInputFP);

            ErrorXML = ArtworkProducerWSobj.UpdateArtworkForDAMChanges(ArtworkID, taxInputFileContents, false, ref UpdatedList);
            return ErrorXML;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Changes the src value of image tag to location of the files in which the artwork has been saved
        /// </summary>
        /// <param name="HTMLPath">Path of the artwork HTML file</param>
        /// <param name="xpNav_ArtworkDtls">Navigator over the artwork and format details</param>
        /// <returns>returns the prepared HTML, or in preview mode the path of the saved HTML file</returns>
        private string PrepareHTMLToRender(string HTMLPath, XPathNavigator xpNav_ArtworkDtls, string ArtworkID, string ArtworkName, string FormatID, string DestJobPath, string Mode, Page PageObj)
        {
            // Loads the HTML as XML and fills every element whose id starts with ALTAG_GE_
            // (graphics) or ALTAG_TE_ (text), adding attributes and click handlers to the editable
            // ones. It also points relative images at the download URL and, in edit mode, moves
            // anchors' href into alhref. In edit mode it registers hidden fields and returns the
            // HTML text; in preview mode it saves the document and returns its path. The file must
            // be well-formed XML once the root attributes are removed, or LoadXml throws.
            string DestJobImagesPath = DestJobPath + @"\images\";
            string TagValuesXML = null;
            XmlDocument doc = new XmlDocument();
            string HTMLContent = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_TagValues = null;
            StringBuilder sbIDList = new StringBuilder();
            FileFacade ObjFileFacade = null;
            FileTransfer objTransfer = null;

            string NewPath = null;
            string EditRelativePath = null;
            string PopRelativePath = null;
            string ElementType = null;
            string srcGatewayPath = null;

            string htmlSubstr = null;
            bool Isdoctype_HTML_XHTML1_0_Transitional = false;

            ObjFileFacade = new FileFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            objTransfer = new FileTransfer(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);


            // Reads the whole file as text, so the root tag's attributes can be cut out before
            // parsing.
            HTMLContent = System.IO.File.ReadAllText(HTMLPath);

            // Looks for the lowercase root tag first and records which casing was found, because
            // the end of the method restores the attributes on <html> or <HTML> accordingly.
            int HeadStart = HTMLContent.IndexOf("<html", 0);

            if (HeadStart < 0)
            {
                HeadStart = HTMLContent.IndexOf("<HTML", 0);
            }
            else
            {
                Isdoctype_HTML_XHTML1_0_Transitional = true;
            }

            if (HeadStart >= 0)
            {
                // Moves past the five characters of "<html", so the slice starts at the attribute
                // text.
                HeadStart = HeadStart + 5;
            }

            if (HeadStart > 0)
            {
        
                // For <html lang="en" dir="ltr">, htmlSubstr keeps ` lang="en" dir="ltr"` and the
                // content is left with <html>. For a bare <html> the > sits right at HeadStart and
                // nothing is removed. Cutting the root attributes also removes any default xmlns,
                // which would otherwise put every element in a namespace that the unprefixed XPath
                // queries below do not match.
                int HeadEndTag = HTMLContent.IndexOf(">", HeadStart);

                if (HeadEndTag > HeadStart)
                {
                        htmlSubstr = HTMLContent.Substring(HeadStart, HeadEndTag - HeadStart);
                    HTMLContent = HTMLContent.Remove(HeadStart, HeadEndTag - HeadStart);
                }
            }
           

            // The page is parsed without resolving external resources.
            doc.XmlResolver = null;
            doc.LoadXml(HTMLContent);

            // A new facade with the same session fetches the tag values, which also copies each
            // graphic tag's file into the download folder and rewrites the value to its local
            // path. An error from that call is returned as this method's result.
            ArtworkFacade objArtFac = new ArtworkFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            string status = objArtFac.GetTagValuesForArtwork(ArtworkID, out TagValuesXML);

            if (status != null)
                return status;

            // The tag values are queried through their own navigator, separate from the artwork
            // details passed in.
            xpDoc = new System.Xml.XPath.XPathDocument(new StringReader(TagValuesXML));
            xpNav_TagValues = xpDoc.CreateNavigator();

            //Saving all ID's used in Html
            List<string> lstIDLstSet = new List<string>();
            // hsSetElements maps each set collection ID to its tag ids joined by $AL$; for
            // example, collection 7 holding ALTAG_GE_logo and then ALTAG_TE_title gives
            // "ALTAG_GE_logo$AL$ALTAG_TE_title". The list keeps the same tag id from being
            // appended to sbIDList twice.
            Hashtable hsSetElements = new Hashtable();

            // The XPath starts-with test is case-sensitive, so only ids beginning exactly with
            // ALTAG_GE_ are collected. The case-insensitive check below therefore passes for every
            // element collected here.
            XmlNodeList GraphicTagList = doc.SelectNodes("//* [starts-with(@id,'ALTAG_GE_')]");
            for (int i = 0; i < GraphicTagList.Count; i++)
            {
                // The popup paths are reset for each element, so values from the previous tag
                // never carry over into this one.
                EditRelativePath = "";
                PopRelativePath = "";
                XmlElement elem = (XmlElement)GraphicTagList[i];
                string GraphicTagID = elem.GetAttribute("id");
                if (!string.IsNullOrEmpty(GraphicTagID))
                {
                    if (GraphicTagID.StartsWith("ALTAG_GE_", StringComparison.InvariantCultureIgnoreCase))
                    {

                        // The format's tag name is upper-cased with translate and compared with
                        // the upper-cased id, so ALTAG_GE_logo matches a GRAPHICTAGNAME of
                        // altag_ge_Logo. An element without a matching graphic definition is left
                        // untouched.
                        XPathNavigator xpNav_GraphicElement = xpNav_ArtworkDtls.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT [translate(GRAPHICTAGNAME/text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + GraphicTagID.ToUpper() + "']");
                        if (xpNav_GraphicElement != null)
                        {
                            // These child fields are read without null checks, so every matched
                            // graphic definition must carry GRAPHICELEMENTID, ISHIDDEN,
                            // ALLOWEXTERNALFILEUPLOAD, ALLOWASSETSELECTION and BELONGSTOSET.
                            string TagID = xpNav_GraphicElement.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                            string IsHidden = xpNav_GraphicElement.SelectSingleNode("ISHIDDEN").InnerXml;
                            string AllowImgUpload = xpNav_GraphicElement.SelectSingleNode("ALLOWEXTERNALFILEUPLOAD").InnerXml;
                            string AllowAsset = xpNav_GraphicElement.SelectSingleNode("ALLOWASSETSELECTION").InnerXml;

                            string BelongsToSet = xpNav_GraphicElement.SelectSingleNode("BELONGSTOSET").InnerXml;
                            // BELONGSTOSET equal to "1" makes the element a SET for popup sizing;
                            // any other value, including empty, means GRAPHIC.
                            if (BelongsToSet == "1")
                            {
                                ElementType = "SET";
                            }
                            else
                            {
                                ElementType = "GRAPHIC";
                            }
                            // The companion facade fills both paths by ref from the element type
                            // and definition. They are embedded later as the last two TagClk
                            // arguments.
                            this.ObjAPFacade.GetEditPopupHeightWidth(ElementType, xpNav_GraphicElement, ref PopRelativePath, ref EditRelativePath);

                            // A stored value for this graphic, matched on its ID attribute, takes
                            // precedence; without one the element falls back to the definition's
                            // ORIGINALFILE image.
                            XPathNavigator xpNav_GraphicElementValue = xpNav_TagValues.SelectSingleNode("ARTWORK/GRAPHICTAGS/TAG [@ID='" + TagID + "']");

                            if (xpNav_GraphicElementValue == null)
                            {
                                // Only definitions with an ORIGINALFILE entry get a default image;
                                // other elements keep their template source.
                                XPathNavigator xpNav_OriginalFileInfo = xpNav_GraphicElement.SelectSingleNode("FILESYSTEM/FILE [FIELDNAME/text()='ORIGINALFILE']");
                                if (xpNav_OriginalFileInfo != null)
                                {
                                    NewPath = null;
                                    // The ORIGINALFILE entry is resolved by FileFacade and then
                                    // renamed into a transfer request that copies it to
                                    // DestJobPath\images\ under a new GUID .jpg name.
                                    string strFileXML = "<FILESYSTEM>" + "<FILE FileRequired='YES'>" + xpNav_OriginalFileInfo.InnerXml + "</FILE></FILESYSTEM>";
                                    status = ObjFileFacade.GetFile(ref strFileXML);
                                    objTransfer.GetFilePath = ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID);
                                    strFileXML = strFileXML.Replace("<PATH>", "<SOURCEPATH>");
                                    strFileXML = strFileXML.Replace("</PATH>", "</SOURCEPATH>");
                                    //Getting the filename and changing to jpg format
                                    strFileXML = strFileXML.Insert(strFileXML.IndexOf("</FILE>"), "<DESTINATIONPATH>" + DestJobImagesPath + System.Guid.NewGuid().ToString() + ".jpg</DESTINATIONPATH>");
                                    status = objTransfer.GetFile(ref strFileXML);
                                    // NEWPATH from the transfer is the copy's real location, and
                                    // only its file name is used in the URL.
                                    NewPath = ALCommon.GetInnerValue(ref strFileXML, "<NEWPATH>", "</NEWPATH>");

                                    srcGatewayPath = ALSolutionCommon.GetHTTPDownloadFilePath(this.TenantName, this.SessionID);

                                    // The URL has the form <HTTP download
                                    // path>/<ArtworkID>/images/<encoded file name>. UrlEncode
                                    // writes spaces as +, and the Replace turns them back into
                                    // spaces, so "my logo.jpg" stays "my logo.jpg", while a
                                    // literal + has already been encoded as %2b and is not
                                    // affected.
                                    srcGatewayPath = srcGatewayPath + "/" + ArtworkID + "/images/" + System.Web.HttpUtility.UrlEncode(System.IO.Path.GetFileName(NewPath)).Replace("+", " ");

                                    NewPath = srcGatewayPath;

                                    // IMG elements get the URL as src. Any other element gets it
                                    // as a CSS background image, with the rest of its style kept.
                                    if (elem.Name.ToUpper() == "IMG")
                                    {
                                        elem.SetAttribute("src", NewPath);
                                    }
                                    else
                                    {
                                        if (elem.HasAttribute("style", ""))
                                        {
                                            string strStyle = elem.GetAttribute("style", "");
                                            // For
                                            // "color:red;background-image:url(a.png);width:5px"
                                            // the result is
                                            // "color:red;;width:5px;background-image:url('NEW');":
                                            // the old declaration up to its semicolon is cut out
                                            // and a new one appended. For
                                            // "color:red;background-image:url(a.png)" with no
                                            // later semicolon, the style is truncated at
                                            // background-image and becomes
                                            // "color:red;;background-image:url('NEW');".
                                            if (strStyle.Contains("background-image"))
                                            {
                                                string remString;
                                                string existingString;
                                                remString = strStyle.Substring(strStyle.IndexOf("background-image"));
                                                if (remString.Contains(";"))
                                                {
                                                    existingString = strStyle.Substring(0, strStyle.IndexOf("background-image"));
                                                    // Remove starts at index 0, because remString begins
                                                    // with background-image, and removes everything
                                                    // before the first semicolon, leaving that semicolon
                                                    // and the declarations after it.
                                                    remString = remString.Remove(remString.IndexOf("background-image"), remString.IndexOf(";"));
                                                    strStyle = existingString + remString;
                                                    strStyle = strStyle + ";background-image:url('" + NewPath + "');";
                                                }
                                                else
                                                {
                                                    strStyle = strStyle.Remove(strStyle.IndexOf("background-image"));
                                                    strStyle = strStyle + ";background-image:url('" + NewPath + "');";
                                                }

                                            }
                                            else
                                            {
                                                // A style without a background image gains one at
                                                // the end, preceded by a semicolon.
                                                strStyle = strStyle + ";background-image:url('" + NewPath + "');";
                                            }
                                            elem.SetAttribute("style", strStyle);

                                        }
                                        else
                                        {
                                            // An element without a style attribute gets only the
                                            // background declaration.
                                            string styleValue = "background-image:url('" + NewPath + "');";
                                            elem.SetAttribute("style", styleValue);
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // A stored value is the local path that GetTagValuesForArtwork
                                // wrote directly into the download folder. Its URL is therefore
                                // <HTTP download path>/<encoded file name>, with no ArtworkID or
                                // images segment, unlike the ORIGINALFILE case above.
                                string NodePath = xpNav_GraphicElementValue.Value;

                                string srcGatewayPathVal = ALSolutionCommon.GetHTTPDownloadFilePath(this.TenantName, this.SessionID);
                                srcGatewayPathVal = srcGatewayPathVal + "/" + System.Web.HttpUtility.UrlEncode(System.IO.Path.GetFileName(NodePath)).Replace("+", " ");

                                NodePath = srcGatewayPathVal;


                                // Applies the URL with the same src-or-background rules as the
                                // ORIGINALFILE branch.
                                if (elem.Name.ToUpper() == "IMG")
                                {
                                    elem.SetAttribute("src", NodePath);
                                }
                                else
                                {
                                    if (elem.HasAttribute("style", ""))
                                    {
                                        string strStyle = elem.GetAttribute("style", "");
                                        if (strStyle.Contains("background-image"))
                                        {
                                            string remString;
                                            string existingString;
                                            remString = strStyle.Substring(strStyle.IndexOf("background-image"));
                                            if (remString.Contains(";"))
                                            {
                                                existingString = strStyle.Substring(0, strStyle.IndexOf("background-image"));
                                                remString = remString.Remove(remString.IndexOf("background-image"), remString.IndexOf(";"));
                                                strStyle = existingString + remString;
                                                strStyle = strStyle + ";background-image:url('" + NodePath + "');";
                                            }
                                            else
                                            {
                                                strStyle = strStyle.Remove(strStyle.IndexOf("background-image"));
                                                strStyle = strStyle + ";background-image:url('" + NodePath + "');";
                                            }
                                        }
                                        else
                                        {
                                            strStyle = strStyle + ";background-image:url('" + NodePath + "');";
                                        }
                                        elem.SetAttribute("style", strStyle);
                                    }
                                    else
                                    {
                                        string styleValue = "background-image:url('" + NodePath + "');";
                                        elem.SetAttribute("style", styleValue);
                                    }
                                }
                            }
                            // A graphic becomes interactive only when it is not hidden and allows
                            // upload, asset selection or set editing. Otherwise it is marked
                            // ishidden="1" even when its ISHIDDEN flag is 0.
                            if ((IsHidden != "1") && ((AllowImgUpload == "1") || (AllowAsset == "1") || (BelongsToSet == "1")))
                            {
                                if (Mode.ToUpper() != "PREVIEWMODE")
                                {
                                    if ((PageObj != null))
                                    {
                                        // In edit mode with a page, a hidden field hdn_<element
                                        // ID> maps the stored ID to the HTML id, and mouse-over
                                        // and mouse-out handlers are attached.
                                        PageObj.ClientScript.RegisterHiddenField("hdn_" + TagID, GraphicTagID);
                                        elem.SetAttribute("onmouseover", "javascript:HandleMouseOverTag(this);");
                                        elem.SetAttribute("onmouseout", "javascript:HandleMouseOutTag(this);");
                                    }
                                }

                                elem.SetAttribute("ishidden", "0");
                                // Each interactive tag id is added to sbIDList once, with a
                                // leading $, so two tags give "$ALTAG_GE_a$ALTAG_GE_b". The string
                                // is registered as hdn_IDList at the end.
                                if (lstIDLstSet.Contains(GraphicTagID) == false)
                                {
                                    sbIDList.AppendFormat("${0}", GraphicTagID);
                                    lstIDLstSet.Add(GraphicTagID);
                                }
                                if (elem.Name.ToUpper() != "IMG")
                                {
                                    // Outside preview mode, an existing onclick on a non-IMG
                                    // element is copied to alonclick before TagClk replaces
                                    // onclick below.
                                    if ((string.Compare(Mode, "PREVIEWMODE", true) != 0))
                                    {
                                        if (elem.HasAttribute("onclick") == true)
                                            elem.SetAttribute("alonclick", elem.GetAttribute("onclick", ""));

                                    }

                                }

                                // The set collection ID is reached through SETELEMENT, SET and
                                // SETCOLLECTION, the nesting requested in the search template.
                                XPathNavigator xpNav_Set = xpNav_GraphicElement.SelectSingleNode("SETELEMENT_GRAPHICELEMENT/SETELEMENT/SET_SETELEMENT/SET/SETCOLLECTION_SET/SETCOLLECTION/SETCOLLECTIONID");

                                if (xpNav_Set != null)
                                {
                                    string strSetID = xpNav_Set.InnerXml;
                                    elem.SetAttribute("setid", strSetID);

                                    // Tags in the same collection build up one entry: each further
                                    // tag appends $AL$ and its id to the existing value.
                                    if (hsSetElements.Contains(strSetID))
                                    {
                                        hsSetElements[strSetID] = hsSetElements[strSetID] + "$AL$" + GraphicTagID;
                                    }
                                    else
                                    {
                                        hsSetElements.Add(strSetID, GraphicTagID);
                                    }

                                    // Set members call TagClk with the collection ID and type SET;
                                    // standalone graphics call it with their own element ID and
                                    // type GRAPHIC. Preview mode attaches no TagClk handler.
                                    if (Mode.ToUpper() != "PREVIEWMODE")
                                        elem.SetAttribute("onclick", "javascript:TagClk(this, '" + strSetID + "', 'SET', 'false','" + EditRelativePath + "','" + PopRelativePath + "');");
                                }
                                else
                                {
                                    if (Mode.ToUpper() != "PREVIEWMODE")
                                        elem.SetAttribute("onclick", "javascript:TagClk(this, '" + TagID + "', 'GRAPHIC', 'false','" + EditRelativePath + "','" + PopRelativePath + "');");
                                }

                            }
                            else
                            {
                                elem.SetAttribute("ishidden", "1");
                            }

                            // The link settings come from the value info filtered to this artwork
                            // in the search. They are applied whether or not the graphic is
                            // interactive.
                            XPathNavigator xpNav_GraphicElementValueInfo = xpNav_GraphicElement.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE");
                            if (xpNav_GraphicElementValueInfo != null)
                            {

                                string ShowURL = xpNav_GraphicElementValueInfo.SelectSingleNode("SHOWURL").InnerXml;
                                if (ShowURL == "1")
                                {
                                    string GraphicURL = xpNav_GraphicElementValueInfo.SelectSingleNode("URL").InnerXml;
                                    string URLProtocal = xpNav_GraphicElementValueInfo.SelectSingleNode("URLPROTOCOL").InnerXml;
                                    if (string.IsNullOrEmpty(URLProtocal))
                                    {
                                        URLProtocal = "http://";
                                    }
                                    string URLTarget = null;
                                    if (elem.Name.ToUpper() == "IMG")
                                    {
                                        // An image not already inside an a element is wrapped in a
                                        // new anchor. The parent name test is case-sensitive, so a
                                        // parent named A does not count as an anchor.
                                        if (elem.ParentNode.Name != "a")
                                        {
                                            XmlElement newElem = doc.CreateElement("a");
                                            XmlAttribute URLAttr = null;
                                            // Edit mode stores the link in alhref instead of href,
                                            // so the anchor keeps the link but has no href.
                                            // Preview mode uses a real href.
                                            if (string.Compare(Mode, "PREVIEWMODE", true) != 0)
                                            {
                                                URLAttr = doc.CreateAttribute("alhref");
                                            }
                                            else
                                            {
                                                URLAttr = doc.CreateAttribute("href");
                                            }
                                            XmlAttribute TargetAttr = doc.CreateAttribute("target");
                                            XmlAttribute IDAttr = doc.CreateAttribute("id");

                                            URLAttr.InnerXml = URLProtocal + GraphicURL;
                                            GraphicURL = xpNav_GraphicElementValueInfo.SelectSingleNode("URLTARGET").InnerXml;
                                            // A URLTARGET of SAME maps to _self; NEW and any other
                                            // value, including empty, map to _blank.
                                            switch (GraphicURL)
                                            {
                                                case "SAME":
                                                    TargetAttr.Value = "_self";
                                                    break;
                                                case "NEW":
                                                    TargetAttr.Value = "_blank";
                                                    break;
                                                default:
                                                    TargetAttr.Value = "_blank";
                                                    break;
                                            }
                                            // The anchor id is the image id prefixed with A_, for
                                            // example A_ALTAG_GE_logo.
                                            IDAttr.Value = "A_" + elem.Attributes["id"].Value;
                                            newElem.Attributes.Append(URLAttr);
                                            newElem.Attributes.Append(TargetAttr);
                                            newElem.Attributes.Append(IDAttr);
                                            // ReplaceChild puts the anchor where the image was and
                                            // detaches the image; AppendChild then places the
                                            // image inside the anchor.
                                            elem.ParentNode.ReplaceChild(newElem, elem);
                                            newElem.AppendChild(elem);
                                        }
                                        else
                                        {
                                            // For an image already inside an anchor, edit mode
                                            // adds alhref with the configured link and removes the
                                            // anchor's href, while preview mode overwrites or adds
                                            // href.
                                            if (string.Compare(Mode, "PREVIEWMODE", true) != 0)
                                            {
                                                XmlAttribute alURLAttr = doc.CreateAttribute("alhref");
                                                alURLAttr.InnerXml = URLProtocal + GraphicURL;
                                                elem.ParentNode.Attributes.Append(alURLAttr);
                                                elem.ParentNode.Attributes.Remove(elem.ParentNode.Attributes["href"]);
                                            }
                                            else
                                            {
                                                if (elem.ParentNode.Attributes["href"] != null)
                                                {
                                                    elem.ParentNode.Attributes["href"].InnerXml = URLProtocal + GraphicURL;
                                                }
                                                else
                                                {
                                                    XmlAttribute URLAttr = doc.CreateAttribute("href");
                                                    URLAttr.InnerXml = URLProtocal + GraphicURL;
                                                    elem.ParentNode.Attributes.Append(URLAttr);
                                                }
                                            }
                                            GraphicURL = xpNav_GraphicElementValueInfo.SelectSingleNode("URLTARGET").InnerXml;
                                            // An existing target receives the raw URLTARGET value
                                            // in edit mode and the mapped _self or _blank in
                                            // preview mode.
                                            if (elem.ParentNode.Attributes["target"] != null)
                                            {
                                                if (string.Compare(Mode, "PREVIEWMODE", true) != 0)
                                                {
                                                    elem.ParentNode.Attributes["target"].Value = GraphicURL;
                                                }
                                                else
                                                {
                                                    switch (GraphicURL)
                                                    {
                                                        case "SAME":
                                                            elem.ParentNode.Attributes["target"].Value = "_self";
                                                            break;
                                                        case "NEW":
                                                            elem.ParentNode.Attributes["target"].Value = "_blank";
                                                            break;
                                                        default:
                                                            elem.ParentNode.Attributes["target"].Value = "_blank";
                                                            break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                XmlAttribute TargetAttr = doc.CreateAttribute("target");
                                                // When the anchor has no target attribute, one is
                                                // created with the SAME or NEW mapping in both
                                                // modes.
                                                switch (GraphicURL)
                                                {
                                                    case "SAME":
                                                        TargetAttr.Value = "_self";
                                                        break;
                                                    case "NEW":
                                                        TargetAttr.Value = "_blank";
                                                        break;
                                                    default:
                                                        TargetAttr.Value = "_blank";
                                                        break;
                                                }
                                                elem.ParentNode.Attributes.Append(TargetAttr);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Non-image elements get a window.open call instead of an
                                        // anchor: in alonclick for edit mode, or in onclick for
                                        // preview. Appending an attribute whose name already
                                        // exists replaces the old one, so this takes the place of
                                        // an alonclick copied from the element's onclick earlier.
                                        XmlAttribute onClickAttr = null;
                                        if (string.Compare(Mode, "PREVIEWMODE", true) != 0)
                                        {
                                            onClickAttr = doc.CreateAttribute("alonclick");
                                        }
                                        else
                                        {
                                            onClickAttr = doc.CreateAttribute("onclick");
                                        }
                                        URLTarget = xpNav_GraphicElementValueInfo.SelectSingleNode("URLTARGET").InnerXml;
                                        // The script has the form
                                        // window.open('<protocol><url>','_self','') for SAME, and
                                        // '_blank' in place of '_self' otherwise.
                                        switch (URLTarget)
                                        {
                                            case "SAME":
                                                onClickAttr.InnerXml = "window.open('" + URLProtocal + GraphicURL + "','_self" + "','');";
                                                break;
                                            case "NEW":
                                                onClickAttr.InnerXml = "window.open('" + URLProtocal + GraphicURL + "','_blank" + "','');";
                                                break;
                                            default:
                                                onClickAttr.InnerXml = "window.open('" + URLProtocal + GraphicURL + "','_blank" + "','');";
                                                break;
                                        }
                                        elem.Attributes.Append(onClickAttr);
                                    }
                                }
                            }

                            // In edit mode every tagged graphic inside an anchor ends up with
                            // alhref. When none was set above, the href value, or an empty string
                            // when there is no href, is copied to alhref.
                            if (elem.ParentNode.Name == "a" && string.Compare(Mode, "PREVIEWMODE", true) != 0 && elem.ParentNode.Attributes["alhref"] == null)
                            {
                                XmlAttribute alHrefAttr = doc.CreateAttribute("alhref");
                                if (elem.ParentNode.Attributes["href"] != null)
                                {
                                    alHrefAttr.Value = elem.ParentNode.Attributes["href"].Value;
                                }
                                else
                                {
                                    alHrefAttr.Value = "";
                                }
                                elem.ParentNode.Attributes.Append(alHrefAttr);
                                // Removing href after the copy leaves the anchor with alhref only.
                                elem.ParentNode.Attributes.Remove(elem.ParentNode.Attributes["href"]);
                            }
                        }
                    }
                }
            }

            //handle other images - enables background image rendering of div tags
            string strImageSource = null;
            // Untagged images with relative sources are pointed at the artwork's download folder.
            // The test matches only the lowercase element name img.
            XmlNodeList lstImages = doc.SelectNodes("//img[not(starts-with(@id,'ALTAG_GE_'))]");
            foreach (XmlNode node in lstImages)
            {
                strImageSource = ((XmlElement)node).GetAttribute("src");
                if (isReplaceRequired(strImageSource))
                {
                    // For src images/bg.png the result is <HTTP download
                    // path>//<ArtworkID>//images/bg.png, with the parts joined by double slashes.
                    strImageSource = string.Format(@"{0}//{1}//{2}", ALSolutionCommon.GetHTTPDownloadFilePath(this.TenantName, this.SessionID), ArtworkID, strImageSource);
                    ((XmlElement)node).SetAttribute("src", strImageSource);
                }
            }

            // Text tags are collected with the same case-sensitive prefix rule as graphic tags.
            XmlNodeList TextTagList = doc.SelectNodes("//* [starts-with(@id,'ALTAG_TE_')]");

            // Clearing the list gives the text loop its own duplicate check, while sbIDList keeps
            // the graphic ids already appended.
            lstIDLstSet.Clear();

            for (int i = 0; i < TextTagList.Count; i++)
            {
                EditRelativePath = "";
                PopRelativePath = "";
                XmlElement elem = (XmlElement)TextTagList[i];

                string TextTagID = elem.GetAttribute("id");
                if (!string.IsNullOrEmpty(TextTagID))
                {
                    if (TextTagID.StartsWith("ALTAG_TE_", StringComparison.InvariantCultureIgnoreCase))
                    {

                        // Text definitions are matched by upper-casing TEXTTAGNAME, in the same
                        // way as graphic tag names.
                        XPathNavigator xpNav_TextElement = xpNav_ArtworkDtls.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FORMAT_TEXTELEMENT/TEXTELEMENT [translate(TEXTTAGNAME/text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + TextTagID.ToUpper() + "']");
                        if (xpNav_TextElement != null)
                        {
                            string TagID = xpNav_TextElement.SelectSingleNode("TEXTELEMENTID").InnerXml;

                            string IsHidden = xpNav_TextElement.SelectSingleNode("ISHIDDEN").InnerXml;
                            string BelongsToSet = xpNav_TextElement.SelectSingleNode("BELONGSTOSET").InnerXml;
                            // BELONGSTOSET "1" gives type SET for popup sizing; anything else
                            // gives TEXT.
                            if (BelongsToSet == "1")
                            {
                                ElementType = "SET";

                            }
                            else
                            {
                                ElementType = "TEXT";
                            }
                            this.ObjAPFacade.GetEditPopupHeightWidth(ElementType, xpNav_TextElement, ref PopRelativePath, ref EditRelativePath);




                            // The value is the VALUE child of the TAG whose ID attribute equals
                            // the text element ID. Without one, the template's own content stays
                            // in place.
                            XPathNavigator xpNav_TextElementValue = xpNav_TagValues.SelectSingleNode("ARTWORK/TEXTTAGS/TAG [@ID='" + TagID + "']" + "/VALUE");

                            if (xpNav_TextElementValue != null)
                            {
                                string DataType = xpNav_TextElement.SelectSingleNode("DATATYPE").InnerXml;
                                // With DATATYPE HTML, in any casing, the VALUE's text is parsed as
                                // markup: a VALUE holding &lt;b&gt;Hi&lt;/b&gt; has the text
                                // <b>Hi</b>, which becomes a real b element. Other types copy
                                // VALUE's inner markup as is, so the same VALUE would show the
                                // escaped text literally. In both cases the content must be
                                // well-formed, or the InnerXml assignment throws.
                                if (string.Compare(DataType, "HTML", true) == 0)
                                {
                                    elem.InnerXml = xpNav_TextElementValue.Value;
                                }
                                else
                                {
                                    elem.InnerXml = xpNav_TextElementValue.InnerXml;
                                }
                            }
                            // Text elements become interactive whenever ISHIDDEN is not "1";
                            // unlike graphics, there are no upload or asset conditions.
                            if (IsHidden != "1")
                            {
                                if (Mode.ToUpper() != "PREVIEWMODE")
                                {
                                    if (PageObj != null)
                                    {
                                        PageObj.ClientScript.RegisterHiddenField("hdn_" + TagID, TextTagID);
                                        elem.SetAttribute("onmouseover", "javascript:HandleMouseOverTag(this);");
                                        elem.SetAttribute("onmouseout", "javascript:HandleMouseOutTag(this);");
                                    }
                                }
                                elem.SetAttribute("ishidden", "0");
                                // A duplicate text id is added to sbIDList only once.
                                if (lstIDLstSet.Contains(TextTagID) == false)
                                {
                                    sbIDList.AppendFormat("${0}", TextTagID);
                                    lstIDLstSet.Add(TextTagID);
                                }
                                
						     	// Set membership for text follows the SETELEMENT_TEXTELEMENT path
						     	// and feeds the same hsSetElements map as graphics, so one
						     	// collection can hold both text and graphic tags.
						     	XPathNavigator xpNav_Set = xpNav_TextElement.SelectSingleNode("SETELEMENT_TEXTELEMENT/SETELEMENT/SET_SETELEMENT/SET/SETCOLLECTION_SET/SETCOLLECTION/SETCOLLECTIONID");

                                if (xpNav_Set != null)
                                {
                                    string strSetID = xpNav_Set.InnerXml;
                                    elem.SetAttribute("setid", strSetID);

                                    if (hsSetElements.Contains(strSetID))
                                    {
                                        hsSetElements[strSetID] = hsSetElements[strSetID] + "$AL$" + TextTagID;
                                    }
                                    else
                                    {
                                        hsSetElements.Add(strSetID, TextTagID);
                                    }

                                    // TagClk receives either the set collection ID with type SET
                                    // or the text element ID with type TEXT. Preview mode attaches
                                    // no handler.
                                    if (Mode.ToUpper() != "PREVIEWMODE")
                                        elem.SetAttribute("onclick", "javascript:TagClk(this,'" + strSetID + "', 'SET', 'false','" + EditRelativePath + "','" + PopRelativePath + "');");
                                }
                                else
                                {
                                    if (Mode.ToUpper() != "PREVIEWMODE")
                                        elem.SetAttribute("onclick", "javascript:TagClk(this,'" + TagID + "', 'TEXT', 'false','" + EditRelativePath + "','" + PopRelativePath + "');");
                                }
                            }
                            else
                            {

                                // Hidden text elements are flagged but keep any value filled in
                                // above.
                                elem.SetAttribute("ishidden", "1");
                            }
                        }
                    }
                }

            }

            // In edit mode every anchor's href is moved to alhref, so the rendered page has no
            // href to follow. XPath element names are case-sensitive, which is why a second pass
            // handles A.
            XmlNodeList anchors = doc.SelectNodes("descendant::a");

            foreach (XmlElement anchr in anchors)
            {
                IEnumerator attribs = anchr.Attributes.GetEnumerator();
                string attribVal = null;
                XmlAttribute attrib = null;
                // The href attribute is found by a case-insensitive name match, so HREF is moved
                // too. In preview mode both passes change nothing.
                if (string.Compare(Mode, "PREVIEWMODE", true) != 0)
                {
                    while (attribs.MoveNext())
                    {

                        XmlAttribute tempAttrib = (XmlAttribute)attribs.Current;
                        if (string.Compare(tempAttrib.Name, "href", true) == 0)
                        {
                            attribVal = tempAttrib.Value;
                            attrib = tempAttrib;
                            break;
                        }
                    }

                    // Only a non-empty href is moved: the attribute is removed and alhref is
                    // appended with the same value. An empty href stays in place.
                    if (!string.IsNullOrEmpty(attribVal))
                    {
                        if (attrib != null)
                            anchr.Attributes.Remove(attrib);
                        XmlAttribute alAttrib = doc.CreateAttribute("alhref");
                        alAttrib.Value = attribVal;
                        anchr.Attributes.Append(alAttrib);
                    }
                }
            }

            // Performs the same transfer for anchors written as upper-case A.
            anchors = doc.SelectNodes("descendant::A");
            foreach (XmlElement anchr in anchors)
            {
                IEnumerator attribs = anchr.Attributes.GetEnumerator();
                string attribVal = null;
                XmlAttribute attrib = null;
                if (string.Compare(Mode, "PREVIEWMODE", true) != 0)
                {
                    while (attribs.MoveNext())
                    {

                        XmlAttribute tempAttrib = (XmlAttribute)attribs.Current;
                        if (string.Compare(tempAttrib.Name, "href", true) == 0)
                        {
                            attribVal = tempAttrib.Value;
                            attrib = tempAttrib;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(attribVal))
                    {
                        if (attrib != null)
                            anchr.Attributes.Remove(attrib);
                        XmlAttribute alAttrib = doc.CreateAttribute("alhref");
                        alAttrib.Value = attribVal;
                        anchr.Attributes.Append(alAttrib);
                    }
                }
            }

            // In edit mode with a page, each set collection is exposed as a hidden field
            // set_<collection ID> holding its $AL$-joined tag ids.
            if (hsSetElements.Count > 0)
            {
                IDictionaryEnumerator setEnumerator = hsSetElements.GetEnumerator();
                while (setEnumerator.MoveNext())
                {
                    if (Mode.ToUpper() != "PREVIEWMODE" && PageObj != null)
                    {
                        PageObj.ClientScript.RegisterHiddenField("set_" + setEnumerator.Entry.Key, setEnumerator.Entry.Value.ToString());
                    }
                }
            }

            // Edit mode registers the id list and continues to return HTML text. Preview mode
            // saves the document into <download path>\<ArtworkID>\ under a new GUID .html name and
            // returns that file path, without putting the root attributes back.
            if (Mode.ToUpper() != "PREVIEWMODE")
            {
                if (PageObj != null)
                    PageObj.ClientScript.RegisterHiddenField("hdn_IDList", sbIDList.ToString());
            }
            else
            {
                string DestFileTobeCopied = ALSolutionCommon.GetDownloadFilePath(this.TenantName, this.SessionID) + @"\" + ArtworkID + @"\";
                if (!System.IO.Directory.Exists(DestFileTobeCopied))
                {
                    System.IO.Directory.CreateDirectory(DestFileTobeCopied);
                }
                DestFileTobeCopied = DestFileTobeCopied + System.Guid.NewGuid() + ".html";
                // doc.Save writes the document as it now stands, including the image URLs, link
                // attributes and ishidden flags set above.
                doc.Save(DestFileTobeCopied);
                return DestFileTobeCopied;
            }

            // Restores the root attributes cut out before parsing, using the casing recorded
            // earlier: lowercase when <html was found, otherwise <HTML. Every "<html>" occurrence
            // in the output is replaced, not only the root.
            if (Isdoctype_HTML_XHTML1_0_Transitional)
            {
                HTMLContent = doc.OuterXml;
                if (!string.IsNullOrEmpty(htmlSubstr))
                {
                    HTMLContent = HTMLContent.Replace("<html>", "<html" + htmlSubstr + ">");
                }
            }
            else
            {
                HTMLContent = doc.OuterXml;

                if (!string.IsNullOrEmpty(htmlSubstr))
                {
                    HTMLContent = HTMLContent.Replace("<HTML>", "<HTML" + htmlSubstr + ">");
                }
            }
            return HTMLContent ;
        }

        public static bool isReplaceRequired(string str_ImageSource)
        {
            bool blnRetVal = false;
            if (!string.IsNullOrEmpty(str_ImageSource))
            {
                str_ImageSource = str_ImageSource.ToUpper();
                // Upper-casing first makes the three prefix checks case-insensitive.
                if (!str_ImageSource.StartsWith("HTTP://") &&
                    !str_ImageSource.StartsWith("HTTPS://") &&
                    !str_ImageSource.StartsWith("FTP://"))
                {
                    blnRetVal = true;
                }
            }
            return blnRetVal;
        }

        #endregion




        /// <summary>
        /// Long-running generation call for the given job type. The service's error XML is returned
        /// unchanged.
        /// </summary>
        public string GenerateReadyToUseArtwork(string ArtworkID, string JobType)
        {
            // The raised Timeout stays on the shared proxy, so later calls from this instance keep
            // it.
            ArtworkProducerWSobj.Timeout = 3600000;
            ErrorXML = ArtworkProducerWSobj.GenerateReadyToUseArtwork(ArtworkID, JobType);
            return ErrorXML;
        }            
        /// <summary>
        /// Forwards the request to prepare the artwork cache and returns the service's error XML,
        /// which is null on success.
        /// </summary>
        public string PrepareArtworkCache(string ArtworkID)
        {
            ErrorXML = ArtworkProducerWSobj.PrepareArtworkCache(ArtworkID);
            return ErrorXML;
        }



    }
}
