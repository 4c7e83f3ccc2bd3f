/*
 * Gathers a subject, recipients and attachment paths, then ShowDialog turns them into unmanaged
 * Simple MAPI structures and passes them to MAPISendMail. AllocArray lays each list out as one
 * block of structs in global memory. FreeArray, called in a finally block, destroys each struct's
 * marshalled strings and frees the block, using the same list counts that were handed to MAPI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Util.Diagnostics;

namespace Util.Mail
{
    /// <summary>
    /// A mail handed to the default mail program through Simple MAPI (mapi32.dll), which opens
    /// its compose window with recipients, subject and attachments filled in; nothing is sent
    /// without the user. Windows only: elsewhere ShowDialog throws, as mapi32 is missing.
    /// </summary>
    public class MapiMailMessage
    {
        public enum RecipientType
        {
            /// <summary>
            /// The value is cast straight into recipClass, so it must keep MAPI's number for a To
            /// recipient.
            /// </summary>
            To = 1
        }

        public class Recipient
        {
            public string Address { get; set; }
            public string DisplayName { get; set; }
            public RecipientType Type { get; set; }
        }

        public class RecipientCollection : Collection<Recipient>
        {
            public void Add(string address, string displayName, RecipientType type)
            {
                Add(new Recipient { Address = address, DisplayName = displayName, Type = type });
            }
        }

        private readonly RecipientCollection recipients = new RecipientCollection();
        private readonly List<string> files = new List<string>();

        public string Subject { get; set; }

        public RecipientCollection Recipients
        {
            get { return recipients; }
        }

        /// <summary>Full paths of the files to attach.</summary>
        public List<string> Files
        {
            get { return files; }
        }

        /// <summary>
        /// Opens the mail program's compose window and returns when it is closed. An error from
        /// MAPI (other than the user cancelling) is logged.
        /// </summary>
        public void ShowDialog()
        {
            MapiMessage message = new MapiMessage();
            message.subject = Subject;
            message.recipCount = recipients.Count;
            message.fileCount = files.Count;
            message.recips = AllocArray(recipients, r => new MapiRecipDesc
            {
                recipClass = (int)r.Type,
                name = r.DisplayName,
                address = r.Address.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase) ? r.Address : "SMTP:" + r.Address
            });
            // A position of -1 keeps MAPI from placing the attachment in the body text; fileName
            // is the name shown, the last segment of the path.
            message.files = AllocArray(files, f => new MapiFileDesc
            {
                position = -1,
                pathName = f,
                fileName = System.IO.Path.GetFileName(f)
            });
            try
            {
                // There is no session and no parent window handle; MAPI_LOGON_UI lets a logon
                // prompt appear if one is needed, and MAPI_DIALOG shows the compose window.
                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                // A user abort is the normal result of closing the window without sending, so only
                // other nonzero codes are logged.
                if (error != SUCCESS_SUCCESS && error != MAPI_USER_ABORT)
                    Trace.Write("MAPISendMail misslyckades, felkod " + error + ".");
            }
            finally
            {
                // Both arrays are freed here even when the call throws, e.g. when mapi32 cannot be
                // loaded.
                FreeArray<MapiRecipDesc>(message.recips, recipients.Count);
                FreeArray<MapiFileDesc>(message.files, files.Count);
            }
        }

        /// <summary>
        /// An empty list gives IntPtr.Zero, which goes with a count of 0. Item i is written at
        /// offset i * size, e.g. with a size of 24 the third item starts 48 bytes in. The false
        /// flag is right because the memory is new and holds nothing to free.
        /// </summary>
        private static IntPtr AllocArray<TItem, TStruct>(IList<TItem> items, Func<TItem, TStruct> toStruct)
        {
            if (items.Count == 0)
                return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(TStruct));
            IntPtr array = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
                Marshal.StructureToPtr(toStruct(items[i]), new IntPtr(array.ToInt64() + i * size), false);
            return array;
        }

        /// <summary>
        /// DestroyStructure frees the ANSI strings that StructureToPtr allocated for each element
        /// before the block itself is freed; IntPtr.Zero means nothing was allocated.
        /// </summary>
        private static void FreeArray<TStruct>(IntPtr array, int count)
        {
            if (array == IntPtr.Zero)
                return;
            int size = Marshal.SizeOf(typeof(TStruct));
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(new IntPtr(array.ToInt64() + i * size), typeof(TStruct));
            Marshal.FreeHGlobal(array);
        }

        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;
        /// <summary>
        /// The two flags are ORed, 0x1 | 0x8 = 0x9.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Being a class, MapiMessage reaches the native call as a pointer to its marshalled
        /// layout; the field order must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        /// <summary>
        /// The field order must match the native recipient struct, which MAPI reads from the array
        /// at fixed strides.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string pathName;
            public string fileName;
            public IntPtr fileType;
        }
    }
}
