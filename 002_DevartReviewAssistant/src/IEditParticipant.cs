/*
 * Shared contract for editors of review entities: an edit mode flag, a modify permission, a
 * null-user rule, the current user id, and applying or cancelling a user change.
 */
using System;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Define shared properties for all types which support edit operation 
	/// </summary>
	public interface IEditParticipant
	{
		ReviewViewModel Review
		{
			get;
		}

		bool IsInEditMode
		{
			get;
			set;
		}

		bool CanModifyEntity
		{
			get;
		}

		bool AllowNullUsers
		{
			get;
		}

		Guid? CurrentUserId
		{
			get;
		}

		void ApplyUser(User newUser);

		void Cancel();
	}
}
