/*
 * Groups digital asset IDs inside an XML collection by their expiry date, so that assets sharing a
 * day, month and year sit under one DIGITALASSET element, each ID optionally tagged with a revival
 * reason.
 */
#region System
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
#endregion
#region Other References
#endregion

#region BINHEXTRACTLib
using BINHEXTRACTLib;
#endregion
#region Media Server Settings
using MEDIAPROCESSORWRAPPERLib;
#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// The document passed in is changed in place, so repeated calls with the same date add
        /// their IDs to one shared group.
        /// </summary>
        private void updateAssetCollectionXMLForCommonExpiryDate(XPathNavigator xpNav_AssetExpiryDate, XPathNavigator xpNav_AssetReasonForRevival, string str_DigitalAssetIDs, ref XmlDocument AssetIDXMLforCommonData)
        {
            XmlNode xNode_da = null;
            XmlNode xNode_expdate = null;
            XmlNode xParent_da = null;
            XPathNavigator xpNav_day = null, xpNav_month = null, xpNav_year = null;
            string[] strarrtemp = null;
            string[] sep = { "," };
            int nCntr;

            // DAY, MONTH and YEAR must all be present under the expiry date, because their values
            // are read directly.
            xpNav_day = xpNav_AssetExpiryDate.SelectSingleNode("DAY");
            xpNav_month = xpNav_AssetExpiryDate.SelectSingleNode("MONTH");
            xpNav_year = xpNav_AssetExpiryDate.SelectSingleNode("YEAR");
            // A group matches only when all three parts equal the incoming values as text.
            xNode_expdate = AssetIDXMLforCommonData.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/EXPIRYDATE[DAY='" + xpNav_day.Value + "' and MONTH='" + xpNav_month.Value + "' and YEAR='" + xpNav_year.Value + "']");
            if (xNode_expdate == null)
            {
                // With no matching group, a new DIGITALASSET is appended holding a copy of the
                // incoming date.
                xParent_da = AssetIDXMLforCommonData.CreateNode(XmlNodeType.Element, "DIGITALASSET", "");
                AssetIDXMLforCommonData.DocumentElement.AppendChild(xParent_da);

                xNode_expdate = AssetIDXMLforCommonData.CreateNode(XmlNodeType.Element, "EXPIRYDATE", "");
                xNode_expdate.InnerXml = xpNav_AssetExpiryDate.InnerXml;
                xParent_da.AppendChild(xNode_expdate);
            }
            else xParent_da = xNode_expdate.ParentNode;

            // Empty entries are dropped, so "7,,9," yields IDs 7 and 9; repeated IDs are appended
            // again.
            strarrtemp = str_DigitalAssetIDs.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            for (nCntr = 0; nCntr < strarrtemp.Length; nCntr++)
            {
                xNode_da = AssetIDXMLforCommonData.CreateNode(XmlNodeType.Element, "DIGITALASSETID", "");
                xNode_da.InnerText = strarrtemp[nCntr].ToString();
                // The reason attribute is written only when a reason navigator was given.
                if (xpNav_AssetReasonForRevival != null)
                    ((System.Xml.XmlElement)(xNode_da)).SetAttribute("ReasonForAssetRevival", xpNav_AssetReasonForRevival.Value);
                xParent_da.AppendChild(xNode_da);
            }
        }
    }
}
