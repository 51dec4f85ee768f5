/*
 * Runs SerialPortService against a PtyDevice, checking the bytes each request puts on the wire and
 * which of the device's frames reach which listener. Send writes a frame; SendAsync with a
 * callback reports a matching reply; SendAsync without one blocks and returns the matching reply
 * or null; SendLongAsync passes each matching frame to a callback that returns true to keep
 * listening. RcvEvent gets frames read, including ones a pending request also takes. Each test
 * drains the request with Read before answering with Frame.
 */
using ConfigurationManagement.Library.Package;
using ConfigurationManagement.Tool;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ConfigurationManagement.Tests
{
    /// <summary>
    /// SerialPortService driven as MainWindow drives it, against a device played over a pty pair.
    /// </summary>
    public class SerialPortServiceTests
    {
        /// <summary>
        /// Whole frame bytes as the device sends them: CE DE, the frame byte, the data, their XOR,
        /// EC ED; Frame(0x16, 0x00) gives CE DE 16 00 16 EC ED.
        /// </summary>
        static byte[] Frame(byte frame, params byte[] data)
        {
            return new Package(frame, data).ToBytes();
        }

        /// <summary>
        /// Queues each package RcvEvent raises, so a test can wait for it with TryTake and a
        /// timeout.
        /// </summary>
        static BlockingCollection<Package> Listen(PtyDevice pty)
        {
            var heard = new BlockingCollection<Package>();
            pty.Service.RcvEvent += heard.Add;
            return heard;
        }

        [Fact]
        public async Task Connect_WakesTheDevice_AndReadsItsType()
        {
            using var pty = new PtyDevice();
            var heard = Listen(pty);

            Assert.True(pty.Service.Send(new Package(0x02, new byte[1])));
            // The one data byte goes out as two, 00 00, and the check byte is 02 ^ 00 ^ 00 = 02,
            // eight bytes in all.
            Assert.Equal("CEDE02000002ECED", pty.Read(8).ToHexString());

            var woken = new TaskCompletionSource<Package>();
            // woken completes when the callback gets a reply with frame 0x01; WaitAsync bounds
            // that wait to 3 s.
            pty.Service.SendAsync(new Package(0x02, new byte[1]), 0x01, woken.SetResult);
            Assert.Equal("CEDE02000002ECED", pty.Read(8).ToHexString());
            pty.Write(Frame(0x01, 0x00));
            Assert.Equal(0x01, (await woken.Task.WaitAsync(TimeSpan.FromSeconds(3))).Frame);
            // The same reply also reaches RcvEvent subscribers.
            Assert.True(heard.TryTake(out var wake, 3000));
            Assert.Equal(0x01, wake.Frame);

            var type = new TaskCompletionSource<Package>();
            pty.Service.SendAsync(new Package(0x02, new byte[] { 0x03 }), 0x03, type.SetResult);
            // Padded again: data 03 00, check byte 02 ^ 03 ^ 00 = 01.
            Assert.Equal("CEDE02030001ECED", pty.Read(8).ToHexString());
            pty.Write(Frame(0x03, 0x10));
            Assert.Equal(new byte[] { 0x10 }, (await type.Task.WaitAsync(TimeSpan.FromSeconds(3))).Data);
        }

        [Fact]
        public async Task BatchReadAndLoRaTest_GetTheMatchingReply_OrNullAfterSilence()
        {
            using var pty = new PtyDevice();

            // A type 1 device answers the alarm read with a 0xFF compound reply: length byte, then
            // the sub-command. Another frame and another sub-command are skipped.
            var alarm = Task.Run(() => pty.Service.SendAsync(new Package(0x02, new byte[] { 0x51, 0x01 }), 0x51));
            // Frame 2 with two data bytes needs no padding: 2 + 1 + 2 + 1 + 2 = 8 bytes.
            Assert.Equal(Frame(0x02, 0x51, 0x01), pty.Read(8));
            var block = new FreqPackage(30f, -5f).ToBytes();
            var thresholds = new byte[] { 0x53, 0x01 }.Concat(20f.ToBytes()).Concat(new byte[] { 0x53, 0x01 }).Concat(60f.ToBytes()).ToArray();
            var alarms = new byte[] { 0x51, 0x01 }.Concat(block).Concat(new byte[] { 0x51, 0x01 }).Concat(block).ToArray();
            // Each length byte counts what follows it: 12 = 2 × (two sub-command bytes + a
            // four-byte float), 20 = 2 × (two bytes + an eight-byte FreqPackage).
            pty.Write(Frame(0x10, 0x01, 0x02, 0x03, 0x04), Frame(0xFF, new byte[] { 12 }.Concat(thresholds).ToArray()), Frame(0xFF, new byte[] { 20 }.Concat(alarms).ToArray()));
            var reply = await alarm;
            Assert.Equal(0xFF, reply.Frame);
            // Data[0] is the length byte, so Data[1] being 0x51 shows the 0x53 reply was passed
            // over.
            Assert.Equal(0x51, reply.Data[1]);

            // The LoRa test's reply carries RSSI, SNR and SF from byte 3 on.
            var lora = Task.Run(() => pty.Service.SendAsync(new Package(0x06, new byte[] { 0x00 }), 0x06));
            Assert.Equal(Frame(0x06, 0x00), pty.Read(7));
            // The 0x54 reading comes first and is not taken; the reply's Data is 6, 06 00, then B5
            // FF F6 0A.
            pty.Write(Frame(0x54, 0x04, 0x00, 0x00, 0xBC, 0x41), Frame(0xFF, 6, 0x06, 0x00, 0xB5, 0xFF, 0xF6, 0x0A));
            var signal = (await lora).Data.SubArray(3, 4);
            // On a little-endian machine B5 FF read as a short is 0xFFB5 = -75, and F6 as a signed
            // byte is -10.
            Assert.Equal(-75, BitConverter.ToInt16(signal, 0));
            Assert.Equal(-10, (sbyte)signal[2]);

            var watch = Stopwatch.StartNew();
            // No reply at all: SendAsync blocks, then returns null; the range allows for its wait
            // plus scheduling.
            Assert.Null(pty.Service.SendAsync(new Package(0x02, new byte[] { 0x10 }), 0x10));
            Assert.InRange(watch.ElapsedMilliseconds, 5000, 9000);
        }

        [Fact]
        public async Task BatchWrite_SendsAOneByteSettingUnpadded_AndGetsItsReplyWhileTheScriptTestListens()
        {
            using var pty = new PtyDevice();
            // 写入入网方式: only frame 2 is padded to two bytes.
            var write = Task.Run(() => pty.Service.SendAsync(new Package(0x16, new byte[] { 0x01 }), 0x16));
            // Seven bytes: the single data byte 01 stays one byte, and the check byte is 16 ^ 01 =
            // 17.
            Assert.Equal("CEDE160117ECED", pty.Read(7).ToHexString());
            pty.Write(Frame(0x16, 0x00));
            Assert.Equal(0x16, (await write).Frame);

            // The script test is still busy with an event when the next write starts, and listens on.
            var inEvent = new ManualResetEventSlim();
            var busy = new ManualResetEventSlim();
            // The callback signals inEvent, then blocks until busy is set, up to 3 s, and returns
            // true once set, so the script test listens on after it.
            pty.Service.SendLongAsync(new Package(0x06, new byte[] { 0x01 }), 0x06, p => { inEvent.Set(); return busy.Wait(3000); }, 3000);
            // Drains the script test's request so the next Read(7) sees only the write.
            pty.Read(7);
            pty.Write(Frame(0xFF, 6, 0x06, 0x01, 0x00, 0x00, 0x00, 0xAA));
            Assert.True(inEvent.Wait(3000));
            // LongRunning gives the blocking SendAsync its own thread rather than a pool thread;
            // the 50 ms sleep lets it start before the callback is released.
            write = Task.Factory.StartNew(() => pty.Service.SendAsync(new Package(0x16, new byte[] { 0x01 }), 0x16), TaskCreationOptions.LongRunning);
            Thread.Sleep(50);
            busy.Set();
            // The device answers at once, while the write still waits its 100 ms to go out.
            pty.Write(Frame(0x16, 0x00));
            // The reply was written before this request was read, so the write must take a reply
            // that reached the service ahead of its own request.
            Assert.Equal("CEDE160117ECED", pty.Read(7).ToHexString());
            Assert.Equal(0x16, (await write).Frame);
        }

        [Fact]
        public void ScriptTest_PassesEachEventUntilTheCallbackStops_AndNullOnceAfterSilence()
        {
            using var pty = new PtyDevice();
            var events = new BlockingCollection<Package>();
            // As btn_485test_Click: a send event keeps listening, the reply ends the test.
            pty.Service.SendLongAsync(new Package(0x06, new byte[] { 0x01 }), 0x06, p => { events.Add(p); return p.Data[5] == 0x00; }, 2000);
            Assert.Equal(Frame(0x06, 0x01), pty.Read(7));
            pty.Write(Frame(0xFF, 6, 0x06, 0x01, 0x00, 0x00, 0x00, 0xAA), Frame(0x10, 0x01), Frame(0xFF, 6, 0x06, 0x01, 0x00, 0x00, 0x01, 0xBB), Frame(0xFF, 6, 0x06, 0x01, 0x01, 0x01, 0x00, 0xCC));
            foreach (var payload in new byte[] { 0xAA, 0xBB })
            {
                Assert.True(events.TryTake(out var p, 3000));
                Assert.Equal(payload, p.Data[6]);
            }
            // Waiting 500 ms more checks that CC was not passed.
            Assert.False(events.TryTake(out _, 500));

            var silent = new BlockingCollection<Package>();
            // After 300 ms of silence the callback gets null once; although it returns true, no
            // further call comes, as the empty collection 500 ms later shows.
            pty.Service.SendLongAsync(new Package(0x06, new byte[] { 0x01 }), 0x06, p => { silent.Add(p); return true; }, 300);
            pty.Read(7);
            Assert.True(silent.TryTake(out var none, 3000));
            Assert.Null(none);
            Thread.Sleep(500);
            Assert.Empty(silent);
        }

        [Fact]
        public void LivePoll_ReadingReachesTheSubscribers()
        {
            using var pty = new PtyDevice();
            var heard = Listen(pty);
            Assert.True(pty.Service.Send(new Package(0x02, new byte[] { (byte)'T', 0x04 })));
            Assert.Equal(Frame(0x02, (byte)'T', 0x04), pty.Read(8));
            // 23.5f goes out as its four BitConverter bytes after the 04 byte, and the subscriber
            // reads it back from Data[1] to Data[4].
            pty.Write(Frame(0x54, new byte[] { 0x04 }.Concat(23.5f.ToBytes()).ToArray()));
            Assert.True(heard.TryTake(out var reading, 3000));
            Assert.Equal(0x54, reading.Frame);
            Assert.Equal(23.5f, reading.Data.SubArray(1, 4).ToFloat());
        }

        [Fact]
        public void Protocol_TurnsWhatThePortReadsIntoWholeFrames()
        {
            using var pty = new PtyDevice();
            var heard = Listen(pty);
            // split is 11 bytes, written as 1, 5 and 5, so the lone CE must be kept until its DE
            // arrives.
            var split = Frame(0x10, 0x01, 0x02, 0x03, 0x04);
            var two = Frame(0x11, 0x05);
            // inner's data holds EC ED; the candidate ending there, CE DE 30 03 00 EC ED, has
            // check byte 00 against 30 ^ 03 = 33, so Protocol reads on to the real end.
            var inner = Frame(0x30, 0x03, 0x00, 0xEC, 0xED);
            var afterNoise = Frame(0x12, 0x06);
            var bad = Frame(0x13, 0x07, 0x08);
            // Index Length - 3 is the check byte, just before EC ED; flipping all its bits makes
            // bad fail its checksum, so Protocol logs and drops it once good's header follows.
            bad[bad.Length - 3] ^= 0xFF;
            var good = Frame(0x14, 0x09);

            pty.Write(split.SubArray(0, 1), split.SubArray(1, 5), split.SubArray(6, split.Length - 6));
            pty.Write(two.Concat(inner).ToArray());
            // Bytes without a header, a stray EC ED among them, are dropped before afterNoise.
            pty.Write(new byte[] { 0x00, 0x13, 0xEC, 0xED, 0x55 }.Concat(afterNoise).ToArray());
            pty.Write(bad.Concat(good).ToArray());

            foreach (var expected in new[] { split, two, inner, afterNoise, good })
            {
                Assert.True(heard.TryTake(out var p, 3000));
                Assert.Equal(expected, p.ToBytes());
            }
            // Nothing else arrives: bad was not delivered.
            Assert.False(heard.TryTake(out _, 300));
        }
    }
}
