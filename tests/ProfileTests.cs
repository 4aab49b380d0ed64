/*
 * End-to-end tests that drive the app through the scripted App harness. Most tests log in, add an
 * Xtream playlist and open it, then work the profile screen by calling ProfileManager methods,
 * typing into inputs and pressing list buttons by 1-based index. Results are checked three ways:
 * screen state and toast text, profiles stored in the local PurpleDB, and requests the fake server
 * recorded. SetPin and PickAvatar assume an add or edit form is already open. One test also calls
 * the server's cloud API directly to seed profiles.
 */
using System.Text;
using PurpleExample;
using UnityEngine;

namespace PurpleTests;

public class ProfileTests
{
    /// <summary>
    /// Read anew on each access, so assertions see the database after the app's latest writes.
    /// </summary>
    static List<ProfileDataClass> Profiles => PurpleDB.Instance.GetAllProfileDB();

    // Logged in, an Xtream playlist added (so in the cloud) and opened: its profile list.
    static string OpenCloudPlaylist(App app, Action beforeOpen = null)
    {
        app.Login();
        app.AddXtream();
        // Waiting for exactly one playlist button makes the press below hit the playlist just
        // added; the short wait lets the list settle before input.
        app.Until(() => app.Screen == "playlistScreen" && app.Listed("PlaylistButtonPrefab").Count == 1);
        app.Wait(0.2f);
        // Runs after the playlist exists but before it is opened, so anything stored here is seen
        // when the profile list first loads.
        beforeOpen?.Invoke();
        app.Run("press PlaylistButtonPrefab 1");
        // -1 skips the count check; callers that know the count wait again with it.
        ShowsProfiles(app, -1);
        return ProfileManager.Instance.openPlaylist.id;
    }

    static void ShowsProfiles(App app, int count)
    {
        // A negative count waits only for the profile screen with the loader hidden; otherwise it
        // also waits until that many profile buttons are listed.
        app.Until(() => app.Screen == "profileScreen" && !app.Active("ScreenManager.loader") && (count < 0 || app.Listed("ProfileButtonPrefab").Count == count));
        app.Wait(0.1f);
    }

    static void SetPin(App app, string pin, string confirm)
    {
        // Opens the set-PIN panel before filling both inputs; per Pin_needs_four_digits_twice, a
        // valid pair closes the panel and turns secureOnImage on.
        app.Run("call ProfileManager.Button_SecureProfile");
        app.Run("type ProfileManager.pinInput " + pin);
        app.Run("type ProfileManager.confirmPinInput " + confirm);
        app.Run("call ProfileManager.Button_SubmitOnSetPin");
    }

    static void PickAvatar(App app, int n)
    {
        app.Run("call ProfileManager.GetAllProfileImageFromApi");
        // The fake server serves four avatar buttons; in these tests 2 picks avatar-fox and 1
        // picks avatar-cat.
        app.Until(() => app.Listed("PIButtonPrefab").Count == 4);
        app.Wait(0.1f);
        app.Run("press PIButtonPrefab " + n);
    }

    /// <summary>
    /// Takes the latest matching request, so repeated calls report the newest body; throws if
    /// nothing matched.
    /// </summary>
    static string Body(App app, string method, string pathPart) => app.Server.Received.Last(r => r.Method == method && r.Path.Contains(pathPart)).Body;

    // The cloud's profile API, as another device of the account uses it.
    static string Post(HttpClient http, string url, string json, string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        // A null token sends no Authorization header, as for the login call itself.
        if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
        // Blocks on the reply and returns the raw body without checking the status.
        return http.Send(request).Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void J17_Create_profile_with_pin_and_avatar_then_open_it_with_the_pin()
    {
        using var app = new App();
        OpenCloudPlaylist(app);
        Assert.Empty(app.Listed("ProfileButtonPrefab"));
        Assert.True(app.Active("ProfileManager.addProfileButton"));

        app.Run("call ProfileManager.Button_AddProfile");
        Assert.Equal("Add Profile", app.Text("ProfileManager.headerText"));
        // Submitting with an empty name first checks the name-required toast.
        app.Run("call ProfileManager.Button_SubmitOnCreateProfile");
        Assert.Equal("Please enter name", app.Toast);
        app.Run("type ProfileManager.nameInput Kid");
        SetPin(app, "1234", "1234");
        Assert.True(app.Active("ProfileManager.secureOnImage"));
        PickAvatar(app, 2);
        Assert.Equal("1. Animals\n2. Heroes", app.Run("list PICategoryPrefab"));
        // Picking an avatar closes the image panel.
        Assert.False(app.Active("ProfileManager.profileImagesPanel"));
        app.Run("call ProfileManager.Button_SubmitOnCreateProfile");
        ShowsProfiles(app, 1);

        ProfileDataClass kid = Assert.Single(Profiles);
        Assert.Equal(("Kid", "1234", app.Server.BaseUrl + "/images/avatar-fox.png"), (kid.profile_name, kid.pin, kid.profile_image));
        Assert.False(string.IsNullOrEmpty(kid.profile_id));
        // The PIN travels in the create request's JSON as well as being kept locally.
        Assert.Contains("\"pin\":\"1234\"", Body(app, "POST", "/cloud/profiles"));

        app.Run("call ProfileManager.Button_AddProfile");
        app.Run("type ProfileManager.nameInput Kid");
        app.Run("call ProfileManager.Button_SubmitOnCreateProfile");
        // A second profile with the same name is refused with this exact toast; Escape then leaves
        // the form.
        Assert.Equal("Profile name should ne unique", app.Toast);
        app.Run("key Escape");

        // pButton is the main button of the first profile; with a PIN set it shows the enter-PIN
        // panel instead of opening.
        app.Run("press ProfileButtonPrefab 1 pButton");
        Assert.True(app.Active("ProfileManager.enterPinPanel"));
        app.Run("type ProfileManager.enterPinInput 4321");
        app.Run("call ProfileManager.Button_SubmitOnEnterPinPanel");
        Assert.Equal("Please Enter Correct Pin", app.Toast);
        // A wrong PIN leaves no profile open.
        Assert.Null(ProfileManager.Instance.openProfile?.profile_name);
        app.Run("type ProfileManager.enterPinInput 1234");
        app.Run("call ProfileManager.Button_SubmitOnEnterPinPanel");
        Assert.False(app.Active("ProfileManager.enterPinPanel"));
        Assert.Equal("Kid", ProfileManager.Instance.openProfile.profile_name);
        // Opening the profile starts the Xtream data fetch, seen through this log line.
        app.UntilLog("Xstream Data-Fetch");
    }

    [Fact]
    public void J17_Edit_profile_name_image_and_pin_then_delete_it()
    {
        using var app = new App();
        OpenCloudPlaylist(app);
        app.Run("call ProfileManager.Button_AddProfile");
        app.Run("type ProfileManager.nameInput Kid");
        app.Run("call ProfileManager.Button_SubmitOnCreateProfile");
        ShowsProfiles(app, 1);

        // The profile has no PIN yet, so its edit button opens the form directly, filled with the
        // current name.
        app.Run("press ProfileButtonPrefab 1 eButton");
        Assert.Equal(("Edit Profile", "Kid"), (app.Text("ProfileManager.headerText"), app.Text("ProfileManager.nameInput")));
        app.Run("type ProfileManager.nameInput Teen");
        SetPin(app, "4321", "4321");
        PickAvatar(app, 1);
        app.Run("call ProfileManager.Button_SubmitOnCreateProfile");
        // Each edit goes out as its own PUT; waiting for the new PIN in the database comes before
        // the checks below.
        app.Until(() => Profiles[0].pin == "4321");
        ShowsProfiles(app, 1);
        ProfileDataClass teen = Assert.Single(Profiles);
        Assert.Equal(("Teen", app.Server.BaseUrl + "/images/avatar-cat.png"), (teen.profile_name, teen.profile_image));
        Assert.Contains("Teen", Body(app, "PUT", "/rename"));
        Assert.Contains("avatar-cat", Body(app, "PUT", "/change_profile_image"));
        Assert.Contains("4321", Body(app, "PUT", "/change_pin"));

        // A PIN typed for a profile that was not added stays out of the next rename; Escape on the list goes to the playlists.
        app.Run("call ProfileManager.Button_AddProfile");
        SetPin(app, "2468", "2468");
        app.Run("key Escape");
        // The profile now has PIN 4321, so editing asks for it before the form opens.
        app.Run("press ProfileButtonPrefab 1 eButton");
        app.Run("type ProfileManager.enterPinInput 4321");
        app.Run("call ProfileManager.Button_SubmitOnEnterPinPanel");
        app.Run("type ProfileManager.nameInput Teens");
        app.Run("call ProfileManager.Button_SubmitOnCreateProfile");
        app.Until(() => Profiles[0].profile_name == "Teens");
        ShowsProfiles(app, 1);
        // Still only one change_pin request, so the 2468 typed into the abandoned add form never
        // reached the rename.
        Assert.Equal(("4321", 1), (Profiles[0].pin, app.CountRequests("/change_pin")));
        app.Run("key Escape");
        Assert.Equal("playlistScreen", app.Screen);
        Assert.False(app.Active("ScreenManager.exitPopup"));
        app.Run("press PlaylistButtonPrefab 1");
        ShowsProfiles(app, 1);

        // In delete mode, pressing a profile goes through the PIN check and then a confirm popup.
        app.Run("call ProfileManager.Button_DeleteProfile");
        app.Run("press ProfileButtonPrefab 1 pButton");
        app.Run("type ProfileManager.enterPinInput 4321");
        app.Run("call ProfileManager.Button_SubmitOnEnterPinPanel");
        Assert.Equal("DELETE PROFILE", app.Text("ScreenManager.exitTitleText"));
        app.Run("click ScreenManager.exitYesButton");
        ShowsProfiles(app, 0);
        Assert.Empty(Profiles);
        // The delete carries the profile id saved earlier as a query parameter.
        Assert.Equal(1, app.CountRequests("DELETE /cloud/profiles/delete?profile_id=" + teen.profile_id));
    }

    [Fact]
    public void J17_Failed_profile_delete_hides_the_loader_and_says_so()
    {
        using var app = new App();
        OpenCloudPlaylist(app);
        app.Run("call ProfileManager.Button_AddProfile");
        app.Run("type ProfileManager.nameInput Kid");
        app.Run("call ProfileManager.Button_SubmitOnCreateProfile");
        ShowsProfiles(app, 1);
        var login = GlobleManager.GetPurplelogin();
        // A token the fake server rejects makes the delete call fail.
        login.data.access_token = "expired";
        GlobleManager.SavePurpleLogin(login);

        app.Run("call ProfileManager.Button_DeleteProfile");
        app.Run("press ProfileButtonPrefab 1 pButton");
        // Without a PIN the press leads straight to the confirm popup.
        app.Run("click ScreenManager.exitYesButton");
        app.UntilLog("/cloud/profiles/delete");
        // Waiting for the single request and the hidden loader puts the toast check after the
        // failure handling.
        app.Until(() => app.CountRequests("DELETE /cloud/profiles/delete") == 1 && !app.Active("ScreenManager.loader"));
        Assert.Equal("Something went wrong, Please try after sometime", app.Toast);
        Assert.Single(Profiles);
    }

    [Fact]
    public void J17_Local_profiles_go_to_the_cloud_and_the_list_stops_at_five()
    {
        using var app = new App();
        string playlistId = OpenCloudPlaylist(app, () =>
        {
            string id = PurpleDB.Instance.GetAllPlaylistsDB()[0].id;
            PurpleDB.Instance.AddProfileDB(new ProfileDataClass { playlist_id = id, profile_name = "Offline", pin = "" });
            using var http = new HttpClient();
            // Splitting the login JSON on quotes and taking part 3 reads the first key's string
            // value: {"t":"abc"} splits into {, t, :, abc.
            string token = Post(http, app.Server.BaseUrl + "/cloud/login", "{\"username\":\"1001\"}", null).Split('"')[3];
            // Four cloud profiles plus the local one give five.
            for (int i = 1; i <= 4; i++)
                Post(http, app.Server.BaseUrl + "/cloud/profiles", $"{{\"playlist_id\":\"{id}\",\"profile_name\":\"Cloud {i}\",\"pin\":\"\"}}", token);
        });
        ShowsProfiles(app, 5);
        // The local-only profile is uploaded while the list loads.
        Assert.Contains("Offline", Body(app, "POST", "/cloud/profiles"));
        Assert.All(Profiles, p => Assert.False(string.IsNullOrEmpty(p.profile_id)));
        Assert.Equal(5, Profiles.Count(p => p.playlist_id == playlistId));
        // With five profiles the add button is hidden.
        Assert.False(app.Active("ProfileManager.addProfileButton"));
    }

    [Theory]
    [InlineData("", "", "Please enter pin")]
    [InlineData("123", "1234", "Pin length should be 4")]
    [InlineData("1234", "", "Please Re-Enter pin")]
    [InlineData("1234", "12345", "Pin length should be 4")]
    [InlineData("1234", "4321", "Pin not Matched")]
    [InlineData("1234", "1234", null)]
    public void Pin_needs_four_digits_twice(string pin, string confirm, string toast)
    {
        using var app = new App();
        // No login or playlist is needed to check PIN validation in the add form.
        app.Run("call ProfileManager.Button_AddProfile");
        SetPin(app, pin, confirm);
        // A null toast row expects no toast logged at all.
        Assert.Equal(toast, app.Log.Contains("Toast: ") ? app.Toast : null);
        // Only a valid pair turns the secure image on and closes the set-PIN panel; any rejected
        // pair leaves the panel open.
        Assert.Equal(toast == null, Scene.Get<GameObject>(ProfileManager.Instance, "secureOnImage").activeSelf);
        Assert.Equal(toast != null, Scene.Get<GameObject>(ProfileManager.Instance, "setPinPanel").activeSelf);
    }
}
