using UnityEngine;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Holds the mini-games' content (prompts and house answers) of the current language, loaded from
/// the bundled "Content_&lt;language&gt;" text asset, and picks the content each game plays.
/// </summary>
public class ContentManager : Singleton<ContentManager> {

    public enum GameType {
        SubTheTitle,
        ExtraExtra,
        BlankoMatic,
        BookIt,
        SurveySays
    }

    public List<Content> AllContent { get; private set; }

    private List<string> _ExcludedIDs = new List<string>();

    protected override void Init() {
        base.Init();

        ReloadContent();
    }

    /// <summary>
    /// Each game type's entries are the array under its name; an entry that fails to load is
    /// skipped, and a missing key gives that game no content.
    /// </summary>
    public void ReloadContent() {
        AllContent = new List<Content>();

        string contentString = Resources.Load<TextAsset>("Content_" + GameManager.Instance.CurrentLanguage).text;
        JsonData contentJson = JsonMapper.ToObject(contentString);
        LoadContent<BlankoMaticContent>(contentJson, GameType.BlankoMatic);
        LoadContent<BookItContent>(contentJson, GameType.BookIt);
        LoadContent<SurveySaysContent>(contentJson, GameType.SurveySays);
    }

    /// <summary>
    /// The debug override wins when it is of the asked type; otherwise a random entry of that type
    /// whose ID the server did not exclude.
    /// </summary>
    public Content FindRandomContent(GameType gameType) {
        Content contentOverride = GameManager.Instance.ContentOverride;
        if (contentOverride != null && contentOverride.GameType == gameType) {
            return contentOverride;
        }

        List<Content> candidates = AllContent.FindAll(x => x.GameType == gameType && !_ExcludedIDs.Contains(x.ID));
        return candidates[Random.Range(0, candidates.Count)];
    }

    /// <summary>
    /// ids is the room's JSON array of content IDs; it replaces the previous exclusion list.
    /// </summary>
    public void ExcludeContent(string ids) {
        _ExcludedIDs.Clear();

        JsonData idsJson = JsonMapper.ToObject(ids);
        for (int i = 0; i < idsJson.Count; i++) {
            _ExcludedIDs.Add(idsJson[i].ToString());
        }
    }

    private void LoadContent<T>(JsonData contentJson, GameType gameType) where T : Content, new() {
        JsonData entries;
        if (GameUtils.ParseJson(contentJson, gameType.ToString(), out entries) &&
            entries.IsArray) {

            for (int i = 0; i < entries.Count; i++) {

                T newContent = new T();
                if (newContent.LoadFromJSON(entries[i])) {
                    AllContent.Add(newContent);
                }
            }
        }
    }

    /// <summary>
    /// Reads a JSON array of strings; false when the key is missing, not an array or holds a
    /// non-string.
    /// </summary>
    private static bool ParseStrings(JsonData jsonData, string path, out List<string> outValue) {
        outValue = null;

        JsonData array;
        if (!GameUtils.ParseJson(jsonData, path, out array) || !array.IsArray) {
            return false;
        }

        outValue = new List<string>();
        for (int i = 0; i < array.Count; i++) {
            if (!array[i].IsString) {
                return false;
            }
            outValue.Add((string)array[i]);
        }
        return true;
    }

    /// <summary>
    /// Every entry requires "id"; the kinds below read the rest.
    /// </summary>
    public class Content {

        public GameType GameType { get; private set; }
        public string ID { get; private set; }

        protected Content(GameType gameType) {
            GameType = gameType;
        }

        public virtual bool LoadFromJSON(JsonData jsonData) {
            string id;
            if (GameUtils.ParseJson(jsonData, "id", out id)) {
                ID = id;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Requires "message" (the prompt with its blank), "houseAnswers" and "familyModeHouseAnswers".
    /// </summary>
    public class BlankoMaticContent : Content {

        public string Message { get; private set; }
        public List<string> HouseAnswers { get; private set; }
        public List<string> FamilyModeHouseAnswers { get; private set; }

        public BlankoMaticContent() : base(GameType.BlankoMatic) {
        }

        public override bool LoadFromJSON(JsonData jsonData) {
            string message;
            List<string> houseAnswers;
            List<string> familyModeHouseAnswers;
            if (base.LoadFromJSON(jsonData) &&
                GameUtils.ParseJson(jsonData, "message", out message) &&
                ParseStrings(jsonData, "houseAnswers", out houseAnswers) &&
                ParseStrings(jsonData, "familyModeHouseAnswers", out familyModeHouseAnswers)) {
                Message = message;
                HouseAnswers = houseAnswers;
                FamilyModeHouseAnswers = familyModeHouseAnswers;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Requires "houseAnswers" and "familyModeHouseAnswers" (book titles); the ID names the book's
    /// prefab, Content/BookIt/&lt;ID&gt;/Book.
    /// </summary>
    public class BookItContent : Content {

        public List<string> HouseAnswers { get; private set; }
        public List<string> FamilyModeHouseAnswers { get; private set; }

        public BookItContent() : base(GameType.BookIt) {
        }

        public override bool LoadFromJSON(JsonData jsonData) {
            List<string> houseAnswers;
            List<string> familyModeHouseAnswers;
            if (base.LoadFromJSON(jsonData) &&
                ParseStrings(jsonData, "houseAnswers", out houseAnswers) &&
                ParseStrings(jsonData, "familyModeHouseAnswers", out familyModeHouseAnswers)) {
                HouseAnswers = houseAnswers;
                FamilyModeHouseAnswers = familyModeHouseAnswers;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Requires "rounds", one object per round, each with "prompt", "houseAnswers" and
    /// "familyModeHouseAnswers"; one bad round fails the entry.
    /// </summary>
    public class SurveySaysContent : Content {

        public List<string> Prompts { get; private set; }
        public List<List<string>> AllHouseAnswers { get; private set; }
        public List<List<string>> AllFamilyModeHouseAnswers { get; private set; }

        public SurveySaysContent() : base(GameType.SurveySays) {
        }

        public override bool LoadFromJSON(JsonData jsonData) {
            JsonData rounds;
            if (!base.LoadFromJSON(jsonData) ||
                !GameUtils.ParseJson(jsonData, "rounds", out rounds) ||
                !rounds.IsArray) {
                return false;
            }

            Prompts = new List<string>();
            AllHouseAnswers = new List<List<string>>();
            AllFamilyModeHouseAnswers = new List<List<string>>();
            for (int i = 0; i < rounds.Count; i++) {
                string prompt;
                List<string> houseAnswers;
                List<string> familyModeHouseAnswers;
                if (!GameUtils.ParseJson(rounds[i], "prompt", out prompt) ||
                    !ParseStrings(rounds[i], "houseAnswers", out houseAnswers) ||
                    !ParseStrings(rounds[i], "familyModeHouseAnswers", out familyModeHouseAnswers)) {
                    return false;
                }
                Prompts.Add(prompt);
                AllHouseAnswers.Add(houseAnswers);
                AllFamilyModeHouseAnswers.Add(familyModeHouseAnswers);
            }
            return true;
        }
    }
}
