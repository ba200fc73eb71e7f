/*
 * Builds outgoing hub requests from a PenDocument, choosing the message type and field order by
 * whether it needs splitting, its source and whether its PGC is encrypted. Plain pen-file requests
 * take the local MAC address as their key, and ToBytes then scrambles the payload with it while
 * leaving the header readable.
 */
using System;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using PenPusher.PGCProvider;

namespace PenPusher.Hub.Messages
{
	internal class RequestMessage : Message
	{
		private static string macAddress;
		private string encryptionKey;

		public string EncryptionKey
		{
			set { encryptionKey = value; }
		}

		public static string MacAddress
		{
			get
			{
				// Caches the first non-empty address of an interface that is up; if none is found
				// the field stays null and the search repeats on the next read.
				if (macAddress == null)
				{
					foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
					{
						if (nic.OperationalStatus == OperationalStatus.Up)
						{
							String mac = nic.GetPhysicalAddress().ToString().Trim();
							if (mac != "")
							{
								macAddress = mac;
								break;
							}
						}
					}
				}
				return macAddress;
			}
		}

		public RequestMessage(MessageType messageType) : base(messageType)
		{
		}

		/// <summary>
		/// Hides rather than overrides, so it runs only through a RequestMessage reference; the
		/// header size still counts the unscrambled payload.
		/// </summary>
		public new byte[] ToBytes()
		{
			if (encryptionKey == null)
			{
				return base.ToBytes();
			}
			else
			{
				byte[] header = Encoding.UTF8.GetBytes(GetHeader());
				byte[] concatenatedFields = ConcatenateFields();
				byte[] scrambled = Scrambler.EncryptUsingImei(concatenatedFields, encryptionKey);
				
				return CombineBytes(header, scrambled);
			}
		}

		internal static RequestMessage CreateMessage(PenDocument pd)
		{
			RequestMessage result;

			if (pd.NeedsSplitting)
			{
				result = CreateSplitRequestMessage(pd);
			}
			else
			{
				if (pd.PGC is EncryptedPGC)
				{
					result = new RequestMessage(MessageType.EncryptedPenFile);
					result.AddField(pd.Identifier);
					// Encrypted pen files send the identifier before the '|'-joined page IDs, the
					// reverse of the plain PenFile order.
					result.AddField(string.Join("|", pd.PGC.PageIDs));
					result.AddField(pd.PGC.Data);
				}
				else
				{
					result = new RequestMessage(MessageType.PenFile);
					result.AddField(string.Join("|", pd.PGC.PageIDs));
					result.AddField(pd.Identifier);
					result.AddField(pd.PGC.Data);
					result.EncryptionKey = MacAddress;
				}
			}

			return result;
		}

		private static RequestMessage CreateSplitRequestMessage(PenDocument pd)
		{
			RequestMessage result;

			// File-sourced documents get FileSplitInfo even when encrypted, since this test runs
			// first.
			if (pd.PGC.Source == PGC.SourceDevice.File)
			{
				result = new RequestMessage(MessageType.FileSplitInfo);
				result.AddField(pd.Identifier);
				result.AddField(pd.PGC.Data);
			}
			else
			{
				if (pd.PGC is EncryptedPGC)
				{
					result = new RequestMessage(MessageType.EncryptedFileSplitInfo);
					result.AddField(pd.Identifier);
					result.AddField(pd.PGC.Data);
				}
				else
				{
					result = new RequestMessage(MessageType.SplitInfo);
					result.AddField(pd.Identifier);
					result.AddField(string.Join("|", pd.PGC.PageIDs));
				}
			}
			return result;
		}
	}
}
