/*
 * Nested receivers of the review service that build data from the database context.
 * ReviewsReciever picks non-deleted projects by a case-insensitive name-or-id filter, builds a
 * deferred query of review ids narrowed by date and status filters, and can split id arrays into
 * chunks of 1000. ReviewStatusReceiver keeps its constructor arguments in read-only fields and
 * exposes whatever result SetData last stored.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using Project = Devart.ReviewAssistant.Data.Project;
using Review = Devart.ReviewAssistant.Data.Review;
using ReviewAssistantContext = Devart.ReviewAssistant.Data.ReviewAssistantContext;
using ReviewEdition = Devart.ReviewAssistant.Data.ReviewEdition;

namespace Devart.ReviewAssistant.Server {
  internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp {
    #region Nested Classes

    private sealed partial class ReviewsReciever {

        /// <summary>
        /// Groups ids by index divided by 1000, so 2500 ids give chunks of 1000, 1000 and 500; an
        /// empty array gives an empty list.
        /// </summary>
        private List<Guid[]> Flatten( Guid[] ids ) {

        return ids.Select( ( id, idx ) => new {Idx = idx, Id = id} ).GroupBy( i => i.Idx / 1000 ).Select( g => g.Select( i => i.Id ).ToArray() ).ToList();
		}

		private List<Models.Project> ReceiveProjects() {
		  IQueryable<Project> proj = _data.Projects.Where( p => !p.IsDeleted );
          // An empty project filter means every non-deleted project is returned.
          bool addAll = _filter.Projects.Count == 0;
			List<Project> projs = new List<Project>();

		  List<Models.Project> projsX = new List<Models.Project>();

		  HashSet<string> names = new HashSet<string>();

		  // Filter entries are upper-cased so they match either a project name or its Guid text
		  // regardless of case.
		  foreach ( string s in _filter.Projects )
		    names.Add( s.ToUpperInvariant() );

          // Enumerating the query loads all non-deleted projects, and the name-or-id match then
          // runs in memory.
          foreach ( Project p in proj ) {
		    string pi = p.Id.ToString().ToUpperInvariant();
		    string pn = p.Name.ToUpperInvariant();
			if ( addAll || names.Contains( pi ) || names.Contains(pn) )
				projs.Add ( p );
		  }
		  foreach ( Project p in projs )
		    projsX.Add( p.ToModel() );

		  return projsX;
		}

		/// <summary>
		/// Returns an unexecuted query; filters are applied only when the caller enumerates it.
		/// </summary>
		private IQueryable<Guid> ReceiveReviewsByProjectIds(IEnumerable<Guid> ids) {
		  IQueryable<Review> reviews = _data.Reviews.Where( r => ids.Contains( r.ProjectId ) && !r.IsDeleted );
        
		  // DateTime.MinValue marks an unset bound; Since bounds are inclusive and Till bounds
		  // exclusive.
		  if ( _filter.CreatedSince != DateTime.MinValue )
		    reviews = reviews.Where( r => r.RowInfo.Created >= _filter.CreatedSince );

		  if ( _filter.CreatedTill != DateTime.MinValue)
		    reviews = reviews.Where( r => r.RowInfo.Created < _filter.CreatedTill );
		  
		  if (_filter.ModifiedSince != DateTime.MinValue)
		    reviews = reviews.Where( r => r.RowInfo.Modified >= _filter.ModifiedSince );

		  if (_filter.ModifiedTill != DateTime.MinValue)
		    reviews = reviews.Where( r => r.RowInfo.Modified < _filter.ModifiedTill );

          // An empty status list applies no status restriction.
          if ( _filter.Statuses.Count > 0 )
		    reviews = reviews.Where( r => _filter.Statuses.Contains( r.Status ) );

		  return reviews.Select( r => r.Id );
		}
    }

    private sealed partial class ReviewStatusReceiver {
      #region  implements

      private readonly ReviewAssistantService _service;
      private readonly LoginInfo _login;
      private readonly DataFilterType _dataFilter;
      private readonly string _filterText;
      private readonly int _reviewNumericId;
      private readonly int _commentNumericId;

      private ReviewStatusData _result;

      public ReviewStatusReceiver( ReviewAssistantService service, LoginInfo login, DataFilterType dataFilter, string filterText, int reviewNumericId, int commentNumericId ) {
        _service = service;
        _login = login;
        _dataFilter = dataFilter;
        _filterText = filterText;
        _reviewNumericId = reviewNumericId;
        _commentNumericId = commentNumericId;
      }

      /// <summary>
      /// Stays null until SetData has been called.
      /// </summary>
      public ReviewStatusData Data {
        get {
          return _result;
        }
      }

      private void SetData( ReviewStatusData data ) {
        _result = data;
      }

      #endregion

    }

    #endregion
  }

}
