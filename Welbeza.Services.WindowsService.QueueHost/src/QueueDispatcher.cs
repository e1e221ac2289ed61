using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Messaging;
using System.Threading;
using System.Xml;

namespace Welbeza.Services.WindowsService.QueueHost
{
    /// <summary>
    /// Reads one MSMQ queue through 003's MSMQWrapper and gives each message body to one ALQueueComponent,
    /// initializing the component before its first message.
    /// </summary>
    public class QueueDispatcher
    {
        private MSMQWrapper QueueObj;
        private ALQueueComponent Component;
        private Thread ReaderThread;
        private volatile bool IsStopped = false;

        public QueueDispatcher(string QueuePath, ALQueueComponent QueueComponent)
        {
            QueueObj = new MSMQWrapper(QueuePath, QueueAccessMode.ReadMessage);
            Component = QueueComponent;
        }

        /// <summary>
        /// One dispatcher for each &lt;component queue="" type="" [undeliveredQueue=""] [responseTimeout=""]
        /// [requestProcessingTimeout=""]/&gt; of the queueComponents section: type is the component's
        /// assembly-qualified class name, the timeouts are in seconds.
        /// </summary>
        public static List<QueueDispatcher> FromConfiguration(EventLog EventLogObj)
        {
            List<QueueDispatcher> Dispatchers = new List<QueueDispatcher>();
            XmlNode SectionNode = (XmlNode)ConfigurationManager.GetSection("queueComponents");
            foreach (XmlElement ComponentNode in SectionNode.SelectNodes("component"))
            {
                ALQueueComponent objComponent = (ALQueueComponent)Activator.CreateInstance(Type.GetType(ComponentNode.GetAttribute("type"), true));
                objComponent.EventLogObj = EventLogObj;
                if (ComponentNode.HasAttribute("undeliveredQueue"))
                    objComponent.UndeliveredQueuePath = ComponentNode.GetAttribute("undeliveredQueue");
                if (ComponentNode.HasAttribute("responseTimeout"))
                    objComponent.ResponseTimeout = Convert.ToDouble(ComponentNode.GetAttribute("responseTimeout"));
                if (ComponentNode.HasAttribute("requestProcessingTimeout"))
                    objComponent.RequestProcessingTimeout = Convert.ToDouble(ComponentNode.GetAttribute("requestProcessingTimeout"));
                Dispatchers.Add(new QueueDispatcher(ComponentNode.GetAttribute("queue"), objComponent));
            }
            return Dispatchers;
        }

        /// <summary>
        /// Waits up to Timeout for one message and processes it. False when none came.
        /// </summary>
        public bool ProcessNext(TimeSpan Timeout)
        {
            string MessageBody = null;
            string ErrorMessage = null;
            try
            {
                ErrorMessage = QueueObj.ReceiveMessage(Timeout, out MessageBody);
            }
            catch (MSMQReadTimeoutException)
            {
                return false;
            }
            catch (MSMQException Ex)
            {
                // Mono's RabbitMQ provider reports an empty wait as a Generic error ("No Message Available"), not IOTimeout.
                if (Ex.ErrorCode == MessageQueueErrorCode.Generic)
                    return false;
                throw;
            }

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                WriteError("Message of queue " + QueueObj.DestinationQueuePath + " rejected: " + ErrorMessage);
                return true;
            }

            Component.MessageArrivalTime = DateTime.Now;
            if (Component.IntitializationRequired)
            {
                Component.InitializeComponent();
            }
            Component.ProcessMessage(MessageBody);
            return true;
        }

        public void Start()
        {
            ReaderThread = new Thread(ReadQueue);
            ReaderThread.IsBackground = true;
            ReaderThread.Start();
        }

        /// <summary>
        /// Ends the reading after the message in hand, then lets the component clean up.
        /// </summary>
        public void Stop()
        {
            IsStopped = true;
            if (ReaderThread != null)
            {
                ReaderThread.Join();
            }
            Component.StopApplication();
        }

        private void ReadQueue()
        {
            while (!IsStopped)
            {
                try
                {
                    ProcessNext(TimeSpan.FromSeconds(1));
                }
                catch (Exception Ex)
                {
                    // A queue fault or an exception out of the component: logged, and the reading goes on.
                    WriteError("Exception thrown while reading queue " + QueueObj.DestinationQueuePath + ". Message : " + Ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        private void WriteError(string Message)
        {
            if (Component.EventLogObj != null)
            {
                Component.EventLogObj.WriteEntry(Message, EventLogEntryType.Error);
            }
        }
    }

    /// <summary>
    /// Hands the queueComponents section of the configuration file to QueueDispatcher.FromConfiguration as XML.
    /// </summary>
    public class QueueComponentsSection : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}
