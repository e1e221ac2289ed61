// Stand-in for BINHEXTRACTLib.BinHeXtractWrapperClass, the BinHeXtract COM library, which no
// registry serves. Only the members that 004's XMPHelper and 011's JobHandler call: GetMacTypeAndCreator,
// IsBinHex, Type, Creator and GetDataForkFromFile. It reads the header of a BinHex 4.0 file: after the line
// "(This file must be converted with BinHex 4.0)" the data runs from ':' to ':' in 6-bit
// characters, then run-length encoding with 0x90, and the decoded header is name length, name,
// version, type (4 bytes) and creator (4 bytes).
using System;
using System.IO;
using System.Text;

namespace BINHEXTRACTLib
{
    public class BinHeXtractWrapperClass
    {
        private const string BinHexMarker = "(This file must be converted with BinHex 4.0)";
        private const string BinHexAlphabet = "!\"#$%&'()*+,-012345689@ABCDEFGHIJKLMNPQRSTUVXYZ[`abcdefhijklmpqr";
        // Text read before giving up on finding the marker line (mail headers may come first).
        private const int MaxTextBeforeMarker = 65536;

        public bool IsBinHex { get; private set; }
        public string Type { get; private set; }
        public string Creator { get; private set; }

        /// <summary>
        /// Reads the file's header. IsBinHex tells whether it is a BinHex 4.0 file; if so, Type and
        /// Creator hold its Mac file type and creator.
        /// </summary>
        public void GetMacTypeAndCreator(string FilePath)
        {
            IsBinHex = false;
            Type = "";
            Creator = "";
            using (StreamReader objReader = new StreamReader(FilePath, Encoding.GetEncoding("ISO-8859-1")))
            {
                if (!FindMarker(objReader))
                {
                    return;
                }
                byte[] arrHeader = ReadHeader(objReader, false);
                if (arrHeader == null)
                {
                    return;
                }
                int iNameLength = arrHeader[0];
                // name length, name, version, then type and creator
                Type = Encoding.GetEncoding("ISO-8859-1").GetString(arrHeader, iNameLength + 2, 4);
                Creator = Encoding.GetEncoding("ISO-8859-1").GetString(arrHeader, iNameLength + 6, 4);
                IsBinHex = true;
            }
        }

        /// <summary>
        /// Writes the data fork of the BinHex 4.0 file SourcePath (after the header: name length, name,
        /// version, type, creator, flags, data fork length, resource fork length, CRC) to DestinationPath.
        /// </summary>
        public void GetDataForkFromFile(string SourcePath, string DestinationPath)
        {
            byte[] arrFile = null;
            using (StreamReader objReader = new StreamReader(SourcePath, Encoding.GetEncoding("ISO-8859-1")))
            {
                if (!FindMarker(objReader) || (arrFile = ReadHeader(objReader, true)) == null)
                {
                    throw new InvalidDataException(SourcePath + " is not a BinHex 4.0 file.");
                }
            }
            int iDataStart = arrFile[0] + 22;
            int iDataLength = (arrFile[arrFile[0] + 12] << 24) | (arrFile[arrFile[0] + 13] << 16) | (arrFile[arrFile[0] + 14] << 8) | arrFile[arrFile[0] + 15];
            using (FileStream objOutput = new FileStream(DestinationPath, FileMode.Create))
            {
                objOutput.Write(arrFile, iDataStart, Math.Min(iDataLength, arrFile.Length - iDataStart));
            }
        }

        private static bool FindMarker(StreamReader objReader)
        {
            int iRead = 0;
            string strLine;
            while (iRead < MaxTextBeforeMarker && (strLine = objReader.ReadLine()) != null)
            {
                if (strLine.Trim() == BinHexMarker)
                {
                    return true;
                }
                iRead += strLine.Length + 1;
            }
            return false;
        }

        /// <summary>
        /// Decodes the data after the marker until the header is complete (WholeFile: up to the closing
        /// colon). Returns null when the data ends first or holds a character outside the BinHex alphabet.
        /// </summary>
        private static byte[] ReadHeader(StreamReader objReader, bool WholeFile)
        {
            MemoryStream objHeader = new MemoryStream();
            int iChar;
            int iBits = 0;
            int iBitCount = 0;
            int iLastByte = -1;
            bool bRunMarker = false;
            int iHeaderLength = -1;

            // skip blank lines up to the opening colon
            while ((iChar = objReader.Read()) != -1 && iChar != ':')
            {
                if (!char.IsWhiteSpace((char)iChar))
                {
                    return null;
                }
            }
            while ((iChar = objReader.Read()) != -1 && iChar != ':')
            {
                if (char.IsWhiteSpace((char)iChar))
                {
                    continue;
                }
                int iValue = BinHexAlphabet.IndexOf((char)iChar);
                if (iValue < 0)
                {
                    return null;
                }
                iBits = (iBits << 6) | iValue;
                iBitCount += 6;
                if (iBitCount < 8)
                {
                    continue;
                }
                iBitCount -= 8;
                int iByte = (iBits >> iBitCount) & 0xFF;
                iBits &= (1 << iBitCount) - 1;

                // run-length decoding: 0x90 n repeats the previous byte n times in all, 0x90 0 is 0x90
                if (bRunMarker)
                {
                    bRunMarker = false;
                    if (iByte == 0)
                    {
                        iLastByte = 0x90;
                        objHeader.WriteByte(0x90);
                    }
                    else
                    {
                        for (int i = 1; i < iByte; i++)
                        {
                            objHeader.WriteByte((byte)iLastByte);
                        }
                    }
                }
                else if (iByte == 0x90)
                {
                    bRunMarker = true;
                }
                else
                {
                    iLastByte = iByte;
                    objHeader.WriteByte((byte)iByte);
                }

                if (iHeaderLength < 0 && objHeader.Length > 0)
                {
                    iHeaderLength = 1 + objHeader.GetBuffer()[0] + 1 + 4 + 4;
                }
                if (iHeaderLength > 0 && objHeader.Length >= iHeaderLength && !WholeFile)
                {
                    return objHeader.ToArray();
                }
            }
            return WholeFile && iChar == ':' && iHeaderLength > 0 && objHeader.Length >= iHeaderLength + 12 ? objHeader.ToArray() : null;
        }
    }
}
