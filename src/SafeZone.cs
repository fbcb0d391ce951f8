using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ButtonMemory
{
    public static class SafeZone
    {
        /// <summary>
        /// The title-safe area: the centred part of the viewport that percent of its width and
        /// height covers, with an equal border on each side.
        /// </summary>
        public static Rectangle GetTitleSafeArea(GraphicsDevice graphicsDevice, float percent)
        {
            Viewport viewport = graphicsDevice.Viewport;
            float border = (1 - percent) / 2;
            return new Rectangle(viewport.X + (int)(border * viewport.Width), viewport.Y + (int)(border * viewport.Height), (int)(percent * viewport.Width), (int)(percent * viewport.Height));
        }
    }
}
