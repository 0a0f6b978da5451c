/*
 * Builds a small modal dialog in code with two radio buttons, OK and Cancel; the caller shows it,
 * checks the DialogResult, then reads SheetRB.Checked to decide the scope.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pads.Logic.Exporter
{
    /// <summary>
    /// Asks what to export: the whole project (checked at start) or the selected sheet only.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// This field is public so the caller can read Checked after the dialog closes; when it is
        /// unchecked, the whole project is meant.
        /// </summary>
        public readonly RadioButton SheetRB;

        public SettingsForm()
        {
            var projectRB = new RadioButton { Text = "Whole project", Checked = true, Location = new Point(12, 12), AutoSize = true };
            SheetRB = new RadioButton { Text = "Selected sheet only", Location = new Point(12, 36), AutoSize = true };
            // Setting DialogResult on the buttons makes a click close the modal form with that
            // result.
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(12, 72) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(100, 72) };

            Text = "Export to PADS Logic";
            ClientSize = new Size(190, 108);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // These two lines also make Enter press OK and Escape press Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange([projectRB, SheetRB, okButton, cancelButton]);
        }
    }
}
