using System;
using System.Xml;
using Welbeza.Framework;
using Xunit;

namespace Welbeza.Tests.Engines
{
    /// <summary>
    /// Stores and reads objects of the sample tenant through the object manager, for the engine tests.
    /// </summary>
    internal static class EngineData
    {
        public const string Tenant = "SampleTenant";

        /// <summary>
        /// Creates the entity (with what is nested in it) and answers the stored XML, new ids filled in.
        /// </summary>
        public static XmlElement Create(string EntityXML)
        {
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", "CREATEDATA");
            XmlDocument objDoc = new XmlDocument();
            objOperation.AddParameter("INPUTXML", EntityXML);
            objQueue.AddOperation(objOperation);
            string strQueue = objQueue.Xml;
            Assert.Null(new OMInterface(1, "English", Tenant).Execute(ref strQueue));
            objDoc.LoadXml(strQueue);
            return (XmlElement)objDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/*");
        }

        /// <summary>
        /// The object of Entity whose Key is ID, with all its fields and, when named, the objects of Relationship.
        /// </summary>
        public static XmlDocument Find(string Entity, string Key, string ID, string Relationship = null)
        {
            XmlDocument objDoc = new XmlDocument();
            string strResult = null;
            Assert.Null(new OMInterface(1, "English", Tenant).GetHierarchialData("<SEARCH><TARGETOBJECT>" + Entity + "</TARGETOBJECT><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                "<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>" + Key + "</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + ID + "</EXPRESSIONVALUE></FILTER></FILTERLIST>" +
                (Relationship == null ? "" : "<RELATIONSHIP NAME='" + Relationship + "'/>") + "</TARGETENTITY></SEARCH>", ref strResult));
            objDoc.LoadXml(strResult);
            return objDoc;
        }

        public static string Text(XmlNode Node, string Path)
        {
            XmlNode objNode = Node.SelectSingleNode(Path);
            Assert.NotNull(objNode);
            return objNode.InnerText;
        }
    }
}
