/*
 * Kind of process that listens on a pipe; its number is part of the pipe name (see PipeIdentifier).
 * Standalone and VisualStudio are the kinds IPCServiceBase looks for. The client is one listener:
 * the Visual Studio package listens as VisualStudio and the URI handler asks for VisualStudio.
 */
namespace Devart.Common.Ipc
{
  public enum ListenerType
  {
    Standalone,
    VisualStudio
  }
}
