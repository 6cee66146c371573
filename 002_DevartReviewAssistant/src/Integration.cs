/*
 * Defines the base for pulling user accounts from an external directory and turning them into
 * application User records. Subclasses supply locations, users and a connection check. The public
 * wrappers route those calls through CatchIntegrationExceptions, which reports an
 * IntegrationException in a message window and returns the default value. GetUsers uses GetUserMap
 * to hide directory users that already have a live record, and GetUser builds the record for one
 * that is imported.
 */
using System;
using Devart.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Implementations throw this for failures that are shown to the user. Any other exception
	/// passes through the public wrappers unchanged.
	/// </summary>
	public class IntegrationException : Exception
	{
		public IntegrationException(string message)
			: base(message)
		{
		}
	}

	[CLSCompliant(true)]
	public abstract class Integration
	{
		protected Integration()
		{
		}

		/// <summary>
		/// Reuses oldUser's Id only when that record is deleted, so the new record carries the
		/// deleted one's identity. In every other case, including a null oldUser, a new Guid is
		/// assigned.
		/// </summary>
		public static User GetUser(IntegrationUser integrationUser, User oldUser)
		{
			var newUser = new User();
			// EndUpdate sits in finally, so the update scope is closed even if a property setter
			// throws.
			newUser.BeginUpdate();
			try
			{
				if (oldUser != null && oldUser.IsDeleted)
				{
					newUser.Id = oldUser.Id;
				}
				else
				{
					newUser.Id = GuidHelper.NewGuid();
				}
				newUser.PrincipalGuid = integrationUser.Guid;
				newUser.RowInfo.Created = DateTimeHelper.Now;
				newUser.RowInfo.Modified = DateTimeHelper.Now;
				newUser.IsAdmin = false;
				newUser.IsDeleted = false;
				newUser.Name = integrationUser.ShortLogOn;
				newUser.Password = string.Empty;
				newUser.Initials = string.Empty;
				if (!string.IsNullOrEmpty(integrationUser.FullName))
				{
					newUser.FullName = integrationUser.FullName;
				}
				else
				{
					newUser.FullName = integrationUser.ShortLogOn;
				}
				// Mail and the external fields are copied only when non-empty. Otherwise they keep
				// whatever a new User holds.
				if (!string.IsNullOrEmpty(integrationUser.Mail))
				{
					newUser.Email = integrationUser.Mail;
				}
				if (!string.IsNullOrEmpty(integrationUser.ExternalServerUrl))
				{
					newUser.ExternalServerUrl = integrationUser.ExternalServerUrl;
				}
				if (!string.IsNullOrEmpty(integrationUser.ExternalUserId))
				{
					newUser.ExternalUserId = integrationUser.ExternalUserId;
				}
			}
			finally
			{
				newUser.EndUpdate();
			}
			return newUser;
		}

		/// <summary>
		/// Indexes the existing users once and returns a lookup that tries, in order, external
		/// server plus id, principal Guid, login name and email. It returns the first hit or null.
		/// A later user with the same key replaces an earlier one in the index.
		/// </summary>
		public static Func<IntegrationUser, User> GetUserMap(User[] existingUsers)
		{
			Dictionary<string, User> byExternalUserId = new Dictionary<string, User>();
			Dictionary<Guid, User> byGuid = new Dictionary<Guid, User>();
			Dictionary<string, User> byLoweredName = new Dictionary<string, User>();
			Dictionary<string, User> byLoweredEmail = new Dictionary<string, User>();
			foreach (var user in existingUsers)
			{
				if (!string.IsNullOrEmpty(user.ExternalServerUrl) && !string.IsNullOrEmpty(user.ExternalUserId))
				{
					// The server part is upper-cased but the id keeps its case, e.g. server "srv"
					// and id "42" give "SRV$42".
					var key = string.Join("$", new[] { user.ExternalServerUrl.ToUpperInvariant(), user.ExternalUserId });
					byExternalUserId[key] = user;
				}
				// Users with a principal Guid are indexed only by that Guid, so they are never
				// matched by name or email.
				if (user.PrincipalGuid.HasValue)
				{
					byGuid[user.PrincipalGuid.Value] = user;
				}
				else
				{
					if (!string.IsNullOrEmpty(user.Name))
					{
						byLoweredName[user.Name.ToUpperInvariant()] = user;
					}
					if (!string.IsNullOrEmpty(user.Email))
					{
						byLoweredEmail[user.Email.ToUpperInvariant()] = user;
					}
				}
			}
			return intItegratedUser =>
				{
					// A directory user without a login name never matches anything.
					if (string.IsNullOrEmpty(intItegratedUser.ShortLogOn))
					{
						return null;
					}
					User user = null;
					if (!string.IsNullOrEmpty(intItegratedUser.ExternalServerUrl) && !string.IsNullOrEmpty(intItegratedUser.ExternalUserId))
					{
						var key = string.Join("$", new[] { intItegratedUser.ExternalServerUrl.ToUpperInvariant(), intItegratedUser.ExternalUserId });
						byExternalUserId.TryGetValue(key, out user);
					}
					if (user == null)
					{
						if (intItegratedUser.Guid.HasValue)
						{
							byGuid.TryGetValue(intItegratedUser.Guid.Value, out user);
						}
					}
					if (user == null)
					{
						byLoweredName.TryGetValue(intItegratedUser.ShortLogOn.ToUpperInvariant(), out user);
					}
					if (user == null && !string.IsNullOrEmpty(intItegratedUser.Mail))
					{
						byLoweredEmail.TryGetValue(intItegratedUser.Mail.ToUpperInvariant(), out user);
					}
					return user;
				};
		}

		protected abstract IntegrationLocation[] GetLocationsInternal();

		protected abstract IntegrationLocation GetDefaultLocationInternal();

		protected abstract IntegrationUser[] GetUsersInternal(IntegrationLocation location, string filter);

		protected abstract bool CheckConnectionInternal();

		/// <summary>
		/// This call is not wrapped, so an IntegrationException here reaches the caller.
		/// </summary>
		public IntegrationLocation GetDefaultLocation()
		{
			return GetDefaultLocationInternal();
		}

		public IntegrationUser[] GetUsers(IntegrationLocation location, string filter, User[] existingUsers)
		{
			return CatchIntegrationExceptions(() =>
				{
					var users = GetUsersInternal(location, filter).ToList();
					Func<IntegrationUser, User> map = GetUserMap(existingUsers);
					// Drops directory users already linked to a live record. Users with no match,
					// or matched only to a deleted record, stay in the list.
					users.RemoveAll(c => { var user = map(c); return user != null && !user.IsDeleted; });
					return users.ToArray();
				});
		}

		public bool CheckConnection()
		{
			return CatchIntegrationExceptions(CheckConnectionInternal);
		}

		public virtual User CreateUser(IntegrationUser integrationUser, User oldUser)
		{
			return GetUser(integrationUser, oldUser);
		}

		public IntegrationLocation[] GetLocations()
		{
			return CatchIntegrationExceptions(GetLocationsInternal);
		}

		/// <summary>
		/// Only IntegrationException is caught. The result is then default: null for the array
		/// methods and false for CheckConnection.
		/// </summary>
		private TResultType CatchIntegrationExceptions<TResultType>(Func<TResultType> action)
		{
			try
			{
				return action.Invoke();
			}
			catch (IntegrationException e)
			{
				MessageWindow.Show("Integration Error", MessageIconType.Error, e.Message, MessageBoxButton.OK);
				return default(TResultType);
			}
		}
	}
}
