/*
 * Sends entity updates, entity creates and digital-asset option searches to the object manager
 * through OMInterface. Each call builds request XML, runs it, and passes back either error XML or
 * the result XML. The static create/update helpers write the entity XML returned by the object
 * manager back into their ref argument. GetOption combines three inputs into one DIGITALASSET
 * search: the tag configuration, a taxonomy filter configuration file and the taxonomy data. It
 * gives each filter an ID from a running counter and records those IDs in a combination
 * expression. The instance methods log their start and end and return exceptions as error XML,
 * while the static helpers rethrow them.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Text;
using System.Xml.XPath;
using System.Data.Common;
using Welbeza.Framework;
using Welbeza.Services.Engines.DAMEngine;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public class ArtworkProducerEngine : ALBaseEngine
    {
        /// <summary>
        /// Marker used in two ways: ConvertSeparatorToDelimiterSeparator is given it when splitting
        /// multi-value options, and option values are wrapped in it on both sides before a LIKE
        /// filter is built.
        /// </summary>
        private const string cStr_MultiselectDelimiter = "$AL$";
        /// <summary>
        /// Created in every constructor, so ObjectReordering and GetOption can append errors
        /// without a null check.
        /// </summary>
        ALErrorCommon objErrorCommon; 
        /// <summary>
        /// Only the catch blocks of ObjectReordering and GetOption write this field. Each passes
        /// the current value into AppendError and then replaces it with the error collection XML.
        /// </summary>
        string ReturnErrorXML;
        

        
        /// <summary>
        /// Parameterless constructor. It only prepares the error collector and leaves the base
        /// class fields at their defaults.
        /// </summary>
        public ArtworkProducerEngine()
        {
            objErrorCommon = new ALErrorCommon();
        }
        

        /// <summary>
        /// Passes the user, language and tenant to the base engine. UserID, Language and TenantName
        /// are later copied into every OMInterface and into the search session info.
        /// </summary>
        public ArtworkProducerEngine(ulong UserID,string Language, string TenantName):base(UserID, Language, TenantName)
        {
            objErrorCommon = new ALErrorCommon();
        }

        /// <summary>
        /// Also passes a solution name. GetOption needs it to find the taxonomy filter
        /// configuration file.
        /// </summary>
        public ArtworkProducerEngine(ulong UserID, string Language, string TenantName, string SolutionName) : base(UserID, Language, TenantName, SolutionName)
        {
            objErrorCommon = new ALErrorCommon();
        }

        
        /// <summary>
        /// Wraps ReorderXML in one ENTITY/UPDATEDATA operation and runs it. Returns null on success
        /// and error collection XML on failure; exceptions also come back as XML and are not
        /// thrown. ReorderXML is passed by ref but is never reassigned. The queue is built with
        /// false, while CreateAndUpdateData passes true.
        /// </summary>
        public string ObjectReordering(ref string ReorderXML)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            OMInterface objOMInterface = null;
            string strErrorXML = null;

            try
            {
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducer.cs", SessionID.ToString(), "Engine ObjectReordering Starts");
                objOperationQueue = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "UPDATEDATA");
                objOperation.AddParameter("INPUTXML", ReorderXML);
                objOperationQueue.AddOperation(objOperation);
                // The queue's Xml is the request document that Execute receives by ref. Any
                // rewritten request it hands back is not used by this method.
                strInputXML = objOperationQueue.Xml;
                objOMInterface = new OMInterface(UserID, Language, TenantName);
                // A null return means success. Any other value is the object manager's error XML.
                strErrorXML = objOMInterface.Execute(ref strInputXML);

                if (strErrorXML != null)
                {
                    // Wraps the object manager's error XML under this method's own error code, so
                    // callers receive one error collection.
                    objErrorCommon.AppendError("APENGINE_ARTWORKPRODUCER_OBJECTREORDERING_FAILED", this.GetType().ToString(), "ObjectReordering", null, strErrorXML);
                    strErrorXML = objErrorCommon.ErrorCollectionXML;
                    return strErrorXML;
                }

                return null;
            }
            catch (Exception e)
            {
                // Any exception, including one raised while building the queue, is turned into
                // error XML. The caller only ever sees a string result.
                objErrorCommon.AppendError("APENGINE_ARTWORKPRODUCER_OBJECTREORDERING_EXCEPTION", this.GetType().ToString(), "ObjectReordering", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Runs on every exit path, so each "Starts" log entry gets a matching "Ends"
                // entry.
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducer.cs", SessionID.ToString(), "Engine ObjectReordering Ends");
            }
        }

       
        

        


        /// <summary>
        /// Parses OperationXML and handles only APIName "CREATEDATA". For that value it returns the
        /// inner XML of the PARAM named INPUTXML. Any other APIName returns null. OperationXML is
        /// read but never changed.
        /// </summary>
        public static string ProcessReturnXML(ref string OperationXML, string APIName)
        {
            XPathDocument objXPathDocument = null;
            XPathNavigator objParentNavigator = null;
            XPathNavigator objChildNavigator = null;
            string ReturnXML = null;

            try
            {
                objXPathDocument = new XPathDocument(new StringReader(OperationXML));
                objParentNavigator = objXPathDocument.CreateNavigator();

                switch (APIName)
                {
                    case "CREATEDATA":
                        // Expects the request layout INPUTXML/OPERATION/PARAM[@Name='INPUTXML'].
                        // If no such node exists, reading InnerXml throws, and the catch rethrows
                        // the exception to the caller.
                        objChildNavigator = objParentNavigator.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']");
                        ReturnXML = objChildNavigator.InnerXml;
                        break;
                }
                objChildNavigator = null;
                objParentNavigator = null;
                objXPathDocument = null;

                return ReturnXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs MethodName on ENTITY with EntityXML as its INPUTXML parameter, in a queue built
        /// with true. On success it replaces EntityXML with the entity XML from the request that
        /// Execute handed back, so a caller gets back values the object manager filled in. Returns
        /// null on success or the error XML unchanged, and rethrows exceptions.
        /// </summary>
        public static string CreateAndUpdateData(ref string EntityXML, string MethodName, ulong UserID,string Language, string TenantName)
        {
            OMInterface objOMInterface = null;
            string ReturnErrorXML = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string strInputXML = null;
            XmlDocument objXmlDocument = null;
            XmlNode objChildNode = null;

            try
            {
                objOMInterface = new OMInterface(UserID, Language, TenantName);

                objOperationQueue = new OperationQueue(true);
                objOperation = new Operation("ENTITY", MethodName);
                objOperation.AddParameter("INPUTXML", EntityXML);
                objOperationQueue.AddOperation(objOperation);
                strInputXML = objOperationQueue.Xml;
                // Execute may rewrite strInputXML in place. The code below reads the result from
                // that rewritten request, not from the return value.
                ReturnErrorXML = objOMInterface.Execute(ref strInputXML);

                // The request is parsed only on success. On failure EntityXML keeps the caller's
                // original value.
                if (ReturnErrorXML == null)
                {
                    objXmlDocument = new System.Xml.XmlDocument();
                    objXmlDocument.LoadXml(strInputXML);
                    // Takes the first PARAM whatever its Name attribute is, then uses only its
                    // first child node. That PARAM must have at least one child, or the OuterXml
                    // access throws and the exception reaches the caller.
                    objChildNode = objXmlDocument.SelectSingleNode("INPUTXML/OPERATION/PARAM");

                    if (objChildNode != null)
                    {
                        EntityXML = objChildNode.ChildNodes[0].OuterXml;
                    }
                }

                return ReturnErrorXML;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {

                objXmlDocument = null;
                objChildNode = null;
                objOMInterface = null;
            }
        }

        /// <summary>
        /// Does the same work as CreateAndUpdateData, but builds the request by hand so it can set
        /// ACCESSCONTROLCHECKREQUIRED to False and TRANSACTION to True. The result handling
        /// matches: EntityXML is replaced on success, error XML is returned otherwise, and
        /// exceptions are rethrown.
        /// </summary>
        public static string CreateAndUpdateDataWithoutAccessControlCheck(ref string EntityXML, string MethodName, ulong UserID, string Language, string TenantName)
        {
            OMInterface objOMInterface = null;
            string ReturnErrorXML = null;
            string strInputXML = null;
            XmlDocument objXmlDocument = null;
            XmlNode objChildNode = null;

            try
            {
                XmlDocument objRequestDocument = new XmlDocument();
                // Fixed request template. METHOD and the INPUTXML PARAM are empty here and are
                // filled in by the next steps.
                objRequestDocument.LoadXml(@"<INPUTXML>
                                  <TRANSACTION>True</TRANSACTION>
                                  <OPERATION>
                                    <OBJECTNAME>ENTITY</OBJECTNAME>
                                    <METHOD></METHOD>
                                    <ACCESSCONTROLCHECKREQUIRED>False</ACCESSCONTROLCHECKREQUIRED>
                                    <PARAM Name='INPUTXML'></PARAM>
                                  </OPERATION>
                                </INPUTXML>");
                // A null MethodName becomes an empty METHOD element instead of throwing.
                objRequestDocument.SelectSingleNode("INPUTXML/OPERATION/METHOD").InnerText = MethodName ?? string.Empty;
                // A null or empty EntityXML leaves PARAM empty. Otherwise the string is parsed as
                // an XML fragment, so malformed EntityXML throws an XmlException before anything
                // is executed.
                if (!string.IsNullOrEmpty(EntityXML))
                {
                    objRequestDocument.SelectSingleNode("INPUTXML/OPERATION/PARAM").InnerXml = EntityXML;
                }
                // The finished template is serialized. Execute receives this string by ref and may
                // replace it.
                strInputXML = objRequestDocument.OuterXml;
               
                objOMInterface = new OMInterface(UserID, Language, TenantName);
                ReturnErrorXML = objOMInterface.Execute(ref strInputXML);

                // On success the request is parsed again and the first child of the PARAM element
                // becomes the new EntityXML. An empty PARAM makes that access throw.
                if (ReturnErrorXML == null)
                {
                    objXmlDocument = new System.Xml.XmlDocument();
                    objXmlDocument.LoadXml(strInputXML);
                    objChildNode = objXmlDocument.SelectSingleNode("INPUTXML/OPERATION/PARAM");

                    if (objChildNode != null)
                    {
                        EntityXML = objChildNode.ChildNodes[0].OuterXml;
                    }
                }

                return ReturnErrorXML;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {

                objXmlDocument = null;
                objChildNode = null;
                objOMInterface = null;
            }
        }

        






        /// <summary>
        /// Replaces every character outside ASCII a–z, A–Z and 0–9 with one underscore, so the
        /// length never changes. Example: "Art-01 é" becomes "Art_01__". Always returns null, and a
        /// null InputStr throws when its Length is read.
        /// </summary>
        public static string ConvertToAlphaNumericString(ref string InputStr)
        {
            string ReturnErrorXML = null;
            StringBuilder strBuild = null;
            int i;

            try
            {
                strBuild = null;
                strBuild = new StringBuilder();

                for (i = 0; i < InputStr.Length; i++)
                {
                    // Compares UTF-16 code units, so accented letters and both halves of a
                    // surrogate pair are replaced too.
                    if (((InputStr[i] >= 'a') && (InputStr[i] <= 'z')) || ((InputStr[i] >= 'A') && (InputStr[i] <= 'Z')) || ((InputStr[i] >= '0') && (InputStr[i] <= '9')))
                    {
                        strBuild.Append(InputStr[i].ToString());
                    }
                    else
                    {
                        strBuild.Append("_");
                    }
                }

                InputStr = strBuild.ToString();
                return ReturnErrorXML;
            }
            catch (Exception e)
            {
                throw e;
            }

        }


        

        /// <summary>
        /// Replaces each listed character with '_' in the order given. Example: "a/b:c" with { '/',
        /// ':' } becomes "a_b_c". Repeated entries or '_' itself change nothing more. Always
        /// returns null, and a null string or null array throws.
        /// </summary>
        public static string RepalceUnwantedCharacter(ref string InputStr, char[] CharToReplace)
        {
            string ReturnErrorXML = null;

            try
            {
                for (int i = 0; i < CharToReplace.Length; i++)
                {
                    InputStr = InputStr.Replace(CharToReplace[i], '_');
                }

                return ReturnErrorXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds a DIGITALASSET search from three inputs and passes it to GetHierarchialData. The
        /// inputs are the tag configuration, the TAGOPTIONS section of the taxonomy filter
        /// configuration and the taxonomy data. The found options come back in OptionsXML. The
        /// return value is whatever GetHierarchialData returns, null when either input string is
        /// empty, or error XML after an exception.
        /// </summary>
        public string GetOption(string TagName, string TagConfiguration, string TaxonomyDataXML, bool BookTaxonomy, out string OptionsXML)
        {
            string ReturnXML = null;
            StringBuilder sbFilterXML = null;
            StringBuilder sbRelationship = null;
            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            XPathNodeIterator objXPathNodeIterator = null;
            OMInterface objOMInterface = null;
            XPathDocument objXPathDocumentData = null;
            XPathNavigator objXPathNavigatorData = null;
            XPathNavigator objXPathNavigatorDataTemp = null;
            string strCombination = null;
            StringBuilder sbGOMXML = null;
            string configPath = null;
            XPathDocument objDoc = null;
            XPathNavigator objXPathNavigatorTaxonomyFilter = null;
            XPathNavigator objXPathNavigatorTaxonomyFilterTemp = null;
            XPathNavigator objXPathNavigatorTemp = null;
            string strInnerFilterCombination = null;
            string strFilterName = null;
            string strUIType = null;
            string fldSelType = null;
            string filterDataType = null;
            string strCalenraderFilterType = null;
            string strOptionValue = null;
            int fltrCntr = 1;
            StringBuilder sbRootNodeFilterCombination = null;
            string relationshipName = null;
            string relatedObjectName = null;
            string optionValue = null;
            string filterMandatory = null;
            // The out parameter has to be set before any return. Callers get null when no search
            // runs.
            OptionsXML = null;

            try
            {
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducer.cs", SessionID.ToString(), "Engine GetOption Starts");
                // If either input is empty, nothing is built or executed. The method returns null
                // and OptionsXML stays null.
                if (!(string.IsNullOrEmpty(TagConfiguration)) && !(string.IsNullOrEmpty(TaxonomyDataXML)))
                {
                    sbFilterXML = new StringBuilder(40);
                    sbRelationship = new StringBuilder(40);
                    sbGOMXML = new StringBuilder(40);
                    // The filter configuration is found by tenant and solution and is read from
                    // disk on each call.
                    configPath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, "TaxonomyFilterConfiguration");
                    objDoc = new XPathDocument(configPath);
                    objXPathNavigatorTaxonomyFilter = objDoc.CreateNavigator();
                    // All later lookups of specific filters by name run against this TAGOPTIONS
                    // node, so the configuration file must contain it.
                    objXPathNavigatorTaxonomyFilter = objXPathNavigatorTaxonomyFilter.SelectSingleNode("FILTERCONFIGURATION/TAGOPTIONS");
                    objXPathDocument = new XPathDocument(new StringReader(TagConfiguration));
                    objXPathNavigator = objXPathDocument.CreateNavigator();
                    // Null when the tag configuration has no TAGCONFIGURATION root. The blocks
                    // below check for that before reading relationships and default filters.
                    objXPathNavigator = objXPathNavigator.SelectSingleNode("TAGCONFIGURATION");
                    objXPathDocumentData = new XPathDocument(new StringReader(TaxonomyDataXML));
                    objXPathNavigatorData = objXPathDocumentData.CreateNavigator();

                    
                    // Only the root element differs between book and artwork data. Every
                    // ExpressionValue XPath below is evaluated relative to this node.
                    if (BookTaxonomy)
                    {
                        objXPathNavigatorData = objXPathNavigatorData.SelectSingleNode("BOOKCOLLECTION");

                    }
                    else
                    {
                        objXPathNavigatorData = objXPathNavigatorData.SelectSingleNode("ARTWORKCOLLECTION");

                    }

                    

                    // fltrCntr is the next free FILTERID. This builder collects the boolean
                    // expression over those IDs that ends up in FILTERCOMBINATION.
                    sbRootNodeFilterCombination = new StringBuilder(20);
                    sbFilterXML.Append("<FILTERLIST>");

                    // The first fixed filter, MARKEDASDELETED equal to 0, always gets ID 1.
                    sbFilterXML.AppendFormat(@"<FILTER>
                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                            <FILTERID>{0}</FILTERID>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>", fltrCntr);
                    // The builder is always empty at this point, so the combination becomes "(1)"
                    // and the counter moves to 2.
                    if (sbRootNodeFilterCombination.ToString() == "")
                    {
                        sbRootNodeFilterCombination.AppendFormat("({0})", fltrCntr++);
                    }
                    // Fixed ASSETEXPIRED filter with ID 2. Afterwards the combination is "(1) AND
                    // (2)" and the counter is 3.
                    sbFilterXML.AppendFormat(@"<FILTER>
                                            <EXPRESSION>ASSETEXPIRED</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                            <FILTERID>{0}</FILTERID>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>", fltrCntr);
                    sbRootNodeFilterCombination.AppendFormat(" AND ({0})", fltrCntr++);

                    // TagName is used only to decide whether the tag taxonomy relationship is
                    // added. Its value is not put into any filter.
                    if (!string.IsNullOrEmpty(TagName))
                    {
                        sbRelationship.Append("<RELATIONSHIP NAME='DIGITALASSET_TAGTAXONOMY'></RELATIONSHIP>");
                    }

                    // The relationship from OPTIONVALUEINFO is added only when the relationship
                    // name, related object name and option value column are all non-empty. Only
                    // the name appears in the request.
                    if (objXPathNavigator != null)
                    {
                        if (objXPathNavigator.SelectSingleNode("OPTIONVALUEINFO/RELATIONSHIPNAME") != null)
                        {
                            relationshipName = objXPathNavigator.SelectSingleNode("OPTIONVALUEINFO/RELATIONSHIPNAME").Value;
                        }

                        if (objXPathNavigator.SelectSingleNode("OPTIONVALUEINFO/RELATEDOBJECTNAME") != null)
                        {
                            relatedObjectName = objXPathNavigator.SelectSingleNode("OPTIONVALUEINFO/RELATEDOBJECTNAME").Value;
                        }

                        if (objXPathNavigator.SelectSingleNode("OPTIONVALUEINFO/OPTIONVALUECOLUMN") != null)
                        {
                            optionValue = objXPathNavigator.SelectSingleNode("OPTIONVALUEINFO/OPTIONVALUECOLUMN").Value;
                        }

                        if (!string.IsNullOrEmpty(relationshipName) && !string.IsNullOrEmpty(relatedObjectName) && !string.IsNullOrEmpty(optionValue))
                        {
                            sbRelationship.AppendFormat("<RELATIONSHIP NAME='{0}'></RELATIONSHIP>", relationshipName);
                        }

                    }

                    if (objXPathNavigator != null)
                    {
                        // Each default filter's inner XML is copied as is, with the next FILTERID
                        // added. Example: two default filters get IDs 3 and 4, the combination
                        // becomes "(1) AND (2) AND (3) AND (4)" and the counter becomes 5.
                        objXPathNodeIterator = objXPathNavigator.Select("DEFAULTFILTERS/FILTER");
                        while (objXPathNodeIterator.MoveNext())
                        {
                            sbFilterXML.AppendFormat("<FILTER>{0}<FILTERID>{1}</FILTERID></FILTER>", objXPathNodeIterator.Current.InnerXml, fltrCntr);
                            sbRootNodeFilterCombination.AppendFormat(" AND ({0})", fltrCntr++);
                        }
                    }

                    if (objXPathNavigator != null)
                    {
                        objXPathNodeIterator = objXPathNavigator.Select("SPECIFICFILTERS/FILTER");
                    }

                    // Declared outside the loop. Every filter that reaches the value-building code
                    // sets it again from its own Conjunction attribute.
                    string strConjunction = null;

                    // Handles each specific filter in turn: find its configuration by Name,
                    // evaluate its ExpressionValue XPath against the data, and then either add
                    // value filters or handle the missing value.
                    while (objXPathNodeIterator.MoveNext())
                    {
                        objXPathNavigatorTaxonomyFilterTemp = null;
                        strFilterName = objXPathNodeIterator.Current.GetAttribute("Name", "");

                        if (!string.IsNullOrEmpty(strFilterName))
                        {
                            // The name is placed inside a quoted XPath literal, so a name
                            // containing an apostrophe makes the expression invalid. The exception
                            // that follows ends GetOption with error XML.
                            objXPathNavigatorTaxonomyFilterTemp = objXPathNavigatorTaxonomyFilter.SelectSingleNode("FILTER [@Name='" + strFilterName + "']");
                        }

                        // A filter without a Name, or whose name has no configuration entry, is
                        // skipped without using a filter ID.
                        if (objXPathNavigatorTaxonomyFilterTemp != null)
                        {
                            strCombination = objXPathNavigatorTaxonomyFilterTemp.GetAttribute("ExpressionValue", "");
                        }
                        else
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(strCombination))
                        {
                            // ExpressionValue is an XPath into the BOOKCOLLECTION or
                            // ARTWORKCOLLECTION data. Its node's inner XML is the value the user
                            // chose.
                            objXPathNavigatorDataTemp = objXPathNavigatorData.SelectSingleNode(strCombination);
                        }
                        else
                        {
                            continue;
                        }

                        // No value was chosen for this filter. A Mandatory="YES" filter
                        // (case-insensitive) stops the whole search and returns an empty
                        // DIGITALASSETCOLLECTION. Other filters add nothing, except that list-type
                        // filters may add their configured inner filter.
                        if (objXPathNavigatorDataTemp == null || string.IsNullOrEmpty(objXPathNavigatorDataTemp.InnerXml))
                        {
                            filterMandatory = objXPathNavigatorTaxonomyFilterTemp.GetAttribute("Mandatory", "");
                            if (!string.IsNullOrEmpty(filterMandatory) && filterMandatory.ToUpper() == "YES")
                            {
                                // Returns before the search is run, so ReturnXML is still null and
                                // callers see success with no options.
                                OptionsXML = @"<DIGITALASSETCOLLECTION/>";
                                return ReturnXML;
                            }
                            
                                // For list-type filters without a value, the configured inner
                                // FILTERSTRING is appended as is, together with the optional
                                // FILTERCOMBINATION_NOTMANDATORY. fltrCntr does not move here.
                                strUIType = objXPathNavigatorTaxonomyFilterTemp.GetAttribute("UIType", "").ToUpper();
                                switch (strUIType)
                                {
                                    case "MULTISELECT":
                                    case "CHECKBOX":
                                    case "DROPDOWNLIST":
                                    case "RADIOBUTTON":

                                        if (objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERSTRING") != null)
                                        {
                                            objXPathNavigatorDataTemp = objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERSTRING");
                                            sbFilterXML.Append(objXPathNavigatorDataTemp.InnerXml);
                                            objXPathNavigatorTemp = objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERCOMBINATION_NOTMANDATORY");
                                            if (objXPathNavigatorTemp != null)//we added if condiition because INNERFILTER/FILTERCOMBINATION_NOTMANDATORY may not exist in filter config in later version
                                                sbRootNodeFilterCombination.AppendFormat(" AND ({0})", objXPathNavigatorTemp.InnerXml);
                                        }
                                        break;
                                }
                            
                           continue;
                           
                        }

                        // The chosen value is taken from the data node's raw inner XML, so any
                        // markup inside it is carried into the filter.
                        strOptionValue = objXPathNavigatorDataTemp.InnerXml;
                        strUIType = objXPathNavigatorTaxonomyFilterTemp.GetAttribute("UIType", "").ToUpper();
                        fldSelType = objXPathNavigatorTaxonomyFilterTemp.GetAttribute("FieldSelectionType", "");
                        filterDataType = objXPathNavigatorTaxonomyFilterTemp.GetAttribute("DataType", "").ToUpper();
                        strConjunction = objXPathNavigatorTaxonomyFilterTemp.GetAttribute("Conjunction", "").ToUpper();
                        strCalenraderFilterType = null;

                        // Stores the effective type in strCalenraderFilterType. The switch below
                        // still branches on the configured UIType, but the effective type decides
                        // between LIKE and EQUALTO and whether values are wrapped.
                        GetActualUIType(strUIType, fldSelType, out strCalenraderFilterType);

                        switch (strUIType)
                        {
                            // A date value becomes one EQUALTO filter, with the value placed
                            // inside a VALUE element and ANDed into the combination under the
                            // current ID.
                            case "CALENDAR":
                                sbRootNodeFilterCombination.AppendFormat(" AND ({0})", fltrCntr);
                                sbFilterXML.AppendFormat(@"<FILTER>
                                                <EXPRESSION>{0}</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE><VALUE>
                                                {1}
                                                </VALUE></EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <FILTERID>{2}</FILTERID>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("EXPRESSION").InnerXml, strOptionValue, fltrCntr++);
                                // Every filter configuration entry needs a RELATIONSHIPNAME
                                // element, even an empty one. The element is read without a null
                                // check, and an empty one adds no relationship to the filter.
                                if (!(string.IsNullOrEmpty(objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml)))
                                {
                                    sbFilterXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml);
                                }
                                sbFilterXML.Append("</FILTER>");
                                break;

                            case "MULTISELECT":
                            case "CHECKBOX":

                                string[] strOptionSplit = null;
                                string strFilterCombination = null;
                                string filterValue = null;
                                ALCommon objALCommon = null;
                                objALCommon = new ALCommon();
                                // Values of any data type other than BOOLEAN are split by
                                // ConvertSeparatorToDelimiterSeparator into strOptionSplit. A
                                // boolean value is kept as one element.
                                if (filterDataType.ToUpper() != "BOOLEAN")
                                {
                                    objALCommon.ConvertSeparatorToDelimiterSeparator(strOptionValue, cStr_MultiselectDelimiter, ref strOptionValue, ref strOptionSplit, true, TenantName);
                                }
                                else
                                {
                                    strOptionSplit = new string[] { strOptionValue };
                                }

                                foreach (string objStrOptionSplit in strOptionSplit)
                                {
                                    // When the effective type is still multi-value, each non-empty
                                    // value becomes a LIKE filter. These filters are joined with
                                    // the configured Conjunction, or with OR when none is set.
                                    // Example: values Red and Blue with the counter at 5 and no
                                    // conjunction give "(5) OR (6)" and leave the counter at 7.
                                    if (string.Compare(strCalenraderFilterType, "DROPDOWNLIST", true) != 0 && string.Compare(strCalenraderFilterType, "RADIOBUTTON", true) != 0)
                                    {
                                        if (!string.IsNullOrEmpty(objStrOptionSplit))
                                        {
                                            if (string.IsNullOrEmpty(strFilterCombination))
                                            {
                                                strFilterCombination = "(" + fltrCntr + ")";
                                            }
                                            else
                                            {
                                                if (string.IsNullOrEmpty(strConjunction))
                                                {
                                                    strFilterCombination = strFilterCombination + " OR (" + fltrCntr + ")";
                                                }
                                                else
                                                {
                                                    strFilterCombination = strFilterCombination + " " + strConjunction + " (" + fltrCntr + ")";
                                                }
                                            }

                                            // When the effective type is non-empty, the value is
                                            // wrapped in the delimiter. Example: Red becomes
                                            // "$AL$Red$AL$".
                                            if (!string.IsNullOrEmpty(strCalenraderFilterType))
                                            {
                                                filterValue = cStr_MultiselectDelimiter + objStrOptionSplit + cStr_MultiselectDelimiter;
                                            }
                                            else
                                            {
                                                filterValue = objStrOptionSplit;
                                            }
                                            
                                            sbFilterXML.AppendFormat(@"<FILTER>
                                            <EXPRESSION>{0}</EXPRESSION>
	                                            <OPERATOR>LIKE</OPERATOR>
	                                            <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
	                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <FILTERID>{2}</FILTERID>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("EXPRESSION").InnerXml, filterValue, fltrCntr++);
                                            if (!(string.IsNullOrEmpty(objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml)))
                                            {
                                                sbFilterXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml);
                                            }
                                            sbFilterXML.Append("</FILTER>");
                                        }
                                    }
                                    else
                                    {
                                        // A FieldSelectionType other than MULTIPLE turns the
                                        // effective type into DROPDOWNLIST. Each value then
                                        // becomes an EQUALTO filter, and the filters are always
                                        // joined with OR.
                                        if (!string.IsNullOrEmpty(objStrOptionSplit))
                                        {
                                            if (string.IsNullOrEmpty(strFilterCombination))
                                            {
                                                strFilterCombination = "(" + fltrCntr + ")";
                                            }
                                            else
                                            {
                                                strFilterCombination = strFilterCombination + " OR (" + fltrCntr + ")";
                                            }
                                            sbFilterXML.AppendFormat(@"<FILTER>
                                            <EXPRESSION>{0}</EXPRESSION>
	                                            <OPERATOR>EQUALTO</OPERATOR>
	                                            <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
	                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <FILTERID>{2}</FILTERID>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("EXPRESSION").InnerXml, objStrOptionSplit, fltrCntr++);
                                            if (!(string.IsNullOrEmpty(objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml)))
                                            {
                                                sbFilterXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml);
                                            }
                                            sbFilterXML.Append("</FILTER>");
                                        }
                                    }
                                }


                                // A configured inner filter is appended as is. Its
                                // FILTERCOMBINATION template must also exist, and its
                                // $CURRENTFILTER$ placeholder is replaced by the value combination
                                // built above. Example: template "$CURRENTFILTER$ AND (30)" with
                                // "(5) OR (6)" gives "(5) OR (6) AND (30)".
                                if (objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERSTRING") != null)
                                {
                                    objXPathNavigatorDataTemp = objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERSTRING");
                                    objXPathNavigatorTemp = objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERCOMBINATION");
                                    sbFilterXML.Append(objXPathNavigatorDataTemp.InnerXml);
                                    strFilterCombination = objXPathNavigatorTemp.InnerXml.Replace("$CURRENTFILTER$", strFilterCombination);

                                }

                                // The finished value combination is ANDed into the root expression
                                // as one parenthesized group.
                                if (strOptionSplit.Length > 0)
                                {
                                    sbRootNodeFilterCombination.AppendFormat(" AND ({0})", strFilterCombination);
                                }
                                break;

                            // A single-choice filter adds one filter for the whole value under the
                            // current ID. That ID, or a configured inner combination that contains
                            // it, is ANDed into the root expression.
                            case "DROPDOWNLIST":
                            case "RADIOBUTTON":
                                if (objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERSTRING") != null)
                                {
                                    objXPathNavigatorDataTemp = objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERSTRING");
                                    objXPathNavigatorTemp = objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("INNERFILTER/FILTERCOMBINATION");
                                    sbFilterXML.Append(objXPathNavigatorDataTemp.InnerXml);
                                    // $CURRENTFILTER$ is replaced by the ID that the filter below
                                    // is about to receive, so the template has to be filled before
                                    // the counter moves on.
                                    strInnerFilterCombination = objXPathNavigatorTemp.InnerXml.Replace("$CURRENTFILTER$", fltrCntr.ToString());
                                    sbRootNodeFilterCombination.AppendFormat(" AND ({0})", strInnerFilterCombination);
                                }
                                else
                                {
                                    sbRootNodeFilterCombination.AppendFormat(" AND ({0})", fltrCntr);
                                }

                                // When FieldSelectionType MULTIPLE turns the effective type into
                                // CHECKBOX, the whole value is wrapped in the delimiter and
                                // matched with LIKE. Otherwise it is matched exactly.
                                if (string.Compare(strCalenraderFilterType, "MULTISELECT", true) == 0 || string.Compare(strCalenraderFilterType, "CHECKBOX", true) == 0)
                                {
                                    sbFilterXML.AppendFormat(@"<FILTER>
                        				                    <EXPRESSION>{0}</EXPRESSION>
			                                                <OPERATOR>LIKE</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            <FILTERID>{2}</FILTERID>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("EXPRESSION").InnerXml, cStr_MultiselectDelimiter + strOptionValue + cStr_MultiselectDelimiter, fltrCntr++);
                                }
                                else
                                {
                                    sbFilterXML.AppendFormat(@"<FILTER>
                        				                    <EXPRESSION>{0}</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            <FILTERID>{2}</FILTERID>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("EXPRESSION").InnerXml, strOptionValue, fltrCntr++);
                                }
                                if (!(string.IsNullOrEmpty(objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml)))
                                {
                                    sbFilterXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml);
                                }
                                sbFilterXML.Append("</FILTER>");
                                break;

                            default:
                                // Any other UI type gets its operator from the upper-cased
                                // DataType. A data type not listed in GetOperator gives an empty
                                // OPERATOR element.
                                string strOperator = GetOperator(filterDataType);
                                    sbRootNodeFilterCombination.AppendFormat(" AND ({0})", fltrCntr);
                                    sbFilterXML.AppendFormat(@"<FILTER>
                        				                    <EXPRESSION>{0}</EXPRESSION>
			                                                <OPERATOR>{1}</OPERATOR>
			                                                <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            <FILTERID>{3}</FILTERID>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("EXPRESSION").InnerXml, strOperator, strOptionValue, fltrCntr++);
                                    if (!(string.IsNullOrEmpty(objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml)))
                                    {
                                        sbFilterXML.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", objXPathNavigatorTaxonomyFilterTemp.SelectSingleNode("RELATIONSHIPNAME").InnerXml);
                                    }
                                    sbFilterXML.Append("</FILTER>");
                                break;
                        }
                    }

                    // The combination is written after all FILTER elements. It refers to every
                    // FILTERID assigned above and to any IDs supplied by inner filter strings.
                    sbFilterXML.AppendFormat("<FILTERCOMBINATION>{0}</FILTERCOMBINATION>", sbRootNodeFilterCombination);
                    sbFilterXML.Append("</FILTERLIST>");

                    // The search selects DIGITALASSETID from DIGITALASSET entities. The filter
                    // list and the relationships ({5}) both go inside TARGETENTITY, and the
                    // session info comes from the engine's base properties.
                    sbGOMXML.AppendFormat(@"<SEARCH>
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
                                                {0}{5}
                                            </TARGETENTITY>
                                            <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'></SESSIONINFO>
                                        </SEARCH>", sbFilterXML, this.Language, this.TenantName, this.UserID, this.SessionID, sbRelationship);

                    objOMInterface = new OMInterface(UserID, Language, TenantName);
                    // GetHierarchialData fills OptionsXML with the results, and its return value
                    // becomes GetOption's return value.
                    ReturnXML = objOMInterface.GetHierarchialData(sbGOMXML.ToString(), ref OptionsXML);
                }
                return ReturnXML;
            }
            catch (Exception e)
            {
                // An exception from any step, such as a missing configuration node, ends the
                // method with error XML. OptionsXML keeps whatever value it had by then.
                objErrorCommon.AppendError("APENGINE_ARTWORKPRODUCER_GETOPTION_EXCEPTION", this.GetType().ToString(), "GetOption", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkProducer.cs", SessionID.ToString(), "Engine GetOption Ends");
            }
        }

        /// <summary>
        /// Works out the effective UI type from FieldSelectionType, comparing case-insensitively.
        /// MULTIPLE turns DROPDOWNLIST or RADIOBUTTON into CHECKBOX. Any other non-empty value
        /// turns CHECKBOX or MULTISELECT into DROPDOWNLIST. Example: RADIOBUTTON with "multiple"
        /// gives CHECKBOX. In every other case UIType is returned exactly as given.
        /// </summary>
        private void GetActualUIType(string UIType, string FieldSelectionType, out string ActualUIType)
        {
            if (!string.IsNullOrEmpty(FieldSelectionType))
            {
                if (string.Compare(FieldSelectionType, "MULTIPLE", true) == 0)
                {
                    // UIType is upper-cased here, so with a non-empty FieldSelectionType a null
                    // UIType throws. GetOption always passes a non-null, upper-cased value.
                    switch (UIType.ToUpper())
                    {
                        case ("DROPDOWNLIST"):
                        case ("RADIOBUTTON"):
                            ActualUIType = "CHECKBOX";
                            return;
                        default:
                            ActualUIType = UIType;
                            return;
                    }
                }
                else
                {
                    switch (UIType.ToUpper())
                    {
                        case ("CHECKBOX"):
                        case ("MULTISELECT"):
                            ActualUIType = "DROPDOWNLIST";
                            return;
                        default:
                            ActualUIType = UIType;
                            return;
                    }
                }
            }
            else
            {
                ActualUIType = UIType;
            }
        }

        

        /// <summary>
        /// Maps an upper-cased data type to a search operator by exact, case-sensitive match.
        /// Text-like types give LIKE, and numeric and boolean types give EQUALTO. Any other value,
        /// null included, gives an empty string.
        /// </summary>
        private string GetOperator(string DataType)
        {
            string strOperator = "";
            switch (DataType)
            {
                case "TEXTAREA":
                case "TEXT":
                case "EDITBOX":
                case "STRING":
                    strOperator = "LIKE";
                    break;
                case "INTEGER":
                case "FLOAT":
                case "DESCIMAL":
                case "DECIMAL":
                case "BOOLEAN":
                    strOperator = "EQUALTO";
                    break;
            }

            return strOperator;
        }
    }
}
