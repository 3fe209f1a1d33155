using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CameraLocation = CameraParent.TransformAnalogue;

public class TitleSceneController : MonoBehaviour
{
/// <summary>
/// The controller for the title scene - registered as an event handler for the aysnc operation and title state change event ('EndBuildOut'), for which the next scene is loaded. 
/// </summary>
[SerializeField] Titles TitleScript;
[SerializeField] Camera Camera;
[SerializeField] Elroro.Data.SceneDataExchange Exchange;
[SerializeField] GameObject SceneParent;

AsyncOperation SceneLoad;

// Start is called before the first frame update
void Start()
{
//init camera transform
CameraLocation transform = CameraParent.GetTransform(LocationName.StartingPosition);

Camera.transform.localPosition = transform.position;
Camera.transform.localRotation = transform.rotation;

StartCoroutine(Init());
}

IEnumerator Init()
{
// Waits one frame so other Start methods run before the loaders are touched.
yield return null;

// Clears listeners first so repeat visits to this scene do not stack handlers.
GameDataLoader.ClearListeners();
GameDataLoader.OnGameDataFetched += OnGameDataFetched;
GameDataLoader.OnGameDataError += OnGameDataError;
GameDataLoader.FetchGameData();
}

private void OnGameDataFetched(Elroro.Data.GameData d)
{
// Exchange is read by the next scene, so writes go under its lock.
lock (Exchange.Lock)
{
Exchange.Data = d;
}

GameParamsLoader.ClearListeners();
GameParamsLoader.OnGameParamsLoaded += OnGameParamsLoaded;
GameParamsLoader.OnGameParamsError += OnGameParamsError;
GameParamsLoader.FetchGameParams( d );
}

private void OnGameDataError()
{
Debug.LogError("Failed to load game data");
}

private void OnGameParamsLoaded(GameParams gameParams)
{
lock (Exchange.Lock)
{
Exchange.Params = gameParams;
Exchange.IsReady = true; //we have game data and game params, which is all we need to start the game - the next scene will have its own object pools for spinning up entities such as the calendar
}

// Scene loading starts only once both data and params are in the exchange.
StartCoroutine(EnterNextScene());
// Subscribed after loading starts; a title state change raised before this point is not seen.
TitleScript.TitleStateChange += OnTitleStateChange; //register listener
}

private void OnTitleStateChange(object sender, TitleBuildArgs e)
{
//check for state 'EndBuildOut', do stuff!
if (e.State == TitleBuildState.EndBuildOut)
{
SceneParent.SetActive(false);
}
}

IEnumerator EnterNextScene()
{
// Both loaders have delivered by now, so their listeners are dropped before the scene change.
GameDataLoader.ClearListeners();
GameParamsLoader.ClearListeners();

//load the next scene, we have our data to it in memory. Don't activate this next scene, it will merge with this scene on load bleurgh!
SceneLoad = SceneManager.LoadSceneAsync("MainScene", LoadSceneMode.Additive);
// Held back so the main scene can load in the background while the title stays on screen.
SceneLoad.allowSceneActivation = false;

// With activation held, Unity reports progress only up to 0.9, so waiting past 0.89 means loading
// is done apart from activation.
while (SceneLoad.progress < 0.89)
{
Debug.Log(SceneLoad.progress);
yield return null;
}

yield return InitNextScene();
}

IEnumerator InitNextScene()
{
// Activation must be allowed or isDone never becomes true.
SceneLoad.allowSceneActivation = true;

while (!SceneLoad.isDone)
{
yield return null;
}

TitleScript.AnimateOut();

//next scene is loaded, set it as active
Scene mainScene = SceneManager.GetSceneByName("MainScene");
// Made active so new objects and lighting settings belong to the main scene.
SceneManager.SetActiveScene(mainScene);
}

private void OnGameParamsError(string error)
{
Debug.LogError(error);
}

// Update is called once per frame
void Update()
{

}
}
