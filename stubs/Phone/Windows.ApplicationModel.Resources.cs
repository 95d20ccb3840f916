// Stand-in for the phone's WinRT resource map: a key ".../<Library>/<Name>" is looked up as <Name> in the
// .resx-built resource whose manifest name ends with ".<Library>.resources" in one of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Windows.ApplicationModel.Resources.Core
{
    public sealed class ResourceManager
    {
        private static readonly ResourceManager current = new ResourceManager();

        private readonly ResourceMap mainResourceMap = new ResourceMap();

        public static ResourceManager Current
        {
            get { return current; }
        }

        public ResourceMap MainResourceMap
        {
            get { return mainResourceMap; }
        }
    }

    public sealed class ResourceMap
    {
        private readonly Dictionary<string, global::System.Resources.ResourceManager> libraries = new Dictionary<string, global::System.Resources.ResourceManager>();

        /// <summary>
        /// The context is ignored, so no language or scale qualifiers apply, and a missing library
        /// or name gives null here, whereas the platform's ResourceMap.GetValue throws for a
        /// resource it cannot find.
        /// </summary>
        public ResourceCandidate GetValue(string resource, ResourceContext context)
        {
            string[] segments = resource.Split('/');
            if (segments.Length < 2)
            {
                return null;
            }

            global::System.Resources.ResourceManager library = FindLibrary(segments[segments.Length - 2]);
            string value = library != null ? library.GetString(segments[segments.Length - 1]) : null;

            return value != null ? new ResourceCandidate(value) : null;
        }

        private global::System.Resources.ResourceManager FindLibrary(string name)
        {
            lock (libraries)
            {
                global::System.Resources.ResourceManager library;
                if (libraries.TryGetValue(name, out library))
                {
                    return library;
                }

                string suffix = "." + name + ".resources";
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.Ordinal));
                    if (resourceName != null)
                    {
                        library = new global::System.Resources.ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
                        libraries[name] = library;
                        return library;
                    }
                }

                return null;
            }
        }
    }

    public sealed class ResourceContext
    {
        private static readonly ResourceContext currentView = new ResourceContext();

        public static ResourceContext GetForCurrentView()
        {
            return currentView;
        }
    }

    public sealed class ResourceCandidate
    {
        internal ResourceCandidate(string value)
        {
            ValueAsString = value;
        }

        public string ValueAsString { get; private set; }
    }
}
