// Stand-in for ArchiCAD.MsgBox of the ArchiCAD .NET wrapper: the host's modal message box. Its lines go to the
// console; the answer is the button the user presses (Answer, 1 = first button, as ShowModal returns it).
using System;
using System.Collections.Generic;

namespace ArchiCAD
{
    public static class MsgBox
    {
        private static readonly List<string> lines = new List<string>();

        public static MsgBoxDefButtonTypes Defbutton { get; set; }

        public static MsgBoxIconTypes Icon { get; set; }

        public static MsgBoxButtonsTypes Buttons { get; set; }

        /// <summary>The button the user presses in the next message box.</summary>
        public static int Answer { get; set; } = 1;

        /// <summary>The lines of the last message box shown.</summary>
        public static List<string> Shown { get; private set; } = new List<string>();

        public static void AddString(string line)
        {
            lines.Add(line);
        }

        public static int ShowModal()
        {
            Console.WriteLine("[ArchiCAD message, " + Buttons + "]");
            foreach (string line in lines) Console.WriteLine("  " + line);
            Shown = new List<string>(lines);
            lines.Clear();
            int answer = Buttons == MsgBoxButtonsTypes.OkOnly ? 1 : Answer;
            Console.WriteLine("  -> button " + answer);
            return answer;
        }
    }
}
