/*
 * Builds, serializes and parses a binary licensing message carrying a command, the sender's
 * timestamp, machine name, network addresses, name/value pairs and two optional byte payloads.
 * ToBytes writes a 6-byte plain header followed by the body. The header holds a flags byte with
 * the protocol version and an encrypted bit, the command byte, and a big-endian total length. When
 * a key is given, the body is encrypted with Rijndael in CBC mode. FromBytes, FromStream and
 * Decrypt all use the private stream constructor, which reverses that layout. An encrypted message
 * read without a key keeps only its raw frame, and every accessor of decrypted content throws
 * until Decrypt is called with a key.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Zenvatra.MatrixLibrary.Licensing
{
	/// <summary>
	/// Instances made by the public constructors describe the current host, while instances read
	/// from bytes carry the sender's values.
	/// </summary>
	[Serializable]
	internal sealed class NetworkMessage
	{
		public const int ProtocolVersion = 1;

		private LicenseValidation command;
		/// <summary>
		/// Whole received frame, header included, kept only when an encrypted message is read
		/// without a key; non-null means IsEncrypted and blocks the other accessors.
		/// </summary>
		private byte[] encryptedData;
		private readonly string machineName;
		private readonly IPAddress[] addresses;
		private readonly DateTime timestamp;
		private byte[] payload;
		private byte[] extraPayload;
		private readonly LicenseValues values = new LicenseValues();

		public NetworkMessage()
		{
			// Collects the local host's addresses but drops loopback and IPv4 link-local
			// (169.254.x.x) entries; the byte test only applies to InterNetwork, so IPv6 addresses
			// other than loopback are kept.
			IPHostEntry hostEntry = Dns.GetHostEntry(Environment.MachineName);
			this.machineName = Environment.MachineName;
			ArrayList list = new ArrayList();
			foreach (IPAddress address in hostEntry.AddressList)
			{
				if (IPAddress.IsLoopback(address))
				{
					continue;
				}
				byte[] bytes = address.GetAddressBytes();
				if (address.AddressFamily != AddressFamily.InterNetwork || bytes[0] != 169 || bytes[1] != 254)
				{
					list.Add(address);
				}
			}
			this.addresses = (IPAddress[])list.ToArray(typeof(IPAddress));
			this.timestamp = DateTime.UtcNow;
		}

		public NetworkMessage(LicenseValidation command) : this()
		{
			this.command = command;
		}

		private NetworkMessage(Stream stream, byte[] key)
		{
			// The 8-byte buffer serves the 6-byte header, the 8-byte tick count and each 4-byte
			// count; readBuffer starts at 255 bytes and may be replaced by ReadString with a
			// larger one.
			byte[] buffer = new byte[8];
			byte[] readBuffer = new byte[255];
			if (stream.Read(buffer, 0, 6) != 6)
			{
				throw new InvalidOperationException();
			}
			int flags = buffer[0];
			this.command = (LicenseValidation)buffer[1];
			// Total frame length, header included; here it only sizes the ciphertext as length
			// minus 6.
			int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 2));
			Stream input;
			if ((flags & 128) != 0)
			{
				// Without a key the header and ciphertext are stored as one raw frame and parsing
				// stops, leaving the other fields unset until Decrypt.
				if (key == null)
				{
					byte[] body = NetworkMessage.ReadExact(stream, length - 6);
					this.encryptedData = new byte[6 + body.Length];
					Buffer.BlockCopy(buffer, 0, this.encryptedData, 0, 6);
					Buffer.BlockCopy(body, 0, this.encryptedData, 6, body.Length);
					return;
				}
				byte[] cipherText = NetworkMessage.ReadExact(stream, length - 6);
				using (RijndaelManaged rijndael = new RijndaelManaged())
				{
					rijndael.Padding = PaddingMode.PKCS7;
					rijndael.Mode = CipherMode.CBC;
					// Decrypts the whole body into an in-memory stream, which the parser below
					// then reads instead of the source stream.
					byte[] plainText = rijndael.CreateDecryptor(key, new byte[16]).TransformFinalBlock(cipherText, 0, cipherText.Length);
					input = new MemoryStream(plainText, false);
				}
			}
			else
			{
				input = stream;
			}
			try
			{
				input.Read(buffer, 0, 8);
				// Ticks are read big-endian; ToUniversalTime treats them as local time and adding
				// the local offset undoes that, so on a UTC+2 host 12:00 becomes 10:00 and then
				// 12:00 again, now marked Utc.
				DateTime time = new DateTime(IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, 0)));
				time = time.ToUniversalTime();
				TimeSpan offset = DateTime.Now - DateTime.UtcNow;
				this.timestamp = time.AddHours(offset.TotalHours);
				this.machineName = NetworkMessage.ReadString(input, ref readBuffer);
				// Address count and each address length are single bytes, mirroring ToBytes;
				// 4-byte entries become IPv4 addresses and 16-byte entries IPv6.
				this.addresses = new IPAddress[input.ReadByte()];
				for (int i = 0; i < this.addresses.Length; i++)
				{
					byte[] addressBytes = new byte[input.ReadByte()];
					input.Read(addressBytes, 0, addressBytes.Length);
					this.addresses[i] = new IPAddress(addressBytes);
				}
				input.Read(buffer, 0, 4);
				int count = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
				// Reads count name/value pairs; a zero or negative count reads none.
				while (count > 0)
				{
					count--;
					string name = NetworkMessage.ReadString(input, ref readBuffer);
					string value = NetworkMessage.ReadString(input, ref readBuffer);
					this.values.Add(name, value);
				}
				((IFreezable)this.values).Freeze();
				input.Read(buffer, 0, 4);
				count = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
				// A length of -1 marks a null payload, matching what ToBytes writes; any other
				// negative length is rejected by ReadExact.
				if (count != -1)
				{
					this.payload = NetworkMessage.ReadExact(input, count);
				}
				input.Read(buffer, 0, 4);
				count = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
				if (count != -1)
				{
					this.extraPayload = NetworkMessage.ReadExact(input, count);
				}
			}
			finally
			{
				// Only the decryption stream is owned here; the caller's stream stays open.
				if (input != stream)
				{
					input.Close();
				}
			}
		}

		public LicenseValidation Command
		{
			get
			{
				return this.command;
			}
			set
			{
				// Command can be set once from its default; assigning the same value again is
				// allowed, while changing a non-default command throws.
				if (!this.command.Equals(value) && this.command != default(LicenseValidation))
				{
					throw new LicenseException("E_ReadOnlyProperty", new object[]
					{
						"Command"
					});
				}
				this.command = value;
			}
		}

		public bool IsEncrypted
		{
			get
			{
				return this.encryptedData != null;
			}
		}

		public string MachineName
		{
			get
			{
				this.EnsureDecrypted();
				return this.machineName;
			}
		}

		public string ProcessId
		{
			get
			{
				// Stored as an ordinary entry in Values, so it is serialized with the other pairs
				// and needs a decrypted message.
				return this.Values["ProcessId"];
			}
			set
			{
				this.Values["ProcessId"] = value;
			}
		}

		public IPAddress[] Addresses
		{
			get
			{
				this.EnsureDecrypted();
				return this.addresses;
			}
		}

		public DateTime Timestamp
		{
			get
			{
				this.EnsureDecrypted();
				return this.timestamp;
			}
		}

		public LicenseValues Values
		{
			get
			{
				this.EnsureDecrypted();
				return this.values;
			}
		}

		public byte[] Payload
		{
			get
			{
				this.EnsureDecrypted();
				return this.payload;
			}
			set
			{
				this.EnsureDecrypted();
				this.payload = value;
			}
		}

		public byte[] ExtraPayload
		{
			get
			{
				this.EnsureDecrypted();
				return this.extraPayload;
			}
			set
			{
				this.EnsureDecrypted();
				this.extraPayload = value;
			}
		}

		/// <summary>
		/// Guards every accessor of decrypted content; IsEncrypted, Command and ToString stay
		/// usable on an encrypted message.
		/// </summary>
		private void EnsureDecrypted()
		{
			if (this.encryptedData != null)
			{
				throw new InvalidOperationException("Network message is still encrypted.");
			}
		}

		public byte[] ToBytes(byte[] key)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// Serializing needs a machine name, addresses and a non-default command.
				if (this.machineName == null || this.addresses == null || this.command == default(LicenseValidation))
				{
					throw new InvalidOperationException("Invalid state.");
				}
				if (this.encryptedData != null)
				{
					return this.encryptedData;
				}
				// The flags byte combines ProtocolVersion with bit 128 when a key is given; the
				// four zero bytes after the command reserve the length field, which is patched
				// once the final size is known.
				stream.WriteByte((byte)(ProtocolVersion | (key == null ? 0 : 128)));
				stream.WriteByte((byte)this.command);
				byte[] bytes = new byte[4];
				stream.Write(bytes, 0, bytes.Length);
				bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.timestamp.Ticks));
				stream.Write(bytes, 0, bytes.Length);
				NetworkMessage.WriteString(stream, this.machineName);
				stream.WriteByte((byte)this.addresses.Length);
				foreach (IPAddress address in this.addresses)
				{
					bytes = address.GetAddressBytes();
					stream.WriteByte((byte)bytes.Length);
					stream.Write(bytes, 0, bytes.Length);
				}
				// Pairs are written in the enumeration order of Values, each as two
				// length-prefixed UTF-8 strings.
				bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.values.Count));
				stream.Write(bytes, 0, bytes.Length);
				foreach (DictionaryEntry entry in this.values)
				{
					NetworkMessage.WriteString(stream, entry.Key as string);
					NetworkMessage.WriteString(stream, entry.Value as string);
				}
				// A length of -1 distinguishes a null payload from an empty one.
				bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.payload != null ? this.payload.Length : -1));
				stream.Write(bytes, 0, bytes.Length);
				if (this.payload != null)
				{
					stream.Write(this.payload, 0, this.payload.Length);
				}
				bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.extraPayload != null ? this.extraPayload.Length : -1));
				stream.Write(bytes, 0, bytes.Length);
				if (this.extraPayload != null)
				{
					stream.Write(this.extraPayload, 0, this.extraPayload.Length);
				}
				byte[] data = stream.ToArray();
				if (key != null)
				{
					using (RijndaelManaged rijndael = new RijndaelManaged())
					{
						rijndael.Padding = PaddingMode.PKCS7;
						rijndael.Mode = CipherMode.CBC;
						// Only the body from offset 6 is encrypted, so the reader can still see
						// the flag and length; the length becomes 6 plus the ciphertext size, e.g.
						// a 50-byte body pads to 64 bytes for a stored length of 70.
						byte[] cipherText = rijndael.CreateEncryptor(key, new byte[16]).TransformFinalBlock(data, 6, data.Length - 6);
						byte[] result = new byte[6 + cipherText.Length];
						Buffer.BlockCopy(data, 0, result, 0, 6);
						bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(result.Length));
						Buffer.BlockCopy(bytes, 0, result, 2, bytes.Length);
						Buffer.BlockCopy(cipherText, 0, result, 6, cipherText.Length);
						rijndael.Clear();
						return result;
					}
				}
				// Unencrypted frames store their full size, header included.
				bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length));
				Buffer.BlockCopy(bytes, 0, data, 2, bytes.Length);
				return data;
			}
		}

		/// <summary>
		/// Writes a big-endian 4-byte byte count followed by the UTF-8 bytes; null is written as
		/// four 255 bytes, which reads back as -1.
		/// </summary>
		private static void WriteString(Stream stm, string value)
		{
			if (value == null)
			{
				stm.Write(new byte[]
				{
					255,
					255,
					255,
					255
				}, 0, 4);
				return;
			}
			byte[] encoded = Encoding.UTF8.GetBytes(value);
			byte[] bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(encoded.Length));
			stm.Write(bytes, 0, bytes.Length);
			stm.Write(encoded, 0, encoded.Length);
		}

		private static string ReadString(Stream stm, ref byte[] readBuffer)
		{
			byte[] header = new byte[4];
			int received = stm.Read(header, 0, 4);
			if (received != 4)
			{
				throw new InvalidOperationException();
			}
			int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0));
			if (length == -1)
			{
				return null;
			}
			// A string longer than the reusable buffer gets an exact-size array that replaces
			// readBuffer through ref, so later strings up to that size reuse it.
			if (readBuffer.Length < length)
			{
				readBuffer = NetworkMessage.ReadExact(stm, length);
				return Encoding.UTF8.GetString(readBuffer, 0, length);
			}
			// The buffer is filled in a loop because one Read may return fewer bytes; reaching the
			// end of the stream early throws.
			int total = 0;
			while (total < length)
			{
				int read = stm.Read(readBuffer, total, length - total);
				if (read <= 0)
				{
					throw new InvalidOperationException("Incomplete message.");
				}
				total += read;
			}
			return Encoding.UTF8.GetString(readBuffer, 0, length);
		}

		private static byte[] ReadExact(Stream stream, int count)
		{
			// Negative counts are rejected, and so are counts beyond the remaining bytes on
			// seekable streams. Non-seekable streams are read in chunks of at most 4096 bytes, so
			// a large claimed length is not allocated up front; e.g. 10000 bytes arrive in reads
			// of 4096, 4096 and 1808.
			if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
			{
				throw new InvalidOperationException("Invalid message length.");
			}
			using (MemoryStream result = new MemoryStream(stream.CanSeek ? count : Math.Min(count, 4096)))
			{
				byte[] chunk = new byte[Math.Min(count, 4096)];
				while (result.Length < count)
				{
					int read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, count - result.Length));
					if (read <= 0)
					{
						throw new InvalidOperationException("Incomplete message.");
					}
					result.Write(chunk, 0, read);
				}
				return result.ToArray();
			}
		}

		public static NetworkMessage FromBytes(byte[] data, int offset, int count, byte[] key)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// Wraps the given range in a read-only, seekable MemoryStream, so ReadExact checks
			// every length against the bytes actually present; the stream is disposed after
			// parsing.
			MemoryStream memoryStream = new MemoryStream(data, offset, count, false);
			NetworkMessage result;
			try
			{
				result = new NetworkMessage(memoryStream, key);
			}
			finally
			{
				if (memoryStream != null)
				{
					((IDisposable)memoryStream).Dispose();
				}
			}
			return result;
		}

		public static NetworkMessage FromBytes(byte[] data, byte[] key)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			return NetworkMessage.FromBytes(data, 0, data.Length, key);
		}

		/// <summary>
		/// Reads directly from the caller's stream and leaves it open; ReadExact only checks
		/// lengths against remaining bytes if that stream can seek.
		/// </summary>
		public static NetworkMessage FromStream(Stream stream, byte[] key)
		{
			return new NetworkMessage(stream, key);
		}

		public override string ToString()
		{
			return string.Format("NetworkMessage ({0})", this.command);
		}

		/// <summary>
		/// Parses the stored raw frame again with the key and returns a new message; this instance
		/// stays encrypted.
		/// </summary>
		public NetworkMessage Decrypt(byte[] key)
		{
			MemoryStream memoryStream = new MemoryStream(this.encryptedData, false);
			NetworkMessage result;
			try
			{
				result = new NetworkMessage(memoryStream, key);
			}
			finally
			{
				if (memoryStream != null)
				{
					((IDisposable)memoryStream).Dispose();
				}
			}
			return result;
		}
	}
}
