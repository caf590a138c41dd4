/*
 * COM interop declarations for a catalog collection and the objects it holds. Members carry
 * dispatch IDs and have no managed bodies, so every call goes to the underlying COM object.
 * TypeIdentifier with Guid makes the runtime treat each interface as equivalent to any other
 * definition carrying the same GUID.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COMAdmin
{
	[TypeIdentifier]
	[Guid("6EB22872-8A19-11D0-81B6-00A0C9231C29")]
	[ComImport]
	public interface ICatalogCollection : IEnumerable
	{
		[DispId(1610743810)]
		int Count
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1610743810)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743811)]
		void Remove([In] int lIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743812)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Add();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		int SaveChanges();
	}

	[TypeIdentifier]
	[Guid("6EB22871-8A19-11D0-81B6-00A0C9231C29")]
	[ComImport]
	public interface ICatalogObject
	{
		[DispId(1)]
		[IndexerName("Value")]
		object this[[In][MarshalAs(UnmanagedType.BStr)] string bstrPropName]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			set;
		}
	}
}
