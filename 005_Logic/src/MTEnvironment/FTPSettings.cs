/*
 * Holds an FTP server, user name and password, and controls how a formatter stores them.
 * GetObjectData DES-encrypts each ASCII-encoded value under its own entry name. The protected
 * constructor reverses those steps with the same key, IV and names. Both sides must keep the key,
 * IV and entry names in step, or stored data no longer decodes. The public constructor leaves all
 * three values empty.
 */
using System;
using MTEnvironment;
using System.Runtime.Serialization;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;

namespace MTEnvironment
{
    [Serializable()]
    public class FTPSettings : ISerializable
    {

        /// <summary>
        /// Fields start as empty strings so GetObjectData can encode them even if a property was
        /// never set; a null assigned through a property would make Encoding.ASCII.GetBytes throw
        /// there.
        /// </summary>
        private string _server = "";
        private string _userName = "";
        private string _password = "";

        public FTPSettings()
        {
        }

        /// <summary>
        /// The formatter calls this instead of the public constructor; if p9, p4 or p33 is absent,
        /// GetValue throws and no object is built.
        /// </summary>
        protected FTPSettings(SerializationInfo info, StreamingContext context)
        {
            DES des = new DESCryptoServiceProvider();
            byte[] key = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
            byte[] iv = new byte[] { 0x7B, 0x3B, 0x0C, 0x1D, 0xAA, 0xD8, 0x21, 0xCB };
            des.Key = key;
            des.IV = iv;
            ICryptoTransform ict = des.CreateDecryptor();

            //deserialize the server
            byte[] barr = (byte[])info.GetValue("p9", typeof(byte[]));
            // Each entry gets its own TransformFinalBlock call, which also strips the padding, so
            // the single eight-byte block written for an empty string decodes to an empty server.
            barr = ict.TransformFinalBlock(barr, 0, barr.Length);
            _server = Encoding.ASCII.GetString(barr);

            //deserialise the username
            barr = (byte[])info.GetValue("p4", typeof(byte[]));
            barr = ict.TransformFinalBlock(barr, 0, barr.Length);
            _userName = Encoding.ASCII.GetString(barr);

            //deserialize the password
            barr = (byte[])info.GetValue("p33", typeof(byte[]));
            barr = ict.TransformFinalBlock(barr, 0, barr.Length);
            _password = Encoding.ASCII.GetString(barr);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {

            DES des = new DESCryptoServiceProvider();
            byte[] key = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
            byte[] iv = new byte[] { 0x7B, 0x3B, 0x0C, 0x1D, 0xAA, 0xD8, 0x21, 0xCB };
            des.Key = key;
            des.IV = iv;
            ICryptoTransform ict = des.CreateEncryptor();

            //encrypt server
            byte[] barr = Encoding.ASCII.GetBytes(_server);
            // Each value is padded to whole eight-byte DES blocks: 5 ASCII bytes become 8, exactly
            // 8 become 16, and an empty string still becomes 8; characters outside ASCII are
            // written as '?' and do not round-trip.
            byte[] encryptedarr = ict.TransformFinalBlock(barr, 0, barr.Length);
            info.AddValue("p9", encryptedarr);

            //encrypt username
            barr = Encoding.ASCII.GetBytes(_userName);
            encryptedarr = ict.TransformFinalBlock(barr, 0, barr.Length);
            info.AddValue("p4", encryptedarr);

            //encrypt password
            barr = Encoding.ASCII.GetBytes(_password);
            encryptedarr = ict.TransformFinalBlock(barr, 0, barr.Length);
            info.AddValue("p33", encryptedarr);
        }

        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
    }

}
