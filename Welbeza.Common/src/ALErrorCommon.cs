///<summary>
/// This class is common for error objects. This class provides functionalities for creating a
/// common error XML which will be common across the application.
/// This will take the error code present in the Error xml document and the error code xml
/// document and will create a common error xml document.
///</summary>
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.IO;

namespace Welbeza
{

   /// <summary>
   /// One instance serves three roles that share its fields. The three-argument constructor reads
   /// one ERROR from an ERRORCOLLECTION document and looks up its user-facing code and message in a
   /// catalogue. The parameterless constructor and the AppendError overloads build a new
   /// ERRORCOLLECTION. LogError writes an error document to the tenant's database, falling back to
   /// a daily file and then the event log. For XmlSerializer the root element is named Error, and
   /// each read/write property marked XmlElement becomes a child element of the same name.
   /// ErrorCollectionXML has no setter, so the serializer leaves it out.
   /// </summary>
   [XmlRoot(ElementName = "Error", IsNullable = false)]
    public class ALErrorCommon
    {
        #region variables
        /// <summary>
        /// Set only by the parsing constructor, from COMMONERRORCODE and COMMONERRORMESSAGE of the
        /// matching catalogue entry. They stay null when that entry or those child elements are
        /// absent.
        /// </summary>
        private string m_CommonErrCode, m_CommonErrMsg;
        /// <summary>
        /// m_ErrorCode is read first, from ERRORCODE, and drives the catalogue lookup. m_ErrorType
        /// comes from the ERROR's ERRORTYPE, which AppendError writes as ERROR or EXCEPTION.
        /// </summary>
        private string m_ErrorType, m_ErrorCode;
        private string m_ObjectType;
        /// <summary>
        /// Left at DateTime.MinValue unless all six LOGDATETIME parts are present under the parsed
        /// ERROR.
        /// </summary>
        private DateTime m_LogDateTime;
        private string m_ErrorMessage, m_ObjTypeName, m_ExceptionType;
        /// <summary>
        /// m_ErrorXML receives the text of ERRORINFORMATION rather than markup, because it is read
        /// through InnerText.
        /// </summary>
        private string m_ErrorXML, m_MethodName, m_MachineName, m_AppDomainName, m_AssemblyName, m_StackTrace;
        /// <summary>
        /// Filled only from the optional EXCEPTION child of the parsed ERROR, from its MESSAGE,
        /// SOURCE and EXCEPTIONSTRING.
        /// </summary>
        private string m_ExptMessage, m_ExptSource, m_ExptString;
        /// <summary>
        /// These are the collection document, its ERRORCOLLECTION root and the shared ERRORDATETIME
        /// element. Only the parameterless constructor creates the first two, and AppendError needs
        /// them. On an instance built by the parsing constructor, every AppendError call therefore
        /// ends in its catch and answers false.
        /// </summary>
        private XmlDocument m_ErrorCollectionDoc = null;
        private XmlNode m_ErrorCollectionNode = null;
        private XmlNode m_DateTimeNode = null;
        /// <summary>
        /// False until the first AppendError call adds ERRORDATETIME. It keeps that element to one
        /// per collection and decides whether ErrorCollectionXML returns markup or null.
        /// </summary>
        private bool m_ErrorNodePresent;

        /// <summary>
        /// GetDatabaseIndependentWriter opens these at the start of each LogError call, and
        /// AddParameter, ConvertDate and LogInToDataBase then use them. LogInToDataBase closes the
        /// connection again after every insert attempt.
        /// </summary>
        public IDbConnection ConnectionObj = null;
        public IDbCommand CommandObj = null;
        public IDataReader DataReaderObj = null;
        public IDbTransaction TransactionObj = null;
        /// <summary>
        /// Holds the DATABASETYPE text from the tenant configuration, e.g. SQLSERVER or ORACLE. It
        /// stays null until a configuration with both CONNECTIONSTRING and DATABASETYPE has been
        /// read, and LogError and ConvertDate both call ToUpper on it.
        /// </summary>
        private string DataBaseType;
        #endregion

        #region Properties
        /// <summary>
        /// The parsing constructor fills this from the catalogue's COMMONERRORCODE. Like the other
        /// XmlElement properties, it is a plain read/write wrapper over its field, so setting it
        /// changes only what the getter and the serializer return.
        /// </summary>
        [XmlElement]
        public string CommonErrorCode
        {
            get
            {
                return m_CommonErrCode;
            }
            set
            {
                m_CommonErrCode = value;
            }
        }
        /// <summary>
        /// This property gets the commone error message of error, if available. If
        /// common error message is not available then this property return empty string.
        /// </summary>
        [XmlElement]
        public string CommonErrorMessage
        {
            get
            {
                return m_CommonErrMsg;
            }
            set
            {
                m_CommonErrMsg = value;
            }
        }
        /// <summary>
        /// Property is used to return type of the error,either ERROR or EXCEPTION.
        /// </summary>
        [XmlElement]
        public string ErrorType
        {
            get
            {
                return m_ErrorType;
            }
            set
            {
                m_ErrorType = value;
            }
        }
        /// <summary>
        /// Property is used to return the error code, which is missing in the error collection
        /// document, for instance if the exception does not have a valid error code then
        /// this function returns empty string.
        /// Ex: ERROR-AppSvr-Resource-0001
        /// </summary>
        [XmlElement]
        public string ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }

        /// <summary>
        /// This property gets the error message of error.
        /// </summary>
        [XmlElement]
        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                m_ErrorMessage = value;
            }
        }
        /// <summary>
        /// This property is used to get the error occured date and time.
        /// </summary>
        [XmlElement]
        public DateTime LogDateTime
        {
            get
            {
                // Equals DateTime.MinValue when the parsed ERROR lacked any of DAY, MONTH, YEAR,
                // HOUR, MINUTE or SECOND under LOGDATETIME.
                return m_LogDateTime;
            }
            set
            {
                m_LogDateTime = value;
            }
        }
        /// <summary>
        /// Read from the ERROR's OBJECTTYPE; LogError writes the element of the same name to the
        /// OBJECTTYPE column.
        /// </summary>
        [XmlElement]
        public string ObjectType
        {
            get
            {
                return m_ObjectType;
            }
            set
            {
                m_ObjectType = value;
            }
        }
        [XmlElement]
        public string ObjectTypeName
        {
            get
            {
                return m_ObjTypeName;
            }
            set
            {
                m_ObjTypeName = value;
            }
        }
        /// <summary>
        /// Comes from EXCEPTION/MESSAGE, whereas the ERROR's own MESSAGE goes to ErrorMessage.
        /// </summary>
        [XmlElement]
        public string ErrorExptMessage
        {
            get
            {
                return m_ExptMessage;
            }
            set
            {
                m_ExptMessage = value;
            }
        }
        [XmlElement]
        public string ErrorExptSource
        {
            get
            {
                return m_ExptSource;
            }
            set
            {
                m_ExptSource = value;
            }
        }
        /// <summary>
        /// Comes from EXCEPTION/EXCEPTIONSTRING under the parsed ERROR, and stays null when that
        /// element is absent.
        /// </summary>
        [XmlElement]
        public string ErrorExptString
        {
            get
            {
                return m_ExptString;
            }
            set
            {
                m_ExptString = value;
            }
        }
        [XmlElement]
        public string ExceptionType
        {
            get
            {
                return m_ExceptionType;
            }
            set
            {
                m_ExceptionType = value;
            }
        }
        /// <summary>
        /// Holds ERRORINFORMATION's text as a plain string; the constructor never parses it as XML.
        /// </summary>
        [XmlElement]
        public string ErrorXML
        {
            get
            {
                return m_ErrorXML;
            }
            set
            {
                m_ErrorXML = value;
            }
        }
        [XmlElement]
        public string MethodName
        {
            get
            {
                return m_MethodName;
            }
            set
            {
                m_MethodName = value;
            }
        }
        [XmlElement]
        public string MachineName
        {
            get
            {
                return m_MachineName;
            }
            set
            {
                m_MachineName = value;
            }
        }
        [XmlElement]
        public string AppDomainName
        {
            get
            {
                return m_AppDomainName;
            }
            set
            {
                m_AppDomainName = value;
            }

        }
        [XmlElement]
        public string AssemblyName
        {
            get
            {
                return m_AssemblyName;
            }
            set
            {
                m_AssemblyName = value;
            }

        }
        /// <summary>
        /// Comes from STACKTRACE directly under ERROR. The constructor does not read a STACKTRACE
        /// inside the EXCEPTION child.
        /// </summary>
        [XmlElement]
        public string StackTraceData
        {
            get
            {
                return m_StackTrace;
            }
            set
            {
                m_StackTrace = value;
            }
        }
        /// <summary>
        /// This property would return the complete error collection XML. Once the error targeted action is completed,
        /// this property can be accessed and assigned to a variable for future processing.
        /// </summary>
        public string ErrorCollectionXML
        {
            get
            {
                // Markup exists only after AppendError has run at least once; before that,
                // including on an instance from the parsing constructor, the getter returns null.
                // The document's InnerXml is the whole collection, e.g.
                // <ERRORCOLLECTION><ERRORDATETIME>...</ERRORDATETIME><ERROR>...</ERROR></ERRORCOLLECTION>.
                if (this.m_ErrorNodePresent)
                {
                    return this.m_ErrorCollectionDoc.InnerXml;
                }
                return null;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// InputErrorXML must be an ERRORCOLLECTION whose first ERROR is used, and
        /// InputErrorMessages is a catalogue searched by TypeName and by that ERROR's code. The
        /// constructor stops quietly at the first missing piece, leaving later fields null. Parse
        /// failures escape to the caller.
        /// </summary>
        public ALErrorCommon(string InputErrorXML, string InputErrorMessages, String TypeName)
        {
            XmlDocument ErrorXMLDoc = null;
            XmlDocument ErrorMsgDocument = null;
            XmlNode ErrorXMLNode = null;
            XmlNode ErrorMessageNode = null;
            XmlNode xNode = null;
            XmlNode xDay = null, xMonth = null, xYear = null, xHour = null, xMinute = null, xSecond = null;
            string strDateTime = null;

            try
            {
                // Any empty argument leaves every field at its default, and no exception is
                // raised.
                if (string.IsNullOrEmpty(InputErrorXML) || string.IsNullOrEmpty(InputErrorMessages) || string.IsNullOrEmpty(TypeName))
                {
                    return;
                }

                ErrorXMLDoc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                ErrorXMLDoc.XmlResolver = null;
                ErrorXMLDoc.LoadXml(InputErrorXML);

                // The path starts at the document, so the root must be ERRORCOLLECTION. Only its
                // first ERROR child is read; later ones are ignored. A document whose root is
                // ERROR, as PrepareErrorXML builds, stops here.
                ErrorXMLNode = ErrorXMLDoc.SelectSingleNode("ERRORCOLLECTION/ERROR");
                if (ErrorXMLNode == null)
                {
                    return;
                }

                xNode = ErrorXMLNode.SelectSingleNode("ERRORCODE");
                if (xNode != null)
                {
                    m_ErrorCode = xNode.InnerText;
                }

                // Without a code there is nothing to look up, so the constructor returns.
                // m_ErrorCode may hold an empty string at this point.
                if (string.IsNullOrEmpty(m_ErrorCode))
                {
                    return;
                }

                ErrorMsgDocument = new XmlDocument();
                ErrorMsgDocument.XmlResolver = null;
                // The catalogue is parsed only once the error has a code, so a malformed catalogue
                // throws only in that case.
                ErrorMsgDocument.LoadXml(InputErrorMessages);

                // Finds an ERRORNODE whose ERRORCODE attribute equals the code, under any element
                // named by TypeName in upper case. For TypeName "Order" and code "E-7" the path is
                // .//ORDER/ERRORNODE[@ERRORCODE='E-7']. Both name and code are matched
                // case-sensitively, and the first match in document order wins.
                ErrorMessageNode = ErrorMsgDocument.SelectSingleNode(".//" + TypeName.ToUpper() + "/ERRORNODE[@ERRORCODE='" + m_ErrorCode + "']");
                if (ErrorMessageNode == null)
                {
                    // With no catalogue entry, only m_ErrorCode is set. The type, date, message
                    // and exception fields are skipped as well, because they are read after this
                    // return.
                    return;
                }

                //this part obtains the message to be shown to the user.
                xNode = ErrorMessageNode.SelectSingleNode("COMMONERRORCODE");
                if (xNode != null)
                {
                    m_CommonErrCode = xNode.InnerText;
                }

                xNode = ErrorMessageNode.SelectSingleNode("COMMONERRORMESSAGE");
                if (xNode != null)
                {
                    m_CommonErrMsg = xNode.InnerText;
                }
                // From here on the fields come from the ERROR element again, not from the
                // catalogue entry.
                xNode = ErrorXMLNode.SelectSingleNode("ERRORTYPE");
                if (xNode != null)
                {
                    this.m_ErrorType = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("OBJECTTYPE");
                if (xNode != null)
                {
                    this.m_ObjectType = xNode.InnerText;
                }
                xDay = ErrorXMLNode.SelectSingleNode("LOGDATETIME/DAY");
                xMonth = ErrorXMLNode.SelectSingleNode("LOGDATETIME/MONTH");
                xYear = ErrorXMLNode.SelectSingleNode("LOGDATETIME/YEAR");
                xHour = ErrorXMLNode.SelectSingleNode("LOGDATETIME/HOUR");
                xMinute = ErrorXMLNode.SelectSingleNode("LOGDATETIME/MINUTE");
                xSecond = ErrorXMLNode.SelectSingleNode("LOGDATETIME/SECOND");
                // The date is set only when all six parts exist; a missing part leaves
                // m_LogDateTime at DateTime.MinValue.
                if (xDay != null && xMonth != null && xYear != null
                    && xHour != null && xMinute != null && xSecond != null)
                {
                    // The parts are joined day first, as "DAY/MONTH/YEAR HOUR:MINUTE:SECOND". For
                    // example, DAY 5 and MONTH 3 give "5/3/...", which is read day first whatever
                    // the current culture. An invalid combination such as DAY 31 with MONTH 2
                    // throws out of the constructor.
                    strDateTime = xDay.InnerText + "/" + xMonth.InnerText + "/" + xYear.InnerText + " " + xHour.InnerText + ":" + xMinute.InnerText + ":" + xSecond.InnerText;
                    // The pattern takes one or two digits for day, month, hour, minute and second,
                    // so 5 and 05 both parse. H is a 24-hour clock, so HOUR 14 is read as two in
                    // the afternoon.
                    m_LogDateTime = DateTime.ParseExact(strDateTime, "d/M/yyyy H:m:s", CultureInfo.InvariantCulture);
                }

                xNode = ErrorXMLNode.SelectSingleNode("MESSAGE");
                if (xNode != null)
                {
                    m_ErrorMessage = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("OBJECTTYPENAME");
                if (xNode != null)
                {
                    this.m_ObjTypeName = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("EXCEPTIONTYPE");
                if (xNode != null)
                {
                    this.m_ExceptionType = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("ERRORINFORMATION");
                if (xNode != null)
                {
                    this.m_ErrorXML = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("METHODNAME");
                if (xNode != null)
                {
                    this.m_MethodName = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("MACHINENAME");
                if (xNode != null)
                {
                    this.m_MachineName = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("APPDOMAINNAME");
                if (xNode != null)
                {
                    this.m_AppDomainName = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("ASSEMBLYNAME");
                if (xNode != null)
                {
                    this.m_AssemblyName = xNode.InnerText;
                }
                xNode = ErrorXMLNode.SelectSingleNode("STACKTRACE");
                if (xNode != null)
                {
                    this.m_StackTrace = xNode.InnerText;
                }

                //the exception section is optional, not mandatory
                ErrorXMLNode = ErrorXMLNode.SelectSingleNode("EXCEPTION");

                if (ErrorXMLNode != null)
                {
                    xNode = ErrorXMLNode.SelectSingleNode("MESSAGE");
                    if (xNode != null)
                    {
                        this.m_ExptMessage = xNode.InnerText;
                    }
                    xNode = ErrorXMLNode.SelectSingleNode("SOURCE");
                    if (xNode != null)
                    {
                        this.m_ExptSource = xNode.InnerText;
                    }
                    xNode = ErrorXMLNode.SelectSingleNode("EXCEPTIONSTRING");
                    if (xNode != null)
                    {
                        this.m_ExptString = xNode.InnerText;
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Only locals are cleared; the fields read above keep their values.
                ErrorXMLNode = null;
                ErrorMessageNode = null;
                ErrorXMLDoc = null;
                ErrorMsgDocument = null;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This constructor is used to create a new error collection document.
        /// Each method which needs error appending mechanism should make use of
        /// this object and use the AppendError method for adding a new error
        /// to the collection.
        /// Each method should make use of only one object of this type, so
        /// the method should not create a new object in submethods, instead
        /// refer to the same object created in the parent method/function.
        /// </summary>
        public ALErrorCommon()
        {
            try
            {
                //create a new error collection XML document.
                m_ErrorCollectionDoc = new XmlDocument();
                // At first the root is the only node. AppendError adds ERRORDATETIME before the
                // first ERROR, and until then ErrorCollectionXML returns null.
                m_ErrorCollectionNode = m_ErrorCollectionDoc.CreateElement("ERRORCOLLECTION");
                m_ErrorCollectionDoc.AppendChild(m_ErrorCollectionNode);
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// This version of AppendError method makes use of the extra information
        /// section in the error XML.
        /// </summary>
        /// <param name="ErrorCode">
        /// This is the error code for the error being appended.
        /// </param>
        /// <param name="NamespaceHierarchy">
        /// This is the complete namespace of the currently executing class.
        /// </param>
        /// <param name="FunctionName">
        /// This is the name of the method which owns the error being appended.
        /// </param>
        /// <param name="ExtraInformation">
        /// This is not required.
        /// </param>
        /// <param name="ExceptionObj">
        /// This is not required.
        /// </param>
        /// <param name="InnerXML">
        /// This is the output XML of the child method in XML format.
        /// </param>
        /// <returns>
        /// True or False
        /// </returns>
        public bool AppendError(string ErrorCode, string NamespaceHierarchy,
            string FunctionName, XmlNode ExtraInformation, Exception ExceptionObj, string InnerXML)
        {
            XmlDocument docDoc = null;
            XmlNode newNode = null;
            XmlNode errorNode = null;
            XmlNode exceptionNode = null;

            try
            {
                // Only this instance's first call adds ERRORDATETIME, stamped with the local time
                // as unpadded numbers. For example, 9:05:07 on the 5th of March gives DAY 5, MONTH
                // 3, HOUR 9, MINUTE 5 and SECOND 7. Later errors share this one stamp.
                if (m_ErrorNodePresent == false)
                {
                    //create the error date time element
                    m_DateTimeNode = m_ErrorCollectionDoc.CreateElement("ERRORDATETIME");

                    errorNode = m_ErrorCollectionDoc.CreateElement("DAY");
                    errorNode.InnerText = System.DateTime.Now.Day.ToString();
                    m_DateTimeNode.AppendChild(errorNode);

                    errorNode = m_ErrorCollectionDoc.CreateElement("MONTH");
                    errorNode.InnerText = System.DateTime.Now.Month.ToString();
                    m_DateTimeNode.AppendChild(errorNode);

                    errorNode = m_ErrorCollectionDoc.CreateElement("YEAR");
                    errorNode.InnerText = System.DateTime.Now.Year.ToString();
                    m_DateTimeNode.AppendChild(errorNode);

                    errorNode = m_ErrorCollectionDoc.CreateElement("HOUR");
                    errorNode.InnerText = System.DateTime.Now.Hour.ToString();
                    m_DateTimeNode.AppendChild(errorNode);

                    errorNode = m_ErrorCollectionDoc.CreateElement("MINUTE");
                    errorNode.InnerText = System.DateTime.Now.Minute.ToString();
                    m_DateTimeNode.AppendChild(errorNode);

                    errorNode = m_ErrorCollectionDoc.CreateElement("SECOND");
                    errorNode.InnerText = System.DateTime.Now.Second.ToString();
                    m_DateTimeNode.AppendChild(errorNode);

                    // Appended before any ERROR, so it is always the root's first child.
                    m_ErrorCollectionNode.AppendChild(m_DateTimeNode);

                    // Set as soon as the stamp is in place, even if the rest of this call fails,
                    // so a retry does not add a second ERRORDATETIME.
                    m_ErrorNodePresent = true;
                }

                // Each call builds one ERROR. Its children come in this order: ERRORCODE,
                // FUNCTIONNAME, the optional extra node, ERRORTYPE, the optional INNERERROR and
                // the optional EXCEPTION.
                newNode = m_ErrorCollectionDoc.CreateElement("ERROR");

                errorNode = m_ErrorCollectionDoc.CreateElement("ERRORCODE");
                errorNode.InnerText = ErrorCode;
                newNode.AppendChild(errorNode);

                errorNode = m_ErrorCollectionDoc.CreateElement("FUNCTIONNAME");
                // The parts are joined with a dot, so "Shop.Billing" and "Charge" give
                // "Shop.Billing.Charge". A null hierarchy gives ".Charge", because string
                // concatenation treats null as empty.
                errorNode.InnerText = NamespaceHierarchy + "." + FunctionName;
                newNode.AppendChild(errorNode);

                if (ExtraInformation != null)
                {
                    // The node belongs to another document, so a deep copy is imported into this
                    // one before it can be appended. The caller's node stays where it was.
                    newNode.AppendChild(m_ErrorCollectionDoc.ImportNode(ExtraInformation, true));
                }
                errorNode = m_ErrorCollectionDoc.CreateElement("ERRORTYPE");
                // ERRORTYPE is EXCEPTION when an exception is passed, or when the child's XML
                // holds an ERRORTYPE element whose text is exactly EXCEPTION at any depth.
                // Otherwise it is ERROR. An exception far down a chain of nested collections
                // therefore marks every level above it as EXCEPTION.
                if (ExceptionObj == null)
                {
                    if (InnerXML != null)
                    {
                        docDoc = new XmlDocument();
                        docDoc.XmlResolver = null;
                        // InnerXML must be well-formed with a single root. An empty string or a
                        // malformed fragment throws here, and the call answers false with no ERROR
                        // added for it.
                        docDoc.LoadXml(InnerXML);
                        // The text test is exact and case-sensitive, so "exception" or "
                        // EXCEPTION" does not match.
                        if (docDoc.SelectSingleNode("//ERRORTYPE[text()='EXCEPTION']") != null)
                        {
                            errorNode.InnerText = "EXCEPTION";
                        }
                        else
                        {
                            errorNode.InnerText = "ERROR";
                        }
                    }
                    else
                    {
                        errorNode.InnerText = "ERROR";
                    }
                }
                else
                {
                    errorNode.InnerText = "EXCEPTION";
                }
                newNode.AppendChild(errorNode);

                if (InnerXML != null)
                {
                    errorNode = m_ErrorCollectionDoc.CreateElement("INNERERROR");
                    // The child's markup is parsed into this document under INNERERROR. A child
                    // method's whole ERRORCOLLECTION therefore sits nested inside the parent's
                    // ERROR as elements, not as escaped text.
                    errorNode.InnerXml = InnerXML;
                    newNode.AppendChild(errorNode);
                }
                //prepare the exception section of the error XML
                if (ExceptionObj != null)
                {
                    exceptionNode = m_ErrorCollectionDoc.CreateElement("EXCEPTION");

                    errorNode = m_ErrorCollectionDoc.CreateElement("MESSAGE");
                    errorNode.InnerText = ExceptionObj.Message;
                    exceptionNode.AppendChild(errorNode);

                    errorNode = m_ErrorCollectionDoc.CreateElement("SOURCE");
                    errorNode.InnerText = ExceptionObj.Source;
                    exceptionNode.AppendChild(errorNode);

                    errorNode = m_ErrorCollectionDoc.CreateElement("STACKTRACE");
                    errorNode.InnerText = ExceptionObj.StackTrace;
                    exceptionNode.AppendChild(errorNode);

                    newNode.AppendChild(exceptionNode);
                }
                // The ERROR is attached only when complete, so a failure part-way leaves no
                // half-built entry in the collection.
                m_ErrorCollectionNode.AppendChild(newNode);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// An error with its code only (no message, exception or inner XML).
        /// </summary>
        public bool AppendError(string ErrorCode, string NamespaceHierarchy, string FunctionName)
        {
            // Passes nulls for the extra node, the exception and the inner XML, so this entry's
            // ERRORTYPE is always ERROR.
            return AppendError(ErrorCode, NamespaceHierarchy, FunctionName, null, null, null);
        }

        /// <summary>This version of AppendError method does not make use of extra information
        /// section in the error XML.</summary>
        /// <param name="ErrorCode">This is the error code for the error being appended.</param>
        /// <param name="NamespaceHierarchy">This is the complete namespace of the currently executing class.</param>
        /// <param name="FunctionName">This is the name of the method which owns the error being appended.</param>
        /// <param name="ExceptionObj">This is the exception object if source of this error is a internal exception</param>
        /// <param name="InnerXML">This is the output XML of the child method in XML format.returntype=1</param>
        /// <returns>True or False</returns>
        public bool AppendError(string ErrorCode, string NamespaceHierarchy, string FunctionName,
            Exception ExceptionObj, string InnerXML)
        {
            try
            {
                // Behaves like the six-argument form with no extra node. That form catches its own
                // failures, so its result is passed straight back.
                if (AppendError(ErrorCode, NamespaceHierarchy, FunctionName,
                    null, ExceptionObj, InnerXML) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// This version of AppendError is used to append a simple error message without having to make
        /// use of an error code.
        /// </summary>
        /// <param name="ErrorCode">This is the error code for the error being appended.</param>
        /// <param name="NamespaceHierarchy">This is the complete namespace of the currently executing class.</param>
        /// <param name="FunctionName">This is the name of the method which owns the error being appended.</param>
        /// <param name="ErrorMessage">This is the simple message to be appended.</param>
        /// <returns>True or False</returns>
        public bool AppendError(string ErrorCode, string NamespaceHierarchy, string FunctionName,
            string ErrorMessage)
        {
            string strInnerXML = null;

            try
            {
                // A null or empty message appends nothing and answers false.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    // The message is wrapped in a standalone ERROR document and passed as inner
                    // XML, so it lands under INNERERROR. That document's ERRORTYPE is ERROR, so
                    // the outer entry's ERRORTYPE is ERROR too.
                    strInnerXML = PrepareErrorXML(ErrorMessage);

                    if (!string.IsNullOrEmpty(ErrorMessage))
                    {
                        if (AppendError(ErrorCode, NamespaceHierarchy, FunctionName,
                            null, null, strInnerXML))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds a single ERROR document holding MESSAGE, an ERRORTYPE of ERROR, and ERRORTIME
        /// with the current local day, month, year, hour, minute and second as unpadded numbers. It
        /// returns the markup with no XML declaration, since none is created.
        /// </summary>
        private string PrepareErrorXML(string Message)
        {
            XmlDocument ErrorXMLDoc = null;
            XmlNode ErrorNode = null;
            XmlNode MessageNode = null;
            XmlNode DayNode = null;
            XmlNode MonthNode = null;
            XmlNode YearNode = null;
            XmlNode HourNode = null;
            XmlNode MinuteNode = null;
            XmlNode SecondNode = null;
            XmlNode ErrorTypeNode = null;
            StringBuilder sbError = null;

            string strXML;
            try
            {
                ErrorXMLDoc = new XmlDocument();

                ErrorNode = ErrorXMLDoc.CreateElement("ERROR");
                ErrorXMLDoc.AppendChild(ErrorNode);

                MessageNode = ErrorXMLDoc.CreateElement("MESSAGE");
                // InnerText escapes markup characters, so a message such as "a < b" is stored as
                // text rather than parsed.
                MessageNode.InnerText = Message;
                ErrorNode.AppendChild(MessageNode);

                ErrorTypeNode = ErrorXMLDoc.CreateElement("ERRORTYPE");
                ErrorTypeNode.InnerText = "ERROR";
                ErrorNode.AppendChild(ErrorTypeNode);

                //ERROR TIME NODE
                ErrorTypeNode = ErrorXMLDoc.CreateElement("ERRORTIME");
                ErrorNode.AppendChild(ErrorTypeNode);
                //DAY NODE
                DayNode = ErrorXMLDoc.CreateElement("DAY");
                DayNode.InnerText = System.DateTime.Now.Day.ToString();
                ErrorTypeNode.AppendChild(DayNode);
                //MONTH NODE
                MonthNode = ErrorXMLDoc.CreateElement("MONTH");
                MonthNode.InnerText = System.DateTime.Now.Month.ToString();
                ErrorTypeNode.AppendChild(MonthNode);
                //YEAR NODE
                YearNode = ErrorXMLDoc.CreateElement("YEAR");
                YearNode.InnerText = System.DateTime.Now.Year.ToString();
                ErrorTypeNode.AppendChild(YearNode);
                //HOUR NODE
                HourNode = ErrorXMLDoc.CreateElement("HOUR");
                HourNode.InnerText = System.DateTime.Now.Hour.ToString();
                ErrorTypeNode.AppendChild(HourNode);
                //MINUTE NODE
                MinuteNode = ErrorXMLDoc.CreateElement("MINUTE");
                MinuteNode.InnerText = System.DateTime.Now.Minute.ToString();
                ErrorTypeNode.AppendChild(MinuteNode);
                //SECOND NODE
                SecondNode = ErrorXMLDoc.CreateElement("SECOND");
                SecondNode.InnerText = System.DateTime.Now.Second.ToString();
                ErrorTypeNode.AppendChild(SecondNode);

                // The document's OuterXml is just the ERROR element's markup.
                strXML = ErrorXMLDoc.OuterXml;
            }
            catch (Exception ex)
            {
                // If building the document fails, a minimal ERROR whose MESSAGE carries the
                // failure's message is returned instead, so the caller still gets a string.
                sbError = new StringBuilder();
                sbError.AppendFormat("<ERROR>", new object[0]);
                sbError.AppendFormat("<MESSAGE>{0}</MESSAGE>", ex.Message);
                sbError.AppendFormat("</ERROR>", new object[0]);
                strXML = sbError.ToString();
            }
            return strXML;
        }
        #endregion

        #region Public Logging Methods
        /// <summary>
        /// Call this method to log the error as a XML message into a database.
        /// </summary>
        /// <param name="TenantName">
        /// Pass the name of the tenant assigned to current thread.
        /// </param>
        /// <param name="ErrorXML">
        /// Error XML document passed as string.
        /// </param>
        /// <returns>
        /// True or False
        /// </returns>
        public bool LogError(string TenantName, string ErrorXML)
        {
            // LogError reads the fields from the error markup and builds one parameterized INSERT
            // into EXCEPTIONLOG for the tenant's database type. It tries the database first, then
            // a daily file, then the event log, and answers false only when all three answer
            // false.
            XmlDocument ErrorXMLDoc = null;
            XmlNode ErrorNode = null;
            XmlNode DateTimeNode = null;
            XmlNode DayNode = null, MonthNode = null, YearNode = null;
            XmlNode HourNode = null, MinuteNode = null, SecondNode = null;
            string strDateTimeColumnName = null;
            string strMessage = null, strMethodName = null, strStackTrace = null;
            string strErrorType = null, strErrorCode = null;
            string strObjectType = null, strObjectTypeName = null;
            string strExceptionType = null;
            string strErrorXML = null, strMachineName = null;
            string strAppDomainName = null, strAssemblyName = null;
            string strParamPrefix = null;
            StringBuilder strbDateTimeColumnValue = null;
            StringBuilder sbQuery = null;
            DateTime LogDateTime;
            try
            {
                // Null or empty markup returns true without logging anything or opening a
                // connection.
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    // This opens the tenant's connection and transaction and sets DataBaseType, so
                    // it must come before the switch below, which calls ToUpper on that type. On a
                    // fresh instance, a configuration without CONNECTIONSTRING or DATABASETYPE
                    // therefore ends in a NullReferenceException here.
                    GetDatabaseIndependentWriter(TenantName);

                    sbQuery = new StringBuilder();
                    switch (DataBaseType.ToUpper())
                    {
                        // The Oracle form takes EXCEPTIONLOGID from the EXCEPTIONLOG_SEQ sequence
                        // and uses ':' placeholders. Every other type leaves the id to the table
                        // and uses '@'. Both column lists carry the same thirteen columns, and the
                        // VALUES text appended below must keep that order.
                        case "ORACLE":
                        case "ORACLEEXPRESS":
                            strParamPrefix = ":";
                            sbQuery.Append("Insert into EXCEPTIONLOG (EXCEPTIONLOGID" +
                              ",MESSAGE" +
                              ",METHODNAME" +
                              ",STACKTRACE" +
                              ",ERRORTYPE" +
                              ",ERRORCODE" +
                              ",OBJECTTYPE" +
                              ",OBJECTTYPENAME" +
                              ",LOGDATETIME" +
                              ",EXCEPTIONTYPE" +
                              ",ERRORINFORMATION" +
                              ",MACHINENAME" +
                              ",APPDOMAINNAME" +
                              ",ASSEMBLYNAME) values(EXCEPTIONLOG_SEQ.nextval,");
                            break;
                        default:
                            strParamPrefix = "@";
                            sbQuery.Append("Insert into EXCEPTIONLOG (MESSAGE" +
                             ",METHODNAME" +
                             ",STACKTRACE" +
                             ",ERRORTYPE" +
                             ",ERRORCODE" +
                             ",OBJECTTYPE" +
                             ",OBJECTTYPENAME" +
                             ",LOGDATETIME" +
                             ",EXCEPTIONTYPE" +
                             ",ERRORINFORMATION" +
                             ",MACHINENAME" +
                             ",APPDOMAINNAME" +
                             ",ASSEMBLYNAME) values(");
                            break;
                    }

                    ErrorXMLDoc = new XmlDocument();
                    ErrorXMLDoc.XmlResolver = null;
                    ErrorXMLDoc.LoadXml(ErrorXML);
                    // Each field is the first of its name anywhere in the error XML (an ERROR, or an
                    // ERRORCOLLECTION of them). The three date names are tried in order,
                    // LOGDATETIME, then ERRORDATETIME, then ERRORTIME.
                    DateTimeNode = ErrorXMLDoc.SelectSingleNode("//LOGDATETIME");
                    if (DateTimeNode == null)
                    {
                        DateTimeNode = ErrorXMLDoc.SelectSingleNode("//ERRORDATETIME");

                    }
                    if (DateTimeNode == null)
                    {
                        DateTimeNode = ErrorXMLDoc.SelectSingleNode("//ERRORTIME");
                    }
                    // With no date element, or one lacking DAY, MONTH or YEAR,
                    // strDateTimeColumnName stays null and LOGDATETIME is written as NULL.
                    if (DateTimeNode != null)
                    {
                        strbDateTimeColumnValue = new StringBuilder();
                        DayNode = DateTimeNode.SelectSingleNode("DAY");
                        MonthNode = DateTimeNode.SelectSingleNode("MONTH");
                        YearNode = DateTimeNode.SelectSingleNode("YEAR");
                        if (DayNode != null && MonthNode != null && YearNode != null)
                        {
                            HourNode = DateTimeNode.SelectSingleNode("HOUR");
                            MinuteNode = DateTimeNode.SelectSingleNode("MINUTE");
                            SecondNode = DateTimeNode.SelectSingleNode("SECOND");
                            if (HourNode != null && MinuteNode != null && SecondNode != null)
                            {
                                // The parts are ordered month first, so MONTH 3, DAY 5, YEAR Y,
                                // HOUR 14, MINUTE 7, SECOND 9 gives "3/5/Y 14:7:9".
                                // Convert.ToDateTime reads it month first, whatever the current
                                // culture.
                                // ConvertDate then re-formats the result for the target database.
                                strbDateTimeColumnValue.AppendFormat("{0}/{1}/{2} {3}:{4}:{5}",
                                    MonthNode.InnerText, DayNode.InnerText, YearNode.InnerText,
                                    HourNode.InnerText, MinuteNode.InnerText, SecondNode.InnerText);
                            }
                            else
                            {
                                // Without all three time parts only the date is used, so "3/5/Y"
                                // becomes midnight on that day.
                                strbDateTimeColumnValue.AppendFormat("{0}/{1}/{2}", MonthNode.InnerText,
                                    DayNode.InnerText, YearNode.InnerText);
                            }
                            // An impossible date such as MONTH 2 with DAY 31 throws a
                            // FormatException out of LogError.
                            LogDateTime = Convert.ToDateTime(strbDateTimeColumnValue.ToString(), CultureInfo.InvariantCulture);
                            // ConvertDate sets strDateTimeColumnName to an SQL expression for the
                            // date, or leaves it null for a database type it does not handle. For
                            // PostgreSQL it also adds the @LOGDATETIME parameter to the command.
                            ConvertDate(LogDateTime, ref strDateTimeColumnName);
                        }
                    }
                    // ADding message
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//MESSAGE");
                    if (ErrorNode != null)
                    {
                        strMessage = ErrorNode.InnerText;
                        // Longer text is cut to its first 3072 characters; a 5000-character
                        // message keeps characters 0 to 3071. The stack trace and the error
                        // information below get the same limit.
                        if (strMessage.Length > 3072)
                        {
                            strMessage = strMessage.Remove(3072);
                        }
                    }
                    // Adding stacktrace
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//STACKTRACE");
                    if (ErrorNode != null)
                    {
                        strStackTrace = ErrorNode.InnerText;
                        if (strStackTrace.Length > 3072)
                        {
                            strStackTrace = strStackTrace.Remove(3072);
                        }
                    }
                    //adding method name
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//METHODNAME");
                    if (ErrorNode != null)
                    {
                        strMethodName = ErrorNode.InnerText;
                    }
                    //adding error type
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//ERRORTYPE");
                    if (ErrorNode != null)
                    {
                        strErrorType = ErrorNode.InnerText;
                    }
                    //adding error code
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//ERRORCODE");
                    if (ErrorNode != null)
                    {
                        strErrorCode = ErrorNode.InnerText;
                    }
                    //object type
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//OBJECTTYPE");
                    if (ErrorNode != null)
                    {
                        strObjectType = ErrorNode.InnerText;
                    }
                    //object type name
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//OBJECTTYPENAME");
                    if (ErrorNode != null)
                    {
                        strObjectTypeName = ErrorNode.InnerText;
                    }
                    // adding exception type
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//EXCEPTIONTYPE");
                    if (ErrorNode != null)
                    {
                        strExceptionType = ErrorNode.InnerText;
                    }
                    // adding Error Information
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//ERRORINFORMATION");
                    if (ErrorNode != null)
                    {
                        // The ErrorXML parameter is overwritten here with ERRORINFORMATION's text.
                        // From this point the ERRORINFORMATION parameter and both the file and
                        // event-log fallbacks receive that text, not the full markup.
                        ErrorXML = ErrorNode.InnerText;
                        if (ErrorXML.Length > 3072)
                        {
                            ErrorXML = ErrorXML.Remove(3072);
                        }
                    }
                    // Machine Name
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//MACHINENAME");
                    if (ErrorNode != null)
                    {
                        strMachineName = ErrorNode.InnerText;
                    }
                    // App Domain Name
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//APPDOMAINNAME");
                    if (ErrorNode != null)
                    {
                        strAppDomainName = ErrorNode.InnerText;
                    }
                    // Assembly Name
                    ErrorNode = ErrorXMLDoc.SelectSingleNode("//ASSEMBLYNAME");
                    if (ErrorNode != null)
                    {
                        strAssemblyName = ErrorNode.InnerText;
                    }
                    // ConvertDate's expression goes into the statement as SQL text, not as a
                    // placeholder, in the eighth value position to match LOGDATETIME in the column
                    // list. Without a date, the literal NULL takes that place.
                    if (!string.IsNullOrEmpty(strDateTimeColumnName))
                    {
                        sbQuery.AppendFormat("{0}MESSAGE,{0}METHODNAME,{0}STACKTRACE,{0}ERRORTYPE,{0}ERRORCODE,{0}OBJECTTYPE,{0}OBJECTTYPENAME,{1},{0}EXCEPTIONTYPE,{0}ERRORINFORMATION,{0}MACHINENAME,{0}APPDOMAINNAME,{0}ASSEMBLYNAME)",
                            strParamPrefix, strDateTimeColumnName);
                    }
                    else
                    {
                        sbQuery.AppendFormat("{0}MESSAGE,{0}METHODNAME,{0}STACKTRACE,{0}ERRORTYPE,{0}ERRORCODE,{0}OBJECTTYPE,{0}OBJECTTYPENAME,NULL,{0}EXCEPTIONTYPE,{0}ERRORINFORMATION,{0}MACHINENAME,{0}APPDOMAINNAME,{0}ASSEMBLYNAME)",
                            strParamPrefix);
                    }
                    // Each parameter name is the prefix plus the column name, matching the VALUES
                    // placeholders: ":MESSAGE" for Oracle and "@MESSAGE" otherwise. AddParameter
                    // sends null values as database nulls.
                    AddParameter(strParamPrefix + "MESSAGE", strMessage);
                    AddParameter(strParamPrefix + "METHODNAME", strMethodName);
                    AddParameter(strParamPrefix + "STACKTRACE", strStackTrace);
                    AddParameter(strParamPrefix + "ERRORTYPE", strErrorType);
                    AddParameter(strParamPrefix + "ERRORCODE", strErrorCode);
                    AddParameter(strParamPrefix + "OBJECTTYPE", strObjectType);
                    AddParameter(strParamPrefix + "OBJECTTYPENAME", strObjectTypeName);
                    AddParameter(strParamPrefix + "EXCEPTIONTYPE", strExceptionType);
                    AddParameter(strParamPrefix + "ERRORINFORMATION", ErrorXML);
                    AddParameter(strParamPrefix + "MACHINENAME", strMachineName);
                    AddParameter(strParamPrefix + "APPDOMAINNAME", strAppDomainName);
                    AddParameter(strParamPrefix + "ASSEMBLYNAME", strAssemblyName);
                    // Each fallback is tried only if the one before answered false. An exception
                    // thrown by the file or event-log writer leaves LogError instead of moving on.
                    if (LogInToDataBase(sbQuery.ToString()) == false)
                    {
                        if (LogInToFile(TenantName, ErrorXML) == false)
                        {
                            if (LogInToEventViewer(TenantName, ErrorXML) == false)
                            {
                                return false;
                            }
                        }
                    }
                }
                // Reached after any target succeeded, and also when the markup was empty.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Adds a named parameter to the shared command. A null value becomes DBNull.Value, so the
        /// provider sends a database null.
        /// </summary>
        private void AddParameter(string Name, string Value)
        {
            // CommandObj exists only after GetDatabaseIndependentWriter matched a known database
            // type, and CreateParameter yields that provider's parameter type.
            IDbDataParameter parameter = CommandObj.CreateParameter();
            parameter.ParameterName = Name;
            parameter.Value = (object)Value ?? DBNull.Value;
            CommandObj.Parameters.Add(parameter);
        }
        /// <summary>
        /// Runs the INSERT on the connection and transaction opened by GetDatabaseIndependentWriter
        /// and commits on success. The connection is closed whether or not the insert worked.
        /// </summary>
        private bool LogInToDataBase(string Query)
        {
            try
            {
                // The command is bound to the connection and transaction only here, just before it
                // runs, because GetDatabaseIndependentWriter creates it without them.
                CommandObj.Connection = ConnectionObj;
                CommandObj.Transaction = TransactionObj;
                CommandObj.CommandText = Query;
                CommandObj.ExecuteNonQuery();
                // CommandObj.Transaction is the TransactionObj assigned above, so the insert
                // commits through it.
                CommandObj.Transaction.Commit();
                return true;
            }
            catch (Exception)
            {
                // A failed insert (the table missing, a value refused) is rolled back and answers
                // false, so LogError goes on to the daily file and the event log.
                TransactionObj.Rollback();
                return false;
            }
            finally
            {
                // The connection closes after every attempt, so each LogError call reopens it
                // through GetDatabaseIndependentWriter.
                ConnectionObj.Close();
            }
        }
        /// <summary>
        /// Builds the SQL text for the LOGDATETIME value. For SQL types it is a CONVERT with style
        /// 101, which is month/day/year. For Oracle types it is TO_DATE. For PostgreSQL it is
        /// TO_TIMESTAMP of a parameter. For any other type, Date is left unchanged.
        /// </summary>
        private void ConvertDate(DateTime LogDateTime, ref string Date)
        {
            StringBuilder sbdate = null;
            sbdate = new StringBuilder();
            // The default text is month first and unpadded: 14:07:09 on the 5th of March gives
            // "3/5/Y 14:7:9", where Y is the four-digit year. Style 101 then reads it month first.
            sbdate.AppendFormat("{0}/{1}/{2} {3}:{4}:{5}",
                LogDateTime.Month.ToString(), LogDateTime.Day.ToString(), LogDateTime.Year.ToString(),
                LogDateTime.Hour.ToString(), LogDateTime.Minute.ToString(), LogDateTime.Second.ToString());
            switch (this.DataBaseType.ToUpper())
            {
                case "SQLEXPRESS":
                case "SQLSERVER":
                    Date = ("CONVERT(DATETIME,'" + sbdate + "',101)");
                    break;
                case "ORACLE":
                case "ORACLEEXPRESS":
                    // The month-first text is cleared so Oracle gets its own day-first form.
                    sbdate.Remove(0, sbdate.Length);
                    // The same moment becomes "05-MAR-YY 14.07.09", with a two-digit year and
                    // zero-padded parts. MMM takes the current culture's month abbreviation,
                    // upper-cased, so under an English culture March gives MAR.
                    sbdate.AppendFormat("{0}-{1}-{2} {3}.{4}.{5}",
                        LogDateTime.Day.ToString("00"), LogDateTime.ToString("MMM").ToUpper(),
                        LogDateTime.ToString("yy"), LogDateTime.Hour.ToString("00"),
                        LogDateTime.Minute.ToString("00"), LogDateTime.Second.ToString("00"));
                    Date = "TO_DATE('" + sbdate.ToString() + "','DD-MON-YY HH24.MI.SS')";
                    break;
                case "POSTGRESQL":
                    // PostgreSQL keeps the month-first text but passes it as the @LOGDATETIME
                    // parameter, added to the command here. This method must therefore run after
                    // the command exists and before the insert executes.
                    Date = "TO_TIMESTAMP(@LOGDATETIME,'MM/DD/YYYY HH24:MI:SS')";
                    AddParameter("@LOGDATETIME", sbdate.ToString());
                    break;
            }
        }
        /// <summary>
        /// Reads the tenant configuration and, for a known database type, opens a connection,
        /// begins a transaction on it and creates a matching command. LogInToDataBase later commits
        /// or rolls back and closes the connection.
        /// </summary>
        private void GetDatabaseIndependentWriter(string TenantName)
        {
            string TenantConnectionString = null;
            XmlDocument doc = null;
            XmlNode OrgNode = null;
            XmlNode databaseTypeNode = null;
            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                // The configuration file is located through ALCommon.GetTenantXMLPath. A missing
                // or malformed file throws out to LogError.
                doc.Load(ALCommon.GetTenantXMLPath(TenantName));
                OrgNode = doc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING");
                // Without CONNECTIONSTRING nothing is opened, and DataBaseType keeps its previous
                // value.
                if (OrgNode != null)
                {
                    // The stored value passes through ALCommon.Decrypt before it is used as the
                    // connection string.
                    TenantConnectionString = ALCommon.Decrypt(OrgNode.InnerText);
                    databaseTypeNode = doc.SelectSingleNode("CONFIGURATION/DATABASE/DATABASETYPE");
                    if (databaseTypeNode != null)
                    {
                        this.DataBaseType = databaseTypeNode.InnerText;
                        // Only SQLEXPRESS, SQLSERVER, ORACLE, ORACLEEXPRESS and POSTGRESQL open a connection,
                        // matched case-insensitively. Any other value leaves the connection and
                        // command objects unset.
                        switch (this.DataBaseType.ToUpper())
                        {
                            case "SQLEXPRESS":
                            case "SQLSERVER":
                                ConnectionObj = new System.Data.SqlClient.SqlConnection(TenantConnectionString);
                                // The connection is opened before BeginTransaction, because a
                                // transaction can only start on an open connection.
                                ConnectionObj.Open();
                                CommandObj = new SqlCommand();
                                TransactionObj = ConnectionObj.BeginTransaction();
                                break;
                            case "ORACLE":
                            case "ORACLEEXPRESS":
                                ConnectionObj = new System.Data.OracleClient.OracleConnection(TenantConnectionString);
                                ConnectionObj.Open();
                                CommandObj = new OracleCommand();
                                TransactionObj = ConnectionObj.BeginTransaction();
                                break;
                            case "POSTGRESQL":
                                // Uses the Npgsql classes, which implement the same IDbConnection
                                // and IDbCommand interfaces as the other two providers.
                                ConnectionObj = new Npgsql.NpgsqlConnection(TenantConnectionString);
                                ConnectionObj.Open();
                                CommandObj = new Npgsql.NpgsqlCommand();
                                TransactionObj = ConnectionObj.BeginTransaction();
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Appends the error markup to a per-tenant daily XML file under the configured mount
        /// point, creating the folder and file when needed. Missing input or configuration answers
        /// false, while IO and XML failures are thrown.
        /// </summary>
        private static bool LogInToFile(string TenantName, string ErrorXML)
        {
            XmlDocument tntXMLDoc = null;
            XmlDocument errorXMLDoc = null;
            XmlDocument mainXMLDoc = null;
            XmlNode mntPointNode = null;
            XmlNode dateTimeNode = null;
            XmlNode dayNode = null, monthNode = null, yearNode = null;
            XmlNode errorNode = null;
            XmlNode errcollNode = null;
            XmlElement errElement = null;
            StringBuilder sbMntPoint = null;

            try
            {
                // Empty input answers false, which sends LogError on to the event log.
                if (string.IsNullOrEmpty(TenantName) || string.IsNullOrEmpty(ErrorXML))
                {
                    return false;
                }

                tntXMLDoc = new XmlDocument();
                tntXMLDoc.XmlResolver = null;
                tntXMLDoc.Load(ALCommon.GetTenantXMLPath(TenantName));
                // The mount point comes from the tenant configuration; without it nothing is
                // written.
                mntPointNode = tntXMLDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/MOUNTPOINT");
                if (mntPointNode == null)
                {
                    return false;
                }
                sbMntPoint = new StringBuilder();
                // The folder is "<mount point>/<tenant>", e.g. "/logs" and "t1" give "/logs/t1".
                // CreateDirectory also creates any missing parent folders.
                sbMntPoint.AppendFormat("{0}/{1}", mntPointNode.InnerText, TenantName);
                if (Directory.Exists(sbMntPoint.ToString()) == false)
                {
                    Directory.CreateDirectory(sbMntPoint.ToString());
                }
                errorXMLDoc = new XmlDocument();
                errorXMLDoc.XmlResolver = null;
                errorXMLDoc.LoadXml(ErrorXML);

                // The path is relative to the document, so it matches only when the root element
                // itself is LOGDATETIME. For any other root the method answers false without
                // writing.
                dateTimeNode = errorXMLDoc.SelectSingleNode("LOGDATETIME");
                if (dateTimeNode == null)
                {
                    return false;
                }
                // DAY, MONTH and YEAR are children of that root element, and they name the file.
                dayNode = dateTimeNode.SelectSingleNode("DAY");
                monthNode = dateTimeNode.SelectSingleNode("MONTH");
                yearNode = dateTimeNode.SelectSingleNode("YEAR");
                if (dayNode != null && monthNode != null && yearNode != null)
                {
                    // The file name is month first and unpadded: MONTH 3 and DAY 5 give
                    // "3_5_Y.xml" in the tenant folder, so all entries from one day share a file.
                    sbMntPoint.AppendFormat("/{0}_{1}_{2}.xml", monthNode.InnerText,
                        dayNode.InnerText, yearNode.InnerText);
                    if (File.Exists(sbMntPoint.ToString()) == false)
                    {
                        // The first entry of a day starts the collection: a new ERRORCOLLECTION
                        // takes the error's place as the document's root, and the error goes
                        // under it.
                        errorNode = errorXMLDoc.DocumentElement;
                        errElement = errorXMLDoc.CreateElement("ERRORCOLLECTION");
                        errorXMLDoc.ReplaceChild(errElement, errorNode);
                        errElement.AppendChild(errorNode);
                        errorXMLDoc.Save(sbMntPoint.ToString());
                    }
                    else
                    {
                        mainXMLDoc = new XmlDocument();
                        mainXMLDoc.XmlResolver = null;
                        mainXMLDoc.Load(sbMntPoint.ToString());
                        // An existing file must have ERRORCOLLECTION as its root; otherwise
                        // nothing is written and the answer is false.
                        errcollNode = mainXMLDoc.SelectSingleNode("ERRORCOLLECTION");
                        if (errcollNode != null)
                        {
                            // The entry is deep-copied into the loaded file's document and added
                            // as its last child, and then the whole file is rewritten.
                            errcollNode.AppendChild(mainXMLDoc.ImportNode(errorXMLDoc.DocumentElement, true));
                            mainXMLDoc.Save(sbMntPoint.ToString());
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return true;
                }
                // Missing DAY, MONTH or YEAR answers false.
                return false;
            }
            catch (Exception ex)
            {
                // Unlike the false answers above, failures such as an unreadable file are thrown,
                // so LogError does not reach the event log in that case.
                throw ex;
            }
        }
        /// <summary>
        /// Writes the error markup, with the tenant's name added, as one Error entry through the
        /// ALCommon source. First it makes sure that source is registered to the log held in
        /// logName.
        /// </summary>
        private static bool LogInToEventViewer(string TenantName, string ErrorXML)
        {
            EventLog aLEventLog;
            XmlDocument xDocActive = null;
            XmlNode xNode = null;
            string logName = null;
            string existingLogName = null;
            string sourceName = "ALCommon";
            try
            {

                // Empty input answers false, and at this last step LogError then answers false
                // too.
                if (string.IsNullOrEmpty(TenantName) || string.IsNullOrEmpty(ErrorXML))
                {
                    return false;
                }

                logName = "SAS MOM";

                // Any WelbezaError source on the local machine is removed before logging.
                if (EventLog.SourceExists("WelbezaError", "."))
                {
                    EventLog.DeleteEventSource("WelbezaError");
                }

                // A missing source is registered to logName. An existing one has its log read back
                // with LogNameFromSourceName.
                if (!EventLog.SourceExists(sourceName))
                {
                    EventLog.CreateEventSource(sourceName, logName);
                }
                else
                {
                    existingLogName = EventLog.LogNameFromSourceName(sourceName, ".");
                    // The comparison ignores case. A source bound to any other log is deleted and
                    // registered again to logName.
                    if (String.Compare(logName, existingLogName, true) != 0)
                    {
                        EventLog.DeleteEventSource(sourceName);
                        EventLog.CreateEventSource(sourceName, logName);
                    }
                }

                aLEventLog = new EventLog();
                // WriteEntry goes to whichever log the source is registered to.
                aLEventLog.Source = sourceName;

                xDocActive = new XmlDocument();
                xDocActive.XmlResolver = null;
                // The markup must parse. Its root then gains a TENANT child as its last element,
                // e.g. <ERROR>...<TENANT>t1</TENANT></ERROR>.
                xDocActive.LoadXml(ErrorXML);

                xNode = xDocActive.CreateElement("TENANT");
                xNode.InnerText = TenantName;
                xDocActive.DocumentElement.AppendChild(xNode);
                //log error entry
                aLEventLog.WriteEntry(xDocActive.InnerXml, EventLogEntryType.Error);

                return true;
            }
            catch (Exception ex)
            {
                // Registration and parse failures are thrown to LogError's caller rather than
                // answered as false.
                throw ex;
            }
        }
        #endregion
    }
}
