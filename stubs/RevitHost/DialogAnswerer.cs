// Stand-in for the host program: optionally answers WinForms dialogs (message boxes) the add-in leaves open, for runs without a person; not the host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RevitHost
{
    /// <summary>
    /// A WinForms timer on the calling (STA) thread: it ticks inside the modal loop of any dialog, prints the dialog
    /// (caption and text) and, after the delay, presses its accept button (else closes it). Works for dialogs that
    /// are managed Forms, which is how Mono shows MessageBox; native Windows message boxes are not seen.
    /// </summary>
    public sealed class DialogAnswerer : IDisposable
    {
        readonly TextWriter log;
        readonly TimeSpan delay;
        readonly Timer timer;
        readonly Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();
        readonly string openFile;

        public DialogAnswerer(TextWriter log, TimeSpan delay, string openFile = null)
        {
            this.log = log; this.delay = delay; this.openFile = openFile;
            timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) => Tick();
            timer.Start();
        }

        void Tick()
        {
            List<Form> forms;
            try { forms = Application.OpenForms.Cast<Form>().ToList(); } catch (Exception) { return; }
            foreach (var f in forms)
            {
                if (f.IsDisposed || !f.Visible) continue;
                if (!seen.TryGetValue(f, out var first))
                {
                    seen[f] = first = DateTime.UtcNow;
                    log.WriteLine("  [dialog] " + f.GetType().Name + " \"" + f.Text + "\"" + Body(f));
                }
                if (DateTime.UtcNow - first < delay) continue;
                var accept = f.AcceptButton as Button;
                var fileName = openFile == null ? null : Descendants(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox));
                if (fileName != null && Descendants(f).Any(c => c is Label && c.Text.StartsWith("File name")))
                {
                    fileName.Text = openFile;
                    log.WriteLine("  [dialog] typed \"" + openFile + "\"");
                }
                log.WriteLine("  [dialog] answered \"" + f.Text + "\" with " + (accept != null ? "\"" + accept.Text + "\"" : "close"));
                try
                {
                    if (accept != null) accept.PerformClick(); else f.Close();
                    if (!f.IsDisposed && f.Visible) f.Close();
                }
                catch (Exception ex) { log.WriteLine("  [dialog] could not answer: " + ex.GetType().Name + ": " + ex.Message); }
            }
            foreach (var gone in seen.Keys.Where(k => k.IsDisposed).ToList()) seen.Remove(gone);
        }

        /// <summary>The message text: the dialog's labels, or the private msgbox_text field of Mono's message box (it draws its text itself).</summary>
        static string Body(Form f)
        {
            var texts = new List<string>();
            void Walk(Control c) { foreach (Control x in c.Controls) { if (x is Label && !string.IsNullOrEmpty(x.Text)) texts.Add(x.Text); Walk(x); } }
            try { Walk(f); } catch (Exception) { }
            if (texts.Count == 0 && f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) is string text
                && text.Length > 0 && text != f.Text)
                texts.Add(text);
            return texts.Count == 0 ? "" : ": " + string.Join(" / ", texts.Select(s => s.Replace("\r", "").Replace("\n", "\\n")));
        }

        static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

        public void Dispose() { timer.Stop(); timer.Dispose(); }
    }
}
