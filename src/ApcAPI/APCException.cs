/*
 * Exceptions carrying an APC_Retval code, with the code appended in parentheses to the message
 * text; the subtype also records a pen ID and page list.
 */
using System;

namespace PenPusher.ApcAPI
{
	internal class APCException : Exception
	{
		public APC_Retval ReturnValue;

		public APCException(APC_Retval returnValue, string message)
			: base(message + " (" + returnValue + ")")
		{
			ReturnValue = returnValue;
		}
	}

	internal class PageTransactionAlreadyStartedException : APCException
	{
		private string[] pages = null;
		private string penId = null;

		public string PenId
		{
			get { return penId; }
		}

		public string[] Pages
		{
			get { return pages; }
		}

		/// <summary>
		/// Always reports PAGETRANSACTIONALREADYSTARTED as the return value, and callers read PenId
		/// to know which pen to retry.
		/// </summary>
		public PageTransactionAlreadyStartedException(string penId, string message, string[] pages)
			: base(APC_Retval.PAGETRANSACTIONALREADYSTARTED, message)
		{
			this.pages = pages;
			this.penId = penId;
		}
	}
}
