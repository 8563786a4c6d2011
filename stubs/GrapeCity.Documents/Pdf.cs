// Stand-in for the maker's PDF document library (GrapeCity.Documents.Pdf): PdfPig reads,
// searches and rebuilds the document, PDFium (through PDFtoImage) renders its pages and
// ImageSharp encodes the exported images. No key is a licence here; none changes a result.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;
using PDFtoImage;
using SixLabors.ImageSharp;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using SizeF = System.Drawing.SizeF;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.PixelFormats;
using SkiaSharp;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Reads a PDF's bytes once with PdfPig and keeps them, while pages made with NewPage hold only
    /// the text drawn on them. Current returns the loaded bytes as long as the pages are still the
    /// loaded ones in their order; otherwise it rebuilds a new document with no password. Render,
    /// Save and FindText all work from that result. Render hands the bytes to PDFium, and the
    /// SaveAs methods turn each rendered page into an ImageSharp image and encode it.
    /// </summary>
    public static class StandardFonts
    {
        public static Font Times { get; } = new Font(Standard14Font.TimesRoman);
    }

    public class SaveAsImageOptions
    {
    }

    public class FoundPosition
    {
        internal FoundPosition(int pageIndex, Quadrilateral bounds) { PageIndex = pageIndex; Bounds = bounds; }

        /// <summary>The 0-based index of the page.</summary>
        public int PageIndex { get; }

        public Quadrilateral Bounds { get; }
    }

    /// <summary>Draws text onto a page made with NewPage.</summary>
    public class GcPdfGraphics
    {
        internal readonly List<(string Text, TextFormat Format, PointF Point)> Texts = new List<(string, TextFormat, PointF)>();

        public void DrawString(string text, TextFormat format, PointF point) => Texts.Add((text, format, point));
    }

    public class Page
    {
        internal Page(GcPdfDocument document, int fileIndex, SizeF size)
        {
            Document = document;
            FileIndex = fileIndex;
            Size = size;
        }

        internal GcPdfDocument Document { get; }

        /// <summary>The page's 0-based index in the loaded file; -1 for a page made with NewPage.</summary>
        internal int FileIndex { get; }

        /// <summary>The size in points.</summary>
        public SizeF Size { get; }

        public GcPdfGraphics Graphics { get; } = new GcPdfGraphics();

        /// <summary>
        /// Renders the page at the pixel size of the bounds on a transparent background and hands
        /// it to the graphics as one bitmap, with the transform mapping the unit square onto the bounds.
        /// </summary>
        public void Draw(GcGraphics g, RectangleF bounds, bool annotations, bool formFields)
        {
            int width = (int)Math.Round(bounds.Width), height = (int)Math.Round(bounds.Height);
            if (width <= 0 || height <= 0)
                return;
            // The library draws a page's content through the graphics' path, text and fill calls;
            // this stub only ever calls DrawImage, with one raster of the whole page.
            using (var rendered = Document.Render(this, new RenderOptions { Width = width, Height = height, WithAnnotations = annotations, WithFormFill = formFields, BackgroundColor = SKColors.Transparent }))
            using (var bitmap = new GcBitmap(rendered))
            {
                var transform = g.Transform;
                g.Transform = new Matrix3x2(bounds.Width, 0, 0, bounds.Height, bounds.X, bounds.Y);
                try
                {
                    g.DrawImage(bitmap, new RectangleF(0, 0, 1, 1));
                }
                finally
                {
                    g.Transform = transform;
                }
            }
        }
    }

    public class GcPdfDocument
    {
        static string s_licenseKey;
        readonly string _licenseKey;
        byte[] _bytes;
        string _password;
        int _loadedCount;

        public GcPdfDocument() { }

        public GcPdfDocument(string licenseKey) { _licenseKey = licenseKey; }

        public static void SetLicenseKey(string key) => s_licenseKey = key;

        public List<Page> Pages { get; } = new List<Page>();

        /// <summary>The first page's size in points; US Letter when there is none.</summary>
        public SizeF PageSize => Pages.Count > 0 ? Pages[0].Size : new SizeF(612, 792);

        /// <summary>No pages and no file.</summary>
        public void Clear()
        {
            Pages.Clear();
            _bytes = null;
            _password = null;
            _loadedCount = 0;
        }

        /// <summary>Reads the stream's PDF, opening an encrypted one with its password.</summary>
        public void Load(Stream stream, string password = null)
        {
            // The whole stream is copied here, so the caller may close it once Load returns; the
            // library instead keeps reading from the stream, which must stay open while the
            // document is in use.
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            var bytes = copy.ToArray();
            using (var document = PdfDocument.Open(bytes, new ParsingOptions { Password = password, UseLenientParsing = false }))
            {
                Clear();
                for (int i = 0; i < document.NumberOfPages; i++)
                {
                    var page = document.GetPage(i + 1);
                    Pages.Add(new Page(this, i, new SizeF((float)page.Width, (float)page.Height)));
                }
            }
            _bytes = bytes;
            _password = password;
            _loadedCount = Pages.Count;
        }

        public Page NewPage()
        {
            var page = new Page(this, -1, PageSize);
            Pages.Add(page);
            return page;
        }

        bool IsUnchanged => _bytes != null && Pages.Select(p => p.FileIndex).SequenceEqual(Enumerable.Range(0, _loadedCount));

        /// <summary>The document as it is now: the loaded bytes where nothing changed, else rebuilt.</summary>
        (byte[] Bytes, string Password) Current()
        {
            if (IsUnchanged)
                return (_bytes, _password);

            var builder = new PdfDocumentBuilder();
            using (var loaded = _bytes == null ? null : PdfDocument.Open(_bytes, new ParsingOptions { Password = _password }))
            {
                foreach (var page in Pages)
                {
                    if (page.FileIndex >= 0)
                    {
                        builder.AddPage(loaded, page.FileIndex + 1);
                        continue;
                    }
                    var added = builder.AddPage(page.Size.Width, page.Size.Height);
                    foreach (var (text, format, point) in page.Graphics.Texts)
                        added.AddText(text, format.FontSize, new PdfPoint(point.X, page.Size.Height - point.Y - format.FontSize), builder.AddStandard14Font(format.Font.Standard));
                }
                return (builder.Build(), null);
            }
        }

        internal SKBitmap Render(Page page, RenderOptions options)
        {
            var (bytes, password) = Current();
            return Conversion.ToImage(bytes, Pages.IndexOf(page), password, options);
        }

        /// <summary>
        /// incrementalUpdate is ignored in both Save overloads and the whole document is always
        /// written, whereas the library, when it is true, appends only the changes to the loaded
        /// file.
        /// </summary>
        public void Save(string fileName, bool incrementalUpdate = false)
        {
            File.WriteAllBytes(fileName, Current().Bytes);
        }

        public void Save(Stream stream, bool incrementalUpdate = false)
        {
            var bytes = Current().Bytes;
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Every match on the range's pages, in the range's order and in reading order on a page.</summary>
        public IList<FoundPosition> FindText(FindTextParams findTextParams, OutputRange outputRange)
        {
            var result = new List<FoundPosition>();
            var needle = findTextParams.Text;
            if (string.IsNullOrEmpty(needle) || Pages.Count == 0)
                return result;
            var comparison = findTextParams.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var (bytes, password) = Current();
            using (var document = PdfDocument.Open(bytes, new ParsingOptions { Password = password }))
            {
                foreach (var index in (outputRange ?? OutputRange.All).GetPageIndexes(Pages.Count))
                {
                    var page = document.GetPage(index + 1);
                    var letters = page.Letters;
                    // The page's text, with the letter that each character comes from.
                    var text = string.Concat(letters.Select(l => l.Value));
                    var owner = letters.SelectMany((l, i) => Enumerable.Repeat(i, l.Value.Length)).ToArray();
                    for (int at = text.IndexOf(needle, comparison); at >= 0; at = text.IndexOf(needle, at + 1, comparison))
                    {
                        int end = at + needle.Length;
                        if (findTextParams.WholeWord && (at > 0 && char.IsLetterOrDigit(text[at - 1]) || end < text.Length && char.IsLetterOrDigit(text[end])))
                            continue;
                        var boxes = Enumerable.Range(owner[at], owner[end - 1] - owner[at] + 1).Select(i => letters[i])
                            .Where(l => !string.IsNullOrWhiteSpace(l.Value)).Select(l => l.BoundingBox).ToList();
                        if (boxes.Count == 0)
                            continue;
                        float sx = findTextParams.DpiX / 72f, sy = findTextParams.DpiY / 72f;
                        var rect = RectangleF.FromLTRB((float)boxes.Min(b => b.Left) * sx, (float)(page.Height - boxes.Max(b => b.Top)) * sy,
                            (float)boxes.Max(b => b.Right) * sx, (float)(page.Height - boxes.Min(b => b.Bottom)) * sy);
                        result.Add(new FoundPosition(index, new Quadrilateral(new PointF(rect.Left, rect.Bottom), new PointF(rect.Left, rect.Top),
                            new PointF(rect.Right, rect.Top), new PointF(rect.Right, rect.Bottom))));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// options is ignored by every SaveAs method in this stub, so pages always go out at 96 dpi
        /// on white with annotations and form fields; in the library it sets things such as the
        /// resolution and the background.
        /// </summary>
        public void SaveAsPng(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null) => SaveAsImages(fileName, pageRange, new PngEncoder());

        public void SaveAsJpeg(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null) => SaveAsImages(fileName, pageRange, new JpegEncoder());

        public void SaveAsBmp(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null) => SaveAsImages(fileName, pageRange, new BmpEncoder());

        public void SaveAsGif(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null) => SaveAsImages(fileName, pageRange, new GifEncoder());

        public void SaveAsTiff(string fileName, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            using (var file = File.Create(fileName))
                SaveAsTiff(file, pageRange, options);
        }

        /// <summary>One TIFF that holds each page of the range.</summary>
        public void SaveAsTiff(Stream stream, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            Image<Bgra32> tiff = null;
            try
            {
                foreach (var index in (pageRange ?? OutputRange.All).GetPageIndexes(Pages.Count))
                {
                    using (var page = RenderForExport(index))
                    {
                        if (tiff == null)
                            tiff = page.Clone();
                        else
                            tiff.Frames.AddFrame(page.Frames.RootFrame);
                    }
                }
                tiff?.Save(stream, new TiffEncoder());
            }
            finally
            {
                tiff?.Dispose();
            }
        }

        /// <summary>Each page of the range to string.Format(fileName, pageNumber).</summary>
        void SaveAsImages(string fileName, OutputRange pageRange, IImageEncoder encoder)
        {
            foreach (var index in (pageRange ?? OutputRange.All).GetPageIndexes(Pages.Count))
                using (var image = RenderForExport(index))
                    image.Save(string.Format(fileName, index + 1), encoder);
        }

        /// <summary>The page at 96 dpi on white.</summary>
        Image<Bgra32> RenderForExport(int index)
        {
            using (var rendered = Render(Pages[index], new RenderOptions { Dpi = 96, BackgroundColor = SKColors.White, WithAnnotations = true, WithFormFill = true }))
            using (var bgra = rendered.Copy(SKColorType.Bgra8888))
                return SixLabors.ImageSharp.Image.LoadPixelData<Bgra32>(bgra.Bytes, bgra.Width, bgra.Height);
        }
    }
}
