/*
 * Extension helpers for a grouped ICollectionView: one finds an item's position counted across all
 * groups in display order, and the other flattens the groups back into one list. Both walk Groups
 * in order. When the view is null, has no groups or throws, they return a neutral result: -1 or an
 * empty list.
 */
using CytaNo.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace CytaNo.Function
{
    public static class CollectionViewExtensions
    {
        /// <summary>
        /// 使用ICollectionView.Groups中每组的Items.IndexOf(SelectedItem)代替ICollectionView.IndexOf()
        /// ICollectionView.IndexOf()不考虑分组的影响，而GetGroupsIndex()则会考虑分组的实际Items数量
        /// </summary>
        public static int GetGroupsIndex<T>(this ICollectionView aCollection, T model)
        {
            // Stays -1 when there are no groups, the item is absent, or an exception is swallowed
            // below.
            int lIndex = -1;
            try
            {
                if(aCollection != null && aCollection.Groups != null)
                {
                    int lBaseCount = 0;
                    foreach (CollectionViewGroup lGroup in aCollection.Groups)
                    {
                        int lLocalIndex = lGroup.Items.IndexOf(model);
                        if (lLocalIndex >= 0)
                        {
                            lIndex = lBaseCount + lLocalIndex;
                            break;
                        }
                        // The group's size is added before moving on. For example, with groups of
                        // 3 and 4 items and the model at local index 1 in the second group, the
                        // result is 3 + 1 = 4.
                        lBaseCount += lGroup.ItemCount;
                    }
                }
            }
            catch { }
            return lIndex;
        }

        public static ObservableCollection<T> GetListFromGroups<T>(this ICollectionView aCollection)
        {
            ObservableCollection<T> lCollection = new ObservableCollection<T>();
            try
            {
                if (aCollection != null && aCollection.Groups != null)
                {
                    foreach (var group in aCollection.Groups)
                    {
                        // OfType skips entries that are not T, such as nested subgroups.
                        foreach (var item in ((CollectionViewGroup)group).Items.OfType<T>())
                        {
                            lCollection.Add(item);
                        }
                    }
                }
            }
            catch { }
            return lCollection;
        }
    }
}
