// Stand-in for the host program: loads FauxAPI as the host does, hands it one event a line of
// standard input ("EVENTTYPE [DATA]") and unloads it at the end of input. Its API prints each
// notification and answers profile IDs from collection.txt beside the exe.
using DVDPFauxAPI;
using Invelos.DVDProfilerPlugin;
using System;
using System.Collections.Generic;
using System.IO;

namespace DVDProfiler
{
    public class DVD : IDVDInfo
    {
        public string ProfileID, Title;
        public int CollectionNumber;

        public override string ToString() { return Title + " (" + ProfileID + ")"; }
    }

    public class HostAPI : IDVDProfilerAPI
    {
        private readonly Dictionary<string, DVD> collection = new Dictionary<string, DVD>();

        public HostAPI(string collectionFile)
        {
            foreach (string line in File.ReadAllLines(collectionFile))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 3)
                    collection[fields[0]] = new DVD { ProfileID = fields[0], Title = fields[1], CollectionNumber = int.Parse(fields[2]) };
            }
        }

        public void ShowNotification(string Text, string Caption)
        {
            Console.WriteLine("[" + Caption + "] " + Text);
        }

        public void DecodeProfileID(string ProfileID, out string Title, out int CollectionNumber, out int Aspect)
        {
            DVD dvd;
            collection.TryGetValue(ProfileID, out dvd);
            Title = dvd == null ? "" : dvd.Title;
            CollectionNumber = dvd == null ? 0 : dvd.CollectionNumber;
            Aspect = 0;
        }

        public void DVDByProfileID(out IDVDInfo DVDInfo, string ProfileID)
        {
            DVD dvd;
            collection.TryGetValue(ProfileID, out dvd);
            DVDInfo = dvd;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            FauxAPI plugin = new FauxAPI();
            Console.WriteLine(plugin.GetName() + ": " + plugin.GetDescription());
            Console.WriteLine("by " + plugin.GetAuthorName() + ", " + plugin.GetAuthorWebsite());
            Console.WriteLine("version " + plugin.GetVersionMajor() + "." + plugin.GetVersionMinor() + ", plug-in API " + plugin.GetPluginAPIVersion());
            plugin.Load(new HostAPI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "collection.txt")));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                int eventType;
                if (int.TryParse(words[0], out eventType))
                    plugin.HandleEvent(eventType, words.Length > 1 ? words[1] : null);
            }
            plugin.Unload();
        }
    }
}
