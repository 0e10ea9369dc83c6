using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public static class DeploymentFileDtoExtensions
    {
        /// <summary>
        /// Refuses a missing deployment file unless <paramref name="allowMissing"/>.
        /// </summary>
        public static void AssertSupported(this DeploymentFileDto? deploymentFile, bool allowMissing)
        {
            if (deploymentFile == null && !allowMissing)
                throw new OperationValidationException("No client deployment file is set.");
        }
    }
}
