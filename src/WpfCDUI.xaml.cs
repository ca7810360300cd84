/*
 * A WPF panel shows a ruleset's check-box settings and keeps them in step with the Ruleset's
 * configuration. Each WpfSettingsControl ties one control to a config key, optionally suffixed
 * with the current setup node's name, reading through AppString/AppBool and writing through
 * AppData. Check-box events call OnChange, which writes all settings straight into the config and
 * fires "Updated" only once, until OnSaveRS or Restore clears bChangeSentToFastDoc. Save makes the
 * config the new restore point and reports OK; Restore rolls back to the restore point and reports
 * Cancel; OnCanCloseRS asks the user which to do when settings differ.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace CreateDocuments.Rul
{
    /// <summary>
    /// Interaction logic for WpfCDUI.xaml
    /// </summary>
    public partial class wpfCDUI : System.Windows.Controls.UserControl
    {

        internal const string SettingsSeparator = ";<|>";

        Ruleset RS;
        /// <summary>
        /// Null until BindSettingsToControls runs; ReadSettings and savedata do nothing while it is
        /// null.
        /// </summary>
        WpfSettingsControl[] SettingsControls = null;

        /// <summary>
        /// Its name suffixes the keys of level-targeted settings; it is cleared whenever closing is
        /// allowed.
        /// </summary>
        TDCOLib.IDCOSetupNode oCurrentSetupDCO = null;

        /// <summary>
        /// True means "Updated" was already sent or is being suppressed. It starts true so the
        /// constructor's reads fire nothing.
        /// </summary>
        bool bChangeSentToFastDoc = true;
        /// <summary>
        /// False while ReadSettings fills the controls, so the Checked/Unchecked events raised by
        /// setting IsChecked don't write values back.
        /// </summary>
        bool RSUILoaded;
        /// <summary>
        /// The order matters: controls are bound before the Ruleset setter reads into them, the
        /// snapshot is taken after reading, and the flag is cleared last so the first user change
        /// fires "Updated".
        /// </summary>
        public wpfCDUI(Ruleset ruleset)
        {
            bChangeSentToFastDoc = true;
            InitializeComponent();
            BindSettingsToControls();
            Ruleset = ruleset;
            RS.CreateRestorePoint();
            bChangeSentToFastDoc = false;
        }

        public wpfCDUI()
        {
            InitializeComponent();
        }

        ~wpfCDUI()
        {
            RS = null;
            SettingsControls = null;
            oCurrentSetupDCO = null;
        }

        internal Ruleset Ruleset
        {
            get { return RS; }
            // Assigning a ruleset immediately reloads every control from its configuration.
            set
            {
                RS = value;
                ReadSettings(true);
            }
        }

        /// <summary>
        /// All three checkboxes use level 0, so their keys carry no suffix. Alt true on
        /// chkRemoveDoc and chkCreateBatchFields stores the inverse of the check mark;
        /// chkCreateFieldsOnly is stored as shown.
        /// </summary>
        void BindSettingsToControls()
        {
            SettingsControls = new WpfSettingsControl[]
            {
                new WpfSettingsControl(this, chkRemoveDoc, "chkRemoveDoc", true, 0, "0"),
                new WpfSettingsControl(this, chkCreateFieldsOnly, "chkCreateFieldsOnly", null, 0, "0"),
                new WpfSettingsControl(this, chkCreateBatchFields, "chkCreateBatchFields", true, 0, "0")
           };
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public string GetCurrentSetupDCOName()
        {
            return oCurrentSetupDCO == null ? "" : oCurrentSetupDCO.Name;
        }

        /// <summary>
        /// True only when a node is set and its ObjectType equals level.
        /// </summary>
        public bool IsCurrentDCOLevel(int level)
        {
            return (oCurrentSetupDCO != null && oCurrentSetupDCO.ObjectType == level);
        }

        /// <summary>
        /// Flushes the controls under the old node through OnChange, with the flag forced true so
        /// the flush fires no "Updated". It then switches nodes, reads the new node's values and
        /// restores the flag. Errors are shown in a message box.
        /// </summary>
        public void SetCurrentSetupDCO(TDCOLib.IDCOSetupNode paramCurrentSetupDCO)
        {
            try
            {
                bool bChangeSentToFastDocSave = bChangeSentToFastDoc;
                bChangeSentToFastDoc = true;
                OnChange();
                oCurrentSetupDCO = paramCurrentSetupDCO;
                ReadSettings(false);
                bChangeSentToFastDoc = bChangeSentToFastDocSave;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(string.Format(Properties.Resources.msgGeneralException, e.Message), Properties.Resources.titleGeneralException, MessageBoxButton.OK);
            }
        }

        private void ReadSettings(bool savePreviousSettings)
        {
            if (RS == null || SettingsControls == null)
                return;

            RSUILoaded = false;
            foreach (WpfSettingsControl setting in SettingsControls)
                setting.Read(RS);
            RSUILoaded = true;
        }


        /// <summary>
        /// Returns false when there is nothing to write; otherwise each Write saves the config file
        /// separately.
        /// </summary>
        bool savedata()
        {
            if (RS == null || SettingsControls == null)
                return false;
            foreach (WpfSettingsControl setting in SettingsControls)
                setting.Write(RS);
            return true;
        }

        /// <summary>
        /// Writes before snapshotting, so SettingsHaveChanged reports false right after. The host
        /// receives the payload {"Save", OK} and can read Result as OK.
        /// </summary>
        void Save()
        {
            try
            {
                if (!savedata())
                    return;
                RS.CreateRestorePoint();
                RS.Result = System.Windows.Forms.DialogResult.OK;
                RS.FireEvent("Save", System.Windows.Forms.DialogResult.OK);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(string.Format(Properties.Resources.msgGeneralException, e.Message), Properties.Resources.titleGeneralException, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Re-reading the controls is safe because RSUILoaded blocks writes during the read.
        /// Clearing the flag lets the next edit fire "Updated" again.
        /// </summary>
        void Restore()
        {
            if (RS == null)
                return;

            RS.RestorePreviousConfig();
            RS.Result = System.Windows.Forms.DialogResult.Cancel;
            ReadSettings(false);
            bChangeSentToFastDoc = false;
        }

        static internal void SetSetupDCO(string strSetupDCO)
        {
        }
        static internal void SetDCO(string strDCO)
        {
        }
        static internal void SetCurrentDCO(string strCurrentDCO)
        {
        }
        public void SetApplicationName(string strAppName)
        {
        }

        public void DiscardChanges()
        {
            try
            {
                Restore();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(string.Format(Properties.Resources.msgGeneralException, e.Message), Properties.Resources.titleGeneralException, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// A panel with no parent closes without prompting. If settings differ from the snapshot,
        /// Yes saves, No restores and Cancel keeps it open. An exception is shown and closing is
        /// still allowed.
        /// </summary>
        internal bool OnCanCloseRS()
        {
            if (Parent == null)
                return true;
            bool bCanClose = true;
            try
            {
                if (RS.SettingsHaveChanged())
                {
                    MessageBoxResult res = System.Windows.MessageBox.Show(Properties.Resources.msgSaveChanges, Properties.Resources.titleUnsavedChanges, MessageBoxButton.YesNoCancel);
                    if (res == MessageBoxResult.Yes)
                        Save();
                    else if (res == MessageBoxResult.No)
                        Restore();

                    bCanClose = res != MessageBoxResult.Cancel;
                }

            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(string.Format(Properties.Resources.msgGeneralException, e.Message), Properties.Resources.titleGeneralException, MessageBoxButton.OK);
                bCanClose = true;
            }
            if (bCanClose)
                oCurrentSetupDCO = null;

            return bCanClose;
        }
        public bool CanCloseRS()
        {
            return OnCanCloseRS();
        }

        /// <summary>
        /// Unlike Save alone, this clears the flag so the next edit is reported again.
        /// </summary>
        public void OnSaveRS()
        {
            try
            {
                Save();
                bChangeSentToFastDoc = false;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(string.Format(Properties.Resources.msgGeneralException, e.Message), Properties.Resources.titleGeneralException, MessageBoxButton.OK);
            }
        }

        public void SetDCOLocked(bool bLocked)
        {
        }

        /// <summary>
        /// Ignored while ReadSettings runs; otherwise it rewrites every setting, not only the
        /// changed one, and then reports.
        /// </summary>
        private void OnChange()
        {
            if (!RSUILoaded)
                return;

            savedata();
            SendChangedEventToFastDoc();
        }

        /// <summary>
        /// Fires "Updated" only while the flag is clear, then sets it, so a burst of edits yields
        /// one event.
        /// </summary>
        private void SendChangedEventToFastDoc()
        {
            if (!RSUILoaded)
                return;

            if (RS != null)
            {
                if (!bChangeSentToFastDoc)
                {
                    RS.FireEvent("Updated", null);
                    bChangeSentToFastDoc = true;
                }
            }
        }

        private void chkRemoveDoc_Checked(object sender, RoutedEventArgs e)
        {
            OnChange();
        }

        private void chkRemoveDoc_Unchecked(object sender, RoutedEventArgs e)
        {
            OnChange();
        }

        private void chkCreateFieldsOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            OnChange();
        }

        private void chkCreateFieldsOnly_Checked(object sender, RoutedEventArgs e)
        {
            OnChange();
        }
    }

    /// <summary>
    /// Binds one control to one config key. Alt depends on the control: a bool true inverts a check
    /// box, and an int[] remaps a fixed combo box's index in WriteToString.
    /// </summary>
    class WpfSettingsControl
    {
        object TheControl = null;
        string KeyName = null;
        object Alt = null;
        int targetLevel = 0;
        wpfCDUI rulesetGUI;
        string defaultValue = "";

        internal WpfSettingsControl(wpfCDUI rGUI, object oControl, string strKeyName, object oAlt = null, int paramTargetLevel = 0, string paramDefaultValue = "")
        {
            rulesetGUI = rGUI;
            TheControl = oControl;
            KeyName = strKeyName;
            Alt = oAlt;
            targetLevel = paramTargetLevel;
            defaultValue = paramDefaultValue;
        }

        ~WpfSettingsControl()
        {
            TheControl = null;
            KeyName = null;
            Alt = null;
            defaultValue = "";
            rulesetGUI = null;
        }
        /// <summary>
        /// When targetLevel isn't 0, the key becomes "name.NodeName", for example "chkX.Invoice",
        /// but unlike Write this does not check the node's level. With Alt true, a stored "True"
        /// shows unchecked, and a missing or unparsable value shows checked.
        /// </summary>
        internal void Read(Ruleset RS)
        {
            if (TheControl == null || KeyName == null || RS == null)
                return;
            string strKeyName = KeyName;
            if (targetLevel != 0)
                strKeyName = KeyName + '.' + rulesetGUI.GetCurrentSetupDCOName();

            if (TheControl is System.Windows.Controls.TextBox)
            {
                (TheControl as System.Windows.Controls.TextBox).Text = RS.AppString(strKeyName);
                return;
            }
            if (TheControl is System.Windows.Controls.CheckBox)
            {
                (TheControl as System.Windows.Controls.CheckBox).IsChecked = (Alt != null && Alt is bool && (bool)Alt) ? !RS.AppBool(strKeyName) : RS.AppBool(strKeyName);
                return;
            }
            if (TheControl is System.Windows.Controls.ComboBox)
            {
                System.Windows.Controls.ComboBox cmb = TheControl as System.Windows.Controls.ComboBox;
                CmbFromString(cmb, RS.AppString(strKeyName));
                return;
            }
        }
        /// <summary>
        /// Targeted settings are skipped unless the current node has their level. A check box
        /// stores "True" or "False", inverted when Alt is true. An indeterminate state stays null
        /// through the negation, is stored as "", and AppBool later reads that as false.
        /// </summary>
        internal void Write(Ruleset RS)
        {
            if (TheControl == null || KeyName == null || RS == null)
                return;
            string strKeyName = KeyName;
            if (targetLevel != 0)
            {
                if (!rulesetGUI.IsCurrentDCOLevel(targetLevel))
                    return;
                strKeyName = KeyName + '.' + rulesetGUI.GetCurrentSetupDCOName();
            }
            if (TheControl is System.Windows.Controls.TextBox)
            {
                string strValue = (TheControl as System.Windows.Controls.TextBox).Text;
                RS.AppData(strKeyName, strValue);
            }
            else if (TheControl is System.Windows.Controls.CheckBox)
            {
                System.Windows.Controls.CheckBox chk = (TheControl as System.Windows.Controls.CheckBox);
                RS.AppData(strKeyName, (Alt != null && Alt is bool && ((bool)Alt)) ? !chk.IsChecked : chk.IsChecked);
            }
            else if (TheControl is System.Windows.Controls.ComboBox)
            {
                System.Windows.Controls.ComboBox cmb = TheControl as System.Windows.Controls.ComboBox;
                RS.AppData(strKeyName, cmb.Text);
            }
        }
        /// <summary>
        /// Always uses the unsuffixed key. A check box stores false for an unparsable string, and a
        /// non-editable combo box stores -1.
        /// </summary>
        internal void WriteStringValue(Ruleset RS, string strValue)
        {
            if (TheControl == null || KeyName == null || RS == null)
                return;
            if (TheControl is System.Windows.Controls.TextBox)
            {
                RS.AppData(KeyName, strValue);
                return;
            }
            if (TheControl is System.Windows.Controls.CheckBox)
            {
                bool value = false;
                if (!bool.TryParse(strValue, out value))
                    value = false;
                RS.AppData(KeyName, value);
                return;
            }
            if (TheControl is System.Windows.Controls.ComboBox)
            {
                System.Windows.Controls.ComboBox cmb = TheControl as System.Windows.Controls.ComboBox;
                if (cmb.IsEditable)
                {
                    RS.AppData(KeyName, strValue);
                    return;
                }
                else
                {
                    int value = -1;
                    if (!int.TryParse(strValue, out value))
                        value = -1;

                    RS.AppData(KeyName, value);
                }
                return;
            }
        }

        /// <summary>
        /// Returns the stored value without the check-box inversion that Read applies, and gives ""
        /// when any binding part is missing.
        /// </summary>
        internal string ReadToString(Ruleset RS)
        {
            if (TheControl == null || KeyName == null || RS == null)
                return "";
            string Value = "";
            if (TheControl is System.Windows.Controls.TextBox)
                Value = RS.AppString(KeyName);
            else if (TheControl is System.Windows.Controls.CheckBox)
                Value = RS.AppBool(KeyName).ToString();
            else if (TheControl is System.Windows.Controls.ComboBox)
            {
                System.Windows.Controls.ComboBox cmb = TheControl as System.Windows.Controls.ComboBox;
                Value = cmb.IsEditable ? RS.AppString(KeyName) : RS.AppInt(KeyName).ToString();
            }
            return Value;
        }

        /// <summary>
        /// A check box's value is inverted when Alt is true. For a non-editable combo box, Alt {5,
        /// 7} turns SelectedIndex 1 into "7". An index outside the array, including -1 for no
        /// selection, becomes "0".
        /// </summary>
        internal string WriteToString(Ruleset RS)
        {
            if (TheControl == null)
                return "";
            string Value = "";
            if (TheControl is System.Windows.Controls.TextBox)
                Value = (TheControl as System.Windows.Controls.TextBox).Text;
            else if (TheControl is System.Windows.Controls.CheckBox)
            {
                System.Windows.Controls.CheckBox chk = (TheControl as System.Windows.Controls.CheckBox);
                bool? cs = (Alt != null && Alt is bool && (bool)Alt) ? !chk.IsChecked : chk.IsChecked;
                Value = cs.ToString();
            }
            else if (TheControl is System.Windows.Controls.ComboBox)
            {
                System.Windows.Controls.ComboBox cmb = TheControl as System.Windows.Controls.ComboBox;
                if (cmb.IsEditable)
                    Value = CmbToString(cmb);
                else
                {
                    int idx = cmb.SelectedIndex;
                    if (Alt != null && Alt is int[])
                    {
                        int[] AltIndexes = (int[])Alt;
                        idx = 0 <= idx && idx < AltIndexes.Length ? AltIndexes[idx] : 0;
                    }
                    Value = idx.ToString();
                }
            }

            return Value;
        }

        /// <summary>
        /// Puts the current text at the front of the items if it is missing, then appends up to the
        /// first ten items, each preceded by Keys.CmbSplit. Text "a" with items {"b"} gives items
        /// {"a", "b"} and the result "a" S "a" S "b", where S is the separator.
        /// </summary>
        string CmbToString(System.Windows.Controls.ComboBox cmb)
        {
            string Value = cmb.Text;
            bool add = true;
            for (int i = 0; add && i < cmb.Items.Count; ++i)
                if (Value == (string)cmb.Items[i])
                    add = false;
            if (add)
                cmb.Items.Insert(0, Value);
            for (int i = 0, iEnd = Math.Min(10, cmb.Items.Count); i < iEnd; ++i)
                Value += Keys.CmbSplit + cmb.Items[i];
            return Value;
        }

        /// <summary>
        /// Empty segments are dropped. The first segment becomes the text, and the rest are added
        /// after any existing items.
        /// </summary>
        void CmbFromString(System.Windows.Controls.ComboBox cmb, string strValues)
        {
            string[] values = strValues.Split(new string[] { Keys.CmbSplit }, StringSplitOptions.RemoveEmptyEntries);
            string Text = 0 < values.Length ? values[0] : "";
            for (int i = 1; i < values.Length; ++i)
                cmb.Items.Add(values[i]);
            cmb.Text = Text;
        }
    }
}
