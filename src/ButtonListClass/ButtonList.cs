using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

/// <summary>
/// Пользоваться так:
/// Для кнопки вернуть белло истино при нажатии на кнопку, используется так:
/// if (ButtonListClass.ButtonList.TouchButton(touchCollection, "fire"))
/// {
///     Применяется при добавлении кнопок (в инициализации):
///     ButtonListClass.ButtonList.Add(Content, "fire_0", "fire_1", "fire", new Vector2(fireleft, fireTop));
/// }
/// 
/// Для кнопки отрисовка, применяется в методе Draw:
/// ButtonListClass.ButtonList.Draw(spriteBatch, "fire");
/// </summary>

namespace ButtonListClass
{
    /// <summary>
    /// All buttons live in one static list for the whole app, and lookups go by name.
    /// </summary>
    public static class ButtonList
    {
        //list of buttons
        static List<Button> buttons = new List<Button>();

        /// <summary>
        /// Function for adding buttons to button list
        /// </summary>
        /// <param name="Content">Главный конент из XNA</param>
        /// <param name="path2UnpressedTexture">Путь к текстуре которая НЕ нажата</param>
        /// <param name="path2PressedTexture">Путь к текстуре которая нажата</param>
        /// <param name="buttonName">Название кнопки происходит проверка названия кнопки</param>
        /// <param name="position">Обьект в котором хранятся координаты по х и у</param>
        public static void Add(ContentManager Content, string path2UnpressedTexture, string path2PressedTexture,  string buttonName, Vector2 position)
        {
            try
            {
                Button The_Button = new Button();
                The_Button.buttonName = buttonName;
                The_Button.pressed = Content.Load<Texture2D>(path2PressedTexture);
                The_Button.unpressed = Content.Load<Texture2D>(path2UnpressedTexture);
                The_Button.buttonState = false;
                The_Button.position = position;
                // Duplicate names are not rejected; TouchButton and Draw then handle every button
                // that shares a name.
                buttons.Add(The_Button);
            }
            catch (System.Exception)
            {
                // Any load failure is reported as a bad file name, whatever the real cause was.
                throw new ContentLoadException("Проверь название файла");
            }
        }

        /// <summary>
        /// Check the status of button pressed
        /// </summary>
        /// <param name="touchCollection">collection of touches</param>
        /// <param name="buttonName">button name</param>
        /// <returns>return true, if button is touch</returns>
        public static bool TouchButton(TouchCollection touchCollection, string buttonName)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].buttonName == buttonName)
                {
                    foreach (TouchLocation touch in touchCollection)
                    {
                        Vector2 tPos;
                        tPos = touch.Position;

                        
                        if (touch.State == TouchLocationState.Moved)
                        {
                            // Bounds come from the pressed texture, while Draw may show the
                            // unpressed one, so both images should be the same size.
                            if (tPos.X > buttons[i].position.X && tPos.X < buttons[i].position.X + buttons[i].pressed.Width &&
                                tPos.Y > buttons[i].position.Y && tPos.Y < buttons[i].position.Y + buttons[i].pressed.Height)
                            {
                                buttons[i].buttonState = true;
                            }
                        }

                        // Returns true only on the release frame while inside the bounds; dragging
                        // out before lifting the finger cancels the press.
                        if (touch.State == TouchLocationState.Released)
                        {
                            if (tPos.X > buttons[i].position.X && tPos.X < buttons[i].position.X + buttons[i].pressed.Width &&
                                tPos.Y > buttons[i].position.Y && tPos.Y < buttons[i].position.Y + buttons[i].pressed.Height)
                                {
                                    buttons[i].buttonState = true;
                                    // Returns at the first matching button, so later buttons with
                                    // the same name are not checked.
                                    return true;
                                }
                        }
                    }
                }
            }
            return false;
        }

        public static void Draw(SpriteBatch spriteBatch, string buttonName)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].buttonName == buttonName)
                {
                    if (!buttons[i].buttonState)
                    {
                        spriteBatch.Draw(buttons[i].unpressed, buttons[i].position, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(buttons[i].pressed, buttons[i].position, Color.White);
                        // Clearing after drawing makes the pressed image last for one frame per
                        // touch update.
                        buttons[i].buttonState = false;
                    }
                }
            }
        }
    }
}
