using System;
using Welbeza.WebServices.ALSearchWS;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Searches through the search web service (ALSearchWS); the search XML carries the session in its SESSIONINFO.
    /// </summary>
    public class SearchConfiguration : BaseFacade
    {
        public SearchConfiguration(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public string GetHierarchialData(string SearchInputXML, ref string SearchOutputXML)
        {
            return new Search().GetHierarchialData(SearchInputXML, ref SearchOutputXML);
        }

        public string DoSearch(string SearchInputXML, ref string SearchOutputXML)
        {
            return new Search().DoSearch(SearchInputXML, ref SearchOutputXML);
        }
    }
}
