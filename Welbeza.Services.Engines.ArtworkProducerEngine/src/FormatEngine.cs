/*
 * Creates, updates, reads and deletes artwork format records through OMInterface calls, and keeps
 * related records in step: a delete privilege for the creator, a default artwork page and element
 * group, a document section named after the design's campaign and design, and format cache
 * entries. Methods return null on success and error-collection XML otherwise, mostly gathered in
 * the shared objEngineError field. The HTML variants also parse the format's stored HTML file,
 * turn elements whose id starts with ALTAG_TE_ or ALTAG_GE_ into text and graphic elements, and
 * store a new format status. The ElementGroupID field carries the default group id from
 * CreateFormat or GetDefaultElementGroup into that parsing step.
 */
using System;
using Welbeza.Framework;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Collections;
using System.Security;
using static Welbeza.Services.Engines.ArtworkProducerEngine.ArtworkProducerEngine;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// FormatEngine extends ALBaseEngine, whose constructor receives the user id, language and
    /// tenant name that the calls here forward to OMInterface, the other engines, the cache and the
    /// log.
    /// </summary>
    public class FormatEngine : ALBaseEngine 
    {
        private ArtworkProducerCommon ApCommonObj;
        /// <summary>
        /// Error collector shared by the methods of one instance. Each method that sets it replaces
        /// it on entry. This includes DeleteFormatForSectionError and the two-argument UpdateFormat
        /// when they run nested inside another method, so after such a call the outer method
        /// appends to the collector the inner call created. CreateFormat_HTML and UpdateFormat_HTML
        /// never create one. They append to whatever the CreateFormat or UpdateFormat call they
        /// start with left here.
        /// </summary>
        private ALErrorCommon objEngineError;
        /// <summary>
        /// Holds the error XML built by the last catch block on this instance. Each catch passes
        /// its current value to AppendError as the prior error and then overwrites it with the new
        /// collection XML, so the value persists between calls.
        /// </summary>
        private string ReturnErrorXML;
        /// <summary>
        /// Id of the default element group. CreateFormat sets it from the page XML returned by
        /// CreateArtworkPage, and UpdateFormat_HTML sets it through GetDefaultElementGroup; both
        /// paths then hand it to ExtractTextAndGraphicTags_HTML. CreateFormatWithElements declares
        /// a local of the same name, so its own reads use the local, although the CreateFormat call
        /// inside it still sets this field.
        /// </summary>
        private string ElementGroupID;
        private string PageName = " Page";
        private string GroupName = " Group";
        /// <summary>
        /// Holds only the backslash. The format, campaign and design names pass through
        /// RepalceUnwantedCharacter with this set before they become section names. The section
        /// path built in the create methods uses a backslash between its campaign and design parts.
        /// </summary>
        private char[] CharToReplace = new char[] { '\\' };

        /// <summary>
        /// The parameterless constructor leaves user, language and tenant at whatever the base
        /// class holds by default.
        /// </summary>
        public FormatEngine()
        {
            ApCommonObj = new ArtworkProducerCommon();
        }

        /// <summary>Constructor for FormatEngine with UserID and Language as input parameters</summary>
        public FormatEngine(UInt64 UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            ApCommonObj = new ArtworkProducerCommon(UserID, Language,TenantName);
        }

        /// <summary>CreateFormat is parsing the input xml and calls respective method to do actual work.</summary>
        /// <param name="FormatXML">Format xml containing the format properties.</param>
        public string CreateFormat(ref string FormatXML)
        {
            // Shared status for the steps below: null means the last assigned step succeeded, and
            // any other value is error XML. The branches test it after the steps whose failure
            // they report.
            String retVal = null;
            string FormatID = null;
            string FormatName = null;
            string CreatedOn = null;
            ArtworkPageEngine ArtworkPageEngineObj = null;
            string ArtworkPageXML = null;
            StringBuilder ArtworkPageSb = null;
            string DesignID = null;
            DesignEngine DesignEngineObj = null;
            string FieldCollectionXML = null;
            string str;
            string DesignDetails = null;
            ArtworkProducerCommon objAPCommon = null;
            string SectionName = null;
            string ActualCampaignName = null;
            string ActualDesignName = null;
            string ActualFormatName = null;
            OMInterface OMInterfaceObj = null;
            OperationQueue opQueue = null;
            Operation op = null;
            string opQueueXML = null;
            StringBuilder AuthorisationXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine CreateFormat Starts");

                objEngineError = new ALErrorCommon();

                // CreateAndUpdateData with CREATEDATA writes the record and updates FormatXML
                // through the ref parameter. The FORMATID read next comes from that updated text,
                // so the new id has to be present in what it hands back.
                retVal = CreateAndUpdateData(ref FormatXML, "CREATEDATA", this.UserID, this.Language, this.TenantName);

                if (retVal == null)
                {
                    FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                    
                    #region "Create Authorization for Delete Privilege"
                    // Grants the DELETE privilege on the new FORMAT entity to the calling user.
                    // With FormatID 15 and user 7, the list holds one entry with OBJECTID 15,
                    // ACCESSORTYPE USER and ACCESSORID 7. This is built before the null check on
                    // FormatID, and AppendFormat writes a null argument as empty text, so a
                    // missing id yields an empty OBJECTID.
                    AuthorisationXML = new StringBuilder();
                    AuthorisationXML.Append("<AUTHORIZATION>");
                    AuthorisationXML.Append("<OBJECTINSTANCE>");
                    AuthorisationXML.AppendFormat("<OBJECTID>{0}</OBJECTID>", FormatID);
                    AuthorisationXML.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                    AuthorisationXML.Append("<OBJECTTYPENAME>FORMAT</OBJECTTYPENAME>");
                    AuthorisationXML.Append("<ACCESSCONTROLLIST>");
                    AuthorisationXML.Append("<ACCESSCONTROLENTRY>");
                    AuthorisationXML.AppendFormat("<PRIVILEGENAME>DELETE</PRIVILEGENAME>");
                    AuthorisationXML.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                    AuthorisationXML.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", this.UserID);
                    AuthorisationXML.Append("</ACCESSCONTROLENTRY>");
                    AuthorisationXML.Append("</ACCESSCONTROLLIST>");
                    AuthorisationXML.Append("</OBJECTINSTANCE>");
                    AuthorisationXML.Append("</AUTHORIZATION>");
                    OMInterfaceObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                    opQueue = new OperationQueue(true);
                    op = new Operation("AUTHORIZATION", "CREATE");
                    op.AddParameter("INPUTXML", AuthorisationXML.ToString());
                    opQueue.AddOperation(op);
                    opQueueXML = opQueue.Xml;
                    retVal = OMInterfaceObj.Execute(ref opQueueXML);
                    
                    #endregion "Create Authorization for Delete Privilege"

                    // Without an id, the whole page, design and section sequence is skipped, and
                    // the method returns whatever the authorization call put in retVal.
                    if (FormatID != null)
                    {
                        FormatName = ALCommon.GetInnerValue(ref FormatXML, "<FORMATNAME>", "</FORMATNAME>");
                        // The relation tag is looked up as written with single quotes first, then
                        // with double quotes, because the two lookups pass different opening-tag
                        // text. Any other spelling of the attribute leaves DesignID null.
                        DesignID = ALCommon.GetInnerValue(ref FormatXML, "<DESIGN_FORMAT TYPE='RELATION'>", "</DESIGN_FORMAT>");
                    
                        if (DesignID == null)
                        {
                            DesignID =ALCommon.GetInnerValue(ref FormatXML, "<DESIGN_FORMAT TYPE=\"RELATION\">", "</DESIGN_FORMAT>");
                        }

                        #region "Create default Page"

                        // Builds one ARTWORKPAGE request that nests the default ELEMENTGROUP as a
                        // relation, so a single CreateArtworkPage call creates both. Page name and
                        // title are the format name, a space and the localized AP_Page_Shared
                        // text; for format name Box and resource text Page, both become "Box
                        // Page". Page and group both get order 1 and ISDEFAULT 1, and the group
                        // flag is what GetDefaultElementGroup filters on later.
                        ArtworkPageSb = new StringBuilder();
                        ArtworkPageSb.Append("<ARTWORKPAGE>");
                        ArtworkPageSb.Append("<FORMAT_ARTWORKPAGE TYPE='RELATION'>" + FormatID + "</FORMAT_ARTWORKPAGE>");
                        ArtworkPageSb.Append("<ARTWORKPAGENAME>" + FormatName + " " + Localization.GetStringByPath("ALResource", TenantName, Language, "AP_Page_Shared") + "</ARTWORKPAGENAME>");
                        ArtworkPageSb.Append("<DESCRIPTION></DESCRIPTION>");
                        ArtworkPageSb.Append("<ARTWORKPAGETITLE>" + FormatName + " " + Localization.GetStringByPath("ALResource", TenantName, Language, "AP_Page_Shared") + "</ARTWORKPAGETITLE>");
                        ArtworkPageSb.Append("<ARTWORKPAGEORDER>1</ARTWORKPAGEORDER>");
                        ArtworkPageSb.Append("<ISDEFAULT>1</ISDEFAULT>");
                        ArtworkPageSb.Append("<ARTWORKPAGE_CREATOR TYPE='RELATION'>" + this.UserID + "</ARTWORKPAGE_CREATOR>");

                        // The format's CREATEDON, if any, is rewrapped in its own tags so the same
                        // fragment can be appended to the page here and to the group below. When
                        // the format XML has none, neither record gets the element.
                        CreatedOn = ALCommon.GetInnerValue(ref FormatXML, "<CREATEDON>", "</CREATEDON>");
                        if (CreatedOn != null)
                        {
                            CreatedOn = "<CREATEDON>" + CreatedOn + "</CREATEDON>";
                            ArtworkPageSb.Append(CreatedOn);
                        }

                        #region "Create default Element Group"
                        ArtworkPageSb.Append("<ARTWORKPAGE_ELEMENTGROUP TYPE='RELATION'>");
                        ArtworkPageSb.Append("<ELEMENTGROUP>");
                        // The group name follows the page pattern with the AP_Group_Shared
                        // resource, for example "Box Group".
                        ArtworkPageSb.Append("<ELEMENTGROUPNAME>" + FormatName + " " + Localization.GetStringByPath("ALResource", TenantName, Language, "AP_Group_Shared") + "</ELEMENTGROUPNAME>");
                        ArtworkPageSb.Append(" <DESCRIPTION></DESCRIPTION>");
                        ArtworkPageSb.Append("<ELEMENTGROUPORDER>1</ELEMENTGROUPORDER>");
                        ArtworkPageSb.Append("<ISDEFAULT>1</ISDEFAULT>");
                        ArtworkPageSb.Append("<CONTENTTYPE>$TEXT$GRAPHIC$</CONTENTTYPE>");
                        if (CreatedOn != null)
                        {
                            ArtworkPageSb.Append(CreatedOn);
                        }
                        ArtworkPageSb.Append("<ELEMENTGROUP_CREATOR TYPE='RELATION'>" + this.UserID + "</ELEMENTGROUP_CREATOR>");
                        ArtworkPageSb.Append("</ELEMENTGROUP></ARTWORKPAGE_ELEMENTGROUP>");
                        #endregion "Create default Element Group"
                        ArtworkPageSb.Append("</ARTWORKPAGE>");

                        ArtworkPageEngineObj = new ArtworkPageEngine(this.UserID, this.Language, this.TenantName);
                        ArtworkPageXML = ArtworkPageSb.ToString();
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before CreateArtworkPage");
                        // CreateArtworkPage rewrites ArtworkPageXML through the ref parameter. The
                        // returned text carries the new page and group ids that the next steps
                        // read.
                        retVal = ArtworkPageEngineObj.CreateArtworkPage(ref ArtworkPageXML);
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After CreateArtworkPage");

                        if (retVal == null)
                        {
                            // The only group in the request is the default one, so the first
                            // ELEMENTGROUPID in the returned page XML is its id. It is kept in the
                            // field for ExtractTextAndGraphicTags_HTML.
                            ElementGroupID = ALCommon.GetInnerValue(ref ArtworkPageXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                            // Embeds the created page, with its group, as a FORMAT_ARTWORKPAGE
                            // relation just before the first "</FORMAT>", so callers and the cache
                            // step see page and group ids in FormatXML. If FormatXML has no such
                            // tag, IndexOf returns -1, Insert throws ArgumentOutOfRangeException,
                            // and the catch block turns that into error XML.
                            FormatXML = FormatXML.Insert(FormatXML.IndexOf("</FORMAT>"), "<FORMAT_ARTWORKPAGE TYPE='RELATION'>" + ArtworkPageXML + "</FORMAT_ARTWORKPAGE>");
                        #endregion "Create default Page"
                    
                        
                    
                            //get the campaign and design name so that we can have campaignname/designname as the sectionname
                            DesignEngineObj = new DesignEngine(this.UserID, this.Language, this.TenantName);
                            // Asks GetDesign to follow the DESIGNID.CAMPAIGN_DESIGN relation, so
                            // the design details include the campaign name and id needed for the
                            // section path.
                            FieldCollectionXML = "<FIELDCOLLECTION>\r\n                                                    \t\t<RELATEDENTITYFIELDS NavigationPath='DESIGNID.CAMPAIGN_DESIGN'/>\r\n                                                  </FIELDCOLLECTION>";

                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before GetDesign");
                            // Convert.ToUInt64 turns a null DesignID into 0 and throws
                            // FormatException on text that is not a number, which the catch block
                            // reports.
                            retVal = DesignEngineObj.GetDesign(Convert.ToUInt64(DesignID), FieldCollectionXML, out DesignDetails);
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After GetDesign");

                            if (retVal == null)
                            {
                                // The names come back in encoded form, so they are decoded before
                                // they are cleaned and joined into section names.
                                ActualCampaignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref DesignDetails, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                                ActualDesignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref DesignDetails, "<DESIGNNAME>", "</DESIGNNAME>"));
                                ActualFormatName = ALSpecialCharHandling.DecodeSpecialCharacters(FormatName);

                                retVal = RepalceUnwantedCharacter(ref ActualFormatName, CharToReplace);
                                retVal = RepalceUnwantedCharacter(ref ActualCampaignName, CharToReplace);
                                retVal = RepalceUnwantedCharacter(ref ActualDesignName, CharToReplace);

                                // The section path is campaign name, underscore, campaign id,
                                // backslash, design name, underscore, design id. For campaign
                                // Spring with id 12 and design Leaflet with id 34, it is
                                // "Spring_12\Leaflet_34". A missing value joins as empty text, so
                                // no CAMPAIGNID gives "Spring_\Leaflet_34".
                                SectionName = ActualCampaignName + "_" + ALCommon.GetInnerValue(ref DesignDetails, "<CAMPAIGNID>", "</CAMPAIGNID>") + "\\" + ActualDesignName + "_" + ALCommon.GetInnerValue(ref DesignDetails, "<DESIGNID>", "</DESIGNID>");
                                if (SectionName != null)
                                {
                                    objAPCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                                    objAPCommon.Mode = ArtworkProducerCommon.ModeType.Definition;
                                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before CreateSection");
                                    // Creates the section in Definition mode under that path,
                                    // keyed by format name, underscore and format id, for example
                                    // "Box_15". The out value str is not used afterwards.
                                    retVal = objAPCommon.CreateSection(ActualFormatName + "_" + FormatID, SectionName, out str);
                                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After CreateSection");
                                    if (retVal != null)
                                    {
                                        //Deleting Format here to maintain transactional integrity of Section creation for Format
                                        DeleteFormatForSectionError(FormatID);
                                        // DeleteFormatForSectionError has just replaced
                                        // objEngineError, so this entry joins the collector that
                                        // call created, together with any delete failure it
                                        // recorded there. Removing the format record keeps a
                                        // format from existing without its section.
                                        objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_CREATESECTION_FAILED", this.GetType().ToString(), "CreateFormat", null,retVal);
                                        retVal = objEngineError.ErrorCollectionXML;
                                    }
                                }
                            }
                            else
                            {
                                // On this path only the error is recorded; the format, its
                                // authorization and its default page created above are left as
                                // they are.
                                objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_GETDESIGN_FAILED", this.GetType().ToString(), "CreateFormat", null, retVal);
                                retVal = objEngineError.ErrorCollectionXML;
                            }
                        }
                        else
                        {
                            // Page creation failure is reported here, and the design lookup and
                            // section creation are skipped.
                            objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_CREATEARTWORKPAGE_FAILED", this.GetType().ToString(), "CreateFormat", null,retVal);
                            retVal = objEngineError.ErrorCollectionXML;
                        }

                        //to cache file stating the default page and group id
                        ArtworkProducerCache ArtworkProducerCacheObj = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);
                        // This runs only when the earlier steps succeeded, so a page, design or
                        // section failure stays in retVal and is returned.
                        if (retVal == null)
                        {
                            // Writes the cache entry in CREATE mode here; UpdateFormat later
                            // rewrites it in EDIT mode. The FormatXML passed is the copy with the
                            // page relation already inserted.
                            retVal = ArtworkProducerCacheObj.CreateCacheForFormat(FormatXML, FormatID, "CREATE");
                        }
                    }
                }
                else
                {
                    // A failure of the initial data write stops everything: no authorization, page
                    // or section is attempted.
                    objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_FAILED", this.GetType().ToString(), "CreateFormat", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                }
                // On success this is null, and FormatXML, returned through the ref parameter,
                // carries the new id and the embedded page.
                return retVal;
            }
            catch (Exception e)
            {
                // ReturnErrorXML from an earlier failure on this instance goes in as the prior
                // error before it is replaced by the new collection XML.
                objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_EXCEPTION", this.GetType().ToString(), "CreateFormat", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Runs on every exit, including the catch path, so the end is logged on both
                // success and failure.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine CreateFormat Ends");
            }
        }

        /// <summary>
        /// To Create Format without default page and group. This method will be used in case of design create for newly created format
        /// </summary>
        /// <param name="FormatXML">outer xml containing the format information</param>
        public string CreateFormatWODefPageAndGroup(ref string FormatXML)
        {
            // Follows the same sequence as CreateFormat without the page and group: data write,
            // delete privilege, then a cache entry, design lookup and section. Because the cache
            // entry is written before the section, a section failure deletes both the format and
            // that cache entry.
            string retVal = null;
            string FormatID = null;
            string FormatName = null;
            string DesignID = null;
            DesignEngine DesignEngineObj = null;
            string FieldCollectionXML = null;
            string DesignDetails;
            ArtworkProducerCommon objAPCommon = null;
            string SectionName = null;
            string ActualCampaignName = null;
            string ActualDesignName = null;
            string ActualFormatName = null;
            string str;
            OMInterface OMInterfaceObj = null;
            OperationQueue opQueue = null;
            Operation op = null;
            string opQueueXML = null;
            StringBuilder AuthorisationXML = null;
            ArtworkProducerCache ArtworkProducerCacheObj=null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine CreateFormatWODefPageAndGroup Starts");

                objEngineError = new ALErrorCommon();

                retVal = CreateAndUpdateData(ref FormatXML, "CREATEDATA", this.UserID, this.Language, this.TenantName);

                if (retVal == null)
                {
                    FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");


                    #region "Create Authorization for Delete Privilege"
                    // The name is needed later for the section key. This method has no check on
                    // FormatID, so a missing id still runs every later step with null.
                    FormatName = ALCommon.GetInnerValue(ref FormatXML, "<FORMATNAME>", "</FORMATNAME>");
                    AuthorisationXML = new StringBuilder();
                    AuthorisationXML.Append("<AUTHORIZATION>");
                    AuthorisationXML.Append("<OBJECTINSTANCE>");
                    AuthorisationXML.AppendFormat("<OBJECTID>{0}</OBJECTID>", FormatID);
                    AuthorisationXML.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                    AuthorisationXML.Append("<OBJECTTYPENAME>FORMAT</OBJECTTYPENAME>");
                    AuthorisationXML.Append("<ACCESSCONTROLLIST>");
                    AuthorisationXML.Append("<ACCESSCONTROLENTRY>");
                    AuthorisationXML.AppendFormat("<PRIVILEGENAME>DELETE</PRIVILEGENAME>");
                    AuthorisationXML.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                    AuthorisationXML.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", this.UserID);
                    AuthorisationXML.Append("</ACCESSCONTROLENTRY>");
                    AuthorisationXML.Append("</ACCESSCONTROLLIST>");
                    AuthorisationXML.Append("</OBJECTINSTANCE>");
                    AuthorisationXML.Append("</AUTHORIZATION>");
                    OMInterfaceObj = new OMInterface(this.UserID, this.Language,this.TenantName);
                    opQueue = new OperationQueue(true);
                    op = new Operation("AUTHORIZATION", "CREATE");
                    op.AddParameter("INPUTXML", AuthorisationXML.ToString());
                    opQueue.AddOperation(op);
                    opQueueXML = opQueue.Xml;
                    retVal = OMInterfaceObj.Execute(ref opQueueXML);
                    //to cache file stating the default page and group id
                    ArtworkProducerCacheObj = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);
                    // Writes the cache entry from FormatXML exactly as the data write returned it,
                    // with no page relation in it, and before the design is looked up.
                    retVal = ArtworkProducerCacheObj.CreateCacheForFormat(FormatXML,FormatID, "CREATE");
                    #endregion "Create Authorization for Delete Privilege"

                    // Uses the same quote fallback as CreateFormat. A missing relation reaches
                    // Convert.ToUInt64 as null and becomes design id 0.
                    DesignID = ALCommon.GetInnerValue(ref FormatXML, "<DESIGN_FORMAT TYPE='RELATION'>", "</DESIGN_FORMAT>");
                    if (DesignID == null)
                    {
                        DesignID = ALCommon.GetInnerValue(ref FormatXML, "<DESIGN_FORMAT TYPE=\"RELATION\">", "</DESIGN_FORMAT>");
                    }

                    //get the campaign and design name so that we can have campaignname/designname as the sectionname
                    DesignEngineObj = new DesignEngine(this.UserID, this.Language, this.TenantName);
                    FieldCollectionXML = "<FIELDCOLLECTION>\r\n                                                    \t\t<RELATEDENTITYFIELDS NavigationPath='DESIGNID.CAMPAIGN_DESIGN'/>\r\n                                                  </FIELDCOLLECTION>";

                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before GetDesign");
                    retVal = DesignEngineObj.GetDesign(Convert.ToUInt64(DesignID), FieldCollectionXML, out DesignDetails);
                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After GetDesign");

                    if (retVal == null)
                    {
                        ActualCampaignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref DesignDetails, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                        ActualDesignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref DesignDetails, "<DESIGNNAME>", "</DESIGNNAME>"));
                        ActualFormatName = ALSpecialCharHandling.DecodeSpecialCharacters(FormatName);
                        
                        retVal = RepalceUnwantedCharacter(ref ActualFormatName, CharToReplace);
                        retVal = RepalceUnwantedCharacter(ref ActualCampaignName, CharToReplace);
                        retVal = RepalceUnwantedCharacter(ref ActualDesignName, CharToReplace);

                        // Builds the same campaign_id\design_id path as CreateFormat, for example
                        // "Spring_12\Leaflet_34".
                        SectionName = ActualCampaignName + "_" + ALCommon.GetInnerValue(ref DesignDetails, "<CAMPAIGNID>", "</CAMPAIGNID>") + "\\" + ActualDesignName + "_" + ALCommon.GetInnerValue(ref DesignDetails, "<DESIGNID>", "</DESIGNID>");
                        if (SectionName != null)
                        {
                            objAPCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                            objAPCommon.Mode = ArtworkProducerCommon.ModeType.Definition;
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before CreateSection");
                            // The section key is the cleaned format name and the id, for example
                            // "Box_15".
                            retVal = objAPCommon.CreateSection(ActualFormatName + "_" + FormatID, SectionName, out str);
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After CreateSection");
                            if (retVal != null)
                            {
                                //Deleting Format here to maintain transactional integrity of Section creation for Format
                                DeleteFormatForSectionError(FormatID);
                                objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWODEFPAGEANDGROUP_CREATESECTION_FAILED", this.GetType().ToString(), "CreateFormatWODefPageAndGroup", null, retVal);
                                retVal = objEngineError.ErrorCollectionXML;

                                // Removes the cache entry written earlier, so a section failure
                                // undoes both the format record and the cache entry created before
                                // it. The result of this delete is not folded into retVal.
                                ArtworkProducerCacheObj.DeleteFormatCache(FormatID);
                            }
                        }
                    }
                    else
                    {
                        // A design lookup failure records the error only; the format, its
                        // authorization and its cache entry stay.
                        objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWODEFPAGEANDGROUP_GETDESIGN_FAILED", this.GetType().ToString(), "CreateFormatWODefPageAndGroup", null, retVal);
                        retVal = objEngineError.ErrorCollectionXML;
                    }
                    
                }
                else
                {
                    // The data write failed, so nothing else was attempted.
                    objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWODEFPAGEANDGROUP_FAILED", this.GetType().ToString(), "CreateFormatWODefPageAndGroup", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                }
                return retVal;
            }
            catch (Exception e)
            {
                objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWODEFPAGEANDGROUP_EXCEPTION", this.GetType().ToString(), "CreateFormatWODefPageAndGroup", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine CreateFormatWODefPageAndGroup Ends");
            }

        }
        /// <summary>Method for updating the format</summary>
        /// <param name="FormatXML">format xml containing the format properties.</param>
        public string UpdateFormat(ref string FormatXML)
        {
            // Holds the status of the inner update; it is null on success.
            string retVal = null;
            
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine UpdateFormat Starts");

                objEngineError = new ALErrorCommon();

                // Runs the full update with cache refresh. The inner method replaces
                // objEngineError, so the collector created above is discarded. The wrapper's entry
                // is appended to the collector already holding the inner failure, with the inner
                // error XML as the last argument.
                retVal = UpdateFormat(ref FormatXML, true);

                if (retVal != null)
                {
                    objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_FAILED", this.GetType().ToString(), "UpdateFormat", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                }
                return retVal;
            }
            catch (Exception e)
            {
                objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_EXCEPTION", this.GetType().ToString(), "UpdateFormat", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine UpdateFormat Ends");
            }
        }
        /// <summary>
        /// Writes the changes with UPDATEDATA, accepts warning-only results, renames the document
        /// section when the XML carries FORMATNAME, and refreshes the format cache in EDIT mode
        /// when UpdateCache is true. ExtractTextAndGraphicTags_HTML calls it with a status-only
        /// FORMAT and false, which skips both rename and cache.
        /// </summary>
        public string UpdateFormat(ref string FormatXML, Boolean UpdateCache)
        {
            string retVal = null;
            string FormatID = null;
            string FormatName = null;
            // Starts empty so the ToUpper check below never runs on null. CheckForErrorType also
            // returns an empty string when no ERRORTYPE is present.
            string Mode = "";
            ArtworkProducerCommon objAPCommon;
            ArtworkProducerCache ArtworkProducerCacheObj;
            string OldFormatName=null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine UpdateFormat Starts");

                objEngineError = new ALErrorCommon();

                retVal = CreateAndUpdateData(ref FormatXML, "UPDATEDATA", this.UserID, this.Language, this.TenantName);
                if (retVal != null)
                {
                    // CheckForErrorType parses the returned error XML. Text that is not
                    // well-formed XML throws and ends in the catch block.
                    Mode = CheckForErrorType(retVal);
                }
                // A WARNING result, in any letter case, continues as if the write succeeded; for
                // ERRORTYPE "Warning", ToUpper gives "WARNING" and the update proceeds. retVal
                // keeps that warning XML and is returned unchanged unless the rename or cache step
                // assigns a new value.
                if (retVal == null  || Mode.ToUpper() == "WARNING") 
                {
                    FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                    // The section is renamed only when the update includes FORMATNAME. Partial
                    // updates, such as the status-only one from ExtractTextAndGraphicTags_HTML,
                    // leave the section alone.
                    if (FormatXML.Contains("<FORMATNAME>"))
                    {                        
                        // The name is decoded so the section name uses plain characters.
                        // OldFormatName is the copy cleaned with CharToReplace and passed to
                        // RenameSection together with FormatID.
                        FormatName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref FormatXML, "<FORMATNAME>", "</FORMATNAME>"));
                        OldFormatName = FormatName;
                        FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                        if (FormatName != null && FormatID != null)
                        {
                            objAPCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                            
                            retVal=RepalceUnwantedCharacter( ref OldFormatName,CharToReplace);
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before RenameSection");
                            // RenameSection gets the cleaned new name and the format id, the two
                            // parts CreateFormat joined into a section key such as "Box_15".
                            retVal = objAPCommon.RenameSection(OldFormatName, FormatID);
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After RenameSection");
                            if (retVal != null)
                            {
                                objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_RENAMESECTION_FAILED", this.GetType().ToString(), "UpdateFormat", null, retVal);
                                retVal = objEngineError.ErrorCollectionXML;
                            }
                        }

                    }
                    // This is true from the public wrapper. UpdateFormat_HTML passes its caller's
                    // value, and the status update passes false.
                    if (UpdateCache)
                    {
                        ArtworkProducerCacheObj = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);
                        // EDIT mode rebuilds the cache entry written in CREATE mode at creation,
                        // from the XML as CreateAndUpdateData left it. Its result becomes the
                        // return value.
                        retVal = ArtworkProducerCacheObj.CreateCacheForFormat(FormatXML, FormatID, "EDIT");
                    }
                }
                else
                {
                    // Any result whose first ERRORTYPE is not WARNING, including an empty type, is
                    // treated as failure.
                    objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_FAILED", this.GetType().ToString(), "UpdateFormat", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                }
                return retVal;
            }
            catch (Exception e)
            {
                objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_EXCEPTION", this.GetType().ToString(), "UpdateFormat", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine UpdateFormat Ends");
            }
        }

        /// <summary>
        /// Thin wrapper over OMInterface.GetData: the caller's filter goes through unchanged.
        /// FormatListXML receives the raw result on success, an empty string on a reported failure,
        /// and null after an exception.
        /// </summary>
        public string GetAllFormats(string FilterXML, string FieldCollectionXML, out string FormatListXML)
        {
            OMInterface OMInterfaceObj = null;
            string retVal = null;
            string Data = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine GetAllFormats Starts");

                objEngineError = new ALErrorCommon();
                OMInterfaceObj = new OMInterface(this.UserID, this.Language, this.TenantName);

                // A null or empty field collection is sent to GetData as null rather than as an
                // empty string.
                if ((FieldCollectionXML != null) && (FieldCollectionXML != ""))
                {
                    retVal = OMInterfaceObj.GetData(FilterXML, FieldCollectionXML, ref Data);
                }
                else
                {
                    retVal = OMInterfaceObj.GetData(FilterXML, null, ref Data);
                }
                if (retVal != null)
                {
                    FormatListXML = "";
                    objEngineError.AppendError("APENGINE_FORMAT_GETALLFORMATS_FAILED", this.GetType().ToString(), "GetAllFormats", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                    return retVal;
                }
                else
                {
                    FormatListXML = Data;
                    return null;
                }

            }
            catch (Exception e)
            {
                FormatListXML = null;
                objEngineError.AppendError("APENGINE_FORMAT_GETALLFORMATS_EXCEPTION", this.GetType().ToString(), "GetAllFormats", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                OMInterfaceObj = null;
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine GetAllFormats Ends");
            }
        }
        /// <summary>CreateFormatWithElements is parsing the input xml, creates the format and links its text and graphic elements.</summary>
        /// <param name="FormatInfoXML">Format xml containing the format properties.</param>
        public string CreateFormatWithElements(ref string FormatInfoXML)
        {
            // Works in stages on one input document: CreateFormat for the FORMAT child, then
            // UpdateElementGroup on the default group for the text and graphic relation children,
            // then one stub update per element linking it to the format. The created format XML,
            // with the relations it gains, replaces FormatInfoXML on return.
            String retVal = null;
            XPathDocument xpathDocObj = null;
            XPathNavigator xpathNavObj = null;
            XPathNavigator FormatXPath = null;
            XPathNavigator TextElementGroupRelationXPath = null;
            XPathNavigator GraphicElementGroupRelationXPath = null;

            string FormatXML = null;
            string TextElementXML = null;
            string TempTextElementString = null;
            // These builders are reused. The two element builders are cleared before each element
            // inside their loops, while the two group builders are filled once.
            StringBuilder tempTextElementGroup = new StringBuilder();
            StringBuilder tempTextElement = new StringBuilder();
            StringBuilder tempGraphicElementGroup = new StringBuilder();
            StringBuilder tempGraphicElement = new StringBuilder();
            string TempGraphicElementString = null;
            string GraphicElementXML = null;
            string FormatID = null;
            // This local shadows the ElementGroupID field; it is read from the XML CreateFormat
            // returns rather than from the field CreateFormat sets.
            string ElementGroupID = null;

            //used for creating the text element pobjects
            ElementGroupEngine ElementGroupEngineObj = null;
            TextElementEngine TextElementEngineObj = null;
            GraphicElementEngine GraphicElementEngineObj = null;
            string TextElementID = null;
            string GraphicElementID = null;
            // Position cursor passed by ref to the four-argument GetInnerValue in both element
            // loops; each loop ends when that call returns null. It is set back to 0 between the
            // text and graphic loops, so the second scan starts from the beginning of its own
            // string.
            int TempCounter = 0;
            StringReader sr = null;
            string FormatInfoXMLNew = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine CreateFormatWithElements Starts");

                objEngineError = new ALErrorCommon();

                    //Document loaded and parsed here
                    sr = new StringReader(FormatInfoXML);
                    // Malformed input makes XPathDocument throw; the catch block returns error
                    // XML, and FormatInfoXML keeps its input value.
                    xpathDocObj = new XPathDocument(sr);

                    if (xpathDocObj != null)
                    {
                        xpathNavObj = xpathDocObj.CreateNavigator();

                        // Only the first FORMAT, ELEMENTGROUP_TEXTELEMENT and
                        // ELEMENTGROUP_GRAPHICELEMENT under a FORMATINFORMATION root are used. A
                        // missing relation child just skips its stage.
                        FormatXPath = xpathNavObj.SelectSingleNode("FORMATINFORMATION/FORMAT");
                        TextElementGroupRelationXPath = xpathNavObj.SelectSingleNode("FORMATINFORMATION/ELEMENTGROUP_TEXTELEMENT");
                        GraphicElementGroupRelationXPath = xpathNavObj.SelectSingleNode("FORMATINFORMATION/ELEMENTGROUP_GRAPHICELEMENT");
                        // Without a FORMAT child nothing is created, retVal stays null, and
                        // FormatInfoXML is set to null on return.
                        if (FormatXPath != null)
                        {
                            FormatXML = FormatXPath.OuterXml;
                            retVal = null;
                            retVal = CreateFormat(ref FormatXML);
                            if (retVal == null)
                            {
                                // The returned XML starts from the format as CreateFormat left it,
                                // with its default page and group already embedded.
                                FormatInfoXMLNew = FormatXML;
                                FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                                ALCommon.GetInnerValue(ref FormatXML, "<ARTWORKPAGEID>", "</ARTWORKPAGEID>");
                                // The first ELEMENTGROUPID in the format XML belongs to the
                                // embedded default page. When it or FORMATID is missing, no
                                // element linking happens and the method still returns null.
                                ElementGroupID = ALCommon.GetInnerValue(ref FormatXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                                if (FormatID != null && ElementGroupID != null)
                                {
                                    ElementGroupEngineObj = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);

                                    //generating text element Xml and creating the text element pobject
                                    if (TextElementGroupRelationXPath != null)
                                    {
                                        // For group 40, this gives
                                        // <ELEMENTGROUP><ELEMENTGROUPID>40</ELEMENTGROUPID>
                                        // followed by the caller's ELEMENTGROUP_TEXTELEMENT block,
                                        // so UpdateElementGroup attaches those text elements to
                                        // the default group.
                                        tempTextElementGroup.AppendFormat("<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID>{1}</ELEMENTGROUP>",ElementGroupID, TextElementGroupRelationXPath.OuterXml);
                                        TempTextElementString = tempTextElementGroup.ToString();
                                        retVal = null;
                                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before UpdateElementGroup for Text element");
                                        // UpdateElementGroup rewrites TempTextElementString by
                                        // ref. The text element ids read in the loop below come
                                        // from that returned text.
                                        retVal = ElementGroupEngineObj.UpdateElementGroup(ref TempTextElementString);
                                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After UpdateElementGroup for Text element");
                                        if (retVal == null)
                                        {
                                            string tempTELocation = null;
                                            // The relation is looked up under four spellings of
                                            // its opening tag: double-quoted Relation,
                                            // double-quoted RELATION, single-quoted RELATION and
                                            // single-quoted Relation. The lookup stops at the
                                            // first spelling that yields content.
                                            tempTELocation = ALCommon.GetInnerValue(ref TempTextElementString, "<ELEMENTGROUP_TEXTELEMENT TYPE=\"Relation\">", "</ELEMENTGROUP_TEXTELEMENT>");
                                            if (string.IsNullOrEmpty(tempTELocation))
                                            {
                                                tempTELocation = ALCommon.GetInnerValue(ref TempTextElementString, "<ELEMENTGROUP_TEXTELEMENT TYPE=\"RELATION\">", "</ELEMENTGROUP_TEXTELEMENT>");
                                            }
                                            if (string.IsNullOrEmpty(tempTELocation))
                                            {
                                                tempTELocation = ALCommon.GetInnerValue(ref TempTextElementString, "<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>", "</ELEMENTGROUP_TEXTELEMENT>");
                                            }

                                            if (string.IsNullOrEmpty(tempTELocation))
                                            {
                                                tempTELocation = ALCommon.GetInnerValue(ref TempTextElementString, "<ELEMENTGROUP_TEXTELEMENT TYPE='Relation'>", "</ELEMENTGROUP_TEXTELEMENT>");
                                            }
                                            if (!string.IsNullOrEmpty(tempTELocation))
                                            {
                                                // Inserts the relation, spelled TYPE="Relation",
                                                // just before the first closing ELEMENTGROUP tag in
                                                // the returned XML, inside the embedded page. When
                                                // none of the four lookups found content, nothing is
                                                // added.
                                                FormatInfoXMLNew = FormatInfoXMLNew.Insert(FormatInfoXMLNew.IndexOf("</ELEMENTGROUP>"), "<ELEMENTGROUP_TEXTELEMENT TYPE=\"Relation\">" + tempTELocation + "</ELEMENTGROUP_TEXTELEMENT>");
                                            }

                                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before Updating Text Elements");
                                            TextElementEngineObj = new TextElementEngine(this.UserID, this.Language, this.TenantName);
                                            
                                            TextElementID = "0";
                                            // TextElementID is seeded with "0" only so the loop
                                            // body runs; each pass takes the next TEXTELEMENTID
                                            // and stops when none is left. For id 501, user 7 and
                                            // format 15, the stub sets creator and modifier to 7
                                            // and FORMAT_TEXTELEMENT to 15.
                                            while (TextElementID != null)
                                            {
                                                
                                                TextElementID = ALCommon.GetInnerValue(ref TempTextElementString, "<TEXTELEMENTID>", "</TEXTELEMENTID>", ref TempCounter);
                                                if (TextElementID != null)
                                                {
                                                    // Clears the builder so each stub holds exactly one
                                                    // element.
                                                    tempTextElement = tempTextElement.Remove(0, tempTextElement.Length);
                                                    tempTextElement.AppendFormat("<TEXTELEMENT><TEXTELEMENTID>{0}</TEXTELEMENTID><TEXTELEMENT_CREATOR TYPE='RELATION'>{1}</TEXTELEMENT_CREATOR><TEXTELEMENT_MODIFIER TYPE='RELATION'>{1}</TEXTELEMENT_MODIFIER><FORMAT_TEXTELEMENT TYPE=\"Relation\">{2}</FORMAT_TEXTELEMENT></TEXTELEMENT>", TextElementID, this.UserID, FormatID); ;
                                                    TextElementXML = tempTextElement.ToString();
                                                    retVal = null;
                                                    retVal = TextElementEngineObj.UpdateTextElement(ref TextElementXML);
                                                }
                                            }
                                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After Updating Text Elements");

                                        }
                                        else
                                        {
                                            // Failure to attach the text relation is recorded
                                            // here; the graphic stage still runs afterwards.
                                            objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWITHELEMENTS_UPDATEELEMENTGROUPFORTE_FAILED", this.GetType().ToString(), "CreateFormatWithElements", null, retVal);
                                            retVal = objEngineError.ErrorCollectionXML;
                                        }

                                    }
                                    //end generating text element Xml and creating the text element pobject
                                    TempCounter = 0;
                                    //generating graphic element Xml and creating the graphic element pobject
                                    if (GraphicElementGroupRelationXPath != null)
                                    {
                                        // Builds the same wrapper for the graphic relation block,
                                        // for example group 40 followed by the caller's
                                        // ELEMENTGROUP_GRAPHICELEMENT block.
                                        tempGraphicElementGroup.AppendFormat("<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID>{1}</ELEMENTGROUP>", ElementGroupID, GraphicElementGroupRelationXPath.OuterXml);
                                        TempGraphicElementString = tempGraphicElementGroup.ToString();
                                        retVal = null;
                                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before UpdateElementGroup for Graphic Element");
                                        retVal = ElementGroupEngineObj.UpdateElementGroup(ref TempGraphicElementString);
                                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before UpdateElementGroup for Graphic Element");
                                        if (retVal == null)
                                        {
                                            string tempGELocation = null;
                                                // Uses the same four tag spellings as for text
                                                // elements, in the same order.
                                                tempGELocation = ALCommon.GetInnerValue(ref TempGraphicElementString, "<ELEMENTGROUP_GRAPHICELEMENT TYPE=\"Relation\">", "</ELEMENTGROUP_GRAPHICELEMENT>");
                                                if (string.IsNullOrEmpty(tempGELocation))
                                                {
                                                    tempGELocation = ALCommon.GetInnerValue(ref TempGraphicElementString, "<ELEMENTGROUP_GRAPHICELEMENT TYPE=\"RELATION\">", "</ELEMENTGROUP_GRAPHICELEMENT>");
                                                }
                                                if (string.IsNullOrEmpty(tempGELocation))
                                                {
                                                    tempGELocation = ALCommon.GetInnerValue(ref TempGraphicElementString, "<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>", "</ELEMENTGROUP_GRAPHICELEMENT>");
                                                }
                                                if (string.IsNullOrEmpty(tempGELocation))
                                                {
                                                    tempGELocation = ALCommon.GetInnerValue(ref TempGraphicElementString, "<ELEMENTGROUP_GRAPHICELEMENT TYPE='Relation'>", "</ELEMENTGROUP_GRAPHICELEMENT>");
                                                }
                                            if (!string.IsNullOrEmpty(tempGELocation))
                                            {
                                                // Inserts at the same spot, the first closing
                                                // ELEMENTGROUP tag, so this relation follows the
                                                // text relation added earlier inside the same group.
                                                FormatInfoXMLNew = FormatInfoXMLNew.Insert(FormatInfoXMLNew.IndexOf("</ELEMENTGROUP>"), "<ELEMENTGROUP_GRAPHICELEMENT TYPE=\"Relation\">" + tempGELocation + "</ELEMENTGROUP_GRAPHICELEMENT>");
                                            }

                                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before Updating Graphic Elements");
                                            GraphicElementEngineObj = new GraphicElementEngine(this.UserID, this.Language, this.TenantName);
                                            GraphicElementID = "0";
                                            TextElementID = "0";
                                            // TextElementID is reused here to hold the inner XML
                                            // of each GRAPHICELEMENT in turn. The loop ends when
                                            // no further GRAPHICELEMENT is found.
                                            while (TextElementID != null)
                                            {
                                                
                                                TextElementID = ALCommon.GetInnerValue(ref TempGraphicElementString, "<GRAPHICELEMENT>", "</GRAPHICELEMENT>", ref TempCounter);
                                                if(TextElementID != null)
                                                {
                                                    // The graphic id is read from that inner XML. The
                                                    // whole element, rewrapped in GRAPHICELEMENT tags,
                                                    // goes to CreateCacheForGraphicElement together with
                                                    // the graphic and format ids.
                                                    GraphicElementID = ALCommon.GetInnerValue(ref TextElementID, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");
                                                    ArtworkProducerCache ArtworkProducerCacheObj = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);
                                                    retVal = ArtworkProducerCacheObj.CreateCacheForGraphicElement("<GRAPHICELEMENT>" + TextElementID + "</GRAPHICELEMENT>", GraphicElementID, FormatID);
                                                }
                                                else
                                                {
                                                    GraphicElementID = null;
                                                }

                                                // A null id skips the stub. This happens after the
                                                // last element, and also for an element that has no
                                                // GRAPHICELEMENTID, in which case the loop continues
                                                // with the next one.
                                                if (GraphicElementID != null)
                                                {
                                                    tempGraphicElement = tempGraphicElement.Remove(0, tempGraphicElement.Length);
                                                    // Builds the same stub shape as for text elements,
                                                    // for example graphic 601 linked to format 15 with
                                                    // user 7 as creator and modifier.
                                                    tempGraphicElement.AppendFormat("<GRAPHICELEMENT><GRAPHICELEMENTID>{0}</GRAPHICELEMENTID><GRAPHICELEMENT_CREATOR TYPE='RELATION'>{1}</GRAPHICELEMENT_CREATOR><GRAPHICELEMENT_MODIFIER TYPE='RELATION'>{1}</GRAPHICELEMENT_MODIFIER><FORMAT_GRAPHICELEMENT TYPE=\"Relation\">{2}</FORMAT_GRAPHICELEMENT></GRAPHICELEMENT>", GraphicElementID, this.UserID, FormatID); ;
                                                    GraphicElementXML = tempGraphicElement.ToString();
                                                    retVal = null;
                                                    retVal = GraphicElementEngineObj.UpdateGraphicElement(ref GraphicElementXML);
                                                }
                                            }
                                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After Updating Graphic Elements");

                                        }
                                        else
                                        {
                                            // Failure to attach the graphic relation is recorded;
                                            // the text stage results stay in place.
                                            objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWITHELEMENTS_UPDATEELEMENTGROUPFORGE_FAILED", this.GetType().ToString(), "CreateFormatWithElements", null, retVal);
                                            retVal = objEngineError.ErrorCollectionXML;
                                        }

                                    }
                                    //end generating graphic element Xml and creating the graphic element pobject


                                }
                            }
                            else
                            {
                                // A CreateFormat failure is wrapped once more. FormatInfoXML
                                // becomes null on return, since the new XML was never set.
                                objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWITHELEMENTS_FAILED", this.GetType().ToString(), "CreateFormatWithElements", null, retVal);
                                retVal = objEngineError.ErrorCollectionXML;
                            }
                        }
                    }

                    //Done to return the format xml with te and ge information to the dll so that te and ge info is not there in oracle diff table.
                    FormatInfoXML = FormatInfoXMLNew;

                // FormatInfoXML was replaced with the built XML just above on every path that
                // reaches here, carrying the text and graphic relations back to the caller.
                return retVal;
                
            }
            catch (Exception e)
            {
                // An exception skips that replacement, so the caller keeps its original
                // FormatInfoXML even if the format was already created.
                objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMATWITHELEMENTS_EXCEPTION", this.GetType().ToString(), "CreateFormatWithElements", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine CreateFormatWithElements Ends");
            }
        }

        /// <summary>
        /// Reads a single record: builds a SEARCH on FORMAT with FORMATID equal to the given id, no
        /// authorization and a case-insensitive comparison, and returns the raw GetData result
        /// through FormatDetailsXML. FieldCollectionXML is passed by ref but not changed here.
        /// </summary>
        public string GetFormat(string FormatID, ref string FieldCollectionXML, out string FormatDetailsXML)
        {
            StringBuilder FilterXML = null;
            OMInterface OMInterfaceObj = null;
            string retVal = null;
            string FormatDetails = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine GetFormat Starts");

                objEngineError = new ALErrorCommon();
                FilterXML = new StringBuilder();
                FilterXML.Append("<SEARCH>");
                FilterXML.Append("<TARGETOBJECT>FORMAT</TARGETOBJECT>");
                FilterXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                FilterXML.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                FilterXML.Append("<FILTERLIST><FILTER>");
                FilterXML.Append("<FIELDNAME>FORMATID</FIELDNAME>");
                FilterXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                // SecurityElement.Escape replaces <, >, &, quote and apostrophe so the id cannot
                // break the filter XML. A null FormatID throws on ToString and is reported by the
                // catch block.
                FilterXML.Append("<FIELDVALUE>" + SecurityElement.Escape(FormatID.ToString()) + "</FIELDVALUE>");
                FilterXML.Append("<NAVIGATIONPATH>FORMAT</NAVIGATIONPATH>");
                FilterXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                FilterXML.Append("</FILTER></FILTERLIST>");
                FilterXML.Append("</SEARCH>");

                OMInterfaceObj = new OMInterface(this.UserID, this.Language, this.TenantName);

                if ((FieldCollectionXML != null) && (FieldCollectionXML != ""))
                {
                    retVal = OMInterfaceObj.GetData(FilterXML.ToString(), FieldCollectionXML, ref FormatDetails);
                }
                else
                {
                    retVal = OMInterfaceObj.GetData(FilterXML.ToString(), null, ref FormatDetails);
                }
                if (retVal != null)
                {
                    // Failure leaves FormatDetailsXML empty. Unlike GetAllFormats, the exception
                    // path here also sets it to an empty string rather than null.
                    FormatDetailsXML = "";
                    objEngineError.AppendError("APENGINE_FORMAT_GETFORMAT_FAILED", this.GetType().ToString(), "GetFormat", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                    return retVal;
                }
                else
                {
                    FormatDetailsXML = FormatDetails;
                    return null;
                }


            }
            catch (Exception e)
            {
                FormatDetailsXML = "";
                objEngineError.AppendError("APENGINE_FORMAT_GETFORMAT_EXCEPTION", this.GetType().ToString(), "GetFormat", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine GetFormat Ends");
            }
        }
        /// <summary>
        /// Method to search a list of Text and graphic elements starting with the Format Level, Navigate through Element Group to get text and graphic element level details
        /// </summary>
        /// <param name="NSearchInputXML">Format ID to fetch its elements</param>
        public string SearchFormatElements(string NSearchInputXML,out string FormatDetailsXML)
        {
            
            // Passes the caller's search XML straight to GetHierarchialData. Null or empty input
            // skips the call, so the method returns null with FormatDetailsXML set to null.
            OMInterface OMInterfaceObj = null;
            string retVal = null;
            string FormatDetails = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine SearchFormatElements Starts");

                objEngineError = new ALErrorCommon();
                
                OMInterfaceObj = new OMInterface(this.UserID, this.Language, this.TenantName);

                if (NSearchInputXML != null && NSearchInputXML != "")
                {
                    retVal = OMInterfaceObj.GetHierarchialData(NSearchInputXML, ref FormatDetails);
                }
              
                if (retVal != null)
                {
                    // Both the failure path and the exception path set the output to null.
                    FormatDetailsXML = null;
                    objEngineError.AppendError("APENGINE_FORMAT_SEARCHFORMATELEMENTS_FAILED", this.GetType().ToString(), "SearchFormatElements", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                    return retVal;
                }
                else
                {
                    FormatDetailsXML =FormatDetails;
                    return retVal;
                }


            }
            catch (Exception e)
            {
                FormatDetailsXML = null;
                objEngineError.AppendError("APENGINE_FORMAT_SEARCHFORMATELEMENTS_EXCEPTION", this.GetType().ToString(), "SearchFormatElements", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine SearchFormatElements Ends");
            }
        
        
        }

        /// <summary>DeleteFormat is parsing the input format list xml and calls methods to 
        /// delete respective Document section and DLL cache stored for all formats in the given list.</summary>
        /// <param name="FormatIDList">FormatIDs List constructed like ;15;16;11;25;13;17;</param>
        public string DeleteFormat(string FormatIDList)
        {
            
            // Deletes each listed format in three steps: the FORMAT entity through an operation
            // queue, then its document section, then its cache entry. The first failing step
            // returns its error at once, so formats earlier in the list stay deleted and later
            // ones are untouched.
            OperationQueue opQueue = null;
            Operation op = null;                               
            OMInterface omObj = null;
            string retVal = null;
            string omCallXML = null;            
            string[] FormatIDListArray;
            int counter;
            ArtworkProducerCommon ObjAPCommon;
            ArtworkProducerCache ArtworkProducerCacheObj;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine DeleteFormat Starts");

                objEngineError = new ALErrorCommon();

                // Splitting ";15;16;" gives "", "15", "16", "", and the empty parts are skipped,
                // so leading, trailing and doubled separators are ignored. A null list throws here
                // and is reported by the catch block.
                FormatIDListArray = FormatIDList.Split(new char[] { ';' });
                for (counter = 0; counter < FormatIDListArray.Length; counter++)
                {
                    if (FormatIDListArray[counter] != "" && FormatIDListArray[counter] != null)
                    {

                        // A fresh queue and OMInterface are built per id, so each delete runs as
                        // its own Execute call.
                        opQueue = new OperationQueue(false);
                        op = new Operation("ENTITY", "DELETE");
                        op.AddParameter("ENTITYID", FormatIDListArray[counter]);
                        op.AddParameter("ENTITYTYPENAME", "FORMAT");
                        opQueue.AddOperation(op);
                        op = null;
                        omCallXML = opQueue.Xml;

                        omObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                        retVal = omObj.Execute(ref omCallXML);

                        if (retVal == null)
                        {
                            ObjAPCommon = null;
                            ObjAPCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Before DeleteSection");
                            // The section is deleted by format id alone.
                            retVal = ObjAPCommon.DeleteSection(FormatIDListArray[counter]);
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "After DeleteSection");
                            if (retVal != null)
                            {
                                objEngineError.AppendError("APENGINE_FORMAT_DELETEFORMAT_DELETESECTION_FAILED", this.GetType().ToString(), "DeleteFormat", null, retVal);
                                retVal = objEngineError.ErrorCollectionXML;
                                // Returning here skips the cache delete for this id and for every
                                // later id in the list.
                                return retVal;
                            }
                            //to delete the cache of the format
                            ArtworkProducerCacheObj = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);

                            // Cache removal runs only after both the entity and section deletes
                            // succeeded for this id.
                            retVal = ArtworkProducerCacheObj.DeleteFormatCache(FormatIDListArray[counter]);
                            if (retVal != null)
                            {
                                objEngineError.AppendError("APENGINE_FORMAT_DELETEFORMAT_DELETEFORMATCACHE_FAILED", this.GetType().ToString(), "DeleteFormatCache", null, retVal);
                                retVal = objEngineError.ErrorCollectionXML;
                                return retVal;
                            }

                        }
                        else
                        {
                            objEngineError.AppendError("APENGINE_FORMAT_DELETEFORMAT_FAILED", this.GetType().ToString(), "DeleteFormat", null, retVal);
                            retVal = objEngineError.ErrorCollectionXML;
                            // An entity delete failure stops the loop before the section or cache
                            // of this id is touched.
                            return retVal;
                        }

                        opQueue = null;
                        omObj = null;
                    }
                }

                // Reached only when every non-empty id went through all three steps.
                return null;
            }
            catch (Exception e)
            {
                opQueue = null;
                op = null;                
                omObj = null;

                objEngineError.AppendError("APENGINE_FORMAT_DELETEFORMAT_EXCEPTION", this.GetType().ToString(), "DeleteFormat", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine DeleteFormat Ends");
            }

        }

        /// <summary>
        /// Creates the format with CreateFormat and records a TAG EXTRACTION JOB media job for it.
        /// It then extracts text and graphic tags from the format's HTML file into the default
        /// element group and marks the job Done. It relies on CreateFormat having set both
        /// objEngineError and the ElementGroupID field on this instance, and it writes no log
        /// entries of its own.
        /// </summary>
        public string CreateFormat_HTML(ref string FormatXML, out string FormatStatus)
        {
            String retVal = null;
            string FormatID = null;
            string FormatName = null;
            string JobXML = null;
            StringBuilder sbDateTime = null;
            StringBuilder sb = null;
            string FormatType = null;

            MediaJobEngine mediaJobEngineObj = null;
            string jobID;

            // initializing the out param
            FormatStatus = null;

            try
            {
                retVal = CreateFormat(ref FormatXML);
                if (retVal == null)
                {
                    //step 1: get format id n format name
                    FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                    // The job name is the format name plus " Job", for example "Box Job"; a
                    // missing FORMATNAME gives " Job".
                    FormatName = ALCommon.GetInnerValue(ref FormatXML, "<FORMATNAME>", "</FORMATNAME>") + " Job";

                    //step 2: get format type, to pass as job handler
                    FormatType = ALCommon.GetInnerValue(ref FormatXML, "<FORMATTYPE>", "</FORMATTYPE>");
                    
                    //step2: create a job for tag extraction 
                    sbDateTime = new StringBuilder(16);
                    // Splits the local time into DAY, MONTH, YEAR, HOUR, MINUTE and SECOND
                    // elements. The same fragment fills CREATEDON, MODIFIEDON and SUBMITTEDON.
                    sbDateTime.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND>",
                                            DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year,
                                            DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                    sb = new StringBuilder(16);
                    // Placeholders 1 to 3 all take that date fragment, 4 the format id, 5 the user
                    // id and 6 the FORMATTYPE as job handler, and the job starts with status New.
                    // With a null FORMATTYPE, the handler element is empty.
                    sb.AppendFormat(@"<MEDIAJOB>
                                        <JOBNAME>{0}</JOBNAME>
                                        <JOBDESCRIPTION></JOBDESCRIPTION>
                                        <CREATEDON>{1}</CREATEDON>
                                        <MODIFIEDON>{2}</MODIFIEDON>
                                        <JOBTYPE>TAG EXTRACTION JOB</JOBTYPE>
                                        <JOBHANDLER>{6}</JOBHANDLER>
                                        <JOBSTATUS>New</JOBSTATUS>
                                        <SUBMITTEDON>{3}</SUBMITTEDON>
                                        <FORMAT_MEDIAJOB TYPE='RELATION'>{4}</FORMAT_MEDIAJOB>
                                        <MEDIAJOB_CREATOR TYPE='RELATION'>{5}</MEDIAJOB_CREATOR>                                 
                                    </MEDIAJOB>",
                                    FormatName, sbDateTime, sbDateTime, sbDateTime, FormatID, UserID.ToString(), FormatType);

                    JobXML = sb.ToString();

                    mediaJobEngineObj = new MediaJobEngine(SessionID, this.UserID, this.Language, TenantName);
                    // StampMediaJob rewrites JobXML by ref. The JOBID read from it is later passed
                    // to UpdateJobStatus.
                    retVal = mediaJobEngineObj.StampMediaJob(FormatID, null, SolutionName, ref JobXML); 

                    if (retVal == null)
                    {
                        // step 3: get job id, to update
                        jobID = ALCommon.GetInnerValue(ref JobXML, "<JOBID>", "</JOBID>");

                        // step 4: extract TextElements and GraphicElements
                        retVal = ExtractTextAndGraphicTags_HTML(FormatXML,FormatID, ElementGroupID, out FormatStatus);

                        // step 5: update Job 
                        if (retVal == null)
                        {
                            // The job becomes Done only when extraction succeeded. An extraction
                            // failure is returned as produced, without a CreateFormat_HTML entry,
                            // and the job keeps its earlier status.
                            ArtworkProducerCommon.UpdateJobStatus(UserID, this.Language, this.TenantName, SessionID, "Done", jobID);
                        }

                    }
                    else
                    {
                        // Job stamping failed; the format and its default page already exist at
                        // this point.
                        objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_HTML_FAILED", this.GetType().ToString(), "CreateFormat_HTML", null, retVal);
                        retVal = objEngineError.ErrorCollectionXML;
                    }
                }
                else
                {
                    // The CreateFormat failure is wrapped with this method's error code.
                    objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_HTML_FAILED", this.GetType().ToString(), "CreateFormat_HTML", null,retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                }

                return retVal;
            }
            catch (Exception e)
            {
                objEngineError.AppendError("APENGINE_FORMAT_CREATEFORMAT_HTML_EXCEPTION", this.GetType().ToString(), "CreateFormat_HTML", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        
        }

        /// <summary>
        /// Updates the format, looks up its default element group, and reruns tag extraction from
        /// the stored HTML file. The group id is written into the ElementGroupID field, so later
        /// calls on this instance see it.
        /// </summary>
        public string UpdateFormat_HTML(ref string FormatXML, Boolean UpdateCache, out string FormatStatus)
        {
            string retVal = null;
            string FormatID = null;

            FormatStatus = null;

            try
            {
                // If UpdateFormat hands back warning XML, that value is non-null and takes the
                // failure branch here.
                retVal = UpdateFormat(ref FormatXML, UpdateCache);
                if (retVal == null)
                {
                    FormatID = ALCommon.GetInnerValue(ref FormatXML, "<FORMATID>", "</FORMATID>");
                    // The default group is found from the stored relations rather than from the
                    // update XML, which need not contain the page.
                    retVal = GetDefaultElementGroup(FormatID, out ElementGroupID);
                    if (retVal == null)
                    {
                        retVal = ExtractTextAndGraphicTags_HTML(FormatXML, FormatID, ElementGroupID, out FormatStatus);
                        if (retVal != null)
                        {
                            objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_HTML_FAILED", this.GetType().ToString(), "UpdateFormat_HTML", null, retVal);
                            retVal = objEngineError.ErrorCollectionXML;

                        }
                    }
                    else
                    {
                        objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_HTML_FAILED", this.GetType().ToString(), "UpdateFormat_HTML", null, retVal);
                        retVal = objEngineError.ErrorCollectionXML;
                    }
                }
                else
                {
                    objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_HTML_FAILED", this.GetType().ToString(), "UpdateFormat_HTML", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                }

                return retVal;
            }
            catch (Exception e)
            {
                objEngineError.AppendError("APENGINE_FORMAT_UPDATEFORMAT_HTML_EXCEPTION", this.GetType().ToString(), "UpdateFormat_HTML", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }
        //to clear file if the acction failes in section creation, this is used because of partial transactional
        //system created
        private string DeleteFormatForSectionError(string FormatID)
        {
            // Removes the FORMAT entity just created when its section could not be made, using the
            // same single ENTITY DELETE operation as DeleteFormat; it does not touch any section
            // or cache. It replaces objEngineError, and its callers append their own error to the
            // collector it leaves without reading its return value.
            OperationQueue opQueue = null;
            Operation op = null;
            OMInterface omObj = null;
            string retVal = null;
            string omCallXML = null;
            
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine DeleteFormatForSectionError Starts");

                objEngineError = new ALErrorCommon();
                opQueue = new OperationQueue(false);
                op = new Operation("ENTITY", "DELETE");
                op.AddParameter("ENTITYID", FormatID);
                op.AddParameter("ENTITYTYPENAME", "FORMAT");
                opQueue.AddOperation(op);
                op = null;
                omCallXML = opQueue.Xml;

                omObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                retVal = omObj.Execute(ref omCallXML);

                if (retVal != null)
                {
                    objEngineError.AppendError("APENGINE_FORMAT_DELETEFORMATFORSECTIONERROR_FAILED", this.GetType().ToString(), "DeleteFormatForSectionError", null, retVal);
                    retVal = objEngineError.ErrorCollectionXML;
                    return retVal;
                }

                opQueue = null;
                omObj = null;

                return null;
            }
            catch (Exception e)
            {
                opQueue = null;
                op = null;
                omObj = null;

                objEngineError.AppendError("APENGINE_FORMAT_DELETEFORMATFORSECTIONERROR_EXCEPTION", this.GetType().ToString(), "DeleteFormatForSectionError", e, ReturnErrorXML);
                ReturnErrorXML = objEngineError.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Format.cs", SessionID.ToString(), "Engine DeleteFormatForSectionError Ends");
            }

        }

        /// <summary>
        /// Reads the format's stored HTML and collects elements whose id begins with ALTAG_TE_ or
        /// ALTAG_GE_, in document order. It then either creates new text and graphic elements in
        /// the given group or hands the tag list to the reconciliation helpers for existing ones.
        /// The text and graphic passes decide separately, then the format status becomes "Pending
        /// GraphicElement Files". A null or empty file path skips all of this and returns null, and
        /// there is no catch block, so file and parse errors reach the caller's.
        /// </summary>
        private string ExtractTextAndGraphicTags_HTML(string FormatXML, string FormatID, string ElementGroupID, out string FormatStatus)
        {
            //variables
            string retVal = null;
            ArtworkProducerCommon objApCommon = null;

            List<TextElementDetails> objExistingTextElements = null; //  existing elements in the ED
            List<GraphicElementDetails> objExistingGraphicElements = null;

            XPathDocument xDoc = null;
            XPathNodeIterator result = null;
            XPathDocument xpDoc = null;

            // The prefixes are matched case-insensitively in the XPath, and their length is cut
            // from the id to form the display name: "ALTAG_TE_Headline" gives "Headline", and
            // "altag_te_Title" gives "Title".
            string alTagTe = "ALTAG_TE_"; // constants
            string alTagGe = "ALTAG_GE_";

            string formatContentFileName = null; // full filename including path, where the html file is stored.

            StringBuilder sb = null;
            StringBuilder sbTagInfo = null;

            int existingTextElementsCount = 0;
            int existingGraphicElementsCount = 0;

            bool loadTextElements = false, loadGraphicElements = false;

            // Holds the ids already turned into elements in this call, so a repeated id in the
            // HTML produces one element, from its first occurrence.
            Hashtable hsUniqueIdentiferSeenSoFar = null;
            

            // initailzing the out param
            FormatStatus = null;

            // obtaining fileName for the format using FormatID
            formatContentFileName = ArtworkProducerCache.GetFormatOriginalFilePath(this.TenantName, FormatID);

            // exrtact tags from the file, prepare texelement and grphicelement xmls and insert
            if (!string.IsNullOrEmpty(formatContentFileName))
            {
                // loading the html file
                string htmlCode = File.ReadAllText(formatContentFileName);                    
                // Strips everything between "<html" and the next ">", so `<html lang="en"
                // xmlns="...">` becomes `<html>`. Dropping any default namespace lets the
                // unprefixed XPath names below, such as li, match the elements. Only the
                // all-lowercase and all-uppercase spellings of the tag are searched.
                int startPosition = htmlCode.IndexOf("<html", 0);
                if (startPosition < 0)
                {
                    startPosition = htmlCode.IndexOf("<HTML", 0);
                }
                if (startPosition >= 0)
                {
                    // Moves past the five characters of "<html", so startPosition is at least 5
                    // when the tag was found and stays -1 otherwise.
                    startPosition = startPosition + 5;
                }
                  
                if (startPosition > 0)
                {
                    int endPosition = htmlCode.IndexOf(">", startPosition);
                    // For a bare `<html>`, the ">" sits exactly at startPosition, and nothing is
                    // removed.
                    if (endPosition > startPosition)
                    {
                        htmlCode = htmlCode.Remove(startPosition, endPosition - startPosition);
                    }
                }
                // The file is read as XML, so the HTML must be well-formed. The DOCTYPE is allowed
                // to parse, while the null resolver keeps any external DTD it names from being
                // loaded. Malformed markup throws XmlException to the caller.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                settings.ProhibitDtd = false;
                
                XmlReader reader = XmlReader.Create(new StringReader(htmlCode), settings);
                xDoc = new XPathDocument(reader);

                //create a hashtable to stort the unique identifier
                hsUniqueIdentiferSeenSoFar = new Hashtable();

                // creating two container objects to store the elementgroup, textelement and graphicelement details
                sb = new StringBuilder(16);
                sbTagInfo = new StringBuilder(16);


                // exrtacting all tags with ALTAGTE to determineExisting Elements list
                // and updating Format Status  

                objApCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                // Fetches the current format status plus the group's existing text and graphic
                // elements with their counts. A failure is returned as is.
                retVal = objApCommon.GetFormatStatusAndTEsAndGEs(FormatID, ElementGroupID, out FormatStatus, 
                                                                                    out objExistingTextElements, 
                                                                                    out existingTextElementsCount,
                                                                                    out objExistingGraphicElements, 
                                                                                    out existingGraphicElementsCount); 
                if (retVal != null)
                {
                    return retVal;
                }


                // Selects elements whose lowercase-named id attribute, upper-cased, starts with
                // ALTAG_TE_, in document order. An attribute spelled ID is not matched by this
                // XPath.
                result = xDoc.CreateNavigator().Select("//*[(starts-with(translate(@id,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')" +
                                                       ",'" + alTagTe + "'))]");
                // New text elements are created unless the status equals, ignoring case, "Changed
                // Format Files Processing In Progess" and the group already has text elements.
                // Only in that case are the existing elements reconciled instead.
                if ((string.Compare(FormatStatus, "Changed Format Files Processing In Progess", true) != 0)
                    || (objExistingTextElements.Count == 0))
                {
                    string strUniqueIdentifier = null;
                    char defaultOption = '1';
                    string strPrefix = null, strSuffix = null, strOptionValue = null;
                    int idxSuffix = 0;
                    XPathNodeIterator liNodes = null;
                    StringBuilder tagInfoSB = null;
                    StringBuilder tagValueSB = new StringBuilder(16);
                    string TEUniqueIdentifier = null;
                    string strLiOuterXml = null;
                    ulong ui64 = 0;
                    string FieldsXml = null;

                    tagInfoSB = new StringBuilder(20);

                    // The group wrapper is started even without tags, but loadTextElements then
                    // stays false, so nothing is sent.
                    sb.AppendFormat("<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID>", ElementGroupID);
                    // generate xml for new text elements

                    if (result != null && result.Count > 0)
                    {
                        loadTextElements = true;

                        sb.AppendFormat("<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>");
                        // sequence of tags in the document                            
                        while (result.MoveNext())
                        {
                            FieldsXml = "";
                            strPrefix = ""; strSuffix = ""; strOptionValue = "";
                            defaultOption = '1';
                            tagInfoSB.Remove(0, tagInfoSB.Length);
                            tagValueSB.Remove(0, tagValueSB.Length);

                            // The id is read case-sensitively. TEUniqueIdentifier holds the
                            // element name, which is used to tell UL and OL lists from other
                            // elements.
                            strUniqueIdentifier = result.Current.GetAttribute("id", ""); // case sensitve id
                            TEUniqueIdentifier = result.Current.Name;

                            if (string.IsNullOrEmpty(strUniqueIdentifier))
                            {
                                strUniqueIdentifier = result.Current.GetAttribute("ID", "");
                            }

                            if (!hsUniqueIdentiferSeenSoFar.Contains(strUniqueIdentifier))
                            {
                                ui64 = 0;
                                // The text element id is generated here and reused for the field
                                // node, so both refer to the same value.
                                ALCommon.GenerateUniqueID(ref ui64);


                                sb.Append("<TEXTELEMENT>");
                                sb.AppendFormat("<TEXTELEMENTID>{0}</TEXTELEMENTID>", ui64);
                                sb.AppendFormat("<TEXTTAGNAME>{0}</TEXTTAGNAME>", strUniqueIdentifier);
                                sb.AppendFormat("<TEXTELEMENTNAME>{0}</TEXTELEMENTNAME>", strUniqueIdentifier.Substring(alTagTe.Length));
                                sb.AppendFormat("<DESCRIPTION></DESCRIPTION>");
                                sb.Append("<MAXCHARSALLOWED>0</MAXCHARSALLOWED><ISMANDATORY>0</ISMANDATORY>");
                                // CurrentPosition is the 1-based position in the matched set and
                                // counts duplicates. If the second match repeats the first id, the
                                // third match still gets display order 3.
                                sb.AppendFormat("<ELEMENTDISPLAYORDER>{0}</ELEMENTDISPLAYORDER>", result.CurrentPosition);
                                sb.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", 
                                    DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                sb.AppendFormat("<TEXTELEMENTTYPE>1</TEXTELEMENTTYPE>");  // 1 for Text
                                sb.AppendFormat("<DATATYPE>HTML</DATATYPE>");
                                sb.Append("<ISHIDDEN>0</ISHIDDEN><EDITABLE>1</EDITABLE>");

                                // A non-list element becomes one default option holding its inner
                                // XML. UL and OL elements become one option per li child.
                                if ((string.Compare(TEUniqueIdentifier, "UL", true) != 0) && (string.Compare(TEUniqueIdentifier, "OL", true) != 0))
                                {
                                    strOptionValue = result.Current.InnerXml;
                                    if (!string.IsNullOrEmpty(strOptionValue))
                                    {
                                        // Every option, prefix, suffix and content value in this
                                        // method goes through the same pair:
                                        // DecodeSpecialCharacters, then EncodeSpecialCharacters.
                                        strOptionValue = ALSpecialCharHandling.DecodeSpecialCharacters(strOptionValue);
                                        ALSpecialCharHandling.EncodeSpecialCharacters(ref strOptionValue);

                                        sb.Append("<TEXTELEMENT_OPTION TYPE='RELATION'><TEXTELEMENTOPTION>");
                                        // The inner XML is both value and display text, and the
                                        // same pair goes into the ItemCollection used for the
                                        // field node. For `<p id="ALTAG_TE_Intro">Hello</p>`, both
                                        // are Hello.
                                        sb.AppendFormat("<OPTIONORDER>1</OPTIONORDER><ISDEFAULTOPTION>1</ISDEFAULTOPTION><OPTIONVALUE>{0}</OPTIONVALUE><OPTIONDISPLAYTEXT>{1}</OPTIONDISPLAYTEXT>", strOptionValue, strOptionValue);
                                        
                                        sb.Append("</TEXTELEMENTOPTION></TEXTELEMENT_OPTION>");
                                        tagValueSB.AppendFormat(@"<ItemCollection>
                                                                        <Item><Value>{0}</Value><DisplayValue>{1}</DisplayValue></Item>
                                                                    </ItemCollection>", strOptionValue,strOptionValue);
                                    }
                                }
                                else
                                {
                                    // Children named li are tried first, then LI. If neither
                                    // exists, no option wrapper is written and the loop below has
                                    // nothing to visit.
                                    liNodes = result.Current.Select("li");
                                    if (liNodes == null || liNodes.Count == 0)
                                    {
                                        liNodes = result.Current.Select("LI");
                                    }
                                    if (liNodes.Count > 0)
                                    {
                                        sb.Append("<TEXTELEMENT_OPTION TYPE='RELATION'>");
                                        tagValueSB.AppendFormat("<ItemCollection>");
                                    }

                                    tagInfoSB.Remove(0, tagInfoSB.Length);
                                    while (liNodes.MoveNext())
                                    {
                                        strOptionValue = liNodes.Current.InnerXml;
                                        if (!string.IsNullOrEmpty(strOptionValue))
                                        {
                                            // Prefix and suffix come from the first li with
                                            // content in which the text is found, and they are
                                            // kept for the whole list. `<li class="a">Red</li>`
                                            // gives prefix `<li class="a">` and suffix `</li>`,
                                            // stored once as TAGCONFIGURATION.
                                            if ((string.IsNullOrEmpty(strPrefix)) || (string.IsNullOrEmpty(strSuffix)))
                                            {
                                                strLiOuterXml = liNodes.Current.OuterXml;
                                                idxSuffix = strLiOuterXml.IndexOf(strOptionValue);
                                                if (idxSuffix >= 0)
                                                {
                                                    strPrefix = strLiOuterXml.Substring(0, idxSuffix);
                                                    strPrefix = ALSpecialCharHandling.DecodeSpecialCharacters(strPrefix);
                                                    ALSpecialCharHandling.EncodeSpecialCharacters(ref strPrefix);

                                                    idxSuffix = idxSuffix + strOptionValue.Length;
                                                    strSuffix = strLiOuterXml.Substring(idxSuffix);
                                                    strSuffix = ALSpecialCharHandling.DecodeSpecialCharacters(strSuffix);
                                                    ALSpecialCharHandling.EncodeSpecialCharacters(ref strSuffix);

                                                    tagInfoSB.AppendFormat("<TAGCONFIGURATION><ADDITIONALINFO><TAGPREFIX>{0}</TAGPREFIX><TAGSUFFIX>{1}</TAGSUFFIX></ADDITIONALINFO></TAGCONFIGURATION>", strPrefix, strSuffix);
                                                }
                                            }

                                            strOptionValue = ALSpecialCharHandling.DecodeSpecialCharacters(strOptionValue);
                                            ALSpecialCharHandling.EncodeSpecialCharacters(ref strOptionValue);
                                        
                                            sb.Append("<TEXTELEMENTOPTION>");
                                            // The first option gets ISDEFAULTOPTION 1 and every
                                            // later one 0, while OPTIONORDER is 1 for all of them.
                                            // Empty li elements are skipped and do not use up the
                                            // default flag.
                                            sb.AppendFormat("<OPTIONORDER>1</OPTIONORDER><ISDEFAULTOPTION>{2}</ISDEFAULTOPTION><OPTIONVALUE>{0}</OPTIONVALUE><OPTIONDISPLAYTEXT>{1}</OPTIONDISPLAYTEXT>", strOptionValue, strOptionValue, defaultOption);
                                            sb.Append("</TEXTELEMENTOPTION>");

                                            if (defaultOption == '1')
                                            {
                                                defaultOption = '0';
                                            }
                                            tagValueSB.AppendFormat("<Item><Value>{0}</Value><DisplayValue>{1}</DisplayValue></Item>", strOptionValue, strOptionValue);
                                        }
                                    }

                                    if (liNodes.Count > 0)
                                    {
                                        tagValueSB.AppendFormat("</ItemCollection>");
                                        sb.Append("</TEXTELEMENT_OPTION>");
                                    }
                                }

                                // The field node reuses the generated id, the display order and
                                // the display name, such as "Intro", with the collected
                                // ItemCollection. An empty result leaves the node out.
                                FieldsXml = ArtworkProducerCommon.PrepareFieldXML(ui64.ToString(), "HTML", "MULTILINE",
                                                                                        result.CurrentPosition.ToString(),
                                                                                        strUniqueIdentifier.Substring(alTagTe.Length),
                                                                                        "HTML", true, tagValueSB.ToString(), null, null);
                                if (!string.IsNullOrEmpty(FieldsXml))
                                {
                                    sb.AppendFormat("<FIELDNODE>{0}</FIELDNODE>", FieldsXml);
                                }

                                if ((tagInfoSB != null) && (tagInfoSB.Length > 0))
                                {
                                    // The tag configuration is present only for lists where a
                                    // prefix and suffix were found.
                                    sb.AppendFormat("<TAGCONFIGURATIONXML>{0}</TAGCONFIGURATIONXML>", tagInfoSB);
                                }
                                if (!string.IsNullOrEmpty(FormatID))
                                {
                                    sb.AppendFormat("<FORMAT_TEXTELEMENT TYPE='RELATION'>{0}</FORMAT_TEXTELEMENT>", FormatID);
                                }

                                sb.Append("</TEXTELEMENT>");

                                // The id is recorded after its element is written, so a later
                                // match with the same id is skipped. The Contains check above
                                // keeps Add from meeting a duplicate key.
                                hsUniqueIdentiferSeenSoFar.Add(strUniqueIdentifier, strUniqueIdentifier);

                            }
                        }

                        sb.Append("</ELEMENTGROUP_TEXTELEMENT>");


                    }
                    sb.Append("</ELEMENTGROUP>");

                    // create TextElement Objects
                    if (loadTextElements)
                    {
                        string tempXml = null;
                        ElementGroupEngine ElementGroupEngineObj = null;
                        
                        tempXml = sb.ToString();
                        ElementGroupEngineObj = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                        // One call creates every new text element under the group. A failure
                        // returns at once, and the graphic pass does not run.
                        retVal = ElementGroupEngineObj.UpdateElementGroup(ref tempXml);

                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }
                }
                else // update the existing tags
                {
                    // Builds the reconciliation input: one TEXTELEMENT per matched tag, including
                    // repeats, since no seen-set is used here, with name, display name, content
                    // and position.
                    sbTagInfo.Append("<TAGLIST><TEXTTAGLIST>");
                    if (result != null && result.Count > 0)
                    {
                        string tempUniqueIdentifier = null;
                        string tempText = null;
                        while (result.MoveNext())
                        {
                            tempUniqueIdentifier = result.Current.GetAttribute("id", "");
                            if (string.IsNullOrEmpty(tempUniqueIdentifier))
                            {
                                tempUniqueIdentifier = result.Current.GetAttribute("ID", "");
                            }
                            //updating the content. tempText holds these contents.
                            tempText = result.Current.InnerXml;
                            if (!string.IsNullOrEmpty(tempText))
                            {
                                tempText = ALSpecialCharHandling.DecodeSpecialCharacters(tempText);
                                ALSpecialCharHandling.EncodeSpecialCharacters(ref tempText);
                            }

                            // For `<p id="ALTAG_TE_Intro">Hello</p>` at position 2, this writes
                            // TAGNAME ALTAG_TE_Intro, TAGDISPLAYNAME Intro, CONTENT Hello, and 2
                            // for both orders.
                            sbTagInfo.AppendFormat("<TEXTELEMENT><TAGNAME>{0}</TAGNAME>", tempUniqueIdentifier);
                            sbTagInfo.AppendFormat("<TAGDISPLAYNAME>{0}</TAGDISPLAYNAME>", tempUniqueIdentifier.Substring(alTagTe.Length));
                            sbTagInfo.Append("<TEXTELEMENTTYPE>1</TEXTELEMENTTYPE>");
                            sbTagInfo.AppendFormat("<CONTENT>{0}</CONTENT>", tempText);
                            sbTagInfo.AppendFormat("<ELEMENTORDER>{0}</ELEMENTORDER>", result.CurrentPosition);
                            sbTagInfo.AppendFormat("<DATATYPE>HTML</DATATYPE>");
                            sbTagInfo.AppendFormat("<ELEMENTDISPLAYORDER>{0}</ELEMENTDISPLAYORDER>", result.CurrentPosition);
                            sbTagInfo.Append("</TEXTELEMENT>");
                        }
                    }
                    sbTagInfo.Append("</TEXTTAGLIST></TAGLIST>");

                    // updating the content
                    xpDoc = new XPathDocument(new StringReader(sbTagInfo.ToString()));
                    // The helper compares the existing text elements with this tag list. Its
                    // error, if any, ends the method before the graphic pass.
                    retVal = objApCommon.HandleTemplateFileChanges_TextElement(objExistingTextElements,
                                                                                            xpDoc.CreateNavigator(), 
                                                                                            ElementGroupID, 
                                                                                            existingTextElementsCount,
                                                                                            FormatID,
                                                                                            "HTML");
                    if (retVal != null)
                        return retVal;

                }

                //exrtacting all tags with ALTAGGE to determine existing Elements list.

                result = xDoc.CreateNavigator().Select(@"//*[(starts-with(translate(@id,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')" +
                                                       @",'" + alTagGe + "'))]");

                // The same decision is made for graphics, independently, so text elements can be
                // reconciled while graphics are created new, or the reverse.
                if ((string.Compare(FormatStatus, "Changed Format Files Processing In Progess", true) != 0) 
                    || (objExistingGraphicElements.Count == 0))
                {
                    string strUniqueIdentifier = null;
                    
                    // The builder still holds the text group XML, so it is cleared first.
                    sb.Remove(0,sb.Length);
                    sb.AppendFormat("<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID>", ElementGroupID);
                    // generate xml for new graphic elements
                    if (result != null && result.Count > 0)
                    {
                        loadGraphicElements = true;

                        sb.AppendFormat("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>");
                        while (result.MoveNext())
                        {
                            strUniqueIdentifier = result.Current.GetAttribute("id", "");
                            if (string.IsNullOrEmpty(strUniqueIdentifier))
                            {
                                strUniqueIdentifier = result.Current.GetAttribute("ID", "");
                            }

                            // Graphic elements get no generated id, options or field node. They
                            // carry only tag name, display name, order, creation time and the
                            // format link.
                            if (!hsUniqueIdentiferSeenSoFar.Contains(strUniqueIdentifier))
                            {

                                sb.Append("<GRAPHICELEMENT>");
                                sb.AppendFormat("<GRAPHICTAGNAME>{0}</GRAPHICTAGNAME>", strUniqueIdentifier);
                                sb.AppendFormat("<GRAPHICELEMENTNAME>{0}</GRAPHICELEMENTNAME>", strUniqueIdentifier.Substring(alTagGe.Length));
                                sb.AppendFormat("<DESCRIPTION></DESCRIPTION>");
                                sb.AppendFormat("<ELEMENTDISPLAYORDER>{0}</ELEMENTDISPLAYORDER>", result.CurrentPosition);
                                sb.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", 
                                                DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second); 
                                if (!string.IsNullOrEmpty(FormatID))
                                {
                                    sb.AppendFormat("<FORMAT_GRAPHICELEMENT TYPE='RELATION'>{0}</FORMAT_GRAPHICELEMENT>", FormatID);
                                }
                                
                                sb.Append("</GRAPHICELEMENT>");
                                
                                // save state 
                                hsUniqueIdentiferSeenSoFar.Add(strUniqueIdentifier, strUniqueIdentifier);
                            }
                        }
                        sb.Append("</ELEMENTGROUP_GRAPHICELEMENT>");

                    }

                    sb.Append("</ELEMENTGROUP>");

                    // create GraphicElement Objects
                    if (loadGraphicElements)
                    {
                        string tempXml = null;
                        ElementGroupEngine ElementGroupEngineObj = null;

                        tempXml = sb.ToString();
                        ElementGroupEngineObj = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                        retVal = ElementGroupEngineObj.UpdateElementGroup(ref tempXml);

                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }
                }
                else // update existing elements
                {

                    // Clears the text tag list left over from the text pass, if any.
                    sbTagInfo.Remove(0, sbTagInfo.ToString().Length);

                    sbTagInfo.Append("<TAGLIST><GRAPHICTAGLIST>");
                    if (result != null && result.Count > 0)
                    {
                        string tempUniqueIdentifier = null;
                        string tempText = null;
                        while (result.MoveNext())
                        {
                            tempUniqueIdentifier = result.Current.GetAttribute("id", "");
                            if (string.IsNullOrEmpty(tempUniqueIdentifier))
                            {
                                tempUniqueIdentifier = result.Current.GetAttribute("ID", "");
                            }
                            tempText = result.Current.InnerXml;
                            if (!string.IsNullOrEmpty(tempText))
                            {
                                tempText = ALSpecialCharHandling.DecodeSpecialCharacters(tempText);
                                ALSpecialCharHandling.EncodeSpecialCharacters(ref tempText);
                            }
                            // Graphic entries carry name, display name and position. For `<img
                            // id="ALTAG_GE_Logo"/>` at position 1, the display name is Logo.
                            sbTagInfo.AppendFormat("<GRAPHICELEMENT><TAGNAME>{0}</TAGNAME>"    , tempUniqueIdentifier );
                            sbTagInfo.AppendFormat("<TAGDISPLAYNAME>{0}</TAGDISPLAYNAME>"      , tempUniqueIdentifier.Substring(alTagGe.Length));
                            sbTagInfo.AppendFormat("<ELEMENTORDER>{0}</ELEMENTORDER>"          , result.CurrentPosition);
                            sbTagInfo.AppendFormat("<ELEMENTDISPLAYORDER>{0}</ELEMENTDISPLAYORDER>",result.CurrentPosition);
                            sbTagInfo.Append("</GRAPHICELEMENT>");
                        }
                    }
                    sbTagInfo.Append("</GRAPHICTAGLIST></TAGLIST>");

                    // updating the graphic element files
                    xpDoc = null;
                    xpDoc = new XPathDocument(new StringReader(sbTagInfo.ToString()));
                    // Reconciles the graphic tags with the group's existing graphic elements; an
                    // error ends the method before the status update.
                    retVal = objApCommon.HandleTemplateFileChanges_GraphicElement(objExistingGraphicElements,
                                                                                            xpDoc.CreateNavigator(), 
                                                                                            ElementGroupID, 
                                                                                            existingGraphicElementsCount,
                                                                                            FormatID);
                    if (retVal != null)
                        return retVal;



                }
                // Update Status to Proces Pending
                FormatStatus = "Pending GraphicElement Files";


                // The new status is both returned through FormatStatus and written to the record
                // with a minimal update, for example
                // <FORMAT><FORMATID>15</FORMATID><FORMATSTATUS>Pending GraphicElement
                // Files</FORMATSTATUS></FORMAT>.
                StringBuilder sbTempFormatStatus = new StringBuilder(100);
                String newFormatXml = null;

                sbTempFormatStatus.AppendFormat("<FORMAT><FORMATID>{0}</FORMATID><FORMATSTATUS>{1}</FORMATSTATUS></FORMAT>", FormatID, FormatStatus);
                newFormatXml = sbTempFormatStatus.ToString();

                // UpdateCache is false and no FORMATNAME is sent, so neither section rename nor
                // cache refresh runs. This call also replaces objEngineError, and its result
                // becomes the method's result.
                retVal = UpdateFormat(ref newFormatXml, false);

            }// end of formatFileName check
            return retVal;
        
        }

        /// <summary>
        /// Finds a format's default element group by a hierarchical search from the format through
        /// FORMAT_ARTWORKPAGE and ARTWORKPAGE_ELEMENTGROUP, keeping groups whose ISDEFAULT is 1.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        private string GetDefaultElementGroup(string FormatID, out string str_ElementGroupID)
        {
            StringBuilder FilterXML = null;
            OMInterface OMInterfaceObj = null;
            string retVal = null;
            string FormatDetails = null;

            str_ElementGroupID = null;

            // getting the element group id of the default page and group
            FilterXML = new StringBuilder(16);
            // The format id is escaped before it goes into EXPRESSIONVALUE, so it cannot break the
            // search XML.
            FilterXML.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>FORMAT</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>FORMATID</EXPRESSION>
                                                     <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                    <FILTERID>1</FILTERID>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                    
                                                </FILTER>
                                             </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>FORMATID</FIELDNAME>
                                                    <ALIAS>FORMATID</ALIAS>
                                                </EXPRESSION>                                               
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>
                                                <RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ELEMENTGROUPID</FIELDNAME>
                                                            <ALIAS>ELEMENTGROUPID</ALIAS>
                                                        </EXPRESSION>                                                        
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>ISDEFAULT</EXPRESSION>
                                                             <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                    
                                                        </FILTER>
                                                     </FILTERLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </TARGETENTITY>
                                  </SEARCH>", SecurityElement.Escape(FormatID));

            OMInterfaceObj = new OMInterface(this.UserID, this.Language, this.TenantName);

            retVal = OMInterfaceObj.GetHierarchialData(FilterXML.ToString(), ref FormatDetails);
            if (retVal == null)
            {
                // The first ELEMENTGROUPID in the result is taken. The out value stays null when
                // the search fails or finds no default group.
                str_ElementGroupID = ALCommon.GetInnerValue(ref FormatDetails, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
            }

            return retVal;
        }
        /// <summary>
        /// Looks up one format's FORMATID and FORMATTYPE in a per-tenant cached document of all
        /// formats. It searches and caches that document afresh when it is not cached or does not
        /// hold the id.
        /// </summary>
        internal string GetFormatDetails(string FormatID, ref string FormatDetails)
        {
            XPathNavigator xpNavObj = null;
            string cacheKey = null;
            XPathDocument formatsXmlDocument = null;
            SearchHelper seaObj = null;
            string xpath = null;
            string searchResultXml = null;
            string retVal = null;

            // For tenant T1 the key is "T1_AP_FORMATCOLLECTIONXMLDOC", so each tenant has its own
            // cache entry.
            cacheKey = this.TenantName + "_AP_FORMATCOLLECTIONXMLDOC";
            if (CacheManager.IsCached(cacheKey))
            {
                formatsXmlDocument = (XPathDocument)CacheManager.GetCacheItem(cacheKey);
                xpNavObj = formatsXmlDocument.CreateNavigator();
                // The id sits unquoted in the predicate, so XPath compares numbers: FormatID 15
                // matches <FORMATID>15</FORMATID> and also 015.
                xpath = "FORMATCOLLECTION/FORMAT[FORMATID=" + FormatID + "]";
                xpNavObj = xpNavObj.SelectSingleNode(xpath);
                if (xpNavObj != null)
                {
                    FormatDetails = xpNavObj.OuterXml;
                    return null;
                }
            }
            // On a cache miss, or when the id is absent, fetches all formats without
            // authorization, sorted by FORMATID ascending, with only the FORMATID and FORMATTYPE
            // fields.
            seaObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
            seaObj.Init("FORMAT", "ENTITY");
            seaObj.AuthorizationRequired = false;
            seaObj.SearchAllFacets = false;
            seaObj.SortColumnName = "FORMATID";
            seaObj.SortOrder = "ASC";
            seaObj.AddFields("FORMATID", "FORMAT");
            seaObj.AddFields("FORMATTYPE", "FORMAT");
            searchResultXml = null;

            retVal = seaObj.DoSearch(ref searchResultXml);
            if (retVal != null)
            {
                return retVal;
            }
            formatsXmlDocument = new XPathDocument(new StringReader(searchResultXml));
            // The fresh document goes into the cache under the same key before the lookup runs
            // against it.
            CacheManager.AddCacheItem(cacheKey, formatsXmlDocument);
            xpNavObj = formatsXmlDocument.CreateNavigator();
            xpath = "FORMATCOLLECTION/FORMAT[FORMATID=" + FormatID + "]";
            xpNavObj = xpNavObj.SelectSingleNode(xpath);
            if (xpNavObj != null)
            {
                FormatDetails = xpNavObj.OuterXml;
                return null;
            }
            // Returns null whether or not the id was found. When it was not found, FormatDetails
            // is left as the caller passed it.
            return null;
        }
        
        /// <summary>
        /// Returns the ERRORTYPE of the first ERROR under an ERRORCOLLECTION root, or an empty
        /// string when there is none; XML that does not parse throws to the caller. For a first
        /// error typed Warning, it returns "Warning", which UpdateFormat upper-cases before
        /// comparing.
        /// </summary>
        private string CheckForErrorType(string ErrorXML)
        {
            XPathDocument m_errXpathDocument;
            XPathNavigator m_errXpathNavigator;
            string ErrorMode = "";
            m_errXpathDocument = new XPathDocument(new StringReader(ErrorXML));
            m_errXpathNavigator = m_errXpathDocument.CreateNavigator();
            if (m_errXpathNavigator != null)
            {
                XPathNavigator tempXPathNavigator = m_errXpathNavigator.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE");
                if (tempXPathNavigator != null)
                {
                    ErrorMode = tempXPathNavigator.InnerXml;
                    return ErrorMode;
                }
                else
                {
                    return ErrorMode;
                }
            }
            else
            {
                return ErrorMode;
            }
        }
    }
}
