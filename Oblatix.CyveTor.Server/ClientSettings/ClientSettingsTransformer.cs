/*
 * Encrypts and decrypts the secret string fields of client-settings and deployment-file DTOs in
 * place, and does the same for license strings. Each entry point tests one field with a predicate,
 * then passes its value and a setter lambda to EncryptJson or DecryptJson, which call
 * EncryptionHelper and write the result back into the same object. The encrypting and decrypting
 * entry points cover the same fields, so a value encrypted by TransformJson is restored by
 * TransformBackJson. With setDummy set, the decrypted secret is replaced by asterisks of equal
 * length instead of the plain text.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using System;
using System.Linq;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;
using System.Reflection;

namespace Oblatix.CyveTor.Server.ClientSettings
{
    [Obfuscation(Exclude=false, Feature="all", ApplyToMembers=true)]
    internal static class ClientSettingsTransformer
    {
        /// <summary>
        /// Encrypts the database forced password, the server password and the proxy password when
        /// each is present. A missing section or a null value is skipped through the
        /// null-conditional checks, and the object is changed in place.
        /// </summary>
        internal static void TransformJson(ClientSettingsDto deploymentFile)
        {
            if (IsPasswordEncryptable(deploymentFile.Database?.ForcedPassword))
            {
                EncryptJson(deploymentFile.Database.ForcedPassword, encrypted => { deploymentFile.Database.ForcedPassword = encrypted; });
            }

            if (IsPasswordEncryptable(deploymentFile.Server?.Password))
            {
                EncryptJson(deploymentFile.Server.Password, encrypted => { deploymentFile.Server.Password = encrypted; });
            }

            if (IsPasswordEncryptable(deploymentFile.Connection?.Proxy?.Password))
            {
                EncryptJson(deploymentFile.Connection.Proxy.Password, encrypted => { deploymentFile.Connection.Proxy.Password = encrypted; });
            }
        }
        /// <summary>
        /// Deployment files carry only the server password, so only that field is encrypted.
        /// </summary>
        internal static void TransformJson(DeploymentFileDto deploymentFile)
        {
            if (IsPasswordEncryptable(deploymentFile.Server?.Password))
            {
                EncryptJson(deploymentFile.Server.Password, encrypted => { deploymentFile.Server.Password = encrypted; });
            }
        }

        /// <summary>
        /// Reverses TransformJson for the same three fields. With setDummy true, each field
        /// receives a mask instead of its plain text.
        /// </summary>
        internal static void TransformBackJson(ClientSettingsDto deploymentFile, bool setDummy) {
            if (IsPasswordEncryptable(deploymentFile?.Database?.ForcedPassword))
            {
                DecryptJson(deploymentFile.Database.ForcedPassword, decrypted => { deploymentFile.Database.ForcedPassword = decrypted; }, setDummy);
            }

            if (IsPasswordEncryptable(deploymentFile?.Server?.Password))
            {
                DecryptJson(deploymentFile.Server.Password, decrypted => { deploymentFile.Server.Password = decrypted; }, setDummy);
            }
            
            if (IsPasswordEncryptable(deploymentFile.Connection?.Proxy?.Password))
            {
                DecryptJson(deploymentFile.Connection.Proxy.Password, decrypted => { deploymentFile.Connection.Proxy.Password = decrypted; }, setDummy);
            }
        }

        internal static void TransformBackJson(DeploymentFileDto deploymentFile, bool setDummy)
        {
            if (IsPasswordEncryptable(deploymentFile?.Server?.Password))
            {
                DecryptJson(deploymentFile.Server.Password, decrypted => { deploymentFile.Server.Password = decrypted; }, setDummy);
            }
        }

        /// <summary>
        /// Decrypts the license in place and never masks it. The plain values "trial" and
        /// "standard" are left untouched.
        /// </summary>
        internal static void TransformBackClfs(ClientSettingsLicensingDto notLicense)
        {
            if (IsLicenseEncryptable(notLicense?.License))
            {
                DecryptJson(notLicense.License, decrypted => { notLicense.License = decrypted; }, false);
            }
        }

        /// <summary>
        /// Encrypts a license unless it is null, "trial" or "standard", so those two markers stay
        /// readable and are skipped again on decryption.
        /// </summary>
        internal static void TransformClfs(ClientSettingsLicensingDto notLicense)
        {
            if (IsLicenseEncryptable(notLicense?.License))
            {
                EncryptJson(notLicense.License, encrypted => { notLicense.License = encrypted; });
            }
        }
        /// <summary>
        /// Writes through the setter only for non-null input, so a null field is never replaced.
        /// </summary>
        private static void EncryptJson(string value, Action<string> set)
        {
            if (value != null)
            {
                set(Encrypt(value));
            }
        }

        private static void DecryptJson(string value, Action<string> set, bool dummy)
        {
            if (value != null)
            {
                set(Decrypt(value, dummy));
            }
        }

        private static string Encrypt(string value)
        {
            return EncryptionHelper.Encrypt(value);
        }

        private static string Decrypt(string value, bool dummy)
        {
            if (!dummy)
                return EncryptionHelper.Decrypt(value);
            // A mask still decrypts first and then emits one asterisk per character, so a secret
            // that decrypts to "abc" becomes "***", keeping its length but not its content.
            return string.Join("",EncryptionHelper.Decrypt(value).Select(x=>"*"));
        }

        private static bool IsLicenseEncryptable(string value)
        {
            return IsPasswordEncryptable(value) && value != "trial" && value != "standard";
        }

        /// <summary>
        /// Any non-null string, including an empty one, counts as encryptable.
        /// </summary>
        private static bool IsPasswordEncryptable(string value)
        {
            return value != null;
        }
    }
}
