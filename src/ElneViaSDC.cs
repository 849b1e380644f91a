/*
 * Connects a host application to a thermal-programming editor shown as a WPF view. The host hands
 * in the project XML through SetProjectXml, which passes it to a shared XMLComponent, reads the
 * day offset from a zone check and rebuilds program names. NodeClicked events then select a
 * ProgramInfo, and reloadConf puts a ThermoContainerView for it into the WPF container that Init
 * exposed. Save and rename notifications from XMLComponent go back to the host as ProjectModified
 * and LinkedPropertyChanged events. XMLComponent and CommonResources are shared instances that
 * this class configures and reads, so SetProjectXml must run before any NodeClicked, and Dispose
 * removes the handlers the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CalraVia.SdcComponent;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using CalraVia.SdcComponent.Interfaces;
using CalraVia.Core.Validation.ProjectsValidity;
using CalraVia.GUI.Template.v2;
using CalraVia.Core.Logging;
using CalraVia.Core.Exceptions;
using CalraVia.Core.Utilities;
using System.Windows.Controls;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// Componente che gestisce la funzionalità di controllo termico
    /// </summary>
    internal class ElneViaSDC : SDCComponent, ILocalizable, IManageProject, ILanguageChangeable
    {
        #region VAR

        /// <summary>
        /// Constructor arguments are copied here; _basePath locates the zone files and xmlPrj.xml,
        /// and _logger and _themeParser are also handed to CommonResources.
        /// </summary>
        private readonly BTThemeParser _themeParser;
        private readonly string _applicationName;
        private readonly string _language;
        private readonly string _basePath;
        private readonly string _workingFolder;
        private readonly Logger _logger;

        private Dictionary<string, ProgramInfo> programmaClick = new Dictionary<string, ProgramInfo>();
        /// <summary>
        /// Holds the last non-null document given to SetProjectXml, the same reference passed to
        /// xmlComponent.
        /// </summary>
        private System.Xml.XmlDocument XmlDoc;

        /// <summary>
        /// Both come from static Instance properties, so this component writes its logger, theme,
        /// day list and localization strings into objects it does not own.
        /// </summary>
        private XMLComponent xmlComponent = XMLComponent.Instance;
        private CommonResources commonResources = CommonResources.Instance;
        /// <summary>
        /// Set to true by a non-null document in SetProjectXml and to false by a null one;
        /// ExistsProject returns it.
        /// </summary>
        private bool prjExist;
        /// <summary>
        /// The full-week view is cached and reused across program changes, while the single-mode
        /// view is rebuilt every time.
        /// </summary>
        private ThermoContainerView allViewsContainer = null;
        private ThermoContainerView singleViewContainer = null;
        /// <summary>
        /// Null until the first NodeClicked succeeds; reloadConf and RaiseLinkedPropertyChanged
        /// both read it.
        /// </summary>
        private ProgramInfo selectedProgram = null;

        private string _xmlFilename = "";
        /// <summary>
        /// Init exposes this container as the hosted control, and reloadConf swaps the user control
        /// inside it.
        /// </summary>
        private WPFContainer myWPFControl = new WPFContainer();

        /// <summary>
        /// Holds the raw selectedNode string, even when it fails to parse.
        /// </summary>
        private string nodeID = "";

        #endregion


        #region CONSTRUCTOR

        public ElneViaSDC(string applicationName, SDCComponentConfiguration configuration, string language, string basePath, string workingFolder, bool textId, BTThemeParser themeParser, Logger logger, Core.Resources.TxtResourceManager callerResourceManager)
            : base(applicationName, configuration, language, basePath, workingFolder, textId, themeParser, logger, callerResourceManager)
        {
            // Set all fields
            _applicationName = applicationName;
            _language = language;
            _basePath = basePath;
            _workingFolder = workingFolder;
            _themeParser = themeParser;
            _logger = logger;

            _logger.Log("_applicationName = " + applicationName);
            _logger.Log("_language = " + language);
            _logger.Log("_basePath = " + basePath);
            _logger.Log("_workingFolder = " + workingFolder);

            try
            {
                // The file name is read only here and used later by SetProjectXml; if reading the
                // attribute throws, a console message is written and the exception propagates, so
                // the component is never built.
                _xmlFilename = configuration.Attributes["xmlfilename"].ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("No xmlfilename specified");
                throw;
            }
            try
            {
                // From this point on, saves and renames in the shared XML component reach the host
                // through this instance.
                xmlComponent.notifySave += new XMLComponent.NotifySaveHandler(RaiseProjectModified);
                xmlComponent.notifyChangeName += new XMLComponent.NotifyChangeNameHandler(RaiseLinkedPropertyChanged);
            }
            catch (Exception ex)
            {
                throw;
            }
            // Localization is set up before the shared dictionary is initialised, the same order
            // ChangeLanguage uses.
            Localize.Master = callerResourceManager;
            Localize.TelveRixResourceManager = ElneViaUtility.GetResourceManager(this.Language);
            Localize.TelveRixResourceManager.TextID = this.TextId;


            try
            {
                // The shared resources get the logger and theme before InitializeDictionay runs on
                // them.
                commonResources.logger = _logger;
                commonResources.themeParser = _themeParser;
                commonResources.InitializeDictionay();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion

        #region EVENT METHS

        /// <summary>
        /// Forwards a link rename from the XML component to the host. A nodeId that is not an
        /// integer is replaced by the selected program's LinkedToNode, so selectedProgram must
        /// already be set by a NodeClicked event, otherwise the access throws and the failure is
        /// logged and rethrown.
        /// </summary>
        private void RaiseLinkedPropertyChanged(object sender, string nodeId, string value)
        {
            try
            {
                Int32 i;
                if (!Int32.TryParse(nodeId, out i))
                {
                    nodeId = selectedProgram.LinkedToNode.ToString();
                }

                this.RaiseLinkedPropertyChangedEvent(nodeId, value);
            }
            catch (Exception ex)
            {
                _logger.Log("ElneViaSDC RaiseLinkedPropertyChangedEvent FAILED");
                throw;
            }
        }

        private void RaiseProjectModified(object sender, System.Xml.XmlDocument projectXML)
        {
            try
            {
                // The project XML is forwarded unchanged, tagged with this component's base Id so
                // the host knows the source.
                this.RaiseProjectModifiedEvent(this, base.Id, projectXML);
            }
            catch (Exception ex)
            {
                _logger.Log("ElneViaSDC RaiseProjectModified FAILED");
                throw;
            }
        }
        #endregion

        #region UTILITY METHS
        void CollectException(Exception ex)
        {
            // Errors are reported to the host through an event instead of being thrown.
            this.RaiseErrorCollectedEvent(this, ex);
        }

        #endregion

        #region IManageProject members

        public bool ExistsProject()
        {
            return prjExist;
        }

        /// <summary>
        /// Claims no validity item: obj is always null and the result always false, and a logging
        /// failure is ignored.
        /// </summary>
        public bool DoesManageValidityItem(CalraVia.Core.Validation.ProjectsValidity.ValidityItem vItem, out object obj)
        {
            obj = null;
            try
            {
                _logger.Log("DoesManageValidityItem : return FALSE");
            }
            catch (Exception ex)
            {
                // ignore
            }
            return false;
        }

        /// <summary>
        /// Returns null whether or not the log call fails; GetLeafDescription below follows the
        /// same pattern.
        /// </summary>
        public ProjectValidity GetCustomErrors()
        {
            try
            {
                _logger.Log("GetCustomErrors : return NULL");
            }
            catch (Exception ex)
            {
                // ignore
            }
            return null;
        }

        public Hashtable GetLeafDescription()
        {
            try
            {
                _logger.Log("GetLeafDescription : return NULL");
            }
            catch (Exception ex)
            {
                // ignore
            }
            return null;
        }

        public void SetProjectXml(XmlDocument projectXml, SetProjectXmlAction action)
        {
            _logger.Log("SetProjectXml = " + projectXml);
            // The action argument is not consulted. A null document only clears prjExist, and
            // XmlDoc and xmlComponent keep the previous project.
            if (projectXml != null)
            {
                this.prjExist = true;
                this.XmlDoc = projectXml;
                // xmlComponent gets the document first, then the zone check under _basePath sets
                // dayOffSet, and then program names and level counts are rebuilt.
                this.xmlComponent.SetProjectXML(projectXml);
                InitializeXmlFilename(_xmlFilename);
                xmlComponent.InitProgramNames();
                xmlComponent.LevelsModeUpdate(); //call that method to update the number of levels of programs.
            }
            else
            {
                this.prjExist = false;
            }
        }

        #endregion

        #region ILanguageChangeable MEMBERS

        /// <summary>
        /// Resets the resource managers to the new language and drops the cached full-week view, so
        /// reloadConf builds it again with new strings. With no program selected, only the
        /// dictionary and program names are refreshed before Redraw.
        /// </summary>
        public void ChangeLanguage(string langCode, Core.Resources.TxtResourceManager newMasterRes)
        {
            Localize.Master = newMasterRes;
            Localize.TelveRixResourceManager = ElneViaUtility.GetResourceManager(langCode);
            Localize.TelveRixResourceManager.TextID = this.TextId;

            allViewsContainer = null;

            commonResources.InitializeDictionay();
            xmlComponent.InitProgramNames();
            reloadConf();
            this.Redraw();
        }

        #endregion


        #region SDCComponent inherit MEMBERS

        /// <summary>
        /// Sets the hosted WPF control of the component
        /// </summary>
        public override void Init()
        {
            try
            {
                _logger.Log("ElneViaTest init call");
                this.TheWPFControl = myWPFControl;
            }
            catch (Exception Ex)
            {
                _logger.LogException("ElneViaSDC:Init", Ex);
                // A BTException is passed on as it is; any other exception is replaced by a
                // localized BTException, and nothing is rethrown.
                if (Ex is BTException)
                    CollectException(Ex);
                else
                    CollectException(new BTException(Localize.GetString("err.UnableInitParametersManager")));
            }
        }

        private void InitializeXmlFilename(string xmlfilename)
        {
            // The dictionary returned by CheckZones for the base path and configured file feeds
            // InitSDCConfigParam, which currently reads only dayOffset.
            InitSDCConfigParam(xmlComponent.CheckZones(_basePath, xmlfilename));
        }

        void InitSDCConfigParam(Dictionary<string, string> dict)
        {
            try
            {
                // dayOffset comes from the zone check. A missing key gives "0", and a value that
                // is not a number leaves commonResources.dayOffSet unchanged because the parse
                // exception is swallowed.
                commonResources.dayOffSet = Int32.Parse(InitValue(dict, "dayOffset", "0"));
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Any failure, such as a missing key or a null dictionary, returns defaultVal; for
        /// example, a dictionary without "dayOffset" gives "0", and dayOffSet becomes 0.
        /// </summary>
        string InitValue(Dictionary<string, string> dict, string key, string defaultVal)
        {
            try
            {
                return dict[key];
            }
            catch (Exception e)
            {
                return defaultVal;
            }
        }

        /// <summary>
        /// Nothing is drawn here; the view is built in reloadConf when a program is selected.
        /// </summary>
        public override void Draw()
        {
        }

        public override void Redraw()
        {
            base.Redraw();
        }

        public override System.Windows.Forms.UserControl TheControl
        {
            // Returns no WinForms control, because the UI is supplied through TheWPFControl in
            // Init.
            get { return null; }
        }

        #region IDisposable members

        public override void Dispose()
        {
            // Removes the two handlers added in the constructor, so the shared XML component stops
            // calling this instance.
            xmlComponent.notifySave -= new XMLComponent.NotifySaveHandler(RaiseProjectModified);
            xmlComponent.notifyChangeName -= new XMLComponent.NotifyChangeNameHandler(RaiseLinkedPropertyChanged);
        }
        #endregion

        #endregion

        #region ILocalizable members



        public void SetLocalizationString(List<string> locStrings)
        {
            // Stores the host's strings on the shared resources; GetLocalizationString does not
            // read them back and returns null.
            CommonResources.Instance.localizeList = locStrings;
        }

        public List<string> GetLocalizationString()
        {
            return null;
        }

        #endregion

        #region privat methods

        private void RaiseLinkedPropertyChangedEvent(string nodeId, string value)
        {
            // The host receives the event name LinkedPropertyChanged with the keys nodeId and
            // nodeValue.
            Dictionary<string, object> dict = new Dictionary<string, object>() { { "nodeId", nodeId }, { "nodeValue", value } };

            base.RaiseEvent("LinkedPropertyChanged", dict);
        }

        void reloadConf()
        {
            // A program whose leaf is "weekend" (any letter case) cuts the shared day list to the
            // single entry "0" before its view is built, so a list of seven day entries becomes
            // one.
            if ((selectedProgram != null) && (0 == String.Compare(selectedProgram.ProgramLeaf, "weekend", true)))
            {
                CommonResources.Instance.dayList.Clear();
                CommonResources.Instance.dayList.Add("0");
            }
            if (selectedProgram != null)
            {
                // A ViewMode outside the listed values leaves the current view in the container
                // unchanged.
                switch (selectedProgram.ViewMode)
                {
                    // The full-week container is built once and then reconfigured in place;
                    // ChangeLanguage sets allViewsContainer to null so the next call builds it again
                    // with the new strings.
                    case "allViews":
                        if (allViewsContainer == null)
                        {
                            // The full-week view is built with the shared external window from
                            // CommonResources and reconfigured in place later on.
                            allViewsContainer = new ThermoContainerView(xmlComponent.getProfileInfo(selectedProgram), selectedProgram, CommonResources.theExternalWindow);
                        }
                        else
                        {
                            allViewsContainer.ChangeConfiguration(xmlComponent.getProfileInfo(selectedProgram), selectedProgram);
                        }
                        myWPFControl.setUserControl(allViewsContainer);                  
                        break;
                    case "Days":
                    case "Zones":
                    case "days/zones":
                    case "zones/days":
                            // Each of the four single modes builds a new container, replacing the
                            // previous singleViewContainer.
                            singleViewContainer = new ThermoContainerView(xmlComponent.getProfileInfo(selectedProgram), selectedProgram, CommonResources.theExternalWindow);
                            myWPFControl.setUserControl(singleViewContainer);
                        break;
                }
            }
        }

        #endregion


        #region ISDCComponentEventManager MEMBERS

        /// <summary>
        /// Manage every tipe of input request by parent application
        /// <para>in this SDC the events are :
        /// <list type="">
        /// <item><term>NodeClicked</term>
        /// Analyze the xml nodes and set the the current node's datatemplate </item>
        /// </list>
        /// </para>
        /// </summary>
        /// <param name="eventType">the type of the SDC component event to manage</param>	
        /// <param name="parameters">the event parameters</param>	
        public override object ManageEvent(string eventType, Dictionary<string, object> parameters)
        {
            // Every event, handled or not, is passed on to base.ManageEvent, and its return value
            // is returned.
            base.Logger.Log("ManageEvent call " + eventType);

            switch (eventType)
            {
                case "NodeClicked":
                    // The project document is written to xmlPrj.xml under the base path before the
                    // new node is read, so edits made under the previous program are on disk
                    // before selectedProgram changes.
                    xmlComponent.saveDocProject(_basePath + @"\xmlPrj.xml");
                    // A missing selectedNode key or a value that is not a string throws here,
                    // outside the try, so the exception leaves ManageEvent.
                    nodeID = (string)parameters["selectedNode"];
                    try
                    {
                        // selectedNode must be an integer string. On a parse or lookup failure the
                        // exception is only logged, selectedProgram keeps its previous value and the
                        // view is not rebuilt.
                        selectedProgram = xmlComponent.getProgramInfo(Int32.Parse(nodeID));
                        // The shared dictionary is rebuilt on each program change, before
                        // reloadConf may trim the day list for a weekend program.
                        CommonResources.Instance.InitializeDictionay();

                        // These log calls read selectedProgram, so they run only after the lookup
                        // has succeeded.
                        _logger.Log(Localize.GetString("changeProgram") + selectedProgram.ViewMode);
                        _logger.Log(Localize.GetString("changeView") + selectedProgram.DefaultView);

                        reloadConf();

                    }
                    catch (Exception Ex)
                    {
                        _logger.LogException("ElneViaSDC:ManageEvent", Ex);                        
                    }
                    break;
            }

            return base.ManageEvent(eventType, parameters);
        }

        #endregion
    }
}
