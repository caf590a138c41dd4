/*
 * Pairs a main structure with an array of items held in unmanaged memory at a stored pointer. Each
 * read builds an UnmanagedArray from the pointer, size and item size. The pointer is only read,
 * never freed here, so the memory must stay valid while items are read.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class CompositeStructure<TMain, TItem>
        where TMain : struct
        where TItem : struct
    {
        private readonly System.IntPtr _ArrayPointer;
        private readonly int _ArraySize;
        private readonly int _ItemSize;

        public TMain Main { get; }

        internal CompositeStructure(TMain main, System.IntPtr arrayPointer, int arraySize, int itemSize)
        {
            this.Main = main;
            _ArrayPointer = arrayPointer;
            _ArraySize = arraySize;
            _ItemSize = itemSize;
        }

        public TItem[] GetItemArray()
        {
            var buffer = new UnmanagedArray<TItem>(_ArrayPointer, _ArraySize, _ItemSize);
            var iterator = buffer.Enumerate();
            var index = 0;
            // The array is sized from buffer.Count and filled in enumeration order.
            var itemArray = new TItem[buffer.Count];

            foreach (var item in iterator)
            {
                itemArray[index++] = item;
            }

            return itemArray;
        }

        public IEnumerable<TItem> EnumerateItems()
        {
            var buffer = new UnmanagedArray<TItem>(_ArrayPointer, _ArraySize, _ItemSize);
            // Returns the enumeration itself, without copying it into a managed array as
            // GetItemArray does.
            return buffer.Enumerate();
        }
    }
}
