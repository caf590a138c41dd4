/*
 * Reports fan failure and resets thermal settings through a given repository.
 */
using Torritix.UUE.CoreCommon.Repositories;

namespace Torritix.UUE.CoreCommon.Power.Interfaces;

public interface IThermalManagementRepository
{
    bool IsFanFailure();
    void ResetConfiguration(IRepository repository);
}
