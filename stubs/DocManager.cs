// Stand-in for Keyhouse's document manager (KHDocManager), which can't be had here: DOCX is the
// destination format, and LibreOffice (soffice) does the conversion. Only the members that PrisaZo
// calls.
using System;
using System.Diagnostics;
using System.IO;

namespace KHDocManager {
    public class DocManagerResult {
        public enum AdditionalOutputCode {
            NONE,
            ALL_PAGES_ALREADY_EXIST_IN_DESTINATION_FORMAT
        }

        public Exception DocManagerException;
        public AdditionalOutputCode DocManagerAdditionalOutputCode;
        public string Output;
    }

    public static class DocManager {
        public static DocManagerResult ConvertDocument(string sPath, string sDestination) {
            DocManagerResult oResult = new DocManagerResult();
            if (Path.GetExtension(sPath).Equals(".docx", StringComparison.OrdinalIgnoreCase)) {
                oResult.DocManagerAdditionalOutputCode = DocManagerResult.AdditionalOutputCode.ALL_PAGES_ALREADY_EXIST_IN_DESTINATION_FORMAT;
                oResult.Output = sPath;
                return oResult;
            }
            string sFolder = sDestination == string.Empty ? Path.GetDirectoryName(sPath) : sDestination;
            string sOutput = Path.Combine(sFolder, Path.GetFileNameWithoutExtension(sPath) + ".docx");
            DateTime dtStart = DateTime.UtcNow;
            ProcessStartInfo oStart = new ProcessStartInfo("soffice", "--headless --convert-to docx --outdir \"" + sFolder + "\" \"" + sPath + "\"") {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process oProcess = Process.Start(oStart)) {
                string sReason = oProcess.StandardError.ReadToEnd() + oProcess.StandardOutput.ReadToEnd();
                oProcess.WaitForExit();
                if (File.Exists(sOutput) && File.GetLastWriteTimeUtc(sOutput) >= dtStart)
                    oResult.Output = sOutput;
                else
                    oResult.DocManagerException = new Exception(sReason.Trim());
            }
            return oResult;
        }
    }
}
