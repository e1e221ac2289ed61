/*
 * Runs a web-service activity of a process and reshapes the data around that call.
 * invoke_WebServiceActivity reads the activity, maps its INPUTPARAMETERS to entity facets, and
 * fills them from process data fields. For the SOAP protocol it builds operation and header XML,
 * then calls PrepareSOAPXMLandInvokeWebService, which sends the envelope and passes the response
 * through MapResponseToRDF and GetResponseValuesInEFList back into data fields. Failures travel as
 * serialized error XML strings returned from each method, with null or empty meaning success.
 * Other helpers fetch a registered WSDL by ID, merge runtime and defined MESSAGEIN/MESSAGEOUT
 * parameter XML, and flatten invocation error XML into one ERROR element.
 */
namespace Welbeza.ProcessManager
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using System.Text;
    using System.Threading;
    using System.Collections.Specialized;
    using System.Data;
    using Welbeza.Framework;    
    using Welbeza.Services;
    using Welbeza.Services.Engines;
    using System.Xml.Schema;
    using System.Web.Services.Description;

    #endregion

    public partial class ProcessManagerClass : WelbezaBase
    {
        #region WebService Activity

        #region Get WSDL For WebService Activity

        /// <summary>
        /// Looks up one REGISTEREDWSDL record by its ID through OMInterface.GetHierarchialData and
        /// returns the WSDL's inner XML in XML_WSDL, with null or empty as the return value on
        /// success. The ref flag is only ever set to true, never cleared: with ANONYMOUSACCESS "0"
        /// and CREDENTIALSINSOAPHEADER "1" it becomes true, while with ANONYMOUSACCESS "1" the
        /// caller's own value is left untouched. On any failure XML_WSDL is null and a serialized
        /// ALError is returned.
        /// </summary>
        private string GetWSDLForWebService(string str_RegWSDLID, out string XML_WSDL, ref bool bool_CredentialsInSOAPHeader)
        {
            string XML_SearchResponse = null;
            StringBuilder sbSearchCondition = null;
            OMInterface objOMInterface = null;
            string str_Error = null;
            ALError objALError = null;
            StringReader objStringReader = null;
            XPathDocument xpDoc = null;
            XPathNavigator nav_MainNavigator = null;
            XPathNavigator nav_WSDL = null;
            XPathNavigator nav_AnonymousAccess = null;
            XPathNavigator nav_CredentialsInSOAPHeader = null;

            // The capacity is only an initial size; the builder grows if the request is longer.
            sbSearchCondition = new StringBuilder(500);
            // The ID is passed through SecurityElement.Escape so characters such as < or & in it
            // cannot break the request XML. The filter matches the ID case-insensitively, and the
            // four selected fields are the ones read back below.
            sbSearchCondition.Append(
            @"<SEARCH>
                                          <TARGETOBJECT>REGISTEREDWSDL</TARGETOBJECT>
                                          <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                          <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                           <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTIONLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>REGISTEREDWSDLID</FIELDNAME>
                                                        <ALIAS>REGISTEREDWSDLID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION> 
                                                        <FIELDNAME>ANONYMOUSACCESS</FIELDNAME>
                                                        <ALIAS>ANONYMOUSACCESS</ALIAS>                                               
                                                    </EXPRESSION>    
                                                    <EXPRESSION> 
                                                        <FIELDNAME>CREDENTIALSINSOAPHEADER</FIELDNAME>
                                                        <ALIAS>CREDENTIALSINSOAPHEADER</ALIAS>                                               
                                                    </EXPRESSION>                                                    
                                                    <EXPRESSION>
                                                        <FIELDNAME>WSDL</FIELDNAME>
                                                        <ALIAS>WSDL</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTIONLIST>
                                                <FILTERLIST>
							                        <FILTER>
							                            <EXPRESSION>REGISTEREDWSDLID</EXPRESSION>
							                            <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_RegWSDLID) + @"</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                    </FILTER>
							                </FILTERLIST>
                                        </TARGETENTITY>
                                    </SEARCH>");

            // The interface is bound to the current user, language and tenant, so the search runs
            // in that context.
            objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            // These two log lines bracket the data call, so a hang or failure can be placed before
            // or after it in the log.
            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (GetWSDLForWebService):- Before GetHierarchialData In GetWSDLForWebService() function.");
            str_Error = objOMInterface.GetHierarchialData(sbSearchCondition.ToString(), ref XML_SearchResponse);
            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (GetWSDLForWebService):- After GetHierarchialData In GetWSDLForWebService() function.");

            // Both conditions are needed: an empty response with no error text still takes the
            // else branch and is reported as "Error while getting WSDL." with a null inner detail.
            if (string.IsNullOrEmpty(str_Error) && !string.IsNullOrEmpty(XML_SearchResponse))
            {
                objStringReader = new StringReader(XML_SearchResponse);
                xpDoc = new XPathDocument(objStringReader);
                nav_MainNavigator = xpDoc.CreateNavigator();
                // SelectSingleNode returns only the first REGISTEREDWSDL under the collection
                // root, so if several records came back, the first one wins.
                nav_WSDL = nav_MainNavigator.SelectSingleNode("REGISTEREDWSDLCOLLECTION/REGISTEREDWSDL/WSDL");

                if (nav_WSDL != null)
                {
                    // InnerXml yields the markup inside the WSDL field, not the WSDL wrapper
                    // element itself.
                    XML_WSDL = nav_WSDL.InnerXml;
                }
                else
                {
                    // A response without a WSDL field is reported as ObjectNotFound; the out value
                    // is set to null because every return path must assign it.
                    objALError = new ALError(ErrorCodes.ObjectNotFound, "WSDL not found.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, null);
                    str_Error = objALError.Serialize();
                    XML_WSDL = null;
                    return str_Error;
                }

                nav_AnonymousAccess = nav_MainNavigator.SelectSingleNode("REGISTEREDWSDLCOLLECTION/REGISTEREDWSDL/ANONYMOUSACCESS");

                // The comparison is an exact string match. Only a record with anonymous access "0"
                // has its header-credentials flag read at all.
                if (nav_AnonymousAccess != null && nav_AnonymousAccess.Value.Equals("0"))
                {
                    nav_CredentialsInSOAPHeader = nav_MainNavigator.SelectSingleNode("REGISTEREDWSDLCOLLECTION/REGISTEREDWSDL/CREDENTIALSINSOAPHEADER");

                    if (nav_CredentialsInSOAPHeader != null && nav_CredentialsInSOAPHeader.Value.Equals("1"))
                    {
                        bool_CredentialsInSOAPHeader = true;
                    }
                }
            }
            else
            {
                // The error text from GetHierarchialData is kept as the inner detail of the new
                // error.
                objALError = new ALError(ErrorCodes.ObjectNotFound, "Error while getting WSDL.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, str_Error);
                str_Error = objALError.Serialize();
                XML_WSDL = null;
                return str_Error;
            }

            // On this path str_Error still holds the null or empty result of GetHierarchialData.
            return str_Error;
        }

        #endregion Get WSDL For WebService Activity

        #region Prepare ActualParametersXML

        /// <summary>
        /// Builds a WEBMETHODACTUALPARAMETERS element from the runtime activity input
        /// (nav_WebServiceActvity) and the stored definition (nav_ActivityDef), with MESSAGEIN
        /// written before MESSAGEOUT. A runtime message is used when both sides have one and
        /// ValidateParameters accepts it. The definition's message is used when the runtime side
        /// has none, and a runtime message with no definition counterpart is an error. On error the
        /// out value is null; on success the method returns null.
        /// </summary>
        private string PrepareActualParametersXML(XPathNavigator nav_WebServiceActvity, XPathNavigator nav_ActivityDef, out string xml_WebMethodActualParam)
        {
            string str_Error = null;
            StringBuilder sbActualParamXML = null;
            XPathNavigator nav_MessageIn = null;
            XPathNavigator nav_MessageOut = null;
            XPathNavigator navActMessageIn = null;
            XPathNavigator navActMessageOut = null;
            ALError objALError = null;
            // Both flags hold ValidateParameters results, where true means the parameter counts
            // agree; they start true so a skipped check counts as passing.
            bool boolMessageInvalidity = true;
            bool boolMessageOutInvalidity = true;

            sbActualParamXML = new StringBuilder(750);
            navActMessageIn = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/MESSAGEIN");
            navActMessageOut = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/MESSAGEOUT");
            sbActualParamXML.Append(@"<WEBMETHODACTUALPARAMETERS>");

            // With no runtime activity node, or one without children, both definition messages are
            // copied unchanged.
            if (nav_WebServiceActvity != null && nav_WebServiceActvity.HasChildren)
            {
                nav_MessageIn = nav_WebServiceActvity.SelectSingleNode("MESSAGEIN");
                nav_MessageOut = nav_WebServiceActvity.SelectSingleNode("MESSAGEOUT");

                // All four tests must pass before counts are compared. For example, a runtime
                // MESSAGEIN with 3 ACTUALPARAMETER entries against a definition with 3 is
                // appended; against a definition with 2 it fails.
                if (nav_MessageIn != null && nav_MessageIn.HasChildren && navActMessageIn != null && navActMessageIn.HasChildren)
                {
                    boolMessageInvalidity = ValidateParameters(nav_MessageIn, navActMessageIn);

                    if (boolMessageInvalidity)
                    {
                        sbActualParamXML.Append(nav_MessageIn.OuterXml);
                    }
                    else
                    {
                        objALError = new ALError(ErrorCodes.ObjectNotFound, "Actual Parameter details for IN parameters from InputXML are not valid.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
                        str_Error = objALError.Serialize();
                        xml_WebMethodActualParam = null;
                        return str_Error;
                    }
                }
                else
                {
                    // A runtime MESSAGEIN that exists but has no children fails both this test and
                    // the next one, so no MESSAGEIN is written at all.
                    if (navActMessageIn != null && navActMessageIn.HasChildren && nav_MessageIn == null)
                    {
                        sbActualParamXML.Append(navActMessageIn.OuterXml);
                    }

                    // A runtime message for which the definition has no MESSAGEIN is rejected,
                    // with the runtime activity XML attached as detail.
                    if (nav_MessageIn != null && navActMessageIn == null)
                    {
                        objALError = new ALError(ErrorCodes.ObjectNotFound, "Activity details from InputXML are not valid.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
                        str_Error = objALError.Serialize();
                        xml_WebMethodActualParam = null;
                        return str_Error;
                    }
                }

                // Same rules as the MESSAGEIN block above, applied to MESSAGEOUT.
                if (nav_MessageOut != null && nav_MessageOut.HasChildren && navActMessageOut != null && navActMessageOut.HasChildren)
                {
                    boolMessageOutInvalidity = ValidateParameters(nav_MessageOut, navActMessageOut);

                    if (boolMessageOutInvalidity)
                    {
                        sbActualParamXML.Append(nav_MessageOut.OuterXml);
                    }
                    else
                    {
                        objALError = new ALError(ErrorCodes.ObjectNotFound, "Actual Parameter details for OUT parameters from InputXML are not valid.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
                        str_Error = objALError.Serialize();
                        xml_WebMethodActualParam = null;
                        return str_Error;
                    }
                }
                else
                {
                    if (navActMessageOut != null && navActMessageOut.HasChildren && nav_MessageOut == null)
                    {
                        sbActualParamXML.Append(navActMessageOut.OuterXml);
                    }

                    if (nav_MessageOut != null && navActMessageOut == null)
                    {
                        objALError = new ALError(ErrorCodes.ObjectNotFound, "Activity details from InputXML are not valid.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
                        str_Error = objALError.Serialize();
                        xml_WebMethodActualParam = null;
                        return str_Error;
                    }
                }
            }
            else
            {
                // Without runtime input, each definition message that has children is copied as it
                // stands.
                if (navActMessageIn != null && navActMessageIn.HasChildren)
                {
                    sbActualParamXML.Append(navActMessageIn.OuterXml);
                }

                if (navActMessageOut != null && navActMessageOut.HasChildren)
                {
                    sbActualParamXML.Append(navActMessageOut.OuterXml);
                }
            }

            // If nothing was appended, the result is just an empty WEBMETHODACTUALPARAMETERS
            // element.
            sbActualParamXML.Append(@"</WEBMETHODACTUALPARAMETERS>");
            xml_WebMethodActualParam = sbActualParamXML.ToString();

            return str_Error;
        }

        /// <summary>
        /// Returns true when the input message and the definition message hold the same number of
        /// ACTUALPARAMETERS/ACTUALPARAMETER entries, for example 2 and 2. The result depends on
        /// these counts alone, not on the content of each parameter.
        /// </summary>
        private bool ValidateParameters(XPathNavigator nav_InputMessage, XPathNavigator nav_DefMessage)
        {
            XPathNodeIterator nodeActivityActParam;
            XPathNodeIterator nodeVariableActParam;

            nodeActivityActParam = nav_DefMessage.Select("ACTUALPARAMETERS/ACTUALPARAMETER");
            nodeVariableActParam = nav_InputMessage.Select("ACTUALPARAMETERS/ACTUALPARAMETER");

            if (nodeActivityActParam.Count == nodeVariableActParam.Count)
            {
                return true;
            }
            return false;
        }

        #endregion Prepare ActualParametersXML

        #region Invoke WebService Activity

        /// <summary>
        /// Entry point for a web-service activity. It reads ACTIVITYID, loads the activity details,
        /// and maps INPUTPARAMETERS into an entity-facet list that GetDataFieldValues fills from
        /// process data. It then picks the path by the registered protocol. For SOAP, the operation
        /// XML and the header XML must both succeed before PrepareSOAPXMLandInvokeWebService runs,
        /// and that method's result becomes this method's return value. Every earlier failure is
        /// wrapped with its own WEBSERVICE_ERROR_* code.
        /// </summary>
        private string invoke_WebServiceActivity(System.Xml.XPath.XPathNavigator ActivityNavigator)
        {
            string XML_ActivityID = null;
            string XML_OPResponseXML = null;
            string XML_WebMethodActivityInfo = null;
            string XML_SOAPOperationXML = null;
            string XML_SOAPHeaderXML = null;
            string strError = null;
            XPathDocument xDoc = null;
            XPathNavigator nav_WebMethodActivity = null;
            XPathNavigator navPath = null;
            List<EntityFacetCollection> lstEFObj = null;
            ALSOAPClass objALSOAP = null;

            // This instance uses the parameterless constructor and is used here only to build
            // invocation error XML.
            objALSOAP = new ALSOAPClass();

            // The activity node must contain ACTIVITYID; without it, reading Value on the null
            // result throws a NullReferenceException.
            XML_ActivityID = ActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
            strError = this.GetWebServiceActivityDetails(XML_ActivityID, out XML_WebMethodActivityInfo);

            // An empty details string with no error text also goes to the else branch and is
            // reported as a failure to get activity details.
            if (string.IsNullOrEmpty(strError) && !string.IsNullOrEmpty(XML_WebMethodActivityInfo))
            {
                xDoc = new XPathDocument(new StringReader(XML_WebMethodActivityInfo));
                nav_WebMethodActivity = xDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                // The list comes back through an out parameter and is later handed to
                // PrepareSOAPOperationXML, so its filled values feed the request.
                MapActualParamToRDF(nav_WebMethodActivity, "INPUTPARAMETERS", out lstEFObj);

                // Data fields are fetched only when at least one input facet was mapped.
                if (lstEFObj.Count > 0)
                {
                    strError = GetDataFieldValues(ref lstEFObj);

                    // Any non-null result, including an empty string, is treated as a failure
                    // here.
                    if (strError != null)
                    {
                        strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_GETTINGDATAFIELDS", "Error while retrieving Data Fields for Activity: " + XML_ActivityID, "invoke_WebServiceActivity()", strError, null);
                        return strError;
                    }
                }

                // The protocol comes from the registered WSDL section of the activity details.
                // Both comparisons below use ToUpper, so "soap" and "SOAP" take the same path.
                navPath = nav_WebMethodActivity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/WEBSERVICEPROTOCOL");

                if (navPath != null && !string.IsNullOrEmpty(navPath.Value))
                {
                    if (navPath.Value.ToUpper() == "SOAP")
                    {
                        // The operation XML is built from the activity and the facet list filled
                        // above; a failure stops the call before any header or envelope work.
                        strError = this.PrepareSOAPOperationXML(nav_WebMethodActivity, lstEFObj, out XML_SOAPOperationXML);

                        if (!string.IsNullOrEmpty(strError))
                        {
                            strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PREPARINGSOAPXML", "Error while preparing SOAP Operation XML for Activity: " + XML_ActivityID, "invoke_WebServiceActivity()", strError, null);
                            return strError;
                        }

                        // The header XML is built only after the operation XML succeeds, and the
                        // two are then combined into one envelope.
                        strError = this.PrepareSOAPHeaderXML(nav_WebMethodActivity, out XML_SOAPHeaderXML);

                        if (!string.IsNullOrEmpty(strError))
                        {
                            strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PREPARINGSOAPHEADERXML", "Error while preparing SOAP Header XML for Activity: " + XML_ActivityID, "invoke_WebServiceActivity()", strError, null);
                            return strError;
                        }

                        strError = this.PrepareSOAPXMLandInvokeWebService(nav_WebMethodActivity, XML_SOAPOperationXML, XML_SOAPHeaderXML, out XML_OPResponseXML);
                    }
                    else if (navPath.Value.ToUpper() == "REST")
                    {
                    }
                }
                else
                {
                    // A missing or empty protocol is an error; the whole activity XML is attached
                    // as detail.
                    strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PROTOCOLNOTPROVIDED", "Protocol for invoking Web Serivice not provided.", "invoke_WebServiceActivity()", nav_WebMethodActivity.OuterXml, null);
                    return strError;
                }
            }
            else
            {
                strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_GETTINGACTIVITYDETAILS", "Error While getting Web Service Activity Details for Activity: " + XML_ActivityID, "invoke_WebServiceActivity()", strError, null);
                return strError;
            }

            return strError;
        }

        /// <summary>
        /// Reads the port name, service path, SOAP action and timeout from WEBSERVICEINFO; any
        /// missing value stays null, or 0 for the timeout. Credentials are fetched only when
        /// CREDENTIALSINSOAPHEADER is "0". The method wraps the operation and header XML into an
        /// envelope, invokes the service, and maps a non-empty response back into process data. On
        /// success it returns null or empty and XML_ResponseXML holds the raw response.
        /// </summary>
        private string PrepareSOAPXMLandInvokeWebService(XPathNavigator nav_Activity, string XML_SOAPOperationXML, string XML_SOAPHeaderXML, out string XML_ResponseXML)
        {
            string strError = null;
            string XML_PortName = null;
            string XML_ServiceDocumentPath = null;
            string XML_SOAPAction = null;
            string XML_SOAPRequestXML = null;
            string XML_UserName = null;
            string XML_Password = null;
            bool bool_Base64Encoding = false;
            int XML_OperationTimeout = 0;
            XPathNavigator navPath = null;
            XPathNavigator navTimeOut = null;
            XPathNavigator navValidateIDTag = null;
            XPathNavigator navEncodingMethod = null;
            ALSOAPClass objALSOAP = null;

            // Assigning the out value first means every return path below has it set.
            XML_ResponseXML = null;

            // Unlike the instance in invoke_WebServiceActivity, this one carries session, user,
            // tenant and language, because it performs the actual call.
            objALSOAP = new ALSOAPClass(SessionID.ToString(), this.UserID.ToString(), this.TenantName, this.CurrentLanguage, "ProcessManager");

            /// Get Port Name
            navPath = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/PORTNAME");

            // Each of these lookups needs both a node and a non-empty value; otherwise the
            // variable stays null.
            if (navPath != null && !string.IsNullOrEmpty(navPath.Value))
            {
                XML_PortName = navPath.Value;
            }

            /// Check whether WebService relative path is present in XML.
            navPath = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/PATH");

            if (navPath != null && !string.IsNullOrEmpty(navPath.Value))
            {
                XML_ServiceDocumentPath = navPath.Value;
            }

            /// Get SOAP Action
            navPath = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/SOAPACTION");

            if (navPath != null && !string.IsNullOrEmpty(navPath.Value))
            {
                XML_SOAPAction = navPath.Value;
            }

            /// Get Operation Timeout
            navTimeOut = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONTIMEOUT");

            // Convert.ToInt32 throws a FormatException for non-numeric text and an
            // OverflowException outside the int range; for example, "30000" becomes 30000.
            if (navTimeOut != null && !string.IsNullOrEmpty(navTimeOut.Value))
            {
                XML_OperationTimeout = System.Convert.ToInt32(navTimeOut.Value);
            }

            /// Get Credentials In SOAP Header flag
            navPath = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/CREDENTIALSINSOAPHEADER");

            // Only the exact value "0" triggers the credential lookup. A missing flag or any other
            // value leaves the user name and password null and Base64 off.
            if (navPath != null && !string.IsNullOrEmpty(navPath.Value) && navPath.Value.Equals("0"))
            {
                strError = GetUserNamePassword(nav_Activity, out XML_UserName, out XML_Password);

                if (!string.IsNullOrEmpty(strError))
                {
                    strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_GETTINGUSERANDPASSWORD", "Error while getting UserName and Password.", "PrepareSOAPXMLandInvokeWebService()", strError, null);
                    XML_ResponseXML = null;
                    return strError;
                }

                // Base64 encoding is considered only when at least one of the user name and
                // password is non-empty.
                if (!string.IsNullOrEmpty(XML_UserName) || !string.IsNullOrEmpty(XML_Password))
                {
                    /// Check CredentialsEncoding
                    navEncodingMethod = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/CREDENTIALSENCODINGMETHOD");

                    // The encoding method is matched case-insensitively, so "base64" also switches
                    // Base64 on.
                    if (navEncodingMethod != null && !string.IsNullOrEmpty(navEncodingMethod.Value) && navEncodingMethod.Value.ToUpper() == "BASE64")
                    {
                        bool_Base64Encoding = true;
                    }
                }
            }

            /// Prepare SOAP Envelope
            strError = objALSOAP.PrepareSOAPXML(XML_PortName, XML_SOAPOperationXML, XML_SOAPHeaderXML, ref XML_SOAPRequestXML);

            // The envelope combines the port name, operation XML and header XML; a failure here is
            // wrapped before returning.
            if (!string.IsNullOrEmpty(strError))
            {
                strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PREPARINGSOAPXML", "Error while preparing SOAP XML.", "PrepareSOAPXMLandInvokeWebService()", strError, null);
                XML_ResponseXML = null;
                return strError;
            }

            /// Invoke WebService
            strError = objALSOAP.InvokeWebService(XML_ServiceDocumentPath, XML_SOAPAction, null, XML_OperationTimeout, XML_UserName, XML_Password, bool_Base64Encoding, XML_SOAPRequestXML, ref XML_ResponseXML);

            // Errors from the invocation are returned as they are, without the extra wrapping used
            // for the other steps.
            if (!string.IsNullOrEmpty(strError))
            {
                XML_ResponseXML = null;
                return strError;
            }

            // An empty response skips mapping, and the null or empty result of the call is
            // returned.
            if (!string.IsNullOrEmpty(XML_ResponseXML))
            {
                // Response values are written to process data fields here; a mapping failure
                // clears the response and returns a wrapped error.
                strError = MapResponseToRDF(nav_Activity, XML_ResponseXML);

                if (!string.IsNullOrEmpty(strError))
                {
                    strError = objALSOAP.PrepareInvocationErrorXML("WEBSERVICE_ERROR_UPDATINGRDF", "Error while updating RDF.", "PrepareSOAPXMLandInvokeWebService()", strError, null);
                    XML_ResponseXML = null;
                    return strError;
                }
            }
            return strError;
        }

        /// <summary>
        /// Turns error XML of any shape into one flat ERROR element. It looks anywhere in the input
        /// for the first ERRORCODE, ERRORMESSAGE or MESSAGE, ERRORTYPE, STACKTRACE, SOAPEXCEPTION
        /// and FUNCTIONNAME, and fills fixed defaults where the code, message or type is missing.
        /// Null or empty input gives null. Input that is not well-formed makes XPathDocument throw
        /// an XmlException.
        /// </summary>
        private string PrepareWebServiceInvocationError(string ErrorXMLString)
        {
            XPathDocument xDocInvocationErrorXML = null;
            XPathNavigator NavErrorCode = null;
            XPathNavigator NavErrorMessage = null;
            XPathNavigator NavErrorType = null;
            XPathNavigator NavMethodName = null;
            XPathNavigator NavStackTrace = null;
            XPathNavigator NavSOAPExceptionFaultCode = null;
            StringBuilder Result = null;

            // The builder stays empty for empty input, which is what makes the method return null
            // at the end.
            Result = new StringBuilder(100);

            if (!string.IsNullOrEmpty(ErrorXMLString))
            {
                Result.Append("<ERROR>");
                xDocInvocationErrorXML = new XPathDocument(new StringReader(ErrorXMLString));

                NavErrorCode = xDocInvocationErrorXML.CreateNavigator().SelectSingleNode("descendant::ERRORCODE");

                if (NavErrorCode != null)
                {
                    // An XPath node's Value joins all of its descendant text, so
                    // <ERRORCODE>E1<SUBCODE>S2</SUBCODE></ERRORCODE> produces ERRORCODE "E1S2" and
                    // ERRORSUBCODE "S2".
                    Result.Append("<ERRORCODE>" + NavErrorCode.Value + "</ERRORCODE>");
                    if(NavErrorCode.SelectSingleNode("SUBCODE") != null)
                    {
                        Result.Append("<ERRORSUBCODE>" + NavErrorCode.SelectSingleNode("SUBCODE").Value + "</ERRORSUBCODE>");
                    }
                }
                else
                {
                    Result.Append("<ERRORCODE>WEBSERVICE_ERROR_PREPARESOAPXMLANDCALLWEBSERVICE</ERRORCODE>");
                }

                NavErrorMessage = xDocInvocationErrorXML.CreateNavigator().SelectSingleNode("descendant::ERRORMESSAGE");

                // MESSAGE is used only when no ERRORMESSAGE exists anywhere in the input.
                if (NavErrorMessage == null)
                {
                    NavErrorMessage = xDocInvocationErrorXML.CreateNavigator().SelectSingleNode("descendant::MESSAGE");
                }

                if (NavErrorMessage != null)
                {
                    // Only the message and the stack trace go through TrimAndReplaceSpecialChars;
                    // the code, type and method name are inserted as they are.
                    Result.Append("<ERRORMESSAGE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(NavErrorMessage.Value) + "</ERRORMESSAGE>");
                }
                else
                {
                    Result.Append("<ERRORMESSAGE>Error While preparing SOAP XML and invoking Web Service.</ERRORMESSAGE>");
                }

                NavErrorType = xDocInvocationErrorXML.CreateNavigator().SelectSingleNode("descendant::ERRORTYPE");

                if (NavErrorType != null)
                {
                    Result.Append("<ERRORTYPE>" + NavErrorType.Value + "</ERRORTYPE>");
                    // A stack trace is copied only when the error type is EXCEPTION in any letter
                    // case.
                    if (!string.IsNullOrEmpty(NavErrorType.Value) && NavErrorType.Value.ToUpper() == "EXCEPTION")
                    {
                        NavStackTrace = xDocInvocationErrorXML.CreateNavigator().SelectSingleNode("descendant::STACKTRACE");

                        if (NavStackTrace != null)
                        {
                            Result.Append("<STACKTRACE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(NavStackTrace.Value) + "</STACKTRACE>");
                        }
                    }
                }
                else
                {
                    Result.Append("<ERRORTYPE>ERROR</ERRORTYPE>");
                }

                NavSOAPExceptionFaultCode = xDocInvocationErrorXML.CreateNavigator().SelectSingleNode("descendant::SOAPEXCEPTION");

                if(NavSOAPExceptionFaultCode != null)
                {
                    // The inner XML of SOAPEXCEPTION is appended unchanged, so its child elements
                    // become direct children of ERROR.
                    Result.Append(NavSOAPExceptionFaultCode.InnerXml);
                }

                NavMethodName = xDocInvocationErrorXML.CreateNavigator().SelectSingleNode("descendant::FUNCTIONNAME");

                if (NavMethodName != null)
                {
                    Result.Append("<METHODNAME>" + NavMethodName.Value + "</METHODNAME>");
                }

                // The timestamp uses the local clock, with the date from Today and the time from
                // Now read separately; the parts are not zero-padded, so hour 5 is written as 5.
                // The full input XML is embedded in ERRORXML.
                Result.Append(@"<ERRORDATETIME>
                                            <DAY>" + DateTime.Today.Day.ToString() + "</DAY>" + @"
                                            <MONTH>" + DateTime.Today.Month.ToString() + "</MONTH>" + @"
                                            <YEAR>" + DateTime.Today.Year.ToString() + "</YEAR>" + @"
                                            <HOUR>" + DateTime.Now.Hour.ToString() + "</HOUR>" + @"
                                            <MINUTE>" + DateTime.Now.Minute.ToString() + "</MINUTE>" + @"
                                            <SECOND>" + DateTime.Now.Second.ToString() + "</SECOND>" + @"
                                        </ERRORDATETIME>
                                        <ERRORXML>" + xDocInvocationErrorXML.CreateNavigator().OuterXml + @"</ERRORXML>
                                    </ERROR>");
            }

            if (Result.Length > 0)
            {
                return Result.ToString();
            }

            return null;
        }

        /// <summary>
        /// Maps a SOAP response back into process data. It builds facets for OUTPUTPARAMETERS,
        /// fills their values from the response through GetResponseValuesInEFList, and then saves
        /// them with UpdateProcessDataFields under the status "COMPLETED". Each failure is wrapped
        /// in an ALEngineError collection with a MOREINFO note.
        /// </summary>
        private string MapResponseToRDF(XPathNavigator nav_Activity, string XML_ResponseXML)
        {
            string strError = null;
            List<EntityFacetCollection> lstEFObj = null;
            ALEngineError objALEngineError = null;
            StringDictionary sdInfo = null;

            MapActualParamToRDF(nav_Activity, "OUTPUTPARAMETERS", out lstEFObj);

            strError = GetResponseValuesInEFList(nav_Activity, XML_ResponseXML, ref lstEFObj);

            if (!string.IsNullOrEmpty(strError))
            {
                sdInfo = new StringDictionary();
                sdInfo.Add("MOREINFO", "Error while getting response values.");

                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("ACTIVITY_GETRESPONSEVALUESINEFLIST_FAILED", this.GetType().ToString(), "MapResponseToRDF()", null, sdInfo, null, strError);
                strError = objALEngineError.ErrorCollectionXML;

                return strError;
            }

            // With no output facets mapped, nothing is saved and the result stays null or empty.
            if (lstEFObj.Count > 0)
            {
                strError = UpdateProcessDataFields("COMPLETED", lstEFObj);

                if (!string.IsNullOrEmpty(strError))
                {
                    sdInfo = new StringDictionary();
                    sdInfo.Add("MOREINFO", "Error while updating response values.");

                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError("ACTIVITY_UPDATEPROCESSDATAFIELDS_FAILED", this.GetType().ToString(), "MapResponseToRDF()", null, sdInfo, null, strError);
                    strError = objALEngineError.ErrorCollectionXML;

                    return strError;
                }
            }

            return strError;
        }

        /// <summary>
        /// For each ParameterMap, it finds the MESSAGEOUT actual parameter with the same ID, either
        /// at top level or as a MEMBER of one. From that it takes the sequence number, or the
        /// parent and sub sequence numbers. Matching definition elements under OUTPUTPARAMETERS
        /// have a SequenceNumber attribute, and their element names form a descendant XPath into
        /// the response. A converted, non-empty value is written to ParameterValue; otherwise the
        /// existing value stays. If the definitions or the MESSAGEOUT parameters are missing, the
        /// list is left unchanged.
        /// </summary>
        private string GetResponseValuesInEFList(XPathNavigator nav_Activity, string XML_ResponseXML, ref List<EntityFacetCollection> lstEFObj)
        {
            string strError = null;
            XPathDocument xDoc = null;
            XPathNavigator nav_MainNavigator = null;
            XPathNavigator nav_Parm = null;
            string XMLSeqNumber = null;
            string XMLSubSeqNumber = null;
            string XML_ParameterValue = null;
            string XPathStr1 = null;
            string XPathStr2 = null;
            string XPathString = null;
            StringBuilder sb = null;
            XmlDocument xmlResponseDoc = null;
            XmlDocument xmlActualParameterdDoc = null;
            XmlNode node_OutPutParamDef = null;
            XmlNode node_ResponseNodeRelatedToDef = null;
            XmlNode node_Parameter = null;
            XmlNode node_ActualParameterdDoc = null;
            XmlNode node_MemberNode = null;
            XmlNode node_MemberParentNode = null;
            XPathNavigator nav_ActParm = null;
            XPathNavigator nav_OperationParam = null;

            // One builder is reused for every XPath string and is cleared before each use.
            sb = new StringBuilder(50);

            // Load the operation parameter definitions to locate the output parameters
            nav_OperationParam = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONPARAMETERS");

            if (nav_OperationParam != null && nav_OperationParam.HasChildren)
            {
                xmlResponseDoc = new XmlDocument();
                // LoadXml needs a single root element, so OPERATIONPARAMETERS must hold exactly
                // one element child; otherwise an XmlException is thrown.
                xmlResponseDoc.LoadXml(nav_OperationParam.InnerXml);
                node_OutPutParamDef = xmlResponseDoc.SelectSingleNode("child::node()/OUTPUTPARAMETERS");

                nav_ActParm = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEOUT/ACTUALPARAMETERS");

                if (nav_ActParm != null)
                {
                    // A DOCTYPE in the response is skipped rather than processed, and no external
                    // resources are resolved while parsing it.
                    xDoc = new XPathDocument(XmlReader.Create(new StringReader(XML_ResponseXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    nav_MainNavigator = xDoc.CreateNavigator();

                    // Parse through all the facets 
                    xmlActualParameterdDoc = new XmlDocument();
                    // The actual parameters are copied into a separate XmlDocument so matched
                    // nodes can be removed without touching the activity navigator.
                    xmlActualParameterdDoc.LoadXml(nav_ActParm.OuterXml);
                    node_ActualParameterdDoc = xmlActualParameterdDoc.SelectSingleNode("ACTUALPARAMETERS");

                    foreach (EntityFacetCollection eachEFObj in lstEFObj)
                    {
                        foreach (ParameterMap propertyParameter in eachEFObj.ParameterMapList)
                        {
                            // Get the SequenceNumber for properties belonging to top level entity directly
                            node_Parameter = node_ActualParameterdDoc.SelectSingleNode("ACTUALPARAMETER[ACTUALPARAMETERID='" + propertyParameter.ActualParameterID + "']");

                            // A top-level match has no sub sequence, so any value left over from
                            // an earlier iteration is cleared.
                            if (node_Parameter != null)
                            {
                                XMLSeqNumber = node_Parameter.SelectSingleNode("SEQUENCENUMBER").InnerText;
                                XMLSubSeqNumber = null;

                                // Removing the matched node means later maps with the same ID find
                                // the next matching node, or none.
                                node_ActualParameterdDoc.RemoveChild(node_Parameter);
                            }
                            else
                            {
                                // Get the SequenceNumber and SubSequenceNumber for properties belonging to related entity
                                node_MemberNode = node_ActualParameterdDoc.SelectSingleNode("ACTUALPARAMETER/MEMBERS/MEMBER[ACTUALPARAMETERID='" + propertyParameter.ActualParameterID + "']");

                                // A map whose ID is found neither at top level nor as a member is
                                // skipped and keeps its current value.
                                if (node_MemberNode == null)
                                {
                                    continue;
                                }

                                if (node_MemberNode != null)
                                {
                                    XMLSubSeqNumber = node_MemberNode.SelectSingleNode("SEQUENCENUMBER").InnerText;

                                    // The MEMBER is removed from its MEMBERS parent. The parent of
                                    // MEMBERS is the owning ACTUALPARAMETER, which supplies the
                                    // top-level sequence number.
                                    node_MemberParentNode = node_MemberNode.ParentNode;
                                    node_MemberParentNode.RemoveChild(node_MemberNode);

                                    node_Parameter = node_MemberParentNode.ParentNode;

                                    XMLSeqNumber = node_Parameter.SelectSingleNode("SEQUENCENUMBER").InnerText;
                                }
                            }

                            // Prepare the Xpathstrings for Member as well as Single
                            node_ResponseNodeRelatedToDef = node_OutPutParamDef.SelectSingleNode("child::node()" + "[@SequenceNumber = " + XMLSeqNumber + "]");

                            // The sequence number is inserted without quotes, so the comparison is
                            // numeric; for example, 2 matches SequenceNumber="2" and also "02".
                            if (node_ResponseNodeRelatedToDef != null)
                            {
                                if (!string.IsNullOrEmpty(XMLSubSeqNumber))
                                {
                                    // For a member, the nested definition element with the sub
                                    // sequence number names the child to look for inside the
                                    // parent element.
                                    node_Parameter = node_ResponseNodeRelatedToDef.SelectSingleNode("child::node()" + "[@SequenceNumber = " + XMLSubSeqNumber + "]");

                                    if (node_Parameter != null)
                                    {
                                        XPathStr1 = node_ResponseNodeRelatedToDef.Name;
                                        XPathStr2 = node_Parameter.Name;

                                        sb.Remove(0, sb.Length);
                                        // For example, definition names Order and Total give
                                        // "descendant::Order/Total", which selects the first such
                                        // node in document order anywhere in the response.
                                        sb.Append("descendant::" + XPathStr1 + @"/" + XPathStr2);
                                        XPathString = sb.ToString();

                                        nav_Parm = nav_MainNavigator.SelectSingleNode(XPathString);

                                        // Value is the joined text of the node, so an element that
                                        // only holds empty children counts as empty and is not
                                        // written.
                                        if (nav_Parm != null && !string.IsNullOrEmpty(nav_Parm.Value))
                                        {
                                            GetResponseParameterValue(nav_Parm.Value, propertyParameter.DataType, out XML_ParameterValue);

                                            if (!string.IsNullOrEmpty(XML_ParameterValue))
                                            {
                                                propertyParameter.ParameterValue = XML_ParameterValue;
                                            }
                                        }

                                        // Clearing the sub sequence here keeps a stale value from
                                        // turning a later top-level match into a member lookup.
                                        XMLSubSeqNumber = null;
                                    }
                                }
                                else
                                {
                                    // A top-level parameter is looked up by its own definition
                                    // element name anywhere in the response.
                                    XPathStr1 = node_ResponseNodeRelatedToDef.Name;

                                    sb.Remove(0, sb.Length);
                                    sb.Append("descendant::" + XPathStr1);
                                    XPathString = sb.ToString();

                                    nav_Parm = nav_MainNavigator.SelectSingleNode(XPathString);

                                    if (nav_Parm != null && !string.IsNullOrEmpty(nav_Parm.Value))
                                    {
                                        GetResponseParameterValue(nav_Parm.Value, propertyParameter.DataType, out XML_ParameterValue);

                                        if (!string.IsNullOrEmpty(XML_ParameterValue))
                                        {
                                            propertyParameter.ParameterValue = XML_ParameterValue;
                                        }    
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return strError;
        }

        /// <summary>
        /// Converts a response string into the stored form for its data type, which is matched
        /// case-insensitively; a null data type makes ToUpper throw. String, text and xml have
        /// &amp;lt; and &amp;gt; decoded. Integer and float pass through unchanged. Boolean maps
        /// exactly "true" to "1" and "false" to "0", while "True" or "1" give null. Date and
        /// datetime become a DAY/MONTH/YEAR/HOUR/MINUTE/SECOND fragment. Any other type gives null.
        /// </summary>
        private void GetResponseParameterValue(string str_ResponseParameterValue, string str_PrameterDataType, out string str_ParameterReturnValue)
        {
            StringBuilder sbDate = null;
            string[] arrTmp = null;
            string[] arrDate = null;
            string[] arrTime = null;

            // Starting with null means any case that sets nothing returns null.
            str_ParameterReturnValue = null;
            
            switch (str_PrameterDataType.ToUpper())
            {
                case "STRING":
                case "TEXT":
                case "XML":
                    // The check is case-sensitive and triggers decoding only when an escaped angle
                    // bracket is present.
                    if (str_ResponseParameterValue.Contains("&lt;") || str_ResponseParameterValue.Contains("&gt;"))
                    {
                        DecodeLessThanGraterThan(ref str_ResponseParameterValue);
                        str_ParameterReturnValue = str_ResponseParameterValue;
                    }
                    else
                    {
                        str_ParameterReturnValue = str_ResponseParameterValue;
                    }

                    break;

                case "INTEGER":
                case "FLOAT":
                    str_ParameterReturnValue = str_ResponseParameterValue;
                    break;

                case "BOOLEAN":
                    // The comparison is exact, so any other spelling leaves the result null.
                    if (str_ResponseParameterValue.Equals("true"))
                    {
                        str_ParameterReturnValue = "1";
                    }
                    else if (str_ResponseParameterValue.Equals("false"))
                    {
                        str_ParameterReturnValue = "0";
                    }
                    break;

                case "DATE":
                case "DATETIME":
                    sbDate = new StringBuilder(100);

                    // A value of the form YYYY-MM-DDThh:mm:ss is split at T: dash-separated parts
                    // give year, month and day in that order, and colon-separated parts give hour,
                    // minute and second.
                    if (str_ResponseParameterValue.Contains("T"))
                    {
                        arrTmp = str_ResponseParameterValue.Split('T');

                        arrDate = arrTmp[0].Split('-');

                        arrTime = arrTmp[1].Split(':');

                        if (arrDate.Length > 0)
                        {
                            sbDate.Append(@"<DAY>" + arrDate[2] + @"</DAY><MONTH>" + arrDate[1] + @"</MONTH><YEAR>" + arrDate[0] + @"</YEAR>");
                        }

                        if (arrTime.Length > 0)
                        {
                            sbDate.Append(@"<HOUR>" + arrTime[0] + @"</HOUR><MINUTE>" + arrTime[1] + @"</MINUTE><SECOND>" + arrTime[2] + @"</SECOND>");
                        }
                    }
                    else if (str_ResponseParameterValue.Contains("-") && !str_ResponseParameterValue.Contains(":"))
                    {
                        // A dash-separated date with no colon gets its day, month and year, and
                        // the time is set to 00:00:00.
                        arrDate = str_ResponseParameterValue.Split('-');

                        if (arrDate.Length > 0)
                        {
                            sbDate.Append(@"<DAY>" + arrDate[2] + @"</DAY><MONTH>" + arrDate[1] + @"</MONTH><YEAR>" + arrDate[0] + @"</YEAR>");
                        }

                        sbDate.Append(@"<HOUR>00</HOUR><MINUTE>00</MINUTE><SECOND>00</SECOND>");
                    }
                    else
                    {
                        // Any other form is read as compact YYYYMMDD only when it is exactly 8
                        // characters long; other lengths produce just the zero time part.
                        if (str_ResponseParameterValue.Length == 8)
                        {
                            sbDate.Append(@"<DAY>" + str_ResponseParameterValue.Substring(6, 2) + @"</DAY><MONTH>" + str_ResponseParameterValue.Substring(4, 2) + @"</MONTH><YEAR>" + str_ResponseParameterValue.Substring(0, 4) + @"</YEAR>");
                        }
                        sbDate.Append(@"<HOUR>00</HOUR><MINUTE>00</MINUTE><SECOND>00</SECOND>");
                    }

                    if (sbDate.Length > 0)
                    {
                        str_ParameterReturnValue = sbDate.ToString();
                    }
                    break;

                // Unlisted data types fall through, leaving the result null.
                default:
                break;
            }
        }

        #endregion Invoke WebService Activity

        #endregion WebService Activity
    }

}
