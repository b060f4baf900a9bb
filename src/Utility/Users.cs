using System;
using System.DirectoryServices.AccountManagement;

namespace Torlatix.Nlp.Setup.UI.Utility
{
    internal class Users
    {
        public static bool HasDomain(string accountUserName)
        {
            var parts = accountUserName.Split('\\');
            // The machine-name comparison ignores case through ToUpper, so "pc01\svc" on machine
            // PC01 counts as local.
            return parts.Length == 2 && parts[0] != "." && !parts[0].ToUpper().Equals(Environment.MachineName.ToUpper());
        }

        public static string GetDomainOrMachine(string accountUserName)
        {
            if (String.IsNullOrEmpty(accountUserName)) return string.Empty;
            // For example, ".\svc" and "svc" both give the machine name, while "CORP\svc" gives
            // CORP.
            return HasDomain(accountUserName) ? accountUserName.Split('\\')[0] : Environment.MachineName;
        }

        public static string GetName(string accountUserName)
        {
            if (String.IsNullOrEmpty(accountUserName)) return string.Empty;

            var parts = accountUserName.Split('\\');
            return (parts.Length == 2 ? parts[1] : parts[0]);
        }

        public static string GetFullName(string accountUserName)
        {
            if (String.IsNullOrEmpty(accountUserName)) return string.Empty;

            // Normalises to a two-part name, e.g. "svc" becomes MACHINE\svc.
            return GetDomainOrMachine(accountUserName) + "\\" + GetName(accountUserName);
        }

        public static bool CheckUser(string accountUserName, string accountPassword)
        {
            try
            {
                // Any exception, including one from a null name in HasDomain, is logged and
                // reported as false.
                using (PrincipalContext pc = new PrincipalContext(HasDomain(accountUserName) ? ContextType.Domain : ContextType.Machine))
                {
                    return pc.ValidateCredentials(
                        GetFullName(accountUserName),
                        accountPassword
                        );
                }
            }
            catch(Exception ex)
            {
                App.Current.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, String.Format("ValidateCredentials failed: {0}", ex));
            }
            return false;
        }
    }
}
