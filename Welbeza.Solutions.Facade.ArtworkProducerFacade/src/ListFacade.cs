/*
 * Loads a list's configuration for the tenant, solution and widget and takes its SEARCH element,
 * adding the caller's session details if it has none. It then fills the placeholders registered
 * through AddFilter and runs the resulting search XML through
 * SearchConfiguration.GetHierarchialData, passing back its result and ListXML. The filters stay on
 * the instance across GetList calls.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The configured lists of the pages. A list configuration XML (&lt;ListName&gt;_ListConfiguration.xml of the
    /// solution or widget) holds &lt;LISTCONFIGURATION&gt;&lt;SEARCH&gt;…&lt;/SEARCH&gt;&lt;/LISTCONFIGURATION&gt;, whose
    /// placeholders ($NAME$) AddFilter fills; the search runs through the search web service.
    /// </summary>
    public class ListFacade : BaseFacade
    {
        private Dictionary<string, string> m_Filters = new Dictionary<string, string>();

        public ListFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
        }

        public void AddFilter(string PlaceHolder, string Value)
        {
            // Assigning by key means a repeated placeholder replaces its earlier value instead of
            // throwing, as Add would.
            m_Filters[PlaceHolder] = Value;
        }

        public string GetList(string SolutionName, string WidgetName, string ListName, ref string ListXML)
        {
            XmlDocument objConfigurationDoc = new XmlDocument();
            XmlNode objSearch = null;
            string strSearchXML = null;

            objConfigurationDoc.XmlResolver = null;
            objConfigurationDoc.Load(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, WidgetName, ListName + "_ListConfiguration"));
            objSearch = objConfigurationDoc.SelectSingleNode("LISTCONFIGURATION/SEARCH");
            // A SESSIONINFO written in the file is kept as it is. Only when it is absent is one
            // built from this facade's values and put first in SEARCH.
            if (objSearch.SelectSingleNode("SESSIONINFO") == null)
            {
                XmlElement objSessionInfo = objConfigurationDoc.CreateElement("SESSIONINFO");
                objSessionInfo.SetAttribute("Language", CurrentLanguage);
                objSessionInfo.SetAttribute("TenantName", TenantName);
                objSessionInfo.SetAttribute("UserID", UserID);
                objSessionInfo.SetAttribute("SessionID", SessionID);
                objSearch.PrependChild(objSessionInfo);
            }
            strSearchXML = objSearch.OuterXml;
            foreach (KeyValuePair<string, string> objFilter in m_Filters)
            {
                // The replacement is plain text over the whole serialized search, so a placeholder
                // matches anywhere, including inside attribute values. Each value is XML-escaped
                // first, for example "A&B" becomes "A&amp;B".
                strSearchXML = strSearchXML.Replace(objFilter.Key, SecurityElement.Escape(objFilter.Value));
            }
            return new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage).GetHierarchialData(strSearchXML, ref ListXML);
        }
    }
}
