namespace PurpleTests;

public class DetailTests
{
    [Fact]
    public void Explore()
    {
        using var app = new App();
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("skip at start " + app.Active("DataFetchManager.skipPopup") + " load " + app.Active("ScreenManager.loadDataPopup"));
        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen");
        sb.AppendLine("skip " + app.Active("DataFetchManager.skipPopup") + " load " + app.Active("ScreenManager.loadDataPopup") + " clones " + app.Listed("PlaylistButtonPrefab").Count);
        File.WriteAllText("/tmp/art-t4/explore.txt", sb + "\n-----\n" + app.Log);
    }
}
