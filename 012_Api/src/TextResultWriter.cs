using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Standard console output.
/// </summary>
internal sealed class TextResultWriter : IReportWriter
{
    /// <summary>
    /// Stores identificator level.
    /// </summary>
    private string currentLevel = string.Empty;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TextResultWriter"/> class.
    /// </summary>
    public TextResultWriter()
        : base()
    {
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Begins the output document.
    /// </summary>
    public void BeginDocument()
    {
    }

    /// <summary>
    /// Outputs single tag.
    /// </summary>
    /// <param name="tagName">Tag name.</param>
    public void BeginSection(string tagName)
    {
        Console.WriteLine(this.currentLevel + tagName);
        this.currentLevel += "  ";
    }

    /// <summary>
    /// Output with specific name and value.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)", Justification = "Code will be hard to read if we not suppress it.")]
    public void WriteField(string name, string value)
    {
        Console.WriteLine(this.currentLevel + name + "  " + value);
    }

    /// <summary>
    /// Decriase identification level.
    /// </summary>
    public void EndSection()
    {
        this.currentLevel = this.currentLevel.Substring(2);
    }

    /// <summary>
    /// Writes empty line.
    /// </summary>
    public void EndDocument()
    {
        Console.WriteLine();
    }
    #endregion
}
