// Stand-in for the sensor SDK (Lumia.Sense): its error codes and helpers.
using System.Threading.Tasks;

namespace Lumia.Sense
{
    /// <summary>
    /// The errors that the callers switch on. Motion data that the user has disabled is one
    /// error, known by both names.
    /// </summary>
    public enum SenseError
    {
        GeneralFailure,
        SensorNotAvailable,
        LocationDisabled,
        SenseDisabled,
        MotionDataDisabled = SenseDisabled,
        OutdatedClient
    }

    /// <summary>
    /// The HResults of the exceptions that the SDK's calls fail with.
    /// </summary>
    public enum SenseErrors : uint
    {
        SensorNotAvailable = 0x80040001,
        BlockedByLocationMode = 0x80040002,
        BlockedByPrivacySettings = 0x80040003
    }

    public static class SenseHelper
    {
        public static SenseError GetSenseError(int hresult)
        {
            switch ((SenseErrors)unchecked((uint)hresult))
            {
                case SenseErrors.SensorNotAvailable:
                    return SenseError.SensorNotAvailable;
                case SenseErrors.BlockedByLocationMode:
                    return SenseError.LocationDisabled;
                case SenseErrors.BlockedByPrivacySettings:
                    return SenseError.SenseDisabled;
                default:
                    return SenseError.GeneralFailure;
            }
        }

        /// <summary>
        /// The phone would open its location settings; there are none here.
        /// </summary>
        public static Task LaunchLocationSettingsAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The phone would open its motion data settings; there are none here.
        /// </summary>
        public static Task LaunchSenseSettingsAsync()
        {
            return Task.FromResult(true);
        }
    }
}
