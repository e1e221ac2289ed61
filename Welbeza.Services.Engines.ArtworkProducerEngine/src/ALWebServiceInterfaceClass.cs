/*
 * Sends a SOAP 1.1 request to a web service looked up by name in a tenant's solution
 * configuration, and turns the answer into a result, a fault or an error. InvokeWebService loads
 * WebServiceInterface.xml using the tenant and solution the constructor kept. It builds an
 * envelope that carries the caller's XML as escaped text in one parameter, posts it, and reads the
 * first element of the response body. The child elements of that element go into
 * ListOfWSOutputParams, which stays on the object across calls. A fault from the service lands in
 * ErrorXML while the method still returns null; only configuration, transport and parsing failures
 * come back as error XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace Welbeza.ALWebServiceInterface
{
    /// <summary>
    /// One output parameter of a web service call.
    /// </summary>
    public class WebServiceParamList
    {
        public string ParameterName;
        public string ParameterValue;
    }

    /// <summary>
    /// Calls an outside SOAP web service by its name in the solution configuration WebServiceInterface.xml:
    /// &lt;WEBSERVICES&gt;&lt;WEBSERVICE NAME='…'&gt;&lt;URL/&gt;&lt;NAMESPACE/&gt;&lt;METHOD/&gt;&lt;INPUTPARAMETER/&gt;&lt;/WEBSERVICE&gt;&lt;/WEBSERVICES&gt;.
    /// The method takes the input XML as its one string parameter; the elements of its response are the output
    /// parameters.
    /// </summary>
    public class ALWebServiceInterfaceClass
    {
        private string m_TenantName;
        private string m_SolutionName;

        /// <summary>
        /// Keyed by the local name of each response element. A later call or a repeated name
        /// overwrites the earlier entry, and entries from earlier calls that a new response lacks
        /// stay in place.
        /// </summary>
        public Dictionary<string, WebServiceParamList> ListOfWSOutputParams = new Dictionary<string, WebServiceParamList>();

        public ALWebServiceInterfaceClass(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
        {
            m_TenantName = TenantName;
            m_SolutionName = SolutionName;
        }

        /// <summary>
        /// Calls the service; ResultXML is its response element, ErrorXML the SOAP fault it answered with. Null on
        /// success, the error XML otherwise.
        /// </summary>
        public string InvokeWebService(string WebServiceName, string InputXML, ref string ResultXML, ref string ErrorXML)
        {
            ALErrorCommon objErrorCommon = new ALErrorCommon();
            XmlDocument objConfigDoc = new XmlDocument();
            XmlDocument objResponseDoc = new XmlDocument();
            XmlNamespaceManager objNamespaces = new XmlNamespaceManager(objResponseDoc.NameTable);
            XmlElement objService = null;
            HttpWebRequest objRequest = null;
            HttpWebResponse objResponse = null;
            string strNamespace = null;
            string strMethod = null;
            byte[] arrBody = null;

            try
            {
                objConfigDoc.Load(ALCommon.GetSolutionConfigurationXMLPath(m_TenantName, m_SolutionName, "WebServiceInterface"));
                // The loop has no break, so when several entries share the NAME, the last one in
                // document order is used. The match is exact and case-sensitive.
                foreach (XmlElement objConfigured in objConfigDoc.SelectNodes("WEBSERVICES/WEBSERVICE"))
                {
                    if (objConfigured.GetAttribute("NAME") == WebServiceName)
                    {
                        objService = objConfigured;
                    }
                }
                if (objService == null)
                {
                    objErrorCommon.AppendError("ALWEBSERVICEINTERFACE_WEBSERVICE_NOT_CONFIGURED", GetType().ToString(), "InvokeWebService", "No web service named '" + WebServiceName + "' is configured.");
                    return objErrorCommon.ErrorCollectionXML;
                }
                // NAMESPACE, METHOD, INPUTPARAMETER and URL must all exist under the entry; if one
                // is missing, the call throws and the error is reported through the outer catch.
                strNamespace = objService.SelectSingleNode("NAMESPACE").InnerText.Trim();
                strMethod = objService.SelectSingleNode("METHOD").InnerText.Trim();
                // The method element sits in the configured namespace and holds one element, named
                // by INPUTPARAMETER, whose text is the escaped input, so the XML travels as a
                // string. For example, METHOD Run and INPUTPARAMETER Xml wrap the input as escaped
                // text inside Xml, inside Run. The method and parameter names are inserted
                // unescaped and must be valid XML names.
                arrBody = Encoding.UTF8.GetBytes(string.Format("<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'>" +
                    "<soap:Body><{0} xmlns='{1}'><{2}>{3}</{2}></{0}></soap:Body></soap:Envelope>",
                    strMethod, SecurityElement.Escape(strNamespace), objService.SelectSingleNode("INPUTPARAMETER").InnerText.Trim(), SecurityElement.Escape(InputXML)));

                objRequest = (HttpWebRequest)WebRequest.Create(objService.SelectSingleNode("URL").InnerText.Trim());
                objRequest.Method = "POST";
                objRequest.ContentType = "text/xml; charset=utf-8";
                // The SOAPAction is the namespace without trailing slashes, then a slash and the
                // method, in quotes: namespace urn:art/ and method Run give "urn:art/Run".
                objRequest.Headers.Add("SOAPAction", "\"" + strNamespace.TrimEnd('/') + "/" + strMethod + "\"");
                using (Stream objStream = objRequest.GetRequestStream())
                {
                    objStream.Write(arrBody, 0, arrBody.Length);
                }
                // When the server answered with an error status, its response is taken from the
                // exception so the body can still be read. With no response at all, such as a
                // connection failure, the exception goes on to the outer catch.
                try
                {
                    objResponse = (HttpWebResponse)objRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    // A SOAP fault comes back with status 500 and the fault in the body.
                    if (ex.Response == null)
                    {
                        throw;
                    }
                    objResponse = (HttpWebResponse)ex.Response;
                }
                using (objResponse)
                {
                    objResponseDoc.Load(objResponse.GetResponseStream());
                }
                // The soap prefix must be bound before any XPath below uses it, or
                // SelectSingleNode throws.
                objNamespaces.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                if (objResponseDoc.SelectSingleNode("soap:Envelope/soap:Body/soap:Fault", objNamespaces) != null)
                {
                    // A fault leaves ResultXML untouched and the return value null, so callers
                    // must test ErrorXML to tell a fault from success.
                    ErrorXML = objResponseDoc.SelectSingleNode("soap:Envelope/soap:Body/soap:Fault", objNamespaces).OuterXml;
                    return null;
                }
                // The first element in the Body is the response wrapper, for example RunResponse;
                // its child elements are the output parameters.
                XmlNode objResult = objResponseDoc.SelectSingleNode("soap:Envelope/soap:Body/*", objNamespaces);
                ResultXML = objResult.OuterXml;
                foreach (XmlNode objParameter in objResult.ChildNodes)
                {
                    // Text and whitespace nodes are skipped; InnerText flattens any nested
                    // elements into one string.
                    if (objParameter.NodeType == XmlNodeType.Element)
                    {
                        WebServiceParamList objParam = new WebServiceParamList();
                        objParam.ParameterName = objParameter.LocalName;
                        objParam.ParameterValue = objParameter.InnerText;
                        ListOfWSOutputParams[objParameter.LocalName] = objParam;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, from loading the configuration to parsing the response, becomes
                // error XML; ResultXML and ErrorXML keep whatever they held.
                objErrorCommon.AppendError("ALWEBSERVICEINTERFACE_INVOKEWEBSERVICE_EXCEPTION", GetType().ToString(), "InvokeWebService", ex, null);
                return objErrorCommon.ErrorCollectionXML;
            }
        }
    }
}
