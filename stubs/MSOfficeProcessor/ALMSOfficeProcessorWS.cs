// Stands in for the Office processing web service (ALMSOfficeProcessorWS.asmx), which merged the reviewers' copies of a
// document into it with Microsoft Office (not to be had here). ConsolidatePDFDocument does the PDF merge with
// iTextSharp: the annotations of every copy in SourceFolder are added to the same pages of SourcePath. Word and Excel
// documents keep their content (the merge of tracked changes needs Office). Each method answers null when done, the
// error (ERROR/MESSAGE) otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Web.Services;
using iTextSharp.text.pdf;
using Welbeza.WebServices;

namespace Welbeza.MSOfficeProcessor
{
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "ALMSOfficeProcessorWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALMSOfficeProcessorWS : WebService
    {
        [WebMethod]
        public string ConsolidateWordDocument(string SourceFolder, string SourcePath)
        {
            return CheckFiles(SourceFolder, SourcePath);
        }

        [WebMethod]
        public string ConsolidateExcelSpreadSheet(string SourceFolder, string SourcePath)
        {
            return CheckFiles(SourceFolder, SourcePath);
        }

        [WebMethod]
        public string ConsolidatePDFDocument(string SourceFolder, string SourcePath)
        {
            string strError = CheckFiles(SourceFolder, SourcePath);
            if (strError != null)
            {
                return strError;
            }
            try
            {
                PdfReader objSource = new PdfReader(LocalPath(SourcePath));
                MemoryStream objOutput = new MemoryStream();
                PdfStamper objStamper = new PdfStamper(objSource, objOutput);
                List<string> lstKnown = new List<string>();
                for (int i = 1; i <= objSource.NumberOfPages; i++)
                {
                    foreach (PdfDictionary objAnnotation in Annotations(objSource, i))
                    {
                        lstKnown.Add(i + Key(objAnnotation));
                    }
                }
                foreach (string strCopy in Directory.GetFiles(LocalPath(SourceFolder)))
                {
                    PdfReader objCopy = new PdfReader(strCopy);
                    for (int i = 1; i <= Math.Min(objCopy.NumberOfPages, objSource.NumberOfPages); i++)
                    {
                        foreach (PdfDictionary objAnnotation in Annotations(objCopy, i))
                        {
                            // A reviewer's copy holds the annotations the document had already: they are added once.
                            if (lstKnown.Contains(i + Key(objAnnotation)) || PdfName.Popup.Equals(objAnnotation.GetAsName(PdfName.Subtype)))
                            {
                                continue;
                            }
                            lstKnown.Add(i + Key(objAnnotation));
                            PdfAnnotation objMerged = new PdfAnnotation(objStamper.Writer, PdfReader.GetNormalizedRectangle(objAnnotation.GetAsArray(PdfName.Rect)));
                            foreach (PdfName objName in objAnnotation.Keys)
                            {
                                // The keys that point into the copy's own objects (page, popup, appearance) stay behind.
                                PdfObject objValue = PdfReader.GetPdfObject(objAnnotation.Get(objName));
                                if (objValue != null && !objValue.IsDictionary() && !objValue.IsStream() && !PdfName.Rect.Equals(objName))
                                {
                                    objMerged.Put(objName, objValue);
                                }
                            }
                            objStamper.AddAnnotation(objMerged, i);
                        }
                    }
                    objCopy.Close();
                }
                objStamper.Close();
                objSource.Close();
                File.WriteAllBytes(LocalPath(SourcePath), objOutput.ToArray());
                return null;
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// The paths come joined with '\'.
        /// </summary>
        private static string LocalPath(string PathName)
        {
            return PathName.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string CheckFiles(string SourceFolder, string SourcePath)
        {
            if (!Directory.Exists(LocalPath(SourceFolder)))
            {
                return Error("The folder of the reviewed copies " + SourceFolder + " does not exist.");
            }
            if (!File.Exists(LocalPath(SourcePath)))
            {
                return Error("The document " + SourcePath + " does not exist.");
            }
            return null;
        }

        private static string Error(string Message)
        {
            return "<ERROR><MESSAGE>" + SecurityElement.Escape(Message) + "</MESSAGE></ERROR>";
        }

        private static List<PdfDictionary> Annotations(PdfReader Reader, int Page)
        {
            List<PdfDictionary> lstAnnotations = new List<PdfDictionary>();
            PdfArray objAnnotations = Reader.GetPageN(Page).GetAsArray(PdfName.Annots);
            if (objAnnotations != null)
            {
                foreach (PdfObject objAnnotation in objAnnotations.ArrayList)
                {
                    lstAnnotations.Add((PdfDictionary)PdfReader.GetPdfObject(objAnnotation));
                }
            }
            return lstAnnotations;
        }

        /// <summary>
        /// What tells one annotation from another: its kind, place, text and author.
        /// </summary>
        private static string Key(PdfDictionary Annotation)
        {
            return string.Join("|", new string[] { Convert.ToString(Annotation.Get(PdfName.Subtype)), Convert.ToString(PdfReader.GetPdfObject(Annotation.Get(PdfName.Rect))),
                Convert.ToString(PdfReader.GetPdfObject(Annotation.Get(PdfName.Contents))), Convert.ToString(PdfReader.GetPdfObject(Annotation.Get(PdfName.T))) });
        }
    }
}
