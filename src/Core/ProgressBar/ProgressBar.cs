using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace RevitPOVPlugIn.Core.ProgressBar
{
    /// <summary>
    /// Progress dialog with a cancel button, shown modeless over its owner while the caller works
    /// on the same thread; IsCancel lets the dialog handle its clicks.
    /// </summary>
    public class ProgressBar
    {
        private IWin32Window m_parent;
        private CultureInfo m_culture;
        private Form m_form;
        private Label m_label;
        private System.Windows.Forms.ProgressBar m_bar;
        private Button m_cancelButton;
        private bool m_cancelled;

        public ProgressBar(IWin32Window parent, CultureInfo culture)
        {
            m_parent = parent;
            m_culture = culture;
            CancelButtonText = "Cancel";
        }

        public string CancelButtonText { get; set; }

        public void Start(string header, string text, int min, int max, int value, bool cancelEnabled)
        {
            Show(header, text, cancelEnabled, ProgressBarStyle.Continuous);
            Update(min, max, value, text);
        }

        public void StartIndeterminate(string header, string text, bool cancelEnabled)
        {
            Show(header, text, cancelEnabled, ProgressBarStyle.Marquee);
        }

        public void Update(string text)
        {
            if (m_form == null) return;
            m_label.Text = text;
            Application.DoEvents();
        }

        public void Update(int value)
        {
            if (m_form == null) return;
            m_bar.Value = System.Math.Max(m_bar.Minimum, System.Math.Min(m_bar.Maximum, value));
            Application.DoEvents();
        }

        public void Update(int value, string text)
        {
            Update(text);
            Update(value);
        }

        public void Update(int min, int max, int value, string text)
        {
            if (m_form == null) return;
            m_bar.Minimum = min;
            m_bar.Maximum = System.Math.Max(min, max);
            Update(value, text);
        }

        public void Stop()
        {
            if (m_form == null) return;
            m_form.Close();
            m_form.Dispose();
            m_form = null;
        }

        public bool IsCancel()
        {
            Application.DoEvents();
            return m_cancelled;
        }

        private void Show(string header, string text, bool cancelEnabled, ProgressBarStyle style)
        {
            Stop();
            m_cancelled = false;
            Thread.CurrentThread.CurrentUICulture = m_culture;
            m_form = new Form { Text = header, FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false,
                StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(420, 110), ShowInTaskbar = false };
            m_label = new Label { Text = text, Location = new Point(12, 10), Size = new Size(396, 20) };
            m_bar = new System.Windows.Forms.ProgressBar { Style = style, Location = new Point(12, 36), Size = new Size(396, 22) };
            m_cancelButton = new Button { Text = CancelButtonText, Enabled = cancelEnabled, Location = new Point(318, 72), Size = new Size(90, 26) };
            m_cancelButton.Click += (s, e) => m_cancelled = true;
            m_form.Controls.AddRange(new Control[] { m_label, m_bar, m_cancelButton });
            m_form.Show(m_parent);
            Application.DoEvents();
        }
    }
}
