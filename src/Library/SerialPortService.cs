/*
 * Opens a serial port and hands every chunk of received bytes to Protocol. Packages that Protocol
 * raises go to RcvEvent subscribers and into the current CachePools queue. Each send-and-wait call
 * replaces CachePools with a new queue before sending, so only the most recent call sees packages
 * that arrive afterwards. An earlier waiter keeps its own queue, stops getting new packages and
 * ends on its timeout. Close shuts the port and clears Protocol.
 */
using ConfigurationManagement.Library.Package;
using ConfigurationManagement.Tool;
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ConfigurationManagement.Library
{
    public class SerialPortService
    {
        SerialPort serialPort;

        Protocol Protocol;


        public event Action<Package.Package> RcvEvent;

        /// <summary>
        /// 缓存池
        /// </summary>
        BlockingCollection<Package.Package> CachePools = new BlockingCollection<Package.Package>();

           public  SerialPortService(string portName,int baudRate, string parity,int dataBits,int stopBits)
        {
            log4netHelper.Info("协议服务初始化...");
            Protocol = new Protocol();
            Protocol.RcvEvent += Protocol_RcvEvent;
            log4netHelper.Info("协议服务初始化完成");
            log4netHelper.Info("串口服务初始化...");
            try
            {
                // parity must be a Parity member name, or Enum.Parse throws; stopBits is cast
                // directly to the StopBits enum value.
                serialPort = new SerialPort(portName, baudRate, (Parity)System.Enum.Parse(typeof(Parity), parity), dataBits, (StopBits)stopBits);
                serialPort.WriteTimeout = 5000;
                serialPort.DataReceived += SerialPort_DataReceived;
                serialPort.Open();
            }
            catch(Exception ex)
            {
                log4netHelper.Info("串口服务初始化失败");
                log4netHelper.Error(ex);
                // Any failure to create or open the port is logged and then rethrown to the
                // caller.
                throw;
            }
            
            log4netHelper.Info("串口服务初始化完成");
        }


      

        private void Protocol_RcvEvent(Package.Package obj)
        {
            // The event and the cache each get a separate JsonClone result, not the same object.
            RcvEvent?.Invoke(obj.JsonClone());
            CachePools.Add(obj.JsonClone());
        }



        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads all bytes available right now; the chunk may hold part of a packet or several
            // packets, and putting them together is left to Protocol.
            byte[] data = new byte[serialPort.BytesToRead];
            serialPort.Read(data, 0, data.Length);
            Protocol.Add(data);
        }

       

        public bool Send(Package.Package package)
        {
            try
            {
                // A body with frame 2 and fewer than 2 data bytes is padded with 0x00, e.g. {0x05}
                // becomes {0x05, 0x00}.
                if(package.Frame == 2)
                {
                    if(package.Data.Length <2)
                    {
                        package.Data = package.Data.Concat(new byte[] { 0x00 }).ToArray();
                    }
                }

                // Waits 100 ms before every write, which blocks the calling thread.
                Thread.Sleep(100);
                var data = package.ToBytes();
                log4netHelper.Info("数据发送中....");
                serialPort.Write(data, 0, data.Length);
                log4netHelper.Info("数据发送成功 ：" + data.ToHexString());
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a write timeout after 5000 ms, is logged and reported
                // as false instead of thrown.
                log4netHelper.Error(ex);
            }
            return false;
        }

        public void SendAsync(Package.Package package,byte frame, Action<Package.Package> action)
        {
            // The local copy keeps this call's queue even after a later call replaces the field.
            var cachePools = CachePools = new BlockingCollection<Package.Package>();
            if(Send(package))
            {
                Task.Run(() =>
                {
                    Package.Package p = null;
                    while (true)
                    {
                        if(cachePools.TryTake(out var data,5000))
                        {
                            // Matches Frame equal to frame. It also matches Frame 0xFF when Data
                            // is null, has fewer than 2 bytes, starts with frame, or has frame as
                            // its second byte.
                            if (data.Frame == frame || (data.Frame == 0xFF && (!(data.Data != null && data.Data.Length >= 2 && data.Data[0] != frame) || data.Data[1] == frame)))
                            {
                                p = data;
                                break;
                            }
                        }
                        else
                        {
                            // Stops if no package arrives within 5000 ms of the previous one;
                            // non-matching packages are dropped and restart that wait.
                            break;
                        }
                        
                    }
                    // The callback runs on a pool thread and gets null on timeout.
                    action?.Invoke(p);
                });
            }
            else { throw new Exception("数据发送失败！"); }
            

        }


        /// <summary>
        /// Keeps listening while action returns true (or is null); time is the wait in milliseconds
        /// allowed between packages.
        /// </summary>
        public void SendLongAsync(Package.Package package, byte frame,Func< Package.Package, bool> action, int time)
        {
            var cachePools = CachePools = new BlockingCollection<Package.Package>();
            if (Send(package))
            {
                Task.Run(() =>
                {
                    while (true)
                    {
                        if (cachePools.TryTake(out var data, time))
                        {
                            if (data.Frame == frame || (data.Frame == 0xFF && (!(data.Data != null && data.Data.Length >= 2 && data.Data[0] != frame) || data.Data[1] == frame)))
                            {
                                var keepListening = action?.Invoke(data);
                                if(keepListening.HasValue && !keepListening.Value)
                                {
                                    // A false result ends listening at once, without the final
                                    // null call.
                                    return;
                                }
                            }
                        }
                        else
                        {
                            break;
                        }

                    }
                    // On timeout the callback is called once more with null to signal the end.
                    action?.Invoke(null);
                });
            }
            else { throw new Exception("数据发送失败！"); }


        }

        /// <summary>
        /// Blocking form of SendAsync: waits on the calling thread, up to 5000 ms between packages,
        /// and returns the match or null.
        /// </summary>
        public Package.Package SendAsync(Package.Package package, byte frame)
        {
            var cachePools = CachePools = new BlockingCollection<Package.Package>();
            if (Send(package))
            {
              
                    Package.Package p = null;
                    while (true)
                    {
                        if (cachePools.TryTake(out var data, 5000))
                        {
                            if (data.Frame == frame || (data.Frame == 0xFF && (!(data.Data != null && data.Data.Length >= 2 && data.Data[0] != frame) || data.Data[1] == frame)))
                            {
                                p = data;
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }

                    }
                 
                return p;
            }
            else { throw new Exception("数据发送失败！"); }


        }




        public void Close()
        {
            serialPort.Close();
            serialPort.Dispose();
            // Clears Protocol after the port is closed, so data received before closing is
            // discarded.
            Protocol.Clear();

        }
    }
}
