/*
 * Equality here means x begins with y, ignoring case, so a search with this comparer finds parts
 * that start with a given prefix.
 */
using System;
using System.Collections.Generic;

namespace IxdeRex
{
    public class ContentTypeEqualityComparer : EqualityComparer<string>
    {
        public override bool Equals(string x, string y)
        {
            return x.StartsWith(y,true,null);
        }

        public override int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }
}
