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
        /// commandLine の最初の空白までを実行ファイル、残りを引数として、user で起動する
        /// </summary>
        public static Process StartProcess(string user, string domain, string password, string commandLine)
        {
            int space = commandLine.IndexOf(' ');
            ProcessStartInfo info = new ProcessStartInfo(space < 0 ? commandLine : commandLine.Substring(0, space),
                space < 0 ? "" : commandLine.Substring(space + 1));
            info.UseShellExecute = false;
            info.UserName = user;
            info.Domain = domain;
            info.Password = new SecureString();
            foreach (char c in password)
            {
                info.Password.AppendChar(c);
            }
            return Process.Start(info);
        }
    }
}
