/*
 * Wraps a web service proxy for book, spread and artwork operations, so that callers pass plain
 * IDs and XML strings. The constructor builds a request header from the session values, attaches
 * it to one proxy, and looks up the endpoint URL; every method reuses that proxy. Most methods log
 * a begin and end entry, forward their arguments to the proxy method of the same name, store the
 * returned error XML in a shared field and return it. Two methods first read an optional per-book
 * taxonomy file from the session temp folder. IsValidBook instead runs a hierarchical search and
 * checks whether every artwork on the included spreads has a format.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// Each instance is bound to one session, user, tenant and solution through the header built in
    /// the constructor, so a new instance is needed for a different session.
    /// </summary>
    public class BookFacade : BaseFacade
    {
        /// <summary>
        /// This proxy is shared by all methods. A Timeout set by one call stays set on it, so later
        /// calls through the same instance that don't set it, such as GenerateBook after CopyBook,
        /// also run with that timeout.
        /// </summary>
        WebServices.ALArtworkProducerWS.ALArtworkProducerWS ArtworkProducerWSobj;
        WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;
        /// <summary>
        /// Each forwarding call overwrites this field. The value a method returns is the one from
        /// its own call, and the field keeps only the most recent result.
        /// </summary>
        string ErrorXML;
        #region Constructor
        /// <summary>
        /// Both numeric session values must parse as unsigned 64-bit integers, or the constructor
        /// throws before the proxy is created.
        /// </summary>
        public BookFacade(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
            : base(SessionID, UserID, TenantName, Language, SolutionName)
        {
            try
            {
                RequestHeader = new WebServices.ALArtworkProducerWS.ALServiceHeader();
                // Convert.ToUInt64 turns a null string into 0 and throws for non-numeric, negative
                // or too-large text, for example "-1".
                RequestHeader.SessionID = Convert.ToUInt64(SessionID);
                RequestHeader.UserID = Convert.ToUInt64(UserID);
                RequestHeader.TenantName = TenantName;
                // The language is read from the base class's CurrentLanguage, not taken directly
                // from the Language argument.
                RequestHeader.Language = this.CurrentLanguage;
                RequestHeader.SolutionName = SolutionName;

                ArtworkProducerWSobj = new WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
                // The header is attached before any call, so every request made through this proxy
                // carries the same session details.
                ArtworkProducerWSobj.ALServiceHeaderValue = RequestHeader;
                // The endpoint is not fixed in code; it is resolved by the service key through the
                // common helper.
                ArtworkProducerWSobj.Url = Welbeza.ALCommon.GetWebServiceURL("ALArtworkProducerWS");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Public Methods
        #region Book level

        /// <summary>
        /// This method is used to Copy Book
        /// </summary>
        /// <param name="BookID">Book Id</param>
        /// <param name="NewBookName">New Book Name</param>
        /// <param name="NewBookID">New BookID</param>
        /// <param name="BookDetails">Book Details XML out parameter</param>
        /// <returns>Error XMl</returns>
        public string CopyBook(ulong BookID, string NewBookName, ref ulong NewBookID, ref string BookDetails)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin CopyBook");
                // 3600000 milliseconds is one hour. A copy may take far longer than a default call
                // timeout.
                ArtworkProducerWSobj.Timeout = 3600000;
                // The service fills NewBookID and BookDetails through the ref parameters, so their
                // values on return come from the service.
                ErrorXML = ArtworkProducerWSobj.CopyBook(BookID, NewBookName, ref NewBookID, ref BookDetails);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This runs in finally, so the End entry is logged even when the service call
                // throws.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End CopyBook");
            }
        }

        /// <summary>
        /// This method is used to Delete Books
        /// </summary>
        /// <param name="BookCollectionXML">Book Collection XML</param>
        /// <returns>Error XML</returns>
        public string DeleteBooks(string BookCollectionXML)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin DeleteBooks");
                // The whole collection goes over as one XML string, in a single call.
                ErrorXML = ArtworkProducerWSobj.DeleteBooks(BookCollectionXML);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End DeleteBooks");
            }
        }

        /// <summary>
        /// This method is used to generate Book
        /// </summary>
        /// <param name="BookID">Book ID</param>
        /// <param name="JobType">Type of job to be done</param>
        /// <param name="JobSubType">Sub type of job</param>
        /// <returns>ErrorXML</returns>
        public string GenerateBook(ulong BookID, string JobType, string JobSubType)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin GenerateBook");
                // No timeout is set here. The call uses whatever Timeout the shared proxy
                // currently holds: its default, or one hour if an earlier method on this instance
                // set it.
                ErrorXML = ArtworkProducerWSobj.GenerateBook(BookID, JobType, JobSubType);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End GenerateBook");
            }
        }

        /// <summary>
        /// This method is used to update book
        /// </summary>
        /// <param name="BookXML">Update Book XML</param>
        /// <returns>Error XML</returns>
        public string UpdateBook(string BookXML)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin UpdateBook");
                // Same one-hour timeout as CopyBook, for updates that may run long.
                ArtworkProducerWSobj.Timeout = 3600000;
                ErrorXML = ArtworkProducerWSobj.UpdateBook(BookXML);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End UpdateBook");
            }
        }

        /// <summary>
        /// This method is used to Populate the options and Generate Book
        /// </summary>
        /// <param name="BookID">Book Id</param>
        /// <param name="OptionMode">Nnew/continue mode</param>
        /// <param name="IsJobStamped">Indicates whether book job is stamped</param>
        /// <returns>Error XML</returns>
        public string PopulateOptionsAndGenerateBook(string BookID, string OptionMode, out bool IsJobStamped)
        {
            // The taxonomy text stays null unless the file exists, and null is then passed to the
            // service as is.
            string TaxonomyInputFile = null;
            string TaxonomyInputXml = null;
            // The out parameter is set to false first so it has a value even before the service
            // assigns it.
            IsJobStamped = false;

            // For BookID "42" the path is the session temp folder followed by
            // "\42_TaxonomyInput.xml".
            TaxonomyInputFile = ALSolutionCommon.GetTempPath(SessionID) + "\\" + BookID + "_TaxonomyInput.xml";
            if (File.Exists(TaxonomyInputFile))
            {
                TaxonomyInputXml = File.ReadAllText(TaxonomyInputFile);
            }
    
            // This method has no try, catch or logging, so file or service exceptions reach the
            // caller unchanged.
            ArtworkProducerWSobj.Timeout = 3600000;
            ErrorXML = ArtworkProducerWSobj.PopulateOptionsAndGenerateBook(BookID,TaxonomyInputXml, OptionMode, out IsJobStamped);
            return ErrorXML;
        }

        /// <summary>
        /// Uses the same optional taxonomy file lookup as PopulateOptionsAndGenerateBook.
        /// UpdatedList is passed by ref, so the service can read it and replace it.
        /// </summary>
        public string UpdateBookWithDAMChanges(string BookID, ref string UpdatedList)
        {
            string TaxonomyInputFile = null;
            string TaxonomyInputXml = null;
            try
            {
                TaxonomyInputFile = ALSolutionCommon.GetTempPath(SessionID) + "\\" + BookID + "_TaxonomyInput.xml";
                if (File.Exists(TaxonomyInputFile))
                {
                    TaxonomyInputXml = File.ReadAllText(TaxonomyInputFile);
                }
                ArtworkProducerWSobj.Timeout = 3600000;
                // The call runs with the one-hour timeout set just above.
                ErrorXML = ArtworkProducerWSobj.UpdateBookWithDAMChanges(BookID, TaxonomyInputXml, ref UpdatedList);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// This method is used to check if a Book is valid. The book would be said to be 
        /// valid if each artwork present in the book is attached with atleast one format.
        /// If there are some artworks which are not assigned to any format then the book 
        /// is invalid.
        /// </summary>
        /// <param name="BookID">The id of the book whose validity needs to be checked.</param>
        /// <param name="IsValid">Returns true of book is valid else returns false</param>
        /// <returns>Error XML</returns>
        public string IsValidBook(string BookID, out bool IsValid)
        {
            // The result comes back through IsValid, not through the return value.
            StringBuilder SearchXML = null;
            StringBuilder TempQuerySession = null;
            SearchConfiguration SearchObj = null;
            string OutputXML = null;
            XPathDocument BookCollectionDoc = null;
            XPathNavigator BookCollectionNav = null;
            XPathNodeIterator Nodes = null;


            SearchXML = new StringBuilder(20);
            TempQuerySession = new StringBuilder(50);

            // The flag starts true and turns false only when the search fails or an artwork
            // without a format is found.
            IsValid = true;

            // The session details are wrapped in a SESSIONINFO element and placed inside SEARCH,
            // after TARGETENTITY.
            TempQuerySession.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>", this.CurrentLanguage, this.TenantName, this.UserID, this.SessionID);
            // The query selects the book by ID, then its spreads whose EXCLUDEWHILEGENERATION is
            // 0, their artworks, and each artwork's formats. BookID is escaped so characters such
            // as "<" or "&" cannot break the XML.
            SearchXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>BOOK</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>BOOKID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>		                                                        
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>NAME</FIELDNAME>
                                                        <ALIAS>NAME</ALIAS>
                                                    </EXPRESSION>                        
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='BOOK_SPREAD'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SPREADID</FIELDNAME>
                                                            <ALIAS>SPREADID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>EXCLUDEWHILEGENERATION</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>		                                                        
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <RELATIONSHIP NAME='SPREAD_ARTWORK'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ARTWORKID</FIELDNAME>
                                                                <ALIAS>ARTWORKID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ARTWORKSTATUS</FIELDNAME>
                                                                <ALIAS>ARTWORKSTATUS</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='FORMAT_ARTWORK'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>FORMATID</FIELDNAME>
                                                                    <ALIAS>FORMATID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>FORMATSTATUS</FIELDNAME>
                                                                    <ALIAS>FORMATSTATUS</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>{1}
                                          </SEARCH>", System.Security.SecurityElement.Escape(BookID), TempQuerySession);

            // A separate search object is created with the same session values; it is not the
            // artwork producer proxy.
            SearchObj = new SearchConfiguration(SessionID, UserID, TenantName, this.CurrentLanguage);
            // Any error text from the search is stored in the shared field, and the hierarchical
            // result is written to OutputXML.
            ErrorXML = SearchObj.GetHierarchialData(SearchXML.ToString(), ref OutputXML);
            // The result is parsed only when the search reported no error and returned some XML.
            if (ErrorXML == null && !String.IsNullOrEmpty(OutputXML))
            {
                BookCollectionDoc = new XPathDocument(new StringReader(OutputXML));
                BookCollectionNav = BookCollectionDoc.CreateNavigator();
                BookCollectionNav = BookCollectionNav.SelectSingleNode("BOOKCOLLECTION");
                // The path follows the nesting of the query's relationships, down to each artwork
                // node.
                Nodes = BookCollectionNav.Select("BOOK/BOOK_SPREAD/SPREAD/SPREAD_ARTWORK/ARTWORK");

                // A book that returns no artworks, for example because all its spreads are
                // excluded, leaves the loop without running it and stays valid.
                while (Nodes.MoveNext())
                {
                    // The first artwork with no FORMATID beneath it makes the book invalid. The
                    // loop then stops, since one such artwork is enough.
                    if (Nodes.Current.SelectSingleNode("FORMAT_ARTWORK/FORMAT/FORMATID") == null)
                    {
                        IsValid = false;
                        break;
                    }
                }
            }
            else
            {
                // A search error or an empty result counts as invalid. The error text itself is
                // not passed back to the caller.
                IsValid = false;
            }

            BookCollectionNav = null;
            BookCollectionDoc = null;
            // Always null. Callers have to read IsValid, and search errors show only as IsValid
            // being false.
            return null;
        }
        #endregion Book level

        #region Spread Level

        /// <summary>
        /// The spreads are removed in the context of the given book. Both values are sent unchanged
        /// in one service call.
        /// </summary>
        public string DeleteSpreads(string BookID, string SpreadCollectionXML)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin DeleteSpreads");
                ErrorXML = ArtworkProducerWSobj.DeleteSpreads(BookID, SpreadCollectionXML);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End DeleteSpreads");
            }
        }

        /// <summary>
        /// The IDs come as one comma-separated string, for example "3,1,2". The service is given
        /// the book and this list together.
        /// </summary>
        public string ReorderSpreads(string BookID, string CommaSepratedSpreadIDs)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin ReorderSpreads");
                // The list is forwarded without being parsed or checked here.
                ErrorXML = ArtworkProducerWSobj.ReorderSpreads(BookID, CommaSepratedSpreadIDs);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End ReorderSpreads");
            }
        }

        /// <summary>
        /// SpreadList is forwarded unchanged. The log entries and the result handling match the
        /// other spread methods.
        /// </summary>
        public string ExcludeSpreads(string SpreadList)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin ExcludeSpreads");
                ErrorXML = ArtworkProducerWSobj.ExcludeSpreads(SpreadList);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End ExcludeSpreads");
            }
        }

        /// <summary>
        /// Mirrors ExcludeSpreads, passing the same kind of list to the service's include
        /// operation.
        /// </summary>
        public string IncludeSpreads(string SpreadList)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin IncludeSpreads");
                ErrorXML = ArtworkProducerWSobj.IncludeSpreads(SpreadList);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End IncludeSpreads");
            }
        }
        #endregion Spread Level

        /// <summary>
        /// Both lists go to the service in a single call, so spreads and artworks are reset
        /// together in one request.
        /// </summary>
        public string ResetSpreadsAndArtworks(string SpreadList, string ArtworkList)
        {
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "Begin ResetSpreadsAndArtworks");
                ErrorXML = ArtworkProducerWSobj.ResetSpreadsAndArtworks(SpreadList, ArtworkList);
                return ErrorXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Logged in finally, like the other forwarding methods, so the End entry appears
                // on failure too.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "BookFacade.cs", SessionID.ToString(), "End ResetSpreadsAndArtworks");
            }
        }


        #endregion Public Methods
    }
}
