using System.Linq;
using Devart.Common;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  public class CommandLineParserTests
  {
    [Fact]
    public void ParsesCommandOptionsValuesAndFlag()
    {
      var args = CommandLineParser.Parse("api.exe comments -project A B --status=Pending -t \"my title\" /v -limit 5");

      string[] expected = { "comments", "[project]", "A", "B", "[status]", "Pending", "[t]", "my title", "[v]", "[limit]", "5" };
      Assert.Equal(expected, args.Select(a => a.IsCommand ? "[" + a.ArgumentName + "]" : a.ArgumentName).ToArray());
    }
  }
}
