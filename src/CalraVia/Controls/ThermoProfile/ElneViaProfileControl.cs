/*
 * Draws a day profile as a filled step polygon on a canvas that draw() rebuilds from scratch, on
 * resize, on setValues and on every profile change. Each ProfileObject holds its level until its
 * hour:minute and the next one starts there; the first starts at 00:00, so the array must be in
 * time order. values supplies the day, the zone and the level labels. An editable chart copies the
 * profile it is given, and presses and drags under mouse capture call editAt, which rewrites the
 * whole segment array and redraws; getProfile returns that edited array.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalraVia.Controls.ThermoProfile
{
    /// <summary>
    /// Chart of one day profile of one zone: time 00:00-24:00 across, levels 0..3 downwards, as
    /// level 0 is labelled T3 and level 3 T* (CommonResources.setval).
    /// The editable one sets the level under the pointer for the quarter hour under it.
    /// </summary>
    public class ElneViaProfileControl : UserControl
    {
        /// <summary>
        /// Rows of the chart; editAt clamps levels to 0..3, and levelY places each level in its own
        /// row.
        /// </summary>
        private const int levels = 4;
        private const int dayMinutes = 24 * 60;
        /// <summary>
        /// Edit resolution: 24*60/15 = 96 columns across the day.
        /// </summary>
        private const int stepMinutes = 15;
        /// <summary>
        /// Room left of the plot for the level labels, which are plotLeft - 3 wide.
        /// </summary>
        private const double plotLeft = 30;
        private const double plotTop = 4;
        private const double rightSpace = 15;
        /// <summary>
        /// Room under the plot for the hour labels.
        /// </summary>
        private const double timeHeight = 12;

        private ProfileObject[] profile;
        private bool editable;
        private int programType;
        /// <summary>
        /// Empty until setValues: getValueDay and getValueZone then throw KeyNotFoundException,
        /// while the level labels fall back to the level number.
        /// </summary>
        private Dictionary<string, string> values = new Dictionary<string, string>();
        private Canvas canvas = new Canvas();

        public ElneViaProfileControl()
        {
            Height = 80;
            BorderBrush = Brushes.DarkOrange;
            canvas.Background = Brushes.White;
            canvas.ClipToBounds = true;
            // The actual size is known only after layout, so drawing starts here; any earlier draw
            // stops at the width check.
            canvas.SizeChanged += (s, e) => draw();
            Content = canvas;
        }

        public ElneViaProfileControl(ProfileObject[] profile, bool editable, int programType) : this()
        {
            // Must be set before setNewProfile, which reads it to decide whether to copy.
            this.editable = editable;
            this.programType = programType;
            setNewProfile(profile);

            // Only this constructor attaches the edit handlers, so a chart made with editable
            // false, or by the parameterless constructor, never edits.
            if (editable)
            {
                Cursor = Cursors.Cross;
                canvas.MouseLeftButtonDown += canvas_MouseLeftButtonDown;
                canvas.MouseMove += canvas_MouseMove;
                canvas.MouseLeftButtonUp += (s, e) => canvas.ReleaseMouseCapture();
            }
        }

        public void setValues(Dictionary<string, string> values)
        {
            // Keeps the caller's dictionary, not a copy.
            this.values = values;
            draw();
        }

        public string getValueDay()
        {
            return values["day"];
        }

        public string getValueZone()
        {
            return values["zone"];
        }

        public ProfileObject[] getProfile()
        {
            // For an editable chart this is its own copy, changed by each edit; for a read-only
            // one, the array it was given.
            return profile;
        }

        public void setNewProfile(ProfileObject[] profile)
        {
            // The editable chart works on its own copy, so the running profile changes only on save.
            this.profile = editable
                ? Array.ConvertAll(profile, p => new ProfileObject { hour = p.hour, minute = p.minute, temp = p.temp })
                : profile;
            draw();
        }

        public int getProgramType()
        {
            return programType;
        }

        private double plotRight
        {
            get { return canvas.ActualWidth - rightSpace; }
        }

        private double plotBottom
        {
            get { return canvas.ActualHeight - timeHeight; }
        }

        private double rowHeight
        {
            get { return (plotBottom - plotTop) / levels; }
        }

        private double timeX(int minutes)
        {
            // Linear from 00:00 at plotLeft to 24:00 at plotRight. Example: a width of 615 gives
            // plotRight 600, so 12:00 (720 minutes) maps to 30 + 570*0.5 = 315.
            return plotLeft + (plotRight - plotLeft) * minutes / dayMinutes;
        }

        private double levelY(int level)
        {
            // The centre of the level's row, with level 0 at the top. Example: a height of 80
            // gives plotBottom 68 and rowHeight 16, so level 2 sits at 4 + 2.5*16 = 44.
            return plotTop + (level + 0.5) * rowHeight;
        }

        private string levelLabel(int level)
        {
            string label;
            // Cooling programs (programType 1) read keys ending in _cooling, such as T2_cooling; a
            // missing key shows the level number instead.
            if (values.TryGetValue("T" + level + (programType == 1 ? "_cooling" : ""), out label))
                return label;
            return level.ToString();
        }

        private void addText(string text, double left, double top, double width, TextAlignment alignment)
        {
            TextBlock block = new TextBlock();
            block.Text = text;
            block.FontSize = 9;
            block.Width = width;
            block.TextAlignment = alignment;
            block.TextTrimming = TextTrimming.CharacterEllipsis;
            block.Foreground = Brushes.DimGray;
            Canvas.SetLeft(block, left);
            Canvas.SetTop(block, top);
            canvas.Children.Add(block);
        }

        private void addLine(double x1, double y1, double x2, double y2)
        {
            canvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = Brushes.LightGray, StrokeThickness = 1 });
        }

        private void draw()
        {
            canvas.Children.Clear();
            // A canvas 45 wide or narrower, or a null profile, leaves the canvas empty, since it
            // was cleared just above.
            if (canvas.ActualWidth <= plotLeft + rightSpace || profile == null)
                return;

            for (int level = 0; level < levels; level++)
            {
                double y = levelY(level);
                addLine(plotLeft, y, plotRight, y);
                addText(levelLabel(level), 0, y - 6, plotLeft - 3, TextAlignment.Right);
            }

            // Grid lines and labels every six hours, 00:00 through 24:00 inclusive: five in all.
            for (int hour = 0; hour <= 24; hour += 6)
            {
                double x = timeX(hour * 60);
                addLine(x, plotTop, x, plotBottom);
                addText(string.Format("{0:00}:00", hour), x - 15, plotBottom, 30, TextAlignment.Center);
            }

            Color color = programType == 1 ? Colors.DodgerBlue : Colors.OrangeRed;
            Polygon shape = new Polygon();
            shape.Stroke = new SolidColorBrush(color);
            shape.StrokeThickness = 1.5;
            shape.Fill = new SolidColorBrush(Color.FromArgb(60, color.R, color.G, color.B));

            // Each segment adds two points at its level, from the previous end to its own end; the
            // last two points close the shape along the bottom. Example: {06:00,1},{24:00,3} gives
            // 0:00/1, 6:00/1, 6:00/3, 24:00/3, then the bottom at 24:00 and at 0:00.
            int start = 0;
            foreach (ProfileObject segment in profile)
            {
                int end = segment.hour * 60 + segment.minute;
                shape.Points.Add(new Point(timeX(start), levelY(segment.temp)));
                shape.Points.Add(new Point(timeX(end), levelY(segment.temp)));
                start = end;
            }
            shape.Points.Add(new Point(timeX(start), plotBottom));
            shape.Points.Add(new Point(plotLeft, plotBottom));
            canvas.Children.Add(shape);
        }

        private void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps sending the moves of a drag that leaves the canvas to canvas_MouseMove
            // until the button is released.
            canvas.CaptureMouse();
            editAt(e.GetPosition(canvas));
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && canvas.IsMouseCaptured)
                editAt(e.GetPosition(canvas));
        }

        /// <summary>
        /// Sets the level under the point for the quarter hour under it, then rebuilds the
        /// segments from the minutes so neighbours of one level merge; the last ends at 24:00.
        /// </summary>
        private void editAt(Point point)
        {
            int steps = dayMinutes / stepMinutes;
            // The column 0..95 under the pointer, clamped so that points outside the plot edit the
            // first or last quarter hour. Example: with a plot 570 wide, x = 330 gives 300/570*96
            // = 50.5, which is column 50, 12:30-12:45.
            int step = Math.Max(0, Math.Min(steps - 1, (int)Math.Floor((point.X - plotLeft) / (plotRight - plotLeft) * steps)));
            // The row under the pointer, clamped in the same way to levels 0..3.
            int level = Math.Max(0, Math.Min(levels - 1, (int)Math.Floor((point.Y - plotTop) / rowHeight)));

            int[] minutes = new int[dayMinutes];
            int i = 0;
            for (int m = 0; m < dayMinutes; m++)
            {
                // Expands the segments to one level a minute: minute m takes the first segment
                // whose end lies after m, and the last segment covers anything past the final end.
                // An empty profile gives level 0 all day.
                while (i < profile.Length - 1 && m >= profile[i].hour * 60 + profile[i].minute)
                    i++;
                minutes[m] = profile.Length > 0 ? profile[i].temp : 0;
            }
            for (int m = step * stepMinutes; m < (step + 1) * stepMinutes; m++)
                minutes[m] = level;

            List<ProfileObject> segments = new List<ProfileObject>();
            // Example: level 0 all day with 12:30-12:45 set to 2 gives {12:30,0}, {12:45,2},
            // {24:00,0}.
            for (int m = 1; m <= dayMinutes; m++)
            {
                if (m == dayMinutes || minutes[m] != minutes[m - 1])
                    segments.Add(new ProfileObject { hour = m / 60, minute = m % 60, temp = minutes[m - 1] });
            }
            profile = segments.ToArray();
            draw();
        }
    }
}
