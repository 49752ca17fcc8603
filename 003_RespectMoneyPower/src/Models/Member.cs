/*
 * Wraps one gang member around a PersistentPed that owns the live game ped, together with its
 * name, gang, turf and a PedData snapshot. Either constructor sets the gang first, then builds the
 * PedData and PersistentPed and subscribes OnPedSpawned. It then draws a name that the player's
 * crew and recruits are not already using; the names file is read only on first use. The
 * PersistentPed is not serialized, so after deserialization Load must run before any member that
 * reads it. PedData and PositionData hold the flat values used to respawn a ped or find it again
 * by handle.
 */
namespace RespectMoneyPower.Models
{
    using Newtonsoft.Json;
    using RespectMoneyPower.Logic;
    using BehavioursFramework;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    [Serializable]
    public class Member : IProcessable
    {
        /// <summary>
        /// Rebuilt by Load after deserialization; the spawn, position, persistence and blip members
        /// all forward to it.
        /// </summary>
        [NonSerialized]
        private PersistentPed ped;

        public string Name { get; private set; }
        public Gang Gang { get; private set; }
        public Turf Turf { get; private set; }
        public PedData PedData { get; private set; }

        [NonSerialized]
        private GTA.UI.Sprite headshot;

        [NonSerialized]
        private string headshotTexture;

        public event EventHandler Spawned;

        public bool IsSpawned => ped.Exists;

        public bool IsDead => IsSpawned && Ped.IsDead;

        public bool IsFleeing => IsSpawned && Ped.IsFleeing;

        /// <summary>
        /// True when the player has no gang yet; otherwise true for any gang other than the
        /// player's.
        /// </summary>
        public bool IsRivalMember => Main.PlayerGang == null ? true : Gang != Main.PlayerGang;

        public GTA.Math.Vector3 Position => ped.Position;

        public float SpawnDistance
        {
            get => ped.SpawnDistance;
            set => ped.SpawnDistance = value;
        }

        public GTA.Blip Blip => ped.Blip;

        public GTA.Ped Ped
        {
            get => ped.Ped;
            // The setter reads Gang, so Gang must be assigned before Ped is set, as the first
            // constructor does. It swaps in a fresh PersistentPed without PedData and moves the
            // Spawned subscription, so the old wrapper no longer reaches this member.
            set
            {
                if (ped != null) ped.Spawned -= OnPedSpawned;
                ped = new(value, null);
                ped.Spawned += OnPedSpawned;
                value.RelationshipGroup = Gang.RelationshipGroup;
                AssignTurf(value);
            }
        }

        public bool IsPermanent
        {
            get => ped.IsPermanent;
            set => ped.IsPermanent = value;
        }

        public virtual void Process() => ped.Process();

        public void TogglePedPersistence(bool value) => ped.TogglePersistence(value);

        public GTA.UI.Sprite Headshot
        {
            // Fetched from Main.Headshots on first access and cached; it is not serialized, so it
            // is fetched again after a reload.
            get { headshot ??= Main.Headshots.GetHeadshot(Ped); return headshot; }
        }

        public string Texture
        {
            // Unlike Headshot, the texture is requested again on every access while it is still
            // null or empty.
            get { if (headshotTexture == null || headshotTexture == string.Empty) headshotTexture = Main.Headshots.GetTexture(Ped); return headshotTexture; }
        }

        public static Random Random => Main.Random;

        /// <summary>
        /// PersistentPed creates the blip. The lines below restyle it with the gang color at scale
        /// 0.75, set it to short range and register it in Main.Blips, the shared list that
        /// PositionCache.TestPolygon later deletes every blip from.
        /// </summary>
        public GTA.Blip AddBlip(string name, GTA.BlipSprite blipSprite)
        {
            ped.AddBlip(name, Gang.BlipColor, blipSprite);

            Blip.Sprite = blipSprite;
            Blip.Color = Gang.BlipColor;
            Blip.Scale = 0.75f;
            Blip.IsShortRange = true;

            Blip.Name = name;

            Main.Blips.Add(Blip);
            return Blip;
        }

        public void RemoveBlip()
        {
            ped.RemoveBlip();
        }

        /// <summary>
        /// Built anew on each read from the names of the player crew's members plus the recruitment
        /// pool's recruits. With no player crew it is empty, so any name may be picked.
        /// </summary>
        private static HashSet<string> UsedNames
        {
            get
            {
                if (Main.PlayerCrew != null)
                {
                    var crewMemberNames = Main.PlayerCrew.Members.Select(m => m.Name);
                    var prospectMemberNames = Main.RecruitmentPool.Recruits.Select(x => x.Name);

                    var allNames = crewMemberNames.Concat(prospectMemberNames);

                    return new HashSet<string>(allNames);
                }
                else return new HashSet<string>();
            }
        }

        /// <summary>
        /// Wraps a ped that already exists in the world. Gang comes from the ped's model; a
        /// non-empty name argument is kept as given, otherwise a name is generated.
        /// </summary>
        public Member(GTA.Ped ped, string name = "")
        {
            GTA.Model model = ped.Model;

            Gang = Main.GetModelGang(model);
            Ped = ped;
            PedData = new(ped);
            // Replaces the wrapper that the Ped setter made with one bound to the PedData
            // snapshot, and subscribes to it.
            this.ped = new(ped, PedData);
            this.ped.Spawned += OnPedSpawned;

            Name = name != string.Empty ? name : GenerateName(model);
        }

        /// <summary>
        /// Creates a member that has no ped yet. Without a model argument the gang's random model
        /// is used. The PedData position is Vector3.Zero, so PedData.SpawnPed picks a random
        /// dealing position when the ped is first spawned.
        /// </summary>
        public Member(Gang gang, GTA.Model model = default)
        {
            Gang = gang;
            model = model != default(GTA.Model) ? model : gang.RandomModel;
            PedData = new(model, GTA.Math.Vector3.Zero); // Initialize PedData with a default position
            ped = new(PedData);
            ped.Spawned += OnPedSpawned;
            Name = GenerateName(model);
        }

        /// <summary>
        /// Loads the name lists on the first call. It picks a list by the model's sex and the
        /// gang's ethnicity, drops every name in UsedNames and returns a random one from the rest.
        /// The gang's ethnicity must be a key in the loaded lists.
        /// </summary>
        private string GenerateName(GTA.Model model)
        {
            if (MaleNames == null || FemaleNames == null)
            {
                LoadMemberNamesFromJson("scripts/RespectMoneyPower/names.json");
            }

            string[] names = model.IsMalePed ? MaleNames[Gang.Ethnicity] : FemaleNames[Gang.Ethnicity];

            List<string> availableNames = names.Where(x => !UsedNames.Contains(x)).ToList();

            return availableNames[Random.Next(availableNames.Count)];
        }

        private class MemberNames
        {
            public Dictionary<string, string[]> MaleNames { get; set; }
            public Dictionary<string, string[]> FemaleNames { get; set; }
        }

        private static Dictionary<Ethnicity, string[]> MaleNames;
        private static Dictionary<Ethnicity, string[]> FemaleNames;

        /// <summary>
        /// Replaces both static name tables. JSON keys that do not parse as an Ethnicity are
        /// skipped, and two keys that parse to the same Ethnicity make Add throw.
        /// </summary>
        public static void LoadMemberNamesFromJson(string filePath)
        {
            string json = File.ReadAllText(filePath);
            MemberNames lists = JsonConvert.DeserializeObject<MemberNames>(json);

            MaleNames = new();
            FemaleNames = new();

            foreach (var malePair in lists.MaleNames)
            {
                if (Enum.TryParse(malePair.Key, out Ethnicity ethnicity))
                {
                    MaleNames.Add(ethnicity, malePair.Value);
                }
            }

            foreach (var femalePair in lists.FemaleNames)
            {
                if (Enum.TryParse(femalePair.Key, out Ethnicity ethnicity))
                {
                    FemaleNames.Add(ethnicity, femalePair.Value);
                }
            }
        }

        /// <summary>
        /// Restores the live wrapper from the deserialized PedData; call it after loading a saved
        /// member and before using any member that reaches the ped.
        /// </summary>
        public virtual void Load()
        {
            ped = new(PedData);
            ped.Spawned += OnPedSpawned;
        }

        /// <summary>
        /// Reapplies the gang relationship group on each spawn of the underlying ped, then raises
        /// Spawned with this member, not the PersistentPed, as sender.
        /// </summary>
        private void OnPedSpawned(object sender, EventArgs e)
        {
            Ped.RelationshipGroup = Gang.RelationshipGroup;
            Spawned?.Invoke(this, e);
        }

        /// <summary>
        /// The first ped sets Turf from its location through Main.GetPedTurf. Any later ped keeps
        /// the existing Turf and is only registered under it in PedHandler.PedTurfMapping.
        /// </summary>
        private void AssignTurf(GTA.Ped value)
        {
            if (Turf == null)
                Turf = Main.GetPedTurf(value);
            else
            {
                PedHandler.PedTurfMapping.Add(value, Turf);
            }
        }
    }

    /// <summary>
    /// Flat, serializable record of a ped: handle, model, clothing components, weapon, health,
    /// armor and position, used to recreate the ped or to find it again.
    /// </summary>
    [Serializable]
    public class PedData
    {
        /// <summary>
        /// A struct, so never null; when unset it reads as the origin, which SpawnPed treats as
        /// having no position.
        /// </summary>
        public PositionData PositionData { get; set; }  
        public float Heading;
        public int Handle;
        public int ModelHash;
        public int WeaponHash;
        public List<PedComponentData> Components;
        public int Health;
        public int MaxHealth;
        public int Armor;

        public GTA.Math.Vector3 Position => PositionData.ToVector3();

        /// <summary>
        /// Captures the handle, model and components from a live ped; Update then fills weapon,
        /// health, armor and position.
        /// </summary>
        public PedData(GTA.Ped ped)
        {
            Handle = ped.Handle;
            ModelHash = ped.Model.Hash;
            Components = GetPedComponents(ped);

            Update(ped);
        }

        /// <summary>
        /// Leaves Components null and weapon, health and armor at zero until SpawnPed fills them
        /// from the first spawned ped.
        /// </summary>
        public PedData(GTA.Model model, GTA.Math.Vector3 position, float heading = 0.0f)
        {
            ModelHash = model.Hash;
            PositionData = new(position, heading);
        }

        private List<PedComponentData> GetPedComponents(GTA.Ped ped)
        {
            var componentDataList = new List<PedComponentData>();
            var pedComponents = ped.Style.GetAllComponents();
            foreach (var component in pedComponents)
            {
                componentDataList.Add(new PedComponentData { Type = component.Type, Index = component.Index, TextureIndex = component.TextureIndex });
            }

            return componentDataList;
        }

        /// <summary>
        /// Refreshes handle, weapon, health and armor from the ped, and position and heading only
        /// when updatePosition is true. A null ped leaves every field unchanged.
        /// </summary>
        public void Update(GTA.Ped ped, bool updatePosition = true)
        {
            if (ped != null)
            {
                Handle = ped.Handle;
                WeaponHash = (int)ped.Weapons.BestWeapon.Hash;
                Health = ped.Health;
                MaxHealth = ped.MaxHealth;
                Armor = ped.Armor;
                if (updatePosition) PositionData = new(ped.Position, ped.Heading);
            }
        }

        public void UpdatePositionData(GTA.Math.Vector3 pos, float heading)
        {
            PositionData = new(pos, heading);
        }

        /// <summary>
        /// The argument is used first, then the stored position. If that is still zero, the code
        /// picks a random dealing position in a random playable zone for the gang of the stored
        /// model. Z is snapped to the ground when the game reports a height there.
        /// </summary>
        public GTA.Ped SpawnPed(GTA.Math.Vector3 position = default)
        {
            if (position == default) position = Position;
            
            if (position == GTA.Math.Vector3.Zero) // Check if Position is not initialized
            {
                var g = Main.GetModelGang((GTA.Model)ModelHash);
                position = Main.PlayableZones[Main.Random.Next(Main.PlayableZones.Length)].GetRandomDealingPosition(g, 30);
            }

            float groundZ;
            if (GTA.World.GetGroundHeight(position, out groundZ))
                position.Z = groundZ;

            GTA.Ped ped = null;
            // Retries every frame, yielding to the game, until CreatePed returns a ped; the loop
            // has no other way out.
            while (ped == null)
            {
                ped = GTA.World.CreatePed(ModelHash, position, PositionData.Heading);
                GTA.Script.Yield();
            }

            if (Components != null)
            {
                foreach (var component in Components)
                {
                    ped.Style[component.Type].SetVariation(component.Index, component.TextureIndex);
                }
            }
            else
            {
                // On the first spawn the new ped's default clothing becomes the saved set, and
                // Update(ped, false) copies its weapon, health and armor while leaving the stored
                // position alone. The lines below then reapply the ped's own values instead of
                // zeros.
                Components = GetPedComponents(ped);
                Update(ped, false);
            }

            ped.Weapons.Give((GTA.WeaponHash)WeaponHash, 60, false, true);
            ped.Health = Health;
            ped.MaxHealth = MaxHealth;
            ped.Armor = Armor;

            return ped;
        }

        /// <summary>
        /// Resolves the stored handle only if that entity still exists, and accepts it only when
        /// every saved component index and texture matches. A handle now used by a differently
        /// dressed ped gives null. Components must be non-null here.
        /// </summary>
        public GTA.Ped FindPed()
        {
            GTA.Ped ped = GTA.Native.Function.Call<bool>(GTA.Native.Hash.DOES_ENTITY_EXIST, Handle) ? GTA.Entity.FromHandle(Handle) as GTA.Ped : null;
            if (ped != null)
            {
                bool found = true;
                foreach (var component in Components)
                {
                    if (ped.Style[component.Type].Index != component.Index ||
                        ped.Style[component.Type].TextureIndex != component.TextureIndex)
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                {
                    return ped;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Stores a position and heading as four plain floats; PositionCache writes these same four
    /// values as one text line and reads them back.
    /// </summary>
    [Serializable]
    public struct PositionData
    {
        public float X, Y, Z;
        public float Heading;

        public PositionData(GTA.Math.Vector3 position, float heading = 0.0f)
        {
            X = position.X;
            Y = position.Y;
            Z = position.Z;
            Heading = heading;
        }

        public GTA.Math.Vector3 ToVector3()
        {
            return new GTA.Math.Vector3(X, Y, Z);
        }
    }
}
