/*
 * Loads one texture and draws all of it at Position, scaled evenly by Scale, with no tint,
 * rotation or flip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Bubble_Gum_Air.BackGround
{
    class SpriteCloud
    {
        public float Scale = 1f;
        public Vector2 Position = new Vector2(0, 0);
        public Rectangle Size;

        Texture2D mSpriteTexture;

        public void LoadContent(ContentManager theContentManager, string theAssetName)
        {
            mSpriteTexture = theContentManager.Load<Texture2D>(theAssetName);
            // Size is the scaled texture size, fixed at load time, so Scale must be set before
            // LoadContent. For example, a 200x100 texture at Scale 0.5 gives 100x50.
            Size = new Rectangle(0, 0,(int)(mSpriteTexture.Width * Scale), (int)(mSpriteTexture.Height * Scale));
        }
        public void Draw(SpriteBatch theSpriteBatch)
        {
            theSpriteBatch.Draw(mSpriteTexture, Position,
            new Rectangle(0, 0, mSpriteTexture.Width, mSpriteTexture.Height), Color.White, 0,
            new Vector2(0, 0), Scale, SpriteEffects.None, 0);
        }
    }
}
