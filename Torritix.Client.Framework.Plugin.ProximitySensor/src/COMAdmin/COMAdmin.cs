/*
 * Declares COM interop views of a COM+ catalog. A collection can be enumerated, can add a new
 * entry and can commit pending edits, and a catalog object exposes its named properties through a
 * string-keyed indexer.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMAdmin
{
	[Guid("6EB22872-8A19-11D0-81B6-00A0C9231C29")]
	[ComImport]
	public interface ICatalogCollection : IEnumerable
	{
		/// <summary>
		/// The new entry comes back as an IDispatch-marshalled object rather than as a typed
		/// interface.
		/// </summary>
		[DispId(0x60020004)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Add();

		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int SaveChanges();
	}

	[Guid("6EB22871-8A19-11D0-81B6-00A0C9231C29")]
	[ComImport]
	public interface ICatalogObject
	{
		[DispId(1)]
		[IndexerName("Value")]
		object this[[MarshalAs(UnmanagedType.BStr)][In] string bstrPropName]
		{
			[DispId(1)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[DispId(1)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}
	}
}
