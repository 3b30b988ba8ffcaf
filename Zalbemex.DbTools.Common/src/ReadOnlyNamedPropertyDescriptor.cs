/*
 * NamedPropertyDescriptor variant whose IsReadOnly is always true. PropertyHolderBase wraps every
 * exposed property in it when constructed read-only.
 */
namespace Zalbemex.DbTools.Common
{
    using System.ComponentModel;

    /// <summary>
    /// Summary description for ReadOnlyNamedPropertyDescriptor.
    /// </summary>
    public class ReadOnlyNamedPropertyDescriptor : NamedPropertyDescriptor
    {
        public ReadOnlyNamedPropertyDescriptor( PropertyDescriptor desc ) : base( desc ) {}

        public override bool IsReadOnly
        {
            get { return true; }
        }
    }
}
