// Stand-in for the framework's System.Deployment (ClickOnce), whose copy in Mono is empty.
// Nothing here is installed through ClickOnce, so CurrentDeployment throws, as it does for
// any program that was not installed that way.
using System;

namespace System.Deployment.Application
{
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }

    public class ApplicationDeployment
    {
        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("Application identity is not set."); }
        }

        public Version CurrentVersion { get; }
    }
}
