/*
 * The ReviewAssistantService members its partial files call under names the other parts give them, joined
 * here to the member that stands (written from the callers):
 *  - the login check (Authenticate, ReviewAssistantService.Authentication.cs): CheckLogin, VerifyLogin, CheckLoginInternal,
 *    CheckLoginAccess, Check; its cache (fLicenseCache): awc;
 *  - the data reads of GetData: GetFilteredIds (GetFilteredProjectIds), ReadReviews (FillReviews),
 *    ReadComments (GetComments); HasFixedAdmin (HasOrHistoricalAdminInTheProject).
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal sealed partial class ReviewAssistantService
  {
    /// <summary>
    /// Whether the host is open (the console start ends when the service's start failed).
    /// </summary>
    internal static bool IsOpen
    {
      get { return CheckOpen(); }
    }

    private Dictionary<string, Tuple<OperationResultStatus, UserLogin, Guid?>> awc
    {
      get { return fLicenseCache; }
    }

    private OperationResult CheckLogin(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login)
    {
      Guid? principalGuid;
      return Authenticate(context, loginInfo, now, out login, out principalGuid);
    }

    private OperationResult CheckLogin(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login, out Guid? principalGuid)
    {
      return Authenticate(context, loginInfo, now, out login, out principalGuid);
    }

    private OperationResult VerifyLogin(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login)
    {
      return CheckLogin(context, loginInfo, now, out login);
    }

    private OperationResult CheckLoginInternal(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login, out Guid? principalGuid)
    {
      return Authenticate(context, loginInfo, now, out login, out principalGuid);
    }

    internal OperationResult CheckLoginAccess(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login)
    {
      return CheckLogin(context, loginInfo, now, out login);
    }

    private OperationResult Check(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login)
    {
      return CheckLogin(context, loginInfo, now, out login);
    }

    private bool HasFixedAdmin(ReviewAssistantContext context)
    {
      return HasOrHistoricalAdminInTheProject(context);
    }

    private IList<Guid> GetFilteredIds(UserLogin login, ProjectFilter filter, IEnumerable<Guid> projectIds)
    {
      return GetFilteredProjectIds(login, filter, projectIds);
    }

    private void ReadReviews(ReviewAssistantContext context, UserLogin login, DataFilter dataFilter, IList<Guid> projectIds,
      out ReviewsData data, out List<Guid> reviewIds, out DateTime revisionDateTime)
    {
      FillReviews(context, login, dataFilter, projectIds, out data, out reviewIds, out revisionDateTime);
    }

    private CommentsData ReadComments(ReviewAssistantContext context, UserLogin login, DataFilter filter, IList<Guid> projectIds,
      List<Guid> reviewIds, DateTime lastReposition)
    {
      return GetComments(context, login, filter, projectIds, reviewIds, lastReposition);
    }
  }
}
