/*
 * Carries a file's path, title and display options, with LineIndex starting at -1 until a line is
 * set.
 */
namespace Devart.ReviewAssistant {
  public class RepositoryFileInfo {
    private string _filePath;
    private string _title;
    private bool _isTemporaryFile;
    private int _lineIndex;
    private bool _noActivate;

    public RepositoryFileInfo() {
      // -1 marks that no line was given, since the field would otherwise default to 0.
      LineIndex = -1;
    }

    public string FilePath {
      get { return _filePath; }

      set { _filePath = value; }
    }

    public string Title {
      get { return _title; }

      set { _title = value; }
    }

    public bool IsTemporaryFile {
      get { return _isTemporaryFile; }

      set { _isTemporaryFile = value; }
    }

    public int LineIndex {
      get { return _lineIndex; }

      set { _lineIndex = value; }
    }

    public bool NoActivate {
      get { return _noActivate; }

      set { _noActivate = value; }
    }
  }
}
