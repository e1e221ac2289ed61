/*
 * Removes items from a user's cart and reads the cart's contents by turning XML requests into
 * object-manager operations and searches. ClearFromCart takes the cart ID from the request, or
 * else finds it through ReadUserCart. It then looks up each object's key field through
 * ReadPrimaryKey and queues one association removal per keyed object, running the whole queue in a
 * single Execute call. PasteFromCart hands its template to ReadUserCart, which searches for the
 * caller's cart and adds one RELATIONSHIP per CART_ element. Both public methods return null on
 * success and error collection XML otherwise, and exceptions are logged and wrapped by
 * ExceptionError.
 */
using System;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// The common cart: each user has a CART (USER_CART) holding objects through its CART_ relationships
    /// (CART_DIGITALASSET, CART_COLLECTIONS, CART_SECTIONS ...).
    /// </summary>
    public class Cart : ALBaseEngine
    {
        public Cart(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Takes the objects named in &lt;CARTCONTENT&gt;&lt;CART_DIGITALASSET&gt;&lt;DIGITALASSET&gt;&lt;DIGITALASSETID&gt;id&lt;/DIGITALASSETID&gt;
        /// &lt;/DIGITALASSET&gt;…&lt;/CART_DIGITALASSET&gt;…&lt;/CARTCONTENT&gt; out of the cart (CARTCONTENT/CARTID, else the user's
        /// cart); the objects themselves stay.
        /// </summary>
        public string ClearFromCart(string CartContentXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objContentDoc = new XmlDocument();
            XmlDocument objCartDoc = new XmlDocument();
            OperationQueue objQueue = new OperationQueue(true);
            XmlNode objCartID = null;
            string strCartID = null;
            string strCartXML = null;
            string strQueueXML = null;
            string strErrorXML = null;
            bool bHasOperations = false;

            try
            {
                objContentDoc.LoadXml(CartContentXML);
                // CARTID is read only as a direct child of the root, and a blank or
                // whitespace-only value counts as absent.
                objCartID = objContentDoc.DocumentElement.SelectSingleNode("CARTID");
                if (objCartID != null && objCartID.InnerText.Trim() != "")
                {
                    strCartID = objCartID.InnerText.Trim();
                }
                else
                {
                    // A template with no CART_ children produces a search that selects only
                    // CARTID, which is all that is needed here.
                    if ((strErrorXML = ReadUserCart("<CARTCONTENT/>", ref strCartXML)) != null)
                    {
                        objError.AppendError("CARTENGINE_CART_CARTREADFAILED", GetType().ToString(), "ClearFromCart", null, strErrorXML);
                        return objError.ErrorCollectionXML;
                    }
                    objCartDoc.LoadXml(strCartXML);
                    // Only the first CART in the result is used, and a user without a cart gets an
                    // error before anything is queued.
                    if ((objCartID = objCartDoc.SelectSingleNode("CARTCOLLECTION/CART/CARTID")) == null)
                    {
                        objError.AppendError("CARTENGINE_CART_CARTFORUSERDOESNOTEXISTS", GetType().ToString(), "ClearFromCart", "User " + UserID + " has no cart.");
                        return objError.ErrorCollectionXML;
                    }
                    strCartID = objCartID.InnerText;
                }

                // Only children of the root whose names start with CART_ are read as relationship
                // names; CARTID and other elements are skipped.
                foreach (XmlNode objRelation in objContentDoc.DocumentElement.SelectNodes("*[starts-with(name(), 'CART_')]"))
                {
                    foreach (XmlNode objObject in objRelation.SelectNodes("*"))
                    {
                        string strKeyName = null;
                        // The object's element name is used as an entity type name. Because the
                        // queue runs only after both loops, a failed key lookup ends the call
                        // before anything is removed.
                        if ((strErrorXML = ReadPrimaryKey(objObject.Name, ref strKeyName)) != null)
                        {
                            objError.AppendError("CARTENGINE_CART_TYPEREADFAILED", GetType().ToString(), "ClearFromCart", null, strErrorXML);
                            return objError.ErrorCollectionXML;
                        }
                        XmlNode objKey = objObject.SelectSingleNode(strKeyName);
                        // An object with a missing or blank key element is skipped without an
                        // error.
                        if (objKey != null && objKey.InnerText.Trim() != "")
                        {
                            // Only the association is removed, not the object. For example, a
                            // DIGITALASSET whose key is 42 under CART_DIGITALASSET gives
                            // CONTAINERID as the cart ID, CONTAINSID=42 and
                            // RELATIONSHIPNAME=CART_DIGITALASSET.
                            Operation objOperation = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            objOperation.AddParameter("CONTAINERID", strCartID);
                            objOperation.AddParameter("CONTAINSID", objKey.InnerText.Trim());
                            objOperation.AddParameter("RELATIONSHIPNAME", objRelation.Name);
                            objQueue.AddOperation(objOperation);
                            bHasOperations = true;
                        }
                    }
                }
                // When nothing was queued, the call succeeds without contacting the object
                // manager.
                if (!bHasOperations)
                {
                    return null;
                }
                strQueueXML = objQueue.Xml;
                // All queued removals are sent in one Execute call, and any error XML it returns
                // is wrapped under a single error code.
                if ((strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML)) != null)
                {
                    objError.AppendError("CARTENGINE_CART_CLEARFROMCARTFAILED", GetType().ToString(), "ClearFromCart", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "ClearFromCart", ex);
            }
        }

        /// <summary>
        /// Reads the user's cart with the contents the template asks for: each CART_ relationship element of
        /// &lt;CARTCONTENTS&gt;&lt;CART_SECTIONS&gt;&lt;SECTION&gt;&lt;SECTIONID/&gt;&lt;MARKEDASDELETED/&gt;&lt;/SECTION&gt;&lt;/CART_SECTIONS&gt;…&lt;/CARTCONTENTS&gt;
        /// with the fields named in it. CartXML is &lt;CARTCOLLECTION&gt;&lt;CART&gt;&lt;CARTID/&gt;&lt;CART_SECTIONS&gt;&lt;SECTION&gt;…
        /// </summary>
        public string PasteFromCart(string CartTemplateXML, ref string CartXML)
        {
            ALEngineError objError = new ALEngineError();
            string strErrorXML = null;

            try
            {
                // A template that cannot be parsed throws and is handled by the catch, while
                // search failures come back as XML and are wrapped here.
                if ((strErrorXML = ReadUserCart(CartTemplateXML, ref CartXML)) != null)
                {
                    objError.AppendError("CARTENGINE_CART_CARTREADFAILED", GetType().ToString(), "PasteFromCart", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "PasteFromCart", ex);
            }
        }

        /// <summary>
        /// Searches the CART of this user (USER_CART), with a RELATIONSHIP for each CART_ element of the template
        /// selecting the fields of the object under it.
        /// </summary>
        private string ReadUserCart(string CartTemplateXML, ref string CartXML)
        {
            XmlDocument objTemplateDoc = new XmlDocument();
            XmlDocument objSearchDoc = new XmlDocument();
            XmlNode objTarget = null;

            objTemplateDoc.LoadXml(CartTemplateXML);
            // Authorization is off for this search, and the only filter is the USER_CART
            // relationship matched against the caller's user ID, so only that user's cart is
            // returned.
            objSearchDoc.LoadXml("<SEARCH><TARGETOBJECT>CART</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                "<TARGETENTITY><SELECTLIST><EXPRESSION><FIELDNAME>CARTID</FIELDNAME></EXPRESSION></SELECTLIST><FILTERLIST><FILTER><EXPRESSION>USERID</EXPRESSION>" +
                "<OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE/><ISCASESENSITIVE>False</ISCASESENSITIVE><RELATIONSHIPNAME>USER_CART</RELATIONSHIPNAME></FILTER></FILTERLIST>" +
                "</TARGETENTITY></SEARCH>");
            // The user ID goes into the search's only EXPRESSIONVALUE element after the XML has
            // been loaded.
            objSearchDoc.SelectSingleNode("//EXPRESSIONVALUE").InnerText = UserID.ToString();
            objTarget = objSearchDoc.SelectSingleNode("SEARCH/TARGETENTITY");
            // Each CART_ template element becomes a RELATIONSHIP of that name, so the result holds
            // the items under each requested relationship.
            foreach (XmlNode objRelation in objTemplateDoc.DocumentElement.SelectNodes("*[starts-with(name(), 'CART_')]"))
            {
                XmlElement objRelationship = objSearchDoc.CreateElement("RELATIONSHIP");
                XmlNode objSelect = objRelationship.AppendChild(objSearchDoc.CreateElement("SELECTLIST"));
                objRelationship.SetAttribute("NAME", objRelation.Name);
                foreach (XmlNode objField in objRelation.SelectNodes("*/*"))
                {
                    objSelect.AppendChild(objSearchDoc.CreateElement("EXPRESSION")).AppendChild(objSearchDoc.CreateElement("FIELDNAME")).InnerText = objField.Name;
                }
                // The RELATIONSHIP elements are appended after FILTERLIST inside TARGETENTITY.
                objTarget.AppendChild(objRelationship);
            }
            return new OMInterface(UserID, Language, TenantName).GetHierarchialData(objSearchDoc.OuterXml, ref CartXML);
        }

        /// <summary>
        /// Reads the entity type by name and returns its PRIMARYKEY text through KeyName. KeyName
        /// is set only when GetTypeData returns no error. A type XML without TYPE/PRIMARYKEY
        /// throws, and the caller's catch handles it.
        /// </summary>
        private string ReadPrimaryKey(string EntityName, ref string KeyName)
        {
            OperationQueue objQueue = new OperationQueue(false);
            Operation objOperation = new Operation("ENTITYTYPE", "READBYNAME");
            XmlDocument objTypeDoc = new XmlDocument();
            string strTypeXML = null;
            string strErrorXML = null;

            objOperation.AddParameter("ENTITYTYPENAME", EntityName);
            objQueue.AddOperation(objOperation);
            if ((strErrorXML = new OMInterface(UserID, Language, TenantName).GetTypeData(objQueue.Xml, ref strTypeXML)) == null)
            {
                objTypeDoc.LoadXml(strTypeXML);
                // The primary key value names the child element that holds the object's ID in the
                // request.
                KeyName = objTypeDoc.SelectSingleNode("TYPE/PRIMARYKEY").InnerText;
            }
            return strErrorXML;
        }

        /// <summary>
        /// The error code is built from the function name, so "ClearFromCart" gives
        /// CARTENGINE_CART_CLEARFROMCARTFAILED, the same code used when Execute fails. The
        /// exception XML goes to the tenant's log, and the caller receives the error collection.
        /// </summary>
        private string ExceptionError(ALEngineError Error, string FunctionName, Exception ex)
        {
            Error.AppendError("CARTENGINE_CART_" + FunctionName.ToUpper() + "FAILED", GetType().ToString(), FunctionName, ex, null);
            ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
            return Error.ErrorCollectionXML;
        }
    }
}
