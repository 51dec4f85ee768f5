using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace ConfigurationManagement.Tool
{
    /// <summary>
    /// The choices of the port boxes. The device codes a setting by its position in these lists:
    /// the baud code is the one-based position, the data bit, parity and stop bit codes the
    /// zero-based one.
    /// </summary>
    public static class SerialPortHelper
    {
        public static List<string> GetAllSerialPortNames()
        {
            return SerialPort.GetPortNames().ToList();
        }

        public static List<int> GetAllBaudRate()
        {
            return new List<int>() { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 43000, 57600, 76800, 115200 };
        }

        public static List<int> GetAllDataBit()
        {
            return new List<int>() { 7, 8 };
        }

        /// <summary>
        /// None, Odd, Even, Mark, Space: Parity's names in the order of its values.
        /// </summary>
        public static List<string> GetAllParityName()
        {
            return System.Enum.GetNames(typeof(Parity)).ToList();
        }

        public static List<int> GetAllStopBit()
        {
            return new List<int>() { 1, 2 };
        }
    }
}
