/*
 * A plain data holder for one online service, with settable auto-properties for its identity,
 * names, input gesture and relative URL, and for the mission and application it is tied to. It
 * contains no logic.
 */
using System;

namespace BureauServer.BusinessObjects
{
    //--------------------------------------------------------------------------
    public class OnlineService
    {
        public Guid ServiceGuid { get; set; }
        public ApplEnum Service { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string InputGesture { get; set; }
        public string RelativeUrl { get; set; }
        public MissionEnum ConnectedMission { get; set; }
        public ApplEnum ConnectedApplication { get; set; }

        public OnlineService()
        {
        }
    }

}
