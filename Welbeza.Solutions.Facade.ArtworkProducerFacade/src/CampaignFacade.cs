/*
 * Wraps the artwork producer web service for campaign records, so callers exchange XML strings
 * instead of building service requests themselves. The constructor fills one service header from
 * the session values and points one service proxy at the URL looked up for "ALArtworkProducerWS",
 * and every method reuses that proxy. Reads and writes first ask a FormFacade for field-collection
 * or form-data XML, then insert extra elements (timestamps, creator or modifier relations,
 * related-entity fields) just before a closing tag and send the result to the service. Most
 * methods return the first error XML they get or null, while UpdateCampaign passes on the
 * service's result as is. Each method writes a begin and an end log entry whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welbeza.WebServices.ALArtworkProducerWS;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// Defines the CampaignFacade class
    /// </summary>
    public class CampaignFacade : BaseFacade
    {
        /// <summary>
        /// Service proxy shared by all methods of this instance; it sends RequestHeader with each
        /// call.
        /// </summary>
        private Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ArtworkProducerWSobj;
        /// <summary>
        /// Header built once in the constructor, so a facade instance is bound to one session,
        /// user, tenant and language.
        /// </summary>
        private Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;
        private ALErrorCommon objError;

        /// <summary>
        /// Constructor to the CampaignFacade class
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        public CampaignFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            // Convert.ToUInt64 turns a null SessionID or UserID into 0, but text that is not an
            // unsigned number throws FormatException or OverflowException, which the catch
            // rethrows so construction fails.
            try
            {
                RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
                RequestHeader.SessionID = Convert.ToUInt64(SessionID);
                RequestHeader.UserID = Convert.ToUInt64(UserID);
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = CurrentLanguage;
                ArtworkProducerWSobj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
                ArtworkProducerWSobj.ALServiceHeaderValue = RequestHeader;
                // The endpoint is looked up by service name rather than left at the proxy's
                // default URL.
                ArtworkProducerWSobj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

                objError = new ALErrorCommon();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This method gets list of all campaigns in the system
        /// </summary>
        /// <param name="CampaignListXML"></param>
        /// <returns></returns>
        public string GetAllCampaigns(ref string CampaignListXML)
        {
            ListFacade objListFacade = null;
            string strErrorXml = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "Begin GetAllCampaigns");

                // The campaign list comes from the generic ListFacade under the list name
                // "ArtworkCampaignList", with null passed as the second argument to GetList.
                objListFacade = new ListFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage, this.SolutionName);
                strErrorXml = objListFacade.GetList(this.SolutionName, null, "ArtworkCampaignList", ref CampaignListXML);

                // On error the output XML is cleared, so a caller gets either the list or the
                // error XML, not both.
                if (strErrorXml != null)
                {
                    CampaignListXML = null;
                    return strErrorXml;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "End GetAllCampaigns");
            }
        }

        /// <summary>
        /// This method gets the artwork campaign based on ID passed
        /// </summary>
        /// <param name="CampaignID"></param>
        /// <param name="Mode"></param>
        /// <param name="FormInputXML"></param>
        /// <param name="objInfoList"></param>
        /// <param name="CampaignDetailsXML"></param>
        /// <returns></returns>
        public string GetCampaign(ulong CampaignID, string Mode, out string FormInputXML, out List<ObjectInfo> objInfoList,out string CampaignDetailsXML)
        {
            FormFacade objFormFacade = null;
            string strErrorXml = null;
            string strFormName = null;
            string strFieldCollectionXML = null;
            string strAllfieldsXml = null;

            // Out parameters are set before the try so every early return leaves them null.
            FormInputXML = null;
            objInfoList = null;
            CampaignDetailsXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "Begin GetCampaign");
                objFormFacade = new FormFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                // The comparison is case-sensitive: null, empty or exactly "READONLY" picks the
                // read-only form "ROCampaign", and any other value, including "CREATE" or
                // "readonly", picks "Campaign_Details".
                if (Mode == "READONLY" || Mode == "" || Mode == null)
                {
                    objFormFacade.FormName = "ROCampaign";
                }
                else
                {
                    objFormFacade.FormName = "Campaign_Details";
                }
                objFormFacade.SolutionName = this.SolutionName;
                objFormFacade.ShowConfiguredFields = false;
                // Fills strFieldCollectionXML with the form's field list; a non-null return is
                // error XML and ends the call before any service request.
                strAllfieldsXml = objFormFacade.GetSearchAndFieldCollectionXML(ref strFormName, ref strFieldCollectionXML);
                if (strAllfieldsXml != null)
                    return strAllfieldsXml;

                // Create mode builds the data XML locally from the field list and never calls the
                // service; every other mode loads the stored campaign by ID.
                if (Mode == "CREATE")
                {
                    objFormFacade.CreateDataXML(strFieldCollectionXML, ref CampaignDetailsXML);
                }
                else
                {
                    // Asks for the modifier's user ID and each linked artwork page's ID and order
                    // in addition to the form fields, so the loaded details carry those relations.
                    string FieldCollectionXML = @"<RELATEDENTITYFIELDS NavigationPath='ARTWORKCAMPAIGN.CAMPAIGN_MODIFIER'><FIELD>USERID</FIELD></RELATEDENTITYFIELDS>
                                        <RELATEDENTITYFIELDS NavigationPath='ARTWORKCAMPAIGN.CAMPAIGN_ARTWORKPAGE'><FIELD>ARTWORKPAGEID</FIELD><FIELD>ARTWORKPAGEORDER</FIELD></RELATEDENTITYFIELDS>";
                    // The extra fields go just before the closing FIELDCOLLECTION tag; if that tag
                    // is absent, IndexOf gives -1 and Insert throws ArgumentOutOfRangeException.
                    strFieldCollectionXML = strFieldCollectionXML.Insert(strFieldCollectionXML.IndexOf("</FIELDCOLLECTION>"), FieldCollectionXML);
                    strAllfieldsXml = ArtworkProducerWSobj.GetCampaign(CampaignID, strFieldCollectionXML,out CampaignDetailsXML);
                }
                // In create mode strAllfieldsXml is still null from the check above, so this check
                // only acts on the result of the service call.
                if (strAllfieldsXml != null)
                    return strAllfieldsXml;

                // Turns the campaign data into form input XML and the object info list, using the
                // same Mode that chose the form.
                strErrorXml = objFormFacade.GetFormInputXML(Mode, CampaignDetailsXML, ref FormInputXML, ref objInfoList);
                if (strErrorXml != null)
                {
                    return strErrorXml;
                }
                 return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "End GetCampaign");
            }
        }

        /// <summary>
        /// This method deletes the passed campaign
        /// </summary>
        /// <param name="CampaignIDList"></param>
        /// <returns></returns>
        public string DeleteCampaign(string CampaignIDList)
        {
            string strErrorXml = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "Begin DeleteCampaign");
                // The ID list is passed on as one string; this facade neither splits nor checks
                // it.
                strErrorXml = ArtworkProducerWSobj.DeleteCampaign(CampaignIDList);
                
                if (strErrorXml != null)
                {
                    return strErrorXml;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "End DeleteCampaign");
            }
 
        }

        /// <summary>
        /// This method is to update campaign
        /// </summary>
        /// <param name="objFormControl"></param>
        /// <param name="objInfo"></param>
        /// <param name="ModifierID"></param>
        /// <returns></returns>
        public string UpdateCampaign(ref Welbeza.CustomControls.Form objFormControl, ref List<ObjectInfo> objInfo, string ModifierID)
        {
            FormFacade objFormFacade = null;
            string strErrorXml = null;
            string strCampaignXML = null;
            StringBuilder strBuild = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "Begin UpdateCampaign");
                objFormFacade = new FormFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
               
                // Updates always use the editable form, whatever mode the campaign was shown in.
                objFormFacade.FormName = "Campaign_Details";
               
                objFormFacade.SolutionName = this.SolutionName;
                // Unlike CreateCampaign, this sets ReturnOnlyRelatedInfo and passes the caller's
                // objInfo list to GetFormDataXML.
                objFormFacade.ReturnOnlyRelatedInfo = true;
                // An error returned here ends the call before the update is sent.
                strErrorXml = objFormFacade.GetFormDataXML("Edit", "DATAFIELD", objFormControl, objInfo, ref strCampaignXML);
                if (strErrorXml != null)
                    return strErrorXml;

                // The modification stamp uses the local clock, unpadded: 5 May at 09:07:03 gives
                // DAY 5, MONTH 5, HOUR 9, MINUTE 7, SECOND 3 inside MODIFIEDON.
                strBuild = new StringBuilder();
                strBuild.Append("<MODIFIEDON>");
                strBuild.Append("<DAY>");
                strBuild.Append(System.DateTime.Now.Day);
                strBuild.Append("</DAY>");

                strBuild.Append("<MONTH>");
                strBuild.Append(System.DateTime.Now.Month);
                strBuild.Append("</MONTH>");

                strBuild.Append("<YEAR>");
                strBuild.Append(System.DateTime.Now.Year);
                strBuild.Append("</YEAR>");

                strBuild.Append("<HOUR>");
                strBuild.Append(System.DateTime.Now.Hour);
                strBuild.Append("</HOUR>");

                strBuild.Append("<MINUTE>");
                strBuild.Append(System.DateTime.Now.Minute);
                strBuild.Append("</MINUTE>");

                strBuild.Append("<SECOND>");
                strBuild.Append(System.DateTime.Now.Second);
                strBuild.Append("</SECOND>");

                strBuild.Append("</MODIFIEDON>");

                // With no known modifier the current user is linked. With a different modifier,
                // e.g. ModifierID "3" and UserID "7", user 3 is unlinked and user 7 linked. When
                // they are equal nothing is added, as the relation already points at this user.
                if (ModifierID == null)
                    strBuild.Append("<CAMPAIGN_MODIFIER TYPE='RELATION'>" + this.UserID + "</CAMPAIGN_MODIFIER>");
                else
                {
                    if (this.UserID != ModifierID)
                    {
                        strBuild.Append("<CAMPAIGN_MODIFIER TYPE='RELATION' DISASSOCIATE='TRUE'>" + ModifierID + "</CAMPAIGN_MODIFIER>");
                        strBuild.Append("<CAMPAIGN_MODIFIER TYPE='RELATION'>" + this.UserID + "</CAMPAIGN_MODIFIER>");
                    }
                }

                // The stamp and relation elements go just before the closing ARTWORKCAMPAIGN tag;
                // a missing tag makes IndexOf return -1 and Insert throw.
                strCampaignXML = strCampaignXML.Insert(strCampaignXML.IndexOf("</ARTWORKCAMPAIGN>"), strBuild.ToString());
                // The service may rewrite strCampaignXML through ref, but only its returned error
                // XML leaves this method.
                strErrorXml = ArtworkProducerWSobj.UpdateCampaign(ref strCampaignXML);
                return strErrorXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "End UpdateCampaign");
            }
        }

        /// <summary>
        /// This method is to create campaign
        /// </summary>
        /// <param name="objFormControl"></param>
        /// <param name="newCampaignID"></param>
        /// <returns></returns>
        public string CreateCampaign(ref Welbeza.CustomControls.Form objFormControl, out string newCampaignID)
        {
            FormFacade objFormFacade = null;
            string strErrorXml = null;
            string strCampaignXML = null;
            newCampaignID = null;
            StringBuilder strBuild = null; ;
            StringBuilder strDTG = null;
            int startIdx, endIdx;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "Begin CreateCampaign");
                objFormFacade = new FormFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                
                // New campaigns always use the editable form.
                objFormFacade.FormName = "Campaign_Details";
               
                objFormFacade.SolutionName = this.SolutionName;
                // In create mode the object list is null, and an error returned here ends the
                // call before the campaign is created.
                strErrorXml = objFormFacade.GetFormDataXML("Create", "DATAFIELD", objFormControl, null, ref strCampaignXML);
                if (strErrorXml != null)
                    return strErrorXml;

                // strDTG holds the timestamps and strBuild collects them with the creator
                // relation, so both go into one insertion.
                strBuild = new StringBuilder();
                strDTG = new StringBuilder();


                // A new campaign gets both CREATEDON and MODIFIEDON from the local clock, so it
                // starts with matching creation and modification stamps.
                strDTG.Append("<CREATEDON>");
                strDTG.Append("<DAY>");
                strDTG.Append(System.DateTime.Now.Day);
                strDTG.Append("</DAY>");

                strDTG.Append("<MONTH>");
                strDTG.Append(System.DateTime.Now.Month);
                strDTG.Append("</MONTH>");

                strDTG.Append("<YEAR>");
                strDTG.Append(System.DateTime.Now.Year);
                strDTG.Append("</YEAR>");

                strDTG.Append("<HOUR>");
                strDTG.Append(System.DateTime.Now.Hour);
                strDTG.Append("</HOUR>");

                strDTG.Append("<MINUTE>");
                strDTG.Append(System.DateTime.Now.Minute);
                strDTG.Append("</MINUTE>");

                strDTG.Append("<SECOND>");
                strDTG.Append(System.DateTime.Now.Second);
                strDTG.Append("</SECOND>");

                strDTG.Append("</CREATEDON>");

                strDTG.Append("<MODIFIEDON>");
                strDTG.Append("<DAY>");
                strDTG.Append(System.DateTime.Now.Day);
                strDTG.Append("</DAY>");

                strDTG.Append("<MONTH>");
                strDTG.Append(System.DateTime.Now.Month);
                strDTG.Append("</MONTH>");

                strDTG.Append("<YEAR>");
                strDTG.Append(System.DateTime.Now.Year);
                strDTG.Append("</YEAR>");

                strDTG.Append("<HOUR>");
                strDTG.Append(System.DateTime.Now.Hour);
                strDTG.Append("</HOUR>");

                strDTG.Append("<MINUTE>");
                strDTG.Append(System.DateTime.Now.Minute);
                strDTG.Append("</MINUTE>");

                strDTG.Append("<SECOND>");
                strDTG.Append(System.DateTime.Now.Second);
                strDTG.Append("</SECOND>");

                strDTG.Append("</MODIFIEDON>");


                strBuild.Append(strDTG.ToString());
                // Only a creator relation to the current user is added here; the modifier relation
                // is first set by UpdateCampaign.
                strBuild.Append("<CAMPAIGN_CREATOR TYPE='RELATION'>" + this.UserID + "</CAMPAIGN_CREATOR>");

                strCampaignXML = strCampaignXML.Insert(strCampaignXML.IndexOf("</ARTWORKCAMPAIGN>"), strBuild.ToString());
                // On success the service writes the stored record back through ref, and the new
                // CAMPAIGNID is read from that text below.
                strErrorXml = ArtworkProducerWSobj.CreateCampaign(ref strCampaignXML);
                if (strErrorXml == null)
                {
                    startIdx = 0;
                    endIdx = 0;
                    startIdx = strCampaignXML.IndexOf("<CAMPAIGNID>");
                    endIdx = strCampaignXML.IndexOf("</CAMPAIGNID>");

                    // The constant 12 is the length of "<CAMPAIGNID>". For
                    // "<CAMPAIGNID>42</CAMPAIGNID>", startIdx is 0 and endIdx is 14, giving
                    // Substring(12, 2), which is "42". A missing tag makes startIdx -1, and Substring
                    // then returns wrong text or throws.
                    newCampaignID = strCampaignXML.Substring(startIdx + 12, endIdx - (startIdx + 12));
                }
                else
                    return strErrorXml;
                // Reached only on success, with newCampaignID filled from the service's reply.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "CampaignFacade.cs", this.SessionID, "End CreateCampaign");
            }
        }
    }
}
