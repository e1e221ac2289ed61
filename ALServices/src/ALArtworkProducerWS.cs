/*
 * Exposes the artwork producer, artwork, job, book, campaign, design, element group, format,
 * graphic element, media job, set and text element engines as SOAP operations on one ASMX
 * endpoint. Every operation takes the same path: ASMX reads the incoming SOAP header into the
 * member named ALServiceHeaderValue, CheckSession runs, and then a new engine is built from the
 * inherited UserID, Language, TenantName, SolutionName and SessionID values. The arguments are
 * forwarded in order, and the engine's string result comes back unchanged. Engines built through
 * the private Engine helper get SessionID and SolutionName assigned after construction, while
 * ArtworkEngine, ArtworkJobEngine and Book receive both in their constructors. The class holds no
 * fields, so no state carries over from one request to the next.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.ArtworkProducerEngine;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALArtworkProducerWS.asmx: the artwork producer engines (007) for the header's session, user, tenant, language and
    /// solution; each method is the engine method of the same name (overloads carry a MessageName). Each returns what
    /// the engine returns: null on success, the error XML otherwise. A session that is not valid gets a SOAP fault
    /// WELBEZA_INVALID_SESSION.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "ALArtworkProducerWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALArtworkProducerWS : ALSessionService
    {
        /// <summary>
        /// ArtworkProducerCommon receives UserID, Language, TenantName and SolutionName in its
        /// constructor. Engine then adds SessionID and writes SolutionName again from the same
        /// inherited property, so both writes give it the same solution.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string LogError(string ApplicationName, string ErrorMessage, Welbeza.ErrorType ErrorTypeValue, string ContainerID, string RelationshipName)
        {
            // CheckSession comes before the engine is constructed, so the header's session is
            // checked before any engine code runs with the request's arguments.
            CheckSession();
            // All five arguments pass through as given, including the ErrorType enum value and the
            // container and relationship strings.
            return Engine(new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName)).LogError(ApplicationName, ErrorMessage, ErrorTypeValue, ContainerID, RelationshipName);
        }

        /// <summary>
        /// ObjectReordering and GetOption use ArtworkProducerEngine, while LogError and
        /// CreateSectionOnPath use ArtworkProducerCommon. Both are built with the same four values
        /// and both are routed through Engine.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ObjectReordering(ref string ReorderXML)
        {
            CheckSession();
            // ReorderXML is a ref parameter, so whatever the engine writes back into it is
            // serialised into the SOAP response next to the return string.
            return Engine(new ArtworkProducerEngine(UserID, Language, TenantName, SolutionName)).ObjectReordering(ref ReorderXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSectionOnPath(string SectionPath, out ulong SectionID)
        {
            CheckSession();
            // SectionID is an out ulong. The engine must assign it, and ASMX returns it as its own
            // element in the response.
            return Engine(new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName)).CreateSectionOnPath(SectionPath, out SectionID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetOption(string TagName, string TagConfiguration, string TaxonomyDataXML, bool BookTaxonomy, out string OptionsXML)
        {
            CheckSession();
            // TagConfiguration, TaxonomyDataXML and BookTaxonomy go to the engine unchanged.
            // OptionsXML holds only what the engine assigns to it.
            return Engine(new ArtworkProducerEngine(UserID, Language, TenantName, SolutionName)).GetOption(TagName, TagConfiguration, TaxonomyDataXML, BookTaxonomy, out OptionsXML);
        }

        /// <summary>
        /// From here to CreateBatchArtworks, each operation constructs ArtworkEngine or
        /// ArtworkJobEngine directly rather than through Engine. SessionID is the first constructor
        /// argument and SolutionName the last.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateArtwork(ref string ArtworkXML)
        {
            CheckSession();
            // The engine may rewrite ArtworkXML, and because it is ref, the rewritten XML is what
            // the client receives.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).CreateArtwork(ref ArtworkXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateBlankArtwork(ref string ArtworkXML)
        {
            CheckSession();
            // Uses the same construction and ref round trip as CreateArtwork; only the engine
            // method called is different.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).CreateBlankArtwork(ref ArtworkXML);
        }

        /// <summary>
        /// In this method SolutionName names the parameter, which hides the inherited member. The
        /// constructor and the engine call therefore both receive the caller's value, not the
        /// header's.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateArtwork_HTML(string ArtworkID, string ArtworkName, string FormatID, string SolutionName, string JobType, out string FilePath)
        {
            CheckSession();
            // FilePath is assigned by the engine and returned as an out element. This layer does
            // not read or check it.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).CreateArtwork_HTML(ArtworkID, ArtworkName, FormatID, SolutionName, JobType, out FilePath);
        }

        /// <summary>
        /// ASMX needs a distinct SOAP message name for each overload of a web method. This
        /// CopyArtwork keeps the plain name, and the overload below is published as CopyArtwork1.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CopyArtwork(string ArtworkID, string NewArtworkName)
        {
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).CopyArtwork(ArtworkID, NewArtworkName);
        }

        /// <summary>
        /// Clients reach this overload through the CopyArtwork1 operation. It adds NewFormatId and
        /// returns the new artwork's ID through an out ulong.
        /// </summary>
        [WebMethod(MessageName = "CopyArtwork1")]
        [SoapHeader("ALServiceHeaderValue")]
        public string CopyArtwork(string ArtworkID, string NewArtworkName, string NewFormatId, out ulong NewArtworkID)
        {
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).CopyArtwork(ArtworkID, NewArtworkName, NewFormatId, out NewArtworkID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteArtworks(string ArtworkIDList)
        {
            CheckSession();
            // ArtworkIDList goes to the engine as one string; this layer does no splitting or
            // checking of the list.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).DeleteArtworks(ArtworkIDList);
        }

        /// <summary>
        /// ResultSize is an int passed through without a check, so a zero or negative value reaches
        /// the engine as sent.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetArtworks(string InputXML, int ResultSize, out string ArtworkList)
        {
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).GetArtworks(InputXML, ResultSize, out ArtworkList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllArtworks(string FilterXML, string FieldCollectionXML, out string ArtworkListXML)
        {
            CheckSession();
            // FilterXML and FieldCollectionXML pass straight through. ArtworkListXML is filled
            // only by the engine's out assignment.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).GetAllArtworks(FilterXML, FieldCollectionXML, out ArtworkListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetArtworkDetails_NSearch(string NSearchInputXML, out string NSearchOutputXML)
        {
            CheckSession();
            // The _NSearch operations take one input XML and return one output XML, and the engine
            // reads and builds both.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).GetArtworkDetails_NSearch(NSearchInputXML, out NSearchOutputXML);
        }

        /// <summary>
        /// ArtworkID is a string in the ArtworkEngine calls. The page, job, campaign and design
        /// lookups further down take ulong IDs instead.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetTagValuesForArtwork(string ArtworkID, out string TagValuesXML)
        {
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).GetTagValuesForArtwork(ArtworkID, out TagValuesXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SaveArtwork(string ArtworkID, string ArtworkHTML)
        {
            // ArtworkHTML is a plain string parameter. Nothing here parses it or limits its length
            // before it reaches SaveArtwork.
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).SaveArtwork(ArtworkID, ArtworkHTML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateArtwork(ref string ArtworkXML, bool VerifyCache)
        {
            // VerifyCache goes to the engine unchanged. This overload keeps the UpdateArtwork
            // message name.
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).UpdateArtwork(ref ArtworkXML, VerifyCache);
        }

        /// <summary>
        /// Published as UpdateArtwork1 so the two overloads stay apart in the SOAP contract. It
        /// takes the artwork ID on its own and returns the element value XML by ref.
        /// </summary>
        [WebMethod(MessageName = "UpdateArtwork1")]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateArtwork(string ArtworkID, ref string TextAndGraphicElementValueXML)
        {
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).UpdateArtwork(ArtworkID, ref TextAndGraphicElementValueXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string AutoPopulateOptions(string ArtworkID, string TextElementFilterXML, string TaxonomyDataXML, bool IsRelatedToBook, string OptionMode, out bool OptionsPopulated)
        {
            CheckSession();
            // OptionsPopulated is an out bool, so one response carries both the result string and
            // the flag the engine set.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).AutoPopulateOptions(ArtworkID, TextElementFilterXML, TaxonomyDataXML, IsRelatedToBook, OptionMode, out OptionsPopulated);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string PopulateOptionsAndGenerateArtwork(string ArtworkID, string TaxonomyDataXML, bool IsRelatedToBook, string OptionMode, out bool IsJobStamped)
        {
            CheckSession();
            // IsJobStamped is assigned by the engine and sent back alongside the result string.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).PopulateOptionsAndGenerateArtwork(ArtworkID, TaxonomyDataXML, IsRelatedToBook, OptionMode, out IsJobStamped);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateArtworkForDAMChanges(string ArtworkID, string TaxonomyDataXML, bool IsRelatedToBook, ref string UpdatedList)
        {
            CheckSession();
            // UpdatedList is ref: the client's value reaches the engine, and the engine's value
            // replaces it in the response.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).UpdateArtworkForDAMChanges(ArtworkID, TaxonomyDataXML, IsRelatedToBook, ref UpdatedList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GenerateReadyToUseArtwork(string ArtworkID, string JobType)
        {
            CheckSession();
            // JobType is forwarded as a free string, with no check against a fixed set of values
            // at this layer.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).GenerateReadyToUseArtwork(ArtworkID, JobType);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string PrepareArtworkCache(string ArtworkID)
        {
            CheckSession();
            // Takes only the artwork ID; the engine both performs the cache work and decides the
            // result string.
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).PrepareArtworkCache(ArtworkID);
        }

        /// <summary>
        /// As in CreateArtwork_HTML, the SolutionName parameter hides the inherited member. The
        /// engine is constructed with the caller's solution, and that same value is passed to
        /// OpenIllustratorSession.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string OpenIllustratorSession(string ArtworkID, string SolutionName)
        {
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).OpenIllustratorSession(ArtworkID, SolutionName);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateArtworkJob(ref string JobDetailsXML)
        {
            CheckSession();
            // CreateArtworkJob and UpdateArtworkJob exchange JobDetailsXML by ref, so the client
            // receives the engine's version of the job XML.
            return new ArtworkJobEngine(SessionID, UserID, Language, TenantName, SolutionName).CreateArtworkJob(ref JobDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateArtworkJob(ref string JobDetailsXML)
        {
            CheckSession();
            return new ArtworkJobEngine(SessionID, UserID, Language, TenantName, SolutionName).UpdateArtworkJob(ref JobDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetArtworkJob(ulong JobID, string FieldCollectionXML, out string ReturnJobDetailXML)
        {
            CheckSession();
            // JobID is a ulong here, although CreateBatchArtworks below takes its JobID as a
            // string.
            return new ArtworkJobEngine(SessionID, UserID, Language, TenantName, SolutionName).GetArtworkJob(JobID, FieldCollectionXML, out ReturnJobDetailXML);
        }

        /// <summary>
        /// CreateBatchArtworks is handled by ArtworkEngine, not ArtworkJobEngine, even though it
        /// takes a job ID. The artwork collection XML comes back by ref.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateBatchArtworks(string JobID, ref string ArtworkCollectionXML)
        {
            CheckSession();
            return new ArtworkEngine(SessionID, UserID, Language, TenantName, SolutionName).CreateBatchArtworks(JobID, ref ArtworkCollectionXML);
        }

        /// <summary>
        /// ArtworkPageEngine's constructor takes neither session nor solution. For these requests,
        /// Engine is the only place where SessionID and SolutionName are set on it.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateArtworkPage(ref string ArtworkPageXML)
        {
            CheckSession();
            return Engine(new ArtworkPageEngine(UserID, Language, TenantName)).CreateArtworkPage(ref ArtworkPageXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateArtworkPageWODefGroup(ref string ArtworkPageXML)
        {
            CheckSession();
            // Same shape as CreateArtworkPage, but it calls the engine's
            // CreateArtworkPageWODefGroup.
            return Engine(new ArtworkPageEngine(UserID, Language, TenantName)).CreateArtworkPageWODefGroup(ref ArtworkPageXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateArtworkPage(ref string ArtworkPageXML)
        {
            CheckSession();
            // The page XML goes in and comes back by ref, just as in the create calls.
            return Engine(new ArtworkPageEngine(UserID, Language, TenantName)).UpdateArtworkPage(ref ArtworkPageXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetArtworkPage(ulong ArtworkPageID, string FieldCollectionXML, out string ArtworkPageXML)
        {
            CheckSession();
            // ArtworkPageID is a ulong, so SOAP deserialisation must turn the client's value into
            // a non-negative 64-bit integer before the method body runs.
            return Engine(new ArtworkPageEngine(UserID, Language, TenantName)).GetArtworkPage(ArtworkPageID, FieldCollectionXML, out ArtworkPageXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetArtworkPages(ulong SourceEntityID, string SourceEntityFieldName, string RelationshipName, string FilterXML, string FieldCollectionXML, out string ArtworkPagesCollectionXML)
        {
            CheckSession();
            // All six parameters pass to the engine in the same order, and the collection XML
            // comes back through out.
            return Engine(new ArtworkPageEngine(UserID, Language, TenantName)).GetArtworkPages(SourceEntityID, SourceEntityFieldName, RelationshipName, FilterXML, FieldCollectionXML, out ArtworkPagesCollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteArtworkPage(ulong ArtworkPageID, ulong SourceEntityID, string SourceEntityName, string SourceEntityFieldName, string RelationshipName, out string MovedToArtworkPageID)
        {
            CheckSession();
            // MovedToArtworkPageID is an out string even though the page ID goes in as a ulong.
            // The engine decides its content.
            return Engine(new ArtworkPageEngine(UserID, Language, TenantName)).DeleteArtworkPage(ArtworkPageID, SourceEntityID, SourceEntityName, SourceEntityFieldName, RelationshipName, out MovedToArtworkPageID);
        }

        /// <summary>
        /// Book is constructed directly with SessionID and SolutionName, like ArtworkEngine.
        /// NewBookID and BookDetails are ref, so the client's values go in and the engine's values
        /// come back.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CopyBook(ulong BookID, string NewBookName, ref ulong NewBookID, ref string BookDetails)
        {
            CheckSession();
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).CopyBook(BookID, NewBookName, ref NewBookID, ref BookDetails);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteBooks(string BookCollectionXML)
        {
            CheckSession();
            // BookCollectionXML goes to the engine as one string.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).DeleteBooks(BookCollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GenerateBook(ulong BookID, string JobType, string JobSubType)
        {
            CheckSession();
            // BookID is a ulong here, while PopulateOptionsAndGenerateBook and
            // UpdateBookWithDAMChanges take it as a string.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).GenerateBook(BookID, JobType, JobSubType);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateBook(string BookXML)
        {
            CheckSession();
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).UpdateBook(BookXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string PopulateOptionsAndGenerateBook(string BookID, string TaxonomyDataXML, string OptionMode, out bool IsJobStamped)
        {
            CheckSession();
            // IsJobStamped is an out bool set by the engine, as in
            // PopulateOptionsAndGenerateArtwork.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).PopulateOptionsAndGenerateBook(BookID, TaxonomyDataXML, OptionMode, out IsJobStamped);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateBookWithDAMChanges(string BookID, string TaxonomyDataXML, ref string UpdatedList)
        {
            CheckSession();
            // UpdatedList is ref, so the engine's updated list replaces the value the client sent.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).UpdateBookWithDAMChanges(BookID, TaxonomyDataXML, ref UpdatedList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteSpreads(string BookID, string SpreadCollectionXML)
        {
            CheckSession();
            // The book ID and the spread collection XML both pass through as strings.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).DeleteSpreads(BookID, SpreadCollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ReorderSpreads(string BookID, string CommaSepratedSpreadIDs)
        {
            CheckSession();
            // CommaSepratedSpreadIDs is handed over as one unparsed string; the engine reads and
            // applies the order.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).ReorderSpreads(BookID, CommaSepratedSpreadIDs);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ExcludeSpreads(string SpreadList)
        {
            CheckSession();
            // ExcludeSpreads and IncludeSpreads take only a spread list and no book ID.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).ExcludeSpreads(SpreadList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string IncludeSpreads(string SpreadList)
        {
            CheckSession();
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).IncludeSpreads(SpreadList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ResetSpreadsAndArtworks(string SpreadList, string ArtworkList)
        {
            CheckSession();
            // The two lists are separate strings and go to one engine call.
            return new Book(SessionID, UserID, Language, TenantName, SolutionName).ResetSpreadsAndArtworks(SpreadList, ArtworkList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateCampaign(ref string CampaignXML)
        {
            CheckSession();
            // CampaignEngine is built with UserID, Language and TenantName only, so Engine
            // supplies the session and the solution.
            return Engine(new CampaignEngine(UserID, Language, TenantName)).CreateCampaign(ref CampaignXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateCampaign(ref string CampaignXML)
        {
            CheckSession();
            return Engine(new CampaignEngine(UserID, Language, TenantName)).UpdateCampaign(ref CampaignXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetCampaign(ulong CampaignID, string FieldCollectionXML, out string ReturnCampaignDetailsXML)
        {
            CheckSession();
            // CampaignID is a ulong. The details XML is returned through out, shaped by
            // FieldCollectionXML.
            return Engine(new CampaignEngine(UserID, Language, TenantName)).GetCampaign(CampaignID, FieldCollectionXML, out ReturnCampaignDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteCampaign(string CampaignIDList)
        {
            CheckSession();
            // CampaignIDList is passed as one string.
            return Engine(new CampaignEngine(UserID, Language, TenantName)).DeleteCampaign(CampaignIDList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateDesign(ref string DesignXML)
        {
            CheckSession();
            // DesignEngine follows the same three-argument construction as CampaignEngine.
            return Engine(new DesignEngine(UserID, Language, TenantName)).CreateDesign(ref DesignXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateDesign(ref string DesignXML)
        {
            CheckSession();
            return Engine(new DesignEngine(UserID, Language, TenantName)).UpdateDesign(ref DesignXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetDesign(ulong DesignID, string FieldCollectionXML, out string ReturnDesignDetailsXML)
        {
            CheckSession();
            // DesignID is a ulong and FieldCollectionXML is a plain input here.
            return Engine(new DesignEngine(UserID, Language, TenantName)).GetDesign(DesignID, FieldCollectionXML, out ReturnDesignDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteDesigns(string DesignID)
        {
            CheckSession();
            // DeleteDesigns takes a string parameter named DesignID and forwards it to the engine
            // unchanged.
            return Engine(new DesignEngine(UserID, Language, TenantName)).DeleteDesigns(DesignID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateElementGroup(ref string ElementGroupXML)
        {
            CheckSession();
            // ElementGroupEngine is built from three values, and Engine fills in the session and
            // the solution.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).CreateElementGroup(ref ElementGroupXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateElementGroup(ref string ElementGroupXML)
        {
            CheckSession();
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).UpdateElementGroup(ref ElementGroupXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetElementGroup(ulong ElementGroupID, string FilterXML, string FieldCollectionXML, out string ReturnGroupXML)
        {
            CheckSession();
            // FilterXML and FieldCollectionXML both pass through with the ulong group ID.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).GetElementGroup(ElementGroupID, FilterXML, FieldCollectionXML, out ReturnGroupXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllElementGroups(string SourceFieldName, string SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string GroupListXML)
        {
            CheckSession();
            // This overload selects groups by source field, source value and relationship. The
            // ulong page overload below is published as GetAllElementGroups1.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).GetAllElementGroups(SourceFieldName, SourceFieldValue, RelationshipName, FilterXML, FieldCollectionXML, out GroupListXML);
        }

        /// <summary>
        /// Clients reach this overload as GetAllElementGroups1. It selects groups by a ulong
        /// artwork page ID instead of by source field.
        /// </summary>
        [WebMethod(MessageName = "GetAllElementGroups1")]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllElementGroups(ulong ArtworkPageID, string FieldCollectionXML, out string ElementGroupListXML)
        {
            CheckSession();
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).GetAllElementGroups(ArtworkPageID, FieldCollectionXML, out ElementGroupListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetDefaultElementGroup(string FilterXML, string FieldCollectionXML, out string ReturnDefaultGroupXML)
        {
            CheckSession();
            // Returns the default group's XML through out. Both filter and field XML go to the
            // engine as given.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).GetDefaultElementGroup(FilterXML, FieldCollectionXML, out ReturnDefaultGroupXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllElements(string ElementType, string SourceFieldName, string SourceFieldValue, string RelationShipName, string InputXML, out string ElementListXML)
        {
            CheckSession();
            // The parameter is spelled RelationShipName here, not RelationshipName as elsewhere;
            // SOAP element names follow parameter names, so clients must use this exact spelling.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).GetAllElements(ElementType, SourceFieldName, SourceFieldValue, RelationShipName, InputXML, out ElementListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteElementGroup(ulong ElementGroupID, string SourceName, string SourceFieldName, string SourceFieldValue, string RelationshipName)
        {
            CheckSession();
            // Five arguments identify the group and its source. All are forwarded in order.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).DeleteElementGroup(ElementGroupID, SourceName, SourceFieldName, SourceFieldValue, RelationshipName);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetElementGroup_NSearch(string NSearchInputXML, out string NSearchOutputXML)
        {
            CheckSession();
            // Another _NSearch pass-through, with one XML in and one XML out.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).GetElementGroup_NSearch(NSearchInputXML, out NSearchOutputXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MoveElements(string TextElementIDList, string GraphicElementIDList, ulong CurrentGroupID, ulong NewGroupID)
        {
            CheckSession();
            // Text and graphic element IDs arrive as two separate list strings, and the current
            // and new group IDs arrive as ulongs.
            return Engine(new ElementGroupEngine(UserID, Language, TenantName)).MoveElements(TextElementIDList, GraphicElementIDList, CurrentGroupID, NewGroupID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateFormat(ref string FormatXML)
        {
            CheckSession();
            // FormatEngine is constructed with three values, and Engine adds SessionID and
            // SolutionName.
            return Engine(new FormatEngine(UserID, Language, TenantName)).CreateFormat(ref FormatXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateFormatWODefPageAndGroup(ref string FormatXML)
        {
            CheckSession();
            // Same ref round trip as CreateFormat, but it calls CreateFormatWODefPageAndGroup.
            return Engine(new FormatEngine(UserID, Language, TenantName)).CreateFormatWODefPageAndGroup(ref FormatXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateFormat_HTML(ref string FormatXML, out string FormatStatus)
        {
            CheckSession();
            // FormatStatus is an out string returned next to the rewritten FormatXML.
            return Engine(new FormatEngine(UserID, Language, TenantName)).CreateFormat_HTML(ref FormatXML, out FormatStatus);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateFormat(ref string FormatXML, bool UpdateCache)
        {
            CheckSession();
            // UpdateCache goes to the engine unchanged.
            return Engine(new FormatEngine(UserID, Language, TenantName)).UpdateFormat(ref FormatXML, UpdateCache);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateFormat_HTML(ref string FormatXML, bool UpdateCache, out string FormatStatus)
        {
            CheckSession();
            // Combines the ref FormatXML and UpdateCache of UpdateFormat with the out FormatStatus
            // of CreateFormat_HTML.
            return Engine(new FormatEngine(UserID, Language, TenantName)).UpdateFormat_HTML(ref FormatXML, UpdateCache, out FormatStatus);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllFormats(string FilterXML, string FieldCollectionXML, out string FormatListXML)
        {
            CheckSession();
            return Engine(new FormatEngine(UserID, Language, TenantName)).GetAllFormats(FilterXML, FieldCollectionXML, out FormatListXML);
        }

        /// <summary>
        /// FieldCollectionXML is ref here, unlike the other getters, so the engine can send back a
        /// changed field list with the details XML.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetFormat(string FormatID, ref string FieldCollectionXML, out string FormatDetailsXML)
        {
            CheckSession();
            return Engine(new FormatEngine(UserID, Language, TenantName)).GetFormat(FormatID, ref FieldCollectionXML, out FormatDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteFormat(string FormatIDList)
        {
            CheckSession();
            // FormatIDList is one string passed whole.
            return Engine(new FormatEngine(UserID, Language, TenantName)).DeleteFormat(FormatIDList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SearchFormatElements(string NSearchInputXML, out string FormatDetailsXML)
        {
            CheckSession();
            // Takes search input XML and returns format details XML through out.
            return Engine(new FormatEngine(UserID, Language, TenantName)).SearchFormatElements(NSearchInputXML, out FormatDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateGraphicElement(ref string GraphicElementXML)
        {
            CheckSession();
            // GraphicElementEngine is built from three values and routed through Engine.
            return Engine(new GraphicElementEngine(UserID, Language, TenantName)).CreateGraphicElement(ref GraphicElementXML);
        }

        /// <summary>
        /// Published as CreateGraphicElement1. It adds the target group, source and relationship
        /// strings before the ref element XML.
        /// </summary>
        [WebMethod(MessageName = "CreateGraphicElement1")]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateGraphicElement(string ElementGroupID, string SourceFieldName, string SourceFieldValue, string RelationShipName, ref string GraphicElementXML)
        {
            CheckSession();
            return Engine(new GraphicElementEngine(UserID, Language, TenantName)).CreateGraphicElement(ElementGroupID, SourceFieldName, SourceFieldValue, RelationShipName, ref GraphicElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateGraphicElement(ref string GraphicElementXML)
        {
            CheckSession();
            return Engine(new GraphicElementEngine(UserID, Language, TenantName)).UpdateGraphicElement(ref GraphicElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetGraphicElement(ulong GraphicElementID, string FieldCollectionXML, out string ReturnGraphicElementDetailsXML)
        {
            CheckSession();
            // GraphicElementID is a ulong. The details XML comes back through out.
            return Engine(new GraphicElementEngine(UserID, Language, TenantName)).GetGraphicElement(GraphicElementID, FieldCollectionXML, out ReturnGraphicElementDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteGraphicElements(string GraphicElementIDList)
        {
            CheckSession();
            // GraphicElementIDList is one string passed whole.
            return Engine(new GraphicElementEngine(UserID, Language, TenantName)).DeleteGraphicElements(GraphicElementIDList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSectionForGraphicElement(string GraphicElementID, out ulong SectionID, out string SectionPath)
        {
            CheckSession();
            // Returns two out values, SectionID as a ulong and SectionPath as a string, and both
            // are assigned by the engine.
            return Engine(new GraphicElementEngine(UserID, Language, TenantName)).CreateSectionForGraphicElement(GraphicElementID, out SectionID, out SectionPath);
        }

        /// <summary>
        /// MediaJobEngine receives SessionID in its constructor, and Engine sets it again from the
        /// same property. SolutionName in this method is the parameter, so StampMediaJob gets the
        /// caller's solution, while Engine, which reads the inherited property, sets the header's
        /// solution on the engine itself.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string StampMediaJob(string FormatID, string ArtworkID, string SolutionName, ref string JobDetailsXML)
        {
            CheckSession();
            return Engine(new MediaJobEngine(SessionID, UserID, Language, TenantName)).StampMediaJob(FormatID, ArtworkID, SolutionName, ref JobDetailsXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetMediaJobStatus(string MediaJobID, ref string MediaJobStatus)
        {
            CheckSession();
            // MediaJobStatus is ref, so the engine's status text replaces the client's value.
            return Engine(new MediaJobEngine(SessionID, UserID, Language, TenantName)).GetMediaJobStatus(MediaJobID, ref MediaJobStatus);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CancelMediaJob(string MediaJobID)
        {
            CheckSession();
            // Takes only the media job ID string.
            return Engine(new MediaJobEngine(SessionID, UserID, Language, TenantName)).CancelMediaJob(MediaJobID);
        }

        /// <summary>
        /// SetCollection is accepted by Engine, and the T : ALBaseEngine constraint makes that
        /// possible only because it derives from ALBaseEngine.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSetCollection(ref string SetCollectionXML)
        {
            CheckSession();
            return Engine(new SetCollection(UserID, Language, TenantName)).CreateSetCollection(ref SetCollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateSetCollection(ref string SetCollectionXML)
        {
            CheckSession();
            return Engine(new SetCollection(UserID, Language, TenantName)).UpdateSetCollection(ref SetCollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetSetCollection(ulong SetCollectionID, string FieldCollectionXML, out string SetCollectionXML)
        {
            CheckSession();
            // SetCollectionID is a ulong, and the collection XML is returned through out.
            return Engine(new SetCollection(UserID, Language, TenantName)).GetSetCollection(SetCollectionID, FieldCollectionXML, out SetCollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetSetCollections(string SourceFieldName, ulong SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            CheckSession();
            // SourceFieldValue is a ulong here, while the element group calls take it as a string.
            // The three-argument overload below is published as GetSetCollections1.
            return Engine(new SetCollection(UserID, Language, TenantName)).GetSetCollections(SourceFieldName, SourceFieldValue, RelationshipName, FilterXML, FieldCollectionXML, out SetCollectionXML);
        }

        /// <summary>
        /// Clients reach this overload as GetSetCollections1. It selects by filter and field XML
        /// only.
        /// </summary>
        [WebMethod(MessageName = "GetSetCollections1")]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetSetCollections(string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            CheckSession();
            return Engine(new SetCollection(UserID, Language, TenantName)).GetSetCollections(FilterXML, FieldCollectionXML, out SetCollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteSetCollections(string SetCollectionIDList, string SourceFieldName, ulong SourceFieldValue, string RelationshipName)
        {
            CheckSession();
            // The ID list string, the source field, the ulong source value and the relationship
            // all pass through together.
            return Engine(new SetCollection(UserID, Language, TenantName)).DeleteSetCollections(SetCollectionIDList, SourceFieldName, SourceFieldValue, RelationshipName);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSetElement(ref string SetElementXML)
        {
            CheckSession();
            // SetElementEngine is built from three values and routed through Engine.
            return Engine(new SetElementEngine(UserID, Language, TenantName)).CreateSetElement(ref SetElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateSetElement(ref string SetElementXML)
        {
            CheckSession();
            return Engine(new SetElementEngine(UserID, Language, TenantName)).UpdateSetElement(ref SetElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetSetElement(ulong SetElementID, string FieldCollectionXML, out string SetElementXML)
        {
            CheckSession();
            return Engine(new SetElementEngine(UserID, Language, TenantName)).GetSetElement(SetElementID, FieldCollectionXML, out SetElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetSetElements(string FilterList, string FieldCollectionXML, out string SetElementXML)
        {
            CheckSession();
            // FilterList is a string forwarded without parsing.
            return Engine(new SetElementEngine(UserID, Language, TenantName)).GetSetElements(FilterList, FieldCollectionXML, out SetElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSet(ref string SetXML)
        {
            CheckSession();
            // SetEngine follows the same construction pattern.
            return Engine(new SetEngine(UserID, Language, TenantName)).CreateSet(ref SetXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateSet(ref string SetXML)
        {
            CheckSession();
            return Engine(new SetEngine(UserID, Language, TenantName)).UpdateSet(ref SetXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetSets(string SourceFieldName, ulong SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string SetXML)
        {
            CheckSession();
            // The source-based overload keeps the GetSets message name, and the filter-only
            // overload below is published as GetSets1.
            return Engine(new SetEngine(UserID, Language, TenantName)).GetSets(SourceFieldName, SourceFieldValue, RelationshipName, FilterXML, FieldCollectionXML, out SetXML);
        }

        /// <summary>
        /// Clients reach this overload as GetSets1.
        /// </summary>
        [WebMethod(MessageName = "GetSets1")]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetSets(string FilterXML, string FieldCollectionXML, out string SetXML)
        {
            CheckSession();
            return Engine(new SetEngine(UserID, Language, TenantName)).GetSets(FilterXML, FieldCollectionXML, out SetXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteSets(string SetID)
        {
            CheckSession();
            // DeleteSets takes a string parameter named SetID and forwards it unchanged.
            return Engine(new SetEngine(UserID, Language, TenantName)).DeleteSets(SetID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateTextElement(ref string TextElementXML)
        {
            CheckSession();
            // TextElementEngine is built from three values and routed through Engine.
            return Engine(new TextElementEngine(UserID, Language, TenantName)).CreateTextElement(ref TextElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateTextElement(ref string TextElementXML)
        {
            CheckSession();
            return Engine(new TextElementEngine(UserID, Language, TenantName)).UpdateTextElement(ref TextElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetTextElement(ulong TextElementID, string FieldCollectionXML, out string TextElementXML)
        {
            CheckSession();
            return Engine(new TextElementEngine(UserID, Language, TenantName)).GetTextElement(TextElementID, FieldCollectionXML, out TextElementXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllTextElements(ulong GroupID, string FieldCollectionXML, out string FieldList)
        {
            CheckSession();
            // GroupID is a ulong, and the element list returns through the out parameter
            // FieldList.
            return Engine(new TextElementEngine(UserID, Language, TenantName)).GetAllTextElements(GroupID, FieldCollectionXML, out FieldList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteTextElements(string TextElementIDList)
        {
            CheckSession();
            // DeleteTextElements takes an ID list string, while DeleteTextElement below takes a
            // single ulong ID.
            return Engine(new TextElementEngine(UserID, Language, TenantName)).DeleteTextElements(TextElementIDList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteTextElement(ulong TextElementID)
        {
            CheckSession();
            return Engine(new TextElementEngine(UserID, Language, TenantName)).DeleteTextElement(TextElementID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllTextAndGraphicElementsWithValue(string GroupID, string AssociationXML, ref string TextAndGraphicElementList)
        {
            CheckSession();
            // TextAndGraphicElementList is ref, so the client's value goes in and the engine's
            // list comes back.
            return Engine(new TextElementEngine(UserID, Language, TenantName)).GetAllTextAndGraphicElementsWithValue(GroupID, AssociationXML, ref TextAndGraphicElementList);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteTextElementValues(string TextElementValueIDList)
        {
            CheckSession();
            // TextElementValueEngine is used only here.
            return Engine(new TextElementValueEngine(UserID, Language, TenantName)).DeleteTextElementValues(TextElementValueIDList);
        }

        /// <summary>
        /// The engine, for the header's session and solution.
        /// </summary>
        private T Engine<T>(T objEngine) where T : ALBaseEngine
        {
            // The engines passed here take no session in their constructors, except
            // MediaJobEngine, so this assignment is what gives them the header's session.
            objEngine.SessionID = SessionID;
            // Even for engines whose constructor already received SolutionName, this write uses
            // the same inherited property, so it repeats the value rather than changing it.
            objEngine.SolutionName = SolutionName;
            // Returning the same instance lets each web method call the engine method inline.
            // Keeping T as the concrete type keeps the engine-specific methods visible, and the
            // ALBaseEngine constraint is what exposes SessionID and SolutionName.
            return objEngine;
        }
    }
}
