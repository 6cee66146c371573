/*
 * Contract for a source that returns all its files as a string array.
 */
namespace Devart.ReviewAssistant.Common
{
	public interface IFileProvider
	{
		string[] GetAllFiles();
	}
}
