/*
 * Holds the entries of one folder and tracks a current position for playing and a top position for
 * the scrolled list view. readContent fills the list from directory and file arrays, putting
 * subfolders first and then songs, each group sorted. The song getters move the current position
 * in order or at random, and mark each returned entry as played so shuffle does not pick it again.
 * The index based getters serve the list view by row number. clear releases the list, and
 * CAudioNavigation drops each list after clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using dalnetix;

namespace prileto_quad_audio {
   public class CAudioList {
      private List<CAudioItem> songList=null;
      /// <summary>
      /// Index of the current entry; -1 means nothing chosen yet, which getPrevSong treats as
      /// starting from the end.
      /// </summary>
      private int songPos=-1;
      /// <summary>
      /// First visible row of the list view, kept with this folder so it can be restored when the
      /// view returns to it.
      /// </summary>
      private int topPos=0;
      private Random myRandom=null;

      /// <summary>
      /// konstruktor
      /// </summary>
      public CAudioList() {
         songList=new List<CAudioItem>();
         myRandom=new Random();
      }

      public int getSize() {
         return songList.Count;
      }

      public CAudioItem getFirstSong(bool _shuffle) {
         CAudioItem tmpSong=null;
         try {
            if(songList!=null && songList.Count>0) {
               if(_shuffle) {
                  // The upper bound of Next is exclusive, so any index from 0 to Count-1 can be
                  // chosen.
                  int newPos=myRandom.Next(0,songList.Count);
                  songPos=newPos;
                  tmpSong=songList[songPos];
               } else {
                  songPos=0;
                  tmpSong=songList[songPos];
               }
            }

            // Marking here keeps the first song out of later shuffle draws.
            if(tmpSong!=null) tmpSong.hasPlayed=true;
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }

         return tmpSong;
      }

      public CAudioItem getNextSong(bool _shuffle) {
         CAudioItem tmpSong=null;
         try {
            if(songList!=null) {
               if(_shuffle) {
                  // The loop below runs only while an unplayed entry exists, and it keeps drawing
                  // random indices until it hits one; when every entry is played the result is
                  // null.
                  int notPlayed=0;
                  foreach(CAudioItem aItem in songList) {
                     if(!aItem.hasPlayed) notPlayed++;
                  }

                  while(notPlayed>0) {
                     int newPos=myRandom.Next(0,songList.Count);

                     if(!songList[newPos].hasPlayed) {
                        songPos=newPos;
                        tmpSong=songList[songPos];
                        break;
                     }
                  }
               } else {
                  // In order mode the position stops at the last entry and returns null instead of
                  // wrapping: with 3 entries and songPos 2 nothing changes.
                  if(songPos<(songList.Count-1)) {
                     songPos++;
                     tmpSong=songList[songPos];
                  }
               }
            }

            if(tmpSong!=null) tmpSong.hasPlayed=true;
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }

         return tmpSong;
      }

      public CAudioItem getPrevSong() {
         CAudioItem tmpSong=null;
         try {
            if(songList!=null && songList.Count>0) {
               // With no position yet, going back starts at the last entry; at position 0 the
               // result is null and songPos stays.
               if(songPos<0) {
                  songPos=(songList.Count-1);
                  tmpSong=songList[songPos];
               } else if(songPos>0) {
                  songPos--;
                  tmpSong=songList[songPos];
               }
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }

         if(tmpSong!=null) {
            tmpSong.hasPlayed=true;
         }

         return tmpSong;
      }

      public int getAktPos() {
         if(songList!=null && songPos>=0 && songPos<songList.Count) {
            return songPos;
         }

         // An unset or out of range position reports 0, the same as the first entry.
         return 0;
      }

      public void setAktPos(int _aktPos) {
         // Out of range values are ignored and the previous position stays.
         if(songList!=null && _aktPos>=0 && _aktPos<songList.Count) {
            songPos=_aktPos;
         }
      }

      public int getTopPos() {
         if(songList!=null && topPos>=0 && topPos<songList.Count) {
            return topPos;
         }

         return 0;
      }

      public void setTopPos(int _topPos) {
         if(songList!=null && _topPos>=0 && _topPos<songList.Count) {
            topPos=_topPos;
         }
      }

      public CAudioItem getAktSong() {
         CAudioItem tmpSong=null;
         if(songList!=null && songPos>=0 && songPos<songList.Count) {
            tmpSong=songList[songPos];
         }

         return tmpSong;
      }

      public CAudioItem getItemByPos(int _pos,bool _dirOnly) {
         if(songList!=null && _pos<songList.Count) {
            // With _dirOnly, files are refused and the position is unchanged; a returned entry
            // becomes the current position.
            if(!_dirOnly || songList[_pos].myIsDir) {
               songPos=_pos;

               return songList[_pos];
            }
         }

         return null;
      }

      public String getItemUri(int _pos) {
         if(songList!=null && _pos<songList.Count) {
            // Full path, with extension for songs; CAudioNavigation passes it to loadContent when
            // a row is opened.
            return songList[_pos].getCompleteUri();
         }

         return null;
      }

      public bool getLineIsDir(int _pos) {
         if(songList!=null && _pos<songList.Count) {
            return songList[_pos].myIsDir;
         }

         return false;
      }

      /// <summary>
      /// Builds one row per entry carrying only its name, in list order, so row numbers match
      /// indices in songList.
      /// </summary>
      public List<CListeDataItem> getCompleteList() {
         List<CListeDataItem> tmpComplete=new List<CListeDataItem>();

         try {
            if(songList!=null) {
               foreach(CAudioItem aItem in songList) {
                  CListeDataItem tmpItem=new CListeDataItem();
                  tmpItem.myText1=aItem.getName();
                  tmpComplete.Add(tmpItem);
               }
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }

         return tmpComplete;
      }

      public void clear() {
         try {
            if(songList!=null) {
               // Entries are removed from the front one by one before the list reference and
               // position are dropped; afterwards the guarded getters fall back to null, 0 or
               // false.
               while(songList.Count>0) {
                  CAudioItem tmpItem=songList[0];
                  songList.RemoveAt(0);
               }

               songList=null;
               songPos=-1;
            }

            myRandom=null;
         } catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      /// <summary>
      /// erzeugt die Eintraege in der Liste
      /// </summary>
      /// <param name="_uri">URI</param>
      /// <param name="_dirList">DirectoryList</param>
      /// <param name="_fileList">FileList</param>
      public void readContent(String _uri,String[] _dirList,String[] _fileList) {
         try {
            // Both arrays are sorted in place, so the caller's arrays are reordered; directories
            // are added before files, which puts all folders above the songs.
            Array.Sort(_dirList);
            foreach(String dirName in _dirList) {
               // Null names are skipped because createDir returns null for them.
               CAudioItem tmpItem=CAudioItem.createDir(_uri,dirName);
               if(tmpItem!=null) {
                  songList.Add(tmpItem);
               }
            }

            Array.Sort(_fileList);
            foreach(String fileName in _fileList) {
               // Files that are not mp3 or wma come back as null and are left out.
               CAudioItem tmpItem=CAudioItem.createSong(_uri,fileName);
               if(tmpItem!=null) {
                  songList.Add(tmpItem);
               }
            }
         } catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }
   } // class CAudioList
} // namespace
