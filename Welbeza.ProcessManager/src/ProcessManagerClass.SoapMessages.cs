/*
 * Builds the SOAP header and operation body XML for a web-service activity from the activity's
 * definition XML, and maps its actual parameters to process data fields. MapActualParamToRDF walks
 * the MESSAGEIN or MESSAGEOUT actual parameters in sequence order and, through PutDataFieldInList,
 * groups ParameterMap entries into EntityFacetCollection objects built from each data field's
 * navigation path. PrepareSOAPOperationXML takes such a list, finds each mapped parameter's slot
 * in the OPERATIONPARAMETERS template by sequence numbers, writes values converted by
 * GetParameterValue and strips unfilled nodes and attributes. PrepareSOAPHeaderXML wraps
 * credentials from GetUserNamePassword, which may fall back to the logged-in user's record fetched
 * by GetLoggedInUserDetails. The string-returning methods return an error collection XML on
 * failure and otherwise null or empty, with their results in out parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.IO;
using System.Security;


namespace Welbeza.ProcessManager {

    /// <summary>
    /// This is the main class to handle all the basic requirements
    /// of workflowFacility for Execution and Parsing of ProcessDefinition and 
    /// ActivityDefinition, logging information in to DB.
    /// </summary>

    public partial class ProcessManagerClass : WelbezaBase {

        /// <summary>
        /// Resolves credentials from ACTIVITY_WSDL/REGISTEREDWSDL. Credentials are looked up only
        /// when ANONYMOUSACCESS is exactly "0"; a missing, empty or other value leaves both outs
        /// null and returns null. Explicit USERNAME and PASSWORD are used only when
        /// USELOGGEDINUSERDETAILS is "0" and USERNAME is non-empty; every other case sets the
        /// fallback flag, so LOGINNAME and PASSWORD are read from the logged-in user's record
        /// instead.
        /// </summary>
        private string GetUserNamePassword(XPathNavigator nav_Activity, out string str_UserName, out string str_Password) {
            string str_erXML = null;
            string str_UserContextXML = null;
            XPathDocument doc_UserCTX = null;
            XPathNavigator navUserCTX = null;
            XPathNavigator nav_UserName = null;
            XPathNavigator nav_Password = null;
            XPathNavigator nav_AnonymousAccess = null;
            XPathNavigator nav_UseLoggedInUserDetails = null;
            Services.Engines.ALEngineError objErrH = null;
            StringDictionary errContext = null;
            // Set by each branch that cannot supply an explicit user name and checked once after
            // the nested tests, so every fallback case shares one lookup path.
            bool bn_LoggedInUserFlag = false;

            // Outs are cleared first so callers see null on every path that does not assign them,
            // including anonymous access.
            str_Password = null;
            str_UserName = null;

            nav_AnonymousAccess = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/ANONYMOUSACCESS");
            if (nav_AnonymousAccess != null) {
                if (!string.IsNullOrEmpty(nav_AnonymousAccess.Value)) {
                    // Exact string comparison: values such as "1", "false" or " 0" do not count as
                    // "0", so no credentials are produced for them.
                    if (nav_AnonymousAccess.Value.Equals("0")) {
                        //Anonymous = False
                        nav_UseLoggedInUserDetails = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/USELOGGEDINUSERDETAILS");
                        if (nav_UseLoggedInUserDetails != null) {
                            if (!string.IsNullOrEmpty(nav_UseLoggedInUserDetails.Value)) {
                                if (nav_UseLoggedInUserDetails.Value.Equals("0")) {
                                    //UseLoggedInDetails = False
                                    nav_UserName = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/USERNAME");
                                    if (nav_UserName != null) {
                                        if (!string.IsNullOrEmpty(nav_UserName.Value)) {
                                            //get UserName
                                            str_UserName = nav_UserName.Value;
                                            //get Password
                                            nav_Password = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/PASSWORD");
                                            if (nav_Password != null) {
                                                if (!string.IsNullOrEmpty(nav_Password.Value)) {
                                                    // The stored password goes through ALCommon.Decrypt
                                                    // before use; a missing or empty PASSWORD node
                                                    // leaves str_Password null while the user name is
                                                    // still returned.
                                                    str_Password = ALCommon.Decrypt(nav_Password.Value);
                                                }
                                            }
                                        } else {
                                            //Get Logged In User Details as USERNAME is not present
                                            bn_LoggedInUserFlag = true;
                                        }
                                    } else {
                                        //Get Logged In User Details as USERNAME is not present
                                        bn_LoggedInUserFlag = true;
                                    }
                                } else {
                                    //Get Logged In User Details as USELOGGEDINUSERDETAILS is not 0 (False)
                                    bn_LoggedInUserFlag = true;
                                }
                            } else {
                                //Get Logged In User Details as USELOGGEDINUSERDETAILS is not present
                                bn_LoggedInUserFlag = true;
                            }
                        } else {
                            //Get Logged In User Details as USELOGGEDINUSERDETAILS is not present
                            bn_LoggedInUserFlag = true;
                        }

                        // Reached from any of the fallback branches; the explicit USERNAME path
                        // never enters it.
                        if (bn_LoggedInUserFlag) {
                            //Get the Logged In User Details
                            str_erXML = GetLoggedInUserDetails(out str_UserContextXML);

                            // A non-empty string from GetLoggedInUserDetails means failure; it is
                            // wrapped in a new error collection naming this method, so the caller
                            // receives the whole chain.
                            if (!string.IsNullOrEmpty(str_erXML)) {
                                errContext = new StringDictionary();
                                errContext.Add("MOREINFO", "Error while getting logged in user details.");
                                objErrH = new Services.Engines.ALEngineError();
                                objErrH.AppendError("ACTIVITY_GETLOGGEDINUSERDETAILS_FAILED", this.GetType().ToString(), "GetUserNamePassword()", null, errContext, null, str_erXML);
                                str_erXML = objErrH.ErrorCollectionXML;
                                return str_erXML;
                            } else {
                                //get the UserName and Password from UserContext collection
                                if (!string.IsNullOrEmpty(str_UserContextXML)) {
                                    doc_UserCTX = new XPathDocument(new StringReader(str_UserContextXML));
                                    navUserCTX = doc_UserCTX.CreateNavigator();

                                    // Only the first USER under USERCOLLECTION is read; a missing
                                    // LOGINNAME or PASSWORD element leaves the matching out null.
                                    nav_UserName = navUserCTX.SelectSingleNode("USERCOLLECTION/USER/LOGINNAME");
                                    if (nav_UserName != null) {
                                        str_UserName = nav_UserName.Value;
                                    }

                                    nav_Password = navUserCTX.SelectSingleNode("USERCOLLECTION/USER/PASSWORD");
                                    if (nav_Password != null) {
                                        // Unlike the explicit branch, this branch does not test
                                        // the value for emptiness before calling Decrypt.
                                        str_Password = ALCommon.Decrypt(nav_Password.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            return str_erXML;
        }

        /// <summary>
        /// Fetches the current user's record by calling Framework.OMInterface.GetHierarchialData
        /// with a SEARCH request for the USER entity. The request selects USERID, PASSWORD and
        /// LOGINNAME and filters on USERID equal to base.UserID. The result comes back through
        /// XML_UserXML. A non-null error from the call is wrapped and returned; otherwise the
        /// call's null result is returned.
        /// </summary>
        private string GetLoggedInUserDetails(out string XML_UserXML) {
            string str_erXML = null;
            StringBuilder strBld_InputXML = null;
            Framework.OMInterface omObj = null;
            Services.Engines.ALEngineError objErrH = null;
            StringDictionary errContext = null;

            XML_UserXML = null;

            // 200 is only an initial capacity; the builder grows as the request text is appended.
            strBld_InputXML = new StringBuilder(200);
            strBld_InputXML.Append(@"<SEARCH>
	                                            <TARGETOBJECT>USER</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
			                                            <EXPRESSION>
					                                            <FIELDNAME>USERID</FIELDNAME>
					                                            <ALIAS>USERID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>PASSWORD</FIELDNAME>
					                                            <ALIAS>PASSWORD</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>LOGINNAME</FIELDNAME>
					                                            <ALIAS>LOGINNAME</ALIAS>
				                                            </EXPRESSION>					                                            
			                                            </SELECTLIST>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>USERID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>");
            // The user id is inserted between the two literal parts as the filter value; it is the
            // only part of the request that varies between calls.
            strBld_InputXML.Append("<EXPRESSIONVALUE>" + base.UserID + "</EXPRESSIONVALUE>");
            strBld_InputXML.Append(@"<ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                 <FILTERID>1</FILTERID>
			                                                </FILTER>
		                                                </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");

            // The interface object is created with the base class's user, language and tenant, so
            // the search runs in that context.
            omObj = new Framework.OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
            str_erXML = omObj.GetHierarchialData(strBld_InputXML.ToString(), ref XML_UserXML);

            // Tests for null, not emptiness: an empty string from GetHierarchialData is returned
            // unchanged, and GetUserNamePassword treats it as success.
            if (str_erXML != null) {
                errContext = new StringDictionary();
                errContext.Add("INPUTXML", strBld_InputXML.ToString());
                errContext.Add("MOREINFO", "Error while getting the logged in user details.");
                objErrH = new Services.Engines.ALEngineError();
                objErrH.AppendError("ACTIVITY_GETLOGGEDINUSERDETAILS_FAILED", this.GetType().ToString(), "GetLoggedInUserDetails()", null, errContext, null, str_erXML);
                str_erXML = objErrH.ErrorCollectionXML;
                return str_erXML;
            } else {
                return str_erXML;
            }
        }

        /// <summary>
        /// Builds a header element named by HEADERPARAMETERS, with an optional default namespace
        /// from NAMESPACEURI and child elements named by USERNAMEPARAMNAME and PASSWORDPARAMNAME
        /// that hold escaped credentials. Example: header "AuthHeader", namespace "urn:x", names
        /// "User" and "Pwd", and credentials "a&amp;b" and "x" give &lt;AuthHeader
        /// xmlns='urn:x'&gt;&lt;User&gt;a&amp;amp;b&lt;/User&gt;&lt;Pwd&gt;x&lt;/Pwd&gt;&lt;/AuthHeader&gt;.
        /// Without HEADERPARAMETERS, no credentials are looked up and the out is null.
        /// </summary>
        private string PrepareSOAPHeaderXML(XPathNavigator nav_Activity, out string XML_SOAPHeaderXML) {
            string str_erXML = null;
            StringBuilder strBld_HeaderXML = null;
            string str_UserName = null;
            string str_Password = null;
            XPathNavigator nav_HeaderName = null;
            XPathNavigator nav_NameSpaceURI = null;
            XPathNavigator nav_UserNameParamName = null;
            XPathNavigator nav_PasswordParamName = null;
            Services.Engines.ALEngineError objErrH = null;
            StringDictionary errContext = null;

            // Its final length decides the out value: an empty builder means no header element was
            // started.
            strBld_HeaderXML = new StringBuilder(150);

            //get all header parameters
            nav_HeaderName = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/HEADERPARAMETERS");

            if (nav_HeaderName != null) {
                if (!string.IsNullOrEmpty(nav_HeaderName.Value)) {

                    // The element name is copied verbatim from the definition, and the closing tag
                    // appended later reuses the same value.
                    strBld_HeaderXML.Append("<" + nav_HeaderName.Value + " ");

                    nav_NameSpaceURI = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/NAMESPACEURI");
                    if (nav_NameSpaceURI != null && !string.IsNullOrEmpty(nav_NameSpaceURI.Value)) {
                        // With no NAMESPACEURI, the tag is written as "<Name >", which is still
                        // well-formed XML.
                        strBld_HeaderXML.Append("xmlns='" + nav_NameSpaceURI.Value + "'");
                    }
                    strBld_HeaderXML.Append(">");

                    //create UserName Password
                    str_erXML = GetUserNamePassword(nav_Activity, out str_UserName, out str_Password);

                    if (!string.IsNullOrEmpty(str_erXML)) {
                        errContext = new StringDictionary();
                        errContext.Add("MOREINFO", "Error while getting UserName and Password.");
                        objErrH = new Services.Engines.ALEngineError();
                        objErrH.AppendError("ACTIVITY_PREPARESOAPHEADERXML_FAILED", this.GetType().ToString(), "PrepareSOAPHeaderXML()", null, errContext, null, str_erXML);
                        str_erXML = objErrH.ErrorCollectionXML;
                        XML_SOAPHeaderXML = null;
                        return str_erXML;
                    }

                    nav_UserNameParamName = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/USERNAMEPARAMNAME");
                    if (nav_UserNameParamName != null) {
                        if (!string.IsNullOrEmpty(nav_UserNameParamName.Value)) {
                            // SecurityElement.Escape turns &, <, >, quotes and apostrophes into
                            // entities. A null user name (as under anonymous access) escapes to
                            // null, and concatenating null adds nothing, so an empty element
                            // results.
                            strBld_HeaderXML.Append("<" + nav_UserNameParamName.Value + ">" + SecurityElement.Escape(str_UserName) + "</" + nav_UserNameParamName.Value + ">");
                        }
                    }

                    // Each credential element is optional on its own: a missing parameter name
                    // drops only that element.
                    nav_PasswordParamName = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/PASSWORDPARAMNAME");
                    if (nav_PasswordParamName != null) {
                        if (!string.IsNullOrEmpty(nav_PasswordParamName.Value)) {
                            strBld_HeaderXML.Append("<" + nav_PasswordParamName.Value + ">" + SecurityElement.Escape(str_Password) + "</" + nav_PasswordParamName.Value + ">");
                        }
                    }

                    // Closes with the same name used in the opening tag, so the header stays
                    // balanced whichever credential elements were added.
                    strBld_HeaderXML.Append("</" + nav_HeaderName.Value + ">");
                }
            }
            // Covers both the no-header case and the normal case; the error path has already
            // returned with the out set to null.
            if (strBld_HeaderXML.Length > 0) {
                XML_SOAPHeaderXML = strBld_HeaderXML.ToString();
            } else {
                XML_SOAPHeaderXML = null;
            }
            return str_erXML;
        }

        /// <summary>
        /// Produces the operation body for the web method. The OPERATIONPARAMETERS template is
        /// copied into an XmlDocument. Each ParameterMap in lstEFObj is matched by
        /// ACTUALPARAMETERID to an ACTUALPARAMETER or MEMBER of MESSAGEIN. Their SEQUENCENUMBER
        /// values locate the template node with the same SequenceNumber attribute, which receives
        /// the converted value. Unfilled simple nodes are then dropped and complex ones are kept
        /// without attributes, all wrapped in an element named after the operation.
        /// </summary>
        private string PrepareSOAPOperationXML(XPathNavigator nav_Activity, List<EntityFacetCollection> lstEFObj, out string XML_SOAPOperationXML) {
            string str_erXML = null;
            string str_SequenceNumber = null;
            string str_MemberSequenceNumber = null;
            string str_OperationName = null;
            string str_Value = null;
            StringBuilder strBld_SOAPOperations = null;
            XmlDocument doc_PIP = null;
            XmlDocument doc_MessageIn = null;
            XmlNode node_PIP = null;
            XmlNode node_PIPActualParameter = null;
            XmlNode node_PIPMember = null;
            XmlNode node_PIPActiveSubTask = null;
            XmlNode node_MessageActutalParameter = null;
            XmlNode node_MemberParent = null;
            XmlNode node_ProcessActiveTask = null;
            XmlNodeList nodeList_PIP = null;
            XPathNavigator nav_OperationParameters = null;
            XPathNavigator nav_MsgInActParam = null;
            XPathNavigator nav_NameSpaceURI = null;
            XPathNavigator nav_WSOperationName = null;
            XmlNodeList nodeList_PIPClearTag = null;
            Services.Engines.ALEngineError objErrH = null;
            StringDictionary errContext = null;

            // Its length at the end decides between the template-driven result and the fallback
            // built from OPERATIONNAME.
            strBld_SOAPOperations = new StringBuilder(250);
            //get all operation Parameters from XML
            nav_OperationParameters = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONPARAMETERS");
            if (nav_OperationParameters != null) {
                if (nav_OperationParameters.HasChildren) {
                    //load it into XmlDocument
                    doc_PIP = new XmlDocument();
                    // LoadXml needs a single root, so the inner XML must be one operation element;
                    // its name becomes the operation name and its INPUTPARAMETERS child becomes
                    // the template.
                    doc_PIP.LoadXml(nav_OperationParameters.InnerXml);

                    //assign the operation name
                    str_OperationName = doc_PIP.SelectSingleNode("child::node()").Name;

                    //select the node INPUTPARAMETERS
                    node_PIP = doc_PIP.SelectSingleNode("child::node()/INPUTPARAMETERS");

                    //get all the output parameters which was saved from the PIP
                    nav_MsgInActParam = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEIN/ACTUALPARAMETERS");
                    if (nav_MsgInActParam != null) {

                        //load it into XmlDocument
                        doc_MessageIn = new XmlDocument();
                        // MESSAGEIN is copied into its own document so matched entries can be
                        // removed without altering the activity XML.
                        doc_MessageIn.LoadXml(nav_MsgInActParam.OuterXml);

                        node_MessageActutalParameter = doc_MessageIn.SelectSingleNode("ACTUALPARAMETERS");

                        foreach (EntityFacetCollection objEF in lstEFObj) {
                            foreach (ParameterMap objPM in objEF.ParameterMapList) {
                                // Top-level parameters are searched first; a match sets the outer
                                // sequence number and clears the member number, so the value goes
                                // directly onto the template child.
                                node_PIPActualParameter = node_MessageActutalParameter.SelectSingleNode("ACTUALPARAMETER[ACTUALPARAMETERID='" + objPM.ActualParameterID + "']");
                                if (node_PIPActualParameter != null) {
                                    // SEQUENCENUMBER is read without a null check, so every
                                    // matched ACTUALPARAMETER needs one.
                                    str_SequenceNumber = node_PIPActualParameter.SelectSingleNode("SEQUENCENUMBER").InnerText;
                                    str_MemberSequenceNumber = null;
                                    // Removing the matched entry means a later map entry with the
                                    // same ID no longer finds it at this level.
                                    node_MessageActutalParameter.RemoveChild(node_PIPActualParameter);
                                } else {
                                    // Otherwise the ID is looked up among MEMBERS/MEMBER of
                                    // complex parameters. The member's number picks the
                                    // grandchild, and the owning ACTUALPARAMETER two levels up
                                    // supplies the outer number. Example: member SEQUENCENUMBER 2
                                    // inside parameter SEQUENCENUMBER 3 targets the child with
                                    // SequenceNumber="2" under the INPUTPARAMETERS child with
                                    // SequenceNumber="3".
                                    node_PIPMember = node_MessageActutalParameter.SelectSingleNode("ACTUALPARAMETER/MEMBERS/MEMBER[ACTUALPARAMETERID='" + objPM.ActualParameterID + "']");
                                    if (node_PIPMember != null) {
                                        str_MemberSequenceNumber = node_PIPMember.SelectSingleNode("SEQUENCENUMBER").InnerText;
                                        node_MemberParent = node_PIPMember.ParentNode;
                                        node_MemberParent.RemoveChild(node_PIPMember);
                                        node_PIPActualParameter = node_MemberParent.ParentNode;
                                        str_SequenceNumber = node_PIPActualParameter.SelectSingleNode("SEQUENCENUMBER").InnerText;
                                    }
                                }

                                //update InputParameters with current Value
                                node_PIPActiveSubTask = node_PIP.SelectSingleNode("child::node()[@SequenceNumber = " + str_SequenceNumber + "]");

                                if (node_PIPActiveSubTask != null) {
                                    // A non-empty member number means the target is a child of the
                                    // complex node rather than the complex node itself.
                                    if (!string.IsNullOrEmpty(str_MemberSequenceNumber)) {
                                        node_ProcessActiveTask = node_PIPActiveSubTask.SelectSingleNode("child::node()[@SequenceNumber = " + str_MemberSequenceNumber + "]");
                                        if (node_ProcessActiveTask != null) {
                                            // A value is written only when GetParameterValue
                                            // returns non-empty text, so an unlisted type or a
                                            // boolean other than "1" or "0" leaves the template
                                            // text as it was.
                                            if (!string.IsNullOrEmpty(objPM.ParameterValue)) {
                                                GetParameterValue(objPM.ParameterValue, objPM.DataType, out str_Value);
                                                if (!string.IsNullOrEmpty(str_Value)) {
                                                    node_ProcessActiveTask.InnerText = str_Value;
                                                }
                                            } else {
                                                // An empty value of any type except STRING removes
                                                // the node, omitting that element from the request;
                                                // an empty STRING keeps the template node unchanged.
                                                if (!objPM.DataType.ToUpper().Equals("STRING")) {
                                                    node_ProcessActiveTask.ParentNode.RemoveChild(node_ProcessActiveTask);
                                                }
                                            }
                                            str_MemberSequenceNumber = null;
                                            node_ProcessActiveTask.Attributes.RemoveAll();
                                        }
                                    } else {
                                        if (!string.IsNullOrEmpty(objPM.ParameterValue)) {
                                            GetParameterValue(objPM.ParameterValue, objPM.DataType, out str_Value);
                                            if (!string.IsNullOrEmpty(str_Value)) {
                                                node_PIPActiveSubTask.InnerText = str_Value;
                                            }
                                        } else {
                                            if (!objPM.DataType.ToUpper().Equals("STRING")) {
                                                node_PIPActiveSubTask.ParentNode.RemoveChild(node_PIPActiveSubTask);
                                            }
                                        }
                                        //Clean up the all node attributes
                                        node_PIPActiveSubTask.Attributes.RemoveAll();
                                    }
                                }
                            }
                        }

                        //Removal of all non-complex nodes with SequenceNumber
                        nodeList_PIP = node_PIP.SelectNodes("//*[@SequenceNumber]");
                        foreach (XmlNode obj in nodeList_PIP) {
                            if ((obj.Attributes.GetNamedItem("Type") == null) || (obj.Attributes.GetNamedItem("Type").Value != "Complex")) {
                                obj.ParentNode.RemoveChild(obj);
                            }
                        }

                        //Removal of all attributes of complex nodes
                        nodeList_PIPClearTag = node_PIP.SelectNodes("child::node()[@Type='Complex']");
                        foreach (XmlNode obj in nodeList_PIPClearTag) {
                            obj.Attributes.RemoveAll();
                        }

                        // The wrapper is built like the header: the same NAMESPACEURI default
                        // namespace, with the template's inner XML as content.
                        strBld_SOAPOperations.Append("<" + str_OperationName + " ");

                        nav_NameSpaceURI = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/NAMESPACEURI");
                        if (nav_NameSpaceURI != null && !string.IsNullOrEmpty(nav_NameSpaceURI.Value)) {
                            strBld_SOAPOperations.Append("xmlns='" + nav_NameSpaceURI.Value + "'");
                        }
                        strBld_SOAPOperations.Append(">");

                        strBld_SOAPOperations.Append(node_PIP.InnerXml);
                        strBld_SOAPOperations.Append("</" + str_OperationName + ">");
                    }
                }
            }

            // The builder is empty when OPERATIONPARAMETERS is missing or childless, or when
            // MESSAGEIN is absent. In that case the wrapper uses the template's operation name, or
            // else OPERATIONNAME, and includes node_PIP's content only if the template was loaded.
            if (strBld_SOAPOperations.Length > 0) {
                XML_SOAPOperationXML = strBld_SOAPOperations.ToString();
            } else {
                // The name is already set when the template loaded but MESSAGEIN was missing, so
                // OPERATIONNAME is consulted only when no template was read.
                if (string.IsNullOrEmpty(str_OperationName)) {
                    nav_WSOperationName = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONNAME");
                    if (nav_WSOperationName != null) {
                        str_OperationName = nav_WSOperationName.Value;
                    }
                }
                if (!string.IsNullOrEmpty(str_OperationName)) {
                    strBld_SOAPOperations.Append("<" + str_OperationName + " ");
                    nav_NameSpaceURI = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/NAMESPACEURI");
                    if (nav_NameSpaceURI != null && !string.IsNullOrEmpty(nav_NameSpaceURI.Value)) {
                        strBld_SOAPOperations.Append("xmlns='" + nav_NameSpaceURI.Value + "'");
                    }
                    strBld_SOAPOperations.Append(">");
                    if (node_PIP != null) {
                        strBld_SOAPOperations.Append(node_PIP.InnerXml);
                    }
                    strBld_SOAPOperations.Append("</" + str_OperationName + ">");
                    XML_SOAPOperationXML = strBld_SOAPOperations.ToString();                    
                }
                else {
                    // Finding no operation name from either source is the one failure this method
                    // reports itself.
                    errContext = new StringDictionary();
                    errContext.Add("MOREINFO", "Operation name not found.");
                    objErrH = new Services.Engines.ALEngineError();
                    objErrH.AppendError("ACTIVITY_PREPARESOAPOPERATIONXML_FAILED", this.GetType().ToString(), "PrepareSOAPOperationXML()", null, errContext, null, null);
                    str_erXML = objErrH.ErrorCollectionXML;
                    XML_SOAPOperationXML = null;
                    return str_erXML;
                }       
            }

            return str_erXML;
        }

        /// <summary>
        /// Converts a stored parameter value to its SOAP text by DataType, compared
        /// case-insensitively. INTEGER and FLOAT pass through unchanged. BOOLEAN maps "1" to "true"
        /// and "0" to "false" and leaves null for anything else. DATETIME is rebuilt from YEAR,
        /// MONTH, DAY, HOUR, MINUTE and SECOND elements. Any other type leaves the output null,
        /// which callers treat as no value to write.
        /// </summary>
        private void GetParameterValue(string str_ParameterValue, string str_PrameterDataType, out string str_ParameterReturnValue) {
            XPathDocument doc = null;
            XPathNavigator navMonth = null;
            XPathNavigator navDay = null;
            XPathNavigator navYear = null;
            XPathNavigator navHour = null;
            XPathNavigator navMinute = null;
            XPathNavigator navSecond = null;
            StringBuilder strbld_DT = null;

            str_ParameterReturnValue = null;

            // The data type must not be null, since ToUpper is called on it directly.
            switch (str_PrameterDataType.ToUpper()) {
                case "STRING":
                case "TEXT":
                case "XML":
                    // STRING, TEXT and XML values go to EncodeLessThanGraterThan only when they
                    // contain an angle bracket; in both branches, whatever str_ParameterValue
                    // holds afterwards is returned.
                    if ((str_ParameterValue.Contains("<")) || (str_ParameterValue.Contains(">"))) {
                        EncodeLessThanGraterThan(ref str_ParameterValue);
                        str_ParameterReturnValue = str_ParameterValue;
                    } else {
                        str_ParameterReturnValue = str_ParameterValue;
                    }
                    break;

                case "INTEGER":
                case "FLOAT":
                    str_ParameterReturnValue = str_ParameterValue;
                    break;

                case "BOOLEAN":
                    if (str_ParameterValue.Equals("1")) {
                        str_ParameterReturnValue = "true";
                    } else if (str_ParameterValue.Equals("0")) {
                        str_ParameterReturnValue = "false";
                    }
                    break;

                case "DATETIME":
                    strbld_DT = new StringBuilder(20);
                    // The stored value is a fragment of part elements; it is decoded and wrapped
                    // in a DATETIME root so XPathDocument can parse several sibling parts as one
                    // document.
                    DecodeLessThanGraterThan(ref str_ParameterValue);
                    str_ParameterValue = "<DATETIME>" + str_ParameterValue + "</DATETIME>";
                    doc = new XPathDocument(new StringReader(str_ParameterValue));

                    // Each part is optional and brings its own separator: parts Y, M, D, h, m and
                    // s give "Y-M-DTh:m:s". Parts are copied as stored, so no zero padding is
                    // added, and the "T" appears only when DAY is present.
                    navYear = doc.CreateNavigator().SelectSingleNode("DATETIME/YEAR");
                    if (navYear != null) {
                        strbld_DT.Append(navYear.Value);
                    }

                    navMonth = doc.CreateNavigator().SelectSingleNode("DATETIME/MONTH");
                    if (navMonth != null) {
                        strbld_DT.Append("-" + navMonth.Value);
                    }

                    navDay = doc.CreateNavigator().SelectSingleNode("DATETIME/DAY");
                    if (navDay != null) {
                        strbld_DT.Append("-" + navDay.Value + "T");
                    }

                    navHour = doc.CreateNavigator().SelectSingleNode("DATETIME/HOUR");
                    if (navHour != null) {
                        strbld_DT.Append(navHour.Value);
                    }

                    navMinute = doc.CreateNavigator().SelectSingleNode("DATETIME/MINUTE");
                    if (navMinute != null) {
                        strbld_DT.Append(":" + navMinute.Value);
                    }

                    navSecond = doc.CreateNavigator().SelectSingleNode("DATETIME/SECOND");
                    if (navSecond != null) {
                        strbld_DT.Append(":" + navSecond.Value);
                    }

                    // Input with none of the parts yields null rather than an empty string.
                    if (strbld_DT.Length > 0) {
                        str_ParameterReturnValue = strbld_DT.ToString();
                    }
                    break;
            }
        }

        private void EncodeLessThanGraterThan(ref string str_ParameterValue) {
            str_ParameterValue.Replace("<", "&lt;");
            str_ParameterValue.Replace(">", "&gt;");
        }

        private void DecodeLessThanGraterThan(ref string str_ParameterValue) {
            // Only &lt; and &gt; are reversed, and other entities such as &amp; stay as they are;
            // Replace returns new strings, so each result is assigned back through ref.
            str_ParameterValue = str_ParameterValue.Replace("&lt;", "<");
            str_ParameterValue = str_ParameterValue.Replace("&gt;", ">");
        }

        /// <summary>
        /// Builds the list that PrepareSOAPOperationXML consumes. str_Parameter selects MESSAGEIN
        /// for "INPUTPARAMETERS" or MESSAGEOUT for "OUTPUTPARAMETERS", case-insensitively; any
        /// other value leaves the list empty. Each SIMPLE parameter, and each MEMBER of a COMPLEX
        /// one, is passed with the process RELEVANTDATAFIELDS to PutDataFieldInList.
        /// </summary>
        private void MapActualParamToRDF(XPathNavigator nav_Activity, string str_Parameter, out List<EntityFacetCollection> lstEFObj) {
            string str_ActualParameterID = null;
            string str_Type = null;
            XPathNavigator nav_Params = null;
            XPathNavigator nav_node = null;
            XPathNavigator nav_ProcessRDF = null;
            XPathNavigator nav_subnode = null;
            XPathNodeIterator navIter_Params = null;
            XPathNodeIterator navIter_subnode = null;

            // The list is created before any check, so the out is never null even when nothing
            // maps.
            lstEFObj = new List<EntityFacetCollection>();

            //get the input activityParameters
            if ((!string.IsNullOrEmpty(str_Parameter)) && (str_Parameter.ToUpper() == "INPUTPARAMETERS")) {
                nav_Params = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEIN/ACTUALPARAMETERS");
            } else if ((!string.IsNullOrEmpty(str_Parameter)) && (str_Parameter.ToUpper() == "OUTPUTPARAMETERS")) {
                nav_Params = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEOUT/ACTUALPARAMETERS");
            }

            //get the RDF form the Process
            nav_ProcessRDF = nav_Activity.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");

            if (nav_Params != null && nav_Params.HasChildren) {
                navIter_Params = nav_Params.Select("ACTUALPARAMETER");
                if (navIter_Params.Count > 0) {
                    // Parameters are fetched by SEQUENCENUMBER rather than document order, so map
                    // entries follow sequence order; only the numbers 1 through the count of
                    // ACTUALPARAMETER elements are queried.
                    for (int i = 1; i <= navIter_Params.Count; i++) {
                        nav_node = nav_Params.SelectSingleNode("ACTUALPARAMETER[SEQUENCENUMBER='" + i + "']");
                        if (nav_node != null) {
                            // TYPE is read without a null check, so it must exist; a type other
                            // than SIMPLE or COMPLEX adds nothing.
                            str_Type = nav_node.SelectSingleNode("TYPE").Value;
                            if (!string.IsNullOrEmpty(str_Type) && (str_Type.ToUpper() == "SIMPLE")) {
                                //get the actual parameter id
                                str_ActualParameterID = nav_node.SelectSingleNode("ACTUALPARAMETERID").Value;

                                //put the stuff into the Entity
                                PutDataFieldInList(str_ActualParameterID, nav_ProcessRDF, ref lstEFObj);
                            } else if (!string.IsNullOrEmpty(str_Type) && (str_Type.ToUpper() == "COMPLEX")) {
                                // Members are added in document order, not by their own sequence
                                // numbers.
                                navIter_subnode = nav_node.Select("MEMBERS/MEMBER");
                                while (navIter_subnode.MoveNext()) {
                                    nav_subnode = navIter_subnode.Current;
                                    //get the actual parameter id
                                    str_ActualParameterID = nav_subnode.SelectSingleNode("ACTUALPARAMETERID").Value;

                                    //put the stuff into the Entity
                                    PutDataFieldInList(str_ActualParameterID, nav_ProcessRDF, ref lstEFObj);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the DATAFIELD whose DATAFIELDID equals the actual parameter ID and builds a
        /// ParameterMap from its name and its BASICTYPE, or else its DECLAREDTYPE. The map is
        /// attached to an EntityFacetCollection derived from STORAGE/NAVIGATIONPATH. When
        /// List.Contains finds an equal collection already in the list, that entry receives the map
        /// instead of a second entry being added, so parameters on the same entity are grouped.
        /// Data fields without a navigation path add nothing.
        /// </summary>
        private void PutDataFieldInList(string str_ActualParameterID, XPathNavigator nav_ProcessRDF, ref List<EntityFacetCollection> lstEFObj) {
            string str_DataFieldName = null;
            string str_Key = null;
            string str_Value = null;
            string str_Type = null;
            string str_ActualValue = null;
            string str_DataType = null;
            int index = -1;
            XPathNavigator nav_node = null;
            XPathNavigator navBase = null;
            XPathNavigator navNav = null;
            ParameterMap objPM = null;
            EntityFacetCollection objEF = null;

            // find the relevant Data Field Node in RDF
            nav_node = nav_ProcessRDF.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + str_ActualParameterID + "']");
            if (nav_node != null) {
                str_DataFieldName = nav_node.SelectSingleNode("DATAFIELDNAME").Value;

                // BASICTYPE wins when both are present; with neither, DataType stays null.
                if (nav_node.SelectSingleNode("DATATYPE/BASICTYPE") != null) {
                    str_DataType = nav_node.SelectSingleNode("DATATYPE/BASICTYPE").Value;
                } else if (nav_node.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null) {
                    str_DataType = nav_node.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
                }

                // Create a new Parameter
                objPM = new ParameterMap();
                objPM.ActualParameterID = str_ActualParameterID;
                objPM.ParameterName = str_DataFieldName;
                objPM.DataType = str_DataType;

                //get the relevant Navigation Path
                navBase = nav_node.SelectSingleNode("STORAGE/NAVIGATIONPATH");
                if (navBase != null) {
                    //get the relevant navigation
                    navNav = navBase.SelectSingleNode("child::node()/child::node()[@Type='RELATION']" + "/child::node()[@Type]");

                    if (navNav != null) {
                        str_Key = navNav.GetAttribute("PrimaryKeyName", "");
                        str_Value = navNav.GetAttribute("PrimaryKeyValue", "");
                        str_Type = navNav.GetAttribute("Type", "");
                        str_ActualValue = navNav.Name;

                        // create a new EntityFacetCollection
                        objEF = new EntityFacetCollection(str_ActualValue, str_Key, str_Value, str_Type);

                    } else {
                        // Second shape: a RELATION with no typed child. The relation's TypeName
                        // and PrimaryKeyName go onto the ParameterMap, and the collection is built
                        // from the top-level entity node instead.
                        navNav = navBase.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                        if (navNav != null) {

                            objPM.TypeName = navNav.GetAttribute("TypeName", "");
                            objPM.TypePrimaryKeyName = navNav.GetAttribute("PrimaryKeyName", "");

                            navNav = navBase.SelectSingleNode("child::node()");
                            str_Key = navNav.GetAttribute("PrimaryKeyName", "");
                            str_Value = navNav.GetAttribute("PrimaryKeyValue", "");
                            str_Type = navNav.GetAttribute("Type", "");
                            str_ActualValue = navNav.Name;

                            // create a new EntityFacetCollection
                            objEF = new EntityFacetCollection(str_ActualValue, str_Key, str_Value, str_Type);

                        } else {
                            // Third shape: no RELATION, so the top-level node alone defines the
                            // collection; an empty navigation path creates none.
                            navNav = navBase.SelectSingleNode("child::node()");
                            if (navNav != null) {
                                str_Key = navNav.GetAttribute("PrimaryKeyName", "");
                                str_Value = navNav.GetAttribute("PrimaryKeyValue", "");
                                str_Type = navNav.GetAttribute("Type", "");
                                str_ActualValue = navNav.Name;

                                // create a new EntityFacetCollection
                                objEF = new EntityFacetCollection(str_ActualValue, str_Key, str_Value, str_Type);
                            }
                        }
                    }

                    // Contains and IndexOf use the same default equality, so an entry found by
                    // Contains is also found by IndexOf and the index is never -1.
                    if (objEF != null && !lstEFObj.Contains(objEF)) {
                        objEF.AddDataField(objPM);
                        lstEFObj.Add(objEF);
                    } else if (objEF != null) {
                        index = lstEFObj.IndexOf(objEF);
                        lstEFObj[index].AddDataField(objPM);
                    }
                }
            }
        }
    }
}
