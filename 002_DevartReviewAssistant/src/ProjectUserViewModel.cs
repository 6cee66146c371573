namespace Devart.ReviewAssistant
{
    using System.Collections.Generic;

    using Common;
    using Contracts;
    using Models;
    using Store;

    /// <summary>
    /// Represents the project user view model.
    /// </summary>
    public class ProjectUserViewModel : EntityViewModel<ProjectUser>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectUserViewModel"/> class.
        /// </summary>
        /// <param name="projectUser">Project user.</param>
        public ProjectUserViewModel(ProjectUser projectUser)
            : base(projectUser, UpdateMode.Update)
        {
        }

        /// <summary>
        /// Gets a value indicating whether current entity can be removed.
        /// </summary>
        public override bool CanRemoveEntity
        {
            get
            {
                return base.CanRemoveEntity && AccessHelper.CanModifyProject(this.Entity.Project);
            }
        }

        /// <summary>
        /// Gets project user full name.
        /// </summary>
        public string UserName
        {
            get
            {
                if (this.Entity.User != null)
                {
                    if (this.Entity.User.IsDeleted)
                    {
                        return this.Entity.User.FullName + ResourceStrings.DeletedUserMark;
                    }

                    return this.Entity.User.FullName;
                }

                return "Unknown";
            }
        }

        /// <summary>
        /// Gets a value indicating whether project user can be editable.
        /// </summary>
        public bool IsReadonly
        {
            get
            {
                return !AccessHelper.CanModifyProject(this.Entity.Project);
            }
        }

        /// <summary>
        /// Gets or sets the project user role.
        /// </summary>
        public EnumDescription<ProjectRole> Role
        {
            get
            {
                return EnumDescription.FromValue(this.Entity.Role);
            }

            set
            {
                if (value != null && this.Entity.Role != value.Value)
                {
                    this.Entity.Role = value.Value;
                }
            }
        }

        /// <summary>
        /// Gets collection of available project user roles.
        /// </summary>
        public List<EnumDescription<ProjectRole>> Roles
        {
            get
            {
                var roles = new List<EnumDescription<ProjectRole>>();
                if (this.IsReadonly)
                {
                    roles.Add(this.Role);
                }
                else
                {
                    foreach (ProjectRole role in System.Enum.GetValues(typeof(ProjectRole)))
                    {
                        roles.Add(EnumDescription.FromValue(role));
                    }
                }

                return roles;
            }
        }

        /// <summary>
        /// Determines whether the specified entity is present in this entity view model.
        /// </summary>
        /// <param name="entity">Entity to check.</param>
        /// <returns><b>true</b> if this entity view model contains the specified entity; otherwise, <b>false</b>.</returns>
        public override bool ContainEntity(ProjectUser entity)
        {
            if (entity == null)
            {
                return false;
            }

            return this.Entity.Id == entity.Id;
        }

        public override bool Validate()
        {
            var result = base.Validate();
            if (this.Entity.User == null)
            {
                result = false;
                this.Errors.Add(new EntityViewModelError(ResourceStrings.UserMustBeSpecified));
            }

            return result;
        }

        protected override OperationResult RemoveEntity()
        {
            if (this.Entity.Project.Users.Contains(this.Entity))
            {
                this.Entity.Project.Users.Remove(this.Entity);
            }

            return base.RemoveEntity();
        }
    }
}
