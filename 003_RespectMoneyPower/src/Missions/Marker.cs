/*
 * Draws a spinning icon 0.35 units above a ped's head bone each time Draw is called. Reward
 * markers use a chevron and other markers a question mark, and both also get a vertical circle.
 * Member markers always use a larger chevron without the circle. FadeOut starts a fade of about
 * one second, after which Visible turns false and nothing more is drawn.
 */
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;

namespace RespectMoneyPower.Missions
{
    public class Marker
    {
        public Ped Ped;
        private Color Color;
        private static readonly Vector3 CircleSize = new Vector3(0.225f, 0.225f, 0.225f);
        private readonly MarkerType marker;
        private readonly bool MemberMarker;
        private readonly Vector3 IconSize;
        private readonly float Heading = 0f;
        private static readonly Vector3 MarkerVector = new Vector3(0, 0, 0.35f);
        private Vector3 MarkerDirection = Vector3.Zero;

        public bool DoFadeOut = false;
        /// <summary>
        /// Holds the game time at which the fade reaches zero. FadeOut overwrites this
        /// construction-time value.
        /// </summary>
        private int FadeTimer = Game.GameTime;

        /// <summary>
        /// One full turn takes 3600 ms. Dividing the remaining milliseconds by 10 yields a heading
        /// that falls from 360 to 0.
        /// </summary>
        private int RotationTimer = Game.GameTime + 3600;

        public Marker(Ped ped, Color color, bool reward = false, bool member = false)
        {
            Ped = ped;
            Color = color;
            Visible = true;
            MemberMarker = member;
            marker = reward ? MarkerType.ChevronUpx1 : MarkerType.QuestionMark;
            IconSize = reward ? new Vector3(0.165f, 0.165f, 0.165f) : new Vector3(0.145f, 0.145f, 0.145f);

            // The member flag overrides the reward choice and puts 180 into the Y component of the
            // rotation passed to DrawMarker.
            if (MemberMarker)
            {
                marker = MarkerType.ChevronUpx1;
                Heading = 180f;
                IconSize = new Vector3(0.2f, 0.2f, 0.2f);
            }
        }

        public bool Visible { get; private set; }

        private Vector3 Position => Ped.Bones[Bone.IK_Head].Position + MarkerVector;

        public void Draw()
        {
            // Once alpha reaches 0, the A > 0 test stops further fade processing.
            if (DoFadeOut && Color.A > 0)
            {
                // Alpha is the remaining fade time divided by 4. FadeOut sets the deadline 1020 ms
                // ahead, so alpha starts at 1020/4 = 255 and reaches 0 after 1020 ms. Values below
                // 1, including negative ones, are clamped to 0.
                var alpha = (FadeTimer - Game.GameTime) / 4;
                if (alpha < 1)
                {
                    alpha = 0;
                    Visible = false;
                }
                Color = Color.FromArgb(alpha, Color);
            }

            if (Visible)
            {
                // The integer division happens before the conversion to float, so the heading
                // steps in whole degrees. For example, 1800 ms left gives 180.
                float heading = (RotationTimer - Game.GameTime) / 10;
                if (Game.GameTime > RotationTimer)
                {
                    // The timer wraps while keeping the phase: a timer that expired 50 ms ago is
                    // reset to now plus 3550.
                    RotationTimer = Game.GameTime + 3600 - (Game.GameTime - RotationTimer);
                }
                MarkerDirection = new Vector3(0, Heading, heading);
                World.DrawMarker(marker, Position, Vector3.Zero, MarkerDirection, IconSize, Color);
                if (!MemberMarker)
                {
                    World.DrawMarker(MarkerType.VerticleCircle, Position, Vector3.Zero, MarkerDirection, CircleSize, Color);
                }
            }
        }

        public void FadeOut()
        {
            FadeTimer = Game.GameTime + 1020;
            DoFadeOut = true;
        }
    }
}
