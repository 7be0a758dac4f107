// Stand-in for the reader library (namespace microsensys.DevTools): written from the evaluation
// tool's calls, not the maker's code. See README.md.
using System;
using System.Diagnostics;
using System.IO;

namespace microsensys.DevTools
{
    /// <summary>
    /// Directory helpers and the documents folder in which the tools keep their files.
    /// </summary>
    public static class Folder
    {
        public static bool Exists(string _path)
        {
            return Directory.Exists(_path);
        }

        public static void Create(string _path)
        {
            Directory.CreateDirectory(_path);
        }

        public static class SpecialFolders
        {
            /// <summary>
            /// Returns Documents/microsensys/_appName, ending in a directory separator so that a
            /// file name can be appended directly.
            /// </summary>
            public static string getMicrosensysDocumentsFolder(string _appName)
            {
                string l_Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "microsensys", _appName);
                if (!l_Path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    l_Path += Path.DirectorySeparatorChar;
                }
                return l_Path;
            }
        }
    }

    /// <summary>
    /// Writes timestamped lines to System.Diagnostics.Trace.
    /// </summary>
    public static class Tracer
    {
        private static string m_AppName = "";

        public static void Initialize(string _appName)
        {
            m_AppName = _appName;
            WriteLine("Trace started");
        }

        public static void WriteLine(string _text)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, m_AppName, _text));
        }

        public static void WriteCMD_Result(byte _result, string _operationName)
        {
            WriteLine(string.Format("{0}: result 0x{1:X2}", _operationName, _result));
        }
    }

    public static class Platform
    {
        /// <summary>
        /// False: this is not the maker's own machine.
        /// </summary>
        public static bool IsMSSComputer
        {
            get { return false; }
        }
    }
}
