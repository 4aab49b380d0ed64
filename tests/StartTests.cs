namespace PurpleTests;

public class StartTests
{
    [Fact]
    public void J1_Start_shows_account_login_then_reopens_saved_playlist()
    {
        string data;
        using (var app = new App())
        {
            Assert.Equal("purpleLogInScreen", app.Screen);
            app.AddXtream();
            app.Until(() => app.Screen == "playlistScreen");
            data = app.DataPath;
        }
        using (var again = new App(dataPath: data))
        {
            again.Until(() => again.Screen == "playlistScreen");
            Assert.Single(again.Listed("PlaylistButtonPrefab"));
        }
    }
}
