/*
 * Reads files embedded in this assembly as manifest resources, addressing each by its root
 * namespace, folder and file name joined with dots.
 */
using System;
using System.Drawing;
using System.IO;

namespace WELBETOR.Plugins.Intergration
{
    internal static class ResourceLoader
    {
        public static Icon LoadIcon(string assemblyRootNamespace, string folder, string name)
        {
            if(string.IsNullOrWhiteSpace(name)) 
                throw new InvalidOperationException("Cannot load icon from empty name");
            try
            {
                // The suffix is appended unless already present in any letter case, so "Save"
                // becomes "Save.ico" while "Save.ICO" is left as is.
                if (!name.ToLower().EndsWith(".ico")) name += ".ico";
                using (var icoStr = LoadAsStream(assemblyRootNamespace, folder, name))
                {
                    return new Icon(icoStr);
                }
            }
            catch(Exception)
            {
                // Any exception while reading or decoding yields null; the blank-name check above
                // still throws.
                return null;
            }
        }

        public static Stream LoadAsStream(string assemblyRootNamespace, string folder, string name)
        {
            // For example, ("My.Plugin", "Icons", "save.ico") looks up "My.Plugin.Icons.save.ico".
            name = $"{assemblyRootNamespace}.{folder}.{name}";
            return typeof(ResourceLoader).Assembly.GetManifestResourceStream(name);
        }
    }
}
