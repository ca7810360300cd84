using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace CreateDocuments.Rul
{
    /// <summary>
    /// Interaction logic for Frame.xaml
    /// </summary>
    public partial class Frame : Window
    {
        wpfCDUI rsui;

        public Frame()
        {
            InitializeComponent();
        }

        public Frame(CreateDocuments.Rul.Ruleset ruleset)
        {
            InitializeComponent();
            // The ruleset's own panel: bound, read and with its restore point taken, so that Save
            // and Close reach the control that Ruleset.OnSet and CanCloseRS talk to.
            rsui = (wpfCDUI)ruleset.GetRulesetControl();
            rsuiHost.Child = rsui;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            rsui.Ruleset.OnSet("Save", null);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Unsaved changes are prompted for here; answering Cancel keeps the window open.
            if (rsui.OnCanCloseRS())
            {
                Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reports true only when the last result is OK, which a save sets; Cancel from a
            // discard, or no result, leaves false.
            DialogResult = false;
            if (rsui.Ruleset != null && rsui.Ruleset.Result is DialogResult)
            {
                DialogResult d = (DialogResult)rsui.Ruleset.Result;
                DialogResult = d == System.Windows.Forms.DialogResult.OK;
            }
            // The panel is reused, so it is released for the next dialog.
            rsuiHost.Child = null;
        }
    }
}
