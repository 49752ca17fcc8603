// Replacement of the LemonUI menu library (plain stand-in): menus and items, navigation, events; a visible menu prints itself as "menu: " lines.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA;
using GTA.UI;
using LemonUI.Elements;
using LemonUI.Extensions;

namespace LemonUI.Menus
{
    public class ItemActivatedArgs : EventArgs
    {
        public NativeItem Item { get; }

        public ItemActivatedArgs(NativeItem item)
        {
            Item = item;
        }
    }

    public class SelectedEventArgs : EventArgs
    {
        public int Index { get; }

        public SelectedEventArgs(int index)
        {
            Index = index;
        }
    }

    public class ItemChangedEventArgs<T> : EventArgs
    {
        public T Object { get; }

        public ItemChangedEventArgs(T obj)
        {
            Object = obj;
        }
    }

    public class BadgeSet
    {
        public string NormalDictionary { get; set; }
        public string NormalTexture { get; set; }

        /// <summary>
        /// The hovered texture is ignored here, while LemonUI keeps it for the selected row.
        /// </summary>
        public BadgeSet(string dictionary, string normal, string hovered)
        {
            NormalDictionary = dictionary;
            NormalTexture = normal;
        }
    }

    public class NativeItem
    {
        private BadgeSet rightBadgeSet;

        public string Title { get; set; }
        public string Description { get; set; }
        public string AltTitle { get; set; }
        public bool Enabled { get; set; } = true;
        public ScaledTexture RightBadge { get; private set; }
        public BadgeSet RightBadgeSet
        {
            get => rightBadgeSet;
            set
            {
                rightBadgeSet = value;
                RightBadge = value == null ? null : new ScaledTexture(value.NormalDictionary, value.NormalTexture);
            }
        }

        public event EventHandler Activated;
        public event EventHandler<SelectedEventArgs> Selected;

        public NativeItem(string title, string description = "", string altTitle = "")
        {
            Title = title;
            Description = description;
            AltTitle = altTitle;
        }

        /// <summary>
        /// What the item shows on its right: its AltTitle and badge.
        /// </summary>
        internal virtual string Value => AltTitle + (RightBadgeSet == null ? string.Empty : " {" + RightBadgeSet.NormalTexture + "}");

        internal virtual void OnActivated(NativeMenu menu)
        {
            Activated?.Invoke(menu, EventArgs.Empty);
        }

        internal void OnSelected(NativeMenu menu, int index)
        {
            Selected?.Invoke(menu, new SelectedEventArgs(index));
        }

        internal virtual void GoLeft() { }
        internal virtual void GoRight() { }
    }

    public class NativeSubmenuItem : NativeItem
    {
        public NativeMenu Menu { get; }
        public NativeMenu Parent { get; }

        public NativeSubmenuItem(NativeMenu menu, NativeMenu parent, string endLabel) : base(menu.Subtitle, string.Empty, endLabel)
        {
            Menu = menu;
            Parent = parent;
            menu.Parent = parent;
        }

        /// <summary>
        /// Hides the menu holding the item and opens the item's menu.
        /// </summary>
        internal override void OnActivated(NativeMenu menu)
        {
            base.OnActivated(menu);
            Parent.Visible = false;
            Menu.Visible = true;
        }
    }

    public class NativeCheckboxItem : NativeItem
    {
        private bool isChecked;

        public bool Checked
        {
            get => isChecked;
            set
            {
                // A change raises no event here, unlike LemonUI, which raises CheckboxChanged.
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
            }
        }

        public NativeCheckboxItem(string title, string description = "") : base(title, description)
        {
        }

        internal override string Value => Checked ? "[x]" : "[ ]";

        internal override void OnActivated(NativeMenu menu)
        {
            Checked = !Checked;
            base.OnActivated(menu);
        }
    }

    public class NativeListItem<T> : NativeItem
    {
        private int index;

        public List<T> Items { get; set; }
        public T SelectedItem => SelectedIndex == -1 ? default : Items[SelectedIndex];
        public int SelectedIndex
        {
            get => Items.Count == 0 ? -1 : Math.Max(0, Math.Min(index, Items.Count - 1));
            set
            {
                int old = SelectedIndex;
                index = value;
                if (SelectedIndex != old && SelectedIndex != -1)
                {
                    ItemChanged?.Invoke(this, new ItemChangedEventArgs<T>(SelectedItem));
                }
            }
        }

        public event EventHandler<ItemChangedEventArgs<T>> ItemChanged;

        public NativeListItem(string title, params T[] items) : this(title, string.Empty, items)
        {
        }

        public NativeListItem(string title, string description, params T[] items) : base(title, description)
        {
            Items = items.ToList();
        }

        internal override string Value => SelectedIndex == -1 ? "< >" : $"< {SelectedItem} >";

        internal override void GoLeft()
        {
            if (Items.Count > 0)
            {
                SelectedIndex = (SelectedIndex + Items.Count - 1) % Items.Count;
            }
        }

        internal override void GoRight()
        {
            if (Items.Count > 0)
            {
                SelectedIndex = (SelectedIndex + 1) % Items.Count;
            }
        }
    }

    public class NativeMenu : IPoolObject
    {
        private const float BannerHeight = 108f;

        public static readonly Sound DefaultActivatedSound = new Sound("HUD_FRONTEND_DEFAULT_SOUNDSET", "SELECT");
        public static readonly Sound DefaultDisabledSound = new Sound("HUD_FRONTEND_DEFAULT_SOUNDSET", "ERROR");

        private bool visible;
        private int index;
        private I2Dimensional banner;
        private string shown;

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string NoItemsText { get; set; } = "There are no items available";
        public Sound SoundActivated { get; set; } = DefaultActivatedSound;
        public float Width { get; set; } = 431f;
        public int MaxItems { get; set; } = 10;
        public PointF Offset { get; set; }
        public Alignment Alignment { get; set; } = Alignment.Left;
        public NativeMenu Parent { get; set; }
        public List<NativeItem> Items { get; } = new List<NativeItem>();

        public I2Dimensional Banner
        {
            get => banner;
            set
            {
                banner = value;
                Recalculate();
            }
        }

        public int SelectedIndex
        {
            get => Items.Count == 0 ? -1 : Math.Max(0, Math.Min(index, Items.Count - 1));
            set
            {
                int old = SelectedIndex;
                index = value;
                if (SelectedIndex != old && SelectedIndex != -1)
                {
                    SelectedIndexChanged?.Invoke(this, new SelectedEventArgs(SelectedIndex));
                    SelectedItem?.OnSelected(this, SelectedIndex);
                }
            }
        }

        public NativeItem SelectedItem => SelectedIndex == -1 ? null : Items[SelectedIndex];

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                {
                    return;
                }
                if (value)
                {
                    Opening?.Invoke(this, EventArgs.Empty);
                    visible = true;
                    shown = null;
                    Draw();
                }
                else
                {
                    Closing?.Invoke(this, EventArgs.Empty);
                    visible = false;
                }
            }
        }

        public event EventHandler Opening;
        public event EventHandler Closing;
        public event EventHandler<ItemActivatedArgs> ItemActivated;
        public event EventHandler<SelectedEventArgs> SelectedIndexChanged;

        public NativeMenu(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
            Banner = new ScaledTexture(PointF.Empty, new SizeF(Width, BannerHeight), "commonmenu", "interaction_bgd");
        }

        public void Add(NativeItem item)
        {
            Items.Add(item);
        }

        public void Remove(NativeItem item)
        {
            Items.Remove(item);
        }

        public void Clear()
        {
            Items.Clear();
        }

        public bool Contains(NativeItem item)
        {
            return Items.Contains(item);
        }

        public void Next()
        {
            if (Items.Count > 0)
            {
                SelectedIndex = (SelectedIndex + 1) % Items.Count;
            }
        }

        public void Previous()
        {
            if (Items.Count > 0)
            {
                SelectedIndex = (SelectedIndex + Items.Count - 1) % Items.Count;
            }
        }

        /// <summary>
        /// Closes the menu and opens its parent, if it has one.
        /// </summary>
        public void Back()
        {
            Visible = false;
            if (Parent != null)
            {
                Parent.Visible = true;
            }
        }

        /// <summary>
        /// Places the banner at the menu's offset, from the left or the right edge of the screen.
        /// </summary>
        public void Recalculate()
        {
            // Only the banner is placed here, while LemonUI's Recalculate also lays out the title,
            // items and description.
            float x = Alignment == Alignment.Right ? 1f.ToXAbsolute() - Width + Offset.X : Offset.X;
            banner.Position = new PointF(x, Offset.Y);
        }

        /// <summary>
        /// Reads the navigation from the game's frontend controls, one action a frame.
        /// </summary>
        internal void ProcessControls()
        {
            NativeItem item = SelectedItem;
            if (Game.IsControlJustPressed(Control.FrontendUp))
            {
                Previous();
            }
            else if (Game.IsControlJustPressed(Control.FrontendDown))
            {
                Next();
            }
            else if (Game.IsControlJustPressed(Control.FrontendLeft))
            {
                if (item != null && item.Enabled) item.GoLeft();
            }
            else if (Game.IsControlJustPressed(Control.FrontendRight))
            {
                if (item != null && item.Enabled) item.GoRight();
            }
            else if (Game.IsControlJustPressed(Control.FrontendAccept))
            {
                if (item != null && item.Enabled)
                {
                    ItemActivated?.Invoke(this, new ItemActivatedArgs(item));
                    item.OnActivated(this);
                }
            }
            else if (Game.IsControlJustPressed(Control.FrontendCancel))
            {
                Back();
            }
        }

        /// <summary>
        /// Prints what the visible menu shows whenever it differs from what it last printed.
        /// </summary>
        public void Draw()
        {
            if (!visible)
            {
                return;
            }
            var lines = new List<string> { string.IsNullOrEmpty(Title) ? Subtitle : Title + " / " + Subtitle };
            // Every item is printed, though LemonUI shows at most MaxItems rows at a time.
            for (int i = 0; i < Items.Count; i++)
            {
                NativeItem item = Items[i];
                string value = item.Value;
                lines.Add((i == SelectedIndex ? "> " : "  ") + item.Title + (string.IsNullOrEmpty(value) ? string.Empty : "  " + value) + (item.Enabled ? string.Empty : "  (disabled)"));
            }
            if (Items.Count == 0)
            {
                lines.Add("  " + NoItemsText);
            }
            else if (!string.IsNullOrEmpty(SelectedItem.Description))
            {
                lines.Add("-- " + SelectedItem.Description);
            }
            string text = string.Join("\n", lines);
            if (text != shown)
            {
                shown = text;
                foreach (string line in lines)
                {
                    StandIn.Print("menu: " + line);
                }
            }
        }
    }
}
