/*
 * Manages campaign records and their matching artwork sections. Each public method turns its input
 * into an entity request and runs it through OMInterface, or through a ServiceOperations search,
 * and then keeps a section in step with the campaign. Creating a campaign creates a section named
 * from the campaign name and its new ID, and deletes the campaign again if that section cannot be
 * made. Renaming a campaign renames its section, and deleting campaigns deletes their sections.
 * Every method returns null on success or an error collection XML built in the shared
 * objErrorCommon field, which each method replaces with a fresh collector when it starts.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// This class is used to create, update, get and delete Campaign 
    /// </summary>
    public class CampaignEngine : ALBaseEngine
    {
        /// <summary>
        /// Error collector shared by all methods of the instance. Each public method and the
        /// rollback helper reassign it at their start, so once CreateCampaign calls
        /// DeleteCampaignForSectionError, it goes on appending to the helper's collector.
        /// </summary>
        private Welbeza.ALErrorCommon objErrorCommon;
        /// <summary>
        /// Holds the error XML from the most recent caught exception on this instance. Each catch
        /// block passes its current value to AppendError and then overwrites it with the new
        /// collection.
        /// </summary>
        private string ReturnErrorXML;
        private const String PageName = " Page";
        private const String GroupName = " Group";
        /// <summary>
        /// Characters handed to RepalceUnwantedCharacter when a campaign name is turned into a
        /// section name; it holds only the backslash.
        /// </summary>
        private char[] CharToReplace = { '\\' };

        public CampaignEngine()
            : base()
        {
        }

        public CampaignEngine(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Method to create a Campaign 
        /// </summary>
        /// <param name="CampaignXML">Campaign details in xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string CreateCampaign(ref string CampaignXML)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine CreateCampaign Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                string OpResult = null;
                string RequestXML = null;
                string SectionName;

                // A single CREATEDATA operation carries the caller's XML unchanged. The queue's
                // Xml becomes the request, and Execute takes it by ref; ProcessReturnXML later
                // reads the created record out of RequestXML as Execute leaves it.
                objOP = new Operation("ENTITY", "CREATEDATA");
                objOP.AddParameter("INPUTXML", CampaignXML);
                objOQ = new OperationQueue(false);
                objOQ.AddOperation(objOP);

                RequestXML = objOQ.Xml;
                // A new OMInterface is built per call from the engine's user, language and tenant.
                objOM = new OMInterface(UserID, Language, TenantName);
                OpResult = objOM.Execute(ref RequestXML);

                objOQ = null;
                objOP = null;
                objOM = null;

                // A non-null result from Execute means the create failed. The OM error text is
                // wrapped into the collection and nothing else is attempted, so no section is made
                // for a campaign that was not created.
                if (OpResult != null)
                {
                    objErrorCommon.AppendError("APENGINE_CAMPAIGN_CREATECAMPAIGN_FAILED", this.GetType().ToString(), "CreateCampaign", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }

                string sCampaignName = null;
                string sCampaignID = null;
                // On success CampaignXML is overwritten with the processed CREATEDATA response, so
                // the caller gets the stored record back. The new CAMPAIGNID is read from that
                // response, not from the input.
                CampaignXML = ArtworkProducerEngine.ProcessReturnXML(ref RequestXML, "CREATEDATA");
                sCampaignID = Welbeza.ALCommon.GetInnerValue(ref CampaignXML, "<CAMPAIGNID>", "</CAMPAIGNID>");

                // If the response carries no CAMPAIGNID, no section is created and the method
                // still reports success.
                if (sCampaignID != null)
                {
                    // The name is decoded before use. The section name is built from a copy, so
                    // CampaignXML keeps its encoded text.
                    sCampaignName = Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(Welbeza.ALCommon.GetInnerValue(ref CampaignXML, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                    SectionName = sCampaignName;

                    ArtworkProducerCommon objAPCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                    string NewSectionID = null;
                    // Definition mode is set on the helper before it creates the section.
                    objAPCommon.Mode = ArtworkProducerCommon.ModeType.Definition;

                    // SectionName is passed by ref, so the cleaned text is what the section is
                    // created with.
                    OpResult = ArtworkProducerEngine.RepalceUnwantedCharacter(ref SectionName, CharToReplace);
                    Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Before CreateSection");
                    // The section name joins the cleaned campaign name and the new ID with an
                    // underscore. For example, campaign "Summer" with ID 42 gives section
                    // "Summer_42".
                    OpResult = objAPCommon.CreateSection(SectionName + "_" + sCampaignID, null, out NewSectionID);
                    Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "After CreateSection");

                    if (OpResult != null)
                    {
                        // If the section cannot be created, the campaign just created is deleted
                        // so that no campaign is left without its section. This call replaces
                        // objErrorCommon, so any rollback failure it records and the error
                        // appended next end up in the same returned collection.
                        DeleteCampaignForSectionError(sCampaignID);
                        objErrorCommon.AppendError("APENGINE_CAMPAIGN_CREATECAMPAIGN_CREATESECTION_FAILED", this.GetType().ToString(), "CreateCampaign", null, OpResult);
                        OpResult = objErrorCommon.ErrorCollectionXML;
                        return OpResult;
                    }
                }
                else
                    return null;
                return null;
            }
            catch (Exception ex)
            {
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                objOQ = null;
                objOP = null;
                objOM = null;
                // The exception is added to the current collector together with ReturnErrorXML
                // from any earlier failure on this instance, and the resulting collection becomes
                // the return value.
                objErrorCommon.AppendError("APENGINE_CAMPAIGN_CREATECAMPAIGN_EXCEPTION", this.GetType().ToString(), "CreateCampaign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Runs on every exit path, including the early error returns, so each Starts log
                // entry gets a matching Ends entry.
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine CreateCampaign Ends");
            }
        }

        /// <summary>
        /// Method to update a Campaign 
        /// </summary>
        /// <param name="CampaignXML">Campaign details in xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string UpdateCampaign(ref string CampaignXML)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine UpdateCampaign Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                string OpResult = null;
                string RequestXML = null;

                // One UPDATEDATA operation carries the caller's XML as given. Unlike
                // CreateCampaign, CampaignXML is not replaced with the response, so the ref value
                // comes back as passed.
                objOP = new Operation("ENTITY", "UPDATEDATA");
                objOP.AddParameter("INPUTXML", CampaignXML);
                objOQ = new OperationQueue(false);
                objOQ.AddOperation(objOP);

                RequestXML = objOQ.Xml;
                objOM = new OMInterface(UserID, Language, TenantName);
                OpResult = objOM.Execute(ref RequestXML);

                objOQ = null;
                objOP = null;
                objOM = null;

                if (OpResult == null)
                {
                    // The section is renamed only when the update includes a CAMPAIGNNAME element;
                    // updates that touch other fields leave the section alone.
                    if (CampaignXML.Contains("<CAMPAIGNNAME>"))
                    {
                        // Both the name and the ID are read from the caller's input, not from an
                        // OM response, so the input must carry CAMPAIGNID as well for a rename to
                        // happen.
                        string CampaignName = Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(Welbeza.ALCommon.GetInnerValue(ref CampaignXML, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                        string SectionID = Welbeza.ALCommon.GetInnerValue(ref CampaignXML, "<CAMPAIGNID>", "</CAMPAIGNID>");
                        String SectionName = CampaignName;

                        // If either value comes back null, the rename is skipped and the update
                        // still returns null.
                        if (CampaignName != null && SectionID != null)
                        {
                            OpResult = ArtworkProducerEngine.RepalceUnwantedCharacter(ref SectionName, CharToReplace);
                            ArtworkProducerCommon objAPCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                            Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Before RenameSection");
                            // The section is renamed to the cleaned campaign name, and the
                            // campaign ID is passed as the section identifier.
                            OpResult = objAPCommon.RenameSection(SectionName, SectionID);
                            Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "After RenameSection");
                            if (OpResult != null)
                            {
                                objErrorCommon.AppendError("APENGINE_CAMPAIGN_UPDATECAMPAIGN_RENAMESECTION_FAILED", this.GetType().ToString(), "UpdateCampaign", null, OpResult);
                                OpResult = objErrorCommon.ErrorCollectionXML;
                                return OpResult;
                            }
                        }
                    }
                }
                else
                {
                    // The update itself failed in OM, so no rename is attempted and the OM error
                    // is returned wrapped in the collection.
                    objErrorCommon.AppendError("APENGINE_CAMPAIGN_UPDATECAMPAIGN_FAILED", this.GetType().ToString(), "UpdateCampaign", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                objOQ = null;
                objOP = null;
                objOM = null;

                objErrorCommon.AppendError("APENGINE_CAMPAIGN_UPDATECAMPAIGN_EXCEPTION", this.GetType().ToString(), "UpdateCampaign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine UpdateCampaign Ends");
            }
        }

        /// <summary>
        /// Method to get details of a Campaign 
        /// </summary>
        /// <param name="CampaignID">Campaign ID of the Campaign</param>
        /// <param name="AttributesXML">Attributes of Campaign that need to be returned, Pass NULL to get all the attributes</param>
        /// <param name="AssociationXML">Associations that need to be returned, Pass NUll to get no associations</param>
        /// <param name="ReturnCampaignDetailsXML">Campaign details xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string GetCampaign(ulong CampaignID, string AttributesXML, string AssociationXML, out string ReturnCampaignDetailsXML)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine GetCampaign Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                ReturnCampaignDetailsXML = null;
                StringBuilder objSB = new StringBuilder();
                XPathDocument objXPathDoc = null;
                XPathNavigator objXPathNav = null;
                XPathNodeIterator objXPathNavIter = null;
                // DTD processing is set to Ignore and no XmlResolver is set, so DOCTYPE
                // declarations in the caller's fragments are skipped and nothing external is
                // fetched while parsing.
                XmlReaderSettings objReaderSettings = new XmlReaderSettings();
                objReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                objReaderSettings.XmlResolver = null;
                // The request is rooted at an ARTWORKCAMPAIGN target-entity element. The requested
                // attributes and associations are copied into it, and it is closed after both
                // fragments are processed.
                objSB.Append("<ARTWORKCAMPAIGN Type='TARGETENTITY' TargetEntityType='ENTITY'>");

                if (AttributesXML != null)
                {
                    Stream objStream = new MemoryStream(System.Text.Encoding.Default.GetBytes(AttributesXML));
                    objXPathDoc = new XPathDocument(XmlReader.Create(objStream, objReaderSettings));
                    objXPathNav = objXPathDoc.CreateNavigator();
                    // MoveToFirstChild steps from the document root onto the caller's outer
                    // element, and InnerXml copies only its children, dropping the wrapper. For
                    // example, <ATTRIBUTES><CAMPAIGNNAME/><STATUS/></ATTRIBUTES> contributes
                    // <CAMPAIGNNAME/><STATUS/>.
                    objXPathNav.MoveToFirstChild();
                    objSB.Append(objXPathNav.InnerXml);
                }
                objXPathDoc = null;
                objXPathNav = null;
                if (AssociationXML != null)
                {
                    Stream objStream = new MemoryStream(System.Text.Encoding.Default.GetBytes(AssociationXML));
                    objXPathDoc = new XPathDocument(XmlReader.Create(objStream, objReaderSettings));
                    // The path is evaluated from the document root, so only the children of a
                    // top-level ASSOCIATION element are copied, each with its own tags. A fragment
                    // with any other root element adds nothing.
                    objXPathNavIter = objXPathDoc.CreateNavigator().Select("ASSOCIATION/*");
                    while (objXPathNavIter.MoveNext())
                    {
                        objSB.Append(objXPathNavIter.Current.OuterXml);
                    }
                }
                objXPathDoc = null;
                objXPathNavIter = null;
                objSB.Append("</ARTWORKCAMPAIGN>");

                //Calling 'NSearch()' method in ServiceOperations Class for Get Operation
                String FilterListXML = null;
                string OpResult = null;
                string CampaignDetailsXML = null;
                ServiceOperations objServOps = new ServiceOperations(UserID, Language, TenantName);

                // The filter targets the one campaign whose CAMPAIGNID equals the given ID.
                FilterListXML = objServOps.CreateFilterXML("CAMPAIGNID", CampaignID.ToString(), "ARTWORKCAMPAIGN");

                // If no filter XML is produced, NSearch is skipped and OpResult stays null. The
                // method then returns success with a null details XML.
                if (FilterListXML != null)
                    OpResult = objServOps.NSearch(FilterListXML, objSB.ToString(), ref CampaignDetailsXML);

                objServOps = null;

                if (OpResult != null)
                {
                    // On a failed search the out value is null and the wrapped search error is
                    // returned.
                    ReturnCampaignDetailsXML = null;
                    objErrorCommon.AppendError("APENGINE_CAMPAIGN_GETCAMPAIGN_FAILED", this.GetType().ToString(), "GetCampaign", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }
                ReturnCampaignDetailsXML = CampaignDetailsXML;
            }
            catch (Exception ex)
            {
                XPathDocument objXPathDoc = null;
                XPathNodeIterator objXPathNavIter = null;
                XPathNavigator objXPathNav = null;
                ServiceOperations objServOps = null;
                objXPathDoc = null;
                objXPathNavIter = null;
                objXPathNav = null;
                objServOps = null;
                // The out parameter is set to null here because C# requires it to be assigned on
                // every return, and the exception may come before any other assignment.
                ReturnCampaignDetailsXML = null;
                objErrorCommon.AppendError("APENGINE_CAMPAIGN_GETCAMPAIGN_EXCEPTION", this.GetType().ToString(), "GetCampaign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine GetCampaign Ends");
            }
            // Reached only when the try block finishes without returning, that is, when the search
            // succeeded or was skipped.
            return null;
        }

        /// <summary>
        /// Method to get details of a Campaign -- Overloaded Method
        /// </summary>
        /// <param name="CampaignID">Campaign ID of the Campaign</param>
        /// <param name="FieldCollectionXML">Attributes of Campaign that need to be returned, Pass NULL to get all the attributes</param>
        /// <param name="ReturnCampaignDetailsXML">Campaign details xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string GetCampaign(ulong CampaignID, string FieldCollectionXML, out string ReturnCampaignDetailsXML)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine GetCampaign Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                StringBuilder objSB = new StringBuilder();

                // Builds a fixed SEARCH request for ARTWORKCAMPAIGN with one case-insensitive
                // EQUALTO filter on CAMPAIGNID. The ID is a ulong, so its text needs no escaping
                // inside the XML.
                objSB.Append("<SEARCH>");
                objSB.Append("<TARGETOBJECT>ARTWORKCAMPAIGN</TARGETOBJECT>");
                objSB.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                objSB.Append("<FILTERLIST><FILTER>");
                objSB.Append("<FIELDNAME>CAMPAIGNID</FIELDNAME>");
                objSB.Append("<OPERATOR>EQUALTO</OPERATOR>");
                objSB.Append("<FIELDVALUE>" + CampaignID.ToString() + "</FIELDVALUE>");
                objSB.Append("<NAVIGATIONPATH>ARTWORKCAMPAIGN</NAVIGATIONPATH>");
                objSB.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                objSB.Append("</FILTER></FILTERLIST>");
                objSB.Append("</SEARCH>");

                //Calling GetData() method in OMInterface Class for Get Operation            
                OMInterface objOM = new OMInterface(UserID, Language, TenantName);
                string OpResult = null;
                string CampaignDetailsXML = null;

                // An empty string is normalised to null, so an empty and a missing field list
                // reach GetData the same way.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    OpResult = objOM.GetData(objSB.ToString(), FieldCollectionXML, ref CampaignDetailsXML);
                }
                else
                {
                    OpResult = objOM.GetData(objSB.ToString(), null, ref CampaignDetailsXML);
                }

                if (OpResult != null)
                {
                    // On a failed GetData this overload returns an empty string in the out
                    // parameter, while its exception path and the other overload use null.
                    ReturnCampaignDetailsXML = "";
                    objErrorCommon.AppendError("APENGINE_CAMPAIGN_GETCAMPAIGN_FAILED", this.GetType().ToString(), "GetCampaign", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }
                ReturnCampaignDetailsXML = CampaignDetailsXML;
            }
            catch (Exception ex)
            {
                ReturnCampaignDetailsXML = null;
                OMInterface objOM = null;
                objErrorCommon.AppendError("APENGINE_CAMPAIGN_GETCAMPAIGN_EXCEPTION", this.GetType().ToString(), "GetCampaign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine GetCampaign Ends");
            }
            return null;
        }

        /// <summary>
        /// Method to delete a Campaign 
        /// </summary>
        /// <param name="CampaignIDList">Campaign IDs seperated by semicolon</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string DeleteCampaign(string CampaignIDList)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine DeleteCampaign Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                string OpResult = null;
                string RequestXML = null;
                // IDs are split on semicolons, and empty pieces from doubled or trailing
                // separators are skipped in the loop, so "7;;9;" queues two deletes, for 7 and 9.
                // A null list throws here and comes back as the exception error XML.
                string[] IDList = CampaignIDList.Split(';');

                // All deletes share this one queue and go to OM in a single Execute call.
                objOQ = new OperationQueue(false);

                for (int i = 0; i < IDList.Length; i++)
                {
                    if (IDList[i] != "" && IDList[i] != null)
                    {
                        objOP = new Operation("ENTITY", "DELETE");

                        objOP.AddParameter("ENTITYID", IDList[i]);
                        objOP.AddParameter("ENTITYTYPENAME", "ARTWORKCAMPAIGN");

                        //Adding the Operation to OQ
                        objOQ.AddOperation(objOP);

                        objOP = null;
                    }
                }

                // If the list holds no non-empty IDs, an empty queue is still executed.
                RequestXML = objOQ.Xml;
                objOM = new OMInterface(UserID, Language, TenantName);
                OpResult = objOM.Execute(ref RequestXML);

                if (OpResult == null)
                {
                    ArtworkProducerCommon objAPCommon = null;
                    objAPCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                    Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Before DeleteSection");
                    // Sections are removed only after OM has deleted the campaigns. DeleteSection
                    // receives the original semicolon list as passed, empty pieces included.
                    OpResult = objAPCommon.DeleteSection(CampaignIDList);
                    Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "After DeleteSection");
                    if (OpResult != null)
                    {
                        objErrorCommon.AppendError("APENGINE_CAMPAIGN_DELETECAMPAIGN_DELETESECTION_FAILED", this.GetType().ToString(), "DeleteCampaign", null, OpResult);
                        OpResult = objErrorCommon.ErrorCollectionXML;
                        return OpResult;
                    }
                }
                else
                {
                    // OM rejected the deletes, so the sections are left untouched and the wrapped
                    // OM error is returned.
                    objErrorCommon.AppendError("APENGINE_CAMPAIGN_DELETECAMPAIGN_FAILED", this.GetType().ToString(), "DeleteCampaign", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }

                objOQ = null;
                objOM = null;
                return null;
            }
            catch (Exception ex)
            {
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                objOQ = null;
                objOP = null;
                objOM = null;
                objErrorCommon.AppendError("APENGINE_CAMPAIGN_DELETECAMPAIGN_EXCEPTION", this.GetType().ToString(), "DeleteCampaign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine DeleteCampaign Ends");
            }
        }

        /// <summary>
        /// Rollback step for CreateCampaign that deletes one ARTWORKCAMPAIGN entity by ID in its
        /// own queue without touching sections. It returns null on success or an error collection,
        /// like the public methods.
        /// </summary>
        private string DeleteCampaignForSectionError(string CampaignID)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine DeleteCampaignForSectionError Starts");
                // Replacing the collector here drops nothing from CreateCampaign, whose collector
                // is still empty at that point, because that method appends an error only just
                // before it returns.
                objErrorCommon = new Welbeza.ALErrorCommon();
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                string OpResult = null;
                string RequestXML = null;
                objOQ = new OperationQueue(false);

                objOP = new Operation("ENTITY", "DELETE");

                objOP.AddParameter("ENTITYID", CampaignID);
                objOP.AddParameter("ENTITYTYPENAME", "ARTWORKCAMPAIGN");

                //Adding the Operation to OQ
                objOQ.AddOperation(objOP);

                objOP = null;


                RequestXML = objOQ.Xml;
                objOM = new OMInterface(UserID, Language, TenantName);
                OpResult = objOM.Execute(ref RequestXML);

                if (OpResult != null)
                {
                    objErrorCommon.AppendError("APENGINE_CAMPAIGN_DELETECAMPAIGNFORSECTIONERROR_FAILED", this.GetType().ToString(), "DeleteCampaignForSectionError", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }
                objOQ = null;
                objOM = null;
            }
            catch (Exception ex)
            {
                OperationQueue objOQ = null;
                Operation objOP = null;
                OMInterface objOM = null;
                objOQ = null;
                objOP = null;
                objOM = null;
                objErrorCommon.AppendError("APENGINE_CAMPAIGN_DELETECAMPAIGNFORSECTIONERROR_EXCEPTION", this.GetType().ToString(), "DeleteCampaignForSectionError", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Campaign.cs", this.SessionID.ToString(), "Engine DeleteCampaignForSectionError Ends");
            }
            // Reached after a successful delete.
            return null;
        }
    }
}
