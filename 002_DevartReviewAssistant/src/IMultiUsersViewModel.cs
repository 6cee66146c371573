/*
 * A review's multi-user view model: added participants, a user list filter, and replacing one user
 * with another.
 */
using System;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	public interface IMultiUsersViewModel
	{
		ReviewViewModel Review
		{
			get;
		}

		User[] GetAddedParticipants();

		Predicate<object> GetUsersFilter();

		void ReplaceUser(User oldUserId, User newUserId);
	}
}
