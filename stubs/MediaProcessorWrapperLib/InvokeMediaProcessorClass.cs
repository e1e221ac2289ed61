// Stand-in for MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass, the COM wrapper of the native media processor
// (it ran the generator programs named by the file format list), which no registry serves and which needs COM.
// Only GetInfo, GeneratePreviewFile and GenerateThumbnailFile, with the members their callers use around them: SetFileAttributes names the
// file, GetInfo reads the image's height, width, depth (bits per pixel) and resolution (DPI) from the file's own header
// for JPEG, PNG, GIF, BMP and TIFF, found by their signatures. A file that gives no resolution counts as 72 DPI.
// GenerateThumbnailFile writes the image scaled to fit the output size as a JPEG of the given quality (System.Drawing),
// GeneratePreviewFile likewise in the output format; both answer the output's height, width, depth and DPI.
// ReturnValue is 0 on success; otherwise ErrorMessage tells why. GeneratorName, MediaProcessorFolderPath and
// ThreadTimeout are kept but not needed: no outside program runs.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace MEDIAPROCESSORWRAPPERLib
{
    public class InvokeMediaProcessorClass
    {
        private const int DefaultDPI = 72;
        private string m_SourceFile;
        private string m_OutputFile;
        private int m_OutputHeight;
        private int m_OutputWidth;
        private int m_Quality;
        private string m_OutputFormat;

        public string GeneratorName { get; set; }
        public string MediaProcessorFolderPath { get; set; }
        public int ThreadTimeout { get; set; }
        public int ReturnValue { get; private set; }
        public string ErrorMessage { get; private set; }
        public int Height { get; private set; }
        public int Width { get; private set; }
        public int Depth { get; private set; }
        public int DPI { get; private set; }
        // The object and the asset the request is for (the native processor's own bookkeeping); kept, not needed.
        public int ObjectIDLD { get; set; }
        public int ObjectIDLH { get; set; }
        public string AssetPtr { get; set; }
        public string AlertPtr { get; set; }

        /// <summary>
        /// Names the file to work on (SourceFile); the other values describe an output to generate, which GetInfo
        /// does not need.
        /// </summary>
        public void SetFileAttributes(string SourceFile, string TempSourceFile, string OutputFile, string OutputFormat, string FileType,
            int OutputHeight, int OutputWidth, int OutputDepth, int OutputDPI, int Quality, string SourceFileName)
        {
            m_SourceFile = SourceFile;
            m_OutputFile = OutputFile;
            m_OutputHeight = OutputHeight;
            m_OutputWidth = OutputWidth;
            m_Quality = Quality;
            m_OutputFormat = OutputFormat;
        }

        /// <summary>
        /// The source image, scaled down to fit OutputWidth x OutputHeight (0: no limit) with its proportions kept, in
        /// OutputFile as OutputFormat (JPEG, PNG, GIF, BMP or TIFF; JPEG otherwise); Height, Width, Depth and DPI are
        /// the preview's.
        /// </summary>
        public void GeneratePreviewFile()
        {
            ImageFormat objFormat = ImageFormat.Jpeg;
            string strFormat = (m_OutputFormat ?? "").ToUpper() == "TIF" ? "TIFF" : m_OutputFormat;
            ErrorMessage = null;
            try
            {
                foreach (ImageFormat objOne in new ImageFormat[] { ImageFormat.Png, ImageFormat.Gif, ImageFormat.Bmp, ImageFormat.Tiff })
                {
                    if (string.Compare(objOne.ToString(), strFormat, true) == 0)
                    {
                        objFormat = objOne;
                    }
                }
                using (Image objSource = Image.FromStream(new MemoryStream(File.ReadAllBytes(m_SourceFile))))
                {
                    double dblScale = Math.Min(1.0, Math.Min(m_OutputWidth > 0 ? (double)m_OutputWidth / objSource.Width : 1.0, m_OutputHeight > 0 ? (double)m_OutputHeight / objSource.Height : 1.0));
                    using (Bitmap objPreview = new Bitmap(Math.Max(1, (int)(objSource.Width * dblScale)), Math.Max(1, (int)(objSource.Height * dblScale))))
                    {
                        using (Graphics objGraphics = Graphics.FromImage(objPreview))
                        {
                            objGraphics.DrawImage(objSource, 0, 0, objPreview.Width, objPreview.Height);
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_OutputFile)));
                        using (FileStream objOutput = new FileStream(m_OutputFile, FileMode.Create))
                        {
                            objPreview.Save(objOutput, objFormat);
                        }
                        Width = objPreview.Width;
                        Height = objPreview.Height;
                        Depth = Image.GetPixelFormatSize(objPreview.PixelFormat);
                        DPI = (int)Math.Round(objPreview.HorizontalResolution);
                    }
                }
                ReturnValue = 0;
            }
            catch (Exception ex)
            {
                ReturnValue = 1;
                ErrorMessage = "GeneratePreviewFile failed for " + m_SourceFile + ": " + ex.Message;
            }
        }

        /// <summary>
        /// The source image, scaled down to fit OutputWidth x OutputHeight with its proportions kept, as a JPEG of
        /// the given quality in OutputFile.
        /// </summary>
        public void GenerateThumbnailFile()
        {
            ErrorMessage = null;
            try
            {
                using (Image objSource = Image.FromStream(new MemoryStream(File.ReadAllBytes(m_SourceFile))))
                {
                    double dblScale = Math.Min(1.0, Math.Min((double)m_OutputWidth / objSource.Width, (double)m_OutputHeight / objSource.Height));
                    using (Bitmap objThumbnail = new Bitmap(Math.Max(1, (int)(objSource.Width * dblScale)), Math.Max(1, (int)(objSource.Height * dblScale))))
                    {
                        using (Graphics objGraphics = Graphics.FromImage(objThumbnail))
                        {
                            objGraphics.DrawImage(objSource, 0, 0, objThumbnail.Width, objThumbnail.Height);
                        }
                        EncoderParameters objParameters = new EncoderParameters(1);
                        objParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)m_Quality);
                        using (FileStream objOutput = new FileStream(m_OutputFile, FileMode.Create))
                        {
                            objThumbnail.Save(objOutput, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid), objParameters);
                        }
                        Width = objThumbnail.Width;
                        Height = objThumbnail.Height;
                        Depth = Image.GetPixelFormatSize(objThumbnail.PixelFormat);
                        DPI = (int)Math.Round(objThumbnail.HorizontalResolution);
                    }
                }
                ReturnValue = 0;
            }
            catch (Exception ex)
            {
                ReturnValue = 1;
                ErrorMessage = "GenerateThumbnailFile failed for " + m_SourceFile + ": " + ex.Message;
            }
        }

        public void GetInfo()
        {
            Height = Width = Depth = DPI = 0;
            ErrorMessage = null;
            try
            {
                using (FileStream objStream = new FileStream(m_SourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] bytHeader = new byte[8];
                    int iRead = objStream.Read(bytHeader, 0, bytHeader.Length);
                    objStream.Position = 0;
                    if (iRead >= 2 && bytHeader[0] == 0xFF && bytHeader[1] == 0xD8)
                    {
                        ReadJpeg(new BinaryReader(objStream));
                    }
                    else if (iRead == 8 && bytHeader[0] == 0x89 && Encoding.ASCII.GetString(bytHeader, 1, 3) == "PNG")
                    {
                        ReadPng(new BinaryReader(objStream));
                    }
                    else if (iRead >= 6 && Encoding.ASCII.GetString(bytHeader, 0, 3) == "GIF")
                    {
                        ReadGif(new BinaryReader(objStream));
                    }
                    else if (iRead >= 2 && bytHeader[0] == 'B' && bytHeader[1] == 'M')
                    {
                        ReadBmp(new BinaryReader(objStream));
                    }
                    else if (iRead >= 4 && ((bytHeader[0] == 'I' && bytHeader[1] == 'I' && bytHeader[2] == 42) || (bytHeader[0] == 'M' && bytHeader[1] == 'M' && bytHeader[3] == 42)))
                    {
                        byte[] bytFile = new byte[objStream.Length];
                        objStream.Read(bytFile, 0, bytFile.Length);
                        ReadTiff(bytFile, 0, true);
                    }
                    else
                    {
                        throw new InvalidDataException("The file is not a JPEG, PNG, GIF, BMP or TIFF image.");
                    }
                }
                if (Width <= 0 || Height <= 0)
                {
                    throw new InvalidDataException("The image header gives no size.");
                }
                if (DPI <= 0)
                {
                    DPI = DefaultDPI;
                }
                ReturnValue = 0;
            }
            catch (Exception ex)
            {
                ReturnValue = 1;
                ErrorMessage = "GetInfo failed for " + m_SourceFile + ": " + ex.Message;
            }
        }

        /// <summary>
        /// Segments up to the frame header (SOFn: precision, height, width, components); JFIF APP0 or Exif APP1
        /// gives the resolution.
        /// </summary>
        private void ReadJpeg(BinaryReader Reader)
        {
            Reader.ReadBytes(2);
            while (true)
            {
                int iMarker;
                while ((iMarker = Reader.ReadByte()) != 0xFF)
                {
                }
                while ((iMarker = Reader.ReadByte()) == 0xFF)
                {
                }
                if (iMarker == 0xD8 || iMarker == 0x01 || (iMarker >= 0xD0 && iMarker <= 0xD7))
                {
                    continue;
                }
                int iLength = BigEndian(Reader.ReadBytes(2), 0, 2);
                byte[] bytSegment = Reader.ReadBytes(iLength - 2);
                if (iMarker >= 0xC0 && iMarker <= 0xCF && iMarker != 0xC4 && iMarker != 0xC8 && iMarker != 0xCC)
                {
                    Depth = bytSegment[0] * bytSegment[5];
                    Height = BigEndian(bytSegment, 1, 2);
                    Width = BigEndian(bytSegment, 3, 2);
                    return;
                }
                if (iMarker == 0xE0 && DPI == 0 && bytSegment.Length >= 12 && Encoding.ASCII.GetString(bytSegment, 0, 5) == "JFIF\0")
                {
                    DPI = ToDPI(BigEndian(bytSegment, 8, 2), bytSegment[7] == 1 ? 1.0 : bytSegment[7] == 2 ? 2.54 : 0);
                }
                if (iMarker == 0xE1 && DPI == 0 && bytSegment.Length > 14 && Encoding.ASCII.GetString(bytSegment, 0, 6) == "Exif\0\0")
                {
                    ReadTiff(bytSegment, 6, false);
                }
                if (iMarker == 0xD9 || iMarker == 0xDA)
                {
                    throw new InvalidDataException("No frame header before the image data.");
                }
            }
        }

        /// <summary>
        /// IHDR (width, height, bit depth, colour type) and pHYs (pixels per metre).
        /// </summary>
        private void ReadPng(BinaryReader Reader)
        {
            Reader.ReadBytes(8);
            while (Reader.BaseStream.Position < Reader.BaseStream.Length)
            {
                int iLength = BigEndian(Reader.ReadBytes(4), 0, 4);
                string strType = Encoding.ASCII.GetString(Reader.ReadBytes(4));
                byte[] bytData = Reader.ReadBytes(iLength);
                Reader.ReadBytes(4);
                if (strType == "IHDR")
                {
                    int[] iChannels = { 1, 0, 3, 1, 2, 0, 4 };
                    Width = BigEndian(bytData, 0, 4);
                    Height = BigEndian(bytData, 4, 4);
                    Depth = bytData[8] * iChannels[bytData[9]];
                }
                else if (strType == "pHYs")
                {
                    DPI = ToDPI(BigEndian(bytData, 0, 4), bytData[8] == 1 ? 0.0254 : 0);
                }
                else if (strType == "IDAT" || strType == "IEND")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The logical screen: width, height (little endian) and the colour table's bits per pixel.
        /// </summary>
        private void ReadGif(BinaryReader Reader)
        {
            Reader.ReadBytes(6);
            Width = Reader.ReadUInt16();
            Height = Reader.ReadUInt16();
            Depth = (Reader.ReadByte() & 0x07) + 1;
        }

        /// <summary>
        /// The DIB header: the old 12-byte core header, or the info header with pixels per metre.
        /// </summary>
        private void ReadBmp(BinaryReader Reader)
        {
            Reader.ReadBytes(14);
            int iHeaderSize = Reader.ReadInt32();
            if (iHeaderSize == 12)
            {
                Width = Reader.ReadUInt16();
                Height = Reader.ReadUInt16();
                Reader.ReadUInt16();
                Depth = Reader.ReadUInt16();
                return;
            }
            Width = Reader.ReadInt32();
            Height = Math.Abs(Reader.ReadInt32());
            Reader.ReadUInt16();
            Depth = Reader.ReadUInt16();
            Reader.ReadBytes(8);
            DPI = ToDPI(Reader.ReadInt32(), 0.0254);
        }

        /// <summary>
        /// The first image file directory of a TIFF structure starting at Start: ImageWidth, ImageLength,
        /// BitsPerSample, SamplesPerPixel, XResolution and ResolutionUnit. From Exif only the resolution is taken.
        /// </summary>
        private void ReadTiff(byte[] Data, int Start, bool WithSize)
        {
            bool bBig = Data[Start] == 'M';
            int iEntries = 0;
            int iOffset = Start + Number(Data, Start + 4, 4, bBig);
            int iBitsPerSample = 0, iSamples = 1, iUnit = 2;
            double dblXResolution = 0;

            iEntries = Number(Data, iOffset, 2, bBig);
            for (int i = 0; i < iEntries; i++)
            {
                int iEntry = iOffset + 2 + i * 12;
                int iTag = Number(Data, iEntry, 2, bBig);
                int iType = Number(Data, iEntry + 2, 2, bBig);
                int iCount = Number(Data, iEntry + 4, 4, bBig);
                int iValue = iType == 3 ? Number(Data, iEntry + 8, 2, bBig) : Number(Data, iEntry + 8, 4, bBig);
                switch (iTag)
                {
                    case 256:
                        Width = WithSize ? iValue : Width;
                        break;
                    case 257:
                        Height = WithSize ? iValue : Height;
                        break;
                    case 258:
                        // Several samples of 16-bit values lie elsewhere when they do not fit in the 4 bytes.
                        iBitsPerSample = 0;
                        for (int j = 0; j < iCount; j++)
                        {
                            iBitsPerSample += iCount * 2 > 4 ? Number(Data, Start + Number(Data, iEntry + 8, 4, bBig) + j * 2, 2, bBig) : Number(Data, iEntry + 8 + j * 2, 2, bBig);
                        }
                        iBitsPerSample /= iCount;
                        break;
                    case 277:
                        iSamples = iValue;
                        break;
                    case 282:
                        int iRational = Start + Number(Data, iEntry + 8, 4, bBig);
                        int iDenominator = Number(Data, iRational + 4, 4, bBig);
                        dblXResolution = iDenominator == 0 ? 0 : (double)Number(Data, iRational, 4, bBig) / iDenominator;
                        break;
                    case 296:
                        iUnit = iValue;
                        break;
                }
            }
            if (WithSize)
            {
                Depth = (iBitsPerSample == 0 ? 1 : iBitsPerSample) * iSamples;
            }
            DPI = ToDPI(dblXResolution, iUnit == 2 ? 1.0 : iUnit == 3 ? 2.54 : 0);
        }

        private static int ToDPI(double Value, double UnitsPerInch)
        {
            return (int)Math.Round(Value * UnitsPerInch);
        }

        private static int BigEndian(byte[] Data, int Offset, int Length)
        {
            return Number(Data, Offset, Length, true);
        }

        private static int Number(byte[] Data, int Offset, int Length, bool BigEndianOrder)
        {
            int iValue = 0;
            for (int i = 0; i < Length; i++)
            {
                iValue = (iValue << 8) | Data[Offset + (BigEndianOrder ? i : Length - 1 - i)];
            }
            return iValue;
        }
    }
}

namespace MEDIAPROCESSORWRAPPERLib
{
    /// <summary>
    /// The library's other name for the media processor (the COM interface its callers create with new).
    /// </summary>
    public class InvokeMediaProcessor : InvokeMediaProcessorClass
    {
    }
}
