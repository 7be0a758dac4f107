// Stand-in for the reader library (namespace microsensys.DevTools.Communication): written from the
// evaluation tool's calls, not the maker's code. See README.md.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace microsensys.DevTools.Communication
{
    /// <summary>
    /// Port and interface of the reader, saved as plain XML in the tools' documents folder.
    /// </summary>
    public class ReaderConnectionSettings
    {
        public int PortType { get; set; }
        public int InterfaceType { get; set; }

        public static bool ExistReaderConnectionSettings()
        {
            return File.Exists(GetFilePath());
        }

        public static ReaderConnectionSettings Load()
        {
            using (FileStream l_Stream = File.OpenRead(GetFilePath()))
            {
                return (ReaderConnectionSettings)new XmlSerializer(typeof(ReaderConnectionSettings)).Deserialize(l_Stream);
            }
        }

        private static string GetFilePath()
        {
            return Folder.SpecialFolders.getMicrosensysDocumentsFolder("") + "ReaderConnectionSettings.xml";
        }
    }

    public enum ReaderState
    {
        InformationValid
    }

    public class ReaderInformationEventArgs
    {
        public ReaderInformationEventArgs(ReaderState _readerState, int _readerID)
        {
            readerState = _readerState;
            readerIDAsInteger = _readerID;
        }

        public ReaderState readerState { get; private set; }
        public int readerIDAsInteger { get; private set; }
    }

    public class CommandResultEventArgs
    {
        public CommandResultEventArgs(string _operationName, int _result, List<byte> _data)
        {
            OperationName = _operationName;
            Result = _result;
            Data = _data;
        }

        /// <summary>
        /// The Name of the command that was run.
        /// </summary>
        public string OperationName { get; private set; }
        /// <summary>
        /// 0 on success.
        /// </summary>
        public int Result { get; private set; }
        public List<byte> Data { get; private set; }
    }

    /// <summary>
    /// A named entry of a command list: a frame to send, a wait, or (with neither) a marker whose
    /// result only tells that every entry before it has run.
    /// </summary>
    public class Command
    {
        public Command(string _name) : this(_name, null, null, null)
        {
        }

        public Command(string _name, byte[] _bytes) : this(_name, _bytes, null, null)
        {
        }

        public Command(string _name, CommandInfo.BaseWait _wait) : this(_name, null, _wait, null)
        {
        }

        public Command(string _name, byte[] _bytes, CommandInfo.BaseWait _wait, CommandInfo.ErrorHandling _errorHandling)
        {
            Name = _name;
            Bytes = (_bytes != null) ? new List<byte>(_bytes) : new List<byte>();
            Wait = _wait;
        }

        public string Name { get; private set; }
        public List<byte> Bytes { get; private set; }
        internal CommandInfo.BaseWait Wait { get; private set; }
    }

    public static class CommandInfo
    {
        public abstract class BaseWait
        {
            internal abstract int WaitTime_ms { get; }
        }

        public class FixedWaitTime : BaseWait
        {
            private readonly int m_WaitTime_ms;

            public FixedWaitTime(int _waitTime_ms)
            {
                m_WaitTime_ms = _waitTime_ms;
            }

            internal override int WaitTime_ms
            {
                get { return m_WaitTime_ms; }
            }
        }

        /// <summary>
        /// The stand-in runs every command once and does not act on these flags.
        /// </summary>
        public class ErrorHandling
        {
            public ErrorHandling(bool _stopOnError, bool _reportError)
            {
            }

            public ErrorHandling(bool _stopOnError, bool _reportError, bool _repeatOnError)
            {
            }
        }
    }
}
