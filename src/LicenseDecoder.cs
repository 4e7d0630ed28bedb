/*
 * Turns a Base64 license key into a lowercase license value. The key is decrypted with the fixed
 * Key and IV, using Triple DES when fips is set and Rijndael in CBC mode otherwise. The result is
 * split on the 0x01 character and checked against the owner and the assembly's major version. Bad
 * Base64, a decryption error or a failed field check each yield an empty string instead of an
 * exception.
 */
using System;
using System.Web;
using System.Text;
using System.Security.Cryptography;
using Telerik.Framework;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Workflow;
using Telerik.Web.UI;
using Telerik.Localization;

namespace Telerik.Cms
{
    /// <summary>
    /// Reads license keys.
    /// </summary>
    internal sealed class LicenseDecoder
    {
		private static readonly byte[] Key = Encoding.ASCII.GetBytes("KEY-PLACEHOLDER1");
		private static readonly byte[] IV = Encoding.ASCII.GetBytes("IV--PLACEHOLDER1");

		/// <summary>
		/// Pushes the whole ciphertext through a decrypting CryptoStream into memory. Closing the
		/// stream flushes the final block, which is where a padding error surfaces as a
		/// CryptographicException; that error becomes an empty result.
		/// </summary>
		private static string Decrypt(byte[] data, bool fips) 
		{
			System.Security.Cryptography.SymmetricAlgorithm se = null;

			if (fips)
			{
				se = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
			}
			else 
			{
				se = new System.Security.Cryptography.RijndaelManaged();
				se.Mode = System.Security.Cryptography.CipherMode.CBC;
			}

			System.IO.MemoryStream st = new System.IO.MemoryStream();
			System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(st, se.CreateDecryptor(Key, IV), System.Security.Cryptography.CryptoStreamMode.Write);

			cs.Write(data, 0, data.Length);
			
			string ret;
			try
			{
				cs.Close();
				st.Close();

				ret = System.Text.Encoding.UTF8.GetString(st.ToArray());
			}
			catch (CryptographicException)
			{
				cs = null;
				ret = "";
			}

			return ret;
		}

		public static string GetLicenseValue(string owner, string licenseKey, bool fips)
		{
			string str;

			try
			{
				str = Decrypt(Convert.FromBase64String(licenseKey), fips);
			}
			catch (FormatException)
			{
				return string.Empty;
			}

			string version = "v" + typeof(Telerik.Cms.CmsHelper).Assembly.GetName().Version.Major.ToString();
			string[] arr = str.Split(Convert.ToChar(0x01));
			// A match needs at least six fields: the sixth must equal "v" plus the major version,
			// for example "v3" under version 3, and the second must equal owner.
			if (arr.Length >= 6 && arr[5] == version && owner.Equals(arr[1], StringComparison.CurrentCulture)) 
			{
				return arr[4].ToLower();
			}

            return string.Empty;
		}
    }
}
