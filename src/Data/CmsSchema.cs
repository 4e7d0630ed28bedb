using System;
using System.Collections.Generic;
using System.Data;

namespace Telerik.Cms.Data
{
	/// <summary>
	/// Builds the tables of the store kept by <see cref="DefaultCmsProvider"/>.
	/// </summary>
	internal static class CmsSchema
	{
		/// <summary>
		/// Each table is "Name|key columns|columns", a column being "Name" (a string) or "Name:type".
		/// Kind is 0 for a page, 1 for a template and 2 for the root in Pages, and 0 for the published
		/// content, 1 for the staged copy and 2 for a history version in Versions.
		/// </summary>
		private static readonly string[] tables = {
			"Pages|ID|ID:Guid Kind:Int32 ParentID:Guid Ordinal:Int32 Name PageType ExternalUrl Navigable:Boolean DenyAnonymous:Boolean RequireSSL:Boolean DenyIndexing:Boolean DisableViewState:Boolean RequireCaching:Boolean CacheDuration:Int32 CacheSliding:Boolean DefaultUrlIndex:Int32 DateCreated:DateTime Owner WorkflowID:Guid WorkflowStatus Services",
			"Languages|PageID LangID|PageID:Guid LangID:Int32 MenuName Title Description Keywords Status DateModified:DateTime LastModifier",
			"Versions|ID|ID:Guid PageID:Guid LangID:Int32 Kind:Int32 Version:Int32 TemplateID:Guid Theme MasterPage Modifier DateModified:DateTime Locked:Boolean",
			"Controls|ID OwnerID|ID:Guid OwnerID:Guid ContainerID Ordinal:Int32 Name TypeName IsAscx:Boolean ItemType Properties",
			"HeaderControls||PageID:Guid LangID:Int32 Ordinal:Int32 TagName Attributes",
			"Urls|ID|ID:Guid PageID:Guid Url QueryString Redirect:Boolean Ordinal:Int32",
			"Variables|Name|Name Value",
			"PageCache|Url|Url Response"
		};

		/// <summary>
		/// An empty store, read for the tables' column defaults.
		/// </summary>
		internal static readonly DataSet Empty = Create();

		internal static DataSet Create()
		{
			DataSet data = new DataSet("Cms");
			foreach (string spec in tables)
			{
				string[] parts = spec.Split('|');
				DataTable table = data.Tables.Add(parts[0]);
				foreach (string column in parts[2].Split(' '))
				{
					string[] nameType = column.Split(':');
					Type type = nameType.Length > 1 ? Type.GetType("System." + nameType[1]) : typeof(string);
					DataColumn col = table.Columns.Add(nameType[0], type);
					col.AllowDBNull = false;
					col.DefaultValue = type == typeof(string) ? string.Empty : type == typeof(DateTime) ? DateTime.MinValue : Activator.CreateInstance(type);
					// Dates are kept as written, without a time zone shift when the file is read back.
					if (type == typeof(DateTime))
						col.DateTimeMode = DataSetDateTime.Unspecified;
				}
				if (parts[1].Length > 0)
					table.PrimaryKey = Array.ConvertAll(parts[1].Split(' '), name => table.Columns[name]);
			}
			return data;
		}
	}

	/// <summary>
	/// The values of one stored row, kept apart from the store until they are written back.
	/// </summary>
	internal class Fields : Dictionary<string, object>
	{
		internal Fields(DataTable table)
		{
			foreach (DataColumn column in table.Columns)
				this[column.ColumnName] = column.DefaultValue;
		}

		internal Fields(DataRow row)
		{
			foreach (DataColumn column in row.Table.Columns)
				this[column.ColumnName] = row[column];
		}

		internal Fields(Fields source) : base(source)
		{
		}

		internal T Get<T>(string name)
		{
			return (T)this[name];
		}

		internal string Str(string name)
		{
			return (string)this[name];
		}

		internal Guid ID
		{
			get { return (Guid)this["ID"]; }
		}

		internal void CopyTo(DataRow row)
		{
			foreach (KeyValuePair<string, object> field in this)
				row[field.Key] = field.Value;
		}
	}
}
