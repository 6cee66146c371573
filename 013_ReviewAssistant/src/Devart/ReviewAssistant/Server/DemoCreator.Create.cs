/*
 * The DemoCreator members its callers name and no part holds, written from them: Create (CreateSample) and
 * GenerateDemoUsers (ServerService, after an installation on LocalDB), which run the steps the class holds.
 */
using System.Linq;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal sealed partial class DemoCreator
  {
    public static void GenerateDemoUsers(ReviewAssistantContext context)
    {
      new DemoCreator(context).Create();
    }

    /// <summary>
    /// Adds the demo users that are missing, replaces an earlier demo project and creates the demo project.
    /// </summary>
    private void Create()
    {
      CreateDemoUsers(HandleDemoUsers());
      _context.SaveChanges();

      Project oldProject = _context.Projects.FirstOrDefault(p => p.Id == ProjectId);
      if (oldProject != null)
        Remove(_context, oldProject);

      CreateDemoProject();
    }
  }
}
