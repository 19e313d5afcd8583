/*
 * Shows the manager's data sets as root nodes with their symbols as children, tagging every node
 * with its set so DataSource works at either level. A user's selection raises DataSourceSelected
 * for a root or SymbolSelected for a child. SelectSymbol stores the node in _lastSelection before
 * selecting it, so OnAfterSelect treats that node as already reported and stays quiet.
 * DataSourceManager calls Populate on each registered tree whenever a set is added.
 */
using System;
using System.Windows.Forms;

namespace WealthLab
{
    /// <summary>
    /// Data sets as roots and their symbols as children; every node's Tag is its DataSource.
    /// </summary>
    public class DataSourceTreeView : TreeView
    {
        /// <summary>
        /// The node last reported or selected in code; selecting it again raises no event until
        /// ClearLastSelection resets it.
        /// </summary>
        private TreeNode _lastSelection;

        public event EventHandler<DataSourceEventArgs> DataSourceSelected;
        public event EventHandler<DataSourceSymbolEventArgs> SymbolSelected;

        public DataSourceTreeView()
        {
            // Keeps the selection highlighted while the tree does not have focus.
            HideSelection = false;
        }

        public DataSource DataSource
        {
            get { return SelectedNode == null ? null : (DataSource)SelectedNode.Tag; }
        }

        public string Symbol
        {
            // Empty when nothing is selected or a root is selected; otherwise the child node's
            // text.
            get { return SelectedNode == null || SelectedNode.Level == 0 ? "" : SelectedNode.Text; }
        }

        public void Populate(DataSourceManager manager)
        {
            // BeginUpdate and EndUpdate suppress redrawing while the whole tree is rebuilt.
            BeginUpdate();
            Nodes.Clear();
            foreach (DataSource ds in manager.DataSources)
            {
                TreeNode root = Nodes.Add(ds.Name);
                root.Tag = ds;
                foreach (string symbol in ds.Symbols)
                    root.Nodes.Add(symbol).Tag = ds;
            }
            EndUpdate();
        }

        public TreeNode FindNode(DataSource ds, string symbol)
        {
            foreach (TreeNode root in Nodes)
            {
                // Sets are matched by reference, not by name.
                if (root.Tag != ds)
                    continue;
                // A null or empty symbol asks for the set's root node; an unmatched set or symbol
                // returns null.
                if (string.IsNullOrEmpty(symbol))
                    return root;
                foreach (TreeNode node in root.Nodes)
                    if (node.Text == symbol)
                        return node;
            }
            return null;
        }

        public void ClearLastSelection()
        {
            _lastSelection = null;
        }

        /// <summary>Selects the node without raising the selection events.</summary>
        public void SelectSymbol(DataSource ds, string symbol)
        {
            TreeNode node = FindNode(ds, symbol);
            // An unknown set or symbol leaves the current selection unchanged.
            if (node == null)
                return;
            // Must be set before SelectedNode, because assigning SelectedNode runs OnAfterSelect,
            // which then sees this node and raises nothing.
            _lastSelection = node;
            SelectedNode = node;
        }

        public void SelectDataSource(DataSource ds)
        {
            SelectSymbol(ds, null);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            // A reselection of the last node, whether reported or set in code, raises nothing.
            if (e.Node == null || e.Node == _lastSelection)
                return;
            _lastSelection = e.Node;
            // Level 0 nodes are data sets; every other node is a symbol, and both events read
            // DataSource and Symbol from the new selection.
            if (e.Node.Level == 0)
            {
                if (DataSourceSelected != null)
                    DataSourceSelected(this, new DataSourceEventArgs(DataSource));
            }
            else if (SymbolSelected != null)
                SymbolSelected(this, new DataSourceSymbolEventArgs(DataSource, Symbol));
        }
    }
}
