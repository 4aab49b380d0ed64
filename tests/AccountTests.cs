// Start, back key, popups, the account (register, login, forgot password), rebrand mode, keyboard and version.
using PurpleExample;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PurpleTests;

/// <summary>
/// Each test builds its own App, so it gets a new stub server and, unless a path is passed, a new
/// data folder. State the app keeps is read back through static members such as GlobleManager and
/// ScreenManager.Instance.
/// </summary>
public class AccountTests
{
    [Fact]
    public void J1_Start_shows_account_login_then_saved_playlists_then_reopens_last_playlist()
    {
        // The path is kept outside the first using block, so the second and third App reopen the
        // same saved data after the first is disposed.
        string data;
        using (var app = new App())
        {
            // With an empty data folder, start lands on the account login screen.
            Assert.Equal("purpleLogInScreen", app.Screen);
            app.AddXtream();
            app.Until(() => app.Screen == "playlistScreen");
            data = app.DataPath;
        }
        // The second start skips the account screen and goes straight to the one saved playlist.
        // Pressing it asks whether to load data.
        using (var again = new App(dataPath: data))
        {
            again.Until(() => again.Screen == "playlistScreen");
            Assert.Single(again.Listed("PlaylistButtonPrefab"));
            again.Run("press PlaylistButtonPrefab 1");
            again.Until(() => again.Active("ScreenManager.loadDataPopup"));
        }
        // The third start asks to load on its own, logs "Xstream DataFetch" and lists no playlist
        // buttons, so the playlist pressed last is reopened at start.
        using (var third = new App(dataPath: data))
        {
            third.Until(() => third.Active("ScreenManager.loadDataPopup"));
            Assert.Contains("Xstream DataFetch", third.Log);
            Assert.Empty(third.Listed("PlaylistButtonPrefab"));
        }
    }

    /// <summary>
    /// Each case has a saved account that start checks with one login request. The inactive idle
    /// account and the unknown ghost account are dropped and the account option is offered again.
    /// Ada with a wrong saved password is kept.
    /// </summary>
    [Theory]
    [InlineData("idle@purple.test", "secret123", false)]
    [InlineData("ghost@purple.test", "secret123", false)]
    [InlineData("ada@purple.test", "wrong99", true)]
    public void J1_Saved_account_is_checked_at_start_and_dropped_only_when_inactive_or_unknown(string email, string password, bool kept)
    {
        // beforeStart runs after the scene is built and the endpoints are rewritten, but before
        // App's first Wait. So the saved login and password are in place when the first frames
        // run.
        using var app = new App(beforeStart: () =>
        {
            GlobleManager.SavePurpleLogin(new PurpleLoginDataClass { data = new PL_DataClass { token = "old", user = new PL_UserClass { user_id = "1", email = email } } });
            GlobleManager.SavePurplePassword(password);
        });
        // The start checks are over once the log reports that no playlist is available.
        app.Until(() => app.Log.Contains("No Playlist Available"));
        Assert.Equal(1, app.CountRequests("POST /account/api/login"));
        Assert.Equal(kept, GlobleManager.HasPurpleLogin());
        Assert.Equal("allLoginsScreen", app.Screen);
        // The account login option is shown exactly when the saved account was dropped.
        Assert.Equal(!kept, app.Active("AllLoginManager.purpleLoginOption"));
    }

    [Fact]
    public void J2_Escape_shows_exit_popup_steps_back_through_login_panels_and_closes_announcements()
    {
        using var app = new App();
        // On the start screen, Escape asks to exit at once.
        app.Run("key Escape");
        Assert.True(app.Active("ScreenManager.exitPopup"));
        Assert.Equal("Are you sure you want to exit?", app.Text("ScreenManager.exitMessageText"));
        app.Run("click ScreenManager.exitNoButton");

        // Skip, then option 2, opens a login panel. There the first Escape only steps back to the
        // option panel, and only a second Escape asks to exit.
        app.Run("call PurpleLoginManager.Button_Skip");
        app.Run("call AllLoginManager.Button_LoginOption 2");
        app.Run("key Escape");
        Assert.True(app.Active("AllLoginManager.optionPanel"));
        Assert.False(app.Active("AllLoginManager.loginPanel"));
        Assert.False(app.Active("ScreenManager.exitPopup"));
        app.Run("key Escape");
        Assert.True(app.Active("ScreenManager.exitPopup"));
        app.Run("click ScreenManager.exitNoButton");

        // An open announcement screen is closed by Escape without the exit popup.
        app.Run("call AnnouncementManager.Button_Announcement");
        Assert.True(app.Active("ScreenManager.announcementScreen"));
        app.Run("key Escape");
        Assert.False(app.Active("ScreenManager.announcementScreen"));
        Assert.False(app.Active("ScreenManager.exitPopup"));
    }

    [Fact]
    public void Escape_from_adding_a_playlist_returns_to_the_playlists()
    {
        using var app = new App();
        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen");
        // Escape from the option panel while adding a playlist goes back to the playlists. From
        // option 1's login panel it does too, but over more frames, hence the Until.
        app.Run("call PlaylistManager.Button_AddPlaylist");
        app.Run("key Escape");
        Assert.Equal("playlistScreen", app.Screen);
        app.Run("call PlaylistManager.Button_AddPlaylist");
        app.Run("call AllLoginManager.Button_LoginOption 1");
        app.Run("key Escape");
        app.Until(() => app.Screen == "playlistScreen");
        Assert.False(app.Active("ScreenManager.exitPopup"));
    }

    [Fact]
    public void J3_Toast_hides_loader_follows_request_and_popup_buttons_close_and_act()
    {
        using var app = new App();
        // Submitting with every field empty fails the first field check. The toast must be gone
        // within 4 seconds.
        app.Run("call PurpleLoginManager.Button_Submit");
        Assert.True(app.Active("ScreenManager.toastObject"));
        Assert.Equal("Email can't be empty", app.Toast);
        app.Until(() => !app.Active("ScreenManager.toastObject"), 4);

        TypeLogin(app, "ghost@purple.test", "secret123");
        // Commands.Execute is called directly instead of app.Run, so no frame runs before the
        // loader is checked. This shows the loader is on while the request is pending.
        Commands.Execute("call PurpleLoginManager.Button_Submit");
        Assert.True(app.Active("ScreenManager.loader"));
        app.Until(() => !app.Active("ScreenManager.loader"));

        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen");
        // The playlist button listens only from the frame after it is made, so a press before this
        // wait would do nothing.
        app.Wait(0.1f);
        app.Run("press PlaylistButtonPrefab 1");
        app.Until(() => app.Active("ScreenManager.loadDataPopup"));
        // Answering No clears the remembered last playlist and stays on the playlists.
        app.Run("click ScreenManager.loadDataNoButton");
        Assert.False(app.Active("ScreenManager.loadDataPopup"));
        app.Wait(0.3f);
        Assert.Equal("", GlobleManager.GetLastPlaylist());
        Assert.Equal("playlistScreen", app.Screen);

        app.Run("key Escape");
        Assert.True(app.Active("ScreenManager.exitPopup"));
        // Yes on the exit popup closes it and asks the host to quit.
        app.Run("click ScreenManager.exitYesButton");
        Assert.False(app.Active("ScreenManager.exitPopup"));
        Assert.True(UnityHost.QuitRequested);
    }

    [Fact]
    public void J4_Register_sends_the_form_and_shows_the_registered_popup()
    {
        using var app = new App();
        app.Run("call PurpleLoginManager.Button_Login_Register 1");
        app.Run("type PurpleLoginManager.firstName New");
        app.Run("type PurpleLoginManager.lastName Viewer");
        app.Run("type PurpleLoginManager.email new@purple.test");
        app.Run("type PurpleLoginManager.password secret9");
        app.Run("type PurpleLoginManager.confirmPassword secret9");
        app.Run("call PurpleLoginManager.Button_Submit");
        app.Until(() => app.Active("PurpleLoginManager.registerCompletePopup"));
        Assert.Equal("new@purple.test", app.Text("PurpleLoginManager.registerMail"));
        // The form body is unescaped before comparing. The fields are sent as first_name,
        // last_name, email and password, in that order; the confirmation is not sent.
        string body = Uri.UnescapeDataString(app.Server.Received.Single(r => r.Path == "/account/api/register").Body);
        Assert.Equal("first_name=New&last_name=Viewer&email=new@purple.test&password=secret9", body);

        // Check status closes the registered popup, and the confirm password field is no longer
        // shown.
        app.Run("call PurpleLoginManager.Button_CheckStatus");
        Assert.False(app.Active("PurpleLoginManager.registerCompletePopup"));
        Assert.False(app.Active("PurpleLoginManager.confirmPassword"));
    }

    [Fact]
    public void J5_Login_registers_the_cloud_user_saves_the_account_and_opens_playlists()
    {
        using var app = new App();
        TypeLogin(app, "ada@purple.test", "secret123");
        app.Run("call PurpleLoginManager.Button_Submit");
        app.Until(() => app.Log.Contains("Toast: Login Successfully") && app.Screen == "playlistScreen");

        // Only POSTs are compared, in order: the account login, a cloud login, a cloud register
        // and a second cloud login.
        var calls = app.Server.Requests.Where(r => r.StartsWith("POST")).ToList();
        Assert.Equal(new[] { "POST /account/api/login", "POST /cloud/login", "POST /cloud/register", "POST /cloud/login" }, calls);
        // The register call's JSON body must carry the username 1001.
        Assert.Contains("\"username\":\"1001\"", app.Server.Received.First(r => r.Path == "/cloud/register").Body);
        PurpleLoginDataClass saved = GlobleManager.GetPurplelogin();
        Assert.Equal("ada@purple.test", saved.data.user.email);
        Assert.False(string.IsNullOrEmpty(saved.data.token));
        Assert.False(string.IsNullOrEmpty(saved.data.access_token));
        // The password is saved exactly as typed. Once logged in, the playlists are fetched once.
        Assert.Equal("secret123", GlobleManager.GetPurplePassword());
        Assert.Equal(1, app.CountRequests("GET /account/api/get-playlists"));
    }

    // mode 1 = register, 0 = login, 2 = forgot password; asked = the check needs the server.
    [Theory]
    [InlineData(1, "", "Viewer", "a@b.co", "secret9", "secret9", false, "FirstName can't be empty")]
    [InlineData(1, "Ada", "", "a@b.co", "secret9", "secret9", false, "LastName can't be empty")]
    [InlineData(1, "Ada", "Viewer", "", "secret9", "secret9", false, "Email can't be empty")]
    [InlineData(1, "Ada", "Viewer", "ada@purple", "secret9", "secret9", false, "Enter valid email")]
    [InlineData(1, "Ada", "Viewer", "a@b.co", "", "secret9", false, "Password can't be empty")]
    [InlineData(1, "Ada", "Viewer", "a@b.co", "secret9", "", false, "Confirm Password can't be empty")]
    [InlineData(1, "Ada", "Viewer", "a@b.co", "secret9", "secret8", false, "Password not matched!")]
    [InlineData(1, "Ada", "Viewer", "a@b.co", "abc12", "abc12", false, "Password should be at least 6 characters!")]
    [InlineData(1, "Ada", "Viewer", "ada@purple.test", "secret9", "secret9", true, "Email has already been taken.")]
    [InlineData(0, "", "", "", "secret123", "", false, "Email can't be empty")]
    [InlineData(0, "", "", "ada@purple test", "secret123", "", false, "Enter valid email")]
    [InlineData(0, "", "", "ada@purple.test", "", "", false, "Password can't be empty")]
    [InlineData(0, "", "", "ada@purple.test", "wrong99", "", true, "Invalid email or password")]
    [InlineData(0, "", "", "ghost@purple.test", "secret123", "", true, "Email not registered.")]
    [InlineData(0, "", "", "idle@purple.test", "secret123", "", true, "Your account is inactive.")]
    [InlineData(2, "", "", "", "", "", false, "Please enter your email address!")]
    [InlineData(2, "", "", "ghost@purple.test", "", "", true, "No User Is asoociated with this account")]
    public void Account_field_checks_and_server_refusals_show_their_toast(int mode, string first, string last, string email, string password, string confirm, bool asked, string toast)
    {
        // Mode 2 uses the forgot password field and its send button. Modes 0 and 1 first switch
        // the screen, then type every field, including ones the chosen mode may not show.
        using var app = new App();
        if (mode == 2)
        {
            app.Run("type PurpleLoginManager.emailForForget " + email);
            app.Run("call PurpleLoginManager.Button_SendMail");
        }
        else
        {
            app.Run("call PurpleLoginManager.Button_Login_Register " + mode);
            app.Run("type PurpleLoginManager.firstName " + first);
            app.Run("type PurpleLoginManager.lastName " + last);
            app.Run("type PurpleLoginManager.confirmPassword " + confirm);
            TypeLogin(app, email, password);
            app.Run("call PurpleLoginManager.Button_Submit");
        }
        // The test waits for the first toast, then for 0.2 s more, so the toast text and the
        // loader are read after the frames that follow it.
        app.Until(() => app.Log.Contains("Toast: "));
        app.Wait(0.2f);
        Assert.Equal(toast, app.Toast);
        // CountRequests matches any path containing /account/api/. So in the rows where asked is
        // false, the local checks must refuse before any request; for example, "abc12" has five
        // characters, one short of six.
        Assert.Equal(asked, app.CountRequests("/account/api/") > 0);
        Assert.False(app.Active("ScreenManager.loader"));
        // No case, local or server refusal, leaves an account saved.
        Assert.False(GlobleManager.HasPurpleLogin());
    }

    [Theory]
    [InlineData("login", "Login failed!")]
    [InlineData("cloud", "Something went wrong, please try again.")]
    public void Unreachable_account_or_cloud_server_shows_toast_and_saves_nothing(string endpoint, string toast)
    {
        using var app = new App();
        // The public field named by the case (login or cloud) on the live EndPointClass is pointed
        // at /gone on the stub server, so only that call fails.
        typeof(EndPointClass).GetField(endpoint).SetValue(ScreenManager.Instance.endPointData.endpoint, app.Server.BaseUrl + "/gone");
        TypeLogin(app, "ada@purple.test", "secret123");
        app.Run("call PurpleLoginManager.Button_Submit");
        app.UntilLog("Toast: " + toast);
        Assert.False(app.Active("ScreenManager.loader"));
        Assert.False(GlobleManager.HasPurpleLogin());
        // Either failure leaves the user on the account login screen.
        Assert.Equal("purpleLogInScreen", app.Screen);
    }

    [Fact]
    public void J6_Forgot_password_sends_the_mail_and_closes_the_popup()
    {
        using var app = new App();
        Go(app, "PurpleLoginManager.forgetPasswordPopup").SetActive(true); // the scene's "Forgot password" button opens it; no script does
        app.Run("type PurpleLoginManager.emailForForget ada@purple.test");
        app.Run("call PurpleLoginManager.Button_SendMail");
        app.Until(() => !app.Active("PurpleLoginManager.forgetPasswordPopup"));
        Assert.Equal("Password Reset link has been sent to  User Email id", app.Toast);
        // Here the raw body is compared, so the @ is expected in its form-encoded %40 form. J4
        // instead unescapes before comparing.
        Assert.Equal("email=ada%40purple.test", app.Server.Received.Single(r => r.Path == "/account/api/forgot-password").Body);
    }

    [Fact]
    public void J7_Skip_opens_the_login_options_with_the_account_option()
    {
        using var app = new App();
        // Skip goes to the login options, with the option panel up and the account option offered;
        // that option leads back to the account screen.
        app.Run("call PurpleLoginManager.Button_Skip");
        Assert.Equal("allLoginsScreen", app.Screen);
        Assert.True(app.Active("AllLoginManager.optionPanel"));
        Assert.False(app.Active("AllLoginManager.loginPanel"));
        Assert.True(app.Active("AllLoginManager.purpleLoginOption"));
        app.Run("call AllLoginManager.Button_PurpleLoginOption");
        Assert.Equal("purpleLogInScreen", app.Screen);
    }

    [Fact]
    public void J32_Rebrand_opens_the_code_login_with_the_resellers_servers()
    {
        // With a rebrand code, start fetches GET /app/PURPLE once. It then logs the Xstream app
        // mode and opens the code login panel directly.
        using var app = new App(reBrandCode: "PURPLE");
        app.UntilLog("CodeValidation_app_mode = Xstream");
        Assert.Equal(1, app.CountRequests("GET /app/PURPLE"));
        Assert.Equal("allLoginsScreen", app.Screen);
        Assert.True(app.Active("AllLoginManager.loginPanel"));
        Assert.Equal("Login", app.Text("AllLoginManager.loginTitle"));
        Assert.Equal("PURPLE", app.Text("AllLoginManager.loginCode"));
        var servers = (TMP_Dropdown)app.Value("AllLoginManager.serverSelectDropdown");
        // The server dropdown lists the two servers in this order.
        Assert.Equal(new[] { "Purple Main", "Purple Backup" }, servers.options.Select(o => o.text));
        Assert.True(servers.gameObject.activeInHierarchy);
        Assert.True(app.Active("AllLoginManager.playlistNameInput"));
        Assert.True(app.Active("AllLoginManager.loginCodeButton"));
        Assert.False(app.Active("AllLoginManager.changeCodeButton"));
        Assert.False(app.Active("AllLoginManager.epgURLInput"));
        // Unlike the panel opened from the options in J2, Escape here asks to exit at once.
        app.Run("key Escape");
        Assert.True(app.Active("ScreenManager.exitPopup"));
    }

    [Fact]
    public void J33_Tab_moves_through_login_fields_and_arrows_and_wheel_scroll_lists()
    {
        using var app = new App();
        // In login mode, Tab goes from email to password to submit. In register mode
        // (Button_Login_Register 1), Tab from password goes to the confirm field instead.
        app.Run("call PurpleLoginManager.email.Select");
        app.Run("key Tab");
        Assert.Equal(Go(app, "PurpleLoginManager.password"), Selected);
        app.Run("key Tab");
        Assert.Equal(Go(app, "PurpleLoginManager.submitButton"), Selected);
        app.Run("call PurpleLoginManager.Button_Login_Register 1");
        app.Run("call PurpleLoginManager.password.Select");
        app.Run("key Tab");
        Assert.Equal(Go(app, "PurpleLoginManager.confirmPassword"), Selected);

        app.Run("call PurpleLoginManager.Button_Skip");
        app.Run("call AllLoginManager.Button_LoginOption 2");
        // Opening option 2 selects the playlist name input, and Tab then moves to the URL and the
        // EPG inputs.
        Assert.Equal(Go(app, "AllLoginManager.playlistNameInput"), Selected);
        app.Run("key Tab");
        Assert.Equal(Go(app, "AllLoginManager.playlistURLInput"), Selected);
        app.Run("key Tab");
        Assert.Equal(Go(app, "AllLoginManager.epgURLInput"), Selected);

        // A ScrollRect's vertical position 1 is the top and horizontal position 0 is the left. The
        // arrow keys must move it away from those starting values.
        var keys = (ScrollRect)app.Value("MyCusmotScroll.scrollRect");
        app.Wait(0.05f);
        app.Run("key DownArrow");
        Assert.True(keys.verticalNormalizedPosition < 1f);
        app.Wait(0.05f);
        app.Run("key RightArrow");
        Assert.True(keys.horizontalNormalizedPosition > 0f);

        var wheel = (ScrollRect)app.Value("CustomScrollOnMouseWheel.scrollRect");
        app.Run("mouse");
        // A wheel step of -0.5 must bring the list into 0.45 to 0.8 within half a second.
        app.Run("wheel -0.5");
        app.Wait(0.5f);
        Assert.InRange(wheel.verticalNormalizedPosition, 0.45f, 0.8f);
        // After the position is set by hand, the wheel code must leave it at 0.1.
        wheel.verticalNormalizedPosition = 0.1f; // the user drags the list with the pointer still over it
        app.Wait(0.3f);
        Assert.Equal(0.1f, wheel.verticalNormalizedPosition);
        app.Run("wheel 0.25");
        app.Wait(0.5f);
        // Wheel 0.25 then moves up from 0.1 into 0.3 to 0.36, a rise of 0.2 to 0.26.
        Assert.InRange(wheel.verticalNormalizedPosition, 0.3f, 0.36f);
    }

    [Fact]
    public void J35_AppVersionHelper_reports_the_players_version_and_build()
    {
        // Application.version is static, so the old value is restored in finally for the tests
        // that follow.
        string before = Application.version;
        Application.version = "3.1.4";
        try
        {
            Assert.Equal("3.1.4", AppVersionHelper.GetVersionName());
            Assert.Equal(Application.buildGUID, AppVersionHelper.GetBuildNumber());
            // The build number is the player's buildGUID: 32 lowercase hex digits.
            Assert.Matches("^[0-9a-f]{32}$", AppVersionHelper.GetBuildNumber());
        }
        finally
        {
            Application.version = before;
        }
    }

    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    /// <summary>
    /// Value may give a GameObject or a Component; anything else makes the cast throw.
    /// </summary>
    static GameObject Go(App app, string path) => app.Value(path) as GameObject ?? ((Component)app.Value(path)).gameObject;

    static void TypeLogin(App app, string email, string password)
    {
        app.Run("type PurpleLoginManager.email " + email);
        app.Run("type PurpleLoginManager.password " + password);
    }
}
