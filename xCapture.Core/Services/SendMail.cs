/*
 * Opens the mail program's compose dialog with every collected path attached, through Simple MAPI.
 * SendMailPopup copies the attachments into an unmanaged MapiFileDesc array, points a MapiMessage
 * at it and calls MAPISendMail. The finally block frees the marshalled strings and the array
 * whether the call returns or throws. The attachment list is never cleared, so later sends attach
 * the same files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using log4net;

namespace xCapture.Core.Services
{
    /// <summary>
    /// Opens the system's mail dialog with files attached, through Simple MAPI.
    /// </summary>
    public class SendMail
    {
        /// <summary>
        /// MAPI_LOGON_UI allows a logon prompt if one is needed; MAPI_DIALOG shows the message for
        /// editing before sending.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;

        private static readonly ILog log = LogManager.GetLogger(typeof(SendMail));

        private readonly List<string> attachments = new List<string>();

        public void AddAttachment(string path)
        {
            attachments.Add(path);
        }

        /// <summary>
        /// Blocks until the user sends or closes the message; returns the MAPI result, 0 on success.
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            // With no attachments nothing is allocated, files stays IntPtr.Zero and fileCount is
            // 0.
            IntPtr files = attachments.Count > 0 ? Marshal.AllocHGlobal(size * attachments.Count) : IntPtr.Zero;
            try
            {
                for (int i = 0; i < attachments.Count; i++)
                {
                    // Position -1 keeps the attachment out of the body text; name is the bare file
                    // name shown to the user.
                    var file = new MapiFileDesc { position = -1, path = attachments[i], name = Path.GetFileName(attachments[i]) };
                    // The flag is false because the new block holds no earlier structure whose
                    // strings need freeing.
                    Marshal.StructureToPtr(file, files + i * size, false);
                }

                var message = new MapiMessage { subject = subject, noteText = body, fileCount = attachments.Count, files = files };
                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                // Results 0 and 1 go unlogged; Simple MAPI uses 1 for a cancelled message.
                if (result > 1)
                    log.Error("MAPISendMail failed: " + result);
                return result;
            }
            finally
            {
                // Each element's path and name are separately allocated ANSI strings, so they are
                // freed before the block that holds their pointers.
                for (int i = 0; i < attachments.Count; i++)
                    Marshal.DestroyStructure(files + i * size, typeof(MapiFileDesc));
                if (files != IntPtr.Zero)
                    Marshal.FreeHGlobal(files);
            }
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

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

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }
    }
}
