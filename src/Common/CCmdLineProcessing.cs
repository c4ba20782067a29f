/*
 * Starts an external program with an optional argument string, waits a bounded time for it to exit
 * and reports the outcome as one of the integer status codes declared below. GetStatus turns those
 * codes into text. ExecuteComdLine validates first: the full VerifyCmdLineParam check runs only
 * when an argument string is given; otherwise just the command line is checked. A start failure is
 * kept as LastException until Clear is called.
 */
using System ;
using System.Diagnostics;
using System.IO ;

namespace Alnovo.Common
{
    /// <summary>
    /// Provides functions and properties to execute a program in command line.
    /// </summary>
    public class CCmdLineProcessing
    {
        public const int _c_file_execute_fail = 1;
        public const int _c_cmdline_process_completed = 0;
        public const int _c_file_not_exists = 2;
        public const int _c_no_parameter_found = 3;
        public const int _c_cmdline_empty = 4;
        public const int _c_invalid_wait_time = 5;

        /// <summary>
        /// Passed to Process.WaitForExit, which takes milliseconds, so the default wait is 10.8
        /// seconds.
        /// </summary>
        public const int _c_default_wait_time = 10800;
        public const String _c_default_parameter = "";

        /// <summary>
        /// Verify if a file exists.
        /// </summary>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public bool FileIsExists(String sFile)
        {
            return File.Exists(sFile);
        }

        /// <summary>
        /// Verify is a string is empty
        /// </summary>
        /// <param name="sParam"></param>
        /// <returns></returns>
        public bool ParamIsEmpty(String sParam)
        {
            return CFuncs.IsEmpty(sParam);
        }

        /// <summary>
        /// Verify if a command line is empty
        /// </summary>
        /// <param name="sCmdLine"></param>
        /// <returns></returns>
        public bool CmdLineIsEmpty(String sCmdLine)
        {
            return CFuncs.IsEmpty(sCmdLine);
        }

        /// <summary>
        /// Verify that iWaitTime is a numeric value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool VerifyWaitTime(object obj)
        {
            return CFuncs.IsNumeric(obj);
        }

        /// <summary>
        /// Verify if the command line is empty
        /// </summary>
        /// <param name="sCmdLine"></param>
        /// <returns>_c_file_execute_fail,_c_cmdline_process_completed,_c_file_not_exists,_c_no_parameter_found,_c_cmdline_empty,_c_invalid_wait_time</returns>
        public int VerifyCmdLineParam(String sCmdLine)
        {
            return VerifyCmdLineParam(sCmdLine, string.Empty, _c_default_wait_time);
        }

        public int VerifyCmdLineParam(String sCmdLine, String sParam)
        {
            return VerifyCmdLineParam(sCmdLine, sParam, _c_default_wait_time);
        }

        /// <summary>
        /// Checks run in order and the first failure wins, so an empty command line reports
        /// _c_cmdline_empty even when the parameter is also empty.
        /// </summary>
        public int VerifyCmdLineParam(String sCmdLine, String sParam, int iWaitTime)
        {
            if (CmdLineIsEmpty(sCmdLine)) return _c_cmdline_empty; //command line is empty
            else if (ParamIsEmpty(sParam)) return _c_no_parameter_found; //no param was found
            else if (!VerifyWaitTime(iWaitTime)) return _c_invalid_wait_time; //invalid wait time
            else return _c_cmdline_process_completed;
        }

        public int ExecuteComdLine(String sCmdLine)
        {
            return ExecuteComdLine(sCmdLine, _c_default_parameter, _c_default_wait_time);
        }

        public int ExecuteComdLine(String sCmdLine, String sParameter)
        {
            return ExecuteComdLine(sCmdLine, sParameter, _c_default_wait_time);
        }

        /// <summary>
        /// Example: ("tool.exe", "a.txt", 5000) verifies all three inputs and starts the program
        /// with the argument. It returns _c_cmdline_process_completed if the program exits within 5
        /// s, else _c_file_execute_fail.
        /// </summary>
        public int ExecuteComdLine(String sCmdLine, String sParameter, int iWaitTime)
        {
            int iResult = _c_cmdline_process_completed;

            // The comparison is exact: a null sParameter is not string.Empty and goes through the
            // full check, and only string.Empty takes the command-line-only path.
            if (sParameter != string.Empty)
            {
                iResult = VerifyCmdLineParam(sCmdLine,sParameter,iWaitTime);
            }
            else
            {
                // Without an argument string only the command line is checked, so the wait time is
                // not validated on this path.
                iResult = CmdLineIsEmpty(sCmdLine) ? _c_cmdline_empty : _c_cmdline_process_completed;
            }

            if (iResult != _c_cmdline_process_completed) 
                return iResult;
            
            System.Diagnostics.Process p;

            try
            {
                // The same exact comparison decides whether the argument string is passed to
                // Process.Start.
                if (sParameter != string.Empty)
                    p = System.Diagnostics.Process.Start(sCmdLine,sParameter); 
                else 
                    p = System.Diagnostics.Process.Start(sCmdLine);
            }
            catch (System.Exception x)
            {
                // Stored for LastException; later successful runs do not reset it, only Clear
                // does.
                _obLast_exception = x;
                return _c_file_execute_fail;
            }

            // If Process.Start returns null because no new process was started, there is nothing to wait for.
            // A timeout returns _c_file_execute_fail and leaves the process running.
            if (p == null) return _c_cmdline_process_completed;
            // True when the process ends within iWaitTime milliseconds. A timeout returns the same
            // code as a start failure but does not set LastException, which is the only way to
            // tell the two apart.
            if ( p.WaitForExit(iWaitTime) ) 
            { 
                return _c_cmdline_process_completed; 
            }
            else return _c_file_execute_fail;
        }

        /// <summary>
        /// Codes outside the six constants fall through to a generic failure message.
        /// </summary>
        public String GetStatus(int iStatus)
        {
            String result = string.Empty;

            switch (iStatus)
            { 
                case _c_file_execute_fail:
                    result = "Fail to execute command line.";
                    break;
                case _c_cmdline_process_completed:
                    result = "Command line processing completed.";
                    break;
                case _c_file_not_exists:
                    result = "File does not exists.";
                    break;
                case _c_no_parameter_found:
                    result = "No parameter was found.";
                    break;
                case _c_cmdline_empty:
                    result = "Command Line not found.";
                    break;
                case _c_invalid_wait_time:
                    result = "Invalid wait time.";
                    break;
                default:
                    result = "Command line processing failed.";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Holds only exceptions thrown by Process.Start in ExecuteComdLine.
        /// </summary>
        protected Exception _obLast_exception = null;

        public Exception LastException
        {
            get { return _obLast_exception; }
        }

        public void Clear()
        {
            _obLast_exception = null;
        }
    }
}
