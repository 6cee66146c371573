/*
 * Imports chosen TFS team projects into storage together with their TFS repository and members. A
 * three-button question comes first: Cancel aborts, and Yes makes unmatched TFS users be created
 * as new users, while any other answer only links users who already exist. After the projects are
 * picked, a wait cursor covers the import. GetProjects finds or creates and commits one stored
 * project per TFS project and attaches a repository record. ImportUsers maps TFS users to stored
 * users together with their project names. AddProjectUsers then sets each project's members from
 * that map and commits the project again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using ProjectInfo = Microsoft.TeamFoundation.Server.ProjectInfo;

namespace Devart.ReviewAssistant.TeamFoundation
{
	/// <summary>
	/// Imports projects and source control into ReviewAssistant from TFS.
	/// </summary>
	public class TfsProjectImporter : ProjectImporter
	{
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public TfsProjectImporter()
		{
		}

		/// <summary>
		/// See <see cref="M:Devart.ReviewAssistant.TeamFoundation.TfsAbstractProjectImporter.ImportProjects"/>.
		/// </summary>
		public override bool ImportProjects()
		{
			// Cancel returns false before the project selection dialog is shown.
			MessageBoxResult showResult = MessageWindow.Show(Strings.SelectProjectHowToImportUsers, MessageIconType.Question, null,
				MessageBoxButton.YesNoCancel, null,
				UIStrings.AutoSelectUsersFromSelectedProjectsQuestion, UIStrings.AutoSelectUsersFromSelectedProjects, UIStrings.DoNotImportUsers);
			// This mode stays in force for any answer but Yes; in it ImportUsers creates no users.
			ImportMode importerAction = ImportMode.ImportUsersFromAllProjects;
			if (showResult == MessageBoxResult.Cancel)
				return false;

			if (showResult == MessageBoxResult.Yes)
				importerAction = ImportMode.ImportUsersFromOnlySelectedProjects;

			try
			{
				// The catch below turns a TeamFoundationServerException thrown from here, such as
				// a failed connection, into an error message and a false result.
				TfsProjectSettings tfsProjectSettings = TfsIntegrationHelper.SelectProjects(Strings.ImportProjectsDialogTitle, Strings.ImportProjectsDialogInfo);
				return DialogHelper.PerformWithWaitCursor(delegate()
					{
						Dictionary<Project, ProjectInfo> projectToTFSProjectInfo;
						// Projects are committed before users are resolved, so a later failure or
						// a cancelled users dialog leaves the projects already stored.
						if (!GetProjects(tfsProjectSettings, out projectToTFSProjectInfo))
							return false;

						// Null means either a failed user commit or a cancelled users dialog; both
						// end the import with false.
						Dictionary<User, string[]> foundAllowedUsers = ImportUsers(tfsProjectSettings, importerAction);
						if (foundAllowedUsers == null)
							return false;

						foreach (KeyValuePair<Project, ProjectInfo> projectToTFSProjectInfoPair in projectToTFSProjectInfo)
						{
							ProjectInfo tfsProject = projectToTFSProjectInfoPair.Value;
							// A user whose ProjectNames are "Alpha" and "Beta" joins the projects
							// imported from Alpha and Beta. Contains compares names exactly and
							// with case. A project that no user names gets an empty list, which
							// removes all of its members.
							AddProjectUsers(projectToTFSProjectInfoPair.Key, foundAllowedUsers.Where(pair => pair.Value.Contains(tfsProject.Name)).Select(pair => pair.Key).ToList());
						}

						return true;
					});
			}
			catch (TeamFoundationServerException exception)
			{
				MessageWindow.Show(Strings.ConnectionToTfsError, MessageIconType.Error, exception.Message);
				return false;
			}
		}

		/// <summary>
		/// Makes the project's member list equal to allowedUsers. Members not in the list are
		/// removed, and listed users who are missing or marked deleted are added. The user running
		/// the import becomes Owner and everyone else becomes Member.
		/// </summary>
		private static void AddProjectUsers(Project importedProject, List<User> allowedUsers)
		{
			// The finally block pairs this with EndUpdate, even if a step throws.
			importedProject.Users.BeginUpdate();
			try
			{
				// A member is dropped when no allowed user has the same Id.
				importedProject.Users.RemoveAll(projectUser => allowedUsers.All(user => user.Id != projectUser.User.Id));

				foreach (User user in allowedUsers)
				{
					ProjectUser projectUser = importedProject.Users.FirstOrDefault(pUser => pUser.User.Id == user.Id);
					// A membership flagged IsDeleted is not revived; a fresh ProjectUser with a
					// new Id is added beside it.
					if (projectUser == null || projectUser.IsDeleted)
						importedProject.Users.Add(new ProjectUser()
							{
								Id = GuidHelper.NewGuid(),
								Project = importedProject,
								Role = user.Id == Storage.Instance.CurrentUser.Id ? ProjectRole.Owner : ProjectRole.Member,
								User = user,
							});
				}
			}
			finally
			{
				importedProject.Users.EndUpdate();
			}

			// The project was committed before its repository and members were added: commit them too.
			OperationResult operationResult = Storage.Instance.Projects.CommitItem(importedProject);
			// A failed commit is shown to the user but not returned, so the import still reports
			// success.
			if (operationResult.IsError)
				ErrorHelper.ShowError(operationResult.Message);
		}

		/// <summary>
		/// Adds a TFS repository record unless a non-deleted repository with the same host and
		/// remote directory already exists. Running the import twice therefore does not duplicate
		/// repositories. Nothing is committed here.
		/// </summary>
		private static void AddProjectRepository(string server, Project importedProject, string serverItem)
		{
			if (importedProject.Repositories.Any(r => !r.IsDeleted && r.Info.Host == server && r.Info.RemoteDirectory == serverItem))
				return;
			importedProject.Repositories.BeginUpdate();
			try
			{
				Repository repository = new Repository()
					{
						Id = GuidHelper.NewGuid(),
						Project = importedProject,
					};
				importedProject.Repositories.Add(repository);
				repository.Info.Host = server;
				repository.Info.RemoteDirectory = serverItem;
				repository.Info.Type = RepositoryType.TFS;
				// The description is the last part of the server path, taken after '/' is turned
				// into '\'.
				repository.Description = PathHelper.GetLastPart(serverItem.Replace('/', '\\'));
				repository.RowInfo.Created = DateTimeHelper.Now;
				repository.RowInfo.Modified = DateTimeHelper.Now;
			}
			finally
			{
				importedProject.Repositories.EndUpdate();
			}
		}
		
		/// <summary>
		/// Maps each TFS user to a stored user and that user's TFS project names, or returns null
		/// on failure or cancel. Lookups go in order: users created earlier in this loop, then the
		/// integration map, then a stored user whose Id equals the TFS Guid. A live match goes
		/// straight into the result. An unmatched or deleted one becomes a new user only in
		/// selected-projects mode.
		/// </summary>
		private static Dictionary<User, string[]> ImportUsers(TfsProjectSettings tfsProjectSettings, ImportMode action)
		{
			bool okResult = true;

			Dictionary<User, IntegrationUser> selectedUsersToIntegrationUser = new Dictionary<User, IntegrationUser>();
			User[] currentUsers = Storage.Instance.Users.Items.ToArray();
			Dictionary<User, string[]> foundAllowedUsers = new Dictionary<User, string[]>();

			IntegrationUser[] tfsUsers = TfsIntegrationHelper.GetAllUsers(tfsProjectSettings.TeamProjectCollection, tfsProjectSettings.SelectedProjects);
			Func<IntegrationUser, User> findFromCurrentUsers = Integration.GetUserMap(currentUsers);

			for (int i = 0; i < tfsUsers.Length; i++)
			{
				TfsIntegrationUser integrationUser = (TfsIntegrationUser)tfsUsers[i];
				// With no match, FirstOrDefault gives the default pair, whose Key is null.
				// Repeated TFS entries for one person therefore reuse the user created for the
				// first of them.
				User user = selectedUsersToIntegrationUser.FirstOrDefault(pair => TfsIntegrationHelper.IsSameUser(pair.Value, integrationUser)).Key;

				if (user == null)
					user = findFromCurrentUsers(integrationUser);

				if (user == null)
					user = currentUsers.FirstOrDefault(u => u.Id == integrationUser.Guid);

				if (user == null || user.IsDeleted)
				{
					if (action == ImportMode.ImportUsersFromOnlySelectedProjects)
					{
						// create new user
						user = Integration.GetUser(integrationUser, user);
						selectedUsersToIntegrationUser[user] = integrationUser;
					}
				}
				else
				{
					// If two TFS entries resolve to the same stored user, the later entry's
					// project names replace the earlier ones.
					foundAllowedUsers[user] = integrationUser.ProjectNames;
				}
			}

			if (selectedUsersToIntegrationUser.Count > 0)
			{
				// The new users are committed at once only if they fit the licence. For example, 8
				// live users plus 3 new users makes 11, which is more than a limit of 10, so the
				// dialog is used instead.
				if (currentUsers.Count(u => !u.IsDeleted) + selectedUsersToIntegrationUser.Count <= UserHelper.GetMaxUsersByLicense())
				{
					OperationResult operationResult = Storage.Instance.Users.CommitNewItems(selectedUsersToIntegrationUser.Keys.ToArray());
					if (operationResult.IsError)
					{
						ErrorHelper.ShowConnectionError(operationResult);
						return null;
					}
				}
				else
				{
					// The users picked in the dialog replace the users created automatically.
					// Existing users already in foundAllowedUsers are kept.
					selectedUsersToIntegrationUser = SelectUsersInDialog(tfsProjectSettings, okResult);
					if (selectedUsersToIntegrationUser == null)
						return null;
				}
			}

			// Each value is cast to TfsIntegrationUser, so the dialog's map must hold that type.
			foreach (var keyValuePair in selectedUsersToIntegrationUser)
				foundAllowedUsers[keyValuePair.Key] = ((TfsIntegrationUser)keyValuePair.Value).ProjectNames;

			return foundAllowedUsers;
		}

		// Over the licence's user count the users are picked in the import users dialog (null when it is cancelled):
		// a method of its own, so that the import's other steps run where WPF can't be loaded.
		private static Dictionary<User, IntegrationUser> SelectUsersInDialog(TfsProjectSettings tfsProjectSettings, bool okResult)
		{
			ImportUsersDialog importUsersDialog = DialogHelper.PerformWithWaitCursor(() => GetImportUsersDialog(tfsProjectSettings));
			// okResult is true, so only an accepted dialog continues; a dialog that could not be
			// built or was closed in any other way gives null.
			if (importUsersDialog != null && DialogHelper.ShowDialog(importUsersDialog, false) == okResult)
			{
				if (importUsersDialog.ImportedUserToIntegrationUser != null)
				{
					return importUsersDialog.ImportedUserToIntegrationUser;
				}
				else 
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// For each selected TFS project, reuses or creates a stored project, commits it, and
		/// attaches its repository. It fills the map that ImportProjects uses later to assign
		/// members. It returns false on the first failed commit, and projects committed before that
		/// failure stay stored.
		/// </summary>
		private bool GetProjects(TfsProjectSettings tfsProjectSettings, out Dictionary<Project, ProjectInfo> projectToTFSProjectInfo)
		{
			// import projects
			projectToTFSProjectInfo = new Dictionary<Project, ProjectInfo>();
			foreach (ProjectInfo tfsProject in tfsProjectSettings.SelectedProjects)
			{
				Project importedProject = null;
				// The project id is read from the text after the last '/' in the project Uri.
				if (Guid.TryParse(tfsProject.Uri.Substring(tfsProject.Uri.LastIndexOf('/') + 1), out Guid tfsProjectId))
				{
					// A stored project matches by its external id or by name, compared after
					// FixNotEmptyPath and ToLower. The first match wins.
					importedProject = (from item in Storage.Instance.Projects.Items
									   where item.ExternalProjectId == tfsProjectId.ToString() || item.Name.ToLower() == IntegrationConvertor.FixNotEmptyPath(tfsProject.Name).ToLower()
									   select item).FirstOrDefault();
				}
				else
				{
					// Without a parsable id, only stored projects that have no external id can
					// match by name.
					importedProject = (from item in Storage.Instance.Projects.Items
									   where string.IsNullOrEmpty(item.ExternalProjectId) && item.Name.ToLower() == IntegrationConvertor.FixNotEmptyPath(tfsProject.Name).ToLower()
									   select item).FirstOrDefault();
				}
				
				if (importedProject != null)
				{
					// An existing project is committed again even if nothing in it changed.
					OperationResult operationResult = Storage.Instance.Projects.CommitItem(importedProject);
					if (operationResult.IsError)
					{
						ErrorHelper.ShowError(operationResult.Message);
						return false;
					}
				}
				else
				{
					// A new project gets only an Id and a name; its external id is not set here.
					importedProject = new Project()
					{
						Id = GuidHelper.NewGuid(),
						Name = IntegrationConvertor.FixNotEmptyPath(tfsProject.Name)
					};

					OperationResult operationResult = Storage.Instance.Projects.CommitItem(importedProject);
					if (operationResult.IsError)
					{
						ErrorHelper.ShowError(operationResult.Message);
						return false;
					}
				}

				// add repository
				string serverItem = TfsIntegrationHelper.GetImportedProjectServerItem(tfsProjectSettings.TeamProjectCollection, tfsProject);
				// The host is the collection Uri text, which AddProjectRepository compares when it
				// checks for duplicates.
				AddProjectRepository(tfsProjectSettings.TeamProjectCollection.Uri.ToString(), importedProject, serverItem);
				projectToTFSProjectInfo.Add(importedProject, tfsProject);
			}

			return true;
		}

		// The users dialog of the import, filled with the users of the selected projects (written from its caller).
		private static ImportUsersDialog GetImportUsersDialog(TfsProjectSettings tfsProjectSettings)
		{
			return new ImportUsersDialog(new TfsIntegration(tfsProjectSettings), true);
		}

		/// <summary>
		/// Set by the opening question: only ImportUsersFromOnlySelectedProjects lets ImportUsers
		/// create new users.
		/// </summary>
		private enum ImportMode
		{
			ImportUsersFromAllProjects,
			ImportUsersFromOnlySelectedProjects
		}
	}
}
