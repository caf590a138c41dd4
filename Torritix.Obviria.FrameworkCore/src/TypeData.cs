/*
 * Caches objects in two stores: a thread-safe dictionary keyed by string, and an array indexed by
 * integer or TypeDataIndex. The EnsuredGetSafe methods return an existing value or create, store
 * and return one, while the indexers read and write directly without creating anything.
 */
using System;
using System.Collections.Concurrent;
using System.Text;

namespace Torritix.Obviria.FrameworkCore
{
	public class TypeData
	{
		readonly ConcurrentDictionary<String, Object> _KeyToValueDict = new ConcurrentDictionary<String, Object>();
		Object[] _ValueArray = new Object[0];
		readonly Object _ValueArraySync = new Object();

		public Object EnsuredGetSafe(String strKey, Func<Object> fnCreate)
		{
			// Under contention GetOrAdd may run fnCreate more than once, but only one result is
			// stored and returned to every caller.
			return this._KeyToValueDict.GetOrAdd(strKey, (key) => fnCreate());
		}

		public Boolean TryGetValue(String strKey, out Object objValue)
		{
			return this._KeyToValueDict.TryGetValue(strKey, out objValue);
		}

		public Boolean Contains(String strKey)
		{
			return this._KeyToValueDict.ContainsKey(strKey);
		}

		public Object EnsuredGetSafe(TypeDataIndex eIndex, Func<Object> fnCreate)
		{
			return this.EnsuredGetSafe((Int32)eIndex, fnCreate);
		}

		public Object EnsuredGetSafe(Int32 iIndex, Func<Object> fnCreate)
		{
			Object objValue;

			// The fast path takes no lock; a null slot is checked again under the lock so that
			// only one thread runs fnCreate for it.
			if (iIndex < this._ValueArray.Length)
			{
				objValue = this._ValueArray[iIndex];

				if (objValue == null)
				{
					lock (this._ValueArraySync)
					{
						objValue = this._ValueArray[iIndex];

						if (objValue == null)
						{
							objValue = fnCreate();
							this._ValueArray[iIndex] = objValue;
						}
					}
				}
			}
			else
			{
				lock (this._ValueArraySync)
				{
					if (iIndex >= this._ValueArray.Length)
					{
						// Grows the array to exactly iIndex + 1 slots and copies the existing
						// values; index 5 on a 2-slot array yields 6 slots, with slots 2 to 4 left
						// null.
						var objarrData = new Object[iIndex + 1];
						Array.Copy(this._ValueArray, 0, objarrData, 0, this._ValueArray.Length);

						this._ValueArray = objarrData;
					}

					objValue = this._ValueArray[iIndex];

					if (objValue == null)
					{
						objValue = fnCreate();
						this._ValueArray[iIndex] = objValue;
					}
				}
			}

			return objValue;
		}

		public Boolean Contains(TypeDataIndex eIndex)
		{
			return this.Contains((Int32)eIndex);
		}

		public Boolean Contains(Int32 iIndex)
		{
			return (iIndex < this._ValueArray.Length && this._ValueArray[iIndex] != null);
		}

		public Object this[String strKey]
		{
			get { return this._KeyToValueDict[strKey]; }
			set { this._KeyToValueDict[strKey] = value; }
		}

		public Object this[TypeDataIndex eIndex]
		{
			// Unlike EnsuredGetSafe, these indexers never grow the array, so an index past its
			// length throws IndexOutOfRangeException.
			get { return this._ValueArray[(Int32)eIndex]; }
			set { this._ValueArray[(Int32)eIndex] = value; }
		}

		public Object this[Int32 iIndex]
		{
			get { return this._ValueArray[iIndex]; }
			set { this._ValueArray[iIndex] = value; }
		}

		internal static StringBuilder CreateKey(String strOperation, String strName, params Type[] objarrType)
		{
			// Concatenates without separators: ("Get", "Item", typeof(String)) gives
			// "_GetItemSystem.String".
			var strValue = new StringBuilder();

			strValue.Append('_');
			strValue.Append(strOperation);
			strValue.Append(strName);

			for (var iIndex = 0; iIndex < objarrType.Length; iIndex++)
			{
				strValue.Append(objarrType[iIndex].FullName);
			}

			return strValue;
		}
	}
}
