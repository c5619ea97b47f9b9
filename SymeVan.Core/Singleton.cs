/*
 * Lazily creates one instance of T for each closed generic type through its non-public
 * parameterless constructor, using double-checked locking so concurrent first callers build it
 * once.
 */
using System;
using System.Reflection;

namespace SymeVan.Core
{
    public static class Singleton<T> where T : class
    {
        static readonly object _lock = new object();
        /// <summary>
        /// Marking the field volatile keeps the unlocked outer check from seeing a reference to an
        /// object that is not fully built.
        /// </summary>
        static volatile T _instance;      

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {                    
                    lock (_lock)
                    {
                        if (_instance == null)
                        {                            
                            ConstructorInfo ci = null;
                            try
                            {
                                ci = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null);
                            }
                            catch (Exception)
                            {

                                throw;
                            }
                            
                            // The lookup asks only for non-public constructors, so a public one is
                            // not found and fails here, as does an internal one.
                            if (ci == null || ci.IsAssembly) throw new Exception(String.Format("A private or protected constructor is missing for '{0}'.", typeof(T).Name));
                            _instance = (T)ci.Invoke(null);
                        }
                    }
                }
                
                return _instance;
            }
        }
    }
}
