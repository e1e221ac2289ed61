using System;
using System.Collections.Generic;
using System.Text;
using System.Messaging;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Xml.Schema;

namespace Welbeza
{
    /// <summary>
    /// This exceptions class is used when MSMQ message read timed out.
    /// </summary>
    public class MSMQReadTimeoutException : Exception
    {
        private string str_QueueName;
        public string QueueName
        {
            get { return str_QueueName; }
        }

        public MSMQReadTimeoutException(string QueueName)
            : base("Message read timed out.")
        {
            str_QueueName = QueueName;
        }
    }
    /// <summary>
    /// This exception class will be used for the cases when MSMQ methods raise exception. This class will wrap the original MSMQ exception
    /// within it and strips-down the strictly MSMQ exception to be used only within the MSMQ wrapper class and throws it as AL exception
    /// at very back end to gurantee the decoupling of the code from AL.
    /// </summary>
    public class MSMQException : Exception
    {
        private MessageQueueException objMessageException;    
        private string str_QueueName;

        /// <summary>
        /// Every override below reads from the wrapped MessageQueueException, so that exception
        /// must not be null.
        /// </summary>
        public new string Source
        {
            get { return objMessageException.Source; }
        }

        public override string Message
        {
            get { return objMessageException.Message; }
        }

        public override string StackTrace
        {
            get { return objMessageException.StackTrace; }
        }

        public string QueueName
        {
            get { return str_QueueName; }
        }

        public MessageQueueErrorCode ErrorCode
        {
            get { return objMessageException.MessageQueueErrorCode; }
        }

        /// <summary>
        /// The wrapped exception is not passed to the base constructor, so InnerException stays
        /// null. The details are exposed through the overridden members instead.
        /// </summary>
        public MSMQException(MessageQueueException objExcep, string QueueName)
        {
            objMessageException = objExcep;           
            str_QueueName = QueueName; 
        }
    }

    /// <summary>
    /// Wraps a single MSMQ queue. Bodies are encrypted before sending and decrypted after
    /// receiving. MessageQueueException is converted to MSMQException, and any other exception
    /// comes back as the returned error string instead of being thrown.
    /// </summary>
    public class MSMQWrapper
    {
        private const string USERNAME = "ALUser";
        private const string USERPASSWORD = "<password>";

        /* Path of the queue where target messages will be sent */
        private string m_DestinationQueuePath;
        public string DestinationQueuePath
        {
            get { return m_DestinationQueuePath; }
        }

        
        /* Path of the queue where acknowledgements or responses will be sent (in case of the TCP/IP we are 
         * not using acknowledgement as MSMQ will take care of it using mechanism different from the 
         * native implementation using callbacks) */
        private string m_AdministrationQueuePath;
        public string AdministrationQueuePath
        {
            get { return m_AdministrationQueuePath; }
            set { m_AdministrationQueuePath = value; }
        }

        /* Decides whether message recoverable or not in case of failure 
         * when sent to remote queue - If true, message will be recovered after failure*/
        private bool m_Recoverable = true;
        public bool Recoverable
        {
            get { return m_Recoverable; }
            set { m_Recoverable = value; }
        }

        /* In case of using the TCP/IP protocol for responses sent to client, it decides the timeout 
         * for the message processing in window service */
        private TimeSpan m_TimeToReachQueue;
        public TimeSpan TimeToReachQueue
        {
            get { return m_TimeToReachQueue; }
            set { m_TimeToReachQueue = value; }
        }

        //Mode of access (either for sending messages or receving messages)
        private QueueAccessMode m_AccessMode;
        public QueueAccessMode AccessMode
        {
            get { return m_AccessMode; }
        }

        /* XML Schema Definition file path used to validate the messages in queue */
        private string m_XSDFilePath;
        public string XSDFilePath
        {
            get { return m_XSDFilePath; }
            set { m_XSDFilePath = value; }
        }

        /// <summary>
        /// Native MSMQ object for sending and receving messages
        /// </summary>
        private MessageQueue objQueue;    

        /// <summary>
        /// String variable used to store Erro Message after raise of XSD Exception while receiving message.
        /// </summary>
        private string str_ErrorXml;

        /// <summary>
        /// Integer Variable used to maintain the count of XSd errors happend while receiving message.
        /// </summary>
        private int iXSDErrorCnt;

        /// <summary>
        /// MessagePriority to be set used by Sender for sending message. By default Normal Priority been used.
        /// </summary>
        private MessagePriority m_MessagePriority;
        public MessagePriority MessagePriority
        {
            get { return m_MessagePriority; }
            set { m_MessagePriority = value; }
        }

        /// <summary>
        /// StringBuilder Object which will track the all XSD Errors which will happend while receiving message.
        /// </summary>
        private StringBuilder sb_XSDErrorMessage;

        /// <summary>
        /// Represent the arrival time of the message in queue
        /// </summary>
        private DateTime m_MessageArivalTime;
        public DateTime MessageArivalTime
        {
            get { return m_MessageArivalTime; }            
        }

        /// <summary>
        /// Property filter used to read the arrival time and body of received messages.
        /// </summary>
        private MessagePropertyFilter objPropertyFilter;

        /// <summary>
        /// MSMQ Wrapper class constructor, initialize the WelbeZa's queue object with the required 
        /// access mode to send or receive messages.
        /// </summary>
        /// <param name="str_QueuePath">The queue path</param>
        /// <param name="objAccessMode">The mode in which the queue need to be opened</param>
        public MSMQWrapper(string str_QueuePath, QueueAccessMode objAccessMode)
        {
            m_AccessMode = objAccessMode;
            m_DestinationQueuePath = str_QueuePath;

            m_MessagePriority = MessagePriority.Normal;

            sb_XSDErrorMessage = new StringBuilder();
        }

        /// <summary>
        /// Constructor primarily used to wrap the objects created using System.Messaging.MessageQueue.Create method.
        /// </summary>
        /// <param name="objQueue">MessageQueue object to be wrapped</param>
        /// <param name="objAccessMode">The mode in which the queue need to be opened</param>
        private MSMQWrapper(MessageQueue objQueue, QueueAccessMode objAccessMode)
        {
            m_DestinationQueuePath = objQueue.Path;
            m_AccessMode = objAccessMode;

            m_MessagePriority = MessagePriority.Normal;

            sb_XSDErrorMessage = new StringBuilder();
        }


        /// <summary>
        /// Returns null on success. If sending fails, it returns the error text instead.
        /// </summary>
        public string SendMessage(string str_Label, string str_MessageBody)
        {
            try
            {
                Message objMessage = null;

                //Encrypt the str_MessageBody...
                str_MessageBody = ALCommon.Encrypt(str_MessageBody);

                //Create the MSMQ Message..
                objMessage = new Message(str_MessageBody);

                objMessage.Recoverable = Recoverable;
                
                //If AdministrationQueuePath exits then add AdminQueue to message
                if (!string.IsNullOrEmpty(AdministrationQueuePath))
                {
                    objMessage.AdministrationQueue = new MessageQueue(AdministrationQueuePath);
                }

                //Only TCP/IP protocol is not generating acknowledgements, all other protocols require 
                // acknowledgement handling for Local queues               
                objMessage.TimeToReachQueue = TimeToReachQueue;
                // With NotAcknowledgeReachQueue, a negative acknowledgement goes to the
                // administration queue only when the message fails to reach its destination within
                // TimeToReachQueue.
                objMessage.AcknowledgeType = AcknowledgeTypes.NotAcknowledgeReachQueue;

                //Set message label
                objMessage.Label = str_Label;

                //Set Message priority 
                objMessage.Priority = MessagePriority;

                //If the MessageQueue is not created OR lost Queue Connection, 
                //Reconnect the MessageQueue...
                if (objQueue == null)
                {
                    if (AccessMode == QueueAccessMode.SendMessage)
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Send);
                    else
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Receive);
                }

                //Send message to queue
                objQueue.Send(objMessage);

                return null;
            }
            catch (MessageQueueException objMsgExcep)
            {
                throw new MSMQException(objMsgExcep, DestinationQueuePath);
            }
            catch (Exception objExcep)
            {                
                return objExcep.Message;
            }
        }

        /// <summary>
        /// ReceiveMessage, blocking call method used to read message from it's message queue.  Blocks 
        /// until message is not available in queue for Reading.
        /// </summary>
        /// <param name="str_MessageBody">Parameter contains the message body in XML format</param>
        /// <returns>Shows the error occured during message receiving</returns>
        public string ReceiveMessage(out string str_MessageBody)
        {
            Message objMessage = null;
            str_MessageBody = null;

            try
            {
                // A fresh filter is created on every call. It tells MSMQ to return the arrival
                // time and the body, which the code below reads.
                objPropertyFilter = new MessagePropertyFilter();

                //If the MessageQueue is not created OR lost Queue Connection, 
                //Reconnect the MessageQueue...
                if (objQueue == null)
                {
                    if (AccessMode == QueueAccessMode.SendMessage)
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Send);
                    else
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Receive);
                }

                //Set the formatter
                objQueue.Formatter = new System.Messaging.XmlMessageFormatter(new Type[] { typeof(string) });

                //Configure property filter to gather messae arrivaltime 
                //(Required to do all the application performance calculation)
                objPropertyFilter.ArrivedTime = true;
                objPropertyFilter.Body = true;
                objQueue.MessageReadPropertyFilter = objPropertyFilter;

                //Receive the message
                objMessage = objQueue.Receive();                

                //Store arrival time of the message in internal datastructure
                m_MessageArivalTime = objMessage.ArrivedTime;

                //Get the body of the message
                str_MessageBody = (string)objMessage.Body;

                //Decrypt the str_MessageBody...
                str_MessageBody = ALCommon.Decrypt(str_MessageBody);

                //Check if any schema associated with message then validate the 
                //message for the schema
                if (!string.IsNullOrEmpty(XSDFilePath))
                {
                    // If there is no schema file at that path, validation is silently skipped.
                    if (File.Exists(XSDFilePath) == true)
                        str_ErrorXml = ValidateXML(str_MessageBody, XSDFilePath);
                }

                // str_ErrorXml is a field. If validation is skipped, this returns whatever the
                // last validation left in it, not necessarily null.
                return str_ErrorXml;
            }
            catch (MessageQueueException objMsgExcep)
            {
                throw new MSMQException(objMsgExcep, DestinationQueuePath);
            }
            catch (Exception objExcep)
            {
                return objExcep.Message;
            }
        }

        /// <summary>
        /// Overloaded receivemessage with timeout value
        /// </summary>
        /// <param name="objTimeOut">Time window for message to be received on the queue</param>
        /// <param name="str_MessageBody">Message received</param>
        /// <returns>Error Message</returns>
        public string ReceiveMessage(TimeSpan objTimeOut, out string str_MessageBody)
        {
            Message objMessage = null;
            str_MessageBody = null;

            try
            {
                //If the MessageQueue is not created OR lost Queue Connection, 
                //Reconnect the MessageQueue...
                if (objQueue == null)
                {
                    if (AccessMode == QueueAccessMode.SendMessage)
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Send);
                    else
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Receive);
                }

                //Set the formatter
                objQueue.Formatter = new System.Messaging.XmlMessageFormatter(new Type[] { typeof(string) });

                //Receive the message
                objMessage = objQueue.Receive(objTimeOut);
                
                //Get the body of the message
                str_MessageBody = (string)objMessage.Body;

                //Decrypt the str_MessageBody...
                str_MessageBody = ALCommon.Decrypt(str_MessageBody);

                //Check if any schema associated with message then validate the 
                //message for the schema
                if (!string.IsNullOrEmpty(XSDFilePath))
                {
                    if (File.Exists(XSDFilePath) == true)
                        str_ErrorXml = ValidateXML(str_MessageBody, XSDFilePath);
                }

                return str_ErrorXml;
            }
            catch (MessageQueueException objMsgExcep)
            {
                // A timeout surfaces as its own exception type, so callers can tell an empty wait
                // apart from a queue fault. Mono's RabbitMQ provider reports it as a Generic error
                // "No Message Available".
                if (objMsgExcep.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout || objMsgExcep.Message == "No Message Available")
                    throw new MSMQReadTimeoutException(DestinationQueuePath);
                else
                    throw new MSMQException(objMsgExcep, DestinationQueuePath);
            }
            catch (Exception objExcep)
            {
                return objExcep.Message;
            }
        }

        /// <summary>
        /// Removes every message from the queue. Returns null on success or the error text on
        /// failure.
        /// </summary>
        public string EmptyQueue()
        {
            try
            {
                //If the MessageQueue is not created OR lost Queue Connection, 
                //Reconnect the MessageQueue...
                if (objQueue == null)
                {
                    if (AccessMode == QueueAccessMode.SendMessage)
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Send);
                    else
                        objQueue = new MessageQueue(DestinationQueuePath, System.Messaging.QueueAccessMode.Receive);
                }

                //Cleanup the queue
                objQueue.Purge();

                return null;
            }
            catch (MessageQueueException objMsgExcep)
            {
                throw new MSMQException(objMsgExcep, DestinationQueuePath);
            }
            catch (Exception objExcep)
            {
                return objExcep.Message;
            }
        }

        /// <summary>
        /// Checks for the existence of the queue in the local machine
        /// </summary>
        /// <param name="QueueName">QueueName, for which the existence is being checked</param>
        /// <returns>True if queue exists else returns false</returns>
        public static bool QueueExistsLocally(string QueueName)
        {
            MessageQueue[] objMessageQ = MessageQueue.GetPrivateQueuesByMachine(".");
            string[] str_CurrentQueueName = new string[objMessageQ.Length];
            string str_QueueNameShort = null;
            string str_MQueueNameShort = null;
            int ipos = 0;

            ipos = QueueName.LastIndexOf("\\");

            if (ipos != -1)
                str_QueueNameShort = QueueName.Substring(ipos + 1, QueueName.Length - ipos - 1);
            else
                str_QueueNameShort = QueueName;

            for (int i = objMessageQ.Length; i > 0; i--)
            {
                str_CurrentQueueName[i - 1] = objMessageQ[i - 1].QueueName;
                ipos = str_CurrentQueueName[i - 1].LastIndexOf("\\");

                if (ipos != -1)
                    str_MQueueNameShort = str_CurrentQueueName[i - 1].Substring(ipos + 1, str_CurrentQueueName[i - 1].Length - ipos - 1);
                else
                    str_MQueueNameShort = str_CurrentQueueName[i - 1];

                if (string.Compare(str_MQueueNameShort, str_QueueNameShort, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Create MSMQ on Local Machine and set access rights
        /// </summary>
        /// <param name="QueuePath">Path of queue to be created</param>
        /// <returns>MSMQWrapper with queueobject</returns>
        public static MSMQWrapper CreateQueue(string QueuePath)
        {
            string str_OSVersion = null;
            try
            {
                // Permissions are granted on the operating systems that GetOpertatingSystemName
                // reports as 2003 or 2008, and on any later Windows, which it leaves unnamed. On
                // any other system the queue keeps its default permissions.
                MessageQueue objMessageQ = MessageQueue.Create(QueuePath);
                str_OSVersion = GetOpertatingSystemName();
                if (!string.IsNullOrEmpty(str_OSVersion))
                {
                    if ((str_OSVersion == "WINDOWSSERVER2008") || (str_OSVersion == "WINDOWSSERVER2003"))
                    {
                        objMessageQ.SetPermissions(USERNAME, MessageQueueAccessRights.FullControl);                       
                    }
                }
                else if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
                {
                    objMessageQ.SetPermissions(USERNAME, MessageQueueAccessRights.FullControl);
                }
                   
                // Always wraps the new queue in read mode.
                return new MSMQWrapper(objMessageQ, QueueAccessMode.ReadMessage);
            }
            catch (MessageQueueException objMsgExcep)
            {
                throw new MSMQException(objMsgExcep, QueuePath);
            }
        }

        /// <summary>
        /// Returns null for any platform or version that is not listed. Version 6.0 and 6.1 both
        /// map to the 2008 name.
        /// </summary>
        public static string GetOpertatingSystemName()
        {

            OperatingSystem os = Environment.OSVersion;
            string str_OSVersion = null;
            // Get the platform identifier
            PlatformID pid = os.Platform;

            if (pid == PlatformID.Win32NT)
            {
                // Get the major version
                int majorVersion = os.Version.Major;
                switch (majorVersion)
                {
                    case 5:
                        int minorVersion = os.Version.Minor;
                        switch (minorVersion)
                        {
                            case 0: //5.0
                                str_OSVersion = "WINDOWS2000";
                                break;
                            case 1:
                                str_OSVersion = "WINDOWSXP";
                                break;
                            case 2:
                                str_OSVersion = "WINDOWSSERVER2003";
                                break;
                            default:
                                break;
                        }
                        break;
                    case 6:
                        int minor = os.Version.Minor;
                        switch (minor)
                        {
                            case 0:
                                str_OSVersion = "WINDOWSSERVER2008";
                                break;
                            case 1:
                                str_OSVersion = "WINDOWSSERVER2008";
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            return str_OSVersion;

        }

        /// <summary>
        /// Deletes the queue from the Local Machine
        /// </summary>
        /// <param name="QueuePath">Queue that need to be deleted</param>
        public static void DeleteQueue(string QueuePath)
        {
            try
            {
                MessageQueue.Delete(QueuePath);
            }
            catch (MessageQueueException objMsgExcep)
            {
                throw new MSMQException(objMsgExcep, QueuePath);
            }
        }

        #region private functions

        /// <summary>
        /// Validates the schema against the XSD provided
        /// </summary>
        /// <param name="str_MessageBody">Queue message to be validated</param>
        /// <param name="str_XSDFilePath">Path of the XSD file</param>
        /// <returns>Returns the error in case of XSD validation errors else null</returns>
        private string ValidateXML(string str_MessageBody, string str_XSDFilePath)
        {
            try
            {
                XmlReaderSettings Settings = new XmlReaderSettings();
                Settings.ValidationType = ValidationType.Schema;
                Settings.ValidationEventHandler += new ValidationEventHandler(Settings_ValidationEventHandler);

                XmlSchemaSet sc = new XmlSchemaSet();
                sc.Add("", str_XSDFilePath);
                Settings.Schemas.Add(sc);
                XmlReader Validator = XmlReader.Create(new StringReader(str_MessageBody), Settings);

                // Reading the whole document triggers validation. Errors go through the event
                // handler instead of being thrown.
                while (Validator.Read()) { }

                // The count and the message buffer are cleared here, so each call reports only its
                // own errors. When there are no errors, the warnings appended to the buffer are
                // not cleared and carry over into the next failing result.
                if (iXSDErrorCnt != 0)
                {
                    iXSDErrorCnt = 0;
                    str_ErrorXml = "XML schema is not complient to the XSD specified.  " + sb_XSDErrorMessage.ToString();
                    sb_XSDErrorMessage.Remove(0, sb_XSDErrorMessage.Length);
                    return str_ErrorXml;
                }

                return null;
            }
            catch (Exception objExcep)
            {
                iXSDErrorCnt = 0;
                sb_XSDErrorMessage.Remove(0, sb_XSDErrorMessage.Length);
                return objExcep.Message;
            }
        }

        /// <summary>
        /// Event which will catch the XSd related errors while doing Validation against XML file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"> object of type XmlSchemaException which shows to validation infomation.
        /// Also include the type of Exception occured and the Datasource Path</param>
        private void Settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Error)
            {
                iXSDErrorCnt++;
            }

            // Warnings are appended too, but they do not raise the count, so they repeat the
            // number of the previous error.
            sb_XSDErrorMessage.AppendLine(iXSDErrorCnt.ToString() + ") " + e.Message);
        }

        #endregion //private functions
    }
}
