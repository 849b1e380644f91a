/*
 * Tests that build small thermostat projects in memory as XmlDocuments, open them through the
 * shared component against the shipped program description, and then check both the objects the
 * component returns and the XML it edits in place. String helpers build programs, profiles and
 * whole projects. Segments, whether read from memory or from XML, are turned into the same
 * "untilTime=temp" text so that the two can be compared directly. Event handlers count save
 * requests and collect rename notifications, and tests reset these after opening because opening
 * can itself ask for a save. One test swaps private fields through reflection, and another checks
 * the localization files against keys found in the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using CalraVia.Controls.ThermoProfile;
using CalraVia.TelveRix;
using Xunit;

namespace TelveRix.Tests
{
    /// <summary>
    /// XMLComponent is one instance per process: every test opens its own project in the order that
    /// ElneViaSDC.SetProjectXml and ManageEvent("NodeClicked") use, and the tests of this one class
    /// run in sequence.
    /// </summary>
    public class XMLComponentTests : IDisposable
    {
        /// <summary>
        /// The process id keeps test runs in separate processes from sharing one temporary folder.
        /// </summary>
        private static readonly string root = Path.Combine(Path.GetTempPath(), "telverix-tests-" + Environment.ProcessId);
        // CheckZones opens basePath + "\\" + file: on Linux one file of root with a backslash in its name.
        private static readonly string basePath = Path.Combine(root, "base");

        /// <summary>
        /// Every test class instance gets the same singleton, so state such as the running profile
        /// and the parsed description carries over from one test to the next.
        /// </summary>
        private readonly XMLComponent xp = XMLComponent.Instance;
        /// <summary>
        /// Holds "nodeId=value" entries from notifyChangeName, in the order they are raised.
        /// </summary>
        private readonly List<string> names = new List<string>();
        /// <summary>
        /// Counts notifySave raises. Tests set it to 0 after Open when only the later call should
        /// be counted.
        /// </summary>
        private int saves;

        static XMLComponentTests()
        {
            Directory.CreateDirectory(basePath);
            // The target is built with a backslash, as CheckZones builds it, so the copy lands
            // where the component looks on Windows and on Linux alike. Overwriting lets a rerun
            // under the same process id succeed.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ElneViaProgram.xml"), basePath + "\\ElneViaProgram.xml", true);
        }

        public XMLComponentTests()
        {
            // xUnit creates a new instance for each test, so the handlers are added here and taken
            // off in Dispose. Without that, handlers from earlier tests would stay on the
            // singleton and count again.
            xp.notifySave += OnSave;
            xp.notifyChangeName += OnChangeName;
        }

        public void Dispose()
        {
            xp.notifySave -= OnSave;
            xp.notifyChangeName -= OnChangeName;
        }

        private void OnSave(object sender, XmlDocument project)
        {
            saves++;
        }

        private void OnChangeName(object sender, string nodeId, string value)
        {
            names.Add(nodeId + "=" + value);
        }

        private static string Program(string leaf, int type, int number, string profiles)
        {
            // prof_id is type * 4 + number. For example, weekly type 1 number 2 gets prof_id 6,
            // and weekend type 0 number 1 gets prof_id 1.
            return string.Format("<{0} type='{1}' progrNumber='{2}'><descr>{0} {1}/{2}</descr><prof_id>{3}</prof_id>{4}</{0}>",
                leaf, type, number, type * 4 + number, profiles);
        }

        private static string Profile(int day, string zone, params string[] segments)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<profile day='{0}' zone='{1}'>", day, zone);
            foreach (string segment in segments)
            {
                // A segment is written "HH:MM=temp", for example "07:00=2". Segments are written
                // in the order given, so a test can hand over unsorted or out-of-range times.
                string[] parts = segment.Split('=');
                sb.AppendFormat("<var><untilTime>{0}</untilTime><t>{1}</t></var>", parts[0], parts[1]);
            }
            return sb.Append("</profile>").ToString();
        }

        /// <summary>
        /// Two zones and the eight programs; profiles go to weekly type 0 number 1.
        /// </summary>
        private static XmlDocument Project(string weeklyProfiles, string otherProgram = "")
        {
            string zones = "<item id='1'><descr>Living</descr><address>1/1/1</address><loadTypes><heating_load>1</heating_load></loadTypes></item>"
                         + "<item id='2'><descr>Night</descr><address>1/1/2</address><loadTypes><heating_load>1</heating_load></loadTypes></item>";
            string programs = "";
            // Gives eight programs in node order: node ids 1–3 are weekly type 0, 4 is weekend
            // type 0, 5–7 are weekly type 1, and 8 is weekend type 1.
            for (int type = 0; type < 2; type++)
            {
                for (int number = 1; number <= 3; number++)
                    programs += Program("weekly", type, number, type == 0 && number == 1 ? weeklyProfiles : "");
                programs += Program("weekend", type, 1, "");
            }
            XmlDocument doc = new XmlDocument();
            // levels_mode 3 is what gives zones with heating_load 1 a HeatingLoad of 3 in the
            // program test. Without it, HeatingLoad is 0.
            doc.LoadXml("<project><functions><thermo><levels_mode>3</levels_mode><thermo_zones>" + zones
                + "</thermo_zones><programmation><programs>" + programs + otherProgram
                + "</programs></programmation></thermo></functions></project>");
            return doc;
        }

        private Dictionary<string, string> Open(XmlDocument project)
        {
            xp.SetProjectXML(project);
            // Returns the general parameters that CheckZones reads from the description, such as
            // dayOffset.
            Dictionary<string, string> parameters = xp.CheckZones(basePath, "ElneViaProgram.xml");
            xp.InitProgramNames();
            xp.LevelsModeUpdate();
            return parameters;
        }

        private ProfileInfo OpenProgram(int node)
        {
            // Opening a program through these two calls also makes it the component's running
            // profile, which getRunningProfile then returns.
            return xp.getProfileInfo(xp.getProgramInfo(node));
        }

        private static ProfileObject Segment(int hour, int minute, int temp)
        {
            return new ProfileObject { hour = hour, minute = minute, temp = temp };
        }

        private static string Times(ProfileObject[] segments)
        {
            // Produces text such as "07:00=2 24:00=1", the same form as the XML overload, so
            // in-memory and written profiles compare as plain strings.
            return string.Join(" ", segments.Select(s => s.GetUntilTimeString() + "=" + s.temp));
        }

        private static string Times(XmlNode program, int day, string zone)
        {
            // Takes the segments of one day and zone in document order, so the result also shows
            // whether they were sorted.
            return string.Join(" ", program.SelectNodes(string.Format("profile[@day='{0}' and @zone='{1}']/var", day, zone))
                .Cast<XmlNode>().Select(v => v["untilTime"].InnerText + "=" + v["t"].InnerText));
        }

        private static string TestFolder([CallerFilePath] string testFile = "")
        {
            // CallerFilePath fills in the source file's compile-time path, so the src folder is
            // found beside the test sources and not beside the build output.
            return Path.GetDirectoryName(testFile);
        }

        private static XmlNode Weekly(XmlDocument doc, int type, int number)
        {
            return doc.SelectSingleNode(string.Format("//weekly[@type='{0}' and @progrNumber='{1}']", type, number));
        }

        [Fact]
        public void OpeningAProjectRepairsItsProfilesAndAsksForASave()
        {
            // Zone 9 does not exist, day 1 has a 22:00 segment after 24:00, the day 0 profile of
            // zone 1 comes last, and most days are missing.
            XmlDocument doc = Project(Profile(0, "2", "24:00=1") + Profile(0, "9", "24:00=2")
                + Profile(1, "1", "08:00=1", "24:00=2", "22:00=3") + Profile(0, "1", "07:00=2", "24:00=1"));

            Dictionary<string, string> parameters = Open(doc);

            Assert.Equal("0", parameters["dayOffset"]);
            Assert.Equal(1, saves);
            XmlNode weekly = Weekly(doc, 0, 1);
            // The repair must leave descr and prof_id ahead of the profiles.
            Assert.Equal(new[] { "descr", "prof_id" }, new[] { weekly.ChildNodes[0].Name, weekly.ChildNodes[1].Name });
            string[] order = weekly.SelectNodes("profile").Cast<XmlNode>()
                .Select(p => p.Attributes["zone"].Value + "/" + p.Attributes["day"].Value).ToArray();
            // Profiles are expected to be grouped by zone and then by day. For example, i = 8
            // gives "2/1". The count of 14 also shows that the zone 9 profile was dropped.
            Assert.Equal(Enumerable.Range(0, 14).Select(i => (i / 7 + 1) + "/" + i % 7), order);
            Assert.Equal("07:00=2 24:00=1", Times(weekly, 0, "1"));
            // The segment that comes after 24:00 is expected to be gone.
            Assert.Equal("08:00=1 24:00=2", Times(weekly, 1, "1"));
            // A missing day is expected to be filled with a single 24:00 segment at temperature 0.
            Assert.Equal("24:00=0", Times(weekly, 3, "2"));
            // A weekend program has one day per zone, so two zones give two profiles.
            Assert.Equal(2, doc.SelectNodes("//weekend[@type='1']/profile").Count);

            // The repaired project is whole: opening it again changes nothing.
            Open(doc);
            // No second save is expected, because the project is already whole.
            Assert.Equal(1, saves);
        }

        [Fact]
        public void AnUnknownProgramElementFailsTheOpening()
        {
            // Only SetProjectXML runs, since the exception is expected from CheckZones, before the
            // program names are set up.
            xp.SetProjectXML(Project("", "<monthly type='0' progrNumber='1'><descr>m</descr><prof_id>9</prof_id></monthly>"));

            Assert.Throws<XMLComponentException>(() => xp.CheckZones(basePath, "ElneViaProgram.xml"));
        }

        [Fact]
        public void ProgramNamesAreSentForRenamableProgramsOnly()
        {
            XmlDocument doc = Project("");
            // A name with a brace is sent like any other, and the programs after it too.
            Weekly(doc, 0, 3)["descr"].InnerText = "Office {1}";
            Open(doc);

            // Nodes 4 and 8, the weekend programs, are missing because they do not allow renaming.
            Assert.Equal(new[] { "1=weekly 0/1", "2=weekly 0/2", "3=Office {1}", "5=weekly 1/1", "6=weekly 1/2", "7=weekly 1/3" }, names);
        }

        [Fact]
        public void ProgramInfoComesFromTheProgramDescription()
        {
            Open(Project(""));

            ProgramInfo weekly = xp.getProgramInfo(2);
            Assert.Equal(new object[] { "allViews", "Days", "programs", "weekly", 0, 2, true, 2, "catWeeklyHeating", "catWeeklyHeatingCom" },
                new object[] { weekly.ViewMode, weekly.DefaultView, weekly.ParentLeaf, weekly.ProgramLeaf, weekly.ProgramType,
                    weekly.ProgramNumber, weekly.AllowedChangeName, weekly.LinkedToNode, weekly.CategoryTag, weekly.CategoryTagCom });
            ProgramInfo weekend = xp.getProgramInfo(8);
            Assert.Equal(new object[] { "Days", null, "weekend", 1, 1, false, "catWeekendCooling" },
                new object[] { weekend.ViewMode, weekend.DefaultView, weekend.ProgramLeaf, weekend.ProgramType,
                    weekend.ProgramNumber, weekend.AllowedChangeName, weekend.CategoryTag });
            // A node id that the description does not contain is expected to throw.
            Assert.Throws<XMLComponentException>(() => xp.getProgramInfo(99));
        }

        [Fact]
        public void AWeekendWithoutNumberIsOneAndAMissingCategoryFails()
        {
            // The description is parsed once per process: swap in another one, then put the shipped one back.
            FieldInfo document = typeof(XMLComponent).GetField("xmlPathElneVia", BindingFlags.NonPublic | BindingFlags.Instance);
            // The navigator is saved and restored along with the document, because parsing another
            // description replaces it as well.
            FieldInfo navigator = typeof(XMLComponent).GetField("navElneVia", BindingFlags.NonPublic | BindingFlags.Instance);
            object shippedDocument = document.GetValue(xp);
            object shippedNavigator = navigator.GetValue(xp);
            // {0} is the node and program id, and {1} is idCat. Only category 2 is defined, so
            // node 1 resolves and node 2 (idCat 5) does not. programNumber is left out on purpose.
            string node = "<node id='{0}'><style><view mode='Days' /></style><program id='{0}' idCat='{1}' parentLeaf='programs' programLeaf='weekend' programType='1'"
                + " allowedChangeName='false' /><zones leaf='project/functions/thermo/thermo_zones' /><categories><category id='2' tag='t' tagCom='c' /></categories></node>";
            File.WriteAllText(basePath + "\\other.xml", "<general-parameters conf-xml='xmlPrj.xml' levels-mode='/project/functions/thermo/levels_mode' dayOffset='1'><nodes>"
                + string.Format(node, 1, 2) + string.Format(node, 2, 5) + "</nodes></general-parameters>");
            try
            {
                // Clearing the parsed document makes CheckZones parse other.xml in place of the
                // description it already holds.
                document.SetValue(xp, null);
                xp.SetProjectXML(Project(""));

                // The dayOffset of 1 shows that the parameters come from other.xml.
                Assert.Equal("1", xp.CheckZones(basePath, "other.xml")["dayOffset"]);
                // A weekend without programNumber is expected to get number 1.
                Assert.Equal(1, xp.getProgramInfo(1).ProgramNumber);
                Assert.Throws<XMLComponentException>(() => xp.getProgramInfo(2));
            }
            finally
            {
                // Restoring in finally keeps later tests on the shipped description even when an
                // assertion here fails.
                document.SetValue(xp, shippedDocument);
                navigator.SetValue(xp, shippedNavigator);
            }
        }

        [Fact]
        public void OpeningAProgramReadsZonesLevelsAndProfiles()
        {
            XmlDocument doc = Project(Profile(0, "1", "07:00=2", "24:00=1"));
            Open(doc);

            ProfileInfo info = OpenProgram(1);

            Assert.Same(info, xp.getRunningProfile());
            Assert.Equal("weekly 0/1", info.programDesc);
            // The zone keys are the item ids, in project order.
            Assert.Equal(new[] { "1", "2" }, info.zoneDictionary.Keys);
            Assert.Equal(new object[] { "Living", "1/1/1", 3 }, new object[] { info.zoneDictionary["1"].Desc, info.zoneDictionary["1"].Address, info.zoneDictionary["1"].HeatingLoad });
            // Weekly programs hold seven days per zone.
            Assert.Equal(new[] { 7, 7 }, info.profiles.Values.Select(days => days.Length));
            Assert.Equal("07:00=2 24:00=1", Times(info.profiles["1"][0]));
            // Zone 2 had no profiles, so the repair on opening gives each of its days the 24:00=0
            // default.
            Assert.Equal("24:00=0", Times(info.profiles["2"][6]));
            // Node 4 is the type 0 weekend, which holds a single day per zone.
            Assert.Single(OpenProgram(4).profiles["2"]);

            // A project without the levels mode has zones without levels.
            XmlNode levels = doc.SelectSingleNode("//levels_mode");
            levels.ParentNode.RemoveChild(levels);
            // Reopening reads the levels setting again from the changed document.
            Open(doc);
            Assert.Equal(0, OpenProgram(1).zoneDictionary["2"].HeatingLoad);
        }

        [Fact]
        public void SetProfileWritesEachDayInTimeOrder()
        {
            XmlDocument doc = Project("");
            Open(doc);
            ProfileInfo info = OpenProgram(1);
            // Opening Project("") already asked for a save while repairing the empty profiles, so
            // the count restarts here.
            saves = 0;

            // The segments are unsorted on purpose, and setProfile is expected to write them by
            // time.
            info.setNewDayProfile("2", 4, new[] { Segment(24, 0, 1), Segment(6, 30, 3), Segment(12, 0, 2) });
            xp.setProfile(info);

            XmlNode weekly = Weekly(doc, 0, 1);
            Assert.Equal("06:30=3 12:00=2 24:00=1", Times(weekly, 4, "2"));
            // Only the given zone and day change; zone 1 on the same day keeps its default.
            Assert.Equal("24:00=0", Times(weekly, 4, "1"));
            Assert.Equal(new[] { "weekly 0/1", "1" }, new[] { weekly["descr"].InnerText, weekly["prof_id"].InnerText });
            Assert.Equal(14, weekly.SelectNodes("profile").Count);
            Assert.Equal(1, saves);
        }

        [Fact]
        public void CopyProfileObjectToReplacesOneProfileAndReloadsTheRunningProfile()
        {
            XmlDocument doc = Project("");
            Open(doc);
            ProfileInfo info = OpenProgram(1);
            saves = 0;

            // The segments go into day 5 of zone 1 of the running program's key. With the last
            // argument false, the test expects no save request.
            xp.copyProfileObjectTo(new[] { Segment(24, 0, 2), Segment(8, 0, 1) }, info.getProfileKey(), 5, "1", false);

            Assert.Equal("08:00=1 24:00=2", Times(Weekly(doc, 0, 1), 5, "1"));
            ProfileInfo running = xp.getRunningProfile();
            // The running profile is expected to be read again into a new object, not updated in
            // place.
            Assert.NotSame(info, running);
            Assert.Equal("08:00=1 24:00=2", Times(running.profiles["1"][5]));
            Assert.Equal("24:00=0", Times(running.profiles["1"][4]));
            Assert.Equal(0, saves);
        }

        [Fact]
        public void CopyRunningProfileToCopiesEveryProfileIntoAnotherProgram()
        {
            XmlDocument doc = Project(Profile(0, "1", "07:00=2", "24:00=1"));
            Open(doc);
            OpenProgram(1);
            saves = 0;
            // getProfilesDescr maps profile keys to program descriptions. The key of the target is
            // found through its description, "weekly 0/2".
            string target = xp.getProfilesDescr().Single(d => d.Value == "weekly 0/2").Key;

            xp.copyRunningProfileTo(target, true);

            XmlNode copy = Weekly(doc, 0, 2);
            // The target keeps its own descr and prof_id; only the profiles are copied.
            Assert.Equal(new[] { "weekly 0/2", "2" }, new[] { copy["descr"].InnerText, copy["prof_id"].InnerText });
            Assert.Equal(14, copy.SelectNodes("profile").Count);
            Assert.Equal("07:00=2 24:00=1", Times(copy, 0, "1"));
            Assert.Equal(1, saves);
        }

        [Fact]
        public void RenamingTheRunningProgramUpdatesTheProjectAndTellsTheHost()
        {
            XmlDocument doc = Project("");
            Open(doc);
            OpenProgram(2);
            saves = 0;
            // Clearing the list leaves only the notification from the rename.
            names.Clear();

            xp.setRunningProfileProgramName("Office");

            Assert.Equal("Office", Weekly(doc, 0, 2)["descr"].InnerText);
            // The description map is expected to follow the rename under the same key.
            Assert.Equal("Office", xp.getProfilesDescr()["2:weekly:0:2"]);
            Assert.Equal("Office", xp.getRunningProfile().programDesc);
            Assert.Equal(1, saves);
            Assert.Equal(new[] { "nodeID=Office" }, names);
        }

        [Fact]
        public void ProfileKeysIgnoreTheVersionCode()
        {
            ProfileInfo info = new ProfileInfo { programLeaf = "weekly", programType = 1, programNumber = 3 };

            // The first field of a generated key is 0, and the comparison skips that field. So
            // "7:weekly:1:3" matches, while a different type does not.
            Assert.Equal("0:weekly:1:3", info.getProfileKey());
            Assert.True(info.isProfileKeyEqualsTo("7:weekly:1:3"));
            Assert.False(info.isProfileKeyEqualsTo("7:weekly:0:3"));
        }

        [Fact]
        public void EveryStringsFileHoldsEveryKeyThatTheComponentAsksFor()
        {
            string src = Path.Combine(TestFolder(), "..", "src");
            string[] files = Directory.GetFiles(src, "TelveRix.strings.*.txt");
            // Only string literals passed directly to Localize.GetString are found, so keys built
            // at run time are not checked.
            IEnumerable<string> asked = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "Localize\\.GetString\\(\"([^\"]+)\"").Select(m => m.Groups[1].Value));
            XmlDocument description = new XmlDocument();
            description.Load(Path.Combine(src, "ElneViaProgram.xml"));
            // Category tags from the description are looked up through the strings files as well,
            // so they are checked with the keys from the source.
            IEnumerable<string> tags = description.SelectNodes("//category/@tag | //category/@tagCom").Cast<XmlNode>().Select(a => a.Value);

            // Guards against the search finding no files, which would let the loop pass without
            // checking anything.
            Assert.Contains(Path.Combine(src, "TelveRix.strings.it.txt"), files);
            foreach (string file in files)
            {
                // The copy beside the assembly, as the component loads it.
                HashSet<string> keys = new HashSet<string>(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, Path.GetFileName(file)))
                    .Where(line => line.Contains('=')).Select(line => line.Substring(0, line.IndexOf('='))));
                // A key is the text before the first '=', and lines without '=' are skipped. Each
                // missing key is reported once per file, prefixed with that file's name.
                Assert.Empty(asked.Concat(tags).Where(key => !keys.Contains(key)).Select(key => Path.GetFileName(file) + ": " + key).Distinct());
            }
        }
    }
}
