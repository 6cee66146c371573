/*
 * Groups comment positions by the id of their comment, one list per comment. Add and Remove keep
 * the lists in step and drop a key once its list is empty. Merge folds in new positions, replacing
 * an existing one that has the same revision.
 */
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Models
{
	public class CommentPositions : System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<CommentPosition>>
	{
		public CommentPositions()
		{
		}

		/// <summary>
		/// Each list is copied into a new list that holds the same position objects. A key already
		/// present here makes Add throw.
		/// </summary>
		public void Assign(CommentPositions positions)
		{
			foreach (var kvp in positions)
			{
				var list = new List<CommentPosition>(kvp.Value);
				this.Add(kvp.Key, list);
			}
		}

		public void Remove(CommentPosition position)
		{
			List<CommentPosition> list;
			if (this.TryGetValue(position.CommentId, out list))
			{
				list.Remove(position);
				// Removing the key keeps empty lists out of the map.
				if (list.Count == 0)
				{
					this.Remove(position.CommentId);
				}
			}
		}

		public void Add(CommentPosition position)
		{
			List<CommentPosition> list;
			if (!this.TryGetValue(position.CommentId, out list))
			{
				list = new List<CommentPosition>();
				this.Add(position.CommentId, list);
			}

			list.Add(position);
		}

		/// <summary>
		/// Existing positions are indexed by revision, with null treated as "". A new position
		/// replaces the one with the same revision in place and is otherwise appended. For example,
		/// existing [r1, r2] merged with [r2', r3] gives [r1, r2', r3]. When the id is absent, the
		/// passed list itself is stored, not a copy.
		/// </summary>
		public void Merge(System.Guid commentId, List<CommentPosition> newPositions)
		{
			List<CommentPosition> list;
			if (this.TryGetValue(commentId, out list))
			{
				var dict = new Dictionary<string, int>();
				for (int i = 0; i < list.Count; i++)
				{
					// With repeated revisions, the later index overwrites the earlier one, so only
					// the last such position can be replaced.
					dict[list[i].Revision ?? string.Empty] = i;
				}

				foreach (var src in newPositions)
				{
					int index;
					if (dict.TryGetValue(src.Revision ?? string.Empty, out index))
					{
						list[index] = src;
					}
					else
					{
						list.Add(src);
					}
				}
			}
			else
			{
				this.Add(commentId, newPositions);
			}
		}
	}
}
