using System;
using System.Runtime.InteropServices;
using System.IO;

namespace PrileRel.Client
{
    /// <summary>
    /// Thin P/Invoke layer over the Windows spooler in winspool.drv. Each send is one RAW document
    /// with one page, so the bytes reach the printer without driver rendering and must already be
    /// in the printer's own command language.
    /// </summary>
    public class RawPrinterHelper
    {
        // Structure and API declarions:
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            /// <summary>
            /// Field order and types must match DOC_INFO_1 (document name, output file, data type),
            /// and Sequential layout keeps declaration order. LPStr suits the ANSI OpenPrinterA and
            /// StartDocPrinterA entry points. Those are named with their suffix because
            /// ExactSpelling stops the runtime from adding it.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        #region Printer API Function Calls

        /// <summary>
        /// The OpenPrinter function retrieves a handle that identifies the specified printer or print server.
        /// </summary>
        /// <param name="szPrinter">
        /// Pointer to a null-terminated string that specifies the name of the printer or print server whose handle is being requested. 
        /// For a local printer, the pPrinterName parameter must point to the printer name. Use the EnumPrinters function to return 
        /// an array of installed printer names, including local printers and those to which a connection has been established.
        /// For a local printer, the name can be in the form of \\ComputerName\PrinterName, using a local or remote computer name, 
        /// or PrinterName, omitting the server name. When queried remotely, the remote host must have the RemoteRegistry service running.
        /// For a remote printer, you can specify the name in the form of \\ComputerName\PrinterName.
        /// </param>
        /// <param name="hPrinter">
        /// Pointer to a HANDLE value. The OpenPrinter function fills the variable with a handle to the print server object. The phPrinter 
        /// parameter cannot be NULL.
        /// </param>
        /// <param name="pd">
        /// Reserved. Must be NULL.
        /// </param>
        /// <remarks>
        /// Related documentation for the OpenPrinter/OpenPrinterA function is available here: http://msdn.microsoft.com/en-us/library/dd162751.aspx
        /// </remarks>
        /// <returns>
        /// If the function succeeds, the return value is nonzero. If the function fails, the return value is zero. To get extended
        /// error information, call GetLastError.
        /// </returns>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        /// <summary>
        /// The ClosePrinter function closes a handle to a printer or similar object. 
        /// </summary>
        /// <param name="hPrinter">
        /// Handle to the printer object to be closed.
        /// </param>
        /// <remarks>
        /// Related documentation for the ClosePrinter function is available here: http://msdn.microsoft.com/en-us/library/dd145789.aspx
        /// </remarks>
        /// <returns>
        /// If the routine fails, the return value is zero. To get extended error information, call GetLastError.
        /// </returns>
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// The StartDocPrinter function notifies the print spooler that a document is to be spooled for printing.
        /// </summary>
        /// <param name="hPrinter">
        /// Handle to a printer. The OpenPrinter function retrieves this handle.
        /// </param>
        /// <param name="level">
        /// Specifies the version of the structure to which pDocInfo points. This parameter must be 1.
        /// </param>
        /// <param name="di">
        /// Pointer to a DOC_INFO_1 structure that contains the name of the document, the name of an output file, 
        /// and the data type of the document. If the pOutputFile member is NULL, the data is sent to the printer.
        /// If pOutputFile points to a null string, the output file name is chosen by the spooler. Otherwise, pOutputFile
        /// identifies a valid file for spool output.
        /// </param>
        /// <remarks>
        /// Related documentation for the StartDocPrinter/StartDocPrinterA function is available here: http://msdn.microsoft.com/en-us/library/dd162863.aspx
        /// </remarks>
        /// <returns>
        /// If the function succeeds, the return value is the spooler's job identifier for the new print 
        /// job. If the function fails, the return value is zero. To get extended error information, call GetLastError.
        /// </returns>
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        /// <summary>
        /// The EndDocPrinter function ends a print job for the specified printer. 
        /// </summary>
        /// <param name="hPrinter">
        /// Handle to a printer. The OpenPrinter function retrieves this handle.
        /// </param>
        /// <remarks>
        /// Related documentation for the EndDocPrinter function is available here: http://msdn.microsoft.com/en-us/library/dd162857.aspx
        /// </remarks>
        /// <returns>
        /// If the function succeeds, the return value is a nonzero value. If the function fails, the return value is zero. 
        /// To get extended error information, call GetLastError.
        /// </returns>
        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        /// <summary>
        /// The StartPagePrinter function notifies the print spooler that the calling application is beginning a new page. 
        /// </summary>
        /// <param name="hPrinter">
        /// Handle to a printer. The OpenPrinter function retrieves this handle.
        /// </param>
        /// <remarks>
        /// Related documentation for the StartPagePrinter function is available here: http://msdn.microsoft.com/en-us/library/dd162868.aspx
        /// </remarks>
        /// <returns>
        /// If the function succeeds, the return value is a nonzero value. If the function fails, the return value is zero. 
        /// To get extended error information, call GetLastError.
        /// </returns>
        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// The EndPagePrinter function notifies the print spooler that the calling application is ending the current page. 
        /// </summary>
        /// <param name="hPrinter">
        /// Handle to a printer object.
        /// </param>
        /// <remarks>
        /// Related documentation for the EndPagePrinter function is available here: http://msdn.microsoft.com/en-us/library/dd145744.aspx
        /// </remarks>
        /// <returns>
        /// If the function succeeds, the return value is a nonzero value. If the function fails, the return value is zero. 
        /// To get extended error information, call GetLastError.
        /// </returns>
        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// The WritePrinter function writes data to the specified printer. This function is used by both raw 
        /// and PostScript printer drivers to send print data directly to the printer. 
        /// </summary>
        /// <param name="hPrinter">
        /// Handle to a printer.
        /// </param>
        /// <param name="pBytes">
        /// Pointer to a buffer that contains the data to be written to the printer.
        /// </param>
        /// <param name="dwCount">
        /// Specifies the number of bytes to be written to the printer as pointed to by pBytes.
        /// </param>
        /// <param name="dwWritten">
        /// Pointer to a variable that receives the number of bytes written to the printer.
        /// </param>
        /// <remarks>
        /// Related documentation for the WritePrinter function is available here: http://msdn.microsoft.com/en-us/library/dd145865.aspx
        /// </remarks>
        /// <returns>
        /// If the function succeeds, the return value is a nonzero value. If the function fails, the return value is zero. 
        /// To get extended error information, call GetLastError.
        /// </returns>
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);
        #endregion

        #region Printer Methods

        /// <summary>
        /// SendBytesToPrinter sends a pointer to a buffer containing a set of formatted data bytes directly to a printer.
        /// </summary>
        /// <remarks>
        /// This method is usually used to send PCL, PS or ESCP direct-to-printer strings to a printer. 
        /// Consult the relevant printer documenation for further information.
        /// </remarks>
        /// <param name="szPrinterName">Name of the destination printer</param>
        /// <param name="pBytes">Unmanaged pointer to a block of memory containing the data to send to the printer</param>
        /// <param name="dwCount">Size of the data block</param>
        /// <returns>Whether the print job is succesfully sent or not</returns>
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, Int32 dwCount)
        {
            Int32 dwError = 0, dwWritten = 0;
            // The handle is used, and closed, only after OpenPrinter has filled it.
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            // Becomes true only if the printer opens, the document and page start, and
            // WritePrinter returns true.
            bool bSuccess = false;

            // Set up DOCINFO structure
            di.pDocName = "My C#.NET RAW Document";
            // RAW makes the spooler pass the bytes through unchanged. pOutputFile is left null.
            di.pDataType = "RAW";

            // Open the printer and send a raw (bypass printer driver) print job
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                // Calls are nested so each End or Close runs only when its Start or Open
                // succeeded. They unwind in reverse order: page, then document, then printer
                // handle.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write the bytes to the printer
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        // The page is ended even when WritePrinter fails, so the document can
                        // still be ended and the handle closed.
                        EndPagePrinter(hPrinter);
                    }

                    // Reached even when StartPagePrinter fails, so every started document is
                    // ended.
                    EndDocPrinter(hPrinter);
                }

                 ClosePrinter(hPrinter);
            }

            // If unsuccessful in initiating the raw print job, then get 
            // the last error code.
            if (!bSuccess)
            {
                dwError = Marshal.GetLastWin32Error();
            }

            // Return the success status.
            return bSuccess;
        }
        /// <summary>
        /// Send the contents of a file to a printer as a raw data job.
        /// </summary>
        /// <remarks>
        /// This method is usually used to send PCL, PS or ESCP direct-to-printer strings to a printer. 
        /// Consult the relevant printer documenation for further information.
        /// </remarks>
        /// <param name="szPrinterName">Name of the destination printer.</param>
        /// <param name="szFileName">The file to be printed raw. Don't use this method for printing 
        /// Word Documents or similar, since this will send application-specific metadata as well as the
        /// actual content data, and is likely to produce unexpected results. In those cases, you should
        /// print the document through an application with PrintDocument or similar.</param>
        /// <returns></returns>
        public static bool SendFileToPrinter(string szPrinterName, string szFileName)
        {
            // Open the file.
            FileStream fs = new FileStream(szFileName, FileMode.Open);

            // Create a BinaryReader on the file.
            BinaryReader br = new BinaryReader(fs);

            // Convert.ToInt32 below throws OverflowException for files of 2 GB or more, before
            // anything is sent. A missing file has already thrown at FileMode.Open.
            Byte[] bytes = new Byte[fs.Length];
            bool success = false;

            // Unmanaged pointer.
            IntPtr ptrUnmanagedBytes = new IntPtr(0);

            // Read contents of the file into the array.
            Int32 nLength = Convert.ToInt32(fs.Length);
            bytes = br.ReadBytes(nLength);
            // Closing the reader also closes the FileStream it wraps.
            br.Close();

            // Allocate some unmanaged memory for those bytes.
            ptrUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);

            // Copy the managed byte array into the unmanaged array.
            Marshal.Copy(bytes, 0, ptrUnmanagedBytes, nLength);

            // Send the unmanaged bytes to the printer.
            success = SendBytesToPrinter(szPrinterName, ptrUnmanagedBytes, nLength);

            // Free the unmanaged memory that you allocated earlier.
            Marshal.FreeCoTaskMem(ptrUnmanagedBytes);
            return success;
        }

        /// <summary>
        /// Sends a string representing raw print data to the specified printer.
        /// </summary>
        /// <remarks>
        /// This method is usually used to send PCL, PS or ESCP direct-to-printer strings to a printer. 
        /// Consult the relevant printer documenation for further information.
        /// </remarks>
        /// <param name="szPrinterName">Name of the desstination printer</param>
        /// <param name="szString">The string representing data to be sent to the printer</param>
        /// <returns></returns>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            // dwCount has to equal the bytes StringToCoTaskMemAnsi writes in the ANSI code page.
            // The trailing null that call appends is not counted, so it is not sent. Characters
            // outside the code page are replaced, and a null string throws in GetByteCount.
            IntPtr pBytes;
            Int32 dwCount;

            // How many bytes the string takes as ANSI text.
            dwCount = System.Text.Encoding.Default.GetByteCount(szString);

            // Assume that the printer is expecting ANSI text, and then convert
            // the string to ANSI text.
            pBytes = Marshal.StringToCoTaskMemAnsi(szString);

            // Send the converted ANSI string to the printer.
            bool success = SendBytesToPrinter(szPrinterName, pBytes, dwCount);
            // Memory from StringToCoTaskMemAnsi is released with FreeCoTaskMem. The send has
            // returned by now, so the buffer is no longer read.
            Marshal.FreeCoTaskMem(pBytes);
            return success;
        }
        #endregion
    }    

}
