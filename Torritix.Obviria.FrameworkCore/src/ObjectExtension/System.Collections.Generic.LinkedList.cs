/*
 * Walks a LinkedList node by node in either direction, optionally from a given start node, and
 * builds first-match searches on those walks. Both walks are lazy and yield the nodes themselves,
 * so callers can read neighbours or remove nodes while walking.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the LinkedList generic
    /// </summary>
    public static class System_Collections_Generic_LinkedList
    {
        public static IEnumerable<LinkedListNode<T>> GetForwardEnumerable<T>(
            this LinkedList<T> objList,
            LinkedListNode<T> objStart = null)
        {
            LinkedListNode<T> objNode = objStart ?? objList.First;
            while (objNode != null)
            {
                // The next node is read before yielding, so the walk goes on even if the caller
                // removes the yielded node and clears its links.
                var objNextNode = objNode.Next;

                yield return objNode;

                objNode = objNextNode;
            }
        }

        public static IEnumerable<LinkedListNode<T>> GetBackwardEnumerable<T>(
            this LinkedList<T> objList,
            LinkedListNode<T> objStart = null)
        {
            LinkedListNode<T> objNode = objStart ?? objList.Last;
            while (objNode != null)
            {
                var objPreviousNode = objNode.Previous;

                yield return objNode;

                objNode = objPreviousNode;
            }
        }

        /// <summary>
        /// Returns the first node from objStart (or the head) forward whose value matches, or null
        /// when none does. The predicate sees values, not nodes.
        /// </summary>
        public static LinkedListNode<T> Find<T>(
            this LinkedList<T> objList,
            Func<T, bool> fnPredicate,
            LinkedListNode<T> objStart = null)
        {
            return GetForwardEnumerable(objList, objStart).FirstOrDefault(node => fnPredicate(node.Value));
        }

        /// <summary>
        /// Runs the same search backward from objStart or the tail, so it finds the match nearest
        /// the end.
        /// </summary>
        public static LinkedListNode<T> FindLast<T>(
            this LinkedList<T> objList,
            Func<T, bool> fnPredicate,
            LinkedListNode<T> objStart = null)
        {
            return GetBackwardEnumerable(objList, objStart).FirstOrDefault(node => fnPredicate(node.Value));
        }
    }
}
