/*
 * Reads one named lookup list from the tenant's XML file and returns its value elements wrapped in
 * a collection root. The constructor only stores the user, language and tenant, and each call
 * loads the file again.
 */
using System;
using System.Text;
using System.Xml;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// The tenant's named hierarchies (lookup lists such as RESOURCETYPE), kept in the tenant XML as
    /// CONFIGURATION/NAMEDHIERARCHIES/NAMEDHIERARCHY[@NAME]/NAMEDHIERARCHYVALUE/NAME.
    /// </summary>
    public class NamedHierarchy
    {
        private UInt64 m_UserID;
        private string m_Language;
        private string m_TenantName;

        public NamedHierarchy(UInt64 UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// The values of the named hierarchy as ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE. Returns null on
        /// success, the error XML when the tenant has no hierarchy of that name.
        /// </summary>
        public string GetLookupData(string NamedHierarchyName, out string LookupXML)
        {
            XmlDocument objTenantDoc = new XmlDocument();
            XmlNode objHierarchyNode = null;
            StringBuilder sbLookupXML = new StringBuilder("<ROOT><NAMEDHIERARCHYVALUECOLLECTION>");

            // Set before any work so that every error return, whether the name is not found or an
            // exception is thrown, leaves the caller with null rather than partial XML.
            LookupXML = null;
            try
            {
                // With no resolver, Load does not fetch DTDs or external entities that the file
                // refers to.
                objTenantDoc.XmlResolver = null;
                objTenantDoc.Load(ALCommon.GetTenantXMLPath(m_TenantName));
                foreach (XmlNode objHierarchy in objTenantDoc.SelectNodes("CONFIGURATION/NAMEDHIERARCHIES/NAMEDHIERARCHY"))
                {
                    // The loop has no break, so when several hierarchies share the name the last
                    // one in document order is used. A hierarchy without a NAME attribute never
                    // matches.
                    if (objHierarchy.Attributes["NAME"] != null && objHierarchy.Attributes["NAME"].Value == NamedHierarchyName)
                    {
                        objHierarchyNode = objHierarchy;
                    }
                }
                if (objHierarchyNode == null)
                {
                    return new OMError(OMErrorCodes.NAMEDHIERARCHY_NOT_FOUND, "Named hierarchy '" + NamedHierarchyName + "' not found.", OMErrorObjectType.NAMEDHIERARCHY,
                        NamedHierarchyName, OMErrorType.ERROR, null, null).Serialize(true);
                }
                // Each value is copied with its own markup through OuterXml. A hierarchy with no
                // values gives an empty collection, which still counts as success.
                foreach (XmlNode objValue in objHierarchyNode.SelectNodes("NAMEDHIERARCHYVALUE"))
                {
                    sbLookupXML.Append(objValue.OuterXml);
                }
                sbLookupXML.Append("</NAMEDHIERARCHYVALUECOLLECTION></ROOT>");
                LookupXML = sbLookupXML.ToString();
                return null;
            }
            catch (Exception ex)
            {
                // A missing or malformed tenant file lands here and is reported as an exception
                // with its message, not as not found.
                return new OMError(OMErrorCodes.NAMEDHIERARCHY_READ_FAILED, ex.Message, OMErrorObjectType.NAMEDHIERARCHY, NamedHierarchyName,
                    OMErrorType.EXCEPTION, ex, null).Serialize(true);
            }
        }
    }
}
