using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.IO;
using Welbeza.Services.Engines;
using Welbeza.Framework;
using System.Collections.Specialized;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Xml.Serialization;
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
namespace Welbeza.ProcessManager
{
	// Process Engine class
	public partial class ProcessManagerClass : WelbezaBase
	{
		#region Internal Methods
		/// <summary>
		///     <Name>RemovePrimaryKeyNodes</Name>
		///     <Input Type="String">PrimaryKeyName</Input>
		///     <Input Type="String">RelationshipName</Input>
		///     <Input Type="ref XmlDocument" IsArray="Yes">ObjectCollectionXMLDoc</Input>
		///     <Returns>Returns Void</Returns>
		///     <Description>
		///     This is internal method that returns removes PrimaryKeyNode information from the baseline result xml
		///     </Description>
		/// </summary>
		internal static void RemovePrimaryKeyNodes(string PrimaryKeyName, string RelationshipName, XmlDocument ObjectCollectionXMLDoc)
		{
			StringBuilder sbXPathExpr = null;
			XmlNodeList ol_Nodes = null;
			XmlNodeList ol_PKNodes = null;


			sbXPathExpr = new StringBuilder(15);
			sbXPathExpr.AppendFormat("//{0}", RelationshipName);

			// Every RelationshipName element at any depth is selected, not only the direct
			// children of the root.
			ol_Nodes = ObjectCollectionXMLDoc.SelectNodes(sbXPathExpr.ToString());

			foreach (XmlNode lo_Node in ol_Nodes)
			{
				((XmlElement)lo_Node).SetAttribute("TYPE", "RELATION");
				// The same builder is cleared and reused for each relation node, so the first
				// expression has to be fully read before this point.
				sbXPathExpr.Remove(0, sbXPathExpr.Length);
				sbXPathExpr.AppendFormat("*/{0}", PrimaryKeyName);
				ol_PKNodes = lo_Node.SelectNodes(sbXPathExpr.ToString());
				foreach (XmlNode loPK_Node in ol_PKNodes)
				{
					loPK_Node.ParentNode.RemoveChild(loPK_Node);
				}
			}
		}

		/// <summary>
		///     <Name>IsVaultExists</Name>
		///     <Input Type="String">str_VaultName</Input>
		///     <Returns>Returns IsVaultExists depending on the result true or false</Returns>
		///     <Description>
		///     This is internal method that returns IsVaultExists depending on the result true or false
		///     </Description>
		/// </summary>
		private bool IsVaultExists(string str_VaultName)
		{
			StringBuilder sbXMLString = null;
			string outputXML = null;
			string errorxml = null;
			OMInterface om = null;
			sbXMLString = new StringBuilder(300);
			om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
			// The vault name is escaped so that characters such as < or & stay inside
			// EXPRESSIONVALUE and cannot change the shape of the search XML.
			sbXMLString.Append(@"<SEARCH>
                                                    <SESSIONINFO TenantName='" + this.TenantName + "' Language='" + this.CurrentLanguage + "' UserID='" + this.UserID + @"' />
                                                    <TARGETOBJECT>VAULT</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                    <TARGETENTITY>
	                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <FILTERID>1</FILTERID>
                                                                <EXPRESSION>NAME</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_VaultName) + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>VAULTID</FIELDNAME>
                                                                <ALIAS>VAULTID</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </TARGETENTITY>
                                                </SEARCH>");
			errorxml = om.GetHierarchialData(sbXMLString.ToString(), ref outputXML);
			// The result comes back wrapped in a collection element, so a VAULTID element never
			// starts at offset 0. A match anywhere after it means at least one vault with that
			// name exists. The name filter is case-insensitive, so names that differ only in case
			// count as the same vault.
			if (string.IsNullOrEmpty(errorxml) && outputXML.IndexOf("<VAULTID>") > 0)
				return true;
			else
				return false;
		}

		/// <summary>
		///     <Name>GetProcessData</Name>
		///     <Input Type="String">str_ProcessID</Input>
		///     <Input Type="String">str_PackageDefID</Input>
		///     <Input Type="String">str_ProcessDefID</Input>
		///     <Input Type="String">str_ProcessDefinitionXml</Input>
		///     <Input Type="out String">str_ProcessDataXml</Input>
		///     <Returns>Returns Error xml if failed other wise null</Returns>
		///     <Description>
		///     This is internal method that returns Process(xml) information
		///     </Description>
		/// </summary>
		private string GetProcessData(string str_ProcessID, string str_PackageDefID, string str_ProcessDefID, string str_ProcessDefinitionXml, out string str_ProcessDataXml)
		{
			string associatedFacetsXML = null;
			StringBuilder sbFacets = null;
			StringBuilder sbInpXml = null;
			string outputXML = null;

			str_ProcessDataXml = null;
			sbFacets = new StringBuilder(200);
			sbInpXml = new StringBuilder(100);

			// Get the information for all associated facets
			outputXML = this.GetAssociatedAdditionalFacets(str_PackageDefID,
				str_ProcessDefID, str_ProcessDefinitionXml,
				false, out associatedFacetsXML);
			// The facet list comes back through the out argument, which is stored in associatedFacetsXML
			// here. When that list is non-empty it becomes the body of ASSOCIATION. For example
			// "<X Type='RELATION' GetAllFacets='TRUE' />" becomes "<ASSOCIATION><X Type='RELATION'
			// GetAllFacets='TRUE' /></ASSOCIATION>". When it is empty, the association asks for
			// all facets instead.
			if (!string.IsNullOrEmpty(associatedFacetsXML))
			{
				sbFacets.Append("<ASSOCIATION>" + associatedFacetsXML);
			}
			else
			{
				sbFacets.Append(@"<ASSOCIATION GetAllFacets='TRUE'>");
			}
			sbFacets.Append("</ASSOCIATION>");
			sbInpXml.Append(@"<WORKFLOWPROCESS>
                                                <WORKFLOWPROCESSID/>
                                             </WORKFLOWPROCESS>");
			// Get the process data
			outputXML = this.GetProcess(Convert.ToUInt64(str_ProcessID),
				sbFacets.ToString(), sbInpXml.ToString(),
				out str_ProcessDataXml);

			return outputXML;
		}

		/// <summary>
		///     <Name>GetAssociatedAdditionalFacets</Name>
		///     <Input Type="String">str_PackageDefID</Input>
		///     <Input Type="String">str_ProcessDefID</Input>
		///     <Input Type="String">str_ProcessDefinitionXml</Input>
		///     <Input Type="Bool">b_StdFacetsReq</Input>
		///     <Input Type="out String">str_ProcessAssocatedFacets</Input>
		///     <Returns>Returns Error xml if failed other wise null</Returns>
		///     <Description>
		///     This is internal method that returns Associated Facets of Workflow Process(xml) information
		///     </Description>
		/// </summary>
		private string GetAssociatedAdditionalFacets(string str_PackageDefID, string str_ProcessDefID, string str_ProcessDefinitionXml, bool b_StdFacetsReq, out string str_ProcessAssocatedFacets)
		{
			string errorXML = null;
			XPathDocument xpd = null;
			XPathNavigator xpn = null;
			XPathNodeIterator xpi = null;
			StringBuilder sbFacets = null;
			string relationName = null;

			str_ProcessAssocatedFacets = null;
			sbFacets = new StringBuilder(100);
			// Get the process definition when it is not supplied
			if (string.IsNullOrEmpty(str_ProcessDefinitionXml))
			{
				errorXML = this.GetProcessDefinitionByID(Convert.ToUInt64(str_PackageDefID), str_ProcessDefID, out str_ProcessDefinitionXml);
			}
			// The out value stays null when the read fails or the definition has no
			// WORKFLOWPROCESS root. It is an empty string when the root exists but yields no
			// facets and standard facets were not requested.
			if (string.IsNullOrEmpty(errorXML) && !string.IsNullOrEmpty(str_ProcessDefinitionXml))
			{
				xpd = new XPathDocument(new StringReader(str_ProcessDefinitionXml));
				xpn = xpd.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");
				if (xpn != null)
				{
					// The two standard relations go first, ahead of any facets listed in the
					// definition.
					if (b_StdFacetsReq)
					{
						sbFacets.Append(@"<PROCESS_INFORMATION Type='RELATION' />
                                                                <WORKFLOWPROCESS_WORKFLOWINFORMATION Type='RELATION' />");
					}
					xpi = xpn.Select("PROCESS_RELATEDFACETS/FACET");
					while (xpi.MoveNext())
					{
						// Facets with a missing or empty RELATIONSHIPNAME are skipped, because an
						// empty name would produce an invalid "< Type=..." element.
						if (xpi.Current.SelectSingleNode("RELATIONSHIPNAME") != null && !string.IsNullOrEmpty(xpi.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
						{
							relationName = xpi.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
							sbFacets.Append("<" + relationName + " Type='RELATION' GetAllFacets='TRUE' />");
						}
					}
					str_ProcessAssocatedFacets = sbFacets.ToString();
				}
			}

			return errorXML;
		}

		/// <summary>
		///     <Name>GetDigitalAssetTransferredDataXml</Name>
		///     <Input Type="String">str_ProcessID</Input>
		///     <Input Type="out String">str_OutputXml</Input>
		///     <Returns>Returns Error xml if failed other wise null</Returns>
		///     <Description>
		///     This is internal method that returns xml of Transferred Asset
		///     </Description>
		/// </summary>
		private string GetDigitalAssetTransferredDataXml(string str_ProcessID, out string str_OutputXml)
		{
			DataTransfer objDT = null;
			StringBuilder sbFilter = null;
			string outputXML = null;
			XPathDocument xpd = null;
			string errorXML = null;
			string solutionName = null;
			string packageDefId = null;
			string processDefID = null;
			StringDictionary sdICFields = null;
			ALEngineError loError = null;

			str_OutputXml = null;
			errorXML = this.GetProcessInformation(str_ProcessID, out packageDefId, out processDefID, out solutionName);
			// When the process has no definition ID, the method returns with a null error and null
			// output, so callers must check the output as well as the error.
			if (string.IsNullOrEmpty(errorXML) && !string.IsNullOrEmpty(processDefID))
			{
				sbFilter = new StringBuilder(100);
				sbFilter.Append(@"<FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + str_ProcessID + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>			                                                
                                        </FILTERLIST>");
				// The solution name is matched without regard to case and mapped to the form the
				// transfer configuration expects. For example "Marketing Workbench" becomes
				// "MarketingWorkBench".
				if (!string.IsNullOrEmpty(solutionName) && solutionName.ToUpper() == "MARKETING WORKBENCH")
				{
					solutionName = "MarketingWorkBench";
				}

				objDT = new DataTransfer(this.SessionID.ToString(), this.UserID.ToString(),
					this.TenantName, this.CurrentLanguage, solutionName);
				objDT.GetFilesToSolutionMachine = false;
				// The configuration name is built from the process definition ID, so "PD1" looks
				// up "PD1_DIGITALASSET". If no such configuration exists, the method returns no
				// error and null output.
				objDT.ConfigurationName = processDefID + "_DIGITALASSET";
				if (objDT.IsConfigurationExist())
				{
					objDT.AddSourceFilter("SRC_TARGET_FILTER", sbFilter.ToString());
					objDT.SolutionName = solutionName;
					errorXML = objDT.GetTransferredDataXML("CREATE", out outputXML);
					if (string.IsNullOrEmpty(errorXML) && !string.IsNullOrEmpty(outputXML))
					{
						xpd = new XPathDocument(new StringReader(outputXML));
						// Only the inner XML of the first DIGITALASSET under the collection is
						// returned. Any further assets in the transfer result are ignored.
						str_OutputXml = xpd.CreateNavigator().SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET").InnerXml;
					}
					else if (!string.IsNullOrEmpty(errorXML))
					{
						// A transfer failure is wrapped in a new error collection that records the
						// configuration name, so callers get one error format for every step.
						sdICFields = new StringDictionary();
						sdICFields.Add("CONFIGURATIONNAME", processDefID + "_DIGITALASSET");
						sdICFields.Add("MOREINFO", "Error while getting asset data transfer xml.");
						loError = new ALEngineError();
						loError.AppendError("DATATRANSFER_CONFIG_READ_FAILED", this.GetType().ToString(),
							"GetDigitalAssetTransferredDataXml()", null, sdICFields, null, errorXML);
						errorXML = loError.ErrorCollectionXML;
						return errorXML;
					}
				}
			}

			return errorXML;
		}

		/// <summary>
		///     <Name>GetProcessInformation</Name>
		///     <Input Type="String">str_ProcessID</Input>
		///     <Input Type="out String">str_PackageDefID</Input>
		///     <Input Type="out String">str_ProcessDefID</Input>
		///     <Input Type="out String">str_SolutionName</Input>
		///     <Returns>Returns Error if failed</Returns>
		///     <Description>
		///     This is internal method that returns Process Information
		///     </Description>
		/// </summary>
		private string GetProcessInformation(string str_ProcessID, out string str_PackageDefID, out string str_ProcessDefID, out string str_SolutionName)
		{
			StringBuilder sbXMLString = null;
			string outputXML = null;
			XPathDocument outputxpd = null;
			string errorxml = null;
			XPathNavigator xpn = null;
			OMInterface om = null;
			XPathNavigator outputxpn = null;
			StringDictionary sdICFields = null;
			ALEngineError loError = null;

			str_PackageDefID = null;
			str_ProcessDefID = null;
			str_SolutionName = null;
			sbXMLString = new StringBuilder(500);
			om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
			sbXMLString.Append(@"<SEARCH>
                                                <SESSIONINFO UserID='" + this.UserID + @"' TenantName='" + this.TenantName + @"' Language='" + this.CurrentLanguage + @" '/><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
	                                                    <FILTER>
		                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
		                                                    <OPERATOR>EQUALTO</OPERATOR>
		                                                    <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ProcessID) + @"</EXPRESSIONVALUE><FILTERID>1</FILTERID>
		                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                    </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
		                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
	                                                    </EXPRESSION>                                                  
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>SOLUTIONNAME</FIELDNAME>
		                                                    <ALIAS>SOLUTIONNAME</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                                        <SELECTLIST>
			                                                 <EXPRESSION>
				                                                 <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
				                                                 <ALIAS>PACKAGEDEFINITIONID</ALIAS>
			                                                 </EXPRESSION>
			                                                 <EXPRESSION>
				                                                 <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
				                                                 <ALIAS>PROCESSDEFINITIONID</ALIAS>
			                                                  </EXPRESSION>
                                                         </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>");
			errorxml = om.GetHierarchialData(sbXMLString.ToString(), ref outputXML);
			if (string.IsNullOrEmpty(errorxml) && !string.IsNullOrEmpty(outputXML))
			{
				outputxpd = new XPathDocument(new StringReader(outputXML));
				// The first WORKFLOWPROCESS in the result is used. SOLUTIONNAME is read without a
				// null check, so the search must return that field whenever it returns a process.
				outputxpn = outputxpd.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
				if (outputxpn == null)
					return errorxml;
				str_SolutionName = outputxpn.SelectSingleNode("SOLUTIONNAME").Value;
				xpn = outputxpn.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
				// When the PROCESS_INFORMATION relation is absent, the package and process
				// definition IDs stay null while the solution name is still set.
				if (xpn != null)
				{
					str_PackageDefID = xpn.SelectSingleNode("PACKAGEDEFINITIONID").Value;
					str_ProcessDefID = xpn.SelectSingleNode("PROCESSDEFINITIONID").Value;
				}
			}
			else if (!string.IsNullOrEmpty(errorxml))
			{
				// The search XML is recorded in the error so that the exact failing request can be
				// seen when the error is read.
				sdICFields = new StringDictionary();
				sdICFields.Add("WORKFLOWPROCESSID", str_ProcessID);
				sdICFields.Add("INPUTXML", sbXMLString.ToString());
				sdICFields.Add("MOREINFO", "Error in GetHierarchialData() while getting process information.");
				loError = new ALEngineError();
				loError.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(),
					"GetProcessInformation()", null, sdICFields, null, errorxml);
				errorxml = loError.ErrorCollectionXML;
				return errorxml;
			}

			return errorxml;
		}

		/// <summary>
		///     <Name>GetFile</Name>
		///     <Returns>Error In Case Of Failure</Returns>
		///     <Description>
		///     Gets Transferred File to display
		///      
		///     </Description>
		///     <Input Type="String" Dir="in">FileXML</Input>
		///     <Input Type="String" Dir="in">FieldName</Input>
		///     <Input Type="String" Dir="in">DownloadPath</Input>
		///     <Input Type="String" Dir="in">OrgDisplayFileName</Input>
		/// </summary>
		private string GetFile(String FileXML, string FieldName, string DownloadPath, string OrgDisplayFileName)
		{
			StringBuilder strBuilder = null;
			String strFile = null;
			String NewFileXML = null;

			ALFile alFile = null;
			XPathDocument FileXPathDocument = null;
			XPathNavigator XPathNavigatorfile = null;
			alFile = new ALFile(this.UserID, this.CurrentLanguage, this.TenantName);

			strBuilder = new StringBuilder(100);
			FileXPathDocument = new XPathDocument(new StringReader(FileXML));
			XPathNavigatorfile = FileXPathDocument.CreateNavigator();
			if (XPathNavigatorfile != null)
			{
				// The file XML is rebuilt with the object ID copied to an attribute and
				// FileRequired="Yes". The content of FILE is passed through unchanged.
				strBuilder.AppendFormat(@"<FILESYSTEM ObjectID=""{0}"">", XPathNavigatorfile.SelectSingleNode("FILESYSTEM/FILE/OBJECTID").Value);
				strBuilder.AppendFormat(@"<FILE FileRequired=""Yes"">{0}</FILE></FILESYSTEM>", XPathNavigatorfile.SelectSingleNode("FILESYSTEM/FILE").InnerXml);
				NewFileXML = strBuilder.ToString();
				// A non-null result from GetFile is an error and is returned as is. On success the
				// call rewrites NewFileXML through ref, and that rewritten XML carries the PATH
				// read below.
				strFile = alFile.GetFile(ref NewFileXML);
				if (strFile != null)
				{
					return (strFile);
				}

				FileXPathDocument = new XPathDocument(new StringReader(NewFileXML));
				XPathNavigatorfile = FileXPathDocument.CreateNavigator();
				// File.Copy without overwrite throws if DownloadPath already exists, and the
				// exception is not caught here.
				File.Copy(XPathNavigatorfile.SelectSingleNode("FILESYSTEM/FILE/PATH").Value, DownloadPath);

				return null;
			}
			return null;
		}

		/// <summary>
		///     <Name>GetDigitalAssets</Name>
		///     <Returns>Null In case successfully returned</Returns>
		///     <Description>
		///     Gets the Digital Assest
		///     </Description>
		///     <Input Type="EntityFacetCollection" Dir="in">EfObj</Input>
		///     <Input Type="string">outputXML</Input>
		///     <Input Type="Int Out">TotalRecords</Input>
		/// </summary>
		private string GetDigitalAssets(EntityFacetCollection EfObj, out string outputXML, out int TotalRecords)
		{
			StringBuilder strXMLString = null;
			string strErrorXml = null;
			OMInterface om = null;
			XPathDocument xpdInput = null;
			XPathNavigator xnInput = null;

			TotalRecords = 0;
			outputXML = null;
			strXMLString = new StringBuilder(100);
			om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
			string strRelationName = null;
			// The relation name depends on the owning type. For any type other than ACTIVITY or
			// WORKFLOWPROCESS it stays null, and RELATIONSHIPNAME is sent empty.
			if (EfObj.TypeName.ToUpper() == "ACTIVITY")
				strRelationName = "ACTIVITY_ITEM";
			else if (EfObj.TypeName.ToUpper() == "WORKFLOWPROCESS")
				strRelationName = "PROCESS_ITEM";
			// At most 1000 asset IDs are returned. The full count still comes from the
			// TotalRecordCount attribute, which can be larger than the list.
			strXMLString.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
											    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
											    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
											    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
											    <MAXRESULTSIZE>1000</MAXRESULTSIZE>
											    <TARGETENTITY>
											    <PRIVILEGENAME>READ</PRIVILEGENAME>
											    <FILTERLIST>
												    <FILTER>
													    <EXPRESSION>{0}</EXPRESSION>
													    <OPERATOR>EQUALTO</OPERATOR>
													    <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                        <RELATIONSHIPNAME>{2}</RELATIONSHIPNAME>
												    </FILTER>
											    </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
											                <FIELDNAME>DIGITALASSETID</FIELDNAME>
											                <ALIAS>DIGITALASSETID</ALIAS>
										                </EXPRESSION>
                                                </SELECTLIST>                                            
                                                </TARGETENTITY>
                                            </SEARCH>", EfObj.PrimaryKeyName, EfObj.PrimaryKeyValue, strRelationName);
			strErrorXml = om.GetHierarchialData(strXMLString.ToString(), ref outputXML);
			// Only a null error counts as success here. An empty-string error skips the count and
			// leaves TotalRecords at 0.
			if (strErrorXml == null)
			{
				xpdInput = new XPathDocument(new StringReader(outputXML));
				xnInput = xpdInput.CreateNavigator().SelectSingleNode("DIGITALASSETCOLLECTION");
				TotalRecords = Convert.ToInt32(xnInput.GetAttribute("TotalRecordCount", ""));
			}
			return strErrorXml;
		}
		#endregion

		#region Properties
		/// <summary>
		///     <Name>SetBaseForCreateDeliverable</Name>
		///     <Returns>Returns whether the baseline is set for create deliverable</Returns>
		///     <Description>
		///     Gets or sets whether the baseline is set for create deliverable
		///     </Description>
		/// </summary>
		public bool SetBaseForCreateDeliverable
		{
			get
			{
				return this.m_SetBaselineForCreateDeliverable;
			}
			set
			{
				this.m_SetBaselineForCreateDeliverable = value;
			}
		}
		#endregion

		#region NSearch MDP Optimization
		/// <summary>
		///     <Name>NSearch</Name>
		///     <Input Type="String">FilterXML</Input>
		///     <Input Type="String">AssociationXML</Input>
		///     <Input Type="ref String">OutputXML</Input>
		///     <Returns>Returns XML</Returns>
		///     <Description>
		///     Gets all data connected to the SourceID in the Association XML.
		///     </Description>
		///     <Revision>V4.4(March 2003) UWA Development Phase Starts</Revision>
		/// </summary>
		private string NSearch(string FilterXML, string AssociationXML, ref string OutputXML)
		{
			string outputXML = null;
			XmlNode xnSearchNode = null;
			XmlNode xnListNode = null;
			StringBuilder sbXslPath = null;
			StreamReader srReader = null;
			StringReader srStringReader = null;
			string strInstallDir = null;
			string strXsltOutput = null;
			string strXMLOutput = null;
			MemoryStream memStream = null;
			XPathDocument xpd = null;
			XPathNavigator xpn = null;
			XmlDocument xmldoc = null;
			XmlDocument xmldocFilter = null;
			XmlNode xnChild = null;
			OMInterface objOM = null;
			XslCompiledTransform myXslCompiledTrans = null;

			strInstallDir = ALCommon.GetInstallationDir();
			sbXslPath = new StringBuilder();
			sbXslPath.AppendFormat("{0}\\XSLT\\ProcessDesigner\\GetHierarchicalData.xslt", strInstallDir);
			myXslCompiledTrans = new XslCompiledTransform();
			// The stylesheet is read from the installation directory on every call, so a missing
			// or invalid file throws here before any search runs.
			myXslCompiledTrans.Load(sbXslPath.ToString());
			srStringReader = new StringReader(AssociationXML);
			xpd = new XPathDocument(srStringReader);
			xpn = xpd.CreateNavigator();

			if (xpn != null)
			{
				// Used to store a chunk of of memory. Memory stores are useful as a 
				// temporary storage location for streamed data.

				memStream = new MemoryStream();

				// Transform the output to a memory stream.
				myXslCompiledTrans.Transform(xpn, null, memStream);

				// Sets the current position within the stream.
				memStream.Position = 0;
				srReader = new StreamReader(memStream);
				strXsltOutput = srReader.ReadToEnd();

				// Clears all buffers for this stream and causes any buffered data 
				// to be written to the underlying device.

				memStream.Flush();
				srReader.Close();
				// The text before the first line break is dropped, which removes the leading
				// declaration line from the output. Lines end in "\n" (alone on Mono, after "\r" on
				// Windows); if the output has none, IndexOf returns -1 and Substring throws.
				int index = strXsltOutput.IndexOf("\n", 0);
				strXsltOutput = strXsltOutput.Substring(index);
			}

			if (strXsltOutput != null)
			{
				if (FilterXML != null)
				{
					xmldoc = new XmlDocument();
					xmldoc.LoadXml(strXsltOutput);//xslt output
					xnSearchNode = xmldoc.SelectSingleNode("SEARCH");
					xnListNode = xnSearchNode.SelectSingleNode("TARGETENTITY");
					// A TARGETENTITY element is added when the generated search lacks one, so the
					// filter list always has a parent to attach to.
					if (xnListNode == null)
					{
						xnListNode = xmldoc.CreateNode(XmlNodeType.Element, "TARGETENTITY", "");
						xnSearchNode.AppendChild(xnListNode);
					}
					//Transform output for filter sequencing
					myXslCompiledTrans = null;
					sbXslPath.Remove(0, sbXslPath.Length);
					// The filter XML goes through a second stylesheet that puts the filters into
					// the sequence the search expects, and the builder is reused for that path.
					sbXslPath.AppendFormat("{0}\\XSLT\\ProcessDesigner\\GetHierarchicalFilter.xslt", strInstallDir);
					myXslCompiledTrans = new XslCompiledTransform();
					myXslCompiledTrans.Load(sbXslPath.ToString());
					srStringReader = new StringReader(FilterXML);
					xpd = new XPathDocument(srStringReader);
					xpn = xpd.CreateNavigator();

					if (xpn != null)
					{
						// Used to store a chunk of of memory. Memory stores are useful as a 
						// temporary storage location for streamed data.

						memStream = new MemoryStream();

						// Transform the output to a memory stream.
						myXslCompiledTrans.Transform(xpn, null, memStream);

						// Sets the current position within the stream.
						memStream.Position = 0;
						srReader = new StreamReader(memStream);
						strXsltOutput = srReader.ReadToEnd();

						// Clears all buffers for this stream and causes any buffered data 
						// to be written to the underlying device.

						memStream.Flush();
						srReader.Close();
						int index = strXsltOutput.IndexOf("\n", 0);
						strXMLOutput = strXsltOutput.Substring(index);
					}

					if (strXMLOutput != null)
					{
						xmldocFilter = new XmlDocument();
						xmldocFilter.LoadXml(strXMLOutput);
						xnChild = xmldocFilter.SelectSingleNode("FILTERLIST");
					}
					// The FILTERLIST belongs to another document and must be imported before it
					// can be appended to the search document.
					xnListNode.AppendChild(xmldoc.ImportNode(xnChild, true));
				}
				objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
				// When no filter is given, the first transform's text is sent unchanged. Otherwise
				// the merged document is sent. The search result comes back through OutputXML, and
				// the return value is the error XML or null.
				outputXML = objOM.GetHierarchialData(xmldoc != null ? xmldoc.InnerXml : strXsltOutput, ref OutputXML);
				if (outputXML != null)
				{
					return outputXML;
				}
			}
			return null;
		}
		#endregion
	}
}
