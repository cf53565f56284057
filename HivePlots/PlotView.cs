/*
 * Draws a line chart or a bar chart from a bound plot source onto a SkiaSharp canvas, with a
 * horizontal row of coloured series names above it. A horizontal scroll overlay sits on top of the
 * canvas and holds the visible x range. Its VisibleBoundsChanged event invalidates the canvas, and
 * the paint handler chooses linear or bar painting from the source's runtime type. Setting Source
 * moves the Changed subscription to the new source and calls UpdateSource, which sets the
 * overlay's virtual x range and labels for linear sources, or just repaints for bar sources. Each
 * paint maps data units to pixels with a matrix and draws grid lines first, then bars or series,
 * then every collected label last so text sits above lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SkiaSharp.Views.Forms;
using SkiaSharp;

using Xamarin.Forms;

namespace HivePlots
{
    /// <summary>
    /// Lays out a title row over a canvas and overlay, and paints whatever IPlotSource is bound to
    /// Source.
    /// </summary>
    public class PlotView : Layout<View>
    {
        /// <summary>
        /// Margin in pixels added to each side of a placed label before collision checks, so labels
        /// closer than this count as overlapping.
        /// </summary>
        private const float TextOverlayTolerance = 10f;
        private const float AxisFontSize = 10f;
        /// <summary>
        /// Pixels kept free at the canvas's left edge; the y-axis labels are drawn inside this
        /// strip at x = 5.
        /// </summary>
        private const float GraphPaddingLeft = 40f;
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(PlotView));
        public static readonly BindableProperty NoDataMessageProperty = BindableProperty.Create("NoDataMessage", typeof(string), typeof(PlotView));
        /// <summary>
        /// Changes are pushed straight to the overlay, which does the pinch scaling.
        /// </summary>
        public static readonly BindableProperty ScalingSensitivityProperty = BindableProperty.Create("ScalingSensitivity", typeof(float), typeof(PlotView), null, BindingMode.OneWay, null, propertyChanged: (bindable, oldvalue, newvalue) => ((PlotView)bindable)._overlayView.ScalingSensitivity = (float)newvalue);
        /// <summary>
        /// OnSourceChanged moves the Changed subscription and refreshes the view whenever a new
        /// source is bound.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(IPlotSource), typeof(PlotView), null, BindingMode.OneWay, null, OnSourceChanged);

        private readonly ScrollOverlayView _overlayView;
        private readonly SKCanvasView _graph;
        private readonly StackLayout _titleLayout;
        /// <summary>
        /// Mirrors the (name, colour) pairs behind the labels in _titleLayout, in the same order,
        /// so UpdateSource can tell when they must be rebuilt.
        /// </summary>
        private readonly List<(string, System.Drawing.Color)> _titles = new List<(string, System.Drawing.Color)>();

        [Xamarin.Forms.Internals.Preserve(Conditional = true)]
        public PlotView()
        {
            // Children are added in drawing order: title row, then canvas, then the overlay on top
            // of the canvas.
            Children.Add(_titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Start });

            Children.Add(_graph = new SKCanvasView());
            Children.Add(_overlayView = new ScrollOverlayView { Orientation = ScrollOrientation.Horizontal });
            _overlayView.AutoZoomOut = true;
            _overlayView.VisibleBoundsChanged += OverlayView_VisibleBoundsChanged;
            // The property-changed callback only fires on later changes, so the current value is
            // copied to the overlay here once.
            _overlayView.ScalingSensitivity = ScalingSensitivity;
            _graph.PaintSurface += _graph_PaintSurface;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public string NoDataMessage
        {
            get { return (string)GetValue(NoDataMessageProperty); }
            set { SetValue(NoDataMessageProperty, value); }
        }

        public float ScalingSensitivity
        {
            get { return (float)GetValue(ScalingSensitivityProperty); }
            set { SetValue(ScalingSensitivityProperty, value); }
        }

        public IPlotSource Source
        {
            get { return (IPlotSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PlotView)bindable).OnSourceChanged(oldValue as IPlotSource, newValue as IPlotSource);
        }

        /// <summary>
        /// The old source is unsubscribed so its later Changed events no longer refresh this view;
        /// both arguments may be null.
        /// </summary>
        private void OnSourceChanged(IPlotSource oldSource, IPlotSource newSource)
        {
            if (oldSource != null)
                oldSource.Changed -= Source_Changed;

            if (newSource != null)
                newSource.Changed += Source_Changed;

            UpdateSource();
        }

        private void Source_Changed(object sender, EventArgs e)
        {
            UpdateSource();
        }

        private void UpdateSource()
        {
            switch (Source)
            {
                case IPlotLinearSource linearSource:
                    // Only the horizontal extent is virtual; height is zero. For XMin 10 and XMax
                    // 50 this gives x 10 with width 40.
                    _overlayView.VirtualBounds = new Rectangle(linearSource.XMin, 0, linearSource.XMax - linearSource.XMin, 0);
                    // Labels are rebuilt only when the series' names or colours differ from the
                    // listed ones, so repeated Changed events with the same series keep the labels.
                    if (!linearSource.Series.Select(s => (s.Name, s.Color)).SequenceEqual(_titles))
                    {
                        _titles.Clear();
                        _titleLayout.Children.Clear();
                        foreach (var series in linearSource.Series)
                        {
                            _titles.Add((series.Name, series.Color));
                            _titleLayout.Children.Add(new Label
                            {
                                TextColor = series.Color,
                                Text = series.Name,
                                Padding = new Thickness(10, 0),
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                FontSize = 12
                            });
                        }
                    }
                    break;
                // Bar charts have no scrolling range, so only a repaint is requested; the virtual
                // bounds and title labels keep whatever values they had.
                case IPlotBarSource barSource:
                    _graph.InvalidateSurface();
                    break;
                default:
                    // Any other source, including null, clears the scrollable range.
                    _overlayView.VirtualBounds = Rectangle.Zero;
                    break;
            }
        }

        private void OverlayView_VisibleBoundsChanged(object sender, EventArgs e)
        {
            _graph.InvalidateSurface();
        }

        private class TextToDraw
        {
            public string Text { get; set; }
            public SKRect Rect { get; set; }
            public float Size { get; set; }

            /// <summary>
            /// Tests a copy of Rect grown by the tolerance, so a rect spanning x 0..20 is checked
            /// as -10..30.
            /// </summary>
            public bool IntersectsWith(SKRect otherRect)
            {
                var monitoredRect = new SKRect(Rect.Left, Rect.Top, Rect.Right, Rect.Bottom);
                monitoredRect.Inflate(TextOverlayTolerance, TextOverlayTolerance);
                return monitoredRect.IntersectsWith(otherRect);
            }
        }

        /// <summary>
        /// Same dispatch as the other handler, but takes the pixel size from the GL render target.
        /// </summary>
        private void _graph_PaintSurface(object sender, SKPaintGLSurfaceEventArgs e)
        {
            e.Surface.Canvas.Clear();
            switch (Source)
            {
                case IPlotLinearSource linearSource:
                    PaintLinear(linearSource, e.Surface, e.BackendRenderTarget.Rect);
                    break;
                case IPlotBarSource barSource:
                    PaintBarChart(barSource, e.Surface, e.BackendRenderTarget.Rect);
                    break;
            }
        }

        /// <summary>
        /// e.Info.Rect is the surface size in pixels, which the paint methods compare with Width
        /// and Height in layout units to get scale factors.
        /// </summary>
        private void _graph_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            e.Surface.Canvas.Clear();
            switch (Source)
            {
                case IPlotLinearSource linearSource:
                    PaintLinear(linearSource, e.Surface, e.Info.Rect);
                    break;
                case IPlotBarSource barSource:
                    PaintBarChart(barSource, e.Surface, e.Info.Rect);
                    break;
            }
        }

        /// <summary>
        /// Only widens the vertical range of data-space bounds, where Top holds the smallest y and
        /// Bottom the largest. Bounds 2..8 with a hint of 0..10 become 0..10; bounds 0..20 stay
        /// 0..20.
        /// </summary>
        private void ApplyLimitHint(IPlotLimitHint hint, ref SKRect bounds)
        {
            if (bounds.Top > hint.YMin)
                bounds.Top = hint.YMin;
            if (bounds.Bottom < hint.YMax)
                bounds.Bottom = hint.YMax;
        }

        /// <summary>
        /// Draws bars of equal width left to right in source order, each scaled so the tallest
        /// reaches topPadding below the top, with its floored height written above it.
        /// </summary>
        private void PaintBarChart(IPlotBarSource source, SKSurface surface, SKRectI paintRect)
        {
            // Can't paint when it's too small
            if (Width <= 0 || Height <= 0)
                return;

            var barSeries = source.Bars;
            if (!barSeries.Any())
                return;

            // Configure rect to have padding
            var topPadding = 15f;
            var barPadding = 5f;

            // Pixels per layout unit; a 900 pixel wide surface in a 300 unit wide view gives 3.
            var scaleX = paintRect.Width / (float)Width;
            var scaleY = paintRect.Height / (float)Height;

            barPadding *= scaleX;
            topPadding *= scaleY;

            var maxHeight = barSeries.Max(b => b.Height);
            // Pixels per data unit. With a 600 pixel surface, 45 pixels of padding and a tallest
            // bar of 111, each unit is 5 pixels.
            var heightFactor = (paintRect.Height - topPadding) / maxHeight;

            // Width left after the unscaled left padding is split evenly, then the gap is removed:
            // 940 pixels, 3 bars and a 15 pixel gap give 285.
            var barWidth = (paintRect.Width - GraphPaddingLeft) / barSeries.Count - barPadding;

            var textsToDraw = new List<TextToDraw>();
            var left = GraphPaddingLeft;
            foreach (var bar in barSeries)
            {
                using (var barPaint = new SKPaint { Color = bar.Color.ToSKColor(), IsAntialias = true })
                {
                    // Pixel y grows downward, so a bar's top is measured up from the surface's
                    // bottom edge.
                    var top = paintRect.Height - bar.Height * heightFactor;
                    var rect = new SKRect(left, top, left + barWidth, paintRect.Height);
                    surface.Canvas.DrawRect(rect, barPaint);

                    // PaintTexts draws at Rect.Bottom, so this label's baseline ends up 2 pixels
                    // above the bar's top.
                    textsToDraw.Add(new TextToDraw
                    {
                        Text = Math.Floor(bar.Height).ToString(CultureInfo.InvariantCulture),
                        Rect = new SKRect(left, 0, left + barWidth, top - 2),
                        Size = 8 * scaleX
                    });

                    left += barWidth + barPadding;
                }
            }

            // Maps data y to pixels as y' = -heightFactor * y + Bottom and leaves x alone: y 0
            // lands on the bottom edge and the tallest bar's height lands topPadding below the
            // top.
            var matrix = new SKMatrix(
                1, 0, 0,
                0, -heightFactor, paintRect.Bottom,
                0, 0, 1
                );

            // The grids get the bounds in data units the matrix maps onto paintRect: x stays in
            // pixels, y runs from 0 at the bottom to the height at the top edge. With no
            // timestamps, no x-axis labels can match.
            textsToDraw.AddRange(
                PaintGrids(
                    source.Grids, surface.Canvas, matrix,
                    new SKRect(paintRect.Left, 0, paintRect.Right, paintRect.Height / heightFactor), paintRect,
                    new Dictionary<float, long?>(), scaleX));

            // Bar values and grid labels are drawn after all bars and grid lines so nothing covers
            // them.
            PaintTexts(textsToDraw, surface.Canvas);
        }

        /// <summary>
        /// Builds a path per series from points in the visible x range, fits the vertical range to
        /// them and any limit hints, and strokes them over the grids.
        /// </summary>
        private void PaintLinear(IPlotLinearSource source, SKSurface surface, SKRectI paintRect)
        { 
            // Can't paint when it's too small
            if (Width <= 0 || Height <= 0)
                return;

            // The overlay's visible range is in the same x units as the series points.
            var bounds = _overlayView.VisibleBounds;
            float xMaxView = (float)bounds.Right;
            float xMinView = (float)bounds.Left;
            if (xMinView >= xMaxView)
                return;

            SKRect paintBounds = new SKRect(paintRect.Left + GraphPaddingLeft, paintRect.Top, paintRect.Right, paintRect.Bottom);
            // Pixels per layout unit across the padded width; it scales stroke widths and the axis
            // font size.
            var scaleY = paintBounds.Width / (float)Width;

            SKRect actualBounds = SKRect.Empty;

            var seriesPaths = new List<(IPlotLinearSeries, SKPath)>();
            var timestamps = new Dictionary<float, long?>();
            foreach (var series in source.Series)
            {
                // One extra unit on each side is requested so lines run on past both edges of the
                // view.
                var points = series.GetPoints(xMinView - 1, xMaxView + 1);

                int i = 0;
                int j = points.Count - 1;
                // Points are taken as sorted by X. The loops keep one point beyond each side: with
                // X = 0..10 and xMinView 5, i stops at 3 because points[4].X is not below 4.
                while (i < j && points[i + 1].X < xMinView - 1)
                    ++i;
                while (i < j && points[j - 1].X > xMaxView + 1)
                    --j;

                // A series with fewer than two points left is skipped entirely, so it adds no
                // path, bounds or timestamps.
                if (i >= j)
                    continue;

                var visiblePoints = new List<SKPoint>(j - i + 1);
                for (int k = i; k <= j; ++k)
                {
                    var point = points[k];
                    // Timestamps are recorded even for points without a Y, keyed by X; a later
                    // series with the same X overwrites the entry.
                    timestamps[point.X] = point.Timestamp;

                    // Ignore empty points
                    if (!point.Y.HasValue) 
                        continue;
                    
                    visiblePoints.Add(new SKPoint(point.X, point.Y.Value));
                }

                var path = new SKPath();
                // Points without a Y were dropped, so the open polyline joins their neighbours
                // with a straight segment.
                path.AddPoly(visiblePoints.ToArray(), false);
                path.GetBounds(out SKRect seriesActualBounds);

                // A series' own limit hint widens the running bounds before this series' bounds
                // are merged in.
                if (series is IPlotLimitHint hintSeries)
                {
                    ApplyLimitHint(hintSeries, ref actualBounds);
                }

                // The first non-empty bounds replace the empty start; later empty series bounds
                // are not merged.
                if (actualBounds.IsEmpty)
                {
                    actualBounds = seriesActualBounds;
                }
                else if (!seriesActualBounds.IsEmpty)
                {
                    actualBounds = SKRect.Union(actualBounds, seriesActualBounds);
                }
                seriesPaths.Add(ValueTuple.Create(series, path));
            }

            if (source is IPlotLimitHint hintSource)
            {
                ApplyLimitHint(hintSource, ref actualBounds);
            }

            // Adds 10% of the height above and below: y 0..100 becomes -10..110. A flat line has
            // height 0 and is widened to one unit each side, so the scale below is never divided
            // by zero.
            actualBounds.Inflate(0, actualBounds.Height * 0.1f);

            // Verify that we have something to draw;
            if (actualBounds.Height == 0)
                actualBounds.Inflate(0, 1);
            
            // Override horizontal bounds to not zoom out
            actualBounds.Left = xMinView;
            // The horizontal range always equals the visible range, whatever the data covers.
            actualBounds.Right = xMaxView;

            float scaleX = paintBounds.Width / actualBounds.Width;
            // Negative so larger data y values go up the screen.
            float scaleYPos = -paintBounds.Height / actualBounds.Height;

            // Create matrix to map from the A function points, to screen drawing points
            float matrixX = -actualBounds.Left * scaleX + paintBounds.Left;
            // Puts data Bottom (the largest y) at pixel 0. With y -10..110 on 600 pixels,
            // scaleYPos is -5 and matrixY 550, so 110 maps to 0 and -10 to 600.
            float matrixY = -actualBounds.Bottom * scaleYPos;


            // With x 5..15 on 900 pixels starting at 40, scaleX is 90 and matrixX -410, so x 5
            // lands on pixel 40.
            var matrix = new SKMatrix(
                scaleX, 0, matrixX,
                0, scaleYPos, matrixY,
                0, 0, 1
            );

            var canvas = surface.Canvas;

            // Grid lines are drawn before the series so the data lines sit over them.
            var textsToDraw =
                PaintGrids(source.Grids, canvas, matrix, actualBounds, paintBounds, timestamps, scaleY);

            foreach (var (series, path) in seriesPaths)
            {
                // The path is moved to pixel space before stroking, so the stroke width stays in
                // pixels and is not stretched by the unequal x and y scales.
                path.Transform(matrix);
                using (var seriesPaint = new SKPaint
                {
                    Color = series.Color.ToSKColor(),
                    StrokeWidth = series.Width * scaleY,
                    Style = SKPaintStyle.Stroke
                })
                {
                    canvas.DrawPath(path, seriesPaint);
                }

                path.Dispose();
            }

            PaintTexts(textsToDraw, canvas);
        }

        private void PaintTexts(IEnumerable<TextToDraw> texts, SKCanvas c)
        {
            using (var textPaint = new SKPaint
            {
                Color = TextColor.ToSKColor(),
                IsAntialias = true
            })
            {
                foreach (var textToDraw in texts)
                {
                    textPaint.TextSize = textToDraw.Size;
                    // The baseline is placed at Rect.Bottom; for rects from MeasureText that is
                    // the measured descent below the point the rect was offset to.
                    c.DrawText(textToDraw.Text, textToDraw.Rect.Left, textToDraw.Rect.Top + textToDraw.Rect.Height, textPaint);
                }
            }
        }

        /// <summary>
        /// For each grid, strokes vertical lines every XPeriod and horizontal lines every YPeriod
        /// in data units, and returns labels that don't overlap labels placed earlier in this call.
        /// </summary>
        private List<TextToDraw> PaintGrids(
            IList<IPlotGrid> grids, SKCanvas c, SKMatrix mtx, SKRect bounds, SKRect paintRect,
            IReadOnlyDictionary<float, long?> timestamps, float scale)
        {
            var texts = new List<TextToDraw>();
            var fontSize = AxisFontSize * scale;

            using (var textPaint = new SKPaint
            {
                Color = TextColor.ToSKColor(),
                TextSize = fontSize,
                IsAntialias = true
            })
            {
                foreach (var grid in grids)
                {
                    var xPer = grid.XPeriod;
                    var yPer = grid.YPeriod;
                    float yMult = 10;
                    // Timestamps are formatted as a time of day unless the span checked below is
                    // longer than two days.
                    Func<long, string> timeFunction = FormatTimeFunctions.GetTime;

                    // Pixel width of one x period; labels are shifted by it because each label is
                    // looked up for the line after the one just drawn.
                    var xNull = mtx.MapPoint(xPer, 0).X - mtx.MapPoint(0, 0).X;
                    if (grid is IPlotGridMultiplier multGrid)
                        yMult = multGrid.YMultiplier;

                    if (xPer > 0 || yPer > 0)
                    {
                        if (xPer > 0)
                        {
                            // Skip over grid when line distance is less than 20 pixels
                            if (Width / bounds.Width * xPer < 20)
                            {
                                // A zero period turns off the vertical lines for this grid.
                                xPer = 0;
                            }
                            else
                            {
                                // Max and Min over nullable values ignore nulls and give null when
                                // the dictionary is empty, as for bar charts. Timestamps are read
                                // as milliseconds: a 10 day span picks dates, one over 730 days
                                // picks years.
                                var maxYear = timestamps.Values.Max();
                                var minYear = timestamps.Values.Min();
                                if (maxYear.HasValue && minYear.HasValue)
                                {
                                    var timeSpan = TimeSpan.FromMilliseconds(maxYear.Value - minYear.Value);
                                    if (timeSpan.TotalDays > 365 * 2)
                                        timeFunction = FormatTimeFunctions.GetYear;
                                    else if (timeSpan.TotalDays > 2)
                                        timeFunction = FormatTimeFunctions.GetDate;
                                } 
                            }
                        }



                        if (yPer > 0)
                        {
                            // Data units per layout unit along y; the period is multiplied until
                            // lines are at least 20 units apart. Height 300 over a range of 120
                            // gives 2.5, so a period of 1 grows to 10 with yMult 10.
                            var yPeriodDistance = Height / bounds.Height;
                            while (yPeriodDistance * yPer < 20)
                                yPer *= yMult;
                        }


                        using (var pa = new SKPath())
                        {
                            if (xPer > 0)
                            {
                                // For a non-negative Left this is the nearest multiple of the
                                // period at or below it: Left 17 and period 5 give 15.
                                var yStart = bounds.Left - (bounds.Left % xPer);
                                // A do-while always draws at least one line, even for a range
                                // shorter than one period.
                                do
                                {
                                    var p = mtx.MapPoint(yStart, 0);

                                    pa.MoveTo(p.X, paintRect.Bottom);
                                    pa.LineTo(p.X, paintRect.Top);

                                    yStart += xPer;

                                    // Only x values that exactly equal a point's X get a label.
                                    if (timestamps.TryGetValue(yStart, out var timestamp) && 
                                        timestamp.HasValue)
                                    {
                                        var timeText = timeFunction(timestamp.Value);
                                        var textRect = new SKRect();
                                        textPaint.MeasureText(timeText, ref textRect);
                                        // Centres the text on the next line's position and moves
                                        // it so its measured bottom sits on the bottom edge of the
                                        // plot.
                                        textRect.Offset(p.X + xNull - textRect.Width / 2, paintRect.Bottom - textRect.Bottom);

                                        // The first label placed wins; any later one within the
                                        // tolerance of it is dropped.
                                        if (!texts.Any(t => t.IntersectsWith(textRect)))
                                        {
                                            texts.Add(new TextToDraw
                                            {
                                                Text = timeText,
                                                Rect = textRect,
                                                Size = fontSize
                                            });
                                        }
                                    }
                                } while (yStart < bounds.Right);


                            }

                            if (yPer > 0)
                            {
                                // Horizontal lines start at the period multiple at or below the
                                // smallest visible y value.
                                var xStart = bounds.Top - (bounds.Top % yPer);
                                do
                                {
                                    var p = mtx.MapPoint(0, xStart);

                                    pa.MoveTo(paintRect.Left, p.Y);
                                    pa.LineTo(paintRect.Right, p.Y);

                                    // Labels show the raw data value in invariant culture, so the
                                    // decimal separator never follows the device's locale.
                                    var text = xStart.ToString(CultureInfo.InvariantCulture);

                                    var textRect = new SKRect();
                                    textPaint.MeasureText(text, ref textRect);
                                    // Measured bounds are relative to the baseline, so after this
                                    // shift the text sits just above its grid line, 5 pixels from
                                    // the left.
                                    textRect.Offset(5, p.Y);

                                    if (!texts.Any(t => t.IntersectsWith(textRect)))
                                    {
                                        texts.Add(new TextToDraw
                                        {
                                            Text = text,
                                            Rect = textRect,
                                            Size = fontSize
                                        });
                                    }

                                    xStart += yPer;
                                } while (xStart < bounds.Bottom);
                            }

                            // All lines of one grid share one path and are stroked once in its
                            // colour, with the width scaled like the series strokes.
                            using (var linePaint = new SKPaint
                            {
                                Color = grid.Color.ToSKColor(),
                                StrokeWidth = grid.Width * scale,
                                Style = SKPaintStyle.Stroke
                            })
                            {
                                c.DrawPath(pa, linePaint);
                            }
                        }
                    }
                }
            }

            return texts;
        }

        /// <summary>
        /// The title row is laid out first so its new height is known; the canvas and overlay then
        /// share the remaining area below it, keeping the overlay's visible range aligned with the
        /// drawn graph.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var boundingRect = new Rectangle(x, y, width, height);
            LayoutChildIntoBoundingRegion(_titleLayout, boundingRect);
            boundingRect = new Rectangle(x, y + _titleLayout.Height, width, height - _titleLayout.Height);
            LayoutChildIntoBoundingRegion(_overlayView, boundingRect);
            LayoutChildIntoBoundingRegion(_graph, boundingRect);
        }
    }
}
