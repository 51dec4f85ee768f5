/*
 * Frames a packet on the wire as 0xCE 0xDE, frame byte, data, checksum, 0xEC 0xED. The checksum is
 * GetXor over the frame byte and the data. The byte constructor checks and strips this framing,
 * ToBytes builds it, and Add appends more frame and data bytes inside one body.
 */
using ConfigurationManagement.Interface;
using ConfigurationManagement.Tool;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigurationManagement.Library.Package
{
    public class Package : IPackage
    {



        /// <summary>
        /// 帧类型
        /// </summary>
        public byte Frame { get; set; }

        /// <summary>
        /// 数据体长度
        /// </summary>
        public int Len { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Data { get; set; }

      

        public Package(byte[] data)
        {
            // Throws unless the first two and last two bytes match the framing markers.
            if (data[0] == 0xCE && data[1] == 0xDE && data[data.Length - 2] == 0xEC && data[data.Length - 1] == 0xED)
            {
                // Example: CE DE 01 AA BB X EC ED becomes 01 AA BB X here. X is then taken off as
                // the checksum, leaving 01 AA BB, so Frame is 0x01 and Data is AA BB.
                data = data.SubArray(2, data.Length - 4);
                var last = data.Last();
                data = data.SubArray(0, data.Length - 1);
                // A checksum mismatch throws, and the message carries the hex body and both
                // values.
                if (data.GetXor() == last)
                {
                    Frame = data[0];
                        Data = data.SubArray(1, data.Length - 1);

                }
                else
                    throw new Exception(string.Format("xor验证失败 {0} Last:{1} != xor{2}", data.ToHexString(), last,data.GetXor()));
            }
            else
                throw new Exception("非完整的包头包尾 " + data.ToHexString());

        }



        public Package()
        {
        }

        public Package(byte frame, byte[] data)
        {
            Frame = frame;
            Data = data;
        }

        public void Add(byte frame, byte[] data)
        {
            // Appends the new frame byte and its data after the existing Data, which must not be
            // null.
            Data = Data.Concat(new byte[] { frame }).Concat(data).ToArray();
        }



        public byte[] ToBytes()
        {
            List<byte> list = new List<byte>();
            list.Add(Frame);


            list.AddRange(Data);
            // The checksum covers only Frame and Data, before the trailer and header are added.
            var sign = list.ToArray().GetXor();
            list.Add(sign);
            list.Add(0xEC);
            list.Add(0xED);
            // The two header bytes are inserted at index 0 in reverse order so the result starts
            // 0xCE 0xDE.
            list.Insert(0, 0xDE);
            list.Insert(0, 0xCE);
            return list.ToArray();
        }
    }
}
