/*
 * Tests loading, saving, exporting and closing documents through the viewer. xUnit makes a new
 * instance for each test, so each test gets its own temporary folder, which Dispose deletes with
 * everything written into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using C1.Android.Core;
using C1.Android.Viewer;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;
using SixLabors.ImageSharp;
using Xunit;

namespace Viewer.Tests
{
    public class DocumentTests : IDisposable
    {
        readonly string _folder = Directory.CreateTempSubdirectory("viewer-tests").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Counts matches of "fox" in any case and inside longer words, over every page; the sample
        /// documents have three.
        /// </summary>
        static int FoxCount(GcPdfDocument doc) => doc.FindText(new FindTextParams("fox", false, false), OutputRange.All).Count;

        [Fact]
        public void ProtectedDocumentLoadsWithItsPassword()
        {
            var s = new ViewerScreen().Load("protected.pdf", "secret");

            Assert.Equal("Page 1 of 3", s.PageLabel);
            Assert.Equal(3, FoxCount(s.Viewer.DocumentSource));
            Assert.InRange(s.FirstPageTextPixels(), 500, 20000);
        }

        [Fact]
        public void WrongPasswordNoPdfOrARangePastTheLastPageThrows()
        {
            var viewer = new ViewerScreen().Load("sample.pdf").Viewer;

            // Pages 2 to 4 of a three-page document are out of range, so the export throws before
            // it writes any file.
            Assert.Throws<ArgumentOutOfRangeException>(() => viewer.SaveAsPng(Path.Combine(_folder, "p{0}.png"), new OutputRange(2, 4)));

            // A wrong password and a five-byte stream that is no PDF must both fail to load; any
            // exception type passes.
            using (var pdf = File.OpenRead(ViewerScreen.Data("protected.pdf")))
                Assert.ThrowsAny<Exception>(() => viewer.LoadDocument(pdf, "wrong"));
            using (var text = new MemoryStream(new byte[] { 72, 101, 108, 108, 111 }))
                Assert.ThrowsAny<Exception>(() => viewer.LoadDocument(text));
        }

        [Fact]
        public void SavedDocumentReopensWithItsPagesAndText()
        {
            var s = new ViewerScreen().Load("sample.pdf");

            // Both values of the incremental flag are tried, and each save must reopen with all
            // three pages and their text.
            foreach (var incremental in new[] { false, true })
            {
                var file = Path.Combine(_folder, $"saved-{incremental}.pdf");
                s.Viewer.Save(file, incremental);
                var stream = new MemoryStream();
                s.Viewer.Save(stream, incremental);
                // The file and a copy of the stream's bytes are each loaded into a fresh document.
                foreach (var saved in new Stream[] { File.OpenRead(file), new MemoryStream(stream.ToArray()) })
                    using (saved)
                    {
                        var doc = new GcPdfDocument();
                        doc.Load(saved);
                        Assert.Equal((3, 3), (doc.Pages.Count, FoxCount(doc)));
                    }
            }
        }

        [Fact]
        public void PagesExportAsImagesAt96Dpi()
        {
            var s = new ViewerScreen().Load("sample.pdf");
            var exports = new Dictionary<string, Action<string, OutputRange>>
            {
                ["png"] = (f, r) => s.Viewer.SaveAsPng(f, r),
                ["jpg"] = (f, r) => s.Viewer.SaveAsJpeg(f, r),
                ["bmp"] = (f, r) => s.Viewer.SaveAsBmp(f, r),
                ["gif"] = (f, r) => s.Viewer.SaveAsGif(f, r),
            };

            foreach (var export in exports)
            {
                // {0} is filled with the 1-based page number, so the range 2 to 3 writes page2 and
                // page3 and never page1.
                export.Value(Path.Combine(_folder, "page{0}." + export.Key), new OutputRange(2, 3));
                Assert.False(File.Exists(Path.Combine(_folder, "page1." + export.Key)));
                foreach (var page in new[] { 2, 3 })
                    using (var image = Image.Load(Path.Combine(_folder, $"page{page}.{export.Key}")))
                        Assert.Equal((793, 1122), (image.Width, image.Height)); // A4
            }

            var tiff = Path.Combine(_folder, "all.tiff");
            // Without a range every page is exported, so both the file and the stream TIFF must
            // hold three frames.
            s.Viewer.SaveAsTiff(tiff);
            var stream = new MemoryStream();
            s.Viewer.SaveAsTiff(stream);
            using (var fromFile = Image.Load(tiff))
            using (var fromStream = Image.Load(stream.ToArray()))
                Assert.Equal((3, 3), (fromFile.Frames.Count, fromStream.Frames.Count));
        }

        [Fact]
        public void ClosingEmptiesTheViewerAndLoadingAgainShowsTheNewDocument()
        {
            var s = new ViewerScreen().Load("sample.pdf");
            var events = new List<string>();
            s.Viewer.DocumentSourceChanging += (o, e) => events.Add("changing");
            s.Viewer.DocumentSourceChanged += (o, e) => events.Add("changed");
            // Closing from page 3 checks that the viewer resets from a page other than the first.
            s.Viewer.GotoPageNumber("3");
            s.Layout();

            s.Viewer.CloseDocument();
            s.Layout();

            // Closing raises the changing event and then the changed event, once each.
            Assert.Equal(new[] { "changing", "changed" }, events);
            Assert.Equal("", s.PageLabel);
            Assert.Null(s.Find<C1PathIcon>(s.Find<MainToolBar>()));
            Assert.Empty(s.Find<PagePanel>().Children());
            // After closing, the point 540,700 shows no page; after the new document loads, the
            // same point has red 255 from the white page.
            Assert.Equal(211, s.Screen.GetPixel(540, 700).R);

            s.Load("ten-pages.pdf");
            Assert.Equal("Page 1 of 10", s.PageLabel);
            Assert.Equal(255, s.Screen.GetPixel(540, 700).R);
        }
    }
}
