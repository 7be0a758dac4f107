// Stand-in for the reader library (namespace microsensys.DevTools.Communication.Protocols): written
// from the evaluation tool's calls, not the maker's code. The frames and codes are this stand-in's
// own, not the device's. See README.md.
namespace microsensys.DevTools.Communication.Protocols
{
    /// <summary>
    /// Frame of the stand-in: [protocol, header bytes..., payload length, payload...].
    /// </summary>
    internal static class Frame
    {
        internal const byte Protocol3000 = 0x30;
        internal const byte ProtocolV4 = 0x40;

        internal static byte[] Build(byte _protocol, byte[] _header, byte[] _payload)
        {
            if (_payload == null) _payload = new byte[0];
            byte[] l_Frame = new byte[2 + _header.Length + _payload.Length];
            l_Frame[0] = _protocol;
            _header.CopyTo(l_Frame, 1);
            l_Frame[1 + _header.Length] = (byte)_payload.Length;
            _payload.CopyTo(l_Frame, 2 + _header.Length);
            return l_Frame;
        }
    }

    public static class iIDv4
    {
        public static class Reader_CMDs
        {
            public const byte Display = 0x01;
            public const byte StopScript = 0x02;
        }

        public static class StdParams
        {
            public static readonly byte[] SET = { 0x01 };
        }
    }

    public static class iID3000Pro
    {
        public static class CMDs
        {
            private const byte SetAutoOffCode = 0xA1;
            private const byte ReadReaderIdCode = 0xA2;

            public static byte[] Reader_SetAutoOff(byte _time, bool _isBTDevice)
            {
                return Frame.Build(Frame.Protocol3000, new byte[] { SetAutoOffCode }, new byte[] { _time, (byte)(_isBTDevice ? 1 : 0) });
            }

            public static byte[] Reader_ReadReaderID(bool _isBTDevice)
            {
                return Frame.Build(Frame.Protocol3000, new byte[] { ReadReaderIdCode }, new byte[] { (byte)(_isBTDevice ? 1 : 0) });
            }
        }
    }
}
