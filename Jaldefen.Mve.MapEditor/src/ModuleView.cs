/*
 * Finds module classes in assemblies in the configured library folders and lists them in four tree
 * tabs: by namespace, by input port type, by output port type, and as a flat list. LoadTreeView
 * first clears four dictionaries and refills them by scanning the folders. It then rebuilds each
 * tree from its dictionary. Each key has the form "path|FullName", and the part before the pipe is
 * split on dots into nested folder nodes. Selecting, dragging and the Add button all share
 * selectedType. Closing the window is redirected to the menu item, so Item must be set before the
 * user closes it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Policy;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor
{
	public class ModuleView : Form
	{
		private IContainer components;
		private ImageList imageList;
		private Button buttonAdd;
		private Button buttonInfo;
		private Button buttonRefresh;
		private Panel panel1;
		private TextBox name;
		private Label labelName;
		private Panel panel2;
		private Panel panel3;
		private Label labelState;

		private MapEditor mapEditor;
        private ToolStripMenuItem item;
        private Type selectedType;
        private TabControl treeeViewTab;
        private TabPage tabPage1;
        private TreeView treeViewNamespace;
        private TabPage tabPage2;
        private TreeView treeViewInport;
        private TabPage tabPage4;
        private TreeView treeViewAlphabetical;
        private TabPage tabPage5;
        private TreeView treeViewOutport;
        /// <summary>
        /// The four maps from "grouping path|type full name" to module type, rebuilt on every load;
        /// a type can appear under several port-type keys.
        /// </summary>
        private Dictionary<string, Type> modulesInfoNamespace= new Dictionary<string, Type>();
        private Dictionary<string, Type> modulesInfoAlphabetical = new Dictionary<string, Type>();
        private Dictionary<string, Type> modulesInfoInport = new Dictionary<string, Type>();
        private Dictionary<string, Type> modulesInfoOutport = new Dictionary<string, Type>();
        

		/// <summary>
		/// The trees are filled only when a configuration exists; otherwise they stay empty until
		/// the refresh button succeeds.
		/// </summary>
		internal ModuleView(MapEditor mapEditor) 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			this.mapEditor = mapEditor;
			if (mapEditor.MEConfig != null)
			{
				LoadTreeView();
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModuleView));
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.buttonInfo = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.labelName = new System.Windows.Forms.Label();
			this.name = new System.Windows.Forms.TextBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.treeeViewTab = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.treeViewNamespace = new System.Windows.Forms.TreeView();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.treeViewInport = new System.Windows.Forms.TreeView();
			this.panel3 = new System.Windows.Forms.Panel();
			this.labelState = new System.Windows.Forms.Label();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.treeViewAlphabetical = new System.Windows.Forms.TreeView();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.treeViewOutport = new System.Windows.Forms.TreeView();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.treeeViewTab.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.tabPage4.SuspendLayout();
			this.tabPage5.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonAdd
			// 
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Location = new System.Drawing.Point(52, 5);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(80, 23);
			this.buttonAdd.TabIndex = 1;
			this.buttonAdd.Text = "Add module";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonRefresh
			// 
			this.buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonRefresh.ImageIndex = 0;
			this.buttonRefresh.ImageList = this.imageList;
			this.buttonRefresh.Location = new System.Drawing.Point(152, 5);
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.buttonRefresh.Size = new System.Drawing.Size(24, 23);
			this.buttonRefresh.TabIndex = 12;
			this.buttonRefresh.Click += new System.EventHandler(this.refresh_Click);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			// 
			// buttonInfo
			// 
			this.buttonInfo.Enabled = false;
			this.buttonInfo.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonInfo.ImageIndex = 1;
			this.buttonInfo.ImageList = this.imageList;
			this.buttonInfo.Location = new System.Drawing.Point(8, 5);
			this.buttonInfo.Name = "buttonInfo";
			this.buttonInfo.Size = new System.Drawing.Size(24, 23);
			this.buttonInfo.TabIndex = 13;
			this.buttonInfo.Click += new System.EventHandler(this.buttonInfo_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.labelName);
			this.panel1.Controls.Add(this.name);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new System.Windows.Forms.Padding(8);
			this.panel1.Size = new System.Drawing.Size(189, 56);
			this.panel1.TabIndex = 14;
			// 
			// labelName
			// 
			this.labelName.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelName.Location = new System.Drawing.Point(8, 8);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(173, 16);
			this.labelName.TabIndex = 5;
			this.labelName.Text = "Name";
			// 
			// name
			// 
			this.name.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.name.Location = new System.Drawing.Point(8, 28);
			this.name.Name = "name";
			this.name.Size = new System.Drawing.Size(173, 20);
			this.name.TabIndex = 1;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.treeeViewTab);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 56);
			this.panel2.Name = "panel2";
			this.panel2.Padding = new System.Windows.Forms.Padding(8);
			this.panel2.Size = new System.Drawing.Size(189, 177);
			this.panel2.TabIndex = 15;
			// 
			// treeeViewTab
			// 
			this.treeeViewTab.Controls.Add(this.tabPage1);
			this.treeeViewTab.Controls.Add(this.tabPage2);
			this.treeeViewTab.Controls.Add(this.tabPage5);
			this.treeeViewTab.Controls.Add(this.tabPage4);
			this.treeeViewTab.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeeViewTab.Location = new System.Drawing.Point(8, 8);
			this.treeeViewTab.Name = "treeeViewTab";
			this.treeeViewTab.SelectedIndex = 0;
			this.treeeViewTab.Size = new System.Drawing.Size(173, 161);
			this.treeeViewTab.TabIndex = 8;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.treeViewNamespace);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(165, 135);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Namespace";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// treeViewNamespace
			// 
			this.treeViewNamespace.AllowDrop = true;
			this.treeViewNamespace.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewNamespace.Location = new System.Drawing.Point(3, 3);
			this.treeViewNamespace.Name = "treeViewNamespace";
			this.treeViewNamespace.Size = new System.Drawing.Size(159, 129);
			this.treeViewNamespace.Sorted = true;
			this.treeViewNamespace.TabIndex = 8;
			this.treeViewNamespace.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeViewNamespace.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.treeViewInport);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(165, 135);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "In ports";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// treeViewInport
			// 
			this.treeViewInport.AllowDrop = true;
			this.treeViewInport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewInport.Location = new System.Drawing.Point(3, 3);
			this.treeViewInport.Name = "treeViewInport";
			this.treeViewInport.Size = new System.Drawing.Size(159, 129);
			this.treeViewInport.Sorted = true;
			this.treeViewInport.TabIndex = 9;
			this.treeViewInport.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeViewInport.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.labelState);
			this.panel3.Controls.Add(this.buttonAdd);
			this.panel3.Controls.Add(this.buttonRefresh);
			this.panel3.Controls.Add(this.buttonInfo);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.Location = new System.Drawing.Point(0, 233);
			this.panel3.Name = "panel3";
			this.panel3.Padding = new System.Windows.Forms.Padding(8);
			this.panel3.Size = new System.Drawing.Size(189, 56);
			this.panel3.TabIndex = 16;
			// 
			// labelState
			// 
			this.labelState.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labelState.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labelState.Location = new System.Drawing.Point(8, 32);
			this.labelState.Name = "labelState";
			this.labelState.Size = new System.Drawing.Size(173, 16);
			this.labelState.TabIndex = 17;
			// 
			// tabPage4
			// 
			this.tabPage4.Controls.Add(this.treeViewAlphabetical);
			this.tabPage4.Location = new System.Drawing.Point(4, 22);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage4.Size = new System.Drawing.Size(165, 135);
			this.tabPage4.TabIndex = 3;
			this.tabPage4.Text = "Alphabetical";
			this.tabPage4.UseVisualStyleBackColor = true;
			// 
			// treeViewAlphabetical
			// 
			this.treeViewAlphabetical.AllowDrop = true;
			this.treeViewAlphabetical.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewAlphabetical.Location = new System.Drawing.Point(3, 3);
			this.treeViewAlphabetical.Name = "treeViewAlphabetical";
			this.treeViewAlphabetical.Size = new System.Drawing.Size(159, 129);
			this.treeViewAlphabetical.Sorted = true;
			this.treeViewAlphabetical.TabIndex = 11;
			this.treeViewAlphabetical.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeViewAlphabetical.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
			// 
			// tabPage5
			// 
			this.tabPage5.Controls.Add(this.treeViewOutport);
			this.tabPage5.Location = new System.Drawing.Point(4, 22);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage5.Size = new System.Drawing.Size(165, 135);
			this.tabPage5.TabIndex = 4;
			this.tabPage5.Text = "Out ports";
			this.tabPage5.UseVisualStyleBackColor = true;
			// 
			// treeViewOutport
			// 
			this.treeViewOutport.AllowDrop = true;
			this.treeViewOutport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewOutport.Location = new System.Drawing.Point(3, 3);
			this.treeViewOutport.Name = "treeViewOutport";
			this.treeViewOutport.Size = new System.Drawing.Size(159, 129);
			this.treeViewOutport.Sorted = true;
			this.treeViewOutport.TabIndex = 12;
			this.treeViewOutport.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeViewOutport.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
			// 
			// ModuleView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(189, 289);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(320, 2048);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(192, 300);
			this.Name = "ModuleView";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Module View";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.treeeViewTab.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.tabPage4.ResumeLayout(false);
			this.tabPage5.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void LoadTreeView()
        {
			LoadModulesFromDirs();
            FillTreeView(treeViewNamespace, modulesInfoNamespace);
            FillTreeView(treeViewInport, modulesInfoInport);
            FillTreeView(treeViewOutport, modulesInfoOutport);
            FillTreeView(treeViewAlphabetical, modulesInfoAlphabetical);
            
		}

        /// <summary>
        /// The new image list is assigned before the old one is disposed, so the tree never points
        /// at a disposed list. Image 0 is the library icon that FindNodeWithName gives folder
        /// nodes, and module icons are appended from index 1 in iteration order.
        /// </summary>
        private void FillTreeView(TreeView treeView, Dictionary<string, Type> modulesInfo)
        {
            TreeNodeCollection tnodes;
            TreeNode child;
            Type type;
            Icon icon;
            int imageIndex = 1;
            ImageList oldImages = treeView.ImageList;
            treeView.ImageList = new ImageList();
            if (oldImages != null) oldImages.Dispose();
            treeView.Nodes.Clear();
            labelState.Text = "updating...";
            labelState.Update();
            if ((icon = new Icon(GetType(),"default_library.ico")) != null)
            {
                treeView.ImageList.Images.Add(icon);
                icon.Dispose();
            }
            foreach (KeyValuePair<string, Type> info in modulesInfo)
            {
                type = info.Value;
                // For example, "Demo.Filters|Demo.Filters.Blur" nests the leaf "Blur" under Demo >
                // Filters, while alphabetical keys start with "|" and so land at the root; Sorted
                // trees make dictionary order irrelevant.
                string path = info.Key.Split('|')[0];
                if (path != "")
					tnodes=FindNodeWithName(treeView.Nodes,path.Split('.'),0).Nodes;
                else
                    tnodes = treeView.Nodes;
                child = tnodes.Add(type.Name);
                child.Tag = type;
                if ((icon = ModuleInfoAttribute.GetIcon(type)) != null)
                {
                    treeView.ImageList.Images.Add(icon);
                    // imageIndex advances only when an icon was added, so it always matches the
                    // icon's position in the list.
                    child.ImageIndex = child.SelectedImageIndex = imageIndex++;
                }
            }
            labelState.Text = "";
        }


        

        /// <summary>
        /// A relative library path is joined to DefaultPath by plain string concatenation, so
        /// DefaultPath needs a trailing separator. A folder that vanishes during the scan is
        /// skipped, but other IO errors propagate.
        /// </summary>
        private void LoadModulesFromDirs()
		{
			modulesInfoNamespace.Clear();
			modulesInfoInport.Clear();
			modulesInfoOutport.Clear();
			modulesInfoAlphabetical.Clear();

			String[] files;
            String libPath;
            foreach (string path in mapEditor.MEConfig.LibPaths)
            {
                if (Path.IsPathRooted(path))
                    libPath = Path.GetFullPath(path);
                else
                    libPath = Path.GetFullPath(mapEditor.DefaultPath + path);
                labelState.Text = libPath;
                labelState.Update();
                if (Directory.Exists(libPath))
                {
                    try
                    {
                        files = Directory.GetFiles(libPath, "*.dll");
                        foreach (string file in files)
                        {
                            LoadModulesFromFile(file);
                        }
                        files = Directory.GetFiles(libPath, "*.exe");
                        foreach (string file in files)
                        {
                            LoadModulesFromFile(file);
                        }
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                }
            } 
		}

		/// <summary>
		/// Every subclass of Core.Module except ModuleGroup is registered. The namespace and
		/// alphabetical maps use Add, so a type whose full name is already registered throws
		/// ArgumentException, and the outer catch then skips the rest of that type. The port maps
		/// use the indexer, so two ports of the same type give one entry.
		/// </summary>
		private void LoadModulesFromFile(String file)
		{
			Evidence evidence = new Evidence();
			try
			{
				Assembly assembly = Assembly.LoadFrom(file);
				System.Reflection.Module[] modules = assembly.GetModules();
				Type[] types;
				foreach (System.Reflection.Module module in modules)
				{
					types = module.GetTypes();
					foreach (Type type in types)
					{
						if (type.IsSubclassOf(typeof(Jaldefen.Mve.Core.Module)))
						{
							try
							{
                                if (type == typeof(Jaldefen.Mve.Core.ModuleGroup)) continue;
								modulesInfoNamespace.Add(type.Namespace + "|" + type.FullName, type);
								modulesInfoAlphabetical.Add("|" + type.FullName, type);
								try
								{
									// A parameterless constructor is required to read the ports.
									// If construction fails, the type stays in the namespace and
									// alphabetical tabs but is silently left out of both port
									// tabs.
									Jaldefen.Mve.Core.Module instance = (Jaldefen.Mve.Core.Module)Activator.CreateInstance(type);
									if (instance.InPorts.Count == 0)
									{
										modulesInfoInport.Add("(no/unknown input ports)|" + type.FullName, type);
									}
									else
									{
										foreach (Port port in instance.InPorts)
										{
											string info = GetTypeHierarchy(port.PortType);
											modulesInfoInport[info + "|" + type.FullName] = type;
										}
									}
									if (instance.OutPorts.Count == 0)
										modulesInfoOutport.Add("(no/unknown output ports)|" + type.FullName, type);
									else
									{
										foreach (Port port in instance.OutPorts)
										{
											string info = GetTypeHierarchy(port.PortType);
											modulesInfoOutport[info + "|" + type.FullName] = type;
										}
									}

								}
								catch { }
							}
							catch (ArgumentException) { }
						}
					}
				}
			}
			catch (BadImageFormatException) { }
			catch (IOException) { }
			catch (ReflectionTypeLoadException) { }
			catch (TypeLoadException) { }
		}
		/// <summary>
		/// Builds the base chain from the root down, for example a port type deriving directly from
		/// Object gives "Object.PortTypeName", which FillTreeView then nests as Object &gt;
		/// PortTypeName; an interface has no base type and yields just its name.
		/// </summary>
		private string GetTypeHierarchy(Type type)
		{
			string result = type.Name;
			while (type.BaseType != null)
			{
				type = type.BaseType;
				result = type.Name + "." + result;
			}
			System.Console.WriteLine(result);
			return result;
		}
		/// <summary>
		/// Walks or creates one node per name segment and returns the node for the last segment. If
		/// siblings share a text, the last one matches. New folder nodes get image 0.
		/// </summary>
		private TreeNode FindNodeWithName(TreeNodeCollection tnodes, String[] name, int depth)
		{
			TreeNode node = null;
			TreeNodeCollection nodeCollection = tnodes;
			foreach (TreeNode child in nodeCollection)
			{
				if (child.Text.Equals(name[depth]))
					node = child;
			}
			if (node == null)
			{
				node = new TreeNode(name[depth]);
				nodeCollection.Add(node);
				node.SelectedImageIndex = node.ImageIndex = 0;
			}
			if (depth < name.Length - 1)
				node = FindNodeWithName(node.Nodes, name, depth + 1);
			return node;
		}

		/// <summary>
		/// Position and size are stored under the MODULE_VIEW key so the window can be restored
		/// later.
		/// </summary>
		protected override void OnLocationChanged(EventArgs evn)
		{
			base.OnLocationChanged(evn);
            if (mapEditor != null) mapEditor.MEConfig.SetWindowPosition(MEConfig.MODULE_VIEW, Location);
		}

		protected override void OnSizeChanged(EventArgs evn)
		{
			base.OnSizeChanged(evn);
			
			treeViewNamespace.Size = ClientSize - (Size)treeViewNamespace.Location - new Size(10, 11);

            if (mapEditor != null) mapEditor.MEConfig.SetWindowSize(MEConfig.MODULE_VIEW, Size);
		}

		protected override void OnClosing(CancelEventArgs evn)
		{
			// closing is routed through the menu item click, so that the window
			// is toggled by the same code path as the menu command
			evn.Cancel = true;
			item.PerformClick();
		}

		#region Events
		/// <summary>
		/// Dragging does not select the node, so selection is run first to set selectedType. The
		/// drag payload is the type's full name as a string.
		/// </summary>
		private void treeView_ItemDrag(object sender, ItemDragEventArgs evn)
		{
			// select the dragged item first
			treeView_AfterSelect(sender, new TreeViewEventArgs(evn.Item as TreeNode));
			if (selectedType != null)
			{
				try { this.DoDragDrop(selectedType.FullName, DragDropEffects.Move); }
				catch (Exception exc) { MapEditor.ErrorDialog(this, exc, ExceptionState.Error); }
			}
		}



		/// <summary>
		/// Folder nodes have no Tag, so selectedType becomes null and the buttons are disabled. A
		/// null Node throws inside the try, and selectedType keeps its previous value.
		/// </summary>
		private void treeView_AfterSelect(object sender, TreeViewEventArgs evn)
		{
			try
			{
				selectedType = (Type)evn.Node.Tag;
			}
			catch (Exception)
			{
			}

			if (selectedType != null)
			{
				// The suggested name comes from the active map so it does not collide with
				// existing modules; without an open map, "1" is just appended.
				if (mapEditor.ActiveMdiChild is GMap)
				{
					GMap mdiActiveChild = mapEditor.ActiveMdiChild as GMap;
					name.Text = mdiActiveChild.MapModule.FindNonDupliciteName(selectedType.Name, false);
				}
				else name.Text = selectedType.Name + "1";
				buttonInfo.Enabled = buttonAdd.Enabled = true;
			}
			else
			{
				name.Text = "";
				buttonInfo.Enabled = buttonAdd.Enabled = false;
			}
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Blocked maps ignore additions. An empty name or no selection only shows a warning.
		/// </summary>
		private void buttonAdd_Click(object sender, EventArgs evn)
		{
            GMap activeMap = (GMap)mapEditor.ActiveMdiChild;
            if (activeMap == null) return;
            if (activeMap.Blocked) return;
			if (buttonAdd.Enabled && mapEditor.ActiveMdiChild is GMap)
			{	
				if (selectedType == null)
				{
					MessageBox.Show("No selected module.", "Warning",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				if (name.Text == "")
				{
					MessageBox.Show("Name of module is epmty.", "Warning",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				try
				{
					GModule gModule=activeMap.AddModule(name.Text, selectedType);
                    // Index 0 puts the new module control at the front of the map's z-order before
                    // it becomes the only selected module.
                    activeMap.Controls.SetChildIndex(gModule, 0);
					activeMap.SelectedGroup.UnselectAll();
                    activeMap.SelectedGroup.SelectModule(gModule);
                    activeMap.Refresh();
					// Re-running selection on the current tab's tree asks the map for a fresh
					// non-duplicate name, so repeated clicks do not reuse the name just taken.
					Control.ControlCollection cons = treeeViewTab.SelectedTab.Controls;
					TreeView cView;
					foreach (Control c in cons)
					{
						cView = c as TreeView;
						if (cView != null)
							treeView_AfterSelect(this, new TreeViewEventArgs(cView.SelectedNode));
					}
				}
				catch (Exception exc) { MapEditor.ErrorDialog(this, exc, ExceptionState.Error); }
			}
		}

		private void refresh_Click(object sender, EventArgs evn)
		{
			if (mapEditor.MEConfig != null)
			{
				LoadTreeView();
			}
			// The name box is cleared after reloading, but selectedType and the button states are
			// left as they were.
			name.Text = "";
		}

		private void buttonInfo_Click(object sender, EventArgs evn)
		{			
			// The info dialog gets the selected type and the current name text and opens modally
			// at this window's position.
			DialogInfo dialog = new DialogInfo(selectedType, name.Text);
			try
			{
				dialog.Location = this.Location;
				dialog.ShowDialog(this);
			}catch(Exception exc) { MapEditor.ErrorDialog(this, exc, ExceptionState.Error); }
		}



        /// <summary>
        /// The menu item that toggles this window; OnClosing clicks it, so it must be assigned
        /// before the window can close.
        /// </summary>
        internal ToolStripMenuItem Item{
            get { return item; }
            set { item = value; }
        }
        /// <summary>
        /// Selected type and name as they stand, for callers outside this form.
        /// </summary>
        internal Type SelectedModuleType{ get { return selectedType; } }
        internal string SelectedModuleName{ get { return name.Text; }}
	}
}
