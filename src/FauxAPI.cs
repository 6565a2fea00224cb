/*
 * Loads subplugin DLLs from a Subplugins folder beside the host executable and drives them by
 * reflection. Load records each DLL that exports a type named SubPlugin in a persisted SortedList,
 * keyed by that type's GUID and holding the file path. It then calls LoadSub on every entry in the
 * list. HandleEvent passes each host event on to every entry's HandleEvent, Unload calls
 * UnLoadSub, and UnRegisterSub removes an entry. The static API reference and config.plugins are
 * both set up in Load, so Load must run before the other calls can reach subplugins or show
 * notifications.
 */
using Invelos.DVDProfilerPlugin;
using Invelos.DVDProfilerPlugin.CategoryRegistrar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using XDMessaging;

namespace DVDPFauxAPI
{
    [ComVisible(true)]
    [Guid("C657187F-453A-4339-A869-1AF452BA5AB8")]
    public partial class FauxAPI : IDVDProfilerPlugin, IDVDProfilerPluginInfo
    {
        /// <summary>
        /// These start at 0 and become 1 and 4 once Load copies in the values from GetVersionMajor
        /// and GetVersionMinor.
        /// </summary>
        public static int VersionMajor = 0;
        public static int VersionMinor = 0;
        public static bool IsDatabaseOpened = false;
        /// <summary>
        /// Load sets this, and every notification in this class goes through it, including the
        /// error notifications in Unload and HandleEvent.
        /// </summary>
        public static IDVDProfilerAPI DVDProfilerAPI;
        public static string Version = "";
        public static IDVDProfilerRetailer Vendor;
        /// <summary>
        /// HandleEvent clears this at the start of each event and fills it only when the event data
        /// is a profile ID that decodes to a non-empty title.
        /// </summary>
        public static IDVDInfo dVDInfo;

        // IDVDProfilerPluginInfo

        public string GetName()
        { return "FauxAPI"; }

        public string GetDescription()
        { return "Faux Developer API for DVD Profiler"; }

        public string GetAuthorName()
        { return "Sample Author"; }

        public string GetAuthorWebsite()
        { return "http://www.author.example"; }

        public int GetVersionMajor()
        { return 1; }

        public int GetVersionMinor()
        { return 4; }

        public int GetPluginAPIVersion()
        { return 5; }

        // IDVDProfilerPlugin

        private Properties.Settings config = new Properties.Settings();
        /// <summary>
        /// Load uses this client to get the listener for the "commands" channel.
        /// </summary>
        private XDMessaging.XDMessagingClient XDclient = new XDMessagingClient();

        public FauxAPI()
        {
        }

        /// <summary>
        /// Runs in three passes. It registers new DLLs, calls LoadSub on every registered entry,
        /// and then attaches the message listener. Each DLL and each entry has its own try, so one
        /// failure is reported without stopping the others.
        /// </summary>
        public void Load(IDVDProfilerAPI DVDProAPI)
        {
            // Reload reads the persisted user settings, so registrations saved in earlier sessions
            // appear in config.plugins.
            config.Reload();
            DVDProfilerAPI = DVDProAPI;
            VersionMajor = GetVersionMajor();
            VersionMinor = GetVersionMinor();
            // With the values above, "1" + "." + "4" gives "1.4".
            Version = GetVersionMajor().ToString() + "." + GetVersionMinor().ToString();

            try
            {
                string SubPluginPath = Path.GetDirectoryName(Application.ExecutablePath) + @"\Subplugins\";
                // If the folder is missing, GetFiles throws and the outer catch reports it.
                // Neither the registered subplugins nor the listener are then loaded.
                string[] files = System.IO.Directory.GetFiles(SubPluginPath, "*.dll");

                // On the first run the setting has no value. An empty list is saved so that the
                // ContainsKey and Keys calls below have a list to work on.
                if (config.plugins == null)
                {
                    config.plugins = new SortedList();
                    config.Save();
                }

                foreach (var file in files)
                {
                    try
                    {
                        // LoadFrom runs for every DLL on every start, including ones already
                        // registered; a DLL that cannot load or reflect is reported and skipped.
                        Assembly SubPluginAssembly = Assembly.LoadFrom(file);
                        Type[] tlist = SubPluginAssembly.GetTypes();
                        foreach (Type tl in tlist)
                        {
                            // Only a type named exactly "SubPlugin" registers a file, and the passes
                            // below call the exported type of that name.
                            if (tl.Name == "SubPlugin")
                            {
                                // Type.GUID comes from a GuidAttribute on the type when one is
                                // present, so the key is stable across restarts.
                                Guid SubPluginExistingGUID = tl.GUID;
                                // The check keeps Add from throwing on a duplicate key. If two
                                // files share a GUID, the first file found stays registered.
                                if (!config.plugins.ContainsKey(SubPluginExistingGUID))
                                {
                                    config.plugins.Add(SubPluginExistingGUID, file);
                                    DVDProfilerAPI.ShowNotification(SubPluginAssembly.FullName, "New subplugin found.");
                                    config.Save();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DVDProfilerAPI.ShowNotification(e.Message, "Error during DVDPFauxAPI Loading.");
                    }

                }

                // SortedList gives its keys in Guid order, so subplugins load in GUID order and
                // not in folder order. An entry whose file has since been deleted makes LoadFile
                // throw, and that entry is reported and skipped.
                foreach (Guid g in config.plugins.Keys)
                {
                    try
                    {
                        // A value that is not a string becomes null, and that entry is skipped
                        // without a notification.
                        string SubPluginFile = config.plugins[g] as string;
                        if (SubPluginFile != null)
                        {
                            Assembly SubPluginAssembly = Assembly.LoadFile(SubPluginFile);
                            // ElementAt(0) throws when no exported type matches; the catch reports it
                            // and the loop goes on to the next subplugin.
                            Type subpluginclass = SubPluginAssembly.ExportedTypes.Where(x => x.Name == "SubPlugin").ElementAt(0);
                            // If the type has no public LoadSub, the method is null and nothing is
                            // called or reported. If LoadSub is overloaded, GetMethod throws
                            // AmbiguousMatchException and the catch reports it.
                            MethodInfo subpluginmethod = subpluginclass.GetMethod("LoadSub");
                            if (subpluginmethod != null)
                            {
                                // The type needs a public parameterless constructor. A new
                                // instance is created for this one call.
                                Object subpluginInstance = Activator.CreateInstance(subpluginclass);
                                SubPlugin subplugininfo = new SubPlugin();
                                subplugininfo.myguid = g;
                                subplugininfo.DLLpath = SubPluginFile;
                                Exception lastexcep = new Exception();
                                // Invoke matches this array to LoadSub's parameters by position:
                                // the API, the registration info, then the exception slot. A
                                // mismatch in count or type throws and is reported.
                                object[] subpluginmethodparams = { DVDProfilerAPI, subplugininfo, lastexcep };
                                subpluginmethod.Invoke(subpluginInstance, subpluginmethodparams);
                                DVDProfilerAPI.ShowNotification(SubPluginAssembly.FullName, "Subplugin loaded.");
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        DVDProfilerAPI.ShowNotification(e.Message, "Error during DVDPFauxAPI Loading.");
                    }
                }
                

                var broadcaster = XDclient.Broadcasters.GetBroadcasterForMode(XDTransportMode.HighPerformanceUI);
                // Messages arrive through the listener's MessageReceived event once the channel is
                // registered.
                var listener = XDclient.Listeners.GetListenerForMode(XDTransportMode.HighPerformanceUI);
                // The handler is attached to the listener only, which listens on the commands channel.
                listener.RegisterChannel("commands");
                listener.MessageReceived += (o, e) =>
                {
                    // The channel is checked again in case the same listener is later registered
                    // on other channels.
                    if (e.DataGram.Channel == "commands")
                    {
                        // Example: Client.SendToChannel("commands", "shutdown");
                        switch (e.DataGram.Message)
                        {
                            case "shutdown":
                                break;
                        }
                    }
                };

            }
            catch (Exception e)
            {
                DVDProfilerAPI.ShowNotification(e.Message, "Error during DVDPFauxAPI Loading.");
            }
        }

        /// <summary>
        /// Mirrors the Load pass but calls UnLoadSub with two arguments: the registration's GUID and
        /// path, and an exception slot.
        /// </summary>
        public void Unload()
        {
            try
            {
                // If Load never set up config.plugins, the list is null, this enumeration throws,
                // and the outer catch reports it.
                foreach (Guid g in config.plugins.Keys)
                {
                    try
                    {
                        string SubPluginFile = config.plugins[g] as string;
                        if (SubPluginFile != null)
                        {
                            Assembly SubPluginAssembly = Assembly.LoadFile(SubPluginFile);
                            Type subpluginclass = SubPluginAssembly.ExportedTypes.Where(x => x.Name == "SubPlugin").ElementAt(0);
                            MethodInfo subpluginmethod = subpluginclass.GetMethod("UnLoadSub");
                            if (subpluginmethod != null)
                            {
                                Object subpluginInstance = Activator.CreateInstance(subpluginclass);
                                SubPlugin subplugininfo = new SubPlugin();
                                subplugininfo.myguid = g;
                                subplugininfo.DLLpath = SubPluginFile;
                                Exception lastexcep = new Exception();
                                object[] subpluginmethodparams = { subplugininfo, lastexcep };
                                subpluginmethod.Invoke(subpluginInstance, subpluginmethodparams);
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        DVDProfilerAPI.ShowNotification(e.Message, "Error during DVDPFauxAPI UnLoading.");
                    }
                }

            }
            catch (Exception e)
            {
                DVDProfilerAPI.ShowNotification(e.Message, "Error during DVDPFauxAPI UnLoading.");
            }
        }

        /// <summary>
        /// The reflection calls find methods by name, so a subplugin does not have to implement
        /// this interface to be called.
        /// </summary>
        public interface ISubPlugin
        {
            void UnRegisterSub(SubPlugin subplugin, out Exception unregexcep);
            void Load(SubPlugin subplugin, out Exception loadexcep);
            void UnLoad(SubPlugin subplugin, out Exception unloadxcep);
            void HandleEvent(int EventType, Object EventData);
        }

        /// <summary>
        /// The data handed to each subplugin. This code fills only myguid and DLLpath, and the
        /// other fields keep their defaults.
        /// </summary>
        public class SubPlugin
        {
            public Guid myguid;
            public string myname = "";
            public string author = "";
            public string company = "";
            public int VersionMajor = 0;
            public int VersionMinor = 0;
            public string DLLpath = "";
        }

        /// <summary>
        /// Looks up the DVD for the event when it can, then passes the event on to every registered
        /// subplugin in GUID order. A new SubPlugin instance is created for each event.
        /// </summary>
        public void HandleEvent([In] int EventType, [In] object EventData)
        {
            dVDInfo = null;
            // The DVD lookup is tried only when the event data is a string, which is taken as a
            // profile ID.
            if (EventData != null && EventData.GetType().UnderlyingSystemType == typeof(string))
            {
                string sTitle;
                int nCollectionNumber;
                int nAspect;
                DVDProfilerAPI.DecodeProfileID(EventData.ToString(), out sTitle, out nCollectionNumber, out nAspect);
                // If the decoded title is empty, DVDByProfileID is not called and dVDInfo stays
                // null.
                if (!string.IsNullOrEmpty(sTitle))
                {
                    DVDProfilerAPI.DVDByProfileID(out dVDInfo, EventData.ToString());
                }
            }

            if (EventType == 101)
            {

                // Title selected

            }
            else
            {
                switch (EventType)
                {
                    case 400:

                        // Currently selected DVD changed
                        break;


                    case 502:

                        // Player Menu Clicked
                        break;


                    case 503:

                        // Actor Menu Clicked
                        break;


                    default:
                        break;
                }
            }

            // forward the event to the subplugins
            foreach (Guid g in config.plugins.Keys)
            {
                try
                {
                    string SubPluginFile = config.plugins[g] as string;
                    if (SubPluginFile != null)
                    {
                        Assembly SubPluginAssembly = Assembly.LoadFile(SubPluginFile);
                        Type subpluginclass = SubPluginAssembly.ExportedTypes.Where(x => x.Name == "SubPlugin").ElementAt(0);
                        MethodInfo subpluginmethod = subpluginclass.GetMethod("HandleEvent");
                        if (subpluginmethod != null)
                        {
                            Object subpluginInstance = Activator.CreateInstance(subpluginclass);
                            // Subplugins get the event as an int and a string. Null event data
                            // becomes "", so a subplugin's second parameter must accept a string.
                            object[] subpluginmethodparams = { EventType, EventData?.ToString() ?? "" };
                            subpluginmethod.Invoke(subpluginInstance, subpluginmethodparams);
                        }

                    }
                }
                catch (Exception e)
                {
                    DVDProfilerAPI.ShowNotification(e.Message, "Error during DVDPFauxAPI event handling.");
                }
            }

        }

        // unregister subplugin
        public void UnRegisterSub(SubPlugin subplugin, out Exception unregexcep)
        {
            // The out parameter is null on success and holds a wrapping exception on failure, so
            // callers check it instead of catching.
            unregexcep = null;
            try
            {
                // The removal goes to this instance's config, the settings that Load, HandleEvent
                // and Unload read; the loop stops there, as its list has just changed.
                foreach (Guid g in config.plugins.Keys)
                {
                    // A GUID that matches no entry leaves the list unchanged, does not save, and
                    // shows no notification.
                    if (subplugin.myguid == g)
                    {
                        config.plugins.Remove(g);
                        config.Save();
                        DVDProfilerAPI.ShowNotification(subplugin.myname, "SubPlugin Removed");
                        break;
                    }
                }

            }
            catch (Exception f)
            {
                // The original exception is kept as InnerException, so its stack trace is not
                // lost.
                unregexcep = new Exception(f.Message, f);
            }
        }

        private void HandleMenuClick(int MenuEventID)
        {
        }

        /// <summary>
        /// COM registration calls this when the class is registered. It adds this class ID to a
        /// component category; the class ID matches the class's Guid attribute.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterServer(Type t)
        {
            ICatRegister stdCompCat = new StdComponentCategoriesMgr();
            Guid ClassID = new Guid("C657187F-453A-4339-A869-1AF452BA5AB8");
            Guid CategoryID = new Guid("833F4274-5632-41DB-8FC5-BF3041CEA3F1");
            // The count argument must equal the array length, and the array here holds one
            // category.
            stdCompCat.RegisterClassImplCategories(ref ClassID, 1, new Guid[1] { CategoryID });
        }

        [ComUnregisterFunction]
        public static void UnregisterServer(Type t)
        {
            // Removes exactly the class and category pair that RegisterServer added.
            ICatRegister stdCompCat = new StdComponentCategoriesMgr();
            Guid ClassID = new Guid("C657187F-453A-4339-A869-1AF452BA5AB8");
            Guid CategoryID = new Guid("833F4274-5632-41DB-8FC5-BF3041CEA3F1");
            stdCompCat.UnRegisterClassImplCategories(ref ClassID, 1, new Guid[1] { CategoryID });
        }
    }
}
