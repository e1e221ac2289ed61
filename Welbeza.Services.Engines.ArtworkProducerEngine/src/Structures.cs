/*
 * Two plain value structs carry string fields describing graphic and text elements: their
 * identifiers, element group, tag name, display name and order.
 */
using System.Xml.XPath;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public struct GraphicElementDetails
    {        
        public string GraphicElementID;
        public string ElementGroupID;
        public string TagName;
        public string GraphicElementName;
        public string Order;        
    } // end of structure GraphicElementDetails

    public struct TextElementDetails
    {
        public string TextElementID;
        public string ElementGroupID;
        /// <summary>
        /// TextElementType is the only field that text elements carry and graphic elements do not.
        /// </summary>
        public string TextElementType;
        public string TagName;
        public string TextElementName;
        /// <summary>
        /// Order is held as a string rather than a number.
        /// </summary>
        public string Order;
    } // end of structure TextElementDetails


}
