/*
 * Works out once per process whether the app was just installed, updated or neither, from a flag
 * file in the app-data folder. The flag is deleted when it is found, and the result is cached, so
 * later reads of Status never touch the disk.
 */
using System.IO;

namespace Zallenia.Utilities
{
    public static class InstallationStatusChecker
    {
        static InstallationStatus? status = null;
        public static InstallationStatus Status
        {
            get
            {
                if ( !status.HasValue )
                {
                    status = checkInstallationStatus();
                }

                return status.Value;
            }
        }

        private static InstallationStatus checkInstallationStatus()
        {
            string afolder = AppData.GetFolder();
            string flagFile = Path.Combine( afolder, "installed.flag" );
            string idFile = Path.Combine( afolder, "id.txt" );
            if ( File.Exists( flagFile ) )
            {
                File.Delete( flagFile );
                // The id file is created the first time a chat line is logged, so its absence is
                // taken as a first install rather than an update.
                if ( !File.Exists( idFile ) )
                    return InstallationStatus.FirstInstall;
                else
                    return InstallationStatus.Updated;
            }
            return InstallationStatus.None;
        }
    }

}
