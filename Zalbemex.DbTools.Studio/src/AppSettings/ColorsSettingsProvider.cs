/*
 * Stores the colour settings as strings under one fixed key in the current user's registry hive,
 * one value per setting name. Reading fills each requested setting from its stored string when one
 * exists. Writing saves only changed settings and creates the key if needed.
 */
using System.Collections.Specialized;
using System.Configuration;
using Microsoft.Win32;

namespace Zalbemex.DbTools.Studio.AppSettings
{
    /// <summary>
    /// Keeps the colour settings per user, as serialized strings under the user's registry key.
    /// </summary>
    public class ColorsSettingsProvider : SettingsProvider
    {
        private const string RegKey = @"Software\Zalbemex\DbTools\Colors";

        public override string ApplicationName
        {
            // The name is fixed and assignments are ignored.
            get { return "DbTools"; }
            set { }
        }

        public override void Initialize( string name, NameValueCollection config )
        {
            // ProviderBase.Initialize rejects a null name, so the type name is used when none is
            // given.
            base.Initialize( name ?? GetType().Name, config );
        }

        public override SettingsPropertyValueCollection GetPropertyValues( SettingsContext context, SettingsPropertyCollection collection )
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            using( RegistryKey key = Registry.CurrentUser.OpenSubKey( RegKey ) )
            {
                foreach( SettingsProperty property in collection )
                {
                    SettingsPropertyValue value = new SettingsPropertyValue( property );
                    // A missing key or value leaves SerializedValue unset, so the setting falls
                    // back to its DefaultSettingValue.
                    object stored = key == null ? null : key.GetValue( property.Name );
                    if( stored != null )
                        value.SerializedValue = stored;
                    values.Add( value );
                }
            }
            return values;
        }

        public override void SetPropertyValues( SettingsContext context, SettingsPropertyValueCollection collection )
        {
            using( RegistryKey key = Registry.CurrentUser.CreateSubKey( RegKey ) )
            {
                foreach( SettingsPropertyValue value in collection )
                {
                    // Values are written with ToString, so they come back as strings for the
                    // settings system to deserialize.
                    if( value.IsDirty && value.SerializedValue != null )
                        key.SetValue( value.Name, value.SerializedValue.ToString() );
                }
            }
        }
    }
}
