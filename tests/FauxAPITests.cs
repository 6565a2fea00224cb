/*
 * Exercises FauxAPI end to end through a host API that records every notification, and judges each
 * step by the caption and text it shows: finding and registering subplugins, loading them,
 * forwarding events with the looked-up DVD, unregistering, unloading, and COM category
 * registration. The constructor rebuilds the same starting folder before every test. Loaded gives
 * each test a freshly loaded FauxAPI over its own RecordingAPI. FauxAPI's static dVDInfo and the
 * static category table outlive any one instance, so each test checks them right after the call
 * that sets them.
 */
using DVDPFauxAPI;
using Invelos.DVDProfilerPlugin;
using Invelos.DVDProfilerPlugin.CategoryRegistrar;
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace DVDPFauxAPI.Tests
{
    // One class, so the tests run one at a time: they share FauxAPI's statics, the user settings
    // and the Subplugins folder beside the test exe.
    public class FauxAPITests
    {
        /// <summary>
        /// Lower case because concatenating a Guid calls its ToString, which writes hex digits in
        /// lower case; this is how the sample's Guid attribute appears in notification text.
        /// </summary>
        const string SampleGuid = "5e0c9b8a-2f47-4d61-9c3e-7a1b2d4f6e80";
        static readonly string Subplugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Subplugins");

        /// <summary>
        /// It has no members, and tests compare it by reference. Its default ToString, the type's
        /// full name, is part of the expected event text.
        /// </summary>
        class DVD : IDVDInfo { }

        // Records each notification as "caption|text"; knows the DVDs put into it.
        class RecordingAPI : IDVDProfilerAPI
        {
            public readonly List<string> Notes = new List<string>();
            public readonly Dictionary<string, IDVDInfo> DVDs = new Dictionary<string, IDVDInfo>();

            /// <summary>
            /// Notes are kept in call order, so a caption of "Faulty loaded" with empty text is
            /// stored as exactly "Faulty loaded|".
            /// </summary>
            public void ShowNotification(string Text, string Caption) { Notes.Add(Caption + "|" + Text); }

            public void DecodeProfileID(string ProfileID, out string Title, out int CollectionNumber, out int Aspect)
            {
                // Only a profile ID put into DVDs decodes to a non-empty title; collection number
                // and aspect are always zero.
                Title = DVDs.ContainsKey(ProfileID) ? "A title" : "";
                CollectionNumber = Aspect = 0;
            }

            /// <summary>
            /// TryGetValue leaves DVD null for an unknown ID, and the event test expects that null
            /// to reach FauxAPI.dVDInfo.
            /// </summary>
            public void DVDByProfileID(out IDVDInfo DVD, string ProfileID) { DVDs.TryGetValue(ProfileID, out DVD); }
        }

        // Registered ahead of the sample (its GUID sorts first), with a decoy type before its
        // SubPlugin class, and failing in every call.
        const string FaultySource = @"using System;
public class SubPluginBase { }
[System.Runtime.InteropServices.Guid(""00000000-0000-0000-0000-000000000001"")]
public class SubPlugin : SubPluginBase
{
    public void LoadSub(Invelos.DVDProfilerPlugin.IDVDProfilerAPI api, DVDPFauxAPI.FauxAPI.SubPlugin info, Exception e) { api.ShowNotification("""", ""Faulty loaded""); throw new Exception(); }
    public void HandleEvent(int EventType, string EventData) { throw new Exception(); }
    public void UnLoadSub(DVDPFauxAPI.FauxAPI.SubPlugin info, Exception e) { throw new Exception(); }
}";

        // Each test starts from no saved settings, with the sample, the faulty subplugin and a DLL
        // that is no assembly in the Subplugins folder.
        public FauxAPITests()
        {
            string settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DVDPFauxAPI.Tests");
            // The delete is recursive because Directory.Delete without true throws on a folder
            // that still holds files.
            if (Directory.Exists(settings))
                Directory.Delete(settings, true);
            // One test deletes the whole folder, so it is created again here; CreateDirectory does
            // nothing when the folder exists.
            Directory.CreateDirectory(Subplugins);
            string sample = Path.Combine(Subplugins, "SampleSubPlugin.dll");
            // Copied only when absent, since File.Copy without overwrite throws if the target
            // exists.
            if (!File.Exists(sample))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleSubPlugin.dll"), sample);
            string faulty = Path.Combine(Subplugins, "FaultySubPlugin.dll");
            // Resolved against the exe folder so the compiled source can bind to FauxAPI.SubPlugin
            // and IDVDProfilerAPI.
            string[] references = { "DVDPFauxAPI.dll", "Invelos.DVDProfilerPlugin.dll" };
            // Compiled only when the file is missing; a compile error fails the constructor, and
            // with it the test being set up.
            if (!File.Exists(faulty))
                Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(Array.ConvertAll(references, r => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, r)), faulty), FaultySource).Errors.HasErrors);
            // Rewritten empty each time. The first test still expects the sample to load, so
            // loading must get past this file.
            File.WriteAllText(Path.Combine(Subplugins, "NotAnAssembly.dll"), "");
        }

        /// <summary>
        /// Each call builds a new FauxAPI and returns it, so a test can send it events or unload
        /// it.
        /// </summary>
        static FauxAPI Loaded(RecordingAPI api)
        {
            FauxAPI faux = new FauxAPI();
            faux.Load(api);
            return faux;
        }

        [Fact]
        public void LoadRegistersANewSubpluginOnceAndLoadsIt()
        {
            RecordingAPI first = new RecordingAPI();
            Loaded(first);
            // The first load must announce the new sample. The sample's LoadSub note carries
            // myguid, then DLLpath, hence the checks on both the start and the end.
            Assert.Contains(first.Notes, n => n.StartsWith("New subplugin found.|SampleSubPlugin,"));
            Assert.Contains(first.Notes, n => n.StartsWith("SampleSubPlugin loaded|" + SampleGuid) && n.EndsWith("SampleSubPlugin.dll"));
            // The faulty subplugin notifies before it throws; the sample's note above shows that
            // its failure does not stop the rest from loading.
            Assert.Contains("Faulty loaded|", first.Notes);

            // A second instance over a new API must find the registration kept from the first
            // load, so it announces nothing new but still loads the sample.
            RecordingAPI second = new RecordingAPI();
            Loaded(second);
            Assert.DoesNotContain(second.Notes, n => n.StartsWith("New subplugin found."));
            Assert.Contains(second.Notes, n => n.StartsWith("SampleSubPlugin loaded|" + SampleGuid));
        }

        [Fact]
        public void LoadWithoutSubpluginsFolderNotifiesInsteadOfThrowing()
        {
            // Without the folder, Load must report through a notification with this caption rather
            // than let an exception escape.
            Directory.Delete(Subplugins, true);
            RecordingAPI api = new RecordingAPI();
            Loaded(api);
            Assert.Contains(api.Notes, n => n.StartsWith("Error during DVDPFauxAPI Loading.|"));
        }

        [Fact]
        public void HandleEventLooksUpTheDVDAndForwardsTheEvent()
        {
            RecordingAPI api = new RecordingAPI();
            DVD dvd = new DVD();
            api.DVDs["025192012345"] = dvd;
            FauxAPI faux = Loaded(api);

            // Event 400 with a known ID: dVDInfo must be the same object that DVDByProfileID gave,
            // and the sample's note text is "400 [025192012345] " plus that object's ToString.
            faux.HandleEvent(400, "025192012345");
            Assert.Same(dvd, FauxAPI.dVDInfo);
            Assert.Contains("SampleSubPlugin event|400 [025192012345] " + dvd, api.Notes);

            // With an unknown ID, dVDInfo becomes null, and string concatenation turns the null
            // into nothing, so the note ends with "] ".
            faux.HandleEvent(400, "999");
            Assert.Null(FauxAPI.dVDInfo);
            Assert.Contains("SampleSubPlugin event|400 [999] ", api.Notes);
        }

        [Fact]
        public void UnloadHandsTheSubpluginItsRegistration()
        {
            RecordingAPI api = new RecordingAPI();
            Loaded(api).Unload();
            Assert.Contains(api.Notes, n => n.StartsWith("SampleSubPlugin unloaded|" + SampleGuid) && n.EndsWith("SampleSubPlugin.dll"));
        }

        [Fact]
        public void UnRegisterSubStopsEventsAndUnloadReachingTheSubplugin()
        {
            RecordingAPI api = new RecordingAPI();
            FauxAPI faux = Loaded(api);
            Exception unregexcep;
            // Only the GUID and the name are filled in; the note shown on removal uses myname as
            // its text.
            faux.UnRegisterSub(new FauxAPI.SubPlugin { myguid = new Guid(SampleGuid), myname = "Sample" }, out unregexcep);
            Assert.Null(unregexcep);
            Assert.Contains("SubPlugin Removed|Sample", api.Notes);

            // Cleared so that the following check sees only notes made after the removal.
            api.Notes.Clear();
            faux.HandleEvent(400, "999");
            faux.Unload();
            Assert.DoesNotContain(api.Notes, n => n.StartsWith("SampleSubPlugin"));
        }

        [Fact]
        public void RegisterServerAddsTheClassToThePluginCategoryAndUnregisterServerRemovesIt()
        {
            Guid clsid = new Guid("C657187F-453A-4339-A869-1AF452BA5AB8");
            Guid category = new Guid("833F4274-5632-41DB-8FC5-BF3041CEA3F1");
            FauxAPI.RegisterServer(typeof(FauxAPI));
            // The indexer throws KeyNotFoundException if the class was never registered, so this
            // line also checks that an entry exists.
            Assert.Contains(category, StdComponentCategoriesMgr.Implemented[clsid]);
            FauxAPI.UnregisterServer(typeof(FauxAPI));
            // UnRegisterClassImplCategories removes the categories but keeps the class's set, so
            // the indexer still finds the entry after unregistering.
            Assert.DoesNotContain(category, StdComponentCategoriesMgr.Implemented[clsid]);
        }
    }
}
