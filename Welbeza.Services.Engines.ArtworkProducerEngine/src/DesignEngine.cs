/*
 * Creates, updates, deletes and reads DESIGN entities by wrapping each request in an ENTITY
 * operation on an OperationQueue and running it through OMInterface. Design changes are mirrored
 * in a section kept by ArtworkProducerCommon. CreateDesign looks up the linked campaign and
 * creates a section for the new design, UpdateDesign renames that section and the delete methods
 * remove it. The entity call always runs first, and the section step runs only when it succeeds.
 * Each method returns null on success or an error collection XML built in the shared
 * objErrorCommon field, and logs its start and end through the finally block.
 */
#region Using Directives

using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Xml.Serialization;


using Welbeza;

using Welbeza.Framework;
#endregion

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// Represent the base behaviour of DESIGN
    /// </summary>
    public class DesignEngine : Engines.ALBaseEngine
    {
        #region Private Variables

        const string PageName = " Page";
        const string GroupName = " Group";
        
        /// <summary>
        /// Error collector shared by all methods of this instance. Every method replaces it with a
        /// new instance at its start, so errors never carry over from one call to the next, but a
        /// nested call such as DeleteDesignForSectionError also replaces it partway through the
        /// caller.
        /// </summary>
        private ALErrorCommon objErrorCommon;
        /// <summary>
        /// Keeps the last error XML built in a catch block. It lives on the instance, so the value
        /// from an earlier exception is what the next catch passes to AppendError before it is
        /// overwritten with the new collection.
        /// </summary>
        private string ReturnErrorXML = null;
        /// <summary>
        /// The backslash is the only character handed to RepalceUnwantedCharacter before design and
        /// campaign names are used to build section names.
        /// </summary>
        private char[] CharToReplace = { '\\' };
       
        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DesignEngine()
        {
        }

        /// <summary>
        /// Constructor with User ID, Language and Tenant Name
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Language"></param>
        /// <param name="TenantName"></param>
        public DesignEngine(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
        }
        #endregion

        /// <summary>
        /// Create a Design
        /// </summary>
        /// <param name="DesignXML">DesignXML</param>
        /// <returns>Null on Success, Error XML on Failure</returns>
        public string CreateDesign(ref string DesignXML)
        {
            // Adds the design, then reads DESIGNID and the campaign relation from the processed
            // result and creates a matching section. DesignXML is ref because on success it is
            // replaced with the processed result XML, so the caller receives the created entity,
            // ids included, rather than its own input.
            OperationQueue objOpq = null;
            Operation objOperation = null;
            string ResultXML = null;
            OMInterface objOMInterface = null;
            string ErrorString = null;
            string DesignName = null;
            string DesignID = null;
            string CampaignSecID = null;
            string CampName = null;
            string CMPDetXML = null;
            string SecDetails = null;
            try
            {
                // The matching end entry is written in the finally block, so it appears even when
                // the method returns early or throws.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine CreateDesign Starts");
                objErrorCommon = new ALErrorCommon();
                objOpq = new OperationQueue(false);
                // CREATEDATA takes the caller's whole XML as INPUTXML. The queue is built with a
                // single operation and serialised through its Xml property, which becomes the
                // request passed to Execute.
                objOperation = new Operation("ENTITY", "CREATEDATA");
                objOperation.AddParameter("INPUTXML", DesignXML);
                objOpq.AddOperation(objOperation);

                ResultXML = objOpq.Xml;
                objOMInterface = new OMInterface(UserID, Language, TenantName);

                // Passing By Reference For Processing Only if Returning XML
                ErrorString = objOMInterface.Execute(ref ResultXML);

                // A null ErrorString from Execute means success. Anything else is wrapped into the
                // error collection in the else branch further down.
                if (ErrorString == null)
                {
                    // Changing to Proper XML for previous usage
                    DesignXML = ArtworkProducerEngine.ProcessReturnXML(ref ResultXML, "CREATEDATA");

                    // Taking DesignID and DesignName for passing to CreateSection Method
                    DesignID = ALCommon.GetInnerValue(ref DesignXML, "<DESIGNID>", "</DESIGNID>");
                   
                    // The campaign id is read by plain string matching on the exact start tag, so
                    // the attribute spelling and quote style must match literally. Without a match
                    // the value stays null, and the design is created with no section.
                    CampaignSecID = ALCommon.GetInnerValue(ref DesignXML, "<CAMPAIGN_DESIGN TYPE='RELATION'>", "</CAMPAIGN_DESIGN>");
                    // The attribute may be written with double quotes instead of single quotes
                    if (CampaignSecID == null)
                    {
                        // Example of the fallback: an element written as CAMPAIGN_DESIGN
                        // TYPE="RELATION" misses the single-quoted search above and is found here.
                        CampaignSecID = ALCommon.GetInnerValue(ref DesignXML, "<CAMPAIGN_DESIGN TYPE=\"RELATION\">", "</CAMPAIGN_DESIGN>");
                    }
                    // With no DESIGNID in the result, no section work is done and the method still
                    // returns null, which counts as success.
                    if (!string.IsNullOrEmpty(DesignID))
                    {
                        // The name is decoded from its escaped form before it goes into a section
                        // name. SecDetails keeps a copy so the backslash replacement below changes
                        // only the section name.
                        DesignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref DesignXML, "<DESIGNNAME>", "</DESIGNNAME>"));
                        SecDetails = DesignName;

                        // A section is created only when the design is linked to a campaign. A
                        // design with no CAMPAIGN_DESIGN relation returns success without one.
                        if (ErrorString == null && CampaignSecID != null)
                        {
                            ResultXML = null;
                            CMPDetXML = null;
                            CampaignEngine objCampCM = new CampaignEngine(UserID, Language, TenantName);
                            ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Before GetCampaign");
                            // The campaign id text must parse as an unsigned number. Text that
                            // does not parse makes Convert.ToUInt64 throw, which goes to the catch
                            // block and returns the exception error XML.
                            ErrorString = objCampCM.GetCampaign(Convert.ToUInt64(CampaignSecID), null, out CMPDetXML);
                            ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "After GetCampaign");
                            if (ErrorString == null)
                            {
                                // The campaign name comes from the campaign details XML returned
                                // by CampaignEngine, and is decoded the same way as the design
                                // name.
                                CampName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref CMPDetXML, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                                ArtworkProducerCommon secCom = new ArtworkProducerCommon(UserID, Language, TenantName);
                                string sectionID = null;
                                // Definition mode is set before CreateSection is called on this
                                // ArtworkProducerCommon instance.
                                secCom.Mode = ArtworkProducerCommon.ModeType.Definition;
                                //Changes for replacing unexpected characters like "\" in Design and Campaign Names
                                ErrorString = ArtworkProducerEngine.RepalceUnwantedCharacter(ref SecDetails, CharToReplace);
                                // Each call to RepalceUnwantedCharacter assigns ErrorString, and
                                // CreateSection below assigns it again. Only CreateSection's
                                // result decides whether the failure branch runs.
                                ErrorString = ArtworkProducerEngine.RepalceUnwantedCharacter(ref CampName, CharToReplace);
                                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Before CreateSection");
                                // The design's section name and the campaign name each get their
                                // numeric id added after an underscore. Example: design "Spring"
                                // with id 42 in campaign "Sale" with id 7 gives first argument
                                // "Spring_42" and second argument "Sale_7".
                                ErrorString = secCom.CreateSection(SecDetails + "_" + DesignID, CampName + "_" + CampaignSecID, out sectionID);
                                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "After CreateSection");
                                if (ErrorString != null)
                                {
                                    // When the section cannot be created, the design entity just
                                    // added is deleted again. That call replaces objErrorCommon,
                                    // so the error appended next goes into the collection it
                                    // leaves behind, which also holds its own failure if the
                                    // delete did not succeed.
                                    DeleteDesignForSectionError(DesignID);
                                    objErrorCommon.AppendError("APENGINE_DESIGN_CREATEDESIGN_CREATESECTION_FAILED", GetType().ToString(), "CreateDesign", null, ErrorString);
                                    ErrorString = objErrorCommon.ErrorCollectionXML;
                                }
                            }
                            else
                            {
                                // The design entity stays created when the campaign lookup fails.
                                // Only the error is reported.
                                objErrorCommon.AppendError("APENGINE_DESIGN_CREATEDESIGN_GETCAMPAIGN_FAILED", GetType().ToString(), "CreateDesign", null, ErrorString);
                                ErrorString = objErrorCommon.ErrorCollectionXML;
                            }
                        }
                    }
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_DESIGN_CREATEDESIGN_FAILED", GetType().ToString(), "CreateDesign", null, ErrorString);
                    ErrorString = objErrorCommon.ErrorCollectionXML;
                }
                // Reached on every path that did not throw. It holds null on success and the error
                // collection XML otherwise.
                return ErrorString;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_DESIGN_CREATEDESIGN_EXCEPTION", GetType().ToString(), "CreateDesign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine CreateDesign Ends");
            }
        }

        /// <summary>
        /// Update a Design
        /// </summary>
        /// <param name="DesignXML">DesignXML</param>
        /// <returns>Null on Success, Error XML on Failure</returns>
        public string UpdateDesign(ref string DesignXML)
        {
            // Updates the design entity, then renames its section when the input carries a
            // DESIGNNAME. DesignXML is never reassigned here, so the caller's string comes back
            // unchanged despite being passed by ref.
            OperationQueue objOpq = null;
            Operation objOperation = null;
            string ResultXML = null;
            OMInterface objOMInterface = null;
            string ErrorString = null;
            string DesignName = null;
            string DesignID = null;
            string NewSecName = null;
            ArtworkProducerCommon objSecCom = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine UpdateDesign Starts");
                objErrorCommon = new ALErrorCommon();
                objOpq = new OperationQueue(false);
                // UPDATEDATA takes the caller's XML unchanged as INPUTXML, just as CREATEDATA does
                // in CreateDesign.
                objOperation = new Operation("ENTITY", "UPDATEDATA");
                objOperation.AddParameter("INPUTXML", DesignXML);
                objOpq.AddOperation(objOperation);

                ResultXML = objOpq.Xml;
                objOMInterface = new OMInterface(UserID, Language, TenantName);

                // Passing By Refrence For Processing Only if Returning XML
                ErrorString = objOMInterface.Execute(ref ResultXML);

                // The section rename is considered only after the entity update succeeds.
                if (ErrorString == null)
                {
                    // Checking For Attributes for Section
                    if (DesignXML.Contains("<DESIGNNAME>"))
                    {
                        // The name and id are read from the caller's input, not from the result of
                        // Execute, so both must appear in DesignXML itself for the rename to
                        // happen.
                        DesignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref DesignXML, "<DESIGNNAME>", "</DESIGNNAME>"));

                        DesignID = ALCommon.GetInnerValue(ref DesignXML, "<DESIGNID>", "</DESIGNID>");

                        NewSecName = DesignName;

                        // If either tag is missing and GetInnerValue returns null, the rename is
                        // skipped and the method returns null.
                        if (DesignName != null && DesignID != null)
                        {
                            objSecCom = new ArtworkProducerCommon(UserID, Language, TenantName);

                            //Changes for replacing unexpected characters like "\" in Design Names
                            ErrorString = ArtworkProducerEngine.RepalceUnwantedCharacter(ref NewSecName, CharToReplace);

                            ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Before RenameSection");
                            // The new section name is the decoded design name after backslash
                            // replacement, with no id suffix of the kind CreateDesign adds. The
                            // design id is passed separately as the second argument.
                            ErrorString = objSecCom.RenameSection(NewSecName, DesignID);
                            ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "After RenameSection");
                            if (ErrorString != null)
                            {
                                objErrorCommon.AppendError("APENGINE_DESIGN_UPDATEDESIGN_RENAMESECTION_FAILED", GetType().ToString(), "UpdateDesign", null, ErrorString);
                                ErrorString = objErrorCommon.ErrorCollectionXML;
                                return ErrorString;
                            }
                        }
                    }
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_DESIGN_UPDATEDESIGN_FAILED", GetType().ToString(), "UpdateDesign", null, ErrorString);
                    ErrorString = objErrorCommon.ErrorCollectionXML;
                    return ErrorString;
                }
                // Success covers both a completed rename and an update whose input had no
                // DESIGNNAME.
                return null;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_DESIGN_UPDATEDESIGN_EXCEPTION", GetType().ToString(), "UpdateDesign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine UpdateDesign Ends");
            }
        }

        /// <summary>
        /// Delete a Design
        /// </summary>
        /// <param name="DesignID">DesignID</param>
        /// <returns>Null on Success, Error XML on Failure</returns>
        public string DeleteDesign(ulong DesignID)
        {
            // Deletes one design entity and then its section. If the entity delete fails, the
            // section is left as it was and only that error is returned.
            OperationQueue objOpq = null;
            Operation objOperation = null;
            string ResultXML = null;
            OMInterface objOMInterface = null;
            string ErrorString = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine DeleteDesign Starts");
                objErrorCommon = new ALErrorCommon();
                objOpq = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "DELETE");
                // The DELETE operation names the entity by id and by type name DESIGN.
                // DeleteDesigns and DeleteDesignForSectionError build the same pair of parameters.
                objOperation.AddParameter("ENTITYID", DesignID.ToString());
                objOperation.AddParameter("ENTITYTYPENAME", "DESIGN");
                objOpq.AddOperation(objOperation);

                ResultXML = objOpq.Xml;
                objOMInterface = new OMInterface(UserID, Language, TenantName);

                ErrorString = objOMInterface.Execute(ref ResultXML);

                if (ErrorString == null)
                {
                    ArtworkProducerCommon objSecCom = null;
                    objSecCom = new ArtworkProducerCommon(UserID, Language, TenantName);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Before DeleteSection");
                    // The section is addressed by the design id text, for example "42" for
                    // DesignID 42.
                    ErrorString = objSecCom.DeleteSection(DesignID.ToString());
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "After DeleteSection");
                    if (ErrorString != null)
                    {
                        objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGN_DELETESECTION_FAILED", GetType().ToString(), "DeleteDesign", null, ErrorString);
                        ErrorString = objErrorCommon.ErrorCollectionXML;
                        return ErrorString;
                    }
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGN_FAILED", GetType().ToString(), "DeleteDesign", null, ErrorString);
                    ErrorString = objErrorCommon.ErrorCollectionXML;
                    return ErrorString;
                }
                return null;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGN_EXCEPTION", GetType().ToString(), "DeleteDesign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine DeleteDesign Ends");
            }
        }

        /// <summary>
        /// Delete multiple designs
        /// </summary>
        /// <param name="DesignID"></param>
        /// <returns></returns>
        public string DeleteDesigns(string DesignID)
        {
            //DesignID is in the form 1;2;3;4;
            OperationQueue objOpq = null;
            // Deletes several designs through a single Execute call that carries one DELETE
            // operation per id, then deletes their sections in a single DeleteSection call.
            string ResultXML = null;
            OMInterface objOMInterface = null;
            string ErrorString = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine DeleteDesigns Starts");
                objErrorCommon = new ALErrorCommon();
                // A null or empty id list skips all work and returns null, which counts as
                // success.
                if (DesignID != null && DesignID != "")
                {
                    objOpq = new OperationQueue(false);
                    // Example: "1;2;3;" splits into "1", "2", "3" and a trailing empty entry. The
                    // empty entry stops the loop, so three operations are queued.
                    string[] str_array = DesignID.Split(';');
                    for (int i = 0; i < str_array.Length; i++)
                    {
                        // The loop stops at the first empty entry rather than skipping it, so for
                        // "1;;3" only id 1 is queued.
                        if (str_array[i] == null || str_array[i] == "")
                            break;
                        Operation objOperation = null;
                        objOperation = new Operation("ENTITY", "DELETE");
                        objOperation.AddParameter("ENTITYID", str_array[i]);
                        objOperation.AddParameter("ENTITYTYPENAME", "DESIGN");
                        objOpq.AddOperation(objOperation);
                        objOperation = null;
                    }

                    // All queued deletes go out as one request. When the list starts with an empty
                    // entry, such as ";", the queue is sent with no operations.
                    ResultXML = objOpq.Xml;
                    objOMInterface = new OMInterface(UserID, Language, TenantName);

                    ErrorString = objOMInterface.Execute(ref ResultXML);

                    if (ErrorString == null)
                    {
                        ArtworkProducerCommon objSecCom = null;
                        objSecCom = new ArtworkProducerCommon(UserID, Language, TenantName);
                        ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Before DeleteDesigns");
                        // DeleteSection receives the original semicolon list unchanged, trailing
                        // separator included, not the split ids.
                        ErrorString = objSecCom.DeleteSection(DesignID);
                        ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "After DeleteDesigns");
                        if (ErrorString != null)
                        {
                            objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGNS_DELETESECTION_FAILED", GetType().ToString(), "DeleteDesigns", null, ErrorString);
                            ErrorString = objErrorCommon.ErrorCollectionXML;
                            return ErrorString;
                        }
                    }
                    else
                    {
                        objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGNS_FAILED", GetType().ToString(), "DeleteDesigns", null, ErrorString);
                        ErrorString = objErrorCommon.ErrorCollectionXML;
                        return ErrorString;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGNS_EXCEPTION", GetType().ToString(), "DeleteDesigns", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine DeleteDesigns Ends");
            }
        }

        /// <summary>
        /// This method deletes the Design information when the 
        /// createSection returns a failure.
        /// </summary>
        /// <param name="DesignID"></param>
        /// <returns></returns>
        private string DeleteDesignForSectionError(string DesignID)
        {
            // Deletes a design by id in string form, with no section step. CreateDesign uses it to
            // remove a design whose section could not be created.
            OperationQueue objOpq = null;
            Operation objOperation = null;
            string ResultXML = null;
            OMInterface objOMInterface = null;
            string ErrorString = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine DeleteDesignForSectionError Starts");
                // Replacing objErrorCommon here also replaces the collection that CreateDesign
                // keeps appending to after this call returns.
                objErrorCommon = new ALErrorCommon();
                objOpq = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "DELETE");
                // The id text is passed through exactly as CreateDesign read it from the result
                // XML, with no numeric parsing.
                objOperation.AddParameter("ENTITYID", DesignID);
                objOperation.AddParameter("ENTITYTYPENAME", "DESIGN");
                objOpq.AddOperation(objOperation);

                ResultXML = objOpq.Xml;
                objOMInterface = new OMInterface(UserID, Language, TenantName);

                // Only the entity is deleted. There is no section to remove, because section
                // creation is what failed.
                ErrorString = objOMInterface.Execute(ref ResultXML);

                if (ErrorString != null)
                {
                    objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGNFORSECTIONERROR_FAILED", GetType().ToString(), "DeleteDesignForSectionError", null, ErrorString);
                    ErrorString = objErrorCommon.ErrorCollectionXML;
                    return ErrorString;
                }
                return null;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_DESIGN_DELETEDESIGNFORSECTIONERROR_EXCEPTION", GetType().ToString(), "DeleteDesignForSectionError", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine DeleteDesignForSectionError Ends");
            }
        }

        /// <summary>
        /// Return the Design
        /// </summary>
        /// <param name="DesignID">DesignID</param>
        /// <param name="ReturnDesignDetailsXML">ReturnDesignDetailsXML</param>
        /// <param name="AttributesXML">AttributesXML</param>
        /// <param name="AssociationXML">AssociationXML</param>
        /// <returns></returns>
        public string GetDesign(ulong DesignID, string AttributesXML, string AssociationXML, out string ReturnDesignDetailsXML)
        {
            // Reads a design through ServiceOperations.NSearch. The result-shape request is a
            // DESIGN element that receives the children of both optional XML arguments, and the
            // filter matches DESIGNID.
            StringBuilder objSB = null;
            ServiceOperations objServOpers = null;
            string ErrorString = null;
            string FullSearchResultXML = null;
            string FilterList = null;
            XPathDocument objXPath = null;
            XPathNavigator navSearchResult = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine GetDesign Starts");
                objErrorCommon = new ALErrorCommon();
                objSB = new StringBuilder();
                // Produces the opening tag DESIGN Type='TARGETENTITY' TargetEntityType='ENTITY'.
                // The attribute and association content is added inside it before it is closed
                // below.
                objSB.Append("<DESIGN");
                objSB.Append(" Type='TARGETENTITY'");
                objSB.Append(" TargetEntityType='ENTITY'>");
                if (AttributesXML != "" && AttributesXML != null)
                {
                    // MoveToFirstChild moves from the document node to its first child, normally
                    // the root element, so only that element's inner XML is copied and its own tag
                    // is dropped. Example: an ATTRS root holding a DESIGNNAME element adds just
                    // the DESIGNNAME element. Input that is not well formed throws and ends in the
                    // catch block.
                    objXPath = new XPathDocument(new StringReader(AttributesXML));
                    navSearchResult = objXPath.CreateNavigator();
                    navSearchResult.MoveToFirstChild();
                    if (navSearchResult != null)
                    {
                        objSB.Append(navSearchResult.InnerXml);
                    }
                    navSearchResult = null;
                    objXPath = null;
                }
                if (AssociationXML != "" && AssociationXML != null)
                {
                    // The association XML is unwrapped the same way as the attributes XML and
                    // appended after it, so the attributes always come first inside DESIGN.
                    objXPath = new XPathDocument(new StringReader(AssociationXML));
                    navSearchResult = objXPath.CreateNavigator();
                    navSearchResult.MoveToFirstChild();
                    if (navSearchResult != null)
                    {
                        objSB.Append(navSearchResult.InnerXml);
                    }
                    navSearchResult = null;
                    objXPath = null;
                }
                objSB.Append("</DESIGN>");

                objServOpers = new ServiceOperations(UserID, Language, TenantName);
                // The filter selects the design by DESIGNID within the DESIGN entity.
                FilterList = objServOpers.CreateFilterXML("DESIGNID", DesignID.ToString(), "DESIGN");
                // When no filter is produced, NSearch is not called and ErrorString stays null.
                // The method then reports success and returns the still-null FullSearchResultXML
                // as the details.
                if (FilterList != "" && FilterList != null)
                {
                    ErrorString = objServOpers.NSearch(FilterList, objSB.ToString(), ref FullSearchResultXML);
                }
                if (ErrorString == null)
                {
                    ReturnDesignDetailsXML = FullSearchResultXML;
                    return null;
                }
                else
                {
                    // An out parameter has to be assigned on every path, so failures return an
                    // empty string for the details alongside the error XML.
                    ReturnDesignDetailsXML = "";
                    objErrorCommon.AppendError("APENGINE_DESIGN_GETDESIGN_FAILED", GetType().ToString(), "GetDesign", null, ErrorString);
                    ErrorString = objErrorCommon.ErrorCollectionXML;
                    return ErrorString;
                }
            }
            catch (Exception ex)
            {
                // Set in the catch block too, because the out parameter must be assigned before
                // the method can return from here.
                ReturnDesignDetailsXML = "";
                navSearchResult = null;
                objXPath = null;
                objErrorCommon.AppendError("APENGINE_DESIGN_GETDESIGN_EXCEPTION", GetType().ToString(), "GetDesign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine GetDesign Ends");
            }
        }

        /// <summary>
        /// Return the Design
        /// </summary>
        /// <param name="DesignID">DesignID</param>
        /// <param name="ReturnDesignDetailsXML">ReturnDesignDetailsXML</param>
        /// <param name="FieldCollectionXML">FieldCollectionXML</param>
        /// <returns></returns>
        public string GetDesign(ulong DesignID, string FieldCollectionXML, out string ReturnDesignDetailsXML)
        {
            // Reads a design through OMInterface.GetData, using a SEARCH query it builds itself.
            // This overload reports errors under the same codes as the other GetDesign, so the
            // error XML does not show which overload failed.
            StringBuilder strSearchQuery = null;
            OMInterface objOMInterface = null;
            string FullSearchResult = null;
            string ErrorString = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine GetDesign Starts");
                objErrorCommon = new ALErrorCommon();
                strSearchQuery = new StringBuilder();

                // The query targets the DESIGN entity with one case-insensitive EQUALTO filter on
                // DESIGNID. For DesignID 42 the FIELDVALUE element contains 42.
                strSearchQuery.Append("<SEARCH>");
                strSearchQuery.Append("<TARGETOBJECT>DESIGN</TARGETOBJECT>");
                strSearchQuery.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                strSearchQuery.Append("<FILTERLIST><FILTER>");
                strSearchQuery.Append("<FIELDNAME>DESIGNID</FIELDNAME>");
                strSearchQuery.Append("<OPERATOR>EQUALTO</OPERATOR>");
                strSearchQuery.Append("<FIELDVALUE>" + DesignID.ToString() + "</FIELDVALUE>");
                strSearchQuery.Append("<NAVIGATIONPATH>DESIGN</NAVIGATIONPATH>");
                strSearchQuery.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                strSearchQuery.Append("</FILTER></FILTERLIST>");
                strSearchQuery.Append("</SEARCH>");

                objOMInterface = new OMInterface(UserID, Language, TenantName);

                // An empty field collection is turned into null before GetData, so "" and null
                // behave the same way.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    ErrorString = objOMInterface.GetData(strSearchQuery.ToString(), FieldCollectionXML, ref FullSearchResult);
                }
                else
                {
                    ErrorString = objOMInterface.GetData(strSearchQuery.ToString(), null, ref FullSearchResult);
                }
                if (ErrorString == null)
                {
                    ReturnDesignDetailsXML = FullSearchResult;
                    return null;
                }
                else
                {
                    // On failure the details come back as an empty string rather than null, as in
                    // the other overload.
                    ReturnDesignDetailsXML = "";
                    objErrorCommon.AppendError("APENGINE_DESIGN_GETDESIGN_FAILED", GetType().ToString(), "GetDesign", null, ErrorString);
                    ErrorString = objErrorCommon.ErrorCollectionXML;
                    return ErrorString;
                }
            }
            catch (Exception ex)
            {
                ReturnDesignDetailsXML = "";
                objErrorCommon.AppendError("APENGINE_DESIGN_GETDESIGN_EXCEPTION", GetType().ToString(), "GetDesign", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Design.cs", SessionID.ToString(), "Engine GetDesign Ends");
            }
        }
    }
}
