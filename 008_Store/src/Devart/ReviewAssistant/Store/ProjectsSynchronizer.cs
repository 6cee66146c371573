/*
 * Serves projects from the storage's current data, looks up a user's membership and role in a
 * project, and sends a single project to the service. Repositories of every project are also
 * exposed by id through the IItemsContext<Repository> interface. That lookup uses a lazily built
 * dictionary, and both storage reloads and project changes drop it so the next lookup rebuilds it
 * from fresh data.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant.Store
{
	public class ProjectsSynchronizer : ItemsSynchronizer<Project>, IItemsContext<Repository>
	{
		#region Fields (1) 

		/// <summary>
		/// Cache of every repository across all projects, keyed by repository id; null means it
		/// must be rebuilt on next use.
		/// </summary>
		Dictionary<Guid, Repository> _allRepositories;

		#endregion Fields 

		#region Constructors (1) 

		internal ProjectsSynchronizer(SyncService storage)
			: base(storage)
		{ }

		#endregion Constructors 

		#region Methods (1) 

		// Private Methods (1) 

		Dictionary<Guid, Repository> GetAllRepositories()
		{
			// Built only on first use after a reset. Dictionary.Add throws on a repeated key, so
			// repository ids must be unique across all projects.
			if (_allRepositories == null)
			{
				_allRepositories = new Dictionary<Guid, Repository>();
				foreach (Project project in this.Storage.GetCurrentData().Projects)
					foreach (Repository repository in project.Repositories)
						_allRepositories.Add(repository.Id, repository);
			}

			return _allRepositories;
		}

		#endregion Methods 

		public ProjectUser GetProjectUser(Guid projectId, Guid userId)
		{
			// Returns null when the project is unknown or the user is not among its users;
			// otherwise the first ProjectUser whose UserId matches.
			Project project = GetItemById(projectId);
			if (project != null)
			{
				foreach (ProjectUser projectUser in project.Users)
				{
					if (projectUser.UserId == userId)
						return projectUser;
				}
			}

			return null;
		}

		public ProjectRole? GetProjectUserRole(Guid projectId, Guid userId)
		{
			ProjectUser projectUser = this.GetProjectUser(projectId, userId);

			if (projectUser != null)
				return projectUser.Role;
			else
				return null;
		}

		/// <summary>
		/// Resolves the role for the signed-in user; yields null when nobody is signed in, as well
		/// as when that user is not in the project.
		/// </summary>
		public ProjectRole? GetProjectUserRole(Guid projectId)
		{
			if (this.Storage.CurrentUser == null)
				return null;

			return this.GetProjectUserRole(projectId, this.Storage.CurrentUser.Id);
		}

		#region Methods implementing IItemsContext-inherited methods (1)

		/// <summary>
		/// Explicit implementation, so repository lookup is reached only through the interface; a
		/// missing id leaves the out value null and null is returned.
		/// </summary>
		Repository IItemsContext<Repository>.GetItemById(Guid itemId)
		{
			Repository repository;
			this.GetAllRepositories().TryGetValue(itemId, out repository);
			return repository;
		}

		#endregion

		protected override GuidItemCollection<Project> GetItemCollection() { return Storage.GetCurrentData().Projects; }

		protected override void StorageDataChanged(object sender, EventArgs e)
		{
			// The cached repositories belong to the previous data, so the cache is dropped before
			// the base class handles the change.
			_allRepositories = null;
			base.StorageDataChanged(sender, e);
		}

		protected override OperationResult SendItemInternal(IReviewAssistantService reviewAssistantService, LoginInfo loginInfo, Project item)
		{
			// Users and repositories are copied into plain arrays and wrapped as the single
			// ProjectInfo of a HierarchyData, which SendHierarchy sends.
			ProjectUser[] users = new ProjectUser[item.Users.Count];
			item.Users.CopyTo(users, 0);
			Repository[] repositories = new Repository[item.Repositories.Count];
			item.Repositories.CopyTo(repositories, 0);
			ProjectInfo projectInfo = new ProjectInfo()
			{
				Project = item,
				Users = users,
				Repositories = repositories,
			};
			HierarchyData data = new HierarchyData()
			{
				Projects = new ProjectInfo[] { projectInfo }
			};

			return reviewAssistantService.SendHierarchy(loginInfo, data);
		}

		protected override void OnChange(ItemChange<Project> itemChange)
		{
			// A changed project may have gained or lost repositories, so the repository cache is
			// reset.
			_allRepositories = null;
			base.OnChange(itemChange);
		}

	}
}
