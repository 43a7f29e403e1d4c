// Plays the game's part for the mod: loads the mod folders named as arguments (this repo's by
// default) through the stand-in's loader, then runs typed commands from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

var map = new Map();
Find.Maps.Add(map);
foreach (var folder in args.Length > 0 ? args : new[] { "." }) LoadedModManager.LoadMod(folder);

var kinds = new[] { "colonist", "prisoner", "other", "dead", "animal" };
var otherFaction = new Faction { Name = "Outlanders" };
var pawns = new Dictionary<string, Pawn>();
Pawn Named(string name) => pawns.TryGetValue(name, out var pawn) ? pawn : throw new ArgumentException("no pawn " + name);
Pawn selected = null;

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    try
    {
        switch (words[0])
        {
            case "pawn": // pawn <name> <male|female|none> <colonist|prisoner|other|dead|animal>
                if (!kinds.Contains(words[3])) throw new ArgumentException("no kind " + words[3]);
                var added = new Pawn { Name = words[1], gender = Enum.Parse<Gender>(words[2], true), Dead = words[3] == "dead" };
                added.Faction = words[3] is "prisoner" or "other" ? otherFaction : Faction.OfPlayer;
                added.IsPrisonerOfColony = words[3] == "prisoner";
                added.RaceProps.Humanlike = words[3] != "animal";
                pawns[added.Name] = added;
                map.mapPawns.AllPawns.Add(added);
                break;
            case "relate": // relate <from> <to> <defName> [label]
                Named(words[1]).relations.AddDirectRelation(new PawnRelationDef { defName = words[3], label = string.Join(" ", words.Skip(4)) }, Named(words[2]));
                break;
            case "gizmos": // gizmos <pawn>: lists the pawn's gizmos and selects it
                selected = Named(words[1]);
                foreach (var gizmo in selected.GetGizmos().OfType<Command_Action>()) Console.WriteLine("gizmo: " + gizmo.defaultLabel);
                break;
            case "click": // click <text> [n]: a gizmo of the selected pawn, else the nth such button of the top window
                var nth = words.Length > 2 && int.TryParse(words[^1], out var n) ? n : 0;
                var text = string.Join(" ", words[1..(nth > 0 ? ^1 : ^0)]);
                var command = selected?.GetGizmos().OfType<Command_Action>().FirstOrDefault(g => g.defaultLabel == text);
                if (command != null) command.action();
                else
                {
                    Widgets.Click(text, Math.Max(nth, 1));
                    if (!Find.WindowStack.DrawTop()) throw new ArgumentException("no button " + text);
                }
                break;
            case "frame": // draws the top window once and shows what it drew
                Find.WindowStack.DrawTop();
                foreach (var drawn in Widgets.Drawn) Console.WriteLine("frame: " + drawn);
                break;
            case "relations": // relations <pawn>, in both directions
                var of = Named(words[1]);
                foreach (var from in map.mapPawns.AllPawns)
                    foreach (var r in from.relations.DirectRelations.Where(r => from == of || r.otherPawn == of))
                        Console.WriteLine($"relation: {from.Name} -> {r.otherPawn.Name}: {r.def.defName} ({r.def.label})");
                break;
            case "memories": // memories <pawn>
                foreach (var memory in Named(words[1]).needs.mood.thoughts.memories.Memories)
                    Console.WriteLine($"memory: {memory.def.defName} ({memory.def.label}) about {memory.otherPawn?.Name}");
                break;
            case "messages":
                foreach (var message in Messages.History) Console.WriteLine("message: " + message);
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }
    catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
