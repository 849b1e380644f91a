using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;
using CalraVia.Core.Logging;
using CalraVia.Core.Resources;
using CalraVia.GUI.Template.v2;
using CalraVia.SdcComponent;
using CalraVia.SdcComponent.Interfaces;

namespace CalraVia.TelveRix.Example
{
    /// <summary>
    /// Does the host's part: loads the component, hands it the sample project, shows its WPF
    /// control beside the list of program nodes and writes the project back when it changes.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string projectPath = Path.Combine(basePath, "project.xml");

            // One list entry per program node; ids holds the node id of each entry.
            List<string> ids = new List<string>();
            ListBox list = new ListBox();
            list.Dock = DockStyle.Left;
            list.Width = 200;
            XmlDocument programs = new XmlDocument();
            programs.Load(Path.Combine(basePath, "ElneViaProgram.xml"));
            foreach (XmlElement program in programs.SelectNodes("/general-parameters/nodes/node/program"))
            {
                ids.Add(((XmlElement)program.ParentNode).GetAttribute("id"));
                list.Items.Add(program.GetAttribute("programLeaf") + " " + program.GetAttribute("programType") + "/" + program.GetAttribute("programNumber"));
            }

            // The class is internal: hosts load components by name.
            SDCComponentConfiguration configuration = new SDCComponentConfiguration();
            configuration.Attributes["xmlfilename"] = "ElneViaProgram.xml";
            Type type = Assembly.Load("TelveRix").GetType("CalraVia.TelveRix.ElneViaSDC", true);
            SDCComponent component = (SDCComponent)Activator.CreateInstance(type, "TelveRix", configuration, "en", basePath, basePath, false,
                new BTThemeParser(), new Logger(), new TxtResourceManager());

            component.ProjectModified += (sender, id, projectXml) => projectXml.Save(projectPath);
            component.EventRaised += (eventName, parameters) =>
            {
                if (eventName == "LinkedPropertyChanged")
                    list.Items[ids.IndexOf((string)parameters["nodeId"])] = (string)parameters["nodeValue"];
            };

            XmlDocument project = new XmlDocument();
            project.Load(projectPath);
            component.Init();
            ((IManageProject)component).SetProjectXml(project, SetProjectXmlAction.Open);

            // Renaming the selected entry selects it again; only a newly picked node is sent.
            string shownId = null;
            list.SelectedIndexChanged += (sender, e) =>
            {
                if (list.SelectedIndex < 0 || ids[list.SelectedIndex] == shownId)
                    return;
                shownId = ids[list.SelectedIndex];
                component.ManageEvent("NodeClicked", new Dictionary<string, object> { { "selectedNode", shownId } });
            };

            // The host's language choice, beside the program list.
            ComboBox language = new ComboBox();
            language.Dock = DockStyle.Top;
            language.DropDownStyle = ComboBoxStyle.DropDownList;
            language.Items.AddRange(new object[] { "en", "it" });
            language.SelectedIndex = 0;
            language.SelectedIndexChanged += (sender, e) =>
                ((ILanguageChangeable)component).ChangeLanguage((string)language.SelectedItem, new TxtResourceManager());

            ElementHost host = new ElementHost();
            host.Dock = DockStyle.Fill;
            host.Child = component.TheWPFControl;
            Form form = new Form();
            form.Text = "TelveRix example";
            form.Size = new System.Drawing.Size(1100, 700);
            form.Controls.Add(host);
            form.Controls.Add(language);
            form.Controls.Add(list);
            Application.Run(form);
        }
    }
}
