/*
 * Builds a hierarchical SEARCH request in an XmlDocument and sends it to OMInterface, and also
 * passes incoming search XML to OMInterface under the right user. On SearchHelper, Init creates
 * the document. AddFilter and AddFields then find or create nested RELATIONSHIP elements through
 * Scope and add FILTERLIST or SELECTLIST entries to them. DoSearch adds the option elements,
 * applies the whole-object and relationship-filter rewrites, and sends the document. WelbezaSearch
 * takes ready-made search XML and takes user, language and tenant either from its constructor or
 * from a SESSIONINFO element in that XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza
{
    /// <summary>
    /// Builds a SEARCH document call by call and runs it through OMInterface.GetHierarchialData. A relationship path
    /// is "TARGET.REL1.REL2": fields go into the RELATIONSHIP elements along it; a filter on "TARGET.REL" keeps the
    /// targets that have a matching related object (RELATIONSHIPNAME).
    /// </summary>
    public class SearchHelper : WelbezaBase
    {
        /// <summary>
        /// Indexed by an OMOperator's integer value, so the order must match the enum's: a value of
        /// 0 gives "LIKE" and 8 gives "NOTEQUALTO".
        /// </summary>
        private static readonly string[] m_OperatorNames = { "LIKE", "EQUALTO", "GREATERTHAN", "LESSTHAN", "GREATERTHANEQUALTO", "LESSTHANEQUALTO", "IN", "INRANGE", "NOTEQUALTO", "NOTIN", "NOTLIKE" };
        private XmlDocument m_SearchDoc;
        /// <summary>
        /// Scopes where a whole object was asked for; DoSearch removes their SELECTLIST even if
        /// fields were also added at the same path.
        /// </summary>
        private List<XmlNode> m_WholeEntities = new List<XmlNode>();

        /// <summary>
        /// Setting either this or GetAllFacets sends SEARCHALLFACETS as TRUE.
        /// </summary>
        public bool SearchAllFacets;
        public bool GetAllFacets;
        public bool AuthorizationRequired = true;
        public int MaxResultSize;
        public string SortColumnName;
        /// <summary>
        /// DoSearch falls back to "ASC" when this is null or empty.
        /// </summary>
        public string SortOrder;

        public SearchHelper(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        public void Init(string TargetObject, string TargetObjectType)
        {
            // A fresh document discards the filters, fields and options of an earlier search, and
            // m_WholeEntities is cleared because its nodes belong to the old document. Every other
            // member uses m_SearchDoc, so Init must be called first.
            m_SearchDoc = new XmlDocument();
            m_SearchDoc.LoadXml("<SEARCH><TARGETOBJECT/><TARGETOBJECTTYPE/><TARGETENTITY/></SEARCH>");
            m_SearchDoc.DocumentElement.ChildNodes[0].InnerText = TargetObject;
            m_SearchDoc.DocumentElement.ChildNodes[1].InnerText = TargetObjectType;
            m_WholeEntities.Clear();
        }

        public void Init(string TargetObject, OMErrorObjectType ObjectType, string SortColumnName, OMSortOrder SortOrder, bool AuthorizationRequired, int MaxResultSize, bool SearchAllFacets)
        {
            Init(TargetObject, "ENTITY");
            this.SortColumnName = SortColumnName;
            // Any OMSortOrder other than DESC becomes "ASC".
            this.SortOrder = SortOrder == OMSortOrder.DESC ? "DESC" : "ASC";
            this.AuthorizationRequired = AuthorizationRequired;
            this.MaxResultSize = MaxResultSize;
            this.SearchAllFacets = SearchAllFacets;
        }

        public void AddFilter(string Expression, string Operator, string Value, bool IsCaseSensitive, string RelationshipPath)
        {
            string[] strPath = RelationshipPath.Split('.');
            // The last path part names the related object that the filter tests, so the filter
            // sits one level above it. For example, "T" and "T.A" both give Count 1 and put the
            // filter on TARGETENTITY, the latter with RELATIONSHIPNAME A; "T.A.B" gives Count 2
            // and puts the filter in RELATIONSHIP A, naming B.
            XmlNode objFilterList = Scope(strPath, Math.Max(strPath.Length - 1, 1));
            XmlNode objFilter = null;
            // A scope has one FILTERLIST, which later filters at the same place reuse.
            objFilterList = objFilterList.SelectSingleNode("FILTERLIST") ?? objFilterList.AppendChild(m_SearchDoc.CreateElement("FILTERLIST"));
            objFilter = objFilterList.AppendChild(m_SearchDoc.CreateElement("FILTER"));
            objFilter.AppendChild(m_SearchDoc.CreateElement("EXPRESSION")).InnerText = Expression;
            objFilter.AppendChild(m_SearchDoc.CreateElement("OPERATOR")).InnerText = Operator;
            objFilter.AppendChild(m_SearchDoc.CreateElement("EXPRESSIONVALUE")).InnerText = Value;
            objFilter.AppendChild(m_SearchDoc.CreateElement("ISCASESENSITIVE")).InnerText = IsCaseSensitive.ToString();
            if (strPath.Length > 1)
            {
                objFilter.AppendChild(m_SearchDoc.CreateElement("RELATIONSHIPNAME")).InnerText = strPath[strPath.Length - 1];
            }
        }

        public void AddFilter(string Expression, OMOperator Operator, string Value, bool IsCaseSensitive, string RelationshipPath)
        {
            AddFilter(Expression, m_OperatorNames[(int)Operator], Value, IsCaseSensitive, RelationshipPath);
        }

        public void AddFields(string FieldName, string RelationshipPath)
        {
            AddField(FieldName, RelationshipPath, false);
        }

        /// <summary>
        /// ObjectKind is ENTITY or FACET; a null FieldName asks for the whole object at the end of the path.
        /// </summary>
        public void AddFields(string ObjectKind, string FieldName, string RelationshipPath)
        {
            if (FieldName == null)
            {
                // The scope at the end of the full path is created if missing and recorded, and no
                // field is added.
                m_WholeEntities.Add(Scope(RelationshipPath.Split('.'), RelationshipPath.Split('.').Length));
                return;
            }
            AddField(FieldName, RelationshipPath, false);
        }

        public void AddFields(string FieldName, string RelationshipPath, bool IsSortRequested, bool IsHidden)
        {
            AddField(FieldName, RelationshipPath, false);
        }

        public void AddFields(string ObjectKind, string FieldName, string RelationshipPath, bool IsFileRequired, bool IsSortRequested, bool IsHidden, OMFileTransferMode TransferMode)
        {
            AddField(FieldName, RelationshipPath, IsFileRequired);
        }

        public string DoSearch(ref string OutputXML)
        {
            // The option elements go into the document itself, before TARGETENTITY, so each call
            // adds them again; a new Init starts from a clean document.
            XmlElement objSearch = m_SearchDoc.DocumentElement;
            XmlNode objTarget = objSearch.SelectSingleNode("TARGETENTITY");
            objSearch.InsertBefore(m_SearchDoc.CreateElement("AUTHORIZATIONREQUIRED"), objTarget).InnerText = AuthorizationRequired.ToString().ToUpper();
            objSearch.InsertBefore(m_SearchDoc.CreateElement("SEARCHALLFACETS"), objTarget).InnerText = (SearchAllFacets || GetAllFacets).ToString().ToUpper();
            if (MaxResultSize > 0)
            {
                objSearch.InsertBefore(m_SearchDoc.CreateElement("MAXRESULTSIZE"), objTarget).InnerText = MaxResultSize.ToString();
            }
            if (!string.IsNullOrEmpty(SortColumnName))
            {
                // The sort goes inside TARGETENTITY, after whatever SELECTLIST and FILTERLIST it
                // already holds.
                XmlNode objSort = objTarget.AppendChild(m_SearchDoc.CreateElement("SORTLIST")).AppendChild(m_SearchDoc.CreateElement("SORTEXPRESSION"));
                objSort.AppendChild(m_SearchDoc.CreateElement("SORTORDER")).InnerText = string.IsNullOrEmpty(SortOrder) ? "ASC" : SortOrder;
                objSort.AppendChild(m_SearchDoc.CreateElement("COLUMNNAME")).InnerText = SortColumnName;
            }
            foreach (XmlNode objWhole in m_WholeEntities)
            {
                // A scope recorded twice has no SELECTLIST on the second pass, hence the null
                // check.
                XmlNode objSelect = objWhole.SelectSingleNode("SELECTLIST");
                if (objSelect != null)
                {
                    objWhole.RemoveChild(objSelect);
                }
            }
            // A filter on "TARGET.REL" also narrows the REL objects asked for, to the ones that match
            foreach (XmlElement objFilter in objSearch.SelectNodes("//FILTER[RELATIONSHIPNAME]"))
            {
                // The filter's parent is a FILTERLIST and its grandparent is the scope that holds
                // it. The named RELATIONSHIP exists there only if a field or a deeper path created
                // it. With AddFilter on "T.A" plus AddFields on "T.A", TARGETENTITY keeps the
                // filter and RELATIONSHIP A receives a copy.
                XmlNode objRelScope = objFilter.ParentNode.ParentNode.SelectSingleNode("RELATIONSHIP[@NAME='" + objFilter.SelectSingleNode("RELATIONSHIPNAME").InnerText + "']");
                if (objRelScope != null)
                {
                    XmlNode objCopy = objFilter.CloneNode(true);
                    // Without RELATIONSHIPNAME, the copy is a plain filter on the RELATIONSHIP
                    // scope.
                    objCopy.RemoveChild(objCopy.SelectSingleNode("RELATIONSHIPNAME"));
                    (objRelScope.SelectSingleNode("FILTERLIST") ?? objRelScope.AppendChild(m_SearchDoc.CreateElement("FILTERLIST"))).AppendChild(objCopy);
                }
            }
            return new OMInterface(UserID, CurrentLanguage, TenantName).GetHierarchialData(m_SearchDoc.OuterXml, ref OutputXML);
        }

        private void AddField(string FieldName, string RelationshipPath, bool IsFileRequired)
        {
            // The full path is walked: "T.A.B" puts the field in RELATIONSHIP B inside
            // RELATIONSHIP A, and "T" alone puts it on TARGETENTITY.
            XmlNode objScope = Scope(RelationshipPath.Split('.'), RelationshipPath.Split('.').Length);
            XmlNode objSelect = objScope.SelectSingleNode("SELECTLIST") ?? objScope.AppendChild(m_SearchDoc.CreateElement("SELECTLIST"));
            XmlNode objExpression = objSelect.AppendChild(m_SearchDoc.CreateElement("EXPRESSION"));
            XmlElement objField = (XmlElement)objExpression.AppendChild(m_SearchDoc.CreateElement("FIELDNAME"));
            objField.InnerText = FieldName;
            if (IsFileRequired)
            {
                objField.SetAttribute("FileRequired", "YES");
            }
            objExpression.AppendChild(m_SearchDoc.CreateElement("ALIAS")).InnerText = FieldName;
        }

        /// <summary>
        /// The TARGETENTITY, or the RELATIONSHIP element for the first Count parts of the path (made when missing).
        /// </summary>
        private XmlNode Scope(string[] Path, int Count)
        {
            // Path[0] is never read, because the loop starts at 1; the walk always begins at
            // TARGETENTITY, and a Count of 1 returns it unchanged.
            XmlNode objScope = m_SearchDoc.DocumentElement.SelectSingleNode("TARGETENTITY");
            OMRelationshipType objRel = null;
            for (int i = 1; i < Count; i++)
            {
                // Looking a name up before creating it lets repeated calls with the same path
                // share one RELATIONSHIP element.
                XmlNode objNext = objScope.SelectSingleNode("RELATIONSHIP[@NAME='" + Path[i] + "']");
                if (objNext == null)
                {
                    objNext = objScope.AppendChild(m_SearchDoc.CreateElement("RELATIONSHIP"));
                    ((XmlElement)objNext).SetAttribute("NAME", Path[i]);
                    // A relationship of an entity to itself (SECTION_SUBSECTION) is followed to the container: the
                    // callers of SearchHelper read a section's parent through it.
                    if (OMDataModel.Relationships.TryGetValue(Path[i], out objRel) && objRel.Parent == objRel.Child)
                    {
                        ((XmlElement)objNext).SetAttribute("HIERARCHY", "BOTTOMUP");
                    }
                }
                objScope = objNext;
            }
            return objScope;
        }
    }
}

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// The engines' search entry point over OMInterface. Without a tenant (the parameterless constructor) the user and
    /// tenant come from the search's SESSIONINFO.
    /// </summary>
    public class WelbezaSearch : WelbezaBase
    {
        public WelbezaSearch()
        {
        }

        public WelbezaSearch(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        public string GetHierarchialData(string SearchXML, ref string OutputXML)
        {
            return Interface(SearchXML).GetHierarchialData(SearchXML, ref OutputXML);
        }

        /// <summary>
        /// Runs a SEARCH, or each SEARCH of a SEARCHCOLLECTION, and answers &lt;SEARCHOUTPUTXML&gt; with the results.
        /// </summary>
        public string GetHierarchialDataEx(string SearchXML, ref string OutputXML)
        {
            XmlDocument objSearchDoc = new XmlDocument();
            string strResult = null;
            string strError = null;
            System.Text.StringBuilder sbOutput = new System.Text.StringBuilder("<SEARCHOUTPUTXML>");
            // With no resolver, external references in the input are left unresolved while it
            // loads.
            objSearchDoc.XmlResolver = null;
            objSearchDoc.LoadXml(SearchXML);
            // Matches a root SEARCH, or the SEARCH children of a root SEARCHCOLLECTION; any other
            // root yields "<SEARCHOUTPUTXML></SEARCHOUTPUTXML>".
            foreach (XmlNode objSearch in objSearchDoc.SelectNodes("SEARCH | SEARCHCOLLECTION/SEARCH"))
            {
                // Each SEARCH goes on its own, so Interface finds SESSIONINFO only inside that
                // SEARCH.
                strError = Interface(objSearch.OuterXml).GetHierarchialData(objSearch.OuterXml, ref strResult);
                if (strError != null)
                {
                    // The first error is returned at once; OutputXML keeps the caller's value and
                    // earlier results are dropped.
                    return strError;
                }
                sbOutput.Append(strResult);
            }
            OutputXML = sbOutput.Append("</SEARCHOUTPUTXML>").ToString();
            return null;
        }

        /// <summary>
        /// The flat search (OMInterface.GetData) over all fields.
        /// </summary>
        public string DoSearch(string SearchXML, ref string OutputXML)
        {
            return Interface(SearchXML).GetData(SearchXML, null, ref OutputXML);
        }

        private OMInterface Interface(string SearchXML)
        {
            XmlDocument objSearchDoc = new XmlDocument();
            XmlElement objSession = null;
            UInt64 ulUserID = 0;
            // The XML is parsed only when there is no tenant; with a tenant, the constructor's
            // values win over any SESSIONINFO.
            if (TenantName == null)
            {
                objSearchDoc.XmlResolver = null;
                objSearchDoc.LoadXml(SearchXML);
                objSession = (XmlElement)objSearchDoc.SelectSingleNode("//SESSIONINFO");
                if (objSession != null)
                {
                    // A missing or non-numeric UserID leaves 0.
                    UInt64.TryParse(objSession.GetAttribute("UserID"), out ulUserID);
                    return new OMInterface(ulUserID, objSession.GetAttribute("Language"), objSession.GetAttribute("TenantName"));
                }
            }
            // Also reached with no tenant and no SESSIONINFO, which passes the null tenant on.
            return new OMInterface(UserID, CurrentLanguage, TenantName);
        }
    }
}
