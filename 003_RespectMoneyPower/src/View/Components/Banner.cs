/*
 * Builds a custom header for a LemonUI menu and draws its parts in the order they were added: a
 * thin coloured strip, a dark gradient mask, a darkening overlay, an outlined title and a black
 * separator gradient. The mask is assigned as the menu's banner, and the other parts are then
 * placed from the mask's position. SetGangColor can later recolour the strip and derive a darker
 * mask tint from the same colour.
 */
using LemonUI;
using LemonUI.Elements;
using LemonUI.Menus;
using RespectMoneyPower.Models;
using System.Collections.Generic;
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
	internal class Banner: IDrawable
	{
		private readonly List<IDrawable> Components = new List<IDrawable>();
		private readonly (ScaledTexture, ScaledTexture) Container;
		private readonly ScaledRectangle Header;
		private readonly ScaledTexture SeparatorTexture;
		public readonly TextItem Title;
		private const float FONT_SCALE = 0.61f;
		public Banner(NativeMenu menu)
		{
			float width = menu.Width;

			Color headerColor = Color.FromArgb(60, 140, 60);
			ScaledTexture mask = new ScaledTexture(PointF.Empty, new SizeF(width, 52.5f), "commonmenu", "gradient_nav") { Color = Color.FromArgb(30, 75, 30) };
			Header = new ScaledRectangle(PointF.Empty, new SizeF(width, 8)) { Color = headerColor };
			ScaledTexture container = new ScaledTexture(PointF.Empty, new SizeF(width, 8), "commonmenu", "gradient_bgd") { Heading = -180f, Color = Color.FromArgb(100, Color.Black) };
			Components.Add(Header);
			Container = (mask, container);

			Components.Add(Container.Item1);
			Components.Add(Container.Item2);

			Title = new TextItem("Respect Money Power");
			Title.Title.Scale = FONT_SCALE;
			Title.Title.Color = Color.MintCream;
			Title.Title.Font = GTA.UI.Font.Pricedown;
			Title.Title.Outline = true;

			Components.Add(Title);

			menu.Banner = mask;
			float titleX = mask.Position.X + 7f;
			// Centres the title vertically in the 52.5-high mask: the mask's top plus 26.25, minus
			// half the title's line height.
			float titleY = Container.Item1.Position.Y + Container.Item1.Size.Height / 2 - Title.Title.LineHeight / 2;
			Title.Title.Position = new PointF(titleX, titleY);
			// The strip and the overlay are both 8 high, so moving them up by 8 puts them directly
			// above the mask.
			PointF position = new PointF(mask.Position.X, mask.Position.Y - 8);
			Container.Item2.Position = position;
			Header.Position = position;


			SeparatorTexture = new ScaledTexture("commonmenu", "header_gradient_script")
			{
				Color = Color.Black,
				Position = mask.Position,
				Size = new SizeF(menu.Width, 52.5f)
			};
			Components.Add(SeparatorTexture);
		}
		/// <summary>
		/// Gives the strip the gang colour and tints the mask with that colour at half strength,
		/// adding 5 (capped at 255) to the strongest channel. Ties go to red first, then green. For
		/// example, (200, 100, 50) halves to (100, 50, 25), and red wins, giving (105, 50, 25) at
		/// full alpha.
		/// </summary>
		public void SetGangColor(Gang gang)
		{
			Header.Color = gang.Color;
			int red = gang.Color.R / 2;
			int green = gang.Color.G / 2;
			int blue = gang.Color.B / 2;

			if (red >= green && red >= blue)
			{
				red = System.Math.Min(red + 5, 255);
			}
			else if (green >= red && green >= blue)
			{
				green = System.Math.Min(green + 5, 255);
			}
			else
			{
				blue = System.Math.Min(blue + 5, 255);
			}

			Container.Item1.Color = Color.FromArgb(red, green, blue);
		}

		public void Draw()
		{
			// Draws the parts in insertion order (strip, mask, overlay, title, separator), so the
			// separator is drawn last, over the title.
			foreach (IDrawable drawable in Components) drawable.Draw();
		}
	}
}
