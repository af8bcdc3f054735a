// Host example: does the host's part through the stand-in of stubs/ and runs the plug-in's jobs.
//   Host.exe DOCUMENT FILE                     File > Import of FILE (.dwg or .zip) into DOCUMENT
//   Host.exe DOCUMENT                          the plug-in's import command, with its own file dialog
//   Host.exe DOCUMENT --fragment SAVED.grb     inserts a document saved by an import as a fragment
//                                              and selects its nodes
// DOCUMENT is opened, or created empty and saved when it does not exist. Exit code: 0 done,
// 1 nothing was imported (see the diagnostics), 2 wrong arguments, 3 the plug-in threw.
using System;
using System.IO;
using System.Linq;
using TFlex;
using TFlex.Model;
using TFlex.Model.Model3D;
using WELBETOR.Plugins.Intergration.EvdaRen;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0 || args.Length > 3 || (args.Length == 3) != (args.Length > 1 && args[1] == "--fragment"))
        {
            Console.WriteLine("usage: Host.exe DOCUMENT [FILE | --fragment SAVED.grb]");
            return 2;
        }

        var factory = new FJPluginFactory();
        Plugin plugin = Host.Load(factory);
        Console.WriteLine($"plug-in: {factory.Name} ({factory.ID})");
        foreach (var command in plugin.Commands)
            Console.WriteLine($"command {command.Key}: {command.Value.Prompt}");
        foreach (PluginFloatingWindow window in plugin.FloatingWindows)
            Console.WriteLine($"panel {window.Id}: {window.Caption}, {(window.Visible ? "visible" : "hidden")}");
        Host.Reports.ForEach(x => Console.WriteLine("host: " + x));

        string path = Path.GetFullPath(args[0]);
        Document document = File.Exists(path) ? Host.OpenDocument(path) : Host.NewDocument(path);
        try
        {
            if (args.Length == 3)
            {
                Fragment3D fragment = document.InsertFragment(Path.GetFullPath(args[2]));
                PrintFragment(fragment);
                Host.Select(document, fragment.Reference.OfType<ReferenceNode3D>().ToArray());
                return 0;
            }
            if (args.Length == 2)
            {
                if (!Host.Import(Path.GetFullPath(args[1])))
                {
                    Console.WriteLine("no import filter takes " + args[1]);
                    return 1;
                }
            }
            else
            {
                uint commandId = plugin.Commands.Keys.First();
                bool enabled = Host.UpdateCommand(plugin, commandId);
                Console.WriteLine("command enabled: " + enabled);
                if (enabled)
                    Host.RunCommand(plugin, commandId);
            }
            if (Application.ActiveMainWindow.Waiting)
                Console.WriteLine("host: the plug-in left the main window busy");
        }
        catch (Exception ex)
        {
            Console.WriteLine("plug-in error: " + ex);
            return 3;
        }

        bool imported = PrintDocument(document);
        document.Save();
        return imported ? 0 : 1;
    }

    /// <summary>Prints what the import left in the document; false when it was refused.</summary>
    static bool PrintDocument(Document document)
    {
        document.Diagnostics.ForEach(x => Console.WriteLine($"diagnostics {x.Type}: {x.Text}"));
        foreach (Node3D node in Document3D.GetNodes3D(document))
        {
            var p = node.Geometry.Point;
            var attributes = node.GetAttributes();
            Console.WriteLine($"node {node.Name} {p.X} {p.Y} {p.Z} visible={node.VisibleInScene} external={node.External}"
                + $" layer={node.Layer?.Name} fj-image-path={attributes.GetTextAttribute("fj-image-path")} fj-image-type={attributes.GetTextAttribute("fj-image-type")}");
        }
        foreach (Model3DObjectGroup group in document.GetObjects().OfType<Model3DObjectGroup>())
            Console.WriteLine($"group {group.Name}: {string.Join(", ", group.Items.Select(x => x.Name))}");

        var documentAttributes = document.GetAttributes();
        int count = documentAttributes.GetIntAttribute("fj-nodecount");
        Console.WriteLine($"fj-fragment={documentAttributes.GetIntAttribute("fj-fragment")} fj-nodecount={count}");
        for (int i = 0; i < count; i++)
            Console.WriteLine($"fj-nodename-{i}={documentAttributes.GetTextAttribute("fj-nodename-" + i)}");

        bool imported = !document.Diagnostics.Any() && documentAttributes.GetIntAttribute("fj-fragment") == 1;
        if (!imported)
            Console.WriteLine("nothing imported");
        return imported;
    }

    static void PrintFragment(Fragment3D fragment)
    {
        fragment.Document.Diagnostics.ForEach(x => Console.WriteLine($"diagnostics {x.Type}: {x.Text}"));
        Console.WriteLine($"fragment {fragment.Name} fj-fragment={fragment.GetAttributes().GetIntAttribute("fj-fragment")} separated={fragment.Separated}");
        foreach (ReferenceNode3D node in fragment.Reference.OfType<ReferenceNode3D>())
            Console.WriteLine($"reference {node.Name} visible={node.VisibleInScene} {fragment.GetAttributes().GetTextAttribute(node.Name)}");
    }
}
