/*
 * Unit tests that build 48-byte profile records by hand and decode them two ways. The first way
 * feeds them to ProfileSelection in 4-byte blocks. The second passes a 32-byte parameter slice to
 * ProfileParameters. ProfileRecord lays out the record, and FromParameterBlock wraps it in a
 * 256-byte block and cuts the slice back out. Each Fact builds its own objects and checks decoded
 * UID, selection, names, rates, ranges, axes, durations, byte totals and warnings. The first test
 * adds UID, selection and profile data blocks in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELID280_3Da_EvalTool.HelperTELID;
using Xunit;

namespace TELID280_3Da_EvalTool.Tests
{
    /// <summary>
    /// The Program job's read path and the profile rules that Start and Program rest on.
    /// </summary>
    public class ProfileTests
    {
        /// <summary>
        /// A 48-byte profile record: name, mode, sample-rate, range, axis and count codes.
        /// </summary>
        private static byte[] ProfileRecord(string _name, byte _rateCode, byte _rangeCode, byte _axisByte, byte _numCode)
        {
            // Every byte not set below stays zero.
            byte[] record = new byte[48];
            // The name is space-padded to 16 ASCII bytes. Longer names are not cut and run into
            // byte 16 onward.
            Encoding.ASCII.GetBytes(_name.PadRight(16)).CopyTo(record, 0);
            // Byte 17 is 1 in every record built here, while bytes 16 and 18 to 22 stay zero.
            record[17] = 1;
            // The rate, range, axis and count codes sit at offsets 23, 25, 26 and 27. All fall
            // inside the first 32 bytes, so the parameter slice still carries them.
            record[23] = _rateCode;
            record[25] = _rangeCode;
            record[26] = _axisByte;
            record[27] = _numCode;
            return record;
        }

        /// <summary>
        /// The 32 parameter bytes as Start takes them from the 0xF0 block: GetRange(1 + 3, 32).
        /// </summary>
        private static byte[] FromParameterBlock(byte[] _record)
        {
            // With four header bytes in front, the record starts at index 4, which is exactly
            // where GetRange(1 + 3, 32) begins.
            List<byte> block = new List<byte> { 0xF0, 0x00, 0x00, 0x00 };
            block.AddRange(_record);
            // This pads to 256 bytes: 4 + 48 = 52, plus 204 zeros.
            block.AddRange(new byte[256 - block.Count]);
            // The slice is record bytes 0 to 31, so the record's last 16 bytes are dropped.
            return block.GetRange(1 + 3, 32).ToArray();
        }

        [Fact]
        public void ProgramRead_BlocksFedAsMainWindowFeedsThem_GiveUidSelectionAndProfiles()
        {
            // MainWindow hands on each 5-byte reply without its status byte: 4 bytes a block.
            byte[] uid = Encoding.ASCII.GetBytes("25SQCMICS0012345");
            ProfileSelection selection = new ProfileSelection();
            // The 16-character UID arrives as four 4-byte blocks. MssUid is checked before each
            // add, so it must stay null until the fourth block.
            for (int block = 0; block < 4; block++)
            {
                Assert.Null(selection.MssUid);
                selection.AddMssUidBytes(uid.Skip(block * 4).Take(4).ToArray());
            }
            // Bytes 2 and 3 of this block come back as SelectedMode 2 and SelectedProfileIndex 3
            // below.
            selection.AddProfileSelectionBytes(new byte[] { 0x00, 0x00, 0x02, 0x03 });

            List<byte> data = new List<byte>();
            data.AddRange(ProfileRecord("Slow", 0x10, 0x00, 0x01, 0x01));
            data.AddRange(ProfileRecord("Medium", 0x40, 0x08, 0x07, 0x04));
            data.AddRange(ProfileRecord("Fast", 0x52, 0x0C, 0x04, 0x05));
            data.AddRange(ProfileRecord("Rotation", 0x72, 0x04, 0x08, 0x02));
            // Four records of 48 bytes make 192 bytes, which is 48 blocks of 4.
            for (int block = 0; block < 48; block++)
            {
                selection.AddProfileDataBytes(data.GetRange(block * 4, 4).ToArray());
            }

            Assert.Equal("25SQCMICS0012345", selection.MssUid);
            Assert.Equal(2, selection.SelectedMode);
            Assert.Equal(3, selection.SelectedProfileIndex);
            ProfileParameters[] profiles = selection.GetProfiles();
            Assert.Equal(new[] { "Slow", "Medium", "Fast", "Rotation" }, profiles.Select(p => p.ProfileName.Trim()));
            // Rate codes 0x10, 0x40, 0x52 and 0x72 decode to 12.5, 100, 1600 and 6400 Hz.
            Assert.Equal(new[] { 12.5, 100.0, 1600.0, 6400.0 }, profiles.Select(p => p.SampleRate_Hz));
            // 208 = 16 UID bytes + 4 selection bytes + 192 profile bytes.
            Assert.Equal(208, selection.BytesRead);
            Assert.Equal(selection.TotalToRead, selection.BytesRead);
        }

        [Fact]
        public void MssUid_WithoutExpectedPrefix_IsNull()
        {
            ProfileSelection selection = new ProfileSelection();
            // This UID lacks the leading characters of the first test's UID, so MssUid stays null
            // even with all 16 bytes given.
            selection.AddMssUidBytes(Encoding.ASCII.GetBytes("E0040150AABBCCDD"));
            Assert.Null(selection.MssUid);
        }

        [Fact]
        public void StartParameterBlock_GivesShownValuesDurationAndBytesToRead()
        {
            // Axis byte 0x07 decodes to three axes and count code 0x04 to 1024 samples per axis,
            // as asserted below.
            byte[] parameters = FromParameterBlock(ProfileRecord("Medium", 0x40, 0x0C, 0x07, 0x04));
            ProfileParameters profile = new ProfileParameters(parameters);

            Assert.Equal(100.0, profile.SampleRate_Hz);
            Assert.Equal(8.0, profile.Range_g);
            Assert.Equal(3, profile.AxisCount);
            Assert.Equal(1024, profile.NumMeasurementPerAxis);
            Assert.Contains("Axis: X, Y & Z\n", profile.GetDescription());
            // 1024 samples at 100 Hz take 10.24 s, which is 10240 ms, compared to 6 decimal
            // places.
            Assert.Equal(10240.0, ProfileParameters.GetMeasurementDuration_ms(parameters), 6);
            // 1024 * 3 * 2 data bytes + 21 overhead = 6165 -> 25 blocks of 252 -> 25 * 256 bytes
            Assert.Equal(6400, ProfileParameters.GetTotalNumOfBytesToRead(parameters));
        }

        [Fact]
        public void SampleRateCodes_TopBitTwinsShareRate_0x80IsOneHertz_UnknownGivesInfiniteDuration()
        {
            // 0x90 is 0x10 with the top bit set and gives the same 12.5 Hz.
            Assert.Equal(12.5, new ProfileParameters(ProfileRecord("", 0x90, 0, 1, 1)).SampleRate_Hz);
            Assert.Equal(800.0, new ProfileParameters(ProfileRecord("", 0xF0, 0, 1, 1)).SampleRate_Hz);
            Assert.Equal(1.0, new ProfileParameters(ProfileRecord("", 0x80, 0, 1, 1)).SampleRate_Hz);

            // An unknown rate code gives 0 Hz, and count code 0x09 gives one sample. Dividing by a
            // zero rate makes the duration positive infinity.
            ProfileParameters unknown = new ProfileParameters(ProfileRecord("", 0x01, 0, 1, 0x09));
            Assert.Equal(0.0, unknown.SampleRate_Hz);
            Assert.Equal(1, unknown.NumMeasurementPerAxis);
            Assert.True(double.IsPositiveInfinity(unknown.GetMeasurementDuration_ms()));
        }

        [Fact]
        public void RangeCodes_MapToG_AnyOtherCodeIsTwoG()
        {
            Assert.Equal(16.0, new ProfileParameters(ProfileRecord("", 0x40, 0x04, 1, 1)).Range_g);
            Assert.Equal(4.0, new ProfileParameters(ProfileRecord("", 0x40, 0x08, 1, 1)).Range_g);
            // 0x0D matches no listed code and falls back to 2 g.
            Assert.Equal(2.0, new ProfileParameters(ProfileRecord("", 0x40, 0x0D, 1, 1)).Range_g);
        }

        [Fact]
        public void FftWarning_OnlyForSeveralAxesOrROrTAlone()
        {
            // A single Y bit raises no warning. The single bits 0x08 and 0x10 do, and so do two
            // axes together (0x03).
            ProfileParameters onlyY = new ProfileParameters(ProfileRecord("", 0x40, 0, 0x02, 1));
            Assert.Equal("", onlyY.GetWarningDescription());
            Assert.Contains("Axis: Y\n", onlyY.GetDescription());

            Assert.NotEqual("", new ProfileParameters(ProfileRecord("", 0x40, 0, 0x08, 1)).GetWarningDescription());
            Assert.NotEqual("", new ProfileParameters(ProfileRecord("", 0x40, 0, 0x10, 1)).GetWarningDescription());
            Assert.NotEqual("", new ProfileParameters(ProfileRecord("", 0x40, 0, 0x03, 1)).GetWarningDescription());
        }

        [Fact]
        public void ShortInput_IsRejected()
        {
            // 31 bytes is one short of the 32 parameter bytes. The 3-byte ProfileSelection input
            // is one short of a 4-byte block.
            Assert.Throws<ArgumentException>(() => new ProfileParameters(new byte[31]));
            Assert.Throws<ArgumentNullException>(() => new ProfileParameters(null));
            Assert.Throws<ArgumentException>(() => new ProfileSelection(new byte[3]));
        }
    }
}
