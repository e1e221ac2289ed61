#region Using directives

using System;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using Welbeza.Services.Engines;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
        
    /// <summary>
    /// Represents the Cart
    /// </summary>    
	public class Cart : ALBaseEngine
    {
        string ErrorXML;
        ALEngineError obj_ALEngineError;
        Welbeza.Services.Engines.Cart obj_EngineCommon_Cart;
        WelbezaSearch obj_WelbezaSearch;
		Operation OperObj;
		Welbeza.Framework.OMInterface OMIObj;
		string str_OperationXML;        


        /// <summary>
        /// Initializes a new instance of the Cart class.
        /// </summary>
        /// <param name="UserID">UserID of the user who is accessing</param>
        /// <param name="Language">Language for errors</param>
        /// <param name="TenantName">Name of the tenant associated with the cart.</param>
        public Cart(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
            obj_ALEngineError = new ALEngineError();
            obj_EngineCommon_Cart = new Welbeza.Services.Engines.Cart(UserID, Language, TenantName);
            obj_WelbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
        }

        /// <summary>
        /// Removes the item from the cart. If the item removed was an source asset to link another asset(s)
        /// then the asset will be unmarked for link.
        /// </summary>
        /// <param name="CartContentXML">Has the PK reference of the cart and the item to be removed from the cart</param>
        /// <returns>Returns empty XML or Errors xml to be displayed on UI</returns>
        public string ClearFromCart(string CartContentXML)
        {
            string str_CartID = null;
            string str_ErrorXML = null;
            string str_CartXML = null;
            string str_AssetXML = null;
            StringBuilder str_SearchXML = null;
            StringBuilder str_XPathQuery = null;
            ALEngineError obj_Error = null;
            XPathDocument obj_Doc = null;
            XPathDocument obj_UpdatedContentDoc = null;
            XPathNavigator obj_DocNav = null;
            XPathNavigator obj_UpdatedContentDocNav = null;
            XPathNavigator obj_CartIdNav = null;
            XPathNavigator obj_AssetIdNav = null;
            XPathNavigator obj_UpdatedContentDAssetNav = null;
            bool bln_ResetMarkForLink = false;
            OperationQueue obj_OpQueue = null;

            try
            {
                str_SearchXML = new StringBuilder();
                obj_Error = new ALEngineError();
                str_XPathQuery = new StringBuilder();
                obj_OpQueue = new OperationQueue(true);

                // OMIObj is created on every call because it is used only to run the unmark
                // operation below.
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);


                //Build the XML to get the details of the Cart associated with the user
                str_SearchXML.Remove(0, str_SearchXML.Length);
                // {1}, the user ID, appears both in SESSIONINFO and as the USER_CART filter value,
                // so only the caller's own cart is returned. Authorization is turned off for this
                // lookup.
                str_SearchXML.AppendFormat(@"<SEARCH>
	                                <TARGETOBJECT>CART</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}'/>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <TARGETENTITY>
		                                <SORTLIST>
			                                <SORTEXPRESSION>
				                                <SORTORDER>ASC</SORTORDER>
				                                <COLUMNNAME>CARTID</COLUMNNAME>
			                                </SORTEXPRESSION>
		                                </SORTLIST>
		                                <SELECTLIST>
			                                <EXPRESSION>
				                                <FIELDNAME>CARTID</FIELDNAME>
			                                </EXPRESSION>
		                                </SELECTLIST>
                                        <RELATIONSHIP NAME=""CART_ASSETMARKEDFORLINK"">
		                                <SELECTLIST>
			                                <EXPRESSION>
    			                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
			                                </EXPRESSION>
		                                 </SELECTLIST>
	                                    </RELATIONSHIP>
                                          <FILTERLIST>
			                                <FILTER>
				                                <EXPRESSION>USERID</EXPRESSION>
				                                <OPERATOR>EQUALTO</OPERATOR>
				                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <RELATIONSHIPNAME>USER_CART</RELATIONSHIPNAME>
			                                </FILTER>
		                                </FILTERLIST>
	                                </TARGETENTITY>
                                    </SEARCH>",this.Language , this.UserID.ToString() , this.TenantName);
                //Just get the cart details
                ErrorXML = obj_WelbezaSearch.GetHierarchialData(str_SearchXML.ToString(), ref str_CartXML);
                // A non-null string from the search is error XML. Here and below, null means
                // success.
                if (ErrorXML != null)
                {
                    obj_Error.AppendError("DAMENGINE_CART_CARTIDREADFAILED", GetType().ToString(), "ClearFromCart", null, ErrorXML);
                    str_ErrorXML = obj_Error.ErrorCollectionXML;
                    return str_ErrorXML;
                }

                //Create a doc from CART Details.
                obj_Doc = new XPathDocument(new System.IO.StringReader(str_CartXML));
                obj_DocNav = obj_Doc.CreateNavigator();

                // Only the first CART node is read. A user without a cart gets an error before
                // anything is removed.
                obj_CartIdNav = obj_DocNav.SelectSingleNode("CARTCOLLECTION/CART/CARTID");
                if (obj_CartIdNav != null)
                    str_CartID = obj_CartIdNav.Value;
                else
                {
                    obj_Error.AppendError("DAMENGINE_CART_CARTFORUSERDOESNOTEXISTS", GetType().ToString(), "ClearFromCart", null, null);
                    str_ErrorXML = obj_Error.ErrorCollectionXML;
                    return str_ErrorXML;
                }

                str_XPathQuery.Remove(0, str_XPathQuery.Length);
                str_XPathQuery.Append("CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID");

                //If the DigitalAssetID of the asset marked for link was found during cart request, then later when cart content is saved, 
                //check if the cart content is empty, or does not exists. If empty, or if it does not exists then True will be set 
                //for bln_ResetMarkForLink and the Unmark IsAssetMarkedForLink is called. 
                //Else check if the cart content has one of the attached assets
                obj_AssetIdNav = obj_DocNav.SelectSingleNode(str_XPathQuery.ToString());
                // At most one asset is read as the source for linking. When none is marked, the
                // empty-content checks are skipped and only the common removal runs.
                if (obj_AssetIdNav != null)
                    str_AssetXML = obj_AssetIdNav.Value;


                if (!string.IsNullOrEmpty(str_AssetXML))
                {
                    // The request XML is parsed only when a marked-for-link asset exists, so a
                    // malformed CartContentXML fails here and reaches the catch only in that case.
                    obj_UpdatedContentDoc = new XPathDocument(new System.IO.StringReader(CartContentXML));
                    obj_UpdatedContentDocNav = obj_UpdatedContentDoc.CreateNavigator();

                    str_XPathQuery.Remove(0, str_XPathQuery.Length);
                    // The marked asset ID comes from the cart lookup and is inserted as-is inside
                    // single quotes in the XPath, so an ID containing a quote would break the
                    // query.
                    str_XPathQuery.AppendFormat("CARTCONTENT/CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", str_AssetXML);
                    //If the digitalassetid which was marked for link is found
                    if (obj_UpdatedContentDocNav.SelectSingleNode(str_XPathQuery.ToString()) != null)
                        bln_ResetMarkForLink = true;
                    else
                    { 
                        //If the path is present, but there is no data 
                        str_XPathQuery.Remove(0, str_XPathQuery.Length);
                        // CART_DIGITALASSET is present but empty, so nothing is chosen for
                        // removal; the marker is then cleared as well. If the element is missing,
                        // the flag stays false.
                        str_XPathQuery.AppendFormat("CARTCONTENT/CART_DIGITALASSET");
                        obj_UpdatedContentDAssetNav = obj_UpdatedContentDocNav.SelectSingleNode(str_XPathQuery.ToString());
                        if(obj_UpdatedContentDAssetNav != null)
                            if (string.IsNullOrEmpty(obj_UpdatedContentDAssetNav.InnerXml))
                                bln_ResetMarkForLink = true;
                    }
                }
                
                //Call Clear From Cart of the Common Cart
                ErrorXML = obj_EngineCommon_Cart.ClearFromCart(CartContentXML);
                if (ErrorXML != null)
                {
                    obj_Error.AppendError("DAMENGINE_CART_CLEARFORMCARTFAILED", GetType().ToString(), "ClearFromCart", null, ErrorXML);
                    str_ErrorXML = obj_Error.ErrorCollectionXML;
                    return str_ErrorXML;
                }

				// The link marker is removed only after the items have been removed. If this step
				// fails, the items are already gone while the marker remains, and the caller
				// receives an error.
				if (bln_ResetMarkForLink)
				{
					// Only the CART_ASSETMARKEDFORLINK association between this cart and the asset
					// is removed; the asset record itself is kept.
					OperObj = new Operation("RELATION","REMOVEASSOCIATIONS");
					OperObj.AddParameter("CONTAINERID",str_CartID);
					OperObj.AddParameter("CONTAINSID",str_AssetXML);
					OperObj.AddParameter("RELATIONSHIPNAME","CART_ASSETMARKEDFORLINK");
					obj_OpQueue.AddOperation(OperObj);
					str_OperationXML = obj_OpQueue.Xml;
							
					ErrorXML = OMIObj.Execute(ref str_OperationXML);
						
					if (ErrorXML != null)
					{
                        obj_Error.AppendError("DAMENGINE_CART_UNMARKASSOURCEASSETFORLINKFAILED", GetType().ToString(), "ClearFromCart", null, ErrorXML);
						str_ErrorXML = obj_Error.ErrorCollectionXML;
						return str_ErrorXML;
					}
				}

            }
            catch (Exception e)
            {
                // Any exception, including a parse error from malformed cart or request XML, ends
                // up here. The exception XML is written to the tenant's error log, but the caller
                // receives the collected error XML instead.
                obj_Error.AppendError("DAMENGINE_CART_CLEARFORMCARTFAILED", GetType().ToString(), "ClearFromCart", e, null);
                str_ErrorXML = ALEngineError.PrepareExceptionXML(e);
                
                // CATCH: Exception logging...
				Welbeza.Diagnostic.ExceptionTracing.LogError( this.TenantName, str_ErrorXML );
				str_ErrorXML = obj_Error.ErrorCollectionXML;
                return str_ErrorXML;
            }
            // Null means success, in line with the return value of the calls above.
            return null;
        }

        /// <summary>
        /// Reads the contents of the user's cart for a paste or move through the common Cart. CartContentXML is
        /// a field template: under CARTCONTENTS one element per cart relationship (CART_DIGITALASSET,
        /// CART_COLLECTIONS, CART_SECTIONS) holding the entity element whose child element names are the fields
        /// wanted. CartXML gets CARTCOLLECTION/CART with CARTID and the items under each relationship.
        /// </summary>
        /// <returns>Returns null or Errors xml to be displayed on UI</returns>
        public string PasteFromCart(string CartContentXML, ref string CartXML)
        {
            ALEngineError obj_Error = new ALEngineError();

            //Call Paste From Cart of the Common Cart
            ErrorXML = obj_EngineCommon_Cart.PasteFromCart(CartContentXML, ref CartXML);
            if (ErrorXML != null)
            {
                obj_Error.AppendError("DAMENGINE_CART_PASTEFROMCARTFAILED", GetType().ToString(), "PasteFromCart", null, ErrorXML);
                return obj_Error.ErrorCollectionXML;
            }
            return null;
        }
    }
}
