/*
 * Holds a discussion as the service assembles it from a message-board topic: its id and owner, the
 * download URL of its source file, that source's size, and the comments read from the topic's
 * posts.
 */
using System;
using System.Collections.Generic;

namespace QuavoVik
{
    public class Discussion
    {

        /// <summary>
        /// Starts as an empty string rather than null, so a discussion whose topic could not be
        /// read still returns a string here.
        /// </summary>
        private string _source = "";
        private UInt64 _discussionId;
        private UInt64 _createdBy;
        /// <summary>
        /// Height and width stay 0 unless the topic description parses as a size such as 800X600.
        /// </summary>
        private int _sourceHeight;
        private int _sourceWidth;
        private List<Comment> _commentList;


        public UInt64 DiscussionId
        {
            get
            {
                return _discussionId;
            }
            set
            {
                _discussionId = value;
            }
        }

        public UInt64 CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                _createdBy = value;
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }


        public int SourceHeight
        {
            get
            {
                return _sourceHeight;
            }
            set
            {
                _sourceHeight = value;
            }
        }

        public int SourceWidth
        {
            get
            {
                return _sourceWidth;
            }
            set
            {
                _sourceWidth = value;
            }
        }

        public List<Comment> CommentList
        {
            get
            {
                // Created on first read so comments can be added directly; a null assignment is
                // replaced by a new list on the next read.
                if (_commentList == null)
                {
                    _commentList = new List<Comment>();
                }
                return _commentList;
            }
            set
            {
                _commentList = value;
            }
        }
    }
}
