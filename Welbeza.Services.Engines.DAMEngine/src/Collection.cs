/*
 * Manages collections of digital assets: creating and updating them, adding and removing assets,
 * pasting from a cart, deleting them outright or through a recycle bin, restoring them, copying
 * and moving them between sections, and changing their owner. Most public methods first run a
 * SearchHelper query for the section that holds the collection, then read that section's owner and
 * SECURITYPOLICY/POLICYDETAILS and ask Section.IsAccessAllowed for a named permission. Changes are
 * built as Operation objects, added to an OperationQueue, serialized through its Xml property and
 * run by OMInterface.Execute; throughout, a non-null string from a search or an execute is treated
 * as failure. Errors are appended to an ALEngineError accumulator and its ErrorCollectionXML is
 * returned, while several methods return null on success. The instance fields are scratch state
 * that every method overwrites, so one instance holds the state of only one call at a time.
 */
#region "NameSpaces Referred"

using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.UGMEngine;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
	/// <summary>
	/// Provides the operations on collections of digital assets.
	/// </summary>
	public class Collection : ALBaseEngine
	{
		/// <summary>
		/// Scratch queue that each method replaces. Queues holding one operation are built with
		/// false and queues holding several operations with true; every queue is serialized once
		/// through its Xml property and sent in a single Execute call.
		/// </summary>
		OperationQueue QMQueueObj;
		Operation OperObj;
		OMInterface OMIObj;
		/// <summary>
		/// Holds the last error string returned by a search, a relationship lookup or an Execute.
		/// Each method overwrites it, and MarkCollectionForDelete and RestoreCollections return it
		/// directly when the recycle bin lookup fails.
		/// </summary>
		string ErrorXML;
		/// <summary>
		/// Serialized queue passed by reference to OMInterface.Execute. CreateCollection reads the
		/// create result back out of it after the call, so the value it holds after Execute matters
		/// and not only the value sent.
		/// </summary>
		string OperationXML;
		SearchHelper SearchObj;
        /// <summary>
        /// Created once in the constructor, so errors appended by one call are still in it on the
        /// next call. RemoveFromCollection and ChangeCollectionOwner are the only methods that
        /// replace it with a fresh instance; CopyCollection and both MoveCollection methods use a
        /// local accumulator instead.
        /// </summary>
        ALEngineError ALEngineErrorObj;
        /// <summary>
        /// Shared helper for recycle bin ids, relationship types, job-detail logging and per-item
        /// error details. FormExtraInformationNode fills the ExtraInformationNode property that the
        /// next AppendError call reads, so the two calls must stay next to each other and in that
        /// order.
        /// </summary>
        private CommonFunctions CommonFunctionsObj;
        /// <summary>
        /// Used only by the public MoveCollection for its permission check; the other methods
        /// create their own local Section object.
        /// </summary>
        private Section SectionObj;
        /// <summary>
        /// Key/value details attached to per-item errors. The batch methods create a new dictionary
        /// at their start and Clear it before each group of Add calls, because StringDictionary.Add
        /// throws when a key such as SECTIONPATH is already present.
        /// </summary>
        private StringDictionary strdict_AdditionalInfo;

		/// <summary>
		/// Passes the caller's identity to the base engine and builds the error accumulator and
		/// helpers with the same user, language and tenant, so they act for the same caller.
		/// </summary>
		public Collection (ulong UserID, string Language, string TenantName):base(UserID, Language, TenantName)
		{
            this.ALEngineErrorObj = new ALEngineError();
            this.CommonFunctionsObj = new CommonFunctions(this.UserID, this.Language, this.TenantName);
            this.SectionObj = new Section(this.UserID, this.Language, this.TenantName);
		}
		#region Create Collection
		///<summary> 
		/// This method is used to create a collection based on the current users credentials.
		///</summary>  
		///<param name="CollectionXML" type="string" >
        ///<paramInfo>
		///   A xml stream containing the values needed to create a collection.
        ///</paramInfo>
		///</param>
		///<returns>
		///   Returns null if success, else returns the error message.
        ///</returns>
		public string CreateCollection (ref string CollectionXML)
		{
            // Steps: read the target section id from the input, look up that section's owner and
            // policy, require DW_CREATE_PERMISSION, add an owner element if there is none, run
            // CREATEDATA, then replace CollectionXML with the create result. The return value is
            // null on success or error XML.
            string strErrorXML = null;
			string ReturnErrorXml = null;
			XmlDocument tempXMLDoc=null;
			XmlDocument CollectionXMLDoc=null;
			XmlNode SecurityPolicySingleNode=null;
			XmlNode XMLNodeTemp=null;
			XmlNode UserIDNode=null;
			string SecurityPolicyXML;
			string SectionID;
			Section tempSectionObj=null;
            XmlNode OwnerNode = null;
            XmlNode DocumentNode = null;
            XmlNode SectionIDNode = null;

            try
			{
				CollectionXMLDoc=new XmlDocument();
                // Malformed input makes LoadXml throw. The catch below reports it as
                // COLLECTIONCREATIONFAILED and no search is run.
                CollectionXMLDoc.LoadXml(CollectionXML);
                DocumentNode = CollectionXMLDoc.DocumentElement;

                SectionIDNode = CollectionXMLDoc.SelectSingleNode("*/SECTION_COLLECTION");
                if (SectionIDNode == null)
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONNODEDOESNOTEXISTS", this.GetType().ToString(), "CreateCollection", null, null);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
				}
                SectionID = SectionIDNode.InnerText;

                //Security policy of the Section
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				// A single section is expected for one section id, so the result size is capped at
				// one.
				SearchObj.SearchAllFacets= false ;		
				SearchObj.MaxResultSize=1;
				SearchObj.Init("SECTION","ENTITY"); 
				//search section by section id and security policy
				SearchObj.AddFilter("SECTIONID","EQUALTO",SectionID,false,"SECTION");
				// The whole security policy entity and the section owner's USERID are fetched
				// together, because both are needed for the IsAccessAllowed call below.
				SearchObj.AddFields("ENTITY",null,"SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("USERID","SECTION.SECTION_OWNER");
				// DoSearch returns error text on failure and writes the result document into the
				// ref argument on success. Every search in this class follows that convention.
				ErrorXML = SearchObj.DoSearch( ref ReturnErrorXml );
				if(ErrorXML != null)
				{
                    ReturnErrorXml = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "CreateCollection", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
				}
				tempXMLDoc=new XmlDocument();
				// The search result has SECTIONCOLLECTION as its root and one SECTION element per
				// matching section. Both paths below read the first SECTION.
				tempXMLDoc.LoadXml(ReturnErrorXml);
				SecurityPolicySingleNode =  tempXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY" );
                UserIDNode = tempXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                // A missing owner gives SECTIONOWNERNOTFOUND, and an owner with no policy gives
                // SECTIONSECURITYPOLICYNODEDOESNOTEXISTS. Past this block both nodes are known to
                // be non-null.
                if (UserIDNode != null)
				{
					if(SecurityPolicySingleNode == null)
					{
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", this.GetType().ToString(), "CreateCollection", null, null);
                        strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorXML;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CreateCollection", null, null);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }

                // The inner XML of POLICYDETAILS is what IsAccessAllowed evaluates. A policy
                // without that child makes this line throw, and the catch reports the general
                // creation failure.
                SecurityPolicyXML = SecurityPolicySingleNode.SelectSingleNode( "POLICYDETAILS" ).InnerXml;

                //check whether the user is given access(allowed by the Security Policy of the Section) to create collection
                tempSectionObj = new Section( this.UserID, this.Language, this.TenantName ); 
                // The section owner's id and the policy are passed to the check. The calling user
                // reaches Section only through the constructor arguments of tempSectionObj.
                if( !tempSectionObj.IsAccessAllowed( UserIDNode.InnerText, SecurityPolicyXML, "DW_CREATE_PERMISSION" ) )
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", this.GetType().ToString(), "CreateCollection", null, null);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
				}

                // Add the ownership information ( similar to other pieces of the engine services )
                // for enhanced security
                if (DocumentNode.SelectSingleNode("COLLECTION_OWNER") == null)
                {
                    // The owner element is added only when the input has no COLLECTION_OWNER
                    // child, so an owner supplied by the caller is kept as it is.
                    OwnerNode = CollectionXMLDoc.CreateElement("COLLECTION_OWNER");

                    ((XmlElement)OwnerNode).SetAttribute("TYPE", "RELATION");

                    // The owner is the calling user's id, written with the TYPE="RELATION"
                    // attribute that this class also puts on SECTION_COLLECTION and
                    // COLLECTION_DIGITALASSETS elements.
                    OwnerNode.InnerText = this.UserID.ToString();

                    // After the append, CollectionXML is reset from OuterXml so the CREATEDATA
                    // operation below sends the added owner. Changing the order of these steps
                    // would drop the owner from the request.
                    DocumentNode.AppendChild(OwnerNode);

                    // Get the modified xml string back
                    CollectionXML = DocumentNode.OuterXml;
                }

                // One CREATEDATA operation whose INPUTXML is the possibly augmented collection
                // XML.
                QMQueueObj= new OperationQueue(false);
				OperObj=new Operation("ENTITY","CREATEDATA");
				OperObj.AddParameter("INPUTXML",CollectionXML);
				QMQueueObj.AddOperation(OperObj);
				OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				// Execute takes the operation XML by reference. On success the same variable holds
				// the data that processReturnXML parses below.
				ErrorXML=OMIObj.Execute(ref OperationXML);
				if( ErrorXML != null )                
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONCREATIONFAILED", this.GetType().ToString(), "CreateCollection", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }
                // The caller's CollectionXML now holds the CREATEDATA result instead of the input
                // it sent.
                CollectionXML = CommonFunctions.processReturnXML(OperationXML, "CREATEDATA");
			}
			catch(Exception ex)
			{
				// The exception is written to the tenant's trace log as exception XML. The value
				// returned is the accumulator's XML with COLLECTIONCREATIONFAILED appended, not
				// the raw exception XML.
				strErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONCREATIONFAILED", this.GetType().ToString(), "CreateCollection", ex, null);
                strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            return null;
		}
		#endregion

		#region AddToCollection
		///<summary> 
		/// This method is used to add a set of selected Digital assets to a Collection.
		///</summary>        
		///<param name="CollectionID" type="ulong" >
        ///<paramInfo>
        ///   The collection id to which the digital assets have to be added.
        ///</paramInfo>
		///</param>
		///<param name="DigitalAssetIDListXML" type="string" >
        ///<paramInfo>
        ///   XML string containing the digital assets to be added to the collections.
        ///</paramInfo>
		///</param>
		///<returns>
        ///   Returns null if success, else returns the error xml.
        ///</returns>
		public string AddToCollection(ulong CollectionID, string DigitalAssetIDListXML)
		{
            // Steps: find the section that contains the collection, require DW_CREATE_PERMISSION
            // on it, read the COLLECTION_DIGITALASSETS relationship type, then queue one
            // ASSOCIATEINSTANCE per asset id and execute them together. The return value is null
            // on success or error XML.
            string ErrorReturn = null;
            string ReturnErrorXML = null;
			XmlNode SectionSingleNode;
			XmlNode SecurityPolicySingleNode;
			string SecurityPolicyXML;
			string SectionID;
			XmlDocument ReturnXMLDoc=null;
			Section SectionObj;
			XmlDocument TempXMLDoc=null;
			XmlNode AssemblyNode;
			XmlNode AssemblyIDNode;
			XmlNode XMLNodeTemp;
			string AssemblyString;
			ulong AssemblyID=0;
			XmlNode RelationshipTypeNodes;
			string StrAssociatedNode;
			XmlDocument RelationshipXmlDoc=null;
			XmlNode RelatedAssociatesTypeNode;
			string AssociatedTypeModeId;
			XmlNode ContainsIDNode;
			XmlDocument DigitalAssetXmlDoc=null;
			XmlNodeList DigitalAssetIDList;
			string DigitalAssetIDString;
            XmlNode UserIDNode;

			try
			{
				SearchObj= new SearchHelper(this.UserID, this.Language, this.TenantName);	
				SearchObj.SearchAllFacets=false;																											
				SearchObj.MaxResultSize=1;
				SearchObj.Init("SECTION","ENTITY"); 
				// The filter matches COLLECTIONID through SECTION.SECTION_COLLECTION, so the hit
				// is the section that holds this collection and not the collection itself.
				SearchObj.AddFilter("COLLECTIONID","EQUALTO",CollectionID.ToString(), false, "SECTION.SECTION_COLLECTION");
				SearchObj.AddFields("ENTITY",null,"SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("SECTIONID","SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
				ErrorXML = SearchObj.DoSearch( ref ReturnErrorXML );
				if(ErrorXML != null)				
				{
                    ReturnErrorXML = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "AddToCollection", null, ErrorXML);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
				}
				ReturnXMLDoc=new XmlDocument();
				ReturnXMLDoc.LoadXml(ReturnErrorXML);
				SectionSingleNode=ReturnXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID");
				// If no section holds the collection, SelectSingleNode returns null and this line
				// throws, which ends in ADDTOCOLLECTIONFAILED.
				SectionID=SectionSingleNode.InnerText;
				SecurityPolicySingleNode =  ReturnXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY" );
                UserIDNode = ReturnXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                if (UserIDNode != null)
				{
					if(SecurityPolicySingleNode == null)
					{
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", this.GetType().ToString(), "AddToCollection", null, null);
                        ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorReturn;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "AddToCollection", null, null);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }

                SecurityPolicyXML= SecurityPolicySingleNode.SelectSingleNode( "POLICYDETAILS" ).InnerXml;

				SectionObj = new Section ( this.UserID, this.Language, this.TenantName ); 
				// Adding assets to a collection is checked against the section's create
				// permission, the same permission CreateCollection requires.
				if( !SectionObj.IsAccessAllowed( UserIDNode.InnerText, SecurityPolicyXML, "DW_CREATE_PERMISSION" ) )
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", this.GetType().ToString(), "AddToCollection", null, null);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }

                QMQueueObj = new OperationQueue( false );
				// READRELATIONSHIPBYNAME fetches the container type, contained type and
				// relationship type ids of COLLECTION_DIGITALASSETS. Every association built below
				// needs these ids.
				OperObj=new Operation("RELATION","READRELATIONSHIPBYNAME");
				OperObj.AddParameter( "RELATIONSHIPNAME", "COLLECTION_DIGITALASSETS" );
				QMQueueObj.AddOperation( OperObj );
				OperationXML= QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				// GetTypeData writes its result into ReturnErrorXML. The search result stored
				// there earlier has already been parsed into ReturnXMLDoc, so reusing the variable
				// loses nothing.
				ErrorXML = OMIObj.GetTypeData( OperationXML, ref ReturnErrorXML );
				if(ErrorXML != null)
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_GETCOLLECTIONDIGITALASSETRELATIONTYPEDETAILSFAILED", this.GetType().ToString(), "AddToCollection", null, ErrorXML);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
				}

				// Now compose the XML for associating 
				RelationshipXmlDoc=new XmlDocument();
				RelationshipXmlDoc.LoadXml(ReturnErrorXML);
				// The relationship type fields are read as direct children of the returned
				// document element.
				RelatedAssociatesTypeNode = RelationshipXmlDoc.DocumentElement;
				TempXMLDoc=new XmlDocument();
				// One ASSEMBLY template is built once. Inside the loop only CONTAINSID and
				// ASSEMBLYID change per asset, and everything else is shared by all associations.
				AssemblyNode=TempXMLDoc.CreateElement("ASSEMBLY");
				TempXMLDoc.AppendChild(AssemblyNode);
				AssemblyIDNode=TempXMLDoc.CreateElement("ASSEMBLYID");
				AssemblyNode.AppendChild(AssemblyIDNode);

				//ParentID
				XMLNodeTemp=TempXMLDoc.CreateElement("CONTAINERID");				
				// In the association the collection is the container and each digital asset is the
				// contained entity.
				XMLNodeTemp.InnerText=CollectionID.ToString();
				AssemblyNode.AppendChild(XMLNodeTemp);

				//ChildID
				ContainsIDNode=TempXMLDoc.CreateElement("CONTAINSID");				
				AssemblyNode.AppendChild(ContainsIDNode);

				//Type
				XMLNodeTemp=TempXMLDoc.CreateElement("TYPE");				
				XMLNodeTemp.InnerText="ENTITY";
				AssemblyNode.AppendChild(XMLNodeTemp);

				//ParentTypeID
				RelationshipTypeNodes=RelatedAssociatesTypeNode.SelectSingleNode("CONTAINERTYPEID");				
				// The four type values are copied from the relationship data. If any of these
				// children is missing, InnerText is read on null and the call ends in the catch.
				StrAssociatedNode=RelationshipTypeNodes.InnerText;
				XMLNodeTemp=TempXMLDoc.CreateElement("CONTAINERTYPEID");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild(XMLNodeTemp);

				//ChildTypeID
				RelationshipTypeNodes=RelatedAssociatesTypeNode.SelectSingleNode("CONTAINSTYPEID");				
				StrAssociatedNode=RelationshipTypeNodes.InnerText;
				XMLNodeTemp=TempXMLDoc.CreateElement("CONTAINSTYPEID");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild(XMLNodeTemp);

				//RelationShipType
				RelationshipTypeNodes=RelatedAssociatesTypeNode.SelectSingleNode("RELATIONSHIPTYPE");				
				StrAssociatedNode=RelationshipTypeNodes.InnerText;
				XMLNodeTemp=TempXMLDoc.CreateElement("RELATIONSHIPTYPE");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild(XMLNodeTemp);

				//RelationshipTypeID
				RelationshipTypeNodes=RelatedAssociatesTypeNode.SelectSingleNode("RELATIONSHIPTYPEID");				
				StrAssociatedNode=RelationshipTypeNodes.InnerText;
				XMLNodeTemp=TempXMLDoc.CreateElement("RELATIONSHIPTYPEID");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild(XMLNodeTemp);

				//Process Digital Assets recursively
				QMQueueObj=null;
				// A single multi-operation queue holds every association, so all assets are sent
				// in one Execute call.
				QMQueueObj= new OperationQueue( true );
				DigitalAssetXmlDoc=new XmlDocument();
				DigitalAssetXmlDoc.LoadXml( DigitalAssetIDListXML );
				// Only DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID elements are read. An
				// input with none of them leaves the queue empty, and it is still executed.
				DigitalAssetIDList= DigitalAssetXmlDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
				foreach(XmlNode ChildNodeTemp in DigitalAssetIDList)
				{
					DigitalAssetIDString=ChildNodeTemp.InnerText;
					ContainsIDNode.InnerText=DigitalAssetIDString;
					// Each association gets a fresh id from UniqueID. For three asset ids the
					// queue holds three ASSEMBLY payloads with distinct ASSEMBLYID values and the
					// same container and type ids.
					Welbeza.UniqueID.Read(ref AssemblyID);					
					AssemblyIDNode.InnerText=AssemblyID.ToString();
					// The template is serialized to a string before the next iteration changes it,
					// so each queued operation keeps its own asset id.
					AssemblyString=TempXMLDoc.OuterXml;
                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
					OperObj.AddParameter("INPUTXML", AssemblyString );
					QMQueueObj.AddOperation( OperObj );
				}
				OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				// Any failure reported by Execute becomes one
				// ADDINGDIGITALASSETSTOCOLLECTIONFAILED error for the whole batch.
				ErrorXML = OMIObj.Execute(ref OperationXML);
				if( ErrorXML != null )                
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ADDINGDIGITALASSETSTOCOLLECTIONFAILED", this.GetType().ToString(), "AddToCollection", null, ErrorXML);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }
			}
			catch(Exception ex)
			{
				ErrorReturn=ALEngineError.PrepareExceptionXML (ex); 
                ExceptionTracing.LogError(this.TenantName, ErrorReturn);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ADDTOCOLLECTIONFAILED", this.GetType().ToString(), "AddToCollection", ex, null);
                ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                return ErrorReturn;
            }
            return null;
		}
		#endregion
		
		#region PasteFromCart
		///<summary> 
		/// This method is used to add selected assets from cart to the Collection.
		///</summary>   
		///<param name="CollectionID" type="ulong" >
        ///<paramInfo>
        ///   The collection id to which the digital assets have to be added.
        ///</paramInfo>
		///</param>
		///<param name="SelectedCartAssetsXML" type="string" >
        ///<paramInfo>
        ///   Xml string containing the selected cart assets details.
        ///</paramInfo>
		///</param>
		///<returns>
        ///   Returns null if success, else returns the error xml.
        ///</returns>
		public string PasteFromCart(ulong CollectionID,string SelectedCartAssetsXML)
		{
			// Reads the ids already in the collection, keeps only the selected cart assets that
			// are not among them, and passes the rest to AddToCollection. Permission checks
			// therefore happen inside AddToCollection.
			string ReturnErrorXML = null;
            string ErrorReturn = null;
			XmlDocument ReturnXMLDoc=null;
			string StrReturnXML;
			XmlNodeList DuplicateList;
			StringBuilder StrBuilder=null;
			StringBuilder StrBuilder1 = null;
			StringBuilder DigitalAssetCollection;
            string SearchXML;
            XPathDocument tempXPathDoc;
            XPathNavigator DigitalAssetNav;
            XPathNodeIterator DigitalAssetNodes;

			try
			{
				ReturnXMLDoc = new XmlDocument();
				StrBuilder=new StringBuilder(100);
				StrBuilder1 = new StringBuilder(100);
				DigitalAssetCollection=new StringBuilder(100);

                //get the contents of collection
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets= false ;		
				// No MaxResultSize is set here, because the search is for one collection with all
				// its asset ids.
				SearchObj.Init("COLLECTION","ENTITY"); 
				//search collection by collection id
				SearchObj.AddFilter("COLLECTIONID","EQUALTO",CollectionID.ToString(),false,"COLLECTION");
                // Only the DIGITALASSETID values under COLLECTION_DIGITALASSETS are requested; the
                // duplicate check below needs nothing else.
                SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");
				SearchXML=SearchObj.DoSearch(ref ReturnErrorXML);
				if(SearchXML!=null)                
				{
                    ReturnErrorXML = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", this.GetType().ToString(), "PasteFromCart", null, SearchXML);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }
				// The result root is COLLECTIONCOLLECTION, which the XPath template below depends
				// on.
				ReturnXMLDoc.LoadXml(ReturnErrorXML);
				
                // The selection is read through an XPathDocument, which offers navigation only and
                // no editing.
                tempXPathDoc = new XPathDocument(new StringReader(SelectedCartAssetsXML));
				DigitalAssetNav=tempXPathDoc.CreateNavigator();
				DigitalAssetNodes=DigitalAssetNav.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
              
				// XPath template with a placeholder that is replaced for each selected id. For id
				// 7 the query becomes ...DIGITALASSETID[text()='7'].
				StrBuilder1.Append("COLLECTIONCOLLECTION/COLLECTION/COLLECTION_DIGITALASSETS/DIGITALASSET/DIGITALASSETID[text()='$AL$DIGITALASSETID$AL$']");

				// remove the duplicates from the selected cart assets nodes
                foreach (XPathNavigator selectedItem in DigitalAssetNodes)
				{
					// A non-empty match means the asset is already in the collection and is
					// skipped. Only ids already in the collection are dropped; an id repeated
					// within the selection passes each time.
					DuplicateList = ReturnXMLDoc.SelectNodes( StrBuilder1.ToString().Replace( "$AL$DIGITALASSETID$AL$", selectedItem.InnerXml ).ToString() );
					if(DuplicateList.Count == 0)
					{
						// this node needs to be added to the digital assets
						StrBuilder.Append("<DIGITALASSET>");
                        // The DIGITALASSETID element is wrapped as
                        // <DIGITALASSET><DIGITALASSETID>7</DIGITALASSETID></DIGITALASSET>, the
                        // shape AddToCollection selects.
                        StrBuilder.Append(selectedItem.OuterXml);
						StrBuilder.Append("</DIGITALASSET>");
					}
				}
				// compose the remaining digital assets as xml to giveaway
				if(StrBuilder.ToString() != "")
				{
					// This runs only when at least one asset survived the filter. If every
					// selected asset is already in the collection, nothing is added and null is
					// returned.
					DigitalAssetCollection.Append("<DIGITALASSETCOLLECTION>");
					DigitalAssetCollection.Append(StrBuilder.ToString());
					DigitalAssetCollection.Append("</DIGITALASSETCOLLECTION>");            
					// The result of AddToCollection, null or error XML, is returned unchanged.
					ErrorReturn=AddToCollection(CollectionID,DigitalAssetCollection.ToString());
					return ErrorReturn;
				}
			}
			catch(Exception ex)
			{
				ErrorReturn=ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorReturn);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", this.GetType().ToString(), "PasteFromCart", ex, null);
                ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                return ErrorReturn;
            }
            return null;
		}
        
		///<summary> 
		/// This method is called when selected assets from cart need to be added to a collection. In this case, since the assets are already 
		/// lined to a transfer, only the ids are passed back.  This method will call the paste methods on cart  and then add the assets to 
		/// the collection.
		///</summary>   
		///<param name="CollectionID" type="ulong" >
        ///<paramInfo>
        ///   The collection id to which the digital assets have to be added.
        ///</paramInfo>
		///</param>
		///<returns>
        ///   Returns null if success, else returns the error xml.
        ///</returns>
		public string PasteFromCart(ulong CollectionID)
		{
			// Variant that takes its assets from the cart rather than from the caller.
			// Cart.PasteFromCart supplies the assets, those already in the collection are dropped,
			// and the remainder goes to AddToCollection.
			string ReturnErrorXML = null;
            string ErrorReturn = null;
			XmlDocument ReturnXMLDoc=null;
			XmlDocument AssetsXMLDoc=null;
			XmlDocument DigitalAssetCollectionDoc=null;
			string DigitalAssetCollection = null;
			XmlNode DigitalAssetIDNode;
			XmlNode CarContentsNode;
			XmlNode DigitalAssetNode;
			XmlNode CartDigitalAssetNode;
			string CartAssetsXML;

			XmlDocument CartPasteXMLDoc;
			XmlNodeList SelectedCartAssets;
			Cart AddCartObject;

			XmlNode AssetsCartAssets;
			XmlNodeList DuplicateList;
			StringBuilder StrBuilder;
            StringBuilder tempStrBuilder;
            string SearchXML;

			try
			{
				ReturnXMLDoc = new XmlDocument();
				AssetsXMLDoc= new XmlDocument();
                tempStrBuilder = new StringBuilder(50);

                // get the contents of collection
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets= false ;		
				SearchObj.Init("COLLECTION","ENTITY"); 
				//search collection by collection id
				SearchObj.AddFilter("COLLECTIONID","EQUALTO",CollectionID.ToString(),false,"COLLECTION");
                // As in the other overload, only the asset ids of the collection are fetched, to
                // serve as the duplicate filter.
                SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");
				SearchXML = SearchObj.DoSearch( ref ReturnErrorXML );
				if( SearchXML !=null ) 
				{
                    ReturnErrorXML = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", this.GetType().ToString(), "PasteFromCart", null, SearchXML);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }
				ReturnXMLDoc.LoadXml( ReturnErrorXML );

                // Builds a request of the form
                // CARTCONTENTS/CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID with an empty id and
                // passes it to Cart.PasteFromCart.
                AssetsXMLDoc = new XmlDocument();
                CarContentsNode = AssetsXMLDoc.CreateElement("CARTCONTENTS");
                AssetsXMLDoc.AppendChild(CarContentsNode);
                CartDigitalAssetNode = AssetsXMLDoc.CreateElement("CART_DIGITALASSET");
                CarContentsNode.AppendChild(CartDigitalAssetNode);
                DigitalAssetNode = AssetsXMLDoc.CreateElement("DIGITALASSET");
                CartDigitalAssetNode.AppendChild(DigitalAssetNode);
                DigitalAssetIDNode = AssetsXMLDoc.CreateElement("DIGITALASSETID");
                DigitalAssetNode.AppendChild(DigitalAssetIDNode);
                DigitalAssetIDNode = null;

                // InnerXml of the document is the whole request element tree.
                CartAssetsXML = AssetsXMLDoc.InnerXml;
                AddCartObject = new Cart(this.UserID, this.Language, this.TenantName);
                // Cart.PasteFromCart fills DigitalAssetCollection by reference with XML that is
                // loaded on the next lines.
                ErrorReturn = AddCartObject.PasteFromCart(CartAssetsXML, ref DigitalAssetCollection);
                CartPasteXMLDoc = new XmlDocument();
                CartPasteXMLDoc.LoadXml(DigitalAssetCollection);

                // The Cart result is expected to have CARTCOLLECTION as its root, with assets
                // under CART/CART_DIGITALASSET/DIGITALASSET.
                SelectedCartAssets = CartPasteXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET");
                StrBuilder = new StringBuilder();
                tempStrBuilder = new StringBuilder();

                foreach (XmlNode SelectedNodeTemp in SelectedCartAssets)
                {
                    DigitalAssetIDNode = SelectedNodeTemp.SelectSingleNode("DIGITALASSETID");
                    // The builder is emptied at each iteration, so every query holds exactly one
                    // asset id.
                    tempStrBuilder.Remove(0, tempStrBuilder.Length);
                    // The predicate [.='id'] compares the string value of the element and matches
                    // the same text as the [text()=...] form in the other overload. For id 7 it
                    // matches an existing DIGITALASSETID of 7.
                    tempStrBuilder.AppendFormat("COLLECTIONCOLLECTION/COLLECTION/COLLECTION_DIGITALASSETS/DIGITALASSET/DIGITALASSETID[.='{0}']", DigitalAssetIDNode.InnerText);
                    DuplicateList = ReturnXMLDoc.SelectNodes( tempStrBuilder.ToString());

                    if (DuplicateList.Count <= 0)
                    {
                        // The whole DIGITALASSET element is copied, including any children besides
                        // DIGITALASSETID that the cart returned.
                        StrBuilder.Append(SelectedNodeTemp.OuterXml);
                    }
                }
                DigitalAssetCollectionDoc = new XmlDocument();
                AssetsCartAssets = DigitalAssetCollectionDoc.CreateElement("DIGITALASSETCOLLECTION");
				DigitalAssetCollectionDoc.AppendChild(AssetsCartAssets);
				// An empty builder means that no new asset remains. In that case nothing is sent
				// and the method falls through to return null.
				if(StrBuilder.ToString()!="")
				{
					// Setting InnerXml parses the joined DIGITALASSET fragments under the
					// DIGITALASSETCOLLECTION root that AddToCollection expects.
					AssetsCartAssets.InnerXml=StrBuilder.ToString();
					ErrorReturn=AddToCollection(CollectionID,AssetsCartAssets.OuterXml);
					return ErrorReturn;
				}
			}
			catch(Exception ex)
			{
                ErrorReturn = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorReturn);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_PASTEFROMCARTFAILED", this.GetType().ToString(), "PasteFromCart", ex, null);
                ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                return ErrorReturn;
			}
            return null;
		}
		#endregion
		
		#region RemoveFromCollection
		///<summary> 
		/// This method is used to remove set of selected Digital assets from collection.
		///</summary>   
		///<param name="CollectionID" type="ulong" >
        ///<paramInfo>
        ///   Collection id from which the selected items are to be removed from
        ///</paramInfo>
		///</param>
		///<param name="DigitalAssetIDListXML" type="string" >
        ///<paramInfo>
        ///   Xml string containing the selected digital asset details to be removed from collection. 
        ///</paramInfo>
		///</param>
		///<returns>
        ///   Returns null if success, else returns the error xml.
        ///</returns>
		public string RemoveFromCollection(ulong CollectionID,string DigitalAssetIDListXML)
		{
			// Steps: find the section that holds the collection, require DW_DELETE_PERMISSION on
			// it, then queue one DISASSOCIATEINSTANCEEX per asset id and execute them together.
			// The return value is null on success or error XML.
			string ReturnErrorXML = null;
            string ErrorReturn=null;
			string ReturnCollectionID;
			string DigitalAssetID;
			string SectionID;
			XmlNode SectionSingleNode;
			XmlNode SecurityPolicySingleNode;
			string SecurityPolicyXML;
			Section SectionObj;
			XmlDocument SecurityPolicyXmlDoc=null;
			XmlNodeList DigitalAssetIDList;
			XmlDocument DigitalAssetXmlDoc=null;
            XmlNode UserIDNode;

            try
			{
				ReturnCollectionID = CollectionID.ToString();
				// A fresh accumulator ensures the error XML returned by this call holds only this
				// call's errors.
				ALEngineErrorObj=new ALEngineError();

				SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets=false;
				SearchObj.MaxResultSize=1;
				SearchObj.Init("SECTION","ENTITY"); 
				SearchObj.AddFilter("COLLECTIONID","EQUALTO",CollectionID.ToString(), false, "SECTION.SECTION_COLLECTION");
				SearchObj.AddFields("ENTITY",null,"SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("SECTIONID","SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
				ErrorXML = SearchObj.DoSearch( ref ReturnErrorXML );
				if( ErrorXML != null )				
				{
                    ReturnErrorXML = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "RemoveFromCollection", null, ErrorXML);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }
				SecurityPolicyXmlDoc=new XmlDocument();
				SecurityPolicyXmlDoc.LoadXml(ReturnErrorXML);
				SectionSingleNode=SecurityPolicyXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID");
                // A collection that belongs to no section leaves SectionSingleNode null, and this
                // line throws into the catch.
                SectionID = SectionSingleNode.InnerText;
				SecurityPolicySingleNode =  SecurityPolicyXmlDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY" );
                UserIDNode = SecurityPolicyXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                if (UserIDNode != null)
				{
					if(SecurityPolicySingleNode == null)
					{
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", this.GetType().ToString(), "RemoveFromCollection", null, null);
                        ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorReturn;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "RemoveFromCollection", null, null);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }
                SecurityPolicyXML = SecurityPolicySingleNode.SelectSingleNode("POLICYDETAILS").InnerXml;

				SectionObj = new Section ( this.UserID, this.Language, this.TenantName ); 
				// Removing assets from a collection needs delete permission on the section,
				// whereas adding them needs create permission.
				if( !SectionObj.IsAccessAllowed( UserIDNode.InnerText, SecurityPolicyXML, "DW_DELETE_PERMISSION" ) )
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", this.GetType().ToString(), "RemoveFromCollection", null, null);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }

				// A single multi-operation queue holds one disassociation per asset id.
				QMQueueObj=new OperationQueue( true );
				DigitalAssetXmlDoc=new XmlDocument();
				DigitalAssetXmlDoc.LoadXml( DigitalAssetIDListXML );
				DigitalAssetIDList= DigitalAssetXmlDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
				foreach( XmlNode ChildNodeTemp in DigitalAssetIDList )
				{
					DigitalAssetID = ChildNodeTemp.InnerText;
					// DISASSOCIATEINSTANCEEX is addressed by container id, contained id and
					// relationship name, so no relationship type lookup is needed, unlike in
					// AddToCollection.
					OperObj=new Operation("RELATION","DISASSOCIATEINSTANCEEX");
					OperObj.AddParameter("CONTAINERID", ReturnCollectionID );
					OperObj.AddParameter("CONTAINSID", DigitalAssetID );
					OperObj.AddParameter("RELATIONSHIPNAME", "COLLECTION_DIGITALASSETS" );
					QMQueueObj.AddOperation( OperObj );
				}

				// do the collection remove from catalog
				OperationXML=QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				// One failure result covers the whole batch and is reported as
				// REMOVEDIGITALASSETSFROMCOLLECTIONFAILED.
				ErrorXML=OMIObj.Execute(ref OperationXML);
				if( ErrorXML != null )                
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_REMOVEDIGITALASSETSFROMCOLLECTIONFAILED", this.GetType().ToString(), "RemoveFromCollection", null, ErrorXML);
                    ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorReturn;
                }
			}
			catch(Exception ex)
			{
				ErrorReturn=ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorReturn);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_REMOVEFROMCOLLECTIONFAILED", this.GetType().ToString(), "RemoveFromCollection", ex, null);
                ErrorReturn = this.ALEngineErrorObj.ErrorCollectionXML;
                return ErrorReturn;
            }
            return null;
		}
		#endregion

		#region UpdateCollection
		///<summary>
		/// This method is used to update collection details, based on the current users credentials.
		///</summary>
		///<param name="CollectionXML" type="string" >
        ///<paramInfo>
		///   A xml stream containing the values needed to update a collection.
        ///</paramInfo>
		///</param>
		///<returns>
		///   Returns null if success, else returns the error xml.
        ///</returns>
		public string UpdateCollection(string CollectionXML)
		{
            // Steps: read the collection id from the input, find the section that holds it,
            // require DW_MODIFY_PERMISSION, and send the input unchanged as UPDATEDATA.
            // CollectionXML is passed by value, so the caller gets no updated data back.
            string strErrorXML = null;
			string ReturnErrorXml = null;
			XmlNode SecurityPolicySingleNode;
			string SecurityPolicyXML;
			Section SectionObj;
			string EntityStructure;
			XmlDocument TempXMLDoc=null;
			XmlDocument CollectionXMLDoc=null;
			XmlNode SectionIDNode;
			XmlNode CollectionIDNode;
			string SectionID;
			string CollectionID;
			XmlNode UserIDNode;

			try
			{
				CollectionXMLDoc=new XmlDocument();
				CollectionXMLDoc.LoadXml(CollectionXML);
				CollectionIDNode=CollectionXMLDoc.SelectSingleNode("*/COLLECTIONID");
                if (CollectionIDNode == null)
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONIDNODEDOESNOTEXISTS", this.GetType().ToString(), "UpdateCollection", null, null);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
					return strErrorXML;
				}
                CollectionID = CollectionIDNode.InnerText;

                //Security policy of the Section
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets= false ;		
				SearchObj.MaxResultSize=1;
                SearchObj.Init("SECTION", "ENTITY");
				//search section by section id and security policy
				SearchObj.AddFilter("COLLECTIONID","EQUALTO",CollectionID, false,"SECTION.SECTION_COLLECTION");
				// Policy, section id and owner are fetched in the same way as in AddToCollection,
				// to check the section's permission.
				SearchObj.AddFields("ENTITY",null,"SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("SECTIONID","SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
				ErrorXML = SearchObj.DoSearch( ref ReturnErrorXml );
				if( ErrorXML != null )                
				{
                    ReturnErrorXml = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "UpdateCollection", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }
                TempXMLDoc = new XmlDocument();
                TempXMLDoc.LoadXml(ReturnErrorXml);
				SectionIDNode=TempXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTIONID" );
				// If the collection belongs to no section, SectionIDNode is null and this line
				// throws into the catch.
				SectionID=SectionIDNode.InnerText;
				SecurityPolicySingleNode =  TempXMLDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY" );
                UserIDNode = TempXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                if (UserIDNode != null)
				{
					if(SecurityPolicySingleNode == null)
					{
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", this.GetType().ToString(), "UpdateCollection", null, null);
                        strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorXML;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateCollection", null, null);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }

                SecurityPolicyXML = SecurityPolicySingleNode.SelectSingleNode( "POLICYDETAILS" ).InnerXml;

				//check whether the user is given access(allowed by the Security Policy of the Section) to add or remove collection
				SectionObj = new Section ( this.UserID, this.Language, this.TenantName ); 
				// Updates are gated by the modify permission, unlike create (DW_CREATE_PERMISSION)
				// and remove (DW_DELETE_PERMISSION).
				if( !SectionObj.IsAccessAllowed( UserIDNode.InnerText, SecurityPolicyXML, "DW_MODIFY_PERMISSION" ) )
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", this.GetType().ToString(), "UpdateCollection", null, null);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }

                QMQueueObj = new OperationQueue( false );
				OperObj=new Operation("ENTITY","UPDATEDATA");
				// The caller's XML is sent unchanged; unlike CreateCollection, no owner element is
				// added.
				OperObj.AddParameter("INPUTXML",CollectionXML);
				QMQueueObj.AddOperation(OperObj);
				OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				ErrorXML=OMIObj.Execute(ref OperationXML);
				if( ErrorXML != null )
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_UPDATECOLLECTIONFAILED", this.GetType().ToString(), "UpdateCollection", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }                
			}
			catch(Exception ex)
			{
				strErrorXML=ALEngineError.PrepareExceptionXML (ex); 
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_UPDATECOLLECTIONFAILED", this.GetType().ToString(), "UpdateCollection", ex, null);
                strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            return null;
		}
		#endregion

		#region DeleteCollection	
		///<summary> 
		/// This method is used to delete a set of collections based on the current users credentials.
		///</summary>  
		///<param name="CollectionIDListXML" type="string" >
        ///<paramInfo>
		///   The xmlstream containing the collections ids.
        ///</paramInfo>
		///</param>
		///<returns>
		///   Returns null if success, else returns the error xml.
        ///</returns>
		public string DeleteCollection(string CollectionIDListXML)
		{
            // Deletes collections for good in a batch. Valid ids become an IN filter, one search
            // returns every owning section, delete permission is checked per section, ENTITY
            // DELETE is queued for the collections of each permitted section, and everything runs
            // in one Execute. Denials are recorded per section and per collection while the other
            // sections are still processed.
            string strErrorXML = null;
			XmlNode SectionSingleNode;
			XmlNode SecurityPolicySingleNode;
			string SectionID;
			string SecurityPolicyXML;
			Section SectionObj;
			string CollectionID;
			XmlNodeList SectionList;
			XmlDocument ReturnXMLDoc=null;
			XmlDocument CollectionIDDoc;
			XmlNodeList CollectionIDNodes;
			StringBuilder InClause;
			string StrComma = null;
			string ReturnErrorXML;
            XmlNode UserIDNode;
            XmlNodeList CollectionNodes;
            ulong ParsedCollectionID;

            try
			{
                StringBuilder strBuilder = new StringBuilder();
                this.strdict_AdditionalInfo = new StringDictionary();

                CollectionIDDoc = new XmlDocument();
                CollectionIDDoc.LoadXml(CollectionIDListXML);
                // Ids whose text does not parse as ulong are skipped. For the ids 12, abc and 15
                // the clause becomes "(12,15)".
                CollectionIDNodes = CollectionIDDoc.SelectNodes("COLLECTIONLIST/COLLECTION/COLLECTIONID");
                InClause=new StringBuilder();
                InClause.Append("(");
                foreach (XmlNode CollectionIDNode in CollectionIDNodes)
                {
                    if (!ulong.TryParse(CollectionIDNode.InnerText, out ParsedCollectionID))
                        continue;
                    // StrComma is null on the first append, so the format produces no leading
                    // comma. Every later id is preceded by a comma.
                    InClause.AppendFormat("{0}{1}", StrComma, CollectionIDNode.InnerText);
                    StrComma = ",";
                }
                // If no id parses, the clause is "()" and the search result decides what follows.
                InClause.Append(")");

                //get the sectionids for the corresponding collectionids
                this.SearchObj=null;
				this.SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				this.SearchObj.SearchAllFacets= false;
                // Results are sorted by SECTIONID.
                this.SearchObj.SortColumnName="SECTIONID";
                this.SearchObj.SortOrder="ASC";
                // Authorization is switched off in the search itself. Access is decided below,
                // section by section, with IsAccessAllowed.
                this.SearchObj.AuthorizationRequired=false;
				this.SearchObj.Init("SECTION","ENTITY"); 
				//search section by collection id and security policy
				this.SearchObj.AddFilter("COLLECTIONID","IN",InClause.ToString(),false,"SECTION.SECTION_COLLECTION");
				// The search also fetches PATH and NAME of the section and the id and NAME of each
				// collection, which go into the per-item error details.
				this.SearchObj.AddFields("ENTITY",null,"SECTION.SECTION_SECURITYPOLICY");
				this.SearchObj.AddFields("SECTIONID","SECTION");
                this.SearchObj.AddFields("PATH", "SECTION");
                this.SearchObj.AddFields("NAME", "SECTION");
                this.SearchObj.AddFields("COLLECTIONID", "SECTION.SECTION_COLLECTION", false, true);
                this.SearchObj.AddFields("NAME", "SECTION.SECTION_COLLECTION", false, true);
                this.SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
				this.SearchObj.AddFields("USERID","SECTION.SECTION_OWNER");
                ReturnErrorXML = null;
				ErrorXML=this.SearchObj.DoSearch( ref ReturnErrorXML );
				if(ErrorXML!=null)				
				{
                    ReturnErrorXML=null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "DeleteCollection", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
				}
				ReturnXMLDoc=new XmlDocument();
                ReturnXMLDoc.LoadXml(ReturnErrorXML);
				
                // Each SECTION element holds the policy and owner of one section, with its
                // collections nested under SECTION_COLLECTION.
                SectionList = ReturnXMLDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
				QMQueueObj=null;
				// A single multi-operation queue gathers the deletes of every permitted section.
				QMQueueObj=new OperationQueue(true);
                // One Section object is reused for every permission check in the loop.
                SectionObj = new Section(this.UserID, this.Language, this.TenantName);
					
				foreach(XmlNode SectionNodeTemp in SectionList)
				{
					SectionSingleNode=SectionNodeTemp.SelectSingleNode("SECTIONID");
					SectionID=SectionSingleNode.InnerText;

					SecurityPolicySingleNode=SectionNodeTemp.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    UserIDNode = SectionNodeTemp.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    if (UserIDNode != null)
					{
						if(SecurityPolicySingleNode != null)
						{
                            // The descendant axis picks up COLLECTION elements at any depth below
                            // SECTION_COLLECTION in the search result for this section.
                            CollectionNodes = SectionNodeTemp.SelectNodes("SECTION_COLLECTION/descendant::COLLECTION");
							SecurityPolicyXML=SecurityPolicySingleNode.SelectSingleNode("POLICYDETAILS").InnerXml;
                            // When access is denied, one DELETEACCESSDENIED error per collection
                            // of the section is recorded, naming section path and collection name.
                            // The continue then skips to the next section.
                            if (!SectionObj.IsAccessAllowed(UserIDNode.InnerText, SecurityPolicyXML, "DW_DELETE_PERMISSION"))
                            {
                                foreach (XmlNode CollectionNode in CollectionNodes)
                                {
                                    strBuilder.Remove(0, strBuilder.Length);
                                    strBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNodeTemp.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);
                                    // FormExtraInformationNode fills the ExtraInformationNode
                                    // property that AppendError reads two lines later.
                                    this.CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, strBuilder.ToString());
                                    // Clear comes before Add because StringDictionary.Add throws
                                    // on a key that is already present.
                                    this.strdict_AdditionalInfo.Clear();
                                    this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                                    this.strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);
                                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "DeleteCollection", this.CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                                }
                                continue;
                            }

                            // The section is permitted, so every collection under it gets an
                            // ENTITY DELETE with entity type name COLLECTION.
                            foreach (XmlNode CollectionNode in CollectionNodes)
                            {
                                CollectionID = CollectionNode.SelectSingleNode("COLLECTIONID").InnerText;
                                OperObj = new Operation("ENTITY", "DELETE");
                                OperObj.AddParameter("ENTITYID", CollectionID);
                                OperObj.AddParameter("ENTITYTYPENAME", "COLLECTION");
                                QMQueueObj.AddOperation(OperObj);
                            }
						}
						else
						{
                            // A section with an owner but no security policy gets a section-level
                            // error with its id, name and path, and none of its collections are
                            // queued.
                            this.CommonFunctionsObj.FormExtraInformationNode(SectionNodeTemp.SelectSingleNode("SECTIONID").InnerText, SectionNodeTemp.SelectSingleNode("NAME").InnerText, SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                            this.strdict_AdditionalInfo.Clear();
                            this.strdict_AdditionalInfo.Add("SECTIONNAME", SectionNodeTemp.SelectSingleNode("NAME").InnerText);
                            this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                            this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", this.GetType().ToString(), "DeleteCollection", this.CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                        }
                    }
                    else
                    {
                        // A section with no owner gets a section-level SECTIONOWNERNOTFOUND error,
                        // and none of its collections are queued.
                        this.CommonFunctionsObj.FormExtraInformationNode(SectionNodeTemp.SelectSingleNode("SECTIONID").InnerText, SectionNodeTemp.SelectSingleNode("NAME").InnerText, SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                        this.strdict_AdditionalInfo.Clear();
                        this.strdict_AdditionalInfo.Add("SECTIONNAME", SectionNodeTemp.SelectSingleNode("NAME").InnerText);
                        this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "DeleteCollection", this.CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                    }
				}

				// do the collection delete in catalog
				OperationXML=QMQueueObj.Xml;
                // The queue is executed even when every section was denied and nothing was added
                // to it.
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				ErrorXML=OMIObj.Execute(ref OperationXML);
				if( ErrorXML != null )
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETECOLLECTIONFAILED", this.GetType().ToString(), "DeleteCollection", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }                
			}
			catch(Exception ex)
			{
				strErrorXML=ALEngineError.PrepareExceptionXML (ex); 
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETECOLLECTIONFAILED", this.GetType().ToString(), "DeleteCollection", ex, null);
                strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            // The accumulator is returned on success as well, so section-level denials reach the
            // caller even when the permitted deletes went through.
            return this.ALEngineErrorObj.ErrorCollectionXML;
		}
		#endregion

		#region MarkCollectionForDelete
		///<summary> 
		/// This method is used to mark the collection for delete.
		///</summary>  
		///<param name="CollectionIDListXML" type="string" >
        ///<paramInfo>
		///   Xml string containing the collection details.
        ///</paramInfo>
		///</param>
		///<returns>
		///  Returns null if success, else returns the error xml.
        ///</returns>
		public string MarkCollectionForDelete(string CollectionIDListXML)
		{
            // Soft-deletes a batch of collections. Each permitted collection is linked to the
            // recycle bin through RECYCLEBIN_COLLECTION, and a single BATCHUPDATE sets
            // MARKEDASDELETED to 1 for the ids with an IN filter; all of it is one queue.
            // Permission results are cached per security policy id, so sections that share a
            // policy are usually checked once.
            string strErrorXML = null;
			XmlNode SectionSingleNode;
			XmlNode SecurityPolicySingleNode;
			string SectionID;
			string SecurityPolicyXML;
			Section SectionObj;
			string CollectionID;
			XmlNodeList SectionList;
			XmlDocument ReturnXMLDoc=null;
			XPathDocument CollectionIDDoc;
			XPathNavigator CollectionIDNav;
			XPathNodeIterator CollectionIDNodes;
			StringBuilder InClause;
			string StrComma = null;
			string ReturnErrorXML;
			XmlDataDocument SectionUpdateXML;
			XmlNode EntityCollectionNode;
			XmlNode SectionNode;
			XmlNode MarkedAsDeletedNode;
            XmlNode FilterListNode;
            XmlNode FilterNode;
            XmlNode ExpressionNode;
            XmlNode OperatorNode;
            XmlNode IsCaseSensitiveNode;
            XmlNode ExpressionValueNode;
			StringCollection SectionIDList;
			StringCollection LstAdministrator;
			StringCollection DeniedSecurityPolicy;
			bool IsAministrator = false;
            string Comma;
			XmlDocument AssemblyDoc = null;
			XmlNode RelationshipTypeSingleNode;
            XmlNode AssemblyNode = null;
            XmlNode AssemblyIDNode = null;
            XmlNode XMLNodeTemp;
            string RecycleBinRelationStr;
            XmlNode RelnTypeSingleNode;
            XmlNode ContainsIDNode = null;
            XmlNode userIDNode;
            string RecycleBinID;
            ulong AssemblyID = 0;
            StringBuilder strBuilder;
            XmlNodeList CollectionNodes;
            string CollectionName;
            string SectionPath;
            StringBuilder ExpressionValue;
            ulong ParsedCollectionID;

            try
            {
                strBuilder = new StringBuilder();
                SectionIDList = new StringCollection();
                LstAdministrator = new StringCollection();
                DeniedSecurityPolicy = new StringCollection();
                SecurityPolicyXML = null;
                SectionObj = null;
                CollectionID = null;
                AssemblyID = 0;

                this.strdict_AdditionalInfo = new StringDictionary();

                CollectionIDDoc = new XPathDocument(new StringReader(CollectionIDListXML));
                CollectionIDNav = CollectionIDDoc.CreateNavigator();
                // Same ulong filter as in DeleteCollection: text such as 12, x or 15 yields
                // "(12,15)".
                CollectionIDNodes = CollectionIDNav.Select("COLLECTIONLIST/COLLECTION/COLLECTIONID");
                // Comma separates the ids written into the BATCHUPDATE filter later on. StrComma
                // is used only for the search clause here.
                Comma = null;
                InClause = new StringBuilder();
                InClause.Append("(");
                foreach (XPathNavigator CollNodes in CollectionIDNodes)
                {
                    if (!ulong.TryParse(CollNodes.Value, out ParsedCollectionID))
                        continue;
                    InClause.AppendFormat("{0}{1}", StrComma, CollNodes.Value);
                    StrComma = ",";
                }
                InClause.Append(")");
                // The root may carry a RECYCLEBINID attribute. GetAttribute returns an empty
                // string when it is absent, which leads to the lookup below.
                RecycleBinID = CollectionIDNav.SelectSingleNode("COLLECTIONLIST").GetAttribute("RECYCLEBINID", "");

                //get the sectionids for the corresponding collectionids
                this.SearchObj = null;
                this.SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                this.SearchObj.SearchAllFacets = false;
                this.SearchObj.SortColumnName = "SECTIONID";
                this.SearchObj.SortOrder = "ASC";
                this.SearchObj.AuthorizationRequired = false;
                this.SearchObj.Init("SECTION", "ENTITY");
                //search section by collection id and security policy
                this.SearchObj.AddFilter("COLLECTIONID", "IN", InClause.ToString(), false, "SECTION.SECTION_COLLECTION");
                this.SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                this.SearchObj.AddFields("SECTIONID", "SECTION");
                this.SearchObj.AddFields("PATH", "SECTION");
                this.SearchObj.AddFields("NAME", "SECTION");
                this.SearchObj.AddFields("COLLECTIONID", "SECTION.SECTION_COLLECTION", false, true);
                this.SearchObj.AddFields("NAME", "SECTION.SECTION_COLLECTION", false, true);
                this.SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                this.SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                ReturnErrorXML = null;
                // The section search matches DeleteCollection field for field, including the
                // section PATH and NAME used in the error details.
                ErrorXML = this.SearchObj.DoSearch(ref ReturnErrorXML);
                if (ErrorXML != null)
                {
                    ReturnErrorXML = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "DeleteCollection", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }
                if (string.IsNullOrEmpty(RecycleBinID))
                {
                    // GetRecycleBinID fills the id by reference. On failure its error text is
                    // returned directly, without passing through the accumulator.
                    ErrorXML = this.CommonFunctionsObj.GetRecycleBinID(ref RecycleBinID);
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;
                }

                // getRelationshipByName returns error text or null, and on success puts the
                // RECYCLEBIN_COLLECTION type XML into the out parameter.
                ErrorXML = this.CommonFunctionsObj.getRelationshipByName("RECYCLEBIN_COLLECTION", out RecycleBinRelationStr);
                if (ErrorXML == null)
                {
                    AssemblyDoc = new XmlDocument();
                    AssemblyDoc.LoadXml(RecycleBinRelationStr);
                    // The type data is expected to have RELATIONSHIPTYPE as its root element.
                    RelnTypeSingleNode = AssemblyDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    if (RelnTypeSingleNode != null)
                    {
                        // Builds a detached ASSEMBLY template whose container is the recycle bin.
                        // OuterXml works on a node that was never appended, and only ASSEMBLYID
                        // and CONTAINSID change per collection.
                        AssemblyNode = AssemblyDoc.CreateElement("ASSEMBLY");
                        AssemblyIDNode = AssemblyDoc.CreateElement("ASSEMBLYID");
                        AssemblyNode.AppendChild(AssemblyIDNode);

                        //ParentTypeID
                        XMLNodeTemp = AssemblyDoc.CreateElement("CONTAINERTYPEID");
                        XMLNodeTemp.InnerText = RelnTypeSingleNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        //ChildTypeID
                        XMLNodeTemp = AssemblyDoc.CreateElement("CONTAINSTYPEID");
                        XMLNodeTemp.InnerText = RelnTypeSingleNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        //RelationshipTypeID
                        XMLNodeTemp = AssemblyDoc.CreateElement("RELATIONSHIPTYPEID");
                        XMLNodeTemp.InnerText = RelnTypeSingleNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        //RelationShipType
                        XMLNodeTemp = AssemblyDoc.CreateElement("RELATIONSHIPTYPE");
                        XMLNodeTemp.InnerText = RelnTypeSingleNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        // TYPE
                        XMLNodeTemp = AssemblyDoc.CreateElement("TYPE");
                        XMLNodeTemp.InnerText = "ENTITY";
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        ContainsIDNode = AssemblyDoc.CreateElement("CONTAINSID");
                        AssemblyNode.AppendChild(ContainsIDNode);

                        // ParentID
                        XMLNodeTemp = AssemblyDoc.CreateElement("CONTAINERID");
                        // The recycle bin id from the input attribute or from the lookup is the
                        // container of every association.
                        XMLNodeTemp.InnerText = RecycleBinID;
                        AssemblyNode.AppendChild(XMLNodeTemp);
                    }
                    else
                    {
                        // Without relationship type data no association can be built, so the
                        // method stops before any search result is processed.
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONRECYCLEBINRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MarkCollectionForDelete", null, null);
                        strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorXML;
                    }
                }


				ReturnXMLDoc=new XmlDocument();
				ReturnXMLDoc.LoadXml(ReturnErrorXML);
				
                SectionList = ReturnXMLDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
				QMQueueObj=null;
				QMQueueObj=new OperationQueue(true);
                SectionObj = new Section(this.UserID, this.Language, this.TenantName);

                // Builds the BATCHUPDATE payload ENTITYCOLLECTION/COLLECTION, holding a FILTERLIST
                // with the filter COLLECTIONID IN (...) and a MARKEDASDELETED value. The filter
                // value stays empty until the loop has gathered the permitted ids.
                SectionUpdateXML = new XmlDataDocument();
				EntityCollectionNode=SectionUpdateXML.CreateElement("ENTITYCOLLECTION");
				SectionNode=SectionUpdateXML.CreateElement("COLLECTION");
            
                
				((XmlElement)SectionNode).SetAttribute("AuthorizationRequired","TRUE");
				EntityCollectionNode.AppendChild(SectionNode);

                FilterListNode = SectionUpdateXML.CreateElement("FILTERLIST");
				SectionNode.AppendChild(FilterListNode);

                FilterNode = SectionUpdateXML.CreateElement("FILTER");
				FilterListNode.AppendChild(FilterNode);

                ExpressionNode = SectionUpdateXML.CreateElement("EXPRESSION");
				ExpressionNode.InnerText="COLLECTIONID";
				FilterNode.AppendChild(ExpressionNode);

                OperatorNode = SectionUpdateXML.CreateElement("OPERATOR");
				OperatorNode.InnerText="IN";
				FilterNode.AppendChild(OperatorNode);

                IsCaseSensitiveNode = SectionUpdateXML.CreateElement("ISCASESENSITIVE");
				IsCaseSensitiveNode.InnerText="NO";
				FilterNode.AppendChild(IsCaseSensitiveNode);

                ExpressionValueNode = SectionUpdateXML.CreateElement("EXPRESSIONVALUE");
				FilterNode.AppendChild(ExpressionValueNode);

				MarkedAsDeletedNode=SectionUpdateXML.CreateElement("MARKEDASDELETED");
				// "1" is the value sent here, while RestoreCollections sends "0" in the same
				// payload shape.
				MarkedAsDeletedNode.InnerText="1";
				SectionNode.AppendChild(MarkedAsDeletedNode);


				// ExpressionValue starts empty; the ids of the permitted collections are appended
				// to it in the loop below.
				StrComma="";
                ExpressionValue = new StringBuilder();
                ExpressionValue.Remove(0, ExpressionValue.Length);

                foreach (XmlNode SectionNodeTemp in SectionList)
				{
					SectionSingleNode=SectionNodeTemp.SelectSingleNode("SECTIONID");
					SectionID=SectionSingleNode.InnerText;
					SecurityPolicySingleNode=SectionNodeTemp.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    userIDNode = SectionNodeTemp.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    if (userIDNode != null)
					{
						if(SecurityPolicySingleNode != null)
						{
                            SecurityPolicyXML=SecurityPolicySingleNode.SelectSingleNode("POLICYDETAILS").InnerXml;
                            CollectionNodes = SectionNodeTemp.SelectNodes("SECTION_COLLECTION/descendant::COLLECTION");
                            // The policy id keys three caches: SectionIDList for policies that
                            // allowed access outside the administrator flag, LstAdministrator for
                            // those allowed with the flag set, and DeniedSecurityPolicy for
                            // denials. A policy id already in SectionIDList skips every check for
                            // any later section.
                            string policyID = SecurityPolicySingleNode.SelectSingleNode("SECURITYPOLICYID").InnerText;
                            if (!SectionIDList.Contains(policyID))
                            {
                                // The owner is compared as text with the caller's id.
                                // LstAdministrator is consulted only on this branch, where the
                                // section owner is the calling user.
                                if (userIDNode.InnerText == this.UserID.ToString())
                                {
                                    if (!LstAdministrator.Contains(policyID))
                                    {
                                        if (!DeniedSecurityPolicy.Contains(policyID))
                                        {
                                            // This overload of IsAccessAllowed also sets
                                            // IsAministrator by reference, and that flag decides
                                            // which cache list receives the policy id when access
                                            // is allowed.
                                            if (!SectionObj.IsAccessAllowed(userIDNode.InnerText, SecurityPolicyXML, "DW_DELETE_PERMISSION", ref IsAministrator))
                                            {
                                                // Denied: one DELETEACCESSDENIED error per
                                                // collection, naming section path and collection
                                                // name. The policy is then remembered as denied and
                                                // the section skipped.
                                                foreach (XmlNode CollectionNode in CollectionNodes)
                                                {
                                                    strBuilder.Remove(0, strBuilder.Length);
                                                    strBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNodeTemp.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);
                                                    this.CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, strBuilder.ToString());
                                                    this.strdict_AdditionalInfo.Clear();
                                                    this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                                                    this.strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);
                                                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                                                }
                                                if (!DeniedSecurityPolicy.Contains(policyID))
                                                    DeniedSecurityPolicy.Add(policyID);
                                                continue;
                                            }

                                            // Allowed: the policy id goes to LstAdministrator or
                                            // to SectionIDList depending on the flag, and
                                            // execution falls through to the queueing loop.
                                            if (IsAministrator)
                                            {
                                                if (!LstAdministrator.Contains(policyID))
                                                    LstAdministrator.Add(policyID);
                                            }
                                            else if (!SectionIDList.Contains(policyID))
                                                SectionIDList.Add(policyID);
                                        }
                                        else
                                        {
                                            // The policy was denied for an earlier section, so the
                                            // same errors are recorded without calling
                                            // IsAccessAllowed again.
                                            foreach (XmlNode CollectionNode in CollectionNodes)
                                            {
                                                strBuilder.Remove(0, strBuilder.Length);
                                                strBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNodeTemp.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);
                                                this.CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, strBuilder.ToString());
                                                this.strdict_AdditionalInfo.Clear();
                                                this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                                                this.strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);
                                                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                                            }
                                            continue;
                                        }
                                    }
                                }
                                else if (!DeniedSecurityPolicy.Contains(policyID))
                                {
                                    // The owner is another user, so a policy already in
                                    // LstAdministrator is checked again here. A policy in
                                    // DeniedSecurityPolicy leads to the else branch below.
                                    if (!SectionObj.IsAccessAllowed(userIDNode.InnerText, SecurityPolicyXML, "DW_DELETE_PERMISSION", ref IsAministrator))
                                    {
                                        foreach (XmlNode CollectionNode in CollectionNodes)
                                        {
                                            strBuilder.Remove(0, strBuilder.Length);
                                            strBuilder.AppendFormat("User does not have delete access on Section : {0} Collection: {1} deletion failed.", SectionNodeTemp.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText);
                                            this.CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, strBuilder.ToString());
                                            this.strdict_AdditionalInfo.Clear();
                                            this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                                            this.strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);
                                            this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                                        }
                                        if (!DeniedSecurityPolicy.Contains(policyID))
                                            DeniedSecurityPolicy.Add(policyID);
                                        continue;
                                    }

                                    // The cache update works as on the owner branch: a grant with
                                    // the administrator flag goes to LstAdministrator and any
                                    // other grant to SectionIDList.
                                    if (IsAministrator)
                                    {
                                        if (!LstAdministrator.Contains(policyID))
                                            LstAdministrator.Add(policyID);
                                    }
                                    else if (!SectionIDList.Contains(policyID))
                                        SectionIDList.Add(policyID);
                                }
                                else
                                {
                                    // A policy denied earlier produces this message, which names
                                    // the collection id in its text where the other branches name
                                    // the collection.
                                    foreach (XmlNode CollectionNode in CollectionNodes)
                                    {
                                        strBuilder.Remove(0, strBuilder.Length);
                                        strBuilder.AppendFormat("Collection Deletion failed.Source Section : {0} Collection: {1}", SectionNodeTemp.SelectSingleNode("PATH").InnerText, CollectionNode.SelectSingleNode("COLLECTIONID").InnerText);
                                        this.CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").InnerText, CollectionNode.SelectSingleNode("NAME").InnerText, strBuilder.ToString());
                                        this.strdict_AdditionalInfo.Clear();
                                        this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                                        this.strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").InnerText);
                                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                                    }
                                    continue;
                                }

                            }

                            // Every collection of a permitted section is added to the filter list
                            // and gets a recycle bin association. For allowed ids 12 and 15 the
                            // filter becomes "(12,15)", and the queue holds two ASSOCIATEINSTANCE
                            // operations followed by one BATCHUPDATE.
                            foreach (XmlNode CollectionNode in CollectionNodes)
                            {
                                CollectionID = CollectionNode.SelectSingleNode("COLLECTIONID").InnerText;
                                ExpressionValue.AppendFormat(@"{0}{1}", Comma, CollectionID);
                                Comma = ",";

                                // A fresh ASSEMBLYID per collection, then CONTAINSID is set;
                                // OuterXml snapshots the template before the next iteration
                                // changes it.
                                UniqueID.Read(ref AssemblyID);
                                AssemblyIDNode.InnerText = AssemblyID.ToString();
                                ContainsIDNode.InnerText = CollectionID;
                                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                                QMQueueObj.AddOperation(OperObj);
                            }
						}
						else
						{
                            this.CommonFunctionsObj.FormExtraInformationNode(SectionNodeTemp.SelectSingleNode("SECTIONID").InnerText, SectionNodeTemp.SelectSingleNode("NAME").InnerText, SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                            this.strdict_AdditionalInfo.Clear();
                            this.strdict_AdditionalInfo.Add("SECTIONNAME", SectionNodeTemp.SelectSingleNode("NAME").InnerText);
                            this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                            this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSECURITYPOLICYNODEDOESNOTEXISTS", this.GetType().ToString(), "MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                        }
                    }
                    else
                    {
                        this.CommonFunctionsObj.FormExtraInformationNode(SectionNodeTemp.SelectSingleNode("SECTIONID").InnerText, SectionNodeTemp.SelectSingleNode("NAME").InnerText, SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                        this.strdict_AdditionalInfo.Clear();
                        this.strdict_AdditionalInfo.Add("SECTIONNAME", SectionNodeTemp.SelectSingleNode("NAME").InnerText);
                        this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "MarkCollectionForDelete", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                    }
                }
                // Nothing is executed when no collection was permitted. In that case only the
                // accumulated denials are returned.
                if (!string.IsNullOrEmpty(ExpressionValue.ToString()))
                {
                    // The gathered ids are wrapped in parentheses to form the IN value, for
                    // example "(12,15)".
                    ExpressionValueNode.InnerText = string.Format(@"({0})",ExpressionValue.ToString());

                    // for the clause value parse only the directory ids that are marked as delete
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    // The BATCHUPDATE is queued after every association, so it is the last
                    // operation of the single Execute call.
                    OperObj.AddParameter("INPUTXML", EntityCollectionNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);

                    // do the collection remove from catalog
                    OperationXML = QMQueueObj.Xml;
                    OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                    ErrorXML = OMIObj.Execute(ref OperationXML);
                    if (ErrorXML != null)
                    {
                        // A failure of the combined call is reported once, as
                        // SECTIONMARKASDELETEDFAILED.
                        this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONMARKASDELETEDFAILED", this.GetType().ToString(), "MarkCollectionForDelete", null, ErrorXML);
                        strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorXML;
                    }
                }
			}
			catch(Exception ex)
			{
				strErrorXML=ALEngineError.PrepareExceptionXML (ex); 
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONMARKASDELETEDFAILED", this.GetType().ToString(), "MarkSectionsForDelete", ex, null);
                strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            // Per-section denials gathered in the loop are returned even when Execute succeeded.
            return this.ALEngineErrorObj.ErrorCollectionXML;
		}
		#endregion

		#region RestoreCollections
		///<summary> 
		/// This method is used to restore a set of deleted collections.
		///</summary>   
		///<param name="CollectionIDListXML" type="string" >
        ///<paramInfo>
		///   The xml stream containing the collection ids.
        ///</paramInfo>
		///</param>
		///<returns>
        ///   Returns null if success, else returns the error xml.
        ///</returns>
		public string RestoreCollections(string CollectionIDListXML)
		{
            // Restores soft-deleted collections, for administrators only. Collections whose
            // section has MARKEDASDELETED above 0 are refused with an error. The others are
            // detached from the recycle bin, and one BATCHUPDATE sets their MARKEDASDELETED back
            // to 0, all in a single Execute.
            string strErrorXML = null;
			XmlNode SecurityPolicySingleNode;
			XmlNode SectionSingleNode;
			string SectionID;
			string SecurityPolicyXML;
			Section SectionObj;
			string CollectionID;
			XmlNodeList SectionList;
			XmlNode CollectionIDNode;
			XmlNodeList CollectionIDNodes;
			XmlDocument ReturnXMLDoc=null;
			XmlDocument CollectionIDDoc;
			XmlNodeList CollectionNodes;
			StringBuilder InClause;
			string StrComma = null;
			string ReturnErrorXML;
			XmlDataDocument SectionUpdateXML;
			XmlNode EntityCollectionNode;
			XmlNode SectionNode;
			XmlNode MarkedAsDeletedNode;
            XmlNode FilterListNode;
            XmlNode FilterNode;
            XmlNode ExpressionNode;
            XmlNode OperatorNode;
            XmlNode IsCaseSensitiveNode;
            XmlNode ExpressionValueNode;
			short MarkedAsDeleted;
			XmlNode CollectionNode;
            string RecycleBinID;
            bool isAdminOrAdminGroupUser = false;
            StringBuilder strBuilder;
            string CollectionName;
            string SectionPath;
            StringBuilder ExpressionValue;
            ulong ParsedCollectionID;

			try
			{
                strBuilder=new StringBuilder();

				SecurityPolicyXML=null;
				MarkedAsDeleted=0;
                this.strdict_AdditionalInfo = new StringDictionary();

                // The helper returns error text on failure and reports admin or admin-group
                // membership by reference. Either a failed check or a non-admin caller ends the
                // method here.
                if( ( ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup( ref isAdminOrAdminGroupUser ) ) != null )
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORECOLLECTIONS_CHECK_WHETHER_USER_IS_ADMIN_FAILED", this.GetType().ToString(), "RestoreCollections", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }                
                else if( !isAdminOrAdminGroupUser )
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORECOLLECTIONS_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", this.GetType().ToString(), "RestoreCollections", null, null);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }

                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				CollectionIDDoc = new XmlDocument();
				CollectionIDDoc.LoadXml(CollectionIDListXML);
				CollectionIDNodes=CollectionIDDoc.SelectNodes("COLLECTIONLIST/COLLECTION/COLLECTIONID");
				InClause=new StringBuilder();
				InClause.Append("(");
				foreach(XmlNode CollectionIDTemp in CollectionIDNodes)
				{
					// Same ulong filter as elsewhere: ids that do not parse are left out of the IN
					// clause.
					if (!ulong.TryParse(CollectionIDTemp.InnerText, out ParsedCollectionID))
						continue;
					InClause.AppendFormat( "{0}{1}", StrComma, CollectionIDTemp.InnerText );
					StrComma=",";
				}
				InClause.Append(")");

                // Reads RECYCLEBINID from the root element. GetAttribute returns an empty string
                // when the attribute is absent, which triggers the lookup further down.
                RecycleBinID = CollectionIDDoc.DocumentElement.GetAttribute("RECYCLEBINID");

                //get the sectionids for the corresponding sectionids
                this.SearchObj = null;
				this.SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				this.SearchObj.SearchAllFacets= false;
                this.SearchObj.SortColumnName="SECTIONID";
                this.SearchObj.SortOrder="ASC";
                this.SearchObj.AuthorizationRequired=false;
				this.SearchObj.Init("SECTION","ENTITY"); 
				//search section by collection id and security policy
				this.SearchObj.AddFilter("COLLECTIONID","IN",InClause.ToString(),false,"SECTION.SECTION_COLLECTION");
				// No policy or owner fields are requested here. Apart from the admin check above,
				// this method makes no per-section permission check.
				this.SearchObj.AddFields("SECTIONID","SECTION");
				this.SearchObj.AddFields("NAME","SECTION");
				this.SearchObj.AddFields("PATH","SECTION");
				// The section's MARKEDASDELETED decides whether its collections may be restored;
				// the flag of each collection is not read.
				this.SearchObj.AddFields("MARKEDASDELETED","SECTION");
                this.SearchObj.AddFields("COLLECTIONID", "SECTION.SECTION_COLLECTION", false, true);
                this.SearchObj.AddFields("NAME", "SECTION.SECTION_COLLECTION", false, true);
                this.SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                ReturnErrorXML = null;
				ErrorXML=this.SearchObj.DoSearch( ref ReturnErrorXML );
				if(ErrorXML!=null)				
				{
                    ReturnErrorXML=null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "RestoreCollections", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
				}
                if (string.IsNullOrEmpty(RecycleBinID))
                {
                    //Get RecycleBin ID
                    ErrorXML = this.CommonFunctionsObj.GetRecycleBinID(ref RecycleBinID);
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;
                }


				ReturnXMLDoc=new XmlDocument();
				ReturnXMLDoc.LoadXml(ReturnErrorXML);
				
					// CollectionNodes holds SECTION elements at this point and is reassigned
					// inside the loop. foreach evaluates its list once, so the reassignment does
					// not change which sections are visited.
					CollectionNodes=ReturnXMLDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
					QMQueueObj=null;
					QMQueueObj=new OperationQueue(true);
                    new Section(this.UserID, this.Language, this.TenantName);
				
					SectionUpdateXML=new XmlDataDocument();
					EntityCollectionNode=SectionUpdateXML.CreateElement("ENTITYCOLLECTION");
					SectionNode=SectionUpdateXML.CreateElement("COLLECTION");
					((XmlElement)SectionNode).SetAttribute("AuthorizationRequired","TRUE");
					EntityCollectionNode.AppendChild(SectionNode);

                    FilterListNode = SectionUpdateXML.CreateElement("FILTERLIST");
					SectionNode.AppendChild(FilterListNode);

                    FilterNode = SectionUpdateXML.CreateElement("FILTER");
					FilterListNode.AppendChild(FilterNode);

                    ExpressionNode = SectionUpdateXML.CreateElement("EXPRESSION");
					ExpressionNode.InnerText="COLLECTIONID";
					FilterNode.AppendChild(ExpressionNode);

                    OperatorNode = SectionUpdateXML.CreateElement("OPERATOR");
					OperatorNode.InnerText="IN";
					FilterNode.AppendChild(OperatorNode);

                    IsCaseSensitiveNode = SectionUpdateXML.CreateElement("ISCASESENSITIVE");
					IsCaseSensitiveNode.InnerText="NO";
					FilterNode.AppendChild(IsCaseSensitiveNode);

                    ExpressionValueNode = SectionUpdateXML.CreateElement("EXPRESSIONVALUE");
					FilterNode.AppendChild(ExpressionValueNode);

					MarkedAsDeletedNode=SectionUpdateXML.CreateElement("MARKEDASDELETED");
					// "0" is the value written back; MarkCollectionForDelete sends "1" in the same
					// payload shape.
					MarkedAsDeletedNode.InnerText="0";
					SectionNode.AppendChild(MarkedAsDeletedNode);

					StrComma="";
                    ExpressionValue = new StringBuilder();
                    ExpressionValue.Remove(0, ExpressionValue.Length);
                    foreach (XmlNode SectionNodeTemp in CollectionNodes)
					{
						// If the text does not parse, TryParse leaves the value at 0 and the
						// section counts as not deleted. A value of "1" blocks the restore of
						// every collection in the section.
						Int16.TryParse(SectionNodeTemp.SelectSingleNode( "MARKEDASDELETED" ).InnerText, out MarkedAsDeleted);
						if(MarkedAsDeleted > 0)
						{
							//get the collections and add the parent as section to the error collection XML.
							CollectionNodes = SectionNodeTemp.SelectNodes("SECTION_COLLECTION/COLLECTION");
							// Each collection of a deleted section gets a
							// RESTORE_SECTIONMARKEDASDELETED error naming the collection and the
							// section path.
							foreach(XmlNode CollectionNodeTemp in CollectionNodes)
							{
                                strBuilder.Remove(0, strBuilder.Length);
                                strBuilder.AppendFormat("Unable to restore Collection: {0}. Section: {1} is marked as deleted.", CollectionNodeTemp.SelectSingleNode("NAME").InnerText, SectionNodeTemp.SelectSingleNode("PATH").InnerText);
                                this.CommonFunctionsObj.FormExtraInformationNode( CollectionNodeTemp.SelectSingleNode("COLLECTIONID").InnerText, CollectionNodeTemp.SelectSingleNode("NAME").InnerText, strBuilder.ToString() );
                                this.strdict_AdditionalInfo.Clear();
                                this.strdict_AdditionalInfo.Add("SECTIONPATH", SectionNodeTemp.SelectSingleNode("PATH").InnerText );
                                this.strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNodeTemp.SelectSingleNode("NAME").InnerText );
                                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_RESTORE_SECTIONMARKEDASDELETED", this.GetType().ToString(), "RestoreCollections", CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, null);
                            }
                        }
						else
						{
							SectionSingleNode=SectionNodeTemp.SelectSingleNode("SECTIONID");
							SectionID=SectionSingleNode.InnerText;
							// Here only direct COLLECTION children of SECTION_COLLECTION are
							// taken, whereas the delete methods use the descendant axis.
							CollectionNodes = SectionNodeTemp.SelectNodes("SECTION_COLLECTION/COLLECTION");
							foreach (XmlNode CollectionNodeTemp in CollectionNodes)
							{
								CollectionID = CollectionNodeTemp.SelectSingleNode( "COLLECTIONID" ).InnerText;
                                ExpressionValue.AppendFormat(@"{0}{1}", StrComma, CollectionID);
								StrComma=",";
								// issue the relationship removal operation for each of the collectionids in batch mode.
								OperObj=new Operation("RELATION","DISASSOCIATEINSTANCEEX");
								// The recycle bin id is the container that each restored
								// collection is detached from.
								OperObj.AddParameter("CONTAINERID", RecycleBinID );
								OperObj.AddParameter("CONTAINSID", CollectionID );
								OperObj.AddParameter("RELATIONSHIPNAME","RECYCLEBIN_COLLECTION");
								QMQueueObj.AddOperation( OperObj );
							}
                        }
					}
                    // Nothing is executed when every requested collection lay in a deleted
                    // section. Only the errors are returned then.
                    if (!string.IsNullOrEmpty(ExpressionValue.ToString()))
                    {
                        ExpressionValueNode.InnerText = string.Format(@"({0})",ExpressionValue.ToString());

                        // for the clause value parse only the directory ids that are marked as delete
                        OperObj = new Operation("ENTITY", "BATCHUPDATE");
                        OperObj.AddParameter("INPUTXML", EntityCollectionNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);

                        // do the section remove from catalog
                        OperationXML = QMQueueObj.Xml;
                        OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreCollections", null, ErrorXML);
                            strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                            return strErrorXML;
                        }
                    }
            }
			catch(Exception ex)
			{
				strErrorXML=ALEngineError.PrepareExceptionXML (ex); 
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONMARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreCollections", ex, null);
                strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            // The per-collection refusals recorded in the loop are returned even when the update
            // succeeded.
            return this.ALEngineErrorObj.ErrorCollectionXML;
        }
		#endregion

		#region ChangeCollectionOwner
		///<summary> 
		/// This method is used to change the owner of the collection. Only a admin will have access to change the owner of the collection.
		///</summary>  
		///<param name="CollectionID" type="ulong" >
        ///<paramInfo>
		///   The collection id whose owner has to be changed.
        ///</paramInfo>
		///</param>
		///<param name="OwnerID" type="ulong" >
        ///<paramInfo>
        ///   The Owner id of the collection.
        ///</paramInfo>
		///</param>
		///<returns>
        ///   Returns null if success, else returns the error xml.
        ///</returns>
		public string ChangeCollectionOwner(ulong CollectionID,ulong OwnerID)
		{
            // Replaces the owner of a collection, for administrators only. Steps: read the current
            // owner, read the COLLECTION_OWNER relationship type, then queue a disassociation from
            // the old owner followed by an association with the new one, in one Execute. The
            // return value is null on success or error XML.
            string strErrorXML = null;
            string ReturnErrorXML;
			XmlNode UserIDSingleNode;
			XmlDocument TempXMLDoc=null;
			XmlDocument GetParameterDoc=null;
			XmlNode AssemblyNode;
			XmlNode AssemblyIDNode;
			string StrGroupOwner;
			XmlDocument SecondDocTemp=null;
			XmlNode RelationshipTypeNode;
			XmlNode XMLNodeTemp;
			string StrAssociatedNode;
			UserGroup UserGroupObj;
			string StrOwner;
			bool IsAdmin = false;
            ulong AssemblyID = 0;

			try
			{
                UserGroupObj = new UserGroup(this.UserID, this.Language, this.TenantName);
				// Only the reference flag is consulted. IsAdmin starts as false, so the caller is
				// refused unless this call sets the flag to true.
				UserGroupObj.IsUserAdmin( this.UserID, ref IsAdmin );

				if( IsAdmin == false )
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_USERNOTADMIN", this.GetType().ToString(), "ChangeCollectionOwner", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }

                // The accumulator is replaced only after the admin check. From here on, errors
                // from earlier calls on this instance are not returned.
                ALEngineErrorObj = new ALEngineError();

                //selecting the old owner.
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets= false ;		
				SearchObj.MaxResultSize=1;
				SearchObj.Init("COLLECTION","ENTITY"); 
				// A single collection is read by its id, with MaxResultSize capped at one, and
				// only the owner's USERID is requested.
				SearchObj.AddFilter("COLLECTIONID","EQUALTO",CollectionID.ToString(), false, "COLLECTION");
				SearchObj.AddFields("USERID","COLLECTION.COLLECTION_OWNER");
                ReturnErrorXML = null;
				ErrorXML = SearchObj.DoSearch( ref ReturnErrorXML );
				if( ErrorXML != null )
				{
                    ReturnErrorXML = null;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_COLLECTIONREADFAILED", this.GetType().ToString(), "ChangeCollectionOwner", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }

                TempXMLDoc = new XmlDocument();
				TempXMLDoc.LoadXml(ReturnErrorXML);
				// If the collection has no owner, the node is null and the next line throws into
				// the catch, so no change is made.
				UserIDSingleNode=TempXMLDoc.SelectSingleNode("COLLECTIONCOLLECTION/COLLECTION/COLLECTION_OWNER/USER/USERID");
				StrOwner=UserIDSingleNode.InnerText;

				//Read the details of the collection owner relationship
				QMQueueObj=null;
				QMQueueObj=new OperationQueue(false);
				OperObj=new Operation("RELATION","READRELATIONSHIPBYNAME");
				OperObj.AddParameter("RELATIONSHIPNAME","COLLECTION_OWNER" );
				QMQueueObj.AddOperation(OperObj);
				OperationXML=QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                // As in AddToCollection, GetTypeData writes the COLLECTION_OWNER type data into
                // the ref argument.
                ErrorXML = OMIObj.GetTypeData(OperationXML, ref ReturnErrorXML);
				if(ErrorXML!=null)
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_GETTYPEDATAFAILED", this.GetType().ToString(), "ChangeCollectionOwner", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }
								
				// Now compose the XML for associating the new owner.
				SecondDocTemp=new XmlDocument();
				SecondDocTemp.LoadXml( ReturnErrorXML );
				GetParameterDoc=new XmlDocument();
				AssemblyNode=GetParameterDoc.CreateElement("ASSEMBLY");
				GetParameterDoc.AppendChild( AssemblyNode );
				AssemblyIDNode=GetParameterDoc.CreateElement("ASSEMBLYID");
                // A single association is built, so one id is generated outside of any loop.
                Welbeza.UniqueID.Read(ref AssemblyID);
                AssemblyIDNode.InnerText = AssemblyID.ToString();
                AssemblyNode.AppendChild( AssemblyIDNode );
				
				//ParentID
				XMLNodeTemp = GetParameterDoc.CreateElement("CONTAINERID");				
				// The collection is the container and the new owner the contained entity. This is
				// the same direction as the COLLECTION_OWNER element CreateCollection adds.
				XMLNodeTemp.InnerText=CollectionID.ToString();
				AssemblyNode.AppendChild( XMLNodeTemp );

				//ChildID
				XMLNodeTemp=GetParameterDoc.CreateElement("CONTAINSID");				
				XMLNodeTemp.InnerText=OwnerID.ToString();
				AssemblyNode.AppendChild( XMLNodeTemp );

				//Type
				XMLNodeTemp=GetParameterDoc.CreateElement("TYPE");				
				XMLNodeTemp.InnerText="ENTITY";
				AssemblyNode.AppendChild( XMLNodeTemp );

				//ParentTypeID
				RelationshipTypeNode=SecondDocTemp.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");				
				// The paths start at RELATIONSHIPTYPE/, so the result's root is expected to be
				// RELATIONSHIPTYPE.
				StrAssociatedNode=RelationshipTypeNode.InnerText;
				XMLNodeTemp=GetParameterDoc.CreateElement("CONTAINERTYPEID");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild( XMLNodeTemp );

				//ChildTypeID
				RelationshipTypeNode=SecondDocTemp.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");				
				StrAssociatedNode=RelationshipTypeNode.InnerText;
				XMLNodeTemp=GetParameterDoc.CreateElement("CONTAINSTYPEID");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild( XMLNodeTemp );

				//RelationShipType
				RelationshipTypeNode=SecondDocTemp.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");				
				StrAssociatedNode=RelationshipTypeNode.InnerText;
				XMLNodeTemp=GetParameterDoc.CreateElement("RELATIONSHIPTYPE");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild( XMLNodeTemp );

				//RelationshipTypeID
				RelationshipTypeNode=SecondDocTemp.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");				
				StrAssociatedNode=RelationshipTypeNode.InnerText;
				XMLNodeTemp=GetParameterDoc.CreateElement("RELATIONSHIPTYPEID");				
				XMLNodeTemp.InnerText=StrAssociatedNode;
				AssemblyNode.AppendChild( XMLNodeTemp );

				//Remove the old owner and associate the new owner
				QMQueueObj=null;
				// One queue holds the disassociation of the old owner followed by the new
				// association, and both are sent in a single Execute call.
				QMQueueObj= new OperationQueue( true );
				OperObj=new Operation("RELATION","DISASSOCIATEINSTANCEEX");
				OperObj.AddParameter("CONTAINERID", CollectionID.ToString() );
				// StrOwner is the owner id read from the search above. Disassociation needs only
				// the ids and the relationship name.
				OperObj.AddParameter("CONTAINSID", StrOwner );
				OperObj.AddParameter("RELATIONSHIPNAME","COLLECTION_OWNER");
				QMQueueObj.AddOperation(OperObj);

                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
				OperObj.AddParameter("INPUTXML",AssemblyNode.OuterXml);
				QMQueueObj.AddOperation(OperObj);
				OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				ErrorXML=OMIObj.Execute(ref OperationXML);
				if( ErrorXML != null )                
				{
                    this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_CHANGECOLLECTIONOWNERFAILED", this.GetType().ToString(), "ChangeCollectionOwner", null, ErrorXML);
                    strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXML;
                }
			}
			catch(Exception ex)
			{
				strErrorXML=ALEngineError.PrepareExceptionXML (ex); 
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_COLLECTION_CHANGECOLLECTIONOWNERFAILED", this.GetType().ToString(), "ChangeCollectionOwner", ex, null);
                strErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXML;
            }
            return null;
		}
		#endregion

        #region CopyCollection
        ///<summary> 
        /// This method is used to copy collections from one section to another.
        ///</summary>  
        ///<param name="CollectionID" type="ulong" >
        ///<paramInfo>
        ///   The Collection ID.
        ///</paramInfo>
        ///</param>
        ///<param name="CollectionName" type="string" >
        ///<paramInfo>
        ///   The Collection Name.
        ///</paramInfo>
        ///</param>
        ///<param name="SectionID" type="string" >
        ///<paramInfo>
        ///   The Section ID.
        ///</paramInfo>
        ///</param>
        ///<param name="TargetSectionPath" type="string" >
        ///<paramInfo>
        ///   The Target Section path.
        ///</paramInfo>
        ///</param>
        ///<param name="SectionPath" type="string" >
        ///<paramInfo>
        ///   The Section Path.
        ///</paramInfo>
        ///</param>
        ///<param name="RelationshipTypeNodesForCollections" type="XmlNodeList" >
        ///<paramInfo>
        ///   The xml nodes containing details of relationships.
        ///</paramInfo>
        ///</param>
        ///<param name="IsCollectionDeleted" type="bool" >
        ///<paramInfo>
        ///   Indicates whether the collection has been deleted or not.
        ///</paramInfo>
        ///</param>
        ///<param name="RecycleBinID" type="string" >
        ///<paramInfo>
        ///   The Recycle Bin ID.
        ///</paramInfo>
        ///</param>
        ///<returns>
        ///   Returns null if success, else returns the error xml.
        ///</returns>
		internal string CopyCollection(string CollectionID,string CollectionName,string SectionID,
			string TargetSectionPath,
			string SectionPath,
			XmlNodeList RelationshipTypeNodesForCollections,
			bool IsCollectionDeleted,
            string RecycleBinID)
		{
			// Copies one collection into the section SectionID. The source is read with all facets
			// and its thumbnail, primary-key nodes are removed for the given relationships, asset
			// and section relations are rewritten as TYPE="RELATION" elements, the recycle bin
			// link is added when requested, file ids are appended to file paths, COLLECTIONID is
			// dropped, and a second Collection instance runs CreateCollection. Failures go to a
			// local accumulator, whose XML is returned.
			string strErrorXML = null;
			string ReturnErrorXML;
			XmlNodeList CollectionRelatedNodes;
			XmlDocument CollectionDoc=null;
			XmlDocument DataDoc=null;
			string CollectionXML;
			XmlNode CollectionNode;
			XmlNode SectionNode;
            Collection CollectionObj;
			XmlNode FileTransferTempNode;
			XmlNode CollectionIDNode;
			XmlNode ParentNode;
			StringBuilder StrBuilder = null;
			short SectionNodeStartIndex;
			short SectionNodeEndIndex;
            ALEngineError AlEngineError = null;
			XmlNode CollectionDigitalAssetNode;
            XmlNodeList CollectionDigitalAssetIDNodes;
            string SubKeyList;
            string RelationshipName;
            XmlNode collectionFileWithFileIDFieldName;
            XmlNodeList fileSystemFiles;
            XmlNodeList fileSystemBinderFiles;

			try
			{
				Cataloger CatalogerObj=new Cataloger( this.UserID, this.Language, this.TenantName );
                // CreateCollection runs on this separate instance, so its search, queue and error
                // fields are that instance's and not this one's.
                CollectionObj = new Collection(this.UserID, this.Language, this.TenantName);
				CollectionRelatedNodes=null;
				CollectionDoc=new XmlDocument();
				DataDoc=new XmlDocument();
				StrBuilder=new StringBuilder();
                RelationshipName = null;
                CollectionDigitalAssetIDNodes = null;
                SubKeyList = null;

                // The local accumulator keeps the errors of this copy apart from the instance
                // field.
                AlEngineError = new ALEngineError();
                this.strdict_AdditionalInfo = new StringDictionary();

                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets= false ;		
                // GetAllFacets is switched on while SearchAllFacets stays off; the copied document
                // carries whatever facets that returns.
                SearchObj.GetAllFacets = true;
				SearchObj.MaxResultSize=1;
				SearchObj.Init("COLLECTION","ENTITY"); 
				//search collection by collection id
				SearchObj.AddFilter("COLLECTIONID","EQUALTO",CollectionID ,false,"COLLECTION");
				SearchObj.AddFields("COLLECTIONID","COLLECTION");
				SearchObj.AddFields("NAME","COLLECTION");
				SearchObj.AddFields("DESCRIPTION","COLLECTION");
				SearchObj.AddFields("MARKEDASDELETED","COLLECTION");
				// The THUMBNAILFILE field is requested in Download mode. Its file entry is read
				// further down as FILESYSTEM/FILE[FIELDNAME='THUMBNAILFILE'].
				SearchObj.AddFields("ENTITY", "THUMBNAILFILE", "COLLECTION", true, false, false, OMFileTransferMode.Download );
                SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");
				
                // Without a given source path, the path of the owning section is fetched and later
                // read from SECTION_COLLECTION/SECTION/PATH.
                if (SectionPath == null)
                    SearchObj.AddFields("PATH", "COLLECTION.SECTION_COLLECTION");

                CollectionXML = null;
				ErrorXML=SearchObj.DoSearch( ref CollectionXML );
				if(ErrorXML!=null)				
                {
                    // On a failed read the method stops before any collection is created.
                    AlEngineError.AppendError("DAMENGINE_SECTION_COLLECTIONREADFAILED", this.GetType().ToString(), "CopyCollections", null, ErrorXML);
                    strErrorXML = AlEngineError.ErrorCollectionXML;
                    return strErrorXML;
				}
				CollectionDoc.LoadXml( CollectionXML );

                foreach (XmlNode RelationshipNode in RelationshipTypeNodesForCollections)
                {
                    // Each node must carry a RelationshipName attribute and a PRIMARYKEY child.
                    // RemovePrimaryKeyNodes receives CollectionDoc before the loop below reads it.
                    RelationshipName = RelationshipNode.Attributes.GetNamedItem("RelationshipName").Value;
                    SubKeyList = RelationshipNode.SelectSingleNode("PRIMARYKEY").InnerText;
                    CommonFunctions.RemovePrimaryKeyNodes(SubKeyList, RelationshipName, CollectionDoc);
                }

				CollectionRelatedNodes = CollectionDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION");
				foreach(XmlNode CollectionRelatedNodesTemp in CollectionRelatedNodes)
				{					
					// Get the collection id and remove it.
					CollectionIDNode=CollectionRelatedNodesTemp.SelectSingleNode("COLLECTIONID");
					// The CollectionID parameter is overwritten with the id found in the result,
					// which the error details use.
					CollectionID=CollectionIDNode.InnerText;
                    if( SectionPath == null )
                    {
                        // The path is set only while SectionPath is still null, so with several
                        // collections the first one supplies it.
                        SectionPath = CollectionRelatedNodesTemp.SelectSingleNode("SECTION_COLLECTION/SECTION").SelectSingleNode("PATH").InnerText;
                    }
					// Now add the Section Relationship Tag to the Xml for the collection.
					SectionNode=CollectionDoc.CreateElement("SECTION_COLLECTION");
					((XmlElement)SectionNode).SetAttribute("TYPE","RELATION");
					// The new SECTION_COLLECTION element carries the target section id as its
					// text, so the created copy is linked to the target section.
					SectionNode.InnerText=SectionID;						
					CollectionRelatedNodesTemp.AppendChild(SectionNode);                    

                    if (CollectionRelatedNodesTemp.SelectSingleNode("COLLECTION_DIGITALASSETS") != null)
                    {
                        CollectionDigitalAssetNode = CollectionRelatedNodesTemp.SelectSingleNode("COLLECTION_DIGITALASSETS");
                        CollectionDigitalAssetIDNodes = CollectionDigitalAssetNode.SelectNodes("DIGITALASSET/DIGITALASSETID");
                        // Each asset id becomes its own COLLECTION_DIGITALASSETS element with
                        // TYPE="RELATION". For ids 5 and 9 there are two elements with the texts 5
                        // and 9, and the nested original element is then removed.
                        foreach (XmlNode DigitalAssetIDNode in CollectionDigitalAssetIDNodes)
                        {
                            SectionNode = CollectionDoc.CreateElement("COLLECTION_DIGITALASSETS");
                            ((XmlElement)SectionNode).SetAttribute("TYPE", "RELATION");
                            SectionNode.InnerText = DigitalAssetIDNode.InnerText;
                            CollectionRelatedNodesTemp.AppendChild(SectionNode);
                        }
                        CollectionRelatedNodesTemp.RemoveChild(CollectionDigitalAssetNode);
                    }
                    // A deleted source collection is also linked to the given recycle bin, so the
                    // copy is created inside the bin.
                    if (IsCollectionDeleted)
                    {
                        //Add the RecycleBin relationship                        
                        SectionNode = CollectionDoc.CreateElement("RECYCLEBIN_COLLECTION");
                        ((XmlElement)SectionNode).SetAttribute("TYPE", "RELATION");
                        SectionNode.InnerText = RecycleBinID;
                        CollectionRelatedNodesTemp.AppendChild(SectionNode);
                    }
                    // For a THUMBNAILFILE entry with a FILEID, a backslash and the id are appended
                    // to PATH. PATH "store" with FILEID "77" becomes "store\77".
                    XmlNode node1 = CollectionDoc.SelectSingleNode("COLLECTIONCOLLECTION/COLLECTION/FILESYSTEM/FILE[FIELDNAME='THUMBNAILFILE']");
                    if (node1 != null)
                    {
                        collectionFileWithFileIDFieldName = CollectionDoc.SelectSingleNode("COLLECTIONCOLLECTION/COLLECTION/FILESYSTEM/FILE[FIELDNAME='THUMBNAILFILE']");
                        if (collectionFileWithFileIDFieldName != null)
                        {
                            if (collectionFileWithFileIDFieldName.SelectSingleNode("FILEID") != null)
                            {
                                collectionFileWithFileIDFieldName.SelectSingleNode("PATH").InnerText += @"\" + collectionFileWithFileIDFieldName.SelectSingleNode("FILEID").InnerText;
                            }
                        }
                    }
                    // The same path rewrite is applied to FILE entries under FILESYSTEM/BINDER two
                    // levels below the collection.
                    fileSystemBinderFiles = CollectionDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION/*/*/FILESYSTEM/BINDER/FILE");
                    foreach (XmlNode fileSystemFileWithFileIDFieldName in fileSystemBinderFiles )
                    {
                        if (fileSystemFileWithFileIDFieldName.SelectSingleNode("FILEID") != null)
                        {
                            fileSystemFileWithFileIDFieldName.SelectSingleNode("PATH").InnerText += @"\" + fileSystemFileWithFileIDFieldName.SelectSingleNode("FILEID").InnerText;
                        }
                    }
                    // The same rewrite again, for plain FILESYSTEM/FILE entries two levels below
                    // the collection.
                    fileSystemFiles = CollectionDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION/*/*/FILESYSTEM/FILE");
                    foreach (XmlNode fileSystemBinderFileWithFileIDFieldName in fileSystemFiles)
                    {
                        if (fileSystemBinderFileWithFileIDFieldName.SelectSingleNode("FILEID") != null)
                        {
                            fileSystemBinderFileWithFileIDFieldName.SelectSingleNode("PATH").InnerText += @"\" + fileSystemBinderFileWithFileIDFieldName.SelectSingleNode("FILEID").InnerText;
                        }
                    }
					// now copy the above collection securityinfo to a client created security policy
                    ParentNode = CollectionIDNode.ParentNode; ;
					// COLLECTIONID is removed so that CreateCollection makes a new collection
					// instead of reusing the source id.
					ParentNode.RemoveChild( CollectionIDNode );
					CollectionXML=CollectionRelatedNodesTemp.OuterXml;
					// CreateCollection checks create permission on the target section and adds an
					// owner. A failure is recorded with source path, target path and name, and the
					// loop continues.
					ErrorXML = CollectionObj.CreateCollection( ref CollectionXML );
					if( ErrorXML != null  )				
					{
						StrBuilder.Remove(0,StrBuilder.Length);
						StrBuilder.AppendFormat("Collection Copy failed. Source Section: {0} Target Section: {1} Collection: {2}", SectionPath, TargetSectionPath,CollectionRelatedNodesTemp.SelectSingleNode("NAME").InnerText );
                        this.CommonFunctionsObj.FormExtraInformationNode(CollectionID, CollectionRelatedNodesTemp.SelectSingleNode("NAME").InnerText, StrBuilder.ToString());
                        this.strdict_AdditionalInfo.Clear();
                        this.strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        this.strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        this.strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionRelatedNodesTemp.SelectSingleNode("NAME").InnerText);
                        AlEngineError.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED", this.GetType().ToString(), "CopyCollections",
                            this.CommonFunctionsObj.ExtraInformationNode, this.strdict_AdditionalInfo, null, ErrorXML);
					}
                }
                // On success the local accumulator's XML is returned, including any per-collection
                // copy failures recorded in the loop.
                strErrorXML = AlEngineError.ErrorCollectionXML;
            }
			catch(Exception ex)
            {
                StrBuilder.Remove(0, StrBuilder.Length);
                StrBuilder.AppendFormat("Exception thrown while copying Collections. Message : {0}", ex.Message);
				// The catch records the exception in the local accumulator and returns it; no
				// ExceptionTracing call is made here.
				AlEngineError.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONFAILED", this.GetType().ToString(), "CopyCollections", ex, null);
                strErrorXML = AlEngineError.ErrorCollectionXML;
            }
            return strErrorXML;
		}
        #endregion

        #region MoveCollection
        ///<summary>
		/// This method is used to move a collection from one section to another.
		///</summary> 
		///<param name="TargetSectionID" type="ulong" >
        ///<paramInfo>
        ///   Identifier of the target section, where the specified collection has to be moved.
        ///</paramInfo>
		///</param>
		///<param name="CollectionIDListXML" type="string" >
        ///<paramInfo>
		///   Xml string containing the collection details.
        ///</paramInfo>
		///</param>
		///<returns>
		///   Returns null if success, else returns the error xml.
        ///</returns>
		public string MoveCollection(ulong TargetSectionID,string CollectionIDListXML)
		{
            // Reads the target section's path, security policy and owner, and requires
            // DW_CREATE_PERMISSION on it, which is checked through the SectionObj field. Missing
            // owner, missing policy or a denial each return an error; otherwise the local
            // accumulator's XML is returned.
            string strErrorXML = null;
			string ReturnErrorXML;
			XmlDocument TargetSectionDoc=null;
			XmlNode SecurityPolicySectionNode;
            XmlNode UserIDNode;
            string TargetSectionPath;
            ALEngineError AlEngineError = null;

			try
			{
				OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				AlEngineError=new ALEngineError();	

				// First get the Target Section's Security Info
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
				SearchObj.SearchAllFacets= false ;		
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                // Sorting and a result size of one serve a lookup by a single section id.
                SearchObj.MaxResultSize=1;
				SearchObj.Init("SECTION","ENTITY"); 
				SearchObj.AddFilter("SECTIONID","EQUALTO",TargetSectionID.ToString(), false, "SECTION");
				SearchObj.AddFields("PATH", "SECTION");
				SearchObj.AddFields("ENTITY",null,"SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("USERID","SECTION.SECTION_OWNER");
                ReturnErrorXML = null;
				ErrorXML=SearchObj.DoSearch( ref ReturnErrorXML );
				if(ErrorXML!=null)				
				{
                    AlEngineError.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONREADFAILED", this.GetType().ToString(), "MoveCollection", null, ErrorXML);
                    strErrorXML = AlEngineError.ErrorCollectionXML;
                    return strErrorXML;
                }
				TargetSectionDoc=new XmlDocument();
				TargetSectionDoc.LoadXml( ReturnErrorXML );
				SecurityPolicySectionNode =  TargetSectionDoc.SelectSingleNode( "SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY" );
                UserIDNode = TargetSectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                // PATH is read before the owner and policy are checked. A target that does not
                // exist leaves the node null, and this line throws into the catch.
                TargetSectionPath = TargetSectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText;
                if (UserIDNode != null)
				{
					if(SecurityPolicySectionNode != null)
					{
						// The section owner's id and the POLICYDETAILS inner XML of the target's
						// policy are passed, as in the other permission checks.
						if(!this.SectionObj.IsAccessAllowed( UserIDNode.InnerText, SecurityPolicySectionNode.SelectSingleNode( "POLICYDETAILS" ).InnerXml, "DW_CREATE_PERMISSION" ))
						{
                            AlEngineError.AppendError("DAMENGINE_COLLECTION_ACCESSDENIED", this.GetType().ToString(), "MoveCollection", null, null);
                            strErrorXML = AlEngineError.ErrorCollectionXML;
                            return strErrorXML;
                        }
                    }
                    else
                    {
                        AlEngineError.AppendError("DAMENGINE_COLLECTION_TARGETSECTIONSECURITYPOLICYNOTFOUND", this.GetType().ToString(), "MoveCollection", null, null);
                        strErrorXML = AlEngineError.ErrorCollectionXML;
                        return strErrorXML;
                    }
                }
                else
                {
                    AlEngineError.AppendError("DAMENGINE_COLLECTION_TARGETSECTIONOWNERNOTFOUND", this.GetType().ToString(), "MoveCollection", null, null);
                    strErrorXML = AlEngineError.ErrorCollectionXML;
                    return strErrorXML;
                }
				if(ErrorXML != null)
				{
                    AlEngineError.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveCollection", null, ErrorXML);
                    strErrorXML = AlEngineError.ErrorCollectionXML;
                    return strErrorXML;
                }
            }
			catch(Exception ex)
			{
                // Here the error is appended before the exception XML is built and logged, and the
                // accumulator's XML is what gets returned.
                AlEngineError.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveCollection", ex, null ); 
				strErrorXML=ALEngineError.PrepareExceptionXML (ex); 
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                strErrorXML = AlEngineError.ErrorCollectionXML;
				return strErrorXML; 
			}
			return AlEngineError.ErrorCollectionXML;
		}
        #endregion

        #region MoveCollection ( overload )

        ///<summary>
		/// This method is used to move a set of collections from one section to another.
		///</summary> 
		///<param name="FromMoveSection" type="bool" >
        ///<paramInfo>
        ///   Indicates whether the move is part of a section move.
        ///</paramInfo>
		///</param>
		///<param name="SourceSectionID" type="string" >
        ///<paramInfo>
        ///   Identifier of the source section, used when the move is part of a section move.
        ///</paramInfo>
		///</param>
		///<param name="SourceSectionPath" type="string" >
        ///<paramInfo>
        ///   Path of the source section, used when the move is part of a section move.
        ///</paramInfo>
		///</param>
		///<param name="TargetSectionID" type="ulong" >
        ///<paramInfo>
        ///   Identifier of the target section, where the specified collections have to be moved.
        ///</paramInfo>
		///</param>
		///<param name="TargetSectionPath" type="string" >
        ///<paramInfo>
        ///   Path of the target section.
        ///</paramInfo>
		///</param>
		///<param name="CatalogJobDetailNodes" type="XmlNodeList" >
        ///<paramInfo>
		///   The job detail nodes containing the collections to be moved.
        ///</paramInfo>
		///</param>
		///<returns>
		///   Returns null if success, else returns the error xml.
        ///</returns>
        internal string MoveCollection(bool FromMoveSection, string SourceSectionID, string SourceSectionPath, ulong TargetSectionID, string TargetSectionPath, XmlNodeList CatalogJobDetailNodes)
        {
            // Moves the collections named in catalog job detail nodes to the target section. Each
            // collection gets its own queue holding REMOVEASSOCIATIONS from the source section and
            // ASSOCIATEINSTANCE to the target, so one failure does not stop the others. Each
            // outcome is written to that collection's job detail, as status Done or as a logged
            // error.
            string strErrorXML = null;
            ALEngineError AlEngineError = null;
            string ReturnErrorXML = null;
            XmlDocument TargetSectionDoc = null;
            XmlNode SecurityPolicySectionNode;
            XmlNode SecurityPolicyEntityNode;
            XmlDocument RelationshipDoc;
            string RelationshipString;
            XmlNode tempSingleNode;
            XmlNode AssemblyNode = null;
            XmlNode AssemblyIDNode = null;
            XmlNode XMLNodeTemp;
            XmlNode RelationshipTypeNode;
            string StrAssociatedNode;
            ulong AssemblyID;
            string SectionID;
            string CollectionID = null;
            string SectionName = null;
            XmlNode ContainsIDNode = null;
            XmlDocument CollectionsDoc;
            XmlNodeList CollectionNodes;
            StringBuilder ExtraInfoBuilder = null;
            string CollectionName;
            string SectionPath;
            XmlNode UserIDNode;
            string JobDetailsID = null;
            string LogErrorXML;
            StringBuilder JobDetailsIDList = null;
            HybridDictionary htJobDetailsCollection;
            string StrComma = null;
            StringBuilder InClause;

            try
            {
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
				
                AssemblyID = 0;    
                ExtraInfoBuilder = new StringBuilder();
                AlEngineError = new ALEngineError();

                strdict_AdditionalInfo = new StringDictionary();
                JobDetailsIDList = new StringBuilder(50);
                // Maps collection id to job details id. HybridDictionary.Add throws on a duplicate
                // key, so an id listed twice sends the whole call to the catch before anything
                // moves.
                htJobDetailsCollection = new HybridDictionary( CatalogJobDetailNodes.Count );

                InClause = new StringBuilder();
                InClause.Append("(");
                foreach( XmlNode JobDetailsNodeTemp in CatalogJobDetailNodes )
                {
                    JobDetailsID = JobDetailsNodeTemp.SelectSingleNode( "JOBDETAILSID" ).InnerText;
                    CollectionID = JobDetailsNodeTemp.SelectSingleNode( "ENTITYID" ).InnerText;
                    htJobDetailsCollection.Add( CollectionID, JobDetailsID );
                    // Comma-separated list of every job details id. It is the target of the log
                    // entries when a failure hits the whole batch before any single collection is
                    // handled.
                    JobDetailsIDList.Append( StrComma + JobDetailsID );
					// Entity ids go into the IN clause as given; unlike the other methods there is
					// no ulong check here.
					InClause.AppendFormat("{0}{1}", StrComma, JobDetailsNodeTemp.SelectSingleNode( "ENTITYID" ).InnerText);
                    StrComma = ",";
                }
                InClause.Append(")");
                // JobDetailsID is reset so the catch logs against the whole list unless a
                // particular collection was being processed.
                JobDetailsID = null;

                // In a section move the caller supplies the source section, and the nodes supply
                // ENTITYID and ENTITYNAME. Otherwise the owning sections are searched for.
                if( !FromMoveSection )
                {
                    // get the collection details
                    SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                    SearchObj.AuthorizationRequired=false;
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("SECTION","ENTITY"); 
                    SearchObj.AddFilter("COLLECTIONID","IN",InClause.ToString(), false, "SECTION.SECTION_COLLECTION");
                    // ENTITY fields of SECTION are requested; SECTIONID and PATH are read from
                    // them further down.
                    SearchObj.AddFields("ENTITY",null,"SECTION");
                    SearchObj.AddFields("COLLECTIONID","SECTION.SECTION_COLLECTION", true, true );
                    SearchObj.AddFields("NAME","SECTION.SECTION_COLLECTION", true, true );
                    SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                    ReturnErrorXML = null;
                    ErrorXML = SearchObj.DoSearch(ref ReturnErrorXML);
                    if (ErrorXML != null)
                    {
                        AlEngineError.AppendError("DAMENGINE_COLLECTION_SECTIONREADFAILED", this.GetType().ToString(), "MoveCollection", null, ErrorXML);
                        ExtraInfoBuilder.Remove(0, ExtraInfoBuilder.Length);
                        ExtraInfoBuilder.Append("Collection Move failed. Failed to retrieve the Collection(s).");
                        // A failed search is logged against every job detail id in the batch and
                        // returned.
                        this.CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_COLLECTION_SECTIONREADFAILED", JobDetailsIDList.ToString(), ExtraInfoBuilder.ToString(), ErrorXML, null, ErrorType.ALEngineError);
                        strErrorXML = AlEngineError.ErrorCollectionXML;
                        return strErrorXML;
                    }                
                }

                //get the relationship details
                ErrorXML = this.CommonFunctionsObj.getRelationshipByName("SECTION_COLLECTION", out RelationshipString);
                // The SECTION_COLLECTION type data is turned into a detached ASSEMBLY template
                // whose container is the target section.
                if (ErrorXML == null)
                {
                    RelationshipDoc = new XmlDocument();
                    RelationshipDoc.LoadXml(RelationshipString);
                    tempSingleNode = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    if (tempSingleNode != null)
                    {
                        AssemblyNode = RelationshipDoc.CreateElement("ASSEMBLY");
                        AssemblyIDNode = RelationshipDoc.CreateElement("ASSEMBLYID");
                        AssemblyNode.AppendChild(AssemblyIDNode);

                        //ParentTypeID
                        XMLNodeTemp = RelationshipDoc.CreateElement("CONTAINERTYPEID");
                        XMLNodeTemp.InnerText = tempSingleNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        //ChildTypeID
                        XMLNodeTemp = RelationshipDoc.CreateElement("CONTAINSTYPEID");
                        XMLNodeTemp.InnerText = tempSingleNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        //RelationshipTypeID
                        XMLNodeTemp = RelationshipDoc.CreateElement("RELATIONSHIPTYPEID");
                        XMLNodeTemp.InnerText = tempSingleNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        //RelationShipType
                        XMLNodeTemp = RelationshipDoc.CreateElement("RELATIONSHIPTYPE");
                        XMLNodeTemp.InnerText = tempSingleNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        // TYPE
                        XMLNodeTemp = RelationshipDoc.CreateElement("TYPE");
                        XMLNodeTemp.InnerText = "ENTITY";
                        AssemblyNode.AppendChild(XMLNodeTemp);

                        // ChildID
                        ContainsIDNode = RelationshipDoc.CreateElement("CONTAINSID");
                        AssemblyNode.AppendChild(ContainsIDNode);

                        //ParentID
                        XMLNodeTemp = RelationshipDoc.CreateElement("CONTAINERID");
                        // The target section id is the container; only ASSEMBLYID and CONTAINSID
                        // change per collection.
                        XMLNodeTemp.InnerText = TargetSectionID.ToString();
                        AssemblyNode.AppendChild(XMLNodeTemp);
                    }
                }
                else
                {
                    AlEngineError.AppendError("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", this.GetType().ToString(), "MoveCollection", null, ErrorXML);
                    ExtraInfoBuilder.Remove(0, ExtraInfoBuilder.Length);
                    ExtraInfoBuilder.Append("Collection Move failed. Failed to retrieve Associated Facet Type Hierarchy.");
                    // Without the type data nothing can be moved, so every job detail receives the
                    // error.
                    this.CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", JobDetailsIDList.ToString(), ExtraInfoBuilder.ToString(), ErrorXML, null, ErrorType.ALEngineError);
                    strErrorXML = AlEngineError.ErrorCollectionXML;
                    return strErrorXML;
                }
                if (!FromMoveSection)
                {
                    CollectionsDoc = new XmlDocument();
                    XmlDocument CollectionDoc = new XmlDocument();
                    // ReturnErrorXML still holds the section search result from above, since the
                    // relationship lookup used its own out parameter.
                    CollectionsDoc.LoadXml(ReturnErrorXML);
                    CollectionNodes = CollectionsDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
                    foreach (XmlNode CollectionParentNodesTemp in CollectionNodes)
                    {
                        SectionID = CollectionParentNodesTemp.SelectSingleNode("SECTIONID").InnerText;
                        SectionPath = CollectionParentNodesTemp.SelectSingleNode("PATH").InnerText;
                        XmlNodeList SectionChildNodes = CollectionParentNodesTemp.SelectNodes("SECTION_COLLECTION/descendant::COLLECTION");
                        foreach (XmlNode CollectionNodesTemp in SectionChildNodes)
                        {
                            CollectionID = CollectionNodesTemp.SelectSingleNode("COLLECTIONID").InnerText;
                            // The job details id of this collection comes from the map. An id the
                            // search returned that is not in the map yields null.
                            JobDetailsID = (string)htJobDetailsCollection[CollectionID];
                            CollectionName = CollectionNodesTemp.SelectSingleNode("NAME").InnerText;
                            ContainsIDNode.InnerText = CollectionID;
                            // remove the collection from the old section
                            QMQueueObj = new OperationQueue(true);
                            // The queue first removes the link to the current section, then adds
                            // the link to the target. Both run in one Execute per collection.
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", SectionID);
                            OperObj.AddParameter("CONTAINSID", CollectionID);
                            OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_COLLECTION");
                            QMQueueObj.AddOperation(OperObj);

                            // now create the associations
                            UniqueID.Read(ref AssemblyID);
                            // A fresh ASSEMBLYID for each moved collection.
                            AssemblyIDNode.InnerText = AssemblyID.ToString();

                            OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                            OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                            QMQueueObj.AddOperation(OperObj);
                            OperationXML = QMQueueObj.Xml;
                            ErrorXML = OMIObj.Execute(ref OperationXML);
                            if (ErrorXML != null)
                            {
                                // build the xml of the error collection
                                ExtraInfoBuilder.Remove(0, ExtraInfoBuilder.Length);
                                ExtraInfoBuilder.AppendFormat("Source Section: {0} Target Section: {1} Collection: {2}", SectionPath, TargetSectionPath, CollectionName);
                                this.CommonFunctionsObj.FormExtraInformationNode(CollectionID, CollectionName, ExtraInfoBuilder.ToString());
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionName);

                                // A failure is logged against this collection's job detail and
                                // also appended to the accumulator with source path, target path
                                // and name.
                                this.CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", JobDetailsID, ExtraInfoBuilder.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.ALEngineError);
                                AlEngineError.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveCollection", this.CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                            }
                            else
                            {
                                // On success the job detail is marked Done.
                                this.CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsID, "Done");
                            }
                        }
                    }
                }
                else
                {
                    // In a section move the given source section is used for every collection,
                    // with no search.
                    SectionID = SourceSectionID;
                    SectionPath = SourceSectionPath;
                    foreach (XmlNode CollectionNodesTemp in CatalogJobDetailNodes)
                    {
                        CollectionID = CollectionNodesTemp.SelectSingleNode("ENTITYID").InnerText;
                        JobDetailsID = (string)htJobDetailsCollection[CollectionID];
                        // ENTITYNAME comes from the job detail node, where the other branch reads
                        // NAME from the search result.
                        CollectionName = CollectionNodesTemp.SelectSingleNode("ENTITYNAME").InnerText;
                        ContainsIDNode.InnerText = CollectionID;
                        // remove the collection from the old section
                        QMQueueObj = new OperationQueue(true);
                        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                        OperObj.AddParameter("CONTAINERID", SectionID);
                        OperObj.AddParameter("CONTAINSID", CollectionID);
                        OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_COLLECTION");
                        QMQueueObj.AddOperation(OperObj);

                        // now create the associations
                        UniqueID.Read(ref AssemblyID);
                        AssemblyIDNode.InnerText = AssemblyID.ToString();

                        OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                        OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                        OperationXML = QMQueueObj.Xml;
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            // build the xml of the error collection
                            ExtraInfoBuilder.Remove(0, ExtraInfoBuilder.Length);
                            // The error details on this branch have the same shape as on the
                            // search branch above.
                            ExtraInfoBuilder.AppendFormat("Source Section: {0} Target Section: {1} Collection: {2}", SectionPath, TargetSectionPath, CollectionName);
                            this.CommonFunctionsObj.FormExtraInformationNode(CollectionID, CollectionName, ExtraInfoBuilder.ToString());
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionName);

                            this.CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", JobDetailsID, ExtraInfoBuilder.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.ALEngineError);
                            AlEngineError.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveCollection", this.CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                        }
                        else
                        {
                            this.CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsID, "Done");
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                // The exception message goes into the additional info. It is logged against the
                // collection in progress if there is one, otherwise against the whole job details
                // list.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);
                AlEngineError.AppendError("DAMENGINE_COLLECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveCollection", ex, null);
                ExtraInfoBuilder.Remove( 0, ExtraInfoBuilder.Length );
                ExtraInfoBuilder.AppendFormat( "Exception thrown while copying Collections. Message : {0}", ex.Message );
                if( !string.IsNullOrEmpty( JobDetailsID ) )
                {
                    this.CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, ExtraInfoBuilder.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);
                }
                else if( !string.IsNullOrEmpty( JobDetailsIDList.ToString() ) )
                {
                    this.CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsIDList.ToString(), ExtraInfoBuilder.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);
                }
                strErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, strErrorXML);
                strErrorXML = AlEngineError.ErrorCollectionXML;
                return strErrorXML;
            }
            // The accumulator is returned even after a successful run, so per-collection move
            // failures reach the caller.
            return AlEngineError.ErrorCollectionXML;
        }
        #endregion
	}
}
