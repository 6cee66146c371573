namespace Devart.ReviewAssistant.Common
{
	public static class ProductNames
	{
		/// <summary>
		/// The server's settings file, in <see cref="ProductPaths.CommonAppDataFolder"/>.
		/// </summary>
		public static readonly string ServerConfig = "ServerSettings.xml";
	}
}
