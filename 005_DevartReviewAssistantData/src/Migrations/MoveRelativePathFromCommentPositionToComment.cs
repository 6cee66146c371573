/*
 * Moves RelativePath from dbo.CommentPositions onto dbo.Comments, copying one value per comment
 * before the source column is dropped.
 */
namespace Devart.ReviewAssistant.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MoveRelativePathFromCommentPositionToComment : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Comments", "RelativePath", c => c.String());
            // Each comment takes the non-empty path of its newest position by Created; a comment
            // with no such position gets NULL.
            Sql(@"
UPDATE Comments
SET RelativePath = (
    SELECT TOP 1 RelativePath 
    FROM CommentPositions
    WHERE Comments.Id = CommentPositions.CommentId AND 
          RelativePath <> ''
    ORDER BY Created DESC);");
            DropColumn("dbo.CommentPositions", "RelativePath");
        }
        
        public override void Down()
        {
            throw new NotSupportedException();
        }
    }
}
