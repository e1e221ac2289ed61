/*
 * Wraps the artwork producer web service for designs. The constructor builds a proxy whose header
 * carries the session, user, tenant and language. Each method logs begin and end entries, returns
 * null on success or an error XML string, and rethrows exceptions. Listing goes through a
 * ListFacade filtered by campaign. Reading, creating and updating go through FormFacade, using the
 * RODesign form for read-only views and DesignDetails otherwise. Create and update add timestamp
 * and user relation elements to the form's data XML before sending it, and create then reads the
 * new DESIGNID from the XML left after the service call.
 */
#region namespace
using System;
using System.Collections.Generic;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;
#endregion

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class DesignFacade : BaseFacade
    {
        #region Private Variables
        private Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;
        private Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ALArtProducerWSObj;
        /// <summary>
        /// Used only when an ID or campaign argument fails the local null-or-empty check; its
        /// ErrorCollectionXML is what those methods return.
        /// </summary>
        ALErrorCommon objError;
        #endregion
        #region Constructor
        /// <summary>
        /// Convert.ToUInt64 on SessionID or UserID throws for non-numeric or out-of-range text, so
        /// construction fails before any service call can be made.
        /// </summary>
        public DesignFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            ALArtProducerWSObj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new ALErrorCommon();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// This method will return all designs
        /// </summary>
        /// <param name="DesignListXML">Designs list output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string GetAllDesigns(string CampaignID, ref string DesignListXML)
        {
            // A null or empty CampaignID returns the APFACADE_DESIGN_GETALLDESIGNS_INVALIDID error
            // XML without running a query. Otherwise the DesignList list is fetched with a filter
            // named $CAMPAIGNID$ set to the campaign ID.
            string strError = null;
            ListFacade objListFacade = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "Begin GetAllDesigns");

                // validating input
                if ((CampaignID != null) && (CampaignID != ""))
                {
                    // instantiating the object of List facade
                    objListFacade = new ListFacade(SessionID, UserID, TenantName, CurrentLanguage, SolutionName);

                    //Adding filter with current campaign id
                    objListFacade.AddFilter("$CAMPAIGNID$", CampaignID);

                    // Calling GetList Method of ListFacade
                    strError = objListFacade.GetList(base.SolutionName, null, "DesignList", ref DesignListXML);

                    // The list facade's result is returned as is. Because DesignListXML is by ref,
                    // an invalid CampaignID leaves the caller's existing value untouched.
                    return strError;
                }
                else
                {
                    objError.AppendError("APFACADE_DESIGN_GETALLDESIGNS_INVALIDID", this.GetType().ToString(), "GetAllDesigns", null, null);
                    strError = objError.ErrorCollectionXML;
                    return strError;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "End GetAllDesigns");
            }
        }
        /// <summary>
        /// This method will call the GetDesign()
        /// </summary>
        /// <param name="DesignID">Design Id input parameter</param>
        /// <param name="Mode">Mode input parameter</param>
        /// <param name="DesignDetailsXML">Designs output parameter</param>
        /// <param name="FormInputXML">FormInput output parameter</param>
        /// <param name="ObjInfoList">Object Info List output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string GetDesign(string DesignID, string Mode, out string DesignDetailsXML, out string FormInputXML, out List<ObjectInfo> ObjInfoList)
        {
            string strError = null;
            FormInputXML = null;
            DesignDetailsXML = null;
            ObjInfoList = null;
            FormFacade objFormFacade = null;
            string strSearchxml = null;
            string strFieldCollectionXML = null;

            try
            {

                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "Begin GetDesign");

                // A null or empty Mode becomes READONLY; any other value is upper-cased, so edit
                // and EDIT match.
                if ((Mode == null) || (Mode == "")) { Mode = "READONLY"; } else { Mode = Mode.ToUpper(); }

                // Because && binds tighter than ||, this reads as (EDIT or READONLY with a
                // non-empty DesignID) or CREATE. CREATE needs no ID. EDIT with an empty ID, or any
                // other mode such as VIEW, gets the invalid ID error.
                if (((Mode == "EDIT") || (Mode == "READONLY")) && ((DesignID != null) && (DesignID != "")) || (Mode == "CREATE"))
                {
                    //Get Collection
                    objFormFacade = null;
                    objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);

                    //Initialize Common FormName
                    if (Mode == "READONLY") { objFormFacade.FormName = "RODesign"; } else { objFormFacade.FormName = "DesignDetails"; }
                    objFormFacade.SolutionName = this.SolutionName;

                    // Unlike ArtworkPageFacade, no ConfigurationXML is set before this call. An
                    // error here skips the data and form input steps, and that error is what the
                    // method returns.
                    strError = objFormFacade.GetSearchAndFieldCollectionXML(ref strSearchxml, ref strFieldCollectionXML);

                    if (strError == null)
                    {
                        if (Mode == "CREATE")
                        {
                            strError = objFormFacade.CreateDataXML(strFieldCollectionXML, ref DesignDetailsXML);
                        }
                        else
                        {
                            // Edit and read-only loads also request the modifier's USERID, the
                            // linked artwork pages' ID and order, and the campaign ID. These are
                            // passed to InsertBefore, anchored at the closing FIELDCOLLECTION tag,
                            // on top of the configured fields.
                            string strExtraFieldsToGet = "<RELATEDENTITYFIELDS NavigationPath='DESIGN.DESIGN_MODIFIER'><FIELD>USERID</FIELD></RELATEDENTITYFIELDS>\r\n" +
                                                 "                                                 <RELATEDENTITYFIELDS NavigationPath='DESIGN.DESIGN_ARTWORKPAGE'><FIELD>ARTWORKPAGEID</FIELD><FIELD>ARTWORKPAGEORDER</FIELD></RELATEDENTITYFIELDS>\r\n" +
                                                 "                                                 <RELATEDENTITYFIELDS NavigationPath='DESIGN.CAMPAIGN_DESIGN'><FIELD>CAMPAIGNID</FIELD></RELATEDENTITYFIELDS>";
                            strFieldCollectionXML = ALCommon.InsertBefore(ref strFieldCollectionXML, "</FIELDCOLLECTION>", ref strExtraFieldsToGet);
                            // Reached only for EDIT or READONLY with a non-empty DesignID. The ID
                            // must still be numeric, because Convert.ToUInt64 throws on other
                            // text.
                            strError = ALArtProducerWSObj.GetDesign(Convert.ToUInt64(DesignID), strFieldCollectionXML, out DesignDetailsXML);
                        }

                        if (strError == null)
                        {
                            // Runs only when the design XML was obtained, so FormInputXML and
                            // ObjInfoList stay null after any earlier error.
                            strError = objFormFacade.GetFormInputXML(Mode, DesignDetailsXML, ref FormInputXML, ref ObjInfoList);
                        }
                    }

                    return strError;
                }
                else
                {
                    objError.AppendError("APFACADE_DESIGN_GETDESIGN_INVALIDID", this.GetType().ToString(), "GetDesign", null, null);
                    strError = objError.ErrorCollectionXML;
                    return strError;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "End GetDesign");
            }
        }
        /// <summary>
        /// This method will call the DeleteDesigns()
        /// </summary>
        /// <param name="DesignID">Design ID input parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string DeleteDesigns(string DesignID)
        {
            string strError = null;
            try
            {

                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "Begin DeleteDesigns");

                if ((DesignID != null) && (DesignID != ""))
                {
                    // The ID goes to the service as a plain string with no numeric conversion, so
                    // its format is not checked here.
                    strError = ALArtProducerWSObj.DeleteDesigns(DesignID);
                    return strError;
                }
                else
                {
                    objError.AppendError("APFACADE_DESIGN_DELETEDESIGNS_INVALIDID", this.GetType().ToString(), "DeleteDesigns", null, null);
                    strError = objError.ErrorCollectionXML;
                    return strError;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "End DeleteDesigns");
            }
        }

        /// <summary>
        /// Create design
        /// </summary>
        /// <param name="CampaignID">Campaign Id input parameter</param>
        /// <param name="DesignID">DesignID output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string CreateDesign(string CampaignID, ref Welbeza.CustomControls.Form FormControlObj, out string DesignID)
        {

            string strError = null;
            string strDesignDetails = null;
            StringBuilder strAuditXML = null;
            DateTime dt;
            FormFacade objFormFacade = null;
            DesignID = null;
            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "Begin CreateDesign");

                //Create Form Facade object
                objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFormFacade.FormName = "DesignDetails";
                objFormFacade.SolutionName = this.SolutionName;


                //Getting form data xml
                strError = objFormFacade.GetFormDataXML("Create", "DATAFIELD", FormControlObj, null, ref strDesignDetails);
                if (strError == null)
                {
                    //Appending audit xml
                    strAuditXML = new StringBuilder();
                    // The clock is read once into dt, so CREATEDON and MODIFIEDON get identical
                    // values. A create at 14:00:05 writes HOUR 14, MINUTE 0, SECOND 5 into both
                    // blocks.
                    dt = DateTime.Now;
                    strAuditXML.Append("<CREATEDON><DAY>"); strAuditXML.Append(dt.Day); strAuditXML.Append("</DAY><MONTH>"); strAuditXML.Append(dt.Month); strAuditXML.Append("</MONTH><YEAR>"); strAuditXML.Append(dt.Year);
                    strAuditXML.Append("</YEAR><HOUR>"); strAuditXML.Append(dt.Hour); strAuditXML.Append("</HOUR><MINUTE>"); strAuditXML.Append(dt.Minute); strAuditXML.Append("</MINUTE><SECOND>"); strAuditXML.Append(dt.Second); strAuditXML.Append("</SECOND></CREATEDON>");

                    strAuditXML.Append("<MODIFIEDON><DAY>"); strAuditXML.Append(dt.Day); strAuditXML.Append("</DAY><MONTH>"); strAuditXML.Append(dt.Month); strAuditXML.Append("</MONTH><YEAR>"); strAuditXML.Append(dt.Year);
                    strAuditXML.Append("</YEAR><HOUR>"); strAuditXML.Append(dt.Hour); strAuditXML.Append("</HOUR><MINUTE>"); strAuditXML.Append(dt.Minute); strAuditXML.Append("</MINUTE><SECOND>"); strAuditXML.Append(dt.Second); strAuditXML.Append("</SECOND></MODIFIEDON>");

                    // Only a null CampaignID skips the campaign relation; an empty string still
                    // produces an empty CAMPAIGN_DESIGN element.
                    if (CampaignID != null)
                        strAuditXML.Append("<CAMPAIGN_DESIGN TYPE='RELATION'>" + CampaignID + "</CAMPAIGN_DESIGN>");

                    // The creator is always the session's UserID, whatever the form contains.
                    strAuditXML.Append("<DESIGN_CREATOR TYPE='RELATION'>" + UserID + "</DESIGN_CREATOR>");

                    //Inserting audit xml to the dataXML
                    strDesignDetails = ALCommon.InsertBefore(ref strDesignDetails, "</DESIGN>", ref strAuditXML);

                    //Calling createdesign method of webservice
                    strError = ALArtProducerWSObj.CreateDesign(ref strDesignDetails);
                    if (strError != null)
                    {
                        return strError;
                    }
                }
                else
                {
                    return strError;
                }
                // Reached only when both the form read and the service call succeed. The ID is
                // taken from strDesignDetails as it stands after the by-ref service call.
                DesignID = ALCommon.GetInnerValue(ref strDesignDetails, "<DESIGNID>", "</DESIGNID>");


                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "End CreateDesign");
            }
        }

        /// <summary>
        /// Update design
        /// </summary>
        /// <param name="PreviousModifierID">PreviousModifierID input parameter</param>
        /// <param name="FormControlObj">FormControlObj input and output parameter</param>
        /// <param name="ObjInfoList">Object information list input and output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string UpdateDesign(string PreviousModifierID, ref Welbeza.CustomControls.Form FormControlObj, ref List<ObjectInfo> ObjInfoList)
        {

            string strError = null;
            string strDesignDetails = null;
            StringBuilder strAuditXML = null;
            DateTime dt;
            FormFacade objFormFacade = null;
            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "Begin UpdateDesign");
                // Create Form Facade object
                objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFormFacade.FormName = "DesignDetails";
                objFormFacade.SolutionName = this.SolutionName;
                // Set only on this update path; the create and read paths do not set it.
                objFormFacade.ReturnOnlyRelatedInfo = true;
                //Getting form data xml
                strError = objFormFacade.GetFormDataXML("EDIT", "DATAFIELD", FormControlObj, ObjInfoList, ref strDesignDetails);
                if (strError == null)
                {
                    //Appending audit xml
                    strAuditXML = new StringBuilder();
                    // Only a MODIFIEDON block is built here; CREATEDON is sent by CreateDesign
                    // alone.
                    dt = DateTime.Now;
                    strAuditXML.Append("<MODIFIEDON><DAY>"); strAuditXML.Append(dt.Day); strAuditXML.Append("</DAY><MONTH>"); strAuditXML.Append(dt.Month); strAuditXML.Append("</MONTH><YEAR>"); strAuditXML.Append(dt.Year);
                    strAuditXML.Append("</YEAR><HOUR>"); strAuditXML.Append(dt.Hour); strAuditXML.Append("</HOUR><MINUTE>"); strAuditXML.Append(dt.Minute); strAuditXML.Append("</MINUTE><SECOND>"); strAuditXML.Append(dt.Second); strAuditXML.Append("</SECOND></MODIFIEDON>");

                    // With a previous modifier, the old DESIGN_MODIFIER relation is sent flagged
                    // DISASSOCIATE='TRUE' before the new one for the current UserID. An empty
                    // PreviousModifierID sends only the new relation.
                    if (!string.IsNullOrEmpty(PreviousModifierID))
                        strAuditXML.Append("<DESIGN_MODIFIER TYPE='RELATION' DISASSOCIATE='TRUE'>" + PreviousModifierID + "</DESIGN_MODIFIER>");

                    strAuditXML.Append("<DESIGN_MODIFIER TYPE='RELATION'>" + UserID + "</DESIGN_MODIFIER>");

                    //Inserting audit xml to the dataXML
                    int indexOfTag = strDesignDetails.IndexOf("</DESIGN>");
                    // indexOfTag is -1 when the data XML has no closing DESIGN tag. Insert then
                    // throws ArgumentOutOfRangeException, which the catch rethrows.
                    strDesignDetails = strDesignDetails.Insert(indexOfTag, strAuditXML.ToString());

                    //Calling update design method of webservice
                    strError = ALArtProducerWSObj.UpdateDesign(ref strDesignDetails);
                    if (strError != null)
                    {

                        return strError;
                    }
                }
                else
                {
                    return strError;
                }
                // Reached only after both the form read and the service update return null.
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "DesignFacade.cs", base.SessionID, "End UpdateDesign");
            }
        }

        #endregion
    }
}
