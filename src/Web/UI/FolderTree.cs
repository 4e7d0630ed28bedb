/*
 * Shows a directory hierarchy as a tree whose node values are folder paths. Init adds a root node
 * for RootFolder with its immediate subfolders. Deeper levels are read from disk only on
 * server-side expansion, and node clicks are relayed as FolderSelected.
 */
using Telerik.Web.UI; 
using System.IO;
using System;

namespace Telerik.Cms.Web.UI
{
	public class FolderTree : RadTreeView
	{
		private string _rootFolder; 
		
		public FolderTree() { } 
		
		public FolderTree(string root) 
		{ 
			_rootFolder = root;
		} 
				
		public string RootFolder 
		{
			get { return _rootFolder; } 
			set { _rootFolder = value; } 
		} 
		
		/// <summary>
		/// RootFolder must be set before Init, because the root node is built here.
		/// </summary>
		protected override void OnInit(EventArgs e) 
		{
			this.NodeExpand += new Telerik.Web.UI.RadTreeViewEventHandler(FolderTree_NodeExpand); 
			this.NodeClick += new Telerik.Web.UI.RadTreeViewEventHandler(FolderTree_NodeClick); 
			
			LoadTreeView(this.RootFolder);
			base.OnInit(e); 
		} 

        public event RadTreeViewEventHandler FolderSelected;

		private void FolderTree_NodeClick(Object o, Telerik.Web.UI.RadTreeNodeEventArgs e)
		{
			if(this.FolderSelected != null)
			{
				this.FolderSelected(o, e); 
			} 
		} 
		
		/// <summary>
		/// Children are cleared and re-read from disk on each expansion, so they reflect the
		/// folders currently on disk.
		/// </summary>
		protected void FolderTree_NodeExpand(Object o, Telerik.Web.UI.RadTreeNodeEventArgs e) 
		{ 
			Telerik.Web.UI.RadTreeNode parent = e.Node; 
			string path = parent.Value; 
			parent.Nodes.Clear(); 
			BindDirectory(path, parent.Nodes); 
		} 
		
		private void LoadTreeView(string folder) 
		{
			// Trailing backslashes are trimmed first so GetFileName returns the last folder name:
			// C:\Sites\ gives Sites rather than an empty name.
			RadTreeNode root = new Telerik.Web.UI.RadTreeNode(Path.GetFileName(folder.TrimEnd(new Char[] {'\\'})));
			root.Expanded = true;
			root.Category = "Folder";
			root.Value = folder;
			this.Nodes.Add(root); 
			BindDirectory(folder, root.Nodes); 
		} 

        /// <summary>
        /// Recurses upward until a folder already in the tree is found, then binds and expands each
        /// level on the way back. With the root C:\Sites listing a, loading C:\Sites\a\b first
        /// fills a, which adds b, and then fills b.
        /// </summary>
        public void LoadFolder(DirectoryInfo folder)
        {
            if (this.FindNodeByValue(Path.GetFullPath(folder.FullName)) == null && folder.Parent != null)
            {
                LoadFolder(folder.Parent);
            }

            RadTreeNode currentFolderNode = this.FindNodeByValue(folder.FullName);
            currentFolderNode.Nodes.Clear();
            BindDirectory(folder.FullName, currentFolderNode.Nodes);
            currentFolderNode.Expanded = true;
        }

        public void CreateNode(RadTreeNode parent, string nodeName)
        {
            // Only a tree node is added, valued as the parent path, a backslash and the name, so
            // C:\Sites with img gives C:\Sites\img. The file system is not touched.
            RadTreeNode node = new RadTreeNode(nodeName,
                parent.Value + "\\" + nodeName);
            node.Category = "Folder";
			if (this.ContextMenus.Count > 0 && this.ContextMenus[0] != null) 
			{ 
				node.ContextMenuID = this.ContextMenus[0].ID; 
			}
            parent.Nodes.Add(node);
        }
		
		private void BindDirectory(string dirPath, RadTreeNodeCollection collection)
		{
			string[] dirs = Directory.GetDirectories(dirPath);
		    foreach (string dir in dirs) 
		    {
			    string path = dir.TrimEnd(new Char[]{'\\'});
			
			    Telerik.Web.UI.RadTreeNode n = new Telerik.Web.UI.RadTreeNode(Path.GetFileName(path));
			    n.Value = Path.GetFullPath(path);
			    n.Category = "Folder";
			    
			    int subfolders = Directory.GetDirectories(path).Length; 
			    // Only folders that have subfolders get server-side expansion, so leaf folders
			    // show no expander.
			    if (subfolders > 0) 
			    { 
			        n.ExpandMode = TreeNodeExpandMode.ServerSide; 
			    } 
			    collection.Add(n);
		    }
		}
	}
}
