/*
 * Enumerates feature flags; UseThirdPieceworkCategory is the only member.
 */
namespace RemoteClockingIntegration.Classes;

public enum FeatureFlag
{
    UseThirdPieceworkCategory,
}
