/*
 * Checks how FlexViewer colours and places its pages. Each viewer comes either from an attribute
 * set, as if inflated from a layout, or from properties set in code. It is wrapped in a
 * ViewerScreen and loaded with a PDF, and the tests then read the positions of the PagePanel's
 * children and pixels of the screen. The last test covers detaching, showing again and disposing.
 */
using Android.App;
using Android.Graphics;
using Android.Util;
using C1.Android.Core;
using C1.Android.Viewer;
using Xunit;

namespace Viewer.Tests
{
    public class AppearanceTests
    {
        /// <summary>
        /// Every value goes in as a string, as a layout would give it, so parsing and fallbacks are
        /// part of what is tested.
        /// </summary>
        static FlexViewer FromLayout(params (int Attribute, string Value)[] attributes)
        {
            var set = new AttributeSet();
            foreach (var (attribute, value) in attributes)
                set[attribute] = value;
            return new FlexViewer(Application.Context, set);
        }

        /// <summary>
        /// The first value is the first page's left edge and the second is the gap between the
        /// first two pages, so at least two pages must be laid out.
        /// </summary>
        static (double Left, double Gap) PagePlacement(ViewerScreen s)
        {
            var first = s.Find<PagePanel>().GetChildAt(0);
            var second = s.Find<PagePanel>().GetChildAt(1);
            return (first.Left, second.Top - first.Bottom);
        }

        [Fact]
        public void LayoutAttributesColourAndPlaceThePages()
        {
            var viewer = FromLayout((Resource.Attribute.c1_pageBackgroundColor, "#ff0000"), (Resource.Attribute.c1_backgroundColor, "#00ff00"),
                (Resource.Attribute.c1_pageBorderColor, "#0000ff"), (Resource.Attribute.c1_pageSpacing, "24dp"), (Resource.Attribute.c1_padding, "8"));
            var s = new ViewerScreen(viewer).Load("sample.pdf");

            var scale = viewer.PageWidthSmartScale;
            // Padding "8" and spacing "24dp" come out doubled, as 16 and 48 before the page scale,
            // as on the density-2 screen; each part may be off by one pixel.
            Assert.Equal((16 * scale, 48 * scale), PagePlacement(s), new ToleranceComparer(1));
            var page = s.Find<PagePanel>().GetChildAt(0);
            int top = page.Top + 83; // below the toolbar
            Assert.Equal(new Color(255, 0, 0), s.Screen.GetPixel(540, top + 1000)); // a blank part of the page
            // The page's own left column is its border.
            Assert.Equal(new Color(0, 0, 255), s.Screen.GetPixel(page.Left, top + 500));
            // x = 5 lies in the padding, left of the page, so it shows the viewer background.
            Assert.Equal(new Color(0, 255, 0), s.Screen.GetPixel(5, top + 500));
            // The row 24 × scale below the first page lies halfway into the 48 × scale gap, which
            // is background as well.
            Assert.Equal(new Color(0, 255, 0), s.Screen.GetPixel(540, page.Bottom + 83 + (int)(24 * scale)));
        }

        [Fact]
        public void AttributesLeftOutOrUnsetKeepTheDefaults()
        {
            var none = new FlexViewer(Application.Context);
            var unset = FromLayout((Resource.Attribute.c1_pageBackgroundColor, "#00000000"), (Resource.Attribute.c1_pageSpacing, "0dp"),
                (Resource.Attribute.c1_padding, "1,2,3,4"));
            var pair = FromLayout((Resource.Attribute.c1_padding, "8,4"));
            var wrong = FromLayout((Resource.Attribute.c1_padding, "a"));

            // Without attributes, the page is white, the background light gray and the border dark
            // gray, and both spacing and padding are 28.
            Assert.Equal((ColorEx.White, ColorEx.LightGray, ColorEx.DarkGray, 28.0), (none.PageBackgroundColor, none.BackgroundColor, none.PageBorderColor, none.PageSpacing));
            Assert.Equal(ThicknessEx.Create(28), none.Padding);
            // A fully transparent page colour falls back to white, while a spacing of 0dp is taken
            // as 0.
            Assert.Equal((ColorEx.White, 0.0), (unset.PageBackgroundColor, unset.PageSpacing));
            // Four values give left, top, right and bottom, each doubled: "1,2,3,4" becomes
            // 2,4,6,8.
            Assert.Equal(ThicknessEx.Create(2, 4, 6, 8), unset.Padding);
            // Two values give the horizontal and the vertical padding, so "8,4" becomes 16,8,16,8.
            Assert.Equal(ThicknessEx.Create(16, 8, 16, 8), pair.Padding);
            // A value that cannot be parsed keeps the default 28 on every side.
            Assert.Equal(ThicknessEx.Create(28), wrong.Padding);
        }

        [Fact]
        public void PropertiesSetInCodeTakeEffectOnTheNextLayout()
        {
            var s = new ViewerScreen().Load("sample.pdf");

            s.Viewer.PageBackgroundColor = new Color(255, 255, 0);
            s.Viewer.BackgroundColor = new Color(0, 0, 0);
            s.Viewer.PageSpacing = 100;
            s.Viewer.Padding = ThicknessEx.Create(50);
            // The new values show only after this layout pass.
            s.Layout();

            var scale = s.Viewer.PageWidthSmartScale;
            // Values set in code are not doubled, unlike the layout attributes above: 50 and 100
            // come out as 50 and 100 times the scale.
            Assert.Equal((50 * scale, 100 * scale), PagePlacement(s), new ToleranceComparer(1));
            Assert.Equal(new Color(255, 255, 0), s.Screen.GetPixel(540, 1200));
            Assert.Equal(new Color(0, 0, 0), s.Screen.GetPixel(5, 1200));
        }

        [Fact]
        public void DetachingFinalizesTheUiAndShowingAgainRebuildsIt()
        {
            var s = new ViewerScreen().Load("sample.pdf");
            var disposed = 0;
            s.Viewer.Disposed += (o, e) => disposed++;

            // Showing another viewer detaches this one, which then holds no children until it is
            // shown again and laid out.
            s.Screen.Show(new FlexViewer(Application.Context));
            Assert.Equal(0, s.Viewer.ChildCount);
            s.Screen.Show(s.Viewer);
            s.Layout();
            Assert.Equal(3, s.Viewer.ChildCount);
            Assert.Equal("Page 1 of 3", s.PageLabel);
            Assert.InRange(s.FirstPageTextPixels(), 500, 20000);

            // Disposing twice raises Disposed only once.
            s.Viewer.Dispose();
            s.Viewer.Dispose();
            Assert.Equal(1, disposed);
            Assert.Equal(0, s.Viewer.ChildCount);
        }

        /// <summary>
        /// GetHashCode returns 0 for every tuple, so Equals alone decides, and each item may differ
        /// by up to the tolerance.
        /// </summary>
        class ToleranceComparer : System.Collections.Generic.IEqualityComparer<(double, double)>
        {
            readonly double _tolerance;
            public ToleranceComparer(double tolerance) { _tolerance = tolerance; }
            public bool Equals((double, double) a, (double, double) b) => System.Math.Abs(a.Item1 - b.Item1) <= _tolerance && System.Math.Abs(a.Item2 - b.Item2) <= _tolerance;
            public int GetHashCode((double, double) obj) => 0;
        }
    }
}
