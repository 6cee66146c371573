/// <summary>
/// Describes methods that write results of command execution.
/// </summary>
internal interface IReportWriter
{
  /// <summary>
  /// Called when writing result begins.
  /// </summary>
  void BeginDocument();

  /// <summary>
  /// Writes start of a group or collection.
  /// </summary>
  /// <param name="name">Group name.</param>
  void BeginSection(string name);

  /// <summary>
  /// Writes data.
  /// </summary>
  /// <param name="name">Parameter name.</param>
  /// <param name="value">Parameter value.</param>
  void WriteField(string name, string value);

  /// <summary>
  /// Writes end of a group or collection.
  /// </summary>
  void EndSection();

  /// <summary>
  /// Called when writing result is complete.
  /// </summary>
  void EndDocument();
}
