namespace Welbeza.WebServices.ALSearchWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of ALServices/ALSearchWS.asmx, the search service. It takes no header: the session travels in the SESSIONINFO of the search XML.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALSearchWS"); it is also the default.
    /// </summary>
    [WebServiceBinding(Name = "SearchSoap", Namespace = WebServiceNamespace.Value)]
    public class Search : SoapHttpClientProtocol
    {
        private const string Ns = WebServiceNamespace.Value;

        public Search()
        {
            this.Url = ALCommon.GetWebServiceURL("ALSearchWS");
        }

        [SoapDocumentMethod(Ns + "GetHierarchialData", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetHierarchialData(string SearchInputXML, ref string SearchOutputXML)
        {
            object[] results = this.Invoke("GetHierarchialData", new object[] { SearchInputXML, SearchOutputXML });
            SearchOutputXML = (string)results[1];
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "DoSearch", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DoSearch(string SearchInputXML, ref string SearchOutputXML)
        {
            object[] results = this.Invoke("DoSearch", new object[] { SearchInputXML, SearchOutputXML });
            SearchOutputXML = (string)results[1];
            return (string)results[0];
        }
    }
}
