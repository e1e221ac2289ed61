// File: CheckAccessForDigitalAsset.cs
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using Welbeza;
namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        #region CheckAccessForDigitalAsset

        /// <summary>
        /// This method will check AccessRightToCheck for the digitalassets of each
        /// section against the security policy of that section. Sections without
        /// owner or security policy are reported in the returned error collection
        /// </summary>
        /// <param name="xpNav_SectionDetails">
        /// IDDSX containing SectionCollection/Section with security policy, owner
        /// and digitalassets of each section
        /// </param>
        /// <param name="AccessRightToCheck">Access right which is to be checked</param>
        /// <param name="strColl_SPIDCollectionForAnyUser">Security policies for which
        /// AccessRightToCheck is allowed for any user</param>
        /// <param name="strColl_SPIDCollectionForOwner">Security policies for which
        /// AccessRightToCheck is allowed for the owner</param>
        /// <param name="strColl_SPIDCollectionForAccessDenied">Security policies for which
        /// AccessRightToCheck is denied</param>
        /// <param name="strColl_AccessDeniedIDList">DigitalAssetIDs for which
        /// AccessRightToCheck is denied</param>
        /// <returns>Error collection xml</returns>
        internal string CheckAccessForDigitalAsset(XPathNavigator xpNav_SectionDetails,
            string AccessRightToCheck, StringCollection strColl_SPIDCollectionForAnyUser,
            StringCollection strColl_SPIDCollectionForOwner, StringCollection strColl_SPIDCollectionForAccessDenied,
            StringCollection strColl_AccessDeniedIDList)
        {
            string str_ErrorXML;
            string str_SPID_Current;
            // blResult is filled through ref by each IsAccessAllowed call and read only after a
            // call that returned true. It is not reset between sections, so its value means
            // nothing after a call that returned false.
            bool blResult = false;
            XPathNavigator xpNav_SectionSecurityPolicy;
            XPathNavigator xpNav_SectionOwner;
            XPathNodeIterator xpIterator_Sections;
            XPathNodeIterator xpIterator_DAIDInSectionsBeingCheckedForAccess;
            CommonFunctions CommonFunctionsObj;
            ALEngineError errObj = null;

            // The try covers the whole section loop. An exception in any section ends the loop,
            // for example a missing SECURITYPOLICYID, POLICYDETAILS, SECTIONID, NAME or PATH node
            // read as null. Entries already added to the four caller-owned collections stay in
            // them.
            try
            {
                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
                // SectionObj and strdict_AdditionalInfo are instance fields, and each call
                // replaces them with new objects.
                SectionObj = new Section(UserID, Language, TenantName);
                errObj = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();

                // Each SECTION is handled on its own: a missing owner or a missing policy becomes
                // an error, and every other section updates the caller's collections. These
                // collections act as a cache across sections and across calls, so an SPID already
                // decided is not evaluated again in the branches that consult the lists.
                xpIterator_Sections = xpNav_SectionDetails.Select("SECTIONCOLLECTION/SECTION");

                foreach (XPathNavigator xpNav_Section in xpIterator_Sections)
                {
                    xpNav_SectionSecurityPolicy = xpNav_Section.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    xpNav_SectionOwner = xpNav_Section.SelectSingleNode("SECTION_OWNER/USER/USERID");

                    // The owner is tested before the policy, so a section missing both reports
                    // only SECTIONOWNERNOTFOUND.
                    if (xpNav_SectionOwner != null)
                    {
                        if (xpNav_SectionSecurityPolicy != null)
                        {
                            // The descendant axis picks up DIGITALASSETID at any depth under
                            // SECTION_DIGITALASSET, not only direct assets. At most one foreach
                            // below consumes this iterator for the section.
                            xpIterator_DAIDInSectionsBeingCheckedForAccess = xpNav_Section.Select("SECTION_DIGITALASSET/descendant::DIGITALASSET/DIGITALASSETID");

                            str_SPID_Current = xpNav_SectionSecurityPolicy.SelectSingleNode("SECURITYPOLICYID").Value;
                            // If the policy is already known to allow the right for any user, the
                            // section needs no further work, and none of its assets is denied.
                            if (!strColl_SPIDCollectionForAnyUser.Contains(str_SPID_Current))
                            {
                                // This is the owner branch. The section owner's USERID text is
                                // compared as a string with the current UserID, so "15" matches
                                // 15.ToString().
                                if (xpNav_SectionOwner.Value == UserID.ToString())
                                {
                                    // If the policy is already cached as allowing the owner, the
                                    // current user passes and nothing is recorded.
                                    if (!strColl_SPIDCollectionForOwner.Contains(str_SPID_Current))
                                    {
                                        // IsAccessAllowed gets the owner ID, the POLICYDETAILS
                                        // inner XML and the right. A false return denies access:
                                        // the SPID and every asset ID under the section are
                                        // recorded, each only once.
                                        if (!SectionObj.IsAccessAllowed(xpNav_SectionOwner.Value, xpNav_SectionSecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, AccessRightToCheck, ref blResult))
                                        {
                                            if (!strColl_SPIDCollectionForAccessDenied.Contains(str_SPID_Current))
                                            {
                                                strColl_SPIDCollectionForAccessDenied.Add(str_SPID_Current);

                                            }
                                            foreach (XPathNavigator xpNav_DigitalAssetIDInSection in xpIterator_DAIDInSectionsBeingCheckedForAccess)
                                            {
                                                if (!strColl_AccessDeniedIDList.Contains(xpNav_DigitalAssetIDInSection.Value))
                                                {
                                                    strColl_AccessDeniedIDList.Add(xpNav_DigitalAssetIDInSection.Value);
                                                    
                                                }
                                            }
                                            // continue skips the caching below. Without it, the
                                            // denied SPID would also be filed under an allowed
                                            // list according to a blResult left over from an
                                            // earlier section.
                                            continue;
                                        }
                                        // After an allowed call, blResult true puts the SPID in
                                        // the owner list and false puts it in the any-user list.
                                        // Later sections with this SPID then take the shortcuts
                                        // above.
                                        if (blResult)
                                        {
                                            if (!strColl_SPIDCollectionForOwner.Contains(str_SPID_Current))
                                            {
                                                strColl_SPIDCollectionForOwner.Add(str_SPID_Current);
                                            }
                                        }
                                        else
                                        {
                                            if (!strColl_SPIDCollectionForAnyUser.Contains(str_SPID_Current))
                                            {
                                                strColl_SPIDCollectionForAnyUser.Add(str_SPID_Current);
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    // This is the non-owner branch. An SPID already in the denied
                                    // list denies the section's assets directly (the else below)
                                    // without calling IsAccessAllowed. The owner list is not
                                    // consulted here, so an SPID cached for owners only is
                                    // evaluated again.
                                    if (!strColl_SPIDCollectionForAccessDenied.Contains(str_SPID_Current))
                                    {
                                        // The evaluation and caching are the same as in the owner
                                        // branch above, again keyed by the section owner's ID.
                                        if (!SectionObj.IsAccessAllowed(xpNav_SectionOwner.InnerXml, xpNav_SectionSecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, AccessRightToCheck, ref blResult))
                                        {
                                            if (!strColl_SPIDCollectionForAccessDenied.Contains(str_SPID_Current))
                                            {
                                                strColl_SPIDCollectionForAccessDenied.Add(str_SPID_Current);

                                            }
                                            foreach (XPathNavigator xpNav_DigitalAssetIDInSection in xpIterator_DAIDInSectionsBeingCheckedForAccess)
                                            {
                                                if (!strColl_AccessDeniedIDList.Contains(xpNav_DigitalAssetIDInSection.Value))
                                                {
                                                    strColl_AccessDeniedIDList.Add(xpNav_DigitalAssetIDInSection.Value);
                                                    
                                                }
                                            }
                                            continue;
                                        }
                                        if (blResult)
                                        {
                                            if (!strColl_SPIDCollectionForOwner.Contains(str_SPID_Current))
                                            {
                                                strColl_SPIDCollectionForOwner.Add(str_SPID_Current);
                                            }
                                        }
                                        else
                                        {
                                            if (!strColl_SPIDCollectionForAnyUser.Contains(str_SPID_Current))
                                            {
                                                strColl_SPIDCollectionForAnyUser.Add(str_SPID_Current);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // For a policy already known to be denied, every asset ID
                                        // under the section is added to the denied list, and
                                        // duplicates are skipped.
                                        foreach (XPathNavigator xpNav_DigitalAssetIDInSection in xpIterator_DAIDInSectionsBeingCheckedForAccess)
                                        {
                                            if (!strColl_AccessDeniedIDList.Contains(xpNav_DigitalAssetIDInSection.Value))
                                            {
                                                strColl_AccessDeniedIDList.Add(xpNav_DigitalAssetIDInSection.Value);
                                                
                                            }
                                        }

                                    }

                                }
                            }
                        }
                        else
                        {
                            // For a section without a security policy, FormExtraInformationNode
                            // builds, from the section's ID, name and path, the
                            // ExtraInformationNode that AppendError reads below.
                            CommonFunctionsObj.FormExtraInformationNode(xpNav_Section.SelectSingleNode("SECTIONID").Value, xpNav_Section.SelectSingleNode("NAME").Value, xpNav_Section.SelectSingleNode("PATH").Value);
                            // The dictionary is reused for every error. Clearing it first matters
                            // because StringDictionary.Add throws on a key already present, such
                            // as a second SECTIONPATH.
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_Section.SelectSingleNode("PATH").Value);
                            strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_Section.SelectSingleNode("NAME").Value);
                            errObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", GetType().ToString(),
                               "CheckAccessForDigitalAsset", CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo, null, null);
                        }
                    }
                    else
                    {
                        // This is the same error shape for a section without an owner. Its policy
                        // is not examined.
                        CommonFunctionsObj.FormExtraInformationNode(xpNav_Section.SelectSingleNode("SECTIONID").Value, xpNav_Section.SelectSingleNode("NAME").Value, xpNav_Section.SelectSingleNode("PATH").Value);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_Section.SelectSingleNode("PATH").Value);
                        strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_Section.SelectSingleNode("NAME").Value);
                        errObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", GetType().ToString(),
                          "CheckAccessForDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                } //End loop of SectionCollection/Section
            }
            catch (Exception ex)
            {
                // Any exception ends the call. It returns the error collection built so far with
                // this error added.
                errObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETFAILED", GetType().ToString(), "LinkAssets", ex, null);
                str_ErrorXML = errObj.ErrorCollectionXML;
                goto FINISH;
            }

            // On a normal end, the result holds any missing-owner and missing-policy errors
            // gathered in the loop.
            return errObj.ErrorCollectionXML;
        FINISH: return str_ErrorXML;

        }

        #endregion CheckAccessForDigitalAsset

        #region PrepareErrorNodeForDigitalAsset

        /// <summary>
        /// This method is to prepare Error node while some failure operation occurs during
        /// listing 1 or more digitalassets
        /// </summary>
        /// <param name="xmlDoc_ErrorCollection">XmlDocument Object containg actual error
        /// to which this error node is to be appended</param>
        /// <param name="xmlEle_ErrorColl">XmlElement which is to be appended
        /// in xmlDoc_ErrorCollection, and which contains collection of errors</param>
        /// <param name="str_DigitalAssetID">DigitalAssetID on which some operation
        /// failed</param>
        /// <param name="obj_ALEngineError">ALEngineError Object containg error message
        /// and necesary information of operation failed</param>
        internal void PrepareErrorNodeForDigitalAsset(XmlDocument xmlDoc_ErrorCollection, XmlElement xmlEle_ErrorColl,
            string str_DigitalAssetID, ALEngineError obj_ALEngineError)
        {
            XmlElement xmlEle_DigitalAsset;
            XmlElement xmlEle_DigitalAssetID;

            // The result is DIGITALASSET > (error collection content, DIGITALASSETID) under
            // xmlEle_ErrorColl. Both elements are created by xmlDoc_ErrorCollection, so
            // xmlEle_ErrorColl must belong to that same document for AppendChild to accept them.
            xmlEle_DigitalAsset = xmlDoc_ErrorCollection.CreateElement("DIGITALASSET");
            xmlEle_DigitalAssetID = xmlDoc_ErrorCollection.CreateElement("DIGITALASSETID");
            xmlEle_ErrorColl.AppendChild(xmlEle_DigitalAsset);

            xmlEle_DigitalAssetID.InnerText = str_DigitalAssetID;
            // Setting InnerXml replaces every child of the element, so the ID element is appended
            // only afterwards. Reversing the two lines would wipe the ID. Error text that is not
            // well-formed XML makes this assignment throw XmlException.
            xmlEle_DigitalAsset.InnerXml = obj_ALEngineError.ErrorCollectionXML;
            xmlEle_DigitalAsset.AppendChild(xmlEle_DigitalAssetID);

        }

        #endregion PrepareErrorNodeForDigitalAsset
    }
}
