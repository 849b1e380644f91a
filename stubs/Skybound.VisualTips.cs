// Stand-in for the Skybound.VisualTips library: a tip provider that shows a tip's title, text and
// footer in a small borderless Windows Forms window at the given screen bounds; a click closes it.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Skybound.VisualTips
{
    public enum VisualTipDisplayMode
    {
        Symbol
    }

    public enum VisualTipOfficePreset
    {
        Smoke
    }

    public enum VisualTipOfficeBackgroundEffect
    {
        Glow
    }

    public class VisualTip
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string FooterText { get; set; }
    }

    public class VisualTipOfficeRenderer
    {
        public VisualTipOfficePreset Preset { get; set; }
        public VisualTipOfficeBackgroundEffect BackgroundEffect { get; set; }
        public Color TextColor { get; set; } = SystemColors.InfoText;
    }

    public class VisualTipProvider
    {
        private readonly Dictionary<object, VisualTip> tips = new Dictionary<object, VisualTip>();
        private Form shown;

        public VisualTipOfficeRenderer Renderer { get; set; } = new VisualTipOfficeRenderer();
        public VisualTipDisplayMode DisplayMode { get; set; }
        public double Opacity { get; set; } = 1;

        /// <summary>
        /// The tip is only stored here and never shown on hover, unlike the library, which shows a
        /// component's tip when the pointer rests on it.
        /// </summary>
        public void SetVisualTip(object component, VisualTip tip)
        {
            tips[component] = tip;
        }

        public void ShowTip(VisualTip tip, Rectangle bounds)
        {
            if (shown != null)
                shown.Close();

            Label text = new Label();
            text.AutoSize = true;
            text.MaximumSize = new Size(320, 0);
            text.Padding = new Padding(8);
            text.ForeColor = Renderer.TextColor;
            text.Text = tip.Title + "\n\n" + tip.Text + (string.IsNullOrEmpty(tip.FooterText) ? "" : "\n\n" + tip.FooterText);

            Form form = new Form();
            form.FormBorderStyle = FormBorderStyle.None;
            form.ShowInTaskbar = false;
            form.TopMost = true;
            form.StartPosition = FormStartPosition.Manual;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.BackColor = SystemColors.Info;
            form.Opacity = Opacity;
            form.Location = bounds.Location;
            form.Controls.Add(text);
            text.Click += (s, e) => form.Close();
            form.Click += (s, e) => form.Close();
            shown = form;
            form.Show();
        }
    }
}

namespace Skybound.VisualTips.Rendering
{
    // The namespace holds no type that the component uses; this keeps it in the assembly.
    internal static class NamespaceMarker
    {
    }
}
