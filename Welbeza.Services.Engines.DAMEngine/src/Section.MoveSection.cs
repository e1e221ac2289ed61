/*
 * Checks that a target DAM section exists and that its owner may create under its security policy,
 * then queues the listed sections to be moved into it. A one-row SearchHelper query fetches the
 * target's owner, security policy, path and vault, and each failed check returns at once with one
 * error code. If all checks pass, the caller's section list is wrapped as cart contents and handed
 * to Stamp_Copy_Move_CatalogJob as a MOVE job. Every outcome is returned as the XML of the
 * ALEngineError collection, so callers tell success from failure by whether errors were appended.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using Welbeza.Diagnostic;


namespace Welbeza.Services.Engines.DAMEngine
{
	/// <summary>
	/// <para class="remarks">This class exposes methods dealing with DAM Section.</para>
	/// </summary>		
	public partial class Section : ALBaseEngine
	{
        /// <summary>
        /// SectionIDListXML is a bare fragment of section entries with no root element, because the
        /// CARTCONTENTS root is added below; the wrapped list passed by ref to the job stamper is
        /// not returned to the caller.
        /// </summary>
        public string MoveSection(UInt64 TargetSectionID, string SectionIDListXML)
        {
            string Output = null;
            string OutputXML = null;
            XmlNode SectionNode = null;
            XmlDocument OutputXMLDom = null;
            XmlNode SecurityPolicyNode = null;
            XmlNode OwnerUserNode = null;
            ALEngineError Errors = null;
            bool PartialMovePossible = false;


            try
            {
                #region Initialization Section

                Errors = new ALEngineError();

                // SearchObj and ErrorXML are class members, not locals, so this call overwrites
                // whatever they held before. The query filters on an exact SECTIONID match and
                // caps the result at one row.
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", TargetSectionID.ToString(), false, "SECTION");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

                OutputXML = null;
                // A non-null return means the search failed; on success the result XML comes back
                // through OutputXML.
                ErrorXML = SearchObj.DoSearch(ref OutputXML);
                if (ErrorXML != null)
                {
                    Errors.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "MoveSection"
                       , null, ErrorXML);
                    Output = Errors.ErrorCollectionXML;
                    return Output;
                }

                OutputXMLDom = new XmlDocument();
                OutputXMLDom.LoadXml(OutputXML);
                // A missing SECTION element means no section has TargetSectionID, which is
                // reported as TARGETSECTIONNOTFOUND.
                SectionNode = OutputXMLDom.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (SectionNode != null)
                {
                    // If PATH or the vault node is absent, InnerText on a null node throws, and
                    // the catch block below handles it.
                    string TargetSectionPath = SectionNode.SelectSingleNode("PATH").InnerText;
                    string TargetSectionVaultID = SectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    SecurityPolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    OwnerUserNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    // The checks run in this order: owner present, then security policy present,
                    // then access granted; each failure returns its own error code.
                    if (OwnerUserNode != null)
                    {
                        bool Allow = true;
                        if (SecurityPolicyNode != null)
                        {
                            // Permission is checked for the section owner's user ID from the
                            // search result, not for this.UserID, against the policy's
                            // POLICYDETAILS XML.
                            Allow = IsAccessAllowed(OwnerUserNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION");
                            if (!Allow)
                            {
                                Errors.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "MoveSection", null, null);
                                Output = Errors.ErrorCollectionXML;
                                return Output;
                            }
                        }
                        else
                        {
                            Errors.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "MoveSection", null, null);
                            Output = Errors.ErrorCollectionXML;
                            return Output;
                        }
                    }
                    else
                    {
                        Errors.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "MoveSection", null, null);
                        Output = Errors.ErrorCollectionXML;
                        return Output;
                    }
                } else
                {
                    Errors.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", this.GetType().ToString(), "MoveSection", null, null);
                    Output = Errors.ErrorCollectionXML;
                    return Output;
                }

                // The sections go into a MOVE catalog job, as a cart's contents do, which the
                // COPY_MOVE queue's processor runs.
                SectionIDListXML = "<CARTCONTENTS>" + SectionIDListXML + "</CARTCONTENTS>";
                // A non-null ErrorXML means the MOVE job was not stamped, and that inner error is
                // nested under SECTIONMOVEFAILED.
                ErrorXML = Stamp_Copy_Move_CatalogJob(JobType.MOVE, null, TargetSectionID, ref SectionIDListXML, true, ref PartialMovePossible);
                if (ErrorXML != null)
                {
                    Errors.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveSection"
                        , null, ErrorXML);
                    Output = Errors.ErrorCollectionXML;
                    return Output;
                }
                #endregion
            }
            catch (Exception e)
            {	//*** Log the exceptions catched here
                // Any exception is added to the collection, and its prepared XML is logged to the
                // tenant's exception trace. Output is then replaced by the collection XML, so the
                // logged text is never returned.
                Errors.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MoveSection", e, null);
                Output = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, Output);

                //*** Return the appropriate output from the method.
                Output = Errors.ErrorCollectionXML;
                // Reaching here after all checks and the job stamp succeed returns the collection
                // with no errors appended.
                return Output;
            }

            //*** Return the appropriate output from the method.
            return Errors.ErrorCollectionXML;
        }


    }
}
