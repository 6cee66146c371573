/*
 * Shows one project's member list for editing and keeps it in step with the project's Users
 * collection. The constructor subscribes to that collection's Changed event, then calls Update.
 * GetEntities supplies the members to show, and CreateViewModel wraps each one and forwards its
 * edits as this list's Changed. Any change to the collection sets a local dirty flag, and only
 * ClearPendingChanges clears it.
 */
namespace Devart.ReviewAssistant
{
    using System;
    using System.Collections.Generic;
    using Devart.Common;

    using Common;

    using Models;

    using Store;

    using View;

    /// <summary>
    /// Project users view model.
    /// </summary>
    public class ProjectUsersViewModel : EntityListViewModel<ProjectUser>
    {
        /// <summary>
        /// Fixed at construction; its Users collection is the only source of entries and the target
        /// of additions.
        /// </summary>
        private readonly Project project;
        /// <summary>
        /// Set by every Users change after construction and kept until ClearPendingChanges, so
        /// IsDirty stays true even when the base list sees no edits.
        /// </summary>
        private bool usersDirty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectUsersViewModel"/> class.
        /// </summary>
        /// <param name="project">Project.</param>
        /// <exception cref="ArgumentNullException"><paramref name="project" /> is <b>null</b>.</exception>
        public ProjectUsersViewModel(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            this.project = project;
            // Additions or removals made anywhere on this collection mark the list dirty and
            // rebuild it through Project_UsersChanged.
            project.Users.Changed += this.Project_UsersChanged;
            this.Update();
        }

        /// <summary>
        /// Gets a value indicating whether user can add new project user.
        /// </summary>
        public override bool NewEntityAllowed
        {
            get
            {
                return AccessHelper.CanModifyProject(this.project);
            }
        }

        /// <summary>
        /// Gets a value indicating whether add command is enabled.
        /// </summary>
        public override bool CanAddNewEntity
        {
            get
            {
                // Only the project-modify permission decides; no base condition is checked here.
                return this.NewEntityAllowed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether project user list was changed compared to its original state.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return this.usersDirty || base.IsDirty;
            }
        }

        /// <summary>
        /// Add new project user.
        /// </summary>
        public override void AddNewEntity()
        {
            // Every entry counts, including ones marked deleted, so those users are also left out
            // of the dialog.
            var addedUserIds = new HashSet<Guid>();
            foreach (ProjectUser projectUser in this.project.Users)
            {
                addedUserIds.Add(projectUser.UserId);
            }

            var availableUsers = new List<User>();
            foreach (User user in Storage.Instance.Users.Items)
            {
                if (!user.IsDeleted && !addedUserIds.Contains(user.Id))
                {
                    availableUsers.Add(user);
                }
            }
            
            // Ordinal order is not used; string.CompareTo compares by the current culture.
            availableUsers.Sort((a, b) => a.FullName.CompareTo(b.FullName));

            var addMembers = new AddMembersDialog(availableUsers);

            // ShowDialog returns a nullable bool, so a cancelled (false) or null result adds
            // nobody.
            if (DialogHelper.ShowDialog(addMembers) == true && addMembers.SelectedUsers != null)
            {
                // The finally block makes sure EndUpdate runs even if an Add throws part way
                // through the batch.
                this.project.Users.BeginUpdate();
                try
                {
                    foreach (User user in addMembers.SelectedUsers)
                    {
                        // Each new member gets a fresh id and the Viewer role until it is edited.
                        ProjectUser projectUser = this.CreateProjectUser();
                        projectUser.User = user;
                        this.project.Users.Add(projectUser);
                    }
                }
                finally
                {
                    this.project.Users.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Resets only the local flag, so IsDirty can still be true if base.IsDirty is true.
        /// </summary>
        internal void ClearPendingChanges()
        {
            this.usersDirty = false;
        }

        protected override IEnumerable<ProjectUser> GetEntities()
        {
            var users = new List<ProjectUser>();
            foreach (ProjectUser projectUser in this.project.Users)
            {
                // Dropping entries with no User also keeps the sort below from reading FullName
                // through a null User.
                if (projectUser.IsDeleted || projectUser.User == null)
                {
                    continue;
                }

                users.Add(projectUser);
            }

            users.Sort((a, b) => a.User.FullName.CompareTo(b.User.FullName));
            return users;
        }

        protected override EntityViewModel<ProjectUser> CreateViewModel(ProjectUser projectUser)
        {
            var viewModel = new ProjectUserViewModel(projectUser);
            // Edits made to a single member, such as its role, reach this list's listeners as a
            // list change.
            viewModel.Changed.AddHandler(this, this.ProjectUser_Changed);
            return viewModel;
        }

        /// <summary>
        /// Creates new project user.
        /// </summary>
        /// <returns>New instance of <see cref="ProjectUser"/>.</returns>
        private ProjectUser CreateProjectUser()
        {
            return new ProjectUser { Id = GuidHelper.NewGuid(), Project = this.project, Role = ProjectRole.Viewer };
        }

        private void ProjectUser_Changed(object sender, EventArgs e)
        {
            this.OnChanged();
        }

        private void Project_UsersChanged(object sender, EventArgs e)
        {
            // The flag is set first, then the list is rebuilt, then listeners are told, so they
            // see the rebuilt entries.
            this.usersDirty = true;
            this.Update();
            this.OnChanged();
        }
    }
}
