// Stand-in for the TFS client (Microsoft.TeamFoundation.VersionControl.Client.VersionSpec and its
// changeset, date and latest kinds), written from the project's callers in 009_TeamFoundation. Not
// Microsoft's code. Version strings follow tf.exe's versionspec: T (latest), Cnnn or a bare number
// (changeset), D<date> (date). Labels (L) and workspace versions (W) are not held by the stand-in.
using System;
using System.Globalization;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public abstract class VersionSpec
  {
    private static readonly LatestVersionSpec latest = new LatestVersionSpec();

    public static VersionSpec Latest
    {
      get { return latest; }
    }

    public static VersionSpec ParseSingleSpec(string versionSpec, string user)
    {
      if (versionSpec == null)
        throw new ArgumentNullException("versionSpec");
      var spec = versionSpec.Trim();
      if (spec.Length == 0)
        throw new ArgumentException("The version specification is empty.", "versionSpec");
      var kind = char.ToUpperInvariant(spec[0]);
      if (kind == 'T' && spec.Length == 1)
        return Latest;
      if (char.IsDigit(spec[0]) || kind == 'C')
        return new ChangesetVersionSpec(spec);
      if (kind == 'D')
      {
        DateTime date;
        if (DateTime.TryParse(spec.Substring(1).Trim('"'), CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ||
            DateTime.TryParse(spec.Substring(1).Trim('"'), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
          return new DateVersionSpec(date);
      }
      throw new ArgumentException("The version specification '" + versionSpec + "' is not valid or not supported by the stand-in TFS client.", "versionSpec");
    }

    /// <summary>The changeset this version stands for in <paramref name="repository"/> (0 = none).</summary>
    internal abstract int Resolve(VersionControlRepository repository);
  }

  public sealed class LatestVersionSpec : VersionSpec
  {
    internal override int Resolve(VersionControlRepository repository)
    {
      return repository.LatestChangesetId;
    }
  }

  public sealed class ChangesetVersionSpec : VersionSpec
  {
    public ChangesetVersionSpec(int changeset)
    {
      ChangesetId = changeset;
    }

    public ChangesetVersionSpec(string changeset)
    {
      if (changeset == null)
        throw new ArgumentNullException("changeset");
      var text = changeset.Trim();
      if (text.StartsWith("C", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(1);
      int id;
      if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out id))
        throw new ArgumentException("'" + changeset + "' is not a changeset number.", "changeset");
      ChangesetId = id;
    }

    public int ChangesetId { get; private set; }

    internal override int Resolve(VersionControlRepository repository)
    {
      return ChangesetId;
    }
  }

  public sealed class DateVersionSpec : VersionSpec
  {
    public DateVersionSpec(DateTime date)
    {
      Date = date;
    }

    public DateTime Date { get; private set; }

    internal override int Resolve(VersionControlRepository repository)
    {
      return repository.GetChangesetIdAtDate(Date);
    }
  }
}
