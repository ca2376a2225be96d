// The host example: it loads the plug-in assembly as the host does (its object types go to the
// component server), runs every
// GH_AssemblyPriority in it and opens the editor window (whose canvas raises CanvasCreated).
// "solve COMPONENT NAME=VALUE ..." instead places one component in a new document, sets its
// inputs from text (list items separated by ';'), solves, and prints the outputs and messages.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WildBoar.dll"));
        Type[] types;
        // Types built on WPF don't load under Mono; the rest of the plug-in does.
        try { types = plugin.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        if (args.Length > 0 && args[0] == "solve")
            return Solve(types, args.Skip(1).ToArray());

        Application.EnableVisualStyles();
        Grasshopper.Instances.ComponentServer.LoadAssembly(plugin);
        foreach (Type t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
            Console.WriteLine(t.FullName + ": " + ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad());
        var editor = new GH_DocumentEditor();
        editor.Shown += (s, e) => Console.WriteLine("editor open");
        Application.Run(editor);
        return 0;
    }

    private static int Solve(Type[] types, string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: solve COMPONENT NAME=VALUE ...");
            return 2;
        }
        // Only the type asked for by its class name is made; asked for by name or nickname, each
        // type is made in turn, and one whose constructor throws is named and skipped.
        var candidates = types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
        if (candidates.Any(t => t.Name == args[0])) candidates = candidates.Where(t => t.Name == args[0]).ToList();
        GH_Component component = candidates
            .Select(t =>
            {
                try { return (GH_Component)Activator.CreateInstance(t); }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine(t.FullName + " not loaded: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
                    return null;
                }
            })
            .FirstOrDefault(c => c != null && (c.GetType().Name == args[0] || c.Name == args[0] || c.NickName == args[0]));
        if (component == null)
        {
            Console.Error.WriteLine("no component named " + args[0]);
            return 2;
        }
        foreach (string pair in args.Skip(1))
        {
            int eq = pair.IndexOf('=');
            string name = eq < 0 ? pair : pair.Substring(0, eq);
            IGH_Param input = component.Params.Input.FirstOrDefault(p => p.Name == name || p.NickName == name);
            if (input == null)
            {
                Console.Error.WriteLine("no input named " + name + "; inputs: " + string.Join(", ", component.Params.Input.Select(p => p.Name)));
                return 2;
            }
            object[] values = eq < 0 ? new object[0] : pair.Substring(eq + 1).Split(';');
            input.GetType().GetMethod("SetPersistentData").Invoke(input, new object[] { values });
        }

        var doc = new GH_Document();
        doc.AddObject(component, false);
        doc.NewSolution(false);

        foreach (IGH_Param output in component.Params.Output)
        {
            Console.WriteLine(output.Name + ":");
            foreach (GH_Path path in output.VolatileData.Paths)
                Console.WriteLine("  " + path + " " + string.Join(" | ", output.VolatileData.get_Branch(path).Cast<object>().Select(v => v?.ToString() ?? "<null>")));
        }
        foreach (GH_ActiveObject obj in new GH_ActiveObject[] { component }.Concat(component.Params.Input.Cast<GH_ActiveObject>()))
            foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                foreach (string message in obj.RuntimeMessages(level))
                    Console.WriteLine(level + ": " + message);
        return component.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? 1 : 0;
    }
}
