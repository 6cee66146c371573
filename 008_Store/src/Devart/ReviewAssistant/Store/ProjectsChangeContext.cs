/*
 * Extends the project change context so repositories can be looked up by id. Projects added in
 * this change are searched first, then modified ones, and the first repository with a matching id
 * is returned. Otherwise the parent context answers.
 */
using System.Collections.Generic;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public class ProjectsChangeContext : ItemsChangeContext<Project>, IItemsContext<Repository>
	{
		public ProjectsChangeContext(StorageChangeContext context, IItemsContext<Project> synchronizer)
			: base(context, synchronizer)
		{ }

		Repository IItemsContext<Repository>.GetItemById(System.Guid id)
		{
			foreach (var projects in new List<Project>[] { AddedItems, ModifiedItems })
			{
				foreach (var proj in projects)
				{
					foreach (var rep in proj.Repositories)
					{
						if (rep.Id == id)
							return rep;
					}
				}
			}

			return ((IItemsContext<Repository>)_parentContext).GetItemById(id);
		}
	}
}
