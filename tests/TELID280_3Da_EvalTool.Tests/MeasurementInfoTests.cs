/*
 * Builds measurement streams byte by byte with Stream, wraps them in 256-byte SRAM blocks with
 * Blocks, and parses them with MeasurementInfo. The tests check the header fields, the result for
 * each mode, the process info that follows the values, and the rejection of short input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELID280_3Da_EvalTool.HelperTELID;
using Xunit;

namespace TELID280_3Da_EvalTool.Tests
{
    /// <summary>
    /// Start's evaluation: MeasurementInfo built from the 256-byte SRAM blocks that MainWindow
    /// collects after the parameter block.
    /// </summary>
    public class MeasurementInfoTests
    {
        /// <summary>
        /// Header, values and process info as the tag lays them out.
        /// </summary>
        private static List<byte> Stream(byte _status, byte _mode, byte _axis, byte _range_g, int _numPerAxis, uint _rate_mHz, short[] _values, sbyte _tempStart, sbyte _tempEnd, short _shift)
        {
            List<byte> stream = new List<byte> { _status, _mode, _axis, _range_g };
            // BitConverter writes in the machine's byte order, which is little-endian on the usual
            // x86/x64 hosts and so matches the parser's LE reads.
            stream.AddRange(BitConverter.GetBytes((ushort)_numPerAxis));
            stream.AddRange(BitConverter.GetBytes(_rate_mHz));
            stream.AddRange(BitConverter.GetBytes((ushort)_values.Length));
            // Five zero bytes fill reserved header bytes 12 to 16, which brings the header to 17
            // bytes.
            stream.AddRange(new byte[5]);
            foreach (short value in _values)
            {
                stream.AddRange(BitConverter.GetBytes(value));
            }
            stream.Add((byte)_tempStart);
            stream.Add((byte)_tempEnd);
            stream.AddRange(BitConverter.GetBytes(_shift));
            return stream;
        }

        /// <summary>
        /// Splits the stream into 256-byte blocks: 0x00, flags (first, last), reserved, sequence
        /// number and 252 payload bytes.
        /// </summary>
        private static byte[] Blocks(List<byte> _stream)
        {
            List<byte> blocks = new List<byte>();
            // Ceiling division by the 252 payload bytes of a block: a 277-byte stream gives (277 +
            // 251) / 252 = 2 blocks.
            int count = (_stream.Count + 251) / 252;
            for (int i = 0; i < count; i++)
            {
                // 0x01 marks the first block and 0x02 the last, so a single block carries 0x03.
                byte flags = (byte)((i == 0 ? 0x01 : 0) | (i == count - 1 ? 0x02 : 0));
                blocks.AddRange(new byte[] { 0x00, flags, 0x00, (byte)i });
                List<byte> payload = _stream.Skip(i * 252).Take(252).ToList();
                blocks.AddRange(payload);
                // The last payload is zero-padded to 252 bytes so that every block is 256 bytes.
                // The parser reads only up to the end of the process info, so it does not touch
                // the padding.
                blocks.AddRange(new byte[252 - payload.Count]);
            }
            return blocks.ToArray();
        }

        [Fact]
        public void Transient_XAndZOverTwoBlocks_GivesAxesInMgTimesAndTemperatures()
        {
            // 64 samples of X and Z interleaved: 17 + 256 + 4 bytes, so the stream spans two
            // blocks and value 117 straddles their border.
            short[] values = new short[128];
            for (int i = 0; i < 64; i++)
            {
                values[2 * i] = (short)(1000 + i);
                values[2 * i + 1] = (short)(-300 * i);
            }
            // Axis byte 0x05 sets bits 0 and 2 (X and Z). The range is 4 g, and 1600000 mHz is
            // 1600 Hz.
            byte[] blocks = Blocks(Stream(0x00, 1, 0x05, 4, 64, 1600000, values, -5, 23, -2));
            Assert.Equal(512, blocks.Length);

            MeasurementInfo mi = new MeasurementInfo(blocks, true);

            Assert.Equal(0, mi.Header.StatusByte);
            Assert.Equal(64, mi.Header.NumMeasurementsPerAxis);
            Assert.Equal(4, mi.MeasParam.Range_g);
            Assert.Equal(0x05, mi.MeasParam.AxisByte);
            Assert.Equal(2, mi.MeasParam.AxisCount);
            Assert.True(mi.MeasParam.IsAxisPresent_X && mi.MeasParam.IsAxisPresent_Z && !mi.MeasParam.IsAxisPresent_Y);
            Assert.Equal(1600.0, mi.RealSampleRate_Hz);
            // 10,000,000 ticks per second / 1600 Hz = 6250 ticks, which is 0.625 ms between
            // samples.
            Assert.Equal(TimeSpan.FromTicks(6250), mi.RealTimeBetweenSamples);
            Assert.Null(mi.FftMeasurement);
            Assert.Null(mi.RotationSpeedMeasurement);

            AccMeasurementValues acc = mi.AccMeasurement;
            Assert.Equal(64, acc.ValuesAxisX_Point.Count);
            Assert.Equal(64, acc.ValuesAxisZ_Point.Count);
            Assert.Empty(acc.ValuesAxisY_Point);
            Assert.Empty(acc.ValuesAxisR_Point);
            Assert.Empty(acc.ValuesAxisT_Point);
            for (int i = 0; i < 64; i++)
            {
                // For i = 0 this is 1000 * 4 * 1000 / 32768 ≈ 122.07 mg. The check is to 9 decimal
                // places.
                Assert.Equal((1000 + i) * 4 * 1000 / 32768.0, acc.ValuesAxisX_Point[i].ValueY, 9);
                Assert.Equal(-300 * i * 4 * 1000 / 32768.0, acc.ValuesAxisZ_Point[i].ValueY, 9);
            }
            Assert.Equal(0.0, acc.ValuesAxisX_Point[0].GetTime_ms());
            // Z sample 63 lies at 63 * 0.625 ms = 39.375 ms.
            Assert.Equal(39.375, acc.ValuesAxisZ_Point[63].GetTime_ms(), 9);
            Assert.Equal(TimeSpan.FromTicks(63 * 6250), acc.ValuesAxisX_Point[63].ValueX - acc.ValuesAxisX_Point[0].ValueX);
            // Both axes take their time from sample = i / axis count, so an X point and the Z
            // point of the same sample share one time.
            Assert.Equal(acc.ValuesAxisX_Point[5].ValueX, acc.ValuesAxisZ_Point[5].ValueX);

            // -5 was stored as byte 0xFB, and the parser's sbyte cast turns it back into -5.
            Assert.Equal(-5, mi.ProcessInfo.TempStart);
            Assert.Equal(23, mi.ProcessInfo.TempEnd);
            Assert.Equal(-2, mi.ProcessInfo.ShiftValue);
        }

        [Fact]
        public void Fft_GivesLinesAtFrequencyStepsWithAmplitudesInMg()
        {
            short[] values = { 16384, -8192, 0, 32767 };
            MeasurementInfo mi = new MeasurementInfo(Blocks(Stream(0x00, 2, 0x01, 2, 256, 1600000, values, 20, 21, 0)), true);

            Assert.Null(mi.AccMeasurement);
            Assert.Null(mi.RotationSpeedMeasurement);
            Assert.Equal(new[] { 0.0, 6.25, 12.5, 18.75 }, mi.FftMeasurement.Values.Select(p => p.ValueX));
            Assert.Equal(new[] { 1000.0, -500.0, 0.0, 32767 * 2000 / 32768.0 }, mi.FftMeasurement.Values.Select(p => p.ValueY));
            Assert.Equal(21, mi.ProcessInfo.TempEnd);
        }

        [Fact]
        public void RotationSpeed_GivesTheValueInRpm()
        {
            // The speed is read raw from the first value without the mg scaling, so 1500 stays
            // 1500 whatever the range.
            MeasurementInfo mi = new MeasurementInfo(Blocks(Stream(0x00, 3, 0x01, 2, 1, 800000, new short[] { 1500 }, 20, 20, 7)), true);

            Assert.Null(mi.AccMeasurement);
            Assert.Null(mi.FftMeasurement);
            Assert.Equal(1500.0, mi.RotationSpeedMeasurement.Value_RPM);
            Assert.Equal(7, mi.ProcessInfo.ShiftValue);
        }

        [Fact]
        public void NonZeroStatusByte_LeavesResultsNull()
        {
            // A status byte other than zero makes the constructor return right after the header,
            // so ProcessInfo is left null as well.
            MeasurementInfo mi = new MeasurementInfo(Blocks(Stream(0x05, 1, 0x01, 2, 4, 100000, new short[] { 1, 2, 3, 4 }, 0, 0, 0)), true);

            Assert.Equal(0x05, mi.Header.StatusByte);
            Assert.Null(mi.AccMeasurement);
            Assert.Null(mi.FftMeasurement);
            Assert.Null(mi.RotationSpeedMeasurement);
        }

        [Fact]
        public void TooFewBytes_AreRejected()
        {
            // no data block at all, and a value count beyond the data
            Assert.Throws<ArgumentException>(() => new MeasurementInfo(new byte[0], true));
            // A plain stream without blocks, parsed with _withBlockHeaders false.
            List<byte> stream = Stream(0x00, 1, 0x01, 2, 4, 100000, new short[] { 1, 2, 3, 4 }, 0, 0, 0);
            // Byte 10 is the low byte of the value count. 200 values need 17 + 400 + 4 = 421
            // bytes, but the stream holds 17 + 8 + 4 = 29, so the second length check throws.
            stream[10] = 200;
            Assert.Throws<ArgumentException>(() => new MeasurementInfo(stream.ToArray(), false));
        }
    }
}
