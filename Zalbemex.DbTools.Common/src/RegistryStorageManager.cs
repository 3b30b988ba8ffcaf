/*
 * Keeps a most-recently-used list of IValueCollection items in memory. It persists the list under
 * a current-user registry key, one subkey per item, and mirrors it into a ToolStripMenuItem
 * drop-down. RecentItemType must be set before Load or Sort, because it is instantiated for every
 * loaded subkey and once more as the sorting comparer. Add puts new items at the front, skips
 * items Equal to an existing one and trims to MruListCount. Save rewrites the whole key from the
 * current list.
 */
namespace Zalbemex.DbTools.Common
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Windows.Forms;
    using Microsoft.Win32;

    public class RegistryStorageManager
    {
        private ArrayList _items;
        private string _regKey;
        private ToolStripMenuItem _menu = null;
        private Type _recentItemType;
        /// <summary>
        /// Default capacity. MruListCount changes it and trims the list at once.
        /// </summary>
        private int _maxCount = 1000;
        /// <summary>
        /// Public delegate field attached as the Click handler of each menu entry. The entry's Tag
        /// holds its item. It must be assigned before the menu is built, since handlers are
        /// captured at that time.
        /// </summary>
        public EventHandler MruItemClick;

        public EventHandler RecentItemAdded;

        public RegistryStorageManager()
        {
            _items = new ArrayList();
        }

        public void Load( string regKey )
        {
            // The list is cleared before the key is opened, so a missing key leaves the list empty
            // rather than stale.
            _items.Clear();
            _regKey = regKey;

            RegistryKey result = Registry.CurrentUser.OpenSubKey( _regKey, false );

            if( result == null )
                return;

            try
            {
                string[] subkeyNames = result.GetSubKeyNames();

                foreach( string subkeyName in subkeyNames )
                {
                    RegistryKey key = result.OpenSubKey( subkeyName );
                    string[] valNames = key.GetValueNames();

                    Hashtable ht = new Hashtable();

                    foreach( string valName in valNames )
                    {
                        // Values are copied into a hashtable first, and each is later stored as a
                        // string. Typed properties such as ServerType must therefore parse them
                        // back.
                        ht.Add( valName, key.GetValue( valName, "" ) );
                    }

                    // The item type needs a public parameterless constructor and must implement
                    // IValueCollection, or the cast below throws.
                    object objItem = Activator.CreateInstance( _recentItemType );
                    IValueCollection vcolItem = (IValueCollection)objItem;

                    IDictionaryEnumerator enf = ht.GetEnumerator();

                    while( enf.MoveNext() )
                    {
                        vcolItem[enf.Key.ToString()] = enf.Value.ToString();
                    }

                    key.Close();
                    _items.Add( objItem );
                }
            }
            finally
            {
                result.Close();
            }

            // Loaded items follow subkey enumeration order until this sort. Items added later are
            // not re-sorted.
            Sort();
        }

        public void Sort()
        {
            // A throwaway instance of the item type serves as comparer. RecentConnection sorts by
            // ServerName, while a type without IComparer leaves the order unchanged.
            object obj = Activator.CreateInstance( RecentItemType );

            if( obj is IComparer )
            {
                _items.Sort( ( obj as IComparer ) );
            }
        }

        public void Save( string regKey )
        {
            _regKey = regKey;
            // CreateSubKey opens the key if it already exists and creates it otherwise.
            RegistryKey result = Registry.CurrentUser.CreateSubKey( _regKey );

            try
            {
                string[] subkeyNames = result.GetSubKeyNames();

                // Existing subkeys and values are removed first. Otherwise, saving 3 items over an
                // earlier 5 would leave Item4 and Item5 behind.
                for( int i = 0 ; i < subkeyNames.Length ; i++ )
                {
                    result.DeleteSubKey( subkeyNames[i] );
                }

                string[] valNames = result.GetValueNames();

                for( int i = 0 ; i < valNames.Length ; i++ )
                {
                    result.DeleteValue( valNames[i] );
                }

                // Items are written as Item1, Item2 and so on, never more than _maxCount.
                for( int i = 0 ; i < _maxCount && i < _items.Count ; i++ )
                {
                    RegistryKey key = result.CreateSubKey( "Item" + ( i + 1 ).ToString() );

                    IValueCollection vcolItem = (IValueCollection)_items[i];
                    IDictionaryEnumerator enf = vcolItem.GetEnumerator();

                    while( enf.MoveNext() )
                    {
                        // Null values are not written. Invariant-culture conversion keeps numbers
                        // and dates readable across locales, and enums are written by member name.
                        if( enf.Value != null )
                        {
                            string val = Convert.ToString( enf.Value, CultureInfo.InvariantCulture );
                            key.SetValue( enf.Key.ToString(), val );
                        }
                    }

                    key.Close();
                }
            }
            finally
            {
                result.Close();
            }
        }

        public void Add( object info )
        {
            IValueCollection vcolItem = (IValueCollection)info;

            // Duplicates are detected with the item's own Equals. A duplicate returns at once,
            // without moving the existing item, raising RecentItemAdded or refreshing the menu.
            for( int i = 0 ; i < _items.Count ; i++ )
            {
                if( _items[i].Equals( vcolItem ) )
                {
                    return;
                }
            }

            // Trims from the end to leave room for one item. With a maximum of 5 and 5 items, one
            // is removed and the insert brings the count back to 5. A maximum of 0 or less still
            // leaves the new item alone in the list.
            while( _items.Count > 0 && _items.Count >= _maxCount )
            {
                _items.RemoveAt( _items.Count - 1 );
            }

            // Both branches leave the new item at index 0.
            if( _items.Count > 0 )
            {
                _items.Insert( 0, info );
            }
            else
            {
                _items.Add( info );
            }

            if( RecentItemAdded != null )
            {
                RecentItemAdded( this, EventArgs.Empty );
            }

            UpdateMenu();
        }

        public void UpdateMenu()
        {
            if( _menu != null )
            {
                _menu.DropDownItems.Clear();
                for( int i = 0 ; i < _items.Count ; i++ )
                {
                    string text = ( i + 1 ).ToString();

                    // The first nine entries get access keys &1 to &9. The tenth becomes "1&0", so
                    // 0 is its key, and later entries get no access key.
                    if( i < 9 )
                    {
                        text = "&" + text;
                    }
                    else if( i == 9 )
                    {
                        text = text[0] + "&" + text[1];
                    }

                    ToolStripItem item = _menu.DropDownItems.Add( text + " " + _items[i].ToString(), null, MruItemClick );
                    item.Tag = _items[i];
                }

                // The menu is disabled when the list is empty.
                _menu.Enabled = ( _menu.DropDownItems.Count > 0 );
            }
        }

        public Type RecentItemType
        {
            get { return _recentItemType; }
            set { _recentItemType = value; }
        }

        public string RegKey
        {
            get { return _regKey; }
            set { _regKey = value; }
        }

        public int MruListCount
        {
            get { return _maxCount; }
            // Trimming happens in memory only. The registry changes on the next Save.
            set
            {
                _maxCount = value;

                while( _items.Count > _maxCount )
                {
                    _items.RemoveAt( _items.Count - 1 );
                }

                UpdateMenu();
            }
        }

        public ToolStripMenuItem MenuItem
        {
            get { return _menu; }
            set
            {
                _menu = value;
                UpdateMenu();
            }
        }

        /// <summary>
        /// Returns the live list. Changes made through it skip the duplicate check, trimming and
        /// menu refresh.
        /// </summary>
        public ArrayList Items
        {
            get { return _items; }
        }
    }
}
