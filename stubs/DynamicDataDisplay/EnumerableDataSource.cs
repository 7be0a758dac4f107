// Stand-in for the chart control library: written from the evaluation tool's calls, not the
// library's code. See README.md.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>
    /// Maps each item of a sequence to a chart point.
    /// </summary>
    public class EnumerableDataSource<T>
    {
        private readonly IEnumerable<T> m_Data;
        private Func<T, double> m_XMapping;
        private Func<T, double> m_YMapping;

        public EnumerableDataSource(IEnumerable<T> _data)
        {
            m_Data = _data;
        }

        public void SetXMapping(Func<T, double> _mapping)
        {
            m_XMapping = _mapping;
        }

        public void SetYMapping(Func<T, double> _mapping)
        {
            m_YMapping = _mapping;
        }

        internal List<Point> GetPoints()
        {
            List<Point> l_Points = new List<Point>();
            foreach (T item in m_Data)
            {
                l_Points.Add(new Point(m_XMapping(item), m_YMapping(item)));
            }
            return l_Points;
        }
    }
}
