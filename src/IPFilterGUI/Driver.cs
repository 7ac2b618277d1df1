using System;
using System.Runtime.InteropServices;

namespace IPFilterGUI
{
	/// <summary>
	/// Handle of the filter driver's device and the service calls that install and remove it. The
	/// I/O calls return -1 on failure, with the Win32 error left for Marshal.GetLastWin32Error,
	/// else the number of bytes returned. While no device is open they return -1 at once. The poll
	/// thread and the UI thread call them at the same time, so the handle is guarded by a lock.
	/// </summary>
	internal class Driver
	{
		const uint GENERIC_READ = 0x80000000;
		const uint GENERIC_WRITE = 0x40000000;
		const uint OPEN_EXISTING = 3;
		static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
		const uint SERVICE_ALL_ACCESS = 0xF01FF;
		const uint SERVICE_KERNEL_DRIVER = 1;
		const uint SERVICE_DEMAND_START = 3;
		const uint SERVICE_ERROR_NORMAL = 1;
		const uint SERVICE_CONTROL_STOP = 1;

		[StructLayout(LayoutKind.Sequential)]
		struct SERVICE_STATUS
		{
			public uint dwServiceType;
			public uint dwCurrentState;
			public uint dwControlsAccepted;
			public uint dwWin32ExitCode;
			public uint dwServiceSpecificExitCode;
			public uint dwCheckPoint;
			public uint dwWaitHint;
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, uint nInBufferSize, [Out] byte[] lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool CloseHandle(IntPtr hObject);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern IntPtr CreateService(IntPtr hSCManager, string lpServiceName, string lpDisplayName, uint dwDesiredAccess, uint dwServiceType, uint dwStartType, uint dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern bool StartService(IntPtr hService, uint dwNumServiceArgs, IntPtr lpServiceArgVectors);

		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool ControlService(IntPtr hService, uint dwControl, ref SERVICE_STATUS lpServiceStatus);

		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool DeleteService(IntPtr hService);

		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool CloseServiceHandle(IntPtr hSCObject);

		IntPtr handle = INVALID_HANDLE_VALUE;

		/// <summary>
		/// Opens \\.\name for reading and writing. On false the Win32 error of CreateFile is left
		/// for the caller.
		/// </summary>
		public bool Open(string name)
		{
			lock (this)
			{
				Close();
				handle = CreateFile("\\\\.\\" + name, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
				return handle != INVALID_HANDLE_VALUE;
			}
		}

		public void Close()
		{
			lock (this)
			{
				if (handle != INVALID_HANDLE_VALUE)
					CloseHandle(handle);
				handle = INVALID_HANDLE_VALUE;
			}
		}

		public long ReadIo(uint code, byte[] buf, uint len)
		{
			return RawIo(code, null, 0, buf, len);
		}

		public long WriteIo(uint code, byte[] buf, uint len)
		{
			return RawIo(code, buf, len, null, 0);
		}

		public long RawIo(uint code, byte[] in_buf, uint in_len, byte[] out_buf, uint out_len)
		{
			lock (this)
			{
				if (handle == INVALID_HANDLE_VALUE)
					return -1;
				uint returned;
				if (!DeviceIoControl(handle, code, in_buf, in_len, out_buf, out_len, out returned, IntPtr.Zero))
					return -1;
				return returned;
			}
		}

		/// <summary>
		/// Creates the kernel driver service for path and, when start is set, starts it. Returns 0
		/// or the Win32 error of the call that failed.
		/// </summary>
		public static int RegisterDriver(string name, string display_name, string path, bool start)
		{
			IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
			if (scm == IntPtr.Zero)
				return Marshal.GetLastWin32Error();
			try
			{
				IntPtr svc = CreateService(scm, name, display_name, SERVICE_ALL_ACCESS, SERVICE_KERNEL_DRIVER, SERVICE_DEMAND_START, SERVICE_ERROR_NORMAL, path, null, IntPtr.Zero, null, null, null);
				if (svc == IntPtr.Zero)
					return Marshal.GetLastWin32Error();
				try
				{
					if (start && !StartService(svc, 0, IntPtr.Zero))
						return Marshal.GetLastWin32Error();
				}
				finally
				{
					CloseServiceHandle(svc);
				}
			}
			finally
			{
				CloseServiceHandle(scm);
			}
			return 0;
		}

		/// <summary>
		/// Stops the service, whether or not it runs, and deletes it. Returns 0 or the Win32 error
		/// of the call that failed.
		/// </summary>
		public static int UnregisterDriver(string name)
		{
			IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
			if (scm == IntPtr.Zero)
				return Marshal.GetLastWin32Error();
			try
			{
				IntPtr svc = OpenService(scm, name, SERVICE_ALL_ACCESS);
				if (svc == IntPtr.Zero)
					return Marshal.GetLastWin32Error();
				try
				{
					SERVICE_STATUS status = new SERVICE_STATUS();
					ControlService(svc, SERVICE_CONTROL_STOP, ref status);
					if (!DeleteService(svc))
						return Marshal.GetLastWin32Error();
				}
				finally
				{
					CloseServiceHandle(svc);
				}
			}
			finally
			{
				CloseServiceHandle(scm);
			}
			return 0;
		}
	}
}
