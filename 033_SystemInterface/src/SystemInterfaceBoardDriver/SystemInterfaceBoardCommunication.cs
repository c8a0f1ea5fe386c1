using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;
using log4net;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver.Properties;

namespace SystemInterfaceBoardDriver
{
  /// <summary>
  /// This class acts as the interface between higher level logic and the hardware.  It handles all of the
  /// serial port communication through easy to use methods that group serial port commands together.
  /// </summary>  
  internal class SystemInterfaceBoardCommunication
  {
    private static readonly ILog Logger = LogManager.GetLogger("SystemInterfaceBoard");

    // pointer to the serial port (set up on connection)
    private static SerialPort _systemInterfaceSerialPort;

    // static values for reading the COM port..
    private const string SystemInterfaceBoardTerminator = "\r";
    private const string SystemInterfaceBoardResponseTerminator = "\r\n";
    private const string WriteValueStart = "=";
    private const string StartCommand = ">";
    private const char ReadStartChar = '<';
    private const char ValueSeparator = ',';
    private const string StartError = "#";
    private const char ErrorSeparator = '#';
    private const int CommandStringLength = 2;
    private const int MaxRetries = 5; // 5 SIB retries (not timeout retries)

    // Constructor
    public SystemInterfaceBoardCommunication()
    {
      // The port is static and shared by every instance, so only the first constructor reads the
      // settings and opens the port; later instances reuse it as it is.
      if (_systemInterfaceSerialPort != null)
      {
        return;
      }

      Logger.Debug("Starting SystemInterfaceBoardDriver initialization.");

      SystemInterfaceBoardDriver.Properties.Settings systemInterfaceConfigSettings = SystemInterfaceBoardDriver.Properties.Settings.Default;

      // retrieve configuration settings for System Interface Board Serial Port
      string comParityString = systemInterfaceConfigSettings.SIBSerialPortParity;
      Parity comParity = (Parity)Enum.Parse(typeof(Parity), comParityString, true);

      string comStopBitsString = systemInterfaceConfigSettings.SIBSerialPortStopBits;
      StopBits comStopBits = (StopBits)Enum.Parse(typeof(StopBits), comStopBitsString, true);

      string comPortName = SystemInterfaceBoardDriver.Properties.Settings.Default.SIBSerialPortName;
      int comBaudRate = SystemInterfaceBoardDriver.Properties.Settings.Default.SIBSerialPortBaudRate;
      int comDataBits = SystemInterfaceBoardDriver.Properties.Settings.Default.SIBSerialPortDataBits;

      if (_systemInterfaceSerialPort == null)
      {
        _systemInterfaceSerialPort = new SerialPort(comPortName);
      }

      Logger.Debug("Created new serial port object for SystemInterfaceBoardDriver.");
      _systemInterfaceSerialPort.BaudRate = comBaudRate;
      _systemInterfaceSerialPort.Parity = comParity;
      _systemInterfaceSerialPort.DataBits = comDataBits;
      _systemInterfaceSerialPort.StopBits = comStopBits;
      Logger.DebugFormat("Port settings as follows: COM Port={0}, Baud Rate={1}, Parity={2}, DataBits={3}, StopBits={4}", comPortName, comBaudRate, comParity, comDataBits, comStopBits);

      if (!_systemInterfaceSerialPort.IsOpen)
      {
        try
        {
          _systemInterfaceSerialPort.Open();

          // Clear out serial buffers (can contain leftover characters)
          _systemInterfaceSerialPort.DiscardInBuffer();
          _systemInterfaceSerialPort.DiscardOutBuffer();

          Logger.Debug("Opened/purged SystemInterfaceBoardDriver serial port.");
        }
        catch (Exception e)
        {
          Logger.Error("Failed to open SystemInterfaceBoardDriver serial port: " + e.Message);
          // Any open failure, such as a missing or busy port or invalid settings, is reported as
          // one result code, with the original exception kept as the inner exception.
          throw new nCounterHWException(RESULT.SYSTEM_INTERFACE_BOARD_PORT_NOT_OPEN, e);
        }
      }

      Logger.Debug("Finished SystemInterfaceBoardDriver initialization.");
    }

    // properties
    bool IsPortReady
    {
      get
      {
        return _systemInterfaceSerialPort != null && _systemInterfaceSerialPort.IsOpen;
      }
    }

    /// <summary>
    /// Read commands send no values. Write commands send Parameters joined with ',', for example
    /// {"1","20"} becomes "&gt;C6=1,20\r".
    /// </summary>
    public SIBResponse Send(SIBMessage message, bool bLog)
    {
      string[] respParam;
      var response = new SIBResponse(message.CommandType);
      var command = message.CommandType.ToString();

      // Read commands and write commands are sent in different forms.
      if (SIBMessage.IsReadCommand(message))
      {
        response.Errors = Read(command, out respParam, bLog);
      }
      else
      {
        var parameters = string.Join(ValueSeparator.ToString(), message.Parameters);
        response.Errors = Write(command, parameters, bLog, out respParam);
      }

      response.Parameters = respParam;

      return response;
    }

    // read method (Commands the System Interface Board (SIB) using the Read (ex. >C6) command that also tells the SIB what command it is resonding to ex. <C6,XXXXX)
    // Specified in sib_spec.doc
    public List<int> Read(string command, out string[] response)
    {
      return Read(command, out response, true);
    }

    // read method (Commands the System Interface Board (SIB) using the Read (ex. >C6) command that also tells the SIB what command it is resonding to ex. <C6,XXXXX)
    // Specified in sib_spec.doc
    public List<int> Read(string command, out string[] response, bool bLog)
    {
      // build the full command string
      string commandString = StartCommand + command + SystemInterfaceBoardTerminator;

      bool retryNeeded = true;
      int numRetriesSoFar = 0;
      List<int> errorCodes = null;

      string[] readParams = null;

      // This allows at most MaxRetries + 1 = 6 attempts. retryNeeded only becomes false on a
      // recognized reply with no retryable error, so no reply and unrecognized replies are also
      // retried.
      while (retryNeeded && numRetriesSoFar <= MaxRetries)
      {
        // try some retries to get the command to be received by the hardware..
        if (numRetriesSoFar > 0)
        {
          Logger.Debug("Retry.");
        }

        // send the command to the System Interface Board
        string msg = "";
        // Read swallows send failures, including read timeouts, and retries. Write does not catch
        // them, so a timeout there propagates to the caller.
        try
        {
          msg = SendCommand(commandString, bLog);
        }
        catch (Exception e)
        {
          // We have to handle this since some response values can just fail to come back ex. the C4 command before starting a chip
          Logger.Debug("No response to command: '" + commandString + "' Exception: " + e.ToString());
          msg = "";
        }

        readParams = null;
        errorCodes = new List<int>();

        // if something was returned
        if (msg.Length > 0)
        {
          // check for proper response..
          if (msg[0] == ReadStartChar)
          {
            // The echo is matched on the first two characters only. A command shorter than two
            // characters makes Substring throw.
            command = command.Substring(0, CommandStringLength);
            if (msg.IndexOf(command, StringComparison.Ordinal) == 1)
            {
              // the response command is echoed back, so this shows we have received the correct command
              // and we can now process the result..

              // values returned by SIB are between the response command and an optional error.
              int paramsIndexStart = 1 + command.Length + 1;
              int paramIndexEnd = msg.IndexOf(StartError);

              // Index 0 always holds '<' here, so any value above zero means a '#' is present.
              bool hasErrors = paramIndexEnd > 0;

              int numCharsToParse;
              if (hasErrors) // command has errors to parse
              {
                // For "<C6,12#5#\r\n", '#' is at 6, so 6 - 4 = 2 characters give "12".
                numCharsToParse = paramIndexEnd - paramsIndexStart;
              }
              else
              {
                numCharsToParse = msg.Length - paramsIndexStart - SystemInterfaceBoardResponseTerminator.Length;
              }

              // retrieve the read args from the returned string.
              string returnedParams = msg.Substring(paramsIndexStart, Math.Max(0, numCharsToParse)).Trim();

              // parse out the params from returned string
              if (returnedParams.Length > 0)
              {
                readParams = returnedParams.Split(ValueSeparator);

                // remove whitespace after splitting and trimming params
                for (int i = 0; i < readParams.Length; ++i)
                {
                  readParams[i] = readParams[i].Trim();
                }
              }
              else
              {
                readParams = new string[0];
              }

              if (hasErrors) // command has errors to parse
              {
                // retrieve the errors from the returned string.
                int numCharsErrorsToParse = msg.Length - SystemInterfaceBoardResponseTerminator.Length - paramIndexEnd;
                // For "<C6,12#5#\r\n", this takes 11 - 2 - 6 = 3 characters, "#5#". The split
                // gives "", "5" and "", and the empty entries are skipped.
                string errorsStripped = msg.Substring(paramIndexEnd, numCharsErrorsToParse);
                var errors = new List<string>(errorsStripped.Split(ErrorSeparator));

                foreach (var error in errors)
                {
                  if (error != string.Empty)
                  {
                    int parsedError;
                    if (int.TryParse(error, out parsedError))
                    {
                      errorCodes.Add(parsedError);
                    }
                    else
                    {
                      // An error code that is not a number is only logged and is left out of the
                      // returned list.
                      Logger.ErrorFormat("Failure processing error code received from SIB: {0}", error);
                    }
                  }
                }

                retryNeeded = CommandRetryNeeded(errorCodes);
              }
              else
              {
                retryNeeded = false;
              }
            }
            else
            {
              Logger.Debug("Unrecognized response: '" + msg + "'");
            }
          }
          else
          {
            Logger.Debug("Unrecognized response: '" + msg + "'");
          }
        }
        else
        {
          Logger.Debug("No response: '" + msg + "'");
        }

        numRetriesSoFar++;
      }

      // If no attempt got a recognized reply, response is null. If retries ran out on retryable
      // errors, the last attempt's codes are returned.
      response = readParams;

      return errorCodes;
    }

    // This method defines the retry/no retry errors.
    private static bool CommandRetryNeeded(List<int> errorCodes)
    {
      return errorCodes.Contains((int)SystemInterfaceCommandErrorCode.AuxInputsBusyMotorDisabled)
          || errorCodes.Contains((int)SystemInterfaceCommandErrorCode.AuxOutputsBusyDoNotServe)
          || errorCodes.Contains((int)SystemInterfaceCommandErrorCode.BiosUpgradeAllowedOnNextReset)
          || errorCodes.Contains((int)SystemInterfaceCommandErrorCode.EMFailureProfileParameters)
          || errorCodes.Contains((int)SystemInterfaceCommandErrorCode.EMFailureTimeParameters)
          || errorCodes.Contains((int)SystemInterfaceCommandErrorCode.EMRunning)
          || errorCodes.Contains((int)SystemInterfaceCommandErrorCode.EMSensorLimit)
          || errorCodes.Contains((int)SystemInterfaceCommandErrorCode.EMSyringeSequenceRunning);
    }

    // write method (Commands the System Interface Board (SIB) using the Write (ex. >C6xx) command that also tells the SIB what command it is resonding to ex. <C6,XXXXX)
    // Specified in sib_spec.doc
    public List<int> Write(string command, string value)
    {
      string[] respParams;
      return Write(command, value, true, out respParams);
    }

    // write method (Commands the System Interface Board (SIB) using the Write (ex. >C6xx) command that also tells the SIB what command it is resonding to ex. <C6,XXXXX)
    // Specified in sib_spec.doc
    public List<int> Write(string command, string value, bool bLog)
    {
      string[] respParams;
      return Write(command, value, bLog, out respParams);
    }

    // write method (Commands the System Interface Board (SIB) using the Write (ex. >C6xx) command that also tells the SIB what command it is resonding to ex. <C6,XXXXX)
    // Specified in sib_spec.doc
    public List<int> Write(string command, string value, bool bLog, out string[] respParams)
    {
      // build the full command string
      string commandString = StartCommand + command + WriteValueStart + value + SystemInterfaceBoardTerminator;

      bool retryNeeded = true;
      int numRetriesSoFar = 0;
      List<int> errorCodes = null;
      respParams = null;

      while (retryNeeded && numRetriesSoFar <= MaxRetries)
      {
        // try some retries to get the command to be received by the hardware..
        if (numRetriesSoFar > 0)
        {
          Logger.Debug("Retry.");
        }

        // send the command to the System Interface Board
        string msg = SendCommand(commandString, bLog);
        errorCodes = new List<int>();

        // if something was returned
        if (msg.Length > 0)
        {
          // check for proper response..
          if (msg[0] == ReadStartChar)
          {
            if (msg.IndexOf(command) == 1)
            {
              // the response command is echoed back, so this shows we have received the correct command
              // and we can now process the result..

              //  Get the response message. Check to see if response has errors first 
              //  If there is an error, then the returned value is between the command and the startError

              int errorIndex = msg.IndexOf(StartError);

              bool responseHasErrors = errorIndex > 0;
              int numChars;

              // successful commands always start with the response character and the command, e.g. "<C4"
              int responseMinimumLength = StartCommand.Length + CommandStringLength;
              if (responseHasErrors)
              {
                // For "<C6=5#3#\r\n", '#' is at 5, so 5 - 3 = 2 characters give "=5", and the '='
                // is stripped below.
                numChars = errorIndex - responseMinimumLength;

                // retrieve the errors from the returned string.
                int numCharsErrorsToParse = msg.Length - SystemInterfaceBoardResponseTerminator.Length - errorIndex;
                string errorsStripped = msg.Substring(errorIndex, numCharsErrorsToParse);
                var errors = new List<string>(errorsStripped.Split(ErrorSeparator));

                foreach (var error in errors)
                {
                  if (error != string.Empty)
                  {
                    int parsedError;
                    if (int.TryParse(error, out parsedError))
                    {
                      errorCodes.Add(parsedError);
                    }
                    else
                    {
                      Logger.ErrorFormat("Failure processing error code received from SIB: {0}", error);
                    }
                  }
                }

                // some non-fatal errors require retries of the command
                retryNeeded = CommandRetryNeeded(errorCodes);
              }
              else
              {
                // This length includes "\r\n". For "<C6=5\r\n", Substring(3, 4) is "=5\r\n", and
                // Trim reduces it to "=5".
                numChars = msg.Length - responseMinimumLength;
                retryNeeded = false;
              }

              // respParams is only assigned here, so it stays null when the reply has nothing
              // after the command.
              if (numChars > 0)
              {
                // retrieve the read args from the returned string.
                string returnedParams = msg.Substring(responseMinimumLength, numChars).Trim();

                // parse out the params from returned string
                if (returnedParams.StartsWith(WriteValueStart))
                {
                  returnedParams = returnedParams.Substring(1, returnedParams.Length - 1);
                }

                respParams = returnedParams.Split(ValueSeparator);
              }
            }
            else
            {
              Logger.Debug("Unrecognized response: '" + msg + "'");
            }
          }
          else
          {
            Logger.Debug("Unrecognized response: '" + msg + "'");
          }
        }
        else
        {
          Logger.Debug("No response: '" + msg + "'");
        }

        numRetriesSoFar++;
      }

      return errorCodes;
    }

    // Executes the command on the Control PC's Serial Port connected to the System Interface Board (SIB).
    // Command strings are built and passed in to this method and the response is returned from it.
    private string SendCommand(string command, bool bLog)
    {
      try
      {
        // tell shared serial port to execute the command
        if (IsPortReady)
        {
          // Stale bytes, such as a late reply to an earlier timed-out command, are dropped so they
          // are not read as this reply.
          _systemInterfaceSerialPort.DiscardInBuffer();
          _systemInterfaceSerialPort.WriteLine(command);

          int readTimeoutMs = Settings.Default.SIBSerialPortTimeoutMs;
          var response = ReadDevice(_systemInterfaceSerialPort, readTimeoutMs, SystemInterfaceBoardResponseTerminator);
          // Replies carrying error codes are always logged, even when logging was not requested.
          if (!bLog && response.Contains("#"))
          {
            bLog = true;
          }
          if (bLog)
          {
            var result = string.Format("Sent: {0}. Received: {1}", command.Replace(SystemInterfaceBoardTerminator, ""), response);
            Logger.DebugFormat(result);
          }

          return response;
        }
        Logger.Error("Serial port is not ready to use.");
      }
      catch (Exception e)
      {
        Logger.Error("Failed to send command: " + command);
        Logger.Error(e.ToString());

        // The original exception, including a read timeout, is logged and replaced by a plain
        // Exception.
        throw new Exception("Unable to write to the System Interface Board serial port");
      }

      // A port that is not open yields an empty string, which callers treat as no response and
      // retry.
      Logger.Error("Failed to send command: " + command);

      return string.Empty;
    }

    /// <summary>
    /// This reads until the terminator appears anywhere in the accumulated text. Bytes that arrive
    /// after it in the same chunk stay in the returned string.
    /// </summary>
    private string ReadDevice(SerialPort device, int readTimeoutMs, string terminator)
    {
      var stopWatch = new Stopwatch();
      var returnString = string.Empty;

      while (true) // break from while loop after the terminator sequence has been matched.
      {
        // start time
        stopWatch.Reset();
        // The timeout limits only the wait for the next byte. It restarts after each chunk, so a
        // device that keeps sending without a terminator is never timed out.
        stopWatch.Start();
        while (device.BytesToRead <= 0) // Wait for a byte to be available before doing any reading.
        {
          //timeout check
          if (stopWatch.ElapsedMilliseconds > readTimeoutMs)
          {
            stopWatch.Stop();
            var message = String.Format("Serial Device read timeout: {0}", device);
            throw new Exception(message + " text read so far: " + returnString);
          }

          // This yields to other ready threads without a fixed delay, so the wait polls
          // continuously until bytes arrive.
          Thread.Sleep(0);
        }
        if (stopWatch.IsRunning)
        {
          stopWatch.Stop();
        }
        var numCharactersToRead = device.BytesToRead;
        var buffer = new byte[numCharactersToRead];
        if (device.Read(buffer, 0, numCharactersToRead) > 0)
        {
          // Each chunk is decoded on its own with the system default encoding.
          returnString += Encoding.Default.GetString(buffer);

          // if we have read enough for the terminator sequence, look for termination
          if (returnString.Length >= terminator.Length)
          {
            bool endCondition = returnString.Contains(terminator);
            if (endCondition)
            {
              break;
            }
          }
        }
      }

      return returnString;
    }
  }
}
