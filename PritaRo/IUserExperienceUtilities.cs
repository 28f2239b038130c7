using System;
using System.Threading.Tasks;

namespace PritaRo
{
    public interface IUserExperienceUtilities
    {
        /// <summary>
        /// Every call is keyed by the LMS user id; the response types are nested in
        /// UserExperienceUtilities.
        /// </summary>
        Task<Tuple<Int32, String>> AddExperienceNVRSerial(String lmsUserID, String recorderSerial, String userEmail);
        Task<Int32> GetAvailBadges(String lmsUserID);
        Task<UserExperienceUtilities.BadgeAvailDetailResponseJson[]> GetAvailBadgesDetails(String lmsUserID);
        Task<UserExperienceUtilities.BadgeDetailResponseJson[]> GetBadgesDetails(String lmsUserID);
        Task<UserExperienceUtilities.CertificationResponseJson[]> GetCertifications(String lmsUserID);
        Task<UserExperienceUtilities.CertificationDetailResponseJson[]> GetCertificationsDetails(String lmsUserID);
        Task<UserExperienceUtilities.ExperienceResponseJson> GetExperience(String lmsUserID);
        Task<UserExperienceUtilities.ResponseLeaderboardJson> GetLeaderboard(String lmsUserID, Boolean global);
        Task<UserExperienceUtilities.ResponseLeaderboardDetailJson> GetLeaderboardDetails(String lmsUserID, Boolean global);
        Task<Boolean> GetLMSStatus(String lmsUserID);
        Task<Int32> GetNumBadges(String lmsUserID);
        Task<UserExperienceUtilities.LmsRegistrationStatusJson[]> GetRegistrationStatus(String lmsUserID);
        /// <summary>
        /// Returns Xamarin.Forms colors, which ties this interface to that library.
        /// </summary>
        Task<Xamarin.Forms.Color[]> RequestGraphColors(String lmsUserID);
    }
}
