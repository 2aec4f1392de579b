/*
 * Lets the app load referenced libraries that are embedded in its own assembly as resources when
 * normal probing fails.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace InstagramAuto
{
    public partial class App : Application
    {
        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
        }

        static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                // For "Newtonsoft.Json, Version=..., Culture=..." this yields
                // "Newtonsoft.Json.dll", which is matched against the end of the first fitting
                // resource name.
                string name = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
                string resourceName = assembly.GetManifestResourceNames().First(s => s.EndsWith(name));

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    var block = new byte[stream.Length];
                    stream.Read(block, 0, block.Length);

                    return Assembly.Load(block);
                }
            }
            catch
            {
                // A name without a comma, or one with no matching resource, throws and ends here;
                // null lets the load fail as usual.
                return null;
            }
        }
    }
}
