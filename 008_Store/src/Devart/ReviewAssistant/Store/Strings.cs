namespace Devart.ReviewAssistant.Store
{
	/// <summary>
	/// The store's message texts (the resource class behind them is not in the repository; written from the names).
	/// </summary>
	internal static class Strings
	{
		public const string Validation_DulicatedWorkingDirectoriesInAProject = "Repositories of a project can't have the same working directory.";
	}
}
