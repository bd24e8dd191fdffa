/*
 * Builds a call-number announcement as XML, frames it as one text line and sends it over TCP to
 * port 11245 at the address given to InitIp. InitIp must run first: it stores the address that
 * SendCommand connects to, then pings it. StartCall splits a pipe-separated name list and passes
 * it to SendContentToXiaoMi, which runs CreatXml, CreatCommand and SendCommand in that order.
 * Failures during a send become the return value "0", with the details kept for GetLastErro.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using SocektHelp;


namespace CallNuber
{
    public class Callnumber
    {
        #region iniip
        /// <summary>
        /// Stays null until InitIp sets it; SendCommand connects to whatever value it holds.
        /// </summary>
        private string xiaomiIp = null;
        private int xiaomiPort = 11245;
        /// <summary>
        /// Holds the message and stack trace of the last failure caught in SendContentToXiaoMi; a
        /// later success does not clear it.
        /// </summary>
        private string erroInfo = string.Empty;

        public string InitIp(string ip)
        {
            // The address is stored before the ping, so it is kept even when the ping answers "0".
            xiaomiIp = ip;
            return TestNetConnectity(ip);
        }

        /// <summary>
        /// Makes a single echo attempt and returns "1" only when a successful reply comes back
        /// within the timeout; there is no retry.
        /// </summary>
        public static string TestNetConnectity(string strIP)
        {


            PingOptions options = new PingOptions();
            options.DontFragment = true;
            //然后我们创建一些用来Ping的数据
            string data = "sendData:goodgoodgoodgoodgoodgood";
            //然后把这些数据转化成byte[]
            byte[] buffer = Encoding.ASCII.GetBytes(data);

            int timeout = 120; //同步等待Ping回复的120ms超时
            //创建一个Ping实例
            using (Ping ping = new Ping())
            {
                //调用Send函数，开始同步Ping。
                //传入IP地址，Ping等待超时和要发送的数据
                PingReply reply = ping.Send(strIP, timeout, buffer);
                //如果Ping的状态是成功，就返回"1"，否则返回"0"
                if (reply.Status == IPStatus.Success)
                {
                    return "1";

                }
                else
                {
                    return "0";
                }
            }
        }

        #endregion
        /// <summary>
        /// 发送指定呼叫的宏定制指己下发光电叫号机
        /// </summary>
        /// <param name="callnumContent">呼叫号码</param>
        /// <param name="examPaintName">叫号机设置的叫号机名称</param>
        /// <param name="ksName">科室名称</param>
        /// <param name="paintNameList">检查项目名称列表</param>
        /// <param name="currentTime">当前时间</param>
        /// <returns></returns>
        public string SendContentToXiaoMi(string callnumContent, string examPaintName, string ksName, List<string> paintNameList, DateTime currentTime)
        {
            // An exception from building the XML, connecting, sending or receiving ends here, so
            // callers see "0" instead of an exception.
            try
            {
                string tempContent = string.Empty;
                tempContent = CreatXml(callnumContent, examPaintName, ksName, paintNameList, currentTime);
                string commandcontent = string.Empty;
                commandcontent = CreatCommand(tempContent);
                SendCommand(commandcontent);
                return "1";
            }
            catch (Exception ex)
            {
                erroInfo = ex.Message + ex.StackTrace;
                return "0";
            }
        }

        public string GetLastErro()
        {
            return erroInfo;
        }

        public string StartCall(string callnumContent, string examPaintName, string ksName, string paintNameList)
        {
            // The call is stamped with the local time at the moment StartCall runs.
            DateTime currentTime = DateTime.Now;
            List<string> paintNames = new List<string>();
            // Empty entries are kept: "A||B" yields three names, the middle one empty, which fills
            // an empty paint slot; an empty string yields one empty name.
            string[] paintlist = paintNameList.Split('|');
            foreach (var pname in paintlist)
            {
                paintNames.Add(pname);
            }
            return SendContentToXiaoMi(callnumContent, examPaintName, ksName, paintNames, currentTime);
        }

        //将要发送的呼叫内容转化成要发送的xml格式字符串
        public string CreatXml(string callnumContent, string examPaintName, string ksName, List<string> paintNameList, DateTime currentTime)
        {
            string xmltemp = @"<root>
  <keshi ksname='{0}'>
    <currentTime>{1}</currentTime>
    <callnum>{2}</callnum>
    <paint>{3}</paint>
    <paint>{4}</paint>
 <paint>{5}</paint>
    <paint>{6}</paint>
 <paint>{7}</paint>
    <paint>{8}</paint>
 <paint>{9}</paint>
    <paint>{10}</paint>
 <paint>{11}</paint>
    <paint>{12}</paint>
  </keshi>
</root>";



            // Slot 3 also fills a paint element, so the display name comes first, followed by up
            // to nine exam names.
            object[] objconent = new object[13];
            objconent[0] = SecurityElement.Escape(ksName);
            // HH uses a 24-hour clock, so 2:05 pm is written as 14:05:00.
            objconent[1] = currentTime.ToString("yyyy-MM-dd HH:mm:ss");
            objconent[2] = SecurityElement.Escape(callnumContent);
            objconent[3] = SecurityElement.Escape(examPaintName);
            // With two names, slots 4 and 5 get them and slots 6 to 12 get empty text; names after
            // the ninth are dropped.
            for (int i = 4; i < 13; i++)
            {
                if (i < paintNameList.Count + 4)
                {
                    objconent[i] = SecurityElement.Escape(paintNameList[i - 4].ToString());
                }
                else
                {
                    objconent[i] = "";
                }

            }

            // The template has thirteen slots: slot 0 is the department, 1 the time text, 2 the
            // call number, 3 the display name, and 4 to 12 up to nine exam names. The names are
            // escaped so that &, <, > and quotes keep the XML well formed.
            return string.Format(xmltemp, objconent);

        }

        /// <summary>
        /// 把格式化的xml文本转化成命令字符串
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string CreatCommand(string content)
        {
            string commandContent = string.Empty;
            // The length field is the character count of the XML before the line breaks are
            // removed below, and it counts UTF-16 characters rather than the UTF-8 bytes that
            // SendString puts on the wire.
            commandContent = @"BEGIN|CALLNUMBER|" + content.Length.ToString() + "|" + content + "|END";
            // Removing the line breaks, CRLF or LF, makes the frame a single line, so the
            // terminator added by AppendLine in SendCommand is its only line break.
            commandContent = commandContent.Replace("\r\n", "").Replace("\n", "");
            return commandContent;

        }
        //发送命令到指定的网卡地址
        public void SendCommand(string command)
        {
            // Each command opens its own connection; the using block disposes the socket even when
            // Connect or a send throws, and the exception reaches SendContentToXiaoMi.
            using (ClientSocket clientsocket = new ClientSocket())
            {
                clientsocket.ClientSock.Connect(xiaomiIp, xiaomiPort);
                StringBuilder str = new StringBuilder();
                str.AppendLine(command);
                clientsocket.SendString(str.ToString());
                // Waits for the device to answer and discards the reply text.
                clientsocket.ReiceivString();
                // Dispose at the end of the using block calls CloseClient a second time.
                clientsocket.CloseClient();
            }
        }
    }
}
