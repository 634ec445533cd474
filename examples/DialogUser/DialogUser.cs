// The user at the host's screen, for the example hosts: while a command runs, it answers each dialog that opens by
// clicking the button a user clicks (the first list entry is chosen where the dialog asks for one), and tells what
// it saw on the console.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeTor.Examples
{
    public class DialogUser : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 200 };
        private readonly HashSet<Form> answered = new HashSet<Form>();

        /// <summary>Dialog name -> the button the user clicks there.</summary>
        public Dictionary<string, string> Buttons { get; } = new Dictionary<string, string>
        {
            { "ViewPicker", "exportButton" },
            { "LibraryPicker", "exportButton" },
            { "VerifyActivationForm", "closeButton" },
            { "Exporting", null },
            { "About", "closeButton" },
        };

        /// <summary>The dialogs seen, with the text of their labels.</summary>
        public List<string> Seen { get; } = new List<string>();

        public DialogUser()
        {
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        private void Answer()
        {
            var open = new List<Form>();
            foreach (Form f in Application.OpenForms) open.Add(f);
            foreach (Form form in open)
            {
                if (!form.Visible || answered.Contains(form)) continue;
                string seen = form.Name + ":";
                foreach (Control c in AllControls(form))
                    if (c is Label && !string.IsNullOrWhiteSpace(c.Text)) seen += " [" + c.Text.Replace("\r\n", " ") + "]";
                Console.WriteLine("[dialog] " + seen);
                Seen.Add(seen);
                answered.Add(form);
                foreach (Control c in AllControls(form))
                    if (c is ListView list && list.Items.Count > 0) list.Items[0].Selected = true;
                string button;
                Button b = null;
                if (Buttons.TryGetValue(form.Name, out button))
                {
                    Control[] found = button == null ? new Control[0] : form.Controls.Find(button, true);
                    b = found.Length > 0 ? found[0] as Button : null;
                }
                else
                {
                    // A message box (Mono draws its text itself): its OK button, else the window's close box.
                    var text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (text != null)
                    {
                        Console.WriteLine("[dialog] message: " + text.GetValue(form));
                        Seen.Add("message: " + text.GetValue(form));
                    }
                    foreach (Control c in AllControls(form))
                        if (c is Button ok && ok.Text.Replace("&", "") == "OK") b = ok;
                    if (b == null)
                    {
                        Console.WriteLine("[dialog] " + form.Name + ": closes the window");
                        form.Close();
                    }
                }
                if (b != null)
                {
                    Console.WriteLine("[dialog] " + form.Name + ": clicks " + b.Text);
                    b.PerformClick();
                }
            }
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c)) yield return child;
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
