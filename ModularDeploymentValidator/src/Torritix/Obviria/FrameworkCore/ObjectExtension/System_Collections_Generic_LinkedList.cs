/*
 * Lazy node walks over a LinkedList, forward from a start node or the first, backward from a start
 * node or the last; the searches run these walks and return the first node whose value matches, or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
	public static class System_Collections_Generic_LinkedList
	{
		public static IEnumerable<LinkedListNode<T>> GetForwardEnumerable<T>(this LinkedList<T> objList, LinkedListNode<T> objStart = null)
		{
			for (LinkedListNode<T> objNodeForward = objStart ?? objList.First, objNodeNext; objNodeForward != null; objNodeForward = objNodeNext)
			{
				// The neighbour is read before yielding, so a caller may remove the yielded node
				// and the walk still goes on.
				objNodeNext = objNodeForward.Next;                

				yield return objNodeForward;
			}
		}

        public static IEnumerable<LinkedListNode<T>> GetBackwardEnumerable<T>(this LinkedList<T> objList, LinkedListNode<T> objStart = null)
        {
            for (LinkedListNode<T> objNodeBackward = objStart ?? objList.Last, objNodePrevious; objNodeBackward != null; objNodeBackward = objNodePrevious)
            {
                objNodePrevious = objNodeBackward.Previous;

                yield return objNodeBackward; 
            }
        }
		
        public static LinkedListNode<T> Find<T>(this LinkedList<T> objList, Func<T, bool> fnPredicate, LinkedListNode<T> objStart = null)
		{
			return objList.GetForwardEnumerable(objStart).FirstOrDefault(node => fnPredicate(node.Value));
		}
		
		public static LinkedListNode<T> FindLast<T>(this LinkedList<T> objList, Func<T, bool> fnPredicate, LinkedListNode<T> objStart = null)
		{
			// The search runs backward, so it returns the nearest match at or before objStart, or
			// before the last node.
			return objList.GetBackwardEnumerable(objStart).FirstOrDefault(node => fnPredicate(node.Value));
		}		
    }
}
