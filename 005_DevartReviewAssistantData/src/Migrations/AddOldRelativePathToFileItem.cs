/*
 * Adds a string column OldRelativePath to dbo.FileItems. Down throws NotSupportedException, so
 * this step cannot be reverted by the migrator.
 */
namespace Devart.ReviewAssistant.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddOldRelativePathToFileItem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.FileItems", "OldRelativePath", c => c.String());
        }
        
        public override void Down()
        {
            throw new NotSupportedException();
        }
    }
}
