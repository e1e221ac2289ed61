/*
 * Builds the WEBSERVICEINFO XML that describes the web service operation an activity calls, and
 * reports failures as serialized ALError strings, with null meaning success. Each field is read
 * first from the ACTIVITY_WEBSERVICE node of the input XML and, when absent, from the activity
 * definition. The registered WSDL is then loaded and GetOperationDetailsFromWSDL resolves service,
 * port, binding, port type and operation, collecting the SOAP action, header part and input/output
 * parameter markup. The parameter markup comes from the Parse helpers, which all search the
 * obj_XmlSchema field. GetOperationDetailsFromWSDL assigns that field from the WSDL's schemas, so
 * the helpers must only run after it.
 */
#region NameSpaces
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;

using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Services.Description;
using System.Xml.Schema;
using System.Xml.Serialization;

using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;

#endregion

namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
	{
		/// <summary>
		/// Returns null on success with WSActivityInformation holding the finished XML and
		/// str_WSDLID the registered WSDL ID; on any failure returns a serialized ALError and sets
		/// both outs to null. Child order in the result is OPERATIONNAME, PORTNAME, PATH,
		/// OPERATIONTIMEOUT, then OPERATIONPARAMETERS, NAMESPACEURI, SOAPACTION and
		/// HEADERPARAMETERS, the last four only when non-empty. WSDLID and WEBSERVICENAME are used
		/// for the WSDL lookup but are not written into the XML.
		/// </summary>
		private string PrepareWebServiceInfoXML(XPathNavigator nav_ActivityDef, XPathNavigator InputXMLRootNode, out string WSActivityInformation, out string str_WSDLID)
		{
			string str_Error = null;

			// Variables Related to WebSerice
			StringBuilder sb_WebServiceInfo = null;
			string str_ActualOperationName = null;
			string str_OverLoadedOperationName = null;
			string str_RegisteredWSDLID = null;
			string str_NameSpaceURI = null;
			string str_SOAPAction = null;
			string str_HeaderParamName = null;
			string str_PortName = null;
			string str_ServiceName = null;
			string XML_WSDL = null;
			string XML_OperationParam = null;
			XPathNavigator xNavTemp = null;
			XPathNavigator obj_ServiceXPathNavigator = null;
			// True only when the input root has an ACTIVITY_WEBSERVICE child that itself has
			// children; every later input-XML lookup is skipped when this stays false.
			bool bln_FoundinInputXML = false;
			// Reused as a per-field "fall back to the activity definition" flag and reset to false
			// after each fallback block, so one field's outcome never leaks into the next.
			bool bln_FoundinActivityDef = false;
			// Filled by GetWSDLForWebService through ref; when true the header part name is looked
			// up in the WSDL.
			bool bln_IsHeaderElement = false;
			ALError objALError = null;


			sb_WebServiceInfo = new StringBuilder(1000);
			sb_WebServiceInfo.Append("<WEBSERVICEINFO>");
			

			//-------Get information from ServiceRequestInfo Node in InputXML
			//Structure of InputXML Node
			//GETSERVICEREQUESTINFO InputXML Node :
			//					<ACTIVITY_WEBSERVICE>
			//						<WEBSERVICEOPERATION>
			//							<OPERATIONNAME></OPERATIONNAME>
			//							<OVERLOADEDOPERATIONNAME></OVERLOADEDOPERATIONNAME> Optional
			//							<WEBSERVICE>
			//								<PORTNAME></PORTNAME>
			//								<WSDLID></WSDLID>
			//								<WEBSERVICENAME></WEBSERVICENAME>
			//								<ENDPOINT>
			//									<EXTERNALREFERENCE>
			//									<LOCATION></LOCATION>
			//									</EXTERNALREFERENCE>
			//								</ENDPOINT>
			//							</WEBSERVICE>
			//							<TIMEOUT></TIMEOUT>
			//						</WEBSERVICEOPERATION>
			//					</ACTIVITY_WEBSERVICE>
			//----------
			if (InputXMLRootNode != null)
			{
				if (InputXMLRootNode.HasChildren)
				{
					obj_ServiceXPathNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_WEBSERVICE");

					if (obj_ServiceXPathNavigator != null)
					{
						if (obj_ServiceXPathNavigator.HasChildren)
						{
							bln_FoundinInputXML = true;
						}
					}
				}
			}


			//------Get The ActualOperationName and OverLoadedOperationName from nav_ActivityDef and InputXMLRootNode
			ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (GetActualAndOverLoadedOperationName):- Before GetActualAndOverLoadedOperationName function.");
			// Each of the two names is resolved independently, input XML first and then the
			// definition, with empty values treated as missing.
			GetActualAndOverLoadedOperationName(nav_ActivityDef, InputXMLRootNode, out str_ActualOperationName, out str_OverLoadedOperationName);
			ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (GetActualAndOverLoadedOperationName):- After GetActualAndOverLoadedOperationName function.");
			// The overloaded name takes priority for the OPERATIONNAME tag; the actual name is
			// still what is matched against the WSDL port type. Example: actual "Add" and
			// overloaded "AddInts" give <OPERATIONNAME>AddInts</OPERATIONNAME>.
			if (!string.IsNullOrEmpty(str_OverLoadedOperationName))
			{
				sb_WebServiceInfo.Append("<OPERATIONNAME>");
				sb_WebServiceInfo.Append(str_OverLoadedOperationName);
				sb_WebServiceInfo.Append("</OPERATIONNAME>");
			}
			else if (!string.IsNullOrEmpty(str_ActualOperationName))
			{
				sb_WebServiceInfo.Append("<OPERATIONNAME>");
				sb_WebServiceInfo.Append(str_ActualOperationName);
				sb_WebServiceInfo.Append("</OPERATIONNAME>");
			}
			else
			{
				// Neither name was found in either source, so no further lookup is attempted.
				objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
												"Operation for the Web Service Activity not found.", // Short Description
												ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
												"Entity",
												ErrorType.NonCritical,//This is defined in ErrorType Enumeration
												null, // Exception object 
												InputXMLRootNode != null ? InputXMLRootNode.OuterXml : null); // XML related to Error

				str_Error = objALError.Serialize();
				WSActivityInformation = null;
				str_WSDLID = null;
				return str_Error;
			}

			// For PORTNAME, PATH and TIMEOUT the presence of the node in the input XML, not its
			// value, decides whether the definition is consulted. An empty PORTNAME in the input
			// therefore leaves str_PortName as "" with no fallback, and the later completeness
			// check reports missing details.
			if (bln_FoundinInputXML)
			{
				xNavTemp = obj_ServiceXPathNavigator.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/PORTNAME");
				if (xNavTemp != null)
				{
					str_PortName = xNavTemp.Value;
					sb_WebServiceInfo.Append("<PORTNAME>");
					sb_WebServiceInfo.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_PortName));
					sb_WebServiceInfo.Append("</PORTNAME>");
					xNavTemp = null;
					bln_FoundinActivityDef = false;
				}
				else
				{
					bln_FoundinActivityDef = true;
				}
			}
			else
			{
				bln_FoundinActivityDef = true;
			}


			if (bln_FoundinActivityDef)
			{
				xNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/PORTNAME");
				if (xNavTemp != null)
				{
					str_PortName = xNavTemp.Value;
					sb_WebServiceInfo.Append("<PORTNAME>");
					sb_WebServiceInfo.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_PortName));
					sb_WebServiceInfo.Append("</PORTNAME>");
					xNavTemp = null;
				}
				else
				{
                    // No port name in either source: an empty tag is written but str_PortName
                    // stays null, which later fails the completeness check.
                    sb_WebServiceInfo.Append("<PORTNAME></PORTNAME>");
				}

				bln_FoundinActivityDef = false;	
			}

            // PATH follows the same node-presence rule, but its value is only written out, never
            // stored, and an empty PATH does not block the WSDL lookup.
            if (bln_FoundinInputXML)
            {
                xNavTemp = obj_ServiceXPathNavigator.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/ENDPOINT/EXTERNALREFERENCE/LOCATION");
                if (xNavTemp != null)
                {

                    sb_WebServiceInfo.Append("<PATH>");
                    sb_WebServiceInfo.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(xNavTemp.Value));
                    sb_WebServiceInfo.Append("</PATH>");
                    xNavTemp = null;
                    bln_FoundinActivityDef = false;
                }
                else
                {
                    bln_FoundinActivityDef = true;
                }
            }
            else
            {
                bln_FoundinActivityDef = true;
            }

            if (bln_FoundinActivityDef)
            {
                xNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/ENDPOINT/EXTERNALREFERENCE/LOCATION");
                if (xNavTemp != null)
                {
                    sb_WebServiceInfo.Append("<PATH>");
                    sb_WebServiceInfo.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(xNavTemp.Value));
                    sb_WebServiceInfo.Append("</PATH>");
                    xNavTemp = null;
                }
                else
                {
                    sb_WebServiceInfo.Append("<PATH></PATH>");
                }

                bln_FoundinActivityDef = false;
            }



            // The timeout text is appended as read, without the special-character replacement
            // applied to port and path.
            if (bln_FoundinInputXML)
            {

                xNavTemp = obj_ServiceXPathNavigator.SelectSingleNode("WEBSERVICEOPERATION/TIMEOUT");
                if (xNavTemp != null)
                {
                    sb_WebServiceInfo.Append("<OPERATIONTIMEOUT>");
                    sb_WebServiceInfo.Append(xNavTemp.Value);
                    sb_WebServiceInfo.Append("</OPERATIONTIMEOUT>");
                    xNavTemp = null;
                    bln_FoundinActivityDef = false;
                }
                else
                {
                    bln_FoundinActivityDef = true;
                }
            }
            else
            {
                bln_FoundinActivityDef = true;
            }


            if (bln_FoundinActivityDef)
            {
                xNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/TIMEOUT");
                if (xNavTemp != null)
                {
                    sb_WebServiceInfo.Append("<OPERATIONTIMEOUT>");
                    sb_WebServiceInfo.Append(xNavTemp.Value);
                    sb_WebServiceInfo.Append("</OPERATIONTIMEOUT>");
                    xNavTemp = null;
                }
                else
                {
                    sb_WebServiceInfo.Append("<OPERATIONTIMEOUT></OPERATIONTIMEOUT>");
                }

                bln_FoundinActivityDef = false;
            }


			// Unlike port and path, an input WSDLID node with an empty value also falls back to
			// the definition, and a missing ID in both places is an error.
			if (bln_FoundinInputXML)
			{
				xNavTemp = obj_ServiceXPathNavigator.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/WSDLID");
				if (xNavTemp != null && !string.IsNullOrEmpty(xNavTemp.Value))
				{
					str_RegisteredWSDLID = xNavTemp.Value;
					bln_FoundinActivityDef = false;
				}
				else
				{
					bln_FoundinActivityDef = true;
				}
			}
			else
			{
				bln_FoundinActivityDef = true;
			}


			if (bln_FoundinActivityDef)
			{
				xNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/WSDLID");
				if (xNavTemp != null && !string.IsNullOrEmpty(xNavTemp.Value))
				{
					str_RegisteredWSDLID = xNavTemp.Value;
				}
				else
				{
					// The WSDL ID is required to load the WSDL, so building stops here.
					objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
										 "Registered Web Service ID not found in Activity definition.", // Short Description
										 ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
										 "Entity",
										 ErrorType.NonCritical,//This is defined in ErrorType Enumeration
										 null, // Exception object 
										 InputXMLRootNode != null ? InputXMLRootNode.OuterXml : null); // XML related to Error

					str_Error = objALError.Serialize();
					WSActivityInformation = null;
					str_WSDLID = null;
					return str_Error;
				}

				bln_FoundinActivityDef = false;
			}


            // Service name uses the same empty-means-missing fallback as the WSDL ID and is
            // likewise required.
            if (bln_FoundinInputXML)
            {
                xNavTemp = obj_ServiceXPathNavigator.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/WEBSERVICENAME");
                if (xNavTemp != null && !string.IsNullOrEmpty(xNavTemp.Value))
                {
                    str_ServiceName = xNavTemp.Value;
                    bln_FoundinActivityDef = false;
                }
                else
                {
                    bln_FoundinActivityDef = true;
                }
            }
            else
            {
                bln_FoundinActivityDef = true;
            }


            if (bln_FoundinActivityDef)
            {
                xNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/WEBSERVICENAME");
                if (xNavTemp != null && !string.IsNullOrEmpty(xNavTemp.Value))
                {
                    str_ServiceName = xNavTemp.Value;
                }
                else
                {
                    objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
                                         "Registered Web Service Name not found in Activity definition.", // Short Description
                                         ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
                                         "Entity",
                                         ErrorType.NonCritical,//This is defined in ErrorType Enumeration
                                         null, // Exception object 
                                         InputXMLRootNode.OuterXml); // XML related to Error

                    str_Error = objALError.Serialize();
                    WSActivityInformation = null;
                    str_WSDLID = null;
                    return str_Error;
                }

                bln_FoundinActivityDef = false;
            }



			//-------Get the Required Information from WSDL
			if (!string.IsNullOrEmpty(str_RegisteredWSDLID) && !string.IsNullOrEmpty(str_ActualOperationName) && !string.IsNullOrEmpty(str_ServiceName) && !string.IsNullOrEmpty(str_PortName))
			{
				//---Get WSDL for Registered Webservice
				ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (GetWSDLForWebService):- Before GetWSDLForWebService function.");
				// Reached only when WSDL ID, actual operation name, service name and port name are
				// all non-empty; otherwise the final else branch returns "Details about Web
				// Service not found."
				str_Error = GetWSDLForWebService(str_RegisteredWSDLID, out XML_WSDL, ref bln_IsHeaderElement);
				ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (GetWSDLForWebService):- After GetWSDLForWebService function.");

				// Treated as a failure only when an error came back and no WSDL text was returned;
				// an error accompanied by WSDL text lets processing continue.
				if (!string.IsNullOrEmpty(str_Error) && string.IsNullOrEmpty(XML_WSDL))
				{
					objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
											 "Error while getting WSDL.", // Short Description
											 ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
											 "Entity",
											 ErrorType.NonCritical,//This is defined in ErrorType Enumeration
											 null, // Exception object 
											 InputXMLRootNode.OuterXml); // XML related to Error

					str_Error = objALError.Serialize();
					WSActivityInformation = null;
					str_WSDLID = null;
					return str_Error;
				}

				if (bln_IsHeaderElement)
				{
					// "Required" acts as a marker for GetOperationDetailsFromWSDL, which replaces
					// it through ref with the SOAP header part name or null.
					str_HeaderParamName = "Required";
				}


				//Get the Required Parameter for calling Webservice
				ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (GetOperationDetailsFromWSDL):- Before GetOperationDetailsFromWSDL function.");
				// The actual name is matched against port type operation names and the overloaded
				// name against the binding's input name, so both must be passed.
				str_Error = GetOperationDetailsFromWSDL(XML_WSDL, str_ServiceName, str_ActualOperationName, str_OverLoadedOperationName, str_PortName, out XML_OperationParam, out str_NameSpaceURI, out str_SOAPAction, ref str_HeaderParamName);
				ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (GetOperationDetailsFromWSDL):- After GetOperationDetailsFromWSDL function.");

				if (!string.IsNullOrEmpty(str_Error))
				{
					// The inner serialized error is wrapped as the related XML of a new, more
					// general error.
					objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
											 "Error while getting operation details from WSDL.", // Short Description
											 ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
											 "Entity",
											 ErrorType.NonCritical,//This is defined in ErrorType Enumeration
											 null, // Exception object 
											 str_Error); // XML related to Error

					str_Error = objALError.Serialize();
					WSActivityInformation = null;
					str_WSDLID = null;
					return str_Error;
				}

				// Operation parameter XML is already markup, so it is appended without
				// special-character replacement.
				if (!string.IsNullOrEmpty(XML_OperationParam))
				{
					sb_WebServiceInfo.Append("<OPERATIONPARAMETERS>");
					sb_WebServiceInfo.Append(XML_OperationParam);
					sb_WebServiceInfo.Append("</OPERATIONPARAMETERS>");
				}


				if (!string.IsNullOrEmpty(str_NameSpaceURI))
				{
					sb_WebServiceInfo.Append("<NAMESPACEURI>");
					sb_WebServiceInfo.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_NameSpaceURI));
					sb_WebServiceInfo.Append("</NAMESPACEURI>");
				}

				if (!string.IsNullOrEmpty(str_SOAPAction))
				{
					sb_WebServiceInfo.Append("<SOAPACTION>");
					sb_WebServiceInfo.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_SOAPAction));
					sb_WebServiceInfo.Append("</SOAPACTION>");
				}

				// Holds the header part name only when the "Required" marker was set and the WSDL
				// binding supplied a part; otherwise no tag is written.
				if (!string.IsNullOrEmpty(str_HeaderParamName))
				{
					sb_WebServiceInfo.Append("<HEADERPARAMETERS>");
					sb_WebServiceInfo.Append(str_HeaderParamName);
					sb_WebServiceInfo.Append("</HEADERPARAMETERS>");
				}
			}
			else
			{
				objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
										 "Details about Web Service not found.", // Short Description
										 ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
										 "Entity",
										 ErrorType.NonCritical,//This is defined in ErrorType Enumeration
										 null, // Exception object 
										 InputXMLRootNode.OuterXml); // XML related to Error

				str_Error = objALError.Serialize();
				WSActivityInformation = null;
				str_WSDLID = null;
				return str_Error;
			}

			//Close the Internal Web Service Information XML
			if (sb_WebServiceInfo.Length > 0)
			{
				// Closes the root element opened at the start of the method.
				sb_WebServiceInfo.Append("</WEBSERVICEINFO>");
				WSActivityInformation = sb_WebServiceInfo.ToString();
			}
			else
			{
				WSActivityInformation = null;
			}

			if (!string.IsNullOrEmpty(str_RegisteredWSDLID))
			{
				// The ID returned is the one actually used for the WSDL lookup, whichever source
				// supplied it.
				str_WSDLID = str_RegisteredWSDLID;
			}
			else
			{
				str_WSDLID = null;
			}

			//Return the Error message if any
			return str_Error;
		}


		/// <summary>
		/// Resolves the chain service (by name), port (by name), binding (by the port's binding
		/// name), port type (by the binding's type name), then the operation within the binding.
		/// Returns null on success with XML_OperationParamXML holding
		/// "&lt;name&gt;&lt;INPUTPARAMETERS&gt;…&lt;/INPUTPARAMETERS&gt;&lt;OUTPUTPARAMETERS&gt;…&lt;/OUTPUTPARAMETERS&gt;&lt;/name&gt;";
		/// on a missing service, port or operation returns a serialized ALError with
		/// XML_OperationParamXML null.
		/// </summary>
		private string GetOperationDetailsFromWSDL(string XML_WSDL, string str_WebServiceName, string str_OperationName, string
			str_OverLoadedOperationName,
			string str_PortName, out string XML_OperationParamXML, out string str_NameSpaceURI,
			out string str_SOAPAction, ref string str_HeaderParamName)
		{
			ServiceDescription objServiceDescription = null;
			PortType objPortType = null;
			Port objPort = null;
			Service objService = null;
			Binding objBinding = null;
			System.Web.Services.Description.Operation objOperation = null;
			Message obj_WSDLMessage = null;

			//-------Variables for Manipulate SOAPBinding and Operation Actions
			SoapOperationBinding objSOAPOperationBinding = null;
			SoapHeaderBinding objSOAPHeaderBinding = null;
			Soap12HeaderBinding objSOAP12HeaderBinding = null;

			bool bln_Found = false;
			string str_TagName = null;
			StringBuilder sbOperationParamXML = null;
			string str_Error = null;
			ALError objALError = null;
			string strOperationName = null;
			string str_OperationParameter = null;

			//Variables for handling overLoaded Operation
			NameValueCollection objColOperationsRequestMessage;
			string strRequestMessage = null;
			string strOperationIndex = null;
			int int32_KeyCount = 0;
			int int32_ElementSequenceNo = 0;

			str_NameSpaceURI = null;
			str_SOAPAction = null;

			sbOperationParamXML = new StringBuilder(250);

			//---Read WSDL -----
			objServiceDescription = ServiceDescription.Read(new StringReader(XML_WSDL));

			if (objServiceDescription != null)
			{
				// The WSDL targetNamespace becomes NAMESPACEURI. The following lines also set the
				// shared obj_XmlSchema field to the WSDL's embedded schemas, which every Parse
				// helper searches.
				str_NameSpaceURI = objServiceDescription.TargetNamespace;

				//------ Find service in WSDL
				objService = objServiceDescription.Services[str_WebServiceName];

				//------ Assign Schema Object
				obj_XmlSchema = objServiceDescription.Types.Schemas;

				if (objService != null)
				{
					//---Find Port for operation from WSDL
					objPort = objService.Ports[str_PortName];

					if (objPort != null)
					{
						//---Find Binding for operation from WSDL
						objBinding = objServiceDescription.Bindings[objPort.Binding.Name];

						// The port type is looked up from the binding's type name so the abstract
						// operation and its messages can be matched to the concrete binding
						// operation.
						if (objBinding != null)
						{
							//---Find Port Type for operation from WSDL
							objPortType = objServiceDescription.PortTypes[objBinding.Type.Name];

							//---Initialize NameValueCollection
							objColOperationsRequestMessage = new NameValueCollection(objPortType.Operations.Count);

							//---Fill NameValueCollection
							int32_KeyCount = 0;
							// Maps each port type operation name to its position;
							// NameValueCollection keeps every value added under a repeated key.
							// Example: operations [Add, Add, Sub] give "Add" → {"0","1"} and "Sub"
							// → {"2"}.
							foreach (System.Web.Services.Description.Operation objOperation1 in objPortType.Operations)
							{
								objColOperationsRequestMessage.Add(objOperation1.Name, Convert.ToString(int32_KeyCount++));
							}



							//Find operations in Binding
							foreach (OperationBinding objOperationBinding in objBinding.Operations)
							{
								// Cleared for each binding operation so a non-overloaded operation
								// is compared with an empty request message name.
								strRequestMessage = null;

								//-----Get Actual Operation name from PortType 
								if (objColOperationsRequestMessage.GetValues(objOperationBinding.Name).Length > 1)
								{
									// More than one port type operation shares this name, so the
									// binding's input name is used to pick the matching overload.
									strRequestMessage = objOperationBinding.Input.Name;

									foreach (string strOperationIndex1 in objColOperationsRequestMessage.GetValues(objOperationBinding.Name))
									{
										// The stored string index is converted back to select the
										// port type operation.
										objOperation = objPortType.Operations[Convert.ToInt32(strOperationIndex1)];


										if (objOperation != null)
										{
											strOperationName = null;
											strOperationName = objOperation.Messages.Input.Name;

											// A candidate matches when its input message name
											// equals the binding input name, or when both are
											// empty.
											if ((!string.IsNullOrEmpty(strRequestMessage) && strRequestMessage.Equals(strOperationName)) ||
												(string.IsNullOrEmpty(strOperationName) && string.IsNullOrEmpty(strRequestMessage)))
											{
												// Found Operation
												break;  // If found then break
											}
										}
									}
								}
								else
								{
									// Exactly one port type operation has this name, so its index
									// is used directly.
									strOperationIndex = objColOperationsRequestMessage.GetValues(objOperationBinding.Name).Length == 1 ? objColOperationsRequestMessage.GetValues(objOperationBinding.Name)[0] : null;

									if (!string.IsNullOrEmpty(strOperationIndex))
									{
										objOperation = objPortType.Operations[Convert.ToInt32(strOperationIndex)];
									}
									else
									{
										objOperation = null;
									}
								}


								if (objOperation != null)
								{
									// Two-level match: the port type operation name must equal the
									// actual name, and the binding input name must equal the
									// overloaded name, or both be empty. Example: actual "Add"
									// with overloaded "AddInts" matches a binding operation Add
									// whose input name is "AddInts", not one with no input name.
									if (objOperation.Name.Equals(str_OperationName))
									{
										if ((!string.IsNullOrEmpty(strRequestMessage) && strRequestMessage.Equals(str_OverLoadedOperationName)) ||
											(string.IsNullOrEmpty(strRequestMessage) && string.IsNullOrEmpty(str_OverLoadedOperationName)))
										{
											// The SOAP action comes from the binding operation's
											// soap:operation extension; an empty action is
											// normalized to null.
											objSOAPOperationBinding = (SoapOperationBinding)objOperationBinding.Extensions.Find(typeof(SoapOperationBinding));

											if (objSOAPOperationBinding != null)
											{
												if (!string.IsNullOrEmpty(objSOAPOperationBinding.SoapAction))
												{
													str_SOAPAction = objSOAPOperationBinding.SoapAction;
												}
												else
												{
													str_SOAPAction = null;
												}
											}


											//---Find HeaderParameter for operation from WSDL
											if (!string.IsNullOrEmpty(str_HeaderParamName) && str_HeaderParamName.Equals("Required"))
											{
												// The first SOAP 1.1 header binding on the operation
												// input is tried, then a SOAP 1.2 one; if neither
												// exists or its part is empty the header name
												// becomes null.
												objSOAPHeaderBinding = (SoapHeaderBinding)objOperationBinding.Input.Extensions.Find(typeof(SoapHeaderBinding));



												if (objSOAPHeaderBinding != null)
												{
													if (!string.IsNullOrEmpty(objSOAPHeaderBinding.Part))
													{
														str_HeaderParamName = objSOAPHeaderBinding.Part;
													}
													else
													{
														str_HeaderParamName = null;
													}
												}
												else
												{
													objSOAP12HeaderBinding = (Soap12HeaderBinding)objOperationBinding.Input.Extensions.Find(typeof(Soap12HeaderBinding));
													if (objSOAP12HeaderBinding != null)
													{
														if (!string.IsNullOrEmpty(objSOAP12HeaderBinding.Part))
														{
															str_HeaderParamName = objSOAP12HeaderBinding.Part;
														}
														else
														{
															str_HeaderParamName = null;
														}
													}
													else
													{
														str_HeaderParamName = null;
													}
												}
											}

											//----Get Operation Parameters 
											//----Start Operation node in XML
											if (!string.IsNullOrEmpty(str_OverLoadedOperationName))
											{
												str_OperationParameter = str_OverLoadedOperationName;
											}
											else
											{
												str_OperationParameter = str_OperationName;
											}

											sbOperationParamXML.Append("<" + str_OperationParameter + ">");

											//----Get Input Operation Parameters
											obj_WSDLMessage = (Message)objServiceDescription.Messages[objOperation.Messages.Input.Message.Name];
											// Input parts are numbered from 1 in message order,
											// and that number becomes the SequenceNumber
											// attribute.
											if (obj_WSDLMessage != null)
											{
												if (obj_WSDLMessage.Parts.Count > 0)
												{
													int32_ElementSequenceNo = 0;
													sbOperationParamXML.Append("<INPUTPARAMETERS>");

													foreach (MessagePart objMessagePart in obj_WSDLMessage.Parts)
													{
														int32_ElementSequenceNo++;

														// A part typed with a built-in XML Schema type
														// becomes an empty element, for example the second
														// part "qty" of xsd:int gives <qty
														// SequenceNumber='2' />. Any other type is expanded
														// as a complex type, and element-based parts are
														// expanded from their global element.
														if (objMessagePart.Type != XmlQualifiedName.Empty)
														{
															if (GetXmlSchemaDataType(objMessagePart.Type))
															{
																sbOperationParamXML.Append("<" + objMessagePart.Name + " SequenceNumber='" + int32_ElementSequenceNo + "' />");
															}
															else
															{
																ParseTypeByQName(objMessagePart.Type, out str_TagName, int32_ElementSequenceNo);

																if (!string.IsNullOrEmpty(str_TagName))
																{
																	sbOperationParamXML.Append(str_TagName);
																}
															}
														}
														else if (objMessagePart.Element != XmlQualifiedName.Empty)
														{
															// When a part declares an element rather than a
															// type, the element's own structure supplies the
															// markup.
															ParseElementByQName(objMessagePart.Element, out str_TagName, int32_ElementSequenceNo);

															if (!string.IsNullOrEmpty(str_TagName))
															{
																sbOperationParamXML.Append(str_TagName);
															}
														}
													}

													sbOperationParamXML.Append("</INPUTPARAMETERS>");
												}
											}

											//---Find OutputParameter for operation from WSDL
											obj_WSDLMessage = objOperation.Messages.Output != null ? (Message)objServiceDescription.Messages[objOperation.Messages.Output.Message.Name] : null;
											// The output message is looked up only when the
											// operation declares an output; otherwise no
											// OUTPUTPARAMETERS block is produced.
											if (obj_WSDLMessage != null)
											{
												if (obj_WSDLMessage.Parts.Count > 0)
												{
													// Output parts restart their numbering at 1,
													// independent of the input parts.
													int32_ElementSequenceNo = 0;
													sbOperationParamXML.Append("<OUTPUTPARAMETERS>");

													foreach (MessagePart objMessagePart in obj_WSDLMessage.Parts)
													{
														int32_ElementSequenceNo++;
														if (objMessagePart.Type != XmlQualifiedName.Empty)
														{
															if (GetXmlSchemaDataType(objMessagePart.Type))
															{
																sbOperationParamXML.Append("<" + objMessagePart.Name + " SequenceNumber='" + int32_ElementSequenceNo + "' />");
															}
															else
															{
																ParseTypeByQName(objMessagePart.Type, out str_TagName, int32_ElementSequenceNo);

																if (!string.IsNullOrEmpty(str_TagName))
																{
																	sbOperationParamXML.Append(str_TagName);
																}
															}
														}
														else if (objMessagePart.Element != XmlQualifiedName.Empty)
														{
															ParseElementByQName(objMessagePart.Element, out str_TagName, int32_ElementSequenceNo);

															if (!string.IsNullOrEmpty(str_TagName))
															{
																sbOperationParamXML.Append(str_TagName);
															}
														}
													}

													sbOperationParamXML.Append("</OUTPUTPARAMETERS>");
												}
											}

											//------End Operation node
											sbOperationParamXML.Append("</" + str_OperationParameter + ">");

											//-------Flag that Operation is found in WSDL
											bln_Found = true;
											// Stops at the first binding operation that matches;
											// later bindings of the same name are not examined.
											break;

										}
									}
								}
							}
							// No binding operation satisfied both the operation name and the
							// overload match.
							if (!bln_Found)
							{

								objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
									"Given operation not found in registered WSDL.", // Short Description
									ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
									"Entity",
									ErrorType.NonCritical,//This is defined in ErrorType Enumeration
									null, // Exception object 
									XML_WSDL); // XML related to Error

								str_Error = objALError.Serialize();
								XML_OperationParamXML = null;
								return str_Error;
							}
						}
					}
					else
					{

						// The named port is not among the service's ports.
						objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
							"Port not found in WSDL.", // Short Description
							ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
							"Entity",
							ErrorType.NonCritical,//This is defined in ErrorType Enumeration
							null, // Exception object 
							XML_WSDL); // XML related to Error

						str_Error = objALError.Serialize();
						XML_OperationParamXML = null;
						return str_Error;
					}
				}
				else
				{

					// The named service is not among the WSDL's services.
					objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
						"Service not found in WSDL.", // Short Description
						ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
						"Entity",
						ErrorType.NonCritical,//This is defined in ErrorType Enumeration
						null, // Exception object 
						XML_WSDL); // XML related to Error

					str_Error = objALError.Serialize();
					XML_OperationParamXML = null;
					return str_Error;
				}

			}
			else
			{

				// The WSDL could not be read into a service description.
				objALError = new ALError(ErrorCodes.ActivityInitializeError, // This is defined in ErrorCodes Dictionary
					"Can not read WSDL.", // Short Description
					ErrorObjectType.Activity,//This is defined in ErrorObjectType Enumeration
					"Entity",
					ErrorType.NonCritical,//This is defined in ErrorType Enumeration
					null, // Exception object 
					XML_WSDL); // XML related to Error
				str_Error = objALError.Serialize();
				XML_OperationParamXML = null;
				return str_Error;
			}

			// Nothing was appended, so the out value is null rather than an empty string.
			if (sbOperationParamXML.Length > 0)
			{
				XML_OperationParamXML = sbOperationParamXML.ToString();
			}
			else
			{
				XML_OperationParamXML = null;
			}

			//-----Return Error and Function Result
			return str_Error;
		}

		/// <summary>
		/// Resolves each name on its own, input XML first, then the activity definition, with empty
		/// text treated as missing. The two results may therefore come from different sources.
		/// Example: input OPERATIONNAME "Add" with no overloaded name, and a definition overloaded
		/// name "AddInts", give Add and AddInts.
		/// </summary>
		private void GetActualAndOverLoadedOperationName(XPathNavigator nav_ActivityDef, XPathNavigator InputXMLRootNode, out string str_ActualOperationName, out string str_OverLoadedOperationName)
		{
			XPathNavigator objXPathNavigator = null;
			XPathNavigator objXPathNavigator1 = null;

			if (InputXMLRootNode != null)
			{
				objXPathNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OVERLOADEDOPERATIONNAME");
				if (objXPathNavigator != null && !string.IsNullOrEmpty(objXPathNavigator.Value))
				{
					str_OverLoadedOperationName = objXPathNavigator.Value;
				}
				else
				{
					objXPathNavigator = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OVERLOADEDOPERATIONNAME");
					if (objXPathNavigator != null && !string.IsNullOrEmpty(objXPathNavigator.Value))
					{
						str_OverLoadedOperationName = objXPathNavigator.Value;
					}
					else
					{
						str_OverLoadedOperationName = null;
					}
				}

				objXPathNavigator1 = InputXMLRootNode.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OPERATIONNAME");
				if (objXPathNavigator1 != null && !string.IsNullOrEmpty(objXPathNavigator1.Value))
				{
					str_ActualOperationName = objXPathNavigator1.Value;
				}
				else
				{
					objXPathNavigator1 = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OPERATIONNAME");
					if (objXPathNavigator1 != null && !string.IsNullOrEmpty(objXPathNavigator1.Value))
					{
						str_ActualOperationName = objXPathNavigator1.Value;
					}
					else
					{
						str_ActualOperationName = null;
					}
				}
			}
			else
			{
				// Without input XML only the activity definition is consulted.
				objXPathNavigator = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OVERLOADEDOPERATIONNAME");
				if (objXPathNavigator != null && !string.IsNullOrEmpty(objXPathNavigator.Value))
				{
					str_OverLoadedOperationName = objXPathNavigator.Value;
				}
				else
				{
					str_OverLoadedOperationName = null;
				}

				objXPathNavigator1 = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OPERATIONNAME");
				if (objXPathNavigator1 != null && !string.IsNullOrEmpty(objXPathNavigator1.Value))
				{
					str_ActualOperationName = objXPathNavigator1.Value;
				}
				else
				{
					str_ActualOperationName = null;
				}
			}
		}

		/// <summary>
		/// Looks up the global element named by the message part in obj_XmlSchema and renders it
		/// with the given sequence number.
		/// </summary>
		private void ParseElementByQName(XmlQualifiedName xmlQName_Element, out string str_MessageParameter, int int32_SequenceNo)
		{
			string str_Result = null;
			XmlSchemaElement obj_XmlSchemaElement = null;

			obj_XmlSchemaElement = (XmlSchemaElement)obj_XmlSchema.Find(xmlQName_Element, typeof(XmlSchemaElement));

			str_Result = ParseXmlSchemaElement(obj_XmlSchemaElement, int32_SequenceNo);

			str_MessageParameter = str_Result;
		}

		/// <summary>
		/// Only complex types are looked up; a named non-XSD simple type is not found, the out
		/// value stays null, and the caller omits that part.
		/// </summary>
		private void ParseTypeByQName(XmlQualifiedName xmlQName_Type, out string str_MessageParameter, int int32_SequenceNo)
		{
			XmlSchemaComplexType obj_XmlSchemaComplexType = null;

			str_MessageParameter = null;

			obj_XmlSchemaComplexType = (XmlSchemaComplexType)obj_XmlSchema.Find(xmlQName_Type, typeof(XmlSchemaComplexType));

			if (obj_XmlSchemaComplexType != null)
			{
				str_MessageParameter = ParseComplexType(obj_XmlSchemaComplexType, int32_SequenceNo);
			}
		}

		/// <summary>
		/// Only the type's particle is read; a complex type without a particle yields an empty
		/// string.
		/// </summary>
		private string ParseComplexType(XmlSchemaComplexType xmlSchemaComplexType, int int32_SequenceNo)
		{
			StringBuilder sb_Result = null;

			sb_Result = new StringBuilder(200);

			if (xmlSchemaComplexType.Particle != null)
			{
				sb_Result.Append(Parse_ParticleContent(xmlSchemaComplexType.Particle, int32_SequenceNo));
			}

			return sb_Result.ToString();
		}

		/// <summary>
		/// xs:all and xs:sequence are rendered the same way, as a flat run of children. A group
		/// reference and any other particle kind produce null, which appends nothing.
		/// </summary>
		private string Parse_ParticleContent(XmlSchemaParticle xmlSchemaParticle, int int32_SequenceNo)
		{
			string str_Result = null;

			if (xmlSchemaParticle is XmlSchemaAll)
			{
				str_Result = Parse_SequenceContent(((XmlSchemaAll)xmlSchemaParticle).Items, int32_SequenceNo);
			}
			else if (xmlSchemaParticle is XmlSchemaSequence)
			{
				str_Result = Parse_SequenceContent(((XmlSchemaSequence)xmlSchemaParticle).Items, int32_SequenceNo);
			}
			else if (xmlSchemaParticle is XmlSchemaGroupRef)
			{
			}

			return str_Result;
		}

		/// <summary>
		/// Each item gets the next number, starting from the one passed in, even when it renders
		/// nothing. Example: starting at 1 with items a, b, c gives 1, 2, 3.
		/// </summary>
		private string Parse_SequenceContent(XmlSchemaObjectCollection xmlSchemaObjectCollection, int int32_SequenceNo)
		{
			StringBuilder sb_Result = null;

			sb_Result = new StringBuilder(50);

			foreach (XmlSchemaObject obj_XmlSchemaObject in xmlSchemaObjectCollection)
			{
				sb_Result.Append(GetItemType(obj_XmlSchemaObject, int32_SequenceNo++));
			}

			return sb_Result.ToString();
		}

		/// <summary>
		/// Elements and nested complex types are rendered; any other schema object contributes an
		/// empty string.
		/// </summary>
		private string GetItemType(XmlSchemaObject xmlSchemaObject, int int32_SequenceNo)
		{
			StringBuilder sb_Result = null;

			sb_Result = new StringBuilder(200);

			if (xmlSchemaObject is XmlSchemaElement)
			{
				sb_Result.Append(ParseXmlSchemaElement((XmlSchemaElement)xmlSchemaObject, int32_SequenceNo));
			}
			else if (xmlSchemaObject is XmlSchemaComplexType)
			{
				sb_Result.Append(ParseComplexType((XmlSchemaComplexType)xmlSchemaObject, int32_SequenceNo));
			}

			return sb_Result.ToString();
		}

		/// <summary>
		/// A ref is followed to the referenced global element with the same number. A named type
		/// that is a schema complex type becomes a wrapper element with Type='Complex', and a
		/// built-in XSD type becomes an empty element. An inline simple type is an empty element,
		/// and an inline anonymous complex type has its children flattened into the parent without
		/// a wrapper. Example: "order" of type Order with sequence id, qty at number 1 gives
		/// &lt;order Type='Complex' SequenceNumber='1' &gt;&lt;id SequenceNumber='1' /&gt;&lt;qty
		/// SequenceNumber='2' /&gt;&lt;/order&gt;.
		/// </summary>
		private  string ParseXmlSchemaElement(XmlSchemaElement xmlSchemaElement, int int32_SequenceNo)
		{
			StringBuilder sb_Result = null;
			XmlSchemaComplexType obj_XmlSchemaComplexType = null;

			sb_Result = new StringBuilder(200);
			if (!xmlSchemaElement.RefName.IsEmpty)
			{
				if (obj_XmlSchema.Find(xmlSchemaElement.RefName, typeof(XmlSchemaElement)) != null)
				{
					sb_Result.Append(ParseXmlSchemaElement((XmlSchemaElement)obj_XmlSchema.Find(xmlSchemaElement.RefName, typeof(XmlSchemaElement)), int32_SequenceNo));
				}
			}
			else if (!xmlSchemaElement.SchemaTypeName.IsEmpty)
			{
				obj_XmlSchemaComplexType = (XmlSchemaComplexType)obj_XmlSchema.Find(xmlSchemaElement.SchemaTypeName,
					typeof(XmlSchemaComplexType));

				if (obj_XmlSchemaComplexType != null)
				{
					if (string.IsNullOrEmpty(obj_XmlSchemaComplexType.Name))
					{
						//Parse Schema for Sequence
						sb_Result.Append(ParseComplexType(obj_XmlSchemaComplexType, int32_SequenceNo));
					}
					else
					{
						//Parse Schema for Element Name

						sb_Result.Append("<" + xmlSchemaElement.Name + " Type='Complex' SequenceNumber='" + int32_SequenceNo + "' >");
						// Children inside a wrapper restart numbering at 1, independent of the
						// wrapper's own number.
						sb_Result.Append(ParseComplexType(obj_XmlSchemaComplexType, 1));
						sb_Result.Append("</" + xmlSchemaElement.Name + ">");
					}
				}

				// Checked separately from the complex-type lookup; a built-in XSD type renders as
				// an empty element.
				if (GetXmlSchemaDataType(xmlSchemaElement.SchemaTypeName))
				{
					sb_Result.Append("<" + xmlSchemaElement.Name + " SequenceNumber='" + int32_SequenceNo + "' />");
				}
			}
			else if (xmlSchemaElement.SchemaType != null)
			{
				if (xmlSchemaElement.SchemaType is XmlSchemaSimpleType)
				{
					sb_Result.Append("<" + xmlSchemaElement.Name + " SequenceNumber='" + int32_SequenceNo + "' />");
				}
				else if (xmlSchemaElement.SchemaType is XmlSchemaComplexType)
				{
					obj_XmlSchemaComplexType = (XmlSchemaComplexType)xmlSchemaElement.SchemaType;

					if (string.IsNullOrEmpty(obj_XmlSchemaComplexType.Name))
					{
						// Anonymous inline complex type: its children take this element's place,
						// numbered from this element's number. Example: element "req" at 1 with
						// inline children a, b gives <a SequenceNumber='1' /><b SequenceNumber='2'
						// />.
						sb_Result.Append(ParseComplexType(obj_XmlSchemaComplexType, int32_SequenceNo));
					}
					else
					{
						sb_Result.Append(ParseComplexType(obj_XmlSchemaComplexType, 1));
					}
				}
			}

			return sb_Result.ToString();
		}

		/// <summary>
		/// True only when the name's namespace exactly equals the XML Schema namespace string,
		/// meaning a built-in type such as xsd:string or xsd:int; the comparison is ordinal and
		/// case-sensitive.
		/// </summary>
		private bool GetXmlSchemaDataType(XmlQualifiedName xmlQualifiedName)
		{
			if (xmlQualifiedName.Namespace == "http://www.w3.org/2001/XMLSchema")
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
