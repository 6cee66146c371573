/*
 * The part of ServerConfigWindow that names the parent tool's main window. The parent (the configure
 * tool that starts this program) is outside code and its window class is not in the repository:
 * "#32770" is the system class of a Win32 dialog box. If the parent's main window has another class,
 * SetWindowPosition finds none and centres the window.
 */
namespace ServerConfigUI
{
  public sealed partial class ServerConfigWindow
  {
    private const string MainWindowClass = "#32770";
  }
}
