/*
 * Wraps a list of transferable entities so callers can add, index, count, enumerate and sort them
 * in place.
 */
using System.Collections;

namespace TransferService.Application.Models.TransferableEntities;

public class TransferableEntityList<T> : IEnumerable<T>
{
    private List<T> _innerList = new();

    public int Count => _innerList.Count;

    public T this[int index]
    {
        get => _innerList[index];
        set => _innerList.Insert(index, value);
    }

    public TransferableEntityList<T> OrderByPriority()
    {
        // Sorts with T's default comparer, so T must implement IComparable or Sort throws; the
        // sort is unstable and reorders this same list.
        _innerList.Sort();
        return this;
    }

    public void Add(T entityToAdd)
    {
        _innerList.Add(entityToAdd);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return _innerList.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
