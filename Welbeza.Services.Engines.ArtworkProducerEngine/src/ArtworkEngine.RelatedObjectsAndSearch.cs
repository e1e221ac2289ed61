/*
 * Runs three artwork lookups, each handing the search to a separate service object and passing
 * results back through out parameters. The return value is null on success; otherwise it is
 * error-collection XML, except that GetArtworks returns the raw failure value when ResultSize is
 * not positive. The first method searches by ARTWORKID together with association XML. The second
 * forwards caller-built search XML. The third can cut the returned collection down to a maximum
 * count. The first two log their start and end and turn exceptions into error XML held in
 * ReturnErrorXML.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Text;
using System.Xml.XPath;
using System.Xml.Serialization;

using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
	public partial class ArtworkEngine : ALBaseEngine
	{
		#region Artwork Handling Operations

		public string GetAllRelatedObjects_ForArtwork(string ArtworkID, string AssociationXML, out string ArtworkDetailsXML)
		{
			string NSearchOutputXML = null;
			string NSearchInputXML = null;
			string strReturn = null;
			ServiceOperations objServiceOperations;

			try
			{
				ALCommon.WriteLog
					(TenantName, "ArtworkProducer", "Artwork.cs",
					 SessionID.ToString(), @"Engine GetAllRelatedObjects_ForArtwork Starts");

				objErrorCommon = new ALErrorCommon();
				objServiceOperations = new ServiceOperations(this.UserID,
												  this.Language,
												  this.TenantName);

				// The filter matches the given ID in the ARTWORKID field on ARTWORK records, and
				// NSearch fills NSearchOutputXML by reference.
				NSearchInputXML = objServiceOperations.CreateFilterXML("ARTWORKID", ArtworkID, "ARTWORK");
				strReturn = objServiceOperations.NSearch(NSearchInputXML, AssociationXML, ref NSearchOutputXML);

				// A non-null value from NSearch means failure. That value is kept as the error
				// detail, and the out parameter is cleared so callers get no partial output.
				if (strReturn != null)
				{
					ArtworkDetailsXML = null;
					objErrorCommon.AppendError
					(
						"APENGINE_ARTWORK_GETALLRELATEDOBJECTS_FORARTWORK_FAILED",
						this.GetType().ToString(),
						"GetAllRelatedObjects_ForArtwork",
						null,
						strReturn
					);

					strReturn = objErrorCommon.ErrorCollectionXML;
					return strReturn;
				}
				 
				// Reaching here means strReturn is null, so the method returns null to signal
				// success.
				ArtworkDetailsXML = NSearchOutputXML;
				return strReturn;
			}
			catch (Exception objException)
			{
				ArtworkDetailsXML = null;

				// The previous ReturnErrorXML is passed in, and the field is then overwritten with
				// the new collection.
				objErrorCommon.AppendError
				(
					"APENGINE_ARTWORK_GETALLRELATEDOBJECTS_FORARTWORK_EXCEPTION",
					this.GetType().ToString(),
					"GetAllRelatedObjects_ForArtwork",
					objException,
					this.ReturnErrorXML
				);

				this.ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
				return ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog
					(TenantName, "ArtworkProducer", "Artwork.cs",
					 SessionID.ToString(), @"Engine GetAllRelatedObjects_ForArtwork Ends");
			}
		}

		/// <param name="NSearchInputXML">Search Criteria XML</param>
		/// <param name="NSearchOutputXML">Artwork details return parameter</param>
		/// <returns>Error XML if exception occurs</returns>
		public string GetArtworkDetails_NSearch(string NSearchInputXML, out string NSearchOutputXML)
		{
			OMInterface objOMInterface = null;
			string strReturn = null;
			NSearchOutputXML = null;

			try
			{
				this.objErrorCommon = new ALErrorCommon();
				ALCommon.WriteLog
					(TenantName, "ArtworkProducer", "Artwork.cs",
					 SessionID.ToString(), @"Engine GetArtworkDetails_NSearch Starts");

				objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

				// Null or empty input skips the call. strReturn stays null, so the method reports
				// success with NSearchOutputXML left null.
				if (NSearchInputXML != null && NSearchInputXML != "")
				{
					strReturn = objOMInterface.GetHierarchialData(NSearchInputXML, ref NSearchOutputXML);
				}

				// As in the related-objects lookup, any non-null result from the hierarchy call is
				// treated as failure and wrapped into error XML.
				if (strReturn != null)
				{
					NSearchOutputXML = null;
					this.objErrorCommon.AppendError
					(
						"APENGINE_ARTWORK_GETARTWORKDETAILS_NSEARCH_FAILED",
						this.GetType().ToString(),
						"GetArtworkDetails_NSearch",
						null,
						strReturn
					);

					strReturn = this.objErrorCommon.ErrorCollectionXML;
					return strReturn;
				}
				else
				{
					return strReturn;
				}

			}
			catch (Exception e)
			{
				NSearchOutputXML = null;
				this.objErrorCommon.AppendError
				(
					"APENGINE_ARTWORK_GETARTWORKDETAILS_NSEARCH_EXCEPTION",
					this.GetType().ToString(),
					"GetArtworkDetails_NSearch",
					e,
					this.ReturnErrorXML
				);

				this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
				return ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog
					(TenantName, "ArtworkProducer", "Artwork.cs",
					 SessionID.ToString(), @"Engine GetArtworkDetails_NSearch Ends");
			}
		}

		/// <param name="InputXML">Input Xml reference parameter</param>
		/// <param name="ResultSize">Result size</param>
		/// <param name="ArtworkList">Artwork collection return parameter</param>
		public string GetArtworks(string InputXML, int ResultSize, out string ArtworkList)
		{
			string strReturn = null;
			StringBuilder sb = new StringBuilder();
			ArtworkList = null;

			// This method has no try/catch and no logging, so exceptions from the search or the
			// XML parsing reach the caller.
			WelbezaSearch objWelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
			strReturn = objWelbezaSearch.GetHierarchialData(InputXML, ref ArtworkList);

			// When ResultSize is zero or negative, the list is returned untrimmed and any failure
			// value is returned as is, unwrapped.
			if (ResultSize > 0)
			{
				XPathDocument objXPathDocument = null;
				if (strReturn != null)
				{
					ArtworkList = null;
					this.objErrorCommon = new ALErrorCommon();
					this.objErrorCommon.AppendError
					(
						"APENGINE_ARTWORK_GETARTWORKS_FAILED",
						this.GetType().ToString(),
						"GetArtworks",
						null,
						strReturn
					);
					return this.objErrorCommon.ErrorCollectionXML;
				}
				// The list is parsed only after a successful search; a failed search returns
				// error XML above.
				objXPathDocument = new XPathDocument(new StringReader(ArtworkList));
				XPathNavigator objXPathNavigator = objXPathDocument.CreateNavigator();
				// Only ARTWORK children of the ARTWORKCOLLECTION root are copied, so any other
				// content of the root is dropped from the rebuilt list.
				XPathNodeIterator objArtworkNodes = objXPathNavigator.Select("ARTWORKCOLLECTION/ARTWORK");

				int nCurrCount = 0;
				sb.Append("<ARTWORKCOLLECTION>");
				while (objArtworkNodes.MoveNext())
				{
					// The counter increases before the check. With ResultSize 2 and five nodes,
					// nodes 1 and 2 are appended, and node 3 makes the count 3, which ends the
					// loop.
					nCurrCount++;
					if (nCurrCount > ResultSize)
					{
						break;
					}
					sb.Append(objArtworkNodes.Current.OuterXml);
				}
				sb.Append("</ARTWORKCOLLECTION>");

				ArtworkList = sb.ToString();

				objXPathDocument = null;
			}

			// After trimming, strReturn is still null from the successful search.
			return strReturn;
		}

		#endregion
	}
}
