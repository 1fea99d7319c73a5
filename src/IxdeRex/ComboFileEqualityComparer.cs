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
        IngoreCaseDictionary _ingoreCaseDictionary = null;
        public ComboFileEqualityComparerList()
        {
            _ingoreCaseDictionary = new IngoreCaseDictionary();
        }

        public void Add(ComboFile obj)
        {
            _ingoreCaseDictionary.Add(obj.Path, null);
        }

        public bool Contains(ComboFile obj)
        {
            return _ingoreCaseDictionary.ContainsKey(obj.Path);
        }

        public void Dispose()
        {
            _ingoreCaseDictionary = null;
        }
    }
}
