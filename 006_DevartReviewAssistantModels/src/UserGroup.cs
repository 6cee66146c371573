/*
 * Holds a group of user Guids with value equality. Two groups are equal when their lists have the
 * same length and the same Guid at each position, and the hash uses the same ordered list.
 */
using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Models
{
    public class UserGroup
    {
        List<Guid> _users;

        public UserGroup()
        {
            _users = new List<Guid>();
        }

        public UserGroup(List<Guid> userGroup)
        {
            // Sorts the passed list in place and keeps that same list, so the caller sees it
            // reordered and later changes to it show up here. Sorting makes {B, A} and {A, B}
            // equal.
            userGroup.Sort((x, y) => x.CompareTo(y));
            _users = userGroup;
        }

        public List<Guid> Users
        {
            get { return _users; }
        }

        public override bool Equals(Object obj)
        {
            // Counts are compared first, so the element loop never indexes past either list.
            return obj is UserGroup && (obj as UserGroup).Users.Count == this.Users.Count?
                CheckUserGroupEqual(obj as UserGroup, this) : false;
        }


        public override int GetHashCode()
        {
            int hash = 17;
            foreach (Guid user in _users)
            {
                // Order-sensitive: each Guid updates hash * 31 + its hash, and unchecked lets
                // overflow wrap. An empty group hashes to 17.
                hash = unchecked(hash * 31 + user.GetHashCode());
            }
            return hash;
        }


        private bool CheckUserGroupEqual(UserGroup u1, UserGroup u2)
        {
            for (int i = 0; i < u2.Users.Count; i++)
            {
                if (u1.Users[i] != u2.Users[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
