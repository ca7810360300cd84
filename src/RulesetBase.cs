/*
 * Stores a ruleset's settings in the appSettings section of a .config file tied to the executing
 * assembly, and serves a string-keyed Get/Set protocol to a host. SetConfigBase opens that
 * configuration, from a folder passed through Set("ConfigBase", path) or else beside the assembly.
 * The App* readers fall back to the compiled default Settings when a key is absent, and AppData
 * writes and saves at once. CreateRestorePoint snapshots the key/value pairs, SettingsHaveChanged
 * compares the live file against that snapshot, and RestorePreviousConfig writes it back, while
 * derived classes supply the UI, the rule maps and any names Get/Set don't handle.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace CreateDocuments.Rul
{
    abstract public class RulesetBase : iRRX.iRSnet
    {
        /// <summary>
        /// Every App*, snapshot and compare method reads this; SetConfigBase replaces it each time
        /// it runs.
        /// </summary>
        Configuration cfg;
        /// <summary>
        /// The finalizer calls CleanUp only when this was set, that is, when the constructor got
        /// past opening the configuration.
        /// </summary>
        bool created;
        /// <summary>
        /// Stays null until the first CreateRestorePoint, and SettingsHaveChanged treats that null
        /// as "changed".
        /// </summary>
        KeyValueConfigurationCollection keyValueRestorePoint;

        public abstract object GetUIResult();
        public RulesetBase()
        {
            // Opens the default file beside the assembly, so cfg is usable before any host sends
            // "ConfigBase".
            SetConfigBase();
            try
            {
                created = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// With a path, the file is folder + assembly file name + ".config". For an assembly named
        /// "X.dll", both "C:\Rules\X.dll" and "C:\Rules" become "C:\Rules\X.dll.config". A null
        /// path, a null result or any exception falls back to the assembly's own location plus
        /// ".config".
        /// </summary>
        void SetConfigBase(string strPath = null)
        {
            cfg = null;
            string strAssemblyPath = Assembly.GetExecutingAssembly().Location;
            string strAssemblyName = Path.GetFileName(strAssemblyPath);
            bool bContinue = true;
            try
            {
                if (strPath != null)
                {
                    // strip assembly name from the path
                    if (strPath.EndsWith(strAssemblyName, StringComparison.InvariantCultureIgnoreCase))
                        strPath = strPath.Substring(0, strPath.Length - strAssemblyName.Length);

                    // The format below concatenates folder and file name directly, so the folder
                    // must end in a separator.
                    if (!strPath.EndsWith("\\") && !strPath.EndsWith("/"))
                        strPath += "\\";

                    ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                    map.ExeConfigFilename = string.Format("{0}{1}.config", strPath, strAssemblyName);
                    cfg = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                    bContinue = cfg == null;
                }
            }
            catch
            {
                // Any failure with the given path, such as a malformed string, falls through to
                // the default file below.
                bContinue = true;
            }
            if (bContinue)
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = string.Format("{0}.config", strAssemblyPath);
                cfg = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            }
        }

        /// <summary>
        /// Drops the references and, only if construction completed, runs CleanUp; any exception is
        /// swallowed because finalizers must not throw.
        /// </summary>
        ~RulesetBase()
        {
            try
            {
                cfg = null;
                keyValueRestorePoint = null;
                if (created)
                    CleanUp();
            }
            catch (Exception)
            {
            }
        }
        internal virtual void CleanUp()
        {
            Collect();
        }
        /// <summary>
        /// Forces a full collection and waits for pending finalizers; exceptions are ignored.
        /// </summary>
        internal void Collect()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Builds new elements rather than keeping the live ones, so later edits to cfg's values
        /// don't alter the snapshot. Needs cfg to be open.
        /// </summary>
        public void CreateRestorePoint()
        {
            if (keyValueRestorePoint == null)
                keyValueRestorePoint = new KeyValueConfigurationCollection();

            keyValueRestorePoint.Clear();
            foreach (KeyValueConfigurationElement obj in cfg.AppSettings.Settings)
            {
                KeyValueConfigurationElement objAdd = new KeyValueConfigurationElement(obj.Key, obj.Value);
                keyValueRestorePoint.Add(objAdd);
            }
        }

        /// <summary>
        /// Without a snapshot this does nothing. Otherwise it replaces all appSettings with the
        /// snapshot, saves the file, then snapshots again so the saved state and the restore point
        /// match and no longer share element objects.
        /// </summary>
        public void RestorePreviousConfig()
        {
            if (keyValueRestorePoint == null)
                return;

            cfg.AppSettings.Settings.Clear();
            foreach (KeyValueConfigurationElement obj in keyValueRestorePoint)
            {
                cfg.AppSettings.Settings.Add(obj);
            }
            cfg.Save();
            CreateRestorePoint();
        }

        /// <summary>
        /// Linear search that matches only when both key and value are equal, compared
        /// case-sensitively.
        /// </summary>
        bool DoesCollectionContainElement(KeyValueConfigurationCollection theCollection, KeyValueConfigurationElement theElement)
        {
            foreach (KeyValueConfigurationElement obj in theCollection)
            {
                if (obj.Key == theElement.Key && obj.Value == theElement.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example: snapshot {a=1, b=2}, live {a=1, b=3}: counts are both 2, but b=3 isn't in the
        /// snapshot, so this returns true. Equal counts plus every live pair present means no
        /// change.
        /// </summary>
        public bool SettingsHaveChanged()
        {
            if (keyValueRestorePoint == null)
                return true;

            if (keyValueRestorePoint.Count != cfg.AppSettings.Settings.Count)
                return true;

            foreach (KeyValueConfigurationElement obj in cfg.AppSettings.Settings)
            {
                if (!DoesCollectionContainElement(keyValueRestorePoint, obj))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A key present in the config wins; otherwise the default Settings property of that name
        /// is used, and any failure, such as no such property, yields "".
        /// </summary>
        internal string AppString(string settingName)
        {
            try
            {
                KeyValueConfigurationElement element = cfg.AppSettings.Settings[settingName];
                if (element != null)
                    return element.Value;

                return (string)CreateDocuments.Rul.Properties.Settings.Default[settingName];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// A config value is parsed with bool.TryParse, so "true" or "True" give true while "1" or
        /// "" give false. Missing keys use the default Settings value, and any failure returns
        /// false.
        /// </summary>
        internal bool AppBool(string settingName)
        {
            try
            {
                KeyValueConfigurationElement element = cfg.AppSettings.Settings[settingName];
                if (element != null)
                {
                    bool value = false;
                    if (!(bool.TryParse(element.Value, out value)))
                        return false;
                    return value;
                }
                return (bool)CreateDocuments.Rul.Properties.Settings.Default[settingName];
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same lookup order as AppBool: "7" gives 7, while an unparsable value or any failure
        /// gives -1.
        /// </summary>
        internal int AppInt(string settingName)
        {
            try
            {
                KeyValueConfigurationElement element = cfg.AppSettings.Settings[settingName];
                if (element != null)
                {
                    int value = -1;
                    if (!(int.TryParse(element.Value, out value)))
                        return -1;
                    return value;
                }
                return (int)CreateDocuments.Rul.Properties.Settings.Default[settingName];
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Stores Value.ToString(), updating the key or adding it, and saves the file on every
        /// call.
        /// </summary>
        internal void AppData<T>(string settingName, T Value)
        {
            KeyValueConfigurationElement element = cfg.AppSettings.Settings[settingName];
            if (element != null)
                element.Value = Value.ToString();
            else
                cfg.AppSettings.Settings.Add(settingName, Value.ToString());

            cfg.Save();
        }


        /// <summary>
        /// Derived classes override this to answer names Get doesn't handle; the base answers null.
        /// </summary>
        virtual public Object OnGet(string strName)
        {
            return null;
        }

        /// <summary>
        /// Fixed names are checked first, then the two prefixes, whose remainder is the rule ID:
        /// "DCOMapOpenRule:R1" calls GetRuleMapOnOpen("R1"). Anything else goes to OnGet.
        /// </summary>
        public Object Get(string strName)
        {
            switch (strName)
            {
                case "Ruleset":
                    return GetRuleset();
                case "UIControl":
                    return GetRulesetControl();
                case "UIResult":
                    return GetUIResult();
                case "Event":
                    // The payload left by the last FireEvent.
                    return oEvent;
                case "CanClose":
                    return CanCloseRS();
                case "ObjectTypes":
                    return "B";
            }
            if (strName.StartsWith("DCOMapOpenRule:"))
            {
                return GetRuleMapOnOpen(strName.Substring("DCOMapOpenRule:".Length));
            }
            if (strName.StartsWith("DCOMapCloseRule:"))
            {
                return GetRuleMapOnClose(strName.Substring("DCOMapCloseRule:".Length));
            }

            return OnGet(strName);
        }

        virtual public void OnSet(string strName, object oValue)
        {
        }

        public abstract void OnNewMapOnOpen(string strRuleID, string strNewMapOnOpen);

        public abstract void OnNewMapOnClose(string strRuleID, string strNewMapOnClose);
        /// <summary>
        /// "ConfigBase" reopens the configuration only for a string value and never reaches OnSet.
        /// Map names accept a string or null, other value types are ignored, and remaining names go
        /// to OnSet.
        /// </summary>
        public void Set(string strName, object oValue)
        {
            switch (strName)
            {
                case "ConfigBase":
                    if (!(oValue is string))
                        return;
                    SetConfigBase((string)oValue);
                    return;
            }

            if (strName.StartsWith("DCOMapOpenRule:"))
            {
                if (oValue is string || oValue == null)
                {
                    OnNewMapOnOpen(strName.Substring("DCOMapOpenRule:".Length), oValue as string);
                }
                return;
            }
            if (strName.StartsWith("DCOMapCloseRule:"))
            {
                if (oValue is string || oValue == null)
                {
                    OnNewMapOnClose(strName.Substring("DCOMapCloseRule:".Length), oValue as string);
                }
                return;
            }
            OnSet(strName, oValue);
        }



        public abstract string GetRuleMapOnOpen(string strRuleID);


        public abstract string GetRuleMapOnClose(string strRuleID);

        public abstract string GetRuleset();

        public abstract int ShowRuleset();

        public abstract object GetRulesetControl();

        public abstract bool CanCloseRS();

        object oEvent;
        public event EventHandler CallBackEvent;
        /// <summary>
        /// The payload is the bare name when Data is null, otherwise a two-item array {name, Data}.
        /// It is stored before raising so handlers can read it through Get("Event"), and the
        /// handler is copied first so an unsubscribe between check and call cannot leave it null.
        /// </summary>
        internal void FireEvent(string strName, object Data)
        {
            oEvent = (Data != null) ? new Object[] { strName, Data } : strName;
            EventHandler handler;

            handler = CallBackEvent;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

    }
}
