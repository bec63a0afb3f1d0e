/*
 * Saves and restores the console's foreground and background colors on one shared static stack, so
 * nested code can change colors and later put back the previous pair. Every push records the
 * current pair before applying any new color. Each PopTextColor must match an earlier push,
 * because Stack.Pop throws on an empty stack.
 */
using System.Collections.Generic;
using System;


namespace Melvezo
{
    public static class ConsoleEx
    {
        private struct TextColor
        {
            public ConsoleColor FgColor;
            public ConsoleColor BgColor;
        }

        private static Stack<TextColor> colors = new Stack<TextColor>();

        public static void PushTextColor()
        {
            var color = new TextColor();
            color.FgColor = Console.ForegroundColor;
            color.BgColor = Console.BackgroundColor;
            colors.Push(color);
        }

        public static void PushTextColor(ConsoleColor fgColor)
        {
            PushTextColor();
            Console.ForegroundColor = fgColor;
        }

        public static void PushTextColor(ConsoleColor fgColor , ConsoleColor bgColor)
        {
            PushTextColor();
            Console.ForegroundColor = fgColor;
            Console.BackgroundColor = bgColor;
        }

        public static void PopTextColor()
        {
            var color = colors.Pop();
            Console.ForegroundColor = color.FgColor;
            Console.BackgroundColor = color.BgColor;
        }
    }
}
