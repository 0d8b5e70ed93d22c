/*
 * Names the stages of activating the database and the possible outcomes of an update.
 */
namespace SenseTestApplication.Model
{
    public enum DBState
    {
        Activating,
        Activated,
        UpdateNoNeeded,
        UpdateNetworkError,
        UpdateLocalError,
        UpdateDone
    }
}
