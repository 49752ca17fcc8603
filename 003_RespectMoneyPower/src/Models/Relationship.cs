/*
 * Keeps a running attitude score as per-event totals in a serializable dictionary. RecordEvent
 * adds the event enum's integer value scaled by a multiplier, while AddEventValue adds a raw
 * amount. Attitude sums all totals, and Category sorts that sum into five bands.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RespectMoneyPower.Logic;
using BehavioursFramework;

namespace RespectMoneyPower.Models
{
    [Serializable]
    public class Relationship
    {
        public Dictionary<AttitudeEventType, float> EventImpacts { get; set; } = new Dictionary<AttitudeEventType, float>();

        // Calculate the total attitude level based on recorded events
        public float Attitude => EventImpacts.Values.Sum();

        public void RecordEvent(AttitudeEventType eventType, float multiplier = 1)
        {
            // Missing keys are seeded with 0 first, because reading a Dictionary indexer for an
            // absent key throws.
            if (!EventImpacts.ContainsKey(eventType))
            {
                EventImpacts.Add(eventType, 0);
            }

            // The enum's underlying integer serves as the base impact. For example, an event whose
            // value is -5, recorded with multiplier 2, adds -10.
            EventImpacts[eventType] += (int)eventType * multiplier;
        }

        public void AddEventValue(AttitudeEventType eventType, float value)
        {
            if (!EventImpacts.ContainsKey(eventType))
            {
                EventImpacts.Add(eventType, 0);
            }

            EventImpacts[eventType] += value;
        }

        // Determine the current relationship category
        public RelationshipCategory Category
        {
            get
            {
                // Attitude is summed again for each test. The bands are lower-inclusive, so
                // exactly 20 is Friendly and exactly -10 is Neutral. Anything below -50 is
                // Hostile.
                if (Attitude >= 50) return RelationshipCategory.VeryFriendly;
                if (Attitude >= 20) return RelationshipCategory.Friendly;
                if (Attitude >= -10) return RelationshipCategory.Neutral;
                if (Attitude >= -50) return RelationshipCategory.Tense;
                return RelationshipCategory.Hostile;
            }
        }
    }
}
