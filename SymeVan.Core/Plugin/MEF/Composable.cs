/*
 * Base class whose instances get their MEF imports filled from one container shared by the whole
 * process. The static constructor reads the plugin folder from app settings, looking first under
 * the application base directory and then under the "RefPath" setting. It then builds an aggregate
 * catalog from every DLL in that folder, in each nested subfolder, and in the executing assembly.
 * Each derived object's constructor then satisfies its imports once against the shared container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace SymeVan.Core.Plugin.MEF
{
    public abstract class Composable : IComposable
    {
        static Composable()
        {
            AggregateCatalogs = new Collection<string>();
            AggrCatalog = new AggregateCatalog();

            var pluginPath = ConfigurationManager.AppSettings.Get("SymeVanerverPluginCatalog");
            var exportsSubPath = AppDomain.CurrentDomain.BaseDirectory + pluginPath;
            
            bool exportsPathExists = Directory.Exists(exportsSubPath);
            if (!exportsPathExists)
                exportsSubPath = ConfigurationManager.AppSettings.Get("RefPath") + "\\" + pluginPath;

            exportsPathExists = Directory.Exists(exportsSubPath);
            // Because this throws inside the static constructor, any later use of the type fails
            // to initialize; the message shows the second path tried.
            if (!exportsPathExists)
                throw new Exception("PluginDirectory not found. You have to have plugins relative to executing assembly (" + AppDomain.CurrentDomain.BaseDirectory + ") or under the absolute path (" + exportsSubPath + ")");


            ExportsCatalog = new DirectoryCatalog(exportsSubPath, "*.dll");

            // Recording the root path makes AddExportsCatalog skip it, so its DLLs are not
            // cataloged twice.
            AggregateCatalogs.Add(exportsSubPath);

            AggrCatalog.Catalogs.Add(ExportsCatalog);
            RegisterExportCatalogs(exportsSubPath);

            AggrCatalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));

            // One container for every object, so a shared part is one instance for all of them.
            SharedContainer = new CompositionContainer(AggrCatalog, true);



        }


        protected Composable()
        {     
            // The base constructor runs before the derived constructor body, so imports are
            // already set when that body runs.
            Compose();
        }

        public static ICollection<string> AggregateCatalogs { get; private set; }
        public static DirectoryCatalog ExportsCatalog { get; private set; }
        public static AggregateCatalog AggrCatalog { get; private set; }
        public static CompositionContainer SharedContainer { get; private set; }


        public CompositionContainer Container { get; private set;}


        private void Compose()
        {
            try
            {
                Container = SharedContainer;
                
                // Fills the imports without keeping the object in the container.
                Container.SatisfyImportsOnce(this);
            }
            catch (Exception ex)
            {
                throw new CompositionException("Composing " + GetType().Name + " failed", ex);
            }
        }


        private static void RegisterExportCatalogs(string catalog)
        {
            var directory = new DirectoryInfo(catalog);
            foreach (var subDir in directory.GetDirectories())
            {
                AddExportsCatalog(subDir.FullName);
                // Recursion walks the whole tree depth-first, adding each subfolder before its
                // children.
                RegisterExportCatalogs(subDir.FullName);
            }
        }
        
        public static void AddExportsCatalog(string path)
        {
            if (!Directory.Exists(path))
                return;
            // Paths that are missing or already registered are ignored, so repeated calls with the
            // same path add one catalog.
            if (AggregateCatalogs.Contains(path))
                return;

            var dirCatalog = new DirectoryCatalog(path, "*.dll");
            AggregateCatalogs.Add(path);
            AggrCatalog.Catalogs.Add(dirCatalog);
        }



    }
}
