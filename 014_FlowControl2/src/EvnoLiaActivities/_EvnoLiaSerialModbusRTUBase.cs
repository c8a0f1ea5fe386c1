/*
 * Builds, sends and checks Modbus RTU frames on a configured serial port: SendFc16 writes one
 * register and SendFc3 reads a block of registers. BuildMessage fills the frame header and CRC,
 * and GetCRC computes the Modbus CRC-16 over all but the last two bytes. CheckResponse compares a
 * reply's trailing CRC with a fresh one. Replies are read byte by byte to a fixed length, so the
 * buffer size decides how many bytes are awaited.
 */
using System;
using System.Activities;
using System.Windows;

namespace EvnoLiaActivities
{
    public class EvnoLiaSerialModbusRTUBase : EvnoLiaSerialBase
    {
        /// <summary>
        /// The slave address used by SendFc16; SendFc3 takes its address as a parameter.
        /// </summary>
        private ushort _Address = 32;
        public ushort Address { get { return this._Address; } set { this._Address = value; } }
        public ushort Register { get; set; }

        /// <summary>
        /// Reflected CRC-16 with start value 0xFFFF and polynomial 0xA001, low byte into CRC[0] and
        /// high byte into CRC[1], the order Modbus sends them. For "123456789" plus two CRC slots
        /// the result is 0x4B37, so CRC[0] = 0x37 and CRC[1] = 0x4B.
        /// </summary>
        private void GetCRC(byte[] message, ref byte[] CRC)
        {
            //Function expects a modbus message of any length as well as a 2 byte CRC array in which to 
            //return the CRC values:

            ushort CRCFull = 0xFFFF;
            char CRCLSB;

            for (int i = 0; i < (message.Length) - 2; i++)
            {
                CRCFull = (ushort)(CRCFull ^ message[i]);

                for (int j = 0; j < 8; j++)
                {
                    CRCLSB = (char)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

                    if (CRCLSB == 1)
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                }
            }
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }

        /// <summary>
        /// Fills bytes 0 to 5 and the two CRC bytes at the end, with bytes 4 and 5 always holding a
        /// quantity of 1. Any payload in between must already be written so the CRC covers it.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ref byte[] message)
        {
            //Array to hold the CRC
            byte[] CRC = new byte[2];

            //Function expects reference to an array of bytes which it will build into a Modbus message
            message[0] = address;
            message[1] = type;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)(start);
            message[4] = (byte)(0);
            message[5] = (byte)(1);
            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        /// <summary>
        /// A reply is valid only when its last two bytes equal the CRC of the rest; the array needs
        /// at least two bytes.
        /// </summary>
        private bool CheckResponse(byte[] response)
        {
            byte[] CRC = new byte[2];
            //Perform a basic CRC check:
            GetCRC(response, ref CRC);

            if ((CRC[0] == response[response.Length - 2]) && (CRC[1] == response[response.Length - 1]))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Each ReadByte blocks until a byte arrives or the port's read timeout throws, which the
        /// callers' catch blocks report.
        /// </summary>
        private void GetResponse(ref byte[] response)
        {
            //Read response data off port
            for (int i = 0; i < response.Length; i++)
                response[i] = (byte)SerialPortSingleton.Instance.Ports[this.ComCfgId].ReadByte();
        }

        internal bool SendFc16(short value)
        {
            SerialPortSingleton.Instance.OpenPort(ComCfgId);
            if (SerialPortSingleton.Instance.Ports[this.ComCfgId].IsOpen)
            {
                SerialPortSingleton.Instance.Ports[this.ComCfgId].DiscardOutBuffer();
                SerialPortSingleton.Instance.Ports[this.ComCfgId].DiscardInBuffer();
                {
                    // With Address 32, Register 0x0100 and value 500, the 11-byte frame is 20 10
                    // 01 00 00 01 02 01 F4 followed by the CRC. The byte count and value are set
                    // before BuildMessage so the CRC includes them.
                    byte[] query = new byte[11];
                    byte[] response = new byte[8];
                    query[6] = 2;
                    query[7] = (byte)(value >>8);
                    query[8] = (byte)value;

                    //Function expects a byte array to write and a byte array in which to return the response:
                    BuildMessage(Convert.ToByte(this.Address), Convert.ToByte(16), this.Register, ref query);

                    try
                    {
                        SerialPortSingleton.Instance.Ports[this.ComCfgId].Write(query, 0, query.Length);
                        if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).HandleResponse)
                        {
                            GetResponse(ref response);
                        }
                    }
                    catch (Exception ex)
                    {
                        UnhandledError(ex);
                    }
                    // Without HandleResponse nothing is read and the call succeeds; with it, the
                    // 8-byte reply must pass the CRC check or a CRC error is thrown.
                    if (SerialPortSingleton.Instance.ReadComPortCfg(ComCfgId).HandleResponse)
                    {
                        if (CheckResponse(response))
                        {
                            return true;
                        }
                        else
                        {
                            throw new Exception("CRC error");
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                throw new Exception("Serial port not open");
            }
        }

        public bool SendFc3(byte address, ushort start, ushort registers, ref short[] values)
        {
            SerialPortSingleton.Instance.OpenPort(ComCfgId);
            if (SerialPortSingleton.Instance.Ports[this.ComCfgId].IsOpen)
            {
                SerialPortSingleton.Instance.Ports[this.ComCfgId].DiscardOutBuffer();
                SerialPortSingleton.Instance.Ports[this.ComCfgId].DiscardInBuffer();
                {
                    byte[] query = new byte[8];
                    // The reply holds address, function code, byte count, 2 × registers data bytes
                    // and two CRC bytes, so reading 2 registers awaits 9 bytes; a reply is always
                    // read here.
                    byte[] response = new byte[5 + 2 * registers];

                    //Function expects a byte array to write and a byte array in which to return the response:
                    BuildMessage(address, 3, start, ref query);
                    // BuildMessage hard-codes a quantity of 1, so the real count overwrites bytes
                    // 4 and 5 and the CRC is computed again.
                    query[4] = (byte)(registers >> 8);
                    query[5] = (byte)(registers);
                    byte[] CRC = new byte[2];
                    GetCRC(query, ref CRC);
                    query[query.Length - 2] = CRC[0];
                    query[query.Length - 1] = CRC[1];

                    try
                    {
                        SerialPortSingleton.Instance.Ports[this.ComCfgId].Write(query, 0, query.Length);
                        GetResponse(ref response);
                    }
                    catch (Exception ex)
                    {
                        UnhandledError(ex);
                    }
                    if (CheckResponse(response))
                    {
                        // Values are big-endian and signed: bytes FF FE give -256 + 254 = -2.
                        // values must hold at least registers entries.
                        for (int i = 0; i < ((response.Length - 5) / 2); i++)
                        {
                            values[i] = response[2 * i + 3];
                            values[i] <<= 8;
                            values[i] += response[2 * i + 4];
                        }
                        return true;
                    }
                    else
                    {
                        throw new Exception("CRC error");
                    }
                }
            }
            else
            {
                throw new Exception("Serial port not open");
            }
        }

        protected override void Execute(CodeActivityContext context)
        {
            // Do nothing, make sure to overide in specific activity.
        }
    }
}
