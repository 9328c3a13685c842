using System;
using System.IO;
using System.Reflection;

/// <summary>
/// Loads the assemblies the plug-in ships with from its own folder, which the host's
/// application folder does not include.
/// </summary>
internal static class AssemblyResolver
{
    internal static void Initialise()
    {
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
    }

    internal static void Uninitialise()
    {
        AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
    }

    private static Assembly Resolve(object sender, ResolveEventArgs args)
    {
        string folder = Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location);
        string file = Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll");
        return File.Exists(file) ? Assembly.LoadFrom(file) : null;
    }
}
