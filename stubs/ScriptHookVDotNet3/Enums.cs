// Plain stand-in for the game and its script hook: enums, with only the members the callers name.
// Where callers cast numbers to an enum, named members keep the game's numbers where those are known
// (else numbers from 1001, apart from the callers'); model and weapon names get numbers of their own, one range each.
using System;

namespace GTA
{
    /// <summary>
    /// Enumerations of the script hook, kept to the members callers use; here PedHash, VehicleHash
    /// and WeaponHash count up from round bases, while the script hook gives each model and weapon
    /// the hash of its name, so a raw hash taken from the game does not name the same member here.
    /// </summary>
    public enum PedHash
    {
        Franklin = 1000,
        Car3Guy1,
        Cop01SFY,
        Cop01SMY,
        Sheriff01SFY,
        Sheriff01SMY,
        Swat01SMY,
        BallaOrig01GMY,
        BallaEast01GMY,
        BallaSout01GMY,
        Ballas01GFY,
        Famca01GMY,
        Famdnf01GMY,
        Famfor01GMY,
        Families01GFY,
        MexGoon01GMY,
        MexGoon02GMY,
        MexGoon03GMY,
        Vagos01GFY,
        Hipster01AMY,
        Business01AFY,
    }

    public enum VehicleHash
    {
        Baller = 2000,
        Primo,
        Buccaneer,
        Emperor,
        Tornado,
        Chino,
    }

    public enum WeaponHash
    {
        Unarmed = 3000,
        Pistol,
        APPistol,
        MachinePistol,
        MicroSMG,
        SMG,
        AssaultRifle,
        CarbineRifle,
        CompactRifle,
    }

    /// <summary>
    /// WeaponGroup counts from 0 here, while the script hook gives each group the hash of its name,
    /// so a group compared as a number with the game's values does not agree.
    /// </summary>
    public enum WeaponGroup
    {
        Unarmed,
        Melee,
        Thrown,
        Pistol,
        SMG,
        AssaultRifle,
    }

    // The hash of each group's name, as World.AddRelationshipGroup makes it.
    public enum RelationshipGroupHash
    {
        Cougar = -837599880,
        AmbientGangFamily = 1166638144,
        AmbientGangBallas = -1033021910,
        AmbientGangMexican = 296331235,
    }

    public enum Relationship
    {
        Companion = 0,
        Respect = 1,
        Like = 2,
        Neutral = 3,
        Hate = 5,
    }

    // Game control numbers (the settings file stores controller keys as numbers).
    public enum Control
    {
        Sprint = 21,
        Enter = 23,
        Talk = 46,
        Context = 51,
        ContextSecondary = 52,
        VehicleNextRadio = 81,
        VehicleHorn = 86,
        CellphoneLeft = 174,
        CellphoneRight = 175,
        PhoneSelect = 176,
        PhoneCancel = 177,
        FrontendDown = 187,
        FrontendUp = 188,
        FrontendLeft = 189,
        FrontendRight = 190,
        FrontendAccept = 201,
        FrontendCancel = 202,
        OpenReplayRecorderMenu = 288,
    }

    public enum BlipSprite
    {
        Standard = 1,
        Dead = 274,
        SpecialForceMission = 1001,
    }

    public enum BlipColor
    {
        White = 0,
        Red = 1,
        Yellow = 5,
        Yellow2 = 1001,
        YellowMission = 1002,
    }

    public enum BlipDisplayType
    {
        BothMapSelectable,
        MainMapSelectable,
    }

    public enum VehicleSeat
    {
        None = -3,
        Any = -2,
        Driver = -1,
        Passenger = 0,
    }

    [Flags]
    public enum EnterVehicleFlags
    {
        None = 0,
        ResumeIfInterupted = 1,
        JackAnyone = 8,
    }

    [Flags]
    public enum LeaveVehicleFlags
    {
        None = 0,
        LeaveDoorOpen = 1,
        DontCloseDoor = 2,
    }

    [Flags]
    public enum AnimationFlags
    {
        None = 0,
        Loop = 1,
        UpperBodyOnly = 2,
        SecondaryTask = 4,
        AllowRotation = 8,
    }

    public enum EntityAnimationType
    {
        TaskAnimation,
    }

    public enum FiringPattern
    {
        FullAuto,
    }

    public enum DrivingStyle
    {
        Rushed,
        IgnoreLights,
        AvoidTrafficExtremely,
    }

    [Flags]
    public enum VehicleDrivingFlags
    {
        None = 0,
        DrivingModeAvoidVehicles = 1,
        DrivingModeAvoidVehiclesStopForPedsObeyLights = 2,
    }

    public enum ParkType
    {
        PullOver = 1001,
        PullOverImmediate,
    }

    public enum VehicleEscortType
    {
        Rear,
    }

    [Flags]
    public enum TaskCombatFlags
    {
        None = 0,
    }

    public enum Gender
    {
        Male,
        Female,
    }

    public enum MarkerType
    {
        VerticleCircle,
        QuestionMark,
        ChevronUpx1,
    }

    public enum PedConfigFlagToggles
    {
        IsSitting = 1001,
        IsScenarioPed,
        IsAgitated,
        DisableExplosionReactions,
        DisablePanicInVehicle,
    }

    public enum PickupType
    {
        MoneyVariable = 1,
        MoneyMedBag,
        PortablePackage,
        PortableCashDropMoneyBagWithRandomValue,
    }

    [Flags]
    public enum IntersectFlags
    {
        Everything = -1,
        Map = 1,
        Objects = 16,
    }

    public enum CameraShake
    {
        Hand,
        SmallExplosion,
        Jolt,
    }

    public enum EntityPopulationType
    {
        RandomAmbient,
        RandomScenario,
        Permanent,
    }

    public enum SpeechModifier
    {
        Standard,
        Force,
        ForceShouted,
        ForceShoutedClear,
        ForceShoutedCritical,
    }

    [Flags]
    public enum VehiclePathNodePropertyFlags
    {
        None = 0,
        SwitchedOff = 1,
        TrafficLight = 2,
        Highway = 4,
    }

    [Flags]
    public enum GetClosestVehicleNodeFlags
    {
        None = 0,
        IncludeSwitchedOffNodes = 1,
        IncludeBoatNodes = 2,
    }

    public enum PedComponentType
    {
        Special3,
    }

    public enum Bone
    {
        IK_Head,
        PH_L_Hand,
        PH_R_Hand,
    }

    public enum EntityType
    {
        Ped,
        Vehicle,
        Prop,
    }

    public enum ForceType
    {
        MaxForceRot = 3,
    }

    public enum CombatAttributes
    {
        CanLeaveVehicle = 3,
    }

    public enum VehicleDoorIndex
    {
        Trunk = 5,
    }

    public enum VehicleWindowIndex
    {
    }

    public enum VehicleModType
    {
    }

    public enum VehicleColor
    {
    }

    public enum VehicleLockStatus
    {
        Unlocked = 1,
    }
}

namespace GTA.Native
{
    /// <summary>
    /// These members are numbered 0, 1, 2 and on, while the script hook's carry each native's
    /// 64-bit hash; the two raw hashes cast in Function.Answer lie far outside this range, so those
    /// cases match only by their own number.
    /// </summary>
    public enum Hash : ulong
    {
        ADD_BLIP_FOR_AREA,
        ADD_SHOCKING_EVENT_FOR_ENTITY,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        BEGIN_TEXT_COMMAND_THEFEED_POST,
        CLEAR_FACIAL_IDLE_ANIM_OVERRIDE,
        COUNT_PEDS_IN_COMBAT_WITH_TARGET,
        DOES_CONTEXT_EXIST_FOR_THIS_PED,
        DOES_ENTITY_EXIST,
        DOES_SCENARIO_EXIST_IN_AREA,
        END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
        END_TEXT_COMMAND_THEFEED_POST_TICKER,
        GET_ENTITY_ANIM_CURRENT_TIME,
        GET_FOLLOW_PED_CAM_VIEW_MODE,
        GET_HEADING_FROM_VECTOR_2D,
        GET_NTH_CLOSEST_VEHICLE_NODE_ID,
        GET_NTH_CLOSEST_VEHICLE_NODE_WITH_HEADING,
        GET_PEDHEADSHOT_TXD_STRING,
        GET_PLAYER_GROUP,
        GET_VEHICLE_NODE_POSITION,
        GET_VEHICLE_NODE_PROPERTIES,
        HAS_ANIM_DICT_LOADED,
        HAS_ENTITY_CLEAR_LOS_TO_ENTITY,
        HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT,
        IS_ENTITY_PLAYING_ANIM,
        IS_GAMEPLAY_HINT_ACTIVE,
        IS_PEDHEADSHOT_READY,
        IS_PED_ACTIVE_IN_SCENARIO,
        IS_PED_ARMED,
        IS_PED_FACING_PED,
        IS_PED_SITTING_IN_ANY_VEHICLE,
        IS_PED_USING_ANY_SCENARIO,
        IS_PED_USING_SCENARIO,
        IS_PLAYER_BEING_ARRESTED,
        IS_POINT_OBSCURED_BY_A_MISSION_ENTITY,
        PED_CAN_SEE_ENTITY,
        PLAY_SOUND_FRONTEND,
        REGISTER_PEDHEADSHOT,
        REMOVE_ANIM_DICT,
        RENDER_SCRIPT_CAMS,
        REQUEST_ANIM_DICT,
        SET_ENTITY_ANIM_SPEED,
        SET_FACIAL_IDLE_ANIM_OVERRIDE,
        SET_GAMEPLAY_ENTITY_HINT,
        SET_GAMEPLAY_HINT_FOV,
        SET_PED_AS_GROUP_LEADER,
        SET_PED_AS_GROUP_MEMBER,
        SET_PED_AS_NO_LONGER_NEEDED,
        SET_PED_COMBAT_ATTRIBUTES,
        SET_PED_MOVE_RATE_OVERRIDE,
        SET_PED_SHOULD_PLAY_IMMEDIATE_SCENARIO_EXIT,
        SET_PED_STEALTH_MOVEMENT,
        SET_PLAYER_CAN_COLLECT_DROPPED_MONEY,
        SET_TRANSITION_TIMECYCLE_MODIFIER,
        SET_VEHICLE_CAN_BE_USED_BY_FLEEING_PEDS,
        STOP_GAMEPLAY_HINT,
        TASK_AGITATED_ACTION_CONFRONT_RESPONSE,
        TASK_AIM_GUN_AT_ENTITY,
        TASK_GOTO_ENTITY_AIMING,
        TASK_GO_TO_ENTITY_WHILE_AIMING_AT_ENTITY,
        TASK_HANDS_UP,
        TASK_LEAVE_ANY_VEHICLE,
        TASK_TURN_PED_TO_FACE_ENTITY,
        TASK_USE_NEAREST_SCENARIO_TO_COORD,
        TASK_WANDER_STANDARD,
        UNREGISTER_PEDHEADSHOT,
    }
}
