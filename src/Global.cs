/*
 * Shared static state: content manager, graphics device, window size and alignment anchors used
 * for placement.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EldaVan.Nana
{
    public static class Global
    {
        public static ContentManager Content;
        public static GraphicsDevice GraphicsDevice;
        /// <summary>
        /// Mutable statics that start at 800 by 600.
        /// </summary>
        public static int WindowWidth = 800;
        public static int WindowHeight = 600;

        /// <summary>
        /// MoveButton shifts its box by these; Center leaves it centered.
        /// </summary>
        public enum Alignment
        {
            TopLeft,
            Left,
            BottomLeft,
            TopRight,
            Right,
            BottomRight,
            Center,
            Top,
            Bottom
        }
    }
}
