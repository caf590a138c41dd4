/*
 * Base for configuration classes that name the static type holding their persisted settings.
 */
using System;

namespace Torritix.UUE.CoreCommon.Configurations
{
    public abstract class ConfigurationBase
    {
        public abstract Type GetInternalConfigurationType();
    }
}
