/*
 * Generic holder whose constructor creates an empty stack of T.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pools<T>
{

    Stack<T> pool;

    public Pools()
    {
        pool = new Stack<T>();
    }

}
