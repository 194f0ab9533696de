using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldeLor.Lib.Base;
/// <summary>
/// Provides extensions methods for the console.
/// </summary>
public static class ConsoleExt
{
    /// <summary>
    /// Redraws the whole current line: it blanks WindowWidth-1 columns and then writes the caret
    /// and the buffer. Afterwards the cursor is at the end of the text, so callers must reposition
    /// it.
    /// </summary>
    internal static void WriteBuffer(string caret, List<char> buffer)
    {
        Console.SetCursorPosition(0, Console.CursorTop);
        // One column is left empty so the write does not wrap onto the next line.
        Console.Write(new string(' ', Console.WindowWidth - 1));
        Console.SetCursorPosition(0, Console.CursorTop);

        Console.Write(caret);
        Console.Write(buffer.ToArray());
    }
    /// <summary>
    /// Gets the input from console with default and the cursor is setup directly after default.
    /// </summary>
    /// <param name="defaultValue">The text shown for editing at the start.</param>
    /// <param name="caret">default is <c>"> "</c>.</param>
    /// <returns>The edited text.</returns>
    public static string ReadInputWithDefault(string defaultValue, string caret = "> ")
    {
        // The default is truncated so that caret plus text fit in WindowWidth-1 columns. For
        // example, width 80 with "> " keeps at most 77 characters.
        List<char> charlist = [.. defaultValue.ToCharArray().Take(Console.WindowWidth - caret.Length - 1)];
        try
        {
            Console.Write(caret);
            Console.Write(charlist.ToArray());
            // Sets the cursor to where it already is, leaving it right after the default text.
            Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop);
            // Keys are read without echo; every visible change is drawn by this loop.
            for (var key = Console.ReadKey(true); key.Key != ConsoleKey.Enter; key = Console.ReadKey(true))
            {
                switch (key.Key)
                {
                    case ConsoleKey.LeftArrow: //Move cursor left
                        // The cursor never moves left of the caret.
                        Console.SetCursorPosition(Math.Max(Console.CursorLeft - 1, caret.Length), Console.CursorTop);
                        break;
                    case ConsoleKey.RightArrow: //Move cursor right
                        // The cursor never moves past the end of the text.
                        Console.SetCursorPosition(Math.Min(Console.CursorLeft + 1, caret.Length + charlist.Count), Console.CursorTop);
                        break;
                    case ConsoleKey.Backspace: //Remove char before the cursor
                        if (Console.CursorLeft > caret.Length)
                        {
                            int left = Math.Max(Console.CursorLeft - 1, caret.Length);
                            // The buffer index is the cursor column minus the caret length; the
                            // character just before the cursor is removed.
                            charlist.RemoveAt(Console.CursorLeft - caret.Length - 1);
                            WriteBuffer(caret, charlist);
                            Console.SetCursorPosition(left, Console.CursorTop);
                        }
                        break;
                    case ConsoleKey.Escape: //Clear the console line
                        charlist.Clear();
                        WriteBuffer(caret, charlist);
                        break;
                    case ConsoleKey.Home: //Set the cursor to the line's begin
                        Console.SetCursorPosition(caret.Length, Console.CursorTop);
                        break;
                    case ConsoleKey.End: //Set the cursor to the line's end
                        Console.SetCursorPosition(caret.Length + charlist.Count, Console.CursorTop);
                        break;
                    case ConsoleKey.Delete: //Remove char after the cursor
                        if (Console.CursorLeft < caret.Length + charlist.Count)
                        {
                            int pos = Console.CursorLeft;
                            charlist.RemoveAt(Console.CursorLeft - caret.Length);
                            WriteBuffer(caret, charlist);
                            Console.SetCursorPosition(pos, Console.CursorTop);
                        }
                        break;
                    default:
                        char keyChar = key.KeyChar;
                        // Control characters are ignored, and so are other keys that are not
                        // handled above.
                        if (keyChar >= ' ')
                        {
                            int left = Console.CursorLeft + 1;
                            // Input stops once caret plus text would exceed WindowWidth-1 columns,
                            // matching the initial truncation.
                            if (left <= Console.WindowWidth &&
                                caret.Length + charlist.Count < Console.WindowWidth - 1)
                            {
                                charlist.Insert(Console.CursorLeft - caret.Length, keyChar);
                                WriteBuffer(caret, charlist);
                                Console.SetCursorPosition(left, Console.CursorTop);
                            }
                        }
                        break;
                } //end switch
            } //end for
        }
        catch { }
        Console.WriteLine();

        return new string(charlist.ToArray());
    }
}
