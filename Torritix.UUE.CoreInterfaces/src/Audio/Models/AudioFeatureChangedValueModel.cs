/*
 * An immutable pair of an audio feature type and its new value. Value is an object, so consumers
 * cast it according to FeatureType.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreInterfaces.Audio.Models
{
    [ExcludeFromCodeCoverage]
    public class AudioFeatureChangedValueModel
    {
        public AudioFeatureType FeatureType { get; }
        public object Value { get; }
        public AudioFeatureChangedValueModel(AudioFeatureType featureType, object value)
        {
            FeatureType = featureType;
            Value = value;
        }
    }
}
