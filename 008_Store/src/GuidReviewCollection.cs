using System;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// The storage's reviews; a review is also found by one of its review repositories.
  /// </summary>
  public class GuidReviewCollection : GuidItemCollection<Review>
  {
    public Review GetReviewByReviewRepository(Guid reviewRepositoryId)
    {
      return Find(review =>
      {
        foreach (ReviewRepository reviewRepository in review.Repositories)
          if (reviewRepository.Id == reviewRepositoryId)
            return true;
        return false;
      });
    }
  }
}
