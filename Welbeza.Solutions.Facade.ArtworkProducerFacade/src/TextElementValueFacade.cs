/*
 * Works on text element values for the Artwork Producer: one method forwards deletions to the
 * shared web service proxy, and three methods rewrite a string using ReplacableString rules read
 * from an XML navigator. SplitAndAppend breaks a string apart on a list of separators, level by
 * level, and hands each innermost piece to GetReplacableText, which applies CONTAINS or EQUALS
 * rules. GetSpecialCharacterText applies every rule as a substring replacement with no operator.
 * In all three, rules run in document order on the already-rewritten string, so an earlier
 * replacement can create or remove a match for a later rule.
 */
using System;


using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALArtworkProducerWS;
using System.Xml.XPath;



namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// This class contains all the functions that are part of Text Element Value facade in Artwork Producer
    /// </summary>
    public class TextElementValueFacade : BaseFacade
    {
        /// <summary>
        /// Header, proxy and error collector are set up once in the constructor and shared by all
        /// calls on this instance.
        /// </summary>
        private ALServiceHeader RequestHeader;
        private ALArtworkProducerWS ALArtProducerWSObj;
        private ALErrorCommon objError;

        /// <summary>
        /// Convert.ToUInt64 maps a null SessionID or UserID to 0 and throws on non-numeric text, so
        /// construction fails before any method can run.
        /// </summary>
        public TextElementValueFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            RequestHeader = new ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");
            objError = new ALErrorCommon();
        }

        /// <summary>
        /// Calls the AL_DeleteTextElementValues webservice using the input text element 
        /// value Ids and returns the error XML. 
        /// </summary>
        public string DeleteTextElementValues(string TextElementValueIDList)
        {
            string ErrorXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "Begin DeleteTextElementValues");

                // Null or empty lists are rejected locally with a validation error; any other
                // string, including one of only spaces, is sent to the service as it is.
                if ((TextElementValueIDList != null) && (TextElementValueIDList != ""))
                {
                    ErrorXML = ALArtProducerWSObj.DeleteTextElementValues(TextElementValueIDList);
                    return ErrorXML;
                }
                else
                {
                    objError.AppendError("APFACADE_TEXTELEMENT_DELETETEXTELEMENTVALUES_INVALIDINPUT", this.GetType().ToString(), "DeleteTextElementValues", null, null);
                    ErrorXML = objError.ErrorCollectionXML;
                    return ErrorXML;
                }
                
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "End DeleteTextElementValues");
            }
        }

        /// <summary>
        /// This function breaks the input string by Separator and gets the Inner Text from each of those Strings.
        ///Once all the Child Strings are processed they are concatenated with Separator and returned
        /// </summary>
        /// <param name="Actual_str">Actual String</param>
        /// <param name="Separator">Character array of spliters</param>
        /// <param name="pos">Count of Splitter Character Which is already Used</param>
        /// <param name="Operator">"Operator" parameter is to decide comparison operator</param>
        /// <param name="XMLNodeNavigator">Service XML</param> 

        public string SplitAndAppend(string Actual_str, char[] Separator, int pos, string Operator, XPathNavigator XMLNodeNavigator)
        {
            string ActualText = null;
            int i = 0;
            string ReturnText = "";

            string retVal = null;

            string ErrorXML = null;

            string[] sTemp;

            try
            {
                // Each recursive call logs its own Begin and End pair, so one top-level call
                // writes a pair for every part at every level.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "Begin SplitAndAppend");

                // Recursion is driven by pos: while separators remain, the string is split on
                // Separator[pos] and each part is processed with pos + 1; once pos reaches
                // Separator.Length the piece is a leaf and goes to GetReplacableText. Example:
                // "a,b;c" with separators {';', ','} splits on ';' into "a,b" and "c", then "a,b"
                // on ',' into "a" and "b". The leaves "a", "b" and "c" are each rewritten and then
                // rejoined with the same separators in the same places.
                if (Separator.Length > pos)
                {
                    // A null Actual_str throws here while separators remain; an empty string
                    // splits into one empty part, which still reaches GetReplacableText.
                    sTemp = Actual_str.Split(Separator[pos]);

                    for (i = 0; i < sTemp.Length; i++)
                    {
                        ActualText = SplitAndAppend(sTemp[i], Separator, pos + 1, Operator, XMLNodeNavigator);

                        // The separator of this level is put back after every part but the last,
                        // so the rejoined string keeps the original layout; three parts p, q, r
                        // give p + sep + q + sep + r.
                        if ((sTemp.Length > 1) && (i < (sTemp.Length - 1)))
                        {
                            ReturnText = ReturnText + ActualText + Separator[pos];
                        }
                        else
                        {
                            ReturnText += ActualText;
                        }
                    }
                    return ReturnText;
                }
                else
                {
                    //code to replace text

                    ErrorXML = GetReplacableText(XMLNodeNavigator, Actual_str, Operator, ref retVal);
                    // A non-null error string from GetReplacableText would be returned in place of
                    // the piece and joined into the caller's text like any other part.
                    if (ErrorXML == null)
                        return retVal;
                    else
                        return ErrorXML;
                    
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "End SplitAndAppend");
            }

        }

        /// <summary>
        /// this function will replace all the ACTUALTEXT in given input String based on the Operator(CONTAINS, EQUALS)
        /// If ISCASESENSITIVE TRUE is passed as operation than it will Aplly case sensitive operation otherwise reglular equal case insensitive operation
        /// It will return back Replaced result in "TEValueOutputStr" param and will return back ErrorXML
        /// </summary>
        public string GetReplacableText(XPathNavigator xNav_SpecialCharacterXML, string TEValueInputStr, string Operator, ref string TEValueOutputStr)
        {
            string ErrorXML = null;

            #region variable declaration

            string RepString = null;
            string ActString = null;
            string ISCaseSensative = "FALSE";

            XPathNodeIterator xIteta_SpecialCharacterNode = null;

            #endregion variable declaration
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "Begin GetReplacableText");

                // With a null navigator no rules are read and the input is returned unchanged
                // through TEValueOutputStr. The returned error XML is null in every path that does
                // not throw.
                if (xNav_SpecialCharacterXML != null)
                {
                    xIteta_SpecialCharacterNode = xNav_SpecialCharacterXML.Select("descendant::ReplacableString");
                }

                if (xIteta_SpecialCharacterNode != null)
                {
                    while (xIteta_SpecialCharacterNode.MoveNext())
                    {
                        string ActualText = null;

                        if (xIteta_SpecialCharacterNode.Current.SelectSingleNode("ACTUALTEXT") != null)
                        {
                            // InnerXml returns the node content as markup, so entity-escaped
                            // characters are matched and inserted in escaped form; for example, &
                            // is seen as &amp;.
                            ActualText = xIteta_SpecialCharacterNode.Current.SelectSingleNode("ACTUALTEXT").InnerXml;
                        }

                        // Rules with a missing or empty ACTUALTEXT are skipped entirely, which
                        // also keeps an empty pattern away from Contains and Replace.
                        if (!string.IsNullOrEmpty(ActualText))
                        {
                            try
                            {
                                // GetAttribute returns an empty string when the attribute is
                                // absent, so only the value TRUE, in any letter case, selects
                                // case-sensitive matching; anything else, including no attribute,
                                // means case-insensitive.
                                if (xIteta_SpecialCharacterNode.Current.GetAttribute("ISCASESENSETIVE", "") != null)
                                {
                                    ISCaseSensative = xIteta_SpecialCharacterNode.Current.GetAttribute("ISCASESENSETIVE", "").ToUpper();
                                }
                            }
                            catch (Exception)
                            {
                                ISCaseSensative = "FALSE";
                            }

                            // A rule without REPLACABLETEXT leaves RepString null, and every
                            // branch below then skips the replacement.
                            if (xIteta_SpecialCharacterNode.Current.SelectSingleNode("REPLACABLETEXT") != null)
                            {
                                RepString = xIteta_SpecialCharacterNode.Current.SelectSingleNode("REPLACABLETEXT").InnerXml;
                            }

                            // evaluate if only "CONTAINS" OR "EQUALS" is passed as Operator
                            if (Operator.ToUpper().Equals("CONTAINS"))
                            {
                                // found match and also checking case sesative conditio
                                // if match found and also case sensative as well is true
                                if (ISCaseSensative.Equals("TRUE"))
                                {
                                    if (TEValueInputStr.Contains(ActualText))
                                    {
                                        if (RepString != null)
                                            TEValueInputStr = TEValueInputStr.Replace(ActualText, RepString);
                                    }
                                }
                                else if ((TEValueInputStr.ToUpper()).Contains((ActualText).ToUpper()))
                                {
                                    // Regex.Escape makes ACTUALTEXT literal, and the match
                                    // evaluator inserts RepString verbatim, so characters such as
                                    // $ in the replacement are not treated as substitution tokens.
                                    if (RepString != null)
                                        TEValueInputStr = System.Text.RegularExpressions.Regex.Replace(TEValueInputStr, System.Text.RegularExpressions.Regex.Escape(ActualText), objMatch => RepString, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                }

                            }
                            else if (Operator.ToUpper().Equals("EQUALS"))
                            {
                                if (ISCaseSensative.Equals("TRUE"))
                                {
                                    // EQUALS compares the whole value; on a match, using the value
                                    // itself as the search string yields exactly RepString.
                                    if (TEValueInputStr.Equals(ActualText))
                                    {
                                        if (RepString != null)
                                            TEValueInputStr = TEValueInputStr.Replace(TEValueInputStr, RepString);
                                    }
                                }
                                else if ((TEValueInputStr).Equals(ActualText, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (RepString != null)
                                        TEValueInputStr = TEValueInputStr.Replace(TEValueInputStr, RepString);
                                }
                            }
                        }
                        // Both are cleared so nothing from this rule carries into the next.
                        // ISCaseSensative is not reset here but is overwritten by the next rule
                        // that has ACTUALTEXT.
                        ActualText = null;
                        RepString = null;
                    }
                }
                TEValueOutputStr = TEValueInputStr;
                return ErrorXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "End GetReplacableText");
            }

        }

        /// <summary>
        /// this function will clean up the string according to the SPECIALCHARACTER.XML
        /// If passed xNav_SpecialCharacterXML is not null it loops in string and replace all the matching actual strings woith replacable String
        /// </summary>
        public string GetSpecialCharacterText(XPathNavigator xNav_SpecialCharacterXML, string TEValueInputStr, ref string TEValueOutputStr)
        {
            XPathNodeIterator xIteta_SpecialCharacterNode = null;
            string ISCaseSensative = "FALSE";
            string ErrorXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "Begin GetSpecialCharacterText");

                // A null navigator or a null or empty input skips all rules, so TEValueOutputStr
                // receives the input as given, null included.
                if ((xNav_SpecialCharacterXML != null) && (!string.IsNullOrEmpty(TEValueInputStr)))
                {
                    // create iterator for all the nodes. which has "ReplacableString" node
                    if (xNav_SpecialCharacterXML != null)
                    {
                        xIteta_SpecialCharacterNode = xNav_SpecialCharacterXML.Select("descendant::ReplacableString");
                    }

                    if (xIteta_SpecialCharacterNode != null)
                    {
                        // loop in all the nodes
                        while (xIteta_SpecialCharacterNode.MoveNext())
                        {
                            string ActualText = null;
                            string RepString = null;

                            if (xIteta_SpecialCharacterNode.Current.SelectSingleNode("ACTUALTEXT") != null)
                            {
                                ActualText = xIteta_SpecialCharacterNode.Current.SelectSingleNode("ACTUALTEXT").InnerXml;
                            }

                            if (!string.IsNullOrEmpty(ActualText))
                            {
                                try
                                {
                                 if (xIteta_SpecialCharacterNode.Current.GetAttribute("ISCASESENSETIVE", "") != null)
                                     {
                                      ISCaseSensative = xIteta_SpecialCharacterNode.Current.GetAttribute("ISCASESENSETIVE", "").ToUpper();
                                     }
                                 }
                                catch (Exception)
                                {
                                        ISCaseSensative = "FALSE";
                                }

                                if (xIteta_SpecialCharacterNode.Current.SelectSingleNode("REPLACABLETEXT") != null)
                                {
                                    RepString = xIteta_SpecialCharacterNode.Current.SelectSingleNode("REPLACABLETEXT").InnerXml;
                                }

                                // Case-sensitive rules use String.Replace, which replaces every
                                // ordinal occurrence at once.
                                if (ISCaseSensative.Equals("TRUE"))
                                {
                                    if (TEValueInputStr.Contains(ActualText) && RepString != null)
                                        TEValueInputStr = TEValueInputStr.Replace(ActualText, RepString);
                                }
                                else
                                {
                                    // Case-insensitive rules are replaced one occurrence at a
                                    // time, resuming the search just after the inserted text so a
                                    // replacement that contains ACTUALTEXT is not matched again.
                                    // Example: "aXbx" with ACTUALTEXT x and REPLACABLETEXT yy
                                    // finds X at 1, gives "ayybx" and resumes at 3; it finds x at
                                    // 4, gives "ayybyy" and resumes at 6, where IndexOf returns -1
                                    // and the loop ends.
                                    int searchFrom = 0;
                                    // searchFrom may equal the length, which IndexOf accepts and
                                    // reports as no match; a null RepString skips the loop.
                                    while (RepString != null && searchFrom <= TEValueInputStr.Length)
                                    {
                                        int i = TEValueInputStr.IndexOf(ActualText, searchFrom, StringComparison.CurrentCultureIgnoreCase);
                                        if (i < 0)
                                            break;

                                        TEValueInputStr = TEValueInputStr.Substring(0, i) + RepString + TEValueInputStr.Substring(i + ActualText.Length);
                                        searchFrom = i + RepString.Length;
                                    }
                                }
                                RepString = null;
                                ActualText = null;
                                // The case flag is reset after each rule, so the next rule is
                                // matched case-insensitively unless it sets TRUE itself.
                                ISCaseSensative = "FALSE";
                            }
                        }
                    }
                }
                TEValueOutputStr = TEValueInputStr;
                return ErrorXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementValueFacade.cs", SessionID, "End GetSpecialCharacterText");
            }
        }
       
    }
}
