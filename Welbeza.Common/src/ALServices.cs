/*
 * Builds the XML request for a notification. EmailChannel objects gather recipients, and
 * NotificationHelper collects a type ID, sender, subject, message, links, attachments, calendar
 * entries and channels before GetNotificationXML puts them under one NOTIFICATION element. Each
 * Init and Add method returns null on success or an ERRORXML string on bad input, while malformed
 * XML and bad casts surface as exceptions. Channels must be added before GetNotificationXML, which
 * returns an error when there are none, and AddMessage must come first whenever links are added.
 * The helper keeps its state between calls, and str_FileDisplayName is consumed by the next
 * AddAttachment call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using Welbeza;
using System.Linq;
using System.Xml.XPath;
using System.ServiceProcess;

namespace Welbeza
{
    /// <summary>
    /// One notification target: GetNotificationXML uses RecipientID when it is set, falls back to
    /// EmailID, and skips the entry when both are null.
    /// </summary>
    public class NotificationRecipient
    {
        public string RecipientID;
        public bool IsGroupRecipient;
        public string EmailID;
        public string FirstName;
        public string LastName;
        public string RecipientType;
        public NotificationRecipient() { }
    }
    /// <summary>
    /// Common part of a channel; GetNotificationXML reads ChannelType to pick how the channel is
    /// written, so it must be non-null by then.
    /// </summary>
    public class ChannelBase
    {
        public string ChannelType;
        public List<NotificationRecipient> RecipientList;

        /// <summary>
        /// A null or empty type leaves ChannelType null; any other value is stored upper-cased, so
        /// "email" becomes "EMAIL".
        /// </summary>
        public ChannelBase(string tChannelType)
        {
            if (tChannelType != null && tChannelType != "")
            {
                ChannelType = tChannelType.ToUpper();
            }
            RecipientList = new List<NotificationRecipient>();
        }

        public ChannelBase()
        {
            RecipientList = new List<NotificationRecipient>();
            ChannelType = null;
        }
    }
    /// <summary>
    /// E-mail channel; GetNotificationXML casts any item whose type is EMAIL to this class, so an
    /// EMAIL-typed ChannelBase of another class fails there.
    /// </summary>
    public class EmailChannel : ChannelBase
    {
        /// <summary>
        /// Written out only when HIGH or LOW; any other value emits no PRIORITY element.
        /// </summary>
        public PriorityType Priority;
        public bool ReadReciept;


        public EmailChannel(PriorityType tPriority, bool tReadReciept)
        {
            try
            {
                Priority = tPriority;
                ReadReciept = tReadReciept;
                // Set after the base constructor has left it null, so every EmailChannel is
                // handled by the EMAIL branch.
                ChannelType = "EMAIL";
            }
            catch (Exception e)
            {
                throw e;
            }
            return;
        }
        /// <summary>
        /// Adds a recipient with firstName and lastName
        /// </summary>
        /// <param name="RecType">Recipient Type - TO, CC or BCC</param>
        /// <param name="tEmail">Email ID of the recipient</param>
        /// <param name="tFirstName">First Name of the recipient</param>
        /// <param name="tLastName">Last Name of the recipient</param>
        public void AddRecipient(string RecType, string tEmail, string tFirstName, string tLastName)
        {
            try
            {
                NotificationRecipient NewRecipient = new NotificationRecipient();
                // RecType may be null; GetNotificationXML then writes it as TO.
                NewRecipient.RecipientType = RecType;
                NewRecipient.EmailID = tEmail;
                NewRecipient.FirstName = tFirstName;
                NewRecipient.LastName = tLastName;
                RecipientList.Add(NewRecipient);
            }
            catch (Exception e)
            {
                throw e;
            }
            return;
        }

        /// <summary>
        /// Adds a recipient 
        /// </summary>
        /// <param name="RecType">Recipient Type - TO, CC or BCC</param>
        /// <param name="tEmail">Email ID of the recipient</param>
        public void AddRecipient(string RecType, string tEmail)
        {
            try
            {
                // E-mail-only recipient without names; only EMAILID and RECIPIENTTYPE are written
                // for it.
                NotificationRecipient NewRecipient = new NotificationRecipient();
                NewRecipient.RecipientType = RecType;
                NewRecipient.EmailID = tEmail;
                RecipientList.Add(NewRecipient);
            }
            catch (Exception e)
            {
                throw e;
            }
            return;
        }

        /// <summary>
        /// Adds a recipient.
        /// </summary>
        /// <param name="RecType">Recipient Type - TO, CC or BCC</param>
        /// <param name="tRecipientID">If tIsGroupRecipient is false, then this is the userID of the recipient to whom notification should
        /// be sent. If tIsGroupRecipient is true, then this is the groupID to which the notification message must be sent.</param>
        /// <param name="tIsGroupRecipient">True, if the recipient is a group. False, if recipient is an individual.</param>
        public void AddRecipient(string RecType, string tRecipientID, bool tIsGroupRecipient)
        {
            try
            {
                NotificationRecipient NewRecipient = new NotificationRecipient();
                NewRecipient.RecipientType = RecType;
                NewRecipient.RecipientID = tRecipientID;
                // RecipientID takes precedence over any EmailID, and ISGROUPRECIPIENT is written
                // only when this flag is true.
                NewRecipient.IsGroupRecipient = tIsGroupRecipient;
                RecipientList.Add(NewRecipient);
            }
            catch (Exception e)
            {
                throw e;
            }
            return;
        }


    }
    /// <summary>
    /// Accumulates the parts of one notification across calls and turns them into XML in
    /// GetNotificationXML; nothing is reset afterwards.
    /// </summary>
    public class NotificationHelper
    {
        private UInt64 m_SessionID;
        private UInt64 m_UserID;
        private string m_Language;
        private string m_TenantName;

        private string nm_NotificationTypeID;
        private string nm_SenderID;
        private string nm_Subject;
        private string nm_Message;
        /// <summary>
        /// Written as DESCRIMINANT in every output; it stays "0" unless the three-argument Init
        /// supplies a non-empty value.
        /// </summary>
        private string nm_DescriminantID = "0";

        /// <summary>
        /// Holds the added channels as plain objects; each must be a ChannelBase, because
        /// GetNotificationXML casts every item.
        /// </summary>
        private System.Collections.ObjectModel.Collection<Object> cln_ChannelInfo;
        /// <summary>
        /// Concatenated LINK elements, null until the first AddLink; once non-null they are merged
        /// into the message.
        /// </summary>
        private string LinkCollection;
        /// <summary>
        /// FILE elements from the path overload of AddAttachment, written in a FILECOLLECTION at
        /// the end of the NOTIFICATION element.
        /// </summary>
        private List<string> Attachments;
        /// <summary>
        /// FILE elements from the object overload of AddAttachment, written in a FILECOLLECTION
        /// inside NOTIFICATION_MESSAGE.
        /// </summary>
        private List<string> InternalAttachments;
        /// <summary>
        /// Display name for the next AddAttachment call only; either overload uses it when
        /// non-empty and then clears it to an empty string.
        /// </summary>
        public string str_FileDisplayName;
        /// <summary>
        /// Concatenated calendar elements; while empty, no NOTIFICATION_CALENDAR_ATTACHMENT is
        /// written.
        /// </summary>
        private string ICalendarContents = "";

        public NotificationHelper()
        {
            m_UserID = 0;
            m_Language = null;
            m_TenantName = null;
            m_SessionID = 0;

            cln_ChannelInfo = new System.Collections.ObjectModel.Collection<Object>();
            Attachments = new List<string>();
            InternalAttachments = new List<string>();

        }
        /// <summary>
        /// The session ID stays zero with this overload; the four-argument overload sets it.
        /// </summary>
        public NotificationHelper(UInt64 UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
            cln_ChannelInfo = new System.Collections.ObjectModel.Collection<Object>();
            Attachments = new List<string>();
            InternalAttachments = new List<string>();

        }
        public NotificationHelper(UInt64 UserID, UInt64 SessionID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
            m_SessionID = SessionID;
            cln_ChannelInfo = new System.Collections.ObjectModel.Collection<Object>();
            Attachments = new List<string>();
            InternalAttachments = new List<string>();

        }
        /// <summary>
        /// A null or empty type ID returns an error and changes nothing; a null or empty sender
        /// keeps any sender set earlier, and no SENDERID is written while none is set.
        /// </summary>
        public string Init(string NotificationTypeID, string SenderID)
        {
            if (NotificationTypeID == null || NotificationTypeID == "")
            {
                return "<ERRORXML><ERRORMESSAGE>NotificationTypeID must be specified.</ERRORMESSAGE></ERRORXML>";
            }
            nm_NotificationTypeID = NotificationTypeID;
            if (SenderID != null && SenderID != "")
            {
                nm_SenderID = SenderID;
            }
            return null;
        }
        /// <summary>
        /// Runs the two-argument Init first and stops on its error, so the discriminant is only set
        /// after a valid type ID.
        /// </summary>
        public string Init(string NotificationTypeId, string SenderId, string Descriminant)
        {
            string returnVal = null;

            returnVal = Init(NotificationTypeId, SenderId);
            if (!string.IsNullOrEmpty(returnVal))
            {
                return returnVal;
            }
            if (!string.IsNullOrEmpty(Descriminant))
            {
                nm_DescriminantID = Descriminant;
            }

            return returnVal;
        }
        /// <summary>
        /// Accepts any object without checks; its type is only tested when GetNotificationXML casts
        /// it.
        /// </summary>
        public string AddChannel(Object ChannelInfo)
        {
            try
            {
                cln_ChannelInfo.Add(ChannelInfo);
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public string AddLink(string LinkName, string Url)
        {
            try
            {
                // Both values are required; on success one LINK element is appended, so repeated
                // calls keep every link in call order.
                if (LinkName != "" && LinkName != null && Url != "" && Url != null)
                {
                    string LinkXML = "<LINK>";
                    LinkXML += ("<NAME>" + LinkName + "</NAME>");
                    LinkXML += ("<URL>" + Url + "</URL>");
                    LinkXML += "</LINK>";
                    // Appending to the null string yields just the new text, so the first link
                    // needs no special case.
                    LinkCollection += LinkXML;
                    return null;
                }
                else
                {
                    return "<ERRORXML><ERRORMESSAGE>For link LinkName And Url both are mandatory.</ERRORMESSAGE></ERRORXML>";
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public string AddMessage(string Message)
        {
            try
            {
                XmlDocument XDoc = new XmlDocument();
                // Malformed XML throws XmlException out of this method instead of returning an
                // error string.
                XDoc.LoadXml(Message);
                // From the document node this path matches only a root element named MESSAGE, so
                // "<MESSAGE>..</MESSAGE>" passes and "<BODY><MESSAGE/></BODY>" is rejected.
                XmlNode RootNode = XDoc.SelectSingleNode("MESSAGE");
                if (RootNode != null)
                {
                    // Stored as the raw string; GetNotificationXML parses it again when links are
                    // present and inserts it verbatim otherwise.
                    nm_Message = Message;
                    return null;
                }
                else
                {
                    return "<ERRORXML><ERRORMESSAGE>ROOT NODE Name must be MESSAGE.</ERRORMESSAGE></ERRORXML>";
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public string AddSubject(string Subject)
        {
            try
            {
                XmlDocument XDoc = new XmlDocument();
                XDoc.LoadXml(Subject);
                // Same root check as AddMessage, here for a SUBJECT root; the subject is written
                // before the message inside NOTIFICATION_MESSAGE.
                XmlNode RootNode = XDoc.SelectSingleNode("SUBJECT");
                if (RootNode != null)
                {
                    nm_Subject = Subject;
                    return null;
                }
                else
                {
                    return "<ERRORXML><ERRORMESSAGE>ROOT NODE Name must be SUBJECT.</ERRORMESSAGE></ERRORXML>";
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string AddAttachment(string tFilePath)
        {
            StringBuilder fileNode = new StringBuilder();
            try
            {
                // Existence is checked on the path as given, before it passes through
                // TrimAndReplaceSpecialChars.
                if (File.Exists(tFilePath))
                {
                    tFilePath = ALCommon.TrimAndReplaceSpecialChars(tFilePath);
                    if (!string.IsNullOrEmpty(str_FileDisplayName))
                    {
                        // With str_FileDisplayName set, the element carries it as a
                        // FileDisplayName attribute; the name is then cleared so later attachments
                        // do not reuse it.
                        fileNode.AppendFormat("<FILE FileDisplayName='{1}'>{0}</FILE>", tFilePath, ALCommon.TrimAndReplaceSpecialChars(str_FileDisplayName));
                        str_FileDisplayName = "";
                    }
                    else
                    {
                        fileNode.AppendFormat("<FILE>{0}</FILE>", tFilePath);
                    }

                    Attachments.Add(fileNode.ToString());
                    return null;
                }
                else
                {
                    // A missing file adds nothing, and the error text includes the path.
                    return "<ERRORXML><ERRORMESSAGE>File(" + tFilePath + ") does not exist.</ERRORMESSAGE></ERRORXML>";
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public string AddAttachment(string ObjectType, string ObjectTypeName, string ObjectID, string PrimaryKey, string FieldName)
        {
            try
            {
                // All five arguments must be non-null and non-empty; otherwise nothing is added.
                if (ObjectType != null && ObjectTypeName != null && ObjectID != null && PrimaryKey != null && FieldName != null &&
                    ObjectType != "" && ObjectTypeName != "" && ObjectID != "" && PrimaryKey != "" && FieldName != "")
                {
                    StringBuilder obj = new StringBuilder();
                    obj.Append("<FILE>");
                    // Type, type name, key field and field name are upper-cased; ObjectID is
                    // written as given.
                    obj.AppendFormat("<OBJECTTYPE>{0}</OBJECTTYPE>", ObjectType.ToUpper());
                    obj.AppendFormat("<OBJECTTYPENAME>{0}</OBJECTTYPENAME>", ObjectTypeName.ToUpper());
                    obj.AppendFormat("<OBJECTID>{0}</OBJECTID>", ObjectID);
                    obj.AppendFormat("<PKFIELD>{0}</PKFIELD>", PrimaryKey.ToUpper());
                    obj.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName.ToUpper());
                    if (!string.IsNullOrEmpty(str_FileDisplayName))
                    {
                        // Here the display name becomes a child element, not an attribute as in
                        // the path overload, and is cleared after use in the same way.
                        obj.AppendFormat("<FILEDISPLAYNAME>{0}</FILEDISPLAYNAME>", ALCommon.TrimAndReplaceSpecialChars(str_FileDisplayName));
                        str_FileDisplayName = "";
                    }
                    obj.Append("</FILE>");
                    InternalAttachments.Add(obj.ToString());
                    return null;
                }
                else
                {
                    return "<ERRORXML><ERRORMESSAGE>All parameters are necessary.</ERRORMESSAGE></ERRORXML>";
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Add a node-value pair to the ICalendarContents by specifying a string to be displayed.
        /// </summary>
        public string AddICalendarContent(string NodeName, string NodeValue)
        {
            try
            {
                // An empty NodeValue is allowed and only null is rejected; a null or empty name
                // also returns the error.
                if (!string.IsNullOrEmpty(NodeName) && NodeValue != null)
                {
                    // Names are upper-cased and appended, so "dtstart" gives DTSTART, and adding
                    // the same name twice yields two elements.
                    this.ICalendarContents = this.ICalendarContents + "<" + NodeName.ToUpper() + ">" + ALCommon.TrimAndReplaceSpecialChars(NodeValue) + "</" + NodeName.ToUpper() + ">";
                    return null;
                }
                else
                {
                    return "<ERRORXML><ERRORMESSAGE>Node name must be provided. Node Value should not be null.</ERRORMESSAGE></ERRORXML>";
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Add a node-value pair to the ICalendarContents by specifying a DateTime value.
        /// </summary>
        public string AddICalendarContent(string NodeName, DateTime DateTimeValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(NodeName))
                {
                    // Builds yyyyMMdd, then a T, then a two-digit 24-hour hour, minute and second:
                    // 9:05:07 in the evening ends in T210507, and neither Kind nor time zone is
                    // recorded.
                    string nodeValue = (DateTimeValue.Date.ToString("yyyyMMdd")) + "T" + DateTimeValue.Hour.ToString("00") +
                        DateTimeValue.Minute.ToString("00") + DateTimeValue.Second.ToString("00");

                    this.ICalendarContents = this.ICalendarContents + "<" + NodeName.ToUpper() + ">" + nodeValue + "</" + NodeName.ToUpper() + ">";
                    return null;
                }
                else
                {
                    return "<ERRORXML><ERRORMESSAGE>Node name must be provided. Node Value should not be null.</ERRORMESSAGE></ERRORXML>";
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Add a node-value pair to the ICalendarContents by specifying an XPathNavigator node containing date and time information.
        /// </summary>
        public string AddICalendarContent(string NodeName, XPathNavigator DateTimeNode)
        {
            try
            {
                // Needs YEAR, MONTH and DAY children holding integers; a missing child or a bad
                // number throws instead of returning the error string.
                if (!string.IsNullOrEmpty(NodeName) && DateTimeNode != null)
                {
                    DateTime startDate = new DateTime(Convert.ToInt32(DateTimeNode.SelectSingleNode("YEAR").Value),
                        Convert.ToInt32(DateTimeNode.SelectSingleNode("MONTH").Value),
                        Convert.ToInt32(DateTimeNode.SelectSingleNode("DAY").Value));
                    // Built from a date only, so hour, minute and second are zero and the value
                    // always ends in T000000.
                    string nodeValue = (startDate.Date.ToString("yyyyMMdd")) + "T" + startDate.Hour.ToString("00") +
                        startDate.Minute.ToString("00") + startDate.Second.ToString("00");

                    this.ICalendarContents = this.ICalendarContents + "<" + NodeName.ToUpper() + ">" + nodeValue + "</" + NodeName.ToUpper() + ">";
                    return null;
                }
                else
                {
                    return "<ERRORXML><ERRORMESSAGE>Node name must be provided. Node Value should not be null.</ERRORMESSAGE></ERRORXML>";
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Assembles all collected parts and, on success, stores the NOTIFICATION element in
        /// OutputXML and returns null; any ERRORXML return leaves OutputXML untouched.
        /// </summary>
        public string GetNotificationXML(ref string OutputXML)
        {
            StringBuilder Result = new StringBuilder();
            XmlDocument NotificationDoc = new XmlDocument();
            XmlNode Rootnode = NotificationDoc.CreateElement("NOTIFICATION");
            NotificationDoc.AppendChild(Rootnode);
            // Written even when Init was never called, which gives an empty NOTIFICATIONTYPEID.
            Result.AppendFormat("<NOTIFICATIONTYPEID>{0}</NOTIFICATIONTYPEID>", nm_NotificationTypeID);
            Result.AppendFormat("<DESCRIMINANT>{0}</DESCRIMINANT>", nm_DescriminantID);
           
            if (nm_SenderID != null)
            {
                Result.AppendFormat("<SENDERID>{0}</SENDERID>", nm_SenderID);
            }
            // NOTIFICATION_MESSAGE holds, in order, the subject, the message, the internal file
            // collection and the calendar entries.
            StringBuilder tMessage = new StringBuilder();
            tMessage.Append("<NOTIFICATION_MESSAGE>");
            if (nm_Subject != null)
            {
                tMessage.Append(nm_Subject);
            }
            //If there are Links in the message then add the Link Collection.
            if (LinkCollection != null)
            {
                XmlDocument tMessageDoc = new XmlDocument();
                // Requires AddMessage to have been called, since the message must be parsed to
                // merge the links into it.
                tMessageDoc.LoadXml(nm_Message);
                XmlElement MessageRootNode = tMessageDoc.DocumentElement;
                // The first LINKCOLLECTION anywhere in the message receives the links; if there is
                // none, a new LINKCOLLECTION is appended as the last child of the root.
                XmlNode LinkCollectionNode = tMessageDoc.SelectSingleNode("//LINKCOLLECTION");
                if (LinkCollectionNode != null)
                {
                    LinkCollectionNode.InnerXml += LinkCollection;
                }
                else
                {
                    XmlNode tLinkCollectionNode = tMessageDoc.CreateElement("LINKCOLLECTION");
                    tLinkCollectionNode.InnerXml = LinkCollection;
                    MessageRootNode.AppendChild(tLinkCollectionNode);
                }
                // The merged form replaces the stored message, so from here on nm_Message itself
                // contains the links.
                nm_Message = tMessageDoc.OuterXml;
                tMessageDoc = null;
            }


            tMessage.Append(nm_Message);
            if (InternalAttachments.Count > 0)
            {
                // Internal attachments are joined into one FILECOLLECTION inside the message,
                // separate from the path attachments written later.
                string tFileCollection = null;
                foreach (string tFile in InternalAttachments)
                {
                    tFileCollection += tFile;
                }
                tMessage.AppendFormat("<FILECOLLECTION>{0}</FILECOLLECTION>", tFileCollection);
            }

            if (!string.IsNullOrEmpty(this.ICalendarContents))
            {
                tMessage.Append("<NOTIFICATION_CALENDAR_ATTACHMENT>");
                tMessage.Append(this.ICalendarContents);
                tMessage.Append("</NOTIFICATION_CALENDAR_ATTACHMENT>");
            }

            tMessage.Append("</NOTIFICATION_MESSAGE>");
            Result.Append(tMessage.ToString());

            // With no channels the method returns an error before anything is written to
            // OutputXML.
            if (cln_ChannelInfo.Count > 0)//Channel-Collection
            {
                string ChannelCollectionXML = "<CHANNELCOLLECTION>";
                foreach (Object item in cln_ChannelInfo)
                {
                    string ChannelXML = null;
                    try
                    {
                        // An item that is not a ChannelBase throws InvalidCastException here,
                        // which the catch rethrows.
                        ChannelBase CAttributes = (ChannelBase)item;
                        string ChannelType = CAttributes.ChannelType;
                        // Only EMAIL produces a CHANNEL element; a channel of any other type is
                        // passed over without output or error.
                        switch (ChannelType.ToUpper())
                        {
                            case "EMAIL":
                                {
                                    EmailChannel EChannel = (EmailChannel)item;
                                    ChannelXML = "<CHANNEL CHANNELTYPE='EMAIL'>";
                                    if (EChannel.Priority == PriorityType.HIGH || EChannel.Priority == PriorityType.LOW)
                                    {
                                        ChannelXML += ("<PRIORITY>" + EChannel.Priority.ToString() + "</PRIORITY>");
                                    }
                                    if (EChannel.ReadReciept)
                                    {
                                        ChannelXML += ("<READRECIEPT>TRUE</READRECIEPT>");
                                    }
                                    // An empty recipient list also returns the error, so each
                                    // EMAIL channel needs at least one usable recipient.
                                    if (EChannel.RecipientList.Count > 0)
                                    {
                                        bool CanBesent = false;
                                        string ReceipentsXML = "<RECIPIENTCOLLECTION>";
                                        foreach (NotificationRecipient tRecipient in EChannel.RecipientList)
                                        {
                                            // RecipientID wins over EmailID, so a recipient that
                                            // has both is written by ID and its e-mail and names
                                            // are dropped.
                                            if (tRecipient.RecipientID != null)
                                            {
                                                ReceipentsXML += "<RECIPIENT>";
                                                ReceipentsXML += ("<RECIPIENTID>" + tRecipient.RecipientID + "</RECIPIENTID>");
                                                if (tRecipient.IsGroupRecipient)
                                                {
                                                    ReceipentsXML += ("<ISGROUPRECIPIENT>TRUE</ISGROUPRECIPIENT>");
                                                }
                                                if (tRecipient.RecipientType == null)
                                                {
                                                    // A missing type is set to TO on the recipient
                                                    // object itself, so the default stays in the channel
                                                    // after this call.
                                                    tRecipient.RecipientType = "TO";
                                                }
                                                ReceipentsXML += ("<RECIPIENTTYPE>" + tRecipient.RecipientType + "</RECIPIENTTYPE>");
                                                ReceipentsXML += "</RECIPIENT>";
                                                CanBesent = true;

                                            }
                                            else if (tRecipient.EmailID != null)
                                            {
                                                ReceipentsXML += "<RECIPIENT>";
                                                ReceipentsXML += ("<EMAILID>" + tRecipient.EmailID + "</EMAILID>");
                                                // Names are added only when non-null; an empty
                                                // string still produces an empty FIRSTNAME or
                                                // LASTNAME element.
                                                if (tRecipient.FirstName != null)
                                                {
                                                    ReceipentsXML += ("<FIRSTNAME>" + tRecipient.FirstName + "</FIRSTNAME>");
                                                }
                                                if (tRecipient.LastName != null)
                                                {
                                                    ReceipentsXML += ("<LASTNAME>" + tRecipient.LastName + "</LASTNAME>");
                                                }
                                                if (tRecipient.RecipientType == null)
                                                {
                                                    tRecipient.RecipientType = "TO";
                                                }
                                                ReceipentsXML += ("<RECIPIENTTYPE>" + tRecipient.RecipientType + "</RECIPIENTTYPE>");
                                                ReceipentsXML += "</RECIPIENT>";
                                                CanBesent = true;
                                            }
                                        }
                                        ChannelXML += ReceipentsXML;
                                        ChannelXML += "</RECIPIENTCOLLECTION>";
                                        // CanBesent becomes true only if at least one recipient
                                        // had an ID or an e-mail; a list whose only entry lacks
                                        // both still returns the error.
                                        if (!CanBesent)//CanBeSent flag for email channel says whether I have atleast one emailID in the list to send an email. If it is email only notification then this check is useful.
                                        {
                                            return "<ERRORXML><ERRORMESSAGE>No Recipient Specified for email channel.</ERRORMESSAGE></ERRORXML>";
                                        }
                                    }
                                    else
                                    {
                                        return "<ERRORXML><ERRORMESSAGE>No Recipient Specified for email channel.</ERRORMESSAGE></ERRORXML>";
                                    }
                                    ChannelXML += "</CHANNEL>";
                                    ChannelCollectionXML += ChannelXML;
                                    break;
                                }
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                // Channels are written after NOTIFICATION_MESSAGE and before the path attachments.
                ChannelCollectionXML += "</CHANNELCOLLECTION>";
                Result.Append(ChannelCollectionXML);
            }
            else
            {
                return "<ERRORXML><ERRORMESSAGE>No channels specified.</ERRORMESSAGE></ERRORXML>";
            }
            // Path attachments go last, directly under NOTIFICATION.
            if (Attachments.Count > 0)
            {
                Result.Append("<FILECOLLECTION>");
                foreach (string tFile in Attachments)
                {
                    Result.Append(tFile);
                }
                Result.Append("</FILECOLLECTION>");
            }

            // Assigning InnerXml parses the whole fragment, so any malformed subject, link,
            // attachment or calendar text throws XmlException here.
            Rootnode.InnerXml = Result.ToString();
            OutputXML = Rootnode.OuterXml;

            return null;
        }
    }

}
