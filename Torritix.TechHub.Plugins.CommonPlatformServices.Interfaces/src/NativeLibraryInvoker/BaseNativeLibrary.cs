using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Newtonsoft.Json;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.NativeLibraryInvoker;

/// <summary>
/// This static class provides wrapper members of <c>System.Runtime.InteropServices.<see cref="DllImportAttribute"/></c> that represent a default naming style.
/// </summary>
internal static class DefaultPInvokeAttribute
{
    /// <summary>
    /// Get the value of the <c>DllImportAttribute.CharSet</c>.
    /// </summary>
    public const CharSet CharSet_ = CharSet.Ansi;

    /// <summary>
    /// Get the value of the <c>DllImportAttribute.CallingConvention</c>.
    /// </summary>
    public const CallingConvention CallingConvention_ = CallingConvention.Cdecl;

    /// <summary>
    /// Get the value of the <c>DllImportAttribute.SetLastError</c>.
    /// </summary>
    public static bool SetLastError => _defaultAttributeValue.SetLastError;

    /// <summary>
    /// Get the value of the <c>DllImportAttribute.ExactSpelling</c>.
    /// </summary>
    public static bool ExactSpelling => _defaultAttributeValue.ExactSpelling;

    /// <summary>
    /// Get the value of the <c>DllImportAttribute.BestFitMapping</c>.
    /// </summary>
    public static bool BestFitMapping => _defaultAttributeValue.BestFitMapping;

    /// <summary>
    /// Get the value of the <c>DllImportAttribute.PreserveSig</c>.
    /// </summary>
    public static bool PreserveSig => _defaultAttributeValue.PreserveSig;

    /// <summary>
    /// Get the value of the <c>DllImportAttribute.ThrowOnUnmappableChar</c>.
    /// </summary>
    public static bool ThrowOnUnmappableChar => _defaultAttributeValue.ThrowOnUnmappableChar;

    /// <summary>
    /// Save the value of the specified <c>DllImportAttribute</c>
    /// </summary>
    static DefaultPInvokeAttribute()
    {
        // Reads the DllImportAttribute that reflection rebuilds from the metadata of the sample
        // method below, so every default above matches what the runtime gives a bare DllImport.
        // Reading it never loads a library.
        _defaultAttributeValue = (typeof(DefaultPInvokeAttribute)
                                     .GetMethod(nameof(SampleDllImportMethod),
                                                BindingFlags.NonPublic | BindingFlags.Static)?.GetCustomAttribute<DllImportAttribute>());
    }

    /// <summary>
    /// Declared only so its attribute can be read. It is never called, so the library name is never
    /// resolved.
    /// </summary>
    [DllImport("_", EntryPoint = nameof(SampleDllImportMethod))]
    private static extern void SampleDllImportMethod();

    /// <summary>
    /// Filled once by the static constructor and read by the properties above.
    /// </summary>
    private static DllImportAttribute? _defaultAttributeValue;
}

/// <summary>
/// Identifies the library.
/// </summary>
[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
public class NativeLibraryAttribute : Attribute
{
    /// <summary>
    /// The default character set: <b>System.Runtime.InteropServices.CharSet.Ansi</b>.
    /// </summary>
    public const CharSet DefaultCharSet = CharSet.Ansi;

    /// <summary>
    /// The default calling convention: <b>System.Runtime.InteropServices.CallingConvention.Cdecl</b>.
    /// </summary>
    public const CallingConvention DefaultCallingConvention = CallingConvention.Cdecl;

    /// <summary>
    /// The file name of the library that contains the native entry point.
    /// </summary>
    public string DllName;

    /// <summary>
    /// The preferred name for the binder variable.
    /// </summary>
    public string PreferredName;

    /// <summary>
    /// Indicate whether to generate the binder header for the library.
    /// </summary>
    public bool IsToGenerateHeader;

    /// <summary>
    /// Specifies the directory paths that are searched for the DLL at runtime.
    /// </summary>
    public DllImportSearchPath DllSearchPath;

    /// <summary>
    /// <para>Indicates the calling convention of an entry point.</para>
    /// </summary>
    public CallingConvention CallingConvention;

    /// <summary>
    /// <para>Controls the marshaling behavior of the string arguments to a method, and the <c>EntryPoint</c> name search for the method.</para>
    /// </summary>
    public CharSet CharSet;
}

/// <summary>
/// Identifies the named method.
/// </summary>
[AttributeUsage(AttributeTargets.Method,
                AllowMultiple = false,
                Inherited     = false)]
public sealed class NativeMethodAttribute : Attribute
{
    /// <summary>
    /// The name or ordinal of the DLL entry point to be called.
    /// </summary>
    public string EntryPoint;

    /// <summary>
    /// <para>Controls the marshaling behavior of the string arguments to a method, and the <c>EntryPoint</c> name search for the method.</para>
    /// </summary>
    public CharSet CharSet;

    /// <summary>
    /// <para>Indicates the calling convention of an entry point.</para>
    /// </summary>
    public CallingConvention CallingConvention;

    /// <summary>
    /// <para>Indicates whether the callee calls the SetLastError Win32 API function before returning from the attributed method.</para>
    /// <para>The default value is taken from <c>DllImportAttribute</c>.</para>
    /// </summary>
    public bool SetLastError = DefaultPInvokeAttribute.SetLastError;

    /// <summary>
    /// <para>Indicates that the <c>EntryPoint</c> name must exactly match the name of the <c>EntryPoint</c> in the DLL.</para>
    /// <para>The default value is taken from <c>DllImportAttribute</c>.</para>
    /// </summary>
    public bool ExactSpelling = DefaultPInvokeAttribute.ExactSpelling;

    /// <summary>
    /// <para>Controls whether marshaling a Unicode character to ANSI uses a best-fit character.</para>
    /// <para>The default value is taken from <c>DllImportAttribute</c>.</para>
    /// </summary>
    public bool BestFitMapping = DefaultPInvokeAttribute.BestFitMapping;

    /// <summary>
    /// <para>Indicates that the HRESULT or retval return value of the method is preserved. This preserved HRESULT allows a client (possibly through a proxy/stub architecture) to chain error objects.</para>
    /// <para>The default value is taken from <c>DllImportAttribute</c>.</para>
    /// </summary>
    public bool PreserveSig = DefaultPInvokeAttribute.PreserveSig;

    /// <summary>
    /// <para>Indicates whether an exception is thrown on an unmappable Unicode character that is converted to an ANSI character.</para>
    /// <para>The default value is taken from <c>DllImportAttribute</c>.</para>
    /// </summary>
    public bool ThrowOnUnmappableChar = DefaultPInvokeAttribute.ThrowOnUnmappableChar;
}

/// <summary>
/// Identify the native type of the field or parameter to marshal to unmanaged code.
/// </summary>
/// <param name="n">The information about the native type of the field or parameter.</param>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue,
                AllowMultiple = false,
                Inherited     = false)]
public class NativeTypeAttribute(string n) : Attribute
{
    /// <summary>
    /// The information about the native type of the field or parameter.
    /// </summary>
    public string NativeTypeName = n;
}

/// <summary>
/// Identifies the library from where the members of the interface are defined.
/// </summary>
/// <param name="path">The file path of the library.</param>
/// <param name="systemInclude">Whether it needs the include of a system header.</param>
[AttributeUsage(AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
public class NativeIncludeAttribute(string path, bool systemInclude = false) : Attribute
{
    /// <summary>
    /// The file path of the library.
    /// </summary>
    public string FilePath = path;

    /// <summary>
    /// Whether it needs the include of a system header.
    /// </summary>
    public bool SystemInclude = systemInclude;
}

/// <summary>
/// Provide the method <see cref="CreateDelegate{T}"/> which can turn a method information represented as <see cref="DllImportAttribute"/> into a delegate instance.
/// </summary>
public static class DelegateHelper
{
    /// <summary>
    /// One run-only dynamic module holds every generated wrapper type for the life of the process.
    /// Types in it cannot be saved or unloaded.
    /// </summary>
    private static readonly ModuleBuilder _moduleBuilder = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("DelegateHelperInternalAssembly"),
                                                                                                 AssemblyBuilderAccess.Run)
                                                                          .DefineDynamicModule("DelegateHelperInternalModule");

    /// <summary>
    /// Create a delegate instance from the method information represented as <see cref="DllImportAttribute"/>.
    /// </summary>
    /// <typeparam name="T">Type of the delegate variable</typeparam>
    /// <param name="dllImportAttribute">The method information in a <see cref="DllImportAttribute"/> instance.</param>
    /// <param name="newDelegate">The output delegate instance.</param>
    /// <param name="dllImportSearchPath">Chooses whether the DLL is searched for in the application directory, the system directory, or both.</param>
    public static void CreateDelegate<T>(DllImportAttribute  dllImportAttribute,
                                         out T               newDelegate,
                                         DllImportSearchPath dllImportSearchPath = DllImportSearchPath.System32) where T : class
    {
        // Wrappers are cached per pair of import settings and delegate type. A different delegate
        // signature for the same entry point therefore gets its own type.
        var key = (dllImportAttribute, typeof(T));

        Type generatedType;
        lock (_wrapperTypes)
        {
            if (!_wrapperTypes.TryGetValue(key, out generatedType!))
            {
                generatedType = CreateWrapperType(typeof(T), dllImportAttribute, dllImportSearchPath);
                _wrapperTypes.Add(key, generatedType);
            }
        }

        // Binds to the static P/Invoke method that CreateWrapperType named after the entry point,
        // so the delegate and that method must share one signature. A T that is not a delegate
        // type makes this throw.
        newDelegate = Delegate.CreateDelegate(typeof(T), generatedType, dllImportAttribute.EntryPoint) as T;
    }

    private static readonly IDictionary<(DllImportAttribute, Type), Type> _wrapperTypes = new Dictionary<(DllImportAttribute, Type), Type>();

    /// <summary>
    /// Emits a type with one static P/Invoke method whose name, return type and parameters copy the
    /// delegate's Invoke method. It then carries over MarshalAs, In and Out from the return value
    /// and parameters.
    /// </summary>
    private static Type CreateWrapperType(Type delegateType, DllImportAttribute dllImportAttribute, DllImportSearchPath dllImportSearchPath)
    {
        // The count only grows as types are added, so each wrapper gets a distinct name; e.g. the
        // third one is DelegateHelperInternalWrapperType2.
        var dynamicType = _moduleBuilder.DefineType("DelegateHelperInternalWrapperType" + _wrapperTypes.Count);
        var method = delegateType.GetMethod("Invoke");
        var parameters = method.GetParameters();

        // System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute only supports specifying search paths at assembly and method level, so I will apply it to the method
        Type[] parameterTypes = [.. parameters.Select((pInfo) => pInfo.ParameterType)];
        // The method is named after the entry point, which is how CreateDelegate finds it. It
        // imports from the DLL name held in Value.
        var methodBuilder = dynamicType.DefineMethod(dllImportAttribute.EntryPoint,
                                                     MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static | MethodAttributes.PinvokeImpl,
                                                     CallingConventions.Standard,
                                                     method.ReturnType,
                                                     parameterTypes);
        var importType = typeof(DllImportAttribute);
        FieldInfo[] importFields = [importType.GetField(nameof(DllImportAttribute.EntryPoint))!,
                                    importType.GetField(nameof(DllImportAttribute.CallingConvention))!,
                                    importType.GetField(nameof(DllImportAttribute.CharSet))!,
                                    importType.GetField(nameof(DllImportAttribute.SetLastError))!,
                                    importType.GetField(nameof(DllImportAttribute.ExactSpelling))!,
                                    importType.GetField(nameof(DllImportAttribute.BestFitMapping))!,
                                    importType.GetField(nameof(DllImportAttribute.ThrowOnUnmappableChar))!,
                                    importType.GetField(nameof(DllImportAttribute.PreserveSig))!];
        object[] importValues = [dllImportAttribute.EntryPoint,
                                 dllImportAttribute.CallingConvention,
                                 dllImportAttribute.CharSet,
                                 dllImportAttribute.SetLastError,
                                 dllImportAttribute.ExactSpelling,
                                 dllImportAttribute.BestFitMapping,
                                 dllImportAttribute.ThrowOnUnmappableChar,
                                 dllImportAttribute.PreserveSig];
        methodBuilder.SetCustomAttribute(new CustomAttributeBuilder(importType.GetConstructor([typeof(string)])!,
                                                                    [dllImportAttribute.Value],
                                                                    importFields,
                                                                    importValues));
        methodBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(DefaultDllImportSearchPathsAttribute).GetConstructor([typeof(DllImportSearchPath)]),
                                                                    [dllImportSearchPath]));

        // deal with MarshalAs attribute of the return type
        (string, CustomAttributeBuilder)[] injectAttributes = [.. method.ReturnParameter.GetCustomAttributes()
                                                                        .Select((attr) => (attr.GetType().Name, CustomAttributeFromAttribute(attr)))
                                                                        .Where((i) => i.Item2 is not null)];

        // Position 0 is the return value. It is defined only when there is marshaling info to
        // attach.
        if (injectAttributes.Length > 0)
        {
            var builder = methodBuilder.DefineParameter(0, ParameterAttributes.Retval | ParameterAttributes.HasFieldMarshal, null);
            foreach (var (name, attrBuilder) in injectAttributes)
            {
                Console.WriteLine(dllImportAttribute.EntryPoint + ": " + $"inject {name} to return value");
                builder.SetCustomAttribute(attrBuilder);
            }
        }

        // pass on the marshaling info of parameters
        methodBuilder.SetParameters(parameterTypes);
        parameters.ForEach((p) =>
        {
            // Positions are shifted by one because position 0 is the return value. Copying
            // Attributes keeps the In, Out and optional flags.
            var builder = methodBuilder.DefineParameter(p.Position + 1, p.Attributes, p.Name);
            injectAttributes = [.. parameters[p.Position].GetCustomAttributes()
                                                         .Select((attr) => (attr.GetType().Name, CustomAttributeFromAttribute(attr)))
                                                         .Where((i) => i.Item2 is not null)];

            foreach (var (name, attrBuilder) in injectAttributes)
            {
                Console.WriteLine($"{dllImportAttribute.EntryPoint}, {p.Name}: " + $"inject {name} to parameter");
                builder.SetCustomAttribute(attrBuilder);
            }
        });

        // Without PreserveSig in the implementation flags, a failing HRESULT return is turned into
        // an exception instead of being returned.
        if (dllImportAttribute.PreserveSig)
            methodBuilder.SetImplementationFlags(MethodImplAttributes.PreserveSig);

        return dynamicType.CreateType();
    }

    /// <summary>
    /// Only MarshalAs, In and Out are copied, and for MarshalAs only its UnmanagedType value;
    /// fields such as SizeConst are not carried. Any other attribute yields null for the caller to
    /// filter out.
    /// </summary>
    internal static CustomAttributeBuilder CustomAttributeFromAttribute(Attribute attribute)
    {
        return attribute switch
        {
            MarshalAsAttribute marshalAs => new CustomAttributeBuilder(typeof(MarshalAsAttribute).GetConstructor([typeof(UnmanagedType)]), [marshalAs.Value]),
            InAttribute                  => new CustomAttributeBuilder(typeof(InAttribute).GetConstructor([]),                             []),
            OutAttribute                 => new CustomAttributeBuilder(typeof(OutAttribute).GetConstructor([]),                            []),
            _                            => null
        };
    }
}

/// <summary>
/// Provide the common functionality for inheritance to static library or shared library.
/// </summary>
public abstract class BaseNativeLibrary
{
    #region Setup

    private string _dllName;
    private DllImportSearchPath _searchPath;
    private IDtpLog _log;

    /// <summary>
    /// Static so every library sharing one logger registers the same delegate instances. Holding
    /// them here also keeps them reachable; native code needs this because a collected delegate
    /// leaves its function pointer dangling.
    /// </summary>
    private static readonly Dictionary<IDtpLog, LoggerDelegateSet> _loggerSetMap = [];

    private record LoggerDelegateSet(NativeLoggerDelegate InfoLogger,
                                     NativeLoggerDelegate ErrorLogger,
                                     NativeLoggerDelegate DebugLogger,
                                     NativeLoggerDelegate TraceLogger,
                                     NativeLoggerDelegate FatalLogger);

    /// <summary>
    /// Use the derived class to resolve delegates for all the <c>NativeMethodAttribute</c> instances defined in the interface.
    /// </summary>
    protected abstract void InitializeInvoker();
    /// <summary>
    /// U1 reads the result as a one-byte C bool. The default bool marshaling expects a four-byte
    /// value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool IsLoggerSetDelegate();
    /// <summary>
    /// Passes the delegate to native code as a function pointer that receives the log text.
    /// </summary>
    private delegate void SetLoggerDelegate([In][MarshalAs(UnmanagedType.FunctionPtr)] NativeLoggerDelegate log);

    /// <summary>
    /// Create the invocable delegate of the function represented by the argument <c>attr[NativeMethodAttribute]</c>.
    /// </summary>
    /// <typeparam name="T">Type of the delegate instance used to invoke the native function.</typeparam>
    /// <param name="attr"><c>NativeMethodAttribute</c>, which represents a native method defined in an interface.</param>
    /// <param name="delegate">The resolved delegate instance.</param>
    protected void ResolveDelegate<T>(NativeMethodAttribute attr, out T @delegate) where T : class
    {
        // A new DllImportAttribute is built on every call. Reuse of an already generated wrapper
        // rests on DelegateHelper's cache lookup.
        DelegateHelper.CreateDelegate(new DllImportAttribute(_dllName)
                                      {
                                          EntryPoint         = attr.EntryPoint,
                                          CharSet            = attr.CharSet,
                                          SetLastError       = attr.SetLastError,
                                          ExactSpelling      = attr.ExactSpelling,
                                          CallingConvention  = attr.CallingConvention,
                                          BestFitMapping     = attr.BestFitMapping,
                                          PreserveSig        = attr.PreserveSig,
                                          ThrowOnUnmappableChar = attr.ThrowOnUnmappableChar
                                      },
                                      out @delegate,
                                      _searchPath);
    }

    /// <summary>
    /// Object.ToString without an override yields the type's full name, so such values are written
    /// as JSON instead. Null is shown as the word null.
    /// </summary>
    private string ValueToString(object? value)
    {
        if (value is null) return "null";
        string text = value.ToString()!;
        return text == value.GetType().FullName ? JsonConvert.SerializeObject(value) : text;
    }

    /// <summary>
    /// Packs pairs of up to 40 characters onto indented lines, starting a new line once the next
    /// pair would take it past 80. Longer pairs follow, one per line, so short pairs come first
    /// whatever the argument order.
    /// </summary>
    private StringBuilder BuildParameterString(StringBuilder sb, (string, object?)[] parameters)
    {
        List<string> pairs    = [.. parameters.Select((param) => param.Item1 + " = " + ValueToString(param.Item2))];
        string       lineSep  = Environment.NewLine + "  ";
        var          line     = new StringBuilder();
        int          maxShortPair = 40;

        sb = pairs.Where((p) => p.Length <= maxShortPair).Aggregate(sb, (b, pair) =>
        {
            // The two-character separator is not counted. A 50-character line plus a 30-character
            // pair gives 80, which is not over the limit, so the line grows to 82.
            if (line.Length + pair.Length > 80)
            {
                b.AppendLine(lineSep + line);
                line.Clear();
            }

            line.Append(line.Length > 0 ? ", " + pair : pair);
            return b;
        });

        // Flushes the last partly filled line.
        if (line.Length > 0) sb.Append(lineSep + line);

        sb = pairs.Where((p) => p.Length > maxShortPair).Aggregate(sb, (i, pair) => i.Append(lineSep + pair));

        return sb;
    }

    /// <summary>
    /// Generate and log the calling information.
    /// </summary>
    /// <param name="signature">The full signature of the method.</param>
    /// <param name="parameters">The arguments passed to invoking the native method represented by the interface.</param>
    protected void LogCallingInfo(string signature, params (string, object?)[] parameters)
    {
        // GetType gives the derived library class, so the log shows its name rather than the base
        // class.
        var sb = new StringBuilder("Calling " + GetType().Name + "." + signature);
        if (parameters.Length > 0)
        {
            sb.Append(":");
            // The builder is appended to in place, so the returned reference is not needed.
            BuildParameterString(sb, parameters);
        }

        _log.Debug(sb.ToString());
    }

    /// <summary>
    /// Generate and log the returning information.
    /// </summary>
    /// <param name="signature">The full signature of the method.</param>
    /// <param name="parameters">The arguments passed to invoking the native method represented by the interface.</param>
    protected void LogReturnInfo(string signature, params (string, object?)[] parameters)
    {
        var sb = new StringBuilder("Return from calling " + GetType().Name + "." + signature);
        if (parameters.Length > 0)
        {
            sb.Append(":");
            BuildParameterString(sb, parameters);
        }

        _log.Debug(sb.ToString());
    }

    /// <summary>
    /// For each log level, registers a managed callback through the DLL's Set...Logger export.
    /// Unless replaceOldLoggers is set, a level the DLL reports as already set is left alone.
    /// </summary>
    private void NativeLoggerSetup(bool replaceOldLoggers)
    {
        LoggerDelegateSet delegates;
        // The lookup and insert happen under one lock, so two libraries created at once with the
        // same logger end up sharing one delegate set.
        lock (_loggerSetMap)
        {
            if (!_loggerSetMap.TryGetValue(_log, out delegates!))
            {
                delegates = new LoggerDelegateSet(msg => _log.Info(msg),
                                                  msg => _log.Error(msg),
                                                  msg => _log.Debug(msg),
                                                  msg => _log.Trace(msg),
                                                  msg => _log.Fatal(msg));
                _loggerSetMap.Add(_log, delegates);
            }
        }

        List<(string? funcName, string checkName, NativeLoggerDelegate logger)> setLoggerMethods =
        [
        ("SetInfoLogger", "IsInfoLoggerSet", delegates.InfoLogger), ("SetErrorLogger", "IsErrorLoggerSet", delegates.ErrorLogger),
        ("SetDebugLogger", "IsDebugLoggerSet", delegates.DebugLogger), ("SetTraceLogger", "IsTraceLoggerSet", delegates.TraceLogger),
        ("SetFatalLogger", "IsFatalLoggerSet", delegates.FatalLogger)];

        // Logger exports are resolved as Cdecl with ANSI strings, matching the const char*
        // callback in the expected prototype.
        var attr = new NativeMethodAttribute { CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl };
        foreach ((string? funcName, string checkName, NativeLoggerDelegate logger) in setLoggerMethods)
        {
            // Declared outside the try so the handlers can name the entry point and C prototype
            // that failed.
            string? entryPointName = null, signature=null;
            try
            {
                if (!replaceOldLoggers)
                {
                    entryPointName = checkName;
                    // The attribute instance is reused across iterations; only EntryPoint changes
                    // between calls.
                    attr.EntryPoint = entryPointName;
                    signature = "bool " + entryPointName + "()";
                    ResolveDelegate(attr, out IsLoggerSetDelegate? checkFunc);
                    if (checkFunc!())
                    {
                        _log.Trace("not calling " + funcName + "() because it was already called");
                        continue;
                    }
                }

                entryPointName = funcName;
                attr.EntryPoint = entryPointName;
                signature = "void " + entryPointName + "(void (*log)(const char*))";
                ResolveDelegate(attr, out SetLoggerDelegate? setLogger);
                _log.Trace("calling " + funcName + "()");
                setLogger!(logger);
            }
            catch (EntryPointNotFoundException ex)
            {
                // A missing export only skips this level, and the loop goes on with the rest.
                _log.Error(ex.Message);
                _log.Error(_dllName + " should implement and export C function: " + signature);
            }
            catch (DllNotFoundException ex)
            {
                // A missing DLL is logged and rethrown, which aborts the constructor before
                // InitializeInvoker runs.
                _log.Fatal(ex.Message ?? "");
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and the next level is still tried.
                _log.Error($"caught exception to invoke the native function '{entryPointName}' in {_dllName}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Provide the minimal initialization: calling all the delegate-resolving methods.
    /// </summary>
    /// <param name="log"><c>Torritix.TechHub.Sdk.Common.Utilities.Logging.<see cref="IDtpLog"/></c> instance.</param>
    /// <param name="dllName">The DLL name of the library.</param>
    /// <param name="searchPath">Chooses whether the DLL is searched for in the application directory, the system directory, or both.</param>
    /// <param name="replaceOldLoggers"><c>true</c> - to indicate the delegates the default logger redirects log outputs to should be replaced</param>
    protected BaseNativeLibrary(IDtpLog log, string dllName, DllImportSearchPath searchPath, bool replaceOldLoggers)
    {
        // Set before NativeLoggerSetup, which resolves exports through _dllName and _searchPath
        // and logs through _log.
        _dllName    = dllName;
        _searchPath = searchPath;
        _log        = log;

        NativeLoggerSetup(replaceOldLoggers);

        // Runs from the base constructor, so it executes before the derived constructor's body.
        // Overrides cannot rely on state that body sets.
        InitializeInvoker();
    }

    #endregion
}
