/*
 * Keeps the player's recruited crew and ties it to the game's player ped group. Load must run
 * first after a crew is restored: it rebuilds the non-serialized Group, loads each member and
 * starts the update timer. Update then ticks every member once every one to two minutes and drops
 * those flagged for removal. AddToGroup and RemoveFromGroup move peds into or out of the player's
 * group and keep the member status display in step. The crew size cap comes from the player's
 * respect, and dealers are the members whose current task is dealing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static RespectMoneyPower.UI;
using GTA;
using RespectMoneyPower.Missions;
using RespectMoneyPower.Models;
using GTA.Math;
using GTA.Native;
using RespectMoneyPower.Helpers;

namespace RespectMoneyPower.Models
{
    [Serializable]
    public class Crew
    {
        public readonly Gang Gang;
        /// <summary>
        /// Not serialized, so it is null after the crew is restored until Load assigns it; Update,
        /// AddToGroup, RemoveFromGroup and IsGroupFull all read it.
        /// </summary>
        [NonSerialized] public PedGroup Group;
        public List<CrewMember> Members = new List<CrewMember>();



        /// <summary>
        /// Cap on peds following the player, checked by IsGroupFull; it is separate from the
        /// respect-based CrewLimit on total members.
        /// </summary>
        private const int MaxGroupMembers = 6;
        /// <summary>
        /// Both timing fields are set by Load; Update runs only when the time since lastUpdateTime
        /// exceeds the random interval.
        /// </summary>
        [NonSerialized] private TimeSpan lastUpdateTime;
        [NonSerialized] private TimeSpan updateInterval;


        public bool IsMember(Ped ped) => Members.Any(x => x.Ped == ped);

        public List<CrewMember> Dealers
        {
            get
            {
                return Members.Where(m => m.CurrentTask == MemberTask.Deal).ToList();
            }
        }

        /// <summary>
        /// Only spawned dealers whose current zone equals the given zone are returned.
        /// </summary>
        public CrewMember[] GetZoneDealers(Zone zone) => Dealers.Where(d => d.IsSpawned && d.CurrentZone == zone).ToArray();

        public int CrewLimit
        {
            get { return GetCrewLimit(); }
        }

        public bool IsCrewLimitReached
        {
            get { return Members.Count >= CrewLimit; }
        }

        public bool IsGroupFull
        {
            get { return Group.MemberCount >= MaxGroupMembers; }
        }

        private static Random Random { get { return Main.Random; } }

        public Crew(Gang gang) { this.Gang = gang; }

        public void Update()
        {
            var currentTime = Main.CurrentTime;

            if (currentTime - lastUpdateTime > updateInterval)
            {
                // Members get the real elapsed time, not the interval: 90 seconds since the last
                // tick gives 0.025 hours.
                var timeElapsed = Main.CurrentTime - lastUpdateTime;
                var hours = (float)timeElapsed.TotalSeconds / 3600;
                foreach (var member in Members)
                {

                    member.Update(hours);
                    // Dead members leave the player group but stay in Members unless their own
                    // Remove flag is set.
                    if (member.IsDead && Group.Contains(member.Ped))
                        Group.Remove(member.Ped);
                    // A flagged member loses its status entry, and the display hides when no
                    // statuses remain. The ped is made non-persistent so the game can clean it up.
                    // The list removal waits until after the loop because Members cannot change
                    // while it is enumerated.
                    if (member.Remove)
                    {
                        MemberStatusUI.Remove(member.Ped);
                        if (!MemberStatusUI.memberStatuses.Any())
                            MemberStatusUI.Visible = false;
                        member.Ped.IsPersistent = false;
                    }
                }
                Members.RemoveAll(m => m.Remove); // Clean up members that are marked for removal
                lastUpdateTime = currentTime; // Update the last update time
                SetRandomRefreshInterval(); // Set a new random interval

            }
        }

        private void SetRandomRefreshInterval()
        {
            // The upper bound of Random.Next is exclusive, so this gives 1 or 2, used as minutes.
            int intervalMinutes = Random.Next(1, 3); // Random interval of 1 or 2
            updateInterval = TimeSpan.FromMinutes(intervalMinutes);
        }

        public void Recruit(Recruit recruit)
        {
            // Names act as the key: a recruit whose name is already in the crew is ignored.
            if (!Members.Any(m => m.Name == recruit.Name))
                Members.Add(new CrewMember(recruit));
        }

        private int GetCrewLimit()
        {
            float respectLevel = Main.PlayerRespect;

            // Thresholds are checked from the highest down and the first match wins. Respect 0.65
            // fails 0.7 and passes 0.6, giving 8. Anything below 0.1 gives 0, so
            // IsCrewLimitReached is true even for an empty crew.
            return respectLevel >= 1.0f ? 20 :
                respectLevel >= 0.9f ? 16 :
                respectLevel >= 0.8f ? 12 :
                respectLevel >= 0.7f ? 10 :
                respectLevel >= 0.6f ? 8 :
                respectLevel >= 0.5f ? 6 :
                respectLevel >= 0.4f ? 4 :
                respectLevel >= 0.3f ? 3 :
                respectLevel >= 0.2f ? 2 :
                respectLevel >= 0.1f ? 1 :
                0; // No respect level

        }

        public void AddToGroup(Ped ped, bool status = true)
        {
            if (!Group.Contains(ped))
            {
                // Membership is set through the native call on the player's group id rather than
                // through Group. The ped is then pinned to the group and its tasks cleared.
                int playerGroupId = Function.Call<int>(Hash.GET_PLAYER_GROUP, Game.Player.Character);
                Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, ped, playerGroupId);
                ped.NeverLeavesGroup = true;

                ped.Task.ClearAll();

                // Passing false adds the ped to the group without a status entry.
                if (status)
                {
                    MemberStatusUI.AddMemberStatus(ped);
                    MemberStatusUI.Visible = true;
                }
            }
        }

        public void RemoveFromGroup(Ped ped)
        {

            // Undoes AddToGroup, including the status entry, but only for peds currently in the
            // group.
            if (Group.Contains(ped))
            {
                Group.Remove(ped);
                ped.NeverLeavesGroup = false;
                ped.Task.ClearAll();
                MemberStatusUI.Remove(ped);
                if (!MemberStatusUI.memberStatuses.Any())
                    MemberStatusUI.Visible = false;
            }
        }

        public Ped[] Peds
        {
            get
            {
                // Only spawned members' peds are returned; the result is an empty array when no
                // member has a Ped.
                return Members.Any(member => member.Ped != null) ? Members.Where(member => member.IsSpawned).Select(val => val.Ped).ToArray() : new Ped[0];
            }
        }

        /// <summary>
        /// Compares members by reference and returns null when there is no other member; every
        /// other member needs a Ped because its position is read.
        /// </summary>
        public CrewMember GetClosestCrewMember(CrewMember member)
        {
            CrewMember closestMember = null;
            float minDistance = float.MaxValue;

            foreach (var otherMember in Members)
            {
                if (otherMember != member)
                {
                    float distance = otherMember.Ped.Position.DistanceTo(member.Ped.Position);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        closestMember = otherMember;
                    }
                }
            }

            return closestMember;
        }

        public void Load()
        {
            int playerGroupId = Function.Call<int>(Hash.GET_PLAYER_GROUP, Game.Player.Character);

            // The player is made leader of their own group before Group wraps that group's id.
            Function.Call(Hash.SET_PED_AS_GROUP_LEADER, Game.Player.Character, playerGroupId);
            Group = new PedGroup(playerGroupId); // Assign the player's group


            if (Members.Any())
            {
                foreach (CrewMember member in Members)
                {
                    member.Load();
                }
            }

            // Crew members already in the player's group
            var newMembers = Group.Where(p => p != Game.Player.Character && Peds.Contains(p)).ToList();
            // Crew peds already in the player's group get a status entry, and the display is
            // shown.
            if (newMembers.Any())
            {
                
                // Show a status for each of them
                foreach (var member in newMembers)
                {

                    MemberStatusUI.AddMemberStatus(member);
                }

                MemberStatusUI.Visible = true;
            }

            // The final argument applies the Respect relationship in both directions between the
            // player's group and the player gang's group.
            Game.Player.Character.RelationshipGroup.SetRelationshipBetweenGroups(Main.PlayerGang.RelationshipGroup, GTA.Relationship.Respect, true);
            // Starting the timer here means the first Update tick comes one to two minutes after
            // loading.
            lastUpdateTime = Main.CurrentTime; // Initialize the last update time
            SetRandomRefreshInterval(); // Set initial random interval
        }
    }
}
