using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Services.Engines;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALSearchWS.asmx: searches of the object manager. It takes no header: the user, tenant and language come from
    /// the search's SESSIONINFO.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "SearchSoap", Namespace = WebServiceNamespace.Value)]
    public class Search : WebService
    {
        [WebMethod]
        public string GetHierarchialData(string SearchInputXML, ref string SearchOutputXML)
        {
            return new WelbezaSearch().GetHierarchialData(SearchInputXML, ref SearchOutputXML);
        }
    }
}
