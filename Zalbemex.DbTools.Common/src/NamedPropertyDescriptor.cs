/*
 * Decorates an existing property descriptor so it is presented under a published name. Every value
 * and type member forwards to the wrapped descriptor. Only DisplayName is replaced, and
 * CanResetValue adds a read-only check. The name comes from the PublishedName attribute, read once
 * in the constructor.
 */
namespace Zalbemex.DbTools.Common
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Wraps a property descriptor and shows it under the name given by its PublishedName
    /// attribute; PublishedName is empty when the property has none.
    /// </summary>
    public class NamedPropertyDescriptor : PropertyDescriptor
    {
        private PropertyDescriptor _desc;
        private string _publishedName = string.Empty;

        /// <summary>
        /// The base(desc) call keeps the wrapped property's real Name and attributes. Only the
        /// display name differs.
        /// </summary>
        public NamedPropertyDescriptor( PropertyDescriptor desc ) : base( desc )
        {
            _desc = desc;
            // The "as" cast leaves attr null when the attribute is missing, and the name then
            // stays empty.
            PublishedNameAttribute attr = desc.Attributes[typeof( PublishedNameAttribute )] as PublishedNameAttribute;
            if( attr != null )
                _publishedName = attr.Name;
        }

        public string PublishedName
        {
            get { return _publishedName; }
        }

        public override string DisplayName
        {
            // A property with no PublishedName attribute therefore shows an empty display name,
            // not its own name.
            get { return _publishedName; }
        }

        public override bool IsReadOnly
        {
            get { return _desc.IsReadOnly; }
        }

        public override Type ComponentType
        {
            get { return _desc.ComponentType; }
        }

        public override Type PropertyType
        {
            get { return _desc.PropertyType; }
        }

        public override bool CanResetValue( object component )
        {
            // A read-only property never reports that it can be reset, even if the wrapped
            // descriptor would allow it.
            return !IsReadOnly && _desc.CanResetValue( component );
        }

        public override object GetValue( object component )
        {
            return _desc.GetValue( component );
        }

        public override void ResetValue( object component )
        {
            _desc.ResetValue( component );
        }

        public override void SetValue( object component, object value )
        {
            _desc.SetValue( component, value );
        }

        public override bool ShouldSerializeValue( object component )
        {
            return _desc.ShouldSerializeValue( component );
        }
    }
}
