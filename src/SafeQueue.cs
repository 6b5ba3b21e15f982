/*
 * Queue whose operations all lock the inner queue, so producers and consumers on different threads
 * can share it. Count followed by TryDequeue takes two separate locks, so the count can change
 * between them. Peek throws on an empty queue.
 */
using System.Collections.Generic;

public class SafeQueue<T>
{
    private readonly Queue<T> queue = new Queue<T>();

    public int Count
    {
        get
        {
            lock (queue)
            {
                return queue.Count;
            }
        }
    }

    public void EnQueue(T item)
    {
        lock (queue)
        {
            queue.Enqueue(item);
        }
    }

    public T Peek()
    {
        lock(queue)
        {
            return queue.Peek();
        }
    }

    public bool TryDequeue(out T result)
    {
        lock(queue)
        {
            // result is reset first, so an empty queue gives default with false.
            result = default(T);
            if(queue.Count > 0)
            {
                result = queue.Dequeue();
                return true;
            }
            return false;
        }
    }

    public bool TryDequeueAll(out T[] result)
    {
        lock(queue)
        {
            // Takes every item in one lock and empties the queue; the result is true only if
            // something was taken.
            result = queue.ToArray();
            queue.Clear();
            return result.Length > 0;
        }
    }

    public void Clear()
    {
        lock(queue)
        {
            queue.Clear();
        }
    }
}
