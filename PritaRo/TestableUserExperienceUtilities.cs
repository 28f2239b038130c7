/*
 * Implements IUserExperienceUtilities as a thin instance wrapper: each method passes its arguments
 * unchanged to the static method of the same name on UserExperienceUtilities and returns that
 * method's task as is. Callers that depend on the interface can be given this class or another
 * implementation, while the static class stays the single place where the work is done. The class
 * holds no state, adds no checks and does not await anything, so any null argument, result or
 * exception comes straight from the static call.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PritaRo
{
    /// <summary>
    /// Every member here is a one-line pass-through, so a new interface member needs a matching
    /// static method on UserExperienceUtilities.
    /// </summary>
    public class TestableUserExperienceUtilities : IUserExperienceUtilities
    {
        /// <summary>
        /// The task is returned without await, so a faulted task surfaces at the caller's await
        /// rather than in this method.
        /// </summary>
        public Task<Tuple<Int32, String >> AddExperienceNVRSerial(String lmsUserID, String recorderSerial, String userEmail )
        {
            return UserExperienceUtilities.AddExperienceNVRSerial(lmsUserID, recorderSerial, userEmail);
        }

        public Task<Int32> GetAvailBadges(String lmsUserID)
        {
            return UserExperienceUtilities.GetAvailBadges(lmsUserID);
        }

        public Task<UserExperienceUtilities.BadgeAvailDetailResponseJson[]> GetAvailBadgesDetails(String lmsUserID)
        {
            return UserExperienceUtilities.GetAvailBadgesDetails(lmsUserID);
        }

        public Task<UserExperienceUtilities.BadgeDetailResponseJson[]> GetBadgesDetails(String lmsUserID)
        {
            return UserExperienceUtilities.GetBadgesDetails(lmsUserID);
        }

        public Task<UserExperienceUtilities.CertificationResponseJson[]> GetCertifications(String lmsUserID)
        {
            return UserExperienceUtilities.GetCertifications(lmsUserID);
        }

        public Task<UserExperienceUtilities.CertificationDetailResponseJson[]> GetCertificationsDetails(String lmsUderID)
        {
            return UserExperienceUtilities.GetCertificationsDetails(lmsUderID);
        }

        public Task<UserExperienceUtilities.ExperienceResponseJson> GetExperience(String lmsUserID)
        {
            return UserExperienceUtilities.GetExperience(lmsUserID);
        }

        /// <summary>
        /// The global flag is forwarded unchanged; its meaning is set by the static method.
        /// </summary>
        public Task<UserExperienceUtilities.ResponseLeaderboardJson> GetLeaderboard(String lmsUserID, Boolean global)
        {
            return UserExperienceUtilities.GetLeaderboard(lmsUserID, global);
        }

        public Task<UserExperienceUtilities.ResponseLeaderboardDetailJson> GetLeaderboardDetails(String lmsUserID, Boolean global)
        {
            return UserExperienceUtilities.GetLeaderboardDetails(lmsUserID, global);
        }

        public Task<Boolean> GetLMSStatus(String lmsUserID)
        {
            return UserExperienceUtilities.GetLMSStatus(lmsUserID);
        }
        public Task<Int32> GetNumBadges(String lmsUserID)
        {
            return UserExperienceUtilities.GetNumBadges(lmsUserID);
        }

        public Task<UserExperienceUtilities.LmsRegistrationStatusJson[]> GetRegistrationStatus(String lmsUserID)
        {
            return UserExperienceUtilities.GetRegistrationStatus(lmsUserID);
        }

        /// <summary>
        /// Returns Xamarin.Forms colors, which ties this interface member to the Xamarin.Forms UI
        /// layer.
        /// </summary>
        public Task<Xamarin.Forms.Color[]> RequestGraphColors(String lmsUserID)
        {
           return UserExperienceUtilities.RequestGraphColors(lmsUserID);         
        }
    }


}
