/*
 * Renders XSL-FO to PDF through the Apache FOP batch script kept under the web application's
 * App_Lib folder. Generovat writes the input to a GUID-named file in a fopTemp subfolder of the
 * temp directory, and ExecuteCommand runs the script through cmd.exe with captured output and a
 * timeout. NacteSoubor then reads the resulting PDF, and UkliditPosobe deletes both files whatever
 * the outcome. Success is judged by whether the PDF exists, not by the exit code. Leftover
 * processes are killed through WMI, which ties the code to Windows.
 */
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Security.Service;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Threading;
using System.Web;

namespace Telvovio.Psr.Server
{
    public class GPsrApacheFopXslFoJava : GAppLogic
    {
        public byte[] ConvertPDF(byte[] bytes)
        {
            return Generovat(bytes);
        }

        public byte[] Generovat(byte[] bytes)
        {
            GString path = CreateDirectoryInTemp("fopTemp");
            // A new GUID for each call keeps concurrent conversions, which share the fopTemp
            // folder, from overwriting each other's files.
            string fileName = string.Format("{0}", Guid.NewGuid());
            string cestaXml = path + "/" + fileName + ".xml";
            string cestaPDf = path + "/" + fileName + ".pdf";
            UlozSoubor(cestaXml, bytes);
            byte[] ret;
            try
            {
                string info = ExecuteCommand(cestaXml, cestaPDf);
                // Reading happens before cleanup; if FOP produced no PDF, the diagnostic text from
                // ExecuteCommand goes into the exception, and the temp files are removed as well.
                ret = NacteSoubor(cestaPDf, info);
            }
            finally
            {
                UkliditPosobe(cestaXml, cestaPDf);
            }

            return ret;
        }

        private string ExecuteCommand(GString CestaXml, GString CestaPDf)
        {
            // result records the last stage reached and ends up in the returned diagnostic text.
            string result = "Zacatek";
            // Stays 99999 when the process does not exit within the timeout.
            int exitCode = 99999;
            // HttpContext.Current must be set; outside a request it is null, and this line throws
            // before any try block.
            string cestaKBataku = HttpContext.Current.Request.MapPath("~/Gin/Psr/App_Lib/ApacheFop/v1");
            string pomocAr = "";
            string workingDirectory = "";
            result = "foldery zalozeny";
            if (Directory.Exists(cestaKBataku) && File.Exists(cestaKBataku + @"/fop.bat"))
            {
                try
                {
                    result = "bat existuje";
                    string cestaXml = CestaXml;
                    string cestaPDf = CestaPDf;

                    string output = null;
                    string error = null;
                    StringBuilder outputBuilder = new StringBuilder();
                    StringBuilder errorBuilder = new StringBuilder();
                    // Milliseconds. The value applies to WaitForExit and then to each stream-end
                    // wait, so one call can wait up to about three minutes.
                    int timeout = 60000;

                    using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                    using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                    using (Process process = new Process())
                    {
                        ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
                        // With /c, cmd exits when fop finishes. The paths are quoted, and the whole
                        // command is quoted once more, since cmd strips the outer pair of quotes.
                        processStartInfo.Arguments = "/c \"\"" + cestaKBataku + @"\fop"" -fo """ +
                                                                cestaXml + "\" -pdf \"" + cestaPDf +
                                                                "\" -c conf/fop.xconf\"";
                        pomocAr = processStartInfo.Arguments.ToString();

                        // Normalised to forward slashes; the relative conf/fop.xconf in the
                        // arguments resolves against this directory.
                        workingDirectory = cestaKBataku.Replace(@"\\", @"\").Replace(@"\", @"/");
                        processStartInfo.WorkingDirectory = workingDirectory; 
                        processStartInfo.CreateNoWindow = true;
                        // Shell execution has to be off for standard output and error to be
                        // redirected.
                        processStartInfo.UseShellExecute = false;
                        processStartInfo.RedirectStandardError = true;
                        processStartInfo.RedirectStandardOutput = true;

                        process.StartInfo = processStartInfo;

                        try
                        {
                            // A null Data marks the end of the stream and signals the matching
                            // wait handle. Both handlers are attached before Start, and
                            // BeginOutputReadLine and BeginErrorReadLine follow Start, as Process
                            // requires. Reading both streams asynchronously keeps a full pipe
                            // buffer from blocking fop.
                            process.OutputDataReceived += (sender, e) =>
                            {
                                if (e.Data == null)
                                {
                                    outputWaitHandle.Set();
                                }
                                else
                                {
                                    outputBuilder.AppendLine(e.Data);
                                }
                            };
                            process.ErrorDataReceived += (sender, e) =>
                            {
                                if (e.Data == null)
                                {
                                    errorWaitHandle.Set();
                                }
                                else
                                {
                                    errorBuilder.AppendLine(e.Data);
                                }
                            };

                            process.Start();

                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();

                            // On timeout the process keeps running until KillProcessAndChildren
                            // below stops it.
                            if (process.WaitForExit(timeout))
                            {
                                // Process completed. Check process.ExitCode here.
                                exitCode = process.ExitCode;
                            }
                            else
                            {
                                // Timed out.
                                 result = "Start neproběhl";
                            }
                            output = outputBuilder.ToString();
                            error = errorBuilder.ToString();
                        }
                        finally
                        {
                            outputWaitHandle.WaitOne(timeout);
                            errorWaitHandle.WaitOne(timeout);
                        }

                        result = "Hotovo  :" +
                            "  ##### output >>" + (string.IsNullOrEmpty(output) ? "(none)" : output) +
                            " ##### error>>" + (
                                string.IsNullOrEmpty(error) ? "(none)"
                                    : error + " ##### ExitCode: " + exitCode.ToString()
                                , "ExecuteCommand");

                        // Kills fop's child processes as well as cmd, should any still run.
                        KillProcessAndChildren(process.Id);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while starting or waiting, including a GException, is wrapped as
                    // FOP31955047.
                    throw new GException(XlfConstants.FOP31955047, e);
                }
            }
            else
            {
                // Raised when the script folder or fop.bat is missing.
                throw new GException(XlfConstants.FOP31955045);
            }

            // The returned text serves diagnostics only: it lists the paths, arguments, working
            // directory and result, separated by marker strings.
            return "cestaXML " + CestaXml
                    + " ############## | ########## " + "CestaPDf " + CestaPDf
                    + " ############## | ########## " + "cestaKBataku " + cestaKBataku
                    + " ############## | ########## " + "argumrnt " + pomocAr
                    + " ############## | ########## " + "workingDirectory " + workingDirectory
                    + " ############## | ########## " + " ret:  " + result;
        }

        public void UlozSoubor(GString cesta, byte[] data)
        {
            File.WriteAllBytes(cesta, data);
        }

        /// <summary>
        /// A missing file throws GException FOP31955044 carrying info, the ExecuteCommand text, so
        /// the error shows what fop reported.
        /// </summary>
        public byte[] NacteSoubor(GString cesta, GString info)
        {
            byte[] content = null;
            if (File.Exists(cesta))
            {
                content = File.ReadAllBytes(cesta);
            }
            else
            {
                throw new GException(XlfConstants.FOP31955044, info);
            }

            return content;
        }

        /// <summary>
        /// Delete errors are swallowed, so cleanup in the finally block of Generovat cannot replace
        /// the PDF result or the original exception.
        /// </summary>
        public void UkliditPosobe(GString cestaXml, GString cestaPDf)
        {
            try
            {
                if (File.Exists(cestaXml))
                {
                    File.Delete(cestaXml);
                }
                if (File.Exists(cestaPDf))
                {
                    File.Delete(cestaPDf);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The name is appended directly to the temp path after backslashes become slashes, so
        /// C:\Tmp\ gives C:/Tmp/fopTemp. The folder is created when absent and reused afterwards.
        /// </summary>
        public GString CreateDirectoryInTemp(GString directoryName)
        {
            GString vystup = GString.Null;
            GString pathTemp = GTempFiles.GetTempDirectory().Replace(@"\", @"/");
            vystup = pathTemp + directoryName;
            if (!Directory.Exists(vystup))
            {
                Directory.CreateDirectory(vystup);
            }
            return vystup;
        }

        /// <summary>
        /// Walks the process tree depth first: children, found by their ParentProcessID in
        /// Win32_Process, are killed before their parent. Pid 0 is skipped, and a process that has
        /// already exited makes GetProcessById throw ArgumentException, which is ignored.
        /// </summary>
        private static void KillProcessAndChildren(int pid)
        {
            if (pid == 0)
            {
                return;
            }
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "Select * From Win32_Process Where ParentProcessID=" + pid))
            using (ManagementObjectCollection moc = searcher.Get())
            {
                foreach (ManagementObject mo in moc)
                {
                    using (mo)
                    {
                        KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
                    }
                }
            }
            try
            {
                Process proc = Process.GetProcessById(pid);
                proc.Kill();
            }
            catch (ArgumentException)
            {
                //  Process already exited.
            }
        }
    }
}
