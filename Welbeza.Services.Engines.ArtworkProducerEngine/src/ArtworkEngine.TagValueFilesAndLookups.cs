/*
 * Fills artwork templates and fetches the files and records that artwork generation needs.
 * PrepareTagValueList_InputXML writes dictionary values into an XML template, while
 * updateTextTagValue and updateGraphicTagValue adjust single text or graphic elements in a node
 * list that has already been selected. GetFile pulls a named file field out of a search result and
 * fetches it through file retrieval or the media server. It then renames or moves the file into a
 * download folder, and IsPlainFileName guards those renames. The remaining methods build SEARCH or
 * create XML for OMInterface and related helpers. These read format, modifier and file data,
 * create sections, text element values and HTML ZIP assets, and set job and artwork status, all
 * using the engine's UserID, Language, TenantName and SessionID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using System.IO;
using System.Xml.XPath;
using System.Web;
using System.Web.Configuration;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : ALBaseEngine
    {
        
        /// <summary>
        /// Fills a template XML with tag values and writes the result to OutputXMLPath, leaving the
        /// template file itself unchanged. Attribute-less leaf elements get text, and elements that
        /// carry attributes get an href built from the value. A value is looked up by the element's
        /// upper-cased name, so dictionary keys are expected in upper case unless the dictionary's
        /// comparer ignores case.
        /// </summary>
        private void PrepareTagValueList_InputXML(Dictionary<string, string> objDictionary, string PrintReadyXML, string OutputXMLPath, string SpecialTagName, string SpecialTagValue, string JobPath, string NetworkPath)
        {
			XmlNodeList nodeList = null;
			XmlDocument xmldoc = null;
            string tempValue = null;
            

			nodeList = null;
			xmldoc = new XmlDocument();
			// Whitespace is kept so the layout of the template text survives the round trip to the
			// output file.
			xmldoc.PreserveWhitespace = true;
            xmldoc.Load(PrintReadyXML);
            
            // The document element must be named Root, matched case-sensitively; otherwise
            // rootNode is null and the next call throws.
            XmlNode rootNode = xmldoc.SelectSingleNode("Root");
			nodeList = rootNode.SelectNodes("//*");

            foreach (XmlNode matchedNode in nodeList)
            {
                tempValue = null;
                // Elements without attributes are treated as text tags, but only leaves are
                // filled. An attribute-less element with child elements is left as is, because
                // setting its InnerText would replace its children.
                if (matchedNode.Attributes.Count == 0)
                {
                    if (matchedNode.SelectNodes("child::*").Count == 0)
                    {
                        // SpecialTagName wins over the dictionary: an element with that name,
                        // compared ignoring case, always gets SpecialTagValue even if the
                        // dictionary holds a key for it. Leaves with no dictionary entry keep
                        // their template text.
                        if (matchedNode.Name.ToUpper()  != SpecialTagName.ToUpper())
                        {
                            if (objDictionary.TryGetValue(matchedNode.Name.ToUpper(), out tempValue))
                                matchedNode.InnerText = tempValue;
                        }
                        else
                        {
                            matchedNode.InnerText = SpecialTagValue; 
                        }
                    }
                }
                else
                {
                    if (objDictionary.TryGetValue(matchedNode.Name.ToUpper(), out tempValue))
                    {
                        if (tempValue != "")
                            ((XmlElement)matchedNode).SetAttribute("href", "file:///" + tempValue.Replace(JobPath, NetworkPath));
                        else if (matchedNode.Attributes["href"] != null)
                            ((XmlElement)matchedNode).RemoveAttribute("href");
                    }
                }
            }


            StreamWriter objStreamWriter = new StreamWriter(OutputXMLPath);
            string outputXML = null;
            outputXML = xmldoc.InnerXml;
            // Literal "$lt;" and "$gt;" sequences in the serialized XML are turned into angle
            // brackets before writing, so values holding those sequences end up as raw markup in
            // the output text.
            outputXML = outputXML.Replace("$lt;", "<");
            outputXML = outputXML.Replace("$gt;", ">");
            objStreamWriter.Write(outputXML);
            objStreamWriter.Close();
        }


        /// <summary>
        /// Finds every FILE element in FileXML whose FIELDNAME text equals FieldName and tries to
        /// bring that file into DownloadPath. A non-null result from file retrieval, or a non-empty
        /// result from the media-server transfer, is returned at once. Otherwise the file is
        /// renamed or moved locally, the loop goes on, and null is returned at the end.
        /// OrgDisplayFileName, when given, replaces the stored display name as the target file
        /// name.
        /// </summary>
        private string GetFile(string FileXML, string FieldName, string DownloadPath, string OrgDisplayFileName)
        {
            FileRetrival objFileRetrival = null;
            string returnValue = null;
            string tempFileXML = null;
            XPathDocument xpDoc = null;
            StringReader strReader = null;
            XPathNavigator xpNav = null;
            XPathNavigator xpNav_Clone = null;
            XPathNodeIterator nodeIterator = null;
            string sourcePath = null;

            string tempDisplayName = null;
            string tempFileName = null;
            string tempObjectID = null;
            int position = 0;

            // Both helpers carry the engine's session, user, tenant and language. The transfer
            // helper made here is replaced by a new one inside the loop before it is used.
            objFileRetrival = new FileRetrival(SessionID.ToString(), UserID.ToString(), TenantName, Language);
            FileTransferInfrastructure objFileTransferInfrastructure = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantName, Language);
            strReader = new StringReader(FileXML);
            xpDoc = new XPathDocument(strReader);
            xpNav = xpDoc.CreateNavigator();

            // Matches FIELDNAME elements anywhere in the document by their exact, case-sensitive
            // text.
            nodeIterator = xpNav.Select("//FIELDNAME[text()='" + FieldName + "']");


            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    xpNav_Clone = nodeIterator.Current;

                    // The current node is the FIELDNAME element; moving to its parent gives the
                    // record that holds NAME, DISPLAYNAME, OBJECTID and the path data. Only a
                    // parent whose serialized form starts with "<FILE>", meaning a FILE element
                    // with no attributes, is handled.
                    xpNav_Clone.MoveToParent();
                    tempFileXML = xpNav_Clone.OuterXml;
                    if (tempFileXML.StartsWith("<FILE>"))
                    {

                        // tempFileName and tempDisplayName are declared outside the loop, so a
                        // later FILE without NAME or DISPLAYNAME keeps the value read from an
                        // earlier one.
                        if (xpNav_Clone.SelectSingleNode("NAME") != null)
                        {
                            tempFileName = xpNav_Clone.SelectSingleNode("NAME").InnerXml;
                        }

                        if (xpNav_Clone.SelectSingleNode("DISPLAYNAME") != null)
                        {
                            tempDisplayName = xpNav_Clone.SelectSingleNode("DISPLAYNAME").InnerXml;
                        }

                        // Cuts the OBJECTID text by position. Example: for
                        // "<FILE><OBJECTID>42</OBJECTID>…", the opening tag is at 6 and the
                        // closing tag at 18, so Substring(6, 12) gives "<OBJECTID>42" and the
                        // Replace leaves "42". With a single OBJECTID element, its first and last
                        // opening positions coincide.
                        tempObjectID = tempFileXML.Substring(tempFileXML.LastIndexOf("<OBJECTID>"), tempFileXML.IndexOf("</OBJECTID>") - tempFileXML.IndexOf("<OBJECTID>"));
                        tempObjectID = tempObjectID.Replace("<OBJECTID>", "");

                        // Marks the file as required and wraps the record in a FILESYSTEM element
                        // carrying the object ID, which is the shape passed to file retrieval
                        // below.
                        tempFileXML = tempFileXML.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");

						tempFileXML = "<FILESYSTEM ObjectID=\"" + tempObjectID + "\">" + tempFileXML + "</FILESYSTEM>";

						try
						{

							// tempFileXML is passed by ref, so the retrieval call may rewrite it,
							// and the ONMEDIASERVER and PATH values read afterwards come from that
							// rewritten text. Exceptions are swallowed so that the media-server
							// and local steps still run.
							returnValue = objFileRetrival.GetFile(ref tempFileXML);
							if (returnValue != null)
							{
								return returnValue;
							}
						}
						catch (Exception)
						{
						}

                        string fileLocation = null;
                        StringBuilder sbFileXML = new StringBuilder(100);
                        objFileTransferInfrastructure = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantName, Language);
                        // The transfer helper is pointed at the web service URL configured under
                        // ALMEDIASERVERMTOMWS.
                        objFileTransferInfrastructure.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMEDIASERVERMTOMWS");

                        fileLocation = ALCommon.GetInnerValue(ref tempFileXML, "<ONMEDIASERVER>", "</ONMEDIASERVER>");
                        // Any ONMEDIASERVER value other than FALSE (ignoring case), including a
                        // missing one, selects the media-server branch.
                        if (string.Compare(fileLocation, "FALSE", true) == 0)
                        {
                            fileLocation = "SERVICES";
                        }
                        else
                        {
                            fileLocation = "MEDIASERVER";
                        }

                        if (fileLocation == "MEDIASERVER")
                        {
                            // The media-server request copies the file to the same path it came
                            // from, after special characters in the path are trimmed and replaced.
                            // After an empty result, the NEWPATH tags in the rewritten XML are
                            // renamed to PATH, so the local steps below read the new location.
                            sourcePath = ALCommon.GetInnerValue(ref tempFileXML, "<PATH>", "</PATH>");
                            sbFileXML.AppendFormat("<FILECOLLECTION><FILE>\r\n" +
                                                        "<SOURCEPATH>{0}</SOURCEPATH>\r\n" +
                                                        "<DESTINATIONPATH>{0}</DESTINATIONPATH>\r\n" +
                                                    "</FILE></FILECOLLECTION>", ALCommon.TrimAndReplaceSpecialChars(sourcePath));
                            tempFileXML = sbFileXML.ToString();
                            returnValue = objFileTransferInfrastructure.GetFile(ref tempFileXML);
                            if (string.IsNullOrEmpty(returnValue))
                            {
                                tempFileXML = tempFileXML.Replace("<NEWPATH>", "<PATH>");
                                tempFileXML = tempFileXML.Replace("</NEWPATH>", "</PATH>");
                            }
                            else
                            {
                                return returnValue;
                            }
                        }

                        bool isFileMoved = false;
                        // Without OrgDisplayFileName, the file is renamed to its stored display
                        // name. This happens only when that name differs from NAME ignoring case
                        // and both names pass IsPlainFileName. tempFileName must be non-null here
                        // because ToUpper is called on it.
                        if (string.IsNullOrEmpty(OrgDisplayFileName))
                        {
                            if (!string.IsNullOrEmpty(tempDisplayName) && tempFileName.ToUpper() != tempDisplayName.ToUpper()
                                && IsPlainFileName(tempDisplayName) && IsPlainFileName(tempFileName))
                            {
                                sourcePath = ALCommon.GetInnerValue(ref tempFileXML, "<PATH>", "</PATH>");
                                if (File.Exists(ALSpecialCharHandling.DecodeSpecialCharacters(sourcePath)))
                                {
                                    // Keeps the folder with its trailing backslash. Example:
                                    // "C:\tmp\a1b2.pdf" becomes "C:\tmp\", so the move source is
                                    // "C:\tmp\" plus NAME and the target is DownloadPath plus the
                                    // display name. DownloadPath is joined by plain concatenation,
                                    // so it needs its own trailing separator.
                                    position = sourcePath.LastIndexOf("\\");
                                    sourcePath = sourcePath.Remove(position + 1);
                                    // An existing file at the target is deleted first, because
                                    // File.Move fails when the destination already exists.
                                    if (File.Exists(ALSpecialCharHandling.DecodeSpecialCharacters(DownloadPath + tempDisplayName)))
                                    {
                                        File.Delete(ALSpecialCharHandling.DecodeSpecialCharacters(DownloadPath + tempDisplayName));
                                    }
                                    File.Move(ALSpecialCharHandling.DecodeSpecialCharacters(sourcePath + tempFileName), ALSpecialCharHandling.DecodeSpecialCharacters(DownloadPath + tempDisplayName));
                                    // The XML is updated to the new name inside the source folder.
                                    // NAME is changed only where the text "<NAME>" followed by the
                                    // old name appears.
                                    tempFileXML = tempFileXML.Replace(sourcePath + tempFileName, sourcePath + tempDisplayName);
                                    tempFileXML = tempFileXML.Replace("<NAME>" + tempFileName, "<NAME>" + tempDisplayName);
                                    isFileMoved = true;
                                }
                            }
                        }
                        else if (string.Compare(tempFileName, OrgDisplayFileName, true) != 0
                                 && IsPlainFileName(OrgDisplayFileName) && IsPlainFileName(tempFileName))
                        {
                            sourcePath = ALCommon.GetInnerValue(ref tempFileXML, "<PATH>", "</PATH>");
                            if (File.Exists(ALSpecialCharHandling.DecodeSpecialCharacters(sourcePath)))
                            {
                                position = sourcePath.LastIndexOf("\\");
                                sourcePath = sourcePath.Remove(position + 1);
                                if (File.Exists(ALSpecialCharHandling.DecodeSpecialCharacters(DownloadPath + OrgDisplayFileName)))
                                {
                                    File.Delete(ALSpecialCharHandling.DecodeSpecialCharacters(DownloadPath + OrgDisplayFileName));
                                }
                                File.Move(ALSpecialCharHandling.DecodeSpecialCharacters(sourcePath + tempFileName), ALSpecialCharHandling.DecodeSpecialCharacters(DownloadPath + OrgDisplayFileName));
                                tempFileXML = tempFileXML.Replace(sourcePath + tempFileName, sourcePath + OrgDisplayFileName);
                                tempFileXML = tempFileXML.Replace("<NAME>" + tempFileName, "<NAME>" + OrgDisplayFileName);
                                tempFileXML = tempFileXML.Replace("<DISPLAYNAME>" + tempDisplayName, "<DISPLAYNAME>" + OrgDisplayFileName);
                                isFileMoved = true;
                            }
                        }

                        // Runs only when no rename happened and returnValue is still null; an
                        // empty string from the media-server transfer is not null, so it skips
                        // this step. The file at PATH keeps its own name and replaces any
                        // same-named file in DownloadPath.
                        if (returnValue == null && !isFileMoved)
                        {
                            sourcePath = ALCommon.GetInnerValue(ref tempFileXML, "<PATH>", "</PATH>");
                            sourcePath = ALSpecialCharHandling.DecodeSpecialCharacters(sourcePath);
                            string downloadFileName = Path.GetFileName(sourcePath);
                            if (File.Exists(DownloadPath + downloadFileName))
                            {
                                File.Delete(DownloadPath + downloadFileName);
                            }
                            File.Move(sourcePath, DownloadPath + downloadFileName);
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Accepts a name only if, after its special characters are decoded, it is non-empty,
        /// contains no character from Path.GetInvalidFileNameChars, and is not "." or "..".
        /// Example: "report.pdf" passes, while "a\b.pdf" fails because the backslash is an invalid
        /// file-name character on Windows. This stops a name from adding folder parts to the paths
        /// GetFile builds.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            string decoded = ALSpecialCharHandling.DecodeSpecialCharacters(name);
            if (string.IsNullOrEmpty(decoded) || decoded.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            return decoded != "." && decoded != "..";
        }

        
        /// <summary>
        /// Copies the VALUE child of one text tag into the first matching element of ListNodes. A
        /// match is an attribute-less leaf whose name equals the tag's NAME attribute exactly, case
        /// included. InnerXml is copied, so markup inside VALUE is kept, and it is written only
        /// when it differs. A tag without VALUE leaves the element unchanged but still ends the
        /// search.
        /// </summary>
        private void updateTextTagValue(XPathNavigator xpNav_TextTag, ref XmlNodeList ListNodes)
        {
            XPathNavigator xNode = null;

            foreach (XmlNode tmpNode in ListNodes)
            {
                if ((tmpNode.Attributes.Count == 0) && (tmpNode.SelectNodes("child::*").Count == 0))
                {
                    if (string.Compare(tmpNode.Name, xpNav_TextTag.GetAttribute("NAME", ""), false) == 0)
                    {
                        xNode = xpNav_TextTag.SelectSingleNode("VALUE");
                        if (xNode != null && tmpNode.InnerXml != xNode.InnerXml)
                        {
                            tmpNode.InnerXml = xNode.InnerXml;
                        }
                        break;
                    }
                }
            }
        }

        
        /// <summary>
        /// Points the first attributed element whose name matches the graphic tag (case-sensitive)
        /// at the graphic's file name, while keeping the element's current folder. Example: href
        /// "C:\art\old.eps" and graphic "D:\lib\new.eps" give "C:\art\new.eps". If the file names
        /// already match ignoring case, href stays as is. The href needs at least one backslash,
        /// since Substring(0, -1) throws.
        /// </summary>
        private void updateGraphicTagValue(XPathNavigator xpNav_GraphicTag, ref XmlNodeList ListNodes)
        {

            string tempPath = null;
            string graphicPath = null;
            string tempFileName = null;
            string tempCompletePath = null;

            foreach (XmlNode tmpNode in ListNodes)
            {
                if (tmpNode.Attributes.Count != 0)
                {
                    if (string.Compare(tmpNode.Name, xpNav_GraphicTag.GetAttribute("NAME", ""), false) == 0)
                    {
                        tempPath = ((XmlElement)tmpNode).GetAttribute("href");
                        graphicPath = xpNav_GraphicTag.InnerXml;

                        tempCompletePath = tempPath.Substring(0, tempPath.LastIndexOf("\\"));

                        tempPath = tempPath.Substring(tempPath.LastIndexOf("\\") + 1);
                        graphicPath = graphicPath.Substring(graphicPath.LastIndexOf("\\") + 1);

                        if (String.Compare(tempPath, graphicPath, true) != 0)
                        {
                            tempFileName = string.Format("{0}\\{1}", tempCompletePath, graphicPath);
                            ((XmlElement)tmpNode).SetAttribute("href", tempFileName);
                        }
                        break;
                    }
                }
            }
        }

        
        /// <summary>
        /// data must be a List&lt;string&gt; holding, in order: solution name, artwork ID, TID,
        /// site name, job type, job ID and artwork name. The method replaces the artwork's assets
        /// for every HTML output configured for the solution and job type, then sets the job to
        /// Done and the artwork to Artwork Generated. Every failure path, thrown or returned, sets
        /// both to Error instead, and nothing is returned to the caller.
        /// </summary>
        private void SaveHTMLArtwork(object data)
        {
            string ArtworkID = null;
            string TID = null;
            string JobID = null;
            string JobType = null;
            string SolutionName = null;
            string artworkName = null;
            List<string> lstdata = null;
            try
            {
                lstdata =(List<string>)data;
                SolutionName = lstdata[0];
                ArtworkID = lstdata[1];
                TID = lstdata[2];
                string SiteName = lstdata[3];
                JobType = lstdata[4];
                JobID = lstdata[5];
                artworkName = lstdata[6];

                // The configuration is read from ArtworkGeneration_Config.xml in the tenant's
                // configuration folder on each call.
                string tenantPath = ALCommon.GetTenantConfigurationPath(TenantName);
                string artworkGenerConfigFile = tenantPath + "\\ArtworkGeneration_Config.xml";
                XPathDocument xpdoc = new XPathDocument(artworkGenerConfigFile);
                XPathNavigator xpnav = xpdoc.CreateNavigator();

                // translate upper-cases the NAME and TYPE attributes so solution and job type
                // match ignoring ASCII case. Only OUTPUT entries under FORMATTYPE with TYPE='HTML'
                // are selected, and that value is matched exactly.
                XPathNodeIterator nlist = xpnav.Select("SOLUTIONLIST/SOLUTION[translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" +
                                                        SolutionName.ToUpper() +
                                                        "']/BUTTON/JOBTYPE [translate(@TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='"
                                                        + JobType.ToUpper() +
                                                        "']/FORMATTYPE [@TYPE='HTML']/OUTPUTLIST/OUTPUT");

                // The relationship names of all configured outputs are collected first, so
                // existing assets for those sections can be deleted before new ones are made. No
                // outputs means the job type has no HTML configuration, which is handled as an
                // error.
                List<string> OldSectionName = new List<string>(nlist.Count);
                string sectionList = null;
                while (nlist.MoveNext())
                {
                    XPathNavigator tempNav = nlist.Current;
                    OldSectionName.Add(tempNav.GetAttribute("RELATIONSHIPNAME", ""));
                }

                if (OldSectionName.Count > 0)
                {

                    string deletErrorMsg = ArtworkProducerCommon.DeleteExistingAssets(UserID, TenantName, Language, ArtworkID, OldSectionName);
                    if (deletErrorMsg != null)
                    {
                        ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Error", JobID);
                        ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ArtworkID);
                        return;
                    }

                    // deletErrorMsg is reused for each step's error. The section list obtained
                    // here is passed to every asset created below.
                    deletErrorMsg = ArtworkProducerCommon.GetSectionForArtwork(UserID, Language, TenantName, ArtworkID, TID, out sectionList, JobType);
                    if (deletErrorMsg != null)
                    {
                        ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Error", JobID);
                        ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ArtworkID);
                        return;
                    }

                    // The first iterator has been used up, so the same query runs again to walk
                    // the outputs a second time.
                    nlist = xpnav.Select("SOLUTIONLIST/SOLUTION[translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='"
                                                                + SolutionName.ToUpper()
                                                                + "']/BUTTON/JOBTYPE [translate(@TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='"
                                                                + JobType.ToUpper() +
                                                                "']/FORMATTYPE [@TYPE='HTML']/OUTPUTLIST/OUTPUT");



                    while (nlist.MoveNext())
                    {
                        XPathNavigator tempNav = nlist.Current;

                        string tempOutputRelationShipName = tempNav.GetAttribute("RELATIONSHIPNAME", "");
                        string NewOutputArtworkID = null;

                        // One ZIP digital asset is created per output relationship. The first
                        // failure stops the loop, and assets already created for earlier outputs
                        // stay in place.
                        deletErrorMsg = ArtworkProducerCommon.CreateDigitalAssetForArtwork(JobID, UserID, TenantName, Language, SessionID.ToString(), SolutionName,
                                                                                            artworkName, "ZIP",
                                                                                            null, null, null, null,
                                                                                            sectionList, ArtworkID,
                                                                                            tempOutputRelationShipName, JobType, "", TID, "",out NewOutputArtworkID);

                        if (deletErrorMsg != null)
                        {
                            ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Error", JobID);
                            ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ArtworkID);
                            return;
                        }
                    }

                    ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Done", JobID);
                    ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Artwork Generated", ArtworkID);
                }
                else //In case JobType is not found then error
                {
                    ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Error", JobID);
                    ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ArtworkID);
                    return;
                }
            }
            catch
            {
                // Any exception ends in Error statuses, and the nested catch stops a failure while
                // setting those statuses from escaping. If the exception came before JobID or
                // ArtworkID were read, these calls receive null.
                try
                {
                    ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Error", JobID);
                    ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ArtworkID);
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// use this method to get the formatID for the artwork
        /// </summary>
        public string GetFormatIDForArtwork(string ArtworkID, out string FormatID)
        {

            // FormatID stays null unless the search succeeds and its response contains a FORMATID
            // value.
            FormatID = null;
            string tempPIOutputXML = null;

            StringBuilder sb = new StringBuilder();

            // Searches the ARTWORK entity by ARTWORKID without authorization and selects FORMATID
            // through the FORMAT_ARTWORK relationship.
            sb.AppendFormat("<SEARCH>\r\n" +
                                        "<TARGETOBJECT>ARTWORK</TARGETOBJECT>\r\n" +
                                        "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                        "<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>\r\n" +
                                        "<TARGETENTITY>\r\n" +
                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
                                            "<FILTERLIST>\r\n" +
                                                "<FILTER>\r\n" +
                                                    "<EXPRESSION>ARTWORKID</EXPRESSION>\r\n" +
                                                     "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                                    "<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n" +
                                                    "<FILTERID>1</FILTERID>\r\n" +
                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                "</FILTER>\r\n" +
                                             "</FILTERLIST>\r\n" +
                                            "<SELECTLIST>\r\n" +
                                                "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>ARTWORKID</FIELDNAME>\r\n" +
                                                    "<ALIAS>ARTWORKID</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +
                                            "</SELECTLIST>\r\n" +
                                            "<RELATIONSHIP NAME='FORMAT_ARTWORK'>\r\n" +
                                               "<SELECTLIST>\r\n" +
                                                   "<EXPRESSION>\r\n" +
                                                       "<FIELDNAME>FORMATID</FIELDNAME>\r\n" +
                                                       "<ALIAS>FORMATID</ALIAS>\r\n" +
                                                   "</EXPRESSION>\r\n" +
                                               "</SELECTLIST>\r\n" +                                                            
                                            "</RELATIONSHIP>\r\n" +
                                        "</TARGETENTITY>\r\n" +
                                  "</SEARCH>", ArtworkID);

            

            OMInterface objOMInterface = new OMInterface(UserID, Language, TenantName);
            string errorCollection = objOMInterface.GetHierarchialData(sb.ToString(), ref tempPIOutputXML);

            // Returns null on success, or a fixed message when the search works but yields no
            // FORMATID. Otherwise it returns the error collection from OMInterface.
            if (errorCollection == null)
            {
                FormatID = ALCommon.GetInnerValue(ref tempPIOutputXML, "<FORMATID>", "</FORMATID>");
                if (string.IsNullOrEmpty(FormatID))
                {
                    return "Format ID could not be found.";
                }
                return null;
            }

            return errorCollection;
        }


        /// <summary>
        /// Asks the media processor to open an Illustrator session for the artwork's original file.
        /// The artwork ID serves as the session ID, caching is on and no response is requested. The
        /// result of SendRequestToMediaProcessor is returned as is.
        /// </summary>
        public string OpenIllustratorSession(string ArtworkID, string SolutionName)
        {
            StringBuilder InputRequest = new StringBuilder();
            string sAssetFilePath = ArtworkProducerCache.GetArtworkOriginalFilePath(TenantName, ArtworkID);
            // Path.GetExtension includes the leading dot, so Substring(1) drops it; for
            // "C:\art\box.ai" the format is "ai". A path with no extension gives an empty string,
            // and Substring(1) then throws.
            string fileExtension = Path.GetExtension(sAssetFilePath).Substring(1);

            InputRequest.AppendFormat("  <FILECONVERTER>\r\n" +
                                            "<INPUT FILENAME='{0}' FILEFORMAT='{1}' DOCACHING='YES' ILLUSTRATORSESSIONID='{2}' SENDRESPONSE='FALSE' />\r\n" +
                                        "</FILECONVERTER>", sAssetFilePath, fileExtension, ArtworkID);

            MediaRequestRouter objMediaProcessor = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, SolutionName);


            return objMediaProcessor.SendRequestToMediaProcessor(InputRequest.ToString(), "ILLUSTRATOR", null, null);
        }


        /// <summary>
        /// Creates a TEXTELEMENTVALUE for the artwork from the default option of each of the
        /// format's text elements. The search returns those text elements, filtered by
        /// ISDEFAULTOPTION through TEXTELEMENT_OPTION, together with their option values. Each
        /// element that has an OPTIONVALUE gets one CREATEDATA call linking it to the artwork.
        /// </summary>
        private string CreateTextElementValueForTE(string FormatID, string ArtworkID)
        {
            StringBuilder searchInput = null;
            StringBuilder updateInput = null;
            string tempOutput = null;
            string finalOutput = null;

            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;

            searchInput = new StringBuilder(16);
            searchInput.Append("<SEARCH>\r\n" +
                            "<TARGETOBJECT>FORMAT</TARGETOBJECT>\r\n" +
                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                            "<TARGETENTITY>\r\n" +
                                    "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
                                    "<FILTERLIST>\r\n" +
                                        "<FILTER>\r\n" +
                                            "<EXPRESSION>FORMATID</EXPRESSION>\r\n" +
                                            "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                            "<EXPRESSIONVALUE>" + FormatID + "</EXPRESSIONVALUE>\r\n" +
                                            "<FILTERID>1</FILTERID>\r\n" +
                                            "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                        "</FILTER>\r\n" +
                                     "</FILTERLIST>\r\n" +
                                     "<SELECTLIST>\r\n" +
                                        "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>FORMATID</FIELDNAME>\r\n" +
                                            "<ALIAS>FORMATID</ALIAS>\r\n" +
                                        "</EXPRESSION>\r\n" +
                                    "</SELECTLIST>\r\n" + 
                                    "<RELATIONSHIP NAME='FORMAT_TEXTELEMENT'>\r\n" +
                                        "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>TEXTELEMENTID</FIELDNAME>\r\n" +
                                                "<ALIAS>TEXTELEMENTID</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                        "</SELECTLIST>\r\n" +
                                        "<FILTERLIST>\r\n" +
                                            "<FILTER>\r\n" +
                                                "<EXPRESSION>ISDEFAULTOPTION</EXPRESSION>\r\n" +
                                                "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                                "<EXPRESSIONVALUE>1</EXPRESSIONVALUE>\r\n" +
                                                "<FILTERID>1</FILTERID>\r\n" +
                                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                "<RELATIONSHIPNAME>TEXTELEMENT_OPTION</RELATIONSHIPNAME>\r\n" +
                                            "</FILTER>\r\n" +
                                         "</FILTERLIST>\r\n" +  
                                        "<RELATIONSHIP NAME='TEXTELEMENT_OPTION'>\r\n" +
                                            "<SELECTLIST>\r\n" +
                                                "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>OPTIONVALUE</FIELDNAME>\r\n" +
                                                    "<ALIAS>OPTIONVALUE</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +                                                   
                                            "</SELECTLIST>\r\n" +
                                            "<FILTERLIST>\r\n" +
                                                "<FILTER>\r\n" +
                                                    "<EXPRESSION>ISDEFAULTOPTION</EXPRESSION>\r\n" +
                                                    "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                                    "<EXPRESSIONVALUE>1</EXPRESSIONVALUE>\r\n" +
                                                    "<FILTERID>1</FILTERID>\r\n" +
                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +                                                
                                                "</FILTER>\r\n" +
                                            "</FILTERLIST>\r\n" +                                                                                                              
                                        "</RELATIONSHIP>\r\n"+                                    
                                    "</RELATIONSHIP>\r\n" +
                             "</TARGETENTITY>\r\n" +
                          "</SEARCH>");

            OMInterface objOMInterface = new OMInterface(UserID, Language, TenantName);
            finalOutput = objOMInterface.GetHierarchialData(searchInput.ToString(), ref tempOutput);
            // A null result means the search succeeded, and tempOutput then holds the hierarchical
            // XML walked below. If the search fails, its error is returned and nothing is created.
            if (finalOutput == null)
            {
                updateInput = new StringBuilder(16);
                xpDoc = new XPathDocument(new StringReader(tempOutput));
                xpNav = xpDoc.CreateNavigator();
                if (xpNav != null)
                {
                    XPathNodeIterator nlist = xpNav.Select("FORMATCOLLECTION/FORMAT/FORMAT_TEXTELEMENT/TEXTELEMENT");
                    if (nlist.Count > 0)
                    {
                        while (nlist.MoveNext())
                        {
                            XPathNavigator tempNav = nlist.Current.SelectSingleNode("TEXTELEMENT_OPTION/TEXTELEMENTOPTION/OPTIONVALUE");
                            if (tempNav != null)
                            {

                                // The builder is cleared and reused for each element. finalOutput
                                // is overwritten by every create call, so the method returns the
                                // last call's result, or the search's null when no element has an
                                // option value.
                                updateInput.Remove(0, updateInput.Length);
                                updateInput.AppendFormat("<TEXTELEMENTVALUE>\r\n" +
                                                                "<TEXTELEMENTACTUALVALUE>{0}</TEXTELEMENTACTUALVALUE>\r\n" +
                                                                "<ARTWORK_TEXTELEMENTVALUE TYPE='RELATION'>{1}</ARTWORK_TEXTELEMENTVALUE>\r\n" +
                                                                "<TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'>{2}</TEXTELEMENT_TEXTELEMENTVALUE>\r\n" +
                                                            "</TEXTELEMENTVALUE>", tempNav.InnerXml, ArtworkID, nlist.Current.SelectSingleNode("TEXTELEMENTID").InnerXml);

                                string searchString = updateInput.ToString();
                                finalOutput = ArtworkProducerEngine.CreateAndUpdateData(ref searchString, "CREATEDATA", UserID, Language, TenantName);
                            }
                        }
                    }
                }
            }

            return finalOutput;
        }

		/// <summary>
		/// Looks up the USER linked to the artwork through ARTWORK_MODIFIER and returns its USERID
		/// in LastModifierID. The ID is read from the output even when the search reports errors,
		/// and the error collection is returned for the caller to check.
		/// </summary>
		private string GetArtworkLastModifier(string ArtworkID, out string LastModifierID)
		{

			LastModifierID = null;
			string tempPIOutputXML = null;

			OMInterface objOMInterface = new OMInterface(UserID, Language, TenantName);

			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("<SEARCH>\r\n" +
										"<TARGETOBJECT>USER</TARGETOBJECT>\r\n" +
										"<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                        "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
                                        "<TARGETENTITY>\r\n" +
											"<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
											"<FILTERLIST>\r\n" +
												"<FILTER>\r\n" +
													"<EXPRESSION>ARTWORKID</EXPRESSION>\r\n" +
													 "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
													"<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n" +
													"<FILTERID>1</FILTERID>\r\n" +
													"<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
													"<RELATIONSHIPNAME>ARTWORK_MODIFIER</RELATIONSHIPNAME>\r\n" +
												"</FILTER>\r\n" +
											"</FILTERLIST>\r\n" +
											"<SELECTLIST>\r\n" +
												"<EXPRESSION>\r\n" +
													"<FIELDNAME>USERID</FIELDNAME>\r\n" +
													"<ALIAS>USERID</ALIAS>\r\n" +
												"</EXPRESSION>\r\n" +
											"</SELECTLIST>\r\n" +
										 "</TARGETENTITY>\r\n" +
									  "</SEARCH>", ArtworkID);


			string errorCollection = objOMInterface.GetHierarchialData(sb.ToString(), ref tempPIOutputXML);

			LastModifierID = ALCommon.GetInnerValue(ref tempPIOutputXML, "<USERID>", "</USERID>");

			return errorCollection;
		}


        /// <summary>
        /// Creates the basic artwork data in cache from the input data
        /// </summary>
        private string GenerateArtwork_Cache_Section_TextElements(string FormatID, ref string ArtworkXML)
        {
            // Runs in order and stops at the first checked failure. It makes sure the format cache
            // is complete, prepares the artwork cache, creates a section named after the artwork,
            // links it to the artwork and creates default text element values. Errors are wrapped
            // by the objErrorCommon field, which is replaced on each call. The error XML is
            // returned, and null means every checked step succeeded.
            string ErrorList = null;


            ArtworkProducerCache objCacheArtworkProducer = new ArtworkProducerCache(UserID, Language, TenantName);
            // The artwork ID, and later the artwork name, are read by tag from the input XML.
            string artworkID = ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");
            objErrorCommon = new ALErrorCommon();




            // The format cache is prepared only when ValidateFormatCache reports it incomplete. A
            // failure here is also stored in the ReturnErrorXML field.
            bool tempHasCompletedCache = objCacheArtworkProducer.ValidateFormatCache(FormatID);

            if (!tempHasCompletedCache)
            {
                ErrorList = objCacheArtworkProducer.PrepareFormatCache(FormatID);
                if (ErrorList != null)
                { 
                    objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_PREPARECACHE_FAILED", GetType().ToString(), "CreateArtwork", null, ErrorList);

                    ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
            }

            ErrorList = objCacheArtworkProducer.PrepareArtworkCache(artworkID, "CREATE");

            string NewSectionID = null;
            string artworkName = ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKNAME>", "</ARTWORKNAME>");

            ArtworkProducerCommon objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);

            string tempAns = null;
            objArtworkProducerCommon.Mode = ArtworkProducerCommon.ModeType.Generation;


            string tempArtworkName = artworkName;
            // ConvertToAlphaNumericString works on a copy passed by ref. When it returns an empty
            // result, the converted name is used; otherwise the raw artwork name is used. In both
            // cases the artwork ID is appended, so a name N and ID 15 give "N_15".
            tempAns = ArtworkProducerEngine.ConvertToAlphaNumericString(ref tempArtworkName);

            if(string.IsNullOrEmpty(tempAns))
            {
                ErrorList = objArtworkProducerCommon.CreateSection(tempArtworkName + "_" + artworkID, null, out NewSectionID);
            }
            else
            {
                ErrorList = objArtworkProducerCommon.CreateSection(artworkName + "_" + artworkID, null, out NewSectionID);
            }

            if (ErrorList != null)
            {
                objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_CREATESECTION_FAILED", GetType().ToString(), "CreateArtwork", null, ErrorList);
                ErrorList = objErrorCommon.ErrorCollectionXML;
                return ErrorList;
            }

			StringBuilder sb = new StringBuilder(50);
			// The new section is attached to the artwork through the ARTWORK_SECTION relation by
			// an update that passes false as its second argument.
			sb.AppendFormat("<ARTWORK><ARTWORKID>{1}</ARTWORKID><ARTWORK_SECTION TYPE='RELATION'>{0}</ARTWORK_SECTION></ARTWORK>", NewSectionID, artworkID);

			string inputxml = sb.ToString();

			ErrorList = UpdateArtwork(ref inputxml, false);
            if (ErrorList != null)
            {
                objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_FAILED", GetType().ToString(), "CreateArtwork", null, ErrorList);
                return objErrorCommon.ErrorCollectionXML;
            }
            // Text element values are created only after the section is linked. An error here is
            // wrapped under the same error code as a failed update.
            ErrorList = CreateTextElementValueForTE(FormatID, artworkID);
            if (ErrorList != null)
            {
                objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_FAILED", GetType().ToString(), "CreateArtwork", null, ErrorList);
                ErrorList = objErrorCommon.ErrorCollectionXML;
            }

            return ErrorList;
        }

        /// <summary>
        /// Reads the PATH of the ORIGINALFILE of one graphic element, asking for the file itself
        /// with FileRequired='Yes'. The search output arrives in the ErrorList variable, while the
        /// return value of GetHierarchialData is the error. PATH is read only when that error is
        /// null or empty; otherwise null is returned.
        /// </summary>
        internal string getExternalFileFromDB(string GEID)
        {
            string ErrorList = null;
            OMInterface objOMInterface = new OMInterface(UserID, Language, TenantName);
            StringBuilder sb = new StringBuilder();
            string returnPath = null;
            sb.AppendFormat("<SEARCH>\r\n" +
                                        "<TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>\r\n" +
                                        "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                        "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
                                        "<TARGETENTITY>\r\n" +
                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
                                            "<FILTERLIST>\r\n" +
                                                "<FILTER>\r\n" +
                                                    "<EXPRESSION>GRAPHICELEMENTID</EXPRESSION>\r\n" +
                                                     "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                                    "<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n" +
                                                    "<FILTERID>1</FILTERID>\r\n" +
                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +                                                
                                                "</FILTER>\r\n" +
                                            "</FILTERLIST>\r\n" +
                                            "<SELECTLIST>\r\n" +
                                                "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME FileRequired='Yes'>ORIGINALFILE</FIELDNAME>\r\n" +
                                                    "<ALIAS>ORIGINALFILE</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +
                                            "</SELECTLIST>\r\n" +
                                         "</TARGETENTITY>\r\n" +
                                      "</SEARCH>", GEID);            
            string ret = objOMInterface.GetHierarchialData(sb.ToString(), ref ErrorList);
            if (string.IsNullOrEmpty(ret))
            {
                returnPath = ALCommon.GetInnerValue(ref ErrorList, "<PATH>", "</PATH>");
            }
            return returnPath;
        }




    }
}
