using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// Represents a view model for a review user.
    /// </summary>
    /// <typeparam name="TModel"> The participant model type. </typeparam>
    public abstract class ReviewUserViewModel<TModel> : ViewModelBase, IEditParticipant
        where TModel : ModelBase<TModel>, IParticipantItem, new()
    {
        private readonly TModel _participant;
        private readonly bool _canModifyEntity;
        private ICommand _removeCommand;
        private bool _isInEditMode;
        private IMultiUsersViewModel _parentContainer;
        private CollectionView _allUsers;


        /// <summary>
        /// Initializes a new instance of the <see cref="ReviewUserViewModel{T}"/> class for the specified participant
        /// with the given container and permissions.
        /// </summary>
        /// <param name="parentContainer"> A parent view model of participants container. </param>
        /// <param name="participant"> The participant. </param>
        /// <param name="canModifyEntity"> Indicates whether the current user can modify a review participant. </param>
        /// <exception cref="ArgumentNullException"> <para>The <paramref name="participant"/> is <c>null</c>.</para></exception>
        public ReviewUserViewModel(IMultiUsersViewModel parentContainer, TModel participant, bool canModifyEntity)
        {
            if (participant == null)
                throw new ArgumentNullException("participant");

            _participant = participant;
            _canModifyEntity = canModifyEntity;
            _parentContainer = parentContainer;

            if (participant.User == null)
            {
                _isInEditMode = true;
            }
        }


        /// <summary>
        /// Occurs when the participant is removed.
        /// </summary>
        public event ParamEventHandler<TModel> Removed;

        /// <summary>
        /// Gets a participant identification display value.
        /// </summary>
        /// <value> The participant identification. </value>
        public string Participant
        {
            get
            {
                bool isExternal = true;
                if (_participant.User != null)
                {
                    var projectUsers = _participant.Review.Project.Users;

                    foreach (var item in projectUsers)
                    {
                        if (item.User.Id == _participant.User.Id)
                        {
                            isExternal = false;
                            break;
                        }
                    }

                    var userViewModel = new UserPresentationViewModel(_participant.User, isExternal);
                    return userViewModel.Description;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the user edit control.
        /// </summary>
        /// <value> <c>true</c> if the user edit control is started in edit mode; otherwise, <c>false</c>. </value>
        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                if (_isInEditMode != value)
                {
                    _isInEditMode = value;
                    OnPropertyChanged("IsInEditMode");
                    if (_isInEditMode)
                    {
                        ResetProjectUsers();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the command used to remove the review user.
        /// </summary>
        /// <value> The remove command. </value>
        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    _removeCommand = new DelegateCommand(
                        () => true,
                        OnRemoved);
                }
                return _removeCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to allow a user to edit a review entity.
        /// </summary>
        /// <value> <c>true</c> if the user can edit a review entity; otherwise, <c>false</c>. </value>
        public bool CanModifyEntity
        {
            get { return _canModifyEntity; }
        }

        /// <summary>
        /// Gets the collection of users available to select.
        /// </summary>
        /// <value> The collection of users. </value>
        public CollectionView ProjectUsers
        {
            get
            {
                if (_allUsers == null)
                {
                    var addedUsers = new List<User>(_parentContainer.GetAddedParticipants());
                    addedUsers.Remove(_participant.User);
                    var projectId = _parentContainer.Review.Editable.ProjectId;

                    _allUsers = UserHelper.GetUsers(projectId,
                        _participant.User,
                        u =>
                        {
                            var projectRole = Storage.Instance.Projects.GetProjectUserRole(projectId, u.UserId);
                            return projectRole != ProjectRole.Viewer && !addedUsers.Contains(u.User);
                        });

                    _allUsers.Filter = _parentContainer.GetUsersFilter();
                }

                return _allUsers;
            }
        }

        /// <summary>
        /// Gets the id of the user. 
        /// Equals <c>null</c> if the participant has no user.
        /// </summary>
        public Guid? CurrentUserId
        {
            get
            {
                Guid? userId = null;
                if (Model.User != null)
                {
                    userId = Model.User.Id;
                }
                return userId;
            }
        }

        /// <summary>
        /// Gets the review view.
        /// </summary>
        public ReviewViewModel Review => _parentContainer.Review;

        /// <summary>
        /// Gets a value indicating whether to allow empty users.
        /// </summary>
        public bool AllowNullUsers
        {
            get { return false; }
        }

        protected TModel Model
        {
            get { return _participant; }
        }

        /// <summary>
        /// Applies the user.
        /// </summary>
        /// <param name="newUser"> The user. </param>
        public void ApplyUser(User newUser)
        {
            IsInEditMode = false;

            if (newUser == null)
                return;

            // если текущий пользователь и новый - один и тот же, то обмен пользователей не требуется
            if (_participant.User != null && _participant.User.Id == newUser.Id)
            {
                return;
            }

            _parentContainer.ReplaceUser(_participant.User, newUser);
            NotifyUserChanged();
        }

        /// <summary>
        /// Cancels the edition.
        /// </summary>
        public void Cancel()
        {
            if (_participant.User == null)
            {
                OnRemoved();
            }

            IsInEditMode = false;
        }

        /// <summary>
        /// Determines whether a specified participant is the same as the model instance.
        /// </summary>
        /// <param name="participant"> The participant to compare with the model instance. </param>
        /// <returns>
        /// true if the specified participant is the same as the model instance; otherwise false.
        /// </returns>
        public bool IsParticipantEquals(TModel participant)
        {
            return ReferenceEquals(Model, participant);
        }

        internal void NotifyUserChanged()
        {
            OnPropertyChanged("CurrentUserId");
        }

        internal void ResetProjectUsers()
        {
            _allUsers = null;
            OnPropertyChanged("ProjectUsers");
        }

        private void OnRemoved()
        {
            if (Removed != null)
            {
                Removed(this, ParamEventArgs.From(_participant));
            }
        }
    }
}
