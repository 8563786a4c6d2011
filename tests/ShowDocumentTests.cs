/*
 * Checks rendering at two levels. The first test shows the sample document in a whole viewer. The
 * second uses FlexGraphics to draw onto a bare Android canvas inside a Probe view. It strokes an
 * open path made of a line figure and an arc figure, then fills a rectangle under a
 * rotate-then-translate matrix. Single pixels then show where ink landed and that no closing
 * segments were drawn. The test ends by converting an Android Matrix value array to Matrix3x2.
 */
using System;
using System.Drawing;
using System.Numerics;
using Android;
using Android.App;
using Android.Views;
using C1.Android.Core;
using C1.Android.Viewer;
using GrapeCity.Documents.Drawing;
using Xunit;
using Canvas = Android.Graphics.Canvas;
using Paint = Android.Graphics.Paint;

namespace Viewer.Tests
{
    public class ShowDocumentTests
    {
        [Fact]
        public void LoadedDocumentShowsItsPageCountAndFirstPage()
        {
            var s = new ViewerScreen().Load("sample.pdf");

            Assert.Equal("Page 1 of 3", s.PageLabel);
            // The first page's text is drawn dark on the white page below the toolbar.
            Assert.InRange(s.FirstPageTextPixels(), 500, 20000);
            Assert.Equal(211, s.Screen.GetPixel(10, 1000).R);
        }

        /// <summary>A view that draws what the test gives it.</summary>
        class Probe : View
        {
            readonly Action<Canvas> _draw;
            /// <summary>
            /// The white background gives every untouched pixel a red channel of 255, which the
            /// assertions rely on.
            /// </summary>
            public Probe(Action<Canvas> draw) : base(Application.Context) { _draw = draw; SetBackgroundColor(ColorEx.White); }
            /// <summary>
            /// Runs the given drawing with the real canvas each time the view draws.
            /// </summary>
            protected override void OnDraw(Canvas canvas) => _draw(canvas);
        }

        [Fact]
        public void PageGraphicsDrawsOpenPathsArcsAndTransformsAsGiven()
        {
            var screen = new Screen(300, 300);
            screen.Show(new Probe(canvas =>
            {
                var engine = new RenderEngine(canvas, false);
                var g = new FlexGraphics(engine, Application.Context, RectangleF.Empty, RectangleF.Empty);
                engine.SetStroke(ColorEx.Black.ToArgb());
                engine.SetStrokeThickness(4);
                var path = new FlexGraphics.PdfPath();
                path.BeginFigure(new PointF(20, 20)); // an open L
                path.AddLine(new PointF(120, 20));
                path.AddLine(new PointF(120, 120));
                path.EndFigure(FigureEnd.Open);
                path.BeginFigure(new PointF(250, 150)); // a quarter circle round (150, 150)
                path.AddArc(new ArcSegment { Point = new PointF(150, 250), Size = new SizeF(100, 100), SweepDirection = SweepDirection.Clockwise });
                path.EndFigure(FigureEnd.Open);
                path.Draw(g, Paint.Style.Stroke);

                // A quarter turn: the rectangle's width runs down from (280, 20).
                engine.SetFill(ColorEx.Black.ToArgb());
                // Rotation comes first, then translation, so (x, y) maps to (280 - y, 20 + x). The
                // 100 by 10 rect then covers x 270 to 280 and y 20 to 120, which contains (275,
                // 100).
                g.SetMatrix(Matrix3x2.CreateRotation(MathF.PI / 2) * Matrix3x2.CreateTranslation(280, 20));
                engine.DrawRect(0, 0, 100, 10);
                engine.EndDraw();
            }));
            // Layout and Draw must both run before pixels are read, since the drawing happens in
            // OnDraw.
            screen.Layout();
            screen.Draw();

            // (120, 70) lies on the L's vertical stroke; (70, 70) lies on the diagonal that a
            // closing segment would draw.
            Assert.Equal(0, screen.GetPixel(120, 70).R);
            Assert.Equal(255, screen.GetPixel(70, 70).R); // no line closes the L
            // The arc's midpoint is 150 + 100/√2 ≈ 220.7 on both axes, so (221, 221) is on the
            // stroke. (210, 210) lies between the arc and its chord, and (200, 200) lies on the
            // chord.
            Assert.Equal(0, screen.GetPixel(221, 221).R);
            Assert.Equal(255, screen.GetPixel(210, 210).R);
            Assert.Equal(255, screen.GetPixel(200, 200).R); // nor the arc's chord
            Assert.Equal(0, screen.GetPixel(275, 100).R);

            var native = new Android.Graphics.Matrix();
            native.SetValues(new float[] { 0, -1, 10, 1, 0, 20, 0, 0, 1 }); // x' = 10 - y, y' = 20 + x
            // (1, 0) maps to (10 - 0, 20 + 1) = (10, 21), so the array is read row by row, with
            // the third column as translation.
            Assert.Equal(new PointF(10, 21), native.ToMatrix3x2().Transform(1, 0));
        }
    }
}
