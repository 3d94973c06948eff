/*
 * Sends one email through the Windows Simple MAPI call MAPISendMail, to a single SMTP recipient
 * with an optional attachment. SendMail fills the message, recipient and file structures and
 * copies them into unmanaged memory. It returns false on a COMException and true otherwise.
 * Attachment bytes are first written to a temporary file, because the MAPI file entry refers to a
 * path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal sealed class MailSender
	{
		[SuppressUnmanagedCodeSecurity]
		private sealed class MapiNative
		{
			[DllImport("mapi32", EntryPoint = "MAPISendMail", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
			public static extern int MAPISendMail(IntPtr Session, IntPtr uiParam, ref MapiMessage message, int flags, int reserved);

			private MapiNative()
			{
			}
			/// <summary>
			/// The field order and types follow the native MAPI layout, and marshaling depends on
			/// it, so reordering the fields breaks the call.
			/// </summary>
			public struct MapiMessage
			{
				public uint Reserved;
				public string Subject;
				public string NoteText;
				public string MessageType;
				public string DateReceived;
				public string ConversationId;
				public uint Flags;
				public uint Reserved2;
				public uint RecipientCount;
				public IntPtr Recipients;
				public uint FileCount;
				public IntPtr Files;
			}

			public struct MapiFile
			{
				public uint Reserved;
				public int Flags;
				public int Position;
				public string PathName;
				public string FileName;
				public int FileType;
			}

			public struct MapiRecipient
			{
				public uint Reserved;
				public uint RecipientClass;
				public string Name;
				public string Address;
				public uint Size;
				public uint Ignored;
			}
		}
		private MailSender()
		{
		}
		public static bool SendMail(string to, string from, string subject, string message, string attachmentName, byte[] attachment)
		{
			try
			{
				MapiNative.MapiMessage mapiMessage = new MapiNative.MapiMessage();
				mapiMessage.Reserved = 0;
				mapiMessage.Subject = subject;
				mapiMessage.NoteText = message;
				mapiMessage.DateReceived = null;
				mapiMessage.ConversationId = null;
				mapiMessage.Flags = 0;
				mapiMessage.Reserved2 = 0;
				mapiMessage.RecipientCount = 0;
				mapiMessage.Recipients = IntPtr.Zero;
				mapiMessage.FileCount = 0;
				mapiMessage.Files = IntPtr.Zero;
				MapiNative.MapiRecipient recipient = default(MapiNative.MapiRecipient);
				recipient.Reserved = 0;
				// Class 1 makes this a primary (To) recipient.
				recipient.RecipientClass = 1;
				recipient.Name = to;
				recipient.Address = "SMTP:" + to;
				recipient.Size = 0;
				recipient.Ignored = 0;
				int size = Marshal.SizeOf(recipient);
				mapiMessage.Recipients = Marshal.AllocHGlobal(size);
				mapiMessage.RecipientCount = 1;
				Marshal.StructureToPtr(recipient, mapiMessage.Recipients, false);
				if (attachmentName != null)
				{
					MapiNative.MapiFile file = default(MapiNative.MapiFile);
					file.Reserved = 0;
					file.Flags = 0;
					// A position of -1 means the attachment is not placed within the body text.
					file.Position = -1;
					// Only the name part is shown, e.g. "C:\x\r.txt" gives "r.txt".
					file.FileName = Path.GetFileName(attachmentName);
					file.FileType = 0;
					if (attachment != null)
					{
						string tempFileName = Path.GetTempFileName();
						file.PathName = tempFileName;
						using (FileStream fileStream = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None))
						{
							fileStream.Write(attachment, 0, attachment.Length);
						}
					}
					else
					{
						// Without bytes, the named file itself is attached, resolved to a full
						// path.
						file.PathName = Path.GetFullPath(attachmentName);
					}
					mapiMessage.Files = Marshal.AllocHGlobal(Marshal.SizeOf(file));
					Marshal.StructureToPtr(file, mapiMessage.Files, false);
					mapiMessage.FileCount = 1u;
				}
				int result = MapiNative.MAPISendMail(IntPtr.Zero, IntPtr.Zero, ref mapiMessage, 9, 0);
				// This is read straight after the call, before any later interop can overwrite the
				// last error.
				int lastWin = Marshal.GetLastWin32Error();
				// This throws only for a negative HRESULT; zero and positive results pass through.
				Marshal.ThrowExceptionForHR(result);
				if (lastWin != 0)
				{
					Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
				}
				Marshal.FreeHGlobal(mapiMessage.Recipients);
			}
			catch (COMException)
			{
				// Exceptions of other types, such as file I/O errors, reach the caller.
				return false;
			}

			return true;
		}
	}
}
