namespace TELID280_3Da_EvalTool.HelperUI
{
    /// <summary>
    /// Point of a chart with a numeric x axis, e.g. frequency (ValueX) and amplitude (ValueY).
    /// </summary>
    public class Point_XdoubleYdouble
    {
        public double ValueX;
        public double ValueY;

        public Point_XdoubleYdouble(double _valueX, double _valueY)
        {
            ValueX = _valueX;
            ValueY = _valueY;
        }
    }
}
