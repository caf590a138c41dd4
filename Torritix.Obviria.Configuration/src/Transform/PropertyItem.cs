/*
 * Collects one named property's imported value, either set whole or built up element by element,
 * plus optional metadata.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class PropertyItem : ImportItem
    {
        #region Constructors and destructors

        public PropertyItem(string name)
        {
            Name = name;
        }

        #endregion

        #region Properties

        public string Name { get; }

        public object? Value
        {
            // A collected list comes back as a new array on each read: after AddValue("a") and
            // AddValue("b"), Value is object[] {"a", "b"}.
            get { return _Value is IList<object?> n ? n.ToArray() : _Value; }
        }

        public ConfigMetadata? Metadata { get; private set; }

        public override bool IsValid
        {
            // Valid once any value, even null, has been set; metadata alone does not count.
            get { return _IsValueSet; }
        }

        #endregion

        public void SetValue(object? value)
        {
            _Value = value;
            _IsValueSet = true;
        }

        public void AddValue(object? value)
        {
            // A scalar set earlier is dropped when the first element is added, since only an
            // existing list is appended to.
            var list = _Value as IList<object?>;
            if (list is null)
            {
                _Value = list = new List<object?>();
            }

            list.Add(value);
            _IsValueSet = true;
        }

        public void SetMetadata(ConfigMetadata? metadata)
        {
            Metadata = metadata;
        }
        #region Data members
        private bool _IsValueSet;
        private object? _Value;

        #endregion
    }
}
