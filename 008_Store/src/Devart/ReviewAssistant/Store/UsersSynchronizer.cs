using System;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant.Store
{
	public class UsersSynchronizer : ItemsSynchronizer<User>
	{
		internal UsersSynchronizer(SyncService syncService)
			: base(syncService)
		{
		}

		protected override GuidItemCollection<User> GetItemCollection() { return Storage.GetCurrentData().Users; }

		protected override OperationResult SendItemInternal(IReviewAssistantService reviewAssistantService, LoginInfo loginInfo, User item)
		{
			return SendItemsInternal(reviewAssistantService, loginInfo, new User[] { item });
		}

		protected override OperationResult SendItemsInternal(IReviewAssistantService reviewAssistantService, LoginInfo loginInfo, User[] items)
		{
			HierarchyData data = new HierarchyData()
			{
				Users = items
			};

			return reviewAssistantService.SendHierarchy(loginInfo, data);
		}
	}
}
