using System;

namespace PenPusher.Hub.Messages
{
	internal class MessageException : Exception
	{
		private enum Type
		{
			UnknownMessage,
			InvalidFormat
		};

		/// <summary>
		/// Only the text is kept, so callers cannot tell failure kinds apart by exception type.
		/// </summary>
		public MessageException(string message) : base(message)
		{
		}
	}
}
