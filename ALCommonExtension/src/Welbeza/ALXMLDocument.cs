namespace Welbeza
{
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Builds an XML document one element at a time. AppendChildNode adds an element under the
    /// element of the given name that this document last created, and makes the new element the
    /// current one; InnerText and InnerXML fill the current element.
    /// </summary>
    public class ALXMLDocument
    {
        private XmlDocument m_Document;
        private XmlElement m_CurrentNode;
        private Dictionary<string, XmlElement> m_CreatedNodes = new Dictionary<string, XmlElement>();

        public ALXMLDocument(string RootName)
        {
            m_Document = new XmlDocument();
            m_CurrentNode = m_Document.CreateElement(RootName);
            m_Document.AppendChild(m_CurrentNode);
            m_CreatedNodes[RootName] = m_CurrentNode;
        }

        public void AppendChildNode(string ParentName, string ChildName)
        {
            m_CurrentNode = (XmlElement)m_CreatedNodes[ParentName].AppendChild(m_Document.CreateElement(ChildName));
            m_CreatedNodes[ChildName] = m_CurrentNode;
        }

        public string InnerText
        {
            set { m_CurrentNode.InnerText = value; }
        }

        public string InnerXML
        {
            set { m_CurrentNode.InnerXml = value; }
        }

        public string Outerxml
        {
            get { return m_Document.OuterXml; }
        }
    }
}
