/*
 * Stands in for the real IDriver without any I/O: each Send returns a new empty SIBResponse, each
 * Read yields null responses and errors, each Write yields null errors, and the overloads without
 * a log flag forward with logging set to true.
 */
using System.Collections.Generic;

namespace SystemInterfaceBoardDriver
{
    public class MockDriver : IDriver
    {
        public SIBResponse Send(SIBMessage message)
        {
            return new SIBResponse();
        }
        public SIBResponse Send(SIBMessage message, bool bLog)
        {
            return new SIBResponse();
        }
        public void Read(string command, out string[] readResponse, out List<int> errors)
        {
            Read(command, out readResponse, out errors, true);
        }
        public void Read(string command, out string[] readResponse, out List<int> errors, bool bLog)
        {
            readResponse = null;
            // Callers get null here, not an empty list, so code reading errors from this driver
            // must check for null.
            errors = null;
        }
        public void Write(string command, string value, out List<int> errors)
        {
            Write(command, value, out errors, true);
        }
        public void Write(string command, string value, out List<int> errors, bool bLog)
        {
            errors = null;
        }
    }
}
