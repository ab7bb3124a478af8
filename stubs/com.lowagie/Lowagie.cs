// Stands in for iText 2 (com.lowagie.text.*) as ResultHelper calls it: a thin adapter over iTextSharp.LGPLv2.Core.
using System;
using System.IO;
using I = iTextSharp.text;
using IP = iTextSharp.text.pdf;

namespace com.lowagie.text
{
    public class DocumentException : java.lang.Exception
    {
        public DocumentException() { }
        public DocumentException(string m) : base(m) { }

        // iText's checked exceptions come back as the java ones.
        internal static T Map<T>(Func<T> f)
        {
            try { return f(); }
            catch (I.DocumentException e) { throw new DocumentException(e.Message); }
            catch (IOException e) { throw new java.io.IOException(e.Message); }
        }
    }

    /// <summary>
    /// Empty here, unlike iText's Element interface, which declares methods such as type() and
    /// process() and the ALIGN_ constants; in this stub it only marks what Document.add will take.
    /// </summary>
    public interface Element { }

    public class Rectangle : java.lang.Object
    {
        internal readonly I.Rectangle it;
        /// <summary>
        /// Only this stub can build a Rectangle, and only from an iTextSharp one; iText's Rectangle
        /// has public constructors taking a width and height or four corner coordinates.
        /// </summary>
        internal Rectangle(I.Rectangle it) { this.it = it; }
        public float getWidth() => it.Width;
        public float getHeight() => it.Height;
    }

    public static class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(I.PageSize.A4);
    }

    public class Document : java.lang.Object
    {
        internal readonly I.Document it;
        internal IDisposable sink;
        public Document(Rectangle r, float ml, float mr, float mt, float mb) { it = new I.Document(r.it, ml, mr, mt, mb); }

        /// <summary>
        /// Only a Chunk, a Phrase (a Paragraph counts as one) or a PdfPTable can be added; any
        /// other Element fails the cast with InvalidCastException, which Map does not convert,
        /// whereas iText's Document.add accepts any Element.
        /// </summary>
        public bool add(Element e) => DocumentException.Map(() => it.Add(
            e is Chunk c ? c.it : e is Phrase p ? p.it : (I.IElement)((pdf.PdfPTable)e).it));
        public void addAuthor(string a) => it.AddAuthor(a);
        public void addSubject(string s) => it.AddSubject(s);
        public float bottomMargin() => it.BottomMargin;
        public float topMargin() => it.TopMargin;
        public Rectangle getPageSize() => new Rectangle(it.PageSize);
        public bool newPage() => it.NewPage();
        public void open() => it.Open();
        public void close()
        {
            it.Close();
            sink?.Dispose();
        }
    }

    public class Font : java.lang.Object
    {
        internal readonly I.Font it;
        public Font(pdf.BaseFont bf, float size) { it = new I.Font(bf.it, size); }
        public void setColor(int r, int g, int b) => it.SetColor(r, g, b);
    }

    public class Chunk : java.lang.Object, Element
    {
        internal readonly I.Chunk it;
        public Chunk(string s, Font f) { it = new I.Chunk(s, f.it); }

        public Chunk setUnderline(awt.Color c, float thickness, float thicknessMul, float yPosition, float yPositionMul, int cap)
        {
            it.SetUnderline(c?.it, thickness, thicknessMul, yPosition, yPositionMul, cap);
            return this;
        }
    }

    public class Phrase : java.lang.Object, Element
    {
        internal readonly I.Phrase it;
        public Phrase(string s, Font f) : this(new I.Phrase(s, f.it)) { }
        internal Phrase(I.Phrase it) { this.it = it; }
    }

    public class Paragraph : Phrase
    {
        public Paragraph(string s, Font f) : base(new I.Paragraph(s, f.it)) { }
    }
}

namespace com.lowagie.text.awt
{
    public class Color : java.lang.Object
    {
        internal readonly I.BaseColor it;
        public Color(int r, int g, int b) { it = new I.BaseColor(r, g, b); }
    }
}

namespace com.lowagie.text.pdf
{
    public class BaseFont : java.lang.Object
    {
        internal readonly IP.BaseFont it;
        BaseFont(IP.BaseFont it) { this.it = it; }
        public static BaseFont createFont(string name, string enc, bool embedded) =>
            DocumentException.Map(() => new BaseFont(IP.BaseFont.CreateFont(name, enc, embedded)));
    }

    public class PdfWriter : java.lang.Object
    {
        readonly IP.PdfWriter it;
        PdfContentByte cb;
        PdfWriter(IP.PdfWriter it) { this.it = it; }

        // The document's bytes go to the java stream, which is closed with the document (iTextSharp leaves it open).
        public static PdfWriter getInstance(Document d, java.io.OutputStream o)
        {
            var sink = new java.io.OutAdapter(o);
            d.sink = sink;
            return DocumentException.Map(() => new PdfWriter(IP.PdfWriter.GetInstance(d.it, sink)));
        }
        public PdfContentByte getDirectContent() => cb ?? (cb = new PdfContentByte(it.DirectContent));
    }

    public class PdfContentByte : java.lang.Object
    {
        readonly IP.PdfContentByte it;
        internal PdfContentByte(IP.PdfContentByte it) { this.it = it; }
        public void beginText() => it.BeginText();
        public void endText() => it.EndText();
        public void moveTo(float x, float y) => it.MoveTo(x, y);
        public void lineTo(float x, float y) => it.LineTo(x, y);
        public void stroke() => it.Stroke();
        public void setFontAndSize(BaseFont bf, float size) => it.SetFontAndSize(bf.it, size);
        public void setLineWidth(float w) => it.SetLineWidth(w);
        public void setRGBColorFill(int r, int g, int b) => it.SetRgbColorFill(r, g, b);
        public void setRGBColorStroke(int r, int g, int b) => it.SetRgbColorStroke(r, g, b);
        public void showTextAligned(int align, string text, float x, float y, float rotation) => it.ShowTextAligned(align, text, x, y, rotation);
    }

    public class PdfPTable : java.lang.Object, Element
    {
        internal readonly IP.PdfPTable it;
        public PdfPTable(int cols) { it = new IP.PdfPTable(cols); }
        public void addCell(PdfPCell c) => it.AddCell((IP.PdfPCell)c.it);
        public void setHeaderRows(int n) => it.HeaderRows = n;
        public void setHorizontalAlignment(int a) => it.HorizontalAlignment = a;
        public void setSpacingAfter(float f) => it.SpacingAfter = f;
        public void setWidthPercentage(float p) => it.WidthPercentage = p;
    }

    public class PdfPCell : Rectangle
    {
        public PdfPCell() : base(new IP.PdfPCell()) { }
        IP.PdfPCell cell => (IP.PdfPCell)it;
        public void setBackgroundColor(awt.Color c) => cell.BackgroundColor = c?.it;
        public void setBorderWidth(float w) => cell.BorderWidth = w;
        public void setFixedHeight(float h) => cell.FixedHeight = h;
        public void setHorizontalAlignment(int a) => cell.HorizontalAlignment = a;
        public void setVerticalAlignment(int a) => cell.VerticalAlignment = a;
        public void setPhrase(Phrase p) => cell.Phrase = p.it;
    }
}
