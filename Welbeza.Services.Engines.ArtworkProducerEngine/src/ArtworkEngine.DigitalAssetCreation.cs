/*
 * Registers an original file, plus optional preview and thumbnail renditions, as a new digital
 * asset record and links it to a section, a discussion topic and optionally an artwork. The first
 * overload only works out the thumbnail's height and width, from the media output XML or else from
 * the image file, and then hands everything to the second overload. The second overload looks up a
 * forum ID and a vault mount point, builds one DIGITALASSET XML document and submits it as a
 * single CREATEDATA operation. On success it returns the new asset ID through the ref parameter
 * and then increments the section's DAM count. Both overloads return null on success or an error
 * message string.
 */
#region ************ Namespaces *****************
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data;
using System.Text;
using System.IO;
using System.Security;
using System.Drawing;
using Welbeza;
using Welbeza.Framework;
#endregion
namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// ArtworkEngine is being used to handle requests from Artwork Producer UI.
    /// </summary>
    public partial class ArtworkEngine : ALBaseEngine
    {
        /// <summary>
        /// Returns whatever the second overload returns: null on success or an error message.
        /// Thumbnail dimensions are only looked up when a thumbnail path is given; otherwise both
        /// stay null and the thumbnail rendition carries no HEIGHT or WIDTH.
        /// </summary>
        private string CreateDigitalAsset(XPathNavigator xpOutPutXMLNav, string OrgFilePath, string OrgFileFormat, string PrvFilePath, string PrvFileFormat, string ThbFilePath, string ThbFileFormat, string SectionID, string ArtworkID, string RelationshipName, string AssetDesc, ref string DigitalAssetID)
        {
            // Get Thumbnail Height and Width from MediaCenterResponse XML
            string ThumbnailHeight = null;
            string ThumbnailWidth = null;
            string ModDateTime = null;
            string TempThumbNailFileName = null;

            if (!string.IsNullOrEmpty(ThbFilePath))
            {
                // The bare name, without folder or extension, is matched against the end of each
                // output entry's FILENAME below.
                TempThumbNailFileName = Path.GetFileNameWithoutExtension(ThbFilePath);

                if (xpOutPutXMLNav != null)
                {
                    // The XPath upper-cases the FILEFORMAT attribute so that it can be compared
                    // case-insensitively with ThbFileFormat.ToUpper(). ThbFileFormat must
                    // therefore be non-null whenever a thumbnail path and a navigator are
                    // supplied, or ToUpper throws.
                    XPathNodeIterator ThumbNode = xpOutPutXMLNav.Select("OUTPUTLIST/OUTPUT [translate(@FILEFORMAT, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + ThbFileFormat.ToUpper() + "']");

                    while (ThumbNode.MoveNext())
                    {
                        // The match needs a backslash before the name, so a path such as
                        // C:\out\logo_thb.jpg with format "jpg" matches FILENAME
                        // "\\srv\media\logo_thb.jpg" but not "...\biglogo_thb.jpg". This
                        // comparison is case-sensitive. The first matching entry wins because of
                        // the break.
                        if (ThumbNode.Current.GetAttribute("FILENAME", "").EndsWith("\\" + TempThumbNailFileName + "." + ThbFileFormat))
                        {
                            ThumbnailHeight = ThumbNode.Current.GetAttribute("HEIGHT", "");
                            ThumbnailWidth = ThumbNode.Current.GetAttribute("WIDTH", "");
                            break;
                        }
                    }
                }

                // Falls back to reading the image itself when the output XML gave no entry or left
                // either dimension empty.
                if (string.IsNullOrEmpty(ThumbnailHeight) || string.IsNullOrEmpty(ThumbnailWidth))
                {
                    try
                    {
                        // Disposing the Image releases the file that Image.FromFile keeps open. If
                        // the file can't be loaded, the empty catch leaves both values as they
                        // were, so the dimensions are simply omitted.
                        using (Image imgThumbNail = Image.FromFile(ThbFilePath))
                        {
                            ThumbnailHeight = imgThumbNail.Height.ToString(); ;
                            ThumbnailWidth = imgThumbNail.Width.ToString();
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            // The second argument set carries the resolved dimensions as strings; they are parsed
            // there, not here.
            ModDateTime = CreateDigitalAsset(OrgFilePath, OrgFileFormat, PrvFilePath, PrvFileFormat, ThbFilePath, ThbFileFormat, ThumbnailHeight, ThumbnailWidth, SectionID, ArtworkID, RelationshipName, AssetDesc, ref DigitalAssetID);
            return ModDateTime;
        }
        /// <summary>
        /// Builds the asset XML and creates it in one call. DigitalAssetID is set only when
        /// creation succeeds. Each file path used must exist, because FileInfo.Length throws for a
        /// missing file.
        /// </summary>
        private string CreateDigitalAsset(string OrgFilePath, string OrgFileFormat, string PrvFilePath, string PrvFileFormat, string ThbFilePath, string ThbFileFormat, string ThumbnailHeight, string ThumbnailWidth, string SectionID, string ArtworkID, string RelationshipName, string AssetDesc, ref string DigitalAssetID)
        {
            StringBuilder sb = null;
            string ErrMsg = null;
            string SubscribeForumID = null;
            string DAMMountPoint = null;
            // Escaped once for XML and reused in every NAME, FILENAME, DESCRIPTION and the topic
            // title, so it must not be escaped again.
            string FileName = SecurityElement.Escape(Path.GetFileNameWithoutExtension(OrgFilePath));
            ulong DocID = 0;
            ulong OrgDocID = 0;
            ulong PrvDocID = 0;
            ulong ThbDocID = 0;
            ulong DigitalAssetUID = 0;
            // Cleared up front so that every early error return leaves the caller with a null ID.
            DigitalAssetID = null;
            if (string.IsNullOrEmpty(SubscribeForumID))
            {
                // Finds the forum titled DAM_FORUM under the message board DAM_MESSAGEBOARD.
                // Sorting by FORUMID ascending with a result size of 1 means the lowest matching
                // forum ID is the one used.
                SearchHelper TempSearchHelper = new SearchHelper(this.UserID, this.Language, this.TenantName);
                TempSearchHelper.SearchAllFacets = false;
                TempSearchHelper.SortColumnName = "FORUMID";
                TempSearchHelper.SortOrder = "ASC";
                TempSearchHelper.MaxResultSize = 1;
                TempSearchHelper.Init("FORUM", "ENTITY");
                TempSearchHelper.AddFilter("MESSAGEBOARDTITLE", "EQUALTO", "DAM_MESSAGEBOARD", false, "FORUM.MESSAGEBOARDFORUM");
                TempSearchHelper.AddFilter("FORUMTITLE", "EQUALTO", "DAM_FORUM", false, "FORUM");
                TempSearchHelper.AddFields("FORUMID", null, "FORUM");
                string xmlForumSearch = null;
                // A non-null result is an error text and is returned unchanged, before any asset
                // XML is built.
                ErrMsg = TempSearchHelper.DoSearch(ref xmlForumSearch);
                if (ErrMsg != null)
                    return ErrMsg;
                SubscribeForumID = ALCommon.GetInnerValue(ref xmlForumSearch, "<FORUMID>", "</FORUMID>");
            }
            if (string.IsNullOrEmpty(DAMMountPoint))
            {
                // The vault name comes from the tenant configuration. If the VAULTNAME node is
                // missing, SelectSingleNode returns null and reading InnerXml throws.
                XPathDocument TempXPath = new XPathDocument(ALCommon.GetTenantXMLPath(this.TenantName));
                String VaultName = TempXPath.CreateNavigator().SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/VAULTNAME").InnerXml;
                StringBuilder sbOMSearch = new StringBuilder();
                // Searches vaults by name, ignoring case and without authorization, and selects
                // only MOUNTPOINT. The vault name is escaped because it goes into XML text; the
                // session values are inserted as they are.
                sbOMSearch.AppendFormat(@"  <SEARCH>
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
            ", SecurityElement.Escape(VaultName), this.Language, this.TenantName, UserID, SessionID);

                WelbezaSearch omSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                string searchResp = null;
                ErrMsg = omSearch.GetHierarchialData(sbOMSearch.ToString(), ref searchResp);

                if (ErrMsg != null)
                    return ErrMsg;
                // May be empty if no vault matched. The FILE elements below then get no MountPoint
                // attribute.
                DAMMountPoint = ALCommon.GetInnerValue(ref searchResp, "<MOUNTPOINT>", "</MOUNTPOINT>");

            }
            ulong FileSize = 0;
            // File Size
            FileInfo FI = new FileInfo(OrgFilePath);
            // Length is a long and is cast to ulong for FILESIZE.
            FileSize = (ulong)FI.Length;
            sb = new StringBuilder();
            sb.Append("<DIGITALASSET>");
            // The generated ID is written as DIGITALASSETID and reused as the prefix of the topic
            // title.
            ALCommon.GenerateUniqueID(ref DigitalAssetUID);
            sb.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetUID);
            sb.AppendFormat("<NAME>{0}</NAME>", FileName);
            if (string.IsNullOrEmpty(AssetDesc))
            {
                sb.AppendFormat("<DESCRIPTION>Asset Created For {0}</DESCRIPTION>", FileName);
            }
            else
            {
                // A supplied description (the copied asset's DESCRIPTION, read as XML) is written
                // as it is.
                sb.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", AssetDesc);
            }
            // CREATEDON is written in local time, split into separate day, month, year, hour,
            // minute and second elements.
            sb.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", System.DateTime.Now.Day.ToString(), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), System.DateTime.Now.Hour.ToString(), System.DateTime.Now.Minute.ToString(), System.DateTime.Now.Second.ToString());
            sb.Append("<MARKEDASDELETED>0</MARKEDASDELETED>");
            //Content Revision
            sb.Append("<DIGITALASSET_CONTENTREVISION  TYPE='RELATION'>");
            sb.Append("<CONTENTREVISION>");
            // There is one content revision, always version 1, holding all renditions. Its ID is
            // referenced again at the end as the current revision.
            ALCommon.GenerateUniqueID(ref DocID);
            sb.AppendFormat("<CONTENTREVISIONID>{0}</CONTENTREVISIONID>", DocID);
            sb.Append("<VERSIONNUMBER>1</VERSIONNUMBER>");
            sb.Append("<CONTENTREVISION_RENDITION TYPE='RELATION'>");
            //Original Rendition
            sb.Append("<ASSETRENDITION>");
            // This ID is written later as the current original rendition.
            ALCommon.GenerateUniqueID(ref OrgDocID);
            sb.AppendFormat("<ASSETRENDITIONID>{0}</ASSETRENDITIONID>", OrgDocID);
            sb.AppendFormat("<NAME>{0}</NAME>", FileName); //Default Name with Org File name
            sb.Append("<RENDITIONTYPE>Original</RENDITIONTYPE>");
            sb.AppendFormat("<FILENAME>{0}</FILENAME>", FileName);
            if (OrgFileFormat != null)
                sb.AppendFormat("<FILEFORMAT>{0}</FILEFORMAT>", SecurityElement.Escape(OrgFileFormat));
            sb.Append("<MEDIACREATEDIN>Printer</MEDIACREATEDIN>");
            sb.AppendFormat("<FILESIZE>{0}</FILESIZE>", FileSize);
            // The MountPoint attribute is added only when a mount point was found; the same choice
            // is repeated for each rendition.
            if (string.IsNullOrEmpty(DAMMountPoint))
                sb.Append("<FILESYSTEM><FILE>");
            else
                sb.AppendFormat("<FILESYSTEM><FILE MountPoint='{0}'>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(DAMMountPoint));
            sb.Append("<FIELDNAME>ACTUALFILE</FIELDNAME>");
            sb.AppendFormat("<DESCRIPTION>File For {0}</DESCRIPTION>", FileName);
            sb.AppendFormat("<NAME>{0}.{1}</NAME>", FileName, SecurityElement.Escape(OrgFileFormat));
            sb.AppendFormat("<DISPLAYNAME>{0}.{1}</DISPLAYNAME>", FileName, SecurityElement.Escape(OrgFileFormat));
            // The full source path is stored escaped, separate from the bare NAME and FILENAME.
            sb.AppendFormat("<PATH>{0}</PATH>", SecurityElement.Escape(OrgFilePath));
            sb.Append("</FILE></FILESYSTEM>");
            sb.Append("</ASSETRENDITION>");
            //Preview Rendition
            if (!string.IsNullOrEmpty(PrvFilePath))
            {


                // The preview rendition is optional and has the same shape as the original, with
                // RENDITIONTYPE Preview. When no preview path is given, PrvDocID stays 0.
                ulong PrvFileSize = 0;
                // File Size
                FI = new FileInfo(PrvFilePath);
                PrvFileSize = (ulong)FI.Length;
                string PrvFileName = SecurityElement.Escape(Path.GetFileNameWithoutExtension(PrvFilePath));
                sb.Append("<ASSETRENDITION>");
                ALCommon.GenerateUniqueID(ref PrvDocID);
                sb.AppendFormat("<ASSETRENDITIONID>{0}</ASSETRENDITIONID>", PrvDocID);

                sb.AppendFormat("<NAME>{0}</NAME>", PrvFileName);
                sb.Append("<RENDITIONTYPE>Preview</RENDITIONTYPE>");
                sb.AppendFormat("<FILENAME>{0}</FILENAME>", PrvFileName);
                if (PrvFileFormat != null)
                    sb.AppendFormat("<FILEFORMAT>{0}</FILEFORMAT>", SecurityElement.Escape(PrvFileFormat));
                sb.Append("<MEDIACREATEDIN>Printer</MEDIACREATEDIN>");
                sb.AppendFormat("<FILESIZE>{0}</FILESIZE>", PrvFileSize);

                if (string.IsNullOrEmpty(DAMMountPoint))
                    sb.Append("<FILESYSTEM><FILE>");
                else
                    sb.AppendFormat("<FILESYSTEM><FILE MountPoint='{0}'>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(DAMMountPoint));
                sb.Append("<FIELDNAME>ACTUALFILE</FIELDNAME>");
                sb.AppendFormat("<DESCRIPTION>File For {0}</DESCRIPTION>", PrvFileName);
                sb.AppendFormat("<NAME>{0}.{1}</NAME>", PrvFileName, SecurityElement.Escape(PrvFileFormat));
                sb.AppendFormat("<DISPLAYNAME>{0}.{1}</DISPLAYNAME>", PrvFileName, SecurityElement.Escape(PrvFileFormat));
                sb.AppendFormat("<PATH>{0}</PATH>", SecurityElement.Escape(PrvFilePath));
                sb.Append("</FILE></FILESYSTEM>");
                sb.Append("</ASSETRENDITION>");
            }
            if (!string.IsNullOrEmpty(ThbFilePath))
            {


                // The thumbnail rendition mirrors the preview and also carries HEIGHT and WIDTH.
                // When no thumbnail path is given, ThbDocID stays 0.
                ulong ThbFileSize = 0;
                // File Size
                FI = new FileInfo(ThbFilePath);
                ThbFileSize = (ulong)FI.Length;
                string ThbFileName = SecurityElement.Escape(Path.GetFileNameWithoutExtension(ThbFilePath));
                sb.Append("<ASSETRENDITION>");

                ALCommon.GenerateUniqueID(ref ThbDocID);
                sb.AppendFormat("<ASSETRENDITIONID>{0}</ASSETRENDITIONID>", ThbDocID);
                sb.AppendFormat("<NAME>{0}</NAME>", ThbFileName);
                sb.Append("<RENDITIONTYPE>Thumbnail</RENDITIONTYPE>");
                sb.AppendFormat("<FILENAME>{0}</FILENAME>", ThbFileName);
                if (ThbFileFormat != null)
                    sb.AppendFormat("<FILEFORMAT>{0}</FILEFORMAT>", SecurityElement.Escape(ThbFileFormat));
                sb.Append("<MEDIACREATEDIN>Printer</MEDIACREATEDIN>");
                sb.AppendFormat("<FILESIZE>{0}</FILESIZE>", ThbFileSize);
                if (!string.IsNullOrEmpty(ThumbnailHeight))
                    sb.AppendFormat("<HEIGHT>{0}</HEIGHT>", Convert.ToInt32(double.Parse(ThumbnailHeight)).ToString());
                if (!string.IsNullOrEmpty(ThumbnailWidth))
                    sb.AppendFormat("<WIDTH>{0}</WIDTH>", Convert.ToInt32(double.Parse(ThumbnailWidth)).ToString());
                if (string.IsNullOrEmpty(DAMMountPoint))
                    sb.Append("<FILESYSTEM><FILE>");
                else
                    sb.AppendFormat("<FILESYSTEM><FILE MountPoint='{0}'>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(DAMMountPoint));
                sb.Append("<FIELDNAME>ACTUALFILE</FIELDNAME>");
                sb.AppendFormat("<DESCRIPTION>File For {0}</DESCRIPTION>", ThbFileName);
                sb.AppendFormat("<NAME>{0}.{1}</NAME>", ThbFileName, SecurityElement.Escape(ThbFileFormat));
                sb.AppendFormat("<DISPLAYNAME>{0}.{1}</DISPLAYNAME>", ThbFileName, SecurityElement.Escape(ThbFileFormat));
                sb.AppendFormat("<PATH>{0}</PATH>", SecurityElement.Escape(ThbFilePath));
                sb.Append("</FILE></FILESYSTEM>");
                sb.Append("</ASSETRENDITION>");

            }
            sb.Append("</CONTENTREVISION_RENDITION>");
            sb.Append("</CONTENTREVISION>");
            sb.Append("</DIGITALASSET_CONTENTREVISION>");
            // Makes SectionID the parent of the asset. The same section's count is incremented
            // after creation succeeds.
            sb.AppendFormat("<SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>{0}</SECTION_DIGITALASSET>", SecurityElement.Escape(SectionID));
            sb.AppendFormat(@" <DIGITALASSET_TOPIC TYPE='RELATION'>
                                                <TOPIC>
                                                    <TOPICTITLE>{0}_{1}</TOPICTITLE>
                                                    <TOPICSTATUS>Active</TOPICSTATUS>
                                                    <TOPICOWNER TYPE='RELATION'>{2}</TOPICOWNER>
                                                    <FORUMTOPIC TYPE='RELATION'>{3}</FORUMTOPIC>
                                                </TOPIC>
                                            </DIGITALASSET_TOPIC>", DigitalAssetUID, FileName, this.UserID, SecurityElement.Escape(SubscribeForumID));
            // The artwork link is written only when both a relationship name and an artwork ID are
            // given. EncodeLocalName turns the name into a valid element name; for example, a
            // space becomes _x0020_.
            if (!string.IsNullOrEmpty(RelationshipName) && !string.IsNullOrEmpty(ArtworkID))
            {
                sb.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", XmlConvert.EncodeLocalName(RelationshipName), SecurityElement.Escape(ArtworkID));
            }
            // The current original rendition is always set. The preview and thumbnail pointers are
            // left out while their IDs are still 0, meaning no path was given.
            sb.AppendFormat("<DIGITALASSET_CURRENTORIGINALRENDITION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTORIGINALRENDITION>", OrgDocID);
            if (PrvDocID > 0)
                sb.AppendFormat("<DIGITALASSET_CURRENTPREVIEWRENDITION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTPREVIEWRENDITION>", PrvDocID);
            if (ThbDocID > 0)
                sb.AppendFormat("<DIGITALASSET_CURRENTTHUMBNAILRENDITION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTTHUMBNAILRENDITION>", ThbDocID);
            sb.AppendFormat("<DIGITALASSET_CURRENTREVISION TYPE='RELATION'>{0}</DIGITALASSET_CURRENTREVISION>", DocID);
            sb.Append("</DIGITALASSET>");
            string strDigitalAsset = sb.ToString();
            OMInterface object1 = new OMInterface(this.UserID, this.Language, this.TenantName);
            OperationQueue operationQueue1 = new OperationQueue(true);
            // The whole asset, with its nested revision, renditions, topic and relations, is sent
            // as one CREATEDATA input.
            Operation op = new Operation("ENTITY", "CREATEDATA");
            op.AddParameter("INPUTXML", strDigitalAsset);
            operationQueue1.AddOperation(op);
            string opXML = operationQueue1.Xml;
            // Execute takes opXML by reference; on success it holds the response that the new
            // asset ID is read from.
            ErrMsg = object1.Execute(ref opXML);
            if (ErrMsg == null)
            {
                DigitalAssetID = ALCommon.GetInnerValue(ref opXML, "<DIGITALASSETID>", "</DIGITALASSETID>");
                // Runs only after the asset exists. Any error text from updating the section
                // becomes the return value, and the created asset is not removed here.
                ErrMsg = ArtworkProducerCommon.UpdateDAMSections(UserID, TenantName, Language, SectionID, "INCREMENT", 1);
            }
            else
            {
                return ErrMsg;
            }

            // Null when both creation and the section update succeeded.
            return ErrMsg;
        }

    }
}
