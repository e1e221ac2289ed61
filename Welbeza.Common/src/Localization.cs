/*
 * Looks up translated text for a tenant and holds the per-culture number, currency and date
 * formats used to display values. Text comes either from compiled resources through a cached
 * ResourceManager (GetString, GetStringEx) or by reading the tenant's .resx XML directly, falling
 * back through parent cultures (GetStringByPath). A language name is mapped to a culture name
 * through the tenant config XML. The tenant-taking constructors call initializeProperties, which
 * copies a cached instance or runs AssignProperties and caches the result. The loaded values then
 * drive server-side formatting, generated client JavaScript and the display/standard number
 * conversions. The static methods share state only through CacheManager, and only when the
 * CacheEnabled app setting is true.
 */
using System;
using System.IO;
using System.Configuration;
using System.Resources;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;

namespace Welbeza
{

    /// <summary>
    /// Every instance field is a string, so the whole set of formatting values serializes with the
    /// object and Copy gives an independent duplicate.
    /// </summary>
    [Serializable]
    public class Localization
    {
        /// <summary>
        /// The formatting values below are filled either by AssignProperties from the format XML
        /// and the culture, or by copying a cached instance in initializeProperties. Digit counts
        /// stay strings and are only parsed with Convert.ToInt32 when a Format method or the script
        /// generator runs.
        /// </summary>
        private string m_DateFieldFormat;  //to get date display format
        private string m_DateTimeFieldFormat; // to fetch date time field formatting info from language xml
        private string m_NumberDecimalDigits;
        private string m_NumberDecimalSeparator;
        private string m_NumberGroupSeparator;
        private string m_CurrencyDecimalDigits; 
        private string m_CurrencyDecimalSeparator;
        private string m_CurrencyGroupSeparator;
        /// <summary>
        /// Read from the CurrencyField ShowCurrency attribute and only written into
        /// FormattingTypesXML; none of the formatting methods in this class read it.
        /// </summary>
        private string m_ShowCurrency;
        /// <summary>
        /// Unlike the other digit counts, this one gets the default "2" in AssignProperties when
        /// the FloatField node or its DecimalDigits attribute is missing.
        /// </summary>
        private string m_FloatDecimalDigits;
        private string m_FloatDecimalSeparator;
        private string m_FloatGroupSeparator;
        private string m_LongDateFormat;
        private string m_LongDateTimeFormat;
        private string m_ShortDateFormat;
        private string m_ShortDateTimeformat;
        /// <summary>
        /// Holds the FormattingTypes XML built at the end of AssignProperties and is copied from a
        /// cached instance by initializeProperties.
        /// </summary>
        public string m_FormattingTypesXML;
        //The property of this variable will return CurrentCulture.
        public string str_CurrentCulture;
        //The property of this variable will return the ConfigPath based on the value given inside constructor.
        public string str_ConfigFilePath;
        /// <summary>
        /// Stays null when the parameterless constructor is used; the tenant-taking constructors
        /// set it before initializeProperties, which may then replace it with the cached instance's
        /// value.
        /// </summary>
        public string strTenantName = null;

        /// <summary>
        /// Performs no loading, so every formatting value and CurrentUICulture stay null until the
        /// caller sets them through the properties.
        /// </summary>
        public Localization()
        {
        }

        /// <summary>
        /// The tenant name is stored before initializeProperties runs because AssignProperties
        /// receives it and the cached branch reads it.
        /// </summary>
        public Localization(string TenantName)
        {
            // The format XML path is derived from the tenant name by ALCommon.GetFormatXMLPath;
            // that path is also part of the cache key in initializeProperties.
            str_ConfigFilePath = ALCommon.GetFormatXMLPath(TenantName);
            strTenantName = TenantName;
            initializeProperties();
        }

        /// <summary>
        /// A non-empty personalized path replaces the tenant's format XML path. Because the cache
        /// key is built from the path, a personalized file gets its own cached values.
        /// </summary>
        public Localization(string TenantName, string PersonalizedConfigPath)
        {
            // Null and empty are treated alike, so passing "" behaves exactly like the
            // single-argument constructor.
            if (!string.IsNullOrEmpty(PersonalizedConfigPath))
            {
                str_ConfigFilePath = PersonalizedConfigPath;
            }
            else
            {
                str_ConfigFilePath = ALCommon.GetFormatXMLPath(TenantName);
            }
            strTenantName = TenantName;
            initializeProperties();
        }

       // modified for DCR 15524
        public static string GetString(string ResourceBaseName, string TenantName, string NewAttributeName, string OldAttributeName, string OldNodeName, XPathNavigator XpNav)
        {
            // Resolves display text for an XML element in three tiers. First, if the element has a
            // non-empty NewAttributeName attribute, that attribute's value is used as a resource
            // id. Otherwise the literal value of OldAttributeName is returned. Otherwise the text
            // of the OldNodeName node is returned. Example: for <Field key="lblName"/> with
            // NewAttributeName "key", the resource "lblName" is looked up in the current UI
            // culture.
            string transalteString = null;
            ResourceManager rm = null;
            try
            {
                // The ResourceManager comes from GetResourceManagerObject, which may return a
                // cached instance keyed by tenant, base name and current UI culture.
                rm = GetResourceManagerObject(TenantName, ResourceBaseName);
                if (XpNav != null && rm != null)
                {
                    // XPathNavigator.GetAttribute returns an empty string for a missing attribute,
                    // so a missing and an empty new-style attribute both fall through to the older
                    // lookups.
                    if (!string.IsNullOrEmpty(NewAttributeName) && XpNav.GetAttribute(NewAttributeName, "") != string.Empty)
                    {
                        // Set on every call because the instance may be a shared cached one;
                        // either way the lookup of the id is case-insensitive.
                        rm.IgnoreCase = true;//case insensitive search of resource ids.
                        // ResourceManager.GetString(string) resolves against
                        // Thread.CurrentThread.CurrentUICulture, so SetCultureForPage must run
                        // earlier in the request for translated output.
                        transalteString = rm.GetString(XpNav.GetAttribute(NewAttributeName, ""));
                        if (string.IsNullOrEmpty(transalteString))
                        {
                            // A missing or empty resource yields a readable message instead of
                            // null. The message names the attribute, not the resource id it held.
                            transalteString = "The value for '" + NewAttributeName + "' does not exist.";
                        }
                        return transalteString;
                    }

                    else if (!string.IsNullOrEmpty(OldAttributeName))
                    {
                        // The old attribute's value is returned as stored, with no resource
                        // lookup, and may be an empty string.
                        return XpNav.GetAttribute(OldAttributeName, "");
                    }
                    else if (OldNodeName != null)
                    {
                        // The node is selected relative to XpNav. When nothing matches,
                        // SelectSingleNode returns null and the .Value access throws
                        // NullReferenceException, which the catch rethrows.
                        return XpNav.SelectSingleNode(OldNodeName).Value;
                    }
                    else
                    {
                        // Reached only when the new attribute is absent or empty, OldAttributeName
                        // is null or empty, and OldNodeName is null. Example: ("key", "", null)
                        // gives text with "key" followed by two backslashes inside the quotes.
                        return "The parameters \"" + NewAttributeName + "\\" + OldAttributeName + "\\" + OldNodeName + "\" does not exist.";
                    }
                }

                // A null XpNav or a null ResourceManager (for example a cached entry of another
                // type) ends here with a message, not an exception.
                return "XML cannot be null.";
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }//End of GetString(ResourceBaseName, TenantName, NewAttributeName, OldAttributeName, OldNodeName, XpNav)
        // modified for DCR 15524
        public static string GetString(string ResourceBaseName, string TenantName, string NewAttributeName, string OldAttributeName, string OldNodeName, XPathNavigator XpNav, XPathNavigator XpParentNav)
        {
            // Behaves like the previous overload except in the node tier. There OldNodeName is
            // selected under XpParentNav, and when no parent navigator is given the value of XpNav
            // itself is returned, whatever OldNodeName says. The missing-value message here uses
            // double quotes.
            string transalteString = null;
            ResourceManager rm = null;
            try
            {
                rm = GetResourceManagerObject(TenantName, ResourceBaseName);
                if (XpNav != null && rm != null)
                {
                    if (!string.IsNullOrEmpty(NewAttributeName) && XpNav.GetAttribute(NewAttributeName, "") != string.Empty)
                    {
                        rm.IgnoreCase = true;//case insensitive search of resource ids.
                        transalteString = rm.GetString(XpNav.GetAttribute(NewAttributeName, ""));
                        if (string.IsNullOrEmpty(transalteString))
                        {
                            transalteString = "The value for \"" + NewAttributeName + "\" does not exist.";
                        }
                        return transalteString;
                    }
                    else if (!string.IsNullOrEmpty(OldAttributeName))
                    {
                        return XpNav.GetAttribute(OldAttributeName, "");
                    }
                    else if (OldNodeName != null)
                    {
                        // Example: XpNav positioned on <Caption>Save</Caption> with XpParentNav
                        // null and any non-null OldNodeName returns "Save", the concatenated text
                        // of XpNav's node.
                        if (XpParentNav == null)
                            return XpNav.Value;
                        else
                            return XpParentNav.SelectSingleNode(OldNodeName).Value;
                    }
                    else
                    {
                        return "The parameters \"" + NewAttributeName + "\\" + OldAttributeName + "\\" + OldNodeName + "\" does not exist.";
                    }
                }

                return "XML cannot be null.";
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }//End of GetString(ResourceBaseName, TenantName, NewAttributeName, OldAttributeName, OldNodeName, XpNav, XpParentNav)

        /// <summary>
        /// Looks up ResourceID in the current UI culture and falls back to the caller's Text when
        /// the id is not found.
        /// </summary>
        public static string GetString(string ResourceBaseName, string TenantName, string ResourceID, string Text)
        {
            string transalteString = null;
            ResourceManager rm = null;
            try
            {
                rm = GetResourceManagerObject(TenantName, ResourceBaseName);
                if (rm != null)
                {
                    rm.IgnoreCase = true;//case insensitive search of resource ids.
                    transalteString = rm.GetString(ResourceID);
                    // Only null triggers the fallback, so a resource that exists with an empty
                    // value is returned as "". Example: id "btnSave" missing with Text "Save"
                    // returns "Save".
                    if (transalteString == null)
                    {
                        transalteString = Text;
                    }
                    return transalteString;
                }
                // A null ResourceManager returns this message; the Text fallback is not used in
                // that case.
                return "Error while initializing Resource Manager.";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }//End of GetString(ResourceBaseName, TenantName,ResourceID,Text)

        //To get resource string for the particular ID
        public static string GetString(string ResourceBaseName, string TenantName, string ResourceID)
        {
            // Same lookup as the overload above, but a missing id produces a message naming the id
            // instead of caller-supplied text.
            string transalteString = null;
            ResourceManager rm = null;
            try
            {
                rm = GetResourceManagerObject(TenantName, ResourceBaseName);
                if (rm != null)
                {
                    rm.IgnoreCase = true;//case insensitive search of resource ids.
                    transalteString = rm.GetString(ResourceID);
                    if (transalteString == null)
                    {
                        // Example: id "lblAge" missing gives The value for 'lblAge' does not
                        // exist.
                        transalteString = "The value for '" + ResourceID + "' does not exist.";
                    }
                    return transalteString;
                }
                return "Error while initializing Resource Manager.";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }//end

        /// <summary>
        /// Fetches the resource text through the three-argument GetString and then substitutes each
        /// $AL$key$AL$ placeholder with the matching value from sd_PlaceHolders.
        /// </summary>
        public static string GetString(string ResourceBaseName, string TenantName, string ResourceID, StringDictionary sd_PlaceHolders)
        {
            string transalteString = null;
            string strPatternToReplace = null;
            StringBuilder sb_PatternToReplace = null;

            try
            {
                // The inner call returns a message instead of null, so the empty check below only
                // catches a resource whose stored value is empty.
                transalteString = GetString(ResourceBaseName, TenantName, ResourceID);
                if (string.IsNullOrEmpty(transalteString))
                {
                    return "The value for '" + ResourceID + "' does not exist.";
                }
                else
                {
                    // The dollar signs are escaped because $ is an end anchor in a regular
                    // expression.
                    strPatternToReplace = "\\$AL\\$";
                    //See if it has any placeholders
                    if (transalteString.IndexOf("$AL$", StringComparison.CurrentCultureIgnoreCase) >= 0 && sd_PlaceHolders != null && sd_PlaceHolders.Count > 0)
                    {
                        // Substitution runs only when the text contains $AL$ (case-insensitively)
                        // and the dictionary holds at least one entry. Otherwise the text is
                        // returned unchanged.
                        sb_PatternToReplace = new StringBuilder(50);
                        foreach (DictionaryEntry de in sd_PlaceHolders)
                        {
                            // Entries with a null or empty key are skipped. Each other key is
                            // placed into the pattern as is, so any regex syntax in a key is
                            // interpreted as regex syntax.
                            if (!string.IsNullOrEmpty(de.Key as string))
                            {
                                //Convert into a regular search pattern
                                sb_PatternToReplace = sb_PatternToReplace.AppendFormat("{0}{1}{0}", strPatternToReplace, de.Key);
                                // StringDictionary stores keys in lower case, so IgnoreCase is
                                // what lets "$AL$UserName$AL$" match the key "username". Example:
                                // "Hello $AL$Name$AL$" with name=Ann becomes "Hello Ann", and
                                // every occurrence is replaced.
                                transalteString = Regex.Replace(transalteString, sb_PatternToReplace.ToString(), de.Value as string, RegexOptions.IgnoreCase);
                                // clear the builder now
                                sb_PatternToReplace.Remove(0, sb_PatternToReplace.Length);
                            }
                        }//End of foreach
                    }//End of IndexOf
                }//End of string.IsNullOrEmpty
            }
            catch (Exception e)
            {
                throw e;
            }
            // Returns the substituted text, or the plain resource or missing-id message when no
            // substitution applied.
            return transalteString;
        }

        /// <summary>
        /// Builds the URL of the AJAX request handler that serves JavaScript translations. Tenant
        /// and language are taken from the session, or parsed from the request URL including an
        /// encrypted Param value. The URL is passed through EncodeURLForResponseRedirects, and is
        /// cached per tenant and UI culture only when no extra parameters are supplied.
        /// </summary>
        public static string GenerateURLForJSTranslation(Dictionary<string, string> dict_AdditionalUrlParameters)
        {
            //Define a string variable to store the final URL.
            StringBuilder strTranslationURL = null;
            string strParameters = null; //Since this Dictionary may be null.
            string strTenantName = null;
            string strLanguage = null;
            string strURLString = null;
            string url = null;
            ALCommon objectCommon = null;
            string strTranslationCacheKey = null;
            string strEncodedTranslationUrl = null;
            bool boo_CacheEnabled = false;
            try
            {
                // The ALCommon instance supplies DecryptURL for the Param value and
                // EncodeURLForResponseRedirects for the result.
                objectCommon = new ALCommon();
                // HttpContext.Current is dereferenced directly, so this method must run inside a
                // web request. A request without session state has a null Session, and both values
                // then come from the URL.
                if (System.Web.HttpContext.Current.Session != null)
                {
                    if (System.Web.HttpContext.Current.Session["TenantName"] != null)
                        strTenantName = System.Web.HttpContext.Current.Session["TenantName"] as string;
                    if (System.Web.HttpContext.Current.Session["Language"] != null)
                        strLanguage = System.Web.HttpContext.Current.Session["Language"] as string;
                }
                //If tenant name and language is null, then attempt to get it from request parameters
                if (string.IsNullOrEmpty(strTenantName) || string.IsNullOrEmpty(strLanguage))
                {
                    // The URL fallback runs when either value is missing from the session.
                    int indexQ = 0;
                    string[] urlComponent2;
                    string[] arrayQueryNameValuePairs2;
                    string queryNameValuePair2;
                    string queryName2;
                    string queryVal2;
                    string queryString2 = null;
                    string queryValueParam2;
                    Dictionary<string, string> dictParam2 = new Dictionary<string, string>();
                    string queryvalue;

                    // The raw request URL is parsed by hand rather than through
                    // Request.QueryString; values are not URL-decoded here.
                    url = System.Web.HttpContext.Current.Request.Url.ToString();
                    indexQ = 0;
                    indexQ = url.IndexOf('?');
                    // Only text between the first and second '?' is taken as the query. Example:
                    // "a?x=1?y=2" yields "x=1".
                    if (indexQ > 0)
                    {
                        urlComponent2 = url.Split('?');
                        if (urlComponent2.Length > 1)
                            queryString2 = urlComponent2[1];

                    }
                    if (!string.IsNullOrEmpty(queryString2))
                    {
                        indexQ = 0;
                        urlComponent2 = null;
                        // Each '&'-separated piece is one name=value pair.
                        arrayQueryNameValuePairs2 = queryString2.Split('&');
                        if (arrayQueryNameValuePairs2.Length > 0)
                        {
                            for (int i = 0; i < arrayQueryNameValuePairs2.Length; i++)
                            {
                                queryNameValuePair2 = arrayQueryNameValuePairs2[i];
                                // Pieces without '=' are ignored. A name with nothing after '='
                                // gets an empty value, for example "Language=" gives "".
                                indexQ = queryNameValuePair2.IndexOf("=");
                                if (indexQ != -1)
                                {
                                    queryName2 = null;
                                    queryVal2 = "";
                                    queryName2 = queryNameValuePair2.Substring(0, indexQ);
                                    // Only the first '=' splits name from value, so "a=b=c" gives
                                    // name "a" and value "b=c".
                                    if (indexQ < queryNameValuePair2.Length - 1)
                                        queryVal2 = queryNameValuePair2.Substring(indexQ + 1);

                                    // The name test is case-insensitive. The encrypted value is
                                    // read from Request.Params, which URL-decodes '+' into a
                                    // space, so spaces are turned back into '+' before DecryptURL.
                                    if (queryName2.ToUpper() == "PARAM")
                                    {
                                        queryValueParam2 = objectCommon.DecryptURL(System.Web.HttpContext.Current.Request.Params["Param"].ToString().Replace(' ', '+'));
                                        if (queryValueParam2 != null)
                                        {
                                            indexQ = 0;
                                            arrayQueryNameValuePairs2 = null;
                                            // The decrypted text is parsed as its own
                                            // '&'-separated list and merged into the same
                                            // dictionary, so TenantName and Language can travel
                                            // inside Param.
                                            foreach (string nameValuePair in queryValueParam2.Split('&'))
                                            {
                                                queryNameValuePair2 = nameValuePair;
                                                indexQ = queryNameValuePair2.IndexOf("=");
                                                if (indexQ != -1)
                                                {
                                                    queryName2 = null;
                                                    queryVal2 = "";
                                                    queryName2 = queryNameValuePair2.Substring(0, indexQ);
                                                    if (indexQ < queryNameValuePair2.Length - 1)
                                                        queryVal2 = queryNameValuePair2.Substring(indexQ + 1);

                                                    // The first occurrence of a name wins, so an earlier
                                                    // plain parameter or an earlier Param entry takes
                                                    // precedence over later duplicates. The dictionary
                                                    // uses the default case-sensitive comparer.
                                                    if (!(dictParam2.TryGetValue(queryName2, out queryvalue)))
                                                    {
                                                        //the dictionary does not contain the param, so proceed adding the same.
                                                        dictParam2.Add(queryName2, queryVal2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!(dictParam2.TryGetValue(queryName2, out queryvalue)))
                                        {
                                            //the dictionary does not contain the param, so proceed adding the same.
                                            dictParam2.Add(queryName2, queryVal2);
                                        }

                                    }
                                }
                            }
                        }
                    }//End of QueryString is not null
                    // Both values are re-read from the URL whenever either was missing from the
                    // session, so a URL TenantName replaces a session one in that case. The lookup
                    // only matches the exact casing "TenantName".
                    if (dictParam2.TryGetValue("TenantName", out queryvalue))
                        strTenantName = queryvalue;
                    queryvalue = null;
                    if (dictParam2.TryGetValue("Language", out queryvalue))
                        strLanguage = queryvalue;
                    // Language defaults to "English" only in this URL fallback; the tenant name
                    // may still be null here.
                    if (string.IsNullOrEmpty(strLanguage))
                        strLanguage = "English";
                }
                strTranslationURL = new StringBuilder(50);
                // The tenant name is used both as the application path segment and as a query
                // value. Example: tenant "T1" and "French" give
                // "/T1/Common/ASPX/AJAXRequestHandler.aspx?TenantName=T1&Language=French".
                strTranslationURL.AppendFormat("/{0}/Common/ASPX/AJAXRequestHandler.aspx?TenantName={0}&Language={1}", strTenantName, strLanguage);
                if (dict_AdditionalUrlParameters == null)
                {
                    // Convert.ToBoolean turns a missing setting into false, which disables
                    // caching; text that is neither "true" nor "false" throws FormatException.
                    boo_CacheEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["CacheEnabled"]);
                    if (boo_CacheEnabled && !string.IsNullOrEmpty(strTenantName))
                    {
                        //If translation URL caching is enabled then get the translation URL from cache if the same exists.. 
                        strTranslationCacheKey = strTenantName + "_" + Thread.CurrentThread.CurrentUICulture.Name + "_URL";
                        // The key holds the tenant and the thread's UI culture but not the
                        // language value. The cached URL is therefore whichever one was first
                        // built for that tenant and culture.
                        if (CacheManager.IsCached(strTranslationCacheKey))
                        {
                            return CacheManager.GetCacheItem(strTranslationCacheKey) as string;
                        }
                        else
                        {
                            //Encode the URL for Response Redirects Before Caching
                            strEncodedTranslationUrl = objectCommon.EncodeURLForResponseRedirects(strTranslationURL.ToString());
                            //add to cache..
                            CacheManager.AddCacheItem(strTranslationCacheKey, strEncodedTranslationUrl);
                            // The encoded URL is what gets cached, so the cached and the freshly
                            // built results have the same form.
                            return strEncodedTranslationUrl;
                        }
                    }
                }
                // Extra parameters bypass the cache because they differ per call. Each pair with a
                // non-empty key is appended in dictionary order, and the whole URL is encoded once
                // at the end.
                if (dict_AdditionalUrlParameters != null)
                {
                    foreach (KeyValuePair<string, string> kvp in dict_AdditionalUrlParameters)
                    {
                        strURLString = kvp.Key;
                        if (!string.IsNullOrEmpty(strURLString))
                            strTranslationURL.AppendFormat("&{0}={1}", strURLString, kvp.Value);
                    }//End of foreach
                }
                //Encode the URL for Response Redirects Before Sending
                return objectCommon.EncodeURLForResponseRedirects(strTranslationURL.ToString());
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region Culture apis
        /*
        * <summary>
        *	 This method is used for translating the culture to actual culture.
        * </summary>
        * 
        * <param name="str_Language">
        *	 Culture to be translated.
        * </param>
        * 
        * <param name="str_TenantName">
        *	 TenantName.
        * </param>
        * 
        * <returns>
        *	 translated culture to actual culture.
        * </returns>
        * 
        */
        public static string GetCultureName(string str_Language, string str_TenantName)
        {
            // Returns null rather than throwing when the tenant name is empty, the tenant config
            // file is missing, the language is not listed, or it has no SPECIFICCULTURE child.
            XPathDocument xpathDoc_Language = null;
            XPathNavigator xpNav_Language = null;
            StringBuilder sb_XPath_Language = null;
            StringBuilder sb_TenantConfigXmlPath = null;

            try
            {
                // An empty language is treated as "English", so that entry is expected in the
                // tenant's LANGUAGELIST.
                if (string.IsNullOrEmpty(str_Language))
                {
                    str_Language = "English";
                }
                // Without a tenant there is no config file to read.
                if (string.IsNullOrEmpty(str_TenantName))
                {
                    return null;
                }
                sb_TenantConfigXmlPath = new StringBuilder(100);
                // The path comes from ALCommon.GetTenantXMLPath; a missing file gives null instead
                // of an XmlException or FileNotFoundException.
                sb_TenantConfigXmlPath.AppendFormat("{0}", ALCommon.GetTenantXMLPath(str_TenantName));
                if (!File.Exists(sb_TenantConfigXmlPath.ToString()))
                {
                    return null;
                }
                sb_XPath_Language = new StringBuilder(100);
                // XPath 1.0 has no upper-case function, so translate upper-cases the ASCII letters
                // of NAME and the input is upper-cased with ToUpper, making the match
                // case-insensitive for ASCII. Example: "french" matches <NAME>French</NAME>. The
                // literal is formed by ALXmlUtil.GetXpathValueString.
                sb_XPath_Language.AppendFormat("CONFIGURATION/LANGUAGELIST/LANGUAGE[translate(NAME/text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')={0}]",
                    ALXmlUtil.GetXpathValueString(str_Language.ToUpper()));
                // The tenant config is parsed on every call; no caching happens in this method.
                xpathDoc_Language = new XPathDocument(sb_TenantConfigXmlPath.ToString());
                xpNav_Language = xpathDoc_Language.CreateNavigator()
                    .SelectSingleNode(sb_XPath_Language.ToString());
                if (xpNav_Language == null)
                {
                    return null;
                }
                sb_XPath_Language.Remove(0, sb_XPath_Language.Length);
                sb_XPath_Language.AppendFormat("SPECIFICCULTURE");
                //Fetch the following xml nodes only if the node SpecificCulture 
                //from Tenants.config file exits for every SystemLanguages.
                if (xpNav_Language.MoveToChild(sb_XPath_Language.ToString(), ""))
                {
                    // MoveToChild moves the navigator onto SPECIFICCULTURE, so Value is that
                    // element's text, such as a name in the form "xx-YY".
                    return xpNav_Language.Value;
                }
                // A listed language without a SPECIFICCULTURE child yields null, which callers
                // treat as "no specific culture".
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }//End of GetCultureName(str_Language)

        /*
        * <summary>
        *	 This method is used for specifiying the language while displaying the page.
        * </summary>
        * 
        * <param name="str_Language">
        *	 Culture to be translated.
        * </param>
        * <param name="str_TenantName">
        *	 TenantName.
        * </param>
        * 
        */
        public static void SetCultureForPage(string str_Language, string str_TenantName)
        {
            // Only CurrentUICulture is changed, which steers ResourceManager lookups and the cache
            // keys built from it. The thread's CurrentCulture, which governs Convert parsing, is
            // left as it was.
            CultureInfo objCultureInfo = null;
            string str_Culture = null;
            try
            {
                str_Culture = GetCultureName(str_Language, str_TenantName);
                if (string.IsNullOrEmpty(str_Culture))
                {
                    // An unresolved language leaves the thread's UI culture unchanged instead of
                    // failing.
                    return;
                }
                // A culture name unknown to .NET makes the CultureInfo constructor throw, and that
                // exception reaches the caller.
                objCultureInfo = new CultureInfo(str_Culture);
                System.Threading.Thread.CurrentThread.CurrentUICulture = objCultureInfo;
            }
            catch (Exception e)
            {
                throw e;
            }

        }//End of SetCultureForPage(str_Language)
        #endregion
        #region Get string apis

        /// <summary>
        /// Reads the string from the tenant's .resx XML on disk instead of compiled resources,
        /// resolving the language to a culture first. Language must not be null because ToUpper is
        /// called on it.
        /// </summary>
        public static string GetStringByPath(string ResourceBaseName, string TenantName, string Language, string ResourceID)
        {
            string str_Result = null;
            string str_Culture = null;
            try
            {
                // "English" in any letter case skips the culture lookup, so Culture stays null and
                // only the neutral .resx is read.
                if (Language.ToUpper() != "ENGLISH")
                {
                    str_Culture = GetCultureName(Language, TenantName);
                }
                str_Result = GetStringByPath(ResourceBaseName, TenantName, Language, str_Culture, ResourceID);
                return str_Result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }//String GetStringByPath(string ResourceID)

        /// <summary>
        /// GetStringByPath with the $AL$key$AL$ placeholders replaced from sd_PlaceHolders, as GetString does.
        /// </summary>
        public static string GetStringByPath(string ResourceBaseName, string TenantName, string Language, string ResourceID, StringDictionary sd_PlaceHolders)
        {
            // Same placeholder substitution as the StringDictionary GetString overload, applied to
            // the disk-based lookup. The text is never null here because the fallback chain ends
            // in a message.
            string transalteString = GetStringByPath(ResourceBaseName, TenantName, Language, ResourceID);
            if (transalteString.IndexOf("$AL$", StringComparison.CurrentCultureIgnoreCase) >= 0 && sd_PlaceHolders != null)
            {
                foreach (DictionaryEntry de in sd_PlaceHolders)
                {
                    if (!string.IsNullOrEmpty(de.Key as string))
                    {
                        // Example: "Total: $AL$count$AL$" with count=5 becomes "Total: 5". Keys
                        // from StringDictionary are lower case, so IgnoreCase is needed to match
                        // mixed-case placeholders.
                        transalteString = Regex.Replace(transalteString, "\\$AL\\$" + de.Key + "\\$AL\\$", de.Value as string, RegexOptions.IgnoreCase);
                    }
                }
            }
            return transalteString;
        }

        /// <summary>
        /// Looks up ResourceID in one .resx file and, on a miss, retries with the parent culture
        /// and then the neutral file. The parsed XML document is cached per tenant, base name and
        /// culture when caching is on.
        /// </summary>
        public static string GetStringByPath(string ResourceBaseName, string TenantName, string Language, string Culture, string ResourceID)
        {
            //Assign memberVariableName.
            StringBuilder FilePath = null;
            string strValue = null;
            bool connected = false;
            string str_XmlFilePath = null;
            string str_CacheKey = null;
            XPathDocument xpathDoc = null;
            XPathNavigator xpNav = null;
            bool boo_CacheEnabled = false;
            // Example: base "Common", tenant "T1", culture "fr-FR" give file name "Common.fr-FR"
            // and cache key "T1_Common_fr-FR_XMLDoc". With no culture they give "Common" and
            // "T1_Common_XMLDoc".
            if (!string.IsNullOrEmpty(Culture))
            {
                str_XmlFilePath = ResourceBaseName + "." + Culture;
                str_CacheKey = TenantName + "_" + ResourceBaseName + "_" + Culture + "_XMLDoc";
            }
            else
            {
                str_XmlFilePath = ResourceBaseName;
                str_CacheKey = TenantName + "_" + ResourceBaseName + "_" + "XMLDoc";
            }

            // The installation directory and tenant are joined without a separator, so the
            // directory value must already end with one.
            FilePath = new StringBuilder();
            //Define the path.
            FilePath.AppendFormat("{0}{1}\\App_GlobalResources\\{2}.resx",
                ALCommon.GetInstallationDir(),
                TenantName,
                str_XmlFilePath);
            boo_CacheEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["CacheEnabled"]);
            // A cached entry of another type becomes null through the as cast and the file is
            // loaded again below.
            if (boo_CacheEnabled && CacheManager.IsCached(str_CacheKey))
            {
                xpathDoc = CacheManager.GetCacheItem(str_CacheKey) as XPathDocument;
            }
            // A missing file leaves the document null, which sends the lookup into the fallback
            // below instead of throwing.
            if (xpathDoc == null && File.Exists(FilePath.ToString()))
            {
                xpathDoc = new XPathDocument(FilePath.ToString());
                //Recache
                if (boo_CacheEnabled)
                {
                    // Only successful loads are cached, so a missing file is checked again on
                    // every call.
                    CacheManager.AddCacheItem(str_CacheKey, xpathDoc);
                }

            }
            if (xpathDoc != null)
            {
                // The name comparison upper-cases ASCII letters on both sides, so "lblname" finds
                // <data name="lblName">. The first matching data element's value child is used.
                xpNav = xpathDoc.CreateNavigator();
                //convert resource id to upper case and compare with upper case resource in XML
                //An exact string match would not work here
                xpNav = xpNav.SelectSingleNode("root/data[translate(@name,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')=" + ALXmlUtil.GetXpathValueString(ResourceID.ToUpper()) + "]/value");

                // Finding the node counts as success even when its value is empty, so no fallback
                // happens for an empty translation.
                if (xpNav != null)
                {
                    strValue = xpNav.Value;
                    connected = true;
                }

                xpNav = null;
                xpathDoc = null;
            }
            FilePath = null;
            // Fallback trace for a miss in "fr-FR": retry with "fr", then with "" which reads the
            // neutral file, and finally the not-found message. A name like "zh-Hans-CN" is cut at
            // the first dash to "zh", so the recursion is at most three levels deep.
            if (!connected)
            {
                if (string.IsNullOrEmpty(Culture))
                {
                    strValue = "The value for \"" + ResourceID + "\" does not exist.";
                }
                else
                {
                    //Remove the decimal and digits on its right to form an new culture
                    if (Culture.Contains("-"))
                    {
                        // Everything from the first '-' onwards is removed, and a culture without
                        // a dash drops straight to the neutral file.
                        Culture = Culture.Substring(0, Culture.IndexOf('-'));
                    }
                    else
                    {
                        Culture = "";
                    }
                    strValue = GetStringByPath(ResourceBaseName, TenantName, Language, Culture, ResourceID);

                }

            }
            return strValue;
        }//End of GetStringByPath(ResourceID)

        /// <summary>
        /// Returns a ResourceManager for "Resources." + base name in the App_GlobalResources
        /// assembly. When caching is on, one instance is kept per tenant, base name and current UI
        /// culture.
        /// </summary>
        private static ResourceManager GetResourceManagerObject(string TenantName, string ResourceBaseName)
        {
            ResourceManager ReturnObject = null;
            string strCacheKey = null;
            bool boo_CacheEnabled = false;
            try
            {
                boo_CacheEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["CacheEnabled"]);
                if (boo_CacheEnabled)
                {
                    // Example: tenant "T1", base "Common" and UI culture "fr-FR" give key
                    // "T1_Common_fr-FR".
                    strCacheKey = TenantName + "_" + ResourceBaseName + "_" + Thread.CurrentThread.CurrentUICulture.Name;
                    if (CacheManager.IsCached(strCacheKey))
                    {
                        // An entry of another type yields null here, which the GetString methods
                        // turn into their error message.
                        ReturnObject = CacheManager.GetCacheItem(strCacheKey) as ResourceManager;
                    }
                    else
                    {
                        // Assembly.Load by simple name finds the assembly in which the
                        // application's global resources are compiled. The tenant name affects
                        // only the cache key, not which resources are loaded.
                        ReturnObject = new ResourceManager("Resources." + ResourceBaseName, System.Reflection.Assembly.Load("App_GlobalResources"));
                        CacheManager.AddCacheItem(strCacheKey, ReturnObject);
                    }
                }
                else
                {
                    ReturnObject = new ResourceManager("Resources." + ResourceBaseName, System.Reflection.Assembly.Load("App_GlobalResources"));
                }
            }
            catch
            {
                //When Cache Object got removed due to change the file, it has to recover.
                ReturnObject = new ResourceManager("Resources." + ResourceBaseName, System.Reflection.Assembly.Load("App_GlobalResources"));
            }
            // Any failure inside the try, including cache access, falls back to a fresh uncached
            // ResourceManager. Only an exception from that constructor or Assembly.Load leaves
            // this method.
            return ReturnObject;
        }
        /// <summary>
        /// Works like the first GetString overload, with two additions: placeholder substitution on
        /// text found through the resource id, and decoding of old attribute values through
        /// ALSpecialCharHandling.DecodeSpecialCharacters.
        /// </summary>
        public static string GetStringEx(string ResourceBaseName, string TenantName, string NewAttributeName, string OldAttributeName, string OldNodeName, XPathNavigator XpNav, StringDictionary sd_PlaceHolders)
        {
            string transalteString = null;
            ResourceManager rm = null;
            string strPatternToReplace = null;
            StringBuilder sb_PatternToReplace = null;
            try
            {
                rm = GetResourceManagerObject(TenantName, ResourceBaseName);
                if (XpNav != null && rm != null)
                {
                    // A missing or empty new-style attribute falls through to the old attribute
                    // and then to the node name, as in GetString.
                    if (!string.IsNullOrEmpty(NewAttributeName) && XpNav.GetAttribute(NewAttributeName, "") != string.Empty)
                    {
                        rm.IgnoreCase = true;
                        transalteString = rm.GetString(XpNav.GetAttribute(NewAttributeName, ""));
                        if (string.IsNullOrEmpty(transalteString))
                        {
                            // The not-found message is returned without placeholder substitution.
                            transalteString = "The value for '" + NewAttributeName + "' does not exist.";
                        }
                        else
                        {
                            strPatternToReplace = "\\$AL\\$";
                            //See if it has any placeholders
                            if (transalteString.IndexOf("$AL$", StringComparison.CurrentCultureIgnoreCase) >= 0 && sd_PlaceHolders != null && sd_PlaceHolders.Count > 0)
                            {
                                // Substitution follows the same rules as the StringDictionary
                                // GetString overload: empty keys skipped, keys matched
                                // case-insensitively, every occurrence replaced.
                                sb_PatternToReplace = new StringBuilder(50);
                                foreach (DictionaryEntry de in sd_PlaceHolders)
                                {
                                    if (!string.IsNullOrEmpty(de.Key as string))
                                    {
                                        //Convert into a regular search pattern
                                        sb_PatternToReplace = sb_PatternToReplace.AppendFormat("{0}{1}{0}", strPatternToReplace, de.Key);
                                        // Example: resource "Delete $AL$item$AL$?" with item=Row 3
                                        // becomes "Delete Row 3?".
                                        transalteString = Regex.Replace(transalteString, sb_PatternToReplace.ToString(), de.Value as string, RegexOptions.IgnoreCase);
                                        // clear the builder now
                                        sb_PatternToReplace.Remove(0, sb_PatternToReplace.Length);
                                    }
                                }//End of foreach
                            }//End of IndexOf
                        }//End of string is null or empty, else of new attribute name
                        return transalteString;
                    }
                    else if (!string.IsNullOrEmpty(OldAttributeName))
                    {
                        //Decode Old values
                        return ALSpecialCharHandling.DecodeSpecialCharacters(XpNav.GetAttribute(OldAttributeName, ""));
                    }
                    else if (OldNodeName != null)
                    {
                        // Unlike the decoded old attribute, node text is returned without
                        // decoding; an unmatched node name throws NullReferenceException.
                        return XpNav.SelectSingleNode(OldNodeName).Value;
                    }
                    else
                    {
                        return "The parameters \"" + NewAttributeName + "\\" + OldAttributeName + "\\" + OldNodeName + "\" does not exist.";
                    }
                }

                return "XML cannot be null.";
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }//End of GetStringEx(ResourceBaseName, TenantName, NewAttributeName, OldAttributeName, OldNodeName, XpNav, sd_PlaceHolders)
        /// <summary>
        /// Combines the parent-navigator node lookup of the second GetString overload with the
        /// placeholder substitution and old-attribute decoding of the GetStringEx overload above.
        /// </summary>
        public static string GetStringEx(string ResourceBaseName, string TenantName, string NewAttributeName, string OldAttributeName, string OldNodeName, XPathNavigator XpNav, XPathNavigator XpParentNav, StringDictionary sd_PlaceHolders)
        {
            string transalteString = null;
            ResourceManager rm = null;
            string strPatternToReplace = null;
            StringBuilder sb_PatternToReplace = null;
            try
            {
                rm = GetResourceManagerObject(TenantName, ResourceBaseName);
                if (XpNav != null && rm != null)
                {
                    if (!string.IsNullOrEmpty(NewAttributeName) && XpNav.GetAttribute(NewAttributeName, "") != string.Empty)
                    {
                        rm.IgnoreCase = true;
                        transalteString = rm.GetString(XpNav.GetAttribute(NewAttributeName, ""));
                        if (string.IsNullOrEmpty(transalteString))
                        {
                            transalteString = "The value for \"" + NewAttributeName + "\" does not exist.";
                        }
                        else
                        {
                            strPatternToReplace = "\\$AL\\$";
                            //See if it has any placeholders
                            if (transalteString.IndexOf("$AL$", StringComparison.CurrentCultureIgnoreCase) >= 0 && sd_PlaceHolders != null && sd_PlaceHolders.Count > 0)
                            {
                                sb_PatternToReplace = new StringBuilder(50);
                                foreach (DictionaryEntry de in sd_PlaceHolders)
                                {
                                    if (!string.IsNullOrEmpty(de.Key as string))
                                    {
                                        //Convert into a regular search pattern
                                        sb_PatternToReplace = sb_PatternToReplace.AppendFormat("{0}{1}{0}", strPatternToReplace, de.Key);
                                        transalteString = Regex.Replace(transalteString, sb_PatternToReplace.ToString(), de.Value as string, RegexOptions.IgnoreCase);
                                        // clear the builder now
                                        sb_PatternToReplace.Remove(0, sb_PatternToReplace.Length);
                                    }
                                }//End of foreach
                            }//End of IndexOf
                        }//End of string is null or empty, else of new attribute name             
                        return transalteString;
                    }
                    else if (!string.IsNullOrEmpty(OldAttributeName))
                    {
                        //Decode Old values
                        return ALSpecialCharHandling.DecodeSpecialCharacters(XpNav.GetAttribute(OldAttributeName, ""));
                    }
                    else if (OldNodeName != null)
                    {
                        // With no parent navigator the value of XpNav itself is returned and
                        // OldNodeName is not used for selection.
                        if (XpParentNav == null)
                            return XpNav.Value;
                        else
                            return XpParentNav.SelectSingleNode(OldNodeName).Value;
                    }
                    else
                    {
                        return "The parameters \"" + NewAttributeName + "\\" + OldAttributeName + "\\" + OldNodeName + "\" does not exist.";
                    }
                }

                return "XML cannot be null.";
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }//End of GetStringEx(ResourceBaseName, TenantName, NewAttributeName, OldAttributeName, OldNodeName, XpNav, XpParentNav, sd_PlaceHolders)
        #endregion

        #region "Formatting Property Definitions"

        #region "Number Formatting"
        /// <summary>
        /// The number digit count comes from the NumericField DecimalDigits attribute, while both
        /// number separators come from the culture in AssignProperties.
        /// </summary>
        public string ColumnNumberDecimalDigits
        {
            get
            {
                return m_NumberDecimalDigits;
            }
            set
            {
                m_NumberDecimalDigits = value;
            }
        }

        public string ColumnNumberDecimalSeparator
        {
            get
            {
                return m_NumberDecimalSeparator;
            }
            set
            {
                m_NumberDecimalSeparator = value;
            }
        }

        public string ColumnNumberGroupSeparator
        {
            get
            {
                return m_NumberGroupSeparator;
            }
            set
            {
                m_NumberGroupSeparator = value;
            }
        }
        #endregion

        #region"Float formatting"
        public string ColumnFloatDecimalDigits
        {
            get
            {
                return m_FloatDecimalDigits;
            }
            set
            {
                m_FloatDecimalDigits = value;
            }
        }

        public string ColumnFloatDecimalSeparator
        {
            get
            {
                return m_FloatDecimalSeparator;
            }
            set
            {
                m_FloatDecimalSeparator = value;
            }
        }

        public string ColumnFloatGroupSeparator
        {
            get
            {
                return m_FloatGroupSeparator;
            }
            set
            {
                m_FloatGroupSeparator = value;
            }
        }
        #endregion

        #region "Date Formatting"
        /// <summary>
        /// Used by FormatDateField as a .NET custom date format string; a null value makes
        /// DateTime.ToString fall back to its general "G" format.
        /// </summary>
        public string ColumnDateFieldFormat
        {
            get
            {
                return m_DateFieldFormat;
            }
            set
            {
                m_DateFieldFormat = value;
            }
        }

        public string ColumnDateTimeFieldFormat
        {
            get
            {
                return m_DateTimeFieldFormat;
            }
            set
            {
                m_DateTimeFieldFormat = value;
            }
        }
        public string ColumnShortDateFormat
        {
            get
            {
                return m_ShortDateFormat;
            }
            set
            {
                m_ShortDateFormat = value;
            }
        }
        public string ColumnShortDateTimeFormat
        {
            get
            {
                return m_ShortDateTimeformat;
            }
            set
            {
                m_ShortDateTimeformat = value;
            }
        }
        public string ColumnLongDateFormat
        {
            get
            {
                return m_LongDateFormat;
            }
            set
            {
                m_LongDateFormat = value;
            }
        }
        public string ColumnLongDateTimeFormat
        {
            get
            {
                return m_LongDateTimeFormat;
            }
            set
            {
                m_LongDateTimeFormat = value;
            }
        }
        #endregion

        #region"Currency Formatting"
        public string ColumnCurrencyDecimalDigits
        {
            get
            {
                return m_CurrencyDecimalDigits;
            }
            set
            {
                m_CurrencyDecimalDigits = value;
            }
        }

        /// <summary>
        /// Copied from the format XML and emitted into FormattingTypesXML; FormatCurrencyField does
        /// not add a currency symbol either way.
        /// </summary>
        public string ShowCurrency
        {
            get
            {
                return m_ShowCurrency;
            }
            set
            {
                m_ShowCurrency = value;
            }
        }

        public string ColumnCurrencyDecimalSeparator
        {
            get
            {
                return m_CurrencyDecimalSeparator;
            }
            set
            {
                m_CurrencyDecimalSeparator = value;
            }
        }

        public string ColumnCurrencyGroupSeparator
        {
            get
            {
                return m_CurrencyGroupSeparator;
            }
            set
            {
                m_CurrencyGroupSeparator = value;
            }
        }
        #endregion

        //The property of this variable will return CurrentCulture.
        public string CurrentUICulture
        {
            // Returns the culture name captured when the instance was initialized, not the
            // thread's culture at the time of the call.
            get
            {
                return str_CurrentCulture;
            }
        }

        //The property of this variable will return the ConfigPath based on the value given inside constructor.
        public string FormatXMLPath
        {
            // The path chosen in the constructor, either the personalized one or the tenant's
            // format XML path.
            get
            {
                return str_ConfigFilePath;
            }
        }

        //Resource formatting.
        public string FormattingTypesXML
        {
            // The XML summary built by AssignProperties, or the value copied from a cached
            // instance.
            get
            {
                return m_FormattingTypesXML;
            }
            set
            {
                m_FormattingTypesXML = value;
            }
        }
        #endregion

        /*
         * This method will initialize all the properties that are associated with formatting, asssign the values to the properties.
         */
        private void initializeProperties()
        {

            // The culture comes from ALCommon.GetCurrentCulture; it is also the culture
            // AssignProperties selects in the format XML.
            str_CurrentCulture = ALCommon.GetCurrentCulture();
            // The key pairs the config path with the culture. Example: path P and "fr-FR" give
            // "P_fr-FR", so each culture of each format file is loaded once.
            object m_LocalizationPropertiesCache = CacheManager.GetCacheItem(str_ConfigFilePath + "_" + ALCommon.GetCurrentCulture());
            // With no cached entry and no file on disk, every formatting value stays null and
            // nothing is cached.
            if (m_LocalizationPropertiesCache == null)
            {
                //Check if the file exists.
                if (File.Exists(str_ConfigFilePath))
                {


                    //Pass the path to this method which will assign the values to the properties.
                    AssignProperties(str_ConfigFilePath, strTenantName);
                    //Add the property to the cache item.
                    CacheManager.AddCacheItem(str_ConfigFilePath + "_" + ALCommon.GetCurrentCulture(), this, str_ConfigFilePath);

                }
            }
            else
            {
                // The cached branch copies every formatting value and the tenant name from the
                // cached instance, so a path shared by two tenants yields the first tenant's name.
                // The culture is taken from GetCurrentCulture above, not from the cached copy.
                Localization objLocalization = (Localization)m_LocalizationPropertiesCache;
                strTenantName = objLocalization.strTenantName;
                ColumnCurrencyDecimalDigits = objLocalization.ColumnCurrencyDecimalDigits;
                ColumnCurrencyDecimalSeparator = objLocalization.ColumnCurrencyDecimalSeparator;
                ColumnCurrencyGroupSeparator = objLocalization.ColumnCurrencyGroupSeparator;
                ColumnDateFieldFormat = objLocalization.ColumnDateFieldFormat;
                ColumnDateTimeFieldFormat = objLocalization.ColumnDateTimeFieldFormat;
                ColumnFloatDecimalDigits = objLocalization.ColumnFloatDecimalDigits;
                ColumnFloatDecimalSeparator = objLocalization.ColumnFloatDecimalSeparator;
                ColumnFloatGroupSeparator = objLocalization.ColumnFloatGroupSeparator;
                ColumnNumberDecimalDigits = objLocalization.ColumnNumberDecimalDigits;
                ColumnNumberDecimalSeparator = objLocalization.ColumnNumberDecimalSeparator;
                ColumnNumberGroupSeparator = objLocalization.ColumnNumberGroupSeparator;
                ShowCurrency = objLocalization.ShowCurrency;
                ColumnShortDateFormat = objLocalization.ColumnShortDateFormat;
                ColumnShortDateTimeFormat = objLocalization.ColumnShortDateTimeFormat;
                ColumnLongDateFormat = objLocalization.ColumnLongDateFormat;
                ColumnLongDateTimeFormat = objLocalization.ColumnLongDateTimeFormat;
                FormattingTypesXML = objLocalization.FormattingTypesXML;
            }
        }

        #region "AssignProperties"
        /// <summary>
        /// Reads the digit counts and date formats for the current culture from the format XML. It
        /// takes all separators from the .NET CultureInfo of that culture, then builds
        /// FormattingTypesXML from the result. TenantName is accepted but not read.
        /// </summary>
        private void AssignProperties(string ConfigPath, string TenantName)
        {
            string strXMLFilePath = ConfigPath;
            StringBuilder sb_XPathXML_Number = null;
            StringBuilder sb_XPathXML_Currency = null;
            StringBuilder sb_XPathXML_Date = null;
            StringBuilder sb_XPathXML_Float = null;
            XPathDocument xpathDoc = null;
            XPathNavigator XPathNav_Language = null;
            XPathNavigator XPathNav_NumberFormat = null;
            XPathNavigator XPathNav_CurrencyFormat = null;
            XPathNavigator XPathNav_DateFormat = null;
            XPathNavigator XPathNav_FloatFormat = null;
            CultureInfo objCultureInfo = null;
            StringBuilder sb_StringBuilder = null;
            try
            {

                // An empty path skips all XML reading, but FormattingTypesXML is still built below
                // from whatever values are set.
                if (!string.IsNullOrEmpty(strXMLFilePath))
                {
                    xpathDoc = new XPathDocument(strXMLFilePath.ToString());
                    XPathNav_Language = xpathDoc.CreateNavigator();
                    //Define the string builder.
                    sb_XPathXML_Number = new StringBuilder(100);
                    //Get the Culture of the SpecificLanguage.
                    str_CurrentCulture = ALCommon.GetCurrentCulture();
                    // Separators are taken from this CultureInfo rather than the XML, so they
                    // follow the platform's culture data.
                    objCultureInfo = new CultureInfo(str_CurrentCulture);
                    // An empty culture selects the Language marked IsDefault='Yes'; otherwise the
                    // CultureName attribute must equal the culture name exactly.
                    if (string.IsNullOrEmpty(str_CurrentCulture))
                    {
                        sb_XPathXML_Number.Append("Formats/LanguageList/Language[@IsDefault='Yes']/SpecifiedFormat/NumericField");
                    }
                    else
                    {
                        sb_XPathXML_Number.Append("Formats/LanguageList/Language[@CultureName='" + str_CurrentCulture + "']/SpecifiedFormat/NumericField");
                    }
                    // The NumericField, CurrencyField and DateField nodes must exist. If a
                    // selection finds nothing, the GetAttribute call on null throws and the
                    // exception is rethrown; only FloatField is checked for null.
                    XPathNav_NumberFormat = XPathNav_Language.SelectSingleNode(sb_XPathXML_Number.ToString());

                    //Assign the values to the properties.
                    if (XPathNav_NumberFormat.GetAttribute("DecimalDigits", "") != "")
                        ColumnNumberDecimalDigits = XPathNav_NumberFormat.GetAttribute("DecimalDigits", "");

                    //Separators come from the culture.
                    ColumnNumberDecimalSeparator = objCultureInfo.NumberFormat.NumberDecimalSeparator;
                    ColumnNumberGroupSeparator = objCultureInfo.NumberFormat.NumberGroupSeparator;

                    //Define a string builder which will store the xpath.
                    sb_XPathXML_Currency = new StringBuilder(100);
                    if (!string.IsNullOrEmpty(str_CurrentCulture))
                    {
                        sb_XPathXML_Currency.Append("Formats/LanguageList/Language[@CultureName='" + str_CurrentCulture + "']/SpecifiedFormat/CurrencyField");
                    }
                    else
                    {
                        sb_XPathXML_Currency.Append("Formats/LanguageList/Language[@IsDefault='Yes']/SpecifiedFormat/CurrencyField");
                    }
                    XPathNav_CurrencyFormat = XPathNav_Language.SelectSingleNode(sb_XPathXML_Currency.ToString());

                    //Assign the values to the Properties.
                    if (XPathNav_CurrencyFormat.GetAttribute("DecimalDigits", "") != "")
                        ColumnCurrencyDecimalDigits = XPathNav_CurrencyFormat.GetAttribute("DecimalDigits", "");
                    // An empty or missing attribute leaves the property at its previous value,
                    // which is null for a new instance.
                    if (XPathNav_CurrencyFormat.GetAttribute("ShowCurrency", "") != "")
                        ShowCurrency = XPathNav_CurrencyFormat.GetAttribute("ShowCurrency", "");
                    //Separators come from the culture.
                    ColumnCurrencyDecimalSeparator = objCultureInfo.NumberFormat.CurrencyDecimalSeparator;
                    ColumnCurrencyGroupSeparator = objCultureInfo.NumberFormat.CurrencyGroupSeparator;

                    //Define a string builder which will store the XPath.
                    sb_XPathXML_Date = new StringBuilder(100);
                    if (string.IsNullOrEmpty(str_CurrentCulture))
                    {
                        sb_XPathXML_Date.Append("Formats/LanguageList/Language[@IsDefault='Yes']/SpecifiedFormat/DateField");
                    }
                    else
                    {
                        sb_XPathXML_Date.Append("Formats/LanguageList/Language[@CultureName='" + str_CurrentCulture + "']/SpecifiedFormat/DateField");
                    }
                    XPathNav_DateFormat = XPathNav_Language.SelectSingleNode(sb_XPathXML_Date.ToString());

                    //Assign the values to the Properties.

                    if (XPathNav_DateFormat.GetAttribute("DateFieldFormat", "") != "")
                        ColumnDateFieldFormat = XPathNav_DateFormat.GetAttribute("DateFieldFormat", "");

                    // Each date format attribute is optional in the same way; missing ones stay
                    // null and later format with "G".
                    if (XPathNav_DateFormat.GetAttribute("DateTimeFieldFormat", "") != "")
                        ColumnDateTimeFieldFormat = XPathNav_DateFormat.GetAttribute("DateTimeFieldFormat", "");
                    if (XPathNav_DateFormat.GetAttribute("ShortDateFieldFormat", "") != "")
                        ColumnShortDateFormat = XPathNav_DateFormat.GetAttribute("ShortDateFieldFormat", "");
                    if (XPathNav_DateFormat.GetAttribute("ShortDateTimeFieldFormat", "") != "")
                        ColumnShortDateTimeFormat = XPathNav_DateFormat.GetAttribute("ShortDateTimeFieldFormat", "");
                    if (XPathNav_DateFormat.GetAttribute("LongDateFieldFormat", "") != "")
                        ColumnLongDateFormat = XPathNav_DateFormat.GetAttribute("LongDateFieldFormat", "");
                    if (XPathNav_DateFormat.GetAttribute("LongDateTimeFieldFormat", "") != "")
                        ColumnLongDateTimeFormat = XPathNav_DateFormat.GetAttribute("LongDateTimeFieldFormat", "");

                    //DefineStringBuilder
                    sb_XPathXML_Float = new StringBuilder(100);
                    if (string.IsNullOrEmpty(str_CurrentCulture))
                    {
                        sb_XPathXML_Float.Append("Formats/LanguageList/Language[@IsDefault='Yes']/SpecifiedFormat/FloatField");
                    }
                    else
                    {
                        sb_XPathXML_Float.Append("Formats/LanguageList/Language[@CultureName='" + str_CurrentCulture + "']/SpecifiedFormat/FloatField");
                    }

                    // FloatField is optional; its absence still yields a digit count of "2".
                    XPathNav_FloatFormat = XPathNav_Language.SelectSingleNode(sb_XPathXML_Float.ToString());

                    //Assign the values to the Properties.
                    if (XPathNav_FloatFormat != null)
                    {
                        // Example: <FloatField DecimalDigits=""/> and a missing FloatField both
                        // give "2", while DecimalDigits="4" gives "4".
                        if (!string.IsNullOrEmpty(XPathNav_FloatFormat.GetAttribute("DecimalDigits", "")))
                            ColumnFloatDecimalDigits = XPathNav_FloatFormat.GetAttribute("DecimalDigits", "");
                        else
                            ColumnFloatDecimalDigits = "2";
                    }
                    else
                        ColumnFloatDecimalDigits = "2";

                    // Float separators are the culture's number separators, so they always equal
                    // the number separators set above.
                    ColumnFloatDecimalSeparator = objCultureInfo.NumberFormat.NumberDecimalSeparator;
                    ColumnFloatGroupSeparator = objCultureInfo.NumberFormat.NumberGroupSeparator;

                }

                //So that the Localization XML can be fetched from the application file.
                sb_StringBuilder = new StringBuilder(1000);
                // Values are inserted as they are into single-quoted attributes, and null values
                // become empty attributes. Example: a culture with ',' decimal and '.' group and
                // two digits gives <NumberFormatting DecimalSeparator=',' GroupSeparator='.'
                // DecimalDigits='2'/>.
                sb_StringBuilder.Append(@"<FormattingTypes>
                    <NumberFormatting DecimalSeparator='" + ColumnNumberDecimalSeparator + @"' GroupSeparator='" + ColumnNumberGroupSeparator + @"' DecimalDigits='" + ColumnNumberDecimalDigits + @"'/>
                    <CurrencyFormatting DecimalSeparator='" + ColumnCurrencyDecimalSeparator + @"' GroupSeparator='" + ColumnCurrencyGroupSeparator + @"' DecimalDigits='" + ColumnCurrencyDecimalDigits + @"' ShowCurrency='" + ShowCurrency + @"'/>
                    <FloatFormatting DecimalSeparator='" + ColumnFloatDecimalSeparator + @"' GroupSeparator='" + ColumnFloatGroupSeparator + @"' DecimalDigits='" + ColumnFloatDecimalDigits + @"'/>
                    <DateFormatting DateFieldFormat='" + ColumnDateFieldFormat + @"' DateTimeFieldFormat='" + ColumnDateTimeFieldFormat + @"' LongDateFieldFormat='" + ColumnLongDateFormat + @"' LongDateTimeFieldFormat='" + ColumnLongDateTimeFormat + @"' ShortDateFieldFormat='" + ColumnShortDateFormat + @"' ShortDateTimeFieldFormat='" + ColumnShortDateTimeFormat + @"'/>
                                  </FormattingTypes>");
                // Written to the field directly, so this XML is what the cached copy and
                // FormattingTypesXML return.
                m_FormattingTypesXML = sb_StringBuilder.ToString();

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region"Format Apis"
        /*
          * <summary>
          *    Formats the specified value according to NumberFormat during Display
          * </summary>
          * 
          * <param name="value">
          *    Value to be formatted
          * </param>
          * 
          * <param name="CustomCulture">
          *	 CultureInfo object as needed to do the above..
          * </param>
          * 
          * <returns>
          *    Formatted String for display.
          * </returns>  
          * 
          */

        public string FormatNumericField(string value, CultureInfo CustomCulture)
        {
            string strFormattedValue = null;
            try
            {
                // Null or empty input formats to "" instead of failing.
                if (string.IsNullOrEmpty(value))
                {
                    strFormattedValue = "";
                }
                else
                {
                    // Convert.ToDecimal parses with the thread's CurrentCulture, not
                    // CustomCulture, so the input must be written in that culture's format.
                    decimal dec_Number = Convert.ToDecimal(value);
                    // CustomCulture is modified in place, so it must be a writable CultureInfo
                    // such as one created with new, and the caller sees the change. A null digit
                    // string converts to 0.
                    CustomCulture.NumberFormat.NumberDecimalDigits = Convert.ToInt32(ColumnNumberDecimalDigits);
                    CustomCulture.NumberFormat.NumberGroupSeparator = ColumnNumberGroupSeparator;
                    // "N" takes the decimal separator and group sizes from CustomCulture. Example:
                    // 1234567.891 with digits "2", group "." and a culture whose decimal separator
                    // is ',' gives "1.234.567,89".
                    strFormattedValue = dec_Number.ToString("N", CustomCulture);
                }

                return strFormattedValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }//End of public string FormatNumericField(string value, CultureInfo CustomCulture)

        //to format the float value
        public string FormatFloatField(string value, CultureInfo CustomCulture)
        {
            string strFormattedValue = null;
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    strFormattedValue = "";
                }
                else
                {
                    decimal dec_Number = Convert.ToDecimal(value);
                    // Same steps as FormatNumericField, with the float digit count and group
                    // separator; the digit setting stays on CustomCulture after the call.
                    CustomCulture.NumberFormat.NumberDecimalDigits = Convert.ToInt32(ColumnFloatDecimalDigits);
                    CustomCulture.NumberFormat.NumberGroupSeparator = ColumnFloatGroupSeparator;
                    strFormattedValue = dec_Number.ToString("N", CustomCulture);
                }
                return strFormattedValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }//End of public string FormatFloatField(string value, CultureInfo CustomCulture)

        /// <summary>
        /// Formats with "N" using the currency digit count and group separator, so no currency
        /// symbol is produced and ShowCurrency is not consulted.
        /// </summary>
        public string FormatCurrencyField(string value, CultureInfo CustomCulture)
        {
            string strFormattedValue = null;
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    strFormattedValue = "";
                }
                else
                {
                    decimal dec_Number = Convert.ToDecimal(value);
                    CustomCulture.NumberFormat.NumberDecimalDigits = Convert.ToInt32(ColumnCurrencyDecimalDigits);
                    CustomCulture.NumberFormat.NumberGroupSeparator = ColumnCurrencyGroupSeparator;
                    // Example: "1500" with currency digits "2" and group "," under a '.'-decimal
                    // culture gives "1,500.00".
                    strFormattedValue = dec_Number.ToString("N", CustomCulture);
                }
                return strFormattedValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }//End of public string FormatCurrencyField(string value, CultureInfo CustomCulture)

        public string FormatDateField(string value, CultureInfo CustomCulture)
        {
            string strFormattedValue = null;
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    strFormattedValue = "";
                }
                else
                {
                    // The date is parsed with the thread's CurrentCulture and then written with
                    // this format in CustomCulture, so month and day names come from
                    // CustomCulture.
                    string strDateFieldFormat = ColumnDateFieldFormat; //will come from Localization..
                    DateTime datetime = Convert.ToDateTime(value);
                    strFormattedValue = datetime.ToString(strDateFieldFormat, CustomCulture);
                }
                return strFormattedValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string FormatDateTimeField(string value, CultureInfo CustomCulture)
        {
            // DateTimeFormatInfo.GetInstance on a CultureInfo returns that culture's
            // DateTimeFormat, which is the same object assigned at dateTimeFormatInfo below.
            DateTimeFormatInfo DT = DateTimeFormatInfo.GetInstance(CustomCulture);
            string strFormattedValue = null;
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    strFormattedValue = "";
                }
                else
                {
                    string strDateFieldFormat = ColumnDateTimeFieldFormat; //will come from Localization..
                    DateTime datetime = Convert.ToDateTime(value);
                    // Assigning the designators requires CustomCulture to be writable, otherwise
                    // the setter throws InvalidOperationException.
                    DateTimeFormatInfo dateTimeFormatInfo = CustomCulture.DateTimeFormat;
                    dateTimeFormatInfo.AMDesignator = DT.AMDesignator;
                    dateTimeFormatInfo.PMDesignator = DT.PMDesignator;
                    strFormattedValue = datetime.ToString(strDateFieldFormat, CustomCulture);
                }

                return strFormattedValue;
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        #endregion

        #region"RegisterNumberLocalizationAPI"
        /// <summary>
        /// Emits four JavaScript functions that convert between the standard '.'-decimal form and
        /// the display form, built from the float separators and digit count and from the group
        /// sizes of CurrentUICulture. The script block is registered on the page under the key
        /// "NumberLocalization".
        /// </summary>
        public void RegisterNumberLocalizationAPI(System.Web.UI.Page PagObject)
        {
            StringBuilder sb_NumberFormatClientScript = null;
            CultureInfo objCultureInfo = null;
            string strMatch = null;
            int[] intGroupSize;
            int intcounter;
            try
            {

                sb_NumberFormatClientScript = new StringBuilder(1024);
                // The group sizes used by the generated grouping regexes come from this culture,
                // so CurrentUICulture must hold a valid culture name.
                objCultureInfo = new CultureInfo(CurrentUICulture);
                #region "JS for number formatting"
                // AppendFormat requires the JavaScript braces to be doubled. The generated
                // function strips group separators, escaping '.' specially, and rejoins with '.'.
                // Example: "1.234,5" with decimal ',' and group '.' becomes "1234.5"; with no
                // decimal part, NumberParts[1] is undefined, so only the whole part is returned.
                sb_NumberFormatClientScript.AppendFormat(@"function ConvertDisplayNumberToStdFormat(ValueToConvert) {{ 
	                var DecimalSeparator    = '{0}';
	                var GroupSeparator      = '{1}';
	                var NumberParts         = new Array();
	                var firsthalf           = null;
	                var SecondHalf          = null;
	                NumberParts = ValueToConvert.split(DecimalSeparator);
	                if (NumberParts != null) {{
	                    firsthalf   = NumberParts[0];
	                    SecondHalf  = NumberParts[1];
	                    if (GroupSeparator == '.') {{
	                        firsthalf = firsthalf.replace(new RegExp('\\.', 'g'), '');
	                    }}
	                    else {{
	                        firsthalf = firsthalf.replace(new RegExp(GroupSeparator, 'g'), '');
	                    }}
                        if (firsthalf == null || firsthalf == '' || isNaN(firsthalf))
                        {{
                            firsthalf = '0';
                        }}
	                    if (!isNaN(SecondHalf)) {{
	                        return (firsthalf + '.' + SecondHalf); //This '.' is hardcoded since its a decimal separator of std (English) number
	                    }}
	                    return firsthalf;
	                }}
	            }}

                function ConvertStdNumberToEditableDisplayFormat(ValueToConvert) {{", ColumnFloatDecimalSeparator, ColumnFloatGroupSeparator);
                // Plain Append is used here, so braces stay single. toFixed rounds to the float
                // digit count before the separator is swapped.
                sb_NumberFormatClientScript.Append(@"ValueToConvert = parseFloat(ValueToConvert).toFixed(" + Convert.ToInt32(ColumnFloatDecimalDigits) + @");
                ");
                // The C# text "\\\\." becomes the JavaScript source '\\.', which builds the regex
                // \. so only literal dots are replaced with the display decimal separator.
                if (ColumnFloatDecimalSeparator != ".")
                {
                    sb_NumberFormatClientScript.Append("ValueToConvert = ValueToConvert.replace(new RegExp('\\\\.', 'g'), '" + ColumnFloatDecimalSeparator + "');");
                }
                sb_NumberFormatClientScript.Append(@"return ValueToConvert;}");

                // Same parsing as the first function, but the result keeps the display decimal
                // separator. Example: "1.234,5" becomes "1234,5".
                sb_NumberFormatClientScript.AppendFormat(@"function ConvertRODisplayToEditableDisplayFormat(ValueToConvert) {{
	                        var DecimalSeparator    = '{0}';
	                        var GroupSeparator      = '{1}';
	                        var NumberParts         = new Array();
	                        var firsthalf           = null;
	                        var SecondHalf          = null;
	                        NumberParts             = ValueToConvert.split(DecimalSeparator);
	                        if (NumberParts != null) {{
	                            firsthalf   = NumberParts[0];
	                            SecondHalf  = NumberParts[1];
                                if (GroupSeparator == '.') {{
	                                firsthalf = firsthalf.replace(new RegExp('\\.', 'g'), '');
	                            }}
	                            else {{
	                                firsthalf = firsthalf.replace(new RegExp(GroupSeparator, 'g'), '');
	                            }}
                                if (firsthalf == null || firsthalf == '' || isNaN(firsthalf)) 
                                {{
                                    firsthalf = '0';
                                }}
	                            if (!isNaN(SecondHalf)) 
                                {{
	                                return (firsthalf + DecimalSeparator + SecondHalf);
	                            }}
	                            return firsthalf;
	                        }}
	                    }}", ColumnFloatDecimalSeparator, ColumnFloatGroupSeparator);
                //Logic for grouping using virtual decimals.
                intGroupSize = objCultureInfo.NumberFormat.NumberGroupSizes;
                // The generated function returns 0 for empty or non-numeric input. Otherwise it
                // rounds with toFixed, splits on '.', and keeps the fractional part with the
                // display separator for the grouping code appended next.
                sb_NumberFormatClientScript.AppendFormat(@"function ConvertStdNumberToDisplayFormat(ValueToConvert) {{
                        ValueToConvert += '';
                        if(ValueToConvert== null || ValueToConvert== '' || isNaN(ValueToConvert))
                        {{
                            return 0;
                        }}
                        ValueToConvert          = parseFloat(ValueToConvert).toFixed({0});
                        var DecimalSeparator    = '{1}';
                        var GroupSeparator      = '{2}';
                        NumberParts             = ValueToConvert.split('.'); //Split with '.' cause decimal sep of std number
                        firsthalf   = NumberParts[0];
                        secondhalf  = NumberParts.length > 1 ? DecimalSeparator + NumberParts[1] : '';", ColumnFloatDecimalDigits, ColumnFloatDecimalSeparator, ColumnFloatGroupSeparator);
                // Every group size except the last produces one unanchored replacement, and the
                // last size repeats in a while loop. Example: sizes {3,2} turn "1234567" into
                // "1234,567" and then "12,34,567". Sizes {3} loop to "1,234,567".
                for (intcounter = 0; intcounter < intGroupSize.Length; intcounter++)
                {
                    if (intcounter == intGroupSize.Length - 1)
                    {
                        // Anchoring at the start with an optional minus keeps the repeated
                        // grouping working from the left while the sign stays in front.
                        strMatch = @"/^(-?\d+)(\d{" + intGroupSize[intcounter] + "})/";
                        sb_NumberFormatClientScript.Append(@"var rgx = " + strMatch + @";
                        while (rgx.test(firsthalf)) 
                        {
                                firsthalf = firsthalf.replace(rgx, '$1' + GroupSeparator + '$2');
                        }");
                    }
                    else
                    {
                        // Greedy \d+ makes each single replacement insert the separator before the
                        // last N digits of the first digit run.
                        strMatch = @"/(\d+)(\d{" + intGroupSize[intcounter] + "})/";
                        sb_NumberFormatClientScript.Append(@"var rgx = " + strMatch + @";
                               firsthalf = firsthalf.replace(rgx, '$1' + GroupSeparator + '$2');");
                    }
                }
                sb_NumberFormatClientScript.Append(@"return firsthalf + secondhalf;}");
                #endregion
                // A second registration with the same type and key on a page is ignored, so
                // calling this more than once per page adds the script only once. The tags are
                // added here because this overload does not add them.
                PagObject.ClientScript.RegisterClientScriptBlock(typeof(string), "NumberLocalization", "<script type='text/javascript'> " + sb_NumberFormatClientScript.ToString() + "</script>");
            }
            catch (Exception e)
            {
                throw e;
            }
        }//End of public void RegisterNumberLocalizationAPI(System.Web.UI.Page PagObject)

        #endregion


        #region "ConvertStdNumberToDisplayFormat"
        /// <summary>
        /// The formatted number is returned through the ref parameter. The return value is "" on
        /// success or an &lt;ERROR&gt;&lt;MESSAGE&gt; string on invalid input or an exception.
        /// </summary>
        public string ConvertStdNumberToDisplayFormat(ref string NumberToConvert)
        {
            StringBuilder sb_Output = null;
            CultureInfo objCultureInfo = null;
            try
            {
                sb_Output = new StringBuilder(100);

                // A CultureInfo created with new is writable, which FormatFloatField needs because
                // it sets digit and group values on it.
                objCultureInfo = new CultureInfo(CurrentUICulture);
                // Validation is delegated to ALCommon.ValidateFieldValue with type "FLOAT"; on
                // failure NumberToConvert is left unchanged.
                if (!string.IsNullOrEmpty(NumberToConvert)
                    && ALCommon.ValidateFieldValue("FLOAT", NumberToConvert))
                {
                    NumberToConvert = FormatFloatField(NumberToConvert, objCultureInfo);
                }
                else
                {
                    sb_Output.Append("<ERROR><MESSAGE>");
                    sb_Output.Append("Not a valid number");
                    sb_Output.Append("</MESSAGE></ERROR>");
                }
                // An empty string signals success to the caller.
                return sb_Output.ToString();
            }
            catch (Exception e)
            {
                // Exceptions are turned into the same error XML carrying the exception message
                // instead of being rethrown.
                sb_Output = new StringBuilder(100);
                sb_Output.Append("<ERROR><MESSAGE>");
                sb_Output.Append(e.Message);
                sb_Output.Append("</MESSAGE></ERROR>");
                return sb_Output.ToString();
            }
        }//End of public string ConvertStdNumberToDisplayFormat(ref string NumberToConvert)

        #endregion

        #region "ConvertDisplayNumberToStdFormat"
        /// <summary>
        /// Parses a display-format number with the currency style of CurrentUICulture, accepting
        /// group separators, a currency symbol and parenthesised negatives, and writes the parsed
        /// double back through the ref parameter.
        /// </summary>
        public string ConvertDisplayNumberToStdFormat(ref string ValueToConvert)
        {
            StringBuilder sb_Output = null;
            double doub_Number = 0;
            bool boo_IsNumber = false;
            try
            {
                sb_Output = new StringBuilder(100);
                // Empty input skips parsing, so it is reported as not a valid number.
                if (!string.IsNullOrEmpty(ValueToConvert))
                    boo_IsNumber = double.TryParse(ValueToConvert, NumberStyles.Currency, CultureInfo.GetCultureInfo(CurrentUICulture), out doub_Number);
                if (boo_IsNumber)
                {
                    // double.ToString uses the thread's CurrentCulture, so the result has a '.'
                    // decimal only when that culture uses '.'. Example: "1.234,5" parsed under a
                    // ',' culture becomes 1234.5.
                    ValueToConvert = doub_Number.ToString();
                }
                else
                {
                    sb_Output.Append("<ERROR><MESSAGE>");
                    sb_Output.Append("Not a valid number");
                    sb_Output.Append("</MESSAGE></ERROR>");
                }
                return sb_Output.ToString();

            }
            catch (Exception e)
            {
                sb_Output = new StringBuilder(100);
                sb_Output.Append("<ERROR><MESSAGE>");
                sb_Output.Append(e.Message);
                sb_Output.Append("</MESSAGE></ERROR>");
                return sb_Output.ToString();
            }
        }//End ConvertDisplayNumberToStdFormat
        #endregion

        #region "ConvertStdNumberToEditableDisplayFormat"
        /// <summary>
        /// Only swaps '.' for the float decimal separator after validation, with no grouping or
        /// rounding. Example: "1234.5" with ',' becomes "1234,5".
        /// </summary>
        public string ConvertStdNumberToEditableDisplayFormat(ref string ValueToConvert)
        {
            StringBuilder sb_Output = null;
            try
            {
                sb_Output = new StringBuilder(100);
                if (!string.IsNullOrEmpty(ValueToConvert)
                    && ALCommon.ValidateFieldValue("FLOAT", ValueToConvert))
                {
                    // Every '.' is replaced, so the input is expected to contain only its decimal
                    // point and no group separators.
                    if (ColumnFloatDecimalSeparator != ".")
                    {
                        //Replace the decimal separator of the number if its not same.
                        ValueToConvert = ValueToConvert.Replace(".", ColumnFloatDecimalSeparator);
                    }
                }
                else
                {
                    sb_Output.Append("<ERROR><MESSAGE>");
                    sb_Output.Append("Not a valid number");
                    sb_Output.Append("</MESSAGE></ERROR>");
                }
                return sb_Output.ToString();
            }
            catch (Exception e)
            {
                sb_Output = new StringBuilder(100);
                sb_Output.Append("<ERROR><MESSAGE>");
                sb_Output.Append(e.Message);
                sb_Output.Append("</MESSAGE></ERROR>");
                return sb_Output.ToString();
            }
        }//End ConvertStdNumberToEditableDisplayFormat
        #endregion

        #region "ConvertRODisplayToEditableDisplayFormat"
        /// <summary>
        /// Parses a read-only display value as ConvertDisplayNumberToStdFormat does, then swaps '.'
        /// for the float decimal separator, dropping group separators. Example: "1.234,50" becomes
        /// "1234,5" because the double loses the trailing zero.
        /// </summary>
        public string ConvertRODisplayToEditableDisplayFormat(ref string ValueToConvert)
        {
            StringBuilder sb_Output = null;
            double doub_Number = 0;
            bool boo_IsNumber = false;
            try
            {
                sb_Output = new StringBuilder(100);
                if (!string.IsNullOrEmpty(ValueToConvert))
                    boo_IsNumber = double.TryParse(ValueToConvert, NumberStyles.Currency, CultureInfo.GetCultureInfo(CurrentUICulture), out doub_Number);
                if (boo_IsNumber)
                {
                    // The intermediate string comes from double.ToString in the thread's
                    // CurrentCulture before the '.' replacement.
                    ValueToConvert = doub_Number.ToString();
                    if (ColumnFloatDecimalSeparator != ".")
                    {
                        //Replace the decimal separator of the number if its not same.
                        ValueToConvert = ValueToConvert.Replace(".", ColumnFloatDecimalSeparator);
                    }
                }
                else
                {
                    sb_Output.Append("<ERROR><MESSAGE>");
                    sb_Output.Append("Not a valid number");
                    sb_Output.Append("</MESSAGE></ERROR>");
                }
                return sb_Output.ToString();
            }
            catch (Exception e)
            {
                sb_Output = new StringBuilder(100);
                sb_Output.Append("<ERROR><MESSAGE>");
                sb_Output.Append(e.Message);
                sb_Output.Append("</MESSAGE></ERROR>");
                return sb_Output.ToString();
            }
        }//End ConvertRODisplayToEditableDisplayFormat
        #endregion

        #region "Copy"
        /// <summary>
        /// MemberwiseClone gives a shallow copy, but every field is a string, so changing a
        /// property on the copy does not affect the original.
        /// </summary>
        public Localization Copy()
        {
            return (Localization)this.MemberwiseClone();
        }
        #endregion

    }
}
