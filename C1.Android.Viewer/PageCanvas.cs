/*
 * Draws a single document page onto an Android canvas. The page sits in a dependency property, and
 * changing it raises DocumentPageChanged; a non-null page also requests a redraw. Each OnDraw pass
 * reads the view's current size and hands it to Draw. On the first drawable pass Draw creates one
 * render engine and keeps it in both render fields, then points it at the current canvas on every
 * pass. It asks the owning viewer for a graphics object that maps the page area onto the view
 * area, draws the page, clears any leftover clipping and ends the pass. _flexViewer must be
 * assigned before the first pass that has a page.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Views;
using C1.Android.Core;
using GrapeCity.Documents.Pdf;
using Typeface = Android.Graphics.Typeface;

namespace C1.Android.Viewer
{
    class PageCanvas : View, IDependencyObject
    {
        internal FlexViewer _flexViewer;
        RenderHelper _renderHelper;
        RenderEngine _renderEngine;

        /// <summary>
        /// The property has no initial value, and every change is routed through the callback to
        /// OnDocumentPageChanged.
        /// </summary>
        public static readonly DependencyProperty DocumentPageProperty =
            DependencyPropertyEx.Register<PageCanvas, Page>(
                "DocumentPage", null,
                null,
                (d,o,n)=> d.OnDocumentPageChanged());

        public PageCanvas(Context context) : base(context)
        {
            // Without this, Android may skip OnDraw for the view, and the page would never be
            // painted.
            SetWillNotDraw(false);
            // Android P (API 28) and later draw through a hardware layer, while older versions
            // fall back to a software layer.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.P)
                SetLayerType(LayerType.Hardware, null);
            else
                SetLayerType(LayerType.Software, null);
        }

        internal Page DocumentPage
        {
            get => (Page) GetValue(DocumentPageProperty);
            set => SetValue(DocumentPageProperty, value);
        }

        internal event EventHandler DocumentPageChanged;

        void SetValue(DependencyProperty dp, object value)
        {
            dp.SetValue(this, value, true);
        }

        object GetValue(DependencyProperty dp)
        {
            return dp.GetValue(this);
        }

        void OnDocumentPageChanged()
        {
            // Subscribers are told about every change, including a change to null, but only a
            // non-null page triggers a redraw.
            DocumentPageChanged?.Invoke(this, new EventArgs());
            if (DocumentPage != null)
                this.InvalidateDrawing();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
        }

        protected override void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            var w = this.GetActualWidth();
            var h = this.GetActualHeight();
            var arrangedSize = new C1Size((int)w, (int)h);
            Draw(arrangedSize, canvas);
        }

        void Draw(C1.Android.Core.C1Size arrangedSize, global::Android.Graphics.Canvas canvas)
        {
            // A zero-sized view or a missing page returns before any engine exists, so nothing is
            // allocated until there is something to draw.
            if (arrangedSize.Height == 0 || arrangedSize.Width == 0 || DocumentPage == null)
                return;

            // One engine object serves as both the engine and the helper, and it is created only
            // once and then reused on later passes.
            if (_renderEngine == null || _renderHelper == null)
            {
                var engine = new RenderEngine(canvas, false);
                _renderEngine = engine;
                _renderHelper = engine;
            }

            ((RenderEngine)_renderHelper).SetGraphicCanvas(canvas);
            // arrangedRect is the view's pixel area, and pageSize is the page's own extent;
            // CreateGraphics gets both so it can map one onto the other.
            var arrangedRect = new RectangleF(0, 0, (float)arrangedSize.Width, (float)arrangedSize.Height);
            var pageSize = new RectangleF(0, 0, DocumentPage.Size.Width, DocumentPage.Size.Height);
            var g = _flexViewer.CreateGraphics(_renderEngine, arrangedRect, pageSize);
            DocumentPage.Draw(g,
                arrangedRect,
                true, true);
            // If the page left clips pushed, the engine's clip and the graphics state are reset so
            // the next pass starts unclipped.
            if (g.ClipStackCount > 0)
            {
                _renderEngine.ClearClipRect();
                g.Reset();
            }
            // EndDraw runs on the helper, which is the same engine object, and closes the pass
            // only after clipping has been cleared.
            _renderHelper.EndDraw();
        }

        protected override void Dispose(bool disposing)
        {
            _renderEngine?.Dispose();
            _renderHelper?.Dispose();
            base.Dispose(disposing);
        }
    }
}
