/*
 * Builds the left-navigation task pane XML for an artwork format. It writes one Section per
 * artwork page of the format and can place sections for naming the artwork, choosing information
 * options, entering advisor or partner details and uploading a photo ahead of them.
 * GetPageListTaskPaneXML fetches the pages through ArtworkPageFacade.GetArtworkPages, sorts them
 * by page order and writes the TaskPanes/TaskPane/TaskPaneDetails wrapper with a Section per page.
 * Both CreateTaskPaneXML overloads build their leading sections in a separate buffer, call
 * GetPageListTaskPaneXML for the pages, splice the leading sections in with InsertBeforePages and
 * then renumber the Order attribute of every Section from 1. Each public method returns null on
 * success with OutputXML set, and on failure returns the error string with OutputXML null; the
 * query strings carry the tenant, user, session and language values from BaseFacade.
 */
using Welbeza.Solutions.Facade.CommonFacade;
using System;
using System.Text;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.XPath;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// This FormatFacade class is performing the business logic
    /// </summary>
    public partial class FormatFacade : BaseFacade
    {
        #region Public Methods

        /// <summary>
        /// This is function is used to get all pages corresponding to the format and
        /// store the same in the TaskPane xml string.
        /// It uses the ArtworkPageFacade and Calls the GetArtworkPages
        /// function by using its object.
        /// Input Params format id, Primary Key Field, Relationship name with Format.
        /// It also stores the RedirectUrl which further redirects to the actual page
        /// created when user clicks on the respective page links in the left nav.
        /// </summary>
        /// <param name="TaskPaneName">pass the name of the TaskPane</param>
        /// <param name="RedirectURL">pass RedirectURL here</param>
        /// <param name="EventHandling">pass the Event handling</param>
        /// <param name="JSName">pass the name of JavaSript</param>
        /// <param name="FormatID">pass the format id</param>
        /// <param name="PrimaryKeyField">pass the primary key field</param>
        /// <param name="RelationshipNameWithFormat">pass the relationship 
        /// name with format</param>        
        /// <param name="SelectedPageID">pass the selected pageid</param>        
        /// <param name="SolutionName">pass solution name here</param>    
        /// <param name="Mode">pass the edit level</param>    
        /// <param name="ArtworkID">pass the Artwork id</param>
        /// <param name="OutputXML">get back the resultant XML as string</param>
        /// <returns>string</returns>
        public string GetPageListTaskPaneXML(ref string TaskPaneName,
                                                string RedirectURL, string EventHandling,
                                                string JSName, string FormatID,
                                                string PrimaryKeyField,
                                                string RelationshipNameWithFormat, 
                                                string SelectedPageID,string SolutionName,
                                                string Mode,
                                                string ArtworkID, ref string OutputXML)
        {
            // Holds what GetArtworkPages reports; null means success, and a non-null value is
            // passed back unchanged to the caller when no page XML can be built.
            string errorString = null;
            string completeRedirectURL = null;
            // Computed once per call and sent with every page link as True or False, because a
            // bool concatenated into a string uses its capitalised ToString form.
            bool IsTagDetailsPresent = false;
            try
            {
                // Paired with the End entry in the finally block, so each call logs both a begin
                // and an end even when an exception propagates.
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer",
                    "FormatFacade.cs", base.SessionID,
                    "Begin GetPageListTaskPaneXML");
                ArtworkPageFacade artworkPageFacadeObj =
                    new ArtworkPageFacade(base.SessionID, base.UserID, base.TenantName,
                    base.CurrentLanguage);
                // Requests the id, title, name and order of each ARTWORKPAGE plus the TAGDETAILS
                // field reached through the FORMAT_ARTWORKPAGE relation; the XPath queries below
                // expect exactly these element names in the returned XML.
                string fieldCollection = @"<FIELDCOLLECTION>
                                            <TARGETENTITYFIELDS>
                                            <FIELD>ARTWORKPAGEID</FIELD>
                                            <FIELD>ARTWORKPAGETITLE</FIELD>
                                            <FIELD>ARTWORKPAGENAME</FIELD>
                                            <FIELD>ARTWORKPAGEORDER</FIELD>
                                            </TARGETENTITYFIELDS>
                                            <RELATEDENTITYFIELDS NavigationPath='ARTWORKPAGE.FORMAT_ARTWORKPAGE'>
                                            <FIELD>TAGDETAILS</FIELD>
                                            </RELATEDENTITYFIELDS>
                                            </FIELDCOLLECTION>";

                string XmlToBeParsed = null;
                // FormatID together with PrimaryKeyField and RelationshipNameWithFormat selects
                // the pages belonging to the format; the page data comes back as an XML string in
                // XmlToBeParsed.
                errorString = artworkPageFacadeObj.GetArtworkPages(FormatID, PrimaryKeyField,
                            RelationshipNameWithFormat, null, fieldCollection, out
                            XmlToBeParsed);
                
                //Create a XPathDocument object to iterate each complex objects separately
                if (errorString == null && XmlToBeParsed!=null)
                {
                    XPathDocument Doc = new XPathDocument(new StringReader(XmlToBeParsed));
                    //Compile a standard XPath expression also Ascending order while iterating
                    XPathExpression StdExp = XPathExpression.Compile("//ARTWORKPAGE");
                    // The sort key is compared as text, so orders are ranked character by
                    // character: pages ordered 1, 2 and 10 come out as 1, 10, 2.
                    StdExp.AddSort("ARTWORKPAGEORDER/text()", XmlSortOrder.Ascending,
                                        XmlCaseOrder.None, "", XmlDataType.Text);
                    
                    //create a XPathNavigator object to move around all the nodes 
                    XPathNodeIterator StdIterator = Doc.CreateNavigator().Select(StdExp);

                    StringBuilder outputXMLSB = new StringBuilder();

                    // TaskPaneName is a ref parameter, so this default is also seen by the caller.
                    if (string.IsNullOrEmpty(TaskPaneName))
                    {
                        TaskPaneName = "AdDirect";
                    }
                    // The wrapper is opened even when the format has no pages, so a successful
                    // call always yields the TaskPanes, TaskPane and TaskPaneDetails elements;
                    // only the TaskPane name is XML-escaped here.
                    outputXMLSB.Append("<TaskPanes><TaskPane TaskPaneName='" + SecurityElement.Escape(TaskPaneName) + @"' VAlignment='Top' Visible='false' Order='1' InputXMLType='InnerXML'>");
                    outputXMLSB.Append(@"<TaskPaneDetails TaskPaneTitle='Customize' DisplayTextID='AP_FormatList_Customize' IsMinMaxRequired='True' IsHeaderPresent='True' DisplayMode='Maximized' ImageAlignment='left' VAlignment='right' HeadingAlignment='left'>");

                    // The path starts at the ARTWORKPAGECOLLECTION root and takes the first
                    // TAGDETAILS file found under any page's format, so a single flag is derived
                    // for the whole format rather than one per page.
                    XPathNavigator TagDetailsFileNode = Doc.CreateNavigator().SelectSingleNode("ARTWORKPAGECOLLECTION/ARTWORKPAGE/FORMAT_ARTWORKPAGE/FORMAT/" +
                        "FILESYSTEM/FILE[FIELDNAME='TAGDETAILS']");

                    if (TagDetailsFileNode != null)
                    {
                        IsTagDetailsPresent = true;
                    }
                    else
                    {
                        IsTagDetailsPresent = false;
                    }

                    // The iterator walks the pages in sorted order, and its 1-based
                    // CurrentPosition serves both as each Section's Order and as the position
                    // carried in JavaScript events.
                    while (StdIterator.MoveNext())
                    {
                        // From the second page on, RedirectURL itself is rewritten so the
                        // parameter name becomes CustomizeFirstPage while its value stays, leaving
                        // only the first page's link with CustomizePrevPage;
                        // '&CustomizePrevPage=UploadPhoto_Page.aspx' becomes
                        // '&CustomizeFirstPage=UploadPhoto_Page.aspx'. RedirectURL must not be
                        // null here.
                        if (RedirectURL.Contains("&CustomizePrevPage") && StdIterator.CurrentPosition != 1)
                        {
                            RedirectURL = RedirectURL.Replace("&CustomizePrevPage", "&CustomizeFirstPage");
                        }
                        //create a navigator object for the current node
                        XPathNavigator nodeItr = StdIterator.Current;

                        // Used only when RedirectURL has no query string of its own; it repeats
                        // the session values and adds the page id, the URL-encoded page name and
                        // title, and the tag-details flag.
                        string qParam = "UserID=" + base.UserID + "&TenantName=" + base.TenantName +
                                "&Language=" + base.CurrentLanguage + "&SessionID=" + base.SessionID +
                                "&SolutionName=" + SolutionName + "&Mode=" + Mode + "&FormatID=" + FormatID +
                               "&RelationShipName=" + RelationshipNameWithFormat + "&PageId=" +
                               nodeItr.SelectSingleNode("ARTWORKPAGEID").InnerXml;
                        qParam += "&PageName=" + System.Web.HttpUtility.UrlEncode(nodeItr.SelectSingleNode("ARTWORKPAGENAME").Value) +
                                   "&ArtworkID=" + ArtworkID +
                                    "&PageTitle=" + System.Web.HttpUtility.UrlEncode(nodeItr.SelectSingleNode("ARTWORKPAGETITLE").Value) + 
                                    "&IsTagDetailsXMLPresent=" + IsTagDetailsPresent;
                      
                        ALSolutionCommon objSolutionCommon = new ALSolutionCommon();
                     
                        // When RedirectURL already holds a '?', its own parameters stay and only
                        // the page values are appended; otherwise the full qParam is attached. For
                        // 'Edit.aspx?A=1' and page id 7 the result starts
                        // '/<tenant>/<solution>/ASPX/Edit.aspx?A=1&PageId=7&PageName='. The
                        // CreateTaskPaneXML overloads rely on the first form, because their QParam
                        // begins with '?'.
                        if (RedirectURL.Contains("?"))
                        {
                            completeRedirectURL = "/" + base.TenantName + "/" +
                                                    SolutionName + "/ASPX/" + RedirectURL +
                                                    "&PageId=" +
                                                    nodeItr.SelectSingleNode("ARTWORKPAGEID").InnerXml +
                                                    "&PageName=" +
                                                    System.Web.HttpUtility.UrlEncode(nodeItr.SelectSingleNode("ARTWORKPAGENAME").Value) +
                                                    "&PageTitle=" +
                                                    System.Web.HttpUtility.UrlEncode(nodeItr.SelectSingleNode("ARTWORKPAGETITLE").Value) + 
                                                    "&IsTagDetailsXMLPresent=" + IsTagDetailsPresent;
                        }
                        else
                        {
                            completeRedirectURL = "/" + base.TenantName + "/" +
                                                    SolutionName + "/ASPX/" + RedirectURL + "?" + qParam;
                        }
                        // The assembled URL is encoded once here and then used as either the URL
                        // attribute or the Event value, depending on EventHandling.
                        completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects(completeRedirectURL);
                        // EventHandling is compared case-insensitively and must not be null;
                        // JAVASCRIPTEVENT and URL are the two values that start a Section.
                        if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                        {
                            // With no redirect target, the event is the page id and its 1-based
                            // position joined by '$AL$'. Page id 42 at position 3 gives '42$AL$3',
                            // which is passed to the script named by JSName.
                            if (RedirectURL == null || RedirectURL == "")
                            {
                                outputXMLSB.Append("<Section SectionType='Text' Order='" + StdIterator.CurrentPosition +
                                                "' Target='_self' URL='' SectionName='" +
                                                Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(nodeItr.SelectSingleNode("ARTWORKPAGENAME").Value) +
                                                "' Handling='JavascriptEvent' Javascript=\"" + SecurityElement.Escape(JSName)+"\" Event='" +
                                                nodeItr.SelectSingleNode("ARTWORKPAGEID").InnerXml + "$AL$" + StdIterator.CurrentPosition + "'");
                            }
                            else
                            {
                                // With a redirect target, the JavaScript event carries the encoded
                                // redirect URL itself, while the URL attribute stays empty.
                                outputXMLSB.Append("<Section SectionType='Text' Order='" + StdIterator.CurrentPosition +
                                                "' Target='_self' URL='' SectionName='" +
                                                Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(nodeItr.SelectSingleNode("ARTWORKPAGENAME").Value) +
                                                 "' Handling='JavascriptEvent' Javascript=\"" + SecurityElement.Escape(JSName)+"\" Event='"
                                                + completeRedirectURL + "'");
                            }
                        }
                        else if (EventHandling.ToUpper().Equals("URL"))
                        {
                            // In URL mode the link goes into the URL attribute and Event stays
                            // empty; the section name is the page name passed through
                            // TrimAndReplaceSpecialChars.
                            outputXMLSB.Append("<Section SectionType='Text' Order='" + StdIterator.CurrentPosition +
                                               "' Target='_self' URL='" + completeRedirectURL +
                                               "' SectionName='" +
                                               Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(
                                                    nodeItr.SelectSingleNode("ARTWORKPAGENAME").Value) +
                                               "' Handling='URL' Event=''");
                        }

                        //if selected pageid is DEFAULT mark the first page as selected,
                        //otherwise mark the page whose id matches
                        if (SelectedPageID != null)
                        {
                            // DEFAULT, in any letter case, selects only the first sorted page; any
                            // other value must equal the page id exactly, case included. A null
                            // SelectedPageID selects no page.
                            if (StdIterator.CurrentPosition == 1 &&
                                    SelectedPageID.ToUpper().Equals("DEFAULT"))
                            {
                                outputXMLSB.Append(" Selected='true' ");
                            }
                            else if (nodeItr.SelectSingleNode("ARTWORKPAGEID").InnerXml
                                    == SelectedPageID)
                            {
                                outputXMLSB.Append(" Selected='true' ");
                            }
                        }

                        // Closes the Section start tag, so the optional Selected attribute has to
                        // be appended before this point.
                        outputXMLSB.Append(">");
                        // Each page section holds one Text element whose Title is the page title
                        // after TrimAndReplaceSpecialChars.
                        outputXMLSB.Append("<Text Title='" +
                            Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(
                                nodeItr.SelectSingleNode("ARTWORKPAGETITLE").Value) +
                                "' Order='2'/>" +
                                " </Section>");
                    }
                    outputXMLSB.Append("</TaskPaneDetails></TaskPane></TaskPanes>");
                    // OutputXML is assigned only after the closing tags are written, so on this
                    // path it is always a complete TaskPanes document.
                    OutputXML = outputXMLSB.ToString();
                }
                else
                {
                    // Reached when GetArtworkPages reported an error or returned no XML; in the
                    // second case errorString is null, so the caller gets a null return together
                    // with a null OutputXML.
                    OutputXML = null;
                    return errorString;
                }
                return null;
            }
            catch (Exception exc)
            {
                // The exception is rethrown to the caller, and the finally block still writes the
                // end log entry.
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer",
                    "FormatFacade.cs", base.SessionID,
                    "End GetPageListTaskPaneXML");
            }
        }

        /// <summary>
        /// Builds the task pane XML with the edit, information and photo sections
        /// placed ahead of the pages of the format.
        /// </summary>
        public string CreateTaskPaneXML(string TaskPaneName, string SelectedPageID, 
            string SolutionName,string FormatID,string ArtworkID,
            string Mode, string ProfileID, string UserInfoChoice, string ContactInfoChoice, 
            string RedirectURLForPage, ref string OutputXML)
        {
            StringBuilder sb=null;            
            string QParam = "";
            string completeRedirectURL = "";
            string processedXML = null;
            ALSolutionCommon objSolutionCommon = new ALSolutionCommon();
            string customizeParameters = null;            
            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "FormatFacade.cs", base.SessionID, "Begin CreateTaskPaneXML");
                // QParam begins with '?' and carries the session and artwork identifiers; the '?'
                // makes GetPageListTaskPaneXML append only the page values to the redirect URL
                // rather than a second query string.
                QParam = "?TenantName=" + base.TenantName + "&UserID=" + base.UserID +
                        "&SessionID=" + base.SessionID + "&Language=" + base.CurrentLanguage;
                QParam += "&SolutionName=" + SolutionName;
                QParam += "&ArtworkID=" + ArtworkID + "&FormatID=" + FormatID;
                QParam += "&ProfileID=" + ProfileID;
                // The choice values are added only when non-empty, so the linked pages receive
                // them only when the caller supplied them.
                if (UserInfoChoice != null && UserInfoChoice!= "")
                {
                    QParam += "&UserInfoChoice=" + UserInfoChoice;
                }
                if (ContactInfoChoice != null && ContactInfoChoice != "")
                {
                    QParam += "&ContactInfoChoice=" + ContactInfoChoice;
                }
                sb = new StringBuilder();
                // The first leading section always links to the artwork edit page with Mode forced
                // to EDIT and the caller's Mode kept as ActualMode; it uses the full tenant and
                // solution path, while the later sections use bare page names.
                completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("/" + base.TenantName + "/" +
                                            SolutionName + "/ASPX/Artwork_Generation_ArtworkEdit.aspx" + QParam +
                                            "&Mode=EDIT&ActualMode=" + Mode);
                // Order is left empty here and filled in by the renumbering pass after the page
                // sections are merged in.
                sb.AppendFormat("<Section SectionType='Text' Order='' Handling='URL' Target='_self' URL='{0}' ", 
                    completeRedirectURL);
                // Leading sections are selected by the names EDITAD, CHOICE, ADVISORINFO and
                // ADVISORPHOTO1, compared case-insensitively, while page ids select page sections
                // inside GetPageListTaskPaneXML.
                if (SelectedPageID != null && SelectedPageID.ToUpper().Equals("EDITAD"))
                {
                    sb.Append(" Selected='true'");
                }
                sb.Append(">");
                sb.AppendFormat("<Text Title='Name Your Ad'/>");
                sb.AppendFormat("</Section>");

                // Mode is added only after the edit link is built, so that link carries Mode=EDIT
                // alone, while every later link and each page link carries the caller's Mode.
                QParam += "&Mode=" + Mode;
                // A null UserInfoChoice counts as not NONE, so the options section appears unless
                // the caller passes NONE in some letter case.
                if (UserInfoChoice == null || !UserInfoChoice.ToUpper().Equals("NONE"))
                {
                    completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_Choices.aspx" + QParam);
                    // Each added section overwrites customizeParameters, so after all sections it
                    // names the last one added, and the page links report that page as the
                    // previous one.
                    customizeParameters = "&CustomizePrevPage=UserInformation_Choices.aspx";
                    if (SelectedPageID != null && SelectedPageID.ToUpper().CompareTo("CHOICE") == 0)
                    {
                        sb.AppendFormat("<Section SectionType='Text' Order='' Handling='URL' Target='_self' URL='{0}' Selected='true'>", completeRedirectURL);
                    }
                    else
                    {
                        sb.AppendFormat("<Section SectionType='Text' Order='' Handling='URL' Target='_self' URL='{0}'>", completeRedirectURL);
                    }
                    sb.AppendFormat("<Text Title='Ad Information Options'/>");
                    sb.AppendFormat("</Section>");
                }
                                
                // An unrecognised ContactInfoChoice leaves the URL empty but still writes the
                // Advisor Information section.
                if (ContactInfoChoice != null && ContactInfoChoice != "")
                {
                    completeRedirectURL = "";
                    if (ContactInfoChoice.ToUpper().CompareTo("SINGLEADVISOR") == 0)
                    {
                        completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_SingleAdv_Other.aspx" + QParam);
                        customizeParameters = "&CustomizePrevPage=UserInformation_SingleAdv_Other.aspx";
                    }
                    else if (ContactInfoChoice.ToUpper().CompareTo("TWOADVISORS_SAME") == 0)
                    {
                        completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_TwoAdv_Same.aspx" + QParam);
                        customizeParameters = "&CustomizePrevPage=UserInformation_TwoAdv_Same.aspx";
                    }
                    else if (ContactInfoChoice.ToUpper().CompareTo("TWOADVISORS_DIFFERENT") == 0)
                    {
                        completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_TwoAdv_Different.aspx" + QParam);
                        customizeParameters = "&CustomizePrevPage=UserInformation_TwoAdv_Different.aspx";
                    }
                    if (SelectedPageID != null && SelectedPageID.ToUpper().CompareTo("ADVISORINFO") == 0)
                    {
                        sb.AppendFormat("<Section SectionType='Text' Order='' Target='_self' URL='{0}' Selected='true'>", completeRedirectURL);
                    }
                    else
                    {
                        sb.AppendFormat("<Section SectionType='Text' Order='' Target='_self' URL='{0}'>", completeRedirectURL);
                    }
                    sb.AppendFormat("<Text Title='Advisor Information'/>");
                    sb.AppendFormat("</Section>");
                }
                  
                // Uses the same condition as the advisor section, so the advisor and photo
                // sections always appear together.
                if (ContactInfoChoice != null && ContactInfoChoice != "")
                {
                    completeRedirectURL = "";
                    completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UploadPhoto_Page.aspx" + QParam);
                    customizeParameters = "&CustomizePrevPage=UploadPhoto_Page.aspx";
                    if (SelectedPageID != null && SelectedPageID.ToUpper().CompareTo("ADVISORPHOTO1") == 0)
                    {
                        sb.AppendFormat("<Section SectionType='Text' Order='' Target='_self' URL='{0}' Selected='true'>", completeRedirectURL);
                    }
                    else
                    {
                        sb.AppendFormat("<Section SectionType='Text' Order='' Target='_self' URL='{0}'>", completeRedirectURL);
                    }
                    sb.AppendFormat("<Text Title='Upload Photo'/>");
                    sb.AppendFormat("</Section>");
                }
                // With NONE no options section was added. The previous page becomes the edit page
                // even when advisor sections set it, and '&Mode=VIEW' in QParam becomes
                // '&Mode=EDIT'.
                if (UserInfoChoice != null && UserInfoChoice.ToUpper().Equals("NONE"))
                {
                    customizeParameters = "&CustomizePrevPage=Artwork_Generation_ArtworkEdit.aspx";
                    QParam = QParam.Replace("&Mode=" + Mode, "&Mode=EDIT");
                }
                if (customizeParameters != null)
                {
                    QParam += customizeParameters;
                }
                string pageError = null;
                // Without a page redirect URL the pages use the SubmitPage script and events of
                // the form 'pageid$AL$position'. Otherwise each page link is RedirectURLForPage
                // plus QParam, with the page values appended.
                if(RedirectURLForPage==null || RedirectURLForPage=="")
                {
                    pageError = GetPageListTaskPaneXML(ref TaskPaneName,
                    "", "JAVASCRIPTEVENT", "SubmitPage",
                    FormatID, "FORMATID",
                    "FORMAT_ARTWORKPAGE",
                     SelectedPageID, SolutionName, Mode,
                     ArtworkID, ref processedXML);
                }
                else
                {
                    pageError = GetPageListTaskPaneXML(ref TaskPaneName,
                    RedirectURLForPage + QParam , "URL", null,
                    FormatID, "FORMATID",
                    "FORMAT_ARTWORKPAGE",
                     SelectedPageID, SolutionName, Mode,
                     ArtworkID, ref processedXML);
                }
                          
                // A null processedXML means no page XML was produced; pageError is returned as it
                // is and can itself be null when GetArtworkPages returned no XML without reporting
                // an error.
                if (processedXML == null)
                {
                    OutputXML = null;
                    return pageError;
                }
                // The leading sections are spliced in before the first page section so they appear
                // first in the pane.
                processedXML = InsertBeforePages(processedXML, sb.ToString());
                if (processedXML != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(processedXML);
                    XmlNodeList nodeList =
                        doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section");
                    // Every Section, leading and page alike, gets a fresh Order counting from 1 in
                    // document order; four leading sections and three pages end up numbered 1
                    // through 7.
                    int i = 0;
                    foreach (XmlNode node in nodeList)
                    {
                        try
                        {
                            // GetAttribute returns an empty string rather than null for a missing
                            // attribute, so this test holds for each element and every Section is
                            // renumbered.
                            if (((XmlElement)node).GetAttribute("ORDER") != null)
                            {
                                ((XmlElement)node).RemoveAttribute("Order");
                                ((XmlElement)node).SetAttribute("Order", (++i).ToString());
                            }
                        }
                        catch (Exception )
                        {
                        }
                    }
                    // The renumbered document replaces the string that is handed back through
                    // OutputXML.
                    processedXML = doc.InnerXml;
                    nodeList = null;
                    doc = null;
                }
                OutputXML = processedXML; 
                return null;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "FormatFacade.cs", base.SessionID, "End CreateTaskPaneXML");
            }
        }

        /// <summary>
        /// Overloaded CreateTaskPaneXML Method
        /// </summary>
        public string CreateTaskPaneXML(string TaskPaneName, string SelectedPageID,
                string VisitedLinks, string SolutionName, string FormatID, string ArtworkID,
                string Mode, string ProfileID, 
                string UserInfoChoice,
                string ContactInfoChoice,
                string RedirectURLForPage, string EventHandling, string JSName,string IsGraphicElementPresent,
                string CustomizeParameters, ref string OutputXML)
        {
            StringBuilder sb=null;            
            string QParam="";
            string completeRedirectURL ="";
            string processedXML = null;
            ALSolutionCommon objSolutionCommon = new ALSolutionCommon();
            string customizeParameters = null;
            // Holds the query string for the section being built: QParam plus mode parameters
            // chosen by whether that section's page was already visited.
            string actualVisitedLinks = null;
            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "FormatFacade.cs", base.SessionID, "Begin CreateTaskPaneXML");
                // VisitedLinks is a string of '#TOKEN#' markers for leading pages already visited;
                // null is treated as none so the Contains checks below can run.
                if (VisitedLinks == null)
                {
                    VisitedLinks = "";
                }
                QParam = "?TenantName=" + base.TenantName + "&UserID=" + base.UserID +
                        "&SessionID=" + base.SessionID + "&Language=" + base.CurrentLanguage;
                QParam += "&SolutionName=" + SolutionName;
                QParam += "&ArtworkID=" + ArtworkID + "&FormatID=" + FormatID;
                QParam += "&ProfileID=" + ProfileID;
                // The caller's CustomizeParameters is appended verbatim; a null value adds
                // nothing, because string concatenation treats null as empty.
                QParam += CustomizeParameters;
                if (UserInfoChoice != null && UserInfoChoice != "")
                {
                    QParam += "&UserInfoChoice=" + UserInfoChoice;
                }
                if (ContactInfoChoice != null && ContactInfoChoice != "")
                {
                    QParam += "&ContactInfoChoice=" + ContactInfoChoice;
                }
                sb = new StringBuilder();
                // The edit link carries the visited markers as they were on entry, before any
                // marker is added below.
                completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("/" + base.TenantName + "/" +
                                            SolutionName + "/ASPX/Artwork_Generation_ArtworkEdit.aspx" + QParam +
                                            "&Mode=EDIT&ActualMode=" + Mode + "&VisitedLink=" + VisitedLinks);

                // EventHandling must not be null. In URL mode the link becomes the URL attribute;
                // in JAVASCRIPTEVENT mode it becomes the Event value passed to the script named by
                // JSName.
                if (EventHandling.ToUpper().Equals("URL"))
                {
                    sb.AppendFormat("<Section SectionType='Text' SectionName='NAME_ARTWORK' Order='' Handling='URL' Target='_self' URL='{0}' ", completeRedirectURL);
                }
                else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                {
                    sb.Append("<Section SectionType='Text' SectionName='NAME_ARTWORK' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript='" + SecurityElement.Escape(JSName) + "' Event='" + completeRedirectURL + "'");
                }
                if (SelectedPageID != null && SelectedPageID.ToUpper().Equals("EDITAD"))
                {
                    sb.Append(" Selected='true'");
                }
                sb.Append(">");
                sb.AppendFormat("<Text Title='Name Your Artwork'/>");
                sb.AppendFormat("</Section>");

                if (UserInfoChoice == null || !UserInfoChoice.ToUpper().Equals("NONE"))
                {
                    // A visited page is reopened in edit form, with DisplayMode=EDIT and Mode=EDIT
                    // plus the caller's Mode as ActualMode; an unvisited page gets the caller's
                    // Mode for both ActualMode and Mode.
                    if (VisitedLinks.Contains("#CHOICE#"))
                    {
                        actualVisitedLinks = QParam + "&DisplayMode=EDIT&Mode=EDIT&ActualMode=" + Mode;
                    }
                    else
                    {
                        actualVisitedLinks = QParam + "&ActualMode=" + Mode + "&Mode=" + Mode;
                    }
                    // Selecting CHOICE for the first time records its marker and switches this
                    // link to edit form. VisitedLinks is updated in place, so every link built
                    // afterwards, the page links included, carries the new marker. With empty
                    // VisitedLinks and SelectedPageID 'choice', this link ends with
                    // '&VisitedLink=#CHOICE#'.
                    if (SelectedPageID != null && SelectedPageID.ToUpper().CompareTo("CHOICE") == 0 &&
                            !VisitedLinks.Contains("#CHOICE#"))
                    {
                        VisitedLinks += "#CHOICE#";
                        actualVisitedLinks = QParam + "&DisplayMode=EDIT&Mode=EDIT&ActualMode=" + Mode;
                    }
                    
                    completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_Choices.aspx" + actualVisitedLinks +
                                                    "&VisitedLink=" + VisitedLinks);
                    customizeParameters = "&CustomizePrevPage=UserInformation_Choices.aspx";
                    if (EventHandling.ToUpper().Equals("URL"))
                    {
                        sb.Append("<Section SectionType='Text' SectionName='PARTNER_INFO_OPTIONS' Order='' Handling='URL' Target='_self' URL='" + completeRedirectURL + "' ");
                    }
                    else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                    {
                        sb.Append("<Section SectionType='Text' SectionName='PARTNER_INFO_OPTIONS' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript='" + SecurityElement.Escape(JSName) + "' Event='" + completeRedirectURL + "'");
                    }
                    if (SelectedPageID != null && 
                            SelectedPageID.ToUpper().CompareTo("CHOICE") == 0)
                    {
                        sb.AppendFormat(" Selected='true'");
                    }
                    sb.Append(">");
                    sb.AppendFormat("<Text Title='Partner Information Options'/>");
                    sb.AppendFormat("</Section>");
                }
               
                if (ContactInfoChoice != null && ContactInfoChoice != "")
                {
                    completeRedirectURL = "";
                    // The same visited-marker rule as for the options section applies here, keyed
                    // on #ADVISORINFO#.
                    if (VisitedLinks.Contains("#ADVISORINFO#"))
                    {
                        actualVisitedLinks = QParam + "&DisplayMode=EDIT&Mode=EDIT&ActualMode=" + Mode;
                    }
                    else
                    {
                        actualVisitedLinks = QParam + "&ActualMode=" + Mode + "&Mode=" + Mode;
                    }
                    if (SelectedPageID != null && 
                            SelectedPageID.ToUpper().CompareTo("ADVISORINFO") == 0 &&
                            !VisitedLinks.Contains("#ADVISORINFO#"))
                    {
                        VisitedLinks += "#ADVISORINFO#";
                        actualVisitedLinks = QParam + "&DisplayMode=EDIT&Mode=EDIT&ActualMode=" + Mode;
                    }
                    
                    // If ContactInfoChoice matches none of the three values, the section keeps an
                    // empty link and customizeParameters keeps any value set earlier.
                    if (ContactInfoChoice.ToUpper().CompareTo("SINGLEADVISOR") == 0)
                    {
                        // For a single advisor the page depends on UserInfoChoice: OTHER in any
                        // case leads to the _Other page, and anything else, null included, leads
                        // to the _Self page.
                        if (UserInfoChoice != null && UserInfoChoice.ToUpper().Equals("OTHER"))
                        {
                            completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_SingleAdv_Other.aspx" 
                                + actualVisitedLinks+"&VisitedLink="+VisitedLinks);
                            customizeParameters = "&CustomizePrevPage=UserInformation_SingleAdv_Other.aspx";

                        }
                        else
                        {
                            completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_SingleAdv_Self.aspx"
                                + actualVisitedLinks+"&VisitedLink="+VisitedLinks);
                            customizeParameters = "&CustomizePrevPage=UserInformation_SingleAdv_Self.aspx";
                        }                                
                    }
                    else if (ContactInfoChoice.ToUpper().CompareTo("TWOADVISORS_SAME") == 0)
                    {
                        completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_TwoAdv_Same.aspx" + actualVisitedLinks+"&VisitedLink="+VisitedLinks);
                        customizeParameters = "&CustomizePrevPage=UserInformation_TwoAdv_Same.aspx";
                    }
                    else if (ContactInfoChoice.ToUpper().CompareTo("TWOADVISORS_DIFFERENT") == 0)
                    {
                        completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UserInformation_TwoAdv_Different.aspx" + actualVisitedLinks + "&VisitedLink=" + VisitedLinks);
                        customizeParameters = "&CustomizePrevPage=UserInformation_TwoAdv_Different.aspx";
                    }
                    if (EventHandling.ToUpper().Equals("URL"))
                    {
                        sb.Append("<Section SectionType='Text' SectionName='PARTNER_INFO' Order='' Handling='URL' Target='_self' URL='" + completeRedirectURL + "' ");
                    }
                    else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                    {
                        sb.Append("<Section SectionType='Text' SectionName='PARTNER_INFO' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript='" + SecurityElement.Escape(JSName) + "' Event='" + completeRedirectURL + "'");
                    }
                    if (SelectedPageID != null && SelectedPageID.ToUpper().CompareTo("ADVISORINFO") == 0)
                    {
                        sb.AppendFormat(" Selected='true'");
                    }
                    sb.Append(">");
                    sb.AppendFormat("<Text Title='Partner Information'/>");
                    sb.AppendFormat("</Section>");
                }
                
                // The photo section also needs IsGraphicElementPresent to be non-null and not
                // FALSE; any other value, including an empty string, shows it.
                if (ContactInfoChoice != null && ContactInfoChoice != "" &&
                        IsGraphicElementPresent != null && !IsGraphicElementPresent.ToUpper().Equals("FALSE"))
                {
                    completeRedirectURL = "";
                    if (VisitedLinks.Contains("#ADVISORPHOTO1#"))
                    {
                        actualVisitedLinks = QParam + "&DisplayMode=EDIT&Mode=EDIT&ActualMode=" + Mode;
                    }
                    else
                    {
                        actualVisitedLinks = QParam + "&ActualMode=" + Mode + "&Mode=" + Mode;
                    }
                    // The photo marker is recorded when SelectedPageID is ADVISORINFO, so opening
                    // the partner information page also marks the photo page as visited;
                    // ADVISORPHOTO1 only sets Selected on this section.
                    if (SelectedPageID != null && SelectedPageID.ToUpper().CompareTo("ADVISORINFO") == 0 &&
                            !VisitedLinks.Contains("#ADVISORPHOTO1#"))
                    {
                        VisitedLinks += "#ADVISORPHOTO1#";
                        actualVisitedLinks = QParam + "&DisplayMode=EDIT&Mode=EDIT&ActualMode=" + Mode;
                    }
                    completeRedirectURL = objSolutionCommon.EncodeURLForResponseRedirects("UploadPhoto_Page.aspx" + actualVisitedLinks + "&VisitedLink=" + VisitedLinks);
                    customizeParameters = "&CustomizePrevPage=UploadPhoto_Page.aspx";
                    if (EventHandling.ToUpper().Equals("URL"))
                    {
                        sb.Append("<Section SectionType='Text' SectionName='PARTNER_PHOTO' Order='' Handling='URL' Target='_self' URL='" + completeRedirectURL + "' ");
                    }
                    else if (EventHandling.ToUpper().Equals("JAVASCRIPTEVENT"))
                    {
                        sb.Append("<Section SectionType='Text' SectionName='PARTNER_PHOTO' Order='' Target='_self' URL='' Handling='JavascriptEvent' Javascript='" + SecurityElement.Escape(JSName)
                                     + "' Event='" + completeRedirectURL + "'");
                    }
                    if (SelectedPageID != null 
                            && SelectedPageID.ToUpper().CompareTo("ADVISORPHOTO1") == 0)
                    {
                        sb.AppendFormat(" Selected='true'");
                    }
                    sb.Append(">");
                    sb.AppendFormat("<Text Title='Upload Photo'/>");
                    sb.AppendFormat("</Section>");
                }
                // With NONE the previous page becomes the edit page, overriding any set above; a
                // '&Mode=' value already in QParam, for instance from CustomizeParameters, is
                // switched to EDIT.
                if (UserInfoChoice != null && UserInfoChoice.ToUpper().Equals("NONE"))
                {
                    customizeParameters = "&CustomizePrevPage=Artwork_Generation_ArtworkEdit.aspx";
                    QParam = QParam.Replace("&Mode=" + Mode, "&Mode=EDIT");
                }
                if (customizeParameters != null)
                {
                    QParam += customizeParameters;
                }
                
                // VisitedLink and Mode are appended only when not already present, so the page
                // links carry the final visited markers, including any added in this call, and the
                // caller's Mode.
                if (!QParam.Contains("&VisitedLink"))
                {
                    QParam = QParam + "&VisitedLink=" + VisitedLinks;
                }
                if (!QParam.Contains("&Mode"))
                {
                    QParam = QParam + "&Mode=" + Mode;
                }
                // A null RedirectURLForPage is normalised to an empty string; in JAVASCRIPTEVENT
                // mode an empty target makes each page event the 'pageid$AL$position' form.
                if(RedirectURLForPage!=null && RedirectURLForPage!="")
                {
                    RedirectURLForPage += QParam;
                }
                else
                { 
                    RedirectURLForPage = "";
                }
                // Unlike the other overload, the caller's EventHandling and JSName are passed
                // through to the page sections as well.
                string pageError = GetPageListTaskPaneXML(ref TaskPaneName,
                    RedirectURLForPage, EventHandling, JSName,
                    FormatID, "FORMATID",
                    "FORMAT_ARTWORKPAGE",
                     SelectedPageID, SolutionName, Mode,
                     ArtworkID, ref processedXML);
                                
                // As in the other overload, a null result returns pageError, which may be null
                // when no XML came back without an error.
                if (processedXML == null)
                {
                    OutputXML = null;
                    return pageError;
                }
                processedXML = InsertBeforePages(processedXML, sb.ToString());
                if (processedXML != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(processedXML);
                    XmlNodeList nodeList =
                        doc.SelectNodes("TaskPanes/TaskPane/TaskPaneDetails/Section");
                    // Same renumbering as the other overload: each Section, leading or page, gets
                    // Order 1, 2, 3 and so on in document order.
                    int i = 0;
                    foreach (XmlNode node in nodeList)
                    {
                        try
                        {
                            if (((XmlElement)node).GetAttribute("ORDER") != null)
                            {
                                ((XmlElement)node).RemoveAttribute("Order");
                                ((XmlElement)node).SetAttribute("Order", (++i).ToString());
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    processedXML = doc.InnerXml;
                    nodeList = null;
                    doc = null;
                }
                OutputXML = processedXML; 
                return null;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "FormatFacade.cs", base.SessionID, "End CreateTaskPaneXML");
            }
        }
        #endregion

        /// <summary>
        /// Puts the artwork's own sections before the page sections of a task pane, or at the end of its details when
        /// the format has no pages.
        /// </summary>
        private static string InsertBeforePages(string TaskPaneXML, string Sections)
        {
            // Inserts at the first page section when there is one; with no pages it falls back to
            // the closing TaskPaneDetails tag, which GetPageListTaskPaneXML always writes, so the
            // index is valid for its output. With two pages, the leading sections land just before
            // the first page's '<Section'.
            int sectionIndex = TaskPaneXML.IndexOf("<Section");
            return TaskPaneXML.Insert(sectionIndex < 0 ? TaskPaneXML.IndexOf("</TaskPaneDetails>") : sectionIndex, Sections);
        }
    }
}
