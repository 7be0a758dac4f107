using microsensys.DevTools.Converter;
using System;
using System.Collections.Generic;

namespace TELID280_3Da_EvalTool.HelperTELID
{
    /// <summary>
    /// Collects the profile-selection data from the tag. The UID, profile-name and profile-data
    /// bytes arrive in pieces and are appended to separate buffers.
    /// </summary>
    public class ProfileSelection
    {
        private Byte m_MeasurementMode = 0;
        private Byte m_SelectedProfileIndex = 0;
        /// <summary>
        /// Readonly, and created in the parameterless constructor. The parsing constructor chains
        /// to that constructor, so the lists are never null afterwards.
        /// </summary>
        private readonly List<Byte> m_UidBytes = null;
        private readonly List<Byte> m_ProfileNamesBytes = null;
        private readonly List<Byte> m_ProfileBytes = null;
                
        /// <summary>
        /// Basic constructor
        /// </summary>
        public ProfileSelection()
        {
            m_UidBytes = new List<byte>();
            m_ProfileNamesBytes = new List<byte>();
            m_ProfileBytes = new List<byte>();
        }

        /// <summary>
        /// Parses the the given request bytes and sets the correspondent values for the profile selection
        /// </summary>
        /// <param name="_profileSelectionBytes"></param>
        public ProfileSelection(Byte[] _profileSelectionBytes) : this()
        {
            if (_profileSelectionBytes == null) throw new ArgumentNullException();
            // Only bytes 2 and 3 are used: the measurement mode and the selected profile index.
            if (_profileSelectionBytes.Length < 4) throw new ArgumentException("Not enough bytes!");
            m_MeasurementMode = _profileSelectionBytes[2];
            m_SelectedProfileIndex = _profileSelectionBytes[3];
        }

        /// <summary>
        /// Returns the MSS UID (UID of TELID) if available; otherwise or if it's not valid it returns null
        /// </summary>
        public String MssUid 
        {
            get 
            {
                // Uses only the first 16 UID bytes. Any bytes appended after them are ignored
                // here.
                if (m_UidBytes.Count >= 16)
                {
                    String _tempUidString = ASCII.FromByteArray(m_UidBytes.GetRange(0, 16).ToArray());
                    // A 16-byte value without this prefix gives null rather than the decoded
                    // string.
                    if (_tempUidString.StartsWith("25SQCMICS")) return _tempUidString;
                    // MssUidString is not valid (could be the UID of the connected module)
                    else return null;
                }
                else 
                {
                    // MssUidString is not available
                    return null;
                }
            } 
        }

        /// <summary>
        /// Returns the selected measurement mode (byte value)
        /// </summary>
        public Int32 SelectedMode
        {
            get 
            {
                // Widened from a byte, so the value is always 0 to 255.
                return m_MeasurementMode;
            }
        }

        /// <summary>
        /// Returns the index of the selected profile
        /// </summary>
        public Int32 SelectedProfileIndex
        {
            get
            {
                return m_SelectedProfileIndex;
            }
        }

        /// <summary>
        /// Returns true if pass word security is set
        /// </summary>
        public bool IsPasswordSecured { get; internal set; }
        
        /// <summary>
        /// Returns the total bytes to read according to what has been received
        /// </summary>
        public Int32 TotalToRead
        {
            get
            {
                // Once any name bytes have arrived, the expected total drops from 208 to 24.
                if (m_ProfileNamesBytes.Count > 0)
                {
                    return 24;
                }
                else
                {
                    return 208;
                }
            }
        }

        /// <summary>
        /// Return the number of bytes read so far
        /// </summary>
        public Int32 BytesRead
        {
            get
            {
                // This is the sum of all three buffers, so it can be compared against TotalToRead.
                return m_UidBytes.Count + m_ProfileNamesBytes.Count + m_ProfileBytes.Count;
            }
        }

        internal void Set_PasswordSecured()
        {
            IsPasswordSecured = true;
        }

        /// <summary>
        /// Appends the given bytes to the UID bytes
        /// </summary>
        /// <param name="_mssUidBytes"></param>
        internal void AddMssUidBytes(Byte[] _mssUidBytes)
        {
            if(_mssUidBytes != null) m_UidBytes.AddRange(_mssUidBytes);
        }

        /// <summary>
        /// Sets the measurement mode and selected profile index from the given profile selection bytes
        /// </summary>
        /// <param name="_profileSelectionBytes"></param>
        internal void AddProfileSelectionBytes(Byte[] _profileSelectionBytes)
        {
            // There is no length check here. Callers must pass at least 4 bytes, or an
            // IndexOutOfRangeException is thrown.
            m_MeasurementMode = _profileSelectionBytes[2];
            m_SelectedProfileIndex = _profileSelectionBytes[3];
        }

        /// <summary>
        /// Appends the given bytes to the profile names bytes
        /// </summary>
        /// <param name="_profileNamesBytes"></param>
        internal void AddProfileNamesBytes(Byte[] _profileNamesBytes)
        {
            if (_profileNamesBytes != null) m_ProfileNamesBytes.AddRange(_profileNamesBytes);
        }

        /// <summary>
        /// Appends the given bytes to profile data bytes
        /// </summary>
        /// <param name="_profileBytes"></param>
        internal void AddProfileDataBytes(Byte[] _profileBytes)
        {
            if (_profileBytes != null) m_ProfileBytes.AddRange(_profileBytes);
        }

        /// <summary>
        /// Returns an array with the strings available in profile names bytes (currently buffered if any)
        /// 
        /// returns null if profile data bytes have already been received
        /// 
        /// </summary>
        internal String[] GetProfileNames()
        {
            // Returns null as soon as any profile data has been appended, even if name bytes are
            // buffered.
            if (m_ProfileBytes.Count > 0) return null;
            
            // Works on a copy, so the buffered name bytes stay intact for later calls.
            List<Byte> _tempListBytes = new List<byte>();
            _tempListBytes.AddRange(m_ProfileNamesBytes.ToArray());
            
            List<String> _names = new List<String>();
            // Names are fixed 16-byte slices. Trailing bytes that make less than 16 are dropped,
            // and with no name bytes the result is an empty array.
            while (_tempListBytes.Count > 0)
            {
                if (_tempListBytes.Count >= 16)
                {
                    _names.Add(ASCII.FromByteArray(_tempListBytes.GetRange(0, 16).ToArray()));
                    _tempListBytes.RemoveRange(0, 16);
                }
                else
                {
                    // we just break the loop because there is no more bytes to read..
                    _tempListBytes.Clear();
                }
            }
            return _names.ToArray();
        }

        /// <summary>
        /// Returns an array with the ProfileParameters available in profile bytes (currently buffered if any)
        /// 
        /// returns null if no profile bytes are available
        /// </summary>
        internal ProfileParameters[] GetProfiles()
        {
            if (m_ProfileBytes.Count > 0)
            {
                List<Byte> _tempListBytes = new List<byte>();
                _tempListBytes.AddRange(m_ProfileBytes.ToArray());

                List<ProfileParameters> _profilesParameters = new List<ProfileParameters>();
                while (_tempListBytes.Count > 0)
                {
                    // Profile records are 48 bytes each. A trailing partial record is dropped
                    // rather than parsed, because the parser would reject fewer than 32 bytes.
                    if (_tempListBytes.Count >= 48)
                    {
                        _profilesParameters.Add(new ProfileParameters(_tempListBytes.GetRange(0, 48).ToArray()));
                        _tempListBytes.RemoveRange(0, 48);
                    }
                    else
                    {
                        // we just break the loop because there is no more bytes to read..
                        _tempListBytes.Clear();
                    }
                }
                return _profilesParameters.ToArray();
            }
            // Returns null, not an empty array, when no profile data has been received.
            return null;
        }
    }
}
