namespace Torritix.TechHub.Sdk.Common.Interfaces;

/// <summary>
/// Names the interface through which the plugins reach a service plugin.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
public class InterfaceAttribute : Attribute
{
    public InterfaceAttribute(Type interfaceType) => InterfaceType = interfaceType;

    public Type InterfaceType { get; }
}
