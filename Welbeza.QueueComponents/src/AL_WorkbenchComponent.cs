/*
 * Processes queued XML request messages, and for a CLEAR_WEBDAV_LOCATION event deletes folders
 * below a WebDAV root read from configuration. ProcessMessage reads the request header into
 * instance fields and passes the INPUTXML node to ProcesInputXML. That method dispatches on the
 * EVENT name to ClearWebDAVLocation, which builds a Context from those fields. IsInsideFolder
 * limits every deletion to paths strictly below the configured root. Failures at each level are
 * caught and written to the Windows event log by LogErrorEvent, so no exception leaves
 * ProcessMessage.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.Xml.XPath;
using Welbeza.IOProxy;

namespace Welbeza.QueueComponents
{
    public class AL_WorkbenchComponent : ALQueueComponent
    {
        /// <summary>
        /// Header values are set by ProcessMessage and read later by ClearWebDAVLocation, so they
        /// always describe the most recently processed message.
        /// </summary>
        private ulong ul_UserID;
        private ulong ul_SessionID;
        private string str_TenantName;
        private string str_UserID;
        private string str_Language;
        private string str_SessionID;

        private string str_SolutionName;

        public override void ProcessMessage(string ProcessMessageXML)
        {
            XPathDocument xmldoc_ProcessMessageXML = null;
            XPathNavigator xmlnav_RootNavigator = null;
            XPathNavigator xmlnav_ProcessMessageXML = null, xmlnav_InputXML = null;

            try
            {
                //create XMLNavigator for the input XML
                xmldoc_ProcessMessageXML = new XPathDocument(new StringReader(ProcessMessageXML));
                xmlnav_RootNavigator = xmldoc_ProcessMessageXML.CreateNavigator();

                // A missing REQUEST or header element makes SelectSingleNode return null, and the
                // following Value access throws; the catch below logs that.
                xmlnav_ProcessMessageXML = xmlnav_RootNavigator.SelectSingleNode("REQUEST");
                //get TenantName and other attribute from the input XML
                str_TenantName = xmlnav_ProcessMessageXML.SelectSingleNode("REQUESTHEADER/TENANTNAME").Value;
                str_UserID = xmlnav_ProcessMessageXML.SelectSingleNode("REQUESTHEADER/USERID").Value;
                // UInt64.Parse throws on an empty, negative or non-numeric USERID, so the message
                // is logged and not processed.
                ul_UserID = UInt64.Parse(str_UserID);
                str_SessionID = xmlnav_ProcessMessageXML.SelectSingleNode("REQUESTHEADER/SESSIONID").Value;
                ul_SessionID = UInt64.Parse(str_SessionID);
                str_Language = xmlnav_ProcessMessageXML.SelectSingleNode("REQUESTHEADER/LANGUAGE").Value;

                str_SolutionName = xmlnav_ProcessMessageXML.SelectSingleNode("REQUESTHEADER/SOLUTIONNAME").Value;
                //Read Input XML Node
                xmlnav_InputXML = xmlnav_ProcessMessageXML.SelectSingleNode("INPUTXML");
                ProcesInputXML(xmlnav_InputXML);
            }
            catch (Exception ex)
            {
                // Once INPUTXML has been found only that fragment is logged; before that the whole
                // message text is logged.
                LogErrorEvent("EXCEPTION", ex.Message, xmlnav_InputXML != null ? xmlnav_InputXML.OuterXml : ProcessMessageXML, ex.StackTrace);
            }
            finally
            {
            }
            return;
        }

        #region ProcesInputXML
        private void ProcesInputXML(XPathNavigator xpNav_InputXML)
        {
            string processid = null;
            string eventName = null;
            string Webdavloc = null;
            string err_appMsg = null;

            try
            {
                eventName = xpNav_InputXML.SelectSingleNode("EVENT").Value;
                // The event name is upper-cased, so "clear_webdav_location" matches too; any other
                // event is ignored without logging.
                switch (eventName.ToUpper())
                {
                    case "CLEAR_WEBDAV_LOCATION":
                        processid = xpNav_InputXML.SelectSingleNode("PROCESSID").Value;
                        Webdavloc = xpNav_InputXML.SelectSingleNode("WEBDAVLOCATION").Value;
                        ClearWebDAVLocation(processid, Webdavloc);
                        break;

                    default:
                        break;
                }
                if (err_appMsg != null)
                {
                    // For any application exception
                    LogErrorEvent("ERROR", err_appMsg, xpNav_InputXML.OuterXml, null);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here with the INPUTXML fragment and do not reach
                // ProcessMessage.
                LogErrorEvent("EXCEPTION", ex.Message, xpNav_InputXML.OuterXml, ex.StackTrace);
            }
            finally
            {
            }
            return;
        }
        #endregion

        #region ClearWebDAVLocation
        private void ClearWebDAVLocation(string str_ProcessID, string str_WebDAVLocation)
        {
            string xmlPath = null;
            string webdavpath = null;
            string folderpath = null;
            StringBuilder xmlDataPath = null;
            XPathDocument xmlDoc = null;
            XPathNavigator xPathNav = null;
            Context appContext = null;
            StringBuilder addltnlinfo = null;
            try
            {
                addltnlinfo = new StringBuilder(100);
                // Nothing happens unless the location names an existing file, not a directory.
                if ((!string.IsNullOrEmpty(str_WebDAVLocation)) && File.Exists(str_WebDAVLocation))
                {
                    addltnlinfo.Append(@"<ADDITIONALINFO>
                                                        <APINAME>AL_WorkbenchComponent.ClearWebDAVLocation()</APINAME>
                                                        <THREADID>" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + @"</THREADID>
                                                         <WORKFLOWPROCESSID>" + str_ProcessID + @"</WORKFLOWPROCESSID>
                                                        <WEBDAVLOCATION>" + str_WebDAVLocation + "</WEBDAVLOCATION></ADDITIONALINFO>");

                    // The additional-info XML built above is passed to the Context together with
                    // the header fields.
                    appContext = new Context(ul_UserID, ul_SessionID, str_TenantName, str_SolutionName,addltnlinfo.ToString());

                    xmlDataPath = new StringBuilder(25);
                    xmlDataPath.Append(ALCommon.GetConfigurationXMLPath() + @"\Welbeza.xml");
                    xmlDoc = new XPathDocument(xmlDataPath.ToString());
                    xPathNav = xmlDoc.CreateNavigator().SelectSingleNode("Welbeza/Settings/add[@name=\"WEBDAVLOCATION\"]");
                    // If the setting is missing, webdavpath stays null, so both containment checks
                    // fail and nothing is deleted.
                    if (xPathNav != null)
                    {
                        webdavpath = xPathNav.GetAttribute("value", "");
                    }

                    // The folder holding the file is deleted, not just the file. If the file sits
                    // directly in the root, xmlPath equals the root and IsInsideFolder returns
                    // false, so the root itself survives.
                    xmlPath = Path.GetDirectoryName(str_WebDAVLocation);
                    if (IsInsideFolder(webdavpath, xmlPath))
                    {
                        SASMOMDirectory.DeleteFolder(xmlPath, true, appContext);
                    }

                    string tenantpath = webdavpath + @"\" + str_TenantName;
                    folderpath = tenantpath + @"\" + str_ProcessID;
                    // Tenant name and process id come from the message, so each step is checked: a
                    // process id of "..\..\x" normalizes to a path outside tenantpath and fails.
                    // Directory.Exists skips a missing folder. If the file sat directly in the
                    // process folder, xmlPath and folderpath are the same path.
                    if (IsInsideFolder(webdavpath, tenantpath) && IsInsideFolder(tenantpath, folderpath) && Directory.Exists(folderpath))
                    {
                        SASMOMDirectory.DeleteFolder(folderpath, true, appContext);
                    }
                }
            }

            catch (Exception ex)
            {
                // The process id, not the XML, is logged as the input for failures here.
                LogErrorEvent("EXCEPTION", ex.Message, str_ProcessID, ex.StackTrace);
            }        
        }

        /// <summary>
        /// Returns true only for a path strictly below baseFolder after normalization. With base
        /// "C:\dav", root becomes "C:\dav\": "C:\dav\t1" is true, "C:\dav" is false because it is
        /// shorter than the root, and "C:\davx\a" is false because it does not start with the root.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            if (string.IsNullOrEmpty(baseFolder) || string.IsNullOrEmpty(path))
            {
                return false;
            }
            // Appending the separator stops a sibling such as "C:\davx" from matching the prefix
            // "C:\dav".
            string root = Path.GetFullPath(baseFolder + @"\");
            string fullPath = Path.GetFullPath(path);
            return fullPath.Length > root.Length && fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region LogErrorEvent
        /// <summary>
        /// Writes an Error entry with the input, message and, when present, the stack trace.
        /// </summary>
        private void LogErrorEvent(string Type, string ErrorDetails, string InputXML, string StackTrace)
        {
            try
            {
                if (EventLogObj == null)
                {
                    // The event log object is created on first use and reused afterwards.
                    EventLogObj = new EventLog("SAS MOM", ".", "AL_WorkbenchComponent");
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder(50);
                sb.AppendFormat("AL_WorkbenchComponent : InputXML \r:- {0} \r\n", InputXML);
                sb.AppendFormat("Message :- {0} \r\n", ErrorDetails);
                if (!string.IsNullOrEmpty(StackTrace))
                    sb.AppendFormat("Stack Trace :- {0} \r\n", StackTrace);

                EventLogObj.WriteEntry(sb.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
            catch
            {
            }
        }
        #endregion LogErrorEvent
    }
}
