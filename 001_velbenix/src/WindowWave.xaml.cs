/*
 * Draws a live, scrolling line chart of three readings that the owning MainWindow passes in
 * through UpdateData. The first two series share the first Y axis and the third uses the second.
 * Each sample adds one value to every series and one local-time label to the X axis, then trims
 * the oldest entries to fit the window width. Updates are ignored until the Loaded handler sets a
 * flag. The bindable properties raise PropertyChanged, and DataContext is set to the window itself
 * so the XAML can bind to them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;

namespace velbenix
{
    /// <summary>
    /// WindowWave.xaml 的交互逻辑
    /// </summary>
    public partial class WindowWave : Window, INotifyPropertyChanged
    {
        MainWindow _parentWindow;

        SeriesCollection _seriesCollection;
        /// <summary>
        /// Replacing the whole collection raises PropertyChanged so the chart rebinds, whereas
        /// values added to the existing series refresh it through ChartValues.
        /// </summary>
        public SeriesCollection SeriesCollection
        {
            get { return _seriesCollection; }
            set { _seriesCollection = value; OnPropertyChanged("SeriesCollection"); }
        }
        
        Func<double, string> _dateTimeFormatter;
        public Func<double, string> DateTimeFormatter
        {
            get { return _dateTimeFormatter; }
            set { _dateTimeFormatter = value; OnPropertyChanged("DateTimeFormatter"); }
        }

        Func<double, string> _currentFormatter;
        public Func<double, string> CurrentFormatter
        {
            get { return _currentFormatter; }
            set { _currentFormatter = value; OnPropertyChanged("CurrentFormatter"); }
        }
        
        double _axisMax;
        public double AxisMax
        {
            get { return _axisMax; }
            set { _axisMax = value; OnPropertyChanged("AxisMax"); }
        }
        
        double _axisMin;
        public double AxisMin
        {
            get { return _axisMin; }
            set { _axisMin = value; OnPropertyChanged("AxisMin"); }
        }

        /// <summary>
        /// Stays false until Window_Loaded runs, so UpdateData cannot touch the chart or read
        /// ActualWidth before layout.
        /// </summary>
        bool _isLoaded;

        public WindowWave(MainWindow parent)
        {
            InitializeComponent();

            _parentWindow = parent;
            _isLoaded = false;

            SeriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "TEC温度",
                    Values = new ChartValues<double>(),
                    PointGeometry = null,
                    LineSmoothness = 1,
                    ScalesYAt = 0,
                    Fill = new SolidColorBrush(Colors.Transparent),
                    Stroke = new SolidColorBrush(Colors.SkyBlue)
                },
                new LineSeries
                {
                    Title = "TEC设定温度",
                    Values = new ChartValues<double>(),
                    PointGeometry = null,
                    LineSmoothness = 1,
                    ScalesYAt = 0,
                    Fill = new SolidColorBrush(Colors.Transparent),
                    Stroke = new SolidColorBrush(Colors.YellowGreen)
                },
                new LineSeries
                {
                    Title = "TEC电流",
                    Values = new ChartValues<double>(),
                    PointGeometry = null,
                    LineSmoothness = 1,
                    ScalesYAt = 1,
                    Fill = new SolidColorBrush(Colors.Transparent),
                    Stroke = new SolidColorBrush(Colors.Red)
                }
            };

            // Reads the axis value as DateTime ticks at a zero offset, so a value of 0 formats as
            // "00:00:00" and the local time zone is never applied.
            DateTimeFormatter = value =>
            {
                long ticks = (long)value; // 确保你的数据的单位是“刻度”(ticks)
                DateTimeOffset dto = new DateTimeOffset(ticks, TimeSpan.Zero); // 如果你的数据是UTC时间，或者你想以UTC时间显示
                return dto.ToString("HH:mm:ss");
            };
            CurrentFormatter = value => value.ToString("0.000");


            // Makes sure AxisX[0] exists, because UpdateData and the double-click handler index it
            // directly.
            if (chart.AxisX.Count == 0)
            {
                chart.AxisX.Add(new Axis()); 
            }

            // 配置坐标轴标签格式
            // The X axis shows one label per sample, so label positions must match point indices.
            chart.AxisX[0].Labels = new ObservableCollection<string>();

            // Runs after every bindable property is set, so the first binding pass already sees
            // the series and formatters.
            this.DataContext = this;
        }

        /// <summary>
        /// Takes one sample per call and keeps the three series and the label list the same length,
        /// so label i always belongs to point i.
        /// </summary>
        public void UpdateData(double feedback, double target, double current)
        {
            if (!_isLoaded)
                return;

            // These casts rely on the constructor having built every series with
            // ChartValues<double> in this order.
            var feedbackValues = (ChartValues<double>)SeriesCollection[0].Values;
            var targetValues = (ChartValues<double>)SeriesCollection[1].Values;
            var currentValues = (ChartValues<double>)SeriesCollection[2].Values;


            // 添加新数据 
            feedbackValues.Add(feedback);
            targetValues.Add(target);
            currentValues.Add(current);
            string newLabel = DateTime.Now.ToString("HH:mm:ss");
            chart.AxisX[0].Labels.Add(newLabel);

            // Keeps about one point per two pixels of window width, so an 800 px window holds 400
            // points. Each call adds one point and removes the oldest ones down to that limit, so
            // narrowing the window shrinks the series.
            int display_count = (int)this.ActualWidth / 2;
            // Sets a label step so that roughly one label appears per 100 px: an 800 px window
            // holding 400 points gives 400 / 8 = 50. With only 4 points this is 0, so Math.Max
            // keeps it at 1.
            int delta = Math.Max(1, (int)(feedbackValues.Count / (this.ActualWidth / 100)));

            // 刻度间隔（按点数与窗口宽度计算）
            chart.AxisX[0].Separator.Step = delta;


            // 保持固定点数
            while (feedbackValues.Count > display_count)
            {
                // All four lists drop their first entry together, which keeps the values and their
                // labels aligned.
                feedbackValues.RemoveAt(0);
                targetValues.RemoveAt(0);
                currentValues.RemoveAt(0); 
                chart.AxisX[0].Labels.RemoveAt(0);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their names explicitly, so CallerMemberName fills the name only when a
        /// caller omits it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Setting MinValue and MaxValue to NaN puts the X axis back on its automatic range. The
        /// forced update then redraws the chart at once, so the full data range is shown again.
        /// </summary>
        private void chart_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            chart.AxisX[0].MinValue = double.NaN;
            chart.AxisX[0].MaxValue = double.NaN;
            chart.Dispatcher.Invoke(() =>
            {
                chart.Update(true, true);
                chart.InvalidateVisual();
            });
            
        }
    }
}
