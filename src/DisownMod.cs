/*
 * Creates the mod object the game loads at startup, which applies every Harmony patch in this
 * assembly so the family-actions gizmo postfix takes effect.
 */
using Verse;
using Verse.AI;
using Verse.AI.Group;
using RimWorld;
using HarmonyLib;
using UnityEngine;

namespace Disownment
{
    public class DisownMod : Mod
    {
        public static Harmony harmony;
        public DisownMod(ModContentPack content) : base(content)
        {
            harmony = new Harmony("com.MelbeTra.disown");
            harmony.PatchAll(System.Reflection.Assembly.GetExecutingAssembly());

            Log.Message("[Disown] Disown mod loaded (com.MelbeTra.disown)");
        }
    }
}
