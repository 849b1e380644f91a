/*
 * Lists as check boxes the days, zones or programs that the charts in _profiles can be copied to,
 * and on confirm writes the copies through XMLComponent.Instance. Day and zone copies write every
 * source chart to every checked target through copyProfileObjectTo, record each written day and
 * zone in CommonResources.Instance.refreshTab, and then call notifySaveToFramework once. Program
 * copies call copyRunningProfileTo once for each checked key. The running profile is read once, at
 * construction, and serves both to list the targets and as the source key of the copies.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CalraVia.Controls.ThermoProfile;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// Modal dialog of the copy buttons: one check box a target day, zone or program. Confirm
    /// writes the copies into the project; cancel, or confirm with nothing checked, changes nothing.
    /// </summary>
    public class ApplyToSelect : Window
    {
        /// <summary>
        /// The day and profile-to-day types act alike here, as do the zone and profile-to-zone
        /// types; each pair differs only in its title key.
        /// </summary>
        public enum CopyType { cpToDay, cpToZone, copyProfileToDay, copyProfileToZone, cpToProgram }

        // Indexed by CopyType: the string keys of the buttons that open each type.
        private static readonly string[] titleKeys = { "cpToDay", "cpToZone", "cpProfToDay", "cpProfToZone", "cpToProg" };

        /// <summary>
        /// Source charts: their days and zones decide which targets are left out and, on confirm,
        /// what each copy keeps.
        /// </summary>
        private List<ElneViaProfileControl> _profiles;
        private CopyType _type;
        private ProfileInfo _runningProfile;
        private StackPanel targetPanel = new StackPanel();

        public ApplyToSelect(List<ElneViaProfileControl> profiles, CopyType type)
        {
            _profiles = profiles;
            _type = type;
            // Must be set before fillTargets, which reads the running profile's zones, leaf and
            // type.
            _runningProfile = XMLComponent.Instance.getRunningProfile();

            // The cast relies on the enum order matching titleKeys, so a new CopyType needs a key
            // there too, or this throws IndexOutOfRangeException.
            Title = Localize.GetString(titleKeys[(int)type]);
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;

            targetPanel.Margin = new Thickness(10);
            fillTargets();

            Button btnConfirm = new Button();
            btnConfirm.Content = Localize.GetString("btnCaptionConfirm");
            btnConfirm.Width = 120;
            btnConfirm.Margin = new Thickness(5);
            btnConfirm.Click += btnConfirm_Click;
            Button btnCancel = new Button();
            btnCancel.Content = Localize.GetString("btnCaptionCancel");
            btnCancel.Width = 120;
            btnCancel.Margin = new Thickness(5);
            btnCancel.Click += btnCancel_Click;

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Children.Add(btnConfirm);
            buttons.Children.Add(btnCancel);

            StackPanel root = new StackPanel();
            root.Children.Add(targetPanel);
            root.Children.Add(buttons);
            Content = root;
        }

        /// <summary>
        /// Days and zones exclude those of every source chart; programs are those with the running
        /// program's leaf and type, except the running program itself.
        /// </summary>
        private void fillTargets()
        {
            switch (_type)
            {
                case CopyType.cpToDay:
                case CopyType.copyProfileToDay:
                    foreach (string day in CommonResources.Instance.dayList)
                    {
                        // A day that any source chart already shows is left out. Example: charts
                        // of days "1" and "3" list only the other days of dayList.
                        if (!_profiles.Exists(p => p.getValueDay() == day))
                            addTarget(CommonResources.Instance.dayOfWeek[int.Parse(day)], day);
                    }
                    break;
                case CopyType.cpToZone:
                case CopyType.copyProfileToZone:
                    foreach (KeyValuePair<string, ZoneAttributes> zone in _runningProfile.zoneDictionary)
                    {
                        if (!_profiles.Exists(p => p.getValueZone() == zone.Key))
                            addTarget(zone.Value.Desc, zone.Key);
                    }
                    break;
                case CopyType.cpToProgram:
                    foreach (KeyValuePair<string, string> program in XMLComponent.Instance.getProfilesDescr())
                    {
                        // The second field of the key, split on profilesDescKeySeparator, is its
                        // leaf; a key with fewer than two fields throws here.
                        string leaf = program.Key.Split(XMLComponent.profilesDescKeySeparator)[1];
                        if (leaf == _runningProfile.programLeaf
                            && XMLComponent.Instance.getProgramCooling(program.Key) == _runningProfile.programType.ToString()
                            && !_runningProfile.isProfileKeyEqualsTo(program.Key))
                            addTarget(program.Value, program.Key);
                    }
                    break;
            }
        }

        private void addTarget(string text, string value)
        {
            CheckBox target = new CheckBox();
            target.Content = text;
            // Tag holds the value that confirm passes on: a day number, a zone key or a program
            // key.
            target.Tag = value;
            target.Margin = new Thickness(3);
            targetPanel.Children.Add(target);
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            List<string> targets = new List<string>();
            // The cast holds because addTarget puts nothing but check boxes into targetPanel.
            foreach (CheckBox target in targetPanel.Children)
            {
                if (target.IsChecked == true)
                    targets.Add((string)target.Tag);
            }

            // With nothing checked there is no copy and no save notice; the dialog just closes.
            if (targets.Count > 0)
            {
                if (_type == CopyType.cpToProgram)
                {
                    // Each checked program gets the running profile; no notifySaveToFramework call
                    // follows on this path.
                    foreach (string key in targets)
                        XMLComponent.Instance.copyRunningProfileTo(key, true);
                }
                else
                {
                    bool toDay = _type == CopyType.cpToDay || _type == CopyType.copyProfileToDay;
                    // Each source chart keeps its zone (day copies) or its day (zone copies).
                    foreach (ElneViaProfileControl profile in _profiles)
                    {
                        foreach (string target in targets)
                        {
                            // Day copies take the day from the target and the zone from the chart;
                            // zone copies do the reverse. Example: a chart of day 2, zone A,
                            // copied to checked days 4 and 5, writes (4, A) and (5, A).
                            int day = int.Parse(toDay ? target : profile.getValueDay());
                            string zone = toDay ? profile.getValueZone() : target;
                            XMLComponent.Instance.copyProfileObjectTo(profile.getProfile(), _runningProfile.getProfileKey(), day, zone, false);
                            // Records each written day and zone under refreshTab[day].
                            CommonResources.Instance.refreshTab[day].Add(zone);
                        }
                    }
                    // Called once after all copies, not after each one.
                    XMLComponent.Instance.notifySaveToFramework();
                }
            }
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
