/*
 * Counts references starting at 1. AddRef raises the count, and Release lowers it and runs the
 * dispose action with its state once the count reaches zero; after that, both calls throw
 * ObjectDisposedException named after T.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
	public class ReferenceCountable<T> : IReferenceCountable
	{
		readonly Action<Object> _DisposeAction;
		Int32 _Count;

		public ReferenceCountable(Action<Object> disposeAction)
		{
			this._DisposeAction = disposeAction;
			this._Count = 1;
		}

		public Int32 AddRef()
		{
			if (this._Count == 0)
			{
				throw new ObjectDisposedException(typeof(T).FullName);
			}

			return ++this._Count;
		}

		public Int32 Release(Object state = null)
		{
			if (this._Count > 0)
			{
				if (--this._Count == 0)
				{
					this._DisposeAction(state);
				}

				return this._Count;
			}

			throw new ObjectDisposedException(typeof(T).FullName);
		}
	}
}
