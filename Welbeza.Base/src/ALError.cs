using System;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// This is the class to report any error and exception in the system. 
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	[XmlRoot(ElementName = "Error", IsNullable = false)]
	public class ALError
	{
		
		#region Variables
		//Private data members
		private ErrorType m_ErrorType;
		private ErrorCodes m_ErrorCode;
		private DateTime m_LogDateTime;
		private ErrorObjectType m_ObjectType;
		private Exception m_ExceptionObject;
		private string m_ObjectTypeName;
		private string m_ErrorMessage;
		private string m_ExceptionType;
		private string m_ErrorXML;
		private string m_MethodName;
		private string m_MachineName;
		private string m_AppDomainName;
		private string m_AssemblyName;
		private string m_StackTraceData;
		#endregion
		#region Properties
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ErrorType.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public ErrorType ErrorType
		{
			get{return m_ErrorType;}
			set{m_ErrorType = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ErrorCode.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public ErrorCodes ErrorCode
		{
			get{return m_ErrorCode;}
			set{m_ErrorCode = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ErrorMessage.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string ErrorMessage
		{
			get{return m_ErrorMessage;}
			set{m_ErrorMessage = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the LogDateTime.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public DateTime LogDateTime
		{
			get{return m_LogDateTime;}
			set{m_LogDateTime = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ErrorObjectType.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public ErrorObjectType ObjectType
		{
			get{return m_ObjectType;}
			set{m_ObjectType = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ObjectTypeName.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string ObjectTypeName
		{
			get{return m_ObjectTypeName;}
			set{m_ObjectTypeName = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ExceptionObject.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public Exception ExceptionObject
		{
			get{return m_ExceptionObject;}
			set{m_ExceptionObject = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ExceptionType.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string ExceptionType
		{
			get{return m_ExceptionType;}
			set{m_ExceptionType = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the ErrorXML.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string ErrorXML
		{
			get{return m_ErrorXML;}
			set{m_ErrorXML = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the MethodName.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string MethodName
		{
			get{return m_MethodName;}
			set{m_MethodName = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the MachineName.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string MachineName
		{
			get{return m_MachineName;}
			set{m_MachineName = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the AppDomainName.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string AppDomainName
		{
			get{return m_AppDomainName;}
			set{m_AppDomainName = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the AssemblyName.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string AssemblyName
		{
			get{return m_AssemblyName;}
			set{m_AssemblyName = value;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Gets/Sets the StackTraceData.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		[XmlElement]
		public string StackTraceData
		{
			get{return m_StackTraceData;}
			set{m_StackTraceData = value;}
		}
		#endregion
		#region class Constructor
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Parameterised Constructor.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		public ALError(ErrorCodes ErrorCode, string ErrorMessage, ErrorObjectType ObjectType, string ObjectTypeName, ErrorType ErrorType, Exception ExceptionObject, string ErrorXML)
		{
			try
			{
				m_ErrorType = ErrorType;
				m_ErrorCode = ErrorCode;
				m_ErrorMessage = ErrorMessage;
				m_ObjectType = ObjectType;
				m_ObjectTypeName = ObjectTypeName;
				// Local time from DateTime.Now; the LOGDATETIME parts written later carry no time
				// zone.
				m_LogDateTime = DateTime.Now;
				m_ErrorXML = ErrorXML;
				// Called from inside the constructor, so the walk in GetExecutingMethodName skips
				// the frames of this class and finds the code that created the error.
				m_MethodName = GetExecutingMethodName();
				m_MachineName = Environment.MachineName; 
				m_AppDomainName = AppDomain.CurrentDomain.FriendlyName;
				m_AssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
				// Taken at construction, so the trace shows where the error was created, not where
				// Serialize is later called.
				m_StackTraceData = new StackTrace(true).ToString();
				// ExceptionObject and ExceptionType are set only for EXCEPTION; for ERROR both
				// stay null and the exception nodes are left out of the XML.
				if(this.m_ErrorType == ErrorType.EXCEPTION)
				{
					m_ExceptionObject = new Exception();
					// If the type is EXCEPTION and ExceptionObject is null, GetType on the next
					// line throws; the catch below writes only the type name to the console,
					// leaving the object partly filled.
					m_ExceptionObject = ExceptionObject;
					m_ExceptionType = ExceptionObject.GetType().Name;
				}
			}
			catch(Exception e)
			{Console.WriteLine(e.GetType().Name);}
		}
		#endregion
		#region Class methods
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// This method returns the Error Message as a XML string.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		public string Serialize()
		{
			string ErrorXML = null;
			try
			{
				prepareErrorXML(out ErrorXML);
				return ErrorXML;
			}
			catch(Exception e)
			{throw e;}
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// This method will provide the method name that threw the specific error / exception
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		private string GetExecutingMethodName()
		{
			// "Unknown" is returned when every frame on the stack belongs to this class.
			string MethodName = "Unknown";
			StackTrace st = new StackTrace(false);
			for (int i=0; i<st.FrameCount; i++)
			{
				StackFrame sf = st.GetFrame(i);
				System.Reflection.MethodBase mbase = sf.GetMethod();
				// Compares with the runtime type, so frames from a subclass of ALError are not
				// skipped; only frames declared exactly on this type are.
				if(mbase.DeclaringType != this.GetType())
				{
					// MethodBase.ToString gives the signature with return and parameter types, not
					// just the bare name.
					MethodName = mbase.ToString();
					break;
				}
			}
			return MethodName;
		}
		
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// This method sets all the Error Message and Exception Objects into a XML.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		private bool prepareErrorXML(out string ErrorXML)
		{
			XmlDocument XMLDoc = null;
			XmlNode errNode = null;
			XmlNode msgNode = null;
			XmlNode methodNameNode = null;
			XmlNode exceptionNode= null;
			XmlNode errTypeNode = null;
			XmlNode errCodeNode = null;
			XmlNode objTypeNode = null;
			XmlNode objTypeNameNode = null;
			XmlNode logdateTimeNode = null;
			XmlNode logDayNode = null;
			XmlNode logMonthNode = null;
			XmlNode logYearNode = null;
			XmlNode logHourNode = null;
			XmlNode logMinuteNode = null;
			XmlNode logSecondNode = null;
			XmlNode machineNameNode = null;
			XmlNode exceptionTypeNode = null;
			XmlNode appDomainNameNode = null;
			XmlNode assemblyNameNode = null;
			XmlNode errorInformationNode = null;
			string methodName = null;
			bool ReturnValue;
			try
			{
				XMLDoc = new XmlDocument();
				//Creating the Parent Node
				errNode = XMLDoc.CreateElement("ERROR");
				XMLDoc.AppendChild(errNode);
				
				//Setting the error message for the child node
				msgNode = XMLDoc.CreateElement("MESSAGE");
				msgNode.InnerText = this.ErrorMessage;
				errNode.AppendChild(msgNode);
												
				//Setting the method name
				methodNameNode = XMLDoc.CreateElement("METHODNAME");
				// Uses the name captured at construction, not a fresh stack walk at serialize
				// time.
				methodName = MethodName;
				methodNameNode.InnerText = methodName;
				errNode.AppendChild(methodNameNode);
				
				//Setting the Stack Trace information				
				exceptionNode = XMLDoc.CreateElement("STACKTRACE");
				exceptionNode.InnerText = this.StackTraceData;
				errNode.AppendChild(exceptionNode);

				//Setting the error type
				errTypeNode = XMLDoc.CreateElement("ERRORTYPE");
				errTypeNode.InnerText = OMError.DeclaredName(this.ErrorType);
				errNode.AppendChild(errTypeNode);
				
				//Setting the error code
				errCodeNode = XMLDoc.CreateElement("ERRORCODE");
				errCodeNode.InnerText = OMError.DeclaredName(this.ErrorCode);
				errNode.AppendChild(errCodeNode);
				
				//Setting the object type
				objTypeNode = XMLDoc.CreateElement("OBJECTTYPE");
				objTypeNode.InnerText = OMError.DeclaredName(this.ObjectType);
				errNode.AppendChild(objTypeNode);
				
				//Setting the object type name
				objTypeNameNode = XMLDoc.CreateElement("OBJECTTYPENAME");
				objTypeNameNode.InnerText = this.ObjectTypeName;
				errNode.AppendChild(objTypeNameNode);
				
				//Setting the log date time
				logdateTimeNode = XMLDoc.CreateElement("LOGDATETIME");
				logDayNode = XMLDoc.CreateElement("DAY");
				logMonthNode = XMLDoc.CreateElement("MONTH");
				logYearNode = XMLDoc.CreateElement("YEAR");
				logHourNode = XMLDoc.CreateElement("HOUR");
				logMinuteNode = XMLDoc.CreateElement("MINUTE");
				logSecondNode = XMLDoc.CreateElement("SECOND");
				
				//Setting the values
				logDayNode.InnerText = LogDateTime.Day.ToString();
				logMonthNode.InnerText = LogDateTime.Month.ToString();
				logYearNode.InnerText = LogDateTime.Year.ToString();
				logHourNode.InnerText = LogDateTime.Hour.ToString();
				logMinuteNode.InnerText = LogDateTime.Minute.ToString();
				logSecondNode.InnerText = LogDateTime.Second.ToString();

				//Creating Node
				logdateTimeNode.AppendChild(logDayNode);
				logdateTimeNode.AppendChild(logMonthNode);
				logdateTimeNode.AppendChild(logYearNode);
				logdateTimeNode.AppendChild(logHourNode);
				logdateTimeNode.AppendChild(logMinuteNode);
				logdateTimeNode.AppendChild(logSecondNode);
				errNode.AppendChild(logdateTimeNode);
				
				//Setting the Machine Name
				machineNameNode = XMLDoc.CreateElement("MACHINENAME");
				machineNameNode.InnerText = this.MachineName;
				errNode.AppendChild(machineNameNode);
				
				//Setting the exception Type
				exceptionTypeNode = XMLDoc.CreateElement("EXCEPTIONTYPE");
				exceptionTypeNode.InnerText = this.ExceptionType;
				errNode.AppendChild(exceptionTypeNode);
				
				// Prepare the Exception Messages
				if(this.m_ExceptionObject != null)
				{
					this.prepareExceptionNode(this.m_ExceptionObject,ref XMLDoc,ref errNode);
				}

				//Setting the AppDomain Name
				appDomainNameNode = XMLDoc.CreateElement("APPDOMAINNAME");
				appDomainNameNode.InnerText = this.AppDomainName;
				errNode.AppendChild(appDomainNameNode);
				
				//Setting the Assembly Name
				assemblyNameNode = XMLDoc.CreateElement("ASSEMBLYNAME");
				assemblyNameNode.InnerText = this.AssemblyName;
				errNode.AppendChild(assemblyNameNode);

				//Setting the Error Information Raised
				errorInformationNode = XMLDoc.CreateElement("ERRORINFORMATION");
				// InnerText escapes markup, so XML passed in by the caller appears as escaped
				// text, not as child elements.
				errorInformationNode.InnerText = this.ErrorXML;
				errNode.AppendChild(errorInformationNode);

				//Preparing the error XML
				ErrorXML = errNode.OuterXml;
				ReturnValue = true;
			}
			catch(Exception e)
			{throw e;}
			return ReturnValue;
		}
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// This method sets the exception messages into a XML.
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		private void prepareExceptionNode(Exception ExcepObj, ref XmlDocument XMLDoc, ref XmlNode ParentNode)
		{
			XmlNode nodeException = null;
			XmlNode  exceptionMessage = null;
			XmlNode exceptionSource = null;
			XmlNode exceptionString = null;
			
			try
			{
				//Creating the exception node
				nodeException = XMLDoc.CreateElement("EXCEPTION");
				exceptionMessage = XMLDoc.CreateElement("MESSAGE");
				exceptionSource = XMLDoc.CreateElement("SOURCE");
				exceptionString = XMLDoc.CreateElement("EXCEPTIONSTRING");
				
				//Settting the value
				exceptionMessage.InnerText = ExcepObj.Message;
				exceptionSource.InnerText = ExcepObj.Source;
				exceptionString.InnerText = ExcepObj.ToString();

				//Creating Node
				nodeException.AppendChild(exceptionMessage);
				nodeException.AppendChild(exceptionSource);
				nodeException.AppendChild(exceptionString);
				ParentNode.AppendChild(nodeException);
				
				if(ExcepObj.InnerException != null)
				{
					prepareExceptionNode(ExcepObj.InnerException, ref XMLDoc, ref nodeException);
				}
			}
			catch(Exception e)
			{throw e;}
		}
		#endregion
	}
}
