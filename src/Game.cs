using System.Collections;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// The start, held by the first scene: loads the settings, defs, strings and player, builds
    /// the UI, then ticks the UI and, while playing, the current map node.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public static GameDef def;
        public static Player player;
        public static DisplayPlayer displayPlayer;
        public static GameState state;
        /// <summary>
        /// The map node being played, or the town node shown.
        /// </summary>
        public static int currentNodeId;

        private static Game _instance;

        public static GameDef Def
        {
            get { return def; }
        }

        private void Awake()
        {
            _instance = this;
            state = GameState.None;
            UISettings settings = Resources.Load<UISettings>("UISettings");
            def = Resources.Load<GameDef>("GameDef");
            LocalizationManager.SetLanguage(settings.language);
            PlayerManager.Load();
            player = new Player();
            player.RefreshAttributes();
            UI.Init(settings);
            StartTownView(def.startTownNodeId);
            UI.ShowScreenGame();
        }

        private void Update()
        {
            UI.Tick(Time.deltaTime);
            if (state == GameState.Playing)
            {
                MapNode node = Map.CurrentMap.GetMapNode(currentNodeId);
                if (node != null)
                {
                    node.Tick(Time.deltaTime);
                }
            }
        }

        public static string TEXT(string token)
        {
            return LocalizationManager.GetText(token);
        }

        /// <summary>
        /// Counts the timer down; true on the frame it runs out.
        /// </summary>
        public static bool DecrementTimer(ref float timer, float dt)
        {
            if (timer <= 0f)
            {
                return false;
            }
            timer -= dt;
            return timer <= 0f;
        }

        /// <summary>
        /// Runs a coroutine on the game object, which stays active whatever screen is shown.
        /// </summary>
        public static Coroutine StartCR(IEnumerator routine)
        {
            return _instance.StartCoroutine(routine);
        }

        public static void ToggleDisplayPlayer(bool show)
        {
            displayPlayer.gameObject.SetActive(show);
        }

        public static void StartTownView(int nodeId)
        {
            currentNodeId = nodeId;
            state = GameState.TownView;
            UI.ShowTownView(nodeId);
        }

        /// <summary>
        /// The game starts at the node: its components are reset with its map section, and the
        /// HUD replaces the town.
        /// </summary>
        public static void StartGame(StartGameParams startParams)
        {
            MapNode node = Map.CurrentMap.GetMapNode(startParams.nodeId);
            currentNodeId = startParams.nodeId;
            node.Reset(node.GetMapSection());
            state = GameState.Playing;
            UI.ShowHud(node);
            Audio.PlayMusic(node.music);
        }

        /// <summary>
        /// Gives the player what the chest held and shows it.
        /// </summary>
        public static void HandleRewards(RewardData rewardData, object p2, object p3, object p4, Rarity rarity, object p6 = null)
        {
            PlayerManager.AddRewards(rewardData);
            UI.ShowRewardsPopup(rewardData, rarity);
        }

        public static void SaveLocalDataToDisk()
        {
            PlayerManager.Save();
        }
    }
}
