/*
 * Routes media-processing requests for one tenant, user, session and solution, using a media
 * router XML configuration file under the installation directory. IsMediaProcessorRequired runs a
 * file-format search to decide whether a processor is needed, and reads that format's application
 * type and job path. SendRequestToMediaProcessor resolves queues and paths from the same file,
 * wraps the caller's XML in a REQUEST envelope built by PrepareRequestXML, and posts it to a
 * message queue. TransformResponseXML later reverses the path substitution in a returned envelope.
 * The Get* methods read single path values from the same configuration and report failures as
 * message strings.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Messaging;
using System.Configuration;
using System.Text;
namespace Welbeza
{
public class MediaRequestRouter
{

        private string m_TenantName;
        public string TenantName
        {
            get { return m_TenantName; }
            set { m_TenantName = value; }
        }

        private string m_UserID;
        public string UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }

        private string m_SessionID;
        public string SessionID
        {
            get { return m_SessionID; }
            set { m_SessionID = value; }
        }

        private string m_Language;
        public string Language
        {
            get { return m_Language; }
            set { m_Language = value; }
        }

        private string m_SolutionName;
        public string SolutionName
        {
            get { return m_SolutionName; }
            set { m_SolutionName = value; }
        }

        private string m_InputXML;
        public string InputXML
        {
            get { return m_InputXML; }
            set { m_InputXML = value; }
        }

        private string m_RequestID;
        public string RequestID
        {
            get { return m_RequestID; }
            set { m_RequestID = value; }
        }

        private string m_ApplicationType;
        public string ApplicationType
        {
            get { return m_ApplicationType; }
            set { m_ApplicationType = value; }
        }

        private string m_ExtraInformation;
        public string ExtraInformation
        {
            get { return m_ExtraInformation; }
            set { m_ExtraInformation = value; }
        }

        /// <summary>
        /// Response queue written into OUTPUTQPATH of each request; a value set by the caller
        /// before sending takes precedence over MEDIAOUTPUTQPATH in the configuration.
        /// </summary>
        private string m_MediaOutputQueuePath;
        public string MediaOutputQueuePath
        {
            get { return m_MediaOutputQueuePath; }
            set { m_MediaOutputQueuePath = value; }
        }

        /// <summary>
        /// Used as the administration queue of the sender; filled from UNDELIVEREDQPATH only while
        /// still null or empty.
        /// </summary>
        private string m_UndeliveredQueuePath;
        public string UndeliveredQueuePath
        {
            get { return m_UndeliveredQueuePath; }
            set { m_UndeliveredQueuePath = value; }
        }

        /// <summary>
        /// Target queue for requests. Once filled from the configuration it is not re-read, so
        /// later sends on the same instance keep going to the first queue found even if the
        /// application type changes.
        /// </summary>
        private string m_MediaServerQueuePath;
        public string MediaServerQueuePath
        {
            get { return m_MediaServerQueuePath; }
            set { m_MediaServerQueuePath = value; }
        }

        /// <summary>
        /// When false, PrepareRequestXML copies InputXML unchanged instead of swapping the
        /// replaceable path for the network path.
        /// </summary>
        private bool m_ReplaceNetworkDrivePath = true;
        public bool ReplaceNetworkDrivePath
        {
            get { return m_ReplaceNetworkDrivePath; }
            set { m_ReplaceNetworkDrivePath = value; }
        }

        /// <summary>
        /// Holds the last error text; the methods also return it, so callers can use the return
        /// value directly.
        /// </summary>
        private string str_ErrorXML;
        private string str_MediaRouterConfigPath;

    /// <summary>
    /// The solution name is stored upper-cased so it can be compared with the configuration's
    /// SOLUTIONNAME attributes, which the XPath queries also upper-case; a null solution name makes
    /// ToUpper throw here.
    /// </summary>
    public MediaRequestRouter(string str_TenantName, string str_UserID, string str_SessionID, string str_Language, string str_SolutionName)
    {
        m_Language = str_Language;
        m_SessionID = str_SessionID;
        m_TenantName = str_TenantName;
        m_UserID = str_UserID;
        m_SolutionName = str_SolutionName.ToUpper();
        // The configuration file is not cached: every method that needs it loads it again from
        // this path, so edits to the file take effect on the next call.
        str_MediaRouterConfigPath = ALCommon.GetInstallationDir() + @"Configuration\XML\MediaRequestRouter.xml";

    }

    /// <summary>
    /// Returns true only when the file format's MEDIAPROCESSORREQUIRED element holds exactly "1".
    /// str_FileFormatDetails receives the raw search result and ApplicationType receives the
    /// format's APPLICATIONTYPE. str_JobPath receives the REPLACEABLEPATH of the matching
    /// application, or stays null. Failures are thrown as exceptions rather than returned.
    /// </summary>
    public bool IsMediaProcessorRequired(string str_InputFileFormat,out string ApplicationType, out string str_FileFormatDetails, out string str_JobPath)
    {
        StringBuilder str_InputXML = new StringBuilder(200);
        string str_SearchXML= null;
        XPathDocument objXPD = null;
        XPathNavigator objXPN = null;
        XPathDocument objConfigXPD = null;
        XPathNavigator objConfigXPN = null;
        XPathNavigator objMediaProcNav = null;
        XPathNavigator objAppNav = null;
        XPathNavigator objJobPathNav = null;
        try
        {
            // Set before any work so both out values are null on every normal return path that
            // does not overwrite them.
            str_JobPath = null;
            ApplicationType = null;
                // Every inserted value passes through SecurityElement.Escape, so characters such
                // as < or & in a file format or tenant name cannot break the search XML.
                // Placeholder {3} is the file format and {4} the session ID, which matches the
                // argument order below.
                str_InputXML.AppendFormat(
                                            @" <SEARCH>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'></SESSIONINFO>
                                                <TARGETOBJECT>FILEFORMAT</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
		                                                    <EXPRESSION>FILEFORMAT</EXPRESSION>
		                                                    <OPERATOR>EQUALTO</OPERATOR>
		                                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
		                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                    </FILTER>
                                                    </FILTERLIST>
                                                </TARGETENTITY>
                                            </SEARCH>",
                                            System.Security.SecurityElement.Escape(m_Language),
                                            System.Security.SecurityElement.Escape(m_TenantName),
                                            System.Security.SecurityElement.Escape(m_UserID),
                                            System.Security.SecurityElement.Escape(str_InputFileFormat),
                                            System.Security.SecurityElement.Escape(m_SessionID));
            // On a web service machine the search is run in-process through the object manager
            // library; elsewhere it goes through the search web service proxy. Both fill
            // str_ErrorXML and str_SearchXML in the same way.
            if (ALCommon.GetInstallationDetails().IsWebServiceMachine)
            {

                string str_omPath = ALCommon.GetInstallationDir() + @"\ALServices\bin\ObjectManagerInterface.dll";
                System.Reflection.Assembly ass = System.Reflection.Assembly.LoadFrom(str_omPath);
                object obj = null;
                Type clientObjectType = null;
                System.Reflection.MethodInfo mi = null;
                //create an object using the explicit namespace and class name
                //also require the parameters in proper types for the constructor
                clientObjectType = ass.GetType("Welbeza.Framework.OMInterface");
                // The constructor expects the user ID as a ulong, so a non-numeric UserID throws a
                // FormatException here.
                object[] Parameters = { ulong.Parse(m_UserID), "ENGLISH", m_TenantName };
                obj = Activator.CreateInstance(clientObjectType, Parameters);
                //get the Method name and the parameters
                mi = clientObjectType.GetMethod("GetHierarchialData",
                             new Type[] { typeof(string), typeof(String).MakeByRefType() });
                if (mi != null)
                {
		   object[] MethodParameters = {str_InputXML.ToString(), null};
                   str_ErrorXML = (string)mi.Invoke(obj, MethodParameters);
                   if (str_ErrorXML == null)
                   {
                       str_SearchXML = (string)MethodParameters[1];

                   }
                   else
                    {
                        throw new Exception("Error while searching File Format. Error XML : " + str_ErrorXML);
                    }
                   
                }
                else
                {
                    throw new Exception("Error while searching File Format. Method GetHierarchialData could not be found");
                }

            }
            else
            {
                Welbeza.WebServices.ALSearchWS.Search objSearch = new Welbeza.WebServices.ALSearchWS.Search();
                objSearch.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                str_ErrorXML = objSearch.GetHierarchialData(str_InputXML.ToString(),ref str_SearchXML);
            }
            



            // Reached by both branches; the in-process branch has already thrown on an error, so
            // this check is what catches web service errors.
            if (str_ErrorXML != null)
            {
                throw new Exception("Error while searching File Format. Error XML : " + str_ErrorXML);
            }

            objXPD = new XPathDocument(new System.IO.StringReader(str_SearchXML));
            objXPN = objXPD.CreateNavigator();
            XPathNavigator objNav = objXPN.SelectSingleNode("/FILEFORMATCOLLECTION/FILEFORMAT/MEDIAPROCESSORREQUIRED");
            // Assigned before the format check, but when that check throws, the caller gets the
            // exception and not this value.
            str_FileFormatDetails = str_SearchXML;
            
            // No MEDIAPROCESSORREQUIRED element means the search found no matching format, which
            // is reported as an invalid format.
            if (objNav== null)
            {
                throw new System.ApplicationException("Invalid File Format.");
            
            }

              
            
            // Only the exact text "1" counts; "0", "true" or a padded " 1" all return false, and
            // the configuration file is never opened in that case.
            if(objNav.InnerXml.ToUpper() != "1")
            {
                return false;
            }
            else
            {
               XPathNavigator objAppTypeNav =  objXPN.SelectSingleNode("/FILEFORMATCOLLECTION/FILEFORMAT/APPLICATIONTYPE");

               if (objAppTypeNav != null)
               {
                   ApplicationType = objAppTypeNav.Value;

               }

                objConfigXPD = new XPathDocument(str_MediaRouterConfigPath);
                objConfigXPN = objConfigXPD.CreateNavigator();
                // A processor entry for this solution is tried first, with the SOLUTIONNAME
                // attribute upper-cased before comparison; if none exists the entry named DEFAULT
                // is used.
                objMediaProcNav = objConfigXPN.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [(translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'))='" + SolutionName.ToUpper() + "']");
                if (objMediaProcNav == null)
                {
                    objMediaProcNav = objConfigXPN.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [(translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'))='DEFAULT']");
                }

                if (objMediaProcNav == null)
                {
                    throw new Exception("Invalid Media Router configuration");
                }

                // Checked only after the configuration lookup, so a missing router configuration
                // is reported ahead of a missing application type.
                if (String.IsNullOrEmpty(ApplicationType))
                {
                    throw new Exception("Invalid File Format configuration");
                }

                // The TYPE attribute is upper-cased but ApplicationType is used as returned by the
                // search, so it matches only when the search already returns capitals. With no
                // matching application the method still returns true with a null job path.
                objAppNav = objMediaProcNav.SelectSingleNode("APPLICATION [translate(@TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')= '" + ApplicationType + "']");
                if (objAppNav != null)
                {
                    if (objAppNav.SelectSingleNode("FILEPATH/REPLACEABLEPATH") != null)
                    {
                        str_JobPath = objAppNav.SelectSingleNode("FILEPATH/REPLACEABLEPATH").Value;

                    }
                    else
                    {
                        str_JobPath = null;
                    }    
                }
                return true;
            }
        }
        catch (Exception e)
        {
            
            throw e;
        }  
    }

    
    /// <summary>
    /// Sends at normal message priority; otherwise identical to the overload below.
    /// </summary>
    public string SendRequestToMediaProcessor(string InputXML, string ApplicationType, string RequestID, string ExtraInformation)
    {
        return SendRequestToMediaProcessor(InputXML, ApplicationType, RequestID, ExtraInformation, MessagePriority.Normal);

    }

    /// <summary>
    /// Returns an error text on configuration or parsing failure, otherwise the result of the queue
    /// send. Exceptions are caught and returned as their message, so callers must check the string
    /// rather than catch.
    /// </summary>
    public string SendRequestToMediaProcessor(string InputXML, string ApplicationType, string RequestID, string ExtraInformation,MessagePriority Priority)
    {
        


        XPathDocument objXPD = null;
        XPathNavigator objNav = null;
        XPathNavigator objRouterNav = null;
        XPathNavigator objFilePath = null;
        XPathNavigator objAppNav = null;
        string str_NetworkPath = null;
        string str_ReplacablePath = null;
        string str_TimeOut = null;
        int iTimeOut = 0;
        MSMQWrapper objMSMQWrapper = null;

        // Upper-cased once here because the XPath queries below compare it with upper-cased TYPE
        // attributes.
        ApplicationType = ApplicationType.ToUpper();
        m_ApplicationType = ApplicationType;
        m_InputXML = InputXML;
        m_RequestID = RequestID;
        m_ExtraInformation = ExtraInformation;
        
        try
        {
            str_ReplacablePath = string.Empty;
            str_NetworkPath = string.Empty;
            objXPD = new XPathDocument(str_MediaRouterConfigPath);
            

            objNav = objXPD.CreateNavigator();

            // The queue paths and the processor entry are all read from this root, so the file
            // must have a MEDIAPROCESSORS root element; without it the next lookup throws and the
            // catch returns the message.
            objRouterNav = objNav.SelectSingleNode("/MEDIAPROCESSORS");
            if (string.IsNullOrEmpty(MediaOutputQueuePath))
            {
            objNav = objRouterNav.SelectSingleNode("MEDIAOUTPUTQPATH");
            if (objNav != null)
            {
                m_MediaOutputQueuePath = objNav.Value;
            }    
            }
            
            if(string.IsNullOrEmpty(UndeliveredQueuePath))
            {
            objNav = objRouterNav.SelectSingleNode("UNDELIVEREDQPATH");
            if (objNav != null)
            {
                m_UndeliveredQueuePath = objNav.Value;
            }
            }

            // Selects the processor entry for this solution that also has an APPLICATION of the
            // requested type. There is no DEFAULT fallback here, unlike in
            // IsMediaProcessorRequired and the Get* methods.
            objNav = objRouterNav.SelectSingleNode("MEDIAPROCESSOR[(translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'))='" + m_SolutionName + "' and APPLICATION[(translate(@TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'))='" + ApplicationType + "']]");
            if (objNav == null)
            {
                str_ErrorXML = "No media server supports the specified application type";
                return str_ErrorXML;

            }
            
            // ROUTEMESSAGETIMEOUT is required; if it is missing, reading Value throws and the
            // catch returns the exception message.
            str_TimeOut = objNav.SelectSingleNode("ROUTEMESSAGETIMEOUT").Value;
            objAppNav = objNav.SelectSingleNode("APPLICATION[(translate(@TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'))='" + ApplicationType + "']");
            if (objAppNav != null)
            {
                if (string.IsNullOrEmpty(MediaServerQueuePath))
                {
                m_MediaServerQueuePath = objAppNav.SelectSingleNode("MEDIAPROCESSORQPATH").Value;
                }
                // FILEPATH is optional, and both paths then stay empty so no substitution happens.
                // When it is present, both REPLACEABLEPATH and NETWORKPATH must exist, or the read
                // throws.
                objFilePath = objAppNav.SelectSingleNode("FILEPATH");
                if (objFilePath != null)
                {
                    str_ReplacablePath = objFilePath.SelectSingleNode("REPLACEABLEPATH").Value;
                    str_NetworkPath    = objFilePath.SelectSingleNode("NETWORKPATH").Value;
                }
            }
            // The envelope is built before the timeout is checked, so a bad timeout is found only
            // after this work is done.
            string str_RequestXML = PrepareRequestXML(InputXML, RequestID, ExtraInformation, str_NetworkPath,str_ReplacablePath);
            
            objMSMQWrapper = new MSMQWrapper(MediaServerQueuePath, QueueAccessMode.SEND);
            objMSMQWrapper.AdministrationQueuePath = UndeliveredQueuePath;
            objMSMQWrapper.MessagePriority = Priority;
            // The timeout is read as minutes: "5" gives TimeSpan(0, 5, 0), five minutes for the
            // message to reach the queue. Empty or non-integer text stops the send and returns an
            // error.
            if (!string.IsNullOrEmpty(str_TimeOut)
                && Int32.TryParse(str_TimeOut,out iTimeOut))
            {
                objMSMQWrapper.TimeToReachQueue = new TimeSpan(0,iTimeOut,0);
            }
            else
            {
                str_ErrorXML = "Invalid RouteMessageTimeout in the router configuration.";
                return str_ErrorXML;
            }
            // The message label combines tenant and solution, for example tenant T1 and solution
            // SOL give "T1 - SOL".
            str_ErrorXML = objMSMQWrapper.SendMessage(m_TenantName + " - " + m_SolutionName, str_RequestXML);
            return str_ErrorXML;

        }
        catch (Exception e)
        {
            str_ErrorXML = e.Message;
            return str_ErrorXML;
        }
       
    }

    /// <summary>
    /// Builds a REQUEST envelope with a REQUESTHEADER (user, session, solution, tenant, language,
    /// request ID and status NEW), then INPUTXML, OUTPUTQPATH and EXTRAINFORMATION.
    /// EXTRAINFORMATION keeps the two paths so TransformResponseXML can undo the path swap later.
    /// </summary>
    private string PrepareRequestXML(string InputXML, string RequestID, string ExtraInformation, string str_NWDrivePath, string str_ReplacablePath)
    {
        ALXMLDocument objALXMLDoc = new ALXMLDocument("REQUEST");

        objALXMLDoc.AppendChildNode("REQUEST", "REQUESTHEADER");

        objALXMLDoc.AppendChildNode("REQUESTHEADER", "USERID");
        objALXMLDoc.InnerText = m_UserID;

        objALXMLDoc.AppendChildNode("REQUESTHEADER", "SESSIONID");
        objALXMLDoc.InnerText = m_SessionID;

        objALXMLDoc.AppendChildNode("REQUESTHEADER", "SOLUTIONNAME");
        objALXMLDoc.InnerText = m_SolutionName;

        objALXMLDoc.AppendChildNode("REQUESTHEADER", "TENANTNAME");
        objALXMLDoc.InnerText = m_TenantName;

        objALXMLDoc.AppendChildNode("REQUESTHEADER", "LANGUAGE");
        objALXMLDoc.InnerText = m_Language;

        objALXMLDoc.AppendChildNode("REQUESTHEADER", "REQUESTID");
        objALXMLDoc.InnerText = RequestID;

        objALXMLDoc.AppendChildNode("REQUESTHEADER", "REQUESTSTATUS");
        objALXMLDoc.InnerText = "NEW";

        objALXMLDoc.AppendChildNode("REQUEST", "INPUTXML");
        // Substitution needs both paths and the flag. If REPLACEABLEPATH is P and NETWORKPATH is
        // N, every P in InputXML becomes N, so a file reference P\a.doc is sent as N\a.doc.
        if(!String.IsNullOrEmpty(str_ReplacablePath) 
            && !String.IsNullOrEmpty(str_NWDrivePath) 
            && ReplaceNetworkDrivePath)
        {
        objALXMLDoc.InnerXML = InputXML.Replace(str_ReplacablePath,str_NWDrivePath);
        }
        else
        {
            objALXMLDoc.InnerXML = InputXML;
        }

        objALXMLDoc.AppendChildNode("REQUEST", "OUTPUTQPATH");
        objALXMLDoc.InnerText = MediaOutputQueuePath;

        objALXMLDoc.AppendChildNode("REQUEST", "EXTRAINFORMATION");
        // The caller's extra information goes in as markup, and the FILEPATH element is appended
        // under it afterwards, so TransformResponseXML can find EXTRAINFORMATION/FILEPATH in the
        // returned envelope.
        objALXMLDoc.InnerXML = ExtraInformation;

        objALXMLDoc.AppendChildNode("EXTRAINFORMATION", "FILEPATH");
        objALXMLDoc.AppendChildNode("FILEPATH", "REPLACEABLEPATH");
        objALXMLDoc.InnerText = str_ReplacablePath;

        objALXMLDoc.AppendChildNode("FILEPATH", "NETWORKPATH");
        objALXMLDoc.InnerText = str_NWDrivePath;

        return objALXMLDoc.Outerxml;
    


    }

    /// <summary>
    /// Takes an envelope as produced by PrepareRequestXML and replaces NETWORKPATH with
    /// REPLACEABLEPATH inside INPUTXML, turning N\a.doc back into P\a.doc. ResponseXML is rewritten
    /// only on success; null means success and any other value is the error text.
    /// </summary>
    public string TransformResponseXML(ref string ResponseXML)
    {

        XmlDocument objXMLDoc = new XmlDocument();
        string str_DocText = null;
        XmlNode objNode = null;
        string str_RPath = null;
        string str_NWPath = null;

        try
        {
            objXMLDoc.LoadXml(ResponseXML);
            objNode = objXMLDoc.SelectSingleNode("/REQUEST");
            // Both path elements must be present in the response; a missing one throws, and the
            // catch returns the message while leaving ResponseXML unchanged.
            str_RPath = objNode.SelectSingleNode("EXTRAINFORMATION/FILEPATH/REPLACEABLEPATH").InnerXml;
            str_NWPath = objNode.SelectSingleNode("EXTRAINFORMATION/FILEPATH/NETWORKPATH").InnerXml;
            objNode = objNode.SelectSingleNode("INPUTXML");
            // With an empty network path nothing is replaced, because String.Replace rejects an
            // empty search string.
            str_DocText = String.IsNullOrEmpty(str_NWPath) ? objNode.InnerXml : objNode.InnerXml.Replace(str_NWPath, str_RPath);
            objNode.InnerXml = str_DocText;
            ResponseXML = objXMLDoc.OuterXml;
            objXMLDoc = null;
            return null;

        }
        catch (Exception e)
        {
            str_ErrorXML = e.Message;
            return str_ErrorXML;
        }


    }

    /// <summary>
    /// Returns null on success with str_JobPath set to the application's REPLACEABLEPATH; otherwise
    /// it returns a message and str_JobPath stays null. An unreadable configuration file is not
    /// caught here and throws to the caller.
    /// </summary>
    public string GetJobPath(string ApplicationType, out string str_JobPath)
    {

        

        XPathDocument objXPD = null;
        XPathNavigator objNav = null;
        XPathNavigator objRouterNav = null;
        XPathNavigator objAppNav = null;

        str_JobPath = null;
        if (string.IsNullOrEmpty(ApplicationType))
        {
            return "Invalid Application Type";
        }

        objXPD = new XPathDocument(str_MediaRouterConfigPath);

        objNav = objXPD.CreateNavigator();

        // Uses the solution's processor entry, or the DEFAULT entry when none matches, in the same
        // way as IsMediaProcessorRequired.
        objRouterNav = objNav.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + m_SolutionName.ToUpper() + "']");
        if (objRouterNav == null)
        {
            objRouterNav = objNav.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='DEFAULT']");
        }

        if (objRouterNav == null)
        {
            return "Invalid Media Router configuration";
        }

        // The application type is upper-cased here, so any casing of ApplicationType matches the
        // TYPE attribute.
        objAppNav = objRouterNav.SelectSingleNode("APPLICATION [translate(@TYPE, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')= '" + ApplicationType.ToUpper() + "']");

        if (objAppNav == null)
        {
            return "Invalid Media Router configuration";
        }

        // A missing REPLACEABLEPATH counts as a configuration error here, while
        // IsMediaProcessorRequired only leaves the job path null.
        if (objAppNav.SelectSingleNode("FILEPATH/REPLACEABLEPATH") != null)
        {
            str_JobPath = objAppNav.SelectSingleNode("FILEPATH/REPLACEABLEPATH").Value;

        }
        else
        {
            return "Invalid Media Router configuration";
        }

        return null;

    }

    /// <summary>
    /// Same lookup and return convention as GetJobPath, but yields the application's NETWORKPATH.
    /// </summary>
    public string GetNetworkPath(string ApplicationType, out string str_NetworkPath)
    {



        XPathDocument objXPD = null;
        XPathNavigator objNav = null;
        XPathNavigator objRouterNav = null;
        XPathNavigator objAppNav = null;

        str_NetworkPath = null;
        if (string.IsNullOrEmpty(ApplicationType))
        {
            return "Invalid Application Type";
        }


        objXPD = new XPathDocument(str_MediaRouterConfigPath);

        objNav = objXPD.CreateNavigator();

        objRouterNav = objNav.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + m_SolutionName.ToUpper() + "']");
        if (objRouterNav == null)
        {
            objRouterNav = objNav.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='DEFAULT']");
        }

        if (objRouterNav == null)
        {
            return "Invalid Media Router configuration";
        }

        objAppNav = objRouterNav.SelectSingleNode("APPLICATION [translate(@TYPE, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')= '" + ApplicationType.ToUpper() + "']");

        if (objAppNav == null)
        {
            return "Invalid Media Router configuration";
        }

        if (objAppNav.SelectSingleNode("FILEPATH/NETWORKPATH") != null)
        {
            str_NetworkPath = objAppNav.SelectSingleNode("FILEPATH/NETWORKPATH").Value;

        }
        else
        {
            return "Invalid Media Router configuration";
        }

        return null;
    }

    /// <summary>
    /// Returns both paths in one lookup. NETWORKPATH is checked first, so when both are missing the
    /// network path is the one reported. When REPLACEABLEPATH alone is missing, str_NetworkPath is
    /// already filled even though an error is returned.
    /// </summary>
    public string GetNetworkPath(string ApplicationType, out string str_NetworkPath, out string str_ReplacablePath)
    {



        XPathDocument objXPD = null;
        XPathNavigator objNav = null;
        XPathNavigator objRouterNav = null;
        XPathNavigator objAppNav = null;

        str_NetworkPath = null;
        str_ReplacablePath = null;
        if (string.IsNullOrEmpty(ApplicationType))
        {
            return "Invalid Application Type";
        }


        objXPD = new XPathDocument(str_MediaRouterConfigPath);

        objNav = objXPD.CreateNavigator();

        objRouterNav = objNav.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + m_SolutionName.ToUpper()+ "']");
        if (objRouterNav == null)
        {
            objRouterNav = objNav.SelectSingleNode("/MEDIAPROCESSORS/MEDIAPROCESSOR [translate(@SOLUTIONNAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='DEFAULT']");
        }

        if (objRouterNav == null)
        {
            return "Invalid Media Router configuration";
        }

        objAppNav = objRouterNav.SelectSingleNode("APPLICATION [translate(@TYPE, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')= '" + ApplicationType.ToUpper() + "']");

        if (objAppNav == null)
        {
            return "Invalid Media Router configuration";
        }

        if (objAppNav.SelectSingleNode("FILEPATH/NETWORKPATH") != null)
        {
            str_NetworkPath = objAppNav.SelectSingleNode("FILEPATH/NETWORKPATH").Value;

        }
        else
        {
            return "Invalid Media Router configuration";
        }

        // Both values are needed together, because callers of this overload use them as the two
        // sides of a path substitution.
        if (objAppNav.SelectSingleNode("FILEPATH/REPLACEABLEPATH") != null)
        {
            str_ReplacablePath = objAppNav.SelectSingleNode("FILEPATH/REPLACEABLEPATH").Value;

        }
        else
        {
            return "Invalid Media Router configuration";
        }

        return null;
    }   

}
}
