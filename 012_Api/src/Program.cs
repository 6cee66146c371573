/*
 * Entry point: it parses the raw process command line, handles the empty and help cases, chooses
 * an executor from the first argument, binds the remaining arguments to its parameters with the
 * current culture, and runs it. Every failure ends in one catch, which prints the message to
 * standard error and turns the chosen ErrorKind into the process exit code.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Devart.Common;
using Devart.ReviewAssistant.Api;
using Devart.ReviewAssistant.Common;

/// <summary>
/// Console process main class.
/// </summary>
internal sealed class Program
{
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)", Justification = "Code will be hard to read if we not suppress it.")]
    public static void Main()
    {
        ErrorKind result = ErrorKind.Success;
        ICommandExecutor executor = null;
        try
        {
            // The first parsed argument names the command; it is removed before binding, so the
            // binder sees only options.
            var arguments = CommandLineParser.Parse(Environment.CommandLine);

            // if no argument and if first arguments contains help
            if (arguments.Count == 0 || arguments[0].ArgumentName.Contains("help") || arguments[0].ArgumentName.Contains("?"))
            {
                HelpGenerator.Show();
                // An empty command line prints help and exits with code 4, while help as the first
                // argument exits with 0. The Count test comes first, so arguments[0] is never read
                // from an empty list.
                Environment.Exit(arguments.Count == 0 ? 4 : 0);
            }

            // command
            executor = GetExecutorByString(arguments[0].ArgumentName);

            if (executor == null)
            {
                // Reached for an unknown command name; executor is still null in the catch, so the
                // general help is shown.
                throw new ReviewAssistantApiException(ErrorKind.BadArgument, Resource.CommandIsBad);
            }

            // remove 1 arg for command
            arguments.RemoveAt(0);

            // fill properties data by arguments
            CommandLineBinder.Bind(arguments, executor, CultureInfo.CurrentCulture);

            // execute function
            executor.Run();
        }
        catch (Exception exception)
        {
            result = ErrorKind.InternalError;

            // Only ReviewAssistantApiException carries its own ErrorKind. Any other exception
            // keeps InternalError and prints its full ToString text.
            ReviewAssistantApiException apiException = exception as ReviewAssistantApiException;

            if (apiException != null)
            {
                Console.Error.WriteLine(exception.Message);
                result = apiException.GetErrorKind();
            }
            else
            {
                Console.Error.WriteLine(Resource.UnhandledException + exception.ToString());
            }

            // show help if error occur
            if (result != ErrorKind.InvalidOpearion)
            {
                // Help is skipped only for the InvalidOpearion kind. When an executor exists, its
                // Cleanup text is printed; otherwise the general help is shown.
                Console.WriteLine();

                if (executor != null)
                {
                    executor.Cleanup();
                }
                else
                {
                    HelpGenerator.Show();
                }
            }
        }

        // The ErrorKind's integer value becomes the process exit code.
        Environment.Exit((int)result);
    }

    /// <summary>
    /// Gets the executor by command argument.
    /// </summary>
    /// <param name="commandLine">The command line.</param>
    /// <returns>Executor of that command.</returns>
    private static ICommandExecutor GetExecutorByString(string commandLine)
    {
        // Matching ignores case through ToUpperInvariant, so "Reviews" and "reviews" select the
        // same executor; any other name yields null.
        switch (commandLine.ToUpperInvariant())
        {
            case "USERS": return new UsersCommandExecutor();
            case "PROJECTS": return new ProjectsCommandExecutor();
            case "REVIEWS": return new ReviewsCommandExecutor();
            default:
                return null;
        }
    }
}
