/*
 * Walks a folder tree below one base path. The folder shown now is kept in audioList, and the
 * folders above it in stackList, with the root at index 0. loadContent reads a folder into a new
 * list and pushes the previous one; goBack pops the last pushed list; goTop restores the root and
 * clears everything in between. The stack size is the depth reported to the view. Callers share
 * one instance through create, and run must be called with the base path before the other methods,
 * since it creates the stack.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using dalnetix;

namespace prileto_quad_audio {
   public class CAudioNavigation {
      /// <summary>
      /// Callback the view passes in so it can redraw after the shown folder changes.
      /// </summary>
      public delegate void DelegateOnArchivChanged();

      private String baseUri;
      private List<CAudioList> stackList;
      private CAudioList audioList;
      /// <summary>
      /// Stored by selectPos and kept, so every later successful loadContent raises it.
      /// </summary>
      private DelegateOnArchivChanged onArchivChanged;

      private static CAudioNavigation audioNavInstance=null;
      /// <summary>
      /// Creates one shared instance on first use; the constructor stays public, so an instance
      /// made with new is a separate one.
      /// </summary>
      public static CAudioNavigation create() {
         if(audioNavInstance==null) {
            audioNavInstance=new CAudioNavigation();
         }

         return audioNavInstance;
      }

      public CAudioNavigation() {
      }

      public void run(String _baseUri) {
         try {
            baseUri=_baseUri;

            if(baseUri!=null) {
               // A fresh stack for each run; callTop then loads the base folder as the root
               // without pushing anything, so the depth starts at 0.
               stackList=new List<CAudioList>();
               callTop();
            }
         } catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      private void clearStackList() {
         try {
            if(stackList!=null) {
               while(stackList.Count>0) {
                  CAudioList tmpAudio=stackList[0];
                  // Each stacked list is cleared before it is dropped.
                  tmpAudio.clear();
                  stackList.RemoveAt(0);
               }
            }
         } catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      public List<CListeDataItem> getArchivList(bool _canReload) {
         if(audioList!=null) {
            return audioList.getCompleteList();
         }

         // With no current list, _canReload reloads the base folder; otherwise, or if the reload
         // finds no folder, an empty list is returned.
         if(_canReload) {
            callTop();

            if(audioList!=null) {
               return audioList.getCompleteList();
            }
         }

         return new List<CListeDataItem>();
      }

      public bool getLineIsDir(int _line) {
         if(audioList!=null) {
            return audioList.getLineIsDir(_line);
         }

         return false;
      }

      private void callTop() {
         try {
            if(baseUri!=null) {
               // Drops the current folder and the whole stack so that loadContent, finding no
               // current list, starts a new root at depth 0.
               if(audioList!=null) {
                  audioList.clear();
                  audioList=null;
               }

               clearStackList();
               loadContent(baseUri);
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      public void selectPos(int _pos,DelegateOnArchivChanged _onArchivChanged) {
         try {
            if(audioList!=null) {
               // A song row gives a file path, which fails Directory.Exists in loadContent; that
               // only logs and keeps the current folder.
               string tmpNewUri=audioList.getItemUri(_pos);

               if(tmpNewUri!=null) {
                  // A null delegate keeps the one stored before.
                  if(_onArchivChanged!=null) {
                     onArchivChanged=_onArchivChanged;
                  }

                  loadContent(tmpNewUri);
               }
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      public int getTopPos() {
         if(audioList!=null) return audioList.getTopPos();
             return 0;
      }

      public void setTopPos(int _topPos) {
         if(audioList!=null) audioList.setTopPos(_topPos);
      }

      public int getArchivLevel() {
         return stackList.Count;
      }

      public void goTop(DelegateOnArchivChanged _onArchivChanged) {
         try {
            // Example: root, then Rock, then Live leaves stack [root, Rock] with Live shown; goTop
            // clears Live and Rock and shows root at depth 0, scrolled to the top.
            if(stackList.Count>0) {
               if(audioList!=null) {
                  audioList.clear();
                  audioList=null;
               }

               audioList=stackList[0];
               stackList.RemoveAt(0);
               clearStackList();
            }

            audioList.setTopPos(0);

            if(_onArchivChanged!=null) {
               _onArchivChanged();
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      public void goBack(DelegateOnArchivChanged _onArchivChanged) {
         try {
            if(stackList.Count>0) {
               if(audioList!=null) {
                  audioList.clear();
                  audioList=null;
               }

               // From the same state goBack clears Live and shows Rock with stack [root]; Rock
               // keeps the top row saved when Live was opened.
               audioList=stackList[stackList.Count-1];
               stackList.RemoveAt(stackList.Count-1);
            }

            // The delegate is called even when the stack was empty and nothing changed.
            if(_onArchivChanged!=null) {
               _onArchivChanged();
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      public void playLocal(int _pos) {
         try {
            if(audioList!=null) {
               // Any entry may be taken, folders included; it also becomes the list's current
               // position.
               CAudioItem tmpAudio=audioList.getItemByPos(_pos,false);

               if(tmpAudio!=null) {
                  CAudioPlayer.setBase(tmpAudio,baseUri);
               }
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      /// <summary>
      /// Audio List anhand der URI bilden
      /// </summary>
      /// <param name="_uri">URI</param>
      private void loadContent(String _uri) {
         try {
            // A missing folder is only logged, and audioList and the stack stay as they were.
            if(Directory.Exists(_uri)) {
               String[] tmpHelpDir=Directory.GetDirectories(_uri);
               String[] tmpHelpFile=Directory.GetFiles(_uri);

               // The folder being left is pushed, with its positions, so goBack can return to it.
               if(audioList!=null) {
                  stackList.Add(audioList);
               }

               audioList=new CAudioList();
               audioList.readContent(_uri,tmpHelpDir,tmpHelpFile);

               if(onArchivChanged!=null) {
                  onArchivChanged();
               }
            } else {
               CLog.logError(0,GetType().FullName,String.Format("Invalid URI: [{0}].",_uri));
            }
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }
   } // class CAudioNavigation
} // namespace
