/*
 * Checks the database connection, then, once the window is shown, backs up the template documents
 * and passes each listed one to a single Convert instance, whose converted and not-converted
 * counts are shown before the window closes.
 */
using System;
using System.Windows.Forms;

namespace PrisaZo {
    static class Program {
        /// <summary>
        /// Tests the Keyhouse connection, then backs up, lists and converts every template document
        /// while a window with a Cancel button is shown, and reports the totals.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            DatabaseCon oDBConn = new DatabaseCon();
            if (!oDBConn.DBConnectionTest()) {
                MessageBox.Show("Unable to connect to the Keyhouse database", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The first command-line argument names the CSV file; without one, PrisaZo.csv is
            // used.
            string csvFilePath = args.Length > 0 ? args[0] : "PrisaZo.csv";
            bool canceled = false;
            Form oForm = new Form { Text = "PrisaZo" };
            Button oCancel = new Button { Text = "Cancel" };
            oCancel.Click += (sender, e) => canceled = true;
            oForm.Controls.Add(oCancel);
            // The work runs on the UI thread inside Shown, so the window appears first.
            oForm.Shown += (sender, e) => {
                oDBConn.BackupTemplateDocuments();
                Convert oConvert = new Convert();
                foreach (TemplateDoc oItem in oDBConn.RetrieveFilepathList()) {
                    oConvert.ConvertDocuments(oItem, canceled, csvFilePath);
                    // Processes pending window messages, such as a Cancel click, between
                    // documents.
                    Application.DoEvents();
                }
                MessageBox.Show("Converted: " + oConvert.convFiles() + "\nNot converted: " + oConvert.notConvFiles(), "PrisaZo");
                oForm.Close();
            };
            Application.Run(oForm);
        }
    }
}
