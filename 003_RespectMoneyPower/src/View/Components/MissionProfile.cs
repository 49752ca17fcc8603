using GTA.UI;
using LemonUI.Menus;
using RespectMoneyPower.Logic;
using RespectMoneyPower.Missions;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    /// <summary>
    /// Mission panel: an icon on the left, with objective and time left rows.
    /// </summary>
    public class MissionProfile : CustomPanel
    {
        // Offset of panel.
        static readonly PointF IconOffset = new PointF(73f, 0f);
        public Mission Mission { get; set; }
        public readonly TextItem Objective, TimeLeft;
        public HeadshotHandler Headshots = new();

        private bool MissionPrompt = false;

        /// <summary>
        /// Constructor for more complex display ui element.
        /// </summary>
        /// <param name="menu"></param>
        public MissionProfile(NativeMenu menu) : base(menu, menu.Width - 73f, false)
        {
            // Add missions component item, set the default text. This will be set later.
            Objective = new TextItem("Objective");
            Add(Objective);
            // Add time left component, set the default text. This will be set later.
            TimeLeft = new TextItem("Time");
            Add(TimeLeft);
            // Add red gradient (closest texture to eyeballing the rockstar game red travel).
            AddGradient();
            MinusHeight = 5f;
        }
        /// <summary>
        /// Constructor for simpler display ui element for mission prompts.
        /// </summary>
        /// <param name="width"></param>
        public MissionProfile(float width) : base(width - 73f)
        {
            // Add missions component item, set the default text. This will be set later.
            Objective = new TextItem("Objective");
            Add(Objective);
            // Add time left component, set the default text. This will be set later.
            TimeLeft = new TextItem("Time");
            Add(TimeLeft);
            // Add red gradient (closest texture to eyeballing the rockstar game red travel).
            MinusHeight = 5f;
            AddGradient();
            // Set bool for gradient recalc.
            MissionPrompt = true;
            AlwaysVisible = true;
        }
        /// <summary>
        /// Prompts are placed at the given offset; menu panels ignore it and use the fixed icon
        /// offset.
        /// </summary>
        public void Refresh(Mission mission, PointF offset = new())
        {
            Mission = mission;

            if (!MissionPrompt) Reposition(IconOffset);
            else Reposition(new(offset.X + IconOffset.X, offset.Y));
            // iconPosition is the icon's left edge, 73 units left of the panel.
            PointF iconPosition = new(Position.X - IconOffset.X, Position.Y);
            // Setup sprite icon.
            if (Mission.Type == MissionType.Hustle)
            {
                // Only one of Sprite or CustomSprite is set, so the other icon type does not also
                // draw.
                Sprite = null!;
                Models.DrugType drug = Mission.MissionDrug;
                // Throws if the drug type has no entry in Main.DrugIcons.
                CustomSprite = Main.DrugIcons[drug];
                // Icon is the panel height minus 1 in sprite scale, e.g. height 40 gives 39 ×
                // 0.666 ≈ 26.
                CustomSprite.Size = new((Height - 1) * 0.666f, (Height - 1) * 0.666f);
                CustomSprite.Position = new((iconPosition.X + 1) * 0.666f, (iconPosition.Y + 1) * 0.666f);
                Objective.AltTitle.Color = Color.FromArgb(90, 190, 240);
            }
            else if (Mission.Type == MissionType.Shootout)
            {
                Sprite = null!;
                CustomSprite = new("scripts/RespectMoneyPower/sprites/shootout.png", SizeF.Empty, PointF.Empty);
                CustomSprite.Size = new((Height - 1) * 0.666f, (Height - 1) * 0.666f);
                CustomSprite.Position = new((iconPosition.X + 1) * 0.666f, (iconPosition.Y + 1) * 0.666f);
                Objective.AltTitle.Color = Color.Red;
            }
            else if (Mission.Type == MissionType.Robbery)
            {
                Sprite = null!;
                CustomSprite = new("scripts/RespectMoneyPower/sprites/robbery.png", SizeF.Empty, PointF.Empty);
                CustomSprite.Size = new((Height - 1) * 0.666f, (Height - 1) * 0.666f);
                CustomSprite.Position = new((iconPosition.X + 1) * 0.666f, (iconPosition.Y + 1) * 0.666f);
                Objective.AltTitle.Color = Color.Red;
            }
            // Setup vanilla sprite icon.
            else
            {
                CustomSprite = null!;
                Sprite = Headshots.GetHeadshot(Mission.MissionPed);
                Sprite.Size = new((Height - 1) * 0.666f, (Height - 1) * 0.666f);
                Sprite.Position = new((iconPosition.X + 1) * 0.666f, (iconPosition.Y + 1) * 0.666f);
                Objective.AltTitle.Color = Color.Red;
            }
            // Prompts show the mission's hour limit; active missions show hours:minutes remaining,
            // with minutes not zero-padded.
            string time = MissionPrompt ? $"{mission.LimitHours} Hours" : $"{mission.TimeLeft.Hours}:{mission.TimeLeft.Minutes % 60}";
            // Set time left.
            TimeLeft.Set(time);
            // Set objective.
            Objective.Set(mission.Objective);
        }
        /// <summary>
        /// Requires Refresh to have set Mission first.
        /// </summary>
        public void Update()
        {
            string time = $"{Mission.TimeLeft.Hours}:{Mission.TimeLeft.Minutes % 60}";
            // Set time left.
            TimeLeft.Set(time);
        }
    }
}
