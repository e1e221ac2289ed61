/*
 * Exercises the process manager service end to end against shared fixtures from
 * ProcessManagerWorld: package definitions are created first, processes are instantiated from them
 * with XML input, states are changed through m_World.Service(), and results are read back through
 * the service or straight from storage with EngineData.Find. Every service call answers an error
 * string or passes Ok, so a failure ends a test at the call that caused it. Some tests read the
 * MSMQ queues that state changes write to, or run the queue host on its own thread and poll with
 * Until. The review tests build PDFs with iTextSharp, submit annotated copies per reviewer, then
 * compare the consolidated file's annotation texts through Comments.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Welbeza.Services.WindowsService.QueueHost;
using Welbeza.Tests.Engines;
using Welbeza.Tests.ALServices;
using Xunit;
using static Welbeza.Tests.ProcessManager.ProcessManagerWorld;

namespace Welbeza.Tests.ProcessManager
{
    /// <summary>
    /// The process manager (020) over SOAP through ALProcessManagerWS.
    /// </summary>
    [Collection("ALServices")]
    public class ProcessManagerTests
    {
        /// <summary>
        /// Every test reaches the service, the user, the session, the WSDL and the base package
        /// through this world object, taken once per test instance from ProcessManagerWorld.Get.
        /// </summary>
        private readonly ProcessManagerWorld m_World = ProcessManagerWorld.Get;

        /// <summary>
        /// The message the state engine queued for the instance's move to NewStatus (MediaRequestRouter.xml:
        /// processmanager for StatusModified, processmanagerinfrastructure for the status-changed events), as
        /// REQUEST/INPUTXML; other messages on the queue are read past.
        /// </summary>
        private static XmlNode StatusMessage(string Queue, ulong InstanceID, string NewStatus)
        {
            // The queue is a private queue on the local machine, opened only for reading.
            MSMQWrapper objQueue = new MSMQWrapper(@".\private$\" + Queue, QueueAccessMode.ReadMessage);
            XmlDocument objMessageDoc = new XmlDocument();
            string strBody = null;
            // Reads one message per pass, waiting up to ten seconds for each, and keeps reading
            // until one matches both the instance and the status.
            do
            {
                objQueue.ReceiveMessage(new TimeSpan(0, 0, 10), out strBody);
                objMessageDoc.LoadXml(strBody);
            }
            // Only the message's status is upper-cased, so NewStatus must already be upper case:
            // the service is told "Active", the message carries some casing of it, and the caller
            // looks for "ACTIVE".
            while (objMessageDoc.SelectSingleNode("REQUEST/INPUTXML/INSTANCEID").InnerText != InstanceID.ToString() ||
                objMessageDoc.SelectSingleNode("REQUEST/INPUTXML/NEWSTATUS").InnerText.ToUpper() != NewStatus);
            // Answers the INPUTXML element, whose PREVSTATUS and NEWSTATUS the callers pass back
            // to the service's status-changed handlers.
            return objMessageDoc.SelectSingleNode("REQUEST/INPUTXML");
        }

        /// <summary>
        /// Waits up to a minute for Condition, which the queue host brings about on its own thread.
        /// </summary>
        private static void Until(Func<bool> Condition)
        {
            // At most 120 checks with 500 ms sleeps between them, so 120 × 0.5 s = 60 s; the loop
            // stops early once Condition holds.
            for (int i = 0; i < 120 && !Condition(); i++)
            {
                Thread.Sleep(500);
            }
            // Condition is evaluated once more after the loop, so a state reached during the last
            // sleep still passes, and a failure is reported only after the full minute.
            Assert.True(Condition());
        }

        /// <summary>
        /// A one-page proof in Folder, with the reviewer's comment when one is given.
        /// </summary>
        private static string Proof(string Folder, string Name, string Comment)
        {
            // The proof goes to Folder under Name; FileMode.Create below overwrites a file already
            // there.
            string strPath = Path.Combine(Folder, Name);
            using (MemoryStream objProof = new MemoryStream())
            {
                // The page is first written to memory, because an annotation can only be stamped
                // onto an existing PDF, which PdfReader below reads back from these bytes.
                Document objDocument = new Document();
                PdfWriter.GetInstance(objDocument, objProof);
                objDocument.Open();
                objDocument.Add(new Paragraph("Spring campaign"));
                // Closing the document finishes the PDF in objProof; ToArray below needs the
                // complete bytes.
                objDocument.Close();
                using (FileStream objFile = new FileStream(strPath, FileMode.Create))
                {
                    // The stamper copies the in-memory PDF into the file on disk; with no Comment
                    // the file is a plain copy.
                    PdfStamper objStamper = new PdfStamper(new PdfReader(objProof.ToArray()), objFile);
                    if (Comment != null)
                    {
                        // A text annotation on page 1, titled with the file name, whose contents
                        // are Comment; Comments later reads exactly these contents, so a
                        // reviewer's comment string is what the assertions compare.
                        objStamper.AddAnnotation(PdfAnnotation.CreateText(objStamper.Writer, new Rectangle(50, 700, 80, 730), Name, Comment, false, "Comment"), 1);
                    }
                    // Closing the stamper writes the stamped PDF out to objFile before the using
                    // block closes the stream.
                    objStamper.Close();
                }
            }
            return strPath;
        }

        /// <summary>
        /// Builds a one-file FILESYSTEM fragment: NAME and DISPLAYNAME are the file name,
        /// FILEFORMAT is the extension with its dot, so "C:\x\proof.pdf" gives NAME proof.pdf and
        /// FILEFORMAT .pdf. Values are joined as they stand, so paths must hold no XML-special
        /// characters.
        /// </summary>
        private static string FileXML(string FieldName, string FilePath)
        {
            return "<FILESYSTEM><FILE><FIELDNAME>" + FieldName + "</FIELDNAME><PATH>" + FilePath + "</PATH><NAME>" + Path.GetFileName(FilePath) + "</NAME><DISPLAYNAME>" +
                Path.GetFileName(FilePath) + "</DISPLAYNAME><FILEFORMAT>" + Path.GetExtension(FilePath) + "</FILEFORMAT></FILE></FILESYSTEM>";
        }

        /// <summary>
        /// A new process of the review package PackageID, reviewed simultaneously, whose process file is ProcessFile.
        /// </summary>
        private XmlDocument ReviewProcess(string PackageID, string ProcessFile)
        {
            // The process takes the package's MAIN definition, routes its review simultaneously
            // and carries the one file as PROCESSFILE, which ConsolidateDocument later merges with
            // the reviewers' copies.
            return m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION>" +
                "<ROUTEMETHOD>Simultaneous</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>" + FileXML("PROCESSFILE", ProcessFile) + "</WORKFLOWPROCESS>", PackageID);
        }

        /// <summary>
        /// The contents of the annotations on the first page of the stored PDF File (the file FILEID in the folder PATH), in order.
        /// </summary>
        private static string[] Comments(XmlNode File)
        {
            // The storage keeps a file under its FILEID inside the folder PATH, so the path is
            // rebuilt from those two fields; page 1's Annots array holds indirect references.
            PdfArray objAnnotations = new PdfReader(File.SelectSingleNode("PATH").InnerText + "/" + File.SelectSingleNode("FILEID").InnerText).GetPageN(1).GetAsArray(PdfName.Annots);
            // Each reference is resolved to its dictionary and its Contents read as text; sorting
            // makes the result independent of the order in which annotations were written, so
            // "Comment of Second" always follows "Comment of First".
            return objAnnotations.ArrayList.Select(objAnnotation => ((PdfDictionary)PdfReader.GetPdfObject(objAnnotation)).GetAsString(PdfName.Contents).ToUnicodeString())
                .OrderBy(strComment => strComment).ToArray();
        }

        /// <summary>
        /// A new process of the review package PackageID, a multi-file approval (APPROVALSJOB, Multi-FileRoute) routed
        /// RouteMethod and annotated by AnnotationMethod, of the review files Files (their PROCESSREVIEWDETAILS).
        /// </summary>
        private XmlDocument MultiFileProcess(string PackageID, string RouteMethod, string AnnotationMethod, string Files)
        {
            // Files is inserted as given, so the caller supplies whole PROCESSREVIEWDETAILS
            // elements; the category APPROVALSJOB and subcategory Multi-FileRoute mark the process
            // as a multi-file approval.
            return m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION>" +
                "<WORKFLOWCATEGORY>APPROVALSJOB</WORKFLOWCATEGORY><WORKFLOWSUBCATEGORY>Multi-FileRoute</WORKFLOWSUBCATEGORY><ROUTEMETHOD>" + RouteMethod + "</ROUTEMETHOD><ANNOTATIONMETHOD>" +
                AnnotationMethod + "</ANNOTATIONMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><WORKFLOWPROCESS_PROCESSREVIEWDETAILS TYPE='RELATION'>" + Files +
                "</WORKFLOWPROCESS_PROCESSREVIEWDETAILS></WORKFLOWPROCESS>", PackageID);
        }

        /// <summary>
        /// A completed multi-file approval routed RouteMethod of approve.pdf and reject.pdf: First and then Second respond
        /// to each with an annotated copy, and Second's response approves the one and rejects the other. Answers the stored
        /// process with its review details, once its approved, rejected and for-approval binders hold their files.
        /// </summary>
        private XmlDocument MultiFileApproval(string RouteMethod)
        {
            // Each call gets its own folder, named with a fresh ID, so proofs of different tests
            // never overwrite each other.
            string strFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "review" + NewID())).FullName;
            string strPackageID = NewID();
            // The two-step package gives the activities First and Second that the responses below
            // are addressed to.
            string strPackageXML = TwoStepPackage(strPackageID);
            string strActivityXML = null;
            // The two arrays run in parallel: strFiles[i] is answered with strStatus[i], so
            // approve is Approved and reject is Rejected.
            string[] strFiles = { "approve", "reject" }, strStatus = { "Approved", "Rejected" };
            XmlDocument objProcessDoc = null;
            ulong ulProcessID = 0;

            // The package must be stored before a process is created from its ID.
            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            // Each file for approval is a clean proof with no annotations, so every comment found
            // later comes from a reviewer's response.
            objProcessDoc = MultiFileProcess(strPackageID, RouteMethod, "Acrobat", string.Concat(strFiles.Select(strFile =>
                "<PROCESSREVIEWDETAILS>" + FileXML("FILEFORAPPROVAL", Proof(strFolder, strFile + ".pdf", null)) + "</PROCESSREVIEWDETAILS>")));
            ulProcessID = ProcessID(objProcessDoc);
            // Responses are given only after the process is activated.
            Ok(m_World.Service().ChangeProcessState(ulProcessID, "Active", false, false));
            foreach (string strReviewer in new string[] { "First", "Second" })
            {
                // One activity update per reviewer, holding one RESPONSE per file.
                strActivityXML = "<ACTIVITY><ACTIVITYID>" + ActivityID(objProcessDoc, strReviewer) + "</ACTIVITYID><ACTIVITY_RESPONSE TYPE='RELATION'>";
                for (int i = 0; i < strFiles.Length; i++)
                {
                    // A response carries the reviewer's annotated copy, such as FirstApprove with
                    // comment "First on approve", and points at the review file by the
                    // REVIEWFILEID the created process gave the file of that name. Only Second
                    // sets a REVIEWSTATUS, so Second's response decides each file.
                    strActivityXML += "<RESPONSE><RESPONSE_ACTIVITYREVIEWDETAILS TYPE='RELATION'><ACTIVITYREVIEWDETAILS>" +
                        FileXML("FILEWITHCOMMENTS", Proof(strFolder, strReviewer + strFiles[i] + ".pdf", strReviewer + " on " + strFiles[i])) +
                        "</ACTIVITYREVIEWDETAILS></RESPONSE_ACTIVITYREVIEWDETAILS><RESPONSE_PROCESSREVIEWDETAILS TYPE='RELATION'><PROCESSREVIEWDETAILS><REVIEWFILEID>" +
                        objProcessDoc.SelectSingleNode("//PROCESSREVIEWDETAILS[FILESYSTEM/FILE/NAME='" + strFiles[i] + ".pdf']/REVIEWFILEID").InnerText + "</REVIEWFILEID>" +
                        (strReviewer == "Second" ? "<REVIEWSTATUS>" + strStatus[i] + "</REVIEWSTATUS>" : "") + "</PROCESSREVIEWDETAILS></RESPONSE_PROCESSREVIEWDETAILS></RESPONSE>";
                }
                strActivityXML += "</ACTIVITY_RESPONSE></ACTIVITY>";
                // Submits the reviewer's responses for all files in one call.
                Ok(m_World.Service().UpdateActivity(ref strActivityXML, false, false, false, false));
            }

            // The assertions below expect the binders and consolidated files to exist once the
            // process is completed.
            Ok(m_World.Service().ChangeProcessState(ulProcessID, "Completed", false, false));
            // Reading the process with its review-details relation brings back the review files,
            // their consolidated copies and the binders.
            objProcessDoc = EngineData.Find("WORKFLOWPROCESS", "WORKFLOWPROCESSID", ulProcessID.ToString(), "WORKFLOWPROCESS_PROCESSREVIEWDETAILS");
            // approve.pdf alone must be in the approved binder and reject.pdf alone in the
            // rejected one, matching Second's statuses.
            Assert.Equal(new[] { "approve.pdf" }, objProcessDoc.SelectNodes("//BINDER[FIELDNAME='APPROVEDFILES']/FILE/NAME").Cast<XmlNode>().Select(objName => objName.InnerText));
            Assert.Equal(new[] { "reject.pdf" }, objProcessDoc.SelectNodes("//BINDER[FIELDNAME='REJECTEDFILES']/FILE/NAME").Cast<XmlNode>().Select(objName => objName.InnerText));
            // The binder of files for approval keeps both files whatever their status.
            Assert.Equal(2, objProcessDoc.SelectNodes("//BINDER[FIELDNAME='FILESFORAPPROVAL']/FILE").Count);
            return objProcessDoc;
        }

        /// <summary>
        /// The CONSOLIDATEDFILE of the review file Name of a completed multi-file approval.
        /// </summary>
        private static XmlNode ConsolidatedFile(XmlDocument ProcessDoc, string Name)
        {
            // Picks the review details whose file is named Name, then that entry's file in the
            // CONSOLIDATEDFILE field; the same entry also holds the FILEFORAPPROVAL file.
            return ProcessDoc.SelectSingleNode("//PROCESSREVIEWDETAILS[FILESYSTEM/FILE/NAME='" + Name + "']/FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']");
        }

        [Fact]
        public void APackageDefinitionIsCreatedListedReadAndDeleted()
        {
            // A fresh ID keeps this package apart from the shared world package and from other
            // tests.
            string strPackageID = NewID();
            string strPackageXML = Package(strPackageID, m_World.WSDLID, m_World.PackageID);
            string strListXML = null, strProcessXML = null, strErrorXML = null;

            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            Ok(m_World.Service().GetPackageDefinitionList(false, ref strListXML));
            // The Package helper names a package "Publish " followed by its ID, so the listed name
            // proves the new entry is this package.
            Assert.Equal("Publish " + strPackageID, Text(strListXML, "PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION[PACKAGEDEFINITIONID='" + strPackageID + "']/PACKAGENAME"));
            // The package ID also reads the process definition CHILD inside it, whose name is
            // Check.
            Ok(m_World.Service().GetProcessDefinitionByID(ulong.Parse(strPackageID), "CHILD", ref strProcessXML));
            Assert.Equal("Check", Text(strProcessXML, "WORKFLOWPROCESS/PROCESSNAME"));

            Ok(m_World.Service().DeletePackageDefinitionByID(ulong.Parse(strPackageID)));
            // A call answers an error string when it fails; once the package is deleted, reading
            // it must answer one.
            strErrorXML = m_World.Service().GetPackageDefinitionByID(ulong.Parse(strPackageID), ref strProcessXML);
            Assert.NotNull(strErrorXML);
        }

        [Fact]
        public void AProcessIsCreatedWithItsActivitiesTransitionsAndSubflow()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();

            // The default process has five activities and four transitions, with three activities
            // in Check's subprocess.
            Assert.Equal(5, objProcessDoc.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
            Assert.Equal(4, objProcessDoc.SelectNodes("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION").Count);
            // Transition M2 must start at this process's own Prepare activity, compared by ID.
            Assert.Equal(ActivityID(objProcessDoc, "Prepare").ToString(), objProcessDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[TRANSITIONNAME='M2']/FROMACTIVITY").InnerText);
            Assert.Equal(3, objProcessDoc.SelectNodes("//SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
            Assert.Equal("ROLE", objProcessDoc.SelectSingleNode("//ACTIVITY[ACTIVITYNAME='Prepare']/ACTIVITY_RESOURCE/RESOURCE/RESOURCETYPE").InnerText);
        }

        [Fact]
        public void AUserAssignedToAnActivityReadsBackWithTheResourceCountOfTheInput()
        {
            // The input asks for two Editor performers but names only one actual user; the
            // read-back must keep the count of two together with that user.
            ulong ulActivityID = ActivityID(m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><PROCESS_ACTIVITY><ACTIVITY ActivityDefinitionID='PREPARE'>" +
                "<IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE><ACTIVITY_RESOURCE><RESOURCE ResourceDefinitionID='Editor'><RESOURCECOUNT>2</RESOURCECOUNT><ACTUAL_RESOURCE><RESOURCE><RESOURCEID>" +
                m_World.UserID + "</RESOURCEID><RESOURCETYPE>USER</RESOURCETYPE></RESOURCE></ACTUAL_RESOURCE></RESOURCE></ACTIVITY_RESOURCE></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>"), "Prepare");
            string strActivityXML = null;

            // The association asks for the activity's resources and their actual resources, which
            // the assertions below read.
            Ok(m_World.Service().GetActivity(ulActivityID, "<ASSOCIATION><ACTIVITY_RESOURCE Type='RELATION'><ACTUAL_RESOURCE Type='RELATION'/></ACTIVITY_RESOURCE></ASSOCIATION>",
                "<ACTIVITY><ACTIVITYNAME/></ACTIVITY>", ref strActivityXML));
            Assert.Equal("2", Text(strActivityXML, "ACTIVITY/ACTIVITY_RESOURCE/RESOURCE/RESOURCECOUNT"));
            Assert.Equal(m_World.UserID.ToString(), Text(strActivityXML, "ACTIVITY/ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE/RESOURCEID"));
        }

        [Fact]
        public void AProcessIsCreatedWithTheResourceTypeGivenForAPerformerOfATypeOutsideTheTenantsList()
        {
            string strPackageID = NewID();
            // The package declares its participant as USER instead of ROLE; the process input
            // names USER for the Editor performer, and the stored activity must keep it.
            string strPackageXML = Package(strPackageID, m_World.WSDLID, m_World.PackageID).Replace("<PARTICIPANTTYPE>ROLE</PARTICIPANTTYPE>", "<PARTICIPANTTYPE>USER</PARTICIPANTTYPE>");

            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            XmlDocument objProcessDoc = m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><PROCESS_ACTIVITY><ACTIVITY ActivityDefinitionID='PREPARE'><IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>" +
                "<ACTIVITY_RESOURCE><RESOURCE ResourceDefinitionID='Editor'><RESOURCETYPE>USER</RESOURCETYPE></RESOURCE></ACTIVITY_RESOURCE></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>", strPackageID);
            Assert.Equal("USER", objProcessDoc.SelectSingleNode("//ACTIVITY[ACTIVITYNAME='Prepare']/ACTIVITY_RESOURCE/RESOURCE/RESOURCETYPE").InnerText);
        }

        [Fact]
        public void AProcessIsCreatedWithTheCostGivenForAPerformerWithoutOne()
        {
            // The Editor performer is given a cost in the process input; its amount must be stored
            // on the resource.
            XmlDocument objProcessDoc = m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><PROCESS_ACTIVITY><ACTIVITY ActivityDefinitionID='PREPARE'><IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>" +
                "<ACTIVITY_RESOURCE><RESOURCE ResourceDefinitionID='Editor'><COST><CURRENCY>EUR</CURRENCY><AMOUNT>250</AMOUNT></COST></RESOURCE></ACTIVITY_RESOURCE></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>");

            Assert.Equal("250", objProcessDoc.SelectSingleNode("//ACTIVITY[ACTIVITYNAME='Prepare']/ACTIVITY_RESOURCE/RESOURCE/COST/AMOUNT").InnerText);
        }

        [Fact]
        public void AProcessIsCreatedWithEveryResourceAddedByHand()
        {
            // A USER resource template; string.Format fills in a fresh ID for each copy.
            string strResource = "<RESOURCE><RESOURCEID>{0}</RESOURCEID><RESOURCETYPE>USER</RESOURCETYPE></RESOURCE>";
            XmlDocument objProcessDoc = m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><PROCESS_ACTIVITY><ACTIVITY ActivityDefinitionID='PREPARE'><IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>" +
                "<ACTIVITY_RESOURCE>" + string.Format(strResource, NewID()) + string.Format(strResource, NewID()) + "</ACTIVITY_RESOURCE></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>");

            // Three resources are expected for the two added here, so Prepare keeps one more
            // besides the two given by hand.
            Assert.Equal(3, objProcessDoc.SelectNodes("//ACTIVITY[ACTIVITYNAME='Prepare']/ACTIVITY_RESOURCE/RESOURCE").Count);
        }

        [Fact]
        public void ATransitionNamedAfterAnActivityKeepsItsName()
        {
            string strPackageID = NewID();
            // The transition M2 is renamed to a name holding an activity's definition ID; the name
            // must stay as given and the transition must still start at Prepare.
            string strPackageXML = Package(strPackageID, m_World.WSDLID, m_World.PackageID).Replace("<TRANSITIONNAME>M2<", "<TRANSITIONNAME>After PREPARE<");

            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            XmlDocument objProcessDoc = m_World.CreateProcess(null, strPackageID);
            Assert.Equal(ActivityID(objProcessDoc, "Prepare").ToString(), objProcessDoc.SelectSingleNode("//TRANSITION[TRANSITIONNAME='After PREPARE']/FROMACTIVITY").InnerText);
        }

        [Fact]
        public void ASubflowStartsOnItsActivitysStartDateWithOrWithoutASubprocessGiven()
        {
            // Runs twice: once with no activity input, and once naming CHECK's subflow and its
            // CHILD definition explicitly.
            foreach (string strCheck in new[] { "", "<PROCESS_ACTIVITY><ACTIVITY ActivityDefinitionID='CHECK'><SUBFLOWACTIVITY><WORKFLOWPROCESS ProcessDefinitionID='CHILD'/></SUBFLOWACTIVITY></ACTIVITY></PROCESS_ACTIVITY>" })
            {
                // The process starts on 2 June 2031, so the subprocess under Check must start in
                // 2031 in both runs.
                XmlDocument objProcessDoc = m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><STARTDATE><DAY>2</DAY><MONTH>6</MONTH><YEAR>2031</YEAR></STARTDATE>" + strCheck + "</WORKFLOWPROCESS>");
                Assert.Equal("2031", objProcessDoc.SelectSingleNode("//SUBFLOWACTIVITY/WORKFLOWPROCESS/STARTDATE/YEAR").InnerText);
            }
        }

        [Fact]
        public void AProcessIsReadBackAndDeletedWithItsActivitiesTransitionsAndInformation()
        {
            ulong ulProcessID = ProcessID(m_World.CreateProcess());
            XmlDocument objProcessDoc = m_World.GetProcess(ulProcessID);
            string strProcessXML = null;
            // Pairs of element and ID field, read two at a time by the loop below: ACTIVITY with
            // ACTIVITYID, TRANSITION with TRANSITIONID, and so on.
            string[] strParts = { "ACTIVITY", "ACTIVITYID", "TRANSITION", "TRANSITIONID", "WORKFLOWPROCESSINFO", "WORKFLOWPROCESSINFOID", "ACTIVITYINFORMATION", "ACTIVITYINFORMATIONID" };
            string strActivityID = objProcessDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Prepare']/ACTIVITYID").InnerText;
            // Activity information is not part of the process read above, so it is found through
            // its own relation and appended to the document so that its IDs are checked too.
            XmlNode objActivityInfo = EngineData.Find("ACTIVITY", "ACTIVITYID", strActivityID, "ACTIVITY_INFORMATION").SelectSingleNode("//ACTIVITYINFORMATION");

            Assert.Equal("Publish", objProcessDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESSNAME").InnerText);
            Assert.Equal("New", objProcessDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Number']/STATUS").InnerText);
            Assert.Equal(4, objProcessDoc.SelectNodes("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION").Count);
            objProcessDoc.DocumentElement.AppendChild(objProcessDoc.ImportNode(objActivityInfo, true));

            Ok(m_World.Service().DeleteProcess(ulProcessID));
            // After deletion, reading the process must fail with PROCESS_NOT_FOUND.
            Assert.Equal("PROCESS_NOT_FOUND", Text(m_World.Service().GetProcess(ulProcessID, "<ASSOCIATION/>", null, ref strProcessXML), "//ERRORCODE"));
            // Steps by two through the pairs in strParts.
            for (int i = 0; i < strParts.Length; i += 2)
            {
                XmlNodeList objIDs = objProcessDoc.SelectNodes("//" + strParts[i] + "/" + strParts[i + 1]);
                // At least one ID must exist for each kind, so the check below is never vacuous.
                Assert.NotEmpty(objIDs);
                foreach (XmlNode objID in objIDs)
                {
                    // No stored row of that kind may remain for any of the deleted process's IDs.
                    Assert.Null(EngineData.Find(strParts[i], strParts[i + 1], objID.InnerText).SelectSingleNode("*/" + strParts[i]));
                }
            }
        }

        [Fact]
        public void ACopyOfAProcessWithItsWholeInformationHasItsDataFields()
        {
            ulong ulProcessID = ProcessID(m_World.CreateProcess());
            string strNewProcessID = null;

            // The association copies only the process information; the copy's new ID comes back
            // through strNewProcessID.
            Ok(m_World.Service().CopyProcess(ulProcessID.ToString(), "<ASSOCIATION><PROCESS_INFORMATION Type='RELATION' PrimaryKey='WORKFLOWPROCESSINFOID' Operation='COPY' IsFacet='False'/></ASSOCIATION>",
                null, false, ref strNewProcessID));

            XmlNode objInformation = m_World.GetProcess(ulong.Parse(strNewProcessID)).SelectSingleNode("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
            Assert.Equal("MAIN", objInformation.SelectSingleNode("PROCESSDEFINITIONID").InnerText);
            // The copied information must keep its relevant data fields, WORKFLOWPROCESSUNIQUEID
            // then DESCRIPTION, in that order.
            Assert.Equal(new[] { "WORKFLOWPROCESSUNIQUEID", "DESCRIPTION" }, objInformation.SelectNodes("RELEVANTDATAFIELDS//DATAFIELD/DATAFIELDNAME").Cast<XmlNode>().Select(objName => objName.InnerText).ToArray());
        }

        [Fact]
        public void ACopiedTransitionLeadsFromTheCopiedActivityAndKeepsItsDescription()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();
            ulong ulProcessID = ProcessID(objProcessDoc);
            // The description includes Prepare's ID, so it is different for every process created.
            string strDescription = "Hand over from " + ActivityID(objProcessDoc, "Prepare");
            string strNewProcessID = null;
            // MODIFIED='TRUE' marks the transition as one to update; only its description is sent.
            string strProcessXML = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ulProcessID + "</WORKFLOWPROCESSID><PROCESS_TRANSITION TYPE='RELATION'><TRANSITION MODIFIED='TRUE'><TRANSITIONID>" +
                objProcessDoc.SelectSingleNode("//TRANSITION[TRANSITIONNAME='M2']/TRANSITIONID").InnerText + "</TRANSITIONID><DESCRIPTION>" + strDescription + "</DESCRIPTION></TRANSITION></PROCESS_TRANSITION></WORKFLOWPROCESS>";

            Ok(m_World.Service().UpdateProcess(false, false, ref strProcessXML));
            // The copy takes activities with their information and transitions, and links each
            // copied transition's FROMACTIVITY and TOACTIVITY by association to activities.
            Ok(m_World.Service().CopyProcess(ulProcessID.ToString(), "<ASSOCIATION><PROCESS_INFORMATION Type='RELATION' PrimaryKey='WORKFLOWPROCESSINFOID' Operation='COPY' IsFacet='False'/>" +
                "<PROCESS_ACTIVITY Type='RELATION' PrimaryKey='ACTIVITYID' Operation='COPY'><ACTIVITY_INFORMATION Type='RELATION' PrimaryKey='ACTIVITYINFORMATIONID' Operation='COPY'/></PROCESS_ACTIVITY>" +
                "<PROCESS_TRANSITION Type='RELATION' PrimaryKey='TRANSITIONID' Operation='COPY'><FROMACTIVITY Type='RELATION' PrimaryKey='ACTIVITYID' Operation='ASSOCIATION'/>" +
                "<TOACTIVITY Type='RELATION' PrimaryKey='ACTIVITYID' Operation='ASSOCIATION'/></PROCESS_TRANSITION></ASSOCIATION>", null, false, ref strNewProcessID));

            XmlDocument objCopyDoc = m_World.GetProcess(ulong.Parse(strNewProcessID));
            string strTransitionID = objCopyDoc.SelectSingleNode("//TRANSITION[TRANSITIONNAME='M2']/TRANSITIONID").InnerText;
            Assert.Equal(strDescription, objCopyDoc.SelectSingleNode("//TRANSITION[TRANSITIONNAME='M2']/DESCRIPTION").InnerText);
            // The copied M2 must start at the copy's own Prepare, not at the original's.
            Assert.Equal(ActivityID(objCopyDoc, "Prepare").ToString(), EngineData.Find("TRANSITION", "TRANSITIONID", strTransitionID, "FROMACTIVITY").SelectSingleNode("//FROMACTIVITY//ACTIVITYID").InnerText);
        }

        [Fact]
        public void AnActivityIsUpdated()
        {
            ulong ulActivityID = ActivityID(m_World.CreateProcess(), "Prepare");
            // Only the name is sent; the check of the duration below shows the other fields stay
            // as they were.
            string strActivityXML = "<ACTIVITY><ACTIVITYID>" + ulActivityID + "</ACTIVITYID><ACTIVITYNAME>Prepare the draft</ACTIVITYNAME></ACTIVITY>";

            Ok(m_World.Service().UpdateActivity(ref strActivityXML, false, false, false, false));

            strActivityXML = null;
            Ok(m_World.Service().GetActivity(ulActivityID, "<ASSOCIATION><ACTIVITY_INFORMATION Type='RELATION'/></ASSOCIATION>", "<ACTIVITY><ACTIVITYNAME/></ACTIVITY>", ref strActivityXML));
            Assert.Equal("Prepare the draft", Text(strActivityXML, "ACTIVITY/ACTIVITYNAME"));
            // Prepare's duration of 960 minutes must survive the rename.
            Assert.Equal("960", Text(strActivityXML, "ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION"));
        }

        [Fact]
        public void ANewStartDateAloneMovesTheActivitysDueDate()
        {
            ulong ulActivityID = ActivityID(m_World.CreateProcess(), "Prepare");
            // No due date is sent, so the one read back is derived by the service from this start
            // date and the duration.
            string strActivityXML = "<ACTIVITY><ACTIVITYID>" + ulActivityID + "</ACTIVITYID><STARTDATE><YEAR>2027</YEAR><MONTH>1</MONTH><DAY>4</DAY></STARTDATE></ACTIVITY>";

            Ok(m_World.Service().UpdateActivity(ref strActivityXML, false, false, false, false));

            strActivityXML = null;
            Ok(m_World.Service().GetActivity(ulActivityID, null, "<ACTIVITY><DUEDATE/></ACTIVITY>", ref strActivityXML));
            // Prepare's 960 minutes take Monday 4 and Tuesday 5 January (8 working hours a day, SampleTenant.xml)
            Assert.Equal(new DateTime(2027, 1, 5), new DateTime(int.Parse(Text(strActivityXML, "ACTIVITY/DUEDATE/YEAR")), int.Parse(Text(strActivityXML, "ACTIVITY/DUEDATE/MONTH")),
                int.Parse(Text(strActivityXML, "ACTIVITY/DUEDATE/DAY"))));
        }

        [Fact]
        public void ASubflowActivitysNewNameGoesToTheSubprocessEditedWithIt()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();
            // The subprocess is sent inside the subflow activity with MODIFIED='TRUE', so the same
            // update renames the child process.
            string strActivityXML = "<ACTIVITY><ACTIVITYID>" + ActivityID(objProcessDoc, "Check") + "</ACTIVITYID><ACTIVITYNAME>Check again</ACTIVITYNAME><SUBFLOWACTIVITY>" +
                "<WORKFLOWPROCESS MODIFIED='TRUE'><WORKFLOWPROCESSID>" + ChildID(objProcessDoc) + "</WORKFLOWPROCESSID></WORKFLOWPROCESS></SUBFLOWACTIVITY></ACTIVITY>";

            Ok(m_World.Service().UpdateActivity(ref strActivityXML, false, false, false, false));

            Assert.Equal("Check again", m_World.GetProcess(ChildID(objProcessDoc)).SelectSingleNode("WORKFLOWPROCESS/PROCESSNAME").InnerText);
        }

        [Fact]
        public void AnActivityAddedToAProcessFromItsDefinitionKeepsItsInstructionsWithAnAmpersand()
        {
            string strPackageID = NewID();
            // The package uses its own ID as the base package; the READ activity gains an
            // Instructions attribute whose ampersand is escaped in the XML.
            string strPackageXML = Package(strPackageID, m_World.WSDLID, strPackageID).Replace("<DESCRIPTION>Read the text</DESCRIPTION>", "<DESCRIPTION>Read the text</DESCRIPTION>" +
                "<ACTIVITY_EXTENDEDATTRIBUTE><EXTENDEDATTRIBUTE><EXTENDEDATTRIBUTENAME>Instructions</EXTENDEDATTRIBUTENAME><VALUE>Spelling &amp; grammar</VALUE></EXTENDEDATTRIBUTE></ACTIVITY_EXTENDEDATTRIBUTE>");
            string strActivityXML = null, strProcessXML = null;
            ulong ulProcessID = 0;

            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            // With no input, the process takes the new package's MAIN definition as it stands.
            ulProcessID = ProcessID(m_World.CreateProcess(null, strPackageID));
            // The child's Read activity is added to the main process from its definition alone
            strProcessXML = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ulProcessID + "</WORKFLOWPROCESSID><PROCESS_ACTIVITY TYPE='RELATION'><ACTIVITY><PACKAGEDEFINITIONID>" + strPackageID +
                "</PACKAGEDEFINITIONID><PROCESSDEFINITIONID>CHILD</PROCESSDEFINITIONID><ACTIVITYDEFINITIONID>READ</ACTIVITYDEFINITIONID></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>";
            // Naming package, process and activity definition is enough to add Read to the main
            // process.
            Ok(m_World.Service().UpdateProcess(false, false, ref strProcessXML));
            // Read is found in the updated main process by name, and only its instructions are
            // asked for.
            Ok(m_World.Service().GetActivity(ActivityID(m_World.GetProcess(ulProcessID), "Read"), null, "<ACTIVITY><INSTRUCTIONS/></ACTIVITY>", ref strActivityXML));
            // Text returns the decoded text, so the escaped ampersand must read back as a plain
            // one.
            Assert.Equal("Spelling & grammar", Text(strActivityXML, "ACTIVITY/INSTRUCTIONS"));
        }

        [Fact]
        public void AnActivityIsDeletedFromAProcessWithoutATimelineAndFromAnUnknownProcessWithAnError()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();
            ulong ulProcessID = ProcessID(objProcessDoc);

            // Removing Number leaves five minus one activities, and one of its transitions goes
            // with it.
            Ok(m_World.Service().DeleteActivitiesFromProcess(ulProcessID.ToString(), ActivityID(objProcessDoc, "Number").ToString(), false));
            objProcessDoc = m_World.GetProcess(ulProcessID);
            Assert.Equal(4, objProcessDoc.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
            Assert.Equal(3, objProcessDoc.SelectNodes("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION").Count);

            // A fresh ID names no process, so the same call must fail with
            // PROCESS_MODIFICATION_FAILED.
            Assert.Equal("PROCESS_MODIFICATION_FAILED", Text(m_World.Service().DeleteActivitiesFromProcess(NewID(), "1", false), "//ERRORCODE"));
        }

        [Fact]
        public void TheQueueHostMovesAnActivatedProcessOnToCompleted()
        {
            string strPackageID = NewID();
            string strPackageXML = TwoStepPackage(strPackageID);
            XmlDocument objConfig = new XmlDocument();
            ulong ulProcessID = 0;
            XmlDocument objProcessDoc = null;

            // The queue host's reader of the state engine's queue, as its App.config names it
            objConfig.Load(typeof(QueueDispatcher).Assembly.Location + ".config");
            // The host's configuration entry for the state engine's processmanagerinfrastructure
            // queue names both the queue and the component type that reads it.
            XmlElement objEntry = (XmlElement)objConfig.SelectSingleNode(@"configuration/queueComponents/component[@queue='.\private$\processmanagerinfrastructure']");
            // Emptying the queue first keeps messages left by earlier tests from driving the host
            // started below.
            new MSMQWrapper(objEntry.GetAttribute("queue"), QueueAccessMode.ReadMessage).EmptyQueue();
            // Type.GetType with true throws if the configured type cannot be loaded, so a wrong
            // configuration fails here.
            QueueDispatcher objHost = new QueueDispatcher(objEntry.GetAttribute("queue"), (ALQueueComponent)Activator.CreateInstance(Type.GetType(objEntry.GetAttribute("type"), true)));
            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            objProcessDoc = m_World.CreateProcess(null, strPackageID);
            ulProcessID = ProcessID(objProcessDoc);
            // The host starts only after the process exists, so the messages it reads are those of
            // the state changes below.
            objHost.Start();
            try
            {
                Ok(m_World.Service().ChangeProcessState(ulProcessID, "Active", false, false));
                // Activating the process completes Start and activates First once the host has
                // read the queued message.
                Until(() => m_World.Status(ulProcessID, "First") == "Active");
                Assert.Equal("Completed", m_World.Status(ulProcessID, "Start"));

                // Completing each step in turn must move the next one to Active, and after Second
                // the whole process and its End must be Completed.
                Ok(m_World.Service().ChangeActivityState(ActivityID(objProcessDoc, "First"), "Completed", false, false));
                Until(() => m_World.Status(ulProcessID, "Second") == "Active");
                Ok(m_World.Service().ChangeActivityState(ActivityID(objProcessDoc, "Second"), "Completed", false, false));
                Until(() => m_World.GetProcess(ulProcessID).SelectSingleNode("WORKFLOWPROCESS/STATUS").InnerText == "Completed");
                Assert.Equal("Completed", m_World.Status(ulProcessID, "End"));
            }
            finally
            {
                // Stopping in finally keeps the host's thread from outliving the test when an
                // assertion fails.
                objHost.Stop();
            }
        }

        [Fact]
        public void StatesChangeThroughTheQueuedMessagesAndTheRulesRefuseAnEarlySubmission()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();
            ulong ulProcessID = ProcessID(objProcessDoc), ulPrepareID = ActivityID(objProcessDoc, "Prepare");
            XmlNode objMessage = null;

            Ok(m_World.Service().ChangeProcessState(ulProcessID, "Active", false, false));
            // The test plays the queue host by hand: the queued message's previous and new status
            // are passed back to the status-changed handler.
            objMessage = StatusMessage("processmanager", ulProcessID, "ACTIVE");
            Ok(m_World.Service().ProcessStatusChanged(ulProcessID.ToString(), objMessage.SelectSingleNode("PREVSTATUS").InnerText, objMessage.SelectSingleNode("NEWSTATUS").InnerText));
            Assert.Equal("Completed", m_World.Status(ulProcessID, "Start"));
            Assert.Equal("Active", m_World.Status(ulProcessID, "Prepare"));

            // The subprocess cannot be submitted while Prepare, which leads to Check, is not done.
            Assert.False(m_World.Service().IsSubmitValid(ChildID(objProcessDoc).ToString()));
            // With the third argument set, the rules are checked, and the early start is refused:
            // Check stays New.
            Ok(m_World.Service().ChangeActivityState(ActivityID(objProcessDoc, "Check"), "Active", true, false));
            Assert.Equal("New", m_World.Status(ulProcessID, "Check"));

            Ok(m_World.Service().ChangeActivityState(ulPrepareID, "Completed", false, false));
            // Completing Prepare queues its message on the infrastructure queue, which is handed
            // back the same way.
            objMessage = StatusMessage("processmanagerinfrastructure", ulPrepareID, "COMPLETED");
            Ok(m_World.Service().ActivityStatusChanged(ulPrepareID.ToString(), objMessage.SelectSingleNode("PREVSTATUS").InnerText, objMessage.SelectSingleNode("NEWSTATUS").InnerText, false));
            // With Prepare completed, submission is valid and Check is Active.
            Assert.True(m_World.Service().IsSubmitValid(ChildID(objProcessDoc).ToString()));
            Assert.Equal("Active", m_World.Status(ulProcessID, "Check"));
        }

        [Fact]
        public void TheTimelineAndPercentDoneFollowTheTenantsWorkingHours()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();
            ulong ulProcessID = ProcessID(objProcessDoc), ulPrepareID = ActivityID(objProcessDoc, "Prepare");
            string strTimeLineXML = null, strDuration = null;
            DateTime dtDue = DateTime.MinValue;

            // Monday 14 December 2026, 8 working hours a day (SampleTenant.xml): Prepare's 960 minutes take two days
            Ok(m_World.Service().CalculateTimeLine(ulProcessID.ToString(), new DateTime(2026, 12, 14, 9, 0, 0), ref strTimeLineXML, ref strDuration, ref dtDue));
            // The duration is answered as a string and the process due date through the last
            // reference argument.
            Assert.Equal("1500", strDuration);
            Assert.Equal(new DateTime(2026, 12, 17), dtDue);
            // 960 minutes are 16 hours, two 8-hour days, so Prepare runs Monday 14 and Tuesday 15
            // and is due on the 15th.
            Assert.Equal("15", Text(strTimeLineXML, "//ACTIVITY[ACTIVITYID='" + ulPrepareID + "']/DUEDATE/DAY"));
            // Check, the next activity, starts on the following day, the 16th.
            Assert.Equal("16", Text(strTimeLineXML, "//ACTIVITY[ACTIVITYID='" + ActivityID(objProcessDoc, "Check") + "']/STARTDATE/DAY"));

            Ok(m_World.Service().ChangeProcessState(ulProcessID, "Active", false, false));
            Ok(m_World.Service().ChangeActivityState(ulPrepareID, "Active", false, false));
            Ok(m_World.Service().ChangeActivityState(ulPrepareID, "Completed", false, false));
            // Once Prepare is completed, the parent's percent done is recalculated and stored in
            // its information.
            Ok(m_World.Service().CalculatePercentDoneForParent(ulProcessID.ToString(), true));
            Assert.Equal("64", m_World.GetProcess(ulProcessID).SelectSingleNode("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PERCENTDONE").InnerText);
        }

        [Fact]
        public void AWebServiceActivityCallsTheUtilityServiceAndKeepsItsAnswer()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();
            ulong ulProcessID = ProcessID(objProcessDoc);
            ulong ulNextID = 0;

            Ok(m_World.Service().ChangeProcessState(ulProcessID, "Active", false, false));
            // Activating the web service activity Number runs its call at once.
            Ok(m_World.Service().ChangeActivityState(ActivityID(objProcessDoc, "Number"), "Active", false, false));

            objProcessDoc = m_World.GetProcess(ulProcessID);
            Assert.Equal("Completed", objProcessDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Number']/STATUS").InnerText);
            // The activity must be Completed and its answer stored as a positive
            // WORKFLOWPROCESSUNIQUEID on the process.
            Assert.True(ulong.TryParse(objProcessDoc.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSUNIQUEID").InnerText, out ulNextID) && ulNextID > 0);
        }

        [Fact]
        public void ASubflowTakesItsParentsDataOnInitialisation()
        {
            XmlDocument objProcessDoc = m_World.CreateProcess();

            // Before transfer, the subprocess keeps the description from its own definition.
            Assert.Equal("Check the text", m_World.GetProcess(ChildID(objProcessDoc)).SelectSingleNode("WORKFLOWPROCESS/DESCRIPTION").InnerText);
            // Transferring for Check's activation copies the parent's description into the
            // subprocess.
            Ok(m_World.Service().TransferDataOnProcessInitialisation(ActivityID(objProcessDoc, "Check").ToString(), "Active"));
            Assert.Equal("Prepare, check, number and publish", m_World.GetProcess(ChildID(objProcessDoc)).SelectSingleNode("WORKFLOWPROCESS/DESCRIPTION").InnerText);
        }

        [Fact]
        public void ASimultaneousPDFReviewConsolidatesBothReviewersAnnotationsIntoOnePDFAndAnotherTypeIsRefused()
        {
            string strFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "review" + NewID())).FullName;
            string strPackageID = NewID();
            string strPackageXML = TwoStepPackage(strPackageID);
            string strActivityXML = null;
            XmlDocument objProcessDoc = null;
            ulong ulProcessID = 0;

            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            // The process file is a clean proof.pdf; this process is never activated before
            // consolidation.
            objProcessDoc = ReviewProcess(strPackageID, Proof(strFolder, "proof.pdf", null));
            ulProcessID = ProcessID(objProcessDoc);
            foreach (string strReviewer in new string[] { "First", "Second" })
            {
                // Each reviewer's activity gets an annotated copy as its ACTIVITYFILE, with the
                // comment "Comment of" and the reviewer's name.
                strActivityXML = "<ACTIVITY><ACTIVITYID>" + ActivityID(objProcessDoc, strReviewer) + "</ACTIVITYID>" +
                    FileXML("ACTIVITYFILE", Proof(strFolder, strReviewer + ".pdf", "Comment of " + strReviewer)) + "</ACTIVITY>";
                Ok(m_World.Service().UpdateActivity(ref strActivityXML, false, false, false, false));
            }

            // Consolidation merges the reviewers' annotations into one stored file on the process.
            Ok(m_World.Service().ConsolidateDocument(ulProcessID.ToString()));
            // The stored file: the file FILEID in the folder PATH
            XmlNode objFile = EngineData.Find("WORKFLOWPROCESS", "WORKFLOWPROCESSID", ulProcessID.ToString()).SelectSingleNode("*/WORKFLOWPROCESS/FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']");
            Assert.Equal(new string[] { "Comment of First", "Comment of Second" }, Comments(objFile));

            // A plain text file as process file is not a PDF, so consolidating it must fail with
            // PROCESS_MODIFICATION_FAILED.
            File.WriteAllText(Path.Combine(strFolder, "notes.txt"), "Spring campaign");
            Assert.Equal("PROCESS_MODIFICATION_FAILED", Text(m_World.Service().ConsolidateDocument(ProcessID(ReviewProcess(strPackageID, Path.Combine(strFolder, "notes.txt"))).ToString()),
                "//ERRORCODE"));
        }

        [Fact]
        public void ASimultaneousMultiFileApprovalConsolidatesBothReviewersNotesOnEachFileAndFillsItsBinders()
        {
            XmlDocument objProcessDoc = MultiFileApproval("Simultaneous");

            // Routed simultaneously, each file's consolidated copy holds both reviewers' comments
            // on it.
            Assert.Equal(new[] { "First on approve", "Second on approve" }, Comments(ConsolidatedFile(objProcessDoc, "approve.pdf")));
            Assert.Equal(new[] { "First on reject", "Second on reject" }, Comments(ConsolidatedFile(objProcessDoc, "reject.pdf")));
        }

        [Fact]
        public void ASequentialMultiFileApprovalKeepsTheLastReviewersCopyOfEachFileAndFillsItsBinders()
        {
            XmlDocument objProcessDoc = MultiFileApproval("Sequential");

            // Routed sequentially, each consolidated copy holds only the last reviewer's comment.
            Assert.Equal(new[] { "Second on approve" }, Comments(ConsolidatedFile(objProcessDoc, "approve.pdf")));
            Assert.Equal(new[] { "Second on reject" }, Comments(ConsolidatedFile(objProcessDoc, "reject.pdf")));
        }

        [Fact]
        public void AMultiFileMediaReviewConsolidatesTheReviewersNotesOnTheImageIntoAPDF()
        {
            string strImage = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "review" + NewID())).FullName, "photo.jpg");
            string strPackageID = NewID();
            string strPackageXML = TwoStepPackage(strPackageID);
            // The same file fragment serves both as the file for approval and as the topic's
            // attachment.
            string strFile = "<PATH>" + strImage + "</PATH><NAME>photo.jpg</NAME><DISPLAYNAME>photo.jpg</DISPLAYNAME>";
            // A note template for string.Format: doubled braces stay literal braces, {0} is the
            // reviewer and {1} the note text.
            string strNote = "{{\"annoId\":\"{0}\",\"orderIndex\":0,\"authorName\":\"{0}\",\"content\":\"{1}\",\"lastModified\":\"Tue Dec 12 10:00:00 GMT+0100 2023\",\"color\":255}}";
            XmlDocument objProcessDoc = null;
            ulong ulProcessID = 0;

            // A blank 40 × 30 JPEG; the POST below gives the same size.
            using (System.Drawing.Bitmap objBitmap = new System.Drawing.Bitmap(40, 30))
            {
                objBitmap.Save(strImage, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            // Annotations on an image are posted to a review topic, so the file entry also carries
            // a topic titled with the image's name.
            objProcessDoc = MultiFileProcess(strPackageID, "Simultaneous", "Welbeza Proprietary", "<PROCESSREVIEWDETAILS><FILESYSTEM><FILE><FIELDNAME>FILEFORAPPROVAL</FIELDNAME>" + strFile +
                "</FILE></FILESYSTEM><TOPIC_REVIEWDETAILS TYPE='RELATION'><TOPIC><TOPICTITLE>photo.jpg</TOPICTITLE><FILESYSTEM><BINDER><FIELDNAME>TOPICATTACHMENTS</FIELDNAME>" +
                "<NAME>MESSAGEBOARD_TOPIC_ATTACHMENTS</NAME><FILE><FIELDNAME>TOPICATTACHMENTS</FIELDNAME>" + strFile + "</FILE></BINDER></FILESYSTEM></TOPIC></TOPIC_REVIEWDETAILS></PROCESSREVIEWDETAILS>");
            ulProcessID = ProcessID(objProcessDoc);
            Ok(m_World.Service().ChangeProcessState(ulProcessID, "Active", false, false));
            // Each reviewer marks an area of the image with a note in the review client
            foreach (string strReviewer in new string[] { "First", "Second" })
            {
                // The area and the note are each sent as Base64 of UTF-8 JSON; the area marks a 10
                // × 10 box at (5, 5) on page 1. AddComment must answer a numeric post ID.
                Assert.True(ulong.TryParse(new QuavoVik.RemoteService().AddComment(ulong.Parse(objProcessDoc.SelectSingleNode("//TOPIC/TOPICID").InnerText), null, "<POST w='40' h='30'><annotations><area data='" +
                    Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"guid\":\"" + strReviewer + "\",\"PageNo\":1,\"x\":5,\"y\":5,\"width\":10,\"height\":10,\"color\":255}")) +
                    "'/></annotations><comments><comment data='" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format(strNote, strReviewer, "Note of " + strReviewer))) +
                    "'/></comments></POST>", m_World.SessionID.ToString(), "English", InfrastructureServiceTests.Tenant, m_World.UserID.ToString()), out ulong ulPostID));
            }

            // Completing the process turns the image and its notes into a consolidated PDF.
            Ok(m_World.Service().ChangeProcessState(ulProcessID, "Completed", false, false));
            XmlNode objFile = EngineData.Find("WORKFLOWPROCESS", "WORKFLOWPROCESSID", ulProcessID.ToString(), "WORKFLOWPROCESS_PROCESSREVIEWDETAILS")
                .SelectSingleNode("//PROCESSREVIEWDETAILS/FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']");
            // The consolidated copy of photo.jpg is a PDF named photo.pdf.
            Assert.Equal("photo.pdf", objFile.SelectSingleNode("NAME").InnerText);
            // Both reviewers' notes become annotations in the PDF.
            Assert.Equal(new[] { "Note of First", "Note of Second" }, Comments(objFile));
        }

        [Fact]
        public void AMediaJobTakesTheProcessFileToThePreviewQueue()
        {
            string strProofPath = Path.Combine(Path.GetTempPath(), "proof" + NewID() + ".pdf");
            ulong ulProcessID = 0;
            // The job request is read from the local private pdf2swf queue.
            MSMQWrapper objQueue = new MSMQWrapper(@".\private$\pdf2swf", QueueAccessMode.ReadMessage);
            XmlDocument objRequestDoc = new XmlDocument();
            string strBody = null;

            // A minimal PDF body is enough, since only the copy's content is compared.
            File.WriteAllText(strProofPath, "%PDF-1.4\n%%EOF\n");
            ulProcessID = ProcessID(m_World.CreateProcess("<WORKFLOWPROCESS ProcessDefinitionID='MAIN'><FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><PATH>" + strProofPath +
                "</PATH><NAME>proof.pdf</NAME><DISPLAYNAME>proof.pdf</DISPLAYNAME><FILEFORMAT>.pdf</FILEFORMAT></FILE></FILESYSTEM></WORKFLOWPROCESS>"));

            Ok(m_World.Service().CreateMediaProcessorJob(ulProcessID.ToString()));
            // Messages from other processes are read past until one names this process in its job
            // details.
            do
            {
                objQueue.ReceiveMessage(new TimeSpan(0, 0, 10), out strBody);
                objRequestDoc.LoadXml(strBody);
            }
            while (Text(strBody, "REQUEST/EXTRAINFORMATION/JOBDETAILS/WORKFLOWPROCESSID") != ulProcessID.ToString());
            Assert.Equal("CONVERTPDFTOSWF", Text(strBody, "REQUEST/INPUTXML/FILECONVERTER/INPUT/@EVENT"));
            // The request names the file to convert; backslashes are turned into forward slashes
            // before it is read, and it must hold the bytes written above.
            Assert.Equal("%PDF-1.4\n%%EOF\n", File.ReadAllText(Text(strBody, "REQUEST/INPUTXML/FILECONVERTER/INPUT/@FILENAME").Replace('\\', '/')));
        }

        [Fact]
        public void TheProcessFilesGoToASectionNamedAfterTheProcessInTheTargetVault()
        {
            DAM.DAMWorld objDAM = DAM.DAMWorld.Get;
            string strPackageID = NewID();
            // The package gets a target vault: a fixed path at the DAM world's root section and a
            // variable part taken from WORKFLOWPROCESSID.
            string strPackageXML = Package(strPackageID, m_World.WSDLID, m_World.PackageID).Replace("<PROCESSNAME>Publish</PROCESSNAME>", "<PROCESSNAME>Publish</PROCESSNAME>" +
                "<TARGETVAULT><FIXEDPATH><SECTIONPATH>" + objDAM.Name + "</SECTIONPATH><SECTIONID>" + objDAM.RootID + "</SECTIONID></FIXEDPATH>" +
                "<VARIABLEPATH><SECTIONPATH><SECTION><NAVIGATIONPATH>WORKFLOWPROCESSID</NAVIGATIONPATH></SECTION></SECTIONPATH></VARIABLEPATH></TARGETVAULT>");
            string strFixedPath = null, strFixedID = null, strFinalPath = null, strFinalID = null;
            ulong ulProcessID = 0;

            Ok(m_World.Service().CreatePackageDefinition(ref strPackageXML));
            ulProcessID = ProcessID(m_World.CreateProcess(null, strPackageID));

            // The fixed and final section paths and IDs come back through the four reference
            // arguments.
            Ok(m_World.Service().GetPredefinedSectionForProcess(ulProcessID.ToString(), strPackageID, "MAIN", ref strFixedPath, ref strFixedID, ref strFinalPath, ref strFinalID));
            Assert.Equal(objDAM.RootID, strFixedID);
            // The final path is the root's name, a backslash, and the process ID.
            Assert.Equal(objDAM.Name + "\\" + ulProcessID, strFinalPath);
            // The final ID must be that of the stored section found at the final path.
            Assert.Equal(strFinalID, EngineData.Text(EngineData.Find("SECTION", "PATH", strFinalPath), "SECTIONCOLLECTION/SECTION/SECTIONID"));
        }

        [Fact]
        public void AnActivitysDiagramNodeKeepsItsGeometryAndGetsTheDefaults()
        {
            // The node gives only a height of 99 and a Y coordinate of 40.
            string strGraphicsXML = m_World.Service().GetActivityGraphicInformationNode(
                "<ACTIVITY><NodeGraphicsInfos><NodeGraphicsInfo Height='99'><Coordinates YCoordinate='40'/></NodeGraphicsInfo></NodeGraphicsInfos></ACTIVITY>", false, false);

            // The given values are kept and the missing ones filled: width 150 and X coordinate
            // 10.
            Assert.Equal("150", Text(strGraphicsXML, "GRAPHICSINFO/NodeGraphicsInfos/NodeGraphicsInfo/@Width"));
            Assert.Equal("99", Text(strGraphicsXML, "GRAPHICSINFO/NodeGraphicsInfos/NodeGraphicsInfo/@Height"));
            Assert.Equal("10", Text(strGraphicsXML, "GRAPHICSINFO/NodeGraphicsInfos/NodeGraphicsInfo/Coordinates/@XCoordinate"));
            Assert.Equal("40", Text(strGraphicsXML, "GRAPHICSINFO/NodeGraphicsInfos/NodeGraphicsInfo/Coordinates/@YCoordinate"));
        }

        [Fact]
        public void TypeInformationComesFromTheDataModel()
        {
            string strTypesXML = null;

            // One call asks for an entity, a type and a relationship by name.
            Ok(m_World.Service().GetTypeInfobyName("WORKFLOWPROCESS", "ACTIVITYINFORMATION", "PROCESS_ACTIVITY", ref strTypesXML));

            Assert.Equal("WORKFLOWPROCESSID", Text(strTypesXML, "TYPEINFOCOLLECTION/TYPE[TYPENAME='WORKFLOWPROCESS']/PRIMARYKEY"));
            Assert.Equal("XML", Text(strTypesXML, "TYPEINFOCOLLECTION/TYPE[TYPENAME='ACTIVITYINFORMATION']/FIELDCOLLECTION/FIELD[FIELDNAME='ACTUALPARAMETERS']/FIELDTYPE"));
            // Each name is answered in its own form: a primary key, a field's type, and what a
            // relationship contains.
            Assert.Equal("ENTITY", Text(strTypesXML, "TYPEINFOCOLLECTION/RELATIONSHIPTYPE[RELATIONSHIPNAME='PROCESS_ACTIVITY']/CONTAINSTYPE"));
        }
    }
}
