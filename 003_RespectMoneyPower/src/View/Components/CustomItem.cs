/*
 * Base for panel rows: a panel places each row with Recalculate and stacks the rows using
 * GetHeight.
 */
using System.Drawing;

namespace RespectMoneyPower.View.Components
{
    public abstract class CustomItem : LemonUI.IDrawable
    {
        public abstract void Recalculate(PointF position, float width);
        public abstract void Draw();
        public abstract float GetHeight();
    }
}
