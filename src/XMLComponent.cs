/*
 * Keeps a project document of weekly and weekend temperature programs in step with a
 * program-definition document, and converts between the project's XML and in-memory profile
 * objects through one shared instance. SetProjectXML must supply the project first. CheckZones
 * then loads the definition once, reads its general parameters and zone path, and repairs every
 * program in the project, raising notifySave when nodes were added or removed. getProgramInfo
 * reads one definition node, and getProfileInfo turns the matching project program into per-zone,
 * per-day ProfileObject arrays and records it as the running profile. setProfile,
 * copyRunningProfileTo and copyProfileObjectTo write edits back into that same document, so the
 * order of calls matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using CalraVia.Controls.ThermoProfile;
using System.Text;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// Descrizione di riepilogo per XMLComponent.
    /// </summary>
    public sealed class XMLComponent
    {
        /// <summary>
        /// Raised with the whole project document after this class edits it; write-back methods
        /// raise it always or according to their notify flag, and notifySaveToFramework raises it
        /// on demand.
        /// </summary>
        public delegate void NotifySaveHandler(object sender, XmlDocument projectXML);
        public event NotifySaveHandler notifySave;
        /// <summary>
        /// Raised with a linkedToNode value and a program description, from InitProgramNames for
        /// renamable programs and from setRunningProfileProgramName.
        /// </summary>
        public delegate void NotifyChangeNameHandler(object sender, string nodeId, string value);
        public event NotifyChangeNameHandler notifyChangeName;

        // verifica le settimane programmabili
        private const string progrNumberSequenceWeekly = "123";
        /// <summary>
        /// Expected concatenation of progrNumber values for the single weekend program of each
        /// type; CheckGlobalValidity compares the collected strings with it, and with "123" for the
        /// weekly programs.
        /// </summary>
        private const string progrNumberSequenceWeekend = "1";

        // Formato del chiave dell'oggetto "profilesDesc"
        private const string profilesDescKeyFormat = "{0}:{1}:{2}:{3}";
        /// <summary>
        /// Splits profilesDesc keys: index 1 is the program element name, 2 its type and 3 its
        /// progrNumber, e.g. "5:weekly:1:2" gives "5", "weekly", "1", "2".
        /// </summary>
        public const char profilesDescKeySeparator = ':';

       
        // variabili di stato
        private bool autosave = true;

        // proprietà
        private string basePath;
        /// <summary>
        /// Project file name from the conf-xml attribute; getProfileInfo saves the project to
        /// basePath plus this value.
        /// </summary>
        private string filePathProject;
        /// <summary>
        /// XPath read from the levels-mode attribute and evaluated against the project document to
        /// fill fileValueLevelsMode.
        /// </summary>
        private string filePathLevelsMode;
        /// <summary>
        /// Levels-mode text read from the project, or "0" when that lookup fails; getProfileInfo
        /// parses it into each zone's HeatingLoad.
        /// </summary>
        private string fileValueLevelsMode;

        // variabili di lavoro
        private XPathDocument xmlPathElneVia;
        /// <summary>
        /// Navigator over the cached definition; it stays null until CheckZones succeeds, and
        /// InitProgramNames and getProgramInfo depend on it.
        /// </summary>
        private XPathNavigator navElneVia;
        /// <summary>
        /// Held by reference, so every edit made here is visible to the caller and to notifySave
        /// handlers.
        /// </summary>
        private XmlDocument docProject;
        /// <summary>
        /// Project zone ids mapped to per-day counters; values stay null until initWeeklyArray or
        /// initWeekendArray gives each zone a fresh array for the program being checked.
        /// </summary>
        private Dictionary<string, int[]> zonesList = new Dictionary<string, int[]>();
        /// <summary>
        /// Descriptions keyed "position:element:type:progrNumber", rebuilt by each ManageProjectXML
        /// pass and updated by setRunningProfileProgramName.
        /// </summary>
        private Dictionary<string, string> profilesDesc = new Dictionary<string, string>();
        /// <summary>
        /// Set by getProfileInfo or setProfile; setRunningProfileProgramName, copyRunningProfileTo
        /// and the refresh in copyProfileObjectTo read it, so one of the first two must run before
        /// them.
        /// </summary>
        private ProfileInfo runningProfile;

        // Variabili di controllo
        private int countWeeklyType0, countWeeklyType1;
        /// <summary>
        /// progrNumber values joined in document order per type, e.g. weekly type 0 programs
        /// numbered 1, 2, 3 give "123".
        /// </summary>
        private string countWeeklyProgrNumber0, countWeeklyProgrNumber1;
        private int countWeekendType0, countWeekendType1;
        private string countWeekendProgrNumber0, countWeekendProgrNumber1;
        /// <summary>
        /// Set when a check adds or removes nodes; ManageProjectXML raises notifySave once at the
        /// end if a handler exists, then clears it.
        /// </summary>
        private bool notifyEvent;

        /// <summary>
        /// Private, so the only instance is the one built in Nested.
        /// </summary>
        private XMLComponent()
        {
        }

        /// <summary>
        /// Every caller gets the same object, created the first time this getter touches Nested.
        /// </summary>
        public static XMLComponent Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        private class Nested
        {
            /// <summary>
            /// An explicit static constructor stops the runtime from running the field initializer
            /// early, so the instance is built on first access to Nested.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly XMLComponent instance = new XMLComponent();
        }

        /// <summary>
        /// Must run before CheckZones, whose project checks throw without a document; a null
        /// argument is logged and rejected, leaving the current document in place.
        /// </summary>
        public void SetProjectXML(XmlDocument xmlDocProject)
        {
            if (xmlDocProject == null)
            {
                CommonResources.Instance.logger.Log("XmlDocument is null");
                throw new XMLComponentException("XmlDocument is null");
            }


            docProject = xmlDocProject;
        }

        public Dictionary<string, string> CheckZones(string _basePath, string elneViaProgramPath)
        {
            try
            {
                // A backslash is appended, so basePath joins directly with file names, e.g. "base"
                // and "prog.xml" give "base\prog.xml".
                basePath = _basePath + "\\";
                // The definition is parsed only on the first successful call; later calls reuse it
                // even when elneViaProgramPath differs, but they still rerun the zone and project
                // checks.
                if (xmlPathElneVia == null)
                    {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    readerSettings.DtdProcessing = DtdProcessing.Parse;
                    // DTDs are parsed, while the null resolver keeps the reader from fetching any
                    // external resource they reference.
                    readerSettings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(basePath + elneViaProgramPath, readerSettings))
                    {
                        xmlPathElneVia = new XPathDocument(reader);
                    }
                    navElneVia = xmlPathElneVia.CreateNavigator();
                }

                return FindZoneList(navElneVia);
            }
            catch(XmlException e)
            {
                // XmlExceptions, including the ones FindZoneList and ManageProjectXML throw for
                // structural problems, are logged and wrapped here; other failures take the next
                // branch, which uses a different message.
                CommonResources.Instance.logger.Log("Error parsing document: ", e);
                throw new XMLComponentException("Error parsing document: ", e);
            }
            catch(Exception e)
            {
                CommonResources.Instance.logger.Log("Exception when parsing document: ", e);
                throw new XMLComponentException("Exception when parsing document: ", e);
            }
        }

        public void InitProgramNames()
        {
            // Does nothing until CheckZones has loaded the definition.
            if (navElneVia != null)
            {
                XPathNodeIterator nodeIter = navElneVia.Select("//nodes/node/program");


                while (nodeIter.MoveNext())
                {
                    string programAttrLinkedtoNode = nodeIter.Current.GetAttribute("linkedToNode", "");
                    CommonResources.Instance.logger.Debug(string.Format("programAttrLinkedtoNode: " + programAttrLinkedtoNode));
                    string programAttrProgramLeaf = nodeIter.Current.GetAttribute("programLeaf", "");
                    CommonResources.Instance.logger.Debug(string.Format("programAttrProgramLeaf: " + programAttrProgramLeaf));
                    string programAttrProgramType = nodeIter.Current.GetAttribute("programType", "");
                    CommonResources.Instance.logger.Debug(string.Format("programAttrProgramType: " + programAttrProgramType));
                    string programAttrProgramNumber = nodeIter.Current.GetAttribute("programNumber", "");
                    CommonResources.Instance.logger.Debug(string.Format("programAttrProgramNumber: " + programAttrProgramNumber));
                    // The attribute must read "true" or "false" in any letter case; a missing
                    // attribute gives "", which bool.Parse rejects, and that ends the whole loop
                    // with an exception.
                    bool programAttrAllowedChangeName = bool.Parse(nodeIter.Current.GetAttribute("allowedChangeName", ""));


                    // Without a project document, names are only logged and never sent.
                    if (docProject != null)
                    {
                        //retrive from project
                        string xpathQuery =  @"/project/functions/thermo/programmation/programs/"
                            + programAttrProgramLeaf 
                            + "[@type='" + programAttrProgramType 
                            + "' and @progrNumber='" + programAttrProgramNumber + "']/descr";

                        // The descr node for this leaf, type and number must exist; a miss returns
                        // null, and reading its InnerText throws outside the try below.
                        XmlNode programDescr = docProject.SelectSingleNode(xpathQuery);
                        string nodeValue = programDescr.InnerText;

                        CommonResources.Instance.logger.Debug(string.Format("programNumber: {0}", nodeValue));

                        // Only handler failures are caught and logged, so one failing subscriber
                        // doesn't stop the remaining program nodes.
                        try
                        {
                            if (notifyChangeName != null)
                            {
                                if (programAttrAllowedChangeName)
                                {
                                    notifyChangeName(this, programAttrLinkedtoNode, nodeValue);
                                }
                            }   
                        }
                        catch (Exception ex)
                        {
                            CommonResources.Instance.logger.Debug(string.Format("Exception in InitProgramNames " + ex.ToString()));
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Uses the path from the last CheckZones. An empty path throws and a missing node returns
        /// null, and in either case the value falls back to "0".
        /// </summary>
        public void LevelsModeUpdate()
        {
            try
            {
                fileValueLevelsMode = docProject.SelectSingleNode(filePathLevelsMode).InnerText;
            }
            catch (Exception)
            {
                fileValueLevelsMode = "0";
                CommonResources.Instance.logger.Log("WARNING: Project release < 1.3");
                Console.WriteLine("WARNING: Project release < 1.3");
            }
        }

       
        /// <summary>
        /// Requires exactly one root general-parameters element and exactly one zones element under
        /// the first node, throwing XmlException for any other count, then repairs the project
        /// through ManageProjectXML. Returns only conf-xml and dayOffset.
        /// </summary>
        private Dictionary<string, string> FindZoneList(XPathNavigator p_xPathNav)
        {



            /* General parameters */
            XPathNodeIterator nodeIter = p_xPathNav.Select("/general-parameters");
            string zones = null;
            Dictionary<string, string> dicGeneralParam = null;


            if (nodeIter.Count == 1)
            {

                //// Assumiamo solo <node_program> definiti a primo livello 
                nodeIter.MoveNext();
                string attrConfXML = "conf-xml";
                filePathProject = nodeIter.Current.GetAttribute(attrConfXML, "");

                try
                {
                    string attrLevelsMode = "levels-mode";
                    filePathLevelsMode = nodeIter.Current.GetAttribute(attrLevelsMode, "");
                }
                catch (Exception)
                {
                    CommonResources.Instance.logger.Log("WARNING: Project release < 1.3");
                    Console.WriteLine("WARNING: Project release < 1.3");
                }

                // Missing attributes appear as empty strings, because GetAttribute returns ""
                // rather than null.
                dicGeneralParam = new Dictionary<string, string>();
                dicGeneralParam.Add(attrConfXML, filePathProject);
                attrConfXML = "dayOffset";
                dicGeneralParam.Add(attrConfXML, nodeIter.Current.GetAttribute(attrConfXML, ""));

                foreach (KeyValuePair<string, string> kvp in dicGeneralParam)
                {
                    CommonResources.Instance.logger.Debug(string.Format("ElneViaProgram --> key {0} - value {1}", kvp.Key, kvp.Value));
                }
            }
            else
            {
                CommonResources.Instance.logger.Log(String.Format("Found {0} general-parameters tag", nodeIter.Count));
                throw new XmlException(String.Format("Found {0} general-parameters tag", nodeIter.Count));
            }




            /* Manage Zones */
            nodeIter = p_xPathNav.Select("//nodes/node[position() = 1]/zones");

            // position() = 1 takes the first node of each nodes element, so several nodes elements
            // can yield more than one zones element and reach the throw below.
            if (nodeIter.Count == 1)
            {
                //// Assumiamo solo <node_program> definiti a primo livello 
                nodeIter.MoveNext();

                // The leaf is a path starting at the project's root element, e.g. "a/b" makes
                // ManageProjectXML select "/a/b/item".
                zones = nodeIter.Current.GetAttribute("leaf", "");
                CommonResources.Instance.logger.Debug(string.Format("zones leaf: " + zones));
            }
            else
            {
                CommonResources.Instance.logger.Log(String.Format("Found {0} zones tag", nodeIter.Count));
                throw new XmlException(String.Format("Found {0} zones tag", nodeIter.Count));
            }


            // Runs after filePathLevelsMode is assigned above, because ManageProjectXML reads it.
            ManageProjectXML(zones);

            return dicGeneralParam;

        }

        /// <summary>
        /// Rebuilds the zone list, then checks and repairs each weekly and weekend program in
        /// place. For each program it resets the day counters, CheckNode counts and prunes the
        /// profiles, and CheckProfileValidity fills gaps and sorts them. Tallies and profilesDesc
        /// start from scratch, so a repeated call replaces earlier results instead of adding to
        /// them.
        /// </summary>
        private void ManageProjectXML(string xpath)
        {
            try
            {

                if (docProject == null)
                {
                    CommonResources.Instance.logger.Log("Project XmlDocument is null");
                    throw new XmlException("Project XmlDocument is null");
                }

                // The leading slash makes the query absolute, so using DocumentElement as the
                // context doesn't shorten it.
                string xpathQuery = "/" + xpath + "/item";

                XmlNodeList nodeList = docProject.DocumentElement.SelectNodes(xpathQuery);

                // Ids must be unique, because Add throws on a repeat; they must also parse as
                // integers for the sort in CheckProfileValidity.
                zonesList.Clear();

                foreach (XmlNode node in nodeList)
                {
                    zonesList.Add(node.Attributes["id"].InnerText, null);

                }


                // 1.3
                try
                {
                    // Same fallback as LevelsModeUpdate: any failed lookup leaves "0".
                    fileValueLevelsMode = docProject.SelectSingleNode(filePathLevelsMode).InnerText;
                }
                catch (Exception)
                {
                    fileValueLevelsMode = "0";
                    CommonResources.Instance.logger.Log("WARNING: Project release < 1.3");
                    Console.WriteLine("WARNING: Project release < 1.3");
                }



                // Programma
                XmlNodeList nodeProgrammation = docProject.DocumentElement.SelectNodes("//programmation/programs/*");


                CommonResources.Instance.logger.Debug(String.Concat("Programs COUNT: ", nodeProgrammation.Count));
                // Three weekly and one weekend program for each of two types make eight; any other
                // total only produces a warning.
                if (nodeProgrammation.Count != 8)
                {
                    CommonResources.Instance.logger.Log("WARNING: The total number of weekly/weekend tags is != 8");
                    Console.WriteLine("WARNING: The total number of weekly/weekend tags is != 8");
                }


                // Azzero contatori di controllo
                countWeeklyType0 = 0;
                countWeeklyType1 = 0;
                countWeeklyProgrNumber0 = "";
                countWeeklyProgrNumber1 = "";
                countWeekendType0 = 0;
                countWeekendType1 = 0;
                countWeekendProgrNumber0 = "";
                countWeekendProgrNumber1 = "";

                string keyProgramDescr;
                string valProgramDescr;
                // Position prefix for profilesDesc keys, starting at 1, which keeps keys unique
                // even when element, type and number repeat.
                short count = 0;

                profilesDesc.Clear();


                foreach (XmlNode item in nodeProgrammation)
                {

                    // controllo presenza weekly and weekend
                    // ---------------------------
                    if (item.Name.Equals("weekly"))
                    {
                        CommonResources.Instance.logger.Debug("string.Format(weekly)");
                        // A fresh int[7] per zone keeps the day counts specific to this program.
                        initWeeklyArray();

                        // controllo su parametro type
                        if (item.Attributes["type"].InnerText.Equals("0"))
                        {
                            // Any type other than "0" is counted as type 1.
                            countWeeklyType0++;
                            countWeeklyProgrNumber0 += item.Attributes["progrNumber"].InnerText;
                        }
                        else
                        {
                            countWeeklyType1++;
                            countWeeklyProgrNumber1 += item.Attributes["progrNumber"].InnerText;
                        }
                    }
                    else if (item.Name.Equals("weekend"))
                    {
                        CommonResources.Instance.logger.Debug("string.Format(weekend");
                        // Weekend programs get int[1], so their profiles must use day 0; any other
                        // day overruns the array in CheckNode.
                        initWeekendArray();

                        // controllo su parametro type
                        if (item.Attributes["type"].InnerText.Equals("0"))
                        {
                            countWeekendType0++;
                            countWeekendProgrNumber0 += item.Attributes["progrNumber"].InnerText;
                        }
                        else
                        {
                            countWeekendType1++;
                            countWeekendProgrNumber1 += item.Attributes["progrNumber"].InnerText;
                        }
                    }
                    else
                    {
                        CommonResources.Instance.logger.Log("Invalid Node: " + item.Name);
                        // Any other child of programs aborts the pass, and the programs already
                        // processed stay modified.
                        throw new XmlException("Invalid Node: " + item.Name);
                    }

                    //costruzione profilesDesc
                    keyProgramDescr = String.Format(profilesDescKeyFormat, ++count,
                       item.Name, item.Attributes["type"].InnerText, item.Attributes["progrNumber"].InnerText);

                    // E.g. a second child that is weekly type 1 number 2 gets key "2:weekly:1:2";
                    // its descr child must exist or InnerText throws.
                    valProgramDescr = item.SelectSingleNode("descr").InnerText;

                    profilesDesc.Add(keyProgramDescr, valProgramDescr);

                    CheckNode(item);

                } // fine foreach


                // Only logs; mismatched counts or sequences never stop the pass.
                CheckGlobalValidity();


                // notifyEvent stays set when no handler is attached, so a later pass that has a
                // handler still reports the earlier change.
                if (notifySave != null && notifyEvent)
                {
                    notifySave(this, docProject);
                    notifyEvent = false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Writes the document with all repairs and edits applied so far.
        /// </summary>
        public void saveDocProject(string path)
        {
           docProject.Save(path);
        }

        #region funzioni su array
        /// <summary>
        /// Copies the keys first, because assigning through the indexer while enumerating the
        /// dictionary itself would throw.
        /// </summary>
        private void initWeeklyArray()
        {
            List<string> keysZoneList = new List<string>(zonesList.Keys);

            foreach (string item in keysZoneList)
            {
                zonesList[item] = new int[7];
            }
        }

        private void initWeekendArray()
        {
            List<string> keysZoneList = new List<string>(zonesList.Keys);

            foreach (string item in keysZoneList)
            {
                zonesList[item] = new int[1];
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later rebuilds and renames, and their edits
        /// change this instance's state.
        /// </summary>
        public Dictionary<string, string> getProfilesDescr()
        {
            return (profilesDesc);
        }

        public string getProgramNumber(string profileDescrKey)
        {
            // E.g. "4:weekly:0:3" gives "3"; a key with fewer than four parts throws.
            return profileDescrKey.Split(profilesDescKeySeparator)[3];
        }

        public string getProgramCooling(string profileDescrKey)
        {
            // Index 2 is the type attribute, e.g. "4:weekly:0:3" gives "0".
            return profileDescrKey.Split(profilesDescKeySeparator)[2];
        }
        #endregion



        #region controlli
        /// <summary>
        /// For one program, trims each profile's vars, counts it against its zone and day, and
        /// removes profiles whose zone isn't in zonesList, which marks the document changed. The
        /// day must be a valid index of the zone's array: 0 to 6 for weekly programs and 0 for
        /// weekend ones.
        /// </summary>
        private void CheckNode(XmlNode node)
        {
            XmlNodeList nodeProfile = node.SelectNodes("profile");

            foreach (XmlNode itemProfile in nodeProfile)
            {
                string zone = itemProfile.Attributes["zone"].InnerText;
                int day = int.Parse(itemProfile.Attributes["day"].InnerText);

                // controllo su <untilTime> ultimo deve essere 24:00
                CheckTemperatureProfile(itemProfile);


                if (zonesList.ContainsKey(zone))
                {
                    int[] arrayDay = zonesList[zone];
                    arrayDay[day]++;
                }
                else
                {
                    notifyEvent = true;
                    CommonResources.Instance.logger.Debug(String.Format("Remove zone {0} for {1}", zone, itemProfile.ParentNode.Name));
                    node.RemoveChild(itemProfile);
                }
            }

            CheckProfileValidity(node);

        }

        /// <summary>
        /// Keeps vars up to and including the first whose untilTime hour is 24 and deletes the
        /// rest. With 08:00, 18:00, 24:00, 23:00, intFind ends at 3 and only the fourth var goes;
        /// with no 24, intFind equals the count and nothing is removed. Every child needs an
        /// untilTime with a numeric hour.
        /// </summary>
        private void CheckTemperatureProfile(XmlNode node)
        {
            XmlNodeList nodeList = node.ChildNodes;

            int intFind = 0;
            bool intFound = false;
            string[] hourMin;

            foreach (XmlNode item in nodeList)
            {
                hourMin = item.SelectSingleNode("untilTime").InnerText.Split(':');

                // intFind stops growing after the match, so it counts the vars through the first
                // 24-hour one.
                if (!intFound)
                {
                    intFind++;
                }

                if (int.Parse(hourMin[0]) == 24)
                {
                    intFound = true;
                }
            }


            // Walks backwards because ChildNodes is live; removing from the end keeps the lower
            // indices valid.
            for (int i = nodeList.Count - 1; i >= intFind; i--)
            {
                XmlNode item = nodeList[i];
                if (item.ParentNode != null)
                {
                    notifyEvent = true;
                    item.ParentNode.RemoveChild(item);
                }
            }
        }

        /// <summary>
        /// Appends a default profile for each zone and day whose counter is zero and only logs days
        /// counted more than once. It then rebuilds the program as descr, prof_id and every profile
        /// sorted numerically by zone, then by day; any other child is dropped.
        /// </summary>
        private void CheckProfileValidity(XmlNode node)
        {

            CommonResources.Instance.logger.Debug(String.Format("checkProfileValidity for " + node.Name));


            // zones order list to be used in list building
            //      <zone, day-profile-element>
            SortedList sortedZonesList = new SortedList();
            foreach (KeyValuePair<string, int[]> kvp in zonesList)
            {
                // Keys are the numeric ids, so "10" sorts after "2"; a non-integer id, or two ids
                // with the same number such as "2" and "02", makes this throw.
                sortedZonesList.Add(int.Parse(kvp.Key), kvp.Key);
            }


            for (int i = 0; i < sortedZonesList.Count; i++)
            {
                string zone = (string)sortedZonesList.GetByIndex(i);
                int[] arrayDay = zonesList[zone];

                for (int j = 0; j < arrayDay.Length; j++)
                {
                    CommonResources.Instance.logger.Debug(String.Format("zone: {0}, element: {1}, value: {2}", zone, j, arrayDay[j]));

                    if (arrayDay[j] == 0)
                    {
                        //vuol dire che non ho trovato un profilo per quella zona e quindi
                        //bisogno creare un profilo di default e aggiungerlo come nodo child
                        notifyEvent = true;
                        // The default profile is one var ending at 24:00 with t set to 0.
                        XmlNode profileNode = BuildDefaultProfile(j, zone);
                        node.AppendChild(profileNode);

                    }
                    else if (arrayDay[j] > 1)
                    {
                        //vuol dire che ho trovato più profili per la stessa zona e quindi non posso accettarlo
                        CommonResources.Instance.logger.Debug(String.Format("Zone {0} - Day {1} is present too much time! ", zone, j));
                    }
                }

            }

            // Numeric sorting puts zone "10" after "9", which a text sort would not do.
            XPathNavigator nav = node.CreateNavigator();
            XPathExpression expr = nav.Compile("profile");
            expr.AddSort("@zone", XmlSortOrder.Ascending,
                        XmlCaseOrder.None, "",
                        XmlDataType.Number);
            expr.AddSort("@day", XmlSortOrder.Ascending,
                        XmlCaseOrder.None, "",
                        XmlDataType.Number);
            XPathNodeIterator iter = nav.Select(expr);

            CommonResources.Instance.logger.Debug(String.Concat("--> ORDERED NODES COUNT: ", iter.Count, " - ", node.Name));

            XmlNode nodeDescr = node.SelectSingleNode("descr");
            XmlNode nodeProfId = node.SelectSingleNode("prof_id");
            // Clearing InnerXml detaches all children; descr and prof_id are reattached first, and
            // the sorted profiles follow below.
            node.InnerXml = "";
            node.AppendChild(nodeDescr);
            node.AppendChild(nodeProfId);

            while (iter.MoveNext())
            {
                

                // Navigators over an XmlDocument expose their nodes through IHasXmlNode; any other
                // node aborts with XmlException.
                if (iter.Current is IHasXmlNode)
                {
                    XmlNode temp = ((IHasXmlNode)iter.Current).GetNode();
                    node.AppendChild(temp);
                }
                else
                {
                    throw new System.Xml.XmlException(string.Format("Unable to add this node: {0} - value: {1} ", iter.Current.Name, iter.Current.Value));
                }
            }

           
        }

        /// <summary>
        /// Logs the tallies and warns when weekly types don't appear three times, weekend types
        /// once, or the number sequences differ; it never throws or changes the document.
        /// </summary>
        private void CheckGlobalValidity()
        {
            CommonResources.Instance.logger.Debug(String.Format("*** checkGlobalValidity ***"));


            CommonResources.Instance.logger.Debug(String.Format("Resume: WEEKLY"));
            CommonResources.Instance.logger.Debug(String.Concat("countWeeklyType0: ", countWeeklyType0));
            CommonResources.Instance.logger.Debug(String.Concat("countWeeklyType1: ", countWeeklyType1));
            CommonResources.Instance.logger.Debug(String.Format("countWeeklyProgrNumber0: " + countWeeklyProgrNumber0));
            CommonResources.Instance.logger.Debug(String.Format("countWeeklyProgrNumber1: " + countWeeklyProgrNumber1));

            CommonResources.Instance.logger.Debug(String.Format("Resume: WEEKEND"));
            CommonResources.Instance.logger.Debug(String.Concat("countWeekendType0: ", countWeekendType0));
            CommonResources.Instance.logger.Debug(String.Concat("countWeekendType1: ", countWeekendType1));
            CommonResources.Instance.logger.Debug(String.Format("countWeekendProgrNumber0: " + countWeekendProgrNumber0));
            CommonResources.Instance.logger.Debug(String.Format("countWeekendProgrNumber1: " + countWeekendProgrNumber1));


            // controllo definitivo
            if (countWeeklyType0 != 3)
            {
                CommonResources.Instance.logger.Debug(String.Format("WARNING: type=\"0\" attribute (weekly tag) must be present three times"));
            }
            if (countWeeklyType1 != 3)
            {
                CommonResources.Instance.logger.Debug(String.Format("WARNING: type=\"1\" attribute (weekly tag) must be present three times"));
            }
            if (countWeekendType0 != 1)
            {
                CommonResources.Instance.logger.Debug(String.Format("WARNING: type=\"0\" attribute (weekend tag) must be present one time"));
            }
            if (countWeekendType1 != 1)
            {
                CommonResources.Instance.logger.Debug(String.Format("WARNING: type=\"1\" attribute (weekend tag) must be present one time"));
            }
            // A weekly sequence passes if it equals "123" or contains 1, 2 and 3 in any order:
            // "312" and "1233" pass, while "12" is logged.
            if (!countWeeklyProgrNumber0.Equals(progrNumberSequenceWeekly) && !containsSequence(countWeeklyProgrNumber0))
            {
                CommonResources.Instance.logger.Log(String.Format("Wrong Weekly type=\"0\" progrNumber sequence: " + countWeeklyProgrNumber0));
            }
            if (!countWeeklyProgrNumber1.Equals(progrNumberSequenceWeekly) && !containsSequence(countWeeklyProgrNumber1))
            {
                Console.WriteLine("Wrong Weekly type=\"1\" progrNumber sequence: " + countWeeklyProgrNumber1);
            }

            // Weekend sequences must equal "1" exactly, so a duplicate program giving "11" is
            // reported.
            if (!countWeekendProgrNumber0.Equals(progrNumberSequenceWeekend))
            {
                CommonResources.Instance.logger.Debug(String.Format("MESSAGE: weekend progrNumber for type=\"0\" is not 1"));
            }

            if (!countWeekendProgrNumber1.Equals(progrNumberSequenceWeekend))
            {
                CommonResources.Instance.logger.Debug(String.Format("MESSAGE: weekend progrNumber for type=\"1\" is not 1"));
            }
        }
        #endregion

        #region costruzione nodi
        /// <summary>
        /// Created in the project document so it can be appended there, but returned unattached.
        /// </summary>
        private XmlNode BuildDefaultProfile(int day, string zone)
        {
            XmlNode masterProfileNode = docProject.CreateElement("profile");

            XmlAttribute dayAttr = docProject.CreateAttribute("day");
            dayAttr.InnerText = day.ToString();
            masterProfileNode.Attributes.Append(dayAttr);

            dayAttr = docProject.CreateAttribute("zone");
            dayAttr.InnerText = zone;
            masterProfileNode.Attributes.Append(dayAttr);

            XmlNode profileVarNode = docProject.CreateElement("var");
            XmlNode untilTimeNode = docProject.CreateElement("untilTime");
            untilTimeNode.InnerText = "24:00";

            XmlNode tempVarNode = docProject.CreateElement("t");
            tempVarNode.InnerText = "0";

            profileVarNode.AppendChild(untilTimeNode);
            profileVarNode.AppendChild(tempVarNode);
            masterProfileNode.AppendChild(profileVarNode);
            return masterProfileNode;
        }

        private string BuildDefaultProfileAsString(int day, int zone)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<profile day=\"{0}\" zone=\"{1:00}\">", day, zone).AppendLine();
            sb.AppendLine("\t<var untilTime=\"24:00\">0</var>");
            sb.AppendLine("</profile>");
            Console.WriteLine(sb.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// True when each of the characters 1, 2 and 3 occurs somewhere in source; order and extra
        /// characters are ignored.
        /// </summary>
        private bool containsSequence(string source)
        {
            if (source.Contains("1") && source.Contains("2") && source.Contains("3"))
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Walks the direct children of the definition node whose id is nodeID once, collecting
        /// icon, view settings, program attributes and the zones leaf, then reads the category
        /// tags. Any failure, such as a non-numeric programType or a missing category, is logged
        /// and wrapped in XMLComponentException.
        /// </summary>
        public ProgramInfo getProgramInfo(int nodeID)
        {
            ProgramInfo programInfo;

            try
            {
                programInfo = new ProgramInfo();

                // SelectSingleNode returns a separate navigator, so moving it leaves navElneVia in
                // place; an unknown id gives null, and the next call throws.
                XPathNavigator navThermoNode = navElneVia.SelectSingleNode(String.Format("//nodes/node[@id='{0}']", nodeID.ToString()) );

                navThermoNode.MoveToFirstChild();

                do
                {
                    switch (navThermoNode.Name)
                    {
                        case "icon":
                            programInfo.Icon = navThermoNode.Value;
                            break;

                        case "style":
                            programInfo.ViewMode = navThermoNode.SelectSingleNode("view").GetAttribute("mode", "");

                            // The default view is read only in allViews mode.
                            if (programInfo.ViewMode.Equals("allViews"))
                            {
                                programInfo.DefaultView = navThermoNode.SelectSingleNode("default").GetAttribute("view", "");
                            }

                            break;

                        case "program":
                            programInfo.ProgramId = navThermoNode.GetAttribute("id", "");
                            programInfo.IdCat = navThermoNode.GetAttribute("idCat", "");
                            programInfo.ParentLeaf = navThermoNode.GetAttribute("parentLeaf", "");
                            programInfo.ProgramLeaf = navThermoNode.GetAttribute("programLeaf", "");
                            programInfo.ProgramType = Int32.Parse(navThermoNode.GetAttribute("programType", ""));

                            if (programInfo.ProgramLeaf.Equals("weekend"))
                            {
                                string tmpVal = navThermoNode.GetAttribute("programNumber", "");
                                // Weekend programs default to number 1 when the attribute is
                                // empty; all others need a numeric value.
                                programInfo.ProgramNumber = (tmpVal.Equals(String.Empty) ? 1 : Int32.Parse(tmpVal));
                            }
                            else
                            {
                                programInfo.ProgramNumber = Int32.Parse(navThermoNode.GetAttribute("programNumber", ""));
                            }

                            programInfo.AllowedChangeName = bool.Parse(navThermoNode.GetAttribute("allowedChangeName", ""));
                            programInfo.RegExp = navThermoNode.GetAttribute("regExp", "");
                            programInfo.RegExpMsg = navThermoNode.GetAttribute("regExpMsg", "");

                            string valProgramInfo = navThermoNode.GetAttribute("linkedToNode", "");
                            // A missing linkedToNode becomes 0.
                            programInfo.LinkedToNode = (valProgramInfo.Equals(String.Empty) ? 0 : Int32.Parse(valProgramInfo));
                            break;

                        case "zones":
                            programInfo.Zones = navThermoNode.GetAttribute("leaf", "");
                            break;

                    }
                } while (navThermoNode.MoveToNext());


                // E.g. node 5 with idCat 2 queries
                // //nodes/node[@id='5']/categories/category[@id='2'].
                string query = String.Format("//nodes/node[@id='{0}']/{1}/{2}[@id='{3}']", new object[] { nodeID.ToString(), "categories", "category", programInfo.IdCat });
                navThermoNode = navElneVia.SelectSingleNode(query);
                if (navThermoNode == null)
                {
                    CommonResources.Instance.logger.Log("Category Node Not Found: " + query);
                    throw new System.Xml.XmlException("Category Node Not Found: " + query);
                }

                programInfo.CategoryTag = navThermoNode.GetAttribute("tag", "");
                programInfo.CategoryTagCom = navThermoNode.GetAttribute("tagCom", "");

                programInfo.ToConsole();


            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Exception when executing getProgramInfo(int nodeID): ", e);
                throw new XMLComponentException("Exception when executing getProgramInfo(int nodeID): ", e);
            }
            return (programInfo);

        }

        /// <summary>
        /// Setta la program description in relazione al running profile
        /// </summary>
        /// <param name="progName">String</param>
        public void setRunningProfileProgramName(string progName)
        {
            // Writes the new name into the running program's descr in the project, into the
            // matching profilesDesc entry and into the running profile's programDesc, and raises
            // both events.
            try
            {
                //retrive from project
                string xpathQuery = "//" + runningProfile.parentLeaf
                    + "/" + runningProfile.programLeaf
                    + "[@type='" + runningProfile.programType
                    + "' and @progrNumber='" + runningProfile.programNumber + "']/descr";

                CommonResources.Instance.logger.Debug(string.Format("setRunningProfileProgramName xpathquery=" + xpathQuery));

                XmlNode nodeProgramDescr = docProject.SelectSingleNode(xpathQuery);
                if (nodeProgramDescr == null)
                {
                    CommonResources.Instance.logger.Log("Descr Node Not Found: " + xpathQuery);
                    throw new System.Xml.XmlException("Descr Node Not Found: " + xpathQuery);

                }

                nodeProgramDescr.InnerText = progName;


                // The suffix "leaf:type:number" matches keys whatever their position prefix, e.g.
                // "weekly:0:2" matches "3:weekly:0:2".
                string keyDescPostfix = String.Format("{0}:{1}:{2}",
                    runningProfile.programLeaf, runningProfile.programType, runningProfile.programNumber);

                // The loop breaks right after the assignment: changing a value and then iterating
                // on would throw.
                foreach (KeyValuePair<string, string> kvp in profilesDesc)
                {
                    if (kvp.Key.EndsWith(keyDescPostfix))
                    {
                        profilesDesc[kvp.Key] = progName;
                        break;
                    }
                }

                //send event to tell something changed
                if (notifySave != null)
                {
                    notifySave(this, docProject);
                }

                if (notifyChangeName != null)
                {
                    notifyChangeName(this, "nodeID", progName);
                }
                //reset new desc to localObj
                runningProfile.programDesc = progName;
            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Exception when executing setRunningProfileProgramName(string progName): ", e);
                throw new XMLComponentException("Exception when executing setRunningProfileProgramName(string progName): ", e);
            }
        }

        /// <summary>
        /// Restituisce il running profile
        /// </summary>
        /// <returns>ProfileInfo</returns>
        public ProfileInfo getRunningProfile()
        {
            // Returns the object held internally, so the caller's edits change the running profile
            // too.
            return (runningProfile);
        }

        /// <summary>
        /// Builds a ProfileInfo for one project program: zone attributes from the thermo_zones
        /// items, plus per-zone arrays of day profiles, which it also stores as the running
        /// profile. Relies on CheckZones having set basePath and filePathProject.
        /// </summary>
        public ProfileInfo getProfileInfo(ProgramInfo program)
        {
            try
            {
                // elementi di lavoro

                XmlNodeList itemsNodeList;


                // inizializzazione
                string xpathQuery;

                // lettura zone da progetto allineare lo xml delle zone           
                xpathQuery = @"//thermo_zones/item";

                // costruzione dictionary zone
                docProject.Save(basePath + filePathProject);
                // The Save just before this writes the whole project to disk on every call.
                itemsNodeList = docProject.SelectNodes(xpathQuery);

                CommonResources.Instance.logger.Log(string.Format("//thermo_zones/item {0} ", itemsNodeList.Count));

                Dictionary<string, ZoneAttributes> zonesDictionary = new Dictionary<string, ZoneAttributes>();


                foreach (XmlNode zoneNode in itemsNodeList)
                {
                    ZoneAttributes zoneAttrs = new ZoneAttributes();
                    zoneAttrs.Desc = zoneNode.SelectSingleNode("descr").InnerText;
                    zoneAttrs.Address = zoneNode.SelectSingleNode("address").InnerText;
                    // heating_load must parse, although it is then replaced by the parsed
                    // levels-mode value, or by 0 when that text isn't an integer.
                    zoneAttrs.HeatingLoad = Int32.Parse(zoneNode.SelectSingleNode("loadTypes/heating_load").InnerText);

                    // 1.3
                    try
                    {
                        zoneAttrs.HeatingLoad = Int32.Parse(fileValueLevelsMode);
                    }
                    catch (Exception)
                    {
                        zoneAttrs.HeatingLoad = 0;
                        CommonResources.Instance.logger.Log("WARNING: Project release < 1.3");
                        Console.WriteLine("WARNING: Project release < 1.3");
                    }

                    // Zone ids must be unique or Add throws.
                    zonesDictionary.Add(zoneNode.Attributes["id"].InnerText, zoneAttrs);
                }

                foreach (KeyValuePair<string, ZoneAttributes> item in zonesDictionary)
                {
                    CommonResources.Instance.logger.Log(String.Format("zoneID {0} --> zoneDescr {1}, zoneAddress {2}, ZoneHeatingLoad {3}"
                        ,item.Key, item.Value.Desc, item.Value.Address, item.Value.HeatingLoad));
                }


                // caricamento profilo
                ProfileInfo profileInfo = new ProfileInfo();
                profileInfo.parentLeaf = program.ParentLeaf;
                profileInfo.programLeaf = program.ProgramLeaf;
                profileInfo.programType = program.ProgramType;
                profileInfo.programNumber = program.ProgramNumber;
                profileInfo.zoneDictionary = zonesDictionary;


                xpathQuery = "//" + program.ParentLeaf
                    + "/" + program.ProgramLeaf
                    + "[@type='" + program.ProgramType
                    + "' and @progrNumber='" + program.ProgramNumber + "']";

                CommonResources.Instance.logger.Debug(string.Format("node=" + xpathQuery));

                XmlNode nodeProgram = docProject.SelectSingleNode(xpathQuery);
                if (nodeProgram == null)
                {
                    CommonResources.Instance.logger.Log("Profile Node Not Found: " + xpathQuery);
                    throw new System.Xml.XmlException("Profile Node Not Found: " + xpathQuery);

                }

                // Program description
                profileInfo.programDesc = nodeProgram.SelectSingleNode("descr").InnerText;

                Dictionary<string, ProfileObject[][]> profiles = new Dictionary<string, ProfileObject[][]>();

                // caricamento profili
                XmlNodeList nodeListProfile = nodeProgram.SelectNodes("profile");
                // Weekly programs get 7 day slots; any other leaf gets 1.
                ProfileObject[][] profilesObj = initProfilesArray(program.ProgramLeaf);

                foreach (XmlNode nodeProfile in nodeListProfile)
                {
                    int day = Int32.Parse(nodeProfile.Attributes["day"].InnerText);
                    string zone = nodeProfile.Attributes["zone"].InnerText;
                    XmlNodeList varNodeList = nodeProfile.ChildNodes;

                    // Each day slot is sized to the profile's child count, so every child must be
                    // a var with an hh:mm untilTime and a numeric t.
                    profilesObj[day] = new ProfileObject[varNodeList.Count];
                    int elementIndexInDay = 0;

                    foreach (XmlNode nodeVar in varNodeList)
                    {
                        string[] hourMin = nodeVar.SelectSingleNode("untilTime").InnerText.Split(':');

                        ProfileObject profileObj = new ProfileObject();
                        profileObj.hour = Int32.Parse(hourMin[0]);
                        profileObj.minute = Int32.Parse(hourMin[1]);
                        profileObj.temp = Int32.Parse(nodeVar.SelectSingleNode("t").InnerText);

                        profilesObj[day][elementIndexInDay++] = profileObj;
                    }

                    // A zone's array is stored once its last day is read, and a new array starts.
                    // With weekly zones "1" and "2" sorted by zone, then day, the day-6 profile of
                    // "1" closes its array. The grouping therefore depends on each zone ending
                    // with its last-day profile.
                    if (day == profilesObj.Length - 1)
                    {
                        profiles.Add(zone, profilesObj);

                        profilesObj = initProfilesArray(program.ProgramLeaf);
                    }
                }


                // set profile object in ProfileInfo
                profileInfo.profiles = profiles;

                foreach (KeyValuePair<string, ProfileObject[][]> zoneItem in profiles)
                {
                    CommonResources.Instance.logger.Debug(string.Format("zone {0}", zoneItem.Key));

                    ProfileObject[][] profileObjsDays = zoneItem.Value;
                    for (int d = 0; d < profileObjsDays.Length; d++)
                    {
                        for (int e = 0; e < profileObjsDays[d].Length; e++)
                        {
                            CommonResources.Instance.logger.Debug(string.Format(
                                    "day {0} - value {1}:{2} Temp {3}",
                                    d,
                                    profileObjsDays[d][e].hour, profileObjsDays[d][e].minute,
                                    profileObjsDays[d][e].temp));
                        }
                    }
                }

                // Stored before returning, so the caller and this class share the same object.
                runningProfile = profileInfo;

                return profileInfo;
            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Exception when executing getProfileInfo(ProgramInfo program): ", e);
                throw new XMLComponentException("Exception when executing getProfileInfo(ProgramInfo program): ", e);
            }
        }

        /// <summary>
        /// Restituisce l'array in relazione alla programmazione (weekend o weekly)
        /// </summary>
        /// <param name="tag">String</param>
        /// <returns></returns>
        private ProfileObject[][] initProfilesArray(string tag)
        {
            // Only the exact text "weekly" gives seven days.
            if (tag.Equals("weekly"))
            {
                return new ProfileObject[7][];
            }
            else
            {
                return new ProfileObject[1][];
            }
        }

        /// <summary>
        /// Setta il profilo con gli elementi definiti all'interno del dictionary 
        /// utilizzando il i dati relativi al profilo in esame.
        /// </summary>
        /// <param name="profileInfo">ProfileInfo</param>
        public void setProfile(ProfileInfo profileInfo)
        {
            // This overload always raises notifySave.
            setProfile(profileInfo, true);
        }

        /// <summary>
        /// Setta il profilo con gli elementi definiti all'interno del dictionary 
        /// utilizzando il i dati relativi al profilo in esame.
        /// </summary>
        /// <param name="profileInfo">ProfileInfo</param>
        /// <param name="toNotify">è la variabile che definisce se viene attivata l'evento o no</param>
        public void setProfile(ProfileInfo profileInfo, bool toNotify)
        {
            // Replaces the stored program's profiles with profileInfo's arrays, writing one
            // profile per zone and day, with zones in numeric order, after descr and prof_id. Each
            // day's array is sorted in place by ProfileObject's own ordering, so the caller's
            // arrays change too; profileInfo then becomes the running profile.
            try
            {
                string xpathQuery = "//" + profileInfo.parentLeaf
                    + "/" + profileInfo.programLeaf
                    + "[@type='" + profileInfo.programType
                    + "' and @progrNumber='" + profileInfo.programNumber + "']";
                CommonResources.Instance.logger.Debug(string.Format("xpathquery=" + xpathQuery));

                XmlNode nodeProgram = docProject.SelectSingleNode(xpathQuery);
                if (nodeProgram == null)
                {
                    CommonResources.Instance.logger.Log("Profile Node Not Found: " + xpathQuery);
                    throw new System.Xml.XmlException("Profile Node Not Found: " + xpathQuery);
                }


                // reinizializzo il nodo zona con un nuovo inner text preservando il nodo descr e prof_id
                XmlNode nodeDescr = nodeProgram.SelectSingleNode("descr");
                XmlNode nodeProfId = nodeProgram.SelectSingleNode("prof_id");
                // Clearing drops every other child, including existing profiles that profileInfo
                // lacks.
                nodeProgram.InnerXml = "";
                nodeProgram.AppendChild(nodeDescr);
                nodeProgram.AppendChild(nodeProfId);

                Dictionary<string, ProfileObject[][]> mapProfilesObj = profileInfo.profiles;
                SortedList sortedZonesList = new SortedList();

                foreach (KeyValuePair<string, ProfileObject[][]> entryProfile in mapProfilesObj)
                {
                    // Same numeric ordering as CheckProfileValidity; zone keys must be integers
                    // and distinct as numbers.
                    sortedZonesList.Add(int.Parse(entryProfile.Key), entryProfile.Key);
                }

                for (int i = 0; i < sortedZonesList.Count; i++)
                {
                    string zone = (string)sortedZonesList.GetByIndex(i);
                    ProfileObject[][] profilesObj = mapProfilesObj[zone];

                    for (int day = 0; day < profilesObj.Length; day++)
                    {
                        // A null day slot makes Array.Sort throw, and the program node has already
                        // been cleared at that point.
                        System.Array.Sort(profilesObj[day]);
                        nodeProgram.AppendChild(BuildProfile(day, zone, profilesObj[day]));
                    }
                }


                //send event to tell something changed
                if (notifySave != null)
                {
                    if (toNotify)
                    {
                        notifySave(this, docProject);
                    }
                }

                runningProfile = profileInfo;

            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Exception when executing setProfile(ProfileInfo profileInfo): ", e);
                throw new XMLComponentException("Exception when executing setProfile(ProfileInfo profileInfo): ", e);
            }
        }

        /// <summary>
        /// Costruisce un profilo particolare a seconda dei paramentri "fromObjs" e lo assegna 
        /// al nodo passato in input
        /// </summary>
        /// <param name="day">int</param>
        /// <param name="zone">String</param>
        /// <param name="profileObjs">ProfileObject[]</param>
        /// <returns></returns>
        private XmlNode BuildProfile(int day, string zone, ProfileObject[] profileObjs)
        {
            // Produces one var per object, with untilTime from GetUntilTimeString and t from temp;
            // an empty array gives a profile that has only its attributes.
            XmlNode masterProfileNode = docProject.CreateElement("profile");

            XmlAttribute dayAttr = docProject.CreateAttribute("day");
            dayAttr.InnerText = day.ToString();
            masterProfileNode.Attributes.Append(dayAttr);

            dayAttr = docProject.CreateAttribute("zone");
            dayAttr.InnerText = zone;
            masterProfileNode.Attributes.Append(dayAttr);

            XmlNode profileVarNode = docProject.CreateElement("var");
            XmlNode untilTimeNode = docProject.CreateElement("untilTime");
            XmlNode tempVarNode = docProject.CreateElement("t");
            profileVarNode.AppendChild(untilTimeNode);
            profileVarNode.AppendChild(tempVarNode);

            for (int i = 0; i < profileObjs.Length; i++)
            {
                untilTimeNode.InnerText = profileObjs[i].GetUntilTimeString();
                tempVarNode.InnerText = "" + profileObjs[i].temp;
                // The template is deep-cloned each time; appending it directly would only move one
                // node, leaving a single var with the last values.
                masterProfileNode.AppendChild(profileVarNode.Clone());
            }

            return masterProfileNode;
        }

        /// <summary>
        /// Copies every profile of the running program into a target named by a profilesDesc-style
        /// key, replacing the target's profiles but keeping its descr and prof_id. The target is
        /// looked up under the running profile's parentLeaf. If the source has no profiles, the
        /// method throws before the target is touched.
        /// </summary>
        public void copyRunningProfileTo(string programNode, bool notifyFlag)
        {
            try
            {
                //from
                string xpathQuery = "//" + runningProfile.parentLeaf
                    + "/" + runningProfile.programLeaf
                    + "[@type='" + runningProfile.programType
                    + "' and @progrNumber='" + runningProfile.programNumber + "']/profile";
                CommonResources.Instance.logger.Debug(string.Format("From xpathquery=" + xpathQuery));

                XmlNodeList nodeList = docProject.SelectNodes(xpathQuery);
                if (nodeList.Count == 0)
                {
                    CommonResources.Instance.logger.Log("Start Profile Node Not Found: " + xpathQuery);
                    throw new System.Xml.XmlException("Start Profile Node Not Found: " + xpathQuery);
                }


                //to
                string[] token = programNode.Split(profilesDescKeySeparator);

                // E.g. "6:weekend:1:1" with parentLeaf p selects //p/weekend[@type='1' and
                // @progrNumber='1'].
                xpathQuery = "//" + runningProfile.parentLeaf
                    + "/" + token[1]
                    + "[@type='" + token[2]
                    + "' and @progrNumber='" + token[3] + "']";
                CommonResources.Instance.logger.Debug(string.Format("To xpathquery=" + xpathQuery));

                XmlNode endNode = docProject.SelectSingleNode(xpathQuery);
                if (endNode == null)
                {
                    CommonResources.Instance.logger.Log("End Profile Node Not Found: " + xpathQuery);
                    throw new System.Xml.XmlException("End Profile Node Not Found: " + xpathQuery);
                }

                // reinizializzo il nodo zona con un nuovo inner text preservando il nodo descr e prof_id
                XmlNode nodeDescr = endNode.SelectSingleNode("descr");
                XmlNode nodeProfId = endNode.SelectSingleNode("prof_id");
                endNode.InnerXml = "";
                endNode.AppendChild(nodeDescr);
                endNode.AppendChild(nodeProfId);

                foreach (XmlNode item in nodeList)
                {
                    // Clones, so source and target don't share nodes.
                    endNode.AppendChild(item.Clone());
                }

                //send event to tell something changed
                if (notifySave != null)
                {
                    if (notifyFlag)
                    {
                        notifySave(this, docProject);
                    }
                }

            }
            catch (Exception ex)
            {
                CommonResources.Instance.logger.Log("Exception when executing copyRunningProfileTo(string programNode): ", ex);
                throw new XMLComponentException("Exception when executing copyRunningProfileTo(string programNode): ", ex);
            }
        }

        /// <summary>
        /// Delegates with the running-profile refresh on and notification off.
        /// </summary>
        public void copyProfileObjectTo(ProfileObject[] fromObjs, string programNodeTo, int dayTo, string zoneTo, bool copyTo)
        {
            copyProfileObjectTo(fromObjs, programNodeTo, dayTo, zoneTo, true, false);
        }

        /// <summary>
        /// Raises notifySave even when nothing has changed since the last notification.
        /// </summary>
        public void notifySaveToFramework()
        {
            if (notifySave != null)
            {
                notifySave(this, docProject);
            }   
        }

        /// <summary>
        /// In relazione ai parametri passati in input viene riportata la modifica sul file xml.
        /// </summary>
        /// <param name="fromObjs">l'oggetto profilo da memorizzare sull'XML</param> 
        /// <param name="programNodeTo">è la concatenazione di variabili: descr:parentleaf:type:progrnumber</param>
        /// <param name="dayTo">il giorno relativo a programNodeTO</param>
        /// <param name="zoneTo">la zona in esame</param>
        public void copyProfileObjectTo(ProfileObject[] fromObjs, string programNodeTo, int dayTo, string zoneTo
            , bool autoRefreshRunningProfile, bool notifySaveTo)
        {
            try
            {
                string[] token = programNodeTo.Split(profilesDescKeySeparator);

                // Matches an element named token[1] anywhere, without the parent leaf; e.g.
                // "2:weekly:0:1" with day 3 and zone "2" selects //weekly[@type='0' and
                // @progrNumber='1']/profile[@day='3' and @zone='2'].
                string xpathQuery = "//" + token[1]
                    + "[@type='" + token[2]
                    + "' and @progrNumber='" + token[3]
                    + "']/profile[@day='" + dayTo + "' and @zone='" + zoneTo + "']";
                CommonResources.Instance.logger.Debug(string.Format("Target xpathquery=" + xpathQuery));

                XmlNode nodeEnd = docProject.SelectSingleNode(xpathQuery);
                if (nodeEnd == null)
                {
                    CommonResources.Instance.logger.Log("Target Profile Node Not Found: " + xpathQuery);
                    throw new System.Xml.XmlException("Target Profile Node Not Found: " + xpathQuery);
                }

                // Sorts the caller's array in place.
                Array.Sort(fromObjs);
                // Only the children are replaced; the target's day and zone attributes stay as
                // they were.
                nodeEnd.InnerXml = this.BuildProfile(dayTo, zoneTo, fromObjs).InnerXml;

                //send event to tell something changed
                if (notifySave != null)
                {
                    if (notifySaveTo)
                    {
                        notifySave(this, docProject);
                    }
                }

                // When the edited program is the running one, getProfileInfo reloads it, which
                // also saves the project file and replaces runningProfile with a new object.
                if (autoRefreshRunningProfile && runningProfileEqualsTo(token))
                {
                    CommonResources.Instance.logger.Debug(string.Format("Refreshing Running Profile..."));
                    getProfileInfo(new ProgramInfo(runningProfile.parentLeaf, token[1], int.Parse(token[2]), int.Parse(token[3])));
                }

            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Exception when executing copyProfileObjectTo(...): ", e);
                throw new XMLComponentException("Exception when executing copyProfileObjectTo(...): ", e);
            }
        }

        /// <summary>
        /// Compares leaf, type and number; non-numeric tokens make Int32.Parse throw.
        /// </summary>
        private bool runningProfileEqualsTo(string[] programNodeTokens)
        {
            if (runningProfile.programLeaf.Equals(programNodeTokens[1]) &&
                runningProfile.programType == Int32.Parse(programNodeTokens[2]) &&
                runningProfile.programNumber == Int32.Parse(programNodeTokens[3]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only stores the flag that isAutoSave returns.
        /// </summary>
        public void setAutoSave(bool autoSave)
        {
            autosave = autoSave;
        }

        public bool isAutoSave()
        {
            return (autosave);
        }

        public void Save()
        {
        }
    }
    
}
