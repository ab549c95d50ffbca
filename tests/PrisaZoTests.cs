using System;
using System.IO;
using System.Linq;
using Xunit;

// The tests share KEYHOUSE_CONNECTION and the stand-in database files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrisaZo.Tests {
    public class PrisaZoTests : IDisposable {
        /// <summary>
        /// A new GUID per instance keeps each test's copies, converted files, report and log apart
        /// from every other run.
        /// </summary>
        private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "PrisaZo.Tests", Guid.NewGuid().ToString());

        // A copy of the sample database and templates, connected as the start connects it.
        public PrisaZoTests() {
            Directory.CreateDirectory(m_sFolder);
            foreach (string sFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample")))
                File.Copy(sFile, Path.Combine(m_sFolder, Path.GetFileName(sFile)));
            Environment.SetEnvironmentVariable("KEYHOUSE_CONNECTION", "Provider=SQLOLEDB;Data Source=" + Path.Combine(m_sFolder, "keyhouse.xml"));
            // Stops a test at setup when the copied database cannot be connected, before any
            // conversion or log check runs.
            Assert.True(new DatabaseCon().DBConnectionTest());
        }

        public void Dispose() {
            // The recursive delete also removes files the test created: the converted documents,
            // report.csv and keyhouse.log.
            Directory.Delete(m_sFolder, true);
        }

        private string InFolder(string sName) {
            return Path.Combine(m_sFolder, sName);
        }

        private string Log() {
            // The log exists only after the first non-query statement. Returning an empty string
            // lets the DoesNotContain checks pass when nothing was executed.
            return File.Exists(InFolder("keyhouse.log")) ? File.ReadAllText(InFolder("keyhouse.log")) : string.Empty;
        }

        private TemplateDoc Doc(string sCode, string sName) {
            // TDType is left unset here; only the code and path inside the temporary folder are
            // given.
            return new TemplateDoc { TDCode = sCode, TDPath = InFolder(sName) };
        }

        [Fact]
        public void ConnectionTestFailsWhenTheDatabaseIsMissing() {
            Environment.SetEnvironmentVariable("KEYHOUSE_CONNECTION", "Data Source=" + InFolder("missing.xml"));
            Assert.False(new DatabaseCon().DBConnectionTest());
        }

        [Fact]
        public void BackupDropsTheOldBackupThenCopiesTheTable() {
            new DatabaseCon().BackupTemplateDocuments();
            string sLog = Log();
            int iDrop = sLog.IndexOf("DROP TABLE [dbo].[TemplateDocuments_Backup]");
            Assert.True(iDrop >= 0);
            // This fails both when the copy statement is missing (IndexOf gives -1) and when it
            // was logged before the drop.
            Assert.True(sLog.IndexOf("select * into TemplateDocuments_Backup from templatedocuments") > iDrop);
        }

        [Fact]
        public void ListingCreatesTheProcedureAndReturnsItsRows() {
            var listDocs = new DatabaseCon().RetrieveFilepathList();
            // The newline and seven spaces must match the procedure text exactly as it was logged.
            Assert.Contains("CREATE PROCEDURE\n       [dbo].[ky_NETSPGetTemplateDocuments]", Log());
            Assert.Equal(new[] { "FAX fax.doc DOC", "LETTER letter.doc DOC", "MEMO memo.docx DOCX" },
                listDocs.Select(oItem => oItem.TDCode + " " + oItem.TDPath + " " + oItem.TDType));
        }

        [Fact]
        public void ConversionReplacesAnOlderFormatAndUpdatesTheDatabase() {
            Convert oConvert = new Convert();
            oConvert.ConvertDocuments(Doc("LETTER", "letter.doc"), false, InFolder("report.csv"));
            Assert.True(File.Exists(InFolder("letter.docx")));
            Assert.False(File.Exists(InFolder("letter.doc")));
            // Each report line is code, original path and outcome, separated by commas and ending
            // in a newline.
            Assert.Equal("LETTER," + InFolder("letter.doc") + ",File converted successfully\n", File.ReadAllText(InFolder("report.csv")));
            Assert.Contains("@FILEPATH1 = " + InFolder("letter.docx") + "\n", Log());
            Assert.Contains("@NewType = DOCX\n@FILEPATH3 = " + InFolder("letter.docx") + "\n@CODE = LETTER\n", Log());
            Assert.Equal(1, oConvert.convFiles());
        }

        [Fact]
        public void ADocxIsLeftAsItIs() {
            Convert oConvert = new Convert();
            oConvert.ConvertDocuments(Doc("MEMO", "memo.docx"), false, InFolder("report.csv"));
            Assert.Equal("MEMO," + InFolder("memo.docx") + ",File already in correct format\n", File.ReadAllText(InFolder("report.csv")));
            Assert.True(File.Exists(InFolder("memo.docx")));
            Assert.DoesNotContain("UPDATE", Log());
            Assert.Equal(1, oConvert.convFiles());
        }

        [Fact]
        public void AMissingFileOrACanceledCallConvertsNothing() {
            Convert oConvert = new Convert();
            // fax.doc is listed in the database but not copied from the sample folder, so it
            // counts as not converted.
            oConvert.ConvertDocuments(Doc("FAX", "fax.doc"), false, InFolder("report.csv"));
            Assert.Equal(1, oConvert.notConvFiles());
            // With true, nothing is done: letter.doc stays, neither counter moves, and no report
            // file is written for either call.
            oConvert.ConvertDocuments(Doc("LETTER", "letter.doc"), true, InFolder("report.csv"));
            Assert.True(File.Exists(InFolder("letter.doc")));
            Assert.Equal(1, oConvert.notConvFiles());
            Assert.Equal(0, oConvert.convFiles());
            Assert.False(File.Exists(InFolder("report.csv")));
        }

        [Fact]
        public void AFailedConversionIsReportedWithItsReason() {
            File.WriteAllText(InFolder("sheet.csv"), "a,b\n1,2\n");
            Convert oConvert = new Convert();
            oConvert.ConvertDocuments(Doc("SHEET", "sheet.csv"), false, InFolder("report.csv"));
            Assert.StartsWith("SHEET," + InFolder("sheet.csv") + ",Conversion failed, ", File.ReadAllText(InFolder("report.csv")));
            Assert.Contains("Error", File.ReadAllText(InFolder("report.csv")));
            Assert.True(File.Exists(InFolder("sheet.csv")));
            Assert.Equal(1, oConvert.notConvFiles());
            Assert.DoesNotContain("UPDATE", Log());
        }
    }
}
