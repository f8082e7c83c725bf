/*
 * Carries a failure description as a domain string, an integer code and a dictionary of details.
 * All three are plain settable properties; the constructor leaves Domain and UserDictionary null
 * and ErrorCode zero.
 */
using System.Collections.Generic;

namespace Syretro.Core
{
    public class EncryptedError
    {
        private string m_domain;
        private int m_err_code;
        private Dictionary<object, object> m_dictionary;

        public EncryptedError()
        {
        }

        public string Domain
        {
            get { return m_domain; }
            set { m_domain = value; }
        }

        public int ErrorCode
        {
            get { return m_err_code; }
            set { m_err_code = value; }
        }

        public Dictionary<object, object> UserDictionary
        {
            get { return m_dictionary; }
            set { m_dictionary = value; }
        }
    }
}
