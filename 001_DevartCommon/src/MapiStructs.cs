/*
 * Simple MAPI structures passed to MAPISendMail by SendMail (MapiMessage, MapiRecipDesc and
 * MapiFileDesc in MAPI.h). Every field is declared because the layout must match the native one.
 */
using System;
using System.Runtime.InteropServices;

namespace Devart.Common {
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct MapiMessage {
        public uint Reserved;
        public string Subject;
        public string NoteText;
        public string MessageType;
        public string DateReceived;
        public string ConversationID;
        public uint Flags;
        public IntPtr Originator;
        public uint RecipientCount;
        public IntPtr Recipients;
        public uint AttachmentCount;
        public IntPtr Attachments;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct MapiRecipient {
        public uint Reserved;
        public uint Class;
        public string Name;
        public string Address;
        public uint EntryIDSize;
        public IntPtr EntryID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct MapiAttachment {
        public uint Reserved;
        public uint Flags;
        public uint TagPosition;
        public string PathName;
        public string FileName;
        public IntPtr FileType;
    }
}
