/*
 * Replaces the tables LogEntries, MailQueueLogEntries and NotifyQueueLogEntries with a new table
 * MailQueueEntries that holds each queued mail directly, with recipient, sender, body, subject and
 * retry counters. Foreign keys and indexes on the old tables are removed first, then the new table
 * is created, and the old tables are dropped last. No rows are copied into the new table, and Down
 * throws, so the step cannot be undone.
 */
namespace Devart.ReviewAssistant.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DeletedLogEntriesAndNotifyQueueLogEntries : DbMigration
    {
        public override void Up()
        {
            // MailQueueLogEntries and NotifyQueueLogEntries reference LogEntries, so these keys
            // must be gone before LogEntries can be dropped.
            DropForeignKey("dbo.LogEntries", "CommentId", "dbo.Comments");
            DropForeignKey("dbo.MailQueueLogEntries", "LogEntryId", "dbo.LogEntries");
            DropForeignKey("dbo.MailQueueLogEntries", "UserId", "dbo.Users");
            DropForeignKey("dbo.NotifyQueueLogEntries", "LogEntryId", "dbo.LogEntries");
            DropForeignKey("dbo.NotifyQueueLogEntries", "UserId", "dbo.Users");
            DropForeignKey("dbo.LogEntries", "ReviewId", "dbo.Reviews");
            DropForeignKey("dbo.LogEntries", "UserId", "dbo.Users");
            DropIndex("dbo.LogEntries", new[] { "UserId" });
            DropIndex("dbo.LogEntries", new[] { "ReviewId" });
            DropIndex("dbo.LogEntries", new[] { "CommentId" });
            DropIndex("dbo.MailQueueLogEntries", new[] { "LogEntryId" });
            DropIndex("dbo.MailQueueLogEntries", new[] { "UserId" });
            DropIndex("dbo.NotifyQueueLogEntries", new[] { "LogEntryId" });
            DropIndex("dbo.NotifyQueueLogEntries", new[] { "UserId" });
            // RecipientId and SenderId both point to dbo.Users and each gets its own index;
            // LastRetry and NumberOfAttempts are required.
            CreateTable(
                "dbo.MailQueueEntries",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        RecipientId = c.Guid(nullable: false),
                        SenderId = c.Guid(nullable: false),
                        BodyHtml = c.String(),
                        Subject = c.String(),
                        Submitted = c.DateTime(nullable: false),
                        LastRetry = c.DateTime(nullable: false),
                        NumberOfAttempts = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Users", t => t.RecipientId)
                .ForeignKey("dbo.Users", t => t.SenderId)
                .Index(t => t.RecipientId)
                .Index(t => t.SenderId);
            
            // By now every constraint between these three tables is gone, so their drop order no
            // longer matters.
            DropTable("dbo.LogEntries");
            DropTable("dbo.MailQueueLogEntries");
            DropTable("dbo.NotifyQueueLogEntries");
        }
        
        public override void Down()
        {
            throw new NotSupportedException();
        }
    }
}
