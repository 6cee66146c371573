/// <summary>
/// Name and alias of a command line parameter.
/// </summary>
internal sealed class ParameterName
{
    /// <summary>
    /// Stores the parameter name.
    /// </summary>
    private readonly string name;

    /// <summary>
    /// Stores the parameter alias.
    /// </summary>
    private readonly string alias;

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterName" /> class.
    /// </summary>
    /// <param name="name">Parameter name.</param>
    /// <param name="alias">Parameter alias.</param>
    public ParameterName(string name, string alias)
    {
        this.name = name;
        this.alias = alias;
    }

    /// <summary>
    /// Gets the parameter name.
    /// </summary>
    public string Name
    {
        get
        {
            return this.name;
        }
    }

    /// <summary>
    /// Gets the parameter alias.
    /// </summary>
    public string Alias
    {
        get
        {
            return this.alias;
        }
    }
}
