/*
 * Adds a Guid column ReferenceId to dbo.MailQueueEntries. Down throws, so the change is one-way.
 */
namespace Devart.ReviewAssistant.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedReferenceIdToMailQueueEntry : DbMigration
    {
        public override void Up()
        {
            // nullable: false makes ReferenceId required, so every row holds a Guid once this
            // runs.
            AddColumn("dbo.MailQueueEntries", "ReferenceId", c => c.Guid(nullable: false));
        }
        
        public override void Down()
        {
            throw new NotSupportedException();
        }
    }
}
