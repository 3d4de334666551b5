// Stand-in for the game with MelonLoader: loads the mod as MelonLoader does, builds the main menu and a Tip Toe round in code,
// calls the mod's callbacks as scenes load and frames pass, and prints what the player sees.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using MelonLoader;
using UnityEngine;
using FG.Common;
using FGClient;
using TMPro;

// MelonLoader looks for mods in its Mods folder. Here, instead, the mod assembly is loaded by a
// fixed name, and the type that its MelonInfo attribute names is created directly.
MelonInfoAttribute info = Assembly.Load("FallGuysRestoration").GetCustomAttribute<MelonInfoAttribute>();
MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
bool quit = false;
Application.quitting += () => quit = true;
// As in Unity, the mod's awaits resume on the main thread, between frames.
FrameContext mainThread = new FrameContext();
SynchronizationContext.SetSynchronizationContext(mainThread);
mod.OnApplicationStart();

SlideShowViewModel splash = new GameObject("Prefab_UI_BootSplash").AddComponent<SlideShowViewModel>();
GameObject[] menu = Array.ConvertAll(new[] { "Prefab_UI_TitleScreen", "Prefab_UI_Menus_TopBar", "MainMenuManager", "OptionsSubMenuSupport", "OptionsSubMenuTutorial", "FGPartyButtonAddFriends", "FGPartyLoadingRoom", "FGPartyButtonGroupMenu" }, name => new GameObject(name));
TextMeshProUGUI nameTag = new GameObject("NameTagUserNameText").AddComponent<TextMeshProUGUI>();
nameTag.text = "Fall Guy";
TextMeshProUGUI crowns = new GameObject("CurrencyTextCrown").AddComponent<TextMeshProUGUI>();
TextMeshProUGUI kudos = new GameObject("CurrencyTextKudos").AddComponent<TextMeshProUGUI>();
FallguyCustomisationHandler[] characters = { PlinthCharacter("CharacterAndPlinthHolder_Main"), PlinthCharacter("CharacterAndPlinthHolder_LeftSide"), new GameObject("LobbyCharacter").AddComponent<FallguyCustomisationHandler>() };
mod.OnSceneWasLoaded(1, "MainMenu");
mod.OnSceneWasInitialized(1, "MainMenu");

for (int slide = 0; slide <= 3; slide++)
{
    splash._activeSlideIndex = slide;
    Frame("space");
}
// Unlike the game, the run stops after at most 400 frames, once the game quits, or once the name
// tag shows something other than its starting or loading text.
for (int frame = 0; frame < 400 && !quit && nameTag.text is "Fall Guy" or "Loading User Data..."; frame++)
{
    Frame();
}
if (quit)
{
    Console.WriteLine("The game quit.");
    return;
}
Console.WriteLine("Name tag: " + nameTag.text);
Console.WriteLine("Crowns: " + crowns.text);
Console.WriteLine("Kudos: " + kudos.text);
foreach (GameObject menuObject in menu)
{
    Console.WriteLine(menuObject.name + (menuObject.activeSelf ? ": shown" : ": hidden"));
}
foreach (FallguyCustomisationHandler character in characters)
{
    Console.WriteLine(character.name + " body colour: " + character.bodyColour);
}

GameObject fallGuyPrefab = new GameObject("PB_FallGuy");
fallGuyPrefab.AddComponent<FallGuysCharacterController>();
fallGuyPrefab.AddComponent<FallGuysCharacterControllerInput>().enabled = false;
fallGuyPrefab.AddComponent<FallguyCustomisationHandler>();
GlobalGameStateClient gameState = new GameObject("(singleton) FGClient.GlobalGameStateClient").AddComponent<GlobalGameStateClient>();
for (int i = 0; i < 4; i++)
{
    gameState.CommonConfig.networkedObjectPrefabs.Add(new GameObject("NetworkedObject" + i));
}
gameState.CommonConfig.networkedObjectPrefabs.Add(fallGuyPrefab);
GameObject introCams = new GameObject("IntroCams");
CameraDirector cameraDirector = new GameObject("Main Camera Brain").AddComponent<CameraDirector>();
mod.OnSceneWasLoaded(2, "FallGuy_TipToe");
mod.OnSceneWasInitialized(2, "FallGuy_TipToe");
for (int frame = 0; frame < 5; frame++)
{
    Frame();
}
GameObject fallGuy = GameObject.Find("FallGuy");
FallGuysCharacterController controller = fallGuy.GetComponent<FallGuysCharacterController>();
FallGuysCharacterControllerInput input = fallGuy.GetComponent<FallGuysCharacterControllerInput>();
Console.WriteLine("FallGuy at " + fallGuy.transform.position + ", body colour: " + fallGuy.GetComponent<FallguyCustomisationHandler>().bodyColour);
Console.WriteLine("Local player: " + controller.IsLocalPlayer + ", controlled locally: " + controller.IsControlledLocally);
Console.WriteLine("Input enabled: " + input.enabled + ", accepting input: " + input.AcceptInput + ", player index: " + input.PlayerIndex);
Console.WriteLine("Camera on " + cameraDirector.desiredCloseTarget?.name + " at " + cameraDirector.transform.position);
Console.WriteLine("IntroCams hidden: " + !introCams.activeSelf);
Console.WriteLine("Cursor: " + Cursor.lockState + ", visible: " + Cursor.visible);

// The player leaves the level: its objects are destroyed as the next scene loads.
GameObject.Destroy(fallGuy);
GameObject.Destroy(cameraDirector.gameObject);
mod.OnSceneWasLoaded(3, "Lobby");
mod.OnSceneWasInitialized(3, "Lobby");
Frame();
Console.WriteLine("Left Tip Toe.");

FallguyCustomisationHandler PlinthCharacter(string holderName)
{
    GameObject plinth = new GameObject(holderName + "_Plinth");
    plinth.transform.SetParent(new GameObject(holderName).transform);
    GameObject character = new GameObject("PB_UI_Character");
    character.transform.SetParent(plinth.transform);
    return character.AddComponent<FallguyCustomisationHandler>();
}

void Frame(params string[] pressed)
{
    Input.pressedThisFrame.UnionWith(pressed);
    mod.OnUpdate();
    Input.pressedThisFrame.Clear();
    mainThread.RunPosted();
    Thread.Sleep(25);
}

class FrameContext : SynchronizationContext
{
    ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

    public override void Post(SendOrPostCallback callback, object state)
    {
        posted.Enqueue((callback, state));
    }

    public void RunPosted()
    {
        while (posted.TryDequeue(out (SendOrPostCallback callback, object state) work))
        {
            work.callback(work.state);
        }
    }
}
