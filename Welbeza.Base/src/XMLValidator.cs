/*
 * Validates an XML node against one XSD file and keeps the outcome in instance state: the schema
 * callback clears isValidXml and stores the message, and ValidationError returns the stored text
 * wrapped in a VALIDATIONREPORT element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
namespace Welbeza
{
    public class XMLValidator
    {
        private bool isValidXml = true;
        private string validationError = "Validation Succeeded";

        public XMLValidator()
        {
        }

        public string ValidationError
        {
            get
            {
                return "<VALIDATIONREPORT>" + validationError + "</VALIDATIONREPORT>";
            }
            set
            {
                validationError = value;
            }
        }

        public bool IsValidXml
        {
            get
            {
                return isValidXml;
            }
        }

        // Validation call back
        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {

            // Each error overwrites the message, so only the last one is reported; Validate resets
            // neither field, so a failure stays recorded for later calls on the same instance.
            isValidXml = false;
            ValidationError = args.Message;

        }

        public bool Validate(XmlNode rootNode, string XSDPath)
        {

            try
            {
                // Load the node to be validated
                XmlNodeReader xmlNodeReader = new XmlNodeReader(rootNode);
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.ValidationType = ValidationType.Schema;
                xmlReaderSettings.Schemas.Add("", XSDPath);
                xmlReaderSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                XmlReader eventReader = null;
                eventReader = XmlReader.Create(xmlNodeReader, xmlReaderSettings);
                while (eventReader.Read()) ;
                eventReader.Close();

                //validation error
                if (validationError != "Validation Succeeded")
                {
                    if (isValidXml == false)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A schema that cannot be loaded or input that cannot be read ends up here; the
                // message is stored, but isValidXml is left unchanged.
                validationError = ex.Message;
                return false;
            }

            return true;
        }
    }
}
