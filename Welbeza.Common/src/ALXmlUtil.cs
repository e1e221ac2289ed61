using System;

namespace Welbeza
{
    /// <summary>
    /// This class will have all the helper functions regarding Welbeza XML file.
    /// </summary>
    public class ALXmlUtil
    {
        /// <summary>
        /// Return the given xpath syntax string with single coat append and prepended to the string.
        /// </summary>
        public static string GetXpathValueString(string str_InputString)
        {
            try
            {
                // Null or empty input becomes the empty XPath literal.
                if (string.IsNullOrEmpty(str_InputString))
                {
                    return "''";
                }

                // Quotes are split into concat parts because XPath 1.0 has no escape inside a
                // literal. For example, O'Neil becomes concat('O', "'", 'Neil', ''), and the
                // trailing '' keeps concat to at least two arguments.
                return "concat('" + str_InputString.Replace("'", "', \"'\", '") + "', '')";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
