using System.Collections.Generic;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Предоставляет функциональность для работы со списком недавно используемых пользователей.
	/// </summary>
	public interface IRecentUsers
	{
		/// <summary>
		/// Adds users group to the list of recent users.
		/// </summary>
		/// <param name="users">Set of users to be added.</param>
		void AddUsersGroup(List<User> users);

		/// <summary>
		/// Сохраняет список недавно используемых пользователей.
		/// </summary>
		void SaveRecentUsers();
 
	}
}
