/*
 * Exposes the app's stored settings as static properties: border style, strip layout, and whether
 * each of two help overlays has been seen. Every getter returns a default when its key is absent,
 * and every setter writes straight into IsolatedStorageSettings.ApplicationSettings without
 * calling Save.
 */
using System;
using System.IO.IsolatedStorage;

namespace PhotoBooth.Utilities
{
    public static class SettingsHelper
    {
        private const string BorderKey = "Border"; 
        private const string LayoutKey = "Layout"; 
        private const string MainHelpKey = "MainHelp";
        private const string EditHelpKey = "EditHelp";
        
        // none, white, black
        public static string Border
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(BorderKey))
                {
                    // Any stored object is read back through ToString. MainPage compares the
                    // result with "white" and "black" and clears the background for any other
                    // value.
                    return IsolatedStorageSettings.ApplicationSettings[BorderKey].ToString();
                }
                // Without a stored value the border is white.
                return "white";
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[BorderKey] = value; 
            }
        }

        // 1x4, 2x2
        public static string Layout
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(LayoutKey))
                {
                    // MainPage builds the grid name "Preview" + Layout + "Grid" from this value,
                    // so only "1x4" and "2x2" match a preview grid.
                    return IsolatedStorageSettings.ApplicationSettings[LayoutKey].ToString();
                }
                // Without a stored value the layout is a single column of four.
                return "1x4";
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[LayoutKey] = value;  
            }
        }

        // czy uzytkownik widzial pomoc (na glownej)?
        // default: false
        public static Boolean MainHelp
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(MainHelpKey))
                {
                    // Convert.ToBoolean reads back the boxed bool the setter stored. A missing key
                    // means the help has not been seen, so MainPage shows it once and then sets
                    // this to true.
                    return Convert.ToBoolean(IsolatedStorageSettings.ApplicationSettings[MainHelpKey]);
                }
                else
                {
                    return false;
                }
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[MainHelpKey] = value;  
            }
        }

        // czy uzytkownik widzial pomoc (na edit)?
        // default: false
        public static Boolean EditHelp
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(EditHelpKey))
                {
                    // Works like MainHelp, but keeps its own key so the edit help is tracked
                    // separately.
                    return Convert.ToBoolean(IsolatedStorageSettings.ApplicationSettings[EditHelpKey]);
                }
                else
                {
                    return false;
                }
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings[EditHelpKey] = value;  
            }
        }
    }   
}
