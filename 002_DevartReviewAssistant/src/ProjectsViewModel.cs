/*
 * Lists stored projects for editing in the options view, with a project limit that depends on
 * licenses, a TFS import command, and a refresh when stored users change. The handler for user
 * changes is attached in the constructor and detached in Dispose. Sorting uses ProjectsComparer,
 * which applies the base ItemsComparer first and compares names only on a tie.
 */
namespace Devart.ReviewAssistant
{
    using Models;

    using Store;

    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    using Common;

    using Devart.Common;

    using VersionControl;

    using View;

    /// <summary>
    /// Projects view model.
    /// </summary>
    public class ProjectsViewModel : StorageEntityListViewModel<Project>
    {
        /// <summary>
        /// Null means the TFS client check has not run yet; after the first read the result is
        /// cached for the life of this view model.
        /// </summary>
        private bool? tfsClientExist;

        // Commands
        private ICommand importProjectsFromTfs;

        private readonly OptionsViewModel optionsViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectsViewModel"/> class.
        /// </summary>
        /// <param name="optionsViewModel">Options view model.</param>
        public ProjectsViewModel(OptionsViewModel optionsViewModel)
        {
            // Paired with RemoveHandler in Dispose.
            Storage.Instance.Users.Changed.AddHandler(this, this.Users_Changed);
            this.optionsViewModel = optionsViewModel;
            this.Update();
        }

        /// <summary>
        /// Gets options view model.
        /// </summary>
        public OptionsViewModel Options
        {
            get
            {
                return this.optionsViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether user can create new entity.
        /// </summary>
        public override bool NewEntityAllowed
        {
            get
            {
                return base.NewEntityAllowed && AccessHelper.CanAddProject();
            }
        }

        /// <summary>
        /// Gets import projects from TFS command.
        /// </summary>
        public ICommand ImportProjectsFromTfs
        {
            get
            {
                if (this.importProjectsFromTfs == null)
                {
                    // Built once on first access. It can run only when adding is allowed and a TFS
                    // client exists, so the first can-execute query also runs the TFS check.
                    this.importProjectsFromTfs = new DelegateCommand(() => this.CanAddNewEntity && this.IsTfsClientExist, () => this.ImportProjectsFromTfsHandler());
                }

                return this.importProjectsFromTfs;
            }
        }

        /// <summary>
        /// Gets a value indicating whether TFS is installed.
        /// </summary>
        public bool IsTfsClientExist
        {
            get
            {
                if (this.tfsClientExist == null)
                {
                    // Runs once. A client installed later is not seen until a new view model is
                    // created.
                    this.tfsClientExist = VCConnectionHelper.CheckTfsClientExisting();
                }

                return this.tfsClientExist.Value;
            }
        }

        protected override ItemsChangeContext<Project> ChangeContext
        {
            get
            {
                return ChangeContexts.Projects;
            }
        }

        protected override IComparer<Project> Comparer
        {
            get
            {
                // Returns a new comparer on every read.
                return new ProjectsComparer();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            Storage.Instance.Users.Changed.RemoveHandler(this, this.Users_Changed);
        }

        protected override StorageEntityViewModel<Project> CreateViewModel(Project project)
        {
            return new ProjectViewModel(project);
        }

        protected override Project CreateEntity()
        {
            return new Project { Id = GuidHelper.NewGuid() };
        }

        protected override bool CheckAvaliableToAddNewEntity()
        {
            bool checkBase = base.CheckAvaliableToAddNewEntity();
            if (checkBase)
            {
                // The default limit is one project. Any license that has not expired and is not
                // Free lifts the limit to int.MaxValue. For example, with only a Free license and
                // one project listed, 1 <= 1 is true, so the add is refused with a message. With a
                // paid license, int.MaxValue is never <= Count.
                int count = 1;
                foreach (var lic in Storage.Instance.LicensesInfo)
                {
                    if (!lic.IsExpired && lic.LicenseType != LicenseType.Free)
                    {
                        count = int.MaxValue;
                        break;
                    }
                }

                if (count <= this.Entities.Count)
                {
                    MessageWindow.Show(ResourceStrings.CantAddMoreProjectExeceedLimitCount);
                    return false;
                }
            }

            // When the base check fails, false is returned without the limit message.
            return checkBase;
        }

        /// <summary>
        /// Initiates import projects from TFS process.
        /// </summary>
        private void ImportProjectsFromTfsHandler()
        {
            // The bool result of ImportProjects is not used here.
            DialogHelper.PerformWithWaitCursor(() =>
                {
                    ProjectImporter importer = ProjectsImportFactory.CreateImporter();
                    if (importer != null)
                    {
                        importer.ImportProjects();
                    }
                });
        }

        private void Users_Changed(object sender, ItemChangesEventArgs<User> e)
        {
            // Skipped while the list is dirty, so a user change never calls OnStorageUpdated over
            // pending edits.
            if (e.HasAnyChange && !this.IsDirty)
            {
                this.OnStorageUpdated();
            }
        }

        private sealed class ProjectsComparer : ItemsComparer<Project>
        {
            protected override ItemsChangeContext<Project> ChangeContext
            {
                get
                {
                    return ChangeContexts.Projects;
                }
            }

            public override int Compare(Project a, Project b)
            {
                // The name decides only when the base comparer ties. A null name is treated as
                // empty, so "Alpha" against a null name gives "Alpha".CompareTo("") > 0, and the
                // unnamed project sorts first.
                int baseResult = base.Compare(a, b);
                if (baseResult != 0)
                {
                    return baseResult;
                }

                return (a.Name ?? String.Empty).CompareTo(b.Name ?? String.Empty);
            }
        }
    }
}
