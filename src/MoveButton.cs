/*
 * On-screen button whose hit box is sized from its texture and anchored at a position by an
 * alignment. Update marks it Active when the current screen position shifted by moveVector lies
 * inside screenBox. Draw and CheckAction do nothing or return false while inactive, so Update must
 * run before them for their result to match the current position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriterDotNet;
using SpriterDotNet.MonoGame;

namespace EldaVan.Nana
{
    class MoveButton
    {
        Texture2D texture;
        public bool Active { get; set; }
        Box textureBox;
        //It is assumed that allignment of Screen Box is TopLeft with Point1 being topleft and point2 being bottomleft
        Box screenBox;
        public Vector2 moveVector { get; set; }

        public MoveButton(Vector2 position, Texture2D texture, Global.Alignment alignment, Box screenBox)
        {
            this.texture = texture;
            this.screenBox = screenBox;
            // Corners in Y-down coordinates: Point1 top-left, Point2 bottom-left, Point3
            // bottom-right, Point4 top-right. Halves truncate, so a 33-pixel-wide texture gets
            // offsets -16 and 16, a 32-pixel box.
            textureBox.Point1 = position + new Vector2(-texture.Width/2, -texture.Height / 2);
            textureBox.Point2 = position + new Vector2(-texture.Width / 2, texture.Height / 2);
            textureBox.Point3 = position + new Vector2(texture.Width / 2, texture.Height / 2);
            textureBox.Point4 = position + new Vector2(texture.Width / 2, -texture.Height / 2);

            // Bottom anchors lift the box by half its height so position lies on its bottom edge;
            // Top anchors lower it. For a 40-high texture at Y 100, the box spans 80 to 120, then
            // 60 to 100 for Bottom.
            switch (alignment)
            {
                case Global.Alignment.BottomLeft:
                case Global.Alignment.BottomRight:
                case Global.Alignment.Bottom:
                    textureBox.Point1.Y -= (texture.Height / 2);
                    textureBox.Point2.Y -= (texture.Height / 2);
                    textureBox.Point3.Y -= (texture.Height / 2);
                    textureBox.Point4.Y -= (texture.Height / 2);
                    break;
                case Global.Alignment.TopLeft:
                case Global.Alignment.TopRight:
                case Global.Alignment.Top:
                    textureBox.Point1.Y += (texture.Height / 2);
                    textureBox.Point2.Y += (texture.Height / 2);
                    textureBox.Point3.Y += (texture.Height / 2);
                    textureBox.Point4.Y += (texture.Height / 2);
                    break;
                default: break;
            }
            // Horizontal counterpart: Left anchors move the box right, Right anchors move it left;
            // Center, Top and Bottom stay centered in X.
            switch (alignment)
            {
                case Global.Alignment.TopLeft:
                case Global.Alignment.Left:
                case Global.Alignment.BottomLeft:
                    textureBox.Point1.X += (texture.Width / 2);
                    textureBox.Point2.X += (texture.Width / 2);
                    textureBox.Point3.X += (texture.Width / 2);
                    textureBox.Point4.X += (texture.Width / 2);
                    break;
                case Global.Alignment.TopRight:
                case Global.Alignment.Right:
                case Global.Alignment.BottomRight:
                    textureBox.Point1.X -= (texture.Width / 2);
                    textureBox.Point2.X -= (texture.Width / 2);
                    textureBox.Point3.X -= (texture.Width / 2);
                    textureBox.Point4.X -= (texture.Width / 2);
                    break;
                default: break;
            }
        }

        public void Update(float deltaTime, Vector2 currentScreenPosition)
        {
            Active = isPointInBox(currentScreenPosition + moveVector, screenBox);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (Active)
            {
                // Drawn from Point1 at full texture size, so for odd sizes the drawn rectangle is
                // one pixel wider or taller than the box.
                Rectangle drawRect = new Rectangle((int)textureBox.Point1.X, (int)textureBox.Point1.Y, texture.Width, texture.Height);
                spriteBatch.Draw(texture, drawRect, Color.White);
            }
        }

        public bool CheckAction(Vector2 position)
        {
            if (!Active)
            {
                return false;
            }
            return isPointInBox(position, textureBox);
        }

        /// <summary>
        /// Inside when the point's projection onto edge Point2 to Point1 and onto edge Point1 to
        /// Point4 each lie between zero and that edge's squared length. Example: Point1 (0,0),
        /// Point2 (0,10), Point4 (20,0), point (5,5): dots 50 of 100 and 100 of 400, so inside.
        /// </summary>
        private bool isPointInBox(Vector2 point, Box b)
        {
            Vector2 BC = b.Point1 - b.Point2;
            Vector2 BD = b.Point4 - b.Point1;
            Vector2 BM = point - b.Point2;
            Vector2 BP = point - b.Point1;
            return (0 <= Vector2.Dot(BC, BM) && Vector2.Dot(BC, BM) <= (Vector2.Dot(BC, BC)) && 0 <= Vector2.Dot(BD, BP) && Vector2.Dot(BD, BP) <= Vector2.Dot(BD, BD));
        }
    }
}
