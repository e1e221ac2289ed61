/*
 * Turns an image file into a rendition file. Render reads the source into a Bitmap and applies the
 * actions that Actions takes from ActionListInformation, in sequence order. It then scales to the
 * target size, sets the resolution, encodes to memory and writes the bytes. Each change builds a
 * new Bitmap through Scaled, Flipped, Rotated or Clone, and Replace disposes the one it
 * supersedes, so Render holds one live image, which its finally block disposes. WriteResolution
 * patches the encoded bytes afterwards, using BigEndian and Crc32 for a PNG chunk. Failures come
 * back as ALEngineError XML, and null means the target file was written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// Renders an image into another format, size and resolution, after the actions of ActionListInformation
    /// (&lt;ACTIONLIST&gt;&lt;ACTION SEQUENCENUMBER='1' NAME='crop' ARGUMENT='WxH+X+Y'/&gt;&lt;/ACTIONLIST&gt;; also resize 'WxH',
    /// flip '0' left to right or '1' top to bottom, rotate by degrees clockwise), with System.Drawing on this machine.
    /// It reads and writes JPEG, PNG, GIF, BMP and TIFF (the resolution is written for JPEG, PNG and
    /// BMP; GIF has none, and a TIFF keeps what libgdiplus writes); an image is already flat, so the flatten
    /// condition of ProcessingConditions changes nothing. UseMediaProcessor (rendering by the media server's processor)
    /// is kept, but the rendering always runs here.
    /// </summary>
    public class DynamicRendering : ALBaseEngine
    {
        private bool m_UseMediaProcessor;

        public string ActionListInformation { get; set; }
        public string ProcessingConditions { get; set; }

        public DynamicRendering(UInt64 UserID, UInt64 SessionID, string Language, string TenantName, bool UseMediaProcessor) : base(SessionID, UserID, Language, TenantName)
        {
            m_UseMediaProcessor = UseMediaProcessor;
        }

        /// <summary>
        /// Writes the rendition of SourceFilePath to TargetFilePath in TargetFormat (JPG, PNG, GIF, BMP, TIF). A
        /// height or width of 0 follows the other one's scale (both 0 keep the size); a DPI of 0 keeps the image's.
        /// </summary>
        public string Render(string SourceFilePath, string TargetFilePath, string TargetFormat, int TargetHeight, int TargetWidth, int TargetDPI)
        {
            ALEngineError objError = new ALEngineError();
            ImageFormat objFormat = null;
            Bitmap objImage = null;

            try
            {
                // The format is checked before the source is opened, so an unknown target format
                // never reads the file.
                objFormat = FormatOf(TargetFormat);
                if (objFormat == null)
                {
                    objError.AppendError("DYNAMICRENDERING_FORMATNOTSUPPORTED", GetType().ToString(), "Render", "The format " + TargetFormat + " cannot be rendered.");
                    return objError.ErrorCollectionXML;
                }
                // Read through a stream: Image.FromFile does not take the '\' paths on Mono.
                using (FileStream objSource = new FileStream(SourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (Image objSourceImage = Image.FromStream(objSource))
                {
                    // Image.FromStream needs its stream for as long as the image lives, so the
                    // pixels are copied into a Bitmap that outlives the using blocks. The
                    // resolution is set on the copy so that the later steps, which each pass it
                    // on, start from the source's.
                    objImage = new Bitmap(objSourceImage);
                    objImage.SetResolution(objSourceImage.HorizontalResolution, objSourceImage.VerticalResolution);
                }
                foreach (XmlElement objAction in Actions())
                {
                    // The groups for "WxH+X+Y" are 1 = W, 2 = H, 3 = the whole offset part, 4 = X
                    // and 5 = Y. For "WxH" alone, group 3 fails, and for an argument of another
                    // shape the whole match fails. Signed offsets parse, since int.Parse accepts a
                    // leading + or -.
                    Match objGeometry = Regex.Match(objAction.GetAttribute("ARGUMENT"), @"^(\d+)x(\d+)(([+-]\d+)([+-]\d+))?$");
                    double dAngle;
                    switch (objAction.GetAttribute("NAME").ToLower())
                    {
                        case "crop":
                            // A crop needs the offset part; without it, control falls through to
                            // the unsupported-action error.
                            if (objGeometry.Groups[3].Success)
                            {
                                // The requested area is clipped to the image. On a 100x80 image,
                                // "50x50+70+40" becomes the rectangle at 70,40 sized 30x40.
                                Rectangle objArea = Rectangle.Intersect(new Rectangle(0, 0, objImage.Width, objImage.Height), new Rectangle(int.Parse(objGeometry.Groups[4].Value),
                                    int.Parse(objGeometry.Groups[5].Value), int.Parse(objGeometry.Groups[1].Value), int.Parse(objGeometry.Groups[2].Value)));
                                objImage = Replace(objImage, objImage.Clone(objArea, objImage.PixelFormat));
                                continue;
                            }
                            break;
                        case "resize":
                            // A resize takes only "WxH"; an offset or an unmatched argument ends
                            // in the unsupported-action error.
                            if (objGeometry.Success && !objGeometry.Groups[3].Success)
                            {
                                objImage = Replace(objImage, Scaled(objImage, int.Parse(objGeometry.Groups[1].Value), int.Parse(objGeometry.Groups[2].Value)));
                                continue;
                            }
                            break;
                        case "flip":
                            // Only the argument "0" mirrors left to right, and any other value
                            // mirrors top to bottom.
                            objImage = Replace(objImage, Flipped(objImage, objAction.GetAttribute("ARGUMENT") == "0"));
                            continue;
                        case "rotate":
                            // The angle is parsed with the invariant culture, so "22.5" means the
                            // same under every locale; text that is not a number is reported as
                            // unsupported.
                            if (double.TryParse(objAction.GetAttribute("ARGUMENT"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dAngle))
                            {
                                objImage = Replace(objImage, Rotated(objImage, dAngle));
                                continue;
                            }
                            break;
                    }
                    // This is reached only by a case that breaks out of the switch or by an
                    // unknown NAME. It stops the whole render, and no target file is written.
                    objError.AppendError("DYNAMICRENDERING_ACTIONNOTSUPPORTED", GetType().ToString(), "Render", "The action " + objAction.OuterXml + " is not supported.");
                    return objError.ErrorCollectionXML;
                }
                if (TargetHeight > 0 || TargetWidth > 0)
                {
                    // A missing side follows the other's scale. For an 800x600 image with
                    // TargetHeight 300 and TargetWidth 0, the width is round(800*300/600) = 400.
                    // Math.Max keeps each side at least 1 pixel.
                    int iWidth = TargetWidth > 0 ? TargetWidth : Math.Max(1, (int)Math.Round((double)objImage.Width * TargetHeight / objImage.Height));
                    int iHeight = TargetHeight > 0 ? TargetHeight : Math.Max(1, (int)Math.Round((double)objImage.Height * TargetWidth / objImage.Width));
                    objImage = Replace(objImage, Scaled(objImage, iWidth, iHeight));
                }
                if (TargetDPI > 0)
                {
                    objImage.SetResolution(TargetDPI, TargetDPI);
                }
                using (MemoryStream objRendered = new MemoryStream())
                {
                    // The image is encoded to memory first, so the header can be patched before
                    // anything reaches the target path.
                    objImage.Save(objRendered, objFormat);
                    byte[] bytRendered = objRendered.ToArray();
                    if (TargetDPI > 0)
                    {
                        // Without a target DPI, the bytes are written as the encoder produced
                        // them.
                        bytRendered = WriteResolution(bytRendered, objFormat, TargetDPI);
                    }
                    File.WriteAllBytes(TargetFilePath, bytRendered);
                }
                return null;
            }
            catch (Exception ex)
            {
                objError.AppendError("DYNAMICRENDERING_RENDERFAILED", GetType().ToString(), "Render", ex, null);
                ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
                ALCommon.WriteLog(TenantName, "DynamicRendering", "DynamicRendering", SessionID.ToString(), "Render of " + SourceFilePath + " to " + TargetFilePath + " failed: " + ex.Message);
                return objError.ErrorCollectionXML;
            }
            finally
            {
                // This runs on success, error and exception alike, and disposes whichever Bitmap
                // Replace last handed back.
                if (objImage != null)
                {
                    objImage.Dispose();
                }
            }
        }

        /// <summary>
        /// The ACTIONs of ActionListInformation in SEQUENCENUMBER order.
        /// </summary>
        private List<XmlElement> Actions()
        {
            List<XmlElement> listActions = new List<XmlElement>();
            // An empty or null action list gives no actions, so Render only scales and sets the
            // resolution.
            if (!string.IsNullOrEmpty(ActionListInformation))
            {
                XmlDocument objActionDoc = new XmlDocument();
                objActionDoc.LoadXml(ActionListInformation);
                foreach (XmlElement objAction in objActionDoc.SelectNodes("ACTIONLIST/ACTION"))
                {
                    listActions.Add(objAction);
                }
                // A missing SEQUENCENUMBER reads as 0 through the "0" prefix. List.Sort is not
                // stable, so actions with equal numbers have no fixed order.
                listActions.Sort(delegate (XmlElement First, XmlElement Second)
                {
                    return int.Parse("0" + First.GetAttribute("SEQUENCENUMBER")).CompareTo(int.Parse("0" + Second.GetAttribute("SEQUENCENUMBER")));
                });
            }
            return listActions;
        }

        /// <summary>
        /// Writes the resolution into the header of a JPEG (JFIF density), PNG (pHYs) or BMP (pixels per metre):
        /// libgdiplus, System.Drawing's library on Mono, leaves it out.
        /// </summary>
        private static byte[] WriteResolution(byte[] ImageBytes, ImageFormat Format, int DPI)
        {
            // A density in pixels per metre for BMP and PNG: 300 DPI gives round(300 / 0.0254) =
            // 11811.
            int iPerMetre = (int)Math.Round(DPI / 0.0254);
            // The JFIF APP0 segment must directly follow the SOI marker; otherwise the JPEG is
            // returned as it is.
            if (Format.Equals(ImageFormat.Jpeg) && ImageBytes.Length > 18 && ImageBytes[2] == 0xFF && ImageBytes[3] == 0xE0 && System.Text.Encoding.ASCII.GetString(ImageBytes, 6, 5) == "JFIF\0")
            {
                // A units byte of 1 means dots per inch. The X and Y densities follow as
                // big-endian 16-bit values, so 300 is written as 1 and 44.
                ImageBytes[13] = 1;
                ImageBytes[14] = ImageBytes[16] = (byte)(DPI >> 8);
                ImageBytes[15] = ImageBytes[17] = (byte)DPI;
            }
            else if (Format.Equals(ImageFormat.Bmp) && ImageBytes.Length > 46 && BitConverter.ToInt32(ImageBytes, 14) >= 40)
            {
                BitConverter.GetBytes(iPerMetre).CopyTo(ImageBytes, 38);
                BitConverter.GetBytes(iPerMetre).CopyTo(ImageBytes, 42);
            }
            else if (Format.Equals(ImageFormat.Png))
            {
                // The chunks after the signature: length, type, data, CRC of type and data. pHYs goes right after IHDR.
                List<byte> listPng = new List<byte>(ImageBytes);
                // Holds a chunk of 4 length bytes, 4 type bytes, 9 data bytes (X, Y and the unit)
                // and a 4-byte CRC, 21 bytes in all.
                byte[] bytChunk = new byte[21];
                int iPosition = 8;
                // The walk starts after the 8-byte signature and stops once fewer than 8 bytes
                // remain for a length and a type.
                while (iPosition + 8 <= listPng.Count)
                {
                    int iLength = (listPng[iPosition] << 24) | (listPng[iPosition + 1] << 16) | (listPng[iPosition + 2] << 8) | listPng[iPosition + 3];
                    if (System.Text.Encoding.ASCII.GetString(listPng.GetRange(iPosition + 4, 4).ToArray()) == "pHYs")
                    {
                        // Every existing pHYs is removed, and the position stays put so the chunk
                        // that slides into its place is read next. Only the new chunk is left.
                        listPng.RemoveRange(iPosition, iLength + 12);
                        continue;
                    }
                    iPosition += iLength + 12;
                }
                BigEndian(9, bytChunk, 0);
                System.Text.Encoding.ASCII.GetBytes("pHYs").CopyTo(bytChunk, 4);
                BigEndian(iPerMetre, bytChunk, 8);
                BigEndian(iPerMetre, bytChunk, 12);
                bytChunk[16] = 1;
                BigEndian((int)Crc32(bytChunk, 4, 13), bytChunk, 17);
                // Offset 33 is the 8-byte signature plus the IHDR chunk (13 data bytes plus 12),
                // which puts pHYs right after IHDR.
                listPng.InsertRange(33, bytChunk);
                return listPng.ToArray();
            }
            return ImageBytes;
        }

        private static void BigEndian(int Value, byte[] Data, int Offset)
        {
            Data[Offset] = (byte)(Value >> 24);
            Data[Offset + 1] = (byte)(Value >> 16);
            Data[Offset + 2] = (byte)(Value >> 8);
            Data[Offset + 3] = (byte)Value;
        }

        private static uint Crc32(byte[] Data, int Offset, int Length)
        {
            uint uiCrc = 0xFFFFFFFF;
            for (int i = Offset; i < Offset + Length; i++)
            {
                uiCrc ^= Data[i];
                for (int j = 0; j < 8; j++)
                {
                    // This is the bitwise, reflected CRC-32 used by PNG. The final complement
                    // gives the standard check value, which BigEndian stores through an int cast
                    // that keeps all 32 bits.
                    uiCrc = (uiCrc & 1) != 0 ? (uiCrc >> 1) ^ 0xEDB88320 : uiCrc >> 1;
                }
            }
            return ~uiCrc;
        }

        /// <summary>
        /// The image drawn at Width by Height, keeping its resolution.
        /// </summary>
        private static Bitmap Scaled(Bitmap Image, int Width, int Height)
        {
            Bitmap objResized = new Bitmap(Width, Height);
            using (Graphics objGraphics = Graphics.FromImage(objResized))
            {
                objGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                objGraphics.DrawImage(Image, 0, 0, Width, Height);
            }
            objResized.SetResolution(Image.HorizontalResolution, Image.VerticalResolution);
            return objResized;
        }

        /// <summary>
        /// The image mirrored left to right (Horizontal) or top to bottom. Drawn, as RotateFlip's flips leave the image as
        /// it was on libgdiplus.
        /// </summary>
        private static Bitmap Flipped(Bitmap Image, bool Horizontal)
        {
            Bitmap objFlipped = new Bitmap(Image.Width, Image.Height);
            using (Graphics objGraphics = Graphics.FromImage(objFlipped))
            {
                // The three points are where the source's upper-left, upper-right and lower-left
                // corners land. Swapping the x or y values mirrors the image.
                objGraphics.DrawImage(Image, Horizontal ? new Point[] { new Point(Image.Width, 0), new Point(0, 0), new Point(Image.Width, Image.Height) } :
                    new Point[] { new Point(0, Image.Height), new Point(Image.Width, Image.Height), new Point(0, 0) });
            }
            objFlipped.SetResolution(Image.HorizontalResolution, Image.VerticalResolution);
            return objFlipped;
        }

        /// <summary>
        /// The image turned Angle degrees clockwise, on a canvas that holds it whole (its corners left transparent).
        /// </summary>
        private static Bitmap Rotated(Bitmap Image, double Angle)
        {
            double dCos = Math.Abs(Math.Cos(Angle * Math.PI / 180)), dSin = Math.Abs(Math.Sin(Angle * Math.PI / 180));
            // The canvas is the rotated image's bounding box. A 100x50 image at 90 degrees gives
            // 50x100, and at 45 degrees gives round(150 * 0.7071) = 106 on each side.
            Bitmap objRotated = new Bitmap((int)Math.Round(Image.Width * dCos + Image.Height * dSin), (int)Math.Round(Image.Width * dSin + Image.Height * dCos));
            using (Graphics objGraphics = Graphics.FromImage(objRotated))
            {
                // The origin moves to the canvas centre before rotating, and the image is drawn
                // centred on it, so it turns about its own middle.
                objGraphics.TranslateTransform(objRotated.Width / 2f, objRotated.Height / 2f);
                objGraphics.RotateTransform((float)Angle);
                objGraphics.DrawImage(Image, -Image.Width / 2f, -Image.Height / 2f, Image.Width, Image.Height);
            }
            objRotated.SetResolution(Image.HorizontalResolution, Image.VerticalResolution);
            return objRotated;
        }

        private static Bitmap Replace(Bitmap Old, Bitmap New)
        {
            // The old Bitmap is disposed only after its successor exists, because each caller
            // builds the new one from the old one first.
            Old.Dispose();
            return New;
        }

        private static ImageFormat FormatOf(string Format)
        {
            // Null, surrounding spaces, leading dots and letter case are ignored, so ".jpeg" maps
            // to JPEG. Anything else returns null, which Render reports as unsupported.
            switch ((Format ?? "").Trim().TrimStart('.').ToUpper())
            {
                case "JPG":
                case "JPEG":
                    return ImageFormat.Jpeg;
                case "PNG":
                    return ImageFormat.Png;
                case "GIF":
                    return ImageFormat.Gif;
                case "BMP":
                    return ImageFormat.Bmp;
                case "TIF":
                case "TIFF":
                    return ImageFormat.Tiff;
            }
            return null;
        }
    }
}
