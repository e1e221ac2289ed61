/*
 * Creates, copies, deletes, reorders and tracks generation for books, their spreads and their
 * artworks by sending XML to an object-model interface. Most methods build a SEARCH document, read
 * a hierarchy with GetHierarchialData, reshape the result with XPath or XmlDocument, and send
 * ENTITY or AUTHORIZATION operations through an OperationQueue to Execute. They return null on
 * success and error collection XML otherwise. CopyBook calls CopySpreadanditsDecendants, which
 * calls CopyArtworkanditsDecendants; each level strips facet primary keys with
 * RemovePrimaryKeyNodes, merges child relations by old IDs, and only then assigns new IDs from
 * UniqueID, so that a single CREATEDATA builds the whole copy. GenerateBook stamps media jobs per
 * artwork, and CalculateBookGenerationProgress and VerifyBookPreviewGenerationProgress roll the
 * artwork statuses up to the book. The fields OMIObj, OMQueueObj, OperObj and objErrorCommon are
 * shared by the methods, which reassign them as they go.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.Specialized;
using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// Engine for book-level work. The five constructor values go to ALBaseEngine and are read back
    /// as SessionID, UserID, Language, TenantName and SolutionName. Every OMInterface,
    /// ArtworkProducerCommon, ArtworkEngine and cache helper that the methods create is scoped by
    /// these values, so one instance serves one user, tenant and language.
    /// </summary>
    public class Book : ALBaseEngine
    {
        /// <summary>
        /// Shared queue field. CopyBook and VerifyBookPreviewGenerationProgress assign a new queue
        /// before adding to it, so operations do not carry over from an earlier call. The other
        /// methods build their queues in locals.
        /// </summary>
        OperationQueue OMQueueObj = null;
        /// <summary>
        /// Operation field that CopyBook reuses. It first holds the CREATEDATA operation, and
        /// IncrementGenerationCount then replaces it through its out parameter with the operation
        /// to queue. Each value is added to the queue before the field is overwritten.
        /// </summary>
        Operation OperObj = null;
        /// <summary>
        /// Object-model interface field. CopyBook, the two copy helpers, ReorderSpreads,
        /// ResetSpreadsAndArtworks and VerifyBookPreviewGenerationProgress each replace it. During
        /// CopyBook the helpers replace it, so the final Execute runs on the instance the last
        /// helper created, which was built with the same user, language and tenant.
        /// </summary>
        OMInterface OMIObj = null;
        /// <summary>
        /// Error collector created once in the constructor. DeleteBooks, DeleteBooksPermanently,
        /// UpdateBook, DeleteSpreads, DeleteSpreadsOnly and IncludeExcludeSpreads replace it with a
        /// new instance. The other methods append to whatever instance the field holds when they
        /// run.
        /// </summary>
        ALErrorCommon objErrorCommon = null;
        /// <summary>
        /// Extra key/value data for artwork error logging in GenerateBook. It is cleared before
        /// each use, so the log for a failed artwork carries only that artwork's ARTWORKNAME.
        /// </summary>
        StringDictionary strdict_AdditionalInfo = new StringDictionary();

        /// <summary>
        /// Generation status of a book.
        /// </summary>
        public enum BookStatus : int
        {
            /// <summary>
            /// The underlying ints follow declaration order from 0. BookGenerationInProgress is 0,
            /// BookGenerated is 3 and Error is 6, so inserting a member shifts every later value.
            /// </summary>
            BookGenerationInProgress,
            ProofGenerationInProgress,
            PreviewGenerationInProgress,
            BookGenerated,
            ProofGenerated,
            PreviewGenerated,
            /// <summary>
            /// Error also serves as the starting value of both out parameters in
            /// CalculateBookGenerationProgress, so it is what a caller sees when that method
            /// returns before it reads the stored status.
            /// </summary>
            Error
        }

        /// <summary>
        /// Passes the session values to ALBaseEngine and creates the shared error collector.
        /// Methods that do not replace objErrorCommon append to this instance.
        /// </summary>
        public Book(ulong SessionID, ulong UserID, string Language, string TenantName, string SolutionName)
            : base(SessionID, UserID, Language, TenantName, SolutionName)
        {
            objErrorCommon = new ALErrorCommon();
        }

        /// <summary>
        /// Copies the complete book and its descendants.
        /// </summary>
        /// <param name="BookID">ID of the book to be copied</param>
        /// <param name="NewBookName">Name of the new book</param>
        /// <param name="NewBookID">NewID of the book.</param>
        /// <param name="BookDetails">Values to be set on the new book</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string CopyBook(ulong BookID, string NewBookName, ref ulong NewBookID, ref string BookDetails)
        {
            // CopyBook reads the source book with all its facets and strips the facet primary
            // keys. It then resets the book ID, name, status flags and audit fields, and attaches
            // copied spreads and artworks. Finally it queues CREATEDATA, an optional
            // generation-count increment on the parent template and an AUTHORIZATION CREATE, and
            // runs them with one Execute call. NewBookID is set before the queue runs. BookDetails
            // is only read and is returned unchanged.
            string stringStatus = null;
            string stringFacetDataXml = null;
            ArtworkProducerCommon objArtworkProducerCommon = null;
            string stringAssociatedFacetHierarchyXML = null;
            StringBuilder objSbModelInfo = null;
            XPathNavigator objXPathNavForTypeNode = null;
            XPathDocument objXPathDoc = null;
            XPathNodeIterator objXPathNodeItr = null;
            string stringRelationshipName = null;
            XmlDocument facetDataXMLDoc = null;
            string strPrimaryKeyName = null;
            ALEngineError objError = null;
            XmlNode objParentNode = null;
            XmlNode objSrchNode = null;
            XmlNode objTempNode = null;
            string strBookType = null;
            StringBuilder objSbOptions = null;
            XPathDocument objXpathDocBookDetails = null;
            XPathNavigator objXpathNavBookDetails = null;
            XPathNavigator objXpathNavBookDetailsItem = null;
            string strStatus = null;
            string strAttributeValue = null;
            string strIsTemplate = null;
            string strPublished = null;
            string strDisplayStatus = null;
            string strThumbnailFileUploaded = null;
            string strThumbnailFile = null;
            XmlNodeList objTempNodeList = null;
            XmlNode objRemove = null;
            string strOldTypeId = null;
            ArtworkProducerCommon objArtCommon = null;
            // Holds the ObjectName substitution for the localized copy name. It is filled only
            // when NewBookName is null or empty.
            StringDictionary strdict = new StringDictionary();

            try
            {
                // Local collector for read failures in this method. Failures of the final Execute
                // and exceptions are reported through the shared objErrorCommon instead.
                objError = new ALEngineError();
                objSbModelInfo = new StringBuilder(100);
                // Helper used for GetDisplayStatus and IncrementGenerationCount. A second instance
                // with the same arguments is created below.
                objArtCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);

                // This instance is used only for the BOOK facet-type hierarchy lookup that
                // follows.
                objArtworkProducerCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);

                // Get the associated Facet Type hierarchy.
                stringStatus = objArtworkProducerCommon.GetAssociatedFacetTypeHierarchy("BOOK", ref stringAssociatedFacetHierarchyXML);

                // An error from the hierarchy lookup is returned exactly as received, with no
                // copy-failed entry added.
                if (stringStatus != null)
                {
                    return stringStatus;
                }

                // The hierarchy lists every facet type related to BOOK. For each TYPE it gives the
                // RelationshipName attribute and a PRIMARYKEY element, and both are used to strip
                // keys from the fetched book data.
                objXPathDoc = new XPathDocument(new System.IO.StringReader(stringAssociatedFacetHierarchyXML));

                objXPathNavForTypeNode = objXPathDoc.CreateNavigator();
                // The iterator is prepared now but walked only after the book data has been
                // loaded. XPathNodeIterator moves forward only, so it serves a single pass.
                objXPathNodeItr = objXPathNavForTypeNode.Select(@"descendant::RELATEDFACETTYPECOLLECTION/TYPE");

                // SEARCHALLFACETS asks for every facet of the book. The BOTTOMUP BOOKTYPE_BOOK
                // relationship adds the related parent book, selecting only its BOOKID.
                // Placeholders are {0} UserID, {1} TenantName, {2} Language and {3} BookID.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>BOOK</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>BOOKID</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <RELATIONSHIP NAME='BOOKTYPE_BOOK' HIERARCHY='BOTTOMUP'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>BOOKID</FIELDNAME>
                                                                    <ALIAS>BOOKID</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                     </TARGETENTITY>
                                                </SEARCH>
", this.UserID, this.TenantName, this.Language, BookID);

                // If the result has no BOOKCOLLECTION/BOOK, objParentNode below is null and the
                // next SelectSingleNode throws. The catch reports that as
                // APENGINE_BOOK_COPY_FAILED.
                stringStatus = OMIObj.GetHierarchialData(objSbModelInfo.ToString(), ref stringFacetDataXml);

                // A read failure is wrapped under ARTWORKPRODUCERENGINE_BOOK_READ_FAILED in the
                // local objError, and CopyBook returns before any ID is generated.
                if (stringStatus != null)
                {
                    objError.AppendError("ARTWORKPRODUCERENGINE_BOOK_READ_FAILED", this.GetType().ToString(), "CopyBook", null, stringStatus);
                    return objError.ErrorCollectionXML;
                }

                // An editable XmlDocument is used here, unlike the XPathDocument above, because
                // the BOOK element is changed in place and its OuterXml becomes the CREATEDATA
                // input.
                facetDataXMLDoc = new XmlDocument();
                facetDataXMLDoc.LoadXml(stringFacetDataXml);

                // For each related facet type, RemovePrimaryKeyNodes is called with that type's
                // relationship name and key. Its returned status is not examined here.
                while (objXPathNodeItr.MoveNext())
                {
                    // RelationshipName is an attribute of TYPE and PRIMARYKEY is a child element.
                    // A TYPE with no PRIMARYKEY makes .Value throw into the catch.
                    stringRelationshipName = objXPathNodeItr.Current.GetAttribute("RelationshipName", "");
                    strPrimaryKeyName = objXPathNodeItr.Current.SelectSingleNode("PRIMARYKEY").Value;

                    // Primary keys are stripped from every related facet so that CREATEDATA
                    // inserts new rows instead of pointing at the source's facet rows.
                    RemovePrimaryKeyNodes(strPrimaryKeyName, stringRelationshipName, facetDataXMLDoc);
                }

                // Only the first BOOK under BOOKCOLLECTION is taken, since the BOOKID filter is
                // expected to return just one.
                objParentNode = facetDataXMLDoc.SelectSingleNode("BOOKCOLLECTION/BOOK");
                // ISTEMPLATE must exist on the source book. Its text is compared to "1" exactly,
                // so any other text, such as "true" or "0", takes the non-template branch.
                objTempNode = objParentNode.SelectSingleNode("ISTEMPLATE");

                // A template book becomes the parent type of its own copy. A non-template book
                // passes on the type of its parent template, if it has one.
                if (objTempNode.InnerText == "1")
                    strBookType = BookID.ToString();
                else
                {
                    // The path is relative to the book. BOOKTYPE_BOOK wraps the parent BOOK
                    // returned by the BOTTOMUP relationship, and a source without a parent leaves
                    // strBookType null, so no BOOKTYPE_BOOK is added later.
                    objTempNode = objParentNode.SelectSingleNode(@"BOOKTYPE_BOOK/BOOK");
                    if (objTempNode != null)
                    {
                        // The parent's BOOKID becomes the copy's type. For a source whose parent
                        // is 42, the copy gets BOOKTYPE_BOOK 42, and 42's generation count is
                        // raised below.
                        strBookType = objTempNode.SelectSingleNode("BOOKID").InnerText;
                        // The BOOKTYPE_BOOK relation read from the source is removed. It is
                        // rebuilt below as a plain parent-ID relation.
                        objParentNode.RemoveChild(objTempNode.ParentNode);
                    }
                }

                // The existing BOOKID element is reused, so the source ID in the document is
                // overwritten rather than a second BOOKID being added.
                objTempNode = objParentNode.SelectSingleNode("BOOKID");
                // The new book ID is written through the ref argument, so the caller gets it back
                // even if a later step fails.
                UniqueID.Read(ref NewBookID);

                objTempNode.InnerText = NewBookID.ToString();

                // NAME is looked up before it is overwritten, so an empty NewBookName can still
                // use the source name in the localized copy text.
                objTempNode = objParentNode.SelectSingleNode("NAME");

                // With no name given, the copy is named from the localized "CopyOf_Object"
                // resource using the source book's name.
                if (string.IsNullOrEmpty(NewBookName))
                {
                    // The source book's current name is passed under the key ObjectName for
                    // substitution into the CopyOf_Object resource.
                    strdict.Add("ObjectName", objTempNode.InnerText);
                    NewBookName = Localization.GetStringByPath("ALResource", this.TenantName, this.Language, "CopyOf_Object", strdict);
                }

                // NewBookName also goes down to CopySpreadanditsDecendants, and every copied
                // spread and artwork is named with it.
                objTempNode.InnerText = NewBookName;

                // Set appropriate values for columns that need to be reset.
                if (!string.IsNullOrEmpty(BookDetails))
                {
                    // BookDetails is read as a BOOKDETAILS root with optional ISTEMPLATE,
                    // PUBLISHED, STATUS, THUMBNAILFILE and THUMBNAILFILEUPLOADED children. An
                    // absent child leaves its variable null, so the defaults below apply.
                    objXpathDocBookDetails = new XPathDocument(new System.IO.StringReader(BookDetails));
                    objXpathNavBookDetails = objXpathDocBookDetails.CreateNavigator();

                    // ISTEMPLATE, PUBLISHED, STATUS and THUMBNAILFILEUPLOADED each follow one
                    // rule. A CopyFromSource attribute of "yes" in any letter case takes the
                    // source book's value; otherwise the element's own text is used. For
                    // <ISTEMPLATE CopyFromSource='Yes'/> on a template source, strIsTemplate
                    // becomes "1".
                    objXpathNavBookDetailsItem = objXpathNavBookDetails.SelectSingleNode("BOOKDETAILS/ISTEMPLATE");
                    if (objXpathNavBookDetailsItem != null)
                    {
                        strAttributeValue = objXpathNavBookDetailsItem.GetAttribute("CopyFromSource", "");
                        if (!string.IsNullOrEmpty(strAttributeValue) && strAttributeValue.ToUpper() == "YES")
                        {
                            // The source value is read from the same document that is being
                            // rewritten. ISTEMPLATE has not been reset yet at this point, so the
                            // original value is taken.
                            objTempNode = objParentNode.SelectSingleNode(@"ISTEMPLATE");
                            if (objTempNode != null)
                                strIsTemplate = objTempNode.InnerText;
                        }
                        else
                        {
                            // The element text is used as given, so an empty <ISTEMPLATE/> gives
                            // an empty string and the copy falls back to "0" below.
                            strIsTemplate = objXpathNavBookDetailsItem.Value;
                        }

                    }

                    // PUBLISHED uses the same source-or-value rule. An empty or missing result
                    // resets the copy to unpublished.
                    objXpathNavBookDetailsItem = objXpathNavBookDetails.SelectSingleNode("BOOKDETAILS/PUBLISHED");
                    if (objXpathNavBookDetailsItem != null)
                    {
                        strAttributeValue = objXpathNavBookDetailsItem.GetAttribute("CopyFromSource", "");
                        if (!string.IsNullOrEmpty(strAttributeValue) && strAttributeValue.ToUpper() == "YES")
                        {
                            objTempNode = objParentNode.SelectSingleNode(@"PUBLISHED");
                            if (objTempNode != null)
                                strPublished = objTempNode.InnerText;
                        }
                        else
                        {
                            strPublished = objXpathNavBookDetailsItem.Value;
                        }

                    }

                    // STATUS uses the same rule. The resolved text also drives the display status
                    // lookup, so the two stay consistent when a status is given.
                    objXpathNavBookDetailsItem = objXpathNavBookDetails.SelectSingleNode("BOOKDETAILS/STATUS");
                    if (objXpathNavBookDetailsItem != null)
                    {
                        strAttributeValue = objXpathNavBookDetailsItem.GetAttribute("CopyFromSource", "");
                        if (!string.IsNullOrEmpty(strAttributeValue) && strAttributeValue.ToUpper() == "YES")
                        {
                            // Copying from the source takes the source's current STATUS text,
                            // including in-progress or generated values, onto the new book.
                            objTempNode = objParentNode.SelectSingleNode(@"STATUS");
                            if (objTempNode != null)
                                strStatus = objTempNode.InnerText;
                        }
                        else
                        {
                            // With no CopyFromSource attribute, the element text becomes the
                            // status. For example, <STATUS>Draft</STATUS> gives "Draft", and its
                            // display value comes from GetDisplayStatus.
                            strStatus = objXpathNavBookDetailsItem.Value;
                        }
                        if (!string.IsNullOrEmpty(strStatus))
                        {
                            // The display status is looked up only when a status was resolved. If
                            // none was, DISPLAYSTATUS falls back to "Draft" below.
                            objArtCommon.GetDisplayStatus("Book", strStatus, out strDisplayStatus);
                        }
                    }

                    // Only the presence of THUMBNAILFILE and its attribute matter. When the
                    // element is absent, strThumbnailFile stays null and the thumbnail entry is
                    // removed below, just as with "0".
                    objXpathNavBookDetailsItem = objXpathNavBookDetails.SelectSingleNode("BOOKDETAILS/THUMBNAILFILE");
                    if (objXpathNavBookDetailsItem != null)
                    {
                        strAttributeValue = objXpathNavBookDetailsItem.GetAttribute("CopyFromSource", "");
                        if (!string.IsNullOrEmpty(strAttributeValue) && strAttributeValue.ToUpper() == "YES")
                        {
                            // For THUMBNAILFILE only the attribute matters. "1" keeps the source
                            // thumbnail file and "0" drops it.
                            strThumbnailFile = "1";
                        }
                        else
                        {
                            strThumbnailFile = "0";
                        }
                    }

                    // THUMBNAILFILEUPLOADED is a flag separate from the file entry that
                    // THUMBNAILFILE controls. Keeping one of them does not keep the other.
                    objXpathNavBookDetailsItem = objXpathNavBookDetails.SelectSingleNode("BOOKDETAILS/THUMBNAILFILEUPLOADED");
                    if (objXpathNavBookDetailsItem != null)
                    {
                        strAttributeValue = objXpathNavBookDetailsItem.GetAttribute("CopyFromSource", "");
                        if (!string.IsNullOrEmpty(strAttributeValue) && strAttributeValue.ToUpper() == "YES")
                        {
                            objTempNode = objParentNode.SelectSingleNode(@"THUMBNAILFILEUPLOADED");
                            if (objTempNode != null)
                                strThumbnailFileUploaded = objTempNode.InnerText;
                        }
                        else
                        {
                            strThumbnailFileUploaded = objXpathNavBookDetailsItem.Value;
                        }

                    }

                }

                // Empty values reset the copy to its defaults: status and display status "Draft",
                // and not a template, not published, no uploaded thumbnail.
                objTempNode = objParentNode.SelectSingleNode(@"STATUS");
                // STATUS, DISPLAYSTATUS, ISTEMPLATE, PUBLISHED and THUMBNAILFILEUPLOADED must
                // exist on the source book. A missing element leaves objTempNode null, and the
                // assignment throws into the catch.
                if (string.IsNullOrEmpty(strStatus))
                {
                    objTempNode.InnerText = "Draft";
                }
                else
                {
                    objTempNode.InnerText = strStatus;
                }

                // DISPLAYSTATUS is set independently of STATUS. If the lookup left
                // strDisplayStatus empty, the display text is "Draft" even when STATUS holds
                // another value.
                objTempNode = objParentNode.SelectSingleNode(@"DISPLAYSTATUS");
                if (string.IsNullOrEmpty(strDisplayStatus))
                {
                    objTempNode.InnerText = "Draft";
                }
                else
                {
                    objTempNode.InnerText = strDisplayStatus;
                }

                // With no BookDetails, a template source yields a non-template copy whose
                // BOOKTYPE_BOOK, added below, points back at the source book's ID.
                objTempNode = objParentNode.SelectSingleNode(@"ISTEMPLATE");
                if (string.IsNullOrEmpty(strIsTemplate))
                {
                    objTempNode.InnerText = "0";
                }
                else
                {
                    objTempNode.InnerText = strIsTemplate;
                }

                // An empty or missing PUBLISHED value writes "0", so a copy starts unpublished
                // unless the details say otherwise.
                objTempNode = objParentNode.SelectSingleNode(@"PUBLISHED");
                if (string.IsNullOrEmpty(strPublished))
                {
                    objTempNode.InnerText = "0";
                }
                else
                {
                    objTempNode.InnerText = strPublished;
                }

                // An empty or missing THUMBNAILFILEUPLOADED value writes "0".
                objTempNode = objParentNode.SelectSingleNode(@"THUMBNAILFILEUPLOADED");
                if (string.IsNullOrEmpty(strThumbnailFileUploaded))
                {
                    objTempNode.InnerText = "0";
                }
                else
                {
                    objTempNode.InnerText = strThumbnailFileUploaded;
                }

                // Unless the thumbnail was explicitly kept, the THUMBNAILFILE entry is removed
                // from the file list so the file is not copied with COPYFILES.
                if (string.IsNullOrEmpty(strThumbnailFile) || strThumbnailFile == "0")
                {
                    // The predicate selects the FILE under FILESYSTEM whose FIELDNAME child equals
                    // THUMBNAILFILE. Only the first such entry is removed, and a book without one
                    // is left as it is.
                    objTempNode = objParentNode.SelectSingleNode(@"FILESYSTEM/FILE [FIELDNAME='THUMBNAILFILE']");
                    if (objTempNode != null)
                    {
                        objRemove = objTempNode.ParentNode;
                        objRemove.RemoveChild(objTempNode);
                    }
                }

                // CREATEDON and MODIFIEDON are filled through InnerXml, because
                // CurrentDateTimeToXml returns markup rather than plain text.
                objTempNode = objParentNode.SelectSingleNode(@"CREATEDON");
                objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                objTempNode = objParentNode.SelectSingleNode(@"MODIFIEDON");
                objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                // Creator and modifier relations are appended with TYPE="RELATION" and the current
                // UserID as text, which ties the copy to the calling user.
                objTempNode = facetDataXMLDoc.CreateElement("BOOK_CREATEDBY");
                ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                objTempNode.InnerText = this.UserID.ToString();
                objParentNode.AppendChild(objTempNode);

                objTempNode = facetDataXMLDoc.CreateElement("BOOK_MODIFIEDBY");
                ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                objTempNode.InnerText = this.UserID.ToString();
                objParentNode.AppendChild(objTempNode);

                // strBookType is set either to the source ID, for a template, or to the parent's
                // BOOKID. When it is empty, the copy has no BOOKTYPE_BOOK relation.
                if (!string.IsNullOrEmpty(strBookType))
                {
                    // PARENTID="TRUE" marks the text as the ID of an existing book to link to,
                    // rather than nested data to create.
                    objTempNode = facetDataXMLDoc.CreateElement("BOOKTYPE_BOOK");
                    ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)objTempNode).SetAttribute("PARENTID", "TRUE");
                    objTempNode.InnerText = strBookType;
                    objParentNode.AppendChild(objTempNode);
                }

                // The spreads, their artworks and the artworks' descendants are all appended to
                // objParentNode before the single create operation is queued.
                stringStatus = CopySpreadanditsDecendants(BookID, NewBookName, ref objParentNode);

                // A non-null status from the spread copy is returned before the queue is built, so
                // no book is created. An exception from that method goes to this method's catch.
                if (stringStatus != null)
                {
                    return stringStatus;
                }

                // Prepare Model Information for Authorization.
                objSbOptions = new StringBuilder();
                // The AUTHORIZATION document has one OBJECTINSTANCE for the new book and one per
                // copied artwork. Each grants DELETE to UserID as a USER accessor.
                objSbOptions.Append("<AUTHORIZATION>");

                objSbOptions.Append("<OBJECTINSTANCE>");
                objSbOptions.AppendFormat("<OBJECTID>{0}</OBJECTID>", NewBookID.ToString());
                objSbOptions.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                objSbOptions.Append("<OBJECTTYPENAME>BOOK</OBJECTTYPENAME>");
                objSbOptions.Append("<ACCESSCONTROLLIST>");
                objSbOptions.Append("<ACCESSCONTROLENTRY>");
                objSbOptions.AppendFormat("<PRIVILEGENAME>DELETE</PRIVILEGENAME>");
                objSbOptions.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                objSbOptions.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", this.UserID);
                objSbOptions.Append("</ACCESSCONTROLENTRY>");
                objSbOptions.Append("</ACCESSCONTROLLIST>");
                objSbOptions.Append("</OBJECTINSTANCE>");

                // DELETE privilege is granted to the current user on the new book and on every
                // copied artwork. This uses the new artwork IDs already in the node.
                objTempNodeList = objParentNode.SelectNodes("BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK/ARTWORKID");

                // Only artworks under BOOK_SPREAD/SPREAD/SPREAD_ARTWORK are listed. A book copied
                // with no spreads gets an AUTHORIZATION that covers just the book itself.
                foreach (XmlNode objTempNodeArtwork in objTempNodeList)
                {
                    objSbOptions.Append("<OBJECTINSTANCE>");
                    objSbOptions.AppendFormat("<OBJECTID>{0}</OBJECTID>", objTempNodeArtwork.InnerText);
                    objSbOptions.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                    objSbOptions.Append("<OBJECTTYPENAME>ARTWORK</OBJECTTYPENAME>");
                    objSbOptions.Append("<ACCESSCONTROLLIST>");
                    objSbOptions.Append("<ACCESSCONTROLENTRY>");
                    objSbOptions.AppendFormat("<PRIVILEGENAME>DELETE</PRIVILEGENAME>");
                    objSbOptions.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                    objSbOptions.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", this.UserID);
                    objSbOptions.Append("</ACCESSCONTROLENTRY>");
                    objSbOptions.Append("</ACCESSCONTROLLIST>");
                    objSbOptions.Append("</OBJECTINSTANCE>");
                }

                objSbOptions.Append("</AUTHORIZATION>");

                // Prep OpQueue to create the book

                OMQueueObj = new OperationQueue(true);
                // The book, the optional generation-count update and the authorization go into one
                // queue in that order and are run by one Execute call.
                OperObj = new Operation("ENTITY", "CREATEDATA");
                // COPYFILES=TRUE makes the create copy the files listed under FILESYSTEM. That is
                // why the thumbnail entry was removed beforehand when it was not to be kept.
                OperObj.AddAttribute("COPYFILES", "TRUE");
                // OuterXml sends the whole BOOK element, including the appended BOOK_SPREAD,
                // creator, modifier and BOOKTYPE_BOOK relations.
                OperObj.AddParameter("INPUTXML", objParentNode.OuterXml);
                OMQueueObj.AddOperation(OperObj);

                //Increment the generation count of the source book (A new Book will be created by OMIEngine.)
                if (!string.IsNullOrEmpty(strBookType))
                {
                    // The generation count is raised on the parent template, not on the copy. The
                    // status returned here is not checked.
                    stringStatus = objArtCommon.IncrementGenerationCount(strBookType, ArtworkProducerCommon.EntityType.Book, false, out OperObj);
                    // The field now holds the operation from IncrementGenerationCount. The
                    // CREATEDATA operation was already added to the queue, so reassigning the
                    // field does not affect it.
                    OMQueueObj.AddOperation(OperObj);
                }

                // The authorization entry is added after the entities it names.
                OperObj = new Operation("AUTHORIZATION", "CREATE");
                OperObj.AddParameter("INPUTXML", objSbOptions.ToString());
                OMQueueObj.AddOperation(OperObj);

                // strAttributeValue is reused as the queue XML buffer because Execute takes its
                // argument by ref.
                strAttributeValue = OMQueueObj.Xml;
                stringStatus = OMIObj.Execute(ref strAttributeValue);

                if (stringStatus != null)
                {
                    // An Execute failure is reported through the shared objErrorCommon, unlike the
                    // read failure above, which used the local objError.
                    objErrorCommon.AppendError("APENGINE_BOOK_COPY_FAILED", this.GetType().ToString(), "CopyBook", null, stringStatus);
                    return objErrorCommon.ErrorCollectionXML;
                }

            }
            catch (Exception exc)
            {
                // Exceptions from this method and those rethrown by the copy helpers end here.
                // NewBookID may already hold a generated ID that was never stored.
                objErrorCommon.AppendError("APENGINE_BOOK_COPY_FAILED", this.GetType().ToString(), "CopyBook", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }

            // Null is returned only after Execute has reported success.
            return null;

        }

        /// <summary>
        /// Deletes the Books (Marks as delete)
        /// </summary>
        /// <param name="BookCollectionXML">Defines the Book Collection that need to be deleted</param>
        /// <returns>Error string if any error, else NULL</returns>
        public string DeleteBooks(string BookCollectionXML)
        {
            // Marks each listed book as deleted. Input is BOOKCOLLECTION/BOOK elements, each with
            // a BOOKID, and all updates run in one queue.
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string stringOperationQueueXML = null;
            OMInterface objOMIntf = null;
            string errorXML = null;
            XPathDocument objXmlDoc = null;
            XPathNavigator objXmlNavigator = null;
            XPathNodeIterator objXmlNodeItr = null;
            string stringBookID = null;
            string stringBook = null;

            try
            {
                // Each book adds an ENTITY UPDATE to this queue, so all the updates reach the
                // object model in a single Execute call.
                objOperationQueue = new OperationQueue(true);

                // The shared collector is replaced, so the returned errors contain only this
                // call's entries.
                objErrorCommon = new ALErrorCommon();

                objXmlDoc = new XPathDocument(new System.IO.StringReader(BookCollectionXML));
                objXmlNavigator = objXmlDoc.CreateNavigator();
                // With no BOOK nodes the queue stays empty and is still passed to Execute.
                objXmlNodeItr = objXmlNavigator.Select("BOOKCOLLECTION/BOOK");

                while (objXmlNodeItr.MoveNext())
                {
                    // A BOOK without BOOKID makes .Value throw, the catch reports it, and no book
                    // in the collection is updated.
                    stringBookID = objXmlNodeItr.Current.SelectSingleNode("BOOKID").Value;
                    objOperation = new Operation("ENTITY", "UPDATE");

                    // Deletion here is a soft delete: only MARKEDASDELETED is set, and the book
                    // row stays in place.
                    stringBook = @"<BOOK><BOOKID>" + stringBookID + "</BOOKID><MARKEDASDELETED>1</MARKEDASDELETED></BOOK>";

                    // The BOOKID text is placed into the XML without escaping, so it is expected
                    // to be a plain numeric ID.
                    objOperation.AddParameter("INPUTXML", stringBook);

                    objOperationQueue.AddOperation(objOperation);
                }

                stringOperationQueueXML = objOperationQueue.Xml;

                objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                // The empty-or-not check is on null only. Any non-null return from Execute is
                // wrapped in APENGINE_BOOK_DELETION_FAILED.
                errorXML = objOMIntf.Execute(ref stringOperationQueueXML);

                if (errorXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_BOOK_DELETION_FAILED", this.GetType().ToString(), "DeleteBooks", null, errorXML);
                    errorXML = objErrorCommon.ErrorCollectionXML;
                    return errorXML;
                }
            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_DELETION_FAILED", this.GetType().ToString(), "DeleteBooks", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }
            finally
            {
                // The end log entry is written on success, on failure and after an exception
                // alike.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine DeleteBooks Ends");
            }

            return null;
        }

        /// <summary>
        /// To Delete the Books Permenantly from the Database 
        /// </summary>
        /// <param name="BookCollectionXML">book can be a single / multiple book</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string DeleteBooksPermanently(string BookCollectionXML)
        {
            // Deletes books outright. The first pass over BOOKCOLLECTION/BOOK builds a
            // ";"-terminated list such as "11;12;" for DeleteSection. The second pass queues an
            // ENTITY DELETE for each BOOKID, and the queue is run with one Execute.
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string stringOperationQueueXML = null;
            OMInterface objOMIntf = null;
            string errorXML = null;
            XPathDocument objXmlDoc = null;
            XPathNavigator objXmlNavigator = null;
            XPathNodeIterator objXmlNodeItr = null;
            string stringBookID = null;
            string stringSectionName = null;
            ArtworkProducerCommon ObjArtWrkProdcommon = null;

            try
            {
                objOperationQueue = new OperationQueue(true);

                objErrorCommon = new ALErrorCommon();

                objXmlDoc = new XPathDocument(new System.IO.StringReader(BookCollectionXML));
                objXmlNavigator = objXmlDoc.CreateNavigator();
                // Count evaluates the selection without moving the iterator, so the loop below
                // still starts at the first BOOK.
                objXmlNodeItr = objXmlNavigator.Select("BOOKCOLLECTION/BOOK");

                // An empty collection does nothing and returns null.
                if (objXmlNodeItr.Count > 0)
                {
                    while (objXmlNodeItr.MoveNext())
                    {
                        // BOOK entries without a BOOKID add nothing to the section list.
                        if (objXmlNodeItr.Current.SelectSingleNode("BOOKID") != null)
                        {
                            // Book IDs are joined with ";" so their sections can be deleted in one
                            // call. The result of that call is overwritten by the Execute result
                            // below.
                            stringSectionName = stringSectionName + objXmlNodeItr.Current.SelectSingleNode("BOOKID").Value + ";";
                        }

                    }

                    // The section helper is created only when at least one ID was collected.
                    if (!string.IsNullOrEmpty(stringSectionName))
                    {
                        ObjArtWrkProdcommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                        errorXML = ObjArtWrkProdcommon.DeleteSection(stringSectionName);
                    }
                    // The iterator was consumed by the loop above, so it is selected again.
                    objXmlNodeItr = objXmlNavigator.Select("BOOKCOLLECTION/BOOK");
                    while (objXmlNodeItr.MoveNext())
                    {
                        stringBookID = objXmlNodeItr.Current.SelectSingleNode("BOOKID").Value;
                        // ENTITY DELETE takes the entity ID and the entity type name as parameters
                        // instead of an INPUTXML body.
                        objOperation = new Operation("ENTITY", "DELETE");
                        objOperation.AddParameter("ENTITYID", stringBookID);
                        objOperation.AddParameter("ENTITYTYPENAME", "BOOK");
                        objOperationQueue.AddOperation(objOperation);
                    }

                    stringOperationQueueXML = objOperationQueue.Xml;

                    objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                    // Every delete runs in one Execute call, and its result decides what is
                    // returned.
                    errorXML = objOMIntf.Execute(ref stringOperationQueueXML);

                    if (errorXML != null)
                    {
                        objErrorCommon.AppendError("APENGINE_BOOK_DELETION_FAILED", this.GetType().ToString(), "DeleteBooks", null, errorXML);
                        errorXML = objErrorCommon.ErrorCollectionXML;
                        return errorXML;
                    }
                }

            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_DELETION_FAILED", this.GetType().ToString(), "DeleteBooks", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }
            finally
            {
                // The end log entry is written whatever the outcome.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine DeleteBooks Ends");
            }
            return null;
        }

        /// <summary>
        /// To Generate Books by invoking the Media Job.
        /// </summary>
        /// <param name="BookID">Book ID</param>
        /// <param name="JobType">To genereate Preview / Complete Artwork / Proof</param>
        /// <param name="JobSubType">Sub type of the media job</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string GenerateBook(ulong BookID, string JobType, string JobSubType)
        {
            // Picks the status texts from JobType, reads the book's included spreads and their
            // artworks with formats, and marks the book in progress if any artwork lacks the
            // target status. It then stamps a media job for each such artwork in an INDESIGN or
            // ILLUSTRATOR format. A null JobType throws at ToUpper, and the exception is rethrown.
            StringBuilder objStringBuilder = null;
            string stringFacetData = null;
            OMInterface objOmintf = null;
            string errorXML = null;
            XPathDocument doc = null;
            XPathNodeIterator objNodeIter = null;
            XPathNavigator navigate = null;
            string stringArtwordID = null;
            string FormatId = null;
            string formatType = null;
            string stringArtworkName = null;
            StringBuilder objSbJob = null;
            string stringArtworkXML = null;
            MediaJobEngine obj_MediaJob = null;
            ArtworkEngine objArtEng = null;
            string strMediaJobName = null;
            string strInitialDesc = null;
            string strStatus = null;
            string strSaveInitial = null;
            string strDesc = null;
            ArtworkProducerCache objArtworkCache = null;
            bool blnCacheFlag = false;
            ArtworkProducerCommon objArtCommon = null;
            // Out target of GetDisplayStatus. The book XML below uses the method's return value,
            // while the media job XML uses this out value.
            string strStrDisplayStatus;

            // Prepare Model Information.
            try
            {
                // One StringBuilder is reused for every media job and cleared before each one.
                objSbJob = new StringBuilder(150);
                objArtCommon = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);
                objArtworkCache = new ArtworkProducerCache(UserID, Language, TenantName);
                objArtEng = new ArtworkEngine(UserID, Language, TenantName);
                #region switch block
                // Any job type other than the two named ones is treated as a proof job.
                switch (JobType.ToUpper())
                {
                    // strInitialDesc is the artwork status the job sets, strSaveInitial is the
                    // book status saved now, and strDesc is the JOBTYPE text. For "Preview
                    // Generation Job", all three describe preview.
                    case "PREVIEW GENERATION JOB":
                        strInitialDesc = "Preview Generation In Progress";
                        strSaveInitial = "Preview Generation In Progress";
                        strDesc = "PREVIEW GENERATION JOB";
                        break;
                    // For "Book Generation Job" the three values differ: the artworks get "Artwork
                    // Generation In Progress", the book "Book Generation In Progress", and the job
                    // type is "ARTWORK GENERATION JOB".
                    case "BOOK GENERATION JOB":
                        strInitialDesc = "Artwork Generation In Progress";
                        strSaveInitial = "Book Generation In Progress";
                        strDesc = "ARTWORK GENERATION JOB";
                        break;
                    // Unrecognised types, including proof requests, give the book and the artworks
                    // "Proof Generation In Progress" and the job type "LOW RES PROOF PDF".
                    default:
                        strInitialDesc = "Proof Generation In Progress";
                        strSaveInitial = "Proof Generation In Progress";
                        strDesc = "LOW RES PROOF PDF";
                        break;
                }
                #endregion
                objStringBuilder = new StringBuilder(255);
                // BookID is concatenated into the search. Spreads with EXCLUDEWHILEGENERATION=1
                // are filtered out and the rest are sorted by SPREADORDER, so jobs are stamped in
                // spread order.
                objStringBuilder.Append(@"<SEARCH>
                                    <TARGETOBJECT>BOOK</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>BOOKID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>" + BookID +
                                        @"</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                             </FILTERLIST>
                                             <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>BOOKID</FIELDNAME>
                                                    <ALIAS>BOOKID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>NAME</FIELDNAME>
                                                    <ALIAS>NAME</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='BOOK_SPREAD'>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>EXCLUDEWHILEGENERATION</EXPRESSION>
                                                        <OPERATOR>NOTEQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SORTLIST>
			                                        <SORTEXPRESSION>
				                                        <SORTORDER>ASC</SORTORDER>
				                                        <COLUMNNAME>SPREADORDER</COLUMNNAME>
			                                        </SORTEXPRESSION>
		                                        </SORTLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>SPREADID</FIELDNAME>
                                                        <ALIAS>SPREADID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='SPREAD_ARTWORK'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ARTWORKID</FIELDNAME>
                                                            <ALIAS>ARTWORKID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ARTWORKNAME</FIELDNAME>
                                                            <ALIAS>ARTWORKNAME</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ARTWORKSTATUS</FIELDNAME>
                                                            <ALIAS>ARTWORKSTATUS</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='FORMAT_ARTWORK'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>FORMATID</FIELDNAME>
                                                                <ALIAS>FORMATID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>FORMATTYPE</FIELDNAME>
                                                                <ALIAS>FORMATTYPE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </TARGETENTITY>
                                  </SEARCH>");
                objOmintf = new OMInterface(this.UserID, this.Language, this.TenantName);
                // The read returns the book, its included spreads, their artworks with ID, name
                // and status, and each artwork's FORMATID and FORMATTYPE.
                errorXML = objOmintf.GetHierarchialData(objStringBuilder.ToString(), ref stringFacetData);
                // IsNullOrEmpty is used here, so an empty error string also ends the method with
                // APENGINE_BOOK_READ_FAILED.
                if (!string.IsNullOrEmpty(errorXML))
                {
                    objErrorCommon.AppendError("APENGINE_BOOK_READ_FAILED", this.GetType().ToString(), "GenerateBook", null, errorXML);
                    return objErrorCommon.ErrorCollectionXML;
                }
                // A read-only XPathDocument is enough, because nothing in the result is modified.
                doc = new XPathDocument(new System.IO.StringReader(stringFacetData));
                navigate = doc.CreateNavigator();

                // Artworks that already have the target status are skipped, with case-insensitive
                // comparison through translate(). For a book job the target is "ARTWORK
                // GENERATED".
                if (JobType.ToUpper() == "PREVIEW GENERATION JOB")
                {
                    // The outer predicate needs an ARTWORKSTATUS element to exist, so an artwork
                    // without one is not selected. An empty ARTWORKSTATUS compares as an empty
                    // string and is selected.
                    objNodeIter = navigate.Select(
                    @"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK[ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') != 
                    'PREVIEW GENERATED']]");
                }
                else if (JobType.ToUpper() == "BOOK GENERATION JOB")
                {
                    objNodeIter = navigate.Select(
                    @"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK[ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') != 
                    'ARTWORK GENERATED']]");
                }
                else
                {
                    objNodeIter = navigate.Select(
                    @"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK[ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') != 
                    'PROOF GENERATED']]");
                }
                // The book status is updated only if at least one artwork still needs a job.
                // ARTWORKCOUNTS is cleared so progress starts fresh.
                if (objNodeIter.Count > 0)
                {
                    // DISPLAYSTATUS holds GetDisplayStatus's return value. SUBMITTEDON records the
                    // current time as XML markup through CurrentDateTimeToXml.
                    strStatus = "<BOOK><BOOKID>" + BookID + "</BOOKID><STATUS>" + strSaveInitial + "</STATUS>" +
                        "<DISPLAYSTATUS>" + objArtCommon.GetDisplayStatus("Book", strSaveInitial, out strStrDisplayStatus) + "</DISPLAYSTATUS>" +
                        "<ARTWORKCOUNTS></ARTWORKCOUNTS>" +
                        "<SUBMITTEDON>" + Welbeza.ALCommon.CurrentDateTimeToXml() + "</SUBMITTEDON></BOOK>";

                    // CreateAndUpdateData is a static helper that takes the XML by ref. The book
                    // status is written before any job is stamped.
                    errorXML = ArtworkProducerEngine.CreateAndUpdateData(ref strStatus, "UPDATEDATA", UserID, Language, TenantName);
                    if (!string.IsNullOrEmpty(errorXML))
                    {
                        objErrorCommon.AppendError("APENGINE_BOOK_STATUS_UPDATE_FAILED", this.GetType().ToString(), "GenerateBook", null, errorXML);
                        return objErrorCommon.ErrorCollectionXML;
                    }
                }
                // Evaluating Count above does not move the iterator, so this loop still visits
                // every selected artwork from the first.
                while (objNodeIter.MoveNext())
                {
                    // ARTWORKID, ARTWORKNAME and the nested FORMATID and FORMATTYPE must all be
                    // present. A missing one throws, and the catch rethrows it to the caller.
                    stringArtwordID = objNodeIter.Current.SelectSingleNode("ARTWORKID").Value;
                    stringArtworkName = objNodeIter.Current.SelectSingleNode("ARTWORKNAME").Value;
                    // The job name is the artwork name plus " Job". For an artwork named Cover it
                    // is "Cover Job" before TrimAndReplaceSpecialChars is applied when the XML is
                    // built.
                    strMediaJobName = stringArtworkName + " Job";
                    FormatId = objNodeIter.Current.SelectSingleNode("FORMAT_ARTWORK/FORMAT/FORMATID").Value;
                    formatType = objNodeIter.Current.SelectSingleNode("FORMAT_ARTWORK/FORMAT/FORMATTYPE").Value;
                    // The artwork cache is checked against its format cache. Unlike UpdateBook,
                    // this method does not prepare a missing format cache.
                    blnCacheFlag = objArtworkCache.ValidateArtworkCacheWithFormatCache(stringArtwordID, FormatId);

                    // A stale or missing artwork cache is rebuilt in EDIT mode before the job is
                    // stamped.
                    if (!blnCacheFlag)
                    {
                        objArtworkCache.PrepareArtworkCache(stringArtwordID, "EDIT");
                    }
                    // Jobs are stamped only for INDESIGN and ILLUSTRATOR formats. Artworks in
                    // other formats are left without a job.
                    switch (formatType.ToUpper())
                    {
                        // INDESIGN and ILLUSTRATOR share the same stamping path, and formatType is
                        // passed into the job XML as JOBHANDLER.
                        case "INDESIGN":
                        case "ILLUSTRATOR":
                            // The shared builder is cleared for each artwork.
                            objSbJob.Remove(0, objSbJob.Length);
                            // The display status is looked up from the artwork status that the job
                            // sets, not from the book status.
                            objArtCommon.GetDisplayStatus("Artwork", strInitialDesc, out strStrDisplayStatus);
                            // Placeholders: {0} the current time for CREATEDON, MODIFIEDON and
                            // SUBMITTEDON, {1} the format type as JOBHANDLER, {2} UserID, {3} the
                            // artwork ID, {4} strDesc, {5} the escaped job name, {6} the new
                            // artwork status, {7} JobSubType and {8} the display status. A null
                            // JobSubType formats as an empty JOBSUBTYPE. The artwork appears both
                            // as a plain relation value and as a nested ARTWORK marked MODIFIED,
                            // which carries the status change.
                            objSbJob.AppendFormat(@"<MEDIAJOB>
                                                                                <JOBNAME>{5}</JOBNAME>
                                                                                <CREATEDON>{0}</CREATEDON>
                                                                                <MODIFIEDON>{0}</MODIFIEDON>
                                                                                <SUBMITTEDON>{0}</SUBMITTEDON>
                                                                                <JOBTYPE>{4}</JOBTYPE>
                                                                                <JOBSUBTYPE>{7}</JOBSUBTYPE>
                                                                                <JOBHANDLER>{1}</JOBHANDLER>
                                                                                <JOBSTATUS>New</JOBSTATUS>
                                                                                <MEDIAJOB_CREATOR TYPE='RELATION'>{2}</MEDIAJOB_CREATOR>
                                                                                <ARTWORK_MEDIAJOB TYPE='RELATION'>{3}</ARTWORK_MEDIAJOB>
                                                                                <ARTWORK_MEDIAJOB TYPE='RELATION'>
	                                                                                <ARTWORK MODIFIED='TRUE'>
		                                                                                <ARTWORKID>{3}</ARTWORKID>
		                                                                                <ARTWORKSTATUS>{6}</ARTWORKSTATUS>
                                                                                        <DISPLAYSTATUS>{8}</DISPLAYSTATUS>
	                                                                                </ARTWORK>
                                                                                </ARTWORK_MEDIAJOB>
                                                                            </MEDIAJOB>
                                                                            ",
                                                                            Welbeza.ALCommon.CurrentDateTimeToXml(),
                                                                            formatType, this.UserID, stringArtwordID, strDesc,
                                                                            ALCommon.TrimAndReplaceSpecialChars(strMediaJobName),
                                                                            strInitialDesc, JobSubType,
                                                                            strStrDisplayStatus);
                            // StampMediaJob takes this XML by ref, so the string is passed as a
                            // separate variable.
                            stringArtworkXML = objSbJob.ToString();
                            // A new MediaJobEngine is created for each artwork, using the session
                            // values of this engine.
                            obj_MediaJob = new MediaJobEngine(this.SessionID, this.UserID, this.Language, this.TenantName);

                            // If no solution name is set, the job is stamped under
                            // "ArtworkProducer".
                            if (string.IsNullOrEmpty(this.SolutionName))
                                errorXML = obj_MediaJob.StampMediaJob(FormatId, stringArtwordID, "ArtworkProducer", ref stringArtworkXML);
                            else
                                errorXML = obj_MediaJob.StampMediaJob(FormatId, stringArtwordID, this.SolutionName, ref stringArtworkXML);

                            #region Log Artwork Error
                            // The first stamping failure is logged on the artwork and ends the
                            // loop. Artworks still in the queue get no job, and the book keeps its
                            // in-progress status.
                            if (!string.IsNullOrEmpty(errorXML))
                            {
                                // The dictionary is cleared first so that only this artwork's name
                                // goes to the log.
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("ARTWORKNAME", stringArtworkName);
                                objArtEng.LogArtworkError(stringArtwordID, ArtworkEngine.ErrorObjectType.Artwork,
                                    "APENGINE_ARTWORK_MEDIAJOB_STAMPPING_FAILED", null, errorXML, ErrorType.System, strdict_AdditionalInfo, true);
                                objErrorCommon.AppendError("APENGINE_ARTWORK_MEDIAJOB_STAMPPING_FAILED", this.GetType().ToString(), "GenerateBook", null, errorXML);
                                return objErrorCommon.ErrorCollectionXML;
                            }
                            #endregion

                            break;
                        default:
                            // Other format types get neither a job nor a status change, although
                            // the cache check above has already run for them.
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                string ss = ex.Message;
                // Exceptions are rethrown unchanged and are not converted to error XML.
                throw;
            }
            // Null is returned both when jobs were stamped and when no artwork needed one.
            return null;
        }

        /// <summary>
        /// Calculates the generation progress on basis of Spreads & Artwork
        /// </summary>
        /// <param name="BookID">BookID</param>
        /// <param name="OldBookStatus">Old Book Status</param>
        /// <param name="NewBookStatus">New Book Status</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string CalculateBookGenerationProgress(string BookID, out BookStatus OldBookStatus, out BookStatus NewBookStatus)
        {
            // Reads the book status and the statuses of artworks on included spreads, and counts
            // total, successful, errored and in-progress artworks. It derives NewBookStatus from
            // those counts and writes ARTWORKCOUNTS and MODIFIEDON back to the book, plus STATUS
            // and DISPLAYSTATUS for in-progress or error outcomes. OldBookStatus is the stored
            // status mapped before this update.
            XPathDocument doc = null;
            XPathNavigator navigate = null;
            string stringBookStatus = null;
            XPathNodeIterator objNodeIter = null;
            StringBuilder objSbArtworkCounts = null;
            StringBuilder objSbArtworkCountsValue = null;
            StringBuilder objSbModelInfo = null;
            string stringBook = null;
            string stringStatus = null;
            ArtworkProducerCommon objArtworkProducerCommon = null;
            string strStrDisplayStatus = null;

            // Both outputs start as Error, so they keep that value if reading or parsing fails.
            NewBookStatus = BookStatus.Error;
            OldBookStatus = BookStatus.Error;

            try
            {
                objArtworkProducerCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName, this.SolutionName);
                objSbModelInfo = new StringBuilder();
                // BookID is a string here and is formatted into the filter as given. The
                // EXCLUDEWHILEGENERATION filter matches the one GenerateBook used, so the same
                // artworks are counted.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>BOOK</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>BOOKID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>BOOKID</FIELDNAME>
                                                        <ALIAS>BOOKID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                        <ALIAS>STATUS</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='BOOK_SPREAD'>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>EXCLUDEWHILEGENERATION</EXPRESSION>
                                                            <OPERATOR>NOTEQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SPREADID</FIELDNAME>
                                                            <ALIAS>SPREADID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SPREAD_ARTWORK'>
                                                        <SELECTLIST>
                                                           <EXPRESSION>
                                                                <FIELDNAME>ARTWORKID</FIELDNAME>
                                                                <ALIAS>ARTWORKID</ALIAS>
                                                           </EXPRESSION>
                                                           <EXPRESSION>
                                                                <FIELDNAME>ARTWORKSTATUS</FIELDNAME>
                                                                <ALIAS>ARTWORKSTATUS</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                          </SEARCH>", BookID);

                OMInterface objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                stringStatus = objOMIntf.GetHierarchialData(objSbModelInfo.ToString(), ref stringBook);

                // A read error is returned unchanged, and both out values are still Error.
                if (stringStatus != null)
                {
                    return stringStatus;
                }

                doc = new XPathDocument(new System.IO.StringReader(stringBook));
                navigate = doc.CreateNavigator();
                // A missing STATUS node makes .Value throw. The catch reports it, and both out
                // values are still Error.
                stringBookStatus = navigate.SelectSingleNode(@"BOOKCOLLECTION/BOOK/STATUS").Value;

                // Preview statuses are not mapped, so a book in preview keeps OldBookStatus =
                // Error.
                switch (stringBookStatus.ToUpper())
                {
                    // The stored text is upper-cased before matching, so "Book Generation In
                    // Progress", as GenerateBook writes it, maps to BookGenerationInProgress.
                    case "BOOK GENERATION IN PROGRESS":
                        OldBookStatus = BookStatus.BookGenerationInProgress;
                        break;
                    case "PROOF GENERATION IN PROGRESS":
                        OldBookStatus = BookStatus.ProofGenerationInProgress;
                        break;
                    case "BOOK GENERATED":
                        OldBookStatus = BookStatus.BookGenerated;
                        break;
                    case "PROOF GENERATED":
                        OldBookStatus = BookStatus.ProofGenerated;
                        break;
                    // A stored "Error" maps to the same value as the starting default, so
                    // OldBookStatus alone cannot tell an errored book from an unmapped status.
                    case "ERROR":
                        OldBookStatus = BookStatus.Error;
                        break;
                    default:
                        break;
                }

                // The total includes every artwork on an included spread, whatever its status,
                // including Draft and preview states.
                objNodeIter = navigate.Select(@"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK");


                // The counts cover only artworks on spreads that are not excluded from generation.
                int ITOTALCOUNT = objNodeIter.Count;
                // Success means ARTWORK GENERATED or PROOF GENERATED, compared case-insensitively
                // through translate. PREVIEW GENERATED does not count.
                objNodeIter = navigate.Select(@"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK[(ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ARTWORK GENERATED']) or
                    (ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'PROOF GENERATED'])]");

                // Errors count artworks whose upper-cased status is exactly ERROR.
                int ISUCCESSCOUNT = objNodeIter.Count;
                objNodeIter = navigate.Select(@"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ERROR']]");

                int IERRORCOUNT = objNodeIter.Count;
                // Only one kind of in-progress artwork is counted. While any artwork is in artwork
                // generation, artworks in proof generation are left out of the processing count.
                int IPROCESSINGCOUNT = 0;

                // Artwork generation in progress takes priority. Otherwise the book is assumed to
                // be proof generation in progress, even when nothing is processing.
                if (navigate.SelectSingleNode("BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ARTWORK GENERATION IN PROGRESS']]") != null)
                {
                    // The same expression is evaluated again with Select to obtain the count.
                    objNodeIter = navigate.Select(@"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ARTWORK GENERATION IN PROGRESS']]");
                    IPROCESSINGCOUNT = objNodeIter.Count;
                    NewBookStatus = BookStatus.BookGenerationInProgress;

                }
                else
                {
                    // The count may be zero here, for example when every artwork is Draft, yet
                    // NewBookStatus is still set to ProofGenerationInProgress.
                    objNodeIter = navigate.Select(@"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'PROOF GENERATION IN PROGRESS']]");
                    IPROCESSINGCOUNT = objNodeIter.Count;
                    NewBookStatus = BookStatus.ProofGenerationInProgress;
                }

                // A single errored artwork makes the whole book Error, whatever the other counts
                // are.
                if (IERRORCOUNT > 0)
                    NewBookStatus = BookStatus.Error;
                else
                {
                    // When every artwork has succeeded, the book counts as BookGenerated if any
                    // artwork reached "ARTWORK GENERATED", and ProofGenerated otherwise. A book
                    // with no artworks has counts of 0 = 0 and becomes ProofGenerated.
                    if (ITOTALCOUNT == ISUCCESSCOUNT)
                    {
                        // Example: four artworks with statuses Artwork Generated, Proof Generated,
                        // Proof Generated and Artwork Generated give success 4 = total 4, and the
                        // ARTWORK GENERATED match makes the book BookGenerated. When some artworks
                        // are neither finished nor errored, the in-progress value chosen above
                        // stays.
                        if (navigate.SelectSingleNode("BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK[(ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ARTWORK GENERATED'])]") != null)
                            NewBookStatus = BookStatus.BookGenerated;
                        else
                            NewBookStatus = BookStatus.ProofGenerated;
                    }
                }

                // MODIFIEDON is built from DateTime.Now in local time as separate DAY, MONTH,
                // YEAR, HOUR, MINUTE and SECOND elements, not through CurrentDateTimeToXml.
                objSbArtworkCountsValue = new StringBuilder();
                objSbArtworkCountsValue.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND>",
                    DateTime.Now.Day.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(),
                    DateTime.Now.Hour.ToString(), DateTime.Now.Minute.ToString(), DateTime.Now.Second.ToString());

                objSbArtworkCounts = new StringBuilder();
                // The counts are stored "$"-separated as success$processing$error$total. For
                // example, 3 done, 1 running and 0 failed out of 4 gives "3$1$0$4".
                objSbArtworkCounts.AppendFormat("{0}${1}${2}${3}", ISUCCESSCOUNT, IPROCESSINGCOUNT, IERRORCOUNT, ITOTALCOUNT);

                StringBuilder objSbBook = new StringBuilder();
                // Placeholders: {0} the "$"-separated counts, {1} BookID and {2} the date parts.
                // The BOOK element is closed after the status elements are added.
                objSbBook.AppendFormat(@"<BOOK>
                                            <BOOKID>{1}</BOOKID>
                                            <MODIFIEDON>{2}</MODIFIEDON>
                                            <ARTWORKCOUNTS>{0}</ARTWORKCOUNTS>
                                    ", objSbArtworkCounts.ToString(), BookID, objSbArtworkCountsValue.ToString());
                // The generated states write no STATUS, so the stored status is left unchanged.
                // Only the counts and MODIFIEDON are updated.
                if (NewBookStatus == BookStatus.BookGenerationInProgress)
                {
                    objSbBook.Append("<STATUS>Book Generation In Progress</STATUS>");
                    objSbBook.Append("<DISPLAYSTATUS>" + objArtworkProducerCommon.GetDisplayStatus("Book", "Book Generation In Progress", out strStrDisplayStatus) + "</DISPLAYSTATUS>");
                }
                else if (NewBookStatus == BookStatus.ProofGenerationInProgress)
                {
                    objSbBook.Append("<STATUS>Proof Generation In Progress</STATUS>");
                    objSbBook.Append("<DISPLAYSTATUS>" + objArtworkProducerCommon.GetDisplayStatus("Book", "Proof Generation In Progress", out strStrDisplayStatus) + "</DISPLAYSTATUS>");
                }
                else if (NewBookStatus == BookStatus.Error)
                {
                    // The text "Error" written here maps back to BookStatus.Error on the next
                    // call.
                    objSbBook.Append("<STATUS>Error</STATUS>");
                    objSbBook.Append("<DISPLAYSTATUS>" + objArtworkProducerCommon.GetDisplayStatus("Book", "Error", out strStrDisplayStatus) + "</DISPLAYSTATUS>");
                }
                objSbBook.Append("</BOOK>");

                stringBook = objSbBook.ToString();

                // The update result becomes the return value. The out statuses are already set
                // whether or not the update succeeds.
                stringStatus = ArtworkProducerEngine.CreateAndUpdateData(ref stringBook, "UPDATEDATA", this.UserID, this.Language, this.TenantName);
            }
            catch (Exception ex)
            {
                string ss = ex.Message;
                // An exception after the status switch leaves OldBookStatus mapped and
                // NewBookStatus at whatever value had been reached.
                objErrorCommon.AppendError("APENGINE_BOOK_STATUS_UPDATE_FAILED", this.GetType().ToString(), "CalculateBookGenerationProgress", ex, null);
                stringStatus = objErrorCommon.ErrorCollectionXML;
            }

            return stringStatus;
        }

        /// <summary>
        /// Verifies the Book Preview Generation Progress
        /// </summary>
        /// <param name="BookID">BookID</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string VerifyBookPreviewGenerationProgress(string BookID)
        {
            // Rolls up preview generation. While any included artwork is still in preview
            // generation, the book is marked as such. Otherwise artworks in PREVIEW GENERATED are
            // batch-reset to Draft and the book returns to Draft. Artworks in other statuses are
            // left untouched and do not affect the outcome.
            XPathDocument doc = null;
            XPathNavigator navigate = null;
            XPathNodeIterator objNodeIter = null;
            StringBuilder objSbArtworkCountsValue = null;
            StringBuilder objSbModelInfo = null;
            string stringBook = null;
            string stringStatus = null;
            // The starting Error value is replaced by one of the two preview values before it is
            // used.
            BookStatus newBookstatus = BookStatus.Error;
            ArtworkProducerCommon objArtworkProducerCommon = null;
            string strStrDisplayStatus = null;
            string strArtworkids = null;
            Operation objOperation;
            string stringOperationQueueXML = null;
            StringBuilder objSbArtworkXml = null;

            try
            {
                objArtworkProducerCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName, this.SolutionName);
                objSbModelInfo = new StringBuilder();
                // This is the same search as CalculateBookGenerationProgress, returning BOOKID,
                // STATUS and the included artworks with their IDs and statuses.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>BOOK</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>BOOKID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>BOOKID</FIELDNAME>
                                                        <ALIAS>BOOKID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                        <ALIAS>STATUS</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='BOOK_SPREAD'>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>EXCLUDEWHILEGENERATION</EXPRESSION>
                                                            <OPERATOR>NOTEQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SPREADID</FIELDNAME>
                                                            <ALIAS>SPREADID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SPREAD_ARTWORK'>
                                                        <SELECTLIST>
                                                           <EXPRESSION>
                                                                <FIELDNAME>ARTWORKID</FIELDNAME>
                                                                <ALIAS>ARTWORKID</ALIAS>
                                                           </EXPRESSION>
                                                           <EXPRESSION>
                                                                <FIELDNAME>ARTWORKSTATUS</FIELDNAME>
                                                                <ALIAS>ARTWORKSTATUS</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                          </SEARCH>", BookID);

                OMInterface objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                stringStatus = objOMIntf.GetHierarchialData(objSbModelInfo.ToString(), ref stringBook);

                if (stringStatus != null)
                {
                    return stringStatus;
                }

                doc = new XPathDocument(new System.IO.StringReader(stringBook));
                navigate = doc.CreateNavigator();
                // A missing STATUS node throws here, before any update is sent.
                string stringBookStatus = navigate.SelectSingleNode(@"BOOKCOLLECTION/BOOK/STATUS").Value;

                // While any artwork is still previewing, the book stays in progress. Once none
                // are, the finished preview artworks and the book go back to Draft.
                if (navigate.SelectSingleNode("BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'PREVIEW GENERATION IN PROGRESS']]") != null)
                {
                    // One artwork still in preview generation is enough to keep the book in
                    // progress, whatever the others hold.
                    newBookstatus = BookStatus.PreviewGenerationInProgress;

                }
                else
                {
                    newBookstatus = BookStatus.PreviewGenerated;
                }

                // The batch reset runs only once no artwork is left in preview generation, so
                // artworks finishing early stay PREVIEW GENERATED until the last one finishes.
                if (newBookstatus == BookStatus.PreviewGenerated)
                {
                    // The selection is case-insensitive through translate, so "Preview Generated"
                    // and "PREVIEW GENERATED" are both reset.
                    objNodeIter = navigate.Select(@"BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'PREVIEW GENERATED']]");
                    objSbArtworkXml = new StringBuilder();

                    while (objNodeIter.MoveNext())
                    {
                        // This builds an IN list of the form "(id1,id2,...)" from the finished
                        // preview artworks.
                        if (objSbArtworkXml.ToString() == "")
                        {
                            // For artworks 101, 102 and 103 the builder grows "(101", then
                            // "(101,102", then "(101,102,103", and the closing bracket below makes
                            // "(101,102,103)".
                            objSbArtworkXml.AppendFormat("({0}", objNodeIter.Current.SelectSingleNode("ARTWORKID").Value);
                        }
                        else
                        {
                            objSbArtworkXml.AppendFormat(",{0}", objNodeIter.Current.SelectSingleNode("ARTWORKID").Value);
                        }
                    }

                    if (objSbArtworkXml.ToString() != "")
                    {
                        objSbArtworkXml.Append(")");
                    }

                    // With no finished preview artworks the builder stays empty and no batch
                    // update is sent, but the book is still set back to Draft.
                    if (!string.IsNullOrEmpty(objSbArtworkXml.ToString()))
                    {
                        StringBuilder sbArtworkInput = new StringBuilder(20);
                        sbArtworkInput.Append("<ENTITYCOLLECTION>");
                        // ForbidPartialBatchUpdate and AuthorizationRequired are both FALSE, the
                        // same settings used by the other batch updates in this class.
                        sbArtworkInput.Append("<ARTWORK ForbidPartialBatchUpdate='FALSE' AuthorizationRequired='FALSE'>");
                        sbArtworkInput.AppendFormat("<FILTERLIST><FILTER><EXPRESSION>ARTWORKID</EXPRESSION><OPERATOR>IN</OPERATOR><EXPRESSIONVALUE>{0}</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER></FILTERLIST>", objSbArtworkXml);
                        sbArtworkInput.Append("<ARTWORKSTATUS>Draft</ARTWORKSTATUS>");
                        // Unlike ResetSpreadsAndArtworks, DISPLAYSTATUS here is the localized
                        // value from GetDisplayStatus for Draft.
                        sbArtworkInput.Append("<DISPLAYSTATUS>" + objArtworkProducerCommon.GetDisplayStatus("Artwork", "Draft", out strStrDisplayStatus) + "</DISPLAYSTATUS>");
                        sbArtworkInput.Append("</ARTWORK>");
                        sbArtworkInput.Append("</ENTITYCOLLECTION>");

                        // The queue is stored in the shared OMQueueObj field and holds just this
                        // one BATCHUPDATE.
                        OMQueueObj = new OperationQueue(false);
                        objOperation = new Operation("ENTITY", "BATCHUPDATE");
                        objOperation.AddParameter("INPUTXML", sbArtworkInput.ToString());
                        OMQueueObj.AddOperation(objOperation);

                        stringOperationQueueXML = OMQueueObj.Xml;

                        OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                        // The batch update result is overwritten by the book update below, so a
                        // failure here is not reported.
                        stringStatus = OMIObj.Execute(ref stringOperationQueueXML);
                    }
                }
                // MODIFIEDON uses the same separate date-part elements from DateTime.Now as
                // CalculateBookGenerationProgress.
                objSbArtworkCountsValue = new StringBuilder();
                objSbArtworkCountsValue.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND>",
                    DateTime.Now.Day.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(),
                    DateTime.Now.Hour.ToString(), DateTime.Now.Minute.ToString(), DateTime.Now.Second.ToString());

                StringBuilder objSbBook = new StringBuilder();
                // Placeholders are {0} BookID and {1} the date parts. ARTWORKCOUNTS is not written
                // by this method.
                objSbBook.AppendFormat(@"<BOOK>
                                            <BOOKID>{0}</BOOKID>
                                            <MODIFIEDON>{1}</MODIFIEDON>                                            
                                    ", BookID, objSbArtworkCountsValue.ToString());
                // newBookstatus holds one of the two preview values here, so one of the branches
                // below adds STATUS and DISPLAYSTATUS.
                if (newBookstatus == BookStatus.PreviewGenerated)
                {
                    objSbBook.Append("<STATUS>Draft</STATUS>");
                    objSbBook.Append("<DISPLAYSTATUS>" + objArtworkProducerCommon.GetDisplayStatus("Book", "Draft", out strStrDisplayStatus) + "</DISPLAYSTATUS>");
                }
                else if (newBookstatus == BookStatus.PreviewGenerationInProgress)
                {
                    objSbBook.Append("<STATUS>Preview Generation In Progress</STATUS>");
                    objSbBook.Append("<DISPLAYSTATUS>" + objArtworkProducerCommon.GetDisplayStatus("Book", "Preview Generation In Progress", out strStrDisplayStatus) + "</DISPLAYSTATUS>");
                }


                objSbBook.Append("</BOOK>");

                stringBook = objSbBook.ToString();

                // The book update result replaces any earlier status and is what the method
                // returns.
                stringStatus = ArtworkProducerEngine.CreateAndUpdateData(ref stringBook, "UPDATEDATA", this.UserID, this.Language, this.TenantName);
            }
            catch (Exception ex)
            {
                string ss = ex.Message;
                objErrorCommon.AppendError("APENGINE_BOOK_STATUS_UPDATE_FAILED", this.GetType().ToString(), "VerifyBookPreviewGenerationProgress", ex, null);
                stringStatus = objErrorCommon.ErrorCollectionXML;
            }

            return stringStatus;

        }

        /// <summary>
        /// Update books
        /// </summary>
        /// <param name="BookXML">Book XML</param>
        /// <returns>Error XML in case of error, NULL in case of success</returns>
        public string UpdateBook(string BookXML)
        {
            // For each BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK entry in the input, makes
            // sure the format and artwork caches are prepared, then applies that entry's
            // UPDATEARTWORKXML through UpdateArtworkOnly. Failures are gathered per artwork and
            // returned as one error collection.
            string errorXML = null;
            XPathDocument objXmlDoc = null;
            XPathNavigator objXmlNavigator = null;
            XPathNodeIterator objXmlNodeItr = null;
            ArtworkEngine objArtworkEngine = null;
            string sArtworkID = null;
            string strArtworkXML = null;
            bool blnErrorOccured = false;
            ArtworkProducerCache objArtworkCache = null;
            bool blnCacheFlag = false;
            string stringArtworkFormatId = null;

            try
            {
                objErrorCommon = new ALErrorCommon();
                objXmlDoc = new XPathDocument(new System.IO.StringReader(BookXML));
                objXmlNavigator = objXmlDoc.CreateNavigator();
                // The input root must be BOOK. Any other root leaves the navigator null, the next
                // Select throws, and the catch reports it.
                objXmlNavigator = objXmlNavigator.SelectSingleNode("BOOK");
                // The path is relative to BOOK, and artworks are processed in document order.
                objXmlNodeItr = objXmlNavigator.Select("BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK");
                objArtworkEngine = new ArtworkEngine(this.SessionID, this.UserID, this.Language, this.TenantName, this.SolutionName);
                objArtworkCache = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);

                while (objXmlNodeItr.MoveNext())
                {
                    // Each ARTWORK needs FORMATID, ARTWORKID and UPDATEARTWORKXML. A missing one
                    // throws and ends the loop through the catch, after earlier artworks were
                    // already updated.
                    stringArtworkFormatId = objXmlNodeItr.Current.SelectSingleNode("FORMATID").Value;
                    sArtworkID = objXmlNodeItr.Current.SelectSingleNode("ARTWORKID").Value;
                    // UPDATEARTWORKXML is taken as InnerXml, so the artwork update is passed the
                    // child markup without the wrapper element.
                    strArtworkXML = objXmlNodeItr.Current.SelectSingleNode("UPDATEARTWORKXML").InnerXml;

                    //Validate whether Format Cache is prepared or not.
                    blnCacheFlag = objArtworkCache.ValidateFormatCache(stringArtworkFormatId);

                    // A missing format cache is prepared before the artwork cache, because the
                    // artwork cache is checked against the format cache.
                    if (blnCacheFlag)
                    {
                        // With the format cache present, the artwork cache is rebuilt only if it
                        // no longer matches that format cache.
                        blnCacheFlag = objArtworkCache.ValidateArtworkCacheWithFormatCache(sArtworkID, stringArtworkFormatId);
                        if (!blnCacheFlag)
                        {
                            objArtworkCache.PrepareArtworkCache(sArtworkID, "EDIT");
                        }
                    }
                    else
                    {
                        // A missing format cache means the artwork cache is rebuilt too, without
                        // checking it first.
                        objArtworkCache.PrepareFormatCache(stringArtworkFormatId);
                        objArtworkCache.PrepareArtworkCache(sArtworkID, "EDIT");
                    }

                    // The start log entry is written once per artwork, inside the loop.
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Book.cs", SessionID.ToString(), "Engine UpdateBookArtwork Starts");

                    // errorXML is cleared before each call so a failure from the previous artwork
                    // is not carried forward.
                    errorXML = null;
                    // The artwork XML is passed by ref, and it is reloaded from the input for the
                    // next artwork.
                    errorXML = objArtworkEngine.UpdateArtworkOnly(sArtworkID, ref strArtworkXML, true);

                    // A failure on one artwork is recorded and the loop continues with the rest.
                    // All failures are returned together at the end.
                    if (errorXML != null)
                    {
                        objErrorCommon.AppendError("APENGINE_BOOK_UPDATEBOOK_FAILED", this.GetType().ToString(), "UpdateBook", null, errorXML);
                        blnErrorOccured = true;
                    }
                }

                // errorXML holds only the last artwork's result, so this flag is what reports an
                // earlier failure that was followed by a success.
                if (blnErrorOccured)
                {
                    errorXML = objErrorCommon.ErrorCollectionXML;
                }

            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_UPDATEBOOK_FAILED", this.GetType().ToString(), "UpdateBook", exc, null);
                errorXML = objErrorCommon.ErrorCollectionXML;
            }

            return errorXML;
        }

        /// <summary>
        /// Populates the book options and invokes the media job.
        /// </summary>
        /// <param name="BookID">Book ID</param>
        /// <param name="TaxonomyDataXML">Taxanomy Data</param>
        /// <param name="OptionMode">Option mode</param>
        /// <param name="IsJobStamped">True if a preview generation job was stamped</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string PopulateOptionsAndGenerateBook(string BookID, string TaxonomyDataXML, string OptionMode, out bool IsJobStamped)
        {
            // Auto-populates options on every artwork of the included spreads and marks unchanged
            // or failed artworks Preview Generated. If any artwork changed successfully, it stamps
            // preview jobs through GenerateBook. IsJobStamped becomes true only when that
            // GenerateBook call returns null.
            StringBuilder objSbModelInfo = null;
            OMInterface objForm = null;
            string stringFacetData = null;
            string errorXML = null;
            XPathDocument objArtworkFacetDataXPathDoc = null;
            XPathNavigator objArtworkFacetDataXPathNav = null;
            XPathNodeIterator objXPathNodeItr = null;
            string stringArtworkID = null;

            ArtworkEngine objArtworkEngine = null;
            bool blnIsModified = false;
            bool blnExecuteJob = false;

            // The out flag is set first so it has a value on every return path, including
            // exceptions.
            IsJobStamped = false;

            try
            {
                #region Auditing
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine PopulateOptionsAndGenerateBook Starts");
                #endregion

                objSbModelInfo = new StringBuilder(40);
                // Placeholders: {0} BookID, {1} Language, {2} TenantName, {3} UserID and {4}
                // SessionID. Spreads with EXCLUDEWHILEGENERATION=1 are left out, so their artworks
                // are not populated.
                objSbModelInfo.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>BOOK</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>BOOKID</FIELDNAME>
				                                            <ALIAS>BOOKID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
		                                            <FILTERLIST>
                                                        <FILTER>
				                                            <EXPRESSION>BOOKID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                            
			                                            </FILTER>
		                                            </FILTERLIST>
		                                            <RELATIONSHIP NAME='BOOK_SPREAD'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>SPREADID</FIELDNAME>
					                                            <ALIAS>SPREADID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
				                                                <EXPRESSION>EXCLUDEWHILEGENERATION</EXPRESSION>
				                                                <OPERATOR>NOTEQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                            
			                                                </FILTER>
		                                                </FILTERLIST>
			                                            <RELATIONSHIP NAME='SPREAD_ARTWORK'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ARTWORKID</FIELDNAME>
						                                            <ALIAS>ARTWORKID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
	                                            </TARGETENTITY>
                                                <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                            </SEARCH>", BookID, Language, TenantName, UserID, SessionID);

                objForm = new OMInterface(this.UserID, this.Language, this.TenantName);
                errorXML = objForm.GetHierarchialData(objSbModelInfo.ToString(), ref stringFacetData);

                // A read error or an empty result skips the loop. blnExecuteJob stays false, and
                // the read error is returned.
                if (errorXML == null && !string.IsNullOrEmpty(stringFacetData))
                {
                    objArtworkFacetDataXPathDoc = new XPathDocument(new System.IO.StringReader(stringFacetData));
                    objArtworkFacetDataXPathNav = objArtworkFacetDataXPathDoc.CreateNavigator();
                    // A result without BOOKCOLLECTION/BOOK leaves the navigator null, and the next
                    // Select throws into the catch.
                    objArtworkFacetDataXPathNav = objArtworkFacetDataXPathNav.SelectSingleNode("BOOKCOLLECTION/BOOK");
                    objXPathNodeItr = objArtworkFacetDataXPathNav.Select("BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK");
                    objArtworkEngine = new ArtworkEngine(this.SessionID, (this.UserID), this.Language, this.TenantName, this.SolutionName);

                    //loop thru artworks
                    while (objXPathNodeItr.MoveNext())
                    {
                        stringArtworkID = objXPathNodeItr.Current.SelectSingleNode("ARTWORKID").Value;
                        blnIsModified = false;
                        // errorXML is overwritten for each artwork, so after the loop it holds
                        // only the last artwork's result. That result is returned when no job
                        // runs.
                        errorXML = objArtworkEngine.AutoPopulateOptions(stringArtworkID, null, TaxonomyDataXML, true, OptionMode, out blnIsModified);

                        // If there was no change in Artwork structure, then update Artwork status to preview generated.
                        if (!blnIsModified)
                        {
                            // Setting Preview Generated keeps this artwork out of the job, because
                            // GenerateBook's preview query skips artworks already in that status.
                            ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Preview Generated", stringArtworkID);
                        }
                        else if (errorXML == null)//Having modification and Autopopulate was success.
                        {
                            // One changed and successful artwork is enough to run the preview job
                            // for the book.
                            blnExecuteJob = true;
                        }
                        else //Having modification but there was error while autopopulate.
                        {
                            // A changed artwork whose population failed is also moved to Preview
                            // Generated, so GenerateBook does not stamp a job for it.
                            ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Preview Generated", stringArtworkID);
                        }
                    }
                }


                if (blnExecuteJob)
                {
                    // BookID must parse as ulong here. A bad value throws and is reported through
                    // the catch.
                    ulong StringBookID = ulong.Parse(BookID);
                    // With the preview job type, GenerateBook sets the book to Preview Generation
                    // In Progress and stamps jobs only for artworks not yet Preview Generated.
                    // JobSubType is passed as null.
                    errorXML = GenerateBook(StringBookID, "PREVIEW GENERATION JOB", null);
                    if (errorXML == null)
                        IsJobStamped = true;
                }


            }
            catch (Exception exc)
            {
                // The error entry records both the exception and any error XML gathered before it.
                objErrorCommon.AppendError("APENGINE_BOOK_POPULATEOPTIONSANDGENERATEBOOK_EXCEPTION", this.GetType().ToString(), "PopulateOptionsAndGenerateBook", exc, errorXML);
                errorXML = objErrorCommon.ErrorCollectionXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine PopulateOptionsAndGenerateBook Ends");
            }

            return errorXML;
        }

        /// <summary>
        /// Updates the book for different DAM changes like withdrawal and archiving
        /// </summary>
        /// <param name="BookID">Book ID</param>
        /// <param name="TaxonomyDataXML">Taxanomy Data</param>
        /// <param name="UpdatedList">List of updates</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string UpdateBookWithDAMChanges(string BookID, string TaxonomyDataXML, ref string UpdatedList)
        {
            // Follows the same flow as PopulateOptionsAndGenerateBook, except that each artwork is
            // updated for DAM changes and a change is detected from NEW_UPDATES in UpdatedList.
            // After the preview job, the book's REGENERATE flag is set to 0.
            StringBuilder objSbModelInfo = null;
            OMInterface objForm = null;
            string stringFacetData = null;
            string errorXML = null;
            XPathDocument objArtworkFacetDataXPathDoc = null;
            XPathNavigator objArtworkFacetDataXPathNav = null;
            XPathNodeIterator objXPathNodeItr = null;
            string stringArtworkID = null;

            ArtworkEngine objArtworkEngine = null;
            bool blnIsModified = false;
            bool blnExecuteJob = false;

            // UpdatedList starts empty, so any text in it comes from the artwork update calls
            // below.
            UpdatedList = "";

            try
            {
                #region Auditing
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine UpdateBookForDAMChanges Starts");
                #endregion

                objSbModelInfo = new StringBuilder(40);
                objSbModelInfo.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>BOOK</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>BOOKID</FIELDNAME>
				                                            <ALIAS>BOOKID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
		                                            <FILTERLIST>
                                                        <FILTER>
				                                            <EXPRESSION>BOOKID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                            
			                                            </FILTER>
		                                            </FILTERLIST>
		                                            <RELATIONSHIP NAME='BOOK_SPREAD'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>SPREADID</FIELDNAME>
					                                            <ALIAS>SPREADID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
				                                                <EXPRESSION>EXCLUDEWHILEGENERATION</EXPRESSION>
				                                                <OPERATOR>NOTEQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                            
			                                                </FILTER>
		                                                </FILTERLIST>
			                                            <RELATIONSHIP NAME='SPREAD_ARTWORK'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ARTWORKID</FIELDNAME>
						                                            <ALIAS>ARTWORKID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
	                                            </TARGETENTITY>
                                                <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                            </SEARCH>", BookID, Language, TenantName, UserID, SessionID);

                objForm = new OMInterface(this.UserID, this.Language, this.TenantName);
                errorXML = objForm.GetHierarchialData(objSbModelInfo.ToString(), ref stringFacetData);

                // A read error or an empty result skips the artwork loop, and the read error is
                // returned.
                if (errorXML == null && !string.IsNullOrEmpty(stringFacetData))
                {
                    objArtworkFacetDataXPathDoc = new XPathDocument(new System.IO.StringReader(stringFacetData));
                    objArtworkFacetDataXPathNav = objArtworkFacetDataXPathDoc.CreateNavigator();
                    objArtworkFacetDataXPathNav = objArtworkFacetDataXPathNav.SelectSingleNode("BOOKCOLLECTION/BOOK");
                    objXPathNodeItr = objArtworkFacetDataXPathNav.Select("BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK");
                    objArtworkEngine = new ArtworkEngine(this.SessionID, (this.UserID), this.Language, this.TenantName, this.SolutionName);

                    //loop thru artworks
                    while (objXPathNodeItr.MoveNext())
                    {
                        // UpdatedList is shared across artworks by ref, so NEW_UPDATES left by one
                        // artwork is still present when later artworks are checked.
                        stringArtworkID = objXPathNodeItr.Current.SelectSingleNode("ARTWORKID").Value;
                        // UpdatedList is passed by ref to each artwork in turn, so it reflects
                        // whatever the artwork update calls leave in it.
                        errorXML = objArtworkEngine.UpdateArtworkForDAMChanges(stringArtworkID, TaxonomyDataXML, true, ref UpdatedList);

                        // blnIsModified is never reset inside the loop. After the first artwork
                        // reports NEW_UPDATES, every later artwork is treated as modified.
                        if (!string.IsNullOrEmpty(UpdatedList) && UpdatedList.Contains("NEW_UPDATES"))
                        {
                            blnIsModified = true;
                        }

                        // If there was no change in Artwork structure, then update Artwork status to preview generated.
                        if (!blnIsModified)
                        {
                            // Artworks judged unchanged are moved to Preview Generated so that the
                            // preview job skips them.
                            ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Preview Generated", stringArtworkID);
                        }
                        else if (errorXML == null)//Having modification and update was success.
                        {
                            // A successful update on an artwork judged modified is enough to run
                            // the book's preview job below.
                            blnExecuteJob = true;
                        }
                        else //Having modification but there was error while updating.
                        {
                            ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Preview Generated", stringArtworkID);
                        }
                    }
                }

                if (blnExecuteJob)
                {
                    // BookID must parse as a ulong. A bad value throws and is reported through the
                    // catch.
                    ulong StringBookID = ulong.Parse(BookID);
                    // The GenerateBook result is overwritten by the REGENERATE reset, so only the
                    // reset's error is returned.
                    errorXML = GenerateBook(StringBookID, "PREVIEW GENERATION JOB", null);

                    // REGENERATE is written as 0 whether or not GenerateBook succeeded.
                    string strInput = "<BOOK><BOOKID>" + StringBookID + "</BOOKID><REGENERATE>0</REGENERATE></BOOK>";
                    // The reset's result is what the method returns.
                    errorXML = ArtworkProducerEngine.CreateAndUpdateData(ref strInput, "UPDATEDATA", System.Convert.ToUInt64(this.UserID), this.Language, this.TenantName);

                }
            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_POPULATEOPTIONSANDGENERATEBOOK_EXCEPTION", this.GetType().ToString(), "PopulateOptionsAndGenerateBook", exc, errorXML);
                errorXML = objErrorCommon.ErrorCollectionXML;
            }
            finally
            {
                // The end log entry is written on every path.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine PopulateOptionsAndGenerateBook Ends");
            }

            return errorXML;
        }

        /// <summary>
        /// Reorders the spreads
        /// </summary>
        /// <param name="BookID">Book ID</param>
        /// <param name="CommaSepratedSpreadIDs">SpreadIDs Comma Sepraed In Order</param>
        /// <returns>Error XML in case of error, NULL in case of success</returns>
        public string ReorderSpreads(string BookID, string CommaSepratedSpreadIDs)
        {
            // Reads every spread of the book with its SPREADORDER and gives each listed spread its
            // 1-based position in the comma list. One UPDATEDATA for the book carries only the
            // spreads whose order changes.
            string errorXML = null;
            Operation objOperation = null;
            StringBuilder objSbModelInfo = null;
            string stringSpreadDataXML = null;
            XPathDocument objXmlDoc = null;
            XPathNavigator objXmlRootNavigator = null;
            XPathNavigator objBookNav = null;
            XPathNodeIterator objXmlNodeIterSpread = null;
            ALEngineError objError = null;
            char[] csep = new char[] { ',' };
            StringCollection objSplitSpreadID = null;
            int iOldOrder = 0;
            int iNewOrder = 0;
            StringBuilder objSbBookXML = null;
            string stringSpreadID = null;

            try
            {
                objError = new ALEngineError();
                objSbModelInfo = new StringBuilder(100);
                objSbBookXML = new StringBuilder(100);
                // A single UPDATEDATA on the book is queued, with the spread changes nested as
                // MODIFIED spreads.
                OperationQueue objOperationQueue = new OperationQueue(true);

                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName); //Instance for OMInterface

                objSplitSpreadID = new StringCollection();  // Place each spread ID into a string array
                // Empty entries are dropped, so "10,,20" gives two IDs. Whitespace is kept, so "
                // 20" will not match "20".
                objSplitSpreadID.AddRange(CommaSepratedSpreadIDs.Split(csep, StringSplitOptions.RemoveEmptyEntries));

                // Prepare Model Information.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>BOOK</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>BOOKID</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>BOOKID</FIELDNAME>
                                                                <ALIAS>BOOKID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>NAME</FIELDNAME>
                                                                <ALIAS>NAME</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='BOOK_SPREAD'>
                                                            <SELECTLIST>
                                                               <EXPRESSION>
                                                                    <FIELDNAME>SPREADID</FIELDNAME>
                                                                    <ALIAS>SPREADID</ALIAS>
                                                               </EXPRESSION>
                                                               <EXPRESSION>
                                                                    <FIELDNAME>SPREADORDER</FIELDNAME>
                                                                    <ALIAS>SPREADORDER</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                     </TARGETENTITY>
                                                </SEARCH>
", this.UserID, this.TenantName, this.Language, BookID);

                // This search has no EXCLUDEWHILEGENERATION filter, so excluded spreads are
                // matched and reordered too.
                errorXML = OMIObj.GetHierarchialData(objSbModelInfo.ToString(), ref stringSpreadDataXML);

                if (errorXML != null)
                {
                    objError.AppendError("ARTWORKPRODUCERENGINE_BOOK_READ_FAILED", this.GetType().ToString(), "ReorderSpreads", null, errorXML);
                    return objError.ErrorCollectionXML;
                }

                objXmlDoc = new XPathDocument(new System.IO.StringReader(stringSpreadDataXML));

                objXmlRootNavigator = objXmlDoc.CreateNavigator();

                // The book must exist and have a NAME. Otherwise the navigator or the name is
                // null, and the exception is reported as a reordering failure.
                objBookNav = objXmlRootNavigator.SelectSingleNode("BOOKCOLLECTION/BOOK");
                // Spreads are visited in result order. The new order comes from the comma list,
                // not from this order.
                objXmlNodeIterSpread = objBookNav.Select("BOOK_SPREAD/SPREAD");

                // The book name is read back and sent again, escaped, with the spread order
                // changes.
                objSbBookXML.Append("<BOOK><BOOKID>" + BookID + "</BOOKID><NAME>" + ALCommon.TrimAndReplaceSpecialChars(objBookNav.SelectSingleNode("NAME").Value) + "</NAME>");
                objSbBookXML.Append("<BOOK_SPREAD TYPE='RELATION'>");

                while (objXmlNodeIterSpread.MoveNext())
                {
                    stringSpreadID = objXmlNodeIterSpread.Current.SelectSingleNode("SPREADID").Value;
                    // SPREADORDER must parse as an int. An empty or non-numeric value throws.
                    iOldOrder = Convert.ToInt32(objXmlNodeIterSpread.Current.SelectSingleNode("SPREADORDER").Value);

                    // Matching compares exact strings against the trimmed-free list entries, as
                    // for DeleteSpreads.
                    if (objSplitSpreadID.Contains(stringSpreadID))
                    {
                        // The new order is 1-based and follows the position in the comma list. For
                        // "30,10,20", spread 30 gets 1, 10 gets 2 and 20 gets 3. An ID that
                        // appears twice takes its first position.
                        iNewOrder = objSplitSpreadID.IndexOf(stringSpreadID) + 1;
                        // Only spreads whose order actually changes are sent. Spreads missing from
                        // the list keep their old order, which can leave two spreads with the same
                        // order value.
                        if (iOldOrder != iNewOrder)
                        {
                            objSbBookXML.Append("<SPREAD MODIFIED='TRUE'><SPREADID>" + stringSpreadID + "</SPREADID><SPREADORDER>" + iNewOrder + "</SPREADORDER></SPREAD>");
                        }
                    }
                }

                // When no order changed, an empty BOOK_SPREAD relation is still sent along with
                // the book ID and name.
                objSbBookXML.Append("</BOOK_SPREAD>");
                objSbBookXML.Append("</BOOK>");

                objOperation = new Operation("ENTITY", "UPDATEDATA");

                objOperation.AddParameter("INPUTXML", objSbBookXML.ToString());
                objOperationQueue.AddOperation(objOperation);

                string stringOperationQueueXML = objOperationQueue.Xml;
                // The same OMIObj instance that read the spreads runs the update.
                errorXML = OMIObj.Execute(ref stringOperationQueueXML);

                if (errorXML != null)
                {
                    // A read failure goes to the local objError, while an update failure or
                    // exception goes to the shared objErrorCommon.
                    objErrorCommon.AppendError("APENGINE_BOOK_SPREADREORDERING_FAILED", this.GetType().ToString(), "ReorderSpreads", null, errorXML);
                    errorXML = objErrorCommon.ErrorCollectionXML;
                    return errorXML;
                }
            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_SPREADREORDERING_FAILED", this.GetType().ToString(), "ReorderSpreads", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine ReorderSpreads Ends");
            }

            return null;
        }

        /// <summary>
        /// Resets the Spreads & Artworks.
        /// </summary>
        /// <param name="SpreadList">Comma seperated list of spread IDs</param>
        /// <param name="ArtworkList">Comma seperated list of Artwork IDs</param>
        /// <returns>Error XML in case of error, NULL in case of success</returns>
        public string ResetSpreadsAndArtworks(string SpreadList, string ArtworkList)
        {
            // Puts the given spreads back into generation and sets the given artworks to Draft in
            // one batch update. An empty list skips its step, and with both lists empty null is
            // returned.
            string errorXML = null;
            Operation objOperation = null;
            StringBuilder objSbArtworkXml = null;

            try
            {
                // Spreads are included first. The artworks are reset only if that succeeds.
                if (!string.IsNullOrEmpty(SpreadList))
                {
                    // Include Spread
                    errorXML = IncludeExcludeSpreads("INCLUDE", SpreadList);
                }

                // errorXML is still null when SpreadList was empty, so the artwork reset goes
                // ahead.
                if (errorXML == null)
                {
                    // Set Artwork status to "Draft"
                    if (!string.IsNullOrEmpty(ArtworkList))
                    {


                        // The BATCHUPDATE filters artworks by ID and writes the same status to all
                        // of them in one operation.
                        objSbArtworkXml = new StringBuilder(20);
                        objSbArtworkXml.Append("<ENTITYCOLLECTION>");
                        objSbArtworkXml.Append("<ARTWORK ForbidPartialBatchUpdate='FALSE' AuthorizationRequired='FALSE'>");
                        // ArtworkList goes straight into the IN filter, so it must already be in
                        // the form the filter expects.
                        objSbArtworkXml.AppendFormat("<FILTERLIST><FILTER><EXPRESSION>ARTWORKID</EXPRESSION><OPERATOR>IN</OPERATOR><EXPRESSIONVALUE>{0}</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER></FILTERLIST>", ArtworkList);
                        objSbArtworkXml.Append("<ARTWORKSTATUS>Draft</ARTWORKSTATUS>");
                        // DISPLAYSTATUS is written as the literal text Draft, not through
                        // GetDisplayStatus.
                        objSbArtworkXml.Append("<DISPLAYSTATUS>Draft</DISPLAYSTATUS>");
                        objSbArtworkXml.Append("</ARTWORK>");
                        objSbArtworkXml.Append("</ENTITYCOLLECTION>");
                        // The queue is created with false, as for the other batch updates in this
                        // class.
                        OperationQueue objOperationQueue = new OperationQueue(false);
                        objOperation = new Operation("ENTITY", "BATCHUPDATE");

                        objOperation.AddParameter("INPUTXML", objSbArtworkXml.ToString());
                        objOperationQueue.AddOperation(objOperation);

                        string stringOperationQueueXML = objOperationQueue.Xml;

                        OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                        errorXML = OMIObj.Execute(ref stringOperationQueueXML);

                        if (errorXML != null)
                        {
                            objErrorCommon.AppendError("APENGINE_BOOK_RESETSPREADSANDARTWORKS_FAILED", this.GetType().ToString(), "ResetSpreadsAndArtworks", null, errorXML);
                            errorXML = objErrorCommon.ErrorCollectionXML;
                        }
                    }
                }
                else
                {
                    // The include failure is already an error collection from
                    // IncludeExcludeSpreads. Because that method replaced objErrorCommon, this
                    // reset-failed entry is appended to the same collector.
                    objErrorCommon.AppendError("APENGINE_BOOK_RESETSPREADSANDARTWORKS_FAILED", this.GetType().ToString(), "ResetSpreadsAndArtworks", null, errorXML);
                    errorXML = objErrorCommon.ErrorCollectionXML;
                }


                // Null is returned when neither step reported an error.
                return errorXML;
            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_RESETSPREADSANDARTWORKS_FAILED", this.GetType().ToString(), "ResetSpreadsAndArtworks", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Deletes the Spreads
        /// </summary>
        /// <param name="BookID">Book ID</param>
        /// <param name="SpreadCollectionXML">Spread Collection</param> 
        /// <returns>Error XML in case of error, NULL in case of success</returns>
        public string DeleteSpreads(string BookID, string SpreadCollectionXML)
        {
            // Deletes the listed spreads of a book and closes the gaps in SPREADORDER that they
            // leave. DELETE operations for listed spreads and relative UPDATE operations for later
            // spreads go into one queue and run with one Execute.
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string stringOperationQueueXML = null;
            OMInterface objOMIntf = null;
            string errorXML = null;
            XPathDocument objXmlDoc = null;
            XPathNavigator objXmlNavigator = null;
            XPathNodeIterator objXmlNodeItr = null;
            string stringSpreadID = null;
            StringCollection objSpreadsToBeDeleted = null;
            StringBuilder objSbModelInfo = null;
            string stringSpread = null;
            XPathDocument objXPathDoc = null;
            int iOrder = 0;
            string strSpread = null;

            try
            {
                objSpreadsToBeDeleted = new StringCollection();
                objOperationQueue = new OperationQueue(true);

                objErrorCommon = new ALErrorCommon();

                objXmlDoc = new XPathDocument(new System.IO.StringReader(SpreadCollectionXML));
                objXmlNavigator = objXmlDoc.CreateNavigator();
                // The IDs are collected first so each stored spread can be checked against the
                // whole set in one ordered pass.
                objXmlNodeItr = objXmlNavigator.Select("SPREADCOLLECTION/SPREAD");

                while (objXmlNodeItr.MoveNext())
                {
                    stringSpreadID = objXmlNodeItr.Current.SelectSingleNode("SPREADID").Value;

                    // Duplicate IDs are stored twice but still match only once per stored spread,
                    // so iOrder rises by one for each spread actually deleted.
                    objSpreadsToBeDeleted.Add(stringSpreadID);
                }

                objSbModelInfo = new StringBuilder(100);

                // Spreads are read in ascending SPREADORDER, which the renumbering depends on.
                // There is no EXCLUDEWHILEGENERATION filter, so excluded spreads are renumbered
                // too.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>BOOK</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>BOOKID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>BOOKID</FIELDNAME>
                                                        <ALIAS>BOOKID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='BOOK_SPREAD'>
                                                    <SORTLIST>
			                                            <SORTEXPRESSION>
				                                            <SORTORDER>ASC</SORTORDER>
				                                            <COLUMNNAME>SPREADORDER</COLUMNNAME>
			                                            </SORTEXPRESSION>
		                                            </SORTLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SPREADID</FIELDNAME>
                                                            <ALIAS>SPREADID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                          </SEARCH>", BookID);

                objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                errorXML = objOMIntf.GetHierarchialData(objSbModelInfo.ToString(), ref stringSpread);

                // A read error is returned unchanged, without a deletion-failed entry.
                if (errorXML != null)
                {
                    return errorXML;
                }

                objXPathDoc = new XPathDocument(new System.IO.StringReader(stringSpread));

                objXmlNavigator = objXPathDoc.CreateNavigator();
                // Spreads before the first deleted one are neither updated nor deleted, because
                // iOrder is still 0 for them.
                objXmlNodeItr = objXmlNavigator.Select("BOOKCOLLECTION/BOOK/BOOK_SPREAD/SPREAD");

                while (objXmlNodeItr.MoveNext())
                {
                    stringSpreadID = objXmlNodeItr.Current.SelectSingleNode("SPREADID").Value;

                    // Spread IDs are compared as exact strings against the stored SPREADID text,
                    // so IDs with padding or leading zeros will not match.
                    if (objSpreadsToBeDeleted.Contains(stringSpreadID))
                    {

                        // A spread ID given in the input but not found in this book is neither
                        // deleted nor counted.
                        objOperation = new Operation("ENTITY", "DELETE");
                        objOperation.AddParameter("ENTITYID", stringSpreadID);
                        objOperation.AddParameter("ENTITYTYPENAME", "SPREAD");

                        objOperationQueue.AddOperation(objOperation);
                        // This counts the deleted spreads seen so far. The query sorts spreads by
                        // SPREADORDER ascending, so every later survivor shifts down by this
                        // amount.
                        iOrder++;
                    }
                    else if (iOrder > 0)
                    {
                        // The SPREADORDER value is the expression text "SPREADORDER - n", where n
                        // is the number of deleted spreads that came before this one in ascending
                        // order. With spreads at orders 1..5 and order 2 deleted, the spreads at
                        // 3, 4 and 5 become 2, 3 and 4. The update layer is expected to evaluate
                        // this against the stored value.
                        strSpread = "<SPREAD><SPREADID>" + stringSpreadID + "</SPREADID><SPREADORDER>SPREADORDER - " + iOrder + "</SPREADORDER></SPREAD>";
                        // A plain UPDATE is used, so only SPREADORDER is sent for the spread.
                        objOperation = new Operation("ENTITY", "UPDATE");
                        objOperation.AddParameter("INPUTXML", strSpread);
                        objOperationQueue.AddOperation(objOperation);
                    }
                }

                stringOperationQueueXML = objOperationQueue.Xml;

                objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                // The deletes and order updates run together through the queue created with true.
                errorXML = objOMIntf.Execute(ref stringOperationQueueXML);

                if (errorXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_BOOK_SPREADDELETION_FAILED", this.GetType().ToString(), "DeleteSpreads", null, errorXML);
                    errorXML = objErrorCommon.ErrorCollectionXML;
                    return errorXML;
                }

            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_SPREADDELETION_FAILED", this.GetType().ToString(), "DeleteSpreads", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine DeleteSpreads Ends");
            }

            return null;
        }

        /// <summary>
        /// Deletes the Spreads
        /// </summary>
        /// <param name="SpreadCollectionXML">Spread Collection</param>
        /// <returns>Error XML in case of error, NULL in case of success</returns>
        public string DeleteSpreadsOnly(string SpreadCollectionXML)
        {
            // Deletes spreads by ID without renumbering the ones that remain, after removing
            // sections named by artwork IDs. Input is SPREADCOLLECTION/SPREAD, each with a
            // SPREADID and optionally SPREAD_ARTWORK/ARTWORK/ARTWORKID.
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string stringOperationQueueXML = null;
            OMInterface objOMIntf = null;
            string errorXML = null;
            XPathDocument objXmlDoc = null;
            XPathNavigator objXmlNavigator = null;
            XPathNodeIterator objXmlNodeItr = null;
            string stringSpreadID = null;
            string stringArtworkID = null;
            ArtworkProducerCommon objArtworkProducerCommon = null;
            try
            {
                // This queue is created with false, while DeleteSpreads uses true.
                objOperationQueue = new OperationQueue(false);

                objErrorCommon = new ALErrorCommon();

                objXmlDoc = new XPathDocument(new System.IO.StringReader(SpreadCollectionXML));
                objXmlNavigator = objXmlDoc.CreateNavigator();
                objXmlNodeItr = objXmlNavigator.Select("SPREADCOLLECTION/SPREAD");
                // An empty collection queues nothing and returns null.
                if (objXmlNodeItr.Count > 0)
                {
                    while (objXmlNodeItr.MoveNext())
                    {
                        // Spreads without any artwork add nothing to the section list.
                        if (objXmlNodeItr.Current.SelectSingleNode("SPREAD_ARTWORK/ARTWORK/ARTWORKID") != null)
                        {
                            // Only the first ARTWORKID of each spread is collected for section
                            // deletion. The IDs are joined with ";".
                            stringArtworkID = stringArtworkID + objXmlNodeItr.Current.SelectSingleNode("SPREAD_ARTWORK/ARTWORK/ARTWORKID").Value + ";";
                        }

                    }

                    if (!string.IsNullOrEmpty(stringArtworkID))
                    {
                        objArtworkProducerCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                        // The section deletion runs before the spread deletes are sent.
                        errorXML = objArtworkProducerCommon.DeleteSection(stringArtworkID);
                    }
                    // The iterator is selected again because the first loop used it up.
                    objXmlNodeItr = objXmlNavigator.Select("SPREADCOLLECTION/SPREAD");
                    while (objXmlNodeItr.MoveNext())
                    {
                        // Every SPREAD must have a SPREADID. A missing one throws after the
                        // section deletion has already run.
                        stringSpreadID = objXmlNodeItr.Current.SelectSingleNode("SPREADID").Value;

                        objOperation = new Operation("ENTITY", "DELETE");
                        objOperation.AddParameter("ENTITYID", stringSpreadID);
                        objOperation.AddParameter("ENTITYTYPENAME", "SPREAD");
                        objOperationQueue.AddOperation(objOperation);
                    }


                    stringOperationQueueXML = objOperationQueue.Xml;

                    objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                    // The returned status comes from this Execute call.
                    errorXML = objOMIntf.Execute(ref stringOperationQueueXML);

                    if (errorXML != null)
                    {
                        objErrorCommon.AppendError("APENGINE_SPREADDELETION_FAILED", this.GetType().ToString(), "DeleteSpreadsOnly", null, errorXML);
                        errorXML = objErrorCommon.ErrorCollectionXML;
                        return errorXML;
                    }
                }


            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_SPREADDELETION_FAILED", this.GetType().ToString(), "DeleteSpreadsOnly", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Book.cs", this.SessionID.ToString(), "Engine DeleteSpreadsOnly Ends");
            }

            return null;
        }

        /// <summary>
        /// Excludes one or more spreads from the generation process.
        /// </summary>
        /// <param name="SpreadList">Comma separated list of spread IDs</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string ExcludeSpreads(string SpreadList)
        {
            // Sets EXCLUDEWHILEGENERATION to 1, which the generation, progress and
            // option-population searches filter out.
            return IncludeExcludeSpreads("EXCLUDE", SpreadList);
        }

        /// <summary>
        /// Includes one or more spreads into the generation process.
        /// </summary>
        /// <param name="SpreadList">Comma separated list of spread IDs</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        public string IncludeSpreads(string SpreadList)
        {
            // Sets EXCLUDEWHILEGENERATION to 0, so the spreads pass the NOTEQUALTO 1 filter in
            // those searches again.
            return IncludeExcludeSpreads("INCLUDE", SpreadList);
        }

        /// <summary>
        /// Includes or excludes one or more spreads from the generation process.
        /// </summary>
        /// <param name="Operation">INCLUDE or EXCLUDE</param>
        /// <param name="SpreadList">Comma separated list of spread IDs</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        private string IncludeExcludeSpreads(string OperationName, string SpreadList)
        {
            // Builds one BATCHUPDATE that sets EXCLUDEWHILEGENERATION on every spread whose
            // SPREADID matches the IN filter built from SpreadList, and runs it with one Execute
            // call.
            string status = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            StringBuilder objSbArtworkIncDecXml = null;
            string stringOperationQueueXML = null;
            OMInterface objOMIntf = null;

            try
            {
                // The shared collector is replaced here, and ResetSpreadsAndArtworks appends to
                // this new instance after calling in.
                objErrorCommon = new ALErrorCommon();

                objSbArtworkIncDecXml = new StringBuilder(20);
                // Both batch flags are FALSE, matching the artwork batch updates.
                objSbArtworkIncDecXml.Append("<ENTITYCOLLECTION>");
                objSbArtworkIncDecXml.Append("<SPREAD ForbidPartialBatchUpdate='FALSE' AuthorizationRequired='FALSE'>");
                // SpreadList is inserted as-is into the IN filter.
                objSbArtworkIncDecXml.AppendFormat("<FILTERLIST><FILTER><EXPRESSION>SPREADID</EXPRESSION><OPERATOR>IN</OPERATOR><EXPRESSIONVALUE>{0}</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER></FILTERLIST>", SpreadList);

                // The operation name is compared without regard to case. Anything other than
                // EXCLUDE sets the flag to 0, which means include.
                if (string.Compare(OperationName, "EXCLUDE", true) == 0)
                {
                    objSbArtworkIncDecXml.Append("<EXCLUDEWHILEGENERATION>1</EXCLUDEWHILEGENERATION>");
                }
                else
                {
                    objSbArtworkIncDecXml.Append("<EXCLUDEWHILEGENERATION>0</EXCLUDEWHILEGENERATION>");
                }

                objSbArtworkIncDecXml.Append("</SPREAD>");
                objSbArtworkIncDecXml.Append("</ENTITYCOLLECTION>");
                // false is the queue setting used for every batch update in this class.
                objOperationQueue = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "BATCHUPDATE");

                objOperation.AddParameter("INPUTXML", objSbArtworkIncDecXml.ToString());
                objOperationQueue.AddOperation(objOperation);

                stringOperationQueueXML = objOperationQueue.Xml;

                objOMIntf = new OMInterface(this.UserID, this.Language, this.TenantName);
                // A non-null result is wrapped under
                // APENGINE_BOOK_SPREADINCLUSIONEXCLUSION_FAILED, and null passes through as
                // success.
                status = objOMIntf.Execute(ref stringOperationQueueXML);

                if (status != null)
                {
                    objErrorCommon.AppendError("APENGINE_BOOK_SPREADINCLUSIONEXCLUSION_FAILED", this.GetType().ToString(), "IncludeExcludeSpreads", null, status);
                    status = objErrorCommon.ErrorCollectionXML;
                }

                // Returned to ExcludeSpreads, IncludeSpreads or ResetSpreadsAndArtworks without
                // further change.
                return status;
            }
            catch (Exception exc)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_SPREADINCLUSIONEXCLUSION_FAILED", this.GetType().ToString(), "IncludeExcludeSpreads", exc, null);
                return objErrorCommon.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Copies the spread anditsdecendants. Copies the spread along with all it's decendants.
        /// </summary>
        /// <param name="BookID">BookID</param>
        /// <param name="NewBookName">NewBookName</param>
        /// <param name="BookNode">Reference to new Book node</param>
        /// <returns>Error XML if any error, NULL if Success</returns>
        private string CopySpreadanditsDecendants(ulong BookID, string NewBookName, ref XmlNode BookNode)
        {
            // Copies the book's spreads into BookNode. It reads each spread's facets through
            // BOOK_SPREAD, strips facet primary keys, then renames and restamps each spread and
            // collapses its format relation. CopyArtworkanditsDecendants then attaches copied
            // artworks by the old SPREADID. Finally each spread gets a new ID and is imported
            // under one BOOK_SPREAD relation. Only BookNode's children change, although it is
            // passed by ref.
            string status = null;
            string stringFacetData = null;
            ArtworkProducerCommon objArtworkProducerCommon = null;
            string stringAssociatedFacetHierarchyXML = null;
            StringBuilder objSbModelInfo = null;
            XPathNavigator objXPathForTypeNode = null;
            XPathDocument objXPathDoc = null;
            XPathNodeIterator objXPathNodeItr = null;
            string stringRelationshipName = null;
            XmlDocument facetDataXMLDoc = null;
            string strPrimaryKeyName = null;
            ALEngineError objError = null;
            XmlNodeList objTempNodeList = null;
            XmlNode objTempNode = null;
            ulong NewSpreadID = 0;
            string strSpreadID = null;
            StringBuilder sbSpreadIDs = null;

            try
            {
                objError = new ALEngineError();
                objSbModelInfo = new StringBuilder(100);
                // This replaces the shared OMIObj, and CopyBook later runs its queue on the
                // instance set by the last helper.
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);

                objArtworkProducerCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName, this.SolutionName);

                // Get the associated Facet Type hierarchy.
                status = objArtworkProducerCommon.GetAssociatedFacetTypeHierarchy("SPREAD", ref stringAssociatedFacetHierarchyXML);

                // A hierarchy error is returned unchanged to CopyBook, which returns it before
                // anything is created.
                if (status != null)
                {
                    return status;
                }

                objXPathDoc = new XPathDocument(new System.IO.StringReader(stringAssociatedFacetHierarchyXML));

                objXPathForTypeNode = objXPathDoc.CreateNavigator();
                objXPathNodeItr = objXPathForTypeNode.Select(@"descendant::RELATEDFACETTYPECOLLECTION/TYPE");

                // The filter selects spreads by BOOKID through the BOOK_SPREAD relationship.
                // FORMAT_SPREAD is requested so its FORMATID can replace the nested format below.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>SPREAD</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>BOOKID</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>BOOK_SPREAD</RELATIONSHIPNAME>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <RELATIONSHIP NAME='FORMAT_SPREAD'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>FORMATID</FIELDNAME>
                                                                    <ALIAS>FORMATID</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </TARGETENTITY>
                                                </SEARCH>
", this.UserID, this.TenantName, this.Language, BookID);

                // Placeholders are {0} UserID, {1} TenantName, {2} Language and {3} the source
                // BookID.
                status = OMIObj.GetHierarchialData(objSbModelInfo.ToString(), ref stringFacetData);

                if (status != null)
                {
                    objError.AppendError("ARTWORKPRODUCERENGINE_SPREAD_READ_FAILED", this.GetType().ToString(), "CopySpreadanditsDecendants", null, status);
                    return objError.ErrorCollectionXML;
                }

                facetDataXMLDoc = new XmlDocument();
                facetDataXMLDoc.LoadXml(stringFacetData);

                // SPREADID is read after this pass, so it is expected not to be one of the keys
                // that are removed.
                while (objXPathNodeItr.MoveNext())
                {
                    stringRelationshipName = objXPathNodeItr.Current.GetAttribute("RelationshipName", "");
                    strPrimaryKeyName = objXPathNodeItr.Current.SelectSingleNode("PRIMARYKEY").Value;
                    RemovePrimaryKeyNodes(strPrimaryKeyName, stringRelationshipName, facetDataXMLDoc);
                }

                // The spreads come from the source book's BOOK_SPREAD relation, and their IDs are
                // collected comma-separated so their artworks can be fetched in one IN query.
                objTempNodeList = facetDataXMLDoc.SelectNodes("SPREADCOLLECTION/SPREAD");
                // Spreads are handled in result order, which is also the order their IDs appear in
                // the artwork query.
                foreach (XmlNode objParentNode in objTempNodeList)
                {
                    objTempNode = objParentNode.SelectSingleNode("SPREADID");
                    // The source spread ID is kept for the artwork query and for the merge, which
                    // finds spreads by this value.
                    strSpreadID = objTempNode.InnerText;

                    // NAME must exist on each spread, or the assignment throws and the exception
                    // reaches CopyBook.
                    objTempNode = objParentNode.SelectSingleNode("NAME");
                    // Each copied spread is renamed to the new book name.
                    objTempNode.InnerText = NewBookName;

                    // CREATEDON and MODIFIEDON take current-time markup through InnerXml.
                    objTempNode = objParentNode.SelectSingleNode("CREATEDON");
                    objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                    objTempNode = objParentNode.SelectSingleNode("MODIFIEDON");
                    objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                    // FORMAT_SPREAD must hold FORMAT/FORMATID. Otherwise reading InnerText throws,
                    // and the exception reaches CopyBook.
                    objTempNode = objParentNode.SelectSingleNode(@"FORMAT_SPREAD");
                    ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                    // FORMAT_SPREAD is collapsed to the format ID, so the copy refers to the same
                    // format and does not duplicate it.
                    objTempNode.InnerXml = objTempNode.SelectSingleNode(@"FORMAT/FORMATID").InnerText;

                    // The IDs are joined with commas, for example "7,9,12", and the artwork search
                    // wraps them in parentheses.
                    if (sbSpreadIDs == null)
                    {
                        sbSpreadIDs = new StringBuilder(100);
                        sbSpreadIDs.Append(strSpreadID);
                    }
                    else
                    {
                        sbSpreadIDs.Append("," + strSpreadID);
                    }
                }

                if (sbSpreadIDs != null)
                {
                    // The artworks must be copied before the spread IDs are replaced, because the
                    // merge locates each target spread by its original SPREADID.
                    status = CopyArtworkanditsDecendants(sbSpreadIDs.ToString(), NewBookName, ref facetDataXMLDoc);

                    if (status != null)
                    {
                        return status;
                    }
                }

                //Append all the spread elements to the existing xml input.
                if (sbSpreadIDs != null)
                {
                    // The node list is taken again after the artwork merge, from the same document
                    // that now holds the merged SPREAD_ARTWORK relations.
                    objTempNodeList = facetDataXMLDoc.SelectNodes("SPREADCOLLECTION/SPREAD");

                    if (objTempNodeList.Count > 0)
                    {
                        // The relation element is created in BookNode's document so it can be
                        // appended to BookNode directly.
                        XmlNode objParentElement = BookNode.OwnerDocument.CreateElement("BOOK_SPREAD");
                        ((XmlElement)objParentElement).SetAttribute("TYPE", "RELATION");

                        foreach (XmlNode objParentNode in objTempNodeList)
                        {
                            objTempNode = objParentNode.SelectSingleNode("SPREADID");

                            // Each copied spread gets a fresh ID from UniqueID just before it is
                            // imported into the book document. The old ID is still needed up to
                            // this point for the artwork merge.
                            UniqueID.Read(ref NewSpreadID);
                            objTempNode.InnerText = NewSpreadID.ToString();

                            // The spread node is deep-imported, because BookNode belongs to a
                            // different XmlDocument.
                            objParentElement.AppendChild(BookNode.OwnerDocument.ImportNode(objParentNode, true));
                        }
                        // The BOOK_SPREAD wrapper is added only when at least one spread exists. A
                        // book without spreads is copied without this relation.
                        BookNode.AppendChild(objParentElement);
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown to CopyBook, whose catch reports them as a copy failure.
                throw;
            }
            // status is null unless the artwork copy returned a value, which CopyBook then returns
            // before its queue runs.
            return status;
        }

        /// <summary>
        /// Copies the artworks of the given spreads along with their descendants.
        /// </summary>
        /// <param name="CommaSepratedSpreadIDs">Comma separated SpreadIDs</param>
        /// <param name="NewBookName">New Book Name</param>
        /// <param name="SpreadCollectionXMLDoc">Spread Collection XML</param>
        /// <returns>Error XML in case of error, NULL in case of success</returns>
        private string CopyArtworkanditsDecendants(string CommaSepratedSpreadIDs, string NewBookName, ref XmlDocument SpreadCollectionXMLDoc)
        {
            // Copies the artworks of the given spreads in two reads. The first fetches artworks
            // through SPREAD_ARTWORK with every related facet and resets them to Draft under the
            // current user. The second, by source artwork ID, fetches text values, graphic values,
            // graphic elements and preview assets, which are reshaped into creatable relations and
            // merged into the matching artworks. Each merged artwork then gets a new ID, a section
            // and a copied preview asset, and the SPREAD_ARTWORK relations are added to the
            // caller's spreads by old SPREADID.
            string status = null;
            string stringFacetData = null;
            ArtworkProducerCommon objArtworkProducerCommon = null;
            string stringAssociatedFacetHierarchyXML = null;
            StringBuilder objSbModelInfo = null;
            XPathNavigator objXPathForTypeNode = null;
            XPathDocument objXPathDoc = null;
            XPathNodeIterator objXPathNodeItr = null;
            string stringRelationshipName = null;
            XmlDocument facetDataXMLDoc = null;
            string strPrimaryKeyName = null;
            ALEngineError objError = null;
            XmlNodeList objTempNodeList = null;
            XmlNode objTempNode = null;
            ulong NewArtworkID = 0;
            string strArtworkID = null;
            string strFormatID = null;
            StringBuilder sbArtworkIDs = null;
            XmlDocument objXmlDoc = null;
            XmlNode objTextElementParentNode = null;
            XmlNode objGraphValueParentNode = null;
            XmlNode objGraphElementParentNode = null;
            XmlNodeList objTextValueList = null;
            XmlNodeList objGraphValueList = null;
            XmlNodeList objGraphElementList = null;
            XmlNode objTargetArtworkNode = null;
            XmlNodeList objSpreadNodeList = null;
            XmlNode objSpreadArtworkNode = null;
            XmlNode objTargetSpreadNode = null;
            string strSpreadID = null;
            string strDisplayStatus = null;
            XmlNode objPreviewAssetElem = null;
            XmlNode objPreviewAssetIDNode = null;
            string strPreviewAssetID = null;
            string strPreviewAssetTemp = null;
            ArtworkEngine objArtworkEngine = null;
            XmlElement objDigitalAssetElem = null;
            XmlNodeList objDigitalAssetList = null;
            ArtworkProducerCommon objSectionCommon = null;
            string strSectionName = null;
            XmlElement objSectionElem = null;
            XmlElement objPreviewAssetNewElem = null;

            try
            {
                objError = new ALEngineError();
                objSbModelInfo = new StringBuilder(100);
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                // Used only to copy preview assets into the new sections.
                objArtworkEngine = new ArtworkEngine(this.SessionID, this.UserID, this.Language, this.TenantName, this.SolutionName);

                objArtworkProducerCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName, this.SolutionName);

                // Get the associated Facet Type hierarchy.
                status = objArtworkProducerCommon.GetAssociatedFacetTypeHierarchy("ARTWORK", ref stringAssociatedFacetHierarchyXML);

                // A hierarchy error is returned unchanged to CopySpreadanditsDecendants.
                if (status != null)
                {
                    return status;
                }

                objXPathDoc = new XPathDocument(new System.IO.StringReader(stringAssociatedFacetHierarchyXML));

                objXPathForTypeNode = objXPathDoc.CreateNavigator();
                objXPathNodeItr = objXPathForTypeNode.Select(@"descendant::RELATEDFACETTYPECOLLECTION/TYPE");

                // The format string leaves SPREAD_ARTWORK open so that facet relationships can be
                // appended inside it. {3} is the comma list, placed inside parentheses for the IN
                // filter.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>SPREAD</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>SPREADID</EXPRESSION>
	                                                            <OPERATOR>IN</OPERATOR>
	                                                            <EXPRESSIONVALUE>({3})</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>SPREADID</FIELDNAME>
                                                                <ALIAS>SPREADID</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SPREAD_ARTWORK'>
                                                            <RELATIONSHIP NAME='FORMAT_ARTWORK'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>FORMATID</FIELDNAME>
                                                                        <ALIAS>FORMATID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'>
                                                                <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
                                                                     <SELECTLIST>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                                                            <ALIAS>TEXTELEMENTID</ALIAS>
                                                                        </EXPRESSION>
                                                                    </SELECTLIST>
                                                                </RELATIONSHIP>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENTVALUEINFO'>
                                                                <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
                                                                     <SELECTLIST>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                                                            <ALIAS>TEXTELEMENTID</ALIAS>
                                                                        </EXPRESSION>
                                                                    </SELECTLIST>
                                                                </RELATIONSHIP>
                                                            </RELATIONSHIP>
                                                        
                                                        ", this.UserID, this.TenantName, this.Language, CommaSepratedSpreadIDs);

                // Every related facet relationship is added as an empty RELATIONSHIP element
                // inside SPREAD_ARTWORK, so that all facets of each artwork are returned.
                while (objXPathNodeItr.MoveNext())
                {
                    stringRelationshipName = objXPathNodeItr.Current.GetAttribute("RelationshipName", "");
                    objSbModelInfo.AppendFormat(" <RELATIONSHIP NAME='{0}'/>", stringRelationshipName);
                }
                // This closes the SPREAD_ARTWORK relationship that was left open in the format
                // string above.
                objSbModelInfo.Append(@"            </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>");

                // The completed search is read in one call, so all artworks of all given spreads
                // arrive in one SPREADCOLLECTION.
                status = OMIObj.GetHierarchialData(objSbModelInfo.ToString(), ref stringFacetData);

                if (status != null)
                {
                    objError.AppendError("ARTWORKPRODUCERENGINE_SPREAD_READ_FAILED", this.GetType().ToString(), "CopyArtworkanditsDecendants", null, status);
                    return objError.ErrorCollectionXML;
                }

                // This editable document is the one whose artworks are reshaped, merged and
                // finally imported into the caller's spread document.
                facetDataXMLDoc = new XmlDocument();
                facetDataXMLDoc.LoadXml(stringFacetData);
                // The iterator was used up by the relationship loop above, so it is selected again
                // to walk the types a second time.
                objXPathNodeItr = objXPathForTypeNode.Select(@"descendant::RELATEDFACETTYPECOLLECTION/TYPE");

                while (objXPathNodeItr.MoveNext())
                {
                    stringRelationshipName = objXPathNodeItr.Current.GetAttribute("RelationshipName", "");
                    strPrimaryKeyName = objXPathNodeItr.Current.SelectSingleNode("PRIMARYKEY").Value;
                    RemovePrimaryKeyNodes(strPrimaryKeyName, stringRelationshipName, facetDataXMLDoc);
                }

                // Artworks are reached through SPREAD_ARTWORK of each fetched spread, so spreads
                // without artworks add nothing.
                objTempNodeList = facetDataXMLDoc.SelectNodes("SPREADCOLLECTION/SPREAD/SPREAD_ARTWORK/ARTWORK");

                foreach (XmlNode objParentNode in objTempNodeList)
                {
                    objTempNode = objParentNode.SelectSingleNode("ARTWORKID");
                    strArtworkID = objTempNode.InnerText;

                    objTempNode = objParentNode.SelectSingleNode("ARTWORKNAME");
                    // Every copied artwork takes the new book name as its ARTWORKNAME.
                    // ARTWORKNAME, ARTWORKSTATUS, DISPLAYSTATUS, CREATEDON, SUBMITTEDON,
                    // MODIFIEDON and FORMAT_ARTWORK must all exist, or an assignment throws.
                    objTempNode.InnerText = NewBookName;

                    objTempNode = objParentNode.SelectSingleNode("ARTWORKSTATUS");
                    // Copies start in Draft whatever status the source artwork had, so they must
                    // be generated again.
                    objTempNode.InnerText = "Draft";

                    objTempNode = objParentNode.SelectSingleNode("DISPLAYSTATUS");
                    objArtworkProducerCommon.GetDisplayStatus("Artwork", "Draft", out strDisplayStatus);
                    objTempNode.InnerText = strDisplayStatus;
                    // The localized display status assigned just above is overwritten here, so the
                    // stored DISPLAYSTATUS is always "Draft".
                    objTempNode.InnerText = "Draft";

                    objTempNode = objParentNode.SelectSingleNode("CREATEDON");
                    objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                    // SUBMITTEDON is emptied through InnerXml, leaving an empty element rather
                    // than removing it.
                    objTempNode = objParentNode.SelectSingleNode("SUBMITTEDON");
                    // The copied artwork has not been submitted, so SUBMITTEDON is cleared.
                    objTempNode.InnerXml = "";

                    objTempNode = objParentNode.SelectSingleNode("MODIFIEDON");
                    objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                    // FORMAT_ARTWORK must contain FORMAT/FORMATID. Its ID is read before the
                    // element's content is replaced.
                    objTempNode = objParentNode.SelectSingleNode("FORMAT_ARTWORK");
                    strFormatID = objTempNode.SelectSingleNode("FORMAT/FORMATID").InnerText;

                    ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)objTempNode).SetAttribute("PARENTID", "TRUE");
                    // FORMAT_ARTWORK is reduced to a bare format ID marked as a parent relation,
                    // so the copy links to the existing format and does not duplicate it.
                    objTempNode.InnerXml = strFormatID;

                    // Creator and modifier relations are appended with the current UserID as text.
                    objTempNode = facetDataXMLDoc.CreateElement("ARTWORK_CREATOR");
                    ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                    objTempNode.InnerText = this.UserID.ToString();
                    objParentNode.AppendChild(objTempNode);

                    objTempNode = facetDataXMLDoc.CreateElement("ARTWORK_MODIFIER");
                    ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                    objTempNode.InnerText = this.UserID.ToString();
                    objParentNode.AppendChild(objTempNode);

                    // Source artwork IDs are collected in the same comma form, for example
                    // "101,102", for the second read.
                    if (sbArtworkIDs == null)
                    {
                        sbArtworkIDs = new StringBuilder(100);
                        sbArtworkIDs.Append(strArtworkID);
                    }
                    else
                    {
                        sbArtworkIDs.Append("," + strArtworkID);
                    }
                }

                // When the spreads hold no artworks, status is still null from the successful
                // read. Null is returned and the spreads are copied without artworks.
                if (sbArtworkIDs == null)
                {
                    return status;
                }

                // The StringBuilder is reused for the second search, so it is cleared first.
                objSbModelInfo.Remove(0, objSbModelInfo.Length);

                // This must not run when the spreads had no artworks. sbArtworkIDs would be null
                // and the Format call would throw.
                objSbModelInfo.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>ARTWORKID</EXPRESSION>
	                                                            <OPERATOR>IN</OPERATOR>
	                                                            <EXPRESSIONVALUE>({3})</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <RELATIONSHIP NAME='ARTWORK_PREVIEWASSET'>
                                                                <SORTLIST>
							                                        <SORTEXPRESSION>
								                                        <SORTORDER>DESC</SORTORDER>
								                                        <COLUMNNAME>CREATEDON</COLUMNNAME>
							                                        </SORTEXPRESSION>
						                                        </SORTLIST>
                                                               <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                                        <ALIAS>DIGITALASSETID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'>
                                                            <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
                                                                 <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                                                        <ALIAS>TEXTELEMENTID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENTVALUEINFO'>
                                                            <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>
                                                                 <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                                                        <ALIAS>GRAPHICELEMENTID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='GRAPHICELEMENTVALUEINFO_DIGITALASSET'>
                                                                 <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                                        <ALIAS>DIGITALASSETID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENT'>
                                                            <RELATIONSHIP NAME='GRAPHICELEMENT_REPLACEDFILE' HIERARCHY='BOTTOMUP'>
                                                                 <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                                                        <ALIAS>GRAPHICELEMENTID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                     </TARGETENTITY>
                                                </SEARCH>
                                                        ", this.UserID, this.TenantName, this.Language, sbArtworkIDs.ToString());

                // The artwork IDs collected above are still the source IDs, which is why this
                // second read fetches the source descendants.
                status = OMIObj.GetHierarchialData(objSbModelInfo.ToString(), ref stringFacetData);

                if (status != null)
                {
                    objError.AppendError("ARTWORKPRODUCERENGINE_ARTWORK_READ_FAILED", this.GetType().ToString(), "CopyArtworkanditsDecendants", null, status);
                    return objError.ErrorCollectionXML;
                }

                // A separate document holds the source descendants. Nodes from it must be imported
                // before they can join facetDataXMLDoc.
                objXmlDoc = new XmlDocument();
                objXmlDoc.LoadXml(stringFacetData);

                // Each ARTWORK here is a source artwork whose child relations are reshaped in this
                // document before they are imported.
                objTempNodeList = objXmlDoc.SelectNodes("ARTWORKCOLLECTION/ARTWORK");

                foreach (XmlNode objSourceArtworkNode in objTempNodeList)
                {
                    // The [TEXTELEMENTVALUE] predicate picks the relation only when it holds at
                    // least one value. An empty relation is left as returned and is still imported
                    // during the merge.
                    objTextElementParentNode = objSourceArtworkNode.SelectSingleNode("ARTWORK_TEXTELEMENTVALUE[TEXTELEMENTVALUE]");

                    if (objTextElementParentNode != null)
                    {
                        ((XmlElement)objTextElementParentNode).SetAttribute("TYPE", "RELATION");
                        // Every text value under the relation is reshaped in turn.
                        objTextValueList = objTextElementParentNode.SelectNodes("TEXTELEMENTVALUE");
                        foreach (XmlNode objValue in objTextValueList)
                        {
                            // TEXTELEMENTVALUEID must exist on each value, because it is removed
                            // without a check.
                            objTempNode = objValue.SelectSingleNode("TEXTELEMENTVALUEID");
                            // The value's own primary key is removed so the create call assigns a
                            // new one.
                            objValue.RemoveChild(objTempNode);
                            // The nested TEXTELEMENT is replaced by its ID text with
                            // PARENTID=TRUE, so the new value links to the existing text element.
                            objTempNode = objValue.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE");
                            ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                            ((XmlElement)objTempNode).SetAttribute("PARENTID", "TRUE");
                            objTempNode.InnerXml = objValue.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/TEXTELEMENTID").InnerText;
                        }
                    }

                    // Graphic values use the same pattern. The relation is picked only when it
                    // holds a GRAPHICELEMENTVALUE.
                    objGraphValueParentNode = objSourceArtworkNode.SelectSingleNode("ARTWORK_GRAPHICELEMENTVALUEINFO[GRAPHICELEMENTVALUE]");
                    if (objGraphValueParentNode != null)
                    {
                        ((XmlElement)objGraphValueParentNode).SetAttribute("TYPE", "RELATION");
                        objGraphValueList = objGraphValueParentNode.SelectNodes("GRAPHICELEMENTVALUE");

                        foreach (XmlNode objValue in objGraphValueList)
                        {
                            objTempNode = objValue.SelectSingleNode("GRAPHICELEMENTVALUEID");
                            objValue.RemoveChild(objTempNode);

                            // The digital asset link is optional per value and is handled only
                            // when a DIGITALASSET is nested.
                            objTempNode = objValue.SelectSingleNode("GRAPHICELEMENTVALUEINFO_DIGITALASSET[DIGITALASSET]");
                            if (objTempNode != null)
                            {
                                ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)objTempNode).SetAttribute("PARENTID", "TRUE");
                                // The graphic value is linked to the existing digital asset by ID.
                                // The same ID is also added as a direct ARTWORK_DIGITALASSET
                                // relation on the artwork.
                                objTempNode.InnerXml = objValue.SelectSingleNode("GRAPHICELEMENTVALUEINFO_DIGITALASSET/DIGITALASSET/DIGITALASSETID").InnerText;
                                objDigitalAssetElem = objXmlDoc.CreateElement("ARTWORK_DIGITALASSET");
                                objDigitalAssetElem.SetAttribute("TYPE", "RELATION");
                                objDigitalAssetElem.InnerXml = objTempNode.InnerXml;
                                objSourceArtworkNode.AppendChild(objDigitalAssetElem);
                            }
                            // The graphic element link is likewise reduced to its GRAPHICELEMENTID
                            // with PARENTID=TRUE.
                            objTempNode = objValue.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO[GRAPHICELEMENT]");
                            if (objTempNode != null)
                            {
                                ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)objTempNode).SetAttribute("PARENTID", "TRUE");
                                objTempNode.InnerXml = objValue.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICELEMENTID").InnerText;
                            }
                        }
                    }

                    // Graphic elements are recreated, not linked: their key is removed and their
                    // audit fields are reset below.
                    objGraphElementParentNode = objSourceArtworkNode.SelectSingleNode("ARTWORK_GRAPHICELEMENT[GRAPHICELEMENT]");
                    if (objGraphElementParentNode != null)
                    {
                        ((XmlElement)objGraphElementParentNode).SetAttribute("TYPE", "RELATION");
                        objGraphElementList = objGraphElementParentNode.SelectNodes("GRAPHICELEMENT");

                        foreach (XmlNode objValue in objGraphElementList)
                        {
                            objTempNode = objValue.SelectSingleNode("GRAPHICELEMENTID");
                            // The graphic element's primary key is removed so a new element is
                            // created. CREATEDON, MODIFIEDON, creator and modifier are then reset
                            // to the current user and time.
                            objValue.RemoveChild(objTempNode);

                            // CREATEDON and MODIFIEDON must exist on each graphic element, as they
                            // are overwritten without a check.
                            objTempNode = objValue.SelectSingleNode("CREATEDON");
                            objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                            objTempNode = objValue.SelectSingleNode("MODIFIEDON");
                            objTempNode.InnerXml = ALCommon.CurrentDateTimeToXml();

                            objTempNode = objXmlDoc.CreateElement("GRAPHICELEMENT_CREATOR");
                            ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                            objTempNode.InnerText = this.UserID.ToString();
                            objValue.AppendChild(objTempNode);

                            objTempNode = objXmlDoc.CreateElement("GRAPHICELEMENT_MODIFIER");
                            ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                            objTempNode.InnerText = this.UserID.ToString();
                            objValue.AppendChild(objTempNode);

                            // The related GRAPHICELEMENT, read BOTTOMUP in the search, is reduced
                            // to its ID with PARENTID=TRUE, so the new element points at that
                            // existing element.
                            objTempNode = objValue.SelectSingleNode("GRAPHICELEMENT_REPLACEDFILE[GRAPHICELEMENT]");
                            if (objTempNode != null)
                            {
                                ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)objTempNode).SetAttribute("PARENTID", "TRUE");
                                objTempNode.InnerXml = objValue.SelectSingleNode("GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/GRAPHICELEMENTID").InnerText;
                            }
                        }
                    }
                }

                //merge
                objSectionCommon = null;
                // These are cleared before the merge loop. CreateSection overwrites strSectionName
                // for each artwork.
                strSectionName = null;
                objSectionElem = null;
                objPreviewAssetNewElem = null;
                // The section helper is created only when artworks exist, so the loop below never
                // runs with it unset.
                if (objTempNodeList.Count > 0)
                {
                    // The section helper is a separate instance from objArtworkProducerCommon.
                    objSectionCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
                    // Mode is set to Generation before any CreateSection call on this helper.
                    objSectionCommon.Mode = ArtworkProducerCommon.ModeType.Generation;
                    // This normalizes NewBookName in place before it is used in section names. The
                    // caller's copy is unaffected because the string is passed by value here.
                    status = ArtworkProducerEngine.ConvertToAlphaNumericString(ref NewBookName);
                }

                // The loop covers source artworks from the second read. Their order decides the
                // order in which new IDs are drawn.
                foreach (XmlNode objSourceArtworkNode in objTempNodeList)
                {
                    // The ID goes into the XPath without quotes, so it is compared as a number.
                    // For ID 101 the path ends ARTWORK[ARTWORKID=101].
                    strArtworkID = objSourceArtworkNode.SelectSingleNode("ARTWORKID").InnerText;

                    // The target artwork is found by its old ARTWORKID. The new ID is written
                    // further down, so this lookup must come before it.
                    objTargetArtworkNode = facetDataXMLDoc.SelectSingleNode("SPREADCOLLECTION/SPREAD/SPREAD_ARTWORK/ARTWORK[ARTWORKID=" + strArtworkID + "]");

                    // A source artwork with no match in the first read is skipped and receives no
                    // new ID, section or preview.
                    if (objTargetArtworkNode != null)
                    {
                        objTempNode = objSourceArtworkNode.SelectSingleNode("ARTWORK_TEXTELEMENTVALUE");
                        if (objTempNode != null)
                        {
                            // ImportNode with deep copy is needed because the source node belongs
                            // to objXmlDoc, not facetDataXMLDoc.
                            objTargetArtworkNode.AppendChild(facetDataXMLDoc.ImportNode(objTempNode, true));
                        }

                        objTempNode = objSourceArtworkNode.SelectSingleNode("ARTWORK_GRAPHICELEMENTVALUEINFO");
                        if (objTempNode != null)
                        {
                            objTargetArtworkNode.AppendChild(facetDataXMLDoc.ImportNode(objTempNode, true));
                        }

                        // One ARTWORK_DIGITALASSET was added above for each graphic value with a
                        // digital asset, so an artwork can carry several.
                        objDigitalAssetList = objSourceArtworkNode.SelectNodes("ARTWORK_DIGITALASSET");
                        foreach (XmlNode objDigiParent in objDigitalAssetList)
                        {
                            // This null check is always true for items in a node list. It is
                            // harmless.
                            if (objDigiParent != null)
                            {
                                objTargetArtworkNode.AppendChild(facetDataXMLDoc.ImportNode(objDigiParent, true));
                            }
                        }

                        objTempNode = objSourceArtworkNode.SelectSingleNode("ARTWORK_GRAPHICELEMENT");
                        if (objTempNode != null)
                        {
                            objTargetArtworkNode.AppendChild(facetDataXMLDoc.ImportNode(objTempNode, true));
                        }

                        // The new artwork ID is assigned only after all child relations have been
                        // merged, because the merge above relies on the old ID.
                        objTempNode = objTargetArtworkNode.SelectSingleNode("ARTWORKID");
                        // New IDs come from UniqueID one artwork at a time, in the document order
                        // of the second read.
                        UniqueID.Read(ref NewArtworkID);
                        objTempNode.InnerText = NewArtworkID.ToString();

                        // The section name is built from the alphanumeric book name plus the new
                        // artwork ID, so each copied artwork gets its own section.
                        status = objSectionCommon.CreateSection(NewBookName + "_" + NewArtworkID.ToString(), null, out strSectionName);
                        // If section creation fails, no ARTWORK_SECTION is attached. The copy
                        // still goes ahead and the status is kept as the return value.
                        if (status == null)
                        {
                            // The artwork is linked to the section name returned through
                            // CreateSection's out parameter.
                            objSectionElem = facetDataXMLDoc.CreateElement("ARTWORK_SECTION");
                            objSectionElem.SetAttribute("TYPE", "RELATION");
                            objSectionElem.InnerText = strSectionName;
                            objTargetArtworkNode.AppendChild(objSectionElem);
                        }

                        #region Deal with preview asset
                        // The preview relation is found on the source node before it is removed.
                        objPreviewAssetElem = objSourceArtworkNode.SelectSingleNode("ARTWORK_PREVIEWASSET");
                        if (objPreviewAssetElem != null)
                        {
                            // The first DIGITALASSETID in the relation is taken, which the DESC
                            // CREATEDON sort makes the newest.
                            objPreviewAssetIDNode = objSourceArtworkNode.SelectSingleNode("ARTWORK_PREVIEWASSET/DIGITALASSET/DIGITALASSETID");
                            if (objPreviewAssetIDNode != null)
                            {
                                strPreviewAssetID = objPreviewAssetIDNode.InnerText;
                            }
                            // The preview relation is removed from the source node so it is not
                            // copied as-is. A replacement pointing at the copied asset is added
                            // below.
                            objSourceArtworkNode.RemoveChild(objPreviewAssetElem);

                            // This is reset for each artwork so a preview ID from an earlier
                            // artwork is not attached here.
                            strPreviewAssetTemp = null;
                            // This copies the newest preview asset into the new section. The
                            // search sorts ARTWORK_PREVIEWASSET by CREATEDON descending, so the
                            // first DIGITALASSETID is the most recent.
                            objArtworkEngine.CopyDigitalAsset(strPreviewAssetID, strSectionName, out strPreviewAssetTemp);

                            if (!string.IsNullOrEmpty(strPreviewAssetTemp))
                            {
                                // The new preview relation holds only the copied asset's ID as its
                                // text.
                                objPreviewAssetNewElem = facetDataXMLDoc.CreateElement("ARTWORK_PREVIEWASSET");
                                objPreviewAssetNewElem.SetAttribute("TYPE", "RELATION");
                                objPreviewAssetNewElem.InnerText = strPreviewAssetTemp;
                                objTargetArtworkNode.AppendChild(objPreviewAssetNewElem);
                            }
                        }
                        #endregion
                    }
                }

                //Append the artwork relations to the spreads of the existing xml input.
                if (sbArtworkIDs != null)
                {
                    // The spreads come from this method's first read. Each one's SPREAD_ARTWORK
                    // now holds merged artworks with new IDs.
                    objSpreadNodeList = facetDataXMLDoc.SelectNodes("SPREADCOLLECTION/SPREAD");
                    if (objSpreadNodeList.Count > 0)
                    {
                        foreach (XmlNode objSourceSpreadNode in objSpreadNodeList)
                        {
                            // SPREADID must exist on each fetched spread, or InnerText throws.
                            strSpreadID = objSourceSpreadNode.SelectSingleNode("SPREADID").InnerText;
                            // Spreads are matched by their original SPREADID. This has to run
                            // before CopySpreadanditsDecendants replaces those IDs with new ones.
                            objTargetSpreadNode = SpreadCollectionXMLDoc.SelectSingleNode("SPREADCOLLECTION/SPREAD[SPREADID=" + strSpreadID + "]");
                            if (objTargetSpreadNode != null)
                            {
                                objSpreadArtworkNode = objSourceSpreadNode.SelectSingleNode("SPREAD_ARTWORK");
                                if (objSpreadArtworkNode != null)
                                {
                                    ((XmlElement)objSpreadArtworkNode).SetAttribute("TYPE", "RELATION");
                                    // The whole SPREAD_ARTWORK relation, with all of that spread's
                                    // artworks, is imported into the caller's document in one
                                    // step.
                                    objTargetSpreadNode.AppendChild(SpreadCollectionXMLDoc.ImportNode(objSpreadArtworkNode, true));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown through CopySpreadanditsDecendants to CopyBook.
                throw;
            }
            // A non-null status makes CopySpreadanditsDecendants and then CopyBook return it
            // before the create queue is run.
            return status;
        }

        /// <summary>
        /// Removes the Primary key nodes.
        /// </summary>
        /// <param name="PrimaryKeyName">eg: BOOKID</param>
        /// <param name="RelationshipName">Name of the relationship</param>
        /// <param name="ObjectCollectionXMLDoc">ObjectCollection Model</param>
        /// <returns>Error XML if any error, NULL if successful</returns>
        private string RemovePrimaryKeyNodes(string PrimaryKeyName, string RelationshipName, XmlDocument ObjectCollectionXMLDoc)
        {
            // Marks every element named RelationshipName as a RELATION and deletes the
            // PrimaryKeyName element from each of its direct child objects. For relationship R and
            // key K, a path R/X/K loses K, while R/X/Y/K further down is kept.
            StringBuilder objSbXpath = null;
            XmlNodeList objTempNodeList = null;
            XmlNodeList objTempNodeList1 = null;
            ALEngineError objError = null;
            try
            {
                // One builder is used for both the relationship path and the child path.
                objSbXpath = new StringBuilder(15);
                // Each relationship element found anywhere in the document is marked as a
                // relation. The given primary key is then removed from every child object under
                // it, so that creating the data makes new rows.
                objSbXpath.AppendFormat(@"//{0}", RelationshipName);
                // The // path searches the whole document, so the relationship is handled at every
                // depth where it appears.
                objTempNodeList = ObjectCollectionXMLDoc.SelectNodes(objSbXpath.ToString());
                foreach (XmlNode objParentNode in objTempNodeList)
                {
                    ((XmlElement)objParentNode).SetAttribute("TYPE", "RELATION");
                    // The builder is cleared for each relationship node before the child path is
                    // written.
                    objSbXpath.Remove(0, objSbXpath.Length);
                    objSbXpath.AppendFormat(@"*/{0}", PrimaryKeyName);
                    objTempNodeList1 = objParentNode.SelectNodes(objSbXpath.ToString());
                    foreach (XmlNode objTempNode in objTempNodeList1)
                    {
                        // Each key is removed from its own parent, which is a child object of the
                        // relationship.
                        objTempNode.ParentNode.RemoveChild(objTempNode);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception becomes error collection XML from a new local collector, and the
                // shared one is left as it was.
                objError = new ALEngineError();
                objError.AppendError("ARTWORKPRODUCERENGINE_REMOVING_PRIMARYKEY_NODES_FAILED", this.GetType().ToString(), "RemovePrimaryKeyNodes", exception, null);
                return objError.ErrorCollectionXML;
            }
            // Null means every matching key was removed.
            return null;
        }

    }
}
