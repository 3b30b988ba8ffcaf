/*
 * Implements ICustomTypeDescriptor so that TypeDescriptor consumers see a curated property set
 * instead of the raw reflected one. Both GetProperties overloads go to GetAllProperties, using the
 * read-only flag fixed at construction. In static mode, each reflected property is wrapped in a
 * NamedPropertyDescriptor or its read-only variant and kept only when it has a published name. In
 * dynamic mode, the dictionary from GenerateDynamicProperties becomes DynamicPropertyDescriptors.
 * The remaining descriptor members defer to TypeDescriptor's default, non-custom lookup.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.DbTools.Common
{
    using System.ComponentModel;

    public class PropertyHolderBase : ICustomTypeDescriptor
    {

        /// <summary>
        /// Chosen once in the constructor, and applied to every descriptor returned in both modes.
        /// </summary>
        private bool _readOnly;
        private bool _dynamicPropertiesGeneration;

        public PropertyHolderBase( bool readOnly ) { _readOnly = readOnly; }

        #region ICustomTypeDescriptor Members

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            // Class-level attributes are hidden: the collection is always empty.
            return new AttributeCollection( new Attribute[] { } );
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            // Passing true (noCustomTypeDesc) asks TypeDescriptor for the default answer instead
            // of calling back into this class's own ICustomTypeDescriptor members, which would
            // recurse.
            return TypeDescriptor.GetClassName( this, true );
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName( this, true );
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter( this, true );
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent( this, true );
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty( this, true );
        }

        object ICustomTypeDescriptor.GetEditor( System.Type editorType )
        {
            return TypeDescriptor.GetEditor( this, editorType, true );
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents( this, true );
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents( Attribute[] attrs )
        {
            return TypeDescriptor.GetEvents( this, attrs, true );
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return GetAllProperties( _readOnly );
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties( Attribute[] attrs )
        {
            // The attribute filter is ignored, so filtered and unfiltered queries return the same
            // set.
            return GetAllProperties( _readOnly );
        }

        object ICustomTypeDescriptor.GetPropertyOwner( PropertyDescriptor pd )
        {
            // Every returned descriptor resolves its value against this instance.
            return this;
        }

        /// <summary>
        /// Subclasses override this to supply name/value pairs for dynamic mode. With no override,
        /// dynamic mode exposes no properties.
        /// </summary>
        virtual public Dictionary<string, object> GenerateDynamicProperties()
        {
            return new Dictionary<string, object>();
            
        }

        #endregion

        /// <summary>
        /// The mode flag is read on every call, so toggling DynamicPropertiesGeneration takes
        /// effect on the next property query.
        /// </summary>
        internal PropertyDescriptorCollection GetAllProperties( bool readOnly ) 
        {
            if(!_dynamicPropertiesGeneration)
            {
                // Properties are queried by type rather than by instance, which keeps this call
                // from re-entering this class's custom descriptor.
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties( this.GetType() );
                PropertyDescriptorCollection pdCollection = new PropertyDescriptorCollection( new PropertyDescriptor[] { } );

                for( int i = 0; i < pdc.Count; i++ )
                {
                    NamedPropertyDescriptor npdTemp = null;

                    if( !readOnly )
                    {
                        npdTemp = new NamedPropertyDescriptor( pdc[i] );
                    }
                    else
                    {
                        npdTemp = new ReadOnlyNamedPropertyDescriptor( pdc[i] );
                    }

                    // Properties whose PublishedName is empty are dropped, so only published
                    // properties are exposed.
                    if( npdTemp.PublishedName.Length > 0 )
                        pdCollection.Add( npdTemp );
                }

                return pdCollection;
            }
            else
            {

                Dictionary<string, object> dynamicProperties = this.GenerateDynamicProperties();
                PropertyDescriptorCollection pdCollDynamic = new PropertyDescriptorCollection(new PropertyDescriptor[] { });


                foreach ( KeyValuePair<string,object> kvp in dynamicProperties )
		        {
                    string key = kvp.Key;
		            object value = kvp.Value;
                    // Null or DBNull values and empty keys are skipped. For example, {"Port":
                    // 1433, "Note": null} yields only a Port descriptor.
                    if (value == null || value == System.DBNull.Value || String.IsNullOrEmpty(key))
                        continue ;
                    DynamicPropertyDescriptor pd = new DynamicPropertyDescriptor(key, value, this.GetType(), readOnly);
                    pdCollDynamic.Add(pd);
		        }      
                return pdCollDynamic;
            }


        }

        public bool DynamicPropertiesGeneration
        {
            get { return _dynamicPropertiesGeneration; }
            set { _dynamicPropertiesGeneration = value; }
        }

    }
}
