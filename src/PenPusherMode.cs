/*
 * Base for operating modes that share a pen provider, hub communicator, GUI form and document
 * storage. Its PGC error path retries the page check after 30 seconds for a pen with an
 * already-started transaction, shows a tray warning for other APC errors and a message box for
 * anything else.
 */
using System;
using System.Linq;
using PenPusher.PGCProvider;
using PenPusher.ApcAPI;
using PenPusher.Hub;
using System.Windows.Forms;
using System.Timers;

namespace PenPusher
{
	internal abstract class PenPusherMode
	{
		protected PenProvider penProvider;
		protected IHubCommunicator hubCommunicator;
		protected PenPusherGUI guiForm;
		protected PenDocumentStorage penDocumentStorage;

		protected Common.Logging.ILog logger = PenPusherLogger.Logger;

		protected PenPusherMode(
			PenProvider penProvider, IHubCommunicator hubCommunicator, PenPusherGUI guiForm, PenDocumentStorage penDocumentStorage)
		{
			this.penProvider = penProvider;
			this.hubCommunicator = hubCommunicator;
			this.guiForm = guiForm;
			this.penDocumentStorage = penDocumentStorage;
		}

		public abstract void SplitResultReceived(object sender, SplitResultReceivedEvent e);

		public abstract void PagesAvailable(string penId, string[] pageAddresses);

		public abstract void PGCReceived(PGC pgc, Exception exception);

		protected void HandlePGCReceivedException(Exception exception)
		{
			logger.Error("Exception", exception);

			// Must be tested before APCException, its base class, or it would get the tray warning
			// instead.
			if (exception is PageTransactionAlreadyStartedException)
			{
				PageTransactionAlreadyStartedException e = (PageTransactionAlreadyStartedException)exception;
				RetryCheckForPages(e.PenId);
			}
			else if (exception is APCException)
			{
				APCException apcException = (APCException)exception;
				guiForm.ShowSystemTrayNotification(
					"Error getting pages from pen: " + apcException.ReturnValue + ". The pages will remain in the pen.",
					ToolTipIcon.Warning);
			}
			else
			{
				guiForm.ShowErrorMessageBox(exception.Message, "PGCReceived Error");
			}
		}

		protected void RetryCheckForPages(string penId)
		{
			// Stopping in finally makes this a single retry whether or not the check succeeds;
			// only NoSuchPenException is caught.
			System.Timers.Timer t = new System.Timers.Timer(30000);

			t.Elapsed += delegate
			{
				try
				{
					Pen pen = penProvider.GetAttachedPen(penId);
					penProvider.CheckForPages(pen);
				}
				catch (NoSuchPenException nspe)
				{
					logger.Info("Pen " + penId + " is not attached. Will not retry getting pages.", nspe);
				}
				finally
				{
					t.Stop();
				}
			};

			t.Start();
		}
	}
}
