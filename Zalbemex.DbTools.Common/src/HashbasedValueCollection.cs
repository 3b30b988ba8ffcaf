using System.Collections;
using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Studio.Common
{
    /// <summary>
    /// Named values kept in a Hashtable; a name that was never set reads as null.
    /// </summary>
    public class HashbasedValueCollection : IValueCollection
    {
        private Hashtable _values = new Hashtable();

        public object this[string valName]
        {
            get { return _values[valName]; }
            set { _values[valName] = value; }
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public object GetValue( string key )
        {
            return _values[key];
        }

        public int Count
        {
            get { return _values.Count; }
        }
    }
}
