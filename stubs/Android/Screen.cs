// The host's part, in place of a device: the window that shows a view tree and the input that
// reaches it (taps, the soft keyboard). No Android class; it stands for what the device does.
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SkiaSharp;

namespace Android
{
    public class Screen
    {
        readonly SKBitmap _bitmap;

        public Screen(int width, int height)
        {
            Width = width;
            Height = height;
            _bitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>The window's root view.</summary>
        public View Root { get; private set; }

        /// <summary>Whether the soft keyboard shows.</summary>
        public bool SoftKeyboardShown => ((InputMethodManager)App.Application.Context.GetSystemService(Content.Context.InputMethodService)).SoftInputShown;

        /// <summary>Makes the view the window's root; the one shown before is taken off the screen.</summary>
        public void Show(View view)
        {
            Root?.DispatchDetachedFromWindow();
            Root = view;
            view?.DispatchAttachedToWindow();
        }

        /// <summary>Measures the root at exactly the screen's size and lays it out.</summary>
        public void Layout()
        {
            Root.Measure(MeasureSpec.MakeMeasureSpec(Width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(Height, MeasureSpecMode.Exactly));
            Root.Layout(0, 0, Width, Height);
        }

        /// <summary>Draws the root into the screen's bitmap.</summary>
        public void Draw()
        {
            using (var native = new SKCanvas(_bitmap))
            using (var canvas = new Canvas(native))
            {
                native.Clear(SKColors.Black);
                ViewGroup.DrawChild(canvas, Root, Root.Left, Root.Top);
            }
        }

        /// <summary>The colour of a pixel of what was drawn last.</summary>
        public Color GetPixel(int x, int y) => new Color((int)(uint)_bitmap.GetPixel(x, y));

        public void SaveAsPng(string path)
        {
            using (var image = SKImage.FromBitmap(_bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            using (var file = File.Create(path))
                data.SaveTo(file);
        }

        /// <summary>The deepest shown view under the point that is clickable is clicked; one that is focusable gets the focus.</summary>
        public void Tap(float x, float y)
        {
            var target = Root.HitTest(x - Root.Left, y - Root.Top).FirstOrDefault(v => v.Clickable || v.Focusable);
            if (target == null)
                return;
            if (target.Focusable)
                target.RequestFocus();
            if (target.Clickable)
                target.PerformClick();
        }

        /// <summary>Types into the focused text box.</summary>
        public void Type(string text)
        {
            (Root.FindFocus() as EditText)?.Type(text);
        }

        /// <summary>The keyboard's action key: the focused text view raises its editor action.</summary>
        public void PressImeAction()
        {
            (Root.FindFocus() as TextView)?.OnEditorAction();
        }
    }
}
