// Replaces PagedList (not served by the registries): one page of a sequence plus the paging figures the views use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PagedList
{
    /// <summary>
    /// Only these paging figures exist here; the real IPagedList also has TotalItemCount, PageSize,
    /// IsFirstPage, IsLastPage, Count, an indexer and more.
    /// </summary>
    public interface IPagedList<T> : IEnumerable<T>
    {
        int PageNumber { get; }
        int PageCount { get; }
        bool HasPreviousPage { get; }
        bool HasNextPage { get; }
    }

    public class PagedList<T> : IPagedList<T>
    {
        readonly List<T> items;

        public PagedList(IEnumerable<T> superset, int pageNumber, int pageSize)
        {
            if (pageNumber < 1) throw new ArgumentOutOfRangeException(nameof(pageNumber), "Page numbers start at 1.");
            if (pageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageSize), "The page size must be at least 1.");
            var all = superset as ICollection<T> ?? superset?.ToList() ?? new List<T>();
            PageNumber = pageNumber;
            PageCount = (all.Count + pageSize - 1) / pageSize;
            items = all.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
        }

        public int PageNumber { get; }
        public int PageCount { get; }
        public bool HasPreviousPage => PageNumber > 1;
        public bool HasNextPage => PageNumber < PageCount;

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class PagedListExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> superset, int pageNumber, int pageSize) =>
            new PagedList<T>(superset, pageNumber, pageSize);
    }
}
