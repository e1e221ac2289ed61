using System;
using System.Collections.Specialized;
using Welbeza;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.MessageBoardEngine;
using System.IO;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines.DirectoryEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// CreateDigitalAssetHierarchy
        /// This function takes Digital Asset Node which has Content Revisions and Contents, and creates DigitalAsset, ContentRevision, Content instances in the system
        /// </summary>
        /// <param name="DigitalAssetNode"></param>
        /// <param name="ContentRevisionIDOfParentAsset"></param>
        /// <param name="VaultNode"></param>
        /// <param name="IsRootParent">Decides the ISCHILD value of the first asset</param>
        /// <param name="QMQueueObjWithTransaction "></param>
        /// <param name="QMQueueObjWithOutTransaction "></param>
        /// <returns>
        /// XML string Return structure = <ERRORLIST><ERROR/></ERRORLIST>
        /// </returns>
        private string CreateDigitalAssetHierarchy(XmlNode DigitalAssetNode, string ContentRevisionIDOfParentAsset, XmlNode VaultNode, bool IsRootParent, OperationQueue QMQueueObjWithTransaction, OperationQueue QMQueueObjWithOutTransaction)
        {
            #region declarations
            string ReturnValue = null;
            string ErrorXML = null;
            XmlDocument xmldoc = null;
            XmlNode ContentRevisionNode = null;
            XmlNode RenditionParentNode = null;
            XmlNode ChildNode = null;
            UInt64 DigitalAssetID = 0;
            UInt64 ContentRevisionID = 0;
            UInt64 AssetRenditionID = 0;
            XmlNodeList ChildList = null;
            XmlNode RenditionCollectionNode = null;
            XmlNode RenditionNode = null;
            XmlNode FileNode = null;
            XmlNode RelationNode = null;
            XmlNode FileSizeNode = null;
            // Set once a rendition's file does not fit the vault. It stays set for the rest of
            // this call, including later child assets handled by the same loop, so their
            // non-original renditions are then skipped with a disk-full error and no size check;
            // each recursive call starts with its own false value.
            bool IsDiskFull = false;
            UInt64 ActualFileSize = 0;
            XmlNodeList ImportDigitalAssetNodeList = null;
            XmlDocument XmlDoc = null;
            XmlNode Node = null;
            XmlNode ForumNode = null;
            XmlNode NodeName = null;
            System.Text.StringBuilder sbTopicTitle = null;
            string TopicTitle = null;
            XmlNode OwnerNode = null;
            string NameNodeValue = null;
            MessageBoard MessageBoardObj = null;
            string InXMLString = null;
            StringBuilder FileApndNameStrBldr = null;
            // Marks the pass that handles the last child, so that pass does not index
            // ImportDigitalAssetNodeList past its end when it would load the next node.
            bool IsLastChildCreated = false;
            string ErrorMessage = null;
            string RenditionType = null;
            string FileType = null; string Ext = null;
            // Collects this call's errors and is what the method returns; disk-full errors for
            // non-original renditions are appended here without stopping, so the returned XML can
            // carry them even when the remaining records were queued.
            ALEngineError HierarchyErrorObj = null;

            string LogicalPath = null;
            bool IsUsingMediaServer = false;
            DirectoryOperations DirectoryOperationsObj = null;
            string ForumID = null;
            string ReturnXML = null;
            string TotalUsedDiskSpaceXML = null;
            string UpdateDiskUsedSpaceXML = null;
            AssetRendition AssetRenditionHelperObj = null;

            // Holds the vault used-space update built for the current rendition; it is queued
            // right after that rendition's create operation, in the same queue.
            Operation QMQueueObjOperationAddForVaultSpace = null;
            #endregion
            try
            {
                // Helper used below to detect each rendition's file format for its composed file
                // name.
                AssetRenditionHelperObj = new AssetRendition(UserID, Language, TenantName);
                 FileApndNameStrBldr = new StringBuilder();
                 MessageBoardObj = new MessageBoard(UserID, Language, TenantName);
                 HierarchyErrorObj = new ALEngineError();
                
                // New elements are created from the document that owns the asset node so they can
                // be appended to it and to its descendants.
                xmldoc = DigitalAssetNode.OwnerDocument;
                // Direct child assets of this node. The loop below runs one pass more than this
                // list has entries: pass 0 handles this node itself and pass i handles child i-1,
                // e.g. two children give pass 0 (this node), pass 1 (child 0) and pass 2 (child
                // 1).
                ImportDigitalAssetNodeList = DigitalAssetNode.SelectNodes("PARENT_CHILDASSET/DIGITALASSET");

                // Reset for this call; each disk-full error path clears it and refills it with the
                // rendition name before appending its error.
                strdict_AdditionalInfo = new StringDictionary();


                // Each pass ends by loading the next child into DigitalAssetNode, so the node
                // handled on pass i is the one loaded at the end of pass i-1.
                for (int i = 0; i <= ImportDigitalAssetNodeList.Count; i++)
                {
                    // A non-null parent revision ID means this is a recursive call for an asset
                    // the caller has already queued for creation, so pass 0 only marks it as
                    // having children instead of creating it again. With no children that single
                    // pass queues nothing.
                    if (i == 0 && ContentRevisionIDOfParentAsset != null)
                    {
                        //Digital Asset Node is already existing in the system.
                        //We need not create now
                        //We will update the DigitalAsset with relations with ContentRevision 
                        //(DIGITALASSETFORRENDITION) and with underneath DigitalAsset (FORCONTENT)

                        if (ImportDigitalAssetNodeList.Count > 0)
                        {
                            // Works on a deep copy so that stripping it down to an ID and a
                            // HASCHILDS flag leaves the original node, and the child nodes already
                            // selected from it, in place.
                            DigitalAssetNode = DigitalAssetNode.CloneNode(true);

                            //We need DigitalAssetID to update HASCHILDS node
                            string DigitalAssetID1 = DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;

                            //Creating XML to update HASCHILDS node
                            DigitalAssetNode.RemoveAll();

                            // The update XML carries only the key and the changed field:
                            // DIGITALASSETID to find the record and HASCHILDS set to 1.
                            XmlNode ImportDigitalAssetNode = xmldoc.CreateElement("DIGITALASSETID");
                            ImportDigitalAssetNode.InnerText = DigitalAssetID1;
                            DigitalAssetNode.AppendChild(ImportDigitalAssetNode);

                            ImportDigitalAssetNode = xmldoc.CreateElement("HASCHILDS");
                            ImportDigitalAssetNode.InnerText = "1";
                            DigitalAssetNode.AppendChild(ImportDigitalAssetNode);

                            // Goes into the transactional queue ahead of the children's create
                            // operations added on the following passes.
                            OperObj = new Operation("ENTITY", "UPDATEDATA");
                            OperObj.AddParameter("INPUTXML", DigitalAssetNode.OuterXml);
                            QMQueueObjWithTransaction.AddOperation(OperObj);

                            // Loads the first child so that pass 1 creates it.
                            DigitalAssetNode = ImportDigitalAssetNodeList[i];
                        }
                    }
                    else
                    {
                        //Generating Unique IDs for all DigitalAsset, ContentRevision & 
                        //AssetRendition nodes (these respective nodes only - top nodes)) 
                        //and creating respective instances

                        if (i == ImportDigitalAssetNodeList.Count)
                        {
                            // Pass i equals the list count only for the last child, e.g. with
                            // three children pass 3 handles child 2, after which there is no next
                            // node to load.
                            IsLastChildCreated = true;
                        }

                        // An ID already in the input is reused as it is; only a missing one is
                        // taken from UniqueID and written back into the caller's XML, where the
                        // relation nodes and the recursive pass read it.
                        if (DigitalAssetNode.SelectSingleNode("DIGITALASSETID") == null)
                        {
                            ChildNode = xmldoc.CreateElement("DIGITALASSETID");
                            UniqueID.Read(ref DigitalAssetID);
                            ChildNode.InnerText = DigitalAssetID.ToString();
                            DigitalAssetNode.AppendChild(ChildNode);
                        }
                        else
                        {
                            // Convert.ToUInt64 throws on non-numeric or negative text, and the
                            // catch block reports that as a creation failure.
                            DigitalAssetID = Convert.ToUInt64(DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
                        }

                        // Children, which are handled on passes after the first, are linked to the
                        // parent's content revision rather than to the parent asset.
                        if (i != 0 && DigitalAssetNode.SelectSingleNode("CONTENTREVISION_CHILDASSET") == null)
                        {
                            // The value is the parent revision ID: in a root call it was recorded
                            // from the root's revision on pass 0, and in a recursive call it is
                            // the ID passed in.
                            RelationNode = xmldoc.CreateElement("CONTENTREVISION_CHILDASSET");
                            ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                            ((XmlElement)RelationNode).SetAttribute("PARENTID", "TRUE");
                            RelationNode.InnerText = ContentRevisionIDOfParentAsset;
                            DigitalAssetNode.AppendChild(RelationNode);
                        }

                        // Each default below is applied only where the input lacks the node, so
                        // values supplied by the import are kept. NEXTVERSIONNUMBER starts at 2
                        // because the first content revision is created with VERSIONNUMBER 1.
                        if (DigitalAssetNode.SelectSingleNode("NEXTVERSIONNUMBER") == null)
                        {
                            ChildNode = xmldoc.CreateElement("NEXTVERSIONNUMBER");
                            ChildNode.InnerText = "2";//incrementing version value by 1
                            DigitalAssetNode.AppendChild(ChildNode);
                        }
                        
                        if (DigitalAssetNode.SelectSingleNode("DIGITALASSET_OWNER") == null)
                        {              
                            //We will set current user as owner
                            OwnerNode = xmldoc.CreateElement("DIGITALASSET_OWNER");
                            ((XmlElement)OwnerNode).SetAttribute("TYPE", "RELATION");
                            OwnerNode.InnerText = UserID.ToString();

                            DigitalAssetNode.AppendChild(OwnerNode);
                        }

                        if (DigitalAssetNode.SelectSingleNode("DATECATALOGED") == null)
                        {
                            //Set created date for DigitalAsset
                            ChildNode = xmldoc.CreateElement("DATECATALOGED");
                            ChildNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                            DigitalAssetNode.AppendChild(ChildNode);
                        }

                        if (DigitalAssetNode.SelectSingleNode("ISCHILD") == null)
                        {
                            //Set ischild value as 0 (0 - Parent, 1 - Child)
                            ChildNode = xmldoc.CreateElement("ISCHILD");
                            // Only pass 0 of a call with IsRootParent true gives 0. Every child,
                            // and the root of a call with IsRootParent false, gets 1. Recursive
                            // calls never reach this on pass 0, since that pass takes the update
                            // branch.
                            if (i == 0 && IsRootParent == true)
                                ChildNode.InnerText = "0";
                            else
                                ChildNode.InnerText = "1";
                            DigitalAssetNode.AppendChild(ChildNode);
                        }

                        if (DigitalAssetNode.SelectSingleNode("HASCHILDS") == null)
                        {
                            //Set haschilds value as 1 if assets has childs (0 - No Child, 1 - Has Child)
                            ChildNode = xmldoc.CreateElement("HASCHILDS");
                            // Decided from this node's own nested PARENT_CHILDASSET/DIGITALASSET
                            // entries, which the recursive call creates later.
                            if (DigitalAssetNode.SelectSingleNode("PARENT_CHILDASSET/DIGITALASSET") != null)
                                ChildNode.InnerText = "1";
                            else
                                ChildNode.InnerText = "0";

                            DigitalAssetNode.AppendChild(ChildNode);
                        }

                        // CREATEDON and LASTUPDATEDON both start at the current date when the
                        // input gives none.
                        if (DigitalAssetNode.SelectSingleNode("CREATEDON") == null)
                        {
                            //  date which displayed in assetInfo(Default sort column)
                            ChildNode = xmldoc.CreateElement("CREATEDON");
                            ChildNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                            DigitalAssetNode.AppendChild(ChildNode);
                        }
                        if (DigitalAssetNode.SelectSingleNode("LASTUPDATEDON") == null)
                        {
                            ChildNode = xmldoc.CreateElement("LASTUPDATEDON");
                            ChildNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                            DigitalAssetNode.AppendChild(ChildNode);
                        }
                        // A new asset starts with a download count of zero.
                        if (DigitalAssetNode.SelectSingleNode("DOWNLOADCOUNT") == null)
                        {
                            ChildNode = xmldoc.CreateElement("DOWNLOADCOUNT");
                            ChildNode.InnerText = "0";
                            DigitalAssetNode.AppendChild(ChildNode);
                        }
                

                        // Holds this asset's content revision and, under it, the renditions.
                        ContentRevisionNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");

                        if (ContentRevisionNode != null)
                        {
                            // The revision element is expected inside
                            // DIGITALASSET_CONTENTREVISION; if it is absent the lookups on it
                            // throw, and the catch block reports a creation failure.
                            RenditionParentNode = ContentRevisionNode.SelectSingleNode("CONTENTREVISION");

                            // Revision IDs are written into the caller's XML before the node is
                            // cloned further down, so the recursive loop at the end can read each
                            // child's CONTENTREVISIONID from the original tree.
                            if (RenditionParentNode.SelectSingleNode("CONTENTREVISIONID") == null)
                            {
                                ChildNode = xmldoc.CreateElement("CONTENTREVISIONID");
                                UniqueID.Read(ref ContentRevisionID);
                                ChildNode.InnerText = ContentRevisionID.ToString();
                                RenditionParentNode.AppendChild(ChildNode);
                            }
                            else
                            {
                                ContentRevisionID = Convert.ToUInt64(RenditionParentNode.SelectSingleNode("CONTENTREVISIONID").InnerText);
                            }

                            // In a root call the root's revision ID is remembered here, so the
                            // children created on later passes are linked to it.
                            if (i == 0 && ContentRevisionIDOfParentAsset == null)
                            {
                                ContentRevisionIDOfParentAsset = ContentRevisionID.ToString();
                            }


                            if (RenditionParentNode.SelectSingleNode("MODIFIEDON") == null)
                            {
                                //Set modified date for ContentRevision
                                ChildNode = xmldoc.CreateElement("MODIFIEDON");
                                ChildNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                                RenditionParentNode.AppendChild(ChildNode);
                            }

                            if (RenditionParentNode.SelectSingleNode("DATECREATED") == null)
                            {
                                //Set created date for ContentRevision
                                ChildNode = xmldoc.CreateElement("DATECREATED");
                                ChildNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                                RenditionParentNode.AppendChild(ChildNode);
                            }

                            if (RenditionParentNode.SelectSingleNode("VERSIONNUMBER") == null)
                            {
                                //We need to create VersionNumber with 1 at creation (it will update at every revision)
                                //VersionNumber will update when Adding a new revision at Add Revision (AddContentRevision) only

                                ChildNode = xmldoc.CreateElement("VERSIONNUMBER");
                                ChildNode.InnerText = "1";
                                RenditionParentNode.AppendChild(ChildNode);

                            }

                            // Points the asset at this revision as its current one, unless the
                            // input already names a current revision.
                            if (DigitalAssetNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION") == null)
                            {
                                RelationNode = xmldoc.CreateElement("DIGITALASSET_CURRENTREVISION");
                                ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                                RelationNode.InnerText = ContentRevisionID.ToString();
                                DigitalAssetNode.AppendChild(RelationNode);
                            }

                            // The revision creator defaults to the calling user.
                            if (RenditionParentNode.SelectSingleNode("CONTENTREVISION_CREATOR") == null)
                            {
                                RelationNode = xmldoc.CreateElement("CONTENTREVISION_CREATOR");
                                ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                                RelationNode.InnerText = UserID.ToString();
                                RenditionParentNode.AppendChild(RelationNode);
                            }

                            // Each rendition gets its ID and its links to the asset here, on the
                            // original nodes, before the rendition loop below works on a copy that
                            // inherits these additions.
                            ChildList = RenditionParentNode.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION");

                            foreach (XmlNode childNodes in ChildList)
                            {
 
                                // A rendition without RENDITIONTYPE makes the type checks below
                                // throw, which ends the call through the catch block.
                                if (childNodes.SelectSingleNode("ASSETRENDITIONID") == null)
                                {
                                    ChildNode = xmldoc.CreateElement("ASSETRENDITIONID");
                                    UniqueID.Read(ref AssetRenditionID);
                                    ChildNode.InnerText = AssetRenditionID.ToString();
                                    childNodes.AppendChild(ChildNode);
                                }

                                //Taking care of the thumbnail in the system (therefore binding the latest rendition)
                                if (childNodes.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "THUMBNAIL")
                                {
                                    // The type test upper-cases RENDITIONTYPE, so 'Thumbnail' and
                                    // 'THUMBNAIL' both match. The link is added to the rendition
                                    // and holds the asset's ID, and each thumbnail rendition in
                                    // the list gets its own.
                                    RelationNode = xmldoc.CreateElement("DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)RelationNode).SetAttribute("PARENTID", "TRUE");
                                    RelationNode.InnerText = DigitalAssetID.ToString();
                                    childNodes.AppendChild(RelationNode);
                                }

                                //Taking care of the original in the system (therefore binding the latest rendition)
                                if (childNodes.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                                {
                                    // Same pattern for original renditions, linking each one to
                                    // the asset by DigitalAssetID.
                                    RelationNode = xmldoc.CreateElement("DIGITALASSET_CURRENTORIGINALRENDITION");
                                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)RelationNode).SetAttribute("PARENTID", "TRUE");
                                    RelationNode.InnerText = DigitalAssetID.ToString();
                                    childNodes.AppendChild(RelationNode);
                                }

                                //Taking care of the Preview in the system (therefore binding the latest rendition)
                                if (childNodes.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "PREVIEW")
                                {
                                    RelationNode = xmldoc.CreateElement("DIGITALASSET_CURRENTPREVIEWRENDITION");
                                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)RelationNode).SetAttribute("PARENTID", "TRUE");
                                    RelationNode.InnerText = DigitalAssetID.ToString();
                                    childNodes.AppendChild(RelationNode);
                                }
                            }
                        }

                        #region Renditions for each ContentRevision
                        // Works on the revision node found above, queuing its renditions first and
                        // then the revision itself.
                        if (RenditionParentNode != null)
                        {
                            // Renditions are consumed from this copy one at a time; removing them
                            // here leaves the caller's tree, which the recursive pass still reads,
                            // untouched.
                            RenditionParentNode = RenditionParentNode.CloneNode(true);

                            // Used as the parent for the RemoveChild calls; it belongs to the
                            // copy, so removals only shrink the copy.
                            RenditionCollectionNode = RenditionParentNode.SelectSingleNode("CONTENTREVISION_RENDITION");

                            // Each pass takes the first remaining rendition and ends by removing
                            // it, so the loop stops once the collection is empty; e.g. three
                            // renditions give three passes, and the fourth check breaks out.
                            while (RenditionCollectionNode != null)
                            {
                                if (RenditionParentNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION") == null)
                                    break; //Break the loop as we have traversed all the renditions 

               
                                RenditionNode = RenditionParentNode.SelectSingleNode("CONTENTREVISION_RENDITION/ASSETRENDITION");

                                //Before operation, check if parent has check free space            
                                if (!IsDiskFull || RenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                                {
                                    // CheckforUsingMediaServer receives FileNode by reference and
                                    // may replace it, so PATH is read only after it returns.
                                    FileNode = RenditionNode.SelectSingleNode("FILESYSTEM/FILE");
                                    IsUsingMediaServer = CommonFunctionsObj.CheckforUsingMediaServer(VaultNode, ref FileNode);
                                    LogicalPath = FileNode.SelectSingleNode("PATH").InnerText;// fetching logical path
                                    DirectoryOperationsObj = new DirectoryOperations(UserID, Language, TenantName, IsUsingMediaServer);
                                    // The source file's size drives both the vault space check and
                                    // the FILESIZE default.
                                    ErrorXML = DirectoryOperationsObj.GetFileSize(LogicalPath, ref ActualFileSize);//gets file size of the source file
                                    // A failed size read stops the whole call. This path adds its
                                    // error to the class-level ALEngineErrorObj and returns that
                                    // collection instead of HierarchyErrorObj's.
                                    if (ErrorXML != null)
                                    {
                                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_GETFILESIZE", this.GetType().ToString(),
                                            "CreateAssetRendition", null, ErrorXML);
                                        ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                                        return ReturnValue;
                                    }
                                     

                                    // if the size of the asset is > Available diskusage give error and return null(diskfull)    
                                    if (!Vault.CheckIfDiskSpaceAvailable(ActualFileSize, ref VaultNode))
                                    {
                                        // From here on in this call, non-original renditions take
                                        // the disk-full branch without a size check.
                                        IsDiskFull = true;
                                        CommonFunctionsObj.FormExtraInformationNode(RenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText, RenditionNode.SelectSingleNode("NAME").InnerText, "");
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("ASSETRENDITIONNAME", RenditionNode.SelectSingleNode("NAME").InnerText);
                                        HierarchyErrorObj.AppendError("DAMENGINE_DIGITALASSET_DISKISFULL",
                                            this.GetType().ToString(), "CreateDigitalAssetHierarchy", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null);
                                        // An original rendition that does not fit ends the call
                                        // with both a disk-full and an original-creation-failed
                                        // error; any other rendition is dropped and the loop moves
                                        // on.
                                        if (RenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                                        {
                                            CommonFunctionsObj.FormExtraInformationNode(RenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText, RenditionNode.SelectSingleNode("NAME").InnerText, "");
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("ASSETRENDITIONNAME", RenditionNode.SelectSingleNode("NAME").InnerText);
                                            HierarchyErrorObj.AppendError("DAMENGINE_DIGITALASSET_ORIGINALRENDITIONCREATIONFAILED",
                                           this.GetType().ToString(), "CreateDigitalAssetHierarchy", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null);
                                            ReturnValue = HierarchyErrorObj.ErrorCollectionXML;
                                            return ReturnValue;
                                        }
                                        // Removed here because the continue skips the removal at
                                        // the end of the loop body; without it the loop would take
                                        // the same rendition again.
                                        RenditionCollectionNode.RemoveChild(RenditionNode);
                                        UpdateDiskUsedSpaceXML = null;
                                        continue;
                                    }

                                    //Create/Update nodes
                                    RelationNode = xmldoc.CreateElement("CONTENTREVISION_RENDITION");
                                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                                    // Links the rendition to its content revision by the revision
                                    // ID set above.
                                    RelationNode.InnerText = ContentRevisionID.ToString();
                                    RenditionNode.AppendChild(RelationNode);

                                    //Renditionfile size will be updated at rendition file move                             
                                    if (RenditionNode.SelectSingleNode("FILESIZE") == null)
                                    {
                                        // FILESIZE defaults to the measured size only when the
                                        // input has none.
                                        FileSizeNode = xmldoc.CreateElement("FILESIZE");
                                        FileSizeNode.InnerText = ActualFileSize.ToString();
                                        RenditionNode.AppendChild(FileSizeNode);
                                    }
                                    
                                    
                                    //Compose name and setting as replacement for the name node
                                    //Ex: For ABC.JPG, name will be ABC.Thumbnail.3656354.jpg (for first rendition)
                                    FileApndNameStrBldr.Remove(0, FileApndNameStrBldr.Length);

                                    // The buffer is reused across renditions and was cleared just
                                    // above, so each name starts empty. Examples: NAME
                                    // 'photo.png', type 'Preview', ID 42 and no detected format
                                    // give 'photo.png.Preview.42.png'; NAME 'photo' gives
                                    // 'photo.Preview.42'; a thumbnail always ends in JPEG, e.g.
                                    // 'ABC.JPG.Thumbnail.42.JPEG'.
                                    NameNodeValue = RenditionNode.SelectSingleNode("NAME").InnerText;
                                    RenditionType = RenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText;
                                    // GetFileFormat receives the rendition by reference together
                                    // with the file's logical path; an empty result falls back to
                                    // the extension taken from NAME.
                                    FileType = AssetRenditionHelperObj.GetFileFormat(ref RenditionNode, LogicalPath);

                                    // Thumbnails ignore the detected format and always get JPEG as
                                    // the last name part.
                                    if (RenditionType.ToUpper() == "THUMBNAIL")
                                    {
                                        FileType = "JPEG";
                                    }

                                    if (FileType == "")
                                    {
                                        Ext = string.Empty;
                                        if (NameNodeValue.Contains("."))
                                        {
                                            // Path.GetExtension returns the text from the last
                                            // dot, e.g. '.png', and the Substring drops that dot.
                                            // A name ending in a dot gives an empty extension, so
                                            // the three-part form is used.
                                            Ext = Path.GetExtension(NameNodeValue);
                                            Ext = Ext.Substring(Ext.LastIndexOf('.') + 1);
                                        }

                                        if (string.IsNullOrEmpty(Ext))
                                        {
                                            FileApndNameStrBldr.AppendFormat("{0}.{1}.{2}", NameNodeValue, RenditionType, RenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText);
                                        }
                                        else
                                        {
                                            FileApndNameStrBldr.AppendFormat("{0}.{1}.{2}.{3}", NameNodeValue, RenditionType, RenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText, Ext);
                                        }
                                    }
                                    else
                                    {
                                        FileApndNameStrBldr.AppendFormat("{0}.{1}.{2}.{3}", NameNodeValue, RenditionType, RenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText, FileType);
                                    }

                                    // The composed name replaces the rendition's NAME and, further
                                    // down, the actual file's NAME, so both carry the same name.
                                    RenditionNode.SelectSingleNode("NAME").InnerText = FileApndNameStrBldr.ToString();

                                    // Only the file entry whose FIELDNAME is ACTUALFILE gets the
                                    // vault mount point and the update; a rendition without such
                                    // an entry keeps its file nodes as they are.
                                    FileNode = RenditionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");
                                    if (FileNode != null)
                                    {
                                        ((XmlElement)FileNode).SetAttribute("MountPoint", VaultNode.SelectSingleNode("MOUNTPOINT").InnerText);
                                        // UpdateFileNode receives the node by reference together
                                        // with the vault; on error the call ends, again reporting
                                        // through ALEngineErrorObj.
                                        ErrorXML = CommonFunctionsObj.UpdateFileNode(ref FileNode,VaultNode);                           
                                        if (ErrorXML != null)
                                        {
                                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MOVEFILE", this.GetType().ToString(),
                                                "CreateDigitalAssetHierarchy", null, ErrorXML);
                                            ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                                            return ReturnValue;
                                        }
                                        // Set after UpdateFileNode returns, so that call works on
                                        // the node with its incoming NAME.
                                        FileNode.SelectSingleNode("NAME").InnerText = FileApndNameStrBldr.ToString();
                                    }
                                    //create assetrendtion operation
                                    OperObj = new Operation("ENTITY", "CREATEDATA");
                                    // Serialized only now, after the name, size, relation and file
                                    // changes, so the create operation carries all of them.
                                    OperObj.AddParameter("INPUTXML", RenditionNode.OuterXml);

                                    #region Vault Space Update
                                    // Computes the vault's used space after adding this file's
                                    // size. A vault update operation is built only when this
                                    // reports no error and produces update XML.
                                    TotalUsedDiskSpaceXML = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(VaultNode.SelectSingleNode("VAULTID").InnerText, ActualFileSize, "ADD", ref UpdateDiskUsedSpaceXML);
                                    if (String.IsNullOrEmpty(TotalUsedDiskSpaceXML) && !String.IsNullOrEmpty(UpdateDiskUsedSpaceXML))
                                    {
                                        QMQueueObjOperationAddForVaultSpace = new Operation("ENTITY", "UPDATE");
                                        QMQueueObjOperationAddForVaultSpace.AddParameter("INPUTXML", UpdateDiskUsedSpaceXML);
                                    }
                                    #endregion Vault Space Update


                                    // Original renditions go into the transactional queue together
                                    // with their space update, as the revision and asset records
                                    // do; all other renditions go into the non-transactional
                                    // queue.
                                    if (RenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                                    {
                                        QMQueueObjWithTransaction.AddOperation(OperObj);
                                        QMQueueObjWithTransaction.AddOperation(QMQueueObjOperationAddForVaultSpace);
                                    }
                                    else
                                    {
                                        QMQueueObjWithOutTransaction.AddOperation(OperObj);
                                        QMQueueObjWithOutTransaction.AddOperation(QMQueueObjOperationAddForVaultSpace);
                                    }
                                    


                                }
                                else
                                {
                                    // Reached for non-original renditions once the disk is known
                                    // to be full: the rendition is only reported, not created, and
                                    // is removed below like any other.
                                    CommonFunctionsObj.FormExtraInformationNode(RenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText, RenditionNode.SelectSingleNode("NAME").InnerText, "");
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("ASSETRENDITIONNAME", RenditionNode.SelectSingleNode("NAME").InnerText);
                                    HierarchyErrorObj.AppendError("DAMENGINE_DIGITALASSET_DISKISFULL",
                                        this.GetType().ToString(), "CreateDigitalAssetHierarchy", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null);
                                }
                                RenditionCollectionNode.RemoveChild(RenditionNode);
                                // Cleared so that the next rendition's check sees only what the
                                // next GetTotalUsedDiskSpaceXml call writes.
                                UpdateDiskUsedSpaceXML = null;
                            }

                            // The emptied rendition collection is taken out of the copy, so the
                            // revision record is created without nested renditions.
                            if (RenditionCollectionNode != null)
                            {
                                RenditionParentNode.RemoveChild(RenditionCollectionNode);
                            }

                            // Links the revision to its asset by DigitalAssetID.
                            RelationNode = xmldoc.CreateElement("DIGITALASSET_CONTENTREVISION");
                            ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                            ((XmlElement)RelationNode).SetAttribute("PARENTID", "TRUE");
                            RelationNode.InnerText = DigitalAssetID.ToString();
                            RenditionParentNode.AppendChild(RelationNode);

                            // The revision is queued after its original renditions and before the
                            // asset itself.
                            OperObj = new Operation("ENTITY", "CREATEDATA");
                            OperObj.AddParameter("INPUTXML", RenditionParentNode.OuterXml);
                            QMQueueObjWithTransaction.AddOperation(OperObj);

                            // The asset node is copied before its revision sub-tree is removed, so
                            // that sub-tree stays in the caller's tree, where the recursive pass
                            // reads child revision IDs; the copy is what gets queued.
                            DigitalAssetNode = DigitalAssetNode.CloneNode(true);

                            // The copy loses its revision sub-tree so the asset record is created
                            // without the revision that was just queued separately.
                            ContentRevisionNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
                            if (ContentRevisionNode != null)
                            {
                                DigitalAssetNode.RemoveChild(ContentRevisionNode);
                            }

                        }
                        #endregion Renditions for each ContentRevision


                        if (DigitalAssetNode.SelectSingleNode("DIGITALASSET_TOPIC") == null)
                        {
                            #region Find MessageBoard and Forum
                            // The search reads the FORUMID of forums titled DAM_FORUM under the
                            // message board titled DAM_MESSAGEBOARD. Sorting by FORUMID ascending
                            // with a result size of 1 picks the lowest ID when several match.
                            SearchObj = new SearchHelper(UserID, Language, TenantName);
                            SearchObj.SearchAllFacets = false;
                            SearchObj.SortColumnName = "FORUMID";
                            SearchObj.SortOrder = "ASC";
                            SearchObj.MaxResultSize = 1;
                            SearchObj.Init("FORUM", "ENTITY");
                            SearchObj.AddFilter("MESSAGEBOARDTITLE", "EQUALTO", "DAM_MESSAGEBOARD", false, "FORUM.MESSAGEBOARDFORUM");
                            SearchObj.AddFilter("FORUMTITLE", "EQUALTO", "DAM_FORUM", false, "FORUM");
                            SearchObj.AddFields("FORUMID", null, "FORUM");

                            ReturnXML = null;
                            // A failed search ends the call with a forum-read error.
                            ErrorXML = SearchObj.DoSearch(ref ReturnXML);

                            if (ErrorXML != null)
                            {
                                HierarchyErrorObj.AppendError("DAMENGINE_DIGITALASSET_FORUMEADFAILED", this.GetType().ToString(),
                                    "CreateDigitalAssetHierarchy", null, ErrorXML);
                                ReturnValue = HierarchyErrorObj.ErrorCollectionXML;
                                return ReturnValue;
                            }
                            #endregion

                            #region Topic creation XML Compose
                            //-------------Forming the topic-------------------------
                            XmlDoc = new XmlDocument();
                            // The topic XML is built in its own document, loaded from the search
                            // result and kept apart from the asset's document.
                            sbTopicTitle = new System.Text.StringBuilder();
                            XmlDoc.LoadXml(ReturnXML);

                            NodeName = DigitalAssetNode.SelectSingleNode("NAME");
                            if (NodeName != null)
                            {
                                TopicTitle = NodeName.InnerText;
                            }

                            // If no forum matched, this lookup is null and the InnerText access
                            // throws, which the catch block reports as a creation failure.
                            ForumID = XmlDoc.SelectSingleNode("FORUMCOLLECTION/FORUM/FORUMID").InnerText;

                            Node = XmlDoc.CreateElement("TOPIC");

                            // The title joins the asset NAME and its ID with an underscore, e.g.
                            // NAME 'Logo' and ID 1234 give 'Logo_1234'.
                            sbTopicTitle.AppendFormat("{0}_{1}", TopicTitle, DigitalAssetID);

                            ForumNode = XmlDoc.CreateElement("TOPICTITLE");
                            ForumNode.InnerText = sbTopicTitle.ToString();
                            Node.AppendChild(ForumNode);

                            ForumNode = XmlDoc.CreateElement("TOPICSTATUS");
                            ForumNode.InnerText = "Active";
                            Node.AppendChild(ForumNode);

                            ForumNode = XmlDoc.CreateElement("TOPICOWNER");
                            ((XmlElement)ForumNode).SetAttribute("TYPE", "RELATION");
                            ForumNode.InnerText = UserID.ToString();
                            Node.AppendChild(ForumNode);

                            ForumNode = XmlDoc.CreateElement("FORUMTOPIC");
                            ((XmlElement)ForumNode).SetAttribute("TYPE", "RELATION");
                            ForumNode.InnerText = ForumID;
                            Node.AppendChild(ForumNode);

                            ForumNode = XmlDoc.CreateElement("DIGITALASSET_TOPIC");
                            ((XmlElement)ForumNode).SetAttribute("TYPE", "RELATION");
                            // The link to the asset is held on the topic record, with the asset's
                            // ID as its value.
                            ForumNode.InnerText = DigitalAssetID.ToString();
                            Node.AppendChild(ForumNode);

                            InXMLString = Node.OuterXml;
                            // The topic is created at once through MessageBoard instead of being
                            // added to either queue.
                            ErrorXML = MessageBoardObj.CreateTopic(ref InXMLString);

                            if (ErrorXML != null)
                            {
                                HierarchyErrorObj.AppendError("DAMENGINE_DIGITALASSET_TOPICCREATIONFAILED", this.GetType().ToString(),
                                    "CreateDigitalAssetHierarchy", null, ErrorXML);
                                ReturnValue = HierarchyErrorObj.ErrorCollectionXML;
                                return ReturnValue;
                            }
                            #endregion Topic creation XML Compose
                        }

                        // On the first pass the nested child assets are removed from the record to
                        // be created; each child gets its own create operation on a later pass.
                        if (i == 0 && DigitalAssetNode.SelectSingleNode("PARENT_CHILDASSET") != null)
                        {
                            DigitalAssetNode.RemoveChild(DigitalAssetNode.SelectSingleNode("PARENT_CHILDASSET"));
                        }

                        // For each asset, its create operation is the last one queued, after its
                        // original renditions and its revision.
                        OperObj = new Operation("ENTITY", "CREATEDATA");
                        OperObj.AddParameter("INPUTXML", DigitalAssetNode.OuterXml);
                        QMQueueObjWithTransaction.AddOperation(OperObj);
                        // Loads child i, which the next pass handles.
                        if (!IsLastChildCreated)
                        {
                            DigitalAssetNode = ImportDigitalAssetNodeList[i];
                        }

                    }
                }

                //Creating nested Child DigitalAssets
                for (int i = 0; i < ImportDigitalAssetNodeList.Count; i++)
                {
                    // Each child's revision ID, set during the passes above, becomes the parent
                    // revision ID of the recursive call. That call links the child's own children
                    // to it and, when there are any, marks the child with HASCHILDS 1. A child
                    // with no revision ID makes this lookup throw, and the catch block reports a
                    // failure.
                    ContentRevisionIDOfParentAsset = ImportDigitalAssetNodeList[i].SelectSingleNode("DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                    // IsRootParent is false here, and the same two queue objects are passed on, so
                    // every level adds to the same operation lists.
                    ReturnXML = CreateDigitalAssetHierarchy(ImportDigitalAssetNodeList[i], ContentRevisionIDOfParentAsset, VaultNode,
                            false,QMQueueObjWithTransaction,QMQueueObjWithOutTransaction);

                    // The first child subtree that returns a non-null error string ends the loop,
                    // and its errors are returned as they are.
                    if (ReturnXML != null)
                    {
                        return ReturnXML;
                  
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as one from a missing node or a bad number, is recorded,
                // logged for the tenant and returned in the error collection.
                HierarchyErrorObj.AppendError("DAMENGINE_DIGITALASSET_CREATEDIGITALASSETFAILED", this.GetType().ToString(), "CreateDigitalAssetHierarchy", e, null);

                ErrorMessage = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, ErrorMessage);

                ReturnValue = HierarchyErrorObj.ErrorCollectionXML;
                return ReturnValue;
            }

            // Also reached on success; the recursive call site above treats any non-null value as
            // a failure.
            return HierarchyErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// It will gathers children by going thru every section having AssemblyInstance,Content and Discussion as sub-childrens
        /// </summary>
        /// <param name="ParentDigitalAssetID"></param>
        /// <param name="CurrentSectionID"></param>
        /// <param name="TargetSectionID"></param>
        /// <param name="TargetSectionPath"></param>
        /// <param name="AssemblyNode"></param>
        /// <returns>
        /// XML string Return structure = "<ERRORLIST><ERROR/><ERROR/></ERRORLIST>"
        /// </returns>
        private string MoveChildAssets(string ParentDigitalAssetID, string CurrentSectionID, string TargetSectionID, string TargetSectionPath, XmlNode AssemblyNode,OperationQueue QMQueueObj)
        {
            #region declartion
            string ReturnValue = null;
            XmlDocument ReturnXmlDoc = null;
            XmlNodeList ChildContentNodeList = null;
            UInt64 AssemblyUID = 0;
            string ContentRevisionIDXML = null; 
            string ErrorMessage = null;
            XmlNodeList ContentRevisionNodeList = null;
         
            #endregion
            try
            {
                // Holds the search result for this level only; each recursive call gets its own
                // document.
                ReturnXmlDoc = new XmlDocument();
             
                #region Get all ContentRevisions related to parent asset
                // Finds every content revision linked to the parent asset through
                // DIGITALASSET_CONTENTREVISION and, for each one, the IDs of child assets linked
                // through CONTENTREVISION_CHILDASSET.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
        
                SearchObj.Init("CONTENTREVISION", "ENTITY");

                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ParentDigitalAssetID,false,
                    "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");

                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");

                ContentRevisionIDXML = null;
                // ErrorXML here is the instance member, not a local. A failed search ends this
                // level with a revision-read error.
                ErrorXML = SearchObj.DoSearch(ref ContentRevisionIDXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CONTENTREVISIONREADFAILED", this.GetType().ToString(),
                        "Move", null, ErrorXML);
                    ReturnValue = ALEngineErrorObj.ErrorCollectionXML;

                    return ReturnValue;
                }
                #endregion


                ReturnXmlDoc.LoadXml(ContentRevisionIDXML);
                // Each result row is a CONTENTREVISION, with its child asset IDs nested under
                // CONTENTREVISION_CHILDASSET/DIGITALASSET.
                ContentRevisionNodeList = ReturnXmlDoc.SelectNodes("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
 


                foreach (XmlNode ContentRevisionNode in ContentRevisionNodeList)
                {
                    // Direct children of one revision; a revision with none yields an empty list,
                    // and nothing is queued for it.
                    ChildContentNodeList = ContentRevisionNode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID");

                    // Now Extracting all immediate children's in this way
                    foreach (XmlNode ChildContentNode in ChildContentNodeList)
                    {
                        #region AssemblyUpdate

                        #region Update AssemblyInstance child content, whereever exist if any
                        // AssemblyNode is reused for every child: its CONTAINSID and ASSEMBLYID
                        // are overwritten each time, and the operation copies it through OuterXml
                        // at that moment, so operations already queued keep their own values.
                        AssemblyNode.SelectSingleNode("CONTAINSID").InnerText = ChildContentNode.InnerText;
                        // Queued before the new association, so the child's SECTION_DIGITALASSET
                        // link to CurrentSectionID is removed first in queue order.
                        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                        OperObj.AddParameter("CONTAINERID", CurrentSectionID);
                        OperObj.AddParameter("CONTAINSID", ChildContentNode.InnerText);
                        OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_DIGITALASSET");
                        QMQueueObj.AddOperation(OperObj);                     

                        // Each association gets a fresh ASSEMBLYID from UniqueID.
                        UniqueID.Read(ref AssemblyUID);
                        AssemblyNode.SelectSingleNode("ASSEMBLYID").InnerText = AssemblyUID.ToString();

                        // Apart from CONTAINSID and ASSEMBLYID, the association uses whatever the
                        // caller placed in AssemblyNode.
                        OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                        OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                        #endregion Update AssemblyInstance child content, whereever exist if any

                        #endregion AssemblyUpdate

                        // Descends depth first, so a grandchild's operations follow its parent's
                        // in the queue. Errors from deeper levels reach the caller through the
                        // shared ALEngineErrorObj collection, which every level returns.
                        MoveChildAssets(ChildContentNode.InnerText, CurrentSectionID, TargetSectionID, TargetSectionPath, AssemblyNode,QMQueueObj);//recursively browse children
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as one raised when AssemblyNode lacks a CONTAINSID or
                // ASSEMBLYID child, are added to the shared error collection and logged for the
                // tenant.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveChildAssets", e, null);

                ErrorMessage = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, ErrorMessage);
              
                ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnValue;
            }

            // Returns the shared collection, which holds errors added by this call, by deeper
            // levels and by any earlier use of ALEngineErrorObj.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

    }

}
