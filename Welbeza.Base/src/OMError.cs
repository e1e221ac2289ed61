/*
 * Records one error or log event, turns it into a custom ERROR XML element and reads it back. The
 * seven-argument constructor captures the context at creation: local time, the first calling
 * method outside the error's own type chain, machine, app domain, assembly and stack trace, plus
 * the exception for EXCEPTION entries. Serialize calls prepareErrorXML, which writes enum values
 * through DeclaredName and nests the exception chain through prepareExceptionNode. The string
 * constructor parses that XML; the LOGDATETIME and EXCEPTION nodes it finds are kept and copied
 * into later output instead of being rebuilt.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Welbeza
{
    /// <summary>
    /// The OMError class can be treated as a log message object.
    /// The OMError object contains all the elements considered as useful information 
    /// for log reporting.
    /// This object can be serializable and the contents of the object can be written to a log file.
    /// This class will be used universally across all the modules. So any module that has log reporting
    /// as functionality should use this class to create the object to write to the log.
    /// </summary>
    [XmlRoot(ElementName="Error", IsNullable=false)]
    public class OMError
    {
        #region Instance Variables
        private OMErrorType m_ErrorType;
        private OMErrorCodes m_ErrorCode;
        private string m_ErrorMessage;
        private DateTime m_LogDateTime;
        private OMErrorObjectType m_ObjectType;
        private string m_ObjectTypeName;
        private Exception m_ExceptionObject;
        private string m_ExceptionType;
        private string m_ErrorXML;
        private string m_MethodName;
        private string m_MachineName;
        private string m_AppDomainName;
        private string m_AssemblyName;
        private string m_StackTraceData;
        /// <summary>
        /// Only the string constructor sets these. When they are present, prepareErrorXML imports
        /// the parsed nodes as they are, so an error read back keeps its original date and
        /// exception text.
        /// </summary>
        private XmlNode m_DateNode;
        private XmlNode m_ExceptionNode;
        private string m_TransactionId;
        #endregion

        #region Public Properties
        [XmlElement]
        public OMErrorType ErrorType
        {
            get { return m_ErrorType; }
            set { m_ErrorType = value; }
        }

        [XmlElement]
        public OMErrorCodes ErrorCode
        {
            get { return m_ErrorCode; }
            set { m_ErrorCode = value; }
        }

        [XmlElement]
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { m_ErrorMessage = value; }
        }

        [XmlElement]
        public DateTime LogDateTime
        {
            get { return m_LogDateTime; }
            set { m_LogDateTime = value; }
        }

        [XmlElement]
        public OMErrorObjectType ObjectType
        {
            get { return m_ObjectType; }
            set { m_ObjectType = value; }
        }

        [XmlElement]
        public string ObjectTypeName
        {
            get { return m_ObjectTypeName; }
            set { m_ObjectTypeName = value; }
        }

        [XmlElement]
        public Exception ExceptionObject
        {
            get { return m_ExceptionObject; }
            set { m_ExceptionObject = value; }
        }

        [XmlElement]
        public string ExceptionType
        {
            get { return m_ExceptionType; }
            set { m_ExceptionType = value; }
        }

        [XmlElement]
        public string ErrorXML
        {
            get { return m_ErrorXML; }
            set { m_ErrorXML = value; }
        }

        [XmlElement]
        public string MethodName
        {
            get { return m_MethodName; }
            set { m_MethodName = value; }
        }

        [XmlElement]
        public string MachineName
        {
            get { return m_MachineName; }
            set { m_MachineName = value; }
        }

        [XmlElement]
        public string AppDomainName
        {
            get { return m_AppDomainName; }
            set { m_AppDomainName = value; }
        }

        [XmlElement]
        public string AssemblyName
        {
            get { return m_AssemblyName; }
            set { m_AssemblyName = value; }
        }

        [XmlElement]
        public string StackTraceData
        {
            get { return m_StackTraceData; }
            set { m_StackTraceData = value; }
        }
        
        [XmlElement]
        public string TransactionId
        {
            get { return m_TransactionId; }
            set { m_TransactionId = value; }
        }
        
        #endregion  

        #region Public Member Functions

        //Constructor

        public OMError()
        {            
        }

        /// <summary>
        /// Constructor to construct OMError object out of an XML string containing the error information 
        /// </summary>
        /// <param name="ErrorXmlString"></param>
        public OMError(string ErrorXmlString)
        {
            // Rebuilds an error from XML whose document element is ERROR, as Serialize() produces.
            // Serialize(true) output has ERRORCOLLECTION at the top instead, so SelectSingleNode
            // returns null and the reads below throw NullReferenceException.
            XmlDocument doc = null;
            XmlNode rootNode = null;

            try
            {
                doc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching any external DTD or entity that the
                // text refers to.
                doc.XmlResolver = null;
                doc.LoadXml(ErrorXmlString);

                rootNode = doc.SelectSingleNode("ERROR");
                // Enum names are parsed ignoring case, so "exception" and "EXCEPTION" give the
                // same member, and an unknown name makes Enum.Parse throw ArgumentException. This
                // node and the nine read after it, through EXCEPTIONTYPE, are required: if any is
                // missing, a NullReferenceException follows.
                m_ErrorType = (OMErrorType)Enum.Parse(typeof(OMErrorType), rootNode.SelectSingleNode("ERRORTYPE").InnerText, true);
                m_ErrorCode = (OMErrorCodes)Enum.Parse(typeof(OMErrorCodes), rootNode.SelectSingleNode("ERRORCODE").InnerText, true);
                m_ErrorMessage = rootNode.SelectSingleNode("MESSAGE").InnerText;
                m_ObjectType = (OMErrorObjectType)Enum.Parse(typeof(OMErrorObjectType), rootNode.SelectSingleNode("OBJECTTYPE").InnerText, true);
                m_ObjectTypeName = rootNode.SelectSingleNode("OBJECTTYPENAME").InnerText;            
                m_MethodName  = rootNode.SelectSingleNode("METHODNAME").InnerText;                    
                m_MachineName = rootNode.SelectSingleNode("MACHINENAME").InnerText;            
                m_AppDomainName = rootNode.SelectSingleNode("APPDOMAINNAME").InnerText;            
                m_AssemblyName = rootNode.SelectSingleNode("ASSEMBLYNAME").InnerText;
                m_ExceptionType = rootNode.SelectSingleNode("EXCEPTIONTYPE").InnerText;
                // TRANSACTIONID and ERRORINFORMATION are optional, and their fields stay null when
                // the nodes are absent; ERRORINFORMATION is read as InnerXml, so nested markup is
                // kept.
                XmlNode transactionIdNode = rootNode.SelectSingleNode("TRANSACTIONID");
                if (transactionIdNode != null)
                    m_TransactionId = transactionIdNode.InnerText;
                XmlNode errorInformationNode = rootNode.SelectSingleNode("ERRORINFORMATION");
                if (errorInformationNode != null)
                    m_ErrorXML = errorInformationNode.InnerXml;
                // LogDateTime is not read from the XML; it stays at DateTime.MinValue and the
                // parsed node is kept instead. If LOGDATETIME is absent, m_DateNode is null and
                // serialization writes the DateTime.MinValue components.
                m_DateNode = rootNode.SelectSingleNode("LOGDATETIME");
                m_ExceptionNode = rootNode.SelectSingleNode("EXCEPTION");

                // Records the stack of this constructor call; the STACKTRACE element in the input
                // is not read.
                m_StackTraceData = new System.Diagnostics.StackTrace(true).ToString();

            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overloaded constructor to construct OMError object by passing all congitive values.
        /// Assign the reference member variable values to local member variables 
        /// </summary>
        /// <param name="ErrorCode"></param>
        /// <param name="ErrorMessage"></param>
        /// <param name="ObjectType"></param>
        /// <param name="ObjectTypeName"></param>
        /// <param name="ErrorType"></param>
        /// <param name="ExceptionObject"></param>
        /// <param name="ErrorXML"></param>
        public OMError(OMErrorCodes ErrorCode 
                                , string ErrorMessage 
                                , OMErrorObjectType ObjectType 
                                , string ObjectTypeName 
                                , OMErrorType ErrorType 
                                , Exception ExceptionObject 
                                , string ErrorXML)
        {
            // Captures the context at the moment of creation; LogDateTime uses DateTime.Now, so
            // times are local rather than UTC.
            try
            {
                m_ErrorType = ErrorType;
                m_ErrorCode = ErrorCode;
                m_ErrorMessage = ErrorMessage;
                m_ObjectType = ObjectType;
                m_ObjectTypeName = ObjectTypeName;
                m_LogDateTime = DateTime.Now;
                m_ErrorXML = ErrorXML;
                // This has to run inside the constructor, while the stack still holds the caller
                // that creates the error.
                m_MethodName = GetExecutingMethodName();                    
                m_MachineName = System.Environment.MachineName;
                m_AppDomainName = AppDomain.CurrentDomain.FriendlyName;
                // GetExecutingAssembly names the assembly that contains OMError, not the caller's
                // assembly.
                m_AssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                m_StackTraceData = new System.Diagnostics.StackTrace(true).ToString();

                // The exception and its type name are kept only for EXCEPTION entries, so for
                // other types a passed exception is ignored and ExceptionType stays null. With
                // EXCEPTION and a null ExceptionObject, GetType throws and the catch below handles
                // it.
                if (m_ErrorType == OMErrorType.EXCEPTION)
                {
                    m_ExceptionObject = new Exception();
                    m_ExceptionObject = ExceptionObject;
                    m_ExceptionType = ExceptionObject.GetType().Name;
                }
            }
            catch (Exception ex)
            {
                // Any failure is swallowed after its type name is written to the console, so the
                // object may hold only the fields assigned before the failure.
                Console.WriteLine(ex.GetType().Name);
            }
        }

        /// <summary>
        /// public method to log the error
        /// </summary>
        public virtual void LogError(string TenantName)
        {

        }

        #endregion

        #region Private Member Functions

        /// <summary>
        ///  Returns MethodName
        /// </summary>
        /// <returns></returns>
        private string GetExecutingMethodName()
        {
            // Walks frames from the innermost outward and skips each frame whose declaring type is
            // the error's runtime type or one of its base types, which covers this method and the
            // constructors. The first other frame gives the result, as MethodBase.ToString text;
            // for an error created in UniqueID.Read, that is Read's signature. A null declaring
            // type also ends the search, and if no frame qualifies the result stays "Unknown".
            string methodName = "Unknown";
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(false);
            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(i);
                System.Reflection.MethodBase method = stackFrame.GetMethod();
                if (method.DeclaringType == null || !method.DeclaringType.IsAssignableFrom(this.GetType()))
                {
                    methodName = method.ToString();
                    break;
                }
            }
            return methodName;
        }

        /// <summary>
        /// The name an enum value is declared with. The other spellings that parts write are aliases of the same
        /// value declared after it, and ToString may give any of them.
        /// </summary>
        internal static string DeclaredName(Enum Value)
        {
            // Scans the enum's public static fields, which are its members, and returns the first
            // whose boxed value equals Value, which needs the same enum type and number. A value
            // with no member, such as an integer cast to the enum, matches nothing and falls back
            // to ToString. Names produced here parse back through Enum.Parse in the string
            // constructor.
            foreach (System.Reflection.FieldInfo objField in Value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                if (objField.GetValue(null).Equals(Value))
                {
                    return objField.Name;
                }
            }
            return Value.ToString();
        }

        /// <summary>
        /// Serializes the error object and returns a string
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // Gives the bare ERROR element, the only form the string constructor can read back.
            string ErrorXML = null;
            try
            {
                prepareErrorXML(false, ref  ErrorXML);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Serializes the error object and returns a string
        /// </summary>
        /// <returns></returns>
        public string Serialize(bool AddErrorCollectionNode)
        {
            // With true, the ERROR element is wrapped in an ERRORCOLLECTION element and the
            // wrapper's markup is returned.
            string ErrorXML = null ;

            try
            {
                prepareErrorXML(AddErrorCollectionNode, ref ErrorXML);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This method prepares the error string out of the OM error object for serialization.
        /// </summary>
        /// <param name="AddErrorCollectionNode"></param>
        /// <param name="ErrorXML"></param>
        /// <returns></returns>
        private bool prepareErrorXML(bool AddErrorCollectionNode,ref string ErrorXML)
        {
            // Builds the children in a fixed order: MESSAGE, METHODNAME, STACKTRACE, ERRORTYPE,
            // ERRORCODE, OBJECTTYPE, OBJECTTYPENAME, an optional TRANSACTIONID, LOGDATETIME,
            // MACHINENAME, EXCEPTIONTYPE, an optional EXCEPTION, APPDOMAINNAME, ASSEMBLYNAME and
            // ERRORINFORMATION. The XML goes out through ErrorXML, and the bool is true whenever
            // nothing throws.
            XmlDocument doc = null;
            XmlNode messageNode = null;
            XmlNode stackTraceNode = null;
            XmlNode methodNameNode = null;
            XmlNode errorTypeNode = null;
            XmlNode errorCodeNode = null;
            XmlNode objectTypeNode = null;
            XmlNode objectTypeNameNode = null;
            XmlNode dateTimeNode = null;
            XmlNode dayNode = null;
            XmlNode monthNode = null;
            XmlNode yearNode = null;
            XmlNode hourNode = null;
            XmlNode minuteNode = null;
            XmlNode secondNode = null;
            XmlNode machineNameNode = null;
            XmlNode exceptionTypeNode = null;
            XmlNode appDomainNode = null;
            XmlNode assemblyNode = null;
            XmlNode errorInformationNode = null;
            XmlNode errorNode = null;
            XmlNode errorCollectionNode = null;
            XmlNode transactionIDNode = null;
            string methodName = null;
            bool value;

            try
            {
               
                doc = new XmlDocument();
                // Both branches create the ERROR element because every child below is appended to
                // errorNode; only its parent differs.
                if (AddErrorCollectionNode)
                {
                    errorCollectionNode = doc.CreateElement("ERRORCOLLECTION");
                    doc.AppendChild(errorCollectionNode);
                    errorNode = doc.CreateElement("ERROR");
                    errorCollectionNode.AppendChild(errorNode);
                }
                else
                {
                    errorNode = doc.CreateElement("ERROR");
                    doc.AppendChild(errorNode);
                }
                messageNode = doc.CreateElement("MESSAGE");
                messageNode.InnerText = ErrorMessage;
                errorNode.AppendChild(messageNode);

                methodNameNode = doc.CreateElement("METHODNAME");
                methodName = MethodName;
                methodNameNode.InnerText = methodName;
                errorNode.AppendChild(methodNameNode);                               

                stackTraceNode = doc.CreateElement("STACKTRACE");
                stackTraceNode.InnerText = StackTraceData;
                errorNode.AppendChild(stackTraceNode);

                errorTypeNode = doc.CreateElement("ERRORTYPE");
                // Declared names are written instead of ToString, so an aliased enum value comes
                // out under one spelling.
                errorTypeNode.InnerText = DeclaredName(ErrorType);
                errorNode.AppendChild(errorTypeNode);

                errorCodeNode = doc.CreateElement("ERRORCODE");
                errorCodeNode.InnerText = DeclaredName(ErrorCode);
                errorNode.AppendChild(errorCodeNode);

                objectTypeNode = doc.CreateElement("OBJECTTYPE");
                objectTypeNode.InnerText = DeclaredName(ObjectType);
                errorNode.AppendChild(objectTypeNode);

                objectTypeNameNode = doc.CreateElement("OBJECTTYPENAME");
                objectTypeNameNode.InnerText = ObjectTypeName;
                errorNode.AppendChild(objectTypeNameNode);

                // TRANSACTIONID is written only when it is non-empty, which matches the string
                // constructor treating it as optional.
                if (!string.IsNullOrEmpty(this.TransactionId))
                {
                    transactionIDNode = doc.CreateElement("TRANSACTIONID");
                    transactionIDNode.InnerText = this.TransactionId;
                    errorNode.AppendChild(transactionIDNode);
                }

                // A date node read from XML takes precedence over LogDateTime. Otherwise each
                // component is written as an unpadded number, so 9:07:03 becomes HOUR 9, MINUTE 7
                // and SECOND 3, and milliseconds are dropped.
                if (m_DateNode == null)
                {
                    dateTimeNode = doc.CreateElement("LOGDATETIME");

                    dayNode = doc.CreateElement("DAY");
                    monthNode = doc.CreateElement("MONTH");
                    yearNode = doc.CreateElement("YEAR");
                    hourNode = doc.CreateElement("HOUR");
                    minuteNode = doc.CreateElement("MINUTE");
                    secondNode = doc.CreateElement("SECOND");


                    dayNode.InnerText = LogDateTime.Day.ToString();
                    monthNode.InnerText = LogDateTime.Month.ToString();
                    yearNode.InnerText = LogDateTime.Year.ToString();
                    hourNode.InnerText = LogDateTime.Hour.ToString();
                    minuteNode.InnerText = LogDateTime.Minute.ToString();
                    secondNode.InnerText = LogDateTime.Second.ToString();

                    dateTimeNode.AppendChild(dayNode);
                    dateTimeNode.AppendChild(monthNode);
                    dateTimeNode.AppendChild(yearNode);
                    dateTimeNode.AppendChild(hourNode);
                    dateTimeNode.AppendChild(minuteNode);
                    dateTimeNode.AppendChild(secondNode);

                    errorNode.AppendChild(dateTimeNode);
                }
                else
                {
                    // ImportNode copies the node into this document; appending a node owned by the
                    // parsed document directly would throw ArgumentException.
                    errorNode.AppendChild(doc.ImportNode(m_DateNode, true));
                }

                machineNameNode = doc.CreateElement("MACHINENAME");
                machineNameNode.InnerText = MachineName;
                errorNode.AppendChild(machineNameNode);

                exceptionTypeNode = doc.CreateElement("EXCEPTIONTYPE");
                exceptionTypeNode.InnerText = ExceptionType;
                errorNode.AppendChild(exceptionTypeNode);

                // A live exception takes precedence over an EXCEPTION node kept from parsed XML,
                // and at most one of them is written.
                if (m_ExceptionObject != null)
                {
                    prepareExceptionNode(m_ExceptionObject, ref doc, ref errorNode);
                }
                else if (m_ExceptionNode != null)
                {
                    errorNode.AppendChild(doc.ImportNode(m_ExceptionNode, true));
                }

                appDomainNode = doc.CreateElement("APPDOMAINNAME");
                appDomainNode.InnerText = AppDomainName;
                errorNode.AppendChild(appDomainNode);

                assemblyNode = doc.CreateElement("ASSEMBLYNAME");
                assemblyNode.InnerText = AssemblyName;
                errorNode.AppendChild(assemblyNode);

                // ERRORINFORMATION is always added, and stays empty when ErrorXML is null or
                // empty, so readers find the node even without details.
                errorInformationNode = doc.CreateElement("ERRORINFORMATION");
                if (!string.IsNullOrEmpty(this.ErrorXML))
                {
                    try
                    {
                        // Well-formed markup becomes child elements. Text that does not parse,
                        // such as "a < b", is stored as escaped text instead, so reading it back
                        // as InnerXml gives "a &lt; b" rather than the original text.
                        errorInformationNode.InnerXml = this.ErrorXML;
                    }
                    catch (XmlException ex)
                    {
                        errorInformationNode.InnerText = this.ErrorXML;
                    }
                }
                errorNode.AppendChild(errorInformationNode);

                // The returned markup is that of the outermost element built, so with the wrapper
                // it contains the ERROR element inside it.
                if (AddErrorCollectionNode)
                    ErrorXML = errorCollectionNode.OuterXml;
                else
                    ErrorXML = errorNode.OuterXml;
                value = true;
                          
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return value;
        }

        /// <summary>
        /// The method to add exception node to the error XML which traverses the inner exception chain and 
        /// add them as related information to the same base exception tag in the error XML
        /// </summary>
        /// <param name="ExcepObj">The Current Exception object</param>
        /// <param name="XMLDoc">The document object in which the exception node will be added to.</param>
        /// <param name="ParentNode">The parent node to which the exception details will be appended.</param>
        private void prepareExceptionNode(Exception ExcepObj, ref XmlDocument XMLDoc, ref XmlNode ParentNode)
        {
            // Appends an EXCEPTION element with MESSAGE, SOURCE and EXCEPTIONSTRING under
            // ParentNode, then recurses with the new element as the parent, so each inner
            // exception sits one level deeper: one inner exception gives
            // ERROR/EXCEPTION/EXCEPTION. EXCEPTIONSTRING holds ToString, which already includes
            // the inner exceptions' text, so that text appears again at each deeper level.
            XmlNode exceptionNode = null;
            XmlNode exceptionMessageNode = null;
            XmlNode exceptionSourceNode = null;
            XmlNode exceptionString = null;

            exceptionNode = XMLDoc.CreateElement("EXCEPTION");
            exceptionMessageNode = XMLDoc.CreateElement("MESSAGE");
            exceptionSourceNode = XMLDoc.CreateElement("SOURCE");
            exceptionString = XMLDoc.CreateElement("EXCEPTIONSTRING");

            exceptionMessageNode.InnerText = ExcepObj.Message;
            exceptionSourceNode.InnerText = ExcepObj.Source;
            exceptionString.InnerText = ExcepObj.ToString();

            exceptionNode.AppendChild(exceptionMessageNode);
            exceptionNode.AppendChild(exceptionSourceNode);
            exceptionNode.AppendChild(exceptionString);

            ParentNode.AppendChild(exceptionNode);

            if (ExcepObj.InnerException != null)
            {
                // The recursion appends to exceptionNode and never replaces it, so passing it by
                // ref changes nothing here.
                prepareExceptionNode(ExcepObj.InnerException, ref XMLDoc, ref exceptionNode);
            }
        }
        #endregion
    }
}
