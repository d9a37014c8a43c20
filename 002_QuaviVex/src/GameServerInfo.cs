/*
 * Public fields for one game server's name, map, mod, player counts and address, as returned by a
 * protocol's RefreshServerDetails.
 */
using System.Xml.Serialization;

namespace QuaviVex
{
    public class GameServerInfo
    {
        public string hostname;
        public string mapname;
        public string moddir;
        public string modname;
        public int curplayers;
        public int maxplayers;
        public string ipaddr;
        public int port;

        public GameServerInfo()
        {
        }
    }
}
