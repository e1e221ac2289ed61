/*
 * A web control renders an embedded Flash object for annotating media and hands it every input
 * through one FlashVars string. Render first loads the current user's login and names from a
 * per-user XML file, then reads the properties set by the page, so those properties must be
 * assigned before rendering. VideoOnly picks one of two paths. The video path wraps the player in
 * a div with helper script and padding added to its size. The other path embeds a media editor at
 * full size with encoded values. TenantName drives the localized labels, the user file location
 * and the SWF path.
 */
using System;
using System.Collections;
using System.Data;
using System.Configuration;
using System.Web;
using System.Text;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;
namespace Welbeza.CustomControls
{
    public class QuavoVik:WebControl
    {
        #region Private members
        private string m_SessionID;
        /// <summary>
        /// Defaults to true, so the video player path runs unless a page sets VideoOnly to false.
        /// </summary>
        private bool m_VideoOnly = true;
        private string m_UserID;
        private string m_TenantName;
        private string m_Language;
        private string m_ThemeName;
        private ulong m_DiscussionId;
        private bool m_ReadOnly;
        private bool m_ProfilePictureEnabled;
        /// <summary>
        /// Starts as an empty list. The setter accepts null, which Render checks before looping.
        /// </summary>
        private System.Collections.ArrayList m_ReviewerList = new System.Collections.ArrayList();
        private string m_IPAddress;
        private string m_UserLoginName;
        private string m_UserFirstName;
        private string m_UserLastName;
        /// <summary>
        /// Added to Width in Render and again in the generated alvamax/alvamin scripts, so resizes
        /// from the player keep the same padding.
        /// </summary>
        const double PADDED_WIDTH = 11;
        /// <summary>
        /// Added to Height in the same places as PADDED_WIDTH.
        /// </summary>
        const double PADDED_HEIGHT = 93;
        #endregion
        #region Public properties
        /// <summary>
        /// Does nothing; all state comes in through the properties before Render.
        /// </summary>
        public QuavoVik()
        {
            
        }
        

        public string SessionID
        {
            get
            {
                return m_SessionID;
            }
            set
            {
                m_SessionID = value;                
            }
        }
        /// <summary>
        /// Flag to show only Video annotation without comments
        /// </summary>
        public bool VideoOnly{
            get{
                return m_VideoOnly;
            }
            set{
                m_VideoOnly = value;
            }
        }

        public string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                m_UserID = value;
            }
        }
        /// <summary>
        /// Used for each localization lookup, for the user data folder and for the SWF URL, so it
        /// must be set for any of these to resolve.
        /// </summary>
        public string TenantName
        {
            get
            {
                return m_TenantName;
            }
            set
            {
                m_TenantName = value;
            }
        }
        public string Language
        {
            get
            {
                return m_Language;
            }
            set
            {
                m_Language = value;
            }
        }
        public string ThemeName
        {
            get
            {
                return m_ThemeName;
            }
            set
            {
                m_ThemeName = value;
            }
        }



        /// <summary>
        /// Written into FlashVars by plain string concatenation, so it appears in decimal with no
        /// formatting.
        /// </summary>
        public ulong DiscussionId
        {
            get
            {
                return m_DiscussionId;
            }
            set
            {
                m_DiscussionId = value;
            }

        }

        /// <summary>
        /// Sent as "True" or "False", the default bool-to-string text.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_ReadOnly;
            }
            set
            {
                m_ReadOnly = value;
            }
        }

        public bool ProfilePictureEnabled
        {
             get
            {
                return m_ProfilePictureEnabled;
            }
            set
            {
                m_ProfilePictureEnabled = value;
            }
        }

        /// <summary>
        /// Render casts each item to string while looping, so a non-string entry throws
        /// InvalidCastException during rendering.
        /// </summary>
        public System.Collections.ArrayList ReviewerList
        {
            get
            {
                return m_ReviewerList;
            }
            set
            {
                m_ReviewerList = value;
            }
        }

        #endregion
        #region  Render protected method
        /// <summary>
        /// Visual Annotaion Render
        /// </summary>
        /// <param name="writer"></param>

        protected override void Render(HtmlTextWriter writer)
        {
            // Must run before FlashVars is built, because it fills the login, name and server
            // fields that the string reads. If it fails, those fields stay as they were, and a
            // null concatenates as an empty string.
            GetUserAttributes();
            // For example, Width 640 and Height 360 give an object of 651 by 453.
            double width = this.Width.Value + PADDED_WIDTH;
            double height = this.Height.Value + PADDED_HEIGHT;
            string _flashvars = "";
            string selectedreviewers = "";
            // Each reviewer gets a trailing ';'. For example, {"a","b"} becomes "a;b;", and an
            // empty or null list gives "".
            if (m_ReviewerList != null && m_ReviewerList.Count > 0)
            {
                foreach (string rev in m_ReviewerList)
                {
                    selectedreviewers = selectedreviewers + rev + ";";
                }
            }
            if (m_VideoOnly) /******************* For playing videos with annotation without comments ************************/
            {
                string strLocalizedStrings = GetLocalizedStrings();
                // Uses long key names such as lname and dheight. Convert.ToInt32 rounds the
                // unpadded Height and Width values to whole numbers for dheight and dwidth.
                _flashvars = "lostrs=" + strLocalizedStrings + "&lname=" + m_UserLoginName + "&lfirst=" + m_UserFirstName + "&llast=" + m_UserLastName + "&alserver=" + m_IPAddress + "&dheight=" + Convert.ToInt32(this.Height.Value) + "&dwidth="+Convert.ToInt32(this.Width.Value)+"&discussionid=" + m_DiscussionId + "&sessionid=" + m_SessionID +
                 "&tenantname=" + m_TenantName + "&language=" + m_Language + "&userid=" + m_UserID + "&readonly=" + m_ReadOnly + "&reviewers=" + selectedreviewers;
                // The same URL is used for both the object's data attribute and its movie param
                // below.
                string _src = Welbeza.Solutions.ALSolutionCommon.AppendLastModifiedOn("/" + m_TenantName + "/Common/Swf/alvideoannotation.swf");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                // HtmlTextWriter applies attributes added before RenderBeginTag to the next opened
                // tag, so these two end up on the script element.
                writer.AddAttribute("type", "text/javascript");
                writer.AddAttribute("Language", "Javascript");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                // Defines a small event registry. subscribe stores one handler and its params per
                // event name, and a later subscribe to the same name replaces them. Subscribing to
                // OnAllCommentsSaved while commentcnt is below 1 fires it at once. fire calls the
                // stored handler with its params and returns that result, and does nothing for an
                // unknown name.
                writer.Write("var VAEvent = function(){var eventList = new Array(); var paramlist = new Array(); this.subscribe = function(evtName,params,fn){ eventList[evtName] = fn; paramlist[evtName] = params; if(evtName == 'OnAllCommentsSaved'){ if(commentcnt < 1){ VAEvents.fire(evtName);}}}; this.fire = function(evtName) {if(eventList[evtName] != null) {return eventList[evtName](paramlist[evtName]);}else {}\t};};");              
                // Shared counter read by subscribe and changed by incrrefcount/decrrefcount. It is
                // declared before VAEvents exists, so it is set before any subscribe can run.
                writer.Write("var commentcnt = 0;");
                writer.Write("var videoapprovals = true;");
                writer.Write("var VAEvents = new VAEvent();");
                writer.Write(" function incrrefcount(){ commentcnt = commentcnt + 1; }");
                // Each decrement that leaves the count below 1 fires OnAllCommentsSaved. For
                // example, counts 2 → 1 → 0 fire once, at the step to 0.
                writer.Write("function decrrefcount(){ commentcnt = commentcnt - 1; if(commentcnt < 1) {VAEvents.fire('OnAllCommentsSaved');}}");
                // Looks up the element by this.ID, the same id written on the object tag below,
                // and adds the padding constants. alvamin below does the identical resize.
                writer.Write("function alvamax(mWidth,mHeight){document.getElementById('" + this.ID + "').width= mWidth+" + PADDED_WIDTH + ";document.getElementById('" + this.ID + "').height= mHeight+" + PADDED_HEIGHT + ";}");
                writer.Write("function alvamin(mWidth,mHeight){ document.getElementById('" + this.ID + "').width= mWidth+" + PADDED_WIDTH + ";document.getElementById('" + this.ID + "').height= mHeight+" + PADDED_HEIGHT + ";}");
                // Closes the script tag. The div opened above stays open until the object has been
                // written.
                writer.RenderEndTag();
                // The padded width and height doubles are written with default formatting, e.g.
                // 651.
                writer.Write("<object  id='" + this.ID + "' type='application/x-shockwave-flash' width='" + width + "' height='" + height +
                       "'  data='" + _src + "'>");
                writer.Write("<param name='allowscriptaccess' value='samedomain' />");
                writer.Write("<param name='winmode' value='transparent' />");
                // The whole FlashVars string is attribute-encoded, so quotes, ampersands and angle
                // brackets in names or labels cannot end the value attribute early.
                writer.Write("<param name='FlashVars' value =\"" + HttpUtility.HtmlAttributeEncode(_flashvars) + "\"/>");
                writer.Write("<param name='movie' value='" + _src + "' />");
                writer.Write("</object>");
                // Closes the div opened at the start of this branch.
                writer.RenderEndTag();
            }
            else /************************* For playing videos with annotation with comments *****************************************/
            {
                // Gets a positional ';'-separated label list instead of the keyed format used by
                // the video path.
                string strLocalizedStrings = GetLocalizedStringsForMedia();
                ALSpecialCharHandling.EncodeSpecialCharacters(ref strLocalizedStrings);
                // Passed by ref, so after these calls the name fields themselves hold the encoded
                // form, not the text read from the user file.
                ALSpecialCharHandling.EncodeSpecialCharacters(ref m_UserFirstName);
                ALSpecialCharHandling.EncodeSpecialCharacters(ref m_UserLastName);
                ALSpecialCharHandling.EncodeSpecialCharacters(ref selectedreviewers);
                // Uses short keys and adds ppe and thn, which the video path does not send. The
                // login name is the only user value here that was not passed through
                // EncodeSpecialCharacters.
                _flashvars = "lostrs=" + strLocalizedStrings + "&log=" + m_UserLoginName + "&fn=" + m_UserFirstName + "&ln=" + m_UserLastName + "&did=" + m_DiscussionId + "&sid=" + m_SessionID +
                     "&tn=" + m_TenantName + "&l=" + m_Language + "&uid=" + m_UserID + "&r=" + m_ReadOnly + "&rvs=" + selectedreviewers + "&ppe=" + m_ProfilePictureEnabled + "&thn=" + m_ThemeName;
                string _src = Welbeza.Solutions.ALSolutionCommon.AppendLastModifiedOn("/" + m_TenantName + "/Common/Swf/MediaEditor.swf");
                // No padding, div or helper script in this path; the object fills its container at
                // 100%.
                writer.Write("<object  id='" + this.ID + "' type='application/x-shockwave-flash' width='100%' height='100%'  data='" + _src + "'>");
                writer.Write("<param name='allowscriptaccess' value='samedomain' />");                
                writer.Write("<param name='FlashVars' value =\"" + HttpUtility.HtmlAttributeEncode(_flashvars) + "\"/>");
                writer.Write("<param name='movie' value='" + _src + "' />");
                writer.Write("</object>");
            }
        }
        #endregion
        /// <summary>
        /// Empty; calling it has no effect.
        /// </summary>
        public void Initialize()
        {
        }
        /// <summary>
        /// Empty; calling it has no effect.
        /// </summary>
        public void GetComments()
        { 
        }
        #region Get Localized Functions
        private string GetLocalizedStrings()
        {
            // Each entry has the form KEY$ALSEP$value$ALNXT$, for example
            // "LABEL_SAVE$ALSEP$Save$ALNXT$", so the order of entries does not matter. The $ALSEP$
            // and $ALNXT$ tokens are the only delimiters.
            StringBuilder localizedLabels = new StringBuilder();
            localizedLabels.Append("LABEL_VIDEO$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "CC_QuavoVik_Video_Shared", "Video") + "$ALNXT$");
            localizedLabels.Append("LABEL_VIEW_COMMENTS$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "ViewComments_Shared", "View Comments") + "$ALNXT$");
            localizedLabels.Append("LABEL_ADDCOMMENTS$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "AddComment_Shared", "Add Comment") + "$ALNXT$");
            // Looked up in ALErrorResource rather than ALResource. The fourth argument is the
            // English text passed with each key.
            localizedLabels.Append("ERR_NOCOMMENTSFOUND$ALSEP$" + Welbeza.Localization.GetString("ALErrorResource", TenantName, "ERR_QuavoVik_NoCommentsFound", "No Comments found here") + "$ALNXT$");
            localizedLabels.Append("LABEL_SAVE$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "Save_Shared", "Save") + "$ALNXT$");
            localizedLabels.Append("LABEL_CANCEL$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "Cancel_Shared", "Cancel") + "$ALNXT$");
            localizedLabels.Append("LABEL_TEXT$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "Text_Shared", "Text") + "$ALNXT$");
            localizedLabels.Append("LABEL_PEN$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "CC_QuavoVik_Pen_Shared", "Pen") + "$ALNXT$");
            localizedLabels.Append("LABEL_FRAME$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "CC_QuavoVik_Frame_Shared", "Frame") + "$ALNXT$");
            localizedLabels.Append("LABEL_POINTER$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "CC_QuavoVik_Pointer_Shared", "Pointer") + "$ALNXT$");
            localizedLabels.Append("LABEL_DELETE$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "Delete_Shared", "Delete") + "$ALNXT$");
            localizedLabels.Append("LABEL_BY$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "By_Shared", "By") + "$ALNXT$");
            localizedLabels.Append("LABEL_CONFRIM$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "Confirm_Shared", "Confirm") + "$ALNXT$");
            localizedLabels.Append("LABEL_OK$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "OK_Shared", "Ok") + "$ALNXT$");
            // Taken from the ALJSResource set, unlike its neighbours.
            localizedLabels.Append("LABEL_CONFIRMDELETION$ALSEP$" + Welbeza.Localization.GetString("ALJSResource", TenantName, "Cnfm_ConfirmDeletion", "Do you want to delete") + "$ALNXT$");
            localizedLabels.Append("LABEL_SELREVIEWER$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "CC_QuavoVik_SelReviewer", "Select reviewer") + "$ALNXT$");
            localizedLabels.Append("LABEL_ALL$ALSEP$" + Welbeza.Localization.GetString("ALResource", TenantName, "All_Shared", "All") + "$ALNXT$");
            return localizedLabels.ToString();
        }
        /// <summary>
        /// read the localized resources and pass it to flash
        /// </summary>
        /// <returns></returns>
        private string GetLocalizedStringsForMedia()
        {
            // The values carry no keys, so each label is known only by its position among the 48
            // entries. Adding, removing or reordering a line shifts every later label. Each value,
            // including the last, is followed by ';'.
            StringBuilder localizedLabels = new StringBuilder();
            //localized labels for loading
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Indicator_Loadingdocument", "Loading document") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Indicator_SavingChanges", "Saving changes") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Indicator_CreatingDocument", "Creating print document") + ";");
            //localized labels for buttons 
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Label_Delete", "Delete") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Label_Reply", "Reply") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_HideComment", "Hide Comments") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_ShowComment", "Show Comments") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Label_Comments", "Comments") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Label_SearchDocument", "Search document") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_Search", "Search") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_NextResult", "Next Result") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_PreviousResult", "Previous Result") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Label_Page", "Page") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_NextPage", "Next Page") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_PreviousPage", "Previous Page") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_Comment", "Make a Comment") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_Area", "Make a Area") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_Highlight", "Create a Highlight") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_Strikeout", "Strikeout text") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_Hand", "Hand Mode") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_ZoomIn", "Zoom In") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Tooltip_ZoomOut", "Zoom Out") + ";");
            // This Close entry and the later one are both appended and take separate positions.
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_Close", "Close") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_Cancel", "Cancel") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_Download", "Download") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_Save", "Save") + ";");
            //localized labels for Alert
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Label_Alert", "Alert") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Label_Delete_Confirmation", "Do you really want to delete?") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_Yes", "Yes") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_No", "No") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_Ok", "Ok") + ";");
            // Second Close entry; it must stay in place to keep the alert group's positions.
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Button_Close", "Close") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Warning_UnsavedAnnotations", "You have few unsaved annotations. Do you really want to close?") + ";");
            //localized labels for people who Like
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Unlike_Link", "Unlike") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Agree_Text", "agree") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "MA_Lablel_Agreed_List", "People who agree") + ";");
            //localized labels for Months
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "January_Short_Shared", "Jan") + ";");
            // The twelve short month names close the list, January first; January is appended just
            // above this line.
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "Febuary_Short_Shared", "Feb") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "March_Short_Shared", "Mar") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "April_Short_Shared", "Apr") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "May_Short_Shared", "May") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "June_Short_Shared", "Jun") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "July_Short_Shared", "Jul") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "August_Short_Shared", "Aug") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "September_Short_Shared", "Sep") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "October_Short_Shared", "Oct") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "November_Short_Shared", "Nov") + ";");
            localizedLabels.Append(Welbeza.Localization.GetString("ALResource", TenantName, "December_Short_Shared", "Dec") + ";");
            return localizedLabels.ToString();

        }
        #endregion
        # region GetUserAttributes
        /// <summary>
        /// Get the user attribute
        /// </summary>
        private void GetUserAttributes()
        {
            // Everything here runs inside a try whose empty catch ends the method quietly on any
            // failure, such as a missing file or missing node.
            StringBuilder strBuilder = null;
            XPathDocument _objXPathDocument = null;
            XPathNavigator _objXPathNavigator = null;
            try
            {
                strBuilder = new StringBuilder(100);
                // The folder path is joined directly with UserID and ".xml", so UserID "42" reads
                // "<folder>42.xml".
                strBuilder.AppendFormat("{0}{1}.xml", Welbeza.Solutions.ALSolutionCommon.GetDataFolderPath(m_TenantName, m_UserID), m_UserID);
                XmlReaderSettings _objReaderSettings = new XmlReaderSettings();
                // DTDs are skipped, and a null resolver means no external resources are fetched
                // while parsing.
                _objReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                _objReaderSettings.XmlResolver = null;
                using (XmlReader _objReader = XmlReader.Create(strBuilder.ToString(), _objReaderSettings))
                {
                    // XPathDocument reads the whole document in its constructor, so the navigator
                    // still works after the using block disposes the reader.
                    _objXPathDocument = new XPathDocument(_objReader);
                }
                _objXPathNavigator = _objXPathDocument.CreateNavigator();
                // Selects a USER element that is a child of the document root, so the file's root
                // element must be named USER.
                XPathNavigator _objNav = _objXPathNavigator.SelectSingleNode("USER");
                // If LOGINNAME, FIRSTNAME or LASTNAME is missing, SelectSingleNode returns null
                // and .Value throws. That stops the method, and the fields after it keep their
                // earlier values.
                m_UserLoginName = (_objNav).SelectSingleNode("LOGINNAME").Value;
                m_UserFirstName = (_objNav).SelectSingleNode("FIRSTNAME").Value;
                m_UserLastName = (_objNav).SelectSingleNode("LASTNAME").Value;
                // Assigned last, so any earlier failure leaves it unset. AppSettings.Get returns
                // null when the key is absent, and only the video path sends this value.
                m_IPAddress = System.Configuration.ConfigurationManager.AppSettings.Get("InternetAddress");

            }
            catch
            {
            }
        }
        #endregion
    }
}
