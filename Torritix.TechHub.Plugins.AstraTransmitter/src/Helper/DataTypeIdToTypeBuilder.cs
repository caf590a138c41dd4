/*
 * Builds, on first use, a map from datatype id to .NET type by scanning the public types of the
 * assemblies that hold the reference message types. It keeps only the types that provide the
 * requested kind of metadata. Each kept type is instantiated through its parameterless constructor
 * to read its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.TransmissionDatatypes;
using Google.Protobuf;

namespace Torritix.TechHub.Plugins.Helper
{
    internal class DataTypeIdToTypeBuilder
    {
        /// <summary>
        /// Lazy defers the reflection scan to the first read; a repeated id within one scan or
        /// across the four scans makes ToDictionary throw.
        /// </summary>
        private static readonly Lazy<Dictionary<Guid, Type>> _dataTypeIdToTypeCollection = new(() =>
             LoadDataTypes(GetAllDatatypes<CableStatusChangeAlert, AlertDatatypeMetadata>())
            .Concat(LoadDataTypes(GetAllDatatypes<PlatinumEvent, CollectionDatatypeMetadata>()))
            .Concat(LoadDataTypes(GetAllDatatypes<CableStatusChangeAlert, AnalysisDatatypeMetadata>()))
            .Concat(LoadDataTypes(GetAllDatatypes<SystemInformation, CollectionDatatypeMetadata>()))
            .ToDictionary(x => x.Key, x => x.Value));

        public static IReadOnlyDictionary<Guid, Type> DataTypeIdToTypeCollection => _dataTypeIdToTypeCollection.Value;

        private static Dictionary<Guid, Type> LoadDataTypes(IEnumerable<Type> allDataType)
        {
            // DatatypeId.Value throws if a type's metadata carries no id.
            return allDataType.ToDictionary(t => GetMetadata(t).DatatypeId.Value, t => t);
        }

        private static IEnumerable<Type> GetAllDatatypes<TReferenceDatatype, TMetadata>()
            where TReferenceDatatype : class, IMessage<TReferenceDatatype>, new()
            where TMetadata : class, IDatatypeMetadata
        {
            return Assembly.GetAssembly(typeof(TReferenceDatatype))
                .GetExportedTypes()
                .Where(type => type.IsAssignableTo(typeof(IMetadataProvider<TMetadata>)));
        }

        private static IDatatypeMetadata GetMetadata(Type type)
        {
            // A type without a public parameterless constructor throws here.
            return ((IMetadataProvider<IDatatypeMetadata>)Activator.CreateInstance(type)).Metadata;
        }
    }
}
