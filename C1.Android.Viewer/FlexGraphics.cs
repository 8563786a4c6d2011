/*
 * Renders GcGraphics drawing calls onto an Android canvas through a RenderEngine, for the viewer's
 * document pages. Paths are collected as PdfPath figures made of line, quadratic and cubic
 * segments, with arcs turned into cubic curves, and an Android Path is built from them only when
 * the path is first drawn. Line, rectangle and path calls save the engine state, load the current
 * Transform as the engine matrix, set color and width, draw, then restore the state. Clip regions
 * are kept on a stack; after each set or removal the engine clip becomes the transformed bounding
 * rectangle of the top region's path, or no clip when the stack is empty.
 */
using Android.Content;
using Android.Util;
using C1.Android.Core;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;

namespace C1.Android.Viewer
{
    internal class FlexGraphics : GcGraphics
    {
        /// <summary>
        /// Clip region held as a PdfPath; the only use of the path in this class is its bounding
        /// box, so the engine clips to that rectangle rather than to the exact shape.
        /// </summary>
        class ClipRegion : IClipRegion
        {
            public PdfPath Path;
            /// <summary>
            /// Builds one closed figure from the rectangle's corners in the order top-left,
            /// top-right, bottom-right, bottom-left.
            /// </summary>
            public ClipRegion(System.Drawing.RectangleF bounds)
            {
                this.Path = new PdfPath();
                this.Path.BeginFigure(new PointF(bounds.Left, bounds.Top));
                this.Path.AddLine(new PointF(bounds.Right, bounds.Top));
                this.Path.AddLine(new PointF(bounds.Right, bounds.Bottom));
                this.Path.AddLine(new PointF(bounds.Left, bounds.Bottom));
                this.Path.EndFigure(FigureEnd.Closed);
            }
            /// <summary>
            /// Keeps the caller's path object itself, so later changes to that path also change the
            /// bounds this region clips to.
            /// </summary>
            public ClipRegion(PdfPath path)
            {
                this.Path = path;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// A path is a list of figures, each a start point followed by segments that each begin
        /// where the previous one ended. The Android path built from the figures is cached in
        /// _path.
        /// </summary>
        internal class PdfPath : List<PdfPath.Figure>, IPath
        {
            internal class Figure : List<Segment>
            {
                public PointF Start;
                public FigureEnd FigureEnd;
                /// <summary>
                /// Makes a standalone Android path for this figure: MoveTo the start point, then
                /// each segment appends its own command in list order.
                /// </summary>
                public global::Android.Graphics.Path BuildAndroidPath()
                {
                    var path = new global::Android.Graphics.Path();
                    path.MoveTo(Start.X, Start.Y);
                    foreach (var segment in this)
                        segment.AddPaths(path);
                    // Only a closed figure gets a closing line.
                    if (FigureEnd == FigureEnd.Closed)
                        path.Close();
                    return path;
                }

                /// <summary>
                /// Seeds both corners with the transformed start point, then each segment widens
                /// them with its transformed points. Bézier control points are included, so the box
                /// can be larger than the curve that is drawn.
                /// </summary>
                public void GetBoundPoints(Matrix3x2 matrix, out PointF tl, out PointF br)
                {
                    tl = matrix.Transform(Start);
                    br = matrix.Transform(Start);
                    foreach (var seg in this)
                    {
                        seg.GetBoundPoints(matrix, ref tl, ref br);
                    }
                }
            }
            /// <summary>
            /// Only the end point is stored; a segment's start is the end of the segment before it,
            /// or the figure's Start for the first one.
            /// </summary>
            internal abstract class Segment
            {
                public PointF EndPoint;
                public abstract void AddPaths(global::Android.Graphics.Path path);
                public virtual void GetBoundPoints(Matrix3x2 matrix, ref PointF tl, ref PointF br)
                {
                    DrawingUtil.UpdateCornerCoords(matrix.Transform(EndPoint), ref tl, ref br);
                }
            }

            internal class LineSegment : Segment
            {
                public override void AddPaths(global::Android.Graphics.Path path)
                {
                    path.LineTo(EndPoint.X, EndPoint.Y);
                }
            }

            internal class QuadraticBezierSegment : Segment
            {
                public PointF P1;
                public override void GetBoundPoints(Matrix3x2 matrix, ref PointF tl, ref PointF br)
                {
                    base.GetBoundPoints(matrix, ref tl, ref br);

                    DrawingUtil.UpdateCornerCoords(matrix.Transform(P1), ref tl, ref br);
                }

                public override void AddPaths(global::Android.Graphics.Path path)
                {
                    path.QuadTo(P1.X, P1.Y, EndPoint.X, EndPoint.Y);
                }
            }

            internal class CubicBezierSegment : Segment
            {
                public PointF P1;
                public PointF P2;

                public override void GetBoundPoints(Matrix3x2 matrix, ref PointF tl, ref PointF br)
                {
                    base.GetBoundPoints(matrix, ref tl, ref br);

                    DrawingUtil.UpdateCornerCoords(matrix.Transform(P1), ref tl, ref br);
                    DrawingUtil.UpdateCornerCoords(matrix.Transform(P2), ref tl, ref br);
                }

                public override void AddPaths(global::Android.Graphics.Path path)
                {
                    path.CubicTo(P1.X, P1.Y, P2.X, P2.Y, EndPoint.X, EndPoint.Y);
                }
            }

            const double RadiansPerDegree = Math.PI / 180.0;
            const double DoublePI = Math.PI * 2;
            public FillMode FillMode;

            /// <summary>
            /// Returns the angle from vector u to vector v, taken in the direction of increasing
            /// Atan2, in the range [0, 2π). Example: u=(1,0), v=(0,1) gives π/2; swapping them
            /// gives 2π − π/2 = 3π/2.
            /// </summary>
            static double CalculateVectorAngle(double ux, double uy, double vx, double vy)
            {
                double ta = Math.Atan2(uy, ux);
                double tb = Math.Atan2(vy, vx);

                if (tb >= ta)
                    return tb - ta;

                return DoublePI - (ta - tb);
            }

            /// <summary>
            /// Combines the transformed box of every figure into one rectangle. An empty path
            /// yields RectangleF.Empty; otherwise the corners start at the float extremes so the
            /// first figure's box replaces them.
            /// </summary>
            public RectangleF GetBounds(Matrix3x2 matrix)
            {
                if (Count <= 0)
                {
                    return RectangleF.Empty;
                }

                var tl = new PointF(float.MaxValue, float.MaxValue);
                var br = new PointF(float.MinValue, float.MinValue);

                foreach (var f in this)
                {
                    PointF topLeft, bottomRight;
                    f.GetBoundPoints(matrix, out topLeft, out bottomRight);

                    tl.X = Math.Min(tl.X, topLeft.X);
                    tl.Y = Math.Min(tl.Y, topLeft.Y);

                    br.X = Math.Max(br.X, bottomRight.X);
                    br.Y = Math.Max(br.Y, bottomRight.Y);
                }

                return RectangleF.FromLTRB(tl.X, tl.Y, br.X, br.Y);
            }

            private bool _isClosed = false;
            private bool _started = false;

            private global::Android.Graphics.Path _path;

            /// <summary>
            /// A single figure uses its own path directly; several figures are appended into one
            /// new path, which is closed again if the last figure is closed. FillMode.Winding maps
            /// to the Android winding rule and every other mode to even-odd.
            /// </summary>
            private void BuildAndroidPath()
            {
                _path = null;

                if (Count == 1)
                {
                    _path = Last.BuildAndroidPath();
                }
                else if (Count > 1)
                {
                    _path = new global::Android.Graphics.Path();
                    for (int i = 0; i < this.Count; i++)
                    {
                        var figPath = this[i].BuildAndroidPath();
                        if (figPath != null)
                        {
                            _path.AddPath(figPath);
                        }
                    }
                    if (Last.FigureEnd == FigureEnd.Closed)
                        _path.Close();
                }

                if (_path != null)
                {
                    _path.SetFillType(FillMode == FillMode.Winding ? global::Android.Graphics.Path.FillType.Winding : global::Android.Graphics.Path.FillType.EvenOdd);
                }
            }

            /// <summary>
            /// A path with no figures draws nothing. The Android path is built on the first draw
            /// and reused afterwards, so figures added after that draw are not shown until Dispose
            /// clears the cache. Color, width and matrix must already be set on the engine by the
            /// caller.
            /// </summary>
            public void Draw(FlexGraphics graphics, global::Android.Graphics.Paint.Style paintStyle)
            {
                var renderEngine = graphics.renderEngine;

                if (Count == 0)
                    return;

                if (_path == null)
                {
                    BuildAndroidPath();
                }

                renderEngine.DrawPath(_path, paintStyle);
            }

            /// <summary>
            /// Releases only the cached Android path; the figures stay, and the next Draw builds a
            /// new one from them.
            /// </summary>
            public void  Dispose()
            {
                _path?.Dispose();
                _path = null;
            }

            /// <summary>
            /// Set only by Close, apart from the figures' FigureEnd values.
            /// </summary>
            public bool IsClosed
            {
                get { return _isClosed; }
            }


            public void SetFillMode(FillMode fillMode)
            {
                FillMode = fillMode;
            }

            /// <summary>
            /// All Add calls and EndFigure write into the last figure, so BeginFigure must come
            /// before them.
            /// </summary>
            public void BeginFigure(PointF point)
            {
                _started = true;
                Add(new Figure { Start = point });
            }

            public void EndFigure(FigureEnd figureEnd)
            {
                Last.FigureEnd = figureEnd;
            }

            public void Close()
            {
                _isClosed = true;
            }

            /// <summary>
            /// Converts an endpoint-form elliptical arc (end point, radii, rotation in degrees,
            /// large/small and sweep flags) into cubic Bézier segments added to the last figure.
            /// The arc starts at the end of the figure's last segment, or its Start when it has
            /// none; an arc ending where it starts adds nothing.
            /// </summary>
            public void AddArc(ArcSegment arcSegment)
            {
                var cs = Last;
                PointF sp = cs.Count <= 0 ? cs.Start : cs[cs.Count - 1].EndPoint;
                PointF ep = arcSegment.Point;

                if (sp == ep)
                {
                    return;
                }

                double rx = arcSegment.Size.Width;
                double ry = arcSegment.Size.Height;
                // When either radius is zero the arc becomes a straight line.
                if (rx <= 0 || ry <= 0)
                {
                    cs.Add(new LineSegment() { EndPoint = ep });
                    return;
                }

                double sinPhi = Math.Sin(arcSegment.RotationAngle * RadiansPerDegree);
                double cosPhi = Math.Cos(arcSegment.RotationAngle * RadiansPerDegree);

                // Half of the chord from end to start, rotated into the ellipse's unrotated frame.
                // Example: start (0,0), end (2,0), rotation 0 gives x1d2 = −1, y1d2 = 0.
                double x1d2 = cosPhi * (sp.X - ep.X) / 2.0 + sinPhi * (sp.Y - ep.Y) / 2.0;
                double y1d2 = -sinPhi * (sp.X - ep.X) / 2.0 + cosPhi * (sp.Y - ep.Y) / 2.0;

                double c;
                // Radicand of the center formula; a negative value means the radii are too small
                // to reach from start to end. Example: rx=ry=1 with (−1,0) gives 1 − 0 − 1 = 0, so
                // c is 0 and the center lies on the chord's midpoint.
                double rx2y1_2x2y1_ry2x1_2 = rx * rx * ry * ry - rx * rx * y1d2 * y1d2 - ry * ry * x1d2 * x1d2;
                if (rx2y1_2x2y1_ry2x1_2 < 0)
                {
                    // objectcenter is not in pi => stretch
                    // http://www.w3.org/TR/SVG/implnote.html#ArcCorrectionOutOfRangeRadii
                    // the fitted radii have the same ratio as the specified radii => so just scale it
                    double scale = Math.Sqrt(1.0 - rx2y1_2x2y1_ry2x1_2 / (rx * rx * ry * ry));
                    rx *= scale;
                    ry *= scale;
                    c = 0;
                }
                else
                {
                    // Of the two ellipses that pass through both points, the sign picks one: large
                    // with clockwise, or small with counterclockwise, takes the negative root.
                    int sign = (arcSegment.ArcSize == ArcSize.Large && arcSegment.SweepDirection == SweepDirection.Clockwise)
                               || (arcSegment.ArcSize == ArcSize.Small && arcSegment.SweepDirection == SweepDirection.CounterClockwise)
                                   ? -1
                                   : 1;
                    c = sign * (float)Math.Sqrt(rx2y1_2x2y1_ry2x1_2 / (rx * rx * y1d2 * y1d2 + ry * ry * x1d2 * x1d2));
                }

                // Center in the unrotated frame, then rotated back and moved to the chord's
                // midpoint. Continuing the example: cxd = cyd = 0, so the center is (1, 0).
                double cxd = c * rx * y1d2 / ry;
                double cyd = -c * ry * x1d2 / rx;

                double cx = cosPhi * cxd - sinPhi * cyd + (sp.X + ep.X) / 2.0f;
                double cy = sinPhi * cxd + cosPhi * cyd + (sp.Y + ep.Y) / 2.0f;

                double ut = 1.0;
                double vt = 0.0;

                // Start angle of the start point on the ellipse scaled to a unit circle. In the
                // example the vector is (−1, 0), so st = π.
                double vtn = (x1d2 - cxd) / rx;
                double vtd = (y1d2 - cyd) / ry;
                double st = CalculateVectorAngle(ut, vt, vtn, vtd);

                double ut1 = (x1d2 - cxd) / rx;
                double vt1 = (y1d2 - cyd) / ry;
                double vtn1 = (-x1d2 - cxd) / rx;
                double vtd1 = (-y1d2 - cyd) / ry;
                // Sweep from the start vector to the end vector; in the example from (−1,0) to
                // (1,0), dt = π.
                double dt = CalculateVectorAngle(ut1, vt1, vtn1, vtd1);

                // Sets the sign of the sweep to match the direction: negative for
                // counterclockwise, positive for clockwise, adding or removing a full turn.
                if (arcSegment.SweepDirection == SweepDirection.CounterClockwise && dt > 0)
                {
                    dt -= DoublePI;
                }
                if (arcSegment.SweepDirection == SweepDirection.Clockwise && dt < 0)
                {
                    dt += DoublePI;
                }

                // Splits the sweep into equal pieces of at most 90°; a sweep of π gives 2 pieces
                // of π/2 each.
                int divs = (int)Math.Ceiling(Math.Abs(dt / (Math.PI / 2)));
                double incr = dt / divs;

                // Control-point distance for one piece as a fraction of the radius; it equals
                // 4/3·tan(incr/4), about 0.5523 for a 90° piece.
                double a = ((8d / 3d) * Math.Sin(incr / 4) * Math.Sin(incr / 4)) / Math.Sin(incr / 2);

                double x0 = sp.X;
                double y0 = sp.Y;
                for (int j = 0; j < divs; j++)
                {
                    double cost1 = Math.Cos(st);
                    double sint1 = Math.Sin(st);
                    double t1 = st + incr;
                    double cost = Math.Cos(t1);
                    double sint = Math.Sin(t1);

                    // End of this piece on the ellipse; dx1/dy1 and dx2/dy2 are the tangents at
                    // the piece's start and end scaled by a, which give the two control points.
                    double x3 = cosPhi * rx * cost - sinPhi * ry * sint + cx;
                    double y3 = sinPhi * rx * cost + cosPhi * ry * sint + cy;

                    double dx1 = a * (-cosPhi * rx * sint1 - sinPhi * ry * cost1);
                    double dy1 = a * (-sinPhi * rx * sint1 + cosPhi * ry * cost1);

                    double dx2 = a * (cosPhi * rx * sint + sinPhi * ry * cost);
                    double dy2 = a * (sinPhi * rx * sint - cosPhi * ry * cost);
                    var pt = new PointF((float)x0, (float)y0);
                    if (sp != pt)
                    {
                        cs.Add(new LineSegment() { EndPoint = pt });
                    }
                    cs.Add(new CubicBezierSegment() { P1 = new PointF((float)(x0 + dx1), (float)(y0 + dy1)), P2 = new PointF((float)(x3 + dx2), (float)(y3 + dy2)), EndPoint = new PointF((float)x3, (float)y3) });
                    // The next piece starts at the angle and point where this one ended.
                    st = t1;
                    x0 = x3;
                    y0 = y3;
                }
            }

            public void AddBezier(PointF p1, PointF p2, PointF endPoint)
            {
                Last.Add(new CubicBezierSegment() {P1 = p1, P2 = p2, EndPoint = endPoint});
            }

            public void AddQuadraticBezier(PointF p1, PointF endPoint)
            {
                var cs = Last;
                cs.Add(new QuadraticBezierSegment() { P1 = p1, EndPoint = endPoint });
            }

            public void AddLine(PointF pointTo)
            {
                Last.Add(new LineSegment() { EndPoint = pointTo });
            }

            /// <summary>
            /// Removes every figure, not just the last one, and resets both flags.
            /// </summary>
            public void CancelFigure()
            {
                _started = false;
                _isClosed = false;
                Clear();
            }

            /// <summary>
            /// Reads the last figure; on a path with no figures the list indexer throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public Figure Last
            {
                get { return this[Count - 1]; }
            }

            public bool FigureStarted
            {
                get { return _started; }
            }

            /// <summary>
            /// True only when a figure has been begun and the last figure already has at least one
            /// segment.
            /// </summary>
            public bool FigureHasSegments
            {
                get { return _started && Last.Count > 0; }
            }

        }

        /// <summary>
        /// Points-per-inch base that ratioX and ratioY multiply the canvas size by.
        /// </summary>
        const float dpiGC = 72f;
        /// <summary>
        /// Regions from InternalSetClip; the last element is the active clip.
        /// </summary>
        private List<ClipRegion> _clipStack = new List<ClipRegion>();

        internal int ClipStackCount
        {
            get { return this._clipStack.Count; }
        }

        /// <summary>
        /// Target of every drawing call; SetRenderEngine can replace it between pages.
        /// </summary>
        internal RenderEngine renderEngine;

        /// <summary>
        /// Transform starts as identity, and the resolution is read once from the context here.
        /// </summary>
        public FlexGraphics(RenderEngine renderEngine, Context context, RectangleF canvasSize, RectangleF pageSize)
        {
            this.renderEngine = renderEngine;
            this._pageCanvasSize = canvasSize; // pdf render has this
            this._documentPageSize = pageSize; // pdf page has this

            this._resolution = Util.GetResolution(context);
            _transform = Matrix3x2.Identity;
        }

        public void SetRenderEngine(RenderEngine renderEngine)
        {
            this.renderEngine = renderEngine;
        }

        public void SetDocumentPageSize(RectangleF size)
        {
            this._documentPageSize = size;
        }

        public void SetPageCanvasSize(RectangleF size)
        {
            this._pageCanvasSize = size;
        }

        public RectangleF GetPageCanvasSize()
        {
            return this._pageCanvasSize;
        }

        private float _resolution;

        /// <summary>
        /// Fixed from the context at construction; assigned values are discarded.
        /// </summary>
        public override float Resolution
        {
            get { return _resolution; }
            set { }
        }


        private Matrix3x2 _transform;
        private EventHandler _disposed;
        private RectangleF _pageCanvasSize;
        private RectangleF _documentPageSize;

        /// <summary>
        /// Loaded into the engine by the line, rectangle and path calls, read for image placement,
        /// and used for clip bounds at the moment a clip is set or removed.
        /// </summary>
        public override Matrix3x2 Transform
        {
            get { return _transform; }
            set
            {
                if (_transform == value)
                    return;
                _transform = value;
            }
        }

        /// <summary>
        /// Expects a PdfPath such as InternalCreatePath returns; any other IPath makes the cast
        /// throw InvalidCastException.
        /// </summary>
        protected override IClipRegion InternalCreateClipRegion(IPath graphicsPath)
        {
            return new ClipRegion((PdfPath)graphicsPath);
        }

        protected override IClipRegion InternalCreateClipRegion(RectangleF bounds)
        {
            return new ClipRegion(bounds);
        }

        protected override IPath InternalCreatePath()
        {
            return new PdfPath();
        }

        protected override void InternalDrawEllipse(RectangleF bounds, Pen pen)
        {
        }

        /// <summary>
        /// Canvas width per page width, with the device resolution scaled against the 72 base.
        /// Example: canvas 1080, page 612, resolution 144 gives 1080·72 / (612·144) ≈ 0.882.
        /// </summary>
        internal double ratioX
        {
            get
            {
                var pdfWidth = _documentPageSize.Width;
                var pageCanvasWidth = _pageCanvasSize.Width;
                return pageCanvasWidth * dpiGC / (pdfWidth * _resolution);
            }
        }

        internal double ratioY
        {
            get
            {
                var pdfHeight = _documentPageSize.Height;
                var pageCanvasHeight = _pageCanvasSize.Height;
                return pageCanvasHeight * dpiGC / (pdfHeight * _resolution);
            }
        }

        /// <summary>
        /// The image is converted to a GcBitmap when it is not one already; a bitmap made that way
        /// is disposed at the end.
        /// </summary>
        protected override void InternalDrawImage(RectangleF dstRect, IImage image, float opacity)
        {
            renderEngine.SaveState();
            var bmp = image as GcBitmap;
            var isTemporaryImage = false;

            if (bmp == null)
                bmp = image.ToGcBitmap(out isTemporaryImage);

            if (bmp != null)
            {
                // Copies width × height 32-bit pixels from RawData into a managed array, which
                // becomes an Argb8888 Android bitmap.
                int len = bmp.PixelWidth * bmp.PixelHeight;
                int[] argb = new int[len];

                Marshal.Copy(bmp.RawData, argb, 0, len);

                using (var javaBitmap = global::Android.Graphics.Bitmap.CreateBitmap(argb, bmp.PixelWidth, bmp.PixelHeight, global::Android.Graphics.Bitmap.Config.Argb8888))
                {
                    // The target rectangle comes from the transform alone: M31/M32 give the corner
                    // and M11/M22 the width and height, so the transform is expected to map the
                    // unit square onto the image area.
                    var m = this._transform;
                    var x = m.M31;
                    var y = m.M32;
                    var w = m.M11;
                    var h = m.M22;
                    // A negative scale means a mirrored image: the size is made positive, the
                    // corner moved back by it, and the bitmap flipped. Example: M11 = −100, M31 =
                    // 300 gives the range 200..300 with the image mirrored horizontally.
                    if ((w < 0) || (h < 0))
                    {
                        Matrix3x2 m_flip = Matrix3x2.Identity;
                        if (w < 0)
                        {
                            w = -w;
                            x = x - w;
                            m_flip.M11 = -1;
                        }

                        if (h < 0)
                        {
                            h = -h;
                            y = y - h;
                            m_flip.M22 = -1;
                        }

                        using (var flip = global::Android.Graphics.Bitmap.CreateBitmap(javaBitmap, 0, 0, javaBitmap.Width, javaBitmap.Height, m_flip.ToNativeMatrix(), true))
                        {
                            renderEngine.DrawBitmap(flip, new global::Android.Graphics.RectF(x, y, x + w, y + h));
                            flip.Recycle();
                        }
                    }
                    else
                    {
                        renderEngine.DrawBitmap(javaBitmap, new global::Android.Graphics.RectF(x, y, x + w, y + h));
                    }
                    javaBitmap.Recycle();
                }

                if (isTemporaryImage)
                    bmp.Dispose();
            }

            renderEngine.RestoreState();
        }

        /// <summary>
        /// A pen width of 0 is drawn as 1; the state restore undoes the matrix and stroke settings.
        /// </summary>
        protected override void InternalDrawLine(PointF p1, PointF p2, Pen pen)
        {
            renderEngine.SaveState();
            this.SetMatrix(this._transform);
            renderEngine.SetStroke(pen.Color.ToArgb());
            renderEngine.SetStrokeThickness(pen.Width == 0 ? 1 : pen.Width);
            renderEngine.DrawLine(p1.X, p1.Y, p2.X, p2.Y);
            renderEngine.RestoreState();
        }

        protected override void InternalDrawLines(PointF[] points, Pen pen)
        {
        }

        protected override void InternalDrawPath(IPath path, Pen pen)
        {
            PdfPath raw = (PdfPath)path;
            renderEngine.SaveState();
            this.SetMatrix(this._transform);
            renderEngine.SetStroke(pen.Color.ToArgb());
            renderEngine.SetStrokeThickness(pen.Width == 0 ? 1 : pen.Width);
            raw.Draw(this, global::Android.Graphics.Paint.Style.Stroke);
            renderEngine.RestoreState();
        }

        protected override void InternalDrawPolygon(PointF[] points, Pen pen)
        {
        }

        protected override void InternalDrawRectangle(RectangleF bounds, Pen pen)
        {
            renderEngine.SaveState();
            this.SetMatrix(this._transform);
            renderEngine.SetStroke(pen.Color.ToArgb());
            renderEngine.SetStrokeThickness(pen.Width == 0 ? 1 : pen.Width);
            renderEngine.DrawRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            renderEngine.RestoreState();
        }

        protected override void InternalDrawRoundRect(RectangleF bounds, float radiusX, float radiusY, Pen pen)
        {
        }

        protected override void InternalDrawTextLayout(TextLayout layout, PointF location)
        {
        }

        protected override void InternalFillEllipse(RectangleF bounds, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform)
        {
        }

        protected override void InternalFillEllipse(RectangleF bounds, Color color)
        {
        }

        protected override void InternalFillPath(IPath path, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform)
        {
        }

        /// <summary>
        /// Paint style Fill makes the engine fill the path with the color rather than stroke it.
        /// </summary>
        protected override void InternalFillPath(IPath path, Color color)
        {
            PdfPath raw = (PdfPath)path;
            renderEngine.SaveState();
            renderEngine.SetFill(color.ToArgb());
            this.SetMatrix(this._transform);
            raw.Draw(this, global::Android.Graphics.Paint.Style.Fill);
            renderEngine.RestoreState();
        }

        protected override void InternalFillPolygon(PointF[] points, Brush brush, FillMode fillMode, RectangleF? brushBounds, Matrix3x2? brushTransform)
        {
        }

        protected override void InternalFillPolygon(PointF[] points, Color color, FillMode fillMode)
        {
        }

        protected override void InternalFillRectangle(RectangleF bounds, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform)
        {
        }

        protected override void InternalFillRectangle(RectangleF bounds, Color color)
        {
            renderEngine.SaveState();
            renderEngine.SetFill(color.ToArgb());
            this.SetMatrix(this._transform);
            renderEngine.DrawRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            renderEngine.RestoreState();
        }

        protected override void InternalFillRoundRect(RectangleF bounds, float radiusX, float radiusY, Brush brush, RectangleF? brushBounds, Matrix3x2? brushTransform)
        {
        }

        protected override void InternalFillRoundRect(RectangleF bounds, float radiusX, float radiusY, Color color)
        {
        }

        /// <summary>
        /// Searches from the top and removes the most recent entry that is the same instance; if
        /// none matches nothing is removed, but the clip is still reapplied from the top.
        /// </summary>
        protected override void InternalRemoveClip(IClipRegion clipRegion)
        {
            for (int i = this._clipStack.Count - 1; i >= 0; i--)
            {
                if (this._clipStack[i] == clipRegion)
                {
                    this._clipStack.RemoveAt(i);
                    break;
                }
            }

            // Goes back to the region below, or to no clip when none is left.
            if (this._clipStack.Count > 0)
            {
                var rect = this._clipStack[this._clipStack.Count - 1].Path.GetBounds(_transform);
                renderEngine.SetClipRect(new C1.Android.Core.C1Rect(rect.X, rect.Y, rect.Width, rect.Height));
            }
            else
                renderEngine.SetClipRect(null);
        }

        /// <summary>
        /// Pushes the region and clips to its path's bounds under the current transform. Example: a
        /// rectangle region (10,10,50,20) under a scale of 2 gives the clip (20,20,100,40).
        /// </summary>
        protected override void InternalSetClip(IClipRegion clipRegion)
        {
            var region = (ClipRegion)clipRegion;
            _clipStack.Add(region);

            var rect = region.Path.GetBounds(_transform);
            renderEngine.SetClipRect(new C1.Android.Core.C1Rect(rect.X, rect.Y, rect.Width, rect.Height));
        }

        /// <summary>
        /// Converts the matrix with ToNativeMatrix and loads it into the engine.
        /// </summary>
        internal void SetMatrix(Matrix3x2 m)
        {
            renderEngine.SetMatrix(m.ToNativeMatrix());
        }

        /// <summary>
        /// Runs the base disposal first, then raises the _disposed handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this._disposed?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// Fills each block's rectangle with no outline, in whatever matrix the engine currently
        /// holds. The fill is set again only when the color changes: red, red, blue sets it twice.
        /// </summary>
        internal void DrawHighlightBlocks(List<HighlightBlock> blocks)
        {
            renderEngine.SaveState();
            renderEngine.SetStrokeThickness(0);

            // Starts with no color, so the first block always sets the fill.
            Color? prevColor = null;
            for (int i = 0; i < blocks.Count; i++)
            {
                var block = blocks[i];
                if (!prevColor.Equals(block.HighlightAttrs.BackColor))
                {
                    renderEngine.SetFill((GetHighlightColor(block.HighlightAttrs.BackColor).ToArgb()));
                }

                renderEngine.DrawRect(block.Position.X, block.Position.Y, block.BlockSize.Width, block.BlockSize.Height);
                prevColor = block.HighlightAttrs.BackColor;
            }
            renderEngine.RestoreState();
        }

        /// <summary>
        /// Colors that IsOpaque reports as opaque get alpha 128 so text under the highlight stays
        /// visible; other colors keep their own alpha.
        /// </summary>
        private System.Drawing.Color GetHighlightColor(System.Drawing.Color c)
        {
            if (c.IsOpaque())
            {
                return System.Drawing.Color.FromArgb(128, c.R, c.G, c.B);
            }
            return c;
        }

        /// <summary>
        /// Empties the clip stack without changing the clip rectangle already set on the engine.
        /// </summary>
        internal void Reset()
        {
            this._clipStack = new List<ClipRegion>();
        }

    }
}
