/*
 * Plain strings named by key that UsersViewModel uses; written from their names.
 */
namespace Devart.ReviewAssistant
{
    internal static class SR
    {
        public static string MaxUsersCapturedMessage { get { return "You cannot add more users: the license limit is reached."; } }

        public static string UserRemovingMessage { get { return "Are you sure you want to remove the user?"; } }

        public static string DomainUserNotFoundTitle { get { return "Domain user not found"; } }

        public static string DomainUserNotFoundText { get { return "The user was not found in the domain."; } }
    }
}
