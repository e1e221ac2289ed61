using System;
using System.Collections;
using System.Collections.Specialized ;
using System.Configuration;
using System.Messaging ;
using System.ServiceProcess;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Welbeza
{
	#region BusinessEvent class
	/// <summary>
	/// Summary description for BusinessEvent.
	/// </summary>
    public class BusinessEvent
    {
        #region Fields
        /// <summary>
		/// This will hold the reference of <em>BusinessEvent</em> object
		/// </summary>
		private IBusinessEventsServer IBEServerObj;
        /// <summary>
        /// This field will hold the session id
        /// </summary>
        private string SessionID;
        /// <summary>
        /// This field will hold the user id
        /// </summary>
        private string UserID;
        /// <summary>
        /// This field will hold the tenant name
        /// </summary>
        private string TenantName;
        /// <summary>
        /// This field will hold the language
        /// </summary>
        private string Language;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionid">SessionID</param>
        /// <param name="usedid">UserID</param>
        /// <param name="tenantname">TenantName</param>
        /// <param name="language">Language</param>
        public BusinessEvent(string sessionid, string usedid, string tenantname, string language)
        {
            SessionID = sessionid;
            UserID = usedid;
            TenantName = tenantname;
            Language = language;
        }
        #endregion

        #region Public Methods

        #region AppendChange
        /// <summary>
        /// This function validate the xml and log it
        /// </summary>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">Type</param>        
        /// <param name="ChangedByUser">ChangedByUser</param>
        /// <param name="ChangedByUserID">ChangedByUserID</param>
        /// <param name="CurrentDateTime">CurrentDateTime</param>
        /// <param name="InputXML">InputXML</param>
        /// <param name="ConfigurationXML">ConfigurationXML</param>
        /// <param name="InputXMLType">InputXMLType</param>
        /// <param name="ConfigurationXMLType">ConfigurationXMLType</param>
        /// <returns>Error XML string</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will append the change to the queue, which is later called by a service</Description>
        public static string AppendChange(string SessionID, string UserID, string TenantName, string Language, string SolutionName, string InitiatedObjectName, string InitiatedType,string ChangedByUser, string ChangedByUserID
										,DateTime CurrentDateTime, string InputXML, string ConfigurationXML, string InputXMLType, string ConfigurationXMLType)
        {
            //Message Obj is used for the message
            Message msg = null;
            //queue obj is used for the queue
            MessageQueue queue = null;
            //queue content object
            QueueContent QueueObj = null;
            //xml path variable
            string strPath = null;
            //Error xml variable
            string result = null;
            try
            {
                //get the queue path from configuration
                strPath = ConfigurationManager.AppSettings["QueuePath"];

                //if queuepath is not blank
                if(!string.IsNullOrEmpty(strPath))
                {
                    // The queue is created on first use if it does not exist. The reference
                    // returned by Create is not used for sending, because the queue is reopened
                    // below in send-only mode.
                    if(!MessageQueue.Exists(strPath))
                        queue = MessageQueue.Create(strPath) ;

                    // The session, user, tenant and language are taken from the parameters of this
                    // static method, not from an instance. Each call builds a fresh QueueContent
                    // that carries them to the background service.
                    QueueObj = new QueueContent(SessionID, UserID, TenantName, Language);
                    result = initQueueObject(ref QueueObj,  SolutionName,  InitiatedObjectName,  InitiatedType, ChangedByUser,
                                                                     ChangedByUserID, CurrentDateTime, InputXML, ConfigurationXML,  InputXMLType,  ConfigurationXMLType);
                    // A null result means the content was filled without error. Any other value is
                    // error XML, and in that case nothing is sent and that XML is returned to the
                    // caller.
                    if(result == null)
                    {
                        //construct message
                        msg = new Message(QueueObj, new BinaryMessageFormatter());
                        // Recoverable makes MSMQ store the message on disk, so a queued change
                        // survives a restart of the queue service before the background service
                        // reads it. The message body uses BinaryMessageFormatter, so QueueContent
                        // must stay binary-serializable, and the consumer must read it with the
                        // same formatter.
                        msg.Recoverable = true;
                        msg.Priority = MessagePriority.Normal;

                        //Open the queue with the queue path
                        queue = new MessageQueue(strPath,System.Messaging.QueueAccessMode.Send);

                        //send the message to the queue
                        queue.Send(msg); 
                    }
                }
                // Null is returned both after a successful send and when QueuePath is missing or
                // empty. In the second case nothing is queued and no error is reported.
                return result;
            }
            //Need to handle different exceptions like Message,Security,etc
            //But due to time constraints we are handling only System Exception
            catch(MessageQueueException MQEx)
            {
                // Queue failures, such as a bad path or missing rights, are handled the same way
                // as every other exception. The error XML is written to disk and also returned, so
                // the caller must check for a non-null return.
                result = prepareErrorXML(MQEx,null, "AppendChange");
                WriteErrorToNTFS(result);
                return result;
            }
            //handle the generic exception
            catch(Exception Ex)
            {
                // Every exception ends here as returned error XML. This method never throws to its
                // caller unless the error file write inside WriteErrorToNTFS fails as well.
                result = prepareErrorXML(Ex,null, "AppendChange");
                WriteErrorToNTFS(result);
                return result;
            }
        }

        /// <summary>
        /// This function validate the xml and log it
        /// </summary>
        /// <param name="SessionID">SessionID</param>
        /// <param name="UserID">UserID</param>
        /// <param name="TenantName">TenantName</param>
        /// <param name="Language">Language</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">Type</param>        
        /// <param name="ChangedByUserName">ChangedByUserName</param>
        /// <param name="ChangedByuserID">ChangedByuserID</param>
        /// <param name="ChangeDate">CurrentDateTime</param>
        /// <param name="ChangeXML">InputXML</param>
        /// <param name="ConfigurationXML">ConfigurationXML</param>
        /// <param name="ChangeXMLType">InputXMLType</param>
        /// <param name="ConfigurationXMLType">ConfigurationXMLType</param>
        /// <param name="TrackAllChanges">TrackAllChanges</param>
        /// <param name="RelationshipNames">RelationshipNames</param>
        /// <returns>Error XML string</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will append the change to the queue, which is later called by a service</Description>
        public static string AppendChangeByRelationship(string SessionID,string UserID,string TenantName,string Language,string SolutionName, string InitiatedObjectName, string InitiatedType,string ChangedByUserName, string ChangedByuserID
            , DateTime ChangeDate, string ChangeXML, string ConfigurationXML, string ChangeXMLType, string ConfigurationXMLType,bool TrackAllChanges, string RelationshipNames)
        {
            //Message Obj is used for the message
            Message msg = null;
            //queue obj is used for the queue
            MessageQueue queue = null;
            //queue content object
            QueueContent QueueObj = null;
            //xml path variable
            string strPath = null;
            //Error xml variable
            string result = null;
            try
            {
                //get the queue path from configuration
                strPath = ConfigurationManager.AppSettings["QueuePath"];

                //if queuepath is not blank
                if(!string.IsNullOrEmpty(strPath))
                {
                    // Unlike AppendChange, this path never creates the queue. The queue at
                    // QueuePath must already exist, or the send fails with a MessageQueueException
                    // and returns error XML.
                    QueueObj = new QueueContent(SessionID, UserID, TenantName, Language);
                    result = initQueueObjectByRelationship(ref QueueObj, SolutionName, InitiatedObjectName, InitiatedType, ChangedByUserName, ChangedByuserID,
                        ChangeDate, ChangeXML, ConfigurationXML, ChangeXMLType, ConfigurationXMLType, TrackAllChanges,RelationshipNames);
                    // A null result means success. Only then is the message sent; a non-null
                    // result is returned unchanged.
                    if(result == null)
                    {
                        //construct message
                        msg = new Message(QueueObj, new BinaryMessageFormatter());
                        // The message is made durable, the same as in AppendChange, so the service
                        // consumes both kinds of change in the same way.
                        msg.Recoverable = true;
                        msg.Priority = MessagePriority.Normal;

                        //Open the queue with the queue path
                        queue = new MessageQueue(strPath,System.Messaging.QueueAccessMode.Send);

                        //send the message to the queue
                        queue.Send(msg); 
                    }
                }
                // Null here means either the message was sent or QueuePath was not configured.
                return result;
            }
            //Need to handle different exceptions like Message,Security,etc
            //But due to time constraints we are handling only System Exception
            catch(MessageQueueException MQEx)
            {
                // The method name passed here is what appears in the error XML, which tells the
                // two append paths apart in the error files.
                result = prepareErrorXML(MQEx,null, "AppendChangeByRelationship");
                WriteErrorToNTFS(result);
                return result;
            }
            //handle the generic exception
            catch(Exception Ex)
            {
                result = prepareErrorXML(Ex,null, "AppendChangeByRelationship");
                WriteErrorToNTFS(result);
                return result;
            }
        }

        #endregion

        #region GetChange
        /// <summary>
        /// This will call the <em>GetChange</em> function from the business engine
        /// </summary>
        /// <param name="ObjectId">ObjectId</param>
        /// <param name="SequenceNumber">SequenceNumber</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">InitiatedType</param>
        /// <param name="ChangeXML">This will contain the ChangeXML which is OUT parameter of the function.</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will get the change of the field of a business object.</Description>
        public string GetChange(ulong ObjectId, ulong SequenceNumber, string SolutionName, string InitiatedObjectName, string InitiatedType, out string ChangeXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            ChangeXML = null;
            // The out parameter is set to null before the try block, so a caller sees null, not a
            // stale value, when an error XML is returned.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.GetChange(ObjectId, SequenceNumber, SolutionName, InitiatedObjectName,
                                                    InitiatedType, out ChangeXML);
                }
                // The remote server's own result string is passed through as it is. Null means
                // success, the same convention as the local errors.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "GetChange");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region GetAllChanges
        /// <summary>
        /// This will call the <em>GetAllChanges</em> function from the business engine
        /// </summary>
        /// <param name="ObjectId">ObjectId</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>        
        /// <param name="FilterXML">FilterXML</param>
        /// <param name="ChangeXMLRequired">this boolean suggests whether the ChangeXML is required.</param>       
        /// <param name="ChangeListXML">This will contain the ChangeListXML which is OUT parameter of the function.</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will get the change of the field of a business object.</Description>
        public string GetAllChanges(ulong ObjectId, string SolutionName, string InitiatedObjectName,
                                                    string FilterXML, bool ChangeXMLRequired, out string ChangeListXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            ChangeListXML = null;
            // Each call fetches a new proxy into IBEServerObj, so the session fields held by this
            // instance are sent again on every call.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.GetAllChanges(ObjectId, SolutionName, InitiatedObjectName, FilterXML,
                                                        ChangeXMLRequired, out ChangeListXML);
                }
                // Whatever the remote call returns is passed through unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "GetAllChanges");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region GetChangesByPage
        /// <summary>
        /// This will call the <em>GetChangesByPage</em> function from the business engine
        /// </summary>
        /// <param name="ObjectId">ObjectId</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>        
        /// <param name="FilterXML">FilterXML</param>
        /// <param name="ChangeXMLRequired">this boolean suggests whether the ChangeXML is required.</param>
        /// <param name="PageSize">This is a value, to display no of records per page.</param>
        /// <param name="PageNumber">This is the page number which we require to process, On the first attempt, 
        /// to get the total number of records the value of this parameter will be zero, 
        /// If the PageSize provided is zero then there will be no paging, it means that all the change log for 
        /// ObjectId will be return.</param>
        /// <param name="ChangeListXML">This will contain the ChangeListXML which is OUT parameter of the function.</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will get the change of the field of a business object.</Description>
        public string GetChangesByPage(ulong ObjectId, string SolutionName, string InitiatedObjectName,
                                            string FilterXML, bool ChangeXMLRequired, ulong PageSize, ulong PageNumber, out string ChangeListXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            ChangeListXML = null;
            // PageSize and PageNumber are passed through without checks. The meaning of zero for
            // either is decided by the server.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.GetChangesByPage(ObjectId, SolutionName, InitiatedObjectName, FilterXML,
                                            ChangeXMLRequired, PageSize, PageNumber, out ChangeListXML);
                }
                // The remote result is returned as it is. ChangeListXML keeps whatever the server
                // filled in.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "GetChangesByPage");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region DeleteAllChanges
        /// <summary>
        /// This will call the <em>DeleteAllChanges</em> function from the business engine
        /// </summary>
        /// <param name="FilterXML">FilterXML</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will delete the all changes of the field of a business object after 
        ///				 constructing the log Xml.</Description>
        public string DeleteAllChanges(string FilterXML)
        {
            // This method has no out parameters, so the only signal of success or failure is the
            // returned string.
            string result = null;
            try
            {
                //Get the reference of the business events engine
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    // FilterXML is sent to the server without any checks here. Which change
                    // entries get deleted is decided entirely by the server.
                    result = IBEServerObj.DeleteAllChanges(FilterXML);
                }

                // Null means the delete call finished without an error reported by either side.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "DeleteAllChanges");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region DeleteChangeLog
        /// <summary>
        /// This will call the <em>DeleteChangeLog</em> function from the business engine
        /// </summary>
        /// <param name="FilterXML">FilterXML</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will delete the all changes of the field of a business object after 
        ///				 constructing the log Xml.</Description>
        public string DeleteChangeLog(string FilterXML)
        {
            //initialize result
            string result = null;
            // This has the same shape as DeleteAllChanges, but it goes to a different remote
            // operation.
            try
            {
                //Get the reference of the business events engine
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.DeleteChangeLog(FilterXML);
                }
                // The remote result is returned unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "DeleteChangeLog");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region ArchiveChanges
        /// <summary>
        /// This will call the <em>ArchiveChanges</em> function from the business engine
        /// </summary>
        /// <param name="FilterXML">FilterXML</param>        
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will move the change log to the archive.</Description>
        public string ArchiveChanges(string FilterXML)
        {
            //initialize result
            string result = null;
            // Archiving is done entirely by the server. This method only forwards FilterXML and
            // returns the server's result.
            try
            {
                //Get the reference of the business events engine
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.ArchiveChanges(FilterXML);
                }
                // The remote result is returned unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "ArchiveChanges");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region CompareXMLsInRange
        /// <summary>
        /// This will call the <em>CompareXMLsInRange</em> function from the business engine
        /// </summary>
        /// <param name="ObjectID">ObjectID</param>
        /// <param name="SolutioName">SolutioName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>        
        /// <param name="InitiatedType">InitiatedType</param>
        /// <param name="RightHandSequenceNumber">RightHandSequenceNumber</param>
        /// <param name="LeftHandSequenceNumber">LeftHandSequenceNumber</param>
        /// <param name="ComparisionResultXML">This will contain the ComparisionResultXML which is OUT parameter of the function.</param>
        /// <param name="ConfigXML">This will contain the ConfigXML which is OUT parameter of the function.</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will compare the change XMLs of a business object between two sequence numbers.</Description>
        public string CompareXMLsInRange(ulong ObjectID,string SolutioName, string InitiatedObjectName, string InitiatedType
                                        ,ulong RightHandSequenceNumber, ulong LeftHandSequenceNumber, out string ComparisionResultXML, out string ConfigXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            ComparisionResultXML = null;
            // Both out parameters are cleared before any remote call, so both are null whenever
            // the method returns error XML from this side.
            ConfigXML = null;
            // Right and left sequence numbers are forwarded in the order the server expects: right
            // first, then left.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.CompareXMLsInRange(ObjectID,SolutioName,InitiatedObjectName, InitiatedType, 
                        RightHandSequenceNumber,LeftHandSequenceNumber, out ComparisionResultXML,out ConfigXML);
                }
                // The remote result is returned unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "CompareXMLsInRange");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region GetFieldChangesInRange
        /// <summary>
        /// This will call the <em>GetFieldChangesInRange</em> function from the business engine
        /// </summary>
        /// <param name="RSeqNum">RSeqNum</param>
        /// <param name="LSeqNum">LSeqNum</param>
        /// <param name="SelectedObjectID">SelectedObjectID</param>
        /// <param name="FieldName">FieldName</param>
        /// <param name="ObjectType">ObjectType</param>
        /// <param name="ObjectTypeName">ObjectTypeName</param>
        /// <param name="RelationshipName">RelationshipName</param>
        /// <param name="ListConfigurationMXL">ListConfigurationMXL</param>
        /// <param name="ObjectID">ObjectID</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="FormWidgetName">FormWidgetName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedObjectType">InitiatedObjectType</param>
        /// <param name="FieldChangeXML">FieldChangeXML</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will get the changes of a field of a business object between two sequence numbers.</Description>
        public string GetFieldChangesInRange(ulong RSeqNum, ulong LSeqNum, string SelectedObjectID, string FieldName
            , string ObjectType, string ObjectTypeName, string RelationshipName, string ListConfigurationMXL
            , ulong ObjectID, string SolutionName, string FormWidgetName, string InitiatedObjectName, string InitiatedObjectType,
            out string FieldChangeXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            FieldChangeXML = null;
            // All thirteen inputs are forwarded in the same order as this method's parameters. The
            // server's interface must keep that order.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.GetFieldChangesInRange(RSeqNum, LSeqNum, SelectedObjectID, FieldName
                                                        , ObjectType, ObjectTypeName, RelationshipName, ListConfigurationMXL
                                                        , ObjectID, SolutionName, FormWidgetName, InitiatedObjectName, InitiatedObjectType
                                                        , out FieldChangeXML);
                }
                // The remote result is returned unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "GetFieldChangesInRange");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region GetChangeByRelationship
        /// <summary>
        /// This will call the <em>GetChangeByRelationship</em> function from the business engine
        /// </summary>
        /// <param name="ObjectId">ObjectId</param>
        /// <param name="SequenceNumber">SequenceNumber</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">InitiatedType</param>
        /// <param name="RelationshipNames">RelationshipNames</param>
        /// <param name="ChangeXML">This will contain the ChangeXML which is OUT parameter of the function.</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will get the change of the field of a business object.</Description>
        public string GetChangeByRelationship(ulong ObjectId, ulong SequenceNumber, string SolutionName, string InitiatedObjectName,
                                              string InitiatedType, string RelationshipNames, out string ChangeXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            ChangeXML = null;
            // RelationshipNames is forwarded as a single string. How it is split or matched is
            // decided by the server.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.GetChangeByRelationship(ObjectId, SequenceNumber, SolutionName, InitiatedObjectName,
                                                    InitiatedType, RelationshipNames, out ChangeXML);
                }
                // The remote result is returned unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "GetChangeByRelationship");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region GetAllChangesByRelationship
        /// <summary>
        /// This will call the <em>GetAllChangesByRelationship</em> function from the business engine
        /// </summary>
		/// <param name="ObjectId">ObjectId</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">InitiatedType</param>
        /// <param name="FilterXML">FilterXML</param>
        /// <param name="ChangeXMLRequired">this boolean suggests whether the ChangeXML is required.</param>            
        /// <param name="RelationshipNames">RelationshipNames</param>
        /// <param name="ChangeListXML">This will contain the ChangeListXML which is OUT parameter of the function.</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will get the change of the field of a business object.</Description>
        public string GetAllChangesByRelationship(ulong ObjectId, string SolutionName, string InitiatedObjectName, string InitiatedType,
                                                    string FilterXML, bool ChangeXMLRequired, string RelationshipNames, out string ChangeListXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            ChangeListXML = null;
            // This is the relationship-scoped form of GetAllChanges. The argument order matches
            // the remote call.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.GetAllChangesByRelationship(ObjectId, SolutionName, InitiatedObjectName, InitiatedType, FilterXML,
                                                        ChangeXMLRequired, RelationshipNames, out ChangeListXML);
                }
                // The remote result is returned unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "GetAllChangesByRelationship");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region GetChangesByPageByRelationship
        /// <summary>
        /// This will call the <em>GetChangesByPageByRelationship</em> function from the business engine
        /// </summary>
		/// <param name="ObjectId">ObjectId</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">InitiatedType</param>
        /// <param name="FilterXML">FilterXML</param>
        /// <param name="ChangeXMLRequired">this boolean suggests whether the ChangeXML is required.</param>
        /// <param name="PageSize">This is a value, to display no of records per page.</param>
        /// <param name="RelationshipNames">RelationshipNames</param>
        /// <param name="PageNumber">This is the page number which we require to process, On the first attempt, 
        /// to get the total number of records the value of this parameter will be zero, 
        /// If the PageSize provided is zero then there will be no paging, it means that all the change log for 
        /// ObjectId will be return.</param>
        /// <param name="ChangeListXML">This will contain the ChangeListXML which is OUT parameter of the function.</param>
        /// <returns>result</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function will get the change of the field of a business object.</Description>
        public string GetChangesByPageByRelationship(ulong ObjectId, string SolutionName, string InitiatedObjectName, string InitiatedType,
                                                     string FilterXML, bool ChangeXMLRequired, ulong PageSize, string RelationshipNames, ulong PageNumber, out string ChangeListXML)
        {
            //initialize result
            string result = null;
            //initialize the output param
            ChangeListXML = null;
            // The remote method takes PageNumber before RelationshipNames, which is the reverse of
            // this method's parameter order. The call below keeps the remote order, so the
            // arguments must not be reordered to match the signature.
            try
            {
                //Get the reference of the business rules
                result = getBusinessEventServerObject(out IBEServerObj);
                //if no error from above get the interface
                if (result == null)
                {
                    //call the function
                    result = IBEServerObj.GetChangesByPageByRelationship(ObjectId, SolutionName, InitiatedObjectName, InitiatedType, FilterXML,
                                            ChangeXMLRequired, PageSize, PageNumber, RelationshipNames, out ChangeListXML);
                }
                // The remote result is returned unchanged.
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "GetChangesByPageByRelationship");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region getBusinessEventServerObject
        /// <summary>
        /// This function return the reference of IBusinessEventsServer
        /// </summary>
        /// <param name="BusinessEventsServerObj">BusinessEventsServerObj</param>
        /// <returns>string</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function return the reference of IBusinessEventsServer</Description>
        public string getBusinessEventServerObject(out IBusinessEventsServer BusinessEventsServerObj)
        {
            // Null means a proxy was obtained and the session fields were set on it.
            string result = null;
            // The out parameter is always reset, so a proxy from an earlier call is never reused.
            BusinessEventsServerObj = null;
            try
            {
                if (BusinessEventsServerObj == null)
                    BusinessEventsServerObj = (IBusinessEventsServer)Activator.GetObject(typeof(IBusinessEventsServer), "tcp://" + System.Configuration.ConfigurationManager.
                                                            AppSettings["BusinessEventsServerIP"] + ":" + System.Configuration.ConfigurationManager.AppSettings["BusinessEventsTCPChannelPortNumber"] + "/" + "BusinessEvents");

                if (BusinessEventsServerObj == null)
                    result = "<Error>Unable to locate BusinessEvents Server</Error>";

                // These property sets on the remoting proxy are the first remote calls. An
                // unreachable server or a wrong port usually shows up here as an exception, which
                // the catch below turns into error XML.
                BusinessEventsServerObj.SessionID=SessionID;
                BusinessEventsServerObj.UserID=UserID;
                BusinessEventsServerObj.TenantName=TenantName;
                BusinessEventsServerObj.Language=Language;

                // Callers test this value before using the proxy. Any non-null value stops them
                // from making the remote call.
                return result;

            }
            catch (Exception e)
            {
                // Connection and configuration failures all come back as error XML, with this
                // method's name recorded in it.
                result = prepareErrorXML(e, null, "getBusinessEventServerObject");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region prepareErrorXML
        /// <summary>
        /// This helper function constructs the error XML based on the params passed. It appends the error to
        /// to the passed errorXML and return the same.
        /// </summary>
        /// <param name="ExcepObj">This is the exception object which will be used to extract information about the exception occured</param>
        /// <param name="ErrorXml">This is the message which is added to the error XML</param>
        /// <param name="FunctionName">FunctionName</param>
        /// <returns>returns the error xml</returns>
        /// <ModifiedStorage>None</ModifiedStorage>
        public static string prepareErrorXML(Exception ExcepObj,string ErrorXml, string FunctionName)
        {
            // This builds error XML for a failed operation. ALErrorCommon produces the base
            // document, and a MESSAGE element is added under its root.
            string sReturn = null;
            XmlDocument XMLDoc = null;
            XmlNode XMLNode = null;
            ALErrorCommon AlErrorObj = new ALErrorCommon();

            //Check if NO error occurs while appending error
            if(AlErrorObj.AppendError(null, "", FunctionName, ExcepObj,ErrorXml))
            {
                //get the Errro XML
                sReturn = AlErrorObj.ErrorCollectionXML;

                //load the XML
                XMLDoc = new XmlDocument();
                // ErrorCollectionXML must be well-formed XML with a document element. Otherwise
                // LoadXml throws, and that exception is not caught in this method.
                XMLDoc.LoadXml(sReturn);

                // The MESSAGE element is always added, even when ErrorXml is null. In that case it
                // is empty, and every caller in this file passes null.
                XMLNode = XMLDoc.CreateNode(System.Xml.XmlNodeType.Element, "MESSAGE","");
                XMLNode.InnerText = ErrorXml;
                XMLDoc.DocumentElement.AppendChild(XMLNode);
                return XMLDoc.OuterXml;
            }
            else
            {
                // When appending the error itself fails, the collection XML is returned without
                // the MESSAGE element.
                return AlErrorObj.ErrorCollectionXML;
            }
        }
        #endregion

        #region WriteErrorToNTFS
        /// <summary>
        /// This function writes the error to directory.
        /// </summary>
        /// <param name="ErrorXML">ErrorXML</param>
        /// <ModifiedStorage>None</ModifiedStorage>
        public static void WriteErrorToNTFS(string ErrorXML)
        {
            string fileName = null;
            try
            {
                // Error files go under the installation directory, in
                // Errors\BUSINESSEVENTS_ERROR\. The directory is created on first use.
                fileName = ALCommon.GetInstallationDir() + "Errors\\BUSINESSEVENTS_ERROR\\";
                
                if( !Directory.Exists(fileName)) 
                    Directory.CreateDirectory(fileName);
                
                // The file name uses the local time with no zero padding. For example, 5 Jan 2024
                // at 09:07:03.045 gives BusinessEventsService_ERROR_5_1_2024_9_7_3_45.xml. Two
                // errors written in the same millisecond share a name, and the later one replaces
                // the earlier. Each part reads DateTime.Now separately.
                File.WriteAllText(fileName + "BusinessEventsService_ERROR_" + System.DateTime.Now.Day.ToString() + "_" 
                            + System.DateTime.Now.Month.ToString() + "_" + System.DateTime.Now.Year.ToString()
                            + "_" + System.DateTime.Now.Hour.ToString() + "_" + System.DateTime.Now.Minute.ToString()
                            + "_" + System.DateTime.Now.Second.ToString() + "_" + System.DateTime.Now.Millisecond.ToString()
                            + ".xml",ErrorXML);
            }
            catch(Exception Ex)
            {
                // When the timed write fails, only the exception message is written, to a fixed
                // file name that each such failure replaces. An exception thrown here is not
                // caught and reaches the caller.
                File.WriteAllText(fileName + "BusinessEventsService_ERROR_.xml",Ex.Message);
            }
        }
        #endregion

        #region Others
        /// <summary>
        /// Add placeholders as per the Widget
        /// </summary>
        /// <param name="SolutionConfigXMLPath">SolutionConfigXMLPath</param>
        /// <param name="FormDataXML">FormDataXML</param>
        /// <param name="Placeholders">Placeholders</param>
        /// <CreatedDate>3-27-2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function sets the placeholders as per the Widget</Description>
        public static string AddPlaceholdersToForm(string SolutionConfigXMLPath, string FormDataXML, out StringDictionary Placeholders)
        {
            string result=null;
            
            XPathNavigator XPathNav;
            XPathDocument XPathDoc;
            XPathNavigator xQueryNav;
            XPathNavigator xConfigNav;
            XPathNavigator xNomenclatureNav;

            XPathDocument xFormDoc;
            XPathNavigator xFormNav;
            string ActivityLevel;
            // This default is used whenever the form has no ACTIVITYLEVEL, the configuration has
            // no matching entry, or any step below throws.
            string NomenClature = "Marketing Activity";
            try
            {
                // FormDataXML must be well-formed. A parse failure goes to the catch, which still
                // returns the default placeholder.
                xFormDoc = new XPathDocument(new System.IO.StringReader(FormDataXML));
                xFormNav = xFormDoc.CreateNavigator();
                xFormNav = xFormNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/ACTIVITYLEVEL");
                
                if (xFormNav!=null)
                {
                    // The text of ACTIVITYLEVEL is placed as it is inside the XPath predicate
                    // below. For example, a level of 2 selects ACTIVITYLEVEL[@Level='2'].
                    ActivityLevel = xFormNav.InnerXml;

                    // SolutionConfigXMLPath is read from disk on every call, and nothing is
                    // cached.
                    XPathDoc = new XPathDocument(SolutionConfigXMLPath);
                    XPathNav = XPathDoc.CreateNavigator();
                    
                    // If the root is not SolutionConfiguration, xConfigNav is null and the next
                    // line throws. The catch then returns the default nomenclature together with
                    // error XML.
                    xConfigNav = XPathNav.SelectSingleNode("SolutionConfiguration");
                    xNomenclatureNav = xConfigNav.SelectSingleNode("ACTIVITYLEVEL_NOMENCLATURE");
                    if (xNomenclatureNav!=null)
                    {
                        xQueryNav = xNomenclatureNav.SelectSingleNode("ACTIVITYLEVEL[@Level='" + ActivityLevel + "']");
                        if (xQueryNav!=null)
                        {
                            // A matching level without a SINGULARNAME child throws here. The
                            // result is the same as the catch path: the default name and error
                            // XML.
                            NomenClature= xQueryNav.SelectSingleNode("SINGULARNAME").Value;
                        }
                    }
                }
                // Placeholders is always created fresh, so the ContainsKey test always passes and
                // NOMENCLATURE is always added. StringDictionary keys are not case-sensitive.
                Placeholders = new StringDictionary();
                
                if (!Placeholders.ContainsKey("NOMENCLATURE"))
                {
                    Placeholders.Add("NOMENCLATURE", NomenClature);
                }
                
                // Success returns null. The caller reads the name from
                // Placeholders["NOMENCLATURE"].
                return null;
            }
            catch(Exception ex)
            {
                // The out parameter must be assigned on every path. The failure path still gives
                // the caller a usable NOMENCLATURE, either the default or a name already found.
                Placeholders = new StringDictionary();
                if (!Placeholders.ContainsKey("NOMENCLATURE"))
                {
                    Placeholders.Add("NOMENCLATURE", NomenClature);
                }
                
                // The error is logged and also returned, so callers get both a placeholder and
                // error XML.
                result = prepareErrorXML(ex,null,"AddPlaceholdersToForm");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #region Seperated Out Common Code

        #region Queue Content Methods
        /// <summary>
        /// This function initializes the content of queue
        /// </summary>
        /// <param name="QueueObj">QueueObj</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">InitiatedType</param>
        /// <param name="ChangedByUserName">ChangedByUserName</param>
        /// <param name="ChangedByuserID">ChangedByuserID</param>
        /// <param name="ChangeDate">ChangeDate</param>
        /// <param name="ChangeXML">ChangeXML</param>
        /// <param name="ConfigurationXML">ConfigurationXML</param>
        /// <param name="ChangeXMLType">ChangeXMLType</param>
        /// <param name="ConfigurationXMLType">ConfigurationXMLType</param>
        /// <returns>string</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function initializes the content of queue</Description>
        private static string initQueueObject(ref QueueContent QueueObj,string SolutionName, string InitiatedObjectName, string InitiatedType,string ChangedByUserName, string ChangedByuserID
							,DateTime ChangeDate, string ChangeXML, string ConfigurationXML, string ChangeXMLType, string ConfigurationXMLType)
        {
            // Null means the content was filled. Plain property assignments are not expected to
            // throw, but any error is still turned into error XML.
            string result = null;
            try
            {
                QueueObj.SolutionName = SolutionName;
                QueueObj.InitiatedObjectName = InitiatedObjectName;
                QueueObj.InitiatedType = InitiatedType;
                QueueObj.ChangeByID = ChangedByuserID;
                QueueObj.ChangeByName = ChangedByUserName;
                QueueObj.ChangeXMLType = ChangeXMLType;
                QueueObj.ChangeXML = ChangeXML;
                QueueObj.ConfigurationXMLType = ConfigurationXMLType;
                QueueObj.ConfigXML = ConfigurationXML;
                QueueObj.ChangeDate = ChangeDate;
                // Every new message starts with a retry count of zero. The count is kept in the
                // message, not in this process.
                QueueObj.RetryCount = 0;
                // The plain append path always tracks all relationships and leaves
                // RelationshipNames unset.
                QueueObj.TrackAllRelationships = true;
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "initQueueObject");
                WriteErrorToNTFS(result);
                return result;
            }
        }

        /// <summary>
        /// This function initializes the content of queue
        /// </summary>
        /// <param name="QueueObj">QueueObj</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="InitiatedObjectName">InitiatedObjectName</param>
        /// <param name="InitiatedType">InitiatedType</param>
        /// <param name="ChangedByUserName">ChangedByUserName</param>
        /// <param name="ChangedByuserID">ChangedByuserID</param>
        /// <param name="ChangeDate">ChangeDate</param>
        /// <param name="ChangeXML">ChangeXML</param>
        /// <param name="ConfigurationXML">ConfigurationXML</param>
        /// <param name="ChangeXMLType">ChangeXMLType</param>
        /// <param name="ConfigurationXMLType">ConfigurationXMLType</param>
        /// <param name="TrackAllChanges">TrackAllChanges</param>
        /// <param name="RelationshipNames">RelationshipNames</param>
        /// <returns>string</returns>
        /// <CreatedDate>11/Jan/2005</CreatedDate>
        /// <ModifiedStorage>None</ModifiedStorage>
        /// <Description>This function initializes the content of queue</Description>
        private static string initQueueObjectByRelationship(ref QueueContent QueueObj, string SolutionName, string InitiatedObjectName, string InitiatedType, string ChangedByUserName, string ChangedByuserID
                            , DateTime ChangeDate, string ChangeXML, string ConfigurationXML, string ChangeXMLType, string ConfigurationXMLType,bool TrackAllChanges,string RelationshipNames)
        {
            // This is the same as initQueueObject, except that relationship tracking comes from
            // the caller.
            string result = null;
            try
            {
                QueueObj.SolutionName = SolutionName;
                QueueObj.InitiatedObjectName = InitiatedObjectName;
                QueueObj.InitiatedType = InitiatedType;
                QueueObj.ChangeByID = ChangedByuserID;
                QueueObj.ChangeByName = ChangedByUserName;
                QueueObj.ChangeXMLType = ChangeXMLType;
                QueueObj.ChangeXML = ChangeXML;
                QueueObj.ConfigurationXMLType = ConfigurationXMLType;
                QueueObj.ConfigXML = ConfigurationXML;
                QueueObj.ChangeDate = ChangeDate;
                QueueObj.RetryCount = 0;
                // When TrackAllChanges is false, RelationshipNames is what limits the
                // relationships that are tracked. The two values are sent together.
                QueueObj.TrackAllRelationships = TrackAllChanges;
                QueueObj.RelationshipNames = RelationshipNames;
                return result;
            }
            catch (Exception e)
            {
                result = prepareErrorXML(e, null, "initQueueObjectByRelationship");
                WriteErrorToNTFS(result);
                return result;
            }
        }
        #endregion

        #endregion

        #endregion

    }
	#endregion
}
