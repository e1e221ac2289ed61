/*
 * Serializes a batch of object method calls into the single INPUTXML string. OperationQueue keeps
 * its Operation objects in the order they were added and, each time Xml is read, writes the
 * transaction flag and then each operation's Xml. An Operation builds its attribute and parameter
 * text as each one is added, so the output is made by string concatenation rather than through a
 * DOM.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Welbeza
{
    /// <summary>
    /// Builds the INPUTXML that OMInterface.Execute takes:
    /// &lt;INPUTXML&gt;&lt;TRANSACTION&gt;True&lt;/TRANSACTION&gt;&lt;OPERATION&gt;…&lt;/OPERATION&gt;…&lt;/INPUTXML&gt;.
    /// </summary>
    public class OperationQueue
    {
        private bool m_Transaction;
        private List<Operation> m_Operations = new List<Operation>();

        public OperationQueue() : this(true)
        {
        }

        public OperationQueue(bool Transaction)
        {
            m_Transaction = Transaction;
        }

        public void AddOperation(Operation OperationObj)
        {
            m_Operations.Add(OperationObj);
        }

        public string Xml
        {
            get
            {
                // Concatenating a bool gives "True" or "False", so a queue built with false and no
                // operations yields "<INPUTXML><TRANSACTION>False</TRANSACTION></INPUTXML>".
                StringBuilder sbXml = new StringBuilder("<INPUTXML><TRANSACTION>" + m_Transaction + "</TRANSACTION>");
                foreach (Operation objOperation in m_Operations)
                {
                    sbXml.Append(objOperation.Xml);
                }
                return sbXml.Append("</INPUTXML>").ToString();
            }
        }
    }

    /// <summary>
    /// One operation of a queue: &lt;OPERATION [attributes]&gt;&lt;OBJECTNAME/&gt;&lt;METHOD/&gt;&lt;PARAM Name='…'&gt;…&lt;/PARAM&gt;…&lt;/OPERATION&gt;.
    /// A parameter value that is XML goes in as it is; any other value is escaped.
    /// </summary>
    public class Operation
    {
        private string m_ObjectName;
        private string m_MethodName;
        private StringBuilder m_Attributes = new StringBuilder();
        private StringBuilder m_Parameters = new StringBuilder();

        public Operation(string ObjectName, string MethodName)
        {
            m_ObjectName = ObjectName;
            m_MethodName = MethodName;
        }

        public Operation(string ObjectName, string MethodName, bool ForbidPartialBatchUpdate) : this(ObjectName, MethodName)
        {
            // Upper-cased, so the attribute reads "TRUE" or "FALSE".
            AddAttribute("ForbidPartialBatchUpdate", ForbidPartialBatchUpdate.ToString().ToUpper());
        }

        public void AddParameter(string Name, string Value)
        {
            // A value whose first non-blank character is "<" counts as XML and goes in unescaped.
            // For example, " <X/>" stays as it is, while "a<b" becomes "a&lt;b".
            m_Parameters.AppendFormat("<PARAM Name='{0}'>{1}</PARAM>", SecurityElement.Escape(Name),
                Value != null && Value.TrimStart().StartsWith("<") ? Value : SecurityElement.Escape(Value));
        }

        public void AddAttribute(string Name, string Value)
        {
            // Each call appends another space-led name='value' pair, which is why Xml puts the
            // attributes straight after "<OPERATION".
            m_Attributes.AppendFormat(" {0}='{1}'", Name, SecurityElement.Escape(Value));
        }

        internal string Xml
        {
            get
            {
                return string.Format("<OPERATION{0}><OBJECTNAME>{1}</OBJECTNAME><METHOD>{2}</METHOD>{3}</OPERATION>", m_Attributes,
                    SecurityElement.Escape(m_ObjectName), SecurityElement.Escape(m_MethodName), m_Parameters);
            }
        }
    }
}
