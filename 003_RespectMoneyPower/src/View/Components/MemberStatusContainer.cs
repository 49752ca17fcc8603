using GTA;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RespectMoneyPower.View.Components
{
    /// <summary>
    /// Stacks member cards upward from Position, one per ped.
    /// </summary>
    public class MemberStatusContainer
    {
        public bool Visible { get; set; }
        public List<MemberStatus> memberStatuses = new();
        public PointF Position = new PointF(1740f, 930f);

        private static readonly float VerticalSpacing = 3f;

        public void Update()
        {
            // Update each member status.
            foreach (MemberStatus status in memberStatuses)
                status.Update();
        }
        public void AddMemberStatus(Ped ped)
        {
            // Make sure member status for Ped doesn't already exist in this container.
            if (!memberStatuses.Any(x => x.Ped == ped))
            {
                // Create member status.
                MemberStatus status = new MemberStatus(ped);
                // Add member status to list of status's.
                memberStatuses.Add(status);
                // Recalculate status positions.
                RecalculatePositions();
            }
        }
        /// <summary>
        /// Removing an absent ped still re-lays the remaining cards.
        /// </summary>
        public void Remove(Ped ped)
        {
            // Remove all member status where Ped matches.
            memberStatuses.RemoveAll(x => x.Ped == ped);
            // Recalculate position of member status's.
            RecalculatePositions();
        }

        // Recalculates the position of all member statuses in the list. This is called whenever there is a change to how many exist.
        private void RecalculatePositions()
        {
            // Set position of current status.
            float Offset = 0f;
            // Order of the list decides stacking: the first card sits at Position, later ones
            // higher up.
            foreach (MemberStatus status in memberStatuses)
            {
                // Set position of member status.
                status.Position = new(Position.X, Position.Y + Offset);
                // Recalculate member status properties and offsets.
                status.Recalculate();
                // Increment offset for next element.
                Offset -= 50f + VerticalSpacing;
            }
        }
        public void Draw()
        {
            // Draw each status.
            foreach (MemberStatus status in memberStatuses)
                status.Draw();
        }
    }
}
