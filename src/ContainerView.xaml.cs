/*
 * Hosts the editor for the running thermal program: a name box with its own checks, a help area,
 * and one of four layouts (days, zones, days/zones, zones/days) shown in gridProgramView. The
 * constructors store the external window and reach Init, either directly or through
 * InitThermoContainerView. Init runs on the first configuration, and Update runs on later ones
 * that come from ChangeConfiguration. Both refresh the name, the help area and the layout.
 * InitView throws away the old layout and builds a TabControl whose tab content is created lazily
 * in refreshCurrentTab when a tab is selected. Child views raise notifyChange, which
 * w_notifyChange handles by reloading the running profile and updating the built views.
 * CommonResources.Instance.refreshTab is shared state holding one list per day; the Zones branch
 * rebuilds a zone tab when any of those lists holds its zone key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CalraVia.TelveRix;
using CalraVia.Core;
using CalraVia.BTconfigWPF;
using CalraVia.Controls.ThermoProfile;
using Telerik.Windows.Controls;
using Skybound.VisualTips;
using Skybound.VisualTips.Rendering;
using System.Windows.Threading;


namespace CalraVia.TelveRix
{
	/// <summary>
	/// Interaction logic for ThermoContainerView.xaml
	/// </summary>
	public partial class ThermoContainerView : UserControl
	{
        /// <summary>
        /// Severity key given to the tip provider; notifyErrorPopup registers its tip only under
        /// Error.
        /// </summary>
        public enum MessageLevel
        {
            Error,
            Info,
            Warning
        }

        /// <summary>
        /// Both fields are static, so every instance of this control shares one provider and one
        /// tip, and each error popup overwrites the renderer, text and title left by the previous
        /// one.
        /// </summary>
        private static readonly VisualTipProvider vtp = new VisualTipProvider();
        private static readonly VisualTip visualTip = new VisualTip();

        /// <summary>
        /// Replaced by a new control each time the Days or Zones layout is built. The days/zones
        /// and zones/days layouts reuse it when it exists and only clear its items. It is null
        /// until one of the layout initializers has run.
        /// </summary>
        private TabControl tabCtrlProgramView;

        private CalraVia.Controls.ThermoProfile.ProfileInfo _profileInfo = null;
        /// <summary>
        /// Indexed by the day number parsed from dayList, not by tab position, and sized from
        /// dayOfWeek so each such number has a slot. Entries are filled lazily in refreshCurrentTab
        /// and are not cleared when the layout changes.
        /// </summary>
        private DayViews[] dayViewList = new DayViews[CommonResources.Instance.dayOfWeek.Count<string>()];
        /// <summary>
        /// Indexed by tab position in the Zones layout, which matches zoneList order. The field
        /// initializer sizes it from the running profile's zone count, and InitView reallocates it
        /// on every layout build.
        /// </summary>
        private ZoneViews[] zoneViewList = new ZoneViews[XMLComponent.Instance.getRunningProfile().zoneDictionary.Count<KeyValuePair<string, ZoneAttributes>>()];

        /// <summary>
        /// Layout key matched by InitView's switch ("Days", "Zones", "days/zones", "zones/days");
        /// any other value, including the empty start value, builds no layout.
        /// </summary>
        private String _selectedView = "";
        /// <summary>
        /// "allViews" (compared ignoring case) shows the toolbar for switching layouts; any other
        /// value collapses the button row.
        /// </summary>
        private String _view = "";

        /// <summary>
        /// The toolbar controls are created here rather than in InitDockElement, so InitView can
        /// set their opacity and label text even when the toolbar is never added.
        /// </summary>
        Button dayBtn = new Button();
        Button zoneBtn = new Button();
        Button dayzoneBtn = new Button();
        Button zonedayBtn = new Button();
        Telerik.Windows.Controls.Label lblBtn = new Telerik.Windows.Controls.Label();
        private ProgramInfo _programInfo = null;

        /// <summary>
        /// Set only by ChangeConfiguration and never reset, so after the first reconfiguration
        /// every call of InitThermoContainerView goes to Update.
        /// </summary>
        private bool isAnUpdate = false;
        private ExternalWindow theExternalWindow = null;

		/// <summary>
		/// Skips InitThermoContainerView, so _view and _selectedView stay empty: Init then
		/// collapses the button row and InitView builds no layout.
		/// </summary>
		public ThermoContainerView(ExternalWindow externalWindow)
		{
            theExternalWindow = externalWindow;
            this._profileInfo = XMLComponent.Instance.getRunningProfile();
			this.Init();
		}

        /// <summary>
        /// Opens in allViews mode with an empty default layout key, so the toolbar shows but no
        /// layout appears until one of its buttons is pressed.
        /// </summary>
        public ThermoContainerView(ProfileInfo profileInfo, ExternalWindow externalWindow)
		{
            theExternalWindow = externalWindow;
            InitThermoContainerView(profileInfo, "allViews", ""); //Vedi FR 57967 per cambio viste automatico
        }

        /// <summary>
        /// The same string serves as mode and as starting layout. A key such as "Days" shows that
        /// layout without a toolbar, while "allViews" shows the toolbar and no layout.
        /// </summary>
        public ThermoContainerView(ProfileInfo profileInfo, String view, ExternalWindow externalWindow)
        {
            theExternalWindow = externalWindow;
            InitThermoContainerView(profileInfo, view, view);
        }

        public ThermoContainerView(ProfileInfo profileInfo, String view, String defaultView, ExternalWindow externalWindow)
        {
            theExternalWindow = externalWindow;
            InitThermoContainerView(profileInfo, view, defaultView);
        }

        /// <summary>
        /// Keeps the given ProgramInfo, so Init does not build a default one from the profile.
        /// </summary>
        public ThermoContainerView(ProfileInfo profileInfo, ProgramInfo programInfo, ExternalWindow externalWindow)
        {
            theExternalWindow = externalWindow;
            IntiThermoContainerViewCall(profileInfo, programInfo);
        }

        /// <summary>
        /// Also replaces _programInfo, so the name rules, the help texts and the weekend check
        /// follow the new program.
        /// </summary>
        public void ChangeConfiguration(ProfileInfo profileInfo, ProgramInfo programInfo)
        {
            isAnUpdate = true;
            IntiThermoContainerViewCall(profileInfo, programInfo);

        }

        /// <summary>
        /// When DefaultView is null, ViewMode also serves as the starting layout, as in the
        /// single-string constructor.
        /// </summary>
        private void IntiThermoContainerViewCall(ProfileInfo profileInfo, ProgramInfo programInfo)
        {
            _programInfo = programInfo;

            if (programInfo.DefaultView == null)
            {
                InitThermoContainerView(profileInfo, programInfo.ViewMode, programInfo.ViewMode);
            }
            else
            {
                InitThermoContainerView(profileInfo, programInfo.ViewMode, programInfo.DefaultView);
            }
        }

        /// <summary>
        /// The profile shown is the running profile read from XMLComponent at this point; the
        /// profileInfo argument is not read.
        /// </summary>
        private void InitThermoContainerView(ProfileInfo profileInfo, String view, String defaultView)
        {
            this._view = view;
            this._selectedView = defaultView;

            this._profileInfo = XMLComponent.Instance.getRunningProfile();

            // InitializeComponent must run only once per control. Later configurations go through
            // Update, which keeps the toolbar built by the first Init or builds it for "allViews".
            if (!isAnUpdate)
            {
                this.Init();
            }
            else
            {
                this.Update();
            }

        }

        /// <summary>
        /// Must run before Update, because InitializeComponent creates the XAML elements
        /// (textProgramName, gridProgramView, ButtonRow, toolBarGridButton and others) that the
        /// other methods use. It throws a plain Exception when no running profile is loaded.
        /// </summary>
        public void Init()
        {
            if (this._profileInfo == null)
                throw new Exception();
            // The constructors without program info name the running program by its leaf, type
            // and number, with no pattern of its own for the name.
            if (_programInfo == null)
                _programInfo = new ProgramInfo(_profileInfo.parentLeaf, _profileInfo.programLeaf, _profileInfo.programType, _profileInfo.programNumber) { RegExp = "" };

            this.InitializeComponent();

            InitProgramName();
            InitHelpArea();
            InitView();

            //Added: FR 57967 aggiunge la gestione monoview
            if (String.Compare(_view, "allViews", true) == 0)
            {
                // Only in allViews mode is the toolbar added to toolBarGridButton; the other modes
                // give its grid row zero height.
                this.InitDockElement();
            }
            else
            {
                ButtonRow.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Refreshes the name, the help area and the layout on the existing element tree without
        /// calling InitializeComponent again.
        /// </summary>
        public void Update()
        {
            InitProgramName();
            InitHelpArea();
            InitView();
            if (String.Compare(_view, "allViews", true) != 0)
            {
                ButtonRow.Height = new GridLength(0);
            }
            else
            {
                // A panel first built for a single view gets its toolbar back, or built now.
                ButtonRow.Height = GridLength.Auto;
                // An empty toolBarGridButton means InitDockElement has never run. Checking it
                // keeps the button Click handlers, which are attached with +=, from being added a
                // second time.
                if (toolBarGridButton.Children.Count == 0)
                    this.InitDockElement();
            }
        }

        /// <summary>
        /// A program whose leaf is "weekend" (any case) shows its localized category name
        /// read-only. Any other program shows the editable profile description, with the Enter
        /// handler attached.
        /// </summary>
        private void InitProgramName()
        {
            if (String.Compare(_programInfo.ProgramLeaf, "weekend", true) == 0)
            {
                try
                {
                    this.textProgramName.Text = Localize.GetString(_programInfo.CategoryTag);
                }
                catch (Exception)
                {
                    // On a failed lookup the fallback texts go to the help labels, not the name
                    // box. InitHelpArea, which both Init and Update call next, then overwrites
                    // them.
                    this.lblHelpTitle.Content = "PROGRAM NAME WEEKEND PROGRAM missing";
                    this.lblHelpMessage.Text = "Message missing";

                    CommonResources.Instance.logger.Log("InitProgramName : lblHelpTitle or lblHelpMessage missing");
                }

                this.textProgramName.Focusable = false;
                this.textProgramName.IsReadOnly = true;  //Text not editable
            }
            else
            {
                this.textProgramName.Focusable = true;
                this.textProgramName.IsReadOnly = false;
                this.textProgramName.Text = this._profileInfo.programDesc;
                // Removing the handler before adding it keeps the subscription from stacking up
                // when Init or Update runs again.
                this.textProgramName.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(textProgramName_KeyDown);
                this.textProgramName.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(textProgramName_KeyDown);
            }
        }

        /// <summary>
        /// Each theme or text step has its own try, so a failure in one step still lets the others
        /// run. Failures are logged, and the help texts fall back to fixed strings.
        /// </summary>
        private void InitHelpArea()
        {
            try
            {
                CommonResources.Instance.themeParser.ApplyTheme(this.backgroundRect);
            }
            catch (Exception)
            {
                CommonResources.Instance.logger.Log("ExternalWINDOW : InitStyles ");
            }
            try
            {
                SupportBackground.Tag = "WPFCanvas/WPFHelpArea";
                CommonResources.Instance.themeParser.ApplyTheme(this.SupportBackground);
            }
            catch (Exception)
            {
                CommonResources.Instance.logger.Log("ExternalWINDOW : InitStyles ");
            }

            try
            {
                this.lblHelpTitle.Content = Localize.GetString(_programInfo.CategoryTag);
                this.lblHelpMessage.Text = Localize.GetString(_programInfo.CategoryTagCom);
            }
            catch (Exception)
            {
                this.lblHelpTitle.Content = "TITLE missing";
                this.lblHelpMessage.Text = "Message missing";
 
                CommonResources.Instance.logger.Log("ExternalWINDOW : lblHelpTitle or lblHelpMessage missing");
            }

        }

        /// <summary>
        /// The toolbar has four 30x30 view buttons and a label naming the current view. It is built
        /// once, from Init or from the first Update in the "allViews" mode.
        /// </summary>
        private void InitDockElement()
        {

            int smallBtnWidth = 30;
            int smallBtnHeight = 30;

            WrapPanel toolBarPanel = new WrapPanel();
            toolBarPanel.Orientation = Orientation.Horizontal; 

            this.dayBtn.Height = smallBtnHeight;
            this.dayBtn.Width = smallBtnWidth;
            this.dayBtn.Content = this.Resources["icoDay"];
            this.dayBtn.ToolTip = Localize.GetString("tipBtnDay");
            this.dayBtn.Click += new RoutedEventHandler(dayBtn_Click);
            toolBarPanel.Children.Add(this.dayBtn);

            this.zoneBtn.Height = smallBtnHeight;
            this.zoneBtn.Width = smallBtnWidth;
            this.zoneBtn.Content = this.Resources["icoZone"];
            this.zoneBtn.ToolTip = Localize.GetString("tipBtnZone");
            this.zoneBtn.Click += new RoutedEventHandler(znBtn_Click);
            toolBarPanel.Children.Add(this.zoneBtn);

            this.dayzoneBtn.Height = smallBtnHeight;
            this.dayzoneBtn.Width = smallBtnWidth;
            this.dayzoneBtn.ToolTip = Localize.GetString("tipBtnDayZone");
            this.dayzoneBtn.Content = this.Resources["icoDayZone"];
            this.dayzoneBtn.Click += new RoutedEventHandler(dayznBtn_Click);
            toolBarPanel.Children.Add(this.dayzoneBtn);

            this.zonedayBtn.Height = smallBtnHeight;
            this.zonedayBtn.Width = smallBtnWidth;
            this.zonedayBtn.Content = this.Resources["icoZoneDay"];
            this.zonedayBtn.ToolTip = Localize.GetString("tipBtnZoneDay");
            this.zonedayBtn.Click += new RoutedEventHandler(zndayBtn_Click);
            toolBarPanel.Children.Add(this.zonedayBtn);

            this.lblBtn.Margin = new Thickness(5, 0, 5, 0);
            this.lblBtn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.lblBtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.lblBtn.FontSize = 14;

            toolBarPanel.Children.Add(this.lblBtn);

            toolBarPanel.SetValue(Grid.RowProperty, 0);
            toolBarPanel.SetValue(Grid.ColumnProperty, 0);

            // The rounded yellow rectangle shares cell 0,0 with the panel and is added first, so
            // it draws behind the buttons.
            Rectangle backgroundRect = new Rectangle();
            backgroundRect.SetValue(Grid.RowProperty, 0);
            backgroundRect.SetValue(Grid.ColumnProperty, 0);
            backgroundRect.RadiusX = 2;
            backgroundRect.RadiusY = 2;
            backgroundRect.Fill = System.Windows.Media.Brushes.LightYellow;

            toolBarGridButton.Children.Add(backgroundRect);
            toolBarGridButton.Children.Add(toolBarPanel);
        }

        /// <summary>
        /// Resets all four button opacities, then dims the button of the chosen layout to 0.5 to
        /// mark the current view. With no profiles, the view grid is emptied and nothing else
        /// changes.
        /// </summary>
        private void InitView()
        {
            this.dayBtn.Opacity = 1;
            this.dayzoneBtn.Opacity = 1;
            this.zoneBtn.Opacity = 1;
            this.zonedayBtn.Opacity = 1;
            if (this._profileInfo.profiles.Count == 0)
            {
                gridProgramView.Children.Clear();
                return;
            }

            try
            {
                // Detaches the selection handler from the previous tab control before a new one is
                // built. The try absorbs the failure when no tab control exists yet.
                this.tabCtrlProgramView.SelectionChanged -= new SelectionChangedEventHandler(tabCtrlProgramView_SelectionChanged);
            }
            catch (Exception)
            {
            }

            // The fresh array drops zone views built for the previous zone set; dayViewList is not
            // reset here.
            this.zoneViewList = new ZoneViews[XMLComponent.Instance.getRunningProfile().zoneDictionary.Count <KeyValuePair<String, ZoneAttributes>>()];
  
            double opacity = 0.5;

            // Keys are matched exactly and case-sensitively: "Days" and "Zones" are capitalized,
            // and the two combined keys are lower-case.
            switch (this._selectedView)
            {
                case "Days":
                    CommonResources.Instance.logger.Log("Days");
                    // The label is the localized current-view prefix followed by the tooltip text
                    // of the matching button.
                    this.lblBtn.Content = Localize.GetString("lblCurrentViewSel") + " " + Localize.GetString("tipBtnDay");
                    this.dayBtn.Opacity = opacity;
                    IntitializeDayOfWeek();
                    break;
                case "Zones":
                    CommonResources.Instance.logger.Log("Zones");
                    this.lblBtn.Content = Localize.GetString("lblCurrentViewSel") + " " + Localize.GetString("tipBtnZone");
                    this.zoneBtn.Opacity = opacity;
                    this.IntitializeZones();
                    break;
                case "days/zones":
                    CommonResources.Instance.logger.Log("Days/zones");
                    this.lblBtn.Content = Localize.GetString("lblCurrentViewSel") + " " + Localize.GetString("tipBtnDayZone");
                    this.dayzoneBtn.Opacity = opacity;
                    IntitializeDaysZones();
                    break;
                case "zones/days":
                    CommonResources.Instance.logger.Log("Zones/days");
                    this.lblBtn.Content = Localize.GetString("lblCurrentViewSel") + " " + Localize.GetString("tipBtnZoneDay");
                    this.zonedayBtn.Opacity = opacity;
                    IntitializeZonesDays();
                    break;
            }

        }

        /// <summary>
        /// On Enter, a valid name is saved. An invalid one keeps the focus in the box while the
        /// error tip from IsTextAllowed is shown.
        /// </summary>
        private void textProgramName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                if (IsTextAllowed(((TextBox)sender).Text))
                {
                    changeProgrammeName(((TextBox)sender).Text);                    
                }
                else
                {
                    ((TextBox)sender).Focus();
                }
            }
        }

        /// <summary>
        /// A valid name is saved when the box loses focus. An invalid one stays in the box unsaved,
        /// and IsTextAllowed has already shown the error tip.
        /// </summary>
        private void textProgramName_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsTextAllowed(((TextBox)sender).Text))
            {
                changeProgrammeName(((TextBox)sender).Text);
            }

        }

        private void notifyErrorPopup(String title, String txt)
        {
            notifyErrorPopup(title, txt, "");
        }

        /// <summary>
        /// Shows a red tip below the name box. The shared tip keeps its earlier FooterText when
        /// footer is empty, because the footer is assigned only when it is non-empty.
        /// </summary>
        private void notifyErrorPopup(String title, String txt, String footer)
        {

            VisualTipOfficeRenderer renderer = new VisualTipOfficeRenderer();
            renderer.Preset = VisualTipOfficePreset.Smoke;
            renderer.BackgroundEffect = VisualTipOfficeBackgroundEffect.Glow;
            renderer.TextColor = System.Drawing.Color.Red;


            vtp.Renderer = renderer;

            vtp.DisplayMode = VisualTipDisplayMode.Symbol;
            vtp.Opacity = 0.875;
            ((VisualTipOfficeRenderer)vtp.Renderer).TextColor = System.Drawing.Color.Red;
            ThermoContainerView.visualTip.Text = txt;

            if(footer.Length>0)
                ThermoContainerView.visualTip.FooterText = footer;

            ThermoContainerView.visualTip.Title = title;

            vtp.SetVisualTip(MessageLevel.Error, ThermoContainerView.visualTip);

            
            // The bounds start empty. If converting the box position to screen coordinates throws,
            // the tip is shown with those empty bounds.
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle();
            try
            {
                Point p1 = textProgramName.TranslatePoint(new Point(0d, 0d), this);
                Point p2 = this.textProgramName.PointToScreen(p1);
                bounds.X = (int)p2.X;
                // Y is moved down by the box's rendered height, so the tip sits under the name
                // box.
                bounds.Y = (int)(p2.Y + this.textProgramName.ActualHeight);
            }
            catch (Exception)
            {
                
            }
            vtp.ShowTip(ThermoContainerView.visualTip, bounds);
        }

        /// <summary>
        /// The name must be at most 13 characters long and must match, ignoring case, every
        /// expression in localizeList plus the program's RegExp. Example: a 14-character name fails
        /// at once. A 10-character name is then tested against the patterns in order and fails on
        /// the first that does not match. Each failure shows the error tip and returns false.
        /// </summary>
        private Boolean IsTextAllowed(String progName)
        {
        
            if (progName.Length > 13) 
            {
                notifyErrorPopup(Localize.GetString("visualTipProgramName"), Localize.GetString("visualTipProgramNameTooLong"));
                return false;
            }

            List<String> regExps = new List<String>();
            regExps.AddRange(CommonResources.Instance.localizeList);
            regExps.Add(_programInfo.RegExp);

            foreach (String s in regExps)
            {
                // @s is just the variable s. Regex.IsMatch succeeds if the pattern matches
                // anywhere in the name, unless the pattern itself is anchored.
                if (!System.Text.RegularExpressions.Regex.IsMatch(progName, @s, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    notifyErrorPopup(Localize.GetString("visualTipProgramName"), Localize.GetString("visualTipProgramNameFailerdRegex"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes to the running profile only when the name passes the checks again, differs from
        /// the profile's current description, and differs from the last name written. This way,
        /// Enter followed by focus loss does not save the same name twice.
        /// </summary>
        private void changeProgrammeName(String newProgrName)
        {
          
            if (IsTextAllowed(newProgrName) && (newProgrName.CompareTo(this._profileInfo.programDesc) != 0) && (newProgrName.CompareTo(programNameNotified) != 0))
            {
                programNameNotified = newProgrName;
                XMLComponent.Instance.setRunningProfileProgramName(newProgrName);
            }
        }

        /// <summary>
        /// Builds one empty tab per dayList entry, each entry being a day number used to pick the
        /// header from dayOfWeek. Setting SelectedIndex below raises SelectionChanged, and
        /// refreshCurrentTab fills the first tab.
        /// </summary>
        private void IntitializeDayOfWeek()
        {
            this.gridProgramView.Children.Clear();

            this.tabCtrlProgramView = new TabControl();
            this.tabCtrlProgramView.SelectionChanged += new SelectionChangedEventHandler(tabCtrlProgramView_SelectionChanged);

            int count = 0;
            foreach (String i in CommonResources.Instance.dayList)
            {
                TabItem tab = createEmptyTab(CommonResources.Instance.dayOfWeek[int.Parse(i)], count);
                // With a single day, that one tab is collapsed, so no tab strip shows above the
                // content.
                if (CommonResources.Instance.dayList.Count() == 1)
                    tab.Visibility = System.Windows.Visibility.Collapsed;
                this.tabCtrlProgramView.Items.Add(tab);
            }

            // Resets refreshTab to one empty list per day of the week, dropping any refreshes left
            // pending from an earlier layout.
            CommonResources.Instance.refreshTab = new List<String>[CommonResources.Instance.dayOfWeek.Length];
            for (int i = 0; i < CommonResources.Instance.refreshTab.Length; i++)
                CommonResources.Instance.refreshTab[i] = new List<String>();

            this.tabCtrlProgramView.SelectedIndex = 0;
            this.gridProgramView.Children.Add(tabCtrlProgramView);

            CommonResources.Instance.themeParser.ApplyTheme(gridProgramView);
        }

        /// <summary>
        /// Tabs follow the enumeration order of the running profile's zoneDictionary. zoneList is
        /// rebuilt in the same order, so tab index i maps to zoneList[i] and to zoneViewList[i].
        /// </summary>
        private void IntitializeZones()
        {
            this.gridProgramView.Children.Clear();

            //Init TabControl
            this.tabCtrlProgramView = new TabControl();
            this.tabCtrlProgramView.SelectionChanged += new SelectionChangedEventHandler(tabCtrlProgramView_SelectionChanged);
            int count = 0;

            CommonResources.Instance.zoneList.Clear();
            CommonResources.Instance.refreshTab = new List<String>[CommonResources.Instance.dayOfWeek.Length];
            for (int i = 0; i < CommonResources.Instance.refreshTab.Length; i++)
                CommonResources.Instance.refreshTab[i] = new List<String>();

            foreach (KeyValuePair<String, ZoneAttributes> zone in XMLComponent.Instance.getRunningProfile().zoneDictionary)
            {
                
                TabItem tab = createEmptyTab(zone.Value.Desc , count);
                CommonResources.Instance.zoneList.Add(zone.Key);
                this.tabCtrlProgramView.Items.Add(tab);
                count++;
            }

            this.tabCtrlProgramView.SelectedIndex = 0;
            this.gridProgramView.Children.Add(tabCtrlProgramView);

            CommonResources.Instance.themeParser.ApplyTheme(gridProgramView);
        }

        DaysZonesView _dayZoneView = null;
        /// <summary>
        /// The whole combined view sits in one collapsed tab, so the TabControl only serves as a
        /// container. A reused tab control has no SelectionChanged handler, because InitView
        /// detached it and this method does not add it back.
        /// </summary>
        private void IntitializeDaysZones()
        {
            this.gridProgramView.Children.Clear();
            if (this.tabCtrlProgramView == null)
                this.tabCtrlProgramView = new TabControl();
            this.tabCtrlProgramView.Items.Clear();

            TabItem tabItemDZ = new TabItem();
            tabItemDZ.Visibility = System.Windows.Visibility.Collapsed;
            // Each build creates a new DaysZonesView, and _dayZoneView holds only the latest. Its
            // notifyChange feeds the same w_notifyChange as the per-day and per-zone views.
            _dayZoneView = new DaysZonesView(theExternalWindow);
            _dayZoneView.notifyChange += new NotifyChangeHandler(w_notifyChange);
            tabItemDZ.Content = _dayZoneView.getUiEl();

            this.tabCtrlProgramView.Items.Add(tabItemDZ);
            this.gridProgramView.Children.Add(tabCtrlProgramView);

            CommonResources.Instance.themeParser.ApplyTheme(gridProgramView);
        }

        ZonesDaysView _zoneDayView = null;
        /// <summary>
        /// Same single-tab container pattern as IntitializeDaysZones, holding a ZonesDaysView
        /// instead.
        /// </summary>
        private void IntitializeZonesDays()
        {
            this.gridProgramView.Children.Clear();
            if (this.tabCtrlProgramView == null)
                this.tabCtrlProgramView = new TabControl();
            this.tabCtrlProgramView.Items.Clear();

            TabItem tabItemDZ = new TabItem();
            tabItemDZ.Visibility = System.Windows.Visibility.Collapsed;
            _zoneDayView = new ZonesDaysView(theExternalWindow);
            _zoneDayView.notifyChange += new NotifyChangeHandler(w_notifyChange);
            tabItemDZ.Content = _zoneDayView.getUiEl();

            this.tabCtrlProgramView.Items.Add(tabItemDZ);
            this.gridProgramView.Children.Add(tabCtrlProgramView);

            CommonResources.Instance.themeParser.ApplyTheme(gridProgramView);
        }

        /// <summary>
        /// Shared handler for the notifyChange of every child view built here. It reloads the
        /// running profile, calls updateProfiles on each non-null entry of dayViewList and
        /// zoneViewList, then forces a render pass. Slots for tabs never visited stay null and are
        /// skipped.
        /// </summary>
        private void w_notifyChange(object sender, EventArgs e)
        {
            this._profileInfo = XMLComponent.Instance.getRunningProfile(); //Ricarico il profilo!
            for (int k = 0; k < dayViewList.Count<DayViews>(); k++)
            {
                if (dayViewList[k] != null)
                    dayViewList[k].updateProfiles();
            }

            for (int k = 0; k < zoneViewList.Count<ZoneViews>(); k++)
            {
                if (zoneViewList[k] != null)
                    zoneViewList[k].updateProfiles();
            }
            
                // Refresh is the extension method below: a blocking empty dispatch at Render
                // priority, so queued work of that priority or higher runs before this handler
                // returns.
                tabCtrlProgramView.Refresh();
        }
        #region  tabCtrl methods

        private void tabCtrlProgramView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            refreshCurrentTab();
        }

        /// <summary>
        /// Builds or refreshes the content of the selected tab for the Days and Zones layouts;
        /// other layout keys only reapply the theme. Any exception is swallowed, for example
        /// reading Items at SelectedIndex -1 when no tab is selected.
        /// </summary>
        private void refreshCurrentTab()
        {
            try
            {
                TabItem ti = (TabItem)this.tabCtrlProgramView.Items[this.tabCtrlProgramView.SelectedIndex];

                switch (this._selectedView)
                {
                    case "Days":
                        {
                            // An empty tab gets content built. A built tab is rebuilt only when
                            // the refreshTab list for its day number holds an entry. Example: with
                            // dayList ["1","3"], selecting tab 1 uses day number 3 for both
                            // refreshTab and dayViewList.
                            if (ti.Content == null || CommonResources.Instance.refreshTab[int.Parse(CommonResources.Instance.dayList[this.tabCtrlProgramView.SelectedIndex])].Count > 0)
                            {
                                if (ti.Content != null)
                                {
                                    ti.Content = null; //Svuoto eventuali controlli precedenti
                                    // A rebuild reuses the DayViews stored for that day and
                                    // fetches its element again; only an empty tab creates a new
                                    // DayViews.
                                    ti.Content = dayViewList[int.Parse(CommonResources.Instance.dayList[this.tabCtrlProgramView.SelectedIndex])].getUiEl();
                                }
                                else
                                {
                                    DayViews dv = new DayViews( CommonResources.Instance.dayList[this.tabCtrlProgramView.SelectedIndex], theExternalWindow);
                                    dv.notifyChange += new NotifyChangeHandler(w_notifyChange);
                                    ti.Content = dv.getUiEl();
                                    dayViewList[int.Parse(CommonResources.Instance.dayList[this.tabCtrlProgramView.SelectedIndex])] = dv;
                                }
                            }
                            // Clearing this day's list after the branch marks the day up to date,
                            // whether or not its content was rebuilt.
                            CommonResources.Instance.refreshTab[int.Parse(CommonResources.Instance.dayList[this.tabCtrlProgramView.SelectedIndex])].Clear();

                            break;
                        }
                    case "Zones":
                        {
                            if (ti.Content != null)
                            {
                                //Aggiorna una tab della vista zone se è cambiato l'orario in una tab corrispondente della vista giorni
                                Boolean trovato = false;
                                // Scans each day's list for this tab's zone key, and one hit is
                                // enough. Example: with tab 2 selected, any list holding
                                // zoneList[2] sets trovato.
                                for (int i = 0; i < CommonResources.Instance.refreshTab.Length; i++)
                                {
                                    if (CommonResources.Instance.refreshTab[i].Contains(CommonResources.Instance.zoneList[this.tabCtrlProgramView.SelectedIndex]))
                                    {
                                        trovato = true;
                                        break;
                                    }
                                }
                                if (trovato) //se è cambiato qualcosa rinfresco il contenuto, altrimenti lascio quello vecchio
                                {
                                    ti.Content = null;  //Svuoto eventuali controlli precedenti

                                    // The ZoneViews stored at this tab position is reused; only
                                    // its element is fetched again.
                                    ti.Content = zoneViewList[this.tabCtrlProgramView.SelectedIndex].getUiEl();
                                }
                                if (trovato)
                                {
                                    for (int i = 0; i < CommonResources.Instance.refreshTab.Length; i++)
                                        CommonResources.Instance.refreshTab[i].RemoveAll(item => item == CommonResources.Instance.zoneList[this.tabCtrlProgramView.SelectedIndex]); 
                                }
                            }
                            else
                            {
                                //Aggiorna una tab della vista zone se si sono fatte modifiche su una tab di questa vista
                                ZoneViews zv = new ZoneViews(CommonResources.Instance.zoneList[this.tabCtrlProgramView.SelectedIndex], theExternalWindow);
                                // A first visit stores the new zone view at the same index as the
                                // tab, and its edits report through the same w_notifyChange as the
                                // day views.
                                zv.notifyChange += new NotifyChangeHandler(w_notifyChange);
                                ti.Content = zv.getUiEl();
                                zoneViewList[this.tabCtrlProgramView.SelectedIndex] = zv;
                            }
                            try
                            {
                                // The tab now shows this zone, so no day keeps it pending.
                                for (int i = 0; i < CommonResources.Instance.refreshTab.Length; i++)
                                    CommonResources.Instance.refreshTab[i].RemoveAll(item => item == CommonResources.Instance.zoneList[this.tabCtrlProgramView.SelectedIndex]);
                            }
                            catch (IndexOutOfRangeException)
                            {
                            }
                            
                            break;
                        }
                }
                // The theme is reapplied to the whole view grid after each tab change, so newly
                // created content is styled too.
                CommonResources.Instance.themeParser.ApplyTheme(this.gridProgramView);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the header is set; index is not read, and the content is filled on first selection.
        /// </summary>
        private TabItem createEmptyTab(String tabLabel, int index)
        {
            TabItem ti = new TabItem();
            ti.Header = tabLabel;
            return ti;
        }

        #endregion
        #region btn callbacks

        /// <summary>
        /// Each toolbar button only stores its layout key and rebuilds through InitView. Pressing
        /// the button of the current layout also rebuilds it, so the tabs it had built are replaced
        /// by empty ones.
        /// </summary>
        private void dayBtn_Click(object sender, RoutedEventArgs e)
        {
            _selectedView = "Days";
            InitView();
        }

        private void znBtn_Click(object sender, RoutedEventArgs e)
        {
            _selectedView = "Zones";
            InitView();
        }

        private void dayznBtn_Click(object sender, RoutedEventArgs e)
        {
            _selectedView = "days/zones";
            InitView();
        }

        private void zndayBtn_Click(object sender, RoutedEventArgs e)
        {
            _selectedView = "zones/days";
            InitView();
        }

        #endregion

        /// <summary>
        /// Snapshot of the last accepted text and the caret position, used by TextChanged to roll
        /// back an entry that is too long.
        /// </summary>
        String programNameString = "";
        Int32 programNameStringPos;
        /// <summary>
        /// Runs before the typed text reaches the box, so it captures the text and caret that
        /// TextChanged restores if the new input pushes the name past 13 characters.
        /// </summary>
        private void textProgramName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                programNameString = ((TextBox)sender).Text;
                programNameStringPos = ((TextBox)sender).SelectionStart;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Enforces the 13-character limit on every change. Example: 13 characters with the caret
        /// at 5, plus one typed character, gives 14, so the saved 13-character text comes back with
        /// the caret at 5. Setting Text raises TextChanged again, and that nested call sees 13
        /// characters and only stores the snapshot.
        /// </summary>
        private void textProgramName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (((System.Windows.Controls.TextBox)sender).Text.Length > 13) 
                {
                    ((TextBox)sender).Text = programNameString;
                    ((TextBox)sender).Select(programNameStringPos, 0);
                }
                else
                {
                    // Kept for a paste, which raises no PreviewTextInput.
                    programNameString = ((TextBox)sender).Text;
                }
            }
            catch (Exception)
            {
                
            }

        }

        /// <summary>
        /// Last name written by changeProgrammeName; it starts empty.
        /// </summary>
        String programNameNotified = "";
    }

    /// <summary>
    /// Refresh pushes a no-op through the element's dispatcher at Render priority and blocks until
    /// it has run.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// One cached no-op delegate shared by all Refresh calls.
        /// </summary>
        private static Action EmptyDelegate = delegate() { };

        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
