// Replacement of the LemonUI menu library (plain stand-in): scaleforms keep their values; a shown big message prints once.
using GTA;

namespace LemonUI.Scaleform
{
    public class InstructionalButton
    {
        public InstructionalButton(string description, Control control)
        {
        }
    }

    public class InstructionalButtons
    {
        public bool Visible { get; set; }

        public InstructionalButtons(params InstructionalButton[] buttons)
        {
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
