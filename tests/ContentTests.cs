namespace PurpleTests;

public class ContentTests
{
    static PurpleDB Db => PurpleDB.Instance;

    static DataFetchManager Data => DataFetchManager.Instance;

    static string Names<T>(List<Categorized<T>> list) => string.Join(",", list.Select(c => c.category.category_name + ":" + c.content.Count));

    // Presses the load popup's Yes and the skip popups' Start (or Skip for the kinds named), until the load named is done.
    static void Load(App app, string done = "XStream", string skip = "")
    {
        int from = app.Log.Length;
        bool Done() => app.Log.IndexOf($"All {done} Data Get completed", from) >= 0;
        app.Until(() => app.Active("ScreenManager.loadDataPopup") || app.Active("DataFetchManager.skipPopup") || Done());
        if (app.Active("ScreenManager.loadDataPopup")) app.Run("click ScreenManager.loadDataYesButton");
        for (int i = 0; i < 2; i++)
        {
            app.Until(() => app.Active("DataFetchManager.skipPopup") || Done(), 30);
            if (app.Active("DataFetchManager.skipPopup"))
                app.Run("click DataFetchManager." + (skip.Contains(app.Text("DataFetchManager.popupTypeText")) ? "skip" : "startIn"));
        }
        app.Until(Done, 30);
        app.Wait(0.5f);
    }

    static void Open(App app)
    {
        app.Until(() => app.Listed("PlaylistButtonPrefab").Count > 0);
        app.Wait(0.1f);
        app.Run("press PlaylistButtonPrefab 1");
    }

    [Fact]
    public void J18_Xtream_load_saves_content_counts_down_and_next_open_reuses_it()
    {
        string data;
        using (var app = new App())
        {
            app.AddXtream();
            Open(app);
            app.Until(() => app.Active("ScreenManager.loadDataPopup"));
            app.Run("click ScreenManager.loadDataYesButton");
            app.Until(() => app.Active("DataFetchManager.skipPopup"));
            Assert.Equal("dataFetchScreen", app.Screen);
            Assert.Equal("MOVIES", app.Text("DataFetchManager.popupTypeText"));
            Assert.Equal("Start in 10", app.Text("DataFetchManager.startButtonText"));
            app.Until(() => app.Text("DataFetchManager.startButtonText") == "Start in 9", 3);
            Load(app);

            Assert.Equal("deshBoardScreen", app.Screen);
            Assert.Equal((3, 6), (Db.GetCategoryDB("1", "live").Count, Db.GetLiveContentDB("1").Count));
            Assert.Equal((2, 4), (Db.GetCategoryDB("1", "movie").Count, Db.GetMovieContentDB("1").Count));
            Assert.Equal((2, 2), (Db.GetCategoryDB("1", "series").Count, Db.GetSeriesContentDB("1").Count));
            Assert.Equal("All:6,Recently Added:6,Favorite:0,News:2,Sports:2,Kids:2", Names(Data.categorizedLive));
            Assert.Equal("All:3,Recently Added:3,Favorite:0,News:1,Sports:1,Kids:1", Names(Data.categorizedCatchUp));
            data = app.DataPath;
        }
        using (var again = new App(dataPath: data))
        {
            again.Until(() => again.Log.Contains("All XStream Data Get completed"));
            Assert.Equal("deshBoardScreen", again.Screen);
            Assert.Equal(6, Data.liveContents.Count);
            Assert.Equal(4, Data.movieContents.Count);
            Assert.DoesNotContain("Popup", again.Log);
            Assert.Equal(0, again.CountRequests("action=get_"));
        }
    }
}
