using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// The engines' error collection: 003's ALErrorCommon with the forms the engines call (an ADDITIONALINFO
    /// dictionary, no detail at all, an exception or node alone) and the two static builders.
    /// </summary>
    public class ALEngineError : ALErrorCommon
    {
        /// <summary>
        /// Code, namespace and function, with an optional detail: a message (string), an Exception or an extra
        /// XmlNode. Written with object so that a bare null is one call.
        /// </summary>
        public bool AppendError(string ErrorCode, string NamespaceHierarchy, string FunctionName, object Detail = null)
        {
            if (Detail is string)
            {
                return base.AppendError(ErrorCode, NamespaceHierarchy, FunctionName, (string)Detail);
            }
            return base.AppendError(ErrorCode, NamespaceHierarchy, FunctionName, Detail as XmlNode, Detail as Exception, null);
        }

        /// <summary>
        /// As the base form with extra information, plus AdditionalInfo written as
        /// &lt;ADDITIONALINFO&gt;&lt;KEY&gt;value&lt;/KEY&gt;…&lt;/ADDITIONALINFO&gt;.
        /// </summary>
        public bool AppendError(string ErrorCode, string NamespaceHierarchy, string FunctionName, XmlNode ExtraInformation,
            StringDictionary AdditionalInfo, Exception ExceptionObj = null, string InnerXML = null)
        {
            XmlDocument objDoc = new XmlDocument();
            XmlDocumentFragment objExtra = objDoc.CreateDocumentFragment();
            XmlNode objInfo = null;
            if (ExtraInformation != null)
            {
                objExtra.AppendChild(objDoc.ImportNode(ExtraInformation, true));
            }
            if (AdditionalInfo != null)
            {
                objInfo = objExtra.AppendChild(objDoc.CreateElement("ADDITIONALINFO"));
                foreach (DictionaryEntry objEntry in AdditionalInfo)
                {
                    objInfo.AppendChild(objDoc.CreateElement(objEntry.Key.ToString().ToUpper())).InnerText = Convert.ToString(objEntry.Value);
                }
            }
            return base.AppendError(ErrorCode, NamespaceHierarchy, FunctionName, objExtra.HasChildNodes ? objExtra : null, ExceptionObj, InnerXML);
        }

        /// <summary>
        /// The error collection XML for an exception.
        /// </summary>
        public static string PrepareExceptionXML(Exception ExceptionObj)
        {
            ALEngineError objError = new ALEngineError();
            objError.AppendError("EXCEPTION_OCCURED", ExceptionObj.TargetSite == null ? "" : Convert.ToString(ExceptionObj.TargetSite.DeclaringType),
                ExceptionObj.TargetSite == null ? "" : ExceptionObj.TargetSite.Name, ExceptionObj, null);
            return objError.ErrorCollectionXML;
        }

        /// <summary>
        /// The error collection XML for an error text: an error XML (such as OMInterface's) goes in as the inner
        /// error, under its own ERRORCODE; plain text becomes the message.
        /// </summary>
        public static string PrepareErrorXML(string ErrorXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objDoc = new XmlDocument();
            XmlNode objCode = null;
            try
            {
                objDoc.XmlResolver = null;
                objDoc.LoadXml(ErrorXML);
                objCode = objDoc.SelectSingleNode("//ERRORCODE");
                objError.AppendError(objCode == null ? "ERROR" : objCode.InnerText, "ALEngineError", "PrepareErrorXML", null, ErrorXML);
            }
            catch (XmlException)
            {
                objError.AppendError("ERROR", "ALEngineError", "PrepareErrorXML", (object)ErrorXML);
            }
            return objError.ErrorCollectionXML;
        }
    }
}
