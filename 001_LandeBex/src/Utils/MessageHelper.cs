using System;

namespace LandeBex.Utils
{
    /// <summary>
    /// Serial protocol constants. The firmware version fields mark where framing changed, so
    /// replies from a unit are parsed by comparing its version against them.
    /// </summary>
    public static class MessageHelper 
    {
        /*
         * Defines the strings inserted at the end of each command / reply / response string 
         * */
        public const String Termination = "+#\r\n";
        /*
         * Defines the minimum Firmware Version that no longer uses a Termination String at the end of every Serial port command / reply / response 
         * */
        public static Version FirmwareVersionWithoutTerminationString = new Version(1, 0, 14);

        /*
        * Defines the Firmware Version for the intermediate version without a Maintenance Mode 
        * */
        public static Version IntermediateFirmwareVersionWithoutMaintenanceMode = new Version(1, 0, 11);

        /*
         * Defines the minimum Firmware Version that no longer uses an Ack String at the end of every Serial port command / reply / response
         * */
        public static Version FirmwareVersionWithoutACK = new Version(1, 1, 0);

        /*
         * Defines the initial default firmware version 
         * */
        public static Version InitialFirmwareVersion = new Version(1, 0);

        public static string HWUpgradeEthernetVersionModellYear = "220";
    }
}
