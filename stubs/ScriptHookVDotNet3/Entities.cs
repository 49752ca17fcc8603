// Plain stand-in for the game and its script hook: entities, models, blips, weapons and tasks as plain state.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public abstract class Entity : IEquatable<Entity>
    {
        private bool deleted;
        private Vector3 rotation;
        internal int MovedAt = -1;

        protected Entity(Model model, Vector3 position, int health)
        {
            Handle = StandIn.NextHandle++;
            Model = model;
            Position = position;
            Health = MaxHealth = health;
            StandIn.World.Add(this);
        }

        public int Handle { get; }
        public Model Model { get; }
        public Vector3 Position { get; set; }
        public int Health { get; set; }
        public int MaxHealth { get; set; }
        public bool IsPersistent { get; set; }
        public bool IsPositionFrozen { get; set; }
        public int Opacity { get; set; } = 255;
        public EntityPopulationType PopulationType { get; set; }
        public Blip AttachedBlip => StandIn.Blips.LastOrDefault(b => b.Entity == this && b.Exists());
        public EntityBoneCollection Bones => new EntityBoneCollection(this);
        public Entity AttachedEntity { get; private set; }
        public Entity Killer { get; set; }
        public WeaponHash CauseOfDeath { get; set; }
        public bool HasGravity { get; set; } = true;
        public bool IsCollisionEnabled { get; set; } = true;
        public bool IsCollisionProof { get; set; }
        public bool IsRecordingCollisions { get; set; }
        public EntityType EntityType => this is Ped ? EntityType.Ped : this is Vehicle ? EntityType.Vehicle : EntityType.Prop;

        // Entities have no size: their sides are at their position.
        public Vector3 FrontPosition => Position;
        public Vector3 LeftPosition => Position;
        public Vector3 RightPosition => Position;

        // Moved by whoever drives the world during the last frame.
        internal bool IsMoving => MovedAt >= 0 && StandIn.Time - MovedAt <= StandIn.FrameMs;

        internal void Face(Vector3 target) => Heading = HeadingOf(target.X - Position.X, target.Y - Position.Y);

        internal static float HeadingOf(float dx, float dy)
        {
            double heading = System.Math.Atan2(-dx, dy) * 180.0 / System.Math.PI;
            return (float)(heading < 0 ? heading + 360.0 : heading);
        }

        public float Heading
        {
            get => rotation.Z;
            set => rotation.Z = value;
        }

        public Vector3 Rotation
        {
            get => rotation;
            set => rotation = value;
        }

        // Heading 0 faces +Y (north); headings turn counter-clockwise.
        public Vector3 ForwardVector => new Vector3(-(float)System.Math.Sin(Radians), (float)System.Math.Cos(Radians), 0f);
        public Vector3 RightVector => new Vector3((float)System.Math.Cos(Radians), (float)System.Math.Sin(Radians), 0f);
        public Vector3 UpVector => new Vector3(0f, 0f, 1f);
        private double Radians => Heading * System.Math.PI / 180.0;

        public bool IsDead => Health <= 0;
        public bool IsAlive => !IsDead;

        /// <summary>
        /// An entity here stops existing only when Delete is called on it; in the game the engine
        /// can also remove entities that are not persistent, so Exists turns false without any
        /// call.
        /// </summary>
        public bool Exists() => !deleted;

        public void Delete()
        {
            AttachedBlip?.Delete();
            deleted = true;
            StandIn.World.Remove(this);
        }

        public void MarkAsNoLongerNeeded()
        {
            IsPersistent = false;
        }

        public Blip AddBlip() => new Blip(Position) { Entity = this };

        /// <summary>
        /// The position is set once to the parent's position plus the offset, with the rotation and
        /// the parent's heading ignored, and it does not follow the parent afterwards; in the game
        /// the offset is in the parent's frame and the attached entity keeps moving with it.
        /// </summary>
        public void AttachTo(Entity entity, Vector3 position = default, Vector3 rotation = default)
        {
            AttachedEntity = entity;
            Position = entity.Position + position;
        }

        public void AttachTo(EntityBone bone, Vector3 position = default, Vector3 rotation = default) => AttachTo(bone.Owner, position, rotation);

        public bool IsAttached() => AttachedEntity != null;

        public bool IsAttachedTo(Entity entity) => AttachedEntity != null && AttachedEntity == entity;

        public void Detach() => AttachedEntity = null;

        /// <summary>
        /// The force is ignored and nothing moves here, unlike the game, which pushes the entity.
        /// </summary>
        public void ApplyForce(Vector3 direction, Vector3 rotation = default, ForceType forceType = ForceType.MaxForceRot)
        {
        }

        // The entity of that handle, or null where none exists.
        public static Entity FromHandle(int handle) => StandIn.Find(handle) is Entity e && e.Exists() ? e : null;

        public bool Equals(Entity other) => other is object && Handle == other.Handle;
        public override bool Equals(object obj) => obj is Entity e && Equals(e);
        public override int GetHashCode() => Handle;
        public static bool operator ==(Entity a, Entity b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !(a == b);
    }

    public sealed class Ped : Entity
    {
        internal Ped(Model model, Vector3 position) : base(model, position, 200)
        {
            Task = new TaskInvoker(this);
            Weapons = new WeaponCollection();
        }

        public TaskInvoker Task { get; }
        public WeaponCollection Weapons { get; }
        public Style Style { get; } = new Style();
        private List<TaskStep> steps = new List<TaskStep>();
        private int stepsFrom;

        internal void Perform(List<TaskStep> newSteps)
        {
            steps = newSteps;
            stepsFrom = StandIn.Time;
        }

        // The step being done now: steps with a duration end after it, the others last until replaced.
        internal TaskStep CurrentStep => CurrentStepAt(out _);

        internal TaskStep CurrentStepAt(out int elapsed)
        {
            elapsed = StandIn.Time - stepsFrom;
            foreach (TaskStep step in steps)
            {
                if (step.Duration < 0 || elapsed < step.Duration)
                {
                    return step;
                }
                elapsed -= step.Duration;
            }
            return null;
        }

        public string TaskName => CurrentStep?.Name;

        internal bool IsPlaying(string dict, string clip) => CurrentStep is TaskStep step && step.Dict == dict && step.Clip == clip;
        public int Armor { get; set; }
        public RelationshipGroup RelationshipGroup { get; set; }
        public float SeeingRange { get; set; } = 100f;
        public bool BlockPermanentEvents { get; set; }
        public bool KeepTaskWhenMarkedAsNoLongerNeeded { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public int Accuracy { get; set; }
        public int ShootRate { get; set; }
        public FiringPattern FiringPattern { get; set; }
        public bool NeverLeavesGroup { get; set; }
        public Vehicle CurrentVehicle { get; internal set; }
        public VehicleSeat SeatIndex { get; internal set; } = VehicleSeat.None;
        public int Money { get; set; }
        public bool IsPlayer => StandIn.Player.Character == this;
        public bool IsHuman => Model.IsHumanPed;
        public Gender Gender => Model.IsMalePed ? Gender.Male : Gender.Female;

        // Walking while moved by whoever drives the world during the last frame.
        public bool IsWalking => IsAlive && IsMoving;
        /// <summary>
        /// Running, sprinting, melee combat, ragdoll, stealth and speech always read false here,
        /// unlike the game, which reports the ped's actual state.
        /// </summary>
        public bool IsRunning => false;
        public bool IsSprinting => false;
        public bool IsStopped => !IsMoving;
        // Turning is done at once (TaskInvoker.TurnTo), so a ped left facing its target stands idle.
        public bool IsIdle => !IsWalking && (TaskName == null || TaskName == "TurnTo");
        public bool IsInCombat => IsAlive && TaskName != null && (TaskName.StartsWith("Fight") || TaskName.StartsWith("Combat"));
        public bool IsInMeleeCombat => false;
        public bool IsFleeing => IsAlive && TaskName != null && (TaskName == "FleeFrom" || TaskName == "ReactAndFlee");
        public bool IsRagdoll => false;
        public bool IsInStealthMode => false;
        public bool IsAnySpeechPlaying => false;
        public bool IsAmbientSpeechPlaying => false;

        private readonly HashSet<int> flags = new HashSet<int>();

        public bool GetConfigFlag(PedConfigFlagToggles flag) => GetConfigFlag((int)flag);

        public bool GetConfigFlag(int flag) => flags.Contains(flag);

        public void SetConfigFlag(PedConfigFlagToggles flag, bool value) => SetConfigFlag((int)flag, value);

        public void SetConfigFlag(int flag, bool value)
        {
            if (value)
            {
                flags.Add(flag);
            }
            else
            {
                flags.Remove(flag);
            }
        }

        public bool IsInVehicle() => CurrentVehicle != null;

        public bool IsInVehicle(Vehicle vehicle) => CurrentVehicle != null && CurrentVehicle == vehicle;

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            SeatIndex = seat;
            Position = vehicle.Position;
        }

        public bool IsPlayingAnimation(CrClipAsset clip, EntityAnimationType type = EntityAnimationType.TaskAnimation) => IsPlaying(clip.ClipDictionary, clip.ClipName);

        /// <summary>
        /// Speech is not played here: nothing is heard and the speech checks above stay false,
        /// while the game plays the line.
        /// </summary>
        public void PlayAmbientSpeech(string speechName, SpeechModifier modifier = SpeechModifier.Standard)
        {
        }

        public void PlayAmbientSpeech(string speechName, string voiceName, SpeechModifier modifier = SpeechModifier.Standard)
        {
        }

        public void StopCurrentPlayingAmbientSpeech()
        {
        }

        public void SetIsPersistentNoClearTask(bool value) => IsPersistent = value;

        /// <summary>
        /// Combat attributes are not stored here and change nothing, while in the game they change
        /// how the ped fights.
        /// </summary>
        public void SetCombatAttribute(CombatAttributes attribute, bool value)
        {
        }

        /// <summary>
        /// The clip set is ignored here, while the game changes how the ped walks.
        /// </summary>
        public void SetMovementClipSet(ClipSet clipSet)
        {
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position) : base(model, position, 1000)
        {
        }

        public Ped Driver => GetPedOnSeat(VehicleSeat.Driver);
        // Every vehicle seats a driver and three passengers.
        public int PassengerCapacity => 3;
        public bool IsDriveable => IsAlive;
        public bool IsStopped => !IsMoving;
        public VehicleLockStatus LockStatus { get; set; } = VehicleLockStatus.Unlocked;
        public VehicleModCollection Mods { get; } = new VehicleModCollection();
        public VehicleDoorCollection Doors { get; } = new VehicleDoorCollection();
        public VehicleWindowCollection Windows { get; } = new VehicleWindowCollection();

        private Ped GetPedOnSeat(VehicleSeat seat) => StandIn.World.OfType<Ped>().FirstOrDefault(p => p.CurrentVehicle == this && p.SeatIndex == seat);

        public bool IsSeatFree(VehicleSeat seat) => GetPedOnSeat(seat) == null;

        public Ped CreatePedOnSeat(VehicleSeat seat, Model model)
        {
            var ped = new Ped(model, Position);
            ped.SetIntoVehicle(this, seat);
            return ped;
        }
    }

    public sealed class EntityBone
    {
        internal EntityBone(Entity owner)
        {
            Owner = owner;
        }

        public Entity Owner { get; }
        public Vector3 Position => Owner.Position;
    }

    // No skeletons: every bone is at its entity's position.
    public sealed class EntityBoneCollection
    {
        private readonly Entity owner;

        internal EntityBoneCollection(Entity owner)
        {
            this.owner = owner;
        }

        public EntityBone this[Bone bone] => new EntityBone(owner);
        public EntityBone this[string boneName] => new EntityBone(owner);
    }

    public sealed class ClipSet
    {
        public ClipSet(string name)
        {
        }

        /// <summary>
        /// A clip set always reads as loaded here and Request does nothing; in the game the set
        /// must be requested and streamed in before IsLoaded turns true.
        /// </summary>
        public bool IsLoaded => true;

        public void Request()
        {
        }
    }

    public sealed class VehicleMod
    {
        public int Index { get; set; } = -1;
    }

    public sealed class VehicleModCollection
    {
        private readonly Dictionary<VehicleModType, VehicleMod> mods = new Dictionary<VehicleModType, VehicleMod>();

        public VehicleMod this[VehicleModType type] => mods.TryGetValue(type, out var mod) ? mod : (mods[type] = new VehicleMod());
        public string LicensePlate { get; set; } = "";
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor PearlescentColor { get; set; }
        public VehicleColor RimColor { get; set; }
        public VehicleColor TrimColor { get; set; }

        /// <summary>
        /// Mods here are stored without a mod kit and read back as set, while in the game a
        /// vehicle's mods take effect only after its mod kit is installed.
        /// </summary>
        public void InstallModKit()
        {
        }
    }

    public sealed class VehicleDoor
    {
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Doors are never broken here, while in the game damage can break a door off.
        /// </summary>
        public bool IsBroken => false;

        public void Open(bool loose = false, bool instantly = false) => IsOpen = true;

        public void Close(bool instantly = false) => IsOpen = false;
    }

    public sealed class VehicleDoorCollection
    {
        private readonly Dictionary<VehicleDoorIndex, VehicleDoor> doors = new Dictionary<VehicleDoorIndex, VehicleDoor>();

        public VehicleDoor this[VehicleDoorIndex index] => doors.TryGetValue(index, out var door) ? door : (doors[index] = new VehicleDoor());
    }

    public sealed class VehicleWindow
    {
        /// <summary>
        /// Rolling a window down changes nothing here, unlike the game.
        /// </summary>
        public void RollDown()
        {
        }
    }

    public sealed class VehicleWindowCollection
    {
        private readonly Dictionary<VehicleWindowIndex, VehicleWindow> windows = new Dictionary<VehicleWindowIndex, VehicleWindow>();

        public VehicleWindow this[VehicleWindowIndex index] => windows.TryGetValue(index, out var window) ? window : (windows[index] = new VehicleWindow());
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position, 1000)
        {
        }

        // An ambient pickup, and the cash it gives when the player collects it.
        internal bool IsPickup;
        internal int Cash;
    }

    [Serializable]
    public struct Model : IEquatable<Model>
    {
        public Model(int hash)
        {
            Hash = hash;
        }

        public Model(string name) : this(Joaat(name))
        {
        }

        public Model(PedHash hash) : this((int)hash)
        {
        }

        public Model(VehicleHash hash) : this((int)hash)
        {
        }

        public int Hash { get; }

        public bool IsPed => Enum.IsDefined(typeof(PedHash), Hash);
        public bool IsHumanPed => IsPed;
        // The last three letters of a ped model name read class, gender and age (e.g. SMY, AFY).
        public bool IsMalePed => IsPed && !IsFemaleName(((PedHash)Hash).ToString());
        public bool IsVehicle => Enum.IsDefined(typeof(VehicleHash), Hash);

        private static bool IsFemaleName(string name) => name.Length >= 3 && name[name.Length - 2] == 'F' && char.IsUpper(name[name.Length - 3]);

        internal static int Joaat(string text)
        {
            uint hash = 0;
            foreach (char c in text.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return unchecked((int)hash);
        }

        public static implicit operator Model(PedHash hash) => new Model(hash);
        public static implicit operator Model(VehicleHash hash) => new Model(hash);
        public static implicit operator Model(int hash) => new Model(hash);
        public static implicit operator Model(string name) => new Model(name);

        public bool Equals(Model other) => Hash == other.Hash;
        public override bool Equals(object obj) => obj is Model m && Equals(m);
        public override int GetHashCode() => Hash;
        public static bool operator ==(Model a, Model b) => a.Hash == b.Hash;
        public static bool operator !=(Model a, Model b) => a.Hash != b.Hash;

        public override string ToString()
        {
            if (IsPed)
            {
                return ((PedHash)Hash).ToString();
            }
            if (IsVehicle)
            {
                return ((VehicleHash)Hash).ToString();
            }
            return "0x" + Hash.ToString("X8");
        }
    }

    public sealed class Blip
    {
        private bool deleted;

        internal Blip(Vector3 position)
        {
            Position = position;
            StandIn.Blips.Add(this);
        }

        public Entity Entity { get; internal set; }
        public Vector3 Position { get; set; }
        public BlipSprite Sprite { get; set; } = BlipSprite.Standard;
        public BlipColor Color { get; set; } = BlipColor.White;
        public string Name { get; set; }
        public float Scale { get; set; } = 1f;
        public bool IsShortRange { get; set; }
        public bool ShowRoute { get; set; }
        public int Alpha { get; set; } = 255;
        public int Rotation { get; set; }
        public float RotationFloat { get; set; }
        public bool IsHiddenOnLegend { get; set; }
        public BlipDisplayType DisplayType { get; set; }

        public bool Exists() => !deleted && (Entity == null || Entity.Exists());

        public void Delete()
        {
            deleted = true;
            StandIn.Blips.Remove(this);
        }
    }

    public sealed class Weapon
    {
        internal Weapon(WeaponHash hash, bool present)
        {
            Hash = hash;
            IsPresent = present;
        }

        public WeaponHash Hash { get; }
        public int Ammo { get; set; }
        public bool InfiniteAmmo { get; set; }
        public bool IsPresent { get; }

        // No text tables: a weapon's name is its hash name.
        public string LocalizedName => Hash.ToString();

        // Which group a weapon belongs to (only the weapons this stand-in names).
        public WeaponGroup Group
        {
            get
            {
                switch (Hash)
                {
                    case WeaponHash.Unarmed: return WeaponGroup.Unarmed;
                    case WeaponHash.Pistol:
                    case WeaponHash.APPistol: return WeaponGroup.Pistol;
                    case WeaponHash.SMG:
                    case WeaponHash.MicroSMG:
                    case WeaponHash.MachinePistol: return WeaponGroup.SMG;
                    // Any hash not named above falls in the assault rifle group here, while the
                    // game gives each weapon its own group, such as shotguns or snipers.
                    default: return WeaponGroup.AssaultRifle;
                }
            }
        }
    }

    public sealed class WeaponCollection
    {
        private readonly List<Weapon> weapons = new List<Weapon>();
        private readonly Weapon unarmed = new Weapon(WeaponHash.Unarmed, true);
        private Weapon current;

        public Weapon Current => current ?? unarmed;

        // The weapon given last stands for the best one.
        public Weapon BestWeapon => weapons.LastOrDefault() ?? unarmed;

        public Weapon this[WeaponHash hash] => hash == WeaponHash.Unarmed ? unarmed : weapons.FirstOrDefault(w => w.Hash == hash) ?? new Weapon(hash, false);

        public bool HasWeapon(WeaponHash hash) => hash == WeaponHash.Unarmed || weapons.Any(w => w.Hash == hash);

        public Weapon Give(WeaponHash hash, int ammoCount, bool equipNow, bool isAmmoLoaded)
        {
            if (hash == WeaponHash.Unarmed)
            {
                return unarmed;
            }
            Weapon weapon = this[hash];
            if (!weapon.IsPresent)
            {
                weapon = new Weapon(hash, true);
                weapons.Add(weapon);
            }
            weapon.Ammo += ammoCount;
            if (equipNow)
            {
                current = weapon;
            }
            return weapon;
        }

        public bool Select(WeaponHash hash)
        {
            if (!HasWeapon(hash))
            {
                return false;
            }
            current = this[hash];
            return true;
        }

        public bool Select(Weapon weapon) => Select(weapon.Hash);

        public void Remove(WeaponHash hash)
        {
            weapons.RemoveAll(w => w.Hash == hash);
            if (current != null && current.Hash == hash)
            {
                current = null;
            }
        }

        public void Remove(Weapon weapon) => Remove(weapon.Hash);

        public void RemoveAll()
        {
            weapons.Clear();
            current = null;
        }
    }

    public sealed class Player
    {
        internal Player(Ped character)
        {
            Character = character;
        }

        public Ped Character { get; }
        public int Money { get; set; }
        public int WantedLevel { get; set; }
        public bool CanControlCharacter { get; set; } = true;
        public Entity TargetedEntity => StandIn.AimTarget;

        public bool IsTargeting(Entity entity) => entity != null && StandIn.AimTarget == entity;
    }

    public readonly struct RelationshipGroup : IEquatable<RelationshipGroup>
    {
        internal static readonly Dictionary<(int, int), Relationship> Relations = new Dictionary<(int, int), Relationship>();

        public RelationshipGroup(int hash)
        {
            Hash = hash;
        }

        public int Hash { get; }

        public void SetRelationshipBetweenGroups(RelationshipGroup targetGroup, Relationship relationship, bool bidirectionally = false)
        {
            Relations[(Hash, targetGroup.Hash)] = relationship;
            if (bidirectionally)
            {
                Relations[(targetGroup.Hash, Hash)] = relationship;
            }
        }

        public void Remove()
        {
            int hash = Hash;
            foreach (var key in Relations.Keys.Where(k => k.Item1 == hash || k.Item2 == hash).ToList())
            {
                Relations.Remove(key);
            }
        }

        public static implicit operator RelationshipGroup(int hash) => new RelationshipGroup(hash);
        public static implicit operator RelationshipGroup(RelationshipGroupHash hash) => new RelationshipGroup((int)hash);
        public static implicit operator RelationshipGroup(string name) => new RelationshipGroup(Model.Joaat(name));

        public bool Equals(RelationshipGroup other) => Hash == other.Hash;
        public override bool Equals(object obj) => obj is RelationshipGroup g && Equals(g);
        public override int GetHashCode() => Hash;
        public static bool operator ==(RelationshipGroup a, RelationshipGroup b) => a.Hash == b.Hash;
        public static bool operator !=(RelationshipGroup a, RelationshipGroup b) => a.Hash != b.Hash;
    }

    public sealed class PedGroup : IEnumerable<Ped>
    {
        internal static readonly Dictionary<int, List<Ped>> Groups = new Dictionary<int, List<Ped>>();
        internal static readonly Dictionary<int, Ped> Leaders = new Dictionary<int, Ped>();

        public PedGroup(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }
        public Ped Leader => Leaders.TryGetValue(Handle, out Ped leader) ? leader : null;
        private List<Ped> Members => Groups.TryGetValue(Handle, out var members) ? members : (Groups[Handle] = new List<Ped>());
        public int MemberCount => Members.Count;
        public float SeparationRange { get; set; }

        public void Add(Ped ped, bool leader)
        {
            if (leader)
            {
                Leaders[Handle] = ped;
            }
            else if (!Members.Contains(ped))
            {
                Members.Add(ped);
            }
        }

        public void Remove(Ped ped) => Members.Remove(ped);

        public bool Contains(Ped ped) => ped == Leader || Members.Contains(ped);

        // The leader first, then the members.
        public IEnumerator<Ped> GetEnumerator() => (Leader == null ? Members : new[] { Leader }.Concat(Members)).ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class PedComponent
    {
        internal PedComponent(PedComponentType type)
        {
            Type = type;
        }

        public PedComponentType Type { get; }
        public int Index { get; set; }
        public int TextureIndex { get; set; }

        /// <summary>
        /// Any index and texture are accepted here and the call always returns true, while the game
        /// rejects a variation the ped's model does not have.
        /// </summary>
        public bool SetVariation(int index, int textureIndex = 0)
        {
            Index = index;
            TextureIndex = textureIndex;
            return true;
        }
    }

    public sealed class Style
    {
        private readonly Dictionary<PedComponentType, PedComponent> components = new Dictionary<PedComponentType, PedComponent>();

        public PedComponent this[PedComponentType type] => components.TryGetValue(type, out var c) ? c : (components[type] = new PedComponent(type));

        public PedComponent[] GetAllComponents() => Enum.GetValues(typeof(PedComponentType)).Cast<PedComponentType>().Select(t => this[t]).ToArray();
    }

    public struct AnimationBlendDelta
    {
        public AnimationBlendDelta(float value)
        {
        }
    }

    public sealed class CrClipAsset
    {
        public CrClipAsset(string clipDictName, string clipName)
        {
            ClipDictionary = clipDictName;
            ClipName = clipName;
        }

        public string ClipDictionary { get; }
        public string ClipName { get; }
    }

    // One thing a ped is told to do; only animations and standing still end by themselves.
    internal sealed class TaskStep
    {
        internal string Name;
        internal Entity Target;
        internal string Dict;
        internal string Clip;
        internal int Duration = -1;
        internal Vector3? To;
        internal VehicleSeat Seat;
    }

    // Records what a ped is told to do; nobody moves.
    public class TaskInvoker
    {
        // The stand-in has no clip lengths: an animation played for its own length lasts this long.
        internal const int ClipMs = 1000;
        private readonly Ped ped;
        private readonly List<TaskStep> recorded;

        internal TaskInvoker(Ped ped)
        {
            this.ped = ped;
        }

        internal TaskInvoker(List<TaskStep> recorded)
        {
            this.recorded = recorded;
        }

        private void Set(string name, Entity target = null, int duration = -1)
        {
            Add(new TaskStep { Name = name, Target = target, Duration = duration });
        }

        private void Add(TaskStep step)
        {
            if (ped != null)
            {
                ped.Perform(step.Name == null ? new List<TaskStep>() : new List<TaskStep> { step });
            }
            else
            {
                recorded.Add(step);
            }
        }

        private void Animate(string dict, string clip, int duration, AnimationFlags flags = AnimationFlags.None)
        {
            int length = (flags & AnimationFlags.Loop) != 0 ? -1 : duration > 0 ? duration : ClipMs;
            Add(new TaskStep { Name = "PlayAnimation", Dict = dict, Clip = clip, Duration = length });
        }

        public void ClearAll() => Set(null);
        public void ClearLookAt() { }
        public void LookAt(Entity target, int duration = -1) { }
        public void StandStill(int duration) => Set("StandStill", null, duration);
        public void Wander() => Set("Wander");
        public void Wander(float radius, bool unknown) => Set("Wander");
        public void WanderAround() => Set("WanderAround");
        public void WanderAround(Vector3 position, float radius) => Set("WanderAround");
        public void GoTo(Entity target, Vector3 offset = default, int timeout = -1) => Set("GoTo", target);
        public void GoTo(Vector3 position, int timeout = -1) => Set("GoTo");
        public void GoStraightTo(Vector3 position, int timeout = -1, float targetHeading = 0f, float distanceToSlide = 0f) => Set("GoStraightTo");
        public void FollowPointRoute(params Vector3[] points) => Set("FollowPointRoute");
        public void FollowToOffsetFromEntity(Entity target, Vector3 offset, float movementSpeed, int timeout = -1, float distanceToFollow = 10f, bool persistFollowing = true) => Set("FollowToOffsetFromEntity", target);
        public void TurnTo(Entity target, int duration = -1) => TurnTo(target.Position, target);
        public void TurnTo(Vector3 target, int duration = -1) => TurnTo(target, null);

        // Turning is done at once, where it is not a step of a sequence.
        private void TurnTo(Vector3 target, Entity entity)
        {
            ped?.Face(target);
            Set("TurnTo", entity);
        }
        public void FightAgainst(Ped target) => Set("FightAgainst", target);
        public void FightAgainstHatedTargets(float radius) => Set("FightAgainstHatedTargets");
        public void Combat(Ped target) => Set("Combat", target);
        public void CombatHatedTargetsAroundPed(float radius, TaskCombatFlags flags = TaskCombatFlags.None) => Set("CombatHatedTargetsAroundPed");
        public void FleeFrom(Entity entity, int duration = -1) => Set("FleeFrom", entity);
        public void FleeFrom(Vector3 position, int duration = -1) => Set("FleeFrom");
        public void ReactAndFlee(Ped ped) => Set("ReactAndFlee", ped);
        public void StartScenario(string name, float heading) => Set("StartScenario");
        public void StartScenarioInPlace(string name, int playEnterAnim = 0, bool unknown = true) => Set("StartScenarioInPlace");
        public void UseMobilePhone() => Set("UseMobilePhone");
        public void PutAwayMobilePhone() => Set(null);
        public void PlayAnimation(CrClipAsset clip, AnimationBlendDelta blendInSpeed = default) => Animate(clip.ClipDictionary, clip.ClipName, -1);
        public void PlayAnimation(string animDict, string animName) => Animate(animDict, animName, -1);
        public void PlayAnimation(string animDict, string animName, float speed, int duration, AnimationFlags flags) => Animate(animDict, animName, duration, flags);
        public void PlayAnimation(string animDict, string animName, float blendInSpeed, float blendOutSpeed, int duration, AnimationFlags flags, float playbackRate) => Animate(animDict, animName, duration, flags);

        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat = VehicleSeat.Any, int timeout = -1, float speed = 1f, EnterVehicleFlags flag = EnterVehicleFlags.None) => Add(new TaskStep { Name = "EnterVehicle", Target = vehicle, Seat = seat });
        // Leaving is done at once, as turning is: the ped is out of its vehicle.
        public void LeaveVehicle(LeaveVehicleFlags flags = LeaveVehicleFlags.None)
        {
            if (ped != null)
            {
                ped.CurrentVehicle = null;
                ped.SeatIndex = VehicleSeat.None;
            }
            Set("LeaveVehicle", null, ped == null ? 0 : -1);
        }
        public void DriveTo(Vehicle vehicle, Vector3 target, float speed, VehicleDrivingFlags flags, float radius) => Add(new TaskStep { Name = "DriveTo", To = target });
        public void DriveTo(Vehicle vehicle, Vector3 target, float radius, float speed, DrivingStyle style) => Add(new TaskStep { Name = "DriveTo", To = target });
        public void CruiseWithVehicle(Vehicle vehicle, float speed, VehicleDrivingFlags flags) => Set("CruiseWithVehicle");
        public void CruiseWithVehicle(Vehicle vehicle, float speed, DrivingStyle style) => Set("CruiseWithVehicle");
        public void ParkVehicle(Vehicle vehicle, Vector3 position, float heading, ParkType type, float radius = 20f, bool keepEngineOn = false) => Set("ParkVehicle");
        public void VehicleEscort(Vehicle vehicle, Vehicle target, VehicleEscortType type, float speed, VehicleDrivingFlags flags, float minDistance, int minHeightDistanceToTarget, float noRoadsDistance) => Set("VehicleEscort", target);

        public void PerformSequence(TaskSequence sequence)
        {
            // A sequence that leaves the vehicle leaves it at once and goes on with its next step.
            if (sequence.Steps.Any(s => s.Name == "LeaveVehicle"))
            {
                LeaveVehicle();
            }
            ped.Perform(new List<TaskStep>(sequence.Steps));
        }
    }

    public sealed class TaskSequence : IDisposable
    {
        internal readonly List<TaskStep> Steps = new List<TaskStep>();

        public TaskSequence()
        {
            AddTask = new TaskInvoker(Steps);
        }

        public TaskInvoker AddTask { get; }
        /// <summary>
        /// The repeat argument is ignored here and a sequence plays its steps once, while in the
        /// game closing a sequence with repeat makes the ped start it over when it ends.
        /// </summary>
        public void Close(bool repeat = false)
        {
        }

        /// <summary>
        /// Disposing releases nothing here; in the game a sequence holds a native handle that
        /// disposing clears.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
