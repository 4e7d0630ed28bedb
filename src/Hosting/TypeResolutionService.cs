using System;
using System.Reflection;
using System.ComponentModel.Design;

namespace Telerik.Cms.Hosting
{
	/// <summary>
	/// Provides an <see cref="System.ComponentModel.Design.ITypeResolutionService"/> implementation for the designer host.
	/// </summary>
	public class TypeResolutionService : ITypeResolutionService
	{
        private AssemblyName[] names;
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeResolutionService"/> class.
        /// </summary>
        public TypeResolutionService()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeResolutionService"/> class.
        /// </summary>
        /// <param name="names">The names.</param>
        public TypeResolutionService(AssemblyName[] names)
        {
            this.names = names;
        }
		
		#region Methods

        /// <summary>
        /// Gets the specified assembly.
        /// </summary>
        /// <param name="name">The assembly.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <returns></returns>
        public Assembly GetAssembly(AssemblyName name, Boolean throwOnError)
        {
            Assembly result = null;
            try
            {
                // A failed load yields null unless throwOnError is set, in which case the original
                // exception is rethrown.
                result = Assembly.Load(name);
            }
            catch
            {
                if(throwOnError) throw;
		    }
		    return result;
		}

		/// <summary>
		/// Gets the specified assembly.
		/// </summary>
		/// <param name="name">The assembly.</param>
		/// <returns>The assembly.</returns>
		public Assembly GetAssembly(AssemblyName name)
		{
			// This overload always throws when the assembly cannot be loaded.
			return GetAssembly(name, true);
		}

		/// <summary>
		/// Gets the path to the specified assembly.
		/// </summary>
		/// <param name="name">The name of the assembly.</param>
		/// <returns>The code base of the assembly.</returns>
		public string GetPathOfAssembly(AssemblyName name)
		{
			return name.CodeBase;
		}

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
        /// <returns></returns>
        public Type GetType(String name, Boolean throwOnError, Boolean ignoreCase)
        {
            Type result = null;
            // Names containing a comma are first tried as assembly-qualified through Type.GetType,
            // which never throws here.
            if (name.IndexOf(',') != -1) result = Type.GetType(name, false, ignoreCase);
            if (result == null && names != null)
            {
                // Listed assemblies are searched in order and the first match wins.
                for (int i = 0; i < names.Length; i++)
                {
                    // Passing throwOnError through means an assembly that cannot be loaded ends
                    // the search with an exception instead of being skipped.
                    Assembly assembly = GetAssembly(names[i], throwOnError);
                    if (assembly == null) continue;
                    result = assembly.GetType(name, false, ignoreCase);
                    if (result == null)
                    {
                        // Retries with the part before the first comma, so "Ns.Foo, MyLib" is
                        // looked up in each listed assembly as "Ns.Foo".
                        int index = name.IndexOf(",");
                        if (index != -1)
                        {
                            String typeName = name.Substring(0, index);
                            result = assembly.GetType(typeName, false, ignoreCase);
                        }
                    }

                    if (result != null) break;
                }
            }

            if (result == null)
            {
                // Reached when neither the qualified lookup nor any listed assembly has the type,
                // including when no list was given.
                if (throwOnError) throw new ArgumentException(String.Format(Resources.Messages.InvalidResXNoType, name));
            }

            return result;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <returns></returns>
        public Type GetType(String name, Boolean throwOnError)
        {
            return GetType(name, throwOnError, false);
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Type GetType(String name)
        {
            return GetType(name, true);
        }
	
	    #endregion


        #region ITypeResolutionService Members

        /// <summary>
        /// References the assembly.
        /// </summary>
        /// <param name="name">The name.</param>
        public void ReferenceAssembly(AssemblyName name)
        {
        }

        #endregion
    }
}
