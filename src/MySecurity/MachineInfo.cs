using System;
using System.Security.Cryptography;
using System.Text;

namespace MySecurity
{
    /// <summary>
    /// Identifies this machine, so that a licence key can be issued for it.
    /// </summary>
    public class MachineInfo
    {
        /// <summary>
        /// A hash of the machine name, processor count and operating-system platform, as
        /// hexadecimal groups such as "1A2B-3C4D-...".
        /// </summary>
        public string FingerPrint()
        {
            string facts = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.Platform;
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(facts.ToUpper()));
            StringBuilder print = new StringBuilder();
            for (int i = 0; i < hash.Length; i += 2)
            {
                if (print.Length > 0)
                    print.Append('-');
                print.Append(hash[i].ToString("X2")).Append(hash[i + 1].ToString("X2"));
            }
            return print.ToString();
        }
    }
}
