/*
 * Drives the object manager end to end. Operations are queued through Execute, with Op pairing
 * names and values into parameters. Results are read back through GetHierarchialData, GetData,
 * GetFiles or the SearchHelper in FindSection. Every call returns null on success and hands its
 * result back by ref, so each test creates data, takes the new ids from the returned queue XML,
 * and then searches on them. GUID-based names keep tests from matching rows left by earlier runs,
 * and the last test shows a failing queue returns error XML and undoes its earlier operations.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Welbeza.Framework;
using Xunit;

namespace Welbeza.Tests.Framework
{
    /// <summary>
    /// The object manager against the sample tenant's PostgreSQL database (Installation/setup-database.sh).
    /// </summary>
    public class OMInterfaceTests
    {
        private const string Tenant = "SampleTenant";

        /// <summary>
        /// Queues the operations in order and runs them in one call. The returned document is the
        /// queue itself, with the INPUTXML parameters now carrying the new ids that the tests read.
        /// </summary>
        private static XmlDocument Execute(UInt64 UserID, params Operation[] Operations)
        {
            OperationQueue objQueue = new OperationQueue(true);
            foreach (Operation objOperation in Operations)
            {
                objQueue.AddOperation(objOperation);
            }
            string strQueue = objQueue.Xml;
            Assert.Null(new OMInterface(UserID, "English", Tenant).Execute(ref strQueue));
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(strQueue);
            return objDoc;
        }

        /// <summary>
        /// NamesAndValues is read in pairs: Op("E", "M", "A", "1", "B", "2") adds parameters A=1
        /// and B=2. The count must be even, or NamesAndValues[i + 1] runs past the end and throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static Operation Op(string ObjectName, string Method, params string[] NamesAndValues)
        {
            Operation objOperation = new Operation(ObjectName, Method);
            for (int i = 0; i < NamesAndValues.Length; i += 2)
            {
                objOperation.AddParameter(NamesAndValues[i], NamesAndValues[i + 1]);
            }
            return objOperation;
        }

        /// <summary>
        /// Searches SECTION on one field, asking for NAME, ASSETCOUNTINSECTION and, through the
        /// SECTION.SECTION_DIGITALASSET path, the ids of related assets. AuthorizationRequired
        /// decides whether UserID's rights limit the result; the authorization test is the one that
        /// turns it on.
        /// </summary>
        private static XmlDocument FindSection(UInt64 UserID, string FilterField, string Value, bool AuthorizationRequired)
        {
            SearchHelper objSearch = new SearchHelper(UserID, "English", Tenant);
            string strResult = null;
            objSearch.Init("SECTION", "ENTITY");
            objSearch.AuthorizationRequired = AuthorizationRequired;
            objSearch.AddFilter(FilterField, "EQUALTO", Value, false, "SECTION");
            objSearch.AddFields("NAME", "SECTION");
            objSearch.AddFields("ASSETCOUNTINSECTION", "SECTION");
            objSearch.AddFields("DIGITALASSETID", "SECTION.SECTION_DIGITALASSET");
            Assert.Null(objSearch.DoSearch(ref strResult));
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(strResult);
            return objDoc;
        }

        [Fact]
        public void CreatedChildrenComeBackThroughANestedSearchFilteredAndSorted()
        {
            // Three assets go under the section. C is marked deleted and B comes before A, so the
            // search below must both filter and sort to give A then B.
            XmlDocument objQueue = Execute(1, Op("ENTITY", "CREATEDATA", "INPUTXML", "<SECTION><SECTIONID/><NAME>Photos</NAME><SECTION_DIGITALASSET TYPE='RELATION'>" +
                "<DIGITALASSET><NAME>B</NAME><MARKEDASDELETED>0</MARKEDASDELETED></DIGITALASSET><DIGITALASSET><NAME>A</NAME><MARKEDASDELETED>0</MARKEDASDELETED></DIGITALASSET>" +
                "<DIGITALASSET><NAME>C</NAME><MARKEDASDELETED>1</MARKEDASDELETED></DIGITALASSET></SECTION_DIGITALASSET></SECTION>"));
            // SECTIONID is sent empty and filled in by the create.
            string strSectionID = objQueue.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/SECTION/SECTIONID").InnerText;
            // Every created asset gets an id, including the one marked deleted.
            Assert.Equal(3, objQueue.SelectNodes("//DIGITALASSET/DIGITALASSETID[text()!='']").Count);

            string strResult = null;
            // The nested RELATIONSHIP carries its own select, filter and sort lists, which apply
            // to the related assets only.
            Assert.Null(new OMInterface(1, "English", Tenant).GetHierarchialData("<SEARCH><TARGETOBJECT>SECTION</TARGETOBJECT><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                "<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>SECTIONID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + strSectionID + "</EXPRESSIONVALUE></FILTER></FILTERLIST>" +
                "<RELATIONSHIP NAME='SECTION_DIGITALASSET'><SELECTLIST><EXPRESSION><FIELDNAME>NAME</FIELDNAME><ALIAS>NAME</ALIAS></EXPRESSION></SELECTLIST>" +
                "<FILTERLIST><FILTER><EXPRESSION>MARKEDASDELETED</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>0</EXPRESSIONVALUE></FILTER></FILTERLIST>" +
                "<SORTLIST><SORTEXPRESSION><SORTORDER>ASC</SORTORDER><COLUMNNAME>NAME</COLUMNNAME></SORTEXPRESSION></SORTLIST></RELATIONSHIP></TARGETENTITY></SEARCH>", ref strResult));

            XmlDocument objResult = new XmlDocument();
            objResult.LoadXml(strResult);
            XmlNodeList objNames = objResult.SelectNodes("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/NAME");
            Assert.Equal("Photos", objResult.SelectSingleNode("SECTIONCOLLECTION/SECTION/NAME").InnerText);
            // Two names remain because C fails MARKEDASDELETED = 0, and ASC on NAME puts A before
            // B despite the order of creation.
            Assert.Equal(2, objNames.Count);
            Assert.Equal("A", objNames[0].InnerText);
            Assert.Equal("B", objNames[1].InnerText);
        }

        [Fact]
        public void AnEntityIsUpdatedRelatedUnrelatedAndDeleted()
        {
            // Both creates run in one queue, so both ids are read from the same returned document.
            XmlDocument objQueue = Execute(1, Op("ENTITY", "CREATEDATA", "INPUTXML", "<SECTION><NAME>Old</NAME><ASSETCOUNTINSECTION>2</ASSETCOUNTINSECTION></SECTION>"),
                Op("ENTITY", "CREATEDATA", "INPUTXML", "<DIGITALASSET><NAME>Logo</NAME></DIGITALASSET>"));
            string strSectionID = objQueue.SelectSingleNode("//SECTION/SECTIONID").InnerText;
            string strAssetID = objQueue.SelectSingleNode("//DIGITALASSET/DIGITALASSETID").InnerText;

            // ASSETCOUNTINSECTION+1 is evaluated against the stored value, giving 2 + 1 = 3 below.
            // The relation element links the asset in the same update.
            Execute(1, Op("ENTITY", "UPDATE", "INPUTXML", "<SECTION MODIFIED='TRUE'><SECTIONID>" + strSectionID + "</SECTIONID><NAME>New</NAME>" +
                "<ASSETCOUNTINSECTION>ASSETCOUNTINSECTION+1</ASSETCOUNTINSECTION><SECTION_DIGITALASSET TYPE='RELATION'>" + strAssetID + "</SECTION_DIGITALASSET></SECTION>"));
            XmlDocument objFound = FindSection(1, "SECTIONID", strSectionID, false);
            Assert.Equal("New", objFound.SelectSingleNode("//SECTION/NAME").InnerText);
            Assert.Equal("3", objFound.SelectSingleNode("//SECTION/ASSETCOUNTINSECTION").InnerText);
            Assert.Equal(strAssetID, objFound.SelectSingleNode("//SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID").InnerText);

            // REMOVEASSOCIATIONS takes the container id, the contained id and the relationship
            // name, and drops that one SECTION_DIGITALASSET link.
            Execute(1, Op("RELATION", "REMOVEASSOCIATIONS", "CONTAINERID", strSectionID, "CONTAINSID", strAssetID, "RELATIONSHIPNAME", "SECTION_DIGITALASSET"));
            Assert.Null(FindSection(1, "SECTIONID", strSectionID, false).SelectSingleNode("//SECTION_DIGITALASSET"));

            // DELETE takes the type name along with the id.
            Execute(1, Op("ENTITY", "DELETE", "ENTITYID", strSectionID, "ENTITYTYPENAME", "SECTION"));
            Assert.Null(FindSection(1, "SECTIONID", strSectionID, false).SelectSingleNode("//SECTION"));
        }

        [Fact]
        public void AFlatSearchComesBackInItsSortOrderOnAFieldOfTheDataModelOnly()
        {
            // The GUID prefix lets STARTSWITH match only the two sections made here.
            string strName = Guid.NewGuid().ToString("N"), strResult = null;
            Execute(1, Op("ENTITY", "CREATEDATA", "INPUTXML", "<SECTION><NAME>" + strName + "A</NAME></SECTION>"), Op("ENTITY", "CREATEDATA", "INPUTXML", "<SECTION><NAME>" + strName + "B</NAME></SECTION>"));
            // {0} is the sort column, filled by string.Format: first the real field NAME, then a
            // text that is not a field name.
            string strSearch = "<SEARCH><TARGETOBJECT>SECTION</TARGETOBJECT><SORTCOLUMN>{0}</SORTCOLUMN><SORTORDER>DESC</SORTORDER><FILTERLIST><FILTER><FIELDNAME>NAME</FIELDNAME>" +
                "<OPERATOR>STARTSWITH</OPERATOR><FIELDVALUE>" + strName + "</FIELDVALUE><NAVIGATIONPATH>SECTION</NAVIGATIONPATH></FILTER></FILTERLIST></SEARCH>";

            // DESC on NAME must put B before A.
            Assert.Null(new OMInterface(1, "English", Tenant).GetData(string.Format(strSearch, "NAME"), null, ref strResult));
            XmlNodeList objNames = new XmlDocument { InnerXml = strResult }.SelectNodes("SECTIONCOLLECTION/SECTION/NAME");
            Assert.Equal(strName + "B", objNames[0].InnerText);
            Assert.Equal(strName + "A", objNames[1].InnerText);
            // A sort column has to name a field of the data model. Any other text is refused with
            // an error message instead of a result.
            Assert.Contains("is not in the data model", new OMInterface(1, "English", Tenant).GetData(string.Format(strSearch, "NAME\" DESC; --"), null, ref strResult));
        }

        [Fact]
        public void AnAuthorizedSearchLeavesOutObjectsTheUserHasNoRightsOn()
        {
            string strSectionID = Execute(1, Op("ENTITY", "CREATEDATA", "INPUTXML", "<SECTION><NAME>Private</NAME></SECTION>")).SelectSingleNode("//SECTIONID").InnerText;
            // The access control list grants READ to accessor 101 alone; 202 has no entry.
            Execute(1, Op("AUTHORIZATION", "CREATE", "INPUTXML", "<AUTHORIZATION><OBJECTINSTANCE><OBJECTID>" + strSectionID + "</OBJECTID><OBJECTTYPE>ENTITY</OBJECTTYPE>" +
                "<OBJECTTYPENAME>SECTION</OBJECTTYPENAME><ACCESSCONTROLLIST><ACCESSCONTROLENTRY><PRIVILEGENAME>READ</PRIVILEGENAME><ACCESSORTYPE>USER</ACCESSORTYPE>" +
                "<ACCESSORID>101</ACCESSORID></ACCESSCONTROLENTRY></ACCESSCONTROLLIST></OBJECTINSTANCE></AUTHORIZATION>"));

            // Both searches use the same id with authorization on, yet only 101 sees the section.
            Assert.NotNull(FindSection(101, "SECTIONID", strSectionID, true).SelectSingleNode("//SECTION"));
            Assert.Null(FindSection(202, "SECTIONID", strSectionID, true).SelectSingleNode("//SECTION"));
        }

        [Fact]
        public void TheFilesOfEachFilesystemOfAnEntityAreStoredAndComeBackWithTheirDescriptionAndSize()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "om" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(strPath, "twelve bytes");
            // StrFile is a closing fragment. It ends the FIELDNAME opened just before it and then
            // closes FILE and FILESYSTEM, so one string serves both ORIGINALFILE and PREVIEWFILE.
            string strFile = "</FIELDNAME><NAME>layout.txt</NAME><PATH>" + strPath + "</PATH></FILE></FILESYSTEM>";
            // The new FORMATID goes into the ObjectID attribute, and the two FILE elements name
            // the fields whose files GetFiles fills in.
            string strFilesXML = "<FILESYSTEM ObjectID='" + Execute(1, Op("ENTITY", "CREATEDATA", "INPUTXML", "<FORMAT><FORMATNAME>Two files</FORMATNAME><FILESYSTEM><FILE><FIELDNAME>ORIGINALFILE" +
                strFile + "<FILESYSTEM><FILE><FIELDNAME>PREVIEWFILE" + strFile + "</FORMAT>")).SelectSingleNode("//FORMATID").InnerText +
                "'><FILE><FIELDNAME>ORIGINALFILE</FIELDNAME></FILE><FILE><FIELDNAME>PREVIEWFILE</FIELDNAME></FILE></FILESYSTEM>";

            Assert.Null(new OMInterface(1, "English", Tenant).GetFiles(ref strFilesXML));
            XmlDocument objFiles = new XmlDocument();
            objFiles.LoadXml(strFilesXML);
            // "twelve bytes" is 12 characters, and File.WriteAllText writes it as UTF-8 without a
            // byte order mark, so each of the two files reports 12.
            Assert.Equal(new[] { "12", "12" }, objFiles.SelectNodes("FILESYSTEM/FILE/FILESIZE").Cast<XmlNode>().Select(objSize => objSize.InnerText));
            // No description was given at create, so DESCRIPTION comes back present but empty.
            Assert.Equal(new[] { "", "" }, objFiles.SelectNodes("FILESYSTEM/FILE/DESCRIPTION").Cast<XmlNode>().Select(objDescription => objDescription.InnerText));
        }

        [Fact]
        public void AnUnknownEntityComesBackAsErrorXmlAndTheQueueIsRolledBack()
        {
            string strName = Guid.NewGuid().ToString("N");
            // Both operations share one queue and so succeed or fail as one unit.
            OperationQueue objQueue = new OperationQueue(true);
            objQueue.AddOperation(Op("ENTITY", "CREATEDATA", "INPUTXML", "<SECTION><NAME>" + strName + "</NAME></SECTION>"));
            // NOSUCHENTITY is not a type of the data model, so this second operation fails after
            // the first.
            objQueue.AddOperation(Op("ENTITY", "CREATEDATA", "INPUTXML", "<NOSUCHENTITY><NAME>x</NAME></NOSUCHENTITY>"));
            string strQueue = objQueue.Xml;

            // On failure Execute returns error XML instead of null.
            string strError = new OMInterface(1, "English", Tenant).Execute(ref strQueue);

            XmlDocument objError = new XmlDocument();
            objError.LoadXml(strError);
            Assert.Equal("ENTITY_TYPE_NOT_FOUND", objError.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE").InnerText);
            // The final true makes the comparison ignore case.
            Assert.Equal("ERROR", objError.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE").InnerText, true);
            // The section from the first operation is gone too, so the failure rolled back the
            // whole queue.
            Assert.Null(FindSection(1, "NAME", strName, false).SelectSingleNode("//SECTION"));
        }
    }
}
