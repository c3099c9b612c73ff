/*
 * Keeps a snapshot of COM port names and reports what changed. The first subscriber starts a WMI
 * watcher for device arrival and removal events. Each event compares the current names with the
 * snapshot and raises PortsChanged once for added names and once for removed names.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace LandeBex.Misc {
    public enum EventType {
        Insertion,
        Removal
    }

    /// <summary>
    /// Watches the system's device changes (through WMI) and raises PortsChanged when COM ports
    /// come or go.
    /// </summary>
    public static class SerialPortService {
        /// <summary>
        /// Taken when the class is first used, and replaced by each check.
        /// </summary>
        private static string[] serialPorts = SerialPort.GetPortNames();
        private static ManagementEventWatcher watcher;
        private static EventHandler<PortsChangedArgs> portsChanged;

        public static event EventHandler<PortsChangedArgs> PortsChanged {
            add {
                // The watcher is created only once, and removing every handler does not stop it.
                if(watcher==null) {
                    // 2 = device arrival, 3 = device removal
                    watcher=new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3"));
                    watcher.EventArrived+=(sender,e) => CheckForPortChanges();
                    watcher.Start();
                }
                portsChanged+=value;
            }
            remove {
                portsChanged-=value;
            }
        }

        private static void CheckForPortChanges() {
            string[] newPorts = SerialPort.GetPortNames();
            string[] added = newPorts.Except(serialPorts).ToArray();
            string[] removed = serialPorts.Except(newPorts).ToArray();
            serialPorts=newPorts;
            // A device change that leaves the port names unchanged raises nothing.
            if(added.Length>0)
                portsChanged?.Invoke(null,new PortsChangedArgs(EventType.Insertion,added));
            if(removed.Length>0)
                portsChanged?.Invoke(null,new PortsChangedArgs(EventType.Removal,removed));
        }
    }
}
