/*
 * Fills an artwork's auto-populated text and graphic elements in one pass. It queries the
 * artwork's format along with its pages, element groups and elements, works out a value for each
 * element, and saves every change through a single UpdateArtwork call. Text elements take their
 * value from a database field, a web service, or, depending on OptionMode, the configured options
 * and/or the taxonomy-driven GetOption lookup. Graphic elements are resolved the same way except
 * in OPTIONS mode, where they are skipped. Per-element failures are gathered in the engine's
 * objErrorCommon collector without stopping the loop, then logged as a job error and returned once
 * anything was populated.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Security.Principal;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Services;
using System.Xml.Xsl;
using Welbeza.Services.Engines.ArtworkProducerEngine;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : ALBaseEngine
    {       
        #region PopulateOptions
        /// <summary>
        /// Status convention: null means success, and anything else is error text or
        /// error-collection XML. If the format query fails, the collected error XML is returned. If
        /// the query succeeds but finds no FORMAT node, null is returned and every out parameter
        /// keeps its default. When elements were populated, the result is the error collection,
        /// which is null if nothing was recorded. OptionsPopulated is true only if at least one
        /// element entry was written and the following UpdateArtwork call did not fail.
        /// </summary>
        private string PopulateOptions(string ArtworkID, string TextElementFilterXML, string TaxonomyDataXML, bool IsRelatedToBook, string OptionMode, out string FormatID, out string FormatType, out string Usage, out bool OptionsPopulated)
        {
            // Reused as the status of every helper call. Null means the call succeeded, and a
            // non-null value is passed as the message to objErrorCommon.AppendError.
            string _sReturnValue = null;
            StringBuilder _getFormatDetailsXML = null;
            OMInterface _objOM = null;
            string _getFormatDetailsOutputXML = null;
            // Collects the single update fragment rooted at PAGE/GROUPELEMENT, which holds one
            // entry per resolved text or graphic element.
            StringBuilder _sOptionXML = null;
            XPathDocument _getFormatDetailsOutputDoc = null;
            XPathNavigator _getFormatDetailsOutputNav = null;
            XPathNodeIterator _textElement = null;
            XPathNodeIterator _graphicElement = null;
            XPathNodeIterator _geTextElementValueIterator = null;
            // Input XML for the web-service lookup. It is filled by GetFacetDataForWSCall and then
            // has a FORMATTYPE element added before it is passed to GetOption_Webservice.
            string _sArtworkXML = null;
            string _sOptionBriefXML = null;

            // Digital asset currently linked to the graphic element being processed. Empty when
            // none is linked, so it can be compared with the newly resolved asset ID.
            string _sGraphicAssetID = null;
            string _sOptionValue = null;
            string _sTextDataSource = null;
            // Comma-separated list of digital asset IDs that a lookup wants linked to the current
            // text element. It feeds both ASSETORDER and the add/disassociate reconciliation
            // below.
            string _sTextIDsAsFilter = null;
            string _sTextPrefix = null;
            string _sTextSuffix = null;
            string _sFinalOptionValue = null;
            string _sXML = null;
            // Holds the WEBSERVICENAME value from the element's tag configuration. It is passed to
            // GetOption_Webservice as its selector argument.
            string _sFrequency = null;
            // ID of a graphic element found through the GRAPHICELEMENT_REPLACEDFILE relation. When
            // set, a DELETE_GRAPHICELEMENTVALUE entry is emitted for it.
            string _sReplacedFileID = null;

            // C# requires out parameters to be assigned on every path. These defaults are what the
            // caller sees when the format query fails or returns no format.
            FormatType = null;
            Usage = null;
            FormatID = null;
            OptionsPopulated = false;

            // The capacity of 40 is only the initial size, and the builder grows as the large
            // template is appended.
            _getFormatDetailsXML = new StringBuilder(40);
            // Placeholder {0} is the artwork ID, used in four places: the format filter, the
            // replaced-file filter, the graphic value-info filter and the text value filter, so
            // only this artwork's values come back. Placeholders {1} to {4} fill SESSIONINFO from
            // the engine's Language, TenantName, UserID and SessionID. {5} is
            // TextElementFilterXML, spliced verbatim after the AUTOPOPULATE filter in the text
            // element FILTERLIST. It must therefore be zero or more well-formed FILTER elements; a
            // null argument formats as an empty string. Both element kinds are restricted to
            // AUTOPOPULATE = 1.
            _getFormatDetailsXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>FORMAT</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>FORMATID</FIELDNAME>
			                                            <ALIAS>FORMATID</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>FORMATTYPE</FIELDNAME>
			                                            <ALIAS>FORMATTYPE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>USAGE</FIELDNAME>
			                                            <ALIAS>USAGE</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
	                                            <FILTERLIST>
                                                    <FILTER>
			                                            <EXPRESSION>ARTWORKID</EXPRESSION>
			                                            <OPERATOR>EQUALTO</OPERATOR>
			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                            <RELATIONSHIPNAME>FORMAT_ARTWORK</RELATIONSHIPNAME>
		                                            </FILTER>
	                                            </FILTERLIST>
	                                            <RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ARTWORKPAGEID</FIELDNAME>
				                                            <ALIAS>ARTWORKPAGEID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
		                                            <RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ELEMENTGROUPID</FIELDNAME>
					                                            <ALIAS>ELEMENTGROUPID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='ELEMENTGROUP_GRAPHICELEMENT'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
						                                            <ALIAS>GRAPHICELEMENTID</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
						                                            <ALIAS>GRAPHICTAGNAME</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>TAGCONFIGURATIONXML</FIELDNAME>
						                                            <ALIAS>TAGCONFIGURATIONXML</ALIAS>
					                                            </EXPRESSION>                                                                    
				                                            </SELECTLIST>
                                                            <FILTERLIST>
					                                            <FILTER>
						                                            <EXPRESSION>AUTOPOPULATE</EXPRESSION>
						                                            <OPERATOR>EQUALTO</OPERATOR>
						                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
						                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>							                                            
					                                            </FILTER>
					                                        </FILTERLIST>
                                                            <RELATIONSHIP NAME='GRAPHICELEMENT_REPLACEDFILE'>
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
                                                                <FILTERLIST>
						                                            <FILTER>
							                                            <EXPRESSION>ARTWORKID</EXPRESSION>
							                                            <OPERATOR>EQUALTO</OPERATOR>
							                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
							                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                                            <RELATIONSHIPNAME>ARTWORK_GRAPHICELEMENT</RELATIONSHIPNAME>
						                                            </FILTER>
					                                            </FILTERLIST>
                                                            </RELATIONSHIP>
				                                            <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>SHOWURL</FIELDNAME>
							                                            <ALIAS>SHOWURL</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>URL</FIELDNAME>
							                                            <ALIAS>URL</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>URLTARGET</FIELDNAME>
							                                            <ALIAS>URLTARGET</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>URLTYPE</FIELDNAME>
							                                            <ALIAS>URLTYPE</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>URLPROTOCOL</FIELDNAME>
							                                            <ALIAS>URLPROTOCOL</ALIAS>
						                                            </EXPRESSION>
                                                                    <EXPRESSION>
							                                            <FIELDNAME>NOIMAGE</FIELDNAME>
							                                            <ALIAS>NOIMAGE</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
					                                            <FILTERLIST>
						                                            <FILTER>
							                                            <EXPRESSION>ARTWORKID</EXPRESSION>
							                                            <OPERATOR>EQUALTO</OPERATOR>
							                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
							                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                                            <RELATIONSHIPNAME>ARTWORK_GRAPHICELEMENTVALUEINFO</RELATIONSHIPNAME>
						                                            </FILTER>
					                                            </FILTERLIST>
					                                            <RELATIONSHIP NAME='GRAPHICELEMENTVALUEINFO_DIGITALASSET'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
								                                            <ALIAS>DIGITALASSETID</ALIAS>
							                                            </EXPRESSION>
						                                            </SELECTLIST>
					                                            </RELATIONSHIP>
				                                            </RELATIONSHIP>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='ELEMENTGROUP_TEXTELEMENT'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>TEXTELEMENTID</FIELDNAME>
						                                            <ALIAS>TEXTELEMENTID</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>TEXTTAGNAME</FIELDNAME>
						                                            <ALIAS>TEXTTAGNAME</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
						                                            <FIELDNAME>EDITABLE</FIELDNAME>
						                                            <ALIAS>EDITABLE</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ISMULTIPLEALLOWED</FIELDNAME>
						                                            <ALIAS>ISMULTIPLEALLOWED</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>TAGCONFIGURATIONXML</FIELDNAME>
						                                            <ALIAS>TAGCONFIGURATIONXML</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>FIELDNODE</FIELDNAME>
						                                            <ALIAS>FIELDNODE</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>DATATYPE</FIELDNAME>
						                                            <ALIAS>DATATYPE</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>DATASOURCE</FIELDNAME>
						                                            <ALIAS>DATASOURCE</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
                                                            <FILTERLIST>
					                                            <FILTER>
						                                            <EXPRESSION>AUTOPOPULATE</EXPRESSION>
						                                            <OPERATOR>EQUALTO</OPERATOR>
						                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
						                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>							                                            
					                                            </FILTER>
                                                                {5}
					                                        </FILTERLIST>
                                                            <RELATIONSHIP NAME='TEXTELEMENT_OPTION'>
                                                                <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>OPTIONDISPLAYTEXT</FIELDNAME>
							                                            <ALIAS>OPTIONDISPLAYTEXT</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>OPTIONVALUE</FIELDNAME>
							                                            <ALIAS>OPTIONVALUE</ALIAS>
						                                            </EXPRESSION> 
						                                            <EXPRESSION>
							                                            <FIELDNAME>ISDEFAULTOPTION</FIELDNAME>
							                                            <ALIAS>ISDEFAULTOPTION</ALIAS>
						                                            </EXPRESSION> 
					                                            </SELECTLIST>
                                                            </RELATIONSHIP>
				                                            <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>TEXTELEMENTVALUEID</FIELDNAME>
							                                            <ALIAS>TEXTELEMENTVALUEID</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>TEXTELEMENTACTUALVALUE</FIELDNAME>
							                                            <ALIAS>TEXTELEMENTACTUALVALUE</ALIAS>
						                                            </EXPRESSION> 
					                                            </SELECTLIST>
					                                            <FILTERLIST>
						                                            <FILTER>
							                                            <EXPRESSION>ARTWORKID</EXPRESSION>
							                                            <OPERATOR>EQUALTO</OPERATOR>
							                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
							                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                                            <RELATIONSHIPNAME>ARTWORK_TEXTELEMENTVALUE</RELATIONSHIPNAME>
						                                            </FILTER>
					                                            </FILTERLIST>
                                                                <RELATIONSHIP NAME='TEXTELEMENTVALUE_DIGITALASSET'>
                                                                    <SELECTLIST>
						                                                <EXPRESSION>
							                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
							                                                <ALIAS>DIGITALASSETID</ALIAS>
						                                                </EXPRESSION>
					                                                </SELECTLIST>
                                                                </RELATIONSHIP>
				                                            </RELATIONSHIP>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
	                                            </RELATIONSHIP>
                                            </TARGETENTITY>
                                            <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                        </SEARCH>", ArtworkID, Language, TenantName, UserID, SessionID, TextElementFilterXML);
            // The object-model interface is created with the engine's user, language and tenant,
            // matching the session info sent in the query.
            _objOM = new OMInterface(UserID, Language, TenantName);
            // GetHierarchialData returns null on success and writes the nested result XML into the
            // ref argument.
            _sReturnValue = _objOM.GetHierarchialData(_getFormatDetailsXML.ToString(), ref _getFormatDetailsOutputXML);
            // Both a null status and a non-empty result are required. A successful call with empty
            // output also goes to the GETFORMATDETAILS_FAILED branch, and a null message is then
            // passed to AppendError.
            if (_sReturnValue == null && !string.IsNullOrEmpty(_getFormatDetailsOutputXML))
            {
                // The result is parsed into a read-only XPathDocument, because it is only
                // navigated and never edited; the changes are built separately as a string.
                _getFormatDetailsOutputDoc = new XPathDocument(new StringReader(_getFormatDetailsOutputXML));
                _getFormatDetailsOutputNav = _getFormatDetailsOutputDoc.CreateNavigator();
                // Only the first FORMAT under FORMATCOLLECTION is used. If there is none, no
                // element is processed and the method falls through to return the null status.
                _getFormatDetailsOutputNav = _getFormatDetailsOutputNav.SelectSingleNode("FORMATCOLLECTION/FORMAT");

                if (_getFormatDetailsOutputNav != null)
                {
                    // These three values are returned through the out parameters. FormatID also
                    // feeds the DATABASEFIELD lookup, and FormatType is injected into the
                    // web-service input XML.
                    FormatID = _getFormatDetailsOutputNav.SelectSingleNode("FORMATID").Value;
                    FormatType = _getFormatDetailsOutputNav.SelectSingleNode("FORMATTYPE").Value;
                    Usage = _getFormatDetailsOutputNav.SelectSingleNode("USAGE").Value;
                    // Text entries are appended first, then graphic entries. The root is closed
                    // only if something was populated.
                    _sOptionXML = new StringBuilder(40);
                    _sOptionXML.Append("<PAGE><GROUPELEMENT>");
                    // This path flattens all text elements across every page and element group of
                    // the format into one iterator. The query has already limited them to
                    // auto-populated elements that pass the extra text filter.
                    _textElement = _getFormatDetailsOutputNav.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT");
                    while (_textElement.MoveNext())
                    {
                        // The DATASOURCE text selects which of the three population strategies
                        // below handles this element.
                        _sTextDataSource = _textElement.Current.SelectSingleNode("DATASOURCE").InnerXml;
                        // These are cleared for each element so an asset list, option value or
                        // lookup result from the previous element is not carried into this one's XML.
                        _sTextIDsAsFilter = null;
                        _sOptionValue = null;
                        _sFinalOptionValue = null;
                        _sReturnValue = null;
                        // The tag prefix and suffix are optional and default to empty. They are
                        // wrapped around a non-empty value only in the DATABASEFIELD and
                        // WEBSERVICE branches. For example, prefix "$", value "12" and suffix "
                        // net" give "$12 net".
                        if (_textElement.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX") != null)
                        {
                            _sTextPrefix = _textElement.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX").Value;
                        }
                        else
                        {
                            _sTextPrefix = string.Empty;
                        }

                        if (_textElement.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX") != null)
                        {
                            _sTextSuffix = _textElement.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX").Value;
                        }
                        else
                        {
                            _sTextSuffix = string.Empty;
                        }
                        // Upper-casing makes the data-source match case-insensitive. Any value
                        // other than the two named sources goes to the OptionMode-driven default
                        // branch.
                        switch (_sTextDataSource.ToUpper())
                        {
                            // The value is read from the database field that the element's tag
                            // configuration maps to. The format ID, the artwork ID and the
                            // element's own node are passed to the lookup.
                            case "DATABASEFIELD":
                                _sReturnValue = PopulateTextTagMappedToDatabaseField(FormatID, ArtworkID, _textElement.Current, out _sFinalOptionValue);
                                if (!string.IsNullOrEmpty(_sFinalOptionValue))
                                {
                                    // The prefix and suffix are skipped for an empty result, so an
                                    // element with no data does not end up holding just its
                                    // decorations.
                                    _sFinalOptionValue = _sTextPrefix + _sFinalOptionValue + _sTextSuffix;
                                }
                                break;
                            // A web-service lookup runs only when WEBSERVICENAME is configured.
                            // Without it nothing is called, the status stays null, and the element
                            // is still emitted below with a null value and no asset list.
                            case "WEBSERVICE":
                                if (_textElement.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/DATASOURCE_CONFIG/WEBSERVICE_CONFIG/WEBSERVICENAME") != null)
                                {
                                    // Fetches the artwork or book facet XML that serves as the
                                    // web-service request input. IsRelatedToBook selects which of
                                    // the two is requested.
                                    _sReturnValue = GetFacetDataForWSCall(ArtworkID, IsRelatedToBook, ref _sArtworkXML);
                                    _sFrequency = _textElement.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/DATASOURCE_CONFIG/WEBSERVICE_CONFIG/WEBSERVICENAME").Value;
                                    // Appends an upper-cased FORMATTYPE element just before the
                                    // closing root tag, BOOK for book-related artworks and ARTWORK
                                    // otherwise. For example, with FormatType "print",
                                    // "...</ARTWORK>" becomes
                                    // "...<FORMATTYPE>PRINT</FORMATTYPE></ARTWORK>".
                                    if (IsRelatedToBook)
                                    {
                                        _sArtworkXML = _sArtworkXML.Replace("</BOOK>", "<FORMATTYPE>" + FormatType.ToUpper() + "</FORMATTYPE></BOOK>");
                                    }
                                    else
                                    {
                                        _sArtworkXML = _sArtworkXML.Replace("</ARTWORK>", "<FORMATTYPE>" + FormatType.ToUpper() + "</FORMATTYPE></ARTWORK>");
                                    }
                                    // Returns two outputs: the display value stored as the
                                    // element's actual value, and the raw option value, which may
                                    // carry an asset ID list.
                                    _sReturnValue = GetOption_Webservice(_sArtworkXML, "TEXT", IsRelatedToBook, _sFrequency, out _sFinalOptionValue, out _sOptionValue);
                                    if (!string.IsNullOrEmpty(_sFinalOptionValue))
                                    {
                                        _sFinalOptionValue = _sTextPrefix + _sFinalOptionValue + _sTextSuffix;
                                    }
                                    // If the raw value wraps an ASSETIDLIST, the tags are stripped
                                    // and its content becomes the asset list. For example,
                                    // "<ASSETIDLIST>A1,A2,</ASSETIDLIST>" gives "A1,A2,".
                                    if (_sOptionValue.Contains("<ASSETIDLIST>"))
                                    {
                                        _sTextIDsAsFilter = _sOptionValue.Replace("<ASSETIDLIST>", "").Replace("</ASSETIDLIST>", "");
                                    }
                                }
                                break;
                            // Every other data source is handled by OptionMode, compared
                            // case-insensitively. With an unrecognised mode no lookup runs, so the
                            // status stays null and the element is written with a null value.
                            default:
                                // BOTH tries the element's configured options first. Only when
                                // that produces a null value does it fall back to the taxonomy
                                // lookup; an empty string does not trigger the fallback.
                                if (string.Compare(OptionMode, "BOTH", true) == 0)
                                {
                                    _sReturnValue = GetTextOption(_textElement.Current, out _sFinalOptionValue);
                                    if (_sFinalOptionValue == null)
                                    {
                                        // GetOption matches the element against TaxonomyDataXML.
                                        // It also returns the comma-separated asset list that
                                        // drives the asset reconciliation below.
                                        _sReturnValue = GetOption(_textElement.Current, "TEXT", TaxonomyDataXML, IsRelatedToBook, out _sFinalOptionValue, out _sTextIDsAsFilter);
                                    }
                                }
                                else if (string.Compare(OptionMode, "OPTIONS", true) == 0)
                                {
                                    // In OPTIONS mode an element with no option rows is left
                                    // untouched by any lookup. It is still written afterwards with
                                    // a null value, because the status remains null.
                                    if (_textElement.Current.SelectSingleNode("TEXTELEMENT_OPTION/TEXTELEMENTOPTION") != null)
                                    {
                                        _sReturnValue = GetTextOption(_textElement.Current, out _sFinalOptionValue);
                                    }
                                }
                                else if (string.Compare(OptionMode, "DAM", true) == 0)
                                {
                                    // DAM skips the configured options and uses only the taxonomy
                                    // lookup.
                                    _sReturnValue = GetOption(_textElement.Current, "TEXT", TaxonomyDataXML, IsRelatedToBook, out _sFinalOptionValue, out _sTextIDsAsFilter);
                                }
                                break;
                        }
                        // A successful lookup produces an entry for this element. A failure is
                        // recorded and the loop moves on, so one bad element does not block the
                        // rest.
                        if (_sReturnValue == null)
                        {
                            OptionsPopulated = true;
                            // Working copy of the asset list. It shrinks as already-linked assets
                            // are matched, leaving only the IDs that still need a new relation.
                            _sXML = _sTextIDsAsFilter;

                            _sOptionXML.Append("<TEXTELEMENT MODIFIED='TRUE'>");
                            _sOptionXML.AppendFormat("<TEXTELEMENTID>{0}</TEXTELEMENTID>", _textElement.Current.SelectSingleNode("TEXTELEMENTID").Value);
                            _sOptionXML.Append("<TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'>");

                            // If the element has no stored value yet, a new TEXTELEMENTVALUE
                            // without an ID is written. Otherwise the existing value is marked
                            // modified and addressed by its TEXTELEMENTVALUEID.
                            if (_textElement.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE") == null)
                            {
                                _sOptionXML.Append("<TEXTELEMENTVALUE>");
                            }
                            else
                            {
                                _sOptionXML.Append("<TEXTELEMENTVALUE MODIFIED='TRUE'>");
                                _sOptionXML.AppendFormat("<TEXTELEMENTVALUEID>{0}</TEXTELEMENTVALUEID>", _textElement.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTVALUEID").Value);
                            }
                            // The resolved value goes through TrimAndReplaceSpecialChars before
                            // being embedded as element text in the fragment.
                            _sOptionXML.AppendFormat("<TEXTELEMENTACTUALVALUE>{0}</TEXTELEMENTACTUALVALUE>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(_sFinalOptionValue));
                            // FILTERVALUEXML is always written empty for auto-populated values.
                            _sOptionXML.Append("<FILTERVALUEXML></FILTERVALUEXML>");
                            // ASSETORDER is written before the reconciliation shrinks _sXML, so it
                            // keeps the complete list in the lookup's original order.
                            _sOptionXML.AppendFormat("<ASSETORDER>{0}</ASSETORDER>", _sXML);
                            // Lists the digital assets linked to the element's current value, so
                            // they can be compared with the new asset list.
                            _geTextElementValueIterator = _textElement.Current.Select("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTVALUE_DIGITALASSET/DIGITALASSET/DIGITALASSETID");

                            // Reconciles old links against the new list. For example, with list
                            // "A1,A2,A3" and existing assets A2 and A9: A9 is disassociated, and
                            // A2 is kept and removed from the list, leaving "A1,A3". A1 and A3 are
                            // then added as new relations.
                            while (_geTextElementValueIterator.MoveNext())
                            {
                                // With no asset list, every asset currently linked to the value is
                                // disassociated.
                                if (string.IsNullOrEmpty(_sXML))
                                {
                                    _sOptionXML.AppendFormat("<TEXTELEMENTVALUE_DIGITALASSET  TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TEXTELEMENTVALUE_DIGITALASSET>", _geTextElementValueIterator.Current.Value);
                                }
                                else
                                {
                                    // This is a substring test on the list string, not a test
                                    // against the individual split IDs.
                                    if (!_sXML.Contains(_geTextElementValueIterator.Current.Value))
                                    {
                                        _sOptionXML.AppendFormat("<TEXTELEMENTVALUE_DIGITALASSET  TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TEXTELEMENTVALUE_DIGITALASSET>", _geTextElementValueIterator.Current.Value);
                                    }
                                    else
                                    {
                                        // Removing the matched ID together with its trailing comma
                                        // keeps an asset that is already linked from being added a
                                        // second time in the loop below.
                                        _sXML = _sXML.Replace(_geTextElementValueIterator.Current.Value + ",", "");
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(_sXML))
                            {
                                // RemoveEmptyEntries drops the blank pieces that trailing or
                                // doubled commas leave behind, so no empty relation is emitted.
                                string[] assetorderfilter = _sXML.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                for (int j = 0; j < assetorderfilter.Length; j++)
                                {
                                    _sOptionXML.AppendFormat("<TEXTELEMENTVALUE_DIGITALASSET  TYPE='RELATION'>{0}</TEXTELEMENTVALUE_DIGITALASSET>", assetorderfilter[j].ToString());
                                }
                            }
                            // The closing tags mirror the opening order: value, relation, then
                            // element.
                            _sOptionXML.Append("</TEXTELEMENTVALUE>");
                            _sOptionXML.Append("</TEXTELEMENT_TEXTELEMENTVALUE>");
                            _sOptionXML.Append("</TEXTELEMENT>");
                        }
                        else
                        {
                            // The failure is logged under the GETOPTIONS code with the helper's
                            // message. The element is left out of the update fragment.
                            objErrorCommon.AppendError("APENGINE_ARTWORK_GETOPTIONS_FAILED", this.GetType().ToString(), "PopulateOptions", null, _sReturnValue);
                        }
                    }
                    // Graphic elements are processed only when OptionMode is not OPTIONS. In that
                    // mode only text elements can change.
                    if (string.Compare(OptionMode, "OPTIONS", true) != 0)
                    {
                        // Walks the same page and element-group path to reach the auto-populated
                        // graphic elements returned by the query.
                        _graphicElement = _getFormatDetailsOutputNav.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT");
                        while (_graphicElement.MoveNext())
                        {
                            // The asset list and replaced-file ID are cleared so that values from
                            // the previous graphic element cannot leak into this one's entry.
                            _sTextIDsAsFilter = null;
                            _sReplacedFileID = null;
                            // As with text, BOTH tries the configured graphic options first. It
                            // falls back to the taxonomy lookup only when that value is null.
                            if (string.Compare(OptionMode, "BOTH", true) == 0)
                            {
                                _sReturnValue = GetGraphicOption(_graphicElement.Current, out _sFinalOptionValue);
                                if (_sFinalOptionValue == null)
                                {
                                    _sReturnValue = GetOption(_graphicElement.Current, "GRAPHIC", TaxonomyDataXML, IsRelatedToBook, out _sFinalOptionValue, out _sTextIDsAsFilter);
                                }
                            }
                            else if (string.Compare(OptionMode, "OPTIONS", true) == 0)
                            {
                                _sReturnValue = GetGraphicOption(_graphicElement.Current, out _sFinalOptionValue);
                            }
                            else if (string.Compare(OptionMode, "DAM", true) == 0)
                            {
                                // DAM resolves the graphic's asset only through the taxonomy
                                // lookup.
                                _sReturnValue = GetOption(_graphicElement.Current, "GRAPHIC", TaxonomyDataXML, IsRelatedToBook, out _sFinalOptionValue, out _sTextIDsAsFilter);
                            }
                            // Determines the current link in priority order. A linked digital
                            // asset comes first; otherwise a replaced-file record, with the asset
                            // ID empty; otherwise no link at all.
                            if (_graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEINFO_DIGITALASSET/DIGITALASSET/DIGITALASSETID") != null)
                            {
                                _sGraphicAssetID = _graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEINFO_DIGITALASSET/DIGITALASSET/DIGITALASSETID").Value;
                            }
                            else if (_graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/GRAPHICELEMENTID") != null)
                            {
                                _sReplacedFileID = _graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/GRAPHICELEMENTID").Value;
                                _sGraphicAssetID = "";
                            }
                            else
                            {
                                // With neither a linked asset nor a replaced file, the element
                                // counts as having no current asset. Any non-empty resolved value
                                // will then differ from it.
                                _sGraphicAssetID = "";
                            }
                            // There are three outcomes. A new asset that differs from the current
                            // one is linked; an empty value marks the graphic as having no image;
                            // a failure is logged. A resolved value equal to the current asset
                            // writes nothing. For example, with current "D5": "D5" is skipped,
                            // while "D7" disassociates D5 and links D7.
                            if (_sReturnValue == null && !string.IsNullOrEmpty(_sFinalOptionValue) && _sFinalOptionValue != _sGraphicAssetID)
                            {
                                OptionsPopulated = true;
                                _sOptionXML.Append("<GRAPHICELEMENT MODIFIED='TRUE'>");
                                _sOptionXML.AppendFormat("<GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>", _graphicElement.Current.SelectSingleNode("GRAPHICELEMENTID").Value);
                                _sOptionXML.Append("<GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO TYPE='RELATION'>");
                                // A graphic with no stored value gets a new GRAPHICELEMENTVALUE.
                                // An existing one is modified by its GRAPHICELEMENTVALUEID.
                                if (_graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE") == null)
                                {
                                    _sOptionXML.Append("<GRAPHICELEMENTVALUE>");
                                }
                                else
                                {
                                    _sOptionXML.Append("<GRAPHICELEMENTVALUE MODIFIED='TRUE'>");
                                    _sOptionXML.AppendFormat("<GRAPHICELEMENTVALUEID>{0}</GRAPHICELEMENTVALUEID>", _graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEID").Value);
                                }

                                // The previously linked asset is unlinked before the new one is
                                // added, so the value ends up with only the new asset.
                                if (!string.IsNullOrEmpty(_sGraphicAssetID))
                                {
                                    _sOptionXML.AppendFormat("<GRAPHICELEMENTVALUEINFO_DIGITALASSET TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</GRAPHICELEMENTVALUEINFO_DIGITALASSET>", _sGraphicAssetID);
                                }
                                // The resolved option value is used directly as the digital asset
                                // ID to link.
                                _sOptionXML.AppendFormat("<GRAPHICELEMENTVALUEINFO_DIGITALASSET TYPE='RELATION'>{0}</GRAPHICELEMENTVALUEINFO_DIGITALASSET>", _sFinalOptionValue);
                                // Clears the URL settings and sets NOIMAGE to 0, so the newly
                                // linked image is shown without any earlier link configuration.
                                _sOptionXML.Append("<SHOWURL>0</SHOWURL><URL></URL><URLTARGET></URLTARGET><URLTYPE></URLTYPE><URLPROTOCOL></URLPROTOCOL><NOIMAGE>0</NOIMAGE><FILTERVALUEXML></FILTERVALUEXML>");
                                _sOptionXML.Append("</GRAPHICELEMENTVALUE>");
                                _sOptionXML.Append("</GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO>");
                                // A replaced-file record, found only when no asset was linked, is
                                // scheduled for deletion alongside the new link.
                                if (!string.IsNullOrEmpty(_sReplacedFileID))
                                {
                                    _sOptionXML.AppendFormat("<DELETE_GRAPHICELEMENTVALUE>{0}</DELETE_GRAPHICELEMENTVALUE>", _sReplacedFileID);
                                }
                                _sOptionXML.Append("</GRAPHICELEMENT>");
                            }
                            else if (_sReturnValue == null && string.IsNullOrEmpty(_sFinalOptionValue))
                            {
                                // A successful lookup with an empty result still produces an
                                // entry. Any current asset is unlinked, and the element is marked
                                // as having no image.
                                OptionsPopulated = true;
                                _sOptionXML.Append("<GRAPHICELEMENT MODIFIED='TRUE'>");
                                _sOptionXML.AppendFormat("<GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>", _graphicElement.Current.SelectSingleNode("GRAPHICELEMENTID").Value);
                                _sOptionXML.Append("<GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO TYPE='RELATION'>");
                                if (_graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE") == null)
                                {
                                    _sOptionXML.Append("<GRAPHICELEMENTVALUE>");
                                }
                                else
                                {
                                    _sOptionXML.Append("<GRAPHICELEMENTVALUE MODIFIED='TRUE'>");
                                    _sOptionXML.AppendFormat("<GRAPHICELEMENTVALUEID>{0}</GRAPHICELEMENTVALUEID>", _graphicElement.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEID").Value);
                                }
                                if (!string.IsNullOrEmpty(_sGraphicAssetID))
                                {
                                    _sOptionXML.AppendFormat("<GRAPHICELEMENTVALUEINFO_DIGITALASSET TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</GRAPHICELEMENTVALUEINFO_DIGITALASSET>", _sGraphicAssetID);
                                }
                                // NOIMAGE is 1 here, unlike the linked-asset case. The URL fields
                                // are cleared in the same way.
                                _sOptionXML.Append("<SHOWURL>0</SHOWURL><URL></URL><URLTARGET></URLTARGET><URLTYPE></URLTYPE><URLPROTOCOL></URLPROTOCOL><NOIMAGE>1</NOIMAGE><FILTERVALUEXML></FILTERVALUEXML>");
                                _sOptionXML.Append("</GRAPHICELEMENTVALUE>");
                                _sOptionXML.Append("</GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO>");

                                // An empty GRAPHICELEMENT_NOPHOTO marker is emitted only in this
                                // no-image case.
                                _sOptionXML.Append("<GRAPHICELEMENT_NOPHOTO></GRAPHICELEMENT_NOPHOTO>");

                                if (!string.IsNullOrEmpty(_sReplacedFileID))
                                {
                                    _sOptionXML.AppendFormat("<DELETE_GRAPHICELEMENTVALUE>{0}</DELETE_GRAPHICELEMENTVALUE>", _sReplacedFileID);
                                }
                                _sOptionXML.Append("</GRAPHICELEMENT>");
                            }
                            else if (_sReturnValue != null)
                            {
                                // The failure is recorded, and the graphic is neither changed nor
                                // given a no-image entry.
                                objErrorCommon.AppendError("APENGINE_ARTWORK_GETOPTIONS_FAILED", this.GetType().ToString(), "PopulateOptions", null, _sReturnValue);
                            }
                        }
                    }
                    // The artwork is updated only if at least one text or graphic entry was
                    // written. Otherwise no update call is made.
                    if (OptionsPopulated)
                    {
                        // Closes the root opened before the text loop, so the fragment is complete
                        // before it is sent.
                        _sOptionXML.Append("</GROUPELEMENT></PAGE>");
                        _sOptionBriefXML = _sOptionXML.ToString();
                        // All populated elements are saved together in this one UpdateArtwork call
                        // on the artwork.
                        _sReturnValue = UpdateArtwork(ArtworkID, ref _sOptionBriefXML, true);
                        if (_sReturnValue != null)
                        {
                            // A failed update resets OptionsPopulated, so the caller is not told
                            // that values were saved.
                            OptionsPopulated = false;
                            objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_FAILED", this.GetType().ToString(), "PopulateOptions", null, _sReturnValue);
                        }
                        // The result becomes the whole error collection. It includes per-element
                        // lookup failures even when the update itself succeeded.
                        _sReturnValue = objErrorCommon.ErrorCollectionXML;
                        if (_sReturnValue != null)
                        {
                            ArtworkProducerCommon _objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);
                            // Any collected errors are logged once, as a job error against this
                            // artwork under the ARTWORK_JOBERROR key.
                            _objArtworkProducerCommon.LogError("ArtworkProducer", _sReturnValue, ErrorType.JobError, ArtworkID, "ARTWORK_JOBERROR");
                        }
                    }
                }
            }
            else
            {
                // Reached when the format query reported an error or returned no XML. No element
                // is processed.
                objErrorCommon.AppendError("APENGINE_ARTWORK_GETFORMATDETAILS_FAILED", this.GetType().ToString(), "PopulateOptions", null, _sReturnValue);
                // The caller receives the error collection XML rather than the raw query status.
                _sReturnValue = objErrorCommon.ErrorCollectionXML;
            }
            return _sReturnValue;
        }
        #endregion
    }
}
