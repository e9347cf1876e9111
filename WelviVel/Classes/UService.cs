using System.Diagnostics;
using System.ServiceProcess;

namespace WelviVel.Classes
{
    internal class UService
    {
        /// <summary>
        /// Waits this long for the new status; a service that doesn't reach it throws
        /// System.ServiceProcess.TimeoutException.
        /// </summary>
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Only a Stopped service is started; in any other state the call does nothing.
        /// </summary>
        public static void Start(string serviceName)
        {
            ServiceController sc = new ServiceController(serviceName);

            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                // Start the service if the current status is stopped.

                // Start the service, and wait until its status is "Running".
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            }
        }
        public static void Stop(string serviceName)
        {
            ServiceController sc = new ServiceController(serviceName);

            // Only a Running service is stopped; paused or pending states are left alone.
            if(sc.Status == ServiceControllerStatus.Running)
            {
                // Stop the service if the current status is running.

                // Stop the service, and wait until its status is "Stopped".
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
            }
        }

        public static ServiceControllerStatus GetStatus(string serviceName)
        {
            ServiceController sc = new ServiceController(serviceName);
            return sc.Status;
        }

        public static string GetDisplayName(string serviceName)
        {
            ServiceController sc = new ServiceController(serviceName);

            return sc.DisplayName;
        }

        public static ServiceStartMode GetStartMode(string serviceName)
        {
            ServiceController sc = new ServiceController(serviceName);

            return sc.StartType;
        }

        public static void OpenServicesWindow()
        {
            ProcessStartInfo processInfo = new ProcessStartInfo
            {
                FileName = "services.msc",
                UseShellExecute = true,
            };

            Process.Start(processInfo);
        }

        public static string TryGetStartServiceAs(string serviceName)
        { 
            string ret = "";
            // https://stackoverflow.com/questions/12720819/how-to-know-with-which-account-a-windows-service-is-running-from-c-sharp-code

            if (serviceName != null && serviceName.IndexOfAny(new[] { '&', '|', '<', '>', '^', '"', '%', '(', ')' }) >= 0)
                return ret;

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "cmd",
                Arguments = $"/C sc qc {serviceName} | Find \"SERVICE_START_NAME\" > servicesTmp.txt",
                UseShellExecute = true,        
            };
            
            Process cmd = Process.Start(psi);

            // The process is not awaited; if sc takes longer than this, the file is missing or
            // partly written and "" is returned.
            Thread.Sleep(500); // Give the file a chance to be created

            if (File.Exists("servicesTmp.txt"))
            {
                string text = File.ReadLines("servicesTmp.txt").FirstOrDefault() ?? "";


                if(text.Contains("SERVICE_START_NAME"))
                {
                    // A line like "SERVICE_START_NAME : LocalSystem" gives "LocalSystem"; for a
                    // name that itself contains ':' only the part before it is returned.
                    var lineItems = text.Split(':');

                    if (lineItems.Count() > 1)
                    {
                        ret = lineItems[1].Trim();
                    }
                }

                File.Delete("servicesTmp.txt");
            }



            return ret; 
        }
    }
}
