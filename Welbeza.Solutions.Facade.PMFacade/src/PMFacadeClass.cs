using System;
using Welbeza.ProcessManager;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.PMFacade
{
    /// <summary>
    /// The workflow processes of the process manager (020).
    /// </summary>
    public class PMFacadeClass : BaseFacade
    {
        public PMFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// The process &lt;WORKFLOWPROCESS&gt; with the attributes of AttributesXML and the related objects of
        /// AssociationXML (&lt;ASSOCIATION&gt;&lt;PROCESS_ACTIVITY Type='RELATION'&gt;…).
        /// </summary>
        public string GetProcess(string ProcessID, string AssociationXML, string AttributesXML, ref string ProcessXML)
        {
            return new ProcessManagerClass(Convert.ToUInt64(SessionID), Convert.ToUInt64(UserID), CurrentLanguage, TenantName)
                .GetProcess(Convert.ToUInt64(ProcessID), AssociationXML, AttributesXML, out ProcessXML);
        }
    }
}
