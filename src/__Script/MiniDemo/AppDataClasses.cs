[System.Serializable]
public class AnnounceDataClass
{
    public string title;
    public string created_at;
    public string short_description;
    public string image;
}

[System.Serializable]
public class AppImage
{
}

[System.Serializable]
public class VersionInfo
{
}

namespace MyDownloadManager
{
    // ProfileManager imports this namespace; nothing in it is called.
    internal static class DownloadNamespace
    {
    }
}
