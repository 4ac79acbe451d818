// Stand-in for the LiveCharts v0 packages (LiveCharts + LiveCharts.Wpf), which are not served here.
// It keeps only the members the program calls (PieChart, PieSeries, ChartValues<T>,
// ObservableValue, LegendLocation, SeriesCollection) and draws the pie or ring slices and a legend
// in a plain WPF element, without animation.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Defaults;
using LiveCharts.Wpf;

namespace LiveCharts
{
    /// <summary>
    /// 图例位置
    /// </summary>
    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// 序列的数值集合
    /// </summary>
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    /// <summary>
    /// 数值集合（可观察）
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    /// <summary>
    /// 图表的序列集合
    /// </summary>
    public class SeriesCollection : ObservableCollection<PieSeries>
    {
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>
    /// 可观察的数值，改变时通知图表重绘
    /// </summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private double mValue;

        public ObservableValue(double value)
        {
            mValue = value;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public double Value
        {
            get => mValue;
            set
            {
                mValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// 饼图的一个序列（一块扇区）
    /// </summary>
    public class PieSeries
    {
        private string mTitle = "";
        private IChartValues? mValues;

        /// <summary>
        /// 标题、数值或数值内容改变时触发
        /// </summary>
        internal event Action? Changed;

        public string Title
        {
            get => mTitle;
            set { mTitle = value; Changed?.Invoke(); }
        }

        public IChartValues Values
        {
            get => mValues ??= new ChartValues<ObservableValue>();
            set
            {
                if (mValues != null) mValues.CollectionChanged -= OnValuesChanged;
                mValues = value;
                mValues.CollectionChanged += OnValuesChanged;
                foreach (var item in mValues) Watch(item, true);
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Stored but never read: this stub draws no data labels, unlike LiveCharts, which labels
        /// each slice when this is true.
        /// </summary>
        public bool DataLabels { get; set; }

        /// <summary>
        /// Every series without a Fill stays gray in this stub, whereas LiveCharts gives each
        /// series a default colour from its palette.
        /// </summary>
        public Brush Fill { get; set; } = Brushes.Gray;

        /// <summary>
        /// 数值之和（ObservableValue 或数字）
        /// </summary>
        internal double Sum()
        {
            double sum = 0;
            foreach (var item in Values)
            {
                sum += item is ObservableValue ov ? ov.Value : Convert.ToDouble(item, CultureInfo.InvariantCulture);
            }
            return sum;
        }

        private void OnValuesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (var item in e.OldItems) Watch(item, false);
            if (e.NewItems != null) foreach (var item in e.NewItems) Watch(item, true);
            Changed?.Invoke();
        }

        private void Watch(object? item, bool add)
        {
            if (item is INotifyPropertyChanged npc)
            {
                npc.PropertyChanged -= OnItemChanged;
                if (add) npc.PropertyChanged += OnItemChanged;
            }
        }

        private void OnItemChanged(object? sender, PropertyChangedEventArgs e)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// 饼图（InnerRadius 大于 0 时为环形图）
    /// </summary>
    public class PieChart : FrameworkElement
    {
        private const double LegendHeight = 24;

        public PieChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (PieSeries item in e.NewItems) item.Changed += Redraw;
                if (e.OldItems != null) foreach (PieSeries item in e.OldItems) item.Changed -= Redraw;
                Redraw();
            };
        }

        public SeriesCollection Series { get; } = new SeriesCollection();

        public LegendLocation LegendLocation { get; set; } = LegendLocation.None;

        public double InnerRadius { get; set; }

        /// <summary>
        /// 替身不做动画，此项只被保存
        /// </summary>
        public bool DisableAnimations { get; set; }

        private void Redraw()
        {
            if (Dispatcher.CheckAccess()) InvalidateVisual();
            else Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double legend = LegendLocation == LegendLocation.None ? 0 : LegendHeight;
            double radius = Math.Min(ActualWidth, ActualHeight - legend) / 2 - 2;
            if (radius <= 0) return;
            // Left and Right are treated like Bottom here, with the legend drawn in a strip under
            // the chart, whereas LiveCharts places it beside the chart.
            double top = LegendLocation == LegendLocation.Top ? legend : 0;
            var center = new Point(ActualWidth / 2, top + (ActualHeight - legend) / 2);
            double inner = Math.Min(Math.Max(InnerRadius, 0), radius * 0.9);

            double total = 0;
            foreach (var s in Series) total += Math.Max(s.Sum(), 0);

            if (total <= 0)
            {
                dc.DrawGeometry(null, new Pen(Brushes.LightGray, 1), Slice(center, radius, inner, 0, 359.99));
            }
            else
            {
                double start = -90;
                foreach (var s in Series)
                {
                    double sweep = Math.Max(s.Sum(), 0) / total * 360;
                    if (sweep > 0) dc.DrawGeometry(s.Fill, null, Slice(center, radius, inner, start, Math.Min(sweep, 359.99)));
                    start += sweep;
                }
            }

            if (legend > 0) DrawLegend(dc, LegendLocation == LegendLocation.Top ? 0 : ActualHeight - legend);
        }

        /// <summary>
        /// 一块扇区（或环形扇区）的几何图形，角度以度为单位，0 度指向右方
        /// </summary>
        private static Geometry Slice(Point c, double r, double inner, double startDeg, double sweepDeg)
        {
            Point At(double radius, double deg)
            {
                double rad = deg * Math.PI / 180;
                return new Point(c.X + radius * Math.Cos(rad), c.Y + radius * Math.Sin(rad));
            }
            bool large = sweepDeg > 180;
            double end = startDeg + sweepDeg;
            var figure = new PathFigure { StartPoint = At(r, startDeg), IsClosed = true, IsFilled = true };
            figure.Segments.Add(new ArcSegment(At(r, end), new Size(r, r), 0, large, SweepDirection.Clockwise, true));
            if (inner > 0)
            {
                figure.Segments.Add(new LineSegment(At(inner, end), true));
                figure.Segments.Add(new ArcSegment(At(inner, startDeg), new Size(inner, inner), 0, large, SweepDirection.Counterclockwise, true));
            }
            else
            {
                figure.Segments.Add(new LineSegment(c, true));
            }
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// 图例：色块 + 标题，水平居中
        /// </summary>
        private void DrawLegend(DrawingContext dc, double y)
        {
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var texts = new FormattedText[Series.Count];
            double width = 0;
            for (int i = 0; i < Series.Count; i++)
            {
                texts[i] = new FormattedText(Series[i].Title ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 12, Brushes.Black, pixelsPerDip);
                width += 14 + texts[i].Width + 12;
            }
            double x = Math.Max((ActualWidth - width) / 2, 0);
            for (int i = 0; i < Series.Count; i++)
            {
                dc.DrawRectangle(Series[i].Fill, null, new Rect(x, y + (LegendHeight - 10) / 2, 10, 10));
                dc.DrawText(texts[i], new Point(x + 14, y + (LegendHeight - texts[i].Height) / 2));
                x += 14 + texts[i].Width + 12;
            }
        }
    }
}
