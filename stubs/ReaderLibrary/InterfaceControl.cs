// Stand-in for the reader library (namespace microsensys.DevTools.Communication.InterfaceControl):
// written from the evaluation tool's calls, not the maker's code. It talks to no hardware: it acts
// as a reader whose field holds no tag. See README.md.
using System;
using System.Collections.Generic;
using System.Threading;
using microsensys.DevTools.Communication.Protocols;

namespace microsensys.DevTools.Communication.InterfaceControl
{
    /// <summary>
    /// Runs command lists on one worker thread and reports each command's result by events.
    /// </summary>
    public class InterfaceControl : IDisposable
    {
        public delegate void ReaderInformationEventHandler(object sender, ReaderInformationEventArgs e);
        public delegate void PreCommandSendEventHandler(Command _cmd);
        public delegate void CommandResultEventHandler(object sender, CommandResultEventArgs e);

        public event ReaderInformationEventHandler ReaderInformationChanged;
        public event PreCommandSendEventHandler PreCommandExecute;
        public event CommandResultEventHandler CommandResultChanged;

        /// <summary>
        /// Result of a tag command: no tag answered.
        /// </summary>
        private const int ResultNoTag = 0x01;

        private readonly Queue<Command> m_Queue = new Queue<Command>();
        private bool m_Running;

        /// <summary>
        /// The stand-in opens no port, so the settings are not used.
        /// </summary>
        public InterfaceControl(ReaderConnectionSettings _settings)
        {
        }

        public bool IsBTDevice
        {
            get { return false; }
        }

        public bool OpenPort()
        {
            return true;
        }

        /// <summary>
        /// Starts the worker thread; the flag is not used by the stand-in.
        /// </summary>
        public void StartCommunicationThread(bool _autoConnect)
        {
            m_Running = true;
            Thread l_Thread = new Thread(Run);
            l_Thread.IsBackground = true;
            l_Thread.Start();
        }

        /// <summary>
        /// Replaces whatever is still queued with the given commands.
        /// </summary>
        public void StartSendingCommands(List<Command> _commands)
        {
            lock (m_Queue)
            {
                m_Queue.Clear();
                foreach (Command cmd in _commands)
                {
                    m_Queue.Enqueue(cmd);
                }
                Monitor.PulseAll(m_Queue);
            }
        }

        public void CancelOperation()
        {
            lock (m_Queue)
            {
                m_Queue.Clear();
            }
        }

        public void Dispose()
        {
            lock (m_Queue)
            {
                m_Running = false;
                m_Queue.Clear();
                Monitor.PulseAll(m_Queue);
            }
        }

        public byte[] get3000Command(byte _cmd, byte[] _data)
        {
            return Frame.Build(Frame.Protocol3000, new byte[] { _cmd }, _data);
        }

        public byte[] getv4Command(byte _address, byte _cmd, byte[] _params)
        {
            return Frame.Build(Frame.ProtocolV4, new byte[] { _address, _cmd }, _params);
        }

        private void Run()
        {
            ReaderInformationChanged?.Invoke(this, new ReaderInformationEventArgs(ReaderState.InformationValid, 0));
            while (true)
            {
                Command l_Cmd;
                lock (m_Queue)
                {
                    while (m_Running && m_Queue.Count == 0)
                    {
                        Monitor.Wait(m_Queue);
                    }
                    if (!m_Running) return;
                    l_Cmd = m_Queue.Dequeue();
                }
                Execute(l_Cmd);
            }
        }

        private void Execute(Command _cmd)
        {
            PreCommandExecute?.Invoke(_cmd);
            if (_cmd.Wait != null)
            {
                Thread.Sleep(_cmd.Wait.WaitTime_ms);
            }
            // Search (0x20) and transparent (0x7D) frames go to the tag, which is not there.
            bool l_IsTagCommand = _cmd.Bytes.Count >= 2 && _cmd.Bytes[0] == Frame.Protocol3000 && (_cmd.Bytes[1] == 0x20 || _cmd.Bytes[1] == 0x7D);
            CommandResultChanged?.Invoke(this, new CommandResultEventArgs(_cmd.Name, l_IsTagCommand ? ResultNoTag : 0, new List<byte>()));
        }
    }
}
