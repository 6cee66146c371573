/*
 * The member of the project's resources (Resources.resx behind Resources.Designer.cs, not in the
 * repository) that TfsConnection reads, written from its name: the id of a TFS collection's first
 * changeset, the one that creates the root folder $/ and holds no file of a repository.
 */
internal sealed partial class Resources
{
    internal static string InitialRevisionId
    {
        get { return "1"; }
    }
}
