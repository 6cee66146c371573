using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Devart.Common;
using Devart.ReviewAssistant.Api;
using Devart.ReviewAssistant.Common;

/// <summary>
/// Provides method to setting values from command line arguments.
/// </summary>
internal sealed class CommandLineBinder
{
    /// <summary>
    /// Properties which values have already been set.
    /// </summary>
    private HashSet<PropertyInfo> listPropertiesInfos;

    /// <summary>
    /// Executor which parameters be setted.
    /// </summary>
    private ICommandExecutor executor;

    /// <summary>
    /// A culture to parse argument values with.
    /// </summary>
    private CultureInfo cultureInfo;

    /// <summary>
    /// Prevents a default instance of the <see cref="CommandLineBinder"/> class from being created.
    /// </summary>
    private CommandLineBinder()
    {
    }

    #region Internal Static Methods

    /// <summary>
    /// Tries to set properties for parameters of <paramref name="parameters"/> executor by command line <paramref name="arguments"/>.
    /// </summary>
    /// <param name="arguments">Parameters of command line.</param>
    /// <param name="parameters">Executor, which parameters be setted.</param>
    /// <param name="cultureInfo">A culture to parse argument values with.</param>
    internal static void Bind(List<CommandLineArgument> arguments, ICommandExecutor parameters, CultureInfo cultureInfo)
    {
        if (arguments == null)
        {
            throw new ArgumentNullException("arguments");
        }

        if (parameters == null)
        {
            throw new ArgumentNullException("parameters");
        }

        if (cultureInfo == null)
        {
            throw new ArgumentNullException("cultureInfo");
        }

        CommandLineBinder setter = new CommandLineBinder();
        setter.listPropertiesInfos = new HashSet<PropertyInfo>();
        setter.executor = parameters;
        setter.cultureInfo = cultureInfo;
        var propertiesInfos = setter.GetPropertiesInfo();

        setter.SetParameters(propertiesInfos, arguments);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Converts the string value to specific type.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="converter">The type of the value being converted to.</param>
    /// <returns>Result object.</returns>
    private object ConvertValue(string value, TypeConverter converter)
    {
        object targetValue = null;

        // Try converting with the culture set in this CommandLineBinder.
        try
        {
            targetValue = converter.ConvertFrom(null, this.cultureInfo, value);
        }
        catch
        {
            // do nothing.
        }

        // If unsuccessful, try to convert using the default converter setting.
        if (targetValue == null)
        {
            try
            {
                targetValue = converter.ConvertFromInvariantString(value);
            }
            catch
            {
                throw new ReviewAssistantApiException(ErrorKind.BadArgument, string.Format(this.cultureInfo, Resource.BadArgument, value, converter.GetType().Name));
            }
        }

        return targetValue;
    }

    /// <summary>
    /// Retreives <see cref="PropertyInfo"/> objects for the executor parameters.
    /// </summary>
    /// <returns>Dictionary, where key - class of parameter name string, and value - <see cref="PropertyInfo"/> object.</returns>
    private Dictionary<ParameterName, PropertyInfo> GetPropertiesInfo()
    {
        var parametersList = new Dictionary<ParameterName, PropertyInfo>();

        foreach (var property in this.executor.GetParameters().GetType().GetProperties())
        {
            var attributes = property.GetCustomAttributes(typeof(OptionAttribute), true);

            if (attributes.Length != 0)
            {
                var optionAttribute = (OptionAttribute)attributes[0];
                parametersList.Add(new ParameterName(optionAttribute.Name(), optionAttribute.Alias()), property);
            }
        }

        return parametersList;
    }

    /// <summary>
    /// Sets the <paramref name="propertiesInfos"/> properties by <paramref name="arguments"/> values.
    /// </summary>
    /// <param name="propertiesInfos">A set of <see cref="ParametersBase"/> properties, which values to set.</param>
    /// <param name="arguments">Command line arguments.</param>
    private void SetParameters(Dictionary<ParameterName, PropertyInfo> propertiesInfos, List<CommandLineArgument> arguments)
    {
        int index;
        PropertyInfo prop = null;

        for (index = 0; index < arguments.Count; index++)
        {
            CommandLineArgument argument = arguments[index];

            if (argument.IsCommand)
            {
                prop = null;
                foreach (ParameterName name in propertiesInfos.Keys)
                {
                    if (name.Name.Equals(argument.ArgumentName, StringComparison.OrdinalIgnoreCase)
                        || (name.Alias != null && name.Alias.Equals(argument.ArgumentName, StringComparison.OrdinalIgnoreCase)))
                    {
                        propertiesInfos.TryGetValue(name, out prop);
                        break;
                    }
                }

                if (prop == null)
                {
                    throw new ReviewAssistantApiException(ErrorKind.BadArgument, Resource.UnknownArgument + argument.ArgumentName);
                }

                // if it's boolean, then it doesnt have value, so check nex arg
                if (prop.PropertyType == typeof(bool))
                {
                    if (index + 1 >= arguments.Count || !arguments[index + 1].IsCommand)
                    {
                        if (index != arguments.Count - 1)
                        {
                            continue;
                        }
                    }

                    this.SetParameterValue(prop, bool.TrueString);
                }
            }
            else
            {
                if (prop == null)
                {
                    throw new ReviewAssistantApiException(ErrorKind.BadArgument, Resource.UnknownArgument + argument.ArgumentName);
                }

                this.SetParameterValue(prop, argument.ArgumentName);
            }
        }
    }

    /// <summary>
    /// Sets the specified <paramref name="property"/> value by converting <paramref name="textValue"/>.
    /// </summary>
    /// <param name="property">Property to set value.</param>
    /// <param name="textValue">Property's value stored as string.</param>
    private void SetParameterValue(PropertyInfo property, string textValue)
    {
        var value = this.GetParameterValue(property, textValue);
        if (value != null && !(value is IList))
        {
            property.SetValue(this.executor.GetParameters(), value, null);
            this.listPropertiesInfos.Add(property);
        }
    }

    /// <summary>
    /// Returns a value to set for specified <paramref name="property"/> by converting <paramref name="textValue"/>.
    /// </summary>
    /// <param name="property">This parameter to get value for.</param>
    /// <param name="textValue">Value in string to convert.</param>
    /// <returns>Normalized value.</returns>
    private object GetParameterValue(PropertyInfo property, string textValue)
    {
        if (property.PropertyType.IsGenericType && property.PropertyType.GetInterface(typeof(IList).FullName) != null)
        {
            IList collection = property.GetValue(this.executor.GetParameters(), null) as IList;

            if (collection == null)
            {
                throw new ArgumentException(Resource.ArgumentValueNull + property.Name);
            }

            Type elementType = property.PropertyType.GetGenericArguments()[0];
            collection.Add(this.ConvertValue(textValue, TypeDescriptor.GetConverter(elementType)));
            return collection;
        }

        if (property.PropertyType == typeof(DateTime))
        {
            char shift = textValue[textValue.Length - 1];

            if (Char.IsLetter(shift))
            {
                int result;
                if (Int32.TryParse(textValue.Substring(0, textValue.Length - 1), out result))
                {
                    switch (shift)
                    {
                        case 'Y': return DateTimeHelper.Normalize(DateTime.UtcNow.AddYears(-result));
                        case 'M': return DateTimeHelper.Normalize(DateTime.UtcNow.AddMonths(-result));
                        case 'D': return DateTimeHelper.Normalize(DateTime.UtcNow.AddDays(-result));
                        case 'h': return DateTimeHelper.Normalize(DateTime.UtcNow.AddHours(-result));
                        case 'm': return DateTimeHelper.Normalize(DateTime.UtcNow.AddMinutes(-result));
                        default:
                            break;
                    }
                }
            }
        }

        if (this.listPropertiesInfos.Contains(property))
        {
            var attribute = (OptionAttribute)property.GetCustomAttributes(typeof(OptionAttribute), true)[0];
            throw new ReviewAssistantApiException(ErrorKind.BadArgument, string.Format(CultureInfo.CurrentCulture, Resource.ArgumentMustBeSingle, attribute.Name()));
        }

        var result2 = this.ConvertValue(textValue, TypeDescriptor.GetConverter(property.PropertyType));
        if (result2 is DateTime)
        {
            DateTime value = (DateTime)result2;
            if (value.Kind == DateTimeKind.Unspecified)
            {
                value = DateTime.SpecifyKind(value, DateTimeKind.Local);
            }

            result2 = DateTimeHelper.ToUnspecifiedTime(value);
        }

        return result2;
    }

    #endregion
}
