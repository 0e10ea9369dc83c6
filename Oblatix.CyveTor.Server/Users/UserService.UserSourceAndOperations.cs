/*
 * Builds a user source from a name and optional credentials, and answers which operations the
 * current user may perform on given users. Both permission methods only forward to the service's
 * checks and return their results unchanged.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    /// <summary>
    /// UserService is used for handling user activities.
    /// </summary>
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Every argument except username may be null. Each is passed straight to the CyveTorUser
        /// constructor in the same order, and nothing is checked or defaulted here.
        /// </summary>
        public IUserSource CreateUserSource(string username,
                                            string displayName = null,
                                            string password = null,
                                            string token = null,
                                            string cookieSecret = null,
                                            string lockSecret = null,
                                            string passwordResetSecret = null)
        {
            return new CyveTorUser(username,
                                     displayName,
                                     password,
                                     token,
                                     cookieSecret,
                                     lockSecret,
                                     passwordResetSecret);
        }

        public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
            IEnumerable<ServerUser> users,
            int currentUserId,
            CancellationToken cancellationToken = default)
        {
            // The callee takes currentUserId before users, which is the reverse of this method's
            // parameter order.
            return await GetUserAllowedOperationsAsync(currentUserId, users, cancellationToken).ConfigureAwait(false);
        }


        public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId,
                                                            ServerUserOperation serverUserOperation,
                                                            CancellationToken cancellationToken = default)
        {
            return await HasUserSpecificOperation(currentUserId, user, serverUserOperation, cancellationToken).ConfigureAwait(false);
        }
    }
}
