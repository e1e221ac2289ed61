/*
 * Creates any missing sections along a backslash-separated path, and turns the current cart into a
 * queued copy into a section. CreateSectionsOnPath searches the path and then shorter and shorter
 * prefixes until it finds an existing section. It checks the caller's create permission on that
 * section. It then builds a SECTION record for each missing prefix, top down, and queues each
 * create with its access rights on one operation queue, which a single OMInterface call runs.
 * PasteFromCart checks create permission on the target section, reads the cart through Cart, turns
 * its live items into a COPY request, and stores and dispatches that request as a catalog job.
 * Both methods report failure by appending to the shared ALEngineErrorObj and returning its error
 * collection XML, and both work through instance fields such as SearchObj, ErrorXML and the
 * operation queue rather than locals.
 */
using System;

using System.Xml;
using System.Collections.Specialized;
using System.Text;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        /// <summary>
        /// Every missing level between the nearest existing section and the end of the path is
        /// created. For example, with A\B\C\D where only A\B exists, both A\B\C and A\B\C\D are
        /// made. SectionID ends as the ID of the deepest section, whether found or new.
        /// OnMediaServer comes from the vault of the last section the search found. Null is
        /// returned only when the full path already exists.
        /// </summary>
        public string CreateSectionsOnPath(string SectionPath, out ulong SectionID, out bool OnMediaServer)
        {
            //NOTE:
            //"SectionPath" contains the FULL path of section we are trying to create
            //= path of inner most section + "\" + name of section that needs to be created
            //EXAMPLE:
            //"SectionPath" = SecurityTest\Sectiontest1\Sectiontest2\Sectiontest3\Sectiontest3A
            //In the above example,only "Sectiontest3A" section will be created 

            string tmpXML = null;
            // Holds the error collection XML handed back on each failure path.
            string ErrorReturn = null;
            string tmpSectionPath = null;

            XmlNode SectionIDNode = null;
            XmlNode SectionPathNode = null;
            XmlDocument SectionXMLDoc = null;
            XmlNode SectionNode = null;
            XmlNode SectionNameNode = null;
            // Each prefix the search did not find, deepest first, so the creation loop walks it
            // backwards to create parents before children.
            StringCollection ParentSectionPathList = null;

            XmlNode MarkedAsDeletedNode = null;
            XmlNode IsRootSectionNode = null;

            //ParentIDColumn for SubSection
            XmlNode ParentIDNode = null;

            // Policy ID of the nearest existing section; every new section gets it through
            // SetAccessRights.
            string SectionSecurityPolicyID = null;
            XmlNode SectionSecurityPolicyNode = null;

            //Vault objects
            string SystemVaultID = null;
            XmlNode VaultNode = null;
            XmlNode IsSystemVaultNode = null;

            // Vault type of the found section, mapped later to the ISSYSTEMVAULT value of every
            // new section.
            string VaultType = null;

            // Starts as the existing section's ID, then takes each new section's ID in turn, so
            // each new level points at the one created just before it.
            string ParentSectionID = null;

            //Owner Objects
            XmlNode OwnerNode = null;
            XmlNode SectionOwnerIDNode = null;

            // A single backslash, used only by the trimming step below.
            string[] Separators = { @"\" };

            // Both asset counters of a new section start at zero.
            XmlNode AssetCountInPathNode = null;
            XmlNode AssetCountInSectionNode = null;


            // Any exception below lands in the catch, which clears the out values and returns the
            // error collection. This includes reading InnerText of a node that is not there, and
            // Trim on a null path.
            try
            {
                // QMQueueObj, strdict_AdditionalInfo, SearchObj and ErrorXML are instance fields
                // reset on each call. The queue gathers every create and access-rights operation
                // so they run together at the end.
                QMQueueObj = new OperationQueue(true);
                SectionXMLDoc = new XmlDocument();
                ParentSectionPathList = new StringCollection();
                strdict_AdditionalInfo = new StringDictionary();
                // Out parameters are given values first, so every early return below leaves them
                // assigned.
                SectionID = 0;
                OnMediaServer = false;

                // Only the outer ends are trimmed here; spaces around inner separators are handled
                // by the branch below.
                SectionPath = SectionPath.Trim();

                //Remove trailing spaces from path before " \" and "\ "
                if (SectionPath.Contains(" \\") || SectionPath.Contains("\\ "))
                {
                    // Example: A \ B\C splits into "A ", " B" and "C", and each part is trimmed
                    // and rejoined as A\B\C. RemoveEmptyEntries also drops empty parts, so doubled
                    // backslashes collapse, but only when this branch runs.
                    StringCollection SectionPathStringCollection = new StringCollection();
                    StringBuilder TrimmedSectionPath = new StringBuilder();

                    SectionPathStringCollection.AddRange(SectionPath.Split(Separators, StringSplitOptions.RemoveEmptyEntries));

                    for (int j = 0; j < SectionPathStringCollection.Count; j++)
                    {
                        // The first part is written without a leading separator, so the result
                        // never starts with a backslash.
                        if (j == 0)
                        {
                            TrimmedSectionPath.AppendFormat("{0}", SectionPathStringCollection[j].Trim());
                        }
                        else
                        {
                            TrimmedSectionPath.AppendFormat(@"\{0}", SectionPathStringCollection[j].Trim());
                        }
                    }
                    SectionPath = TrimmedSectionPath.ToString();
                }

                // The working prefix starts as the full path and loses its last segment after each
                // search that finds nothing.
                tmpSectionPath = SectionPath;

                // Each pass ends in one of three ways: it breaks on an existing section, it
                // returns an error, or it shortens the prefix by one segment.
                while (tmpSectionPath.Length > 0)
                {
                    //SEARCH FOR SECTION
                    //--------------------
                    SearchObj = new SearchHelper(UserID, Language, TenantName);

                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    // Only one row is returned, sorted by SECTIONID ascending, so if several
                    // sections shared a path the lowest ID would be used.
                    SearchObj.MaxResultSize = 1;
                    // Authorization is off for this search; the create permission is checked
                    // explicitly below through IsAccessAllowed.
                    SearchObj.AuthorizationRequired = false;

                    SearchObj.Init("SECTION", "ENTITY");
                    // Exact match on PATH, so the comparison depends on the path as trimmed above.
                    SearchObj.AddFilter("PATH", "EQUALTO", tmpSectionPath.ToString(), false, "SECTION");
                    SearchObj.AddFields("SECTIONID", "SECTION");
                    SearchObj.AddFields("PATH", "SECTION");
                    SearchObj.AddFields("NAME", "SECTION");
                    SearchObj.AddFields("MARKEDASDELETED", "SECTION");

                    SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false);

                    // Related policy, vault and owner fields come back nested and are read below
                    // as SECTION_SECURITYPOLICY/SECURITYPOLICY, SECTION_VAULT/VAULT and
                    // SECTION_OWNER/USER.
                    SearchObj.AddFields("SECURITYPOLICYID", "SECTION.SECTION_SECURITYPOLICY");
                    SearchObj.AddFields("POLICYDETAILS", "SECTION.SECTION_SECURITYPOLICY");
                    SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                    SearchObj.AddFields("VAULTTYPE", "SECTION.SECTION_VAULT");

                    SearchObj.AddFields("ONMEDIASERVER", "SECTION.SECTION_VAULT");

                    SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

                    tmpXML = null;
                    // DoSearch fills tmpXML and returns error XML, or null on success. ErrorXML is
                    // a field, and the catch also passes its last value on.
                    ErrorXML = SearchObj.DoSearch(ref tmpXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED",
                                                        this.GetType().ToString(),
                                                        "CreateSectionsOnPath",
                                                        null,
                                                        ErrorXML);
                        ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;

                        return ErrorReturn;
                    }
                    else
                    {
                        // A fresh document is loaded on each pass. The last one loaded also owns
                        // the nodes created after the loop.
                        SectionXMLDoc = new XmlDocument();
                        SectionXMLDoc.LoadXml(tmpXML);
                        // No SECTION element means this prefix does not exist yet; control falls
                        // through to record it and shorten it.
                        SectionNode = SectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                        if (SectionNode != null)
                        {
                            //assuming that search DW returns only 'SECTION' element
                            VaultType = SectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTTYPE").InnerText;
                            // Convert.ToBoolean accepts only true or false text, in any case. Any
                            // other value, or a missing node, throws and ends in the catch.
                            OnMediaServer = System.Convert.ToBoolean(SectionNode.SelectSingleNode("SECTION_VAULT/VAULT/ONMEDIASERVER").InnerText);
                            MarkedAsDeletedNode = SectionNode.SelectSingleNode("MARKEDASDELETED");
                            // A deleted section stops the whole call, whether it is the full path
                            // or an ancestor, and its name and path go into the error's details.
                            if (MarkedAsDeletedNode != null && MarkedAsDeletedNode.InnerText == "1")
                            {
                                // This builds the extra information node that AppendError reads
                                // through CommonFunctionsObj.ExtraInformationNode just below, so
                                // it must run first.
                                CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText, "Section is marked as deleted");

                                // The dictionary is a shared field, so it is cleared before this
                                // error's name and path are added.
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                                strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMARKEDASDELETED",
                                                              this.GetType().ToString(),
                                                              "CreateSectionsOnPath",
                                                              CommonFunctionsObj.ExtraInformationNode,
                                                              strdict_AdditionalInfo,
                                                              null,
                                                              null);

                                ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;

                                return ErrorReturn;
                            }

                            //Check if current Section is the one being created
                            //(It should not be there to be created)
                            //-----------------------------------------------------
                            if (SectionPath == tmpSectionPath)
                            {
                                //Full Section path exists
                                //Just return Section ID of the section which actually contains XmlAsset
                                SectionID = Convert.ToUInt64(SectionNode.SelectSingleNode("SECTIONID").InnerText);

                                // This return skips the permission checks and leaves the queue
                                // unexecuted, so nothing is created. OnMediaServer still reflects
                                // this section's vault.
                                return null;
                            }

                            //Section Security Policy
                            SectionSecurityPolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                            //Owner of section
                            SectionOwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                            // Permission is judged on the nearest existing section. Its owner ID
                            // and policy details decide whether the caller holds
                            // DW_CREATE_PERMISSION under it. A missing owner and a missing policy
                            // each return their own error.
                            if (SectionOwnerIDNode != null)
                            {
                                if (SectionSecurityPolicyNode != null)
                                {
                                    if (!IsAccessAllowed(SectionOwnerIDNode.InnerText, SectionSecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                                    {
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED",
                                                                        this.GetType().ToString(),
                                                                        "CreateSectionsOnPath",
                                                                        null,
                                                                        null);
                                        ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                                        return ErrorReturn;
                                    }
                                }
                                else
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONSECURITYPOLICYDOESNOTEXISTS",
                                                                    this.GetType().ToString(),
                                                                    "CreateSectionsOnPath",
                                                                    null,
                                                                    null);
                                    ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                                    return ErrorReturn;
                                }
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERDOESNOTEXISTS",
                                                                this.GetType().ToString(),
                                                                "CreateSectionsOnPath",
                                                                null,
                                                                null);
                                ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                                return ErrorReturn;
                            }

                            // The policy node cannot be null here, because every null case above
                            // has already returned.
                            SectionSecurityPolicyID = SectionSecurityPolicyNode.SelectSingleNode("SECURITYPOLICYID").InnerText;
                            // A vault on the existing section is required; every new section is
                            // placed in that same vault.
                            if (SectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID") != null)
                            {
                                SystemVaultID = SectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONVAULTDOESNOTEXISTS",
                                                                this.GetType().ToString(),
                                                                "CreateSectionsOnPath",
                                                                null,
                                                                null);
                                ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                                return ErrorReturn;
                            }

                            // The existing section's ID becomes the parent of the first new
                            // section. Breaking here leaves every missing prefix in
                            // ParentSectionPathList.
                            ParentSectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                            break;
                        }

                        // Reached only when the prefix was not found; it is recorded before being
                        // shortened.
                        ParentSectionPathList.Add(tmpSectionPath);

                        if (tmpSectionPath.Contains(@"\"))
                        {
                            // Cuts from the last backslash to the end, for example A\B\C becomes
                            // A\B.
                            tmpSectionPath = tmpSectionPath.Remove(tmpSectionPath.LastIndexOf('\\'), tmpSectionPath.Length - tmpSectionPath.LastIndexOf('\\'));
                        }
                        else
                        {
                            // A one-segment prefix that does not exist ends the search here. So
                            // creation needs some existing prefix of the path; a path with none
                            // returns DAMENGINE_SECTION_VAULTDOESNOTEXISTS.
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_VAULTDOESNOTEXISTS",
                                                                  this.GetType().ToString(),
                                                                  "CreateSectionsOnPath",
                                                                  null,
                                                                  null);

                            ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorReturn;
                        }
                    }

                }//while(SectionPath(full path) not found


                //create node for Section
                SectionNode = SectionXMLDoc.CreateElement("SECTION");

                //create node for SectionID
                SectionIDNode = SectionXMLDoc.CreateElement("SECTIONID");
                // One SECTION template, owned by SectionXMLDoc but never attached to it, is
                // refilled and serialized once for each new section.
                SectionNode.AppendChild(SectionIDNode);

                //create node for Name
                SectionNameNode = SectionXMLDoc.CreateElement("NAME");
                SectionNode.AppendChild(SectionNameNode);

                //create node for MarkedAsDeleted
                MarkedAsDeletedNode = SectionXMLDoc.CreateElement("MARKEDASDELETED");
                // New sections start not deleted and not root.
                MarkedAsDeletedNode.InnerText = "0";
                SectionNode.AppendChild(MarkedAsDeletedNode);

                //create node for IsRootSection
                IsRootSectionNode = SectionXMLDoc.CreateElement("ISROOTSECTION");

                IsRootSectionNode.InnerText = "0";
                SectionNode.AppendChild(IsRootSectionNode);

                //create node for Path
                SectionPathNode = SectionXMLDoc.CreateElement("PATH");
                SectionNode.AppendChild(SectionPathNode);

                //create node for IsSystemVault
                IsSystemVaultNode = SectionXMLDoc.CreateElement("ISSYSTEMVAULT");
                // Derived from the vault type read from the existing section, so every new section
                // gets the same value.
                IsSystemVaultNode.InnerText = CommonFunctionsObj.GetVaultTypeEnum(VaultType);
                SectionNode.AppendChild(IsSystemVaultNode);

                AssetCountInPathNode = SectionXMLDoc.CreateElement("ASSETCOUNTINPATH");
                // New sections start with no assets in the path or in the section.
                AssetCountInPathNode.InnerText = "0";
                SectionNode.AppendChild(AssetCountInPathNode);

                AssetCountInSectionNode = SectionXMLDoc.CreateElement("ASSETCOUNTINSECTION");
                AssetCountInSectionNode.InnerText = "0";
                SectionNode.AppendChild(AssetCountInSectionNode);


                //Create node for owner
                //---------------------------
                OwnerNode = SectionXMLDoc.CreateElement("SECTION_OWNER");
                ((XmlElement)OwnerNode).SetAttribute("TYPE", "RELATION");
                // The calling user, not the existing section's owner, becomes owner of every new
                // section.
                OwnerNode.InnerText = UserID.ToString();
                SectionNode.AppendChild(OwnerNode);

                //Create node for "VAULT"
                //-------------------------------
                VaultNode = SectionXMLDoc.CreateElement("SECTION_VAULT");
                ((XmlElement)VaultNode).SetAttribute("TYPE", "RELATION");
                // Every new section is tied to the vault ID taken from the existing section.
                VaultNode.InnerText = SystemVaultID;
                SectionNode.AppendChild(VaultNode);

                //create node for ParentID
                //--------------------------------
                ParentIDNode = SectionXMLDoc.CreateElement("SECTION_SUBSECTION");
                ((XmlElement)ParentIDNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)ParentIDNode).SetAttribute("PARENTID", "TRUE");
                // The text of this relation is set to the current parent's ID on each pass below.
                SectionNode.AppendChild(ParentIDNode);

                if (ParentSectionPathList.Count > 0)
                {
                    // Read from the end so parents exist before their children. With the list
                    // [A\B\C\D, A\B\C] and A\B found with ID 7, the first pass makes A\B\C with
                    // parent 7 and a new ID, say 20; the second makes A\B\C\D with parent 20.
                    for (int i = ParentSectionPathList.Count - 1; i >= 0; i--)
                    {
                        // UniqueID.Read fills SectionID with a new ID. The one assigned on the
                        // last pass, the full path, is what the caller gets back.
                        Welbeza.UniqueID.Read(ref SectionID);
                        SectionIDNode.InnerText = SectionID.ToString();
                        ParentIDNode.InnerText = ParentSectionID;

                        // The list entry is both the stored path and the source of the name below.
                        SectionPathNode.InnerText = ParentSectionPathList[i];

                        if (ParentSectionPathList[i].Contains(@"\"))
                        {
                            // The name is the text after the last backslash, for example A\B\C
                            // gives C.
                            SectionNameNode.InnerText = ParentSectionPathList[i].Remove(0, ParentSectionPathList[i].LastIndexOf(@"\") + 1);
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_INVALIDSECTIONPATH",
                                                                           this.GetType().ToString(),
                                                                           "CreateSectionsOnPath",
                                                                           null,
                                                                           null);

                            ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorReturn;
                        }

                        // Set after this section's fields are filled, so it only affects the next
                        // pass.
                        ParentSectionID = SectionID.ToString();
                        OperObj = new Operation("ENTITY", "CREATEDATA");
                        // OuterXml is taken now as a snapshot, so later passes that overwrite the
                        // same template nodes do not change operations already queued.
                        OperObj.AddParameter("INPUTXML", SectionNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                        // SetAccessRights adds its operations to the same queue by reference,
                        // applying the inherited policy at section level to the new ID. A non-null
                        // result stops before the queue runs.
                        ErrorXML = SetAccessRights(SectionID, UserID.ToString(), Convert.ToUInt64(SectionSecurityPolicyID), Welbeza.DAM_SecurityPolicyLevel.Section, ref QMQueueObj, false);

                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED",
                                                          this.GetType().ToString(),
                                                          "CreateSectionsOnPath",
                                                          null,
                                                          ErrorXML);

                            ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorReturn;
                        }
                    }
                }

                // All queued creates and access rights go to OMInterface in this one Execute call.
                // Before this point none of them have been executed.
                tmpXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref tmpXML);

                // On this failure SectionID still holds the last generated ID, so callers should
                // act on the returned error rather than the out value.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED",
                                                            this.GetType().ToString(),
                                                            "CreateSectionsOnPath",
                                                            null,
                                                            ErrorXML);

                    ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }

            }
            catch (Exception ex)
            {
                // Out values are cleared, so an exception never leaves a partly assigned ID.
                SectionID = 0;
                OnMediaServer = false;
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED",
                    this.GetType().ToString(),
                    "CreateSectionsOnPath",
                    null,
                    ErrorXML);


                // The exception XML is logged for the tenant but not returned. The caller gets the
                // error collection, whose new entry carries whatever ErrorXML last held.
                ErrorReturn = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, ErrorReturn);

                ErrorReturn = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorReturn;
            }
            // Reached after a successful Execute; it returns the error collection XML as it
            // stands, not a literal null.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Checks that the caller may create in the target section, then reads the cart through
        /// Cart.PasteFromCart. Builds a COPY request listing the non-deleted collections, sections
        /// and digital assets in the cart, stores it as a copy catalog job and sends the job to the
        /// media processor. Returns null on success and the error collection XML otherwise.
        /// </summary>
        public string PasteFromCart(ulong SectionID)
        {
            // Reused for the result of each call below; null or empty means that step succeeded.
            string ReturnValue = null;

            XmlNode DataNode = null;
            XmlDocument TargetSectionXMLDoc = null;
            XmlNode AssetCollectionNode = null;
            XmlNode AssetIdNode = null;

            XmlNode SectionNode = null;

            XmlNode CollectionNode = null;
            XmlNode CollectionIDNode = null;

            string TmpXML = null;
            string CartNewXML = null;
            string CartXML = null;

            Cart ObjCart = null;

            XmlDocument CopyXMLDoc = null;
            XmlNode CopyNode = null;
            XmlNode TargetSectionIdNode = null;
            XmlNode CollectionListNode = null;
            XmlNode SectionListNode = null;
            XmlNodeList DAMCollectionNodeList = null;
            XmlNodeList DAMSectionNodeList = null;
            XmlNodeList DigitalAssetNodeList = null;
            XmlNode SectionIDNode1 = null;


            XmlNode SectionSecurityPolicyNode = null;
            XmlNode SectionOwnerIDNode = null;
            ulong CatalogJobID = 0;
            Welbeza.MediaRequestRouter MediaRouter = null;


            try
            {

                //Declarations
                CopyXMLDoc = new XmlDocument();
                StringBuilder AssetListStringBuilder = new StringBuilder();

                // The COPY request gets its own document. List elements are added to it only for
                // item types the cart actually holds.
                CopyNode = CopyXMLDoc.CreateElement("COPY");

                TargetSectionIdNode = CopyXMLDoc.CreateElement("TARGETSECTIONID");
                CopyNode.AppendChild(TargetSectionIdNode);
                // The target section ID is the only field the COPY request always carries.
                TargetSectionIdNode.InnerText = SectionID.ToString();

                // Appending a node that is already a child moves it to the end. With only one
                // child so far, COPY still holds a single TARGETSECTIONID.
                CopyNode.AppendChild(TargetSectionIdNode);

                // The target section is looked up by ID, to fetch its owner and security policy
                // for the permission check.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY"); //DataView
                SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
                SearchObj.AddFields("SECTIONID", "SECTION"); //fields
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

                TmpXML = null;
                // A search error is nested inside DAMENGINE_SECTION_TARGETSECTIONREADFAILED.
                ReturnValue = SearchObj.DoSearch(ref TmpXML);
                if (ReturnValue != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED",
                                                  this.GetType().ToString(),
                                                  "PasteFromCart",
                                                  null,
                                                  ReturnValue);

                    ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnValue;
                }

                TargetSectionXMLDoc = new System.Xml.XmlDocument();
                TargetSectionXMLDoc.LoadXml(TmpXML);

                // A missing target, a missing owner and a missing policy each return their own
                // error. Only when all three are present is the create permission checked.
                if (TargetSectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION") != null)
                {
                    //get Target Section securityPolicy XML and Owner of the section
                    //-----------------------------------------------------------------

                    SectionSecurityPolicyNode = TargetSectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION")
                                .SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    SectionOwnerIDNode = TargetSectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION")
                                .SelectSingleNode("SECTION_OWNER/USER/USERID");

                    if (SectionOwnerIDNode != null)
                    {
                        if (SectionSecurityPolicyNode != null)
                        {
                            // The caller needs DW_CREATE_PERMISSION on the target section itself,
                            // judged from its owner ID and policy details.
                            if (!IsAccessAllowed(SectionOwnerIDNode.InnerText,
                                                SectionSecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml,
                                                "DW_CREATE_PERMISSION"))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED",
                                                                this.GetType().ToString(),
                                                                "PasteFromCart",
                                                                null,
                                                                null);

                                ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                                return ReturnValue;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND",
                                                        this.GetType().ToString(),
                                                        "PasteFromCart",
                                                        null,
                                                        null);

                            ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnValue;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND",
                                                    this.GetType().ToString(),
                                                    "PasteFromCart",
                                                    null,
                                                    null);

                        ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnValue;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND",
                                                    this.GetType().ToString(),
                                                    "PasteFromCart",
                                                    null,
                                                    null);

                    ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnValue;
                }

                // A template listing, for each cart content type, the fields wanted back: IDs and
                // deleted flags for digital assets, collections and sections.
                XmlDocument SectionNodeXmlDoc = new XmlDocument();

                XmlNode SectionCollectionNode = SectionNodeXmlDoc.CreateElement("CARTCONTENTS");
                SectionNodeXmlDoc.AppendChild(SectionCollectionNode);

                XmlNode DigitalAssetContentsNode = SectionNodeXmlDoc.CreateElement("CART_DIGITALASSET");
                SectionCollectionNode.AppendChild(DigitalAssetContentsNode);

                XmlNode DigitalAssetNode = SectionNodeXmlDoc.CreateElement("DIGITALASSET");
                DigitalAssetContentsNode.AppendChild(DigitalAssetNode);
                DataNode = SectionNodeXmlDoc.CreateElement("DIGITALASSETID");
                DigitalAssetNode.AppendChild(DataNode);
                DataNode = SectionNodeXmlDoc.CreateElement("MARKEDASDELETED");
                DigitalAssetNode.AppendChild(DataNode);

                XmlNode CollectionContentsNode = SectionNodeXmlDoc.CreateElement("CART_COLLECTIONS");
                SectionCollectionNode.AppendChild(CollectionContentsNode);

                CollectionNode = SectionNodeXmlDoc.CreateElement("COLLECTION");
                CollectionContentsNode.AppendChild(CollectionNode);
                DataNode = SectionNodeXmlDoc.CreateElement("COLLECTIONID");
                CollectionNode.AppendChild(DataNode);
                DataNode = SectionNodeXmlDoc.CreateElement("MARKEDASDELETED");
                CollectionNode.AppendChild(DataNode);
                // Re-appending the same child only moves it; the collection block keeps a single
                // COLLECTION template.
                CollectionContentsNode.AppendChild(CollectionNode);


                XmlNode SectionContentsNode = SectionNodeXmlDoc.CreateElement("CART_SECTIONS");
                SectionCollectionNode.AppendChild(SectionContentsNode);

                SectionNode = SectionNodeXmlDoc.CreateElement("SECTION");
                SectionContentsNode.AppendChild(SectionNode);

                DataNode = SectionNodeXmlDoc.CreateElement("SECTIONID");
                SectionNode.AppendChild(DataNode);
                DataNode = SectionNodeXmlDoc.CreateElement("MARKEDASDELETED");
                SectionNode.AppendChild(DataNode);
                SectionContentsNode.AppendChild(SectionNode);

                // InnerXml of the document is its serialized root, so this sends the whole
                // CARTCONTENTS template.
                CartXML = SectionNodeXmlDoc.InnerXml;

                ObjCart = new Cart(UserID, Language, TenantName);
                // Returns error XML or null, and fills CartNewXML with the cart's contents.
                ReturnValue = ObjCart.PasteFromCart(CartXML, ref CartNewXML);

                // If the cart call reports no error but returns no XML, this block is skipped and
                // the method returns null without creating a job.
                if (ReturnValue == null && CartNewXML != null)
                {
                    StringBuilder SubSectionListStringBuilder = new StringBuilder();


                    // The template document is reused and replaced by the cart's answer.
                    SectionNodeXmlDoc.LoadXml(CartNewXML);

                    // Only items whose MARKEDASDELETED text is exactly 0 are taken, across every
                    // CART under the root. Items with any other flag, or none, are left out.
                    DAMCollectionNodeList = SectionNodeXmlDoc.SelectNodes("CARTCOLLECTION/CART/CART_COLLECTIONS/COLLECTION[MARKEDASDELETED='0']");
                    if (DAMCollectionNodeList.Count > 0)
                    {
                        // COLLECTIONLIST is added only when at least one live collection exists.
                        CollectionListNode = CopyXMLDoc.CreateElement("COLLECTIONLIST");
                        CopyNode.AppendChild(CollectionListNode);
                        foreach (XmlNode tempCollectionNode in DAMCollectionNodeList)
                        {
                            CollectionNode = CopyXMLDoc.CreateElement("COLLECTION");

                            CollectionIDNode = CopyXMLDoc.CreateElement("COLLECTIONID");
                            // Only the collection ID is carried into the COPY request.
                            CollectionIDNode.InnerText = tempCollectionNode.SelectSingleNode("COLLECTIONID").InnerText;
                            CollectionNode.AppendChild(CollectionIDNode);
                            CollectionListNode.AppendChild(CollectionNode);
                        }
                    }

                    // Sections are selected the same way, by a MARKEDASDELETED value of 0.
                    DAMSectionNodeList = SectionNodeXmlDoc.SelectNodes("CARTCOLLECTION/CART/CART_SECTIONS/SECTION[MARKEDASDELETED='0']");
                    if (DAMSectionNodeList.Count > 0)
                    {
                        SectionListNode = CopyXMLDoc.CreateElement("SECTIONLIST");
                        CopyNode.AppendChild(SectionListNode);
                        foreach (XmlNode tempSectionNode in DAMSectionNodeList)
                        {
                            SectionNode = CopyXMLDoc.CreateElement("SECTION");

                            SectionIDNode1 = CopyXMLDoc.CreateElement("SECTIONID");
                            SectionIDNode1.InnerText = tempSectionNode.SelectSingleNode("SECTIONID").InnerText;
                            SectionNode.AppendChild(SectionIDNode1);
                            SectionListNode.AppendChild(SectionNode);
                        }
                    }


                    // Digital assets are filtered the same way as collections and sections.
                    DigitalAssetNodeList = SectionNodeXmlDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET[MARKEDASDELETED='0']");

                    if (DigitalAssetNodeList.Count > 0)
                    {
                        AssetCollectionNode = CopyXMLDoc.CreateElement("DIGITALASSETLIST");
                        CopyNode.AppendChild(AssetCollectionNode);
                        foreach (XmlNode tempDigitalAssetNode in DigitalAssetNodeList)
                        {
                            DigitalAssetNode = CopyXMLDoc.CreateElement("DIGITALASSET");

                            AssetIdNode = CopyXMLDoc.CreateElement("DIGITALASSETID");
                            // Only the asset ID is copied; the deleted flag was used only for
                            // filtering.
                            AssetIdNode.InnerText = tempDigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                            DigitalAssetNode.AppendChild(AssetIdNode);
                            AssetCollectionNode.AppendChild(DigitalAssetNode);
                        }
                    }

                    // This check runs after the lists are built, so a cart whose items are all
                    // marked deleted also gives CARTISEMPTY. For example, a cart with two assets,
                    // both flagged 1, yields no job.
                    if (DigitalAssetNodeList.Count == 0 && DAMSectionNodeList.Count == 0 && DAMCollectionNodeList.Count == 0)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CARTISEMPTY",
                                                        this.GetType().ToString(),
                                                        "PasteFromCart",
                                                        null,
                                                        null);

                        ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnValue;
                    }

                    // The COPY request is stored as a released copy job and handed to the media
                    // processor, as Copy does with its own.
                    Welbeza.UniqueID.Read(ref CatalogJobID);
                    // The new CatalogJobID ties the stored job to the message sent below. A
                    // non-empty result from CreateCatalogJob is returned unchanged.
                    ReturnValue = CreateCatalogJob(CatalogJobID, CopyNode.OuterXml, JobType.COPY, null);
                    if (!string.IsNullOrEmpty(ReturnValue))
                    {
                        return ReturnValue;
                    }

                    // The router is built from this request's tenant, user, session and language.
                    MediaRouter = new Welbeza.MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");
                    // The message carries only identifiers, the job ID and the COPY type, not the
                    // COPY XML stored above.
                    ReturnValue = MediaRouter.SendRequestToMediaProcessor("<INPUT><USERID>" + UserID + "</USERID><SESSIONID>" + SessionID + "</SESSIONID><TENANTNAME>" + TenantName +
                        "</TENANTNAME><LANGUAGE>" + Language + "</LANGUAGE><CATALOGJOBID>" + CatalogJobID + "</CATALOGJOBID><JOBTYPE>COPY</JOBTYPE></INPUT>", "COPY_MOVE", "1", null);
                    if (!string.IsNullOrEmpty(ReturnValue))
                    {
                        // The catalog job created above is not removed here when sending fails.
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_STAMPING_MSMQREQUEST_FAILED", this.GetType().ToString(), "PasteFromCart", null, ReturnValue);
                        ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnValue;
                    }
                }

                // At this point ReturnValue holds the cart call's error, if it returned one.
                if (!string.IsNullOrEmpty(ReturnValue))
                {
                    return ReturnValue;
                }

            }
            catch (Exception ex)
            {
                // The exception XML is only logged; the caller gets the error collection, with the
                // exception attached to the PASTEFROMCARTFAILED entry.
                ReturnValue = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, ReturnValue);

                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED",
                                                this.GetType().ToString(),
                                                "PasteFromCart",
                                                ex,
                                                null);

                ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnValue;
            }
            // The copy itself runs later, when the media processor takes the job.
            return null;
        }
    }
}
