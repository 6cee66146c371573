/*
 * Alters dbo.Users.LastActivity to a DateTime column with the builder's default nullability. Down
 * throws, so the change cannot be reverted.
 */
namespace Devart.ReviewAssistant.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SetLastActivityAsNullable : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Users", "LastActivity", c => c.DateTime());
        }
        
        public override void Down()
        {
            throw new NotSupportedException();
        }
    }
}
