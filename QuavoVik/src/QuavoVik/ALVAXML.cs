/*
 * Plain data classes describe an annotation as XML through XmlSerializer attributes. An Annotation
 * carries its kind, ps, pc, position, size and wordwrap as XML attributes. Its point list, frame
 * and text are child elements. Frame and Point hold only integer attributes and nest inside an
 * Annotation. All state is a private field behind a get/set pair, so the serializer round-trips
 * each value unchanged.
 */
using System;
using System.Collections.Generic;

namespace QuavoVik
{
    /// <summary>
    /// Rectangle serialized as x, y, width and height attributes on the frame element. Each int
    /// defaults to 0 when its attribute is absent.
    /// </summary>
    [Serializable]
    public class Frame
    {
        private int _x;
        private int _y;
        private int _width;
        private int _height;

        [System.Xml.Serialization.XmlAttribute("x")]
        public int x
        {
            get { return _x; }
            set { _x = value; }
        }
        [System.Xml.Serialization.XmlAttribute("y")]
        public int y
        {
            get { return _y; }
            set { _y = value; }
        }
        [System.Xml.Serialization.XmlAttribute("width")]
        public int width
        {
            get { return _width; }
            set { _width = value; }
        }
        [System.Xml.Serialization.XmlAttribute("height")]
        public int height
        {
            get { return _height; }
            set { _height = value; }
        }
    }
    [Serializable]
    public class Annotation
    {
        private string _type;
        private int _ps;
        private string _pc;
        private int _x;
        private int _y;
        private int _width;
        private int _height;
        /// <summary>
        /// Left null until first read through points, or until it is assigned.
        /// </summary>
        private List<Point> _points;
        private Frame _frame;
        private string _text;
        private bool _wordwrap;

        [System.Xml.Serialization.XmlAttribute("type")]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
        [System.Xml.Serialization.XmlAttribute("ps")]
        public int ps
        {
            get { return _ps; }
            set { _ps = value; }
        }
        [System.Xml.Serialization.XmlAttribute("pc")]
        public string pc
        {
            get { return _pc; }
            set { _pc = value; }
        }
        [System.Xml.Serialization.XmlAttribute("x")]
        public int x
        {
            get { return _x; }
            set { _x = value; }
        }
        [System.Xml.Serialization.XmlAttribute("y")]
        public int y
        {
            get { return _y; }
            set { _y = value; }
        }
        [System.Xml.Serialization.XmlAttribute("width")]
        public int width
        {
            get { return _width; }
            set { _width = value; }
        }
        [System.Xml.Serialization.XmlAttribute("height")]
        public int height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// Because XmlElement is applied to a list, each Point becomes its own repeated point
        /// element directly under the annotation, with no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("point")]
        public List<Point> points
        {
            get
            {
                // Lazy creation means reading points gives an empty list, not null, unless null
                // was assigned explicitly, so callers can add to it right away.
                if (_points == null)
                {
                    _points = new List<Point>();
                }
                return _points;
            }
            set { _points = value; }
        }
        /// <summary>
        /// A null frame is left out of the output rather than written as an empty element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("frame")]
        public Frame frame
        {
            get { return _frame; }
            set { _frame = value; }
        }
        /// <summary>
        /// Written as a child element rather than an attribute, so multi-line text keeps its line
        /// breaks in the XML.
        /// </summary>
        [System.Xml.Serialization.XmlElement("text")]
        public string text
        {
            get { return _text; }
            set { _text = value; }
        }
        [System.Xml.Serialization.XmlAttribute("wordwrap")]
        public bool wordwrap
        {
            get { return _wordwrap; }
            set { _wordwrap = value; }
        }
    }
    /// <summary>
    /// One vertex of an annotation path, stored as integer x and y attributes.
    /// </summary>
    [Serializable]
    public class Point
    {
        private int _x;
        private int _y;

        [System.Xml.Serialization.XmlAttribute("x")]
        public int x
        {
            get { return _x; }
            set { _x = value; }
        }
        [System.Xml.Serialization.XmlAttribute("y")]
        public int y
        {
            get { return _y; }
            set { _y = value; }
        }
    }
}
