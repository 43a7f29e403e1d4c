// Stand-in for RimWorld's Verse namespace; not the game. It holds what the mod calls, doing the
// game's work for real where a job rests on it, and what a host needs to drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public abstract class Mod
    {
        protected Mod(ModContentPack content) { }
    }

    public class ModContentPack
    {
        public readonly string RootDir;
        public ModContentPack(string rootDir) { RootDir = rootDir; }
    }

    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);
    }

    public enum Gender { None, Male, Female }

    public class Def
    {
        public string defName;
        public string label;
    }

    public class PawnRelationDef : Def { }

    public class MessageTypeDef : Def { }

    public static class DefDatabase<T> where T : Def
    {
        static readonly List<T> defs = new List<T>();
        public static List<T> AllDefsListForReading => defs;
        public static void Add(T def) => defs.Add(def);
        public static T GetNamedSilentFail(string defName) => defs.FirstOrDefault(d => d.defName == defName);
    }

    public class RaceProperties
    {
        public bool Humanlike = true;
    }

    public class Pawn
    {
        public string Name;
        public Gender gender;
        public bool Dead;
        public bool IsPrisonerOfColony;
        public Faction Faction;
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_RelationsTracker relations = new Pawn_RelationsTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public string LabelShort => Name;
        /// <summary>
        /// Yields no gizmos here, unlike the game's pawn, so any gizmo comes from a patch.
        /// </summary>
        public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }
    }

    public class DirectPawnRelation
    {
        public PawnRelationDef def;
        public Pawn otherPawn;
    }

    public class Map
    {
        public MapPawns mapPawns = new MapPawns();
        public override string ToString() => "Map " + Find.Maps.IndexOf(this);
    }

    public class MapPawns
    {
        public List<Pawn> AllPawns = new List<Pawn>();
    }

    public static class Find
    {
        public static List<Map> Maps { get; } = new List<Map>();
        public static WindowStack WindowStack { get; } = new WindowStack();
    }

    public struct Rot4
    {
        public static Rot4 South => new Rot4();
    }

    public class Gizmo { }

    public class Command_Action : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
        public Action action;
    }

    public static class ContentFinder<T> where T : class, new()
    {
        /// <summary>Finds itemPath.png under Textures/ of a loaded mod, else null.</summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            if (LoadedModManager.RunningMods.Any(m => File.Exists(Path.Combine(m.RootDir, "Textures", itemPath + ".png")))) return new T();
            if (reportFailure) Log.Message("Could not load " + typeof(T).Name + " at " + itemPath);
            return null;
        }
    }

    public static class Messages
    {
        public static readonly List<string> History = new List<string>();
        /// <summary>
        /// Only records the text and ignores def and historical; the game shows the message on
        /// screen.
        /// </summary>
        public static void Message(string text, MessageTypeDef def, bool historical = true) => History.Add(text);
    }
}

// The mod names these namespaces only in using lines: each holds one empty placeholder type.
namespace Verse.AI { public static class Placeholder { } }
namespace Verse.AI.Group { public static class Placeholder { } }
