/*
 * Maps each message type to its two-character wire code and back, and gives the header length for
 * each type. ResponseMessage.ReadPayload uses these to read the code, then the size field, then
 * the payload.
 */
using System.Collections.Generic;

namespace PenPusher.Hub.Messages
{
	/// <summary>
	/// The wire code and header size of each message type.
	/// </summary>
	internal static class MessageTypeInfo
	{
		/// <summary>
		/// Codes must be unique, because GetMessageType returns the first type whose code matches.
		/// </summary>
		private static readonly Dictionary<Message.MessageType, string> typeCodes = new Dictionary<Message.MessageType, string>
		{
			{ Message.MessageType.Login, "LI" },
			{ Message.MessageType.ChangedMessages, "CM" },
			{ Message.MessageType.Version, "VE" },
			{ Message.MessageType.Status, "ST" },
			{ Message.MessageType.PhoneInfo, "PI" },
			{ Message.MessageType.PenFileInfo, "FI" },
			{ Message.MessageType.PenFileAttachment, "FA" },
			{ Message.MessageType.PenFile, "PF" },
			{ Message.MessageType.SplitInfo, "SI" },
			{ Message.MessageType.GPS, "GP" },
			{ Message.MessageType.PopupMessage, "PM" },
			{ Message.MessageType.EncryptedFileSplitInfo, "ES" },
			{ Message.MessageType.EncryptedPenFile, "EP" },
			{ Message.MessageType.FileSplitInfo, "FS" }
		};

		public static string GetTypeCode(Message.MessageType messageType)
		{
			// A type that is missing from the table throws KeyNotFoundException.
			return typeCodes[messageType];
		}

		public static Message.HeaderSize GetHeaderSize(Message.MessageType messageType)
		{
			// Four types use the large header, four use the extra-large one, and every other type,
			// such as Login or Status, uses the small one.
			switch (messageType)
			{
				case Message.MessageType.PenFileInfo:
				case Message.MessageType.PenFileAttachment:
				case Message.MessageType.SplitInfo:
				case Message.MessageType.PopupMessage:
					return Message.HeaderSize.Large;
				case Message.MessageType.PenFile:
				case Message.MessageType.EncryptedFileSplitInfo:
				case Message.MessageType.EncryptedPenFile:
				case Message.MessageType.FileSplitInfo:
					return Message.HeaderSize.ExtraLarge;
				default:
					return Message.HeaderSize.Small;
			}
		}

		public static Message.MessageType GetMessageType(string typeCode)
		{
			// A linear scan of the fourteen entries. An unknown code throws MessageException,
			// which ends the hub reader's loop.
			foreach (KeyValuePair<Message.MessageType, string> entry in typeCodes)
			{
				if (entry.Value == typeCode)
				{
					return entry.Key;
				}
			}
			throw new MessageException("Unknown message type code: " + typeCode);
		}
	}
}
