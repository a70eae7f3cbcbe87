/*
 * Holds goals under string keys and converts them to and from a Hashtable through the shared
 * serializer. Save serializes each goal under its key. Populate deserializes each entry and keeps
 * only those with a string key and a BaseGoal value; the rest are logged.
 */
using System.Collections;
using MideTra.Serializer;
using System.Collections.Generic;

namespace Game.Session.Quests {
    public class GoalData {

        public Dictionary<string, BaseGoal> goals { get; private set; }

        public GoalData() {
            goals = new Dictionary<string, BaseGoal>();
        }

        public Hashtable Save() {
            Serializer serializer = Game.serv.serializer;
            Hashtable result = new Hashtable();

            foreach (var kvp in goals) {
                object goalData = serializer.Serialize(kvp.Value);
                result[kvp.Key] = goalData;
            }

            return result;
        }

        public void Populate(Hashtable source) {
            Serializer serializer = Game.serv.serializer;

            foreach (object srcKey in source.Keys) {
                string key = srcKey as string;
                // A value that does not deserialize to a BaseGoal gives null here and is logged
                // below.
                BaseGoal goal = serializer.Deserialize(source[srcKey]) as BaseGoal;

                if (key != null && goal != null) {
                    // Adds to the existing dictionary without clearing it, so earlier goals stay
                    // unless a key overwrites them.
                    goals[key] = goal;
                } else {
                    Logger.Warning("Malformed serialized goal: " + srcKey);
                }
            }
        }
    }
}
