/*
 * Set of ComboFile paths used to drop repeats during a merge; keys are lowercased, so
 * "/Scripts/A.js" and "/scripts/a.js" match.
 */
using System;

namespace IxdeRex
{
    internal interface IEqualityComparerList<T> : IDisposable
    {
        void Add(T obj);

        bool Contains(T obj);
    }

    internal class ComboFileEqualityComparerList : IEqualityComparerList<ComboFile>
    {
        IgnoreCaseDictionary _ignoreCaseDictionary = null;
        public ComboFileEqualityComparerList()
        {
            _ignoreCaseDictionary = new IgnoreCaseDictionary();
        }

        public void Add(ComboFile obj)
        {
            // Adding a path that is already present throws, so callers check Contains first.
            _ignoreCaseDictionary.Add(obj.Path, null);
        }

        public bool Contains(ComboFile obj)
        {
            return _ignoreCaseDictionary.ContainsKey(obj.Path);
        }

        public void Dispose()
        {
            _ignoreCaseDictionary = null;
        }
    }
}
