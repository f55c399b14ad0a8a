using System;
using System.Diagnostics;
using System.Security;

namespace Collector
{
    /// <summary>
    /// 指定ユーザーでプロセスを起動する
    /// </summary>
    public static class RunAs
    {
        /// <summary>
        /// commandLine の最初の空白までを実行ファイル、残りを引数として、user で起動する。
        /// Windows ではユーザー名・ドメイン・パスワードでログオンして起動し、
        /// Unix (Mono) では su でそのユーザーに切り替えて起動する (root で動かしている場合)
        /// </summary>
        public static Process StartProcess(string user, string domain, string password, string commandLine)
        {
            int space = commandLine.IndexOf(' ');
            ProcessStartInfo info;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // On Unix the whole command line goes to su as one double-quoted -c argument, so
                // backslashes are doubled and quotes escaped first. Domain and password are not
                // used on this path.
                info = new ProcessStartInfo("su", "-s /bin/sh -c \"" + commandLine.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" " + user);
            }
            else
            {
                info = new ProcessStartInfo(space < 0 ? commandLine : commandLine.Substring(0, space),
                    space < 0 ? "" : commandLine.Substring(space + 1));
                info.UserName = user;
                info.Domain = domain;
                info.Password = new SecureString();
                foreach (char c in password)
                {
                    info.Password.AppendChar(c);
                }
            }
            // Process.Start in .NET requires this to be false whenever UserName is set.
            info.UseShellExecute = false;
            return Process.Start(info);
        }
    }
}
