using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The form control of the pages: the values of its fields by data field name, which the page fills from the
    /// posted form and FormFacade.GetFormDataXML reads.
    /// </summary>
    public class Form : WebControl
    {
        public NameValueCollection Values = new NameValueCollection();
    }

    /// <summary>
    /// A link that opens NavigateURL in a popup window of PopupWidth x PopupHeight pixels.
    /// </summary>
    public class ALPopupControl : WebControl
    {
        public string NavigateURL;
        public int PopupHeight;
        public int PopupWidth;

        /// <summary>
        /// The script that opens the popup.
        /// </summary>
        public string ShowPopupWindowJavascript
        {
            get
            {
                return string.Format("window.open('{0}','_blank','height={1},width={2},resizable=yes,scrollbars=yes');void(0);",
                    NavigateURL.Replace("\\", "\\\\").Replace("'", "\\'"), PopupHeight, PopupWidth);
            }
        }
    }
}

namespace Welbeza.CustomControls.HelperClasses
{
    /// <summary>
    /// 003's Localization number formatting, with the float format of the current culture (else the default
    /// language) taken from a tenant format XML given as text.
    /// </summary>
    public class Formats : Localization
    {
        public Formats(string FormatXML)
        {
            XmlDocument objFormatDoc = new XmlDocument();
            string strCulture = ALCommon.GetCurrentCulture();
            XmlElement objFloatField = null;

            objFormatDoc.XmlResolver = null;
            objFormatDoc.LoadXml(FormatXML);
            objFloatField = (XmlElement)(objFormatDoc.SelectSingleNode("Formats/LanguageList/Language[@CultureName='" + strCulture + "']/SpecifiedFormat/FloatField")
                ?? objFormatDoc.SelectSingleNode("Formats/LanguageList/Language[@IsDefault='Yes']/SpecifiedFormat/FloatField"));
            ColumnFloatDecimalDigits = objFloatField.GetAttribute("DecimalDigits");
            ColumnFloatGroupSeparator = new CultureInfo(strCulture).NumberFormat.NumberGroupSeparator;
        }
    }
}
