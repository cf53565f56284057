/*
 * Contracts the plots draw from. A source raises Changed and offers grids, plus either line series
 * over an X range or bars. A series returns its points for a requested X window, and a grid gives
 * line spacing, colour and width. Optional interfaces add a Y multiplier and hints for Y limits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace HivePlots
{
    public interface IPlotSource
    {
        event EventHandler Changed;
    }

    public interface IPlotLinearSource : IPlotSource
    {
        float XMin { get; }
        float XMax { get; }
        IList<IPlotGrid> Grids { get; }
        IList<IPlotLinearSeries> Series { get; }
    }

    public interface IPlotBarSource : IPlotSource
    {
        IList<IPlotGrid> Grids { get; }
        IList<IPlotBar> Bars { get; }
    }

    public interface IPlotLinearSeries
    {
        Color Color { get; }
        float Width { get; }
        string Name { get; }
        /// <summary>
        /// Points may carry a null Y, since PlotPoint.Y is nullable.
        /// </summary>
        IList<PlotPoint> GetPoints(float xMin, float xMax);
    }

    public interface IPlotBar
    {
        float Height { get; }
        Color Color { get; }
    }

    public interface IPlotGrid
    {
        float XPeriod { get; }
        float YPeriod { get; }
        Color Color { get; }
        float Width { get; }
    }

    public interface IPlotGridMultiplier
    {
        float YMultiplier { get; }
    }

    public interface IPlotLimitHint
    {
        float YMin { get; }
        float YMax { get; }
    }
}
