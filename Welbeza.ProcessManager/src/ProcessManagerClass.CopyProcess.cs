/*
 * Copies a workflow process and maintains process data that is held as XML. CopyProcess reads a
 * process and copies it with its facets, then copies its activities and transitions. It merges the
 * returned relation XML into the new process, saves it through OMInterface and, when present,
 * rewrites its relevant data fields. IsPackageExists checks a package name against the package
 * definition list, while GetDueDate and GetStartDate turn a date into working-day dates from
 * tenant settings that are read from the tenant configuration XML and cached under tenant-prefixed
 * keys. UpdateFilesForMFApprovals rebuilds three file binders from a process's review details in
 * one UpdateProcess call, and UpdateSubFlowActivity writes a completed duration onto one activity.
 * Errors travel as serialized XML strings, with null or empty meaning success, and exceptions are
 * caught, logged and returned in the same form.
 */
#region NameSpaces

using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.Engines;


#endregion NameSpaces
namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
    {

        /// <summary>
        /// Returns an error XML string, which is null or empty when the copy succeeds, and sets
        /// NewProcessID to the WORKFLOWPROCESSID read back from the saved copy. The steps run in a
        /// fixed order: fetch the source, copy the process and its facets, copy activities and
        /// transitions, merge them into the new process XML, save it, then update relevant data
        /// fields.
        /// </summary>
        public string CopyProcess(string ProcessID, string AssociationXML, string InputXML, bool CopyAttachments, out string NewProcessID)
        {
            string prXml = null;
            Welbeza.Services.Engines.ALEngineError AlEngineError = null;
            ALError clsALError = null;
            string strNewProcessXML = null;
            XmlDocument xmldoc = null;
            XmlNode xmlNode = null;
            XmlNode xmlNoderel1 = null;
            XmlNode xmlNodeAct = null;
            XmlNode xmlNodeTran = null;
            XPathDocument xPathDoc = null;
            XmlDocument xmlpr = null;
            XPathNavigator xPathNavRoot = null;
            XPathNavigator xPathNavAct = null;
            XPathNavigator xPathNavTran = null;
            string strNewPrRel = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strWorkFlowProcessInfoID = null;
            string prInfoUpd = "";
            string strRelevantDataFields = null;
            System.Collections.Hashtable HT_ActDefID = null;
            string OpErrorXml = null;
            string strCopyAttachmentInput = null;
            System.Text.StringBuilder sbError = null;

            try
            {
                // Assigned first because an out parameter must be set on every return path. It
                // stays null on every error return before the save, and the catch block clears it
                // again.
                NewProcessID = null;

                // A null or empty AssociationXML stops the copy before any data is read and
                // returns a DataReaderFailed error.
                if (!string.IsNullOrEmpty(AssociationXML))
                {

                    if (CopyAttachments)
                    {
                        // With CopyAttachments set, GetProcess gets this template, which lists the
                        // process fields plus an ATTACHMENTS element with FileRequired='Yes'.
                        // Without it the template argument stays null.
                        strCopyAttachmentInput = @"<WORKFLOWPROCESS>
                                            <WORKFLOWPROCESSID/>
                                            <WORKFLOWPROCESSUNIQUEID/>
                                            <PROCESSNAME/>
                                            <DESCRIPTION/>
                                            <STATUS/>
                                            <SOLUTIONNAME/>                                            
                                            <STARTDATE/>
                                            <DUEDATE/>
                                            <ATTACHMENTS FileRequired='Yes'/>
                                        </WORKFLOWPROCESS>";
                    }

                    // Convert.ToUInt64 throws for a non-numeric or negative ProcessID, which lands
                    // in the catch block. A null ProcessID converts to 0.
                    OpErrorXml = GetProcess(Convert.ToUInt64(ProcessID), AssociationXML, strCopyAttachmentInput, out prXml);

                    // Both tests are needed because a call can report no error yet return no
                    // process XML. That case also takes the DataReaderFailed branch below.
                    if (string.IsNullOrEmpty(OpErrorXml) && !String.IsNullOrEmpty(prXml))
                    {
                        // strNewProcessXML receives the new process as XML. It is
                        // loaded as a document further down.
                        OpErrorXml = CopyProcessAndRelatedFacets_OneLevel(prXml, AssociationXML, InputXML, CopyAttachments, out strNewProcessXML);

                        // Same pairing as above: a copy that reports no error but yields no new
                        // process XML falls to the GeneralError branch.
                        if (string.IsNullOrEmpty(OpErrorXml) && !String.IsNullOrEmpty(strNewProcessXML))
                        {
                            // Activities and transitions are copied separately. Their relation XML
                            // comes back in strNewPrRel, and the map of activity IDs to activity
                            // definition IDs comes back in HT_ActDefID.
                            OpErrorXml = CopyProcessActivitiesAndTransitions(prXml, AssociationXML, InputXML, CopyAttachments, out strNewPrRel, out HT_ActDefID);

                            // The delete-and-return path is taken only when an error comes back
                            // together with empty relation XML. An error that arrives with
                            // relation XML goes on to the merge below. The CreationFailed error
                            // carries whatever DeleteProcess returned as its detail.
                            if (!string.IsNullOrEmpty(OpErrorXml) && string.IsNullOrEmpty(strNewPrRel))
                            {
                                OpErrorXml = DeleteProcess(Convert.ToUInt64(NewProcessID));
                                clsALError = new ALError(ErrorCodes.CreationFailed, "Error while creating process activities and transitions", ErrorObjectType.Entity, "Entity", ErrorType.DB, null, OpErrorXml);
                                OpErrorXml = clsALError.Serialize();
                                return OpErrorXml;
                            }
                            else
                            {
                                #region strNewPrRel update
                                // strNewProcessXML is parsed into an editable XmlDocument so that
                                // the activity and transition relations can be appended under its
                                // WORKFLOWPROCESS root.
                                xmldoc = new XmlDocument();
                                xmldoc.LoadXml(strNewProcessXML);
                                xmlNode = xmldoc.SelectSingleNode("WORKFLOWPROCESS");

                                sbError = new System.Text.StringBuilder(1000);

                                // The relation XML can hold PROCESS_ACTIVITY and
                                // PROCESS_TRANSITION as sibling top-level elements, so it is
                                // wrapped in one ROOT element to form a well-formed document for
                                // XPathDocument. An empty string yields an empty ROOT, and nothing
                                // is appended.
                                sbError.Append("<ROOT>" + strNewPrRel + "</ROOT>");

                                xPathDoc = new XPathDocument(new System.IO.StringReader(sbError.ToString()));
                                xPathNavRoot = xPathDoc.CreateNavigator();


                                // Only the first PROCESS_ACTIVITY under ROOT is taken.
                                xPathNavAct = xPathNavRoot.SelectSingleNode(@"ROOT/PROCESS_ACTIVITY");

                                if (xPathNavAct != null)
                                {

                                    // A new element is built in xmldoc because an XPathNavigator
                                    // cannot be appended as a node. Only the inner XML is copied,
                                    // so the source element's own attributes are replaced by
                                    // TYPE='RELATION'.
                                    xmlNodeAct = xmldoc.CreateElement("PROCESS_ACTIVITY");
                                    ((XmlElement)xmlNodeAct).SetAttribute("TYPE", "RELATION");
                                    xmlNodeAct.InnerXml = xPathNavAct.InnerXml;
                                    xmlNode.AppendChild(xmlNodeAct);

                                }

                                // Transitions are merged the same way as activities and are
                                // appended after them, so the saved XML lists activities first.
                                xPathNavTran = xPathNavRoot.SelectSingleNode(@"ROOT/PROCESS_TRANSITION");

                                if (xPathNavTran != null)
                                {
                                    xmlNodeTran = xmldoc.CreateElement("PROCESS_TRANSITION");
                                    ((XmlElement)xmlNodeTran).SetAttribute("TYPE", "RELATION");

                                    xmlNodeTran.InnerXml = xPathNavTran.InnerXml;
                                    xmlNode.AppendChild(xmlNodeTran);

                                }
                                #endregion
                                // The merged WORKFLOWPROCESS element alone is taken as input,
                                // without the document wrapper.
                                string xmlInput = null;
                                xmlInput = xmlNode.OuterXml;
                                // GetOperationXML takes xmlInput by ref and rewrites it in place
                                // into the operation form for an ENTITY request, which is then
                                // handed to Execute.
                                OpErrorXml = GetOperationXML(ref xmlInput, false, "ENTITY", null);
                                // This OMInterface instance is bound to the current user, language
                                // and tenant, and it is reused below for the relevant data field
                                // update.
                                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                                // Execute also takes xmlInput by ref. The XML left in it
                                // afterwards is parsed below to find the IDs of the saved copy.
                                OpErrorXml = objOM.Execute(ref xmlInput);
                                // A save failure is wrapped as COPY_PROCESS_FAILED and returned at
                                // once. NewProcessID is still null on this path.
                                if (!String.IsNullOrEmpty(OpErrorXml))
                                {
                                    AlEngineError = new Welbeza.Services.Engines.ALEngineError();
                                    AlEngineError.AppendError("COPY_PROCESS_FAILED", this.GetType().ToString(), "CopyProcess()", null, OpErrorXml);
                                    OpErrorXml = AlEngineError.ErrorCollectionXML;
                                    return OpErrorXml;
                                }
                                xmlpr = new XmlDocument();
                                xmlpr.LoadXml(xmlInput);
                                // The saved process is looked for at
                                // INPUTXML/OPERATION/PARAM/WORKFLOWPROCESS. If that node is
                                // absent, the data field step is skipped and the try block's final
                                // return hands back the empty Execute result, leaving NewProcessID
                                // null.
                                xmlNoderel1 = xmlpr.SelectSingleNode(@"INPUTXML/OPERATION/PARAM/WORKFLOWPROCESS");
                                if (xmlNoderel1 != null)
                                {

                                    // If WORKFLOWPROCESSID or either WORKFLOWPROCESSINFO child
                                    // read here is missing, SelectSingleNode returns null and
                                    // InnerText throws. The catch block then returns a
                                    // GeneralError and resets NewProcessID.
                                    NewProcessID = xmlNoderel1.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                                    strWorkFlowProcessInfoID = xmlNoderel1.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;
                                    string ProcessDefID = xmlNoderel1.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                                    HT_ActDefID.GetEnumerator();
                                    // Relevant data fields are rewritten only when the saved
                                    // process carries a RELEVANTDATAFIELDS node.
                                    XmlNode objRDFNode = xmlNoderel1.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");

                                    if ((objRDFNode != null) && (objRDFNode.InnerXml != null))
                                    {

                                        // GetRDFXMLWithUpdatedPrimaryKeyValues receives the whole
                                        // saved WORKFLOWPROCESS node. An empty result skips the
                                        // update, and the method returns the empty Execute result.
                                        strRelevantDataFields = GetRDFXMLWithUpdatedPrimaryKeyValues(xmlNoderel1);

                                        if (!string.IsNullOrEmpty(strRelevantDataFields))
                                        {
                                            // The update sends the new info record's ID, marked
                                            // MODIFIED='TRUE', with only the rewritten
                                            // RELEVANTDATAFIELDS content and no other fields of
                                            // the record.
                                            prInfoUpd = @"<WORKFLOWPROCESSINFO MODIFIED='TRUE'>
						                                        <WORKFLOWPROCESSINFOID>" + strWorkFlowProcessInfoID + "</WORKFLOWPROCESSINFOID>" +
                                                                "<RELEVANTDATAFIELDS>" + strRelevantDataFields + "</RELEVANTDATAFIELDS>" +
                                                            "</WORKFLOWPROCESSINFO>";

                                            // Unlike the ENTITY call above, this envelope is built
                                            // as a FACET request with the second argument set to
                                            // true.
                                            OpErrorXml = GetOperationXML(ref prInfoUpd, true, "FACET", null);

                                            OpErrorXml = objOM.Execute(ref prInfoUpd);

                                            // A failure here is reported as
                                            // COPY_PROCESS_UPDATE_DATA_FIELDS_FAILED. By now
                                            // NewProcessID is already set and the copied process
                                            // has been saved, so the caller gets both an error and
                                            // a new ID.
                                            if (!(string.IsNullOrEmpty(OpErrorXml)))
                                            {
                                                AlEngineError = new Welbeza.Services.Engines.ALEngineError();
                                                AlEngineError.AppendError("COPY_PROCESS_UPDATE_DATA_FIELDS_FAILED", this.GetType().ToString(), "CopyProcess()", null, OpErrorXml);
                                                OpErrorXml = AlEngineError.ErrorCollectionXML;
                                                return OpErrorXml;
                                            }
                                        }
                                    }

                                    // Returns the last Execute result, which is null or empty when
                                    // the whole copy succeeded.
                                    return OpErrorXml;
                                }
                            }
                        }
                        else
                        {
                            // Reached when CopyProcessAndRelatedFacets_OneLevel reported an error
                            // or produced no XML. Its error text becomes the detail of a
                            // GeneralError.
                            clsALError = new ALError(ErrorCodes.GeneralError, "Error while creating process", ErrorObjectType.Entity, "Entity", ErrorType.DB, null, OpErrorXml);
                            OpErrorXml = clsALError.Serialize();
                        }
                    }
                    else
                    {

                        // The fetch error becomes the detail of a DataReaderFailed error. It may
                        // be empty when only the process XML was missing.
                        clsALError = new ALError(ErrorCodes.DataReaderFailed, "Error while getting process", ErrorObjectType.Entity, "Entity", ErrorType.DB, null, OpErrorXml);
                        OpErrorXml = clsALError.Serialize();
                        
                    }

                }
                else
                {
                    clsALError = new ALError(ErrorCodes.DataReaderFailed, "Association XML is null", ErrorObjectType.Entity, "Entity", ErrorType.DB, null, OpErrorXml);
                    OpErrorXml = clsALError.Serialize();
                }
                // Shared exit for the error branches that do not return early.
                return OpErrorXml;
            }
            catch (Exception ex)
            {
                // The detail records the three inputs so the logged entry shows what was being
                // copied. Only exceptions are logged here; error results from the branches above
                // are returned without logging.
                sbError = new System.Text.StringBuilder(10);
                sbError.Append("ProcessID = " + ProcessID + " AssociationXML = " + AssociationXML + " InputXML = " + InputXML);
                clsALError = new ALError(ErrorCodes.GeneralError, "Exception while copying prcoess.", ErrorObjectType.Entity, "Entity", ErrorType.DB, ex, sbError.ToString());
                OpErrorXml = clsALError.Serialize();

                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, OpErrorXml);

                NewProcessID = null;
                return OpErrorXml;
            }
        }

        /// <summary>
        /// This method checks for the existence of a package name.
        /// </summary>
        /// <param name="PackageName">Name of the Package.</param>
        /// <param name="PackageDefID">Package Definition ID.</param>
        /// <returns>Return true if the package name exists for a different Package Definition.</returns>
        public bool IsPackageExists(string PackageName, string PackageDefID)
        {
           
            Boolean Flag = false;
            string OpErrorXml = null;
            string PackageMasterXml = null;
            XPathDocument objXpathDoc = null;
            XPathNavigator objRootNav = null;
            XPathNavigator objPackageNav = null;
            XPathNodeIterator PackageNavIter = null;
            StringReader objSR = null;
            ALError objALError = null;
            System.Text.StringBuilder objBldr = null;

            try
            {
                // The whole package definition list is fetched. If that call reports an error, the
                // method returns false, the same answer as for an unused name.
                OpErrorXml = GetPackageDefinitionList(false, out PackageMasterXml);
                if (string.IsNullOrEmpty(OpErrorXml))
                {
                    objSR = new StringReader(PackageMasterXml); 
                    objXpathDoc = new XPathDocument(objSR); 
                    objRootNav = objXpathDoc.CreateNavigator();
                    // PackageName passes through ALXmlUtil.GetXpathValueString before being placed
                    // in the predicate, and the XPath equality matches the whole PACKAGENAME text.
                    PackageNavIter = objRootNav.Select("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION[PACKAGENAME =" + ALXmlUtil.GetXpathValueString(PackageName) + "]");
                    // No match gives false. One match gives true only when its PACKAGEDEFINITIONID
                    // differs from PackageDefID, so a definition can keep its own name. Two or
                    // more matches give true whatever their IDs are.
                    if (PackageNavIter.Count > 0)
                    {
                        if (PackageNavIter.Count == 1)
                        {
                            PackageNavIter.MoveNext();
                            objPackageNav = PackageNavIter.Current;
                            // This is an ordinary string comparison, so IDs must match character
                            // for character: "12" and "012" count as different definitions.
                            if (objPackageNav.SelectSingleNode("PACKAGEDEFINITIONID").Value != PackageDefID)
                            {                                  
                                Flag= true;
                            }
                        }
                        else
                        {
                            Flag= true;
                        }
                    }                    
                }
                return Flag;
            }
            catch (Exception objException)
            {
                objBldr = new System.Text.StringBuilder(10);
                objBldr.Append("Package Name = " + PackageName + " Package Definition ID = " + PackageDefID);
                objALError = new ALError(ErrorCodes.ExceptionOccurred, "Exception in IsPackageExists.", ErrorObjectType.InkDesign, "Entity", ErrorType.DB, objException, objBldr.ToString());
                OpErrorXml = objALError.Serialize();
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, OpErrorXml);
                // Any exception, such as malformed list XML or a match without a
                // PACKAGEDEFINITIONID, is logged and reported as false, the same as a free name.
                return false;
            }

        }

        /// <summary>
        /// This method returns Due Date.
        /// </summary>
        /// <param name="StartDate">Start Date.</param>
        /// <param name="DurationInMin">Duration In Minutes.</param>
        /// <param name="DueDate">out parameter Due Date.</param>
        public void GetDueDate(DateTime StartDate, string DurationInMin, out DateTime DueDate)
        {
            
            System.Text.StringBuilder sbXmlPath = null;
            XPathNavigator objDateCalNav = null;
            XPathNavigator objWorkingDaysNav = null;
            XPathNavigator objWorkingHoursNav = null;
            string WorkingDays = null;
            string WorkingHours = null;
            int WorkingMinutes = 0;
            double DiffDays = 0, ModDays = 0;
            DateTime FinalDueDate;
            XPathDocument objXmlDoc = null;
            XPathNavigator objRootNav = null;
            string wdkey = null;
            string whkey = null;
            ALError objALError = null;
            System.Text.StringBuilder objBldr = null;
            string OpErrorXml = null;

            try
            {

                // Keys are per tenant. GetStartDate reads the same weekdays key.
                wdkey = TenantName.ToUpper() + "_MWB_WEEKDAYS";
                whkey = TenantName.ToUpper() + "_MWB_WORKINGHOURS";
                // Cached values are used only when both keys are present. Otherwise both values
                // are read again from the tenant configuration file and stored.
                if (CacheManager.IsCached(wdkey.ToUpper()) && CacheManager.IsCached(whkey.ToUpper()))
                {
                    WorkingDays = CacheManager.GetCacheItem(wdkey).ToString();
                    WorkingHours = CacheManager.GetCacheItem(whkey).ToString();
                }
                else
                {

                    sbXmlPath = new System.Text.StringBuilder();
                    ALCommon.GetInstallationDir();
                    sbXmlPath.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));
                    // The tenant configuration XML is loaded from the path given by
                    // ALCommon.GetTenantXMLPath. The same path is passed to AddCacheItem below
                    // with each value.
                    objXmlDoc = new XPathDocument(sbXmlPath.ToString());

                    objRootNav = objXmlDoc.CreateNavigator();
                    objDateCalNav = objRootNav.SelectSingleNode("CONFIGURATION/DATECALCULATION");
                    // Defaults apply at two levels. A missing or empty DATECALCULATION section
                    // gives 5 working days and 8 working hours. Inside the section, each missing
                    // or empty element falls back to the same value on its own.
                    if (objDateCalNav != null && objDateCalNav.HasChildren)
                    {
                        objWorkingDaysNav = objDateCalNav.SelectSingleNode("WORKINGDAYS");
                        if (objWorkingDaysNav != null && !(string.IsNullOrEmpty(objWorkingDaysNav.Value)))
                        {
                            WorkingDays = objWorkingDaysNav.Value;
                        }
                        else
                        {
                            WorkingDays = "5";
                        }

                        objWorkingHoursNav = objDateCalNav.SelectSingleNode("WORKINGHOURS");
                        if (objWorkingHoursNav != null && !(string.IsNullOrEmpty(objWorkingHoursNav.Value)))
                        {
                            WorkingHours = objWorkingHoursNav.Value;
                        }
                        else
                        {
                            WorkingHours = "8";
                        }
                    }
                    else
                    {
                        WorkingDays = "5";
                        WorkingHours = "8";
                    }


                    // Defaults are cached in the same way as configured values.
                    CacheManager.AddCacheItem(wdkey, WorkingDays, sbXmlPath.ToString());
                    CacheManager.AddCacheItem(whkey, WorkingHours, sbXmlPath.ToString());
                }

                // WorkingMinutes holds working minutes per day. For example, 8
                // hours gives 480.
                WorkingMinutes = Convert.ToInt32(WorkingHours) * 60;

                // A non-numeric DurationInMin or WorkingHours makes Convert throw, which lands in
                // the catch block. A duration of zero or less leaves no days to add, so the due
                // date equals the start date.
                if (Convert.ToInt32(DurationInMin) > 0)
                {
                    // The duration becomes whole working days rounded up, minus one because the
                    // start day counts as the first day. For example, 1000 minutes at 480 per day
                    // gives 2.08, which rounds to 2, rises to 3 because 2.08 > 2, and then becomes
                    // 2 days to add. Exactly 960 minutes gives 2.0, stays 2, and then becomes 1.
                    DiffDays = (Convert.ToDouble(DurationInMin)) / (Convert.ToDouble(WorkingMinutes));
                    // Math.Round rounds halves to even, so 2.5 becomes 2, but the test below lifts
                    // it to 3. Together the two steps act as a ceiling.
                    ModDays = Math.Round(DiffDays);
                    if (DiffDays > ModDays)
                    {
                        DiffDays = ModDays + 1;
                    }
                    else
                    {
                        DiffDays = ModDays;
                    }

                    DiffDays = DiffDays - 1;
                }
                else
                {
                    DiffDays = 0;
                }

                FinalDueDate = StartDate;
                // Days are added one at a time, and only weekdays count toward the remaining
                // total. Starting on a Friday with 2 days to add, Saturday and Sunday are skipped
                // and the result is Tuesday. StartDate itself is not moved off a weekend, and its
                // time of day is kept.
                if (WorkingDays == "5")
                {
                    while (DiffDays > 0)
                    {
                        FinalDueDate = FinalDueDate.AddDays(1);
                        if (FinalDueDate.DayOfWeek != DayOfWeek.Sunday && FinalDueDate.DayOfWeek != DayOfWeek.Saturday)
                        {
                            DiffDays = DiffDays - 1;
                        }
                    }
                }
                else if (WorkingDays == "6")
                {
                    // In a 6-day week only Sunday is skipped. A Saturday start with 1 day to add
                    // passes over Sunday and gives Monday.
                    while (DiffDays > 0)
                    {
                        FinalDueDate = FinalDueDate.AddDays(1);
                        if (FinalDueDate.DayOfWeek != DayOfWeek.Sunday)
                        {
                            DiffDays = DiffDays - 1;
                        }
                    }
                }


                // For a WORKINGDAYS value other than "5" or "6", no days are added, so DueDate
                // equals StartDate whatever the duration.
                DueDate = FinalDueDate;
            }
            catch (Exception objException)
            {
                objBldr = new System.Text.StringBuilder(10);
                objBldr.Append("Start Date = " + StartDate.ToString() + " Duration In Minutes = " + DurationInMin);
                objALError = new ALError(ErrorCodes.ProcessingFailed, "Exception while getting due date.", ErrorObjectType.Activity, "Entity", ErrorType.DB, objException, objBldr.ToString());
                OpErrorXml = objALError.Serialize();
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, OpErrorXml);
                // On failure the caller gets DateTime's default value, 1 January 0001, and no
                // error string; the error is only logged.
                DueDate = default(DateTime);               
            }

        }

        /// <summary>
        /// This method updates the Multifile Approval files.
        /// </summary>
        /// <param name="str_ProcessID">Process ID.</param>
        public string UpdateFilesForMFApprovals(string str_ProcessID)
        {

            XPathDocument xPathDoc = null;
            XPathNodeIterator objApprovedPRList = null;
            XPathNodeIterator objFilesForApproval = null;
            XPathNodeIterator objRejectedFilesList = null;
            XPathNodeIterator objFileBinder = null;
            XPathNodeIterator objApprovedPFFilesIter = null;
            XPathNodeIterator objrejecetdPFFilesIter = null;
            XPathNavigator objApproveBinder = null;
            XPathNavigator objRejectedBinder = null;
            XPathNavigator objFileFBinder = null;
            XPathNavigator objTempPFileNav = null;
            XPathNavigator Nav = null;
            XPathNavigator objNav = null;
            string PrXml = null;
            string xmlInput = null;
            string DisplayName = null;
            string strNameTrimmed = null;
            string strPathTrimmed = null;
            string strDescriptionTrimmed = null;
            string strFileSize = null;
            System.Text.StringBuilder sbXml = null;
            string OpErrorXml = null;
            System.Collections.Specialized.StringDictionary objConfigNVAnnotation = null;
            Welbeza.Services.Engines.ALEngineError clsALError = null;


            try
            {

                // Get multifile approval files of the process
                OpErrorXml = GetMFApprovalFiles(str_ProcessID, out PrXml);
                // When the read reports no error but returns no XML, nothing is updated and the
                // method returns that empty result.
                if (string.IsNullOrEmpty(OpErrorXml) && !string.IsNullOrEmpty(PrXml))
                {
                    // sbXml stays null unless process XML was read, and stays empty unless review
                    // details exist. Either case skips the UpdateProcess call at the end.
                    sbXml = new System.Text.StringBuilder(100);

                    xPathDoc = new XPathDocument(new System.IO.StringReader(PrXml));
                    objNav = xPathDoc.CreateNavigator();
                    // All lookups below are relative to the first WORKFLOWPROCESS under
                    // WORKFLOWPROCESSCOLLECTION.
                    Nav = objNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");// Get process node

                    objFilesForApproval = Nav.Select(@"WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS");// get user selected multifile process 
                    // Review details drive everything: with none, no binder changes are built.
                    if (objFilesForApproval.Count > 0)
                    {
                        // The update is one WORKFLOWPROCESS element with MODIFIED='TRUE'. It holds
                        // up to three FILESYSTEM sections of one binder each, in this order:
                        // approved, rejected, files for approval.
                        sbXml.Append(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
	                                                <WORKFLOWPROCESSID>" + str_ProcessID + "</WORKFLOWPROCESSID>");

                        // The approved binder is rebuilt only when at least one review has
                        // REVIEWSTATUS 'Approved'; otherwise it is not touched.
                        objApprovedPRList = Nav.Select(@"WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS[REVIEWSTATUS='Approved']");// get approved multifile process 
                        if (objApprovedPRList.Count > 0)
                        {
                            objApproveBinder = Nav.SelectSingleNode(@"FILESYSTEM/BINDER[FIELDNAME='APPROVEDFILES']");// get approved files binders if exists
                            // An existing binder with children is reused by its BINDERID. Each of
                            // its current FILE entries is sent back with Operation='DELETE' and
                            // its inner XML, and the new files follow as CREATE entries. A missing
                            // or childless binder is created instead.
                            if (objApproveBinder != null && objApproveBinder.HasChildren)// update binder only
                            {
                                sbXml.Append(@"<FILESYSTEM>
                                                        <BINDER Operation='Update'>
                                                            <BINDERID>" + objApproveBinder.SelectSingleNode("BINDERID").Value + @"</BINDERID>
                                                            <NAME>APPROVEDFILES</NAME>
                                                            <FIELDNAME>APPROVEDFILES</FIELDNAME>");

                                objApprovedPFFilesIter = objApproveBinder.Select("FILE");
                                while (objApprovedPFFilesIter.MoveNext())
                                {
                                    sbXml.Append(@"<FILE Operation='DELETE'>" + objApprovedPFFilesIter.Current.InnerXml + "</FILE>");
                                }

                            }
                            else
                            {
                                sbXml.Append(@"<FILESYSTEM>
                                                        <BINDER Operation='Create'>
                                                            <NAME>APPROVEDFILES</NAME>
                                                            <FIELDNAME>APPROVEDFILES</FIELDNAME>");

                            }

                            // create approved files if exists for approved multifile process
                            foreach (XPathNavigator nav in objApprovedPRList)
                            {
                                // Each approved review adds its CONSOLIDATEDFILE if it has one.
                                // Reviews without one add nothing, which can leave a binder
                                // section with no FILE entries.
                                objTempPFileNav = nav.SelectSingleNode(@"FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']");
                                if (objTempPFileNav != null)
                                {

                                    // NAME, DISPLAYNAME, DESCRIPTION and PATH pass through
                                    // ALSpecialCharHandling.TrimAndReplaceSpecialChars before
                                    // being spliced into the XML text, while FILESIZE is copied as
                                    // read. If any of these children is missing, SelectSingleNode
                                    // returns null and reading Value throws, which ends in the
                                    // catch block.
                                    strNameTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("NAME").Value);
                                    DisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("DISPLAYNAME").Value);
                                    strDescriptionTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("DESCRIPTION").Value);
                                    strPathTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("PATH").Value);
                                    strFileSize = objTempPFileNav.SelectSingleNode("FILESIZE").Value;
                                    sbXml.Append(@"<FILE Operation='CREATE'>
									                <DISPLAYNAME>" + DisplayName + @"</DISPLAYNAME>
									                <NAME>" + strNameTrimmed + @"</NAME>
									                <PATH>" + strPathTrimmed + @"</PATH>
									                <DESCRIPTION>" + strDescriptionTrimmed + @"</DESCRIPTION>
                                                            <FILESIZE>" + strFileSize + @"</FILESIZE>
									                <FIELDNAME>APPROVEDFILES</FIELDNAME>
									                </FILE>");

                                    // Cleared so that no value from this file carries into the
                                    // next pass of the loop.
                                    strNameTrimmed = null;
                                    DisplayName = null;
                                    strDescriptionTrimmed = null;
                                    strPathTrimmed = null;
                                    strFileSize = null;
                                }
                            }
                            // Closes the binder and FILESYSTEM elements opened in either branch
                            // above.
                            sbXml.Append(@"</BINDER>
                                                </FILESYSTEM>");
                        }

                        // Rejected reviews are handled the same way as approved ones, but write
                        // into the REJECTEDFILES binder.
                        objRejectedFilesList = Nav.Select(@"WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS[REVIEWSTATUS='Rejected']");
                        if (objRejectedFilesList.Count > 0)
                        {
                            objRejectedBinder = Nav.SelectSingleNode(@"FILESYSTEM/BINDER[FIELDNAME='REJECTEDFILES']");
                            if (objRejectedBinder != null && objRejectedBinder.HasChildren)
                            {

                                sbXml.Append(@"<FILESYSTEM>
                                                        <BINDER Operation='Update'>
                                                            <BINDERID>" + objRejectedBinder.SelectSingleNode("BINDERID").Value + @"</BINDERID>
                                                            <NAME>REJECTEDFILES</NAME>
                                                            <FIELDNAME>REJECTEDFILES</FIELDNAME>");
                                objrejecetdPFFilesIter = objRejectedBinder.Select("FILE");
                                while (objrejecetdPFFilesIter.MoveNext())
                                {
                                    sbXml.Append(@"<FILE Operation='DELETE'>" + objrejecetdPFFilesIter.Current.InnerXml + "</FILE>");
                                }
                            }
                            else
                            {
                                sbXml.Append(@"<FILESYSTEM>
                                                        <BINDER Operation='Create'>
                                                            <NAME>REJECTEDFILES</NAME>
                                                            <FIELDNAME>REJECTEDFILES</FIELDNAME>");
                            }

                            // create rejected files if exists for rejected multifile process
                            foreach (XPathNavigator nav in objRejectedFilesList)
                            {
                                // Rejected reviews also add their CONSOLIDATEDFILE, not the file
                                // that was up for approval.
                                objTempPFileNav = nav.SelectSingleNode(@"FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']");
                                if (objTempPFileNav != null)
                                {

                                    strNameTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("NAME").Value);
                                    DisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("DISPLAYNAME").Value);
                                    strDescriptionTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("DESCRIPTION").Value);
                                    strPathTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("PATH").Value);
                                    strFileSize = objTempPFileNav.SelectSingleNode("FILESIZE").Value;
                                    sbXml.Append(@"<FILE Operation='CREATE'>
									                <DISPLAYNAME>" + DisplayName + @"</DISPLAYNAME>
									                <NAME>" + strNameTrimmed + @"</NAME>
									                <PATH>" + strPathTrimmed + @"</PATH>
									                <DESCRIPTION>" + strDescriptionTrimmed + @"</DESCRIPTION>
                                                            <FILESIZE>" + strFileSize + @"</FILESIZE>
									                <FIELDNAME>REJECTEDFILES</FIELDNAME>
									                </FILE>");

                                    strNameTrimmed = null;
                                    DisplayName = null;
                                    strDescriptionTrimmed = null;
                                    strPathTrimmed = null;
                                    strFileSize = null;
                                }
                            }
                            sbXml.Append(@"</BINDER>
                                                </FILESYSTEM>");
                        }

                        // Unlike the other two binders, FILESFORAPPROVAL is rebuilt whenever any
                        // review detail exists, whatever its status.
                        objFileFBinder = Nav.SelectSingleNode(@"FILESYSTEM/BINDER[FIELDNAME='FILESFORAPPROVAL']");
                        if (objFileFBinder != null && objFileFBinder.HasChildren)
                        {

                            sbXml.Append(@"<FILESYSTEM>
                                                    <BINDER Operation='Update'>
                                                        <BINDERID>" + objFileFBinder.SelectSingleNode("BINDERID").Value + @"</BINDERID>
                                                        <NAME>FILESFORAPPROVAL</NAME>
                                                        <FIELDNAME>FILESFORAPPROVAL</FIELDNAME>");

                            objFileBinder = objFileFBinder.Select("FILE");

                            while (objFileBinder.MoveNext())
                            {
                                sbXml.Append(@"<FILE Operation='DELETE'>" + objFileBinder.Current.InnerXml + "</FILE>");
                            }
                        }
                        else
                        {
                            sbXml.Append(@"<FILESYSTEM>
                                                    <BINDER Operation='Create'>
                                                        <NAME>FILESFORAPPROVAL</NAME>
                                                        <FIELDNAME>FILESFORAPPROVAL</FIELDNAME>");
                        }


                        // Put all the filesforapproval
                        foreach (XPathNavigator nav in objFilesForApproval)
                        {
                            // Every review detail adds its FILEFORAPPROVAL file here. A review can
                            // therefore place one file in this binder and its consolidated file in
                            // the approved or rejected binder.
                            objTempPFileNav = nav.SelectSingleNode(@"FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']");
                            if (objTempPFileNav != null)
                            {

                                strNameTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("NAME").Value);
                                DisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("DISPLAYNAME").Value);
                                strDescriptionTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("DESCRIPTION").Value);
                                strPathTrimmed = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objTempPFileNav.SelectSingleNode("PATH").Value);
                                strFileSize = objTempPFileNav.SelectSingleNode("FILESIZE").Value;
                                sbXml.Append(@"<FILE Operation='CREATE'>
										<DISPLAYNAME>" + DisplayName + @"</DISPLAYNAME>
										<NAME>" + strNameTrimmed + @"</NAME>
										<PATH>" + strPathTrimmed + @"</PATH>
										<DESCRIPTION>" + strDescriptionTrimmed + @"</DESCRIPTION>
                                                        <FILESIZE>" + strFileSize + @"</FILESIZE>
										<FIELDNAME>FILESFORAPPROVAL</FIELDNAME>
									    </FILE>");
                                strNameTrimmed = null;
                                DisplayName = null;
                                strDescriptionTrimmed = null;
                                strPathTrimmed = null;
                                strFileSize = null;
                            }
                        }

                        sbXml.Append(@"</BINDER>
                                            </FILESYSTEM>");

                        // Closing tag of the single WORKFLOWPROCESS element opened above.
                        sbXml.Append("</WORKFLOWPROCESS>");
                    }

                }
                else if (!string.IsNullOrEmpty(OpErrorXml))
                {
                    // A read error is wrapped as WORKFLOWPROCESS_READ_FAILED with the process ID
                    // attached. sbXml is still null at this point, so no update follows.
                    objConfigNVAnnotation = new System.Collections.Specialized.StringDictionary();
                    objConfigNVAnnotation.Add("WORKFLOWPROCESSID", str_ProcessID);
                    objConfigNVAnnotation.Add("MOREINFO", "Error while getting multifile approval files.");

                    clsALError = new Welbeza.Services.Engines.ALEngineError();

                    clsALError.AppendError("WORKFLOWPROCESS_READ_FAILED", this.GetType().ToString(), "UpdateFilesForMFApprovals()", null, objConfigNVAnnotation, null, OpErrorXml);
                    OpErrorXml = clsALError.ErrorCollectionXML;
                }

                // The update runs only when XML was built.
                if (sbXml != null && sbXml.Length > 0)
                {
                    xmlInput = sbXml.ToString();
                    // UpdateProcess takes the text by ref. On failure, the annotation records
                    // xmlInput as it stands after the call.
                    OpErrorXml = UpdateProcess(false, true, ref xmlInput);

                    if (!string.IsNullOrEmpty(OpErrorXml))
                    {
                        objConfigNVAnnotation = new System.Collections.Specialized.StringDictionary();

                        objConfigNVAnnotation.Add("WORKFLOWPROCESSID", str_ProcessID);
                        objConfigNVAnnotation.Add("INPUTXML", xmlInput);
                        objConfigNVAnnotation.Add("MOREINFO", "Error while updating multifile approval files.");

                        clsALError = new Welbeza.Services.Engines.ALEngineError();

                        clsALError.AppendError("WORKFLOWPROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateFilesForMFApprovals()", null, objConfigNVAnnotation, null, OpErrorXml);
                        OpErrorXml = clsALError.ErrorCollectionXML;
                    }
                }

                // Returns null or empty on success, the wrapped read or update error on failure,
                // or an empty result when there was nothing to update.
                return OpErrorXml;
            }
            catch (Exception exp)
            {
                // Exceptions are annotated with the process ID only, passed as the exception
                // argument and logged before being returned.
                objConfigNVAnnotation = new System.Collections.Specialized.StringDictionary();
                objConfigNVAnnotation.Add("WORKFLOWPROCESSID", str_ProcessID);
                objConfigNVAnnotation.Add("MOREINFO", "Exception while updating multifile approval files.");

                clsALError = new Welbeza.Services.Engines.ALEngineError();

                clsALError.AppendError("WORKFLOWPROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateFilesForMFApprovals()", null, objConfigNVAnnotation, exp, null);
                OpErrorXml = clsALError.ErrorCollectionXML;
                
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, OpErrorXml);
                return OpErrorXml;
            }
            
        }

        /// <summary>
        /// This methods updates referance activities percent done for SubFlow
        /// </summary>
        /// <param name="ActivityNode">Activity XML NodeRef</param>
        /// <param name="ProcessCompDuration">Process Completed Duration</param>
        /// <param name="ProcessDuration">Process Duration (Estimated Duration)</param>
        /// <param name="PercentDone">Process Percent Done</param>
        /// <param name="ProcessDueDate">Process Due Date</param>
        /// <returns>A string of XML containing error code, error description and error details.</returns>
        private string UpdateSubFlowActivity(XmlNode ActivityNode, ulong ProcessCompDuration, ulong ProcessDuration, double PercentDone, System.DateTime ProcessDueDate)
        {
            string OpErrorXml = null;
            ALError clsALError = null;
            XmlDocument XmlDoc = null;
            XmlNode XmlNodeActInfo = null;
            XmlNode XmlNodeActInfoID = null;
            XmlNode XmlNodeAct = null;
            XmlNode XmlNodeCompDuration = null;
            XmlAttribute XmlAttrib = null;
            string xmlInput = null;
            string ActID = null;
            string ActInfoID = null;

            // The request XML is built node by node: an ACTIVITY element holding ACTIVITYID and a
            // TYPE='RELATION' ACTIVITY_INFORMATION wrapper around one ACTIVITYINFORMATION marked
            // MODIFIED='TRUE'.
            XmlDoc = new XmlDocument();
            System.DateTime MaxDueDate = new System.DateTime(1, 1, 1);
            // Both IDs come from the given node. A missing ACTIVITYID or ACTIVITYINFORMATIONID
            // makes SelectSingleNode return null so that InnerText throws, and with no catch here
            // the exception reaches the caller.
            ActID = ActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
            ActInfoID = ActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText;

            XmlNodeAct = XmlDoc.CreateElement("ACTIVITY");
            XmlDoc.AppendChild(XmlNodeAct);

            XmlNodeActInfoID = XmlDoc.CreateElement("ACTIVITYID");
            XmlNodeActInfoID.InnerText = ActID;
            XmlNodeAct.AppendChild(XmlNodeActInfoID);

            XmlNode XmlNodeActInfoRel = XmlDoc.CreateElement("ACTIVITY_INFORMATION");
            XmlAttrib = XmlDoc.CreateAttribute("TYPE");
            XmlAttrib.InnerText = "RELATION";
            XmlNodeActInfoRel.Attributes.Append(XmlAttrib);
            XmlNodeAct.AppendChild(XmlNodeActInfoRel);

            XmlNodeActInfo = XmlDoc.CreateElement("ACTIVITYINFORMATION");
            XmlAttrib = XmlDoc.CreateAttribute("MODIFIED");
            XmlAttrib.InnerText = "TRUE";
            XmlNodeActInfo.Attributes.Append(XmlAttrib);
            XmlNodeActInfoRel.AppendChild(XmlNodeActInfo);

            XmlNode XmlNodeActInfoIDCopy = XmlDoc.CreateElement("ACTIVITYINFORMATIONID");
            XmlNodeActInfoIDCopy.InnerText = ActInfoID;
            XmlNodeActInfo.AppendChild(XmlNodeActInfoIDCopy);


            // ProcessCompDuration is written as the activity's COMPLETEDDURATION in plain decimal
            // text; for example, 4500 becomes "4500".
            XmlNodeCompDuration = XmlDoc.CreateElement("COMPLETEDDURATION");
            XmlNodeCompDuration.InnerText = ProcessCompDuration.ToString();
            XmlNodeActInfo.AppendChild(XmlNodeCompDuration);

            // The document's OuterXml is the ACTIVITY element alone, since no XML declaration was
            // added.
            xmlInput = XmlDoc.OuterXml;

            OpErrorXml = UpdateActivity(ref xmlInput, true, false, false, true);
            // Any non-null result, including an empty string, counts as a failure here and is
            // wrapped as a ProcessingFailed error with the original text as detail. Only null
            // means success.
            if (OpErrorXml != null)
            {
                clsALError = new ALError(ErrorCodes.ProcessingFailed, "Error while upating referrance Activity Percent Done.", ErrorObjectType.Activity, "Entity", ErrorType.DB, null, OpErrorXml);
                OpErrorXml = clsALError.Serialize();
                return OpErrorXml;
            }

            return OpErrorXml;

        }

        /// <summary>
        /// This method returns the valid starting date based on the tenant configuration.
        /// For example if the tenant is working in a 5 days space the the start date 
        /// will be set in the next available working day.
        /// </summary>
        /// <param name="GivenStartDate">Start Date.</param>
        /// <param name="ActualStartdate">out pareameter Actual Start date.</param>
        private void GetStartDate(DateTime GivenStartDate, out DateTime ActualStartdate)
        {            

            string wdkey = null;
            System.Text.StringBuilder sbXmlPath = null;
            XPathDocument objConfigXmlDoc = null;
            XPathNavigator objConfigRootNav = null;
            XPathNavigator objConfigDateCalNav = null;
            XPathNavigator objConfigDateCalChild = null;
            string WorkingDays = null;
            // Starts from the given date, which is the result whenever no adjustment applies.
            ActualStartdate = GivenStartDate;
            wdkey = TenantName.ToUpper() + "_MWB_WEEKDAYS";
            // Uses the weekdays cache entry shared with GetDueDate. On a miss, the tenant
            // configuration file is read.
            if (!CacheManager.IsCached(wdkey.ToUpper()))
            {
                sbXmlPath = new System.Text.StringBuilder();
                ActualStartdate = GivenStartDate;
                ALCommon.GetInstallationDir();
                sbXmlPath.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));
                // There is no try block here, so a missing or unreadable configuration file throws
                // to the caller.
                objConfigXmlDoc = new XPathDocument(sbXmlPath.ToString());

                objConfigRootNav = objConfigXmlDoc.CreateNavigator();
                objConfigDateCalNav = objConfigRootNav.SelectSingleNode("CONFIGURATION/DATECALCULATION");
                if (objConfigDateCalNav != null && objConfigDateCalNav.HasChildren)
                {

                    objConfigDateCalChild = objConfigDateCalNav.SelectSingleNode("WORKINGDAYS");
                    // Only a configured, non-empty WORKINGDAYS value is cached. Without one,
                    // nothing is cached, WorkingDays stays null and the date is returned
                    // unchanged; no 5-day default is applied as in GetDueDate.
                    if (objConfigDateCalChild != null && !(string.IsNullOrEmpty(objConfigDateCalChild.Value)))
                    {
                        WorkingDays = objConfigDateCalChild.Value;
                        CacheManager.AddCacheItem(wdkey, WorkingDays, sbXmlPath.ToString());
                    }
                }
            }
            else
            {
                WorkingDays = CacheManager.GetCacheItem(wdkey).ToString();
            }
            if (!string.IsNullOrEmpty(WorkingDays))
            {
                // In a 5-day week, Saturday moves forward 2 days and Sunday 1, both landing on
                // Monday. For example, a Saturday 09:00 start becomes Monday 09:00.
                if (WorkingDays == "5")
                {
                    if (GivenStartDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        ActualStartdate = GivenStartDate.AddDays(2);
                        return;
                    }
                    else if (GivenStartDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        ActualStartdate = GivenStartDate.AddDays(1);
                        return;
                    }
                }
                else if (WorkingDays == "6")
                {
                    // In a 6-day week only Sunday moves, to Monday. Any other WORKINGDAYS value
                    // leaves the date as given.
                    if (GivenStartDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        ActualStartdate = GivenStartDate.AddDays(1);
                    }
                }
            }

        }
    }
}
