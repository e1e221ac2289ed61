/*
 * Typed client of the document consolidation service, with one call each for Word, Excel and PDF
 * documents. All three take a source folder and a path and return the service's string result. No
 * SOAP header is declared, so nothing of the caller's session travels with these calls, and Url
 * must be set before use.
 */
namespace Welbeza.WebServices.ALMSOfficeProcessorWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of ALServices/ALMSOfficeProcessorWS.asmx, the consolidation of reviewed Word, Excel and PDF documents.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS").
    /// </summary>
    [WebServiceBinding(Name = "ALMSOfficeProcessorWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALMSOfficeProcessorWS : SoapHttpClientProtocol
    {
        /// <summary>
        /// Const so it can appear in the attribute arguments below; each action is this value plus
        /// the method name.
        /// </summary>
        private const string Ns = WebServiceNamespace.Value;

        [SoapDocumentMethod(Ns + "ConsolidateWordDocument", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ConsolidateWordDocument(string SourceFolder, string SourcePath)
        {
            return (string)this.Invoke("ConsolidateWordDocument", new object[] { SourceFolder, SourcePath })[0];
        }

        [SoapDocumentMethod(Ns + "ConsolidateExcelSpreadSheet", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ConsolidateExcelSpreadSheet(string SourceFolder, string SourcePath)
        {
            return (string)this.Invoke("ConsolidateExcelSpreadSheet", new object[] { SourceFolder, SourcePath })[0];
        }

        [SoapDocumentMethod(Ns + "ConsolidatePDFDocument", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ConsolidatePDFDocument(string SourceFolder, string SourcePath)
        {
            return (string)this.Invoke("ConsolidatePDFDocument", new object[] { SourceFolder, SourcePath })[0];
        }
    }
}
