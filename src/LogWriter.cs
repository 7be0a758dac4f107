/*
 * Writes measurement results to semicolon-separated UTF-8 CSV files in the application's documents
 * folder, creating that folder first if needed. Each save method writes a block of header
 * key;value lines, two blank lines, a column header line and then one line per sample. File names
 * combine the UID, the mode and the current time to the second. Any exception while opening or
 * writing the file returns false instead of propagating.
 */
using System;
using System.IO;
using System.Text;

using microsensys.DevTools;

namespace TELID280_3Da_EvalTool
{
    class LogWriter
    {
        /// <summary>
        /// Each axis array that has any values becomes a column, and _logTimes sets the number of
        /// rows. Values are written in order, so every non-empty axis array needs the same length
        /// as _logTimes for its values to stay under the right header.
        /// </summary>
        public static bool SaveLog_Transient(string _uid, int _readerID, string[] _logTimes, string[] _logX, string[] _logY, string[] _logZ, string[] _logR, string[] _logT, int _numSamples, double _realSampleRate_Hz, int _measRange_g)
        {
            string l_AppFolderPath = Folder.SpecialFolders.getMicrosensysDocumentsFolder(MainWindow.APP_NAME);
            // The folder is created outside the try block, so an exception here reaches the caller
            // instead of becoming false.
            if (!Folder.Exists(l_AppFolderPath)) { Folder.Create(l_AppFolderPath); }
            DateTime now = DateTime.Now;
            // The name has a resolution of one second, and FileMode.Create below overwrites an
            // existing file. A second save for the same UID in the same second therefore replaces
            // the first file.
            string l_FilePath = String.Format("{0}_Transient_{1}.csv", _uid, now.ToString("yyyy_MM_dd_HH_mm_ss"));

            try
            {
                using (StreamWriter sw = new StreamWriter(File.Open(l_AppFolderPath + l_FilePath, FileMode.Create), Encoding.UTF8))
                {
                    sw.WriteLine("Software Name;" + MainWindow.APP_NAME);
                    sw.WriteLine("Version;" + MainWindow.APP_VERSION);
                    sw.WriteLine("Generated;" + now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.WriteLine("Reader-ID;" + _readerID);
                    sw.WriteLine("");
                    sw.WriteLine(String.Format("UID;{0}", _uid));
                    sw.WriteLine("Meas.-Mode;Transient");
                    // This is the count the caller passes in; it is not taken from the array
                    // lengths.
                    sw.WriteLine("Num samples;" + _numSamples);
                    sw.WriteLine("Sample rate (Hz);" + _realSampleRate_Hz);
                    // The ± sign is written correctly because the writer uses UTF-8.
                    sw.WriteLine(String.Format("Range (g);±{0}", _measRange_g));
                    sw.WriteLine("");
                    sw.WriteLine("");

                    sw.Write("Time from Start (ms)");
                    if (_logX.Length > 0) { sw.Write(";X Axis (mg)"); }
                    if (_logY.Length > 0) { sw.Write(";Y Axis (mg)"); }
                    if (_logZ.Length > 0) { sw.Write(";Z Axis (mg)"); }
                    if (_logR.Length > 0) { sw.Write(";R Axis (mg)"); }
                    if (_logT.Length > 0) { sw.Write(";T Axis (mg)"); }
                    sw.WriteLine("");
                    for (int x = 0; x < _logTimes.Length; x++)
                    {
                        sw.Write(_logTimes[x]);
                        // The bounds check skips a missing value. With 3 times, 3 X values and 2 Y
                        // values, the last row is just "t;x".
                        if (x < _logX.Length) { sw.Write(";" + _logX[x]); }
                        if (x < _logY.Length) { sw.Write(";" + _logY[x]); }
                        if (x < _logZ.Length) { sw.Write(";" + _logZ[x]); }
                        if (x < _logR.Length) { sw.Write(";" + _logR[x]); }
                        if (x < _logT.Length) { sw.Write(";" + _logT[x]); }
                        sw.WriteLine("");
                    }
                }
            }
            catch { return false; }
            // Returning here, after the using block has disposed the writer, means all data has
            // been flushed.
            return true;
        }

        public static bool SaveLog_Fft(string _uid, int _readerID, string[] _logFrequencies, string[] _logValues, double _realSampleRate_Hz, int _measRange_g, byte _selectedAxisMask)
        {
            string l_AppFolderPath = Folder.SpecialFolders.getMicrosensysDocumentsFolder(MainWindow.APP_NAME);
            if (!Folder.Exists(l_AppFolderPath)) { Folder.Create(l_AppFolderPath); }
            DateTime now = DateTime.Now;
            string l_FilePath = String.Format("{0}_FFT_{1}.csv", _uid, now.ToString("yyyy_MM_dd_HH_mm_ss"));

            try
            {
                using (StreamWriter sw = new StreamWriter(File.Open(l_AppFolderPath + l_FilePath, FileMode.Create), Encoding.UTF8))
                {
                    sw.WriteLine("Software Name;" + MainWindow.APP_NAME);
                    sw.WriteLine("Version;" + MainWindow.APP_VERSION);
                    sw.WriteLine("Generated;" + now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.WriteLine("Reader-ID;" + _readerID);
                    sw.WriteLine("");
                    sw.WriteLine(String.Format("UID;{0}", _uid));
                    sw.WriteLine("Meas.-Mode;FFT");
                    sw.WriteLine("Sample rate (Hz);" + _realSampleRate_Hz);
                    sw.WriteLine(String.Format("Range (g);±{0}", _measRange_g));
                    // The lowest set bit picks the axis, so a mask of 0x06 writes "Axis;Y". A mask
                    // with none of the low five bits set writes no Axis line.
                    if ((_selectedAxisMask & 0x01) != 0) { sw.WriteLine("Axis;X"); }
                    else if ((_selectedAxisMask & 0x02) != 0) { sw.WriteLine("Axis;Y"); }
                    else if ((_selectedAxisMask & 0x04) != 0) { sw.WriteLine("Axis;Z"); }
                    else if ((_selectedAxisMask & 0x08) != 0) { sw.WriteLine("Axis;R"); }
                    else if ((_selectedAxisMask & 0x10) != 0) { sw.WriteLine("Axis;T"); }
                    sw.WriteLine("");
                    sw.WriteLine("");

                    sw.WriteLine("Frequency (Hz);Amplitude (mg)");
                    // _logFrequencies sets the number of rows. A frequency with no matching
                    // amplitude is written alone on its line.
                    for (int x = 0; x < _logFrequencies.Length; x++)
                    {
                        sw.Write(_logFrequencies[x]);
                        if (x < _logValues.Length) { sw.Write(";" + _logValues[x]); }
                        sw.WriteLine("");
                    }
                }
            }
            catch { return false; }
            return true;
        }
    }
}
