/*
 * The ServerService member its code names and no part holds, written from its caller (BackupOldData).
 */
namespace Devart.ReviewAssistant.Server
{
  public sealed partial class ServerService
  {
    /// <summary>
    /// The suffix an obsolete data file is renamed with.
    /// </summary>
    private const string BackupSuffix = Resources.SQLiteDbObsoleteRenamePostfix;
  }
}
