using System;
using Newtonsoft.Json;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Class that is used to mark an object is being registered to an agent.
/// </summary>
/// <remarks>
/// The constructors are made internal to prevent other assemblies from explicitly calling them.
/// </remarks>
public class RegisteredObject : IEquatable<RegisteredObject>
{
    /// <summary>
    /// The private readonly field is serialized as "id" and restored through the [JsonConstructor]
    /// overload, since it has no setter.
    /// </summary>
    [JsonProperty("id")] //used for serializing/de-serializing
    private readonly Guid _id;

    /// <summary>
    /// Initializes a new instance of the <see cref="RegisteredObject"/> class.
    /// </summary>
    internal RegisteredObject()
    {
        _id = Guid.NewGuid();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RegisteredObject"/> class.
    /// </summary>
    /// <param name="id">Id for the registered object.</param>
    [JsonConstructor]
    internal RegisteredObject(Guid id)
    {
        _id = id;
    }

    public override bool Equals(object? o)
    {
        if (o != null)
        {
            if (o is RegisteredObject registeredObject)
            {
                return _id == registeredObject._id;
            }
        }

        return false;
    }

    public bool Equals(RegisteredObject? ro)
    {
        return ro is not null && _id == ro._id;
    }

    public override int GetHashCode()
    {
        return _id.GetHashCode();
    }

    public static bool operator ==(RegisteredObject? lhs, RegisteredObject? rhs)
    {
        // Two nulls compare equal; a null on either side alone compares unequal.
        return lhs is null ? rhs is null : lhs.Equals(rhs);
    }

    public static bool operator !=(RegisteredObject lhs, RegisteredObject rhs)
    {
        return !(lhs == rhs);
    }
}
