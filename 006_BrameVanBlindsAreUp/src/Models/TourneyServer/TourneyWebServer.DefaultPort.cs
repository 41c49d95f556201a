/*
 * Supplies the server's default port as a fixed number, 8080, through a static method on
 * TourneyWebServer.
 */
using System;
using System.Net;
using XLib;
using XLib.Net;
using XLib.Net.NetCoreServer;
using System.Timers;

namespace BrameVan.BlindsAreUp.Models.TourneyServer
{
    public partial class TourneyWebServer : XObject
    {
        public static int GetDefaultPort()
        {
            return 8080;
        }
    }


}
