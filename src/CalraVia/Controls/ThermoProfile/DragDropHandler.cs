using System;
using System.Windows;
using System.Windows.Input;

namespace CalraVia.Controls.ThermoProfile
{
    /// <summary>
    /// Makes a chart a drag source: a left-button drag past the system's minimum distance
    /// starts a drag with the chart itself as the data. Mouse events are left unhandled.
    /// </summary>
    public class DragDropHandler
    {
        private ElneViaProfileControl control;
        private Point startPoint;
        private bool pressed;

        public DragDropHandler(ElneViaProfileControl control)
        {
            this.control = control;
            control.PreviewMouseLeftButtonDown += control_PreviewMouseLeftButtonDown;
            control.PreviewMouseMove += control_PreviewMouseMove;
        }

        private void control_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(control);
            pressed = true;
        }

        private void control_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!pressed || e.LeftButton != MouseButtonState.Pressed)
            {
                pressed = false;
                return;
            }

            Vector moved = e.GetPosition(control) - startPoint;
            if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                pressed = false;
                DragDrop.DoDragDrop(control, control, DragDropEffects.Copy);
            }
        }
    }
}
