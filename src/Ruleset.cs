using iRRX;
using System;
using System.IO;
using System.Windows;
using TDCOLib;
using DCAppleLib;

namespace CreateDocuments.Rul
{
    #region Constants: RulesetDescriptor

    /// <summary>
    /// These are the storage key names for the ruleset data. RuleID is the only rule ID this
    /// ruleset answers to, and CmbSplit separates combo-box values.
    /// </summary>
    struct Keys 
    {
        internal const string chkRemoveDoc = "chkRemoveDoc";
        internal const string chkCreateFieldsOnly = "chkCreateFieldsOnly";
        internal const string chkCreateBatchFields = "chkCreateBatchFields";
        internal const string RSName = "RulesetName";
        internal const string DocumentCount = "DocumentCount";
        internal const string RuleName = "RuleName";
        internal const string RuleID = "1";
        internal const string RuleOpen = "RuleOpen";
        internal const string RuleClose = "RuleClose";
        internal const string CmbSplit = "|";
    }

    #endregion // RulesetDescriptor


    /// <summary>
    /// IRuntime2 Implementation of the GenericRuleset class.
    /// </summary>
    public class Ruleset : RulesetBase
    {
        #region Private Members

        private wpfCDUI oCtrl2Return = null;
        private Object UIResult = null;

        #endregion  //Private Members

        /// <summary>
        /// The finalizer only drops the control reference.
        /// </summary>
        ~Ruleset()
        {
            oCtrl2Return = null;
        }

        #region Init Methods

        static internal String FirstValue(String strComboBoxValues)
        {
            // Empty segments are dropped, so "||A|B" gives "A", and "" or "|" gives "".
            String[] strSet = strComboBoxValues.Split(new String[] { Keys.CmbSplit }, StringSplitOptions.RemoveEmptyEntries);
            if (strSet.Length > 0) return strSet[0];
            return "";
        }


        #region Ruleset related

        /// <summary>
        /// Implemented to define the serialized ruleset.
        /// </summary>
        public override string GetRuleset()
        {
            string strRuleset = Properties.Resources.RulesetTemplate;

            string strsRemoveDocStructure = "True";
            // The stored checkbox value is inverted here: a stored "true" (any case) writes
            // "False" into the template, and any other value, including an empty one, writes
            // "True".
            if (AppString(Keys.chkRemoveDoc).ToLower() == "true") strsRemoveDocStructure = "False";

            string strsCreateFieldsOnly = "False";
            // This option is not inverted: only a stored "true" (any case) gives "True", so the
            // default is "False".
            if (AppString(Keys.chkCreateFieldsOnly).ToLower() == "true") strsCreateFieldsOnly = "True";

            string strsCreateBatchFields = "True";
            // Inverted in the same way as the remove-structure option: a stored "true" (any case)
            // gives "False", and anything else gives "True".
            if (AppString(Keys.chkCreateBatchFields).ToLower() == "true") strsCreateBatchFields = "False";

            string strsDocumentCount = AppString(Keys.DocumentCount);
            // A blank or whitespace-only count falls back to "1". Any other text passes into the
            // XML as it is, without a numeric check.
            if (strsDocumentCount.Trim().Length == 0) strsDocumentCount = "1";

            // The template's placeholders {0} to {5} must follow this argument order: name,
            // description, remove structure, document count, fields only, batch fields. Any
            // literal brace in the template must be doubled, or String.Format throws a
            // FormatException.
            strRuleset = String.Format(strRuleset,
                Properties.Resources.RulesetName,
                Properties.Resources.RulesetDescription,
                strsRemoveDocStructure,
                strsDocumentCount,
                strsCreateFieldsOnly,
                strsCreateBatchFields
                );

            return strRuleset;
        }

        /// <summary>
        /// Implemented to show the ruleset UI
        /// NOTE:  iRISRulesetDesign Only
        /// </summary>
        /// <returns>
        /// 0: Indicates that an error occurred and the ruleset data is unchanged.  If applicable, error information will be shown to the user.
        /// 1: Indicates success and the ruleset XML will be updated.
        /// 2: Indicates success, but indicates the ruleset data is unchanged.
        /// </returns>
        public override int ShowRuleset()
        {
            Frame oFrame = new Frame(this);
            oFrame.ShowDialog();
            // DialogResult is nullable. Closing without setting it (null) and an explicit false
            // both return 2, meaning the data is unchanged.
            if (oFrame.DialogResult == true) return 1;
            return 2;
        }

        #endregion  //Ruleset related

        #region Design Related

        /// <summary>
        /// Gets the WPF control that will be embedded in the iRISRulesetDesign tool.
        /// </summary>
        public override object GetRulesetControl()
        {
            // The control is created lazily on the first request and then reused. Later designer
            // events go to this same instance.
            if (oCtrl2Return == null) oCtrl2Return = new wpfCDUI(this);
            return oCtrl2Return;
        }

        /// <summary>
        /// This holds whatever the UI last assigned, and GetUIResult returns it unchanged. It is
        /// null until the UI sets it.
        /// </summary>
        internal object Result
        {
            get { return UIResult; }
            set { UIResult = value; }
        }

        /// <summary>
        /// Gets the user changes entered into the user interface
        /// </summary>
        public override Object GetUIResult()
        {
            return Result;
        }

        /// <summary>
        /// Implemented to prevent the iRISRulesetDesign application to close if user input is invalid.
        /// Will display an error message to the user.
        /// </summary>
        /// <returns>True if ruleset is valid, otherwise false</returns>
        public override bool CanCloseRS()
        {
            if (oCtrl2Return == null) return true; // Ruleset control is not instantiated, just close the application
            return oCtrl2Return.CanCloseRS();
        }

        /// <summary>
        /// Sets the current MapOnOpen state.
        /// </summary>
        /// <param name="strRuleID">The rule you are setting the state for.</param>
        /// <param name="strNewMapOnOpen">The new state of the MapOnOpen state.</param>
        public override void OnNewMapOnOpen(string strRuleID, string strNewMapOnOpen)
        {
            // Only rule ID "1" is stored. Any other ID is ignored with no error.
            if (Keys.RuleID == strRuleID) AppData(Keys.RuleOpen, strNewMapOnOpen);
        }

        /// <summary>
        /// Sets the current state of the MapOnClose.
        /// </summary>
        /// <param name="strRuleID">The rule for which the state is inteded.</param>
        /// <param name="strNewMapOnClose">The new value for map on close.</param>
        public override void OnNewMapOnClose(string strRuleID, string strNewMapOnClose)
        {
            // As with MapOnOpen, only rule ID "1" updates the stored value.
            if (Keys.RuleID == strRuleID) AppData(Keys.RuleClose, strNewMapOnClose);
        }

        /// <summary>
        /// Implemented to get the MapOnOpen from the Rule.
        /// </summary>
        /// <param name="strRuleID">The rule for which to aquire the mapOnOpen.</param>
        /// <returns>The mapOnOpen value.</returns>
        public override string GetRuleMapOnOpen(string strRuleID)
        {
            // For an unknown rule ID this returns null, not an empty string.
            if (Keys.RuleID == strRuleID) return AppString(Keys.RuleOpen);
            return null;
        }

        /// <summary>
        /// Implemented to get the MapOnClose
        /// </summary>
        /// <param name="strRuleID">The rule that we are interested in.</param>
        /// <returns>The Name of the mapOnClose</returns>
        public override string GetRuleMapOnClose(string strRuleID)
        {
            if (Keys.RuleID == strRuleID) return  AppString(Keys.RuleClose) ;
            return null;
        }

        /// <summary>
        /// Operation allows design interface to send messages to ruleset
        /// </summary>
        /// <param name="strName">Name identifying the message sent</param>
        /// <param name="oValue">Value associated with the message</param>
        public override void OnSet(String strName, Object oValue)
        {
            // The base class handles the message first, and the relay to the UI follows.
            base.OnSet(strName, oValue);
            switch (strName)
            {
                case "SetupDCO":
                    // A value of any other type is ignored silently.
                    if (oValue != null && oValue is IDCOSetup)
                    {
                        IDCOSetup oSetup = oValue as IDCOSetup;
                        // This is a static call, so the path is passed on even before the control
                        // instance exists.
                        wpfCDUI.SetSetupDCO(oSetup.Path);
                    }
                    break;
                case "DCO":
                    if (oValue != null && oValue is TDCOLib.IDCO)
                    {
                        TDCOLib.IDCO oDco = oValue as TDCOLib.IDCO;
                        string strData = String.Format("ID: \"{0}\" type: \"{1}\" status: \"{2}\" options: \"{3}\" text: \"{4}\"",
                            oDco.ID, oDco.Type, oDco.Status, oDco.Options, oDco.Text);
                        // Static as well, so it works whether or not the control has been created.
                        wpfCDUI.SetDCO(strData);
                    }
                    break;
                case "CurrentSetupDCO":
                    // This event is dropped if the control does not exist yet, and it is not
                    // replayed once the control is created.
                    if (oCtrl2Return != null)
                    {
                        if (oValue != null && oValue is TDCOLib.IDCOSetupNode)
                        {
                            oCtrl2Return.SetCurrentSetupDCO((TDCOLib.IDCOSetupNode)oValue);
                        }
                        else
                        {
                            // Any value that is not a setup node, including null, clears the
                            // current node.
                            oCtrl2Return.SetCurrentSetupDCO(null);
                        }
                    }
                    break;
                case "DCOLocking":
                case "DCOUnlocking":
                    if (oCtrl2Return != null)
                    {
                        // Both locking and unlocking clear the current setup node.
                        oCtrl2Return.SetCurrentSetupDCO(null);
                    }
                    break;
                case "CurrentDCO":
                    if (oValue != null && oValue is TDCOLib.IDCO)
                    {
                        TDCOLib.IDCO oDco = oValue as TDCOLib.IDCO;
                        string strData = String.Format("ID: \"{0}\" type: \"{1}\" status: \"{2}\" options: \"{3}\" text: \"{4}\"",
                            oDco.ID, oDco.Type, oDco.Status, oDco.Options, oDco.Text);
                        wpfCDUI.SetCurrentDCO(strData);
                    }
                    break;
                // These messages are accepted and take no action.
                case "DCOLocked":
                case "DCOUnlocked":
                    break;
                case "Application":
                    // The application name reaches the panel only if the control already exists.
                    if (oValue != null && oValue is IDCAppInfo && oCtrl2Return != null)
                    {
                        IDCAppInfo oApp = oValue as IDCAppInfo;
                        oCtrl2Return.SetApplicationName(oApp.Name);
                    }
                    break;
                case "RRState":
                    break;
                case "Save":
                    if (oCtrl2Return != null)
                    {
                        // Saving is handed to the control. Without a control there is nothing to
                        // save.
                        oCtrl2Return.OnSaveRS();
                    }
                    break;
                case "ShowAll":
                    break;
                case "Close":
                    if (oCtrl2Return != null)
                    {
                        // On close, any unsaved edits in the control are discarded.
                        oCtrl2Return.DiscardChanges();
                    }
                    break;
            }
        }

        /// <summary>
        /// Operation allows design interface to request information from ruleset
        /// </summary>
        /// <param name="strName">Name identifying the message sent</param>
        public override object OnGet(String strName)
        {
            return base.OnGet(strName);
        }

        #endregion  //Design Related

        #endregion // Init Methods

    }
}
