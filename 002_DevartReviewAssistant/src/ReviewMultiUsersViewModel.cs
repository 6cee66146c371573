/*
 * Keeps a lazily built list of participant view models in step with an editable collection of
 * participant models that a subclass supplies. Reading Participants rebuilds the list whenever it
 * no longer matches the collection, and it hooks each view model's Removed event so that removing
 * a row deletes its model. Adds, removals and user swaps change the collection between BeginUpdate
 * and EndUpdate, then announce the three bound properties. Adds and removals also mark the review
 * dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public abstract class ReviewMultiUsersViewModel<TModel, TViewModel> : ReviewUsersViewModel, IMultiUsersViewModel
		where TModel : ModelBase<TModel>, IParticipantItem, new()
		where TViewModel : ReviewUserViewModel<TModel>
	{
		#region Fields

		/// <summary>
		/// Holds one view model per model in EditableParticipants, at the same index; it is null
		/// until Participants is first read and again after ForceUpdate.
		/// </summary>
		private IList<TViewModel> participants;
		private ICommand addNewCommand;
		private ICommand cancelCommand;

		#endregion

		#region Properties


		public ICommand CancelCommand
		{
			get
			{
				if (cancelCommand == null)
				{
					// The command is always enabled, and it does nothing until the list has been
					// built.
					cancelCommand = new DelegateCommand(
						() => true,
						() =>
						{
							if (participants == null)
							{
								return;
							}

							foreach (var viewModel in participants)
							{
								viewModel.Cancel();
							}
						});
				}

				return cancelCommand;
			}
		}

		public ICommand AddNewCommand
		{
			get
			{
				if (addNewCommand == null)
				{
					// The dirty flag is set only when AddNewParticipant kept its new row; a row
					// dropped for lack of project users leaves the review unchanged.
					addNewCommand = new DelegateCommand(CanAddNew, () =>
					{
						if (AddNewParticipant())
						{
							Review.IsDirty = true;
						}
					});
				}

				return addNewCommand;
			}
		}

		protected abstract ItemCollection<TModel> EditableParticipants { get; }

		public IList<TViewModel> Participants
		{
			get
			{
				// For example, with three models and three view models where only the second no
				// longer matches, all three view models are built again.
				if (participants == null || IsNeedCreationParticipants())
				{
					participants = new List<TViewModel>();
					// This is read once, so every view model in this pass gets the same
					// permission.
					bool canModifyEntity = Review.CanModifyUserRoles;
					foreach (var model in EditableParticipants)
					{
						var viewModel = CreateViewModel(model, canModifyEntity);
						viewModel.Removed += OnParticipantRemovedEvent;
						participants.Add(viewModel);
					}
				}

				return participants;
			}
		}

		public bool ShowParticipantsSection
		{
			// An empty section is still shown when participants may be modified, so that adding
			// remains possible.
			get { return (Participants != null && Participants.Count > 0) || CanModifyReviewParticipant(); }
		}

		public bool HasParticipantInEditMode
		{
			get
			{
				if (participants != null)
				{
					return participants.Any(a => a.IsInEditMode);
				}

				return false;
			}
		}

		private bool CanAddNew()
		{
			// Adding is blocked while any row has no user and no current position in its project
			// user list, which allows one blank row at a time.
			return CanModifyReviewParticipant() && !CanAddNewParticipant();
		}

		private bool CanAddNewParticipant()
		{
			if (participants != null)
			{
				return participants.Any(a => !a.CurrentUserId.HasValue && a.ProjectUsers.CurrentPosition < 0);
			}

			return false;
		}

		#endregion

		#region Constructor

		public ReviewMultiUsersViewModel(ReviewViewModel review) : base(review)
		{
		}

		#endregion Constructor

		#region Methods

		public User[] GetAddedParticipants()
		{
			// Returns one user per model, in collection order, taking each model's User as it
			// stands.
			return Array.ConvertAll(EditableParticipants.ToArray(), a => a.User);
		}

		public virtual Predicate<object> GetUsersFilter()
		{
			return null;
		}

		/// <summary>
		/// Only the first model holding oldUser is changed; each view model then resets its project
		/// users so the choice lists reflect the swap.
		/// </summary>
		public virtual void ReplaceUser(User oldUser, User newUser)
		{
			foreach (var model in EditableParticipants)
			{
				if (model.User == oldUser)
				{
					model.User = newUser;
					break;
				}
			}

			foreach (var participantsViewModel in Participants)
			{
				participantsViewModel.ResetProjectUsers();
			}

			RefreshParticipants();
		}

		/// <summary>
		/// Builds the participant view models again on the next read and announces the lists.
		/// </summary>
		public void ForceUpdate()
		{
			// Clearing the cache forces a rebuild on the next read, even when the collection still
			// matches.
			participants = null;
			RefreshParticipants();
		}

		/// <summary>
		/// Announces each participant's user again, so that its status picture is read anew.
		/// </summary>
		public void UpdateImages()
		{
			RefreshParticipantViewModels();
		}

		internal void RefreshParticipantViewModels()
		{
			if (participants != null)
			{
				foreach (var participant in participants)
				{
					participant.NotifyUserChanged();
				}
			}
		}

		#endregion Methods

		#region Protected methods

		protected abstract TViewModel CreateViewModel(TModel model, bool canModifyEntity);

		internal override void RefreshParticipants()
		{
			OnPropertyChanged("ShowParticipantsSection");
			OnPropertyChanged("Participants");
			OnPropertyChanged("HasParticipantInEditMode");
		}

		protected void CancelEditParticipants()
		{
			// Needs the list to be built first, because the loop reads the field directly.
			foreach (var viewModel in participants)
			{
				if (viewModel.IsInEditMode)
				{
					viewModel.Cancel();
				}
			}
		}

		protected void AddAndApplyNewParticipant(User user)
		{
			EditableParticipants.BeginUpdate();
			try
			{
				// The new model gets its user at once, whereas AddNewParticipant leaves the user
				// empty for the row to choose.
				var newModel = new TModel {Id = GuidHelper.NewGuid(), Review = Review.Editable, User = user};
				EditableParticipants.Add(newModel);
			}
			finally
			{
				EditableParticipants.EndUpdate();
			}

			RefreshParticipants();
			Review.IsDirty = true;
		}

		protected bool AddNewParticipant()
		{
			EditableParticipants.BeginUpdate();
			try
			{
				var newModel = new TModel {Id = GuidHelper.NewGuid(), Review = Review.Editable};
				EditableParticipants.Add(newModel);
				// Reading Participants sees that the collection grew by one and rebuilds, so the
				// last view model belongs to newModel.
				TViewModel newViewModel = Participants.LastOrDefault();
				if (newViewModel == null)
				{
					return false;
				}

				// With no project users to choose from, the blank model is removed again; the
				// finally block still ends the update and refreshes.
				if (newViewModel.ProjectUsers.Count == 0)
				{
					MessageWindow.Show(Resources.Strings.ReviewParticipantsNoMembersToAdd, MessageIconType.Info, System.Windows.MessageBoxButton.OK);
					EditableParticipants.Remove(newModel);
					return false;
				}

				return true;
			}
			finally
			{
				EditableParticipants.EndUpdate();
				RefreshParticipants();
			}
		}

		#endregion

		#region Private methods

		private bool IsNeedCreationParticipants()
		{
			if (participants.Count != EditableParticipants.Count)
			{
				return true;
			}

			for (int index = 0; index < participants.Count; index++)
			{
				if (!participants[index].IsParticipantEquals(EditableParticipants[index]))
				{
					return true;
				}
			}

			return false;
		}

		private void OnParticipantRemovedEvent(object sender, ParamEventArgs<TModel> e)
		{
			EditableParticipants.BeginUpdate();
			try
			{
				// The match is by Id; when no model matches, nothing is removed, but the review is
				// still refreshed and marked dirty.
				int p = EditableParticipants.FindIndex(a => a.Id == e.Param.Id);
				if (p >= 0)
				{
					EditableParticipants.RemoveAt(p);
				}
			}
			finally
			{
				EditableParticipants.EndUpdate();
			}

			RefreshParticipants();
			Review.IsDirty = true;
			Review.UpdateRoleProperties();
		}

		#endregion
	}
}
