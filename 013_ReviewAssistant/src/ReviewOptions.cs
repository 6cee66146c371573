/// <summary>
/// Holds three report options as strings in the base key-value store, under the keys FileName,
/// CodeCoverageFileFormat and CodeCoverageType. Getters read them through GetProperty, and setters
/// write them through the base indexer.
/// </summary>
sealed class ReviewOptions : KeyValueStoreBase
{
    public ReviewOptions()
        : base()
    {
    }

    public string GetOptionOne()
    {
        return GetProperty("FileName");
    }

    public void SetOptionOne(string value)
    {
        base["FileName"] = value;
    }

    public string GetOptionTwo()
    {
        return GetProperty("CodeCoverageFileFormat");
    }

    public void SetOptionTwo(string value)
    {
        base["CodeCoverageFileFormat"] = value;
    }

    public string GetOptionThree()
    {
        return GetProperty("CodeCoverageType");
    }

    public void SetOptionThree(string value)
    {
        base["CodeCoverageType"] = value;
    }
}
