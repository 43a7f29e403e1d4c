// Stand-in for RimWorld's loading of mod folders; not the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new List<ModContentPack>();

        /// <summary>
        /// Loads a mod folder as the game does: constructs each Mod subclass in its Assemblies/ with
        /// its ModContentPack, then fills DefDatabase from its Defs/**/*.xml.
        /// </summary>
        public static void LoadMod(string folder)
        {
            var content = new ModContentPack(Path.GetFullPath(folder));
            RunningMods.Add(content);
            var assemblies = Path.Combine(folder, "Assemblies");
            if (Directory.Exists(assemblies))
                foreach (var file in Directory.GetFiles(assemblies, "*.dll"))
                {
                    // The host carries the build of each assembly for its own runtime, so the file's
                    // name is resolved rather than its bytes loaded.
                    var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(file));
                    foreach (var type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
                        Activator.CreateInstance(type, content);
                }
            var defs = Path.Combine(folder, "Defs");
            if (Directory.Exists(defs))
                foreach (var file in Directory.GetFiles(defs, "*.xml", SearchOption.AllDirectories))
                    foreach (var node in XDocument.Load(file).Root.Elements()) LoadDef(node);
        }

        /// <summary>Sets the fields the stand-in's def type has; the game's other fields are skipped.</summary>
        static void LoadDef(XElement node)
        {
            var type = typeof(Def).Assembly.GetTypes().FirstOrDefault(t => t.Name == node.Name.LocalName && t.IsSubclassOf(typeof(Def)));
            if (type == null) { Log.Message("Unknown def type " + node.Name); return; }
            var def = Activator.CreateInstance(type);
            foreach (var child in node.Elements())
            {
                var field = type.GetField(child.Name.LocalName);
                if (field == null) continue;
                field.SetValue(def, field.FieldType != typeof(Type) ? (object)child.Value
                    : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(child.Value)).First(t => t != null));
            }
            typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new[] { def });
        }
    }
}
