/// <summary>
/// Keeps three string values in the key-value base class; each getter and its setter build the same
/// key with ResourceDecoder.GetText, and reads pass that key to rw while writes go through the base
/// indexer.
/// </summary>
internal sealed class SettingsStore : KeyValueStoreBase
{
	public SettingsStore()
	{
	}

	public string GetFirstValue()
	{
		return rw(ResourceDecoder.GetText(-1621924825));
	}

	public void SetFirstValue(string value)
	{
		base[ResourceDecoder.GetText(-1621924825)] = value;
	}

	public string GetSecondValue()
	{
		return rw(ResourceDecoder.GetText(-1621924815));
	}

	public void SetSecondValue(string value)
	{
		base[ResourceDecoder.GetText(-1621924815)] = value;
	}

	public string GetThirdValue()
	{
		return rw(ResourceDecoder.GetText(-1621924837));
	}

	public void SetThirdValue(string value)
	{
		base[ResourceDecoder.GetText(-1621924837)] = value;
	}
}
