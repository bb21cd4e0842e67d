// Stand-in for UnityEngine.Ping: a real ICMP echo, sent at once with a short timeout.
using System;

namespace UnityEngine
{
    public sealed class Ping
    {
        const int TimeoutMilliseconds = 1000;

        public Ping(string address)
        {
            try
            {
                using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                {
                    System.Net.NetworkInformation.PingReply reply = ping.Send(address, TimeoutMilliseconds);
                    time = reply.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)reply.RoundtripTime : -1;
                }
            }
            catch (Exception)
            {
                time = -1;
            }
            isDone = true;
        }

        public bool isDone { get; private set; }

        // Round trip in milliseconds, -1 when the ping failed.
        public int time { get; private set; }
    }
}
