/*
 * Contract for applying a Persona's power profile via one dispatcher or a per-persona setter, each
 * returning success.
 */
namespace RalveZa.Plugin.BatteryExtender
{
    public interface IPersonaSettings
    {
        bool SetPersonaSettings(Persona persona);

        bool SetDesktopReplacement();

        bool SetCorridorWarrior();

        bool SetMarathonUser();

        bool SetHighPerformanceUser();
    }
}
