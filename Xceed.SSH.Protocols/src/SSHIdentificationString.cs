/*
 * Builds and parses the SSH identification line: protocol ID, protocol version, software version,
 * optional comments after a space, then an end of line. SSHIdentificationString keeps each part in
 * its own 255-byte buffer with its trailing "-" or leading space, puts in defaults for empty
 * values, and joins the parts after checking the 255-byte limit. SSHIdentificationStringByteReader
 * is fed one byte at a time, either directly or through the stream and array helpers, and steps
 * through hunting for "SSH-", then protocol version, software version and comments. An end of line
 * reached after the protocol version's "-" ends it. Lines that end earlier, or that fill the
 * buffer, are dropped and the hunt restarts, so text lines sent before the identification are
 * skipped. ToSSHIdentificationString passes the parsed parts into the builder, whose setters apply
 * their defaults again.
 */
using System;
using System.Text;

using Xceed.SSH.Core;

namespace Xceed.SSH.Protocols
{
	/// <summary>
	/// Builder for an outgoing identification line; every part can be set independently, and the
	/// joined line is rebuilt on each read of RawIDString, GetRawIDString or WriteTo.
	/// </summary>
	public class SSHIdentificationString
	{
		public const string DefaultProtocolIDString = "SSH";
		/// <summary>
		/// The "Full" constants end with the separator; the setters strip their last character to
		/// get the default value, so "SSH-" yields the default "SSH".
		/// </summary>
		public const string DefaultProtocolIDStringFull = "SSH-";
		public const string DefaultProtocolVersionString = "2.0";
		public const string DefaultProtocolVersionStringFull = "2.0-";
		public const string DefaultSoftwareVersionString = "Xceed.SSH.NET_7.2.25102.57750";
		/// <summary>
		/// An empty comments default means no comment part, not even the leading space, is emitted.
		/// </summary>
		public const string DefaultCommentsString = "";

		public const string EOLString = "\r\n";
		/// <summary>
		/// CR LF as bytes, copied after the comments; EOLStringRawLength below must stay equal to
		/// this array's length.
		/// </summary>
		public static readonly byte[] EOLStringRaw = new byte[] { 0xD, 0xA };
		public const int EOLStringRawLength = 2;
        public const string SeparatorString = "-";
        public const char SeparatorChar = '-';
        public const char CommentPrefixChar = ' ';
        public const byte SeparatorByte = (byte)SeparatorChar;
        public const byte CommentPrefixByte = (byte)CommentPrefixChar;
        public const char ShortEOL = '\n';

        /// <summary>
        /// The reader matches incoming bytes against LongEOL character by character, so it doubles
        /// as the CR LF pattern.
        /// </summary>
        public static readonly string EOL = SSHIdentificationString.EOLString;
        public static readonly string LongEOL = EOL;

        /// <summary>
        /// Expands to "SSH-", "2.0", "-", the default software version and CR LF, the same line a
        /// new instance produces with defaults.
        /// </summary>
        public const string DefaultIdentificationString =
            DefaultProtocolIDStringFull + DefaultProtocolVersionString + SeparatorString + DefaultSoftwareVersionString + EOLString;

        /// <summary>
        /// Upper bound for the whole line including CR LF, and also the size of each part buffer
        /// and of the reader's buffers.
        /// </summary>
        public const int MaxIDStringLength = 255;

        #region Private members

        /// <summary>
        /// Each raw buffer holds the part as sent on the wire; the matching length counts the
        /// trailing separator for the protocol ID and version, and the leading space for comments.
        /// </summary>
        private byte[] m_protocolIDRaw;
        private int m_protocolIDRawLength;

        private byte[] m_protocolVersionRaw;
        private int m_protocolVersionRawLength;

        private byte[] m_softwareVersionRaw;
        private int m_softwareVersionRawLength;

        /// <summary>
        /// Byte 0 of this buffer is reserved for the space that separates comments from the
        /// software version.
        /// </summary>
        private byte[] m_commentsRaw;
        private int m_commentsRawLength;

        public enum ReaderState
        {
            HuntProtocolID = 0,
            ExtractProtocolVersion = 1,
            ExtractSoftwareVersion = 2,
            ExtractComments = 3,
            Ended = 4
        }

        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// Setting each part to null makes every setter fall back to its default, so a new instance
        /// is immediately a complete identification line.
        /// </summary>
        public SSHIdentificationString()
        {
            m_protocolIDRaw = new byte[MaxIDStringLength];
            m_protocolVersionRaw = new byte[MaxIDStringLength];
            m_softwareVersionRaw = new byte[MaxIDStringLength];
            m_commentsRaw = new byte[MaxIDStringLength];

            this.ProtocolID = null;
            this.ProtocolVersion = null;
            this.SoftwareVersion = null;
            this.Comments = null;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Decodes the full raw line, CR LF included, as UTF-8 because the comments are stored as
        /// UTF-8.
        /// </summary>
        public string IDString
        {
            get
            {
                byte[] raw = RawIDString;
                return Encoding.UTF8.GetString(raw);
            }
        }

        /// <summary>
        /// Same bytes as GetRawIDString(true): the four part buffers back to back, then CR LF.
        /// </summary>
        public byte[] RawIDString
        {
            get
            {
                byte[] idString;
                Int32 rawIndex = 0;
                Int32 rawLength;

                // Length check with throwing enabled, so a line over 255 bytes raises
                // SSHTransportLayerException instead of producing an array.
                idString = new byte[this.ValidateIDStringLength(true)];

                // ProtocolID
                rawIndex = 0;
                rawLength = m_protocolIDRawLength;
                System.Buffer.BlockCopy(m_protocolIDRaw, 0, idString, rawIndex, rawLength);

                // ProtocolVersion
                rawIndex += rawLength;
                rawLength = m_protocolVersionRawLength;
                System.Buffer.BlockCopy(m_protocolVersionRaw, 0, idString, rawIndex, rawLength);

                // SoftwareVersion
                rawIndex += rawLength;
                rawLength = m_softwareVersionRawLength;
                System.Buffer.BlockCopy(m_softwareVersionRaw, 0, idString, rawIndex, rawLength);

                // Comments
                rawIndex += rawLength;
                rawLength = m_commentsRawLength;
                System.Buffer.BlockCopy(m_commentsRaw, 0, idString, rawIndex, rawLength);

                // EOL
                rawIndex += rawLength;
                rawLength = SSHIdentificationString.EOLStringRawLength;
                System.Buffer.BlockCopy(SSHIdentificationString.EOLStringRaw, 0, idString, rawIndex, rawLength);

                rawIndex += rawLength;

                return idString;
            }
        }

        /// <summary>
        /// Getter decodes all but the last stored byte, which is the "-" separator added by the
        /// setter.
        /// </summary>
        public string ProtocolID
        {
            get
            {
                return Encoding.ASCII.GetString(m_protocolIDRaw, 0, m_protocolIDRawLength - 1);
            }
            set
            {
                String defaultValue = DefaultProtocolIDStringFull.Substring(0, DefaultProtocolIDStringFull.Length - 1);
                // Example: setting "SSH" stores 'S','S','H','-' with length 4; the getter then
                // returns "SSH" again.
                m_protocolIDRawLength = this.SetASCIIRawData(value, defaultValue, m_protocolIDRaw, 0, SSHIdentificationString.SeparatorByte);
            }
        }

        /// <summary>
        /// Unlike ProtocolID, this copy keeps the trailing "-".
        /// </summary>
        public byte[] RawProtocolID
        {
            get
            {
                Byte[] rawProtocolID = new byte[m_protocolIDRawLength];

                System.Buffer.BlockCopy(m_protocolIDRaw, 0, rawProtocolID, 0, rawProtocolID.Length);

                return rawProtocolID;
            }
        }

        public string ProtocolVersion
        {
            get
            {
                return Encoding.ASCII.GetString(m_protocolVersionRaw, 0, m_protocolVersionRawLength - 1);
            }
            set
            {
                // Default resolves to "2.0"; setting "2.0" stores "2.0-" with length 4.
                String defaultValue = DefaultProtocolVersionStringFull.Substring(0, DefaultProtocolVersionStringFull.Length - 1);
                m_protocolVersionRawLength = this.SetASCIIRawData(value, defaultValue, m_protocolVersionRaw, 0, SSHIdentificationString.SeparatorByte);
            }
        }

        /// <summary>
        /// Includes the trailing "-" separator.
        /// </summary>
        public byte[] RawProtocolVersion
        {
            get
            {
                Byte[] rawProtocolVersion = new byte[m_protocolVersionRawLength];

                System.Buffer.BlockCopy(m_protocolVersionRaw, 0, rawProtocolVersion, 0, rawProtocolVersion.Length);

                return rawProtocolVersion;
            }
        }

        public string SoftwareVersion
        {
            get
            {
                // No length adjustment here because the software version is stored without a
                // separator.
                return Encoding.ASCII.GetString(m_softwareVersionRaw, 0, m_softwareVersionRawLength);
            }
            set
            {
                String defaultValue = DefaultSoftwareVersionString;
                // A separator of -1 tells SetASCIIRawData to append nothing.
                m_softwareVersionRawLength = this.SetASCIIRawData(value, defaultValue, m_softwareVersionRaw, 0, -1);
            }
        }

        public byte[] RawSoftwareVersion
        {
            get
            {
                Byte[] rawSoftwareVersion = new byte[m_softwareVersionRawLength];

                System.Buffer.BlockCopy(m_softwareVersionRaw, 0, rawSoftwareVersion, 0, rawSoftwareVersion.Length);

                return rawSoftwareVersion;
            }
        }

        public string Comments
        {
            get
            {
                String comments;

                // Skips byte 0, the space prefix, and decodes only the comment bytes after it.
                if ((m_commentsRawLength) > 0)
                    comments = Encoding.ASCII.GetString(m_commentsRaw, 1, m_commentsRawLength - 1);
                else
                    comments = String.Empty;

                return comments;
            }
            set
            {
                String defaultValue = DefaultCommentsString;
                // The prefix is written first; SetUTF8RawData fills from offset 1 onwards.
                m_commentsRaw[0] = SSHIdentificationString.CommentPrefixByte;
                m_commentsRawLength = this.SetUTF8RawData(value, defaultValue, m_commentsRaw, 1, -1);

                // The prefix is counted only when comment bytes were written; empty input gives
                // length 0, so no trailing space reaches the line.
                if (m_commentsRawLength > 0)
                    m_commentsRawLength++;
            }
        }

        public byte[] RawComments
        {
            get
            {
                // Math.Max keeps the array size at zero when there are no comments, where length -
                // 1 would be -1.
                Byte[] rawComments = new byte[Math.Max(0, m_commentsRawLength - 1)];

                System.Buffer.BlockCopy(m_commentsRaw, 1, rawComments, 0, rawComments.Length);

                return rawComments;
            }
        }

        /// <summary>
        /// Always reports CR LF, the only end of line this class writes.
        /// </summary>
        public string EndOfLine
        {
            get
            {
                return SSHIdentificationString.LongEOL;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Joins the parts the same way as RawIDString, but can leave out CR LF, which the length
        /// passed to the array allocation also excludes.
        /// </summary>
        public byte[] GetRawIDString(bool includeEol)
        {
            Byte[] idString;
            Int32 rawIndex = 0;
            Int32 rawLength;

            // The array is sized exactly to the summed part lengths; over 255 bytes this throws
            // before anything is copied.
            idString = new byte[this.ValidateIDStringLength(includeEol, true)];

            // ProtocolID
            rawIndex = 0;
            rawLength = m_protocolIDRawLength;
            System.Buffer.BlockCopy(m_protocolIDRaw, 0, idString, rawIndex, rawLength);

            // ProtocolVersion
            rawIndex += rawLength;
            rawLength = m_protocolVersionRawLength;
            System.Buffer.BlockCopy(m_protocolVersionRaw, 0, idString, rawIndex, rawLength);

            // SoftwareVersion
            rawIndex += rawLength;
            rawLength = m_softwareVersionRawLength;
            System.Buffer.BlockCopy(m_softwareVersionRaw, 0, idString, rawIndex, rawLength);

            // Comments
            rawIndex += rawLength;
            rawLength = m_commentsRawLength;
            System.Buffer.BlockCopy(m_commentsRaw, 0, idString, rawIndex, rawLength);

            // EOL
            if (includeEol == true)
            {
                // The CR LF bytes go right after the comments, at the offset where the comments
                // end.
                rawIndex += rawLength;
                rawLength = SSHIdentificationString.EOLStringRawLength;
                System.Buffer.BlockCopy(SSHIdentificationString.EOLStringRaw, 0, idString, rawIndex, rawLength);

                rawIndex += rawLength;
            }

            return idString;
        }

        public void WriteTo(System.IO.Stream stream)
        {
            this.WriteTo(stream, true);
        }

        /// <summary>
        /// Validates first so an oversize line throws before any byte is written to the stream.
        /// </summary>
        public void WriteTo(System.IO.Stream stream, bool includeEol)
        {
            this.ValidateIDStringLength(includeEol, true);

            Byte[] rawIDString = this.GetRawIDString(includeEol);
            stream.Write(rawIDString, 0, rawIDString.Length);
        }

        /// <summary>
        /// Counts CR LF in the length.
        /// </summary>
        public Int32 ValidateIDStringLength(bool throwException)
        {
            return this.ValidateIDStringLength(true, throwException);
        }

        /// <summary>
        /// Sum of the four stored lengths plus 2 when CR LF is included; with defaults this is 4 +
        /// 4 + software version length + 0 + 2.
        /// </summary>
        public Int32 ValidateIDStringLength(bool includeEol, bool throwException)
        {
            Int32 rawIndex = 0;
            Int32 rawLength = m_protocolIDRawLength
                + m_protocolVersionRawLength
                + m_softwareVersionRawLength
                + m_commentsRawLength;

            if (includeEol == true)
            {
                rawIndex += SSHIdentificationString.EOLStringRawLength;
            }

            rawLength += rawIndex;

            // When throwException is false an oversize length is still returned, leaving the
            // decision to the caller.
            if (rawLength > SSHIdentificationString.MaxIDStringLength)
            {
                if (throwException == true)
                {
                        throw new SSHTransportLayerException( "Attempt to generate a SSH identification string larger than {0} bytes. The length would have been {1} bytes.",
                            SSHIdentificationString.MaxIDStringLength, rawLength );
                }
            }

            return rawLength;
        }

        /// <summary>
        /// Copies at most 254 characters of value, or of defaultValue when value is null or empty,
        /// into raw starting at offset, and returns the stored byte count including an optional
        /// separator.
        /// </summary>
        protected Int32 SetASCIIRawData(String value, String defaultValue, byte[] raw, Int32 offset, Int32 separator)
        {
            if (String.IsNullOrEmpty(value) == true)
                value = defaultValue;

            // One byte is held back so that a separator still fits in the 255-byte buffer.
            int maxLength = MaxIDStringLength - 1; // Take EOL char out

            Int32 rawLength = Math.Min(value.Length, maxLength);
            int i;

            for (i = 0; i < rawLength; i++)
            {
                Char asciiChar = value[i];

                // Only characters 0x20 through 0x7E are written.
                if (SSHIdentificationString.IsASCIIPrintable(asciiChar) == true)
                {
                    raw[offset + i] = (byte)asciiChar;
                }
            }

            // After the loop i equals rawLength, so the separator lands right after the last
            // character and is counted in the returned length.
            if (separator >= 0)
            {
                raw[offset + i] = (byte)separator;
                rawLength++;
            }

            return rawLength;
        }

        /// <summary>
        /// Encodes value, or defaultValue when empty, as UTF-8 at offset; the length is not capped
        /// here, and Encoding.GetBytes throws ArgumentException when the bytes do not fit in raw.
        /// </summary>
        protected Int32 SetUTF8RawData(String value, String defaultValue, byte[] raw, Int32 offset, Int32 separator)
        {
            if (String.IsNullOrEmpty(value) == true)
                value = defaultValue;

            Int32 rawLength = Encoding.UTF8.GetBytes(value, 0, value.Length, raw, offset);

            // The separator is appended only after a non-empty value, so an empty comment stays
            // zero bytes.
            if ((rawLength > 0) && (separator >= 0))
            {
                raw[offset + rawLength] = (byte)separator;
                rawLength++;
            }

            return rawLength;
        }

        /// <summary>
        /// Printable ASCII is space (0x20) through tilde (0x7E).
        /// </summary>
        public static bool IsASCIIPrintable(Char c)
        {
            return ((c >= 0x20) && (c <= 0x7E));
        }

        public static bool IsASCIIPrintable(byte c)
        {
            return ((c >= 0x20) && (c <= 0x7E));
        }

        /// <summary>
        /// Text form without CR LF.
        /// </summary>
        public override string ToString()
        {
            Byte[] rawIDString = this.GetRawIDString(false);
            return Encoding.UTF8.GetString(rawIDString);
        }

        #endregion
	}

	/// <summary>
	/// Incremental parser: each byte goes through ProcessByte, which first checks for an end of
	/// line and then hands the byte to the handler for the current ReaderState.
	/// </summary>
	public class SSHIdentificationStringByteReader
	{
		/// <summary>
		/// ProcessStream writes a diagnostic trace for each byte, so it needs a writer; ProcessByte
		/// and ProcessBytes do not use it.
		/// </summary>
		protected ISSHTraceWriter TraceWriterInternal;

        #region Private members

        /// <summary>
        /// Only SetState, the hit handlers and the state constructor assign this field.
        /// </summary>
        private ReaderState m_state;

		/// <summary>
		/// Stateful decoder: a multi-byte UTF-8 character yields no char until its last byte has
		/// been fed, so partial sequences carry over between ProcessByte calls.
		/// </summary>
		private Decoder m_asciiDecoder;
		private Decoder m_utf8Decoder;
		private Byte[] m_buffer;
		private Char[] m_chars;

		/// <summary>
		/// Every accepted byte of the current candidate line, end of line included;
		/// m_idStringRawIndex is the index of the last byte written, -1 when empty.
		/// </summary>
		private Byte[] m_idStringRaw;
        private Int32 m_idStringRawIndex;

        private StringBuilder m_idString;
		private Int64 m_idStringStartPosition;

        /// <summary>
        /// Index of the last matched character of "SSH-", or -1 when nothing matches yet.
        /// </summary>
        private Int32 m_protocolIDStringIndex;

        private Byte[] m_protocolVersionRaw;
        private Int32 m_protocolVersionRawIndex;
        
        private StringBuilder m_protocolVersion;
		private Int64 m_protocolVersionStartPosition;

        private Byte[] m_softwareVersionRaw;
        private Int32 m_softwareVersionRawIndex;

        private StringBuilder m_softwareVersion;
		private Int64 m_softwareVersionStartPosition;

        private Byte[] m_commentsRaw;
        private Int32 m_commentsRawIndex;

        private StringBuilder m_comments;
		private Int64 m_commentsStartPosition;

        /// <summary>
        /// Index of the last matched character of CR LF.
        /// </summary>
        private Int32 m_eolIndex;
		private Int64 m_eolStartPosition;
		/// <summary>
		/// Null until the line ends; then true for CR LF and false for a bare LF, which
		/// GetRawIDString uses to strip the right number of bytes.
		/// </summary>
		private Nullable<bool> m_longEol;

        public enum ReaderState
        {
            HuntProtocolID = 0,
            ExtractProtocolVersion = 1,
            ExtractSoftwareVersion = 2,
            ExtractComments = 3,
            Ended = 4
        }

        #endregion

        #region Constructors/Destructor

        public SSHIdentificationStringByteReader(ISSHTraceWriter traceWriter)
		{
			this.TraceWriterInternal = traceWriter;

			m_asciiDecoder = Encoding.ASCII.GetDecoder();
			m_utf8Decoder = Encoding.UTF8.GetDecoder();

			//An UTF8 character takes between 1 and 4 bytes.
			m_buffer = new Byte[ 8 ];
			m_chars = new Char[ 8 ];

			m_idStringRaw = new Byte[SSHIdentificationString.MaxIDStringLength];
			m_idString = new StringBuilder( SSHIdentificationString.MaxIDStringLength );

			m_protocolVersion = new StringBuilder( SSHIdentificationString.MaxIDStringLength );
			m_protocolVersionRaw = new Byte[SSHIdentificationString.MaxIDStringLength];

			m_softwareVersion = new StringBuilder( SSHIdentificationString.MaxIDStringLength );
			m_softwareVersionRaw = new Byte[SSHIdentificationString.MaxIDStringLength];

			m_comments = new StringBuilder( SSHIdentificationString.MaxIDStringLength );
			m_commentsRaw = new Byte[SSHIdentificationString.MaxIDStringLength];

			// SetState(HuntProtocolID) puts every index and start position to -1 and clears the
			// text builders.
			this.SetState( ReaderState.HuntProtocolID );
		}

        #endregion

        #region Public properties

		public ReaderState State
		{
			get { return m_state; }
		}

		/// <summary>
		/// Text of the current candidate line as collected so far, including any end of line that
		/// has been read.
		/// </summary>
		public String IDString
		{
			get { return m_idString.ToString(); }
		}

		public Byte[] RawIDString
		{
			get { return this.GetRawIDString( true ); }
		}

		/// <summary>
		/// Position of the 'S' that began the matched "SSH-", or -1 while hunting.
		/// </summary>
		public Int64 IDStringPosition
		{
			get { return m_idStringStartPosition; }
		}

		public String ProtocolID
		{
			get
			{
				// Returns as much of "SSH" as has been matched: index -1 gives "", index 1 gives
				// "SS", and once the "-" is matched the count is capped at 3, giving "SSH".
				int count = Math.Min( m_protocolIDStringIndex + 1, SSHIdentificationString.DefaultProtocolIDString.Length );
				return SSHIdentificationString.DefaultProtocolIDStringFull.Substring( 0, count );
			}
		}

		public Int64 ProtocolIDPosition
		{
			get { return m_idStringStartPosition; }
		}

		public String ProtocolVersion
		{
			get { return m_protocolVersion.ToString(); }
		}

		public Byte[] RawProtocolVersion
		{
			get
            {
                // The raw copy ends with the "-" that closed the version, which the
                // ProtocolVersion text does not include.
                int protocolVersionLength = m_protocolVersionRawIndex + 1;
                byte[] rawProtocolVersion = new byte[protocolVersionLength];

                System.Buffer.BlockCopy(m_protocolVersionRaw, 0, rawProtocolVersion, 0, rawProtocolVersion.Length);

                return rawProtocolVersion;
            }
		}

		public Int64 ProtocolVersionPosition
		{
			get { return m_protocolVersionStartPosition; }
		}

		public String SoftwareVersion
		{
			get { return m_softwareVersion.ToString(); }
		}

		public Byte[] RawSoftwareVersion
        {
            get
            {
                // When comments follow, the raw copy ends with the space that closed the software
                // version.
                int softwareVersionLength = m_softwareVersionRawIndex + 1;
                byte[] rawSoftwareVersion = new byte[softwareVersionLength];

                System.Buffer.BlockCopy(m_softwareVersionRaw, 0, rawSoftwareVersion, 0, rawSoftwareVersion.Length);

                return rawSoftwareVersion;
			}
		}

		public Int64 SoftwareVersionPosition
		{
			get { return m_softwareVersionStartPosition; }
		}

		public String Comments
		{
			get { return m_comments.ToString(); }
		}

		public Byte[] RawComments
        {
            get
            {
                int commentsLength = m_commentsRawIndex + 1;
                byte[] rawComments = new byte[commentsLength];

                System.Buffer.BlockCopy(m_commentsRaw, 0, rawComments, 0, rawComments.Length);

                return rawComments;
            }
		}

		public Int64 CommentsPosition
		{
			get { return m_commentsStartPosition; }
		}

		public String SoftwareVersionAndComments
		{
			// Slices the collected text using stream positions as offsets; for "SSH-2.0-abc\r\n"
			// read at positions 0 to 12, this is Substring(8, 11 - 8) = "abc". It is meaningful
			// only after the end of line has been seen.
			get { return m_idString.ToString( (int)(m_softwareVersionStartPosition - m_idStringStartPosition), (int)(m_eolStartPosition - m_softwareVersionStartPosition) ); }
		}

		public String EndOfLine
		{
			// Returns the part of CR LF matched so far, based on m_eolIndex.
			get { return SSHIdentificationString.LongEOL.Substring( 0, m_eolIndex + 1 ); }
		}

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the byte unchanged while parsing continues, passes negative input (end of data)
        /// straight back, and returns -1 once the line has ended, on this byte or earlier.
        /// </summary>
        public Int32 ProcessByte( Int32 byteRead, Int64 byteReadPosition )
		{
			if( m_state == ReaderState.Ended )
				return -1;

			if( byteRead < 0 )
				return byteRead;

			byte rawCharacter = (byte)byteRead;

			m_buffer[ 0 ] = rawCharacter;
			Char utf8Character;

			// Flush is false so that a partial UTF-8 sequence stays buffered in the decoder; until
			// a character completes, the UTF-8 view of the byte is '\0'.
			if( m_utf8Decoder.GetChars( m_buffer, 0, 1, m_chars, 0, false ) > 0 )
				utf8Character = m_chars[ 0 ];
			else
				utf8Character = (Char)'\0';

			// The ASCII view keeps only the low 7 bits, so bytes 0x8D and 0x0D both compare equal
			// to CR here.
			Char asciiCharacter = (Char)(byteRead & 0x7F);

			// End-of-line tracking goes first; a byte it consumes never reaches the state
			// handlers, which is why a CR before LF does not end the software version.
			if( !this.MonitorEndOfLine( utf8Character, asciiCharacter, rawCharacter, byteReadPosition ) )
			{
				switch( m_state )
				{
					case ReaderState.HuntProtocolID:
						this.HuntProtocolID( utf8Character, asciiCharacter, rawCharacter, byteReadPosition );
						break;
					case ReaderState.ExtractProtocolVersion:
						this.ExtractProtocolVersion( utf8Character, asciiCharacter, rawCharacter, byteReadPosition );
						break;
					case ReaderState.ExtractSoftwareVersion:
						this.ExtractSoftwareVersion( utf8Character, asciiCharacter, rawCharacter, byteReadPosition );
						break;
					case ReaderState.ExtractComments:
						this.ExtractComments( utf8Character, asciiCharacter, rawCharacter, byteReadPosition );
						break;
				}
			}

			// The string is so big it could be dangerous for the client and server... over.
			// If the string is really too large, reset the code to hunt again. The call to
			// MonitorEndOfLine() could put us to Ended state.
			if( m_state != ReaderState.Ended )
			{
				// Once 255 bytes are held without an end of line, the buffer is full, so
				// everything is discarded and hunting restarts; this also keeps the next write
				// inside the 255-byte arrays.
				if( m_idStringRawIndex >= SSHIdentificationString.MaxIDStringLength - 1 )
					this.SetState( ReaderState.HuntProtocolID );
			}
			else
				byteRead = -1;

			return byteRead;
		}

		/// <summary>
		/// Reads one byte at a time and stops right after the end-of-line byte, so any data that
		/// follows the identification line is left unread in the stream.
		/// </summary>
		public void ProcessStream( System.IO.Stream stream )
		{
			if( m_state == ReaderState.Ended )
				return;

			bool streamCanSeek = stream.CanSeek;
			Int64 byteReadPosition = 0;
			int byteRead;

			this.TraceWriterInternal.Write( SSHTraceLevel.Diagnostic, "ProcessStream() receives the next byte..." );
			byteRead = stream.ReadByte();

			while( byteRead >= 0 )
			{
				// Trace form: bytes 32 and above as characters, CR and LF as escapes, other
				// control bytes in hex.
				if( byteRead >= 32 )
					this.TraceWriterInternal.WriteLine( SSHTraceLevel.Diagnostic, "'{0}'", (Char)byteRead );
				else if( byteRead == (Int32)'\n' )
					this.TraceWriterInternal.WriteLine( SSHTraceLevel.Diagnostic, @"\n" );
				else if( byteRead == (Int32)'\r' )
					this.TraceWriterInternal.WriteLine( SSHTraceLevel.Diagnostic, @"\r" );
				else
					this.TraceWriterInternal.WriteLine( SSHTraceLevel.Diagnostic, "0x{0:X}", (Char)byteRead );

				// For seekable streams the position is taken from the stream after the read;
				// otherwise it is counted from 0.
				if( streamCanSeek )
					byteReadPosition = stream.Position;

				byteRead = this.ProcessByte( byteRead, byteReadPosition );
				if( byteRead < 0 )
					break;

				this.TraceWriterInternal.Write( SSHTraceLevel.Diagnostic, "ProcessStream() receives the next byte..." );
				byteRead = stream.ReadByte();
				byteReadPosition++;
			}
		}

		public void ProcessBytes( byte[] buffer, int offset, int count )
		{
			Int64 position = 0;
			position = this.ProcessBytes( buffer, offset, count, position );
		}

        /// <summary>
        /// Returns the position just past the last byte consumed. Example: with position 0 and
        /// "SSH-2.0-x\r\nDATA", the LF at index 10 ends the line, the loop exits with position 10,
        /// and the adjustment below gives 11, the offset where "DATA" starts.
        /// </summary>
        public Int64 ProcessBytes(byte[] buffer, int offset, int count, long position)
        {
            // Nothing is consumed once the line has ended, so the position comes back unchanged.
            if (m_state == ReaderState.Ended)
                return position;

            while (count > 0
                    && ProcessByte(buffer[offset], position) >= 0)
            {
                position++;

                offset++;
                count--;
            }

            // The loop stops before counting the byte that ended the line; it was consumed too.
            if (count > 0)
                position++;

            return position;
        }

        public static bool IsASCIIPrintable(byte c)
		{
			return ((c >= 0x20) && (c < 127));
		}

        public Byte[] GetRawIDString(bool includeEol)
        {
            // All collected bytes by default; the end of line is removed only when it is excluded
            // and the line has ended, 2 bytes for CR LF or 1 for a bare LF.
            int idStringLength = m_idStringRawIndex + 1;

            if (!includeEol
                    && m_longEol.HasValue)
            {
                if (m_longEol.Value)
                    idStringLength -= 2;
                else
                    idStringLength -= 1;
            }

            byte[] rawIDString = new byte[idStringLength];

            System.Buffer.BlockCopy(m_idStringRaw, 0, rawIDString, 0, rawIDString.Length);

            return rawIDString;
        }

        #endregion
        #region Private/protected methods

		/// <summary>
		/// Returns true when the byte was taken as part of an end of line and appended to the line
		/// buffers; a completed CR LF or a bare LF triggers OnEndOfLineHit.
		/// </summary>
		private bool MonitorEndOfLine( Char utf8Character, Char asciiCharacter, byte rawCharacter, Int64 position )
		{
			bool charUsed = false;
			bool atEnd = false;
			Int32 longEolIndex = SSHIdentificationString.LongEOL.Length - 1;

			// We must always receive the pair "\r\n" at the end. We accept also "\n"
			if( m_eolIndex >= longEolIndex )
				m_eolIndex = -1;

			// With m_eolIndex at -1 the byte is tested against CR; right after a CR it is tested
			// against LF.
			Int32 next = m_eolIndex + 1;

			if( asciiCharacter == SSHIdentificationString.LongEOL[ next ] )
			{
				m_eolIndex = next;

				// The end-of-line start position is the CR position, so the software version or
				// comment text stops before it.
				if( m_eolIndex == 0 )
					m_eolStartPosition = position;

				m_idStringRaw[ ++m_idStringRawIndex ] = rawCharacter;
				m_idString.Append( asciiCharacter );
				charUsed = true;

				// Index 1 means the LF after a CR was matched: a long end of line.
				if( m_eolIndex >= longEolIndex )
				{
					this.OnEndOfLineHit( position, true );
					atEnd = true;
				}
			}
			else
				m_eolIndex = -1;

			// A bare LF fails the CR test above but is still taken as an end of line; atEnd
			// prevents a LF that completed CR LF from being handled twice.
			if( (asciiCharacter == SSHIdentificationString.ShortEOL) && (!atEnd) )
			{
				// In case of a short EOL
				m_eolStartPosition = position;

				m_idStringRaw[ ++m_idStringRawIndex ] = rawCharacter;
				m_idString.Append( asciiCharacter );
				charUsed = true;

				this.OnEndOfLineHit( position, false );
			}

			return charUsed;
		}

		/// <summary>
		/// Every byte is appended while hunting, so a match keeps "SSH-" at the start of the raw
		/// line; a mismatch resets the state, which also discards the byte just added.
		/// </summary>
		private void HuntProtocolID( Char utf8Character, Char asciiCharacter, byte rawCharacter, Int64 position )
		{
			m_idStringRaw[ ++m_idStringRawIndex ] = rawCharacter;
			m_idString.Append( asciiCharacter );

			Int32 next = m_protocolIDStringIndex + 1;

			// Compares against "SSH-" one character at a time; the mismatching byte is not retried
			// as a new 'S'.
			if( asciiCharacter == SSHIdentificationString.DefaultProtocolIDStringFull[ next ] )
			{
				m_protocolIDStringIndex = next;
				
				if( m_protocolIDStringIndex == 0 )
					m_idStringStartPosition = position;

				// Index 3 is the "-" after "SSH", so the protocol ID is complete and the version
				// comes next.
				if( m_protocolIDStringIndex == (SSHIdentificationString.DefaultProtocolIDStringFull.Length - 1) ) //Length - 1 ==> The trailling - doesn't belong to us.
					this.OnProtocolIDHit( position );
			}
			else
				this.OnProtocolIDMiss( position );
		}

		/// <summary>
		/// Bytes that are not printable ASCII, or that are whitespace, are dropped without changing
		/// state, because the default miss handler does nothing.
		/// </summary>
		private void ExtractProtocolVersion( Char utf8Character, Char asciiCharacter, byte rawCharacter, Int64 position )
		{
			if( !SSHIdentificationString.IsASCIIPrintable( rawCharacter ) || char.IsWhiteSpace( asciiCharacter ) )
			{
				this.OnProtocolVersionMiss( position );
				return;
			}

			m_idStringRaw[ ++m_idStringRawIndex ] = rawCharacter;
			m_idString.Append( asciiCharacter );

			m_protocolVersionRaw[ ++m_protocolVersionRawIndex ] = rawCharacter;

			if( m_protocolVersionRawIndex == 0 )
				m_protocolVersionStartPosition = position;

			// The "-" ends the version; it goes into the raw buffers but not into the version
			// text.
			if( asciiCharacter == SSHIdentificationString.SeparatorString[ 0 ] ) //Separator.
				this.OnProtocolVersionHit( position );
			else
				m_protocolVersion.Append( asciiCharacter );
		}

		private void ExtractSoftwareVersion( Char utf8Character, Char asciiCharacter, byte rawCharacter, Int64 position )
		{
			// A non-printable byte is dropped and parsing stays in this state.
			if( !SSHIdentificationString.IsASCIIPrintable( rawCharacter ) )
			{
				this.OnSoftwareVersionMiss( position );
				return;
			}

			m_idStringRaw[ ++m_idStringRawIndex ] = rawCharacter;
			m_idString.Append( asciiCharacter );

			m_softwareVersionRaw[ ++m_softwareVersionRawIndex ] = rawCharacter;

			// The first accepted byte gives the software version start position used by
			// SoftwareVersionAndComments.
			if( m_softwareVersionRawIndex == 0 )
				m_softwareVersionStartPosition = position;

			// The comments are now optionnal so the "\r\n" is acceptable.
			// In practice, we don't know if we receive the comments or EOL when "\r" is accounted for.
			// We will test this when the code read the stream and will save the eol position for later if 
			// it was received.
			if( char.IsWhiteSpace( asciiCharacter ) )
				this.OnSoftwareVersionHit( position );
			else
				m_softwareVersion.Append( asciiCharacter );
		}

		/// <summary>
		/// Accepts every byte until the end of line, decoded as UTF-8; the comments start position
		/// is the first comment byte.
		/// </summary>
		private void ExtractComments( Char utf8Character, Char asciiCharacter, byte rawCharacter, Int64 position )
		{
			m_idStringRaw[ ++m_idStringRawIndex ] = rawCharacter;
			m_idString.Append( utf8Character );

			m_commentsRaw[ ++m_commentsRawIndex ] = rawCharacter;
			m_comments.Append( utf8Character );

            if (m_commentsRawIndex == 0)
                m_commentsStartPosition = position;
		}

		/// <summary>
		/// Assigns the state directly instead of calling SetState, so the protocol ID match and the
		/// line buffer are kept.
		/// </summary>
		protected virtual void OnProtocolIDHit( Int64 position )
		{
			m_state = ReaderState.ExtractProtocolVersion;
		}

		/// <summary>
		/// Starting the hunt again clears every buffer and position of the candidate line.
		/// </summary>
		protected virtual void OnProtocolIDMiss( Int64 position )
		{
			this.SetState( ReaderState.HuntProtocolID );
		}

		protected virtual void OnProtocolVersionHit( Int64 position )
		{
			m_state = ReaderState.ExtractSoftwareVersion;
		}

		/// <summary>
		/// Empty by default, so a rejected version byte is simply skipped.
		/// </summary>
		protected virtual void OnProtocolVersionMiss( Int64 position )
		{
		}

		protected virtual void OnSoftwareVersionHit( Int64 position )
		{
			m_state = ReaderState.ExtractComments;
		}

		protected virtual void OnSoftwareVersionMiss( Int64 position )
		{
		}

		protected virtual void OnCommentsHit( Int64 position )
		{
		}

		protected virtual void OnCommentsMiss( Int64 position )
		{
		}

		/// <summary>
		/// An end of line before the version's "-" (hunting or reading the version) restarts the
		/// hunt, so earlier text lines are dropped; an end of line after it ends parsing and
		/// records which end of line was used.
		/// </summary>
		protected virtual void OnEndOfLineHit( Int64 position, bool longEOL )
		{
			switch( m_state )
			{
				case ReaderState.HuntProtocolID:
				case ReaderState.ExtractProtocolVersion:
					this.SetState( ReaderState.HuntProtocolID );
					break;
				case ReaderState.ExtractSoftwareVersion:
					m_longEol = longEOL;
					this.SetState( ReaderState.Ended );
					break;
				case ReaderState.ExtractComments:
					this.OnCommentsHit( position );
					m_longEol = longEOL;
					this.SetState( ReaderState.Ended );
					break;
			}
		}

		protected virtual void OnEndOfLineMiss( Int64 position )
		{
		}

		/// <summary>
		/// Each case falls through to the next, so a state clears its own fields and those of every
		/// later part; Ended matches no case and keeps all parsed data.
		/// </summary>
		protected void SetState( ReaderState state )
		{
			switch( state )
			{
				case ReaderState.HuntProtocolID:
					m_idStringRawIndex = -1;
					m_idString.Length = 0;
					m_idStringStartPosition = -1;
					m_protocolIDStringIndex = -1;
					m_longEol = null;

					goto case ReaderState.ExtractProtocolVersion;
				case ReaderState.ExtractProtocolVersion:
					m_protocolVersionRawIndex = -1;
					m_protocolVersion.Length = 0;
					m_protocolVersionStartPosition = -1;

					goto case ReaderState.ExtractSoftwareVersion;
				case ReaderState.ExtractSoftwareVersion:
					m_softwareVersionRawIndex = -1;
					m_softwareVersion.Length = 0;
					m_softwareVersionStartPosition = -1;

					goto case ReaderState.ExtractComments;
				case ReaderState.ExtractComments:
					m_commentsRawIndex = -1;
					m_comments.Length = 0;
					m_commentsStartPosition = -1;
					break;
			}

			m_state = state;
		}



		#endregion

		#region Public methods

		/// <summary>
		/// Copies the parsed parts into a builder object; empty parts become the builder's defaults
		/// through its setters.
		/// </summary>
		public SSHIdentificationString ToSSHIdentificationString()
		{
			return
				new SSHIdentificationString()
				{
					ProtocolID = this.ProtocolID,
					ProtocolVersion = this.ProtocolVersion,
					SoftwareVersion = this.SoftwareVersion,
					Comments = this.Comments
				};
		}

        /// <summary>
        /// The collected line without its end of line, decoded as UTF-8.
        /// </summary>
        public override string ToString()
        {
            Byte[] rawIDString = this.GetRawIDString(false);
            return Encoding.UTF8.GetString(rawIDString);
        }

        #endregion
	}
}
