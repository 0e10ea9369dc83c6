namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public static class DeploymentFileDtoExtensions
    {
        /// <summary>
        /// Readies stored content (null allowed) for its reader: the server password decrypted,
        /// or masked when <paramref name="masked"/>. Throws NotSupportedException while a password
        /// is stored, as its key is not in the code.
        /// </summary>
        public static void AssertSupported(this DeploymentFileDto deploymentFile, bool masked)
            => ClientSettingsTransformer.TransformBackJson(deploymentFile, masked);
    }
}
