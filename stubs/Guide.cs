// Stand-in for the phone's message box and keyboard input (Microsoft.Xna.Framework.GamerServices),
// which MonoGame does not have: both are shown on the console, and the keyboard input is one line
// read from standard input.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error }

    public static class Guide
    {
        static volatile bool isVisible;

        /// <summary>
        /// True while a keyboard input waits for its line.
        /// </summary>
        public static bool IsVisible { get { return isVisible; } }

        /// <summary>
        /// Writes the box on the console and completes at once with the focused button.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + title + "] " + text + " (" + string.Join(", ", buttons) + ")");
            var box = new Task<int?>(_ => focusButton, state);
            box.RunSynchronously();
            callback?.Invoke(box);
            return box;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }

        /// <summary>
        /// Writes the request on the console and reads one line of standard input away from the
        /// game's thread; the line is null when the input has ended.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText,
            AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + title + "] " + description + " (now: " + defaultText + ")");
            isVisible = true;
            var input = new Task<string>(_ =>
            {
                string line = Console.ReadLine();
                isVisible = false;
                return line;
            }, state);
            input.ContinueWith(done => callback?.Invoke(done));
            input.Start();
            return input;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }
    }
}
