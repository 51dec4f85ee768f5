using ConfigurationManagement.Tool;
using System;
using System.Collections.Generic;

namespace ConfigurationManagement.Library
{
    /// <summary>
    /// Collects the bytes the port reads and raises RcvEvent once for each complete frame (CE DE,
    /// frame byte, data, checksum, EC ED), in order of arrival. Bytes before a header are dropped.
    /// </summary>
    public class Protocol
    {
        public event Action<Package.Package> RcvEvent;

        List<byte> buffer = new List<byte>();

        /// <summary>
        /// A frame ends at the first EC ED after its header up to which the checksum holds, so an
        /// EC ED inside the data does not end it. Where none has come and another header follows,
        /// the bytes before that header are a bad frame: logged and dropped.
        /// </summary>
        public void Add(byte[] data)
        {
            lock (buffer)
            {
                buffer.AddRange(data);
                while (true)
                {
                    int head = FindHeader(0);
                    if (head < 0)
                    {
                        // Keeps a trailing CE, which may be the first half of a header.
                        buffer.RemoveRange(0, buffer.Count > 0 && buffer[buffer.Count - 1] == 0xCE ? buffer.Count - 1 : buffer.Count);
                        return;
                    }
                    buffer.RemoveRange(0, head);
                    var package = TakePackage();
                    if (package != null)
                    {
                        RcvEvent?.Invoke(package);
                        continue;
                    }
                    int next = FindHeader(2);
                    if (next < 0)
                        return;
                    log4netHelper.Info("丢弃错误帧 " + buffer.GetRange(0, next).ToArray().ToHexString());
                    buffer.RemoveRange(0, next);
                }
            }
        }

        /// <summary>
        /// Drops what is buffered.
        /// </summary>
        public void Clear()
        {
            lock (buffer)
            {
                buffer.Clear();
            }
        }

        int FindHeader(int start)
        {
            for (int i = start; i < buffer.Count - 1; i++)
            {
                if (buffer[i] == 0xCE && buffer[i + 1] == 0xDE)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The buffer starts with a header: removes and returns the frame that ends at the first
        /// EC ED up to which the checksum holds, or null where there is none yet.
        /// </summary>
        Package.Package TakePackage()
        {
            for (int i = 2; i < buffer.Count - 1; i++)
            {
                if (buffer[i] != 0xEC || buffer[i + 1] != 0xED)
                    continue;
                try
                {
                    var package = new Package.Package(buffer.GetRange(0, i + 2).ToArray());
                    buffer.RemoveRange(0, i + 2);
                    return package;
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
