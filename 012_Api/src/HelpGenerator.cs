using System;
using System.Collections;
using System.Reflection;
using Devart.ReviewAssistant.Api;

/// <summary>
/// Prints the usage of the program.
/// </summary>
internal static class HelpGenerator
{
    /// <summary>
    /// Prints the commands and their options.
    /// </summary>
    public static void Show()
    {
        Console.WriteLine("Usage: ReviewAssistant.Api <command> [options]");
        Console.WriteLine();
        Console.WriteLine("Commands:");
        Console.WriteLine("  users      lists the users of the server");
        Console.WriteLine("  projects   lists the projects");
        Console.WriteLine("  reviews    lists the reviews");
        Console.WriteLine();
        Console.WriteLine("Common options:");
        ShowOptions(typeof(ParametersBase));
        Console.WriteLine();
        Console.WriteLine("Options of projects:");
        ShowOptions(typeof(ProjectsParameters));
        Console.WriteLine();
        Console.WriteLine("Options of reviews:");
        ShowOptions(typeof(ReviewsParameters));
        Console.WriteLine();
        Console.WriteLine("An option starts with -, -- or /; its value follows after a space or =.");
        Console.WriteLine("A date is a date or nY, nM, nD, nh, nm: now minus n years, months, days, hours, minutes.");
    }

    /// <summary>
    /// Prints the options the <paramref name="type"/> itself declares.
    /// </summary>
    /// <param name="type">A parameters class.</param>
    private static void ShowOptions(Type type)
    {
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            var attributes = property.GetCustomAttributes(typeof(OptionAttribute), true);
            if (attributes.Length == 0)
            {
                continue;
            }

            var option = (OptionAttribute)attributes[0];
            string text = "  -" + option.Name();
            if (option.Alias() != null)
            {
                text += ", -" + option.Alias();
            }

            if (typeof(IList).IsAssignableFrom(property.PropertyType))
            {
                text += " <value> ...";
            }
            else if (property.PropertyType == typeof(DateTime))
            {
                text += " <date>";
            }
            else if (property.PropertyType != typeof(bool))
            {
                text += " <value>";
            }

            Console.WriteLine(text);
        }
    }
}
