/*
 * Drives a viewer holding a ten-page document through scrolling, zooming, typed page jumps and the
 * page factory's position queries. It then checks the page label, which page views are visible,
 * screen pixels and the zoom popup. Each test builds its own ViewerScreen and shares no state with
 * the others. After moving the scroll viewer, each test calls Layout before reading the label or
 * the views.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Widget;
using C1.Android.Core;
using C1.Android.Viewer;
using Xunit;

namespace Viewer.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void ScrollingMovesTheLabelAndMakesAndRecyclesPageViews()
        {
            var s = new ViewerScreen();
            // The padding is set before Load, so the document is first laid out with it.
            s.Viewer.Padding = ThicknessEx.Create(28, 300, 28, 28);
            s.Load("ten-pages.pdf");
            // The layout's pitch: the top padding stands above the first page only.
            var pitch = s.Viewer.ZoomFactor * (s.Viewer.PageSpacing + s.Viewer.LoadingPageSize.Height);

            // A swipe that ends with page 4 under the middle of the viewport.
            s.Viewer.ScrollViewer.ChangeView(null, 3.5 * pitch - s.Viewer.ViewportHeight / 2, null, false);
            s.Layout();

            Assert.Equal("Page 4 of 10", s.PageLabel);
            // Collects the document index of every page view with nonzero alpha, reaching the page
            // through the view's PageCanvas content; zero-alpha views count as not shown.
            var shown = s.Find<PagePanel>().Children().Cast<PageView>().Where(v => v.Alpha > 0)
                .Select(v => s.Viewer.DocumentSource.Pages.IndexOf(((PageCanvas)v.Content).DocumentPage)).ToList();
            Assert.Contains(3, shown);
            // Index 3 is page 4, and index 0 must be absent this far down, so views for pages far
            // above the viewport are hidden or given other pages.
            Assert.DoesNotContain(0, shown);
            // Reads the red channel of one screen pixel inside the viewport to see that page
            // content was painted there.
            Assert.True(s.Screen.GetPixel(540, 1000).R == 255, "a page is drawn where the viewport is");

            // Ten pitches lies beyond the tenth page's slot; the label must still name the last
            // page and no page past it.
            s.Viewer.ScrollViewer.ChangeView(null, 10 * pitch, null, false);
            s.Layout();
            Assert.Equal("Page 10 of 10", s.PageLabel);
        }

        [Fact]
        public void ZoomingEnlargesThePagesAndShowsTheZoomThatFadesOut()
        {
            var s = new ViewerScreen().Load("ten-pages.pdf");
            var popup = s.Find<ViewerPopup>();

            s.Viewer.ScrollViewer.ChangeView(null, null, 1.5f, false);

            // The popup shows the effective zoom as a whole percent: PageWidthSmartScale times 1.5
            // times 100, truncated by the int cast. A smart scale of 0.8 gives "120 %".
            Assert.Equal(((int)(s.Viewer.PageWidthSmartScale * 1.5 * 100)) + " %", popup.Text);
            Assert.Equal(1, popup.Alpha);
            s.Layout();
            // Polls every 50 ms for at most five seconds so the fade can run on its own timer; if
            // alpha has not reached 0 by then, the assertion fails.
            var clock = Stopwatch.StartNew();
            while (popup.Alpha > 0 && clock.ElapsedMilliseconds < 5000)
                Thread.Sleep(50);
            Assert.Equal(0, popup.Alpha);
        }

        [Fact]
        public void GoToPageTakesTheTypedNumberWithinTheDocument()
        {
            var s = new ViewerScreen();
            s.Viewer.Padding = ThicknessEx.Create(28, 300, 28, 28);
            s.Load("ten-pages.pdf");
            var label = s.Find<TextView>(s.Find<MainToolBar>());

            // Tapping the label opens an EditText with all of its text selected, so typing
            // replaces the old number. The IME action submits the entry, and the label is read
            // after a layout.
            string GoTo(string typed)
            {
                s.Tap(label);
                var box = s.Find<EditText>(s.Find<MainToolBar>());
                Assert.True(box.IsFocused);
                Assert.Equal((box.SelectionStart, box.SelectionEnd), (0, box.Text.Length));
                s.Screen.Type(typed);
                s.Screen.PressImeAction();
                s.Layout();
                return s.PageLabel;
            }

            // The stray letter does not stop the jump, and 7 is taken.
            Assert.Equal("Page 7 of 10", GoTo("a7"));
            var page7 = s.Find<PagePanel>().Children().Cast<PageView>()
                .Single(v => v.Alpha > 0 && s.Viewer.DocumentSource.Pages.IndexOf(((PageCanvas)v.Content).DocumentPage) == 6);
            var scroll = s.Viewer.ScrollViewer;
            // Page 7's top on screen, its Top scaled by the scroll zoom minus the vertical offset,
            // must equal the top padding scaled by the viewer zoom, within one unit.
            Assert.Equal(s.Viewer.Padding.Top * s.Viewer.ZoomFactor, page7.Top * scroll.ZoomFactor - scroll.VerticalOffset, 1.0);
            // Out-of-range numbers are clamped: 99 gives the last page and 0 gives the first.
            Assert.Equal("Page 10 of 10", GoTo("99"));
            Assert.Equal("Page 1 of 10", GoTo("0"));
            // Moves away from page 1 first, so any jump caused by the empty entry would change the
            // offset.
            s.Viewer.ScrollViewer.ChangeView(null, 5000, null, false);
            var offset = s.Viewer.ScrollViewer.VerticalOffset;
            s.Tap(label);
            s.Screen.Type(""); // deletes the selected page number
            s.Screen.PressImeAction();
            Assert.Equal(offset, s.Viewer.ScrollViewer.VerticalOffset);
        }

        [Fact]
        public void PagesInViewportAndPageAtPositionFollowTheUniformPageHeight()
        {
            var s = new ViewerScreen().Load("ten-pages.pdf");
            var factory = s.Viewer.PageFactory;
            var h = factory.DefaultPageHeight;

            // A position above the first page gives index 0.
            Assert.Equal(0, factory.GetPageAtPosition(-50, true));
            // 2.5h lies inside index 2; the flag decides between 2 (true) and the next index, 3
            // (false).
            Assert.Equal(2, factory.GetPageAtPosition(2.5 * h, true));
            Assert.Equal(3, factory.GetPageAtPosition(2.5 * h, false));
            // 20h is past all ten pages and gives 10, one past the last index.
            Assert.Equal(10, factory.GetPageAtPosition(20 * h, true));
            var range = factory.GetPagesInViewport(new C1Rect(0, 1.5 * h, 100, 2 * h));
            // The rect spans 1.5h to 3.5h and touches indexes 1, 2 and 3, so EndPage is inclusive
            // and Count is 3.
            Assert.Equal((1, 3, 3), (range.StartPage, range.EndPage, range.Count));
        }

        [Fact]
        public void LabelShowsOnePageOrTheRangeWhenThreePagesFit()
        {
            var s = new ViewerScreen().Load("ten-pages.pdf");

            // Zoom 0.4 at the top makes the pages small enough for several to share the viewport.
            s.Viewer.ScrollViewer.ChangeView(null, 0, 0.4f, false);
            s.Layout();

            var pages = s.Viewer.GetCurrentPageNumberInViewport();
            // At least three pages must be visible, which switches the label to its first-last
            // range form; the numbers are printed if the assertion fails.
            Assert.True(pages[1] >= pages[0] + 2, string.Join(",", pages));
            Assert.Equal($"Page {pages[0]}-{pages[1]} of 10", s.PageLabel);
        }
    }
}
