/*
 * Opens a map file, shows its tags grouped by class in a tree, and lists the reflexives of the
 * selected tag. Every action goes through the single Map held in the map field. Opening a map
 * loads its header and rebuilds the tree. Selecting a tag node writes the selection indices into
 * the map, then runs MetaScanner and calculateReflexiveInfo in that order and fills the list.
 * Saving is enabled only after a tag is selected, because it writes what TagLoader gathers from
 * that selection.
 */
using System;
using System.Windows.Forms;

namespace Halos_Bane
{
    /// <summary>
    /// The main window: the meta tree of the open map and the reflexives of the selected tag
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// the open map, null until one is opened
        /// </summary>
        private Map map = null;
        private MenuStrip menuStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openMapToolStripMenuItem;
        private ToolStripMenuItem saveMetaToolStripMenuItem;
        private TreeView metaTreeView;
        private ListView reflexivesListView;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu is added last so it docks first at the top, then the tree takes the left edge
        /// and the list fills the rest. Save starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            menuStrip = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem("&File");
            openMapToolStripMenuItem = new ToolStripMenuItem("&Open Map...", null, openMapToolStripMenuItem_Click);
            saveMetaToolStripMenuItem = new ToolStripMenuItem("&Save Meta...", null, saveMetaToolStripMenuItem_Click);
            metaTreeView = new TreeView();
            reflexivesListView = new ListView();

            saveMetaToolStripMenuItem.Enabled = false;
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { openMapToolStripMenuItem, saveMetaToolStripMenuItem });
            menuStrip.Items.Add(fileToolStripMenuItem);

            metaTreeView.Dock = DockStyle.Left;
            metaTreeView.Width = 260;
            metaTreeView.HideSelection = false;
            metaTreeView.AfterSelect += metaTreeView_AfterSelect;

            reflexivesListView.Dock = DockStyle.Fill;
            reflexivesListView.View = View.Details;
            reflexivesListView.FullRowSelect = true;
            reflexivesListView.Columns.Add("Offset", 60);
            reflexivesListView.Columns.Add("Chunk Count", 80);
            reflexivesListView.Columns.Add("Translated Offset", 100);
            reflexivesListView.Columns.Add("Chunk Size", 70);
            reflexivesListView.Columns.Add("Nested Offset", 80);
            reflexivesListView.Columns.Add("Parent Offset", 80);
            reflexivesListView.Columns.Add("Next Translated Offset", 130);
            reflexivesListView.Columns.Add("Tag", 200);

            Controls.Add(reflexivesListView);
            Controls.Add(metaTreeView);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            ClientSize = new System.Drawing.Size(1000, 600);
            Text = "Halos Bane";
        }

        private void openMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openMapDialog = new OpenFileDialog();
            openMapDialog.Filter = "Map files (*.map)|*.map|All files (*.*)|*.*";
            if (openMapDialog.ShowDialog() != DialogResult.OK)
                return;
            // The map is assigned only after LoadHeader returns, so a load that throws leaves the
            // previous map in place.
            Map openedMap = new Map();
            openedMap.FilePath = openMapDialog.FileName;
            openedMap.LoadHeader();
            map = openedMap;
            Text = "Halos Bane - " + map.mapName.TrimEnd('\0');

            reflexivesListView.Items.Clear();
            // A new map has no selected tag yet, so Save is disabled again.
            saveMetaToolStripMenuItem.Enabled = false;
            metaTreeView.BeginUpdate();
            metaTreeView.Nodes.Clear();
            // With classes bipd and weap and tags of class bipd, weap and weap, the bipd node gets
            // tag 0 and the weap node gets tags 1 and 2. Each tag node's Tag holds its index, and
            // class nodes hold none.
            for (int Counter1 = 0; Counter1 < map.tagClass.Length; Counter1++)
            {
                TreeNode classNode = metaTreeView.Nodes.Add(map.tagClass[Counter1]);
                for (int Counter2 = 0; Counter2 < map.metaCount; Counter2++)
                    if (map.tagIndextagclass[Counter2] == map.tagClass[Counter1])
                        classNode.Nodes.Add(new TreeNode(map.tagFilePaths[Counter2]) { Tag = Counter2 });
            }
            metaTreeView.EndUpdate();
        }

        /// <summary>
        /// Selecting a tag scans its meta and lists its reflexives; a class node holds no index and changes nothing
        /// </summary>
        private void metaTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag == null)
                return;
            map.metaTreeSelectedNodeIndex = (int)e.Node.Tag;
            // The parent's position matches the class's index in tagClass, because class nodes
            // were added in that order.
            map.metaTreeSelectedNodeTagTypeIndex = e.Node.Parent.Index;
            map.MetaScanner();
            map.calculateReflexiveInfo();

            reflexivesListView.BeginUpdate();
            reflexivesListView.Items.Clear();
            // The eight lists are parallel, so each row reads every list at the same index.
            for (int Counter1 = 0; Counter1 < map.tagMetaReflexiveOffset.Count; Counter1++)
                reflexivesListView.Items.Add(new ListViewItem(new string[] {
                    map.tagMetaReflexiveOffset[Counter1].ToString(),
                    map.tagMetaReflexiveChunkCount[Counter1].ToString(),
                    map.tagMetaReflexiveTranslatedOffset[Counter1].ToString(),
                    map.tagMetaReflexiveChunkSize[Counter1].ToString(),
                    map.tagMetaReflexiveNestedOffset[Counter1].ToString(),
                    map.tagMetaReflexiveNestedParentOffset[Counter1].ToString(),
                    map.tagMetaReflexiveNextTranslatedOffset[Counter1].ToString(),
                    map.tagMetaReflexiveTag[Counter1].ToString() }));
            reflexivesListView.EndUpdate();
            saveMetaToolStripMenuItem.Enabled = true;
        }

        private void saveMetaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveMetaDialog = new SaveFileDialog();
            saveMetaDialog.Filter = "Text files (*.txt)|*.txt";
            if (saveMetaDialog.ShowDialog() != DialogResult.OK)
                return;
            // SaveMeta reads its output path from the map, so the path must be set before the
            // call.
            map.saveMetaFilePath = saveMetaDialog.FileName;
            map.SaveMeta(map.TagLoader());
        }
    }
}
