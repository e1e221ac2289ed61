using System;
using System.Configuration;
using System.Messaging;
using System.Threading;

namespace Welbeza.Services.WindowsService.BusinessEventsService
{
    /// <summary>
    /// Windows service of the business events: serves IBusinessEventsServer over .NET Remoting and stores each change
    /// that arrives on the queue at the QueuePath setting.
    /// </summary>
    public class BusinessEventsService : System.ServiceProcess.ServiceBase
    {
        private ChangeQueueReader ReaderObj;
        private Thread ReaderThread;
        private volatile bool IsStopped = false;

        public BusinessEventsService()
        {
            this.CanShutdown = true;
            this.ServiceName = "SAS MOM Business Events Service";
        }

        protected override void OnStart(string[] args)
        {
            BusinessEventsServer.Listen();
            ReaderObj = new ChangeQueueReader(ConfigurationManager.AppSettings["QueuePath"]);
            ReaderThread = new Thread(ReadQueue);
            ReaderThread.IsBackground = true;
            ReaderThread.Start();
        }

        protected override void OnStop()
        {
            IsStopped = true;
            ReaderThread.Join();
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        private void ReadQueue()
        {
            while (!IsStopped)
            {
                try
                {
                    ReaderObj.ProcessNext(TimeSpan.FromSeconds(1));
                }
                catch (Exception Ex)
                {
                    BusinessEvent.WriteErrorToNTFS(BusinessEvent.prepareErrorXML(Ex, null, "ReadQueue"));
                    Thread.Sleep(1000);
                }
            }
        }
    }

    /// <summary>
    /// Reads the change queue: each message is a QueueContent (BinaryMessageFormatter), stored in the change log.
    /// </summary>
    public class ChangeQueueReader
    {
        private MessageQueue QueueObj;

        public ChangeQueueReader(string QueuePath)
        {
            QueueObj = new MessageQueue(QueuePath, System.Messaging.QueueAccessMode.Receive);
            QueueObj.Formatter = new BinaryMessageFormatter();
        }

        /// <summary>
        /// Waits up to Timeout for one change and stores it; a change that cannot be stored is written to the error
        /// folder (Errors\BUSINESSEVENTS_ERROR). False when none came.
        /// </summary>
        public bool ProcessNext(TimeSpan Timeout)
        {
            Message objMessage = null;
            string strErrorXML = null;
            try
            {
                objMessage = QueueObj.Receive(Timeout);
            }
            catch (MessageQueueException Ex)
            {
                // Mono's RabbitMQ provider reports an empty wait as a Generic error ("No Message Available"), not IOTimeout.
                if (Ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout || Ex.MessageQueueErrorCode == MessageQueueErrorCode.Generic)
                    return false;
                throw;
            }
            strErrorXML = ChangeLog.AppendChange((QueueContent)objMessage.Body);
            if (strErrorXML != null)
            {
                BusinessEvent.WriteErrorToNTFS(strErrorXML);
            }
            return true;
        }
    }
}
