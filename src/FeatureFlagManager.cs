/*
 * Reports whether a feature flag is on by looking it up in the dictionary given at construction.
 */
using System;
using System.Collections.Generic;

namespace RemoteClockingIntegration.Classes
{
    public class FeatureFlagManager
    {
        private Dictionary<FeatureFlag, Boolean> featureFlags;

        public FeatureFlagManager(Dictionary<FeatureFlag, Boolean> featureFlags)
        {
            this.featureFlags = featureFlags;
        }

        public Boolean IsEnabled(FeatureFlag flag)
        {
            // A flag missing from the dictionary counts as disabled; checking ContainsKey first
            // stops the indexer from throwing.
            return this.featureFlags.ContainsKey(flag) && this.featureFlags[flag];
        }
    }
}
