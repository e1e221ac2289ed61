using System;
using System.Xml;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.UGMEngine
{
    /// <summary>
    /// Users and their groups: whether a user is an administrator, that is a member of the ADMINISTRATORS group
    /// (GROUP_USER). Membership through a sub group is found with GroupEngine.GetHierarchyForUser.
    /// </summary>
    public class UserGroup : ALBaseEngine
    {
        public const string AdministratorsGroupName = "ADMINISTRATORS";

        public UserGroup(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Sets IsAdmin to whether the user UserIDToCheck belongs to the ADMINISTRATORS group (the name compared
        /// without case). Returns null on success, error XML otherwise (IsAdmin is then left as it was).
        /// </summary>
        public string IsUserAdmin(UInt64 UserIDToCheck, ref bool IsAdmin)
        {
            ALEngineError objError = new ALEngineError();
            SearchHelper objSearch = null;
            XmlDocument objResultDoc = null;
            string strResultXML = null;
            string strErrorXML = null;

            try
            {
                objSearch = new SearchHelper(UserID, Language, TenantName);
                objSearch.Init("GROUP", "ENTITY");
                objSearch.AuthorizationRequired = false;
                objSearch.AddFilter("GROUPNAME", "EQUALTO", AdministratorsGroupName, false, "GROUP");
                objSearch.AddFilter("USERID", "EQUALTO", UserIDToCheck.ToString(), false, "GROUP.GROUP_USER");
                objSearch.AddFields("GROUPNAME", "GROUP");
                strErrorXML = objSearch.DoSearch(ref strResultXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("UGMENGINE_USERGROUP_GROUPREADFAILED", GetType().ToString(), "IsUserAdmin", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objResultDoc = new XmlDocument();
                objResultDoc.LoadXml(strResultXML);
                IsAdmin = objResultDoc.SelectSingleNode("GROUPCOLLECTION/GROUP") != null;
                return null;
            }
            catch (Exception ex)
            {
                objError.AppendError("UGMENGINE_USERGROUP_ISUSERADMINFAILED", GetType().ToString(), "IsUserAdmin", ex, null);
                ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
                return objError.ErrorCollectionXML;
            }
        }
    }
}
