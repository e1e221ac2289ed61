// Stands in for IIS: serves an ASP.NET web application folder (the ALServices web services) on
// 127.0.0.1, because Debian's xsp4 does not start on Mono 6.8.
//   mono AspNetHost.exe <web application folder> [port]
// The port defaults to the "Port" setting of AspNetHost.exe.config (8080, as in Welbeza.xml).
// As IIS's virtual directory, the folder's name is the application's path: ALServices answers
// http://127.0.0.1:<port>/ALServices/X.asmx. The site's root, as in an IIS layout of this installation, is the
// installation folder (HKLM\SOFTWARE\WELBEZA "Installed Path", written by Installation/register.sh): other paths
// (the tenants' scripts /<Tenant>/Common/JS/x.js, their downloads /<Tenant>/Download/...) are its static files, and
// a path with no file there answers 404. The process runs in the application folder, as xsp does when started there.
// ApplicationHost builds the ASP.NET application domain for the folder; the HttpListener runs
// inside that domain (an HttpListenerContext cannot cross domains) and hands each request to
// HttpRuntime.ProcessRequest through ListenerWorkerRequest.
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Web.Hosting;
using Microsoft.Win32;

namespace AspNetHost
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: AspNetHost.exe <web application folder> [port]");
                return 1;
            }
            string strPhysicalDir = Path.GetFullPath(args[0]);
            int iPort = int.Parse(args.Length > 1 ? args[1] : (ConfigurationManager.AppSettings["Port"] ?? "8080"));

            // The ASP.NET domain loads the listener's assembly from the application's bin folder.
            string strBinDir = Path.Combine(strPhysicalDir, "bin");
            Directory.CreateDirectory(strBinDir);
            string strHostPath = typeof(Program).Assembly.Location;
            File.Copy(strHostPath, Path.Combine(strBinDir, Path.GetFileName(strHostPath)), true);

            string strVirtualDir = "/" + Path.GetFileName(strPhysicalDir.TrimEnd(Path.DirectorySeparatorChar));
            Directory.SetCurrentDirectory(strPhysicalDir);
            Listener objListener = (Listener)ApplicationHost.CreateApplicationHost(typeof(Listener), strVirtualDir, strPhysicalDir);
            string strPrefix = "http://127.0.0.1:" + iPort + "/";
            objListener.Start(strPrefix, (string)Registry.LocalMachine.OpenSubKey("SOFTWARE\\WELBEZA").GetValue("Installed Path"));
            Console.WriteLine("Serving " + strPhysicalDir + " at " + strPrefix + strVirtualDir.TrimStart('/'));

            ManualResetEvent objStop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) { e.Cancel = true; objStop.Set(); };
            objStop.WaitOne();
            objListener.Stop();
            return 0;
        }
    }
}
