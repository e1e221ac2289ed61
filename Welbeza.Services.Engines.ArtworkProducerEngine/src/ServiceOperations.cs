using System;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// The N-search of the engines: one object found by a filter, with the fields and relationships an
    /// association XML names, read through the object manager's GetHierarchialData.
    /// </summary>
    public class ServiceOperations : ALBaseEngine
    {
        public ServiceOperations(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// The FILTERLIST of one case-insensitive FieldName EQUALTO FieldValue filter on EntityName (its NAVIGATIONPATH,
        /// which NSearch takes as the target object).
        /// </summary>
        public string CreateFilterXML(string FieldName, string FieldValue, string EntityName)
        {
            return string.Format("<FILTERLIST><FILTER><EXPRESSION>{0}</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>" +
                "<ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>{2}</NAVIGATIONPATH></FILTER></FILTERLIST>",
                SecurityElement.Escape(FieldName), SecurityElement.Escape(FieldValue), SecurityElement.Escape(EntityName));
        }

        /// <summary>
        /// Searches the target object of FilterXML (from CreateFilterXML). The children of AssociationXML's root
        /// element name what comes back: a relationship of the data model becomes a RELATIONSHIP (its first child
        /// element, the related entity, names that entity's fields and relationships in the same way), any other
        /// name a selected field; without fields all of them come back. Null on success, the error XML otherwise.
        /// </summary>
        public string NSearch(string FilterXML, string AssociationXML, ref string OutputXML)
        {
            XmlDocument objFilterDoc = new XmlDocument();
            StringBuilder sbSearch = new StringBuilder();
            OMInterface objOMInterface = new OMInterface(UserID, Language, TenantName);

            objFilterDoc.LoadXml(FilterXML);
            sbSearch.AppendFormat("<SEARCH><TARGETOBJECT>{0}</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><TARGETENTITY>{1}",
                SecurityElement.Escape(objFilterDoc.SelectSingleNode("FILTERLIST/FILTER/NAVIGATIONPATH").InnerText.Split('.')[0]), FilterXML);
            if (!string.IsNullOrEmpty(AssociationXML))
            {
                XmlDocument objAssociationDoc = new XmlDocument();
                objAssociationDoc.LoadXml(AssociationXML);
                AppendScope(objOMInterface, objAssociationDoc.DocumentElement, sbSearch);
            }
            sbSearch.Append("</TARGETENTITY></SEARCH>");
            return objOMInterface.GetHierarchialData(sbSearch.ToString(), ref OutputXML);
        }

        private static void AppendScope(OMInterface objOMInterface, XmlElement Scope, StringBuilder sbSearch)
        {
            StringBuilder sbFields = new StringBuilder();
            StringBuilder sbRelationships = new StringBuilder();
            string strTypeXML = null;

            foreach (XmlNode objChild in Scope.ChildNodes)
            {
                if (objChild.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                OperationQueue objQueue = new OperationQueue(false);
                Operation objOperation = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                objOperation.AddParameter("RELATIONSHIPNAME", objChild.Name);
                objQueue.AddOperation(objOperation);
                if (objOMInterface.GetTypeData(objQueue.Xml, ref strTypeXML) == null)
                {
                    sbRelationships.AppendFormat("<RELATIONSHIP NAME='{0}'>", objChild.Name);
                    if (objChild.SelectSingleNode("*") != null)
                    {
                        AppendScope(objOMInterface, (XmlElement)objChild.SelectSingleNode("*"), sbRelationships);
                    }
                    sbRelationships.Append("</RELATIONSHIP>");
                }
                else
                {
                    sbFields.AppendFormat("<EXPRESSION><FIELDNAME>{0}</FIELDNAME></EXPRESSION>", objChild.Name);
                }
            }
            if (sbFields.Length > 0)
            {
                sbSearch.Append("<SELECTLIST>" + sbFields + "</SELECTLIST>");
            }
            sbSearch.Append(sbRelationships);
        }
    }
}
