/*
 * Builds ready-to-use artwork outputs for an artwork record, resolves database-mapped text tag
 * values, strips primary key nodes from relationship XML, counts substring hits, and refreshes
 * artwork caches. Most methods pass XML strings to and from OMInterface, MediaJobEngine and
 * ArtworkProducerCommon, and report failure by returning error XML, with null meaning success.
 * GenerateReadyToUseArtwork runs a fixed sequence: it searches for the artwork, stamps a media job
 * and resolves the primary format. It then reads the tenant's output configuration, deletes old
 * assets, copies and renames each rendition file and creates one digital asset per configured
 * output. Finally it sets the artwork and job status. PrepareArtworkCache builds the artwork cache
 * only after the format cache it depends on is in place.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Security;
using Welbeza;
using Welbeza.Framework;
using System.Data;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : ALBaseEngine
    {
        #region Enums

        /// <summary>
        /// Error source kinds; ARTWORK is declared equal to Artwork, so both names share one
        /// underlying value.
        /// </summary>
        public enum ErrorObjectType
        {
            Artwork,
            MediaJob,
            ARTWORK = Artwork
        };
        #endregion


        /// <summary>
        /// Output is null unless TAGCONFIGURATIONXML holds content. Otherwise the
        /// SEARCHCONFIGURATION block, with $ARTWORKID$ filled in, is run as a hierarchical search.
        /// Each configured FIELD XPath is evaluated against the result, and the inner XML of every
        /// hit is joined in document order with no separator. Returns null on success, or the
        /// search error string, leaving the output null.
        /// </summary>
        internal string PopulateTextTagMappedToDatabaseField(string FormatID, string ArtworkID, XPathNavigator TextElementNav, out string TextElementValue)
        {
            string returnStatus = null;
            OMInterface objOMInterface = null;
            XPathNavigator tagConfigNav = null;
            string tagConfigXML = null;
            XPathDocument tagConfigDoc = null;
            string searchStr = null;
            string tagConfigResultNav = null;
            XPathDocument tagConfigResultDoc = null;
            string tagValue = null;

            XPathNodeIterator tagValueMappingNIT = null;
            string xpath = null;
            XPathNavigator resultNav = null;

            // Set first so the out value is defined on every return path, including the early
            // error return.
            TextElementValue = null;

            try
            {
                objOMInterface= new OMInterface(UserID, Language, TenantName);
                // Both TEXTELEMENTID and TAGCONFIGURATIONXML children must exist; a missing one
                // makes SelectSingleNode return null, and the member access throws, which
                // propagates out through the catch.
                string strTextElementID = TextElementNav.SelectSingleNode(@"TEXTELEMENTID").Value;
                tagConfigXML = TextElementNav.SelectSingleNode(@"TAGCONFIGURATIONXML").InnerXml;
                if (!string.IsNullOrEmpty(tagConfigXML))
                {
                    tagConfigDoc = new XPathDocument(new StringReader(tagConfigXML));
                    tagConfigNav = tagConfigDoc.CreateNavigator();
                    // The search template is taken as raw inner XML, so it still contains the
                    // $ARTWORKID$ placeholder at this point.
                    searchStr = tagConfigNav.SelectSingleNode(@"TAGCONFIGURATION/DATASOURCE_CONFIG/DATABASEFIELD_CONFIG/SEARCHCONFIGURATION").InnerXml;
                    // The artwork ID is XML-escaped before substitution so characters such as < or
                    // & cannot break the search XML.
                    searchStr = searchStr.Replace("$ARTWORKID$", SecurityElement.Escape(ArtworkID));
                    // GetHierarchialData fills tagConfigResultNav through ref with the result XML;
                    // a non-null return is treated as an error and handed straight back.
                    returnStatus = objOMInterface.GetHierarchialData(searchStr, ref tagConfigResultNav);
                    if (returnStatus != null)
                    { 
                        return returnStatus; 
                    }
                    // The search result is parsed once; a fresh navigator is created from it for
                    // each field mapping below.
                    tagConfigResultDoc = new XPathDocument(new StringReader(tagConfigResultNav));
                    tagValue = null;

                    // Each FIELD element carries an XPath attribute that is evaluated against the
                    // search result, not against the tag configuration.
                    tagValueMappingNIT = tagConfigNav.Select(@"TAGCONFIGURATION/DATASOURCE_CONFIG/DATABASEFIELD_CONFIG/TAGVALUE_FIELD_MAPPING/FIELD");
                    while (tagValueMappingNIT.MoveNext())
                    {
                        xpath = tagValueMappingNIT.Current.GetAttribute("XPath","");
                        resultNav = tagConfigResultDoc.CreateNavigator().SelectSingleNode(xpath);
                        // Fields whose XPath matches nothing are skipped, so if no field matches,
                        // TextElementValue ends up null rather than empty.
                        if (resultNav != null)
                        {
                            // Appending to a null string yields the appended text, so the first
                            // hit needs no special case; hits "Blue" then "Box" give "BlueBox".
                            tagValue += resultNav.InnerXml;
                        }
                    }// end of while loop
                    TextElementValue = tagValue;
                }

				// Success is signalled by null; the value itself travels through the out
				// parameter.
				return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        // This method will remove the all the primary key nodes as the primary key nodes are not permitted to update
        private string RemovePrimaryKeyNodes(string PrimaryKeyName, string RelationshipName, XmlDocument ObjectCollectionXMLDoc)
        {

            StringBuilder strConstruct = null;
            XmlNodeList relationNavigatorNodeList = null;
            XmlNodeList removePrimaryKeyList = null;
            ALEngineError engineError = null;

            try
            {
                // The builder is reused for both XPath patterns built in this method.
                strConstruct = new StringBuilder(15);
                // "//" matches elements with the relationship name at any depth in the document,
                // not just top-level ones.
                strConstruct.AppendFormat("//{0}", RelationshipName);

                relationNavigatorNodeList = ObjectCollectionXMLDoc.SelectNodes(strConstruct.ToString());

                foreach (XmlNode currentChildNode in relationNavigatorNodeList)
                {
                    ((XmlElement)currentChildNode).SetAttribute("TYPE", "RELATION");
                    // Clears the previous pattern so the builder holds only the primary key path
                    // for this node.
                    strConstruct.Remove(0, strConstruct.Length);
                    strConstruct.AppendFormat("*/{0}", PrimaryKeyName);

                    removePrimaryKeyList = currentChildNode.SelectNodes(strConstruct.ToString());

                    foreach (XmlNode currentPrimaryKeyNode in removePrimaryKeyList)
                    {
                        // Removal edits the caller's XmlDocument in place; nothing is returned
                        // apart from the status.
                        currentPrimaryKeyNode.ParentNode.RemoveChild(currentPrimaryKeyNode);
                    }
                }
            }
            catch (Exception ex)
            {
                //Generating Error
                engineError = new ALEngineError();
                // On failure the error is recorded under a fixed code; any removals already made
                // stay in the document.
                engineError.AppendError("ARTWORKPRODUCERENGINE_REMOVING_PRIMARYKEY_NODES_FAILED", this.GetType().ToString(), "RemovePrimaryKeyNodes", ex, null);
                // Returns the error collection XML; the null return below means success.
                return engineError.ErrorCollectionXML;
            }
            return null;
        }

        #region ComputeStringFrequency
        /// <summary>
        /// Counts occurrences of SearchString in InputString, including overlapping ones, because
        /// each search resumes one character after the last hit. For "aaaa" and "aa", hits are at
        /// 0, 1 and 2, giving 3. Null arguments throw.
        /// </summary>
        int ComputeStringFrequency(string InputString , string SearchString)
        {
          int startpos;
          int next;
          int inlen;
          int remlen;
          int foundcount = 0;

	      inlen = InputString.Length;
	      startpos = 0;
	      remlen = 0;

	      // Keeping startpos no greater than inlen keeps remlen at zero or above, which IndexOf
	      // needs for its count argument.
	      for (next = 0; (startpos <= inlen) && (next > -1); startpos = next + 1)
	      {
		            // remlen limits the search to the rest of the string from startpos.
		            remlen = (inlen - startpos);

		            next = InputString.IndexOf(SearchString, startpos, remlen);

		            // A miss ends the scan; no later position can contain a hit.
		            if ( next == -1 )
			        {
			             break;
			        }

		             foundcount ++;
	      }//eof loop
	    return foundcount;
        } 
        #endregion

        /// <summary>
        /// Looks up the artwork and its format files and stamps a READYTOUSE media job. For each
        /// output that the tenant config lists for this solution and job type, it copies the
        /// original, preview and thumbnail files under new names and creates a digital asset. It
        /// then sets the artwork and job status. Returns null on success or error XML.
        /// </summary>
        public string GenerateReadyToUseArtwork(string ArtworkID, string JobType)
        {
            StringBuilder strCondition = null;
            OMInterface objOMInterface = null;
            string retStatus = null;
            string searchResult = null;
            XPathDocument docXpath = null;
            XPathNavigator navXpath = null;
            string strArtworkName = null;
            string formatId = null;

            MediaJobEngine mediaJobEngine = null;
            StringBuilder mediaJobXML = null;
            string submittedMediaJobXML = null;
            string jobID = null;

            string primaryFormatId = null;
            string fileType = null;
            string thumbnailFile = null;
            string thumbnailFileType = null;

            string rendOrigFileName = null;
            string rendOrigFileType = null;

            string thumbnailActualHeight = null;
            string thumbnailActualWidth = null;
            string previewFile = null;
            string previewType = null;
            
            string digitalAssetID = null;

            XPathNavigator thbActualHeightNav = null;
            XPathNavigator thbActualWidthNav = null;

            ArtworkProducerCommon objAPCommon=null;
            string displayStatus = null;
            try
            {

                // Paired with the end log in the finally block, which runs on every exit path,
                // including exceptions.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine GenerateReadyToUseArtwork Starts");
                objAPCommon = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);
                // Resolves the display label for the in-progress status; displayStatus is written
                // into the job XML as {9}.
                objAPCommon.GetDisplayStatus("Artwork", "Artwork Generation In Progress", out displayStatus);
                
                strCondition = new StringBuilder(20);
                // {0} to {3} fill the session info and {4} the escaped artwork ID. The
                // FileRequired file fields are what the output loop later finds under
                // FORMAT_ARTWORK/FORMAT/FILESYSTEM/FILE by FIELDNAME.
                strCondition.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
							                                <FIELDNAME>ARTWORKID</FIELDNAME>
							                                <ALIAS>ARTWORKID</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>ARTWORKNAME</FIELDNAME>
							                                <ALIAS>ARTWORKNAME</ALIAS>
						                                </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
							                            <FILTER>
								                            <EXPRESSION>ARTWORKID</EXPRESSION>
								                            <OPERATOR>EQUALTO</OPERATOR>
								                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
								                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                            </FILTER>
                                                    </FILTERLIST>
                                                    <RELATIONSHIP NAME='FORMAT_ARTWORK'>
                                                        <SELECTLIST>
							                                <EXPRESSION>
								                                <FIELDNAME>FORMATID</FIELDNAME>
								                                <ALIAS>FORMATID</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME FileRequired='Yes'>ORIGINALFILE</FIELDNAME>
								                                <ALIAS>ORIGINALFILE</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME FileRequired='Yes'>PREVIEWFILE</FIELDNAME>
								                                <ALIAS>PREVIEWFILE</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME FileRequired='Yes'>THUMBNAILFILE</FIELDNAME>
								                                <ALIAS>THUMBNAILFILE</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME>THUMBNAILACTUALHEIGHT</FIELDNAME>
								                                <ALIAS>THUMBNAILACTUALHEIGHT</ALIAS>
							                                </EXPRESSION>
							                                <EXPRESSION>
								                                <FIELDNAME>THUMBNAILACTUALWIDTH</FIELDNAME>
								                                <ALIAS>THUMBNAILACTUALWIDTH</ALIAS>
							                                </EXPRESSION>
							                            </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>
                                            </SEARCH>", Language, TenantName, this.UserID, this.SessionID, SecurityElement.Escape(ArtworkID));

                objOMInterface = new OMInterface(UserID, Language, TenantName);

                retStatus = objOMInterface.GetHierarchialData(strCondition.ToString(), ref searchResult);

                // A failed search skips all work and falls through to the error status branch with
                // jobID still null.
                if (retStatus == null)
                {
                    docXpath = new XPathDocument(new StringReader(searchResult));
                    navXpath = docXpath.CreateNavigator();
                    // If no ARTWORK node comes back, retStatus stays null, so control reaches the
                    // success branch below with jobID still null and no assets created.
                    navXpath = navXpath.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK");

                    if (navXpath != null)
                    {
                        strArtworkName = navXpath.SelectSingleNode("ARTWORKNAME").Value;
                        // Only the first FORMAT under FORMAT_ARTWORK is used; a missing FORMATID
                        // throws and is reported by the catch.
                        formatId = navXpath.SelectSingleNode("FORMAT_ARTWORK/FORMAT/FORMATID").Value;

                        mediaJobEngine = new MediaJobEngine(SessionID, UserID, Language, TenantName);

                        mediaJobXML = new StringBuilder();
                        mediaJobXML.AppendFormat(@"<MEDIAJOB>");
                        if (strArtworkName != null)
                        {
                            // The job name uses the special-character-cleaned artwork name plus "
                            // Job", for example "Box12 Job".
                            mediaJobXML.AppendFormat(@"<JOBNAME>{0}</JOBNAME>",(ALSpecialCharHandling.TrimAndReplaceSpecialChars(strArtworkName))+" Job");
                        }
                        else
                        {
                            mediaJobXML.AppendFormat(@"<JOBNAME>{0}</JOBNAME>", " Job");
                        }
                        // Created, modified and submitted dates all use placeholders {0} to {5}.
                        // {6} links the user as creator. {7} appears twice: once as a plain
                        // relation, and once in a nested ARTWORK marked MODIFIED that sets the
                        // artwork to in-progress. {8} is the job type.
                        mediaJobXML.AppendFormat(@"<CREATEDON>
                                        <DAY>{0}</DAY>
                                        <MONTH>{1}</MONTH>
                                        <YEAR>{2}</YEAR>
                                        <HOUR>{3}</HOUR>
                                        <MINUTE>{4}</MINUTE>
                                        <SECOND>{5}</SECOND>
                                    </CREATEDON>
                                    <MODIFIEDON>
                                        <DAY>{0}</DAY>
                                        <MONTH>{1}</MONTH>
                                        <YEAR>{2}</YEAR>
                                        <HOUR>{3}</HOUR>
                                        <MINUTE>{4}</MINUTE>
                                        <SECOND>{5}</SECOND>
                                    </MODIFIEDON>
                                    <SUBMITTEDON>
                                        <DAY>{0}</DAY>
                                        <MONTH>{1}</MONTH>
                                        <YEAR>{2}</YEAR>
                                        <HOUR>{3}</HOUR>
                                        <MINUTE>{4}</MINUTE>
                                        <SECOND>{5}</SECOND>
                                    </SUBMITTEDON>
                                    <JOBTYPE>{8}</JOBTYPE>
                                    <JOBHANDLER>READYTOUSE</JOBHANDLER>
                                    <JOBSTATUS>New</JOBSTATUS>
                                    <MEDIAJOB_CREATOR TYPE='RELATION'>{6}</MEDIAJOB_CREATOR>
                                    <ARTWORK_MEDIAJOB TYPE='RELATION'>{7}</ARTWORK_MEDIAJOB>
                                    <ARTWORK_MEDIAJOB TYPE='RELATION'>
                                        <ARTWORK MODIFIED='TRUE'>
                                            <ARTWORKID>{7}</ARTWORKID>
                                            <ARTWORKSTATUS>Artwork Generation In Progress</ARTWORKSTATUS>
                                            <DISPLAYSTATUS>{9}</DISPLAYSTATUS>
                                        </ARTWORK>
                                    </ARTWORK_MEDIAJOB>
                                </MEDIAJOB>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, UserID, ArtworkID, JobType,displayStatus);
                        submittedMediaJobXML = mediaJobXML.ToString();

                        // StampMediaJob rewrites submittedMediaJobXML through ref; the stamped XML
                        // is where the JOBID is read from next.
                        retStatus = mediaJobEngine.StampMediaJob(formatId, ArtworkID, SolutionName, ref submittedMediaJobXML);

                        if (retStatus == null)
                        {
                            // The name is converted in place after the job name was built, so file
                            // names below use this alphanumeric form, while the job name used the
                            // earlier cleaned form.
                            ArtworkProducerEngine.ConvertToAlphaNumericString(ref strArtworkName);
                            // Takes the text between the first <JOBID> and </JOBID> tags; jobID is
                            // later used for the Done or Error update.
                            jobID = ALCommon.GetInnerValue(ref submittedMediaJobXML, "<JOBID>", "</JOBID>");
                            // Supplies primaryFormatId, which every CreateDigitalAsset call in the
                            // loop reuses.
                            retStatus = ArtworkProducerCommon.GetSectionForArtwork(this.UserID, this.Language, this.TenantName, ArtworkID, strArtworkName, out primaryFormatId, JobType);

                            if (retStatus == null)
                            {
                                // The tenant configuration file is read from disk on each call.
                                string artworkConfigPath = ALCommon.GetTenantConfigurationPath(TenantName) + "\\ArtworkGeneration_Config.xml";
                                XPathDocument artworkConfigDoc = new XPathDocument(artworkConfigPath);
                                XPathNavigator artworkConfigNav = artworkConfigDoc.CreateNavigator();
                                XPathNodeIterator artworkConfigNIT=null;
                                // Solution and job type are matched case-insensitively. translate
                                // upper-cases the attribute and ToUpper upper-cases the argument,
                                // so "Retail" and "retail" both compare as "RETAIL". Only
                                // READYTOUSE outputs are selected.
                                artworkConfigNIT = artworkConfigNav.Select(@"SOLUTIONLIST/SOLUTION[translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='"
                                            + this.SolutionName.ToUpper() + @"']/BUTTON/JOBTYPE [translate(@TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='"
                                            + JobType.ToUpper() + @"']/FORMATTYPE [@TYPE='READYTOUSE']/OUTPUTLIST/OUTPUT");

                                // The first pass only gathers each output's RELATIONSHIPNAME, so
                                // old assets for all of them are deleted before any new asset is
                                // created.
                                List<string> deleteRelationshipList = new List<string>();
                                while (artworkConfigNIT.MoveNext())
                                {
                                    deleteRelationshipList.Add(artworkConfigNIT.Current.GetAttribute("RELATIONSHIPNAME", ""));
                                }

                                if (deleteRelationshipList.Count > 0)
                                {
                                    ArtworkProducerCommon.DeleteExistingAssets(UserID, TenantName, Language, ArtworkID, deleteRelationshipList);
                                }

                                // The same query is run again because the first iterator was
                                // consumed by the collection pass.
                                artworkConfigNIT = artworkConfigNav.Select(@"SOLUTIONLIST/SOLUTION[translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='"
                                            + this.SolutionName.ToUpper() + @"']/BUTTON/JOBTYPE [translate(@TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='"
                                            + JobType.ToUpper() + @"']/FORMATTYPE [@TYPE='READYTOUSE']/OUTPUTLIST/OUTPUT");
                                while (artworkConfigNIT.MoveNext())
                                {

                                    // Reset for each output so a rendition missing this time does
                                    // not reuse the previous output's paths and types.
                                    thumbnailFile = fileType = rendOrigFileName = "";
                                    thumbnailFileType = rendOrigFileType = "";
                                    previewFile = previewType = "";
                                    thumbnailActualHeight = thumbnailActualWidth = null;

                                    XPathNavigator artworkConfigFileTypeNav = null;
                                    XPathNavigator artworkFileTypeNav = null;
                                    // The config may name which search field holds the original
                                    // rendition; without a FORMAT entry, the ORIGINALFILE alias
                                    // from the search is used.
                                    artworkConfigFileTypeNav = artworkConfigNIT.Current.SelectSingleNode("FORMAT [@RENDITIONTYPE='ORIGINAL']");
                                    string fieldNameVal = null;
                                    if (artworkConfigFileTypeNav != null)
                                    {
                                        fieldNameVal = artworkConfigFileTypeNav.GetAttribute("FIELDNAME", "");
                                    }
                                    else
                                    {
                                        fieldNameVal = @"ORIGINALFILE";
                                    }
                                    // Finds the file entry whose FIELDNAME text equals the chosen
                                    // field; if none exists, the original path and type stay
                                    // empty.
                                    artworkFileTypeNav = navXpath.SelectSingleNode(@"FORMAT_ARTWORK/FORMAT/FILESYSTEM/FILE [FIELDNAME/text()='"
                                        + fieldNameVal + @"']");
                                    if (artworkFileTypeNav != null)
                                    {
                                        fileType = artworkFileTypeNav.SelectSingleNode(@"PATH").Value;
                                        // The new name swaps the file-name stem for the artwork
                                        // name plus "_" and the output's QUALITY attribute,
                                        // keeping the source folder and extension. Only the
                                        // file-name part is rebuilt, so the folder stays as it is.
                                        // Overwrite is on, so a rerun
                                        // replaces the earlier copy of the same name.
                                        string strTempNewFileName = Path.Combine(Path.GetDirectoryName(fileType), strArtworkName+"_"+artworkConfigNIT.Current.GetAttribute("QUALITY", "") + Path.GetExtension(fileType));
                                        File.Copy(fileType, strTempNewFileName, true);
                                        fileType = strTempNewFileName;
                                        // Keeps the extension without its dot, so
                                        // "...\Box12_High.pdf" gives "pdf".
                                        rendOrigFileType = Path.GetExtension(fileType);
                                        rendOrigFileType = rendOrigFileType.Replace(".", "");
                                    }

                                    artworkConfigFileTypeNav = artworkConfigNIT.Current.SelectSingleNode("FORMAT [@RENDITIONTYPE='PREVIEW']");
                                    if (artworkConfigFileTypeNav != null)
                                    {
                                        fieldNameVal = artworkConfigFileTypeNav.GetAttribute("FIELDNAME", "");
                                    }
                                    else
                                    {
                                        // Defaults to the PREVIEWFILE alias requested in the
                                        // search.
                                        fieldNameVal = @"PREVIEWFILE";
                                    }
                                    artworkFileTypeNav = navXpath.SelectSingleNode(@"FORMAT_ARTWORK/FORMAT/FILESYSTEM/FILE [FIELDNAME/text()='"
                                        + fieldNameVal + @"']");
                                    if (artworkFileTypeNav != null)
                                    {
                                        previewFile = artworkFileTypeNav.SelectSingleNode(@"PATH").Value;
                                        // The preview copy adds "_PRV_": artwork "Box12", QUALITY
                                        // "High" and source "a.jpg" give "Box12_PRV_High.jpg" in
                                        // the source folder.
                                        string strTempNewFileName = Path.Combine(Path.GetDirectoryName(previewFile), strArtworkName+"_PRV_"+artworkConfigNIT.Current.GetAttribute("QUALITY", "") + Path.GetExtension(previewFile));
                                        File.Copy(previewFile, strTempNewFileName, true);
                                        previewFile = strTempNewFileName;
                                        previewType = Path.GetExtension(previewFile);
                                        previewType = previewType.Replace(".", "");
                                    }
                                    
                                    artworkConfigFileTypeNav = artworkConfigNIT.Current.SelectSingleNode("FORMAT [@RENDITIONTYPE='THUMBNAIL']");
                                    if (artworkConfigFileTypeNav != null)
                                    {
                                        fieldNameVal = artworkConfigFileTypeNav.GetAttribute("FIELDNAME", "");
                                    }
                                    else
                                    {
                                        // Defaults to the THUMBNAILFILE alias requested in the
                                        // search.
                                        fieldNameVal = @"THUMBNAILFILE";
                                    }
                                    artworkFileTypeNav = navXpath.SelectSingleNode(@"FORMAT_ARTWORK/FORMAT/FILESYSTEM/FILE [FIELDNAME/text()='"
                                        + fieldNameVal + @"']");
                                    if (artworkFileTypeNav != null)
                                    {
                                        thumbnailFile = artworkFileTypeNav.SelectSingleNode(@"PATH").Value;
                                        // The thumbnail copy uses "_THB_", so its name cannot
                                        // collide with the original and preview copies of the same
                                        // output.
                                        string strTempNewFileName = Path.Combine(Path.GetDirectoryName(thumbnailFile), strArtworkName+"_THB_"+artworkConfigNIT.Current.GetAttribute("QUALITY", "") + Path.GetExtension(thumbnailFile));
                                        File.Copy(thumbnailFile, strTempNewFileName, true);
                                        thumbnailFile = strTempNewFileName;
                                        thumbnailFileType = Path.GetExtension(thumbnailFile);
                                        thumbnailFileType = thumbnailFileType.Replace(".", "");
                                    }

                                    // Thumbnail dimensions come from the artwork's format row, so
                                    // every output gets the same values; they stay null when
                                    // absent.
                                    thbActualHeightNav = navXpath.SelectSingleNode(@"FORMAT_ARTWORK/FORMAT/THUMBNAILACTUALHEIGHT");
                                    if (thbActualHeightNav != null)
                                    { 
                                        thumbnailActualHeight = thbActualHeightNav.Value; 
                                    }

                                    thbActualWidthNav = navXpath.SelectSingleNode(@"FORMAT_ARTWORK/FORMAT/THUMBNAILACTUALWIDTH");
                                    if (thbActualWidthNav != null)
                                    { 
                                        thumbnailActualWidth = thbActualWidthNav.Value; 
                                    }

                                    // One digital asset is created per output and linked through
                                    // that output's RELATIONSHIPNAME. digitalAssetID is passed by
                                    // ref and reused across iterations.
                                    retStatus = CreateDigitalAsset(fileType, rendOrigFileType, previewFile, previewType,
                                                           thumbnailFile, thumbnailFileType, thumbnailActualHeight, thumbnailActualWidth, primaryFormatId, ArtworkID, artworkConfigNIT.Current.GetAttribute("RELATIONSHIPNAME", ""), "", ref digitalAssetID);
                                    // The first failing output stops the loop; assets already
                                    // created for earlier outputs remain.
                                    if (retStatus != null)
                                    { 
                                        break; 
                                    }
                                } // End of the while loop over the configured outputs
                            }

                        }
                    }   // End of the navXpath NODE which Query on the ARTWORK And GET ARTWORKID and FORMATID
                }

                // Status is chosen by case-insensitive job type: artwork generation gives "Artwork
                // Generated", preview generation gives "Draft", and any other type gives "Proof
                // Generated".
                if (retStatus == null)
                {
                    if (string.Compare(JobType, "ARTWORK GENERATION JOB", true) == 0)
                    {
                        ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Artwork Generated", ArtworkID);
                    }
                    else if (string.Compare(JobType, "PREVIEW GENERATION JOB", true) == 0)
                    {
                        ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Draft", ArtworkID);
                    }
                    else
                    {
                        ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Proof Generated", ArtworkID);
                    }

                    // The job is marked Done only after the artwork status update.
                    ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Done",jobID);

                }
                else
                {
                    // Any non-null status from the search, stamping, section lookup or asset
                    // creation lands here.
                    ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ArtworkID);
                    ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Error", jobID);
                }

                return retStatus;
            }
            catch (Exception ex)
            {
                // Exceptions bypass the status updates, so the artwork and job keep whatever
                // status they had; the error is appended to any earlier ReturnErrorXML.
                objErrorCommon.AppendError("APENGINE_ARTWORK_GENERATEREADYTOUSEARTWORK_EXCEPTION", this.GetType().ToString(), "GenerateReadyToUseArtwork", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                
                // Runs after either return, so the end marker is logged even when an exception was
                // caught.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine GenerateReadyToUseArtwork Ends");
            }
        }


        /// <summary>
        /// Returns null when both caches are already valid, otherwise the status from building the
        /// artwork cache. The format cache is built first when it is missing, because the artwork
        /// cache is validated against it.
        /// </summary>
        public string PrepareArtworkCache(string ArtworkID)
        {
            string status=null;
            string formatID = null;
            // The format ID for the artwork drives which format cache is checked and built.
            GetFormatIDForArtwork(ArtworkID, out formatID);
            ArtworkProducerCache objArtWorkCache = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);

            bool formatCacheFound = objArtWorkCache.ValidateFormatCache(formatID);
            if (formatCacheFound)
            {
                // The flag is reused here to mean the artwork cache matches the format cache; only
                // a mismatch triggers a rebuild in EDIT mode.
                formatCacheFound = objArtWorkCache.ValidateArtworkCacheWithFormatCache(ArtworkID, formatID);
                if (!formatCacheFound)
                {
                    status = objArtWorkCache.PrepareArtworkCache(ArtworkID, "EDIT");
                }
            }
            else
            {
                // The format cache is prepared first, since the artwork cache built next depends
                // on it; only the artwork step's status is returned.
                objArtWorkCache.PrepareFormatCache(formatID);
                status =objArtWorkCache.PrepareArtworkCache(ArtworkID, "EDIT");
            }
            return status;
        }

    }
}
