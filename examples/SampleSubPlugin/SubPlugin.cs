using DVDPFauxAPI;
using Invelos.DVDProfilerPlugin;
using System;
using System.Runtime.InteropServices;

namespace SampleSubPlugin
{
    // FauxAPI keys its registrations on Type.GUID, which Mono leaves empty without this attribute.
    [Guid("5E0C9B8A-2F47-4D61-9C3E-7A1B2D4F6E80")]
    public class SubPlugin
    {
        // FauxAPI makes a fresh instance for every call, so the API handed to LoadSub is kept here.
        private static IDVDProfilerAPI api;

        public void LoadSub(IDVDProfilerAPI DVDProAPI, FauxAPI.SubPlugin subplugin, Exception lastexcep)
        {
            api = DVDProAPI;
            api.ShowNotification(subplugin.myguid + " " + subplugin.DLLpath, "SampleSubPlugin loaded");
        }

        public void HandleEvent(int EventType, string EventData)
        {
            api.ShowNotification(EventType + " [" + EventData + "] " + FauxAPI.dVDInfo, "SampleSubPlugin event");
        }

        public void UnLoadSub(FauxAPI.SubPlugin subplugin, Exception lastexcep)
        {
            api.ShowNotification(subplugin.myguid + " " + subplugin.DLLpath, "SampleSubPlugin unloaded");
        }
    }
}
