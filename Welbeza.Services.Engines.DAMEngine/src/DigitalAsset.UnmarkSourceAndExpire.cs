/*
 * Handles two digital-asset actions, each of which builds an operation queue and sends it through
 * the OM interface in a single Execute call. UnMarkAsSourceAssetForLink searches for the current
 * user's cart and queues removal of the CART_ASSETMARKEDFORLINK association between that cart and
 * one asset. MarkDigitalAssetAsExpired reads an asset ID and reason from input XML and finds the
 * sections holding the asset. For non-admin users it keeps only sections the user may edit, lets
 * processAssetExpired add per-section work and audit XML, queues a batch update setting
 * ASSETEXPIRED, and can then stamp an audit log. Both report failures as error-collection XML
 * instead of throwing, and both use instance members such as OMIObj, OperObj and ErrorXML that the
 * rest of the partial class also uses.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using System.IO;
using System.Xml.XPath;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Unmarks the given digital asset as a source asset for association  with other digital assets by removing
        ///  the association on the cart for the user.
        /// </summary>		
        /// <param name="str_DigitalAssetID">Digital Asset to be unmarked</param>
        /// <returns>Error xml if failure</returns>
        public string UnMarkAsSourceAssetForLink(string str_DigitalAssetID)
        {
            // Set only on the failure paths, just before they jump to returnFromHere.
            string str_ReturnValue = null;
            string str_OutputXML = null;
            string str_CartID = null;
            string str_QueueXML = null;
            StringBuilder sb_Search = null;
            XPathDocument XPathDocObj = null;
            XPathNavigator XPathNav_CartToBeDeleted = null;
            XPathNavigator XPathNav_CartID = null;
            OperationQueue OperQ = null;
            ALEngineError ALEngineErrorObj = null;
            /* 
                * 1. Find the CartID for the Current User. 
                * 2. Remove the DigitalAsset as a target from the Cart Relation table.
            */
            try
            {
                OperQ = new OperationQueue(true);
                ALEngineErrorObj = new ALEngineError();
                // Fresh interface and search objects are built from the base session values on
                // each call, so the search and the removal both run for the current user and
                // tenant.
                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                obj_WelbezaSearch = new WelbezaSearch(base.UserID, base.Language, base.TenantName);
                sb_Search = new StringBuilder();
                // The {1} placeholder is used twice, as the session UserID and as the USERID
                // filter value through USER_CART, so only the caller's carts are found. Results
                // are sorted by CARTID ascending.
                sb_Search.AppendFormat(@"<SEARCH>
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
                                    </SEARCH>", Language, UserID.ToString(), TenantName);

                // A non-null ErrorXML means the search failed; on success the result XML comes
                // back through the ref argument.
                ErrorXML = obj_WelbezaSearch.GetHierarchialData(sb_Search.ToString(), ref str_OutputXML);
                if (ErrorXML != null)
                {
                    // The search error XML is passed along as the inner error so the caller sees
                    // both.
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CARTREADFAILED", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", null, ErrorXML);
                    str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                    goto returnFromHere;
                }
                else
                {
                    XPathDocObj = new XPathDocument(new StringReader(str_OutputXML));
                    XPathNav_CartToBeDeleted = XPathDocObj.CreateNavigator();
                    // SelectSingleNode takes the first CARTID in document order. Given the
                    // ascending sort, a user with carts 12 and 5 gets cart 5 unlinked.
                    XPathNav_CartID = XPathNav_CartToBeDeleted.SelectSingleNode(@"CARTCOLLECTION/CART/CARTID");
                    if (XPathNav_CartID != null)
                    {
                        str_CartID = XPathNav_CartID.Value;
                    }
                    else
                    {
                        // Without a cart there is no association to remove, so this is reported as
                        // an error instead of queuing an empty operation.
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CARTFORUSERDOESNOTEXISTS", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", null, null);
                        str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                        goto returnFromHere;
                    }
                }
                // The relationship name must match the one used in the search above, or the
                // removal targets a different association.
                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                OperObj.AddParameter("CONTAINERID", str_CartID);
                OperObj.AddParameter("CONTAINSID", str_DigitalAssetID);
                OperObj.AddParameter("RELATIONSHIPNAME", "CART_ASSETMARKEDFORLINK");
                OperQ.AddOperation(OperObj);
                // Execute takes the queue XML by ref, so it is copied into a local string first.
                str_QueueXML = OperQ.Xml;

                // Execute OMInterface!
                ErrorXML = OMIObj.Execute(ref str_QueueXML);

                // A failure here means the cart was found but the association could not be
                // removed.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UNMARKASSOURCEASSETFORLINKFAILED", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", null, ErrorXML);
                    str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                    goto returnFromHere;
                }
            }
            catch (System.Exception e)
            {
                // Any exception is recorded with the exception object as the cause rather than
                // inner error XML.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UNMARKASSOURCEASSETFORLINKFAILED", this.GetType().ToString(), "UnMarkAsSourceAssetForLink", e, null);
                str_ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                goto returnFromHere;
            }
            // Success path: this method has appended nothing to the error collection on this
            // route.
            return ALEngineErrorObj.ErrorCollectionXML;

        // Shared exit for every failure branch, all of which have set str_ReturnValue.
        returnFromHere: return str_ReturnValue;
        }
        
        /// <summary>
        /// Expects ENTITYCOLLECTION/DIGITALASSET in IDListXML and reads only the first
        /// DIGITALASSETID and optional REASONFORASSETEXPIRED. Returns null when expiry is turned
        /// off for the tenant, and otherwise the error collection XML, which can hold per-section
        /// errors even after the update succeeds.
        /// </summary>
        public string MarkDigitalAssetAsExpired(string IDListXML)
        {
            XPathDocument XPathDocObj = null;
            XPathNavigator XPathNav = null;
            string str_SectionList = null;
            StringBuilder strBldr_DigitalAssetList = null;
            XPathDocument XPathDocObjSection = null;
            XPathNavigator XPathNav_Section = null;
            XPathNodeIterator subSectionIterator = null;
            XPathDocument XPathDocObjSecPolicy = null;
            XPathNavigator XPathNav_SecPolicyDtls = null;
            string str_SecurityPolicyDetails = null;
            string XPathCurrNav_SectionID = null;
            XPathNavigator xPathNav_SecurityPolicyID = null;
            XPathNavigator XPathCurrNav_OwnerID = null;
            // These four collections start empty, are passed to every IsAccessAllowed call in the
            // loop, and are shared across all sections.
            StringCollection StrColl_GroupID = new StringCollection();
            StringCollection StrColl_PersonID = new StringCollection();
            StringCollection StrColl_RoleID = new StringCollection();
            StringCollection StrColl_UserCultureID = new StringCollection();
            // Reused for each denied section and cleared before each message is built.
            StringBuilder strbldr_ExtraInformationNode = new StringBuilder(50);
            Section sectionObj = null;
            string strTmpVal = null;
            string str_MarkDigitalAssetExpired = null;
            string inputXML = null;
            string strAssetExpireEnabled = null;
            bool isAuditsEnabled = false;
            string strAuditsEnabled = null;
            string strExpiryReason = null;
            Welbeza.Services.Engines.AuditsEngine.Audits auditsObj = null;
            // processAssetExpired appends per-section audit entries here by ref; the collection
            // header and footer are added only after the update succeeds.
            StringBuilder AuditXMLSB = new StringBuilder(200);
            string relationshipXML = null;
            // Holds the relationship template built from DIGITALASSET_EXPIREDBY and handed
            // unchanged to every processAssetExpired call.
            StringBuilder expiryInfoSB = new StringBuilder(50);

            try
            {
                XPathDocObj = new XPathDocument(new StringReader(IDListXML));
                XPathNav = XPathDocObj.CreateNavigator();
                strBldr_DigitalAssetList = new StringBuilder(200);
                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                sectionObj = new Section(base.UserID, base.Language, base.TenantName);

                // processAssetExpired receives this queue by ref and can add its own operations,
                // so its work and the batch update are sent together in one Execute.
                QMQueueObj = new OperationQueue(true);
                strdict_AdditionalInfo = new StringDictionary();

                // Only the exact value FALSE turns expiry off. A missing setting or any other
                // text, such as lowercase false, lets the method continue.
                CommonFunctionsObj.GetTenantSetting(base.TenantName, @"DAMSETTINGS/ENABLEASSETEXPIRY", ref strAssetExpireEnabled);
                if (!String.IsNullOrEmpty(strAssetExpireEnabled) && strAssetExpireEnabled=="FALSE")
                    return null;

                #region Check for Settings
                CommonFunctionsObj.GetTenantSetting(base.TenantName, @"AUDITSSETTINGS/AUDITSENABLED", ref strAuditsEnabled);
                
                // Audits are stamped only for the exact value TRUE.
                if (!string.IsNullOrEmpty(strAuditsEnabled) && strAuditsEnabled == "TRUE")
                    isAuditsEnabled = true;
                #endregion 

                // If the ID node is missing the list stays empty and the section lookup gets an
                // empty string.
                if (!(XPathNav.SelectSingleNode("ENTITYCOLLECTION/DIGITALASSET/DIGITALASSETID") == null))
                {   
                    strBldr_DigitalAssetList.Append(XPathNav.SelectSingleNode("ENTITYCOLLECTION/DIGITALASSET/DIGITALASSETID").Value);
                }

                // The reason is optional and stays null when absent, and is passed as is to
                // processAssetExpired.
                if (!(XPathNav.SelectSingleNode("ENTITYCOLLECTION/DIGITALASSET/REASONFORASSETEXPIRED") == null))
                {
                    strExpiryReason = XPathNav.SelectSingleNode("ENTITYCOLLECTION/DIGITALASSET/REASONFORASSETEXPIRED").Value;
                }

                // If the lookup returns an error this block is skipped and expiryInfoSB stays
                // empty, so processAssetExpired gets an empty template.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("DIGITALASSET_EXPIREDBY", out relationshipXML);
                if (ErrorXML == null)
                {
                    XPathDocument relationshipDocObj = new XPathDocument(new StringReader(relationshipXML));
                    XPathNavigator relationshipDocNav = relationshipDocObj.CreateNavigator();
                    XPathNodeIterator relationshipIterator = relationshipDocNav.Select("RELATIONSHIPTYPE");
                    if (relationshipIterator != null)
                    {
                        // $ASSEMBLYID$ and $CONTAINERID$ are literal tokens, not format slots, so
                        // they pass through AppendFormat unchanged into the template. CONTAINSID
                        // is the current user's ID, and the type IDs are copied from the
                        // relationship definition.
                        expiryInfoSB.AppendFormat(
                            @"<ASSEMBLY>
                                        <ASSEMBLYID>$ASSEMBLYID$</ASSEMBLYID>
                                        <CONTAINERTYPEID>{0}</CONTAINERTYPEID>
                                        <CONTAINSTYPEID>{1}</CONTAINSTYPEID>
                                        <RELATIONSHIPTYPEID>{2}</RELATIONSHIPTYPEID>
                                        <RELATIONSHIPTYPE>{3}</RELATIONSHIPTYPE>
                                        <TYPE>ENTITY</TYPE>
                                        <CONTAINSID>{4}</CONTAINSID>
                                        <CONTAINERID>$CONTAINERID$</CONTAINERID>
                                    </ASSEMBLY>",
                                        relationshipIterator.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID").InnerXml,
                                        relationshipIterator.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID").InnerXml,
                                        relationshipIterator.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID").InnerXml,
                                        relationshipIterator.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE").InnerXml,
                                        base.UserID);
                    }
                    else
                    {
                        // Reached only when Select returns no iterator; the method stops before
                        // any section is processed.
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSET_EXPIREDBYRELATIONSHIPNOTFOUND", this.GetType().ToString(),
                                                     "MarkDigitalAssetAsExpired", null, null);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }

                // Resolves which sections hold the asset; any error here is returned directly, not
                // wrapped in the error collection.
                ErrorXML = getSectionfromDigitalAssetIDList(strBldr_DigitalAssetList.ToString(), ref str_SectionList);
                if (!(string.IsNullOrEmpty(ErrorXML)))
                {
                    return ErrorXML;
                }

                XPathDocObjSection = new XPathDocument(new StringReader(str_SectionList));
                XPathNav_Section = XPathDocObjSection.CreateNavigator();
                subSectionIterator = XPathNav_Section.Select("SECTIONCOLLECTION/SECTION");
                // Admin users skip all permission checks and every section is processed in the
                // else branch.
                if (!IsUserAdmin)
                {
                    // Loads the security policy details for all listed sections once, so each
                    // section can be checked against them inside the loop.
                    ErrorXML = getSecurityPolicyDetails(XPathNav_Section, ref str_SecurityPolicyDetails);
                    if (!(string.IsNullOrEmpty(ErrorXML)))
                    {
                        return ErrorXML;
                    }

                    XPathDocObjSecPolicy = new XPathDocument(new StringReader(str_SecurityPolicyDetails));
                    XPathNav_SecPolicyDtls = XPathDocObjSecPolicy.CreateNavigator();

                    // The ID list is emptied and reused to collect the values processAssetExpired
                    // returns for sections that pass.
                    strBldr_DigitalAssetList.Remove(0, strBldr_DigitalAssetList.Length);
                    foreach (XPathNavigator nav_Section in subSectionIterator)
                    {
                        XPathCurrNav_SectionID = nav_Section.SelectSingleNode("SECTIONID").Value;
                        xPathNav_SecurityPolicyID = nav_Section.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                        // Sections with no owner node fall through both checks, so they are
                        // neither processed nor reported.
                        XPathCurrNav_OwnerID = nav_Section.SelectSingleNode("SECTION_OWNER/USER/USERID");
                        if ((!(XPathCurrNav_OwnerID == null)))
                        {
                            if ((!(xPathNav_SecurityPolicyID == null)))
                            {
                                // The user needs DW_EDITSI_PERMISSION on the section under its
                                // security policy for the asset in it to be expired.
                                if (!(sectionObj.IsAccessAllowed(XPathNav_SecPolicyDtls, XPathCurrNav_SectionID, XPathCurrNav_OwnerID.Value, "DW_EDITSI_PERMISSION", xPathNav_SecurityPolicyID.Value, StrColl_RoleID, StrColl_GroupID, StrColl_PersonID, StrColl_UserCultureID)))
                                {
                                    // A denied section adds an error but does not stop the loop,
                                    // so other sections are still processed and the final result
                                    // can report both outcomes.
                                    strbldr_ExtraInformationNode.Remove(0, strbldr_ExtraInformationNode.Length);
                                    strbldr_ExtraInformationNode.AppendFormat("User does not have edit access on Section: {0} Path: {1}", nav_Section.SelectSingleNode("NAME").Value, nav_Section.SelectSingleNode("PATH").Value);
                                    CommonFunctionsObj.FormExtraInformationNode(XPathCurrNav_SectionID, nav_Section.SelectSingleNode("NAME").Value, strbldr_ExtraInformationNode.ToString());
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", nav_Section.SelectSingleNode("NAME").Value);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", nav_Section.SelectSingleNode("PATH").Value);
                                    strdict_AdditionalInfo.Add("SECTION_DIGITALASSET", 
                                                                              nav_Section.SelectSingleNode("SECTION_DIGITALASSET").InnerXml);
                                    // The section name, path and its SECTION_DIGITALASSET XML are
                                    // attached so the caller can tell which section and asset were
                                    // refused.
                                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONACCESSDENIED", this.GetType().ToString(), "MarkDigitalAssetAsExpired", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                                }
                                else
                                {
                                    // strTmpVal starts null, so nothing precedes the first value
                                    // and later ones get a comma. Returns of 11 and 12 build
                                    // "11,12".
                                    strBldr_DigitalAssetList.Append(strTmpVal);
                                    strBldr_DigitalAssetList.Append(processAssetExpired(ref QMQueueObj, expiryInfoSB.ToString(), nav_Section, ref AuditXMLSB, isAuditsEnabled, 
                                        strExpiryReason));
                                    strTmpVal = ",";
                                }
                            }
                            else
                            {
                                // A missing security policy is reported for that section and the
                                // loop moves on.
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "MarkDigitalAssetAsExpired",
                                                         null, null);
                            }
                        }
                    }
                }
                else
                {
                    if (!(XPathNav_Section == null))
                    {
                        // The iterator is selected again and the separator reset, so the comma
                        // joining starts fresh as in the non-admin branch.
                        subSectionIterator = XPathNav_Section.Select("SECTIONCOLLECTION/SECTION");
                        strBldr_DigitalAssetList.Remove(0, strBldr_DigitalAssetList.Length);
                        strTmpVal = null;
                        foreach (XPathNavigator nav_Section in subSectionIterator)
                        {
                            strBldr_DigitalAssetList.Append(strTmpVal);
                            strBldr_DigitalAssetList.Append(processAssetExpired(ref QMQueueObj, expiryInfoSB.ToString(), nav_Section, ref AuditXMLSB, isAuditsEnabled, 
                                strExpiryReason));
                            strTmpVal = ",";
                        }
                    }
                }

                #region Update Asset status
                // When no section was processed, no update or audit runs and only the collected
                // errors are returned.
                if (strBldr_DigitalAssetList.Length > 0)
                {
                    // The comma list is wrapped in parentheses for the IN filter, so "11,12"
                    // becomes (11,12). The update sets ASSETEXPIRED to 1 and LASTUPDATEDON to the
                    // current date node.
                    str_MarkDigitalAssetExpired = new StringBuilder().AppendFormat(@"<DIGITALASSET AuthorizationRequired=""FALSE"">
	                                <FILTERLIST>
		                                <FILTER>
			                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
			                                <OPERATOR>IN</OPERATOR>
			                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
		                                </FILTER>
	                                </FILTERLIST><ASSETEXPIRED>1</ASSETEXPIRED><LASTUPDATEDON>{1}</LASTUPDATEDON></DIGITALASSET>", strBldr_DigitalAssetList.ToString(),
                                                                            CommonFunctions.GetCurrentDateNode()).ToString();
                    // inputXML starts null and receives the batch update wrapper around this
                    // DIGITALASSET node by ref.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref inputXML, str_MarkDigitalAssetExpired.ToString());
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", inputXML);
                    QMQueueObj.AddOperation(OperObj);
                    OperationXML = QMQueueObj.Xml;
                    // Sends the per-section operations added by processAssetExpired and the batch
                    // update in one call.
                    ErrorXML = OMIObj.Execute(ref OperationXML);

                    if (ErrorXML != null)
                    {
                        // The update error is wrapped and returned at once, so no audit is
                        // stamped.
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", this.GetType().ToString(), "MarkDigitalAssetAsExpired", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }

                    #region Stamp Audit Entry
                    // The audit is stamped only after the update has succeeded.
                    if (isAuditsEnabled)
                    {
                        // The header goes in front of the per-section entries that are already in
                        // the builder, and the closing tag is appended after them.
                        AuditXMLSB.Insert(0,
                            @"<AUDITLOGCOLLECTION>
                                                <CONFIGURATION>
                                                $AUDITLOG_USER$
                                                $SESSIONID$
                                                <LOGDESCRIPTION>Asset Expired</LOGDESCRIPTION>
                                                </CONFIGURATION>");

                        // Fills the user and session tokens in the header just inserted.
                        AuditXMLSB.Replace("$AUDITLOG_USER$", "<AUDITLOG_USER TYPE=\"RELATION\">" + base.UserID + "</AUDITLOG_USER>");
                        AuditXMLSB.Replace("$SESSIONID$", "<SESSIONID>" + base.SessionID + "</SESSIONID>");
                        AuditXMLSB.Append("</AUDITLOGCOLLECTION>");
                        if (AuditXMLSB != null)
                        {
                            auditsObj = new Welbeza.Services.Engines.AuditsEngine.Audits(base.UserID, base.SessionID, base.Language, base.TenantName);

                            string echangedData = AuditXMLSB.ToString();
                            // StampAuditEx takes the audit XML by ref, so it is copied into a
                            // local string first.
                            ErrorXML = auditsObj.StampAuditEx(ref echangedData, true, "DIGITAL LIBRARY", "ASSET EXPIRED");
                            if (!string.IsNullOrEmpty(ErrorXML))
                            {
                                // An audit failure is returned as an error even though the assets
                                // were already marked expired.
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED", this.GetType().ToString(), "MarkDigitalAssetAsExpired", null, ErrorXML);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }
            catch (System.Exception e)
            {
                // Any exception, including XML parsing of the input, is reported under the general
                // failure code.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKDIGITALASSETASEXPIREDKFAILED", this.GetType().ToString(), "MarkDigitalAssetAsExpired", e, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            // On the normal path this returns whatever section-level errors were appended, such as
            // access denied or missing policy.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
    }
}
