namespace Devart.ReviewAssistant.Store
{
	/// <summary>
	/// Product texts the store's options use (the resource class behind them is not in the repository; written from the names).
	/// </summary>
	internal static class ProductResources
	{
		/// <summary>
		/// The server URL of new options; {0} is the default port, as in the server settings' default URL.
		/// </summary>
		public const string DefaultServerUrl = "http://localhost:{0}/ra/server/{0}/";
	}
}
