/*
 * Creates a digital asset in a section from an XML description. When versioning applies and a live
 * asset with the same ID or name already exists in that section, it is created as a new content
 * revision of that asset instead of a new asset. The constructor caches the tenant's asset expiry
 * flag, which adds an extra filter to the version lookup. CreateDigitalAsset collects operations
 * in two queues: the insert queue runs once the child hierarchy is built, and the update queue
 * runs after it, only if it holds operations. Change tracking, audit stamping and event logging
 * run around these queues. CreateDigitalAssetWithFacetInfoValidation validates facets, then calls
 * CreateDigitalAsset and reports validation problems only when creation itself returned nothing.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Diagnostic;
using System.Collections.Generic;

namespace Welbeza.Services.Engines.DAMEngine
{
  #region "Class DigitalAsset"
  public partial class DigitalAsset : ALBaseEngine
  {

    private OperationQueue QMQueueObj;
    /// <summary>
    /// Scratch slot reused for each queued section count operation that CreateDigitalAsset builds.
    /// </summary>
    private Operation OperObj;
    /// <summary>
    /// Recreated at the start of every CreateDigitalAsset call and used there to execute both the
    /// insert and the update queue.
    /// </summary>
    private Welbeza.Framework.OMInterface OMIObj;

    /// <summary>
    /// CreateDigitalAsset declares a local of the same name, so the method reads and writes the
    /// local and leaves this field untouched.
    /// </summary>
    private string ErrorXML;
    private string OperationXML;
    /// <summary>
    /// Replaced by a fresh SearchHelper before each search, so filters from one search never carry
    /// over into the next.
    /// </summary>
    private SearchHelper SearchObj;
    private ALEngineError ALEngineErrorObj;

    private CommonFunctions CommonFunctionsObj;
    private Section SectionObj;

    private WelbezaSearch obj_WelbezaSearch;
    /// <summary>
    /// Re-created on each CreateDigitalAsset call; it carries the asset name and section path into
    /// the frozen-asset error.
    /// </summary>
    private System.Collections.Specialized.StringDictionary strdict_AdditionalInfo;
    private bool IsUserAdmin;
    private UserGroup UserGroupObj;
    /// <summary>
    /// True only when the ENABLEASSETEXPIRY tenant setting equals "true" in any letter case; it
    /// adds an ASSETEXPIRED = 0 filter to the version lookup.
    /// </summary>
    private bool IsAssetExpiryEnabled;
    private string str_IsAssetExpiryEnabled;
    /// <summary>
    /// Constructor which initializes the helper objects and reads the asset expiry setting
    /// </summary>

    public DigitalAsset(ulong UserID, string Language, string TenantName):base(UserID, Language, TenantName)
    {
      ALEngineErrorObj = new ALEngineError();
      CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
      SectionObj = new Section(UserID, Language, TenantName);
      UserGroupObj = new UserGroup(UserID, Language, TenantName);
      // Fills the IsUserAdmin field through the ref argument.
      UserGroupObj.IsUserAdmin(UserID, ref IsUserAdmin);

      // The raw setting lands in str_IsAssetExpiryEnabled; a null or missing value does not
      // compare equal to "true", so expiry stays disabled.
      CommonFunctionsObj.GetTenantSetting(TenantName, "ENABLEASSETEXPIRY", ref str_IsAssetExpiryEnabled);
      if (string.Compare(str_IsAssetExpiryEnabled, "true", true) == 0)
      {
        IsAssetExpiryEnabled = true;
      }
    }

    /// <summary>
    /// Method to create a Digital Asset
    /// </summary>
    public string CreateDigitalAsset(bool EnableVersoning, ref string DigitalAssetXML)
    {
      // The ErrorXML and OperationXML locals declared below hide the fields of the same name for
      // the whole method.
      XmlNode SecPolicyIDNode = null;
      string ErrorXML = null;
      string ResultXML = null;
      XmlDocument SearchOutputXmlDoc = null;
      XmlNode DigitalAssetNode = null;
      XmlNode ParentDigitalAssetNode = null;
      XmlNode DigitalAssetIDNode = null;
      ulong DigitalAssetID = 0;
      XmlNode DARelatedNameNode = null;
      XmlNode SectionVaultIDNode = null;
      string SectionID = null;
      string SearchOutputXML = null;
      XmlDocument DigitalAssetXmlDocument = null;
      string DigitalAssetName = null;
      string OperationResult = null;
      string OperationXML = null;
      OperationQueue InsertQMQueueObj = null;
      OperationQueue UpdateQMQueueObj = null;
      string DAContentRevisionXML = null;
      ContentRevision ContentRevisionObj = null;
      XmlNode SectionOwnerIDNode = null;
      XmlNode DigitalAssetSectionNode = null;
      string DigitalAssetID_Result = null;
      bool IsNewVersionUploaded = false;
      bool isDigitalAssetIDSpecifiedInInputXML = false;
      string DigitalAssetGUID = null;
      bool IsMultiLevelUpdate = false;
      XmlNode ModifiedNode = null;
      string SectionPath = null;
      bool IsAuditsEnabled = false;
      string TenantSettingValue = null;
      ALEngineError aleError = null;
      StringBuilder StringBuilderObj = null;
      XmlDocument BusinessInfoValidationXmlDoc = null;
      string SectionPathValue = null;
      XmlNode AssetCountInPathNode = null;
      ulong AssetCountInPath = 0;
      XmlNode MarkedAsDeletedNode = null;
      System.Text.StringBuilder stb_AuditAction = null;
      string xml_AuditEntry = null;
      AuditsEngine.Audits obj_AuditEngine = null;
      string overwriteOldFacetsDuringVersioning = null;
      string overwriteLinksDuringVersioning = null;
      System.Xml.XPath.XPathDocument obj_XPathDocument = null;
      XPathNodeIterator typeNodes = null;
      System.Collections.Specialized.StringCollection xmpRelationshipNames = null;
      bool anyFacetsWithXMP = false;
      System.Xml.XmlNode modifiedNode = null;
      try
      {
        // The insert queue receives section count updates and the hierarchy operations and is
        // executed first; the update queue is executed only after it has succeeded.
        InsertQMQueueObj = new OperationQueue(true);
        UpdateQMQueueObj = new OperationQueue(false);
        aleError = new ALEngineError();
        OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
        StringBuilderObj = new StringBuilder(100);
        DigitalAssetXmlDocument = new XmlDocument();
        // With no resolver, LoadXml does not fetch external resources referenced by the input XML.
        DigitalAssetXmlDocument.XmlResolver = null;
        DigitalAssetXmlDocument.LoadXml(DigitalAssetXML);

        // Read the section GUID from the Digital Asset XML.

        // The section GUID is needed for
        // 1. Incrementing the AssetCointInSection and Path
        // 2. Checking whether the user has the right to create a Digital Asset in this section

        DigitalAssetNode = DigitalAssetXmlDocument.DocumentElement;
        // If SECTION_DIGITALASSET is absent, InnerText throws and the catch block reports a
        // general creation failure.
        DigitalAssetSectionNode = DigitalAssetNode.SelectSingleNode("SECTION_DIGITALASSET");
        SectionID = DigitalAssetSectionNode.InnerText;

        strdict_AdditionalInfo = new StringDictionary();
        stb_AuditAction = new System.Text.StringBuilder(100);
        // An expired input asset never becomes a new version; it always takes the new-asset path
        // below.
        if (IsDigitalAssetExpired(DigitalAssetNode)) 
        {
          EnableVersoning = false;
        }
        // Content revision child assets are never versioned here, even when versioning is
        // requested.
        if (EnableVersoning && (DigitalAssetNode.SelectSingleNode("CONTENTREVISION_CHILDASSET") == null))
        {
          //Check if DigitalAssetID node is passed, it is considered that new version of the 
          //corresponding Digital Asset has to be created. When DigitalAsset is not passed
          //its source will be considered.
          DigitalAssetName = DigitalAssetNode.SelectSingleNode("NAME").InnerText;

          // A supplied DIGITALASSETID switches the lookup from matching by name to matching by ID;
          // the name is still read above for the error and audit text.
          if (DigitalAssetNode.SelectSingleNode("DIGITALASSETID") != null)
          {
            isDigitalAssetIDSpecifiedInInputXML = true;
            DigitalAssetGUID = DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
          }

          SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
          SearchObj.SearchAllFacets = false;
          SearchObj.SortColumnName = "SECTIONID";
          SearchObj.SortOrder = "ASC";
          // Asks for at most one match, so only the first section and asset row is considered.
          SearchObj.MaxResultSize = 1;
          SearchObj.Init("SECTION", "ENTITY");

          SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
          //If DigitalAssetID node is passed try to get that digital asset.
          if ((isDigitalAssetIDSpecifiedInInputXML))
          {
            SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetGUID, false, "SECTION.SECTION_DIGITALASSET");
          }
          else
          {
            SearchObj.AddFilter("NAME", "EQUALTO", DigitalAssetName, false, "SECTION.SECTION_DIGITALASSET");
          }
          // Deleted assets are excluded, so a deleted asset with the same name leads to a
          // brand-new asset rather than a new version.
          SearchObj.AddFilter("MARKEDASDELETED", "EQUALTO", "0", false, "SECTION.SECTION_DIGITALASSET");
          if (IsAssetExpiryEnabled)
          {
            SearchObj.AddFilter("ASSETEXPIRED", "EQUALTO", "0", false, "SECTION.SECTION_DIGITALASSET");
          }
          SearchObj.AddFields("SECTIONID", "SECTION");
          SearchObj.AddFields("PATH", "SECTION");
          SearchObj.AddFields("DIGITALASSETID", "SECTION.SECTION_DIGITALASSET", true, true);
          SearchObj.AddFields("ISFROZEN", "SECTION.SECTION_DIGITALASSET", true, true);
          SearchOutputXML = null;

          // Search for the Digital Asset
          ErrorXML = SearchObj.DoSearch(ref SearchOutputXML);
          // DoSearch returns error XML on failure and null on success, with the rows written to
          // SearchOutputXML.
          if (ErrorXML != null)
          {
            aleError.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", GetType().ToString(), "CreateDigitalAsset", null, ErrorXML);
            ResultXML = aleError.ErrorCollectionXML;
            return ResultXML;
          }
          else
          {
            SearchOutputXmlDoc = new XmlDocument();
            SearchOutputXmlDoc.LoadXml(SearchOutputXML);

            XmlNode SectionDigitalAssetIDNode = SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID");
            // No matching asset leaves IsNewVersionUploaded false, so execution falls through to
            // normal creation.
            if (SectionDigitalAssetIDNode != null)
            {
              XmlNode digitalAssetIsFrozenNode = SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/ISFROZEN");
              short digitalAssetISFROZEN = 0;
              // Empty or non-numeric ISFROZEN text leaves the value at 0, which counts as not
              // frozen; any positive value such as "1" blocks the new version with the name and
              // section path in the error.
              short.TryParse(digitalAssetIsFrozenNode.InnerText, out digitalAssetISFROZEN);
              if (digitalAssetISFROZEN > 0)
              {
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetName);
                strdict_AdditionalInfo.Add("SECTIONPATH", SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText);
                aleError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETISFROZEN_CREATEVERSIONFAILED", GetType().ToString(), "CreateDigitalAsset", null, strdict_AdditionalInfo, null, null);
                ResultXML = aleError.ErrorCollectionXML;
                return ResultXML;
              }

              // The ID of the existing asset becomes the parent of the new revision and is the ID
              // used for facet, link and event work.
              DigitalAssetID = System.Convert.ToUInt64(SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID").InnerText);
              CommonFunctionsObj.GetTenantSetting(base.TenantName, "CATALOGER/OVERWRITEFACETSDURINGVERSIONING", ref overwriteOldFacetsDuringVersioning);

              // The comparison ignores letter case, so "true" and "True" both replace the existing
              // facets with everything supplied in the input.
              if (!string.IsNullOrEmpty(overwriteOldFacetsDuringVersioning) && overwriteOldFacetsDuringVersioning.ToUpper() == "TRUE")
              {
                ResultXML = this.OverwriteOldFacetsWithNewInformation(DigitalAssetXmlDocument, DigitalAssetID, ref InsertQMQueueObj);

                if (ResultXML != null)
                {
                  return ResultXML;
                }
              }
              else if (CommonFunctions.IsXMPSupportRequired(base.TenantName))
              {
                // Logic : If XMPSupport is enabled and OverwriteOldFacetsDuringVersioning is disabled, we need to make sure only XMPData is overwritten and not 
                //         the relationships.
                //         For this criteria, if DigitalAsset submitted includes either DigitalAsset positioned under Folder nodes or the DigitalAsset relations 
                //         they will be ignored and WILL NOT be overwritten.
                XmlDocument xml_XMPOnlyOverwrite_Document = new XmlDocument();
                xmpRelationshipNames = new StringCollection();
                // The minimal document is a DIGITALASSET root holding only the existing
                // DIGITALASSETID plus any XMP-only relationship nodes found in the input.
                XmlNode dnode_DigitalAssetNode = xml_XMPOnlyOverwrite_Document.CreateElement("DIGITALASSET");
                XmlNode dnode_DigitalAssetID = xml_XMPOnlyOverwrite_Document.CreateElement("DIGITALASSETID");
                dnode_DigitalAssetID.InnerText = DigitalAssetID.ToString();
                dnode_DigitalAssetNode.AppendChild(dnode_DigitalAssetID);

                xmpRelationshipNames = CommonFunctions.GetRelationshipNamesWhichContainOnlyXMPData(base.TenantName);

                for (int rel_no = 0; rel_no < xmpRelationshipNames.Count; rel_no++)
                {
                  // Each configured XMP relationship name is looked up under the input root; for
                  // example, with three names of which the input contains one, only that one node
                  // is copied.
                  modifiedNode = DigitalAssetXmlDocument.DocumentElement.SelectSingleNode(xmpRelationshipNames[rel_no]);
                  if (modifiedNode != null)
                  {
                    anyFacetsWithXMP = true;
                    // ImportNode with deep true copies the whole subtree into the new document,
                    // because a node from another document cannot be appended directly.
                    dnode_DigitalAssetNode.AppendChild(xml_XMPOnlyOverwrite_Document.ImportNode(modifiedNode, true));
                  }
                }

                // When the input carries none of the XMP relationships, no overwrite call is made
                // at all.
                if (anyFacetsWithXMP)
                {
                  xml_XMPOnlyOverwrite_Document.AppendChild(dnode_DigitalAssetNode);
                  ResultXML = this.OverwriteOldFacetsWithNewInformation(xml_XMPOnlyOverwrite_Document, DigitalAssetID, ref InsertQMQueueObj);

                  if (ResultXML != null)
                  {
                    return ResultXML;
                  }
                }
              }

              CommonFunctionsObj.GetTenantSetting(base.TenantName, "DAMSETTINGS/OVERWRITELINKSDURINGVERSIONING", ref overwriteLinksDuringVersioning);

              // Like the facet setting, this one is compared without regard to letter case, and it
              // relinks assets from the input onto the existing asset.
              if (!string.IsNullOrEmpty(overwriteLinksDuringVersioning) && overwriteLinksDuringVersioning.ToUpper() == "TRUE")
              {
                ResultXML = this.UnLinkOldDigitalAssetsAndLinkNewDigitalAssets(DigitalAssetXmlDocument, DigitalAssetID, ref InsertQMQueueObj);

                if (ResultXML != null)
                {
                  return ResultXML;
                }
              }

              // Appends the existing asset's ID to the input root, so the hierarchy step, the
              // audit entry and the XML handed back all carry it.
              DigitalAssetIDNode = DigitalAssetXmlDocument.CreateElement("DIGITALASSETID");
              DigitalAssetIDNode.InnerText = DigitalAssetID.ToString();
              DigitalAssetNode.AppendChild(DigitalAssetIDNode);

              DARelatedNameNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");

              // Without a DIGITALASSET_CONTENTREVISION node no revision is built and
              // IsNewVersionUploaded stays false, so a new asset is created even though a match
              // was found.
              if (DARelatedNameNode != null)
              {
                ParentDigitalAssetNode = DARelatedNameNode.SelectSingleNode("CONTENTREVISION");

                // Adds the back-relation to the parent only when the revision lacks one; with
                // existing ID 42 it appends <DIGITALASSET_CONTENTREVISION TYPE="RELATION"
                // PARENTID="TRUE">42</DIGITALASSET_CONTENTREVISION>.
                if (ParentDigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION") == null)
                {
                  DARelatedNameNode = DigitalAssetXmlDocument.CreateElement("DIGITALASSET_CONTENTREVISION");
                  (((XmlElement)DARelatedNameNode)).SetAttribute("TYPE", "RELATION");
                  (((XmlElement)DARelatedNameNode)).SetAttribute("PARENTID", "TRUE");
                  DARelatedNameNode.InnerText = DigitalAssetID.ToString();
                  ParentDigitalAssetNode.AppendChild(DARelatedNameNode);
                }

                // Setting this flag skips the section permission check and the asset count updates
                // below, and it changes which condition governs change tracking.
                IsNewVersionUploaded = true;

                DAContentRevisionXML = ParentDigitalAssetNode.OuterXml;

                //Create version copy
                ContentRevisionObj = new ContentRevision(base.UserID, base.Language, base.TenantName);
                // CreateContentRevision may rewrite the revision XML through the ref argument and
                // adds its own operations to both queues.
                ResultXML = ContentRevisionObj.CreateContentRevision(ref DAContentRevisionXML, ref InsertQMQueueObj, ref UpdateQMQueueObj);

                // The rewritten revision XML is copied back into the asset node and into the
                // caller's string before the result is checked, so the caller sees it even on
                // failure.
                DARelatedNameNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
                DARelatedNameNode.InnerXml = DAContentRevisionXML;
                DigitalAssetXML = DigitalAssetNode.OuterXml;
                if (ResultXML != null)
                {
                  return ResultXML;
                }
                else
                {
                  // Stamp an event notifying that a newer version of the digital asset is uploaded.
                  EventMessageEngine eventMessage = null;
                  string uploadEventMessageOutputXML = null;
                  StringBuilder stb_PostMessageEventTypeXML = null;
                  StringBuilder inputXML = null;

                  // Announces the upload of a new version with an ASSETNEWVERSIONUPLOADED event;
                  // for asset 42 the input is <DIGITALASSETID>42</DIGITALASSETID>.
                  eventMessage = new EventMessageEngine(SessionID, base.UserID, base.Language, base.TenantName);

                  stb_PostMessageEventTypeXML = new StringBuilder(20);
                  stb_PostMessageEventTypeXML.Append("<EVENT TYPE='ASSETNEWVERSIONUPLOADED' />");

                  inputXML = new StringBuilder(16);
                  inputXML.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID);

                  ResultXML = eventMessage.StampEvent("DAM", "ASSETNEWVERSIONUPLOADED", stb_PostMessageEventTypeXML.ToString(), inputXML.ToString(), ref uploadEventMessageOutputXML);
                }

                // The new revision's ID, taken from the rewritten XML, is the ID handed to
                // CreateDigitalAssetHierarchy; on the new-asset path this stays null.
                DigitalAssetID_Result = DARelatedNameNode.SelectSingleNode("CONTENTREVISION/CONTENTREVISIONID").InnerText;
              }
            }
          }
        }
        // New-asset path, taken when versioning is off, the asset expired, the input is a child
        // asset, no match exists or no revision node was supplied.
        if (!IsNewVersionUploaded)
        {
          SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
          SearchObj.SearchAllFacets = false;
          SearchObj.SortColumnName = "SECTIONID";
          SearchObj.SortOrder = "ASC";
          SearchObj.MaxResultSize = 1;
          SearchObj.Init("SECTION", "ENTITY");

          SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");

          // Requests the section's security policy and vault entities and its owner's user ID in a
          // single search.
          SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
          SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_VAULT");
          SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

          SearchOutputXML = null;

          // Search for the Section for this this section GUID.
          ErrorXML = SearchObj.DoSearch(ref SearchOutputXML);
          if (ErrorXML != null)
          {
            aleError.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", GetType().ToString(), "CreateDigitalAsset", null, ErrorXML);
            ResultXML = aleError.ErrorCollectionXML;
            return ResultXML;
          }

          SearchOutputXmlDoc = new XmlDocument();
          SearchOutputXmlDoc.LoadXml(SearchOutputXML);

          // Read the Security Policy and the Vault for this section and check
          // whether the current user can create Digital Assets in this section.

          // Security Policy

          SecPolicyIDNode = SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");

          // Vault

          SectionVaultIDNode = SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_VAULT/VAULT");
          // A vault is required here because its node is handed to CreateDigitalAssetHierarchy.
          if (SectionVaultIDNode == null)
          {
            aleError.AppendError("DAMENGINE_DIGITALASSET_VAULTNOTFOUND", GetType().ToString(), "CreateDigitalAsset", null, null);
            ResultXML = aleError.ErrorCollectionXML;
            return ResultXML;
          }

          SectionOwnerIDNode = SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

          // The checks run in a fixed order: a missing owner is reported first, then a missing
          // policy, and only then is the create permission checked.
          if (SectionOwnerIDNode != null)
          {
            if (SecPolicyIDNode != null)
            {
              // The owner ID and the policy details decide whether the current user holds
              // DW_CREATE_PERMISSION in this section.
              if (!SectionObj.IsAccessAllowed((SectionOwnerIDNode.InnerText), (SecPolicyIDNode.SelectSingleNode("POLICYDETAILS").InnerXml), "DW_CREATE_PERMISSION"))
              {
                aleError.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", GetType().ToString(),"CreateDigitalAsset",null, null);
                ResultXML = aleError.ErrorCollectionXML;
                return ResultXML;
              }
            }
            else
            {
              aleError.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", GetType().ToString(),"CreateDigitalAsset",null,null);
              ResultXML = aleError.ErrorCollectionXML;
              return ResultXML;
            }
          }
          else
          {
            aleError.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", GetType().ToString(),"CreateDigitalAsset",null,null);
            ResultXML = aleError.ErrorCollectionXML;
            return ResultXML;
          }

          AssetCountInPathNode = SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/ASSETCOUNTINSECTION");
          // The new count is the stored count plus one, so "7" becomes 8, and a missing or empty
          // value gives 1; non-numeric text throws and ends in the catch.
          if ((AssetCountInPathNode != null) && !string.IsNullOrEmpty(AssetCountInPathNode.InnerText))
          {
            AssetCountInPath = System.Convert.ToUInt64(AssetCountInPathNode.InnerText);
            AssetCountInPath++;
          }
          else
          {
            AssetCountInPath = 1;
          }

          MarkedAsDeletedNode = DigitalAssetNode.SelectSingleNode("MARKEDASDELETED");
          // Only assets that are not marked deleted (no node, or "0") change section counts; any
          // other value, such as "1", skips both count updates.
          if ((MarkedAsDeletedNode == null) || ((MarkedAsDeletedNode != null) && (MarkedAsDeletedNode.InnerText.Equals("0"))))
          {
            ModifiedNode = SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/ISROOTSECTION");
            // Non-root sections ("0") roll the path count up through a batch update, while root
            // sections, or a missing flag, get a single direct update.
            if ((ModifiedNode != null) && (ModifiedNode.InnerText == "0"))
            {
              StringBuilderObj.Remove(0, StringBuilderObj.Length);
              // The section path is passed through TrimAndReplaceSpecialChars before being
              // embedded in the XML, and the request asks for an increment of 1.
              StringBuilderObj.AppendFormat(@"<SECTIONCOLLECTION>
                                                                <SECTION>                                                            
                                                                    <PATH>{0}</PATH>      
                                                                    <VALUE>1</VALUE>
                                                                    <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                                </SECTION>
                                                            </SECTIONCOLLECTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText));
              // Turns the increment request into batch update XML, which is returned through
              // SectionPath.
              ResultXML = SectionObj.PrepareXmlForAssetCountRollUp(StringBuilderObj.ToString(), ref SectionPath);
              if (ResultXML != null)
              {
                aleError.AppendError("DAMENGINE_SECTION_PREPARINGROLLUPXMLFAILED", GetType().ToString(), "CreateDigitalAsset", null, ResultXML);
                ResultXML = aleError.ErrorCollectionXML;
                return ResultXML;
              }

              StringBuilderObj.Remove(0, StringBuilderObj.Length);
              // Builds an update, filtered on SECTIONID, that sets this section's own
              // ASSETCOUNTINSECTION to the new count, and then appends it to the roll-up batch.
              StringBuilderObj.AppendFormat(@"<SECTION>                                                                
                                                                <FILTERLIST>
                                                                    <FILTER>
                                                                        <EXPRESSION>SECTIONID</EXPRESSION>
                                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                        <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                                    </FILTER>
                                                                </FILTERLIST>
                                                                <ASSETCOUNTINSECTION>{1}</ASSETCOUNTINSECTION>
                                                            </SECTION>", SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID").InnerText, AssetCountInPath.ToString());

              CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref SectionPath, StringBuilderObj.ToString());
              OperObj = new Operation("ENTITY", "BATCHUPDATE");
              OperObj.AddParameter("INPUTXML", SectionPath);
              // Queued on the insert queue, so the counts change only when that queue is executed
              // after the hierarchy is built.
              InsertQMQueueObj.AddOperation(OperObj);
            }
            else
            {
              StringBuilderObj.Remove(0, StringBuilderObj.Length);
              // ASSETCOUNTINPATH is sent as the literal text "ASSETCOUNTINPATH+1", while
              // ASSETCOUNTINSECTION carries the value computed above.
              StringBuilderObj.AppendFormat(@"<SECTION MODIFIED='TRUE'>
                                                                <SECTIONID>{0}</SECTIONID>      
                                                                <ASSETCOUNTINSECTION>{1}</ASSETCOUNTINSECTION>
                                                                <ASSETCOUNTINPATH>ASSETCOUNTINPATH+1</ASSETCOUNTINPATH>
                                                             </SECTION>", SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID").InnerText, AssetCountInPath.ToString());

              OperObj = new Operation("ENTITY", "UPDATE");
              OperObj.AddParameter("INPUTXML", StringBuilderObj.ToString());
              InsertQMQueueObj.AddOperation(OperObj);
            }
          }
        }

        //If Digital is a content revision child asset then dont' iterate child content revisions.
        if (DigitalAssetNode.SelectSingleNode("CONTENTREVISION_CHILDASSET") != null)
        {
          IsMultiLevelUpdate = false;
        }
        else
        {
          IsMultiLevelUpdate = true;
        }

        if (CommonFunctions.IsChangeManagementTrackingRequired(base.TenantName))
        {
          // For a new version, change tracking marks facet nodes only when facet overwrite is on;
          // for a new asset it always marks them.
          if (IsNewVersionUploaded)
          {
            if (!string.IsNullOrEmpty(overwriteOldFacetsDuringVersioning) && overwriteOldFacetsDuringVersioning.ToUpper() == "TRUE")
            {
              CommonFunctionsObj.ReadAsset_FacetTypeHierarchy(out obj_XPathDocument);
              // Selects every related facet type from the asset facet type hierarchy, so all facet
              // relationship nodes in the input get primary keys and change flags.
              typeNodes = obj_XPathDocument.CreateNavigator().Select("*/RELATEDFACETTYPECOLLECTION/TYPE");
              CommonFunctionsObj.SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(typeNodes, DigitalAssetXmlDocument, null);
            }
          }
          else
          {
            CommonFunctionsObj.ReadAsset_FacetTypeHierarchy(out obj_XPathDocument);
            typeNodes = obj_XPathDocument.CreateNavigator().Select("*/RELATEDFACETTYPECOLLECTION/TYPE");
            CommonFunctionsObj.SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(typeNodes, DigitalAssetXmlDocument, null);
          }
        }

        //Create the digital asset hierarchy for children
        ErrorXML = CreateDigitalAssetHierarchy(DigitalAssetNode, DigitalAssetID_Result, SectionVaultIDNode, IsMultiLevelUpdate, InsertQMQueueObj, UpdateQMQueueObj);

        if (ErrorXML != null)
        {
          return ErrorXML;
        }

        // The caller's XML is refreshed before execution, so it carries the appended ID and
        // tracking marks even when execution then fails.
        DigitalAssetXML = DigitalAssetXmlDocument.InnerXml;
        OperationXML = InsertQMQueueObj.Xml;
        // All queued insert operations go out as one operation XML; a returned error is converted
        // by PrepareErrorXML and ends the method.
        ResultXML = OMIObj.Execute(ref OperationXML);
        if (ResultXML != null)
        {
          ErrorXML = ALEngineError.PrepareErrorXML(ResultXML);
          return ErrorXML;
        }

        //Commit Business Transaction
        if (CommonFunctions.IsChangeManagementTrackingRequired(base.TenantName))
        {
          // Records the change by relationship using the final asset XML, and runs only after the
          // insert queue has succeeded.
          Welbeza.BusinessEvent.AppendChangeByRelationship(base.SessionID.ToString(), base.UserID.ToString(), base.TenantName, base.Language, "DAM", null,null,null, base.UserID.ToString(), System.DateTime.Now, DigitalAssetXML, null, "INNERXML", null, false, null);
        }

        //Audits Block
        CommonFunctionsObj.GetTenantSetting(base.TenantName, "AUDITSSETTINGS/AUDITSENABLED", ref TenantSettingValue);
        // Unlike the other settings, audits are enabled only by the exact upper-case text "TRUE".
        if (!string.IsNullOrEmpty(TenantSettingValue) && TenantSettingValue == "TRUE")
        {
          IsAuditsEnabled = true;
        }

        if (IsAuditsEnabled)
        {
          stb_AuditAction.Append("<AUDITLOG>");
          stb_AuditAction.AppendFormat("<AUDITLOG_USER TYPE=\"RELATION\">{0}</AUDITLOG_USER>", base.UserID);
          stb_AuditAction.AppendFormat("<SESSIONID>{0}</SESSIONID>", base.SessionID);
          stb_AuditAction.Append("<LOGDESCRIPTION>Digital Asset is Uploaded.</LOGDESCRIPTION>");
          stb_AuditAction.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
          stb_AuditAction.Append("<AUDITLOG_DAM>");
          // DigitalAssetName is set only on the versioning path, so for a new asset the named
          // description and ENTITY_NAME are left out.
          DigitalAssetName = ALCommon.TrimAndReplaceSpecialChars(DigitalAssetName);
          SectionPathValue = ALCommon.TrimAndReplaceSpecialChars(SearchOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText);
          if (!string.IsNullOrEmpty(DigitalAssetName) && !string.IsNullOrEmpty(SectionPathValue))
          {
            stb_AuditAction.AppendFormat("<LOGDESCRIPTION>Digital Asset '{0}' is uploaded in section '{1}'.</LOGDESCRIPTION>", DigitalAssetName, SectionPathValue);
          }
          // InnerText throws if the asset node has no DIGITALASSETID by this point, and the catch
          // then reports a creation failure.
          stb_AuditAction.AppendFormat("<ENTITY_ID>{0}</ENTITY_ID>", DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
          if (!string.IsNullOrEmpty(DigitalAssetName))
          {
            stb_AuditAction.AppendFormat("<ENTITY_NAME>{0}</ENTITY_NAME>", DigitalAssetName);
          }
          stb_AuditAction.Append("<ADDITIONAL_INFORMATION/>");
          stb_AuditAction.Append("</AUDITLOG_DAM>");
          stb_AuditAction.Append("</AUDITLOG_DAM>");
          stb_AuditAction.Append("</AUDITLOG>");
          xml_AuditEntry = stb_AuditAction.ToString();
          obj_AuditEngine = new AuditsEngine.Audits(base.UserID, base.SessionID, base.Language, base.TenantName);
          ResultXML = obj_AuditEngine.StampAudit(ref xml_AuditEntry, true, "DIGITAL LIBRARY", "UPLOAD DIGITALASSET");
          // An audit failure is recorded but does not stop the method, so the final return carries
          // it even though the asset was created.
          if (!string.IsNullOrEmpty(ResultXML))
          {
            aleError.AppendError("DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED", GetType().ToString(), "CreateDigitalAsset", null, ResultXML);
          }
        }

        OperationResult = UpdateQMQueueObj.Xml;

        // The update queue runs only when its XML contains at least one INPUTXML/OPERATION, and
        // only after the insert queue has already been executed.
        if (OperationResult != null)
        {
          BusinessInfoValidationXmlDoc = new XmlDocument();
          BusinessInfoValidationXmlDoc.LoadXml(OperationResult);
          if (BusinessInfoValidationXmlDoc.SelectSingleNode("INPUTXML/OPERATION") != null)
          {
            ResultXML = OMIObj.Execute(ref OperationResult);
            if (ResultXML != null)
            {
              // A failure here is reported as a rendition failure; the insert operations have
              // already been executed by then.
              aleError.AppendError("DAMENGINE_DIGITALASSET_RENDITIONCREATIONFAILED", GetType().ToString(), "CreateDigitalAsset", null, ResultXML);
              ResultXML = aleError.ErrorCollectionXML;
              return ResultXML;
            }
          }
        }

        StringBuilder StringBuilderObj1 = new StringBuilder();
        // DigitalAssetID is set only on the versioning path, so a newly created asset is logged
        // with <DIGITALASSETID>0</DIGITALASSETID>.
        StringBuilderObj1.AppendFormat("<INPUTXML><SECTIONID>{0}</SECTIONID>", SectionID);
        StringBuilderObj1.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID.ToString());
        StringBuilderObj1.Append("</INPUTXML>");
        CommonFunctionsObj.LogEvent("CREATEDIGITALASSETINSECTION", StringBuilderObj1.ToString());
      }
      catch (Exception e)
      {
        // Any exception, including one from a missing node, is logged to exception tracing as
        // exception XML and returned as an error collection instead of being rethrown.
        aleError.AppendError("DAMENGINE_DIGITALASSET_CREATEDIGITALASSETFAILED", GetType().ToString(), "CreateDigitalAsset", e, null);
        ErrorXML = ALEngineError.PrepareExceptionXML(e);
        ExceptionTracing.LogError(base.TenantName, ErrorXML);
        ResultXML = aleError.ErrorCollectionXML;
        return ResultXML;
      }
      // Returns whatever errors were appended, such as an audit failure; the facet validation
      // wrapper treats a null or empty result as success.
      return aleError.ErrorCollectionXML;
    }

    /// <summary>
    /// Validates the facets in the input XML, creates the asset, and reports a validation error
    /// only when creation itself returned no error.
    /// </summary>
    public string CreateDigitalAssetWithFacetInfoValidation(bool EnableVersoning, ref string DigitalAssetXML)
    {
      string FacetInfoValidation = null;
      string Result = null;
      string ResultXML = null;
      string DigitalAssetID = null;
      string DigitalAssetName = null;
      StringBuilder StringBuilderObj = null;
      XPathDocument DigitalAssetXmlDoc = null;
      XPathNavigator DigitalAssetXmlNavigator = null;
      ALEngineError aleError = null;
      XPathNavigator xmlNavigator = null;

      try
      {
        aleError = new ALEngineError();

        // Validation may rewrite the XML through the ref argument, and creation runs whatever the
        // validation result is.
        FacetInfoValidation = Welbeza.Services.Engines.TMSEngine.TMEngine.ValidateFacetInformation("DIGITALASSET", ref DigitalAssetXML, base.UserID, base.Language, base.TenantName);
        Result = this.CreateDigitalAsset(EnableVersoning, ref DigitalAssetXML);
        // An asset that was created but failed facet validation still exists; the method then
        // returns a validation error that names it.
        if (string.IsNullOrEmpty(Result) && !string.IsNullOrEmpty(FacetInfoValidation))
        {
          // Reads the XML after CreateDigitalAsset has rewritten it, so the ID added during
          // creation is available here.
          DigitalAssetXmlDoc = new XPathDocument (new StringReader(DigitalAssetXML));
          DigitalAssetXmlNavigator = DigitalAssetXmlDoc.CreateNavigator();
          xmlNavigator = DigitalAssetXmlNavigator.SelectSingleNode("DIGITALASSET/DIGITALASSETID");
          if (xmlNavigator != null && !string.IsNullOrEmpty(xmlNavigator.Value))
          {
            DigitalAssetID = xmlNavigator.Value;
            
          }

          xmlNavigator = DigitalAssetXmlNavigator.SelectSingleNode("DIGITALASSET/NAME");
          if (xmlNavigator != null && !string.IsNullOrEmpty(xmlNavigator.Value))
          {
            DigitalAssetName = xmlNavigator.Value;

          }

          StringBuilderObj = new StringBuilder();
          // A missing ID is formatted as an empty DIGITALASSETID element rather than being left
          // out.
          StringBuilderObj.AppendFormat("<BUSINESSINFOVALIDATION><DIGITALASSET><DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID);
          if (!string.IsNullOrEmpty(DigitalAssetName))
          {
              StringBuilderObj.AppendFormat("<NAME>{0}</NAME>", (Welbeza.ALCommon.TrimAndReplaceSpecialChars(DigitalAssetName)));
          }
          // The validation text is passed through TrimAndReplaceSpecialChars before it is embedded
          // in the error XML.
          StringBuilderObj.AppendFormat("<FACETINFOVALIDATION>{0}</FACETINFOVALIDATION>",(Welbeza.ALCommon.TrimAndReplaceSpecialChars(FacetInfoValidation)));
          StringBuilderObj.Append("</DIGITALASSET></BUSINESSINFOVALIDATION>");
          
          aleError.AppendError("DAMENGINE_DIGITALASSET_FACETINFOVALIDATIONFAILED", GetType().ToString(), "CreateDigitalAssetWithBusinessInformationValidation", null, StringBuilderObj.ToString());
        }
        else
        {
          // Returns the creation result unchanged, whether it is an error or an empty result
          // because validation found nothing.
          return Result;
        }
      }
      catch (Exception e)
      {
        // Exceptions from validation, creation or XML parsing are traced and returned as an error
        // collection.
        aleError.AppendError("DAMENGINE_DIGITALASSET_CREATEDIGITALASSETWITHFACETINFOVALIDATION", GetType().ToString(), "CreateDigitalAssetWithFacetInfoValidation", e, null);
        ResultXML = ALEngineError.PrepareExceptionXML(e);
        ExceptionTracing.LogError(base.TenantName, ResultXML);
        ResultXML = aleError.ErrorCollectionXML;
        return ResultXML;
      }

      return aleError.ErrorCollectionXML;
    }
  }
  #endregion
}
