// Stand-in for System.Deployment.Application (ClickOnce), whose Mono assembly holds no types. This
// program is never deployed by ClickOnce here, so IsNetworkDeployed is false and there is no current
// deployment.
namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("Application identity is not set."); }
        }

        public Version CurrentVersion
        {
            get { return null; }
        }
    }

}
