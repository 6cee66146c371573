/*
 * The ReviewAssistantService members its partial files call under names the other parts give them, joined
 * here to the member that stands (written from the callers): the login check (Authenticate,
 * ReviewAssistantService.Authentication.cs) as CheckLogin, CheckLoginAccess (for the reporters) and Check.
 */
using System;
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

    private OperationResult CheckLogin(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login)
    {
      Guid? principalGuid;
      return Authenticate(context, loginInfo, now, out login, out principalGuid);
    }

    private OperationResult CheckLogin(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login, out Guid? principalGuid)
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
  }
}
