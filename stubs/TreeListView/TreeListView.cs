// Stand-in for the third-party System.Windows.Forms.TreeListView control: a Details ListView showing its item tree as indented rows.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Forms
{
    public enum CheckBoxesTypes
    {
        None,
        Simple,
        Recursive
    }

    public class TreeListView : ListView
    {
        CheckBoxesTypes checkBoxes = CheckBoxesTypes.None;

        public TreeListView()
        {
            View = View.Details;
            FullRowSelect = true;
            Items = new TreeListViewItemCollection(this, null);
        }

        public new TreeListViewItemCollection Items { get; }

        public TreeListViewItemCollection.TreeListViewItemCollectionComparer Comparer { get; set; }

        public new CheckBoxesTypes CheckBoxes
        {
            get { return checkBoxes; }
            set
            {
                checkBoxes = value;
                base.CheckBoxes = value != CheckBoxesTypes.None;
            }
        }

        /// <summary>
        /// Every descendant gets its own row at once, indented by its depth, and the stub keeps no
        /// expanded or collapsed state; the real control shows children only under expanded items.
        /// </summary>
        internal void ShowRows(TreeListViewItem item, ref int row, int depth)
        {
            item.IndentCount = depth;
            base.Items.Insert(row++, item);
            foreach (TreeListViewItem child in item.Items)
            {
                ShowRows(child, ref row, depth + 1);
            }
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
            if (checkBoxes == CheckBoxesTypes.Recursive)
            {
                foreach (TreeListViewItem child in ((TreeListViewItem)e.Item).Items)
                {
                    if (child.Checked != e.Item.Checked)
                    {
                        child.Checked = e.Item.Checked;
                    }
                }
            }
        }
    }

    public class TreeListViewItem : ListViewItem
    {
        internal TreeListView view;

        public TreeListViewItem(string text, int imageIndex) : base(text, imageIndex)
        {
            Items = new TreeListViewItemCollection(null, this);
        }

        public TreeListViewItem Parent { get; internal set; }

        public TreeListViewItemCollection Items { get; }

        internal TreeListView View
        {
            get { return Parent != null ? Parent.View : view; }
        }

        internal int Depth
        {
            get { return Parent != null ? Parent.Depth + 1 : 0; }
        }

        // Row just after this item's last descendant.
        internal int EndRow()
        {
            TreeListViewItem last = this;
            while (last.Items.Count > 0)
            {
                last = last.Items[last.Items.Count - 1];
            }
            return last.Index + 1;
        }

        internal void HideRows()
        {
            foreach (TreeListViewItem child in Items)
            {
                child.HideRows();
            }
            if (ListView != null)
            {
                ListView.Items.Remove(this);
            }
        }
    }

    public class TreeListViewItemCollection : Collection<TreeListViewItem>
    {
        readonly TreeListView view;
        readonly TreeListViewItem owner;

        internal TreeListViewItemCollection(TreeListView view, TreeListViewItem owner)
        {
            this.view = view;
            this.owner = owner;
        }

        TreeListView View
        {
            get { return owner != null ? owner.View : view; }
        }

        protected override void InsertItem(int index, TreeListViewItem item)
        {
            TreeListView v = View;
            if (v != null && v.Comparer != null && v.Comparer.SortOrder != SortOrder.None)
            {
                index = 0;
                while (index < Count && v.Comparer.Compare(this[index], item) <= 0)
                {
                    index++;
                }
            }
            bool shown = v != null && (owner == null || owner.ListView != null);
            int row = 0;
            if (shown)
            {
                row = index < Count ? this[index].Index : Count > 0 ? this[Count - 1].EndRow() : owner == null ? 0 : owner.Index + 1;
            }
            item.Parent = owner;
            item.view = view;
            base.InsertItem(index, item);
            if (shown)
            {
                v.ShowRows(item, ref row, item.Depth);
            }
        }

        protected override void RemoveItem(int index)
        {
            this[index].HideRows();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (TreeListViewItem item in this)
            {
                item.HideRows();
            }
            base.ClearItems();
        }

        public class TreeListViewItemCollectionComparer : IComparer<TreeListViewItem>
        {
            public int Column { get; set; }

            public SortOrder SortOrder { get; set; } = SortOrder.Ascending;

            public int Compare(TreeListViewItem x, TreeListViewItem y)
            {
                int c = string.Compare(Text(x), Text(y), StringComparison.CurrentCulture);
                return SortOrder == SortOrder.Descending ? -c : SortOrder == SortOrder.None ? 0 : c;
            }

            string Text(TreeListViewItem item)
            {
                return Column < item.SubItems.Count ? item.SubItems[Column].Text : "";
            }
        }
    }
}
