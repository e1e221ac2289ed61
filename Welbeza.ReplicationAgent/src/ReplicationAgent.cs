/*
 * Replicates file-system events described by queued XML requests onto a local destination path.
 * ProcessMessage reads the event type, element kind, paths and name from the request, then passes
 * them to updateNTFS, which creates, refreshes, renames or deletes the target. For file creates
 * and changes, getFileFromReplicationServer asks the file transfer service to write the file
 * beside the target as a ".bkp" copy, and updateNTFS then swaps that copy into place. LogDetails
 * appends start, end and error lines to one log file per day.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Text;


namespace Welbeza.ReplicationAgent
{
    public class ReplicationAgent : ALQueueComponent
    {
        public override bool InitializeComponent()
        {
            return true;
        }

        /// <summary>
        /// Each required element is read without a null check, so a missing node raises a
        /// NullReferenceException on InnerText; the catch below logs it and drops the request.
        /// OLDPATH is the only optional element and stays null when absent.
        /// </summary>
        public override void ProcessMessage(string MediaRequestXML)
        {

            string destinationPath = null;
            string replicationFilePath = null;
            string actualName = null;
            string changeElement = null;
            string eventType = null;
            string oldPathofFile = null;
            XmlDocument meidaRequestXMLDoc = null;



            try
            {
                meidaRequestXMLDoc = new XmlDocument();
                meidaRequestXMLDoc.LoadXml(MediaRequestXML);

                eventType = meidaRequestXMLDoc.SelectSingleNode("REQUEST/INPUTXML/EVENTTYPE").InnerText;
                destinationPath = meidaRequestXMLDoc.SelectSingleNode("REQUEST/INPUTXML/REPLICATIONPATH").InnerText;
                replicationFilePath = meidaRequestXMLDoc.SelectSingleNode("REQUEST/INPUTXML/REPLICATIONSERVERTEMPPATH").InnerText;
                actualName = meidaRequestXMLDoc.SelectSingleNode("REQUEST/INPUTXML/ACTUALNAME").InnerText;
                changeElement = meidaRequestXMLDoc.SelectSingleNode("REQUEST/INPUTXML/CHANGEELEMENT").InnerText;
                if (meidaRequestXMLDoc.SelectSingleNode("REQUEST/INPUTXML/OLDPATH") != null)
                {
                    oldPathofFile = meidaRequestXMLDoc.SelectSingleNode("REQUEST/INPUTXML/OLDPATH").InnerText;
                }

                // If updateNTFS throws outside its own try blocks (for example a failed rename),
                // control jumps to the catch and no "End" line is written for this request.
                LogDetails("Start", eventType, replicationFilePath, oldPathofFile);
                updateNTFS(eventType, changeElement, replicationFilePath, destinationPath, oldPathofFile, actualName);
                LogDetails("End", eventType, replicationFilePath, oldPathofFile);
            }
            catch (Exception err)
            {
                LogDetails("Exception in ProcessMessage of Replication Agent Response Handler...." + err.Message, "", "", "ReplicationAgentResponseExceptionLog");
            }

        }
        public override void StopApplication()
        {
            base.StopApplication();
        }

        /// <summary>
        /// Dispatches on EventType and ChangeElementName, both compared upper-cased so case does
        /// not matter; unknown event types fall to default and do nothing.
        /// </summary>
        private void updateNTFS(string EventType, string ChangeElementName, string SourcePath, string DestinationPath, string strOldPath, string ActualName)
        {
            string sRetXML = null;
            // A string literal is the same object for every call in the process, so locking on it
            // serializes the fetch-and-swap sequences across all threads and instances.
            string strLock = "d7f2460f-1ab9-4771-ae30-e164b390972e";
            Welbeza.IOProxy.Context objIOContext = null;
            StringBuilder additionalInfo = null;
            additionalInfo = new StringBuilder(100);
            // The context carries the thread id and request values, and is passed only to the IO
            // proxy DeleteFolder calls below.
            additionalInfo.Append(@"<ADDITIONALINFO>
                                        <THREADID>" + Thread.CurrentThread.ManagedThreadId.ToString() + @"</THREADID>
                                        <APINAME>ReplicationAgent.updateNTFS()</APINAME>
                                        <EVENTTYPE>" + EventType + @"</EVENTTYPE>
                                        <CHANGEELEMENTNAME>" + ChangeElementName + @"</CHANGEELEMENTNAME>
                                        <SOURCEPATH>" + SourcePath + @"</SOURCEPATH>
                                        <DESTINATIONPATH>" + DestinationPath + @"</DESTINATIONPATH>
                                        <OLDPATH>" + strOldPath + @"</OLDPATH>
                                        <ACTUALNAME>" + ActualName + @"</ACTUALNAME>
                                      </ADDITIONALINFO>");
            objIOContext = new Welbeza.IOProxy.Context(0, 0, "", "ReplicationAgent", additionalInfo.ToString());

            switch (EventType.ToUpper())
            {
                case "CREATED":
                    if (ChangeElementName.ToUpper() == "DIRECTORY")
                    {
                        // Creates a ".bkp" sibling folder next to the target, creates the target,
                        // then removes the ".bkp" folder through the IO proxy.
                        Directory.CreateDirectory(DestinationPath + ".bkp");
                        Directory.CreateDirectory(DestinationPath);
                        Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(DestinationPath + ".bkp", objIOContext);
                    }
                    else
                    {
                        // Clears any leftover ".tmp", because File.Move below throws if its
                        // destination already exists.
                        if (File.Exists(DestinationPath + ".tmp"))
                        {
                            File.Delete(DestinationPath + ".tmp");
                        }
                        Monitor.Enter(strLock);
                        try
                        {
                            sRetXML = getFileFromReplicationServer(SourcePath, DestinationPath, ActualName);
                            // An empty or null reply from GetFile is taken as success; any other
                            // text is logged as the transfer error.
                            if (string.IsNullOrEmpty(sRetXML))
                            {
                                // Swap sequence, e.g. for D:\a.txt: the service wrote
                                // D:\a.txt.bkp, any existing D:\a.txt moves to D:\a.txt.tmp, the
                                // .bkp is renamed to D:\a.txt, and the .tmp is deleted below.
                                if (File.Exists(DestinationPath + ".bkp"))
                                {
                                    if (File.Exists(DestinationPath))
                                    {
                                        File.Move(DestinationPath, DestinationPath + ".tmp");
                                    }
                                    File.Move(DestinationPath + ".bkp", DestinationPath);

                                }
                                else
                                {
                                    LogDetails("Failed to generate File :" + DestinationPath + ".bkp", EventType, SourcePath, strOldPath);
                                }
                                // Removes whatever is left of the downloaded copy or the displaced
                                // old file, so neither blocks the next event for this path.
                                if (File.Exists(DestinationPath + ".bkp"))
                                {
                                    File.Delete(DestinationPath + ".bkp");
                                }
                                if (File.Exists(DestinationPath + ".tmp"))
                                {
                                    File.Delete(DestinationPath + ".tmp");
                                }
                            }
                            else
                            {
                                LogDetails("Error in MTOM GetFile.." + sRetXML, EventType, SourcePath, strOldPath);
                            }

                        }
                        catch (Exception Ex)
                        {
                            LogDetails("Exception.." + Ex.Message, EventType, SourcePath, strOldPath);
                        }
                        finally
                        {
                            Monitor.Exit(strLock);
                        }
                    }
                    break;
                case "CHANGED":
                    // Directory changes need no action; breaking here leaves the switch.
                    if (ChangeElementName.ToUpper() == "DIRECTORY")
                    {
                        break;
                    }
                    else
                    {
                        if (File.Exists(DestinationPath + ".tmp"))
                        {
                            File.Delete(DestinationPath + ".tmp");
                        }
                        Monitor.Enter(strLock);
                        try
                        {
                            sRetXML = getFileFromReplicationServer(SourcePath, DestinationPath, ActualName);
                            if (string.IsNullOrEmpty(sRetXML))
                            {
                                // Unlike CREATED, the new copy is installed only when the target
                                // already exists; if the target is missing, the message is logged
                                // and the downloaded ".bkp" is deleted below without being used.
                                if (File.Exists(DestinationPath) && File.Exists(DestinationPath + ".bkp"))
                                {
                                    File.Move(DestinationPath, DestinationPath + ".tmp");
                                    File.Move(DestinationPath + ".bkp", DestinationPath);
                                }
                                else if (!File.Exists(DestinationPath))
                                {
                                    LogDetails("File Not Present.." + DestinationPath, EventType, SourcePath, strOldPath);
                                }
                                else if (!File.Exists(DestinationPath + ".bkp"))
                                {
                                    LogDetails("Failed to generate File :" + DestinationPath + ".bkp", EventType, SourcePath, strOldPath);
                                }
                                if (File.Exists(DestinationPath + ".bkp"))
                                {
                                    File.Delete(DestinationPath + ".bkp");
                                }
                                if (File.Exists(DestinationPath + ".tmp"))
                                {
                                    File.Delete(DestinationPath + ".tmp");
                                }

                            }
                            else
                            {
                                LogDetails("Error in MTOM GetFile.." + sRetXML, EventType, SourcePath, strOldPath);
                            }
                        }
                        catch (Exception Ex)
                        {
                            LogDetails("Exception.." + Ex.Message, EventType, SourcePath, strOldPath);
                        }
                        finally
                        {
                            Monitor.Exit(strLock);
                        }
                    }
                    break;
                case "RENAMED":
                    if (ChangeElementName.ToUpper() == "DIRECTORY")
                    {

                        // Needs OLDPATH: with a null strOldPath, or an existing destination, the
                        // move throws and the exception reaches ProcessMessage's catch.
                        Directory.Move(strOldPath, DestinationPath);
                    }
                    else
                    {

                        File.Move(strOldPath, DestinationPath);
                    }

                    break;
                case "DELETED":
                    // Directories are checked first, so a path that is a folder is deleted
                    // recursively through the IO proxy.
                    if (Directory.Exists(DestinationPath))
                    {
                        Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(DestinationPath, true, objIOContext);
                    }
                    else if (File.Exists(DestinationPath))
                    {
                        // Creates an empty ".bkp" beside the file and closes its handle at once,
                        // then deletes the file itself.
                        File.Create(DestinationPath + ".bkp").Close();
                        File.Delete(DestinationPath);


                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Builds a one-file FILECOLLECTION request and returns the transfer service's reply text,
        /// which updateNTFS treats as an error message unless it is empty.
        /// </summary>
        private string getFileFromReplicationServer(string PathonServer, string DestinationPath, string ActualName)
        {
            FileTransferInfrastructure objReplicationServer = null;
            StringBuilder objStrBldrGetFile = null;
            string inputXML = null;
            objStrBldrGetFile = new StringBuilder(100);

            objReplicationServer = new FileTransferInfrastructure(null, null, null, null);
            // If the app setting is absent, ToString on null throws; in updateNTFS that exception
            // is caught and logged.
            objReplicationServer.FileTransferServiceName = System.Configuration.ConfigurationManager.AppSettings["ReplicationServerMachineFileTransferUrl"].ToString();
            objStrBldrGetFile.Append("<FILECOLLECTION>");
            objStrBldrGetFile.Append(@"<FILE>");
            objStrBldrGetFile.Append(@"<NAME>$FILENAME$</NAME>");
            objStrBldrGetFile.Append(@"<PATH>$SOURCEPATH$</PATH>");
            // The ".bkp" suffix follows the placeholder, so the service is told to write to
            // DestinationPath plus ".bkp", never onto the live file.
            objStrBldrGetFile.Append(@"<DESTINATIONPATH>$DESTPATH$.bkp</DESTINATIONPATH>");
            objStrBldrGetFile.Append(@"</FILE>");
            objStrBldrGetFile.Append("</FILECOLLECTION>");
            // Values are XML-escaped before substitution, so a name like a&b.txt becomes
            // a&amp;b.txt and the request stays well-formed.
            inputXML = objStrBldrGetFile.Replace("$FILENAME$", System.Security.SecurityElement.Escape(ActualName)).Replace("$SOURCEPATH$", System.Security.SecurityElement.Escape(PathonServer)).Replace("$DESTPATH$", System.Security.SecurityElement.Escape(DestinationPath)).ToString();

            // inputXML is passed by reference, so the service may change it; the returned string
            // is the result.
            return objReplicationServer.GetFile(ref inputXML);

        }


        /// <summary>
        /// Writes one formatted line plus a separator line; every exception is swallowed, so a
        /// logging failure never interrupts replication.
        /// </summary>
        private void LogDetails(string Message, string Opertation, string FilePath, string OldPath)
        {
            StringBuilder logFilePath = null;
            StringBuilder logFileText = null;
            FileStream objLogFileStream = null;
            StreamWriter objStreamWriter = null;
            try
            {

                logFilePath = new StringBuilder(50);
                logFileText = new StringBuilder(100);
                logFilePath.AppendFormat("{0}Logs\\Replication", ALCommon.GetInstallationDir());
                if (!Directory.Exists(logFilePath.ToString()))
                {
                    Directory.CreateDirectory(logFilePath.ToString());
                }
                // The file name starts with the current long date string, giving one log file per
                // day whose name follows the machine's culture settings.
                logFilePath.AppendFormat(@"\{0}_ReplicationAgentResponseHandlerLog.txt", DateTime.Now.ToLongDateString());
                // Appends to the day's existing file, or creates it on the first entry of the day.
                if (File.Exists(logFilePath.ToString()))
                {
                    objLogFileStream = new FileStream(logFilePath.ToString(), FileMode.Append);
                }
                else
                {
                    objLogFileStream = new FileStream(logFilePath.ToString(), FileMode.Create);
                }
                objStreamWriter = new StreamWriter(objLogFileStream);
                // Rename entries also show the old path and the new path; all others show only
                // FilePath.
                if (Opertation.ToUpper() == "RENAMED")
                {
                    logFileText.AppendFormat("{0} .....{1}        {2}         {3}     to    {4}", Message, DateTime.Now.ToString(), Opertation, OldPath, FilePath);
                }
                else
                {
                    logFileText.AppendFormat("{0} .....{1}        {2}         {3}", Message, DateTime.Now.ToString(), Opertation, FilePath);
                }
                objStreamWriter.WriteLine(logFileText.ToString());
                objStreamWriter.WriteLine("-----------------------------------------------------------------------------------------------------------------");
                objStreamWriter.Close();
                objLogFileStream.Close();

            }
            catch (Exception)
            {

            }



        }


    }
}
