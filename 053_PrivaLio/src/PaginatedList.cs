/*
 * A list that either behaves as a plain ArrayList (page size 0) or splits its items into
 * fixed-size SpillableArrayList pages, of which only the last (current) page stays loaded while
 * the others are saved with SaveToFile and reloaded with LoadFromFile on demand. Adds go to the
 * current page until it holds pageSize items, then that page is saved and a new one started.
 * Index-based access maps a global index to a page and offset through FoundIndex. After most page
 * accesses, an OptimizeCurrentPage overload saves again every loaded page except the ones to keep.
 * Serialization stores either the flat items or the page list, keyed by the page size.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrivaLio
{
    [Serializable]
    public class PaginatedList: ArrayList, ISerializable
    {
        //standard page size is 0
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int pageSize = 0;
        
        //indicates, how many pages we have (0-based) 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int curPageNum = -1;
        
        //all the pages that we have
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        List<SpillableArrayList> allPages = new List<SpillableArrayList>();
 
        /// <summary>
        /// Leaves pageSize at 0, so the list works purely as an ArrayList and no page is created.
        /// </summary>
        public PaginatedList()
        {
        }
 
        public PaginatedList(int pageSize)
        {
            this.pageSize = pageSize;
            // The first page must exist before Add, which indexes allPages[curPageNum] directly.
            AddNewPage();
        }
 
        public PaginatedList(SerializationInfo info, StreamingContext context)
        {
            pageSize = info.GetInt32("PageSize");
            // PageSize decides which other keys GetObjectData wrote, so it is read first.
            if(pageSize == 0)
            {
                ArrayList tempArray = (ArrayList)info.GetValue("ArrayList", typeof(ArrayList));
                AddRange(tempArray);
            }
            else
            {
                curPageNum = info.GetInt32("CurrentPageNum");
                allPages = (List<SpillableArrayList>)info.GetValue("AllPages", typeof(List<SpillableArrayList>));
            }
 
        }
 
        public override int Add(object value)
        {
            if (pageSize > 0)
            {
                if (allPages[curPageNum].Count < pageSize)
                {
                    allPages[curPageNum].Add(value);
                }
                else
                {
                    // The full page is saved before the new page becomes current, so the current
                    // page is the only loaded page left.
                    allPages[curPageNum].SaveToFile();
                    AddNewPage();
                    allPages[curPageNum].Add(value);
                }
            }
            else
                base.Add(value);
            // Returns the total item count after the add, not the index of the new item.
            return this.Count;
        }
 
        private void AddNewPage()
        {
            allPages.Add(new SpillableArrayList(pageSize));
            curPageNum++;
        }
 
        public override void Remove(object obj)
        {
            if (pageSize == 0)
            {
                base.Remove(obj);
                return;
            }
 
            if (allPages[curPageNum].Contains(obj) == true)
            {
                allPages[curPageNum].Remove(obj);
                return;
            }
 
            // The bound stops before the last page, which is the current page already checked
            // above.
            for (int i = 0; i < allPages.Count - 1; i++ )
            {
                if(allPages[i].GetPageState() == PageState.Saved)
                {
                    allPages[i].LoadFromFile();
                }
                if (allPages[i].Contains(obj) == true)
                {
                    allPages[i].Remove(obj);
                    // Saves every loaded page other than the current one, including the page just
                    // changed.
                    OptimizeCurrentPage();
                    return;
                }
                OptimizeCurrentPage();
            }
        }
 
        public override void RemoveAt(int index)
        {
            if (pageSize == 0)
            {
                base.RemoveAt(index);
                return;
            }
 
            int pageNum, subIndex;
            // FoundIndex turns the global index into a page number and an offset within that page.
            FoundIndex(index, out pageNum, out subIndex);
 
            if (allPages[pageNum].GetPageState() == PageState.Saved)
            {
                allPages[pageNum].LoadFromFile();
            }
            allPages[pageNum].RemoveAt(subIndex);
            OptimizeCurrentPage();
        }
 
        public override object this[int index]
        {
            get
            {
                if (pageSize == 0)
                {
                    return base[index];
                }
                int pageNum, subIndex;
                FoundIndex(index, out pageNum, out subIndex);
 
                if (allPages[pageNum].GetPageState() == PageState.Saved)
                {
                    allPages[pageNum].LoadFromFile();
                }

                //preserve use of current page
                List<int> curPage = new List<int>();
                curPage.Add(curPageNum);
                curPage.Add(pageNum);
                OptimizeCurrentPage(curPage);

                return allPages[pageNum][subIndex];
 
            }
            set
            {
                if (pageSize == 0)
                {
                    base[index] = value;
                    return;
                }
                int pageNum, subIndex;
                FoundIndex(index, out pageNum, out subIndex);
 
                if (allPages[pageNum].GetPageState() == PageState.Saved)
                {
                    allPages[pageNum].LoadFromFile();
                }
                allPages[pageNum][subIndex] = value;
                OptimizeCurrentPage();
            }
        }
 
        /// <summary>
        /// Enumerates pages in order, loading each saved page, yielding its items and then saving
        /// it again unless it is the current page.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            if (pageSize > 0)
            {
                foreach (SpillableArrayList g in allPages)
                {
 
                    //if this page saved - restore it
                    if (g.GetPageState() == PageState.Saved)
                        g.LoadFromFile();
                    System.Collections.IEnumerator en = g.GetEnumerator();
                    while (en.MoveNext())
                    {
                        yield return en.Current;
                    }
                    OptimizeCurrentPage();
                }
            }
            else
            {
                // Goes through the helper to reach ArrayList's own enumerator; calling
                // this.GetEnumerator here would re-enter this override.
                System.Collections.IEnumerator baseEn = GetBaseEnumerator();
                baseEn.Reset();
                while (baseEn.MoveNext())
                {
                    yield return baseEn.Current;
                }
            }
        }

        private System.Collections.IEnumerator GetBaseEnumerator()
        {
            return base.GetEnumerator();
        }
 
        public override void Clear()
        {
            if (pageSize > 0)
            {
                // Only the pages' contents are cleared; the pages and curPageNum stay, so later
                // adds continue on the current page.
                foreach (SpillableArrayList g in allPages)
                {
                    g.Clear(); 
                }
            }
            else
                base.Clear();
        }
 
        public override void Sort(IComparer comparer)
        {
            SpillableArrayList savedPage = null;

            if (pageSize > 0)
            {
                // Each page is sorted on its own, so items are ordered within a page but not
                // across pages.
                foreach(SpillableArrayList g in allPages)
                {
                    savedPage = g;
                    //if this page saved - restore it
                    if (savedPage.GetPageState() == PageState.Saved)
                        savedPage.LoadFromFile();
 
                    savedPage.Sort(comparer);
                    OptimizeCurrentPage();
                }
            }
            else
                base.Sort(comparer);
        }

        public override int Count
        {
            get
            {
                // Sums the page sizes, e.g. pages holding 3, 3 and 2 items give 8.
                if (pageSize != 0)
                {
                    int count = 0;
                    foreach (SpillableArrayList pag in allPages)
                    {
                        count += pag.Count;
                    }
                    return count;
                }
                return base.Count;
            }
        }

        /// <summary>
        /// Saves every page in the Retrived state whose position is not in the given list of page
        /// indexes.
        /// </summary>
        private void OptimizeCurrentPage(List<int> pageains)
        {
            int i = 0;
            foreach (SpillableArrayList pag in allPages)
            {
                if (pag.GetPageState() == PageState.Retrived)
                {
                    if (!pageains.Contains(i))
                        pag.SaveToFile();
                }
                i++;
            }
            
        }

        /// <summary>
        /// Saves every page in the Retrived state except the one at curPageNum.
        /// </summary>
        private void OptimizeCurrentPage()
        {
            SpillableArrayList savedPage = null;
            
            int i = 0;
            foreach (SpillableArrayList pag in allPages)
            {
                if (pag.GetPageState() == PageState.Retrived)
                {
                    savedPage = pag;
                    if (curPageNum != i)
                        savedPage.SaveToFile();
                }
                i++;
            }
        }
 
        /// <summary>
        /// Walks the pages, subtracting each page's count until the offset fits. With pages of 3, 3
        /// and 2 items, index 7 becomes 4 after page 0, then 1 after page 1, giving page 2, offset
        /// 1.
        /// </summary>
        private void FoundIndex(int index, out int pageNum, out int subIndex)
        {
            SpillableArrayList g = null;
            pageNum = 0;
            subIndex = index;
            foreach (SpillableArrayList aGroup in allPages)
            {
                g = aGroup;
                if (subIndex < g.Count) break;
                subIndex -= g.Count;
                pageNum++;
            }
        }
 
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("PageSize", pageSize);
            if (pageSize == 0)
            {
                // Stores a copy of the items as a plain ArrayList, which the deserializing
                // constructor reads back with AddRange.
                info.AddValue("ArrayList",
                             new ArrayList((ArrayList)this));
                return;
            }
            info.AddValue("CurrentPageNum", curPageNum);
            info.AddValue("AllPages", allPages);

        }
    }
}
