namespace Devart.ReviewAssistant.Store
{
	/// <summary>
	/// The store's error texts (the resource class behind them is not in the repository; written from the names).
	/// </summary>
	internal static class Error
	{
		/// <summary>
		/// The message of <see cref="Contracts.OperationResultStatus.ClientError"/>: a commit made while the storage is being updated from the server.
		/// </summary>
		public const string IsBeingBackuped = "The data is being updated from the server. Try again when the update is finished.";
	}
}
