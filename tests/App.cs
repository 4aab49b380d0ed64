// The program as the README starts it: the stub server (in-process, on a free port) and the example's scene on the
// stand-in loop, with a fresh data folder. Tests drive it with the example's own commands.
using PurpleExample;
using PurpleStubServer;
using TMPro;
using UnityEngine;

namespace PurpleTests;

/// <summary>
/// Each App owns one stub server, one data folder path and the redirected console. Dispose puts the
/// console back, destroys the SimpleSQLManager objects and disposes the server, whether it was made
/// here or passed in.
/// </summary>
public sealed class App : IDisposable
{
    public StubServer Server { get; }
    public string DataPath { get; }
    readonly StringWriter log = new();
    readonly TextWriter console = Console.Out;

    public App(string reBrandCode = null, string dataPath = null, StubServer server = null, Action beforeStart = null)
    {
        // Port 0 lets the OS pick a free port. StartAsync runs on the thread pool and is then
        // waited on, so the constructor stays synchronous.
        Server = server ?? Task.Run(() => StubServer.StartAsync(0)).GetAwaiter().GetResult();
        // Passing a dataPath reopens earlier saved data, as J1 does; otherwise a new temp folder
        // is made.
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("purple-test").FullName;
        // Everything the program writes to the console goes into Log until Dispose restores the
        // original writer.
        Console.SetOut(log);
        UnityHost.Reset(DataPath);
        Scene.Build(reBrandCode);
        EndPointData points = ScreenManager.Instance.endPointData;
        foreach (var field in typeof(EndPointClass).GetFields())
            field.SetValue(points.endpoint, ((string)field.GetValue(points.endpoint)).Replace("http://127.0.0.1:5317", Server.BaseUrl));
        // Announcement image URLs get the same swap, so images come from this server.
        points.app_announce.ForEach(a => a.image = a.image.Replace("http://127.0.0.1:5317", Server.BaseUrl));
        beforeStart?.Invoke();
        // Half a second of frames lets the start run before the test acts.
        Wait(0.5f);
    }

    // Everything the program printed so far.
    public string Log => log.ToString();

    /// <summary>
    /// One frame runs after each command, so its effects show before the caller asserts.
    /// </summary>
    public string Run(string command)
    {
        string output = Commands.Execute(command);
        UnityHost.Frame();
        return output;
    }

    public void Wait(float seconds) => UnityHost.RunFor(seconds);

    /// <summary>
    /// On timeout, the assertion fails and shows the whole log.
    /// </summary>
    public void Until(Func<bool> condition, float timeout = 15) => Assert.True(UnityHost.RunUntil(condition, timeout), "timed out; log:\n" + Log);

    public void UntilLog(string text, float timeout = 15) => Until(() => Log.Contains(text), timeout);

    public object Value(string path) => Commands.Value(path);

    public string Text(string path) => Value(path) switch { TMP_InputField i => i.text, TMP_Text t => t.text, var v => v?.ToString() };

    /// <summary>
    /// activeInHierarchy counts an object under a hidden parent as inactive. Values that are
    /// neither GameObject nor Component, including null, count as inactive.
    /// </summary>
    public bool Active(string path) => Value(path) switch { GameObject go => go.activeInHierarchy, Component c => c.gameObject.activeInHierarchy, _ => false };

    public string Toast => Text("ScreenManager.toastText");

    /// <summary>
    /// Single throws unless exactly one of these screens is active, so reading Screen also checks
    /// that.
    /// </summary>
    public string Screen => new[] { "dataFetchScreen", "deshBoardScreen", "detailScreen", "profileScreen", "playlistScreen", "allLoginsScreen", "purpleLogInScreen", "settingScreen" }
        .Single(s => Active("ScreenManager." + s));

    public List<string> Listed(string component) => Commands.Clones(component).Select(c => c.name).ToList();

    /// <summary>
    /// This is a substring match over "METHOD /path?query", so a part such as "/account/api/"
    /// counts every account API call.
    /// </summary>
    public int CountRequests(string pathPart) => Server.Requests.Count(r => r.Contains(pathPart));

    // J8: an Xtream playlist of the stub server's user, added from the login options.
    public void AddXtream(string name = "Demo", string user = "demo", string password = "demo123")
    {
        // AddXtream works from the account screen or the playlists. For option 1, the server
        // address goes in epgURLInput.
        if (Screen == "purpleLogInScreen") Run("call PurpleLoginManager.Button_Skip");
        if (Screen == "playlistScreen") Run("call PlaylistManager.Button_AddPlaylist");
        Run("call AllLoginManager.Button_LoginOption 1");
        Run("type AllLoginManager.playlistNameInput " + name);
        Run("type AllLoginManager.playlistURLInput " + user);
        Run("type AllLoginManager.passwordInput " + password);
        Run("type AllLoginManager.epgURLInput " + Server.BaseUrl);
        Run("call AllLoginManager.Button_Submit");
    }

    // J5: the account login through the login screen's inputs.
    public void Login()
    {
        if (Screen == "playlistScreen") Run("call PlaylistManager.Button_AddPlaylist");
        if (Screen == "allLoginsScreen") Run("call AllLoginManager.Button_PurpleLoginOption");
        Run("type PurpleLoginManager.email ada@purple.test");
        Run("type PurpleLoginManager.password secret123");
        Run("call PurpleLoginManager.Button_Submit");
        // Login returns only once the login is saved, the playlists are shown and the loader is
        // gone after a further 0.2 s.
        Until(() => GlobleManager.HasPurpleLogin() && Screen == "playlistScreen");
        Wait(0.2f);
        Until(() => !Active("ScreenManager.loader"));
    }

    // J17: a new profile on the open cloud playlist's profile screen, then opened.
    public void OpenNewProfile(string name)
    {
        Until(() => Screen == "profileScreen");
        Run("call ProfileManager.Button_AddProfile");
        Run("type ProfileManager.nameInput " + name);
        Run("call ProfileManager.Button_SubmitOnCreateProfile");
        Until(() => Listed("ProfileButtonPrefab").Count == 1);
        Wait(0.1f);
        Run("press ProfileButtonPrefab 1 pButton");
    }

    // J18: open the first playlist and load everything, pressing the popups' buttons as a user would.
    public void OpenAndLoad()
    {
        Until(() => Commands.Clones("PlaylistButtonPrefab").Count > 0);
        Wait(0.2f); // the button listens from its Start, a frame after it is made
        Run("press PlaylistButtonPrefab 1");
        // Pressing the playlist can raise the load popup or the skip popup, or open the dashboard
        // or the profile screen directly.
        Until(() => Active("ScreenManager.loadDataPopup") || Active("DataFetchManager.skipPopup") || Screen == "deshBoardScreen" || Screen == "profileScreen");
        if (Active("ScreenManager.loadDataPopup")) Run("click ScreenManager.loadDataYesButton");
        // The skip popup can come up to twice; each time, startIn is clicked until the dashboard
        // shows.
        for (int i = 0; i < 2; i++)
        {
            Until(() => Active("DataFetchManager.skipPopup") || Screen == "deshBoardScreen");
            if (Active("DataFetchManager.skipPopup")) Run("click DataFetchManager.startIn");
        }
        // Loading every category can take longer, so this wait allows 30 s.
        Until(() => Screen == "deshBoardScreen" && Log.Contains("All XStream Data Get completed"), 30);
        Wait(0.5f);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // Unity's Destroy takes effect at the end of a frame, so the frame that follows carries it
        // out before the server stops.
        foreach (var db in UnityHost.FindAll<SimpleSQL.SimpleSQLManager>()) UnityEngine.Object.Destroy(db);
        UnityHost.Frame();
        // The server is disposed on the thread pool and waited on, as in the constructor.
        Task.Run(() => Server.DisposeAsync().AsTask()).GetAwaiter().GetResult();
    }
}
