using System.Collections;
using System.Collections.Generic;

namespace SuperRAID.Common
{
    /// <summary>
    /// A list that is its own enumerator. GetEnumerator does not reset, so a second foreach over
    /// the same instance yields nothing until Reset is called.
    /// </summary>
    public class EnumerateBase<T> : IEnumerable, IEnumerator
    {
        protected List<T> _Items;
        int _Position;

        public EnumerateBase()
        {
            _Items = new List<T>();
            Reset();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public EnumerateBase<T> GetEnumerator()
        {
            return this;
        }

        public bool MoveNext()
        {
            _Position++;
            return (_Position < _Items.Count);
        }

        public void Reset()
        {
            _Position = -1;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public T Current
        {
            get { return _Items[_Position]; }
        }
    }
}
