/*
 * Turns report inputs into text that a stored procedure or report can use. It escapes search
 * strings for LIKE or equality matching, builds a localized footer saying who generated a report
 * and when, and merges a form's saved filters into a search XML document. The footer path runs
 * through GetReportFooter, which takes one clock reading and asks GetDayOfWeek, GetMonth and
 * GetTimeString for the parts. The merge path loads the form XML and renumbers the form's FILTER
 * ids past the highest id already in the search document. It then joins matching filters and
 * combination expressions through UpdateFilterCombination and ReplaceFilterId, and appends the
 * form's filters to the search document's FILTERLIST.
 */
namespace Welbeza
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using System.Collections.Specialized;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Summary description for ALReportHelper.
    /// </summary>
    public class ALReportHelper
    {
        /// <summary>
        /// Replaces special characters for Stored procedure execution call. 
        /// </summary>
        /// <remarks>
        /// Returns a string that can be directly used for SQL parameter performing relevant special characters replacement.
        /// The input string is trimmed for all blank spaces and then replaced with relevant encoding strings.
        /// For eg: Single Quote (') is replaced with two single quotes ('') for parsing on the database for matching "Like" records.
        /// </remarks>
        /// <param name="EnumString">Matching Search string against enumerated Like/EqualTo Types (Report_OperatorList)</param>
        /// <param name="InputString">Input String against which special character checking is performed</param>
        /// <returns>
        /// Returns a string that can be directly used for Stored Procedure parameter passing.
        /// </returns>
        /// <example>
        /// This sample shows how to call <see cref="ReplaceEscapeCharsforSP"/> within a windows form event handler.
        /// <code>
        /// Welbeza.ALReportHelper.ReplaceEscapeCharsforSP(Welbeza.Report_OperatorList.LIKE, txt_LineOfWorkDescription.Text)
        /// </code>
        /// </example>
        public static string ReplaceEscapeCharsforSP(Report_OperatorList EnumString, string InputString)
        {
            // Returns the input unchanged when it is null or empty. Otherwise it returns the
            // trimmed text with operator escaping applied first and then HTML-style encoding. For
            // example, LIKE on " a_b's " gives "a[_]b&#39;&#39;s".
            System.Text.StringBuilder sb_Str = null;
            string str_OutputString = null;
            try
            {
                // Only null or empty input skips the work. Whitespace-only input passes this test
                // and trims to "", so "   " returns "" and not the original text.
                if (!(String.IsNullOrEmpty(InputString)))
                {
                    sb_Str = new System.Text.StringBuilder();
                    sb_Str.Append(InputString.Trim());
                    // The enum value is matched by its name, so only members named LIKE and
                    // EQUALTO escape anything here. Any other operator gets just the trimming and
                    // the HTML-style encoding below.
                    switch (EnumString.ToString())
                    {
                        case ("LIKE"):
                            sb_Str.Replace("'", "''");
                            // The bracket escape runs before the "%" and "_" escapes, because
                            // those insert "[" themselves. In the other order, "%" would become
                            // "[%]" and then "[[]%]".
                            sb_Str.Replace("[", "[[]");
                            sb_Str.Replace("%", "[%]");
                            sb_Str.Replace("_", "[_]");
                            break;
                        case ("EQUALTO"):
                            sb_Str.Replace("'", "''");
                            break;
                        default:
                            break;
                    }
                    // This runs after the quote doubling, so each doubled quote becomes
                    // "&#39;&#39;". The stored procedure side must decode with the same rules
                    // before it matches.
                    ALSpecialCharHandling.EncodeSpecialCharacters(ref sb_Str);
                    str_OutputString = sb_Str.ToString();
                    return str_OutputString;
                }
                else
                {
                    return InputString;
                }
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }
        /// <summary>
        ///  Builds the localized report footer
        /// </summary>
        public static string GetReportFooter(string TenantName, string Language, string UserName)
        {
            StringBuilder sbFooter = null;
            // The clock is read once, so the weekday, month, day number, year and time all
            // describe the same instant even if the calls below run across midnight.
            DateTime datetimePrinted = DateTime.Now;
            try
            {
                sbFooter = new StringBuilder(60);
                // The result has this shape: generated-by label, colon, user name, on label,
                // weekday, comma, month name and day, comma, year, at label, then the time from
                // GetTimeString. The labels are looked up in ALResource with TenantName and
                // Language.
                sbFooter.AppendFormat("{0}: {1} {2} ", Localization.GetStringByPath("ALResource", TenantName, Language, "GeneratedBy_Shared"), UserName, Localization.GetStringByPath("ALResource", TenantName, Language, "On_Shared"));
                // DayOfWeek.ToString() yields the English enum name, such as "Tuesday", which is
                // the text GetDayOfWeek compares against. The weekday and month names themselves
                // are localized through the current culture, not through the Language argument.
                sbFooter.AppendFormat("{0}, {1} {2}, {3} {4} ", GetDayOfWeek(datetimePrinted.DayOfWeek.ToString(), TenantName, Language), GetMonth(datetimePrinted.Month, TenantName, Language), datetimePrinted.Day, datetimePrinted.Year, Localization.GetStringByPath("ALResource", TenantName, Language, "At_Shared"));
                sbFooter.Append(GetTimeString(datetimePrinted.Hour, datetimePrinted.Minute, TenantName, Language));
                return sbFooter.ToString();
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        ///  Called by GetReportFooter
        /// </summary>
        public static string GetDayOfWeek(string DayOfTheWeek, string TenantName, string Language)
        {
            try
            {

                // The culture comes from ALCommon.GetCurrentCulture, so the TenantName and
                // Language arguments do not change the result.
                System.Globalization.DateTimeFormatInfo objDateTimeFormat = System.Globalization.DateTimeFormatInfo.GetInstance(System.Globalization.CultureInfo.GetCultureInfo(ALCommon.GetCurrentCulture()));

                // Comparisons ignore case, so "tuesday" and "TUESDAY" both map to the culture's
                // name for Tuesday. A null argument compares unequal to every name and comes back
                // as null.
                if (string.Compare(DayOfTheWeek, "SUNDAY", true) == 0)
                {
                    return objDateTimeFormat.GetDayName(DayOfWeek.Sunday);
                }
                else if (string.Compare(DayOfTheWeek, "MONDAY", true) == 0)
                {
                    return objDateTimeFormat.GetDayName(DayOfWeek.Monday);
                }
                else if (string.Compare(DayOfTheWeek, "TUESDAY", true) == 0)
                {
                    return objDateTimeFormat.GetDayName(DayOfWeek.Tuesday);
                }
                else if (string.Compare(DayOfTheWeek, "WEDNESDAY", true) == 0)
                {
                    return objDateTimeFormat.GetDayName(DayOfWeek.Wednesday);
                }
                else if (string.Compare(DayOfTheWeek, "THURSDAY", true) == 0)
                {
                    return objDateTimeFormat.GetDayName(DayOfWeek.Thursday);
                }
                else if (string.Compare(DayOfTheWeek, "FRIDAY", true) == 0)
                {
                    return objDateTimeFormat.GetDayName(DayOfWeek.Friday);
                }
                else if (string.Compare(DayOfTheWeek, "SATURDAY", true) == 0)
                {
                    return objDateTimeFormat.GetDayName(DayOfWeek.Saturday);
                }

                // Text that names no English weekday is returned as given, without translation.
                return DayOfTheWeek;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        ///  Called by GetReportFooter
        /// </summary>
        public static string GetMonth(int iMonth, string TenantName, string Language)
        {
            System.Globalization.DateTimeFormatInfo objDateTimeFormat;
            try
            {
                // As in GetDayOfWeek, the culture comes from ALCommon.GetCurrentCulture, and the
                // tenant and language arguments are not consulted.
                objDateTimeFormat = System.Globalization.DateTimeFormatInfo.GetInstance(System.Globalization.CultureInfo.GetCultureInfo(ALCommon.GetCurrentCulture()));

                // Only 1 to 12 reach GetMonthName. Any other value, such as 0 or 13, returns null,
                // which the footer's AppendFormat writes as empty text.
                switch (iMonth)
                {
                    case 1:
                        return objDateTimeFormat.GetMonthName(1);
                    case 2:
                        return objDateTimeFormat.GetMonthName(2);
                    case 3:
                        return objDateTimeFormat.GetMonthName(3);
                    case 4:
                        return objDateTimeFormat.GetMonthName(4);
                    case 5:
                        return objDateTimeFormat.GetMonthName(5);
                    case 6:
                        return objDateTimeFormat.GetMonthName(6);
                    case 7:
                        return objDateTimeFormat.GetMonthName(7);
                    case 8:
                        return objDateTimeFormat.GetMonthName(8);
                    case 9:
                        return objDateTimeFormat.GetMonthName(9);
                    case 10:
                        return objDateTimeFormat.GetMonthName(10);
                    case 11:
                        return objDateTimeFormat.GetMonthName(11);
                    case 12:
                        return objDateTimeFormat.GetMonthName(12);
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        ///  Called by string GetReportFooter to get footer
        /// </summary>
        public static string GetTimeString(int iHour, int iMinute, string TenantName, string Language)
        {
            StringBuilder sb_Time = null;
            string str_MeridianAbbr = null;
            try
            {
                sb_Time = new StringBuilder(10);
                // Converts the 24-hour clock to 12-hour. Hour 0 becomes 12 AM, 1 to 11 stay AM, 12
                // stays 12 PM, and 13 to 23 drop by 12 as PM. For 13:45 the result is "01:45 "
                // followed by the localized PM text.
                if (iHour > 11)
                {
                    str_MeridianAbbr = Localization.GetStringByPath("ALResource", TenantName, Language, "Time_PM_Shared");
                    if (iHour > 12)
                    {
                        // Hour 12 skips this reduction, so noon shows as 12 rather than 0.
                        iHour = iHour % 12;
                    }
                }
                else
                {
                    str_MeridianAbbr = Localization.GetStringByPath("ALResource", TenantName, Language, "Time_AM_Shared");
                    // Midnight arrives as hour 0 and is shown as 12 with the AM text.
                    if (iHour == 0)
                    {
                        iHour = 12;
                    }
                }

                // Hours and minutes are padded to two digits, so (0, 7) gives "12:07" plus the AM
                // text.
                if (iHour < 10)
                {
                    sb_Time.AppendFormat("0{0}", iHour);
                }
                else
                {
                    sb_Time.Append(iHour);
                }

                if (iMinute < 10)
                {
                    sb_Time.AppendFormat(":0{0}", iMinute);
                }
                else
                {
                    sb_Time.AppendFormat(":{0}", iMinute);
                }
                sb_Time.AppendFormat(" {0}", str_MeridianAbbr);
                return sb_Time.ToString();
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        ///  Merges the personalized form filters into the search XML
        /// </summary>
        public static void MergePersonalizedFiltersIntoSearchXML(ref XmlDocument SearchDoc, string FormSearchXML, string str_FilterCombination, XPathNavigator xpNav_Form)
        {
            XmlDocument xmlDocForm = null;
            XmlNode xmlNode_TargetFormFilterList = null;
            bool bIsFilterList_Form = false;
            XmlNode xmlNode_FilterCombination_Main = null;
            XmlNode xmlNode_TargetMainFilterList = null;
            bool bIsFilterListExist_Main = true;
            int iMainFilterId = 0;
            XmlNode xmlNode_FilterId = null;
            int iFormFilterId = 0;
            XmlNode xmlNode_FilterCombination_Form = null;
            bool bIsFCExist_Form = true;

            // A null or empty form XML leaves SearchDoc unchanged. A non-empty string must be
            // well-formed, because LoadXml throws otherwise.
            if (string.IsNullOrEmpty(FormSearchXML))
            {
                return;
            }

            //Load into XMLDocument
            xmlDocForm = new XmlDocument();
            xmlDocForm.LoadXml(FormSearchXML);

            //Check if filter list exists in form search string
            xmlNode_TargetFormFilterList = xmlDocForm.SelectSingleNode("SEARCH/TARGETENTITY/FILTERLIST");

            // A FILTERLIST that exists but has no content counts as absent, and then nothing is
            // merged.
            if (xmlNode_TargetFormFilterList != null && !string.IsNullOrEmpty(xmlNode_TargetFormFilterList.InnerXml))
            {
                bIsFilterList_Form = true;
            }

            if (bIsFilterList_Form)
            {
                // A caller-supplied combination takes precedence. Otherwise the form's own
                // FILTERCOMBINATION is used and then removed, so it is copied into the main
                // list only when the main list has no combination of its own.
                if (string.IsNullOrEmpty(str_FilterCombination))
                {
                    xmlNode_FilterCombination_Form = xmlNode_TargetFormFilterList.SelectSingleNode("FILTERCOMBINATION");
                    if (xmlNode_FilterCombination_Form != null && !string.IsNullOrEmpty(xmlNode_FilterCombination_Form.InnerText))
                    {
                        str_FilterCombination = xmlNode_FilterCombination_Form.InnerText;
                        xmlNode_TargetFormFilterList.RemoveChild(xmlNode_FilterCombination_Form);
                    }
                    str_FilterCombination = str_FilterCombination ?? string.Empty;
                }
                //Check if filter list exists in Main entity search string. If not create a new node otherwise use it
                xmlNode_TargetMainFilterList = SearchDoc.SelectSingleNode("SEARCH/TARGETENTITY/FILTERLIST");
                // SearchDoc must contain SEARCH/TARGETENTITY, because a missing FILTERLIST is
                // appended under that node, and the append fails on a null node. When the list is
                // created here, the renumbering block is skipped and the form filters keep their
                // own ids.
                if (xmlNode_TargetMainFilterList == null)
                {
                    xmlNode_TargetMainFilterList = SearchDoc.CreateElement("FILTERLIST");
                    SearchDoc.SelectSingleNode("SEARCH/TARGETENTITY").AppendChild(xmlNode_TargetMainFilterList);
                    bIsFilterListExist_Main = false;
                }
                // Despite its name, bIsFCExist_Form records whether the main list already has a
                // FILTERCOMBINATION. It decides between merging the form combination into the main
                // one and restoring the form's own.
                xmlNode_FilterCombination_Main = SearchDoc.SelectSingleNode("SEARCH/TARGETENTITY/FILTERLIST/FILTERCOMBINATION");
                if (xmlNode_FilterCombination_Main == null)
                {
                    bIsFCExist_Form = false;
                }
                if (bIsFilterListExist_Main)
                {
                    // Get the maximum main filter Id
                    foreach (XmlNode forNode in xmlNode_TargetMainFilterList.SelectNodes("FILTER"))
                    {
                        xmlNode_FilterId = forNode.SelectSingleNode("FILTERID");
                        if (xmlNode_FilterId != null)
                        {
                            // Ids that do not parse count as 0, since TryParse sets its output to
                            // 0 on failure. With main ids 1 and 2, the first new form id is 3.
                            int.TryParse(xmlNode_FilterId.InnerText, out iFormFilterId);
                            if (iFormFilterId > iMainFilterId)
                            {
                                iMainFilterId = iFormFilterId;
                            }
                        }
                    }
                    iMainFilterId++;

                    // unique id to form id
                    foreach (XmlNode forNode in xmlNode_TargetFormFilterList.SelectNodes("FILTER"))
                    {
                        xmlNode_FilterId = forNode.SelectSingleNode("FILTERID");
                        if (xmlNode_FilterId != null)
                        {
                            str_FilterCombination = ReplaceFilterId(str_FilterCombination, xmlNode_FilterId.InnerText, xmlNode_FilterId.InnerText + "_ID");
                            xmlNode_FilterId.InnerText = xmlNode_FilterId.InnerText + "_ID";
                        }
                    }

                    // to new filter
                    foreach (XmlNode forNode in xmlNode_TargetFormFilterList.SelectNodes("FILTER/FILTERID"))
                    {
                        str_FilterCombination = ReplaceFilterId(str_FilterCombination, forNode.InnerText, iMainFilterId.ToString());
                        forNode.InnerText = iMainFilterId.ToString();
                        iMainFilterId++;
                    }

                    if (bIsFCExist_Form)
                    {
                        // Each main filter is compared with every form filter. A match widens the
                        // main combination with an OR and strips the duplicate form id from
                        // str_FilterCombination.
                        foreach (XmlNode forMNode in xmlNode_TargetMainFilterList.SelectNodes("FILTER"))
                        {
                            UpdateFilterCombination(forMNode, xmlNode_TargetFormFilterList, ref xmlNode_FilterCombination_Main, ref str_FilterCombination);
                        }

                        // Any FILTERCOMBINATION tags in the text are stripped, so only the bare
                        // expression gets nested.
                        str_FilterCombination = str_FilterCombination.Replace("<FILTERCOMBINATION>", "");
                        str_FilterCombination = str_FilterCombination.Replace("</FILTERCOMBINATION>", "");

                        // If UpdateFilterCombination removed every form id, the string is empty
                        // and the main combination stays as widened. Otherwise main "(1) AND (2)"
                        // and form "(4)" become "((1) AND (2)) AND ((4))".
                        if (!string.IsNullOrEmpty(str_FilterCombination))
                        {
                            xmlNode_FilterCombination_Main.InnerText = string.Concat("(", xmlNode_FilterCombination_Main.InnerText, ") AND (", str_FilterCombination, ")");
                        }
                    }
                }
                // A form combination removed above is restored, with its current ids, when the
                // main list has no combination to merge it into. A combination names every filter that
                // applies, so the main list's own filters are ANDed in.
                if (!bIsFCExist_Form && xmlNode_FilterCombination_Form != null && xmlNode_FilterCombination_Form.ParentNode == null)
                {
                    // With main ids 1 and 2 and form combination "(3) OR (4)", the loop gives "(1)
                    // AND ((3) OR (4))" and then "(2) AND ((1) AND ((3) OR (4)))". The ParentNode
                    // test holds only when the form node was detached above, which happens only
                    // when no caller combination was given.
                    foreach (XmlNode forNode in xmlNode_TargetMainFilterList.SelectNodes("FILTER/FILTERID"))
                    {
                        str_FilterCombination = string.Concat("(", forNode.InnerText, ") AND (", str_FilterCombination, ")");
                    }
                    xmlNode_FilterCombination_Form.InnerText = str_FilterCombination;
                    xmlNode_TargetFormFilterList.AppendChild(xmlNode_FilterCombination_Form);
                }
                // Now assign form filter list to main filter list in Search xml DOC
                xmlNode_TargetMainFilterList.InnerXml = xmlNode_TargetMainFilterList.InnerXml + xmlNode_TargetFormFilterList.InnerXml;

            }
        }
        /// <summary>
        /// FilterNode needs FILTERID and EXPRESSION, and each form FILTER needs EXPRESSION, because
        /// their InnerText is read without a null check. A matched form filter also needs FILTERID.
        /// </summary>
        private static bool UpdateFilterCombination(XmlNode FilterNode, XmlNode FormFilterListNode, ref XmlNode FilterCombinationNode, ref string str_FilterCombination)
        {
            string str_Expression = null;
            string str_RelationShip = null;
            bool bIsSimilarNodeExist = false;
            XmlNode xmlNode_FilterId = null;
            XmlNode xmlNode_TempFilter = null;
            bool bIsMatchFound = false;
            StringDictionary dictComplete = null; ;
            string str_FilterIdToReplace = null;
            string str_FilterId = null;

            // dictComplete maps the main filter's id to the text that currently stands for it in
            // the combination. A second matching form filter therefore wraps the already widened
            // text instead of searching for the bare id, which is gone by then.
            dictComplete = new StringDictionary();

            xmlNode_FilterId = FilterNode.SelectSingleNode("FILTERID");
            str_Expression = FilterNode.SelectSingleNode("EXPRESSION").InnerText;

            if (FilterNode.SelectSingleNode("RELATIONSHIPNAME") != null)
            {
                str_RelationShip = FilterNode.SelectSingleNode("RELATIONSHIPNAME").InnerText;
            }

            // Loop through each and every form filter to see if matching similar filter node is exist.
            foreach (XmlNode formNode in FormFilterListNode.SelectNodes("FILTER"))
            {
                bIsMatchFound = false;
                // Two filters match when their expressions are equal ignoring case and either
                // their relationship names are equal ignoring case, or the form filter has none
                // and the main filter's is missing or empty.
                if (string.Compare(formNode.SelectSingleNode("EXPRESSION").InnerText, str_Expression, true) == 0)
                {
                    xmlNode_TempFilter = formNode.SelectSingleNode("RELATIONSHIPNAME");
                    if (xmlNode_TempFilter != null)
                    {
                        if (string.Compare(xmlNode_TempFilter.InnerText, str_RelationShip, true) == 0)
                        {
                            bIsMatchFound = true;
                        }
                    }
                    else if (string.IsNullOrEmpty(str_RelationShip))
                    {
                        bIsMatchFound = true;
                    }

                }
                if (bIsMatchFound)
                {
                    if (dictComplete.ContainsKey(xmlNode_FilterId.InnerText))
                    {
                        str_FilterId = dictComplete[xmlNode_FilterId.InnerText];
                    }
                    else
                    {
                        str_FilterId = xmlNode_FilterId.InnerText;
                    }

                    // With main id 1 and matching form ids 5 and 6, "(1) AND (2)" becomes "( ((1)
                    // OR (5)) ) AND (2)" and then "( (( ((1) OR (5)) ) OR (6)) ) AND (2)". The
                    // padding spaces let the whole-token check in ReplaceFilterId succeed on the
                    // widened text.
                    str_FilterIdToReplace = string.Format(" (({0}) OR ({1})) ", str_FilterId, formNode.SelectSingleNode("FILTERID").InnerText);
                    // The id is replaced only where it stands as a whole token, so a short id
                    // such as "1" does not match inside "11" or inside ids inserted earlier.
                    FilterCombinationNode.InnerText = ReplaceFilterId(FilterCombinationNode.InnerText, str_FilterId, str_FilterIdToReplace);
                    if (dictComplete.ContainsKey(xmlNode_FilterId.InnerText))
                    {
                        dictComplete[xmlNode_FilterId.InnerText] = str_FilterIdToReplace;
                    }
                    else
                    {
                        dictComplete.Add(xmlNode_FilterId.InnerText, str_FilterIdToReplace);
                    }

                    // The form id is then removed from the form combination. Patterns with a
                    // connector on each side run first and keep one connector, so "(4) OR (5) AND
                    // (6)" with id 5 becomes "(4) AND (6)". Leading and trailing forms follow, and
                    // the bare "(5)" goes last. The parentheses keep "(5)" from matching inside
                    // "(15)".
                    str_FilterIdToReplace = string.Format(" AND ({0}) AND ", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, " AND ");

                    str_FilterIdToReplace = string.Format(" OR ({0}) OR ", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, " OR ");

                    str_FilterIdToReplace = string.Format(" AND ({0}) OR ", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, " OR ");

                    str_FilterIdToReplace = string.Format(" OR ({0}) AND ", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, " AND ");

                    str_FilterIdToReplace = string.Format("({0}) AND ", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, "");

                    str_FilterIdToReplace = string.Format("({0}) OR ", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, "");

                    str_FilterIdToReplace = string.Format(" OR ({0})", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, "");

                    str_FilterIdToReplace = string.Format(" AND ({0})", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, "");

                    str_FilterIdToReplace = string.Format("({0})", formNode.SelectSingleNode("FILTERID").InnerText);
                    str_FilterCombination = str_FilterCombination.Replace(str_FilterIdToReplace, "");

                }
            }
            return bIsSimilarNodeExist;
        }
        /// <summary>
        /// Replaces a filter id only where it is not part of a longer word token.
        /// </summary>
        private static string ReplaceFilterId(string str_Input, string str_FilterId, string str_Replacement)
        {
            // The lookarounds treat letters, digits and underscore as word characters, so for id
            // "1" the text "(1) OR (11) OR (1_ID)" changes only the first id. Regex.Escape makes
            // characters such as "(" in the id literal, and doubling "$" stops the replacement
            // from being read as a group substitution.
            return Regex.Replace(str_Input, "(?<!\\w)" + Regex.Escape(str_FilterId) + "(?!\\w)", str_Replacement.Replace("$", "$$"));
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public ALReportHelper()
        {
        }
    }
}
