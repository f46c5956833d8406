/*
 * Holds one on-screen button's name, position, pressed and unpressed textures, and a flag choosing
 * which texture is drawn next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ButtonListClass
{
    class Button
    {
        public Texture2D pressed;
        public Texture2D unpressed;
        public bool buttonState;
        public string buttonName;
        public Vector2 position;

        public Button() { }
    }
}
