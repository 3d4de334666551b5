/*
 * Turns command-line credentials into a logged-in main menu, and can also spawn a controllable
 * player on the tiptoe scene. At startup the credentials are read from the arguments. Once the
 * player clicks past the boot splash on the main menu, preload checks them with a web server and
 * finishLoading fills the name tag, crown and kudos labels. OnSceneWasLoaded caches or clears the
 * menu objects these steps use. On the tiptoe scene a prefab taken by reflection from the game
 * config is cloned, tinted with the colour cached on the menu, and driven by the camera director
 * each frame from OnUpdate.
 */
using System;
using MelonLoader;
using UnityEngine;
using System.Reflection;
using System.Net.Http;
using System.Threading.Tasks;
using FallGuysRestoration;
using TMPro;
using FG.Common;

[assembly: MelonInfo(typeof(FallGuysRestorationClass), "FallGuysRestoration", "1.0.0", "")]

namespace FallGuysRestoration
{
    public class FallGuysRestorationClass : MelonMod
    {
        /// <summary>
        /// isOnMenu is recomputed on every scene initialisation. isOnRealMenu is set once the title
        /// screen is dismissed and is never cleared here, so the title transition and preload run
        /// at most once per run of the game.
        /// </summary>
        bool isOnMenu = false;
        bool isOnRealMenu = false;
        /// <summary>
        /// These statics are filled by finishLoading. cachedColor stays the all-zero default Color
        /// unless finishLoading reached its colour step.
        /// </summary>
        public static string cachedName = "";
        public static string cachedCrowns = "";
        public static string cachedKudos = "";
        /// <summary>
        /// These stay empty when no matching argument is passed, and preload sends them as they
        /// are.
        /// </summary>
        string password = "";
        string username = "";
        UnityEngine.GameObject menuScreen;
        public static UnityEngine.GameObject nameTag;
        UnityEngine.GameObject mainmenumanager;
        UnityEngine.GameObject crownsObj;
        UnityEngine.GameObject kudosObj;
        public static UnityEngine.Color cachedColor;
        CameraDirector daCamera;
        public static FallGuysCharacterControllerInput fallGuyInput;

        public override void OnApplicationStart()
        {
            base.OnApplicationStart();
            // Logs how many command-line arguments were found.
            LoggerInstance.Warning(Environment.GetCommandLineArgs().Length);
            // A credential argument starts with '-' and ends with ".u" or ".p". Substring(1,
            // Length - 3) removes the dash and the two-character suffix, so "-abc.u" (length 6)
            // gives Substring(1, 3) = "abc". A later matching argument overwrites an earlier one.
            string[] authArgs = Environment.GetCommandLineArgs();
            for (int i = 0; i < authArgs.Length; i++)
            {
                string arg = authArgs[i];
                if (arg.StartsWith("-")) { LoggerInstance.Warning("Credential arg found!"); 
                    if (arg.EndsWith(".u"))
                    {
                        username = arg.Substring(1, arg.Length - 3);
                        LoggerInstance.Msg("IGN: " + username);
                    }
                    else if (arg.EndsWith(".p"))
                    {
                        password = arg.Substring(1, arg.Length - 3);
                        LoggerInstance.Msg("PSWD: [CENSORED]");
                    }
                }
            }
        }

        bool inGame = false;

        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            base.OnSceneWasInitialized(buildIndex, sceneName);
            // Clearing the flag first means only the MainMenu case turns title-screen input
            // handling back on.
            isOnMenu = false;
            switch (sceneName.ToLower())
            {
                case "mainmenu":
                    LoggerInstance.Msg("Main Menu initialized.");
                    isOnMenu = true;
                    break;
                case "fallguy_tiptoe":
                    LoggerInstance.Msg("Debugging Tip Toe map");
                    // getFallGuy returns null when the config property is not the expected list,
                    // and that case is logged as an error.
                    UnityEngine.GameObject fallGuys = Gameplay.getFallGuy();
                    if (fallGuys != null) {
                        LoggerInstance.Warning(fallGuys.name + " exists! Let's celebrate!");
                        spawnDaFallGuy(fallGuys);
                    } else
                    {
                        LoggerInstance.Error("how tf did you get chatgpt to help and it STILL doesn't work?");
                    }
                    break;
                default:
                    LoggerInstance.Msg("Not MainMenu scene.");
                    break;
            }
        }

        /// <summary>
        /// Nothing in this method is awaited, so it runs to completion synchronously. The intro
        /// cameras are switched off before the clone is set up, and the clone's input is enabled
        /// and marked local before the camera director targets it.
        /// </summary>
        public async void spawnDaFallGuy(UnityEngine.GameObject bean)
        {
            UnityEngine.GameObject.Find("IntroCams").active = false;
            UnityEngine.GameObject realFallGuy = UnityEngine.Object.Instantiate(bean);
            FallGuysCharacterController controller = realFallGuy.GetComponent<FallGuysCharacterController>();
            fallGuyInput = realFallGuy.GetComponent<FallGuysCharacterControllerInput>();
            fallGuyInput.enabled = true;
            var customisation = realFallGuy.GetComponent<FallguyCustomisationHandler>();
            // Uses the colour cached by finishLoading. If the menu never reached that step, the
            // colour is all zeros.
            customisation.UpdateBodyColours(cachedColor, cachedColor);
            customisation.UpdateMetallic(0, 0);
            controller.IsControlledLocally = true;
            controller.IsLocalPlayer = true;
            controller.Lod = FG.Common.LODs.LodLevel.Lod0;
            controller.name = "FallGuy";
            controller.transform.position = new UnityEngine.Vector3(0, 67.1f, -13.3f);
            // Calls Start on every component of the clone and its children, then assigns player
            // index 0 and turns input on.
            fallGuyInput.BroadcastMessage("Start");
            fallGuyInput.SetPlayerIndex(0);
            fallGuyInput.AcceptInput = true;
            UnityEngine.GameObject.Find("Main Camera Brain").SetActive(true);
            daCamera = UnityEngine.Object.FindObjectOfType<CameraDirector>();
            UnityEngine.Cursor.lockState = UnityEngine.CursorLockMode.Locked;
            UnityEngine.Cursor.visible = false;
            daCamera.AddCloseCameraTarget(realFallGuy, "FallGuy", true, true);
            daCamera.SetDesiredCloseTarget(realFallGuy);
            daCamera.UseCloseShot();
            daCamera.HandlePlayerCameraControls();
            // Set only after daCamera is assigned, so that OnUpdate can call
            // HandlePlayerCameraControls on it.
            inGame = true;
            UnityEngine.GameObject.Find("Main Camera Brain").SetActive(true);
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            base.OnSceneWasLoaded(buildIndex, sceneName);
            // Each scene load stops the per-frame camera handling until spawnDaFallGuy sets inGame
            // again.
            inGame = false;
            if (sceneName == "MainMenu")
            {
                // These objects are looked up by name for finishLoading and OnUpdate, and the two
                // options submenus are hidden.
                menuScreen = UnityEngine.GameObject.Find("Prefab_UI_Menus_TopBar");
                nameTag = UnityEngine.GameObject.Find("NameTagUserNameText");
                mainmenumanager = UnityEngine.GameObject.Find("MainMenuManager");
                crownsObj = UnityEngine.GameObject.Find("CurrencyTextCrown");
                kudosObj = UnityEngine.GameObject.Find("CurrencyTextKudos");
                UnityEngine.GameObject.Find("OptionsSubMenuSupport").SetActive(false);
                UnityEngine.GameObject.Find("OptionsSubMenuTutorial").SetActive(false);
            } else
            {
                // Outside the main menu the references are dropped, so menu code needs a fresh
                // MainMenu load to work again.
                menuScreen = null;
                nameTag = null;
                mainmenumanager = null;
                crownsObj = null;
                kudosObj = null;
            }
        }

        /// <summary>
        /// Verifies the credentials. A reply of "-1" or "Invalid parameters." quits the
        /// application. Any other reply must parse as a long, and that same string is then passed
        /// on as the id used by finishLoading.
        /// </summary>
        public async void preload()
        {
            using HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri("http://game-server.example/");
            using HttpResponseMessage verifyReq = await httpClient.GetAsync("users/verifyCredentials.php?ign=" + Uri.EscapeDataString(username) + "&pswd=" + Uri.EscapeDataString(password));
            string verifyRes = await verifyReq.Content.ReadAsStringAsync();
            if (verifyRes == "-1")
            {
                LoggerInstance.Error("Failed to log in.\nUsername or password is invalid.");
                UnityEngine.Application.Quit();
            }
            
            else if (verifyRes == "Invalid parameters.")
            {
                LoggerInstance.Error("No launch arguments?!?!?!");
                UnityEngine.Application.Quit();
            }
            
            else
            {
                try {
                    // The parsed value is discarded; parsing only checks that the reply is
                    // numeric. A non-numeric reply throws, is logged together with the raw
                    // response, and quits the application.
                    long.Parse(verifyRes);
                    LoggerInstance.Msg("Successfully logged in!");
                    finishLoading(verifyRes);
                }
                catch (Exception ex)
                {
                    LoggerInstance.Error("An error occurred logging in!\n\nException: " + ex.Message + "\nServer Response: " + verifyRes);
                    UnityEngine.Application.Quit();
                }
            }
        }

        /// <summary>
        /// Polls every 25 ms until the name tag reads "Fall Guy" and only then writes its own text.
        /// If the label never shows that text, the loop never ends.
        /// </summary>
        public async void finishLoading(string daDisc)
        {
            TMPro.TextMeshProUGUI nameTagTxt = nameTag.GetComponent<TMPro.TextMeshProUGUI>();
            TMPro.TextMeshProUGUI crownsTxt = crownsObj.GetComponent<TMPro.TextMeshProUGUI>();
            TMPro.TextMeshProUGUI kudosTxt = kudosObj.GetComponent<TMPro.TextMeshProUGUI>();
            while (nameTagTxt.text != "Fall Guy")
            {
                await Task.Delay(25);
            }
            nameTagTxt.text = "Loading User Data...";
            UnityEngine.GameObject.Find("FGPartyButtonAddFriends").SetActive(false);
            UnityEngine.GameObject.Find("FGPartyLoadingRoom").SetActive(false);
            UnityEngine.GameObject.Find("FGPartyButtonGroupMenu").SetActive(false);

            using HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri("http://game-server.example/");
            using HttpResponseMessage usernameReq = await httpClient.GetAsync("users/getUsername.php?discId=" + daDisc);
            string usernameRes = await usernameReq.Content.ReadAsStringAsync();
            using HttpResponseMessage crownsReq = await httpClient.GetAsync("users/getCrownCount.php?discId=" + daDisc + "&dataValue=crowns");
            string crownsRes = await crownsReq.Content.ReadAsStringAsync();
            using HttpResponseMessage kudosReq = await httpClient.GetAsync("users/getCrownCount.php?discId=" + daDisc + "&dataValue=kudos");
            string kudosRes = await kudosReq.Content.ReadAsStringAsync();
            nameTagTxt.text = usernameRes;
            crownsTxt.text = crownsRes;
            kudosTxt.text = kudosRes;
            cachedName = usernameRes;
            cachedCrowns = crownsRes;
            cachedKudos = kudosRes;

            // The menu character is reached two children deep under each holder. The name check
            // guards only the main plinth child before all three models are recoloured.
            Transform daChar = GameObject.Find("CharacterAndPlinthHolder_Main").transform.GetChild(0).GetChild(0);
            Transform daLockerChar = GameObject.Find("CharacterAndPlinthHolder_LeftSide").transform.GetChild(0).GetChild(0);
            UnityEngine.GameObject daLoadingChar = GameObject.Find("LobbyCharacter");
            if (daChar.name == "PB_UI_Character")
            {
                FallguyCustomisationHandler daCustomization = daChar.GetComponent<FallguyCustomisationHandler>();
                FallguyCustomisationHandler daCustomization2 = daLockerChar.GetComponent<FallguyCustomisationHandler>();
                FallguyCustomisationHandler daCustomization3 = daLoadingChar.GetComponent<FallguyCustomisationHandler>();

                // Colour components are in the 0–1 range with full alpha. The same colour is used
                // for the body and the second body argument, and metallic is set to zero on each
                // model.
                UnityEngine.Color daColor = new UnityEngine.Color();
                daColor.r = 0.98f;
                daColor.g = 0.22f;
                daColor.b = 0.45f;
                daColor.a = 1;
                daCustomization.UpdateBodyColours(daColor, daColor);
                daCustomization.UpdateMetallic(0, 0);
                
                daCustomization2.UpdateBodyColours(daColor, daColor);
                daCustomization2.UpdateMetallic(0, 0);

                daCustomization3.UpdateBodyColours(daColor, daColor);
                daCustomization3.UpdateMetallic(0, 0);

                // cachedColor is only set when the plinth check passes, and the spawned player in
                // gameplay reuses it.
                cachedColor = daColor;
            }
            else { LoggerInstance.Warning("Failed to get MM plinth character."); }
        }

        /// <summary>
        /// Adds a query only for a non-empty id: ("a.php", "5") gives "a.php?discId=5", while
        /// ("a.php", "") returns "a.php" unchanged.
        /// </summary>
        private string formatUrl(string url, string discId)
        {
            string daFormattedUrl = url;
            if (discId != "") daFormattedUrl = daFormattedUrl + "?discId=" + discId;
            return daFormattedUrl;
        }

        public override void OnUpdate()
        {
            // Camera controls run each frame only while a spawned player exists.
            if (inGame)
            {
                daCamera.HandlePlayerCameraControls();
            }
            base.OnUpdate();
            // Any of click, space, enter or return counts, but only on the menu, before the real
            // menu is shown, and while the boot splash is on slide index 3. Because &&
            // short-circuits, the splash lookup happens only after the input and menu flags pass.
            if ((UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetKeyDown("space") || UnityEngine.Input.GetKeyDown("enter") || UnityEngine.Input.GetKeyDown("return")) && isOnMenu && !isOnRealMenu && UnityEngine.GameObject.Find("Prefab_UI_BootSplash").GetComponent<SlideShowViewModel>()._activeSlideIndex == 3)
            {
                // Hides the title screen, shows the cached top bar, and starts the login chain
                // once.
                UnityEngine.GameObject daTitlescreen = UnityEngine.GameObject.Find("Prefab_UI_TitleScreen");
                daTitlescreen.SetActive(false);
                menuScreen.SetActive(true);
                isOnRealMenu = true;
                LoggerInstance.Msg("Entering *true* main menu");
                LoggerInstance.Msg("Loading player data...");
                preload();
            }
        }
    }

    public class Gameplay
    {
        /// <summary>
        /// Reads networkedObjectPrefabs from the global game state client's CommonConfig by
        /// reflection. It returns element 4 when the value is an Il2Cpp list of GameObjects, and
        /// null otherwise.
        /// </summary>
        public static UnityEngine.GameObject getFallGuy()
        {
            UnityEngine.GameObject gameStateClient = UnityEngine.GameObject.Find("(singleton) FGClient.GlobalGameStateClient");
            FGClient.GlobalGameStateClient daGameInfo = gameStateClient.GetComponent<FGClient.GlobalGameStateClient>();
            System.Type daGameInfoType = daGameInfo.CommonConfig.GetType();
            System.Reflection.PropertyInfo daProp = daGameInfoType.GetProperty("networkedObjectPrefabs");
            object daValue = daProp.GetValue(daGameInfo.CommonConfig);
            if (daValue is Il2CppSystem.Collections.Generic.List<UnityEngine.GameObject> daGameObjects)
            {
                return daGameObjects[4];
            } else
            {
                return null;
            }
        }
    }
}
