/*
 * Reads entity and facet type definitions through OMInterface.GetTypeData and reshapes them for
 * callers. Each read is a single-operation OperationQueue built by ReadTypeHierarchy or
 * GetTypeData. The public methods list a type's direct facet relations, find a type by id by
 * scanning all types of a kind, or fetch one by name. ValidateFacetInformation walks an entity's
 * XML alongside its type hierarchy, recursing one facet level at a time. It reads each facet type
 * once into a shared cache, removes unknown fields and empties malformed NUMBER and DATE values.
 * Failures come back as error XML, and exceptions pass through ExceptionError, which also traces
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.TMSEngine
{
    /// <summary>
    /// The type engine: entity and facet types as the object manager's data model describes them
    /// (OMInterface.GetTypeData), in the shapes the engines read.
    /// </summary>
    public class TMEngine : ALBaseEngine
    {
        public TMEngine(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// The facet types held by the type TypeName (ObjectType ENTITY or FACET), one level down:
        /// &lt;FACETCOLLECTION&gt;&lt;RELATIONSHIPTYPE&gt;&lt;RELATIONSHIPNAME/&gt;&lt;CONTAINSTYPEID/&gt;&lt;CONTAINSTYPENAME/&gt;&lt;PRIMARYKEY/&gt;&lt;/RELATIONSHIPTYPE&gt;…&lt;/FACETCOLLECTION&gt;.
        /// </summary>
        public string GetAssociatedObjectTypes(string ObjectType, string TypeName, ref string AssociatedTypesXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objHierarchyDoc = null;
            // With no related facet types the result is just the empty
            // <FACETCOLLECTION></FACETCOLLECTION>.
            StringBuilder sbOutput = new StringBuilder("<FACETCOLLECTION>");
            string strErrorXML = null;

            try
            {
                strErrorXML = ReadTypeHierarchy(ObjectType, TypeName, ref objHierarchyDoc);
                if (strErrorXML != null)
                {
                    objError.AppendError("TMSENGINE_TMENGINE_TYPEHIERARCHYREADFAILED", GetType().ToString(), "GetAssociatedObjectTypes", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                // Only direct children of the hierarchy root are listed. Each must have TYPEID,
                // TYPENAME and PRIMARYKEY; a missing one throws and is returned as error XML.
                foreach (XmlElement objType in objHierarchyDoc.SelectNodes("TYPE/RELATEDFACETTYPECOLLECTION/TYPE"))
                {
                    sbOutput.AppendFormat("<RELATIONSHIPTYPE><RELATIONSHIPNAME>{0}</RELATIONSHIPNAME><CONTAINSTYPEID>{1}</CONTAINSTYPEID><CONTAINSTYPENAME>{2}</CONTAINSTYPENAME><PRIMARYKEY>{3}</PRIMARYKEY></RELATIONSHIPTYPE>",
                        ALCommon.TrimAndReplaceSpecialChars(objType.GetAttribute("RelationshipName")), objType.SelectSingleNode("TYPEID").InnerText,
                        objType.SelectSingleNode("TYPENAME").InnerText, objType.SelectSingleNode("PRIMARYKEY").InnerText);
                }
                AssociatedTypesXML = sbOutput.Append("</FACETCOLLECTION>").ToString();
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "GetAssociatedObjectTypes", ex);
            }
        }

        /// <summary>
        /// The type (ObjectType FACET) whose TYPEID is TypeID: &lt;TYPE&gt;&lt;TYPEID/&gt;&lt;TYPENAME/&gt;&lt;PRIMARYKEY/&gt;
        /// &lt;FIELDCOLLECTION&gt;&lt;FIELD&gt;&lt;FIELDNAME/&gt;&lt;FIELDTYPE/&gt;&lt;ISPRIMARYKEY/&gt;&lt;/FIELD&gt;…&lt;/FIELDCOLLECTION&gt;&lt;/TYPE&gt;.
        /// </summary>
        public string GetTypeInfo(string ObjectType, string TypeID, ref string TypeXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objTypesDoc = new XmlDocument();
            XmlNode objType = null;
            string strTypesXML = null;
            string strErrorXML = null;

            try
            {
                // The object name is the kind plus TYPE, e.g. FACET gives FACETTYPE; READALL with
                // no parameter returns every type of that kind.
                strErrorXML = GetTypeData(ObjectType + "TYPE", "READALL", null, null, ref strTypesXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("TMSENGINE_TMENGINE_TYPEREADFAILED", GetType().ToString(), "GetTypeInfo", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objTypesDoc.LoadXml(strTypesXML);
                // The scan does not stop at a match, so if several TYPEIDs equal the trimmed
                // TypeID the last one wins; the stored TYPEID is compared untrimmed.
                foreach (XmlNode objOne in objTypesDoc.DocumentElement.SelectNodes("TYPE"))
                {
                    if (objOne.SelectSingleNode("TYPEID").InnerText == TypeID.Trim())
                    {
                        objType = objOne;
                    }
                }
                if (objType == null)
                {
                    objError.AppendError("TMSENGINE_TMENGINE_TYPENOTFOUND", GetType().ToString(), "GetTypeInfo", "No " + ObjectType + " type has the id " + TypeID + ".");
                    return objError.ErrorCollectionXML;
                }
                TypeXML = objType.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "GetTypeInfo", ex);
            }
        }

        /// <summary>
        /// The type (ObjectType ENTITY or FACET) named TypeName, in the shape of GetTypeInfo.
        /// </summary>
        public string GetTypeInfobyName(string ObjectType, string TypeName, out string TypeXML)
        {
            ALEngineError objError = new ALEngineError();
            string strErrorXML = null;

            // The out parameter must be set before any return, including the exception path.
            TypeXML = null;
            try
            {
                // E.g. ObjectType ENTITY gives the operation ENTITYTYPE READBYNAME with the
                // parameter ENTITYTYPENAME set to TypeName; the result lands directly in TypeXML.
                strErrorXML = GetTypeData(ObjectType + "TYPE", "READBYNAME", ObjectType + "TYPENAME", TypeName, ref TypeXML);
                if (strErrorXML != null)
                {
                    // Clears whatever the failed read may have written, so callers never see
                    // partial XML.
                    TypeXML = null;
                    objError.AppendError("TMSENGINE_TMENGINE_TYPEREADFAILED", GetType().ToString(), "GetTypeInfobyName", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "GetTypeInfobyName", ex);
            }
        }

        /// <summary>
        /// Checks the facets in an entity's XML against their types, level by level: a field the facet type does
        /// not have is taken out of the XML, and a NUMBER or DATE field whose text is not a number or a date is
        /// emptied. Returns null when everything fits, else one line per fault (or the error XML of a failed type
        /// read); EntityXML is given back mended, ready to be stored.
        /// </summary>
        public static string ValidateFacetInformation(string EntityName, ref string EntityXML, UInt64 UserID, string Language, string TenantName)
        {
            // The method is static, so an engine is built with the caller's identity to reach the
            // instance helpers.
            TMEngine objTMEngine = new TMEngine(UserID, Language, TenantName);
            XmlDocument objHierarchyDoc = null;
            XmlDocument objEntityDoc = new XmlDocument();
            StringBuilder sbFaults = new StringBuilder();
            // Shared through the whole recursion so that each facet type is read at most once per
            // call.
            Dictionary<string, XmlDocument> dictFacetTypes = new Dictionary<string, XmlDocument>();
            string strErrorXML = null;

            try
            {
                strErrorXML = objTMEngine.ReadTypeHierarchy("ENTITY", EntityName, ref objHierarchyDoc);
                if (strErrorXML == null)
                {
                    objEntityDoc.LoadXml(EntityXML);
                    strErrorXML = objTMEngine.ValidateFacets(objHierarchyDoc.DocumentElement, objEntityDoc.DocumentElement, dictFacetTypes, sbFaults);
                }
                if (strErrorXML != null)
                {
                    return strErrorXML;
                }
                // The repaired XML is handed back even when faults were found; after a type read
                // error EntityXML keeps its input form.
                EntityXML = objEntityDoc.OuterXml;
                // Each fault line ends in a newline; TrimEnd drops the last one, so two faults
                // give two lines with no trailing break.
                return sbFaults.Length == 0 ? null : sbFaults.ToString().TrimEnd();
            }
            catch (Exception ex)
            {
                return objTMEngine.ExceptionError(new ALEngineError(), "ValidateFacetInformation", ex);
            }
        }

        /// <summary>
        /// TypeNode is a TYPE from the hierarchy and ObjectNode the element it describes. Facet
        /// instances sit at RelationshipName/TYPENAME below ObjectNode, e.g. relationship R and
        /// type T give the path R/T. The first type read error stops the whole walk and is
        /// returned, but faults found before it stay in Faults.
        /// </summary>
        private string ValidateFacets(XmlElement TypeNode, XmlElement ObjectNode, Dictionary<string, XmlDocument> FacetTypes, StringBuilder Faults)
        {
            string strErrorXML = null;
            foreach (XmlElement objFacetType in TypeNode.SelectNodes("RELATEDFACETTYPECOLLECTION/TYPE"))
            {
                string strFacetName = objFacetType.SelectSingleNode("TYPENAME").InnerText;
                // Child elements named after a nested relationship are containers of deeper
                // facets, not fields; they are skipped here and validated by the recursive call.
                List<string> listNestedRelationships = new List<string>();
                foreach (XmlElement objNested in objFacetType.SelectNodes("RELATEDFACETTYPECOLLECTION/TYPE"))
                {
                    listNestedRelationships.Add(objNested.GetAttribute("RelationshipName"));
                }
                foreach (XmlElement objFacet in ObjectNode.SelectNodes(objFacetType.GetAttribute("RelationshipName") + "/" + strFacetName))
                {
                    if (!FacetTypes.ContainsKey(strFacetName))
                    {
                        string strTypeXML = null;
                        if ((strErrorXML = GetTypeInfobyName("FACET", strFacetName, out strTypeXML)) != null)
                        {
                            return strErrorXML;
                        }
                        FacetTypes[strFacetName] = new XmlDocument();
                        FacetTypes[strFacetName].LoadXml(strTypeXML);
                    }
                    // The children are copied first, so removing an unknown field does not disturb
                    // the iteration.
                    List<XmlNode> listFields = new List<XmlNode>();
                    foreach (XmlNode objField in objFacet.SelectNodes("*"))
                    {
                        listFields.Add(objField);
                    }
                    foreach (XmlNode objField in listFields)
                    {
                        XmlNode objFieldType = FacetTypes[strFacetName].SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[FIELDNAME='" + objField.Name + "']/FIELDTYPE");
                        // FILESYSTEM elements and nested facet containers are never checked as
                        // fields.
                        if (objField.Name == "FILESYSTEM" || listNestedRelationships.Contains(objField.Name))
                        {
                            continue;
                        }
                        if (objFieldType == null)
                        {
                            objFacet.RemoveChild(objField);
                            Faults.AppendFormat("{0}: the facet type {1} has no field {2}; it was left out.\n", objFacetType.GetAttribute("RelationshipName"), strFacetName, objField.Name);
                        }
                        else if (!objField.HasChildNodes || objField.FirstChild is XmlText)
                        {
                            double dblValue = 0;
                            DateTime dtValue = DateTime.MinValue;
                            string strValue = objField.InnerText.Trim();
                            // Empty values pass. NUMBER uses invariant float parsing, so 1.5e3
                            // passes and 1,5 fails; DATE uses invariant parsing, and other field
                            // types are not checked.
                            if (strValue != "" && ((objFieldType.InnerText == "NUMBER" && !double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue))
                                || (objFieldType.InnerText == "DATE" && !DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue))))
                            {
                                objField.InnerText = "";
                                Faults.AppendFormat("{0}: '{1}' is not a valid {2} for the field {3} of {4}; the field was emptied.\n", objFacetType.GetAttribute("RelationshipName"),
                                    strValue, objFieldType.InnerText, objField.Name, strFacetName);
                            }
                        }
                    }
                    // Descends one level, with this facet's type and instance becoming the new
                    // TypeNode and ObjectNode.
                    if ((strErrorXML = ValidateFacets(objFacetType, objFacet, FacetTypes, Faults)) != null)
                    {
                        return strErrorXML;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The type with its facet types below it (RELATION READTYPEHIERARCHY, HIERARCHYLEVEL FACET).
        /// </summary>
        private string ReadTypeHierarchy(string ObjectType, string TypeName, ref XmlDocument HierarchyDoc)
        {
            string strHierarchyXML = null;
            OperationQueue objQueue = new OperationQueue(false);
            Operation objOperation = new Operation("RELATION", "READTYPEHIERARCHY");
            string strErrorXML = null;

            objOperation.AddParameter("TYPENAME", TypeName);
            objOperation.AddParameter("OBJECTTYPE", ObjectType);
            objOperation.AddParameter("HIERARCHYLEVEL", "FACET");
            objQueue.AddOperation(objOperation);
            strErrorXML = new OMInterface(UserID, Language, TenantName).GetTypeData(objQueue.Xml, ref strHierarchyXML);
            if (strErrorXML == null)
            {
                // HierarchyDoc is set only on success, so callers must check the returned error
                // before using it.
                HierarchyDoc = new XmlDocument();
                HierarchyDoc.LoadXml(strHierarchyXML);
            }
            return strErrorXML;
        }

        private string GetTypeData(string ObjectName, string Method, string ParameterName, string ParameterValue, ref string OutputXML)
        {
            OperationQueue objQueue = new OperationQueue(false);
            // Object and parameter names are upper-cased but Method is not; a null ParameterName
            // adds no parameter.
            Operation objOperation = new Operation(ObjectName.ToUpper(), Method);
            if (ParameterName != null)
            {
                objOperation.AddParameter(ParameterName.ToUpper(), ParameterValue);
            }
            objQueue.AddOperation(objOperation);
            return new OMInterface(UserID, Language, TenantName).GetTypeData(objQueue.Xml, ref OutputXML);
        }

        private string ExceptionError(ALEngineError Error, string FunctionName, Exception ex)
        {
            // The error code is built from the function name, e.g. GetTypeInfo gives
            // TMSENGINE_TMENGINE_GETTYPEINFOFAILED.
            Error.AppendError("TMSENGINE_TMENGINE_" + FunctionName.ToUpper() + "FAILED", GetType().ToString(), FunctionName, ex, null);
            ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
            return Error.ErrorCollectionXML;
        }
    }
}
