// Stand-in for the chart control library: written from the evaluation tool's calls, not the
// library's code. It draws nothing. See README.md.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Holds the graphs and the visible area of a chart.
    /// </summary>
    public class ChartPlotter : Control
    {
        public ChartPlotter()
        {
            Legend = new Legend();
            Children = new Collection<object>();
        }

        public HorizontalDateTimeAxis HorizontalAxis { get; set; }
        public Legend Legend { get; private set; }
        public Collection<object> Children { get; private set; }
        public Rect Visible { get; set; }

        /// <summary>
        /// Adds a LineGraph of the source's mapped points to Children and returns it.
        /// </summary>
        public LineGraph AddLineGraph<T>(EnumerableDataSource<T> _source, Color _color)
        {
            LineGraph l_Graph = new LineGraph(_source.GetPoints(), _color);
            Children.Add(l_Graph);
            return l_Graph;
        }
    }

    public class Legend : Control
    {
    }

    public class HorizontalDateTimeAxis : Control
    {
        /// <summary>
        /// Days since 0001-01-01.
        /// </summary>
        public double ConvertToDouble(DateTime _dateTime)
        {
            return _dateTime.Ticks / (double)TimeSpan.TicksPerDay;
        }
    }

    public class LineGraph
    {
        internal LineGraph(List<Point> _points, Color _color)
        {
            Points = _points;
            Color = _color;
        }

        internal List<Point> Points { get; private set; }
        internal Color Color { get; private set; }
    }
}
