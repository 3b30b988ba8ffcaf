namespace Zalbemex.DbTools.Common
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Windows.Forms;
    using Microsoft.Win32;

    public class RegistryStorageManager
    {
        private ArrayList _files;
        private string _regKey;
        private ToolStripMenuItem _menu = null;
        private Type _recentItemType;
        private int _count = 1000;
        public EventHandler MruItemClick;

        public EventHandler RecentItemAdded;

        public RegistryStorageManager()
        {
            _files = new ArrayList();
        }

        public void Load( string regKey )
        {
            _files.Clear();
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
                        ht.Add( valName, key.GetValue( valName, "" ) );
                    }

                    Type itemType = _recentItemType;
                    object objFile = Activator.CreateInstance( itemType );
                    IValueCollection vcolFile = (IValueCollection)objFile;

                    IDictionaryEnumerator enf = ht.GetEnumerator();

                    while( enf.MoveNext() )
                    {
                        vcolFile[enf.Key.ToString()] = enf.Value.ToString();
                    }

                    key.Close();
                    _files.Add( objFile );
                }
            }
            finally
            {
                result.Close();
            }

            Sort();
        }

        public void Sort()
        {
            object obj = Activator.CreateInstance( RecentItemType );

            if( obj is IComparer )
            {
                _files.Sort( ( obj as IComparer ) );
            }
        }

        public void Save( string regKey )
        {
            _regKey = regKey;
            RegistryKey result = Registry.CurrentUser.CreateSubKey( _regKey );

            try
            {
                string[] subkeyNames = result.GetSubKeyNames();

                for( int i = 0 ; i < subkeyNames.Length ; i++ )
                {
                    result.DeleteSubKey( subkeyNames[i] );
                }

                string[] valNames = result.GetValueNames();

                for( int i = 0 ; i < valNames.Length ; i++ )
                {
                    result.DeleteValue( valNames[i] );
                }

                for( int i = 0 ; i < _count && i < _files.Count ; i++ )
                {
                    RegistryKey key = result.CreateSubKey( "Item" + ( i + 1 ).ToString() );

                    IValueCollection vcolFile = (IValueCollection)_files[i];
                    IDictionaryEnumerator enf = vcolFile.GetEnumerator();

                    while( enf.MoveNext() )
                    {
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
            IValueCollection vcolFile = (IValueCollection)info;

            for( int i = 0 ; i < _files.Count ; i++ )
            {
                if( _files[i].Equals( vcolFile ) )
                {
                    return;
                }
            }

            while( _files.Count > 0 && _files.Count >= _count )
            {
                _files.RemoveAt( _files.Count - 1 );
            }

            if( _files.Count > 0 )
            {
                _files.Insert( 0, info );
            }
            else
            {
                _files.Add( info );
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
                for( int i = 0 ; i < _files.Count ; i++ )
                {
                    string text = ( i + 1 ).ToString();

                    if( i < 9 )
                    {
                        text = "&" + text;
                    }
                    else if( i == 9 )
                    {
                        text = text[0] + "&" + text[1];
                    }

                    ToolStripItem item = _menu.DropDownItems.Add( text + " " + _files[i].ToString(), null, MruItemClick );
                    item.Tag = _files[i];
                }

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
            get { return _count; }
            set
            {
                _count = value;

                while( _files.Count > _count )
                {
                    _files.RemoveAt( _files.Count - 1 );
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

        public ArrayList Items
        {
            get { return _files; }
        }
    }
}
