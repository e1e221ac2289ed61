/*
 * Renders a table of file inputs as a composite ASP.NET control, writes the client script that
 * checks and posts them, and on the upload postback stores each posted file in a directory chosen
 * per input. Simple settings live in ViewState. Per-input data sits in Hashtables keyed by the int
 * index 0 to InitialFileInputsCount - 1: labels, allowed extensions, mandatory flags, messages,
 * target paths and saved names. CreateChildControls restores those tables and builds the rows, and
 * OnPreRender turns its input-id list into validation and DoUpload functions. btnUpload_Click
 * reads UploadComponent's Files, saves or refuses each file, rebuilds the rows and raises
 * UploadEvent unless a file was refused.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;

using UploadComponent;
using Welbeza;
using Welbeza.CustomControls;
using Welbeza.Solutions;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// Values the page puts into the public Hashtables must use Int32 keys. Every lookup here uses
    /// an int index, so a key such as the string "0" is never found. CreateChildControls and
    /// OnPreRender copy the tables to and from ViewState so that they last across postbacks.
    /// </summary>
    [DefaultProperty("Text"), ToolboxData("<{0}:ALUpload runat=server></{0}:ALUpload>")]
    public class ALUpload : CompositeControl
    {
        #region Protected Fields

        /// <summary>
        /// Text shown for each input after an upload: either the posted file's name or a refusal
        /// message. It is reloaded from ViewState["filenames"] at the start of btnUpload_Click and
        /// written back through UploadedFileNames.
        /// </summary>
        Hashtable UploadedFilename;
        /// <summary>
        /// Destination directory for each input index. btnUpload_Click gives indices without a path
        /// the path of a neighbouring index and appends a trailing backslash. The table is kept in
        /// ViewState["filepaths"], and from the second build on that stored copy replaces this
        /// field.
        /// </summary>
        public Hashtable TargetFilePath;
        /// <summary>
        /// Full path each accepted file was written to. This can differ from the posted name when
        /// GetUniqueFilename added a (n) suffix to avoid an existing file.
        /// </summary>
        Hashtable SavedFilename;
        /// <summary>
        /// Per-index flag that makes the generated ValidateUploadMandatory script demand a file for
        /// that input. CreateChildControls sets any missing or non-bool entry below the input count
        /// to false, so OnPreRender can cast each entry straight to bool.
        /// </summary>
        public Hashtable Mandatory;
        /// <summary>
        /// Hold the text and tooltip last fetched through Localization by the UploadButtonText and
        /// UploadButtonToottip getters; they are refilled on every read that finds nothing stored.
        /// </summary>
        string strLocalizedText;
        string strLocalizedTooltip;

        #endregion

        /// <summary>
        /// Key object under which UploadEvent handlers are stored in the control's Events list.
        /// btnUpload_Click fetches the combined delegate with the same key.
        /// </summary>
        private static readonly object UploadEventobject = new object();
        /// <summary>
        /// Raised at the end of btnUpload_Click, after the rows are rebuilt. At that point
        /// SavedFileNames, UploadedFileNames, RecentlyUploaded and, with descriptions on, TextArea
        /// hold the results of the post. It is not raised when any file was refused for its type or
        /// for being empty.
        /// </summary>
        public event EventHandler UploadEvent
        {
            add
            {
                this.Events.AddHandler(UploadEventobject, value);
            }
            remove
            {
                this.Events.RemoveHandler(UploadEventobject, value);
            }
        }


        /// <summary>
        /// False by default. When it is true, ShowUpLoadedFile is on and ButtonPlacement is
        /// "right", each row puts the uploaded-file cell ahead of its button cell instead of at the
        /// end of the row.
        /// </summary>
        public bool Uploadinfo
        {
            get
            {
                if (ViewState["Uploadinfo"] == null)
                    return false;
                else
                    return (bool)ViewState["Uploadinfo"];
            }
            set
            {
                ViewState["Uploadinfo"] = value;
            }
        }

        #region Public Properties


        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string TenantName
        {
            get
            {
                // Sets the first folder of the script paths registered in OnLoad and is passed to
                // every Localization lookup, so it has to be set before the control loads.
                object strTenantName = ViewState["TenantName"];
                if (strTenantName != null)
                    return ((string)ViewState["TenantName"]);
                else
                    return String.Empty;
            }
            set
            {
                ViewState["TenantName"] = value;
            }
        }

        public string LabelWidth
        {
            get
            {
                // With no stored width, the label cell shrinks to 20% when uploaded names are
                // shown or a button sits at the right of each row, which leaves room for those
                // extra cells. Otherwise it takes 50%. Any stored string is written as given into
                // a style attribute.
                if (ViewState["LabelWidth"] == null)
                {
                    if (ShowUpLoadedFile || ButtonPlacement.Equals("right"))
                    {
                        return "20%";
                    }
                    else
                    {
                        return "50%";
                    }
                }
                else
                {
                    return ViewState["LabelWidth"].ToString();
                }
            }

            set
            {
                ViewState["LabelWidth"] = value;
            }
        }

        public string ControlWidth
        {
            get
            {
                // Uses the same default rule as LabelWidth for the cell that holds the file input:
                // 20% with shown names or right-hand buttons, 50% otherwise.
                if (ViewState["ControlWidth"] == null)
                {
                    if (ShowUpLoadedFile || ButtonPlacement.Equals("right"))
                    {
                        return "20%";
                    }
                    else
                    {
                        return "50%";
                    }
                }
                else
                {
                    return ViewState["ControlWidth"].ToString();
                }
            }
            set
            {

                ViewState["ControlWidth"] = value;
            }
        }

        public string LabelAlignment
        {
            get
            {
                if (ViewState["LabelAlignment"] == null || ((string)ViewState["LabelAlignment"]) == "")
                {
                    return "right";
                }
                else
                {
                    return ((string)ViewState["LabelAlignment"]);
                }
            }
            set
            {
                // Only "left", "right" or "center" are stored. Any other value keeps the earlier
                // setting, and an unset or empty value reads as "right".
                if (value == "left" || value == "right" || value == "center")
                {
                    ViewState["LabelAlignment"] = value;
                }
            }
        }

        public string ControlAlignment
        {
            get
            {
                if (ViewState["ControlAlignment"] == null || ((string)ViewState["ControlAlignment"]) == "")
                {
                    return "left";
                }
                else
                {
                    return ((string)ViewState["ControlAlignment"]);
                }
            }
            set
            {
                // Accepts the same three values as LabelAlignment, but an unset value reads as
                // "left" for the file-input cell.
                if (value == "left" || value == "right" || value == "center")
                {
                    ViewState["ControlAlignment"] = value;
                }
            }
        }
        public string ButtonWidth
        {
            get
            {
                if (((string)ViewState["ButtonWidth"]) == "" || ViewState["ButtonWidth"] == null)
                {
                    // Width of the per-row button cell when buttons sit at the right: 25% when the
                    // uploaded-name cell shares the row, 50% otherwise.
                    if (ShowUpLoadedFile)
                    {
                        return "25%";
                    }
                    else
                    {
                        return "50%";
                    }
                }
                else
                {
                    return ((string)ViewState["ButtonWidth"]);
                }
            }
            set
            {
                ViewState["ButtonWidth"] = value;
            }
        }

        public string WidthForFileName
        {
            get
            {
                // Width of the cell that GetUploadedFileName writes, and of the spacer after an
                // aligned bottom button. It defaults to 25% with right-hand buttons and to 50%
                // otherwise.
                if (((string)ViewState["WidthForFileName"]) == "" || ViewState["WidthForFileName"] == null)
                {
                    if (ButtonPlacement.Equals("right"))
                    {
                        return "25%";
                    }
                    else
                    {
                        return "50%";
                    }
                }
                else
                {
                    return ((string)ViewState["WidthForFileName"]);
                }
            }
            set
            {

                ViewState["WidthForFileName"] = value;
            }
        }


        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("left")]
        [Localizable(false)]
        [Description("Allow ProgressBar")]
        public bool IsProgressBar
        {
            get
            {
                // The progress bar and the parent window can't coexist in the same window, so we disable the progress bar
                // in all cases where we're uploading to a shared drive.  This is a hack, we ought to really be doing this
                // in the page that uses the upload component.
                string strShareRootDir = System.Configuration.ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
                if (!string.IsNullOrEmpty(strShareRootDir))
                    return false;

                // When the shared-drive setting is absent and nothing is stored, this reads true.
                // The generated upload script then opens the progress window unless the page
                // switches it off.
                if (ViewState["IsProgressBar"] == null)
                    return true;
                else
                    return (bool)ViewState["IsProgressBar"];
            }

            set
            {
                ViewState["IsProgressBar"] = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("false")]
        [Localizable(false)]
        [Description("Allow Common Javascript")]
        public bool IsCommonJavascript
        {
            get
            {
                // False by default, which gives each control its own DoUpload_<ID> function. When
                // true, every control registers a single shared DoUpload under one key, and only
                // the first registered copy is kept on the page.
                if (ViewState["IsCommonJavascript"] == null)
                    return false;
                else
                    return (bool)ViewState["IsCommonJavascript"];
            }
            set
            {
                ViewState["IsCommonJavascript"] = value;
            }
        }
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("left")]
        [Localizable(false)]
        [Description("No of File Inputs")]
        public int InitialFileInputsCount
        {
            get
            {
                // Number of file rows built; it defaults to 1. Every per-index table is read for
                // indices 0 up to this count minus one.
                if (ViewState["InitialFileInputsCount"] == null)
                    return 1;
                else
                    return (int)ViewState["InitialFileInputsCount"];
            }
            set
            {
                ViewState["InitialFileInputsCount"] = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [Browsable(true)]
        [DefaultValue("")]
        [Localizable(true)]
        [UrlProperty()]
        public string ProgressBar
        {
            get
            {
                // An unset or empty value gives ALProgressBar.aspx. That is a relative URL, so
                // window.open resolves it against the folder of the current page.
                if (((string)ViewState["ProgressBar"]) == null || ((string)ViewState["ProgressBar"]) == "")
                {
                    return "ALProgressBar.aspx";
                }
                else
                {
                    return (string)ViewState["ProgressBar"];
                }
            }
            set
            {
                ViewState["ProgressBar"] = value;
            }
        }




        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("left")]
        [Localizable(false)]
        [Description("Heading")]
        public string Heading
        {
            get
            {
                if (((string)ViewState["Heading"]) == null || ((string)ViewState["Heading"]) == "")
                {
                    return string.Empty;
                }
                else
                {
                    return (string)ViewState["Heading"];
                }
            }
            set
            {
                ViewState["Heading"] = value;
            }
        }

        public Hashtable FileName;
        public Hashtable AllowedExtensions;
        public Hashtable ErrorMessageAllowedExtensions;
        public List<string> TextArea = null;

        public bool AllowDescription
        {
            get
            {
                // An unset value means true. Each row then gets a description text area and a
                // 50-pixel row height instead of 30, and btnUpload_Click copies the posted
                // descriptions into TextArea.
                object obj = ViewState["AllowDescription"];
                return ((obj == null) || ((bool)obj));
            }

            set
            {
                if ((value == true) || (value == false))
                {
                    ViewState["AllowDescription"] = value;
                }

                else
                {
                    ViewState["AllowDescription"] = true;
                }
            }
        }

        public bool ShowHeading
        {
            get
            {
                // An unset value means true. This adds the title bar that shows the HTML-encoded
                // Heading above the rows.
                object obj = ViewState["ShowHeading"];
                return ((obj == null) || ((bool)obj));
            }

            set
            {
                if ((value == true) || (value == false))
                {
                    ViewState["ShowHeading"] = value;
                }

                else
                {
                    ViewState["ShowHeading"] = true;
                }
            }
        }



        [Bindable(true)]
        [Category("Appearance")]
        [Localizable(false)]
        [Description("No of File Inputs")]
        public bool ShowUpLoadedFile
        {
            get
            {
                // Off by default. When on, GetUploadedFileName adds a cell with each input's
                // uploaded name or message, and the width defaults above shrink to make room.
                if (ViewState["ShowUpLoadedFile"] == null)
                    return false;
                else
                    return (bool)ViewState["ShowUpLoadedFile"];
            }
            set
            {
                ViewState["ShowUpLoadedFile"] = value;
            }
        }

        /// <summary>
        /// Optional alert text per index for an input left empty. When an entry exists, it replaces
        /// the localized default in the id list that OnPreRender turns into the mandatory checks.
        /// </summary>
        public Hashtable ErrorMessage;

        public Hashtable UploadedFileNames
        {
            get
            {
                // Returns null until CreateChildControls or btnUpload_Click stores a table.
                // GetUploadedFileName reads the text it shows from here.
                return (Hashtable)ViewState["filenames"];
            }
            set
            {
                ViewState["filenames"] = value;
            }
        }
        public Hashtable SavedFileNames
        {
            get
            {
                // Full saved paths per index, stored at the end of btnUpload_Click; null until
                // then.
                return (Hashtable)ViewState["savedfilename"];
            }
            set
            {
                ViewState["savedfilename"] = value;
            }
        }

        public bool HideUploadButton
        {
            get
            {
                // Hides the bottom button with display:none but still adds it, so it keeps its
                // Click handler. It also drops the mandatory-file check from the generated
                // DoUpload script.
                if (ViewState["HideUploadButton"] == null)
                    return false;
                else
                    return (bool)ViewState["HideUploadButton"];
            }
            set
            {
                ViewState["HideUploadButton"] = value;
            }
        }

        public string UploadButtonUniqueID
        {
            get
            {
                // Filled with the bottom button's UniqueID, or with the single right-hand button's
                // UniqueID when there is one input. OnPreRender cuts it at its last $ to find the
                // control's id prefix and falls back to ClientID when it is empty.
                if (ViewState["UploadButtonUniqueID"] == null)
                    return string.Empty;
                else
                    return (string)ViewState["UploadButtonUniqueID"];
            }
            set
            {
                ViewState["UploadButtonUniqueID"] = value;
            }
        }
        public string UpLoadID
        {
            get
            {
                // Holds the progress id as text. CreateChildControls stores it whenever it builds
                // a button while the progress bar is on.
                if (ViewState["UpLoadID"] == null)
                    return string.Empty;
                else
                    return (string)ViewState["UpLoadID"];
            }
            set
            {
                ViewState["UpLoadID"] = value;
            }
        }

        public string ButtonPlacement
        {
            get
            {
                string strButtonPlacement = (string)ViewState["ButtonPlacement"];
                // An unset or empty value reads as "bottom": one button below all rows. "right"
                // instead puts a button at the end of every row.
                if (strButtonPlacement == null || strButtonPlacement == "")
                {
                    return "bottom";
                }
                else
                {
                    return strButtonPlacement;
                }
            }
            set
            {
                // Accepts bottom or right in any letter case and stores the value as given; any
                // other value is stored as "bottom".
                if ((value.ToLower()).Equals("bottom") || (value.ToLower()).Equals("right"))
                {
                    ViewState["ButtonPlacement"] = value;
                }
                else
                {
                    ViewState["ButtonPlacement"] = "bottom";
                }
            }
        }

        public string ButtonAlignment
        {
            get
            {
                // Alignment of the button cells; only left, right or center are stored, and an
                // unset or empty value reads as left.
                if (ViewState["ButtonAlignment"] == null || ((string)ViewState["ButtonAlignment"]) == "")
                {
                    return "left";
                }
                else
                {
                    return ((string)ViewState["ButtonAlignment"]);
                }
            }
            set
            {
                if (value == "left" || value == "right" || value == "center")
                {
                    ViewState["ButtonAlignment"] = value;
                }
            }
        }


        public Hashtable RecentlyUploaded
        {


            get
            {
                return (Hashtable)ViewState["RecentUploads"];
            }

            set
            {
                // The assigned value is not used here. The setter stores the private
                // RecentlyUploadedFlags table, which btnUpload_Click fills with "Yes" or "No" per
                // index just before it assigns.
                ViewState["RecentUploads"] = RecentlyUploadedFlags;
            }
        }

        public string InputXMLType
        {
            get
            {
                // "XMLPath", in any letter case, makes CreateChildControls load InputXML as a file
                // path or URI. Any other value treats InputXML as XML text.
                if (ViewState["InputXMLType"] == null || ((string)ViewState["InputXMLType"]) == "")
                {
                    return "";
                }

                else
                {
                    return ((string)ViewState["InputXMLType"]);
                }
            }
            set
            {
                ViewState["InputXMLType"] = value;
            }
        }

        public string InputXML
        {
            get
            {
                // Source of the FileLabel elements. An empty value fails to parse, and
                // CreateChildControls then builds the rows with no XML labels.
                if (ViewState["InputXML"] == null)
                {
                    return "";
                }

                else
                {
                    return ((string)ViewState["InputXML"]);
                }
            }
            set
            {
                ViewState["InputXML"] = value;
            }
        }

        public string ProgressBarID
        {
            get
            {
                // Returns the progress id last stored by CreateChildControls, as text, or an empty
                // string before the first build.
                if (ViewState["theID"] != null)
                {
                    return (((Int32)ViewState["theID"]).ToString());
                }
                return string.Empty;
            }
        }

        public bool ButtonAlignWithFileInputBox
        {
            get
            {
                // When true, the bottom button row starts with an empty cell of LabelWidth, so the
                // button lines up under the file inputs, and ends with a spacer of
                // WidthForFileName.
                object obj = ViewState["ButtonAlignWithFileInputBox"];
                if (obj == null)
                    return false;

                return (bool)ViewState["ButtonAlignWithFileInputBox"];

            }

            set
            {
                ViewState["ButtonAlignWithFileInputBox"] = value;

            }

        }

        public string UploadButtonText
        {
            get
            {
                // An unset or empty text is looked up through Localization under Upload_Shared for
                // the tenant on each read and cached in strLocalizedText.
                if (ViewState["UploadButtonText"] == null || ((string)ViewState["UploadButtonText"]) == "")
                {
                    strLocalizedText = Localization.GetString("ALResource", TenantName, "Upload_Shared", "Upload");
                    return strLocalizedText;
                }
                return (string)ViewState["UploadButtonText"];
            }
            set
            {
                ViewState["UploadButtonText"] = value;
            }
        }
        
        public string cssLabelText
        {
            get
            {
                // CSS class of the span that holds each input's label; LabelTextLeft when unset or
                // empty.
                return string.IsNullOrEmpty((string)ViewState["cssLabelText"]) ? "LabelTextLeft" : (string)ViewState["cssLabelText"];
            }
            set
            {
                ViewState["cssLabelText"] = value;
            }
        }

        public string UploadButtonToottip
        {
            get
            {
                // When nothing is stored, the tooltip uses the same resource key as the button
                // text.
                if (ViewState["UploadButtonToottip"] == null || ((string)ViewState["UploadButtonToottip"]) == "")
                {
                    strLocalizedTooltip = Localization.GetString("ALResource", TenantName, "Upload_Shared", "Upload");
                    return strLocalizedTooltip;
                }
                return (string)ViewState["UploadButtonToottip"];
            }
            set
            {
                ViewState["UploadButtonToottip"] = value;
            }
        }
        #endregion

        public ALUpload()
        {
            // Creates empty per-index tables so the page can fill them before the rows are built.
            // On later builds CreateChildControls swaps most of them for the copies saved in
            // ViewState.
            TargetFilePath = new Hashtable();
            UploadedFilename = new Hashtable();
            SavedFilename = new Hashtable();
            FileName = new Hashtable();
            AllowedExtensions = new Hashtable();
            ErrorMessageAllowedExtensions = new Hashtable();
            Mandatory = new Hashtable();
            ErrorMessage = new Hashtable();
            ViewState["RecentUploads"] = RecentlyUploadedFlags;
        }

        #region Load_Event
        protected override void OnInit(EventArgs e)
        {

            // Creates the literal parts, the bottom upload button and the UploadComponent.Upload
            // object whose Files collection btnUpload_Click reads. CreateChildControls fills these
            // in and relies on them existing.
            m_btnUpload = new ALButton();

            m_lcHeading = new LiteralControl();
            m_lcItem = new LiteralControl();
            m_lcItemEnd = new LiteralControl();
            m_lcFooter = new LiteralControl();
            m_lcEnd = new LiteralControl();
            m_lcForm = new LiteralControl();
            m_lcFormEnd = new LiteralControl();
            theUpload = new UploadComponent.Upload();


            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Registers the tenant scripts under /<TenantName>/Common/JS/, the embedded
            // UploadComponent.js resource and a hidden field holding the translation handler URL.
            // Includes are keyed, so a page with several of these controls adds each file once.
            Page.ClientScript.RegisterClientScriptInclude("SpecialCharJS", "/" + TenantName + "/Common/JS/SpecialCharHandling.js");
            if (!Page.ClientScript.IsClientScriptBlockRegistered("UploadComponent"))
            {
                String url = Page.ClientScript.GetWebResourceUrl(this.GetType(), "Welbeza.CustomControls.UploadComponent.js");
                Page.ClientScript.RegisterClientScriptInclude("UploadComponent", url);
            }
            Page.ClientScript.RegisterHiddenField("JSTranslationHandlerURL", Localization.GenerateURLForJSTranslation(null));
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("LocalizationScript"))
            {
                Page.ClientScript.RegisterClientScriptInclude("LocalizationScript", ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/Common/JS/Localization.js"));
            }
            base.OnLoad(e);

        }

        #endregion
        #region Control_Events
        /// <summary>
        /// Upload handler wired to every upload button. It works only when some input index has a
        /// target path. It fills gaps in TargetFilePath, matches each index to the posted file by
        /// walking the HtmlInputFile children in order, checks the file's extension and length,
        /// saves it, records a Yes/No flag and collects the descriptions. It then rebuilds the rows
        /// so that names and messages show, and raises UploadEvent.
        /// </summary>
        public void btnUpload_Click(Object sender, System.EventArgs e)
        {
            try
            {
                bool blnFileinfo = true;
                RecentlyUploadedFlags = new Hashtable();
                bool blnIsOfFirstControlType = false;
                // When ViewState["filepaths"] exists, the same Hashtable is edited in place below,
                // so filled-in and backslash-ended paths are kept for later posts.
                UploadedFilename = (Hashtable)ViewState["filenames"];
                TargetFilePath = (Hashtable)ViewState["filepaths"];
                if (UploadedFilename == null)
                    UploadedFilename = new Hashtable();
                if (ViewState["filepaths"] == null)
                    TargetFilePath = new Hashtable();
                else
                    TargetFilePath = (Hashtable)ViewState["filepaths"];


                int first = -1;
                int last = -1;
                int a;
                // Checks whether any int key below the input count has a path. If none does,
                // nothing is saved, the whole block is skipped, and UploadEvent still fires
                // because blnFileinfo stays true.
                for (a = 0; a < InitialFileInputsCount; a++)
                {
                    if (TargetFilePath.Contains(a))
                    {
                        blnIsOfFirstControlType = true;
                        break;
                    }
                }
                if (blnIsOfFirstControlType)
                {
                    int i;
                    // Finds the lowest and highest indices that have a path, so the next two loops
                    // can copy paths into the indices that lack one.
                    for (i = 0; i < InitialFileInputsCount; i++)
                    {
                        if (TargetFilePath.Contains(i))
                        {
                            if (first == -1)
                            {
                                first = i;
                                last = i;
                            }
                            else
                            {
                                last = i;
                            }

                        }
                    }

                    int j;
                    // Indices before the first path take that path, and every other missing index
                    // takes the last one. For example, with four inputs and paths {0:X, 2:Y},
                    // index 1 and index 3 both get Y.
                    for (j = 0; j < first; j++)
                    {
                        if (!TargetFilePath.Contains(j))
                        {
                            TargetFilePath[j] = TargetFilePath[first];
                        }

                    }

                    int k;
                    for (k = first; k < InitialFileInputsCount; k++)
                    {
                        if (!TargetFilePath.Contains(k))
                        {
                            TargetFilePath[k] = TargetFilePath[last];
                        }

                    }
                    ViewState["filepaths"] = TargetFilePath;
                    int counter = 0;
                    int m;
                    for (m = 0; m < InitialFileInputsCount; m++)
                    {
                        UploadComponent.UploadedFile file;
                        try
                        {
                            string theFileID = null;
                            UploadComponent.UploadedFileCollection theFileColl = theUpload.Files;
                            // counter carries over between outer passes, so each pass takes the
                            // next HtmlInputFile among the children. Because the inputs are added
                            // in index order, pass m finds input m. Its Name is the key under
                            // which the component lists the posted file.
                            while (counter < this.Controls.Count)
                            {
                                Type aType = this.Controls[counter].GetType();
                                if (aType.FullName.Equals("System.Web.UI.HtmlControls.HtmlInputFile"))
                                {
                                    theFileID = (Controls[counter] as HtmlInputFile).Name;
                                    counter++;
                                    break;
                                }
                                counter++;
                            }
                            // A null id, a missing entry or any exception leaves this index with
                            // no file. Such an index also gets no RecentlyUploadedFlags entry.
                            file = theFileColl.Get(theFileID);
                        }
                        catch (Exception)
                        {
                            file = null;

                        }

                        if (file != null)
                        {
                            if (file.Exists)
                            {

                                if (file != null)
                                {
                                    // The page's script checks the type as well, but a post need not come through it
                                    if (file.ContentLength > 0 && !IsAllowedExtension(AllowedExtensions[m], file.WinSafeFileName))
                                    {
                                        // A refused type puts the message where the file name
                                        // would go, so GetUploadedFileName shows it in that cell.
                                        // Without a custom message it reads, for example, "File1:
                                        // only files of type .pdf can be uploaded." Clearing
                                        // blnFileinfo stops UploadEvent.
                                        blnFileinfo = false;
                                        UploadedFilename[m] = ErrorMessageAllowedExtensions[m] != null ? ErrorMessageAllowedExtensions[m].ToString() : FileName[m] + ": only files of type " + AllowedExtensions[m] + " can be uploaded.";
                                    }
                                    else if (file.ContentLength > 0)
                                    {
                                        // When TempFile is empty or the file is MacBinary, the
                                        // content is written with SaveAs. Otherwise the
                                        // component's temporary file is detached and moved into
                                        // place with File.Move.
                                        if (file.TempFile == "" || file.MacBinary)
                                        {
                                            // if attachment directory is enter without \ after that we can check otherwise give exception..so add one more \..//
                                            int length = TargetFilePath[m].ToString().LastIndexOf("\\");
                                            // The path and the file name are joined by plain
                                            // concatenation, so the directory must end in a
                                            // backslash. For example, "D:\Uploads" has its last
                                            // backslash at 2, which is below 9, so it becomes
                                            // "D:\Uploads\"; a path already ending in one is left
                                            // as is.
                                            if (length < (TargetFilePath[m].ToString().Length) - 1)
                                            {
                                                TargetFilePath[m] = TargetFilePath[m].ToString() + "\\";
                                            }
                                            string s = (string)TargetFilePath[m] + file.WinSafeFileName;
                                            // A name that already exists gets a (n) suffix from
                                            // GetUniqueFilename, so report.pdf becomes
                                            // report(1).pdf. SavedFilename records the path
                                            // actually written.
                                            if (File.Exists(s))
                                            {
                                                string strFilename = GetUniqueFilename(TargetFilePath[m].ToString(), file.WinSafeFileName);
                                                s = (string)TargetFilePath[m] + strFilename;
                                                SavedFilename[m] = s;
                                                file.SaveAs((string)TargetFilePath[m] + strFilename);
                                            }
                                            else
                                            {
                                                SavedFilename[m] = s;
                                                file.SaveAs((string)TargetFilePath[m] + file.WinSafeFileName);
                                            }
                                        }
                                        else
                                        {
                                            // if attachment directory is enter without \ after that we can check otherwise give exception..so add one more \..//
                                            int length = TargetFilePath[m].ToString().LastIndexOf("\\");
                                            if (length < (TargetFilePath[m].ToString().Length) - 1)
                                            {
                                                TargetFilePath[m] = TargetFilePath[m].ToString() + "\\";
                                            }
                                            // Detach hands back the temporary file's path.
                                            // File.Move needs a free destination, which the
                                            // unique-name step above provides.
                                            string s = (string)TargetFilePath[m] + file.WinSafeFileName;
                                            if (File.Exists(s))
                                            {
                                                string strFilename = GetUniqueFilename(TargetFilePath[m].ToString(), file.WinSafeFileName);
                                                s = (string)TargetFilePath[m] + strFilename;
                                                SavedFilename[m] = s;
                                            }
                                            else
                                            {
                                                SavedFilename[m] = s;
                                            }
                                            File.Move(file.Detach(), s);
                                            // Windows ACLs only (Mono has none to inherit and throws PlatformNotSupportedException)
                                            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                                            {
                                                FileInfo fileinfo = new FileInfo(s);
                                                // Clearing protection on the moved file lets it take
                                                // the rules inherited from its new folder. The
                                                // second argument is ignored when the first is
                                                // false.
                                                FileSecurity filesecurity = fileinfo.GetAccessControl();
                                                filesecurity.SetAccessRuleProtection(false, false);
                                                fileinfo.SetAccessControl(filesecurity);
                                            }
                                        }
                                        // The posted name is shown even when the file was stored
                                        // under a suffixed name; the real path is in
                                        // SavedFilename.
                                        UploadedFilename[m] = file.WinSafeFileName;
                                    }
                                    else if (file.ContentLength == 0)
                                    {
                                        // An empty posted file is not saved. It gets a localized
                                        // message in its name slot and stops UploadEvent.
                                        blnFileinfo = false;
                                        UploadedFileNames[m] = Localization.GetString("ALErrorResource", TenantName, "ERR_CC_UploadComponent_EmptyFileUploading");
                                    }
                                }
                                // "Yes" marks that a file came in for this input, whether it was
                                // saved or refused. "No" means the posted entry reported no file.
                                RecentlyUploadedFlags[m] = "Yes";
                            }
                            else
                            {
                                RecentlyUploadedFlags[m] = "No";
                            }
                        }
                    }
                    if (AllowDescription)
                    {
                        // Collects every HtmlTextArea child's posted value in child order, so
                        // entry i belongs to input i. The values must be read here, before the
                        // rebuild below replaces the controls.
                        TextArea = new List<string>();
                        int j1;
                        for (j1 = 0; j1 < Controls.Count; j1++)
                        {
                            Type aType = this.Controls[j1].GetType();
                            if (aType.FullName.Equals("System.Web.UI.HtmlControls.HtmlTextArea"))
                            {
                                TextArea.Add((Controls[j1] as HtmlTextArea).Value);
                            }
                        }
                    }
                }
                // Publishes the names and saved paths through ViewState before the rebuild, so
                // that GetUploadedFileName shows the new names or messages in the rebuilt rows.
                UploadedFileNames = UploadedFilename;
                SavedFileNames = SavedFilename;
                // Setting ChildControlsCreated to false clears the child controls, and
                // EnsureChildControls then runs CreateChildControls again against the updated
                // ViewState.
                ChildControlsCreated = false;
                EnsureChildControls();
                RecentlyUploaded = RecentlyUploadedFlags;
                EventHandler theEventHandler = (EventHandler)Events[UploadEventobject];
                if (blnFileinfo && theEventHandler != null)
                {
                    theEventHandler(this, e);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Builds and registers the client functions for this control. These are DoUpload or
        /// DoUpload_&lt;ID&gt;, which checks the files, may open the progress window and posts back
        /// with an UploadID in the URL, plus CheckAllowedExtensions_&lt;ID&gt; and
        /// ValidateUploadMandatory_&lt;ID&gt;. It reads the id list that CreateChildControls stored
        /// and finally saves the per-index tables back to ViewState.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            StringBuilder sbScript = null;
            sbScript = new StringBuilder();
            String strCurrentPath = HttpUtility.JavaScriptStringEncode(Page.Request.FilePath.ToString());
            String query_String = "";
            int i;
            // Rebuilds the current query string, minus any UploadID key in any case, so the post
            // URL keeps the page's parameters. The loop runs backwards, so ?a=1&b=2 becomes
            // "&b=2&a=1". Keys and values are URL-encoded.
            for (i = Page.Request.QueryString.Count - 1; i >= 0; i--)
            {
                if (!Page.Request.QueryString.GetKey(i).ToLower().Equals("uploadid"))
                {
                    query_String += "&" + HttpUtility.UrlEncode(Page.Request.QueryString.GetKey(i)) + "=";
                    query_String += HttpUtility.UrlEncode(Page.Request.QueryString.Get(i));
                    query_String = query_String.Replace("\\", "\\\\\\\\\\\\");
                }
            }
            string str = UploadButtonUniqueID;
            // Derives the control's client prefix from the button's UniqueID. For example,
            // "ctl00$Main$Up1$btn_Upload" gives "ctl00$Main$Up1" and then "ctl00_Main_Up1". An id
            // with no $ falls back to ClientID.
            str = str.LastIndexOf("$") >= 0 ? str.Substring(0, str.LastIndexOf("$")) : this.ClientID;
            str = str.Replace("$", "_");
            string strFormName = Page.Form.Name;
            string strScript = "";


            if (IsCommonJavascript)
            {

                // The shared function bakes in this control's ID and prefix.
                // RegisterClientScriptBlock ignores a second block with the same type and key, so
                // on a page with several controls the first one's version wins.
                strScript = "<script  type =\"text/javascript\"> function DoUpload(inUniqueID,ButtonId) { CheckSpecialCharacter('" + str + "','" + InitialFileInputsCount.ToString() + "'); if (!CheckAllowedExtensions_" + this.ID + "()) return;";
                if (!HideUploadButton)
                {
                    // The mandatory check wraps the rest of the body only when the button is
                    // visible, so a hidden-button control skips it; the matching brace is closed
                    // further down.
                    strScript = strScript + "if(ValidateUploadMandatory_" + this.ID + "()){";
                }
                if (IsProgressBar)
                {
                    // Opens the progress window named after the progress id and passes the tenant,
                    // the current UI culture (used for both Culture and UICulture) and the page
                    // theme.
                    strScript = strScript + "theFeats = 'height=175,width=400,location=no,menubar=no,resizable=no,scrollbars=yes,status=no,toolbar=no'; " + "window.open('" + ProgressBar + "?ProgressID='+ inUniqueID + '" + "&TenantName=" + TenantName + "&Culture=" + Thread.CurrentThread.CurrentUICulture.Name + "&UICulture=" + Thread.CurrentThread.CurrentUICulture.Name + "&ThemeName=" + this.Page.Theme + "', inUniqueID, theFeats);";
                }
                // Points the form at the current page with UploadID set to the progress id, then
                // posts back through ButtonId so that the button's Click event runs
                // btnUpload_Click.
                strScript = strScript + "document.forms[0].action ='" + strCurrentPath + "?UploadID='+ inUniqueID + '" + query_String + "';";
                strScript = strScript + "__doPostBack(ButtonId,'');";
                strScript = strScript + "}";
                if (!HideUploadButton)
                {
                    strScript = strScript + "}";
                }
                strScript = strScript + "</script>";
                if (!Page.ClientScript.IsClientScriptBlockRegistered("Upload"))
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(ALUpload), "Upload", strScript);
                }
            }
            else if (!IsCommonJavascript)
            {
                // The per-control function stops if CheckSpecialCharacter, the extension check or,
                // with a visible button, the mandatory check fails. It then opens the progress
                // window, rewrites the form action and posts back.
                strScript = "<script  type =\"text/javascript\"> function DoUpload_" + this.ID + "(inUniqueID,ButtonId) {" + "if (!CheckSpecialCharacter('" + this.ClientID + "','" + InitialFileInputsCount.ToString() + "')){return;} " + "if (!CheckAllowedExtensions_" + this.ID + "()){return;}";
                // Also builds a plain DoUpload without the checks, registered under the shared key
                // only when no other control has claimed that key.
                sbScript.Append("<script  type =\"text/javascript\"> function DoUpload(inUniqueID,ButtonId) {");
                if (!HideUploadButton)
                {
                    strScript = strScript + "if(ValidateUploadMandatory_" + this.ID + "()){";
                }
                if (IsProgressBar)
                {
                    strScript = strScript + "theFeats = 'height=175,width=400,location=no,menubar=no,resizable=no,scrollbars=yes,status=no,toolbar=no'; " + "window.open('" + ProgressBar + "?ProgressID='+ inUniqueID + '" + "&TenantName=" + TenantName + "&Culture=" + Thread.CurrentThread.CurrentUICulture.Name + "&UICulture=" + Thread.CurrentThread.CurrentUICulture.Name + "&ThemeName=" + this.Page.Theme + "', inUniqueID, theFeats);";
                    sbScript.Append("theFeats = 'height=175,width=400,location=no,menubar=no,resizable=no,scrollbars=yes,status=no,toolbar=no'; ");
                    sbScript.Append("window.open('");
                    sbScript.Append(ProgressBar + "?ProgressID='+ inUniqueID + '" + "&TenantName=" + TenantName + "&Culture=" + Thread.CurrentThread.CurrentUICulture.Name + "&UICulture=" + Thread.CurrentThread.CurrentUICulture.Name + "&ThemeName=" + this.Page.Theme + "', inUniqueID, theFeats);");

                }
                strScript = strScript + "document.forms[0].action ='" + strCurrentPath + "?UploadID='+ inUniqueID + '" + query_String + "';";
                sbScript.Append("document.forms[0].action ='" + strCurrentPath + "?UploadID='+ inUniqueID + '" + query_String + "';");
                strScript = strScript + "__doPostBack(ButtonId,'');";
                sbScript.Append("__doPostBack(ButtonId,'');");
                strScript = strScript + "}";
                sbScript.Append("}");
                if (!HideUploadButton)
                {
                    strScript = strScript + "}";
                }
                strScript = strScript + "</script>";
                sbScript.Append("</script>");
                if (!Page.ClientScript.IsClientScriptBlockRegistered("Upload" + this.ID))
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(ALUpload), "Upload" + this.ID, strScript);
                }
                if (!Page.ClientScript.IsClientScriptBlockRegistered("Upload"))
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(ALUpload), "Upload", sbScript.ToString());
                }

                if (!this.Page.ClientScript.IsClientScriptBlockRegistered("UploadComponent"))
                {
                    String url = Page.ClientScript.GetWebResourceUrl(this.GetType(), "Welbeza.CustomControls.UploadComponent.js");
                    Page.ClientScript.RegisterClientScriptInclude("UploadComponent", url);
                }
            }

            string[] separatingStrings = { "$AL$" };
            String[] MandatoryUploadString = separatingStrings;
            string Set = (string)this.ViewState["IdListForJavaScript"];
            string[] separatingStrings1 = { "$" };
            string[] separatingStrings2 = separatingStrings1;

            // The id list has the form "clientId$message$AL$" for each input. Splitting on $AL$
            // gives "clientId$message", and splitting on $ then gives s[0] as the id and s[1] as
            // the message. An empty message leaves only s[0].
            String[] Controlnames = Set.Split(MandatoryUploadString, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder strExtJavaScript = new StringBuilder(100);
            strExtJavaScript.AppendFormat("<script  type =\"text/javascript\"> ");
            strExtJavaScript.AppendFormat("function CheckAllowedExtensions_{0}()", this.ID);
            strExtJavaScript.Append("{");

            // $JAVASCRIPTTOREPLACE$ marks the spot where the next check goes. Each input replaces
            // it with an if that carries a new marker inside, and the final replacement puts
            // return true in the innermost slot.
            strExtJavaScript.Append("$JAVASCRIPTTOREPLACE$");

            strExtJavaScript.Append("}");

            StringBuilder strExtCondition = new StringBuilder();
            strExtCondition.AppendFormat("<script  type =\"text/javascript\"> ");
            strExtCondition.AppendFormat("function ValidateUploadMandatory_{0}()", this.ID);
            strExtCondition.Append("{");

            strExtCondition.Append("$JAVASCRIPTTOREPLACE$");

            strExtCondition.Append("}");



            StringBuilder strUploadMandatoryValidation = new StringBuilder();
            int mandatoryCount = 0;

            int j;
            // For two inputs a and b, the extension function becomes if(AllowedExtensions('a',…)){
            // if(AllowedExtensions('b',…)){ return true; } else return false; } else return
            // false;. In parallel, an OR chain of ValidateFileMandatory calls is built.
            for (j = 0; j < Controlnames.Length; j++)
            {
                String[] s = Controlnames[j].Split(separatingStrings2, StringSplitOptions.RemoveEmptyEntries);

                if (j < Controlnames.Length - 1)
                {
                    strUploadMandatoryValidation.AppendFormat("ValidateFileMandatory('" + s[0] + "') || ");
                }
                else
                {
                    strUploadMandatoryValidation.AppendFormat("ValidateFileMandatory('" + s[0] + "') ");
                }

                // Relies on CreateChildControls having set every index below the input count to a
                // bool. The list has one entry per input, so j stays within that range.
                bool Manvalue = (bool)Mandatory[j];
                if (ErrorMessageAllowedExtensions[j] != null)
                {
                    strExtJavaScript = strExtJavaScript.Replace("$JAVASCRIPTTOREPLACE$", "if(AllowedExtensions('" + s[0] + "','" + AllowedExtensions[j] + "','" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(ErrorMessageAllowedExtensions[j].ToString()) + "','" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(FileName[j].ToString()) + "')){ $JAVASCRIPTTOREPLACE$ } else return false;");
                }
                else
                {
                    strExtJavaScript = strExtJavaScript.Replace("$JAVASCRIPTTOREPLACE$", "if(AllowedExtensions('" + s[0] + "','" + AllowedExtensions[j] + "','','" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(FileName[j].ToString()) + "')){ $JAVASCRIPTTOREPLACE$ } else return false;");
                }
                // Each mandatory input adds a nested check whose alert shows its message from the
                // list. When the message part is missing, the alert falls back to the fixed
                // English sentence.
                if (Manvalue)
                {
                    if (s.Length > 1)
                    {
                        strExtCondition = strExtCondition.Replace("$JAVASCRIPTTOREPLACE$", "if(ValidateFileMandatory('" + s[0] + "')){ $JAVASCRIPTTOREPLACE$ }else{ alert(DecodeSpecialCharactersForJS('" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(s[1]) + "')); return false;}");

                    }
                    else
                    {
                        strExtCondition = strExtCondition.Replace("$JAVASCRIPTTOREPLACE$", "if(ValidateFileMandatory('" + s[0] + "')){ $JAVASCRIPTTOREPLACE$ }else{ alert('Please select a file to upload.'); return false;}");
                    }
                    mandatoryCount++;
                }
            }

            // With no mandatory input, at least one input must still hold a file: the OR chain
            // must pass. The alert key differs for one input and for several.
            if (mandatoryCount == 0)
            {
                if (InitialFileInputsCount > 1)
                {
                    strExtCondition = strExtCondition.Replace("$JAVASCRIPTTOREPLACE$", "if(" + strUploadMandatoryValidation.ToString() + "){ $JAVASCRIPTTOREPLACE$ }else{ ShowAlert('Alert_DAM_CheckinWgt_FileUpload'); return false;}");
                }

                else
                {
                    strExtCondition = strExtCondition.Replace("$JAVASCRIPTTOREPLACE$", "if(" + strUploadMandatoryValidation.ToString() + "){ $JAVASCRIPTTOREPLACE$ }else{ ShowAlert('Alert_SelectFileToUpload_Shared'); return false;}");
                }
            }

            // Closes the innermost marker of both functions with return true, so they return true
            // when every check passes.
            strExtCondition = strExtCondition.Replace("$JAVASCRIPTTOREPLACE$", "return true;");
            strExtCondition.Append("</script>");
            strExtJavaScript = strExtJavaScript.Replace("$JAVASCRIPTTOREPLACE$", "return true;");
            strExtJavaScript.Append("</script>");
            if (!Page.ClientScript.IsClientScriptBlockRegistered("MandatoryUploadScripts" + this.ID))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(ALUpload), "MandatoryUploadScripts" + this.ID, strExtCondition.ToString());
            }
            if (!Page.ClientScript.IsClientScriptBlockRegistered("AllowedExtensionsScripts" + this.ID))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(ALUpload), "AllowedExtensionsScripts" + this.ID, strExtJavaScript.ToString());
            }
            // Assigning the tables again marks each ViewState entry dirty. That saves changes made
            // inside the tables and any tables the page swapped in for the public fields.
            ViewState["FileName"] = FileName;
            ViewState["Mandatory"] = Mandatory;
            ViewState["AllowedExtensions"] = AllowedExtensions;
            ViewState["ErrorMessageAllowedExtensions"] = ErrorMessageAllowedExtensions;
            ViewState["ErrorMessage"] = ErrorMessage;
            base.OnPreRender(e);


        }

        #endregion
        #region CreateChildControls

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                // Wraps all the generated tables in a div element.
                return HtmlTextWriterTag.Div;
            }
        }
        #region CreateChildControls_Steps




        /// <summary>
        /// Builds the control's markup as a run of literal and input children. It first loads the
        /// FileLabel texts from InputXML and restores the per-index tables, the saved names and the
        /// progress id from ViewState, falling back to the fields. It then adds one row per input
        /// (label, file input, optional button, description and name cells) and the footer with the
        /// bottom button, and stores the id-and-message list that OnPreRender turns into script.
        /// </summary>
        protected override void CreateChildControls()
        {
            int progressbarid;


            StringBuilder strValidateEvent = new StringBuilder("");
            Hashtable fileLabel = new Hashtable();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs in InputXML are not fetched while it is
            // loaded.
            xmlDoc.XmlResolver = null;
            StringDictionary dictAlertErrorContext = null;


            try
            {
                // reading xml in case of pathtype
                if (String.Compare(InputXMLType, "XMLPath", true) == 0)
                {
                    xmlDoc.Load(InputXML);
                }
                else
                {
                    xmlDoc.LoadXml(InputXML);
                }
            }
            catch (Exception)
            {
                xmlDoc = null;
            }

            if (xmlDoc != null)
            {
                XmlNode xnSolution = xmlDoc.DocumentElement;


                // Reads the FileLabel children of the root element. Their text comes from
                // Localization using the DisplayTextID resource key in the element's context.
                XmlNodeList FileLabels = xnSolution.SelectNodes("FileLabel");
                foreach (XmlNode FileLabel in FileLabels)
                {
                    int fLabelOrder = 0;

                    try
                    {
                        fLabelOrder = int.Parse(((XmlElement)FileLabel).GetAttribute("Order"));
                    }
                    catch (Exception)
                    {

                        fLabelOrder = -1;
                    }

                    // Order is 1-based: Order="2" labels index 1. A missing, non-numeric or zero
                    // Order is skipped, and a second label with the same Order makes Hashtable.Add
                    // throw.
                    if (fLabelOrder != -1 && fLabelOrder != 0)
                    {
                        fileLabel.Add(fLabelOrder - 1, Localization.GetString("ALResource", TenantName, "DisplayTextID", null, "FileLabel", ((XmlElement)FileLabel).CreateNavigator(), xnSolution.CreateNavigator()));

                    }

                }
            }

            // Links the private fields to the ViewState tables in both directions, so that edits
            // through either name reach the same Hashtable object.
            if (SavedFileNames == null)
            {
                SavedFilename = new Hashtable();
                SavedFileNames = SavedFilename;
            }
            else
            {
                SavedFilename = SavedFileNames;
            }

            if (ViewState["filepaths"] == null)
                ViewState["filepaths"] = TargetFilePath;
            else
                TargetFilePath = (Hashtable)ViewState["filepaths"];


            if (UploadedFileNames == null)
            {
                UploadedFileNames = UploadedFilename;
            }
            else
            {
                UploadedFilename = UploadedFileNames;
            }








            // On a build with saved labels, each index takes the XML label first, then any
            // existing label, and finally "File" plus its 1-based number (File1, File2, …).
            if (ViewState["FileName"] != null)
            {
                FileName = (Hashtable)ViewState["FileName"];

                int i;
                for (i = 0; i < InitialFileInputsCount; i++)
                {
                    if (fileLabel.Contains(i))
                    {
                        FileName[i] = fileLabel[i];
                    }
                    else if (!FileName.Contains(i))
                    {
                        FileName[i] = "File" + (i + 1);
                    }

                }
            }
            else
            {

                if (FileName == null)
                {
                    FileName = new Hashtable();
                }

                // On the first build, labels are filled only when the page set fewer than the
                // input count. A table the page already filled completely is kept as is, and XML
                // labels do not override it.
                if (FileName.Count < InitialFileInputsCount)
                {

                    int i;
                    for (i = 0; i < InitialFileInputsCount; i++)
                    {
                        if (fileLabel.Contains(i))
                        {
                            FileName[i] = fileLabel[i];
                        }
                        else if (!FileName.Contains(i))
                        {
                            FileName[i] = "File" + (i + 1);
                        }
                    }

                    ViewState["FileName"] = FileName;
                }
            }




            //  Setting Hashtable Mandatory,AllowedExtensions,ErrorMessageAllowedExtensions,error  from the ViewState,
            //  if it exists

            if (ViewState["Mandatory"] != null)
            {
                Mandatory = (Hashtable)ViewState["Mandatory"];
            }
            else
            {
                if (Mandatory == null)
                {
                    Mandatory = new Hashtable();
                }
                ViewState["Mandatory"] = Mandatory;
            }

            if (ViewState["AllowedExtensions"] != null)
            {
                AllowedExtensions = (Hashtable)ViewState["AllowedExtensions"];
            }
            else
            {
                if (AllowedExtensions == null)
                {
                    AllowedExtensions = new Hashtable();
                }
                ViewState["AllowedExtensions"] = AllowedExtensions;
            }

            if (ViewState["ErrorMessageAllowedExtensions"] != null)
            {
                ErrorMessageAllowedExtensions = (Hashtable)ViewState["ErrorMessageAllowedExtensions"];
            }
            else
            {
                if (ErrorMessageAllowedExtensions == null)
                {
                    ErrorMessageAllowedExtensions = new Hashtable();
                }
                ViewState["ErrorMessageAllowedExtensions"] = ErrorMessageAllowedExtensions;
            }



            if (ViewState["ErrorMessage"] != null)
            {
                ErrorMessage = (Hashtable)ViewState["ErrorMessage"];
            }
            else
            {
                if (ErrorMessage == null)
                {
                    ErrorMessage = new Hashtable();
                }
                ViewState["ErrorMessage"] = ErrorMessage;
            }

            // Reuses the stored progress id when present and otherwise asks
            // UploadComponent.Progress for a new one, so the buttons and scripts of one render all
            // share a single id.
            object o = ViewState["theID"];
            if (o != null)
            {
                progressbarid = int.Parse(ViewState["theID"].ToString());
            }
            else
            {
                progressbarid = UploadComponent.Progress.UniqueID();
                ViewState["theID"] = progressbarid; // progressbar           
            }


            if (ShowHeading == true)
            {
                // The heading version opens one more table level, with the encoded Heading in a
                // title bar. Both versions leave the same inner table open for the rows.
                m_lcHeading.Text = "<table style=\"width: 100%; border: 0;\" cellspacing=\"0\">" +
                "<tr>" +
                "<td style=\"height: 25px;\" align=\"left\" valign=\"middle\" class=\"SectionHeaderLevel1Bar\">" +
                "<table style=\"width: 100%; border: 0;\" cellspacing=\"0\" cellpadding=\"0\">" +
                "<tr>" +
                "<td style=\"width: 20px;\">&nbsp;</td>" +
                "<td class=\"SectionHeaderLevel1TitleText\">" + HttpUtility.HtmlEncode(Heading) + "</td></tr>" +
                "</table></td></tr>" +
                "<tr>" +
                "<td align=\"left\" valign=\"top\">" +
                "<table style=\"width: 100%;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            }
            else
            {

                m_lcHeading.Text = "<table style=\"width: 100%; border: 0;\" cellspacing=\"0\">" +
                "<tr>" +
                "<td align=\"left\" valign=\"top\">" +
                "<table style=\"width: 100%;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            }
            this.Controls.Add(m_lcHeading);



            int i1;
            // Makes every index below the input count hold a real bool, because the label cell and
            // OnPreRender both cast Mandatory entries straight to bool.
            for (i1 = 0; i1 < InitialFileInputsCount; i1++)
            {
                if (Mandatory.Contains(i1))
                {
                    if (!(Mandatory[i1] is bool))
                    {
                        Mandatory[i1] = false;
                    }
                }
                else
                {
                    Mandatory[i1] = false;
                }

            }

            int i2;
            for (i2 = 0; i2 < InitialFileInputsCount; i2++)
            {

                HtmlInputFile objHIF = new HtmlInputFile();
                // Ids follow the index (FileID_0, FileID_1, …), which keeps posted values and
                // ViewState lined up with the same index on every rebuild.
                objHIF.ID = "FileID_" + i2.ToString();

                objHIF.Attributes.Add("class", "Browse");


                HtmlInputText objHit = new HtmlInputText();
                objHit.ID = "txt_" + i2.ToString();
                objHit.Attributes.Add("readonly", "readonly");

                m_lcItem = new LiteralControl();
                m_lcItem.Text = "<tr class=\"SectionBK\">";
                this.Controls.Add(m_lcItem);

                LiteralControl m_lcFileName = new LiteralControl();

                string strDefaultHeightDesc = null;
                if (AllowDescription)
                {
                    strDefaultHeightDesc = "50";
                }
                else
                {
                    strDefaultHeightDesc = "30";
                }

                // The label cell is left out only when there is exactly one label and it is empty.
                // For example, a single input labelled "" gets just the control cell, while two
                // inputs always get labels. Mandatory inputs get a leading asterisk.
                if (FileName[i2].ToString() != "" || FileName.Count != 1)
                {
                    m_lcFileName.Text = "<td style=\"width:" + LabelWidth + ";height:" + strDefaultHeightDesc + "\" align=\"" + LabelAlignment + "\" valign=\"top\">";


                    if ((bool)Mandatory[i2])
                    {
                        m_lcFileName.Text = m_lcFileName.Text + "<span class='Mandatory '>*</span>";
                    }

                    m_lcFileName.Text = m_lcFileName.Text + "<span class='" + cssLabelText + "'>" + HttpUtility.HtmlEncode(FileName[i2].ToString()) + "</span>&nbsp;</td>" +
                                                         "<td style=\"width:" + ControlWidth + "\"align=\"" + ControlAlignment + "\" valign=\"top\" >";
                }
                else
                {
                    m_lcFileName.Text = "<td style=\"width:" + ControlWidth + "\"align=\"" + ControlAlignment + "\" valign=\"top\" >";
                }
                this.Controls.Add(m_lcFileName);

                HtmlTextArea objHtxt = new HtmlTextArea();
                objHtxt.ID = "TextAreaID_" + i2.ToString();
                objHtxt.Cols = 50;
                objHtxt.Rows = 3;
                objHtxt.Attributes.Add("TextMode", "Multiline");
                objHtxt.Attributes.Add("class", "FormInputArea");

                this.Controls.Add(objHIF);
                // Each input's entry in the id list uses its ErrorMessage when set. Otherwise it
                // uses a localized alert that names its label through FILENAME, or the shared
                // alert when the label is empty.
                if (ErrorMessage != null && ErrorMessage.Count > 0 && ErrorMessage[i2] != null)
                {
                    strValidateEvent.AppendFormat("{0}${1}$AL$", objHIF.ClientID, ErrorMessage[i2]);
                }
                else if (FileName[i2] != null && FileName[i2].ToString() != "")
                {

                    if (dictAlertErrorContext == null)
                    {
                        dictAlertErrorContext = new StringDictionary();
                    }
                    else
                    {
                        dictAlertErrorContext.Clear();
                    }
                    dictAlertErrorContext.Add("FILENAME", FileName[i2].ToString());
                    strValidateEvent.AppendFormat("{0}${1}$AL$", objHIF.ClientID, Localization.GetString("ALJSResource", TenantName, "Alert_CC_UploadComponent_PleaseUploadFile", dictAlertErrorContext));
                }
                else
                {
                    strValidateEvent.AppendFormat("{0}${1}$AL$", objHIF.ClientID, Localization.GetString("ALJSResource", TenantName, "Alert_PleaseUploadFile_Shared"));
                }

                // With right-hand buttons, shown names and Uploadinfo all on, the name cell comes
                // before the button, followed by the description. In the other layout the name
                // cell comes last in the row.
                if (ButtonPlacement.Equals("right") && ShowUpLoadedFile && this.Uploadinfo == true)
                {
                    GetUploadedFileName(i2);
                    if ((ButtonPlacement.ToLower()).Equals("right"))
                    {
                        LiteralControl buttontd = new LiteralControl("<td style=\"width:" + ButtonWidth + "\" align=\"" + ButtonAlignment + "\" valign=\"top\">");
                        this.Controls.Add(buttontd);

                        m_btnUpload = new ALButton();
                        m_btnUpload.ID = "btn_Upload" + i2;
                        m_btnUpload.Text = UploadButtonText;
                        m_btnUpload.ButtonToolTip = UploadButtonToottip;
                        m_btnUpload.UIType = ALButton.ALButtonType.SecondaryButton;
                        m_btnUpload.ButtonCss = "SectionButtonText";
                        m_btnUpload.ButtonBackgroundCss = "SectionButton";
                        if (IsProgressBar)
                        {
                            ViewState["UpLoadID"] = progressbarid.ToString();
                            if (IsCommonJavascript)
                            {
                                m_btnUpload.OnClientClick = "javascript:DoUpload('" + progressbarid + "');";
                            }
                        }

                        this.Controls.Add(m_btnUpload);

                        if (!IsCommonJavascript)
                        {
                            m_btnUpload.Attributes.Add("href", "javascript:DoUpload_" + this.ID + "('"
                                                       + progressbarid + "','" + m_btnUpload.UniqueID + "');"
                                                       );

                        }
                        // Every row button runs the same handler, and btnUpload_Click processes
                        // all inputs, so any row's button uploads every selected file.
                        m_btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
                    }

                    m_lcItem = new LiteralControl();
                    m_lcItem.Text = "</td>";
                    this.Controls.Add(m_lcItem);

                    if (AllowDescription)
                    {
                        // add the label/textfield
                        this.Controls.Add(new LiteralControl("<td valign=\"middle\" class=\"FormInputArea\">"));
                        this.Controls.Add(objHtxt);
                        this.Controls.Add(new LiteralControl("</td>"));

                    }

                    m_lcItemEnd = new LiteralControl();
                    m_lcItemEnd.Text = "</tr>";
                    this.Controls.Add(m_lcItemEnd);


                }
                else
                {
                    // Closes the file-input cell first and then opens the button cell. With bottom
                    // placement no per-row button is made, and the row ends with the description
                    // and name cells.
                    if ((ButtonPlacement.ToLower()).Equals("right"))
                    {
                        LiteralControl buttontd = new LiteralControl("</td><td style=\"width:" + ButtonWidth + "\" align=\"" + ButtonAlignment + "\" valign=\"top\">");
                        this.Controls.Add(buttontd);

                        m_btnUpload = new ALButton();
                        m_btnUpload.ID = "btn_Upload" + i2;
                        m_btnUpload.Text = UploadButtonText;
                        m_btnUpload.ButtonToolTip = UploadButtonToottip;
                        m_btnUpload.UIType = ALButton.ALButtonType.SecondaryButton;
                        m_btnUpload.ButtonCss = "SectionButtonText";
                        m_btnUpload.ButtonBackgroundCss = ". SectionButton";
                        if (IsProgressBar)
                        {
                            ViewState["UpLoadID"] = progressbarid.ToString();
                            if (IsCommonJavascript)
                            {
                                m_btnUpload.OnClientClick = "javascript:DoUpload('" + progressbarid + "');";
                            }
                        }

                        this.Controls.Add(m_btnUpload);

                        if (!IsCommonJavascript)
                        {
                            m_btnUpload.Attributes.Add("href", "javascript:DoUpload_" + this.ID + "('"
                                                     + progressbarid + "','" + m_btnUpload.UniqueID + "');"
                                                     );
                        }

                        m_btnUpload.Click += new System.EventHandler(this.btnUpload_Click);

                        // Only a single right-hand button is recorded; with several rows the
                        // stored id is left unset here, and OnPreRender then uses ClientID.
                        if (InitialFileInputsCount == 1)
                        {
                            ViewState["UploadButtonUniqueID"] = m_btnUpload.UniqueID;
                        }
                    }

                    m_lcItem = new LiteralControl();
                    m_lcItem.Text = "</td>";
                    this.Controls.Add(m_lcItem);


                    if (AllowDescription)
                    {
                        // add the label/textfield
                        this.Controls.Add(new LiteralControl("<td valign=\"middle\" class=\"FormInputArea\">"));
                        this.Controls.Add(objHtxt);
                        this.Controls.Add(new LiteralControl("</td>"));

                    }
                    GetUploadedFileName(i2);

                    m_lcItemEnd = new LiteralControl();
                    m_lcItemEnd.Text = "</tr>";
                    this.Controls.Add(m_lcItemEnd);
                }
            }

            ViewState["IdListForJavaScript"] = strValidateEvent.ToString();

            m_lcFooter.Text = "</table> </td> </tr>";

            if ((ButtonPlacement.Equals("bottom")) && (!HideUploadButton))
            {
                if (ButtonAlignWithFileInputBox)
                {
                    m_lcFooter.Text = m_lcFooter.Text + "<tr><td class=\"SectionButtonBar\"><table style=\"width: 100%; border: 0;\" cellpadding=\"0\" cellspacing=\"0\"><tr><td style=\"width:" + LabelWidth + "\"></td><td align=\"" + ButtonAlignment + "\" valign=\"middle\"> <table style=\"border: 0;\" cellspacing=\"0\" cellpadding=\"0\"><tr><td><table style=\"border: 0;\" cellpadding=\"0\" cellspacing=\"0\"><tr><td align=\"center\">";
                }
                else
                {
                    m_lcFooter.Text = m_lcFooter.Text + "<tr><td class=\"SectionButtonBar\"><table style=\"width: 100%; border: 0;\" cellpadding=\"0\" cellspacing=\"0\"><tr><td align=\"" + ButtonAlignment + "\" valign=\"middle\"> <table style=\"border: 0;\" cellspacing=\"5\" cellpadding=\"0\"><tr><td><table style=\"border: 0;\" cellpadding=\"0\" cellspacing=\"0\"><tr><td align=\"center\">";
                }

            }
            else
            {
                m_lcFooter.Text = m_lcFooter.Text + "<tr><td align=\"center\">";
            }

            this.Controls.Add(m_lcFooter);

            // The bottom button reuses the instance made in OnInit, inside a div that is hidden
            // when HideUploadButton is set. Its UniqueID is recorded for OnPreRender.
            if ((ButtonPlacement.Equals("bottom")))
            {
                string displayStyle = "<div";
                if (HideUploadButton)
                {
                    displayStyle = displayStyle + " style=\"visibility:hidden;display:none\" >";
                }
                else
                {
                    displayStyle = displayStyle + ">";
                }
                this.Controls.Add(new LiteralControl(displayStyle));
                m_btnUpload.ID = "btn_Upload";
                m_btnUpload.UIType = ALButton.ALButtonType.SecondaryButton;
                m_btnUpload.Text = UploadButtonText;
                m_btnUpload.ButtonToolTip = UploadButtonToottip;
                m_btnUpload.ButtonCss = "SectionButtonText";
                m_btnUpload.ButtonBackgroundCss = "SectionButton";
                if (IsProgressBar)
                {
                    ViewState["UpLoadID"] = progressbarid.ToString();
                    if (IsCommonJavascript)
                    {
                        m_btnUpload.OnClientClick = "javascript:DoUpload('" + progressbarid + "');";
                    }
                }

                this.Controls.Add(m_btnUpload);

                if (!IsCommonJavascript)
                {
                    m_btnUpload.Attributes.Add("href", "javascript:DoUpload_" + this.ID + "('"
                                             + progressbarid + "','" + m_btnUpload.UniqueID + "');"
                                             );
                }

                m_btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
                displayStyle = "</div>";
                this.Controls.Add(new LiteralControl(displayStyle));
                ViewState["UploadButtonUniqueID"] = m_btnUpload.UniqueID;
            }

            if ((ButtonPlacement.Equals("bottom")) && (!HideUploadButton))
            {
                if (ButtonAlignWithFileInputBox)
                {
                    m_lcForm.Text = "</td></tr></table></td></tr></table></td><td style=\"width:" + WidthForFileName + "\" align=\"left\"></td></tr></table></td></tr>";
                }
                else
                {
                    m_lcForm.Text = "</td></tr></table></td></tr></table></td></tr></table></td></tr>";
                }
            }
            else
            {
                m_lcForm.Text = "</td></tr>";
            }

            m_lcForm.Text = m_lcForm.Text + "</table>";
            // A new progress id is stored after the buttons received progressbarid. The next build
            // and ProgressBarID therefore report the new value, while this render's buttons carry
            // the earlier one.
            ViewState["theID"] = UploadComponent.Progress.UniqueID();

            this.Controls.Add(m_lcForm);

            base.CreateChildControls();
        }

        /// <summary>
        /// Returns a name not yet present in path by adding (n) before the last dot, starting at 1.
        /// For example, with report.pdf and report(1).pdf present it returns report(2).pdf,
        /// archive.tar.gz gives archive.tar(1).gz and README gives README(1). path must end with
        /// its separator.
        /// </summary>
        public string GetUniqueFilename(string path, string fname)
        {
            bool loop = true;
            int cnt = 1;
            string file_nm;
            string file_ext;

            if (fname.Contains("."))
            {
                // get the extension
                file_nm = fname.Substring(0, fname.LastIndexOf('.'));
                file_ext = fname.Substring(fname.LastIndexOf('.'));
            }
            else
            {
                // no period was given, hope they didn't want one
                file_nm = fname;
                file_ext = "";
            }
            // method variables
            string new_fname = "";
            // loop until we have found a non existing filename
            while (loop)
            {
                // take the orig file name, append (x) to it and see if its there
                new_fname = file_nm + "(" + cnt + ")" + file_ext;
                // cnt is raised after every test, but new_fname still holds the free name when the
                // loop ends.
                if (!((File.Exists(path + new_fname))))
                {
                    // we found a name without a file, lets give it
                    loop = false;
                }
                cnt = cnt + 1;
            }
            return new_fname;
        }

        // Whether Name ends in one of Extensions (split at ',' or ';', each with or without its dot), as the
        // page's script AllowedExtensions checks it; no list allows every type.
        private static bool IsAllowedExtension(object Extensions, string Name)
        {
            // An empty, null or literal "null" list allows any name. For example, ".jpg; png"
            // checked against Photo.PNG gives ".jpg" and ".png", and the lower-cased name ends in
            // ".png", so it is allowed. Empty pieces such as the one after a trailing comma are
            // skipped.
            if (Extensions == null || Extensions.ToString() == "" || Extensions.ToString() == "null")
            {
                return true;
            }
            foreach (string strExtension in Extensions.ToString().ToLower().Split(',', ';'))
            {
                string strDotted = "." + strExtension.Trim().TrimStart('.');
                if (strDotted != "." && Name.ToLower().EndsWith(strDotted))
                {
                    return true;
                }
            }
            return false;
        }


        // this function takes the control index, retrieves the uploaded file name and displays it on
        // the screen
        private void GetUploadedFileName(int counter)
        {
            // Adds the uploaded-name cell for one index. An entry equal to the exact text "0 byte
            // files cannot be uploaded" gets a warning cell that is added even when
            // ShowUpLoadedFile is off. Other text, or an empty warning cell for a missing entry,
            // is added only when ShowUpLoadedFile is on.
            LiteralControl uploadFileName = new LiteralControl();
            // check if there is a file to upload

            if ((UploadedFileNames != null) && (UploadedFileNames[counter] != null))
            {

                if (UploadedFileNames.Count > 0 && (UploadedFileNames[counter].ToString().Equals("0 byte files cannot be uploaded")))
                {
                    uploadFileName.Text = "<td style=\"width:" + WidthForFileName + "\" align=\"left\" valign=\"middle\" class=\"TextWarning\">";
                    if (UploadedFileNames[counter] != null)
                    {
                        uploadFileName.Text = uploadFileName.Text + HttpUtility.HtmlEncode(UploadedFileNames[counter].ToString());
                    }
                    uploadFileName.Text = uploadFileName.Text + "</td>";
                    this.Controls.Add(uploadFileName);
                }
                else
                {
                    uploadFileName.Text = "<td style=\"width:" + WidthForFileName + "\" align=\"left\" valign=\"middle\">";
                    if (UploadedFileNames[counter] != null)
                    {
                        uploadFileName.Text = uploadFileName.Text + HttpUtility.HtmlEncode(UploadedFileNames[counter].ToString());
                    }
                    uploadFileName.Text = uploadFileName.Text + "</td>";
                    if (ShowUpLoadedFile)
                    {
                        this.Controls.Add(uploadFileName);
                    }
                }
            }
            else
            {
                uploadFileName.Text = "<td style=\"width:" + WidthForFileName + "\" align=\"left\" valign=\"middle\" class=\"TextWarning\">";
                uploadFileName.Text = uploadFileName.Text + "</td>";
                if (ShowUpLoadedFile)
                {
                    this.Controls.Add(uploadFileName);
                }
            }


        }

        #endregion

        #region ControlDefinition Or custom Properties

        /// <summary>
        /// The bottom button, created in OnInit. With right placement each row replaces it with a
        /// new button, so afterwards it refers to the last row's button.
        /// </summary>
        private ALButton m_btnUpload;
        private LiteralControl m_lcHeading;
        private LiteralControl m_lcItem;
        private LiteralControl m_lcItemEnd;
        private LiteralControl m_lcFooter;
        private LiteralControl m_lcForm;
        private LiteralControl m_lcFormEnd;
        private LiteralControl m_lcEnd;
        /// <summary>
        /// Supplies the posted files through its Files collection, looked up by each file input's
        /// Name.
        /// </summary>
        private UploadComponent.Upload theUpload;
        /// <summary>
        /// Yes/No per index from the last upload. btnUpload_Click replaces it and then stores it
        /// through the RecentlyUploaded setter.
        /// </summary>
        private Hashtable RecentlyUploadedFlags = new Hashtable();

        #endregion
    }
    #endregion
}
