namespace Charting
{
    /// <summary>Values the client sends about itself, such as the version in its User-Agent.</summary>
    public static class AppDefaults
    {
        public static readonly string DefaultText = App.Master.Name + "/" + App.Master.Version;
    }
}
