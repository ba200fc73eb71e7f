/*
 * Builds the wire form of hub messages, which is a header followed by the fields joined with tabs.
 * The header is the type code plus the total message size, zero-padded to the header width set for
 * that type. Fields are stored as raw bytes, so string fields are UTF-8 encoded and read back the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PenPusher.Hub.Messages
{
	internal abstract class Message
	{
		/// <summary>
		/// Header width in characters, type code included; Size adds it to the payload length.
		/// </summary>
		public enum HeaderSize
		{
			Small = 6,
			Large = 8,
			ExtraLarge = 12
		}

		public enum MessageType
		{
			Login,
			ChangedMessages,
			Version,
			Status,
			PhoneInfo,
			PenFileInfo,
			PenFileAttachment,
			PenFile,
			SplitInfo,
			GPS,
			PopupMessage,
			EncryptedFileSplitInfo,
			EncryptedPenFile,
			FileSplitInfo
		};

		protected HeaderSize headerSize;
		protected MessageType messageType;
		protected List<byte[]> fields = new List<byte[]>();
		protected char separator = '\t';

		public Message(MessageType messageType)
		{
			Type = messageType;
			headerSize = MessageTypeInfo.GetHeaderSize(messageType);
			TypeCode = MessageTypeInfo.GetTypeCode(messageType);
			fields = new List<byte[]>();
		}

		/// <summary>
		/// Leaves headerSize at 0 and Type at its default value of Login.
		/// </summary>
		public Message()
		{
		}

		public MessageType Type
		{
			get { return messageType; }
			set { messageType = value; }
		}

		public string TypeCode
		{
			get { return MessageTypeInfo.GetTypeCode(messageType); }
			set { Type = MessageTypeInfo.GetMessageType(value); }
		}

		public void AddField(string field)
		{
			fields.Add(Encoding.UTF8.GetBytes(field));
		}

		public void AddField(byte[] field)
		{
			fields.Add(field);
		}

		public byte[] ToBytes()
		{
			byte[] header = Encoding.UTF8.GetBytes(GetHeader());

			return CombineBytes(header, ConcatenateFields());
		}

		private int Size
		{
			// Total length counts the header itself, e.g. an 8-wide header with a 20-byte payload
			// gives 28.
			get { return (int)headerSize + PayloadSize; }
		}

		private int PayloadSize
		{
			get { return ConcatenateFields().Length; }
		}

		protected byte[] ConcatenateFields()
		{
			// Empty fields disappear because CombineBytes returns the other side unchanged, e.g.
			// fields "a", "", "b" give "a\tb", with no leading tab.
			byte[] concatenatedFields = new byte[0];
			foreach (byte[] field in fields)
			{
				concatenatedFields = CombineBytes(concatenatedFields, field, separator);
			}
			return concatenatedFields;
		}

		protected static byte[] CombineBytes(byte[] a, byte[] b)
		{
			// Don't add separator
			return CombineBytes(a, b, '\0');
		}

		private static byte[] CombineBytes(byte[] a, byte[] b, char aSeparator)
		{
			// Returns the input array itself, not a copy, when either side is empty.
			if (a.Length == 0)
			{
				return b;
			}
			else if (b.Length == 0)
			{
				return a;
			}

			int outIndex = 0;
			// '\0' means no separator; otherwise exactly one byte is inserted, so Convert.ToByte
			// throws for chars above 255.
			int separatorLength = aSeparator == '\0' ? 0 : 1;
			byte[] c = new byte[a.Length + b.Length + separatorLength];
			Buffer.BlockCopy(a, 0, c, outIndex, a.Length);

			// Don't add a separator if we don't want one (= value null, = '\0'),
			// or if a or b are empty arrays
			outIndex = a.Length;
			if (separatorLength > 0)
			{
				c[outIndex++] = Convert.ToByte(aSeparator);
			}

			Buffer.BlockCopy(b, 0, c, outIndex, b.Length);
			return c;
		}

		protected string GetHeader()
		{
			// E.g. code "AB", width 6 and size 42 give "AB0042"; a size with too many digits is
			// not truncated.
			return TypeCode +
				Size.ToString().PadLeft(((int)headerSize) - TypeCode.Length, '0');
		}

		public override string ToString()
		{
			return Encoding.UTF8.GetString(ToBytes());
		}

		public string GetField(int index)
		{
			return Encoding.UTF8.GetString(fields[index]);
		}

		public int GetFieldAsInt(int index)
		{
			// Throws FormatException when the field text is not an integer.
			return int.Parse(GetField(index));
		}
	}
}
