/*
 * Turns a web-service activity's operation XML into an HTTP SOAP call and gives back the answer's
 * body. PrepareSOAPXML wraps the operation and header XML in a SOAP 1.1 or 1.2 envelope chosen
 * from the WSDL port name; InvokeWebService posts that envelope, reads the SOAP version again from
 * its root namespace, turns a SOAP fault into an error and otherwise strips namespaces from the
 * body's elements through WithoutNamespaces and Copy. Failures are reported through
 * PrepareInvocationErrorXML rather than thrown. The session, tenant and solution passed to the
 * constructor are used only for logging, which runs only when a tenant was given.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Calls a SOAP web service for a web-service activity: builds the envelope around the operation (and header) XML
    /// and posts it with HttpWebRequest. The answer is the SOAP body's content with its namespaces dropped, so that
    /// callers read it with plain XPath. Each method returns null on success, the invocation error XML otherwise
    /// (ERROR with ERRORCODE, ERRORMESSAGE, ERRORTYPE, FUNCTIONNAME, STACKTRACE, SOAPEXCEPTION, ERRORXML).
    /// </summary>
    public class ALSOAPClass
    {
        /// <summary>
        /// InvokeWebService compares the request's root namespace with SOAP12 to pick the content
        /// type and the fault layout.
        /// </summary>
        private const string SOAP11 = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string SOAP12 = "http://www.w3.org/2003/05/soap-envelope";

        private string m_SessionID;
        private string m_UserID;
        /// <summary>
        /// A null tenant turns WriteLog into a no-op.
        /// </summary>
        private string m_TenantName;
        private string m_Language;
        private string m_SolutionName;

        /// <summary>
        /// Leaves the tenant null, so nothing is logged for calls made through this instance.
        /// </summary>
        public ALSOAPClass()
        {
        }

        public ALSOAPClass(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = Language;
            m_SolutionName = SolutionName;
        }

        /// <summary>
        /// The invocation error XML for a failure of the given method; InnerXML (an error or the data concerned) goes
        /// into ERRORXML.
        /// </summary>
        public string PrepareInvocationErrorXML(string ErrorCode, string ErrorMessage, string FunctionName, string InnerXML, Exception ExceptionObject)
        {
            // Public form without a SOAP fault part; SOAPEXCEPTION is written only by
            // InvokeWebService, for a fault.
            return PrepareInvocationErrorXML(ErrorCode, ErrorMessage, FunctionName, InnerXML, ExceptionObject, null);
        }

        private string PrepareInvocationErrorXML(string ErrorCode, string ErrorMessage, string FunctionName, string InnerXML, Exception ExceptionObject, string SOAPExceptionXML)
        {
            StringBuilder sbErrorXML = new StringBuilder("<ERROR>");
            // ErrorCode, FunctionName and the two XML arguments go in unchanged, so codes and
            // names must be plain text and InnerXML or SOAPExceptionXML well-formed markup; only
            // the message and stack trace pass through the special-character handling.
            sbErrorXML.Append("<ERRORCODE>" + ErrorCode + "</ERRORCODE>");
            sbErrorXML.Append("<ERRORMESSAGE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorMessage) + "</ERRORMESSAGE>");
            // EXCEPTION when an exception object was given, ERROR for a failure detected without
            // one.
            sbErrorXML.Append("<ERRORTYPE>" + (ExceptionObject == null ? "ERROR" : "EXCEPTION") + "</ERRORTYPE>");
            sbErrorXML.Append("<FUNCTIONNAME>" + FunctionName + "</FUNCTIONNAME>");
            if (ExceptionObject != null)
            {
                // Exception.ToString includes the type, message, inner exceptions and stack trace.
                sbErrorXML.Append("<STACKTRACE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ExceptionObject.ToString()) + "</STACKTRACE>");
            }
            if (SOAPExceptionXML != null)
            {
                sbErrorXML.Append("<SOAPEXCEPTION>" + SOAPExceptionXML + "</SOAPEXCEPTION>");
            }
            // An empty InnerXML is treated like null and leaves ERRORXML out.
            if (!string.IsNullOrEmpty(InnerXML))
            {
                sbErrorXML.Append("<ERRORXML>" + InnerXML + "</ERRORXML>");
            }
            sbErrorXML.Append("</ERROR>");
            return sbErrorXML.ToString();
        }

        /// <summary>
        /// The SOAP envelope around the operation XML, with the header XML (if any) in its Header: SOAP 1.2 when the
        /// WSDL port is a Soap12 one, SOAP 1.1 otherwise.
        /// </summary>
        public string PrepareSOAPXML(string PortName, string OperationXML, string HeaderXML, ref string SOAPXML)
        {
            XmlDocument objEnvelope = new XmlDocument();
            // Case-insensitive: a port named ServiceSoap12 gives SOAP 1.2, while ServiceSoap or a
            // null port gives SOAP 1.1.
            string strSoapNS = (PortName != null && PortName.ToUpper().EndsWith("SOAP12")) ? SOAP12 : SOAP11;
            StringBuilder sbSOAPXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

            // The soap prefix is bound to the chosen namespace, so the same element names serve
            // both versions.
            sbSOAPXML.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"" + strSoapNS + "\">");
            // An empty header XML leaves out the Header element altogether.
            if (!string.IsNullOrEmpty(HeaderXML))
            {
                sbSOAPXML.Append("<soap:Header>" + HeaderXML + "</soap:Header>");
            }
            sbSOAPXML.Append("<soap:Body>" + OperationXML + "</soap:Body></soap:Envelope>");
            try
            {
                objEnvelope.XmlResolver = null;
                // Parsed only to prove the concatenated text is well formed; the document is
                // discarded and the string itself is returned.
                objEnvelope.LoadXml(sbSOAPXML.ToString());
            }
            catch (XmlException ex)
            {
                // SOAPXML is null whenever an error XML is returned.
                SOAPXML = null;
                return PrepareInvocationErrorXML("WEBSERVICE_ERROR_INVALIDSOAPXML", "The SOAP operation or header XML is not well formed.", "PrepareSOAPXML()", null, ex);
            }
            SOAPXML = sbSOAPXML.ToString();
            return null;
        }

        /// <summary>
        /// Posts the SOAP request to the service path (a URL, or a path under the WebServicesAddress setting) and gives
        /// back the body of the answer. Timeout is in seconds (0: the default); a user name or password goes with the
        /// request as HTTP credentials, Base64Encoding sends them as a Basic authorization header. A SOAP fault comes
        /// back as the error, with SOAPEXCEPTION/FAULTCODE and FAULTSTRING.
        /// </summary>
        public string InvokeWebService(string ServicePath, string SOAPAction, IWebProxy Proxy, int Timeout, string UserName, string Password, bool Base64Encoding, string SOAPRequestXML, ref string SOAPResponseXML)
        {
            HttpWebRequest objRequest = null;
            HttpWebResponse objResponse = null;
            XmlDocument objRequestDoc = new XmlDocument();
            XmlDocument objResponseDoc = new XmlDocument();
            string strResponse = null;
            string strURL = null;
            byte[] bytRequest = null;
            bool bSoap12 = false;

            SOAPResponseXML = null;
            if (string.IsNullOrEmpty(ServicePath))
            {
                // Checked before the try, so this case carries no exception and no URL.
                return PrepareInvocationErrorXML("WEBSERVICE_ERROR_PATHNOTPROVIDED", "Path of the web service not provided.", "InvokeWebService()", null, null);
            }
            try
            {
                // A path containing :// is taken as a full URL; any other path is combined with
                // the WebServicesAddress setting by ALCommon.BuildWebServiceUrl.
                strURL = ServicePath.Contains("://") ? ServicePath : ALCommon.BuildWebServiceUrl(ALCommon.GetWelbezaSetting("WebServicesAddress"), ServicePath);
                objRequestDoc.XmlResolver = null;
                objRequestDoc.LoadXml(SOAPRequestXML);
                // The version is read from the envelope itself, so SOAPRequestXML must be a
                // complete envelope such as PrepareSOAPXML produces; a request that isn't XML
                // fails here and lands in the outer catch.
                bSoap12 = objRequestDoc.DocumentElement.NamespaceURI == SOAP12;
                // ContentLength below uses this UTF-8 byte count, which differs from the string
                // length as soon as the XML holds non-ASCII characters.
                bytRequest = Encoding.UTF8.GetBytes(SOAPRequestXML);

                WriteLog("InvokeWebService: " + strURL + " " + SOAPAction);
                objRequest = (HttpWebRequest)WebRequest.Create(strURL);
                objRequest.Method = "POST";
                if (bSoap12)
                {
                    // SOAP 1.2 carries the action as a parameter of the content type and leaves it
                    // out when empty; SOAP 1.1 uses a quoted SOAPAction header, sent as two quotes
                    // when the action is empty.
                    objRequest.ContentType = "application/soap+xml; charset=utf-8" + (string.IsNullOrEmpty(SOAPAction) ? "" : "; action=\"" + SOAPAction + "\"");
                }
                else
                {
                    objRequest.ContentType = "text/xml; charset=utf-8";
                    objRequest.Headers.Add("SOAPAction", "\"" + SOAPAction + "\"");
                }
                if (Proxy != null)
                {
                    objRequest.Proxy = Proxy;
                }
                if (Timeout > 0)
                {
                    // Seconds to milliseconds: 30 becomes 30000; zero or a negative value keeps
                    // HttpWebRequest's default.
                    objRequest.Timeout = Timeout * 1000;
                }
                // Either a user name or a password alone is enough to send credentials.
                if (!string.IsNullOrEmpty(UserName) || !string.IsNullOrEmpty(Password))
                {
                    if (Base64Encoding)
                    {
                        // The Basic header goes with the first request itself, user:password
                        // encoded as UTF-8 before Base64; a NetworkCredential instead answers the
                        // server's authentication challenge.
                        objRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)));
                    }
                    else
                    {
                        objRequest.Credentials = new NetworkCredential(UserName, Password);
                    }
                }
                objRequest.ContentLength = bytRequest.Length;
                // The using block closes the request stream before GetResponse is called.
                using (Stream objStream = objRequest.GetRequestStream())
                {
                    objStream.Write(bytRequest, 0, bytRequest.Length);
                }
                try
                {
                    objResponse = (HttpWebResponse)objRequest.GetResponse();
                }
                catch (WebException wex)
                {
                    // A SOAP fault comes with status 500 and its envelope as the body
                    objResponse = wex.Response as HttpWebResponse;
                    // Without a response (name resolution, connection or timeout failures) the
                    // WebException is rethrown to the outer catch; with one, its body is read like
                    // a normal answer.
                    if (objResponse == null)
                    {
                        throw;
                    }
                }
                using (StreamReader objReader = new StreamReader(objResponse.GetResponseStream()))
                {
                    strResponse = objReader.ReadToEnd();
                }
                // StatusCode is still read after Close, for the log and the error messages.
                objResponse.Close();
                WriteLog("InvokeWebService: " + strURL + " answered " + (int)objResponse.StatusCode);

                objResponseDoc.XmlResolver = null;
                try
                {
                    objResponseDoc.LoadXml(strResponse);
                }
                catch (XmlException ex)
                {
                    // Any answer that isn't XML, such as an HTML error page, ends here whatever
                    // its status.
                    return PrepareInvocationErrorXML("WEBSERVICE_ERROR_INVALIDRESPONSE", "The web service answered " + (int)objResponse.StatusCode + " without a SOAP envelope.", "InvokeWebService()", null, ex);
                }
                XmlNamespaceManager objNS = new XmlNamespaceManager(objResponseDoc.NameTable);
                // The response's own root namespace is bound to soap, so a 1.1 or a 1.2 envelope
                // is found either way; a root that isn't Envelope gives no body.
                objNS.AddNamespace("soap", objResponseDoc.DocumentElement.NamespaceURI);
                XmlNode objBody = objResponseDoc.SelectSingleNode("soap:Envelope/soap:Body", objNS);
                if (objBody == null)
                {
                    return PrepareInvocationErrorXML("WEBSERVICE_ERROR_INVALIDRESPONSE", "The web service answered " + (int)objResponse.StatusCode + " without a SOAP body.", "InvokeWebService()", null, null);
                }
                // The fault is looked up in the answer's namespace, but its inner layout follows
                // the request's version: Code/Value and Reason/Text in the envelope namespace for
                // 1.2, unqualified faultcode and faultstring for 1.1; a missing part gives an
                // empty string.
                XmlNode objFault = objBody.SelectSingleNode("soap:Fault", objNS);
                if (objFault != null)
                {
                    string strFaultCode = objFault.SelectSingleNode(bSoap12 ? "soap:Code/soap:Value" : "faultcode", objNS) == null ? "" :
                        objFault.SelectSingleNode(bSoap12 ? "soap:Code/soap:Value" : "faultcode", objNS).InnerText;
                    string strFaultString = objFault.SelectSingleNode(bSoap12 ? "soap:Reason/soap:Text" : "faultstring", objNS) == null ? "" :
                        objFault.SelectSingleNode(bSoap12 ? "soap:Reason/soap:Text" : "faultstring", objNS).InnerText;
                    // The fault string is also the error message; the fault code appears only in
                    // SOAPEXCEPTION.
                    return PrepareInvocationErrorXML("WEBSERVICE_ERROR_SOAPEXCEPTION", strFaultString, "InvokeWebService()", null, null,
                        "<FAULTCODE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strFaultCode) + "</FAULTCODE><FAULTSTRING>" +
                        ALSpecialCharHandling.TrimAndReplaceSpecialChars(strFaultString) + "</FAULTSTRING>");
                }
                StringBuilder sbBody = new StringBuilder();
                // Every element child of the body is converted and appended without a wrapper, so
                // two elements give two roots side by side; text and whitespace between them are
                // skipped.
                foreach (XmlNode objChild in objBody.ChildNodes)
                {
                    if (objChild is XmlElement)
                    {
                        sbBody.Append(WithoutNamespaces((XmlElement)objChild).OuterXml);
                    }
                }
                SOAPResponseXML = sbBody.ToString();
                return null;
            }
            catch (Exception ex)
            {
                // Covers URL building, request parsing, connection and reading failures; strURL is
                // still null in the message if building it failed.
                return PrepareInvocationErrorXML("WEBSERVICE_ERROR_INVOKINGWEBSERVICE", "Error while invoking the web service " + strURL + ": " + ex.Message, "InvokeWebService()", null, ex);
            }
        }

        /// <summary>
        /// A copy of the element with every element in no namespace and the namespace declarations left out.
        /// </summary>
        private static XmlElement WithoutNamespaces(XmlElement Element)
        {
            // A fresh document owns the copy, so the response document is left unchanged.
            XmlDocument objDoc = new XmlDocument();
            objDoc.AppendChild(Copy(objDoc, Element));
            return objDoc.DocumentElement;
        }

        private static XmlNode Copy(XmlDocument Doc, XmlNode Node)
        {
            if (!(Node is XmlElement))
            {
                // Text, CDATA, whitespace and comment nodes are imported as they are.
                return Doc.ImportNode(Node, false);
            }
            // CreateElement with only the local name puts the copy in no namespace:
            // m:GetPriceResponse becomes GetPriceResponse.
            XmlElement objCopy = Doc.CreateElement(Node.LocalName);
            foreach (XmlAttribute objAttribute in Node.Attributes)
            {
                // Namespace declarations, prefixed or default, are dropped; other attributes keep
                // only their local name, so xsi:type becomes type, and two attributes sharing a
                // local name in different namespaces end as one holding the later value.
                if (objAttribute.Prefix != "xmlns" && objAttribute.Name != "xmlns")
                {
                    objCopy.SetAttribute(objAttribute.LocalName, objAttribute.Value);
                }
            }
            foreach (XmlNode objChild in Node.ChildNodes)
            {
                // Recurses through the whole subtree, so no descendant element keeps a namespace.
                objCopy.AppendChild(Copy(Doc, objChild));
            }
            return objCopy;
        }

        private void WriteLog(string Message)
        {
            if (m_TenantName != null)
            {
                ALCommon.WriteLog(m_TenantName, "Process Manager", m_SolutionName, m_SessionID, Message);
            }
        }
    }
}
