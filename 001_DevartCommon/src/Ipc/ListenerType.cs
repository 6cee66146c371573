/*
 * Kind of process that listens on a pipe; its number is part of the pipe name (see PipeIdentifier).
 * The four names are those the callers use: Standalone and VisualStudio (IPCServiceBase), the
 * Visual Studio package's SingleInstance listener and GUI asked for by the URI handler. The client
 * is one listener: the package listens as SingleInstance and the handler asks for GUI, and
 * GetActiveListeners knows it as VisualStudio, so the three names are one value.
 */
namespace Devart.Common.Ipc
{
  public enum ListenerType
  {
    Standalone,
    VisualStudio,
    SingleInstance = VisualStudio,
    GUI = VisualStudio
  }
}
