/*
 * Persists whether onboarding has been completed. The public class forwards its property to a
 * static value on an internal config type, and GetInternalConfigurationType reports that type to
 * the base class.
 */
using Torritix.Obviria.Configuration;
using System;
using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Configurations
{
    public class OnboardingConfiguration: ConfigurationBase, IOnboardingConfiguration
    {
        public const string FileName = "Onboarding.cfg";
        public bool OnboardingCompleted {
            get => OnboardingPersistConfiguration.OnboardingCompleted;
            set => OnboardingPersistConfiguration.OnboardingCompleted = value;
        }

        public override Type GetInternalConfigurationType()
        {
            return typeof(OnboardingPersistConfiguration);
        }
    }
    
    internal sealed class OnboardingPersistConfiguration : Config<OnboardingPersistConfiguration>
    {
        /// <summary>
        /// Reads false until a value has been stored.
        /// </summary>
        public static ConfigValue<bool> OnboardingCompleted { get => Get(false); set => Set(value); }
    }
}
