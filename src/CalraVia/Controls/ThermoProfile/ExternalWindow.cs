/*
 * Shows one chart at a time in chartHost, set by Init before each use together with the support
 * header and the button texts. Confirm asks again in a small Yes/No dialog owned by this window;
 * only Yes marks the edit confirmed and hides the window, while No leaves it open. Cancel and the
 * title-bar close both hide the window with the edit unconfirmed, so getController then returns
 * null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CalraVia.Controls.ThermoProfile
{
    /// <summary>
    /// Shared window where a day profile is edited. It is never closed, only hidden: the views
    /// read getController() when it becomes hidden.
    /// </summary>
    public class ExternalWindow : Window
    {
        /// <summary>
        /// Keys of the labels dictionary. Init and askConfirm index it directly, so every key they
        /// read must be present, or a KeyNotFoundException is thrown.
        /// </summary>
        public enum strLabel { btnCancelTxt, supportText, btnConfirmTxt, lblDoYouWantToCont, lblYes, lblNo, lblConfirm, lblCount, lblWarning }

        private ElneViaProfileControl _controller = null;
        /// <summary>
        /// Reset by Init, so a window reused for a new edit starts unconfirmed.
        /// </summary>
        private bool _confirmed = false;
        /// <summary>
        /// Null until Init; askConfirm reads it, so Init must come before confirm can be clicked.
        /// </summary>
        private Dictionary<strLabel, string> _labels = null;

        private Border chartHost = new Border();
        private GroupBox supportArea = new GroupBox();
        private Button btnConfirm = new Button();
        private Button btnCancel = new Button();

        public ExternalWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            chartHost.Width = 600;
            chartHost.Height = 200;
            chartHost.Margin = new Thickness(5);

            supportArea.Height = 80;
            supportArea.Margin = new Thickness(5);

            btnConfirm.Width = 120;
            btnConfirm.Margin = new Thickness(5);
            btnConfirm.Click += btnConfirm_Click;
            btnCancel.Width = 120;
            btnCancel.Margin = new Thickness(5);
            btnCancel.Click += btnCancel_Click;

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Children.Add(btnConfirm);
            buttons.Children.Add(btnCancel);

            StackPanel root = new StackPanel();
            root.Children.Add(chartHost);
            root.Children.Add(supportArea);
            root.Children.Add(buttons);
            Content = root;
        }

        /// <summary>
        /// Shows the chart to edit and the texts of this edit, replacing the previous ones.
        /// </summary>
        public void Init(ElneViaProfileControl controller, Dictionary<strLabel, string> labels)
        {
            _controller = controller;
            _confirmed = false;
            _labels = labels;

            // Replaces the previous chart. WPF gives an element one parent, so a chart still
            // hosted elsewhere cannot be placed here.
            chartHost.Child = controller;
            supportArea.Header = labels[strLabel.supportText];
            btnConfirm.Content = labels[strLabel.btnConfirmTxt];
            btnCancel.Content = labels[strLabel.btnCancelTxt];
        }

        public void setWindowLabel(string label)
        {
            Title = label;
        }

        /// <summary>
        /// The edited chart when the last edit was confirmed, otherwise null.
        /// </summary>
        public ElneViaProfileControl getController()
        {
            return _confirmed ? _controller : null;
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // No, or closing the question dialog, leaves this window open and nothing changed.
            if (askConfirm())
            {
                _confirmed = true;
                Hide();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _confirmed = false;
            Hide();
        }

        // The window is reused: closing it from the title bar cancels the edit and hides it.
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            _confirmed = false;
            Hide();
        }

        private bool askConfirm()
        {
            Window dialog = new Window();
            // With an owner, the dialog stays above this window and centres on it.
            dialog.Owner = this;
            dialog.Title = _labels[strLabel.lblConfirm];
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowInTaskbar = false;

            TextBlock text = new TextBlock();
            text.Text = _labels[strLabel.lblDoYouWantToCont];
            text.Margin = new Thickness(10);

            Button btnYes = new Button();
            btnYes.Content = _labels[strLabel.lblYes];
            btnYes.Width = 80;
            btnYes.Margin = new Thickness(5);
            btnYes.IsDefault = true;
            // Only Yes sets DialogResult; No is IsCancel, which closes the dialog with a false
            // result, as its title bar does.
            btnYes.Click += (s, a) => dialog.DialogResult = true;

            Button btnNo = new Button();
            btnNo.Content = _labels[strLabel.lblNo];
            btnNo.Width = 80;
            btnNo.Margin = new Thickness(5);
            btnNo.IsCancel = true;

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Center;
            buttons.Children.Add(btnYes);
            buttons.Children.Add(btnNo);

            StackPanel root = new StackPanel();
            root.Children.Add(text);
            root.Children.Add(buttons);
            dialog.Content = root;

            // ShowDialog blocks until the dialog closes; its nullable result is true only after
            // Yes.
            return dialog.ShowDialog() == true;
        }
    }
}
