namespace SenseTestApplication.Model
{
    /// <summary>
    /// NONE is the -1 that the view models' GetSenseAppError returns when initialization succeeded.
    /// </summary>
    public enum AppInitializationError
    {
        NONE = -1
    }
}
