/*
 * Defines the user's colour choices for the studio's grids and for SQL syntax highlighting as
 * typed properties over the base class's string-keyed store. Loading and saving go to
 * ColorsSettingsProvider through the class attribute. Each getter casts the stored object back to
 * System.Drawing.Color, and each setter writes under a key equal to the property's name. One
 * shared instance, created when the type is first used, is reached through Default. The
 * constructor assigns three of the colours through their setters, so a new instance holds those
 * values instead of the attribute defaults.
 */
using System;
using Zalbemex.DbTools.Common.AppSettings;

namespace Zalbemex.DbTools.Studio.AppSettings
{
    /// <summary>
    /// The settings system asks ColorsSettingsProvider to load and save the properties below, and
    /// that provider keeps the colours under the current user's registry hive.
    /// </summary>
    [global::System.Configuration.SettingsProvider( typeof( ColorsSettingsProvider ) )]
    internal sealed class ColorSettings : CustomAppSettingsBase
    {
        /// <summary>
        /// Default settings sink
        /// </summary>
        private static ColorSettings _defaultInstance = new ColorSettings();

        /// <summary>
        /// Default settings instance
        /// </summary>
        public static ColorSettings Default
        {
            get
            {
                // Always the same object, created once by the static initializer. Every caller
                // shares it, so a colour changed through Default is seen by all other readers of
                // Default.
                return _defaultInstance;
            }
        }
        
        /// <summary>
        /// Initializer for the colors settings to fall-back on
        /// </summary>
		public ColorSettings()
        {
            // Default general colors
            this.GridHighlightColor = System.Drawing.Color.FromArgb( 255, 62, 0 );
            // These assignments run through the property setters. GridHighlightColor above gets
            // red 255, green 62, blue 0, while its attribute names Red. This line repeats the
            // attribute's LightGreen.
            this.SelectedMeasurementColumnBackColor = System.Drawing.Color.LightGreen;
            // Red 255, green 223, blue 120.
            this.AggregationRowBackColor = System.Drawing.Color.FromArgb( 255, 223, 120 );
        }

		/// <summary>
		/// User-scoped, so each Windows user has a separate value. The default string is a known
		/// colour name, here the system Info colour, and it is turned into a Color when nothing is
		/// stored.
		/// </summary>
		[global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Measurement column back color" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Info" )]
        public global::System.Drawing.Color MeasurementColumnBackColor
        {
            get
            {
                // The cast assumes the store holds a Color under this key; any other object throws
                // InvalidCastException. The key string must stay equal to the property name, which
                // is also the name the provider reads and writes in the registry.
                return ( ( global::System.Drawing.Color )( this["MeasurementColumnBackColor"] ) );
            }
            set
            {
                // This only changes the in-memory value. The provider writes to the registry when
                // settings are saved, and then only values marked dirty.
                this["MeasurementColumnBackColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Selected Measurement column back color" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "LightGreen" )]
        public global::System.Drawing.Color SelectedMeasurementColumnBackColor
        {
            get
            {
                return ( ( global::System.Drawing.Color )( this["SelectedMeasurementColumnBackColor"] ) );
            }
            set
            {
                this["SelectedMeasurementColumnBackColor"] = value;
            }
        }

		[global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Measurement column fore color" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "WindowText" )]
        public global::System.Drawing.Color MeasurementColumnForeColor
        {
            get
            {
                return ( ( global::System.Drawing.Color )( this["MeasurementColumnForeColor"] ) );
            }
            set
            {
                this["MeasurementColumnForeColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Dimention column fore color" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "WindowText" )]
        public global::System.Drawing.Color DimentionColumnForeColor
        {
            get
            {
                return ( ( global::System.Drawing.Color )( this["DimentionColumnForeColor"] ) );
            }
            set
            {
                this["DimentionColumnForeColor"] = value;
            }
        }

        /// <summary>
        /// Like the other column colours, these defaults are system colour names (Window,
        /// WindowText), so they follow the Windows colour scheme and not fixed RGB values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Dimention column back color" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Window" )]
        public global::System.Drawing.Color DimentionColumnBackColor
        {
            get
            {
                return ( ( global::System.Drawing.Color )( this["DimentionColumnBackColor"] ) );
            }
            set
            {
                this["DimentionColumnBackColor"] = value;
            }
        }

        /// <summary>
        /// The Category attribute groups this colour and the next three under SQL Syntax Highlight
        /// when shown in a property grid. The other colours carry no category.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Db Object" )]
        [System.ComponentModel.Category( "SQL Syntax Highlight" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Magenta" )]
        public System.Drawing.Color ObjectLinkColor
        {
            get
            {
                return ( (System.Drawing.Color)( this["ObjectLinkColor"] ) );
            }
            set
            {
                this["ObjectLinkColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Comment" )]
        [System.ComponentModel.Category( "SQL Syntax Highlight" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Green" )]
        public System.Drawing.Color CommentColor
        {
            get
            {
                return ( (System.Drawing.Color)( this["CommentColor"] ) );
            }
            set
            {
                this["CommentColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Keyword" )]
        [System.ComponentModel.Category( "SQL Syntax Highlight" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Blue" )]
        public System.Drawing.Color KeywordColor
        {
            get
            {
                return ( (System.Drawing.Color)( this["KeywordColor"] ) );
            }
            set
            {
                this["KeywordColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "String" )]
        [System.ComponentModel.Category( "SQL Syntax Highlight" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Red" )]
        public System.Drawing.Color StringColor
        {
            get
            {
                return ( (System.Drawing.Color)( this["StringColor"] ) );
            }
            set
            {
                this["StringColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Grid highlight color" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Red" )]
        public System.Drawing.Color GridHighlightColor
        {
            get
            {
                return ( ( global::System.Drawing.Color )( this["GridHighlightColor"] ) );
            }
            set
            {
                this["GridHighlightColor"] = value;
            }
        }

        /// <summary>
        /// The constructor sets its colour, not the attribute.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::Zalbemex.DbTools.Common.PublishedName( "Aggregation row back color" )]
        [global::System.Configuration.DefaultSettingValueAttribute( "Red" )]
        public System.Drawing.Color AggregationRowBackColor
        {
            get
            {
                return ( ( global::System.Drawing.Color )( this["AggregationRowBackColor"] ) );
            }
            set
            {
                this["AggregationRowBackColor"] = value;
            }
        }
    }
}
