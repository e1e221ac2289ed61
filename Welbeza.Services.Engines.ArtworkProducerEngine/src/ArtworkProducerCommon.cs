#region USING DIRECTIVES 

using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Text;
using System.Collections.Specialized;
using Welbeza.Framework;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.MediaProcessor; 
using System.Drawing;
using System.Reflection; 
#endregion

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// The engine exposes the Artwork producer functionality.
    /// </summary>
    public class ArtworkProducerCommon : ALBaseEngine
    {
        /// <summary>
        /// Error collector of the current call. Most public instance methods replace it with a new
        /// ALErrorCommon at their start, so entries from an earlier call do not leak into the next
        /// result. AppendError adds an entry and ErrorCollectionXML gives the collected XML that is
        /// returned to the caller. The five-argument LogError does not create one itself and relies
        /// on the overload it forwards to.
        /// </summary>
        private ALErrorCommon objErrorCommon;
        /// <summary>
        /// Kept for the life of the instance. Each catch block passes its current value to
        /// AppendError as the detail argument and then overwrites it with the new error XML. A
        /// second exception on the same instance therefore carries the first exception's XML along
        /// as its detail.
        /// </summary>
        private string ReturnErrorXML;
        /// <summary>
        /// Chooses the record IncrementGenerationCount updates. Book writes a BOOK element keyed by
        /// BOOKID, and Format writes a FORMAT element keyed by FORMATID.
        /// </summary>
        public enum EntityType
        {
            Book,
            Format
        }
        /// <summary>
        /// Read only by CreateSection. Definition appends the FORMATDEFINITIONSECTIONNAME setting
        /// to the vault name, Generation appends GENERATEDARTWORKSECTIONNAME and BookGeneration
        /// appends GENERATEDBOOKSECTIONNAME. None leaves the vault name as the base of the path.
        /// </summary>
        public enum ModeType
        {
            Definition,
            Generation,
            BookGeneration,
            None
        }

        /// <summary>
        /// These static fields are cached per thread for one tenant at a time, are filled on
        /// first use, and are cleared when a call comes for another tenant.
        /// </summary>
        [ThreadStatic]
        private static string RecycleBinID;
        /// <summary>
        /// Forum id used as the FORUMTOPIC relation of the discussion topic that
        /// CreateDigitalAssetForArtwork attaches to each new asset. The lookup by forum and
        /// message-board title runs only while the field is empty, so an empty search result is
        /// retried on the next call.
        /// </summary>
        [ThreadStatic]
        private static string DAM_ForumID;
        /// <summary>
        /// Vault mount point written into the MountPoint attribute of each rendition file element.
        /// It is filled from a VAULT search and for a moment holds the whole raw search result,
        /// until the MOUNTPOINT value is cut out of it.
        /// </summary>
        [ThreadStatic]
        private static string str_VaultMountPoint;
        /// <summary>
        /// Tenant that the three cached values above belong to. Only ResetTenantCaches reads and
        /// writes it. Because the fields are per thread, each thread keeps its own tenant and its
        /// own cached values.
        /// </summary>
        [ThreadStatic]
        private static string str_CachedTenantName;

        /// <summary>
        /// Clears the cached ids and mount point when the tenant differs from the one they were
        /// filled for, then records the new tenant. The static methods that read a cached field
        /// call it first. For example, on a thread that cached values for tenant A, a call for A
        /// keeps them, while a call for B empties all three, so the next lookups run against B.
        /// </summary>
        private static void ResetTenantCaches(string TenantName)
        {
            // The static string.Equals is an ordinal, case-sensitive comparison. Tenant names that
            // differ only in case therefore count as different tenants and clear the cache. Two
            // nulls compare equal, so the first call with a null tenant on a fresh thread clears
            // nothing.
            if (!string.Equals(str_CachedTenantName, TenantName))
            {
                RecycleBinID = null;
                DAM_ForumID = null;
                str_VaultMountPoint = null;
                str_CachedTenantName = TenantName;
            }
        }
        
        /// <summary>
        /// Mode selects which configured subfolder CreateSection builds under. Constructors start
        /// it at None.
        /// </summary>
        private ModeType m_Mode;
        /// <summary>
        /// Plain read-write wrapper over m_Mode with no checks. Callers set it before
        /// CreateSection, and the value stays until changed, so later CreateSection calls on the
        /// same instance build under the same subfolder.
        /// </summary>
        public ModeType Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
            }
        }

        #region PUBLIC MEMBER FUNCTIONS

        /// <summary>
        /// Constructor
        /// </summary>
        public ArtworkProducerCommon() : base()
        {
            m_Mode = ModeType.None;
        }

        /// <summary>
        /// Three-argument form used by the static helpers GetSectionForArtwork and
        /// GetSectionForBook to get an instance for CreateSection. UpdateArtworkStatus uses the
        /// four-argument form instead, because GetDisplayStatus builds its cache key and its query
        /// from SolutionName.
        /// </summary>
        public ArtworkProducerCommon(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            m_Mode = ModeType.None;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Language"></param>
        /// <param name="TenantName"></param>
        /// <param name="SolutionName"></param>
        public ArtworkProducerCommon(ulong UserID, string Language, string TenantName, string SolutionName)
            : base(UserID, Language, TenantName, SolutionName)
        {
            m_Mode = ModeType.None;
        }

        /// <summary>
        /// Create Section
        /// </summary>
        /// <param name="SectionName"></param>
        /// <param name="SectionID"></param>
        /// <returns></returns>
        public string CreateSection(string SectionName, string ParentSectionPath, out string SectionID)
        {
            XPathDocument xdoc_TenantNavigator = null;
            XPathNavigator xpnav_Node = null;
            string str_Result = null;
            Section Section_Object = null;
            string str_SectionPath = null;
            string str_VaultName = null;
            
            // Every return below, including the early error returns, passes through the finally
            // block, so each exit is followed by the Ends log line.
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine CreateSection Starts");
                // A fresh collector for this call. The error branches below append to it and
                // return its ErrorCollectionXML.
                objErrorCommon = new ALErrorCommon();

                // The out value is set early so every early return leaves it null.
                SectionID = null;

                // Only null is rejected. An empty name passes and yields a path ending in a
                // backslash, for example "V\Gen\".
                if (SectionName == null)
                {
                    objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTION_NOSECTIONNAME_FAILED",
                                                            this.GetType().ToString(), "CreateSection", null, null);

                    str_Result = objErrorCommon.ErrorCollectionXML;
                    return (str_Result);
                }

                Welbeza.Framework.OMInterface OMObject = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Section performs the actual folder creation; the path built below is handed to
                // its CreateSectionsOnPath.
                Section_Object = new Section(this.UserID, this.Language, this.TenantName);

                //Get Vault from Tenant XML file.
                xdoc_TenantNavigator = new XPathDocument(ALCommon.GetTenantXMLPath(TenantName));
                // The vault name comes from the tenant configuration file at
                // CONFIGURATION/ARTWORKPRODUCER/VAULTNAME. A missing node ends the call with the
                // VAULTNOTFOUND error code before any section is created.
                xpnav_Node = xdoc_TenantNavigator.CreateNavigator().SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/VAULTNAME");
                if(xpnav_Node != null)
                {
                    // Value is the node's text, for example "V", and it starts every section path
                    // this method builds.
                    str_VaultName = xpnav_Node.Value;
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTION_VAULTNOTFOUND_FAILED",
                                                            this.GetType().ToString(), "CreateSection", null, null);

                    str_Result = objErrorCommon.ErrorCollectionXML;
                    return (str_Result);
                }

                // Mode picks the subfolder under the vault. With None, the section is created
                // directly under the vault.
                if (Mode == ModeType.Definition)
                {
                    // A missing subfolder setting returns the same VAULTNOTFOUND code as a missing
                    // vault, so the error code alone does not show which setting was absent.
                    xpnav_Node = xdoc_TenantNavigator.CreateNavigator().SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/FORMATDEFINITIONSECTIONNAME");
                    if (xpnav_Node != null)
                    {
                        // With vault "V" and a setting of "Defs", the base becomes "V\Defs".
                        str_VaultName = str_VaultName + @"\" + xpnav_Node.Value;
                    }
                    else
                    {
                        objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTION_VAULTNOTFOUND_FAILED",
                                                                this.GetType().ToString(), "CreateSection", null, null);

                        str_Result = objErrorCommon.ErrorCollectionXML;
                        return (str_Result);
                    }
                }
                else if (Mode == ModeType.Generation)
                {
                    // Generation mode, which GetSectionForArtwork sets, places the section under
                    // the generated-artwork subfolder. The error handling matches the Definition
                    // branch.
                    xpnav_Node = xdoc_TenantNavigator.CreateNavigator().SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/GENERATEDARTWORKSECTIONNAME");
                    if (xpnav_Node != null)
                    {
                        str_VaultName = str_VaultName + @"\" + xpnav_Node.Value;
                    }
                    else
                    {
                        objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTION_VAULTNOTFOUND_FAILED",
                                                                this.GetType().ToString(), "CreateSection", null, null);

                        str_Result = objErrorCommon.ErrorCollectionXML;
                        return (str_Result);
                    }
                }
                else if (Mode == ModeType.BookGeneration)
                {
                    // BookGeneration mode, which GetSectionForBook sets, places the section under
                    // the generated-book subfolder, with the same error handling.
                    xpnav_Node = xdoc_TenantNavigator.CreateNavigator().SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/GENERATEDBOOKSECTIONNAME");
                    if (xpnav_Node != null)
                    {
                        str_VaultName = str_VaultName + @"\" + xpnav_Node.Value;
                    }
                    else
                    {
                        objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTION_VAULTNOTFOUND_FAILED",
                                                                this.GetType().ToString(), "CreateSection", null, null);

                        str_Result = objErrorCommon.ErrorCollectionXML;
                        return (str_Result);
                    }
                }

                // The path is built with backslashes: vault, then the mode subfolder, then an
                // optional parent, then the section. For example "V\Gen\Job_42".
                if (ParentSectionPath == null)
                {
                    //Get the path to the section to be created.
                    str_SectionPath = str_VaultName + @"\" + SectionName;
                }
                else
                {
                    //Get the path to the section to be created.
                    str_SectionPath = str_VaultName + @"\" + ParentSectionPath + @"\" + SectionName;
                }
                // Receives the numeric id of the last folder on the path from
                // CreateSectionsOnPath.
                ulong SecID;
                // CreateSectionsOnPath creates any missing folders along the path and returns the
                // id of the last one.
                str_Result = Section_Object.CreateSectionsOnPath(str_SectionPath, out SecID);

                // A null result means success. The id is turned into text for the string out
                // parameter, so 42 becomes "42".
                if (str_Result == null)
                {
                    SectionID = SecID.ToString();
                }
                else
                {
                    // The lower-level result goes in as the detail of this method's FAILED code,
                    // so the caller gets both layers in one collection. SectionID stays null on
                    // this path.
                    objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTION_FAILED",
                                                            this.GetType().ToString(), "CreateSection", null, str_Result);

                    str_Result = objErrorCommon.ErrorCollectionXML;
                }
                return (str_Result);
            }
            catch (Exception ex)
            {
                // The exception path sets SectionID to null again, because the out value must be
                // assigned on every path.
                SectionID = null;
                // The exception is recorded under the EXCEPTION code together with the value
                // ReturnErrorXML held before, and the new collection is both stored in the field
                // and returned.
                objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTION_EXCEPTION",
                                                            this.GetType().ToString(), "CreateSection", ex, ReturnErrorXML);

                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine CreateSection Ends");
            }
        }


        /// <summary>
        /// Create Section on given path.
        /// </summary>
        /// <param name="SectionPath"></param>
        /// <param name="SectionID"></param>
        /// <returns></returns>
        public string CreateSectionOnPath(string SectionPath, out ulong SectionID)
        {
            Section Section_Object = null;
            string str_Result = null;

            // Assigned before the try because the catch block does not set it, and an out
            // parameter must be assigned on every path. Callers see 0 whenever creation throws.
            SectionID = 0;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine CreateSectionOnPath Starts");

                objErrorCommon = new ALErrorCommon();
                Section_Object = new Section(this.UserID, this.Language, this.TenantName);
                // The path is used as given, without the vault or Mode prefix that CreateSection
                // adds. It must already name the full folder chain, such as "V\Gen\Job_42".
                str_Result = Section_Object.CreateSectionsOnPath(SectionPath, out SectionID);

                // A non-null result is wrapped under this method's FAILED code. SectionID then
                // holds whatever CreateSectionsOnPath left in it.
                if(str_Result != null)
                {
                    objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTIONONPATH_FAILED",
                                            this.GetType().ToString(), "CreateSectionOnPath", null, str_Result);

                    str_Result = objErrorCommon.ErrorCollectionXML;
                }
                // Null here means creation succeeded and SectionID holds the id of the last folder
                // on the path.
                return (str_Result);
                    
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTIONONPATH_EXCEPTION",
                                        this.GetType().ToString(), "CreateSectionOnPath", ex, ReturnErrorXML);

                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine CreateSectionOnPath Ends");

            }
        }

        /// <summary>
        /// Delets sections after retrieving all subsection
        /// and rolls up the asset count of the parent section.
        /// </summary>
        /// <param name="sectionNames"></param>
        /// <returns></returns>
        public string DeleteSection(string SectionNameIdList)
        {
            string str_Result = null;
            Welbeza.Framework.OMInterface OMObject = null;
            Section SectionUtilObject = null;
            string strInputXML = null;
            string str_GetHireChyQueryResult = null;
            string str_QueueXML = null;


            string[] SectionNamesID = null;
            StringBuilder BatchInput = null;
            string str_SectionID = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine DeleteSection Starts");
                objErrorCommon = new ALErrorCommon();

                // One Section and one OMInterface serve every token in the list.
                SectionUtilObject = new Section(this.UserID, this.Language, this.TenantName);
                OMObject = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Empty entries are dropped, so ";;a;" yields just "a". An empty input processes
                // nothing and returns null.
                SectionNamesID = SectionNameIdList.Split(new string[] {";"},StringSplitOptions.RemoveEmptyEntries);
                // Each token is handled on its own: find the section, delete it, then lower the
                // parent's asset counts and recalculate its disk space. A failure partway through
                // leaves the deletions made for earlier tokens in place.
                for (int i = 0; i < SectionNamesID.Length; i++)
                {
                    // A fresh batch per token, so each delete call carries at most one section.
                    BatchInput = new StringBuilder();
                    BatchInput.Append("<SECTIONCOLLECTION>");

                    // Building GetHireChy query..

                    strInputXML = @"<SEARCH>
                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>NAME</EXPRESSION>
                                                 <OPERATOR>ENDSWITH</OPERATOR>
                                                <EXPRESSIONVALUE>"
                                                    + System.Security.SecurityElement.Escape(SectionNamesID[i].ToString()) + @"</EXPRESSIONVALUE>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>                                           
                                     </FILTERLIST>
                                        <RELATIONSHIP NAME='SECTION_SUBSECTION' HIERARCHY='BOTTOMUP'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>SECTIONID</FIELDNAME>
                                                    <ALIAS>SECTIONID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>PATH</FIELDNAME>
                                                    <ALIAS>PATH</ALIAS>
                                                </EXPRESSION>                                               
                                            </SELECTLIST>
                                        </RELATIONSHIP>
                                     </TARGETENTITY>
                                  </SEARCH>";

                    // The search finds sections whose NAME ends with the token, ignoring case. It
                    // returns each match's SECTIONID and PATH along with its SECTION_SUBSECTION
                    // relation read bottom-up. The token was escaped first, so & is sent as &amp;.
                    // The result XML arrives through the ref argument and is kept, because the
                    // roll-up below reads it after the delete.
                    str_Result = OMObject.GetHierarchialData(strInputXML, ref str_GetHireChyQueryResult);

                    if (str_Result == null)
                    {
                        // Read the Section Identifier here.
                        str_SectionID = ALCommon.GetInnerValue(ref str_GetHireChyQueryResult, "<SECTIONID>", "</SECTIONID>");

                        // Null when no section matched. The batch is then closed with no SECTION
                        // element inside.
                        if (str_SectionID != null)
                        {
                            // For id 42 this adds "<SECTION><SECTIONID>42</SECTIONID></SECTION>"
                            // to the collection.
                            BatchInput.AppendFormat("<SECTION><SECTIONID>{0}</SECTIONID></SECTION>", str_SectionID);
                        }

                        BatchInput.Append("</SECTIONCOLLECTION>");

                        // Nothing is deleted when no section matched.
                        if (BatchInput.ToString().Contains("<SECTION>"))
                        {
                            // Section.DeleteSection takes the whole SECTIONCOLLECTION and returns
                            // null on success.
                            str_Result = SectionUtilObject.DeleteSection(BatchInput.ToString());
                            // A failed delete stops the loop, so tokens after it are not
                            // processed. The failure is wrapped after the loop.
                            if (str_Result != null)
                            {
                                break;
                            }

                            if(str_Result == null)
                            {
                                // The search result from before the delete is parsed here, because
                                // it still holds the deleted section's flag, asset count and
                                // parent as they were.
                                XPathDocument doc = new XPathDocument(new StringReader(str_GetHireChyQueryResult));
                                XPathNavigator nav = doc.CreateNavigator();

                                // The pre-deletion result is read here. Only a section not already
                                // marked deleted ("0") triggers the count roll-up.
                                string IsSectionDeleted = nav.SelectSingleNode("SECTIONCOLLECTION/SECTION/MARKEDASDELETED").InnerXml;
                                // Case-insensitive comparison against "0". Any other flag value
                                // skips both the count roll-up and the disk-space update.
                                if (string.Compare(IsSectionDeleted, "0", true) == 0)
                                {
                                    // ASSETCOUNTINPATH is read as text. The check below treats
                                    // empty and "0" the same way and leaves the parent untouched.
                                    string AssetCount = nav.SelectSingleNode("SECTIONCOLLECTION/SECTION/ASSETCOUNTINPATH").InnerXml;
                                    // A section holding assets lowers its parent's count by the
                                    // full ASSETCOUNTINPATH. For example, 7 assets under the
                                    // deleted section subtract 7 from the parent path's chain.
                                    if (!string.IsNullOrEmpty(AssetCount) && AssetCount != "0")
                                    {
                                        // With HIERARCHY='BOTTOMUP', the nested SECTION_SUBSECTION
                                        // node holds the deleted section's parent.
                                        XPathNavigator parentSectionNode = nav.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SUBSECTION/SECTION");

                                        // When the result holds no parent node, nothing is rolled
                                        // up.
                                        if(parentSectionNode != null)
                                        {
                                            // The parent's id drives the disk-space recalculation,
                                            // and its path drives the count roll-up.
                                            string parentSectionID = parentSectionNode.SelectSingleNode("SECTIONID").InnerXml;
                                            string parentPath = parentSectionNode.SelectSingleNode("PATH").InnerXml;

                                            StringBuilder Operationalinputxml = new StringBuilder();
                                            // For parent path "V\Gen" and a count of 7, this asks
                                            // PrepareXmlForAssetCountRollUp for a DECREMENT of 7
                                            // starting at that path.
                                            Operationalinputxml.AppendFormat(@"<SECTIONCOLLECTION>
                                                                   <SECTION>                                                            
                                                                        <PATH>{0}</PATH>
                                                                        <VALUE>{1}</VALUE>
                                                                        <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                                   </SECTION>
                                                                </SECTIONCOLLECTION>", parentPath, AssetCount);

                                            string outBatchXML = null;
                                            // The prepared batch comes back through outBatchXML.
                                            // An empty result means there is nothing to update,
                                            // and the BATCHUPDATE step is skipped.
                                            str_Result = SectionUtilObject.PrepareXmlForAssetCountRollUp(Operationalinputxml.ToString(), ref outBatchXML);
                                            if (str_Result != null)
                                            {
                                                // These early returns pass back the raw lower-level
                                                // result without wrapping it as an error of this
                                                // method.
                                                return str_Result;
                                            }

                                            // Batchupdates parents.
                                            if (!string.IsNullOrEmpty(outBatchXML))
                                            {
                                                // The batch is sent as a single BATCHUPDATE
                                                // operation through OMInterface. A null or empty
                                                // result from Execute counts as success.
                                                OperationQueue MyQueueObject = new OperationQueue(false);
                                                Operation MyOperationObject = new Operation("ENTITY", "BATCHUPDATE");
                                                MyOperationObject.AddParameter("INPUTXML", outBatchXML);
                                                MyQueueObject.AddOperation(MyOperationObject);
                                                str_QueueXML = MyQueueObject.Xml;
                                           
                                                str_Result = OMObject.Execute(ref str_QueueXML);
                                                if (!string.IsNullOrEmpty(str_Result))
                                                {
                                                    return str_Result;
                                                }

                                                // Once the counts are updated, the parent's used
                                                // disk space is recalculated, because the deleted
                                                // section no longer adds to it.
                                                if (!string.IsNullOrEmpty(parentSectionID))
                                                {
                                                    outBatchXML = null;
                                                    Vault vaultObj = new Vault(this.UserID, this.Language, this.TenantName);
                                                    // ulong.Parse throws on a non-numeric id. The catch
                                                    // below then returns exception error XML, after the
                                                    // delete and the count update have already been
                                                    // done.
                                                    str_Result = vaultObj.PrepareTotalUsedDiskSpaceXml(ulong.Parse(parentSectionID), Vault.ObjectType.Folder, ref outBatchXML);
                                                    if (str_Result != null)
                                                    {
                                                        return str_Result;
                                                    }

                                                    //After calculation perform update.
                                                    MyQueueObject = new OperationQueue(false);
                                                    MyOperationObject = new Operation("ENTITY", "UPDATEDATA");
                                                    MyOperationObject.AddParameter("INPUTXML", outBatchXML);
                                                    MyQueueObject.AddOperation(MyOperationObject);
                                                    str_QueueXML = MyQueueObject.Xml;
                                                    str_Result = OMObject.Execute(ref str_QueueXML);
                                                    if (!string.IsNullOrEmpty(str_Result))
                                                    {
                                                        return str_Result;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }     
                            }
                        }
                    }
                    else
                    {
                        // A search failure for any token returns at once under the
                        // CHECKSECTIONEXIST code. Sections deleted for earlier tokens stay
                        // deleted.
                        objErrorCommon.AppendError("APENGINE_APCOMMON_DELETESECTION_CHECKSECTIONEXIST_FAILED",
                                            this.GetType().ToString(), "DeleteSection", null, str_Result);

                        str_Result = objErrorCommon.ErrorCollectionXML;
                        return (str_Result);
                    }
                }

                // After the loop, str_Result holds a failed delete's outcome, because a failing
                // delete ends the loop.
                if (str_Result != null)
                {
                    objErrorCommon.AppendError("APENGINE_APCOMMON_DELETESECTION_FAILED",
                                        this.GetType().ToString(), "DeleteSection", null, str_Result);

                    str_Result = objErrorCommon.ErrorCollectionXML;
                    return (str_Result);
                }

                // Reached when every token was processed, including the case where none of them
                // matched a section.
                return null;
            }
            catch(Exception ex)
            {
                // Exceptions from parsing, such as a missing MARKEDASDELETED node, land here and
                // are returned as error XML rather than thrown.
                objErrorCommon.AppendError("APENGINE_APCOMMON_DELETESECTION_EXCEPTION",
                                    this.GetType().ToString(), "DeleteSection", ex, ReturnErrorXML);

                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine DeleteSection Ends");
            }
        }

        /// <summary>
        /// Renames Section if exist in DAM.
        /// </summary>
        /// <param name="NewSectionName"></param>
        /// <param name="FilterID"></param>
        /// <returns></returns>
        public string RenameSection(string NewSectionName, string FilterID)
        {
            string str_Result = null;
            string str_SearchXML = null;
            string str_SectionID = null;
            Section objSection = null;
            string str_GetHireChyQueryResult = null;
            Welbeza.Framework.OMInterface OMObject = null;
            StringBuilder sbInputXML = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(),"Engine RenameSection Starts");
                objErrorCommon = new ALErrorCommon();

                // Looks up sections whose NAME ends with FilterID, ignoring case, without any
                // relationship data. FilterID is escaped, so a value such as "a<b" cannot break
                // the search XML.
                str_SearchXML = @"<SEARCH>
                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>NAME</EXPRESSION>
                                                 <OPERATOR>ENDSWITH</OPERATOR>
                                                <EXPRESSIONVALUE>" + 
                                                 System.Security.SecurityElement.Escape(FilterID) + @"</EXPRESSIONVALUE>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                     </FILTERLIST>
                                     </TARGETENTITY>
                                  </SEARCH>";

                OMObject = new Welbeza.Framework.OMInterface(
                                                        this.UserID, this.Language, this.TenantName);
                //Check for Section exist.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Before Check for Section exist");
                // Null means the search ran; whether a section matched is decided by the SECTIONID
                // read next.
                str_Result = OMObject.GetHierarchialData(str_SearchXML, ref str_GetHireChyQueryResult);
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "After Check for Section exist");

                if (str_Result == null)
                {
                    // Only one SECTIONID is read, so at most one section is renamed per call even
                    // when several names end with the token.
                    str_SectionID = ALCommon.GetInnerValue(ref str_GetHireChyQueryResult, "<SECTIONID>", "</SECTIONID>");
                    // When no section matches, nothing is renamed and null is returned.
                    if (str_SectionID != null)
                    {
                        sbInputXML = new StringBuilder();

                        // The new name is the cleaned new name followed by "_" and the filter
                        // token. For example "Spring" with token "42" becomes "Spring_42", which
                        // keeps the ENDSWITH lookup working for later renames. MARKEDASDELETED 0
                        // restores the section if it was marked deleted.
                        sbInputXML.AppendFormat(@"<SECTION>
                                                              <SECTIONID>{0}</SECTIONID>
                                                              <NAME>{1}_{2}</NAME>
                                                              <MARKEDASDELETED>0</MARKEDASDELETED>
                                                                     </SECTION>", str_SectionID, ALSpecialCharHandling.TrimAndReplaceSpecialChars(NewSectionName), System.Security.SecurityElement.Escape(FilterID));
                        // Section.UpdateSection applies the SECTION XML to the record identified
                        // by SECTIONID.
                        objSection = new Section(this.UserID, this.Language, this.TenantName);
                        //Call Update section 
                      
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Before UpdateSection");
                        str_Result = objSection.UpdateSection(sbInputXML.ToString());
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "After UpdateSection");
                        // An update failure is wrapped under RENAMESECTION_FAILED with the
                        // lower-level result as its detail.
                        if (str_Result != null)
                        {
                            objErrorCommon.AppendError("APENGINE_APCOMMON_RENAMESECTION_FAILED",
                                                        this.GetType().ToString(), "RenameSection", null, str_Result);

                            str_Result = objErrorCommon.ErrorCollectionXML;
                        }
                    }
                }
                else
                {
                    // A failed search is reported under a separate CHECKSECTIONEXIST code, so
                    // callers can tell a lookup failure from an update failure.
                    objErrorCommon.AppendError("APENGINE_APCOMMON_RENAMESECTION_CHECKSECTIONEXIST_FAILED",
                                                        this.GetType().ToString(), "RenameSection", null, str_Result);

                    str_Result = objErrorCommon.ErrorCollectionXML;
                }
                return (str_Result);
            }
            catch(Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_APCOMMON_RENAMESECTION_EXCEPTION",
                                    this.GetType().ToString(), "RenameSection", ex, ReturnErrorXML);

                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine RenameSection Ends");
            }
        }

        /// <summary>
        /// Log the error
        /// </summary>
        /// <param name="InputErrorXML"></param>  
        /// <returns></returns>
        public string LogError(ref string InputErrorXML)
        {
            OperationQueue objQue = null;
            Operation objOper = null;
            Welbeza.Framework.OMInterface objOMIF = null;
            string OMRetXML = null;
            string OperationResult = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine LogError Starts");
                objErrorCommon = new ALErrorCommon();

                // The given XML is sent as the INPUTXML of one ENTITY CREATEDATA operation. It
                // must be a complete entity record, such as the JOBERROR element built by the
                // eight-argument overload.
                objQue = new OperationQueue(false);
                objOper = new Operation("ENTITY", "CREATEDATA");
                // InputErrorXML is passed by reference but only read, so the caller's string is
                // left as it was.
                objOper.AddParameter("INPUTXML", InputErrorXML);
                objQue.AddOperation(objOper);
                OperationResult = objQue.Xml;
                objOMIF = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Execute takes the queue XML by reference. The text left in OperationResult
                // afterwards is not used here.
                OMRetXML = objOMIF.Execute(ref OperationResult);
                // A non-null result is wrapped under LOGERROR_FAILED.
                if (OMRetXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_APCOMMON_LOGERROR_FAILED",
                                                        this.GetType().ToString(), "LogError", null, OMRetXML);

                    OMRetXML = objErrorCommon.ErrorCollectionXML;
                    return (OMRetXML);
                }
                // OMRetXML is null at this point, so success returns null.
                return (OMRetXML);
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_APCOMMON_LOGERROR_EXCEPTION",
                                    this.GetType().ToString(), "LogError", ex, ReturnErrorXML);

                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine LogError Ends");
            }
        }

        /// <summary>
        /// Logs error in MOMLog table.
        /// </summary>
        /// <param name="InputErrorXML"></param>
        /// <param name="ApplicationName"></param>
        /// <param name="ErrorMessage"></param>
        /// <param name="ErrorTypeValue"></param>
        /// <param name="ContainerID"></param>
        /// <param name="RelationshipName"></param>
        /// <returns></returns>
        public string LogError(string ApplicationName, string ErrorMessage, Welbeza.ErrorType ErrorTypeValue, string ContainerID, string RelationshipName)
        {
            string str_Result = null;
            try
            {
                // Forwards with no error code, no inner error and no additional info. The logged
                // record therefore has an empty ERRORCODE and an empty ADDITIONALINFO element.
                str_Result = LogError(null, ApplicationName, ErrorMessage, null, ErrorTypeValue,
                                      null, ContainerID, RelationshipName);

                return (str_Result);
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_APCOMMON_LOGERROR_EXCEPTION",
                                    this.GetType().ToString(), "LogError", ex, ReturnErrorXML);

                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                // The overload called above writes its own Starts and Ends log lines, so one call
                // through this method writes a second Ends line.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine LogError Ends");
            }
        }

        /// <summary>
        /// Logs Error in MOMLog table by constructing error xml.
        /// </summary>
        /// <param name="ErrorCode"></param>
        /// <param name="ApplicationName"></param>
        /// <param name="ErrorDetails"></param>
        /// <param name="InnerError"></param>
        /// <param name="ErrorTypeValue"></param>
        /// <param name="AdditionalInfo"></param>
        /// <param name="iSessionID"></param>
        /// <returns></returns>
        public string LogError(string ErrorCode, string ApplicationName, string ErrorDetails, string InnerError, Welbeza.ErrorType ErrorTypeValue,
                               StringDictionary strdict_AdditionalInfo, string ContainerID, string RelationshipName)
        {
            string str_Result = null;
            string PreparedXML = null;
            StringBuilder sbErrorXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine LogError Starts");
                objErrorCommon = new ALErrorCommon();
                sbErrorXML = new StringBuilder();

                // Opens the JOBERROR record with the application name as given.
                sbErrorXML.AppendFormat(@"<JOBERROR>
                                            <APPLICATIONNAME>{0}</APPLICATIONNAME>",
                                            ApplicationName);
                
                // Only ErrorType.Error writes ERROR. Every other value is recorded as EXCEPTION.
                if (ErrorTypeValue == Welbeza.ErrorType.Error)
                {
                    sbErrorXML.AppendFormat("<ERRORTYPE>ERROR</ERRORTYPE>");
                }
                else
                {
                    sbErrorXML.AppendFormat("<ERRORTYPE>EXCEPTION</ERRORTYPE>");
                }

                StringBuilder sbAdditionalNodeList = new StringBuilder();

                if (strdict_AdditionalInfo != null)
                {
                    // Additional info keys become element names and values become their content.
                    // Both are encoded first.
                    foreach (DictionaryEntry objEnumerator in strdict_AdditionalInfo)
                    {
                        // StringDictionary stores its keys in lower case, so a key added as
                        // "JobID" comes back as "jobid" and the element is written as <jobid>. A
                        // null value makes ToString throw, and the catch returns exception error
                        // XML.
                        string @SubTagName = objEnumerator.Key.ToString();
                        string @SubTagValue = objEnumerator.Value.ToString();

                        ALSpecialCharHandling.EncodeSpecialCharacters(ref SubTagName);
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref SubTagValue);
                        
                        // Key "jobid" with value "7" becomes "<jobid>7</jobid>".
                        sbAdditionalNodeList.AppendFormat("<{0}>{1}</{0}>", SubTagName, SubTagValue);
                    }
                }
                string addInfo = null;
                // The StringBuilder is never null, so ADDITIONALINFO is always written, even when
                // empty.
                if (sbAdditionalNodeList != null)
                {
                    addInfo = "<ADDITIONALINFO>" + sbAdditionalNodeList.ToString() + "</ADDITIONALINFO>";
                }

                if (!(String.IsNullOrEmpty(InnerError)))
                    InnerError = InnerError + "<ERRORDETAILS>" + InnerError + "</ERRORDETAILS>";

                // ErrorDetails is encoded because it becomes the text of MESSAGE. InnerError is
                // not encoded, since it goes inside ERRORCOLLECTION as markup. The time below is
                // written as day/month/year hour:minute:second with no zero padding, so seven
                // minutes past nine shows as 9:7 and not 09:07.
                ALSpecialCharHandling.EncodeSpecialCharacters(ref ErrorDetails);

                //Add the error.
                sbErrorXML.AppendFormat(@"<ERRORMESSAGE><ERROR>
                                                <ERRORCODE>{2}</ERRORCODE>
                                                <MESSAGE>{0}</MESSAGE>
                                                <ERRORTIME>{1}</ERRORTIME>
                                                <ERRORDETAILS>
                                                    <ERRORCOLLECTION>
                                                    {4}
                                                    </ERRORCOLLECTION>
                                                </ERRORDETAILS>
                                                {3}
                                           </ERROR></ERRORMESSAGE>",
                     ErrorDetails,
                     System.DateTime.Now.Day + "/" + System.DateTime.Now.Month + "/" + System.DateTime.Now.Year + " " + 
                     System.DateTime.Now.Hour + ":" + System.DateTime.Now.Minute + ":" + System.DateTime.Now.Second,
                     ErrorCode,
                     addInfo,InnerError);

                // A container link is added only when both the id and the relationship name are
                // given.
                if ((ContainerID != null) && (RelationshipName != null))
                {
                    
                    // The relationship name is used as both the opening and the closing element
                    // name, and the container id becomes its content. For relationship "R" and
                    // container 55 this writes <R TYPE='RELATION' PARENTID='TRUE'>55</R>, with
                    // whitespace around the id.
                    sbErrorXML.AppendFormat(@"<{0} TYPE='RELATION' PARENTID='TRUE'>
                                                {1}
                                              </{2}>", RelationshipName, ContainerID, RelationshipName);
                }

                sbErrorXML.AppendFormat("</JOBERROR>");
                PreparedXML = sbErrorXML.ToString();
                // The ref overload wraps its own failure, and this method wraps that result again,
                // so a failed save is reported under LOGERROR_FAILED by both layers.
                str_Result = LogError(ref PreparedXML);
                if (str_Result != null)
                {
                    objErrorCommon.AppendError("APENGINE_APCOMMON_LOGERROR_FAILED",
                                        this.GetType().ToString(), "LogError", null, str_Result);

                    str_Result = objErrorCommon.ErrorCollectionXML;
                }

                // Null on success.
                return (str_Result);

            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_APCOMMON_LOGERROR_EXCEPTION",
                                    this.GetType().ToString(), "LogError", ex, ReturnErrorXML);

                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);

            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducerCommon.cs", this.SessionID.ToString(), "Engine LogError Ends");
            }
        }
        /// <summary>
        /// Get the display status corresponding to actual status.
        /// This status is shown after saving the button and exiting the editor.
        /// </summary>
        /// <param name="ActualStatus"></param>
        /// <param name="EntityType"></param>
        /// <param name="DisplayStatus"></param>
        public void GetDisplayStatus(string ActualStatus, out string DisplayStatus)
        {
            // Always uses the "Artwork" entity, which the query upper-cases to the ARTWORK
            // element. The string return value is dropped, since it equals the out value.
            GetDisplayStatus("Artwork", ActualStatus, out DisplayStatus);
        }

        /// <summary>
        /// Get the display status corresponding to actual status.
        /// This status is shown after saving the button and exiting the editor.
        /// </summary>
        /// <param name="ActualStatus"></param>
        /// <param name="EntityType"></param>
        /// <param name="DisplayStatus"></param>
        public string GetDisplayStatus(string EntityType, string ActualStatus, out string DisplayStatus)
        {
            // Falls back to the actual status when no mapping exists. Only found mappings are
            // cached.
            DisplayStatus = null;

            // These are the translate arguments used to upper-case the NAME attribute, so the
            // solution match ignores case.
            string xpath = "'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'";

            // The cache key joins entity, solution and status, for example "Artwork_SolA_Draft".
            string Key = EntityType + "_" + this.SolutionName + "_" + ActualStatus;

            // Only mappings found in the file are cached, so a status with no mapping reads the
            // file again on every call.
            if (!CacheManager.IsCached(Key))
            {
                StringBuilder FilePath = new StringBuilder(16);
                FilePath.Append(ALCommon.GetTenantConfigurationPath(this.TenantName) + "ArtworkProducer_StatusConfiguration.xml");

                // The file is ArtworkProducer_StatusConfiguration.xml in the tenant's
                // configuration folder. A missing or malformed file throws from the XPathDocument
                // constructor, and with no try block here the exception reaches the caller.
                XPathDocument xdoc = new XPathDocument(FilePath.ToString());

                if (xdoc != null)
                {
                    XPathNavigator doc_nav = xdoc.CreateNavigator();

                    if (doc_nav != null)
                    {
                        // The element name is upper-cased and the solution compared without regard
                        // to case, but ActualStatus must match exactly.
                        XPathNavigator node = doc_nav.SelectSingleNode("STATUS_CONFIGURATION/" + EntityType.ToUpper() + "/SOLUTION[translate(@NAME," + xpath + ")='" + this.SolutionName.ToUpper() + "']/STATUS[ACTUALSTATUS/text()='" + ActualStatus + "']");

                        // For entity "Artwork", solution "SolA" and status "Draft", the query
                        // looks under STATUS_CONFIGURATION/ARTWORK for the SOLUTION whose
                        // upper-cased NAME is "SOLA", then takes its STATUS whose ACTUALSTATUS
                        // text is exactly "Draft".
                        if (node != null)
                        {
                            // DISPLAYSTATUS must be a child of the matched STATUS. When it is
                            // absent, SelectSingleNode returns null and InnerXml throws.
                            DisplayStatus = node.SelectSingleNode("DISPLAYSTATUS").InnerXml;

                            // The cache item depends on the configuration file path, so the cached
                            // display status is tied to that file.
                            CacheManager.AddCacheItem(Key, DisplayStatus, FilePath.ToString());
                        }
                        else
                        {
                            DisplayStatus = ActualStatus;
                        }
                    }
                } 
            }
            else
            {
                // GetCacheItem returning null makes this throw. A missing mapping is never cached,
                // so that path goes through the else branch instead.
                DisplayStatus = CacheManager.GetCacheItem(Key).ToString();
            }


            // The same value as the out parameter: the mapped text, the actual status, or the
            // cached value.
            return (DisplayStatus);
        }

        /// <summary>
        /// Update asset count in sections.
        /// </summary>
        /// <param name="SectionID"></param>
        /// <param name="OperationType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public string UpdateDAMSections(string SectionID, string OperationType, int Value)
        {           
            string str_Result = null;
            string str_operation = null;

            // The comparison is case-sensitive, so "Decrement" or "decrement" takes the + branch.
            if (OperationType == "DECREMENT")
            {
                str_operation = "-";
            }
            else
            {
                str_operation = "+";
            }

            StringBuilder sbInput = new StringBuilder();

            // Same relative-expression form as the static overload: "ASSETCOUNTINSECTION+1" adds
            // to the stored count.
            sbInput.AppendFormat(@"<SECTION MODIFIED='TRUE'>
                                                            <SECTIONID>{0}</SECTIONID>
                                                            <ASSETCOUNTINSECTION>ASSETCOUNTINSECTION{2}{1}</ASSETCOUNTINSECTION>
                                                        </SECTION>", SectionID, Value, str_operation);

            // There is no try block, so an exception from any OMInterface call or from parsing
            // reaches the caller directly.
            Welbeza.Framework.OMInterface OMObject = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
            OperationQueue MyQueueObject = new OperationQueue(false);
            Operation MyOperationObject = new Operation("ENTITY", "UPDATEDATA");
            MyOperationObject.AddParameter("INPUTXML", sbInput.ToString());
            MyQueueObject.AddOperation(MyOperationObject);
            string str_QueueXML = MyQueueObject.Xml;

            // This result is replaced by the roll-up step below without being checked.
            str_Result = OMObject.Execute(ref str_QueueXML);

            sbInput.Remove(0, sbInput.Length);
            // The roll-up request names the section by id and passes the operation type and value
            // as given. For section 42 and a decrement of 1 it reads SECTIONID 42, VALUE 1 and
            // OPERATIONTYPE DECREMENT.
            sbInput.AppendFormat(@"   <SECTIONCOLLECTION>
                                                                <SECTION>
                                                                    <SECTIONID>{0}</SECTIONID>
                                                                    <VALUE>{2}</VALUE>
                                                                    <OPERATIONTYPE>{1}</OPERATIONTYPE>
                                                                </SECTION>
                                                            </SECTIONCOLLECTION>", SectionID, OperationType, Value);

            string outBatchXML = null;
            // Section is used directly here. The static overload gets the same type through
            // reflection.
            Section section = new Section(this.UserID, this.Language, this.TenantName);
            // After the section's own count, the change is rolled up to its ancestors, and then
            // the disk usage is recalculated.
            str_Result = section.PrepareXmlForAssetCountRollUpBySectionID(sbInput.ToString(), ref outBatchXML);
            if (str_Result != null)
            {
                return str_Result;
            }

            // Batchupdates parents.
            if (!string.IsNullOrEmpty(outBatchXML))
            {
                // Ancestor counts are applied in one BATCHUPDATE. An empty batch skips this step.
                MyQueueObject = new OperationQueue(false);
                MyOperationObject = new Operation("ENTITY", "BATCHUPDATE");
                MyOperationObject.AddParameter("INPUTXML", outBatchXML);
                MyQueueObject.AddOperation(MyOperationObject);
                str_QueueXML = MyQueueObject.Xml;

                str_Result = OMObject.Execute(ref str_QueueXML);
                if (!string.IsNullOrEmpty(str_Result))
                {
                    return str_Result;
                }
            }
            // Cleared so the disk-space preparation starts from an empty ref argument rather than
            // the batch XML.
            outBatchXML = null;
            Vault vaultObj = new Vault(this.UserID, this.Language, this.TenantName);
            // ulong.Parse throws for a null or non-numeric SectionID. This method has no try
            // block, so the exception reaches the caller.
            str_Result = vaultObj.PrepareTotalUsedDiskSpaceXml(ulong.Parse(SectionID), Vault.ObjectType.Folder, ref outBatchXML);
            if (str_Result != null)
            {
                return str_Result;
            }
            //After calculation perform update.
            MyQueueObject = new OperationQueue(false);
            // Writes the recalculated disk usage of the section itself. A non-empty result is
            // returned as is.
            MyOperationObject = new Operation("ENTITY", "UPDATEDATA");
            MyOperationObject.AddParameter("INPUTXML", outBatchXML);
            MyQueueObject.AddOperation(MyOperationObject);
            str_QueueXML = MyQueueObject.Xml;

            str_Result = OMObject.Execute(ref str_QueueXML);
            if (!string.IsNullOrEmpty(str_Result))
            {
                return str_Result;
            }
            // Null only when every step after the first update succeeded.
            return (null);
        }

        /// <summary>
        /// Performs delete operation on assets i.e zero out reference
        /// of thumbnail, preview and original renditions and mark asset 
        /// as deleted and send it to recycle bin.
        /// </summary>
        /// <param name="str_DigitalAssetID"></param>
        /// <returns></returns>
        public static string DeleteExistingAssets(ulong iUserID, string str_TenantName, string str_Language, string ArtworkID, List<string> lst_Relations)
        {
            // Collects one nested RELATIONSHIP block per relation name. With an empty list the
            // search returns only the artwork, and no asset is touched.
            StringBuilder sbInput = new StringBuilder();

            // One nested relationship query per relation name. Only assets not yet deleted
            // (MARKEDASDELETED 0) are returned, each with its section id.
            foreach (string str_Relation in lst_Relations)
            {
                sbInput.AppendFormat(@" <RELATIONSHIP NAME='{0}'>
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
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                    <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>SECTIONID</FIELDNAME>
                                                        <ALIAS>SECTIONID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>", str_Relation);
            }

            // Search template filled by string.Format: {0} is the artwork id and {1} the
            // relationship blocks.
            string str_Search = @"<SEARCH>
                                        <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>ARTWORKID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                    <FILTERID>1</FILTERID>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>ARTWORKID</FIELDNAME>
                                                    <ALIAS>ARTWORKID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            {1}
                                        </TARGETENTITY>
                                    </SEARCH>";
            // For artwork 55 and one relation "R", the search asks for artwork 55 and its R assets
            // with MARKEDASDELETED 0, each with the section id from its SECTION_DIGITALASSET
            // relation.
            str_Search = string.Format(str_Search, ArtworkID, sbInput.ToString()); 

            string str_OutXml = null;
            

           Welbeza.Framework.OMInterface OMObject = new Welbeza.Framework.OMInterface(iUserID, str_Language, str_TenantName);

           
            // A search failure is returned as is, because the static methods have no error
            // collector to wrap it.
            string str_Result = OMObject.GetHierarchialData(str_Search, ref str_OutXml);

            if (str_Result != null)
                return (str_Result);

            XPathDocument xdoc = new XPathDocument(new StringReader(str_OutXml));
            // "//DIGITALASSET" collects assets from every requested relation at any depth in the
            // result.
            XPathNodeIterator Iter = xdoc.CreateNavigator().Select("//DIGITALASSET");

            // XPathNodeIterator.Count does not move the iterator, so the loop below still starts
            // before the first asset.
            if (Iter.Count > 0)
            {
                // The recycle bin id is cached in a static field for the life of the process and
                // looked up only once, when assets actually need moving.
                ResetTenantCaches(str_TenantName);
                if(string.IsNullOrEmpty(RecycleBinID))
                {
                    // The search asks for at most one RECYCLEBIN entity named RECYCLEBIN, sorted
                    // ascending by its id.
                    SearchHelper searchObject = new SearchHelper(iUserID, str_Language, str_TenantName);
                    //here initialisation of all parameters required for search
                    searchObject.SearchAllFacets = false;
                    searchObject.SortColumnName = "RECYCLEBINID";
                    searchObject.SortOrder = "ASC";
                    searchObject.MaxResultSize = 1;
                    searchObject.Init("RECYCLEBIN", "ENTITY");
                    searchObject.AddFilter("NAME", "EQUALTO", "RECYCLEBIN", false, "RECYCLEBIN");
                    searchObject.AddFields("ENTITY", null, "RECYCLEBIN");

                    string str_SearchResult = null;
                    // A failure here returns before any asset is changed.
                    str_Result = searchObject.DoSearch(ref str_SearchResult);
                    if (str_Result != null)
                    {
                        return str_Result;
                    }

                    // GetInnerValue takes the first RECYCLEBINID in the search result. The result
                    // is capped at one row sorted ascending.
                    RecycleBinID = ALCommon.GetInnerValue(ref str_SearchResult, "<RECYCLEBINID>", "</RECYCLEBINID>"); 
                }
            }

            // Each asset is updated on its own. A failure returns at once, leaving earlier assets
            // already moved.
            while (Iter.MoveNext())
            {
                #region Update
                // MARKEDASDELETED 2 together with the recycle bin relation moves the asset to the
                // recycle bin.
                string UpdateXML = @"  <DIGITALASSET>
                                            <DIGITALASSETID>" + Iter.Current.SelectSingleNode("DIGITALASSETID") + @"</DIGITALASSETID>
                                            <MARKEDASDELETED>2</MARKEDASDELETED>
                                            <RECYCLEBIN_DIGITALASSET TYPE='RELATION'>" + RecycleBinID + @"</RECYCLEBIN_DIGITALASSET>
                                        </DIGITALASSET>";

                // Inserting the navigator into the string calls XPathNavigator.ToString, which
                // gives the node's text value, so DIGITALASSETID holds the id itself. Each asset
                // is sent as its own one-operation queue.
                OperationQueue AddContentQueueObject = new OperationQueue(true);
                Operation UpdateDataOperationObject = new Operation("ENTITY", "UPDATEDATA");
                UpdateDataOperationObject.AddParameter("INPUTXML", UpdateXML);
                AddContentQueueObject.AddOperation(UpdateDataOperationObject);
                str_OutXml = AddContentQueueObject.Xml;

                // str_OutXml is reused as the queue text passed by reference.
                str_Result = OMObject.Execute(ref str_OutXml);

                if (str_Result != null)
                    return (str_Result);
                #endregion

                // The asset's section comes from the nested SECTION_DIGITALASSET relation. An
                // asset without it is still moved to the recycle bin, but no count changes.
                XPathNavigator xpnav_DAMSection = Iter.Current.SelectSingleNode("SECTION_DIGITALASSET/SECTION/SECTIONID");
                if (xpnav_DAMSection != null)
                {
                    // The count update's return value is discarded, so the loop goes on to the
                    // next asset whatever it returns.
                    string str_SectionID = xpnav_DAMSection.InnerXml;

                    //Decriment. Update Thumb section;
                    UpdateDAMSections(iUserID, str_TenantName, str_Language, str_SectionID, "DECREMENT", 1);
                }
            }



            // Null once every found asset was updated, or when none were found.
            return (null);
        }

        /// <summary>
        /// Performs delete operation on assets i.e zero out reference
        /// of thumbnail, preview and original renditions and mark asset 
        /// as deleted and send it to recycle bin.
        /// </summary>
        /// <param name="str_DigitalAssetID"></param>
        /// <returns></returns>
        public static string DeleteDigitalAsset(ulong iUserID, string str_TenantName, string str_Language, string DigitalAssetID, string SectionID)
        {
            string str_Result = null;

            Welbeza.Framework.OMInterface OMObject = null;

            OMObject = new Welbeza.Framework.OMInterface(iUserID, str_Language, str_TenantName);

            
            // The recycle bin search runs on every call, with the same one-row ascending setup as
            // in DeleteExistingAssets.
            SearchHelper searchObject = new SearchHelper(iUserID, str_Language, str_TenantName);
            //here initialisation of all parameters required for search
            searchObject.SearchAllFacets = false;
            searchObject.SortColumnName = "RECYCLEBINID";
            searchObject.SortOrder = "ASC";
            searchObject.MaxResultSize = 1;
            searchObject.Init("RECYCLEBIN", "ENTITY");
            searchObject.AddFilter("NAME", "EQUALTO", "RECYCLEBIN", false, "RECYCLEBIN");
            searchObject.AddFields("ENTITY", null, "RECYCLEBIN");

            string str_SearchResult = null;
            // A search failure returns before the asset is changed.
            str_Result = searchObject.DoSearch(ref str_SearchResult);
            if (str_Result != null)
            {
                return str_Result;
            }

            // Called after the search. Besides the recycle bin id, it drops the forum id and mount
            // point this thread cached for a different tenant.
            ResetTenantCaches(str_TenantName);
            // Unlike DeleteExistingAssets, this always searches again for the recycle bin id and
            // overwrites the shared static value.
            RecycleBinID = ALCommon.GetInnerValue(ref str_SearchResult, "<RECYCLEBINID>", "</RECYCLEBINID>"); 

            #region Update
            // The asset id and the freshly read recycle bin id are inserted as given. For asset
            // 9001 the record gets MARKEDASDELETED 2 and a RECYCLEBIN_DIGITALASSET relation to
            // that bin.
            string UpdateXML = @"  <DIGITALASSET>
                                        <DIGITALASSETID>" + DigitalAssetID + @"</DIGITALASSETID>
                                        <MARKEDASDELETED>2</MARKEDASDELETED>
                                        <RECYCLEBIN_DIGITALASSET TYPE='RELATION'>" + RecycleBinID + @"</RECYCLEBIN_DIGITALASSET>
                                    </DIGITALASSET>";

            OperationQueue AddContentQueueObject = new OperationQueue(true);
            Operation UpdateDataOperationObject = new Operation("ENTITY", "UPDATEDATA");
            UpdateDataOperationObject.AddParameter("INPUTXML", UpdateXML);
            AddContentQueueObject.AddOperation(UpdateDataOperationObject);
            string str_OutXml = AddContentQueueObject.Xml;

            str_Result = OMObject.Execute(ref str_OutXml);

            if (str_Result != null)
                return (str_Result);
            #endregion
            
            //Decriment. Update Thumb section;
            UpdateDAMSections(iUserID, str_TenantName, str_Language, SectionID, "DECREMENT", 1);

            // The section count update before this line has its result discarded, so null is
            // returned once the asset update succeeded.
            return (null);
        }

        /// <summary>
        /// Update asset count in sections.
        /// </summary>
        /// <param name="SectionID"></param>
        /// <param name="OperationType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string UpdateDAMSections(ulong iUserID, string str_TenantName, string str_Language, string SectionID, string OperationType, int Value)
        {
            string str_Result = null;
            string str_operation = null;

            // Any operation type other than "DECREMENT" counts as an increment.
            if (OperationType == "DECREMENT")
            {
                str_operation = "-";
            }
            else
            {
                str_operation = "+";
            }

            StringBuilder sbInput = new StringBuilder();

            // ASSETCOUNTINSECTION is written as an expression on the current value. For a
            // decrement of 1 this reads "ASSETCOUNTINSECTION-1", so the store adjusts the count
            // relative to its value rather than taking a value read here.
            sbInput.AppendFormat(@"<SECTION MODIFIED='TRUE'>
                                                            <SECTIONID>{0}</SECTIONID>
                                                            <ASSETCOUNTINSECTION>ASSETCOUNTINSECTION{2}{1}</ASSETCOUNTINSECTION>
                                                        </SECTION>", SectionID, Value, str_operation);

            // No try block here either, so exceptions, including those from the reflective calls
            // below, reach the caller.
            Welbeza.Framework.OMInterface OMObject = new Welbeza.Framework.OMInterface(iUserID, str_Language, str_TenantName);
            OperationQueue MyQueueObject = new OperationQueue(false);
            Operation MyOperationObject = new Operation("ENTITY", "UPDATEDATA");
            MyOperationObject.AddParameter("INPUTXML", sbInput.ToString());
            MyQueueObject.AddOperation(MyOperationObject);
            string str_QueueXML = MyQueueObject.Xml;

            // This result is overwritten by the reflective call below without being checked.
            str_Result = OMObject.Execute(ref str_QueueXML);

            // The builder is emptied and reused for the roll-up request.
            sbInput.Remove(0, sbInput.Length);
            // For section 42 and a decrement of 1, this requests a roll-up with SECTIONID 42,
            // VALUE 1 and OPERATIONTYPE DECREMENT.
            sbInput.AppendFormat(@"   <SECTIONCOLLECTION>
                                                                <SECTION>
                                                                    <SECTIONID>{0}</SECTIONID>
                                                                    <VALUE>{2}</VALUE>
                                                                    <OPERATIONTYPE>{1}</OPERATIONTYPE>
                                                                </SECTION>
                                                            </SECTIONCOLLECTION>", SectionID, OperationType, Value);

            string outBatchXML = null;
            string strAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            strAssemblyPath = new Uri(strAssemblyPath).LocalPath;
            // Section is created through reflection here, while the instance methods above use
            // Section directly.
            Assembly Section_Assembly = Assembly.LoadFrom(Path.GetDirectoryName(strAssemblyPath) + @"\DAMEngine.dll");
            // throwOnError is true, so a missing type raises an exception instead of returning
            // null.
            Type Section_Type = Section_Assembly.GetType("Welbeza.Services.Engines.DAMEngine.Section", true);
            // The arguments must match a Section constructor in count, order and type (ulong,
            // string, string). Otherwise Activator.CreateInstance throws.
            object[] Constructor_Parameters = { iUserID, str_Language, str_TenantName };
            object Section_ClassInstance = Activator.CreateInstance(Section_Type, Constructor_Parameters);

            // Slot 1 starts as null because outBatchXML is still null here. Invoke writes the out
            // value into it.
            object[] PrepareXmlForAssetCountRollUpBySectionID_Parameters = { sbInput.ToString(), outBatchXML };
            Type[] PrepareXmlForAssetCountRollUpBySectionID_ParameterTypes = new Type[2];
            // Type.GetType("System.String") is the same type as typeof(string).
            PrepareXmlForAssetCountRollUpBySectionID_ParameterTypes.SetValue(Type.GetType("System.String"), 0);
            // "System.String&" is the by-ref string type. It is needed to find the overload whose
            // second parameter is an out string.
            PrepareXmlForAssetCountRollUpBySectionID_ParameterTypes.SetValue(Type.GetType("System.String&"), 1);
            // GetMethod returns null when no public overload has exactly these parameter types,
            // and the Invoke call then throws. An exception thrown inside the called method
            // arrives wrapped in a TargetInvocationException.
            str_Result = (string)Section_ClassInstance.GetType().GetMethod("PrepareXmlForAssetCountRollUpBySectionID", PrepareXmlForAssetCountRollUpBySectionID_ParameterTypes).Invoke(Section_ClassInstance, PrepareXmlForAssetCountRollUpBySectionID_Parameters);
            if (str_Result != null)
            {
                return str_Result;
            }

            // Reflection writes the out value back into the argument array, so index 1 holds the
            // batch XML after Invoke.
            outBatchXML = (string)PrepareXmlForAssetCountRollUpBySectionID_Parameters[1];
            // Batchupdates parents.
            if (!string.IsNullOrEmpty(outBatchXML))
            {
                // Ancestor counts are applied in one BATCHUPDATE.
                MyQueueObject = new OperationQueue(false);
                MyOperationObject = new Operation("ENTITY", "BATCHUPDATE");
                MyOperationObject.AddParameter("INPUTXML", outBatchXML);
                MyQueueObject.AddOperation(MyOperationObject);
                str_QueueXML = MyQueueObject.Xml;

                str_Result = OMObject.Execute(ref str_QueueXML);
                if (!string.IsNullOrEmpty(str_Result))
                {
                     return str_Result;
                }
            }


            // Unlike the instance overload, this one stops after the ancestor counts and does not
            // recalculate disk space.
            return (null);
        }


        /// <summary>
        /// Creates Digital Asset object for Artwork.
        /// </summary>
        /// <param name="str_SectionID"></param>
        /// <param name="str_OrgFilePath"></param>
        /// <param name="str_OrgFileFormat"></param>
        /// <param name="str_ThumbFilePath"></param>
        /// <param name="str_ThumbFileFormat"></param>
        /// <param name="str_PrevFilePath"></param>
        /// <param name="str_PrevFileFormat"></param>
        /// <param name="str_DigitalAssetID"></param>
        /// <returns></returns>
        public static string CreateDigitalAssetForArtwork(string str_RequestID, ulong iUserID, string str_TenantName, string str_Language,
            string str_SessionID, string str_SolutionName, string str_OrgFilePath, string str_OrgFileFormat, string str_PrevFilePath, string str_PrevFileFormat, string str_ThumbFilePath, string str_ThumbFileFormat, string str_SectionID, string ArtworkID, string RelationshipName,
            string JobType, string JobSubType, string ArtworkName,string PageNumber, out string str_DigitalAssetID)
        {

            #region VARIABLES

            StringBuilder sbInput = null;
            string str_Result = null;
            // For "C:\out\Job.Page1.pdf" this gives "Job.Page1". The dot test further down then
            // replaces its inner part.
            string FileName = Path.GetFileNameWithoutExtension(str_OrgFilePath);
            ulong ContentRevID = 0;
            ulong OrgRenditionID = 0;
            ulong PreviewRenditionID = 0;
            ulong ThumbnailRenditionID = 0;
            ulong ThumbFileSize = 0;
            // Set first so every early return leaves it null. It is filled only after the asset is
            // created.
            str_DigitalAssetID = null;
            // The user id as text, used in the SESSIONINFO of the vault search.
            string ActorID = iUserID.ToString();

            #endregion

            #region QUERY FOR IDS

            // The forum id is cached in a static field. An empty or missing search result leaves
            // it empty, and the lookup runs again on the next call.
            ResetTenantCaches(str_TenantName);
            if (string.IsNullOrEmpty(DAM_ForumID))
            {
                // Looks up the forum titled DAM_FORUM inside the message board titled
                // DAM_MESSAGEBOARD, limited to one row sorted ascending by FORUMID.
                SearchHelper searchObject = new SearchHelper(iUserID, str_Language, str_TenantName);
                //here initialisation of all parameters required for search
                searchObject.SearchAllFacets = false;
                searchObject.SortColumnName = "FORUMID";
                searchObject.SortOrder = "ASC";
                searchObject.MaxResultSize = 1;
                searchObject.Init("FORUM", "ENTITY");
                searchObject.AddFilter("MESSAGEBOARDTITLE", "EQUALTO", "DAM_MESSAGEBOARD", false, "FORUM.MESSAGEBOARDFORUM");
                searchObject.AddFilter("FORUMTITLE", "EQUALTO", "DAM_FORUM", false, "FORUM");
                searchObject.AddFields("FORUMID", null, "FORUM");

                string str_SearchResult = null;
                // A failed search returns before any asset XML is built.
                str_Result = searchObject.DoSearch(ref str_SearchResult);
                if (str_Result != null)
                {
                    return str_Result;
                }

                DAM_ForumID = ALCommon.GetInnerValue(ref str_SearchResult, "<FORUMID>", "</FORUMID>"); 

            }

            //Get VaultMountpoint
            if (string.IsNullOrEmpty(str_VaultMountPoint))
            {
                // The mount point is looked up only while the per-thread cache is empty. The vault
                // is found by the same VAULTNAME setting in the tenant configuration that
                // CreateSection uses.
                XPathDocument xdoc = new XPathDocument(ALCommon.GetTenantXMLPath(str_TenantName));
                // SelectSingleNode returns null when VAULTNAME is missing, and .InnerXml then
                // throws.
                string str_VaultName = xdoc.CreateNavigator().SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/VAULTNAME").InnerXml;

                StringBuilder row = new StringBuilder();
                string Result = null;
                // Searches for the VAULT with that name and selects only MOUNTPOINT. The session
                // values travel in the SESSIONINFO attributes.
                row.AppendFormat(@"  <SEARCH>
                                                <TARGETOBJECT>VAULT</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>NAME</EXPRESSION>
                                                             <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>MOUNTPOINT</FIELDNAME>
	                                                        <ALIAS>MOUNTPOINT</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </TARGETENTITY>
                                                <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'></SESSIONINFO>
                                            </SEARCH>
            ",  str_VaultName, str_Language, str_TenantName, ActorID, str_SessionID);
                WelbezaSearch search = new WelbezaSearch(iUserID, str_Language, str_TenantName);

                // The raw search XML is placed in the static field first and replaced by the
                // MOUNTPOINT inner value on the next line.
                Result = search.GetHierarchialData(row.ToString(), ref str_VaultMountPoint);
                // On failure the method returns before creating anything.
                if (Result != null)
                {
                    return Result;
                }
                str_VaultMountPoint = ALCommon.GetInnerValue(ref str_VaultMountPoint, "<MOUNTPOINT>", "</MOUNTPOINT>");
            }

            #endregion

            #region XML GENERATION

            // Retriving file size.
            ulong FileSize = 0;
            // FileInfo.Length throws if the original file is missing. The original file is
            // required, unlike the preview and the thumbnail.
            FileInfo file_Info = new FileInfo(str_OrgFilePath);
            // FileInfo.Length is a long, cast to ulong for FILESIZE.
            FileSize = (ulong)file_Info.Length;

            if (FileName.Contains("."))
            {
                // FileName is already without its extension, so a further dot means an inner
                // suffix remains. Everything up to and including the last dot is replaced by the
                // artwork name. For example "Job.Page1" with artwork name "Box" becomes
                // "BoxPage1".
                string FileNameWithoutExt = FileName.Substring(0, FileName.LastIndexOf(".") + 1);
                FileName = FileName.Replace(FileNameWithoutExt, ArtworkName);
            }

            /* Create xml here. */
            sbInput = new StringBuilder();
            // The asset XML nests DIGITALASSET, then DIGITALASSET_CONTENTREVISION, CONTENTREVISION
            // and CONTENTREVISION_RENDITION, with one ASSETRENDITION per file, followed by the
            // asset's relations.
            sbInput.Append(@"<DIGITALASSET>");
            ulong DigitalAssetID = 0;
            // GenerateUniqueID fills the ref value with a new id. Separate calls give the asset,
            // its revision and each rendition their own ids.
            ALCommon.GenerateUniqueID(ref DigitalAssetID);
            sbInput.AppendFormat(@"<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID);
            sbInput.AppendFormat(@"<NAME>{0}</NAME>", FileName);
            // The page number is stored as the asset's DESCRIPTION.
            sbInput.AppendFormat(@"<DESCRIPTION>{0}</DESCRIPTION>", PageNumber);
            sbInput.AppendFormat(@"<DIGITALASSET_OWNER TYPE='RELATION'>{0}</DIGITALASSET_OWNER>", iUserID);
            // Each part of the creation time is read from DateTime.Now separately and written as
            // its own element.
            sbInput.AppendFormat(@"<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>",
                System.DateTime.Now.Day.ToString(), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(),
                System.DateTime.Now.Hour.ToString(), System.DateTime.Now.Minute.ToString(), System.DateTime.Now.Second.ToString());
            // New assets start with MARKEDASDELETED 0, the value DeleteExistingAssets filters on.
            sbInput.Append(@"<MARKEDASDELETED>0</MARKEDASDELETED>");

            sbInput.Append(@"<DIGITALASSET_CONTENTREVISION TYPE='RELATION'>");
            sbInput.Append(@"<CONTENTREVISION>");
            ALCommon.GenerateUniqueID(ref ContentRevID);
            sbInput.AppendFormat(@"<CONTENTREVISIONID>{0}</CONTENTREVISIONID>", ContentRevID);
            // A new asset's first content revision is version 1.
            sbInput.Append(@"<VERSIONNUMBER>1</VERSIONNUMBER>");
            sbInput.AppendFormat(@"<CONTENTREVISION_CREATOR TYPE='RELATION'>{0}</CONTENTREVISION_CREATOR>", iUserID);

            sbInput.Append(@"<CONTENTREVISION_RENDITION TYPE='RELATION'>");
            //Original
            sbInput.Append(@"<ASSETRENDITION>");
            ALCommon.GenerateUniqueID(ref OrgRenditionID);
            sbInput.AppendFormat(@"<ASSETRENDITIONID>{0}</ASSETRENDITIONID>", OrgRenditionID);
            sbInput.AppendFormat(@"<NAME>{0}</NAME>", FileName);
            sbInput.Append(@"<RENDITIONTYPE>Original</RENDITIONTYPE>");
            sbInput.AppendFormat(@"<FILENAME>{0}</FILENAME>", FileName);

            // Without a format there is no FILEFORMAT element, and the file NAME and DISPLAYNAME
            // below end in a bare dot, such as "BoxPage1.".
            if (str_OrgFileFormat != null)
            {
                sbInput.AppendFormat(@"<FILEFORMAT>{0}</FILEFORMAT>", str_OrgFileFormat);
            }
            // All three renditions record MEDIACREATEDIN as Printer.
            sbInput.Append(@"<MEDIACREATEDIN>Printer</MEDIACREATEDIN>");
            sbInput.AppendFormat(@"<FILESIZE>{0}</FILESIZE>", FileSize);
            // The MountPoint attribute is written only when a mount point was found. Otherwise the
            // file element has no attribute.
            if (string.IsNullOrEmpty(str_VaultMountPoint))
            {
                sbInput.Append(@"<FILESYSTEM><FILE>");
            }
            else
            {
                // The mount point passes through TrimAndReplaceSpecialChars before it is placed in
                // the attribute.
                sbInput.AppendFormat(@"<FILESYSTEM><FILE MountPoint='{0}'>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_VaultMountPoint));
            }
            sbInput.Append(@"<FIELDNAME>ACTUALFILE</FIELDNAME>");
            sbInput.AppendFormat(@"<DESCRIPTION>File For {0}</DESCRIPTION>", FileName);
            sbInput.AppendFormat(@"<NAME>{0}.{1}</NAME>", FileName, str_OrgFileFormat);
            sbInput.AppendFormat(@"<DISPLAYNAME>{0}.{1}</DISPLAYNAME>", FileName, str_OrgFileFormat);
            // PATH holds the full path as passed in.
            sbInput.AppendFormat(@"<PATH>{0}</PATH>", str_OrgFilePath);
            sbInput.Append(@"</FILE></FILESYSTEM>");
            sbInput.Append(@"</ASSETRENDITION>");

            //Preview
            if (!string.IsNullOrEmpty(str_PrevFilePath) && File.Exists(str_PrevFilePath))
            {
                // The preview is optional. An empty path or a missing file skips this block,
                // leaves PreviewRenditionID at 0 and so leaves out the current-preview relation.
                ulong PrevFileSize = 0;
                file_Info = new FileInfo(str_PrevFilePath);
                PrevFileSize = (ulong)file_Info.Length;

                // The preview name is shortened with the same dot rule as the main file name.
                string str_PreviewName = Path.GetFileNameWithoutExtension(str_PrevFilePath);
                if (str_PreviewName.Contains("."))
                {
                    string FileNameWithoutExt = str_PreviewName.Substring(0, str_PreviewName.LastIndexOf(".") + 1);
                    str_PreviewName = str_PreviewName.Replace(FileNameWithoutExt, ArtworkName);
                }
                sbInput.Append(@"<ASSETRENDITION>");
                ALCommon.GenerateUniqueID(ref PreviewRenditionID);
                sbInput.AppendFormat(@"<ASSETRENDITIONID>{0}</ASSETRENDITIONID>", PreviewRenditionID);
                sbInput.AppendFormat(@"<NAME>{0}</NAME>", str_PreviewName);
                sbInput.Append(@"<RENDITIONTYPE>Preview</RENDITIONTYPE>");
                sbInput.AppendFormat(@"<FILENAME>{0}</FILENAME>", str_PreviewName);
                if (str_PrevFileFormat != null)
                {
                    sbInput.AppendFormat(@"<FILEFORMAT>{0}</FILEFORMAT>", str_PrevFileFormat);
                }
                sbInput.Append(@"<MEDIACREATEDIN>Printer</MEDIACREATEDIN>");
                sbInput.AppendFormat(@"<FILESIZE>{0}</FILESIZE>", PrevFileSize);
                if (string.IsNullOrEmpty(str_VaultMountPoint))
                {
                    sbInput.Append(@"<FILESYSTEM><FILE>");
                }
                else
                {
                    sbInput.AppendFormat(@"<FILESYSTEM><FILE MountPoint='{0}'>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_VaultMountPoint));
                }
                sbInput.Append(@"<FIELDNAME>ACTUALFILE</FIELDNAME>");
                sbInput.AppendFormat(@"<DESCRIPTION>File For {0}</DESCRIPTION>", str_PreviewName);
                sbInput.AppendFormat(@"<NAME>{0}.{1}</NAME>", str_PreviewName, str_PrevFileFormat);
                sbInput.AppendFormat(@"<DISPLAYNAME>{0}.{1}</DISPLAYNAME>", str_PreviewName, str_PrevFileFormat);
                sbInput.AppendFormat(@"<PATH>{0}</PATH>", str_PrevFilePath);
                sbInput.Append(@"</FILE></FILESYSTEM>");
                sbInput.Append(@"</ASSETRENDITION>");
            }

            //Thumb
            if (!string.IsNullOrEmpty(str_ThumbFilePath) && File.Exists(str_ThumbFilePath))
            {
                // The thumbnail follows the same optional rule as the preview, and its file length
                // becomes FILESIZE.
                file_Info = new FileInfo(str_ThumbFilePath);
                ThumbFileSize = (ulong)file_Info.Length;

                string Height = null, Width = null;
                string str_ThumbName = Path.GetFileNameWithoutExtension(str_ThumbFilePath);
                if (str_ThumbName.Contains("."))
                {
                    string FileNameWithoutExt = str_ThumbName.Substring(0, str_ThumbName.LastIndexOf(".") + 1);
                    str_ThumbName = str_ThumbName.Replace(FileNameWithoutExt, ArtworkName);
                }

                int height = 0, width = 0;
                try
                {
                    // This reads the thumbnail's actual size to decide whether it has to be shrunk
                    // to the configured size.
                    System.Drawing.Image img = System.Drawing.Image.FromFile(str_ThumbFilePath);
                    Height = img.Height.ToString();
                    Width = img.Width.ToString();
                    // The image is disposed before GenerateThumbnail writes to the same path, so
                    // the file is no longer held open.
                    img.Dispose();

                    height = Int32.Parse(Height);
                    width = Int32.Parse(Width);

                    if (Int32.TryParse(Height, out height) && Int32.TryParse(Width, out width))
                    {
                        // Thumbnail limits come from ArtworkGeneration_Config.xml in the tenant's
                        // configuration folder. A missing file throws, the empty catch below
                        // swallows the exception, and no resize happens.
                        string strConfigPath = ALCommon.GetTenantConfigurationPath(str_TenantName) + @"\ArtworkGeneration_Config.xml";
                        XPathDocument scConfigDoc = new XPathDocument(strConfigPath);
                        XPathNavigator scConfigNav = scConfigDoc.CreateNavigator();

                        XPathNavigator thumbSize = null;
                        // Translate arguments for the case-insensitive attribute matches in the
                        // queries below.
                        string scUpperCase = "'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'";
                        
            
                        //Retrieve size from Artwork_Generation_config.
                        if (string.IsNullOrEmpty(JobSubType))
                        {
                             // JobType is compared as given against the upper-cased attribute, so
                             // it must already be upper-case to match.
                             thumbSize = scConfigNav.SelectSingleNode
                                            ("/SOLUTIONLIST/SOLUTION [translate(@NAME," + scUpperCase + ")='" + str_SolutionName.ToUpper() + "']/BUTTON/JOBTYPE [translate(@TYPE," + scUpperCase + ")='" + JobType + "']/FORMATTYPE [@TYPE='INDESIGN']/OUTPUTLIST/OUTPUT [@RELATIONSHIPNAME='" + RelationshipName + "']/FORMAT [@RENDITIONTYPE='THUMBNAIL']");   
                        }
                        else
                        {
                            // With a subtype, both the TYPE and the SUBTYPE attribute of JOBTYPE
                            // must match. JobSubType is upper-cased here, so its case does not
                            // matter.
                            thumbSize = scConfigNav.SelectSingleNode
                                            ("/SOLUTIONLIST/SOLUTION [translate(@NAME,"
                                            + scUpperCase + ")='" + str_SolutionName.ToUpper() + @"']/BUTTON/JOBTYPE [translate(@TYPE,"
                                    + scUpperCase + ")='" + JobType + @"' and translate(@SUBTYPE,"
                                    + scUpperCase + ")='" + JobSubType.ToUpper() + @"']/FORMATTYPE [@TYPE='INDESIGN']/OUTPUTLIST/OUTPUT [@RELATIONSHIPNAME='" 
                                    + RelationshipName + @"']/FORMAT [@RENDITIONTYPE='THUMBNAIL']");

                            // The fallback ignores SUBTYPE, so any JOBTYPE with the right TYPE
                            // qualifies, and SelectSingleNode takes the first one in document
                            // order.
                            if (thumbSize == null)
                            {
                                //if not found for specific subtype that look for default subtype.
                                thumbSize = scConfigNav.SelectSingleNode
                                        ("/SOLUTIONLIST/SOLUTION [translate(@NAME," + scUpperCase + ")='" + str_SolutionName.ToUpper() + "']/BUTTON/JOBTYPE [translate(@TYPE," + scUpperCase + ")='" + JobType + "']/FORMATTYPE [@TYPE='INDESIGN']/OUTPUTLIST/OUTPUT [@RELATIONSHIPNAME='" + RelationshipName + "']/FORMAT [@RENDITIONTYPE='THUMBNAIL']");
                            }
                        }

                        // When no THUMBNAIL entry is configured, thumbSize is null and this
                        // throws. The surrounding empty catch drops the resize, and the rendition
                        // is still added with the original size.
                        string strWidth = thumbSize.GetAttribute("WIDTH","");
                        // WIDTH and HEIGHT are attributes of the FORMAT element. An absent
                        // attribute gives an empty string, which fails the parse below.
                        string strHeight = thumbSize.GetAttribute("HEIGHT", "");

                        int reqHeight, reqWidth;
                        // Both limits must parse as integers; otherwise the thumbnail is left as
                        // it is.
                        if (Int32.TryParse(strHeight, out reqHeight) && Int32.TryParse(strWidth, out reqWidth))
                        {
                            // The image is resized only when it is larger than the configured box
                            // in either dimension. Smaller thumbnails are kept as they are.
                            if (height > reqHeight || width > reqWidth)
                            {
                                // For an image 400 wide and 300 high with limits of 200 by 200,
                                // both dimensions exceed the box, so the file is regenerated
                                // within it.
                                try
                                {
                                    // Overwrites the thumbnail in place as JPEG and returns the
                                    // new width and height, which are then written to the
                                    // rendition.
                                    Welbeza.Services.MediaProcessor.ALMediaProcessor.ALBitmapProcessor.GenerateThumbnail(str_ThumbFilePath, str_ThumbFilePath, reqWidth, reqHeight, true, System.Drawing.Imaging.ImageFormat.Jpeg, out width, out height);
                                }
                                catch(Exception ex)
                                {
                                    // A resize failure goes to the event log and the thumbnail is
                                    // kept unresized.
                                    LogErrorEvent(str_RequestID, "EXCEPTION WHILE CREATING THUMBNAIL : ", ex.Message, null);
                                }
                            }
                        }    
                    }
                }
                catch { }
                //Thumbnail
                sbInput.Append(@"<ASSETRENDITION>");
                // The thumbnail rendition is added whenever the file exists, whether or not the
                // resize ran.
                ulong ThumbnailID = 0;
                ALCommon.GenerateUniqueID(ref ThumbnailID);
                // Copied so the current-thumbnail relation below is written only when a thumbnail
                // rendition was added.
                ThumbnailRenditionID = ThumbnailID;
                sbInput.AppendFormat(@"<ASSETRENDITIONID>{0}</ASSETRENDITIONID>", ThumbnailID);
                sbInput.AppendFormat(@"<NAME>{0}</NAME>", str_ThumbName);
                sbInput.Append(@"<RENDITIONTYPE>Thumbnail</RENDITIONTYPE>");

                sbInput.AppendFormat(@"<FILENAME>{0}</FILENAME>", str_ThumbName);
                if (str_ThumbFileFormat != null)
                {
                    sbInput.AppendFormat(@"<FILEFORMAT>{0}</FILEFORMAT>", str_ThumbFileFormat);
                }
                sbInput.Append(@"<MEDIACREATEDIN>Printer</MEDIACREATEDIN>");
                sbInput.AppendFormat(@"<FILESIZE>{0}</FILESIZE>", ThumbFileSize);
                // Height and width are written only when known. They stay 0 if the image could not
                // be read.
                if (height > 0)
                {
                    sbInput.AppendFormat(@"<HEIGHT>{0}</HEIGHT>", height);
                }
                if (width > 0)
                {
                    sbInput.AppendFormat(@"<WIDTH>{0}</WIDTH>", width);
                }
                if (string.IsNullOrEmpty(str_VaultMountPoint))
                {
                    sbInput.Append(@"<FILESYSTEM><FILE>");
                }
                else
                {
                    sbInput.AppendFormat(@"<FILESYSTEM><FILE MountPoint='{0}'>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_VaultMountPoint));
                }
                sbInput.Append(@"<FIELDNAME>ACTUALFILE</FIELDNAME>");
                sbInput.AppendFormat(@"<DESCRIPTION>File For {0}</DESCRIPTION>", str_ThumbName);
                sbInput.AppendFormat(@"<NAME>{0}.{1}</NAME>", str_ThumbName, str_ThumbFileFormat);
                sbInput.AppendFormat(@"<DISPLAYNAME>{0}.{1}</DISPLAYNAME>", str_ThumbName, str_ThumbFileFormat);
                sbInput.AppendFormat(@"<PATH>{0}</PATH>", str_ThumbFilePath);
                sbInput.Append(@"</FILE></FILESYSTEM>");
                sbInput.Append(@"</ASSETRENDITION>");
            }
            sbInput.Append(@"</CONTENTREVISION_RENDITION>");
            sbInput.Append(@"</CONTENTREVISION>");
            sbInput.Append(@"</DIGITALASSET_CONTENTREVISION>");
            // PARENTID='TRUE' marks the section as the parent of the new asset.
            sbInput.AppendFormat(@"<SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>{0}</SECTION_DIGITALASSET>", str_SectionID);
            sbInput.AppendFormat(@" <DIGITALASSET_TOPIC TYPE='RELATION'>
                                                <TOPIC>
                                                    <TOPICTITLE>{1}_{2}</TOPICTITLE>
                                                    <TOPICSTATUS>Active</TOPICSTATUS>
                                                    <TOPICOWNER TYPE='RELATION'>{3}</TOPICOWNER>
                                                    <FORUMTOPIC TYPE='RELATION'>{4}</FORUMTOPIC>
                                                </TOPIC>
                                            </DIGITALASSET_TOPIC>", str_SectionID, DigitalAssetID, FileName, iUserID, DAM_ForumID);
            // Links the asset to the artwork through the caller's relationship name. Relationship
            // "R" and artwork 55 give <R TYPE='RELATION'>55</R>.
            sbInput.AppendFormat(@"<{0} TYPE='RELATION'>{1}</{0}>", RelationshipName, ArtworkID);
            // The Original rendition is always built, so this relation is always written.
            sbInput.AppendFormat(@"<DIGITALASSET_CURRENTORIGINALRENDITION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTORIGINALRENDITION>", OrgRenditionID);
            // Preview and thumbnail current-rendition links are set only when those renditions
            // were created, which is when their ids are non-zero.
            if (PreviewRenditionID > 0)
            {
                sbInput.AppendFormat(@"<DIGITALASSET_CURRENTPREVIEWRENDITION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTPREVIEWRENDITION>", PreviewRenditionID);
            }
            if (ThumbnailRenditionID > 0)
            {
                sbInput.AppendFormat(@"<DIGITALASSET_CURRENTTHUMBNAILRENDITION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTTHUMBNAILRENDITION>", ThumbnailRenditionID);
            }
            // Points the asset at the revision built above as its current revision.
            sbInput.AppendFormat(@"<DIGITALASSET_CURRENTREVISION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTREVISION>", ContentRevID);
            sbInput.Append(@"</DIGITALASSET>");

            #endregion

            string AddDigitalAssetInput = sbInput.ToString();
            // The asset and all its renditions go in one CREATEDATA operation, sent with a single
            // Execute call.
            Welbeza.Framework.OMInterface OMObject = new Welbeza.Framework.OMInterface(iUserID, str_Language, str_TenantName);
            OperationQueue AddContentQueueObject = new OperationQueue(true);
            Operation AddOperationObject = new Operation("ENTITY", "CREATEDATA");
            AddOperationObject.AddParameter("INPUTXML", AddDigitalAssetInput);
            AddContentQueueObject.AddOperation(AddOperationObject);
            string str_QueueXML = AddContentQueueObject.Xml;

            // A failed create returns at once. The section count is not touched and the out id
            // stays null.
            str_Result = OMObject.Execute(ref str_QueueXML);
            if (str_Result != null)
                return (str_Result);

            // The id is read back from the queue XML after Execute and not taken from the locally
            // generated DigitalAssetID.
            str_DigitalAssetID = ALCommon.GetInnerValue(ref str_QueueXML, "<DIGITALASSETID>", "</DIGITALASSETID>");
            // The section count goes up by one for the asset just created, and its result becomes
            // the method's result.
            str_Result = UpdateDAMSections(iUserID, str_TenantName, str_Language, str_SectionID, "INCREMENT", 1);
            // A failed count update is returned even though the asset was created and
            // str_DigitalAssetID is already set.
            return str_Result;
        }

        #region GET SECTION IN WHICH TO PUT ASSET
        /// <summary>
        /// Get Section for the artwork in which asset is to be put.
        /// </summary>
        /// <param name="iUserID"></param>
        /// <param name="str_Language"></param>
        /// <param name="str_TenantName"></param>
        /// <param name="str_ArtworkID"></param>
        /// <param name="str_ArtworkName"></param>
        /// <param name="str_SectionID"></param>
        /// <returns></returns>
        public static string GetSectionForArtwork(ulong iUserID, string str_Language, string str_TenantName, string str_ArtworkID, string str_ArtworkName, out string str_SectionID, string JobType)
        {
            #region INITIALISE
            Welbeza.Framework.OMInterface OMObject = null;
            OMObject = new Welbeza.Framework.OMInterface(iUserID, str_Language, str_TenantName);
            string strInputXML = null;
            string str_Result = null;
            string str_GetHireChyQueryResult = null;
            // Stays null, so CreateSection puts a new section directly under the generated-artwork
            // subfolder.
            string str_ParentSectionPath = null;
            ArtworkProducerCommon objArtProducerCom = null;

            str_SectionID = null;
            // Helper instance whose Mode is set just before CreateSection.
            objArtProducerCom = new ArtworkProducerCommon(iUserID, str_Language, str_TenantName);

            #endregion

            #region GET HIER QUERY

            // Reads the artwork by id with its ARTWORK_SECTION relation; AUTHORIZATIONREQUIRED is
            // False, as in the other searches in this class.
            strInputXML = @"<SEARCH>
                                <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                <TARGETENTITY>
                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                    <FILTERLIST>
                                        <FILTER>
                                            <EXPRESSION>ARTWORKID</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + str_ArtworkID + @"</EXPRESSIONVALUE>
                                            <FILTERID>1</FILTERID>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>
                                    </FILTERLIST>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>ARTWORKID</FIELDNAME>
                                            <ALIAS>ARTWORKID</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                    <RELATIONSHIP NAME='ARTWORK_SECTION'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>SECTIONID</FIELDNAME>
                                                <ALIAS>SECTIONID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>
                                </TARGETENTITY>
                            </SEARCH>";

            // A search failure is returned as is, and str_SectionID stays null.
            str_Result = OMObject.GetHierarchialData(strInputXML, ref str_GetHireChyQueryResult);
            strInputXML = null;
            if (str_Result == null)
            {
                /* Retrieve the SectionID for generated artwork.*/
                string strSectionID = null;
                strSectionID = ALCommon.GetInnerValue(ref str_GetHireChyQueryResult, "<SECTIONID>", "</SECTIONID>");
                // An artwork with no section gets a new one named "<name>_<id>" under the
                // generated-artwork folder. The artwork is then linked to it.
                if (strSectionID == null)  // Create Section & Update artwork record.
                {
                    objArtProducerCom.Mode = ArtworkProducerCommon.ModeType.Generation;
                    //Create Section on given path. Put section identifier in str_SectionID
                    str_Result = objArtProducerCom.CreateSection(str_ArtworkName + "_" + str_ArtworkID, str_ParentSectionPath, out str_SectionID);
                    // Null and empty both count as success here.
                    if (string.IsNullOrEmpty(str_Result))
                    {
                        OperationQueue objQue = null;
                        Operation objOper = null;

                        //update artwork to insert section.
                        string outInput = null;

                        StringBuilder sbArtworkInput = new StringBuilder(50);
                        // For artwork 55 and new section 42 this writes
                        // <ARTWORK><ARTWORKID>55</ARTWORKID><ARTWORK_SECTION
                        // TYPE='RELATION'>42</ARTWORK_SECTION></ARTWORK>, sent as UPDATEDATA.
                        sbArtworkInput.AppendFormat(@"<ARTWORK><ARTWORKID>{0}</ARTWORKID><ARTWORK_SECTION TYPE='RELATION'>{1}</ARTWORK_SECTION></ARTWORK>",
                                                        str_ArtworkID, str_SectionID);

                        objOper = new Operation("ENTITY", "UPDATEDATA");
                        objOper.AddParameter("INPUTXML", sbArtworkInput.ToString());

                        objQue = new OperationQueue(false);
                        objQue.AddOperation(objOper);

                        outInput = objQue.Xml;

                        // A new OMInterface is created for the link update.
                        OMObject = new Welbeza.Framework.OMInterface(iUserID, str_Language, str_TenantName);
                        // The section id reaches the caller through str_SectionID, even when
                        // linking the artwork fails.
                        str_Result = OMObject.Execute(ref outInput);
                        return str_Result;
                    }
                    else
                    {
                        return str_Result;
                    }
                }
                else
                {
                    // An artwork already linked to a section reuses it, and nothing is created.
                    str_SectionID = strSectionID;
                }
            }
            // Null whenever the search succeeded and a section id was found.
            return str_Result;

            #endregion
        }
        #endregion

        #region CREATE SECTION FOR BOOK IN WHICH TO GENERATE PDF AND IMPORT.
        /// <summary>
        /// Get Section for the book in which generated PDF is to be put.
        /// </summary>
        /// <param name="iUserID"></param>
        /// <param name="str_Language"></param>
        /// <param name="str_TenantName"></param>
        /// <param name="str_BookID"></param>
        /// <param name="str_BookName"></param>
        /// <param name="str_SectionID"></param>
        /// <returns></returns>
        public static string GetSectionForBook(ulong iUserID, string str_Language, string str_TenantName,
                                                 string str_BookID, string str_BookName,  out string str_SectionID)
        {
            #region INITIALISE
            Welbeza.Framework.OMInterface OMObject = null;
            OMObject = new Welbeza.Framework.OMInterface(iUserID, str_Language, str_TenantName);
            OperationQueue MyQueueObject = null;
            Operation MyOperationObject = null;
            string strInputXML = null;
            string str_Result = null;
            string str_GetHireChyQueryResult = null;
            XmlDocument outDoc = null;
            XmlNode newNode = null;
            XmlNode newchild = null;
            // Receives a new id for the ASSEMBLY record that links book and section.
            ulong AssemblyID = 0;

            XmlNode ChildNode1 = null;
            XmlNode ChildNode2 = null;
            XmlNode ChildNode3 = null;
            XmlNode ChildNode4 = null;
            XmlNode ChildNode5 = null;
            XmlNode ChildNode6 = null;
            XmlNode ChildNode7 = null;
            XmlNode ChildNode8 = null;

            string op = null;
            ArtworkProducerCommon objArtProducerCom = null;

            str_SectionID = null;
            objArtProducerCom = new ArtworkProducerCommon(iUserID, str_Language, str_TenantName);

            #endregion

            #region GET HIER QUERY

            // Reads the book by id with its BOOK_SECTION relation. Unlike the artwork search, this
            // one carries no PRIVILEGENAME or FILTERID.
            strInputXML = @"<SEARCH>
                                <TARGETOBJECT>BOOK</TARGETOBJECT>
                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                <TARGETENTITY>
                                    <FILTERLIST>
                                        <FILTER>
                                            <EXPRESSION>BOOKID</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + str_BookID + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>
                                    </FILTERLIST>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>BOOKID</FIELDNAME>
                                            <ALIAS>BOOKID</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                    <RELATIONSHIP NAME='BOOK_SECTION'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>SECTIONID</FIELDNAME>
                                                <ALIAS>SECTIONID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>
                                </TARGETENTITY>
                            </SEARCH>";

            str_Result = OMObject.GetHierarchialData(strInputXML, ref str_GetHireChyQueryResult);
            strInputXML = null;
            if (str_Result == null)
            {
                /* Retrieve the SectionID for generated book.*/
                string strSectionID = null;
                strSectionID = ALCommon.GetInnerValue(ref str_GetHireChyQueryResult, "<SECTIONID>", "</SECTIONID>");
                // A book with no section gets "<name>_<id>" under the book-generation folder. It
                // is linked through an explicit BOOK_SECTION association instead of an entity
                // update.
                if (strSectionID == null)  // Create Section & associate it with book.
                {
                    objArtProducerCom.Mode = ArtworkProducerCommon.ModeType.BookGeneration;
                    //Create Section on given path. Put section identifier in str_SectionID
                    str_Result = objArtProducerCom.CreateSection(str_BookName + "_" + str_BookID, null, out str_SectionID);
                    if (string.IsNullOrEmpty(str_Result))
                    {
                       /*To Create Relations with Book*/
                        MyQueueObject = new OperationQueue(false);
                        op = null;
                        // The BOOK_SECTION relationship type is read as type data into op.
                        MyOperationObject = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                        MyOperationObject.AddParameter("RELATIONSHIPNAME", "BOOK_SECTION");
                        MyQueueObject.AddOperation(MyOperationObject);
                        strInputXML = MyQueueObject.Xml;
                        // The relationship type is read so the association can carry the
                        // container, contained and relationship type ids it expects.
                        str_Result = OMObject.GetTypeData(strInputXML, ref op);
                        
                        if (str_Result == null)
                        {
                            /* Create XML Document here. */
                            outDoc = new XmlDocument();
                            // LoadXml throws on null or malformed type data. With no try block,
                            // the exception reaches the caller after the section was already
                            // created.
                            outDoc.LoadXml(op);
                            // If the relationship type is not returned, no association is made and
                            // null is returned, although a section was created.
                            ChildNode8 = outDoc.SelectSingleNode("RELATIONSHIPTYPE");
                            if (ChildNode8 != null)
                            {
                                newNode = outDoc.CreateElement("ASSEMBLY");
                                Welbeza.UniqueID.Read(ref AssemblyID);
                                newchild = outDoc.CreateElement("ASSEMBLYID");
                                newchild.InnerText = AssemblyID.ToString();
                                newNode.AppendChild(newchild);
                                // The container type, contained type and relationship type ids are
                                // copied from the relationship definition, while the instance ids
                                // below come from this call.
                                ChildNode1 = outDoc.CreateElement("CONTAINERTYPEID");
                                ChildNode1.InnerText = ChildNode8.SelectSingleNode("CONTAINERTYPEID").InnerText;
                                newNode.AppendChild(ChildNode1);
                                ChildNode2 = outDoc.CreateElement("CONTAINSTYPEID");
                                ChildNode2.InnerText = ChildNode8.SelectSingleNode("CONTAINSTYPEID").InnerText;
                                newNode.AppendChild(ChildNode2);
                                ChildNode3 = outDoc.CreateElement("RELATIONSHIPTYPEID");
                                ChildNode3.InnerText = ChildNode8.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                                newNode.AppendChild(ChildNode3);
                                ChildNode4 = outDoc.CreateElement("RELATIONSHIPTYPE");
                                ChildNode4.InnerText = ChildNode8.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                                newNode.AppendChild(ChildNode4);
                                ChildNode5 = outDoc.CreateElement("TYPE");
                                ChildNode5.InnerText = "ENTITY";
                                newNode.AppendChild(ChildNode5);
                                // The new section is the contained side, and the book is the
                                // container side of the association.
                                ChildNode6 = outDoc.CreateElement("CONTAINSID");
                                ChildNode6.InnerText = str_SectionID;
                                newNode.AppendChild(ChildNode6);
                                ChildNode7 = outDoc.CreateElement("CONTAINERID");
                                ChildNode7.InnerText = str_BookID;
                                newNode.AppendChild(ChildNode7);
                                MyQueueObject = new OperationQueue(false);
                                // ASSOCIATEINSTANCE is sent with the ASSEMBLY element as its
                                // INPUTXML.
                                MyOperationObject = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                MyOperationObject.AddParameter("INPUTXML", newNode.OuterXml);
                                MyQueueObject.AddOperation(MyOperationObject);
                                strInputXML = MyQueueObject.Xml;
                                str_Result = OMObject.Execute(ref strInputXML);
                            }
                        }
                    }
                    // Null, or the error from the type read or the association. The section stays
                    // created either way.
                    return str_Result;
                }
                else
                {
                    // A section already linked to the book is reused.
                    str_SectionID = strSectionID;
                }
            }

            return str_Result;
            #endregion
        }
        #endregion

        #region UPDATE ARTWORK STATUS
        /// <summary>
        /// Updates Artwork status and its display status.
        /// </summary>
        /// <param name="str_ArtworkID"></param>
        /// <param name="str_Status"></param>
        public static string UpdateArtworkStatus(ulong iUserID, string str_Language, string str_TenantName, string str_SolutionName, string str_Status, string str_ArtworkID)
        {
            StringBuilder sbInput = new StringBuilder(100);
            string UpdateArtworkInput = null;
            string str_DisplayStatus = null;
            ArtworkEngine Art = new ArtworkEngine(iUserID, str_Language, str_TenantName);

            // Built with the solution name because GetDisplayStatus keys its cache and its query
            // on SolutionName.
            ArtworkProducerCommon objArtProd = new ArtworkProducerCommon(iUserID, str_Language, str_TenantName, str_SolutionName);

            // The display status is looked up for the "Artwork" entity under the given solution.
            // The raw status is used when no mapping exists.
            objArtProd.GetDisplayStatus(str_Status, out str_DisplayStatus);
            // For artwork 55 and status "Draft" mapped to "In draft", this writes ARTWORKSTATUS
            // Draft and DISPLAYSTATUS In draft.
            sbInput.AppendFormat(@"<ARTWORK><ARTWORKID>{0}</ARTWORKID><ARTWORKSTATUS>{1}</ARTWORKSTATUS><DISPLAYSTATUS>{2}</DISPLAYSTATUS></ARTWORK>",
                                                                str_ArtworkID, str_Status, str_DisplayStatus);
            UpdateArtworkInput = sbInput.ToString();
            // The result of UpdateArtwork is returned as is.
            return Art.UpdateArtwork(ref UpdateArtworkInput, false);
        }
        #endregion UPDATE ARTWORK STATUS
        #region UPDATE MEDIAJOB STATUS
        /// <summary>
        /// Update media job status.
        /// </summary>
        /// <param name="iUserID"></param>
        /// <param name="str_Language"></param>
        /// <param name="str_TenantName"></param>
        /// <param name="str_Status"></param>
        /// <param name="str_JobID"></param>
        /// <returns></returns>
        public static string UpdateJobStatus(ulong iUserID, string str_Language, string str_TenantName,ulong iSessionID, string str_Status, string str_JobID)
        {
           MediaJobEngine MediaJob = null;
            // MediaJobEngine takes the session id as its first argument, ahead of user, language
            // and tenant. The result of UpdateMediaJobStatus is returned as is.
            MediaJob = new MediaJobEngine(iSessionID, iUserID, str_Language, str_TenantName);
            return MediaJob.UpdateMediaJobStatus(str_JobID, str_Status);
        }
        #endregion
        #region LOG ERROR TO EVENT LOG
        /// <summary>
        /// Logs error to event log.
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ErrorDetails"></param>
        /// <param name="StackTrace"></param>
        public static void LogErrorEvent(string str_RequestID, string Type, string ErrorDetails, string StackTrace)
        {
            System.Diagnostics.EventLog eventlogErrorLog = null;
            try
            {
                if (eventlogErrorLog == null)
                {
                    // Entries go to the "SAS MOM" event log. Any failure, such as a missing log or
                    // no permission to write to it, is silently ignored.
                    eventlogErrorLog = new System.Diagnostics.EventLog("SAS MOM");
                }
                
                StringBuilder sbLog = new StringBuilder();
                // With request id "R1" and type "EXCEPTION", the entry starts with
                // "AL_ArtworkProducer_Component : EXCEPTION" on one line and "RequestID :- R1" on
                // the next.
                if (!string.IsNullOrEmpty(str_RequestID))
                {
                    // The header line with request id and type is written only when a request id
                    // is given. Otherwise the entry begins with the message.
                    sbLog.AppendFormat("AL_ArtworkProducer_Component : {1} \r\nRequestID :- {0} \r\n", str_RequestID, Type);
                }
                sbLog.AppendFormat("Message :- {0} \r\n", ErrorDetails);
                // The stack trace line is added only when one is given.
                if (!string.IsNullOrEmpty(StackTrace))
                {
                    sbLog.AppendFormat("Stack Trace :- {0} \r\n", StackTrace);
                }
                // The entry is written with the Error entry type.
                eventlogErrorLog.WriteEntry(sbLog.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
            catch { }           
        }
        #endregion

        #region GET STATUS AND TEXTELEMENTS AND GRAPHICELEMENT FOR SELECTED FORMAT
        /// <summary>
        /// Checks format definition and perform some actions.
        /// </summary>
        /// <param name="FormatID"></param>
        /// <param name="FormatStatus"></param>
        /// <param name="TEList"></param>
        /// <param name="DefGrp_TECount"></param>
        /// <param name="GEList"></param>
        /// <param name="DefGrp_GECount"></param>
        /// <returns></returns>
        public string GetFormatStatusAndTEsAndGEs(string FormatID, string DefaultElementGrp, out string FormatStatus,
            out List<TextElementDetails> TEList, out int DefGrp_TECount, out List<GraphicElementDetails> GEList, out int DefGrp_GECount)
        {
            string str_Result = null;
            // All outputs are set before any work, so a failed search leaves null lists, a null
            // status and zero counts.
            TEList = null;
            GEList = null;
            FormatStatus = null;
            DefGrp_TECount = 0;
            DefGrp_GECount = 0;
            WelbezaSearch objSearch = null;
            if (objSearch == null)
            {
                objSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
            }
            string str_FormatDefination = null;

            

            // Reads the format by id and walks FORMAT_ARTWORKPAGE and ARTWORKPAGE_ELEMENTGROUP,
            // then both ELEMENTGROUP_TEXTELEMENT and ELEMENTGROUP_GRAPHICELEMENT. For each element
            // it selects the tag, the name, the display order and, for text elements, the type.
            string strInputXML = @"<SEARCH>
                                    <TARGETOBJECT>FORMAT</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>FORMATID</EXPRESSION>
                                                 <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + FormatID + @"</EXPRESSIONVALUE>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <SELECTLIST>
                                            <EXPRESSION>
	                                            <FIELDNAME>FORMATID</FIELDNAME>
	                                            <ALIAS>FORMATID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
	                                            <FIELDNAME>FORMATSTATUS</FIELDNAME>
	                                            <ALIAS>FORMATSTATUS</ALIAS>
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
			                                                <FIELDNAME>ELEMENTDISPLAYORDER</FIELDNAME>
			                                                <ALIAS>ELEMENTDISPLAYORDER</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>
			                                                <FIELDNAME>TEXTELEMENTTYPE</FIELDNAME>
			                                                <ALIAS>TEXTELEMENTTYPE</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
                                                </RELATIONSHIP>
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
                                                        <EXPRESSION>
			                                                <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>
			                                                <ALIAS>GRAPHICELEMENTNAME</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>
			                                                <FIELDNAME>ELEMENTDISPLAYORDER</FIELDNAME>
			                                                <ALIAS>ELEMENTDISPLAYORDER</ALIAS>
		                                                </EXPRESSION>                                                        
	                                                </SELECTLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                     </TARGETENTITY>
                                    <SESSIONINFO Language='" + this.Language + @"' TenantName='" + this.TenantName + 
                                            "' UserID='" + this.UserID.ToString() + @"' SessionID='" + this.SessionID.ToString() + @"'></SESSIONINFO>
                                  </SEARCH>";


            // The search object returns failure text as its result, which is passed back
            // unchanged.
            str_Result = objSearch.GetHierarchialData(strInputXML, ref str_FormatDefination);
            if (str_Result != null)
            {
                return str_Result;
            }

            XPathDocument xdoc = new XPathDocument(new StringReader(str_FormatDefination));
            XPathNavigator xpnav = xdoc.CreateNavigator();

            // Throws when the format is not found, because SelectSingleNode returns null.
            FormatStatus = xpnav.SelectSingleNode("FORMATCOLLECTION/FORMAT/FORMATSTATUS").Value;

            //Select all element groups in format.
            XPathNodeIterator xpniter_ElementGroups = xpnav.Select("//ELEMENTGROUP");

            //TE = Text Element GE = Graphic Element
            TEList = new List<TextElementDetails>();
            // The lists are created only after the format status was read.
            GEList = new List<GraphicElementDetails>();

            TextElementDetails txtElementDetails;
            GraphicElementDetails grpElementDetails;
            string ElementGroupID;
            // Groups are found at any depth, so elements from all pages of the format end up in
            // one pair of lists, each tagged with its group id.
            while (xpniter_ElementGroups.MoveNext())
            {
                // Retrieve Element Group ID here which will be used in further processing.
                ElementGroupID = xpniter_ElementGroups.Current.SelectSingleNode("ELEMENTGROUPID").Value;

                //Process Text elements in this element group.
                XPathNodeIterator xpniter_TextElements = xpniter_ElementGroups.Current.Select("ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT");
                while (xpniter_TextElements.MoveNext())
                {
                    txtElementDetails = new TextElementDetails();
                    txtElementDetails.ElementGroupID = ElementGroupID;
                    txtElementDetails.TextElementID = xpniter_TextElements.Current.SelectSingleNode("TEXTELEMENTID").Value;
                    // Each field is read with Value. A missing child node makes SelectSingleNode
                    // return null and the property access throw, and this method has no try block.
                    txtElementDetails.TextElementType = xpniter_TextElements.Current.SelectSingleNode("TEXTELEMENTTYPE").Value;

                    txtElementDetails.Order = xpniter_TextElements.Current.SelectSingleNode("ELEMENTDISPLAYORDER").Value;
                    txtElementDetails.TextElementName = xpniter_TextElements.Current.SelectSingleNode("TEXTELEMENTNAME").Value;
                    txtElementDetails.TagName = xpniter_TextElements.Current.SelectSingleNode("TEXTTAGNAME").Value;

                    TEList.Add(txtElementDetails);

                    //Verify what are the no of text elements in default element group.
                    if (ElementGroupID == DefaultElementGrp)
                    {
                        // Counted by plain string equality with DefaultElementGrp, so the count
                        // stays 0 when the default group id does not occur in the format.
                        DefGrp_TECount++;
                    }
                }

                //Process graphic elements in this element group.
                XPathNodeIterator xpniter_GraphicElements = xpniter_ElementGroups.Current.Select("ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT");
                while (xpniter_GraphicElements.MoveNext())
                {
                    grpElementDetails = new GraphicElementDetails();
                    grpElementDetails.ElementGroupID = ElementGroupID;
                    // Graphic fields are read with InnerXml and text fields with Value. For plain
                    // text content both give the same result.
                    grpElementDetails.GraphicElementID = xpniter_GraphicElements.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                    grpElementDetails.GraphicElementName = xpniter_GraphicElements.Current.SelectSingleNode("GRAPHICELEMENTNAME").InnerXml;
                    grpElementDetails.Order = xpniter_GraphicElements.Current.SelectSingleNode("ELEMENTDISPLAYORDER").InnerXml;
                    grpElementDetails.TagName = xpniter_GraphicElements.Current.SelectSingleNode("GRAPHICTAGNAME").InnerXml;

                    GEList.Add(grpElementDetails);

                    //Verify what are the no of graphic elements in default element group.
                    if (ElementGroupID == DefaultElementGrp)
                    {
                        DefGrp_GECount++;
                    }
                }
            }

            // Null on success, with the lists filled in result order.
            return null;
        }
        #endregion GET STATUS AND TEXTELEMENTS AND GRAPHICELEMENT FOR SELECTED FORMAT

        #region Handle Template File Changes
        /// <summary>
        /// Update Text and graphic element details information.
        /// </summary>
        /// <param name="OldTEList"></param>
        /// <param name="xpNav_NewTextElements"></param>
        /// <param name="str_ElementGroupID"></param>
        /// <param name="DefGrp_TECount"></param>
        /// <param name="FormatID"></param>
        /// <returns></returns>
        public string HandleTemplateFileChanges_TextElement(List<TextElementDetails> OldTEList, XPathNavigator xpNav_NewTextElements, string str_ElementGroupID,
                                                       int DefGrp_TECount, string FormatID, string FormatType)
        {
            // Works in three passes. First, each old element is matched against the new template's
            // text tags: an unmatched element is deleted with its set memberships and the elements
            // after it are queued for a lower order, while a matched element gets its type updated
            // when it changed. Then template tags not among the old tags are added to
            // str_ElementGroupID, together with that group's reorder entries, in one element group
            // update. Last, reorder entries of other groups are sent, one update per group.
            // OldTEList is changed in place, and DefGrp_TECount, passed by value, changes only
            // inside this call.
            TextElementEngine objTextElement = null;
            ElementGroupEngine objElementGroup = null;
            string str_Result = null;

            // One name per old element: the template's spelling for kept elements and the stored
            // spelling for deleted ones.
            List<string> TagNameList_New = new List<string>();
            // Elements whose display order drops because an element above them in the same group
            // was deleted, each with its new order.
            List<TextElementDetails> TE_ReOrderList = new List<TextElementDetails>();
            // Ids of deleted elements, so no order update is sent for them.
            List<string> DeletedTextElementList = new List<string>();
            // Positions to remove after a loop: first in OldTEList, then reused for
            // TE_ReOrderList.
            List<int> IndexList_Remove = new List<int>();

            for (int prevCount = 0; prevCount < OldTEList.Count; prevCount++)
            {
                TextElementDetails TD = OldTEList[prevCount];
                string str_TagName = TD.TagName;

                /* Get tag by removing $AL_ML_, $AL_SL_ from tagname
                 * Done since in DTP template tag is without marker texts, while in
                        case of Word it is with marker texts.
                 */
                string tagname = null;
                XPathNavigator xpNav_Node = null;
                // FormatType is upper-cased before comparing, so any case of "INDESIGN" takes the
                // full-name match in the else branch. A null FormatType throws.
                if (FormatType.ToUpper() != "INDESIGN")
                {
                    // Non-InDesign tags carry a 7-character marker prefix, and "$AL_ML_" and
                    // "$AL_SL_" are both 7 long. The bare name is then matched against either
                    // marker or against the stored tag as it stands. Substring(7) throws when the
                    // stored tag is shorter than 7 characters.
                    tagname = str_TagName.Substring(7);
                    // Both sides are upper-cased through translate, so a template tag differing
                    // only in case still matches the stored element.
                    xpNav_Node = xpNav_NewTextElements.SelectSingleNode("TAGLIST/TEXTTAGLIST/TEXTELEMENT [translate(TAGNAME/text(), 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = '$AL_ML_" + tagname.ToUpper() + "' or translate(TAGNAME/text(), 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = '$AL_SL_" + tagname.ToUpper() + "'"
                                                                    + "or translate(TAGNAME/text(), 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = '" + str_TagName.ToUpper() + "']");
                }
                else
                {
                    tagname = str_TagName;
                    // InDesign tags are stored without a marker prefix, so only a case-insensitive
                    // match on the full tag name is tried.
                    xpNav_Node = xpNav_NewTextElements.SelectSingleNode("TAGLIST/TEXTTAGLIST/TEXTELEMENT [translate(TAGNAME/text(), 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = '" + str_TagName.ToUpper() + "']");
                }
                // No tag in the new template matches, so the element is removed together with its
                // set memberships, and the orders after it are closed up.
                if (xpNav_Node == null)
                {
                        // The engine is created on the first deletion only and reused for later
                        // ones.
                        if (objTextElement == null)
                        {
                            objTextElement = new TextElementEngine(this.UserID, this.Language, this.TenantName);
                        }

                        //First remove its associations with set elements.
                        str_Result = CheckAssociatedSetElements(TD.TextElementID, "TEXTELEMENTID", "SETELEMENT_TEXTELEMENT");
                        // A failure in removing set memberships ends the method before the element
                        // itself is deleted.
                        if (str_Result != null)
                        {
                            return str_Result;
                        }

                        // The variant without reordering is used because the new orders are
                        // computed here in TE_ReOrderList and written in bulk further down.
                        str_Result = objTextElement.DeleteTextElementWOReOrdering(ulong.Parse(TD.TextElementID));
                        // A deletion failure returns at once. Elements deleted earlier in the loop
                        // stay deleted, and their queued reorders are not sent.
                        if (str_Result != null)
                        {
                            return str_Result;
                        }

                        DeletedTextElementList.Add(TD.TextElementID);

                        bool Exist = false;
                        // Every element in the same group that sits after the deleted one moves up
                        // by one. For example, deleting order 2 in a group with orders 1 to 4
                        // gives 3 becoming 2 and 4 becoming 3.
                        for (int count_Order = 0; count_Order < OldTEList.Count; count_Order++)
                        {
                            // Orders are compared as integers, so "10" counts as after "9". A
                            // non-numeric order makes int.Parse throw.
                            if (OldTEList[count_Order].ElementGroupID == TD.ElementGroupID
                                && int.Parse(OldTEList[count_Order].Order) > int.Parse(TD.Order))
                            {
                                // Search whether this text element has been included in list.
                                int Temp_Remove_Index = -1;
                                for (int count_TEList = 0; count_TEList < TE_ReOrderList.Count; count_TEList++)
                                {
                                    TextElementDetails TEDInner = TE_ReOrderList[count_TEList];

                                    // An element already queued by an earlier deletion in the same
                                    // pass is decremented again rather than added twice. After two
                                    // deletions above it, an element at order 5 ends at 3.
                                    if (TEDInner.TextElementID == OldTEList[count_Order].TextElementID)
                                    {
                                        // The queued entry is lowered once more and written back
                                        // at the same index. The write-back keeps the change even
                                        // if TextElementDetails is a value type.
                                        TEDInner.Order = (int.Parse(TEDInner.Order) - 1).ToString();
                                        Exist = true;
                                        TE_ReOrderList.RemoveAt(count_TEList);
                                        TE_ReOrderList.Insert(count_TEList, TEDInner);
                                    }

                                    // The element being deleted may itself have been queued for
                                    // reordering by an earlier deletion. Its entry is dropped so
                                    // no update is sent for a deleted element.
                                    if (TEDInner.TextElementID == TD.TextElementID)
                                    {
                                        Temp_Remove_Index = count_TEList;
                                    }
                                }

                                if (Temp_Remove_Index != -1)
                                {
                                    TE_ReOrderList.RemoveAt(Temp_Remove_Index);
                                }

                                // The first time this element is affected, it is queued with its
                                // stored order minus one.
                                if (!Exist)
                                {
                                    TextElementDetails inte_TD = new TextElementDetails();
                                    inte_TD.TextElementID = OldTEList[count_Order].TextElementID;
                                    inte_TD.ElementGroupID = OldTEList[count_Order].ElementGroupID;
                                    inte_TD.Order = (int.Parse(OldTEList[count_Order].Order) - 1).ToString();
                                    TE_ReOrderList.Add(inte_TD);
                                }

                                // Reset for the next element of the group.
                                Exist = false;
                            }
                        }

                        if (str_ElementGroupID == TD.ElementGroupID)
                        {
                            // The default group's count drops for each deletion in it, so new
                            // elements are numbered right after the survivors.
                            DefGrp_TECount--;
                        }

                        // Indexes are removed after the loop instead of here, because removing now
                        // would shift the later entries that prevCount still has to reach.
                        IndexList_Remove.Add(prevCount);
                    }
                    else
                    {
                        // The tag name from the new template is recorded, so its case or marker
                        // form is the one left out of the new-element query below.
                        str_TagName = xpNav_Node.SelectSingleNode("TAGNAME").Value;

                        //Update the tag_ElementType
                        if (TD.TextElementType != xpNav_Node.SelectSingleNode("TEXTELEMENTTYPE").Value)
                        {
                            // Sent only when the element type changed. The stored tag name is
                            // refreshed in the same update, but a tag name change on its own is
                            // not written.
                            StringBuilder updateXML = new StringBuilder(300);
                            updateXML.AppendFormat(@"<TEXTELEMENT MODIFIED='TRUE'><TEXTELEMENTID>{0}</TEXTELEMENTID><TEXTTAGNAME>{1}</TEXTTAGNAME><TEXTELEMENTTYPE>{2}</TEXTELEMENTTYPE>",
                               TD.TextElementID, xpNav_Node.SelectSingleNode("TAGNAME").Value, xpNav_Node.SelectSingleNode("TEXTELEMENTTYPE").Value);
                            /* Incase of Multiline get previous options and insert in XML */
                            if (TD.TextElementType == "1")
                            {
                                string prevOptions = null;
                                // Reads the element's existing options so they can be sent back
                                // with the type change.
                                string str_Search = @"<SEARCH>
                                                                    <TARGETOBJECT>TEXTELEMENT</TARGETOBJECT>
                                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                                    <TARGETENTITY>
                                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                                        <FILTERLIST>
                                                                            <FILTER>
                                                                                <EXPRESSION>TEXTELEMENTID</EXPRESSION>
                                                                                 <OPERATOR>EQUALTO</OPERATOR>
                                                                                <EXPRESSIONVALUE>" + TD.TextElementID + @"</EXPRESSIONVALUE>
                                                                                <FILTERID>1</FILTERID>
                                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                            </FILTER>
                                                                        </FILTERLIST>
                                                                        <SELECTLIST>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                                                                <ALIAS>TEXTELEMENTID</ALIAS>
                                                                            </EXPRESSION>
                                                                        </SELECTLIST>
                                                                        <RELATIONSHIP NAME='TEXTELEMENT_OPTION'>
                                                                            <SELECTLIST>
                                                                                <EXPRESSION>
                                                                                    <FIELDNAME>TEXTELEMENTOPTIONID</FIELDNAME>
                                                                                    <ALIAS>TEXTELEMENTOPTIONID</ALIAS>
                                                                                </EXPRESSION>
                                                                                <EXPRESSION>
                                                                                    <FIELDNAME>OPTIONORDER</FIELDNAME>
                                                                                    <ALIAS>OPTIONORDER</ALIAS>
                                                                                </EXPRESSION>
                                                                                <EXPRESSION>
                                                                                    <FIELDNAME>OPTIONVALUE</FIELDNAME>
                                                                                    <ALIAS>OPTIONVALUE</ALIAS>
                                                                                </EXPRESSION>
                                                                                <EXPRESSION>
                                                                                    <FIELDNAME>OPTIONDISPLAYTEXT</FIELDNAME>
                                                                                    <ALIAS>OPTIONDISPLAYTEXT</ALIAS>
                                                                                </EXPRESSION>
                                                                            </SELECTLIST>
                                                                        </RELATIONSHIP>
                                                                     </TARGETENTITY>
                                                                    <SESSIONINFO Language='" + this.Language + @"' TenantName='" + this.TenantName +
                                                                         "' UserID='" + this.UserID + @"' SessionID='" + this.SessionID + @"'></SESSIONINFO>
                                                                  </SEARCH>";

                                WelbezaSearch objSearch = null;
                                if (objSearch == null)
                                {
                                    objSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                                }
                                str_Result = objSearch.GetHierarchialData(str_Search, ref prevOptions);
                                if (str_Result != null)
                                {
                                    return str_Result;
                                }
                                XPathDocument xpDoc = new XPathDocument(new StringReader(prevOptions));
                                XPathNavigator xpNav = xpDoc.CreateNavigator();
                                XPathNodeIterator xpNodeIterator = xpNav.Select("TEXTELEMENTCOLLECTION/TEXTELEMENT/TEXTELEMENT_OPTION/TEXTELEMENTOPTION");

                                // The TEXTELEMENT_OPTION wrapper is written only when options
                                // exist. Count does not move the iterator, so the loop below still
                                // sees every option.
                                if (xpNodeIterator.Count > 0)
                                {
                                    updateXML.AppendFormat(@"<TEXTELEMENT_OPTION TYPE='RELATION'>");
                                }
                                while(xpNodeIterator.MoveNext())
                                {
                                    // Each option is resent with MODIFIED='TRUE' and its own id.
                                    updateXML.AppendFormat(@"<TEXTELEMENTOPTION MODIFIED='TRUE'><TEXTELEMENTOPTIONID>{0}</TEXTELEMENTOPTIONID>", xpNodeIterator.Current.SelectSingleNode("TEXTELEMENTOPTIONID").Value);
                                    // Line breaks in option values and display texts are flattened
                                    // to spaces before being written back.
                                    updateXML.AppendFormat(@"<OPTIONVALUE>{0}</OPTIONVALUE>", xpNodeIterator.Current.SelectSingleNode("OPTIONVALUE").InnerXml.Replace("\r\n", " "));
                                    updateXML.AppendFormat(@"<OPTIONDISPLAYTEXT>{0}</OPTIONDISPLAYTEXT></TEXTELEMENTOPTION>", xpNodeIterator.Current.SelectSingleNode("OPTIONDISPLAYTEXT").InnerXml.Replace("\r\n", " "));
                                }

                                if(xpNodeIterator.Count > 0)
                                {
                                    updateXML.Append(@"</TEXTELEMENT_OPTION>");
                                }
                            }
                            updateXML.Append("</TEXTELEMENT>");
                            string strInput = updateXML.ToString();

                            if (objTextElement == null)
                            {
                                objTextElement = new TextElementEngine(this.UserID, this.Language, this.TenantName);
                            }
                            // UpdateTextElement takes the XML by reference; a failure ends the
                            // method.
                            str_Result = objTextElement.UpdateTextElement(ref strInput);
                            if (str_Result != null)
                            {
                                return str_Result;
                            }
                        }
                    }

                    // Every old tag still present is added, so the next query picks only tags that
                    // are new in the template.
                    TagNameList_New.Add(str_TagName);
            }

            //Remove deleted text element details from the list.
            for (int RemoveIterator = 0; RemoveIterator < IndexList_Remove.Count; RemoveIterator++)
            {
                // Each earlier removal shifts the later entries left by one, so the stored index
                // is reduced by the number already removed. For example, stored indexes 2 and 5
                // become RemoveAt(2) and then RemoveAt(4). This only works because
                // IndexList_Remove was filled in ascending order by the loop above.
                OldTEList.RemoveAt(IndexList_Remove[RemoveIterator] - RemoveIterator);
            }

            // Emptied and reused for positions in TE_ReOrderList.
            IndexList_Remove.Clear();

            //Insert new text elements.
            //Format Text Elements
            StringBuilder InputStrTextElements = new StringBuilder();
            StringBuilder innerXPath = new StringBuilder();

            bool Flag = false;

            // When no old tag survived, no new-element query runs at all, and only the reorder
            // entries below can produce an update.
            if (TagNameList_New.Count > 0)
            {
                // TagNameList_New got one name for every entry OldTEList had at the start, deleted
                // or kept, so it is empty only when OldTEList was empty. In that case no new tags
                // are looked for at all.
                innerXPath.Append("TAGLIST/TEXTTAGLIST/TEXTELEMENT [");
                for (int xpathIterator = 0; xpathIterator < TagNameList_New.Count; xpathIterator++)
                {
                    // Each kept tag adds a "!= ... and " test. For the tags A and B this gives
                    // "[TAGNAME/text() != 'A' and TAGNAME/text() != 'B' ]". The comparison here is
                    // case-sensitive, unlike the matching above.
                    innerXPath.AppendFormat(@"TAGNAME/text() != '{0}' and ", TagNameList_New[xpathIterator]);
                }
                // This removes the trailing "and " (4 characters) and keeps the space before it,
                // so the predicate closes cleanly.
                innerXPath = innerXPath.Remove(innerXPath.Length - 4, 4);
                innerXPath.Append("]");

                // Selects template tags absent from TagNameList_New. Kept elements are listed in
                // the template's own spelling, so the exact comparison excludes them.
                XPathNodeIterator xpNodeIter_TextElement = xpNav_NewTextElements.Select(innerXPath.ToString());

                // Flag marks that the ELEMENTGROUP wrapper opened below has content and has to be
                // closed and sent.
                if (xpNodeIter_TextElement.Count > 0)
                {
                    Flag = true;
                }

                // The wrapper is opened even when no new tags are found. It is sent only if Flag
                // is set later, or if reorder entries are added to it.
                InputStrTextElements.AppendFormat(@" <ELEMENTGROUP>
                                                <ELEMENTGROUPID>{0}</ELEMENTGROUPID>
                                                <ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>", str_ElementGroupID);
                while (xpNodeIter_TextElement.MoveNext())
                {
                    StringBuilder ItemCollectionInputStr = new StringBuilder(16);
                    // TAGNAME and TAGDISPLAYNAME must be present. DATATYPE falls back to STRING
                    // when absent.
                    string TagName = xpNodeIter_TextElement.Current.SelectSingleNode("TAGNAME").InnerXml;
                    string TagDisplayNm = xpNodeIter_TextElement.Current.SelectSingleNode("TAGDISPLAYNAME").InnerXml;
                    string dataType = null;
                    if (xpNodeIter_TextElement.Current.SelectSingleNode("DATATYPE") != null)
                    {
                        dataType = xpNodeIter_TextElement.Current.SelectSingleNode("DATATYPE").InnerXml;
                    }
                    else
                    {
                        dataType = "STRING";
                    }
                    
                    string editable = null, hidden = null;
                    // The proof tag, matched by tag name or display name without regard to case,
                    // is stored as hidden and non-editable.
                    if (string.Compare(TagName, "$AL_SL_PROOF", true) == 0 || string.Compare(TagDisplayNm, "PROOF", true) == 0)
                    {
                        editable = "0";
                        hidden = "1";
                    }
                    else
                    {
                        editable = "1";
                        hidden = "0";
                    }

                    string str_DefaultContent = null;
                    string XMLDisplayInfo = null;
                    string Elementtype = null;
                    ulong TextEleID = 0;
                    // The id is generated here so the same value serves as TEXTELEMENTID and as
                    // the TE_ field name in the display XML.
                    Welbeza.ALCommon.GenerateUniqueID(ref TextEleID);
                    // New elements are numbered after the default group's current count, which was
                    // already reduced for deleted elements. With 5 in the group and one deleted,
                    // the first new element gets order 5.
                    int orderNo = ++DefGrp_TECount;
                    // New elements start with MAXCHARSALLOWED 0 and ISMANDATORY 0 and take
                    // TEXTELEMENTTYPE from the template. The element stays open so options and the
                    // FIELDNODE can be added.
                    InputStrTextElements.AppendFormat(@" <TEXTELEMENT>
                                                    <TEXTTAGNAME>{0}</TEXTTAGNAME>
                                                    <TEXTELEMENTID>{14}</TEXTELEMENTID>
                                                    <TEXTELEMENTNAME>{1}</TEXTELEMENTNAME>
                                                    <MAXCHARSALLOWED>0</MAXCHARSALLOWED>
                                                    <EDITABLE>{11}</EDITABLE>
                                                    <ISMANDATORY>0</ISMANDATORY>
                                                    <ISHIDDEN>{10}</ISHIDDEN>
                                                    <DATATYPE>{13}</DATATYPE>
                                                    <ELEMENTDISPLAYORDER>{9}</ELEMENTDISPLAYORDER>
                                                    <CREATEDON>
                                                        <DAY>{2}</DAY>
                                                        <MONTH>{3}</MONTH>
                                                        <YEAR>{4}</YEAR>
                                                        <HOUR>{5}</HOUR>
                                                        <MINUTE>{6}</MINUTE>
                                                        <SECOND>{7}</SECOND>
                                                    </CREATEDON>
                                                    <TEXTELEMENTTYPE>{8}</TEXTELEMENTTYPE>
                                                    <FORMAT_TEXTELEMENT TYPE='RELATION'>{12}</FORMAT_TEXTELEMENT>
                                                ",
                         TagName, TagDisplayNm, System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, 
                        System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second, xpNodeIter_TextElement.Current.SelectSingleNode("TEXTELEMENTTYPE").Value,
                        orderNo, hidden, editable, FormatID, dataType, TextEleID);

                    //Add Content Options here.
                    XPathNavigator xpnav_Content = xpNodeIter_TextElement.Current.SelectSingleNode("CONTENT");
                    if (xpnav_Content != null)
                    {
                        // InnerXml keeps any markup inside the content.
                        str_DefaultContent = xpnav_Content.InnerXml;
                        if (!string.IsNullOrEmpty(str_DefaultContent))
                        {
                            InputStrTextElements.Append(@"<TEXTELEMENT_OPTION TYPE='RELATION'><TEXTELEMENTOPTION>");
                            // Template content becomes the single default option (order 1). The
                            // same value is used as the stored option and as the display item.
                            InputStrTextElements.AppendFormat(@"<OPTIONORDER>1</OPTIONORDER><ISDEFAULTOPTION>1</ISDEFAULTOPTION><OPTIONVALUE>{0}</OPTIONVALUE><OPTIONDISPLAYTEXT>{1}</OPTIONDISPLAYTEXT>",
                                        str_DefaultContent, str_DefaultContent);
                            InputStrTextElements.Append(@"</TEXTELEMENTOPTION></TEXTELEMENT_OPTION>");
                            // The same content also builds the one-item ItemCollection that
                            // PrepareFieldXML offers as the field's choices.
                            ItemCollectionInputStr.AppendFormat(@"<ItemCollection>
                                                                  <Item><Value>{0}</Value><DisplayValue>{1}</DisplayValue></Item>
                                                             </ItemCollection>", str_DefaultContent, str_DefaultContent);
                        }
                    }

                    // This mapping of "1" to multiline matches the stored type check used for
                    // reading options above.
                    if (xpNodeIter_TextElement.Current.SelectSingleNode("TEXTELEMENTTYPE").Value == "1")
                    {
                        Elementtype = "MULTILINE";
                    }
                    else
                    {
                        Elementtype = "SINGLELINE";
                    }
                    if (editable == "1")
                    {
                        // The editable flag chooses the UI type in PrepareFieldXML: non-editable
                        // fields become radio buttons built from the item collection.
                        XMLDisplayInfo = PrepareFieldXML(TextEleID.ToString(), FormatType, Elementtype, orderNo.ToString(), TagDisplayNm, dataType, true, 
                            ItemCollectionInputStr.ToString(), null, null);
                    }
                    else
                    {
                        XMLDisplayInfo = PrepareFieldXML(TextEleID.ToString(), FormatType, Elementtype, orderNo.ToString(), TagDisplayNm, dataType, false,
                            ItemCollectionInputStr.ToString(), null, null);
                    }

                    // PrepareFieldXML always returns at least a Field element, so every new
                    // element gets a FIELDNODE.
                    if (!string.IsNullOrEmpty(XMLDisplayInfo))
                    {
                        InputStrTextElements.AppendFormat(@"<FIELDNODE>{0}</FIELDNODE>", XMLDisplayInfo);
                    }
                    
                    InputStrTextElements.Append(@"</TEXTELEMENT>");
                }
            }

            // This group's entries are added to the same block, so new elements and reorders go
            // out in one update.
            foreach (TextElementDetails xpNavIter in TE_ReOrderList)
            {
                // Only reorder entries for the current element group go into this combined update.
                // Entries for other groups are sent per group further down.
                if (xpNavIter.ElementGroupID == str_ElementGroupID && !DeletedTextElementList.Contains(xpNavIter.TextElementID))
                {
                    // The wrapper is opened here only when the new-element block above did not
                    // already open it.
                    if (InputStrTextElements.Length == 0)
                    {
                        InputStrTextElements.AppendFormat(@" <ELEMENTGROUP>
                                                <ELEMENTGROUPID>{0}</ELEMENTGROUPID>
                                                <ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>", str_ElementGroupID);

                    }

                    // For an element moving from order 4 to 3, this writes ELEMENTDISPLAYORDER 3
                    // with the current time as MODIFIEDON.
                    InputStrTextElements.AppendFormat(@" <TEXTELEMENT MODIFIED='TRUE'>
                                                <TEXTELEMENTID>{0}</TEXTELEMENTID>
                                                <ELEMENTDISPLAYORDER>{1}</ELEMENTDISPLAYORDER>
                                                <MODIFIEDON>
                                                    <DAY>{2}</DAY>
                                                    <MONTH>{3}</MONTH>
                                                    <YEAR>{4}</YEAR>
                                                    <HOUR>{5}</HOUR>
                                                    <MINUTE>{6}</MINUTE>
                                                    <SECOND>{7}</SECOND>
                                                </MODIFIEDON>
                                            </TEXTELEMENT>",
                       xpNavIter.TextElementID, xpNavIter.Order, System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    // Remove from the list.
                    IndexList_Remove.Add(TE_ReOrderList.IndexOf(xpNavIter));
                    // Set so the block is sent even when no new tags were found.
                    Flag = true;
                }
            }

            // Without Flag the opened wrapper is never closed and nothing is sent.
            if (Flag)
            {
                InputStrTextElements.AppendFormat(@"</ELEMENTGROUP_TEXTELEMENT></ELEMENTGROUP>");
                if (objElementGroup == null)
                {
                    objElementGroup = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                }

                string strInput = InputStrTextElements.ToString();
                // UpdateElementGroup takes the XML by reference. A failure ends the method before
                // other groups' reorders are sent.
                str_Result = objElementGroup.UpdateElementGroup(ref strInput);
                if (str_Result != null)
                {
                    return str_Result;
                }

            }

            //Remove deleted text element details from the list.
            for (int RemoveIterator = 0; RemoveIterator < IndexList_Remove.Count; RemoveIterator++)
            {
                // The indexes come from IndexOf while walking TE_ReOrderList in order, so they
                // ascend. Subtracting RemoveIterator makes up for the entries already removed
                // ahead of each one.
                TE_ReOrderList.RemoveAt(IndexList_Remove[RemoveIterator] - RemoveIterator);
            }

            //Order by element group. Set empty elements in order in which they are stored.
            if (TE_ReOrderList.Count > 0)
            {
                // Sorting by group id keeps each group's entries together, so the loop below can
                // send one update per group.
                TE_ReOrderList.Sort(TextElement_SortByElementGroup);
                // Group of the block being built; null until the first entry.
                string ElementGrp = null;
                StringBuilder XML = new StringBuilder(150);

                foreach (TextElementDetails TEDNew in TE_ReOrderList)
                {
                    if (!DeletedTextElementList.Contains(TEDNew.TextElementID))
                    {
                        string temp = TEDNew.ElementGroupID;

                        // When the group changes, the previous group's block is closed and sent
                        // before the next one is opened.
                        if (temp != ElementGrp)
                        {
                            if (ElementGrp != null)
                            {
                                string strInput = null;
                                if (objElementGroup == null)
                                {
                                    objElementGroup = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                                }

                                XML.Append(@"</ELEMENTGROUP_TEXTELEMENT></ELEMENTGROUP>");
                                strInput = XML.ToString();
                                // The result of this update is not checked here. A later
                                // assignment to str_Result can overwrite it.
                                str_Result = objElementGroup.UpdateElementGroup(ref strInput);
                                XML.Remove(0, XML.Length);
                            }

                            XML.AppendFormat(@"<ELEMENTGROUP>
                                                        <ELEMENTGROUPID>{0}</ELEMENTGROUPID>
                                                        <ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>", TEDNew.ElementGroupID);
                        }

                        XML.AppendFormat(@"   <TEXTELEMENT MODIFIED='TRUE'>
                                                        <TEXTELEMENTID>{0}</TEXTELEMENTID>
                                                        <ELEMENTDISPLAYORDER>{1}</ELEMENTDISPLAYORDER>
                                                        <MODIFIEDON>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>{5}</HOUR>
                                                            <MINUTE>{6}</MINUTE>
                                                            <SECOND>{7}</SECOND>
                                                        </MODIFIEDON>
                                                    </TEXTELEMENT>",
                                    TEDNew.TextElementID, TEDNew.Order, System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year,
                                    System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                        ElementGrp = temp;
                    }
                }

                // The last group's block is closed and sent after the loop.
                if (XML.Length > 0)
                {
                    string strInput = null;
                    if (objElementGroup == null)
                    {
                        objElementGroup = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                    }

                    XML.Append(@"</ELEMENTGROUP_TEXTELEMENT></ELEMENTGROUP>");
                    strInput = XML.ToString();
                    str_Result = objElementGroup.UpdateElementGroup(ref strInput);
                    if (str_Result != null)
                    {
                        return str_Result;
                    }
                    XML.Remove(0, XML.Length);
                }
            }
            // This returns null or the last update's result. Errors from the earlier per-group
            // updates are returned only when nothing later overwrote them.
            return str_Result;
        }

        /// <summary>
        /// Update Text and graphic element details information.
        /// </summary>
        /// <param name="OldGEList"></param>
        /// <param name="xpNav_NewTextElements"></param>
        /// <param name="str_ElementGroupID"></param>
        /// <param name="DefGrp_GECount"></param>
        /// <param name="FormatID"></param>
        /// <returns></returns>
        public string HandleTemplateFileChanges_GraphicElement(List<GraphicElementDetails> OldGEList, XPathNavigator xpNav_NewTextElements, string str_ElementGroupID,
                                                        int DefGrp_GECount, string FormatID)
        {
            // Follows the same three passes as the text element method, with these differences:
            // tags match only by full name, ignoring case; matched elements are not updated; and
            // deletion uses DeleteGraphicElement. OldGEList is changed in place, and
            // DefGrp_GECount changes only within this call.
            GraphicElementEngine objGraphicElement = null;
            ElementGroupEngine objElementGroup = null;
            string str_Result = null;
            List<string> TagNameList_New = new List<string>();
            List<GraphicElementDetails> GE_ReOrderList = new List<GraphicElementDetails>();
            List<string> DeletedGraphicElementList = new List<string>();
            List<int> IndexList_Remove = new List<int>();

            for (int prevCount = 0; prevCount < OldGEList.Count; prevCount++)
            {
                GraphicElementDetails GD = OldGEList[prevCount];
                string str_TagName = GD.TagName;

                // Case-insensitive match of the stored tag against the template's graphic tags;
                // SelectSingleNode takes the first match in document order.
                XPathNavigator xpNav_Node = xpNav_NewTextElements.SelectSingleNode("TAGLIST/GRAPHICTAGLIST/GRAPHICELEMENT [translate(TAGNAME/text(), 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = '" + str_TagName.ToUpper() + "']");

                if (xpNav_Node == null)
                {
                    if (objGraphicElement == null)
                    {
                        objGraphicElement = new GraphicElementEngine(this.UserID, this.Language, this.TenantName);
                    }

                        // Set memberships are removed before the element itself. A failure ends
                        // the method, and earlier deletions are kept.
                        str_Result = CheckAssociatedSetElements(GD.GraphicElementID, "GRAPHICELEMENTID", "SETELEMENT_GRAPHICELEMENT");
                        if (str_Result != null)
                        {
                            return str_Result;
                        }

                        //Perform Deletion here, since associations are not required in this scenario.
                        str_Result = objGraphicElement.DeleteGraphicElement(GD.GraphicElementID);
                        if (str_Result != null)
                        {
                            return str_Result;
                        }

                        // Recorded so no order update targets this element later.
                        DeletedGraphicElementList.Add(GD.GraphicElementID);
                        bool Exist = false;
                        for (int count_Order = 0; count_Order < OldGEList.Count; count_Order++)
                        {
                            // The same integer comparison on display order as for text elements:
                            // elements after the deleted one in its group move up by one.
                            if (OldGEList[count_Order].ElementGroupID == GD.ElementGroupID
                                && int.Parse(OldGEList[count_Order].Order) > int.Parse(GD.Order))
                            {
                                int Temp_Remove_Index = -1;
                                for (int count_TEList = 0; count_TEList < GE_ReOrderList.Count; count_TEList++)
                                {
                                    GraphicElementDetails GEDInner = GE_ReOrderList[count_TEList];

                                    // An element already in the reorder list is decremented in
                                    // place, so several deletions above it add up: order 6 with
                                    // two deletions above it becomes 4.
                                    if (GEDInner.GraphicElementID == OldGEList[count_Order].GraphicElementID)
                                    {
                                        // The updated copy is written back into the same slot, as
                                        // in the text element method.
                                        GEDInner.Order = (int.Parse(GEDInner.Order) - 1).ToString();
                                        Exist = true;
                                        GE_ReOrderList.RemoveAt(count_TEList);
                                        GE_ReOrderList.Insert(count_TEList, GEDInner);
                                    }

                                    // The deleted graphic element's own queued reorder entry is
                                    // dropped so no order update targets it.
                                    if (GEDInner.GraphicElementID == GD.GraphicElementID)
                                    {
                                        Temp_Remove_Index = count_TEList;
                                    }
                                }

                                if (Temp_Remove_Index != -1)
                                {
                                    GE_ReOrderList.RemoveAt(Temp_Remove_Index);
                                }

                                if (!Exist)
                                {
                                    GraphicElementDetails inte_GD = new GraphicElementDetails();
                                    inte_GD.GraphicElementID = OldGEList[count_Order].GraphicElementID;
                                    inte_GD.ElementGroupID = OldGEList[count_Order].ElementGroupID;
                                    inte_GD.Order = (int.Parse(OldGEList[count_Order].Order) - 1).ToString();
                                    GE_ReOrderList.Add(inte_GD);
                                }

                                Exist = false;
                            }
                        }

                        if (str_ElementGroupID == GD.ElementGroupID)
                        {
                            // The count is kept in step with deletions in the given group, so new
                            // graphic elements get the next free orders.
                            DefGrp_GECount--;
                        }

                        // Removed after the loop so prevCount keeps pointing at the right entries.
                        IndexList_Remove.Add(prevCount);
                    }

                    // Surviving and deleted tags alike are added here, so the new-element query
                    // leaves out every tag the format had before.
                    TagNameList_New.Add(str_TagName);
            }

            //Remove deleted graphic element details from the list.
            for (int RemoveIterator = 0; RemoveIterator < IndexList_Remove.Count; RemoveIterator++)
            {
                // Same shift correction as for text elements. Stored indexes ascend because
                // prevCount only grows, so index k becomes k minus the number of entries already
                // removed.
                OldGEList.RemoveAt(IndexList_Remove[RemoveIterator] - RemoveIterator);
            }

            // Emptied and reused for positions in GE_ReOrderList.
            IndexList_Remove.Clear();

            //Insert new graphic elements.
            //Format Graphic Elements
            StringBuilder InputStrGraphicElements = new StringBuilder();
            StringBuilder innerXPath = new StringBuilder();

            bool Flag = false;

            // TagNameList_New has one name per starting entry of OldGEList, so new tags are looked
            // for only when the format had graphic elements before.
            if (TagNameList_New.Count > 0)
            {
                innerXPath.Append("TAGLIST/GRAPHICTAGLIST/GRAPHICELEMENT [");
                for (int xpathIterator = 0; xpathIterator < TagNameList_New.Count; xpathIterator++)
                {
                    // Builds a case-sensitive "!=" chain over all previous tags. Only graphic tags
                    // absent from the old list are selected as new.
                    innerXPath.AppendFormat(@"TAGNAME/text() != '{0}' and ", TagNameList_New[xpathIterator]);
                }
                // This removes the trailing "and " and leaves the predicate closed by the bracket
                // appended next.
                innerXPath = innerXPath.Remove(innerXPath.Length - 4, 4);
                innerXPath.Append("]");

                XPathNodeIterator xpNodeIter_GraphicElement = xpNav_NewTextElements.Select(innerXPath.ToString());

                if (xpNodeIter_GraphicElement.Count > 0)
                {
                    Flag = true;
                }

                InputStrGraphicElements.AppendFormat(@" <ELEMENTGROUP>
                                                <ELEMENTGROUPID>{0}</ELEMENTGROUPID>
                                                <ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>", str_ElementGroupID);
                while (xpNodeIter_GraphicElement.MoveNext())
                {
                    string TagName = xpNodeIter_GraphicElement.Current.SelectSingleNode("TAGNAME").InnerXml;
                    string TagDisplayNm = xpNodeIter_GraphicElement.Current.SelectSingleNode("TAGDISPLAYNAME").InnerXml;

                    // New graphic elements take the next orders after the group's count, such as 4
                    // and 5 after 3. Unlike new text elements, no id is generated and no field
                    // display XML is attached.
                    InputStrGraphicElements.AppendFormat(@" <GRAPHICELEMENT>
                                                    <GRAPHICTAGNAME>{0}</GRAPHICTAGNAME>
                                                    <GRAPHICELEMENTNAME>{1}</GRAPHICELEMENTNAME>                                                    
                                                    <ELEMENTDISPLAYORDER>{8}</ELEMENTDISPLAYORDER>
                                                    <CREATEDON>
                                                        <DAY>{2}</DAY>
                                                        <MONTH>{3}</MONTH>
                                                        <YEAR>{4}</YEAR>
                                                        <HOUR>{5}</HOUR>
                                                        <MINUTE>{6}</MINUTE>
                                                        <SECOND>{7}</SECOND>
                                                    </CREATEDON>                                                    
                                                    <FORMAT_GRAPHICELEMENT TYPE='RELATION'>{9}</FORMAT_GRAPHICELEMENT>
                                                </GRAPHICELEMENT>",
                         TagName, TagDisplayNm, System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second,
                        ++DefGrp_GECount, FormatID);
                }
            }

            // This group's reorder entries join the same block as the new elements.
            foreach (GraphicElementDetails xpNavIter in GE_ReOrderList)
            {
                if (xpNavIter.ElementGroupID == str_ElementGroupID && !DeletedGraphicElementList.Contains(xpNavIter.GraphicElementID))
                {
                    if (InputStrGraphicElements.Length == 0)
                    {
                        InputStrGraphicElements.AppendFormat(@" <ELEMENTGROUP>
                                                <ELEMENTGROUPID>{0}</ELEMENTGROUPID>
                                                <ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>", str_ElementGroupID);
                    }

                    InputStrGraphicElements.AppendFormat(@" <GRAPHICELEMENT MODIFIED='TRUE'>
                                                <GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>
                                                <ELEMENTDISPLAYORDER>{1}</ELEMENTDISPLAYORDER>
                                                <MODIFIEDON>
                                                    <DAY>{2}</DAY>
                                                    <MONTH>{3}</MONTH>
                                                    <YEAR>{4}</YEAR>
                                                    <HOUR>{5}</HOUR>
                                                    <MINUTE>{6}</MINUTE>
                                                    <SECOND>{7}</SECOND>
                                                </MODIFIEDON>
                                            </GRAPHICELEMENT>",
                      xpNavIter.GraphicElementID, xpNavIter.Order, System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    // Remove from the list.
                    IndexList_Remove.Add(GE_ReOrderList.IndexOf(xpNavIter));
                    Flag = true;
                }
            }

            if (Flag)
            {
                // Closes and sends the block. Without Flag nothing is sent.
                InputStrGraphicElements.AppendFormat(@"</ELEMENTGROUP_GRAPHICELEMENT></ELEMENTGROUP>");
                if (objElementGroup == null)
                {
                    objElementGroup = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                }

                string strInput = InputStrGraphicElements.ToString();
                str_Result = objElementGroup.UpdateElementGroup(ref strInput);
                if (str_Result != null)
                {
                    return str_Result;
                }

            }

            //Remove deleted graphic element details from the list.
            for (int RemoveIterator = 0; RemoveIterator < IndexList_Remove.Count; RemoveIterator++)
            {
                // Indexes were gathered in list order by IndexOf, so subtracting the running
                // removal count keeps each RemoveAt on the intended entry.
                GE_ReOrderList.RemoveAt(IndexList_Remove[RemoveIterator] - RemoveIterator);
            }

            //Order by element group. Set empty elements in order in which they are stored.
            if (GE_ReOrderList.Count > 0)
            {
                // Groups entries by element group id so each group's reorder block is sent as one
                // update.
                GE_ReOrderList.Sort((GraphicElementDetails GE1, GraphicElementDetails GE2) => GE1.ElementGroupID.CompareTo(GE2.ElementGroupID));
                string ElementGrp = null;
                StringBuilder XML = new StringBuilder(150);

                foreach (GraphicElementDetails GEDNew in GE_ReOrderList)
                {
                    if (!DeletedGraphicElementList.Contains(GEDNew.GraphicElementID))
                    {
                        string temp = GEDNew.ElementGroupID;

                        // A change of group sends the previous group's block and starts a new one.
                        if (temp != ElementGrp)
                        {
                            if (ElementGrp != null)
                            {
                                string strInput = null;
                                if (objElementGroup == null)
                                {
                                    objElementGroup = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                                }

                                XML.Append(@"</ELEMENTGROUP_GRAPHICELEMENT></ELEMENTGROUP>");
                                strInput = XML.ToString();
                                // This update's result is not checked. Only the final group's
                                // update is checked below.
                                str_Result = objElementGroup.UpdateElementGroup(ref strInput);
                                XML.Remove(0, XML.Length);
                            }

                            XML.AppendFormat(@"<ELEMENTGROUP>
                                                        <ELEMENTGROUPID>{0}</ELEMENTGROUPID>
                                                        <ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>", GEDNew.ElementGroupID);
                        }

                        XML.AppendFormat(@"   <GRAPHICELEMENT MODIFIED='TRUE'>
                                                        <GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>
                                                        <ELEMENTDISPLAYORDER>{1}</ELEMENTDISPLAYORDER>
                                                        <MODIFIEDON>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>{5}</HOUR>
                                                            <MINUTE>{6}</MINUTE>
                                                            <SECOND>{7}</SECOND>
                                                        </MODIFIEDON>
                                                    </GRAPHICELEMENT>",
                                    GEDNew.GraphicElementID, GEDNew.Order, System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                        ElementGrp = temp;
                    }
                }

                if (XML.Length > 0)
                {
                    string strInput = null;
                    if (objElementGroup == null)
                    {
                        objElementGroup = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                    }

                    XML.Append(@"</ELEMENTGROUP_GRAPHICELEMENT></ELEMENTGROUP>");
                    strInput = XML.ToString();
                    str_Result = objElementGroup.UpdateElementGroup(ref strInput);
                    if (str_Result != null)
                    {
                        return str_Result;
                    }
                    XML.Remove(0, XML.Length);
                }
            }
            // Returns the last operation's result, or null when nothing failed or nothing was
            // sent.
            return str_Result;
        }

        #endregion Handle Template File Changes


        #region DISPLAY INFORMATION
        /// <summary>
        ///  Prepare field information for content editing.
        /// </summary>
        /// <param name="TextElementID"></param>
        /// <param name="FormatType"></param>
        /// <param name="ElementType"></param>
        /// <param name="Order"></param>
        /// <param name="Label"></param>
        /// <param name="DataType"></param>
        /// <param name="bEditable"></param>
        /// <param name="OptionsXML"></param>
        /// <param name="str_ValidationXMLPath"></param>
        /// <param name="Instructions"></param>
        /// <returns></returns>
        public static string PrepareFieldXML(string TextElementID, string FormatType, string ElementType, string Order,
                                            string Label, string DataType, bool bEditable, string OptionsXML, string str_ValidationXMLPath, string Instructions)
        {
            /* Called In case of DTP definition updation. Used to prepare Display XML for fields. */
            StringBuilder sb = new StringBuilder();
            // Non-editable fields are shown as radio buttons offering only the option items.
            // Editable fields get a rich text editor for HTML data and a select-or-edit control
            // otherwise.
            if (!bEditable)
            {
                // For id 77, order 3 and label "Name", the field is named TE_77 in both Name and
                // FIELDNAME and ordered 3, with the element type as TextBoxDisplayLayout.
                sb.AppendFormat(@"<Field Name='TE_{0}' Order='{1}' FIELDCONTENTTYPE='DataField' Label='{2}' UIType='RADIOBUTTON' DataType='{3}' FIELDNAME='TE_{0}' TextBoxDisplayLayout='{4}' HTMLDecoding='True' OBJECTTYPE='ENTITY' OBJECTTYPENAME='TEXTELEMENT' RELATIONSHIPNAME=''  ControlWidth='80'>",
                    TextElementID, Order, Label, DataType, ElementType);
                /* Add Options here If RadioButton. */
                if (!string.IsNullOrEmpty(OptionsXML))
                {
                    // The radio button form embeds only the inner items, while the editable form
                    // below embeds the whole ItemCollection.
                    sb.Append(Welbeza.ALCommon.GetInnerValue(ref OptionsXML, "<ItemCollection>", "</ItemCollection>"));
                }
                if (!string.IsNullOrEmpty(Instructions))
                {
                    sb.Append("<Instruction>" + Instructions + "</Instruction>");
                }
            }
            else
            {
                // HTML field type uses the rich text editor.
                string UITypeVal = null;
                // Case-insensitive, so "html" also gets the rich text editor.
                if (string.Compare(DataType, "HTML", true) == 0)
                {
                    UITypeVal = "RICHTEXTEDITOR";
                }
                else
                {
                    UITypeVal = "SELECTEDITOPTION";
                }
                // The editable form adds ControlDisplayMode='ADVANCED', which the radio button
                // form does not have.
                sb.AppendFormat(@"<Field Name='TE_{0}' Order='{1}' FIELDCONTENTTYPE='DataField' Label='{2}' UIType='{5}' DataType='{3}' FIELDNAME='TE_{0}' TextBoxDisplayLayout='{4}' HTMLDecoding='True' OBJECTTYPE='ENTITY' OBJECTTYPENAME='TEXTELEMENT' RELATIONSHIPNAME='' ControlWidth='80' ControlDisplayMode='ADVANCED'>",
                                TextElementID, Order, Label, DataType, ElementType, UITypeVal);

                if (!string.IsNullOrEmpty(OptionsXML))
                {
                    sb.Append(OptionsXML);
                }
                if (!string.IsNullOrEmpty(Instructions))
                {
                    sb.Append("<Instruction>" + Instructions + "</Instruction>");
                }
            }

            // The validation XML file is appended as it stands, inside the Field element.
            if (!string.IsNullOrEmpty(str_ValidationXMLPath) && File.Exists(str_ValidationXMLPath))
            {
                // The file's whole text is inserted as it stands. A path that does not exist is
                // skipped without error.
                sb.Append(File.ReadAllText(str_ValidationXMLPath));
            }
            sb.Append("</Field>");

            // The result is one Field element, used as the content of FIELDNODE.
            return sb.ToString();
        }

        #endregion DISPLAY INFORMATION

        #region Read FacetType Hierarchy

        public string GetAssociatedFacetTypeHierarchy(string EntityTypeName,ref string AssociatedFacetTypeRelshipXML)
        {
            ALEngineError objALEngineError = null;
            Operation objOperation = null;
            string strMethodResult=null;
            Welbeza.Framework.OMInterface objOMInterface=null;
            string strMethodInput = null;
            string strALError = null;
            OperationQueue objOperationQueue = null;

            try
            {
                // One READTYPEHIERARCHY operation with TYPENAME set to the entity type, OBJECTTYPE
                // ENTITY and HIERARCHYLEVEL FACET.
                objOperationQueue = new OperationQueue(false);
                objOperation = new Operation("RELATION", "READTYPEHIERARCHY");
                objOperation.AddParameter("TYPENAME", EntityTypeName);
                objOperation.AddParameter("OBJECTTYPE", "ENTITY");
                objOperation.AddParameter("HIERARCHYLEVEL", "FACET");
                objOperationQueue.AddOperation(objOperation);
                strMethodInput = objOperationQueue.Xml;

                objOMInterface = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Reads the facet-level type hierarchy of the entity type into the ref XML.
                // Failures come back converted to engine error XML.
                strMethodResult = objOMInterface.GetTypeData(strMethodInput, ref AssociatedFacetTypeRelshipXML);

                if (strMethodResult != null)
                {
                    strALError = ALEngineError.PrepareErrorXML(strMethodResult);
                    return strALError;
                }
            }catch(Exception exp)
            {
                // Exceptions are reported with ALEngineError rather than the ALErrorCommon that
                // the section methods use.
                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("ARTWORKPRODUCERENGINE_FAILED_TO_RETRIEVE_ASSOCIATED_FACETTYPES", this.GetType().ToString(), "GetAssociatedFacetTypes", exp, null);
                strALError = objALEngineError.ErrorCollectionXML;
                return strALError;
            }
            return null;
           
        }
        #endregion Read FacetType Hierarchy

        #region ReadAllFacetTypes
        public string ReadAllFacetTypes(ref string FacetTypeCollectionXML)
        {
            ALEngineError objALEngineError = null;
            OperationQueue objQue = null;
            Operation objOper = null;
            string objOperationQuery = null;
            Welbeza.Framework.OMInterface objOMInterface = null;
            string strMethodResult = null;
            string strALError = null;

            try
            {
                objOMInterface = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                objALEngineError = new ALEngineError();
                objQue = new OperationQueue(true);                
                // A single FACETTYPE READALL operation. The collection comes back through the ref
                // argument.
                objOper = new Operation("FACETTYPE", "READALL");
                objQue.AddOperation(objOper);
                objOperationQuery = objQue.Xml;
                // This returns the raw interface result, which is not converted to engine error
                // XML.
                strMethodResult = objOMInterface.GetTypeData(objOperationQuery, ref FacetTypeCollectionXML);
                return strMethodResult;
            }
            catch (Exception exp)
            {
                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("ARTWORKPRODUCERENGINE_FAILED_TO_RETRIEVE_FACETTYPES", this.GetType().ToString(), "ReadAllFacetTypes", exp, null);
                strALError = objALEngineError.ErrorCollectionXML;
                return strALError;
            }
            
        }
        #endregion ReadAllFacetTypes

        #region IncrementGenerationCount
        public string IncrementGenerationCount(string EntityID, EntityType Entity, bool ExecuteImmidiately,out Operation OperObj)
        {
            Welbeza.Framework.OMInterface OMObj = null;
            OperationQueue MyQueueObject = null;
            string OperResult = null;
            string Result = null;
            StringBuilder InputXml = null;
            string EntityName = null;
            string IDName = null;
            ALEngineError Error = null;
            OperObj= null;
            try
            {
            OMObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
            // Builds a GENERATIONCOUNT + 1 update for a book or format. Executes it only when
            // asked, and otherwise returns it through OperObj for the caller to queue.
            MyQueueObject=new OperationQueue(true);
            InputXml = new StringBuilder(50);

            // Only the two EntityType values are handled, each naming its element and its id
            // field.
            if (Entity == EntityType.Book)
            {
                EntityName = "BOOK";
                IDName = "BOOKID";
            }
            else if (Entity == EntityType.Format)
            {
                EntityName = "FORMAT";
                IDName = "FORMATID";
            }
            // For a format with id 12 this writes a FORMAT element with FORMATID 12 and
            // GENERATIONCOUNT set to the expression "GENERATIONCOUNT + 1", a change relative to
            // the stored value in the same way as ASSETCOUNTINSECTION elsewhere.
            InputXml.AppendFormat(@" <{0}>
                                                <{1}>{2}</{1}>
                                                <GENERATIONCOUNT>GENERATIONCOUNT + 1</GENERATIONCOUNT>
                                            </{0}>", EntityName, IDName, EntityID);

            // The operation name here is UPDATE, while the other updates in this class use
            // UPDATEDATA.
            OperObj= new Operation("ENTITY", "UPDATE");
            OperObj.AddParameter("INPUTXML",InputXml.ToString());
            // When not executed here, null is returned and the caller owns running OperObj.
            if (ExecuteImmidiately)
            {
                MyQueueObject.AddOperation(OperObj);
                OperResult = MyQueueObject.Xml;
                Result = OMObj.Execute(ref OperResult);
            }
            // Null when not executed, otherwise the Execute result.
            return Result;
            }
            catch(Exception Exp)
            {
                Error= new ALEngineError();
                Error.AppendError("ARTWORKPRODUCERENGINE_FAILED_TO_INCREMENT_GENERATIONCOUNT",this.GetType().ToString(),"IncrementGenerationCount",Exp,null);
                ReturnErrorXML = Error.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }
        #endregion IncrementGenerationCount

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Removes the element from the sets it is associated with and 
        /// reorders the remaining set elements.
        /// If the element is the only element in set delete the set.
        /// </summary>
        /// <param name="TagIDName"></param>
        /// <param name="TagID"></param>
        /// <param name="RelationShipName"></param>
        private string CheckAssociatedSetElements(string TagID, string TagIDName, string RelationShipName)
        {
            // Finds every set element that refers to the given element through the named
            // relationship, together with its order and parent set.
            StringBuilder InputXML = new StringBuilder(500);

            string Result = null;

            // Filters SETELEMENT by the given id field through the given relationship, such as
            // TEXTELEMENTID through SETELEMENT_TEXTELEMENT, and also returns each set element's
            // order and parent SETID.
            InputXML.AppendFormat(@"
                                            <SEARCH>
                                                <TARGETOBJECT>SETELEMENT</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>{0}</EXPRESSION>
                                                             <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <RELATIONSHIPNAME>{2}</RELATIONSHIPNAME>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>SETELEMENTID</FIELDNAME>
	                                                        <ALIAS>SETELEMENTID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>SETELEMENTORDER</FIELDNAME>
	                                                        <ALIAS>SETELEMENTORDER</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SET_SETELEMENT'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>SETID</FIELDNAME>
	                                                            <ALIAS>SETID</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                                <SESSIONINFO Language='{3}' TenantName='{4}' UserID='{5}' SessionID='{6}'></SESSIONINFO>
                                            </SEARCH>
            ", TagIDName, TagID, RelationShipName, this.Language, this.TenantName, this.UserID, this.SessionID);

            // Built without session arguments; the session values travel in the SESSIONINFO
            // attributes of each search.
            WelbezaSearch objSearch = new WelbezaSearch();
            string OutXml = null;
            Result = objSearch.GetHierarchialData(InputXML.ToString(), ref OutXml);
            if (Result != null)
            {
                return (Result);
            }

            XPathDocument xdoc = new XPathDocument(new StringReader(OutXml));
            XPathNavigator xpnav = xdoc.CreateNavigator();

            // Each matching set element is handled in turn: delete it, close up the orders after
            // it, and delete the set if it is now empty.
            XPathNodeIterator xpnIter = xpnav.Select("/SETELEMENTCOLLECTION/SETELEMENT");

            while (xpnIter.MoveNext())
            {
                string str_SetElementID = xpnIter.Current.SelectSingleNode("SETELEMENTID").Value;
                string str_SetElementOrder = xpnIter.Current.SelectSingleNode("SETELEMENTORDER").Value;

                // The parent set must be present. A set element without SET_SETELEMENT makes the
                // SETID lookup throw.
                XPathNavigator xpnav_Set = xpnIter.Current.SelectSingleNode("SET_SETELEMENT/SET");

                string str_SetID = xpnav_Set.SelectSingleNode("SETID").Value;

                SetElementEngine objSetEle = new SetElementEngine(this.UserID, this.Language, this.TenantName);

                // A delete failure returns at once, and set elements handled earlier stay deleted.
                Result = objSetEle.DeleteSetElements(str_SetElementID);
                if (Result != null)
                {
                    return (Result);
                }

                // The parent set is searched again after the deletion so that the remaining orders
                // and the emptiness check see current data.
                InputXML = new StringBuilder(300);
                InputXML.AppendFormat(@"
                                            <SEARCH>
                                                <TARGETOBJECT>SET</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>SETID</EXPRESSION>
                                                             <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>SETID</FIELDNAME>
	                                                        <ALIAS>SETID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SET_SETELEMENT'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>SETELEMENTID</FIELDNAME>
	                                                            <ALIAS>SETELEMENTID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>SETELEMENTORDER</FIELDNAME>
	                                                            <ALIAS>SETELEMENTORDER</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                                <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'></SESSIONINFO>
                                            </SEARCH>
                ", str_SetID, this.Language, this.TenantName, this.UserID, this.SessionID);
                OutXml = null;
                Result = objSearch.GetHierarchialData(InputXML.ToString(), ref OutXml);
                if (Result != null)
                {
                    return (Result);
                }

                xdoc = new XPathDocument(new StringReader(OutXml));
                XPathNavigator SetSearchNav = xdoc.CreateNavigator();

                // This compares the order as text in XPath, so both sides are converted to
                // numbers. It selects the elements that came after the removed one in the set.
                XPathNodeIterator SetSearchNavNodeIter = SetSearchNav.Select("/SETCOLLECTION/SET/SET_SETELEMENT/SETELEMENT [SETELEMENTORDER/text()>'" + str_SetElementOrder + "']");

                SetEngine objSet = null;
                StringBuilder sbUpdateXML = null;
                // The SET wrapper and the engine are created only when there is something to
                // renumber.
                if (SetSearchNavNodeIter.Count > 0)
                {
                    sbUpdateXML = new StringBuilder(300);
                    objSet = new SetEngine(this.UserID, this.Language, this.TenantName);
                    sbUpdateXML.AppendFormat(@"<SET><SETID>{0}</SETID><SET_SETELEMENT TYPE='RELATION'>", str_SetID);
                }
                while (SetSearchNavNodeIter.MoveNext())
                {
                    string orderCount = SetSearchNavNodeIter.Current.SelectSingleNode("SETELEMENTORDER").Value;
                    // Orders above the removed one drop by one: removing order 2 turns 3 into 2
                    // and 4 into 3.
                    int orderCountInt = int.Parse(orderCount);

                    // The id is inserted through XPathNavigator.ToString, which gives the node's
                    // text.
                    sbUpdateXML.AppendFormat(@" <SETELEMENT MODIFIED='TRUE'>
                                                    <SETELEMENTID>{0}</SETELEMENTID>
                                                    <SETELEMENTORDER>{1}</SETELEMENTORDER>
                                                </SETELEMENT>",
                                                        SetSearchNavNodeIter.Current.SelectSingleNode("SETELEMENTID"), --orderCountInt);
                }
                if (SetSearchNavNodeIter.Count > 0)
                {
                    sbUpdateXML.Append(@"</SET_SETELEMENT></SET>");

                    string str_Input = sbUpdateXML.ToString();
                    // UpdateSet takes the XML by reference; a failure ends the method.
                    Result = objSet.UpdateSet(ref str_Input);
                    if (Result != null)
                    {
                        return (Result);
                    }
                }

                // Re-reads the set as it stood after the deletion. When no elements remain, the
                // set itself is deleted.
                XPathNodeIterator xpIterAssociatedSet = SetSearchNav.Select(@"/SETCOLLECTION/SET/SET_SETELEMENT/SETELEMENT");
                // No remaining elements in the fresh result means the set is now empty.
                if (xpIterAssociatedSet.Count == 0)
                {
                    // Delete Set since it is the last element of the set.
                    objSet = new SetEngine(this.UserID, this.Language, this.TenantName);
                    // The set is deleted because its last element was just removed.
                    Result = objSet.DeleteSets(str_SetID);
                    if (Result != null)
                    {
                        return (Result);
                    }
                }
            }
            // Null when there was nothing to do or every step succeeded.
            return Result;
        }

        /// <summary>
        /// Order by text element comparer.
        /// </summary>
        /// <param name="TE1"></param>
        /// <param name="TE2"></param>
        /// <returns></returns>
        private static int TextElement_SortByElementGroup(TextElementDetails TE1, TextElementDetails TE2)
        {
            // Sorts by element group id using string ordering. Only grouping matters to the
            // callers, not numeric order.
            return (TE1.ElementGroupID.CompareTo(TE2.ElementGroupID));
        }

        #endregion
    }
}
