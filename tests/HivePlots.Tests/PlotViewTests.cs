using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HiveMonitoring.Models;
using HivePlots;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using DColor = System.Drawing.Color;

public class PlotViewTests
{
    // Test-only platform for the title labels' font size: every call answers its return type's default.
    public class NullPlatform : DispatchProxy
    {
        /// <summary>
        /// Value-type results, such as a font size, come back as zero from
        /// Activator.CreateInstance; void and reference-type results come back as null.
        /// </summary>
        protected override object Invoke(MethodInfo m, object[] args) =>
            m.ReturnType.IsValueType && m.ReturnType != typeof(void) ? Activator.CreateInstance(m.ReturnType) : null;
    }

    /// <summary>
    /// Without a platform, Xamarin.Forms has no services to answer views that ask for them. The
    /// static constructor sets the proxy once, before the first test runs.
    /// </summary>
    static PlotViewTests() => Device.PlatformServices = DispatchProxy.Create<IPlatformServices, NullPlatform>();

    // Paints the view at 200x100 and returns the y of every pixel of each colour.
    private static int[][] Paint(IPlotSource source, params DColor[] colors)
    {
        var view = new PlotView { Source = source };
        // The paint handler replaces this array; if no paint happens, every entry stays null.
        var result = new int[colors.Length][];
        ((SKCanvasView)view.Children[1]).PaintSurface += (s, e) =>
        {
            // Each pixel index i maps to x = i % width and y = i / width, so at width 200 index
            // 401 is (1, 2). A row is listed once for each matching pixel, so rows repeat.
            using (var bitmap = SKBitmap.FromImage(e.Surface.Snapshot()))
                result = colors.Select(c => Enumerable.Range(0, bitmap.Width * bitmap.Height)
                    .Where(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width) == c.ToSKColor())
                    .Select(i => i / bitmap.Width).ToArray()).ToArray();
        };
        // Off-device no renderer enables layout of the children, so the canvas is sized directly.
        view.Layout(new Rectangle(0, 0, 200, 100));
        view.Children[1].Layout(new Rectangle(0, 0, 200, 100));
        return result;
    }

    [Fact]
    public void LinearSourcePaintsEachSeriesAsLine()
    {
        var data = new PlotData<(long, float, float)>(10);
        // The high series plots Item2, which alternates between 20 and 21, and the low series
        // plots Item3, which cycles through 0, 1 and 2; both are plotted against the time in
        // Item1.
        var source = data.GetSource(data.GetSeries(s => (s.Item1, s.Item2), "high", DColor.Red),
            data.GetSeries(s => (s.Item1, s.Item3), "low", DColor.Blue));
        for (var i = 0; i < 10; i++)
            data.AddSample((i * 60000L, 20 + i % 2, i % 3));

        var ys = Paint(source, DColor.Red, DColor.Blue);

        Assert.NotEmpty(ys[0]);
        Assert.NotEmpty(ys[1]);
        // Canvas y grows downward, so the series with larger values must have the smaller average
        // row.
        Assert.True(ys[0].Average() < ys[1].Average());
    }

    // The app's bars under one opaque grid every 5 units, so its lines can be found by colour.
    class GridBarSource : IPlotBarSource
    {
        public GridBarSource(IList<IPlotBar> bars) => Bars = bars;
        public IList<IPlotGrid> Grids { get; } = new IPlotGrid[] { new PlotLinearGrid(0, 5, DColor.Lime, 1) };
        public IList<IPlotBar> Bars { get; }
        /// <summary>
        /// The empty accessors drop every handler, so this source never signals a change.
        /// </summary>
        public event EventHandler Changed { add { } remove { } }
    }

    [Fact]
    public void BarSourcePaintsBarsOfRelativeHeightsWithGridLinesAtTheirValues()
    {
        var data = new PlotData<int>(1);
        var source = data.GetBarSource(d => new IPlotBar[] { d.GetBar(10, DColor.Red), d.GetBar(5, DColor.Blue) });

        // Only the bars are reused from the app's source; the grid comes from GridBarSource.
        var ys = Paint(new GridBarSource(source.Bars), DColor.Red, DColor.Blue, DColor.Lime);

        // Grid lines cross the bars, so a bar's height is its span of rows.
        var red = ys[0].Max() - ys[0].Min() + 1;
        var blue = ys[1].Max() - ys[1].Min() + 1;
        // The bar of value 10 spans about 85 of the 100 rows, within one row.
        Assert.Equal(85, red, 1.0);
        // Half the value gives half the height, so bars rise from a zero base in proportion to
        // their values.
        Assert.Equal(red / 2.0, blue, 1.0);
        // A lime row within one pixel of each bar's top means grid lines fall at 10 and 5, on the
        // bar tops.
        Assert.Contains(ys[2], y => Math.Abs(y - ys[0].Min()) <= 1);
        Assert.Contains(ys[2], y => Math.Abs(y - ys[1].Min()) <= 1);
    }

    [Fact]
    public void PinchZoomsScrollPansAndNewBoundsZoomOut()
    {
        var overlay = new ScrollOverlayView { ScalingSensitivity = 1, AutoZoomOut = true, VirtualBounds = new Rectangle(0, 0, 100, 0) };
        overlay.Layout(new Rectangle(0, 0, 100, 50));
        var changes = 0;
        overlay.VisibleBoundsChanged += (s, e) => changes++;

        overlay.OnPinchStarted();
        overlay.OnPinchContinued(2);
        // With sensitivity 1, a pinch factor of 2 halves the visible width from 100 to 50 about
        // the centre, so x moves from 0 to 25.
        Assert.Equal(new Rectangle(25, 0, 50, 0), overlay.VisibleBounds);
        overlay.OnPinchContinued(2);
        overlay.OnPinchEnded(2);
        // The second factor-2 call halves the width again to 25 around the same centre of 50, so x
        // is 37.5. Ending the pinch leaves the bounds unchanged, and the three calls raise exactly
        // two change events.
        Assert.Equal(new Rectangle(37.5, 0, 25, 0), overlay.VisibleBounds);
        Assert.Equal(2, changes);

        ((IScrollViewController)overlay).SetScrolledPosition(300, 0);
        // With 25 of 100 units visible, the content is four times the width of the 100-pixel view.
        // A scroll of 300 pixels therefore maps to 300 × 25 / 100 = 75 units, which shows the
        // right end.
        Assert.Equal(new Rectangle(75, 0, 25, 0), overlay.VisibleBounds);

        overlay.VirtualBounds = new Rectangle(10, 0, 200, 0);
        // With AutoZoomOut set, assigning new virtual bounds makes all of them visible again.
        Assert.Equal(new Rectangle(10, 0, 200, 0), overlay.VisibleBounds);
    }
}
