/*
 * Runs two artwork workflows that report failure as an XML error string and success as null. The
 * first two methods call PopulateOptions; the second also calls GenerateArtwork when options were
 * filled and the format is not HTML. CopyArtwork reads one artwork with its format, preview
 * assets, text and graphic values, graphic elements, extract template and every related facet type
 * in a single hierarchical search. It can move the copy to another format by matching element tag
 * names, then rewrites the tree into a create payload under a new ID. It queues the create, a
 * DELETE grant for the current user and a format generation-count increment in one operation
 * queue, then copies preview assets and, for READYTOUSE formats, starts generation.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
	public partial class ArtworkEngine: ALBaseEngine
	{
		/// <summary>
		/// Runs PopulateOptions with the caller's text-element filter and returns only its error
		/// XML, so null means success. The format ID, type and usage it reports are not passed on.
		/// On an exception the error goes into the shared objErrorCommon collection, the
		/// ReturnErrorXML field takes that collection's XML, and that XML is returned instead of
		/// the PopulateOptions result.
		/// </summary>
		public string AutoPopulateOptions(string ArtworkID, string TextElementFilterXML, string TaxonomyDataXML, bool IsRelatedToBook, string OptionMode, out bool OptionsPopulated) 
		{
			string ErrorXML = null;
			string FormatID = null;
			string FormatType = null;
			string Usage = null;

			// An out parameter must be set before any return, and setting it before the try means
			// an exception leaves it false rather than half-set.
			OptionsPopulated = false;
			try {
				// The matching "Ends" entry is written in finally, so it is logged on the normal
				// return and on the exception return alike.
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine AutoPopulateOptions Starts");

				// Only the population error XML is returned. The format ID, format type and usage
				// outputs are ignored here.
				ErrorXML =
					PopulateOptions(ArtworkID, TextElementFilterXML, TaxonomyDataXML, IsRelatedToBook, OptionMode, out FormatID, out FormatType, out Usage, out OptionsPopulated);
			} catch (Exception exc) {
				// The current ReturnErrorXML is passed along with the exception; the collection's
				// XML then replaces the field, so later callers of the field see this error too.
				objErrorCommon.AppendError("APENGINE_ARTWORK_AUTOPOPULATEOPTIONS_EXCEPTION", this.GetType().ToString(), "AutoPopulateOptions", exc, ReturnErrorXML);
				ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
				return ReturnErrorXML;
			}finally{
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine AutoPopulateOptions Ends");
			}
			// Null here means PopulateOptions reported no error; OptionsPopulated can still be
			// false in that case.
			return ErrorXML;
		}

		/// <summary>
		/// Populates options with no text-element filter, then generates artwork only when
		/// population succeeded. IsJobStamped is true only when there was no error, options were
		/// populated, and generation (if it ran) also returned null. Example: FormatType "html"
		/// skips GenerateArtwork, because the comparison ignores case, yet with ErrorXML null the
		/// job is still stamped. If OptionsPopulated is false the method returns null with
		/// IsJobStamped false.
		/// </summary>
		public string PopulateOptionsAndGenerateArtwork(string ArtworkID, string TaxonomyDataXML, bool IsRelatedToBook, string OptionMode, out bool IsJobStamped)  
		{
			string ErrorXML = null;
			bool OptionsPopulated = false;
			string FormatID = null;
			string FormatType = null;
			string Usage = null;

			// Set before the try so the out value is defined on the exception path too.
			IsJobStamped = false;
			try {
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine PopulateOptionsAndGenerateArtwork Starts");

				ErrorXML = 
					PopulateOptions(ArtworkID, null, TaxonomyDataXML, IsRelatedToBook, OptionMode, out FormatID, out FormatType, out Usage, out OptionsPopulated);

				// A non-null error from PopulateOptions skips generation and is returned as is.
				if (ErrorXML == null) {
					if (OptionsPopulated) {
						// HTML formats are not sent to GenerateArtwork; every other type,
						// including a null FormatType, is.
						if (string.Compare(FormatType, "HTML", true) != 0) {
							ErrorXML = GenerateArtwork(FormatID, FormatType, Usage, ArtworkID);
						}
						// Checked again because GenerateArtwork may have replaced the null
						// ErrorXML with an error.
						if (ErrorXML == null) {
							IsJobStamped = true;
						}
					}
				}
			} catch (Exception exc) {
				// Same handling as in AutoPopulateOptions: the exception is added to the shared
				// error collection and the collection's XML is returned.
				objErrorCommon.AppendError("APENGINE_ARTWORK_POPULATEOPTIONSANDGENERATEARTWORK_EXCEPTION", this.GetType().ToString(), "PopulateOptionsAndGenerateArtwork", exc, ReturnErrorXML);
				ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
				return ReturnErrorXML;
			}finally{
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine PopulateOptionsAndGenerateArtwork Ends");
			}
			// Null on success; otherwise the error from PopulateOptions or from GenerateArtwork.
			return ErrorXML;
		}	

		/// <summary>
		/// Copies one artwork into a new Draft artwork and returns null on success or error XML.
		/// When NewFormatId is given, the copy's format ID, format type, text element IDs and
		/// graphic element IDs are taken from that format by tag name. Every nested relation is
		/// then reduced to a TYPE="RELATION" element holding just the related ID. Preview assets
		/// are not part of the create; they are copied afterward one by one. NewArtworkID receives
		/// the generated ID once it has been read.
		/// </summary>
		public string CopyArtwork(string ArtworkID, string NewArtworkName, string NewFormatId, out ulong NewArtworkID)
		{
			// Stays 0 on every error return that happens before UniqueID.Read runs.
			NewArtworkID = 0;
			
			XmlDocument Doc = null;
			XmlNode Node = null;
			
			string ArtworkXML = null;
			string ReturnXml = null;
			string ArtworkCollectionXML = null;
			string ErrorXml = null;
			string PrimaryKey = null;
			string RelationshipName = null;
			
			XPathDocument TreeDoc = null;
			XPathDocument FormatTreeDoc = null;
			XPathNavigator Nav = null;
			XPathNodeIterator Iterator = null;
			XPathNodeIterator FormatTextElementIterator = null;
			XPathNodeIterator FormatGraphicElementIterator = null;
			
			StringBuilder Builder = null;
			ALEngineError AlengineError = null;
			
			XmlNode ArtworkNode = null;
			XmlNode RelatedNode = null;
			XmlNode TextValueNode = null;
			XmlNode GraphicValueNode = null;
			XmlNode ArtworkElementNode = null;
			XmlNodeList TextElementValueNodeList = null;
			XmlNodeList GraphicElementValueNodeList = null;
			XmlNodeList GraphicElementNodeList = null;
			XmlNode ArtworkPreviewAssetNode = null;
			Framework.OMInterface ObjectManager = null;
			string FormatId = null;
			string SectionID = null;
			string GraphicElementId = null;
			string GraphicElementId_ORIG = null;
			StringBuilder AuthorizationXML = null;
			OperationQueue objOpQueue = null;
			Operation objOp = null;
			string OperationQueueXML = null;
			XmlNodeList DigitalAssetIds = null;
			List<string> TempList = null;
			string NewFormatType = null;
			ArtworkProducerCommon ArtworkCommon = null;
			ArtworkProducerCommon artworkCommon = null;
			XmlElement Element = null;
			
			XPathNavigator FormatTraverser = null;
			
			try {
				AlengineError = new ALEngineError();
				Builder = new StringBuilder(100);

				// The OMInterface runs the reads and the final Execute. Of the two
				// ArtworkProducerCommon helpers, the one built with SolutionName reads the facet
				// hierarchy and the display status; the other one builds the generation-count
				// operation.
				ObjectManager = new OMInterface(this.UserID, this.Language, this.TenantName);
				ArtworkCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName);
				artworkCommon = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName, this.SolutionName);

				// Loads the facet types linked to ARTWORK into ArtworkXML; a non-null result is an
				// error and is returned without wrapping.
				ErrorXml = artworkCommon.GetAssociatedFacetTypeHierarchy("ARTWORK", ref ArtworkXML);

				if (ErrorXml != null) {
					return ErrorXml;
				}

				// Nav stays in use after the search, because the facet list is walked a second
				// time to strip primary keys.
				TreeDoc = new XPathDocument(new StringReader(ArtworkXML));
				Nav = TreeDoc.CreateNavigator();

				// Each TYPE carries a RelationshipName attribute, used in the search, and a
				// PRIMARYKEY child, used when keys are removed.
				Iterator = Nav.Select("descendant::RELATEDFACETTYPECOLLECTION/TYPE");

				// The search filters on the escaped ARTWORKID with authorization off. It pulls the
				// format ID and type, non-deleted preview assets newest first by CREATEDON, text
				// values with element ID and tag name, graphic values with element ID, tag name
				// and digital asset, graphic elements with their replaced-file chain read
				// bottom-up, and the extract template. TARGETENTITY is left open so the facet
				// relationships can be added before it is closed.
				Builder.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETENTITY>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>ARTWORKID</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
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
                                                                    <FIELDNAME>FORMATTYPE</FIELDNAME>
                                                                    <ALIAS>FORMATTYPE</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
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
                                                            <FILTERLIST>
                                                                <FILTER>
                                                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'>
                                                            <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
                                                                 <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                                                        <ALIAS>TEXTELEMENTID</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>TEXTTAGNAME</FIELDNAME>
                                                                        <ALIAS>TEXTTAGNAME</ALIAS>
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
                                                            <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>
                                                                 <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                                                        <ALIAS>GRAPHICELEMENTID</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
                                                                        <ALIAS>GRAPHICTAGNAME</ALIAS>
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
                                                        <RELATIONSHIP NAME='ARTWORK_EXTRACTTEMPLATE'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>EXTRACTTEMPLATEID</FIELDNAME>
                                                                    <ALIAS>EXTRACTTEMPLATEID</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                        ", this.UserID, this.TenantName, this.Language, SecurityElement.Escape(ArtworkID));

				// One empty RELATIONSHIP element per facet type asks for that facet's data with
				// the artwork, so facets are carried into the copy. The name is inserted as it
				// appears in the hierarchy XML.
				while (Iterator.MoveNext()) {
					RelationshipName = Iterator.Current.GetAttribute("RelationshipName", "");
					Builder.AppendFormat(" <RELATIONSHIP NAME='{0}'/>", RelationshipName);
				}

				// Closes the TARGETENTITY and SEARCH elements opened by the format string above.
				Builder.Append(@"        </TARGETENTITY>
                                            </SEARCH>");

				ReturnXml = ObjectManager.GetHierarchialData(Builder.ToString(), ref ArtworkCollectionXML);
				// A non-null return means an error. On success the data is in ArtworkCollectionXML.
				if (ReturnXml != null) {
					// The read failure is wrapped in the local AlengineError under its own code,
					// not in the shared objErrorCommon used for the later failures.
					AlengineError.AppendError("ARTWORKPRODUCERENGINE_ARTWORK_READ_FAILED", this.GetType().ToString(), "CopyArtwork", null, ReturnXml);
					return AlengineError.ErrorCollectionXML;
				}

				// This document is edited in place and its ARTWORK node later becomes the
				// CREATEDATA input, so every change below shapes what gets stored.
				Doc = new XmlDocument();
				Doc.LoadXml(ArtworkCollectionXML);

				//Update the FormatID and the element IDs
				if (!string.IsNullOrEmpty(NewFormatId)) {
					// OutputXML receives the new format's data; Tempbuilder holds the format
					// search.
					string OutputXML = null;
					StringBuilder Tempbuilder = null;
					
					Tempbuilder = new StringBuilder(255);

					// Reads the target format's ID, type, and its text and graphic elements with
					// tag names. Unlike the artwork read it names the READ privilege, and
					// NewFormatId is escaped before it goes into the filter.
					Tempbuilder.Append(@"<SEARCH>
                                          <TARGETOBJECT>FORMAT</TARGETOBJECT>
                                          <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                          <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                              <FILTER>
                                                <EXPRESSION>FORMATID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(NewFormatId) + @"</EXPRESSIONVALUE>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                              </FILTER>
                                            </FILTERLIST>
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
                                            <RELATIONSHIP NAME='FORMAT_TEXTELEMENT'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                                  <ALIAS>TEXTELEMENTID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>TEXTTAGNAME</FIELDNAME>
                                                  <ALIAS>TEXTTAGNAME</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                                  <ALIAS>GRAPHICELEMENTID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
                                                  <ALIAS>GRAPHICTAGNAME</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>
                                            </RELATIONSHIP>
                                          </TARGETENTITY>
                                        </SEARCH>");
					// Replaces the earlier OMInterface with a new one; the final Execute runs on
					// this instance.
					ObjectManager = new OMInterface(this.UserID, this.Language, this.TenantName);
					ReturnXml = ObjectManager.GetHierarchialData(Tempbuilder.ToString(), ref OutputXML);
					// If the format read fails its error is not returned; the copy goes on with
					// the original format and element IDs.
					if (ReturnXml == null) {
						FormatTreeDoc = new XPathDocument(new StringReader(OutputXML));
						FormatTraverser = FormatTreeDoc.CreateNavigator();
						// Both iterators run over the new format's elements, and the artwork's
						// nodes are looked up by tag name for each one.
						FormatTextElementIterator = FormatTraverser.Select("FORMATCOLLECTION/FORMAT/FORMAT_TEXTELEMENT/TEXTELEMENT");
						FormatGraphicElementIterator = FormatTraverser.Select("FORMATCOLLECTION/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT");

						// FORMATID is always replaced when the FORMAT node exists; FORMATTYPE only
						// when both the new format and the artwork have one.
						Node = Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT");
						if (Node != null) {
							Node.SelectSingleNode("FORMATID").InnerText = NewFormatId;
							XPathNavigator NewFormatTypeNav = FormatTraverser.SelectSingleNode("FORMATCOLLECTION/FORMAT/FORMATTYPE");
							if (NewFormatTypeNav != null && Node.SelectSingleNode("FORMATTYPE") != null) {
								Node.SelectSingleNode("FORMATTYPE").InnerText = NewFormatTypeNav.Value;
							}
						}
						// For each text element of the new format, the artwork's first text
						// element with the same TEXTTAGNAME takes the new TEXTELEMENTID. Example:
						// the new format has tag "Title" with ID 900 and the artwork's "Title"
						// element has ID 120, so 120 becomes 900. Artwork tags that the new format
						// lacks keep their old IDs.
						while (FormatTextElementIterator.MoveNext()) {
							Node = Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT [TEXTTAGNAME/text()='" + FormatTextElementIterator.Current.SelectSingleNode("TEXTTAGNAME").Value + "']");
							if (Node != null) {
								Node.SelectSingleNode("TEXTELEMENTID").InnerText = FormatTextElementIterator.Current.SelectSingleNode("TEXTELEMENTID").Value;
							}
						}

						// Graphic values are matched the same way by GRAPHICTAGNAME. The old
						// element ID is kept in GraphicElementId_ORIG before it is overwritten, so
						// the replaced-file chain entry that still points at the old element can
						// be repointed. Example: the old ID 45 becomes 77 in the value and in the
						// GRAPHICELEMENT_REPLACEDFILE entry whose ID was 45.
						while (FormatGraphicElementIterator.MoveNext()) {
							Node = Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORK_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE [GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICTAGNAME/text()='" + FormatGraphicElementIterator.Current.SelectSingleNode("GRAPHICTAGNAME").Value + "']");
							GraphicElementId = FormatGraphicElementIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
							if (Node != null) {
								GraphicElementId_ORIG = Node.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICELEMENTID").InnerText;
								Node.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICELEMENTID").InnerText = GraphicElementId;
							}
							Node = Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORK_GRAPHICELEMENT/GRAPHICELEMENT/GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT [GRAPHICELEMENTID/text()='" + GraphicElementId_ORIG + "']");
							if (Node != null) {
								Node.SelectSingleNode("GRAPHICELEMENTID").InnerText = GraphicElementId;
							}
						}
					}
				}

				// Read after the remapping so it holds the new format's type when one was set; it
				// decides whether ready-to-use generation runs at the end. It stays null when
				// there is no FORMATTYPE node.
				if (Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FORMATTYPE") != null) {
					NewFormatType = Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FORMATTYPE").InnerText;
				}

				// Selected again because the first iterator is already used up; each facet's
				// primary key name and relationship name go to RemovePrimaryKeyNodes with the
				// document before it is turned into the create input.
				Iterator = Nav.Select("descendant::RELATEDFACETTYPECOLLECTION/TYPE");
				while (Iterator.MoveNext()) {
					RelationshipName = Iterator.Current.GetAttribute("RelationshipName", "");
					PrimaryKey = Iterator.Current.SelectSingleNode("PRIMARYKEY").Value;

					RemovePrimaryKeyNodes(PrimaryKey, RelationshipName, Doc);
				}

				//Update the Artwork Node
				ArtworkNode = Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK");

				//remove the preview asset relation
				ArtworkPreviewAssetNode = ArtworkNode.SelectSingleNode("ARTWORK_PREVIEWASSET");


				// Preview asset IDs are saved, newest first as the search sorted them, before the
				// relation is removed. The assets are copied for the new artwork only after it has
				// been created, and are not part of the create payload.
				if (ArtworkPreviewAssetNode != null) {
					DigitalAssetIds = ArtworkNode.SelectNodes("ARTWORK_PREVIEWASSET/DIGITALASSET/DIGITALASSETID");
					if (DigitalAssetIds != null) {
						TempList = new List<string>();
						for (int Count = 0; Count < DigitalAssetIds.Count; Count++) {
							TempList.Add(DigitalAssetIds[Count].InnerText);
						}
					}

					// Removing the node keeps the source artwork's preview asset relation out of
					// the new record.
					ArtworkNode.RemoveChild(ArtworkPreviewAssetNode);
				}

				// The new ID is read before anything is queued, because the ARTWORK node, the
				// authorization entry, the section lookup and the asset copies all need it.
				RelatedNode = ArtworkNode.SelectSingleNode("ARTWORKID");
				UniqueID.Read(ref NewArtworkID);
				RelatedNode.InnerText = NewArtworkID.ToString();

				RelatedNode = ArtworkNode.SelectSingleNode("ARTWORKNAME");
				// A null or empty name keeps the source name, and NewArtworkName takes that value
				// so the section lookup and asset copies use the name actually stored.
				if (!string.IsNullOrEmpty(NewArtworkName)) {
					RelatedNode.InnerText = NewArtworkName;
				} else {
					NewArtworkName = RelatedNode.InnerText;
				}

				// The copy always starts in Draft, whatever status the source had.
				RelatedNode = ArtworkNode.SelectSingleNode("ARTWORKSTATUS");
				RelatedNode.InnerText = "Draft";

				RelatedNode = ArtworkNode.SelectSingleNode("DISPLAYSTATUS");
				string DisplayStatus = null;
				// The display text for Draft comes from GetDisplayStatus and is written next to
				// the raw status.
				artworkCommon.GetDisplayStatus("Artwork", "Draft", out DisplayStatus);
				RelatedNode.InnerText = DisplayStatus;

				// Created and modified times are set to now, while SUBMITTEDON is emptied so the
				// copy does not look submitted.
				RelatedNode = ArtworkNode.SelectSingleNode("CREATEDON");
				RelatedNode.InnerXml = ALCommon.CurrentDateTimeToXml();

				RelatedNode = ArtworkNode.SelectSingleNode("SUBMITTEDON");
				RelatedNode.InnerXml = "";

				RelatedNode = ArtworkNode.SelectSingleNode("MODIFIEDON");
				RelatedNode.InnerXml = ALCommon.CurrentDateTimeToXml();

				// FORMATID is read before the node's content is overwritten. Example:
				// FORMAT_ARTWORK holding a FORMAT whose FORMATID is 12 becomes FORMAT_ARTWORK with
				// TYPE="RELATION", PARENTID="TRUE" and content 12. FormatId is kept for the
				// generation-count increment.
				RelatedNode = ArtworkNode.SelectSingleNode("FORMAT_ARTWORK");
				FormatId = RelatedNode.SelectSingleNode("FORMAT/FORMATID").InnerText;
				((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
				((XmlElement)RelatedNode).SetAttribute("PARENTID", "TRUE");
				RelatedNode.InnerXml = FormatId;

				// Creator and modifier relations are both set to the user running the copy, not
				// taken from the source.
				RelatedNode = Doc.CreateElement("ARTWORK_CREATOR");
				((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
				RelatedNode.InnerText = this.UserID.ToString();
				ArtworkNode.AppendChild(RelatedNode);

				RelatedNode = Doc.CreateElement("ARTWORK_MODIFIER");
				((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
				RelatedNode.InnerText = this.UserID.ToString();
				ArtworkNode.AppendChild(RelatedNode);

				// Points at the same ARTWORK node; the edits above were made in place.
				ArtworkNode = Doc.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK");

				// The [TEXTELEMENTVALUE] filter skips an empty relation. Each value loses its own
				// ID, and its element relation is reduced to the element ID, which is the new
				// format's ID when remapping happened.
				TextValueNode = ArtworkNode.SelectSingleNode("ARTWORK_TEXTELEMENTVALUE[TEXTELEMENTVALUE]");
				if (TextValueNode != null) {
					((XmlElement)TextValueNode).SetAttribute("TYPE", "RELATION");
					TextElementValueNodeList = TextValueNode.SelectNodes("TEXTELEMENTVALUE");
					foreach (XmlNode ChildNode in TextElementValueNodeList) {
						RelatedNode = ChildNode.SelectSingleNode("TEXTELEMENTVALUEID");
						ChildNode.RemoveChild(RelatedNode);

						RelatedNode = ChildNode.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE");
						((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
						((XmlElement)RelatedNode).SetAttribute("PARENTID", "TRUE");
						// The nested TEXTELEMENTID is read before the setter replaces the node's
						// content, because C# evaluates the right-hand side before the assignment
						// takes effect.
						RelatedNode.InnerXml = ChildNode.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/TEXTELEMENTID").InnerText;
					}
				}


				// For each graphic value the value ID is dropped, the digital asset relation is
				// reduced to the asset ID, and the same ID is also added to the artwork as an
				// ARTWORK_DIGITALASSET relation. The graphic element relation is reduced to its
				// element ID.
				GraphicValueNode = ArtworkNode.SelectSingleNode("ARTWORK_GRAPHICELEMENTVALUEINFO[GRAPHICELEMENTVALUE]");
				if (GraphicValueNode != null) {
					((XmlElement)GraphicValueNode).SetAttribute("TYPE", "RELATION");
					GraphicElementValueNodeList = GraphicValueNode.SelectNodes("GRAPHICELEMENTVALUE");
					foreach (XmlNode ChildNode in GraphicElementValueNodeList) {
						RelatedNode = ChildNode.SelectSingleNode("GRAPHICELEMENTVALUEID");
						ChildNode.RemoveChild(RelatedNode);

						RelatedNode = ChildNode.SelectSingleNode("GRAPHICELEMENTVALUEINFO_DIGITALASSET[DIGITALASSET]");
						if (RelatedNode != null) {
							((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
							((XmlElement)RelatedNode).SetAttribute("PARENTID", "TRUE");
							RelatedNode.InnerXml = ChildNode.SelectSingleNode("GRAPHICELEMENTVALUEINFO_DIGITALASSET/DIGITALASSET/DIGITALASSETID").InnerText;

							Element = Doc.CreateElement("ARTWORK_DIGITALASSET");
							Element.SetAttribute("TYPE", "RELATION");
							// Copies the collapsed asset ID, so the artwork-level relation and the
							// value-level relation name the same asset.
							Element.InnerXml = RelatedNode.InnerXml;
							ArtworkNode.AppendChild(Element);
						}

						RelatedNode = ChildNode.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO[GRAPHICELEMENT]");
						if (RelatedNode != null) {
							((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
							((XmlElement)RelatedNode).SetAttribute("PARENTID", "TRUE");
							RelatedNode.InnerXml = ChildNode.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICELEMENTID").InnerText;
						}
					}
				}


				// Each graphic element loses its ID, gets fresh timestamps and the current user as
				// creator and modifier, and its replaced-file chain is reduced to the referenced
				// element ID, which the remapping above may have changed.
				ArtworkElementNode = ArtworkNode.SelectSingleNode("ARTWORK_GRAPHICELEMENT[GRAPHICELEMENT]");
				if (ArtworkElementNode != null) {
					((XmlElement)ArtworkElementNode).SetAttribute("TYPE", "RELATION");
					GraphicElementNodeList = ArtworkElementNode.SelectNodes("GRAPHICELEMENT");
					foreach (XmlNode ChildNode in GraphicElementNodeList) {
						RelatedNode = ChildNode.SelectSingleNode("GRAPHICELEMENTID");
						ChildNode.RemoveChild(RelatedNode);

						RelatedNode = ChildNode.SelectSingleNode("CREATEDON");
						RelatedNode.InnerXml = ALCommon.CurrentDateTimeToXml();

						RelatedNode = ChildNode.SelectSingleNode("MODIFIEDON");
						RelatedNode.InnerXml = ALCommon.CurrentDateTimeToXml();

						RelatedNode = Doc.CreateElement("GRAPHICELEMENT_CREATOR");
						((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
						RelatedNode.InnerText = this.UserID.ToString();
						ChildNode.AppendChild(RelatedNode);

						RelatedNode = Doc.CreateElement("GRAPHICELEMENT_MODIFIER");
						((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
						RelatedNode.InnerText = this.UserID.ToString();
						ChildNode.AppendChild(RelatedNode);

						RelatedNode = ChildNode.SelectSingleNode("GRAPHICELEMENT_REPLACEDFILE[GRAPHICELEMENT]");
						if (RelatedNode != null) {
							((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
							((XmlElement)RelatedNode).SetAttribute("PARENTID", "TRUE");
							RelatedNode.InnerXml = ChildNode.SelectSingleNode("GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/GRAPHICELEMENTID").InnerText;
						}
					}
				}

				// The extract template is reduced to its ID like the other relations, but without
				// the PARENTID attribute.
				RelatedNode = ArtworkNode.SelectSingleNode("ARTWORK_EXTRACTTEMPLATE");
				if (RelatedNode != null) {
					((XmlElement)RelatedNode).SetAttribute("TYPE", "RELATION");
					RelatedNode.InnerXml = ArtworkNode.SelectSingleNode("ARTWORK_EXTRACTTEMPLATE/EXTRACTTEMPLATE/EXTRACTTEMPLATEID").InnerText;
				}

				// Grants DELETE on the new artwork ID to the current user; it goes into the same
				// queue as the create.
				AuthorizationXML = new StringBuilder();
				AuthorizationXML.Append("<AUTHORIZATION>");
				AuthorizationXML.Append("<OBJECTINSTANCE>");
				AuthorizationXML.AppendFormat("<OBJECTID>{0}</OBJECTID>", NewArtworkID);
				AuthorizationXML.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
				AuthorizationXML.Append("<OBJECTTYPENAME>ARTWORK</OBJECTTYPENAME>");
				AuthorizationXML.Append("<ACCESSCONTROLLIST>");
				AuthorizationXML.Append("<ACCESSCONTROLENTRY>");
				AuthorizationXML.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", "DELETE");
				AuthorizationXML.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
				AuthorizationXML.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", this.UserID);
				AuthorizationXML.Append("</ACCESSCONTROLENTRY>");
				AuthorizationXML.Append("</ACCESSCONTROLLIST>");
				AuthorizationXML.Append("</OBJECTINSTANCE>");
				AuthorizationXML.Append("</AUTHORIZATION>");


				// The create operation carries COPYFILES="TRUE" and the serialized ARTWORK node;
				// the authorization and the generation-count operation are added after it, and all
				// three are sent in one Execute.
				objOpQueue = new OperationQueue(true);
				objOp = new Operation("ENTITY", "CREATEDATA");
				objOp.AddAttribute("COPYFILES", "TRUE");
				objOp.AddParameter("INPUTXML", ArtworkNode.OuterXml);
				objOpQueue.AddOperation(objOp);

				objOp = new Operation("AUTHORIZATION", "CREATE");
				objOp.AddParameter("INPUTXML", AuthorizationXML.ToString());
				objOpQueue.AddOperation(objOp);

				//increment the generation counter of the format
				ReturnXml = ArtworkCommon.IncrementGenerationCount(FormatId, ArtworkProducerCommon.EntityType.Format, false, out objOp);
				// The operation built by IncrementGenerationCount for FormatId, which is the new
				// format when one was given, is added third.
				objOpQueue.AddOperation(objOp);

				OperationQueueXML = objOpQueue.Xml;
				// A failure of the queued operations is added to objErrorCommon under the
				// copy-failed code and returned; NewArtworkID already holds the generated ID.
				ReturnXml = ObjectManager.Execute(ref OperationQueueXML);
				if (ReturnXml != null) {
					objErrorCommon.AppendError("APENGINE_ARTWORK_COPY_FAILED", this.GetType().ToString(), "CopyArtwork", null, ReturnXml);
					return objErrorCommon.ErrorCollectionXML; //return the error
				}

				// Finds the section for the newly created artwork; its SectionID is passed to each
				// preview asset copy.
				ReturnXml = ArtworkProducerCommon.GetSectionForArtwork(this.UserID, this.Language, this.TenantName, NewArtworkID.ToString(), NewArtworkName, out SectionID, "");
				if (ReturnXml != null) {
					return ReturnXml;
				}

				// Assets are copied in list order, and the first failure stops the loop and
				// returns an error; the artwork created above is not removed.
				if (TempList != null && TempList.Count > 0) {
					for (int Count = 0; Count < TempList.Count; Count++) {
						ReturnXml = CopyDigitalAsset(TempList[Count], NewArtworkID.ToString(), NewArtworkName, "ARTWORK_PREVIEWASSET", SectionID);
						if (ReturnXml != null) {
							objErrorCommon.AppendError("APENGINE_ARTWORK_COPY_FAILED", this.GetType().ToString(), "CopyArtwork", null, ReturnXml);
							return objErrorCommon.ErrorCollectionXML; //return the error
						}
					}
				}

				// Runs only for a READYTOUSE format, matched without regard to case; a null
				// NewFormatType never matches. The generation result becomes the method's return
				// value.
				if (string.Compare(NewFormatType, "READYTOUSE", true) == 0 && ReturnXml == null) {
					ReturnXml = GenerateReadyToUseArtwork(NewArtworkID.ToString(), "ARTWORK GENERATION JOB");
				}
			} catch (Exception ) {
				throw;
			}

			return ReturnXml;
		}

		/// <summary>
		/// Copies without changing the format and does not hand back the new artwork ID; the result
		/// is null or error XML as in the full overload.
		/// </summary>
		public string CopyArtwork(string ArtworkID, string NewArtworkName) 
		{
			string ReturnXML = null;
			ulong OutNewArtworkId = 0;
			string NewFormatId = null;
			ReturnXML = CopyArtwork(ArtworkID, NewArtworkName, NewFormatId, out OutNewArtworkId);
			return ReturnXML;
		}
	}
}
