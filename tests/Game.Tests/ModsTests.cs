extern alias PlayerHost;
using System;
using System.IO;
using System.Linq;
using Game.Services;
using Game.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Game;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // The main menu's Mods popup on local mods. Mods show only in the Steam build
    // (dotnet test -p:SteamBuild=true); in any other build the Mods button is absent.
    [Collection("Game")]
    public class ModsTests
    {
        const string Entries = "Mods Popup/Panel/Body/Container";

        // Starts over a data folder with two local mods, "alpha" with text and a template that names a
        // parent, "beta" with a template whose parent is not there; false,
        // with the Mods button checked absent, when this build has no mods.
        static bool StartWithTwoMods(out string mods)
        {
            var data = GameRun.NewDataFolder();
            mods = Path.Combine(data, "mods");
            Directory.CreateDirectory(Path.Combine(mods, "alpha", "data"));
            File.WriteAllText(Path.Combine(mods, "alpha", "mod.sion"), "{ name: \"Alpha\", description: \"A bench\" }");
            File.WriteAllText(Path.Combine(mods, "alpha", "data", "settings.sion"),
                "{ text: { en: { \"entity.mod-bench\": \"Mod bench\" } }\n" +
                "  entities: [ { ident: { template: \"mod-bench\", parent: \"deco-plaza-bench-double\" } unit: { locname: \"entity.mod-bench\" } } ] }");
            Directory.CreateDirectory(Path.Combine(mods, "beta", "data"));
            File.WriteAllText(Path.Combine(mods, "beta", "mod.sion"), "{ name: \"Beta\", description: \"Nothing yet\" }");
            File.WriteAllText(Path.Combine(mods, "beta", "data", "settings.sion"),
                "{ entities: [ { ident: { template: \"mod-lamp\", parent: \"no-such-lamp\" } } ] }");
            GameRun.Start(data);
            if (!settings.modsEnabled)
                Assert.False(Host.Find("Main Menu/Other Panel/Buttons/Mods").activeSelf);
            return settings.modsEnabled;
        }

        static string Text(string path) => UIUtil.GetTextMesh(Host.Find("Mods Popup"), path).text;

        [Fact]
        public void ModsAreEnabledSharedAndDeletedFromTheModsPopup()
        {
            if (!StartWithTwoMods(out var mods))
                return;
            GameRun.Run("click Other Panel/Buttons/Mods", "click " + Entries + "/Mods Popup Entry/Toggle");

            // Enabled, the mod's text and templates are in use.
            Assert.True(serv.mods.IsModEnabled(new ModID("alpha")));
            Assert.Equal("Mod bench", Loc.Get("entity.mod-bench"));
            Assert.Equal("Alpha", Text("Panel/Name"));

            // Selecting the other mod; sharing answers that the workshop is not there.
            EventSystem.Click(Host.Find(Entries).transform.GetChild(1).gameObject);
            Assert.Equal("Beta", Text("Panel/Name"));
            GameRun.Run("click Mods Popup/Panel/Share Button");
            Assert.Equal(Loc.Get("modsdialog.workshop.unavailable"), Text("Panel/Share Status"));
            // Get Mods: the platform stand-in writes to the console that the overlay is not there.
            var console = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(console);
            GameRun.Run("click Mods Popup/Panel/Get Mods Button");
            Console.SetOut(previous);
            Assert.Contains("Steam overlay is not available", console.ToString());

            // Options: the modding log.
            GameRun.Run("click Mods Popup/Panel/Options Button", "click Mods Options Popup/Panel/Container/Options/Logging Toggle");
            Assert.True(serv.log.ModdingLogEnabled);
            GameRun.Run("click Mods Options Popup/Panel/Close Button");

            // Deleting removes the mod's folder, and the popup opens again without it.
            GameRun.Run("click Mods Popup/Panel/Delete Button", "click Ok Cancel Popup/Panel/Ok Button", "frames 2");
            Assert.False(Directory.Exists(Path.Combine(mods, "beta")));
            Assert.Equal(1, Host.Find(Entries).transform.childCount);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void AModItemNamingAParentIsPlacedFromTheRibbonBesideOneWhoseParentIsMissing()
        {
            if (!StartWithTwoMods(out _))
                return;
            GameRun.Run("click Other Panel/Buttons/Mods", "click " + Entries + "/Mods Popup Entry/Toggle", "click " + Entries + "/Mods Popup Entry[2]/Toggle", "key Escape",
                        "click Menu Panel/Buttons/Start", "click New Game Popup/Panel/Panel/Ok Button", "frames 60",
                        "click ui.build.deco", "click deco-other", "click ui.build.mods");
            // The popup lists the good bench alone; its size comes from its parent.
            Assert.Equal(1, Host.Find("Place Mod Popup/Panel/Scroll View/Contents").transform.childCount);
            GameRun.Run("click Place Mod Popup/Panel/Scroll View/Contents/Place Mod Popup Entry", HudJobsTests.Mouse(-3, 0), "down", "up", "frames 30");
            var bench = ctx.entityman.GetCachedEntitiesByTemplateUnsafe("mod-bench").Single();
            Assert.Equal(2, bench.config.placement.size.x);
            HudJobsTests.RunUntil(() => !bench.components.placement.NeedsToBeBuilt());
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void TheModdingLogShowsWarningsInTheHUDAndAModsLoadErrorOnceTheGameHasStarted()
        {
            if (!StartWithTwoMods(out _))
                return;
            // "beta" names a parent that is not there; its error is logged as the session loads.
            GameRun.Run("click Other Panel/Buttons/Mods", "click " + Entries + "/Mods Popup Entry[2]/Toggle", "click Mods Popup/Panel/Options Button",
                        "click Mods Options Popup/Panel/Container/Options/Logging Toggle", "key Escape", "key Escape",
                        "click Menu Panel/Buttons/Start", "click New Game Popup/Panel/Panel/Ok Button", "frames 60");
            Assert.Contains("ERROR: Entity template mod-lamp names a missing parent no-such-lamp", Host.Ui("Ticker Panel"));

            Logger.Warning("A mod's warning");
            Assert.Contains("Warning: A mod's warning", Host.Ui("Ticker Panel"));
            Assert.Empty(Engine.errors);
        }
    }
}
