// Each test runs in a load context of its own, with the plug-in, the stand-in and the world loaded
// anew, so that their static state starts as in a new game.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Fresh
{
    static readonly string[] Own = { "LogTracker", "stubs", "example", "tests" };

    /// In the test's own run: runs the test again in a fresh context and gives true. In the fresh
    /// context it gives false, and the test goes on.
    public static bool Ran(object test, [CallerMemberName] string name = "")
    {
        if (AssemblyLoadContext.GetLoadContext(typeof(Fresh).Assembly) != AssemblyLoadContext.Default) return false;
        var type = new Context().LoadFromAssemblyName(new AssemblyName("tests")).GetType(test.GetType().FullName);
        try { type.GetMethod(name).Invoke(Activator.CreateInstance(type), null); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); }
        return true;
    }

    sealed class Context : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
            => Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }
}
