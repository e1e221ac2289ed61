namespace Welbeza
{
    using System;
    using System.Text;

    /// <summary>
    /// Handling of Special Characters
	/// Used for Character Encoding and decoding.
    /// </summary>
    public class ALSpecialCharHandling
    {
        /// <summary>
        /// Encode special character of str
        /// </summary>
        /// <param name="str_InputString"></param>
        public static void EncodeSpecialCharacters(ref string str_InputString)
        {
            // Trims the string and HTML-encodes it in place. A null input gives an empty string.
            try
            {
                str_InputString = TrimAndReplaceSpecialChars(str_InputString);
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        /// <summary>
        /// Called by EncodeSpecialCharacters(str) overloaded with one parameter
        /// </summary>
        public static string TrimAndReplaceSpecialChars(string str_InputString)
        {
            StringBuilder sb_InputString = null;
            string str_Output = null;

            try
            {
                sb_InputString = new StringBuilder();
                sb_InputString.Append(str_InputString);
                // This is the StringBuilder overload, which trims and then encodes.
                EncodeSpecialCharacters(ref sb_InputString);
                str_Output = sb_InputString.ToString();
                sb_InputString.Remove(0, sb_InputString.Length);
                sb_InputString = null;
                return str_Output;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        /// <summary>
        /// Rewrites the builder's content in place with the trimmed, encoded text. The builder
        /// itself must not be null.
        /// </summary>
        public static void EncodeSpecialCharacters(ref StringBuilder sb_InputString)
        {
            string str_InputString = null;
            try
            {
                str_InputString = sb_InputString.ToString();
                sb_InputString.Remove(0, sb_InputString.Length);
                sb_InputString.Append(str_InputString.Trim());
                ReplaceSpecialCharacters(ref sb_InputString);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// To convert any characters to encoded characters except trimming the original string
        /// in order to remain the consistency between the frontend and backend string
        /// </summary>
        public static string EncodeSpecialCharactersWOTrim(string str_InputString)
        {
            StringBuilder sb_InputString = null;
            string str_Output = null;
            try
            {
                sb_InputString = new StringBuilder();
                sb_InputString.Append(str_InputString);
                ReplaceSpecialCharacters(ref sb_InputString);
                str_Output = sb_InputString.ToString();
                sb_InputString.Remove(0, sb_InputString.Length);
                sb_InputString = null;
                return str_Output;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        /// <summary>
        /// Replace "&", "'", """, "<", and ">" with encoded characters 
        /// </summary>
        private static void ReplaceSpecialCharacters(ref StringBuilder sb_InputString)
        {
            // "&" must be encoded first. Otherwise the ampersands introduced by the later entities
            // would be encoded again, for example "<" would become "&amp;lt;".
            sb_InputString.Replace("&", "&amp;");		// Replace & with &amp;
            sb_InputString.Replace("\"", "&quot;");		// Replace " with &quot;
            sb_InputString.Replace("'", "&#39;");		// Replace ' with &#39;
            sb_InputString.Replace("<", "&lt;");		// Replace < with &lt;
            sb_InputString.Replace(">", "&gt;");		// Replace > with &gt;
        }

        /// <summary>
        /// Reverses ReplaceSpecialCharacters, but also trims, so spaces kept by
        /// EncodeSpecialCharactersWOTrim are lost on the way back.
        /// </summary>
        public static void DecodeSpecialCharacters(ref string str_InputString)
        {
            try
            {
                str_InputString = DecodeSpecialCharacters(str_InputString);
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        public static string DecodeSpecialCharacters(string str_InputString)
        {
            StringBuilder sb_InputString = null;
            string str_Output = null;

            try
            {

                sb_InputString = new StringBuilder();
                sb_InputString.Append(str_InputString);
                DecodeSpecialCharacters(ref sb_InputString);
                str_Output = sb_InputString.ToString();
                sb_InputString.Remove(0, sb_InputString.Length);
                sb_InputString = null;
                return str_Output;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        public static void DecodeSpecialCharacters(ref StringBuilder sb_InputString)
        {
            string str_InputString = null;
            try
            {
                str_InputString = sb_InputString.ToString();
                sb_InputString.Remove(0, sb_InputString.Length);
                sb_InputString.Append(str_InputString.Trim());
                sb_InputString.Replace("&quot;", "\"");	// Remove &quot; and replace it with "
                sb_InputString.Replace("&#39;", "'");	// Remove &#39; and replace it with '
                sb_InputString.Replace("&lt;", "<");	// Remove &lt; and replace it with <
                sb_InputString.Replace("&gt;", ">");	// Remove &gt; and replace it with >
                // "&amp;" is decoded last, so text such as "&amp;lt;" becomes "&lt;" and not "<".
                // This mirrors the encoding order.
                sb_InputString.Replace("&amp;", "&");	// Remove &amp; and replace it with &
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Throws on null input because Trim is called directly. Decoding must use
        /// DecodeSpecialCharactersForJS.
        /// </summary>
        public static string EncodeSpecialCharactersForJS(string str_InputString)
        {
            string str_Output = null;
            StringBuilder sb_InputString = null;
            try
            {
                sb_InputString = new StringBuilder();
                sb_InputString.Append(str_InputString.Trim());
                sb_InputString.Replace("\"", "$quot$");					//replace " with $quot$
                // The backslash is replaced after the quote. The marker text contains no
                // backslash, so the order of these two lines does not matter for the result.
                sb_InputString.Replace(@"\", "$backslash$");		//replace \ with $backslash$
                sb_InputString.Replace("'", "$#39$");					//replace ' with $#39$
                // "\r\n" must be handled before "\n", or the pair would become "\r" followed by
                // the "\n" marker. A lone "\r" is left unencoded.
                sb_InputString.Replace("\r\n", "$backslashRN$");	//replace \r\n with $backslashRN$
                sb_InputString.Replace("\n", "$backslashn$");		//replace \n with $backslashn$
                str_Output = sb_InputString.ToString();
                sb_InputString.Remove(0, sb_InputString.Length);
                sb_InputString = null;
                return str_Output;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        public static string DecodeSpecialCharactersForJS(string str_InputString)
        {
            StringBuilder sb_InputString = null;
            string str_Output = null;
            try
            {
                sb_InputString = new StringBuilder();
                sb_InputString.Append(str_InputString.Trim());
                sb_InputString.Replace("$quot$", "\"");					//replace $quot$ with "
                // "$backslash$" is replaced before "$backslashRN$" and "$backslashn$". Those
                // markers do not contain "$backslash$" as a whole, so they survive to their own
                // replacements.
                sb_InputString.Replace("$backslash$", @"\");		//replace $backslash$ with \
                sb_InputString.Replace("$#39$", "'");					//replace $#39$ with '
                sb_InputString.Replace("$backslashRN$", "\r\n");	//replace $backslashRN$ with \r\n
                sb_InputString.Replace("$backslashn$", "\n");		//replace $backslashn$ with \n
                str_Output = sb_InputString.ToString();
                sb_InputString = null;
                return str_Output;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        /// <summary>
        /// Every marker ends in ";". For example, "a&amp;b" becomes "a$amp$;b". Throws on null
        /// input.
        /// </summary>
        public static string EncodeSpecialCharactersToSpecificFormat(string str_InputString)
        {
            StringBuilder sb_InputString = null;
            try
            {
                sb_InputString = new StringBuilder();
                sb_InputString.Append(str_InputString.Trim());
                // "&" is encoded first, matching the HTML encoder. The "$" markers contain no "&",
                // so the order only matters for consistency with decoding.
                sb_InputString.Replace(@"&", "$amp$;");				// Replace & with $amp$
                sb_InputString.Replace("\"", "$quot$;");			// Replace " with $quot$
                sb_InputString.Replace("\'", "$#39$;");				// Replace ' with $#39$
                sb_InputString.Replace("<", "$lt$;");				// Replace < with $lt$
                sb_InputString.Replace(">", "$gt$;");				//	Replace > with $gt$

                return sb_InputString.ToString();
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        public static string DecodeSpecialCharactersToSpecificFormat(string str_InputString)
        {
            StringBuilder sb_InputString = null;
            try
            {
                sb_InputString = new StringBuilder();
                sb_InputString.Append(str_InputString.Trim());
                sb_InputString.Replace("$quot$;", "\"");			// Remove $quot$ and replace it with "
                sb_InputString.Replace("$#39$;", "\'");				// Remove $#39$ and replace it with '
                sb_InputString.Replace("$lt$;", "<");				// Remove $lt$ and replace it with <
                sb_InputString.Replace("$gt$;", ">");				// Remove $gt$ and replace it with >
                // "$amp$;" is decoded last, so input that already contained a literal "$amp$;lt$;"
                // does not turn into "<".
                sb_InputString.Replace("$amp$;", "&");				// Remove $amp$ and replace it with &
                return sb_InputString.ToString();
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }
    }
}
