/*
 * Tests the Xamarin.Forms FlexViewer, which holds the document and properties set in Forms,
 * through the Android renderer that Platform creates for it. The renderer's Control is the native
 * viewer that ViewerScreen inspects. The tests check that Forms properties and documents reach
 * that control, that closing, saving and exporting work on the Forms viewer, and that renderer and
 * page contents map back to their Forms elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C1.Android.Core;
using C1.Android.Viewer;
using C1.Xamarin.Forms.Core.Platform.Android;
using C1.Xamarin.Forms.Viewer.Platform.Android;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Application = Android.App.Application;
using XFlexViewer = C1.Xamarin.Forms.Viewer.FlexViewer;

namespace Viewer.Tests
{
    public class FormsTests
    {
        /// <summary>
        /// The stream is closed as soon as LoadDocument returns, so later rendering and saving must
        /// not need it.
        /// </summary>
        static XFlexViewer Loaded(string name)
        {
            var viewer = new XFlexViewer();
            using (var pdf = File.OpenRead(ViewerScreen.Data(name)))
                viewer.LoadDocument(pdf);
            return viewer;
        }

        /// <summary>The Forms viewer shown on a screen through the renderer that Platform makes for it.</summary>
        static (ViewerScreen Screen, FlexViewerRenderer Renderer) Show(XFlexViewer viewer)
        {
            // Forms and the viewer renderer are set up before Platform is asked for a renderer;
            // the screen shows the renderer's view but inspects its native control.
            Forms.Init(Application.Context);
            FlexViewerRenderer.Init();
            var renderer = (FlexViewerRenderer)Platform.CreateRendererWithContext(viewer, Application.Context);
            var s = new ViewerScreen(renderer.Control);
            s.Screen.Show(renderer.View);
            return (s.Layout(), renderer);
        }

        [Fact]
        public void RendererShowsTheFormsDocumentWithTheFormsProperties()
        {
            var xviewer = Loaded("sample.pdf");
            xviewer.PageBackgroundColor = Xamarin.Forms.Color.Yellow;
            xviewer.PageSpacing = 40;
            var (s, renderer) = Show(xviewer);

            Assert.Equal("Page 1 of 3", s.PageLabel);
            Assert.InRange(s.FirstPageTextPixels(), 500, 20000);
            Assert.Equal(new Android.Graphics.Color(255, 255, 0), s.Screen.GetPixel(540, 1200));
            var pages = s.Find<PagePanel>().Children().Cast<PageView>().ToList();
            var content = Assert.IsType<PageCanvasRenderer>(pages[0].Content);
            // The page content's renderer points back to the same native viewer that the Forms
            // renderer owns.
            Assert.Same(renderer.Control, content.Control._flexViewer);
            // Forms lengths are in dips: 40 is 80 px on the density-2 screen.
            var scale = renderer.Control.PageWidthSmartScale;
            // Matches to within one pixel.
            Assert.Equal(80 * scale, pages[1].Top - pages[0].Bottom, 1.0);

            xviewer.PageSpacing = 80;
            s.Layout();
            // Sorted by Top, so the gap is measured between the two top-most pages whatever order
            // the children are in after the new layout.
            pages = s.Find<PagePanel>().Children().Cast<PageView>().OrderBy(p => p.Top).ToList();
            Assert.Equal(160 * scale, pages[1].Top - pages[0].Bottom, 1.0);

            // A search for "fox" with all three flags false finds three matches.
            Assert.Equal(3, xviewer.SearchText("fox", false, false, false));

            using (var pdf = File.OpenRead(ViewerScreen.Data("ten-pages.pdf")))
                xviewer.LoadDocument(pdf);
            s.Layout();
            Assert.Equal("Page 1 of 10", s.PageLabel);

            var disposed = 0;
            xviewer.Disposed += (o, e) => disposed++;
            // Disposing the renderer disposes the Forms viewer, raising Disposed once.
            renderer.Dispose();
            Assert.Equal(1, disposed);
        }

        [Fact]
        public void FormsViewerClosesSavesAndExportsItsDocument()
        {
            var xviewer = Loaded("sample.pdf");
            var folder = Directory.CreateTempSubdirectory("forms-viewer").FullName;
            try
            {
                var saved = new MemoryStream();
                xviewer.Save(saved);
                // A range of 1 to 1 writes only p1.png.
                xviewer.SaveAsPng(Path.Combine(folder, "p{0}.png"), new OutputRange(1, 1));
                xviewer.SaveAsTiff(Path.Combine(folder, "all.tiff"));
                Assert.True(File.Exists(Path.Combine(folder, "p1.png")) && File.Exists(Path.Combine(folder, "all.tiff")));
                var events = new List<string>();
                xviewer.DocumentSourceChanging += (o, e) => events.Add("changing");
                xviewer.DocumentSourceChanged += (o, e) => events.Add("changed");

                xviewer.CloseDocument();

                Assert.Equal(new[] { "changing", "changed" }, events);
                // After closing, the document has no pages.
                Assert.Empty(xviewer.DocumentSource.Pages);
                // Save left the position at the end, so it is rewound before the stream is loaded
                // again.
                saved.Position = 0;
                xviewer.LoadDocument(saved);
                Assert.Equal(3, xviewer.DocumentSource.Pages.Count);
                // SearchText throws here, on a viewer that was never shown through a renderer,
                // even though the reloaded document has pages.
                Assert.Throws<InvalidOperationException>(() => xviewer.SearchText("fox", false, false, false));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BindingsFollowTheFormsProperties()
        {
            var xviewer = Loaded("sample.pdf");
            var (s, renderer) = Show(xviewer);
            var native = renderer.Control;

            // Before any change, the native control holds the defaults: a light gray background
            // and a padding of 28.
            Assert.Equal((ColorEx.LightGray, ThicknessEx.Create(28)), (native.BackgroundColor, native.Padding));
            xviewer.Padding = new Thickness(1, 2, 3, 4);
            xviewer.BackgroundColor = Xamarin.Forms.Color.Blue;
            xviewer.PageBorderColor = Xamarin.Forms.Color.Red;

            // A Forms padding of 1,2,3,4 dips reaches the native control as 2,4,6,8 pixels, while
            // colours pass through unchanged.
            Assert.Equal(ThicknessEx.Create(2, 4, 6, 8), native.Padding);
            Assert.Equal(new Android.Graphics.Color(0, 0, 255), native.BackgroundColor);
            Assert.Equal(new Android.Graphics.Color(255, 0, 0), native.PageBorderColor);
            // Both viewers share one document object.
            Assert.Same(xviewer.DocumentSource, native.DocumentSource);
        }

        [Fact]
        public void RendererAndContentMapAreFoundForTheirElements()
        {
            var xviewer = Loaded("sample.pdf");
            var (s, renderer) = Show(xviewer);
            // The page factory maps each native page content back to the Forms PageCanvas it was
            // made for.
            var factory = (FlexViewerRendererCellFactory)renderer.Control.PageFactory;
            var page = s.Find<PagePanel>().Children().Cast<PageView>().First();

            Assert.Same(renderer, Platform.GetRenderer(xviewer));
            Assert.Same(renderer, xviewer.ToNative(renderer));
            var xcontent = Assert.IsType<C1.Xamarin.Forms.Viewer.PageCanvas>(factory.GetAssociatedView(page.Content));
            Assert.Same(xviewer.DocumentSource.Pages[0], xcontent.DocumentPage);
            // A null view gives null, while a view the factory never made throws
            // KeyNotFoundException.
            Assert.Null(factory.GetAssociatedView(null));
            Assert.Throws<KeyNotFoundException>(() => factory.GetAssociatedView(new Android.Views.View(Application.Context)));
        }
    }
}
