/*
 * Adds an unbounded string column Branches to dbo.ReviewRepositories. Down throws
 * NotSupportedException, so the migrator cannot roll this step back.
 */
namespace Devart.ReviewAssistant.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddBranchesToReviewRepository : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReviewRepositories", "Branches", c => c.String());
        }
        
        public override void Down()
        {
            throw new NotSupportedException();
        }
    }
}
