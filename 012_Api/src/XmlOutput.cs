using System.IO;
using System.Xml;

/// <summary>
/// XML output: a section is an element, a field is a child element holding the value.
/// </summary>
internal sealed class XmlOutput : IReportWriter
{
    /// <summary>
    /// The text the XML is written to.
    /// </summary>
    private readonly TextWriter textWriter;

    /// <summary>
    /// Writes the XML.
    /// </summary>
    private readonly XmlWriter writer;

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlOutput"/> class.
    /// </summary>
    /// <param name="textWriter">The text to write the XML to.</param>
    public XmlOutput(TextWriter textWriter)
    {
        this.textWriter = textWriter;
        this.writer = XmlWriter.Create(textWriter, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true });
    }

    /// <summary>
    /// Begins the output document.
    /// </summary>
    public void BeginDocument()
    {
        this.writer.WriteStartDocument();
    }

    /// <summary>
    /// Writes the start of an element.
    /// </summary>
    /// <param name="name">Element name.</param>
    public void BeginSection(string name)
    {
        this.writer.WriteStartElement(name);
    }

    /// <summary>
    /// Writes an element with the value.
    /// </summary>
    /// <param name="name">Element name.</param>
    /// <param name="value">Element value.</param>
    public void WriteField(string name, string value)
    {
        this.writer.WriteElementString(name, value);
    }

    /// <summary>
    /// Writes the end of the element.
    /// </summary>
    public void EndSection()
    {
        this.writer.WriteEndElement();
    }

    /// <summary>
    /// Ends the document and writes it out.
    /// </summary>
    public void EndDocument()
    {
        this.writer.WriteEndDocument();
        this.writer.Flush();
        this.textWriter.WriteLine();
    }
}
