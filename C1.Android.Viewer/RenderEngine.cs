using System;
using System.Collections.Generic;
using Android.Graphics;
using C1.Android.Core;

namespace C1.Android.Viewer
{
    /// <summary>
    /// Draws on a canvas for one view draw; EndDraw closes that draw.
    /// </summary>
    internal abstract class RenderHelper : IDisposable
    {
        internal abstract void EndDraw();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Draws on an Android canvas with a fill colour and a stroke colour and thickness. SaveState
    /// and RestoreState push and pop them together with the canvas matrix and clip.
    /// </summary>
    internal class RenderEngine : RenderHelper
    {
        readonly Stack<(Paint Fill, Paint Stroke)> _states = new Stack<(Paint, Paint)>();
        Canvas _canvas;
        Matrix _baseMatrix;
        int _baseSaveCount;
        int _clipSaveCount = -1;
        Paint _fill = NewPaint(ColorEx.Transparent, Paint.Style.Fill);
        Paint _stroke = NewPaint(ColorEx.Black, Paint.Style.Stroke);

        public RenderEngine(Canvas canvas, bool antiAlias)
        {
            SetGraphicCanvas(canvas);
        }

        static Paint NewPaint(Color color, Paint.Style style, float strokeWidth = 0)
        {
            var paint = new Paint { Color = color, StrokeWidth = strokeWidth };
            paint.SetStyle(style);
            return paint;
        }

        /// <summary>
        /// Starts a draw on the canvas; matrices set later apply on top of the canvas matrix that
        /// the view's draw began with.
        /// </summary>
        internal void SetGraphicCanvas(Canvas canvas)
        {
            _canvas = canvas;
            _baseMatrix = canvas.Matrix;
            _baseSaveCount = canvas.Save();
            _clipSaveCount = -1;
        }

        internal void SaveState()
        {
            _states.Push((_fill, _stroke));
            _fill = NewPaint(_fill.Color, Paint.Style.Fill);
            _stroke = NewPaint(_stroke.Color, Paint.Style.Stroke, _stroke.StrokeWidth);
            _canvas.Save();
        }

        internal void RestoreState()
        {
            _fill.Dispose();
            _stroke.Dispose();
            (_fill, _stroke) = _states.Pop();
            _canvas.Restore();
        }

        internal void SetFill(int argb) => _fill.Color = new Color(argb);

        internal void SetStroke(int argb) => _stroke.Color = new Color(argb);

        internal void SetStrokeThickness(double thickness) => _stroke.StrokeWidth = (float)thickness;

        internal void SetMatrix(Matrix matrix)
        {
            var m = new Matrix();
            m.Set(_baseMatrix);
            m.PreConcat(matrix);
            _canvas.SetMatrix(m);
        }

        /// <summary>
        /// Clips to the rectangle, given in the coordinates that the draw began with; null
        /// removes the clip.
        /// </summary>
        internal void SetClipRect(C1Rect? rect)
        {
            ClearClipRect();
            if (rect == null)
                return;
            var r = rect.Value;
            _clipSaveCount = _canvas.Save();
            _canvas.ClipRect((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom);
        }

        internal void ClearClipRect()
        {
            if (_clipSaveCount < 0)
                return;
            _canvas.RestoreToCount(_clipSaveCount);
            _clipSaveCount = -1;
        }

        internal void DrawLine(float x1, float y1, float x2, float y2) => _canvas.DrawLine(x1, y1, x2, y2, _stroke);

        /// <summary>
        /// Fills with the fill colour and strokes with the stroke where its thickness is above 0.
        /// </summary>
        internal void DrawRect(float x, float y, float width, float height)
        {
            _canvas.DrawRect(x, y, x + width, y + height, _fill);
            if (_stroke.StrokeWidth > 0)
                _canvas.DrawRect(x, y, x + width, y + height, _stroke);
        }

        internal void DrawPath(Path path, Paint.Style style) => _canvas.DrawPath(path, style == Paint.Style.Stroke ? _stroke : _fill);

        internal void DrawBitmap(Bitmap bitmap, RectF destination) => _canvas.DrawBitmap(bitmap, null, destination, null);

        /// <summary>
        /// Undoes what the draw left saved or clipped.
        /// </summary>
        internal override void EndDraw()
        {
            while (_states.Count > 0)
                RestoreState();
            _canvas.RestoreToCount(_baseSaveCount);
            _clipSaveCount = -1;
        }

        public override void Dispose()
        {
            _fill.Dispose();
            _stroke.Dispose();
        }
    }
}
