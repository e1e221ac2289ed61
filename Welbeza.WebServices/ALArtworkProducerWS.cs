/*
 * Calls the artwork producer SOAP service: the client class turns each method call into one
 * document-style request and unpacks the reply, and the header class carries the session. Every
 * method sends the object in ALServiceHeaderValue as a SOAP header, so a caller sets Url and that
 * field before the first call and can reuse both afterwards. Invoke hands back an object array
 * whose first item is the method's status string and whose later items are the ref and out
 * parameters in declaration order; each method casts those items back to its declared types.
 */
namespace Welbeza.WebServices.ALArtworkProducerWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of ALServices/ALArtworkProducerWS.asmx, the artwork producer service; each method is the artwork engine's method of the same name (overloads carry a MessageName).
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALArtworkProducerWS").
    /// </summary>
    [WebServiceBinding(Name = "ALArtworkProducerWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALArtworkProducerWS : SoapHttpClientProtocol
    {
        /// <summary>
        /// The SOAPAction and the request and response namespaces are all built from this one
        /// constant; for LogError, the action is this namespace followed by LogError. It must equal
        /// the namespace the service declares, or the service cannot match requests to its methods.
        /// </summary>
        private const string Ns = WebServiceNamespace.Value;

        /// <summary>
        /// Each method's SoapHeader attribute names this member, so the header is read from here on
        /// every call. The string in those attributes must match this field's name exactly, and
        /// renaming one without the other breaks the proxy. The values present at call time are the
        /// ones sent, so changing them between calls changes the session that later calls carry.
        /// </summary>
        public ALServiceHeader ALServiceHeaderValue;

        /// <summary>
        /// A method with no ref or out parameters sends its arguments and reads back only the first
        /// reply item, the status string. ErrorTypeValue goes out through XML serialization of the
        /// enum, which writes the member's name, so renaming an ErrorType member changes what the
        /// service receives.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "LogError", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string LogError(string ApplicationName, string ErrorMessage, Welbeza.ErrorType ErrorTypeValue, string ContainerID, string RelationshipName)
        {
            return (string)this.Invoke("LogError", new object[] { ApplicationName, ErrorMessage, ErrorTypeValue, ContainerID, RelationshipName })[0];
        }

        /// <summary>
        /// ReorderXML is both sent and received: the caller's value goes out as the only request
        /// item and is then overwritten by the reply's copy.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ObjectReordering", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ObjectReordering(ref string ReorderXML)
        {
            // results[0] is the status and results[1] is the returned ReorderXML. The indexes
            // follow parameter order, so adding a ref or out parameter ahead of another one shifts
            // every later index.
            object[] results = this.Invoke("ObjectReordering", new object[] { ReorderXML });
            ReorderXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// An out parameter is not part of the request. Only SectionPath is sent, and SectionID is
        /// read from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateSectionOnPath", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateSectionOnPath(string SectionPath, out ulong SectionID)
        {
            object[] results = this.Invoke("CreateSectionOnPath", new object[] { SectionPath });
            // The cast unboxes the second item. This works because the proxy declares SectionID as
            // ulong, so the serializer builds a ulong for that reply element.
            SectionID = (ulong)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The four inputs go out in parameter order, with BookTaxonomy written as an XML boolean.
        /// OptionsXML takes the reply's second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetOption", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetOption(string TagName, string TagConfiguration, string TaxonomyDataXML, bool BookTaxonomy, out string OptionsXML)
        {
            object[] results = this.Invoke("GetOption", new object[] { TagName, TagConfiguration, TaxonomyDataXML, BookTaxonomy });
            OptionsXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// ArtworkXML is replaced by the reply's copy whenever Invoke returns, whatever the status
        /// string says. If Invoke throws, the assignment never runs and the caller keeps the value
        /// it passed.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateArtwork(ref string ArtworkXML)
        {
            object[] results = this.Invoke("CreateArtwork", new object[] { ArtworkXML });
            ArtworkXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This is the same exchange as CreateArtwork under its own action name: ArtworkXML goes
        /// out and is overwritten by the service's version.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateBlankArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateBlankArtwork(ref string ArtworkXML)
        {
            object[] results = this.Invoke("CreateBlankArtwork", new object[] { ArtworkXML });
            ArtworkXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Five strings are sent. FilePath is not sent; after the call it holds the reply's second
        /// item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateArtwork_HTML", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateArtwork_HTML(string ArtworkID, string ArtworkName, string FormatID, string SolutionName, string JobType, out string FilePath)
        {
            object[] results = this.Invoke("CreateArtwork_HTML", new object[] { ArtworkID, ArtworkName, FormatID, SolutionName, JobType });
            FilePath = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This form is sent under the plain name CopyArtwork. The overload below needs a different
        /// message name because SOAP operations are told apart by name, not by their parameter
        /// lists.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CopyArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CopyArtwork(string ArtworkID, string NewArtworkName)
        {
            return (string)this.Invoke("CopyArtwork", new object[] { ArtworkID, NewArtworkName })[0];
        }

        /// <summary>
        /// WebMethod's MessageName, the action, and the explicit request and response element names
        /// make this overload travel as CopyArtwork1, with a CopyArtwork1Response reply. Invoke
        /// looks up the call's mapping by that message name, so the name passed to it must be
        /// CopyArtwork1 as well.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [WebMethod(MessageName = "CopyArtwork1")]
        [SoapDocumentMethod(Ns + "CopyArtwork1", RequestNamespace = Ns, ResponseNamespace = Ns, RequestElementName = "CopyArtwork1", ResponseElementName = "CopyArtwork1Response")]
        public string CopyArtwork(string ArtworkID, string NewArtworkName, string NewFormatId, out ulong NewArtworkID)
        {
            // Three strings are sent, and NewArtworkID is unboxed as a ulong from the second reply
            // item.
            object[] results = this.Invoke("CopyArtwork1", new object[] { ArtworkID, NewArtworkName, NewFormatId });
            NewArtworkID = (ulong)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The ID list goes out as one string and is not parsed or checked here; its format is left
        /// to the service.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteArtworks", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteArtworks(string ArtworkIDList)
        {
            return (string)this.Invoke("DeleteArtworks", new object[] { ArtworkIDList })[0];
        }

        /// <summary>
        /// ResultSize goes out as an int after InputXML. The list comes back in ArtworkList and the
        /// status in the first item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetArtworks", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetArtworks(string InputXML, int ResultSize, out string ArtworkList)
        {
            object[] results = this.Invoke("GetArtworks", new object[] { InputXML, ResultSize });
            ArtworkList = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The filter and field collection are passed as they are, and the list arrives as the
        /// second reply item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllArtworks", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllArtworks(string FilterXML, string FieldCollectionXML, out string ArtworkListXML)
        {
            object[] results = this.Invoke("GetAllArtworks", new object[] { FilterXML, FieldCollectionXML });
            ArtworkListXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The search input is sent as one string, and the output is read from the reply's second
        /// item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetArtworkDetails_NSearch", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetArtworkDetails_NSearch(string NSearchInputXML, out string NSearchOutputXML)
        {
            object[] results = this.Invoke("GetArtworkDetails_NSearch", new object[] { NSearchInputXML });
            NSearchOutputXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// ArtworkID is declared as a string here, so it is sent as text rather than as a number.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetTagValuesForArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetTagValuesForArtwork(string ArtworkID, out string TagValuesXML)
        {
            object[] results = this.Invoke("GetTagValuesForArtwork", new object[] { ArtworkID });
            TagValuesXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The whole ArtworkHTML travels in the request body; only the status string comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "SaveArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SaveArtwork(string ArtworkID, string ArtworkHTML)
        {
            return (string)this.Invoke("SaveArtwork", new object[] { ArtworkID, ArtworkHTML })[0];
        }

        /// <summary>
        /// VerifyCache goes out as a boolean after ArtworkXML, following parameter order. Besides
        /// the status, only ArtworkXML comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateArtwork(ref string ArtworkXML, bool VerifyCache)
        {
            object[] results = this.Invoke("UpdateArtwork", new object[] { ArtworkXML, VerifyCache });
            ArtworkXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This overload travels as UpdateArtwork1. ArtworkID and the element value XML are sent,
        /// and TextAndGraphicElementValueXML is then replaced by the reply's copy.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [WebMethod(MessageName = "UpdateArtwork1")]
        [SoapDocumentMethod(Ns + "UpdateArtwork1", RequestNamespace = Ns, ResponseNamespace = Ns, RequestElementName = "UpdateArtwork1", ResponseElementName = "UpdateArtwork1Response")]
        public string UpdateArtwork(string ArtworkID, ref string TextAndGraphicElementValueXML)
        {
            object[] results = this.Invoke("UpdateArtwork1", new object[] { ArtworkID, TextAndGraphicElementValueXML });
            TextAndGraphicElementValueXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// All five inputs are sent, and OptionsPopulated is unboxed as a bool from the second
        /// reply item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "AutoPopulateOptions", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string AutoPopulateOptions(string ArtworkID, string TextElementFilterXML, string TaxonomyDataXML, bool IsRelatedToBook, string OptionMode, out bool OptionsPopulated)
        {
            object[] results = this.Invoke("AutoPopulateOptions", new object[] { ArtworkID, TextElementFilterXML, TaxonomyDataXML, IsRelatedToBook, OptionMode });
            OptionsPopulated = (bool)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Four inputs are sent; unlike AutoPopulateOptions, there is no element filter.
        /// IsJobStamped is unboxed from the reply's second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "PopulateOptionsAndGenerateArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string PopulateOptionsAndGenerateArtwork(string ArtworkID, string TaxonomyDataXML, bool IsRelatedToBook, string OptionMode, out bool IsJobStamped)
        {
            object[] results = this.Invoke("PopulateOptionsAndGenerateArtwork", new object[] { ArtworkID, TaxonomyDataXML, IsRelatedToBook, OptionMode });
            IsJobStamped = (bool)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// UpdatedList is ref, so the caller's value is sent as the fourth request item and then
        /// overwritten by the reply's second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateArtworkForDAMChanges", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateArtworkForDAMChanges(string ArtworkID, string TaxonomyDataXML, bool IsRelatedToBook, ref string UpdatedList)
        {
            object[] results = this.Invoke("UpdateArtworkForDAMChanges", new object[] { ArtworkID, TaxonomyDataXML, IsRelatedToBook, UpdatedList });
            UpdatedList = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Only ArtworkID and JobType are sent, and the status string is the only result.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GenerateReadyToUseArtwork", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GenerateReadyToUseArtwork(string ArtworkID, string JobType)
        {
            return (string)this.Invoke("GenerateReadyToUseArtwork", new object[] { ArtworkID, JobType })[0];
        }

        /// <summary>
        /// A single ID goes out and only the status comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "PrepareArtworkCache", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string PrepareArtworkCache(string ArtworkID)
        {
            return (string)this.Invoke("PrepareArtworkCache", new object[] { ArtworkID })[0];
        }

        /// <summary>
        /// SolutionName is an argument of this call and is sent in the request body. It is separate
        /// from the header's SolutionName field.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "OpenIllustratorSession", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string OpenIllustratorSession(string ArtworkID, string SolutionName)
        {
            return (string)this.Invoke("OpenIllustratorSession", new object[] { ArtworkID, SolutionName })[0];
        }

        /// <summary>
        /// JobDetailsXML is sent and then replaced by the reply's copy, like the other create and
        /// update calls that take their XML by ref.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateArtworkJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateArtworkJob(ref string JobDetailsXML)
        {
            object[] results = this.Invoke("CreateArtworkJob", new object[] { JobDetailsXML });
            JobDetailsXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateArtworkJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateArtworkJob(ref string JobDetailsXML)
        {
            object[] results = this.Invoke("UpdateArtworkJob", new object[] { JobDetailsXML });
            JobDetailsXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// JobID is sent as an unsigned 64-bit number, and the details come back in
        /// ReturnJobDetailXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetArtworkJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetArtworkJob(ulong JobID, string FieldCollectionXML, out string ReturnJobDetailXML)
        {
            object[] results = this.Invoke("GetArtworkJob", new object[] { JobID, FieldCollectionXML });
            ReturnJobDetailXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// JobID is a string in this call. The collection XML is sent after it and is then replaced
        /// by the reply's copy.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateBatchArtworks", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateBatchArtworks(string JobID, ref string ArtworkCollectionXML)
        {
            object[] results = this.Invoke("CreateBatchArtworks", new object[] { JobID, ArtworkCollectionXML });
            ArtworkCollectionXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The page XML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateArtworkPage", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateArtworkPage(ref string ArtworkPageXML)
        {
            object[] results = this.Invoke("CreateArtworkPage", new object[] { ArtworkPageXML });
            ArtworkPageXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This call is sent under its own action name; the XML it sends is replaced by the reply's
        /// copy.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateArtworkPageWODefGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateArtworkPageWODefGroup(ref string ArtworkPageXML)
        {
            object[] results = this.Invoke("CreateArtworkPageWODefGroup", new object[] { ArtworkPageXML });
            ArtworkPageXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateArtworkPage", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateArtworkPage(ref string ArtworkPageXML)
        {
            object[] results = this.Invoke("UpdateArtworkPage", new object[] { ArtworkPageXML });
            ArtworkPageXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// ArtworkPageID goes out as a ulong, and the page comes back in ArtworkPageXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetArtworkPage", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetArtworkPage(ulong ArtworkPageID, string FieldCollectionXML, out string ArtworkPageXML)
        {
            object[] results = this.Invoke("GetArtworkPage", new object[] { ArtworkPageID, FieldCollectionXML });
            ArtworkPageXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Five values are sent in parameter order, with SourceEntityID as a ulong; the collection
        /// comes back as the second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetArtworkPages", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetArtworkPages(ulong SourceEntityID, string SourceEntityFieldName, string RelationshipName, string FilterXML, string FieldCollectionXML, out string ArtworkPagesCollectionXML)
        {
            object[] results = this.Invoke("GetArtworkPages", new object[] { SourceEntityID, SourceEntityFieldName, RelationshipName, FilterXML, FieldCollectionXML });
            ArtworkPagesCollectionXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Five values are sent, with ArtworkPageID as a ulong. MovedToArtworkPageID is read back
        /// as a string, not a ulong.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteArtworkPage", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteArtworkPage(ulong ArtworkPageID, ulong SourceEntityID, string SourceEntityName, string SourceEntityFieldName, string RelationshipName, out string MovedToArtworkPageID)
        {
            object[] results = this.Invoke("DeleteArtworkPage", new object[] { ArtworkPageID, SourceEntityID, SourceEntityName, SourceEntityFieldName, RelationshipName });
            MovedToArtworkPageID = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Both ref values are sent, as the third and fourth request items, and both are replaced
        /// from the reply: NewBookID from results[1] and BookDetails from results[2], following
        /// parameter order. The incoming NewBookID therefore travels to the service too.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CopyBook", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CopyBook(ulong BookID, string NewBookName, ref ulong NewBookID, ref string BookDetails)
        {
            object[] results = this.Invoke("CopyBook", new object[] { BookID, NewBookName, NewBookID, BookDetails });
            NewBookID = (ulong)results[1];
            BookDetails = (string)results[2];
            return (string)results[0];
        }

        /// <summary>
        /// The collection goes out as one string, and only the status comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteBooks", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteBooks(string BookCollectionXML)
        {
            return (string)this.Invoke("DeleteBooks", new object[] { BookCollectionXML })[0];
        }

        /// <summary>
        /// BookID is a ulong here, while PopulateOptionsAndGenerateBook and
        /// UpdateBookWithDAMChanges take it as a string. Each call sends it as the type it
        /// declares.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GenerateBook", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GenerateBook(ulong BookID, string JobType, string JobSubType)
        {
            return (string)this.Invoke("GenerateBook", new object[] { BookID, JobType, JobSubType })[0];
        }

        /// <summary>
        /// BookXML is passed by value, so unlike the ref update calls, the caller's string is never
        /// changed by this call.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateBook", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateBook(string BookXML)
        {
            return (string)this.Invoke("UpdateBook", new object[] { BookXML })[0];
        }

        /// <summary>
        /// Three values are sent, and IsJobStamped comes back as a bool from the second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "PopulateOptionsAndGenerateBook", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string PopulateOptionsAndGenerateBook(string BookID, string TaxonomyDataXML, string OptionMode, out bool IsJobStamped)
        {
            object[] results = this.Invoke("PopulateOptionsAndGenerateBook", new object[] { BookID, TaxonomyDataXML, OptionMode });
            IsJobStamped = (bool)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// UpdatedList is sent as the third request item and replaced by the reply's second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateBookWithDAMChanges", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateBookWithDAMChanges(string BookID, string TaxonomyDataXML, ref string UpdatedList)
        {
            object[] results = this.Invoke("UpdateBookWithDAMChanges", new object[] { BookID, TaxonomyDataXML, UpdatedList });
            UpdatedList = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Both arguments go out as strings, and the status is the only result.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteSpreads", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteSpreads(string BookID, string SpreadCollectionXML)
        {
            return (string)this.Invoke("DeleteSpreads", new object[] { BookID, SpreadCollectionXML })[0];
        }

        /// <summary>
        /// The spread IDs go out as one string; they are passed through without being split or
        /// checked.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ReorderSpreads", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ReorderSpreads(string BookID, string CommaSepratedSpreadIDs)
        {
            return (string)this.Invoke("ReorderSpreads", new object[] { BookID, CommaSepratedSpreadIDs })[0];
        }

        /// <summary>
        /// The list travels as one string; only the status comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ExcludeSpreads", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ExcludeSpreads(string SpreadList)
        {
            return (string)this.Invoke("ExcludeSpreads", new object[] { SpreadList })[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "IncludeSpreads", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string IncludeSpreads(string SpreadList)
        {
            return (string)this.Invoke("IncludeSpreads", new object[] { SpreadList })[0];
        }

        /// <summary>
        /// Two lists go out in order, spreads first and then artworks.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ResetSpreadsAndArtworks", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ResetSpreadsAndArtworks(string SpreadList, string ArtworkList)
        {
            return (string)this.Invoke("ResetSpreadsAndArtworks", new object[] { SpreadList, ArtworkList })[0];
        }

        /// <summary>
        /// CampaignXML is sent and then replaced by the reply's copy.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateCampaign", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateCampaign(ref string CampaignXML)
        {
            object[] results = this.Invoke("CreateCampaign", new object[] { CampaignXML });
            CampaignXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateCampaign", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateCampaign(ref string CampaignXML)
        {
            object[] results = this.Invoke("UpdateCampaign", new object[] { CampaignXML });
            CampaignXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// CampaignID goes out as a ulong, and the campaign comes back in ReturnCampaignDetailsXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetCampaign", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetCampaign(ulong CampaignID, string FieldCollectionXML, out string ReturnCampaignDetailsXML)
        {
            object[] results = this.Invoke("GetCampaign", new object[] { CampaignID, FieldCollectionXML });
            ReturnCampaignDetailsXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The ID list is sent as one string under the action DeleteCampaign.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteCampaign", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteCampaign(string CampaignIDList)
        {
            return (string)this.Invoke("DeleteCampaign", new object[] { CampaignIDList })[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateDesign", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateDesign(ref string DesignXML)
        {
            object[] results = this.Invoke("CreateDesign", new object[] { DesignXML });
            DesignXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// DesignXML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateDesign", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateDesign(ref string DesignXML)
        {
            object[] results = this.Invoke("UpdateDesign", new object[] { DesignXML });
            DesignXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// DesignID goes out as a ulong, and the details come back as the second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetDesign", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetDesign(ulong DesignID, string FieldCollectionXML, out string ReturnDesignDetailsXML)
        {
            object[] results = this.Invoke("GetDesign", new object[] { DesignID, FieldCollectionXML });
            ReturnDesignDetailsXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Whatever string the parameter holds is sent unchanged.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteDesigns", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteDesigns(string DesignID)
        {
            return (string)this.Invoke("DeleteDesigns", new object[] { DesignID })[0];
        }

        /// <summary>
        /// ElementGroupXML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateElementGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateElementGroup(ref string ElementGroupXML)
        {
            object[] results = this.Invoke("CreateElementGroup", new object[] { ElementGroupXML });
            ElementGroupXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateElementGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateElementGroup(ref string ElementGroupXML)
        {
            object[] results = this.Invoke("UpdateElementGroup", new object[] { ElementGroupXML });
            ElementGroupXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Three values go out, with the ID as a ulong; the group comes back in ReturnGroupXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetElementGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetElementGroup(ulong ElementGroupID, string FilterXML, string FieldCollectionXML, out string ReturnGroupXML)
        {
            object[] results = this.Invoke("GetElementGroup", new object[] { ElementGroupID, FilterXML, FieldCollectionXML });
            ReturnGroupXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This form selects groups by a source field, value and relationship, all sent as strings;
        /// the overload below uses a page ID instead.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllElementGroups", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllElementGroups(string SourceFieldName, string SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string GroupListXML)
        {
            object[] results = this.Invoke("GetAllElementGroups", new object[] { SourceFieldName, SourceFieldValue, RelationshipName, FilterXML, FieldCollectionXML });
            GroupListXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This overload travels as GetAllElementGroups1. ArtworkPageID goes out as a ulong with
        /// the field collection, and the list comes back in ElementGroupListXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [WebMethod(MessageName = "GetAllElementGroups1")]
        [SoapDocumentMethod(Ns + "GetAllElementGroups1", RequestNamespace = Ns, ResponseNamespace = Ns, RequestElementName = "GetAllElementGroups1", ResponseElementName = "GetAllElementGroups1Response")]
        public string GetAllElementGroups(ulong ArtworkPageID, string FieldCollectionXML, out string ElementGroupListXML)
        {
            object[] results = this.Invoke("GetAllElementGroups1", new object[] { ArtworkPageID, FieldCollectionXML });
            ElementGroupListXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Two strings are sent, and the result comes back as the second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetDefaultElementGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetDefaultElementGroup(string FilterXML, string FieldCollectionXML, out string ReturnDefaultGroupXML)
        {
            object[] results = this.Invoke("GetDefaultElementGroup", new object[] { FilterXML, FieldCollectionXML });
            ReturnDefaultGroupXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Five strings are sent in parameter order, and the element list comes back in
        /// ElementListXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllElements", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllElements(string ElementType, string SourceFieldName, string SourceFieldValue, string RelationShipName, string InputXML, out string ElementListXML)
        {
            object[] results = this.Invoke("GetAllElements", new object[] { ElementType, SourceFieldName, SourceFieldValue, RelationShipName, InputXML });
            ElementListXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Five values are sent, with only ElementGroupID as a ulong; only the status comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteElementGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteElementGroup(ulong ElementGroupID, string SourceName, string SourceFieldName, string SourceFieldValue, string RelationshipName)
        {
            return (string)this.Invoke("DeleteElementGroup", new object[] { ElementGroupID, SourceName, SourceFieldName, SourceFieldValue, RelationshipName })[0];
        }

        /// <summary>
        /// The search input is sent, and the output is read from the second reply item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetElementGroup_NSearch", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetElementGroup_NSearch(string NSearchInputXML, out string NSearchOutputXML)
        {
            object[] results = this.Invoke("GetElementGroup_NSearch", new object[] { NSearchInputXML });
            NSearchOutputXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Two ID lists go out as strings and the two group IDs as ulongs, in this order: text
        /// list, graphic list, current group, new group.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "MoveElements", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string MoveElements(string TextElementIDList, string GraphicElementIDList, ulong CurrentGroupID, ulong NewGroupID)
        {
            return (string)this.Invoke("MoveElements", new object[] { TextElementIDList, GraphicElementIDList, CurrentGroupID, NewGroupID })[0];
        }

        /// <summary>
        /// FormatXML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateFormat", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateFormat(ref string FormatXML)
        {
            object[] results = this.Invoke("CreateFormat", new object[] { FormatXML });
            FormatXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This call is sent under its own action name; FormatXML is replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateFormatWODefPageAndGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateFormatWODefPageAndGroup(ref string FormatXML)
        {
            object[] results = this.Invoke("CreateFormatWODefPageAndGroup", new object[] { FormatXML });
            FormatXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// FormatXML is ref and FormatStatus is out, so only FormatXML is sent. The reply holds the
        /// status string, then FormatXML, then FormatStatus, at indexes 0, 1 and 2.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateFormat_HTML", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateFormat_HTML(ref string FormatXML, out string FormatStatus)
        {
            object[] results = this.Invoke("CreateFormat_HTML", new object[] { FormatXML });
            FormatXML = (string)results[1];
            FormatStatus = (string)results[2];
            return (string)results[0];
        }

        /// <summary>
        /// UpdateCache follows FormatXML in the request, and FormatXML is replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateFormat", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateFormat(ref string FormatXML, bool UpdateCache)
        {
            object[] results = this.Invoke("UpdateFormat", new object[] { FormatXML, UpdateCache });
            FormatXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This works like UpdateFormat, with FormatStatus added as a third reply item at
        /// results[2].
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateFormat_HTML", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateFormat_HTML(ref string FormatXML, bool UpdateCache, out string FormatStatus)
        {
            object[] results = this.Invoke("UpdateFormat_HTML", new object[] { FormatXML, UpdateCache });
            FormatXML = (string)results[1];
            FormatStatus = (string)results[2];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllFormats", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllFormats(string FilterXML, string FieldCollectionXML, out string FormatListXML)
        {
            object[] results = this.Invoke("GetAllFormats", new object[] { FilterXML, FieldCollectionXML });
            FormatListXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// FieldCollectionXML is ref, so it is sent and also replaced, from results[1];
        /// FormatDetailsXML comes from results[2]. A caller that reuses the same field collection
        /// string afterwards gets the service's returned version.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetFormat", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetFormat(string FormatID, ref string FieldCollectionXML, out string FormatDetailsXML)
        {
            object[] results = this.Invoke("GetFormat", new object[] { FormatID, FieldCollectionXML });
            FieldCollectionXML = (string)results[1];
            FormatDetailsXML = (string)results[2];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteFormat", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteFormat(string FormatIDList)
        {
            return (string)this.Invoke("DeleteFormat", new object[] { FormatIDList })[0];
        }

        /// <summary>
        /// The search input is sent, and the result comes back in FormatDetailsXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "SearchFormatElements", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SearchFormatElements(string NSearchInputXML, out string FormatDetailsXML)
        {
            object[] results = this.Invoke("SearchFormatElements", new object[] { NSearchInputXML });
            FormatDetailsXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This form sends only the element XML; the overload below adds the group and source to
        /// the request.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateGraphicElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateGraphicElement(ref string GraphicElementXML)
        {
            object[] results = this.Invoke("CreateGraphicElement", new object[] { GraphicElementXML });
            GraphicElementXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This overload travels as CreateGraphicElement1. Four strings and the element XML are
        /// sent, and GraphicElementXML is replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [WebMethod(MessageName = "CreateGraphicElement1")]
        [SoapDocumentMethod(Ns + "CreateGraphicElement1", RequestNamespace = Ns, ResponseNamespace = Ns, RequestElementName = "CreateGraphicElement1", ResponseElementName = "CreateGraphicElement1Response")]
        public string CreateGraphicElement(string ElementGroupID, string SourceFieldName, string SourceFieldValue, string RelationShipName, ref string GraphicElementXML)
        {
            object[] results = this.Invoke("CreateGraphicElement1", new object[] { ElementGroupID, SourceFieldName, SourceFieldValue, RelationShipName, GraphicElementXML });
            GraphicElementXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateGraphicElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateGraphicElement(ref string GraphicElementXML)
        {
            object[] results = this.Invoke("UpdateGraphicElement", new object[] { GraphicElementXML });
            GraphicElementXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// GraphicElementID goes out as a ulong, and the details return in the second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetGraphicElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetGraphicElement(ulong GraphicElementID, string FieldCollectionXML, out string ReturnGraphicElementDetailsXML)
        {
            object[] results = this.Invoke("GetGraphicElement", new object[] { GraphicElementID, FieldCollectionXML });
            ReturnGraphicElementDetailsXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The ID list is sent as one string.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteGraphicElements", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteGraphicElements(string GraphicElementIDList)
        {
            return (string)this.Invoke("DeleteGraphicElements", new object[] { GraphicElementIDList })[0];
        }

        /// <summary>
        /// Only GraphicElementID is sent. SectionID is unboxed as a ulong from results[1], and
        /// SectionPath is taken from results[2].
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateSectionForGraphicElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateSectionForGraphicElement(string GraphicElementID, out ulong SectionID, out string SectionPath)
        {
            object[] results = this.Invoke("CreateSectionForGraphicElement", new object[] { GraphicElementID });
            SectionID = (ulong)results[1];
            SectionPath = (string)results[2];
            return (string)results[0];
        }

        /// <summary>
        /// JobDetailsXML is the fourth request item and is replaced by the reply's second item.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "StampMediaJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string StampMediaJob(string FormatID, string ArtworkID, string SolutionName, ref string JobDetailsXML)
        {
            object[] results = this.Invoke("StampMediaJob", new object[] { FormatID, ArtworkID, SolutionName, JobDetailsXML });
            JobDetailsXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// MediaJobStatus is ref, so whatever the caller holds is sent with the job ID before the
        /// reply's value overwrites it.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetMediaJobStatus", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetMediaJobStatus(string MediaJobID, ref string MediaJobStatus)
        {
            object[] results = this.Invoke("GetMediaJobStatus", new object[] { MediaJobID, MediaJobStatus });
            MediaJobStatus = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Only the job ID is sent.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CancelMediaJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CancelMediaJob(string MediaJobID)
        {
            return (string)this.Invoke("CancelMediaJob", new object[] { MediaJobID })[0];
        }

        /// <summary>
        /// SetCollectionXML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateSetCollection", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateSetCollection(ref string SetCollectionXML)
        {
            object[] results = this.Invoke("CreateSetCollection", new object[] { SetCollectionXML });
            SetCollectionXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateSetCollection", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateSetCollection(ref string SetCollectionXML)
        {
            object[] results = this.Invoke("UpdateSetCollection", new object[] { SetCollectionXML });
            SetCollectionXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The ID goes out as a ulong, and the collection comes back in SetCollectionXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetSetCollection", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetSetCollection(ulong SetCollectionID, string FieldCollectionXML, out string SetCollectionXML)
        {
            object[] results = this.Invoke("GetSetCollection", new object[] { SetCollectionID, FieldCollectionXML });
            SetCollectionXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// SourceFieldValue is a ulong in this call, while GetAllElementGroups takes its source
        /// value as a string. Five values go out in parameter order.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetSetCollections", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetSetCollections(string SourceFieldName, ulong SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            object[] results = this.Invoke("GetSetCollections", new object[] { SourceFieldName, SourceFieldValue, RelationshipName, FilterXML, FieldCollectionXML });
            SetCollectionXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This overload travels as GetSetCollections1 and sends only the filter and the field
        /// collection.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [WebMethod(MessageName = "GetSetCollections1")]
        [SoapDocumentMethod(Ns + "GetSetCollections1", RequestNamespace = Ns, ResponseNamespace = Ns, RequestElementName = "GetSetCollections1", ResponseElementName = "GetSetCollections1Response")]
        public string GetSetCollections(string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            object[] results = this.Invoke("GetSetCollections1", new object[] { FilterXML, FieldCollectionXML });
            SetCollectionXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The ID list is a string and SourceFieldValue is a ulong; only the status comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteSetCollections", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteSetCollections(string SetCollectionIDList, string SourceFieldName, ulong SourceFieldValue, string RelationshipName)
        {
            return (string)this.Invoke("DeleteSetCollections", new object[] { SetCollectionIDList, SourceFieldName, SourceFieldValue, RelationshipName })[0];
        }

        /// <summary>
        /// SetElementXML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateSetElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateSetElement(ref string SetElementXML)
        {
            object[] results = this.Invoke("CreateSetElement", new object[] { SetElementXML });
            SetElementXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateSetElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateSetElement(ref string SetElementXML)
        {
            object[] results = this.Invoke("UpdateSetElement", new object[] { SetElementXML });
            SetElementXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetSetElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetSetElement(ulong SetElementID, string FieldCollectionXML, out string SetElementXML)
        {
            // SetElementID goes out as a ulong, and the element is read from the second item.
            object[] results = this.Invoke("GetSetElement", new object[] { SetElementID, FieldCollectionXML });
            SetElementXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// FilterList is sent as a plain string in the first position.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetSetElements", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetSetElements(string FilterList, string FieldCollectionXML, out string SetElementXML)
        {
            object[] results = this.Invoke("GetSetElements", new object[] { FilterList, FieldCollectionXML });
            SetElementXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// SetXML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateSet", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateSet(ref string SetXML)
        {
            object[] results = this.Invoke("CreateSet", new object[] { SetXML });
            SetXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateSet", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateSet(ref string SetXML)
        {
            object[] results = this.Invoke("UpdateSet", new object[] { SetXML });
            SetXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This form selects by source field name, a ulong value and a relationship, plus the
        /// filter and field collection.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetSets", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetSets(string SourceFieldName, ulong SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string SetXML)
        {
            object[] results = this.Invoke("GetSets", new object[] { SourceFieldName, SourceFieldValue, RelationshipName, FilterXML, FieldCollectionXML });
            SetXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This overload travels as GetSets1 and sends only the filter and the field collection.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [WebMethod(MessageName = "GetSets1")]
        [SoapDocumentMethod(Ns + "GetSets1", RequestNamespace = Ns, ResponseNamespace = Ns, RequestElementName = "GetSets1", ResponseElementName = "GetSets1Response")]
        public string GetSets(string FilterXML, string FieldCollectionXML, out string SetXML)
        {
            object[] results = this.Invoke("GetSets1", new object[] { FilterXML, FieldCollectionXML });
            SetXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// Whatever string SetID holds is sent unchecked.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteSets", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteSets(string SetID)
        {
            return (string)this.Invoke("DeleteSets", new object[] { SetID })[0];
        }

        /// <summary>
        /// TextElementXML is sent and replaced from the reply.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateTextElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateTextElement(ref string TextElementXML)
        {
            object[] results = this.Invoke("CreateTextElement", new object[] { TextElementXML });
            TextElementXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateTextElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateTextElement(ref string TextElementXML)
        {
            object[] results = this.Invoke("UpdateTextElement", new object[] { TextElementXML });
            TextElementXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// TextElementID goes out as a ulong, and the element comes back in TextElementXML.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetTextElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetTextElement(ulong TextElementID, string FieldCollectionXML, out string TextElementXML)
        {
            object[] results = this.Invoke("GetTextElement", new object[] { TextElementID, FieldCollectionXML });
            TextElementXML = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// GroupID is a ulong here, and the fields come back in FieldList.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllTextElements", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllTextElements(ulong GroupID, string FieldCollectionXML, out string FieldList)
        {
            object[] results = this.Invoke("GetAllTextElements", new object[] { GroupID, FieldCollectionXML });
            FieldList = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// This plural form sends a list in one string; DeleteTextElement below sends a single
        /// ulong ID.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteTextElements", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteTextElements(string TextElementIDList)
        {
            return (string)this.Invoke("DeleteTextElements", new object[] { TextElementIDList })[0];
        }

        /// <summary>
        /// Only the ulong ID is sent.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteTextElement", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteTextElement(ulong TextElementID)
        {
            return (string)this.Invoke("DeleteTextElement", new object[] { TextElementID })[0];
        }

        /// <summary>
        /// TextAndGraphicElementList is ref: it is sent as the third item after GroupID and
        /// AssociationXML, and is then replaced from results[1].
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllTextAndGraphicElementsWithValue", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllTextAndGraphicElementsWithValue(string GroupID, string AssociationXML, ref string TextAndGraphicElementList)
        {
            object[] results = this.Invoke("GetAllTextAndGraphicElementsWithValue", new object[] { GroupID, AssociationXML, TextAndGraphicElementList });
            TextAndGraphicElementList = (string)results[1];
            return (string)results[0];
        }

        /// <summary>
        /// The value ID list travels as one string, and only the status comes back.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteTextElementValues", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteTextElementValues(string TextElementValueIDList)
        {
            return (string)this.Invoke("DeleteTextElementValues", new object[] { TextElementValueIDList })[0];
        }
    }

    /// <summary>
    /// The caller's session, sent with every call of the service.
    /// </summary>
    [XmlType(Namespace = WebServiceNamespace.Value)]
    [XmlRoot(Namespace = WebServiceNamespace.Value)]
    public class ALServiceHeader : SoapHeader
    {
        /// <summary>
        /// Fields left unset go out at their defaults: 0 for the two IDs, and null for the strings,
        /// which XML serialization leaves out of the header. The IDs are unsigned 64-bit, so any ID
        /// must fit in the range 0 to 18446744073709551615.
        /// </summary>
        public ulong SessionID;
        public ulong UserID;
        public string TenantName;
        public string Language;
        /// <summary>
        /// SolutionName goes with every call that carries this header. It stays null unless a
        /// caller sets it.
        /// </summary>
        public string SolutionName;
    }
}
