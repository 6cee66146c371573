/*
 * Replaces the flag HasDefect on dbo.Comments with an integer Type, carrying each old flag over
 * before the flag column goes.
 */
namespace Devart.ReviewAssistant.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeHasDefectToCommentTypeInComment : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Comments", "Type", c => c.Int(nullable: false));
            // Rows with HasDefect 0 get Type 0; rows with HasDefect 1 get Type 3.
            Sql(@"
UPDATE Comments
SET Type = 0
WHERE HasDefect = 0;
UPDATE Comments
SET Type = 3
WHERE HasDefect = 1;");
            // Must come after the UPDATE, which still reads HasDefect.
            DropColumn("dbo.Comments", "HasDefect");
        }
        
        public override void Down()
        {
            throw new NotSupportedException();
        }
    }
}
