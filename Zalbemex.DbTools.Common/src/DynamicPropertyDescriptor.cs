/*
 * Wraps one stored value as a property that a property grid or other TypeDescriptor consumer can
 * show and edit. Every component argument is ignored: the descriptor holds the value itself, so
 * GetValue and SetValue read and replace that one field.
 */
namespace Zalbemex.DbTools.Common
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A property made at run time from a name and a value; its type is the value's type.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The value behind the property. It must not be null, since PropertyType calls GetType on
        /// it.
        /// </summary>
        private object _value;
        private Type _componentType;
        private bool _readOnly;

        public DynamicPropertyDescriptor( string key, object value, Type componentType, bool readOnly )
            : base( key, new Attribute[] { } )
        {
            _value = value;
            _componentType = componentType;
            _readOnly = readOnly;
        }

        public override bool IsReadOnly
        {
            get { return _readOnly; }
        }

        public override Type ComponentType
        {
            get { return _componentType; }
        }

        public override Type PropertyType
        {
            // Read on each call, so after SetValue stores a value of another type, the property
            // reports the new type.
            get { return _value.GetType(); }
        }

        public override bool CanResetValue( object component )
        {
            return false;
        }

        /// <summary>
        /// Returns the stored value whatever component is passed.
        /// </summary>
        public override object GetValue( object component )
        {
            return _value;
        }

        public override void ResetValue( object component )
        {
        }

        public override void SetValue( object component, object value )
        {
            _value = value;
        }

        public override bool ShouldSerializeValue( object component )
        {
            return false;
        }
    }
}
