/*
 * Holds one read-only validation message, gathered by view model Validate methods and shown by
 * ErrorHelper.
 */
namespace Devart.ReviewAssistant
{
  public class EntityViewModelError
  {
    private readonly string message;

    public EntityViewModelError(string message)
    {
      this.message = message;
    }

    public string Message
    {
      get { return message; }
    }
  }
}
