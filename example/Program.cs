// Usage: dotnet run --project example -- <display ip> <number> <display name> <department> "<exam|exam|...>"
using System;
using CallNuber;

Callnumber callnumber = new Callnumber();
Console.WriteLine("InitIp: " + callnumber.InitIp(args[0]));
string result = callnumber.StartCall(args[1], args[2], args[3], args[4]);
Console.WriteLine("StartCall: " + result);
if (result == "0")
{
    Console.WriteLine(callnumber.GetLastErro());
}
