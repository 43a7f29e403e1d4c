// Stand-in for RimWorld's RimWorld namespace; not the game. Relations, memories and incidents do
// their work for real; the portrait renderer is blank.
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction { Name = "Colony", def = new FactionDef { defName = "PlayerColony" } };
        public string Name;
        public FactionDef def;
        public bool IsPlayer => this == OfPlayer;
    }

    public class FactionDef : Def { }

    public class ThoughtDef : Def { }

    public class IncidentDef : Def
    {
        /// <summary>Full name of the worker type in the def's XML; a plain IncidentWorker if none.</summary>
        public Type workerClass = typeof(IncidentWorker);
        IncidentWorker worker;
        public IncidentWorker Worker
        {
            get
            {
                if (worker == null) { worker = (IncidentWorker)Activator.CreateInstance(workerClass); worker.def = this; }
                return worker;
            }
        }
    }

    public class IncidentWorker
    {
        public IncidentDef def;
        public virtual bool TryExecute(IncidentParms parms)
        {
            Log.Message("Incident " + def.defName + " ran on " + parms.target);
            return true;
        }
    }

    public class IncidentParms
    {
        public Map target;
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent = new MessageTypeDef { defName = "NeutralEvent" };
    }

    public static class PortraitsCache
    {
        /// <summary>
        /// Returns a new blank texture on every call, whereas the game renders the pawn's portrait.
        /// </summary>
        public static Texture2D Get(Pawn pawn, Vector2 size, Rot4 rotation, params object[] renderOptions) => new Texture2D();
    }

    public class Pawn_RelationsTracker
    {
        public List<DirectPawnRelation> DirectRelations = new List<DirectPawnRelation>();
        public void AddDirectRelation(PawnRelationDef def, Pawn otherPawn) => DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = otherPawn });
        public void RemoveDirectRelation(PawnRelationDef def, Pawn otherPawn) => DirectRelations.RemoveAll(r => r.def == def && r.otherPawn == otherPawn);
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new Need_Mood();
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public List<Thought_Memory> Memories = new List<Thought_Memory>();
        /// <summary>
        /// Adds a memory on every call, with no stacking limit or merging as the game has.
        /// </summary>
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null) => Memories.Add(new Thought_Memory { def = def, otherPawn = otherPawn });
    }

    public class Thought_Memory
    {
        public ThoughtDef def;
        public Pawn otherPawn;
    }
}
