/*
 * Validates an XML document against a schema by reading its serialized text to the end through a
 * validating reader. The handler stores the message of each validation event in a static field, so
 * the result is the last message, or empty when no event fired.
 */
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Telerik.Cms
{
	/// <summary>
	/// Validates xml documents against an xml schema.
	/// </summary>
	internal sealed class Validation
	{
		private static string validationMessage;

		private Validation()
		{
		}

		public static string Validate(XmlDocument xmlDoc, XmlTextReader xsdDoc)
		{
			// Reset on each call so that a previous document's message is not returned.
			validationMessage = string.Empty;

			XmlSchemaSet schemaSet = new XmlSchemaSet();
			schemaSet.Add(string.Empty, xsdDoc);

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType =  ValidationType.Schema;
			settings.Schemas = schemaSet;
			// With a handler attached, validation errors are reported to it instead of thrown, so
			// reading runs to the end.
			settings.ValidationEventHandler += new ValidationEventHandler(Telerik.Cms.Validation.ValidationEventHandler);

			XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.ASCII.GetBytes(xmlDoc.OuterXml)), settings);

			while (reader.Read()) ;

			reader.Close();
			
			return validationMessage;
		}

		public static void ValidationEventHandler(object sender, ValidationEventArgs args)
		{
			validationMessage = args.Message;
		}
	}
}
