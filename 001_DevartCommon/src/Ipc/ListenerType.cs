/*
 * Kind of process that listens on a pipe; its number is part of the pipe name (see PipeIdentifier).
 * The four names are those the callers use: Standalone and VisualStudio (IPCServiceBase), the
 * Visual Studio package's SingleInstance listener and GUI asked for by the URI handler.
 */
namespace Devart.Common.Ipc
{
  public enum ListenerType
  {
    Standalone,
    VisualStudio,
    SingleInstance,
    GUI
  }
}
