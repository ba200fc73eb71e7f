using System;
using System.IO;
using System.Text;

namespace PenPusher.Hub.Messages
{
	internal class ResponseMessage : Message
	{
		public ResponseMessage(MessageType messageType) : base(messageType)
		{
		}

		/// <summary>
		/// Builds a message from a read payload, split at tabs into at most maxFields fields, so
		/// that the last field may hold tabs of its own.
		/// </summary>
		public ResponseMessage(MessageType messageType, byte[] payload, int maxFields) : base(messageType)
		{
			int start = 0;
			for (int i = 0; i < payload.Length && fields.Count < maxFields - 1; i++)
			{
				if (payload[i] == separator)
				{
					fields.Add(Slice(payload, start, i));
					start = i + 1;
				}
			}
			fields.Add(Slice(payload, start, payload.Length));
		}

		public ResponseMessage(MessageType messageType, byte[] payload) : this(messageType, payload, int.MaxValue)
		{
		}

		/// <summary>
		/// Reads one message: the type code, the rest of that type's header, then the payload.
		/// Returns null when the stream ends before a message starts.
		/// </summary>
		public static byte[] ReadPayload(Stream stream, out MessageType messageType)
		{
			messageType = MessageType.Login;
			byte[] code = ReadBytes(stream, 2);
			if (code == null)
			{
				return null;
			}
			messageType = MessageTypeInfo.GetMessageType(Encoding.UTF8.GetString(code));
			int headerSize = (int)MessageTypeInfo.GetHeaderSize(messageType);
			int size;
			if (!int.TryParse(Encoding.UTF8.GetString(ReadBytes(stream, headerSize - 2) ?? new byte[0]), out size) || size < headerSize)
			{
				throw new MessageException("Invalid message size");
			}
			byte[] payload = ReadBytes(stream, size - headerSize);
			if (payload == null)
			{
				throw new EndOfStreamException();
			}
			return payload;
		}

		private static byte[] ReadBytes(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
				{
					return null;
				}
				read += n;
			}
			return buffer;
		}

		private static byte[] Slice(byte[] data, int start, int end)
		{
			byte[] result = new byte[end - start];
			Buffer.BlockCopy(data, start, result, 0, result.Length);
			return result;
		}
	}
}
