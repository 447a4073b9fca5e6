/*
 * Holds one node of the component tree as a bindable view model, raising PropertyChanged on every
 * property assignment, even when the value is unchanged. Nodes are linked with Add, which also
 * sets the child's Parent, so walks can go both up and down the tree. Tick state is kept
 * consistent in three ways: UpdateChildStatus copies a definite state down, UpdateParentStatus
 * derives each ancestor from its direct children, and CheckChildAllItem derives a node from all of
 * its leaves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace InsMan.Ctrl
{
    public class CheckTreeSource : INotifyPropertyChanged
    {
        public InstallProduct InstallInfo { get; set; } = null;

        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        private bool _IsExpanded = true;
        private bool _Visibility = false;
        private bool? _IsChecked = false;
        private bool _IsSelected = false;
        /// <summary>
        /// While this is set, every later IsChecked assignment stores true; setting it alone does
        /// not change the current tick.
        /// </summary>
        private bool _IsNeed = false;
        private CheckTreeSource _Parent = null;
        private ObservableCollection<CheckTreeSource> _Children = null;
        private string _Text = "";
        private SolidColorBrush _Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
        private FontWeight _FontWeight = FontWeights.Normal;

        public SolidColorBrush Foreground
        {
            get { return _Foreground; }
            set
            {
                _Foreground = value;
                OnPropertyChanged("Foreground");
            }
        }
        public FontWeight FontWeight
        {
            get { return _FontWeight; }
            set
            {
                _FontWeight = value;
                OnPropertyChanged("FontWeight");
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
        public bool IsNeed
        {
            get { return _IsNeed; }
            set
            {
                _IsNeed = value;
                OnPropertyChanged("IsNeed");
            }
        }
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // A required node ignores the incoming value, so unticking it or giving it an
                // indeterminate state still leaves it ticked. The notification is raised either
                // way, so the bound checkbox snaps back.
                _IsChecked = IsNeed ? true : value;
                OnPropertyChanged("IsChecked");
            }
        }
        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }
        public bool Visibility
        {
            get { return _Visibility; }
            set
            {
                _Visibility = value;
                OnPropertyChanged("Visibility");
            }
        }
        public CheckTreeSource Parent
        {
            get { return _Parent; }
            set
            {
                _Parent = value;
                OnPropertyChanged("Parent");
            }
        }
        public ObservableCollection<CheckTreeSource> Children
        {
            get { return _Children; }
            set
            {
                _Children = value;
                OnPropertyChanged("Children");
            }
        }

        // 以下バインド対象の変更時に実行処理
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            // Before anything subscribes, for example before the node is bound, there is nothing
            // to notify.
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public void Add(CheckTreeSource child)
        {
            // Children stays null until the first Add; elsewhere a null Children marks a leaf.
            if (this.Children == null)
                this.Children = new ObservableCollection<CheckTreeSource>();
            child.Parent = this;
            this.Children.Add(child);
        }

        public void UpdateParentStatus()
        {
            if(Parent != null)
            {
                int nullCount = 0;
                int checkedCount = 0;
                int uncheckedCount = 0;
                if(Parent.Children != null)
                {
                    foreach(var child in Parent.Children)
                    {
                        if(child.IsChecked == null)
                        {
                            ++nullCount;
                        }
                        if(true == child.IsChecked)
                        {
                            ++checkedCount;
                        }
                        if(false == child.IsChecked)
                        {
                            ++uncheckedCount;
                        }
                    }
                }

                // Nothing is changed when no child was counted. Any indeterminate child, or a mix
                // of ticked and unticked children, makes the parent indeterminate; otherwise the
                // parent takes the single shared state. Example: children true and false give
                // null; true and true give true.
                if(0 < nullCount || 0 < checkedCount || 0 < uncheckedCount)
                {
                    if(0 < nullCount)
                    {
                        Parent.IsChecked = null;
                    }
                    else if(0 < checkedCount && 0 < uncheckedCount)
                    {
                        Parent.IsChecked = null;
                    }
                    else
                    {
                        if(0 < checkedCount)
                        {
                            Parent.IsChecked = true;
                        }
                        else
                        {
                            Parent.IsChecked = false;
                        }
                    }
                }
                // Recursion climbs to the root, re-deriving each ancestor from its own children
                // after this level has been updated.
                Parent.UpdateParentStatus();
            }
        }

        public void UpdateChildStatus()
        {
            // An indeterminate node pushes nothing down. A disabled child keeps its tick and its
            // whole subtree is skipped. A required child that is enabled receives the value but
            // stays ticked through the IsChecked setter.
            if (this.IsChecked != null && this.Children != null)
            {
                foreach (var child in this.Children)
                {
                    if(child.IsEnabled)
                    {
                        child.IsChecked = this.IsChecked;
                        child.UpdateChildStatus();
                    }
                }
            }
        }

        /// <summary>
        /// Leaves are left alone; only a node with a Children collection is reset from its leaves.
        /// </summary>
        public void UpdateTreeRootStatus()
        {
            if (this.Children == null) return;
            this.IsChecked = CheckChildAllItem(this);
        }

        public static void GetAllChildItem(out List<CheckTreeSource> itemList, CheckTreeSource item)
        {
            // A node with null Children is a leaf and returns itself. A node with an empty
            // collection adds nothing, so it never appears in a leaf list.
            itemList = new List<CheckTreeSource>();
            if (item.Children == null)
            {
                itemList.Add(item);
                return;
            }
            for (int i = 0; i < item.Children.Count(); ++i)
            {
                var child = item.Children[i];
                List<CheckTreeSource> childItem;
                GetAllChildItem(out childItem, child);
                itemList.AddRange(childItem);
            }
        }

        public static Nullable<bool> CheckChildAllItem(CheckTreeSource item)
        {
            if (item.Children == null)
            {
                return item.IsChecked;
            }
            // A node with an empty Children collection keeps its own state, like a leaf.
            if (item.Children.Count() <= 0)
            {
                return item.IsChecked;
            }
            var itemList = new List<CheckTreeSource>();
            for (int i = 0; i < item.Children.Count(); ++i)
            {
                var child = item.Children[i];
                List<CheckTreeSource> treeSourceList;
                GetAllChildItem(out treeSourceList, child);
                itemList.AddRange(treeSourceList);
            }
            // Only the leaves count, not intermediate nodes. Example: leaves true, true and false
            // give 2 of 3 ticked and 1 of 3 unticked, so the result is null. If every descendant
            // has an empty Children collection, the leaf list is empty and this first test already
            // returns true.
            var checkedCount = itemList.Count(i => i.IsChecked == true);
            if (checkedCount == itemList.Count)
            {
                return true;
            }
            var nonCheckedCount = itemList.Count(i => i.IsChecked == false);
            if (nonCheckedCount == itemList.Count)
            {
                return false;
            }
            return null;
        }
    }
}
