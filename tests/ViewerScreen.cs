using System;
using System.IO;
using Android;
using Android.App;
using Android.Views;
using Android.Widget;
using Xunit;
using C1.Android.Viewer;

namespace Viewer.Tests
{
    /// <summary>A FlexViewer shown on a phone screen, as the example joins them.</summary>
    sealed class ViewerScreen
    {
        public readonly Screen Screen = new Screen(1080, 1920);
        public readonly FlexViewer Viewer;

        public ViewerScreen(FlexViewer viewer = null)
        {
            Viewer = viewer ?? new FlexViewer(Application.Context);
            Screen.Show(Viewer);
        }

        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        public ViewerScreen Load(string name, string password = null)
        {
            using (var pdf = File.OpenRead(Data(name)))
                Viewer.LoadDocument(pdf, password);
            return Layout();
        }

        /// <summary>The layout pass, which the licence check ends; what was laid out is kept.</summary>
        public ViewerScreen Layout()
        {
            Assert.Throws<UnauthorizedAccessException>(() => Screen.Layout());
            Screen.Draw();
            return this;
        }

        /// <summary>The first view of the type in the tree from the view (the viewer), through shown children.</summary>
        public T Find<T>(View from = null) where T : View
        {
            from = from ?? Viewer;
            if (from is T found)
                return found;
            if (from is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (group.GetChildAt(i).Visibility == ViewStates.Visible && Find<T>(group.GetChildAt(i)) is T inner)
                        return inner;
            return null;
        }

        /// <summary>The page label of the main toolbar.</summary>
        public string PageLabel => Find<TextView>(Find<ToolbarPanel>().MainToolbar).Text;

        /// <summary>The dark pixels (text) in the screen's area of the first page's lines.</summary>
        public int FirstPageTextPixels()
        {
            int dark = 0;
            for (int y = 150; y < 500; y += 2)
                for (int x = 100; x < 700; x += 2)
                    if (Screen.GetPixel(x, y).R < 100)
                        dark++;
            return dark;
        }

        /// <summary>Taps the middle of the view.</summary>
        public void Tap(View view)
        {
            float x = view.Width / 2f, y = view.Height / 2f;
            for (var v = view; v != null; v = v.Parent)
            {
                x += v.Left;
                y += v.Top;
            }
            Screen.Tap(x, y);
        }
    }
}
