/*
 * Moves facet values between asset XML and the XMP packet of asset files, both directions driven
 * by the same facet-to-XMP mapping. EmbedXMPIntoFile builds a packet from the asset's field values
 * with PrepareXMPPacket, splices it into a JPEG as an APP1 segment, drops any earlier XMP segments
 * and rewrites the file. ExtractXMPFromFile goes the other way: it cuts the first x:xmpmeta
 * element out of a file's bytes, looks up each mapped property in its rdf:Description elements and
 * builds the Root/relationship/facet/field answer. No state is kept between calls, and errors come
 * back as strings rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza.Metadata
{
    /// <summary>
    /// XMP metadata of asset files. The facet-to-XMP mapping is a MetadataFacetMapping document:
    /// Solution/FacetToXMP/Facet[@RelationshipName]/XMP/XMPProperty[@FieldName, @Namespace, @Name], where Name is the
    /// XMP property as prefix:name (for example dc:title) and Namespace its namespace URI.
    /// </summary>
    public static class MetadataHandler
    {
        /// <summary>
        /// Identifier that opens an XMP APP1 segment's payload, null terminator included; its
        /// character count equals its byte count, which the segment scan relies on when comparing
        /// it with ASCII-decoded bytes.
        /// </summary>
        private const string XMPHeader = "http://ns.adobe.com/xap/1.0/\0";
        private const string RDFNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";

        /// <summary>
        /// Writes the mapped facet values of AssetXML (DIGITALASSET/&lt;relationship&gt;/&lt;facet&gt;/&lt;field&gt;, as a
        /// search answers it) into the file as its XMP packet, replacing the XMP it had. The file is written in
        /// place; JPEG files take the packet in an APP1 segment. Null on success, else the error message.
        /// </summary>
        public static string EmbedXMPIntoFile(string XMPProcessor, string FilePath, string AssetXML, string FacetMappingXML)
        {
            try
            {
                byte[] bytFile = File.ReadAllBytes(FilePath);
                // A JPEG starts with the SOI marker FF D8; anything else is refused before the
                // file is touched, so non-JPEG files are never rewritten.
                if (bytFile.Length < 4 || bytFile[0] != 0xFF || bytFile[1] != 0xD8)
                {
                    return "XMP cannot be embedded into " + Path.GetFileName(FilePath) + " with the XMP processor '" + XMPProcessor + "': only JPEG files are handled.";
                }
                byte[] bytSegment = Encoding.UTF8.GetBytes(XMPHeader + PrepareXMPPacket(AssetXML, FacetMappingXML));
                // The segment length field is 16 bits and counts its own two bytes, so the payload
                // may be at most 65535 - 2 = 65533 bytes.
                if (bytSegment.Length > 65533)
                {
                    return "The XMP packet for " + Path.GetFileName(FilePath) + " is larger than a JPEG segment.";
                }
                using (MemoryStream objOutput = new MemoryStream())
                {
                    // Output order is SOI, then the new APP1 segment directly after it, ahead of
                    // every segment the file already had.
                    objOutput.Write(bytFile, 0, 2);
                    objOutput.WriteByte(0xFF);
                    objOutput.WriteByte(0xE1);
                    // Big-endian length including the two length bytes: a 1000-byte payload gives
                    // 1002, written as 0x03 then 0xEA.
                    objOutput.WriteByte((byte)((bytSegment.Length + 2) >> 8));
                    objOutput.WriteByte((byte)((bytSegment.Length + 2) & 0xFF));
                    objOutput.Write(bytSegment, 0, bytSegment.Length);
                    // The segments up to the image data, without the XMP APP1 segments the file had, then the rest.
                    int iPosition = 2;
                    // Walks the marker segments until the start-of-scan marker FF DA or a byte
                    // that is not FF; from there on the length is not in a header, so those bytes
                    // are copied unchanged below.
                    while (iPosition + 4 <= bytFile.Length && bytFile[iPosition] == 0xFF && bytFile[iPosition + 1] != 0xDA)
                    {
                        int iLength = (bytFile[iPosition + 2] << 8) | bytFile[iPosition + 3];
                        // An APP1 counts as XMP only if it is long enough to hold the identifier
                        // and starts with it; Exif APP1 segments fail the comparison and are kept.
                        bool bIsXMP = bytFile[iPosition + 1] == 0xE1 && iLength >= XMPHeader.Length + 2
                            && Encoding.ASCII.GetString(bytFile, iPosition + 4, XMPHeader.Length) == XMPHeader;
                        if (!bIsXMP)
                        {
                            objOutput.Write(bytFile, iPosition, iLength + 2);
                        }
                        // Segment length plus the two marker bytes moves to the next marker.
                        iPosition += iLength + 2;
                    }
                    objOutput.Write(bytFile, iPosition, bytFile.Length - iPosition);
                    // The file is rewritten in one call only after the new image is complete in
                    // memory; an exception before this point leaves the file as it was.
                    File.WriteAllBytes(FilePath, objOutput.ToArray());
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure, including I/O errors and parse errors of the asset or mapping XML,
                // comes back as the exception's message instead of propagating.
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads the file's XMP packet (x:xmpmeta, found in the file's bytes) and answers the values of the mapped XMP
        /// properties as MetadataXML: Root/&lt;relationship&gt;/&lt;facet&gt;/&lt;field&gt;, the facet element named by the mapping's
        /// Facet/@FacetName (else its RelationshipName); the items of an rdf:Alt, Seq or Bag are joined with "; ".
        /// MetadataXML is null when the file has no XMP. Null on success, else the error message.
        /// </summary>
        public static string ExtractXMPFromFile(string XMPProcessor, string FilePath, string FacetMappingXML, ref string MetadataXML)
        {
            try
            {
                // The whole file is decoded as UTF-8 only to find the packet text; the surrounding
                // binary bytes do not matter because only the substring between the markers is
                // parsed.
                string strFile = Encoding.UTF8.GetString(File.ReadAllBytes(FilePath));
                int iStart = strFile.IndexOf("<x:xmpmeta");
                // Only the first x:xmpmeta element is used; its end is searched from its start so
                // that an earlier closing tag can't pair with it.
                int iEnd = strFile.IndexOf("</x:xmpmeta>", iStart < 0 ? 0 : iStart);
                XmlDocument objXMPDoc = new XmlDocument();
                XmlDocument objMappingDoc = new XmlDocument();
                XmlDocument objOutputDoc = new XmlDocument();
                XmlNamespaceManager objNamespaces = new XmlNamespaceManager(objXMPDoc.NameTable);

                // Cleared before the no-packet check so a file without XMP answers null rather
                // than the caller's previous value.
                MetadataXML = null;
                if (iStart < 0 || iEnd < 0)
                {
                    return null;
                }
                // External resolution is switched off for the packet taken from the file.
                objXMPDoc.XmlResolver = null;
                objXMPDoc.LoadXml(strFile.Substring(iStart, iEnd - iStart + "</x:xmpmeta>".Length));
                objMappingDoc.LoadXml(FacetMappingXML);
                objOutputDoc.AppendChild(objOutputDoc.CreateElement("Root"));
                objNamespaces.AddNamespace("rdf", RDFNamespace);
                // descendant-or-self matches the mapping whether Solution is the root element or
                // nested below it.
                foreach (XmlElement objFacet in objMappingDoc.DocumentElement.SelectNodes("descendant-or-self::Solution/FacetToXMP/Facet"))
                {
                    foreach (XmlElement objProperty in objFacet.SelectNodes("XMP/XMPProperty"))
                    {
                        string[] strName = objProperty.GetAttribute("Name").Split(':');
                        string strValue = null;
                        foreach (XmlElement objDescription in objXMPDoc.SelectNodes("//rdf:Description", objNamespaces))
                        {
                            // Only names of the form prefix:name are looked up; the property may
                            // be an attribute of rdf:Description (the short form) or a child
                            // element, matched by local name and namespace URI, never by prefix.
                            XmlNode objValue = strName.Length == 2 ? (XmlNode)objDescription.GetAttributeNode(strName[1], objProperty.GetAttribute("Namespace")) ??
                                objDescription[strName[1], objProperty.GetAttribute("Namespace")] : null;
                            // The first rdf:Description holding the property supplies the value;
                            // later ones are still scanned but ignored.
                            if (objValue != null && strValue == null)
                            {
                                List<string> listItems = new List<string>();
                                // Array values sit as rdf:li items inside an rdf:Alt, Seq or Bag
                                // child: a Bag of red and blue gives "red; blue", while an
                                // attribute or simple element has no such items and gives its
                                // text.
                                foreach (XmlNode objItem in objValue.SelectNodes("*/rdf:li", objNamespaces))
                                {
                                    listItems.Add(objItem.InnerText);
                                }
                                strValue = listItems.Count > 0 ? string.Join("; ", listItems.ToArray()) : objValue.InnerText;
                            }
                        }
                        if (strValue != null)
                        {
                            string strRelationship = objFacet.GetAttribute("RelationshipName");
                            string strFacetName = objFacet.GetAttribute("FacetName") == "" ? strRelationship : objFacet.GetAttribute("FacetName");
                            // The relationship element is created once, together with its facet
                            // element, on the first value for that relationship; ParentNode steps
                            // back from the facet to the relationship.
                            XmlNode objRelationship = objOutputDoc.DocumentElement.SelectSingleNode("*[name()='" + strRelationship + "']") ??
                                objOutputDoc.DocumentElement.AppendChild(objOutputDoc.CreateElement(strRelationship)).AppendChild(objOutputDoc.CreateElement(strFacetName)).ParentNode;
                            // Fields always go into the relationship's first child, so two Facet
                            // entries with the same RelationshipName but different FacetName both
                            // fill the facet element created first.
                            objRelationship.FirstChild.AppendChild(objOutputDoc.CreateElement(objProperty.GetAttribute("FieldName"))).InnerText = strValue;
                        }
                    }
                }
                // A mapping that matched nothing still gives an empty Root element, which differs
                // from the null answered for a file without XMP.
                MetadataXML = objOutputDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return "XMP could not be read from " + Path.GetFileName(FilePath) + " with the XMP processor '" + XMPProcessor + "': " + ex.Message;
            }
        }

        /// <summary>
        /// The XMP packet: one rdf:Description with each mapped field's value (several values of a field joined with
        /// "; ").
        /// </summary>
        private static string PrepareXMPPacket(string AssetXML, string FacetMappingXML)
        {
            XmlDocument objAssetDoc = new XmlDocument();
            XmlDocument objMappingDoc = new XmlDocument();
            StringBuilder sbPacket = new StringBuilder();
            XmlWriterSettings objSettings = new XmlWriterSettings();

            objAssetDoc.LoadXml(AssetXML);
            objMappingDoc.LoadXml(FacetMappingXML);
            objSettings.OmitXmlDeclaration = true;
            // The opening xpacket instruction is put in the builder before the writer is created,
            // so the writer's output follows it.
            sbPacket.Append("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>");
            using (XmlWriter objWriter = XmlWriter.Create(sbPacket, objSettings))
            {
                objWriter.WriteStartElement("x", "xmpmeta", "adobe:ns:meta/");
                objWriter.WriteStartElement("rdf", "RDF", RDFNamespace);
                objWriter.WriteStartElement("rdf", "Description", RDFNamespace);
                objWriter.WriteAttributeString("rdf", "about", RDFNamespace, "");
                foreach (XmlElement objFacet in objMappingDoc.DocumentElement.SelectNodes("descendant-or-self::Solution/FacetToXMP/Facet"))
                {
                    foreach (XmlElement objProperty in objFacet.SelectNodes("XMP/XMPProperty"))
                    {
                        List<string> listValues = new List<string>();
                        // Values are taken from every facet element under the relationship (the
                        // middle *), not only one facet; names are compared with name(), so any
                        // prefixes in AssetXML must match exactly.
                        foreach (XmlNode objValue in objAssetDoc.DocumentElement.SelectNodes("*[name()='" + objFacet.GetAttribute("RelationshipName") + "']/*/*[name()='" + objProperty.GetAttribute("FieldName") + "']"))
                        {
                            listValues.Add(objValue.InnerText);
                        }
                        string[] strName = objProperty.GetAttribute("Name").Split(':');
                        // Fields with no value, and Names without exactly one colon, write
                        // nothing; two keyword elements k1 and k2 give one element holding "k1;
                        // k2".
                        if (listValues.Count > 0 && strName.Length == 2)
                        {
                            // The writer declares the property's namespace with its prefix where
                            // it is first needed.
                            objWriter.WriteElementString(strName[0], strName[1], objProperty.GetAttribute("Namespace"), string.Join("; ", listValues.ToArray()));
                        }
                    }
                }
                // Closes Description, RDF and xmpmeta, in that order.
                objWriter.WriteEndElement();
                objWriter.WriteEndElement();
                objWriter.WriteEndElement();
            }
            // Appended after the writer is disposed, so its buffered output is already flushed
            // into the builder ahead of the end marker.
            sbPacket.Append("<?xpacket end=\"w\"?>");
            return sbPacket.ToString();
        }
    }
}
