/*
 * A dictionary maps each key to its node in a linked list ordered from most to least recently
 * touched, so touching or evicting an entry needs no search. Every public member locks the
 * dictionary. Expired entries are removed only when read or on CollectGarbage; until then they
 * count toward Count and capacity.
 */
namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A thread-safe cache that drops the least recently used entry beyond maxItemCount and, when
/// expireAfterAccessDelay is given, entries not read or written for that long.
/// </summary>
public class LruCache<TKey, TValue>(int maxItemCount = int.MaxValue, TimeSpan? expireAfterAccessDelay = null)
    where TKey : notnull
{
    private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime AccessedAt)>> _nodes = new();
    private readonly LinkedList<(TKey Key, TValue Value, DateTime AccessedAt)> _order = new();

    /// <summary>The number of entries held.</summary>
    public int Count
    {
        get { lock (_nodes) return _nodes.Count; }
    }

    /// <summary>
    /// A write-only indexer. Setting behaves like Add, so an existing key takes the new value and
    /// moves to the front.
    /// </summary>
    public TValue this[TKey key]
    {
        set => Add(key, value);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        lock (_nodes)
        {
            if (_nodes.TryGetValue(key, out var node) && !IsExpired(node.Value.AccessedAt))
            {
                value = node.Value.Value;
                Touch(node, value);
                return true;
            }

            // An expired entry found here is removed on the spot.
            if (node != null) RemoveNode(node);
            value = default!;
            return false;
        }
    }

    public void Add(TKey key, TValue value)
    {
        lock (_nodes)
        {
            // An existing key, even an expired one, is refreshed instead of added again, and
            // nothing is evicted.
            if (_nodes.TryGetValue(key, out var node))
            {
                Touch(node, value);
                return;
            }

            _nodes[key] = _order.AddFirst((key, value, DateTime.UtcNow));
            // At most one entry is evicted per add: the tail, which was touched least recently.
            if (_nodes.Count > maxItemCount) RemoveNode(_order.Last!);
        }
    }

    public void Remove(TKey key)
    {
        lock (_nodes)
        {
            if (_nodes.TryGetValue(key, out var node)) RemoveNode(node);
        }
    }

    /// <summary>Removes the expired entries.</summary>
    public void CollectGarbage()
    {
        // Works from the tail and stops at the first live entry. This is enough because access
        // times only grow toward the head.
        lock (_nodes)
        {
            while (_order.Last is { } last && IsExpired(last.Value.AccessedAt)) RemoveNode(last);
        }
    }

    /// <summary>
    /// With no delay the lifted comparison against null is false, so nothing ever expires.
    /// </summary>
    private bool IsExpired(DateTime accessedAt) => DateTime.UtcNow - accessedAt >= expireAfterAccessDelay;

    private void Touch(LinkedListNode<(TKey Key, TValue Value, DateTime AccessedAt)> node, TValue value)
    {
        _order.Remove(node);
        node.Value = (node.Value.Key, value, DateTime.UtcNow);
        _order.AddFirst(node);
    }

    private void RemoveNode(LinkedListNode<(TKey Key, TValue Value, DateTime AccessedAt)> node)
    {
        _order.Remove(node);
        _nodes.Remove(node.Value.Key);
    }
}
