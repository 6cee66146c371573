/*
 * Opens the Simple MAPI mail client with one message ready to send, holding a subject, body text,
 * at most one "To" recipient and at most one file attachment. The recipient and attachment
 * structures are copied into unmanaged memory, pointed to by the message, and freed once the call
 * returns. The call asks for the client's dialog, so the user can edit or cancel before anything
 * is sent. True means MAPISendMail returned 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Devart.Common
{
  static public class SendMail
  {
    #region External DLL Methods

    [DllImport("MAPI32.DLL")]
    static private extern int MAPISendMail(IntPtr ConnectionId, IntPtr WindowHandle, ref MapiMessage MessagePtr, uint Flags, uint Reserved);
    #endregion

    const uint MAPI_TO = 1;
    const uint MAPI_DIALOG = 0x00000008;

    static public bool Send(string mailToAddr, string mailToName, string mailSubject, string mailText, string mailAttachment, IntPtr windowHandle)
    {
      IntPtr AttachmentBlock = IntPtr.Zero;
      IntPtr RecipientBlock = IntPtr.Zero;

      MapiMessage MessageCtx = new MapiMessage();
      MapiRecipient recipient = new MapiRecipient();

      // Add recipient information
      recipient.Class = MAPI_TO;
      recipient.Address = mailToAddr;
      recipient.Name = mailToName;

      // The recipient block is allocated even when mailToAddr is null, so the unconditional free
      // below is always valid.
      RecipientBlock = Marshal.AllocHGlobal(Marshal.SizeOf(recipient));
      Marshal.StructureToPtr(recipient, RecipientBlock, false);

      MessageCtx.Subject = mailSubject;
      MessageCtx.NoteText = mailText;

      if (mailToAddr != null)
      {
        MessageCtx.Recipients = RecipientBlock;
        MessageCtx.RecipientCount = 1;
      }

      // Add attachment information
      if (mailAttachment != null)
      {
        MapiAttachment attachment = new MapiAttachment();
        // All bits set reads as -1 when signed, which Simple MAPI treats as no position in the
        // body text.
        attachment.TagPosition = UInt32.MaxValue;
        attachment.PathName = mailAttachment;

        AttachmentBlock = Marshal.AllocHGlobal(Marshal.SizeOf(attachment));
        Marshal.StructureToPtr(attachment, AttachmentBlock, false);

        MessageCtx.AttachmentCount = 1;
        MessageCtx.Attachments = AttachmentBlock;
      }

      // Starts at -1 so that an exception from the native call, such as a missing MAPI32.DLL,
      // makes Send return false.
      int Result = -1;
      // Send a message
      try
      {
        // Passing a zero session lets MAPI log on or use the shared session itself, and
        // windowHandle becomes the owner of its dialog.
        Result = MAPISendMail(IntPtr.Zero, windowHandle, ref MessageCtx, MAPI_DIALOG, 0);
      }
      catch (Exception e)
      {
        Trace.WriteLine(e.Message);
      }

      // Release resources
      Marshal.FreeHGlobal(RecipientBlock);
      // The attachment block exists only when an attachment was given, so it is freed under the
      // same condition.
      if (mailAttachment != null)
        Marshal.FreeHGlobal(AttachmentBlock);

      return Result == 0;
    }
  }
}
