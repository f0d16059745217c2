// Stand-in for the media hub's client library, whose sign-in and server can't be had: logging in
// asks nothing, and the one service, SynchronizeToHub, carries out the uploads queued in HubStore.
using System.Threading.Tasks;

namespace CalsaVel.Vegas.BelrinorHubIntegration
{
    /// <summary>
    /// The kinds of hub container: the three default containers and the two kinds of sub-container.
    /// </summary>
    public enum HubContainerId { VEGASContent, VEGASProjects, VEGASProjectsSubFolder, MediaShare, MediaShareSubFolder }

    public static class VegasHubService
    {
        internal static bool LoggedIn { get; set; }

        /// <summary>False until HubIntegration.Authentication.Login().</summary>
        public static bool IsLoggedIn() => LoggedIn;
    }

    public static class HubIntegration
    {
        public static class Authentication
        {
            public static void Login() => VegasHubService.LoggedIn = true;
        }

        public static class ServicesConnector
        {
            /// <summary>
            /// Runs the service on a worker thread. SynchronizeToHub, the only one, uploads the queued
            /// files; HubStore.Changed reports what changed.
            /// </summary>
            public static Task TriggerServiceExecution(Enum.ServiceType service) => Task.Run(HubStore.UploadQueued);
        }
    }
}

namespace CalsaVel.Vegas.BelrinorHubIntegration.Enum
{
    public enum ServiceType { SynchronizeToHub }
}
