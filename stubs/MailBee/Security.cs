// Stand-in for MailBee.NET, which no registry serves here: when TLS starts and which protocol versions it may use.
using System;

namespace MailBee.Security
{
    public enum SslStartupMode
    {
        Manual,
        OnConnect
    }

    [Flags]
    public enum SecurityProtocol
    {
        Tls1 = 1,
        Tls = Tls1,
        Tls11 = 2,
        Tls12 = 4
    }
}
