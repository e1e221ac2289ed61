using System;
using System.Collections.Generic;
using System.Xml;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.UGMEngine
{
    /// <summary>
    /// Groups: the groups a user belongs to, directly (GROUP_USER) and through the groups that hold those groups
    /// (GROUP_SUBGROUP, parent group to sub group).
    /// </summary>
    public class GroupEngine : ALBaseEngine
    {
        public GroupEngine(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Answers &lt;GROUPCOLLECTION&gt;&lt;GROUP&gt;&lt;GROUPID/&gt;&lt;GROUPNAME/&gt;&lt;/GROUP&gt;…&lt;/GROUPCOLLECTION&gt;: the
        /// user's own groups and, level by level, every group above them. A user in no group gets an empty
        /// GROUPCOLLECTION. Returns null on success, error XML otherwise.
        /// </summary>
        public string GetHierarchyForUser(string UserIDToRead, ref string GroupHierarchyXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objOutputDoc = new XmlDocument();
            List<string> listFound = new List<string>();
            List<string> listLevel = new List<string>();
            string strErrorXML = null;

            try
            {
                objOutputDoc.AppendChild(objOutputDoc.CreateElement("GROUPCOLLECTION"));
                strErrorXML = ReadGroups("USERID", UserIDToRead, "GROUP.GROUP_USER", objOutputDoc, listFound, listLevel);
                while (strErrorXML == null && listLevel.Count > 0)
                {
                    string strLevel = string.Join(",", listLevel.ToArray());
                    listLevel.Clear();
                    strErrorXML = ReadGroups("GROUPID", strLevel, "GROUP.GROUP_SUBGROUP", objOutputDoc, listFound, listLevel);
                }
                if (strErrorXML != null)
                {
                    objError.AppendError("UGMENGINE_GROUP_GROUPREADFAILED", GetType().ToString(), "GetHierarchyForUser", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                GroupHierarchyXML = objOutputDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                objError.AppendError("UGMENGINE_GROUP_GETHIERARCHYFORUSERFAILED", GetType().ToString(), "GetHierarchyForUser", ex, null);
                ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
                return objError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Adds to the output the groups related through RelationshipPath to the objects whose Field is among
        /// Values (comma separated), each once; the groups not seen before go into NewGroupIDs.
        /// </summary>
        private string ReadGroups(string Field, string Values, string RelationshipPath, XmlDocument OutputDoc, List<string> FoundGroupIDs, List<string> NewGroupIDs)
        {
            SearchHelper objSearch = new SearchHelper(UserID, Language, TenantName);
            XmlDocument objResultDoc = new XmlDocument();
            string strResultXML = null;
            string strErrorXML = null;

            objSearch.Init("GROUP", "ENTITY");
            objSearch.AuthorizationRequired = false;
            objSearch.AddFilter(Field, "IN", Values, false, RelationshipPath);
            objSearch.AddFields("GROUPNAME", "GROUP");
            strErrorXML = objSearch.DoSearch(ref strResultXML);
            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            objResultDoc.LoadXml(strResultXML);
            foreach (XmlNode objGroup in objResultDoc.SelectNodes("GROUPCOLLECTION/GROUP"))
            {
                string strGroupID = objGroup.SelectSingleNode("GROUPID").InnerText;
                if (!FoundGroupIDs.Contains(strGroupID))
                {
                    FoundGroupIDs.Add(strGroupID);
                    NewGroupIDs.Add(strGroupID);
                    OutputDoc.DocumentElement.AppendChild(OutputDoc.ImportNode(objGroup, true));
                }
            }
            return null;
        }
    }
}
