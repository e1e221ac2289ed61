/*
 * Reads, lists, creates and deletes XPDL package definitions and the workflow processes inside
 * them for the current tenant. The getters fetch a stored XPDL node through GetXPDL, by ID or by
 * name, and pick one of three things from it: the Package, one current-version WorkflowProcess, or
 * the WorkflowProcesses element. They run it through Get_PackageXSLT.xslt and hand the result back
 * in an out string. Listing goes through NSearch. Creation transforms the input PACKAGE with
 * Set_PackageXSLT.xslt and submits an ENTITY CREATEDATA operation through OMInterface. Deletion
 * checks IsObjectReferenced, submits ENTITY DELETE, then evicts tenant-keyed cache entries. Each
 * public method returns null on success or serialized ALError XML, and logs only caught
 * exceptions.
 */
#region NAMESPACES

using System;
using System.Resources;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl; //to use XslCompiledTransform class.
using System.Text; //to use StringBuilder class.
using System.IO; //to use MemoryStream class..
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;

#endregion
namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        private XmlSchemas obj_XmlSchema;
        private bool m_SetBaselineForCreateDeliverable;

        /// <summary>
        /// Builds an XPath string literal that matches the given value exactly.
        /// </summary>
        private static string ToProcessXPathLiteral(string value)
        {
            // A null value is treated as empty, so it yields the literal '' and matches only an
            // attribute whose value is the empty string.
            if (value == null)
                value = string.Empty;
            // XPath 1.0 string literals have no escape syntax, so the quote character must not
            // occur inside them. With no apostrophe present the value is wrapped in single quotes,
            // e.g. Invoice becomes 'Invoice'.
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            // A value with an apostrophe but no double quote is wrapped in double quotes instead,
            // e.g. O'Brien becomes "O'Brien".
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            // When both quote kinds occur, each apostrophe is split out as a double-quoted piece
            // joined with concat. Tracing a'b"c: the Replace gives a',"'",'b"c, and wrapping gives
            // concat('a',"'",'b"c'), which XPath evaluates back to the original text.
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Gets the package definition xml having the given package definition id.
        /// </summary>
        /// <param name="PackageDefinitionID">Requires the PackageDefinitionID
        /// of PackageDefinition to be returned.</param>
        /// <param name="PackageDefinitionXML">Contains the PackageDefinitionXML
        /// having the given package definition id.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string GetPackageDefinitionByID(ulong PackageDefinitionID,
											   out string PackageDefinitionXML)
        {
            // A null errorXML is the success signal returned to the caller. Every failure branch
            // below replaces it with serialized ALError XML.
            string errorXML = null;
            XslCompiledTransform obj_Xsl = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_TempNode = null;
            string installDir = null;
            StringBuilder obj_StringBuilder = null;
            StringBuilder obj_Sb = null;
            Stream mstream = null;
            StreamReader sr = null;
            ALError obj_ALError = null;

            try
            {
                // Two builders are used: obj_StringBuilder forms the stylesheet path, and obj_Sb
                // forms the context text attached to any error.
                obj_StringBuilder = new StringBuilder();
                obj_Sb = new StringBuilder();
                // A new stylesheet object is created and loaded on each call, so changes to the
                // XSLT file on disk take effect on the next call without any cached copy.
                obj_Xsl = new XslCompiledTransform();
                mstream = new MemoryStream();

                // The path is formed by plain concatenation, so the installation directory must
                // already end with a directory separator for the stylesheet file to be found.
                installDir = ALCommon.GetInstallationDir();
                obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt",
                                                installDir);
                // The stylesheet is loaded before the XPDL lookup. A missing or invalid XSLT file
                // therefore throws into the catch, and the caller gets an ObjectNotFound exception
                // error instead of a result.
                obj_Xsl.Load(obj_StringBuilder.ToString());

                // The numeric ID is passed as its decimal text, e.g. 42 becomes "42", with the
                // "ID" mode telling GetXPDL which key to match. GetXPDL reports failure through
                // its returned error XML and yields the node through the out parameter.
                errorXML = GetXPDL(PackageDefinitionID.ToString(), "ID",
                                    out obj_TempNode);
                // Only a node with no error continues. If GetXPDL returned an error, the else
                // branch keeps that error XML unchanged instead of building a new one.
                if (obj_TempNode != null && errorXML == null)
                {
                    // The relative path selects a child element named Package, so the node from
                    // GetXPDL is a container whose child is the XPDL Package root. A container
                    // without that child gets the "no package node" error.
                    obj_XMLNode = obj_TempNode.SelectSingleNode("Package");
                    if (obj_XMLNode != null)
                    {
                        // The transform is fed only the Package node and writes its output into
                        // the memory stream. Its output shape comes entirely from
                        // Get_PackageXSLT.xslt.
                        obj_Xsl.Transform((IXPathNavigable)obj_XMLNode, null, mstream);
                        // The stream is rewound after writing. Otherwise ReadToEnd would start at
                        // the end of the transform output and return an empty string.
                        mstream.Position = 0;
                        sr = new StreamReader(mstream);

                        PackageDefinitionXML = sr.ReadToEnd();
                        mstream.Flush();
                        // Closing the reader also closes the underlying memory stream, after its
                        // content has been copied into the out string.
                        sr.Close();
                    }
                    else
                    {
                        // The error context records the key that was looked up, e.g.
                        // "PackageDefinitionID = 42".
                        obj_Sb.AppendFormat("PackageDefinitionID = {0}",
                                                        PackageDefinitionID);
                        // A Message-type error with no exception attached, reported as
                        // ObjectNotFound because the XPDL exists but lacks its Package child.
                        obj_ALError = new ALError(ErrorCodes.ObjectNotFound,
                            "There is no package node in the given XPDL file.",
                            ErrorObjectType.Generic, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                        PackageDefinitionXML = null;
                    }
                }
                else
                {
                    // Reached when GetXPDL gave no node or gave an error. The out parameter must
                    // still be assigned on this path.
                    PackageDefinitionXML = null;
                    obj_Sb.AppendFormat("PackageDefinitionID = {0}",
                                        PackageDefinitionID);
                    // errorXML is null here only when GetXPDL returned neither a node nor an
                    // error. That case is reported as FileNotFound; a real GetXPDL error passes
                    // through as is.
                    if (errorXML == null)
                    {
                        obj_ALError = new ALError(ErrorCodes.FileNotFound,
                            "XPDL file for the given package definition id not found.",
                            ErrorObjectType.Generic, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                // The out parameter is set to null on the exception path too, since C# requires it
                // to be assigned before any return.
                PackageDefinitionXML = null;
                obj_Sb.AppendFormat("PackageDefinitionID = {0}",
                                    PackageDefinitionID);
                // Every exception is reported as ObjectNotFound with ErrorType.Exception, with the
                // exception object attached to the ALError.
                obj_ALError = new ALError(ErrorCodes.ObjectNotFound,
                    "Exception while getting Package definition with the given package definition id.",
                    ErrorObjectType.Generic, "Entity", ErrorType.Exception, excep,
                    obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                // Only the exception path writes to the tenant's error log. Not-found results are
                // returned to the caller without logging.
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Gets the package definition xml having the given package definition name.
        /// </summary>
        /// <param name="PackageDefinitionName">Requires the PackageDefinitionName
        /// of PackageDefinition to be returned.</param>
        /// <param name="PackageDefinitionXML">Contains the PackageDefinitionXML
        /// having the given package definition name.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string GetPackageDefinitionByName(string PackageDefinitionName,
                                                 out string PackageDefinitionXML)
        {
            string errorXML = null;
            XslCompiledTransform obj_Xsl = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_TempNode = null;
            string installDir = null;
            StringBuilder obj_StringBuilder = null;
            StringBuilder obj_Sb = null;
            Stream mstream = null;
            StreamReader sr = null;
            ALError obj_ALError = null;

            try
            {
                // The builder capacities are only initial sizes and grow as needed; they do not
                // limit the length of the path or of the error context.
                obj_StringBuilder = new StringBuilder(100);
                obj_Sb = new StringBuilder(50);
                obj_Xsl = new XslCompiledTransform();
                mstream = new MemoryStream();

                installDir = ALCommon.GetInstallationDir();
                obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt",
                                                installDir);
                obj_Xsl.Load(obj_StringBuilder.ToString());

                // The name is passed unchanged with the "Name" mode. Here obj_XMLNode receives the
                // container and obj_TempNode the Package, the reverse of how the ID variant uses
                // the two variables.
                errorXML = GetXPDL(PackageDefinitionName, "Name",
                                    out obj_XMLNode);
                if (obj_XMLNode != null && errorXML == null)
                {
                    // As in the ID variant, the Package element must be a direct child of the
                    // container returned by GetXPDL.
                    obj_TempNode = obj_XMLNode.SelectSingleNode("Package");
                    if (obj_TempNode != null)
                    {
                        // The same Get_PackageXSLT.xslt used by the ID variant shapes this output,
                        // so both package getters return XML of the same form for the same
                        // package.
                        obj_Xsl.Transform((IXPathNavigable)obj_TempNode, null,
                                            mstream);
                        mstream.Position = 0;
                        sr = new StreamReader(mstream);
                        PackageDefinitionXML = sr.ReadToEnd();
                        mstream.Flush();
                        sr.Close();
                    }
                    else
                    {
                        // The context text carries the requested name verbatim, e.g.
                        // "PackageDefinitionName = Orders", so the caller can tell which lookup
                        // failed.
                        obj_Sb.AppendFormat("PackageDefinitionName = {0}",
                                            PackageDefinitionName);
                        PackageDefinitionXML = null;
                        obj_ALError = new ALError(ErrorCodes.ObjectNotFound,
                            "There is no package node in the given XPDL file.",
                            ErrorObjectType.Generic, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                else
                {
                    obj_Sb.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                    PackageDefinitionXML = null;
                    // A GetXPDL error is returned unchanged. Only the case with no node and no
                    // error is turned into a FileNotFound error.
                    if (errorXML == null)
                    {
                        obj_ALError = new ALError(ErrorCodes.FileNotFound,
                            "XPDL file for the given package definition name not found.",
                            ErrorObjectType.Generic, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                PackageDefinitionXML = null;
                obj_Sb.AppendFormat("PackageDefinitionName = {0}",
                                    PackageDefinitionName);
                // The exception path reports ObjectNotFound with the exception attached, and the
                // context text holds the requested name.
                obj_ALError = new ALError(ErrorCodes.ObjectNotFound,
                    "Package definition with the given package definition name read failed.",
                    ErrorObjectType.Generic, "Entity", ErrorType.Exception, excep,
                    obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Gets the process definitionxml having the given package definition id
        /// and process definition id.
        /// </summary>
        /// <param name="PackageDefinitionID">Requires the PackageDefinitionID
        /// of PackageDefinition to be returned.</param>
        /// <param name="ProcessDefinitionID">Requires the ProcessDefinitionID
        /// of ProcessDefinition to be returned.</param>
        /// <param name="ProcessDefinitionXML">Contains the ProcessDefinitionXML
        /// having the given package definition id and process definition id.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string GetProcessDefinitionByID(ulong PackageDefinitionID,
                                               string ProcessDefinitionID,
                                               out string ProcessDefinitionXML)
        {
            // ProcessDefinitionID is a string rather than a number, so it is matched as text
            // against the Id attribute of the process element.
            string errorXML = null;
            XslCompiledTransform obj_Xsl = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_TempNode = null;
            string installDir = null;
            string strXpath = null;
            StringBuilder obj_StringBuilder = null;
            StringBuilder obj_Sb = null;
            Stream mstream = null;
            StreamReader sr = null;
            ALError obj_ALError = null;

            try
            {
                obj_StringBuilder = new StringBuilder(100);
                obj_Sb = new StringBuilder(50);
                obj_Xsl = new XslCompiledTransform();
                mstream = new MemoryStream();

                installDir = ALCommon.GetInstallationDir();
                obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt",
                                                installDir);
                obj_Xsl.Load(obj_StringBuilder.ToString());

                // The package is located by its numeric ID exactly as in GetPackageDefinitionByID.
                // The process is then searched only inside that package's XPDL.
                errorXML = GetXPDL(PackageDefinitionID.ToString(), "ID",
                                    out obj_TempNode);
                // A missing node or a GetXPDL error both skip the process search and fall to the
                // else branch.
                if (obj_TempNode != null && errorXML == null)
                {
                    // Fetch the process by its id, not by its name.
                    strXpath = "Package/WorkflowProcesses/WorkflowProcess[@Id = " + ToProcessXPathLiteral(ProcessDefinitionID)
                        + " and @CurrentVersion='Yes']";

                    // SelectSingleNode returns the first match in document order. If several
                    // current-version processes shared the same Id, only the first would be
                    // returned.
                    obj_XMLNode = obj_TempNode.SelectSingleNode(strXpath);
                    if (obj_XMLNode != null)
                    {
                        // The same package stylesheet is applied, but its input here is a single
                        // WorkflowProcess node rather than the whole Package.
                        obj_Xsl.Transform((IXPathNavigable)obj_XMLNode, null, mstream);
                        mstream.Position = 0;
                        sr = new StreamReader(mstream);

                        ProcessDefinitionXML = sr.ReadToEnd();
                        mstream.Flush();
                        sr.Close();
                    }
                    else
                    {
                        // Reached when the package exists but holds no WorkflowProcess with that
                        // Id whose CurrentVersion attribute is exactly Yes. A process that exists
                        // only in older versions lands here too.
                        ProcessDefinitionXML = null;
                        obj_Sb.AppendFormat(
                            "PackageDefinitionID = {0},ProcessDefinitionID = {1}",
                            PackageDefinitionID, ProcessDefinitionID);
                        // The process getters use ErrorObjectType.Fixed with ProcessNodeNotFound,
                        // while the package getters use ErrorObjectType.Generic.
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                            "Process node with the given process id not found.",
                            ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                else
                {
                    ProcessDefinitionXML = null;
                    obj_Sb.AppendFormat(
                        "PackageDefinitionID = {0},ProcessDefinitionID = {1}",
                        PackageDefinitionID, ProcessDefinitionID);
                    // Even a missing XPDL file is reported with ProcessNodeNotFound here, unlike
                    // the package getters, which use FileNotFound for that case.
                    if (errorXML == null)
                    {
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                            "XPDL file for the given package definition id not found.",
                            ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                ProcessDefinitionXML = null;
                obj_Sb.AppendFormat(
                    "PackageDefinitionID = {0},ProcessDefinitionID = {1}",
                    PackageDefinitionID, ProcessDefinitionID);
                // Exceptions are reported as ProcessNodeNotFound with the exception attached, and
                // the context text includes both the package ID and the process ID.
                obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                    "Process definition with the given package definition id and process definitionid read failed.",
                    ErrorObjectType.Fixed, "Entity", ErrorType.Exception, excep,
                    obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Gets the process definitionxml having the given package definition name
        /// and process definition name.
        /// </summary>
        /// <param name="PackageDefinitionName">Requires the PackageDefinitionName
        /// of PackageDefinition to be returned.</param>
        /// <param name="ProcessDefinitionName">Requires the ProcessDefinitionName
        /// of ProcessDefinition to be returned.</param>
        /// <param name="ProcessDefinitionXML">Contains the ProcessDefinitionXML
        /// having the given package definition name and process definition name.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string GetProcessDefinitionByName(string PackageDefinitionName,
                                                 string ProcessDefinitionName,
                                                 out string ProcessDefinitionXML)
        {
            string errorXML = null;
            XslCompiledTransform obj_Xsl = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_TempNode = null;
            string installDir = null;
            string strXpath = null;
            StringBuilder obj_StringBuilder = null;
            StringBuilder obj_Sb = null;
            Stream mstream = null;
            StreamReader sr = null;
            ALError obj_ALError = null;

            try
            {
                obj_StringBuilder = new StringBuilder();
                obj_Sb = new StringBuilder();
                obj_Xsl = new XslCompiledTransform();
                mstream = new MemoryStream();

                installDir = ALCommon.GetInstallationDir();
                obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", installDir);
                obj_Xsl.Load(obj_StringBuilder.ToString());

                // The package is found by name first. The process name is then matched inside that
                // package only, so equal process names in other packages do not interfere.
                errorXML = GetXPDL(PackageDefinitionName, "Name", out obj_XMLNode);
                if (obj_XMLNode != null && errorXML == null)
                {
                    // XPath equality is exact and case-sensitive. For the name Leave's Approval
                    // the predicate becomes [@Name = "Leave's Approval" and
                    // @CurrentVersion='Yes'].
                    strXpath = "Package/WorkflowProcesses/WorkflowProcess[@Name = " +
                                        ToProcessXPathLiteral(ProcessDefinitionName) + " and @CurrentVersion='Yes']";

                    // The first matching current-version process in document order is taken. If
                    // none matches, the else branch reports ProcessNodeNotFound.
                    obj_TempNode = obj_XMLNode.SelectSingleNode(strXpath);
                    if (obj_TempNode != null)
                    {
                        // Only the selected WorkflowProcess node goes through the stylesheet; the
                        // rest of the package is not part of the output.
                        obj_Xsl.Transform((IXPathNavigable)obj_TempNode, null, mstream);
                        mstream.Position = 0;
                        sr = new StreamReader(mstream);
                        ProcessDefinitionXML = sr.ReadToEnd();
                        mstream.Flush();
                        sr.Close();
                    }
                    else
                    {
                        ProcessDefinitionXML = null;
                        obj_Sb.AppendFormat("PackageDefinitionName = {0},ProcessDefinitionName = {1}",
                                            PackageDefinitionName, ProcessDefinitionName);
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                            "Process node with the given process name not found.",
                            ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                else
                {
                    ProcessDefinitionXML = null;
                    obj_Sb.AppendFormat("PackageDefinitionName = {0},ProcessDefinitionName = {1}",
                    PackageDefinitionName, ProcessDefinitionName);
                    // A GetXPDL error is kept as is. Only the case with no node and no error gets
                    // the "XPDL file ... not found" message.
                    if (errorXML == null)
                    {
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                            "XPDL file for the given package definition name not found.",
                            ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                ProcessDefinitionXML = null;
                obj_Sb.AppendFormat("PackageDefinitionName = {0},ProcessDefinitionName = {1}",
                                    PackageDefinitionName, ProcessDefinitionName);
                // The exception path logs and returns a ProcessNodeNotFound error that carries
                // both names as context.
                obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                    "Process definition with the given package definition name and process definition name read failed.",
                    ErrorObjectType.Fixed, "Entity", ErrorType.Exception, excep,
                    obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Gets the process definition list for the the given package definition id.
        /// </summary>
        /// <param name="PackageDefinitionID">Requires the PackageDefinitionID
        /// of PackageDefinition to be returned.</param>
        /// <param name="ProcessDefinitionListXML">Contains the ProcessDefinitionListXML
        /// for the given package definition id.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string GetProcessDefinitionList(ulong PackageDefinitionID,
                                               out string ProcessDefinitionListXML)
        {
            string errorXML = null;
            XslCompiledTransform obj_Xsl = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_TempNode = null;
            string installDir = null;
            StringBuilder obj_StringBuilder = null;
            StringBuilder obj_Sb = null;
            Stream mstream = null;
            StreamReader sr = null;
            ALError obj_ALError = null;

            try
            {
                obj_StringBuilder = new StringBuilder();
                obj_Sb = new StringBuilder();
                obj_Xsl = new XslCompiledTransform();
                mstream = new MemoryStream();

                installDir = ALCommon.GetInstallationDir();
                obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", installDir);
                obj_Xsl.Load(obj_StringBuilder.ToString());

                errorXML = GetXPDL(PackageDefinitionID.ToString(), "ID", out obj_TempNode);
                if (obj_TempNode != null && errorXML == null)
                {
                    // The whole WorkflowProcesses element goes to the stylesheet without the
                    // CurrentVersion filter the single-process getters apply. Any filtering of
                    // versions rests with Get_PackageXSLT.xslt.
                    obj_XMLNode = obj_TempNode.SelectSingleNode("Package/WorkflowProcesses");
                    if (obj_XMLNode != null)
                    {
                        // The output is the transformed WorkflowProcesses element, returned as one
                        // string rather than split into separate processes.
                        obj_Xsl.Transform((IXPathNavigable)obj_XMLNode, null, mstream);
                        mstream.Position = 0;
                        sr = new StreamReader(mstream);

                        ProcessDefinitionListXML = sr.ReadToEnd();
                        mstream.Flush();
                        mstream = null;
                    }
                    else
                    {
                        // Reached when the package's XPDL has no WorkflowProcesses element
                        // directly under Package.
                        ProcessDefinitionListXML = null;
                        obj_Sb.AppendFormat("PackageDefinitionID = {0}", PackageDefinitionID);
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                            "There is no WorkflowProcesses node in the given package.",
                            ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                else
                {
                    ProcessDefinitionListXML = null;
                    obj_Sb.AppendFormat("PackageDefinitionID = {0}", PackageDefinitionID);
                    // A GetXPDL error passes through unchanged. Only the case with no node and no
                    // error becomes a ProcessNodeNotFound error.
                    if (errorXML == null)
                    {
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                                        "XPDL file for the given package definition id not found.",
                                        ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                                        null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                ProcessDefinitionListXML = null;
                obj_Sb.AppendFormat("PackageDefinitionID = {0}", PackageDefinitionID);
                // The exception path reports ProcessNodeNotFound and logs it under the current
                // tenant.
                obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                    "Process definition with the given package definition id read failed.",
                    ErrorObjectType.Fixed, "Entity", ErrorType.Exception, excep,
                    obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Gets the process definition list for the the given package definition name.
        /// </summary>
        /// <param name="PackageDefinitionName">Requires the PackageDefinitionName
        /// of PackageDefinition to be returned.</param>
        /// <param name="ProcessDefinitionListXML">Contains the ProcessDefinitionListXML
        /// for the given package definition name.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string GetProcessDefinitionList(string PackageDefinitionName,
                                                out string ProcessDefinitionListXML)
        {
            string errorXML = null;
            XslCompiledTransform obj_Xsl = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_TempNode = null;
            string installDir = null;
            StringBuilder obj_StringBuilder = null;
            StringBuilder obj_Sb = null;
            Stream mstream = null;
            StreamReader sr = null;
            ALError obj_ALError = null;

            try
            {
                obj_StringBuilder = new StringBuilder();
                obj_Sb = new StringBuilder();
                obj_Xsl = new XslCompiledTransform();
                mstream = new MemoryStream();

                installDir = ALCommon.GetInstallationDir();
                obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", installDir);
                obj_Xsl.Load(obj_StringBuilder.ToString());

                errorXML = GetXPDL(PackageDefinitionName, "Name", out obj_TempNode);
                if (obj_TempNode != null && errorXML == null)
                {
                    // As in the ID overload, WorkflowProcesses must sit directly under the Package
                    // child of the returned container.
                    obj_XMLNode = obj_TempNode.SelectSingleNode("Package/WorkflowProcesses");
                    if (obj_XMLNode != null)
                    {
                        // The same package stylesheet shapes the list output, so both overloads
                        // return the same form for the same package.
                        obj_Xsl.Transform((IXPathNavigable)obj_XMLNode, null, mstream);
                        mstream.Position = 0;
                        sr = new StreamReader(mstream);
                        ProcessDefinitionListXML = sr.ReadToEnd();
                        mstream.Flush();
                        mstream = null;
                    }
                    else
                    {
                        ProcessDefinitionListXML = null;
                        obj_Sb.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                            "There is no WorkflowProcesses node in the given package.",
                            ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                else
                {
                    ProcessDefinitionListXML = null;
                    obj_Sb.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                    // Without a GetXPDL error, a missing node is reported with the "not found by
                    // name" message under ProcessNodeNotFound.
                    if (errorXML == null)
                    {
                        obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                            "XPDL file for the given package definition name not found.",
                            ErrorObjectType.Fixed, "Entity", ErrorType.Message,
                            null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                ProcessDefinitionListXML = null;
                obj_Sb.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                // The exception path reports ProcessNodeNotFound with the package name as context.
                obj_ALError = new ALError(ErrorCodes.ProcessNodeNotFound,
                    "Process definition with the given package definition name read failed.",
                    ErrorObjectType.Fixed, "Entity", ErrorType.Exception, excep,
                    obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Gset the package definition list for the the given flag. If the flag is
        /// set then get the xpdl with the list of package definitions else get the
        /// list of Package Definitions.
        /// </summary>
        /// <param name="XPDLRequired">A flag to determine weather to get list of
        /// package definitions or xpdl along with the list of package definitions.</param>
        /// <param name="PackageDefinitionListXML">Contains the PackageDefinitionListXML
        /// with Package defnitiona and xpdl if the XPDLRequired is set to Y else list
        /// of package definitions</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string GetPackageDefinitionList(bool XPDLRequired,
                                               out string PackageDefinitionListXML)
        {
            // Builds an NSearch query for every package definition. With XPDLRequired set, each
            // returned XPDLFILE is then rewritten in place through the package stylesheet.
            string errorXML = null;
            XmlDocument obj_PackageXMLDoc = null;
            XmlDocument obj_PackageDefXMLDoc = null;
            XmlDocument obj_PackageDefXMLDoc1 = null;
            XmlElement obj_RootElement = null;
            XmlElement obj_Element1 = null;
            XmlElement obj_Element2 = null;
            XmlNodeList obj_XmlNodeList = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_TempXMLNode = null;
            XmlAttribute obj_XmlAttribute = null;
            XmlAttribute obj_XmlAttribute1 = null;
            string strXMLOut = null;
            string attribute = null;
            string strPackageXML = null;
            ALError obj_ALError = null;
            XslCompiledTransform obj_Xsl = null;
            Stream mstream = null;
            StreamReader sr = null;
            string installDir = null;
            StringBuilder obj_StringBuilder = null;

            try
            {
                obj_PackageXMLDoc = new XmlDocument();
                obj_PackageDefXMLDoc = new XmlDocument();
                obj_PackageDefXMLDoc1 = new XmlDocument();
                obj_Xsl = new XslCompiledTransform();
                obj_StringBuilder = new StringBuilder();

                // The query root is <PACKAGEDEFINITION Type="TARGETENTITY"
                // TargetEntityType="ENTITY">. It is created by obj_PackageDefXMLDoc but attached
                // to that document only after its children are added.
                obj_RootElement = obj_PackageDefXMLDoc.CreateElement("PACKAGEDEFINITION");

                obj_XmlAttribute = obj_PackageDefXMLDoc.CreateAttribute("Type");
                obj_XmlAttribute.Value = "TARGETENTITY";
                obj_XmlAttribute1 = obj_PackageDefXMLDoc.CreateAttribute("TargetEntityType");
                obj_XmlAttribute1.Value = "ENTITY";

                obj_RootElement.Attributes.Append(obj_XmlAttribute);
                obj_RootElement.Attributes.Append(obj_XmlAttribute1);

                //if XPDL File is required then PACKAGEDEFINITIONID and PACKAGENAME elements
                //won't be added in input XML for NSearch
                if (!XPDLRequired)
                {
                    // Without XPDL the query becomes <PACKAGEDEFINITION
                    // ...><PACKAGEDEFINITIONID/><PACKAGENAME/></PACKAGEDEFINITION>, naming the two
                    // fields to return. With XPDL the root has no child elements.
                    obj_Element1 = obj_PackageDefXMLDoc.CreateElement("PACKAGEDEFINITIONID");
                    obj_RootElement.AppendChild(obj_Element1);
                    obj_Element2 = obj_PackageDefXMLDoc.CreateElement("PACKAGENAME");
                    obj_RootElement.AppendChild(obj_Element2);
                }
                // The root is appended last, so the query's OuterXml holds the finished element
                // with its attributes and any child elements.
                obj_PackageDefXMLDoc.AppendChild(obj_RootElement);

                // The filter built from three null arguments is NSearch's first argument. NSearch
                // fills strXMLOut through the ref parameter when it succeeds.
                attribute = CreateFilterXML(null, null, null);
                errorXML = NSearch(attribute, obj_PackageDefXMLDoc.OuterXml, ref strXMLOut);
                // A search error is rewrapped by PrepareErrorXML as ObjectNotFound with
                // ErrorObjectType.Generic, and the out list is set to null.
                if (errorXML != null)
                {
                    PackageDefinitionListXML = null;
                    errorXML = PrepareErrorXML(errorXML, ErrorCodes.ObjectNotFound,
                                                ErrorObjectType.Generic);
                }
                else
                {
                    if (XPDLRequired)
                    {
                        // The stylesheet is loaded only in this branch, so a plain name and ID
                        // listing never reads the XSLT file.
                        installDir = ALCommon.GetInstallationDir();
                        obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt",
                                                        installDir);
                        obj_Xsl.Load(obj_StringBuilder.ToString());

                        obj_PackageXMLDoc.LoadXml(strXMLOut);
                        // The descendant axis from the document node finds every XPDLFILE element
                        // at any depth in the search result, one per returned package.
                        obj_XmlNodeList = obj_PackageXMLDoc.SelectNodes("descendant::XPDLFILE");
                        foreach (XmlNode obj_ChildNode in obj_XmlNodeList)
                        {
                            // Each XPDLFILE is expected to hold the raw XPDL with Package as a
                            // direct child.
                            obj_XMLNode = obj_ChildNode.SelectSingleNode("Package");
                            if (obj_XMLNode != null)
                            {
                                // A new memory stream is made for each file because the previous
                                // one is dropped after reading. Each transform output therefore
                                // starts at position zero.
                                mstream = new MemoryStream();
                                obj_Xsl.Transform((IXPathNavigable)obj_XMLNode, null, mstream);
                                mstream.Position = 0;
                                sr = new StreamReader(mstream);
                                strPackageXML = sr.ReadToEnd();
                                mstream.Flush();
                                mstream = null;
                            }
                            // strPackageXML is set only for a file with a Package node, so a
                            // file without one skips this block.
                            if (obj_XMLNode != null && strPackageXML != null)
                            {
                                // obj_PackageDefXMLDoc1 is reloaded on each pass. The transform
                                // output's PACKAGEDEFINITION root must be present, or the InnerXml
                                // access throws into the catch.
                                obj_PackageDefXMLDoc1.LoadXml(strPackageXML);
                                obj_TempXMLNode = obj_PackageDefXMLDoc1.SelectSingleNode("PACKAGEDEFINITION");
                                strPackageXML = obj_TempXMLNode.InnerXml;
                                // The raw Package is removed, and then setting InnerXml replaces
                                // whatever children remain. For example <XPDLFILE><Package
                                // .../></XPDLFILE> ends up holding the children of the transformed
                                // PACKAGEDEFINITION.
                                obj_ChildNode.RemoveChild(obj_XMLNode);
                                obj_ChildNode.InnerXml = strPackageXML;
                            }
                        }
                        // The search result document, now with each rewritten XPDLFILE, is
                        // serialized as the list.
                        PackageDefinitionListXML = obj_PackageXMLDoc.OuterXml;
                    }
                    else
                    {
                        // Without XPDL the NSearch output is returned as received, with no parsing
                        // or transform.
                        PackageDefinitionListXML = strXMLOut;
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                PackageDefinitionListXML = null;
                // The exception error carries no context string, because the method has no key to
                // report.
                obj_ALError = new ALError(ErrorCodes.ObjectNotFound,
                                "Exception while getting package definition list.",
                                ErrorObjectType.Generic, "Entity", ErrorType.Exception,
                                excep, null);
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Create the package definition.
        /// </summary>
        /// <param name="InputXML">Requires the InputXML for creating xpdl for
        /// the package definition. It will contain the package name, description
        /// and xpdl.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string CreatePackageDefinition(ref string InputXML)
        {
            // On success the caller's InputXML is replaced with the PACKAGEDEFINITION returned by
            // the create operation. On failure it is left as passed in.
            string errorXML = null;
            XmlDocument obj_PackageXMLDoc = null;
            XmlDocument obj_InputXML = null;
            XmlNode obj_XMLNode = null;
            XmlNode obj_PackageNode = null;
            XmlNode obj_TempNode = null;
            OMInterface obj_OMInterface = null;
            OperationQueue obj_OperationQueue = null;
            Operation obj_Operation = null;
            string strInputXML = null;
            string strPackageXML = null;
            ALError obj_ALError = null;
            XslCompiledTransform obj_Xsl = null;
            StringBuilder obj_StringBuilder = null;
            Stream mstream = null;
            StreamReader sr = null;
            string installDir = null;

            try
            {
                obj_PackageXMLDoc = new XmlDocument();
                obj_InputXML = new XmlDocument();
                obj_StringBuilder = new StringBuilder();
                obj_Xsl = new XslCompiledTransform();
                mstream = new MemoryStream();

                // The input must pass ValidatePackageInputXML first. A validation error is
                // returned unchanged, and nothing is transformed or submitted.
                errorXML = ValidatePackageInputXML(InputXML);
                if (errorXML == null)
                {
                    installDir = ALCommon.GetInstallationDir();
                    // Creation uses Set_PackageXSLT.xslt, while the getters use
                    // Get_PackageXSLT.xslt. Input and output XML are translated by separate
                    // stylesheets.
                    obj_StringBuilder.AppendFormat("{0}XSLT\\ProcessDesigner\\Set_PackageXSLT.xslt",
                                                   installDir);
                    obj_Xsl.Load(obj_StringBuilder.ToString());

                    obj_InputXML.LoadXml(InputXML);
                    // The input's package content is the upper-case PACKAGE element under
                    // PACKAGEDEFINITION/XPDLFILE. Without it, the else branch reports
                    // CreateDataError with the full input as context.
                    obj_PackageNode = obj_InputXML.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE/PACKAGE");
                    if (obj_PackageNode != null)
                    {
                        obj_Xsl.Transform((IXPathNavigable)obj_PackageNode, null, mstream);
                        mstream.Position = 0;
                        sr = new StreamReader(mstream);
                        strPackageXML = sr.ReadToEnd();
                        mstream.Flush();
                        mstream = null;

                        // The stylesheet output must have a root element named Package. Otherwise
                        // obj_PackageNode is null, the next line throws, and the catch reports
                        // CreateDataError.
                        obj_PackageXMLDoc.LoadXml(strPackageXML);
                        obj_PackageNode = obj_PackageXMLDoc.SelectSingleNode("Package");
                        strPackageXML = obj_PackageNode.OuterXml;

                        // Setting InnerXml swaps the input PACKAGE for the transformed Package
                        // inside XPDLFILE. Other children of PACKAGEDEFINITION, such as the name
                        // and description, stay as given.
                        obj_TempNode = obj_InputXML.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE");
                        obj_TempNode.InnerXml = strPackageXML;

                        // A single ENTITY CREATEDATA operation carries the whole rewritten input
                        // document as its INPUTXML parameter, and the queue's Xml is the request
                        // text sent to OMInterface.
                        obj_OperationQueue = new OperationQueue(false);
                        obj_Operation = new Operation("ENTITY", "CREATEDATA");
                        obj_Operation.AddParameter("INPUTXML", obj_InputXML.OuterXml);
                        obj_OperationQueue.AddOperation(obj_Operation);
                        strInputXML = obj_OperationQueue.Xml;

                        // OMInterface runs with the user, language and tenant of this instance.
                        // Execute replaces strInputXML with its response when it succeeds.
                        obj_OMInterface = new OMInterface(base.UserID,
                                    base.CurrentLanguage, base.TenantName);
                        errorXML = obj_OMInterface.Execute(ref strInputXML);
                        if (errorXML != null)
                        {
                            // A failure from the operation manager is rewrapped as CreateDataError
                            // with ErrorObjectType.Generic before it is returned.
                            errorXML = PrepareErrorXML(errorXML, ErrorCodes.CreateDataError,
                                                        ErrorObjectType.Generic);
                        }
                        else
                        {
                            // The response is read at INPUTXML/OPERATION/PARAM/PACKAGEDEFINITION,
                            // the same envelope that was sent. The definition found there is
                            // written back to the caller's InputXML.
                            obj_PackageXMLDoc.LoadXml(strInputXML);
                            obj_XMLNode = obj_PackageXMLDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM/PACKAGEDEFINITION");
                            InputXML = obj_XMLNode.OuterXml;
                        }
                    }
                    else
                    {
                        obj_ALError = new ALError(ErrorCodes.CreateDataError,
                                        "In given InputXML XPDLFile node does not contian PackageDefinition node.",
                                        ErrorObjectType.Generic, "Entity", ErrorType.Message, null,
                                        InputXML);
                        errorXML = obj_ALError.Serialize();
                    }
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                // On an exception the current InputXML is attached as context. It still holds the
                // caller's original text, because it is assigned only after a successful create.
                obj_ALError = new ALError(ErrorCodes.CreateDataError,
                                "Exception while creating package",
                                ErrorObjectType.Generic, "Entity", ErrorType.Exception,
                                excep, InputXML);
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Delete the package definition using the package definition id.
        /// </summary>
        /// <param name="PackageDefinitionID">Requires the PackageDefinitionID 
        /// for deleting package and it's xpdl.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string DeletePackageDefinitionByID(ulong PackageDefinitionID)
        {
            string errorXML = null;
            OMInterface obj_OMInterface = null;
            OperationQueue obj_OperationQueue = null;
            Operation obj_Operation = null;
            string strInputXML = null;
            StringBuilder obj_Sb = null;
            ALError obj_ALError = null;
            bool bReferenced = false;
            String sPackageDefKeyName = null;
            string sPackageDefName = null;

            try
            {
                obj_Sb = new StringBuilder();
                // The reference check runs before any deletion. Its own error is returned
                // unwrapped, and nothing is deleted.
                errorXML = IsObjectReferenced(PackageDefinitionID.ToString(),
                                              "PACKAGEDEFINITION", out bReferenced);
                if (errorXML != null)
                    return errorXML;
                // Only a package that nothing references is deleted. A referenced one gets a
                // DeletionError message without any operation being submitted.
                if (!bReferenced)
                {
                    // The delete request names the entity by its ID text and the PACKAGEDEFINITION
                    // type name in a single ENTITY DELETE operation.
                    obj_OperationQueue = new OperationQueue(false);
                    obj_Operation = new Operation("ENTITY", "DELETE");
                    obj_Operation.AddParameter("ENTITYID", PackageDefinitionID.ToString());
                    obj_Operation.AddParameter("ENTITYTYPENAME", "PACKAGEDEFINITION");
                    obj_OperationQueue.AddOperation(obj_Operation);
                    strInputXML = obj_OperationQueue.Xml;

                    obj_OMInterface = new OMInterface(base.UserID,
                                    base.CurrentLanguage, base.TenantName);
                    errorXML = obj_OMInterface.Execute(ref strInputXML);
                    if (errorXML != null)
                    {
                        // An operation failure becomes a DeletionError, and the cache entries are
                        // then left untouched.
                        errorXML = PrepareErrorXML(errorXML, ErrorCodes.DeletionError,
                                                    ErrorObjectType.Generic);
                    }
                    else
                    {
                        // The cache holds a chain of keys. For tenant acme and ID 42, ACME_42_XPDL
                        // is the XPDL entry, ACME_42 holds the package name, and that name, e.g.
                        // Orders, gives ACME_ORDERS. Eviction walks this chain only if the XPDL
                        // key is cached.
                        sPackageDefKeyName = base.TenantName.ToUpper() + "_" + PackageDefinitionID + "_XPDL";
                        if (CacheManager.IsCached(sPackageDefKeyName.ToUpper()))
                        {
                            CacheManager.RemoveCacheItem(sPackageDefKeyName);
                            sPackageDefKeyName = base.TenantName.ToUpper() + "_" + PackageDefinitionID;
                            if (CacheManager.IsCached(sPackageDefKeyName))
                            {
                                // The name is read from the ID entry before that entry is removed,
                                // because it is needed to build the third key.
                                sPackageDefName = CacheManager.GetCacheItem(sPackageDefKeyName).ToString();
                                CacheManager.RemoveCacheItem(sPackageDefKeyName);
                                sPackageDefKeyName = base.TenantName.ToUpper() + "_" + sPackageDefName.ToUpper();
                                if (CacheManager.IsCached(sPackageDefKeyName))
                                    CacheManager.RemoveCacheItem(sPackageDefKeyName);
                            }
                        }
                    }
                }
                else
                {
                    // The context records the ID that could not be deleted because the reference
                    // check found it in use.
                    obj_Sb.AppendFormat("PackageDefinitionID = {0}", PackageDefinitionID);
                    obj_ALError = new ALError(ErrorCodes.DeletionError,
                                "Cannot delete referenced package.",
                                ErrorObjectType.Generic, "Entity", ErrorType.Message,
                                null, obj_Sb.ToString());
                    errorXML = obj_ALError.Serialize();
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                obj_Sb.AppendFormat("PackageDefinitionID = {0}", PackageDefinitionID);
                // Exceptions are reported as DeletionError with the exception attached and logged
                // under the tenant.
                obj_ALError = new ALError(ErrorCodes.DeletionError,
                                "Exception while deleting Package definition using package definition id.",
                                ErrorObjectType.Generic, "Entity", ErrorType.Exception, excep,
                                obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }

        /// <summary>
        /// Delete the package definition using the package definition name.
        /// </summary>
        /// <param name="PackageDefinitionName">Requires the PackageDefinitionName 
        /// for deleting package and it's xpdl.</param>
        /// <returns>Returns nothing if successful, else returns the Error XML.</returns>
		public string DeletePackageDefinitionByName(string PackageDefinitionName)
        {
            string errorXML = null;
            XmlDocument obj_PackageDefXMLDoc = null;
            XmlNode obj_XMLNode = null;
            OMInterface obj_OMInterface = null;
            string strPackageDefXML = null;
            string strPackageDefID = null;
            OperationQueue obj_OperationQueue = null;
            Operation obj_Operation = null;
            string strInputXML = null;
            StringBuilder obj_Sb = null;
            ALError obj_ALError = null;
            bool bReferenced = false;
            string sPackageDefKeyName = null;
            string sPackageDefName = null;

            try
            {
                obj_PackageDefXMLDoc = new XmlDocument();
                obj_Sb = new StringBuilder();

                // The name is first resolved to its ID through GetPackageDefinitionByName, so the
                // delete operation and the cache keys both use the numeric ID.
                errorXML = GetPackageDefinitionByName(PackageDefinitionName,
                                out strPackageDefXML);
                if (errorXML == null)
                {
                    obj_PackageDefXMLDoc.LoadXml(strPackageDefXML);
                    // The ID is read from the Get_PackageXSLT output, which must have
                    // PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID. If it does not, the InnerText
                    // access throws into the catch.
                    obj_XMLNode = obj_PackageDefXMLDoc.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID");
                    strPackageDefID = obj_XMLNode.InnerText;

                    // The ID text is checked exactly as in DeletePackageDefinitionByID, and an
                    // error from the check is returned unwrapped.
                    errorXML = IsObjectReferenced(strPackageDefID.ToString(),
                                              "PACKAGEDEFINITION", out bReferenced);
                    if (errorXML != null)
                        return errorXML;
                    if (!bReferenced)
                    {
                        // The same ENTITY DELETE request as the ID variant is built, with the ID
                        // taken from the looked-up definition.
                        obj_OperationQueue = new OperationQueue(false);
                        obj_Operation = new Operation("ENTITY", "DELETE");
                        obj_Operation.AddParameter("ENTITYID", strPackageDefID);
                        obj_Operation.AddParameter("ENTITYTYPENAME", "PACKAGEDEFINITION");
                        obj_OperationQueue.AddOperation(obj_Operation);
                        strInputXML = obj_OperationQueue.Xml;

                        obj_OMInterface = new OMInterface(base.UserID,
                                        base.CurrentLanguage, base.TenantName);
                        errorXML = obj_OMInterface.Execute(ref strInputXML);
                        if (errorXML != null)
                        {
                            errorXML = PrepareErrorXML(errorXML, ErrorCodes.DeletionError,
                                                       ErrorObjectType.Generic);
                        }
                        else
                        {
                            // The cache eviction chain matches the ID variant: XPDL entry, then ID
                            // entry, then the entry keyed by the upper-cased name stored under the
                            // ID.
                            sPackageDefKeyName = base.TenantName.ToUpper() + "_" + strPackageDefID + "_XPDL";
                            if (CacheManager.IsCached(sPackageDefKeyName.ToUpper()))
                            {
                                CacheManager.RemoveCacheItem(sPackageDefKeyName);
                                sPackageDefKeyName = base.TenantName.ToUpper() + "_" + strPackageDefID;
                                if (CacheManager.IsCached(sPackageDefKeyName))
                                {
                                    sPackageDefName = CacheManager.GetCacheItem(sPackageDefKeyName).ToString();
                                    CacheManager.RemoveCacheItem(sPackageDefKeyName);
                                    sPackageDefKeyName = base.TenantName.ToUpper() + "_" + sPackageDefName.ToUpper();
                                    if (CacheManager.IsCached(sPackageDefKeyName))
                                        CacheManager.RemoveCacheItem(sPackageDefKeyName);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A referenced package is not deleted. The error context names the
                        // requested package instead of its ID.
                        obj_Sb.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                        obj_ALError = new ALError(ErrorCodes.DeletionError,
                                    "Cannot delete referenced package.",
                                    ErrorObjectType.Generic, "Entity", ErrorType.Message,
                                    null, obj_Sb.ToString());
                        errorXML = obj_ALError.Serialize();
                    }
                }
                else
                {
                    // Any lookup failure, whatever error GetPackageDefinitionByName returned, is
                    // replaced by a not-found DeletionError, and the original error XML is
                    // discarded.
                    obj_Sb.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                    obj_ALError = new ALError(ErrorCodes.DeletionError,
                                        "Package definition with the given package definition name not found",
                                        ErrorObjectType.Generic, "Entity", ErrorType.Message,
                                        null, obj_Sb.ToString());
                    errorXML = obj_ALError.Serialize();
                }
                return errorXML;
            }
            catch (Exception excep)
            {
                obj_Sb.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                // The exception path reports DeletionError with the requested name as context and
                // logs it under the tenant.
                obj_ALError = new ALError(ErrorCodes.DeletionError,
                                            "Exception while deleting Package definition using package definition name.",
                                            ErrorObjectType.Generic, "Entity", ErrorType.Exception,
                                            excep, obj_Sb.ToString());
                errorXML = obj_ALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorXML);
                return errorXML;
            }
        }
    }
}
