/*
 * Two helpers for local networking: listing this machine's IPv4 addresses and picking a TCP port.
 * The port check works by briefly opening a listener on all interfaces.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ObsaRix.Utils
{
    /// <summary>
    /// 网络相关的帮助方法
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// 本机已启用网卡的 IPv4 地址（不含回环）；一个都没有时返回 127.0.0.1
        /// </summary>
        public static List<string> GetIPv4Addresses()
        {
            // Takes interfaces that are up and not loopback, then keeps their IPv4 unicast
            // addresses other than loopback, with duplicates removed across interfaces.
            var list = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address))
                .Select(a => a.Address.ToString())
                .Distinct()
                .ToList();
            if (list.Count == 0)
            {
                // The fallback means callers always receive at least one address.
                list.Add("127.0.0.1");
            }
            return list;
        }

        /// <summary>
        /// 首选端口空闲时返回它，否则返回系统分配的一个空闲端口
        /// </summary>
        public static int GetAvailablePort(int preferredPort)
        {
            if (IsPortFree(preferredPort))
            {
                return preferredPort;
            }
            // Port 0 makes the system choose a free port; the listener is stopped right away, so
            // the port is released again before the caller binds it.
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool IsPortFree(int port)
        {
            try
            {
                // Binds on all interfaces. A SocketException, such as port in use, reports the
                // port as taken; an out-of-range port number throws ArgumentOutOfRangeException
                // from the constructor instead.
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
