// Stands in for the COMAdmin interop assembly (COM+ Admin type library, comadmin.dll): the catalog classes the code
// calls to add a transient event subscription. Activation works only where COM+ is (Windows).
using System.Runtime.InteropServices;

namespace COMAdmin
{
    [ComImport, Guid("DD662187-DFC2-11D1-A2CF-00805FC79235"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMAdminCatalog
    {
        object GetCollection(string bstrCollName);
    }

    [ComImport, Guid("F618C514-DFB8-11D1-A2CF-00805FC79235"), ClassInterface(ClassInterfaceType.None)]
    public class COMAdminCatalogClass
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public extern object GetCollection(string bstrCollName);
    }

    [ComImport, Guid("6EB22872-8A19-11D0-81B6-00A0C9231C29"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICatalogCollection
    {
        object Add();

        int SaveChanges();
    }

    [ComImport, Guid("6EB22871-8A19-11D0-81B6-00A0C9231C29"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICatalogObject
    {
        void set_Value(string bstrPropName, object pvarRetVal);
    }
}
