// Stand-in for the host framework's CalraVia.SdcComponent: the base class and interfaces of the
// "SDC components" that the host program loads. It raises its events for a host to subscribe to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using CalraVia.Core.Logging;
using CalraVia.Core.Resources;
using CalraVia.Core.Validation.ProjectsValidity;
using CalraVia.GUI.Template.v2;

namespace CalraVia.SdcComponent
{
    public class SDCComponentConfiguration
    {
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
    }

    public abstract class SDCComponent : IDisposable
    {
        public event Action<object, string, XmlDocument> ProjectModified;
        public event Action<object, Exception> ErrorCollected;
        public event Action<string, Dictionary<string, object>> EventRaised;

        protected SDCComponent(string applicationName, SDCComponentConfiguration configuration, string language, string basePath, string workingFolder, bool textId, BTThemeParser themeParser, Logger logger, TxtResourceManager callerResourceManager)
        {
            Id = applicationName;
            Language = language;
            TextId = textId;
            Logger = logger;
        }

        public string Id { get; private set; }
        public string Language { get; private set; }
        public bool TextId { get; private set; }
        public Logger Logger { get; private set; }
        public System.Windows.Controls.UserControl TheWPFControl { get; set; }

        public virtual void Init()
        {
        }

        public virtual void Draw()
        {
        }

        public virtual void Redraw()
        {
        }

        public virtual System.Windows.Forms.UserControl TheControl
        {
            get { return null; }
        }

        public virtual void Dispose()
        {
        }

        public virtual object ManageEvent(string eventType, Dictionary<string, object> parameters)
        {
            return null;
        }

        protected void RaiseProjectModifiedEvent(object sender, string id, XmlDocument projectXml)
        {
            if (ProjectModified != null)
                ProjectModified(sender, id, projectXml);
        }

        protected void RaiseErrorCollectedEvent(object sender, Exception ex)
        {
            if (ErrorCollected != null)
                ErrorCollected(sender, ex);
        }

        protected void RaiseEvent(string eventName, Dictionary<string, object> parameters)
        {
            if (EventRaised != null)
                EventRaised(eventName, parameters);
        }
    }
}

namespace CalraVia.SdcComponent.Interfaces
{
    public enum SetProjectXmlAction
    {
        Open
    }

    public interface ILocalizable
    {
        void SetLocalizationString(List<string> locStrings);
        List<string> GetLocalizationString();
    }

    public interface IManageProject
    {
        bool ExistsProject();
        bool DoesManageValidityItem(ValidityItem vItem, out object obj);
        ProjectValidity GetCustomErrors();
        Hashtable GetLeafDescription();
        void SetProjectXml(XmlDocument projectXml, SetProjectXmlAction action);
    }

    public interface ILanguageChangeable
    {
        void ChangeLanguage(string langCode, TxtResourceManager newMasterRes);
    }
}
