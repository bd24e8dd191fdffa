/*
 * Tests the call-number client against a loopback socket that plays the display on port 11245. The
 * first test accepts one connection on a background task, gathers bytes until the text ends with
 * "|END" and a line break, and answers "OK". The frame is checked after StartCall returns. The
 * failure test expects "0" and an error when nothing listens on the port. The other tests call the
 * frame builders directly, or push a reply of more than 1024 bytes through a connected client
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CallNuber;
using SocektHelp;
using Xunit;

namespace CallNuber.Tests
{
    // xunit runs the tests of one class one after another, so those on port 11245 never overlap.
    public class CallnumberTests
    {
        [Fact]
        public async Task StartCallSendsOneFrameToTheDisplay()
        {
            using (Socket display = new ServerSocket().Serverso)
            {
                display.Bind(new IPEndPoint(IPAddress.Loopback, 11245));
                display.Listen(1);
                // Accept blocks, so it runs on a background task. This lets StartCall on the test
                // thread connect while the display side waits.
                Task<string> received = Task.Run(() =>
                {
                    using (Socket peer = display.Accept())
                    {
                        List<byte> bytes = new List<byte>();
                        byte[] chunk = new byte[1024];
                        string text;
                        int count;
                        // All bytes received so far are decoded again on each pass. A multibyte
                        // character split between two reads therefore only counts once it is
                        // complete. A zero count means the peer closed, which also ends the loop.
                        do
                        {
                            count = peer.Receive(chunk);
                            bytes.AddRange(chunk.Take(count));
                            text = Encoding.UTF8.GetString(bytes.ToArray());
                        } while (count > 0 && !text.EndsWith("|END" + Environment.NewLine));
                        peer.Send(Encoding.UTF8.GetBytes("OK"));
                        return text;
                    }
                });
                Callnumber callnumber = new Callnumber();
                Assert.Equal("1", callnumber.InitIp("127.0.0.1"));
                // The expected "1" comes after the fake display has replied "OK".
                Assert.Equal("1", callnumber.StartCall("A012", "Room 3", "放射科", "CT|MRI"));
                string frame = await received;
                Assert.StartsWith("BEGIN|CALLNUMBER|", frame);
                Assert.EndsWith("|END" + Environment.NewLine, frame);
                Assert.Contains("ksname='放射科'", frame);
                Assert.Contains("<callnum>A012</callnum>", frame);
                Assert.Contains("<paint>CT</paint>", frame);
                Assert.Contains("<paint>MRI</paint>", frame);
            }
        }

        [Fact]
        public void StartCallReturnsZeroWithTheErrorWhenNoDisplayListens()
        {
            Callnumber callnumber = new Callnumber();
            callnumber.InitIp("127.0.0.1");
            // With no listener bound on 11245, the call is expected to fail rather than block.
            Assert.Equal("0", callnumber.StartCall("A013", "Room 3", "放射科", "CT"));
            Assert.NotEmpty(callnumber.GetLastErro());
        }

        [Fact]
        public void CreatXmlWritesTheGivenTimeAndAtMostNineExamNames()
        {
            // This makes ten names, E1 to E10. The test checks for E10 rather than E1 because "E1"
            // is a substring of "E10".
            List<string> exams = Enumerable.Range(1, 10).Select(i => "E" + i).ToList();
            string xml = new Callnumber().CreatXml("A012", "Room 3", "放射科", exams, new DateTime(2024, 1, 5, 8, 30, 0));
            Assert.Contains("<currentTime>2024-01-05 08:30:00</currentTime>", xml);
            Assert.Contains("<paint>E9</paint>", xml);
            Assert.DoesNotContain("E10", xml);
        }

        [Fact]
        public void CreatCommandMakesOneLineWithTheLengthOfTheXml()
        {
            Callnumber callnumber = new Callnumber();
            string xml = callnumber.CreatXml("A012", "Room 3", "放射科", new List<string> { "CT" }, DateTime.Now);
            string command = callnumber.CreatCommand(xml);
            Assert.DoesNotContain("\n", command);
            // The length field is xml.Length in characters, not UTF-8 bytes. For example, "放射科"
            // adds 3 to the count but 9 bytes on the wire.
            Assert.StartsWith("BEGIN|CALLNUMBER|" + xml.Length + "|<root>", command);
        }

        [Fact]
        public void ReiceivStringDecodesAReplyOfOver1024BytesWhole()
        {
            // The first character of the department name takes bytes 1023 to 1025.
            string reply = new string('a', 1023) + "放射科";
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            using (Socket display = new ServerSocket().Serverso)
            using (ClientSocket client = new ClientSocket())
            {
                // Port 0 lets the system choose a free port, so this test never competes for
                // 11245.
                display.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                display.Listen(1);
                client.ClientSock.Connect(display.LocalEndPoint);
                using (Socket peer = display.Accept())
                {
                    peer.Send(bytes);
                }
                // The test waits until all 1032 bytes (1023 plus 9) are buffered, so one
                // ReiceivString call can see the whole reply.
                while (client.ClientSock.Available < bytes.Length)
                {
                    Thread.Sleep(10);
                }
                Assert.Equal(reply, client.ReiceivString());
            }
        }
    }
}
