/*
 * Interface for a string-keyed value bag with a read-write indexer, GetValue lookup, Count and a
 * dictionary enumerator. RegistryStorageManager fills items through the indexer when loading and
 * walks GetEnumerator when saving.
 */
using System.Collections;
using Zalbemex.DbTools.Studio.Common;
using Microsoft.Win32;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Summary description for IValueCollection.
    /// </summary>
    public interface IValueCollection
    {
        object this[string valName] { get; set; }
        IDictionaryEnumerator GetEnumerator();
        object GetValue( string key );
        int Count { get; }
    }
}
