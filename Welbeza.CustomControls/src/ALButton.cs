/*
 * Renders a ViewState-backed anchor inside a styled span and turns its postback into a Click
 * event. OnPreRender makes the page emit its postback script. Render wraps the base rendering,
 * which writes an a tag (TagKey), calls AddAttributesToRender for its attributes and
 * RenderContents for its text. On postback the page calls RaisePostBackEvent, which invokes the
 * handlers stored in Events under ClickEventobject. Every setting lives in ViewState, so it
 * survives postbacks and reads as empty, or as SecondaryButton, when unset.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A link button of the product's look: &lt;span class="UIType ButtonBackgroundCss"&gt;&lt;a class="ButtonCss"&gt;Text&lt;/a&gt;&lt;/span&gt;.
    /// Clicking it posts the page back to the button (an "href" attribute set by the owner replaces the plain
    /// postback link), which raises Click.
    /// </summary>
    public class ALButton : WebControl, IPostBackEventHandler
    {
        /// <summary>
        /// The member's name is written as the first CSS class of the outer span.
        /// </summary>
        public enum ALButtonType
        {
            SecondaryButton
        }

        /// <summary>
        /// Key for this control's Click handlers in the shared Events list.
        /// </summary>
        private static readonly object ClickEventobject = new object();
        public event EventHandler Click
        {
            add
            {
                this.Events.AddHandler(ClickEventobject, value);
            }
            remove
            {
                this.Events.RemoveHandler(ClickEventobject, value);
            }
        }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string ButtonToolTip
        {
            get { return (string)ViewState["ButtonToolTip"] ?? string.Empty; }
            set { ViewState["ButtonToolTip"] = value; }
        }

        public ALButtonType UIType
        {
            // Unset means SecondaryButton.
            get { return ViewState["UIType"] == null ? ALButtonType.SecondaryButton : (ALButtonType)ViewState["UIType"]; }
            set { ViewState["UIType"] = value; }
        }

        public string ButtonCss
        {
            get { return (string)ViewState["ButtonCss"] ?? string.Empty; }
            set { ViewState["ButtonCss"] = value; }
        }

        public string ButtonBackgroundCss
        {
            get { return (string)ViewState["ButtonBackgroundCss"] ?? string.Empty; }
            set { ViewState["ButtonBackgroundCss"] = value; }
        }

        public string OnClientClick
        {
            get { return (string)ViewState["OnClientClick"] ?? string.Empty; }
            set { ViewState["OnClientClick"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.A; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The page then writes __doPostBack and its hidden fields, which the link's script calls.
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // For example, with ButtonBackgroundCss empty the span gets class "SecondaryButton",
            // with no trailing space.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, (UIType.ToString() + " " + ButtonBackgroundCss).Trim());
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            // Writes the a element through TagKey, AddAttributesToRender and RenderContents.
            base.Render(writer);
            writer.RenderEndTag();
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // An href set by the owner is written by base.AddAttributesToRender from Attributes,
            // so the postback link is left out to avoid a second href.
            if (Attributes["href"] == null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, string.Empty));
            }
            if (OnClientClick.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, OnClientClick);
            }
            if (ButtonCss.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, ButtonCss);
            }
            if (ButtonToolTip.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ButtonToolTip);
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Encoded, so markup in Text shows as literal text.
            writer.WriteEncodedText(Text);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            // The page calls this when a postback targets this control, and eventArgument is
            // ignored; with no handlers attached, nothing happens.
            EventHandler theEventHandler = (EventHandler)Events[ClickEventobject];
            if (theEventHandler != null)
            {
                theEventHandler(this, EventArgs.Empty);
            }
        }
    }
}
