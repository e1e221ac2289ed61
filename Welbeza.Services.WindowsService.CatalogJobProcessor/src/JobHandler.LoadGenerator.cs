/*
 * Maps the files of one catalog job to entries in the loaded file-format XML. For each file it
 * copies the matched entry's format name, generator names and generator kind onto the job's
 * ThreadContext. The single method first checks that any FILEFORMAT entries exist. It then keys
 * its lookups on the lowercased file extension for ordinary jobs, or on Mac creator and type codes
 * for files flagged as BinHex. It records a metadata processor when XMP support is on and an
 * application type in every case, then branches on which of preview and thumbnail already exist.
 * It reads the members FileFormatXMLDoc and XMPSupportRequired, writes into the passed context,
 * and returns false after logging when something fails.
 */
#region USING DIRECTIVES
using System;
using System.Web.Services;


using System.Xml;
using System.IO;
using System.Text;

using Welbeza.Services.WindowsService.CatalogerHelper;

/* To get the Metadata */
/* To get information about External Packages Like ImageMagick */

// BINHEX CHANGES START


//USED CSBinhexWrapper TO DEAL WITH BINHEX FILES SEPARATELY



// BINHEX CHANGES END




#endregion USING DIRECTIVES

namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    internal partial class JobHandler
    {
        #region METHODS

        /// <summary>
        /// This function loades the previews generation parameters
        /// from fileformats.xml.
        /// </summary>
        private bool LoadGenerator(ThreadContext ThreadContextObj)
        {
            // One buffer is reused for every XPath query in the method. Each query first empties
            // it with Remove(0, Length), because AppendFormat appends: a leftover expression would
            // be joined to the new one and form an invalid path.
            StringBuilder ExpressionForXPath = null;
            // Holds the FILEFORMAT element matched by the latest query. Every lookup overwrites
            // it, so the child values read after a match always belong to that most recent match.
            XmlNode FileFormatNode = null;
            // Free text for the error log. It is filled by the missing-entries check and by the
            // catch block.
            StringBuilder AdditionalInfo = null;
            // Set inside the try to the open prefix of the extension query, which each lookup
            // completes with a quoted extension and closing brackets.
            string SearchNode = null;
            // Used only by the BinHex lookups, where one comparison has to appear twice in a
            // single query.
            string SearchNode1 = null; // BINHEX CHANGES


            // Receives the USEORIGINALASPREVIEW child through the assignments made inside the if
            // conditions below.
            XmlNode ChildNode = null;
            // The METADATAPROCESSOR child of the original file's entry. It is read only when XMP
            // support is required.
            XmlNode MetadataProcessorNode = null;
            // The APPLICATIONTYPE child of the original file's entry. When present and non-empty,
            // its text becomes the context's MediaProcessor.
            XmlNode ApplicationTypeNode = null;
            //According to Generators XML's Generator Type
            // (COM/.NET) the attribute will be set 

            try // BINHEX CHANGES
            {

                // The builders are created inside the try. The catch block appends to
                // AdditionalInfo and passes it to LogError, so it relies on this allocation having
                // already run.
                ExpressionForXPath = new StringBuilder();
                AdditionalInfo = new StringBuilder();

                // Rejects a format document with no FILEFORMAT element anywhere. The // axis
                // searches the whole tree, so one entry at any depth is enough to pass. A null
                // FileFormatXMLDoc throws here instead and ends in the catch block.
                if (FileFormatXMLDoc.SelectSingleNode("//FILEFORMAT") == null)
                {
                    AdditionalInfo.Append("FileFormats not found.");
                    // Logged as ERROR rather than EXCEPTION and with no extra dictionary, because
                    // nothing was thrown. No context field has been changed at this point, so a
                    // false result here leaves the ThreadContext as it arrived.
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FILEFORMATSNOTFOUND", AdditionalInfo.ToString(), null, null, ErrorType.ERROR);
                    return false;
                }

                // Holds only the lowercasing comparison, with no element name. AppendFormat can
                // therefore place the same text in the {0} slot twice, once inside the MACCREATOR
                // predicate and once inside the MACTYPE predicate of one query.
                SearchNode1 = @"translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";
                // The translate call maps A to Z in the element text to lowercase, and the value
                // supplied is lowercased too, so the match ignores case. For extension 'JPG' the
                // finished query is //FILEFORMAT[FILEEXTENSION[translate(text(), ...)='jpg']],
                // which matches an entry whose FILEEXTENSION reads 'jpg', 'JPG' or 'Jpg'.
                SearchNode = @"//FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";


                // For ordinary jobs, every file is looked up by its extension. For BinHex jobs
                // (the else branch), Mac creator and type codes are used for the files flagged
                // BinHex and extensions for the others.
                if (ThreadContextObj.IsBinHex == false)
                {

                    // XMPSupportRequired is compared case-insensitively, so 'yes' and 'Yes' both
                    // enable the metadata-processor lookup. Any other value skips it and leaves
                    // MetadataProcessor as it was; a null value would throw and end in the catch
                    // block.
                    if (XMPSupportRequired.ToUpper() == "YES")
                    {
                        // Each completed query has the form prefix + 'value' + ']]'. An extension
                        // containing a single quote would close the literal early;
                        // SelectSingleNode then throws on the malformed path and the catch block
                        // returns false.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        //only in case of xmp support 
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                        // The assignment inside the condition keeps the matched node for this
                        // block. SelectSingleNode returns only the first match in document order,
                        // so when two entries list the same extension, the earlier one is the one
                        // used.
                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            MetadataProcessorNode = FileFormatNode.SelectSingleNode("METADATAPROCESSOR");

                            //check if Metadata processor for this filetype is something other than DEFAULT.
                            if ((MetadataProcessorNode != null) && (!string.IsNullOrEmpty(MetadataProcessorNode.InnerText)))
                            {                              
                                // Only a non-empty METADATAPROCESSOR replaces the context value. A
                                // missing entry, missing element or empty text leaves whatever the
                                // context held before this call.
                                ThreadContextObj.OriginalAttrObj.MetadataProcessor = MetadataProcessorNode.InnerText;
                                
                            }
                        }
                    }
                    //check if Media is supported by default media processor
                    ExpressionForXPath.Remove(0, ExpressionForXPath.Length);

                    // Reruns the same original-extension query as the XMP block, because that
                    // block may have been skipped. The application-type lookup therefore happens
                    // for every ordinary job, whatever the XMP setting.
                    ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                    if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                    {
                        ApplicationTypeNode = FileFormatNode.SelectSingleNode("APPLICATIONTYPE");

                        //check if application type for this filetype is something other than DEFAULT.
                        if ((ApplicationTypeNode != null) && (!string.IsNullOrEmpty(ApplicationTypeNode.InnerText)))
                        {
                            // As with the metadata processor, an absent or empty APPLICATIONTYPE
                            // leaves MediaProcessor untouched. A failed lookup here does not stop
                            // the method; the flag branches below run either way.
                            ThreadContextObj.MediaProcessor = ApplicationTypeNode.InnerText;
                        }
                    }

                    //if both preview and thumbnail are there
                    if ((ThreadContextObj.PreviewExists == true) && (ThreadContextObj.ThumbnailExists == true))
                    {
                        // When both derived files are present, each of the three files is looked
                        // up by its own extension and fills only its own attribute object.
                        // FormatDetails and UseOriginalAsPreview are not touched in this case.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.PreviewAttrObj.PreviewFileExtension.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            // These reads assume the matched entry has FILEFORMAT and
                            // PREVIEWGENERATOR children. If one is missing, SelectSingleNode
                            // returns null and reading InnerText throws. The catch block then logs
                            // and returns false, leaving whatever was already written in the
                            // context.
                            ThreadContextObj.PreviewAttrObj.PreviewFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            // GENERATORTYPE is optional. When it is absent, ManagedGenerator keeps
                            // its earlier value. When it is present, only the text '.NET' in any
                            // letter case sets true, and anything else, empty text included, sets
                            // false.
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                }
                            }
                        }

                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        // The original's entry supplies its format and its PREVIEWGENERATOR. A
                        // miss here is silent, and this branch still goes on to the thumbnail
                        // lookup.
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                }
                            }
                        }


                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        // For the thumbnail, its entry's THUMBNAILGENERATOR is read rather than
                        // PREVIEWGENERATOR, so one format entry can name different generators for
                        // the two sizes.
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                }
                            }
                        }

                        // Returns true even if some or all of the three lookups found no entry.
                        // This branch reports false only through an exception.
                        return true;
                    }

                    //if both preview and thumbnail are not there
                    else if ((ThreadContextObj.PreviewExists == false) && (ThreadContextObj.ThumbnailExists == false))
                    {
                        // When neither derived file is present, the original's single entry drives
                        // all three attribute objects.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            // CloneNode(true) makes a deep copy detached from FileFormatXMLDoc.
                            // The context can keep and read the whole entry later without holding
                            // a node of the shared document.
                            ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);

                            // Only the exact text '1' turns the flag on. '0', 'true', ' 1' or a
                            // missing element leave UseOriginalAsPreview unchanged, because this
                            // method never sets it to false.
                            if (((ChildNode = FileFormatNode.SelectSingleNode("USEORIGINALASPREVIEW")) != null) && (ChildNode.InnerText == "1"))
                            {
                                ThreadContextObj.UseOriginalAsPreview = true;
                            }

                            ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            // The one PREVIEWGENERATOR value is stored for both the original and
                            // the preview. The one GENERATORTYPE below then sets ManagedGenerator
                            // on all three attribute objects together.
                            ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                }
                            }

                        }

                        // True whether or not the original's entry was found. On a miss, every
                        // field this branch would set is left as it was.
                        return true;
                    }

                    // if preview is there and thumbnail is not there
                    else if ((ThreadContextObj.PreviewExists == true) && (ThreadContextObj.ThumbnailExists == false))
                    {
                        // When only a preview is present, the preview's entry is tried first. It
                        // supplies the preview format and both generator names, and
                        // GenThumbFromPreview is set true, to be kept or undone by the original's
                        // lookup below.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.PreviewAttrObj.PreviewFileExtension.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            // In this path FormatDetails is a clone of the preview's entry, not
                            // the original's.
                            ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                            ThreadContextObj.PreviewAttrObj.PreviewFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                            ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;

                            ThreadContextObj.GenThumbFromPreview = true;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                }
                            }

                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                // Chooses the thumbnail source. If the preview's entry gave a
                                // non-empty THUMBNAILGENERATOR, GenThumbFromPreview stays true and
                                // the original's THUMBNAILGENERATOR goes to ThbFromOrgGenerator.
                                // Otherwise the flag is reset and ThumbnailGenerator is taken from
                                // the original's entry. Example: preview entry 'gA' and original
                                // entry 'gB' give ThumbnailGenerator 'gA' and ThbFromOrgGenerator
                                // 'gB'. An empty preview value with original 'gB' gives
                                // ThumbnailGenerator 'gB' and GenThumbFromPreview false.
                                if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator))
                                {
                                    ThreadContextObj.ThbFromOrgGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                    // Here only the original's ManagedGenerator is updated. The
                                    // thumbnail keeps the kind set from the preview's entry above.
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                    {
                                        if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                        {
                                            ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                        }
                                        else
                                        {
                                            ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // Both the original and the thumbnail generator names now come
                                    // from the original's entry, so its GENERATORTYPE decides the
                                    // kind for both.
                                    ThreadContextObj.GenThumbFromPreview = false;
                                    ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;

                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                    {
                                        if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                        {
                                            ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                            ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                        }
                                        else
                                        {
                                            ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                            ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                        }
                                    }

                                }
                            }
                            // A found preview entry ends the branch with true, whether or not the
                            // original's entry was also found.
                            return true;
                        }
                        else
                        {
                            // Fallback when the preview's extension has no entry. The original's
                            // entry supplies FormatDetails, the original's fields and the
                            // thumbnail generator, and GenThumbFromPreview is set false.
                            // PreviewAttrObj receives nothing on this path.
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                                ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;

                                ThreadContextObj.GenThumbFromPreview = false;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                    }
                                }
                            }
                            // True even when neither the preview's nor the original's extension
                            // matched an entry.
                            return true;
                        }
                    }

                    // the only possibility left : if thumbnail is there and preview is not 
                    else if ((ThreadContextObj.PreviewExists == false) && (ThreadContextObj.ThumbnailExists == true))
                    {
                        // When only a thumbnail is present, the original's entry fills
                        // FormatDetails, the original-as-preview flag and the original and preview
                        // generators. The thumbnail is then looked up by its own extension.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                            if (((ChildNode = FileFormatNode.SelectSingleNode("USEORIGINALASPREVIEW")) != null) && (ChildNode.InnerText == "1"))
                            {
                                ThreadContextObj.UseOriginalAsPreview = true;
                            }

                            ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;

                                }
                                else
                                {
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;

                                }
                            }

                        }

                        // This lookup runs whether or not the original's entry was found, so a
                        // thumbnail entry is applied even when the original's extension is
                        // unknown.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                }
                            }
                        }
                        // True regardless of whether either lookup matched.
                        return true;
                    }
                    // Reached only when none of the four flag combinations above matched.
                    return false;
                }
                /*BINHEX CHANGES START*/
                else
                {

                    // Added for making the query depend on maccreatorm &maccreate values instead of File extension

                    if (XMPSupportRequired.ToUpper() == "YES")
                    {
                        // For a BinHex original, the metadata processor is found by its Mac
                        // creator and type codes instead of its extension. Both codes are
                        // lowercased to meet the translate-lowered element text; a null code would
                        // throw and end in the catch block.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);

                        //only in case of xmp support 
                        ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.OriginalAttrObj.OrgMacCreator.ToLower(), ThreadContextObj.OriginalAttrObj.OrgMacType.ToLower());
                        // For creator 'AbCd' and type 'WxYz', the query reads
                        // //FILEFORMAT[MACCREATOR[translate(text(), ...)='abcd'] and
                        // MACTYPE[translate(text(), ...)='wxyz']]. A single entry must carry both
                        // codes for it to match.
                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            MetadataProcessorNode = FileFormatNode.SelectSingleNode("METADATAPROCESSOR");

                            //check if Metadata processor for this filetype is something other than DEFAULT.
                            if ((MetadataProcessorNode != null) && (!string.IsNullOrEmpty(MetadataProcessorNode.InnerText)))
                            {
                                // Same rule as the extension path: only non-empty text replaces
                                // MetadataProcessor.
                                ThreadContextObj.OriginalAttrObj.MetadataProcessor = MetadataProcessorNode.InnerText;
                            }
                        }
                    }

                    //check if Media is supported by default media processor
                    ExpressionForXPath.Remove(0, ExpressionForXPath.Length);

                    // The application type is still found by the original's file extension, not by
                    // its Mac codes. A BinHex original therefore gets a MediaProcessor only if its
                    // extension is also listed.
                    ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                    if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                    {
                        ApplicationTypeNode = FileFormatNode.SelectSingleNode("APPLICATIONTYPE");

                        //check if application type for this filetype is something other than DEFAULT.
                        if ((ApplicationTypeNode != null) && (!string.IsNullOrEmpty(ApplicationTypeNode.InnerText)))
                        {
                            ThreadContextObj.MediaProcessor = ApplicationTypeNode.InnerText;
                        }
                    }

                    //if both preview and thumbnail are there
                    if ((ThreadContextObj.PreviewExists == true) && (ThreadContextObj.ThumbnailExists == true))
                    {
                        // With both derived files present, the preview and the thumbnail are each
                        // looked up by extension when not BinHex, and by their own creator and
                        // type codes when BinHex. The paired checks on IsPrvBinHex and
                        // IsThumbBinHex select exactly one lookup per file.
                        if (ThreadContextObj.IsPrvBinHex == false)
                        {
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.PreviewAttrObj.PreviewFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.PreviewAttrObj.PreviewFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                    }
                                }
                            }
                        }

                        // The thumbnail's lookup does not depend on the preview's result. Each
                        // derived file's fields come only from its own entry.
                        if (ThreadContextObj.IsThumbBinHex == false)
                        {
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                    }
                                }
                            }

                        }
                        // for preview file if it is  binhex file
                        if (ThreadContextObj.IsPrvBinHex == true)
                        {
                            // The preview's own Mac codes are used, so the preview can map to a
                            // different entry than the original. PrvMacCreator and PrvMacType must
                            // be non-null here, or ToLower throws and the method returns false
                            // from the catch block.
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.PreviewAttrObj.PrvMacCreator.ToLower(), ThreadContextObj.PreviewAttrObj.PrvMacType.ToLower());


                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.PreviewAttrObj.PreviewFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                    }
                                }
                            }
                        }
                        // for thumbnail file if it is  binhex file
                        if (ThreadContextObj.IsThumbBinHex == true)
                        {

                            // Uses the thumbnail's own Mac codes. The thumbnail's format and
                            // generator may therefore come from a different entry than the
                            // original's or the preview's.
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.ThumbnailAttrObj.ThumbMacCreator.ToLower(), ThreadContextObj.ThumbnailAttrObj.ThumbMacType.ToLower());


                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                    }
                                }
                            }
                        }
                        // In this case the original is looked up by its Mac codes, after both
                        // derived files.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.OriginalAttrObj.OrgMacCreator.ToLower(), ThreadContextObj.OriginalAttrObj.OrgMacType.ToLower());
                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                }
                            }
                        }
                        // True whether or not any of the three lookups matched.
                        return true;
                    }

                    //if both preview and thumbnail are not there
                    else if ((ThreadContextObj.PreviewExists == false) && (ThreadContextObj.ThumbnailExists == false))
                    {
                        // A BinHex original with no derived files gets the same three-way fill as
                        // the extension path, but keyed on the Mac creator and type.
                        ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                        ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.OriginalAttrObj.OrgMacCreator.ToLower(), ThreadContextObj.OriginalAttrObj.OrgMacType.ToLower());

                        if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                        {
                            ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);

                            if (((ChildNode = FileFormatNode.SelectSingleNode("USEORIGINALASPREVIEW")) != null) && (ChildNode.InnerText == "1"))
                            {
                                ThreadContextObj.UseOriginalAsPreview = true;
                            }

                            ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                            ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                            {
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                }
                                else
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                    ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                    ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                }
                            }

                            // Unlike the extension path, true is returned here only when the
                            // Mac-code lookup matched. A miss falls through to the false at the
                            // end of the BinHex branch.
                            return true;
                        }

                    }
                    // if preview is there and thumbnail is not there
                    else if ((ThreadContextObj.PreviewExists == true) && (ThreadContextObj.ThumbnailExists == false))
                    {
                        // Preview only, with a BinHex preview: the preview's Mac codes are tried
                        // first, then the original's. The same thumbnail-source rule as the
                        // extension path applies.
                        if (ThreadContextObj.IsPrvBinHex == true)
                        {
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.PreviewAttrObj.PrvMacCreator.ToLower(), ThreadContextObj.PreviewAttrObj.PrvMacType.ToLower());


                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                // FormatDetails is again the clone of the preview's entry on this
                                // path.
                                ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                                ThreadContextObj.PreviewAttrObj.PreviewFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;

                                ThreadContextObj.GenThumbFromPreview = true;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                    }
                                }


                                ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                                // The original is looked up by its Mac codes here, because this
                                // whole branch runs only when the original is flagged BinHex.
                                ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.OriginalAttrObj.OrgMacCreator.ToLower(), ThreadContextObj.OriginalAttrObj.OrgMacType.ToLower());


                                if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                                {
                                    ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                    ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                    // Same choice as the extension path. A non-empty thumbnail
                                    // generator from the preview's entry keeps GenThumbFromPreview
                                    // true and stores the original's value in ThbFromOrgGenerator.
                                    // An empty one switches the thumbnail to the original's entry.
                                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator))
                                    {
                                        ThreadContextObj.ThbFromOrgGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                        if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                        {
                                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                            }
                                            else
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ThreadContextObj.GenThumbFromPreview = false;
                                        ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;

                                        if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                        {
                                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                                ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                            }
                                            else
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                                ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                            }
                                        }

                                    }


                                    return true;
                                }
                                // Both returns report success. The inner one also means the
                                // original's Mac codes matched, while this one is reached when
                                // they did not.
                                return true;
                            }

                            // Fallback when the preview's Mac codes matched nothing. The
                            // original's entry fills FormatDetails, the original's fields and the
                            // thumbnail generator, with GenThumbFromPreview false.
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.OriginalAttrObj.OrgMacCreator.ToLower(), ThreadContextObj.OriginalAttrObj.OrgMacType.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                                ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;

                                ThreadContextObj.GenThumbFromPreview = false;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                    }
                                }

                                // If this lookup also misses, control leaves the preview-only
                                // branch and reaches the final false.
                                return true;
                            }

                        }

                        // if the preview is not binhex

                        else
                        {
                            // Preview only, with a preview that is not BinHex: the steps match the
                            // BinHex-preview path. The difference is that the preview and the
                            // original are both looked up by file extension, even though the
                            // original is flagged BinHex.
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.PreviewAttrObj.PreviewFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                                ThreadContextObj.PreviewAttrObj.PreviewFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;

                                ThreadContextObj.GenThumbFromPreview = true;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                    }
                                }

                                ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                                ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                                if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                                {
                                    ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                    ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                    // ThumbnailGenerator was just read from the preview's entry,
                                    // so this test sees that value. A non-empty one keeps the
                                    // thumbnail tied to the preview.
                                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator))
                                    {
                                        ThreadContextObj.ThbFromOrgGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                        if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                        {
                                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                            }
                                            else
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ThreadContextObj.GenThumbFromPreview = false;
                                        ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;

                                        if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                        {
                                            if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                                ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                            }
                                            else
                                            {
                                                ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                                ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                            }
                                        }

                                    }

                                    return true;
                                }
                                // Both returns report success. Only the inner one means the
                                // original's extension also matched.
                                return true;
                            }

                            // Reached only when the preview's extension matched no entry. The
                            // original's extension entry then supplies FormatDetails, the
                            // original's fields and the thumbnail generator.
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                                ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;

                                ThreadContextObj.GenThumbFromPreview = false;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;
                                    }
                                }

                                // A miss here also falls out of the branch to the final false.
                                return true;
                            }

                        }
                    }

                    // if preview is not there and thumbnail is there    

                    else if ((ThreadContextObj.PreviewExists == false) && (ThreadContextObj.ThumbnailExists == true))
                    {
                        // Thumbnail only, with a thumbnail that is not BinHex: the original is
                        // looked up by extension, as in the non-BinHex path, and the thumbnail by
                        // its own extension.
                        if (ThreadContextObj.IsThumbBinHex == false)
                        {
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.OriginalAttrObj.OriginalFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                                if (((ChildNode = FileFormatNode.SelectSingleNode("USEORIGINALASPREVIEW")) != null) && (ChildNode.InnerText == "1"))
                                {
                                    ThreadContextObj.UseOriginalAsPreview = true;
                                }

                                ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;

                                    }
                                    else
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;

                                    }
                                }
                            }

                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("{0}'{1}']]", SearchNode, ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                    }
                                    else
                                    {
                                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                    }
                                }

                                // True is returned only when the thumbnail's entry matched.
                                // Otherwise the original's fields may already be set, yet the
                                // method ends with false.
                                return true;
                            }
                        }
                        else
                        {

                            // Thumbnail only, with a BinHex thumbnail: the original is looked up
                            // by its Mac codes first. The thumbnail's own Mac-code lookup runs
                            // only inside that match.
                            ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                            ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.OriginalAttrObj.OrgMacCreator.ToLower(), ThreadContextObj.OriginalAttrObj.OrgMacType.ToLower());

                            if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                            {
                                ThreadContextObj.FormatDetails = FileFormatNode.CloneNode(true);
                                if (((ChildNode = FileFormatNode.SelectSingleNode("USEORIGINALASPREVIEW")) != null) && (ChildNode.InnerText == "1"))
                                {
                                    ThreadContextObj.UseOriginalAsPreview = true;
                                }

                                ThreadContextObj.OriginalAttrObj.OriginalFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                ThreadContextObj.PreviewAttrObj.PreviewGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                ThreadContextObj.OriginalAttrObj.OriginalGenerator = (FileFormatNode.SelectSingleNode("PREVIEWGENERATOR")).InnerText;
                                if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                {
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = true;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = true;

                                    }
                                    else
                                    {
                                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = false;
                                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = false;

                                    }
                                }

                                // Assign the value for thumbnails.
                                ExpressionForXPath.Remove(0, ExpressionForXPath.Length);
                                // This lookup is nested inside the original's match, so a miss on
                                // the original skips the thumbnail entirely and leads to false.
                                ExpressionForXPath.AppendFormat("//FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]", SearchNode1, ThreadContextObj.ThumbnailAttrObj.ThumbMacCreator.ToLower(), ThreadContextObj.ThumbnailAttrObj.ThumbMacType.ToLower());



                                if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(ExpressionForXPath.ToString())) != null)
                                {
                                    ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = (FileFormatNode.SelectSingleNode("FILEFORMAT")).InnerText;
                                    ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = (FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR")).InnerText;
                                    if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")) != null)
                                    {
                                        if ((FileFormatNode.SelectSingleNode("GENERATORTYPE")).InnerText.ToUpper() == ".NET")
                                        {
                                            ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = true;
                                        }
                                        else
                                        {
                                            ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = false;
                                        }
                                    }

                                }
                                // True once the original matched, whether or not the thumbnail's
                                // codes also did.
                                return true;
                            }

                        }


                    }
                    // Reached when the chosen BinHex case found no entry it requires, or when no
                    // flag combination matched.
                    return false;
                }

                /*BINHEX CHANGES END*/

            }
            catch (Exception oException)
            {
                // Clear the dictionary each time before adding entries
                strdict_AdditionalInfo.Clear();
                // The message goes into the keyed dictionary passed to LogError and also into the
                // free text in AdditionalInfo, so the error log carries it in both forms. The
                // dictionary is a member rather than a local, so its contents outlive this call.
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", oException.Message);


                AdditionalInfo.AppendFormat(
                    "Exception thrown in LoadGenerator : Message : {0}",
                    oException.Message);
                // Logged as EXCEPTION under the generator-load failure code, separate from the
                // missing-entries code used at the start.
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_LOADGENERATORFAILED",
                    AdditionalInfo.ToString(),
                    null,
                    strdict_AdditionalInfo,
                    ErrorType.EXCEPTION);

                // StackTrace(true) captures the current thread's stack at this catch point, with
                // file information where available. It does not record the stack stored in
                // oException.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(oException.Message, new System.Diagnostics.StackTrace(true));

                // Any exception ends here as false, including a null child read, a null Mac code
                // or a malformed query. Context fields written before the throw keep their new
                // values.
                return false;
            }
        }

        #endregion METHODS

    }
}
