/*
 * Keeps a snapshot of ready drives keyed by name, first taken at construction. On each timer tick
 * it compares a new snapshot to the old one, raises an arrival for each name that is new and a
 * removal for each name that is gone, then replaces the old snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// Tells of drives that appear or go, checked every two seconds on the UI thread.
    /// </summary>
    public class ExplorerDeviceMonitor
    {
        private readonly DispatcherTimer m_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        private Dictionary<string, DriveInfo> m_drives = ReadyDrives();

        public event EventHandler<DriveInfo> DeviceArrivalEvent;
        public event EventHandler<DriveInfo> DeviceRemovedEvent;

        public ExplorerDeviceMonitor()
        {
            m_timer.Tick += (sender, e) => CheckDrives();
            m_timer.Start();
        }

        private static Dictionary<string, DriveInfo> ReadyDrives()
        {
            return DriveInfo.GetDrives().Where(drive => drive.IsReady).ToDictionary(drive => drive.Name);
        }

        private void CheckDrives()
        {
            Dictionary<string, DriveInfo> drives = ReadyDrives();
            // A drive that stops being ready, such as an emptied card reader, counts as removed,
            // and counts as arrived again once it is ready.
            foreach (DriveInfo drive in drives.Values.Where(drive => !m_drives.ContainsKey(drive.Name)))
                DeviceArrivalEvent?.Invoke(this, drive);
            foreach (DriveInfo drive in m_drives.Values.Where(drive => !drives.ContainsKey(drive.Name)))
                DeviceRemovedEvent?.Invoke(this, drive);
            m_drives = drives;
        }
    }
}
