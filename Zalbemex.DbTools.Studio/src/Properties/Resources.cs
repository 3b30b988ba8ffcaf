using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
namespace Zalbemex.DbTools.Studio.Properties
{
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class Resources
	{
		static ResourceManager resourceMan;

		static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager temp = new ResourceManager("Zalbemex.DbTools.Studio.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static Bitmap AddServer
		{
			get
			{
				return (Bitmap)ResourceManager.GetObject("AddServer", resourceCulture);
			}
		}

		internal static Bitmap data_connection
		{
			get
			{
				return (Bitmap)ResourceManager.GetObject("data_connection", resourceCulture);
			}
		}

		internal static Bitmap data_connection1
		{
			get
			{
				return (Bitmap)ResourceManager.GetObject("data_connection1", resourceCulture);
			}
		}

		internal static Bitmap data_previous
		{
			get
			{
				return (Bitmap)ResourceManager.GetObject("data_previous", resourceCulture);
			}
		}

		internal static Bitmap Delete
		{
			get
			{
				return (Bitmap)ResourceManager.GetObject("Delete", resourceCulture);
			}
		}

		internal static Bitmap Refresh
		{
			get
			{
				return (Bitmap)ResourceManager.GetObject("Refresh", resourceCulture);
			}
		}

		internal static string ProductName
		{
			get
			{
				return ResourceManager.GetString("ProductName", resourceCulture);
			}
		}
	}
}
