namespace Devart.ReviewAssistant.Api
{
  /// <summary>
  /// Describes set of parameters for getting users.
  /// </summary>
  public class UsersParameters : ParametersBase
  {
    /// <summary>
    /// Inititalizes a new instance of UsersParameters class.
    /// </summary>
    public UsersParameters()
    {
    }
  }
}
