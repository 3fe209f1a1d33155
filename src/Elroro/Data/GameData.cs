/*
 * Holds the game's content as JSON-serializable arrays of choices, challenges, status updates and
 * goals, plus an initial state and tutorial text, and answers lookups by integer id.
 * CreateFromJson deserializes with Unity's JsonUtility and then builds one private dictionary per
 * array. Every Get...ById method reads those dictionaries, so an instance obtained any other way
 * must call InitializeMaps before any lookup. Within each array the first record with a given id
 * wins, and later duplicates are only logged.
 */
namespace Elroro.Data
{
    [System.Serializable]
    public class GameData
    {
        public int version;
        public GameState initialState;
        public ChoiceData[] choices;
        public ChallengeData[] challenges;
        public StatusUpdateData[] statusUpdates;
        public GoalData[] goals;

        // For fast access to ids. Using a map makes listing them tricky
        // in the editor inspector, so I'm using a data array :)
        private System.Collections.Generic.Dictionary<int, ChoiceData> ChoiceMap;
        /// <summary>
        /// All four maps are private and not marked for serialization, so JsonUtility neither
        /// writes nor reads them; they stay null until InitializeMaps fills them from the arrays.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, ChallengeData> ChallengeMap;
        private System.Collections.Generic.Dictionary<int, StatusUpdateData> StatusUpdateMap;
        private System.Collections.Generic.Dictionary<int, GoalData> GoalMap;

        public string[] tutorial;

        /// <summary>
        /// Yields, for example, "GameData_v3" when version is 3.
        /// </summary>
        public override string ToString()
        {
            return string.Format("GameData_v{0}", version); ;
        }

        public static GameData CreateFromJson(string json)
        {
            var data = UnityEngine.JsonUtility.FromJson<GameData>(json);
            // Without this step every lookup would call TryGetValue on a null dictionary and throw
            // NullReferenceException.
            data.InitializeMaps();

            return data;
        }

        public static string ToJson(GameData data)
        {
            return UnityEngine.JsonUtility.ToJson(data);
        }

        // Development
        public void DEV_LogDataModel()
        {
            // Reads the arrays directly rather than the maps, so it also works before
            // InitializeMaps has run.
            UnityEngine.Debug.LogFormat("Game data version: {0}", version);

            foreach (var challenge in challenges)
            {
                UnityEngine.Debug.LogFormat("Challenge {0}: ", challenge.question);

                foreach (var choiceId in challenge.choices)
                {
                    // Linear search that returns null if a challenge names a missing choice id; such
                    // ids are skipped.
                    var choice = System.Array.Find(choices, element => element.id == choiceId);
                    if (choice != null)
                    {
                        UnityEngine.Debug.LogFormat("Choice {0}: {1}", choice.id, choice.answer);
                    }
                }
            }
        }

        // Ordered by id data access
        public ChallengeData GetChallengeById(int id)
        {
            // An unknown id logs an error and returns null, so callers must handle null.
            ChallengeData data = null;
            if (ChallengeMap.TryGetValue(id, out data))
            {
                return data;
            }
            UnityEngine.Debug.LogErrorFormat("Challenge id: {0} does not exist!", id);
            return null;
        }

        public ChoiceData GetChoiceById(int id)
        {
            ChoiceData data = null;
            if (ChoiceMap.TryGetValue(id, out data))
            {
                return data;
            }
            UnityEngine.Debug.LogErrorFormat("Choice id: {0} does not exist!", id);
            return null;
        }

        /// <summary>
        /// Returns an array of the same length and order as ids, with null plus a logged error for
        /// each unknown id; for ids {4, 99} with only 4 known, the result is {choice 4, null}. A
        /// null ids array logs and returns null.
        /// </summary>
        public ChoiceData[] GetChoiceById(int[] ids)
        {
            if(ids == null)
            {
                UnityEngine.Debug.LogError("ids array is null");
                return null;
            }

            ChoiceData[] choiceData = new ChoiceData[ids.Length];
            for(int i=0; i < ids.Length; ++i)
            {
                choiceData[i] = GetChoiceById(ids[i]);
            }

            return choiceData;
        }

        public StatusUpdateData GetStatusUpdateById(int id)
        {
            // Ids of zero or below mean no status update and return null without logging; an
            // unknown positive id also returns null silently, unlike the other lookups.
            if(id <= 0) {
                return null;
            }

            StatusUpdateData data = null;
            if (StatusUpdateMap.TryGetValue(id, out data))
            {
                return data;
            }

            return null;
        }

        public GoalData GetGoalById(int id)
        {
            GoalData data = null;
            if (GoalMap.TryGetValue(id, out data))
            {
                return data;
            }
            UnityEngine.Debug.LogErrorFormat("Goal id: {0} does not exist!", id);
            return null;
        }

        public void InitializeMaps()
        {
            // Creates fresh maps, so calling this again after the arrays change rebuilds them from
            // scratch.
            ChoiceMap = new System.Collections.Generic.Dictionary<int, ChoiceData>();
            ChallengeMap = new System.Collections.Generic.Dictionary<int, ChallengeData>();
            StatusUpdateMap = new System.Collections.Generic.Dictionary<int, StatusUpdateData>();
            GoalMap = new System.Collections.Generic.Dictionary<int, GoalData>();

            // Each of the four arrays must be non-null here, since foreach over a null array
            // throws.
            foreach (var data in choices)
            {
                AddToMap(ChoiceMap, data.id, data);
            }

            foreach (var data in challenges)
            {
                AddToMap(ChallengeMap, data.id, data);
            }

            foreach (var data in statusUpdates)
            {
                AddToMap(StatusUpdateMap, data.id, data);
            }

            foreach (var data in goals)
            {
                AddToMap(GoalMap, data.id, data);
            }
        }

        // Handles collision of dictionary keys during map building process
        void AddToMap<T>(System.Collections.Generic.Dictionary<int, T> map, int id, T data)
        {
            // Keeps the first record for a repeated id: two choices with id 7 leave the first in
            // the map and log "Data of type ChoiceData id collision: 7".
            if (!map.ContainsKey(id))
            {
                map.Add(id, data);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("Data of type {0} id collision: {1}", data.GetType().Name, id);
            }
        }
    }

    [System.Serializable]
    public class ActiveChallengeData
    {
        public int id;
        public long time;
    }

    [System.Serializable]
    public class CompletedChallengeData
    {
        public int id;
        public long time;
        public int choiceId;
    }

    [System.Serializable]
    public class ChoiceData
    {
        public int id;
        public int icon;
        public string answer;
        public string reaction;
        public GameState financialDelta;
        public int statusUpdate;
        public int? optionalStatusUpdate;
    }

    [System.Serializable]
    public class ChallengeData
    {
        public int id;
        public int statusUpdate;
        public string question;
        public int[] choices;
    }

    [System.Serializable]
    public class StatusUpdateData
    {
        public int id;
        public int animationId;
        public int cameraPositionId;
        /// <summary>
        /// A plain int, since JsonUtility skips nullable fields; a missing prop reads as 0, which
        /// means no prop.
        /// </summary>
        public int propId;
        public string color;
    }

    [System.Serializable]
    public class GoalData
    {
        public int id;
        public string title;
        public string description;
        public long target;
        public GoalOutcome[] outcomes;
    }

    [System.Serializable]
    public class GoalOutcome
    {
        public long balance;
        public string result;
        public int mood;
    }
}
