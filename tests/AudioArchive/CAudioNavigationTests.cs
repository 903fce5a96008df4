using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using prileto_quad_audio;
using Xunit;

namespace QuadClient.Tests.AudioArchive
{
    // The audio archive quad (017) browses the music folder of its project data (<music path>) through CAudioNavigation,
    // as CQuadAudioArchiv.run/show and its line clicks call it; CAudioList orders the songs the player walks through.
    public class CAudioNavigationTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder under the temp path, because xUnit builds a new instance
        /// per test and Dispose deletes it again.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "q17music_" + Guid.NewGuid().ToString("N"));

        public CAudioNavigationTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Rock", "Live"));
            Directory.CreateDirectory(Path.Combine(root, "Jazz"));
            // Two songs at the top level, a picture and a file without extension that are not
            // songs, and one song inside Rock.
            foreach (string file in new[] { "b.mp3", "a.wma", "cover.jpg", "notes", "Rock/r1.mp3" })
                File.WriteAllText(Path.Combine(root, file), "");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static string[] names(CAudioNavigation _nav)
        {
            return _nav.getArchivList(false).Select(item => item.myText1).ToArray();
        }

        [Fact]
        public void BrowsesFoldersFirstThenSongsAndBackAndToTop()
        {
            CAudioNavigation nav = new CAudioNavigation();
            int changed = 0;
            nav.run(root);

            // Folders come first, then songs by name without their extension; cover.jpg and notes
            // are not listed.
            Assert.Equal(new[] { "Jazz", "Rock", "a", "b" }, names(nav));
            Assert.True(nav.getLineIsDir(1));
            Assert.False(nav.getLineIsDir(2));

            // The top position set here is what goBack to this level restores below.
            nav.setTopPos(1);
            nav.selectPos(1, () => changed++);
            Assert.Equal(new[] { "Live", "r1" }, names(nav));
            Assert.Equal(1, nav.getArchivLevel());
            nav.selectPos(0, null);
            Assert.Empty(names(nav));

            nav.goBack(() => changed++);
            Assert.Equal(new[] { "Live", "r1" }, names(nav));
            nav.goBack(null);
            Assert.Equal(new[] { "Jazz", "Rock", "a", "b" }, names(nav));
            Assert.Equal(1, nav.getTopPos());

            nav.selectPos(1, null);
            nav.goTop(() => changed++);
            Assert.Equal(new[] { "Jazz", "Rock", "a", "b" }, names(nav));
            Assert.Equal(0, nav.getTopPos());
            Assert.Equal(0, nav.getArchivLevel());
            Assert.Equal(5, changed);

            File.WriteAllText(Path.Combine(root, "Jazz", "Song.MP3"), "");   // an upper-case extension is a song as well
            nav.selectPos(0, null);
            Assert.Equal(new[] { "Song" }, names(nav));
        }

        [Fact]
        public void MissingMusicFolderShowsAnEmptyList()
        {
            CAudioNavigation nav = new CAudioNavigation();
            nav.run(Path.Combine(root, "missing"));

            Assert.Empty(nav.getArchivList(true));
        }

        [Fact]
        public void SongOrderInOrderBackwardsAndShuffledWithoutRepeat()
        {
            CAudioList list = new CAudioList();
            // The list is handed every file of the folder, yet holds only the two songs.
            list.readContent(root, new string[0], Directory.GetFiles(root));

            // Going back from the start begins at the last song; there is no wrap in either
            // direction, so the ends return null.
            Assert.Equal("b", list.getPrevSong().getName());
            Assert.Equal("a", list.getPrevSong().getName());
            Assert.Null(list.getPrevSong());
            Assert.Equal("b", list.getNextSong(false).getName());
            Assert.Null(list.getNextSong(false));

            list = new CAudioList();
            list.readContent(root, new string[0], Directory.GetFiles(root));
            // A shuffled round plays each song once, whatever the order, and then returns null.
            HashSet<string> played = new HashSet<string> { list.getFirstSong(true).getName() };
            played.Add(list.getNextSong(true).getName());
            Assert.Equal(new[] { "a", "b" }, played.OrderBy(n => n));
            Assert.Null(list.getNextSong(true));
        }
    }
}
