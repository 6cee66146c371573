namespace Devart.ReviewAssistant
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using Models;

    using Store;

    /// <summary>
    /// Allows to select project.
    /// </summary>
    public static class ProjectSelector
    {
        /// <summary>
        /// Selects a project from active projects list.
        /// </summary>
        /// <param name="itemType">Item type to lookup.</param>
        /// <returns>
        /// Selected project or <see langword="null"/> in case of select operation failure.
        /// </returns>
        public static Project SelectCurrentProject(string itemType)
        {
            return SelectCurrentProject(null, itemType);
        }

        /// <summary>
        /// Selects a project from list of specified projects.
        /// </summary>
        /// <param name="projects">
        /// List of projects to select from.
        /// </param>
        /// <param name="itemType">Item type to lookup.</param>
        /// <returns>
        /// Selected project or <see langword="null"/> in case of select operation failure.
        /// </returns>
        public static Project SelectCurrentProject(IList<Project> projects, string itemType)
        {
            if (projects == null)
            {
                projects = new List<Project>(AccessHelper.AllActiveProjects());
            }

            if (projects.Count == 0)
            {
                return null;
            }

            Project selectedProject = null;
            if (projects.Count == 1)
            {
                selectedProject = projects[0];
            }
            else
            {
                var items = new List<Tuple<string, ImageSource>>();
                Project currentProject = Storage.Instance.CurrentProject;
                int initialIndex = -1;
                projects = projects.OrderBy(a => a.Name).ToList();
                foreach (Project project in projects)
                {
                    if (currentProject != null && currentProject.Id == project.Id)
                    {
                        initialIndex = items.Count;
                    }
                    
                    items.Add(Tuple.Create(project.Name, Images.Project));
                }

                int cancelIndex = items.Count;
                
                items.Add(Tuple.Create(ResourceStrings.DoNotOverwriteItem + itemType.ToLowerInvariant(), Images.Cancel));

                var selectProjectDialog = new View.ChooseDialog(itemType + ResourceStrings.Project, ResourceStrings.Select, items, initialIndex, cancelIndex);
                DialogHelper.ShowDialog(selectProjectDialog);
                if (selectProjectDialog.SelectedIndex >= 0)
                {
                    selectedProject = projects[selectProjectDialog.SelectedIndex];
                }
            }

            if (selectedProject != null)
            {
                Storage.Instance.SetCurrentProject(selectedProject);
            }

            return selectedProject;
        }
    }
}
