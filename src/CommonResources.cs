/*
 * Holds shared state in one process-wide instance: localized day names, a rotated list of day
 * indices, zone and localization lists, the current profile control, the selected list items and a
 * hidden external window. Callers reach it through Instance. They set dayOffSet and logger before
 * calling InitializeDictionay, and they use setval to build a profile's label map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows;


using CalraVia.Controls.ThermoProfile;
using Telerik.Windows.Controls;
using CalraVia.GUI.Template.v2;

using CalraVia.Core.Logging;

using CalraVia.Core.Resources;


namespace CalraVia.TelveRix
{
    public sealed class CommonResources
    {
        public string[] dayOfWeek = {"day0", "day1", "day2", "day3", "day4", "day5", "day6"};
        public List<string>[] refreshTab;
        public List<string> dayList = new List<string>();
        public List<string> zoneList = new List<string>();
        public List<string> localizeList = new List<string>();

        
        public BTThemeParser themeParser;
        public int dayOffSet = 0;
        public Logger logger = null;

        public ElneViaProfileControl thermoProfileCtrlC;
        public ListBoxItem zoneCtrlC=null;
        public ListBoxItem dayCtrlC = null;
        /// <summary>
        /// This field is static but is only assigned by the private constructor, so it stays null
        /// until Instance is first read.
        /// </summary>
        public static ExternalWindow theExternalWindow = null;

      
        private CommonResources()
        {
            theExternalWindow = new ExternalWindow();
            theExternalWindow.Visibility = Visibility.Hidden;

            // external window opening must be executed directly, because of keyboard issues
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(theExternalWindow);
        }

        public static CommonResources Instance
        {
            get
            {
                return Nested.instance;
            }
        }

       

        /// <summary>
        /// The runtime's type initialization of Nested, which only Instance triggers, creates the
        /// single instance once.
        /// </summary>
        private class Nested
        {
            internal static readonly CommonResources instance = new CommonResources();  
        }

        /// <summary>
        /// Clears only dayList; zoneList, localizeList and refreshTab keep their contents.
        /// </summary>
        public void ResetTabVar()
        {
            dayList.Clear();
        }

        /// <summary>
        /// Inizializza i dizionari 
        /// </summary>
        public void InitializeDictionay()
        {
            try
            {
                //variable dayOfWeek contents 
                dayOfWeek = new String[] { Localize.GetString("day0"), Localize.GetString("day1"), Localize.GetString("day2"), Localize.GetString("day3"),
                    Localize.GetString("day4"), Localize.GetString("day5"), Localize.GetString("day6") };

                // The list is cleared first so that repeated calls do not append. Each entry is a
                // day index shifted by dayOffSet, so an offset of 2 gives
                // "2","3","4","5","6","0","1".
                dayList.Clear();
                for (int i = 0; i < dayOfWeek.Length; i++)
                {
                    int day = (i + dayOffSet) % dayOfWeek.Length;
                    dayList.Add(day.ToString());
                }

            }
            catch (Exception)
            {
                // If localization throws, dayOfWeek and dayList keep their previous values, and
                // the failure is logged only when a logger is set.
                if (logger != null)
                    logger.Log("InitializeDictionary dayOfWeek");
                
            }

        }

        /// <summary>
        /// Always returns the four day and zone entries. The eight temperature labels are added
        /// only when zoneAttr is non-null and has a positive HeatingLoad.
        /// </summary>
        public Dictionary<string, string> setval(string day, string str_day, string zone, string str_zone, ZoneAttributes zoneAttr)
        {
              Dictionary<string, string> createProfile = new Dictionary<string, string>();
              createProfile.Add("day", day);
              createProfile.Add("str_day", str_day);
              createProfile.Add("zone", zone);
              createProfile.Add("str_zone", str_zone);

              if (zoneAttr != null && zoneAttr.HeatingLoad > 0)
              {
                  // Keys and labels run in reverse order, so T0 takes lblT3 and T3 takes lblT0.
                  // T3_cooling reuses the same lblT0 label as T3.
                  createProfile.Add("T0", getFromLocalize("lblT3", "T3"));
                  createProfile.Add("T1", getFromLocalize("lblT2", "T2"));
                  createProfile.Add("T2", getFromLocalize("lblT1", "T1"));
                  createProfile.Add("T3", getFromLocalize("lblT0", "T*"));
                  createProfile.Add("T0_cooling", getFromLocalize("lblT3_cooling", "lblT3_cooling"));
                  createProfile.Add("T1_cooling", getFromLocalize("lblT2_cooling", "lblT2_cooling"));
                  createProfile.Add("T2_cooling", getFromLocalize("lblT1_cooling", "lblT1_cooling"));
                  createProfile.Add("T3_cooling", getFromLocalize("lblT0", "T*"));
              }

              return createProfile;
        }

        /// <summary>
        /// Falls back to defaultVal only when Localize.GetString throws; any returned value is
        /// passed through unchanged.
        /// </summary>
        private string getFromLocalize(string key, string defaultVal)
        {
            try
            {
                return Localize.GetString(key);
            }
            catch (Exception)
            {
                return defaultVal;
            }
        }
    }

    
}
