/*
 * Loads achievement data from the "AchievementManifest" text asset when the singleton initialises,
 * parsing its JSON with LitJson into Event and Achievement objects and skipping entries that fail
 * to parse. Gameplay code reports things that happen by name through SendEvent. The matching
 * Event's triggers unlock Steam achievements of the same name, and its constant statistic changes
 * increment Steam statistics, which are then stored. Parsing happens once in Init, so SendEvent
 * only finds events present in the manifest at that time.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using LitJson;
using System.Collections;

public class AchievementManager : Singleton<AchievementManager> {

    /// <summary>
    /// Kept in manifest order; FindEvent returns the first entry with a matching name, so a later
    /// entry with a duplicate name is never reached.
    /// </summary>
    private List<Event> _Events = new List<Event>();
    /// <summary>
    /// Filled in Init with entries that have a name and, optionally, a statistic and its minimum
    /// value.
    /// </summary>
    private List<Achievement> _Achievements = new List<Achievement>();

    protected override void Init() {
        base.Init();

        string manifestString = Resources.Load<TextAsset>("AchievementManifest").text;
        JsonData manifestJson = JsonMapper.ToObject(manifestString);
        JsonData events;
        // Both sections are optional: a missing or non-array "events" or "achievements" key leaves
        // that list empty, and one bad entry is dropped without stopping the rest.
        if (GameUtils.ParseJson(manifestJson, "events", out events) &&
            events.IsArray) {

            for (int i = 0; i < events.Count; i++) {

                Event newEvent = new Event();
                if (newEvent.LoadFromJSON(events[i])) {
                    _Events.Add(newEvent);
                }
            }
        }

        JsonData achievements;
        if (GameUtils.ParseJson(manifestJson, "achievements", out achievements) &&
            achievements.IsArray) {

            for (int i = 0; i < achievements.Count; i++) {

                Achievement newAchievement = new Achievement();
                if (newAchievement.LoadFromJSON(achievements[i])) {
                    _Achievements.Add(newAchievement);
                }
            }
        }

        // Started only after both lists are built.
        StartCoroutine(LoadPlatformManifest());
    }

    // This function should be called by gameplay or other systems to be triggered when an event occurs
    public void SendEvent(string eventName, Dictionary<string, object> eventParameters = null) {

        // eventName must match a loaded event's name exactly; string.Equals here is ordinal and
        // case-sensitive. A name that matches none does nothing.
        Event currentEvent = FindEvent(eventName);
        if (currentEvent == null) {
            return;
        }
        // Each trigger names a Steam achievement directly, and statistics are stored after every
        // trigger rather than once at the end.
        for (int i = 0; i < currentEvent.Triggers.Count; i++) {
            SteamManager.SetAchievement(currentEvent.Triggers[i].Name);
            SteamManager.StoreStatistics();
        }

        for (int i = 0; i < currentEvent.Constants.Count; i++) {
            Event.ConstantStatisticChange change = currentEvent.Constants[i];
            // Only Add is handled; any other type reaches the default branch and changes nothing.
            switch (change.Type) {
                case Event.StatisticChange.ChangeType.Add:
                    // Value is held as a double, so IsInt picks the overload: a manifest value of
                    // 3 is sent as int 3, and 2.5 is sent as 2.5f.
                    if (change.IsInt)
                        SteamManager.IncrementStatistic(change.Name, (int)change.Value);
                    else
                        SteamManager.IncrementStatistic(change.Name, (float)change.Value);
                    break;
                default:
                    break;
            }
        }
        // One store covers all constant changes, and it is skipped when the event has none.
        if (currentEvent.Constants.Count > 0) {
            SteamManager.StoreStatistics();
        }
    }

    public void ResetAchievementProgress() {
        SteamManager.ResetAllStats();
    }

    private Event FindEvent(string eventName) {
        // List.Find gives null when nothing matches, which SendEvent treats as an unknown event.
        return _Events.Find(x => x.Name.Equals(eventName));
    }

    public class Event {

        public string Name { get; private set; }

        public List<ConstantStatisticChange> Constants { get; private set; }
        public List<AchievementTrigger> Triggers { get; private set; }

        /// <summary>
        /// Only "name" is required; the constants and triggers lists are created empty first, so
        /// the event still loads when every sub-entry is missing or rejected.
        /// </summary>
        public bool LoadFromJSON(JsonData jsonData) {
            string eventName;
            if (GameUtils.ParseJson(jsonData, "name", out eventName)) {
                Name = eventName;
                Constants = new List<ConstantStatisticChange>();
                Triggers = new List<AchievementTrigger>();

                JsonData constants;
                if (GameUtils.ParseJson(jsonData, "constants", out constants) &&
                    constants.IsArray) {

                    for (int i = 0; i < constants.Count; i++) {

                        ConstantStatisticChange newConstant = new ConstantStatisticChange();
                        if (newConstant.LoadFromJSON(constants[i])) {
                            Constants.Add(newConstant);
                        }
                    }
                }

                JsonData triggers;
                if (GameUtils.ParseJson(jsonData, "triggers", out triggers) &&
                    triggers.IsArray) {

                    for (int i = 0; i < triggers.Count; i++) {

                        AchievementTrigger newTrigger = new AchievementTrigger();
                        if (newTrigger.LoadFromJSON(triggers[i])) {
                            Triggers.Add(newTrigger);
                        }
                    }
                }                

                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared part of a statistic change: the Steam statistic name and how the change is
        /// applied.
        /// </summary>
        public class StatisticChange {

            public string Name { get; private set; }
            public enum ChangeType {
                Add,
            }
            public ChangeType Type { get; private set; }

            public virtual bool LoadFromJSON(JsonData jsonData) {
                string name;
                string type;
                if (GameUtils.ParseJson(jsonData, "name", out name) &&
                    GameUtils.ParseJson(jsonData, "type", out type)) {
                    Name = name;

                    try {
                        // Enum.Parse is case-sensitive here, so "add" throws and the entry is
                        // rejected with a logged error.
                        Type = (ChangeType)System.Enum.Parse(typeof(ChangeType), type);
                    }
                    catch (System.Exception) {
                        Debug.LogError("StatisticChange.LoadFromJSON(LitJson.JsonData): Could not parse [type] parameter.");
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A statistic change that applies the same fixed amount every time its event is sent.
        /// </summary>
        public class ConstantStatisticChange : StatisticChange {
            public bool IsInt { get; private set; }
            public double Value { get; private set; }

            public override bool LoadFromJSON(JsonData jsonData) {
                if (base.LoadFromJSON(jsonData)) {
                    JsonData value;
                    if (GameUtils.ParseJson(jsonData, "value", out value)) {

                        // IsDouble is tested first: a JSON 5.0 gives Value 5.0 with IsInt false,
                        // while 5 gives 5.0 with IsInt true. LitJson reads a whole number too
                        // large for int as a long, which reaches the error branch.
                        if (value.IsDouble)
                            Value = (double)value;
                        else if (value.IsInt) {
                            Value = (int)value;
                            IsInt = true;
                        } else {
                            Debug.LogError("ConstantStatisticChange.LoadFromJSON(LitJson.JsonData): Could not parse [value] parameter.");
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Its Name is passed unchanged to SteamManager.SetAchievement when the owning event is
        /// sent.
        /// </summary>
        public class AchievementTrigger {

            public string Name { get; private set; }

            public virtual bool LoadFromJSON(JsonData jsonData) {
                string name;
                if (GameUtils.ParseJson(jsonData, "name", out name)) {
                    Name = name;
                    return true;
                }
                return false;
            }
        }
    }

    public class Achievement {

        public string Name { get; private set; }
        public int SonyID { get; private set; }

        public string Statistic { get; private set; }
        public double MinValue { get; private set; }
        public bool IsInt { get; private set; }

        public bool LoadFromJSON(JsonData jsonData) {
            string name;
            if (GameUtils.ParseJson(jsonData, "name", out name)) {
                Name = name;

                JsonData sonyID;
                // sonyID is optional; when it is absent, SonyID stays 0.
                if (GameUtils.ParseJson(jsonData, "sonyID", out sonyID)) {
                    // A present but non-integer sonyID fails the entry.
                    if (!sonyID.IsInt)
                        return false;
                    SonyID = (int)sonyID;
                }

                string statistic;
                // minValue is read only when a statistic is named. If it is absent, MinValue stays
                // 0 and IsInt stays false. Its int/double handling matches
                // ConstantStatisticChange.
                if(GameUtils.ParseJson(jsonData, "statistic", out statistic)) {
                    Statistic = statistic;

                    JsonData minValue;
                    if (GameUtils.ParseJson(jsonData, "minValue", out minValue)) {

                        if (minValue.IsDouble)
                            MinValue = (double)minValue;
                        else if (minValue.IsInt) {
                            MinValue = (int)minValue;
                            IsInt = true;
                        } else {
                            Debug.LogError("Achievement.LoadFromJSON(LitJson.JsonData): Could not parse [minValue] parameter.");
                            return false;
                        }
                    }
                }
                // Succeeds whenever a name was found, even with no statistic.
                return true;
            }
            return false;
        }
    }

    private IEnumerator LoadPlatformManifest() {
        // Ends on its first step, so the coroutine finishes at once.
        yield break;
    }
}
