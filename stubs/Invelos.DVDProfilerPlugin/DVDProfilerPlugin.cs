// Stand-in for the host's interop assembly: only the types and members that FauxAPI uses.
using System;
using System.Collections.Generic;

namespace Invelos.DVDProfilerPlugin
{
    public interface IDVDProfilerPlugin
    {
        void Load(IDVDProfilerAPI DVDProAPI);
        void Unload();
        void HandleEvent(int EventType, object EventData);
    }

    public interface IDVDProfilerPluginInfo
    {
        string GetName();
        string GetDescription();
        string GetAuthorName();
        string GetAuthorWebsite();
        int GetVersionMajor();
        int GetVersionMinor();
        int GetPluginAPIVersion();
    }

    public interface IDVDProfilerAPI
    {
        void ShowNotification(string Text, string Caption);
        void DecodeProfileID(string ProfileID, out string Title, out int CollectionNumber, out int Aspect);
        void DVDByProfileID(out IDVDInfo DVD, string ProfileID);
    }

    public interface IDVDProfilerRetailer
    {
    }

    public interface IDVDInfo
    {
    }
}

namespace Invelos.DVDProfilerPlugin.CategoryRegistrar
{
    /// <summary>
    /// Declares only the two implemented-category methods, unlike Windows' ICatRegister, which also
    /// has methods for registering categories and required categories.
    /// </summary>
    public interface ICatRegister
    {
        void RegisterClassImplCategories(ref Guid rclsid, uint cCategories, Guid[] rgcatid);
        void UnRegisterClassImplCategories(ref Guid rclsid, uint cCategories, Guid[] rgcatid);
    }

    /// <summary>
    /// Stands in for Windows' component category manager: keeps in memory, for this process,
    /// which categories each class implements.
    /// </summary>
    public class StdComponentCategoriesMgr : ICatRegister
    {
        public static readonly Dictionary<Guid, HashSet<Guid>> Implemented = new Dictionary<Guid, HashSet<Guid>>();

        public void RegisterClassImplCategories(ref Guid rclsid, uint cCategories, Guid[] rgcatid)
        {
            if (!Implemented.ContainsKey(rclsid))
                Implemented[rclsid] = new HashSet<Guid>();
            for (int i = 0; i < cCategories; i++)
                Implemented[rclsid].Add(rgcatid[i]);
        }

        public void UnRegisterClassImplCategories(ref Guid rclsid, uint cCategories, Guid[] rgcatid)
        {
            if (!Implemented.ContainsKey(rclsid))
                return;
            for (int i = 0; i < cCategories; i++)
                Implemented[rclsid].Remove(rgcatid[i]);
        }
    }
}
