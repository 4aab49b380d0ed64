// The host's scene: the app's GameObjects and the references a saved Unity scene would hold.
using System.Collections.Generic;
using System.Reflection;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PurpleExample
{
    /// <summary>
    /// Build adds one GameObject per manager, then supplies the values a saved scene would give: it
    /// moves prefab references under an inactive root, hides screens and popups, adds helper
    /// components, wires private fields by reflection, and records Own last.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Field adds DeclaredOnly and walks the base types itself, because reflection does not
        /// return the private fields of base classes.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Prefabs live under an inactive root, as assets outside the scene do.
        static GameObject prefabs;

        /// <summary>
        /// A null or empty code leaves isReBrand false, and ScreenManager.Start, which reads it
        /// only after yielding a frame, then skips the re-brand request.
        /// </summary>
        public static void Build(string reBrandCode = null)
        {
            prefabs = new GameObject("Prefabs");
            // Everything parented here is inactive in the hierarchy, so Commands.Clones never
            // lists the prefabs themselves.
            prefabs.SetActive(false);

            ScreenManager screen = Add<ScreenManager>();
            screen.isReBrand = !string.IsNullOrEmpty(reBrandCode);
            screen.reBrandCode = reBrandCode;
            Add<PurpleDB>();
            Add<SettingManager>();
            Add<ImageCacheManager>();
            Add<FavHisManager>();
            Add<DataFetchManager>();
            // These three are kept for the wiring below; the other managers are reached later
            // through Find.
            DeshBoardManager deshBoard = Add<DeshBoardManager>();
            DetailManager detail = Add<DetailManager>();
            Add<ProfileManager>();
            Add<PlaylistManager>();
            AllLoginManager allLogin = Add<AllLoginManager>();
            Add<PurpleLoginManager>();
            Add<AnnouncementManager>();

            // Prefabs are assets, not live scene objects.
            foreach ((Component owner, string field) in new (Component, string)[] {
                (Find<PlaylistManager>(), "playlistPrefab"), (Find<ProfileManager>(), "profilePrefab"),
                (Find<ProfileManager>(), "piCategoryPrefab"), (Find<AnnouncementManager>(), "announceObjPrefab"),
                (detail, "categoryBtn"), (detail, "catchUpDateButtonPrefab"), (detail, "seasonBtnPrefab") })
            {
                // A prefab field may hold a GameObject or a component; either way its GameObject
                // is moved.
                object prefab = Field(owner, field).GetValue(owner);
                GameObject go = prefab as GameObject ?? ((Component)prefab).gameObject;
                go.transform.SetParent(prefabs.transform);
                // A category prefab holds its own button prefab, which is moved out along with it.
                if (prefab is PICategoryPrefab category)
                    Get<Component>(category, "piButtonPrefab").transform.SetParent(prefabs.transform);
            }

            // Overlays, popups and the full-screen players start hidden in the scene.
            foreach (string name in new[] { "dataFetchScreen", "deshBoardScreen", "detailScreen", "profileScreen", "playlistScreen", "allLoginsScreen",
                "purpleLogInScreen", "settingScreen", "announcementScreen", "loader", "toastObject", "exitPopup", "loadDataPopup" })
                Get<GameObject>(screen, name).SetActive(false);
            Get<GameObject>(Find<DataFetchManager>(), "skipPopup").SetActive(false);
            Get<GameObject>(Find<PurpleLoginManager>(), "registerCompletePopup").SetActive(false);
            Get<GameObject>(Find<PurpleLoginManager>(), "forgetPasswordPopup").SetActive(false);
            Get<GameObject>(Find<AnnouncementManager>(), "openAnnouncePanel").SetActive(false);
            Get<GameObject>(allLogin, "activateCodePanel").SetActive(false);
            // Moving these panels under allLoginsScreen makes them show and hide with that screen
            // when SetActiveScreen switches it.
            foreach (string name in new[] { "optionPanel", "loginPanel" })
                Get<GameObject>(allLogin, name).transform.SetParent(screen.allLoginsScreen.transform);
            detail.allCategoryPanel.SetActive(false);
            ProfileManager profiles = Find<ProfileManager>();
            Get<GameObject>(profiles, "enterPinPanel").SetActive(false);
            Get<GameObject>(profiles, "setPinPanel").SetActive(false);
            // Hiding the button on the prefab means every profile button copied from it starts
            // with the button hidden.
            Get<ProfileButtonPrefab>(profiles, "profilePrefab").deleteButton.SetActive(false);

            // The avatar list's first child is its "nothing found" note.
            GameObject note = new GameObject("No images");
            note.transform.SetParent(Get<ScrollRect>(profiles, "piCategoryContent").transform);
            // Index 0 puts the note before any children that are already there.
            note.transform.SetSiblingIndex(0);
            foreach (MonoBehaviour player in new MonoBehaviour[] { detail.fsLiveTvPlayer, detail.fsMoviePlayer, detail.fsSeriesPlayer })
            {
                // Each full-screen player and its track group start inactive.
                player.gameObject.SetActive(false);
                Get<GameObject>(player, "trackGroup").SetActive(false);
            }

            // Auto-hiding controls of the full-screen players.
            FSLiveTvPlayer live = detail.fsLiveTvPlayer;
            // The live player's objects are assigned under the helper's own field names; for
            // example, controllerObj goes to controllerPanel.
            LiveTvControllerHide liveHide = live.gameObject.AddComponent<LiveTvControllerHide>();
            Set(liveHide, "controllerPanel", Get<GameObject>(live, "controllerObj"));
            Set(liveHide, "contentScroll", Get<GameObject>(live, "contentBtnScrollObj"));
            Set(liveHide, "trackGroup", Get<GameObject>(live, "trackGroup"));
            Set(liveHide, "epgListObj", Get<GameObject>(live, "epgListScrollObj"));
            // The movie and series players get only their track group.
            foreach (MonoBehaviour player in new MonoBehaviour[] { detail.fsMoviePlayer, detail.fsSeriesPlayer })
                Set(player.gameObject.AddComponent<MovieController>(), "trackGroup", Get<GameObject>(player, "trackGroup"));

            // A list the user scrolls with keys and the mouse wheel.
            ScrollRect categories = Get<ScrollRect>(detail, "allCategoryScroll");
            // Both helpers are given the same ScrollRect.
            Set(categories.gameObject.AddComponent<MyCusmotScroll>(), "scrollRect", categories);
            Set(categories.gameObject.AddComponent<CustomScrollOnMouseWheel>(), "scrollRect", categories);

            // Each scroll controller makes cells of its own type.
            CellPrefab<DetailContentBtnController, DetailContentBtn>();
            CellPrefab<EpisodeBtnController, EpisodeBtn>();
            CellPrefab<EpgListScrollController, EpgListObj>();
            CellPrefab<LiveMediaScroll, LiveMediaButton>();
            CellPrefab<MovieMediaScroll, MovieMediaButton>();
            CellPrefab<SeriesMediaScroll, SeriesMediaButton>();
            CellPrefab<CatchUpDetailBtnController, CatchUpDetailBtn>();

            // The dashboard's tab buttons: Live TV, Movies, Series, Catch Up, each with an icon and a label.
            var tabs = new List<Button>();
            // The list keeps this order, so index 0 is Live TV and index 3 is Catch Up.
            foreach (string tab in new[] { "Live TV", "Movies", "Series", "Catch Up" })
            {
                Button button = new GameObject(tab).AddComponent<Button>();
                button.gameObject.AddComponent<Image>();
                button.transform.SetParent(deshBoard.transform);
                new GameObject("Icon").AddComponent<Image>().transform.SetParent(button.transform);
                TMP_Text label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
                label.transform.SetParent(button.transform);
                label.text = tab;
                tabs.Add(button);
            }
            // The whole list replaces whatever dataScrollButtons held.
            Set(deshBoard, "dataScrollButtons", tabs);

            // Tab order of the login form.
            var order = new List<GameObject>();
            foreach (string name in new[] { "playlistNameInput", "playlistURLInput", "passwordInput", "epgURLInput" })
                order.Add(Get<Component>(allLogin, name).gameObject);
            order.Add(Get<GameObject>(allLogin, "submitButton"));
            Set(allLogin, "tabOrderObjects", order);

            // Own is taken last, so the prefabs, tabs and cells made above count as the scene's
            // own, and only what is instantiated after this point appears in Commands.Clones.
            Own = new HashSet<Component>(UnityHost.FindAll<Component>());
        }

        // The scene's own components; whatever the program instantiates later is not among them.
        public static HashSet<Component> Own { get; private set; }

        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

        /// <summary>
        /// Each manager gets its own GameObject, named after its type.
        /// </summary>
        static T Add<T>() where T : MonoBehaviour => new GameObject(typeof(T).Name).AddComponent<T>();

        static void CellPrefab<TController, TCell>() where TController : MonoBehaviour where TCell : EnhancedScrollerCellView
        {
            foreach (TController controller in UnityHost.FindAll<TController>())
            {
                GameObject cell = new GameObject(typeof(TCell).Name);
                cell.transform.SetParent(prefabs.transform);
                // The controller's cellViewPrefab field receives the TCell component on the new
                // cell under the prefab root.
                Set(controller, "cellViewPrefab", cell.AddComponent<TCell>());
            }
        }

        /// <summary>
        /// The walk starts at the runtime type, so a derived field hides a base field with the same
        /// name. An unknown name throws ArgumentException with the type name.
        /// </summary>
        public static FieldInfo Field(object owner, string name)
        {
            for (System.Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new System.ArgumentException(owner.GetType().Name + " has no field " + name);
        }

        /// <summary>
        /// A value that does not fit T throws InvalidCastException.
        /// </summary>
        public static T Get<T>(object owner, string name) => (T)Field(owner, name).GetValue(owner);

        /// <summary>
        /// The value must be assignable to the field's type, for example List&lt;Button&gt; for
        /// dataScrollButtons, or SetValue throws ArgumentException.
        /// </summary>
        static void Set(object owner, string name, object value) => Field(owner, name).SetValue(owner, value);
    }
}
