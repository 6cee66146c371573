using Devart.ReviewAssistant.Api;

/// <summary>
/// Describes methods that commands executors should have.
/// </summary>
internal interface ICommandExecutor
{
  /// <summary>
  /// Gets command parameters.
  /// </summary>
  /// <returns>Parameters object.</returns>
  ParametersBase GetParameters();

  /// <summary>
  /// Runs the command.
  /// </summary>
  void Run();

  /// <summary>
  /// Cleans up after the command has run.
  /// </summary>
  void Cleanup();
}
