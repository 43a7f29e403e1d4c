/*
 * Lists a pawn's relatives and partners in a modal window and lets the player remove one tie at a
 * time. A Harmony postfix on Pawn.GetGizmos asks DisownGizmoProvider for a command, which exists
 * only for living humanlike player or prisoner pawns with a matching relation name in either
 * direction, and clicking it opens DisownDialog. On every frame the dialog rebuilds its
 * related-pawn set from the pawn's own direct relations plus a scan of each map's pawns for
 * relations pointing back, then draws one row per related pawn. The row button's text comes from
 * substring tests on relation defNames. Confirming it calls RemoveRelations, which records which
 * kinds of relation existed, removes them in both directions, then adds memories and may run an
 * incident.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.AI.Group;
using RimWorld;
using HarmonyLib;

namespace Disownment
{
    /// <summary>
    /// Window that pauses the game and blocks input outside itself while showing every related pawn
    /// with one action button each.
    /// </summary>
    public class DisownDialog : Window
    {
        /// <summary>
        /// Pawn whose relations are shown, fixed for the dialog's lifetime; if it is null, the
        /// first drawn frame closes the window.
        /// </summary>
        readonly Pawn pawn;
        /// <summary>
        /// Kept as a field because DoWindowContents runs every frame and Widgets.BeginScrollView
        /// reads and updates the offset by reference.
        /// </summary>
        Vector2 scrollPos;

        public DisownDialog(Pawn pawn)
        {
            this.pawn = pawn;
            forcePause = true;
            doCloseButton = true;
            doCloseX = true;
            absorbInputAroundWindow = true;
        }

        /// <summary>
        /// Tries a public 'gender' field, then a 'gender' or 'Gender' property, then the same
        /// members on whatever a 'story' property returns, using the first value whose text is Male
        /// or Female with case ignored. Any other value, a missing member or an exception yields
        /// Gender.None, which NormalizeRelationLabel turns into neutral words such as Parent or
        /// Sibling.
        /// </summary>
        private Gender GetPawnGender(Pawn p)
        {
            if (p == null) return Gender.None;
            try
            {
                var t = p.GetType();
                // try direct field 'gender'
                var fld = t.GetField("gender");
                if (fld != null)
                {
                    var val = fld.GetValue(p);
                    if (val != null)
                    {
                        var s = val.ToString();
                        if (s.Equals("Male", StringComparison.OrdinalIgnoreCase)) return Gender.Male;
                        if (s.Equals("Female", StringComparison.OrdinalIgnoreCase)) return Gender.Female;
                    }
                }
                // try property 'gender' or 'Gender'
                var prop = t.GetProperty("gender") ?? t.GetProperty("Gender");
                if (prop != null)
                {
                    var val = prop.GetValue(p, null);
                    if (val != null)
                    {
                        var s = val.ToString();
                        if (s.Equals("Male", StringComparison.OrdinalIgnoreCase)) return Gender.Male;
                        if (s.Equals("Female", StringComparison.OrdinalIgnoreCase)) return Gender.Female;
                    }
                }
                // try story -> gender
                var storyProp = t.GetProperty("story");
                if (storyProp != null)
                {
                    var story = storyProp.GetValue(p, null);
                    if (story != null)
                    {
                        var sT = story.GetType();
                        var gfld = sT.GetField("gender");
                        if (gfld != null)
                        {
                            var val = gfld.GetValue(story);
                            if (val != null)
                            {
                                var s = val.ToString();
                                if (s.Equals("Male", StringComparison.OrdinalIgnoreCase)) return Gender.Male;
                                if (s.Equals("Female", StringComparison.OrdinalIgnoreCase)) return Gender.Female;
                            }
                        }
                        var gprop = sT.GetProperty("gender") ?? sT.GetProperty("Gender");
                        if (gprop != null)
                        {
                            var val = gprop.GetValue(story, null);
                            if (val != null)
                            {
                                var s = val.ToString();
                                if (s.Equals("Male", StringComparison.OrdinalIgnoreCase)) return Gender.Male;
                                if (s.Equals("Female", StringComparison.OrdinalIgnoreCase)) return Gender.Female;
                            }
                        }
                    }
                }
            }
            catch { }
            return Gender.None;
        }

        /// <summary>
        /// Adds only an apostrophe when the name ends in a lowercase s, so "Bess" becomes "Bess'"
        /// while "Tom" becomes "Tom's". A null or empty name gives an empty string, so the summary
        /// then starts with a space.
        /// </summary>
        private string MakePossessive(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            return name.EndsWith("s") ? name + "'" : name + "'s";
        }

        /// <summary>
        /// Prefers a parameterless ToStringFull method found by reflection on the name object, then
        /// the name's own ToString. It falls back to LabelShort when the name is null, both results
        /// are empty or reflection throws, and a null pawn shows as Unknown.
        /// </summary>
        private string GetPawnDisplayName(Pawn p)
        {
            if (p == null) return "Unknown";
            try
            {
                if (p.Name != null)
                {
                    // Prefer a full representation if available
                    var nameType = p.Name.GetType();
                    var m = nameType.GetMethod("ToStringFull", Type.EmptyTypes);
                    if (m != null)
                    {
                        var r = m.Invoke(p.Name, null) as string;
                        if (!string.IsNullOrEmpty(r)) return r;
                    }
                    var s = p.Name.ToString();
                    if (!string.IsNullOrEmpty(s)) return s;
                }
            }
            catch { }
            return p.LabelShort;
        }

        /// <summary>
        /// Fixed size of 640 by 520; the scroll view below absorbs any number of rows.
        /// </summary>
        public override Vector2 InitialSize => new Vector2(640f, 520f);

        /// <summary>
        /// Relations are re-collected on every frame instead of cached, so a removal made through
        /// the confirm dialog disappears from the list on the next frame.
        /// </summary>
        public override void DoWindowContents(Rect inRect)
        {
            if (pawn == null) { Close(); return; }

            // Header: Selected pawn
            var hdrRect = new Rect(inRect.x + 12f, inRect.y + 8f, inRect.width - 24f, 28f);
            // Font and anchor are global Text state, so they are saved and restored to keep Medium
            // and MiddleLeft from leaking into later drawing.
            var prevFont = Text.Font;
            var prevAnchor = Text.Anchor;
            Text.Font = GameFont.Medium;
            Text.Anchor = TextAnchor.MiddleLeft;
            Widgets.Label(hdrRect, "Selected: " + GetPawnDisplayName(pawn));
            Text.Font = prevFont;
            Text.Anchor = prevAnchor;

            // Collect all pawns that have any relation with this pawn
            var relatedDefNames = new Dictionary<Pawn, List<string>>();
            var relatedLabels = new Dictionary<Pawn, List<string>>();

            // Direct relations where this pawn is the source
            foreach (var r in pawn.relations.DirectRelations.Where(r => r.otherPawn != null))
            {
                if (!relatedDefNames.TryGetValue(r.otherPawn, out var list)) { list = new List<string>(); relatedDefNames[r.otherPawn] = list; }
                list.Add(r.def?.defName ?? "");
                if (!relatedLabels.TryGetValue(r.otherPawn, out var lbls)) { lbls = new List<string>(); relatedLabels[r.otherPawn] = lbls; }
                lbls.Add(NormalizeRelationLabel(r.def?.label ?? string.Empty, false, r.otherPawn));
            }

            // Reverse scan on maps to find incoming relations (other -> this)
            try
            {
                foreach (var map in Find.Maps)
                {
                    foreach (var other in map.mapPawns.AllPawns)
                    {
                        if (other == pawn) continue;
                        var incoming = other.relations.DirectRelations.Where(r => r.otherPawn == pawn);
                        foreach (var r in incoming)
                        {
                            if (!relatedDefNames.TryGetValue(other, out var list)) { list = new List<string>(); relatedDefNames[other] = list; }
                            list.Add(r.def?.defName ?? "");
                            if (!relatedLabels.TryGetValue(other, out var lbls)) { lbls = new List<string>(); relatedLabels[other] = lbls; }
                            lbls.Add(NormalizeRelationLabel(r.def?.label ?? string.Empty, true, other));
                        }
                    }
                }
            }
            catch { /* best effort */ }

            // Snapshot of the related pawns; an empty set draws an empty scroll area.
            var relatedPawns = relatedDefNames.Keys.ToList();

            float rowHeight = 92f;
            float spacing = 6f;
            float headerHeight = 44f;

            // The scroll area starts below a 44-high header band and leaves 16 spare at the
            // bottom, and each row takes 92 plus 6 spacing, so 5 related pawns need 490 of content
            // height.
            var outRect = new Rect(inRect.x, inRect.y + headerHeight, inRect.width, inRect.height - headerHeight - 16f);
            var viewHeight = relatedPawns.Count * (rowHeight + spacing);
            var viewWidth = outRect.width;
            // Reserve space for vertical scrollbar when content overflows
            float scrollbarWidth = 16f;
            // When content is taller than the visible area, rows are narrowed by 16 so they do not
            // sit under the vertical scrollbar; Max keeps the width from going negative.
            if (viewHeight > outRect.height) viewWidth = Mathf.Max(0f, outRect.width - scrollbarWidth);
            var viewRect = new Rect(0f, 0f, viewWidth, viewHeight);

            Widgets.BeginScrollView(outRect, ref scrollPos, viewRect);
            float y = 0f;
            for (int i = 0; i < relatedPawns.Count; i++)
            {
                var other = relatedPawns[i];
                var rowRect = new Rect(0f, y, viewRect.width, rowHeight);
                List<string> relLabels;
                if (!relatedLabels.TryGetValue(other, out relLabels)) relLabels = new List<string>();
                List<string> relDefNames;
                if (!relatedDefNames.TryGetValue(other, out relDefNames)) relDefNames = new List<string>();
                // The last row omits its divider line.
                bool isLast = i == relatedPawns.Count - 1;
                DrawRow(rowRect, other, relLabels, relDefNames, isLast);
                y += rowHeight + spacing;
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// relLabels feed the summary text under the name, while relDefNames feed GetActionLabel
        /// for the button on the right.
        /// </summary>
        private void DrawRow(Rect rect, Pawn other, List<string> relLabels, List<string> relDefNames, bool isLast)
        {
            const float pad = 6f;
            var iconRect = new Rect(rect.x + pad, rect.y + pad, 80f, 80f);
            // Use a contracted rect so the portrait is drawn with some padding inside the icon frame
            var drawRect = iconRect.ContractedBy(4f);
            // If portrait rendering throws, the plain thing icon is drawn in the full 80-square
            // frame instead of the padded one.
            try
            {
                var texFull = PortraitsCache.Get(other, drawRect.size, Rot4.South, new Vector3(), 1f, true, true, true, true, null, null, false, null);
                Widgets.DrawTextureFitted(drawRect, texFull, 1f);
            }
            catch
            {
                Widgets.ThingIcon(iconRect, other);
            }

            // The label width leaves room for the 80 icon, the 110 button and four paddings of 6,
            // so a 600-wide row gives 600 - 80 - 110 - 24 = 386.
            var labelRect = new Rect(iconRect.xMax + 8f, rect.y + pad, rect.width - iconRect.width - 110f - (pad * 4f), rect.height - pad * 2f);
            // Build cohesive label: "[Pawn]'s Cousin, Sibling, Friend, ..."
            var uniqueLabels = string.Join(", ", relLabels.Distinct());
            var combined = MakePossessive(pawn.LabelShort) + " " + uniqueLabels;
            // Draw pawn name larger on its own line, then the summary below in a smaller font
            var nameRect = new Rect(labelRect.x, labelRect.y, labelRect.width, labelRect.height * 0.55f);
            var summaryRect = new Rect(labelRect.x, labelRect.y + nameRect.height, labelRect.width, labelRect.height - nameRect.height);
            var prevAnchor = Text.Anchor;
            var prevFont = Text.Font;
            Text.Anchor = TextAnchor.MiddleCenter;
            Text.Font = GameFont.Medium;
            Widgets.Label(nameRect, GetPawnDisplayName(other));
            Text.Font = GameFont.Small;
            Widgets.Label(summaryRect, combined);
            Text.Anchor = prevAnchor;
            Text.Font = prevFont;

            // The 110 by 30 button is right-aligned inside the padding and vertically centered,
            // starting 31 below the top of a 92-high row.
            var btnRect = new Rect(rect.xMax - 110f - pad, rect.y + (rect.height - 30f) / 2f, 110f, 30f);
            var actionLabel = GetActionLabel(other, relDefNames);
            if (Widgets.ButtonText(btnRect, actionLabel))
            {
                // Removal runs only after the player accepts the confirm dialog, whose title reads
                // e.g. "Confirm break up".
                Find.WindowStack.Add(new Dialog_Confirm("Confirm " + actionLabel.ToLowerInvariant(), delegate { RemoveRelations(pawn, other); }));
            }

            if (!isLast) Widgets.DrawLineHorizontal(rect.x, rect.yMax - 1f, rect.width);
        }

        /// <summary>
        /// Lowercases defNames from both directions and tests them by substring, with precedence
        /// Divorce, then Break up, then Renounce or Disown, then Remove. Because these are
        /// substring tests, any defName containing e.g. "child" or "son" counts as parent/child.
        /// A name starting with "ex" is an ended tie and counts as neither marriage nor romance.
        /// </summary>
        private string GetActionLabel(Pawn other, List<string> relDefNames)
        {
            var names = new HashSet<string>(relDefNames.Where(n => !string.IsNullOrEmpty(n)).Select(n => n.ToLowerInvariant()));
            // also include reversed relations (other -> this)
            try
            {
                // Adds the other pawn's relations toward this pawn; the HashSet drops names
                // already present from relDefNames.
                foreach (var r in other.relations.DirectRelations.Where(r => r.otherPawn == pawn && r.def != null))
                {
                    names.Add(r.def.defName.ToLowerInvariant());
                }
            }
            catch { }

            bool isMarried = names.Any(n => !n.StartsWith("ex") && (n.Contains("spouse") || n.Contains("married") || n.Contains("husband") || n.Contains("wife")));
            bool isRomance = names.Any(n => !n.StartsWith("ex") && (n.Contains("lover") || n.Contains("romantic") || n.Contains("fiance") || n.Contains("romance")));
            bool isParentChild = names.Any(n => n.Contains("parent") || n.Contains("child") || n.Contains("birth") || n.Contains("blood") || n.Contains("son") || n.Contains("daughter"));

            // Marriage is checked first, so a pair with both spouse and lover names gets Divorce.
            if (isMarried) return "Divorce";
            if (isRomance) return "Break up";

            // If parent/child: decide who is the parent by checking relations from this pawn -> other
            if (isParentChild)
            {
                // Only this pawn's own relations toward the other decide direction: a parent,
                // father or mother name means the other is this pawn's parent. If neither test
                // matches, for example when the parent/child name exists only on the other pawn's
                // side, the label falls back to Disown.
                bool otherIsParent = pawn.relations.DirectRelations.Any(r => r.otherPawn == other && r.def != null && (r.def.defName.ToLowerInvariant().Contains("parent") || r.def.defName.ToLowerInvariant().Contains("father") || r.def.defName.ToLowerInvariant().Contains("mother")));
                bool otherIsChild = pawn.relations.DirectRelations.Any(r => r.otherPawn == other && r.def != null && (r.def.defName.ToLowerInvariant().Contains("child") || r.def.defName.ToLowerInvariant().Contains("son") || r.def.defName.ToLowerInvariant().Contains("daughter")));

                if (otherIsParent) return "Renounce"; // this pawn renounces their parent
                if (otherIsChild) return "Disown"; // this pawn disowns their child
                // fallback
                return "Disown";
            }

            return "Remove";
        }

        /// <summary>
        /// a acts as the actor and b receives the memories. Relation kinds are captured first
        /// because every flag would be false once the relations are gone. A null pawn or a pawn
        /// paired with itself returns with no change.
        /// </summary>
        private void RemoveRelations(Pawn a, Pawn b)
        {
            if (a == null || b == null || a == b) return;

            // Capture relevant relation states before removal so we know what occurred
            var relLabels = new HashSet<string>();
            try
            {
                foreach (var r in a.relations.DirectRelations.Where(r => r.otherPawn == b && r.def != null)) relLabels.Add(r.def.defName.ToLowerInvariant());
                foreach (var r in b.relations.DirectRelations.Where(r => r.otherPawn == a && r.def != null)) relLabels.Add(r.def.defName.ToLowerInvariant());
            }
            catch { }
            // Flags come from names in both directions and can overlap; a spouse who also holds a
            // blood relation sets both the married and the parent/child flags.
            bool wasMarried = relLabels.Any(n => !n.StartsWith("ex") && (n.Contains("spouse") || n.Contains("married")));
            bool wasRomance = relLabels.Any(n => !n.StartsWith("ex") && (n.Contains("lover") || n.Contains("romantic") || n.Contains("fiance")));
            bool wasParentChild = relLabels.Any(n => n.Contains("parent") || n.Contains("child") || n.Contains("birth") || n.Contains("blood") || n.Contains("son") || n.Contains("daughter"));

            // determine specific parent/child subrelation on actor->victim before removal
            bool wasParentOfVictim = a.relations.DirectRelations.Any(r => r.otherPawn == b && r.def != null && (r.def.defName.ToLowerInvariant().Contains("parent") || r.def.defName.ToLowerInvariant().Contains("father") || r.def.defName.ToLowerInvariant().Contains("mother")));
            bool wasChildOfVictim = a.relations.DirectRelations.Any(r => r.otherPawn == b && r.def != null && (r.def.defName.ToLowerInvariant().Contains("child") || r.def.defName.ToLowerInvariant().Contains("son") || r.def.defName.ToLowerInvariant().Contains("daughter")));

            // Both orders are called so relations stored on either pawn toward the other are
            // removed.
            Remove(a, b);
            Remove(b, a);

            // Apply thoughts AFTER relation removal
            try
            {
                // Parent/child mood thoughts
                if (wasParentChild)
                {
                    // When b was a's parent the thought is Disown_Renounced, otherwise
                    // Disown_Disowned; GetNamedSilentFail returns null for a missing def, and the
                    // memory is then skipped.
                    var ptDefName = wasParentOfVictim ? "Disown_Renounced" : "Disown_Disowned";
                    var ptDef = DefDatabase<ThoughtDef>.GetNamedSilentFail(ptDefName);
                    Log.Message($"[Disown] ParentChild thought lookup '{ptDefName}' found={ptDef != null} for victim={b?.LabelShort} actor={a?.LabelShort}");
                    var victimMem = b.needs?.mood?.thoughts?.memories;
                    Log.Message($"[Disown] Victim memories null={victimMem == null}");
                    if (ptDef != null && victimMem != null)
                    {
                        // The memory is added to b with a as the other pawn, so b's thought is
                        // directed at a.
                        b.needs.mood.thoughts.memories.TryGainMemory(ptDef, a);
                        Log.Message($"[Disown] TryGainMemory attempted for {ptDefName} on victim={b?.LabelShort}");
                    }
                }

                // Romance / Marriage opinion & incident effects
                if (wasRomance || wasMarried)
                {
                    // try to trigger background event if present
                    Map map = null;
                    foreach (var m in Find.Maps)
                    {
                        if (m.mapPawns.AllPawns.Contains(a) || m.mapPawns.AllPawns.Contains(b)) { map = m; break; }
                    }
                    if (map != null)
                    {
                        IncidentDef incDef = null;
                        // The incident is chosen by defName substring: a "divorc" match for
                        // marriages, otherwise a "break" or "romance" match for romances.
                        // FirstOrDefault takes the first such def in database order, and no match
                        // means no incident.
                        if (wasMarried) incDef = DefDatabase<IncidentDef>.AllDefsListForReading.FirstOrDefault(d => d.defName.ToLowerInvariant().Contains("divorc"));
                        if (incDef == null && wasRomance) incDef = DefDatabase<IncidentDef>.AllDefsListForReading.FirstOrDefault(d => d.defName.ToLowerInvariant().Contains("break") || d.defName.ToLowerInvariant().Contains("romance"));
                        if (incDef != null)
                        {
                            Log.Message($"[Disown] Triggering incident {incDef.defName} on map {map}");
                            var parms = new IncidentParms { target = map };
                            // A failing incident worker is only logged, so the opinion memory
                            // below is still applied.
                            try { incDef.Worker.TryExecute(parms); } catch (Exception e) { Log.Message("[Disown] Incident execution failed: " + e.Message); }
                        }
                    }

                    // opinion thought
                    var opDefName = wasMarried ? "Disown_Opinion_Divorced" : "Disown_Opinion_BrokeUp";
                    var opDef = DefDatabase<ThoughtDef>.GetNamedSilentFail(opDefName);
                    Log.Message($"[Disown] Opinion thought lookup '{opDefName}' found={opDef != null} for victim={b?.LabelShort}");
                    var victimMem = b.needs?.mood?.thoughts?.memories;
                    Log.Message($"[Disown] Victim memories null={victimMem == null}");
                    if (opDef != null && victimMem != null)
                    {
                        b.needs.mood.thoughts.memories.TryGainMemory(opDef, a);
                        Log.Message($"[Disown] Applied opinion thought {opDefName} to {b?.LabelShort}");
                    }
                }
            }
            catch { }

            // The notice shows even when no memory or incident applied.
            Messages.Message(a.LabelShort + " changed relations with " + b.LabelShort + ".", MessageTypeDefOf.NeutralEvent, true);
        }

        /// <summary>
        /// Copies the matching relations with ToList first, since removing them while enumerating
        /// DirectRelations itself would change the sequence being read.
        /// </summary>
        private void Remove(Pawn a, Pawn b)
        {
            var rels = a.relations.DirectRelations.Where(r => r.otherPawn == b).ToList();
            foreach (var rel in rels)
            {
                a.relations.RemoveDirectRelation(rel.def, b);
            }
        }

        /// <summary>
        /// Without a direction or pawn the gender is None, so this yields outgoing, neutral words
        /// such as Parent or Child.
        /// </summary>
        private string NormalizeRelationLabel(string raw)
        {
            return NormalizeRelationLabel(raw, false, null);
        }

        // isIncoming = true when the relation goes from otherPawn -> dialog.pawn (i.e. other has the relation to this pawn)
        private string NormalizeRelationLabel(string raw, bool isIncoming, Pawn otherPawn)
        {
            // Empty or whitespace labels become Relation, which also keeps raw[0] below from
            // indexing an empty string.
            if (string.IsNullOrWhiteSpace(raw)) return "Relation";
            raw = raw.ToLowerInvariant();
            // determine gender of the other pawn when possible
            var otherGender = GetPawnGender(otherPawn);
            bool isMale = otherGender == Gender.Male;
            bool isFemale = otherGender == Gender.Female;

            // Tested before the plain parent check because a birth-parent label also contains a
            // parent word and would otherwise lose its Birth prefix.
            if ((raw.Contains("blood") || raw.Contains("birth")) && (raw.Contains("father") || raw.Contains("mother") || raw.Contains("parent")))
            {
                if (isIncoming)
                {
                    // other -> this as child of this pawn
                    return isMale ? "Birth Son" : isFemale ? "Birth Daughter" : "Birth Child";
                }
                return isMale ? "Birth Father" : isFemale ? "Birth Mother" : "Birth Parent";
            }
            if (raw.Contains("father") || raw.Contains("mother") || raw.Contains("parent"))
            {
                if (isIncoming)
                {
                    return isMale ? "Son" : isFemale ? "Daughter" : "Child";
                }
                return isMale ? "Father" : isFemale ? "Mother" : "Parent";
            }
            // Only reached when no parent word matched; outgoing gives the child form and incoming
            // the parent form.
            if (raw.Contains("son") || raw.Contains("daughter") || raw.Contains("child"))
            {
                if (isIncoming)
                {
                    // other is a child of this pawn
                    return isMale ? "Father" : isFemale ? "Mother" : "Parent";
                }
                return isMale ? "Son" : isFemale ? "Daughter" : "Child";
            }
            if (raw.Contains("brother") || raw.Contains("sister") || raw.Contains("sibling")) return isMale ? "Brother" : isFemale ? "Sister" : "Sibling";
            if (raw.Contains("fiance") || raw.Contains("fianc")) return isMale ? "Fiancé" : isFemale ? "Fiancée" : "Fiancé";
            if (!raw.StartsWith("ex") && (raw.Contains("lover") || raw.Contains("romantic") || raw.Contains("romance"))) return "Lover";
            // Fallback: capitalize first letter of the def label (keeps specific defs like 'Cousin')
            return char.ToUpper(raw[0]) + raw.Substring(1);
        }
    }

    // Harmony postfix to attach our gizmo to pawn gizmos
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.GetGizmos))]
    public static class DisownGizmoPatch
    {
        /// <summary>
        /// Appends the command after the original gizmos with Concat, and a null result is replaced
        /// by an empty sequence so the append still works. Each call writes log messages, whether
        /// or not a command is added.
        /// </summary>
        public static void Postfix(Pawn __instance, ref IEnumerable<Gizmo> __result)
        {
            if (__instance == null) { Log.Message("[Disown Patch] Postfix called with null instance"); return; }
            Log.Message("[Disown Patch] Postfix called for pawn=" + __instance.LabelShort);
            var g = DisownGizmoProvider.GetGizmo(__instance);
            Log.Message("[Disown Patch] Provider returned gizmo=" + (g == null ? "null" : "present"));
            if (g == null) return;
            __result = (__result ?? Enumerable.Empty<Gizmo>()).Concat(new Gizmo[] { g });
            Log.Message("[Disown Patch] Gizmo appended for " + __instance.LabelShort);
        }
    }

    public static class DisownGizmoProvider
    {
        /// <summary>
        /// Returns null, meaning no command, for null, dead or non-humanlike pawns, for pawns
        /// neither in the player faction nor colony prisoners, and for pawns with no matching
        /// relation name in either direction.
        /// </summary>
        public static Gizmo GetGizmo(Pawn pawn)
        {
            if (pawn == null) return null;
            if (pawn.Dead) return null;
            if (!pawn.RaceProps.Humanlike) return null;
            // only for player's faction or prisoners
            var isPlayerOrPrisonerOfColonyFaction = (pawn.Faction == Faction.OfPlayer || pawn.IsPrisonerOfColony) || (pawn.Faction != null && pawn.Faction.IsPlayer);
            if (!isPlayerOrPrisonerOfColonyFaction) return null;

            // require at least one relevant family/romance relation (either side)
            var directNames = pawn.relations.DirectRelations
                .Where(r => r.otherPawn != null && r.def != null)
                .Select(r => r.def.defName)
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct();

            var allNames = new HashSet<string>(directNames);
            try
            {
                foreach (var map in Find.Maps)
                {
                    foreach (var other in map.mapPawns.AllPawns)
                    {
                        if (other == pawn) continue;
                        var reverseNames = other.relations.DirectRelations
                            .Where(r => r.otherPawn == pawn && r.def != null)
                            .Select(r => r.def.defName)
                            .Where(n => !string.IsNullOrEmpty(n));
                        foreach (var n in reverseNames) allNames.Add(n);
                    }
                }
            }
            catch { }

            // One lowercased substring hit among the collected names enables the command, e.g. any
            // defName containing "spouse" or "born".
            bool hasRelevant = allNames.Any(name => {
                var nm = name.ToLowerInvariant();
                return nm.Contains("lover") || nm.Contains("romantic") || nm.Contains("fiance") || nm.Contains("parent") || nm.Contains("child") || nm.Contains("spouse") || nm.Contains("sibling") || nm.Contains("blood") || nm.Contains("born");
            });
            if (!hasRelevant) return null;
            {
                var fName = "null";
                if (pawn.Faction != null) fName = pawn.Faction.Name ?? pawn.Faction.def?.defName ?? "unknown";
                Log.Message($"[Disown] GetGizmo called for pawn={pawn.LabelShort} faction={fName}");
            }
            // Passing false lets a missing texture come back as null without an error report, so
            // the command can appear without an icon.
            var icon = ContentFinder<Texture2D>.Get("UI/Commands/Disown", false);
            // The action captures this pawn and opens a new dialog on every click.
            var cmd = new Command_Action
            {
                defaultLabel = "Family actions",
                defaultDesc = "Disown, breakup, or divorce relations.",
                icon = icon,
                action = delegate { Find.WindowStack.Add(new DisownDialog(pawn)); }
            };
            Log.Message($"[Disown] Returning gizmo for {pawn.LabelShort}");
            return cmd;
        }
    }
}
