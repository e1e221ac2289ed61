/*
 * Builds the navigation task pane XML for the artwork editing pages, and starts, tracks and serves
 * format import, export and download jobs that are keyed by a request ID. The task pane methods
 * put together a prefix of link sections, merge it with the page list returned by
 * GetPageListTaskPaneXML, and then renumber every section's Order. The import and export methods
 * validate the request ID as a single folder name, prepare a per-request folder and write an
 * initial status. They then run the worker inline or queue it on the thread pool, first capturing
 * the caller's Windows identity in the shared OrgIdentity field. Callers poll the status methods
 * with the same request ID; those methods read status.txt or ZipName.txt from that folder.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections;

using System.IO;
using System.Threading;
using System.Security.Principal;

using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public partial class FormatFacade:BaseFacade
    {
        /// <summary>
        /// This function returns the Taskpane  XML by combining the EDITAD taskpane and the TaskpaneXMLFromDB which are present in the DataXMLs folder
        /// </summary>
        /// <param name="TaskPaneName">Taskpane name(will be always EDITAD)</param>
        /// <param name="SelectedPageID">Page ID that needs to be shown as selected</param>
        /// <param name="FormatID"></param>
        /// <param name="ArtworkID"></param>
        /// <param name="Mode">Link Type</param>      
        /// <param name="EventHandling">Will be URL/JavaScriptevent</param>  
        /// <param name="RedirectURLForPage">URL that needs to be opened if taskpane is hyperlink</param>
        /// <param name="JSName">JavascriptEventName if Eventhandling is JavaScriptEvent</param> 
        /// <returns></returns>
        public string CreateTaskPaneXML(string TaskPaneName, string SelectedPageID, string VisitedLinks, string FormatID, string ArtworkID, string Mode,
                                        string RedirectURLForPage, string EventHandling, string JSName, ref string OutputXML)
        {
            // Returns null on success, with the finished XML in OutputXML. When the page list
            // produces no XML, it returns that call's error text and sets OutputXML to null.
            StringBuilder strTPXmlPreFix = null;
            string strSolutionSpecifications = "";
            string strTaskpaneURL = "";
            string TPDataXMLForEDITAD = null;
            ALSolutionCommon objSolutionCommon = new ALSolutionCommon();
            string CustomizeParameters = null;
            try
            {
                // This Begin entry is paired with the End entry in the finally block, so both are
                // written on every exit, including a rethrown exception.
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "FormatFacade.cs", base.SessionID, "Begin CreateTaskPaneXML");
                if (VisitedLinks == null)
                {
                    VisitedLinks = "";
                }
                // This query string is shared by the edit link and the redirect URL. Values are
                // concatenated as they are, with no encoding at this step.
                strSolutionSpecifications = "?TenantName=" + base.TenantName + "&UserID=" + base.UserID + "&SessionID=" + base.SessionID
                    + "&Language=" + base.CurrentLanguage;
                strSolutionSpecifications = strSolutionSpecifications + "&SolutionName=" + base.SolutionName;
                strSolutionSpecifications = strSolutionSpecifications + "&ArtworkID=" + ArtworkID;
                strSolutionSpecifications = strSolutionSpecifications + "&FormatID=" + FormatID;
                strTPXmlPreFix = new StringBuilder();
                // Mode=EDIT, ActualMode and VisitedLink go only into this edit link and are not
                // added to strSolutionSpecifications, which is why the Contains checks further
                // down normally find them missing.
                strTaskpaneURL = objSolutionCommon.EncodeURLForResponseRedirects("/" + base.TenantName + "/" + base.SolutionName +
                                                                "/ASPX/Artwork_Generation_ArtworkEdit.aspx" + strSolutionSpecifications + "&Mode=EDIT" + "&ActualMode=" + Mode + "&VisitedLink=" + VisitedLinks);
                //Prepare the taskpane XML for the link which takes the user to the EDITAD page
                if (EventHandling.ToUpper().Equals("URL"))
                {
                    //The ordering is given as Blank as this taskpane will appear on top of everything
                    strTPXmlPreFix.AppendFormat("<Section SectionType='Text' Order='' Handling='URL' Target='_self' URL='{0}' ", strTaskpaneURL);
                }
                else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                {
                    // The JavaScript variant leaves URL empty and puts the encoded link in Event,
                    // with JSName in a single-quoted Javascript attribute. EventHandling is
                    // matched case-insensitively through ToUpper; a null EventHandling throws at
                    // the comparison, and the outer catch rethrows it.
                    strTPXmlPreFix.Append("<Section SectionType='Text' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript='" + JSName +
                    "' Event='" + strTaskpaneURL + "'");
                }

                // The selected match is case-insensitive, so "editad" also marks this section; a
                // null SelectedPageID leaves it unselected.
                if ((SelectedPageID != null) && (SelectedPageID.ToUpper().Equals("EDITAD")))
                {
                    strTPXmlPreFix.Append(" Selected='true'");
                }

                // Order stays blank here because the renumbering pass below assigns every
                // section's Order after the merge.
                strTPXmlPreFix.Append(">");
                // The localized title is escaped with SecurityElement.Escape so that quotes,
                // ampersands or angle brackets in the text cannot break the single-quoted
                // attribute.
                strTPXmlPreFix.Append("<Text Title='"
                    + System.Security.SecurityElement.Escape(Welbeza.Localization.GetString("ALResource", base.TenantName, "AP_LeftPane_NameYourArtwork"))
                    + "'/>");
                strTPXmlPreFix.AppendFormat("</Section>");

                //Update to cater for scenario when importing the format from personalization.ascx
                CustomizeParameters = "&CustomizePrevPage=Artwork_Generation_ArtworkEdit.aspx";
                // CustomizeParameters is assigned just above, so this branch always runs and the
                // redirect URL always names the edit page as CustomizePrevPage.
                if (CustomizeParameters != null)
                {
                    strSolutionSpecifications += CustomizeParameters;
                }

                // The Contains checks stop VisitedLink and Mode from appearing twice if they are
                // already in the query; with the keys built above, both get appended.
                if (!strSolutionSpecifications.Contains("&VisitedLink"))
                {
                    strSolutionSpecifications = strSolutionSpecifications + "&VisitedLink=" + VisitedLinks;
                }

                if (!strSolutionSpecifications.Contains("&Mode"))
                {
                    strSolutionSpecifications = strSolutionSpecifications + "&Mode=" + Mode;
                }

                // The query is added only to a non-empty redirect base. Null or empty becomes "",
                // which is what GetPageListTaskPaneXML receives when there is no redirect.
                if ((RedirectURLForPage != null) && (RedirectURLForPage != ""))
                {
                    RedirectURLForPage = RedirectURLForPage + strSolutionSpecifications;
                }
                else
                {
                    RedirectURLForPage = "";
                }

                //Get the taskpane XML
                string strPageError = GetPageListTaskPaneXML(ref TaskPaneName, RedirectURLForPage, EventHandling, JSName, FormatID, "FORMATID", "FORMAT_ARTWORKPAGE", SelectedPageID, base.SolutionName, Mode, ArtworkID, ref TPDataXMLForEDITAD);
                // GetPageListTaskPaneXML fills TPDataXMLForEDITAD by ref for the
                // FORMAT_ARTWORKPAGE relation keyed by FORMATID. A null result is treated as
                // failure, and the string it returned becomes this method's return value.
                if (TPDataXMLForEDITAD == null)
                {
                    OutputXML = null;
                    return strPageError;
                }
                // The prefix sections are passed to InsertBeforePages together with the page XML;
                // the null check below covers a null result from it.
                TPDataXMLForEDITAD = InsertBeforePages(TPDataXMLForEDITAD, strTPXmlPreFix.ToString());

                if (TPDataXMLForEDITAD != null)
                {
                    XmlDocument domTP = new XmlDocument();
                    // LoadXml throws on malformed XML, for example a JSName or URL holding an
                    // apostrophe inside a single-quoted attribute; the outer catch rethrows it.
                    domTP.LoadXml(TPDataXMLForEDITAD);
                    // Only Section elements at exactly TaskPanes/TaskPane/TaskPaneDetails are
                    // matched, and they are returned in document order, so the merged prefix
                    // sections are numbered along with the page sections.
                    XmlNodeList sectionNodes = domTP.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section");
                    // XmlElement.GetAttribute returns an empty string, not null, for a missing
                    // attribute, so the test inside always passes. Each Section gets Order 1..n:
                    // for example, the blank prefix section followed by page sections with Order 5
                    // and 9 become 1, 2 and 3.
                    int order = 0;
                    foreach (XmlNode sectionNode in sectionNodes)
                    {
                        // The per-node try keeps one failing node from stopping the renumbering of
                        // the rest; its errors are swallowed.
                        try
                        {
                            //Removing previous occurence
                            if (((XmlElement)sectionNode).GetAttribute("ORDER") != null)
                            {
                                ((XmlElement)sectionNode).RemoveAttribute("Order");
                                ((XmlElement)sectionNode).SetAttribute("Order", (++order).ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            //No att:Continue
                        }
                    }
                    // InnerXml serializes the renumbered document back into the string returned
                    // through OutputXML.
                    TPDataXMLForEDITAD = domTP.InnerXml;
                    sectionNodes = null;
                    domTP = null;
                }

                OutputXML = TPDataXMLForEDITAD;
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "FormatFacade.cs", base.SessionID, "End CreateTaskPaneXML");
            }
        }

        /// <summary>
        /// Overload without format selection option.
        /// This function returns the Taskpane  XML by combining the EDITAD taskpane and the TaskpaneXMLFromDB which are present in the DataXMLs folder
        /// </summary>
        /// <param name="TaskPaneName">Taskpane name(will be always EDITAD)</param>
        /// <param name="SelectedPageID">Page ID that needs to be shown as selected</param>
        /// <param name="FormatID"></param>
        /// <param name="ArtworkID"></param>
        /// <param name="Mode">Link Type</param>      
        /// <param name="EventHandling">Will be URL/JavaScriptevent</param>  
        /// <param name="RedirectURLForPage">URL that needs to be opened if taskpane is hyperlink</param>
        /// <param name="JSName">JavascriptEventName if Eventhandling is JavaScriptEvent</param> 
        /// <returns></returns>
        public string CreateTaskPaneXML(string TaskPaneName, string SelectedPageID, string FormatID, string ArtworkID,
                                        string Mode, string EventHandling, string JSName, string SelectedField_UniqueNames, string ProfileInfoFlag, string PhotoFlag,
                                        string EDITAD_DisplayText, string CHOICE_DisplayText, string PARTNERINFO_DisplayText, string PARTNERPHOTO_DisplayText,
                                        string RedirectURLForPage,string CustomizeParameters, ref string OutputXML)
        {
            // This overload takes display texts from the caller instead of the resource file. Its
            // query carries the selected fields and the profile and photo flags, and it can add
            // partner-info and partner-photo sections after the name section. It writes no Begin
            // or End log entries.
            StringBuilder strTPXmlPreFix1 = null;
            StringBuilder strSolutionSpecifications1=null;
            string strTaskpaneURL = "";
            string TPDataXMLForEDITAD = null;
            ALSolutionCommon objSolutionCommon = new ALSolutionCommon();
            string CustomizeParameters1 = null;
            bool Display_ChoicePage = false;
            try
            {
                // The capacity of 16 is only a starting size. CustomizeParameters is appended
                // exactly as given; StringBuilder.Append adds nothing for a null string.
                strSolutionSpecifications1 = new StringBuilder(16);
                strSolutionSpecifications1.Append("?TenantName=" + base.TenantName + "&UserID=" + base.UserID + "&SessionID=" + base.SessionID
                    + "&Language=" + base.CurrentLanguage);
                strSolutionSpecifications1.Append("&SolutionName=" + base.SolutionName);
                strSolutionSpecifications1.Append("&ArtworkID=" + ArtworkID);
                strSolutionSpecifications1.Append("&FormatID=" + FormatID + "&SelectedField_UniqueNames=" + SelectedField_UniqueNames +
                    "&ProfileInfoFlag=" + ProfileInfoFlag + "&PhotoFlag=" + PhotoFlag + "&Mode=" + Mode);
                strSolutionSpecifications1.Append(CustomizeParameters);
                strTPXmlPreFix1 = new StringBuilder();





                // Unlike the first overload, this edit link has no ActualMode or VisitedLink; Mode
                // travels inside the shared query instead.
                strTaskpaneURL = objSolutionCommon.EncodeURLForResponseRedirects("/" + base.TenantName + "/" + base.SolutionName +
                                                                "/ASPX/Artwork_Generation_ArtworkEdit.aspx" + strSolutionSpecifications1.ToString() + "");
                //Prepare the taskpane XML for the link which takes the user to the EDITAD page
                if (EventHandling.ToUpper().Equals("URL"))
                {
                    //The ordering is given as Blank as this taskpane will appear on top of everything
                    strTPXmlPreFix1.AppendFormat("<Section SectionType='Text' SectionName='NAME_ARTWORK' Order='' Handling='URL' Target='_self' URL='{0}' ", strTaskpaneURL);
                }
                else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                {
                    // Here the Javascript attribute is double-quoted, while Event stays
                    // single-quoted.
                    strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='NAME_ARTWORK' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript=\"" + JSName + "\" Event='" + strTaskpaneURL + "'");
                }

                if ((SelectedPageID != null) && (SelectedPageID.ToUpper().Equals("EDITAD")))
                {
                    strTPXmlPreFix1.Append(" Selected='true'");
                }

                strTPXmlPreFix1.Append(">");
                // The caller's EDITAD_DisplayText is escaped so that it cannot break the attribute
                // quoting.
                strTPXmlPreFix1.Append("<Text Title='" + System.Security.SecurityElement.Escape(EDITAD_DisplayText) + "'/>");
                strTPXmlPreFix1.AppendFormat("</Section>");

                // Display_ChoicePage decides whether the detailed partner info and partner photo
                // links are shown.
                Display_ChoicePage = false;

                // These comparisons are exact and case-sensitive, unlike the ToUpper checks used
                // for Selected. If the page is CHOICE, the detail links show. If it is EDITAD or
                // null, they show only when a selected field is configured at artwork level; an
                // empty field list leaves them hidden.
                if ((SelectedPageID != "PARTNERINFO") && (SelectedPageID != "CHOICE") && (SelectedPageID != "PARTNERPHOTO"))
                {
                    if(!string.IsNullOrEmpty(SelectedField_UniqueNames))
                       Display_ChoicePage = CheckIfArtworkValueSelected(SelectedField_UniqueNames);
                }
                else
                {
                    Display_ChoicePage = true;
                }

                // A flag counts as set only when it is exactly "1"; null, "0" or "true" all skip
                // this branch.
                if (((ProfileInfoFlag != null) && (ProfileInfoFlag == "1")))
                {
                    //This is added for Choice Page (Click here to choose Partner info Options).  
                    //The ProfileField_Selection.aspx is opened on clicking this page.
                    strTaskpaneURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_Choices.aspx" + strSolutionSpecifications1.ToString() + "");
                    // The choices link is relative, with no tenant or solution prefix, unlike the
                    // absolute edit link. CustomizeParameters1 records which page was built last.
                    CustomizeParameters1 = "&CustomizePrevPage=UserInformation_Choices.aspx";
                    if (EventHandling.ToUpper().Equals("URL"))
                    {
                        strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_INFO_OPTIONS' Order='' Handling='URL' Target='_self' URL='" + strTaskpaneURL + "' ");
                    }
                    else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                    {
                        strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_INFO_OPTIONS' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript=\"" + JSName +
                        "\" Event='" + strTaskpaneURL + "'");
                    }
                    // CompareTo(...) == 0 on the upper-cased ID gives a case-insensitive match for
                    // CHOICE.
                    if ((SelectedPageID != null) && (SelectedPageID.ToUpper().CompareTo("CHOICE") == 0))
                    {
                        strTPXmlPreFix1.AppendFormat(" Selected='true'");
                    }
                    strTPXmlPreFix1.Append(">");
                    strTPXmlPreFix1.Append("<Text Title='" + System.Security.SecurityElement.Escape(CHOICE_DisplayText) + "'/>");
                    strTPXmlPreFix1.AppendFormat("</Section>");

                    // The ProfileField_Selection link is added only when Display_ChoicePage is
                    // true; the options link above is added whenever ProfileInfoFlag is "1".
                    if (Display_ChoicePage)
                    {
                        // The URL variable is reused for each section, so it is rebuilt before
                        // this section is written.
                        strTaskpaneURL = ""; //Resetting for this taskpane to blank
                        strTaskpaneURL = objSolutionCommon.EncodeURLForResponseRedirects("ProfileField_Selection.aspx" + strSolutionSpecifications1.ToString() + "");
                        CustomizeParameters1 = "&CustomizePrevPage=ProfileField_Selection.aspx";
                        if (EventHandling.ToUpper().Equals("URL"))
                        {
                            strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_INFO' Order='' Handling='URL' Target='_self' URL='" + strTaskpaneURL + "' ");
                        }
                        else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                        {
                            strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_INFO' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript=\"" + JSName +
                            "\" Event='" + strTaskpaneURL + "'");
                        }
                        // This section is marked selected only for PARTNERINFO, compared
                        // case-insensitively.
                        if ((SelectedPageID != null) && (SelectedPageID.ToUpper().CompareTo("PARTNERINFO") == 0))
                        {
                            strTPXmlPreFix1.AppendFormat(" Selected='true'");
                        }
                        strTPXmlPreFix1.Append(">");
                        strTPXmlPreFix1.Append("<Text Title='" + System.Security.SecurityElement.Escape(PARTNERINFO_DisplayText) + "'/>");
                        strTPXmlPreFix1.AppendFormat("</Section>");
                    }
                }
                else if ((PhotoFlag != null) && (PhotoFlag == "1"))
                {
                    // This branch runs only when ProfileInfoFlag is not "1". It adds the same
                    // options section, so PARTNER_INFO_OPTIONS appears once even when both flags
                    // are "1".
                    strTaskpaneURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_Choices.aspx" + strSolutionSpecifications1.ToString() + "");
                    CustomizeParameters1 = "&CustomizePrevPage=UserInformation_Choices.aspx";
                    if (EventHandling.ToUpper().Equals("URL"))
                    {
                        strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_INFO_OPTIONS' Order='' Handling='URL' Target='_self' URL='" + strTaskpaneURL + "' ");
                    }
                    else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                    {
                        strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_INFO_OPTIONS' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript=\"" + JSName +
                        "\" Event='" + strTaskpaneURL + "'");
                    }
                    if ((SelectedPageID != null) && (SelectedPageID.ToUpper().CompareTo("CHOICE") == 0))
                    {
                        strTPXmlPreFix1.AppendFormat(" Selected='true'");
                    }
                    strTPXmlPreFix1.Append(">");
                    strTPXmlPreFix1.Append("<Text Title='" + System.Security.SecurityElement.Escape(CHOICE_DisplayText) + "'/>");
                    strTPXmlPreFix1.AppendFormat("</Section>");
                }

                // The photo check does not depend on ProfileInfoFlag. With both flags "1" and
                // Display_ChoicePage true, the order is NAME_ARTWORK, PARTNER_INFO_OPTIONS,
                // PARTNER_INFO, PARTNER_PHOTO.
                if ((PhotoFlag != null) && (PhotoFlag == "1"))
                {
                    if (Display_ChoicePage)
                    {
                        strTaskpaneURL = ""; //Resetting for this taskpane to blank
                        // This links to the profile photo page with the same shared query as the
                        // other sections.
                        strTaskpaneURL = objSolutionCommon.EncodeURLForResponseRedirects("Artwork_Generation_ProfilePhotoSelection.aspx" + strSolutionSpecifications1.ToString() + "");
                        // Because this is the last possible assignment, the photo page wins as
                        // CustomizePrevPage whenever this section is built.
                        CustomizeParameters1 = "&CustomizePrevPage=Artwork_Generation_ProfilePhotoSelection.aspx";
                        if (EventHandling.ToUpper().Equals("URL"))
                        {
                            strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_PHOTO' Order='' Handling='URL' Target='_self' URL='" + strTaskpaneURL + "' ");
                        }
                        else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                        {
                            strTPXmlPreFix1.Append("<Section SectionType='Text' SectionName='PARTNER_PHOTO' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript=\"" + JSName +
                            "\" Event='" + strTaskpaneURL + "'");
                        }
                        // This section is marked selected only for PARTNERPHOTO, compared
                        // case-insensitively.
                        if ((SelectedPageID != null) && (SelectedPageID.ToUpper().CompareTo("PARTNERPHOTO") == 0))
                        {
                            strTPXmlPreFix1.AppendFormat(" Selected='true'");
                        }
                        strTPXmlPreFix1.Append(">");
                        strTPXmlPreFix1.Append("<Text Title='" + System.Security.SecurityElement.Escape(PARTNERPHOTO_DisplayText) + "'/>");
                        strTPXmlPreFix1.AppendFormat("</Section>");
                    }
                }



                // This is appended only after every section URL is built, so only the redirect URL
                // carries CustomizePrevPage. For example, with only ProfileInfoFlag "1" and
                // Display_ChoicePage false, the value is UserInformation_Choices.aspx. With
                // neither flag set it stays null and nothing is added.
                if (CustomizeParameters1 != null)
                {
                    strSolutionSpecifications1.Append(CustomizeParameters1);
                }
                // A null or empty redirect base becomes "", and the page list is built without a
                // redirect.
                if ((RedirectURLForPage != null) && (RedirectURLForPage != ""))
                {
                    RedirectURLForPage = RedirectURLForPage + strSolutionSpecifications1.ToString();
                }
                else
                {
                    RedirectURLForPage = "";
                }

                //Get the taskpane XML
                string strPageError = GetPageListTaskPaneXML(ref TaskPaneName, RedirectURLForPage, EventHandling, JSName, FormatID, "FORMATID", "FORMAT_ARTWORKPAGE", SelectedPageID, base.SolutionName, Mode, ArtworkID, ref TPDataXMLForEDITAD);
                // A null page XML is reported as failure: OutputXML is cleared and the error text
                // from GetPageListTaskPaneXML is returned.
                if (TPDataXMLForEDITAD == null)
                {
                    OutputXML = null;
                    return strPageError;
                }
                // The partner sections and the name section are merged with the page XML in the
                // order they were appended.
                TPDataXMLForEDITAD = InsertBeforePages(TPDataXMLForEDITAD, strTPXmlPreFix1.ToString());

                if (TPDataXMLForEDITAD != null)
                {
                    XmlDocument domTP = new XmlDocument();
                    domTP.LoadXml(TPDataXMLForEDITAD);
                    // The renumbering works as in the first overload: each matched Section gets
                    // Order 1..n in document order, whatever Order it had.
                    XmlNodeList sectionNodes = domTP.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section");
                    int order = 0;
                    foreach (XmlNode sectionNode in sectionNodes)
                    {
                        // Errors on a single node are swallowed, so the remaining sections are
                        // still renumbered.
                        try
                        {
                            //Removing previous occurence
                            if (((XmlElement)sectionNode).GetAttribute("ORDER") != null)
                            {
                                ((XmlElement)sectionNode).RemoveAttribute("Order");
                                ((XmlElement)sectionNode).SetAttribute("Order", (++order).ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            //No att:Continue
                        }
                    }
                    TPDataXMLForEDITAD = domTP.InnerXml;
                    sectionNodes = null;
                    domTP = null;
                }

                // Success is signalled by a null return, with the XML in OutputXML.
                OutputXML = TPDataXMLForEDITAD;
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// To Check if the SelectedField_UniqueNames parameter has the field which is configured as Artwork value
        /// i.e. whether the value for the profile field selected is at the Artwork level or not.
        /// </summary>
        /// <param name="SelectedField_UniqueNames">UniqueNames of the selected Profile Fields separated by $AL$</param>
        /// <returns></returns>
        public bool CheckIfArtworkValueSelected(string SelectedField_UniqueNames)
        {
            // Returns true as soon as one listed unique name maps to a configured field value
            // whose TARGETOBJECTNAME is ARTWORK, in any case; otherwise it returns false.
            bool Retvalue = false;
            if (!string.IsNullOrEmpty(SelectedField_UniqueNames))
            {
                XPathDocument xmldom = null;
                XPathNavigator navDom = null;

                string[] strArr = { "$AL$" };
                // RemoveEmptyEntries drops blank pieces: "A$AL$$AL$B" gives ["A","B"], and "$AL$"
                // alone gives an empty array.
                string[] arrSelectedField_UniqueNames = SelectedField_UniqueNames.Split(strArr, StringSplitOptions.RemoveEmptyEntries);
                // The configuration file is read only when there is at least one name. With an
                // empty array the loop below does not run, so the null navigator is never used.
                if (arrSelectedField_UniqueNames.Length > 0)
                {
                    // The configuration file is found by the tenant and solution, using the name
                    // SolutionName + "_Configuration".
                    string strConfigurationFilePath = ALSolutionCommon.GetConfigurationXMLPath(base.TenantName, base.SolutionName, null, base.SolutionName + "_Configuration");
                    xmldom = new XPathDocument(strConfigurationFilePath);
                    navDom = xmldom.CreateNavigator();
                }

                foreach (string item in arrSelectedField_UniqueNames)
                {
                    // Each name is placed as it is between single quotes in the XPath predicate,
                    // so the names must not contain a single quote.
                    XPathNavigator selectNode_FieldValue = navDom.SelectSingleNode("CONFIGURATION/FIELDVALUELIST/FIELDVALUE[@UNIQUENAME='" + item + "']");
                    if (selectNode_FieldValue != null)
                    {
                        string TargetObjName = selectNode_FieldValue.GetAttribute("TARGETOBJECTNAME", "");
                        // string.Compare with ignoreCase true accepts "artwork" or "Artwork"; the
                        // first match ends the search.
                        if (string.Compare(TargetObjName, "ARTWORK", true) == 0)
                        {
                            Retvalue = true;
                            break;
                        }
                    }
                }
            }
            return Retvalue;
        }

        /// <summary>
        /// Starts an import of zipped content and returns the new GUID request ID for status
        /// polling.
        /// </summary>
        public string ImportFormat(string ZipFilePath, string DesignID,string CampaignID)
        {
            string RequestID = null;
            string outpurFormatId = null;
            Boolean IsZippedContent = true;

            RequestID = Guid.NewGuid().ToString();

            // The new format ID is discarded. For zipped content the work is queued, so that value
            // is still null when the call returns.
            ImportFormat(IsZippedContent, ZipFilePath, DesignID, 
                         CampaignID, RequestID,out outpurFormatId);

            return RequestID;

        }

        public string ImportFormat(Boolean IsZippedContent, string ZipFilePath, string DesignID, 
                                   string CampaignID, string RequestID, out string NextFormatId)
        {
            // A null or empty request ID is replaced by a fresh GUID, so the validation and folder
            // steps below never get an empty ID from here.
            if (string.IsNullOrEmpty(RequestID))
            {
                RequestID = Guid.NewGuid().ToString();
            }

            string ExportDirPath = null;
            NextFormatId = null;

            // The ID is validated before any path is built from it, because it becomes a folder
            // name under the import root.
            EnsureSingleFolderName(RequestID);
            // Passing true asks PrepareImportFolder to prepare the folder for a new run; the
            // returned path is handed to the worker.
            ExportDirPath = PrepareImportFolder(RequestID, true);
            
            // The first status is written before any work starts, so an immediate
            // GetImportFormatStatus already sees UnzippingFormatFile.
            UpdateImportFormatStatus(RequestID, FormatImportStatus.UnzippingFormatFile);

            //Prepare the parameter array list
            ArrayList arlParams = new ArrayList(4);
            // ProcessImportFormatRequest reads this list by position, so the order RequestID,
            // ZipFilePath, DesignID, folder, CampaignID, IsZippedContent must be kept. The initial
            // capacity of 4 is only a hint; ArrayList grows to hold all six.
            arlParams.Add(RequestID);
            arlParams.Add(ZipFilePath);
            arlParams.Add(DesignID);
            arlParams.Add(ExportDirPath);
            arlParams.Add(CampaignID);
            arlParams.Add(IsZippedContent);
            // Unzipped content runs inline on the caller's thread and can hand back NextFormatId
            // through the out parameter.
            if (IsZippedContent == false)
            {
                ProcessImportFormatRequest(arlParams, out NextFormatId);
            }
            else
            {
                // The identity is captured before queuing because the worker thread does not carry
                // the request's impersonation. OrgIdentity is one instance field, so a later
                // queued request on the same object overwrites it.
                OrgIdentity = WindowsIdentity.GetCurrent();
                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessImportFormatRequest), arlParams);
            }
           
            // The same request ID is returned on both paths; for the queued path, results come
            // only through status polling.
            return RequestID;
        }

        /// <summary>
        /// Starts a zipped export and returns the new GUID request ID. The folder path from the
        /// inner call is discarded.
        /// </summary>
        public string ExportFormat(string FormatID)
        {
            string ZipFilePath=null;

            string requestID = null;
            Boolean ShouldZip = true;
            requestID = Guid.NewGuid().ToString();
            
            ExportFormat(FormatID, ShouldZip, requestID, out ZipFilePath);

            return requestID;
        }

        public string ExportFormat(string FormatID, Boolean ZipRequired, string RequestID, out string ExportDirPath)
        {
            // An empty request ID is replaced with a GUID, as in ImportFormat.
            if (string.IsNullOrEmpty(RequestID))
            {
                RequestID = Guid.NewGuid().ToString();
            }
            string retExportDirPath = null;

            // Validation has to come first, because the request ID becomes a folder name under the
            // export root.
            EnsureSingleFolderName(RequestID);
            retExportDirPath = PrepareExportFolder(RequestID, true);

            // RetrivingFormatInfo is written before the worker runs, so polling has a status from
            // the start.
            UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.RetrivingFormatInfo);

            //Prepare the parameter array list
            ArrayList arlParams = new ArrayList(3);
            // ProcessExportFormatRequest reads these entries by position: RequestID, FormatID,
            // folder, ZipRequired. The capacity of 3 is only a hint for the four entries.
            arlParams.Add(RequestID);
            arlParams.Add(FormatID);
            arlParams.Add(retExportDirPath);
            arlParams.Add(ZipRequired);

            // This is the reverse of ImportFormat: a zipped export is queued on the thread pool,
            // while an unzipped one runs inline before this method returns.
            if (ZipRequired == true)
            {
                // The caller's identity is stored for the worker before queuing; it is shared by
                // every request on this instance.
                OrgIdentity = WindowsIdentity.GetCurrent();
                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessExportFormatRequest), arlParams);
            }
            else
            {
                ProcessExportFormatRequest(arlParams);
            }

            // The folder path is returned on both paths; for a queued export its content may still
            // be in progress.
            ExportDirPath = retExportDirPath;
            return RequestID;
        }

        /// <summary>
        /// Returns the current export status; only when it is Done does it also return the full
        /// path of the finished zip.
        /// </summary>
        public FormatExportStatus GetExportFormatStatus(string RequestID, string FormatID, out string ZipFilePath)
        {
            ZipFilePath = null;
            EnsureSingleFolderName(RequestID);
            // This computes the same per-request folder that ExportFormat used, passing false
            // instead of true.
            string ExportDirPath = PrepareExportFolder(RequestID, false);
            FormatExportStatus retExportStatus = GetExportFormatStatus(RequestID,FormatID);
            if (retExportStatus == FormatExportStatus.Done)
            {
                string strFilePath = null;
                // When the status is Done, ZipName.txt is expected to hold the zip file name.
                // File.ReadAllText throws if the file is missing. For example, folder D and the
                // content "Spring_42.zip" give D\Spring_42.zip.
                strFilePath = ExportDirPath + "\\ZipName.txt";
                ZipFilePath = ExportDirPath + "\\" +File.ReadAllText(strFilePath);
                return FormatExportStatus.Done;
            }
            return retExportStatus;
        }

        /// <summary>
        /// Maps the text in the request's status.txt to a FormatImportStatus value.
        /// </summary>
        public FormatImportStatus GetImportFormatStatus(string RequestID)
        {
            string strDownloadDir = null;

            EnsureSingleFolderName(RequestID);
            strDownloadDir = PrepareImportFolder(RequestID, false);

            // The status file sits directly in the request's import folder, computed with false
            // instead of the true used when starting the import.
            strDownloadDir += "\\status.txt";
            if (File.Exists(strDownloadDir))
            {
                // Matching is exact and case-sensitive, with no trimming, so text such as
                // "Done\r\n" matches no case and falls through.
                switch (File.ReadAllText(strDownloadDir))
                {
                    case "UnzippingFormatFile":
                        return FormatImportStatus.UnzippingFormatFile;
                    case "CreatingFormat":
                        return FormatImportStatus.CreatingFormat;
                    case "CreatingElements":
                        return FormatImportStatus.CreatingElements;
                     case "Error":
                        return FormatImportStatus.Error;
                    case "Done":
                        return FormatImportStatus.Done;
                    case "InvalidZip":
                        return FormatImportStatus.InvalidZip;
                }
            }
            // A missing status file or unknown text reports UnzippingFormatFile, so a job that has
            // not written its status yet looks as if it is just starting.
            return FormatImportStatus.UnzippingFormatFile;
        }

        /// <summary>
        /// Thread-pool worker that queries one format with its pages, element groups and graphic
        /// elements, collects their files into the download folder, and zips them. Progress goes
        /// through UpdateDownloadFormatStatus, and any exception ends with Error.
        /// </summary>
        private void ProcessDownloadFormatRequest(object Params)
        {
            WindowsImpersonationContext ImpersonationContext = null;
            string RequestID = null;
            string FormatID = null;
            string DownloadDir = null;
            try
            {
                // The worker runs as the identity captured by the starting call; the impersonation
                // is undone in finally even when a step throws.
                Thread.CurrentPrincipal = new WindowsPrincipal(OrgIdentity);
                ImpersonationContext = OrgIdentity.Impersonate();

                Welbeza.WebServices.ALSearchWS.Search objSearchWS = new Welbeza.WebServices.ALSearchWS.Search();
                StringBuilder strInputXML = new StringBuilder(300);
                string outputXML = null;
                string DataXML = null;

                objSearchWS.Url = Welbeza.ALCommon.GetWebServiceURL("ALSearchWS");

                // The parameter list must hold RequestID, FormatID and the download folder at
                // positions 0, 1 and 2; a wrong cast throws and is reported as Error.
                RequestID = (string)((ArrayList)Params)[0];
                FormatID = (string)((ArrayList)Params)[1];
                DownloadDir = (string)((ArrayList)Params)[2];

                // Placeholders map as {0} language, {1} tenant, {2} user, {3} FormatID and {4}
                // session. The query selects the format's file fields and name, then walks
                // FORMAT_ARTWORKPAGE, ARTWORKPAGE_ELEMENTGROUP and ELEMENTGROUP_GRAPHICELEMENT
                // down to each graphic element's three file fields.
                strInputXML.AppendFormat(" <SEARCH>\r\n" +
                                        "<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'></SESSIONINFO>\r\n" +
                                        "<TARGETOBJECT>FORMAT</TARGETOBJECT>\r\n" +
                                        "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                        "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
                                        "<TARGETENTITY>\r\n" +
	                                        "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
                                            "<FILTERLIST>\r\n" +
                                                "<FILTER>\r\n" +
	                                                "<EXPRESSION>FORMATID</EXPRESSION>\r\n" +
	                                                "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
	                                                "<EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>\r\n" +
	                                                "<FILTERID>1</FILTERID>\r\n" +
	                                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +                                                        
                                                "</FILTER>\r\n" +
                                            "</FILTERLIST>\r\n" +
                                            "<SELECTLIST>\r\n" +
                                                "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>ORIGINALFILE</FIELDNAME>\r\n" +
                                                    "<ALIAS>ORIGINALFILE</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +
                                                "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>PREVIEWFILE</FIELDNAME>\r\n" +
                                                    "<ALIAS>PREVIEWFILE</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +
                                                "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>THUMBNAILFILE</FIELDNAME>\r\n" +
                                                    "<ALIAS>THUMBNAILFILE</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +
                                                "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>FORMATNAME</FIELDNAME>\r\n" +
                                                    "<ALIAS>FORMATNAME</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +
                                                "<EXPRESSION>\r\n" +
	                                                "<FIELDNAME>ADDITIONALFILES</FIELDNAME>\r\n" +
	                                                "<ALIAS>ADDITIONALFILES</ALIAS>\r\n" +
                                                "</EXPRESSION>\r\n" +
                                            "</SELECTLIST>\r\n" +
                                            "<RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>\r\n" +
                                                "<SELECTLIST>\r\n" +
                                                    "<EXPRESSION>\r\n" +
                                                        "<FIELDNAME>ARTWORKPAGEID</FIELDNAME>\r\n" +
                                                        "<ALIAS>ARTWORKPAGEID</ALIAS>\r\n" +
                                                    "</EXPRESSION>\r\n" +
                                                "</SELECTLIST>\r\n" +
                                                "<RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>\r\n" +
                                                    "<SELECTLIST>\r\n" +
                                                        "<EXPRESSION>\r\n" +
                                                            "<FIELDNAME>ELEMENTGROUPID</FIELDNAME>\r\n" +
                                                            "<ALIAS>ELEMENTGROUPID</ALIAS>\r\n" +
                                                        "</EXPRESSION>\r\n" +
                                                    "</SELECTLIST>\r\n" +
                                                    "<RELATIONSHIP NAME='ELEMENTGROUP_GRAPHICELEMENT'>\r\n" +
                                                        "<SELECTLIST>\r\n" +
	                                                        "<EXPRESSION>\r\n" +
		                                                        "<FIELDNAME>GRAPHICELEMENTID</FIELDNAME>\r\n" +
		                                                        "<ALIAS>GRAPHICELEMENTID</ALIAS>\r\n" +
	                                                        "</EXPRESSION>\r\n" +
	                                                        "<EXPRESSION>\r\n" +
		                                                        "<FIELDNAME>ORIGINALFILE</FIELDNAME>\r\n" +
		                                                        "<ALIAS>ORIGINALFILE</ALIAS>\r\n" +
	                                                        "</EXPRESSION>\r\n" +
	                                                        "<EXPRESSION>\r\n" +
		                                                        "<FIELDNAME>PREVIEWFILE</FIELDNAME>\r\n" +
		                                                        "<ALIAS>PREVIEWFILE</ALIAS>\r\n" +
	                                                        "</EXPRESSION>\r\n" +
	                                                        "<EXPRESSION>\r\n" +
		                                                        "<FIELDNAME>THUMBNAILFILE</FIELDNAME>\r\n" +
		                                                        "<ALIAS>THUMBNAILFILE</ALIAS>\r\n" +
	                                                        "</EXPRESSION>\r\n" +
                                                        "</SELECTLIST> \r\n" +
                                                    "</RELATIONSHIP>\r\n" +
                                                "</RELATIONSHIP>\r\n" +
                                            "</RELATIONSHIP>\r\n" +
                                        "</TARGETENTITY>\r\n" +
                                    "</SEARCH>", CurrentLanguage, TenantName, UserID, FormatID, SessionID);


                // A non-null return from GetHierarchialData is treated as an error text and sets
                // Error; the data XML comes back through the ref parameter.
                outputXML = objSearchWS.GetHierarchialData(strInputXML.ToString(), ref DataXML);
                if (outputXML != null)
                {
                    UpdateDownloadFormatStatus(RequestID, FormatID, FormatDownloadStatus.Error);
                }

                // If DataXML is null, the StringReader constructor throws, and the catch sets
                // Error.
                System.Xml.XPath.XPathDocument xmlDom = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(DataXML));
                System.Xml.XPath.XPathNavigator navDom = xmlDom.CreateNavigator();
                System.Xml.XPath.XPathNavigator FileSysNavNode = null;
               

                // Each FILESYSTEM node is picked by the FIELDNAME text of its FILE child, so each
                // of the three format-level files is fetched only if present.
                FileSysNavNode = navDom.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FILESYSTEM [FILE/FIELDNAME/text()=\'ORIGINALFILE\']");
                if (FileSysNavNode != null)
                    GetFile(FileSysNavNode.OuterXml,"ORIGINALFILE",DownloadDir);
                FileSysNavNode = navDom.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FILESYSTEM [FILE/FIELDNAME/text()=\'PREVIEWFILE\']");
                if (FileSysNavNode != null)
                    GetFile(FileSysNavNode.OuterXml, "PREVIEWFILE",DownloadDir);
                FileSysNavNode = navDom.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FILESYSTEM [FILE/FIELDNAME/text()=\'THUMBNAILFILE\']");
                if (FileSysNavNode != null)
                    GetFile(FileSysNavNode.OuterXml, "THUMBNAILFILE",DownloadDir);
                // Additional files are read from the BINDER node and fetched under the
                // ADDITIONALFILES field name.
                FileSysNavNode = navDom.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FILESYSTEM/BINDER");
                if (FileSysNavNode != null)
                    GetFile(FileSysNavNode.OuterXml, "ADDITIONALFILES",DownloadDir);

                // Format-level files are done; the next step fetches the files of each graphic
                // element.
                UpdateDownloadFormatStatus(RequestID, FormatID, FormatDownloadStatus.RetrivingLinkedFiles);

                // Each graphic element node's whole XML is passed to GetFile once for each of its
                // three file fields, with all files going into the same download folder.
                System.Xml.XPath.XPathNodeIterator NavNodeIter = navDom.Select("/FORMATCOLLECTION/FORMAT/FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_GRAPHICELEMENT");
                while (NavNodeIter.MoveNext())
                {    
                    FileSysNavNode = NavNodeIter.Current;
                    if(FileSysNavNode!=null)
                        GetFile(FileSysNavNode.OuterXml,"ORIGINALFILE",DownloadDir);
                    if (FileSysNavNode != null)
                        GetFile(FileSysNavNode.OuterXml,"PREVIEWFILE",DownloadDir);
                    if (FileSysNavNode != null)
                        GetFile(FileSysNavNode.OuterXml,"THUMBNAILFILE",DownloadDir);
                }

                UpdateDownloadFormatStatus(RequestID, FormatID, FormatDownloadStatus.PreparingZip);
                // A format with no FORMATNAME node makes SelectSingleNode return null, and reading
                // Value throws, which ends in Error.
                string FormatName = navDom.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FORMATNAME").Value;
                // The name is made file-safe and URL-friendly. For example, "Spring Sale: A+B #1"
                // with FormatID 42 becomes "Spring_Sale__A_B__1_42": the colon, both spaces, # and
                // + each turn into _.
                string FormatName2 = ReplaceSpecialChars_InvalidOnFileSystem(FormatName);
                FormatName2 = FormatName2.Replace(" ", "_");
                FormatName2= FormatName2.Replace("#", "_");
                FormatName2 = FormatName2.Replace(";", "_");
                FormatName2 = FormatName2.Replace("+", "_");
                string ZipFileName = FormatName2 + "_" + FormatID;
                
                // ZipName.txt is written before zipping; GetExportFormatStatus reads a file with
                // this name once Done is reported.
                File.WriteAllText(DownloadDir + "\\ZipName.txt", ZipFileName+ ".zip");

                // PrepareZip signals failure with a non-null return and success with null; the zip
                // is built from the download folder into that same folder.
                if (PrepareZip(DownloadDir, DownloadDir, ZipFileName) != null)
                {
                    UpdateDownloadFormatStatus(RequestID, FormatID, FormatDownloadStatus.Error);
                }
                else
                {
                    UpdateDownloadFormatStatus(RequestID, FormatID, FormatDownloadStatus.Done);
                }

            }
            catch (Exception ex)
            {
                // Any exception sets Error. If it happens before the parameters are read,
                // RequestID and FormatID are still null here.
                UpdateDownloadFormatStatus(RequestID, FormatID, FormatDownloadStatus.Error);
 
            }
            finally
            {
                if (ImpersonationContext != null)
                    ImpersonationContext.Undo();                
            }
        }

        /// <summary>
        /// Replaces each of the nine characters / \ : * ? &lt; &gt; | " with an underscore; other
        /// characters are left as they are. A null Name throws.
        /// </summary>
        private String ReplaceSpecialChars_InvalidOnFileSystem(string Name)
        {
            Name = Name.Replace('/', '_');
            Name = Name.Replace('\\', '_');
            Name = Name.Replace(':', '_');
            Name = Name.Replace('*', '_');
            Name = Name.Replace('?', '_');
            Name = Name.Replace('<', '_');
            Name = Name.Replace('>', '_');
            Name = Name.Replace('|', '_');
            Name = Name.Replace('"', '_');
            return Name;
        }

        private string PrepareDownloadFolder( string RequestID, bool CheckFolder)
        {
            string retDownloadDir = null;

            // The ID is validated before it becomes the last folder segment.
            EnsureSingleFolderName(RequestID);
            StringBuilder sbDownloadDir = new StringBuilder(50);
            // The path is <tenant download path>\DownloadedFormats\<RequestID>.
            sbDownloadDir.AppendFormat("{0}\\DownloadedFormats\\{1}", ALSolutionCommon.GetDownloadFilePath(base.TenantName), RequestID);

            retDownloadDir = sbDownloadDir.ToString();
            // With CheckFolder true, any earlier folder for this ID is deleted recursively and an
            // empty one is created. With false, only the path is returned and the disk is left
            // untouched.
            if (CheckFolder)
            {
                if (Directory.Exists(retDownloadDir))
                {
                    Directory.Delete(retDownloadDir, true);
                }
                Directory.CreateDirectory(retDownloadDir);
            }
            return retDownloadDir;
        }

        /// <summary>
        /// Throws ArgumentException unless the request ID can be used as a single folder name. Null
        /// and empty IDs pass without an error.
        /// </summary>
        private static void EnsureSingleFolderName(string RequestID)
        {
            // GetInvalidFileNameChars includes the directory separators, so "a\b" is rejected; IDs
            // made only of dots, such as "." or "..", trim to length 0 and are rejected. A GUID
            // passes.
            if (!string.IsNullOrEmpty(RequestID) &&
                (RequestID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || RequestID.Trim('.').Length == 0))
            {
                throw new ArgumentException("Invalid request ID.", "RequestID");
            }
        }

    }
}
