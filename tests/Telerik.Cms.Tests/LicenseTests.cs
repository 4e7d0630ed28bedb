/*
 * Checks the license decoder and the license schema embedded in the main assembly. A key that
 * cannot be decoded gives an empty result, and the schema validator returns an empty string for a
 * conforming file and a non-empty message otherwise.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Telerik.Cms;
using Xunit;

namespace Telerik.Cms.Tests
{
	public class LicenseTests
	{
		static XmlTextReader Schema()
		{
			return new XmlTextReader(typeof(CmsManager).Assembly.GetManifestResourceStream("Telerik.Cms.Resources.SchemaLicense.xsd"));
		}

		static XmlDocument Doc(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		[Fact]
		public void KeyThatDoesNotDecodeGivesNoDomain()
		{
			// Valid base64 that is not a real key, tried with the flag off and then on, and a
			// string that is not base64 at all, each give an empty string and no exception.
			string garbage = Convert.ToBase64String(Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef"));
			Assert.Equal(string.Empty, LicenseDecoder.GetLicenseValue("Acme", garbage, false));
			Assert.Equal(string.Empty, LicenseDecoder.GetLicenseValue("Acme", garbage, true));
			Assert.Equal(string.Empty, LicenseDecoder.GetLicenseValue("Acme", "not base64!", false));
		}

		[Fact]
		public void LicenceFileMustFollowTheSchema()
		{
			string good = "<licenses><license control=\"cms\" company=\"Acme\" licenseKey=\"AAAA\" fips=\"false\"/></licenses>";
			Assert.Equal(string.Empty, Validation.Validate(Doc(good), Schema()));

			string noKey = "<licenses><license control=\"cms\" company=\"Acme\"/></licenses>";
			Assert.NotEqual(string.Empty, Validation.Validate(Doc(noKey), Schema()));

			string strange = "<licenses><product name=\"cms\"/></licenses>";
			Assert.NotEqual(string.Empty, Validation.Validate(Doc(strange), Schema()));
		}
	}
}
