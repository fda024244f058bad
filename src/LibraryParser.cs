using System;
using System.Collections;
using System.IO;
using System.Xml.XPath;
using System.Xml;
using System.Web;

namespace iTunesFolderWatch
{
    /// <summary>
    /// Reads the player's XML plist library into a set of hashed track paths and, optionally, a
    /// list of tracks whose files no longer exist.
    /// </summary>
    public class LibraryParser
    {
        private string _originalMusicFolder;
        private string _musicFolder;
        /// <summary>
        /// Keys are hash codes of lower-cased paths, with null values, so different paths with the
        /// same hash count as one track.
        /// </summary>
        public Hashtable _tracksbyFile;
        public ArrayList _deadTracks;

        private string FileLocation;
        private bool CheckDead;
        public int total = 0;
        private int index;

        /// <summary>
        /// Intialise the LibraryParser class.
        /// </summary>
        /// <param name="fileLocation">The file path of the XML file.</param>
        public LibraryParser(string fileLocation)
        {
            FileLocation = fileLocation;
        }

      /// <summary>
      /// Gets the music library folder.
      /// </summary>
        public string MusicFolder
        {
            get
            {
                return _musicFolder;
            }
        }

        public static string getDefaultLibraryLocation()
        {
            string mymusic = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
            return mymusic + @"\iTunes\iTunes Music Library.xml";
        }

        /// <summary>
        /// Resets every result before parsing, so the same parser can be reused; throws if the file
        /// or the music-folder entry is missing.
        /// </summary>
        public void ParseLibrary(bool checkDead)
        {
            CheckDead = checkDead;

            _tracksbyFile = new Hashtable();
            _deadTracks = new ArrayList();
            index = 0;
            total = 0;

            if (!File.Exists(FileLocation))
            {
                throw new Exception(FileLocation + " does not exist");
            }

            XmlTextReader reader = new XmlTextReader(FileLocation);
            // No resolver is set, so the plist DTD reference is not fetched over the network.
            reader.XmlResolver = null;

            XPathDocument document;
            try
            {
                document = new XPathDocument(reader);
            }
            finally
            {
                // XPathDocument has read the whole file, so it is released here, also when the
                // file is not valid XML or lacks the music folder.
                reader.Close();
            }
            XPathNavigator navigator = document.CreateNavigator();

            // Can't use descendants as the master tracks list has different format
            // and will only list the "Music" folder with //dict/key[text()='Music Folder']/following-sibling::*[1]
            // instead of //dict/key[text()='Music Folder']/following-sibling::string
            // we iterate through the children of the very first /plist/dict element 
            // until we get the key with text 'Music Folder'
            // then we take the next element as the Music Folder URI.
      
            XPathNodeIterator nodes = navigator.Select("/plist/dict");
      
            nodes.MoveNext();
      
            // Children alternate key, value, so the element after the "Music Folder" key is its
            // URL.
            nodes = nodes.Current.SelectChildren(XPathNodeType.All);
            while ((nodes.MoveNext()))
            {
                if ((nodes.Current.Value == "Music Folder") && (nodes.MoveNext()))
                {
                    _originalMusicFolder = nodes.Current.Value;
                    _musicFolder = _originalMusicFolder.Replace("file://localhost//", "//");
                    _musicFolder = _musicFolder.Replace("file://localhost/", string.Empty);
                    // A literal '+' is kept, as in the track locations.
                    _musicFolder = HttpUtility.UrlDecode(_musicFolder.Replace("+", "%2B"));
                    _musicFolder = _musicFolder.Replace('/', Path.DirectorySeparatorChar);
                    break;
                }
            }

            if (_musicFolder == null)
            {
                throw new Exception("Unable to parse Music Library element from iTunes Music Library");
            }

            // Each track is a dict inside the Tracks dict, which sits inside the root dict.
            nodes = navigator.Select("/plist/dict/dict/dict");
            while ((nodes.MoveNext()))
            {
                parseTrack(nodes.Current.SelectChildren(XPathNodeType.All));
                total++;
            }

            document = null;
            reader = null;
        }

        /// <summary>
        /// Reads one track's alternating key and value children; any parse error drops only that
        /// track.
        /// </summary>
        private void parseTrack(XPathNodeIterator nodes)
        {
            try
            {
                int trackId = 0;
                string trackName = null;
                string trackArtist = "";
                string trackPath = null;
                string trackAlbum = "";
                DateTime addedDate = DateTime.MinValue;

                while ((nodes.MoveNext()))
                {
                    string key = nodes.Current.Value;

                    if (key.Equals("Track ID"))
                    {
                        if ((nodes.MoveNext()))
                        {
                            trackId = int.Parse(nodes.Current.Value);
                        }
                    }
                    else if (key.Equals("Name"))
                    {
                        if ((nodes.MoveNext()))
                        {
                            trackName = nodes.Current.Value;
                        }
                    }
                    else if (key.Equals("Artist"))
                    {
                        if ((nodes.MoveNext()))
                        {
                            trackArtist = nodes.Current.Value;
                        }

                    }
                    else if (key.Equals("Location"))
                    {
                        if ((nodes.MoveNext()))
                        {
                            trackPath = nodes.Current.Value;

                            trackPath = trackPath.Replace("file://localhost//", "//");
                            trackPath = trackPath.Replace("file://localhost/", string.Empty);

                            // temporary fix for encoded paths in iTunes file
                            // HttpUtility.UrlDecode thinks a single + is a space char,
                            // so have to "fake out" HttpUtility by subsituting a
                            // different characterwhich doesn't have to be included in
                            // the HtmlUtility replacement
                            trackPath = trackPath.Replace("+", "<PLUS>");
                            // UrlDecode turns '+' into a space, so literal plus signs are
                            // protected with a marker and restored after decoding, e.g. "A+B%20C"
                            // becomes "A+B C".
                            trackPath = HttpUtility.UrlDecode(trackPath);
                
                            // Dropping a trailing '/' from folder-style locations keeps the path
                            // usable with File.Exists; an empty location throws here and the track
                            // is skipped.
                            if (trackPath[trackPath.Length - 1] == '/')
                            {
                                trackPath = trackPath.Substring(0, trackPath.Length - 1);
                            }
                            trackPath = trackPath.Replace('/', Path.DirectorySeparatorChar);

                            // handle escaped XML special characters
                            trackPath = trackPath.Replace("<PLUS>", "+");
                            trackPath = xmlDecode(trackPath);
                        }
                    }
                    else if (key.Equals("Album"))
                    {
                        if ((nodes.MoveNext()))
                        {
                            trackAlbum = nodes.Current.Value;
                        }
                    }
                    else if (key.Equals("Date Added"))
                    {
                        if ((nodes.MoveNext()))
                        {
                            addedDate = DateTime.Parse(nodes.Current.Value);
                        }
                    }
                }
                   
                // index counts tracks parsed without error, while total in ParseLibrary counts
                // every track dict.
                index++;

                // Streamed "http:" entries have no local file, so they are neither recorded nor
                // checked.
                if ((trackPath != null) && (trackPath != "") && (!trackPath.StartsWith("http:")))
                {
                    int fingerprint = trackPath.ToLower().GetHashCode();
                    if (!_tracksbyFile.ContainsKey(fingerprint))
                        _tracksbyFile.Add(fingerprint, null);

                    if (CheckDead == true)
                    {
                        // check if dead track
                        if (!File.Exists(trackPath))
                        {
                            // Dead track entries are object arrays ordered path, id, artist,
                            // album, name; readers depend on this order.
                            object[] bits = new object[5];
                            bits[0] = trackPath;
                            bits[1] = trackId;
                            bits[2] = trackArtist;
                            bits[3] = trackAlbum;
                            bits[4] = trackName;
                            _deadTracks.Add(bits);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // database  parse error 
            }
        }

        private string xmlDecode(String orig)
        {
            return orig.Replace("&#38;", "&");
        }
    }
}
