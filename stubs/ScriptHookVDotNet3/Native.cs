// Plain stand-in for the game and its script hook: native calls answer from the stand-in's own state, else default values.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    public class InputArgument
    {
        internal readonly object Value;

        protected InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Player value) => new InputArgument(value);
        public static implicit operator InputArgument(Enum value) => new InputArgument(Convert.ToInt32(value));

        internal float Float => Convert.ToSingle(Value);
    }

    public sealed class OutputArgument : InputArgument
    {
        public OutputArgument() : base(null)
        {
        }

        internal object Result { get; set; }

        public T GetResult<T>() => Result is T value ? value : default(T);
    }

    public static class Function
    {
        // Vehicle nodes: with no road map, the closest node to a point lies at that point.
        private static readonly List<Vector3> nodes = new List<Vector3>();
        private static string feedText = "";

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Call<object>(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Answer(hash, arguments.Select(a => a?.Value).ToArray(), arguments);
            return result is T value ? value : default(T);
        }

        private static object Answer(Hash hash, object[] a, InputArgument[] args)
        {
            switch (hash)
            {
                case Hash.DOES_ENTITY_EXIST:
                    return a[0] is Entity e && e.Exists();
                case Hash.IS_PED_ARMED:
                    return a[0] is Ped armed && armed.Weapons.Current.Hash != WeaponHash.Unarmed;
                case Hash.IS_PED_SITTING_IN_ANY_VEHICLE:
                    return a[0] is Ped seated && seated.IsInVehicle();
                case Hash.IS_PED_FACING_PED:
                    var ped = (Ped)a[0];
                    return Vector3.Angle(ped.ForwardVector, ((Ped)a[1]).Position - ped.Position) <= args[2].Float;
                case Hash.TASK_HANDS_UP: // hands up, facing the ped given
                    ((Ped)a[0]).Perform(new List<TaskStep> { new TaskStep { Name = hash.ToString() } });
                    ((Ped)a[0]).Face(((Entity)a[2]).Position);
                    return null;
                case Hash.RENDER_SCRIPT_CAMS: // the active script camera renders, or the gameplay camera again
                    World.RenderingCamera = (bool)a[0] ? Camera.Active : null;
                    return null;
                case Hash.GET_HEADING_FROM_VECTOR_2D:
                    return Entity.HeadingOf(args[0].Float, args[1].Float);
                case Hash.TASK_TURN_PED_TO_FACE_ENTITY:
                    ((Ped)a[0]).Task.TurnTo((Entity)a[1]);
                    return null;
                case Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID:
                    // Each call adds a node at the query point and returns its 1-based number,
                    // whatever nth node was asked for. The script hook returns a node of the
                    // game's road network.
                    nodes.Add(new Vector3(args[0].Float, args[1].Float, args[2].Float));
                    return nodes.Count;
                case Hash.GET_VEHICLE_NODE_POSITION:
                    ((OutputArgument)args[1]).Result = nodes[(int)a[0] - 1];
                    return null;
                case Hash.GET_NTH_CLOSEST_VEHICLE_NODE_WITH_HEADING:
                    ((OutputArgument)args[4]).Result = new Vector3(args[0].Float, args[1].Float, args[2].Float);
                    ((OutputArgument)args[5]).Result = 0f;
                    return true;
                case (Hash)0x16F46FB18C8009E4: // the point by the side of the road nearest a position
                    ((OutputArgument)args[4]).Result = new Vector3(args[0].Float, args[1].Float, args[2].Float);
                    return true;
                case Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY:
                    return a[0] is Entity from && from.Exists() && a[1] is Entity to && to.Exists();
                case Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY_IN_FRONT:
                case Hash.PED_CAN_SEE_ENTITY:
                    return a[0] is Entity looker && looker.Exists() && a.Length > 1 && a[1] is Entity seen && seen.Exists() && Vector3.Dot(looker.ForwardVector, seen.Position - looker.Position) > 0f;
                case Hash.IS_ENTITY_PLAYING_ANIM:
                    return a[0] is Ped animated && animated.IsPlaying((string)a[1], (string)a[2]);
                case Hash.GET_ENTITY_ANIM_CURRENT_TIME:
                    var played = (Ped)a[0];
                    TaskStep step = played.CurrentStepAt(out int elapsed);
                    return played.IsPlaying((string)a[1], (string)a[2]) && step.Duration > 0 ? (float)elapsed / step.Duration : 0f;
                case (Hash)0x5407B7288D0478B7: // the peds in combat with a target (Main.PlayerIsInCombat)
                case Hash.COUNT_PEDS_IN_COMBAT_WITH_TARGET:
                    return StandIn.World.OfType<Ped>().Count(p => p.IsInCombat && p.CurrentStep.Target == (Entity)a[0]);
                case Hash.REGISTER_PEDHEADSHOT:
                    return StandIn.NextHandle++;
                case Hash.IS_PEDHEADSHOT_READY:
                    return true;
                case Hash.GET_PEDHEADSHOT_TXD_STRING:
                    return "headshot_" + a[0];
                case Hash.ADD_BLIP_FOR_AREA:
                    return new Blip(new Vector3(args[0].Float, args[1].Float, args[2].Float));
                case Hash.SET_PED_AS_GROUP_MEMBER:
                    new PedGroup((int)a[1]).Add((Ped)a[0], false);
                    return null;
                case Hash.SET_PED_AS_GROUP_LEADER:
                    new PedGroup((int)a[1]).Add((Ped)a[0], true);
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    feedText += (string)a[0];
                    return null;
                case Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER: // posts the text begun, with any message-text decoration
                    StandIn.Print("notify: " + feedText);
                    feedText = "";
                    return 0;
            }
            // A task native records the ped's task under the native's name.
            if (hash.ToString().StartsWith("TASK_") && a.Length > 0 && a[0] is Ped tasked)
            {
                tasked.Perform(new List<TaskStep> { new TaskStep { Name = hash.ToString() } });
            }
            return null;
        }
    }
}
