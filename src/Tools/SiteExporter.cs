/*
 * Packages a site into a zip for export and loads exported data back on import. Export writes the
 * roles that are not unrestricted, the CMS provider's data set and each exporter module's data set
 * as XML into a per-name data folder. ExportFiles then zips the changed project files plus that
 * data into project.zip, adds a trimmed web.config copy and the description, and zips the staging
 * folder into name.zip. An embedded list of paths and MD5 checksums marks the stock files to leave
 * out. Every path built from the export name is checked with IsPathInside first.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.Data;
using System.Security;
using System.Web.UI;
using System.Collections.Generic;
using Telerik.Cms.Resources;
using Telerik.Zip;
using Telerik.Security;
using Telerik.Cms.Tools.WebControls;
using Telerik.Framework;

namespace Telerik.Cms.Tools
{
	public class SiteExporter : ITool
	{
        /// <summary>
        /// App_Data subfolder holding the per-export data XML that Import reads back.
        /// </summary>
        private string sfDataImportFolder = "Sitefinity_DataImport";
        /// <summary>
        /// App_Data subfolder where each export is staged and, by default, its zip is written.
        /// </summary>
        private string sfExportsFolder = "Sitefinity_Exports";

		#region ITool Members

		public string Name
		{
			get { return Messages.Tools_Export_Title; }
		}


		public string Title
		{
			get { return Messages.Tools_Export_Title; }
		}

        public string Description
		{
			get { return Messages.Tools_Export_Title; }
		}

		/// <summary>
		/// Returns a new panel bound to this exporter on every call.
		/// </summary>
		public Control CreateControlPanel(TemplateControl parent)
		{
			return new SiteExporterPanel(this);
		}

		#endregion

        /// <summary>
        /// The data XML must be written before ExportFiles runs, because ExportFiles zips the data
        /// folder into project.zip. MapPath needs a current HTTP request.
        /// </summary>
        public void Export(IExportSettings settings)
        {
            string serverPath = HttpContext.Current.Server.MapPath("~/App_Data");
            string exportPath = Path.Combine(serverPath, this.sfExportsFolder);
            string dataImportBase = Path.Combine(serverPath, this.sfDataImportFolder);
            string dataImportPath = Path.Combine(dataImportBase, settings.Name);
            // Rejects names that resolve outside the data base folder. For example, a name of
            // '..\Other' resolves next to the base and fails. A rooted name also fails, because
            // Path.Combine returns it unchanged.
            if (!IsPathInside(dataImportBase, dataImportPath))
            {
                throw new ArgumentException(string.Format("Export name '{0}' is not valid", settings.Name));
            }
            
            if (!Directory.Exists(dataImportPath))
            {
                Directory.CreateDirectory(dataImportPath);
            }

            // export roles
            DataSet dataSet = new DataSet("Security");

            DataTable rolesTable = new DataTable("Roles");
            dataSet.Tables.Add(rolesTable);
            rolesTable.Columns.Add("Role", typeof(string));

            string[] roles = UserManager.Default.GetAllRoles();
            string[] unrestricted = UserManager.Default.GetUnrestrictedRoles();

            // Unrestricted roles are matched case-insensitively and left out. For example, roles
            // {Admins, Editors} with unrestricted {admins} write only Editors.
            foreach (string role in roles)
            {
                bool isUnrestricted = false;
                foreach (string unrestrictedRole in unrestricted)
                {
                    if (unrestrictedRole.Equals(role, StringComparison.OrdinalIgnoreCase))
                    {
                        isUnrestricted = true;
                        break;
                    }
                }

                if (!isUnrestricted)
                {
                    DataRow dr = rolesTable.NewRow();
                    dr["Role"] = role;
                    rolesTable.Rows.Add(dr);
                }
            }
            // WriteSchema embeds the schema so that Import's ReadSchema restores the table and
            // column types.
            dataSet.WriteXml(Path.Combine(dataImportPath, "Security.xml"), XmlWriteMode.WriteSchema);


            // export CMS
            CmsManager cm = new CmsManager();
            dataSet = cm.Provider.Export();
            dataSet.WriteXml(Path.Combine(dataImportPath, "CmsPages.xml"), XmlWriteMode.WriteSchema);

            // export modules

            foreach (IWebModule module in Telerik.ModuleManager.WebModules.Values)
            {
                // Only modules implementing IExporterModule contribute. Each file is named after
                // its module, which is how Import finds it again.
                if (module is IExporterModule)
                {
                    dataSet = ((IExporterModule)module).Export();
                    dataSet.WriteXml(Path.Combine(dataImportPath, module.Name + ".xml"), XmlWriteMode.WriteSchema);
                }
            }


            // export project


            ExportFiles(settings, HttpContext.Current.Server.MapPath("~/"), exportPath, dataImportPath);
        }


        /// <summary>
        /// Zips a project on disk rather than the current site, so no data XML is written. Whatever
        /// already sits in that project's data folder for this name is included. If outputDir does
        /// not exist, the zip goes to the project's exports folder.
        /// </summary>
        public void ExportAnotherProjectFiles(System.IO.DirectoryInfo projectDir, System.IO.DirectoryInfo outputDir, IExportSettings settings)
        {
            if (!projectDir.Exists)
            {
                throw new ApplicationException(string.Format("Path '{0}' does not exists", projectDir.FullName));
            }
            string serverPath = Path.Combine(projectDir.FullName, "App_Data");
            string exportPath = Path.Combine(serverPath, this.sfExportsFolder);
            string dataImportBase = Path.Combine(serverPath, this.sfDataImportFolder);
            string dataImportPath = Path.Combine(dataImportBase, settings.Name);
            if (!IsPathInside(dataImportBase, dataImportPath))
            {
                throw new ArgumentException(string.Format("Export name '{0}' is not valid", settings.Name));
            }
            string outputPath = string.Empty;
            
            if (outputDir.Exists)
            {
                outputPath = outputDir.FullName;
            }

            ExportFiles(settings, projectDir.FullName, exportPath, dataImportPath, outputPath);
        }


        /// <summary>
        /// Passes an empty output path, so the zip lands in the exports folder itself.
        /// </summary>
        private void ExportFiles(IExportSettings settings, string projectPath, string exportsPath, string dataImportPath)
        {
            ExportFiles(settings, projectPath, exportsPath, dataImportPath, string.Empty);
        }


        /// <summary>
        /// Builds the archive in two stages: project.zip from changed project files plus the data
        /// folder, then the outer zip of the whole staging folder. Whether the staging folder
        /// existed beforehand decides the cleanup. A folder created here is deleted with the data
        /// folder, while a pre-existing one only loses the files this call added.
        /// </summary>
        private void ExportFiles(IExportSettings settings, string projectPath, string exportsPath, string dataImportPath, string outputPath)
        {
            string exportPath = Path.Combine(exportsPath, settings.Name);
            if (string.IsNullOrEmpty(outputPath))
            {
                outputPath = exportsPath;
            }
            string outputArchivePath = Path.Combine(outputPath, settings.Name + ".zip");
            // Guards both the staging folder and the output zip against names that escape their
            // base folders.
            if (!IsPathInside(exportsPath, exportPath) || !IsPathInside(outputPath, outputArchivePath))
            {
                throw new ArgumentException(string.Format("Export name '{0}' is not valid", settings.Name));
            }

            bool deleteExportsFilesAndFolders = true;
            if (Directory.Exists(exportPath))
            {
                deleteExportsFilesAndFolders =  false;
            }

            // create project xml archive
            string targetZipArchiveName = Path.Combine(exportPath, "project.zip");
            ZipManager zipManager = new ZipManager();
            IZipArchive projectArchive = zipManager.CreateZipArchive(targetZipArchiveName);
            // Embedded list of stock file paths with checksums, in the shape
            // GenerateProjectStructXml produces. It decides which project files are worth
            // exporting.
            XmlDocument xmlDoc = new XmlDocument();
            XmlTextReader xmlReader = new XmlTextReader(
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Telerik.Cms.Resources.EmptyProjectStruct.xml"));
            xmlDoc.Load(xmlReader);
            xmlReader.Close();

            // Filter for project items. In App_Data, the two named database files and .log or .txt
            // files are skipped, and files in the service assemblies folder are skipped. Folders
            // pass unless CheckPathForAdding rejects them. A listed file is added only when its
            // recorded checksum is non-empty and differs from its current MD5. Unlisted files that
            // pass the earlier checks are added.
            IsForAdd isForAdd = delegate(IFileSystemItem item, string folderRelativePath)
            {
                if (item is IAbstractFile)
                {
                    IAbstractFile file = (IAbstractFile)item;
                    if (folderRelativePath.Equals(@"\App_Data", StringComparison.OrdinalIgnoreCase))
                    {
                        if (file.Name.Equals("Sitefinity.mdf", StringComparison.OrdinalIgnoreCase) ||
                            file.Name.Equals("Sitefinity.ldf", StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                        // An index above 0 leaves names without a dot, or starting with one, out
                        // of the extension check. For example, 'error.LOG' gives '.log' and is
                        // skipped.
                        int index = file.Name.LastIndexOf('.');
                        if (index > 0)
                        {
                            string ext = file.Name.Substring(index).ToLower();
                            switch (ext)
                            {
                                case ".log":
                                case ".txt":
                                    {
                                        return false;
                                    }
                            }
                        }
                    }
                    else if (folderRelativePath.Equals(@"\Sitefinity\ServiceAssemblies", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }


                    string relativePath = Path.Combine(folderRelativePath, file.Name).ToLower();
                    // Wraps the path in whichever XPath quote it does not contain, so a path with
                    // an apostrophe gets double quotes.
                    string quote = relativePath.Contains("'") ? "\"" : "'";
                    XmlNode node = xmlDoc.DocumentElement.SelectSingleNode(string.Format(@"//item[@name = {1}{0}{1}]", relativePath, quote));
                    if (node != null)
                    {
                        string val = node.Attributes["value"].Value;
                        // An empty stored value counts as unchanged and excludes the file. Both
                        // sides are uppercase hex from GenerateChecksumString, so the ordinal
                        // Equals is enough.
                        return !string.IsNullOrEmpty(val) && !val.Equals(GetFileChecksum(file));
                    }
                }
                else if (item is IAbstractFolder)
                {
                    return CheckPathForAdding(folderRelativePath);
                }


                return true;
            };

            // add project files in file system
            zipManager.AddFilesToArchive(projectArchive, projectPath, isForAdd);


            // ADD Import folder files in file system
            zipManager.AddFilesToArchive(
                projectArchive, 
                dataImportPath, 
                @"\App_Data\" + this.sfDataImportFolder + @"\" + settings.Name, delegate(IFileSystemItem item, string folderRelativePath)
                {
                    // Every item of the data folder is kept. The relative root passed above places
                    // the items under App_Data, the data folder and the export name, where Import
                    // looks for them.
                    return true;
                });

            // Records whether this call created web.config.xml, so cleanup of a pre-existing
            // staging folder removes only what was added here.
            bool webConfigFileNotExists = false;
            string webConfigTargetPath = Path.Combine(exportPath, "web.config.xml");
            // An existing web.config.xml in the staging folder is kept as is, not regenerated.
            if (!File.Exists(webConfigTargetPath))
            {
                webConfigFileNotExists = true;
                ExportWebConfig(Path.Combine(projectPath, "web.config"), webConfigTargetPath);
            }

            // description.txt is written only for a non-empty description. The pre-existing-folder
            // cleanup branch does not remove it.
            if (!string.IsNullOrEmpty(settings.Description))
            {
                StreamWriter writer = File.CreateText(Path.Combine(exportPath, "description.txt"));
                using (writer)
                {
                    writer.Write(settings.Description);
                }
            }


            // Create output
            projectArchive = zipManager.CreateZipArchive(outputArchivePath);
            // Second stage: the whole staging folder goes into the output zip, minus any Thumbs.db
            // files.
            zipManager.AddFilesToArchive(projectArchive, exportPath, delegate(IFileSystemItem item, string folderRelativePath)
            {
                return !item.Name.Equals("Thumbs.db", StringComparison.OrdinalIgnoreCase);
            });

            // A staging folder created by this call is removed together with the data folder, and
            // DeleteDirectory swallows any deletion errors.
            if (deleteExportsFilesAndFolders)
            {
                DeleteDirectory(exportPath);
                DeleteDirectory(dataImportPath);
            }
            else
            {
                // Otherwise only project.zip, and web.config.xml if this call created it, are
                // removed, and any failure is ignored.
                try
                {
                    File.Delete(targetZipArchiveName);
                    if (webConfigFileNotExists)
                    {
                        File.Delete(webConfigTargetPath);
                    }
                }
                catch 
                {
                }
            }
        }


        public XmlDocument GenerateProjectStructXml(string projectPath)
        {
            return this.GenerateProjectStructXml(new DirectoryInfo(projectPath));
        }


        /// <summary>
        /// Builds the stock-file list format that ExportFiles reads: a root element with one item
        /// per file, named by its lowercased relative path starting with a backslash.
        /// </summary>
        public XmlDocument GenerateProjectStructXml(DirectoryInfo projectDir)
        {
            if (!projectDir.Exists)
            {
                throw new ApplicationException(string.Format("Path '{0}' does not exists", projectDir.FullName));
            }

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("root"));

            AddFilesRecursive(projectDir, string.Empty, doc);

            return doc;
        }


        private void AddFilesRecursive(DirectoryInfo baseDir, string basePath, XmlDocument xmlDoc)
        {
            foreach (FileSystemInfo info in baseDir.GetFileSystemInfos())
            {
                // Lowercased to match ExportFiles, which lowercases before its XPath lookup. For
                // example, 'Default.ASPX' at the root becomes '\default.aspx'.
                string relativePath = basePath + @"\" + info.Name.ToLower();
                if (info is DirectoryInfo)
                {
                    // The folders rejected by CheckPathForAdding are not descended into.
                    if (CheckPathForAdding(relativePath))
                    {
                        AddFilesRecursive((DirectoryInfo)info, relativePath, xmlDoc);
                    }
                }
                else
                {
                    FileInfo fi = (FileInfo)info;
                    // Files under the admin path, and files whose extension GetFileChecksum
                    // ignores, get an empty value, which ExportFiles treats as unchanged.
                    string val = CheckPathForComparing(relativePath) ? GetFileChecksum(fi) : string.Empty;


                    XmlElement el = xmlDoc.CreateElement("item");
                    XmlAttribute nameAtr = xmlDoc.CreateAttribute("name");
                    nameAtr.Value = relativePath;
                    el.Attributes.Append(nameAtr);

                    XmlAttribute valAtr = xmlDoc.CreateAttribute("value");
                    valAtr.Value = val;
                    el.Attributes.Append(valAtr);

                    xmlDoc.DocumentElement.AppendChild(el);
                }
            }
        }


        /// <summary>
        /// Rejects only the two exact root-level paths; nested folders with those names still pass.
        /// </summary>
        private bool CheckPathForAdding(string relativePath)
        {
            if (relativePath.Equals(@"\RadControls", StringComparison.OrdinalIgnoreCase) ||
                relativePath.Equals(@"\App_Data", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }


            return true;
        }


        /// <summary>
        /// GetFullPath resolves '..' segments, and the trailing separator on the base stops a
        /// sibling such as 'Exports2' from counting as inside 'Exports'. The base itself also
        /// fails. For example, an empty name combines to the base path and is rejected.
        /// </summary>
        private static bool IsPathInside(string basePath, string path)
        {
            string baseFull = Path.GetFullPath(basePath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }


        private bool CheckPathForComparing(string relativePath)
        {
            return !relativePath.StartsWith(@"\Sitefinity\Admin\", StringComparison.OrdinalIgnoreCase);
        }


        private string GetFileChecksum(IAbstractFile file)
        {
            using (Stream stream = file.OpenRead())
            {
                return GenerateChecksumString(stream);
            }
        }


        /// <summary>
        /// Only these extensions get a checksum, compared case-sensitively, so 'logo.PNG' gets an
        /// empty value.
        /// </summary>
        private string GetFileChecksum(FileInfo file)
        {
            switch (file.Extension)
            {
                case ".aspx":
                case ".ascx":
                case ".master":
                case ".skn":
                case ".css":
                case ".gif":
				case ".jpg":
                case ".png":
                case ".js":
                case ".resx":
                    {
                        using (FileStream stream = file.OpenRead())
                        {
                            return GenerateChecksumString(stream);
                        }
                    }
            }

            return string.Empty;
        }


        /// <summary>
        /// Returns the 16-byte MD5 as 32 uppercase hex characters with the dashes removed.
        /// </summary>
        private string GenerateChecksumString(Stream stream)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hash = md5.ComputeHash(stream);
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }




        /// <summary>
        /// Swallows any failure and leaves whatever could not be deleted. A missing folder also
        /// ends here quietly, since listing its contents throws.
        /// </summary>
        private void DeleteDirectory(string dirPath)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            if (dirInfo != null)
            {
                try
                {
                    this.DeleteDirectory(dirInfo);
                }
                catch
                { 
                
                }
            }
        }


        /// <summary>
        /// Deletes depth-first, removing files and subfolders before the folder, because Delete
        /// without recursion fails on a non-empty folder.
        /// </summary>
        private void DeleteDirectory(DirectoryInfo parentDir)
        {
            foreach (FileSystemInfo info in parentDir.GetFileSystemInfos())
            {
                if (info is DirectoryInfo)
                {
                    this.DeleteDirectory((DirectoryInfo)info);
                }
                else
                {
                    info.Delete();
                }
            }

            parentDir.Delete();
        }




        /// <summary>
        /// Imports the data of the export with the given name.
        /// </summary>
        /// <param name="templateName">Name of the export.</param>
        public void Import(string templateName)
        {
            // Does nothing when the name escapes the data folder or no such folder exists.
            string serverPath = HttpContext.Current.Server.MapPath("~/App_Data");
            string importBase = Path.Combine(serverPath, this.sfDataImportFolder);
            string path = Path.Combine(importBase, templateName);
            if (!IsPathInside(importBase, path) || !Directory.Exists(path))
            {
                return;
            }

            DataSet dataSet;

            string file = Path.Combine(path, "Security.xml");
            // Each data file is optional, and only the files present are imported. Roles are
            // created only when missing, so importing again leaves existing roles untouched.
            if (File.Exists(file))
            {
                dataSet = new DataSet();
                dataSet.ReadXml(file, XmlReadMode.ReadSchema);
                DataTable rolesTable = dataSet.Tables["Roles"];
                if ((rolesTable != null))
                {
                    foreach (DataRow dr in rolesTable.Rows)
                    {
                        string role = (string)dr["Role"];
                        if (!UserManager.Default.RoleExists(role))
                        {
                            UserManager.Default.CreateRole(role);
                        }
                    }
                }
            }

            file = Path.Combine(path, "CmsPages.xml");
            if (File.Exists(file))
            {
                dataSet = new DataSet();
                dataSet.ReadXml(file, XmlReadMode.ReadSchema);
                // CMS data is imported before module data, the same order Export writes them in.
                CmsManager cm = new CmsManager();
                cm.Provider.Import(dataSet);
            }

            foreach (IWebModule module in Telerik.ModuleManager.WebModules.Values)
            {
                if (module is IExporterModule)
                {
                    // Files are matched by module name, so a file for a module that is not loaded
                    // is ignored.
                    file = Path.Combine(path, module.Name + ".xml");
                    if (File.Exists(file))
                    {
                        dataSet = new DataSet();
                        dataSet.ReadXml(file, XmlReadMode.ReadSchema);
                        ((IExporterModule)module).Import(dataSet);
                    }
                }
            }
        }


        /// <summary>
        /// Writes a copy of web.config with connection strings emptied and the compilation,
        /// roleManager, membership and profile sections removed from system.web. It also drops the
        /// disabled attribute from the cms element.
        /// </summary>
        private void ExportWebConfig(string sourcePath, string targetPath)
        {
            XmlDocument webConfig = new XmlDocument();
            webConfig.Load(sourcePath);
            XmlNode connectionStringsNode = webConfig.SelectSingleNode("/configuration/connectionStrings");
            if (connectionStringsNode != null)
            {
                // RemoveAll clears both children and attributes, leaving an empty
                // connectionStrings element.
                connectionStringsNode.RemoveAll();
            }
            XmlNode systemWebNode = webConfig.SelectSingleNode("/configuration/system.web");
            if (systemWebNode != null)
			{
                // Matching nodes are collected first, because removing children while enumerating
                // ChildNodes would disturb the enumeration.
                List<XmlNode> nodesForRemove = new List<XmlNode>();
                foreach (XmlNode node in systemWebNode.ChildNodes)
                {
                    if (node.Name.Equals("compilation") ||
                        node.Name.Equals("roleManager")
                        || node.Name.Equals("membership") ||
                        node.Name.Equals("profile"))
                    {
                        nodesForRemove.Add(node);
                    }
                }
                foreach (XmlNode node in nodesForRemove)
                {
                    systemWebNode.RemoveChild(node);
                }
            }

            XmlNode cmsModuleNode = webConfig.SelectSingleNode("/configuration/telerik/cms");
            XmlAttribute disabledAttr = cmsModuleNode.Attributes["disabled"];
            if (disabledAttr != null) 
            {
                cmsModuleNode.Attributes.Remove(disabledAttr);
            }

            webConfig.Save(targetPath);
        }
	}
}
