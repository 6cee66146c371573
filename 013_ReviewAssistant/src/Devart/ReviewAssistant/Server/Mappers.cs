/*
 * The names the service's partial files give to ModelMapper's copies between the database entities and the
 * models (ModelMapper.cs of the global-namespace copy, built), joined here to the ModelMapper method that does
 * each job.
 */
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Server
{
  internal static class DataMapper
  {
    public static void MapUser(Data.User dst, Models.User src) { ModelMapper.FillUserData(dst, src); }
    public static void MapProject(Data.Project dst, Models.Project src) { ModelMapper.FillProjectData(dst, src); }
    public static void MapProjectUser(Data.ProjectUser dst, Models.ProjectUser src) { ModelMapper.FillProjectUserData(dst, src); }
    public static void MapRepository(Data.Repository dst, Models.Repository src) { ModelMapper.FillRepositoryData(dst, src); }
  }

  internal static class EntityAdapter
  {
    public static void CopyBack(Data.Review dst, Models.Review src) { ModelMapper.FillReviewData(dst, src); }
    public static void CopyBack(Data.CommentPosition dst, Models.CommentPosition src) { ModelMapper.FillCommentPositionData(dst, src); }
    public static Models.CommentPosition CopySimpleInfoBack(Data.CommentPosition src) { return ModelMapper.ToCommentPositionModel(src); }
  }

  internal static class Serializer
  {
    public static Models.Review DeserializeReview(Data.Review src) { return ModelMapper.ToReviewModel(src); }
    public static void ApplyAssignee(Data.ReviewAssignee dst, Models.ReviewAssignee src) { ModelMapper.FillReviewAssigneeData(dst, src); }
    public static void FillReviewer(Models.Reviewer dst, Data.Reviewer src) { ModelMapper.FillReviewerModel(dst, src); }
    public static void ApplyReviewer(Data.Reviewer dst, Models.Reviewer src) { ModelMapper.FillReviewerData(dst, src); }
  }

  internal static class Mapper
  {
    public static Data.ReviewRepository ModelToData(Models.ReviewRepository src) { return ModelMapper.ToReviewRepositoryData(src); }
    public static Data.ReviewEdition ModelToData(Models.ReviewEdition src) { return ModelMapper.ToReviewEditionData(src); }
    public static Data.FileItem ModelToData(Models.FileItem src) { return ModelMapper.ToFileItemData(src); }
  }

  internal static class ModelConverter
  {
    public static void ToComment(Data.Comment dst, Models.Comment src) { ModelMapper.FillCommentData(dst, src); }
    public static void ToReply(Data.Reply dst, Models.Reply src) { ModelMapper.FillReplyData(dst, src); }
  }

  internal static class LinqToEntitiesConverter
  {
    public static Models.Reviewer ConvertExternal(Data.Reviewer src) { return ModelMapper.ToReviewerModel(src); }
    public static Models.ReviewAssignee ConvertExternal(Data.ReviewAssignee src) { return ModelMapper.ToReviewAssigneeModel(src); }
    public static Models.Watcher ConvertExternal(Data.Watcher src) { return ModelMapper.ToWatcherModel(src); }
    public static Models.ReviewRepository ConvertExternal(Data.ReviewRepository src) { return ModelMapper.ToReviewRepositoryModel(src); }
    public static Models.ReviewEdition ConvertExternal(Data.ReviewEdition src) { return ModelMapper.ToReviewEditionModel(src); }
    public static Models.FileItem ConvertExternal(Data.FileItem src) { return ModelMapper.ToFileItemModel(src); }
  }

  internal static class EntityModelExtensions
  {
    public static Models.Review GetReview(this Data.Review src) { return ModelMapper.ToReviewModel(src); }
    public static Models.Comment ToModel(this Data.Comment src) { return ModelMapper.ToCommentModel(src); }
    public static Models.Reply ToModel(this Data.Reply src) { return ModelMapper.ToReplyModel(src); }
    public static Models.CommentPosition ToModel(this Data.CommentPosition src) { return ModelMapper.ToCommentPositionModel(src); }
    public static Models.Project ToModel(this Data.Project src) { return ModelMapper.ToProjectModel(src); }
  }
}
