// Replacement of the LemonUI menu library (plain stand-in): scaleforms keep their values; a shown big message prints once.
using System.Collections.Generic;
using System.Linq;
using GTA;

namespace LemonUI.Scaleform
{
    public class InstructionalButton
    {
        public string Description { get; set; }
        public Control Control { get; set; }

        public InstructionalButton(string description, Control control)
        {
            Description = description;
            Control = control;
        }
    }

    public class InstructionalButtons
    {
        public List<InstructionalButton> Buttons { get; }
        public bool Visible { get; set; }

        public InstructionalButtons(params InstructionalButton[] buttons)
        {
            Buttons = buttons.ToList();
        }

        public void Update() { }
        public void Draw() { }
    }

    public class BigMessage : IPoolObject
    {
        private bool visible;

        public string Title { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Showing the message prints it once: "message: TITLE / MESSAGE".
        /// </summary>
        public bool Visible
        {
            get => visible;
            set
            {
                if (value && !visible)
                {
                    StandIn.Print("message: " + Title + " / " + Message);
                }
                visible = value;
            }
        }

        public BigMessage(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public void Draw() { }
    }
}
