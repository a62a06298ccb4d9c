using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CytaNo.ViewModels
{
    /// <summary>
    /// The dragging and sorting function of the DataGrid
    /// 1. This class implements the IDropTarget interface, which allows it to handle drag and drop events
    /// 2. The DragOver method is to determine whether the drag-and-drop operation is allowed. It checks if the drag-and-drop data is T type and not the target item itself
    /// 3. The Drop method performs actual drag-and-drop operations. It checks if the drag-and-drop data and target items are valid, and then moves the data item to the target location
    /// </summary>
    public class DataGridHandler<T> : IDropTarget where T : class
    {

        public event Func<IDropInfo, bool> BeforeDragDropCheck;
        public event Action<IDropInfo, ObservableCollection<T>> AfterDragDrop;
        public event Func<IDropInfo, ObservableCollection<T>> GetTargetCollection;

        public void DragOver(IDropInfo dropInfo)
        {
            try
            {
                var sourceItems = dropInfo.Data as IEnumerable<object>;

                var sourceData = sourceItems?.OfType<T>() ?? new[] { dropInfo.Data as T };
                var targetItem = dropInfo.TargetItem as T;

                if (sourceData.Any() && targetItem != null && !sourceData.Contains(targetItem))
                {
                    if (!BeforeDragDropCheck?.Invoke(dropInfo) ?? false)
                    {
                        return;
                    }
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }
            catch { }
        }


        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                var sourceItems = dropInfo.Data as IEnumerable<object>;

                var sourceData = sourceItems?.OfType<T>() ?? new[] { dropInfo.Data as T };
                var targetItem = dropInfo.TargetItem as T;

                ObservableCollection<T> targetCollection = null;
                if (GetTargetCollection != null)
                {
                    targetCollection = GetTargetCollection(dropInfo);
                }
                else
                {
                    targetCollection = dropInfo.TargetCollection as ObservableCollection<T>;
                }

                if (sourceData.Any() && targetItem != null && targetCollection != null)
                {
                    int targetIndex = targetCollection.IndexOf(targetItem);

                    foreach (T item in sourceData)
                    {
                        if (targetCollection.Contains(item))
                        {
                            int sourceIndex = targetCollection.IndexOf(item);
                            if (sourceIndex != targetIndex)
                            {
                                targetCollection.Move(sourceIndex, targetIndex);
                            }
                            if (sourceIndex > targetIndex)
                            {
                                targetIndex++;
                            }

                        }

                    }

                    AfterDragDrop?.Invoke(dropInfo, targetCollection);

                }
            }
            catch { }

        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

    }
}
