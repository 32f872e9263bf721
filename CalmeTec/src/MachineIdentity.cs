using System;

namespace CalmeTec
{
    public static class MachineIdentity
    {
        public static class UserInfo
        {
            /// <summary>
            /// The current user's e-mail address: the EMAIL environment variable when set, else
            /// user@host.
            /// </summary>
            public static string Email()
            {
                string email = Environment.GetEnvironmentVariable("EMAIL");
                if (!string.IsNullOrEmpty(email))
                    return email;
                return Environment.UserName + "@" + Environment.MachineName;
            }
        }
    }
}
