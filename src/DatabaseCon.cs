/*
 * Wraps the KHData object's OLE DB connection for the converter. It makes sure a stored procedure
 * listing template documents exists and reads its rows, backs up the TemplateDocuments table, and
 * writes a converted document's new path and type back. Paths leave the database with a mapped
 * drive letter replaced by its UNC alias, and come back with the alias turned into the drive
 * letter again, both through the UNCAlias table. Read and update errors are shown in dialogs,
 * while ExecuteStatement lets exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using KeyhouseData;

namespace PrisaZo {
    class DatabaseCon {
        /// <summary>
        /// Created lazily by KHD, so all methods of one instance share one KHData object and its
        /// connection.
        /// </summary>
        private KeyhouseData.KHData m_oKHD;

        public KHData KHD() {
            if (m_oKHD == null)
                m_oKHD = new KeyhouseData.KHData();
            return m_oKHD;
        }
        /// <summary>
        /// Returns true if the connection is already open or opens now; any exception from Open
        /// gives false.
        /// </summary>
        public bool DBConnectionTest() {
            OleDbConnection conn = KHD().KeyhouseConnection();
            if (conn.State != System.Data.ConnectionState.Open) {
                try {
                    conn.Open();
                    return true;
                } catch {
                    return false;
                }
            } else {
                return true;
            }
        }
        
        /// <summary>
        /// Find the file path of all Template Documents.
        /// </summary>
        /// <returns></returns>
        public List<TemplateDoc> RetrieveFilepathList() {
            // The procedure is created only when KYScriptLog lacks the matching row and no
            // procedure of that name exists, so repeated calls leave an existing one unchanged.
            // Quotes inside the EXEC text are doubled because the procedure body is itself a
            // quoted literal.
            string sQuery;
            sQuery = "IF NOT EXISTS\n";
            sQuery += "  (SELECT TOP 1 1\n";
            sQuery += "     FROM [dbo].[KYScriptLog] [KSL]\n";
            sQuery += "    WHERE [KSL].[MajorVersion] = 5\n";
            sQuery += "      AND [KSL].[MinorVersion] = 4\n";
            sQuery += "      AND [KSL].[Build] = 6)\n";
            sQuery += "  BEGIN\n";
            sQuery += "    IF NOT EXISTS\n";
            sQuery += "      (SELECT TOP 1 1\n";
            sQuery += "         FROM SYS.[objects] SO\n";
            sQuery += "        WHERE SO.[name] = 'ky_NETSPGetTemplateDocuments'\n";
            sQuery += "          AND SO.[type] = 'P')\n";
            sQuery += "      BEGIN\n";
            sQuery += "        EXEC ('\n";
            sQuery += "CREATE PROCEDURE\n";
            sQuery += "       [dbo].[ky_NETSPGetTemplateDocuments]\n";
            sQuery += "AS\n";
            sQuery += "/*************************************************************************\n";
            sQuery += " *\n";
            sQuery += " * [dbo].[ky_NETSPGetTemplateDocuments]\n";
            sQuery += " * Get List of Template Documents - originally written for PrisaZo\n";
            sQuery += " *\n";
            sQuery += " * Modification History\n";
            sQuery += " * 2016-10-05   Alex Sample        Created\n";
            sQuery += " *\n";
            sQuery += " *************************************************************************/\n";
            sQuery += "BEGIN\n";
            sQuery += "    SELECT RTRIM([TD].[CODE])                                                        AS [CODE],\n";
            // A path whose second character is a colon, and whose drive letter has an alias, has
            // its first two characters replaced by that alias. With alias U for drive K,
            // K:\a\b.doc becomes U\a\b.doc. Other paths are only trimmed.
            sQuery += "           CASE WHEN [UNC].[UNC] IS NULL\n";
            sQuery += "                     THEN RTRIM(ISNULL([TD].[FILEPATH], ''''))\n";
            sQuery += "                ELSE   [UNC].[UNC]\n";
            sQuery += "                     + SUBSTRING(RTRIM(ISNULL([TD].[FILEPATH], '''')),\n";
            sQuery += "                                 3,\n";
            sQuery += "                                 LEN(RTRIM(ISNULL([TD].[FILEPATH], ''''))) - 2) END    AS [FILEPATH],\n";
            sQuery += "           RTRIM(ISNULL([TD].[NAME], ''''))                                            AS [NAME],\n";
            sQuery += "           RTRIM(ISNULL([TD].[TYPE], ''''))                                            AS [TYPE]\n";
            sQuery += "      FROM [dbo].[TemplateDocuments] [TD]\n";
            sQuery += "           LEFT OUTER JOIN [dbo].[UNCAlias] [UNC]\n";
            sQuery += "                        ON SUBSTRING([TD].[FilePath], 2, 1) = '':''\n";
            sQuery += "                       AND [UNC].[Drive] = SUBSTRING([TD].[FilePath], 1, 1)\n";
            sQuery += "  ORDER BY [TD].[CODE]\n";
            sQuery += "END')\n";
            sQuery += "      END\n";
            sQuery += "  END";
            // Exceptions from this creation step are not caught here and reach the caller.
            ExecuteStatement(sQuery);

            DataSet dsFiles = null;
            try {
                // A failure is shown; the caller then receives an empty list and has nothing to
                // convert.
                dsFiles = KHD().FillDataSet("[dbo].[ky_NETSPGetTemplateDocuments]", true);
            } catch (Exception ex) {
                MessageBox.Show("Unable to retrieve the Template Documents\n" + ex, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            List<TemplateDoc> listTDFilepath = new List<TemplateDoc>();

            // Only CODE and FILEPATH are read. NAME and TYPE are ignored, and TDType is taken from
            // the path's extension instead.
            if (dsFiles != null && dsFiles.Tables != null && dsFiles.Tables.Count > 0 && dsFiles.Tables[0].Rows != null && dsFiles.Tables[0].Rows.Count > 0) {
                foreach (DataRow dr in dsFiles.Tables[0].Rows) {
                    TemplateDoc temp = new TemplateDoc();
                    temp.TDCode = dr["CODE"].ToString();
                    temp.TDPath = dr["FILEPATH"].ToString();
                    listTDFilepath.Add(temp);
                }
            }
            return listTDFilepath;
        }

        //Update the Keyhouse database; false when the update failed and was not retried
        public bool updatePaths(TemplateDoc oItem) {
            try {
                string update;
                // Reverses the mapping in RetrieveFilepathList. The alias whose UNC text starts
                // the new path is replaced by its drive letter and a colon, so with alias U for
                // drive K, U\a\b.docx is stored as K:\a\b.docx. With no matching alias the path is
                // stored as given.
                update = "UPDATE [TD]";
                update += "\n   SET [TD].[FILEPATH] = CASE WHEN [UNC].[UNC] IS NULL";
                update += "\n                                   THEN ?";
                update += "\n                              ELSE REPLACE(?, [UNC].[UNC], [UNC].[Drive] + ':') END,";
                update += "\n       [TD].[TYPE] = ?";
                update += "\n  FROM [dbo].[TemplateDocuments] [TD]";
                update += "\n       LEFT OUTER JOIN [dbo].[UNCAlias] [UNC]";
                update += "\n                    ON [UNC].[UNC] = SUBSTRING(?, 1, LEN([UNC].[UNC]))";
                update += "\n WHERE [TD].[CODE] = ?";
                OleDbCommand dbcmd = new OleDbCommand(update) {
                    Connection = KHD().KeyhouseConnection()
                };
                // OLE DB binds the ? markers by position, so these five Add calls must follow the
                // order of the markers in the text, and the names play no part. The new path fills
                // three of the markers.
                dbcmd.Parameters.Add("@FILEPATH1", OleDbType.VarWChar).Value = oItem.TDNewPath;
                dbcmd.Parameters.Add("@FILEPATH2", OleDbType.VarWChar).Value = oItem.TDNewPath;
                dbcmd.Parameters.Add("@NewType", OleDbType.VarWChar).Value = oItem.TDNewType;
                dbcmd.Parameters.Add("@FILEPATH3", OleDbType.VarWChar).Value = oItem.TDNewPath;
                dbcmd.Parameters.Add("@CODE", OleDbType.VarWChar).Value = oItem.TDCode;
                dbcmd.ExecuteNonQuery();
                return true;
            } catch (Exception ex) {
                // Retry calls the method again, once per answer. Abort and Ignore both return
                // false.
                if (MessageBox.Show("Unable to execute Database update query\n" + ex, "Warning", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning) == DialogResult.Retry)
                    return updatePaths(oItem);
                return false;
            }
        }

        //Create backup for TemplateDocuments
        public void BackupTemplateDocuments() {
            // The old backup is dropped first because SELECT INTO needs a target table that does
            // not exist yet.
            ExecuteStatement("IF EXISTS(SELECT TOP 1 1 FROM SYS.[objects] SO WHERE SO.[name] = 'TemplateDocuments_Backup' AND SO.[type] = 'U') BEGIN DROP TABLE [dbo].[TemplateDocuments_Backup] END");
            ExecuteStatement("select * into TemplateDocuments_Backup from templatedocuments");
        }

        //General purpose to execute a sql statement
        public void ExecuteStatement(string statement) {
            // Runs on the shared KHData connection with no error handling, so a failing statement
            // throws to the caller.
            OleDbCommand dbcmd = new OleDbCommand(statement) {
                Connection = KHD().KeyhouseConnection()
            };
            dbcmd.ExecuteNonQuery();
        }
    }
}
