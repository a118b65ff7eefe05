namespace Assimp
{
    /// <summary>
    /// Path helpers for paths written on another system, whose separator may be '/' or '\'.
    /// </summary>
    public static class NonPlatformSpecificPath
    {
        public static string GetFileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }
    }
}
