using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Framework;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALUtilityWS.asmx: unique ids, and the stored files of objects.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "UtilitySoap", Namespace = WebServiceNamespace.Value)]
    public class Utility : WebService
    {
        public ALServiceHeader ALServiceHeaderValue;

        /// <summary>
        /// The next unique id (019 UniqueID).
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetNextID(ref UInt64 NextID)
        {
            OMError objError = ALCommon.GenerateUniqueID(ref NextID);
            return objError == null ? null : objError.Serialize(true);
        }

        /// <summary>
        /// Fills each FILE of &lt;FILESYSTEM ObjectID='…'&gt; with the stored file's details, PATH among them.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetFile(ref string FileXML)
        {
            return new OMInterface(ALServiceHeaderValue.UserID, ALServiceHeaderValue.Language, ALServiceHeaderValue.TenantName).GetFiles(ref FileXML);
        }
    }
}
