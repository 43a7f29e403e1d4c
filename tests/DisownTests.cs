using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Disownment;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DisownTests
{
    /// <summary>
    /// Walks up four folders from the test binary's output folder (for example
    /// tests/bin/configuration/framework) to reach the repo root, so it depends on that build
    /// layout.
    /// </summary>
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    readonly Map map = new Map();
    /// <summary>
    /// Collects what Log.Message prints to standard output in this test, including the incident
    /// workers' lines.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    // The game loads every mod once: this one, and one that brings incident defs.
    static DisownTests()
    {
        // Runs once per test run because RunningMods and DefDatabase are static lists, and loading
        // a mod again would add its defs a second time.
        LoadedModManager.LoadMod(Repo);
        LoadedModManager.LoadMod(Path.Combine(Repo, "tests", "IncidentMod"));
    }

    public DisownTests()
    {
        // Only this test's map remains, so it prints as "Map 0" in the incident line.
        Find.Maps.Clear();
        Find.Maps.Add(map);
        Find.WindowStack.Windows.Clear();
        Messages.History.Clear();
        // A new writer for each test keeps output from earlier tests out of the checks.
        Console.SetOut(log);
    }

    Pawn Add(string name, Gender gender = Gender.Male)
    {
        // Alive, humanlike and of the player faction by default, so the only condition left for
        // the gizmo is a family relation.
        var pawn = new Pawn { Name = name, gender = gender, Faction = Faction.OfPlayer };
        map.mapPawns.AllPawns.Add(pawn);
        return pawn;
    }

    static void Relate(Pawn from, Pawn to, string defName, string label) =>
        from.relations.AddDirectRelation(new PawnRelationDef { defName = defName, label = label }, to);

    /// <summary>
    /// Returns null when the gizmo is absent and throws when it appears twice, so a doubled patch
    /// fails the test.
    /// </summary>
    static Command_Action FamilyActions(Pawn pawn) =>
        pawn.GetGizmos().OfType<Command_Action>().SingleOrDefault(g => g.defaultLabel == "Family actions");

    // Draws one frame of the top window, delivering a click to the button of that text first.
    static List<string> Frame(string click = null)
    {
        // Frame() with no click always passes its assert, because EndFrame gives true when no
        // click is pending.
        if (click != null) Widgets.Click(click);
        Assert.True(Find.WindowStack.DrawTop(), "no button " + click);
        // Copies the list, because the next DrawTop clears Widgets.Drawn.
        return Widgets.Drawn.ToList();
    }

    [Fact]
    public void LoadingTheModPatchesGetGizmosForPawnsWithFamily()
    {
        var ann = Add("Ann", Gender.Female);
        Relate(ann, Add("Bob"), "Spouse", "spouse");

        Assert.NotNull(FamilyActions(ann).icon);
        Assert.Null(FamilyActions(Add("Cid")));
    }

    [Theory]
    [InlineData("held by the other pawn", true)]
    [InlineData("prisoner of the colony", true)]
    [InlineData("dead", false)]
    [InlineData("animal", false)]
    [InlineData("other faction", false)]
    [InlineData("rival and friend", false)]
    public void FamilyActionsNeedALivingHumanlikeColonyPawnWithAFamilyRelation(string kind, bool shown)
    {
        var ann = Add("Ann");
        var bob = Add("Bob");
        // The relation is stored only on Bob's side, yet it still counts for Ann.
        if (kind == "held by the other pawn") Relate(bob, ann, "Parent", "parent");
        else if (kind == "rival and friend") { Relate(ann, bob, "Rival", "rival"); Relate(bob, ann, "Friend", "friend"); }
        else Relate(ann, bob, "Sibling", "sibling");
        // A prisoner belongs to another faction but is still shown, while another faction alone
        // hides the gizmo.
        if (kind == "prisoner of the colony" || kind == "other faction") ann.Faction = new Faction { Name = "Outlanders" };
        ann.IsPrisonerOfColony = kind == "prisoner of the colony";
        ann.Dead = kind == "dead";
        ann.RaceProps.Humanlike = kind != "animal";

        Assert.Equal(shown, FamilyActions(ann) != null);
    }

    [Fact]
    public void TheDialogShowsARowPerRelatedPawnWithGenderedLabelsAndTheAction()
    {
        var ann = Add("Ann", Gender.Female);
        var bob = Add("Bob");
        var dee = Add("Dee", Gender.Female);
        var eve = Add("Eve", Gender.Female);
        var fay = Add("Fay", Gender.Female);
        var cid = Add("Cid");
        Relate(ann, bob, "Spouse", "spouse");
        Relate(ann, bob, "Lover", "lover");
        Relate(ann, dee, "BirthParent", "birth parent");
        Relate(ann, eve, "Lover", "lover");
        Relate(ann, eve, "Parent", "parent");
        Relate(ann, fay, "Kin", "");
        Relate(cid, ann, "Parent", "parent");

        FamilyActions(ann).action();

        Assert.IsType<DisownDialog>(Assert.Single(Find.WindowStack.Windows));
        // Relations to one pawn share a row, and in both shared rows the button follows the first
        // relation added. Cid holds Parent toward Ann and, being male, appears as her Son. An
        // empty label gives "Relation" with Remove.
        Assert.Equal(new[]
        {
            "Selected: Ann",
            "Bob", "Ann's Spouse, Lover", "[Divorce]",
            "Dee", "Ann's Birth Mother", "[Renounce]",
            "Eve", "Ann's Lover, Mother", "[Break up]",
            "Fay", "Ann's Relation", "[Remove]",
            "Cid", "Ann's Son", "[Disown]",
            "[Close]",
        }, Frame());
    }

    [Fact]
    public void AConfirmedDivorceRemovesBothSidesAndLeavesTheMemoryAndMessage()
    {
        var ann = Add("Ann", Gender.Female);
        var bob = Add("Bob");
        Relate(ann, bob, "Spouse", "spouse");
        Relate(bob, ann, "Spouse", "spouse");
        FamilyActions(ann).action();

        // This click opens the confirm dialog; the next frame draws it and delivers Confirm.
        Frame("Divorce");
        Assert.Equal(new[] { "Confirm divorce", "[Confirm]", "[Close]" }, Frame("Confirm"));

        Assert.Empty(ann.relations.DirectRelations);
        Assert.Empty(bob.relations.DirectRelations);
        var memory = Assert.Single(bob.needs.mood.thoughts.memories.Memories);
        Assert.Equal(("Disown_Opinion_Divorced", "divorced me", ann), (memory.def.defName, memory.def.label, memory.otherPawn));
        Assert.Equal("Ann changed relations with Bob.", Assert.Single(Messages.History));
    }

    [Theory]
    [InlineData("Parent", "Renounce", "Disown_Renounced", null)]
    [InlineData("Child", "Disown", "Disown_Disowned", null)]
    [InlineData("Lover", "Break up", "Disown_Opinion_BrokeUp", "Incident Test_BreakUp ran on Map 0")]
    [InlineData("ExSpouse", "Remove", null, null)]
    public void RemovalWaitsForConfirmThenGivesTheMemoryAndRunsTheIncident(string defName, string button, string memory, string incident)
    {
        var ann = Add("Ann");
        var bob = Add("Bob");
        Relate(ann, bob, defName, defName.ToLower());
        FamilyActions(ann).action();

        Frame(button);
        // A frame with no click leaves the relation and memories untouched.
        Frame();
        Assert.Single(ann.relations.DirectRelations);
        Assert.Empty(bob.needs.mood.thoughts.memories.Memories);

        Frame("Confirm");
        Assert.Empty(ann.relations.DirectRelations);
        Assert.Equal(memory, bob.needs.mood.thoughts.memories.Memories.SingleOrDefault()?.def.defName);
        // When no incident is expected, this checks that no "Incident " line was printed at all;
        // only Lover runs Test_BreakUp.
        Assert.Equal(incident != null, log.ToString().Contains(incident ?? "Incident "));
    }
}
