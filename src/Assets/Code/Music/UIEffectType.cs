/*
 * Identifies the game's user-interface sound effects and pairs each one with an audio clip. The
 * enum gives every effect a stable number. The serializable struct binds one of those numbers to a
 * clip so the pairs can be filled in as data.
 */
using System;
using UnityEngine;

namespace Assets.Code.Music
{
    /// <summary>
    /// None is 0, so it is the default value. The first ten members have no explicit values and
    /// count up from 0 through ButtonClickRenovate at 9. A new unnumbered member added after
    /// ButtonClickRenovate would silently take 10 and share it with ConstructionStart.
    /// </summary>
    public enum UIEffectType
    {
        None,
        ButtonClick,
        PanelRollout,
        SpeedPause,
        SpeedUnpause,
        SpeedNormal,
        SpeedHigh,
        Purchase,
        ButtonClickBulldozer,
        ButtonClickRenovate,
        /// <summary>
        /// Each tool sound runs as a group of six consecutive values: Start, Snap1 to Snap4, then
        /// End. Construction uses 10 to 15 and gas uses 44 to 49. Gaps such as 56 to 59 hold no
        /// members.
        /// </summary>
        ConstructionStart = 10,
        ConstructionSnap1 = 11,
        ConstructionSnap2 = 12,
        ConstructionSnap3 = 13,
        ConstructionSnap4 = 14,
        ConstructionEnd = 15,
        SpeedLow = 16,
        AddPowerStart = 20,
        AddPowerSnap1 = 21,
        AddPowerSnap2 = 22,
        AddPowerSnap3 = 23,
        AddPowerSnap4 = 24,
        AddPowerEnd = 25,
        AddPhoneStart = 26, 
        AddPhoneSnap1 = 27,
        AddPhoneSnap2 = 28,
        AddPhoneSnap3 = 29,
        AddPhoneSnap4 = 30,
        AddPhoneEnd = 31,
        AddCableStart = 32,
        AddCableSnap1 = 33,
        AddCableSnap2 = 34,
        AddCableSnap3 = 35,
        AddCableSnap4 = 36,
        AddCableEnd = 37,
        AddWaterStart = 38,
        AddWaterSnap1 = 39,
        AddWaterSnap2 = 40,
        AddWaterSnap3 = 41,
        AddWaterSnap4 = 42,
        AddWaterEnd = 43,
        AddGasStart = 44,
        AddGasSnap1 = 45,
        AddGasSnap2 = 46,
        AddGasSnap3 = 47,
        AddGasSnap4 = 48,
        AddGasEnd = 49,
        BulldozerStart = 50,
        BulldozerSnap1 = 51,
        BulldozerSnap2 = 52,
        BulldozerSnap3 = 53,
        BulldozerSnap4 = 54,
        BulldozerEnd = 55,
        DialogOpen = 60,
        DialogClose = 61,
        CantBuildHere = 62,
        MoveOut = 63,
        GetPaid = 64,
        UI_HOVER_OFF = 65,
        WALL_ESTABLISH = 66,
        DestroyDeleteMajor1 = 70,
        DestroyDeleteMajor2 = 71,
        DestroyDeleteMajor3 = 72,
        DestroyDeleteMinor1 = 73,
        DestroyDeleteMinor2 = 74,
        DestroyDeleteMinor3 = 75,
        AdaOpen = 100,
        AdaPrint = 101,
        ContractSigned = 105,
        ContractComplete = 106,
        MediaCampaignStarted = 107,
        ConsultantUpgradeGained = 108,
        UnitClickClosetGeneric = 144,
        UnitClickClosetPower = 145,
        UnitClickClosetPhone = 146,
        UnitClickClosetCable = 147,
        UnitClickClosetWater = 148,
        UnitClickClosetGas = 149,
        UnitClickOffice1 = 150,
        UnitClickOffice2 = 151,
        UnitClickResidence1 = 155,
        UnitClickResidence2 = 156,
        UnitClickRetail1 = 160,
        UnitClickRetail2 = 161,
        UnitClickRestaurant1 = 165,
        UnitClickRestaurant2 = 166,
        UnitClickService1 = 170,
        UnitClickService2 = 171,
        UnitClickArt = 175,
        UnitClickGarbage = 176,
        UnitClickLoadingDock = 177,
        UnitClickTrainStation = 178,
        UnitClickElevator = 179,
        UnitClickSupplies = 180,
        /// <summary>
        /// The HVAC group is the only one with a Snap5, so it spans seven values, 200 to 206, not
        /// six.
        /// </summary>
        AddHVACStart = 200,
        AddHVACSnap1 = 201,
        AddHVACSnap2 = 202,
        AddHVACSnap3 = 203,
        AddHVACSnap4 = 204,
        AddHVACSnap5 = 205,
        AddHVACEnd = 206,
        UnitClickCasino = 210,
        UnitClickConference = 211,
        UnitClickEntertainment = 212,
        UnitClickMovieTheater = 213,
        UnitClickServiceElevator = 214,
        UnitClickElevatorHotel = 215,
        UnitClickHotel1 = 220,
        UnitClickHotel2 = 221,
        UnitClickFrontDesk1 = 225,
        UnitClickFrontDesk2 = 226,
        BookBusinessEvent = 230,
        BookMusicEvent = 231,
        EventReminder = 232,
        EventStartingNow = 233,
        SomethingIsWrong = 234,
        MovingConfirm = 235,
        UIEffectBackgroundBookDJ = 236,
        UIEffectBackgroundBookEntertainer = 237,
        // Other names for the values above.
        AddPower_AddStart = AddPowerStart,
        AddPower_AddEnd = AddPowerEnd,
        AddPhone_AddStart = AddPhoneStart,
        AddPhone_AddEnd = AddPhoneEnd,
        AddCable_AddStart = AddCableStart,
        AddCable_AddEnd = AddCableEnd,
        AddWater_AddStart = AddWaterStart,
        AddWater_AddEnd = AddWaterEnd,
        AddGas_AddStart = AddGasStart,
        AddGas_AddEnd = AddGasEnd,
        AddHVAC_AddStart = AddHVACStart,
        AddHVAC_AddEnd = AddHVACEnd,
        BUILD_CONSTRUCT = ConstructionEnd,
        BULLDOZER_DEMOLISH = BulldozerStart,
        CONSTRUCTION_CANCELED = BulldozerEnd,
        MONEY_CHA_CHING = Purchase,
        Error = CantBuildHere,
        Silence = None,
        UI_PopUp_Open_01 = DialogOpen,
        UI_PopUp_Close_01 = DialogClose,
        UnitClickDock = UnitClickLoadingDock,
    }

    /// <summary>
    /// Unity serializes enum fields by their integer value. Renumbering a member therefore changes
    /// which effect a stored pair refers to.
    /// </summary>
    [Serializable]
    public struct UIEffectClip
    {
        public UIEffectType fx;
        public AudioClip clip;
    }
}
