// A plain stand-in for the LED call-number display, a device that this machine lacks.
// It listens on TCP port 11245 (at 127.0.0.1, or the local address given as the first
// argument), prints each frame up to "|END" and its line break, answers "OK" and closes
// that connection. It runs until stopped.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

var listener = new TcpListener(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"), 11245);
listener.Start();
Console.WriteLine("Call display stand-in listening on " + listener.LocalEndpoint);
while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    NetworkStream stream = client.GetStream();
    var reader = new StreamReader(stream, Encoding.UTF8);
    var frame = new StringBuilder();
    string line;
    while ((line = reader.ReadLine()) != null)
    {
        frame.AppendLine(line);
        if (line.EndsWith("|END")) break;
    }
    Console.Write(frame);
    stream.Write(Encoding.UTF8.GetBytes("OK"));
}
