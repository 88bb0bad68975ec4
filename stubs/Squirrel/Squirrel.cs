// Stand-in for squirrel.windows (the installer and updater), which is not rebuilt: no install,
// update, uninstall or first-run event arrives, no update is found and no shortcut is made.
using System;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath)
        {
        }

        /// <summary>
        /// Finds no newer release, so the running version stays.
        /// </summary>
        public Task UpdateApp()
        {
            return Task.FromResult(0);
        }

        public void CreateShortcutForThisExe()
        {
        }

        public void RemoveShortcutForThisExe()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// No installer starts this program, so no event arrives and no handler is called.
        /// </summary>
        public static void HandleEvents(
            Action<Version> onInitialInstall = null,
            Action<Version> onAppUpdate = null,
            Action<Version> onAppUninstall = null,
            Action onFirstRun = null)
        {
        }
    }
}
