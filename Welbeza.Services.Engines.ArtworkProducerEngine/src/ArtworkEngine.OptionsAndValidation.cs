/*
 * Builds the option values stamped into artwork text and graphic tags, and creates the media job
 * that starts artwork or preview generation. GenerateArtwork fills a MEDIAJOB XML template and
 * hands it to MediaJobEngine.StampMediaJob. GetOption, GetTextOption, GetGraphicOption and
 * GetOption_Webservice each produce an option value from a different source: an
 * ArtworkProducerEngine lookup, the tag element's own option list, a digital asset search, or a
 * named web service. Text values from the first two pass through GetValidationDetails,
 * IsValidDataType, IsValidRange and IsValidLength before a prefix and suffix are added. All
 * methods rely on UserID, Language, TenantName, SolutionName and SessionID from the enclosing
 * class, and GenerateArtwork also reports errors through objErrorCommon.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.IO;
using Welbeza.Framework;
using Welbeza.ALWebServiceInterface;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine :  ALBaseEngine
	{
        #region Private Members
        /// <summary>
        /// Creates the required media job entries and stamps the media job with it.
        /// </summary>
        /// <param name="FormatID"></param>
        /// <param name="FormatType"></param>
        /// <param name="Usage"></param>
        /// <param name="ArtworkID"></param>
        /// <returns>error XML string</returns>
        private string GenerateArtwork(string FormatID,string FormatType,string Usage, string ArtworkID)
        {
            StringBuilder sb = null;
            MediaJobEngine objMediaJob = null;
            string errorXMLstring = null;
            string strJobData=null;
            string displayStatus=null;
            string currentJobStatus=null;
            ArtworkProducerCommon objArtProd = null;
            string jobType = null;
            string displayJobName = null;

            sb = new StringBuilder(40);
            // objArtProd is used only to turn the internal job status into the display status
            // written into the job XML.
            objArtProd = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);

            // Only the exact string "2" selects an artwork job. Any other Usage value, including
            // null or "1", falls through to a preview job, so a caller that sends an unexpected
            // value gets a preview rather than an error.
            if (Usage == "2") // ARTWORK
            {
                currentJobStatus = "Artwork Generation In Progress";
                jobType = "ArtworkJob";
                displayJobName = "ARTWORK GENERATION JOB";
            }
            else
            {
                currentJobStatus = "Preview Generation In Progress";
                jobType = "PreviewJob";
                displayJobName = "PREVIEW GENERATION JOB";
            }

            // The resolved label becomes DISPLAYSTATUS, while the untranslated currentJobStatus
            // becomes ARTWORKSTATUS, so both forms of the status are stamped on the artwork.
            objArtProd.GetDisplayStatus(currentJobStatus, out displayStatus);


            // Placeholders {0} to {5} are the day, month, year, hour, minute and second of local
            // time, written without padding (9:05 becomes 9 and 5) and reused for CREATEDON,
            // MODIFIEDON and SUBMITTEDON. {6} is FormatType as the job handler and {7} is UserID
            // as the creator. {8} is ArtworkID, placed once as a bare relation value and once
            // inside the modified ARTWORK element. {9} is jobType in JOBNAME, {10} is
            // displayJobName in JOBTYPE, and {11} and {12} are the two status forms.
            sb.AppendFormat(@"<MEDIAJOB>
                                        <JOBNAME>{9}</JOBNAME>
                                        <CREATEDON>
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
                                        <JOBTYPE>{10}</JOBTYPE>
                                        <JOBHANDLER>{6}</JOBHANDLER>
                                        <JOBSTATUS>New</JOBSTATUS>
                                        <MEDIAJOB_CREATOR TYPE='RELATION'>{7}</MEDIAJOB_CREATOR>                                            
                                        <ARTWORK_MEDIAJOB TYPE='RELATION'>{8}</ARTWORK_MEDIAJOB>
                                        <ARTWORK_MEDIAJOB TYPE='RELATION'>
                                            <ARTWORK MODIFIED='TRUE'>
                                                <ARTWORKID>{8}</ARTWORKID>
                                                <ARTWORKSTATUS>{11}</ARTWORKSTATUS>
                                                <DISPLAYSTATUS>{12}</DISPLAYSTATUS>
                                            </ARTWORK>
                                        </ARTWORK_MEDIAJOB>
                                    </MEDIAJOB>", System.DateTime.Now.Day.ToString(), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), System.DateTime.Now.Hour.ToString(), System.DateTime.Now.Minute.ToString(), System.DateTime.Now.Second.ToString(), FormatType, UserID, ArtworkID, jobType, displayJobName, currentJobStatus, displayStatus);


            // Unlike objArtProd, the media job engine is given the SessionID, which the stamping
            // call needs.
            objMediaJob = new MediaJobEngine(SessionID, UserID, Language, TenantName);

            strJobData = sb.ToString();

            // The job XML is passed by ref, so StampMediaJob may rewrite strJobData. A null return
            // is treated as success, and any non-null string as a failure description.
            errorXMLstring = objMediaJob.StampMediaJob(FormatID, ArtworkID, SolutionName, ref strJobData);

            // On failure the raw error is wrapped into objErrorCommon. The returned value is then
            // the whole accumulated error collection, not only this failure, so earlier errors
            // recorded on the same object come back too.
            if (errorXMLstring != null)
            {
                objErrorCommon.AppendError("APENGINE_ARTWORK_STAMPMEDIAJOB_FAILED", GetType().ToString(), "PopulateOptionsAndGenerateArtwork", null, errorXMLstring);
                errorXMLstring = objErrorCommon.ErrorCollectionXML;

            }            

            // Returns null when the job was stamped, otherwise error collection XML.
            return errorXMLstring;
        }

        /// <summary>
        /// Calls ArtworkProducerEngine to retrieve the option to be stamped based on the config params.
        /// </summary>
        /// <param name="xpElementNav"></param>
        /// <param name="TagType"></param>
        /// <param name="TaxonomyDataXML"></param>
        /// <param name="BookTaxonomy"></param>
        /// <param name="OptionValue"></param>
        /// <param name="TE_DigitalAsset"></param>
        /// <returns></returns>
        private string GetOption(XPathNavigator xpElementNav, string TagType, string TaxonomyDataXML,bool BookTaxonomy, out string OptionValue, out string TE_DigitalAsset)
        {
            string FieldName = null;
            string TagConfigurationXML = null;
            string errString = null;
            string xmlResult = null;
            string TaxonomyId = null;
            string prefix = null;
            string suffix = null;
            StringBuilder sb = null;
            string strDigitalAssetID=null;
            // arEngine performs the data lookup for the tag. This method only interprets the
            // DIGITALASSETCOLLECTION XML it returns.
            ArtworkProducerEngine arEngine = new ArtworkProducerEngine(UserID, Language, TenantName, SolutionName);
            string strRelationShipName = null;
            string strRelatedObjName = null;
            string strOptionValueColName = null;

            try
            {
                // A missing TAGPREFIX or TAGSUFFIX becomes an empty string, so the concatenations
                // further down add nothing instead of producing "null" text.
                if (xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX") != null)
                {
                    prefix = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX").Value;
                }
                else
                {
                    prefix = string.Empty;
                }

                if (xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX") != null)
                {
                    suffix = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX").Value;
                }
                else
                {
                    suffix = string.Empty;
                }

                // get the values for OPTIONVALUEINFO
                if (xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATIONSHIPNAME") != null)
                {
                    strRelationShipName = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATIONSHIPNAME").Value;
                }
                if (xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATEDOBJECTNAME") != null)
                {
                    strRelatedObjName = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATEDOBJECTNAME").Value;
                }
                if (xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/OPTIONVALUECOLUMN") != null)
                {
                    strOptionValueColName = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/OPTIONVALUECOLUMN").Value;
                }

                // If any one of the three OPTIONVALUEINFO names is missing or empty, all three are
                // replaced together. A partial configuration is therefore never mixed with
                // defaults, and the option path becomes
                // DIGITALASSET_TAGTAXONOMY/TAGTAXONOMY/OPTIONVALUE.
                if (string.IsNullOrEmpty(strRelationShipName) || string.IsNullOrEmpty(strRelatedObjName) || string.IsNullOrEmpty(strOptionValueColName))
                {
                    strRelationShipName = "DIGITALASSET_TAGTAXONOMY";
                    strRelatedObjName = "TAGTAXONOMY";
                    strOptionValueColName = "OPTIONVALUE";
                }


                // The comparison ignores case. Only "GRAPHIC" reads GRAPHICTAGNAME; every other
                // TagType is handled as text and gets the StringBuilder. That builder collects
                // referenced asset ids, so graphic tags always return a null TE_DigitalAsset.
                if (string.Compare(TagType, "GRAPHIC", true) == 0)
                {
                    FieldName = xpElementNav.SelectSingleNode("GRAPHICTAGNAME").Value;
                }
                else
                {
                    FieldName = xpElementNav.SelectSingleNode("TEXTTAGNAME").Value;
                    sb= new StringBuilder(20);
                }

                // The inner XML of TAGCONFIGURATIONXML is passed as the lookup configuration. A
                // missing node here, or a missing tag-name node above, throws, and the catch at
                // the end clears both outputs.
                TagConfigurationXML = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML").InnerXml;

                // These defaults stand whenever the lookup reports an error or returns an empty
                // result: an empty option value and no asset list.
                OptionValue = string.Empty;
                TE_DigitalAsset = null;

                // errString is returned to the caller exactly as the lookup produced it. The catch
                // below never changes it, so a null return does not guarantee a usable option.
                errString = arEngine.GetOption(FieldName, TagConfigurationXML, TaxonomyDataXML,BookTaxonomy, out xmlResult);

                if (errString == null && !string.IsNullOrEmpty(xmlResult))
                {
                    string DataType = null;
                    bool LengthValidation = false;
                    bool RangeValidation = false;
                    int MaxValue = 0;
                    int MinValue = 0;
                    // OptionCount stays 1 unless the tag type is exactly TEXT, ignoring case.
                    // Graphic tags therefore always take the single-option path.
                    int OptionCount = 1;
                    int MaxLength = 0;

                    // A TagType that is neither GRAPHIC nor TEXT keeps a null DataType.
                    // IsValidDataType then throws on the null inside its own try and returns
                    // false, so any value found for such a tag ends up null.
                    if (string.Compare(TagType, "TEXT", true) == 0)
                    {
                        GetValidationDetails(xpElementNav, out DataType, out LengthValidation, out MaxLength, out RangeValidation, out MinValue, out MaxValue, out OptionCount);
                    }            

                    XPathDocument XPathDom = null;
                    XPathNavigator xpnav = null;
                    XPathNodeIterator xPathNodeList = null;

                    XPathDom = new XPathDocument(new StringReader(xmlResult));
                    xpnav = XPathDom.CreateNavigator();

                    // A count of 1 uses only the first DIGITALASSET. If none exists, xpnav becomes
                    // null and the next selection throws into the catch, which returns null
                    // outputs.
                    if (OptionCount == 1)
                    {
                        xpnav = xpnav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");

                        if (string.Compare(TagType, "GRAPHIC", true) == 0)
                        {
                            // For graphic tags the option value is the asset id itself. No
                            // validation, prefix or suffix is applied to it.
                            OptionValue = xpnav.SelectSingleNode("DIGITALASSETID").Value;
                            OptionCount--;
                        }
                        else
                        {
                            if (xpnav.SelectSingleNode(strRelationShipName + "/" + strRelatedObjName + "/" + strOptionValueColName) != null)
                            {
                                OptionValue = xpnav.SelectSingleNode(strRelationShipName + "/" + strRelatedObjName + "/" + strOptionValueColName).Value;

                                // save the referenced digital asset in case the option value is not stamped properly due to data error or prefix/suffix
                                strDigitalAssetID = xpnav.SelectSingleNode("DIGITALASSETID").Value;
                            }
                            // The count is decremented even when no option value was found.
                            // Emptiness on this path is signalled by OptionValue itself, not by
                            // the count check further down.
                            OptionCount--;

                            if (!string.IsNullOrEmpty(OptionValue))
                            {
                                // validate the option value against the selected field node including range and length validations
                                if (IsValidDataType(DataType, OptionValue))
                                {
                                    // Bounds reach IsValidRange as integer strings and are
                                    // compared as doubles, inclusive at both ends. For example,
                                    // with MinValue 1 and MaxValue 10, "10" passes and "12" is
                                    // cleared. A non-numeric value under an active range check
                                    // throws there and ends in the catch.
                                    if (RangeValidation && !IsValidRange(OptionValue, MinValue.ToString(), MaxValue.ToString()))
                                        OptionValue = null;

                                    if (!string.IsNullOrEmpty(OptionValue))
                                    {
                                        if (LengthValidation && !IsValidLength(OptionValue, MaxLength))
                                            OptionValue = null;
                                    }
                                }
                                else
                                {
                                    OptionValue = null;
                                }

                                if (!string.IsNullOrEmpty(OptionValue))
                                {
                                    // The prefix and suffix are added only after validation, so
                                    // they never count toward range or length. For example, prefix
                                    // "$" and value "5" give "$5". The asset id is added with a
                                    // trailing comma, such as "123,".
                                    OptionValue = prefix + OptionValue + suffix;
                                    if (!string.IsNullOrEmpty(strDigitalAssetID))
                                        sb.AppendFormat("{0},", strDigitalAssetID);
                                }
                                
                            }

                        }
                    }
                    else
                    {
                        // This branch is reached only for TEXT tags, because only they read a
                        // count from the validators. It walks every returned asset in document
                        // order until enough valid options have been accepted.
                        xPathNodeList = xpnav.Select("DIGITALASSETCOLLECTION/DIGITALASSET");

                        if (string.Compare(TagType, "TEXT", true) == 0)
                        {
                            string strOption = null;

                            while (xPathNodeList.MoveNext())
                            {
                                // An asset lacking the relationship path makes this selection
                                // null, and reading Value throws. That exits through the catch,
                                // discarding options already gathered.
                                strOption = xPathNodeList.Current.SelectSingleNode(strRelationShipName + "/" + strRelatedObjName + "/" + strOptionValueColName).Value;

                                // save the referenced digital asset in case the option value is not stamped properly due to data error or prefix/suffix
                                strDigitalAssetID = xPathNodeList.Current.SelectSingleNode("DIGITALASSETID").Value;
                                
                                // validate the option value against the selected field node including date type validation
                                // no range validation and length validation at this point. Those validations are called only after all relevant options are appended
                                if (!string.IsNullOrEmpty(strOption) && IsValidDataType(DataType, strOption))
                                {
                                    // Each candidate gets its own prefix and suffix. Accepted
                                    // candidates are joined with CRLF, so a result for two options
                                    // looks like "[a]\r\n[b]".
                                    strOption = prefix + strOption + suffix;

                                    // if the option to be added is not the first option, prepend a carriage return and update the option value to be truncated
                                    if (!string.IsNullOrEmpty(OptionValue))
                                    {
                                        strOption = OptionValue + "\r\n" + strOption;
                                    }

                                    // The length check uses the joined text with the prefixes,
                                    // suffixes and line breaks removed. For example, with
                                    // MaxLength 10, "[abc]" plus "defgh" strips to "abcdefgh" (8
                                    // characters) and is accepted. A further "xyz" would make 11
                                    // and is rejected.
                                    if (LengthValidation)
                                    {
                                        string strRemainingOptions = strOption;
                                        if (!string.IsNullOrEmpty(prefix) && !string.IsNullOrEmpty(suffix))
                                        {
                                            strRemainingOptions = strOption.Replace(prefix, "").Replace(suffix, "");
                                        }
                                        else if (!string.IsNullOrEmpty(prefix))
                                        {
                                            strRemainingOptions = strOption.Replace(prefix, "");
                                        }
                                        else if (!string.IsNullOrEmpty(suffix))
                                        {
                                            strRemainingOptions = strOption.Replace(suffix, "");
                                        }

                                        // A rejected candidate leaves OptionValue at its last
                                        // accepted text and is not counted. The loop keeps trying
                                        // later, possibly shorter, options.
                                        if (IsValidLength(strRemainingOptions.Replace("\r\n", ""), MaxLength))
                                        {
                                            OptionValue = strOption;
                                            OptionCount--;

                                            if (!string.IsNullOrEmpty(strDigitalAssetID))
                                                sb.AppendFormat("{0},", strDigitalAssetID);
                                        }
                                    }
                                    else
                                    {
                                        OptionValue = strOption;
                                        OptionCount--;

                                        if (!string.IsNullOrEmpty(strDigitalAssetID))
                                            sb.AppendFormat("{0},", strDigitalAssetID);
                                    }

                                    // Stops once exactly the required number has been accepted. A
                                    // count of 0 or below from the validators is never hit on the
                                    // way down, so every valid option that fits is then joined.
                                    if (OptionCount == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Multi-option results are all-or-nothing. If fewer than OptionCount options
                    // were accepted, the text is cleared, yet TE_DigitalAsset below still lists
                    // the ids of the options that were accepted.
                    if (OptionCount > 0)
                    {
                        OptionValue = null;
                    }

                    // sb is null for graphic tags, which leaves TE_DigitalAsset at null.
                    if (sb != null)
                    {
                        TE_DigitalAsset= sb.ToString();
                    }
                }
            }
            catch (Exception)
            {
                OptionValue = null;
                TE_DigitalAsset = null;
            }

            return errString;
        }

        /// <summary>
        /// Handles the case when TEXTTAG is identified to stamp plain text. This function retrieves the default option and returns the same to GetOption_Text function
        /// </summary>
        /// <param name="xpElementNav"></param>
        /// <param name="OptionValue"></param>
        /// <returns>error XML string</returns>
        private string GetTextOption(XPathNavigator xpElementNav, out string OptionValue)
        {
            // errString is never assigned, so this method returns null on every path. All failures
            // show up only as a null OptionValue.
            string errString = null;
            string strPrefix = null;
            string strSuffix = null;
            string strDataType = null;
            bool booLengthValidation = false;
            bool bRangeValidation = false;
            int iMinValue = 0;
            int iMaxValue = 0;
            int iOptionCount = 1;
            int iMaxLength = 0;

            try
            {

                // Same prefix and suffix rules as GetOption: an absent node contributes an empty
                // string.
                if (xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX") != null)
                {
                    strPrefix = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX").Value;
                }
                else
                {
                    strPrefix = string.Empty;
                }

                if (xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX") != null)
                {
                    strSuffix = xpElementNav.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX").Value;
                }
                else
                {
                    strSuffix = string.Empty;
                }

                // Validation details are always read here, so the DATATYPE, FIELDNODE and
                // ISMULTIPLEALLOWED nodes must exist. A missing one throws into the catch and
                // yields a null option.
                GetValidationDetails(xpElementNav, out strDataType, out booLengthValidation, out iMaxLength, out bRangeValidation, out iMinValue, out iMaxValue, out iOptionCount);
                
                OptionValue = null;

                if (iOptionCount == 1)
                {
                    // select the default option
                    XPathNavigator xpDefaultOption = xpElementNav.SelectSingleNode("TEXTELEMENT_OPTION/TEXTELEMENTOPTION[ISDEFAULTOPTION='1']/OPTIONVALUE");
                    if (xpDefaultOption != null)
                    {
                        OptionValue = xpDefaultOption.Value;
                    }

                    // The count is decremented whether or not a default was found, so the final
                    // check does not clear the value on this path.
                    iOptionCount--;

                    if (!string.IsNullOrEmpty(OptionValue))
                    {
                        // validate the option value against the selected field node including range and length validations
                        if (IsValidDataType(strDataType, OptionValue))
                        {
                            if (bRangeValidation && !IsValidRange(OptionValue, iMinValue.ToString(), iMaxValue.ToString()))
                                OptionValue = null;

                            if (!string.IsNullOrEmpty(OptionValue))
                            {
                                if (booLengthValidation && !IsValidLength(OptionValue, iMaxLength))
                                    OptionValue = null;
                            }
                        }
                        else
                        {
                            OptionValue = null;
                        }

                        if (!string.IsNullOrEmpty(OptionValue))
                        {
                            OptionValue = strPrefix + OptionValue + strSuffix;
                        }
                    }                    
                }
                else
                {
                    // When more than one option is required, every TEXTELEMENTOPTION is a
                    // candidate in document order, whether or not it is flagged as default.
                    XPathNodeIterator xpOptionList = xpElementNav.Select("TEXTELEMENT_OPTION/TEXTELEMENTOPTION");
                    string strOption = null;

                    while (xpOptionList.MoveNext())
                    {
                        // An option without an OPTIONVALUE child makes this selection null and
                        // throws, ending in the catch with a null value.
                        strOption = xpOptionList.Current.SelectSingleNode("OPTIONVALUE").Value;

                        // validate the option value against the selected field node including date type validation
                        // no range validation and length validation at this point. Those validations are called only after all relevant options are appended
                        if (!string.IsNullOrEmpty(strOption) && IsValidDataType(strDataType, strOption))
                        {
                            // Same joining as GetOption: the prefix and suffix wrap each option,
                            // and accepted options are separated by CRLF.
                            strOption = strPrefix + strOption + strSuffix;

                            // if the option to be added is not the first option, prepend a carriage return and update the option value to be truncated
                            if (!string.IsNullOrEmpty(OptionValue))
                            {
                                strOption = OptionValue + "\r\n" + strOption;
                            }

                            if (booLengthValidation)
                            {
                                string strRemainingOptions = strOption;

                                if (!string.IsNullOrEmpty(strPrefix) && !string.IsNullOrEmpty(strSuffix))
                                {
                                    strRemainingOptions = strOption.Replace(strPrefix, "").Replace(strSuffix, "");
                                }
                                else if (!string.IsNullOrEmpty(strPrefix))
                                {
                                    strRemainingOptions = strOption.Replace(strPrefix, "");
                                }
                                else if (!string.IsNullOrEmpty(strSuffix))
                                {
                                    strRemainingOptions = strOption.Replace(strSuffix, "");
                                }

                                // Length is measured on the joined text with prefixes, suffixes
                                // and line breaks removed. A candidate that would overflow is
                                // skipped, and the previous accepted text is kept.
                                if (IsValidLength(strRemainingOptions.Replace("\r\n", ""), iMaxLength))
                                {
                                    OptionValue = strOption;
                                    iOptionCount--;
                                }
                            }
                            else
                            {
                                OptionValue = strOption;
                                iOptionCount--;
                            }

                            // Stops once the required number is reached. A configured count of 0
                            // or less makes the loop join every valid option that fits.
                            if (iOptionCount == 0)
                            {
                                break;
                            }
                        }
                    }
                }

                // If not enough options were accepted, the partial join is discarded.
                if (iOptionCount > 0)
                {
                    OptionValue = null;
                }
            }
            catch (Exception)
            {
                OptionValue = null;
            }

            return errString;
        }

        /// <summary>
        /// Handles the case when GRAPHICTAG is identified to stamp digital asset. This function retrieves the selected option and returns the same to GetOption_Graphic function
        /// </summary>
        /// <param name="xpElementNav"></param>
        /// <param name="OptionValue"></param>
        /// <returns>error XML string</returns>
        private string GetGraphicOption(XPathNavigator xpElementNav, out string OptionValue)
        {
            string GraphicTagName       = ""   ;
            string GraphicTagElementId  = ""   ;
            // This holds the section number produced for the graphic element, which becomes filter
            // 2 of the search.
            ulong  intSectNo             = 0    ;
            string strSection           = null;
            OMInterface objOM           = null ;
            string resultXml            = null ;
            string errorxml             = null ;
            XPathDocument xpdoc         = null ;
            XPathNavigator xPathNav     = null ;
            StringBuilder sb            = null ;
            OptionValue = null;
            sb = new StringBuilder();


            // Both GRAPHICTAGNAME and GRAPHICELEMENTID must be present. No try block exists in
            // this method, so a missing node throws straight to the caller.
            GraphicTagName      = xpElementNav.SelectSingleNode("GRAPHICTAGNAME").Value;
            GraphicTagElementId = xpElementNav.SelectSingleNode("GRAPHICELEMENTID").Value;
            GraphicElementEngine ge = null;

            ge = new GraphicElementEngine(UserID,Language,TenantName);

            // Obtains the section tied to the graphic element. Assets are then searched either in
            // that section or linked directly to the element.
            ge.CreateSectionForGraphicElement(GraphicTagElementId, out intSectNo, out strSection);

            // FILTERCOMBINATION reads as: not marked deleted AND (in the section OR linked to the
            // graphic element through GRAPHICELEMENT_LINKEDOPTIONS). Only DIGITALASSETID is
            // selected, and authorization checks are turned off for this search.
            sb.AppendFormat(@"<SEARCH>
	                                        <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>  
                                                <SELECTLIST>
							                    <EXPRESSION>
								                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
								                    <ALIAS>DIGITALASSETID</ALIAS>
							                    </EXPRESSION>
						                    </SELECTLIST>                                          
                                                <FILTERLIST>
                                                <FILTERCOMBINATION>(((1) AND (2)) OR ((1) AND (3)))</FILTERCOMBINATION>
                                                    <FILTER>
                                                        <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                        <EXPRESSION>ASSETEXPIRED</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                    
                                                    </FILTER>
                                                    <FILTER>
                                                        <EXPRESSION>SECTIONID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <FILTERID>2</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
                                                    </FILTER>
                                                    <FILTER>
                                                        <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>   
                                                        <FILTERID>3</FILTERID>                                                         
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>GRAPHICELEMENT_LINKEDOPTIONS</RELATIONSHIPNAME>                                                            
                                                     </FILTER>
                                                </FILTERLIST>  
                                            </TARGETENTITY>
                                            <SESSIONINFO SessionID='{2}' UserID='{3}' TenantName='{4}' Language='{5}'/>
                                            </SEARCH>", intSectNo, GraphicTagElementId, SessionID, UserID, TenantName, Language);
            objOM = new OMInterface(UserID, Language, TenantName);
            // The search result arrives through the ref argument, and errorxml is returned to the
            // caller unchanged.
            errorxml = objOM.GetHierarchialData(sb.ToString(), ref resultXml);
            // If the search leaves resultXml null or malformed, constructing the reader or
            // document throws, and the exception reaches the caller.
            xpdoc = new XPathDocument(new StringReader(resultXml));
            xPathNav = xpdoc.CreateNavigator();
            // When several assets match, only the first DIGITALASSETID in the result is taken. No
            // match gives a null option.
            if (xPathNav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID")!=null)
                OptionValue = xPathNav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID").Value;
            else
                OptionValue = null;
           return errorxml;
        }

        /// <summary>
        /// Gets following field node attributes associated with the graphic/text tags: DataType, Length Validation, Max Length, Range Validation, Min and Max values, Option Count
        /// </summary>
        /// <param name="xpElementNav"></param>
        /// <param name="DataType"></param>
        /// <param name="LengthValidation"></param>
        /// <param name="MaxLength"></param>
        /// <param name="RangeValidation"></param>
        /// <param name="MaxValue"></param>
        /// <param name="MinValue"></param>
        /// <param name="OptionCount"></param>
        private void GetValidationDetails(XPathNavigator xpElementNav, out string DataType, out bool LengthValidation, out int MaxLength, out bool RangeValidation, out int MinValue, out int MaxValue, out int OptionCount)
        {
            string strFieldNode = null;
            XPathDocument xdoc = null;
            XPathNavigator xFieldNav = null;
            XPathNavigator xValidationNode = null;
            string MultipleAllowedFlag=null;

            // These defaults apply to every output except DataType, which is overwritten by the
            // DATATYPE node. The three node reads below throw when a node is absent, and the
            // exception reaches the caller.
            DataType = "STRING";
            LengthValidation = false;
            RangeValidation = false;
            MinValue = 0;
            MaxValue = 0;
            OptionCount = 1;
            MaxLength = 0;

            DataType = xpElementNav.SelectSingleNode("DATATYPE").InnerXml;
            // FIELDNODE holds serialized XML with a root Field element. Its inner XML is parsed as
            // a separate document to read the validators.
            strFieldNode = xpElementNav.SelectSingleNode("FIELDNODE").InnerXml;
            MultipleAllowedFlag = xpElementNav.SelectSingleNode("ISMULTIPLEALLOWED").InnerXml;

            if (!string.IsNullOrEmpty(strFieldNode))
            {
                xdoc = new XPathDocument(new StringReader(strFieldNode));
                xFieldNav = xdoc.CreateNavigator();
                xFieldNav = xFieldNav.SelectSingleNode("Field");
            }

            if (xFieldNav != null)
            {
                // translate uppercases the Type attribute, so "Range", "range" and "RANGE" all
                // match the validator.
                xValidationNode = xFieldNav.SelectSingleNode("Validators/Validator [translate(@Type,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'RANGE']");
                if (xValidationNode != null && !string.IsNullOrEmpty(xValidationNode.GetAttribute("MinValue", "")))
                {
                    try
                    {

                        // When multiple values are allowed, the RANGE MinValue is reused as the
                        // number of options to combine, and range checking is turned off. For
                        // example, MinValue="3" with ISMULTIPLEALLOWED "1" makes OptionCount 3.
                        // Otherwise MinValue is the lower bound.
                        if (MultipleAllowedFlag == "1")
                        {
                            OptionCount = int.Parse(xValidationNode.GetAttribute("MinValue", ""));
                            RangeValidation = false;
                        }
                        else
                        {
                            MinValue = int.Parse(xValidationNode.GetAttribute("MinValue", ""));
                            RangeValidation = true;
                        }
                    }
                    catch (Exception)
                    {
                        // A MinValue that int.Parse rejects, such as "2.5" or "abc", resets the
                        // count and range settings to their defaults.
                        OptionCount = 1;
                        MinValue = 0;
                        RangeValidation = false;
                    }

                    // MaxValue is read only while range checking is active, so it is ignored when
                    // multiple values are allowed. An unparsable MaxValue turns range checking off
                    // entirely, even though MinValue was read.
                    if (RangeValidation && !string.IsNullOrEmpty(xValidationNode.GetAttribute("MaxValue", "")))
                    {
                        try
                        {
                            MaxValue = int.Parse(xValidationNode.GetAttribute("MaxValue", ""));
                            RangeValidation = true;
                        }
                        catch (Exception)
                        {
                            MaxValue = 0;
                            RangeValidation = false;
                        }

                    }
                    else if (RangeValidation)
                    {
                        // With no MaxValue attribute only the lower bound matters. For example,
                        // MinValue 5 allows any value from 5 upward.
                        MaxValue = int.MaxValue;
                    }
                }

                // The LENGTH validator sets a character limit. For example, MaxLength="20" enables
                // length checking at 20, while an unparsable value leaves length checking off.
                xValidationNode = xFieldNav.SelectSingleNode("Validators/Validator [translate(@Type,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'LENGTH']");
                if (xValidationNode != null && !string.IsNullOrEmpty(xValidationNode.GetAttribute("MaxLength", "")))
                {
                    try
                    {
                        MaxLength = int.Parse(xValidationNode.GetAttribute("MaxLength", ""));
                        LengthValidation = true;
                    }
                    catch (Exception)
                    {
                        LengthValidation = false;
                        MaxLength = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Field Node attributes associated with the graphic/text tags: DataType, Length Validation, Max Length, Range Validation, Min and Max values, Option Count
        /// </summary>
        /// <param name="xpElementNav"></param>
        /// <param name="DataType"></param>
        /// <param name="LengthValidation"></param>
        /// <param name="MaxLength"></param>
        /// <param name="RangeValidation"></param>
        /// <param name="MaxValue"></param>
        /// <param name="MinValue"></param>
        /// <param name="OptionCount"></param>
        private void ReturnValidationDetails(XPathNavigator xpElementNav, out string DataType, out bool LengthValidation, out int MaxLength, out bool RangeValidation, out int MinValue, out int MaxValue, out int OptionCount)
        {
            string FieldNode = null;
            XPathDocument FieldDom = null;
            XPathNavigator xFieldNav = null;
            XPathNavigator mRangeValidationNode = null;

            // The defaults and the node reads below match GetValidationDetails. The difference is
            // that ISMULTIPLEALLOWED is not used, so OptionCount always stays 1 and MinValue is
            // always treated as a range bound.
            DataType = "STRING";
            LengthValidation = false;
            RangeValidation = false;
            MinValue = 0;
            MaxValue = 0;
            OptionCount = 1;
            MaxLength = 0;

            DataType = xpElementNav.SelectSingleNode("DATATYPE").InnerXml;
            FieldNode = xpElementNav.SelectSingleNode("FIELDNODE").InnerXml;
            // The value is not kept. The line still throws when the ISMULTIPLEALLOWED node is
            // absent.
            xpElementNav.SelectSingleNode("ISMULTIPLEALLOWED").InnerXml.ToString();

            if (!string.IsNullOrEmpty(FieldNode))
            {
                FieldDom = new XPathDocument(new StringReader(FieldNode));
                xFieldNav = FieldDom.CreateNavigator();
                xFieldNav = xFieldNav.SelectSingleNode("Field");
            }

            if (xFieldNav != null)
            {
                mRangeValidationNode = xFieldNav.SelectSingleNode("Validators/Validator [translate(@Type,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'RANGE']");
                if (mRangeValidationNode != null)
                {
                    if (!string.IsNullOrEmpty(mRangeValidationNode.GetAttribute("MinValue", "")))
                    {
                        try
                        {
                            // A parsable MinValue enables range checking on its own, with MaxValue
                            // left at 0 unless set below.
                            MinValue = int.Parse(mRangeValidationNode.GetAttribute("MinValue", "")); 
                            RangeValidation = true;
                        }
                        catch (Exception)
                        {
                            MinValue = 0;
                            RangeValidation = false;
                        }
                    }

                    // MaxValue is read independently of MinValue, and its result decides the final
                    // RangeValidation flag. A failed MaxValue parse turns range checking off even
                    // after a valid MinValue. With no MaxValue, the bound stays 0 rather than
                    // int.MaxValue.
                    if (!string.IsNullOrEmpty(mRangeValidationNode.GetAttribute("MaxValue", "")))
                    {
                        try
                        {
                            MaxValue = int.Parse(mRangeValidationNode.GetAttribute("MaxValue", "")); 
                            RangeValidation = true;
                        }
                        catch (Exception)
                        {
                            MaxValue = 0; 
                            RangeValidation = false;
                        }
                    }

                }

                // The length validator rules are identical to those in GetValidationDetails.
                mRangeValidationNode = xFieldNav.SelectSingleNode("Validators/Validator [translate(@Type,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'LENGTH']");
                if (mRangeValidationNode != null && !string.IsNullOrEmpty(mRangeValidationNode.GetAttribute("MaxLength", "")))
                {
                    try
                    {
                        MaxLength = int.Parse(mRangeValidationNode.GetAttribute("MaxLength", ""));                  
                        LengthValidation = true;
                    }
                    catch (Exception)
                    {
                        LengthValidation = false;
                        MaxLength = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the option based on the data type
        /// </summary>
        /// <param name="DataType"></param>
        /// <param name="InputString"></param>
        /// <returns></returns>
        private bool IsValidDataType(string DataType, string InputString)
        {
            try
            {
                // Empty or null input counts as valid. Callers check for emptiness separately.
                if (!string.IsNullOrEmpty(InputString))
                {
                    // Only INTEGER and FLOAT are checked, ignoring case. STRING and any other type
                    // accept every value. A null DataType throws inside the try and makes the
                    // result false.
                    switch (DataType.ToUpper())
                    {
                        case "INTEGER":
                            // Parsing uses the current culture. "12.5", "abc" or "99999999999"
                            // fail as INTEGER, and the exception returns false.
                            Convert.ToInt32(InputString);
                            break;

                        case "FLOAT":
                            Convert.ToDouble(InputString);
                            break;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Validates the numeric range
        /// </summary>
        /// <param name="InputString"></param>
        /// <param name="MinValue"></param>
        /// <param name="MaxValue"></param>
        /// <returns></returns>
        private bool IsValidRange(string InputString, string MinValue, string MaxValue)
        {
            double dMaxValue = 0;
            double dMinValue = 0;
            double dInputValue = 0;

            // The check is skipped, returning true, when either bound string is empty. The callers
            // pass integer strings, so the bounds are always present there.
            if (!string.IsNullOrEmpty(MinValue) && !string.IsNullOrEmpty(MaxValue))
            {
                // An empty input with both bounds present is out of range.
                if (string.IsNullOrEmpty(InputString))
                {
                    return false;
                }

                // None of these conversions is caught here. A non-numeric input, possible when
                // DataType is STRING, throws to the caller.
                dMaxValue = Convert.ToDouble(MaxValue);
                dMinValue = Convert.ToDouble(MinValue);
                dInputValue = Convert.ToDouble(InputString);

                // Both bounds are inclusive. For example, with a range of 1 to 10, 1 and 10 pass
                // while 0 and 10.5 fail.
                if (dInputValue > dMaxValue)
                {
                    return false;
                }
                else if (Convert.ToDouble(InputString) < dMinValue)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates maximum length for Text Option.
        /// </summary>
        /// <param name="InputString"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        private bool IsValidLength(string InputString, int MaxLength)
        {
            // A MaxLength of 0 or less means no limit, and the input is not inspected. With a
            // positive limit, null input throws.
            if (MaxLength > 0)
            {
                // Length counts UTF-16 characters. For example, a 10-character string passes a
                // limit of 10 and fails a limit of 9.
                if (InputString.Length > MaxLength)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Invoke Web Service and retrieve the option to be stamped
        /// </summary>
        /// <param name="ArtworkDetails"></param>
        /// <param name="TagType"></param>
        /// <param name="BookTaxonomy"></param>
        /// <param name="WebServiceName"></param>
        /// <param name="OptionValue"></param>
        /// <param name="AdditionalInfo"></param>
        /// <returns></returns>
        private string GetOption_Webservice(string ArtworkDetails, string TagType, bool BookTaxonomy, string WebServiceName,out string OptionValue, out string AdditionalInfo)
        {
           
            string errString = null;
            string XMLResult = null;
            string inputXML = null;
            string ErrorXML=null;
            ArtworkProducerEngine arEngine = new ArtworkProducerEngine(UserID, Language, TenantName, SolutionName);
            WebServiceParamList wsParamList = null;

            // Both outputs start as empty strings, not null, and stay empty whenever the call
            // fails or returns nothing.
            OptionValue = string.Empty;
            AdditionalInfo = string.Empty;

            // The request is built by plain concatenation. ArtworkDetails is embedded as is, and
            // BookTaxonomy is written as "True" or "False".
            inputXML = "<DATAINPUT><ARTWORKDETAILS>" + ArtworkDetails + "</ARTWORKDETAILS><ISRELATEDTOBOOK>" + BookTaxonomy.ToString() + "</ISRELATEDTOBOOK></DATAINPUT>";

            ALWebServiceInterfaceClass objALWebservice = new ALWebServiceInterfaceClass(SessionID.ToString(), UserID.ToString(), TenantName, Language, SolutionName);
          
            // The call reports failure in two ways: a returned error string and the ErrorXML ref
            // argument. Only errString is passed back to the caller.
            errString = objALWebservice.InvokeWebService(WebServiceName, inputXML, ref XMLResult, ref ErrorXML);

           

            // Outputs are read only when neither failure channel is set and some result came back.
            // A failure reported only through ErrorXML therefore returns null with empty outputs.
            if (errString == null && string.IsNullOrEmpty(ErrorXML) && !string.IsNullOrEmpty(XMLResult))
            {
                // Values come from the parsed output parameter list by the exact names
                // "OptionValue" and "AdditionalInfo", not from XMLResult directly. A missing
                // parameter leaves that output empty.
                if (objALWebservice.ListOfWSOutputParams.TryGetValue("OptionValue", out wsParamList))
                {
                    OptionValue = wsParamList.ParameterValue;
                }

                if (objALWebservice.ListOfWSOutputParams.TryGetValue("AdditionalInfo", out wsParamList))
                {
                    AdditionalInfo = wsParamList.ParameterValue;
                }
            }

            return errString;
        }

        #endregion
    }
}
