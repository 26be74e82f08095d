/*
 * Wraps the service control manager calls of advapi32. Each method opens the manager with only the
 * rights it needs, then opens or creates the service. It closes every handle it obtained and
 * reports success by whether the service handle was nonzero.
 */
using System;
using System.Runtime.InteropServices;
using Arcane.Engine.Tools.WinServices;

namespace Arcane.Engine.Tools
{
    /// <summary>
    /// Looks up and installs Windows services through the service control manager in advapi32.
    /// </summary>
    internal static class WinServiceManager
    {
        /// <summary>
        /// The service type for a program that runs as the only service in its own process.
        /// </summary>
        private const int ServiceWin32OwnProcess = 0x00000010;

        /// <summary>
        /// The A entry points take ANSI strings, which matches the default marshalling of string
        /// parameters.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerA")]
        private static extern IntPtr OpenSCManager(string MachineName, string DatabaseName, ServiceManagerRights DesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceA")]
        private static extern IntPtr OpenService(IntPtr Manager, string Name, ServiceRights DesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "CreateServiceA")]
        private static extern IntPtr CreateService(IntPtr Manager, string Name, string DisplayName, ServiceRights DesiredAccess, int ServiceType,
            ServiceBootFlag StartType, ServiceError ErrorControl, string BinaryPathName, string LoadOrderGroup, IntPtr TagId, string Dependencies,
            string ServiceStartName, string Password);

        [DllImport("advapi32.dll")]
        private static extern bool CloseServiceHandle(IntPtr Handle);

        public static bool IsServiceInstalled(string Name)
        {
            // Failing to reach the manager is reported as not installed.
            IntPtr Manager = OpenSCManager(null, null, ServiceManagerRights.Connect);
            if (Manager == IntPtr.Zero)
                return false;
            IntPtr Service = OpenService(Manager, Name, ServiceRights.QueryStatus);
            if (Service != IntPtr.Zero)
                CloseServiceHandle(Service);
            CloseServiceHandle(Manager);
            // The handle is only compared with zero after closing. A missing service and one this
            // process may not query both give false.
            return Service != IntPtr.Zero;
        }

        public static bool Install(string Name, string DisplayName, string ExecutablePath)
        {
            IntPtr Manager = OpenSCManager(null, null, ServiceManagerRights.Connect | ServiceManagerRights.CreateService);
            if (Manager == IntPtr.Zero)
                return false;
            // Creates an auto-start service with normal error control. The null start name and
            // password run it under the LocalSystem account, and an existing name makes creation
            // fail.
            IntPtr Service = CreateService(Manager, Name, DisplayName, ServiceRights.QueryStatus | ServiceRights.Start, ServiceWin32OwnProcess,
                ServiceBootFlag.AutoStart, ServiceError.Normal, ExecutablePath, null, IntPtr.Zero, null, null, null);
            if (Service != IntPtr.Zero)
                CloseServiceHandle(Service);
            CloseServiceHandle(Manager);
            return Service != IntPtr.Zero;
        }
    }
}
