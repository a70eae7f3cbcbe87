using Game.Session.Board;
using Game.Session.Input;
using Game.Services.Settings;
using Game.UI.Session.Ada;
using Game.UI.Session.Hotels;
using Game.UI.Session.Mods;
using Game.UI.Session.Vending;
using Game.UI.Popups;
using Game.Util;
using System;
using System.Collections.Generic;

namespace Game.UI.Session.HUD {

/// <summary>
/// Maps a build-ribbon action key to the handler that opens its placement mode or popup. Each
/// handler reads its own action arguments from the def; the arg at index 1 is the first one after
/// the key.
/// </summary>
public static class BuildRibbonCallbacks  {
    public const string ADDFLOOR = "addfloor";
    public const string ADDSKYBRIDGE = "addskybridge";
    public const string ADDFLOOREXTENDED = "addfloorextended";
    public const string ADDLOBBY = "addlobby";
    public const string ADDUTIL = "addutil";
    public const string DELUTIL = "delutil";
    public const string BUYUTIL = "buyutil";
    public const string BUYSERVICE = "buyservice";
    public const string BUYVENDING = "buyvending";
    public const string BUILDELEVATOR = "buildelevator";
    public const string BULLDOZE = "bulldoze";
    public const string CONTRACTS = "contracts";
    public const string WALLPAPER = "wallpaper";
    public const string ADA = "ada";
    public const string MODS = "mods";
    public const string HOTELS_UI = "hotelsui";
    public const string PERFORMERS_UI = "performersui";

    /// <summary>
    /// The table is filled in the static constructor, so it is complete before any lookup, but it
    /// is a plain mutable Dictionary and nothing stops later edits.
    /// </summary>
    static BuildRibbonCallbacks() {
        callbacks = new Dictionary<string, Action<UIBuildElementDef>> {
            { ADDFLOOR, (def) => { Game.serv.input.Replace(new AddFloorInputMode(BuildMode.Default)); } },
            { ADDFLOOREXTENDED, (def) => { Game.serv.input.Replace(new AddFloorInputMode(BuildMode.Extended)); } },
            { ADDSKYBRIDGE, (def) => { Game.serv.input.Replace(new AddFloorInputMode(BuildMode.Skybridge)); } },
            { ADDUTIL, AddUtil },
            { DELUTIL, DelUtil },
            { BUYUTIL, BuyUtilTemplate },
            { BUYSERVICE, BuyService },
            { BUYVENDING, (def) => { Game.serv.dialogs.AddPopup(new VendingPopup()); } },
            { BUILDELEVATOR, BuildElevator },
            { WALLPAPER, AddWallpaper },
            { ADDLOBBY, AddLobby },
            { BULLDOZE, (def) => { Game.serv.input.Replace(new DeleteEntityMode()); } },
            { CONTRACTS, (def) => { Game.ctx.hud.quests.Toggle(); } },
            { ADA, (def) => { AdaReport.Show(); } },
            { MODS, (def) => { Game.serv.dialogs.AddPopup(new PlaceModPopup()); } },
            { HOTELS_UI, (def) => { Game.serv.dialogs.AddPopup(new HotelRoomsPopup()); } },
            { PERFORMERS_UI, (def) => { Game.serv.dialogs.AddPopup(new PerformerListPopup()); } },
        };
    }

    /// <summary>
    /// Keys are the constants above and are case-sensitive, unlike the enum args, which parse
    /// ignoring case.
    /// </summary>
    public static readonly Dictionary<string, Action<UIBuildElementDef>>  callbacks;

    static void AddUtil(UIBuildElementDef def)
    {
        // A missing or unknown range type has already been logged by ParseEnum, so the button just
        // does nothing and the current input mode stays.
        var rt = ParseRangeType(def.GetActionArg(1));
        if (rt != null) Game.serv.input.Replace(new AddPipeInputMode((RangeType)rt));
    }

    static void DelUtil(UIBuildElementDef def)
    {
        var rt = ParseRangeType(def.GetActionArg(1));
        if (rt != null) Game.serv.input.Replace(new DeletePipeInputMode((RangeType)rt));
    }

    static void BuyUtilTemplate(UIBuildElementDef def)
    {
        var rt = ParseRangeType(def.GetActionArg(1));
        // Both the range type and the template name must be present; if either is null, no mode is
        // entered.
        var name = def.GetActionArg(2);
        if (rt != null && name != null) Game.serv.input.Replace(new BuyUtilityEntityInputMode(name, (RangeType)rt));
    }

    static void BuyService(UIBuildElementDef def)
    {
        var st = ParseServiceType(def.GetActionArg(1));
        if (st != null) Game.ctx.hud.servicesdialog.ShowType((ServiceType)st);
    }

    static void BuildElevator(UIBuildElementDef def)
    {
        // The name is passed on even when null; this handler does no check of its own.
        var name = def.GetActionArg(1);
        Game.serv.input.Replace(new BuyElevatorInputMode(name));
    }

    static void AddWallpaper(UIBuildElementDef def)
    {
        Game.serv.input.Replace(new AddWallpaperInputMode(def.GetActionArg(1)));
    }

    static void AddLobby(UIBuildElementDef def)
    {
        Game.serv.input.Replace(new AddLobbyInputMode(def.GetActionArg(1)));
    }

    /// <summary>
    /// Returns a found/value pair instead of throwing. On failure the value is default(T), so
    /// callers must test i1, not the value. The log text says "util" even when T is ServiceType.
    /// </summary>
    static global::Game.Util.Tuple<bool, T> ParseEnum<T>(string name) where T : struct
    {
        if (name != null) {
            try {
                // Parsing ignores case, so "Power" and "power" match the same member. Numeric
                // strings also parse, even with no matching named member.
                var t = (T)Enum.Parse(typeof(T), name, true);
                return new global::Game.Util.Tuple<bool, T>() { i1 = true, i2 = t };
            } catch (Exception) {
                Logger.Error("Failed to parse util name " + name + " in button definition");
            }
        } else {
            Logger.Error("Missing util name in util button definition!");
        }
        return new global::Game.Util.Tuple<bool, T>() { i1 = false, i2 = new T() };
    }

    public static RangeType? ParseRangeType(string name)
    {
        var temp = ParseEnum<RangeType>(name);
        // Turns the pair into a nullable so callers can test for null.
        return (temp.i1) ? (RangeType?)temp.i2 : null;
    }

    public static ServiceType? ParseServiceType(string name)
    {
        var temp = ParseEnum<ServiceType>(name);
        return (temp.i1) ? (ServiceType?)temp.i2 : null;
    }
}

}
