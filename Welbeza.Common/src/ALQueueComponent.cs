using System;

namespace Welbeza
{
    /// <summary>
    /// This is base class for all WelbeZa managed windows service applications that would be installed
    /// to process MSMQ message
    /// </summary>
    public abstract class ALQueueComponent
    {
        /* Use this class to provide a base implementation for all WelbeZa queue based components. 
         * In constructor, initialize the name of the component. Then define implementation part 
         * based on the functional requirements of the component */

        // Path of the queue where undelivered messages will be redirected.
        private string str_UndeliveredQueuePath = null;
        /// <summary>
        /// Null until a caller sets it. Nothing in this base class reads the value, so derived
        /// components decide how it is used.
        /// </summary>
        public string UndeliveredQueuePath
        {
            get { return str_UndeliveredQueuePath; }
            set { str_UndeliveredQueuePath = value; }
        }

        /// <summary>
        /// Event log used by the component for logging.
        /// </summary>
        private System.Diagnostics.EventLog obj_EventLog = null;
        public System.Diagnostics.EventLog EventLogObj
        {
            get { return obj_EventLog; }
            set { obj_EventLog = value; }
        }

        /// <summary>
        /// Variable defining the time (in seconds) to wait before an error message 
        /// could be sent back to the message sender.
        /// </summary>
        private double d_ResponseTimeout = 0;
        /// <summary>
        /// Value is in seconds and defaults to 0. The base class does not enforce it; derived
        /// components are expected to apply it.
        /// </summary>
        public double ResponseTimeout
        {
            get { return d_ResponseTimeout; }
            set { d_ResponseTimeout = value; }
        }

        /// <summary>
        /// Variable defining the maximum time (in seconds) the request can wait in queue 
        /// before being processed. Once this time is elapsed, the request will be marked as timed out and 
        /// could be analyzed manually later. 
        /// </summary>
        private double d_RequestProcessingTimeout = 0;
        /// <summary>
        /// Value is in seconds and defaults to 0. The base class does not enforce it; derived
        /// components are expected to apply it.
        /// </summary>
        public double RequestProcessingTimeout
        {
            get { return d_RequestProcessingTimeout; }
            set { d_RequestProcessingTimeout = value; }
        }

        private DateTime dt_MessageArrivalTime;
        public DateTime MessageArrivalTime
        {
            get { return dt_MessageArrivalTime; }
            set { dt_MessageArrivalTime = value; }
        }

        /// <summary>
        /// Starts true so a new component is initialized once before it processes its first
        /// message.
        /// </summary>
        private bool b_IntitializationRequired = true;

        /// <summary>
        /// Property to Get/Set that initialization of the component is required. 
        /// </summary>
        public bool IntitializationRequired
        {
            get { return b_IntitializationRequired; }
            set { b_IntitializationRequired = value; }
        }

        /// <summary>
        /// Intialization method can be overridden by the child classes to initialize 
        /// any variable required by the child class.
        /// </summary>
        public virtual bool InitializeComponent()
        {
            /* performing child class specific initialization */
            IntitializationRequired = false; 

            return true;
        }

        /// <summary>
        /// Component should provide this method to clean up all the resources before 
        /// Application is getting closed.
        /// </summary>
        public virtual void StopApplication()
        {
            /* Write code in child class to do cleanup */
            return;
        }

        /// <summary>
        /// Derived components implement this to handle one message body taken from the queue.
        /// </summary>
        public abstract void ProcessMessage(string QMessage);

        protected ALQueueComponent()
        {
            return;
        }
    }
}
