/*
 * A grid that draws its outer border and the lines between adjacent rows and columns on each
 * render.
 */
using CalraVia.GUI.Template.v2;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalraVia.TelveRix
{
    public class CustomGrid: System.Windows.Controls.Grid
    {
        Pen line = new Pen(Brushes.DarkGray, 2);
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            dc.DrawRectangle(null, line, new Rect(0, 0, this.ActualWidth, this.ActualHeight));

            double y = 0;
            // Lines go at running sums of actual heights and stop before the last row, which the
            // border closes, so rows of 30, 40 and 50 give lines at y 30 and 70.
            for (int i = 0; i < RowDefinitions.Count - 1; i++)
            {
                y += RowDefinitions[i].ActualHeight;
                dc.DrawLine(line, new Point(0, y), new Point(this.ActualWidth, y));
            }
            double x = 0;
            for (int i = 0; i < ColumnDefinitions.Count-1; i++) 
            {
                x += ColumnDefinitions[i].ActualWidth;
                dc.DrawLine(line, new Point(x, this.ActualHeight), new Point(x,0));
            }
        }
    }
}
