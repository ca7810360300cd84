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
        public Frame()
        {
            InitializeComponent();
        }

        public Frame(CreateDocuments.Rul.Ruleset ruleset)
        {
            InitializeComponent();
            rsui.Ruleset = ruleset;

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
        }
    }
}
