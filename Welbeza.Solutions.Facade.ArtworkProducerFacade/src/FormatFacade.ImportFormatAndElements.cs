/*
 * Imports a format from an XML tree by creating, through the artwork producer web service, a
 * format record and then its artwork pages, element groups, text elements, graphic elements and
 * set collections, parent before child. Each builder copies selected child nodes of its input
 * navigator into a fresh XML string, links it to the new ID of its parent, sends it by ref, and
 * reads the generated ID back from the string the service rewrites. CreateFormat yields the
 * FormatID that CreateArtworkPages, and every level below it, needs. Below the format, each level
 * gathers child failures into an ERRORLIST wrapper so siblings still run. A null return means
 * success. CreateTextElements records old-to-new IDs in the shared ImportFormatIDs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web.Services;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text.RegularExpressions;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALArtworkProducerWS;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// This Class Connects To WS for Formatting.
    /// </summary>
    public partial class FormatFacade : BaseFacade
    {
        #region Private Functions
        /// <summary>
        /// This is Private Method used to build XML for create Format
        /// </summary>
        /// <param name="xpNav"></param>
        /// <param name="FormatID"></param>
        /// <returns></returns>
        private string CreateFormat(XPathNavigator xpNav,string DesignID,string CampaignID,out string FormatID)
        {
            StringBuilder strBuilder = null;
            string strReturn = null;
            string strErr = null;
            string strFileSystemXML = null;
            XPathDocument xpAssociatedtypesDoc;
            XPathNavigator xpAssociatedtypesNav, xpAssociatedtypesNav1;
            XPathNodeIterator strIterator;
            XPathDocument xpDefintionDoc;
            XPathNavigator xpDefintionNav;
            // strAssociatedxml and strDefintionXml hold the XML returned by the type-metadata
            // calls, which fill them through ref parameters.
            string strAssociatedxml = "", strDefintionXml = "", strrelationshipname = null,strContainstype = null,strContaintypeid = null;
            string strPrimaryKey = null, strIDname = null, strIDVal = null;
             TMSFacade.TMFacade theTMFacadeObj;
             try
             {


                 strBuilder = new StringBuilder();
                 string inputXml = xpNav.OuterXml;
                 // The out parameter is set to null before any early return, so on the SaveFiles
                 // failure path and on a service error the caller sees a null FormatID.
                 FormatID = null;
                 #region Building The XMl
                 strBuilder.Remove(0, strBuilder.Length);
                 // Only a fixed set of known children is copied as raw OuterXml, so any other
                 // element in the input is dropped. FORMATSTATUS is always forced to Draft,
                 // whatever the input holds.
                 strBuilder.Append("<FORMAT>");
                 if (xpNav.SelectSingleNode("FORMATNAME") != null)
                 {
                     strBuilder.Append(xpNav.SelectSingleNode("FORMATNAME").OuterXml);
                     string val = xpNav.SelectSingleNode("FORMATNAME").InnerXml;
                 }
                 strBuilder.Append("<FORMATSTATUS>Draft</FORMATSTATUS>");
                 if (xpNav.SelectSingleNode("FORMATTYPE") != null)
                 {
                     strBuilder.Append(xpNav.SelectSingleNode("FORMATTYPE").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("VALIDFROM ") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("VALIDFROM ").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("VALIDTO") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("VALIDTO").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("FORMATDESCRIPTION  ") != null)
                 {
                     strBuilder.Append(xpNav.SelectSingleNode("FORMATDESCRIPTION  ").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("ISGRAPHICELEMENTPRESENT  ") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("ISGRAPHICELEMENTPRESENT  ").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("THUMBNAILACTUALHEIGHT") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("THUMBNAILACTUALHEIGHT  ").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("THUMBNAILACTUALWIDTH") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("THUMBNAILACTUALWIDTH  ").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("CATEGORY") != null)
                 {
                     strBuilder.Append(xpNav.SelectSingleNode("CATEGORY").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("RESERVEDFORBOOK") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("RESERVEDFORBOOK").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("THUMBNAILFILEUPLOADED") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("THUMBNAILFILEUPLOADED").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("PREVIEWFILEUPLOADED") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("PREVIEWFILEUPLOADED").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("ISMULTIPAGE") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("ISMULTIPAGE").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("ISSPREADWISE") != null)
                 {
                     strBuilder.AppendFormat(xpNav.SelectSingleNode("ISSPREADWISE").OuterXml);
                 }
                 if (xpNav.SelectSingleNode("USAGE") != null)
                 {
                     strBuilder.Append(xpNav.SelectSingleNode("USAGE").OuterXml);
                 }
                 /*Uploading Thumbnail,Preview to Format file system*/
                 if (xpNav.SelectSingleNode("FILESYSTEM") != null)
                 {
                     // SaveFiles runs only when the input has a FILESYSTEM node. It uploads the
                     // thumbnail and preview before the format exists.
                     strErr = SaveFiles(xpNav, out strFileSystemXML);
                     // On success, SaveFiles returns an XML fragment in strFileSystemXML that is appended to
                     // the format XML.
                     if (strErr == null && strFileSystemXML != null)
                     {
                         strBuilder.Append(strFileSystemXML);
                     }
                     else if (strErr != null)
                     {
                         // A file-save failure ends the method before the format service is
                         // called, so no format record is created.
                         return strErr;
                         
                     }
                 }
                 // The creation time is written as separate local-time components rather than as a
                 // single formatted date string.
                 strBuilder.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute,DateTime.Now.Second);
                 xpAssociatedtypesDoc = null;
                 xpAssociatedtypesNav = null;
                 xpAssociatedtypesNav1 = null;
                 strIterator = null;
                 xpDefintionDoc = null;
                 xpDefintionNav = null;
                 strrelationshipname = null;
                 strContainstype = null;
                 strContaintypeid = null;
                 strPrimaryKey = null;
                 strIDname = null;
                 strIDVal = null;
                 strAssociatedxml = "";
                 strDefintionXml = "";
                 theTMFacadeObj = new TMSFacade.TMFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                 // Asks the type metadata which relationship types a FORMAT entity has. If this
                 // call fails, strErr is non-null, the whole relation loop is skipped and the
                 // format is still created without those relations.
                 strErr = theTMFacadeObj.GetAssociatedObjectTypes("ENTITY", "FORMAT", ref strAssociatedxml);
                 if (strErr == null)
                 {
                     xpAssociatedtypesDoc = new XPathDocument(new StringReader(strAssociatedxml));
                     xpAssociatedtypesNav = xpAssociatedtypesDoc.CreateNavigator();
                     // Each RELATIONSHIPTYPE names a relationship, the facet type it contains and
                     // that type's ID. Only relationships whose name also appears as a child
                     // element of the input format are carried over.
                     strIterator = xpAssociatedtypesNav.Select("RELATIONSHIPTYPECOLLECTION/FACETCOLLECTION/RELATIONSHIPTYPE");
                     while (strIterator.MoveNext())
                     {
                         // Each RELATIONSHIPTYPE must have all three children. A missing one makes
                         // SelectSingleNode return null, and the InnerXml access throws, which the
                         // catch below logs and rethrows.
                         strrelationshipname = strIterator.Current.SelectSingleNode("RELATIONSHIPNAME").InnerXml;
                         strContainstype = strIterator.Current.SelectSingleNode("CONTAINSTYPENAME").InnerXml;
                         strContaintypeid = strIterator.Current.SelectSingleNode("CONTAINSTYPEID").InnerXml;
                         // The relationship name is used directly as a relative XPath, so the
                         // input must hold an element with exactly that name.
                         xpAssociatedtypesNav1 = xpNav.SelectSingleNode(strrelationshipname);
                         if (xpAssociatedtypesNav1 != null)
                         {
                             strDefintionXml = null;
                             // The facet definition is fetched only to learn the facet's primary
                             // key element name. If this call fails, just this one relation is
                             // skipped.
                             strErr = theTMFacadeObj.GetTypeInfo("FACET", strContaintypeid, ref strDefintionXml);
                             if (strErr == null)
                             {
                                 
                                 xpDefintionDoc = new XPathDocument(new StringReader(strDefintionXml));
                                 xpDefintionNav = xpDefintionDoc.CreateNavigator();
                                 strPrimaryKey = xpDefintionNav.SelectSingleNode("TYPE/PRIMARYKEY").InnerXml;
                                 strIDVal = xpAssociatedtypesNav1.InnerXml;
                                 // Strips the primary key element from the relation's inner XML
                                 // and keeps the other children. For key ID and
                                 // "<ID>5</ID><N>x</N>", Remove(0, 5) leaves "</ID><N>x</N>", and
                                 // the Replace on the next line leaves "<N>x</N>". If the key tag
                                 // is absent, IndexOf returns -1 and Remove throws.
                                 strIDVal = strIDVal.Remove(strIDVal.IndexOf("<" + strPrimaryKey + ">"), (strIDVal.IndexOf("</" + strPrimaryKey + ">") - strIDVal.IndexOf("<" + strPrimaryKey)));
                                 strIDVal = strIDVal.Replace("</" + strPrimaryKey + ">", "");
                                 // TYPE='RELATION' tells the format service that the element links
                                 // to another object rather than being a plain field.
                                 strBuilder.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", strrelationshipname, strIDVal);
                             }
                             
                         }
                     }
                 }
                 // The design, campaign and creator links are always appended. A null DesignID or
                 // CampaignID yields an empty relation element.
                 strBuilder.AppendFormat("<DESIGN_FORMAT TYPE='RELATION'>{0}</DESIGN_FORMAT>",DesignID);
                 strBuilder.AppendFormat("<CAMPAIGN_FORMAT TYPE='RELATION'>{0}</CAMPAIGN_FORMAT>", CampaignID);
                 strBuilder.AppendFormat("<FORMAT_CREATOR TYPE='RELATION'>{0}</FORMAT_CREATOR>", this.UserID);
                 strBuilder.AppendFormat("</FORMAT>");
                 #endregion
                 strReturn = strBuilder.ToString();
                 // The service replaces strReturn with its result XML. Any errors from the
                 // metadata calls above are overwritten here, so only this call's outcome decides
                 // the return value.
                 strErr = ArtworkProducerWSobj.CreateFormatWODefPageAndGroup(ref strReturn);
                 if (strErr == null)
                 {
                     // FORMATID is read from the rewritten strReturn. It is the ID that
                     // CreateArtworkPages needs as its FormatID argument.
                     FormatID = ALCommon.GetInnerValue(ref strReturn, "<FORMATID>", "</FORMATID>");
                     return null;

                 }
                 return strErr;
             }
             catch (Exception Ex)
             {
                 // Unlike the other builders in this file, this catch logs and then rethrows, so
                 // callers of CreateFormat must handle exceptions themselves rather than expect an
                 // error string.
                 strReturn = ALSolutionCommon.PrepareErrorXML("Exception Message :" + Ex.Message + " Exception  Stack  Trace :" + Ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", strReturn, ErrorType.STD, null,null);
                 FormatID = null;
                 throw Ex;
             }
        }
        /// <summary>
        /// This is A Private Method used to build XMl for Create ArtworkPage
        /// </summary>
        /// <param name="xpNav"></param>
        /// <param name="FormatID"></param>
        /// <returns></returns>
        private string CreateArtworkPages(XPathNavigator xpNav, string FormatID,string Path)
        {
            XPathNodeIterator iterator = null;
            StringBuilder strBuilder = null;
            string strInput = null,strReturn=null,strArtworkPageID=null;
            StringBuilder MessageStrBldr = null;

            try
            {
                strBuilder = new StringBuilder();
                MessageStrBldr = new StringBuilder();
                // The error list starts as an empty wrapper. Each failure is inserted just before
                // the closing tag, so a list left unchanged means every page succeeded.
                MessageStrBldr.AppendFormat("<ARTWORKPAGE_ERRORLIST></ARTWORKPAGE_ERRORLIST>");
                this.SaveStatusFile("Creating ArtworkPages", "");
                // Only ARTWORKPAGE elements that are direct children of the format node are
                // processed.
                iterator = xpNav.Select("ARTWORKPAGE");
                while (iterator.MoveNext())
                {
                    // The builder is reused for every page, so it is cleared at the top of each
                    // pass to keep the previous page's XML out.
                    strBuilder.Remove(0, strBuilder.Length);
                    strReturn = null;
                    strInput = null;
                    strArtworkPageID = null;
                    #region Building Xml for Create ArtworkPage
                    strBuilder.AppendFormat("<ARTWORKPAGE>");
                    if (iterator.Current.SelectSingleNode("ARTWORKPAGENAME") != null)
                    {
                        strBuilder.Append(iterator.Current.SelectSingleNode("ARTWORKPAGENAME").OuterXml);
                    }
                    if (iterator.Current.SelectSingleNode("ARTWORKPAGETITLE ") != null)
                    {
                        strBuilder.Append(iterator.Current.SelectSingleNode("ARTWORKPAGETITLE ").OuterXml);
                    }
                    if (iterator.Current.SelectSingleNode("DESCRIPTION") != null)
                    {
                        strBuilder.Append(iterator.Current.SelectSingleNode("DESCRIPTION").OuterXml);
                    }
                    if (iterator.Current.SelectSingleNode("ISDEFAULT") != null)
                    {
                        // ISDEFAULT is copied whenever the element exists, even if it is empty. It
                        // defaults to 0 only when the element is missing, unlike element groups,
                        // which also default an empty value.
                        strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ISDEFAULT").OuterXml);
                    }
                    else
                    {
                        strBuilder.AppendFormat("<ISDEFAULT>{0}</ISDEFAULT>", 0);
                    }
                    if (iterator.Current.SelectSingleNode("ARTWORKPAGEORDER") != null)
                    {
                        strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ARTWORKPAGEORDER").OuterXml);
                    }
                    strBuilder.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,DateTime.Now.Second);
                    // Links the page to the format just created, so CreateFormat must already have
                    // produced FormatID.
                    strBuilder.AppendFormat("<FORMAT_ARTWORKPAGE TYPE='RELATION'>{0}</FORMAT_ARTWORKPAGE>", FormatID);
                    strBuilder.AppendFormat("</ARTWORKPAGE>");
                    strInput = strBuilder.ToString();
                    #endregion
                    // A non-null return is an error string. On success the service rewrites
                    // strInput with the created page, including its new ARTWORKPAGEID.
                    strReturn = ArtworkProducerWSobj.CreateArtworkPageWODefGroup(ref strInput);
                    if(strReturn!=null)
                    {
                        // Recording the error and continuing lets the other pages still be
                        // created. No element groups are created under a failed page.
                        MessageStrBldr.Insert(MessageStrBldr.ToString().IndexOf("</ARTWORKPAGE_ERRORLIST>"),strReturn);
                        continue;
                    }
                    else
                    {
                        // The new page ID is read from the XML the service returned through the
                        // ref argument.
                        strArtworkPageID = ALCommon.GetInnerValue(ref strInput, "<ARTWORKPAGEID>", "</ARTWORKPAGEID>");
                        if (strArtworkPageID != null)
                        {
                            // The current ARTWORKPAGE node is passed on, so its
                            // ARTWORKPAGE_ELEMENTGROUP children become groups under the new page.
                            // Any group error list is nested inside this page error list.
                            strReturn = this.CreateElementGroups(iterator.Current, Path,strArtworkPageID, FormatID);
                            if (strReturn != null)
                            {
                                MessageStrBldr.Insert(MessageStrBldr.ToString().IndexOf("</ARTWORKPAGE_ERRORLIST>"), strReturn);                               
                            }
                            continue;
                        }
                        else
                            MessageStrBldr.Insert(MessageStrBldr.ToString().IndexOf("</ARTWORKPAGE_ERRORLIST>"), ALSolutionCommon.PrepareErrorXML("Invalid Artwork Page Id in createArtworkPages method of FormatEngine" + strInput));
                    }
                }
                // Success is detected by comparing against the untouched empty wrapper. For
                // example, one failed page makes the result
                // "<ARTWORKPAGE_ERRORLIST>error</ARTWORKPAGE_ERRORLIST>" and the method returns
                // that string.
                if (MessageStrBldr.ToString().Equals("<ARTWORKPAGE_ERRORLIST></ARTWORKPAGE_ERRORLIST>"))
                {
                    this.SaveStatusFile("Artwork Pages are created successfully", "");
                    return null;
                }
                else
                    return MessageStrBldr.ToString();
            }            

            catch (Exception Ex)
            {
                strReturn = ALSolutionCommon.PrepareErrorXML("Exception Message :" + Ex.Message + " Exception  Stack  Trace :" + Ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade", strReturn, ErrorType.STD, null, null);
                // After logging the error XML, only the plain exception message is returned, not
                // an ERRORLIST wrapper. A caller checking for null still sees a failure.
                return Ex.Message;
            }
            
        }
      
        /// <summary>
        /// This is Ab Private Method used to build the XMl for Create ElementGroup
        /// </summary>
        /// <param name="xpNav"></param>
        /// <param name="ArtworkPageID"></param>
        /// <returns></returns>
        private string CreateElementGroups(XPathNavigator xpNav,string Path,string ArtworkPageID,string FormatID)
        {

            XPathNodeIterator iterator = null;
            StringBuilder strBuilder = null;
            string strInput = null,strReturn=null,strElementGroupID=null;
            StringBuilder strMessageAddBldr;
            try
            {
                strBuilder = new StringBuilder();
                strMessageAddBldr = new StringBuilder();
                // The same empty-wrapper pattern as the page level: an unchanged wrapper at the
                // end means every element group and its children succeeded.
                strMessageAddBldr.AppendFormat("<ELEMENTGROUP_ERRORLIST></ELEMENTGROUP_ERRORLIST>");
                // Groups are read from ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP under the page node
                // passed in by CreateArtworkPages.
                iterator = xpNav.Select("ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP");
                this.SaveStatusFile("Creating ElementGroups", "");
                while(iterator.MoveNext())
                {
                    strElementGroupID = null; strReturn = null; strInput = null;
                    strBuilder.Remove(0, strBuilder.Length);
                    #region Building Input
                    strBuilder.AppendFormat("<ELEMENTGROUP>");
                    if (iterator.Current.SelectSingleNode("ELEMENTGROUPNAME") != null)
                    {
                        strBuilder.Append(iterator.Current.SelectSingleNode("ELEMENTGROUPNAME").OuterXml);
                    }
                    if (iterator.Current.SelectSingleNode("DESCRIPTION") != null)
                    {
                        strBuilder.Append(iterator.Current.SelectSingleNode("DESCRIPTION").OuterXml);
                    } 
                    // ISDEFAULT falls back to 0 both when the element is missing and when its text
                    // is empty.
                    if (iterator.Current.SelectSingleNode("ISDEFAULT") != null && iterator.Current.SelectSingleNode("ISDEFAULT").Value!="")
                    {
                        strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ISDEFAULT").OuterXml);
                    }
                    else
                    {
                        strBuilder.AppendFormat("<ISDEFAULT>{0}</ISDEFAULT>", 0);
                    }
                    if (iterator.Current.SelectSingleNode("ELEMENTGROUPORDER") != null)
                    {
                        strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ELEMENTGROUPORDER").OuterXml);
                    }
                    if (iterator.Current.SelectSingleNode("CONTENTTYPE") != null)
                    {
                        strBuilder.Append(iterator.Current.SelectSingleNode("CONTENTTYPE").OuterXml);
                    }
                    strBuilder.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,DateTime.Now.Second);
                    // Each group is linked to its page. FormatID is not written into the group XML
                    // itself; it is only passed down to the element builders.
                    strBuilder.AppendFormat("<ARTWORKPAGE_ELEMENTGROUP TYPE='RELATION'>{0}</ARTWORKPAGE_ELEMENTGROUP>", ArtworkPageID);
                    strBuilder.AppendFormat("</ELEMENTGROUP>");
                    strInput = strBuilder.ToString();
                    #endregion
                    // The service result follows the same convention as pages: null on success,
                    // with strInput rewritten to hold the new ELEMENTGROUPID.
                    strReturn = ArtworkProducerWSobj.CreateElementGroup(ref strInput);
                    if (strReturn != null)
                    {
                        strMessageAddBldr.Insert(strMessageAddBldr.ToString().IndexOf("</ELEMENTGROUP_ERRORLIST>"), strReturn);
                        continue;
                    }
                    else
                    {
                        // An empty ID is treated like a missing one, so no children are created
                        // under an unusable group ID.
                        strElementGroupID = ALCommon.GetInnerValue(ref strInput, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                        if (!string.IsNullOrEmpty(strElementGroupID) )
                        {
                            // Text elements, then graphic elements, then set collections are
                            // created for the group. Each runs even if an earlier one reported
                            // errors, and each error list is nested in this group's list.
                            strReturn = this.CreateTextElements(iterator.Current, strElementGroupID, FormatID);
                            if (strReturn != null )
                            {
                                strMessageAddBldr.Insert(strMessageAddBldr.ToString().IndexOf("</ELEMENTGROUP_ERRORLIST>"), strReturn);
                                
                            }
                            // Path is passed only to the graphic element builder. The other child
                            // builders do not take it.
                            strReturn = this.CreateGraphicElements(iterator.Current, Path, strElementGroupID, FormatID);
                            if (strReturn != null )
                            {
                                strMessageAddBldr.Insert(strMessageAddBldr.ToString().IndexOf("</ELEMENTGROUP_ERRORLIST>"), strReturn);
                              
                            }
                            // Set collections get only the group ID. Their relation to the group
                            // is passed as call arguments rather than built into the XML.
                            strReturn = this.CreateSetCollections(iterator.Current, strElementGroupID);
                            if( strReturn != null )
                            {
                                strMessageAddBldr.Insert(strMessageAddBldr.ToString().IndexOf("</ELEMENTGROUP_ERRORLIST>"), strReturn);
                            }
                                                               
                        }
                        else
                        {
                            strMessageAddBldr.Insert(strMessageAddBldr.ToString().IndexOf("</ELEMENTGROUP_ERRORLIST>"), ALSolutionCommon.PrepareErrorXML("Invalide Element Group ID" + strInput));
                        }
                    }
                }
                // Returns null only when no group or child error was inserted. Otherwise the
                // nested error XML goes back to CreateArtworkPages.
                if (strMessageAddBldr.ToString().Equals("<ELEMENTGROUP_ERRORLIST></ELEMENTGROUP_ERRORLIST>"))
                {
                    this.SaveStatusFile("ElementGroups are created successfully", "");
                    return null;
                }
                else
                    return strMessageAddBldr.ToString();
            }
            catch (Exception Ex)
            {
                strReturn = ALSolutionCommon.PrepareErrorXML("Exception Message :" + Ex.Message + " Exception  Stack  Trace :" + Ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade", strReturn, ErrorType.STD, null, null);
                // As at the page level, the exception is logged as error XML, but only its message
                // is returned to the caller.
                return Ex.Message;
            }
        }
        /// <summary>
        /// This is a Private Method used to build XML For create TextElements
        /// </summary>
        /// <param name="TextElementNav"></param>
        /// <param name="ElementGroupID"></param>
        /// <returns></returns>
        private string CreateTextElements(XPathNavigator TextElementNav,string ElementGroupID,string FormatID)
        {
            XPathNodeIterator iterator = null;
            XPathNodeIterator strIterator = null;
            StringBuilder strBuilder = null;
            string strInput = null, strReturn = null, strOptionID = null;       
            StringBuilder strMessageADDBldr = null;
            string strOldTextElementID;
            string strNewTextElementID=null;
            // "$AL$" is used as a delimiter to collect the old option IDs of one text element in
            // input order. It is reset for each text element at the top of the loop.
            string strOldOptionIDs = "$AL$";
            string[] strOldOptionIDList;
            XPathDocument xpTextElementDoc;
            XPathNodeIterator iteratorOption;
            try
            {

                strBuilder = new StringBuilder();
                strMessageADDBldr = new StringBuilder();
                strMessageADDBldr.AppendFormat("<TEXTELEMENT_ERRORLIST></TEXTELEMENT_ERRORLIST>");
                // Text elements come from ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT under the element
                // group node.
                iterator = TextElementNav.Select("ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT");
                this.SaveStatusFile("Creating Text Elements", "");
                while (iterator.MoveNext())
                {
                   strBuilder.Remove(0, strBuilder.Length);
                   // Per-element state is cleared so that IDs from the previous text element
                   // cannot leak into this element's ID mapping.
                   strNewTextElementID = null; strOldTextElementID = null; strOptionID = null;strOldOptionIDs = "$AL$";
                    #region Building Input
                   strBuilder.AppendFormat("<TEXTELEMENT>");
                   // The old TEXTELEMENTID is remembered but not copied into the new XML, so the
                   // service assigns a fresh ID. The pair is stored in ImportFormatIDs later.
                   if (iterator.Current.SelectSingleNode("TEXTELEMENTID") != null)
                   {
                       strOldTextElementID = iterator.Current.SelectSingleNode("TEXTELEMENTID").Value;
                   }
                   if (iterator.Current.SelectSingleNode("TEXTTAGNAME") != null)
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("TEXTTAGNAME").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("TEXTELEMENTNAME") != null)
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("TEXTELEMENTNAME").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("DESCRIPTION ") != null)
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("DESCRIPTION ").OuterXml);
                   }
                   // EDITABLE, TEXTELEMENTTYPE, ISMANDATORY and ISHIDDEN each default to 0 when
                   // the element is missing or its text is empty.
                   if (iterator.Current.SelectSingleNode("EDITABLE") != null && iterator.Current.SelectSingleNode("EDITABLE").Value!="")
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("EDITABLE").OuterXml);
                   }
                   else
                   {
                       strBuilder.AppendFormat("<EDITABLE>0</EDITABLE>");
                   }
                   if (iterator.Current.SelectSingleNode("ELEMENTDISPLAYORDER") != null)
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ELEMENTDISPLAYORDER").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("BELONGSTOSET") != null)
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("BELONGSTOSET").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("TEXTELEMENTTYPE") != null && iterator.Current.SelectSingleNode("TEXTELEMENTTYPE").Value!="")
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("TEXTELEMENTTYPE").OuterXml);
                   }
                   else
                   {
                       strBuilder.AppendFormat("<TEXTELEMENTTYPE>0</TEXTELEMENTTYPE>");
                   }
                   if (iterator.Current.SelectSingleNode("ISMANDATORY") != null && iterator.Current.SelectSingleNode("ISMANDATORY").Value!="")
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ISMANDATORY").OuterXml);
                   }
                   else
                   {
                       strBuilder.AppendFormat("<ISMANDATORY>0</ISMANDATORY>");
                   }
                   if (iterator.Current.SelectSingleNode("MAXCHARSALLOWED") != null)
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("MAXCHARSALLOWED").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("ISHIDDEN") != null && iterator.Current.SelectSingleNode("ISHIDDEN").Value!="")
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ISHIDDEN").OuterXml);
                   }
                   else
                   {
                       strBuilder.AppendFormat("<ISHIDDEN>0</ISHIDDEN>");
                   }
                   // The tag configuration fields that follow are copied only when present and get
                   // no defaults.
                   strBuilder.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year,DateTime.Now.Hour,DateTime.Now.Minute,DateTime.Now.Second);
                   
                    //Text Element Tag Configuration
                   if (iterator.Current.SelectSingleNode("FIELDNODE") != null)
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("FIELDNODE").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("DATATYPE") != null)
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("DATATYPE").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("ISMULTIPLEALLOWED") != null)
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ISMULTIPLEALLOWED").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("ISTAXONOMYSEARCHPRESENT") != null)
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("ISTAXONOMYSEARCHPRESENT").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("TAGCONFIGURATIONXML") != null)
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("TAGCONFIGURATIONXML").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("DATASOURCE") != null)
                   {
                       strBuilder.Append(iterator.Current.SelectSingleNode("DATASOURCE").OuterXml);
                   }
                   if (iterator.Current.SelectSingleNode("AUTOPOPULATE") != null)
                   {
                       strBuilder.AppendFormat(iterator.Current.SelectSingleNode("AUTOPOPULATE").OuterXml);
                   }

                   // Each text element links both to the format and, further down, to its element
                   // group.
                   strBuilder.AppendFormat("<FORMAT_TEXTELEMENT TYPE='RELATION'>{0}</FORMAT_TEXTELEMENT>", FormatID);
                   strIterator = null;
                   // Each TEXTELEMENTOPTION is sent nested inside the text element's own XML, so
                   // the options are created by the same service call.
                   strIterator = iterator.Current.Select("TEXTELEMENT_OPTION/TEXTELEMENTOPTION");
                   while (strIterator.MoveNext())
                   {
                       strOptionID = null;
                       strInput = strIterator.Current.OuterXml;
                       // Every non-empty old option ID is appended in document order. For options
                       // 12 and 15, strOldOptionIDs becomes "$AL$12$AL$15$AL$".
                       strOptionID = ALCommon.GetInnerValue(ref strInput, "<TEXTELEMENTOPTIONID>", "</TEXTELEMENTOPTIONID>");
                       if (!String.IsNullOrEmpty(strOptionID))
                       {
                           strOldOptionIDs += strOptionID + "$AL$";
                       }
                       if (strInput.Contains("<TEXTELEMENTOPTIONID>"))
                       {
                           // Removes the option's own ID so the service assigns a new one. For
                           // "<TEXTELEMENTOPTIONID>7</TEXTELEMENTOPTIONID><V>A</V>", Remove drops
                           // "<TEXTELEMENTOPTIONID>7", and Replace then drops the closing tag,
                           // leaving "<V>A</V>".
                           strInput = strInput.Remove(strInput.IndexOf("<TEXTELEMENTOPTIONID>"), strInput.IndexOf("</TEXTELEMENTOPTIONID>") - strInput.IndexOf("<TEXTELEMENTOPTIONID"));
                           strInput = strInput.Replace("</TEXTELEMENTOPTIONID>", "");

                       }
                       // The option's XML, minus its old ID, is wrapped as a relation on the text
                       // element.
                       strBuilder.AppendFormat("<TEXTELEMENT_OPTION TYPE='RELATION'>{0}</TEXTELEMENT_OPTION>", strInput);
                   }
                   // Links the text element to the group just created by CreateElementGroups.
                   strBuilder.AppendFormat("<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>{0}</ELEMENTGROUP_TEXTELEMENT>", ElementGroupID);
                   strBuilder.AppendFormat("</TEXTELEMENT>");
                    #endregion
                   strInput = null;
                   strInput = strBuilder.ToString();
                   // On success the service rewrites strInput with the created text element,
                   // including the new IDs of the element and its options.
                   strReturn = ArtworkProducerWSobj.CreateTextElement(ref strInput);
                   if (strReturn != null)
                   {
                       strMessageADDBldr.Insert(strMessageADDBldr.ToString().IndexOf("</TEXTELEMENT_ERRORLIST>"), strReturn);
                       continue;
                   }
                   else
                   {
                       // The new text element ID is read from the rewritten XML.
                       strNewTextElementID = ALCommon.GetInnerValue(ref strInput, "<TEXTELEMENTID>", "</TEXTELEMENTID>");
                       // The old-to-new pair is recorded only when both IDs are non-empty. An
                       // input without TEXTELEMENTID is created but not mapped.
                       if (!string.IsNullOrEmpty(strNewTextElementID) && !string.IsNullOrEmpty(strOldTextElementID))
                           this.ImportFormatIDs.Add(strOldTextElementID, strNewTextElementID);
                       //adding optionids to the hashtable
                       strOldOptionIDList = strOldOptionIDs.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);
                       // Split with RemoveEmptyEntries turns "$AL$12$AL$15$AL$" into ["12", "15"].
                       // An element with no old option IDs gives an empty array, and the returned
                       // XML is not parsed.
                       if (strOldOptionIDList.Length > 0)
                       {
                          // The returned XML is parsed so that the new option IDs can be read in
                          // the order the service wrote them.
                          xpTextElementDoc = new XPathDocument(new StringReader(strInput));
                          iteratorOption = xpTextElementDoc.CreateNavigator().Select("TEXTELEMENT/TEXTELEMENT_OPTION/TEXTELEMENTOPTION/TEXTELEMENTOPTIONID");
                          while (iteratorOption.MoveNext())
                          {
                              // CurrentPosition is 1-based, so the nth new option ID is paired
                              // with old ID n-1 in the array. For example, the new ID at position
                              // 1 maps from "12". The bounds check skips returned options beyond
                              // the number of old IDs.
                              if (iteratorOption.CurrentPosition - 1 < strOldOptionIDList.Length)
                                  this.ImportFormatIDs.Add(strOldOptionIDList[iteratorOption.CurrentPosition - 1], iteratorOption.Current.Value);
                          }
                       }
                   }


                }
                // Returns null only when no text element failed. Otherwise the
                // TEXTELEMENT_ERRORLIST goes back to CreateElementGroups to be nested in its list.
                if (strMessageADDBldr.ToString().Equals("<TEXTELEMENT_ERRORLIST></TEXTELEMENT_ERRORLIST>"))
                {
                    this.SaveStatusFile("TextElements created successfully", "");
                    return null;
                }
                else
                    return strMessageADDBldr.ToString();
            }
            catch (Exception Ex)
            {
                strInput = ALSolutionCommon.PrepareErrorXML("Exception Message :" + Ex.Message + " Exception  Stack  Trace :" + Ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", strInput, ErrorType.STD, null, null);
                // Only the exception message is returned. Any IDs added to ImportFormatIDs before
                // the exception are kept.
                return Ex.Message;
            }
        }
        /// <summary>
        /// This is used to Create SetCollection By Passing Element Group
        /// </summary>
        /// <param name="SectCollectionNav"></param>
        /// <param name="ElementGroupID"></param>
        /// <returns></returns>
        private string CreateSetCollections(XPathNavigator SectCollectionNav,string ElementGroupID)
        {
            XPathNodeIterator strIterator =null;
            StringBuilder strBuilder = null;
            string strInput = null, strReturn = null, strSetCollectionID = null;
            StringBuilder strMessageADDBldr = null;
            //Creating Object instance for SetCollection
            SetCollectionFacade theSetCollectionFacadeObj = null;
            try
            {

                strBuilder = new StringBuilder();
                strMessageADDBldr= new StringBuilder();
                // A SetCollectionFacade is created with the same session, user, tenant and
                // language, so set collections are created under the same context as the rest of
                // the import.
                theSetCollectionFacadeObj = new SetCollectionFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                strMessageADDBldr.AppendFormat("<SETCOLLECTION_ERRORLIST></SETCOLLECTION_ERRORLIST>");
                // Set collections come from ELEMENTGROUP_SETCOLLECTION/SETCOLLECTION under the
                // element group node.
                strIterator = SectCollectionNav.Select("ELEMENTGROUP_SETCOLLECTION/SETCOLLECTION");
                this.SaveStatusFile("Creating SetCollections", "");
                while (strIterator.MoveNext())
                {
                    strBuilder.Remove(0, strBuilder.Length);
                    strReturn = null; strSetCollectionID = null; strInput = null;
                    #region build XMl
                    // This XML has no CREATEDON and no relation element. Only the name,
                    // description, order and layout are copied.
                    strBuilder.AppendFormat("<SETCOLLECTION>");
                    if (strIterator.Current.SelectSingleNode("SETCOLLECTIONNAME") != null)
                    {
                        strBuilder.Append(strIterator.Current.SelectSingleNode("SETCOLLECTIONNAME").OuterXml);
                    }
                    if (strIterator.Current.SelectSingleNode("SETCOLLECTIONDESCRIPTION") != null)
                    {
                        strBuilder.Append(strIterator.Current.SelectSingleNode("SETCOLLECTIONDESCRIPTION").OuterXml);
                    }
                    if (strIterator.Current.SelectSingleNode("SETCOLLECTIONORDER") != null)
                    {
                        strBuilder.AppendFormat(strIterator.Current.SelectSingleNode("SETCOLLECTIONORDER").OuterXml);
                    }
                    if (strIterator.Current.SelectSingleNode("LAYOUT") != null)
                    {
                        strBuilder.AppendFormat(strIterator.Current.SelectSingleNode("LAYOUT").OuterXml);
                    }
                    strBuilder.AppendFormat("</SETCOLLECTION>");
                    strInput = strBuilder.ToString();
                    #endregion
                    // The group ID and the relationship name are passed separately, so the set
                    // collection facade handles the link to the group. On success, strInput is
                    // rewritten to hold the new SETCOLLECTIONID.
                    strReturn = theSetCollectionFacadeObj.CreateSetCollection(ElementGroupID, "ELEMENTGROUP_SETCOLLECTION", ref strInput);
                    if (strReturn!=null)
                    {
                       strMessageADDBldr.Insert(strMessageADDBldr.ToString().IndexOf("</SETCOLLECTION_ERRORLIST>"), strReturn);
                        continue;
                    }
                    else
                    {
                        // Unlike the element group check, only a null ID is rejected here. An
                        // empty ID would still be passed to CreateSets.
                        strSetCollectionID = ALCommon.GetInnerValue(ref strInput, "<SETCOLLECTIONID>", "</SETCOLLECTIONID>");
                        if (strSetCollectionID != null)
                        {
                            // The current SETCOLLECTION node is passed on so that its sets are
                            // created under the new collection. Their errors are nested in this
                            // list.
                            strReturn = this.CreateSets(strIterator.Current, strSetCollectionID);
                            if (strReturn != null)
                            {
                                strMessageADDBldr.Insert(strMessageADDBldr.ToString().IndexOf("</SETCOLLECTION_ERRORLIST>"),strReturn);                                
                            }
                        }
                        else
                            strMessageADDBldr.Insert(strMessageADDBldr.ToString().IndexOf("</SETCOLLECTION_ERRORLIST>"),ALSolutionCommon.PrepareErrorXML("Invalid Set Collection Id" + strInput));
                    }
                  
                    
                }
                // The same empty-wrapper test as the other levels: an unchanged wrapper means
                // every collection and its sets succeeded, and null is returned.
                if (strMessageADDBldr.ToString().Equals("<SETCOLLECTION_ERRORLIST></SETCOLLECTION_ERRORLIST>"))
                {
                    this.SaveStatusFile("Set collections are created successfully", "");
                    return null;
                }
                else
                    return strMessageADDBldr.ToString();
            }
            catch (Exception Ex)
            {
                strReturn = ALSolutionCommon.PrepareErrorXML("Exception Message :" + Ex.Message + " Exception  Stack  Trace :" + Ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", strReturn, ErrorType.STD, null, null);
                // As in the other child builders, the error is logged and the plain exception
                // message is returned, not an ERRORLIST wrapper.
                return Ex.Message;
            }
        }
        #endregion
    }
}
