using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// An object shown in a form: the form's object itself, or one related to it (RelationshipName set).
    /// </summary>
    public class ObjectInfo
    {
        public string EntityName;
        public string ObjectID;
        public string RelationshipName;
    }

    /// <summary>
    /// The data side of the configured forms of the pages. A form configuration XML holds
    /// &lt;FORMCONFIGURATION&gt;&lt;FORM NAME='…' ENTITY='…' KEY='…'&gt;&lt;FIELD DATAFIELD='…' …/&gt;…&lt;/FORM&gt;&lt;/FORMCONFIGURATION&gt;;
    /// the FORM named FormName is used (the first when FormName is not set). ConfigurationXML is the path of that
    /// file, by default the solution's &lt;FormName&gt;_FormConfiguration.xml.
    /// </summary>
    public class FormFacade : BaseFacade
    {
        public string FormName;
        public string ConfigurationXML;
        /// <summary>
        /// GetFormDataXML leaves out the fields the Form control does not hold, instead of writing them empty.
        /// </summary>
        public bool ReturnOnlyRelatedInfo = false;
        /// <summary>
        /// GetFormInputXML lists only the configured fields; when false, the object's other fields too.
        /// </summary>
        public bool ShowConfiguredFields = true;

        public FormFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public string GetConfigurationXMLPath(string SolutionName, string WidgetName, string ConfigurationName)
        {
            return ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, WidgetName, ConfigurationName);
        }

        /// <summary>
        /// The SEARCH of the form's entity and the FIELDCOLLECTION of its key and configured fields.
        /// </summary>
        public string GetSearchAndFieldCollectionXML(ref string SearchXML, ref string FieldCollectionXML)
        {
            XmlElement objForm = null;
            StringBuilder sbFields = new StringBuilder();
            string strErrorXML = ReadForm(ref objForm);

            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            SearchXML = "<SEARCH><TARGETOBJECT>" + SecurityElement.Escape(objForm.GetAttribute("ENTITY")) + "</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE></SEARCH>";
            sbFields.AppendFormat("<FIELDCOLLECTION><TARGETENTITYFIELDS><FIELD>{0}</FIELD>", objForm.GetAttribute("KEY"));
            foreach (XmlElement objField in objForm.SelectNodes("FIELD"))
            {
                sbFields.AppendFormat("<FIELD>{0}</FIELD>", objField.GetAttribute("DATAFIELD"));
            }
            FieldCollectionXML = sbFields.Append("</TARGETENTITYFIELDS></FIELDCOLLECTION>").ToString();
            return null;
        }

        /// <summary>
        /// An empty object of the form's entity with the fields of FieldCollectionXML, shaped as a search answers it.
        /// </summary>
        public string CreateDataXML(string FieldCollectionXML, ref string DataXML)
        {
            XmlElement objForm = null;
            XmlDocument objFieldsDoc = new XmlDocument();
            StringBuilder sbData = new StringBuilder();
            string strErrorXML = ReadForm(ref objForm);

            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            objFieldsDoc.LoadXml(FieldCollectionXML);
            sbData.AppendFormat("<{0}COLLECTION><{0}>", objForm.GetAttribute("ENTITY"));
            foreach (XmlNode objField in objFieldsDoc.SelectNodes("FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD"))
            {
                sbData.AppendFormat("<{0}/>", objField.InnerText.Trim());
            }
            DataXML = sbData.AppendFormat("</{0}></{0}COLLECTION>", objForm.GetAttribute("ENTITY")).ToString();
            return null;
        }

        /// <summary>
        /// The form to show: &lt;FORM NAME MODE&gt; with each configured FIELD carrying the object's value, and the
        /// objects shown (the object, then the objects of its relationships).
        /// </summary>
        public string GetFormInputXML(string Mode, string DataXML, ref string FormInputXML, ref List<ObjectInfo> ObjectInfoList)
        {
            XmlElement objForm = null;
            XmlDocument objDataDoc = new XmlDocument();
            XmlDocument objInputDoc = new XmlDocument();
            XmlNode objObject = null;
            string strErrorXML = ReadForm(ref objForm);

            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            objDataDoc.LoadXml(DataXML);
            objObject = objDataDoc.DocumentElement.SelectSingleNode(objForm.GetAttribute("ENTITY"));
            objInputDoc.AppendChild(objInputDoc.CreateElement("FORM"));
            objInputDoc.DocumentElement.SetAttribute("NAME", objForm.GetAttribute("NAME"));
            objInputDoc.DocumentElement.SetAttribute("MODE", Mode);
            ObjectInfoList = new List<ObjectInfo>();
            foreach (XmlElement objField in objForm.SelectNodes("FIELD"))
            {
                XmlNode objValue = objObject == null ? null : objObject.SelectSingleNode(objField.GetAttribute("DATAFIELD"));
                objInputDoc.DocumentElement.AppendChild(objInputDoc.ImportNode(objField, false)).InnerText = objValue == null ? "" : objValue.InnerText;
            }
            if (objObject == null)
            {
                FormInputXML = objInputDoc.OuterXml;
                return null;
            }
            ObjectInfoList.Add(NewObjectInfo(objForm.GetAttribute("ENTITY"), objObject.SelectSingleNode(objForm.GetAttribute("KEY")), null));
            foreach (XmlNode objChild in objObject.ChildNodes)
            {
                if (objChild.SelectSingleNode("*/*") != null)
                {
                    foreach (XmlNode objRelated in objChild.SelectNodes("*"))
                    {
                        ObjectInfoList.Add(NewObjectInfo(objRelated.Name, objRelated.SelectSingleNode("*"), objChild.Name));
                    }
                }
                else if (!ShowConfiguredFields && objChild.NodeType == XmlNodeType.Element && objForm.SelectSingleNode("FIELD[@DATAFIELD='" + objChild.Name + "']") == null)
                {
                    XmlElement objField = objInputDoc.CreateElement("FIELD");
                    objField.SetAttribute("DATAFIELD", objChild.Name);
                    objInputDoc.DocumentElement.AppendChild(objField).InnerText = objChild.InnerText;
                }
            }
            FormInputXML = objInputDoc.OuterXml;
            return null;
        }

        /// <summary>
        /// The object XML (&lt;ENTITY&gt;&lt;KEY/&gt;&lt;FIELD&gt;value&lt;/FIELD&gt;…) of the values the Form control holds for
        /// the configured fields, each named by its FieldAttribute attribute (DATAFIELD). In Edit mode the key is the
        /// form's object from ObjectInfoList.
        /// </summary>
        public string GetFormDataXML(string Mode, string FieldAttribute, Welbeza.CustomControls.Form FormControl, List<ObjectInfo> ObjectInfoList, ref string DataXML)
        {
            XmlElement objForm = null;
            StringBuilder sbData = new StringBuilder();
            string strErrorXML = ReadForm(ref objForm);

            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            sbData.AppendFormat("<{0}>", objForm.GetAttribute("ENTITY"));
            if (string.Compare(Mode, "EDIT", true) == 0 && ObjectInfoList != null)
            {
                foreach (ObjectInfo objInfo in ObjectInfoList)
                {
                    if (objInfo.RelationshipName == null && objInfo.EntityName == objForm.GetAttribute("ENTITY"))
                    {
                        sbData.AppendFormat("<{0}>{1}</{0}>", objForm.GetAttribute("KEY"), SecurityElement.Escape(objInfo.ObjectID));
                    }
                }
            }
            foreach (XmlElement objField in objForm.SelectNodes("FIELD"))
            {
                string strField = objField.GetAttribute(FieldAttribute);
                string strValue = FormControl.Values[strField];
                if (strValue != null || !ReturnOnlyRelatedInfo)
                {
                    sbData.AppendFormat("<{0}>{1}</{0}>", strField, SecurityElement.Escape(strValue ?? ""));
                }
            }
            DataXML = sbData.AppendFormat("</{0}>", objForm.GetAttribute("ENTITY")).ToString();
            return null;
        }

        private string ReadForm(ref XmlElement Form)
        {
            XmlDocument objConfigurationDoc = new XmlDocument();
            objConfigurationDoc.XmlResolver = null;
            objConfigurationDoc.Load(string.IsNullOrEmpty(ConfigurationXML) ? GetConfigurationXMLPath(SolutionName, null, FormName + "_FormConfiguration") : ConfigurationXML);
            foreach (XmlElement objForm in objConfigurationDoc.SelectNodes("FORMCONFIGURATION/FORM"))
            {
                if (Form == null && (string.IsNullOrEmpty(FormName) || objForm.GetAttribute("NAME") == FormName))
                {
                    Form = objForm;
                }
            }
            if (Form == null)
            {
                return ALSolutionCommon.PrepareErrorXML("The form " + FormName + " is not configured.");
            }
            return null;
        }

        private static ObjectInfo NewObjectInfo(string EntityName, XmlNode KeyNode, string RelationshipName)
        {
            ObjectInfo objInfo = new ObjectInfo();
            objInfo.EntityName = EntityName;
            objInfo.ObjectID = KeyNode == null ? null : KeyNode.InnerText;
            objInfo.RelationshipName = RelationshipName;
            return objInfo;
        }
    }
}
