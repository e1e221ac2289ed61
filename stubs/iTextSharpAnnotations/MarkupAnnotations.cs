// Stand-in for the iTextSharp annotations add-on (iTextSharp.text.pdf.annotations), which no registry serves.
// Only what 020's review consolidation calls: an annotation of a given subtype made for a writer, whose
// Rectangle, Contents, Open, DateTime and Subject set the PDF annotation keys /Rect, /Contents, /Open, /M and
// /Subj (Color, Put and SetAppearance come from PdfAnnotation).
using System;
using iTextSharp.text;

namespace iTextSharp.text.pdf.annotations
{
    public abstract class PdfMarkupAnnotation : PdfAnnotation
    {
        protected PdfMarkupAnnotation(PdfWriter writer, PdfName subtype) : base(writer, new Rectangle(0, 0, 0, 0))
        {
            Put(PdfName.Subtype, subtype);
        }

        public Rectangle Rectangle
        {
            set { Put(PdfName.Rect, new PdfRectangle(value)); }
        }

        public string Contents
        {
            set { Put(PdfName.Contents, new PdfString(value, PdfObject.TEXT_UNICODE)); }
        }

        public bool Open
        {
            set { Put(PdfName.Open, value ? PdfBoolean.Pdftrue : PdfBoolean.Pdffalse); }
        }

        public DateTime DateTime
        {
            set { Put(PdfName.M, new PdfDate(value)); }
        }

        public string Subject
        {
            set { Put(new PdfName("Subj"), new PdfString(value, PdfObject.TEXT_UNICODE)); }
        }
    }

    /// <summary>A note anchored at a point (a /Text annotation).</summary>
    public class PdfAnchorAnnotation : PdfMarkupAnnotation
    {
        public PdfAnchorAnnotation(PdfWriter writer) : base(writer, PdfName.Text)
        {
        }
    }

    /// <summary>A note on a rectangular area (a /Square annotation).</summary>
    public class PdfRectAnnotation : PdfMarkupAnnotation
    {
        public PdfRectAnnotation(PdfWriter writer) : base(writer, PdfName.Square)
        {
        }
    }

    /// <summary>Highlighted text (a /Highlight annotation; the caller puts its /QuadPoints).</summary>
    public class PdfHighlightAnnotation : PdfMarkupAnnotation
    {
        public PdfHighlightAnnotation(PdfWriter writer) : base(writer, PdfName.Highlight)
        {
        }
    }

    /// <summary>Struck-out text (a /StrikeOut annotation; the caller puts its /QuadPoints).</summary>
    public class PdfStrikeoutAnnotation : PdfMarkupAnnotation
    {
        public PdfStrikeoutAnnotation(PdfWriter writer) : base(writer, PdfName.Strikeout)
        {
        }
    }
}
