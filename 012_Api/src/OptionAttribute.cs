using System;

/// <summary>
/// Defines command line name and alias for each parameter.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
internal sealed class OptionAttribute : Attribute
{
    /// <summary>
    /// Stores command line argument name.
    /// </summary>
    private readonly string name;

    /// <summary>
    /// Stores command line argument alias.
    /// </summary>
    private readonly string alias;

    /// <summary>
    /// Initializes a new instance of the <see cref="OptionAttribute" /> class with specific name.
    /// </summary>
    /// <param name="name">Argument name.</param>
    public OptionAttribute(string name)
        : this(name, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OptionAttribute" /> class with specific name and alias.
    /// </summary>
    /// <param name="name">Argument name.</param>
    /// <param name="alias">Argument alias.</param>
    public OptionAttribute(string name, string alias)
    {
        this.name = name;
        this.alias = alias;
    }

    /// <summary>
    /// Name of the command line argument.
    /// </summary>
    /// <returns>The argument name.</returns>
    public string Name()
    {
        return this.name;
    }

    /// <summary>
    /// Name of alias for command line argument.
    /// </summary>
    /// <returns>The argument alias.</returns>
    public string Alias()
    {
        return this.alias;
    }
}
