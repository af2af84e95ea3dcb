// The game scenes (BlankoMatic, BookIt, SurveySays) and the Book It book prefabs: each controller
// with what it looks up or indexes (the ticket template carrying UserScore, the timer's nixies and
// digits, the tutorial cards, the final score names, the lights' bulbs, ...) and the objects it
// shows later starting hidden; every other reference is left to the engine's blank placeholders.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Start
{
    public static partial class SceneTable
    {
        /// <summary>The Book It content IDs of the content files: each has its book prefab.</summary>
        public static readonly string[] BookIDs = { "BI01", "BI02" };

        static void BuildBlankoMatic()
        {
            var game = BuildGame<BlankoMaticController>("BlankoMatic");
            game.PromptCard = Card("PromptCard", game.transform, -200f, out game.PromptText);
            game.InputCard = Card("InputCard", game.transform, -420f, out game.InputText);
        }

        static void BuildBookIt()
        {
            BuildGame<BookItController>("BookIt");
        }

        static void BuildSurveySays()
        {
            var game = BuildGame<SurveySaysController>("SurveySays");
            Transform root = game.transform;

            game.TutorialText = new RectTransform[4];
            for (int i = 0; i < game.TutorialText.Length; i++)
                game.TutorialText[i] = Hidden("TutorialCard" + (i + 1), root).GetComponent<RectTransform>();
            game.SecondTutorialText = Add<TextMeshProUGUI>(Make("Text", game.TutorialText[1]));

            // The final score board: a name row per player, the buttons and the lights.
            Transform board = game.TotalScoreContainer.transform;
            game.FinalScoreNames = new TextMeshProUGUI[UserManager.MaximumActiveUsers];
            for (int i = 0; i < game.FinalScoreNames.Length; i++)
            {
                game.FinalScoreNames[i] = Add<TextMeshProUGUI>(Make("FinalScoreName" + (i + 1), board));
                game.FinalScoreNames[i].rectTransform.anchoredPosition = new Vector2(-300f, 250f - 100f * i);
            }
            game.ContinueButton = Hidden("Continue", board, typeof(Button)).GetComponent<Button>();
            game.EndGameButton = Hidden("EndGame", board, typeof(Button)).GetComponent<Button>();
            game.CreditsText = Make("CreditsText", Hidden("Credits", root).transform, typeof(RectTransform)).GetComponent<RectTransform>();

            game.SurveySaysLights = Add<SurveySaysLights>(Make("Lights", root, typeof(RectTransform)));
            var bulbs = new FinalScoreLight[24];
            for (int i = 0; i < bulbs.Length; i++)
                bulbs[i] = Add<FinalScoreLight>(Make("Bulb" + (i + 1), game.SurveySaysLights.transform, typeof(RectTransform)));
            Set(game.SurveySaysLights, "_FinalScoreLights", bulbs);
            game.LeftRotatingLight = Hidden("LeftRotatingLight", root);
            game.RightRotatingLight = Hidden("RightRotatingLight", root);

            game.AwardsBG = Hidden("AwardsBG", root);
            game.LulzElement = Add<ReactionAwardElement>(Hidden("LulzAward", root));
            game.DirtyBirdElement = Add<ReactionAwardElement>(Hidden("DirtyBirdAward", root));
            game.FreeSpeechElement = Add<ReactionAwardElement>(Hidden("FreeSpeechAward", root));

            foreach (string group in new[] { "KeyboardGroup", "XboxOneGroup", "PS4Group", "Xbox360Group", "WiiUGroup", "SwitchGroup" })
                Set(game, group, Hidden(group, root));
        }

        static void RegisterPrefabs()
        {
            foreach (string id in BookIDs)
                EngineHost.RegisterPrefab("Content/BookIt/" + id + "/Book", () =>
                {
                    var book = Make("Book", null, typeof(RectTransform), typeof(Image));
                    book.GetComponent<RectTransform>().sizeDelta = new Vector2(320f, 480f);
                    Make("Title", book.transform, typeof(TextMeshProUGUI));
                    return book;
                });
        }

        /// <summary>
        /// A game controller with the players' tickets (copies of a template that waits under an
        /// inactive holder), the timer and the hidden end-of-game score board.
        /// </summary>
        static T BuildGame<T>(string name) where T : GameController
        {
            var game = Add<T>(Make(name, null, typeof(RectTransform)));
            var templates = Hidden("Templates", game.transform);
            game.UserTemplate = Make("UserTicket", templates.transform, typeof(RectTransform), typeof(UserScore));
            game.UserContent = Make("Users", game.transform, typeof(RectTransform)).GetComponent<RectTransform>();

            game.Timer = Add<GameTimer>(Make("Timer", game.transform, typeof(RectTransform)));
            var face = Make("Face", game.Timer.transform, typeof(RectTransform));
            game.Timer.Nixies = new Sprite[10];
            for (int i = 0; i < game.Timer.Nixies.Length; i++)
                game.Timer.Nixies[i] = new Sprite { name = "Nixie" + i };
            game.Timer.Digits = new[] { Add<Image>(Make("Ones", face.transform)), Add<Image>(Make("Tens", face.transform)) };

            game.TotalScoreContainer = Hidden("TotalScore", game.transform);
            game.TotalScoreUserContent = Make("Users", game.TotalScoreContainer.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            return game;
        }

        static RectTransform Card(string name, Transform parent, float y, out TextMeshProUGUI text)
        {
            var card = Make(name, parent, typeof(RectTransform)).GetComponent<RectTransform>();
            card.anchoredPosition = new Vector2(0f, y);
            text = Add<TextMeshProUGUI>(Make("Text", card));
            return card;
        }
    }
}
