/*
 * Imports sets, set elements and graphic elements described by an XML navigator. For each source
 * node it builds a small XML request and passes it to the set, set element and artwork producer
 * services. It then catalogues each graphic element's option files from a folder on disk into
 * digital assets. Each method seeds an empty error-list element, inserts failures before its
 * closing tag, and returns null while that list stays empty; otherwise it returns the list, or the
 * bare exception message after logging. CreateGraphicElements and CatlogGraphicElementDamItem add
 * source-to-new ID entries to the shared ImportFormatIDs, and CreateSetElements and the
 * linked-option update look them up, so those lookups need the creating step to have run first.
 */
using System;
using System.Web;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Data;
using Welbeza;
using System.Collections.Generic;
using System.Xml.XPath;
using Welbeza.WebServices.ALArtworkProducerWS;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// This is a FormatFacade class.
    /// </summary>
    public partial class FormatFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        /// <summary>
        /// For each SETCOLLECTION_SET/SET under SetNav, copies SETNAME, SETDESCRIPTION and SETORDER
        /// into a fresh SET request and creates it under SetCollectionID. It reads the new SETID
        /// back and then creates that set's elements through CreateSetElements. It returns null
        /// when nothing failed, an error-list XML when something did, or the exception message.
        /// </summary>
        private string CreateSets(XPathNavigator SetNav, string SetCollectionID)
        {
            StringBuilder XMLString = null;
            string InputXML = null;
            string OutputXML = null;
            StringBuilder Errors = null;
            XPathNodeIterator Setiterator = null;
            string SetID = null;
            SetFacade setfacadeobj = null;
            try
            {
                XMLString = new StringBuilder();
                Errors = new StringBuilder();
                setfacadeobj = new SetFacade(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                // The list starts as an empty element so that failures can be inserted just before
                // its closing tag, and the final comparison against this same seed string can
                // detect a run with no errors.
                Errors.AppendFormat("<SET_ERRORLIST></SET_ERRORLIST>");
                Setiterator = SetNav.Select("SETCOLLECTION_SET/SET");
                SaveStatusFile("Creating Sets", "");
                while (Setiterator.MoveNext())
                {
                    OutputXML = null;
                    InputXML = null;
                    // One builder is reused for every set, so it is emptied first; otherwise the
                    // previous set's tags would be sent again with this one.
                    XMLString.Remove(0, XMLString.Length);
                    XMLString.AppendFormat("<SET>");
                    // Each of the three child tags is optional; a missing one is left out of the
                    // request rather than sent empty.
                    if (Setiterator.Current.SelectSingleNode("SETNAME") != null)
                    {
                        XMLString.Append(Setiterator.Current.SelectSingleNode("SETNAME").OuterXml);
                    }
                    if (Setiterator.Current.SelectSingleNode("SETDESCRIPTION") != null)
                    {
                        XMLString.Append(Setiterator.Current.SelectSingleNode("SETDESCRIPTION").OuterXml);
                    }
                    if (Setiterator.Current.SelectSingleNode("SETORDER") != null)
                    {
                        XMLString.AppendFormat(Setiterator.Current.SelectSingleNode("SETORDER").OuterXml);
                    }
                    XMLString.AppendFormat("</SET>");
                    InputXML = XMLString.ToString();
                    // InputXML goes by ref: a null return means the set was created, and InputXML
                    // then carries the stored set, from which SETID is read below.
                    OutputXML = setfacadeobj.CreateSet(SetCollectionID, "SETCOLLECTION_SET", ref InputXML);
                    if (OutputXML != null)
                    {
                        // Each failure is inserted before the closing tag, so failures keep their
                        // order; for example, one failure "<ERROR>x</ERROR>" turns the list into
                        // "<SET_ERRORLIST><ERROR>x</ERROR></SET_ERRORLIST>".
                        Errors.Insert(Errors.ToString().IndexOf("</SET_ERRORLIST>"), OutputXML);
                    }
                    else
                    {
                        // The new set's ID is needed as the parent relation of its elements;
                        // without it the elements of this set are skipped and an error carrying
                        // the returned XML is recorded instead.
                        SetID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<SETID>", "</SETID>");
                        if (SetID != null)
                        {
                            // The current SET node is passed on so the element method can read its
                            // SET_SETELEMENT children; any error list it returns is nested inside
                            // this set list.
                            OutputXML = CreateSetElements(Setiterator.Current, SetID);
                            if (OutputXML != null)
                            {
                                Errors.Insert(Errors.ToString().IndexOf("</SET_ERRORLIST>"), OutputXML);
                            }
                        }
                        else
                        {
                            Errors.Insert(Errors.ToString().IndexOf("</SET_ERRORLIST>"), ALSolutionCommon.PrepareErrorXML("Invalid Set ID" + InputXML));
                        }
                    }
                }
                // Callers treat null as success, so the status file only gets the success message
                // when no failure was inserted.
                if (Errors.ToString().Equals("<SET_ERRORLIST></SET_ERRORLIST>"))
                {
                    SaveStatusFile("Sets created successfully", "");
                    return null;
                }
                return Errors.ToString();
            }
            catch (Exception ex)
            {
                // On an exception, the details and stack trace are logged, but only the plain
                // message is returned: text rather than XML, and not null, so the caller still
                // sees a failure. Sets created before the exception remain created.
                OutputXML = ALSolutionCommon.PrepareErrorXML("Exception Message :" + ex.Message + " Exception  Stack  Trace :" + ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", OutputXML, ErrorType.Error, null, null);
                return ex.Message;
            }
        }
        /// <summary>
        /// This function creates set elements
        /// </summary>
        /// <param name="SetElementNav"> which contains set element value</param>
        /// <param name="SetID">which contains set id</param>
        /// <returns>OutputXML</returns>
        private string CreateSetElements(XPathNavigator SetElementNav, string SetID)
        {
            // For each SET_SETELEMENT/SETELEMENT under the given set node, builds a SETELEMENT
            // request with its scalar fields, its relations to text elements, text element
            // options, digital assets and graphic elements, and the parent set. Each request is
            // created through the set element facade, and failures are gathered in the same
            // error-list style as CreateSets.
            StringBuilder XMLString = null;
            string InputXML = null;
            string OutputXML = null;
            StringBuilder Errors = null;
            XPathNodeIterator SetElementiterator = null;
            XPathNodeIterator linkedoptionsiterator = null;
            SetElementFacade setelementfacadeobj = null;
            XPathNavigator HideElement = null;
            try
            {
                XMLString = new StringBuilder();
                Errors = new StringBuilder();
                setelementfacadeobj = new SetElementFacade(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                // Same error-list pattern as in CreateSets: failures are inserted before the
                // closing tag, and the untouched seed string means success.
                Errors.AppendFormat("<SETELEMENT_ERRORLIST></SETELEMENT_ERRORLIST>");
                SetElementiterator = SetElementNav.Select("SET_SETELEMENT/SETELEMENT");
                SaveStatusFile("Creating Set Elements", "");
                while (SetElementiterator.MoveNext())
                {
                    OutputXML = null;
                    InputXML = null;
                    // The builder is shared across elements and cleared at the start of each one
                    // so that no tags carry over.
                    XMLString.Remove(0, XMLString.Length);
                    XMLString.AppendFormat("<SETELEMENT>");
                    if (SetElementiterator.Current.SelectSingleNode("SETELEMENTNAME") != null)
                    {
                        XMLString.Append(SetElementiterator.Current.SelectSingleNode("SETELEMENTNAME").OuterXml);
                    }
                    if (SetElementiterator.Current.SelectSingleNode("SETELEMENTDESCRIPTION") != null)
                    {
                        XMLString.Append(SetElementiterator.Current.SelectSingleNode("SETELEMENTDESCRIPTION").OuterXml);
                    }
                    if (SetElementiterator.Current.SelectSingleNode("SETELEMENTORDER") != null)
                    {
                        XMLString.AppendFormat(SetElementiterator.Current.SelectSingleNode("SETELEMENTORDER").OuterXml);
                    }
                    if (SetElementiterator.Current.SelectSingleNode("SETELEMENTTYPE") != null)
                    {
                        XMLString.AppendFormat(SetElementiterator.Current.SelectSingleNode("SETELEMENTTYPE").OuterXml);
                    }
                    // A missing or empty ISHIDDEN is sent as 0, so every created element carries
                    // an explicit flag; for example, <ISHIDDEN/> has Value "" and becomes
                    // <ISHIDDEN>0</ISHIDDEN>.
                    HideElement = SetElementiterator.Current.SelectSingleNode("ISHIDDEN");
                    if (HideElement != null && HideElement.Value != "")
                    {
                        XMLString.AppendFormat(HideElement.OuterXml);
                    }
                    else
                    {
                        XMLString.AppendFormat("<ISHIDDEN>0</ISHIDDEN>");
                    }
                    // HideElement is reused for ISMULTISELECT with the same rule: the source tag
                    // is copied when it has a value, otherwise 0 is sent.
                    HideElement = SetElementiterator.Current.SelectSingleNode("ISMULTISELECT");
                    if (HideElement != null && HideElement.Value != "")
                    {
                        XMLString.AppendFormat(HideElement.OuterXml);
                    }
                    else
                    {
                        XMLString.AppendFormat("<ISMULTISELECT>0</ISMULTISELECT>");
                    }
                    if (SetElementiterator.Current.SelectSingleNode("WIDTH") != null)
                    {
                        XMLString.AppendFormat(SetElementiterator.Current.SelectSingleNode("WIDTH").OuterXml);
                    }
                    if (SetElementiterator.Current.SelectSingleNode("MINOPTIONS") != null)
                    {
                        XMLString.AppendFormat(SetElementiterator.Current.SelectSingleNode("MINOPTIONS").OuterXml);
                    }
                    if (SetElementiterator.Current.SelectSingleNode("MAXOPTIONS") != null)
                    {
                        XMLString.AppendFormat(SetElementiterator.Current.SelectSingleNode("MAXOPTIONS").OuterXml);
                    }

                    // for Option Text Value 
                    linkedoptionsiterator = SetElementiterator.Current.Select("SETELEMENT_TEXTELEMENT/TEXTELEMENT");
                    // Each linked TEXTELEMENTID from the source is translated through
                    // ImportFormatIDs, and the relation is written with the new ID; this needs a
                    // matching entry to have been added earlier in the import.
                    while (linkedoptionsiterator.MoveNext())
                    {
                        XMLString.AppendFormat("<SETELEMENT_TEXTELEMENT TYPE='RELATION'>{0}</SETELEMENT_TEXTELEMENT>", ImportFormatIDs[linkedoptionsiterator.Current.SelectSingleNode("TEXTELEMENTID").Value]);
                    }
                    linkedoptionsiterator = null;
                    // for Option TextOption Value
                    linkedoptionsiterator = SetElementiterator.Current.Select("SETELEMENT_TEXTELEMENTOPTION/TEXTELEMENTOPTION");
                    // Text element options are translated the same way through ImportFormatIDs,
                    // using TEXTELEMENTOPTIONID as the key.
                    while (linkedoptionsiterator.MoveNext())
                    {
                        XMLString.AppendFormat("<SETELEMENT_TEXTELEMENTOPTION TYPE='RELATION'>{0}</SETELEMENT_TEXTELEMENTOPTION>", ImportFormatIDs[linkedoptionsiterator.Current.SelectSingleNode("TEXTELEMENTOPTIONID").Value]);
                    }
                    linkedoptionsiterator = null;
                    // for Option  DigitalAsset Value                    
                    linkedoptionsiterator = SetElementiterator.Current.Select("SETELEMENT_DIGITALASSET/DIGITALASSET");
                    // Unlike the other links, the DIGITALASSETID child is optional here: a
                    // DIGITALASSET without it adds no relation. The mapping it uses is added when
                    // CatlogGraphicElementDamItem creates the assets.
                    while (linkedoptionsiterator.MoveNext())
                    {
                        XPathNavigator node = linkedoptionsiterator.Current.SelectSingleNode("DIGITALASSETID");
                        String lDigitalAssetId = null;
                        if (node != null)
                        {
                            lDigitalAssetId = node.Value;
                        }                        
                        if (lDigitalAssetId != null)
                        {
                            XMLString.AppendFormat("<SETELEMENT_DIGITALASSET TYPE='RELATION'>{0}</SETELEMENT_DIGITALASSET>", ImportFormatIDs[lDigitalAssetId]);
                        }                        
                    }
                    linkedoptionsiterator = null;
                    // for Option GraphicElement Value
                    linkedoptionsiterator = SetElementiterator.Current.Select("SETELEMENT_GRAPHICELEMENT/GRAPHICELEMENT");
                    // Graphic element IDs are mapped by CreateGraphicElements, so graphic elements
                    // need to be imported before set elements for this lookup to find their new
                    // IDs.
                    while (linkedoptionsiterator.MoveNext())
                    {
                        XMLString.AppendFormat("<SETELEMENT_GRAPHICELEMENT TYPE='RELATION'>{0}</SETELEMENT_GRAPHICELEMENT>", ImportFormatIDs[linkedoptionsiterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value]);
                    }
                    linkedoptionsiterator = null;
                    // Links the element to the parent set created in CreateSets, using the ID it
                    // read back.
                    XMLString.AppendFormat("<SET_SETELEMENT TYPE='RELATION'>{0}</SET_SETELEMENT>", SetID);
                    XMLString.AppendFormat("</SETELEMENT>");
                    InputXML = XMLString.ToString();
                    // A null return means success; no ID is read back here because no later step
                    // in this file needs it.
                    OutputXML = setelementfacadeobj.CreateSetElement(ref InputXML);
                    if (OutputXML != null)
                    {
                        Errors.Insert(Errors.ToString().IndexOf("</SETELEMENT_ERRORLIST>"), OutputXML);
                    }
                }
                if (Errors.ToString().Equals("<SETELEMENT_ERRORLIST></SETELEMENT_ERRORLIST>"))
                {
                    SaveStatusFile("Set Elements Created Successfully", "");
                    return null;
                }
                return Errors.ToString();
            }
            catch (Exception ex)
            {
                // Same exception handling as CreateSets: the error is logged and the plain message
                // is returned, and elements created earlier stay.
                OutputXML = ALSolutionCommon.PrepareErrorXML("Exception Message :" + ex.Message + " Exception  Stack  Trace :" + ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", OutputXML, ErrorType.Error, null, null);
                return ex.Message;
            }
        }
        /// <summary>	
        /// This function creates graphic Elements	
        /// </summary>	
        /// <param name=" GraphicElementNav">graphic Element Nav</param>		
        /// <param name="Path">path</param>		
        /// <param name="ElementGroupID">element Group ID</param>		
        /// <returns>of type System.String</returns>	
        private string CreateGraphicElements(XPathNavigator GraphicElementNav, string Path, string ElementGroupID, string FormatID)
        {
            // For each ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT, builds a GRAPHICELEMENT request
            // from optional fields, defaulted flags, saved files, a creation time and the group
            // and format relations, then creates it through the artwork producer service. After a
            // successful create it maps the source ID to the new one and catalogues the element's
            // option files into DAM. When linked options are present, it then sends a separate
            // update for them.
            XPathNodeIterator GraphicElementiterator;
            XPathNodeIterator LinkedOptionIterator = null;
            StringBuilder XMLString = null;
            string InputXML = null;
            string OutputXML = null;
            StringBuilder Errors = null;
            string GraphicTagName = null;
            string GraphicElementID = null;
            string ExternalIDVal = null;
            StringBuilder LinkedOptionValues = null;
            string InputValues = null;
            // Holds each linked option's new ID after conversion; used only in the linked-option
            // update.
            UInt64 LinkedOption = 0;

            try
            {
                XMLString = new StringBuilder();
                Errors = new StringBuilder();
                Errors.AppendFormat("<GRAPHICELEMENT_ERRORLIST></GRAPHICELEMENT_ERRORLIST>");
                GraphicElementiterator = GraphicElementNav.Select("ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT");
                SaveStatusFile("Creating Graphic Elements", "");
                while (GraphicElementiterator.MoveNext())
                {
                    // The per-element values are cleared here so that an element lacking a tag
                    // cannot inherit the previous element's value.
                    XMLString.Remove(0, XMLString.Length);
                    InputXML = null;
                    GraphicTagName = null;
                    ExternalIDVal = null;
                    XMLString.AppendFormat("<GRAPHICELEMENT>");
                    // The incoming ID is kept aside rather than sent, because the service assigns
                    // a new ID and this one only serves as the key for mapping.
                    if (GraphicElementiterator.Current.SelectSingleNode("GRAPHICELEMENTID") != null)
                    {
                        // Retrieving the Graphic Element Id from component Xml for mappinf options
                        ExternalIDVal = GraphicElementiterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("GRAPHICTAGNAME") != null)
                    {
                        XMLString.Append(GraphicElementiterator.Current.SelectSingleNode("GRAPHICTAGNAME").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("GRAPHICELEMENTNAME") != null)
                    {
                        XMLString.Append(GraphicElementiterator.Current.SelectSingleNode("GRAPHICELEMENTNAME").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("DESCRIPTION  ") != null)
                    {
                        XMLString.Append(GraphicElementiterator.Current.SelectSingleNode("DESCRIPTION").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("BELONGSTOSET  ") != null)
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("BELONGSTOSET").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("THUMBNAILACTUALWIDTH") != null)
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("THUMBNAILACTUALWIDTH").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("THUMBNAILACTUALHEIGHT") != null)
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("THUMBNAILACTUALHEIGHT").OuterXml);
                    }
                    // ALLOWEXTERNALFILEUPLOAD, ISHIDDEN and ALLOWASSETSELECTION default to 0 when
                    // missing or empty; the other optional tags are simply left out when missing.
                    if (GraphicElementiterator.Current.SelectSingleNode("ALLOWEXTERNALFILEUPLOAD") != null && GraphicElementiterator.Current.SelectSingleNode("ALLOWEXTERNALFILEUPLOAD").Value != "")
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("ALLOWEXTERNALFILEUPLOAD").OuterXml);
                    }
                    else
                    {
                        XMLString.AppendFormat("<ALLOWEXTERNALFILEUPLOAD>0</ALLOWEXTERNALFILEUPLOAD>");
                    }

                    if (GraphicElementiterator.Current.SelectSingleNode("ISHIDDEN") != null && GraphicElementiterator.Current.SelectSingleNode("ISHIDDEN").Value != "")
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("ISHIDDEN").OuterXml);
                    }
                    else
                    {

                        XMLString.AppendFormat("<ISHIDDEN>0</ISHIDDEN>");
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("ELEMENTDISPLAYORDER") != null)
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("ELEMENTDISPLAYORDER").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("ISTAXONOMYSEARCHPRESENT") != null)
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("ISTAXONOMYSEARCHPRESENT").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("ALLOWIMAGEEDITING") != null)
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("ALLOWIMAGEEDITING").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("TAGCONFIGURATIONXML") != null)
                    {
                        XMLString.Append(GraphicElementiterator.Current.SelectSingleNode("TAGCONFIGURATIONXML").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("AUTOPOPULATE") != null)
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("AUTOPOPULATE").OuterXml);
                    }
                    if (GraphicElementiterator.Current.SelectSingleNode("ALLOWASSETSELECTION") != null && GraphicElementiterator.Current.SelectSingleNode("ALLOWASSETSELECTION").Value != "")
                    {
                        XMLString.AppendFormat(GraphicElementiterator.Current.SelectSingleNode("ALLOWASSETSELECTION").OuterXml);
                    }
                    else
                    {
                        XMLString.AppendFormat("<ALLOWASSETSELECTION>0</ALLOWASSETSELECTION>");
                    }
                    // SaveFiles reports a failure through its return value and delivers the XML
                    // fragment through XMLInput. A failure is recorded, but the element is still
                    // created, without the file fragment.
                    if (GraphicElementiterator.Current.SelectSingleNode("FILESYSTEM") != null)
                    {
                        string XMLInput = null;
                        InputXML = SaveFiles(GraphicElementiterator.Current, out XMLInput);
                        if (InputXML == null && XMLInput != null)
                        {
                            XMLString.Append(XMLInput);
                        }
                        else if (InputXML != null)
                        {
                            Errors.Insert(Errors.ToString().IndexOf("</GRAPHICELEMENT_ERRORLIST>"), InputXML);
                        }
                        // InputXML is cleared so that the file error text cannot be mistaken for
                        // the request built next.
                        InputXML = null;
                    }
                    // The creation time is split into separate tags from the local clock, with
                    // plain integer formatting, so for example the fifth of a month is written as
                    // <DAY>5</DAY> with no padding.
                    XMLString.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour,System.DateTime.Now.Minute,System.DateTime.Now.Second);
                    XMLString.AppendFormat("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>{0}</ELEMENTGROUP_GRAPHICELEMENT>", ElementGroupID);
                    XMLString.AppendFormat("<FORMAT_GRAPHICELEMENT TYPE='RELATION'>{0}</FORMAT_GRAPHICELEMENT>", FormatID);
                    XMLString.AppendFormat("</GRAPHICELEMENT>");
                    InputXML = XMLString.ToString();
                    // InputXML goes by ref; a null return means success, and InputXML then holds
                    // the stored element, whose GRAPHICTAGNAME and GRAPHICELEMENTID are read next.
                    OutputXML = ArtworkProducerWSobj.CreateGraphicElement(ref InputXML);
                    if (OutputXML != null)
                    {
                        Errors.Insert(Errors.ToString().IndexOf("</GRAPHICELEMENT_ERRORLIST>"), OutputXML);
                    }
                    else
                    {
                        GraphicTagName = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<GRAPHICTAGNAME>", "</GRAPHICTAGNAME>");
                        GraphicElementID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");
                        // The mapping is added only when both IDs are known; set elements and
                        // linked options look up graphic element IDs through this entry.
                        if (!string.IsNullOrEmpty(GraphicElementID) && !string.IsNullOrEmpty(ExternalIDVal))
                            ImportFormatIDs.Add(ExternalIDVal, GraphicElementID);
                        // Cataloguing uses the stored tag name and the new ID, which together
                        // identify the DAM section. It also adds the digital asset mappings that
                        // the linked-option lookup below depends on, so it has to run first.
                        OutputXML = CatlogGraphicElementDamItem(GraphicTagName, Path, GraphicElementID);
                        if (OutputXML != null)
                        {
                            Errors.Insert(Errors.ToString().IndexOf("</GRAPHICELEMENT_ERRORLIST>"), OutputXML);
                        }
                    }
                    // Linked options are set by a separate update only after creation and
                    // cataloguing succeeded. Each linked option must parse as a UInt64 or the
                    // whole method ends in the catch. The input IDs are mapped through
                    // ImportFormatIDs to the newly created IDs before being written.
                    if (OutputXML == null && GraphicElementiterator.Current.Select("GRAPHICELEMENT_LINKEDOPTIONS/DIGITALASSET/DIGITALASSETID").Count != 0)
                    {
                        LinkedOptionIterator = GraphicElementiterator.Current.Select("GRAPHICELEMENT_LINKEDOPTIONS/DIGITALASSET/DIGITALASSETID");
                        // InputXML still holds the create response, so the new ID is read from it
                        // again for the update.
                        GraphicElementID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");
                        LinkedOptionValues = new StringBuilder();
                        // The update request carries only the element ID, marked MODIFIED, plus
                        // one relation per linked option; for example, source IDs A and B mapped
                        // to 101 and 102 produce two GRAPHICELEMENT_LINKEDOPTIONS tags, 101 and
                        // 102.
                        LinkedOptionValues.AppendFormat("<GRAPHICELEMENT MODIFIED=\"TRUE\"><GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>", GraphicElementID);
                        while (LinkedOptionIterator.MoveNext())
                        {
                            // The text inside each DIGITALASSETID node is the lookup key, and the
                            // mapped value is converted to UInt64 before it is written.
                            LinkedOption = Convert.ToUInt64(ImportFormatIDs[LinkedOptionIterator.Current.InnerXml.ToString()]);
                            LinkedOptionValues.AppendFormat("<GRAPHICELEMENT_LINKEDOPTIONS TYPE=\"RELATION\">{0}</GRAPHICELEMENT_LINKEDOPTIONS>", LinkedOption);
                        }
                        LinkedOptionValues.Append("</GRAPHICELEMENT>");
                        InputValues= LinkedOptionValues.ToString();
                        OutputXML = ArtworkProducerWSobj.UpdateGraphicElement(ref InputValues);
                    }
                    
                }
                // Same error-list pattern: failures from SaveFiles, creation and cataloguing all
                // count, and an unchanged list returns null.
                if (Errors.ToString().Equals("<GRAPHICELEMENT_ERRORLIST></GRAPHICELEMENT_ERRORLIST>"))
                {
                    SaveStatusFile("Graphic Elements created successfully", "");
                    return null;
                }
                return Errors.ToString();
            }
            catch (Exception ex)
            {
                // Logged and reported as in the other methods; elements created or updated before
                // the exception stay.
                OutputXML = ALSolutionCommon.PrepareErrorXML("Exception Message :" + ex.Message + " Exception  Stack  Trace :" + ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", OutputXML, ErrorType.Error, null, null);
                return ex.Message;
            }
        }
        /// <summary>	
        /// This function creates Asset & Rendition for available options under catalog	
        /// </summary>	
        /// <param name="GraphicElementTagName">GraphicElement TagName</param>		
        /// <param name="Path">path</param>		
        /// <param name="GraphciElementID">graphic Element ID</param>		
        /// <returns>of type System.String</returns>	
        private string CatlogGraphicElementDamItem(string GraphicElementTagName, string Path, string GraphciElementID)
        {
            // Finds the DAM section whose name is the tag name, with backslashes turned into
            // underscores, followed by "_" and the new element ID. If the folder Path\tag exists,
            // it walks the folder's sorted files, grouping consecutive files that share the base
            // name before the first dot. For each group it creates one digital asset with one
            // rendition per file, and maps the source asset ID from AssetDetails.xml to the new
            // asset ID.
            StringBuilder XMLString = null;
            string OptionFolderPath = null;
            string NewDigitalAssetID = null;
            string SectionID = null;
            int fileIndex;
            bool isStringInsert = false;
            string DigitalAssetID = null;
            string[] AssetRenditionList;
            StringBuilder RenditionXML;
            DAMFacade.AssetWidget DamAssetObj = null;
            string result = null;
            string OutputXML = null;
            StringBuilder Errors = null;
            string DigitlAssetName = null;
            XPathDocument XPathDoc;
            string strFileName;
            string inxml;
            string FileName = null;
            CommonFacade.SearchConfiguration Searchobj = null;
            try
            {
                OutputXML = null;
                DamAssetObj = new DAMFacade.AssetWidget(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                Searchobj = new CommonFacade.SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                XMLString = new StringBuilder();
                Errors = new StringBuilder();
                Errors.AppendFormat("<GEDAMITEM_ERRORLIST></GEDAMITEM_ERRORLIST>");
                // The search looks for a SECTION entity whose NAME equals the built name,
                // case-insensitively and without an authorisation check; for example, tag
                // "Logo\Main" with element ID 42 searches for "Logo_Main_42".
                XMLString.Append(@"<INPUTXML>
	                                    <SESSIONINFO SessionID='" + base.SessionID + @"' UserID='" + base.UserID + @"' TenantName='" + base.TenantName + @"' Language='" + base.CurrentLanguage + @"'/>
	                                    <SEARCHCOLLECTION>
                                        <SEARCH>
			                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
			                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <FILTERLIST>
				                                        <FILTER>
					                                        <FIELDNAME>NAME</FIELDNAME>
					                                        <OPERATOR>EQUALTO</OPERATOR>
					                                        <FIELDVALUE>"+ GraphicElementTagName.Replace('\\','_')+@"_"+GraphciElementID + @"</FIELDVALUE>
					                                        <NAVIGATIONPATH>SECTION</NAVIGATIONPATH>
					                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                        </FILTER>
			                                     </FILTERLIST>
                                              </SEARCH></SEARCHCOLLECTION></INPUTXML>");
                
                // DoSearch reports failures through its return value and writes the results into
                // OutputXML by ref.
                result = Searchobj.DoSearch(XMLString.ToString(), ref OutputXML);
                XMLString.Remove(0, XMLString.Length);
                // A search failure is recorded but does not stop the method; the SECTIONID read
                // from OutputXML then decides whether cataloguing goes on.
                if (result != null)
                {
                    Errors.Insert(Errors.ToString().IndexOf("</GEDAMITEM_ERRORLIST>"), result);
                }
                // The first SECTIONID in the results is used; without one, nothing is catalogued,
                // and only any search error decides the return.
                SectionID = Welbeza.ALCommon.GetInnerValue(ref OutputXML, "<SECTIONID>", "</SECTIONID>");
                
                if (!string.IsNullOrEmpty(SectionID))
                {
                    // The folder name is built from the decoded tag with the file-system
                    // replacement applied, which is a different treatment from the
                    // backslash-to-underscore rule used for the section name.
                    GraphicElementTagName = Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(GraphicElementTagName);
                    GraphicElementTagName = ReplaceSpecialChars_InvalidOnFileSystem(GraphicElementTagName);
                    OptionFolderPath = Path + @"\" + GraphicElementTagName;
                    RenditionXML = new StringBuilder();
                    // A missing folder means the element has no options to catalogue; this is not
                    // recorded as an error.
                    if (Directory.Exists(OptionFolderPath))
                    {
                        // When the folder exists, it is expected to contain AssetDetails.xml,
                        // which describes the source assets and renditions for the files beside
                        // it.
                        XPathDoc = new XPathDocument(OptionFolderPath + @"\AssetDetails.xml");
                        AssetRenditionList = Directory.GetFiles(OptionFolderPath);
                        // Sorting places files with the same base name next to each other, which
                        // the grouping below relies on, because it only compares each file with
                        // the current group's name.
                        Array.Sort(AssetRenditionList);
                        fileIndex = 0;
                        SaveStatusFile("Catloging Graphic Element options into Dam", "");
                        isStringInsert = false;
                        DigitalAssetID = null;
                        while (fileIndex < AssetRenditionList.Length)
                        {
                            // Keeps the file name after the last backslash of the full path, then
                            // strips that backslash.
                            strFileName = AssetRenditionList[fileIndex].ToString().Substring(AssetRenditionList[fileIndex].ToString().LastIndexOf(@"\"));
                            strFileName = strFileName.Replace(@"\", "");
                            // to Irgnore AssetDetails File While Creating AssetRendition
                            if (strFileName == "AssetDetails.xml")
                            {
                                fileIndex = fileIndex + 1;
                                // AssetDetails.xml is skipped as a rendition. If it is the last
                                // entry and a group is still open (isStringInsert true), control
                                // falls through to the creation block below so that the open group
                                // is not lost.
                                if (fileIndex < AssetRenditionList.Length || isStringInsert == false)
                                    continue;
                            }
                            else
                            {
                                isStringInsert = true;
                                DigitlAssetName = null;
                                // The base name is the part before the first dot, so "front.jpg"
                                // and "front.png" belong to the same group "front"; every
                                // rendition file name is expected to contain a dot.
                                DigitlAssetName = strFileName.Substring(0, strFileName.IndexOf("."));
                                // FileName holds the base name of the group being collected; the
                                // first file after a flush starts a new group.
                                if (FileName == null)
                                    FileName = DigitlAssetName;
                                // When the base name differs, fileIndex is not advanced: control
                                // falls through to create the previous group's asset, and the next
                                // pass revisits this file to start a new group.
                                if (DigitlAssetName.Equals(FileName))
                                {
                                    // The file's rendition entry is looked up in AssetDetails.xml
                                    // by FILENAME first, then by NAME. The owning asset's
                                    // DIGITALASSETID becomes the source ID to map, so each file is
                                    // expected to be described there under one of the two.
                                    XPathNavigator Navigator = XPathDoc.CreateNavigator().SelectSingleNode("/SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION [FILENAME/text()=\"" + strFileName + "\"]");
                                    if (Navigator == null)
                                    {
                                        Navigator = XPathDoc.CreateNavigator().SelectSingleNode("/SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION [NAME/text()=\"" + strFileName + "\"]");
                                        DigitalAssetID = XPathDoc.CreateNavigator().SelectSingleNode("/SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET [DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION/NAME/text()=\"" + strFileName + "\"]/DIGITALASSETID").Value;
                                    }
                                    else
                                    {
                                        DigitalAssetID = XPathDoc.CreateNavigator().SelectSingleNode("/SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET [DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION/FILENAME/text()=\"" + strFileName + "\"]/DIGITALASSETID").Value;
                                    }
                                    // Adds this file's rendition to the renditions collected for
                                    // the current asset.
                                    RenditionXML.Append(GetAssetRenditionXML(strFileName, OptionFolderPath, Navigator));

                                    fileIndex = fileIndex + 1;
                                    // While files remain, collecting continues; on the last file,
                                    // control falls through so that the final group is created.
                                    if (fileIndex < AssetRenditionList.Length)
                                        continue;
                                }
                            }
                            // for adding last string which will be common for all digital asset 
                            isStringInsert = false;
                            // The finished group's base name becomes the asset name, and FileName
                            // is cleared so that the next file opens a new group.
                            DigitlAssetName = FileName;
                            FileName = null;
                            OutputXML = null;
                            // The name is encoded before it is placed into NAME and DESCRIPTION,
                            // because it comes straight from a file name.
                            Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref DigitlAssetName);
                            XMLString = new StringBuilder();
                            XMLString.Append("<DIGITALASSET>");
                            XMLString.AppendFormat("<NAME>{0}</NAME>", DigitlAssetName);
                            XMLString.AppendFormat("<DESCRIPTION>Asset Created For {0}</DESCRIPTION>", DigitlAssetName);
                            // The request gives the new asset version 1 with all collected
                            // renditions, marks it not deleted, and makes the found section its
                            // parent relation.
                            XMLString.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", System.DateTime.Now.Day.ToString(), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), System.DateTime.Now.Hour.ToString(), System.DateTime.Now.Minute.ToString(), System.DateTime.Now.Second.ToString());
                            XMLString.Append("<MARKEDASDELETED>0</MARKEDASDELETED>");
                            XMLString.Append("<DIGITALASSET_CONTENTREVISION  TYPE='RELATION'>");
                            XMLString.Append("<CONTENTREVISION>");
                            XMLString.Append("<VERSIONNUMBER>1</VERSIONNUMBER>");
                            XMLString.Append("<CONTENTREVISION_RENDITION TYPE='RELATION'>");
                            XMLString.Append(RenditionXML);
                            XMLString.Append(@"</CONTENTREVISION_RENDITION>");
                            XMLString.Append(@"</CONTENTREVISION>");
                            XMLString.Append(@"</DIGITALASSET_CONTENTREVISION>");
                            XMLString.AppendFormat("<SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>{0}</SECTION_DIGITALASSET>", SectionID);
                            XMLString.Append(@"</DIGITALASSET>");
                            inxml = XMLString.ToString();
                            // inxml goes by ref: a null result means the asset was created, and
                            // inxml then carries its new DIGITALASSETID.
                            result = DamAssetObj.CreateDigitalAsset(false, ref inxml);
                            // The renditions are cleared whether or not creation succeeded, so
                            // that the next group starts empty.
                            RenditionXML.Remove(0, RenditionXML.Length);
                            if (result == null)
                            {
                                NewDigitalAssetID = Welbeza.ALCommon.GetInnerValue(ref inxml, "<DIGITALASSETID>", "</DIGITALASSETID>");
                                // Maps the source asset ID to the new one; the digital asset
                                // relations of set elements and the graphic element linked options
                                // are translated through this entry.
                                if (!string.IsNullOrEmpty(NewDigitalAssetID) && !string.IsNullOrEmpty(DigitalAssetID))
                                    ImportFormatIDs.Add(DigitalAssetID, NewDigitalAssetID);

                            }
                            else
                            {
                                Errors.Insert(Errors.ToString().IndexOf("</GEDAMITEM_ERRORLIST>"), result);
                            }
                            // Per-group values are reset so that the next group cannot reuse this
                            // group's source ID or name.
                            DigitalAssetID = null;
                            inxml = null;
                            DigitlAssetName = null;
                        }
                    }
                }
                // Search errors and asset creation errors share this list; an unchanged list
                // returns null.
                if (Errors.ToString().Equals("<GEDAMITEM_ERRORLIST></GEDAMITEM_ERRORLIST>"))
                {
                    SaveStatusFile("Graphic Element Options are catloged into Dam Successfully ", "");
                    return null;
                }
                return Errors.ToString();
            }
            catch (Exception ex)
            {
                // Logged and reported as elsewhere; assets created before the exception stay in
                // DAM.
                OutputXML = ALSolutionCommon.PrepareErrorXML("Exception Message :" + ex.Message + " Exception  Stack  Trace :" + ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", OutputXML, ErrorType.Error, null, null);
                return ex.Message;
            }
        }
    }
}
