using System;
using System.Linq;
using System.Windows.Forms;

namespace RevitHost
{
    /// <summary>
    /// Answers the add-in's dialogs as a user would: once a list dialog has loaded, it selects the row whose text
    /// is the given choice and presses the dialog's button; a message dialog (About) it closes when asked to.
    /// Dialogs it is not asked to answer wait for the user.
    /// </summary>
    public class DialogDriver : IDisposable
    {
        private readonly string _choice;
        private readonly bool _closeMessages;
        private readonly Timer _timer = new Timer { Interval = 200 };

        public DialogDriver(string choice, bool closeMessages)
        {
            _choice = choice;
            _closeMessages = closeMessages;
            _timer.Tick += (s, e) => Answer();
            _timer.Start();
        }

        private void Answer()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
            {
                var list = form.Controls.OfType<ListView>().FirstOrDefault();
                var button = form.Controls.OfType<Button>().FirstOrDefault(b => b.Name == "exportButton" || b.Name == "closeButton");
                if (button == null) continue;
                if (list != null)
                {
                    if (_choice == null) continue;
                    var rows = list.Items.Cast<ListViewItem>().ToList();
                    if (rows.Count == 0) continue;
                    Console.WriteLine($"[dialog] {form.Text}: {string.Join(", ", rows.Select(r => r.Text))}");
                    var row = rows.FirstOrDefault(r => r.Text == _choice);
                    if (row == null)
                    {
                        Console.WriteLine($"[dialog] no row \"{_choice}\": closing the dialog");
                        form.Close();
                        continue;
                    }
                    row.Selected = true;
                    Console.WriteLine($"[dialog] chose {row.Text}");
                }
                else
                {
                    if (!_closeMessages) continue;
                    Console.WriteLine($"[dialog] {form.Text}: {string.Join(" ", form.Controls.OfType<Label>().Select(l => l.Text.Replace("\r\n", " ")))}");
                }
                button.PerformClick();
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
