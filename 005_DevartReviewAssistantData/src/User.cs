/*
 * Models an application user. It holds a login name, password, initials, full name, e-mail and
 * admin flag, an optional principal Guid, an external-server identity, the last activity time and
 * notification preferences.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Data
{
  public class User : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public User()
    {
      // Both complex types start non-null, and a new user gets OnlyUserIsInvolved for all four
      // notification kinds.
      NotificationPreferences = new NotificationPreferences();
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual string Name { get; set; }
    public virtual Guid? PrincipalGuid { get; set; }
    public virtual string Initials { get; set; }
    public virtual string Password { get; set; }
    public virtual string FullName { get; set; }
    public virtual bool IsAdmin { get; set; }
    public virtual string Email { get; set; }
    public virtual string ExternalServerUrl { get; set; }
    public virtual string ExternalUserId { get; set; }
    public virtual NotificationPreferences NotificationPreferences { get; set; }
    public virtual DateTime? LastActivity { get; set; }
    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }
  }
}
