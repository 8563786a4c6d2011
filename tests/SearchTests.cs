/*
 * Exercises text search on a three-page sample document. The tests open the search bar from the
 * main toolbar, run queries in the bar's EditText and step through matches, using either the bar's
 * buttons or the search manager directly. They also build highlight blocks for one page. Results
 * are checked through the manager's active-match fields and by counting tinted pixels on the
 * rendered screen.
 */
using System.Drawing;
using System.Linq;
using Android.Widget;
using C1.Android.Core;
using C1.Android.Viewer;
using Xunit;

namespace Viewer.Tests
{
    public class SearchTests
    {
        /// <summary>Pixels of the screen tinted by a search highlight: the active match's orange, the other matches' red, or either.</summary>
        static int HighlightedPixels(ViewerScreen s, bool? active = null)
        {
            int count = 0;
            // Samples every third pixel on both axes, starting at y 90, so counts are roughly a
            // ninth of the tinted area.
            for (int y = 90; y < 1920; y += 3)
                for (int x = 0; x < 1080; x += 3)
                {
                    var c = s.Screen.GetPixel(x, y);
                    // A pixel counts when red is above 240, green is between 100 and 220 and blue
                    // is below 180. Green above 180 marks the active tint, so true keeps only
                    // those pixels, false only the rest, and null keeps both.
                    if (c.R > 240 && c.G > 100 && c.G < 220 && c.B < 180 && (active == null || (c.G > 180) == active))
                        count++;
                }
            return count;
        }

        static void Search(ViewerScreen s, string text)
        {
            var box = s.Find<EditText>(s.Find<SearchToolBar>());
            // Emptying Text directly makes each query replace the last one instead of appending to
            // it.
            box.Text = "";
            s.Screen.Type(text);
            s.Screen.PressImeAction();
            s.Layout();
        }

        [Fact]
        public void SearchHighlightsMatchesAndStepsThroughThem()
        {
            var s = new ViewerScreen().Load("sample.pdf");
            // Recorded before the tap, so the assertion below can see that opening the bar changed
            // the keyboard state.
            var keyboard = s.Screen.SoftKeyboardShown;

            // The path icon in the main toolbar opens the search bar, which replaces that toolbar
            // and takes focus.
            s.Tap(s.Find<C1PathIcon>(s.Find<MainToolBar>()));
            var bar = s.Find<SearchToolBar>();
            Assert.NotNull(bar);
            Assert.Null(s.Find<MainToolBar>());
            Assert.True(s.Find<EditText>(bar).IsFocused);
            Assert.NotEqual(keyboard, s.Screen.SoftKeyboardShown);

            Search(s, "fox");
            Assert.True(HighlightedPixels(s, active: true) > 50); // the one match on page 1 is the active one
            Assert.Equal(0, HighlightedPixels(s, active: false));
            var buttons = bar.Children().OfType<C1ToggleButton>().Where(b => b.IsVisible()).ToList();
            Assert.Equal(3, buttons.Count); // close, previous, next
            var (previous, next) = (buttons[1], buttons[2]);

            var manager = s.Viewer.searchManager;
            s.Tap(next);
            s.Layout();
            // One tap on next makes match 1 active; it lies on page index 2, so the viewer scrolls
            // there and the label reads page 3.
            Assert.Equal((1, 2), (manager.activePosIndex, manager.activePage.pageIndex));
            Assert.Equal("Page 3 of 3", s.PageLabel);
            s.Tap(next);
            s.Tap(next);
            // After three taps the active match is index 2, the last of three. Its position 1 on
            // page index 2 means that page holds matches 1 and 2.
            Assert.Equal((2, 2, 1), (manager.activePosIndex, manager.activePage.pageIndex, manager.activePositionPageIndex));
            s.Tap(previous);
            // Previous returns to match 1, the first match on that page.
            Assert.Equal((1, 0), (manager.activePosIndex, manager.activePositionPageIndex));

            Search(s, "zebra");
            Assert.Equal("No matches found", s.Find<ViewerPopup>().Text);
            Assert.Equal(1, s.Find<ViewerPopup>().Alpha);
            // With no matches, only the first button, close, stays visible.
            Assert.Single(bar.Children().OfType<C1ToggleButton>(), b => b.IsVisible());

            Search(s, "fox");
            // An empty query after a hit clears every highlight.
            Search(s, "");
            Assert.Equal(0, HighlightedPixels(s));

            Search(s, "fox");
            // The first button closes the bar, bringing back the main toolbar and dropping the
            // highlights; reopening shows an empty box in the same bar instance.
            s.Tap(bar.Children().OfType<C1ToggleButton>().First());
            s.Layout();
            Assert.NotNull(s.Find<MainToolBar>());
            Assert.Equal(0, HighlightedPixels(s));
            s.Tap(s.Find<C1PathIcon>(s.Find<MainToolBar>()));
            Assert.Equal("", s.Find<EditText>(bar).Text);
        }

        [Fact]
        public void NextAndPreviousStopAtTheEndsAcrossPages()
        {
            var s = new ViewerScreen().Load("sample.pdf");
            // SearchText returns the number of matches, three for this query.
            Assert.Equal(3, s.Viewer.SearchText("fox", false, false, false));
            var manager = s.Viewer.searchManager;

            // Previous at the first match stays there and does not wrap.
            manager.Previous();
            Assert.Equal((0, 0, 0), (manager.activePosIndex, manager.activePage.pageIndex, manager.activePositionPageIndex));
            manager.Next();
            manager.Next();
            manager.Next();
            // Three Next calls from match 0 stop at match 2, the last, and do not wrap to 0.
            Assert.Equal((2, 2, 1), (manager.activePosIndex, manager.activePage.pageIndex, manager.activePositionPageIndex));
        }

        [Fact]
        public void HighlightBlocksFollowTheScrollAndMarkOnlyTheActiveMatch()
        {
            var s = new ViewerScreen().Load("sample.pdf");
            s.Viewer.SearchText("fox", false, false, false);
            var g = s.Viewer.GetGraphics();
            var page3 = s.Viewer.searchManager.GetPageSearchResult(2).positions;
            HighlightAttrs active = new HighlightAttrs { BackColor = Color.Orange }, match = new HighlightAttrs { BackColor = Color.Red };
            var canvas = new RectangleF(0, 0, 1080, 1837);

            // The calls differ only in the argument given as 2 here and 0 below. With 2, the
            // second block is orange; with 0, no block is.
            var before = s.Viewer.highlightManager.GetHighlightBlocks(page3, active, match, canvas, g.GetPageCanvasSize(), g.ratioX, g.ratioY, 2, 1);
            // Scrolls down by 100 between the two calls, so the blocks should move by that amount.
            s.Viewer.ScrollViewer.ChangeView(null, 100, null, true);
            var after = s.Viewer.highlightManager.GetHighlightBlocks(page3, active, match, canvas, g.GetPageCanvasSize(), g.ratioX, g.ratioY, 0, 1);

            Assert.Equal(new[] { Color.Red, Color.Orange }, before.Select(b => b.HighlightAttrs.BackColor));
            Assert.All(after, b => Assert.Equal(Color.Red, b.HighlightAttrs.BackColor));
            // Block positions move up by exactly the 100 scrolled, within two decimals, so they
            // follow the scroll offset.
            Assert.Equal(before[0].Position.Y - 100, after[0].Position.Y, 2);
            Assert.True(before[1].Position.Y > before[0].Position.Y);
            Assert.True(before[0].BlockSize.Width > 0 && before[0].BlockSize.Height > 0);
        }
    }
}
