using System;

namespace TELID280_3Da_EvalTool.HelperUI
{
    /// <summary>
    /// Point of a time series: ValueX is the time of the sample, ValueY its value.
    /// </summary>
    public class Point_XdatetimeYdouble
    {
        public DateTime ValueX;
        public double ValueY;
        private readonly TimeSpan m_TimeFromStart;

        public Point_XdatetimeYdouble(DateTime _measurementStart, TimeSpan _timeFromStart, double _valueY)
        {
            ValueX = _measurementStart + _timeFromStart;
            ValueY = _valueY;
            m_TimeFromStart = _timeFromStart;
        }

        /// <summary>
        /// Returns the time from the measurement start in ms
        /// </summary>
        public double GetTime_ms()
        {
            return m_TimeFromStart.TotalMilliseconds;
        }
    }
}
