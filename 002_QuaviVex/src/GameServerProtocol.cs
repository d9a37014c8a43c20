using System.Collections;

namespace QuaviVex
{
	public abstract class GameServerProtocol
	{
        /// <summary>
        /// This function should build a server list from the given master server
        /// and it should rely upon class variables for things like number of servers
        /// desired.
        /// </summary>
        /// <param name="serverList">An empty ArrayList that receives the servers.</param>
        public abstract void GetServerListFromMaster(ref ArrayList serverList);


        /// <summary>
        /// Refreshes the detailed information for a server, 
        /// outputting the results to a GameServerInfo structure.
        /// </summary>
        /// <param name="ipAddr">The ipaddr/address of the server in string form, either
        /// www.my-example.com or 127.0.0.1</param>
        /// <param name="port">The port of the server</param>
        /// <returns>GameServerInfo structure containing SERVER_NAME, CURPLAYERS, MAXPLAYERS</returns>
        public abstract GameServerInfo RefreshServerDetails(string ipAddr, int port);

        /// <summary>
        /// Ensures that we want to display that server on the server browser
        /// - It can have stuff like checking to make sure there are players, etc.
        /// </summary>
        /// <param name="gsi">The GameServerInfo struct that was returned from RefreshServerDetails.</param>
        /// <returns>Whether or not this server should be displayed to the user.</returns>
        public abstract bool PassesServerFilter(GameServerInfo gsi, string filter);

        /// <summary>
        /// Returns true or false, depending on whether the primary server list is up or not.
        /// If it is not, a backup list of servers should be used.
        /// </summary>
        /// <returns>True if server list is up, false if server list appears to be down</returns>
        public abstract bool IsMasterServerListAvailable();

        /// <summary>
        /// Sets the string used for refreshing from an alternate server to get the
        /// list when the default does not work.
        /// </summary>
        /// <param name="str">The server that this protocol family should contact for server information</param>
        public abstract void SetGameServerCustomString(string str);

        #region Helper Methods
        /// <summary>
        /// Reads bytes from `pos` up to `delim` and leaves `pos` just past the delimiter. Each byte
        /// becomes one char, with no multi-byte decoding. Example: bytes 'a','b',0 with delim 0 and
        /// pos 0 return "ab" and leave pos at 3.
        /// </summary>
        protected string ReadNextData(byte[] stream, ref int pos, byte delim)
        {
            string tmp = "";

            // There is no bounds check, so a stream without the delimiter throws
            // IndexOutOfRangeException.
            while (stream[pos] != delim)
            {
                tmp += (char)(stream[pos]);
                pos++;
            }
            pos++;
            return tmp;
        }
        #endregion
    }
}
