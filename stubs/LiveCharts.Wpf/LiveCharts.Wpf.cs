// Stand-in for the LiveCharts chart library (not served by the NuGet registry here). It holds only
// the types and members that WindowWave uses: it keeps the series, axes and labels it is given and
// draws nothing, since a chart renderer is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
    public enum ZoomingOptions { None, X, Y, Xy }

    public enum AxisPosition { LeftBottom, RightTop }

    public class ChartValues<T> : ObservableCollection<T> { }

    public class SeriesCollection : ObservableCollection<Wpf.LineSeries> { }
}

namespace LiveCharts.Defaults
{
    // Holds no type WindowWave uses; it is here so that its using line resolves.
    internal static class Namespace { }
}

namespace LiveCharts.Configurations
{
    // Holds no type WindowWave uses; it is here so that its using line resolves.
    internal static class Namespace { }
}

namespace LiveCharts.Wpf
{
    public class LineSeries
    {
        public string Title { get; set; }
        public IList Values { get; set; }
        public Geometry PointGeometry { get; set; }
        public double LineSmoothness { get; set; }
        public int ScalesYAt { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    public class Separator
    {
        public double Step { get; set; }
    }

    public class Axis : DependencyObject
    {
        public static readonly DependencyProperty LabelFormatterProperty =
            DependencyProperty.Register("LabelFormatter", typeof(Func<double, string>), typeof(Axis));

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        public AxisPosition Position { get; set; }
        public IList<string> Labels { get; set; }
        public Separator Separator { get; } = new Separator();
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;
    }

    public class AxesCollection : ObservableCollection<Axis> { }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(CartesianChart));

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public ZoomingOptions Zoom { get; set; }
        public AxesCollection AxisX { get; } = new AxesCollection();
        public AxesCollection AxisY { get; } = new AxesCollection();

        // Nothing is drawn, so there is no view to restart: the data stays as it is.
        public void Update(bool restartView, bool force)
        {
        }
    }
}
