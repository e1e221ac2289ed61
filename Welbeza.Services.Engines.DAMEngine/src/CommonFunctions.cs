#region Class Description
/*********************************************************************************************
Class Name		: CommonFunctions
Parent Class	: ALBaseEngine 
Purpose			: To include all common functions
***********************************************************************************************/
#endregion

#region User Namespaces
using System;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using System.Data;
using System.Diagnostics;
using System.Collections;
using MEDIAPROCESSORWRAPPERLib;
using System.IO.Compression;
using System.Collections.Specialized;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.SubscriptionEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
using System.Collections.Generic;
#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Shared helpers for the DAM engine. Most of them follow one pattern: build an Operation, or
    /// raw search XML, for the object manager; send it through OMInterface, TMEngine, SearchHelper
    /// or MediaServerOperations; then report the outcome as a string. That string is null on
    /// success and error XML on failure, and the real result goes back through a ref or out
    /// parameter. The fields QMQueueObj, OperObj, OMIObj, OperationXML and ErrorXML are shared
    /// working state. Each call overwrites them, so after a call they describe only that call.
    /// </summary>
    public class CommonFunctions : ALBaseEngine
    {
        /// <summary>
        /// Built on the first call to FormExtraInformationNode and kept on the instance. Callers
        /// read it after that call to attach EXTRAINFORMATION to an event. It stays null until
        /// FormExtraInformationNode has run once.
        /// </summary>
        public XmlNode ExtraInformationNode;
        private const ulong SystemUserID = (ulong)111111122211111;
        /// <summary>
        /// ImpersonateUser encrypts this and SystemUserPwd with ALCommon.Encrypt and passes both to
        /// SystemConnect to obtain ImpersonationToken.
        /// </summary>
        private const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        private const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// GetCallerIdentity returns this text, and ImpersonateUser passes it on as the caller
        /// identity.
        /// </summary>
        private const string str_CallerIdentity = "DAMENGINE";
        /// <summary>
        /// The operation queue, operation, OM interface and serialized OperationXML are reassigned
        /// by every method that talks to the object manager. A value left here from one call must
        /// never be relied on in the next.
        /// </summary>
        private OperationQueue QMQueueObj;
        private Operation OperObj;
        private OMInterface OMIObj;
        /// <summary>
        /// Reset or overwritten by LogError, LogEvent, GetRecycleBinID, GetXMPProcessor,
        /// GetFileFormatCollectionXML and ReadAsset_FacetTypeHierarchy. Several other methods
        /// declare a local of the same name, which hides this field inside them.
        /// </summary>
        private string ErrorXML;
        private string OperationXML;
        /// <summary>
        /// The document that owns ExtraInformationNode. Its being null is the signal for
        /// FormExtraInformationNode to build the node skeleton.
        /// </summary>
        private XmlDocument ExtraInformationDoc;
        /// <summary>
        /// One error collector per instance, created in the constructor. LogError, UpdateFileNode,
        /// CopyFileToMediaServer, GetRecycleBinID, GetXMPProcessor and GetFileFormatCollectionXML
        /// append to it and then return its ErrorCollectionXML.
        /// </summary>
        private ALEngineError ALEngineErrorObj;
        /// <summary>
        /// Filled by SystemConnect in ImpersonateUser and passed straight to the impersonation
        /// call. It is kept on the instance rather than in a local.
        /// </summary>
        private string ImpersonationToken;

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="UserID">unique ID of user</param>
        /// <param name="Language">language of user</param>
        /// <param name="TenantName">name of tenant</param>
        public CommonFunctions(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            // Created here so that every instance method that appends errors has a collector,
            // without a null check.
            ALEngineErrorObj = new ALEngineError();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Process the inputxml and returns the right child(child) text 
        /// which subsequently will be returned by DAM
        /// </summary>
        /// <param name="OperationXML"></param>
        /// <returns>child node</returns>
        public static string processReturnXML(string OperationXML, string APIName)
        {
            XmlDocument tempDoc = null;
            XmlNode retNode = null;
            string strErrorXML = null;
            string retXML;
            try
            {
                // The whole queued operation string is parsed, so malformed XML throws at once and
                // is turned into exception XML by the catch below.
                tempDoc = new XmlDocument();
                tempDoc.LoadXml(OperationXML);
                switch (APIName)
                {
                    // For CREATEDATA the payload is the PARAM element whose Name attribute is
                    // INPUTXML, under INPUTXML/OPERATION. This is the same parameter name that
                    // LogError uses when it queues a CREATEDATA operation.
                    case "CREATEDATA":
                        retNode = tempDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']");
                        break;
                    default:
                        break;
                }
                // InnerXml drops the PARAM wrapper. For example, <PARAM
                // Name='INPUTXML'><ERROR/></PARAM> yields <ERROR/>.
                retXML = retNode.InnerXml;
            }
            catch (Exception exp)
            {
                // Errors are returned, not thrown, so a caller gets either the inner payload or
                // exception XML in the same string and must tell them apart by content.
                strErrorXML = ALEngineError.PrepareExceptionXML(exp);
                retXML = strErrorXML;
            }
            return retXML;
        }
        /// <summary>
        /// Read relationship XML by relationship name
        /// </summary>
        /// <param name="RelName">relationship name</param>
        /// <param name="RelationshipXML">If succesful, the relationship XML is output in this variable</param>
        /// <returns>Error XML if any error, null otherwise</returns>
        public string getRelationshipByName(string RelName, out string RelationshipXML)
        {
            string FacetXMLDocString = null;
            string strErrorXML;

            try
            {
                // Builds a queue with a single RELATION/READRELATIONSHIPBYNAME operation that
                // carries RELATIONSHIPNAME. Its serialized Xml is what OMInterface.GetTypeData
                // consumes.
                QMQueueObj = new OperationQueue(false);
                // The out parameter is set to null before any call that can fail, so an error
                // return always leaves RelationshipXML null.
                RelationshipXML = null;
                OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                OperObj.AddParameter("RELATIONSHIPNAME", RelName);
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                // GetTypeData writes the relationship XML into FacetXMLDocString by ref. A
                // non-null return is the object manager's error text.
                ErrorXML = OMIObj.GetTypeData(OperationXML, ref FacetXMLDocString);
                if (ErrorXML != null)
                {
                    // The object manager's error is wrapped by PrepareErrorXML before it is
                    // returned, so callers receive the engine's error format rather than the raw
                    // text.
                    strErrorXML = ALEngineError.PrepareErrorXML(ErrorXML);
                    return strErrorXML;
                }
                RelationshipXML = FacetXMLDocString;
            }
            catch (Exception exp)
            {
                // Exceptions are rethrown, unlike the error path above, which returns a string.
                throw exp;
            }
            // A null return means success; the data is in RelationshipXML.
            return null;
        }

        /// <summary>
        /// Creates Extra information node used while logging an Event and returns the node to caller.
        /// </summary>
        /// <param name="ObjectID">Object ID</param>
        /// <param name="Name">Name is the name of a list of parameters that will be used while votifying </param>
        /// <param name="ExtraInformation">ExtraInformation is the parameter values corresponding to the name ( and the order) of the list that is specified in Name parameter</param>
        /// <remarks>The multiple parameters are seperated using ',' in the name and extra information</remarks>
        public string FormExtraInformationNode(string ObjectID, string Name, string ExtraInformation)
        {
            try
            {
                // The EXTRAINFORMATION skeleton, with empty OBJECTID, NAME and INFORMATION
                // children, is created only once per instance. Later calls reuse the same node.
                if (ExtraInformationDoc == null)
                {
                    ExtraInformationDoc = new XmlDocument();
                    ExtraInformationNode = ExtraInformationDoc.CreateElement("EXTRAINFORMATION");
                    ExtraInformationNode.AppendChild(ExtraInformationDoc.CreateElement("OBJECTID"));
                    ExtraInformationNode.AppendChild(ExtraInformationDoc.CreateElement("NAME"));
                    ExtraInformationNode.AppendChild(ExtraInformationDoc.CreateElement("INFORMATION"));
                }
                // Each null argument leaves the previous value in place. For example,
                // ("10","A,B","x,y") followed by (null,"C",null) leaves OBJECTID 10, NAME C and
                // INFORMATION x,y.
                if (ObjectID != null)
                    ExtraInformationNode.SelectSingleNode("OBJECTID").InnerText = ObjectID;
                if (Name != null)
                    ExtraInformationNode.SelectSingleNode("NAME").InnerText = Name;
                if (ExtraInformation != null)
                    ExtraInformationNode.SelectSingleNode("INFORMATION").InnerText = ExtraInformation;
                // The return value carries nothing. The result is the public ExtraInformationNode
                // field.
                return null;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }



        /// <summary>
        /// To log error
        /// </summary>
        /// <param name="InputErrorXML">Error to be logged </param>
        /// <returns>Error Collection XML (if any error)</returns>
        public string LogError(ref string InputErrorXML)
        {
            string error;
            string errorID;
            try
            {
                // The error document is stored as a new entity through a one-operation
                // ENTITY/CREATEDATA queue. The INPUTXML parameter holds the complete error XML.
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", InputErrorXML);
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                // Execute takes OperationXML by ref. The ERRORID read below comes from the text
                // Execute leaves in that string, so this call must finish before the ID is
                // extracted.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    // When storing fails, InputErrorXML is returned to the caller unchanged and
                    // only the error collection comes back.
                    ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_ERRORLOGGINGFAILED", this.GetType().ToString(), "CommonFunctionsObj.LogError", null, ErrorXML);
                    error = ALEngineErrorObj.ErrorCollectionXML;
                    return error;
                }
                // GetInnerValue takes the text between the first <ERRORID> and </ERRORID> in the
                // executed operation XML. That text is then rewrapped as a single ERRORID element.
                errorID = string.Format("<ERRORID>{0}</ERRORID>", Welbeza.ALCommon.GetInnerValue(ref OperationXML, "<ERRORID>", "</ERRORID>"));
                // The ID element is inserted before the last '<', which is the root's closing tag,
                // so it becomes the root's last child. For example, <JOBERROR>…</JOBERROR> with ID
                // 42 becomes <JOBERROR>…<ERRORID>42</ERRORID></JOBERROR>. The ref parameter hands
                // this updated text back to the caller.
                InputErrorXML = InputErrorXML.Insert(InputErrorXML.LastIndexOf('<'), errorID);
                return null;
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_ERRORLOGGINGFAILED", this.GetType().ToString(), "CommonFunctionsObj.LogError", e, null);
                error = ALEngineErrorObj.ErrorCollectionXML;
                return error;
            }
        }

        /// <summary>
        /// Gets all tenant names
        /// </summary>
        /// <returns>string collection of all tenant names</returns>
        /// <exception cref="Exception">method throws this exception in case of errors</exception>
        public static StringCollection GetAllTenants()
        {
            StringBuilder configurationFile = null;
            XmlDocument configurationFileDoc = null;
            StringCollection tenantCollection = null;

            try
            {
                configurationFile = new StringBuilder();
                configurationFileDoc = new XmlDocument();
                tenantCollection = new StringCollection();

                // The file name is appended directly to GetConfigurationXMLPath, so that path has
                // to end with a directory separator.
                configurationFile.AppendFormat("{0}Welbeza.xml", Welbeza.ALCommon.GetConfigurationXMLPath());
                configurationFileDoc.Load(configurationFile.ToString());

                // Every Welbeza/TenantList/Tenant element adds its Name attribute in document
                // order. Duplicate names are kept as they are.
                foreach (XmlNode tenantNode in configurationFileDoc.SelectNodes("Welbeza/TenantList/Tenant"))
                {
                    tenantCollection.Add(tenantNode.Attributes.GetNamedItem("Name").Value);
                }

                return tenantCollection;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or a Tenant without a Name attribute,
                // returns the tenants gathered so far, which may be none. No exception reaches the
                // caller.
                return tenantCollection;
            }
        }

        /// <summary>
        /// Get XML for CurrentDate
        /// </summary>
        /// <returns>XML for Current Date( day,month,year,hour,minute,second)</returns>
        public static string GetCurrentDateNode()
        {
            XmlDocument xmlDoc = null;
            XmlNode childNode = null;
            XmlNode mainNode = null;
            string generatedXML;


            try
            {
                xmlDoc = new XmlDocument();
                // Only the children of CURRENTDATE are returned below. The element exists only to
                // give the child nodes a common parent.
                mainNode = xmlDoc.CreateElement("CURRENTDATE");

                //day
                childNode = xmlDoc.CreateElement("DAY");
                // Each part is the plain, unpadded number in local time on a 24-hour clock. For
                // example, 9:07:03 on 5 March gives DAY 5, MONTH 3, HOUR 9, MINUTE 7 and SECOND 3.
                childNode.InnerText = DateTime.Now.Day.ToString();
                mainNode.AppendChild(childNode);

                //month
                childNode = xmlDoc.CreateElement("MONTH");
                childNode.InnerText = DateTime.Now.Month.ToString();
                mainNode.AppendChild(childNode);

                //year
                childNode = xmlDoc.CreateElement("YEAR");
                childNode.InnerText = DateTime.Now.Year.ToString();
                mainNode.AppendChild(childNode);

                //hour
                childNode = xmlDoc.CreateElement("HOUR");
                childNode.InnerText = DateTime.Now.Hour.ToString();
                mainNode.AppendChild(childNode);

                //minute
                childNode = xmlDoc.CreateElement("MINUTE");
                childNode.InnerText = DateTime.Now.Minute.ToString();
                mainNode.AppendChild(childNode);

                //second
                childNode = xmlDoc.CreateElement("SECOND");
                childNode.InnerText = DateTime.Now.Second.ToString();
                mainNode.AppendChild(childNode);

                // InnerXml leaves out the CURRENTDATE wrapper, so the caller gets six sibling
                // elements such as <DAY>5</DAY><MONTH>3</MONTH>… to embed wherever it needs them.
                generatedXML = mainNode.InnerXml;


            }
            catch (Exception)
            {
                throw;
            }

            return generatedXML;
        }

        /// <summary>
        /// Get any tenant setting node
        /// </summary>
        /// <param name="TenantName">Tenant name</param>
        /// <param name="SettingName">Setting name</param>
        /// <param name="SettingValue">Setting XML is output in this variable</param>
        /// <returns>Setting node in string</returns>        
        ///<exception cref="Exception">method throws this exception in case of errors</exception>
        public string GetTenantSetting(string TenantName, string SettingName, ref string SettingValue)
        {
            XmlDocument TenantXMLDoc = null;
            XmlNode SettingsNode = null;

            string strConfigurationPath;
            StringBuilder TenantXMLPath = null;
            StringBuilder errorXML = null;


            try
            {
                strConfigurationPath = Welbeza.ALCommon.GetInstallationDir();
                TenantXMLPath = new StringBuilder();

                // The file is located from the TenantName argument, not from the engine's own
                // tenant, so one tenant's engine can read another tenant's settings.
                TenantXMLPath.AppendFormat("{0}", Welbeza.ALCommon.GetTenantXMLPath(TenantName));

                TenantXMLDoc = new XmlDocument();
                // An empty setting name returns the "Setting not found" error without loading the
                // file.
                if (SettingName != "")
                {

                    TenantXMLDoc.Load(TenantXMLPath.ToString());

                    if (TenantXMLDoc != null)
                    {
                        // SettingName is placed after "//" as an XPath, so it may be a path such
                        // as SUBSCRIPTIONSETTINGS/ENABLESUBSCRIPTION. The first match anywhere in
                        // the tenant XML is used.
                        SettingsNode = TenantXMLDoc.SelectSingleNode("//" + SettingName);

                        if (SettingsNode != null)
                        {

                            // InnerXml is returned. A text setting comes back as its text, for
                            // example Yes, while a setting with child elements comes back as their
                            // markup.
                            SettingValue = SettingsNode.InnerXml;
                            return null;
                        }
                        else
                        {
                            // When the setting is absent, SettingValue keeps whatever the caller
                            // passed in, and the return value is <ERROR><MESSAGE>Setting not
                            // found</MESSAGE></ERROR>.
                            errorXML = new StringBuilder();
                            errorXML.Remove(0, errorXML.Length);
                            errorXML.Append("<ERROR><MESSAGE>");
                            errorXML.Append("Setting not found");
                            errorXML.Append("</MESSAGE></ERROR>");
                        }
                    }
                }
                else
                {
                    errorXML = new StringBuilder();
                    errorXML.Remove(0, errorXML.Length);
                    errorXML.Append("<ERROR><MESSAGE>");
                    errorXML.Append("Setting not found");
                    errorXML.Append("</MESSAGE></ERROR>");
                }
                if (errorXML != null)
                {
                    return errorXML.ToString();
                }

                return null;
            }
            catch (Exception)
            {
                // Failures to load the file or to evaluate the XPath propagate to the caller,
                // unlike a missing setting, which is reported as returned XML.
                throw;
            }
        }
        /// <summary>
        /// Method used to log an event to subscription
        /// </summary>
        /// <param name="tEventList">Comma separated string defining the Events for which Entities are to be subscribed</param>
        /// <param name="InputXml">Input XML for the operation</param>
        /// <returns>Error XML if any error</returns>
        public string LogEvent(string tEventList, string InputXml)
        {
            XPathDocument TempDoc;
            XPathNavigator TempNav;
            string Entity;
            StringBuilder TempEL = null;
            string outputXML = null;
            string[] eventNames = null;
            string tSectionID = null, subscriptionEnabled = null;
            string[] CommaSeparator = new string[] { "," };
            Event subscriptionLogEventObj;
            ErrorXML = null;
            try
            {
                subscriptionLogEventObj = new Event(UserID, Language, TenantName);
                // Empty entries are dropped, so "A,,B" yields A and B. Names are not trimmed, so "
                // CreateDigitalAsset" with a leading space matches no case below.
                eventNames = tEventList.Split(CommaSeparator, StringSplitOptions.RemoveEmptyEntries);
                TempDoc = new XPathDocument(new StringReader(InputXml));
                TempNav = TempDoc.CreateNavigator();
                TempEL = new StringBuilder();
                // All events found in the list are gathered into one EVENTLOGCOLLECTION, which is
                // handed to Event.LogEvent in a single call.
                TempEL.Append("<EVENTLOGCOLLECTION>");
                foreach (string Event in eventNames)
                {
                    // Matching ignores case, and names other than the two handled here add nothing
                    // to the collection.
                    switch (Event.ToUpper())
                    {
                        // For event- "CreateDigitalAsset"
                        case "CREATEDIGITALASSET":
                            {
                                // The asset ID is read from INPUTXML/DIGITALASSETID. An empty ID
                                // produces no EVENTLOG for this event.
                                Entity = TempNav.SelectSingleNode("INPUTXML/DIGITALASSETID").Value;
                                if (!String.IsNullOrEmpty(Entity))
                                {
                                    // EVENTID is left empty, and the asset itself is the
                                    // subscribed entity with no target entity.
                                    TempEL.Append("<EVENTLOG><EVENT><EVENTID></EVENTID><NAME>CREATEDIGITALASSET</NAME></EVENT><ENTITYSTATEXML><STATEXML><SUBSCRIPTION>");
                                    TempEL.AppendFormat("<SUBSCRIBEDENTITY><ENTITYID>{0}</ENTITYID></SUBSCRIBEDENTITY>", Entity);
                                    TempEL.AppendFormat("</SUBSCRIPTION><STATE/></STATEXML></ENTITYSTATEXML></EVENTLOG>");
                                }
                                break;
                            }
                        // For event- "CreateDigitalAssetInSection"
                        case "CREATEDIGITALASSETINSECTION":
                            {
                                // Both IDs must be non-empty. The section becomes the subscribed
                                // entity and the asset becomes the target entity, so subscribers
                                // to the section are notified about the asset.
                                Entity = TempNav.SelectSingleNode("INPUTXML/DIGITALASSETID").Value;
                                tSectionID = TempNav.SelectSingleNode("INPUTXML/SECTIONID").Value;
                                if (!String.IsNullOrEmpty(tSectionID) && !String.IsNullOrEmpty(Entity))
                                {
                                    TempEL.Append("<EVENTLOG><EVENT><EVENTID></EVENTID><NAME>CREATEDIGITALASSETINSECTION</NAME></EVENT><ENTITYSTATEXML><STATEXML><SUBSCRIPTION>");
                                    TempEL.AppendFormat("<SUBSCRIBEDENTITY><ENTITYID>{0}</ENTITYID></SUBSCRIBEDENTITY>", tSectionID);
                                    TempEL.AppendFormat("<TARGETENTITY><ENTITYID>{0}</ENTITYID></TARGETENTITY>", Entity);
                                    TempEL.AppendFormat("</SUBSCRIPTION><STATE/></STATEXML></ENTITYSTATEXML></EVENTLOG>");
                                }
                                break;
                            }
                    }
                }
                TempEL.Append("</EVENTLOGCOLLECTION>");
                outputXML = TempEL.ToString();

                // The collection is built in every case, but it is handed on only when the
                // tenant's ENABLESUBSCRIPTION setting, trimmed, equals YES ignoring case. A
                // missing setting leaves subscriptionEnabled null, and nothing is sent.
                GetTenantSetting(this.TenantName, "SUBSCRIPTIONSETTINGS/ENABLESUBSCRIPTION", ref subscriptionEnabled);
                if (!string.IsNullOrEmpty(subscriptionEnabled) && (string.Compare(subscriptionEnabled.Trim().ToUpper(), "YES") == 0))
                {
                    subscriptionLogEventObj.LogEvent(ref outputXML);
                }
            }
            catch (Exception)
            {

            }
            return ErrorXML;
        }

        /// <summary>
        /// Converts single string MultiSelect Separator to Multi Select Delimeter (colon)
        /// eg. ||usa||newyork||  Will be converted in ^usa^newyork^
        /// </summary>
        /// <param name="EntityXMLDoc">XmlDocument including Input Entity XML</param>
        /// <param name="EntityName">Name of the entity</param>
        /// <returns>Error Collection XML (if error occurs)</returns>
        public string ConvertStringtoMultiSelectDelimeter(XmlDocument EntityXMLDoc, string EntityName)
        {
            TMEngine TMObj = null;
            string FacetTypeDocString = null;
            string FacetString = null;
            string strErrorXML = null;
            string strOutputErrorXML = null;
            ALEngineError ALErrorObj = null;
            XPathDocument AssetDoc;
            XmlNode AssetNode;
            XPathDocument FacetTypeDoc;
            XPathNavigator NavigatorNode;
            XPathNavigator FacetTypeDocNavigator = null;
            XPathNavigator RelationNode;
            XPathNavigator FeildUITypeNav;
            XPathNodeIterator FieldUITypeNodeIterator;
            XmlNodeList AllRelationsNode;
            string RelationshipName;
            string[] strFeilds = null;
            string strConcatString = null;
            string strOutputString = null;
            StringBuilder TempSB = null;
            StringBuilder sbNodes = null;
            string strContainsTypeName;
            ALCommon alCommonObj;
            string MultiSelectSeparatorValue;

            try
            {
                //Initialize Parameters
                TMObj = new TMEngine(UserID, Language, TenantName);
                ALErrorObj = new ALEngineError();
                TempSB = new StringBuilder();
                sbNodes = new StringBuilder();

                alCommonObj = new ALCommon();
                //Get the value of "ALMultiSelectSeparator" from Configuration.xml
                MultiSelectSeparatorValue = alCommonObj.MultiSelectSeparator(TenantName);

                // Every element in the entity XML that has TYPE='RELATION' is treated as a
                // relationship node, and its element name is taken as the relationship name.
                AllRelationsNode = EntityXMLDoc.SelectNodes("//*[@TYPE='RELATION']");
                // Associated type data is fetched only when at least one relation exists. When
                // none exists, the loop below never runs, so FacetTypeDocNavigator is never read
                // while still null.
                if (AllRelationsNode.Count > 0)
                {
                    strErrorXML = TMObj.GetAssociatedObjectTypes("ENTITY", EntityName, ref FacetTypeDocString);
                    if (!String.IsNullOrEmpty(strErrorXML))
                    {
                        TempSB.Remove(0, TempSB.Length);
                        // The error name embeds the entity name. For EntityName DIGITALASSET it
                        // reads DAMENGINE_DIGITALASSET_ASSOCIATEDOBJECTTYPESREADFAILED.
                        TempSB.AppendFormat("DAMENGINE_{0}_ASSOCIATEDOBJECTTYPESREADFAILED", EntityName);
                        ALErrorObj.AppendError(TempSB.ToString(), base.GetType().ToString(), "ConvertStringtoMultiSelectDelimeter", null, strErrorXML);
                        strOutputErrorXML = ALErrorObj.ErrorCollectionXML;
                        return strOutputErrorXML;
                    }
                    FacetTypeDoc = new XPathDocument(new StringReader(FacetTypeDocString));
                    FacetTypeDocNavigator = FacetTypeDoc.CreateNavigator();
                }

                foreach (XmlNode Relation in AllRelationsNode)
                {
                    RelationshipName = Relation.Name;

                    sbNodes.Remove(0, sbNodes.Length);
                    // Finds the RELATIONSHIPTYPE whose RELATIONSHIPNAME text equals the relation
                    // element's name. Relations with no matching type are skipped.
                    sbNodes.AppendFormat("//FACETCOLLECTION/RELATIONSHIPTYPE/RELATIONSHIPNAME[text()='{0}']", RelationshipName);
                    RelationNode = FacetTypeDocNavigator.SelectSingleNode(sbNodes.ToString());

                    if (RelationNode != null)
                    {
                        // Moving to the parent RELATIONSHIPTYPE gives access to its sibling
                        // CONTAINSTYPEID and CONTAINSTYPENAME children.
                        RelationNode.MoveToParent();
                        FacetString = RelationNode.SelectSingleNode("CONTAINSTYPEID").InnerXml;
                        strContainsTypeName = RelationNode.SelectSingleNode("CONTAINSTYPENAME").InnerXml;
                        // FacetTypeDocString is reused to receive the facet's type info. This is
                        // safe because the associated-types string has already been parsed into
                        // FacetTypeDocNavigator. A failed lookup skips that relation silently.
                        strErrorXML = TMObj.GetTypeInfo("FACET", FacetString, ref FacetTypeDocString);
                        if (String.IsNullOrEmpty(strErrorXML))
                        {
                            AssetDoc = new XPathDocument(new StringReader(FacetTypeDocString));
                            NavigatorNode = AssetDoc.CreateNavigator();
                            // Only fields whose FIELDUITYPE is TREEVIEW are converted. Other
                            // fields keep their text untouched.
                            FieldUITypeNodeIterator = NavigatorNode.Select("//FIELD/FIELDUITYPE[text()='TREEVIEW']");
                            while (FieldUITypeNodeIterator.MoveNext())
                            {
                                FeildUITypeNav = FieldUITypeNodeIterator.Current;
                                FeildUITypeNav.MoveToParent();
                                sbNodes.Remove(0, sbNodes.Length);
                                // The data path is //Relationship/ContainsType/FieldName. For
                                // relationship R, facet F and field X it is //R/F/X, and only the
                                // first match is converted.
                                sbNodes.AppendFormat("//{0}/{1}/{2}", RelationshipName, strContainsTypeName, FeildUITypeNav.SelectSingleNode("FIELDNAME").InnerXml);
                                AssetNode = EntityXMLDoc.SelectSingleNode(sbNodes.ToString());
                                if ((AssetNode != null) && (!string.IsNullOrEmpty(AssetNode.InnerText)))
                                {
                                    //Check if the string begins or ends with ALMultiSelectSeparator
                                    if (AssetNode.InnerText.StartsWith(MultiSelectSeparatorValue) == false && AssetNode.InnerText.EndsWith(MultiSelectSeparatorValue) == false)
                                    {
                                        // The converted text is returned through strOutputString.
                                        // The returned error string decides whether that text is
                                        // used.
                                        strErrorXML = alCommonObj.ConvertSeparatorToDelimiterSeparator(AssetNode.InnerText, "$AL$", ref strOutputString, ref strFeilds, false, TenantName);
                                        if (string.IsNullOrEmpty(strErrorXML))
                                        {
                                            AssetNode.InnerText = strOutputString;
                                        }
                                        else
                                        {
                                            // A failed conversion blanks the field instead of
                                            // aborting, so the method continues with the remaining
                                            // fields.
                                            AssetNode.InnerText = "";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // The exception is traced to the tenant log with ExceptionTracing and also
                // recorded in ALErrorObj. The collection is what the caller receives.
                TempSB.Remove(0, TempSB.Length);
                TempSB.AppendFormat("DAMENGINE_{0}_MULTISELECTCONVERSIONDFAILED", EntityName);
                ALErrorObj.AppendError(TempSB.ToString(), base.GetType().ToString(), "ConvertStringtoMultiSelectDelimeter", exp, null);
                strOutputErrorXML = ALEngineError.PrepareExceptionXML(exp);
                ExceptionTracing.LogError(TenantName, strOutputErrorXML);
                strOutputErrorXML = ALErrorObj.ErrorCollectionXML;
                return strOutputErrorXML;
            }
            // On the normal path nothing has been appended to the local ALErrorObj, so the caller
            // gets whatever ErrorCollectionXML yields for an empty collection.
            return ALErrorObj.ErrorCollectionXML;
        }


        #region VaultMigration
        /// <summary>
        /// Updates File Node by uploading file from on medai server to AssetVault(or vice versa), 
        /// with reference to position of file in Vault Node
        /// </summary>
        /// <param name="FileNode">File Node</param>
        /// <param name="VaultNode">Vault Node</param>
        public string UpdateFileNode(ref XmlNode FileNode, XmlNode VaultNode)
        {
            string strErrorXML = null;
            XmlNode ErrorNodeXML;
            bool OnMediaServer;
            bool TargetVaultMediaServer;
            MediaServerOperations MediaServerOpsObj;

            try
            {
                // The ONMEDIASERVER child of the file and of the target vault decide the action.
                // There are four cases: both present, only the vault's, only the file's, or
                // neither. When neither is present, nothing happens.
                MediaServerOpsObj = new MediaServerOperations(this.UserID, this.Language, this.TenantName);
                if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && VaultNode.SelectSingleNode("ONMEDIASERVER") != null)
                {
                    // bool.Parse accepts True or False in any letter case. Any other text throws,
                    // and the catch below reports it.
                    OnMediaServer = bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText);
                    TargetVaultMediaServer = bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText);

                    // The file is already where the target vault keeps files, so nothing moves.
                    if (OnMediaServer == TargetVaultMediaServer)
                    {
                        return null;
                    }
                    // A vault on the media server receives the file by a push. Otherwise the file
                    // is pulled back from the media server.
                    if (TargetVaultMediaServer)
                    {
                        strErrorXML = MediaServerOpsObj.PushFileToMediaServer(ref FileNode);
                    }
                    else
                    {
                        strErrorXML = MediaServerOpsObj.PullFileFromMediaServer(ref FileNode);
                    }

                    // Only this branch wraps a push or pull error in the engine's error
                    // collection. The other two branches return the raw error text through
                    // strErrorXML at the end.
                    if (strErrorXML != null)
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_UPDATEFILENODEFAILED", this.GetType().ToString(), "UpdateFileNode", null, strErrorXML);
                        return this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else if (FileNode.SelectSingleNode("ONMEDIASERVER") == null && VaultNode.SelectSingleNode("ONMEDIASERVER") != null)
                {
                    TargetVaultMediaServer = bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText);


                    if (TargetVaultMediaServer)
                    {
                        strErrorXML = MediaServerOpsObj.PushFileToMediaServer(ref FileNode);
                    }

                    // The vault's flag text is copied onto the file whatever the push returned, so
                    // the file's flag always matches the vault afterwards.
                    ErrorNodeXML = FileNode.OwnerDocument.CreateElement("ONMEDIASERVER");
                    ErrorNodeXML.InnerText = VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText;
                    FileNode.AppendChild(ErrorNodeXML);


                }
                else if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && VaultNode.SelectSingleNode("ONMEDIASERVER") == null)
                {
                    OnMediaServer = bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText);

                    if (OnMediaServer)
                    {
                        strErrorXML = MediaServerOpsObj.PullFileFromMediaServer(ref FileNode);
                    }
                    ErrorNodeXML = FileNode.SelectSingleNode("ONMEDIASERVER");
                    ErrorNodeXML.ParentNode.RemoveChild(ErrorNodeXML);
                }

            }
            catch (Exception e)
            {
                this.ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_UPDATEFILENODEFAILED", this.GetType().ToString(), "UpdateFileNode", e, null);
                strErrorXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, strErrorXML);
                return this.ALEngineErrorObj.ErrorCollectionXML;
            }
            // Null when nothing moved or when a move succeeded. Otherwise it is the raw push or
            // pull error from the two one-sided branches.
            return strErrorXML;
        }
        /// <summary>
        /// Copies the file from Asset vault (also creates version of file and copies it) to False media server 
        /// </summary>
        /// <param name="FileNode">File Node</param>
        public string CopyFileToMediaServer(ref XmlNode FileNode)
        {
            string strErrorXML;
            MediaServerOperations MediaServerOpsObj;
            try
            {
                MediaServerOpsObj = new MediaServerOperations(this.UserID, this.Language, this.TenantName);
                // A file already flagged as on the media server is left alone. A file with no
                // flag, or with the flag set to False, is pushed.
                if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText))
                {
                    return null;
                }
                strErrorXML = MediaServerOpsObj.PushFileToMediaServer(ref FileNode);
                if (strErrorXML != null)
                {
                    // Errors are recorded under the name MoveFileToMediaServer, not under this
                    // method's name.
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_MOVEFILETOMEDIASERVERFAILED", this.GetType().ToString(), "MoveFileToMediaServer", null, strErrorXML);
                    return this.ALEngineErrorObj.ErrorCollectionXML;
                }
            }

            catch (Exception e)
            {
                this.ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_MOVEFILETOMEDIASERVERFAILED", this.GetType().ToString(), "MoveFileToMediaServer", e, null);
                strErrorXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, strErrorXML);
                return this.ALEngineErrorObj.ErrorCollectionXML;
            }

            return null;
        }
        /// <summary>
        /// Checks for whether Media server is used for particular Vault and whether Asset is already on Medai Server
        /// </summary>
        /// <param name="VaultNode">Vault Node</param>
        /// <param name="FileNode">File Node</param>
        /// <returns>bool value specifying true or false</returns>
        public bool CheckforUsingMediaServer(XmlNode VaultNode, ref XmlNode FileNode)
        {
            XmlNode ExtraNode;
            DirectoryOperations VolumeDirectoryObj;
            DirectoryOperations SecurityDirectoryObj;
            MediaServerOperations MediaServerOpsObj;

            // An existing flag on the file is trusted: its value is returned without looking at
            // the vault or at the disk. No try/catch is present, so a flag that is not True or
            // False throws to the caller.
            if (FileNode.SelectSingleNode("ONMEDIASERVER") != null)
                return bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText);
            MediaServerOpsObj = new MediaServerOperations(this.UserID, this.Language, this.TenantName);
            // A vault flagged True means the file belongs on the media server. The
            // DirectoryOperations created with true is used to check the path there.
            if (VaultNode.SelectSingleNode("ONMEDIASERVER") != null && bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText))
            {
                VolumeDirectoryObj = new DirectoryOperations(this.UserID, this.Language, this.TenantName, true);
                // A file whose PATH is not found on the media-server side is pushed there. A file
                // that is found only gains an ONMEDIASERVER flag of TRUE.
                if (!VolumeDirectoryObj.IsFileExists(FileNode.SelectSingleNode("PATH").InnerText))
                {
                    //Move from asset vault to the Media server
                    MediaServerOpsObj.PushFileToMediaServer(ref FileNode);
                }
                else if (FileNode.SelectSingleNode("ONMEDIASERVER") != null)
                {
                    FileNode.SelectSingleNode("ONMEDIASERVER").InnerText = "TRUE";
                }
                else
                {
                    ExtraNode = FileNode.OwnerDocument.CreateElement("ONMEDIASERVER");
                    ExtraNode.InnerText = "TRUE";
                    FileNode.AppendChild(ExtraNode);
                }
                // The result reflects the vault's setting, not whether the push succeeded.
                return true;
            }
            else
            {
                // A vault with no flag, or with the flag set to False, is treated as not using the
                // media server. A file missing from the vault side is pulled back, and a file that
                // is present is flagged FALSE.
                SecurityDirectoryObj = new DirectoryOperations(this.UserID, this.Language, this.TenantName, false);
                if (!SecurityDirectoryObj.IsFileExists(FileNode.SelectSingleNode("PATH").InnerText))
                {
                    //Move first from media server to asset vault 
                    MediaServerOpsObj.PullFileFromMediaServer(ref FileNode);
                }
                else if (FileNode.SelectSingleNode("ONMEDIASERVER") != null)
                {
                    FileNode.SelectSingleNode("ONMEDIASERVER").InnerText = "FALSE";
                }
                else
                {

                    ExtraNode = FileNode.OwnerDocument.CreateElement("ONMEDIASERVER");
                    ExtraNode.InnerText = "FALSE";
                    FileNode.AppendChild(ExtraNode);
                }

                return false;


            }

        }
        #endregion VaultMigration

        /// <summary>
        /// Impersonates user based on session ID
        /// </summary>
        internal bool ImpersonateUser(string UserLoginName, ref ulong NewSessionID, ref ulong ImpersonatedUserID)
        {
            InfrastructureEngineClass IGInterfaceObj;
            string ErrorXML;
            string SystemUserEncryptedName;
            string SystemUserEncryptedPassword;
            string strOutputXML = null;
            XmlDocument UserNode;

            try
            {
                // A separate infrastructure engine is created without user or tenant context,
                // because the system login happens before any user session exists.
                IGInterfaceObj = new InfrastructureEngineClass(0, 0, null, null);
                SystemUserEncryptedName = ALCommon.Encrypt(SystemUserName);
                SystemUserEncryptedPassword = ALCommon.Encrypt(SystemUserPwd);

                // SystemConnect stores its token in the ImpersonationToken field, and the next
                // call uses that token to open a session as UserLoginName in this tenant.
                ErrorXML = IGInterfaceObj.SystemConnect(SystemUserEncryptedName, SystemUserEncryptedPassword, ref ImpersonationToken);
                // Passes the local machine IP, the INTERNAL mode and this engine's caller
                // identity. NewSessionID receives the new session, and strOutputXML receives a
                // USER document.
                ErrorXML = IGInterfaceObj.ImpersonateUser(UserLoginName, this.TenantName, ImpersonationToken, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", GetCallerIdentity(), ref NewSessionID, ref strOutputXML);
                if (ErrorXML == null)
                {
                    UserNode = new XmlDocument();
                    UserNode.LoadXml(strOutputXML);
                    if (UserNode.SelectSingleNode("USER/USERID") != null)
                    {
                        // USER/USERID must be a number in the ulong range. Any other text throws,
                        // and the catch turns it into false.
                        ImpersonatedUserID = Convert.ToUInt64(UserNode.SelectSingleNode("USER/USERID").InnerText);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // A false result can still leave NewSessionID set by the impersonation call, so
                // callers should act only on a true result.
                return false;
            }
        }

        /// <summary>
        /// Gets enum of vault type
        /// </summary>
        /// <param name="VaultType">Vault Type</param>
        internal string GetVaultTypeEnum(string VaultType)
        {

            // The comparison ignores case, so "system" and "SYSTEM" both map to "1". Every other
            // value, null included, maps to "0".
            if (String.Compare(VaultType, "SYSTEM", true) == 0)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// This method checks and returns whether user is Admin or belongs to Administrator group(Directly or in hierarchy)
        /// </summary>
        /// <param name="IsAdminDirectlyOrIndirectly">output parameter containing user is Admin or belongs to Administrator group(Directly or in hierarchy)</param>
        /// <returns>Error XML</returns>
        internal string CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref Boolean IsAdminDirectlyOrIndirectly)
        {
            GroupEngine GroupObj;
            UserGroup UserGroupObj;
            Boolean IsUserAdmin = false;
            string GroupHierarchyXmlString = null, ErrorXML, AdministratorsGroupID;
            XPathDocument HierarchyDocument1;
            XPathNavigator Navigator1;
            StringBuilder GroupSearchXML;
            string strGroupRetrievalOutputXML = null;
            StringBuilder XPathQuery;
            try
            {
                UserGroupObj = new UserGroup(base.UserID, base.Language, base.TenantName);

                // A direct admin is settled in one call. If that check reports an error, the error
                // is returned and IsAdminDirectlyOrIndirectly is left as the caller passed it.
                if ((ErrorXML = UserGroupObj.IsUserAdmin(base.UserID, ref IsUserAdmin)) != null)
                {
                    return ErrorXML;
                }
                else if (!IsUserAdmin)
                {
                    //If user is not an admin then we will check whether user is a buser or any sub group of Administrators group
                    GroupObj = new GroupEngine(base.UserID, base.Language, base.TenantName);
                    //Get Administrator Group
                    GroupSearchXML = new StringBuilder(200);
                    // Looks up the group named ADMINISTRATORS, ignoring case, and selects only its
                    // GROUPID so that the user's group hierarchy can be matched against it.
                    GroupSearchXML.AppendFormat(@"<SEARCH>
	                                                    <TARGETOBJECT>GROUP</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                    <TARGETENTITY>
                                                            <FILTERLIST>
	                                                            <FILTER>
		                                                            <EXPRESSION>GROUPNAME</EXPRESSION>
		                                                            <OPERATOR>EQUALTO</OPERATOR>
		                                                            <EXPRESSIONVALUE>ADMINISTRATORS</EXPRESSIONVALUE>
		                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                            </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>GROUPID</FIELDNAME>
				                                                    <ALIAS>GROUPID</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
                                                        </TARGETENTITY>
                                                    </SEARCH>", base.UserID, base.TenantName, base.Language);
                    OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                    ErrorXML = OMIObj.GetHierarchialData(GroupSearchXML.ToString(), ref strGroupRetrievalOutputXML);
                    if (ErrorXML != null)
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_FAILED_TO_RETRIEVE_ADMINISTRATOR_GROUP", this.GetType().ToString(), "CheckWhetherUserIsAdminOrBelongsToAdministratorGroup", null, ErrorXML);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                    HierarchyDocument1 = new XPathDocument(new StringReader(strGroupRetrievalOutputXML));
                    Navigator1 = HierarchyDocument1.CreateNavigator();
                    // The first GROUPID found is used. If no such group exists, the null navigator
                    // throws, and the catch returns exception XML instead of false.
                    AdministratorsGroupID = Navigator1.SelectSingleNode("GROUPCOLLECTION/GROUP/GROUPID").Value;

                    // GetHierarchyForUser lists every group the user belongs to, directly or
                    // through parent groups. Membership at any level therefore counts.
                    if ((ErrorXML = GroupObj.GetHierarchyForUser(base.UserID.ToString(), ref GroupHierarchyXmlString)) == null)
                    {
                        if (!string.IsNullOrEmpty(GroupHierarchyXmlString))
                        {
                            HierarchyDocument1 = new XPathDocument(new StringReader(GroupHierarchyXmlString));
                            XPathQuery = new StringBuilder(50);
                            Navigator1 = HierarchyDocument1.CreateNavigator();
                            // The ID is inserted without quotes, so XPath compares it as a number.
                            // For example, GROUP[GROUPID=57] matches <GROUPID>57</GROUPID>.
                            XPathQuery.AppendFormat("GROUPCOLLECTION/GROUP[GROUPID={0}]", AdministratorsGroupID);
                            if (Navigator1.SelectSingleNode(XPathQuery.ToString()) != null)
                            {
                                IsAdminDirectlyOrIndirectly = true;
                            }
                            else
                            {
                                IsAdminDirectlyOrIndirectly = false;
                            }
                        }
                        else
                        {
                            // A user with no group hierarchy at all is not an administrator.
                            IsAdminDirectlyOrIndirectly = false;
                        }
                    }
                    else
                    {
                        return ErrorXML;
                    }
                }
                else
                {
                    IsAdminDirectlyOrIndirectly = true;
                }


                return null;
            }
            catch (Exception exp)
            {
                ErrorXML = ALEngineError.PrepareExceptionXML(exp);
                return ErrorXML;
            }
        }


        /// <summary>
        /// This method add new entity node for batch update XML.
        /// If parameter BatchUpdateXML already contains a <ENTITYCOLLECTION>, it just inserts EntityXMLToInsert to inner XML of this node. 
        /// Otherwise <ENTITYCOLLECTION> is created and appended to BatchUpdateXML and then EntityXMLToInsert is inserted in this new node. 
        /// </summary>
        /// <param name="BatchUpdateXML">Batch update XML to which node is to be added</param>
        /// <param name="EntityXMLToInsert">XML of entity</param>
        internal static void AddEntityNodeToBatchUpdateInputXML(ref string BatchUpdateXML, string EntityXMLToInsert)
        {
            string str1;
            StringBuilder sb;

            sb = new StringBuilder(1000);
            str1 = "<ENTITYCOLLECTION>";

            // The match is on the exact text <ENTITYCOLLECTION>, so the tag must not carry
            // attributes. The entity is inserted just after the first opening tag and becomes the
            // first child. For example, <ENTITYCOLLECTION><A/></ENTITYCOLLECTION> plus <B/> gives
            // <ENTITYCOLLECTION><B/><A/></ENTITYCOLLECTION>.
            if (BatchUpdateXML != null && BatchUpdateXML.IndexOf(str1) != -1)
            {
                BatchUpdateXML = BatchUpdateXML.Insert(BatchUpdateXML.IndexOf(str1) + str1.Length, EntityXMLToInsert);
                return;
            }

            // Only a null or empty string gets a new collection wrapper. A non-empty string
            // without the tag is left as it is.
            if (string.IsNullOrEmpty(BatchUpdateXML))
            {
                sb.Append("<ENTITYCOLLECTION>");
                sb.Append(EntityXMLToInsert);
                sb.Append("</ENTITYCOLLECTION>");
                BatchUpdateXML = sb.ToString();
            }
        }

        /// <summary>
        /// Checks whether the input DigitalAsset has expired or not.
        /// </summary>
        /// <param name="ExpiryDateNode">Node contaning Expiry date</param>
        /// <returns>True if the digital asset has espired yet, false otherwise.</returns>
        public static bool IsExpiryDateOver(XmlNode ExpiryDateNode)
        {
            DateTime ExpDate;
            int tempYear = 0;
            int tempMonth = 0;
            int tempDay = 0;

            // An empty or non-numeric part leaves 0. new DateTime rejects 0 for year, month or
            // day, so such a node throws ArgumentOutOfRangeException instead of returning.
            int.TryParse(ExpiryDateNode.SelectSingleNode("YEAR").InnerText, out tempYear);
            int.TryParse(ExpiryDateNode.SelectSingleNode("MONTH").InnerText, out tempMonth);
            int.TryParse(ExpiryDateNode.SelectSingleNode("DAY").InnerText, out tempDay);

            ExpDate = new DateTime(tempYear, tempMonth, tempDay);
            // The comparison is against today's date at midnight. An expiry date of yesterday
            // returns true, while an expiry date of today still returns false.
            if (ExpDate.CompareTo(DateTime.Today) < 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks whether the input DigitalAsset has expired or not.
        /// </summary>
        /// <param name="ExpiryDateNode">Node contaning Expiry date</param>
        /// <returns>True if the digital asset has espired yet, false otherwise.</returns>
        public static bool IsExpiryDateOver(XPathNavigator ExpiryDateNode)
        {
            DateTime expDate;
            int tempYear = 0;
            int tempMonth = 0;
            int tempDay = 0;

            // Uses the same parsing and comparison rules as the XmlNode overload, reading Value
            // from navigator children named YEAR, MONTH and DAY.
            int.TryParse(ExpiryDateNode.SelectSingleNode("YEAR").Value, out tempYear);
            int.TryParse(ExpiryDateNode.SelectSingleNode("MONTH").Value, out tempMonth);
            int.TryParse(ExpiryDateNode.SelectSingleNode("DAY").Value, out tempDay);

            expDate = new DateTime(tempYear, tempMonth, tempDay);
            if (expDate.CompareTo(DateTime.Today) < 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// To check audits settings for tenant
        /// </summary>
        /// <returns>true/false</returns>
        ///  <remarks>The method returns true if setting is TRUE or else false</remarks>
        public bool IsAuditsEnabled()
        {
            bool AuditsSetting = false;
            string SettingValue = null;
            // The result of GetTenantSetting is ignored. A missing setting leaves SettingValue
            // null, and that counts as disabled.
            GetTenantSetting(TenantName, "AUDITSSETTINGS/AUDITSENABLED", ref SettingValue);
            // Only TRUE in any letter case enables audits. The value is not trimmed, so " TRUE"
            // with a space counts as disabled.
            if (!string.IsNullOrEmpty(SettingValue) && SettingValue.ToUpper() == "TRUE")
                AuditsSetting = true;
            return AuditsSetting;
        }

        /// <summary>
        /// Gets the XML (collection of ALL Facet relationships and all Facet types) belonging to ObjectType with name ObjectName
        /// This method calls the TMS RTE to get this info. The path is DAMEngine->OM-> MDEngine -> TM interface -> TMEngine RTE -> TM API GetAssociatedObjects
        /// </summary>
        /// <param name="ObjectName">Meta type name</param>
        /// <param name="ObjectType">indicating type of meta type. For example Entity/relation/operation</param>
        /// <param name="AssociatedFacetTypeRelshipXML">Facet type hierarchy is stored in this after the method executes</param>
        /// <returns>XML Containing all Facet Types</returns>
        internal string GetAssociatedFacetTypeHierarchy(string ObjectName, string ObjectType, ref string AssociatedFacetTypeRelshipXML)
        {
            string ErrorXML;
            try
            {
                // Uses the same RELATION/READTYPEHIERARCHY request as
                // ReadAsset_FacetTypeHierarchy, but for any type name and object type, with
                // HIERARCHYLEVEL fixed to FACET.
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("RELATION", "READTYPEHIERARCHY");
                OperObj.AddParameter("TYPENAME", ObjectName);
                OperObj.AddParameter("OBJECTTYPE", ObjectType);
                OperObj.AddParameter("HIERARCHYLEVEL", "FACET");
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                ErrorXML = OMIObj.GetTypeData(OperationXML, ref AssociatedFacetTypeRelshipXML);
                if (ErrorXML != null)
                {
                    // The error is wrapped by PrepareErrorXML. ReadAsset_FacetTypeHierarchy
                    // returns its error unwrapped.
                    ErrorXML = ALEngineError.PrepareErrorXML(ErrorXML);
                    return ErrorXML;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return null;
        }

        /// <summary>
        /// This method removes all file id nodes. This is required for version creation as paths are required to be unique if versions are to be created 
        ///  We only care about file-ids as file path is also unique. (Files are copied at unique location in mediaserver-drop box before creating version)
        /// </summary>
        /// <param name="ObjectNode">Node containing data object</param>
        internal static void RemoveFileandBinderIDNodes(XmlNode ObjectNode)
        {
            XmlNodeList FileSystemNodeList, FileNodeList, BinderNodeList;
            XmlNode DeleteNode;
            try
            {
                // Every FILESYSTEM element at any depth below the node is processed.
                FileSystemNodeList = ObjectNode.SelectNodes("descendant::FILESYSTEM");
                foreach (XmlNode FileSystemNode in FileSystemNodeList)
                {
                    // FILE elements at any depth under the file system lose their first FILEID
                    // child. A FILE without one is skipped.
                    FileNodeList = FileSystemNode.SelectNodes("descendant::FILE");
                    foreach (XmlNode FNode in FileNodeList)
                    {
                        DeleteNode = FNode.SelectSingleNode("FILEID");
                        if (DeleteNode != null)
                            FNode.RemoveChild(DeleteNode);
                    }
                    // Only BINDER elements that are direct children of the FILESYSTEM lose their
                    // BINDERID. Binders nested deeper keep theirs.
                    BinderNodeList = FileSystemNode.SelectNodes("BINDER");
                    foreach (XmlNode BNode in BinderNodeList)
                    {
                        DeleteNode = BNode.SelectSingleNode("BINDERID");
                        if (DeleteNode != null)
                            BNode.RemoveChild(DeleteNode);
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// This method removes primary keys of all relationship types belonging to given relations
        /// </summary>
        /// <param name="PrimaryKeyName">Name of primary key</param>
        /// <param name="RelationshipName">Name of relationship</param>
        /// <param name="ObjectCollectionXMLDoc">XMLdocument containing data object collections</param>
        internal static void RemovePrimaryKeyNodes(string PrimaryKeyName, string RelationshipName, XmlDocument ObjectCollectionXMLDoc)
        {
            StringBuilder sbXPATH = null;
            XmlNodeList DataObjectNodeList, PrimaryKeyNodes;
            try
            {
                //This method removes all primary key nodes. This is required for version creation as version creation
                sbXPATH = new StringBuilder(15);
                // Every element named RelationshipName anywhere in the document is processed.
                sbXPATH.AppendFormat("//{0}", RelationshipName);
                DataObjectNodeList = ObjectCollectionXMLDoc.SelectNodes(sbXPATH.ToString());
                // Each matched relationship node is tagged TYPE=RELATION, replacing any earlier
                // TYPE value, before its keys are removed.
                foreach (XmlNode CurrentFacetNode in DataObjectNodeList)
                {
                    ((XmlElement)CurrentFacetNode).SetAttribute("TYPE", "RELATION");
                    sbXPATH.Remove(0, sbXPATH.Length);
                    sbXPATH.AppendFormat("*/{0}", PrimaryKeyName);
                    PrimaryKeyNodes = CurrentFacetNode.SelectNodes(sbXPATH.ToString());
                    foreach (XmlNode PrimaryKeyNode in PrimaryKeyNodes)
                    {
                        PrimaryKeyNode.ParentNode.RemoveChild(PrimaryKeyNode);
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Checks whether Digital Asset node passed is marked as Deleted or Deleted forever
        /// </summary>
        /// <param name="DigitalAssetNode">Digital Asset Node</param>
        /// <param name="MethodeName">Method Name</param>
        /// <param name="ALEngineErrorObj">Engine Error</param>
        /// <returns>Error Collection XML</returns>
        internal string CheckIfAssetDeleted(XmlNode DigitalAssetNode, string MethodeName, ALEngineError ALEngineErrorObj)
        {
            XmlNode MarkedAsDeletedNode;
            string ErrorName = null;
            // A missing MARKEDASDELETED node, or one whose text is "0", leaves the collection
            // unchanged.
            MarkedAsDeletedNode = DigitalAssetNode.SelectSingleNode("MARKEDASDELETED");
            if (MarkedAsDeletedNode != null && MarkedAsDeletedNode.InnerText != "0")
            {
                // "1" reports the asset as marked deleted, and "2" reports it as marked for
                // permanent delete.
                if (MarkedAsDeletedNode.InnerText == "1")
                {
                    ErrorName = "DAMENGINE_DIGITALASSETMARKEDASDELETED";
                }
                else if (MarkedAsDeletedNode.InnerText == "2")
                {
                    ErrorName = "DAMENGINE_DIGITALASSETMARKEDFORPERMANANTDELETE";
                }
                ALEngineErrorObj.AppendError(ErrorName, this.GetType().ToString(), MethodeName, null, null);
            }
            // The parameter hides the instance field, so the error goes into the caller's
            // collector. That collector's XML is returned whether or not anything was added here.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Gets the RecycleBinID of primary Recyclebin
        /// </summary>
        /// <param name="RecycleBinID">Id of recycle bin</param>
        /// <returns>error if any</returns>
        public string GetRecycleBinID(ref string RecycleBinID)
        {
            StringBuilder InputXMLString;
            XPathDocument EntityTypeInfoDocument;
            string OutputXMLString = null;
            XPathNavigator Navigator;
            ErrorXML = null;
            // No try/catch is present here, so parsing or search exceptions propagate to the
            // caller.
            OMIObj = new OMInterface(UserID, Language, TenantName);
            InputXMLString = new StringBuilder(500);
            InputXMLString.Remove(0, InputXMLString.Length);
            // Searches for the RECYCLEBIN entity named RECYCLEBIN, ignoring case, with
            // AUTHORIZATIONREQUIRED FALSE, and passes the engine's session details in SESSIONINFO.
            InputXMLString.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>NAME</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>RECYCLEBIN</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                      
                                                    </FILTER>
                                                </FILTERLIST>	                                                        
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
		                                                <ALIAS>RECYCLEBINID</ALIAS>
	                                                </EXPRESSION>
	                                                <EXPRESSION>
		                                                <FIELDNAME>NAME</FIELDNAME>
		                                                <ALIAS>NAME</ALIAS>
	                                                </EXPRESSION>			                                                
                                                </SELECTLIST>
                                            </TARGETENTITY>
                                        </SEARCH>", TenantName, Language, UserID, SessionID);

            ErrorXML = OMIObj.GetHierarchialData(InputXMLString.ToString(), ref OutputXMLString);
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_RECYCLEBINREADFAILED",
                                                this.GetType().ToString(),
                                                "GetRecycleBinID", null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            EntityTypeInfoDocument = new XPathDocument(new StringReader(OutputXMLString));
            Navigator = EntityTypeInfoDocument.CreateNavigator();
            // The first RECYCLEBINID in the result is used. When none is found, a not-found error
            // is returned and RecycleBinID keeps the caller's value.
            if (Navigator.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID") != null)
                RecycleBinID = Navigator.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID").Value;
            else
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_RECYCLEBINNOTFOUND",
                                                this.GetType().ToString(),
                                                "GetRecycleBinID", null, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            return null;
        }

        /// <summary>
        /// Returns disk space XML (for updating vault total size)
        /// </summary>
        /// <param name="VaultID">uniue id of vault</param>
        /// <param name="FileSize">size of file</param>
        /// <param name="Operation">method operation</param>
        /// <param name="VaultXML">vault xml</param>
        /// <returns>error if any</returns>
        public string GetTotalUsedDiskSpaceXml(string VaultID, ulong FileSize, string Operation, ref string VaultXML)
        {
            StringBuilder vaultXMLSB = new StringBuilder(100);
            string opXML = null;
            string ret;
            try
            {
                // The value is an expression that refers to the current total, not a computed
                // number. ADD with 2048 gives TOTALUSEDSPACE+2048, and DELETE with 512 gives
                // TOTALUSEDSPACE-512. Matching is case-sensitive, and any other Operation leaves
                // the element empty.
                switch (Operation)
                {
                    case "ADD":
                        opXML = "TOTALUSEDSPACE+" + FileSize.ToString();
                        break;
                    case "DELETE":
                        opXML = "TOTALUSEDSPACE-" + FileSize.ToString();
                        break;
                }

                // MODIFIED='TRUE' marks the vault as an update. The result looks like <VAULT
                // MODIFIED='TRUE'><VAULTID>v</VAULTID><TOTALUSEDSPACE>TOTALUSEDSPACE+2048</TOTALUSEDSPACE></VAULT>.
                vaultXMLSB.Append("<VAULT MODIFIED='TRUE'>");
                vaultXMLSB.AppendFormat("<VAULTID>{0}</VAULTID>", VaultID);
                vaultXMLSB.AppendFormat("<TOTALUSEDSPACE>{0}</TOTALUSEDSPACE>", opXML);
                vaultXMLSB.Append("</VAULT>");
                VaultXML = vaultXMLSB.ToString();
            }
            catch (Exception e)
            {
                // On failure the caller gets the exception message as plain text rather than error
                // XML, and VaultXML is null.
                VaultXML = null;
                ret = e.Message;
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Builds a JOBERROR entity with APPLICATIONNAME, ERRORTYPE and ERRORMESSAGE, plus a
        /// relation element named by RelationshipName that points to JobID. It then stores the
        /// entity through LogError(ref). The returned string is that call's error collection, or
        /// null on success.
        /// </summary>
        internal string LogError(string ErrorCode, string JobID, string ApplicationName, string ErrorMessage,
            string InnerError, StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue, string RelationshipName)
        {
            XmlDocument JobErrorXmlDocument = null;
            string ErrorXML = null;
            XmlNode Jobnode = null;
            XmlNode myNode = null;
            XmlNode myNode1 = null;
            string InputXML = null;
            XmlDocument myDoc = null;
            XmlNode DefaultNode = null;
            XmlNode RootNode = null;
            XmlNode ChildNode = null;
            XmlNode GrandChildNode = null;
            JobErrorXmlDocument = new XmlDocument();

            // InnerError must be well-formed XML. When its root is not ERRORCOLLECTION it is
            // wrapped in one. For example, <ERROR/> becomes
            // <ERRORCOLLECTION><ERROR/></ERRORCOLLECTION>.
            if (InnerError != null)
            {
                myDoc = new XmlDocument();
                myDoc.LoadXml(InnerError);
                if (myDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    DefaultNode = myDoc.CreateElement("ERRORCOLLECTION");
                    DefaultNode.InnerXml = InnerError;
                    InnerError = DefaultNode.OuterXml;
                }
            }

            Jobnode = JobErrorXmlDocument.CreateElement("JOBERROR");

            myNode = JobErrorXmlDocument.CreateElement("APPLICATIONNAME");
            myNode.InnerText = ApplicationName;
            Jobnode.AppendChild(myNode);

            myNode = JobErrorXmlDocument.CreateElement("ERRORTYPE");
            // ErrorType.Error is written as ERROR. Every other value is written as EXCEPTION.
            if (ErrorTypeValue == ErrorType.Error)
                myNode.InnerText = "ERROR";
            else
                myNode.InnerText = "EXCEPTION";
            Jobnode.AppendChild(myNode);

            myNode = JobErrorXmlDocument.CreateElement("ERRORMESSAGE");

            RootNode = JobErrorXmlDocument.CreateElement("ERROR");
            ChildNode = JobErrorXmlDocument.CreateElement("MESSAGE");

            GrandChildNode = JobErrorXmlDocument.CreateElement("ERRORCODE");
            // ERRORCODE is always present and stays empty when no code is given.
            if (!String.IsNullOrEmpty(ErrorCode))
            {
                GrandChildNode.InnerText = ErrorCode;
            }
            RootNode.AppendChild(GrandChildNode);
            ChildNode.InnerText = ErrorMessage;
            RootNode.AppendChild(ChildNode);
            if (InnerError != null)
            {
                myNode1 = JobErrorXmlDocument.CreateElement("ERRORDETAILS");
                myNode1.InnerXml = InnerError;
                RootNode.AppendChild(myNode1);
            }
            if (strdict_AdditionalInfo != null)
            {
                DefaultNode = JobErrorXmlDocument.CreateElement("ADDITIONALINFO");
                IDictionaryEnumerator mEnumerator = (IDictionaryEnumerator)strdict_AdditionalInfo.GetEnumerator();
                foreach (DictionaryEntry dict_entry in strdict_AdditionalInfo)
                {
                    // StringDictionary keeps its keys in lower case, so ToUpper turns them back
                    // into upper-case element names. Each key must therefore be a valid XML
                    // element name.
                    myNode1 = JobErrorXmlDocument.CreateElement(dict_entry.Key.ToString().ToUpper());
                    if (dict_entry.Value != null)
                    {
                        // The cleaned value is assigned as InnerXml, so it is parsed as markup and
                        // must be well-formed after TrimAndReplaceSpecialChars.
                        myNode1.InnerXml = ALCommon.TrimAndReplaceSpecialChars(dict_entry.Value.ToString());
                    }

                    DefaultNode.AppendChild(myNode1);
                }
                RootNode.AppendChild(DefaultNode);
            }
            myNode.AppendChild(RootNode);
            Jobnode.AppendChild(myNode);

            // The relation element is named by the caller. TYPE=RELATION and PARENTID=TRUE mark
            // JobID as the parent entity that this error attaches to.
            myNode = JobErrorXmlDocument.CreateElement(RelationshipName);
            ((XmlElement)myNode).SetAttribute("TYPE", "RELATION");
            ((XmlElement)myNode).SetAttribute("PARENTID", "TRUE");
            myNode.InnerText = JobID;
            Jobnode.AppendChild(myNode);

            JobErrorXmlDocument.AppendChild(Jobnode);
            // The document's InnerXml is the JOBERROR element's full markup. LogError(ref) adds
            // the new ERRORID to InputXML before this method discards it.
            InputXML = JobErrorXmlDocument.InnerXml;

            ErrorXML = LogError(ref InputXML);

            return ErrorXML;

        }

        public static bool IsXMPSupportRequired(string TenantName)
        {

            string XmlContent = null;
            XPathDocument XmlDoc;
            XPathNavigator XmlDocNvgtr;
            string CacheKeyName;


            // The result is cached per tenant, so the tenant XML is read only on a cache miss.
            CacheKeyName = TenantName + "_XMPSUPPORTREQUIRED";
            if (CacheManager.IsCached(CacheKeyName))
                return (bool)CacheManager.GetCacheItem(CacheKeyName);
            // GetTenantXml fills XmlContent with the tenant configuration that is searched below.
            InfrastructureEngineClass.GetTenantXml(TenantName, ref XmlContent);
            XmlDoc = new XPathDocument(new StringReader(XmlContent));
            XmlDocNvgtr = XmlDoc.CreateNavigator();
            XmlDocNvgtr = XmlDocNvgtr.SelectSingleNode("CONFIGURATION/DAMSETTINGS/XMPSUPPORTREQUIRED");
            if (XmlDocNvgtr != null)
            {
                // Only YES in any letter case turns XMP support on. Every other value, and a
                // missing node, caches and returns false.
                if (XmlDocNvgtr.Value.ToUpper() == "YES")
                {
                    // The tenant XML path is stored with the value in the cache, alongside the
                    // flag itself.
                    CacheManager.AddCacheItem(CacheKeyName, true, ALCommon.GetTenantXMLPath(TenantName));
                    return true;
                }
                else
                {
                    CacheManager.AddCacheItem(CacheKeyName, false, ALCommon.GetTenantXMLPath(TenantName));
                    return false;
                }
            }
            else
            {
                CacheManager.AddCacheItem(CacheKeyName, false, ALCommon.GetTenantXMLPath(TenantName));
                return false;
            }
        }
        public static bool IsChangeManagementTrackingRequired(string TenantName)
        {

            string XmlContent = null;
            XPathDocument XmlDoc;
            XPathNavigator XmlDocNvgtr;
            string CacheKeyName;

            // Follows the same cached, tenant-keyed lookup as IsXMPSupportRequired, reading
            // CONFIGURATION/DAMSETTINGS/ENABLECHANGEMANAGEMENT instead.
            CacheKeyName = TenantName + "_ENABLECHANGEMANAGEMENT";
            if (CacheManager.IsCached(CacheKeyName))
                return (bool)CacheManager.GetCacheItem(CacheKeyName);
            InfrastructureEngineClass.GetTenantXml(TenantName, ref XmlContent);
            XmlDoc = new XPathDocument(new StringReader(XmlContent));
            XmlDocNvgtr = XmlDoc.CreateNavigator();
            XmlDocNvgtr = XmlDocNvgtr.SelectSingleNode("CONFIGURATION/DAMSETTINGS/ENABLECHANGEMANAGEMENT");
            if (XmlDocNvgtr != null)
            {
                // Only YES in any letter case enables tracking. Any other value, or a missing
                // node, is cached as false.
                if (XmlDocNvgtr.Value.ToUpper() == "YES")
                {
                    CacheManager.AddCacheItem(CacheKeyName, true, ALCommon.GetTenantXMLPath(TenantName));
                    return true;
                }
                else
                {
                    CacheManager.AddCacheItem(CacheKeyName, false, ALCommon.GetTenantXMLPath(TenantName));
                    return false;
                }
            }
            else
            {
                CacheManager.AddCacheItem(CacheKeyName, false, ALCommon.GetTenantXMLPath(TenantName));
                return false;
            }
        }

        public static StringCollection GetRelationshipNamesWhichContainOnlyXMPData(string TenantName)
        {
            XmlDocument MetadaFacetMappingConfFileDoc;
            XmlNodeList RealtionShipNodeList;
            string CacheKeyName;
            string MetadaFacetMappingConfFilePath;
            StringCollection RelationshipNameSC;
            XmlNode RelationShipAttribute;


            // Cached per tenant, so MetadataFacetMapping.xml is parsed only on a cache miss.
            CacheKeyName = TenantName + "_DA_FACET_RELATIONSHIP_NAMES_CONTAINING_ONLY_XMP_DATA";
            if (CacheManager.IsCached(CacheKeyName))
                return (StringCollection)CacheManager.GetCacheItem(CacheKeyName);
            RelationshipNameSC = new StringCollection();

            MetadaFacetMappingConfFileDoc = new XmlDocument();
            // The file is expected directly in the tenant configuration folder under the fixed
            // name MetadataFacetMapping.xml.
            MetadaFacetMappingConfFilePath = ALCommon.GetTenantConfigurationPath(TenantName) + "\\MetadataFacetMapping.xml";
            MetadaFacetMappingConfFileDoc.Load(MetadaFacetMappingConfFilePath);
            // Only Facet entries under the DAM solution's XMPToFacet mapping with
            // ContainsOnlyXMPData='TRUE' are considered. The match on the text TRUE is
            // case-sensitive.
            RealtionShipNodeList = MetadaFacetMappingConfFileDoc.DocumentElement.SelectNodes("Solution[@Name='DAM']/XMPToFacet/Facet[@ContainsOnlyXMPData='TRUE']");
            foreach (XmlNode FacetNode in RealtionShipNodeList)
            {
                // Facets without a RelationshipName attribute are skipped. Names that occur more
                // than once are added only once.
                RelationShipAttribute = FacetNode.Attributes.GetNamedItem("RelationshipName");
                if (RelationShipAttribute != null)
                    if (!RelationshipNameSC.Contains(RelationShipAttribute.InnerText))
                        RelationshipNameSC.Add(RelationShipAttribute.InnerText);
            }
            // The collection is stored with the mapping file path, so later calls for this tenant
            // return the cached collection.
            CacheManager.AddCacheItem(CacheKeyName, RelationshipNameSC, MetadaFacetMappingConfFilePath);
            return RelationshipNameSC;
        }

        public string GetXMPProcessor(string FilePath, ref string XMPProcessor)
        {

            XPathNavigator FileNvgtr;
            XPathDocument FileFormatCollectionDoc = null;
            BINHEXTRACTLib.BinHeXtractWrapperClass objBinHeXtractor;
            bool IsBinHex;
            string FileType = null;
            string FileCreator = null;
            string FileExtn = null;
            string XPathToSelectExtn;
            string XPathToSelectFileFormat;
            StringBuilder SBXPath;


            SBXPath = new StringBuilder(30);
            // The file-format table, which may come from the cache, is needed before any lookup.
            // If reading it fails, that error is returned and XMPProcessor is untouched.
            ErrorXML = GetFileFormatCollectionXML(ref FileFormatCollectionDoc);
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_FILEFORMATREADFAILED", GetType().ToString(), "GetXMPProcessor", null, ErrorXML);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            objBinHeXtractor = new BINHEXTRACTLib.BinHeXtractWrapperClass();
            // The wrapper inspects the file itself. For BinHex files, Mac type and creator
            // identify the format instead of the extension.
            objBinHeXtractor.GetMacTypeAndCreator(FilePath);
            IsBinHex = Convert.ToBoolean(objBinHeXtractor.IsBinHex);
            if (IsBinHex)
            {
                FileType = objBinHeXtractor.Type.Trim();
                FileCreator = objBinHeXtractor.Creator.Trim();
            }
            else if (FilePath.Contains("."))
            {
                // The extension is everything after the last dot. For example, "photo.JPG" gives
                // "JPG", which is lower-cased before matching. A path with no dot returns null and
                // leaves XMPProcessor unchanged.
                FileExtn = FilePath.Remove(0, FilePath.LastIndexOf('.') + 1);
            }
            else
            {
                return null;
            }

            // translate lower-cases A–Z in the stored values, and the input is lower-cased too, so
            // matching ignores case on both sides.
            XPathToSelectExtn = "translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";

            XPathToSelectFileFormat = "FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";


            if (!IsBinHex)
            {
                // For "jpg" this selects FILEFORMAT[FILEEXTENSION[translate(...)='jpg']]. The
                // first matching format is used.
                SBXPath.AppendFormat("{0}'{1}']]", XPathToSelectFileFormat, FileExtn.ToLower());
                FileNvgtr = FileFormatCollectionDoc.CreateNavigator().SelectSingleNode(SBXPath.ToString());
                if (FileNvgtr != null)
                {
                    // An empty or missing METADATAPROCESSOR leaves XMPProcessor as the caller
                    // passed it, while the method still returns null.
                    FileNvgtr = FileNvgtr.SelectSingleNode("METADATAPROCESSOR");
                    if ((FileNvgtr != null) && (!string.IsNullOrEmpty(FileNvgtr.Value)))
                        XMPProcessor = FileNvgtr.Value;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                SBXPath.Remove(0, SBXPath.Length);
                // Both MACCREATOR and MACTYPE must match the file, each compared without regard to
                // case.
                SBXPath.AppendFormat("FILEFORMATCOLLECTION/FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", XPathToSelectExtn, FileCreator.ToLower(), FileType.ToLower());
                FileNvgtr = FileFormatCollectionDoc.CreateNavigator().SelectSingleNode(SBXPath.ToString());
                if (FileNvgtr != null)
                {
                    FileNvgtr = FileNvgtr.SelectSingleNode("METADATAPROCESSOR");
                    if (FileNvgtr != null && !string.IsNullOrEmpty(FileNvgtr.Value))
                        XMPProcessor = FileNvgtr.Value;
                }

            }
            // Null is returned whether or not a processor was found. Callers tell the two apart
            // only by whether XMPProcessor changed.
            return null;
        }

        internal string GetFileFormatCollectionXML(ref XPathDocument FileFormatCollectionXMLDoc)
        {
            SearchHelper SearchHelperObj;
            string CacheKeyName;
            string OutputXML;
            StringBuilder InputXML;
            InputXML = new StringBuilder(30);
            // The parsed format table is cached per tenant. After the first successful search,
            // later calls return the same XPathDocument without searching again.
            CacheKeyName = TenantName + "_FILEFORMATCOLLECTIONXMLDOC";
            {
                if (CacheManager.IsCached(CacheKeyName))
                    FileFormatCollectionXMLDoc = (XPathDocument)CacheManager.GetCacheItem(CacheKeyName);
                else
                {
                    SearchHelperObj = new SearchHelper(base.UserID, base.Language, base.TenantName);

                    // Searches every FILEFORMAT entity, sorted by FILEFORMATID in ascending order.
                    // It selects the ID, the Mac creator and type, the extension, the metadata
                    // processor and the format name, which are the fields GetXMPProcessor queries.
                    SearchHelperObj.Init("FILEFORMAT", "ENTITY");

                    SearchHelperObj.SearchAllFacets = false;
                    SearchHelperObj.SortColumnName = "FILEFORMATID";
                    SearchHelperObj.SortOrder = "ASC";
                    SearchHelperObj.AddFields("FILEFORMATID", "FILEFORMAT");
                    SearchHelperObj.AddFields("MACCREATOR", "FILEFORMAT");
                    SearchHelperObj.AddFields("MACTYPE", "FILEFORMAT");
                    SearchHelperObj.AddFields("FILEEXTENSION", "FILEFORMAT");
                    SearchHelperObj.AddFields("METADATAPROCESSOR", "FILEFORMAT");
                    SearchHelperObj.AddFields("FILEFORMAT", "FILEFORMAT");

                    OutputXML = null;
                    ErrorXML = SearchHelperObj.DoSearch(ref OutputXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_FILEFORMATREADFAILED",
                                    GetType().ToString(), "GetFileFormatCollectionXML", null, ErrorXML);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                    // The result is cached only after a successful search, so a failed search is
                    // retried on the next call.
                    FileFormatCollectionXMLDoc = new XPathDocument(new StringReader(OutputXML));
                    CacheManager.AddCacheItem(CacheKeyName, FileFormatCollectionXMLDoc);

                }
            }
            return null;
        }

        internal string LogErrorForJobDetails(string ErrorCode, string JobdetailsIDs, string ErrorMessage,
            string InnerError, StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue = ErrorType.ERROR)
        {
            XmlDocument JobErrorXmlDocument = null;
            string ErrorXML = null;
            XmlNode Jobnode = null;
            XmlNode ChildNode = null;
            XmlNode myNode = null;
            XmlNode myNode1 = null;
            string InputXML = null;
            XmlDocument myDoc = null;
            XmlNode DefaultNode = null;
            XmlNode RootNode = null;
            XmlNode GrandChildNode = null;
            string[] arrJobDetailsIDs;
            string[] CommaSeparator = new string[] { "," };
            OperationQueue AddJobErrorQueueObj = null;
            Operation AddJobErrorOperObj = null;
            OMInterface OMIObj = null;
            StringBuilder InputXML1;
            // Two operations share this queue: a BATCHUPDATE that sets the listed job details to
            // Error, followed by a CREATEDATA that stores the JOBERROR. Both go out in one Execute
            // call.
            AddJobErrorQueueObj = new OperationQueue(true);

            JobErrorXmlDocument = new XmlDocument();

            // InnerError is wrapped in ERRORCOLLECTION when its root is something else, just as in
            // the other LogError overloads.
            if (InnerError != null)
            {
                myDoc = new XmlDocument();
                myDoc.LoadXml(InnerError);
                if (myDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    DefaultNode = myDoc.CreateElement("ERRORCOLLECTION");
                    DefaultNode.InnerXml = InnerError;
                    InnerError = DefaultNode.OuterXml;
                }
            }

            Jobnode = JobErrorXmlDocument.CreateElement("JOBERROR");

            myNode = JobErrorXmlDocument.CreateElement("APPLICATIONNAME");
            // The application name is fixed here instead of being taken from the caller.
            myNode.InnerText = "Cataloger";
            Jobnode.AppendChild(myNode);

            myNode = JobErrorXmlDocument.CreateElement("ERRORTYPE");
            if (ErrorTypeValue == ErrorType.Error)
                myNode.InnerText = "ERROR";
            else
                myNode.InnerText = "EXCEPTION";
            Jobnode.AppendChild(myNode);

            myNode = JobErrorXmlDocument.CreateElement("ERRORMESSAGE");

            RootNode = JobErrorXmlDocument.CreateElement("ERROR");
            ChildNode = JobErrorXmlDocument.CreateElement("MESSAGE");

            GrandChildNode = JobErrorXmlDocument.CreateElement("ERRORCODE");
            if (!String.IsNullOrEmpty(ErrorCode))
            {
                GrandChildNode.InnerText = ErrorCode;
            }
            RootNode.AppendChild(GrandChildNode);
            ChildNode.InnerText = ErrorMessage;
            RootNode.AppendChild(ChildNode);
            if (InnerError != null)
            {
                myNode1 = JobErrorXmlDocument.CreateElement("ERRORDETAILS");
                myNode1.InnerXml = InnerError;
                RootNode.AppendChild(myNode1);
            }
            if (strdict_AdditionalInfo != null)
            {
                DefaultNode = JobErrorXmlDocument.CreateElement("ADDITIONALINFO");
                IDictionaryEnumerator mEnumerator = (IDictionaryEnumerator)strdict_AdditionalInfo.GetEnumerator();
                foreach (DictionaryEntry dict_entry in strdict_AdditionalInfo)
                {
                    myNode1 = JobErrorXmlDocument.CreateElement(dict_entry.Key.ToString().ToUpper());
                    if (dict_entry.Value != null)
                    {
                        myNode1.InnerXml = ALCommon.TrimAndReplaceSpecialChars(dict_entry.Value.ToString());
                    }

                    DefaultNode.AppendChild(myNode1);
                }
                RootNode.AppendChild(DefaultNode);
            }
            myNode.AppendChild(RootNode);
            Jobnode.AppendChild(myNode);
            // A comma-separated list is split and empty entries are dropped. For example, "5,7"
            // gives ["5","7"], while "5" gives a single entry.
            if (JobdetailsIDs.Contains(","))
            {
                arrJobDetailsIDs = JobdetailsIDs.Split(CommaSeparator, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                arrJobDetailsIDs = new string[] { "" };
                arrJobDetailsIDs[0] = JobdetailsIDs;
            }

            InputXML1 = new StringBuilder(100);
            InputXML1.Append("<ENTITYCOLLECTION>");
            InputXML1.Append("<JOBDETAILS AuthorizationRequired='FALSE'>");

            // The raw ID string is placed inside IN (...), so "5,7" becomes (5,7). The STATUS
            // element gives the value written to every matched row.
            InputXML1.AppendFormat(@"<FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>JOBDETAILSID</EXPRESSION>
							                            <OPERATOR>IN</OPERATOR>
							                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                            </FILTER>
						                            </FILTERLIST>
						                            <STATUS>Error</STATUS>
                                                ", JobdetailsIDs);

            InputXML1.Append("</JOBDETAILS>");
            InputXML1.Append("</ENTITYCOLLECTION>");

            AddJobErrorOperObj = new Operation("ENTITY", "BATCHUPDATE");
            AddJobErrorOperObj.AddParameter("INPUTXML", InputXML1.ToString());
            AddJobErrorQueueObj.AddOperation(AddJobErrorOperObj);

            // One JOBDETAILS_JOBERROR relation is added per ID. The same template node is given
            // each ID and then cloned, so the single JOBERROR is linked to every listed job
            // detail.
            myNode = JobErrorXmlDocument.CreateElement("JOBDETAILS_JOBERROR");
            ((XmlElement)myNode).SetAttribute("TYPE", "RELATION");
            ((XmlElement)myNode).SetAttribute("PARENTID", "TRUE");

            for (int i = 0; i < arrJobDetailsIDs.Length; i++)
            {
                myNode.InnerText = arrJobDetailsIDs[i];
                Jobnode.AppendChild(myNode.CloneNode(true));
            }

            JobErrorXmlDocument.AppendChild(Jobnode);
            InputXML = JobErrorXmlDocument.InnerXml;

            AddJobErrorOperObj = new Operation("ENTITY", "CREATEDATA");
            AddJobErrorOperObj.AddParameter("INPUTXML", InputXML);
            AddJobErrorQueueObj.AddOperation(AddJobErrorOperObj);
            OperationXML = AddJobErrorQueueObj.Xml;
            OMIObj = new OMInterface(UserID, Language, TenantName);
            // Unlike LogError(ref), no ERRORID is read back. The caller gets only the error text
            // from Execute, or null.
            ErrorXML = OMIObj.Execute(ref OperationXML);

            return ErrorXML;

        }

        internal string UpdateJobDetailsStatus(string JobdetailsIDs, string Status)
        {
            OperationQueue UpdateJobDetailsStatusQueueObj = null;
            Operation UpdateJobDetailsStatusOperObj = null;
            OMInterface OMIObj = null;
            StringBuilder InputXML1;
            // Sends a single BATCHUPDATE over the JOBDETAILS rows whose IDs are in the
            // comma-separated list. For example, "5,7" with "Done" sets STATUS Done on rows 5 and
            // 7.
            UpdateJobDetailsStatusQueueObj = new OperationQueue(true);
            InputXML1 = new StringBuilder(100);
            InputXML1.Append("<ENTITYCOLLECTION>");
            InputXML1.Append("<JOBDETAILS AuthorizationRequired='FALSE'>");
            InputXML1.AppendFormat(@"<FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>JOBDETAILSID</EXPRESSION>
							                            <OPERATOR>IN</OPERATOR>
							                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                            </FILTER>
						                            </FILTERLIST>
						                            <STATUS>{1}</STATUS>
                                                ", JobdetailsIDs, Status);
            InputXML1.Append("</JOBDETAILS>");
            InputXML1.Append("</ENTITYCOLLECTION>");
            UpdateJobDetailsStatusOperObj = new Operation("ENTITY", "BATCHUPDATE");
            UpdateJobDetailsStatusOperObj.AddParameter("INPUTXML", InputXML1.ToString());
            UpdateJobDetailsStatusQueueObj.AddOperation(UpdateJobDetailsStatusOperObj);
            OperationXML = UpdateJobDetailsStatusQueueObj.Xml;
            OMIObj = new OMInterface(UserID, Language, TenantName);
            ErrorXML = OMIObj.Execute(ref OperationXML);
            return ErrorXML;
        }

        internal string LogError(string ErrorCode, string CatalogJobID, string ErrorMessage,
                    string InnerError, StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue)
        {
            XmlDocument JobErrorXmlDocument = null;
            string ErrorXML = null;
            XmlNode Jobnode = null;
            XmlNode myNode = null;
            XmlNode myNode1 = null;
            string InputXML = null;
            CommonFunctions objCommonFunctions = null;
            XmlDocument myDoc = null;
            XmlNode DefaultNode = null;
            XmlNode RootNode = null;
            XmlNode ChildNode = null;
            XmlNode GrandChildNode = null;


            JobErrorXmlDocument = new XmlDocument();
            // A separate CommonFunctions instance stores the error, so its working fields and
            // error collector are not shared with this instance.
            objCommonFunctions = new CommonFunctions(UserID, Language, TenantName);
            if (InnerError != null)
            {
                myDoc = new XmlDocument();
                myDoc.LoadXml(InnerError);
                if (myDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    DefaultNode = myDoc.CreateElement("ERRORCOLLECTION");
                    DefaultNode.InnerXml = InnerError;
                    InnerError = DefaultNode.OuterXml;
                }
            }

            Jobnode = JobErrorXmlDocument.CreateElement("JOBERROR");

            myNode = JobErrorXmlDocument.CreateElement("APPLICATIONNAME");
            myNode.InnerText = "Cataloger";
            Jobnode.AppendChild(myNode);

            myNode = JobErrorXmlDocument.CreateElement("ERRORTYPE");
            if (ErrorTypeValue == ErrorType.Error)
                myNode.InnerText = "ERROR";
            else
                myNode.InnerText = "EXCEPTION";
            Jobnode.AppendChild(myNode);

            myNode = JobErrorXmlDocument.CreateElement("ERRORMESSAGE");

            RootNode = JobErrorXmlDocument.CreateElement("ERROR");
            ChildNode = JobErrorXmlDocument.CreateElement("MESSAGE");

            GrandChildNode = JobErrorXmlDocument.CreateElement("ERRORCODE");
            if (!String.IsNullOrEmpty(ErrorCode))
            {
                GrandChildNode.InnerText = ErrorCode;
            }
            RootNode.AppendChild(GrandChildNode);
            ChildNode.InnerText = ErrorMessage;
            RootNode.AppendChild(ChildNode);
            if (InnerError != null)
            {
                myNode1 = JobErrorXmlDocument.CreateElement("ERRORDETAILS");
                myNode1.InnerXml = InnerError;
                RootNode.AppendChild(myNode1);
            }
            if (strdict_AdditionalInfo != null)
            {
                DefaultNode = JobErrorXmlDocument.CreateElement("ADDITIONALINFO");
                IDictionaryEnumerator mEnumerator = (IDictionaryEnumerator)strdict_AdditionalInfo.GetEnumerator();
                foreach (DictionaryEntry dict_entry in strdict_AdditionalInfo)
                {
                    myNode1 = JobErrorXmlDocument.CreateElement(dict_entry.Key.ToString().ToUpper());
                    if (dict_entry.Value != null)
                    {
                        myNode1.InnerXml = ALCommon.TrimAndReplaceSpecialChars(dict_entry.Value.ToString());
                    }

                    DefaultNode.AppendChild(myNode1);
                }
                RootNode.AppendChild(DefaultNode);
            }

            myNode.AppendChild(RootNode);
            Jobnode.AppendChild(myNode);

            // The relation is fixed to CATALOGJOB_JOBERROR, which links the error to the catalog
            // job CatalogJobID.
            myNode = JobErrorXmlDocument.CreateElement("CATALOGJOB_JOBERROR");
            ((XmlElement)myNode).SetAttribute("TYPE", "RELATION");
            ((XmlElement)myNode).SetAttribute("PARENTID", "TRUE");
            myNode.InnerText = CatalogJobID;
            Jobnode.AppendChild(myNode);

            JobErrorXmlDocument.AppendChild(Jobnode);
            InputXML = JobErrorXmlDocument.InnerXml;
            ErrorXML = objCommonFunctions.LogError(ref InputXML);

            return ErrorXML;

        }
        #endregion

        internal string ReadAsset_FacetTypeHierarchy(out XPathDocument FacetTypeXMLDoc)
        {
            string OutputXML = null;
            FacetTypeXMLDoc = null;
            // Requests the FACET-level type hierarchy of the DIGITALASSET entity. Any error is
            // returned unwrapped, and FacetTypeXMLDoc stays null.
            QMQueueObj = new OperationQueue(false);
            OperObj = new Operation("RELATION", "READTYPEHIERARCHY");
            OperObj.AddParameter("TYPENAME", "DIGITALASSET");
            OperObj.AddParameter("OBJECTTYPE", "ENTITY");
            OperObj.AddParameter("HIERARCHYLEVEL", "FACET");
            QMQueueObj.AddOperation(OperObj);
            OperationXML = QMQueueObj.Xml;
            OMIObj = new OMInterface(UserID, Language, TenantName);
            ErrorXML = OMIObj.GetTypeData(OperationXML, ref OutputXML);
            if (ErrorXML != null)
            {
                return ErrorXML;
            }
            // The result is parsed into a read-only XPathDocument, suited to the repeated XPath
            // queries that callers such as
            // SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes make.
            FacetTypeXMLDoc = new XPathDocument(new StringReader(OutputXML));

            return null;
        }

        internal string SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(XPathNodeIterator DigitalAssetFacetTypeRelNodes, XmlDocument InputXMLDocument, string DA_FacetRelXPath)
        {
            XPathNavigator PrimaryKeyNavigator = null;
            XmlNodeList ContainsTypeListNodes;
            XmlNodeList PrimaryKeyList;
            XmlNode NewPrimaryKeyNode;
            ulong UniqueID = 0;
            string CurrentRelationshipName;
            string facetRelXpath;
            // Each TYPE node gives a RelationshipName attribute, a PRIMARYKEY child naming the key
            // element, and a TYPENAME child naming the contained facet element.
            while (DigitalAssetFacetTypeRelNodes.MoveNext())
            {
                CurrentRelationshipName = DigitalAssetFacetTypeRelNodes.Current.GetAttribute("RelationshipName", "");
                PrimaryKeyNavigator = DigitalAssetFacetTypeRelNodes.Current.SelectSingleNode("PRIMARYKEY");
                facetRelXpath = DA_FacetRelXPath + "*/" + CurrentRelationshipName;

                // The path is evaluated against the whole document, so it matches R1 nodes under
                // every parent that fits the prefix.
                ContainsTypeListNodes = InputXMLDocument.SelectNodes(facetRelXpath);
                foreach (XmlNode CurrentFacetNode in ContainsTypeListNodes)
                {
                    ((XmlElement)CurrentFacetNode).SetAttribute("TrackChanges", "TRUE");
                    // The TYPENAME children of each relationship node are the facet instances that
                    // receive a key.
                    PrimaryKeyList = CurrentFacetNode.SelectNodes(DigitalAssetFacetTypeRelNodes.Current.SelectSingleNode("TYPENAME").Value);
                    foreach (XmlNode PrimaryKeyChildNode in PrimaryKeyList)
                    {
                        // Welbeza.UniqueID.Read is called only when the key is absent, so IDs are
                        // drawn once per new node and not for nodes that already carry one.
                        if (PrimaryKeyChildNode.SelectSingleNode(PrimaryKeyNavigator.Value) == null)
                        {
                            Welbeza.UniqueID.Read(ref UniqueID);
                            NewPrimaryKeyNode = InputXMLDocument.CreateElement(PrimaryKeyNavigator.Value);
                            NewPrimaryKeyNode.InnerText = UniqueID.ToString();
                            PrimaryKeyChildNode.AppendChild(NewPrimaryKeyNode); ;
                        }
                    }
                    // Descends into the related facet types, passing this level's path plus "/" as
                    // the new prefix, so nested relationships get keys and TrackChanges as well.
                    SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(DigitalAssetFacetTypeRelNodes.Current.Select("RELATEDFACETTYPECOLLECTION/TYPE"), InputXMLDocument, facetRelXpath + "/");
                }
            }
            // Nothing is reported back: the input document is changed in place and null is always
            // returned.
            return null;
        }

        public static string GetCallerIdentity()
        {
            // Returns the fixed engine identity that ImpersonateUser passes as the caller
            // identity.
            return str_CallerIdentity;
        }
    }
}
