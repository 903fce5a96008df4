/*
 * Plugin that shows a music folder tree as a list and hands chosen songs or folders to the audio
 * player. onProjectData has to supply the base path before run, because run passes it to the
 * navigation. onDesignData supplies the action button data that show uses when it builds the list
 * view. show wires the row and action clicks to the navigation. After each folder change,
 * onArchivChanged refills the same view from the navigation's current folder.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using dalnetix;

namespace prileto_quad_audio {
   public class CQuadAudioArchiv:IQuadContent {
      private CButtonData dataBtnAction;
      private CQuadListe listeFull=null;

      private String myTitel;
      private int myId;

      private String baseUri;
      private CAudioNavigation audioNav=null;
      private Canvas myDisplay;

      public CQuadAudioArchiv() {
         // Uses the shared navigation, so all instances of this plugin share one folder position.
         this.audioNav=CAudioNavigation.create();
      }

      /// <summary>
      /// setzt myId und myTitel
      /// </summary>
      /// <param name="_id">Id</param>
      /// <param name="_titel">Titel</param>
      public void init(int _id,String _titel) {
         myId     =_id;
         myTitel=_titel;
      }

      // IQuadContent
      /// <summary>
      /// Plugin-Id
      /// </summary>
      public int _id {
         get {
            return myId;
         }
         set {
            myId=value;
         }
      }

      /// <summary>
      /// Plugin-Titel
      /// </summary>
      public String _title {
         get {
            return myTitel;
         }
         set {
            myTitel=value;
         }
      }

      public void onAbortAction() {
      }

      public void onHaltPlugin() {
         CAudioPlayer.create().halt();
      }

      public void onSetConfigState(bool _state) {
      }

      public void onProjectData(byte[] _data) {
         // Reads the root element and scans its descendants up to the root's end tag; an empty
         // root leaves baseUri unchanged, and with several music elements the last path wins. A
         // music element without path sets baseUri to null, and run then loads nothing.
         XmlReader reader = XmlReader.Create(new MemoryStream(_data));
         reader.MoveToContent();
         if(reader.IsEmptyElement) return;

         string startElem=reader.Name;

         while(reader.Read()) {
            if(reader.NodeType==XmlNodeType.EndElement && reader.Name==startElem) break;

            if(reader.NodeType==XmlNodeType.Element) {
               switch(reader.Name) {
                  case "music":
                     baseUri=reader.GetAttribute("path");
                     break;
               }
            }
         }
      }

      public void onUserDefData(byte[] _data) {
      }

      public void onBroadcast(String _msg,String _value) {
      }

      public void onDesignData(byte[] _data) {
         // Same scan as onProjectData, creating the button data from each action_btn element, so
         // the last one wins.
         XmlReader reader = XmlReader.Create(new MemoryStream(_data));
         reader.MoveToContent();
         if(reader.IsEmptyElement) return;

         string startElem=reader.Name;

         while(reader.Read()) {
            if(reader.NodeType==XmlNodeType.EndElement && reader.Name==startElem) break;

            if(reader.NodeType==XmlNodeType.Element) {
               switch(reader.Name) {
                  case "action_btn":
                     dataBtnAction=new CButtonData(reader);
                     break;
               }
            }
         }
      }

      public void run(Canvas _display) {
         myDisplay=_display;

         CAudioPlayer.create().run(); // the player the line and action clicks hand their song or folder to (playLocal -> setBase)
         audioNav.run(baseUri);
      }

      public void show(int _pos) {
         try {
            listeFull=new CQuadListe();
            listeFull.show(myDisplay,true,dataBtnAction,true,false);

            // getArchivList(true) reloads the root if the navigation holds no folder; the last
            // argument is true whenever a folder below the root is shown.
            listeFull.setDataList(audioNav.getArchivList(true),audioNav.getTopPos(),onLineClickCallback,
                onActionClickCallback,(audioNav.getArchivLevel()>0));
         }
         catch( Exception e ) {
            CLog.logError( GetType().FullName,e );
         }
      }

      public void clear() {
         if(listeFull!=null) {
            listeFull.clear(myDisplay);
            listeFull=null;
         }
      }

      /// <summary>
      /// CallBackFunktion, bei geaenderten Rohdaten
      /// </summary>
      /// <param name="_type">Typ</param>
      /// <param name="_key">Key</param>
      public void onDataChanged(int _type,int _key) {
      }

      public void onActionClickCallback(int _topLine,int _clickLine) {
         // Negative lines are navigation rows, so the action only acts on real entries, passing a
         // song or a folder to playLocal.
         if(_clickLine>=0) {
            audioNav.playLocal(_clickLine);
         }
      }

      public void onLineClickCallback(int _topLine,int _clickLine) {
         // Line -1 maps to going back and -2 to the root.
         if(_clickLine==-1) {
            audioNav.goBack(onArchivChanged);
            return;
         }

         if(_clickLine==-2) {
            audioNav.goTop(onArchivChanged);
            return;
         }

         bool isDir=audioNav.getLineIsDir(_clickLine);

         if(isDir) {
            // The scroll position is saved in the folder being left before selectPos pushes it, so
            // goBack brings it back.
            audioNav.setTopPos(_topLine);
            audioNav.selectPos(_clickLine,onArchivChanged);
            return;
         }
         audioNav.playLocal(_clickLine);
      }

      /// <summary>
      /// Refills without reloading, since the navigation already holds the new folder; show must
      /// have created listeFull first.
      /// </summary>
      public void onArchivChanged() {
         listeFull.setDataList(audioNav.getArchivList(false),audioNav.getTopPos(),onLineClickCallback,
                onActionClickCallback,(audioNav.getArchivLevel()>0));
      }
   }
}
