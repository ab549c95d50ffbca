/*
 * Converts one template document at a time through the document manager and logs a CSV row for
 * each attempt. It then writes the new path and type to the database through
 * DatabaseCon.updatePaths, and deletes the original once its type has changed. TemplateDoc derives
 * the old and new types from the path extensions, and the delete step compares them. Failures are
 * shown in Abort/Retry/Ignore dialogs. Totals build up in two counters that convFiles and
 * notConvFiles expose.
 */
using System;
using System.Windows.Forms;
using System.IO;
using KeyhouseData;
using System.Runtime;
using KHDocManager;

namespace PrisaZo {
    class Convert {
        /// <summary>
        /// One connection helper per Convert instance, reused for every document's database update.
        /// </summary>
        DatabaseCon DBConn = new DatabaseCon();
        /// <summary>
        /// Totals accumulate across calls on the same instance and nothing in this class resets
        /// them.
        /// </summary>
        int convertedFiles = 0;
        int notConvertedFiles = 0;
        /// <summary>
        /// When canceled is true nothing is converted, logged or counted. A CSV row has the form
        /// code,path,status and is appended in pieces.
        /// </summary>
        public void ConvertDocuments(TemplateDoc oItem, bool canceled, string csvFilePath) {
            if (!canceled) {
                // Acts as an existence check. Every path through the body returns, so this loop
                // never runs a second time, and a file missing at entry falls through to the
                // not-converted count below.
                while (File.Exists(oItem.TDPath)) {
                    FileInfo originalFilePath = new FileInfo(oItem.TDPath);
                    // The inner loop exists so a Retry answer can repeat the conversion; every
                    // path that does not retry ends with return.
                    while (true) {
                        try {
                            DocManagerResult result = KHDocManager.DocManager.ConvertDocument(originalFilePath.FullName, string.Empty);
                            //output to file
                            File.AppendAllText(csvFilePath, oItem.TDCode + "," + oItem.TDPath + ",");
                            if (result.DocManagerException == null) {
                                // Nothing new was produced, so the stored path is kept. Setting
                                // TDNewPath to TDPath also makes the two types equal, which later
                                // stops the delete.
                                if (result.DocManagerAdditionalOutputCode == KHDocManager.DocManagerResult.AdditionalOutputCode.ALL_PAGES_ALREADY_EXIST_IN_DESTINATION_FORMAT) {
                                    oItem.TDNewPath = oItem.TDPath;
                                    File.AppendAllText(csvFilePath, "File already in correct format");
                                } else {
                                    // Setting TDNewPath also derives TDNewType, which updatePaths
                                    // writes to the database and the delete step compares.
                                    oItem.TDNewPath = result.Output;
                                    if (!DBConn.updatePaths(oItem)) {
                                        // The database still names the original, so it is kept.
                                        File.AppendAllText(csvFilePath, "Database update failed\n");
                                        notConvertedFiles++;
                                        return;
                                    }
                                    File.AppendAllText(csvFilePath, "File converted successfully");
                                }
                                convertedFiles++;
                            } else {
                                File.AppendAllText(csvFilePath, "Conversion failed, " + result.DocManagerException.Message);
                                notConvertedFiles++;
                            }
                            File.AppendAllText(csvFilePath, "\n");
                            //delete doc;
                            deleteOriginal:
                            try {
                                // Deletes only after a successful conversion that changed the
                                // extension. For example, letter.doc converted to letter.docx
                                // gives DOC versus DOCX, so the .doc file is removed.
                                if (oItem.TDType != oItem.TDNewType && result.DocManagerException == null) {
                                    originalFilePath.Delete();
                                }
                            } catch (Exception ex) {
                                DialogResult ret = MessageBox.Show("Unable to Delete this Document: " + originalFilePath.FullName + "\n" + ex, "Warning", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);
                                if (ret == DialogResult.Abort) {
                                    return;
                                } else if (ret == DialogResult.Retry) {
                                    // Retry repeats only the delete, not the conversion or the CSV
                                    // row.
                                    goto deleteOriginal;
                                } else if (ret == DialogResult.Ignore) {
                                    return;
                                }
                            }
                        } catch (Exception ex) {
                            // Reached when the conversion call or a CSV write throws.
                            DialogResult ret = MessageBox.Show("Unable to open this Document: " + oItem.TDPath + "\n" + ex, "Warning", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);
                            if (ret == DialogResult.Abort) {
                                return;
                            } else if (ret == DialogResult.Retry) {
                                // Retry restarts from the top of the inner loop, running the
                                // conversion again.
                                continue;
                            } else if (ret == DialogResult.Ignore) {
                                // Ignore counts the document as not converted. Abort returns with
                                // both counters unchanged.
                                notConvertedFiles++;
                            }
                        }
                        return;
                    }
                }
                // Only a file that did not exist at entry gets here.
                notConvertedFiles++;
            }
        }

        public int convFiles() {
            return convertedFiles;
        }
        public int notConvFiles() {
            return notConvertedFiles;
        }
    }
}
