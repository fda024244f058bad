// Stand-in for the media player's COM interop assembly (Interop.iTunesLib), since the player
// can't be had here; on Windows the player's own interop takes its place. Only the members that
// the folder watcher calls, doing the player's work on its XML library in My Music\iTunes.
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace iTunesLib
{
    /// <summary>
    /// A track of the library.
    /// </summary>
    public interface IITTrack
    {
        int TrackDatabaseID { get; }
        void Delete();
    }

    /// <summary>
    /// The playlist holding every track of the library.
    /// </summary>
    public interface IITLibraryPlaylist
    {
        void AddFile(string filePath);
        IEnumerable Tracks { get; }
    }

    /// <summary>
    /// The player; creating it creates its library when there is none.
    /// </summary>
    public class iTunesAppClass
    {
        private XmlLibrary library = new XmlLibrary();

        public iTunesAppClass()
        {
            if (!File.Exists(library.FileLocation))
                library.Create();
        }

        public IITLibraryPlaylist LibraryPlaylist
        {
            get
            {
                return library;
            }
        }
    }

    /// <summary>
    /// The plist library file: a root dict with "Music Folder" and a "Tracks" dict whose entries
    /// are a key with the Track ID followed by the track's dict.
    /// </summary>
    internal class XmlLibrary : IITLibraryPlaylist
    {
        public string FileLocation = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes"), "iTunes Music Library.xml");

        public void Create()
        {
            string folder = Path.GetDirectoryName(FileLocation);
            Directory.CreateDirectory(folder);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>Music Folder</key><string/><key>Tracks</key><dict/></dict></plist>");
            doc.SelectSingleNode("/plist/dict/string").InnerText = Location(folder + Path.DirectorySeparatorChar);
            doc.Save(FileLocation);
        }

        public void AddFile(string filePath)
        {
            string location = Location(Path.GetFullPath(filePath));
            XmlDocument doc = Load();
            int next = 1;
            foreach (XmlNode track in doc.SelectNodes("/plist/dict/dict/dict"))
            {
                if (Value(track, "Location") == location)
                    return;
                next = Math.Max(next, int.Parse(Value(track, "Track ID")) + 1);
            }
            XmlNode tracks = doc.SelectSingleNode("/plist/dict/dict");
            Append(tracks, "key", next.ToString());
            XmlNode dict = Append(tracks, "dict", null);
            Append(dict, "key", "Track ID");
            Append(dict, "integer", next.ToString());
            Append(dict, "key", "Name");
            Append(dict, "string", Path.GetFileNameWithoutExtension(filePath));
            Append(dict, "key", "Location");
            Append(dict, "string", location);
            doc.Save(FileLocation);
        }

        public IEnumerable Tracks
        {
            get
            {
                ArrayList tracks = new ArrayList();
                foreach (XmlNode track in Load().SelectNodes("/plist/dict/dict/dict"))
                    tracks.Add(new Track(this, int.Parse(Value(track, "Track ID"))));
                return tracks;
            }
        }

        /// <summary>
        /// Removes the track's key and dict from the Tracks dict.
        /// </summary>
        public void Delete(int trackId)
        {
            XmlDocument doc = Load();
            foreach (XmlNode track in doc.SelectNodes("/plist/dict/dict/dict"))
            {
                if (Value(track, "Track ID") == trackId.ToString())
                {
                    track.ParentNode.RemoveChild(track.PreviousSibling);
                    track.ParentNode.RemoveChild(track);
                    break;
                }
            }
            doc.Save(FileLocation);
        }

        private static string Location(string path)
        {
            return "file://localhost/" + Uri.EscapeDataString(path);
        }

        private XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(FileLocation);
            return doc;
        }

        /// <summary>
        /// The text of the element that follows the key in the dict, or null.
        /// </summary>
        private static string Value(XmlNode dict, string key)
        {
            foreach (XmlNode child in dict.ChildNodes)
            {
                if (child.Name == "key" && child.InnerText == key && child.NextSibling != null)
                    return child.NextSibling.InnerText;
            }
            return null;
        }

        private static XmlNode Append(XmlNode parent, string name, string text)
        {
            XmlNode node = parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            if (text != null)
                node.InnerText = text;
            return node;
        }
    }

    internal class Track : IITTrack
    {
        private XmlLibrary library;
        private int trackId;

        public Track(XmlLibrary library, int trackId)
        {
            this.library = library;
            this.trackId = trackId;
        }

        public int TrackDatabaseID
        {
            get
            {
                return trackId;
            }
        }

        public void Delete()
        {
            library.Delete(trackId);
        }
    }
}
