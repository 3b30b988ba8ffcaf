using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zalbemex.DbTools.Plugin.Framework
{
	/// <summary>
	/// Service locator over the entry assembly; each interface type maps to at most one cached
	/// instance, created on first request and reused afterwards.
	/// </summary>
	public class ApplicationServices
	{
        private static Assembly _asm = null;
        private static Dictionary<Type, object> _foundServices;

        static ApplicationServices()
        {
            _foundServices = new Dictionary<Type, object>();
            _asm = Assembly.GetEntryAssembly();
        }

        /// <summary>
        /// Returns null when no exported type of the entry assembly implements an interface with
        /// the same simple name as the requested type.
        /// </summary>
        public static Object GetService(Type type)
        {
            // Check if we already have an instance in the dictionary
            if (_foundServices.ContainsKey(type))
            {
                // Cached instances are returned without rescanning, so every caller shares one
                // object per interface type.
                return _foundServices[type];
            }
            
            // Get all of the types in the assembly that is marked as the "main" assembly
            Type[] exportedTypes = _asm.GetExportedTypes();

            // If two exported types match, the first one found is the service.
            foreach (Type exportedType in exportedTypes)
            {
                // Find all of our custom interfaces implemented by this class
                Type[] interfaceTypes = exportedType.GetInterfaces();
                // Matching is by Name only, so an interface of the same name in another namespace
                // also matches.
                foreach (Type interfaceType in interfaceTypes)
                {
                    // If an interface matching the type passed in is found, try to create an instance
                    if (interfaceType.Name == type.Name && !_foundServices.ContainsKey(type))
                    {
                        // We are looking for 1st class "plugins" so instantiate a new instance of this type
                        // Right now this only supports a default constructor

                        // Create a new instance and add it to the dictionary for re-use later
                        Object foundService = System.Activator.CreateInstance(exportedType);
                        // CreateInstance needs a public parameterless constructor; otherwise it
                        // throws and nothing is cached.
                        _foundServices.Add(type, foundService);
                    }
                }

            }

            // Ensures we only send back objects that have been added to the dictionary.
            if (_foundServices.ContainsKey(type))
            {
                return _foundServices[type];
            }
            else
            {
                return null;
            }
        }
	}
}
