/*
 * Deletes one section entity. For callers who are not administrators, it first checks delete
 * permission on that section and on the sections found under its path. A single hierarchical
 * search returns each matching section with its owner and security policy. Each policy is checked
 * against the owner's permissions, and the first denial or missing owner stops the method before
 * anything is deleted. Results are cached per policy ID in two collections so repeated policies
 * are not re-evaluated. The delete is then sent as a one-operation queue, and errors are reported
 * as error-collection XML while success returns null.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;
using System.IO;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section : ALBaseEngine 
	{
		/// <summary>
		/// Returns null when the delete succeeds and the error-collection XML of ALEngineErrorObj
		/// otherwise. SectionNode must contain PATH and SECTIONID children. If either is missing,
		/// the resulting NullReferenceException is caught and reported as a failed delete.
		/// </summary>
		private string CheckAccessControlAndDeleteSection(XmlNode SectionNode)
        {
            string strOutputXml = null;
            string strOperationOutputXml = null;
            string strReadSectionOutputXML = null;
            string strPath = null;
            string strSectionID = null;
            XmlDocument objXmlInputOMDocument = null;
            XmlDocument objXmlPolicyDocument = null;
            XmlNodeList objSectionList = null;
            XmlNode objPolicyDetailsNode = null;
            XmlNode objUserIDNode = null;
            System.Text.StringBuilder objIDSBldr = null;
            StringCollection colSkippedSecurityPolicyIDs = null;
            StringCollection colFullyAuthorizedSecurityPolicyIDs = null;
            bool blnIsSubSectionDeleteAccessAllowed = false;
            string strSecurityPolicyID = null;
            StringBuilder objExtraInformationBuilder = null;
            StringBuilder objReadSectionRequestBuilder = null;
            
            try
            {
                // QMQueueObj, strdict_AdditionalInfo and OMIObj are instance members that are
                // replaced on every call. The queue therefore starts empty and carries only the
                // delete operation added below.
                QMQueueObj = new OperationQueue(false);
                objIDSBldr = new System.Text.StringBuilder();
                colSkippedSecurityPolicyIDs = new StringCollection();
                colFullyAuthorizedSecurityPolicyIDs = new StringCollection();
                objExtraInformationBuilder = new StringBuilder();
                strdict_AdditionalInfo = new StringDictionary();
                objReadSectionRequestBuilder = new StringBuilder();

                // This interface instance serves the search; the delete step later creates its
                // own.
                OMIObj = new OMInterface(UserID, Language, TenantName);

                strPath = SectionNode.SelectSingleNode("PATH").InnerText;
                // The trailing backslash keeps the prefix filter to true descendants. For PATH
                // "Root\Docs" the prefix is "Root\Docs\", so a sibling such as "Root\DocsOld" does
                // not match it.
                objIDSBldr.AppendFormat("{0}\\",strPath);
                strSectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                // Administrators skip the search and every permission check and go straight to the
                // delete.
                if (!IsUserAdministrator)
                {
                    //passing the owner of the folder because it's up to the folder owner to decide what to do
                    //with the child folders and files
                    objReadSectionRequestBuilder.AppendFormat(@"<SEARCH>
	                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                    <TARGETENTITY>
		                                                    <FILTERLIST>
			                                                    <FILTER>
				                                                    <FILTERID>1</FILTERID>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>STARTSWITH</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
				                                                    <FILTER>
				                                                    <FILTERID>2</FILTERID>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
		                                                    </FILTERLIST>
		                                                    <RELATIONSHIP NAME='SECTION_OWNER'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>USERID</FIELDNAME>
					                                                    <ALIAS>USERID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
		                                                    <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                    <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                    </EXPRESSION>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>POLICYDETAILS</FIELDNAME>
					                                                    <ALIAS>POLICYDETAILS</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>		                                                
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>SECTIONID</FIELDNAME>
				                                                    <ALIAS>SECTIONID</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>NAME</FIELDNAME>
				                                                    <ALIAS>NAME</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>PATH</FIELDNAME>
				                                                    <ALIAS>PATH</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
	                                                    </TARGETENTITY>
                                                    </SEARCH>",TenantName,Language,UserID.ToString(),SessionID.ToString(),ALCommon.TrimAndReplaceSpecialChars(objIDSBldr.ToString()),ALCommon.TrimAndReplaceSpecialChars(strPath));

                    // The search result comes back through the ref argument. A non-null return
                    // value signals failure and carries the error detail that is attached to the
                    // read-failed error.
                    strOperationOutputXml = OMIObj.GetHierarchialData(objReadSectionRequestBuilder.ToString(), ref strReadSectionOutputXML);

                    if (strOperationOutputXml != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CheckAccessControlAndDeleteSection", null,  strOperationOutputXml);
                        strOutputXml = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutputXml;
                    }
                    objXmlInputOMDocument = new XmlDocument();
                    objXmlPolicyDocument = new XmlDocument();
                    // Throws if the returned text is not well-formed XML, and the catch block
                    // reports that as a failed delete.
                    objXmlInputOMDocument.LoadXml(strReadSectionOutputXML);
                    objSectionList = objXmlInputOMDocument.SelectNodes("SECTIONCOLLECTION/SECTION");
                    // Sections are checked in the order returned. The first denial or missing
                    // owner returns at once, so no delete happens unless every section passes or
                    // is skipped.
                    foreach (XmlNode objRepoTreeNode in objSectionList)
                    {
                        objPolicyDetailsNode = objRepoTreeNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                        objUserIDNode = objRepoTreeNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                        
                        // A section without an owner cannot be judged, so the whole delete fails
                        // with an owner-not-found error.
                        if (objUserIDNode != null)
                        {
                            // A section with no linked security policy gets no check and does not
                            // block the delete.
                            if (objPolicyDetailsNode != null)
                            {
                                strSecurityPolicyID = objPolicyDetailsNode.SelectSingleNode("SECURITYPOLICYID").InnerText;
                                // A policy ID in the skipped collection has already been
                                // evaluated, so sections sharing it are passed without another
                                // IsAccessAllowed call.
                                if (!colSkippedSecurityPolicyIDs.Contains(strSecurityPolicyID))
                                {
                                    // Branches on whether the section's owner is the calling user.
                                    if (objUserIDNode.InnerText == UserID.ToString())                                                                        
                                    {
                                        // Only in this branch is the fully-authorized cache
                                        // consulted, so an owner-matching section whose policy is
                                        // already authorized is not checked again.
                                        if (!colFullyAuthorizedSecurityPolicyIDs.Contains(strSecurityPolicyID))
                                        {
                                            objXmlPolicyDocument.LoadXml(objPolicyDetailsNode.SelectSingleNode("POLICYDETAILS").OuterXml);
                                            // The permission is evaluated for the section owner's
                                            // ID, not the caller's, using the inner XML of
                                            // POLICYDETAILS. A false result denies the delete. On
                                            // true, the ref flag decides which cache the policy ID
                                            // joins.
                                            if (!IsAccessAllowed(objUserIDNode.InnerText, objPolicyDetailsNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref blnIsSubSectionDeleteAccessAllowed))
                                            {
                                                // The builder is shared across iterations, so it is
                                                // emptied before the new message is written.
                                                objExtraInformationBuilder.Remove(0, objExtraInformationBuilder.Length);
                                                // The message names the failing section but the path
                                                // of the requested section, not the path of the
                                                // section that failed.
                                                objExtraInformationBuilder.AppendFormat("User does not have delete access on Section : {0} Path : {1}", objRepoTreeNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                                                CommonFunctionsObj.FormExtraInformationNode(objRepoTreeNode.SelectSingleNode("SECTIONID").InnerText, objRepoTreeNode.SelectSingleNode("NAME").InnerText, objExtraInformationBuilder.ToString());
                                                // The dictionary is shared by all error paths, so it
                                                // is cleared before the two keys are added. Without
                                                // the clear, Add would throw on a duplicate key.
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONNAME", objRepoTreeNode.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                                // The extra-information node built just above is
                                                // passed along with the dictionary, and the method
                                                // returns with no delete sent.
                                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "CheckAccessControlAndDeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                strOutputXml = ALEngineErrorObj.ErrorCollectionXML;
                                                return strOutputXml;
                                            }
                                            else if (blnIsSubSectionDeleteAccessAllowed)
                                            {
                                                // The Contains guard keeps each policy ID in the
                                                // collection at most once.
                                                if (!colFullyAuthorizedSecurityPolicyIDs.Contains(strSecurityPolicyID))
                                                {
                                                    colFullyAuthorizedSecurityPolicyIDs.Add(strSecurityPolicyID);
                                                }
                                            }
                                            else
                                            {
                                                // When access is allowed but the flag is false, the
                                                // policy ID goes into the skipped collection. Later
                                                // sections with the same policy then bypass
                                                // evaluation entirely through the check above.
                                                if (!colSkippedSecurityPolicyIDs.Contains(strSecurityPolicyID))
                                                {
                                                    colSkippedSecurityPolicyIDs.Add(strSecurityPolicyID);
                                                }
                                            }
                                        }
                                    }//end if(objUserIDNode.InnerText == UserID.ToString())     
                                    else
                                    {
                                        // When the owner differs from the caller, there is no
                                        // fully-authorized lookup. Such sections are re-evaluated
                                        // each time unless their policy ID is already in the
                                        // skipped collection.
                                        objXmlPolicyDocument.LoadXml(objPolicyDetailsNode.SelectSingleNode("POLICYDETAILS").OuterXml);
                                        // Same evaluation and outcomes as in the owner-matching
                                        // branch, again using the owner's ID.
                                        if (!IsAccessAllowed(objUserIDNode.InnerText, objPolicyDetailsNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref blnIsSubSectionDeleteAccessAllowed))
                                        {
                                            objExtraInformationBuilder.Remove(0, objExtraInformationBuilder.Length);                                        
                                            objExtraInformationBuilder.AppendFormat("User does not have delete access on Section : {0} Path : {1}", objRepoTreeNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                                            CommonFunctionsObj.FormExtraInformationNode(objRepoTreeNode.SelectSingleNode("SECTIONID").InnerText, objRepoTreeNode.SelectSingleNode("NAME").InnerText, objExtraInformationBuilder.ToString());
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("SECTIONNAME", objRepoTreeNode.SelectSingleNode("NAME").InnerText);
                                            strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "CheckAccessControlAndDeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                            strOutputXml = ALEngineErrorObj.ErrorCollectionXML;
                                            return strOutputXml;
                                        }
                                        else if(blnIsSubSectionDeleteAccessAllowed)
                                        {
                                            // A policy ID added here also lets later
                                            // owner-matching sections with the same policy skip
                                            // their check.
                                            if (!colFullyAuthorizedSecurityPolicyIDs.Contains(strSecurityPolicyID))
                                            {
                                             colFullyAuthorizedSecurityPolicyIDs.Add(strSecurityPolicyID);
                                            }                                    
                                        }
                                        else
                                        {
                                            if (!colSkippedSecurityPolicyIDs.Contains(strSecurityPolicyID))
                                            {
                                                colSkippedSecurityPolicyIDs.Add(strSecurityPolicyID);
                                            }                                    
                                        }
                                    }//end else if(objUserIDNode.InnerText == UserID.ToString())     
                                }//end if(!colSkippedSecurityPolicyIDs.Contains(strSecurityPolicyID))
                            }//end if (objPolicyDetailsNode != null)                                                            
                        }//end if (objUserIDNode != null)
                        else
                        {
                            // Unlike the denial errors, this one passes the failing section's own
                            // PATH both as the name argument and as SECTIONPATH.
                            CommonFunctionsObj.FormExtraInformationNode(objRepoTreeNode.SelectSingleNode("SECTIONID").InnerText, objRepoTreeNode.SelectSingleNode("PATH").InnerText, "Section owner not found");
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", objRepoTreeNode.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", objRepoTreeNode.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CheckAccessControlAndDeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                            strOutputXml = ALEngineErrorObj.ErrorCollectionXML;
                            return strOutputXml;
                        }//end if (objUserIDNode != null)
                                            
                    }//end foreach (XmlNode objRepoTreeNode in objSectionList)
                }//end if(!IsUserAdministrator)                                
                           
                // The operation names only the requested section's ID. The searched sections are
                // used only for the checks and are not deleted one by one here.
                OperObj = new Operation("ENTITY", "DELETE");
                OperObj.AddParameter("ENTITYID", strSectionID);
                OperObj.AddParameter("ENTITYTYPENAME", "SECTION");
                QMQueueObj.AddOperation(OperObj);
                // The queue serializes to XML, which becomes the request text for Execute.
                strOperationOutputXml = QMQueueObj.Xml;
                // A fresh interface instance is created for the delete, separate from the one used
                // for the search.
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // The queue XML is passed by ref. A non-null return means the delete failed and
                // holds the failure detail.
                strOperationOutputXml = OMIObj.Execute(ref strOperationOutputXml);

                if (strOperationOutputXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(), "CheckAccessControlAndDeleteSection", null, strOperationOutputXml);
                    strOutputXml = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutputXml;
                }
            }
            catch (Exception exp)
            {
                // Any exception, including one from a missing child node or malformed XML, is
                // reported as a failed delete.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(), "CheckAccessControlAndDeleteSection", exp, null);
                // The exception XML is built only for the tenant's error log. The caller receives
                // the error collection, which already holds the appended error.
                strOutputXml = ALEngineError.PrepareExceptionXML(exp);               
                ExceptionTracing.LogError(TenantName, strOutputXml);
                strOutputXml = ALEngineErrorObj.ErrorCollectionXML;
                return strOutputXml;
            }
            // Null tells the caller that the delete succeeded and that no error collection was
            // produced.
            return null;
        }
	}
}
