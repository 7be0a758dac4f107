/*
 * Decodes a fixed-layout binary profile record into typed measurement settings, and derives
 * duration, transfer size and display text from them. All fields are filled once, by the
 * constructor. It reads fixed byte offsets and maps coded bytes through switches, with a default
 * for unknown codes. AxisCount is recomputed from the five axis flags on each access and feeds the
 * block count, the axis text and the warning. The static helpers build a fresh instance from raw
 * bytes on every call, so they throw the same exceptions as the constructor.
 */
using microsensys.DevTools.Converter;
using System;
using System.Text;

namespace TELID280_3Da_EvalTool.HelperTELID
{  
    /// <summary>
    /// Numeric values are not the wire codes: the constructor maps byte 0x02 to Radial (1) and 0x03
    /// to TimeMeasurement (2), and any other byte to SpectralLine (0).
    /// </summary>
    public enum RotationalMode
    {
        SpectralLine = 0,

        Radial = 1,

        TimeMeasurement = 2
    }

    public enum FftWindow
    {
        Rectangle = 0,
        FlatTop = 1
    }

    /// <summary>
    /// These values are set through a switch on the profile byte, not by casting it, so unknown
    /// codes become HalfBandwidth instead of an undefined enum value.
    /// </summary>
    public enum FftSpectralLines
    {
        HalfBandwidth = 0,
        QuarterBandwith = 1,
        MaxTwenty = 2
    }

    public class ProfileParameters
    {
        public string ProfileName;
        public byte UnitByte;
        public byte ModeByte;
        public double SampleRate_Hz;
        public byte ResolutionByte;
        public double Range_g;
        public bool MeasureAxisX;
        public bool MeasureAxisY;
        public bool MeasureAxisZ;
        public bool MeasureAxisR;
        public bool MeasureAxisT;
        /// <summary>
        /// Ranges from 0 to 5 and is not cached, so changing a MeasureAxis field later also changes
        /// GetNumOfBlocksToRead, GetConfiguredAxisString and GetWarningDescription.
        /// </summary>
        public int AxisCount
        { 
            get 
            {
                int _axisCount = 0;
                if (MeasureAxisX == true) _axisCount++;
                if (MeasureAxisY == true) _axisCount++;
                if (MeasureAxisZ == true) _axisCount++;
                if (MeasureAxisR == true) _axisCount++;
                if (MeasureAxisT == true) _axisCount++;
                return _axisCount; 
            } 
        }
        public int NumMeasurementPerAxis;
        public RotationalMode RotationMeasMode;
        public FftWindow FftMeasWindow;
        public FftSpectralLines FftMeasLines;

        /// <summary>
        /// Parses the the given request bytes and sets the correspondent values for the profile parameters
        /// </summary>
        /// <param name="_profileBytes"></param>
        public ProfileParameters(Byte[] _profileBytes)
        {       
            if (_profileBytes == null) throw new ArgumentNullException();
            // Offsets up to 30 are read, so 32 bytes is the minimum. Longer input, such as the
            // 48-byte slices built by GetProfiles, is accepted, and bytes beyond offset 30 are not
            // read.
            if (_profileBytes.Length < 32) throw new ArgumentException("Not enough bytes available!");
            
            // profile name and other library parameters
            Byte[] _profileName = new Byte[16];
            // The first 16 bytes hold the name; ASCII.FromByteArray turns them into ProfileName.
            Array.Copy(_profileBytes, _profileName, _profileName.Length);
            ProfileName = ASCII.FromByteArray(_profileName);
            UnitByte = _profileBytes[16];
            ModeByte = _profileBytes[17];

            // sample rate (Hz)
            switch (_profileBytes[23])
            {
                // Codes 0x10 to 0x70 and the same codes with the top bit set (0x90 to 0xF0) give
                // the same rate, doubling from 12.5 Hz up to 800 Hz. 0x80 alone gives 1 Hz, and
                // 0x52, 0x62 and 0x72 give 1600, 3200 and 6400 Hz.
                case 0x10:
                case 0x90:
                    SampleRate_Hz = 12.5;
                    break;
                case 0x20:
                case 0xA0:
                    SampleRate_Hz = 25.0;
                    break;
                case 0x30:
                case 0xB0:
                    SampleRate_Hz = 50.0;
                    break;
                case 0x40:
                case 0xC0:
                    SampleRate_Hz = 100.0;
                    break;
                case 0x50:
                case 0xD0:
                    SampleRate_Hz = 200.0;
                    break;
                case 0x60:
                case 0xE0:
                    SampleRate_Hz = 400.0;
                    break;
                case 0x70:
                case 0xF0:
                    SampleRate_Hz = 800.0;
                    break;
                case 0x80:
                    SampleRate_Hz = 1.0;
                    break;
                case 0x52:
                    SampleRate_Hz = 1600.0;
                    break;
                case 0x62:
                    SampleRate_Hz = 3200.0;
                    break;
                case 0x72:
                    SampleRate_Hz = 6400.0;
                    break;
                // An unrecognised code leaves the rate at 0. Double division then makes
                // GetMeasurementDuration_ms return positive infinity.
                default:
                    SampleRate_Hz = 0;
                    break;
            }
            
            // resolution (bits)
            ResolutionByte = _profileBytes[24];

            // range (g)
            switch (_profileBytes[25])
            {
                case 0x04:
                    Range_g = 16;
                    break;
                case 0x08:
                    Range_g = 4;
                    break;
                case 0x0C:
                    Range_g = 8;
                    break;
                // Code 0x00 and any unlisted code both fall back to ±2 g.
                default:
                    Range_g = 2;
                    break;
            }
            
            // axis to be measured
            MeasureAxisX = (_profileBytes[26] & 0x01) == 0x01;
            // Byte 26 is a bit mask: bit 0 is X, bit 1 Y, bit 2 Z, bit 3 R and bit 4 T. For
            // example, 0x07 selects X, Y and Z, giving AxisCount 3. Bits 5 to 7 are ignored.
            MeasureAxisY = (_profileBytes[26] & 0x02) == 0x02;
            MeasureAxisZ = (_profileBytes[26] & 0x04) == 0x04;
            MeasureAxisR = (_profileBytes[26] & 0x8) == 0x08;
            MeasureAxisT = (_profileBytes[26] & 0x10) == 0x10;

            // num. measurements per axis
            switch (_profileBytes[27])
            {
                // Codes 1 to 5 double the count from 128 to 2048 samples, i.e. 128 << (code - 1).
                // Any other code, including 0, yields a single sample.
                case 0x01:
                    NumMeasurementPerAxis = 128;
                    break;
                case 0x02:
                    NumMeasurementPerAxis = 256;
                    break;
                case 0x03:
                    NumMeasurementPerAxis = 512;
                    break;
                case 0x04:
                    NumMeasurementPerAxis = 1024;
                    break;
                case 0x05:
                    NumMeasurementPerAxis = 2048;
                    break;
                default:
                    NumMeasurementPerAxis = 1;
                    break;
            }

            // rotational mode
            switch (_profileBytes[28])
            {
                case 0x02:
                    RotationMeasMode = RotationalMode.Radial;
                    break;
                case 0x03:
                    RotationMeasMode = RotationalMode.TimeMeasurement;
                    break;
                default:
                    RotationMeasMode = RotationalMode.SpectralLine;
                    break;
            }

            // FFT parameters
            switch (_profileBytes[29])
            {
                case 0x01:
                    FftMeasWindow = FftWindow.FlatTop;
                    break;
                default:
                    FftMeasWindow = FftWindow.Rectangle;
                    break;
            }
            switch (_profileBytes[30])
            {
                // Byte 0x01 maps to QuarterBandwith (1) and 0x02 to MaxTwenty (2); every other
                // byte maps to HalfBandwidth.
                case 0x01:
                    FftMeasLines = FftSpectralLines.QuarterBandwith;
                    break;
                case 0x02:
                    FftMeasLines = FftSpectralLines.MaxTwenty;
                    break;
                default:
                    FftMeasLines = FftSpectralLines.HalfBandwidth;
                    break;
            }
        }

        /// <summary>
        /// Returns the measurement duration in ms
        /// </summary>
        /// <returns></returns>
        public double GetMeasurementDuration_ms()
        {
            // The sample period times the samples per axis, in milliseconds. For example, 1024
            // samples at 100 Hz give 0.01 × 1024 × 1000 = 10240 ms. Axes appear to share the same
            // time window, since AxisCount does not enter the result.
            return ((1.0 / SampleRate_Hz) * NumMeasurementPerAxis) * 1000.0;   
        }

        /// <summary>
        /// Returns the num of blocks that need to be read for getting all data from TELID
        /// </summary>
        /// <returns></returns>
        public int GetNumOfBlocksToRead()
        {
            // num of data bytes
            // * 2 because every result from chip is two bytes (16bits)
            int _numOfDataBytes = NumMeasurementPerAxis * AxisCount * 2;

            // 17 = length of Request-overhead; 4 = length Response-overhead; = 21
            return (int)Math.Ceiling((21 + _numOfDataBytes) / 252.0);
        }

        /// <summary>
        /// Returns the profile description in a formatted string
        /// </summary>
        /// <returns></returns>
        public String GetDescription()
        {
            // Builds newline-separated "label: value" lines. Rotational mode and the FFT settings
            // are indented with tabs beneath the main settings.
            StringBuilder _info = new StringBuilder();
            _info.Append("");

            // sample rate
            _info.Append(String.Format("Sample rate: {0} Hz\n", SampleRate_Hz));

            // range
            _info.Append(String.Format("Range: ±{0} g\n", Range_g));

            // axis 
            _info.Append(String.Format("Axis: {0}\n", GetConfiguredAxisString()));

            // num of measurements
            _info.Append(String.Format("Num. Measuremenets: {0}\n", NumMeasurementPerAxis));

            // rotational mode
            _info.Append(String.Format("\tRotational Mode: {0}\n", RotationMeasMode));

            // FFT parameters
            _info.Append(String.Format("\tFFT parameters:\n"));
            // The enums are formatted by their member names, so renaming a member changes the
            // displayed text.
            _info.Append(String.Format("\t\tWindow: {0}\n", FftMeasWindow));
            _info.Append(String.Format("\t\tLines: {0}\n", FftMeasLines));

            // return string
            return _info.ToString();
        }

        /// <summary>
        /// Joins the selected axes in X, Y, Z, R, T order, with "&amp;" before the last one, e.g.
        /// "X &amp; Y" or "X, Y &amp; Z".
        /// </summary>
        private String GetConfiguredAxisString()
        {
            if (this.AxisCount > 1)
            {
                StringBuilder _sb = new StringBuilder();
                
                if (MeasureAxisX) _sb.Append("X");
                if (MeasureAxisY)
                {
                    if (_sb.Length > 0) _sb.Append(", ");
                    _sb.Append("Y");
                }
                if (MeasureAxisZ)
                {
                    if (_sb.Length > 0) _sb.Append(", ");
                    _sb.Append("Z");
                }
                if (MeasureAxisR)
                {
                    if (_sb.Length > 0) _sb.Append(", ");
                    _sb.Append("R");
                }
                if (MeasureAxisT)
                {
                    if (_sb.Length > 0) _sb.Append(", ");
                    _sb.Append("T");
                }

                // Tracing X, Y and Z: the builder holds "X, Y, Z" and the last comma is at index
                // 4. It becomes a space, and "&" is inserted at index 5, giving "X, Y & Z". This
                // branch always has at least two axes, so a comma exists.
                int _lastCommaPos = _sb.ToString().LastIndexOf(",");
                if (_lastCommaPos > 0) _sb[_lastCommaPos] = ' ';
                _sb.Insert(_lastCommaPos + 1, "&");
                return _sb.ToString();
            }
            else if (MeasureAxisX) return "X";
            else if (MeasureAxisY) return "Y";
            else if (MeasureAxisZ) return "Z";
            else if (MeasureAxisR) return "R";
            else if (MeasureAxisT) return "T";
            // Reached only when no axis flag is set.
            return "";
        }

        /// <summary>
        /// Returns the profile warning description in a formatted string
        /// (if no warning available will return an empty string)
        /// </summary>
        /// <returns></returns>
        public String GetWarningDescription()
        {
            // Only a profile that measures a single X, Y or Z axis, or no axis at all, gets an
            // empty string. More than one axis, or R or T alone, returns the same FFT
            // incompatibility message.
            if (this.AxisCount > 1) return "This profile is not compatible with FFT measurement mode";
            else if (this.MeasureAxisR) return "This profile is not compatible with FFT measurement mode";
            else if (this.MeasureAxisT) return "This profile is not compatible with FFT measurement mode";
            else return "";
        }

        /// <summary>
        /// Parses the raw bytes into a throwaway profile only to compute the duration, with the
        /// same null and length checks as the constructor.
        /// </summary>
        public static double GetMeasurementDuration_ms(Byte[] _profileBytes)
        {
            ProfileParameters _profile = new ProfileParameters(_profileBytes);
            return _profile.GetMeasurementDuration_ms();
        }

        public static Int32 GetTotalNumOfBytesToRead(Byte[] _profileBytes)
        {
            ProfileParameters _profile = new ProfileParameters(_profileBytes);
            // The blocks needed are ceil((21 + samples × axes × 2) / 252), each sample taking two
            // bytes. The block count is then multiplied by 256 to give total bytes. For example,
            // 1024 samples on 3 axes give 6144 + 21 = 6165 bytes, and 6165 / 252 ≈ 24.46 rounds up
            // to 25 blocks, so 6400 bytes.
            return _profile.GetNumOfBlocksToRead() * 256;
        }
    }
}
