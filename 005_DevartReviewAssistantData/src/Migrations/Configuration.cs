/*
 * Migration settings for ReviewAssistantContext: only explicit migrations run, each command may
 * take 180 seconds, and seeding adds no data.
 */
using System.Data.Entity.Migrations;

namespace Devart.ReviewAssistant.Data.Migrations
{
    public sealed class Configuration : DbMigrationsConfiguration<ReviewAssistantContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            CommandTimeout = 180;
        }

        protected override void Seed(ReviewAssistantContext context)
        {
        }
    }
}
