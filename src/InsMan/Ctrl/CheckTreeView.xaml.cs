/*
 * Shows CheckTreeSource items as a tree of tri-state checkboxes and keeps parent ticks consistent
 * with their descendants. A click pushes the clicked item's state down to enabled descendants and
 * recomputes its ancestors from their direct children. It then rewalks every root so each inner
 * node matches its leaves. Hovering an item raises OnItemMouseEnter with that item's data, and
 * leaving raises OnItemMouseLeave.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace InsMan.Ctrl
{
    /// <summary>
    /// CheckTreeView.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckTreeView : TreeView
    {
        public delegate void ItemMouseEnterHandler(CheckTreeSource source);
        /// <summary>
        /// Both events start with an empty handler, so they can be invoked without a null check
        /// when nobody subscribes.
        /// </summary>
        public event ItemMouseEnterHandler OnItemMouseEnter = delegate (CheckTreeSource d) {};

        public delegate void ItemMouseLeaveHandler();
        public event ItemMouseLeaveHandler OnItemMouseLeave = delegate () { };

        public CheckTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Visits children before their parent. Every node with a non-null Children collection is
        /// reset from its leaves, and leaves are left as they are.
        /// </summary>
        void UpdateParentCheckBox(ref CheckTreeSource item)
        {
            if (item.Children != null)
            {
                for (int i = 0; i < item.Children.Count(); ++i)
                {
                    var child = item.Children[i];
                    UpdateParentCheckBox(ref child);
                }
                item.UpdateTreeRootStatus();
            }
        }
        
        public void UpdateParentItemStatus()
        {
            // ItemsSource must be an ObservableCollection of CheckTreeSource, or the cast throws;
            // a null source ends the pass with nothing changed.
            var source = (ObservableCollection<CheckTreeSource>)ItemsSource;
            if (source == null) return;
            for (int i = 0; i < source.Count(); ++i)
            {
                var item = source[i];
                UpdateParentCheckBox(ref item);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var item = (CheckTreeSource)((CheckBox)sender).DataContext;
            item.UpdateChildStatus();

            // ツリーの表示が MVVM にそぐわない
            item.UpdateParentStatus();
            // This full pass overwrites inner nodes from their leaves, so leaf states decide the
            // result wherever the upward walk and the leaf count disagree.
            UpdateParentItemStatus();
        }

        private void SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = e.NewValue as CheckTreeSource;
            // Clears the data item's selection flag each time an item becomes selected.
            if (item != null)
                item.IsSelected = false;
        }

        private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // The style attaches this handler to every TreeViewItem. Only an event whose original
            // source is a TreeViewItem bound to a CheckTreeSource is passed on.
            var item = e.OriginalSource as TreeViewItem;
            if(item == null) return;

            var source = item.DataContext as CheckTreeSource;
            if(source == null) return;

            OnItemMouseEnter(source);
        }

        private void TreeViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            OnItemMouseLeave();
        }
        
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var item = (CheckTreeSource)((CheckBox)sender).DataContext;
            if (item == null)
                return;

            if (item.Children != null)
            {
                var itemList = new List<CheckTreeSource>();
                foreach (var child in item.Children)
                {
                    List<CheckTreeSource> treeSourceList;
                    // Collects the leaves under every child, so the decision below counts only end
                    // nodes, with indeterminate leaves counted as ticked.
                    CheckTreeSource.GetAllChildItem(out treeSourceList, child);
                    itemList.AddRange(treeSourceList);
                }
                int childCheckedCount = itemList.Count(i => i.IsChecked == true || i.IsChecked == null);
                if (0 == childCheckedCount)
                {
                    item.IsChecked = false;
                    return;
                }
                if (childCheckedCount == itemList.Count)
                {
                    item.IsChecked = false;
                    return;
                }
                item.IsChecked = true;
            }
        }
    }
}
