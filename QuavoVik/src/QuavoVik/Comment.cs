/*
 * Holds one comment as a plain data object whose XML form is the comments.xml attachment stored on
 * a message-board post. Only AddedBy, AddedAt, Thumbnail and the annotations are written to that
 * XML. The serializer skips the ids, the owner's names and the background image. The service
 * therefore stores the background as a file of its own and fills the other skipped members from
 * the post record after reading the XML back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuavoVik
{
    /// <summary>
    /// The root element is named comment, so a stored comments.xml must use that element name to
    /// deserialize into this type.
    /// </summary>
    [Serializable, XmlRoot("comment")]
    public class Comment
    {
        #region private Variables
        private UInt64 _addedBy;
        private string _addedAt;
        private string _background;
        private string _thumbnail;

        /// <summary>
        /// The ids and names below are never serialized. A Comment read straight from comments.xml
        /// keeps them at their defaults (0 or null) until they are copied from the post XML.
        /// </summary>
        private UInt64 m_CommentID;
        private UInt64 m_DiscussionID;
        private string m_Background_FileID;
        private string m_Background_SchemaID;
        private string m_Background_ObjectID;
        private string m_AddedBy_FirstName;
        private string m_AddedBy_LastName;
        private string m_AddedBy_LoginName;

        /// <summary>
        /// Backing list for the annotations; left null until first read through AnnotationList.
        /// </summary>
        private List<Annotation> _annotationList;


        #endregion

        #region Properties
        /// <summary>
        /// Written as an attribute of the root element, like AddedAt and Thumbnail.
        /// </summary>
        [XmlAttribute("AddedBy")]
        public UInt64 AddedBy
        {
            get { return _addedBy; }
            set { _addedBy = value; }
        }

        [XmlAttribute("AddedAt")]
        public string AddedAt
        {
            get { return _addedAt; }
            set { _addedAt = value; }
        }

        /// <summary>
        /// Carries the background image as a base64 string. It is kept out of the XML because the
        /// service decodes it and stores it as the separate Background.png attachment.
        /// </summary>
        [XmlIgnore]
        public string Background
        {
            get { return _background; }
            set { _background = value; }
        }

        [XmlAttribute("Thumbnail")]
        public string Thumbnail
        {
            get { return _thumbnail; }
            set { _thumbnail = value; }
        }

        [XmlIgnore]
        public UInt64 CommentID
        {
            get
            {
                return this.m_CommentID;
            }
            set
            {
                this.m_CommentID = Convert.ToUInt64(value);
            }
        }

        [XmlIgnore]
        public UInt64 DiscussionID
        {
            get
            {
                return this.m_DiscussionID;
            }
            set
            {
                this.m_DiscussionID = Convert.ToUInt64(value);
            }
        }

        [XmlIgnore]
        public string Background_FileID
        {
            get
            {
                return this.m_Background_FileID;
            }
            set
            {
                this.m_Background_FileID = value;
            }
        }

        [XmlIgnore]
        public string Background_SchemaID
        {
            get
            {
                return this.m_Background_SchemaID;
            }
            set
            {
                this.m_Background_SchemaID = value;
            }
        }

        [XmlIgnore]
        public string Background_ObjectID
        {
            get
            {
                return this.m_Background_ObjectID;
            }
            set
            {
                this.m_Background_ObjectID = value;
            }
        }

        [XmlIgnore]
        public string AddedBy_FirstName
        {
            get
            {
                return this.m_AddedBy_FirstName;
            }
            set
            {
                this.m_AddedBy_FirstName = value;
            }
        }

        [XmlIgnore]
        public string AddedBy_LastName
        {
            get
            {
                return this.m_AddedBy_LastName;
            }
            set
            {
                this.m_AddedBy_LastName = value;
            }
        }

        [XmlIgnore]
        public string AddedBy_LoginName
        {
            get
            {
                return this.m_AddedBy_LoginName;
            }
            set
            {
                this.m_AddedBy_LoginName = value;
            }
        }


        /// <summary>
        /// Each annotation is written as a repeated Annotation element directly under comment, with
        /// no wrapping list element.
        /// </summary>
        [XmlElement("Annotation")]
        public List<Annotation> AnnotationList
        {
            // Created on first read, so callers can add to it without a null check; assigning null
            // makes the next read return a fresh empty list.
            get
            {
                if (_annotationList == null)
                {
                    _annotationList = new List<Annotation>();
                }
                return _annotationList;
            }
            set
            {
                _annotationList = value;
            }
        }
        #endregion
    }
}
