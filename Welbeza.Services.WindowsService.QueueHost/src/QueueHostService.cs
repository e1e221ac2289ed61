using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text;

namespace Welbeza.Services.WindowsService.QueueHost
{
    /// <summary>
    /// Windows service host of the queue components: on start, one QueueDispatcher for each component of the
    /// queueComponents section of the configuration file, each reading its queue on a thread of its own.
    /// </summary>
    public class QueueHostService : ServiceBase
    {
        private List<QueueDispatcher> Dispatchers = new List<QueueDispatcher>();
        private EventLog EventLogObj;

        public QueueHostService()
        {
            this.CanShutdown = true;
            this.ServiceName = "SAS MOM Queue Host";
        }

        protected override void OnStart(string[] args)
        {
            StringBuilder ErrorMessage = new StringBuilder();
            try
            {
                // The components write their errors under this service's source in the "SAS MOM" log.
                EventLogObj = new EventLog("SAS MOM", ".", this.ServiceName);
                Dispatchers = QueueDispatcher.FromConfiguration(EventLogObj);
                foreach (QueueDispatcher objDispatcher in Dispatchers)
                {
                    objDispatcher.Start();
                }
            }
            catch (Exception Ex)
            {
                ErrorMessage.AppendFormat("Exception thrown by the queue host. Message : {0}.", Ex.Message);
                EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                throw;
            }
        }

        protected override void OnStop()
        {
            foreach (QueueDispatcher objDispatcher in Dispatchers)
            {
                objDispatcher.Stop();
            }
        }

        protected override void OnShutdown()
        {
            OnStop();
        }
    }
}
