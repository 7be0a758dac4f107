using System;
using System.Collections.Generic;
using TELID280_3Da_EvalTool.HelperUI;

namespace TELID280_3Da_EvalTool.HelperTELID
{
    /// <summary>
    /// Header values of a measurement.
    /// </summary>
    public class MeasurementHeader
    {
        /// <summary>
        /// 0 is a finished measurement; anything else means the tag refused the mode/profile.
        /// </summary>
        public byte StatusByte;
        public int NumMeasurementsPerAxis;
    }

    /// <summary>
    /// Range and axes of a measurement; the axis byte has bit 0 X to bit 4 T, as profile byte 26.
    /// </summary>
    public class MeasurementParameters
    {
        public int Range_g;
        public byte AxisByte;
        public bool IsAxisPresent_X;
        public bool IsAxisPresent_Y;
        public bool IsAxisPresent_Z;
        public bool IsAxisPresent_R;
        public bool IsAxisPresent_T;
        public int AxisCount
        {
            get
            {
                int _axisCount = 0;
                if (IsAxisPresent_X) _axisCount++;
                if (IsAxisPresent_Y) _axisCount++;
                if (IsAxisPresent_Z) _axisCount++;
                if (IsAxisPresent_R) _axisCount++;
                if (IsAxisPresent_T) _axisCount++;
                return _axisCount;
            }
        }
    }

    /// <summary>
    /// Temperatures (°C) at start and end of the measurement, and the shift value.
    /// </summary>
    public class ProcessInformation
    {
        public int TempStart;
        public int TempEnd;
        public int ShiftValue;
    }

    /// <summary>
    /// Acceleration values (mg) of an Individual or Transient measurement, one list an axis.
    /// </summary>
    public class AccMeasurementValues
    {
        public List<Point_XdatetimeYdouble> ValuesAxisX_Point = new List<Point_XdatetimeYdouble>();
        public List<Point_XdatetimeYdouble> ValuesAxisY_Point = new List<Point_XdatetimeYdouble>();
        public List<Point_XdatetimeYdouble> ValuesAxisZ_Point = new List<Point_XdatetimeYdouble>();
        public List<Point_XdatetimeYdouble> ValuesAxisR_Point = new List<Point_XdatetimeYdouble>();
        public List<Point_XdatetimeYdouble> ValuesAxisT_Point = new List<Point_XdatetimeYdouble>();
    }

    /// <summary>
    /// Spectral lines of an FFT measurement: frequency (Hz) and amplitude (mg).
    /// </summary>
    public class FftMeasurementValues
    {
        public List<Point_XdoubleYdouble> Values = new List<Point_XdoubleYdouble>();
    }

    public class RotationSpeedMeasurementValue
    {
        public double Value_RPM;
    }

    /// <summary>
    /// Decoded measurement as read from the tag's SRAM after the parameter block.
    ///
    /// Input: blocks of 256 bytes: [0] 0x00, [1] flags, [2] reserved, [3] sequence number,
    /// [4..255] 252 payload bytes. With _withBlockHeaders the first 4 bytes of every block are
    /// dropped and the payloads joined into one stream, which holds:
    /// - Header, 17 bytes: [0] status byte (0 = finished; else the tag refused the mode/profile,
    ///   and nothing more is parsed, so the three results stay null); [1] mode (0 Individual,
    ///   1 Transient, 2 FFT, 3 Rotation speed); [2] axis byte; [3] range in g; [4..5] measurements
    ///   per axis, uint16 LE; [6..9] real sample rate in mHz, uint32 LE; [10..11] number of 16-bit
    ///   values that follow, uint16 LE; [12..16] reserved.
    /// - Values, each an int16 LE. Individual and Transient: the present axes in X, Y, Z, R, T
    ///   order, interleaved sample by sample; mg = raw * Range_g * 1000 / 32768; point i of an axis
    ///   stands at the time of parsing + i * RealTimeBetweenSamples. FFT: value k is the amplitude
    ///   (mg, same rule) of the line at k * RealSampleRate_Hz / NumMeasurementsPerAxis. Rotation
    ///   speed: one value, the speed in rpm.
    /// - 4 bytes: [0] TempStart and [1] TempEnd in °C, each a signed byte; [2..3] ShiftValue,
    ///   int16 LE.
    /// </summary>
    public class MeasurementInfo
    {
        private const int BlockLength = 256;
        private const int BlockHeaderLength = 4;
        private const int HeaderLength = 17;

        public MeasurementHeader Header;
        public MeasurementParameters MeasParam;
        public double RealSampleRate_Hz;
        public TimeSpan RealTimeBetweenSamples;
        public ProcessInformation ProcessInfo;
        public AccMeasurementValues AccMeasurement;
        public FftMeasurementValues FftMeasurement;
        public RotationSpeedMeasurementValue RotationSpeedMeasurement;

        /// <summary>
        /// Parses the given measurement bytes
        /// </summary>
        /// <param name="_measurementBytes"></param>
        /// <param name="_withBlockHeaders">true if the bytes are 256-byte blocks with their 4-byte block headers</param>
        public MeasurementInfo(Byte[] _measurementBytes, bool _withBlockHeaders)
        {
            if (_measurementBytes == null) throw new ArgumentNullException();
            Byte[] _data = _withBlockHeaders ? JoinBlockPayloads(_measurementBytes) : _measurementBytes;
            if (_data.Length < HeaderLength) throw new ArgumentException("Not enough bytes available!");

            // header
            Header = new MeasurementHeader();
            Header.StatusByte = _data[0];
            byte _mode = _data[1];
            MeasParam = new MeasurementParameters();
            MeasParam.AxisByte = _data[2];
            MeasParam.IsAxisPresent_X = (_data[2] & 0x01) == 0x01;
            MeasParam.IsAxisPresent_Y = (_data[2] & 0x02) == 0x02;
            MeasParam.IsAxisPresent_Z = (_data[2] & 0x04) == 0x04;
            MeasParam.IsAxisPresent_R = (_data[2] & 0x08) == 0x08;
            MeasParam.IsAxisPresent_T = (_data[2] & 0x10) == 0x10;
            MeasParam.Range_g = _data[3];
            Header.NumMeasurementsPerAxis = _data[4] | (_data[5] << 8);
            RealSampleRate_Hz = (uint)(_data[6] | (_data[7] << 8) | (_data[8] << 16) | (_data[9] << 24)) / 1000.0;
            // Built from ticks: FromSeconds rounds to whole milliseconds on .NET Framework.
            RealTimeBetweenSamples = (RealSampleRate_Hz > 0) ? TimeSpan.FromTicks((long)Math.Round(TimeSpan.TicksPerSecond / RealSampleRate_Hz)) : TimeSpan.Zero;
            int _numValues = _data[10] | (_data[11] << 8);

            // mode/profile refused by the tag
            if (Header.StatusByte != 0) return;

            if (_data.Length < HeaderLength + (_numValues * 2) + 4) throw new ArgumentException("Not enough bytes available!");
            double[] _values_mg = new double[_numValues];
            for (int i = 0; i < _numValues; i++)
            {
                _values_mg[i] = ReadInt16(_data, HeaderLength + (i * 2)) * MeasParam.Range_g * 1000.0 / 32768.0;
            }

            switch (_mode)
            {
                case 0:
                case 1:
                    AccMeasurement = GetAccValues(_values_mg);
                    break;
                case 2:
                    FftMeasurement = new FftMeasurementValues();
                    for (int k = 0; k < _numValues; k++)
                    {
                        FftMeasurement.Values.Add(new Point_XdoubleYdouble(k * RealSampleRate_Hz / Header.NumMeasurementsPerAxis, _values_mg[k]));
                    }
                    break;
                case 3:
                    if (_numValues > 0)
                    {
                        RotationSpeedMeasurement = new RotationSpeedMeasurementValue();
                        RotationSpeedMeasurement.Value_RPM = ReadInt16(_data, HeaderLength);
                    }
                    break;
            }

            // process info after the values
            int _processInfoPos = HeaderLength + (_numValues * 2);
            ProcessInfo = new ProcessInformation();
            ProcessInfo.TempStart = (sbyte)_data[_processInfoPos];
            ProcessInfo.TempEnd = (sbyte)_data[_processInfoPos + 1];
            ProcessInfo.ShiftValue = ReadInt16(_data, _processInfoPos + 2);
        }

        /// <summary>
        /// Deals the interleaved values out to the present axes, in X, Y, Z, R, T order
        /// </summary>
        private AccMeasurementValues GetAccValues(double[] _values_mg)
        {
            AccMeasurementValues _acc = new AccMeasurementValues();
            List<List<Point_XdatetimeYdouble>> _axes = new List<List<Point_XdatetimeYdouble>>();
            if (MeasParam.IsAxisPresent_X) _axes.Add(_acc.ValuesAxisX_Point);
            if (MeasParam.IsAxisPresent_Y) _axes.Add(_acc.ValuesAxisY_Point);
            if (MeasParam.IsAxisPresent_Z) _axes.Add(_acc.ValuesAxisZ_Point);
            if (MeasParam.IsAxisPresent_R) _axes.Add(_acc.ValuesAxisR_Point);
            if (MeasParam.IsAxisPresent_T) _axes.Add(_acc.ValuesAxisT_Point);
            if (_axes.Count == 0) return _acc;

            DateTime _measurementStart = DateTime.Now;
            for (int i = 0; i < _values_mg.Length; i++)
            {
                long _sample = i / _axes.Count;
                TimeSpan _timeFromStart = TimeSpan.FromTicks(_sample * RealTimeBetweenSamples.Ticks);
                _axes[i % _axes.Count].Add(new Point_XdatetimeYdouble(_measurementStart, _timeFromStart, _values_mg[i]));
            }
            return _acc;
        }

        /// <summary>
        /// Drops the block header of every 256-byte block and joins the payloads
        /// </summary>
        private static Byte[] JoinBlockPayloads(Byte[] _blocks)
        {
            List<Byte> _payload = new List<byte>();
            for (int _pos = BlockHeaderLength; _pos < _blocks.Length; _pos += BlockLength)
            {
                int _count = Math.Min(BlockLength - BlockHeaderLength, _blocks.Length - _pos);
                _payload.AddRange(new ArraySegment<Byte>(_blocks, _pos, _count));
            }
            return _payload.ToArray();
        }

        private static short ReadInt16(Byte[] _data, int _pos)
        {
            return (short)(_data[_pos] | (_data[_pos + 1] << 8));
        }
    }
}
