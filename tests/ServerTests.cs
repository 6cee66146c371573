using System;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The server's start and the operations a client calls first, through the real host (ServerFixture) and a
  /// WCF channel made by BindingHelper, as the clients make it.
  /// </summary>
  public class ServerTests : IClassFixture<ServerFixture>
  {
    private readonly ServerFixture server;

    public ServerTests(ServerFixture server)
    {
      this.server = server;
    }

    [Fact]
    public void PlainGetOfTheServiceUrlReturnsTheHelpText()
    {
      string help = server.GetHelp();

      Assert.Contains("<ReviewAssistantVersion", help);
      Assert.Contains("\"Full\":\"" + InstallInfoHelper.ReviewAssistantVersion + "\"", help);
      Assert.Contains("\"Brief\":\"" + InstallInfoHelper.ReviewAssistantBriefVersion + "\"", help);
    }

    [Fact]
    public void ContractAndProductVersion()
    {
      IReviewAssistantService channel = server.CreateChannel();
      try
      {
        Assert.Equal(ContractInfo.ContractVersion, channel.GetContractVersion());
        Assert.Equal(InstallInfoHelper.ReviewAssistantVersion, channel.GetProductVersion());
        Assert.True(BindingHelper.CheckContract(channel, server.Url).IsOk);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }

    [Fact]
    public void DefaultAdministratorLogsInAndAWrongPasswordIsRefused()
    {
      IReviewAssistantService channel = server.CreateChannel();
      try
      {
        OperationResult accepted = channel.CheckLogin(server.AdminLoginInfo);
        Assert.Equal(OperationResultStatus.Ok, accepted.Status);

        OperationResult refused = channel.CheckLogin(ServerFixture.Login(ServerFixture.AdminLogin, "wrong password"));
        Assert.Equal(OperationResultStatus.InvalidLogin, refused.Status);

        OperationResult unknown = channel.CheckLogin(ServerFixture.Login("nobody", "nothing"));
        Assert.Equal(OperationResultStatus.InvalidLogin, unknown.Status);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }

    [Fact]
    public void SetNewPasswordSetsTheEmptyPasswordOfALocalUserOnly()
    {
      IReviewAssistantService channel = server.CreateChannel();
      try
      {
        // A password that is set already is not overwritten by a caller who need not know it.
        OperationResult refused = channel.SetNewPassword(ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword("new secret"));
        Assert.Equal(OperationResultStatus.InvalidLogin, refused.Status);

        server.QueryScalar("UPDATE Users SET Password = '' WHERE IsAdmin = 1");
        Assert.Equal(OperationResultStatus.EmptyUserPassword, channel.CheckLogin(ServerFixture.Login(ServerFixture.AdminLogin, "")).Status);
        OperationResult set = channel.SetNewPassword(ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword("new secret"));
        Assert.Equal(OperationResultStatus.Ok, set.Status);
        Assert.Equal(OperationResultStatus.Ok, channel.CheckLogin(ServerFixture.Login(ServerFixture.AdminLogin, "new secret")).Status);

        OperationResult unknown = channel.SetNewPassword("nobody", PasswordEncodeHelper.EncodePassword("x"));
        Assert.Equal(OperationResultStatus.InvalidLogin, unknown.Status);

        // Back to the password the other tests log in with.
        server.QueryScalar("UPDATE Users SET Password = '' WHERE IsAdmin = 1");
        Assert.True(channel.SetNewPassword(ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword(ServerFixture.AdminLogin)).IsOk);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }

    [Fact]
    public void TheFirstStartCreatedTheSchemaAndOneAdministratorAndARestartKeepsThem()
    {
      Assert.Equal(1L, Convert.ToInt64(server.QueryScalar("SELECT COUNT(*) FROM Users WHERE IsAdmin = 1")));
      long users = Convert.ToInt64(server.QueryScalar("SELECT COUNT(*) FROM Users"));

      server.Restart();

      Assert.Equal(users, Convert.ToInt64(server.QueryScalar("SELECT COUNT(*) FROM Users")));
      IReviewAssistantService channel = server.CreateChannel();
      try
      {
        Assert.Equal(OperationResultStatus.Ok, channel.CheckLogin(server.AdminLoginInfo).Status);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }
  }
}
