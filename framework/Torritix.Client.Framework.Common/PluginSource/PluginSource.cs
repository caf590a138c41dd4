using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Client.Framework.Common.PluginSource
{
    /// <summary>
    /// Where a host finds the assemblies of plugins of one kind.
    /// </summary>
    public interface IPluginSource
    {
        Type PluginType { get; }

        IEnumerable<FileInfo> Assemblies { get; }
    }

    public abstract class PluginSource<T> : IPluginSource
    {
        protected PluginSource(ILog log, Type pluginType)
        {
            Log = log;
            PluginType = pluginType;
        }

        protected ILog Log { get; }

        public Type PluginType { get; }

        public IEnumerable<FileInfo> Assemblies => GetAssemblies() ?? Enumerable.Empty<FileInfo>();

        protected abstract IEnumerable<FileInfo> GetAssemblies();
    }

    /// <summary>
    /// Builds the plugin sources of the directories (and their file wildcards) it is given.
    /// </summary>
    public class PluginSourcesBuilder<T>
    {
        private readonly List<IPluginSource> _sources = new List<IPluginSource>();

        public PluginSourcesBuilder<T> AddDirectory(string directory, string[] wildcards, Type pluginType)
        {
            _sources.Add(new DirectorySource(directory, wildcards, pluginType));
            return this;
        }

        public List<IPluginSource> Build() => new List<IPluginSource>(_sources);

        private sealed class DirectorySource : PluginSource<T>
        {
            private readonly string _directory;
            private readonly string[] _wildcards;

            public DirectorySource(string directory, string[] wildcards, Type pluginType) : base(null, pluginType)
            {
                _directory = directory;
                _wildcards = wildcards;
            }

            protected override IEnumerable<FileInfo> GetAssemblies()
                => Directory.Exists(_directory) ? _wildcards.SelectMany(w => new DirectoryInfo(_directory).GetFiles(w)) : null;
        }
    }
}
