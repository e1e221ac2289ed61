/*
 * Creates a per-user work-area section and writes configuration XML onto sections, by running
 * entity searches and building XML in memory. CreateUserWorkArea chains searches for an existing
 * work area, the user's login name, the "My Files" section with its vault, and the SP_USERWORKAREA
 * policy. It then connects as the system user, impersonates the logged-in user and creates a child
 * section of "My Files" under that identity. SetSectionConfiguration hands a fresh OperationQueue
 * to SetConfigurationToSectionHierarchy, which queues one BATCHUPDATE for the permitted sections,
 * and executes the queue only when an operation was added. The instance fields SearchObj,
 * ErrorXML, OperObj and ALErrorLocalObj are shared between these methods, and each call reassigns
 * them.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines.InfrastructureEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        #region Public methods
        /// <summary>
        /// Returns null when the work area already exists or was just created, otherwise an error
        /// collection XML string. Each lookup step returns early on failure, so a later step never
        /// runs with a value an earlier step could not find. The final result is whatever
        /// CreateSection returns.
        /// </summary>
        public string CreateUserWorkArea()
        {
            string Error = null, DetailsXml = null, LoginName = null, SystemWorkAreaID = null;
            XmlDocument XmlDocObj = null;
            XmlNode CopyOfSectionNode = null, SectionNode = null;
            string LogedInUserLoginName = null, SecurityPolicyID = null, VaultID = null;
            XmlNode UserNode = null, SPNode = null;
            StringBuilder PathStringBuilderObj = null;

            try
            {
                XmlDocObj = new XmlDocument();
                PathStringBuilderObj = new StringBuilder();

                // First search only checks whether this user already has a work area, so one
                // result is enough and MaxResultSize is 1.
                SearchObj = new SearchHelper(this.UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");
                // The filter goes through the USER_WORKAREA relation, which is the same relation
                // the new section is given below, so a section created by an earlier call is found
                // here.
                SearchObj.AddFilter("USERID", "EQUALTO", this.UserID.ToString(), false, "SECTION.USER_WORKAREA");

                SearchObj.AddFields("SECTIONID", "SECTION");

                DetailsXml = null;
                // DoSearch fills DetailsXml through the ref parameter. A non-null return is
                // treated as error XML and is wrapped into this engine's error collection.
                ErrorXML = SearchObj.DoSearch(ref DetailsXml);
                if (ErrorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RETRIEVINGUSERWORKAREAFAILED", this.GetType().ToString(),
                            "CreateUserWorkArea", null, ErrorXML);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                // LoadXml replaces the whole content of XmlDocObj, which lets one document object
                // be reused for every search result in this method.
                XmlDocObj.LoadXml(DetailsXml);
                CopyOfSectionNode = XmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                // Any existing work-area section ends the call with success, so calling this
                // method again does not add a second section.
                if (CopyOfSectionNode != null)
                {
                    // Return as success since the user work area has been created ealier
                    return null;
                }

                // Second search reads the caller's LOGINNAME, which becomes both the new section's
                // NAME and the last segment of its PATH.
                SearchObj = new SearchHelper(this.UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "USERID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("USER", "ENTITY");
                SearchObj.AddFilter("USERID", "EQUALTO", this.UserID.ToString(), false, "USER");

                SearchObj.AddFields("LOGINNAME", "USER");

                DetailsXml = null;
                ErrorXML = SearchObj.DoSearch(ref DetailsXml);
                if (ErrorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", this.GetType().ToString(),
                            "CreateUserWorkArea", null, ErrorXML);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                XmlDocObj.LoadXml(DetailsXml);
                UserNode = XmlDocObj.SelectSingleNode("USERCOLLECTION/USER");
                if (UserNode != null)
                {
                    // Assumes that every USER row the search returns carries a LOGINNAME child,
                    // because AddFields requested that field.
                    LogedInUserLoginName = UserNode.SelectSingleNode("LOGINNAME").InnerText;
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_LOGEDINUSERNOTFOUND", this.GetType().ToString(),
                            "CreateUserWorkArea", null, null);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                // Third search finds the system "My Files" section by its exact PATH. ENTITY
                // returns the section's own fields, and VAULTID is read through the
                // VAULT_ROOTSECTION relation.
                SearchObj = new SearchHelper(this.UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("PATH", "EQUALTO", "My Files", false, "SECTION");

                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("VAULTID", "SECTION.VAULT_ROOTSECTION");

                DetailsXml = null;
                ErrorXML = SearchObj.DoSearch(ref DetailsXml);
                if (ErrorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RETRIEVINGWORKAREAFAILED", this.GetType().ToString(),
                            "CreateUserWorkArea", null, ErrorXML);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                XmlDocObj.LoadXml(DetailsXml);
                CopyOfSectionNode = XmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (CopyOfSectionNode != null)
                {
                    SystemWorkAreaID = CopyOfSectionNode.SelectSingleNode("SECTIONID").InnerText;
                    PathStringBuilderObj.AppendFormat("My Files\\{0}", LogedInUserLoginName);
                    // The vault ID is nested under the relation element, so the XPath walks
                    // VAULT_ROOTSECTION/VAULT/VAULTID.
                    VaultID = CopyOfSectionNode.SelectSingleNode("VAULT_ROOTSECTION/VAULT/VAULTID").InnerText;
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SYSTEMWORKAREANOTFOUND", this.GetType().ToString(),
                           "CreateUserWorkArea", null, null);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                // Fourth search looks up the policy named SP_USERWORKAREA by name. Its ID is
                // attached to the new section through SECTION_SECURITYPOLICY.
                SearchObj = new SearchHelper(this.UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECURITYPOLICYID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECURITYPOLICY", "ENTITY");
                SearchObj.AddFilter("POLICYNAME", "EQUALTO", "SP_USERWORKAREA", false, "SECURITYPOLICY");
                SearchObj.AddFields("SECURITYPOLICYID", "SECURITYPOLICY");

                DetailsXml = null;
                ErrorXML = SearchObj.DoSearch(ref DetailsXml);
                if (ErrorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYREAFAILED", this.GetType().ToString(),
                            "CreateUserWorkArea", null, ErrorXML);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                XmlDocObj.LoadXml(DetailsXml);
                SPNode = XmlDocObj.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY");
                if (SPNode != null)
                {
                    SecurityPolicyID = SPNode.SelectSingleNode("SECURITYPOLICYID").InnerText;
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYFORUSERWORKAREANOTFOUND",
                            this.GetType().ToString(), "CreateUserWorkArea", null, null);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                // InfrastructureEngineClass supplies the system connection. Both credentials are
                // passed through ALCommon.Encrypt before SystemConnect receives them, and the
                // impersonation token comes back through the ref parameter.
                InfrastructureEngineClass IEObj = new InfrastructureEngineClass(0, 0, null, null);
                string UserName = Welbeza.ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER");
                string Password = Welbeza.ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER");
                string ImpersonationToken = null;

                ErrorXML = IEObj.SystemConnect(UserName, Password, ref ImpersonationToken);
                if (ErrorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_FAILEDTOCONNECTASSYSTEMUSER", this.GetType().ToString(),
                        "CreateUserWorkArea", null, ErrorXML);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                LoginName = null;
                ulong ImpersonatingUserID = 0;
                // The logged-in user is impersonated with the token, the tenant, the local machine
                // IP, "INTERNAL" and the caller identity. Any error here ends the method with
                // FAILEDTOIMPERSONATEASADMIN.
                ErrorXML = IEObj.ImpersonateUser(LogedInUserLoginName, this.TenantName, ImpersonationToken, Welbeza.ALCommon.GetLocalMachineIPAddress(),
                        "INTERNAL", CommonFunctions.GetCallerIdentity(), ref ImpersonatingUserID, ref LoginName);

                if (ErrorXML == null)
                {
                    XmlDocObj = new XmlDocument();
                    // On success LoginName holds XML and not a plain name. The USER/USERID it
                    // contains overwrites the ImpersonatingUserID value returned through the ref
                    // parameter.
                    XmlDocObj.LoadXml(LoginName);
                    if (XmlDocObj.SelectSingleNode("USER/USERID") != null)
                    {
                        ImpersonatingUserID = Convert.ToUInt64(XmlDocObj.SelectSingleNode("USER/USERID").InnerText);
                    }
                    else
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_FAILEDTOIMPERSONATEASADMIN", this.GetType().ToString(),
                        "CreateUserWorkArea", null, null);
                        Error = this.ALEngineErrorObj.ErrorCollectionXML;
                        return Error;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_FAILEDTOIMPERSONATEASADMIN", this.GetType().ToString(),
                        "CreateUserWorkArea", null, ErrorXML);
                    Error = this.ALEngineErrorObj.ErrorCollectionXML;
                    return Error;
                }

                // The section is created through a separate Section instance built with the
                // impersonated user ID, so CreateSection runs under that identity and not under
                // this instance's UserID.
                Section SectionObj = new Section(ImpersonatingUserID, "English", this.TenantName);
                XmlDocObj = new XmlDocument();

                // prepare section xml                
                SectionNode = XmlDocObj.CreateElement("SECTION");

                XmlNode TempNode = XmlDocObj.CreateElement("NAME");
                TempNode.InnerText = LogedInUserLoginName;
                SectionNode.AppendChild(TempNode);

                TempNode = XmlDocObj.CreateElement("PATH");
                TempNode.InnerText = PathStringBuilderObj.ToString();
                SectionNode.AppendChild(TempNode);

                // New work areas start as live, with MARKEDASDELETED set to 0, and as non-root
                // sections, with ISROOTSECTION set to 0.
                TempNode = XmlDocObj.CreateElement("MARKEDASDELETED");
                TempNode.InnerText = "0";
                SectionNode.AppendChild(TempNode);

                TempNode = XmlDocObj.CreateElement("ISROOTSECTION");
                TempNode.InnerText = "0";
                SectionNode.AppendChild(TempNode);

                // Relations
                TempNode = XmlDocObj.CreateElement("SECTION_OWNER");
                ((XmlElement)TempNode).SetAttribute("TYPE", "RELATION");
                // The owner is this instance's UserID, which is the user the work area belongs to,
                // not the impersonated ID.
                TempNode.InnerText = this.UserID.ToString();
                SectionNode.AppendChild(TempNode);

                TempNode = XmlDocObj.CreateElement("SECTION_SECURITYPOLICY");
                ((XmlElement)TempNode).SetAttribute("TYPE", "RELATION");
                TempNode.InnerText = SecurityPolicyID;
                SectionNode.AppendChild(TempNode);

                // PARENTID TRUE marks the relation value as the ID of a parent entity. Here that
                // parent is the vault found with "My Files".
                TempNode = XmlDocObj.CreateElement("SECTION_VAULT");
                ((XmlElement)TempNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)TempNode).SetAttribute("PARENTID", "TRUE");
                TempNode.InnerText = VaultID;
                SectionNode.AppendChild(TempNode);

                // The "My Files" section becomes the parent, which matches the "My Files\<login>"
                // path built earlier.
                TempNode = XmlDocObj.CreateElement("SECTION_SUBSECTION");
                ((XmlElement)TempNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)TempNode).SetAttribute("PARENTID", "TRUE");
                TempNode.InnerText = SystemWorkAreaID;
                SectionNode.AppendChild(TempNode);

                // This relation is the one the first search filters on, and it is what makes later
                // calls return early.
                TempNode = XmlDocObj.CreateElement("USER_WORKAREA");
                ((XmlElement)TempNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)TempNode).SetAttribute("PARENTID", "TRUE");
                TempNode.InnerText = this.UserID.ToString();
                SectionNode.AppendChild(TempNode);

                DetailsXml = SectionNode.OuterXml;

                // CreateSection receives the XML by ref. Its error string, or null on success, is
                // passed straight back to the caller.
                ErrorXML = SectionObj.CreateSection(ref DetailsXml);

                return ErrorXML;
            }
            catch (Exception e)
            {
                // The exception is logged as its own XML through ExceptionTracing, but the caller
                // receives the error collection, which holds the USERWORKAREACREATIONFAILED entry.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERWORKAREACREATIONFAILED", this.GetType().ToString(), "CreateUserWorkArea", e, null);
                Error = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, Error);
                Error = ALEngineErrorObj.ErrorCollectionXML;
                return Error;
            }
        }

        /// <summary>
        /// Queues configuration updates for the section named by SectionID and, when Level is
        /// SubSection, for sections below it, then executes the queue. On success it returns the
        /// error collection of whichever ALErrorLocalObj is current, which holds no appended error
        /// in that case.
        /// </summary>
        public string SetSectionConfiguration(ulong SectionID, string ConfigurationXml, DAM_AssetDescriptorLevel Level)
        {
            string ResultXML = null;
            XPathDocument XPathDocObj = null;
            XPathNavigator XPathNavigatorObj = null;
            XPathNodeIterator XPathNodeIteratorObj = null;
            try
            {
                // A fresh queue per call means only operations added by
                // SetConfigurationToSectionHierarchy during this call are executed.
                QMQueueObj = new OperationQueue(true);
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                ALErrorLocalObj = new Welbeza.ALErrorCommon();

                // SetConfigurationToSectionHierarchy creates a new ALErrorLocalObj itself, so the
                // object made above is replaced. Errors appended later in this method go to the
                // new instance.
                ErrorXML = SetConfigurationToSectionHierarchy(SectionID, ConfigurationXml, Level, ref QMQueueObj);

                if (ErrorXML == null)
                {
                    OperationXML = QMQueueObj.Xml;

                    XPathDocObj = new XPathDocument(new StringReader(OperationXML));
                    XPathNavigatorObj = XPathDocObj.CreateNavigator();
                    // The queue's XML is counted for OPERATION elements. Zero happens when no
                    // section passed the permission check, and then Execute is skipped and the
                    // call counts as a success.
                    XPathNodeIteratorObj = XPathNavigatorObj.Select("descendant::OPERATION");
                    if (XPathNodeIteratorObj.Count > 0)
                    {
                        // OMIObj.Execute runs every queued operation. Its non-null return is
                        // wrapped as UPDATIONFAILED.
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            ALErrorLocalObj.AppendError("DAMENGINE_SECTION_UPDATIONFAILED", this.GetType().ToString(), "SetSectionConfiguration", null, ErrorXML);
                            ResultXML = ALErrorLocalObj.ErrorCollectionXML;
                            return ResultXML;
                        }
                    }
                }
                else
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_SECTION_UPDATIONFAILED", this.GetType().ToString(), "SetSectionConfiguration", null, ErrorXML);
                    return ALErrorLocalObj.ErrorCollectionXML;
                }
            }
            catch (Exception exc)
            {
                ALErrorLocalObj.AppendError("DAMENGINE_SECTION_SETSECTIONCONFIGURATION_EXCEPTION",
                    this.GetType().ToString(), "SetSectionConfiguration", exc, ResultXML);
                ResultXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(this.TenantName, ResultXML);
                return ResultXML;
            }
            // Reached on success, including the case where nothing was queued.
            return ALErrorLocalObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Reads the section's PATH and then finds the sections at that path, plus the
        /// path-prefixed ones when Level is SubSection. Only sections where the caller holds
        /// DW_CREATE_PERMISSION are kept, and one BATCHUPDATE covering them is added to the
        /// caller's queue. The queue is not executed here.
        /// </summary>
        internal string SetConfigurationToSectionHierarchy(ulong SectionID, string ConfigurationXml, DAM_AssetDescriptorLevel Level,
                            ref OperationQueue OperationQueueObj)
        {
            string DetailsXml = null;
            StringBuilder PathStringBuilderObj = null;
            XmlNodeList XmlNodeListObj = null;
            string UserXml = null, SectionXml = null;
            XmlDocument UserXmlDocObj = null, SectionXmLDocObj = null;
            XmlNode SectionNode = null, UserNode = null, SPNode = null;
            string OwnerID = null, SPDetails = null;
            StringBuilder InputXmlStringBuilderObj = null, SectionIDStringBuilderObj = null, SectionIDSB = null;
            string Comma = null;

            try
            {
                ALErrorLocalObj = new Welbeza.ALErrorCommon();
                InputXmlStringBuilderObj = new StringBuilder(1000);
                SectionIDStringBuilderObj = new StringBuilder(1000);

                // First search fetches the target section by ID. Only its PATH is used afterwards.
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");

                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("NAME", "SECTION");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                UserXml = null;
                ErrorXML = SearchObj.DoSearch(ref UserXml);
                if (ErrorXML != null)
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED",
                                this.GetType().ToString(), "SetConfigurationToSectionHierarchy", null, ErrorXML);
                    DetailsXml = ALErrorLocalObj.ErrorCollectionXML;
                    return DetailsXml;
                }

                UserXmlDocObj = new XmlDocument();
                UserXmlDocObj.LoadXml(UserXml);
                UserNode = UserXmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (UserNode != null)
                {
                    PathStringBuilderObj = new StringBuilder();
                    PathStringBuilderObj.AppendFormat("{0}", UserNode.SelectSingleNode("PATH").InnerText);
                    SectionIDSB = new StringBuilder();
                    SectionIDSB.AppendFormat("{0}\\", PathStringBuilderObj);
                }

                // Unlike the first search, no MaxResultSize is set here, because many sections can
                // match.
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("PATH", "EQUALTO", PathStringBuilderObj.ToString(), false, "SECTION");

                if (Level == DAM_AssetDescriptorLevel.SubSection)
                {
                    // The STARTSWITH filter on the path prefix is added only for the SubSection
                    // level. Any other level keeps just the exact PATH filter.
                    SearchObj.AddFilter("PATH", "STARTSWITH", SectionIDSB.ToString(), false, "SECTION");
                }

                SearchObj.AddFields("SECTIONID", "SECTION", true, false);
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                SectionXml = null;
                ErrorXML = SearchObj.DoSearch(ref SectionXml);
                if (ErrorXML != null)
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED",
                                this.GetType().ToString(), "SetConfigurationToSectionHierarchy", null, ErrorXML);
                    DetailsXml = ALErrorLocalObj.ErrorCollectionXML;
                    return DetailsXml;
                }

                SectionXmLDocObj = new XmlDocument();
                SectionXmLDocObj.LoadXml(SectionXml);

                // Each SECTIONID node's parent is its SECTION row, which is why the owner and
                // policy are read through ParentNode.
                XmlNodeListObj = SectionXmLDocObj.DocumentElement.SelectNodes("SECTION/SECTIONID");
                Comma = "";

                foreach (XmlNode XmlNodeObj in XmlNodeListObj)
                {
                    // The owner ID and the policy details feed the permission check for this row.
                    SectionNode = XmlNodeObj.ParentNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

                    if (SectionNode != null)
                    {
                        OwnerID = SectionNode.InnerText;
                    }
                    SPNode = XmlNodeObj.ParentNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    if (SPNode != null)
                    {
                        SPDetails = SPNode.SelectSingleNode("POLICYDETAILS").InnerXml;
                    }

                    // IsAccessAllowed decides from the owner and the policy XML whether
                    // DW_CREATE_PERMISSION is granted. Rows that fail the check are left out of
                    // the update.
                    if (IsAccessAllowed(OwnerID, SPDetails, "DW_CREATE_PERMISSION"))
                    {
                        // Builds a comma-separated ID list such as "12,15,20". Comma is empty
                        // before the first entry, so the list never starts with a comma.
                        SectionIDStringBuilderObj.AppendFormat("{0}{1}", Comma, XmlNodeObj.InnerText);
                        Comma = ",";
                    }
                }

                // With no permitted section nothing is queued, and the empty error collection is
                // returned as success.
                if (!string.IsNullOrEmpty(SectionIDStringBuilderObj.ToString()))
                {
                    // Loading ConfigurationXml into an element makes it parse as an XML fragment,
                    // so malformed input throws here. A null value becomes empty, and
                    // PreserveWhitespace keeps whitespace inside the fragment.
                    XmlDocument ConfigurationDocObj = new XmlDocument();
                    ConfigurationDocObj.PreserveWhitespace = true;
                    XmlNode ConfigurationNode = ConfigurationDocObj.CreateElement("CONFIGURATIONXML");
                    ConfigurationNode.InnerXml = ConfigurationXml ?? string.Empty;

                    InputXmlStringBuilderObj.Append("<ENTITYCOLLECTION>");
                    // The batch filter selects SECTIONID IN (list) with
                    // AuthorizationRequired='TRUE'. The parsed configuration fragment is inserted
                    // as raw markup inside CONFIGURATIONXML.
                    InputXmlStringBuilderObj.AppendFormat("<SECTION AuthorizationRequired='TRUE'>\r\n                                                        <FILTERLIST>\r\n                                                            <FILTER>\r\n\t                                                            <EXPRESSION>SECTIONID</EXPRESSION>\r\n\t                                                            <OPERATOR>IN</OPERATOR>\r\n\t                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>\r\n\t                                                            <ISCASESENSITIVE>NO</ISCASESENSITIVE>\r\n                                                            </FILTER>\r\n                                                        </FILTERLIST>\r\n                                                        <CONFIGURATIONXML>{1}</CONFIGURATIONXML>\r\n                                                      </SECTION>", SectionIDStringBuilderObj.ToString(), ConfigurationNode.InnerXml);
                    InputXmlStringBuilderObj.Append("</ENTITYCOLLECTION>");

                    // The update is wrapped as an ENTITY/BATCHUPDATE operation whose INPUTXML
                    // parameter holds the whole collection. It is only added to the queue, and the
                    // caller executes it.
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", InputXmlStringBuilderObj.ToString());

                    OperationQueueObj.AddOperation(OperObj);
                }

                return ALErrorLocalObj.ErrorCollectionXML;
            }
            catch (Exception e)
            {
                // Exceptions propagate to the caller. SetSectionConfiguration catches them and
                // turns them into SETSECTIONCONFIGURATION_EXCEPTION.
                throw e;
            }
        }

        /// <summary>
        /// Queues an ENTITY/UPDATE for exactly one section, made of SECTIONID plus
        /// CONFIGURATIONXML, with no search and no permission check. The caller owns the queue and
        /// executes it. Because the configuration is set as InnerXml and there is no try block, a
        /// malformed fragment throws straight to the caller.
        /// </summary>
        internal void AddOperationToUpdateConfiguration(ulong SectionID, string ConfigurationXml, ref OperationQueue OperationQueueObj)
        {
            XmlDocument XmlDocObj = null;
            XmlNode RootNode = null;
            XmlNode SectionIDNode = null;
            XmlNode ConfigurationXmlNode = null;
            string Xml = null;

            XmlDocObj = new XmlDocument();
            RootNode = XmlDocObj.CreateElement("SECTION");
            XmlDocObj.AppendChild(RootNode);

            // The empty namespace URI keeps SECTIONID and CONFIGURATIONXML unqualified, like the
            // other XML this class builds.
            SectionIDNode = XmlDocObj.CreateNode(XmlNodeType.Element, "SECTIONID", "");
            SectionIDNode.InnerText = SectionID.ToString();
            RootNode.AppendChild(SectionIDNode);

            ConfigurationXmlNode = XmlDocObj.CreateNode(XmlNodeType.Element, "CONFIGURATIONXML", "");
            ConfigurationXmlNode.InnerXml = ConfigurationXml;
            RootNode.AppendChild(ConfigurationXmlNode);

            Xml = RootNode.OuterXml;

            OperObj = new Operation("ENTITY", "UPDATE");
            OperObj.AddParameter("INPUTXML", Xml);

            OperationQueueObj.AddOperation(OperObj);
        }

        /// <summary>
        /// Delegates to the overload that also has an out error parameter. That out value is
        /// discarded, and only the overload's return value and AccessRightXML reach the caller.
        /// </summary>
        public string GetMaxAccessRight(string SectionIDListXML, ref string AccessRightXML)
        {
            string ResultXML = null;
            string ErrorXml = null;

            try
            {
                ResultXML = GetMaxAccessRight(SectionIDListXML, out ErrorXml, ref AccessRightXML);
            }
            catch (Exception exc)
            {
                // Only exceptions are converted to an error collection here, using the current
                // ALErrorLocalObj instance, and the result is also logged for the tenant.
                ALErrorLocalObj.AppendError("DAMENGINE_SECTION_GETMAXACCESSRIGHT_EXCEPTION",
                    this.GetType().ToString(), "GetMaxAccessRight", exc, ResultXML);
                ResultXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(this.TenantName, ResultXML);
                return ResultXML;
            }
            return ResultXML;
        }

        #endregion        
    }    
}
