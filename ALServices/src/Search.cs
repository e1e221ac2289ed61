using System;
using System.Text;
using System.Xml;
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

        /// <summary>
        /// The flat searches (GetData: FILTERLIST/FILTER with FIELDNAME, FIELDVALUE, NAVIGATIONPATH) of a SEARCH, or of each
        /// SEARCH of &lt;INPUTXML&gt;&lt;SESSIONINFO/&gt;&lt;SEARCHCOLLECTION&gt;, each for the SESSIONINFO's user and tenant;
        /// answers &lt;SEARCHOUTPUTXML&gt; with their results.
        /// </summary>
        [WebMethod]
        public string DoSearch(string SearchInputXML, ref string SearchOutputXML)
        {
            XmlDocument objInputDoc = new XmlDocument();
            StringBuilder sbOutput = new StringBuilder("<SEARCHOUTPUTXML>");
            string strResult = null;
            string strError = null;
            objInputDoc.XmlResolver = null;
            objInputDoc.LoadXml(SearchInputXML);
            XmlNode objSession = objInputDoc.SelectSingleNode("//SESSIONINFO");
            foreach (XmlElement objSearch in objInputDoc.SelectNodes("/SEARCH | /*/SEARCHCOLLECTION/SEARCH"))
            {
                if (objSearch.SelectSingleNode("SESSIONINFO") == null && objSession != null)
                {
                    objSearch.AppendChild(objSession.Clone());
                }
                strError = new WelbezaSearch().DoSearch(objSearch.OuterXml, ref strResult);
                if (strError != null)
                {
                    return strError;
                }
                sbOutput.Append(strResult);
            }
            SearchOutputXML = sbOutput.Append("</SEARCHOUTPUTXML>").ToString();
            return null;
        }
    }
}
