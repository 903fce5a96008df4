/*
 * Models one entry of an audio folder listing, either a subfolder or an mp3/wma file below a base
 * folder. The two factory methods filter and split the raw path and hand it to the constructor,
 * which stores the name relative to the base. getCompleteUri rebuilds the full path from base,
 * name and extension. getBase and getPath turn such paths into a " > " separated breadcrumb.
 * hasPlayed is set by CAudioList whenever an entry is handed out as a song.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using dalnetix;

namespace prileto_quad_audio {
   public class CAudioItem {
      /// <summary>
      /// Character class of the directory, alternative directory and volume separators, anchored at
      /// the end and escaped so a backslash is matched literally; it decides whether a base path
      /// already ends in a separator.
      /// </summary>
      static readonly string TrailingSeparatorPattern =
          @"[" + System.Text.RegularExpressions.Regex.Escape("" + System.IO.Path.DirectorySeparatorChar + System.IO.Path.AltDirectorySeparatorChar
              + System.IO.Path.VolumeSeparatorChar)
          + @"]$";
      /// <summary>
      /// Compiled once and shared, because every constructor call tests its base path against it.
      /// </summary>
      static System.Text.RegularExpressions.Regex TrailingSeparatorRegex =
          new System.Text.RegularExpressions.Regex(TrailingSeparatorPattern,
          System.Text.RegularExpressions.RegexOptions.Compiled);

      /// <summary>
      /// Path of the entry relative to myBaseUri, without extension for songs; CAudioList puts it
      /// into its list rows.
      /// </summary>
      public String myName;
      public String myType;
      public String myBaseUri;
      public bool myIsDir;
      public bool hasPlayed;
      public int aktPos;

      /// <summary>
      /// CAudioItem erzeugen, Directory von URI
      /// </summary>
      /// <param name="_baseUri">base URI</param>
      /// <param name="_dir">Directory-Name</param>
      /// <returns>CAudioItem (bei Fehler null)</returns>
      public static CAudioItem createDir(String _baseUri,String _dir) {
         try {
            if(_dir!=null) {
               // Directories get an empty type, so getCompleteUri never appends an extension for
               // them.
               return new CAudioItem(_baseUri,_dir,"",true);
            }
         }
         catch(Exception e) {
            CLog.logError(typeof(CAudioItem).FullName,e);
         }

         return null;
      }

      /// <summary>
      /// CAudioItem erzeugen, Song von URI
      /// </summary>
      /// <param name="_baseUri">base URI</param>
      /// <param name="_file">file-Name</param>
      /// <returns>CAudioItem (bei Fehler null)</returns>
      public static CAudioItem createSong(String _baseUri,String _file) {
         try {
            // Splits at the last dot: C:\Music\song.mp3 gives name C:\Music\song and type mp3; no
            // dot (pos -1) or a dot at index 0 yields null.
            int pos=_file.LastIndexOf('.');
            if(pos>0) {
               String songName=_file.Substring(0,pos);
               String songType=_file.Substring(pos+1);

               // Only mp3 and wma, in any letter case, become songs; other files return null and
               // readContent leaves them out.
               if(String.Equals(songType,"mp3",StringComparison.OrdinalIgnoreCase) || String.Equals(songType,"wma",StringComparison.OrdinalIgnoreCase)) {
                  return new CAudioItem(_baseUri,songName,songType,false);
               }

            }
         }
         catch(Exception e) {
            CLog.logError(typeof(CAudioItem).FullName,e);
         }

         return null;
      }

      public CAudioItem(String _baseUri,String _url,String _type,bool _isDir) {
         try {
            myBaseUri=_baseUri;

            if(_url.StartsWith(_baseUri)) {
               // If the base already ends in a separator the name starts right after it, otherwise
               // the separator character is skipped too: base C:\Music or C:\Music\ with url
               // C:\Music\Rock both give Rock.
               int baseOffset = TrailingSeparatorRegex.IsMatch(_baseUri) ? 0 : 1;
               myName=_url.Substring(_baseUri.Length+baseOffset);
            } else {
               // Paths outside the base are kept whole.
               myName=_url;
            }

            myType=_type;
            myIsDir=_isDir;
         } catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      public String getName() {
         return myName;
      }

      public String getBase(CAudioItem _audioBase,String _urlBase) {
         try {
            if(_audioBase!=null) {
               // Folder path of the given item without extension, minus the url base prefix:
               // C:\Music\Rock\Live with base C:\Music becomes \Rock\Live, then Rock\Live after
               // trimming, then Rock > Live after the join.
               String tmpBase=_audioBase.getCompleteUri(false);
               if(_urlBase!=null && tmpBase.StartsWith(_urlBase)) {
                  tmpBase=tmpBase.Substring(_urlBase.Length);
               }

               // Only backslashes are trimmed and split on, so the breadcrumb follows Windows
               // separators.
               tmpBase=tmpBase.Trim('\\');
               String[] fnSpl=tmpBase.Split('\\');

               if(fnSpl.Length>0) {
                  return String.Join(" > ",fnSpl);
               }
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }

         return "";
      }

      public String getPath(CAudioItem _audioBase) {
         try {
            // A missing base item, or the item itself, gives an empty string.
            if(_audioBase!=null && _audioBase!=this) {
               String tmpBase=myBaseUri;
               String tmpArg=_audioBase.getCompleteUri();
               
               // Here the item's own base folder is reduced by the other item's full path,
               // extension included for songs: base C:\Music\Rock\Live against folder
               // C:\Music\Rock leaves \Live, shown as Live.
               if(myBaseUri.StartsWith(tmpArg)) {
                  tmpBase=tmpBase.Substring(tmpArg.Length);
               }

               tmpBase=tmpBase.Trim('\\');
               String[] fnSpl=tmpBase.Split('\\');

               if(fnSpl.Length>0) {
                  return String.Join(" > ",fnSpl);
               }
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }

         return "";
      }

      public String getCompleteUri() {
         return getCompleteUri(true);
      }

      public String getCompleteUri(bool _withType) {
         String tmpName=null;

         try {
            // Folders, and calls with _withType false, leave out the extension; songs get name,
            // dot and type, e.g. C:\Music + \ + song + .mp3.
            if(myIsDir || !_withType) {
               tmpName=myBaseUri+System.IO.Path.DirectorySeparatorChar+myName;
            }
            else {
               tmpName=myBaseUri+System.IO.Path.DirectorySeparatorChar+myName+"."+myType;
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }

         return tmpName;
      }
   } // class CAudioItem
} // namespace
