/*
 * Writes time-stamped debug messages to the console.
 */
using System;
using Foundation;
using VELSARA.iOS.AppModel;
using VELSARA.iOS.Model;
using UIKit;

namespace VELSARA.iOS.Util
{
    public class DebugUtil
    {
        public DebugUtil()
        {
        }

        public static void ShowDebugTime(String message)
        {
            // Nothing is printed unless Constants.DEBUG is true. The time shown is local time from
            // DateTime.Now.
            if (Constants.DEBUG)
            {
                Console.WriteLine("DEBUG: " + message + " - Time: " + System.DateTime.Now);
            }

        } //...public static void ShowDebugTime( String message )...
    }
}
