/*
 * Wraps one Repository entity for an editable repository form. Most properties read and write
 * straight through to Entity or Entity.Info. Read-only mode comes from
 * AccessHelper.CanModifyProject on the entity's project. Which fields show depends on the
 * repository type and is decided by VCConnectionHelper. Validate adds messages from
 * RepositoryValidatorService to Errors. Removal flags the entity as deleted and then refreshes the
 * owning RepositoriesViewModel before base removal runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.Common;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// View-Model "Репозиторий".
    /// </summary>
    public class RepositoryViewModel : EntityViewModel<Repository>
    {
        /// <summary>
        /// The owning list view model; RemoveEntity calls its Update after flagging the entity
        /// deleted.
        /// </summary>
        private readonly RepositoriesViewModel _repositoriesViewModel;
        /// <summary>
        /// Created on first read of TestConnectionCommand and reused after that.
        /// </summary>
        private ICommand _testConnectionCommand;
        /// <summary>
        /// A new repository starts expanded, so its full form is shown at once.
        /// </summary>
        private bool _isExpanded;
        /// <summary>
        /// Fixed at construction; IsNew has no setter.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="repositoriesViewModel">ViewModel, содержащая этот репозиторий.</param>
        /// <param name="repository"><see cref="Repository"/>.</param>
        /// <param name="isNew">Новый репозиторий.</param>
        public RepositoryViewModel(RepositoriesViewModel repositoriesViewModel, Repository repository, bool isNew)
            : base(repository)
        {
            _repositoriesViewModel = repositoriesViewModel;
            _isExpanded = isNew;
            _isNew = isNew;
        }

        /// <summary>
        /// Определяет, является ли сущность удаляемой.
        /// </summary>
        public override bool CanRemoveEntity
        {
            // Removal needs both the base rule and modify rights on the entity's project.
            get { return base.CanRemoveEntity && AccessHelper.CanModifyProject(Entity.Project); }
        }

        /// <summary>
        /// Also limits Types to the current type and stops WorkingDirectory from rewriting the
        /// description.
        /// </summary>
        public bool IsReadonly
        {
            get { return !AccessHelper.CanModifyProject(Entity.Project); }
        }

        /// <summary>
        /// Хост.
        /// </summary>
        public string Host
        {
            get { return Entity.Info.Host; }
            set
            {
                Entity.Info.Host = value;
                // The test-connection command's can-execute check reads Host and needs it to be
                // non-empty.
                OnPropertyChanged("Host");
            }
        }

        /// <summary>
        /// Удаленная директория.
        /// </summary>
        public string RemoteDirectory
        {
            get { return Entity.Info.RemoteDirectory; }
            // Unlike Host, this setter raises no change notification.
            set { Entity.Info.RemoteDirectory = value; }
        }

        /// <summary>
        /// Рабочая директория.
        /// </summary>
        public string WorkingDirectory
        {
            get { return Entity.WorkingDirectory; }
            set
            {
                // The description is checked before the directory changes, because GetDefaultName
                // reads Entity.WorkingDirectory and would otherwise give the new default name.
                string lastPart = Description == null ? null : Description.Trim();
                // Only an empty description, or one that still equals the default name for the old
                // directory, is replaced; text the user typed is kept, and read-only forms never
                // rewrite it.
                bool isEmptyOrDefaultDescription = !IsReadonly && (string.IsNullOrEmpty(lastPart) || GetDefaultName() == lastPart);
                Entity.WorkingDirectory = value;
                if (isEmptyOrDefaultDescription)
                {
                    lastPart = GetDefaultName();
                    // If the new default name is null or empty, the old description stays as it
                    // was.
                    if (!string.IsNullOrEmpty(lastPart))
                        Description = lastPart;
                }
            }
        }

        public string LocalDirectoryTitle
        {
            get
            {
                // Git and Perforce share one title; every other type gets the second string.
                if (Entity.Info.Type == RepositoryType.Git || Entity.Info.Type == RepositoryType.Perforce)
                    return StringResolver.GetString(1489254935);
                else
                    return StringResolver.GetString(1489254963);
            }
        }

        public string LocalDirectoryImageToolTip
        {
            get
            {
                // There are three cases: Git or Perforce, None, and all other types.
                if (Entity.Info.Type == RepositoryType.Git || Entity.Info.Type == RepositoryType.Perforce)
                    return StringResolver.GetString(1489255000);
                if (Entity.Info.Type == RepositoryType.None)
                    return StringResolver.GetString(1489241595);
                return StringResolver.GetString(1489241399);
            }
        }

        public bool UseCustomWorkingDirectory
        {
            get { return Entity.UseCustomWorkingDirectory; }
            set { Entity.UseCustomWorkingDirectory = value; }
        }

        /// <summary>
        /// Описание репозитория.
        /// </summary>
        public string Description
        {
            get { return Entity.Description; }
            set { Entity.Description = value; }
        }

        /// <summary>
        /// Тип репозитория.
        /// </summary>
        public EnumDescription<RepositoryType> Type
        {
            // A new EnumDescription is built from the entity's type on each read.
            get { return EnumDescription.FromValue(Entity.Info.Type); }
            set
            {
                Entity.Info.Type = value.Value;
                // Only "Type" is raised here; the visibility, tooltip and title properties that
                // depend on the type are not.
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Доступные типы репозиториев.
        /// </summary>
        public List<EnumDescription<RepositoryType>> Types
        {
            get
            {
                List<EnumDescription<RepositoryType>> result = new List<EnumDescription<RepositoryType>>();
                // An editable form offers six types in a fixed order; a read-only form offers only
                // the current type, so the choice cannot change.
                if (!IsReadonly)
                {
                    foreach (RepositoryType type in new RepositoryType[] {
                        RepositoryType.SVN,
                        RepositoryType.TFS,
                        RepositoryType.Git,
                        RepositoryType.Perforce,
                        RepositoryType.Mercurial,
                        RepositoryType.None })
                    {
                        result.Add(EnumDescription.FromValue(type));
                    }
                }
                else
                {
                    result.Add(Type);
                }
                return result;
            }
        }

        #region Commands

        public ICommand TestConnectionCommand
        {
            get
            {
                if (_testConnectionCommand == null)
                {
                    // Runs only when Host is non-empty; the success message appears only if a
                    // connection was created and TestConnection returned true.
                    _testConnectionCommand = new DelegateCommand(() => !string.IsNullOrEmpty(Host),
                        () =>
                        {
                            // The using block disposes the connection even if the test throws.
                            using (var conn = VCConnectionFactory.CreateConnection(Entity))
                            {
                                DialogHelper.PerformWithWaitCursor(() =>
                                {
                                    // A null connection or a failed test shows no message here.
                                    if (conn != null && conn.TestConnection())
                                        MessageWindow.Show(StringResolver.GetString(1489255112), MessageIconType.Info, string.Empty, MessageBoxButton.OK);
                                });
                            }
                        });
                }

                return _testConnectionCommand;
            }
        }

        #endregion

        /// <summary>
        /// Отображен ли репозиторий развернутым в виде полной формы.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Новый ли репозиторий.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
        }

        #region Visibility

        public bool ShowHostField
        {
            // Each flag asks VCConnectionHelper about the current type; the working directory
            // field is shown for every type.
            get { return VCConnectionHelper.HasHost(Type.Value); }
        }

        public bool ShowWorkingDirectoryField
        {
            get { return true; }
        }

        public bool ShowRemoteDirectoryField
        {
            get { return VCConnectionHelper.HasRemoteDirectory(Type.Value); }
        }

        public bool ShowUrlField
        {
            get { return VCConnectionHelper.HasUrl(Type.Value); }
        }

        public bool ShowTestConnection
        {
            get { return VCConnectionHelper.HasConnection(Type.Value); }
        }

        #endregion

        #region Tooltips

        public string HostToolTip
        {
            get
            {
                // Mercurial gets its own host and remote-directory tooltips; all other types share
                // the second string.
                if (Entity.Info.Type == RepositoryType.Mercurial)
                    return StringResolver.GetString(1489241133);
                else
                    return StringResolver.GetString(1489241154);
            }
        }

        public string RemoteDirectoryToolTip
        {
            get
            {
                if (Entity.Info.Type == RepositoryType.Mercurial)
                    return StringResolver.GetString(1489242008);
                else
                    return StringResolver.GetString(1489242045);
            }
        }

        public string UrlToolTip
        {
            get { return StringResolver.GetString(1489242069); }
        }

        public string WorkingDirectoryToolTip
        {
            get { return StringResolver.GetString(1489241886); }
        }

        #endregion

        /// <summary>
        /// Проверяет валидность View-Model.
        /// </summary>
        /// <returns><b>true</b> - View-Model прошел валидацию. <b>false</b> - в View-Model содержатся ошибки.</returns>
        public override bool Validate()
        {
            // The &= operator does not short-circuit, so the service still runs and adds its
            // messages after the base check fails.
            bool it = base.Validate();

            IList<string> messages;
            it &= RepositoryValidatorService.Validate(Entity, out messages);

            // The service may leave messages null; in that case nothing is added.
            if (messages != null)
            {
                foreach (string message in messages)
                {
                    Errors.Add(new EntityViewModelError(message));
                }
            }

            // Errors added by the base check also fail validation here.
            it &= Errors.Count == 0;

            return it;
        }

        public override bool ContainEntity(Repository entity)
        {
            // A null entity never matches; a match is decided by Id, not by reference.
            if (entity == null)
                return false;
            return Entity.Id == entity.Id;
        }

        public void ResetToDefaults()
        {
            // UpdateAllProperties refreshes every binding after custom working directory use is
            // turned off.
            UseCustomWorkingDirectory = false;
            UpdateAllProperties();
        }

        public void CheckDescription()
        {
            // Fills a blank or whitespace-only description with the default name; unlike the
            // WorkingDirectory setter, it ignores IsReadonly.
            string lastPart = Description != null ? Description.Trim() : null;
            if (string.IsNullOrEmpty(lastPart))
                Description = GetDefaultName();
        }

        #region EntityViewModel overrides

        /// <summary>
        /// Удаляет сущность.
        /// </summary>
        /// <returns>Результат операции.</returns>
        protected override OperationResult RemoveEntity()
        {
            // Only an entity still in its project's Repositories list is flagged deleted and the
            // list refreshed; base removal runs in either case.
            if (Entity.Project.Repositories.Contains(Entity))
            {
                Entity.IsDeleted = true;
                _repositoriesViewModel.Update();
            }

            return base.RemoveEntity();
        }

        #endregion

        #region Implementation

        private string GetDefaultName()
        {
            // The default name is the last part of the working directory, as returned by
            // PathHelper.GetLastPart.
            return PathHelper.GetLastPart(Entity.WorkingDirectory);
        }

        #endregion Implementation

    }
}
