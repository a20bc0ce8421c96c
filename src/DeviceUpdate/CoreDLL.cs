using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DeviceUpdate
{
	/// <summary>
	/// Imported functions from Coredll.dll
	/// </summary>
	public static class CoreDLL
	{
		// https://msdn.microsoft.com/en-us/library/bb503340.aspx
        private static int METHOD_BUFFERED = 0;
        private static int FILE_ANY_ACCESS = 0;
        private static int FILE_DEVICE_HAL = 0x00000101;
        /// <summary>
        /// Static fields initialize in textual order, so this must stay below the three fields it
        /// reads or they would still be 0 here. Value: 0x101 &lt;&lt; 16 | 0 &lt;&lt; 14 | 21
        /// &lt;&lt; 2 | 0 = 0x01010054.
        /// </summary>
        private static int IOCTL_HAL_GET_DEVICEID = (FILE_DEVICE_HAL) << 16 | (FILE_ANY_ACCESS) << 14 | (21) << 2 | (METHOD_BUFFERED);

        private const UInt32 SPI_GETPLATFORMTYPE = 0x00000101;  
        private const UInt32 SPI_GETOEMINFO = 0x00000102;  
        private const Int32 ERROR_NOT_SUPPORTED = 0x00000032;  
        private const Int32 ERROR_INSUFFICIENT_BUFFER = 0x0000007A;

		/// <summary>
		/// Resets the system timer.
		/// </summary>
		/// <returns>If the function succeeds, the return value is a non-zero value.
		/// If the function fails, the return value is zero. Call GetLastError on the client side to get extended error information.
		/// </returns>
		[DllImport("coredll.dll")]
		public static extern int SystemIdleTimerReset();

		/// <summary>
		/// Performs an input/output (I/O) control request of the specified type.
		/// </summary>
		/// <param name="dwIoControlCode">I/O control request code.</param>
		/// <param name="lpInBuf">Input buffer.</param>
		/// <param name="nInBufSize">Input buffer size.</param>
		/// <param name="lpOutBuf">Output buffer.</param>
		/// <param name="nOutBufSize">Size of the output buffer.</param>
		/// <param name="lpBytesReturned">Actual number of bytes returned to the output buffer.</param>
		/// <returns>If the function succeeds, the return value is a non-zero value.
		/// If the function fails, the return value is zero. Call GetLastError on the client side to get extended error information.
		/// </returns>
		[DllImport("coredll.dll")]
		public static extern int KernelIoControl(int dwIoControlCode, 
			IntPtr lpInBuf, int nInBufSize, 
			IntPtr lpOutBuf, int nOutBufSize, 
			ref int lpBytesReturned);


        /// <summary>
        /// Software Reset 
        /// </summary>
        /// <returns>
        /// if the function succeeds the return value is a non-zero value
        /// if the function fails, the return value is zero.  Call GetLastError on the client side to get extended error information.
        /// </returns>
		public static int ResetPocketPC()
		{
			// https://msdn.microsoft.com/en-us/library/bb503340.aspx
			int lpBytesReturned = 0;
			// Same layout as IOCTL_HAL_GET_DEVICEID, with function 15: 0x01010000 | 15 << 2 =
			// 0x0101003C.
			int code = CTL_CODE(FILE_DEVICE_HAL, 15, METHOD_BUFFERED, FILE_ANY_ACCESS);
			// IntPtr.Zero as output binds this to the int-returning import, which lacks
			// SetLastError, so Marshal.GetLastWin32Error does not report this call.
			return KernelIoControl(code, IntPtr.Zero, 0, IntPtr.Zero, 0, ref lpBytesReturned);
		}


        /// <summary>
        /// Queries a system-wide parameter
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="SystemParametersInfo")]
        private static extern int SystemParametersInfo(UInt32 uiAction, UInt32 uiParam,
                                                       StringBuilder pvParam, UInt32 fWinIni);

        
        /// <summary>
        /// Performs an input/output (I/O) control request, returning the output in a byte array.
        /// </summary>
        /// <param name="dwIoControlCode">I/O control request code.</param>
        /// <param name="lpInBuf">Input buffer.</param>
        /// <param name="nInBufSize">Input buffer size.</param>
        /// <param name="lpOutBuf">Output buffer.</param>
        /// <param name="nOutBufSize">Size of the output buffer.</param>
        /// <param name="lpBytesReturned">Actual number of bytes returned to the output buffer.</param>
        /// <returns>if the function succeeds the return value is true; if the function fails, the return value is false</returns>
        [DllImport("coredll.dll", SetLastError=true)]
        private static extern bool KernelIoControl(
                int dwIoControlCode,
                IntPtr lpInBuf,
                int nInBufSize,
                byte[] lpOutBuf,
                int nOutBufSize,
                ref int lpBytesReturned
            );

        private static string GetSystemParameter(UInt32 uiParam)
        {
            StringBuilder sb = new StringBuilder(128);
            
            // Capacity is passed as the buffer size, so the result is limited to the 128
            // characters allocated above.
            if (SystemParametersInfo(uiParam, (UInt32) sb.Capacity, sb, 0) == 0)
            {
                throw new ApplicationException("Failed to get system parameter");
            }

            return sb.ToString();
        }

        public static string GetOEMInfo()
        {
            return GetSystemParameter(SPI_GETOEMINFO);
        }
    

        /// <summary>
        /// Constructs CTL_CODES... http://msdn.microsoft.com/en-us/library/aa450122.aspx
        /// </summary>
        /// <param name="DeviceType">Device Type</param>
        /// <param name="Func">Function</param>
        /// <param name="Method">Buffering Method</param>
        /// <param name="Access">Access Method</param>
        private static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
        {
            // Device type in bits 16 and up, access in bits 14-15, function in bits 2-13, method
            // in bits 0-1. Example: (0x101, 21, 0, 0) gives 0x01010054.
            return (DeviceType << 16) | (Access << 14) | (Func << 2) | Method;
        }


        /// <summary>
        /// Returns the Device Unique ID as a hex string
        /// </summary>
        /// <returns>Hex string representation of the Device ID</returns>
        public static string GetUniqueID()
        {
            // DeviceID Prepared Structure....
            // ------------------------------------------------------------
            // Offset    Field
            // ------------------------------------------------------------
            // 0x0000	dwSize – the size of the structure
            // 0x0004	dwPresetIDOffset – the offset to the preset ID, if any
            // 0x0008	dwPresetIDBytes – the number of bytes of the preset ID, if any
            // 0x000C	dwPlatformIDOffset – the offset to the platform ID, if any
            // 0x0010	dwPlatformIDBytes – the number of bytes of the platform ID, if any
            // ------------------------------------------------------------
            byte[] outBuffer = new byte[20];
			int dwOutBytes;
			bool isDone = false;
			int dwSize;
            
			// Size
            dwSize = outBuffer.Length;
            // The first DWORD must hold the buffer size before the call. The 20 starting bytes
            // hold only the five header fields.
            BitConverter.GetBytes(dwSize).CopyTo(outBuffer, 0);

			dwOutBytes = 0;
			while (!isDone)
			{
				// A byte[] output binds this to the bool import with SetLastError, which
				// GetLastWin32Error below depends on.
				if (CoreDLL.KernelIoControl(IOCTL_HAL_GET_DEVICEID, 
					IntPtr.Zero, 0, outBuffer, dwSize, ref dwOutBytes))
				{
					isDone = true;
				}
				else
				{
					int err = Marshal.GetLastWin32Error();
					
					switch(err)
					{
						case ERROR_NOT_SUPPORTED:
							throw new NotSupportedException("IOCTL_HAL_GET_DEVICEID is not supported on this device", new Exception(err.ToString()));

						case ERROR_INSUFFICIENT_BUFFER:
							// On a too-small buffer the size is re-read from the first field and
							// the call retried. The loop ends only on success or a thrown error.
							dwSize = BitConverter.ToInt32(outBuffer, 0);
							outBuffer = new byte[dwSize];
							// A new array is all zeros, so the size field is written again before
							// the retry.
							BitConverter.GetBytes(dwSize).CopyTo(outBuffer, 0);
							break;

						default:
							throw new Exception(err.ToString() + "Unexpected error");
					}
				}
			}

            // get structure data
			int dwPresetIDOffset = BitConverter.ToInt32(outBuffer, 0x0004);
			// Offsets count from the start of outBuffer. Offset plus byte count beyond its length
			// makes the loops below throw.
			int dwPresetIDBytes = BitConverter.ToInt32(outBuffer, 0x0008);
			int dwPlatformIDOffset = BitConverter.ToInt32(outBuffer, 0x000C);
			int dwPlatformIDBytes = BitConverter.ToInt32(outBuffer, 0x0010);

			// prepare output
			StringBuilder sbOut = new StringBuilder();

			// Preset ID
			for (int i = dwPresetIDOffset; i < dwPresetIDOffset + dwPresetIDBytes; i++)
				sbOut.Append(String.Format("{0:X2}", outBuffer[i]));

			// The result is "preset-platform", two uppercase hex digits per byte. Bytes 0x0A 0xFF
			// give "0AFF". With both counts zero it is "-".
			sbOut.Append("-");

			// Platform ID
			for (int i = dwPlatformIDOffset; i < dwPlatformIDOffset + dwPlatformIDBytes; i++)
				sbOut.Append(String.Format("{0:X2}", outBuffer[i]));

			return sbOut.ToString();
        }

	}
}
