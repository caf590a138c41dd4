/*
 * Describes one mapped interface accessor: name without prefix, kind and value type.
 */
namespace Torritix.TechHub.Commodity;

internal record CommodityMember(string Name,
  MemberKind Kind,
  Type InterfaceType,
  Type ParameterOrReturnType);
