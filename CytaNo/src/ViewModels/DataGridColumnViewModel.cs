/*
 * Wraps a caller-supplied ObservableCollection as the editable rows of a grid. It offers commands
 * to add, remove, copy and move the selected row, plus a three-state header checkbox when T is
 * assignable to SelectedModel. Each observable item's PropertyChanged is subscribed at
 * construction, on collection changes and in RefreshDataList, so a "Selected" change recomputes
 * the header and every change is forwarded through ExternalPropertyChanged. The _AllowSelected
 * flag keeps the header setter and RefreshHeaderSelectedState from re-entering each other. Row
 * commands adjust SelectedIndex after editing the list and then raise SelectedItemChanged.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CytaNo.Models;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace CytaNo.ViewModels
{
    public class DataGridColumnViewModel<T>:ViewModelBase
    {

        /// <summary>
        /// Set once in the constructor and true only when T is assignable to SelectedModel. When
        /// false, the header state is never recomputed and keeps its initial null and Hidden unless
        /// set from outside.
        /// </summary>
        private bool _HasCheckBoxColumn = false;

        /// <summary>
        /// -1 means no row is selected; the commands treat any value outside 0..Count-1 as no
        /// selection.
        /// </summary>
        private int _selectedIndex = -1;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // The commands' enabled state depends on this index, so they are re-queried on
                // every assignment, even when Set reports no change. This also means the commands
                // must exist before SelectedIndex is first assigned.
                Set("SelectedIndex", ref _selectedIndex, value);

                // Trigger the execution state of the command
                RemoveRowCommand.RaiseCanExecuteChanged();
                CopyRowCommand.RaiseCanExecuteChanged();
                MoveUpCommand.RaiseCanExecuteChanged();
                MoveDownCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// null is the indeterminate header state, produced when only some rows are selected.
        /// </summary>
        private bool? _HeaderSelected = null;
        public bool? HeaderSelected
        {
            get { return _HeaderSelected; }
            set
            {
                // Only a real change acts. While _AllowSelected is false, which is the case when
                // RefreshHeaderSelectedState assigns this, the new state is just stored and not
                // pushed to the rows.
                if (Set("HeaderSelected", ref _HeaderSelected, value))
                {
                    if (!_AllowSelected)
                    {
                        return;
                    }
                    // Each row's Selected change reaches ItemOnPropertyChanged; with the flag
                    // cleared, those calls skip RefreshHeaderSelectedState instead of recomputing
                    // the header once per row.
                    _AllowSelected = false;
                    try
                    {
                        // A null header leaves the rows as they are, while true or false is copied
                        // to every SelectedModel row. Example: setting the header to true on three
                        // rows selects all three. The flag is restored after the empty catch, so a
                        // failing row still re-enables it.
                        if (_HeaderSelected != null)
                        {
                            foreach (T item in ItemList)
                            {
                                if (item is SelectedModel)
                                {
                                    ((SelectedModel)(Object)item).Selected = (bool)_HeaderSelected == true;
                                }
                            }
                        }
                    }
                    catch { }
                    _AllowSelected = true;
                }
            }
        }
        /// <summary>
        /// Stays Hidden until a refresh finds at least one row.
        /// </summary>
        private Visibility _HeaderVisibility = Visibility.Hidden;
        public Visibility HeaderVisibility
        {
            get { return _HeaderVisibility; }
            set { Set("HeaderVisibility", ref _HeaderVisibility, value); }
        }

        /// <summary>
        /// CheckBox header processing
        /// </summary>
        public void RefreshHeaderSelectedState()
        {
            // Counts selected and unselected rows to derive the header: all selected gives true,
            // none selected gives false, and a mix gives null. Example: 3 rows with 2 selected
            // give counts 2 and 1, neither equal to 3, so the header becomes null.
            if (!_HasCheckBoxColumn)
            {
                return;
            }
            // Skipped while the header setter is spreading its value to the rows.
            if (!_AllowSelected)
            {
                return;
            }
            // Cleared so the HeaderSelected assignments below only store the value instead of
            // rewriting every row.
            _AllowSelected = false;
            try
            {
                // An empty list hides the header checkbox and leaves HeaderSelected unchanged.
                if (ItemList.Count == 0)
                {
                    HeaderVisibility = Visibility.Hidden;
                }
                else
                {
                    HeaderVisibility = Visibility.Visible;
                    int SelectedNum = 0;
                    int NotSelectedNum = 0;
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        // A null row counts as neither selected nor unselected, so its presence
                        // forces the null state.
                        SelectedModel selectedModel = ItemList[i] as SelectedModel;
                        if (selectedModel != null)
                        {
                            if (selectedModel.Selected)
                            {
                                SelectedNum = SelectedNum + 1;
                            }
                            else
                            {
                                NotSelectedNum = NotSelectedNum + 1;
                            }
                        }
                    }
                    if (SelectedNum == ItemList.Count)
                    {
                        HeaderSelected = true;
                    }
                    else if (NotSelectedNum == ItemList.Count)
                    {
                        HeaderSelected = false;
                    }
                    else
                    {
                        HeaderSelected = null;
                    }
                }
            }
            catch { }
            _AllowSelected = true;

        }


        private bool _AllowSelected = true;

        /// <summary>
        /// The caller's collection is used by reference, so row edits made here appear in the
        /// caller's collection.
        /// </summary>
        public ObservableCollection<T> ItemList { get; }
        public RelayCommand AddRowCommand { get; }
        public RelayCommand RemoveRowCommand { get; }
        public RelayCommand CopyRowCommand { get; }
        public RelayCommand MoveUpCommand { get; }
        public RelayCommand MoveDownCommand { get; }

        public event Action SelectedItemChanged;
        // Manually trigger SelectedItemChanged event
        public void NotifySelectedItemChanged()
        {
            // Handler exceptions are swallowed so a failing subscriber cannot abort the row
            // command that raised the event.
            try
            {
                if (SelectedItemChanged != null) SelectedItemChanged();
            }
            catch { }
        }




        /// <summary>
        /// When a handler is attached, AddRow uses its result as the new row instead of T's
        /// parameterless constructor.
        /// </summary>
        public event Func<T> NewItemCreationRequest;

        public DataGridColumnViewModel(ObservableCollection<T> aItemList)
        {
            ItemList = aItemList;
            if (typeof(SelectedModel).IsAssignableFrom(typeof(T)))
            {
                _HasCheckBoxColumn = true;
            }

            // Existing items are subscribed first, and later additions are subscribed through
            // CollectionChanged. The commands are created last, which works because nothing before
            // them assigns SelectedIndex.
            SubscribeToPropertyChanged();
            ItemList.CollectionChanged += ItemListOnCollectionChanged;
            RefreshHeaderSelectedState();

            AddRowCommand = new RelayCommand(AddRow);
            RemoveRowCommand = new RelayCommand(RemoveRow, CanRemoveRow);
            CopyRowCommand = new RelayCommand(CopyRow, CanCopyRow);
            MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
        }
        /// <summary>
        /// Each call adds another handler to every observable item; the constructor calls it once.
        /// </summary>
        public void SubscribeToPropertyChanged()
        {
            foreach (T item in ItemList)
            {
                if (item is ObservableObject itemObservableObject)
                {
                    itemObservableObject.PropertyChanged += ItemOnPropertyChanged;
                }
            }
        }


        /// <summary>
        /// Receives every property change of every subscribed row, after the header refresh that
        /// runs for Selected changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ExternalPropertyChanged;

        public void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Selected")
            {
                RefreshHeaderSelectedState();
            }

            ExternalPropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// A Replace subscribes the new item and unsubscribes the old one. A Move lists the same
        /// item in both lists, so it is subscribed and then unsubscribed, keeping a single handler.
        /// A Reset, as raised by Clear, carries no old items.
        /// </summary>
        public void ItemListOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add event detection to new items
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    if (newItem is ObservableObject newItemObservableObject)
                    {
                        newItemObservableObject.PropertyChanged += ItemOnPropertyChanged;
                    }
                }
            }

            // Remove event monitoring of old items
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    if (oldItem is ObservableObject oldItemObservableObject)
                    {
                        oldItemObservableObject.PropertyChanged -= ItemOnPropertyChanged;
                    }
                }
            }
        }


        public void RefreshDataList(ObservableCollection<T> aNewItemList, int aSelectIndex = -1)
        {
            // -1 means keep the current selection index as the target.
            if (aSelectIndex == -1)
            {
                aSelectIndex = SelectedIndex;
            }

            // Delete old list items
            if (ItemList.Count > 0)
            {
                foreach (T item in ItemList)
                {
                    if (item is ObservableObject itemObservableObject)
                    {
                        itemObservableObject.PropertyChanged -= ItemOnPropertyChanged;
                    }
                }
                // Clear raises a Reset without the removed items, so the handlers are detached in
                // the loop above beforehand.
                ItemList.Clear();
            }

            // Add new data
            foreach (var item in aNewItemList)
            {
                // Each Add raises CollectionChanged, which subscribes the added item.
                ItemList.Add(item);
            }

            // Update the list selection status
            if (aSelectIndex != -1 && aSelectIndex < ItemList.Count)
            {
                // An out-of-range index is ignored. Example: index 5 on a 3-row list leaves
                // SelectedIndex unchanged.
                SelectedIndex = aSelectIndex;
            }

            // If the selection status is currently invalid and the list is not empty, select the list to 0
            if (SelectedIndex == -1 && ItemList.Count > 0)
            {
                SelectedIndex = 0;
            }

            RefreshHeaderSelectedState();


        }

        private void AddRow()
        {
            T newItem;
            if (NewItemCreationRequest != null)
            {
                newItem = NewItemCreationRequest();
            }
            else
            {
                // T must have a public parameterless constructor, otherwise this throws.
                newItem = Activator.CreateInstance<T>();
            }

            ItemList.Add(newItem);

            // Select a newly added line
            SelectedIndex = ItemList.Count - 1;


            // The refresh lets a new unselected row turn an all-selected header into null.
            RefreshHeaderSelectedState();
            NotifySelectedItemChanged();

        }

        private bool CanRemoveRow()
        {
            return SelectedIndex != -1 && SelectedIndex < ItemList.Count;
        }
        private void RemoveRow()
        {
            if (CanRemoveRow())
            {

                // The index is kept so the following row takes the selection; if the last row was
                // removed, the selection moves to the new last row. Example: removing index 2 of 3
                // rows selects 1, removing index 0 selects the row that was at 1, and removing the
                // only row gives -1.
                int oldindex = this.SelectedIndex;
                this.ItemList.RemoveAt(oldindex);
                if (oldindex == this.ItemList.Count)
                {
                    SelectedIndex = this.ItemList.Count - 1;
                }
                else
                {
                    SelectedIndex = oldindex;
                }

                RefreshHeaderSelectedState();
                NotifySelectedItemChanged();
            }
        }

        private bool CanCopyRow()
        {
            return SelectedIndex != -1 && SelectedIndex < ItemList.Count;
        }
        private void CopyRow()
        {
            if (CanCopyRow())
            {
                int selectedIndex = this.SelectedIndex;
                // Only rows implementing ICloneable are copied; others leave the list and
                // selection unchanged. The clone must be a T, or the cast throws.
                if (this.ItemList[selectedIndex] is ICloneable cloneable)
                {
                    T copiedItem = (T)cloneable.Clone();
                    // The copy is placed directly below its original.
                    this.ItemList.Insert(selectedIndex + 1, copiedItem);

                    // Select a newly added line
                    SelectedIndex = selectedIndex + 1;
                    NotifySelectedItemChanged();
                }

            }
        }

        private bool CanMoveUp()
        {
            return SelectedIndex > 0 && SelectedIndex < ItemList.Count;
        }
        private void MoveUp()
        {
            if (CanMoveUp())
            {
                int selectedIndex = this.SelectedIndex;

                // Move keeps the same item instance and shifts it one place toward the top.
                this.ItemList.Move(selectedIndex, selectedIndex - 1);

                SelectedIndex = selectedIndex - 1;
                NotifySelectedItemChanged();
            }
        }

        private bool CanMoveDown()
        {
            // On an empty list Count-1 is -1, so this is false.
            return SelectedIndex != -1 && SelectedIndex < ItemList.Count - 1;
        }
        private void MoveDown()
        {
            if (CanMoveDown())
            {
                int selectedIndex = this.SelectedIndex;

                this.ItemList.Move(selectedIndex, selectedIndex + 1);

                SelectedIndex = selectedIndex + 1;
                NotifySelectedItemChanged();
            }
        }
    }
}
