using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary>
/// Provides base class to inherit from for the analytics method registration.
/// </summary>
/// <typeparam name="TMetadata"></typeparam>
public abstract class BaseAnalyticsMethodRegistration<TMetadata> : DebugExProperty
    where TMetadata : IDatatypeMetadata, IDependencyRules
{
    /// <summary>
    /// The log.
    /// </summary>
    protected readonly IDtpLog _log;

    /// <summary>
    /// Validates the return type of an analytics method.
    /// </summary>
    /// <param name="returnType"> The return type of the method. </param>
    /// <param name="datatypeType"> The datatype type returned by the method. </param>
    /// <returns> True, if the return type is valid, false otherwise. </returns>
    protected abstract bool ValidateReturnType(Type returnType, out Type datatypeType);

    /// <summary>
    /// Validates the parameters of an analytics method.
    /// </summary>
    /// <param name="parameters"> The parameters of the method. </param>
    /// <param name="metadata"> The metadata. </param>
    /// <param name="dependenciesType"> The type holding the dependencies. </param>
    /// <param name="missingParameters"> The missing parameters. </param>
    /// <returns> True, if the parameters are valid, false otherwise. </returns>
    protected abstract bool ValidateMethodArguments(ParameterInfo[] parameters, TMetadata metadata,
        out Type dependenciesType, out List<string> missingParameters);

    /// <summary>
    /// The datatype metadata map used to map datatype id to instance of the metadata for the analytics methods; this
    /// method should be 1:1 with the method map in that there is a metadata object for each registered analytics
    /// method.
    /// </summary>
    protected readonly Dictionary<DatatypeId, TMetadata> DatatypeMetadata = [];

    /// <summary>
    /// The method map associating datatype ids with methods; this method map is intended to be used for generation
    /// of samples for analytics methods, to contain an association between datatype ids and the analytics methods
    /// that are used to generate KPI and actionable events.
    /// </summary>
    protected readonly Dictionary<DatatypeId, MethodInfo> MethodMap = [];

    /// <summary>
    /// The transformers dictionary.
    /// </summary>
    protected readonly Dictionary<Type, MethodInfo> Transformers = [];

    /// <summary>
    /// The parameter constructor dictionary.
    /// </summary>
    protected readonly Dictionary<DatatypeId, ConstructorInfo> ParametersConstructors = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseAnalyticsMethodRegistration{TMetadata}"/> class.
    /// </summary>
    /// <param name="logId"> Provides the fully qualified class name of the inheritor (for use in logging). </param>
    protected BaseAnalyticsMethodRegistration(string logId) => _log = DtpLog.Create(logId);

    /// <summary>
    /// Find methods marked with the provided generic <see cref="Attribute"/> , in the class from which this method is
    /// called.
    /// It is important to note these methods must return a
    /// <see cref="DatatypeItem"/> (protobuffer) and be `public static`.
    /// It is expected that the class in which these <see cref="MethodInfo"/>
    /// that are found will also inherit from IDatatypeMetadata.  The class that inherits from IDatatypeMetadata will
    /// be used to gather metadata about the class and subsequent datatype.
    /// If there are  build errors or dependencies that cannot be resolved, the constructor will throw an exception.
    /// </summary>
    /// <typeparam name="TMethodAttribute"> The type of attribute marking the methods. </typeparam>
    /// <param name="ownerGuid"> The identifier of the instance of the DLL file from which this process is being
    /// run. </param>
    /// <param name="ownerVersion">  The version of the DLL file from which this process is being run. </param>
    protected void FindAndRegisterMethods<TMethodAttribute>(Guid ownerGuid, Version ownerVersion)
        where TMethodAttribute : Attribute
    {
        ConstructorInfo? GetDependencyConstructor(Type parametersType, TMetadata metadata)
        {
            List<Type> dependencyArgs = [];
            // Distinct makes each dependency type appear only once in the constructor signature,
            // even when several rules name it. The error text at 134 is built from the rules
            // without Distinct, so it can list a type more than once.
            foreach (var dependencyType in metadata
                .DependencyRules.Select(ct => ct.DatatypeType).Distinct())
            {
                if (IsAssignableTo<TMethodAttribute, CollectionDatatypeMetadata>(dependencyType))
                {
                    // For a collection dependency X the expected constructor parameter is
                    // IEnumerable<CollectionSample<X>>. The parameter order follows the first
                    // occurrence of each type in DependencyRules.
                    dependencyArgs.Add(typeof(IEnumerable<>)
                        .MakeGenericType(
                            typeof(CollectionSample<>)
                                .MakeGenericType(typeof(TMetadata), dependencyType)));
                }
                else if (IsAssignableTo<TMethodAttribute, AnalysisDatatypeMetadata>(dependencyType))
                {
                    dependencyArgs.Add(typeof(IEnumerable<>)
                        .MakeGenericType(
                            typeof(AnalysisSample<>)
                                .MakeGenericType(typeof(TMetadata), dependencyType)));
                }
                else
                {
                    throw new InvalidOperationException(
                        $"Unable to resolve {dependencyType.Name} to one of {nameof(IMetadataProvider<CollectionDatatypeMetadata>)} " +
                        $"or {nameof(IMetadataProvider<AnalysisDatatypeMetadata>)}");
                }
            }

            // GetConstructor looks only for public instance constructors whose parameter types
            // match exactly and in this order; a null result is turned into an exception so that
            // the check at 210 cannot be reached through this path.
            var result = parametersType.GetConstructor(dependencyArgs.ToArray());
            if (result == null)
            {
                throw new DtpException(
                    $"The constructor for {parametersType.Name} did not match the dependencies list " +
                    $"{string.Join(", ", metadata.DependencyRules.Select(d => "IEnumerable<Sample<" + d.DatatypeType.Name + ">>"))}");
            }
            return result;
        }

        void CreateTransformers(TMetadata originalMetadata, MethodInfo collectionTransformerMethod,
            MethodInfo analysisTransformerMethod)
        {
            foreach (var dependencyType in originalMetadata.DependencyRules.Select(d => d.DatatypeType))
            {
                // Transformers are keyed by the dependency type rather than by the datatype id, so
                // several analytics methods that share a dependency reuse one converter built the
                // first time that type is seen.
                if (Transformers.ContainsKey(dependencyType))
                {
                    continue;
                }
                // The collection check is tried before the analysis check, so a type that provides
                // both kinds of metadata always gets the collection converter.
                if (IsAssignableTo<TMethodAttribute, CollectionDatatypeMetadata>(dependencyType))
                {
                    // The open generic converter is closed over the dependency type, for example
                    // ConvertCollectionSamples<X> for a dependency X. MakeGenericMethod throws
                    // ArgumentException if X does not meet the converter's constraints (class,
                    // IMessage<X>, parameterless constructor); that exception is not caught by the
                    // per-method filter.
                    Transformers.Add(dependencyType, collectionTransformerMethod.MakeGenericMethod(dependencyType));
                }
                else if (IsAssignableTo<TMethodAttribute, AnalysisDatatypeMetadata>(dependencyType))
                {
                    Transformers.Add(dependencyType, analysisTransformerMethod.MakeGenericMethod(dependencyType));
                }
                else
                {
                    throw new InvalidOperationException($"Cannot resolve dependencyType {dependencyType.Name} to " +
                        $"one of{nameof(IMetadataProvider<CollectionDatatypeMetadata>)} or" +
                        $" or {nameof(IMetadataProvider<AnalysisDatatypeMetadata>)}");
                }
            }
        }

        //
        // Enumerate the methods that have the provided custom attribute.
        //
        var type = GetType();
        // Only methods on the runtime type are searched, so the markers have to be on the derived
        // plugin class that calls this method.
        foreach (var lmi in type.GetMethodsWithAttribute<TMethodAttribute>())
        {
            // Each marked method is registered independently: a DtpException or
            // NotImplementedException is logged and the loop moves on to the next method, so one
            // bad method does not block the others. Any other exception type escapes and ends
            // registration for the remaining methods.
            try
            {
                if (!ValidateReturnType(lmi.ReturnType, out var datatypeType))
                {
                    throw new DtpException($"Incorrect usage of return type {lmi.ReturnType} on method {lmi.Name}. " +
                        $"The method does not return a valid List of DatatypeItem.");
                }
                // The Activator call needs a public parameterless constructor on the datatype
                // type, and the cast throws InvalidCastException when that type does not provide
                // TMetadata metadata; neither exception matches the filter below, so such a
                // failure stops the whole registration loop instead of being logged.
                var m = ((IMetadataProvider<TMetadata>)Activator.CreateInstance(datatypeType)!).Metadata;
                //
                // If these conditions of the method are not true, something is quite wrong with the class hierarchy
                // of the plugin, and this should catch it before too many resources are wasted.
                //
                if (!ValidateMethodArguments(lmi.GetParameters(), m,
                    out var parametersType, out var missingParameters))
                {
                    throw new DtpException($"Incorrect parameter list on method {lmi.Name}. " +
                        $"The method does not have parameter {string.Join(", ", missingParameters)}");
                }
                // Duplicate checks run before any transformer or constructor is recorded for this
                // datatype, so a rejected duplicate adds nothing to those maps.
                if (DatatypeMetadata.ContainsKey(m.DatatypeId))
                {
                    throw new DtpException("There are multiple metadata definitions for datatype '" +
                        datatypeType.Name + "'...");
                }
                if (MethodMap.ContainsKey(m.DatatypeId))
                {
                    throw new DtpException("There are multiple analytics methods defined for datatype '" +
                        datatypeType.Name + "'...");
                }

                // Both converter lookups depend on the private method names staying as they are;
                // if a name changes, GetMethod returns null and the null-forgiving operator hides
                // that until MakeGenericMethod is called.
                var collectionTransformerMethod = typeof(BaseAnalyticsMethodRegistration<TMetadata>)
                    .GetMethod(nameof(ConvertCollectionSamples), BindingFlags.Instance | BindingFlags.NonPublic);

                var analysisTransformerMethod = typeof(BaseAnalyticsMethodRegistration<TMetadata>)
                    .GetMethod(nameof(ConvertAnalysisSamples), BindingFlags.Instance | BindingFlags.NonPublic);

                CreateTransformers(m, collectionTransformerMethod!, analysisTransformerMethod!);
                var constructor = GetDependencyConstructor(parametersType, m);
                if (constructor == null)
                {
                    throw new DtpException(
                        $"The constructor for {parametersType.Name} did not match the dependencies list " +
                        $"{string.Join(", ", m.DependencyRules.Select(d => "IEnumerable<Sample<" + d.DatatypeType.Name + ">>"))}");
                }
                // TryAdd never overwrites, so the first constructor found for a datatype id stays
                // in place; the duplicate checks above are meant to prevent a second one from
                // reaching this point.
                ParametersConstructors.TryAdd(m.DatatypeId, constructor);
                // Owner identity is written onto the metadata instance only after every check has
                // passed, so a method rejected above leaves no owner-stamped metadata behind.
                m.PluginId = ownerGuid;
                m.PluginVersion = ownerVersion;
                RegisterDatatypeMetadata(datatypeType, m, lmi);
            }
            catch (Exception ex) when (ex is DtpException || ex is NotImplementedException)
            {
                // Only the message is logged; the stack trace is dropped, and the log call is
                // skipped when no log was created.
                string msg = type.Name + ": Error building metadata and routing information: " + ex.Message;
                _log?.Error(msg);
            }
        }
    }

    /// <summary>
    /// Registers the metadata and the analytics method for a datatype.
    /// </summary>
    /// <param name="datatypeType"> The datatype type. </param>
    /// <param name="metadata"> The metadata. </param>
    /// <param name="methodInfo"> Information describing the method. </param>
    private void RegisterDatatypeMetadata(Type datatypeType, TMetadata metadata, MethodInfo methodInfo)
    {
        try
        {
            // Both maps are keyed by the same datatype id and must stay one-to-one. If the second
            // Add fails, the first entry is removed again so that metadata is never left without a
            // method.
            DatatypeMetadata.Add(metadata.DatatypeId, metadata);
            MethodMap.Add(metadata.DatatypeId, methodInfo);
        }
        catch (ArgumentException)
        {
            // Remove also runs when the first Add itself failed because the key already existed,
            // which removes the metadata that was registered earlier under that id.
            DatatypeMetadata.Remove(metadata.DatatypeId);
            throw new DtpException($"Datatype metadata for type {datatypeType} cannot be registered.");
        }
    }

    /// <summary>
    /// Converts the collection samples.
    /// </summary>
    /// <typeparam name="T"> The generic type. </typeparam>
    /// <param name="samples"> The samples. </param>
    /// <returns> An enumerator that allows foreach to be used to process convert collection samples in this
    /// collection. </returns>
    private IEnumerable<CollectionSample<T>> ConvertCollectionSamples<T>(IEnumerable<SampleData> samples)
        where T : class, IMetadataProvider<CollectionDatatypeMetadata>, IMessage<T>, new()
        => !samples.Any()
            ? []
            : samples.Select(s => new CollectionSample<T>(
                ((object?)s.Data as ICollectionDatatypeItem)!,
                s.Flag));

    /// <summary>
    /// Converts the analysis samples.
    /// </summary>
    /// <typeparam name="T"> The generic type. </typeparam>
    /// <param name="samples"> The samples. </param>
    /// <returns> An enumerator that allows foreach to be used to process convert analysis samples in this
    /// collection. </returns>
    private IEnumerable<AnalysisSample<T>> ConvertAnalysisSamples<T>(IEnumerable<SampleData> samples)
        where T : class, IMetadataProvider<AnalysisDatatypeMetadata>, IMessage<T>, new()
        => !samples.Any()
            ? []
            : samples.Select(s => new AnalysisSample<T>(
                ((object?)s.Data as IAnalysisDatatypeItem)!,
                s.Flag));

    /// <summary>
    /// Is a queried datatype assignable to the Analytics method type.
    /// </summary>
    /// <typeparam name="TMethodAttribute"> The type of attribute marking the methods. </typeparam>
    /// <typeparam name="T"> The datatype it is being checked against. </typeparam>
    /// <param name="t"> The datatype </param>
    internal static bool IsAssignableTo<TMethodAttribute, T>(Type t) where TMethodAttribute : Attribute
    => t.IsAssignableTo(typeof(IMetadataProvider<T>));

    /// <summary>
    /// Provide an abstract class definition for a collection sample, that implement the updated analytics method
    /// parameters API.
    /// </summary>
    /// <typeparam name="T"> The type of the parent class. </typeparam>
    public class CollectionSample<T> : BaseSample<T>
        where T : class?, IMessage<T>, new()
    {
        /// <summary>
        /// Gets the Interval.
        /// </summary>
        public TimeSpan? Interval { get; private init; }

        /// <summary>
        /// Gets the collectionId.
        /// </summary>
        public CollectionId CollectionId { get; private init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionSample" /> class.
        /// </summary>
        /// <param name="data"> The data. </param>
        /// <param name="flag"> The flag. </param>
        public CollectionSample(ICollectionDatatypeItem data, RetrievalOptions flag)
            : base(data, flag)
        {
            // Collection samples carry an interval and collection id in addition to the base
            // fields, while analysis samples carry a time range instead.
            Interval = data.Interval;
            CollectionId = data.CollectionId;
        }
    }

    /// <summary>
    /// Provide an abstract class definition for an analysis sample, that implement the updated analytics method
    /// parameters API.
    /// </summary>
    /// <typeparam name="T"> The type of the sample. </typeparam>
    public class AnalysisSample<T> : BaseSample<T>
        where T : class?, IMessage<T>, new()
    {
        /// <summary>
        /// Gets the fromTime.
        /// </summary>
        public DateTimeOffset FromTime { get; private init; }

        /// <summary>
        /// Gets the toTime.
        /// </summary>
        public DateTimeOffset ToTime { get; private init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisSample" /> class.
        /// </summary>
        /// <param name="data"> The data. </param>
        /// <param name="flag"> The flag </param>
        public AnalysisSample(IAnalysisDatatypeItem data, RetrievalOptions flag)
            : base(data, flag)
        {
            FromTime = data.FromTime;
            ToTime = data.ToTime;
        }
    }

    /// <summary>
    /// Search for the use of attribute  and provide routing logic to ensure that the correct sample is routed to the
    /// appropriate method.
    /// </summary>
    /// <typeparam name="T"> Name of datatype to associated with  datatypeid in method attribute. </typeparam>
    public abstract class BaseSample<T> where T : class?, IMessage<T>, new()
    {
        /// <summary>
        /// Gets the data .
        /// </summary>
        public T Data { get; private init; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public ItemId ItemId { get; private init; }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        public DateTimeOffset Timestamp { get; private init; }

        /// <summary>
        /// Gets the recommendation.
        /// </summary>
        public RetrievalOptions Flag { get; private init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSample{T}"/> class.
        /// </summary>
        /// <param name="data"> The data. </param>
        /// <param name="flag"> The flag. </param>
        public BaseSample(IDatatypeItem data, RetrievalOptions flag)
        {
            // The stored bytes are parsed with the Protobuf message type T, which needs T to be a
            // message with a parameterless constructor, as the class constraint requires.
            Data = data.SerializedBlob.Deserialize<T>();
            ItemId = data.ItemId;
            Timestamp = data.Timestamp;
            Flag = flag;
        }
    }
}
