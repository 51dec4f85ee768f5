/*
 * Construction starts socat, waits for its two links and opens the device end and the service;
 * Read and Write then carry the bytes a test exchanges with the service. Dispose closes both ends
 * before stopping socat and deleting the temporary directory.
 */
using ConfigurationManagement.Library;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace ConfigurationManagement.Tests
{
    /// <summary>
    /// Plays the device: socat joins two ptys, the SerialPortService under test opens one end and
    /// the test reads and writes the other.
    /// </summary>
    public sealed class PtyDevice : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("pty").FullName;
        readonly Process socat;
        readonly SerialPort device;
        public readonly SerialPortService Service;

        public PtyDevice()
        {
            // raw and echo=0 make each end pass bytes unchanged and echo nothing back; link= names
            // each pty inside the temporary directory.
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/device pty,raw,echo=0,link={dir}/app") { UseShellExecute = false });
            // Polls up to 100 times at 50 ms, about 5 s, for both links; after that it goes on
            // regardless.
            for (int i = 0; i < 100 && !(File.Exists($"{dir}/device") && File.Exists($"{dir}/app")); i++)
                Thread.Sleep(50);
            device = new SerialPort($"{dir}/device", 115200) { ReadTimeout = 3000 };
            device.Open();
            Service = new SerialPortService($"{dir}/app", 115200, "None", 8, 1);
        }

        /// <summary>
        /// The next count bytes the service wrote.
        /// </summary>
        public byte[] Read(int count)
        {
            var data = new byte[count];
            // SerialPort.Read may return fewer bytes than asked, so this loops; a call with no
            // data throws after the 3 s ReadTimeout.
            for (int n = 0; n < count;)
                n += device.Read(data, n, count - n);
            return data;
        }

        public void Write(params byte[][] chunks)
        {
            foreach (var chunk in chunks)
            {
                device.Write(chunk, 0, chunk.Length);
                // The pause lets the service read each chunk before the next is written, so chunks
                // tend to arrive as separate reads.
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Service.Close();
            device.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
