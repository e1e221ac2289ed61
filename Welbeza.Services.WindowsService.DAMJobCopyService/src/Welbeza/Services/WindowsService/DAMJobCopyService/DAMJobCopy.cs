/*
 * Runs the job copy work as a Windows service. The constructor makes sure the service's event
 * source writes to the Application log, then creates one FWProcessor and hands it the event log
 * and the service name. OnStart only calls FWProcessor.Start, and a failure there is logged and
 * stops the service. OnStop just raises the processor's IsStopped flag. Errors in the constructor
 * go to the event log, or to Trace if no log exists yet.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.ServiceProcess;




using System.Xml.XPath;


using System.Diagnostics;



namespace Welbeza.Services.WindowsService.DAMJobCopyService
{
    /// <summary>
    /// This service is used to process each newly cataloged jobs into Asstelink
    /// </summary>
    public class DAMJobCopy : ServiceBase
    {
        /// <summary>
        /// Shared with FWProcessorObj, which writes all its errors through it. It is created only
        /// after the event source has been registered.
        /// </summary>
        EventLog EventLogObj;
        StringBuilder ErrorMessage;
        FWProcessor FWProcessorObj;

        string strLogType;
        string strMachine;
        string strSource;
        string LogName;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Constructore
        /// </summary>
        public DAMJobCopy()
        {


            try
            {
                // Created before anything else so the catch block below can always build its
                // message in it.
                ErrorMessage = new StringBuilder();

                InitializeComponent();

                // strSource is read after InitializeComponent because that is where ServiceName
                // gets set. Read earlier, it would not hold the service name.
                strLogType = "Application";
                strMachine = ".";
                strSource = ServiceName;

                // If the source is bound to any log other than Application (compared
                // case-insensitively), it is deleted and recreated so entries land in Application.
                // An existing Application source is left as it is.
                if (EventLog.SourceExists(strSource))
                {
                    LogName = EventLog.LogNameFromSourceName(strSource, strMachine);
                    if (LogName.ToUpper() != "APPLICATION")
                    {
                        EventLog.DeleteEventSource(strSource);
                        EventLog.CreateEventSource(strSource, strLogType);
                    }
                }
                else
                {
                    EventLog.CreateEventSource(strSource, strLogType);
                }

                EventLogObj = new EventLog(strLogType, strMachine, strSource);
                FWProcessorObj = new FWProcessor();
                FWProcessorObj.EventLogObj = EventLogObj;
                FWProcessorObj.ServiceName = ServiceName;
            }
            catch (Exception Error)
            {
                ErrorMessage.Remove(0, ErrorMessage.Length);
                ErrorMessage.AppendFormat("Exception thrown by DAMJobCopy service. Message : {0}.", Error.Message);
                // EventLogObj is still null if the failure came before it was created, so the
                // message falls back to Trace.
                if (EventLogObj != null)
                    EventLogObj.WriteEntry(ErrorMessage.ToString(),System.Diagnostics.EventLogEntryType.Error);
                else
                    Trace.TraceError(ErrorMessage.ToString());
                Stop();
            }
        }

        /// <summary>
        /// Event raises when service is started
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                FWProcessorObj.Start();
            }
            catch (Exception Error)
            {
                ErrorMessage.Remove(0, ErrorMessage.Length);
                ErrorMessage.AppendFormat("Exception thrown by DAMJobCopy service. Message : {0}.", Error.Message);
                EventLogObj.WriteEntry(ErrorMessage.ToString(), System.Diagnostics.EventLogEntryType.Error);
                Stop();
            }
        }

        /// <summary>
        /// Event raises when service is stopped
        /// </summary>
        protected override void OnStop()
        {
            // Only the flag is set here. The threads the processor started are neither waited for
            // nor ended.
            FWProcessorObj.IsStopped = true;
        }

        /// <summary>
        /// Releases the components used by the service
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            CanShutdown = true;
            ServiceName = "GARRETRA MOM DAM Job Copy Service";
        }
    }
}
