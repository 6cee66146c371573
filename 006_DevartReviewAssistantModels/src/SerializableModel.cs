/*
 * Base for models stored as XML files. Subclasses supply the XML reading and writing, while this
 * class creates the directory, removes a failed write and rewrites a file that could not be loaded
 * cleanly.
 */
using System.IO;
using System.Xml;

namespace Devart.ReviewAssistant.Models
{
  public abstract class SerializableModel : ModelBase
  {
    /// <summary>
    /// True only while the subclass Load runs on an open file.
    /// </summary>
    public bool IsLoading { get; private set; }

    public void Save(string fileName)
    {
      try
      {
        string directory = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(directory))
          Directory.CreateDirectory(directory);
        using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
          writer.Formatting = Formatting.Indented;
          Save(writer);
        }
      }
      catch
      {
        // A failed write leaves no partial file behind, and the original error is rethrown.
        if (File.Exists(fileName))
          File.Delete(fileName);
        throw;
      }
    }

    public void Load(string fileName)
    {
      bool saveFileRequired = false;
      try
      {
        using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          IsLoading = true;
          XmlTextReader reader = new XmlTextReader(stream);
          // With no resolver, external DTDs or entities referenced by the file are not fetched.
          reader.XmlResolver = null;
          // A false return from the subclass marks the file as outdated, which causes a rewrite
          // below.
          saveFileRequired = !Load(reader);
        }
      }
      catch
      {
        // Any read failure, including a missing file, is swallowed, and the file is rewritten from
        // the current state.
        saveFileRequired = true;
      }
      finally
      {
        IsLoading = false;
      }
      if (saveFileRequired)
        Save(fileName);
    }

    protected abstract bool Load(XmlTextReader reader);

    protected abstract void Save(XmlTextWriter writer);
  }
}
